// Stand-in for Telerik.Web.UI.RadTextTile (Telerik UI for ASP.NET AJAX): a tile showing a text.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadTextTile : RadBaseTile
    {
        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Text);
        }
    }
}
