// Stand-in for Telerik.Web.UI.RadSplitter (Telerik UI for ASP.NET AJAX): a splitter laying out panes side by side or stacked; rendered as a block holding its panes.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadSplitter : Panel
    {
        public Orientation Orientation { get; set; }
        public string Skin { get; set; }
        public bool LiveResize { get; set; }
        public bool ResizeWithParentPane { get; set; } = true;
        public bool ResizeWithBrowserWindow { get; set; }
        public bool FullScreenMode { get; set; }
        public int BorderSize { get; set; }
        public int PanesBorderSize { get; set; }
        public RenderMode RenderMode { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", ("RadSplitter " + (Orientation == Orientation.Horizontal ? "rspHorizontal " : "rspVertical ") + CssClass).Trim());
            string css = CssClass;
            CssClass = "";
            base.AddAttributesToRender(writer);
            CssClass = css;
        }
    }
}
