/*
 * Web API controller that serves dashboard tile data. Each GET action first resolves the calling
 * user through CheckReferrer, then loads that user's DashboardContainer. It returns the
 * container's data, or an empty list when isDataAvailable is false. GetSCSizes passes the user on
 * for a security-filtered result. The POST action recomputes dashboard values, authenticating
 * first with credentials from the request body when client object model mode is on.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Belvovan.CommonCore.DataContracts.REST.Dashboard;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.Dashboard;
using xcAdmin.Logic;


namespace xcAdmin.Areas.UI.Controllers.api
{
    public class TileController : ApiController
    {
        #region GetSiteCounts
        /// <summary>
        /// Method which tests webapi
        /// </summary>
        [HttpGet]
        public string TestAction()
        {
            return "Roo";
        }
        [System.Web.Http.HttpGetAttribute]
        public IEnumerable<SiteCount> GetSiteCounts()
        {
            var container = DashboardContainer.GetContainer(CheckReferrer());
            if (container.isDataAvailable)
            {
                return container.SiteCounts;
            }
            else
                return new List<SiteCount>();

        }
        #endregion

        #region GetSCSizes

        [System.Web.Http.HttpGetAttribute]
        public IEnumerable<SCSize> GetSCSizes()
        {
            var sUser = CheckReferrer();
            var container = DashboardContainer.GetContainer(sUser);
            if (container.isDataAvailable)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetSCSizes - sUser: {0}", sUser), galsaRio.Logic.Traverse.TraverseDetailsSwitch);
                // Unlike the other GET actions, this one passes both the container and the user to
                // Dashboard.GetSCSizesWithSecurity instead of returning a container property
                // directly.
                return Dashboard.GetSCSizesWithSecurity(container, sUser);
            }
            else
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetSCSizes - EmptyList isDataAvailable: {0}", container.isDataAvailable), galsaRio.Logic.Traverse.TraverseDetailsSwitch);
                // This line runs only when data is unavailable, because the if branch has already
                // returned.
                return new List<SCSize>();


        }

        /// <summary>
        /// The referrer must contain "ui/dashboard/index/", matched case-insensitively after
        /// ToLower; otherwise a SecurityException is thrown. The session id is the text after the
        /// last slash, so a referrer ending in "Index/abc123" yields "abc123".
        /// </summary>
        private static string CheckReferrer()
        {
            var sURLRef = System.Web.HttpContext.Current.Request.UrlReferrer.ToString();
            var iCheckPos = sURLRef.ToLower().IndexOf("ui/dashboard/index/");
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("CheckReferrer - find dashboard/index pos: {0}", iCheckPos), galsaRio.Logic.Traverse.TraverseDetailsSwitch);
            if (iCheckPos < 0)
                throw new System.Security.SecurityException("GETSCSizes: UnauthorizedAccess");


            var SessionId = sURLRef.Substring(sURLRef.LastIndexOf("/") + 1);
            var sUser = "";

            // The session lookup runs inside an elevated-privilege delegate. sUser is a captured
            // local that the delegate assigns, and an empty user causes a throw from inside the
            // delegate.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                sUser = galsaRio.Logic.Session.GetUser(SessionId);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("CheckReferrer - isNull(sUser): {0}", string.IsNullOrEmpty(sUser)), galsaRio.Logic.Traverse.TraverseDetailsSwitch);
                if (string.IsNullOrEmpty(sUser))
                    throw new Exception("Session  " + SessionId + " is not valid");
            });

            return sUser;
        }
        #endregion

        #region GetSummary
        [System.Web.Http.HttpGetAttribute]
        public IEnumerable<SummaryElement> GetSummary()
        {
            var container = DashboardContainer.GetContainer(CheckReferrer());
            if (container.isDataAvailable)
            {
                return container.Summary;
            }
            else
                return new List<SummaryElement>();
        }
        #endregion

        [HttpPostAttribute]
        [ApiAuthorize]
        public void CalculateDashboardValues(List<string> parameters)
        {
            // Explicit authentication happens only when SPAccessC.isClientOM is set.
            if (SPAccessC.isClientOM)
                AuthenticateIfOnline(parameters);

            Dashboard.GetDashboardDataMethod();
        }

        /// <summary>
        /// Expects the user at index 0 and the second credential at index 1. A list with fewer than
        /// two elements makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        private static void AuthenticateIfOnline(List<string> parameters)
        {
            var user = parameters[0];
            var chrucken = parameters[1];

            SPACompatible.Authenticate(user, chrucken);
        }
    }
}
