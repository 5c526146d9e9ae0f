/*
 * Sets up a SharePoint personal-actions menu and login link. On the first load it relabels the
 * switch-user and sign-out items from xcAdminResources and, under SPV14, sets the bckgcolor style
 * string. On every load below SPV15 it hands ScriptLink2 to SPACompatible.SetAxdManage.
 * SetVisibility shows the logout menu for authenticated users only when FarmID names a different
 * farm, and shows the login link to everyone else.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using System.ServiceModel;
using Microsoft.SharePoint.WebControls;


using Belvovan.SPAccessAdmin;

using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using System.Data.OleDb;


using galsaRio.Logic;

using Microsoft.SharePoint;


namespace xcAdmin.UserControls
{
    public partial class LogAsAnother15 : System.Web.UI.UserControl
    {        
        /// <summary>
        /// Stays empty on postbacks, because it is set only inside the first-load branch.
        /// </summary>
        public string bckgcolor = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (SPACompatible.VersionNumber() == SPVersion.SPV14)
                {
                    bckgcolor = "  background-color: #003399;";
                }
                // Each menu item is looked up by ID and skipped when GetMenuItem returns null, so
                // missing items are tolerated.
                MenuItemTemplate item = ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser");
                if (item != null)
                {
                    item.Text = xcAdminResources.ANOTHERUSER; item.Description = xcAdminResources.ANOTHERUSERTIP;
                }
                item = ExplicitLogout.GetMenuItem("ID_LoginAsDifferentUser2");
                if (item != null)
                {
                    item.Text = xcAdminResources.ANOTHERUSER; item.Description = xcAdminResources.ANOTHERUSERTIP;
                }
                item = ExplicitLogout.GetMenuItem("ID_logout");
                if (item != null)
                {
                    item.Text = xcAdminResources.SIGHNOUT; item.Description = xcAdminResources.SIGNOUTTIP;
                }
            }

            if (VersionCompatible.VersionNumber < SPVersion.SPV15)
            {
                Control c = this.FindControl("ScriptLink2");
                if (c != null)
                {
                    SPACompatible.SetAxdManage(c, false);
                }
            }
        }
        public void SetVisibility()
        {
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                ExplicitLogout.Visible = true;
                // A missing FarmID, or one equal to the local farm ID, hides the logout menu; only
                // a FarmID naming another farm keeps it visible.
                if (Request.QueryString["FarmID"] == null || Request.QueryString["FarmID"].ToString() == SPAccessC.GetFarmId().ToString())
                {
                    ExplicitLogout.Visible = false;
                }
            }
            else
            {
                // The inline display:block style forces the login link to show.
                ExplicitLogin.Visible = true;
                ExplicitLogin.Attributes.CssStyle.Add("display", "block");
            }
        }
    }
}
