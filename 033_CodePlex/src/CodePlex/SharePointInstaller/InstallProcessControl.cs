using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The wizard's last page, which runs the operation; also the installer's trace
    /// (ControlPointInstall.log in the temp folder), the ControlPoint web application lookup and the
    /// folder permissions for the service account.
    /// </summary>
    internal class InstallProcessControl : InstallerControl
    {
        private readonly Label statusLabel = new Label { Location = new Point(8, 20), AutoSize = true };
        private string password;
        private string operation;

        public InstallOperation Operation { get; set; }

        public InstallProcessControl()
        {
            Controls.Add(statusLabel);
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
            TraceWrite("Operation " + Operation + " (" + operation + ") for " + InstallConfiguration.ControlPointURL);
            statusLabel.Text = SubTitle + "\n" + Operation + " completed.";
            // The status Setup.exe reads back; a failure of the steps after the wizard replaces it.
            new InstallKeys().SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", "", "Success");
            if (SilentInstall)
            {
                AutoDismiss();
            }
            base.Open();
        }

        public static string TraceFile
        {
            get { return Path.Combine(Path.GetTempPath(), "ControlPointInstall.log"); }
        }

        public static void TraceWrite(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            Trace.WriteLine(line);
            try
            {
                File.AppendAllText(TraceFile, line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>The web application of the configured ControlPoint URL, or null.</summary>
        public static SPWebApplication GetBelvovanWebApp()
        {
            string url = InstallConfiguration.ControlPointURL;
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                return SPWebApplication.Lookup(new Uri(url));
            }
            catch (Exception ex)
            {
                TraceWrite("GetBelvovanWebApp: " + ex.Message);
                return null;
            }
        }

        /// <summary>Gives the account full control of the folder and what it holds; false on failure.</summary>
        public static bool SetUacPermissions(string target, string account)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(target);
                DirectorySecurity security = folder.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new NTAccount(account), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                folder.SetAccessControl(security);
                TraceWrite("uacpermissions: full control of '" + target + "' given to '" + account + "'");
                return true;
            }
            catch (Exception ex)
            {
                TraceWrite("uacpermissions failed for '" + target + "', '" + account + "': " + ex.Message);
                return false;
            }
        }
    }
}
