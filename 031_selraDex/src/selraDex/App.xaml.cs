/*
 * Entry point of the Silverlight application. At startup it reads the pagekey, sessionkey,
 * culturekey and userkey init parameters, keeping the "N/A" or empty defaults for any that are
 * absent, and passes them to a new MainPage set as the root visual. The session id and user are
 * kept so that an unhandled exception can be logged to the server with them before it is shown to
 * the user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using selraDex.Model;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;

namespace selraDex
{
    public partial class App : Application
    {
        private string pagekey = "N/A";
        private string SessionId = "N/A";
        private string user = "";
        private string culture = "";

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if ( e.InitParams.ContainsKey("pagekey") )
                pagekey = e.InitParams["pagekey"];

            if ( e.InitParams.ContainsKey("sessionkey") )
                SessionId = e.InitParams["sessionkey"];

            if (e.InitParams.ContainsKey("culturekey"))
                culture = e.InitParams["culturekey"];

            if (e.InitParams.ContainsKey("userkey"))
                user = e.InitParams["userkey"];

            RootVisual = new MainPage(pagekey, SessionId,culture,user);
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running instead of letting it
            // end.
            e.Handled = true;
            try
            {
                // Report error to the server
                ReportDataModel.LogError(e.ExceptionObject, SessionId, user);
            }
            catch (Exception)
            {
                // in case reporting to the server portion fails, we go on.
            }
            finally
            {
                // Runs even when server logging threw. Line breaks become a literal \n in the
                // displayed text.
                string sMsg = (e.ExceptionObject.Message + e.ExceptionObject.StackTrace).Replace("\r\n", "\\n");
                galsaRio.Logic.Common.ShowMessage(sMsg);
            }

        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string msg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CR-LF becomes a literal \n, so the
                // message stays valid inside the double-quoted script string below.
                msg = msg.Replace('"', '\'').Replace("\r\n", @"\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + msg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
