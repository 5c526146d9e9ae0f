using System;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// A page of the installer wizard: a title and subtitle shown by the form above it. A page
    /// set to dismiss itself moves on to the next page as soon as it is shown (silent install).
    /// </summary>
    public class InstallerControl : UserControl
    {
        private bool autoDismiss;

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public bool SilentInstall { get; set; }

        /// <summary>The wizard the page is shown in.</summary>
        public InstallerForm Form { get; internal set; }

        public void AutoDismiss()
        {
            autoDismiss = true;
        }

        /// <summary>Called by the form when the page is shown.</summary>
        protected internal virtual void Open()
        {
            if (autoDismiss && Form != null)
            {
                Form.BeginInvoke(new MethodInvoker(Form.NextPage));
            }
        }

        /// <summary>Called by the form when Next is pressed; false keeps the page.</summary>
        protected internal virtual bool Close()
        {
            return true;
        }
    }
}
