// Stand-in for Telerik's RadNumericUpDown (Silverlight): a number within a range.
namespace Telerik.Windows.Controls
{
    public class RadNumericUpDown : System.Windows.Controls.Primitives.RangeBase
    {
    }
}
