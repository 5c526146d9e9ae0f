// Stand-in for Telerik.Web.UI.HtmlChart.DateTimeBaseUnit (Telerik UI for ASP.NET AJAX): the time step of a date axis.

namespace Telerik.Web.UI.HtmlChart
{
    public enum DateTimeBaseUnit
    {
        Auto,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years,
    }
}
