// Stand-in for Microsoft.SharePoint.WebControls.ImageLink: preloads the page's registered images; with none registered it renders nothing.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ImageLink : Control
    {
    }
}
