// Stand-in for Telerik.Web.UI.YAxis (Telerik UI for ASP.NET AJAX): the value axis of a chart.

namespace Telerik.Web.UI
{
    public class YAxis : AxisBase
    {
    }
}
