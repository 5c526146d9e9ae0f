// Stand-in for Telerik.Web.UI.AreaSeries (Telerik UI for ASP.NET AJAX): an area series of a chart.

namespace Telerik.Web.UI
{
    public class AreaSeries : SeriesBase
    {
        public override string SeriesType { get { return "Area"; } }
    }
}
