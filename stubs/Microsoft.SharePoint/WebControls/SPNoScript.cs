// Stand-in for Microsoft.SharePoint.WebControls.SPNoScript: renders its content inside <noscript>.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class SPNoScript : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            output.RenderBeginTag(HtmlTextWriterTag.Noscript);
            base.Render(output);
            output.RenderEndTag();
        }
    }
}
