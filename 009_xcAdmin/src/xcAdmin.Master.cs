using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using System.Threading;
using System.Security.Principal;
using Telerik.Web.UI;
using xcAdmin.Logic;


namespace xcAdmin
{
    /// <summary>
    /// Master page shared by the admin pages.
    /// </summary>
    public class xcAdminNoAction : MasterPage
    {
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected PlaceHolder FormDigestHolder;
        protected RadWindowManager RadWindowManager1;
        protected UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        public string BaseCulture { get; set; }

        /// <summary>
        /// Runs before content pages read BaseCulture, so they can use the same culture.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            //Set the BaseCulture to the current culture.
            //This is used in xcAdmin ContentPage Page_Init() to ensure that same
            //culture is set for all pages
            BaseCulture = Thread.CurrentThread.CurrentUICulture.LCID.ToString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Called on every request, postbacks included.
            MenuCommon.GetServerTimeOut(this.Page);
            
            // The compatibility setting is applied only on the first load of the page.
            if (!IsPostBack)
            {
                ((xcPage)Page).IE8Compatible(SPVersion.Version);
            }
        }

        /// <summary>
        /// Sets the browser page window title
        /// </summary>
        /// <param name="title">The new window title</param>
        public void SetTitle(string title)
        {
            // Throws if title is null; the title is always shown in upper case.
            Page.Title = title.ToUpper();
        }
    }
}
