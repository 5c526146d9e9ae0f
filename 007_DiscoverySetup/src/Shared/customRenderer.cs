// Setup forms' helper (007, 030): renderer of the setup forms' nav tool strip; the checked button
// (the section shown) is drawn in the product's light blue.
using System.Drawing;
using System.Windows.Forms;

namespace DiscoverySetup
{
    public class customRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            ToolStripButton button = e.Item as ToolStripButton;
            if (button != null && (button.Checked || button.Selected))
            {
                using (SolidBrush brush = new SolidBrush(button.Checked ? clsColor.clrPantone2915C : clsColor.clrPantone7409C))
                {
                    e.Graphics.FillRectangle(brush, new Rectangle(Point.Empty, e.Item.Size));
                }
            }
            else
            {
                base.OnRenderButtonBackground(e);
            }
        }
    }
}
