// Stand-in for Telerik.Web.UI.RadPane (Telerik UI for ASP.NET AJAX): one pane of a splitter: a block of content, or of the page at ContentUrl, that can be collapsed.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadPane : Panel
    {
        public string ContentUrl { get; set; }
        public bool Collapsed
        {
            get { object o = ViewState["Collapsed"]; return o != null && (bool)o; }
            set { ViewState["Collapsed"] = value; }
        }
        /// <summary>
        /// Locked, the size limits, Scrolling and the client handlers are only stored here and
        /// never rendered, whereas Telerik's pane applies them when the splitter lays it out or
        /// resizes it.
        /// </summary>
        public bool Locked { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
        public int MinHeight { get; set; }
        public int MaxHeight { get; set; }
        public bool Scrolling { get; set; }
        public string OnClientResized { get; set; }
        public string OnClientCollapsed { get; set; }
        public string OnClientExpanded { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (Collapsed)
            {
                Style["display"] = "none";
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ContentUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(ContentUrl));
                writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                writer.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
                writer.AddAttribute("frameborder", "0");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
                return;
            }
            base.RenderContents(writer);
        }
    }
}
