/*
 * Handles a one-time online configuration form by intercepting the login control's submit. It
 * creates or updates the configuration site with the entered account, then registers three Windows
 * scheduled tasks from XML definitions in App_Data and stores the account in provisioning setup
 * record 1. GetCPWebsiteUrl reads the site URL, and whether forms authentication is used, straight
 * from web.config. Tasks are created by running schtasks.exe, with EscapeArgument quoting the
 * account name and password for its command line. Every outcome cancels the login control's own
 * authentication and is reported through OutMessageLabel.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Text.RegularExpressions;

using Telerik.Web.UI;
using Belvovan.SPAccessCore;
using System.Xml;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.CommonCore;
using System.IO;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.CPCommon;
using System.Diagnostics;


namespace xcAdmin
{
    public partial class cpOnlineConfiguration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs as the login control's cancellable login event, and e.Cancel is set on every path,
        /// so the control never performs its own authentication. The login button is disabled while
        /// working and re-enabled only on failure, so a successful configuration cannot be repeated
        /// from the same page.
        /// </summary>
        protected void ConfigureButton_Click(object sender, LoginCancelEventArgs e)
        {
            OutMessageLabel.Visible = false;
            this.GoToButton.Visible = false;
            Button loginButton = LoginO365.FindControl("LoginButton") as Button;
            if (loginButton != null)
                loginButton.Enabled = false;

            bool isForms;
            string url = this.GetCPWebsiteUrl(out isForms);
            string oper = SPAccessClientC.CreateOrUpdateCPConfigSite(url, this.LoginO365.UserName, this.LoginO365.Password, isForms, true);

            // Failure is recognised only by the returned text containing "Error", and that text is
            // shown unchanged.
            if (oper.Contains("Error"))
            {
                if (loginButton != null)
                    loginButton.Enabled = true;

                OutMessageLabel.Text = oper;
                OutMessageLabel.Visible = true;
                e.Cancel = true;
                return;
            }
            else
            {
                try
                {
                    string pathAppFolder = System.Web.HttpRuntime.AppDomainAppPath + @"App_Data\";

                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Path to APP_Data {0}", pathAppFolder), LoggingUtil.GeneralTraceSwitch);

                    // Data.xml supplies the service account the scheduled tasks will run under.
                    // The tasks are registered before the setup record is updated, so a failed
                    // task leaves the record unchanged.
                    InstallerData data = XmlGenericSerializer.Deserialize<InstallerData>(pathAppFolder + @"Data.xml");
                                        
                    CreateScheduledTask(ScheduleTask.SchedulerJob, pathAppFolder, data.ServiceAccount, data.ServiceAccountPasswordPlainText);

                    CreateScheduledTask(ScheduleTask.FullDiscoveryJob, pathAppFolder, data.ServiceAccount, data.ServiceAccountPasswordPlainText);

                    CreateScheduledTask(ScheduleTask.AnomalousActivityJob, pathAppFolder, data.ServiceAccount, data.ServiceAccountPasswordPlainText);

                    // Stays -1 when no setup row exists and is passed to UpdateProvisionSetup as
                    // such.
                    int acctId = -1;
                    DataTable dtAcctId = ProvisionActions.GetProvisioningSetup(1);
                    if (dtAcctId.Rows.Count > 0)
                        acctId = System.Convert.ToInt32(dtAcctId.Rows[0]["xcAccountSetupId"].ToString());
                    ProvisionActions.UpdateProvisionSetup(this.LoginO365.UserName, this.LoginO365.Password, 1, acctId);
                }
                catch (Exception error)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "There was an error at moment to configure the windows tasks and xcUtilities tool. Original Error Message : " + error.Message, LoggingUtil.GeneralTraceSwitch);

                    if (loginButton != null)
                        loginButton.Enabled = true;

                    OutMessageLabel.Text = "Error: There was an error configuring the windows tasks and xcUtilities tool.";
                    OutMessageLabel.Visible = true;
                    e.Cancel = true;
                    return;
                }
            }

            OutMessageLabel.Text = oper;
            OutMessageLabel.Visible = true;
            this.GoToButton.Visible = true;
            if (loginButton != null)
                loginButton.Enabled = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Parses web.config with XmlReader, reading HOSTEDCONFIGURL as the URL and treating an
        /// AUTHHOSTED value of "FORMS", in any letter case, as forms authentication. Any failure is
        /// logged and whatever was read so far is returned: an empty URL, or the URL with isForms
        /// false if only the second key failed.
        /// </summary>
        private string GetCPWebsiteUrl(out bool isForms)
        {
            string path = string.Empty;
            string siteUrl = string.Empty;
            isForms = false;
            try
            {
                path = HttpContext.Current.Request.PhysicalApplicationPath + @"\web.config";

                XmlDocument configDoc = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                XmlReader reader = XmlReader.Create(path, settings);

                configDoc = new XmlDocument();
                configDoc.Load(reader);
                reader.Close();

                siteUrl = configDoc.SelectSingleNode("/configuration/appSettings/add[@key='HOSTEDCONFIGURL']").Attributes["value"].Value;
                isForms = configDoc.SelectSingleNode("/configuration/appSettings/add[@key='AUTHHOSTED']").Attributes["value"].Value.ToUpper() == "FORMS";

                LoggingUtil.WriteTrace(TraceLevel.Info, "CP Site Url from web.config is: " + siteUrl + " Forms: "+isForms.ToString(), LoggingUtil.GeneralTraceSwitch);
                return siteUrl;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when fetching CPWebsiteUrl from the path: " + path + " error: " + ex.Message + " Trace: " + ex.StackTrace, LoggingUtil.GeneralTraceSwitch);
                return siteUrl; 
            }

        }

        /// <summary>
        /// The definition file and the task name both come from the enum name: SchedulerJob reads
        /// App_Data\SchedulerJob.xml and is registered as SchedulerJob under the folder in
        /// taskPath. The logged arguments mask the password with asterisks. A nonzero exit throws
        /// unless schtasks reports that the task already exists, so running the configuration again
        /// does not fail.
        /// </summary>
        private void CreateScheduledTask(ScheduleTask task, string pathAppFolder, string userName, string passoword)
        {
            string pathXmlScheduledTask = pathAppFolder + task.ToString() + ".xml";
            string argumentsUser = string.Format(" /RU \"{0}\" /RP \"{1}\" ", EscapeArgument(userName), EscapeArgument(passoword));
            string argumentsUserForLog = string.Format(" /RU \"{0}\" /RP \"{1}\" ", EscapeArgument(userName), "********");
            string taskPath = @"\Brabefen\ControlPoint Online\";

            string argumentsTaskName = string.Format("{0}{1}", taskPath, task.ToString());

            Process myprocess = new Process();
            myprocess.StartInfo.RedirectStandardOutput = true;
            myprocess.StartInfo.RedirectStandardError = true;
            myprocess.StartInfo.UseShellExecute = false;

            myprocess.StartInfo.FileName = "schtasks.exe";
            myprocess.StartInfo.Arguments = string.Format(" /create /xml \"{0}\" {1} /tn \"{2}\" ", pathXmlScheduledTask, argumentsUser, argumentsTaskName);
            LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Arguments for schtasks.exe {0}", string.Format(" /create /xml \"{0}\" {1} /tn \"{2}\" ", pathXmlScheduledTask, argumentsUserForLog, argumentsTaskName)), LoggingUtil.GeneralTraceSwitch);
            myprocess.Start();

            string output = myprocess.StandardOutput.ReadToEnd();
            string error = myprocess.StandardError.ReadToEnd();
            myprocess.WaitForExit();

            if (myprocess.ExitCode != 0)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, error, LoggingUtil.GeneralTraceSwitch);
                if (!error.Contains("Cannot create a file when that file already exists."))
                    throw new Exception("Couldn't Schedule Task [" + task.ToString() + "]");
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, output, LoggingUtil.GeneralTraceSwitch);
            }
        }

        /// <summary>
        /// Quotes a value for a double-quoted Windows command-line argument: backslashes before a
        /// quote are doubled and the quote is escaped, and trailing backslashes are doubled so they
        /// cannot escape the closing quote. For example a\"b becomes a\\\"b and C:\dir\ becomes
        /// C:\dir\\, while null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Runs a program in the given working directory and logs its output; when the exit code is
        /// nonzero it logs stderr and throws.
        /// </summary>
        private void RunExecutableProgram(string fileName, string arguments, string workingDirectory)
        {
            Process myprocess = new Process();

            myprocess.StartInfo.WorkingDirectory = workingDirectory;

            myprocess.StartInfo.RedirectStandardOutput = true;
            myprocess.StartInfo.RedirectStandardError = true;
            myprocess.StartInfo.UseShellExecute = false;

            myprocess.StartInfo.FileName = fileName;
            myprocess.StartInfo.Arguments = arguments;

            myprocess.Start();

            string output = myprocess.StandardOutput.ReadToEnd();
            string error = myprocess.StandardError.ReadToEnd();
            myprocess.WaitForExit();

            if (myprocess.ExitCode != 0)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, error, LoggingUtil.GeneralTraceSwitch);
                throw new Exception("Couldn't execute file with arguments [" + arguments + "] in directory \"" + workingDirectory + "\"");
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, output, LoggingUtil.GeneralTraceSwitch);
            }
        }
    }
}
