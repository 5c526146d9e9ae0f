// Stand-in for Telerik.Web.UI.RadSplitBar (Telerik UI for ASP.NET AJAX): the bar between two panes of a splitter.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadSplitBar : WebControl
    {
        public SplitBarCollapseMode CollapseMode { get; set; }
        public bool EnableResize { get; set; } = true;

        public RadSplitBar()
            : base(HtmlTextWriterTag.Div)
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", ("rspResizeBar " + CssClass).Trim());
            string css = CssClass;
            CssClass = "";
            base.AddAttributesToRender(writer);
            CssClass = css;
        }
    }
}
