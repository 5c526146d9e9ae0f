// Stand-in for Telerik's RadGridView (Silverlight): a data grid.
namespace Telerik.Windows.Controls
{
    public class RadGridView : System.Windows.Controls.DataGrid
    {
    }
}
