// Stand-in for Telerik.Web.UI.ColumnSeries (Telerik UI for ASP.NET AJAX): a column series of a chart.

namespace Telerik.Web.UI
{
    public class ColumnSeries : SeriesBase
    {
        public override string SeriesType { get { return "Column"; } }
    }
}
