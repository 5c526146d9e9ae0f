// Stand-in for Telerik.Web.UI.AxisItem (Telerik UI for ASP.NET AJAX): a fixed label of a chart axis.

namespace Telerik.Web.UI
{
    public class AxisItem
    {
        public AxisItem()
        {
        }

        public AxisItem(string labelText)
        {
            LabelText = labelText;
        }

        public string LabelText { get; set; }
    }
}
