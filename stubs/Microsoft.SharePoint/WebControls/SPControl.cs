// Stand-in for Microsoft.SharePoint.WebControls.SPControl: the site and web of a web request.
using System.Web;

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl : System.Web.UI.Control
    {
        /// <summary>The web the request's URL is in.</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.GetContext(context).Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            return SPContext.GetContext(context).Site;
        }
    }
}
