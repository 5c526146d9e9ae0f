// Stand-in for Telerik.Web.UI.SeriesTooltipsAppearance (Telerik UI for ASP.NET AJAX): the tooltips of a chart series.
using System.Drawing;

namespace Telerik.Web.UI
{
    public class SeriesTooltipsAppearance
    {
        public Color BackgroundColor { get; set; }
        public Color Color { get; set; }
        public string DataFormatString { get; set; }
        public string ClientTemplate { get; set; }
        public bool Visible { get; set; } = true;
    }
}
