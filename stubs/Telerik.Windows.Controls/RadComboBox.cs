// Stand-in for Telerik's RadComboBox (Silverlight): a drop-down list.
namespace Telerik.Windows.Controls
{
    public class RadComboBox : System.Windows.Controls.ComboBox
    {
    }
}
