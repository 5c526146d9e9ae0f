/*
 * Application-level hooks for the admin site. Unhandled errors are written to the trace and the
 * error log, and the browser is then redirected to the error page. Startup registers MVC areas,
 * Web API configuration, global filters and routes. Each request first runs menu initialization
 * and may rewrite one kind of report viewer resource URL. Application end stops telemetry.
 */
using System;
using System.Diagnostics;
using System.Web;

using Belvovan.CPCommon;
using quaveRex.Logic.CommonProcessing;
using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
    public class Global : System.Web.HttpApplication
    {
        internal static bool InitializedAlready;

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception objErr = Server.GetLastError();
            // GetLastError can return null. Logging is then skipped, but the redirect below still
            // runs.
            if (objErr != null)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "ERROR :" + objErr.ToString(), LoggingUtil.GeneralTraceSwitch);
                CommonC.LogError(objErr, "", "Global.asax");
            }

            #region << CP Error page >>
            var sErrorPage = Belvovan.Lib.xcPageProto.GetErrorPage("Error.aspx");
            // Response.Redirect ends the response by throwing ThreadAbortException. The empty
            // catch keeps that, or any other redirect failure, from escaping the error handler.
            try
            {
                Response.Redirect(sErrorPage);
            }
            catch
            {
            }
            #endregion
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            System.Web.Mvc.AreaRegistration.RegisterAllAreas();
            WebApiConfig.Register(System.Web.Http.GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(System.Web.Mvc.GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(System.Web.Routing.RouteTable.Routes);
        }
        protected void Application_End(object sender, EventArgs e) { }

        protected void Application_BeginRequest(object source, EventArgs e)
        {
            //can't call anything with context from here
            MenuCommon.InitializeApplicationOnBegin();
            // Matches blank.gif requests to the report viewer handler under the layouts path that
            // have no iteration value, ignoring case. For example,
            // ".axd?ResourceStreamID=Blank.gif" is rewritten to end in "&IterationId=0". The
            // "iteration" test keeps the parameter from being added twice. Appending with "&" is
            // sound because a non-empty ResourceStreamID means a query string exists.
            if (HttpContext.Current.Request.Url.PathAndQuery.StartsWith(CoreCommon.FSLayoutsBelvovan() + "Reserved.ReportViewerWebControl.axd") &&
                !HttpContext.Current.Request.Url.ToString().ToLower().Contains("iteration") &&
                !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["ResourceStreamID"]) &&
            HttpContext.Current.Request.QueryString["ResourceStreamID"].ToLower().Equals("blank.gif")
                )
            {
                Context.RewritePath(HttpContext.Current.Request.Url.PathAndQuery + "&IterationId=0");
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            string sessionId = Session.SessionID;
        }

        protected void Application_End()
        {
            Belvovan.Core.Logic.Meter.Telemetry.StopApplication();
        }
    }
}
