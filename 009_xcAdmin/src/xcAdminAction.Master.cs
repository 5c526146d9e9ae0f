/*
 * Master page for the admin action pages. It gives content pages a settable title, a help link and
 * async postback registration through its ScriptManager.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.SPAccessCore;

namespace xcAdmin
{
    public partial class xcAdminAction : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.GetServerTimeOut(Page);

            // The cast requires every content page to be an xcPage. The compatibility call runs
            // only on first load, while the timeout call above runs on every request.
            if (!IsPostBack)
            {
                //Dispable IE8 Compatible Mode
                ((xcPage)this.Page).IE8Compatible(SPVersion.Version);  
            }  

        }
        public void SetTitle(string title)
        {
            this.labelTitle.Text = title;
        }

        public void SetHelp(string HelpLink)
        {
            // Clicking the link calls the client-side OpenHelpEx function with HelpLink as its
            // single-quoted argument.
            lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + HelpLink + "');";  
        }

        public void SetHelpVisible(bool show)
        {
            this.lnkHelp.Visible = show;
        }

       

        public void SetRegisterPostBackControl(Control control)
        {
            this.ScriptManager.RegisterAsyncPostBackControl(control);

        }

        
    }
}
