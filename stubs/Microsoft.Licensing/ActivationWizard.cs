// Stand-in for the licensing vendor's SDK: the activation dialog. It takes a licence key and sends
// it to the licence server, which (no server being reachable here) always refuses: no licence is
// ever stored.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Licensing
{
    public class ActivationWizard : Form, IActivationWizard
    {
        private readonly TextBox keyBox = new TextBox { Location = new Point(12, 40), Width = 300 };
        private readonly Label message = new Label { Location = new Point(12, 12), AutoSize = true };

        public ActivationWizard(string productName, string productVersion)
        {
            Text = productName + " " + productVersion + " Activation";
            ClientSize = new Size(330, 110);
            var activate = new Button { Text = "Activate", Location = new Point(12, 72) };
            activate.Click += (s, e) => Activate(keyBox.Text);
            var cancel = new Button { Text = "Cancel", Location = new Point(100, 72), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { message, keyBox, activate, cancel });
            CancelButton = cancel;
        }

        public ActivationWizardOperation SelectedOperation { get; set; }

        public string LicenseKey
        {
            get { return keyBox.Text; }
            set { keyBox.Text = value; }
        }

        public void NavigateToPage(ActivationWizardPage page, bool skipPrevious)
        {
            message.Text = page == ActivationWizardPage.ActivationKey ? "Enter the activation key:" : "Select how to activate:";
        }

        /// <summary>The licence server refuses every key.</summary>
        private void Activate(string key)
        {
            MessageBox.Show(this, "The licence server refused the activation of key '" + key + "'.", Text);
        }
    }
}
