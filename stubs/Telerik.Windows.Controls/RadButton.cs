// Stand-in for Telerik's RadButton (Silverlight): a button.
namespace Telerik.Windows.Controls
{
    public class RadButton : System.Windows.Controls.Button
    {
    }
}
