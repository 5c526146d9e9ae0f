// Stand-in for Telerik.Web.UI.SeriesBase (Telerik UI for ASP.NET AJAX): a data series of a chart: its name, the field its values come from, and how it looks.

namespace Telerik.Web.UI
{
    public abstract class SeriesBase
    {
        private readonly SeriesAppearance appearance = new SeriesAppearance();
        private readonly SeriesTooltipsAppearance tooltipsAppearance = new SeriesTooltipsAppearance();
        private readonly SeriesLabelsAppearance labelsAppearance = new SeriesLabelsAppearance();

        public string Name { get; set; }
        public string DataFieldY { get; set; }
        public string DataFieldX { get; set; }
        public string ColorField { get; set; }
        public string NameField { get; set; }
        public bool Visible { get; set; } = true;
        public SeriesAppearance Appearance { get { return appearance; } }
        public SeriesTooltipsAppearance TooltipsAppearance { get { return tooltipsAppearance; } }
        public SeriesLabelsAppearance LabelsAppearance { get { return labelsAppearance; } }
        public abstract string SeriesType { get; }
    }
}
