// Stand-in for Microsoft.SharePoint.WebControls.ImageRegistration: registers an image of the page; it renders nothing itself.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ImageRegistration : Control
    {
        public string Name { get; set; }
    }
}
