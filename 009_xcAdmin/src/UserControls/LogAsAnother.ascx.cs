/*
 * User control for the user menu. On first load it relabels the menu's 'login as different user'
 * and sign-out items from resources and, on newer platform versions, sets a background style
 * string. SetVisibility is called from outside and shows either the sign-out menu or the sign-in
 * link, depending on authentication and the FarmID query value.
 */
namespace xcAdmin.UserControls
{
    using System;
    using System.Web;
    using System.Web.UI;

    using Belvovan.CommonCore;
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPAccessCore;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    public class LogAsAnother : System.Web.UI.UserControl
    {
        protected ScriptLink ScriptLink2;
        protected CssLink CssLink1;
        protected PersonalActions ExplicitLogout;
        protected ApplicationPageLink ExplicitLogin;

        /// <summary>
        /// Stays empty unless the platform version is SPV14 or later, when it holds an inline
        /// background-color declaration.
        /// </summary>
        public string bckgcolor = "";
      
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                    bckgcolor = "  background-color: #003399;";
                ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser").Text = xcAdminResources.ANOTHERUSER;
                ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser").Description = xcAdminResources.ANOTHERUSERTIP;

                ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser2").Text = xcAdminResources.ANOTHERUSER;
                ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser2").Description = xcAdminResources.ANOTHERUSERTIP;

                ExplicitLogout.GetMenuItem("ID_logout").Text = xcAdminResources.SIGHNOUT;
                ExplicitLogout.GetMenuItem("ID_logout").Description = xcAdminResources.SIGNOUTTIP;
            }
            // Runs on every request, postbacks included, unlike the menu relabelling above.
            SPACompatible.SetAxdManage(ScriptLink2, false);
        }

        public void SetVisibility()
        {
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                ExplicitLogout.Visible = true;
                // The menu is hidden when FarmID is absent or equals this farm's ID, so it stays
                // visible only when FarmID names a different farm.
                if (Request.QueryString["FarmID"] == null || Request.QueryString["FarmID"].ToString() == SPAccessC.GetFarmId().ToString())
                {
                    ExplicitLogout.Visible = false;
                }  
            }
            else
            {
                // The login link is made visible and forced to display:block; the authenticated
                // branch never touches it.
                ExplicitLogin.Visible = true;
                ExplicitLogin.Attributes.CssStyle.Add("display", "block");
            }
        }
    }
}
