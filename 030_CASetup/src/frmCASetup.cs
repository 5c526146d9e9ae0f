/*
 * Reads the configuration of two Windows services, lets the user edit their thread and timer
 * settings, trace switch levels and, when enabled, hosted settings, and writes them back when OK
 * is clicked. Each service's path comes from WMI. The left tool strip buttons carry numeric tags,
 * and tsb_Click maps each tag to a page of tcSettings, filling some pages on their first visit.
 * The Service page starts, stops, pauses and resumes the selected service, and can change its
 * log-on account through WMI and an LSA rights call. The Monitor page runs one summary SQL query,
 * once or on a timer. A change tracker is built at the end of CASetup_Load, so closing the form
 * can offer to save through btnOk_Click with a null sender.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Management;
using System.DirectoryServices.AccountManagement;
using CPCACommon;
using ConfigFrameWork;

namespace CASetup
{
    public partial class frmCASetup : Form
    {
        /// <summary>
        /// Stays null until CASetup_Load builds it. PopulateServiceTab, CASetup_FormClosing and
        /// LastColumnComboSelectionChanged all read it, so they rely on Load having run first.
        /// </summary>
        private FormControlChangeTracker _dirtyTracker = null;

        private const string CAServiceConfigName = "CPCAServices.xml";

        public frmCASetup()
        {
            // Set before InitializeComponent and read at the tsbHost line below. Because it is
            // false here, the host button starts hidden and Load's jump to the host page does not
            // happen.
            IsO365 = false;
            InitializeComponent();
            // myTimer is created by its field initializer, which runs before this constructor
            // body. The timer therefore exists here even though the designer never creates it.
            this.myTimer.Tick += new EventHandler(myTimer_Tick);

            // These colours replace the CornflowerBlue values the designer assigns.
            this.BackColor = clsColor.clrPantone285C;
            scNav.BackColor = clsColor.clrPantone285C;
            btnOk.BackColor = clsColor.clrPantone285C;
            btnCancel.BackColor = clsColor.clrPantone285C;

            btnStart.BackColor = clsColor.clrPantone2915C;
            btnStop.BackColor = clsColor.clrPantone2915C;
            btnPause.BackColor = clsColor.clrPantone2915C;
            btnResume.BackColor = clsColor.clrPantone2915C;
            btnApply.BackColor = clsColor.clrPantone2915C;

            btnStart.ForeColor = clsColor.clrVerBG_White;
            btnStop.ForeColor = clsColor.clrVerBG_White;
            btnPause.ForeColor = clsColor.clrVerBG_White;
            btnResume.ForeColor = clsColor.clrVerBG_White;
            btnApply.ForeColor = clsColor.clrVerBG_White;

            // Hover switches a button to clrPantone7409C. Leave restores clrPantone2915C, the same
            // colour set above, so each of these five buttons returns to its starting colour.
            btnStart.MouseHover += new EventHandler(button_mousehover);
            btnStop.MouseHover += new EventHandler(button_mousehover);
            btnPause.MouseHover += new EventHandler(button_mousehover);
            btnResume.MouseHover += new EventHandler(button_mousehover);
            btnApply.MouseHover += new EventHandler(button_mousehover);

            btnStart.MouseLeave += new EventHandler(button_mouseleave);
            btnStop.MouseLeave += new EventHandler(button_mouseleave);
            btnPause.MouseLeave += new EventHandler(button_mouseleave);
            btnResume.MouseLeave += new EventHandler(button_mouseleave);
            btnApply.MouseLeave += new EventHandler(button_mouseleave);

            // Only the upload grid's headers are recoloured here; the results grid keeps the
            // designer's header colour.
            dgvUploadTraceSettings.ColumnHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;
            dgvUploadTraceSettings.RowHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;

            tsNav.Renderer = new customRenderer();

            // GetHostedSettings and CASetup_Load both test this visibility rather than IsO365.
            tsbHost.Visible = IsO365;

            // Runs in the constructor so both combo boxes already have their lists when Load's
            // SetThreadControls selects values in them.
            PopulateThreadControls();
        }

        private void CASetup_Load(object sender, EventArgs e)
        {
            // The monitor timer stays off until the auto-refresh box is ticked.
            myTimer.Enabled = false;

            // An empty path means the service is not installed. btnOk_Click skips writing the
            // configuration for any empty path.
            UploadServicePath = GetConfigurationFilePath("CPCAUploadService");
            ResultsServicePath = GetConfigurationFilePath("CPCAResultsService");
            uploadServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(UploadServicePath);
            resultsServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(ResultsServicePath);
            // The grids are filled here, but no page Tag is set. The first click on Trace
            // therefore fills them again from the same configuration objects.
            PopulateTraceSettings(dgvUploadTraceSettings, uploadServicesCfg);
            PopulateTraceSettings(dgvResultsTraceSettings, resultsServicesCfg);
            ((ToolStripButton)tsNav.Items["tsbGeneral"]).Checked = true;
            lblSectionHeader.Text = "General options for CA Services";
            SetThreadControls(uploadServicesCfg, cbUploadThread, txtUploadDelay, txtUploadInterval);
            SetThreadControls(resultsServicesCfg, cbResultsThread, txtResultsDelay, txtResultsInterval);

            // The monitor's connection string comes from the upload configuration when the version
            // is 365, and from the named app setting otherwise.
            if (SharePointHelper.SPVersion == 365)
                xcAdminConnectionstring = uploadServicesCfg.ConnectionString;
            else
            {
                List<AppSetting> settings = SharePointHelper.getAppSettings(new List<string>() { "xcAdminConnectionString" });
                xcAdminConnectionstring = settings.SingleOrDefault(s => s.Name == "xcAdminConnectionString").Value;
            }
            // GetResults queries through this connection. btnOk_Click may replace it with a new
            // one.
            oConnection = new dbConnection(xcAdminConnectionstring);

            // Host page only; while tsbHost is hidden this call is skipped and General stays
            // selected.
            if (tsbHost.Visible)
                tsb_Click(tsbHost, null);

            // The auto-refresh controls are excluded so that using the monitor does not count as
            // an unsaved edit.
            List<string> dirtyControlsToExclude = new List<string>()
            {
                "chkAutoRefresh",
                "cmbRefreshRate"
            };

            // Built last so that every value loaded above is taken as the clean starting state.
            _dirtyTracker = new FormControlChangeTracker(this, dirtyControlsToExclude);
            _dirtyTracker.SetAsClean();
        }

        private void CASetup_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes saves through btnOk_Click with a null sender, which suppresses its update
            // message boxes. No lets the form close without saving. Cancel keeps the form open by
            // setting e.Cancel.
            if (_dirtyTracker.IsDirty)
            {
                switch (
                    MessageBox.Show("Would you like to save changes before closing?", "Save Changes",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Yes:
                        btnOk_Click(null, null);
                        break;
                    case DialogResult.No:
                        //do nothing
                        break;
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The delay 0 and interval 1000 are defaults only; Load overwrites them from each
        /// service's configuration.
        /// </summary>
        private void PopulateThreadControls()
        {
            cbUploadThread.DataSource = numThreads;
            cbUploadThread.DisplayMember = "ItemText";
            cbUploadThread.ValueMember = "ItemValue";
            txtUploadDelay.Text = "0";
            txtUploadInterval.Text = "1000";
            // A list of its own: two boxes on one list share one selection.
            cbResultsThread.DataSource = new List<ListItem>(numThreads);
            cbResultsThread.DisplayMember = "ItemText";
            cbResultsThread.ValueMember = "ItemValue";
            txtResultsDelay.Text = "0";
            txtResultsInterval.Text = "1000";
        }

        /// <summary>
        /// The thread count is turned into text because the lists' values are built from strings.
        /// For example, 3 becomes "3" and matches the third item.
        /// </summary>
        private void SetThreadControls(ServiceConfig sc, ComboBox cb, TextBox txtDelay, TextBox txtInterval)
        {
            cb.SelectedValue = sc.Settings.NumberOfThreads.ToString();
            txtDelay.Text = sc.Settings.timersettings.TimeStartDelay.ToString();
            txtInterval.Text = sc.Settings.timersettings.TimeCheckCycle.ToString();
        }

        /// <summary>
        /// Returns the service's PathName as reported by WMI, or an empty string when no installed
        /// service has this name. It also overwrites the shared service property.
        /// </summary>
        protected string GetConfigurationFilePath(string servicename)
        {
            string returnvalue = string.Empty;
            service = ServiceController.GetServices()
                .AsEnumerable()
                .Where(services => services.ServiceName == servicename)
                .SingleOrDefault();
            if (service != null)
            {
                returnvalue = GetCAServiceWMIInfo(servicename).ServicePath;
            }
            return returnvalue;
        }

        /// <summary>
        /// Set by tsb_Click when the Upload or Results button is clicked. Start, Stop, Pause,
        /// Resume and Apply all act on whichever service was chosen last.
        /// </summary>
        private String ServiceName { get; set; }
        private string ConfigurationFilePath { get; set; }
        /// <summary>
        /// Shared by GetConfigurationFilePath and PopulateServiceTab; each call replaces it.
        /// </summary>
        private ServiceController service { get; set; }
        private ConfigFrameWork.ServiceConfig uploadServicesCfg { get; set; }
        private ConfigFrameWork.ServiceConfig resultsServicesCfg { get; set; }

        private void tsb_Click(object sender, EventArgs e)
        {
            string lblSectionHeaderText = "";
            ToolStripButton tsb = sender as ToolStripButton;
            // Button tags map to tab pages as follows: 0 and 1 map to themselves, 2 and 3 both go
            // to the Service page at index 2, 4 goes to Monitor, and 5 goes to Host at index 3.
            // For example, tag 3 gives tabIndex 2.
            int tagindex = Convert.ToInt32(tsb.Tag);
            int tabIndex = 0;
            int resultIndex = 2;
            int uploadIndex = 2;
            int hostIndex = 3;
            if (tagindex == 2)
            {
                tabIndex = uploadIndex;
            }
            else if (tagindex == 3)
            {
                tabIndex = resultIndex;
            }
            else if (tagindex == 5)
                tabIndex = hostIndex;
            else
            {
                tabIndex = tagindex;

            }
            // Checks the clicked button and unchecks every other button. The is test skips the
            // header labels and separators, because they are not ToolStripButtons.
            foreach (ToolStripItem ts in tsb.GetCurrentParent().Items)
            {
                if (ts == sender)
                {
                    ((ToolStripButton)ts).Checked = true;
                }
                else if (ts != sender && ts is ToolStripButton)
                {
                    ((ToolStripButton)ts).Checked = false;
                }
            }
            // Read before the switch so that each case can decide whether its page still needs
            // filling.
            bool HasBeenPopulated = this.HasBeenPopulated(tabIndex);
            switch (tagindex)
            {
                case 0:
                    lblSectionHeaderText = "General options for configuring CA Services";
                    break;
                case 1:
                    lblSectionHeaderText = "Change the trace settings for CA Services";
                    if (HasBeenPopulated == false)
                    {
                        PopulateTraceSettings(dgvUploadTraceSettings, uploadServicesCfg);
                        PopulateTraceSettings(dgvResultsTraceSettings, resultsServicesCfg);
                    }
                    break;
                // The Service page is refilled on every click because Upload and Results share it.
                // Clearing the Tag and the flag lets the step after the switch mark the page
                // again.
                case 2:
                    lblSectionHeaderText = "Interaction settings for working with CA Upload Service";
                    ServiceName = "CPCAUploadService";
                    PopulateServiceTab(ServiceName);
                    HasBeenPopulated = false;
                    tcSettings.TabPages[tabIndex].Tag = "";
                    break;
                case 3:
                    lblSectionHeaderText = "Interaction settings for working with CA Result Service";
                    ServiceName = "CPCAResultsService";
                    PopulateServiceTab(ServiceName);
                    HasBeenPopulated = false;
                    tcSettings.TabPages[tabIndex].Tag = "";
                    break;
                // Skipped while the timer runs, so a click does not interrupt auto refresh. With
                // no connection string the counts are set to 0 and the message explains why.
                case 4: //monitoring results
                    lblSectionHeaderText = "Monitor current state of ControlPoint Interface to CA";
                    if (!myTimer.Enabled)
                    {
                        bool enableControls = !string.IsNullOrEmpty(xcAdminConnectionstring);
                        lblQueueMessage.Visible = !enableControls;
                        chkAutoRefresh.Enabled = enableControls;
                        cmbRefreshRate.Enabled = enableControls;

                        if (enableControls)
                        {
                            PopulateScanResults();
                        }
                        else
                        {
                            lblQueueMessage.Text = "XcAdmin Database connection string not found";
                            lblTotalFiles.Text = "0";
                            lblUnsupported.Text = "0";
                            lblIntercepted.Text = "0";
                            lblWaiting.Text = "0";
                            lblPendingAssign.Text = "0";
                            lblProcessed.Text = "0";
                            lblInQueue.Text = "0";
                            lblRejected.Text = "0";
                        }
                    }

                    break;
                // When IsO365 is false this case sets no header, so the header label becomes
                // empty.
                case 5: //standard or 365
                    if (IsO365)
                    {
                        lblSectionHeaderText = "Change the O365 settings for Discovery Service";
                        if (HasBeenPopulated == false)
                        {
                            PopulateHostSettings(uploadServicesCfg);
                        }
                    }
                    break;
            }
            // Marks the page, so later clicks skip the first-visit fill for Trace and Host.
            if (HasBeenPopulated == false)
            {
                tcSettings.TabPages[tabIndex].Tag = "Populated";
            }
            lblSectionHeader.Text = lblSectionHeaderText;
            // The page switches only after its controls are filled.
            tcSettings.SelectedIndex = tabIndex;
        }

        /// <summary>
        /// Also called by the monitor timer on each tick.
        /// </summary>
        public void WriteTextMessage(string str)
        { 
            lblQueueMessage.Text = str;            
        }

        /// <summary>
        /// A page whose Tag is null or any other text counts as not yet filled.
        /// </summary>
        private bool HasBeenPopulated(int index)
        {
            string tagValue = "";
            if (tcSettings.TabPages[index].Tag != null)
            {
                tagValue = tcSettings.TabPages[index].Tag.ToString();
            }
            return tagValue == "Populated";

        }

        #region Trace Setings
        private void PopulateTraceSettings(DataGridView dgv, ServiceConfig sc)
        {
            // Clearing first means repeated calls do not add a second pair of columns.
            dgv.Columns.Clear();
            #region values
            DataTable switches = ServiceConfiguration.GetSwitchValues();
            DataTable srcTable = ServiceConfiguration.GetTraceSwitchValues(sc, IsO365);
            #endregion
            #region grid config
            var textCol = new DataGridViewTextBoxColumn();
            textCol.HeaderText = "Trace Switch";
            textCol.Width = 150;
            textCol.DataPropertyName = "SwitchText";
            textCol.ReadOnly = true;
            dgv.Columns.Add(textCol);

            var comboCol = new DataGridViewComboBoxColumn();
            comboCol.DataPropertyName = "SwitchValue";
            comboCol.HeaderText = "Value";
            comboCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Every SwitchValue in the bound table must appear among the SourceValue entries of
            // this list, or the grid cannot show the cell.
            comboCol.DataSource = switches;
            comboCol.ValueMember = "SourceValue";
            comboCol.DisplayMember = "SourceText";
            dgv.Columns.Add(comboCol);
            #endregion
            #region grid binding
            // Bound after the columns exist, so they attach by DataPropertyName.
            // GetTraceSwitchValues later reads this same table.
            dgv.DataSource = srcTable;
            #endregion
        }

        /// <summary>
        /// Reads only the upload configuration. On OK, the same host values are written to both
        /// configurations.
        /// </summary>
        private void PopulateHostSettings (ServiceConfig sc)
        {
            txtSiteUrl.Text = sc.O365Settings.HostedConfigUrl;
            txtTenantUrl.Text = sc.O365Settings.HostedCentralUrl;
            txtTenantAccount.Text = sc.O365Settings.HostedUserCredentials;
           
            // When no password is stored, the password box keeps whatever text it already holds.
            if (!string.IsNullOrEmpty(sc.O365Settings.HostedUserPassword))
                txtTenantPwd.Text = StringCipher.Decrypt(sc.O365Settings.HostedUserPassword, "CPCAService");

            txtSQLConnection.Text = sc.ConnectionString;
        }
        #endregion


        #region Service commands & controllers

        /// <summary>
        /// Takes the first two characters of hourstring as the hour and characters 3–4 as the AM/PM
        /// marker. For example, "07 PM" with "15" gives "07:15 PM", which parses to 19:15.
        /// </summary>
        private TimeSpan ToTimeSpan(string hourstring, string minstring)
        {
            string militaryString = String.Format("{0}:{1} {2}", hourstring.Substring(0, 2), minstring, hourstring.Substring(3, 2));
            DateTime time = DateTime.ParseExact(militaryString, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            return time.TimeOfDay;
        }
        /// <summary>
        /// Fills the Service page for the named service. It looks the service up again on each
        /// call, so the status shown is current when the page opens.
        /// </summary>
        private void PopulateServiceTab(string servicename)
        {
            service = ServiceController.GetServices()
                .AsEnumerable()
                .Where(services => services.ServiceName == servicename)
                .SingleOrDefault();
            if (service != null)
            {
                lblServiceName.Text = service.ServiceName;
                lblServiceDisplayName.Text = service.DisplayName;
                lblServiceStatus.Text = service.Status.ToString();
                // Filling the text boxes would mark the form dirty. The previous state is restored
                // afterwards, so only user edits count.
                bool prevState=_dirtyTracker.IsDirty;
                WMIInfo wInfo = GetCAServiceWMIInfo(servicename);
                txtDescription.Text = wInfo.ServiceDescription;
                txtPath.Text = wInfo.ServicePath;
                txtServiceAccount.Text = wInfo.ServiceAccount;
                // The account fields stay locked until chkChange is ticked. Setting Checked to
                // false raises CheckedChanged only if it was true, so the explicit disables cover
                // the case where it was already false.
                txtServiceAccount.Enabled = false;
                txtPassword.Enabled = false;
                txtConfirmPwd.Enabled = false;
                btnApply.Enabled = false;
                chkChange.Checked = false;
                _dirtyTracker.IsDirty = prevState;
                SetServiceButtons(servicename);
            }
            else
            {
                // If the service is missing, every action button is disabled and the labels keep
                // their previous text.
                btnStart.Enabled = false; btnStop.Enabled = false; btnPause.Enabled = false; btnResume.Enabled = false;
            }
        }

        /// <summary>
        /// Any WMI failure is swallowed. Fields assigned before the failure keep their values, and
        /// the rest stay at their defaults.
        /// </summary>
        private WMIInfo GetCAServiceWMIInfo(string servicename)
        {
            WMIInfo wi = new WMIInfo();


            try
            {
                string objPath = string.Format("Win32_Service.Name='{0}'", servicename);
                ManagementObject svcmgmt = new ManagementObject(objPath);
                svcmgmt.Get();
                wi.ServiceDescription = Convert.ToString(svcmgmt["Description"]);
                // Quotes around a path that contains spaces are removed, so "C:\Dir A\svc.exe" in
                // quotes becomes C:\Dir A\svc.exe.
                wi.ServicePath =svcmgmt["PathName"].ToString().Replace("\"", "");
                wi.ServiceAccount = svcmgmt["StartName"].ToString();
            }
            catch
            { }
            return wi;
        }

        /// <summary>
        /// The buttons offered depend on the status: Running allows Stop and Pause, Stopped allows
        /// Start, and Paused allows Stop and Resume. Pending states leave every button disabled.
        /// </summary>
        private void SetServiceButtons(string servicename)
        {
            btnStart.Enabled = false; btnStop.Enabled = false; btnPause.Enabled = false; btnResume.Enabled = false;
            ServiceControllerStatus s = ServiceController.GetServices()
                .AsEnumerable()
                .Where(services => services.ServiceName == servicename)
                .SingleOrDefault().Status;
            switch (s.ToString())
            {
                case "Running":
                    btnStop.Enabled = true; btnPause.Enabled = true;
                    break;
                case "Stopped":
                    btnStart.Enabled = true;
                    break;
                case "Paused":
                    btnStop.Enabled = true; btnResume.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// The action is chosen by the clicked button's Name.
        /// </summary>
        private void btnServiceAction_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            ServiceController sc = ServiceController.GetServices()
                .AsEnumerable()
                .Where(services => services.ServiceName == ServiceName)
                .SingleOrDefault();
            var status = ServiceControllerStatus.Running;
            // WaitForStatus throws a TimeoutException if the target state is not reached within 60
            // seconds. The catch below reports it, and the page is still refreshed.
            var timeout = TimeSpan.FromSeconds(60);
            try
            {
                switch (btn.Name)
                {
                    case "btnStart":
                        sc.Start();
                        status = ServiceControllerStatus.Running;
                        sc.WaitForStatus(status, timeout);
                        break;
                    case "btnStop":
                        sc.Stop();
                        status = ServiceControllerStatus.Stopped;
                        sc.WaitForStatus(status, timeout);
                        break;
                    case "btnPause":
                        sc.Pause();
                        status = ServiceControllerStatus.Paused;
                        sc.WaitForStatus(status, timeout);
                        break;
                    case "btnResume":
                        sc.Continue();
                        status = ServiceControllerStatus.Running;
                        sc.WaitForStatus(status, timeout);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // ServiceController caches Status, so Refresh is needed before the label shows the
            // state that resulted.
            sc.Refresh();
            lblServiceStatus.Text = sc.Status.ToString();
            SetServiceButtons(ServiceName);
        }


        #endregion

        #region Form Commands

        private void btnOk_Click(object sender, EventArgs e)
        {
            bool uploadConfigUpdated = false;
            bool resultConfigUpdated = false;

            // The file is re-read first, so parts of the configuration this form does not edit
            // keep the values now on disk.
            if (!string.IsNullOrEmpty(UploadServicePath))
            {
                //Get Latest Configuration
                uploadServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(UploadServicePath);
                #region Update Configuration
                // Only these sections are replaced. The file is then written and read back.
                uploadServicesCfg.Settings = GetUploadTimersettings();
                uploadServicesCfg.Switches = GetTraceSwitchValues(dgvUploadTraceSettings);
                if (IsO365)
                {
                    uploadServicesCfg.ConnectionString = txtSQLConnection.Text;
                    uploadServicesCfg.O365Settings = GetHostedSettings();
                }
                #endregion
                //Update file
                ServiceConfiguration.updateXmlConfig(uploadServicesCfg, UploadServicePath);
                // Reload settings to move them over to the main configuration
                uploadServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(UploadServicePath);
                uploadConfigUpdated = true;
            }

            if (!string.IsNullOrEmpty(ResultsServicePath))
            {
                //Get Latest Configuration
                resultsServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(ResultsServicePath);

                #region Update Configuration
                resultsServicesCfg.Settings = GetResultTimersettings();
                resultsServicesCfg.Switches = GetTraceSwitchValues(dgvResultsTraceSettings);
                if (IsO365)
                {
                    resultsServicesCfg.ConnectionString = txtSQLConnection.Text;
                    resultsServicesCfg.O365Settings = GetHostedSettings();
                }
                #endregion
                //Update file
                ServiceConfiguration.updateXmlConfig(resultsServicesCfg, ResultsServicePath);
                // Reload settings to move them over to the main configuration
                resultsServicesCfg = ConfigFrameWork.ServiceConfiguration.GetXmlConfig(ResultsServicePath);
                resultConfigUpdated = true;
            }

            // Marked clean before any message, so a save triggered from closing does not prompt
            // again.
            _dirtyTracker.SetAsClean();

            // A null sender, as sent from CASetup_FormClosing, skips every message box below.
            if (sender != null)
            {
                if (resultConfigUpdated && uploadConfigUpdated)
                {
                    // The monitor's connection is rebuilt only when both files were written and
                    // the SQL text is not empty.
                    if (IsO365 && !string.IsNullOrEmpty(txtSQLConnection.Text))
                        oConnection=new dbConnection(txtSQLConnection.Text);
                    MessageBox.Show("Configuration files for Upload and Results services has been updated", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    if (uploadConfigUpdated)
                    {
                        MessageBox.Show("Configuration file for Upload service has been updated", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    if (resultConfigUpdated)
                    {
                        MessageBox.Show("Configuration file for Results service has been updated", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// A null SelectedValue converts to 0. Delay or interval text that is not a whole number
        /// throws FormatException. The results values are read only after the upload file has been
        /// written.
        /// </summary>
        private ServiceSettings GetUploadTimersettings()
        {
            ServiceSettings s = new ServiceSettings();
            s.NumberOfThreads = Convert.ToInt32(cbUploadThread.SelectedValue);
            s.timersettings.TimeStartDelay = Convert.ToInt32(txtUploadDelay.Text);
            s.timersettings.TimeCheckCycle = Convert.ToInt32(txtUploadInterval.Text);
            return s;
        }

        private ServiceSettings GetResultTimersettings()
        {
            ServiceSettings s = new ServiceSettings();
            s.NumberOfThreads = Convert.ToInt32(cbResultsThread.SelectedValue);
            s.timersettings.TimeStartDelay = Convert.ToInt32(txtResultsDelay.Text);
            s.timersettings.TimeCheckCycle = Convert.ToInt32(txtResultsInterval.Text);
            return s;
        }

        /// <summary>
        /// While the host button is hidden, this returns a HostedSettings with nothing set. An
        /// empty password box leaves HostedUserPassword unset.
        /// </summary>
        private HostedSettings GetHostedSettings()
        {
            HostedSettings hs = new HostedSettings();
            if (tsbHost.Visible)
            {
                hs.HostedConfigUrl = txtSiteUrl.Text;
                hs.HostedCentralUrl = txtTenantUrl.Text;
                hs.HostedUserCredentials = txtTenantAccount.Text;

                if (!string.IsNullOrEmpty(txtTenantPwd.Text))
                    hs.HostedUserPassword = StringCipher.Encrypt(txtTenantPwd.Text, "CPCAService");

            }
            return hs;
        }
        /// <summary>
        /// Reads the bound DataTable rather than the grid cells. It recognises only the rows
        /// GeneralTrace and DatabaseTiming; rows with other names are ignored.
        /// </summary>
        private TraceConfigSwitches GetTraceSwitchValues(DataGridView dgv)
        {
            TraceConfigSwitches tcs = new TraceConfigSwitches();

            foreach (DataRow dr in (dgv.DataSource as DataTable).Rows)
            {
                string settingName = dr["SwitchText"].ToString();
                int settingValue = Convert.ToInt32(dr["SwitchValue"]);
                switch (settingName)
                {
                    case "GeneralTrace":
                        tcs.GeneralTrace = settingValue;
                        break;
                    case "DatabaseTiming":
                        tcs.DatabaseTiming = settingValue;
                        break;
                }
            }
            return tcs;
        }
       

        /// <summary>
        /// Close raises FormClosing, which offers to save unsaved edits.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks run in order: account, password, confirmation, then match. The first failure
        /// focuses its box and stops.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            string uName = null;
            string domain = null;
            if (string.IsNullOrEmpty(txtServiceAccount.Text))
            {
                MessageBox.Show("Please enter account", "Enter Account", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtServiceAccount.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                MessageBox.Show("Please enter password", "Enter Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPassword.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtConfirmPwd.Text))
            {
                MessageBox.Show("Please confirm password", "Confirm Password", MessageBoxButtons.OK, MessageBoxIcon.Error); ;
                txtConfirmPwd.Focus();
                return;
            }
            if (txtConfirmPwd.Text != txtPassword.Text)
            {
                MessageBox.Show("Password and Confirm Password do not match", "Passwords do not match", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPassword.Focus();
                return;
            }
            // "DOM\svc" gives domain DOM and user svc. "svc" leaves domain null. Any other number
            // of parts, such as "a\b\c", takes the first part as the user name with domain null.
            List<string> uParts = txtServiceAccount.Text.Split('\\').ToList();
            if (uParts.Count == 2)
            {
                domain = uParts[0];
                uName = uParts[1];
            }
            else
            {
                uName = uParts[0];
            }
            // The credentials are validated before anything on the service is changed.
            Domain_Authentication da = new Domain_Authentication(uName, txtPassword.Text, domain);
            if (!da.IsValid())
            {
                MessageBox.Show(string.Format("Account and/or Password is Invalid\r\n\n{0}", da.ValidationMessage), "Invalid Account and/or Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A successful change refills the page, which unticks chkChange and locks the account
            // fields again.
            if (setAccountForService(txtServiceAccount.Text, txtPassword.Text, ServiceName))
                PopulateServiceTab(ServiceName);
        }

        /// <summary>
        /// SeServiceLogonRight is the Windows "Log on as a service" right. Any exception shows a
        /// message box and returns false.
        /// </summary>
        private bool GrantUserLoginAsService(string account)
        {
            bool result = false;
            try
            {
                LsaHelper lsa = new LsaHelper();
                lsa.SetRights(account, "SeServiceLogonRight");
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                MessageBox.Show(string.Format("Failed to set Logon as a service right Exception: {0}", ex.Message), "Failed to set Logon as a service right", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return result;
        }

        /// <summary>
        /// The account is changed first and the logon right granted second. The success message
        /// appears only when both steps succeed.
        /// </summary>
        private bool setAccountForService(string account, string password, string serviceName)
        {
            bool result = true;
            result = UpdateAccountForService(account, password, serviceName);
            if (result)
                result = GrantUserLoginAsService(account);
            if(result)
                MessageBox.Show("Service account information changed successfully", "Service Account Updated", MessageBoxButtons.OK, MessageBoxIcon.Information);

            return result;
        }

        private bool UpdateAccountForService(string account, string password, string serviceName)
        {
            bool result = true;
            //Return codes of the Win32_Service Change method
            Dictionary<uint, string> errorMessage = new Dictionary<uint, string>();
            errorMessage.Add(0, "The request was accepted.");
            errorMessage.Add(1, "The request is not supported.");
            errorMessage.Add(2, "The user did not have the necessary access.");
            errorMessage.Add(3, "The service cannot be stopped because other services that are running are dependent on it.");
            errorMessage.Add(4, "The requested control code is not valid, or it is unacceptable to the service.");
            errorMessage.Add(5, "The requested control code cannot be sent to the service because the state of the service (Win32_BaseService.State property) is equal to 0, 1, or 2.");
            errorMessage.Add(6, "The service has not been started.");
            errorMessage.Add(7, "The service did not respond to the start request in a timely fashion.");
            errorMessage.Add(8, "Unknown failure when starting the service.");
            errorMessage.Add(9, "The directory path to the service executable file was not found.");
            errorMessage.Add(10, "The service is already running.");
            errorMessage.Add(11, "The database to add a new service is locked.");
            errorMessage.Add(12, "A dependency this service relies on has been removed from the system.");
            errorMessage.Add(13, "The service failed to find the service needed from a dependent service.");
            errorMessage.Add(14, "The service has been disabled from the system.");
            errorMessage.Add(15, "The service does not have the correct authentication to run on the system.");
            errorMessage.Add(16, "This service is being removed from the system.");
            errorMessage.Add(17, "The service has no execution thread.");
            errorMessage.Add(18, "The service has circular dependencies when it starts.");
            errorMessage.Add(19, "A service is running under the same name.");
            errorMessage.Add(20, "The service name has invalid characters.");
            errorMessage.Add(21, "Invalid parameters have been passed to the service.");
            errorMessage.Add(22, "The account under which this service runs is either invalid or lacks the permissions to run the service.");
            errorMessage.Add(23, "The service exists in the database of services available from the system.");
            errorMessage.Add(24, "The service is currently paused in the system.");


            var objPath = string.Format("Win32_Service.Name='{0}'", serviceName);
            try
            {
                using (ManagementObject Service = new ManagementObject(new ManagementPath(objPath)))
                {
                    // The order of these arguments follows the parameter order of the
                    // Win32_Service Change method. Null arguments leave those service properties
                    // unchanged, so only the account and password are updated.
                    var paramList = new object[11]  //invoke put parameter must be Object[]
                    {
                        null, //DisplayName
                        null, //PathName
                        null, //ServiceType
                        null, //ErrorControl
                        null, //StartMode
                        null, //DesktopInteract
                        account, //StartName
                        password, //StartPassword
                        null, //LoadOrderGroup
                        null, //LoadOrderGroupDependencies
                        null //ServiceDependencies
                    };
                    uint returnValue = (uint)Service.InvokeMethod("Change", paramList); //The InParameters are set.
                    if (returnValue == 0) //The Change Method Was Successfull
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                        // A code missing from the table throws KeyNotFoundException, which the
                        // catch below reports as an exception message.
                        MessageBox.Show(string.Format("Failed to change Service account information\nError code: {0}", errorMessage[returnValue]), "Failed to change Service account information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                MessageBox.Show(string.Format("Failed to change Service account information Exception: {0}", ex.Message), "Failed to change Service account information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return result;
        }

        /// <summary>
        /// The checkbox enables or disables the account, both password boxes and Apply together.
        /// </summary>
        private void chkChange_CheckedChanged(object sender, EventArgs e)
        {
            txtServiceAccount.Enabled = chkChange.Checked;
            txtPassword.Enabled = chkChange.Checked;
            txtConfirmPwd.Enabled = chkChange.Checked;
            btnApply.Enabled = chkChange.Checked;
        }

        #endregion

        #region styles

        private void button_mousehover(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.BackColor = clsColor.clrPantone7409C;
        }

        private void button_mouseleave(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.BackColor = clsColor.clrPantone2915C;
        }

        #endregion

        #region Misc events

        /// <summary>
        /// Wired only to the upload grid. Entering a value cell starts editing and drops its list
        /// open at once; a header position has index -1.
        /// </summary>
        private void dgvTraceSettings_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            var isRowDataRow = e.RowIndex != -1 && e.ColumnIndex != -1;
            DataGridView dgv = sender as DataGridView;
            if ((dgv.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn) && isRowDataRow)
            {
                dgv.BeginEdit(true);
                ((ComboBox)dgv.EditingControl).DroppedDown = true;
            }
        }

        /// <summary>
        /// The editing control is reused between cells. Removing the handler before adding it keeps
        /// one subscription, and leaving it off while SelectedValue is set stops that assignment
        /// from marking the form dirty.
        /// </summary>
        private void dgvTraceSettings_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is ComboBox)
            {
                ComboBox cb = e.Control as ComboBox;
                cb.SelectedIndexChanged -= LastColumnComboSelectionChanged;
                // The list opens on the cell's own level (Mono's editing control starts on the first).
                cb.SelectedValue = ((DataGridView)sender).CurrentCell.Value;
                cb.SelectedIndexChanged += LastColumnComboSelectionChanged;
            }
        }

        private void dgvTraceSettings_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // A value cell shows the level's name, as its list does.
            if (e.Value is int && ((DataGridView)sender).Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                // An integer is shown as its TraceLevel name; for example, 4 displays as Verbose
                // and 0 as Off.
                e.Value = ((System.Diagnostics.TraceLevel)e.Value).ToString();
                e.FormattingApplied = true;
            }
        }

        private void LastColumnComboSelectionChanged(object sender, EventArgs e)
        {
            // Any pick in a list counts as an edit for the close prompt.
            _dirtyTracker.IsDirty = true;
            // The pick goes to the bound row at once: OK reads the rows, not the editing control.
            ((IDataGridViewEditingControl)sender).EditingControlDataGridView.CurrentCell.Value = ((ComboBox)sender).SelectedValue;
        }

        /// <summary>
        /// Ticking the box fetches counts at once and then starts the timer. Unticking it stops the
        /// timer and fetches the counts once more.
        /// </summary>
        private void chkAutoRefresh_Click(object sender, EventArgs e)
        {
            if (chkAutoRefresh.Checked)
            {
                // Runs before the rate is read, because PopulateScanResults puts "3" into an empty
                // rate box. The next line then yields 3000 ms.
                PopulateScanResults();
                TimerStartTime = System.DateTime.Now;
                int intervalValueInSec = Convert.ToInt32(cmbRefreshRate.Text) * 1000;
                myTimer.Interval = intervalValueInSec;
                myTimer.Start();
                lblQueueMessage.Visible = true;
                WriteTextMessage("Monitor has started, Waiting for Results...");
            }
            else
            {
                WriteTextMessage("Monitor has been stopped...");
                lblQueueMessage.Visible = false;
                myTimer.Stop();
                PopulateScanResults();
            }
        }
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so the handler can set labels
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer myTimer = new System.Windows.Forms.Timer();

        protected void myTimer_Tick(object sender, System.EventArgs e)
       {
           string statusText="Monitor is polling for results...";
           string endText = "";
           // Elapsed time is measured from when auto refresh started. The message is written once
           // before the query and once after it.
           System.TimeSpan elapsedTime = System.DateTime.Now - TimerStartTime;
           // Hundredths come from milliseconds divided by 10. For example, 1 h 2 min 3 s 456 ms
           // shows as 01:02:03.45.
           endText = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds / 10);
           WriteTextMessage(String.Format("{0} {1}", endText, statusText));
           statusText = GetResults(statusText);
           elapsedTime = System.DateTime.Now - TimerStartTime;
           endText = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds / 10);
           WriteTextMessage(String.Format("{0} {1}", endText, statusText));
       }

        /// <summary>
        /// Returns msg unchanged on success, or connection error text if the query throws.
        /// </summary>
        private string GetResults(string msg)
        {
            string returnvalue = msg;
            // For each submission, the inner query counts linked documents by status, actions
            // taken and unsupported entries. The outer query sums them into a single row. NOLOCK
            // on the submission table reads it without taking shared locks.
            string ItemQueueQueryToExecute = @"select sum(sq.DocsIdentified) as DocsIdentified, sum(sq.WaitingToBeAssigned) as WaitingToBeAssigned, sum(sq.WaitingToBeSent) as WaitingToBeSent, sum(sq.Submitted) as Submitted, sum(sq.Reviewed) as Reviewed, sum(sq.NoChanges) as NoChanges, 
                                  sum(sq.Rejected) as Rejected, sum(sq.InQueue) as InQueue, sum(sq.ActionsTakenCount) as ActionsTaken, Sum(sq.unsupported) as UnsupportedFileTypes
                            from (
                                  select submissionName, SubmissionText, submissionType, inserted, cpPiiSubmissionId, jobscope, 
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId) as DocsIdentified,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Send pending' and ps.uploadThread is null) as WaitingToBeAssigned,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Send pending' and ps.uploadThread is not null) as WaitingToBeSent,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Submitted') as Submitted,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Completed') as Reviewed,
		                                 (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status='Intercepted') as NoChanges,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Rejected') as Rejected,
                                         (select COUNT(1) from cpDocPii d, cpDocPiiSubmission ps where d.cpDocPiiID = ps.cpDocPiiID and ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Queued' ) as InQueue,
                                         (select COUNT(1) from cpPiiActionsTaken pa where pa.cpPiiSubmissionId = s.cpPiiSubmissionId) as ActionsTakenCount,
                                         (select COUNT(1) from cpDocPiiSubmission ps where ps.cpPiiSubmissionId = s.cpPiiSubmissionId and ps.Status = 'Unsupported') as unsupported
                                    from cpPiiSubmission s WITH (NOLOCK)) sq";

            DataTable dt = new DataTable();
            try
            {
                dt = oConnection.executeSelectQuery(ItemQueueQueryToExecute, new System.Collections.Generic.List<SqlParameter>());
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[i];
                        // With no submissions, SUM returns NULL. DBNull converts to an empty
                        // string, so the labels go blank rather than showing 0.
                        lblTotalFiles.Text = dr["DocsIdentified"].ToString();
                        lblUnsupported.Text = dr["UnsupportedFileTypes"].ToString();
                        lblIntercepted.Text = dr["NoChanges"].ToString();
                        lblPendingAssign.Text = dr["WaitingToBeAssigned"].ToString();
                        lblPendingSubmit.Text = dr["WaitingToBeSent"].ToString();
                        lblWaiting.Text = dr["Submitted"].ToString();
                        lblProcessed.Text = dr["Reviewed"].ToString();
                        lblInQueue.Text = dr["InQueue"].ToString();
                        lblRejected.Text = dr["Rejected"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                returnvalue = "Error Establishing connection: " + ex.Message;
            }
            return returnvalue;
        }

        /// <summary>
        /// Since GetResults is passed an empty message, any non-empty return can only be error
        /// text.
        /// </summary>
        private void PopulateScanResults()
        {
            if (string.IsNullOrEmpty(cmbRefreshRate.Text))
            {
                cmbRefreshRate.Text = "3";
            }
            string result = GetResults("");
            if (!string.IsNullOrEmpty(result))
            {
                MessageBox.Show(string.Format("Error: {0}", result), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        #endregion

        #region data variables

        List<string> CAServices = new List<string>() { "CPCAUploadService", "CPCAResultsService" };
        /// <summary>
        /// Values are the strings "1" to "4". The upload combo binds to this list, and the results
        /// combo binds to a copy of it.
        /// </summary>
        List<ListItem> numThreads = new List<ListItem>() { new ListItem("1", "1"), new ListItem("2", "2"), new ListItem("3", "3"), new ListItem("4", "4") };
        List<ListItem> DayMins = new List<ListItem>() 
        { new ListItem("00", "00")
        , new ListItem("15", "15")
        , new ListItem("30", "30")
        , new ListItem("45", "45") 
        };

        /// <summary>
        /// Sunday carries 7 and Monday 1, so the values run Monday-first even though the list shows
        /// Sunday first.
        /// </summary>
        List<ListItem> DaysOfWeek = new List<ListItem>() 
        {
            new ListItem("Sunday", "7")
            ,new ListItem("Monday", "1")
            ,new ListItem("Tuesday", "2")
            ,new ListItem("Wednesday", "3")
            ,new ListItem("Thursday", "4")
            ,new ListItem("Friday", "5")
            ,new ListItem("Saturday", "6")
        };

        /// <summary>
        /// Values run from 0 to 4, and "last" takes 4.
        /// </summary>
        List<ListItem> WeekOccurence = new List<ListItem>()
        {
            new ListItem("first", "0")
            ,new ListItem("second", "1")
            ,new ListItem("third", "2")
            ,new ListItem("fourth", "3")
            ,new ListItem("last", "4")
        };

        List<ListItem> DayOfMonth = new List<ListItem>()
        {
           
        };

        #endregion

        #region Setup Host

        //o365 controls/code
        private bool IsO365 { get; set; }
        /// <summary>
        /// Empty when the matching service is not installed. btnOk_Click tests these paths before
        /// writing.
        /// </summary>
        private string UploadServicePath { get; set; }
        private string ResultsServicePath { get; set; }
        private dbConnection oConnection { get; set; }
        /// <summary>
        /// When this is empty, the monitor controls are disabled and the counts show 0.
        /// </summary>
        private string xcAdminConnectionstring { get; set; }
        #endregion

        /// <summary>
        /// Set when auto refresh starts. Each tick's elapsed time is measured from it.
        /// </summary>
        private System.DateTime TimerStartTime { get; set; }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Only checks that a connection opens; using disposes it right away. Errors from
                // the connection string or from Open are shown in the catch.
                using (SqlConnection conn = new SqlConnection(txtSQLConnection.Text))
                {
                    conn.Open();
                }
                MessageBox.Show(string.Format("Connected to SQL Server using connection string"), "Connected to Database", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex.Message), "Could not connect to SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }


}
