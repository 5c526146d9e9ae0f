/*
 * Minimal master page. It applies the server timeout on every request, sets IE8 compatibility on
 * first load only, and lets content pages refresh its single update panel on demand.
 */
using System;

using Belvovan.CommonCore;
using Belvovan.Lib;

namespace xcAdmin
{
    public class xcAdminEmpty : System.Web.UI.MasterPage
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager;
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.GetServerTimeOut(Page);
            if (!IsPostBack)
                ((xcPage)Page).IE8Compatible(Belvovan.SPAccessCore.SPVersion.Version);
        }
        public void Update()
        {
            // Forces a partial-page refresh of this panel during an async postback.
            UpdatePanel1.Update();
        }
    }
}
