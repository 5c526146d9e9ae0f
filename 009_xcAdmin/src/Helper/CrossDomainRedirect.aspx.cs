/*
 * Page code-behind whose load handler is empty, so the page runs no server logic on load.
 */
namespace xcAdmin.Helper
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public class CrossDomainRedirect : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
