// Stand-in for Telerik.Web.UI.LineSeries (Telerik UI for ASP.NET AJAX): a line series of a chart.

namespace Telerik.Web.UI
{
    public class LineSeries : SeriesBase
    {
        public override string SeriesType { get { return "Line"; } }
    }
}
