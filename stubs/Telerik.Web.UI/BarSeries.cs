// Stand-in for Telerik.Web.UI.BarSeries (Telerik UI for ASP.NET AJAX): a bar series of a chart.

namespace Telerik.Web.UI
{
    public class BarSeries : SeriesBase
    {
        public override string SeriesType { get { return "Bar"; } }
    }
}
