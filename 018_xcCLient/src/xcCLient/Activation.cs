/*
 * Shows the licence type and time left that LicenseServices reports, and reads them again on load
 * and after every Activate click. Activate passes the form to RenewLicense and then refreshes the
 * labels, so they reflect whatever renewal did. Close and Esc both end the dialog with a Cancel
 * result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using xcActivation;

namespace xcClient
{
    /// <summary>
    /// The window xcClient opens without arguments: the ControlPoint licence on this machine (type
    /// and time left) and the activation dialog to renew it.
    /// </summary>
    public class Activation : Form
    {
        private readonly Label licenseTypeLabel = new Label { Location = new Point(12, 16), AutoSize = true };
        private readonly Label timeLeftLabel = new Label { Location = new Point(12, 40), AutoSize = true };
        private readonly Button activateButton = new Button { Text = "Activate...", Location = new Point(12, 72), AutoSize = true };
        /// <summary>
        /// Close works in two ways: it is the form's CancelButton, so Esc triggers it, and its
        /// Click handler also closes the form directly.
        /// </summary>
        private readonly Button closeButton = new Button { Text = "Close", Location = new Point(112, 72), DialogResult = DialogResult.Cancel };

        public Activation()
        {
            Text = "ControlPoint Activation";
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Controls.AddRange(new Control[] { licenseTypeLabel, timeLeftLabel, activateButton, closeButton });
            CancelButton = closeButton;
            activateButton.Click += (s, e) =>
            {
                LicenseServices.RenewLicense(this);
                // Runs after RenewLicense returns, so the labels show the licence state after the
                // attempt, whether or not it succeeded.
                ShowLicense();
            };
            closeButton.Click += (s, e) => Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowLicense();
        }

        private void ShowLicense()
        {
            licenseTypeLabel.Text = "License: " + LicenseServices.LicenseType;
            // When TimeLeft is null the label shows a dash instead of an empty value.
            timeLeftLabel.Text = "Time left: " + (LicenseServices.TimeLeft ?? "-");
        }
    }
}
