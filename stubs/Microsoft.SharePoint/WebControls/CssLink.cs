// Stand-in for Microsoft.SharePoint.WebControls.CssLink: emits a <link> for each style sheet the page registered with CssRegistration.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class CssLink : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            foreach (string name in CssRegistration.Registered(Context))
            {
                output.AddAttribute(HtmlTextWriterAttribute.Rel, "stylesheet");
                output.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
                output.AddAttribute(HtmlTextWriterAttribute.Href, name.Contains("/") ? name : "/_layouts/1033/styles/" + name);
                output.RenderBeginTag(HtmlTextWriterTag.Link);
                output.RenderEndTag();
            }
        }
    }
}
