// Stand-in for Telerik.Web.UI.AxisLabelsAppearance (Telerik UI for ASP.NET AJAX): the labels of a chart axis.

namespace Telerik.Web.UI
{
    public class AxisLabelsAppearance
    {
        public string DataFormatString { get; set; }
        public int Step { get; set; } = 1;
        public int RotationAngle { get; set; }
        public bool Visible { get; set; } = true;
    }
}
