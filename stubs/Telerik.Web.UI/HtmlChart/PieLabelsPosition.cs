// Stand-in for Telerik.Web.UI.HtmlChart.PieLabelsPosition (Telerik UI for ASP.NET AJAX): where a pie or donut series puts its labels.

namespace Telerik.Web.UI.HtmlChart
{
    public enum PieLabelsPosition
    {
        Center,
        InsideEnd,
        OutsideEnd,
        Column,
    }
}
