/*
 * Shows one scheduled task for editing and sends the edited values back through the presenter
 * events. On the first request it raises LoadScheduleTask, caches the resulting TaskEdit table in
 * the parent page's Properties under "EditTask", and fills the form from that table's first row.
 * The Recurring, Expire and Repeat check boxes post back at once and enable or disable the inputs
 * that belong to them. On update the form is validated first, then UpdateScheduledTask is raised;
 * every read of TaskUpdate rebuilds a single-row table from the presenter's template, the cached
 * task and the current form values. Properties, session and message members all delegate to the
 * hosting xcPage, and the presenter must be created in OnInit before Page_Load initialises it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using xcAdmin.Logic;
using System.Web.UI.WebControls.WebParts;
using Belvovan.CommonCore;
using Belvovan.Lib;
using cpPresenter;
using cpPresenter.Presenter;
using cpPresenter.IView;
using galsaRio.Logic;
using Telerik.Web.UI;
using System.Data;

namespace xcAdmin
{
    public partial class ScheduleTaskDetail : System.Web.UI.UserControl, IScheduleTaskEditView, xcIView
    {
        #region Members

        //Presenter object
        private xcScheduleTaskUpdateCtrl ctrl;
        /// <summary>
        /// Message slots filled by ValidateForm in order, starting at index 0, and passed whole to
        /// MenuCommon.DisplayMessages.
        /// </summary>
        private string[] sMessage = new string[20];

        private String path;
        /// <summary>
        /// Filled by the presenter's LoadScheduleTask handler; it is only set on the first request,
        /// so postbacks rely on the copy cached in Properties["EditTask"].
        /// </summary>
        private DataTable taskEdit;
        /// <summary>
        /// Built on demand by UpdateTaskToUpdate each time TaskUpdate is read.
        /// </summary>
        private DataTable taskUpdate;

        #endregion Members

        #region methods

        /// <summary>
        /// Read the dropdownlist and updates the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnUpdate_Click(object sender, EventArgs e)
        {
            //validate the entries.
            if (ValidateForm())
            {
                //Call to the presenter to request the operation:
                if (UpdateScheduledTask != null)
                {
                    // Any exception thrown by the update handler is caught here and turned into a
                    // generic message, so the details are not shown in the page.
                    try
                    {
                        UpdateScheduledTask(sender, e);
                        // The result is shown inside the updButtons update panel next to the
                        // update button.
                        MenuCommon.ShowMessage(btnUpdate, "", "Succefully Updated", updButtons);
                    }
                    catch (Exception)
                    {
                        MenuCommon.ShowMessage(btnUpdate, "", "An error has ocurred attemping update task, please see the log for details", updButtons);
                    }
                }
            }
            else
            {
                // Makes sure there is at least one message to show, using the catch-all text when
                // slot 0 was left empty.
                if (String.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }
                // Shows every filled slot of sMessage; the form is not submitted to the presenter.
                MenuCommon.DisplayMessages(sMessage, btnUpdate, updButtons, btnUpdate);
            }
        }

        /// <summary>
        /// Handler of the cancel button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnCancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enable or disable the UI elements of the interval of recurrency
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbRecurring_Click(object sender, EventArgs e)
        {
            // Runs on postback because AutoPostBack is turned on for the check box in Page_Load.
            updateRecurringControls(cbRecurring.Checked);
        }

        /// <summary>
        /// Enables the end-date picker only while the task is set to expire.
        /// </summary>
        private void cbExpire_Click(object sender, EventArgs e)
        {
            updateExpireControls(cbExpire.Checked);
        }

        /// <summary>
        /// Enables the repetition combos only while repetition is checked.
        /// </summary>
        private void cbRepeat_Click(object sender, EventArgs e)
        {
            updateRepeatControls(cbRepeat.Checked);
        }

        #endregion methods

        #region events

        /// <summary>
        /// Event triggered in details update
        /// </summary>
        public event EventHandler UpdateScheduledTask;

        /// <summary>
        /// Event triggered in details loaded
        /// </summary>
        public event EventHandler LoadScheduleTask;

        #endregion events

        #region properties

        /// <summary>
        /// property for retrieving the parent page in the IView interface
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public xcPage ParentPage
        {
            // Returns null when the hosting page is not an xcPage; the members below that
            // dereference it would then throw NullReferenceException.
            get
            {
                return this.Page as xcPage;
            }
        }

        /// <summary>
        /// Dictionary of properties.
        /// </summary>
        public PropertyDict Properties
        {
            get { return ParentPage.Properties; }
            // Assignments are discarded; the dictionary always comes from the parent page.
            set { }
        }

        /// <summary>
        /// Session information
        /// </summary>
        public string SessionId
        {
            get
            {
                return ParentPage.SessionId;
            }
        }

        /// <summary>
        /// messages placed in queue
        /// </summary>
        public List<string> AlertMsgs
        {
            get
            {
                return ParentPage.AlertMsgs;
            }
            // Writes straight through to the parent page's list.
            set
            {
                (Page as xcPage).AlertMsgs = value;
            }
        }

        /// <summary>
        /// Whether to show selection or not.
        /// </summary>
        public bool ShowSelectionOnError
        {
            get
            {
                return ParentPage.ShowSelectionOnError;
            }
            set
            {
                (Page as xcPage).ShowSelectionOnError = value;
            }
        }

        /// <summary>
        /// view spec. identifier
        /// </summary>
        public string TaskPath
        {
            get
            {
                // Stores an empty string the first time it is read, so the getter never returns
                // null.
                if (Properties["TaskPath"] == null)
                {
                    Properties["TaskPath"] = "";
                }
                return (string)Properties["TaskPath"];
            }
            set
            {
                Properties["TaskPath"] = value;
            }
        }

        public DataTable TaskEdit
        {
            get
            {
                return taskEdit;
            }
            set
            {
                taskEdit = value;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: each get discards the previous table and
        /// rebuilds it from the current form.
        /// </summary>
        public DataTable TaskUpdate
        {
            get
            {
                // A value given to the setter is replaced on the next read.
                UpdateTaskToUpdate();
                return taskUpdate;
            }
            set
            {
                taskUpdate = value;
            }
        }

        #endregion properties

        #region Page Methods

        #region Methods

        protected override void OnInit(EventArgs e)
        {
            // The presenter is created after base initialisation and before Page_Load, which calls
            // InitController on it.
            base.OnInit(e);
            //Shold always been called here to allow inherited presenters to work right
            ctrl = new xcScheduleTaskUpdateCtrl(this, this.UniqueID);
        }

        /// <summary>
        /// Page Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Initializes controller with the session id.
            ctrl.InitController(ParentPage.SessionId);

            // Loading and binding happen only on the first request; on postbacks the form keeps
            // its posted values and TaskEdit stays null.
            if (!IsPostBack)
            {
                //get information details information
                RetrieveScheduledTask();
                BindData();
            }

            //Register Events
            this.cbRecurring.CheckedChanged += new EventHandler(cbRecurring_Click);
            // Handlers attached in code are not kept between requests, so they are attached again
            // on every load, including postbacks.
            this.cbRecurring.AutoPostBack = true;
            this.cbExpire.CheckedChanged += new EventHandler(cbExpire_Click);
            this.cbExpire.AutoPostBack = true;
            this.cbRepeat.CheckedChanged += new EventHandler(cbRepeat_Click);
            this.cbRepeat.AutoPostBack = true;
        }

        /// <summary>
        /// Validates the entries in the form, in case of errors adds messages.
        /// </summary>
        /// <returns></returns>
        private bool ValidateForm()
        {
            bool bValidate = true;

            DateTime dtStartDate = DateTime.Today;
            DateTime dtEndDate = DateTime.Today;

            bool bDoesExpire = cbExpire.Checked;
            bool bRecurrency = cbRecurring.Checked;

            // Clears messages left from an earlier validation so they are not shown again.
            Array.Clear(sMessage, 0, 12);

            int count = 0;

            //validates the date strings
            if ((this.dtStart.SelectedDate != null) && (this.dtStart.SelectedDate.HasValue))
            {
                dtStartDate = (DateTime)this.dtStart.SelectedDate;
            }
            else
            {
                try
                {
                    // Used when the picker has no selected date but text was typed; a parse
                    // failure ends validation at once, so the end date and interval are not
                    // checked.
                    dtStartDate = DateTime.Parse(this.dtStart.DateInput.Text);
                }
                catch (Exception)
                {
                    bValidate = false;
                    sMessage[count] = String.Format(xcAdminResources.DATEINVALID, "startdate");
                    count++;
                    return bValidate;
                }
            }

            // The end date is read and compared only when the task expires; otherwise dtEndDate
            // keeps its Today default and is ignored.
            if (bDoesExpire)
            {
                if ((this.dtEnd.SelectedDate != null) && (this.dtEnd.SelectedDate.HasValue))
                {
                    dtEndDate = (DateTime)this.dtEnd.SelectedDate;
                }
                else
                {
                    try
                    {
                        dtEndDate = DateTime.Parse(this.dtEnd.DateInput.Text);
                    }
                    catch (Exception)
                    {
                        bValidate = false;
                        sMessage[count] = String.Format(xcAdminResources.DATEINVALID, "enddate");
                        count++;
                        return bValidate;
                    }
                }

                //Date range control.
                if (dtStartDate > dtEndDate)
                {
                    // Only a start strictly later than the end is rejected, so equal start and end
                    // dates pass.
                    bValidate = false;
                    sMessage[count] = xcAdminResources.StartEndMisMatch;
                    count++;
                    return bValidate;
                }
            }

            //Validate the interval if the flag is checked
            if (bRecurrency)
            {
                // Rejects text that is not an integer, e.g. "abc" or "2.5", before int.Parse could
                // throw.
                if (!System.Web.UI.WebControls.CompareValidator.CanConvert(txtInterval.Text, ValidationDataType.Integer))
                {
                    bValidate = false;
                    sMessage[count] = xcAdminResources.TimeIntervalValue;
                    count++;
                }
                else
                {
                    // Rejects zero and negatives, e.g. "0" or "-3"; "3" passes. Interval errors do
                    // not return early, unlike the date errors.
                    if (int.Parse(txtInterval.Text) < 1)
                    {
                        bValidate = false;
                        sMessage[count] = xcAdminResources.TimeIntervalValue;
                        count++;
                    }
                }
            }

            return bValidate;
        }

        /// <summary>
        /// Change the availability of the controls on the page.
        /// </summary>
        /// <param name="status"></param>
        private void updateRecurringControls(bool status)
        {
            // The interval value and its type are only editable while the task is recurring.
            this.txtInterval.Enabled = status;
            this.ddIntervalType.Enabled = status;
        }

        private void updateExpireControls(bool status)
        {
            this.dtEnd.Enabled = status;
        }

        private void updateRepeatControls(bool status)
        {
            this.comboRepeat.Enabled = status;
            this.comboDurarionRepeat.Enabled = status;
        }

        /// <summary>
        /// Add the data to the combos
        /// </summary>
        private void BindData()
        {
            // With no task row, nothing is bound and the combos stay empty.
            if (TaskEdit != null && TaskEdit.Rows.Count > 0)
            {
                //Set the default value on the text box in case that is not set in the schema.
                lblScheduleDetails.Text = txtInterval.Text = "1";

                //Add time intervals according to the type
                ddIntervalType.Items.Add(new RadComboBoxItem(xcAdminResources.Days, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTriggerType.Daily.ToString()));

                //Add time intervals according to the type
                comboRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT5M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT5M.ToString()));
                // Item values are the CPTimeRepetition names, which are also the values stored in
                // and read back from the task row.
                comboRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT10M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT10M.ToString()));
                comboRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT15M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT15M.ToString()));
                comboRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT30M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT30M.ToString()));
                comboRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT1H, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT1H.ToString()));

                // The duration list starts with the indefinite option, followed by fixed lengths.
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.indefinitely, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.indefinitely.ToString()));
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT15M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT15M.ToString()));
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT30M, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT30M.ToString()));
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT1H, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT1H.ToString()));
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.PT12H, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.PT12H.ToString()));
                comboDurarionRepeat.Items.Add(new RadComboBoxItem(xcAdminResources.P1D, Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTimeRepetition.P1D.ToString()));

                // Only the first row is used; any further rows are ignored.
                DataRow rowTask = TaskEdit.Rows[0];

                lblScheduleDetails.Text = rowTask["Name"].ToString();
                // The stored value is turned into text and parsed again with Convert.ToDateTime.
                this.dtStart.SelectedDate = Convert.ToDateTime(rowTask["StartDate"].ToString());
                // Direct casts require boolean values in the row; a DBNull value here throws
                // InvalidCastException.
                cbActive.Checked = (bool)rowTask["Active"];

                bool bRecuring = (bool)rowTask["Recurrency"];
                cbRecurring.Checked = bRecuring;
                // Sets the enabled state to match the loaded value, because the CheckedChanged
                // handler does not run on a first load.
                updateRecurringControls(bRecuring);
                if (bRecuring)
                {
                    // The stored type must match an item value; only the Daily trigger type is
                    // offered in the list.
                    ddIntervalType.SelectedValue = rowTask["IntervalType"].ToString();
                    txtInterval.Text = rowTask["Interval"].ToString();
                }

                bool bExpire = (bool)rowTask["DoesExpire"];
                cbExpire.Checked = bExpire;
                updateExpireControls(bExpire);
                // When the task does not expire, the picker still gets a date one year ahead, so
                // turning on Expire starts from that date.
                if (bExpire)
                {
                    dtEnd.SelectedDate = Convert.ToDateTime(rowTask["EndDate"].ToString());
                }
                else
                {
                    //Set a default end date one year ahead
                    dtEnd.SelectedDate = DateTime.Today.AddYears(1);
                }

                bool bRepeat = (bool)rowTask["DoesRepetition"];
                cbRepeat.Checked = bRepeat;
                updateRepeatControls(bRepeat);
                if (bRepeat)
                {
                    // Both values must match item values added above for the combos to show them.
                    comboRepeat.SelectedValue = rowTask["RepetitionInterval"].ToString();
                    comboDurarionRepeat.SelectedValue = rowTask["RepetitionDuration"].ToString();
                }
            }
        }

        private void UpdateTaskToUpdate()
        {
            // The presenter supplies an empty table with the target schema; the new row is built
            // against it and added at the end.
            taskUpdate = ctrl.GetTemplateData();
            DataRow rowNew = taskUpdate.NewRow();

            //use the task loaded in cache.
            if (Properties["EditTask"] != null)
            {
                DataTable taskUpdateCache = (DataTable)Properties["EditTask"];

                // With no cached task, the returned template table has no rows.
                if (taskUpdateCache != null && taskUpdateCache.Rows.Count > 0)
                {
                    DataRow rowEdit = taskUpdateCache.Rows[0];

                    // Name, path and author come from the cached task, not from the form, so they
                    // cannot be changed here.
                    rowNew["Name"] = rowEdit["Name"];
                    rowNew["Path"] = rowEdit["Path"];

                    //get the dates that can be null here.
                    if ((this.dtStart.SelectedDate != null) && (this.dtStart.SelectedDate.HasValue))
                    {
                        // Dates are saved as text in a fixed 24-hour pattern, e.g. 2 PM on 5 March
                        // 2024 becomes "2024-03-05 14:00:00"; the reading side must accept this
                        // exact layout.
                        rowNew["StartDate"] = ((DateTime)this.dtStart.SelectedDate).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else
                    {
                        // The typed text is parsed again; on the update path ValidateForm has
                        // already parsed the same start text successfully.
                        rowNew["StartDate"] = DateTime.Parse(this.dtStart.DateInput.Text).ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    rowNew["Active"] = cbActive.Checked;
                    rowNew["Author"] = rowEdit["Author"];

                    //Populate the fields to update
                    bool bRecuring = cbRecurring.Checked;
                    rowNew["Recurrency"] = bRecuring;
                    if (bRecuring)
                    {
                        // Interval is stored as the raw text that ValidateForm checked.
                        rowNew["Interval"] = txtInterval.Text;
                        rowNew["IntervalType"] = ddIntervalType.SelectedValue;
                    }
                    else
                    {
                        // A non-recurring task gets the DEFAULT trigger type, and Interval is left
                        // unset.
                        rowNew["IntervalType"] = Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities.CPTriggerType.DEFAULT.ToString();
                    }

                    bool bExpire = cbExpire.Checked;
                    // EndDate is written only when the task expires; otherwise the column keeps
                    // the template default.
                    rowNew["DoesExpire"] = bExpire;
                    if (bExpire)
                    {
                        //get the dates that can be null here.
                        if ((this.dtEnd.SelectedDate != null) && (this.dtEnd.SelectedDate.HasValue))
                        {
                            rowNew["EndDate"] = ((DateTime)this.dtEnd.SelectedDate).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            rowNew["EndDate"] = DateTime.Parse(this.dtEnd.DateInput.Text).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }

                    bool bRepeat = cbRepeat.Checked;
                    // Repetition values are written only when repetition is checked.
                    rowNew["DoesRepetition"] = bRepeat;
                    if (bRepeat)
                    {
                        rowNew["RepetitionInterval"] = comboRepeat.SelectedValue;
                        rowNew["RepetitionDuration"] = comboDurarionRepeat.SelectedValue;
                    }

                    // The row is added only after all fields are set, so the table holds exactly
                    // one row.
                    taskUpdate.Rows.Add(rowNew);
                }
            }
        }

        /// <summary>
        /// Retrieves the scheduled tasks
        /// </summary>
        private void RetrieveScheduledTask()
        {
            // Nothing is loaded when no presenter has subscribed.
            if (LoadScheduleTask != null)
            {
                // The handler is expected to fill TaskEdit, which is read right after the call.
                LoadScheduleTask(null, new EventArgs());

                // Cached in the page's Properties so later postbacks can build TaskUpdate without
                // loading the task again.
                Properties["EditTask"] = TaskEdit;
            }
        }
        #endregion Page methods

        #endregion
    }
}
