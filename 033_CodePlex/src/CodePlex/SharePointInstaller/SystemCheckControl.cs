/*
 * Runs the prerequisite checks when its page opens, lists each one as OK or Failed, and through
 * Close blocks Next until they pass. If they pass while this is still the last page, it appends
 * the pages the chosen operation needs, always ending with the process page, so the wizard's page
 * list grows as it runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Checks that the SharePoint farm is reachable (and, to repair or uninstall, that the
    /// ControlPoint web application is there), then adds the pages of the operation: licence
    /// agreement, targets and options to install, repair to repair, and the process page.
    /// </summary>
    public class SystemCheckControl : InstallerControl
    {
        private readonly ListBox checksListBox = new ListBox { Location = new Point(8, 8), Size = new Size(480, 300) };
        private string password;
        private string operation;
        private bool passed;

        public bool RequireMOSS { get; set; }

        public bool RequireSearchSKU { get; set; }

        public SystemCheckControl()
        {
            Controls.Add(checksListBox);
        }

        public void SetPassword(string psw)
        {
            password = psw;
        }

        public void SetInstallOperation(string op)
        {
            operation = op;
        }

        protected internal override void Open()
        {
            checksListBox.Items.Clear();
            // Checks run in order and stop at the first failure; the web application check is made
            // for every operation but "install".
            passed = Check("SharePoint farm", () => SPFarm.Local != null);
            if (passed && operation != "install")
            {
                passed = Check("ControlPoint web application " + InstallConfiguration.ControlPointURL, () => InstallProcessControl.GetBelvovanWebApp() != null);
            }
            // Pages are added only while this page is last, so opening it again does not add them
            // twice; Form must already be set, as InstallerForm.NextPage does before Open.
            if (passed && Form.ContentControls.IndexOf(this) == Form.ContentControls.Count - 1)
            {
                if (operation == "install")
                {
                    Form.ContentControls.Add(Program.CreateEULAControl());
                    Form.ContentControls.Add(Program.CreateDeploymentTargetsControl());
                    Form.ContentControls.Add(Program.CreateOptionsControl());
                }
                else if (operation == "repair")
                {
                    Form.ContentControls.Add(Program.CreateRepairControl());
                }
                // Every operation ends with the process page; one that is neither install nor
                // repair gets only this page.
                Form.ContentControls.Add(Program.CreateProcessControl());
                foreach (InstallerControl page in Form.ContentControls)
                {
                    // On a silent run every page in the list, earlier ones and this one included,
                    // is marked silent and auto-dismissed.
                    if (SilentInstall)
                    {
                        page.SilentInstall = true;
                        page.AutoDismiss();
                    }
                }
            }
            if (passed && SilentInstall)
            {
                AutoDismiss();
            }
            base.Open();
        }

        protected internal override bool Close()
        {
            return passed;
        }

        private bool Check(string name, Func<bool> check)
        {
            // An exception from a check counts as a failure and is traced with the check's name,
            // so a throwing check shows as Failed instead of ending the installer.
            bool ok;
            try
            {
                ok = check();
            }
            catch (Exception ex)
            {
                InstallProcessControl.TraceWrite("System check '" + name + "': " + ex.Message);
                ok = false;
            }
            checksListBox.Items.Add((ok ? "OK: " : "Failed: ") + name);
            return ok;
        }
    }
}
