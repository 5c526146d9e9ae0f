// Stand-in for Telerik.Web.UI.SeriesLabelsAppearance (Telerik UI for ASP.NET AJAX): the value labels of a chart series.

namespace Telerik.Web.UI
{
    public class SeriesLabelsAppearance
    {
        private readonly TextStyle textStyle = new TextStyle();

        public string DataFormatString { get; set; }
        public string ClientTemplate { get; set; }
        public bool Visible { get; set; } = true;
        public HtmlChart.PieLabelsPosition Position { get; set; }
        public TextStyle TextStyle { get { return textStyle; } }
    }
}
