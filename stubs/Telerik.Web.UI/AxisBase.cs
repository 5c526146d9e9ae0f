// Stand-in for Telerik.Web.UI.AxisBase (Telerik UI for ASP.NET AJAX): an axis of a chart.

namespace Telerik.Web.UI
{
    public abstract class AxisBase
    {
        private readonly AxisLabelsAppearance labelsAppearance = new AxisLabelsAppearance();
        private readonly AxisItemsCollection items = new AxisItemsCollection();

        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public decimal? Step { get; set; }
        public bool Visible { get; set; } = true;
        public AxisLabelsAppearance LabelsAppearance { get { return labelsAppearance; } }
        public AxisItemsCollection Items { get { return items; } }
    }
}
