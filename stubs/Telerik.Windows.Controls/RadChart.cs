// Stand-in for Telerik's RadChart (Silverlight): a chart.
namespace Telerik.Windows.Controls.Charting
{
    public class RadChart : System.Windows.Controls.Control
    {
    }
}
