// Stand-in for Telerik.Web.UI.PieSeries (Telerik UI for ASP.NET AJAX): a pie series of a chart.

namespace Telerik.Web.UI
{
    public class PieSeries : SeriesBase
    {
        public decimal StartAngle { get; set; }
        public override string SeriesType { get { return "Pie"; } }
    }
}
