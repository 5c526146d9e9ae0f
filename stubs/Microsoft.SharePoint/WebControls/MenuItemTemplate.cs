// Stand-in for Microsoft.SharePoint.WebControls.MenuItemTemplate: one item of a SharePoint menu, rendered as a link.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Renders only a plain link with the text, description and navigate URL, not SharePoint's menu
    /// markup or script.
    /// </summary>
    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }
        public string Description { get; set; }
        public string ClientOnClickNavigateUrl { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            output.AddAttribute(HtmlTextWriterAttribute.Href, ClientOnClickNavigateUrl ?? "#");
            if (!string.IsNullOrEmpty(Description))
                output.AddAttribute(HtmlTextWriterAttribute.Title, Description);
            output.RenderBeginTag(HtmlTextWriterTag.A);
            output.WriteEncodedText(Text ?? "");
            output.RenderEndTag();
        }
    }
}
