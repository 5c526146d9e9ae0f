/*
 * User control for delayed site deletion settings: a retention day count (default 10), a backup
 * checkbox (default on) and a backup location prefilled from the user's stored
 * "DELETESITELOCATION" info. The archive label and help link show only when the
 * ARCHIVEAUDITLOGCONNECTIONSTRING app setting is non-empty. The hosting page reads and sets the
 * values, and reaches the controls themselves, through the public properties.
 */
using System;
using Belvovan.Lib;
using Microsoft.Security.Application;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public class xcDelayedDelete : System.Web.UI.UserControl
    {
        protected PlaceHolder phDeleteSettings;
        protected xcLabel XcLabel1;
        protected xcTextBox txtDeleteDays;
        protected xcLabel XcLabel2;
        protected RangeValidator RangeValidator1;
        protected xcCheckBox chkBackup;
        protected xcLabel XcLabel3;
        protected xcTextBox txtBackupLoc;
        protected xcLabel xcLabelArchive;
        protected xcHyperLink lnkHelpDS;

        public int Days
        {
            set
            {
                txtDeleteDays.Text = Encoder.HtmlEncode(value.ToString());
            }
            get
            {
                // Empty or non-numeric text yields 0 because TryParse leaves res at zero on
                // failure.
                int res = 0;
                int.TryParse(txtDeleteDays.Text, out res);
                return res;
            }
        }

        public bool Backup
        {
            set
            {
                chkBackup.Checked = value;
            }
            get
            {
                return chkBackup.Checked;
            }
        }

        public string BackupLocation
        {
            set
            {
                txtBackupLoc.Text = value;
            }

            get
            {
                return txtBackupLoc.Text;
            }
        }

        public xcCheckBox BackupControl
        {
            get { return chkBackup; }
        }


        public xcTextBox BackupLocationControl
        {
            get { return txtBackupLoc; }
        }

        public PlaceHolder HideDeleteSettings
        {
            get { return phDeleteSettings; }
        }


        #region "Page Events"
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                txtDeleteDays.Text = Encoder.HtmlEncode("10");
                chkBackup.Checked = true;
                // The stored location is read only on the first load, so a path typed by the user
                // survives postbacks.
                var doc = quaveRex.Logic.CommonProcessing.CommonC.GetPersonalInfo(Belvovan.SPAccessCore.SPAccessC.GetUserName(), "DELETESITELOCATION");
                if (doc != null)
                {
                    // The location is taken from the "Path" attribute of the stored document's
                    // root element.
                    txtBackupLoc.Text = doc.DocumentElement.Attributes["Path"].Value;
                }
            }
            if (string.IsNullOrEmpty(Belvovan.Lib.LibCommon.getAppSettings("ARCHIVEAUDITLOGCONNECTIONSTRING")))
            {
                xcLabelArchive.Visible = false;
                lnkHelpDS.Visible = false;
                return;
            }
            xcLabelArchive.Visible = true;
            lnkHelpDS.Visible = true;
        }

        #endregion

        public void Validate()
        {
        }

        protected void chkBackup_CheckedChanged(object sender, EventArgs e)
        {
            // The location box is editable only while backup is checked.
            if (chkBackup.Checked)
            {
                txtBackupLoc.Enabled = true;
                return;
            }
            txtBackupLoc.Enabled = false;
        }
    }
}
