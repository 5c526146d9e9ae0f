// Setup forms' helper (007, 030): a tab control whose pages are switched by code (the nav bar,
// the schedule radios) and whose tab headers are not shown outside the designer.
using System.Drawing;
using System.Windows.Forms;

namespace DiscoverySetup
{
    public class NoTabsTabControl : TabControl
    {
        public NoTabsTabControl()
        {
            Appearance = TabAppearance.FlatButtons;
            ItemSize = new Size(0, 1);
            SizeMode = TabSizeMode.Fixed;
        }

        protected override void WndProc(ref Message m)
        {
            // TCM_ADJUSTRECT: let the pages take the whole control, outside the designer.
            if (m.Msg == 0x1328 && !DesignMode)
                m.Result = (System.IntPtr)1;
            else
                base.WndProc(ref m);
        }
    }
}
