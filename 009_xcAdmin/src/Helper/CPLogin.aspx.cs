/*
 * Login page for the admin site, working in two modes chosen by SPAccessC.isClientOM. A successful
 * sign-in or a cancel does not go straight back to the target. Instead, RedirectResponse sends the
 * browser to this page again with the validated target in REQUESTOR and LoggedIn=true. On that
 * load, Page_Load confirms the user is really logged in, hides the login control and opens the
 * target through a startup script. Every target URL must pass IsWebUrl, and any rejected URL is
 * replaced by the farm's default main page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Core.Logic.Navigation;
using Belvovan.AdminBridge.Logic;
using Belvovan.SPAccessCore;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Bridge = Belvovan.AdminBridge.Logic.Bridge;

namespace xcAdmin.Helper
{
    public class CPLogin : xcPage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Image imgRobin;
        protected xcPanel Palel1;
        protected Login Login_CP;
        protected xcLabel lblMessage;
        protected xcButton btnCancel;

        protected void Page_Load(object sender, EventArgs e)
        {
            var u = Page.User.Identity;
            string loggedInQueryString = Request.QueryString["LoggedIn"];

            // Hide the cancel button for 2013 visual web parts
            if (!SPAccessC.isClientOM)
            {
                // Visibility is set only on the first load and is kept across postbacks. The click
                // handler, however, must be attached on every request for the postback event to
                // fire.
                if (!IsPostBack)
                    this.btnCancel.Visible = true;

                btnCancel.Click += new EventHandler(btnCancel_Click);

            }

            // The LoggedIn flag alone is not trusted: the login check for the current mode must
            // also pass before the redirect script is emitted.
            if (!string.IsNullOrEmpty(loggedInQueryString) &&
                (((SPAccessC.isClientOM &&
                                Bridge.DetailsA.isClientUserLoggedIn())) ||
                 (!SPAccessC.isClientOM && Navigation.GetCloudUser() != null)))
            {
                // When the user is logged in. Redirect to the original page.
                string requestorURL = Request.QueryString["REQUESTOR"];
                if (!string.IsNullOrEmpty(requestorURL))
                {
                    // The framework has already decoded this query value, and it is validated here
                    // before use.
                    if (!IsWebUrl(requestorURL))
                        requestorURL = GetDefaultRequestorUrl();

                    Login_CP.Visible = false;
                    lblMessage.Text = imgRobin.AlternateText;
                    imgRobin.Visible = true;

                    // Persist RememberMe state
                    if (Request.QueryString["RememberMe"] == "true")
                        requestorURL = requestorURL + (requestorURL.IndexOf("?") < 0 ? "?" : "&") + "RememberMe=true";
                    // For example, x.aspx becomes x.aspx?RememberMe=true, and x.aspx?a=1 becomes
                    // x.aspx?a=1&RememberMe=true. The URL is JavaScript-string-encoded because it
                    // is embedded in a single-quoted literal.
                    string script = " this.ShowPage('" + HttpUtility.JavaScriptStringEncode(requestorURL) + "');";
                    ScriptManager.RegisterStartupScript(this, typeof(xcPage), "redirectToPage", script, true);
                    btnCancel.Visible = false;
                }
            }
            else
            {
                imgRobin.Visible = false;
            }
            // Focus goes to the login control on every load, including the post-login load where
            // the control is hidden.
            this.Login_CP.Focus();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancelling records the IgnoreCloud marker as the account and then takes the same
            // redirect path as a successful login.
            Navigation.StoreCloudAccount("IgnoreCloud", "IgnoreCloud");
            RedirectResponse();
        }

        protected void Login_CP_Authenticate(object sender, AuthenticateEventArgs e)
        {
            string loginFailedReason = string.Empty;
            string username = Login_CP.UserName;
            string password = Login_CP.Password;

            // CPAdmin's ControlStudio page calls the CPR web service which passes User.Identity.Name of NETWORK SERVICE.
            // Add this check to authenticate with the Tenant admin.
            if (SPAccessC.isClientOM)
            {
                string requestorURL = Request.QueryString["REQUESTOR"];
                // The target check ignores case, and only requests coming from the site
                // provisioning page authenticate against the tenant.
                if (requestorURL != null &&
                    requestorURL.ToLower().Contains("cpsiteprovisioning.aspx"))
                    e.Authenticated = SPACompatible.AuthenticateAgainstTenant(username, password, out loginFailedReason);
                else
                    e.Authenticated = SPACompatible.Authenticate(username, password, out loginFailedReason);
            }
            else
            {
                // Should log on against CP Admin
                e.Authenticated = MenuCommon.CheckRemoteUser(username, password);
            }

            if (e.Authenticated)
            {
                Login_CP.Visible = false;
                Login_CP.VisibleWhenLoggedIn = false; // hide the login control
                RedirectResponse();;
            }
            else
            {
                // loginFailedReason is filled in only by the client object model branch. When it
                // is empty, the Login control keeps its default failure text.
                if(!string.IsNullOrEmpty(loginFailedReason))
                    Login_CP.FailureText = "Your login attempt was not successful. " + loginFailedReason;
            }
        }

        private void RedirectResponse()
        {
            // Redirect the page to the original page.
            string requestorURL = Request.QueryString["REQUESTOR"];
            // A missing REQUESTOR falls back to the default page. A present one is URL-decoded and
            // must then pass IsWebUrl, or it is replaced by the default as well.
            if (requestorURL == null)
                requestorURL = GetDefaultRequestorUrl();
            else
            {
                requestorURL = Server.UrlDecode(requestorURL);
                if (!IsWebUrl(requestorURL))
                    requestorURL = GetDefaultRequestorUrl();
            }

            // The cast assumes the Login control's template holds a CheckBox with the ID
            // RememberMe. Its state is carried forward as a query flag.
            CheckBox chk = (CheckBox)Login_CP.FindControl("RememberMe");
            // For example, target /a/b.aspx with the box checked gives
            // CPLogin.aspx?REQUESTOR=%2fa%2fb.aspx&LoggedIn=true&RememberMe=true.
            requestorURL = "CPLogin.aspx?REQUESTOR=" + Server.UrlEncode(requestorURL) + @"&LoggedIn=true" + (chk.Checked ? "&RememberMe=true" : "");
            Response.Redirect(requestorURL);
        }

        private static string GetDefaultRequestorUrl()
        {
            // Joins the farm URL, the path from CoreCommon.FSLayoutsBelvovan and xcMain.aspx.
            // IsKnownHost also uses this URL's host as the only accepted host besides the
            // request's own.
            return CPCommonA.GetFarmUrl(SPAccessC.GetFarmId().ToString()) + CoreCommon.FSLayoutsBelvovan() + @"xcMain.aspx";
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            // Empty or unparsable strings are rejected. Absolute URLs must use http or https and
            // point at a known host.
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
                return false;
            if (uri.IsAbsoluteUri)
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && IsKnownHost(uri);

            // For a relative URL, any colon before the query or fragment rejects it. So
            // xcMain.aspx?x=a:b is accepted, while a path such as a:b is not.
            int end = url.IndexOfAny(new[] { '?', '#' });
            string path = end < 0 ? url : url.Substring(0, end);
            return path.IndexOf(':') < 0;
        }

        private static bool IsKnownHost(Uri uri)
        {
            HttpContext context = HttpContext.Current;
            // Hosts are compared ignoring case and ports, first against the current request's host
            // and then against the host of the farm default URL.
            if (context != null && string.Equals(uri.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase))
                return true;
            Uri farm;
            return Uri.TryCreate(GetDefaultRequestorUrl(), UriKind.Absolute, out farm) &&
                   string.Equals(uri.Host, farm.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
