// Stand-in for Telerik.Web.UI.PlotArea (Telerik UI for ASP.NET AJAX): the plot area of a chart: its series and axes.

namespace Telerik.Web.UI
{
    public class PlotArea
    {
        private readonly SeriesCollection series = new SeriesCollection();
        private readonly XAxis xAxis = new XAxis();
        private readonly YAxis yAxis = new YAxis();

        public SeriesCollection Series { get { return series; } }
        public XAxis XAxis { get { return xAxis; } }
        public YAxis YAxis { get { return yAxis; } }
    }
}
