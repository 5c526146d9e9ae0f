/*
 * Reads UniqueId, User and Title from the query string on first load and exposes the first two,
 * plus the thread culture, through read-only properties. It also writes a loading-notifier script
 * and progress calls straight into the response, flushing each write so the browser gets it while
 * the request is still running.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;

namespace selraDex.Web
{
    public partial class CallSL : Belvovan.Lib.xcPage
    {
        /// <summary>
        /// Stays "nothing" when the request has no UniqueId, and also on postbacks, because it is
        /// only set on first load.
        /// </summary>
        private string pageid = "nothing";
        private string currentUser = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                string sUnqiueId = Request.QueryString["UniqueId"];
                if (!string.IsNullOrEmpty(sUnqiueId))
                {
                    this.pageid = sUnqiueId;
                }

                string sCurrentUser = Request.QueryString["User"];
                if (!string.IsNullOrEmpty(sCurrentUser))
                {
                    this.currentUser = sCurrentUser;
                }
                // Title is HTML-encoded before it reaches the label; without a Title the label
                // keeps its markup text.
                string sTitle = Microsoft.Security.Application.Encoder.HtmlEncode(Request.QueryString["Title"]);
                if (!string.IsNullOrEmpty(sTitle))
                {
                    this.labelTitle.Text = sTitle;
                }

                // The help link runs the client-side OpenHelpEx with a path one folder up, taken
                // from the Help resources.
                this.lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('../" + Resources.Help.InteractiveAnalysis + "');";
            }
        }

        public string PageId
        {
            get
            {
                return pageid;
            }
        }
        public string CurrentUser
        {
            get
            {
                return currentUser;
            }
        }

        public string PageCulture
        {
            get
            {
                // The culture name of the thread serving the request, such as "en-US".
                return Thread.CurrentThread.CurrentCulture.Name;
            }
        }

        public void initNotify(string StrSplash)
        {
            if (!IsPostBack)
            {
                // Does nothing on postbacks, so the loader script is written once per page view.
                Response.Write(string.Format(@"<script type='text/javascript' src='..\Scripts\loadingNotifier.js'></script>
              <script language='javascript' type='text/javascript'>
              initLoader('{0}');
              </script>", StrSplash));
                Response.Flush();
            }
        }

        public void Notify(string strPercent, string strMessage)
        {
            // strPercent goes into the script unquoted while strMessage is wrapped in single
            // quotes.
            Response.Write(string.Format("<script language='javascript' type='text/javascript'>setProgress({0},'{1}'); </script>", strPercent, strMessage));
            Response.Flush();

        }
    }
}
