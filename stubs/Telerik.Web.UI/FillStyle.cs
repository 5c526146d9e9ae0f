// Stand-in for Telerik.Web.UI.FillStyle (Telerik UI for ASP.NET AJAX): the fill colour of a chart element.
using System.Drawing;

namespace Telerik.Web.UI
{
    public class FillStyle
    {
        public Color BackgroundColor { get; set; }
    }
}
