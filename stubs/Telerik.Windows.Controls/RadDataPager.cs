// Stand-in for Telerik's RadDataPager (Silverlight): a pager over a grid's data.
namespace Telerik.Windows.Controls
{
    public class RadDataPager : System.Windows.Controls.Control
    {
    }
}
