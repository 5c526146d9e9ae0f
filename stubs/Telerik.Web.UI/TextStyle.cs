// Stand-in for Telerik.Web.UI.TextStyle (Telerik UI for ASP.NET AJAX): the text style of chart labels.
using System.Drawing;

namespace Telerik.Web.UI
{
    public class TextStyle
    {
        public Color Color { get; set; }
        public int FontSize { get; set; }
        public string FontFamily { get; set; }
        public bool Bold { get; set; }
    }
}
