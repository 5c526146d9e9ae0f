// Stand-in for Telerik.Web.UI.SeriesAppearance (Telerik UI for ASP.NET AJAX): how a chart series is drawn.

namespace Telerik.Web.UI
{
    public class SeriesAppearance
    {
        private readonly FillStyle fillStyle = new FillStyle();

        public FillStyle FillStyle { get { return fillStyle; } }
    }
}
