/*
 * Master page load handler: on every request it passes the page to the menu timeout helper, and on
 * first load it applies IE8 compatibility through the content page.
 */
namespace xcAdmin
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.Adapters;

    using xcAdmin.Logic;


    public partial class xcAdminEmptyNoUPanel : System.Web.UI.MasterPage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.GetServerTimeOut(this.Page);

            // Content pages must derive from Belvovan.Lib.xcPage, or this cast throws.
            if (!IsPostBack)
            {
                ((Belvovan.Lib.xcPage)this.Page).IE8Compatible(Belvovan.SPAccessCore.SPVersion.Version);
            }
        }
    }
}
