// Stand-in for Telerik.Web.UI.DonutSeries (Telerik UI for ASP.NET AJAX): a donut series of a chart.

namespace Telerik.Web.UI
{
    public class DonutSeries : SeriesBase
    {
        public decimal HoleSize { get; set; }
        public decimal StartAngle { get; set; }
        public override string SeriesType { get { return "Donut"; } }
    }
}
