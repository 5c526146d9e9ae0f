// Stand-in for Telerik.Web.UI.ChartTitle (Telerik UI for ASP.NET AJAX): the title of a chart.

namespace Telerik.Web.UI
{
    public class ChartTitle
    {
        public string Text { get; set; }
    }
}
