/*
 * Loads the Discovery service's XML configuration, spreads it across the pages of a tab control
 * switched from a vertical tool strip, and writes it back when OK is pressed. The configuration
 * file is found through the service's WMI executable path, and the loaded object in sc feeds every
 * Populate method, so DiscoverySetup_Load must fill it before any page is shown. The same form
 * reads and edits the xcdiscoveryQueue table, always filtered by the FarmId resolved at the end of
 * Load. It also starts, stops, pauses and resumes the Windows service, sends it a run command, and
 * changes its logon account through WMI. _dirtyTracker, myTimer, sc and FarmId are the state
 * shared between the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using DiscoverySetup.Properties;
using System.Configuration;

namespace DiscoverySetup
{
    public partial class DiscoverySetupForm1 : Form
    {
        /// <summary>
        /// Created only after Load has filled every control, so the initial fill does not count as
        /// a change; FormClosing reads IsDirty to decide whether to offer a save.
        /// </summary>
        private FormControlChangeTracker _dirtyTracker;
        /// <summary>
        /// Used as the ServiceController lookup name, inside the WMI path Win32_Service.Name='...',
        /// and as the second argument to StringCipher for the tenant password, so changing it also
        /// changes how a stored password is decrypted.
        /// </summary>
        private const string ServiceName = "DiscoveryService";
        /// <summary>
        /// Custom service command code sent through ServiceController.ExecuteCommand in
        /// RunDiscoveryNow; Windows only passes custom codes from 128 to 255 to a service, and 222
        /// is in that range.
        /// </summary>
        private const int RunDiscoveryNowCommand = 222;
        /// <summary>
        /// Built over dgvQueue in the constructor and held for the life of the form.
        /// </summary>
        private DataGridViewImageAnimator dataGridImageAnimator;

        /// <summary>
        /// Set by GetConfigurationFile; btnOk_Click reads from and writes to this same path.
        /// </summary>
        private string ConfigurationFilePath { get; set; }
        /// <summary>
        /// Null when no installed service has the name in ServiceName.
        /// </summary>
        private ServiceController service { get; set; }
        /// <summary>
        /// The configuration last read from disk. Every Populate method and getConnString read it,
        /// and btnOk_Click replaces it with a fresh read after saving.
        /// </summary>
        private ServiceConfig sc { get; set; }
        /// <summary>
        /// Set when auto refresh starts; each timer tick shows the time elapsed since then.
        /// </summary>
        private DateTime TimerStartTime { get; set; }
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and may touch the grid directly.
        /// Its Enabled flag also silences the error boxes in GetDataTable and stops tsb_Click from
        /// rebinding the queue while monitoring.
        /// </summary>
        private Timer myTimer = new Timer();
        /// <summary>
        /// Set to false in the constructor and not changed in this file; it decides which tasks,
        /// check boxes and the host page are offered.
        /// </summary>
        private bool IsO365 { get; set; }
        /// <summary>
        /// Stays Guid.Empty when no farm row is found; every queue statement filters on its string
        /// form.
        /// </summary>
        private Guid FarmId { get; set; }

        /// <summary>
        /// Quarter-hour minute choices for the daily, weekly and monthly pickers; text and value
        /// are the same two-digit string, which is what SetTimeControls selects by.
        /// </summary>
        private List<ListItem> DayMins = new List<ListItem>()
        {
            new ListItem("00","00"),
            new ListItem("15","15"),
            new ListItem("30","30"),
            new ListItem("45","45")
        };
        /// <summary>
        /// Sunday carries 7 and Monday to Saturday carry 1 to 6; the value is saved as
        /// startDayOfWeek and added as that many days in GetNextDiscoveryDateTime.
        /// </summary>
        private List<ListItem> DaysOfWeek = new List<ListItem>()
        {
            new ListItem("Sunday","7"),
            new ListItem("Monday","1"),
            new ListItem("Tuesday","2"),
            new ListItem("Wednesday","3"),
            new ListItem("Thursday","4"),
            new ListItem("Friday","5"),
            new ListItem("Saturday","6"),
        };

        /// <summary>
        /// Values 0 to 3 index the week list from DateScheduler.GetWeeks; value 4 stands for the
        /// last entry of that list.
        /// </summary>
        private List<ListItem> WeekOccurence = new List<ListItem>()
        {
            new ListItem("first","0"),
            new ListItem("second","1"),
            new ListItem("third","2"),
            new ListItem("fourth","3"),
            new ListItem("last","4")
        };

        /// <summary>
        /// Filled by PopulateTimeControls with "1st" to "31st", each valued by its plain day
        /// number.
        /// </summary>
        private List<ListItem> DayOfMonth = new List<ListItem>(){};

        /// <summary>
        /// Queue titles indexed by the ItemValue of the chklstTasks items, so the order here must
        /// stay aligned with the values in PopulateDiscoveryCheckBoxList.
        /// </summary>
        private List<string> tasks = new List<string>()
        {
            "xcTopHierarchy",
            "xcUsers",
            "xcUserRights",
            "xcWapRights",
            "xcSiteInfo",
            "xcBAUsers",
            "xcStats"
        };

        /// <summary>
        /// Runs before Load: it styles the controls, wires the timer and hover handlers, and fills
        /// the list controls that Load later selects values in.
        /// </summary>
        public DiscoverySetupForm1()
        {
            // Set before anything below reads it, so the task list and the host button see the
            // same value.
            IsO365 = false;

            // The designer code must create the controls before any of the lines below touch them.
            InitializeComponent();
            // Attached once here; chkAutoRefresh_Click only starts and stops the timer.
            myTimer.Tick += new EventHandler(myTimer_Tick);

            //Figure out appearance

            this.BackColor = clsColor.clrPantone285C;
            // Replaces the designer's colors with the clsColor palette values.
            scNav.BackColor = clsColor.clrPantone285C;
            btnOk.BackColor = clsColor.clrPantone285C;
            btnCancel.BackColor = clsColor.clrPantone285C;

            // button_mouseleave restores this same color, so the two must stay in step.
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

            // Hover switches to clrPantone7409C and leave switches back to clrPantone2915C for the
            // same five buttons.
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
            // Header styles of both grids take the navigation color at run time.
            dgvTraceSettings.ColumnHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;
            dgvTraceSettings.RowHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;
            dgvQueue.ColumnHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;
            dgvQueue.RowHeadersDefaultCellStyle.BackColor = clsColor.clrPantone285C;

            // The navigation strip is drawn by customRenderer.
            this.tsNav.Renderer = new customRenderer();

            // The host page has no other way in than this button, and GetHostedSettings reads this
            // visibility to decide whether to copy the host fields.
            tsbHost.Visible = IsO365;

            // The time pickers need their data sources before SetTimeControls selects values in
            // them.
            PopulateTimeControls();

            // The task list must be filled before Load, since btnRunNow_Click reads its checked
            // items.
            PopulateDiscoveryCheckBoxList();

            // Attached to the queue grid once for the life of the form.
            dataGridImageAnimator = new DataGridViewImageAnimator(this.dgvQueue);
        }

        /// <summary>
        /// Reads the configuration, fills the first four pages, selects the schedule and next run
        /// time, then marks the form clean and resolves FarmId.
        /// </summary>
        private void DiscoverySetup_Load(object sender, EventArgs e)
        {
            // With the timer off, GetDataTable reports errors in message boxes during the load.
            myTimer.Enabled = false;

            // Only the exact text "true" in the LabMode app setting shows the date button and the
            // task list; a missing key gives null and hides them. btnRunNow_Click builds a
            // different update depending on that visibility.
            string mode = ConfigurationManager.AppSettings["LabMode"];

            btnSetDates.Visible = mode == "true" ? true : false;
            chklstTasks.Visible = mode == "true" ? true : false;

            // Selected rows keep their normal colors, so selection is not visible in the queue
            // grid.
            dgvQueue.DefaultCellStyle.SelectionBackColor = dgvQueue.DefaultCellStyle.BackColor;
            dgvQueue.DefaultCellStyle.SelectionForeColor = dgvQueue.DefaultCellStyle.ForeColor;

            //Populate Global sc object
            sc = GetConfigurationFile();
            
            //Populate General
            PopulateConfigSettings();
            // Trace, permission and activity pages are filled now rather than on first click, so
            // their values are ready for btnOk_Click.
            PopulateTraceSettings();
            PopulatePermsSettings();
            PopulateActivitySettings();

            // Marks the four pages just filled so tsb_Click does not refill them and lose edits;
            // the indexes are tab page positions, which match the tool strip button tags 0 to 3.
            this.tcSettings.TabPages[0].Tag = "Populated";
            this.tcSettings.TabPages[1].Tag = "Populated";
            this.tcSettings.TabPages[2].Tag = "Populated";
            this.tcSettings.TabPages[3].Tag = "Populated";

            ((ToolStripButton)this.tsNav.Items["tsbGeneral"]).Checked = true;
            this.lblSectionHeader.Text = "General options for configuring Discovery Service";
            // Relies on the pickers being bound by PopulateTimeControls in the constructor.
            SetTimeControls(sc);
            // Shown with DateTime.ToString, so in the current culture's format.
            lblNextDiscoveryRunTime.Text = GetNextDiscoveryDateTime(sc.RunSettings).ToString();

            // Names of the two queue monitor controls, handed to the tracker along with the form.
            List<string> has_tracking = new List<string> { "chkAutoRefresh", "cmbRefreshRate" };
            // Built after every control is filled, so SetAsClean starts from the loaded values.
            _dirtyTracker = new FormControlChangeTracker(this, has_tracking);
            _dirtyTracker.SetAsClean();

            // Resolved last; every queue query and update after this filters on it.
            FarmId = GetFarmIDFromDb();

        }

        /// <summary>
        /// Finds the farm id from one of two sources and returns Guid.Empty when no connection
        /// string is found or the query returns no rows. SingleOrDefault throws when more than one
        /// row comes back.
        /// </summary>
        private Guid GetFarmIDFromDb()
        {
            Guid farmid = Guid.Empty;
            string connString = "";
            string sql = "";

            if (IsO365)
            {
                // For O365 the farm is the xcFarm row with this fixed name, read through the
                // configured connection string.
                sql = "Select FARMGUID from xcFarm Where FarmName = 'Online Site Collections'";
                connString = getConnString();
            }
            else
            {
                // Registry key template whose {0} is filled with a version number below; the "dsn"
                // value under it holds a connection string.
                string SP_ConfigDb = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\{0}.0\Secure\ConfigDB";
                // Reads the Id of the row with this fixed ClassId from the Objects table.
                sql = @"SELECT Id as FARMGUID From Objects where ClassId = '674DA553-EA77-44A3-B9F8-3F70D786DE6A'";
                // Tries 14, then 15, then 16, and stops at the first key that yields a string.
                connString = GetRegistryConnectionstring(String.Format(SP_ConfigDb, 14), "dsn");
                
                if (connString == null)
                {
                    connString = GetRegistryConnectionstring(String.Format(SP_ConfigDb, 15), "dsn");
                }

                if (connString == null)
                {
                    connString = GetRegistryConnectionstring(String.Format(SP_ConfigDb, 16), "dsn");
                }
                
            }

            // Skips the query when nothing was found, which also avoids the empty-string message
            // box in GetDataTable.
            if (!String.IsNullOrEmpty(connString))
            {
                var dt = GetDataTable(connString, sql, new List<SqlParameter>());
                if (dt.Rows.Count > 0)
                {
                    // Field<Guid> requires the FARMGUID column to come back as a uniqueidentifier.
                    farmid = dt.AsEnumerable()
                            .Select(row => row.Field<Guid>("FARMGUID"))
                            .SingleOrDefault();
                }
            }

            return farmid;

        }

        /// <summary>
        /// Registry.GetValue returns null when the key or value is missing, and the as cast gives
        /// null for a non-string value, so callers test for null.
        /// </summary>
        private string GetRegistryConnectionstring(string key, string value)
        {
            return Microsoft.Win32.Registry.GetValue(key, value, null) as String;
        }

        /// <summary>
        /// When the tracker reports changes, Yes saves and then closes, Cancel keeps the form open,
        /// and No closes without saving.
        /// </summary>
        private void DiscoverySetup_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_dirtyTracker.IsDirty)
            {
                var save_changes = MessageBox.Show("Would you like to save changes before closing?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (save_changes)
                {
                    // Passing a null sender makes btnOk_Click skip its "updated" message box.
                    case DialogResult.Yes: btnOk_Click(null, null); break;
                    case DialogResult.Cancel: e.Cancel = true; break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Each item's value is an index into tasks. O365 leaves out values 3, 5 and 6, so values
        /// are not contiguous and must be read from ItemValue, not from the item's position. All
        /// items start checked.
        /// </summary>
        private void PopulateDiscoveryCheckBoxList()
        {
            chklstTasks.Items.Add(new ListItem("Hierarchy", "0"));
            chklstTasks.Items.Add(new ListItem("CP Users", "1"));
            chklstTasks.Items.Add(new ListItem("User Rights", "2"));
            if (!IsO365)
            {
                chklstTasks.Items.Add(new ListItem("WAP Rights", "3"));
            }
            chklstTasks.Items.Add(new ListItem("Site Info", "4"));
            if (!IsO365)
            {
                chklstTasks.Items.Add(new ListItem("Business Admins", "5"));
            }
            if (!IsO365)
            {
                chklstTasks.Items.Add(new ListItem("Statistics Lists", "6"));
            }

            for (int i = 0; i < (chklstTasks.Items.Count); i++)
            {
                chklstTasks.SetItemChecked(i, true);
            }

            // Items are ListItem objects, shown by ItemText and identified by ItemValue.
            chklstTasks.DisplayMember = "ItemText";
            chklstTasks.ValueMember = "ItemValue";

        }

        /// <summary>
        /// Builds the minute, hour and day-of-month lists and binds every schedule picker. Hour
        /// entries have the form "hh AM" or "hh PM", which ToTimeSpan parses by fixed character
        /// positions.
        /// </summary>
        private void PopulateTimeControls()
        {
            //Populate Control Options
            List<ListItem> HourItems = new List<ListItem>();
            List<ListItem> MinItems = new List<ListItem>();
            // 0 to 55 in steps of 5 gives 12 entries, "00" to "55", used only by the hourly
            // picker.
            for (int i = 0; i < 60; i += 5)
            {
                MinItems.Add(new ListItem(i.ToString("00"), i.ToString("00")));
            }

            for (int i = 0; i < 24; i++)
            {
                string ampm = i < 12 ? "AM" : "PM";
                // Trace: i=0 gives "12 AM", i=9 gives "09 AM", i=12 gives "12 PM", i=13 gives "01
                // PM".
                string hour = (i == 0 ? 12 : (i > 12 ? (i - 12) : i)).ToString("00");
                string hourMinute = string.Format("{0} {1}", hour, ampm);

                HourItems.Add(new ListItem(hourMinute, hourMinute));
            }

            // Builds "1st" to "31st" for the by-date monthly picker.
            for (int i = 1; i < 32; i++)
            {
                string dayOfMonth = i.ToString();

                // Suffix by day: 1, 21 and 31 get "st"; 2 and 22 "nd"; 3 and 23 "rd"; all others,
                // including 11 to 13, get "th".
                switch (i)
                {
                    case 1: 
                    case 21: 
                    case 31: { dayOfMonth += "st"; }; break;
                    case 2: 
                    case 22: { dayOfMonth += "nd"; }; break;
                    case 3: 
                    case 23: { dayOfMonth += "rd"; }; break;
                    default: { dayOfMonth += "th"; }; break;
                }

                // The value has no suffix so it can be converted back to a number in
                // GetNextDiscoveryDateTime.
                DayOfMonth.Add(new ListItem(dayOfMonth, i.ToString()));

            }

            //Set Hourly controls
            cbHourlyMin.DataSource = MinItems;
            // The hourly picker is bound to the five-minute list, unlike the quarter-hour pickers.
            cbHourlyMin.DisplayMember = "ItemText";
            cbHourlyMin.ValueMember = "ItemValue";

            //Set Daily Controls
            cbDailyStartHour.DataSource = HourItems;
            cbDailyStartHour.DisplayMember = "ItemText";
            cbDailyStartHour.ValueMember = "ItemValue";

            cbDailyStartMin.DataSource = DayMins;
            cbDailyStartMin.DisplayMember = "ItemText";
            cbDailyStartMin.ValueMember = "ItemValue";

            //Set Weekly Controls
            cbWeeklyStartDay.DataSource = DaysOfWeek;
            cbWeeklyStartDay.DisplayMember = "ItemText";
            cbWeeklyStartDay.ValueMember = "ItemValue";

            // Each combo box gets its own list; combo boxes bound to the same list share one
            // position through the form's BindingContext, so picking in one would move the other.
            // Each shared list is bound directly at most once.
            cbWeeklyStartHour.DataSource = new List<ListItem>(HourItems);
            cbWeeklyStartHour.DisplayMember = "ItemText";
            cbWeeklyStartHour.ValueMember = "ItemValue";

            cbWeeklyStartMin.DataSource = new List<ListItem>(DayMins);
            cbWeeklyStartMin.DisplayMember = "ItemText";
            cbWeeklyStartMin.ValueMember = "ItemValue";

            //Set Monthly Controls
            cbMonthlyStartHour.DataSource = new List<ListItem>(HourItems);
            cbMonthlyStartHour.DisplayMember = "ItemText";
            cbMonthlyStartHour.ValueMember = "ItemValue";
            
            cbMonthlyStartMin.DataSource = new List<ListItem>(DayMins);
            cbMonthlyStartMin.DisplayMember = "ItemText";
            cbMonthlyStartMin.ValueMember = "ItemValue";

            // DayOfMonth is bound only here, so no copy is needed.
            cbMonthlyStartNum.DataSource = DayOfMonth;
            cbMonthlyStartNum.DisplayMember = "ItemText";
            cbMonthlyStartNum.ValueMember = "ItemValue";

            cbMonthlyHour.DataSource = new List<ListItem>(HourItems);
            cbMonthlyHour.DisplayMember = "ItemText";
            cbMonthlyHour.ValueMember = "ItemValue";
            
            cbMonthlyMin.DataSource = new List<ListItem>(DayMins);
            cbMonthlyMin.DisplayMember = "ItemText";
            cbMonthlyMin.ValueMember = "ItemValue";

            // WeekOccurence is bound only here, so no copy is needed.
            cbMonthlyNum.DataSource = WeekOccurence;
            cbMonthlyNum.DisplayMember = "ItemText";
            cbMonthlyNum.ValueMember = "ItemValue";

            cbMonthlyDay.DataSource = new List<ListItem>(DaysOfWeek);
            cbMonthlyDay.DisplayMember = "ItemText";
            cbMonthlyDay.ValueMember = "ItemValue";
        }

        /// <summary>
        /// Chooses the radio button, the values and the schedule page from runmode "H", "D", "W" or
        /// "M". SelectedValue must equal a list value exactly, such as "07 PM" or "30".
        /// </summary>
        private void SetTimeControls(ServiceConfig sc)
        {
            //Get Tab Index
            int index = 0;
            
            switch (sc.RunSettings.runmode)
            {
                case "H":
                    {
                        index = 0;
                        // Checking a radio also raises rbDaily_CheckedChanged, which moves
                        // tcTimes; the last line sets the page again either way.
                        rbHourly.Checked = true;
                        // The stored minutes are a number, so they are formatted to match the list
                        // values: 5 becomes "05".
                        cbHourlyMin.SelectedValue = sc.RunSettings.Hourly.startbymins.ToString("00");
                        break;
                    }
                case "D":
                    {
                        index = 1;
                        rbDaily.Checked = true;
                        cbDailyStartHour.SelectedValue = sc.RunSettings.Daily.startby.runbyHour;
                        cbDailyStartMin.SelectedValue = sc.RunSettings.Daily.startby.runbyMin;
                        break;
                    }
                case "W":
                    {
                        index = 2;
                        rbWeekly.Checked = true;
                        cbWeeklyStartDay.SelectedValue = sc.RunSettings.Weekly.startDayOfWeek;
                        cbWeeklyStartHour.SelectedValue = sc.RunSettings.Weekly.startby.runbyHour;
                        cbWeeklyStartMin.SelectedValue = sc.RunSettings.Weekly.startby.runbyMin;
                        break;
                    }
                case "M":
                    {
                        index = 3;
                        rbMonthly.Checked = true;
                        // byDateOrDay 0 checks By Date and 1 checks By Day; each assignment raises
                        // rbByDate_CheckedChanged, which enables the matching panel.
                        rbByDate.Checked = (sc.RunSettings.Monthly.byDateOrDay == 0);
                        rbByDay.Checked = (sc.RunSettings.Monthly.byDateOrDay == 1);
                        cbMonthlyStartHour.SelectedValue = sc.RunSettings.Monthly.ByDateTime.runbyHour;
                        cbMonthlyStartMin.SelectedValue = sc.RunSettings.Monthly.ByDateTime.runbyMin;
                        // Both monthly variants are loaded, so switching the radio later shows the
                        // stored values of the other variant.
                        cbMonthlyStartNum.SelectedValue = sc.RunSettings.Monthly.ByDateDayOfMonth;
        
                        cbMonthlyHour.SelectedValue = sc.RunSettings.Monthly.ByDayTime.runbyHour;
                        cbMonthlyMin.SelectedValue = sc.RunSettings.Monthly.ByDayTime.runbyMin;
                        cbMonthlyNum.SelectedValue = sc.RunSettings.Monthly.byDayWeekNum;
                        cbMonthlyDay.SelectedValue = sc.RunSettings.Monthly.byDayDayNum;
                        break;
                    }
            }

            // An unrecognized runmode leaves index 0, the hourly page, with no radio changed here.
            tcTimes.SelectedIndex = index;
        }

        /// <summary>
        /// On each tick refreshes the queue grid cells and shows the elapsed monitor time with the
        /// running task's message, or a waiting text.
        /// </summary>
        protected void myTimer_Tick(object sender, EventArgs e)
        {
            string taskname = "";
            string message = "";
            string eta = "";
            string time = "";

            TimeSpan elapsedTime = (DateTime.Now - TimerStartTime);
            // Hundredths come from Milliseconds / 10; 1 min 5.37 s shows "00:01:05.37". Hours is
            // the TimeSpan component, so it restarts after 24 hours.
            time = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds / 10);

            // Also rewrites the status columns and images of the grid rows as a side effect.
            bool inprocess = GetQueueMessage(ref taskname, ref message, ref eta);
            // An empty message means no row had status "0" or its QueueMessage was empty.
            if (string.IsNullOrEmpty(message))
            {
                message = "Waiting for Task to start";
            }
            WriteTextMessage(string.Format("{0} {1}", time, message));
        }

        /// <summary>
        /// Locates the service, then the configuration file beside its executable, and loads it.
        /// WMI requires the service to be installed.
        /// </summary>
        protected ServiceConfig GetConfigurationFile ()
        {
            // SingleOrDefault gives null when the service is not installed.
            service = ServiceController.GetServices().AsEnumerable()
                    .Where(services => services.ServiceName == ServiceName)
                    .SingleOrDefault();

            WMIInfo wmiinfo = GetDiscoveryServiceWMIInfo();
     
            string removeDS = "DiscoveryService.exe";
            string addConfig = "DiscoveryService.xml";

            // Swaps the executable name for the XML name, e.g. C:\Svc\DiscoveryService.exe becomes
            // C:\Svc\DiscoveryService.xml; Replace is case-sensitive, so a differently cased file
            // name is left unchanged.
            ConfigurationFilePath = wmiinfo.ServicePath.Replace(removeDS, addConfig);

            return GetServiceConfig(ConfigurationFilePath);
        }

        /// <summary>
        /// Shows the tab page whose index is the clicked button's Tag and fills it the first time.
        /// Tags 0 to 6 must stay equal to the tab page positions added to tcSettings, or buttons
        /// will open the wrong pages.
        /// </summary>
        private void tsb_Click(object sender, EventArgs e)
        {
            string section_header_text = "";

            ToolStripButton tsb = sender as ToolStripButton;
            int index = Convert.ToInt32(tsb.Tag);

            // Checks only the clicked button; labels and separators are skipped by the type test.
            foreach (ToolStripItem it in tsb.GetCurrentParent().Items)
            {
                if (it == sender)
                {
                    ((ToolStripButton)it).Checked = true;
                }
                else
                    if (it != sender && it is ToolStripButton)
                    {
                        ((ToolStripButton)it).Checked = false;
                    }
            }

            // Read before the switch so the population below and the tagging after it see the same
            // answer.
            bool already_populated = HasBeenPopulated(index);


            switch (index)
            {
                case 0: //General
                    {
                        section_header_text = "General options for configuring Discovery Service";
                        if (!already_populated)
                        {
                            PopulateConfigSettings();
                        }
                        break;
                    }
                case 1: //Trace 
                    {
                        section_header_text = "Change the trace settings for Discovery Service";
                        if (!already_populated)
                        {
                            PopulateTraceSettings();
                        }
                        break;
                    }
                case 2: //Perms
                    { 
                        section_header_text = "Change the settings for Permissions";
                        if (!already_populated)
                        {
                            PopulatePermsSettings();
                        }
                        break; 
                    }
                case 3: //Activity 
                    { 
                        section_header_text = "Change the settings for Activity";
                        if (!already_populated)
                        {
                            PopulateActivitySettings();
                        }
                        break; 
                    }
                case 4: //Service 
                    { 
                        section_header_text = "Interaction settings for working with Discovery Service";
                        // The service page refreshes its status on every visit; the flag only
                        // decides whether the account fields are reloaded.
                        PopulateServiceTab(already_populated);
                        break; 
                    }
                case 5: //Queue 
                    { 
                        section_header_text = "Monitor current state of Discovery Task Queue";
                        // While the monitor runs, the timer updates grid cells by row index, so
                        // rebinding is skipped.
                        if (!myTimer.Enabled)
                        {
                            lblQueueMessage.Visible = false;
                            PopulateQueue(false);
                            // Auto refresh can only be switched on when the queue has rows.
                            chkAutoRefresh.Enabled = dgvQueue.RowCount > 0 ? true : false; 
                        }
                        break; 
                    }
                case 6: //Host 
                    {
                        // Outside O365 the header text stays empty and nothing is filled.
                        if (IsO365)
                        {
                            section_header_text = "Change the O365 settings for Discovery Service";
                            if (!already_populated)
                            {
                                PopulateHostSettings();
                            }
                        }
                    break;
                    }
                default: { break; }
            }

            // Service and queue pages are tagged too, but neither uses the tag to skip its reload.
            if (!already_populated)
            {
                this.tcSettings.TabPages[index].Tag = "Populated";
            }
           
            this.lblSectionHeader.Text = section_header_text;

            // Pages are switched by index from this tool strip.
            this.tcSettings.SelectedIndex = index;
        }

        

        /// <summary>
        /// A page counts as filled only when its Tag is the string "Populated"; a null Tag counts
        /// as not filled.
        /// </summary>
        private bool HasBeenPopulated(int index)
        {

            string tag = "";
            if (this.tcSettings.TabPages[index].Tag != null)
            {
                tag = this.tcSettings.TabPages[index].Tag.ToString();
            }

            return (tag == "Populated");
        }

        /// <summary>
        /// Every read of the file goes through Configuration.getXmlConfig.
        /// </summary>
        private ServiceConfig GetServiceConfig(string Path)
        {
            var config = new Configuration();
            return config.getXmlConfig(Path);
        }

        /// <summary>
        /// Fills the connection string box and the run type list, then selects the row whose
        /// SourceValue equals ServiceInteractionType; when several match the last wins, and when
        /// none match the binding's first row stays selected.
        /// </summary>
        private void PopulateConfigSettings()
        {
            var config = new Configuration();

            var dt = config.GetRunTypeValues();

            txtSQLConnection.Text = sc.ConnectionString;
            
            // The list is a set of DataRowView rows, which the loop below reads by column name.
            cmbRunType.DataSource = dt;
            cmbRunType.ValueMember = "SourceValue";
            cmbRunType.DisplayMember = "SourceText";
            

            foreach (DataRowView it in cmbRunType.Items)
            {
                if(Convert.ToInt32(it["SourceValue"]) == sc.ServiceInteractionType)
                {
                    cmbRunType.SelectedItem = it;
                }
            }
        }

        /// <summary>
        /// DiscoverPerms 1 checks the box and any other value clears it. The business admin box is
        /// hidden for O365 and otherwise enabled only while permissions are checked, as
        /// chkPermissions_CheckedChanged also keeps it.
        /// </summary>
        private void PopulatePermsSettings()
        {
            chkPermissions.Checked = sc.PermsSettings.DiscoverPerms == 1 ? true : false;
            chkBa.Visible = !IsO365;
            if (chkBa.Visible)
            {
                chkBa.Checked = sc.PermsSettings.DiscoverBA == (int)DiscoveryService.Framework.Enumerations.DiscoverBusinessAdmin.Yes;
                chkBa.Enabled = chkPermissions.Checked;
            }
            
        }

        /// <summary>
        /// For O365 only storage is shown. Order matters: setting chkActivity raises
        /// chkActivity_CheckedChanged, which overwrites chkStats, so stats is read after activity;
        /// setting chkStats then sets the three group boxes, which are read from the file last.
        /// </summary>
        private void PopulateActivitySettings()
        {
            chkActivity.Visible = IsO365 ? false : true;
            chkWebParts.Visible = IsO365 ? false : true;
            chkStats.Visible = IsO365 ? false : true;
            gbStatTypes.Visible = IsO365 ? false : true;

            chkStorage.Checked = sc.AnalSettings.DiscoverStorage == 1 ? true : false;
            if (!IsO365)
            {
                chkActivity.Checked = sc.AnalSettings.DiscoverActivity == 1 ? true : false;
                chkWebParts.Checked = sc.AnalSettings.DiscoverWebParts == 1 ? true : false;
                chkStats.Checked = sc.AnalSettings.DiscoverStatistics == 1 ? true : false;

                // Web parts need activity or storage; statistics need activity.
                chkWebParts.Enabled = chkActivity.Checked || chkStorage.Checked;
                chkStats.Enabled = chkActivity.Checked;
                SetStatTypes(chkStats.Checked);
                // The group is enabled only when stats is checked, so stored sub-flags are applied
                // only then; otherwise SetStatTypes has cleared them.
                if (gbStatTypes.Enabled)
                {
                    chkFarm.Checked = sc.AnalSettings.DiscoverFarmStatistics == 1 ? true : false;
                    chkWAP.Checked = sc.AnalSettings.DiscoverWAPStatistics == 1 ? true : false;
                    chkSiteCollection.Checked = sc.AnalSettings.DiscoverSiteStatistics == 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the trace grid with a read-only switch name column and a drop-down value column
        /// bound to SwitchText and SwitchValue of the table from Configuration.
        /// GetTraceSwitchValues later reads the picks back from the same bound table.
        /// </summary>
        private void PopulateTraceSettings()
        {
            var config = new Configuration();
            // Columns are cleared first so a repeated call does not add a second pair.
            dgvTraceSettings.Columns.Clear();
            
            var dt_values = config.GetSwitchValues();
            var dt_switches = config.GetTraceSwitchValues(sc, IsO365);

            DataGridViewTextBoxColumn col1 = new DataGridViewTextBoxColumn();
            col1.HeaderText = "Trace Switch";
            col1.Width = 150;
            col1.DataPropertyName = "SwitchText";
            col1.ReadOnly = true;
            dgvTraceSettings.Columns.Add(col1);
            
            DataGridViewComboBoxColumn col2 = new DataGridViewComboBoxColumn();
            col2.DataPropertyName = "SwitchValue";
            col2.HeaderText = "Value";
            col2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            
            // The drop-down offers the rows of dt_values, storing SourceValue and showing
            // SourceText.
            col2.DataSource = dt_values;
            col2.ValueMember = "SourceValue";
            col2.DisplayMember = "SourceText";
            dgvTraceSettings.Columns.Add(col2);

            dgvTraceSettings.DataSource = dt_switches;

        }

        /// <summary>
        /// Copies the hosted fields into the host page; an empty stored password leaves the
        /// password box as it is.
        /// </summary>
        private void PopulateHostSettings()
        {
            txtSiteUrl.Text = sc.O365Settings.HostedConfigUrl;
            txtTenantUrl.Text = sc.O365Settings.HostedCentralUrl;
            txtTenantAccount.Text = sc.O365Settings.HostedUserCredentials;
            if (!String.IsNullOrEmpty(sc.O365Settings.HostedUserPassword))
            {
                // Decrypted with ServiceName as the second argument, the same one
                // GetHostedSettings passes when encrypting.
                txtTenantPwd.Text = StringCipher.Decrypt(sc.O365Settings.HostedUserPassword, ServiceName);
            }
        }

        /// <summary>
        /// Converts the run settings into a reference date, an offset and a ScheduleMode, and lets
        /// DateScheduler.CalculateNextTriggerTime compute the next run. An unrecognized runmode
        /// uses hourly mode, now and a zero offset.
        /// </summary>
        private DateTime GetNextDiscoveryDateTime(DiscoveryRunSettings drs)
        {
            DateTime lastdate = System.DateTime.Now;
            TimeSpan lasttime = new TimeSpan(0, 0, 0, 0, 0);
            ScheduleMode mode = ScheduleMode.Hourly;

            switch (drs.runmode)
            {
                case "H": 
                    {
                        // Hourly: the offset is just the minutes past the hour, e.g. 15 gives
                        // 00:15:00 from now.
                        int minspast = Convert.ToInt32(drs.Hourly.startbymins);
                        lasttime = new TimeSpan(0, 0, minspast, 0, 0);

                        mode = ScheduleMode.Hourly;

                        break;
                    }
                case "D": 
                    {
                        lasttime = ToTimeSpan(drs.Daily.startby.runbyHour, drs.Daily.startby.runbyMin);

                        // Daily: when the run time has not passed yet today the reference moves
                        // back one day; e.g. at 09:00 with a 10:30 AM run, 10:30 >= 09:00 so the
                        // reference becomes yesterday.
                        if (lasttime >= lastdate.TimeOfDay)
                        {
                            lastdate = lastdate.AddDays(-1);
                        }
                        mode = ScheduleMode.Daily;
                        break;
                    }
                case "W":
                    {
                        int dotw = Convert.ToInt32(drs.Weekly.startDayOfWeek);
                        // Weekly: the offset is the day value in days plus the time, e.g.
                        // Wednesday "3" at "02 PM" and "15" gives 3.14:15:00.
                        lasttime = ToTimeSpan(drs.Weekly.startby.runbyHour, drs.Weekly.startby.runbyMin) + new TimeSpan(dotw, 0, 0, 0);

                        mode = ScheduleMode.Weekly;
                        break;
                    }
                case "M":
                    {
                        if (drs.Monthly.byDateOrDay == 0)
                        {
                            // By date: February of a leap year is forced to 29 days.
                            int numdaysinmonth = DateScheduler.DaysInMonth(lastdate);
                            if (DateTime.IsLeapYear(System.DateTime.Now.Year))
                            {
                                if (System.DateTime.Now.Month == 2)
                                {
                                    numdaysinmonth = 29;
                                }
                            }

                            int row_daynum = Convert.ToInt32(drs.Monthly.ByDateDayOfMonth);
                            // Clamps the day to the month, e.g. the 31st in a 30-day month becomes
                            // 30.
                            if (row_daynum > numdaysinmonth)
                            {
                                row_daynum = numdaysinmonth;
                            }

                            // The offset is the day number in days plus the time of day.
                            lasttime = ToTimeSpan(drs.Monthly.ByDateTime.runbyHour , drs.Monthly.ByDateTime.runbyMin) + new TimeSpan(row_daynum, 0, 0, 0);
                        }   
                        else
                        {
                            // By day: the day-of-week value becomes the day part of the offset.
                            int daynum = Convert.ToInt32(drs.Monthly.byDayDayNum);

                            List<DateTime> weeks = DateScheduler.GetWeeks(lastdate);
                            int weeknum = Convert.ToInt32(drs.Monthly.byDayWeekNum);
                            // Week value 4 picks the last week in the list, whatever its length; 0
                            // to 3 index it directly.
                            if (weeknum == 4) //Last
                            {
                                weeknum = weeks.Count - 1;
                            }
                            
                            // The reference date moves to the chosen week's date from
                            // DateScheduler.GetWeeks.
                            lastdate =  weeks[weeknum];
                            lasttime = ToTimeSpan(drs.Monthly.ByDayTime.runbyHour, drs.Monthly.ByDayTime.runbyMin) + new TimeSpan(daynum, 0, 0, 0);
                        }
                        
                        mode = ScheduleMode.DayOfMonth;
                        break;
                    }
                default: { break; }
            }

            return DateScheduler.CalculateNextTriggerTime(lastdate, lasttime, mode);

        }

        /// <summary>
        /// Parses an hour entry and a minute string into a time of day, e.g. "07 PM" and "30"
        /// become "07:30 PM" and then 19:30; "12 AM" gives 00:00. The hour text must have the "hh
        /// tt" shape or Substring throws.
        /// </summary>
        private TimeSpan ToTimeSpan(string hourstring, string minstring)
        {
            string hour = hourstring.Substring(0, 2);
            string ampm = hourstring.Substring(3, 2);

            string time = String.Format("{0}:{1} {2}", hour, minstring, ampm);
            return DateTime.ParseExact(time, "h:mm tt", CultureInfo.InvariantCulture).TimeOfDay;
        }

        /// <summary>
        /// Prefers the connection string in the loaded configuration, then the text box, then an
        /// empty string; while the configuration has one, edits to the text box are not used until
        /// OK saves them.
        /// </summary>
        private string getConnString()
        {
            if (!String.IsNullOrEmpty(sc.ConnectionString))
            {
                return sc.ConnectionString;
            }
            else
                if (!String.IsNullOrEmpty(this.txtSQLConnection.Text))
                {
                    return this.txtSQLConnection.Text;
                }
            return "";
        }

        /// <summary>
        /// Binds the active queue rows of the current farm to the grid, ordered by QueueOrder, and
        /// sets each row's status image. With the filter flag it shows only rows due on or before
        /// the next run time, ordered by status, date and order.
        /// </summary>
        private void PopulateQueue(bool FilterByNextDiscovery = false)
        {
            // Only the designer's columns are shown, matched to table columns by DataPropertyName.
            this.dgvQueue.AutoGenerateColumns = false;
            dgvQueue.DataSource = null;

            if (String.IsNullOrEmpty(cmbRefreshRate.Text))
            {
                // Default monitor interval of 3 seconds when nothing is picked.
                cmbRefreshRate.Text = "3";
            }

            if (String.IsNullOrEmpty(getConnString()))
            {
                // With no connection string the grid is left empty and no message is shown.
                return;
            }

            List<SqlParameter> parameters = new List<SqlParameter>();


            string sql = "Select *  From xcdiscoveryQueue where active = 1 and FarmGuid = @FARMGUID order by QueueOrder";

            if (FilterByNextDiscovery)
            {
                DateTime NextDiscoveryTime = GetNextDiscoveryDateTime(sc.RunSettings);
                // Added before @FARMGUID, so index 0 below refers to @RUNDATE.
                parameters.Add(new SqlParameter("@RUNDATE", SqlDbType.DateTime));
                parameters[0].Value = NextDiscoveryTime;

                // Style 120 converts both sides to "yyyy-mm-dd hh:mi:ss", so the comparison
                // ignores fractions of a second.
                sql = @"Select *  From xcdiscoveryQueue 
                            Where active = 1 
                              and FarmGuid = @FARMGUID
                              and CONVERT(DATETIME, CONVERT(VARCHAR(20), QueueDateTime, 120)) <= CONVERT(DATETIME, CONVERT(VARCHAR(20), @RUNDATE, 120)) 
                            Order by Status, QueueDateTime, QueueOrder";
            }

            parameters.Add(new SqlParameter("@FARMGUID", FarmId.ToString()));

            DataTable dt = new DataTable();
            try
            {
                dt = GetDataTable(sql, parameters);
                dgvQueue.DataSource = dt;
                int count = dt.Rows.Count;
                // Grid row i is table row i, since the grid is bound to this table and cannot add
                // a new row.
                for (int i = 0; i < count; i++)
                {
                    // A queue time already past shows the ready image; a future one shows
                    // PROCESS_RIGHT.
                    if (Convert.ToDateTime(dt.Rows[i]["QueueDateTime"]) < DateTime.Now)
                    {
                        dgvQueue.Rows[i].Cells["ImageStatus"].Value = Properties.Resources.PROCESS_READY;
                    }
                    else
                    {
                        dgvQueue.Rows[i].Cells["ImageStatus"].Value = Properties.Resources.PROCESS_RIGHT;
                    }
                }
             }catch(Exception ex)
             {
                 MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                 return;
             }

            // After binding, columns size to their content and the last column fills the rest.
            dgvQueue.DataBindingComplete +=new DataGridViewBindingCompleteEventHandler((object o, DataGridViewBindingCompleteEventArgs _)=>
            {
                DataGridView grid = o as DataGridView;
                
                if (grid != null)
                {
                    grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                    grid.Columns[grid.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            });

        }

        /// <summary>
        /// Runs the same query as PopulateQueue(false) and writes status, dates and messages into
        /// the existing grid rows by index, so the rows must still match the bound table in count
        /// and order. Returns true when a row is running or already due; a failure returns false
        /// with the error text in message.
        /// </summary>
        private bool GetQueueMessage(ref string TaskName, ref string message, ref string elapsedTime)
        {
            bool inprocess = false;

            // Cleared so a poll with no running row reports an empty message.
            message = "";
            string sql = "select * from xcdiscoveryQueue where active = 1 and FarmGuid = @FARMGUID order by QueueOrder";

            DataTable dt = new DataTable();
            try
            {

                dt = GetDataTable(sql, new List<SqlParameter>() { new SqlParameter("@FARMGUID", FarmId.ToString()) });
                int count = dt.Rows.Count;
                for(int i = 0; i < count; i++)
                {
                    // Status "0" is treated as the running task: its title, message and time since
                    // LastRunStartDate are returned and it gets the processing image.
                    if (dt.Rows[i]["status"].ToString() == "0")
                    {
                         DataRow dr = dt.Rows[i];
                         TaskName = String.Format("Task {0}", dr["Title"].ToString());
                         message = dr["QueueMessage"].ToString();

                         // The elapsed time uses the same format as the monitor clock, e.g.
                         // "00:02:10.50".
                         DateTime lastRunStart = (DateTime)(dr["LastRunStartDate"]);
                         TimeSpan elapsed = DateTime.Now -  lastRunStart;
                         elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds / 10);

                         dgvQueue.Rows[i].Cells["ImageStatus"].Value = Properties.Resources.PROCESS_PROCESSING;

                         dgvQueue.InvalidateCell(0, i);


                         inprocess = true;
                    }
                    else
                    {
                        // A row whose queue time has passed counts as due and also sets the result
                        // to true.
                        if (Convert.ToDateTime(dt.Rows[i]["QueueDateTime"]) < DateTime.Now)
                        {
                            dgvQueue.Rows[i].Cells["ImageStatus"].Value = Properties.Resources.PROCESS_READY;
                            inprocess = true;
                        }
                        else
                        {
                            dgvQueue.Rows[i].Cells["ImageStatus"].Value = Properties.Resources.PROCESS_RIGHT;
                        }
                    }
                        
                    // Only these five columns are refreshed; the title and order columns keep
                    // their bound values.
                    dgvQueue.Rows[i].Cells["status"].Value = dt.Rows[i]["status"];
                    dgvQueue.Rows[i].Cells["QueueDateTime"].Value = dt.Rows[i]["QueueDateTime"];
                    dgvQueue.Rows[i].Cells["QueueMessage"].Value = dt.Rows[i]["QueueMessage"];
                    dgvQueue.Rows[i].Cells["LastRunStartDate"].Value = dt.Rows[i]["LastRunStartDate"];
                    dgvQueue.Rows[i].Cells["LastRunEndDate"].Value = dt.Rows[i]["LastRunEndDate"];
                }
 

             }catch(Exception ex)
             {
                 message = "Error Establishing connection: " + ex.Message;
                 inprocess = false;
             }

            // Repaints the grid after the direct cell writes.
            dgvQueue.Refresh();

            return inprocess;
        }
        
        /// <summary>
        /// Runs a query and returns its first result set. An empty connection string shows a
        /// message and returns an empty table; any failure returns an empty table too, with a
        /// message only while the monitor timer is stopped, so polling does not raise a box on
        /// every tick.
        /// </summary>
        private DataTable GetDataTable(string connectionstring, string sql, List<SqlParameter> parameters)
        {
            string connectionString = connectionstring;
            DataTable data = new DataTable();
            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Must enter valid SQL connection string", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return data;
            }

            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        try
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = con;
                            cmd.CommandText = sql;
                            if (parameters.Count > 0)
                            {
                                cmd.Parameters.AddRange(parameters.ToArray());
                            }
                            // The command is executed once here and again by the adapter's Fill
                            // below.
                            cmd.ExecuteNonQuery();

                            using (SqlDataAdapter da = new SqlDataAdapter())
                            {
                                DataSet ds = new DataSet();
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // Only the first result set is returned.
                                data = ds.Tables[0];
                            }
                        }
                        catch (Exception ex)
                        {
                             // Errors are swallowed silently while monitoring.
                             if(!myTimer.Enabled)
                                MessageBox.Show("Error GetTable 1: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                 if(!myTimer.Enabled)
                   MessageBox.Show("Error maybe a bad connection string: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return data;
        }

        /// <summary>
        /// Uses the connection string chosen by getConnString.
        /// </summary>
        private DataTable GetDataTable(string sql, List<SqlParameter> parameters)
        {
            string connectionString = getConnString();

            return GetDataTable(connectionString, sql, parameters);
        }

        /// <summary>
        /// Refreshes the name, display name and status of the service on every visit, and on the
        /// first visit loads description, path and account from WMI with the account fields locked
        /// until chkChange is checked. A missing service disables all four control buttons.
        /// </summary>
        private void PopulateServiceTab(bool AlreadyPopulated)
        {
            service = ServiceController.GetServices().AsEnumerable()
                .Where(services => services.ServiceName == ServiceName)
                .SingleOrDefault();

            if (service != null)
            {
                lblServiceName.Text = service.ServiceName;
                lblServiceDisplayName.Text = service.DisplayName;
                lblServiceStatus.Text = service.Status.ToString();
                if (!AlreadyPopulated)
                {
                    // The tracker's flag is saved and put back so filling these fields does not
                    // change whether the form counts as edited.
                    bool dirty = _dirtyTracker.IsDirty;
                    WMIInfo wmiinfo = GetDiscoveryServiceWMIInfo();
                    txtDescription.Text = wmiinfo.ServiceDescription;
                    txtPath.Text = wmiinfo.ServicePath;
                    txtServiceAccount.Text = wmiinfo.ServiceAccount;
                    txtServiceAccount.Enabled = false;
                    txtPassword.Enabled = false;
                    txtConfirmPwd.Enabled = false;
                    btnApply.Enabled = false;
                    // Unchecking raises chkChange_CheckedChanged, which keeps the fields disabled.
                    chkChange.Checked = false;
                    _dirtyTracker.IsDirty = dirty;
                }
                SetServiceButtons();
            }
            else
            {
                    btnStart.Enabled = false;
                    btnStop.Enabled = false;
                    btnPause.Enabled = false;
                    btnResume.Enabled = false;
            }
        }

        /// <summary>
        /// Reads the service's description, executable path and logon account from the WMI
        /// Win32_Service object named ServiceName.
        /// </summary>
        private WMIInfo GetDiscoveryServiceWMIInfo()
        {
            WMIInfo wmiinfo = new WMIInfo();
            ManagementObject ManagementObject = new ManagementObject(string.Format("Win32_Service.Name='{0}'", ServiceName));
            ManagementObject.Get();

            // Convert.ToString turns a missing description into an empty string.
            wmiinfo.ServiceDescription = Convert.ToString(ManagementObject["Description"]);
            // Quotes are removed, e.g. "C:\A B\DiscoveryService.exe" in quotes becomes C:\A
            // B\DiscoveryService.exe, so the .xml swap in GetConfigurationFile yields a usable
            // path.
            wmiinfo.ServicePath = ManagementObject["PathName"].ToString().Replace(@"""", "");
            wmiinfo.ServiceAccount = ManagementObject["StartName"].ToString();

            return wmiinfo;
        }

        /// <summary>
        /// Starts with all four buttons disabled and enables them by the service's current status:
        /// Running allows Stop and Pause, Stopped allows Start, Paused allows Stop and Resume.
        /// Pending states leave all four disabled.
        /// </summary>
        private void SetServiceButtons()
        {
            btnStart.Enabled = false;
            btnStop.Enabled = false;
            btnPause.Enabled = false;
            btnResume.Enabled = false;

            ServiceControllerStatus status = ServiceController.GetServices().AsEnumerable()
                .Where(services => services.ServiceName == ServiceName)
                .SingleOrDefault()
                .Status;

            switch (status.ToString())
            {
                case "Running":
                    {
                        btnStop.Enabled = true;
                        btnPause.Enabled = true;
                        break;
                    }
                case "Stopped":
                    {
                        btnStart.Enabled = true;
                        break;
                    }
                case "Paused":
                    {
                        btnStop.Enabled = true;
                        btnResume.Enabled = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends the action named by the clicked button and waits up to 60 seconds for the matching
        /// status; a timeout or a refused request is shown with its inner message. The buttons and
        /// status label are refreshed either way.
        /// </summary>
        private void btnServiceAction_Click(System.Object sender, System.EventArgs e)
        {
            Button btn = sender as Button;

            // This local sc is a ServiceController and hides the configuration property of the
            // same name inside this method.
            ServiceController sc = ServiceController.GetServices().AsEnumerable()
                .Where(services => services.ServiceName == ServiceName)
                .SingleOrDefault();

            ServiceControllerStatus status = ServiceControllerStatus.Running;
            TimeSpan timeoutPeriod = TimeSpan.FromSeconds(60);

            try
            {
                switch (btn.Name)
                {
                    case "btnStart":
                        {
                            sc.Start();
                            status = ServiceControllerStatus.Running;
                            sc.WaitForStatus(status, timeoutPeriod);
                            break;
                        }
                    case "btnStop":
                        {
                            sc.Stop();
                            status = ServiceControllerStatus.Stopped;
                            sc.WaitForStatus(status, timeoutPeriod);
                            break;
                        }
                    case "btnPause":
                        {
                            sc.Pause();
                            status = ServiceControllerStatus.Paused;
                            sc.WaitForStatus(status, timeoutPeriod);
                            break;
                        }
                    case "btnResume":
                        {
                            sc.Continue();
                            status = ServiceControllerStatus.Running;
                            sc.WaitForStatus(status, timeoutPeriod);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                string innerMessage = ex.InnerException != null ? ex.InnerException.Message : "";
                MessageBox.Show(ex.Message + " " + innerMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Refresh is needed because Status is cached until refreshed.
            sc.Refresh();
            lblServiceStatus.Text = sc.Status.ToString();
            SetServiceButtons();

        }

        /// <summary>
        /// Re-reads the file so settings not shown on the form are kept, overwrites the form-backed
        /// sections, saves, and re-reads. Then, when a connection string exists, it refreshes
        /// FarmId, moves queue dates only if the run settings changed, and updates which tasks are
        /// active. A null sender, as from FormClosing, skips the final message.
        /// </summary>
        private void btnOk_Click(System.Object sender, System.EventArgs e)
        {
            var config = new Configuration();
            DiscoveryRunSettings oldrun = new DiscoveryRunSettings();
            PermissionsSettings oldperm = new PermissionsSettings();
            AnalyticsSettings oldact = new AnalyticsSettings();
            
            sc = config.getXmlConfig(this.ConfigurationFilePath);
            
            // The old sections are kept to compare with the new ones after saving.
            oldrun = sc.RunSettings;
            oldperm = sc.PermsSettings;
            oldact = sc.AnalSettings;

            sc.ConnectionString = this.txtSQLConnection.Text;
            sc.ServiceInteractionType = Convert.ToInt32(this.cmbRunType.SelectedValue);
            // GetTimersettings returns a fresh default object, so the saved timer section takes
            // its defaults.
            sc.timersettings = this.GetTimersettings();
            sc.Switches = this.GetTraceSwitchValues();
            sc.RunSettings = this.GetDiscoveryRunSettings();
            sc.PermsSettings = this.GetPermSettings();
            sc.AnalSettings = this.GetAnalyiticsSettings();
            // Outside O365 the hosted section read from the file is saved unchanged.
            if (IsO365)
            {
                sc.O365Settings = this.GetHostedSettings();
            }

            config.updateXmlConfig(sc, ConfigurationFilePath);

            // Re-read so sc matches exactly what was written.
            sc = config.getXmlConfig(ConfigurationFilePath);

            lblNextDiscoveryRunTime.Text = GetNextDiscoveryDateTime(sc.RunSettings).ToString();

            // Marked clean before the queue updates, so a failed update there does not leave the
            // form dirty.
            _dirtyTracker.SetAsClean();

            if (!String.IsNullOrEmpty(sc.ConnectionString))
            {
                FarmId = GetFarmIDFromDb();
                // Compared with DiscoveryRunSettings.Equals.
                if (!oldrun.Equals(sc.RunSettings))
                {
                    UpdateQueueRecordsBasedOnDiscoveryDate();
                }

                UpdateQueueRecordsBasedOnSettings(oldperm, oldact);
            }

            if (sender != null)
            {
                MessageBox.Show("Configuration file has been updated", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sets QueueDateTime of every queue row of the farm to the next run time.
        /// UpdateDiscoveryRecords rethrows its failures, and this method reports them here.
        /// </summary>
        private void UpdateQueueRecordsBasedOnDiscoveryDate()
        {
            DateTime DiscoveryDateTime = GetNextDiscoveryDateTime(sc.RunSettings);
            try
            {

                string sql = "Update xcdiscoveryQueue set QueueDateTime = @QUEUEDATE where FarmGuid = @FARMGUID";
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@QUEUEDATE", SqlDbType.DateTime));
                parameters[0].Value = DiscoveryDateTime;
                parameters.Add(new SqlParameter("@FARMGUID", FarmId.ToString()));
                UpdateDiscoveryRecords(sql, parameters);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Turns the saved settings into two lists of task titles and sets active to 1 for the
        /// first list and 0 for the second, only on rows with status 1. E.g. permissions on outside
        /// O365 with business admins off, activity on, statistics off and storage off enables
        /// xcUserRights, xcUsers, xcWapRights, xcSiteInfo and both hierarchy titles, and disables
        /// xcStats.
        /// </summary>
        private void UpdateQueueRecordsBasedOnSettings(PermissionsSettings oldperm, AnalyticsSettings oldact)
        {
            List<string> enable = new List<string>();
            List<string> disable = new List<string>();

            //Spec out which record need to be turned on or turned off based on new settings
            if (sc.PermsSettings.DiscoverPerms == 1)
            {
                enable.Add("xcUserRights");
                enable.Add("xcUsers");
                if (IsO365)
                {
                    disable.Add("xcWapRights");
                    disable.Add("xcBAUsers");
                }
                else
                {
                    enable.Add("xcWapRights");
                    // With business admins off, xcBAUsers is put in neither list and keeps its
                    // current state.
                    if (sc.PermsSettings.DiscoverBA == (int)DiscoveryService.Framework.Enumerations.DiscoverBusinessAdmin.Yes)
                    {
                        enable.Add("xcBAUsers");
                    }
                }
                
            }
            else
            {
                disable.Add("xcUserRights");
                disable.Add("xcWapRights");
                disable.Add("xcUsers");
                disable.Add("xcBAUsers");
            }

            // xcStats is disabled when activity or statistics is off, or always for O365; it is
            // enabled only when both are on outside O365.
            bool EnableStats = (sc.AnalSettings.DiscoverActivity == 0) || (sc.AnalSettings.DiscoverStatistics ==0);
            if (IsO365)
            {
                EnableStats = true;
            }

            if (EnableStats)
            {
                disable.Add("xcStats");
            }
            else
            {
                enable.Add("xcStats");
            }

            if (sc.AnalSettings.DiscoverActivity == 1 || sc.AnalSettings.DiscoverStorage == 1)
            {
                enable.Add("xcSiteInfo");
            }
            else
            {
                disable.Add("xcSiteInfo");
            }

            if (sc.AnalSettings.DiscoverActivity == 1 || sc.AnalSettings.DiscoverStorage == 1 || sc.PermsSettings.DiscoverPerms ==1)
            {
                // Both hierarchy titles are switched together, as btnRunNow_Click also queues
                // both.
                enable.Add("xcTopHierarcy");
                enable.Add("xcTopHierarchy");
            }
            else
            {
                disable.Add("xcTopHierarcy");
                disable.Add("xcTopHierarchy");
            }

            try
            {
                // {0} receives the active value and {1} only the generated @TITLE parameter names,
                // so titles reach SQL as parameters.
                string sql = @"Update xcdiscoveryQueue set active = {0} Where status = 1 and Title in ({1}) and FarmGuid = @FARMGUID";

                string statement = "";
                if (enable.Count > 0)
                {
                    // Each statement gets its own parameter list, since a SqlParameter can belong
                    // to only one command's collection at a time.
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters.Add(new SqlParameter("@FARMGUID", FarmId.ToString()));
                    statement = String.Format(sql, 1, AddTitleParameters(enable, parameters));
                    UpdateDiscoveryRecords(statement, parameters);
                }
                
                if (disable.Count > 0)
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters.Add(new SqlParameter("@FARMGUID", FarmId.ToString()));
                    statement = String.Format(sql, 0, AddTitleParameters(disable, parameters));
                    UpdateDiscoveryRecords(statement, parameters);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        private string AddTitleParameters(List<string> titles, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < titles.Count; i++)
            {
                string name = "@TITLE" + i.ToString();
                parameters.Add(new SqlParameter(name, titles[i]));
                names.Add(name);
            }
            return string.Join(",", names.ToArray());
        }

        private TimerSettings GetTimersettings()
        {
            TimerSettings ts = new TimerSettings();

            return ts;
        }
        /// <summary>
        /// DiscoverBA is set only while permissions are checked; otherwise it keeps the default of
        /// a new PermissionsSettings.
        /// </summary>
        private PermissionsSettings GetPermSettings()
        {
            PermissionsSettings ps = new PermissionsSettings();

            ps.DiscoverPerms = chkPermissions.Checked ? 1 : 0;
            if (chkPermissions.Checked)
            {
                ps.DiscoverBA = (int)(chkBa.Checked ? DiscoveryService.Framework.Enumerations.DiscoverBusinessAdmin.Yes : DiscoveryService.Framework.Enumerations.DiscoverBusinessAdmin.No);
            }

            return ps;
        }
        /// <summary>
        /// Web parts are saved only when activity or storage is on, and the three statistic
        /// sub-flags only when both activity and statistics are on; with activity off all four
        /// statistic values are 0. Hidden check boxes are still read, with whatever state they
        /// hold.
        /// </summary>
        private AnalyticsSettings GetAnalyiticsSettings()
        {
            AnalyticsSettings ans = new AnalyticsSettings();

            ans.DiscoverActivity = chkActivity.Checked ? 1 : 0; 
            ans.DiscoverStorage = chkStorage.Checked ? 1 : 0;
            if (chkActivity.Checked || chkStorage.Checked)
            {
                ans.DiscoverWebParts = chkWebParts.Checked ? 1 : 0;
            }
            if (chkActivity.Checked)
            {
                ans.DiscoverStatistics = chkStats.Checked ? 1 : 0; 
                ans.DiscoverFarmStatistics = chkStats.Checked ? (chkFarm.Checked ? 1 : 0) : 0;
                ans.DiscoverWAPStatistics = chkStats.Checked ? (chkWAP.Checked ? 1 : 0) : 0;
                ans.DiscoverSiteStatistics = chkStats.Checked ? (chkSiteCollection.Checked ? 1 : 0) : 0;
            } 
            else
            {
                ans.DiscoverStatistics = 0;
                ans.DiscoverFarmStatistics = 0;
                ans.DiscoverWAPStatistics = 0;
                ans.DiscoverSiteStatistics = 0;
            }
            return ans;
        }

        /// <summary>
        /// Copies the host fields only when the host button is visible. An empty password box
        /// leaves HostedUserPassword at its default in the returned object.
        /// </summary>
        private HostedSettings GetHostedSettings()
        {
            HostedSettings hs = new HostedSettings();

            if (this.tsbHost.Visible)
            {
                hs.HostedConfigUrl = this.txtSiteUrl.Text;
                hs.HostedCentralUrl = this.txtTenantUrl.Text;
                hs.HostedUserCredentials = this.txtTenantAccount.Text;
                if (!String.IsNullOrEmpty(txtTenantPwd.Text))
                {
                    // Encrypted with ServiceName as the second argument, matching the Decrypt call
                    // in PopulateHostSettings.
                    hs.HostedUserPassword = StringCipher.Encrypt(txtTenantPwd.Text, ServiceName);
                }
            }

            return hs;
        }

        /// <summary>
        /// All four sub-settings start fresh, and only the one for the chosen mode is filled from
        /// the controls, so the others are saved with their defaults.
        /// </summary>
        private DiscoveryRunSettings GetDiscoveryRunSettings()
        {
            DiscoveryRunSettings drs = new DiscoveryRunSettings();

            drs.runmode = GetRunModeValue();
            
            drs.Hourly = new HourlySettings();
            drs.Daily = new DailySettings();
            drs.Weekly = new WeeklySettings();
            drs.Monthly = new MonthlySettings();

            switch (drs.runmode)
            {
                case "D": { drs.Daily = GetDailySettingValues(); break; }
                case "H": { drs.Hourly = GetHourSettingValues(); break; }
                case "W": { drs.Weekly = GetWeeklySettingValues(); break; }
                case "M": { drs.Monthly = GetMonthlySettingValues(); break; }
                default: { break; }
            }

            return drs;
        }

        /// <summary>
        /// Radios are tested in order and the last checked one wins; "D" is used when none is
        /// checked.
        /// </summary>
        private string GetRunModeValue()
        {
            string mode = "D";

            if (rbDaily.Checked)
            {
                mode = "D";
            }
            if (rbHourly.Checked)
            {
                mode = "H";
            }
            if (rbWeekly.Checked)
            {
                mode = "W";
            }
            if (rbMonthly.Checked)
            {
                mode = "M";
            }
            return mode;
        }

        private HourlySettings GetHourSettingValues()
        {
            HourlySettings hs = new HourlySettings();

            // The value is the two-digit string from the minute list, e.g. "05" becomes 5.
            hs.startbymins = Convert.ToInt32(cbHourlyMin.SelectedValue.ToString());
            
            return hs;
        }

        private DailySettings GetDailySettingValues()
        {
            DailySettings ds = new DailySettings();

            // Stores the hour entry as "hh AM" or "hh PM", the form ToTimeSpan parses.
            ds.startby.runbyHour = cbDailyStartHour.SelectedValue.ToString();
            ds.startby.runbyMin = cbDailyStartMin.SelectedValue.ToString();

            return ds;
        }

        private WeeklySettings GetWeeklySettingValues()
        {
            WeeklySettings ws = new WeeklySettings();
            ws.startDayOfWeek = cbWeeklyStartDay.SelectedValue.ToString();
            ws.startby.runbyHour = cbWeeklyStartHour.SelectedValue.ToString();
            ws.startby.runbyMin = cbWeeklyStartMin.SelectedValue.ToString();
            
            return ws;
        }

        private MonthlySettings GetMonthlySettingValues()
        {
            MonthlySettings ms = new MonthlySettings();
            // 0 means by date and 1 means by day; only the fields of that variant are filled.
            ms.byDateOrDay = rbByDate.Checked ? 0 : 1;
            if (ms.byDateOrDay == 0)
            {
                ms.ByDateDayOfMonth = cbMonthlyStartNum.SelectedValue.ToString();
                ms.ByDateTime.runbyHour = cbMonthlyStartHour.SelectedValue.ToString();
                ms.ByDateTime.runbyMin = cbMonthlyStartMin.SelectedValue.ToString();
            }
            else
            {
                ms.ByDayTime.runbyHour = cbMonthlyHour.SelectedValue.ToString();
                ms.ByDayTime.runbyMin = cbMonthlyMin.SelectedValue.ToString();
                ms.byDayWeekNum = cbMonthlyNum.SelectedValue.ToString();
                ms.byDayDayNum = cbMonthlyDay.SelectedValue.ToString();

            }
            return ms;
        }
        /// <summary>
        /// Reads the trace levels from the grid's bound table, where
        /// LastColumnComboSelectionChanged writes each pick. Rows whose SwitchText matches no case
        /// are ignored, and SwitchValue must convert to an integer.
        /// </summary>
        private TraceConfigSwitches GetTraceSwitchValues()
        {
            TraceConfigSwitches s = new TraceConfigSwitches();

            var switchTable = dgvTraceSettings.DataSource as DataTable;
            foreach (DataRow row in switchTable.Rows)
            {
                string name = row["SwitchText"].ToString();
                int id = Convert.ToInt32(row["SwitchValue"]);
                switch (name) {
                    case "TraverseHierarchy":
                        {
                            s.TraverseHierarchy = id;
                            break;
                        }
                    case "TraverseSiteInfo":
                        {
                            s.TraverseSiteInfo = id;
                            break;
                        }
                    case "TraverseUserRights":
                        {
                            s.TraverseUserRights = id;
                            break;
                        }
                    case "TraverseWapRights":
                        {
                            s.TraverseWapRights = id;
                            break;
                        }
                    case "DatabaseTiming":
                        {
                            s.DatabaseTiming = id;
                            break;
                        }
                    case "GeneralTrace":
                        {
                            s.GeneralTrace = id;
                            break;
                        }
                    case "Statistics":
                        {
                            s.Statistics = id;
                            break;
                        }
                    case "ControlPointUsers":
                        {
                            s.ControlPointUsers = id;
                            break;
                        }
                    case "BusinessAdminUsers":
                        {
                            s.BusinessAdminUsers = id;
                            break;
                        }
                default: { break; }
                }
            }

            return s;
        }

        /// <summary>
        /// Closing raises FormClosing, which offers to save when the form is dirty.
        /// </summary>
        private void btnCancel_Click(System.Object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Tests only whether the text in the box opens a connection, not the saved configuration's
        /// string.
        /// </summary>
        private void linkLabel1_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(this.txtSQLConnection.Text))
                {
                    con.Open();
                }
                MessageBox.Show("Connected to SQL Server using connection string", "Connected to Database", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex.Message), "Could not connect to SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void WriteTextMessage(string str)
        {

			this.lblQueueMessage.Text = str;
        }
        
        /// <summary>
        /// Checks that the account, password and confirmation are filled and equal, validates the
        /// credentials with Domain_Authentication, then changes the service account and grants the
        /// logon right. On success the service page reloads from WMI.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            string domain = null;
            string account = null;

            if (string.IsNullOrEmpty(this.txtServiceAccount.Text))
            {
                MessageBox.Show("Please enter account", "Enter Account", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtServiceAccount.Focus();
                return;
            }
            if (string.IsNullOrEmpty(this.txtPassword.Text))
            {
                MessageBox.Show("Please enter password", "Enter Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPassword.Focus();
                return;
            }
            if (string.IsNullOrEmpty(this.txtConfirmPwd.Text))
            {
                MessageBox.Show("Please confirm password", "Confirm Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtConfirmPwd.Focus();
                return;
            }
            if (this.txtConfirmPwd.Text != this.txtPassword.Text)
            {
                MessageBox.Show("Password and Confirm Password do not match", "Passwords do not match", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPassword.Focus();
                return;
            }

            // "CORP\svc" gives domain CORP and account svc; "svc" gives a null domain; more than
            // one backslash keeps only the first part as the account with a null domain.
            string[] account_parts = txtServiceAccount.Text.Split('\\');
            if (account_parts.Length == 2)
            {
                domain = account_parts[0];
                account = account_parts[1];
            }
            else
            {
                account = account_parts[0];
            }

            Domain_Authentication check = new Domain_Authentication(account, txtPassword.Text, domain);
            if (!check.IsValid())
            {
                MessageBox.Show(String.Format("Account and/or Password is Invalid\r\n\n{0}", check.ValidationMessage), "Invalid Account and/or Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The full text as typed, domain included, is passed on, not the split parts.
            if (setAccountForService(txtServiceAccount.Text, txtPassword.Text, ServiceName))
            {
                PopulateServiceTab(false);
            }
        }

        /// <summary>
        /// Grants the Windows SeServiceLogonRight privilege to the account through LsaHelper; a
        /// failure is shown and returns false.
        /// </summary>
        private bool GrantUserLoginAsService(string account)
        {

			bool rightGranted = false;
            try
            {
                LsaHelper lsaHelper = new LsaHelper();
                lsaHelper.SetRights(account, "SeServiceLogonRight");
                rightGranted = true;
            }
            catch (Exception ex)
            {
                rightGranted = false;
                MessageBox.Show(string.Format("Failed to set Logon as a service right Exception: {0}", ex.Message), "Failed to set Logon as a service right", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return rightGranted;

		}

        /// <summary>
        /// Changes the account first and grants the logon right only if that worked; the success
        /// message appears only when both steps succeed. A failed grant still leaves the account
        /// changed.
        /// </summary>
        private bool setAccountForService(string account, string password, string serviceName)
        {
            bool succeeded = true;

            succeeded = UpdateAccountForService(account, password, serviceName);

            if (succeeded)
            {
                succeeded = GrantUserLoginAsService(account);
            }

            if (succeeded)
            {
                MessageBox.Show("Service account information changed successfully", "Service Account Updated", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return succeeded;
        }

        /// <summary>
        /// Calls the WMI Change method of Win32_Service with only the logon name and password set
        /// and null for every other argument, then maps a non-zero return code to the text in the
        /// table below.
        /// </summary>
        private bool UpdateAccountForService(string account, string password, string serviceName)
        {
            bool accountChanged = true;
            Dictionary<uint, string> errors = new Dictionary<uint, string>()
            {
                { 0, "The request was accepted." }
                , { 1, "The request is not supported." }
                , { 2, "The user did not have the necessary access." }
                , { 3, "The service cannot be stopped because other services that are running are dependent on it." }
                , { 4, "The requested control code is not valid, or it is unacceptable to the service." }
                , { 5, "The requested control code cannot be sent to the service because the state of the service (Win32_BaseService.State property) is equal to 0, 1, or 2." }
                , { 6, "The service has not been started." }
                , { 7, "The service did not respond to the start request in a timely fashion." }
                , { 8, "Unknown failure when starting the service." }
                , { 9, "The directory path to the service executable file was not found." }
                , { 10, "The service is already running." }
                , { 11, "The database to add a new service is locked." }
                , { 12, "A dependency this service relies on has been removed from the system." }
                , { 13, "The service failed to find the service needed from a dependent service." }
                , { 14, "The service has been disabled from the system." }
                , { 15, "The service does not have the correct authentication to run on the system." }
                , { 16, "This service is being removed from the system." }
                , { 17, "The service has no execution thread." }
                , { 18, "The service has circular dependencies when it starts." }
                , { 19, "A service is running under the same name." }
                , { 20, "The service name has invalid characters." }
                , { 21, "Invalid parameters have been passed to the service." }
                , { 22, "The account under which this service runs is either invalid or lacks the permissions to run the service." }
                , { 23, "The service exists in the database of services available from the system." }
                , { 24, "The service is currently paused in the system." }
            };

            string path = string.Format("Win32_Service.Name='{0}'", serviceName);
            try
            {
                using (ManagementObject wmiService = new ManagementObject(new ManagementPath(path)))
                {
                    // The account is the seventh argument and the password the eighth of the
                    // eleven Change arguments.
                    object[] paramList = new object[] { null, null, null, null, null, null, account, password, null, null, null };
                    uint result = (uint)wmiService.InvokeMethod("Change", paramList);
                    if (result == 0)
                    {
                        accountChanged = true;
                    }
                    else
                    {
                        accountChanged = false;
                        MessageBox.Show(string.Format("Failed to change Service account information\nError code: {0}", errors[result]), "Failed to change Service account information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                accountChanged = false;
                MessageBox.Show(string.Format("Failed to change Service account information Exception: {0}", ex.Message), "Failed to change Service account information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return accountChanged;

        }
        
        /// <summary>
        /// All four account fields follow the check box, so nothing can be applied until it is
        /// checked.
        /// </summary>
        private void chkChange_CheckedChanged(object sender, EventArgs e)
        {
            this.txtServiceAccount.Enabled = chkChange.Checked;
            this.txtPassword.Enabled = chkChange.Checked;
            this.txtConfirmPwd.Enabled = chkChange.Checked;
            this.btnApply.Enabled = chkChange.Checked;

        }

        /// <summary>
        /// Sets every queue row of the farm to the server's current time and reloads the grid; it
        /// uses the saved connection string only, not the text box.
        /// </summary>
        private void ResetQueueDates()
        {
            string sql = "Update xcdiscoveryQueue set QueueDateTime = CONVERT(datetime,GETDATE(),120) where FarmGuid = @FARMGUID";
            
            try
            {
                using (SqlConnection con = new SqlConnection(sc.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        try
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = con;
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@FARMGUID", FarmId.ToString());
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error Executing Sql: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    con.Close();
                }
            } 
            catch(Exception ex)
            {
                MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            PopulateQueue();
        }

        /// <summary>
        /// Writes one row's QueueOrder; two calls swap a pair of rows.
        /// </summary>
        private void SwapQueueOrder(int QueueId, int QueueOrder)
        {
            string sql = "Update xcdiscoveryQueue set QueueOrder = @QUEUEORDER Where QueueId = @QUEUEID and FarmGuid = @FARMGUID";



            try
            {
                using (SqlConnection con = new SqlConnection(sc.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        try
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = con;
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@QUEUEORDER", QueueOrder);
                            cmd.Parameters.AddWithValue("@QUEUEID", QueueId);
                            cmd.Parameters.AddWithValue("@FARMGUID", FarmId.ToString());
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error Executing Sql: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Swaps the selected row with the one above it by exchanging their QueueOrder values, e.g.
        /// orders 3 and 4 become 4 and 3, then reloads and moves the current cell up a row. The top
        /// row returns before any reload.
        /// </summary>
        private void MoveUpOne()
        {
            int rownum = -1;
            try
            {
                int count = dgvQueue.Rows.Count;

              
                rownum = dgvQueue.SelectedCells[0].OwningRow.Index;
                if (rownum == 0)
                {
                    return; //can't Up beyond zero
                }

                int colnum = dgvQueue.SelectedCells[0].OwningColumn.Index;
              
                DataGridViewRow curRow = dgvQueue.Rows[rownum];
                DataGridViewRow swapRow = dgvQueue.Rows[rownum - 1];

                int QueueIdCur = Convert.ToInt32(curRow.Cells["QueueId"].Value);
                int QueueOrderCur = Convert.ToInt32(curRow.Cells["QueueOrder"].Value);

                int QueueIdSwap = Convert.ToInt32(swapRow.Cells["QueueId"].Value);
                int QueueOrderSwap = Convert.ToInt32(swapRow.Cells["QueueOrder"].Value);

                // Each row takes the other's order, so both updates are needed for a swap.
                SwapQueueOrder(QueueIdCur, QueueOrderSwap);
                SwapQueueOrder(QueueIdSwap, QueueOrderCur);

            }
            catch
            {
            }
            PopulateQueue(false);           
            dgvQueue.ClearSelection();
            dgvQueue.CurrentCell = this.dgvQueue.Rows[rownum - 1].Cells[2];
        }

        /// <summary>
        /// Same as MoveUpOne toward the bottom; the last row returns before any reload.
        /// </summary>
        private void MoveDownOne()
        {
            int rownum = -1;
            try
            {
                int count = dgvQueue.Rows.Count;


                rownum = dgvQueue.SelectedCells[0].OwningRow.Index;
                if (rownum == count - 1)
                {
                    return; //can't Down beyond backstop
                }

                int colnum = dgvQueue.SelectedCells[0].OwningColumn.Index;

                DataGridViewRow curRow = dgvQueue.Rows[rownum];
                DataGridViewRow swapRow = dgvQueue.Rows[rownum + 1];

                int QueueIdCur = Convert.ToInt32(curRow.Cells["QueueId"].Value);
                int QueueOrderCur = Convert.ToInt32(curRow.Cells["QueueOrder"].Value);

                int QueueIdSwap = Convert.ToInt32(swapRow.Cells["QueueId"].Value);
                int QueueOrderSwap = Convert.ToInt32(swapRow.Cells["QueueOrder"].Value);

                SwapQueueOrder(QueueIdCur, QueueOrderSwap);
                SwapQueueOrder(QueueIdSwap, QueueOrderCur);

            }
            catch
            {
            }
            PopulateQueue(false);
            dgvQueue.ClearSelection();
            dgvQueue.CurrentCell = this.dgvQueue.Rows[rownum + 1].Cells[2];
        }

        private void dgvQueue_SelectionChanged(System.Object sender, System.EventArgs e)
        {
        }
         
        /// <summary>
        /// Dispatches by the lower-cased button name; the start and stop names do nothing, and the
        /// reset name shows only rows due by the next run.
        /// </summary>
        private void tsbStartStop_Click(object sender, EventArgs e)
        {
            string name = (sender as ToolStripButton).Name.ToLower();
            switch (name)
            {
                case "tsbtnup": { MoveUpOne(); break; }
                case "tsbtndown": { MoveDownOne(); break; }
                case "tsbstart":
                case "tsbstop": { break; }
                case "tsbnextdiscoveryreset": { this.PopulateQueue(true); break; }
                default: { break; }
            }
        }

        
        /// <summary>
        /// Hover color for the five service page buttons.
        /// </summary>
        private void button_mousehover(System.Object sender, System.EventArgs e)
        {
            Button btn = sender as Button;
            btn.BackColor = clsColor.clrPantone7409C;
        }

        /// <summary>
        /// Restores the color set in the constructor.
        /// </summary>
        private void button_mouseleave(System.Object sender, System.EventArgs e)
        {
            Button btn = sender as Button;
            btn.BackColor = clsColor.clrPantone2915C;
        }

        /// <summary>
        /// Runs for both monthly radios, on check and on uncheck, and sets the panels from the
        /// sender's name alone, not from its Checked state.
        /// </summary>
        private void rbByDate_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            this.pnlByDate.Enabled = (rb.Name == "rbByDate");
            this.pnlByDay.Enabled = (rb.Name == "rbByDay");
        }

        /// <summary>
        /// The sender's Tag, 0 to 3, is the tcTimes page for Hourly, Daily, Weekly and Monthly; it
        /// runs on uncheck as well as on check.
        /// </summary>
        private void rbDaily_CheckedChanged(object sender, EventArgs e)
        {
            int index = Convert.ToInt32((sender as RadioButton).Tag);
            this.tcTimes.SelectedIndex = index;
        }


        /// <summary>
        /// Sends RunDiscoveryNowCommand only when the service is Running; in any other state
        /// nothing is sent and no message is shown.
        /// </summary>
        private void RunDiscoveryNow()
        {
            ServiceController sc = new ServiceController(ServiceName);
            if (sc.Status == ServiceControllerStatus.Running)
            {
                sc.ExecuteCommand(RunDiscoveryNowCommand);
            }

        }

        /// <summary>
        /// Shows the same message as GetDataTable when neither the configuration nor the text box
        /// has a connection string.
        /// </summary>
        private bool ConnectionStringProvided()
        {
            bool valid_connstring = !String.IsNullOrEmpty(getConnString());

            if (!valid_connstring)
            {
                MessageBox.Show("Must enter valid SQL connection string", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return valid_connstring;
        }

        /// <summary>
        /// Collects the checked tasks, asks for confirmation, sets their QueueDateTime to the
        /// server's current time and signals the service. When the task list is hidden every row of
        /// the farm is updated, but at least one item must still be checked.
        /// </summary>
        private void btnRunNow_Click(object sender, EventArgs e)
        {
            if (!ConnectionStringProvided())
            {
                return;
            }

            List<string> RunTaskList = new List<string>();
            
            foreach (object it in this.chklstTasks.CheckedItems)
            {
                // The item value indexes tasks, e.g. "0" gives xcTopHierarchy and "4" gives
                // xcSiteInfo.
                int taskindex = Convert.ToInt32(((ListItem)(it)).ItemValue);
                RunTaskList.Add(tasks[taskindex]);
            }

            if (RunTaskList.Count == 0)
                return;

            // When the hierarchy task is picked, the second hierarchy title is queued with it.
            if (RunTaskList.Contains("xcTopHierarchy"))
            {
                RunTaskList.Add("xcTopHierarcy");
            }

            string msg = string.Format("The following Tasks will run:\n\n{0}\n\n Are you sure?", string.Join("\n", RunTaskList.ToArray()));
               
            // With the list hidden the chosen tasks are not named, since every row will run.
            if(!chklstTasks.Visible)
            {
                msg = "Are you sure?";
            }

            if (MessageBox.Show(msg, "Run Discovery Tasks", MessageBoxButtons.YesNo) == DialogResult.No)
                return;
            
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@FARMGUID", FarmId.ToString()));
                string sql = "Update xcdiscoveryQueue set QueueDateTime = GetDate() where FarmGuid = @FARMGUID ";

                if (chklstTasks.Visible)
                {
                    // Restricts the update to the chosen titles through @TITLE parameters.
                    string titleFilter = string.Format(" and Title in ({0})", AddTitleParameters(RunTaskList, parameters));
                    UpdateDiscoveryRecords(sql + titleFilter, parameters);
                }
                else
                {
                    UpdateDiscoveryRecords(sql, parameters);
                }
                RunDiscoveryNow();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Establishing connection: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("Discovery has been set to run now", "Run Now", MessageBoxButtons.OK, MessageBoxIcon.Information);


        }

        /// <summary>
        /// Runs one update with the saved connection string only and rethrows any failure for the
        /// caller to report.
        /// </summary>
        private void UpdateDiscoveryRecords(string sql, List<SqlParameter> parameters)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(sc.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        try
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = con;
                            cmd.CommandText = sql;
                            if (parameters != null && parameters.Count > 0)
                            {
                                cmd.Parameters.AddRange(parameters.ToArray());
                            }
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Moves every queue row to the next run time, then reloads the queue grid whether or not
        /// that succeeded.
        /// </summary>
        private void btnSetDates_Click(object sender, EventArgs e)
        {
            if (!ConnectionStringProvided())
            {
                return;
            }

            try
            {
                UpdateQueueRecordsBasedOnDiscoveryDate();

                MessageBox.Show("Discovery Tasks have been updated with the next Discovery Date", "Update Discovery Dates", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error Updating Discovery Records with next Discovery Date {0}",ex.Message), "Error Updating Dates", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }

            PopulateQueue(false);

        }

        /// <summary>
        /// Entering a drop-down cell starts editing and opens its list, so a single click shows the
        /// choices; header cells have index -1 and are skipped.
        /// </summary>
        private void dgvTraceSettings_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            bool valid = e.RowIndex != -1 && e.ColumnIndex != -1;

            DataGridView dgv = sender as DataGridView;

            if (dgv.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn && valid)
            {
                dgv.BeginEdit(true);
                ((ComboBox)dgv.EditingControl).DroppedDown = true;
            }
        }

        /// <summary>
        /// Sets the reused editing combo box to the cell's current value before the user picks.
        /// </summary>
        private void dgvTraceSettings_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            ComboBox comboBox = e.Control as ComboBox;
            if (e.Control is ComboBox)
            {
                // Detached first so setting the starting value neither marks the form dirty nor
                // writes back, and so the reused control never holds the handler twice.
                comboBox.SelectedIndexChanged -= LastColumnComboSelectionChanged;
                // The list opens on the cell's own level (Mono's editing control starts on the first).
                comboBox.SelectedValue = ((DataGridView)sender).CurrentCell.Value;
                comboBox.SelectedIndexChanged += LastColumnComboSelectionChanged;
            }
        }

        /// <summary>
        /// Converts an integer level to its TraceLevel name, e.g. 3 shows as "Info".
        /// </summary>
        private void dgvTraceSettings_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // A value cell shows the level's name, as its list does.
            if (e.Value is int && ((DataGridView)sender).Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                e.Value = ((TraceLevel)e.Value).ToString();
                e.FormattingApplied = true;
            }
        }

        /// <summary>
        /// Marks the form dirty on every change of the editing combo box, the grid's editing
        /// control.
        /// </summary>
        private void LastColumnComboSelectionChanged(object sender, EventArgs e)
        {
            _dirtyTracker.IsDirty = true;
            // The pick goes to the bound row at once: OK reads the rows, not the editing control.
            ((IDataGridViewEditingControl)sender).EditingControlDataGridView.CurrentCell.Value = ((ComboBox)sender).SelectedValue;
         }

        /// <summary>
        /// Business admin discovery can only be chosen while permissions are checked.
        /// </summary>
        private void chkPermissions_CheckedChanged(object sender, EventArgs e)
        {
            this.chkBa.Enabled = chkPermissions.Checked;
        }

        /// <summary>
        /// Activity forces statistics to the same state, and that raises chkStats_CheckedChanged;
        /// e.g. unchecking activity clears statistics and the farm, WAP and site boxes and disables
        /// their group.
        /// </summary>
        private void chkActivity_CheckedChanged(object sender, EventArgs e)
        {
            this.chkStats.Enabled = chkActivity.Checked;
            this.chkStats.Checked = chkActivity.Checked;
            this.chkWebParts.Enabled = chkActivity.Checked || chkStorage.Checked;

            
        }

        /// <summary>
        /// Web parts stay available while either activity or storage is checked.
        /// </summary>
        private void chkStorage_CheckedChanged(object sender, EventArgs e)
        {
            this.chkWebParts.Enabled = chkActivity.Checked || chkStorage.Checked;
        }


        /// <summary>
        /// Click fires after the box has toggled, so Checked is already the new state. Starting
        /// reloads the queue and ticks every picked number of seconds, e.g. "3" gives 3000 ms;
        /// stopping reloads the queue and the next run time.
        /// </summary>
        private void chkAutoRefresh_Click(object sender, EventArgs e)
        {
            if (chkAutoRefresh.Checked)
            {
                this.PopulateQueue(false);
                TimerStartTime = DateTime.Now;
                // The drop-down offers only "1" to "5", and PopulateQueue fills in "3" when it is
                // empty.
                int newinterval = Convert.ToInt32(this.cmbRefreshRate.Text) * 1000;

                this.myTimer.Interval = newinterval;
                this.myTimer.Start();
                this.lblQueueMessage.Visible = true;

                WriteTextMessage("Monitor has started...");
            }
            else
            {
                WriteTextMessage("Monitor has been stopped...");
                lblQueueMessage.Visible = false;
                myTimer.Stop();
                PopulateQueue();

                lblNextDiscoveryRunTime.Text = GetNextDiscoveryDateTime(sc.RunSettings).ToString();
            }
        }

        /// <summary>
        /// Checking statistics enables the group and checks all three sub-tasks; unchecking
        /// disables it and clears them.
        /// </summary>
        private void chkStats_CheckedChanged(object sender, EventArgs e)
        {
            SetStatTypes(chkStats.Checked);
            this.chkFarm.Checked = chkStats.Checked;
            this.chkWAP.Checked = chkStats.Checked;
            this.chkSiteCollection.Checked = chkStats.Checked;
        }

        /// <summary>
        /// Disabling the group also clears the three boxes, so GetAnalyiticsSettings reads them as
        /// 0.
        /// </summary>
        private void SetStatTypes(bool bflag)
        {
            gbStatTypes.Enabled = bflag;
            if (!bflag)
            {
                chkFarm.Checked = false;
                chkWAP.Checked = false;
                chkSiteCollection.Checked = false;
            }
            
        }




    }
}
