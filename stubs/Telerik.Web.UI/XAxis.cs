// Stand-in for Telerik.Web.UI.XAxis (Telerik UI for ASP.NET AJAX): the category axis of a chart.

namespace Telerik.Web.UI
{
    public class XAxis : AxisBase
    {
        public string DataLabelsField { get; set; }
        public HtmlChart.DateTimeBaseUnit? BaseUnit { get; set; }
    }
}
