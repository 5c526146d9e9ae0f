/*
 * Redirect page for report links, which are identified by a Source parameter together with Prefix
 * ROOTURL. Such a link is turned into a redirect to the URL built by
 * MenuCommon.GetRedirectReportURL. First the page checks where the request came from: a referrer,
 * when present, must be one of a few known pages, and only report links may arrive without one.
 * Errors are logged and shown as alert messages instead of redirecting.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.Core.Logic.Navigation;
using Belvovan.CPCommon;
using System.Data.SqlClient;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using System.Collections.Specialized;
using xcAdmin.Logic;

namespace xcAdmin.Helper
{
    public class xcRedirect : xcPage
    {
        public delegate string MenuCommon_GetRedirectReportURL(NameValueCollection parameters);
        /// <summary>
        /// The delegate is static, so a single instance is shared by every request. It is
        /// reassigned on each first load before use.
        /// </summary>
        public static MenuCommon_GetRedirectReportURL GetRedirectUrl;

        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Check rule builder (ie. xcreport) or category browser (ie. categories) page request
            if (IsPostBack == false)
            {
                GetRedirectUrl = MenuCommon.GetRedirectReportURL;

                // Parsing the text of the query string yields a separate collection, and that
                // collection is what the URL builder receives.
                NameValueCollection requestParms = HttpUtility.ParseQueryString(Request.QueryString.ToString());
                string referer = (Request.UrlReferrer == null) ? null : Request.UrlReferrer.ToString();

                // Report request from action where there is no referrer info
                if (referer == null)
                {
                    // A report link with no referrer gets the pseudo-referrer xcreport, so the
                    // later checks treat it as coming from the report page.
                    if (!string.IsNullOrEmpty(requestParms["Source"]) && requestParms["Prefix"] == "ROOTURL")
                    {
                        referer = "xcreport";
                    }
                }
                else
                    referer = Request.UrlReferrer.ToString().ToLower();

                // Validate that referrer is specified (except for report request from action) and 
                // valid (ie. is from within ControlPoint pages)
                if ((referer != null && referer.Contains("xcreport") == false && referer.Contains("categories") == false &&
                    referer.Contains("telerik.reportviewer") == false && referer.Contains("xctelerikreportvwr") == false))
                    throw new Belvovan.CommonCore.ControlPointException("Invalid referrer");

                // A request with no referrer that is not a report link keeps a null referrer. It
                // passes the referrer check and ends at the malformed-link message below.
                if (!string.IsNullOrEmpty(requestParms["Source"]) && requestParms["Prefix"] == "ROOTURL")
                {
                    try
                    {
                        string redirect = GetRedirectUrl(requestParms);

                        if (CoreCommon.isPureSP && referer != null && referer.Contains("categories"))
                        {
                            string fullUrl = SPAccessC.GetRedirectionFullUrl();
                            // For example, ../Pages/r.aspx becomes the full redirection URL
                            // followed by Pages/r.aspx.
                            redirect = redirect.Replace(@"../", fullUrl);
                        }

                        // Passing false and then completing the request avoids the thread abort
                        // that ending the response would raise.
                        Response.Redirect(redirect, false);
                        Context.ApplicationInstance.CompleteRequest();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                                                  string.Format("Error getting redirect URL: '{0}' '{1}'", ex.Message, ex.Source),
                                                  Navigation.NavigationTimingSwitch);

                        AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.ErrorHappens);
                    }
                }
                else
                {
                    AlertMsgs.Add("Link is malformed");
                }
            }
        }
    }
}
