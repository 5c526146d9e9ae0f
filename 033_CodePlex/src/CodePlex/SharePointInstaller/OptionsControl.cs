/*
 * Read-only summary page that lists the install settings as three lines of text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>The installation options: the settings this run deploys with.</summary>
    public class OptionsControl : InstallerControl
    {
        private readonly Label optionsLabel = new Label { Location = new Point(8, 20), AutoSize = true };

        public OptionsControl()
        {
            Controls.Add(optionsLabel);
        }

        protected internal override void Open()
        {
            // Rebuilt on every Open, so the text shows the InstallConfiguration values at the
            // moment the page is shown, not when it was built.
            optionsLabel.Text = "ControlPoint URL: " + InstallConfiguration.ControlPointURL +
                "\nDeploy help files: " + InstallConfiguration.DeployHelpFiles +
                "\nDeploy Belvovan features: " + InstallConfiguration.DeployBelvovanFeatures;
            base.Open();
        }
    }
}
