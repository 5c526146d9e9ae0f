/*
 * Wizard page holding one acceptance checkbox; Close returns its state, so InstallerForm.NextPage
 * stays on this page until the box is ticked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>The licence agreement page: Next goes on only once the agreement is accepted.</summary>
    public class EULAControl : InstallerControl
    {
        private readonly CheckBox acceptCheckBox = new CheckBox { Text = "I accept the terms in the License Agreement", Location = new Point(8, 360), AutoSize = true };

        public EULAControl()
        {
            Controls.Add(acceptCheckBox);
        }

        protected internal override void Open()
        {
            // A silent run starts with the box ticked; otherwise each opening of the page clears
            // it again.
            acceptCheckBox.Checked = SilentInstall;
            base.Open();
        }

        protected internal override bool Close()
        {
            return acceptCheckBox.Checked;
        }
    }
}
