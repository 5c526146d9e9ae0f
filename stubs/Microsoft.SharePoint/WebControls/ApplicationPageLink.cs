// Stand-in for Microsoft.SharePoint.WebControls.ApplicationPageLink: a link to an application page of the site (sign-in by default).
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class ApplicationPageLink : HyperLink
    {
        public ApplicationPageLink()
        {
            NavigateUrl = "/_layouts/Authenticate.aspx";
            Text = "Sign In";
        }
    }
}
