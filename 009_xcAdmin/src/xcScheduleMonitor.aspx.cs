/*
 * Shows a filterable grid of scheduled jobs and lets the user cancel running jobs, delete
 * schedules, select rows and turn on timed auto refresh. ReloadGrid builds the query from the date
 * pickers, the status and job-type lists, the name box and the suppress-children box. It then
 * stores the resulting table in Properties["DataSource"]. Select-all, row checkboxes, cancel,
 * delete and the grid's NeedDataSource all read back that stored table instead of querying again,
 * so a reload must have run first. Row selection lives in the table's "Selected" column, and rows
 * are found by their ScheduledJobId. When auto refresh is on, the filter controls are disabled and
 * the master page's timer reloads the grid on each tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.OuterModel.Scheduling;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Telerik.Web.UI;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;

namespace xcAdmin
{
    public partial class xcScheduleMonitor : Belvovan.Lib.xcPage
    {
        #region Class Variables
        /// <summary>
        /// Ten years before the day the page instance is created.
        /// </summary>
        protected DateTime lowDate = DateTime.Today.AddYears(-10);
        /// <summary>
        /// Reset to zero on every request in Page_Load.
        /// </summary>
        protected int nMsg = 0;
        /// <summary>
        /// Working reference to the job table. Most handlers reassign it from
        /// Properties["DataSource"] before use; ReloadGrid replaces it with a freshly built table.
        /// </summary>
        protected DataTable monitorTable;
        protected string[] sMessage = new string[3];
        /// <summary>
        /// ScheduledJobId values of the rows marked for deletion. deleteSelected_Click clears and
        /// refills it on each click.
        /// </summary>
        protected List<string> SelectedIDs = new List<string>();
        protected string IDofSelectedItem = "";
        protected string sUser;
        protected int nUserId;
        /// <summary>
        /// Comma-joined schedule statuses chosen in lstStatus. Only the cancelling and cancelled
        /// texts are left out, since those go to ScheduleJobStatus.
        /// </summary>
        protected string ScheduleStatus;
        /// <summary>
        /// Comma-joined job statuses: only the CancellingJob and CancelledJob texts chosen in
        /// lstStatus.
        /// </summary>
        protected string ScheduleJobStatus;
        /// <summary>
        /// Comma-joined job-type values, leaving out the ALL entry, so selecting only ALL yields an
        /// empty string.
        /// </summary>
        protected string ScheduledJobType;
        /// <summary>
        /// Short-date string of today in the current culture. ReloadGrid overwrites it from the
        /// picker, and it is used both as a query parameter and in the job-history link.
        /// </summary>
        protected string StartDate= DateTime.Today.ToShortDateString();
        /// <summary>
        /// Defaults to the short-date string for 7 days after today, matching the range that
        /// reset_Click restores.
        /// </summary>
        protected string EndDate= DateTime.Today.AddDays(7).ToShortDateString();
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updMain;
        protected xcPanel pnlSwitchCtrl;
        protected xcRadioButton rbtnControlPointJobs;
        protected xcRadioButton rbtnExternaltJobs;
        protected xcPanel pnlCPJobs;
        protected xcLabel lblMonitorFilterTitle;
        protected xcLabel lblStart;
        protected xcDatePicker dtStart;
        protected xcLabel lblEnd;
        protected xcDatePicker dtEnd;
        protected xcButton btnAllDates;
        protected xcLabel lblStatus;
        protected xcListBox lstStatus;
        protected xcLabel IncludeJobTypesLabel;
        protected xcListBox JobTypesListBox;
        protected xcLabel lblJobName;
        protected xcTextBox txtJobName;
        protected xcCheckBox cbSuppressChildren;
        protected xcLabel lblAutoRefreshTitle;
        protected xcCheckBox chkAutoRefresh;
        protected xcLabel lblRefreshRate;
        protected xcTextBox txtRefreshRate;
        protected xcLabel lblUnitInverval;
        protected xcLabel lblInAutoRefresh;
        protected xcButton btnRefresh;
        protected xcButton btnSelectAll;
        protected xcButton btnRunSchedJobs;
        protected Belvovan.Lib.xcGrid grdMonitorList;
        protected xcPanel pnlExternalJobs;
        #endregion

        #region Properties
        /// <summary>
        /// Typed access to the master page. The cast throws InvalidCastException if the page runs
        /// under a master of any other type.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return (xcAdminActions)this.Master; }
        }

        #endregion

        #region load,init
        //=========================================================
        // Schedule Monitor's Event Handler on Page load
        //=========================================================
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any page-specific setup.
            MenuCommon.PageLoad(this, false);
            // ScheduleMonitor Task-s and ListBox - selec all button caption changing time to time
            myMaster.CancelButtonText = xcAdminResources.CancelSelected.Replace("Selected", "Job");
            

            // set titles
            string sTitle = xcAdminResources.ScheduleMonitor;
            SetTitlePage(sTitle);
            // First-request setup only. The list contents and button scripts set here are not
            // rebuilt on postbacks.
            if (!IsPostBack)
            {
                myMaster.TreeBuilderMaster.trvTB.Mode = "USERMGMNT";
                myMaster.TreeBuilderMaster.QuickSearch.SetMode("USERMGMNT");
                this.grdMonitorList.MasterTableView.AllowMultiColumnSorting = false;
                this.grdMonitorList.Columns.FindByUniqueName("linkstring").HeaderText = GetLocalResourceObject("GridHyperLinkColumnResource1.HeaderText").ToString();
                myMaster.HelpLink = Resources.Help.ScheduleMonitor; 
                BindToArray(this.lstStatus);
                this.lstStatus.SelectedIndex = 0;
                // Binds the job types with JobTypeLabel as the text and JobTypeValue as the value.
                // ReloadGrid later reads these values and drops the one equal to the ALL text.
                this.JobTypesListBox.DataSource = galsaRio.Reports.ReportsCommon.GetScheduledJobTypes();
                this.JobTypesListBox.DataTextField = "JobTypeLabel";
                this.JobTypesListBox.DataValueField = "JobTypeValue";
                this.JobTypesListBox.DataBind();
                this.JobTypesListBox.SelectedIndex = 0;
                
                // Default refresh period of 60 seconds. ReloadGrid(true) turns this into 60000 ms
                // on the timer.
                this.txtRefreshRate.Text = Convert.ToString(60);               
                // Loads the first data and fills Properties["DataSource"], which the other
                // handlers depend on.
                ReloadGrid(false);
                myMaster.btnCancel.Text = xcAdminResources.CancelSelected.Replace("Selected", "Job");
                // The onClick script returns the confirm result, so answering No stops the
                // postback and cancelSelected_Click never runs.
                myMaster.btnCancel.Attributes.Add("onClick", "return ConfirmCancelIfItemsSelected('" + xcAdminResources.AreyousuretoCANCELselectedjobs + "');");
                // The master's Run button is reused as this page's delete button; its click is
                // wired to deleteSelected_Click below.
                myMaster.btnRun.Text = xcAdminResources.DeleteSelected.Replace("Selected", "Job");
                myMaster.btnRun.Attributes.Add("onClick", "return ConfirmDeleteIfItemsSelected('" + xcAdminResources.AreyousuretoDELETEselectedjobs + "');");
                myMaster.isSchedulingAvailable = false; //set this to false because this page does not support scheduling. No Schedule call out will be displayed
                myMaster.showSelection = false;
                pnlSwitchCtrl.Visible = SPAccessC.isOnline ;
                btnRunSchedJobs.Visible = galsaRio.Logic.SNames.IsTrue("LABMODESCHEDMONITOR");
                
               
            }
            // Event handlers are not kept between requests, so they are attached again on every
            // load, postbacks included. Without this, the clicks would not reach these methods.
            nMsg = 0;
            this.btnRefresh.Click += new EventHandler(refresh_Click);
            this.btnSelectAll.Click += new EventHandler(btnSelectAll_Click);
            this.btnRunSchedJobs.Click += new EventHandler(btnRunSchedJobs_Click);
            this.btnAllDates.UseSubmitBehavior = false;
            this.btnAllDates.Click += new EventHandler(btnAllDates_Click);
            this.grdMonitorList.SortCommand += new GridSortCommandEventHandler(grdMonitorList_SortCommand);
            this.grdMonitorList.NeedDataSource += new GridNeedDataSourceEventHandler(grdMonitorList_NeedDataSource);
            //Setting the in page button for reset ,cancel and run selected
            this.myMaster.btnCancel.Click += new EventHandler(cancelSelected_Click);
            this.myMaster.btnRun.Click += new EventHandler(deleteSelected_Click);
            this.myMaster.btnReset.Click += new EventHandler(reset_Click);

            // The timer only fires while ResetFieldsToOriginalState has enabled it, which follows
            // the auto-refresh checkbox.
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerGetJobs_Tick);
        }

        protected void TimerGetJobs_Tick(Object sender, EventArgs e)
        {
            // Passes true so that the refresh-rate text is applied to the timer interval on every
            // tick.
            ReloadGrid(true);
        }

        protected void chkAutoRefresh_Changed(object sender, EventArgs e)
        {
            // Passes the inverse of the checkbox. Turning auto refresh on disables the filters and
            // action buttons; turning it off enables them again.
            ResetFieldsToOriginalState(!chkAutoRefresh.Checked);
        }

        /// <summary>
        /// Sets the filter and action controls' Enabled state to flag. The timer follows the
        /// checkbox instead of flag, so reset_Click can pass true after unchecking and stop the
        /// timer.
        /// </summary>
        private void ResetFieldsToOriginalState(Boolean flag)
        {
            if (this.chkAutoRefresh.Checked)
            {
                this.lblInAutoRefresh.Text = "Auto refresh mode is on";
            }
            else
            {
                this.lblInAutoRefresh.Text = "Auto refresh mode is off";
            }
            this.dtStart.Enabled = flag;
            this.dtEnd.Enabled = flag;
            this.cbSuppressChildren.Enabled = flag;
            this.txtJobName.Enabled = flag;
            this.lstStatus.Enabled = flag;
            this.btnAllDates.Enabled = flag;
            this.btnSelectAll.Enabled = flag;
            this.myMaster.btnCancel.Enabled = flag;
            this.myMaster.btnRun.Enabled = flag;
            // Starts or stops the timed reloads; see TimerGetJobs_Tick.
            this.myMaster.TimerMaster.Enabled = chkAutoRefresh.Checked;
            // Both update panels are refreshed, because the controls changed here lie in this
            // page's panel and in the master's button panel.
            updMain.Update();
            myMaster.updButtons.Update();
            // Reloads with true so that a newly entered refresh rate takes effect when auto
            // refresh is switched on.
            ReloadGrid(true);
        }

        /// <summary>
        /// Sets Enabled on the cbSelect checkbox in each grid row. The cast assumes every data row
        /// has that control; a row without it would make FindControl return null and throw.
        /// </summary>
        protected void EnableGridCheckbox(bool bflag)
        {
            foreach (GridDataItem i in grdMonitorList.MasterTableView.Items)
            {
                xcCheckBox chkCtr = (xcCheckBox)i.FindControl("cbSelect");
                chkCtr.Enabled = bflag;
            }
        }
        #endregion

        #region util function
        //convert milli second to second, given millisecond, calculate and return the seconds of the way
        protected double ConvertMillisecondsToSeconds(int milliseconds)
        {
            // A non-positive input is replaced by 1500 ms, so 0 gives 1.5 seconds and 3000 gives
            // 3.
            return TimeSpan.FromMilliseconds((milliseconds > 0) ? Convert.ToDouble(milliseconds) : 1500).TotalSeconds;
        }

        protected int ConvertSecondsToMilliseconds(String RefreshRate)
        {
            // Parses the text as seconds in the current culture and rounds to whole milliseconds:
            // "60" gives 60000 and "1.5" gives 1500. Text that is not a number throws, which is
            // why ReloadGrid checks it with TryParse first.
            return Convert.ToInt32(TimeSpan.FromSeconds(Convert.ToDouble(RefreshRate)).TotalMilliseconds);
        }

        #endregion

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            // Marks every row of the stored table and binds the grid straight to that table,
            // without a new query.
            monitorTable = (DataTable)this.Properties["DataSource"];

            // Until we find another mechanism, we have to select the manual way
            foreach (DataRow dr in monitorTable.Rows)
            {
                dr["Selected"] = true;
            }
            this.grdMonitorList.DataSource = monitorTable;
            this.grdMonitorList.DataBind();
            this.updMain.Update();
        }

        /// <summary>
        /// This method widens the date range to nearly the whole range the pickers allow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnAllDates_Click(object sender, EventArgs e)
        {
            // Moves both pickers to a week inside their allowed limits. ReloadGrid then reads
            // these dates back as the filter.
            this.dtStart.SelectedDate = this.dtStart.MinDate.AddDays(7);
            this.dtEnd.SelectedDate = this.dtEnd.MaxDate.AddDays(-7);
            ReloadGrid(false);
        }

        /// <summary>
        /// This method reloads the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void refresh_Click(object sender, EventArgs e)
        {
            ReloadGrid(false);
        }

        /// <summary>
        /// This method is used to run scheduled job namely, run the schedule
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRunSchedJobs_Click(object sender, EventArgs e)
        {
            // Runs the schedule review, then reloads so that any status changes appear.
            xcAdmin.Logic.xcSchedule.ReviewSchedule();
            ReloadGrid(false);
        }

        /// <summary>
        /// This method cancel's selected event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cancelSelected_Click(object sender, EventArgs e)
        {
            // Stops here when the master page's generic validation has failed.
            if (this.myMaster.GenericallyValidated == false)
            {
                return;
            }
            monitorTable = (DataTable)Properties["DataSource"];
            // Only rows that are checked, have a positive JobAuditId and show the Running status
            // text are cancelled. Other selected rows are skipped without a message.
            DataRow[] dcRows = monitorTable.AsEnumerable().Where(row => row.Field<bool>("Selected") 
                && row.Field<int>("JobAuditId") > 0 
                && row.Field<string>("ScheduleStatus") == xcAdminResources.Running).ToArray();

            if (dcRows != null && dcRows.Count() > 0)
            {
                KillRunningJob(nUserId, dcRows);
                // The message reports how many rows were sent to KillRunningJob.
                string sMessage = string.Format(xcAdminResources.CancelledRunningJobs, dcRows.Count().ToString());
                MenuCommon.ShowMessage(this.myMaster.btnCancel, xcAdminResources.ControlPointInformation, sMessage, this.updMain, 
                    MsgImageType.OK);
            }
            else
            {
                MenuCommon.ShowMessage(this.myMaster.btnCancel, xcAdminResources.ControlPointInformation, 
                    xcAdminResources.NoRunningJobsFound, this.updMain);
            }
           
            // Reloads in both branches, so the grid shows the new statuses and the selection
            // starts over from the fresh table.
            ReloadGrid(false);
        }

        /// <summary>
        /// Sets the same text on the master page and on the browser title.
        /// </summary>
        private void SetTitlePage(string sTitle)
        {
            myMaster.SetTitle(sTitle);
            this.Title = sTitle;
        }

        /// <summary>
        /// Asks ProgressMonitor to cancel the task, then checks the operations cached for it. If
        /// operations are cached, those still marked STARTED whose remote task now reports CANCEL
        /// are removed from the cache. If nothing is cached, the task's client is closed instead.
        /// </summary>
        private void CancelJob(String TaskID)
        {
            string status = null;
            galsaRio.Logic.ProgressMonitor objProgressMonitor = new galsaRio.Logic.ProgressMonitor();
            objProgressMonitor.Cancel(TaskID);
            var oplist = xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, false) as List<galsaRio.Logic.MFOperation>;
            if (oplist != null && oplist.Count > 0)
            {
                // Impersonate with IntPtr.Zero switches the thread to the process identity for the
                // remote status calls. The finally block calls Undo to return to the caller's
                // identity.
                WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    try
                    {
                        try
                        {
                            // Items are collected first and removed after the loop, because
                            // removing from oplist while the Where query enumerates it would
                            // throw.
                            List<galsaRio.Logic.MFOperation> deleteItems = new List<galsaRio.Logic.MFOperation>();
                            foreach (galsaRio.Logic.MFOperation oper in oplist.Where(m => m.Status == "STARTED"))
                            {
                                cpPresenter.Services.xcScheduleProto.GetTaskStatus(ref status, oper.FarmId, oper.TaskId, oper.SiteId);
                                if (status == "CANCEL")
                                    deleteItems.Add(oper);
                            }
                            if (deleteItems.Count > 0)
                            {
                                foreach (galsaRio.Logic.MFOperation oper in deleteItems)
                                    oplist.Remove(oper);

                                // When nothing remains, the cache entry is read with true rather
                                // than the empty list being stored. Otherwise the shortened list
                                // is written back under the same key.
                                if (oplist.Count() == 0)
                                    xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, true);
                                else
                                    xcCache.StoreCacheObject(oplist, "ACTIONJOBCACHEKEY" + TaskID, -1);
                            }
                        }
                        catch (Exception ex)
                        { LoggingUtil.WriteTrace(TraceLevel.Error, "CallProcessJob:" + ex.ToString(), WCFClient.WCFTraceSwitch, 1160); }
                    }
                    finally { if (ctx != null) ctx.Undo(); }
                }
                catch
                {
                }
            }
            else
            {
                cpPresenter.Services.xcScheduleProto.CloseClient(TaskID);
            }
        }

        /// <summary>
        /// For each row: works out the schedule's new state, cancels the task, marks the audit
        /// entry as cancelling with the current user's name, and then writes the new active flag,
        /// next run time and status.
        /// </summary>
        private void KillRunningJob(int UserId, DataRow[] JobRows)
        {
            foreach (DataRow dr in JobRows)
            {
                string TaskId = dr["TaskId"].ToString();
                int JobAuditId = dr.Field<int>("JobAuditId");
                var ScheduledJobId = dr.Field<int>("ScheduledJobId");
                var Recurring = dr.Field<byte>("Recurring");
                DateTime NextRunDtTime = dr.Field<DateTime>("NextRunDtTime");
                DateTime SchedEndDtTime = dr.Field<DateTime>("SchedEndDtTime");
                // Defaults to inactive and Retired. This applies to every non-recurring job, and
                // its next run time is left unchanged.
                int newactive = 0;
                string newStatus = xcAdminResources.Retired;
                if (Recurring == 1)
                {
                    // Example: for a recurring job whose next run and the current time are both
                    // before its end, the job stays active and becomes Pending with its next run
                    // unchanged. If either comes after the end, the next run is clamped to the end
                    // and the job is retired.
                    if (NextRunDtTime > SchedEndDtTime || DateTime.Now > SchedEndDtTime)
                        //if next-run is later than end date (of a recurring job)
                        //Or if current time is already later than schedule end date
                        //do not make it active but RETIRE it
                        NextRunDtTime = SchedEndDtTime;
                    else
                    {
                        newactive = 1;
                        newStatus = xcAdminResources.Pending;
                    }
                }
                CancelJob(TaskId);
                // The audit entry is marked CancellingJob rather than CancelledJob. The cancelled
                // state is left to whatever processes the cancel request.
                CommonC.updateJobAuditById(JobAuditId, xcAdminResources.CancellingJob, "Job Cancelled via Schedule Monitor by: " + SPAccessC.GetUserName(), TaskId);
                CommonC.updateJobScheduleLimited(ScheduledJobId, newactive, NextRunDtTime, newStatus);
            }
       }
        
        /// <summary>
        /// This method handles the Delete button. 
        /// The event is removed from xcScheduleList, but still exists in ALF table(xcxxx).
        /// See the xcScheduledJob object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void deleteSelected_Click(object sender, EventArgs e)
        {
            // Stops here when the master page's generic validation has failed.
            if (this.myMaster.GenericallyValidated == false)
            {
                return;
            }
            monitorTable = (DataTable)Properties["DataSource"];
            SelectedIDs.Clear();
            // Collects the ScheduledJobId of every row whose Selected value is true, as strings.
            SelectedIDs.AddRange(monitorTable.Rows.Cast<DataRow>()
                .Where(row => { return (bool)row["Selected"]; })
                .Select(row => { return row["ScheduledJobId"].ToString(); }).ToList());

            // If nothing is selected, shows a message and returns before any delete call.
            if (SelectedIDs.Count == 0)
            {
                MenuCommon.ShowError(this.myMaster.btnRun, xcAdminResources.ProcessCompleted, this.updMain);
                return;
            }
            // The list is passed by ref, so the callee can change it; it is cleared again on the
            // next click.
            xcScheduleA.DeleteScheduledJobs("", nUserId, ref SelectedIDs);
           
            MenuCommon.ShowMessage(this.myMaster.btnRun, "", xcAdminResources.ProcessCompleted, this.updMain, MsgImageType.OK);

            ReloadGrid(false);
        }

        /// <summary>
        /// This method restore the added values to its original state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void reset_Click(object sender, EventArgs e)
        {
            // Turning auto refresh off first re-enables the controls and stops the timer.
            // ResetFieldsToOriginalState also reloads once, before the filters below are restored.
            if (chkAutoRefresh.Checked)
            {
                this.chkAutoRefresh.Checked = false;
                ResetFieldsToOriginalState(true);
            }
            // Clears only the first two of the three message slots.
            Array.Clear(sMessage, 0, 2);
            // Rebinding the status list drops any earlier multi-selection, and index 0 then
            // selects the ALL entry.
            this.BindToArray(this.lstStatus);
            this.lstStatus.SelectedIndex = 0;
            this.JobTypesListBox.SelectedIndex = 0;
            // Restores the same today-to-7-days range that the StartDate and EndDate fields start
            // with.
            this.dtStart.SelectedDate = DateTime.Today;
            this.dtEnd.SelectedDate = DateTime.Today.AddDays(7);
            this.txtJobName.Text = string.Empty;
            this.chkAutoRefresh.Checked = false;
            this.txtRefreshRate.Text = Convert.ToString(60);
            this.cbSuppressChildren.Checked = false;
            // Reloads with the restored filters; setTimer is false because the timer is off now.
            ReloadGrid(false);
            this.myMaster.ToggleReport("", false);
        }

        /// <summary>
        /// Fills a list with seven status texts, with ALL first. ReloadGrid compares the selected
        /// items' values with these same resource texts to split them between schedule status and
        /// job status.
        /// </summary>
        private void BindToArray(RadListBox listBox)
        {
            string All = xcAdminResources.ALL;
            string[] type = new string[] { All
                , xcAdminResources.Pending, xcAdminResources.Running, xcAdminResources.CancellingJob, xcAdminResources.CancelledJob
                , xcAdminResources.Retired, xcAdminResources.Inactive};
            listBox.DataSource = type;
            listBox.DataBind();
        }

        protected void lblStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebinds from the stored table and stores it as the page's data source.
            monitorTable = (DataTable)Properties["DataSource"];
            this.grdMonitorList.DataSource = monitorTable;
            this.grdMonitorList.DataBind();
            Properties["DataSource"] = monitorTable;
            updMain.Update();
        }

        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Header, footer and other non-data items are left as they are.
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                DataRowView dr = (DataRowView)item.DataItem;
                string linkString = item["linkstring"].Text.ToString();

                GridDataItem dataBoundItem = e.Item as GridDataItem;

                // Each row gets its own control IDs from its item index; the history link adds
                // "_1" so the two IDs differ.
                HyperLink editLink = new HyperLink();
                editLink.ID = e.Item.ItemIndex.ToString();
                editLink.EnableViewState = true;
                editLink.Target = "_blank";
                // For rows that have an InstanceName, clicking the edit icon asks for confirmation
                // first, and No cancels the navigation.
                if (!string.IsNullOrEmpty(dr["InstanceName"].ToString()))
                {
                    editLink.Attributes.Add("onclick", "if(confirm('" + xcAdminResources.BreakGovernancePolicyInstance + "')){return true;}else{return false;}");
                }

                HyperLink historyLink = new HyperLink();
                historyLink.ID = e.Item.ItemIndex.ToString() + "_1";
                historyLink.EnableViewState = true;
                historyLink.Target = "_blank";
                try
                {
                    // set hyperlink to control
                    dataBoundItem["linkstring"].Controls.Add(editLink);
                    // Client-OM mode uses a relative image path; otherwise the image comes from
                    // the base URL returned by CPCommonA.GetCPBaseURL.
                    editLink.ImageUrl = SPAccessC.isClientOM ? "images/edit.gif" : CPCommonA.GetCPBaseURL() + "/_layouts/images/edit.gif";
                    // Takes the target from the hyperlink in cell index 2 and then blanks that
                    // link's text, so the row shows the edit icon instead.
                    string navigateURL = ((HyperLink)item.Cells[2].Controls[0]).NavigateUrl;
                    editLink.NavigateUrl = navigateURL;

                    editLink.ToolTip = xcAdminResources.EditSchedule;
                    ((HyperLink)item.Cells[2].Controls[0]).Text = "";
                    
                    dataBoundItem["RunStartDtTime"].Controls.Add(historyLink);
                    // DBNull is not null here, but its ToString is empty, so a missing start time
                    // still yields empty link text.
                    if (dr["RunStartDtTime"] != null)
                        historyLink.Text = dr["RunStartDtTime"].ToString();
                    else
                        historyLink.Text = string.Empty;
                    // Opens the job-history report for this row's ScheduledJobId, using the date
                    // range from the last ReloadGrid and the URL-encoded text of cell index 4 as
                    // the job name.
                    historyLink.NavigateUrl = CPCommonA.GetBelvovanBaseUrl(SPAccessC.GetFarmId().ToString()) + "/xcReport.aspx?Report=xcrJobHistory&ScheduledJobId=" + dr["scheduledJobId"].ToString()
                    + "&NOMS=True&DrillAsNew=True&StartDate=" + StartDate + " 12:00:00 AM&JobName=" + HttpUtility.UrlEncode(item.Cells[4].Text) 
                    + "&EndDate=" + EndDate + " 12:00:00 AM&TopType=FARM&DASHBOARD=true&RUNNOW=true";
                    historyLink.ForeColor = Color.DarkRed;
                    historyLink.ToolTip = xcAdminResources.JobHistory;
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "xcScheduleMonitor exception ItemDataBound:  " + ex.ToString(), CPScheduling.SchedulingSwitch, 1161);
                    // Logged first and then rethrown, so a binding failure still stops the page.
                    throw ex;
                }
                
                CheckBox cbRecurring = item.FindControl("cbRecurring") as CheckBox;
                string recurSt = dr["Recurring"].ToString();
                // A flag counts as checked only when its text is exactly "1"; a byte value of 1 or
                // the string "1" qualifies, while "True" or DBNull do not.
                cbRecurring.Checked = (recurSt == "1") ? true : false;

                CheckBox activeCheckBox = item.FindControl("cbActive") as CheckBox;
                string activeSt = dr["Active"].ToString();
                activeCheckBox.Checked = (activeSt == "1") ? true : false;

                CheckBox cbRunByHierarchy = item.FindControl("cbRunByHierarchy") as CheckBox;
                string strRunByHierarchy = dr["RunByHierarchy"].ToString();
                cbRunByHierarchy.Checked = (strRunByHierarchy == "1") ? true : false;

                if (dr != null)
                {
                    // Keeps the grid's visual selection in step with the table's Selected column.
                    item.Selected = (bool)dr["Selected"];
                }
                
            }
        }

        /// <summary>
        /// This method sorts the grid
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void grdMonitorList_SortCommand(object source, GridSortCommandEventArgs e)
        {
            string sortBy = e.SortExpression + ((e.NewSortOrder == GridSortOrder.Descending) ? " DESC" : " ASC");
        }

        private void grdMonitorList_NeedDataSource(object source,
            GridNeedDataSourceEventArgs e)
        {
            // The grid asks for data through this event when Rebind is called, for example from
            // cbSelect_CheckedChanged. It is given the stored table, so no new query runs.
            grdMonitorList.DataSource = (DataTable)Properties["DataSource"]; //bind data to grid
            updMain.Update();
        }

        protected void rbtnControlPointJobs_CheckedChanged(object obj, EventArgs arg)
        {
            // Shows the scheduled-jobs panel and the master's cancel, delete and reset buttons,
            // then reloads so the grid is current.
            pnlCPJobs.Visible = true;
            pnlExternalJobs.Visible = false;

            myMaster.btnCancel.Visible = true;
            myMaster.btnRun.Visible = true;
            myMaster.btnReset.Visible = true;
            
            this.myMaster.updButtons.Update();
            
            ReloadGrid(false);
        }

        protected void rbtnExternaltJobs_CheckedChanged(object obj, EventArgs arg)
        {
            // Hides the job grid and the master action buttons. No reload is done, because the
            // grid is not visible.
            pnlCPJobs.Visible = false;
            pnlExternalJobs.Visible = true;

            myMaster.btnCancel.Visible = false;
            myMaster.btnRun.Visible = false;
            myMaster.btnReset.Visible = false;

            this.myMaster.updButtons.Update();
        }

        protected void cbSelect_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox's naming container is its grid row, which supplies the item index used
            // to find the data row.
            xcCheckBox cb = (xcCheckBox)sender;
            GridDataItem rw = (GridDataItem)cb.NamingContainer;
            // Index -1 is skipped because it does not belong to a data row.
            if (rw.ItemIndex > -1)
            {
                DataRow dr = GetDataRowFromGrid(rw);
                if(dr != null)
                    dr["Selected"] = cb.Checked;
            }
            // Rebind raises NeedDataSource, which supplies the stored table, so the changed
            // Selected value is shown.
            grdMonitorList.Rebind();
        }

        private DataRow GetDataRowFromGrid(GridDataItem item)
        {
            monitorTable = (DataTable)Properties["DataSource"];
            // Reads the row's ScheduledJobId from the grid's data keys, so ScheduledJobId must be
            // among the grid's key names.
            long lastID = galsaRio.Logic.CoreCommon.xc2long(item.OwnerTableView.DataKeyValues[item.ItemIndex]["ScheduledJobId"]);
            // Find uses the table's primary key and returns null when no row matches; the caller
            // checks for null.
            return monitorTable.Rows.Find(lastID);
        }

        protected void ReloadGrid(bool setTimer)
        {
            // The interval is recomputed only on timer-driven reloads. For example, "60" becomes
            // 60000 ms. Text that is not a number, or too large, leaves the interval unchanged.
            double seconds;
            // The range check keeps the millisecond value within int before
            // ConvertSecondsToMilliseconds converts it with Convert.ToInt32.
            if (setTimer && double.TryParse(this.txtRefreshRate.Text, out seconds) && seconds * 1000 >= int.MinValue && seconds * 1000 <= int.MaxValue)
                myMaster.TimerMaster.Interval = ConvertSecondsToMilliseconds(this.txtRefreshRate.Text);
            // A non-empty ValidationDate is taken to mean the picker has a date. Otherwise the
            // previous StartDate string is kept, starting with today.
            if (!String.IsNullOrEmpty(this.dtStart.ValidationDate))
                this.StartDate = this.dtStart.SelectedDate.Value.ToShortDateString();
            if (!String.IsNullOrEmpty(this.dtEnd.ValidationDate))
                this.EndDate = this.dtEnd.SelectedDate.Value.ToShortDateString();
            // The dates are written and read back as short-date strings in the same culture, then
            // put back into the pickers so an empty picker shows the date actually used.
            DateTime startDate = DateTime.Parse(StartDate);
            DateTime endDate = DateTime.Parse(EndDate);
            dtStart.SelectedDate = startDate;
            dtEnd.SelectedDate = endDate;
            // An inverted range only adds an alert and returns, so the grid and the stored table
            // keep their previous data.
            if (endDate < startDate)
            {
                AlertMsgs.Add(xcAdminResources.StartEndMisMatch);
                return;
            }
            this.ScheduleStatus = "";
            this.ScheduleJobStatus = "";
            foreach (RadListBoxItem listSchedStatus in this.lstStatus.SelectedItems)
            {
                // Example: selecting Pending, Running and CancelledJob gives a ScheduleStatus of
                // "Pending,Running" and a ScheduleJobStatus of "CancelledJob". The ALL entry is
                // not skipped here and goes into ScheduleStatus.
                if (listSchedStatus.Value == xcAdminResources.CancellingJob || listSchedStatus.Value == xcAdminResources.CancelledJob)
                {
                    if (string.IsNullOrEmpty(this.ScheduleJobStatus))
                    {
                        this.ScheduleJobStatus = listSchedStatus.Value;
                    }
                    else
                    {
                        this.ScheduleJobStatus = this.ScheduleJobStatus + "," + listSchedStatus.Value;
                    }
                    continue;
                }

                if (string.IsNullOrEmpty(this.ScheduleStatus))
                {
                    this.ScheduleStatus = listSchedStatus.Value;
                }
                else
                {
                    this.ScheduleStatus = this.ScheduleStatus + "," + listSchedStatus.Value;
                }
            }
            this.ScheduledJobType = "";
            foreach (RadListBoxItem jobType in this.JobTypesListBox.SelectedItems)
                if (jobType.Value != xcAdminResources.ALL)
                   if (string.IsNullOrEmpty(this.ScheduledJobType))
                        this.ScheduledJobType = jobType.Value;
                   else
                        this.ScheduledJobType = this.ScheduledJobType + "," + jobType.Value;

            string culture = this.culture.ToString();
            string sessionId = this.SessionId;
            string userName = SPAccessC.GetUserName();
            // Stays 0 when no user name is available, and the query then runs with user 0.
            int userId = 0;
            if (!string.IsNullOrEmpty(userName))
                userId = CommonC.GetUserId(userName);

            Dictionary<string, object> parameterDictionary = new Dictionary<string, object>();
            parameterDictionary.Add("@STARTDATE", StartDate);
            parameterDictionary.Add("@ENDDATE", EndDate);
            parameterDictionary.Add("@SCHEDSTATUS", ScheduleStatus);
            parameterDictionary.Add("@JOBSTATUS", ScheduleJobStatus);
            // Every single quote is doubled, so O'Neil is sent as O''Neil.
            parameterDictionary.Add("@JOBNAME", this.txtJobName.Text.Trim().Replace("'", "''"));
            parameterDictionary.Add("@SUPPRESSCHILD", this.cbSuppressChildren.Checked);
            parameterDictionary.Add("@JOBTYPES", ScheduledJobType);

            DataTable dt = xcScheduleA.ShowMonitoredJobs(culture, userId, parameterDictionary);
            // Setting this key throws if the result has duplicate or null ScheduledJobId values.
            // GetDataRowFromGrid looks rows up by this value with Rows.Find.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["ScheduledJobId"] };
            // New column for row selection; no value is set here.
            dt.Columns.Add(new DataColumn("Selected", typeof(Boolean)));
            monitorTable = new DataTable();

            string url = this.Request.Url.ToString();
            // Keeps the request URL up to and including its last slash; for example a URL ending
            // in "/app/xcScheduleMonitor.aspx" is cut so it ends at "/app/". This is used only
            // when no service URL is configured.
            int nPos = url.ToLower().LastIndexOf("/");
            if (nPos > 0)
            {
                url = url.Substring(0, nPos + 1);
            }
            string serviceUrl = xcAdmin.Services.ServicesCommon.GetServiceURL(string.Empty, string.Empty);
            if (string.IsNullOrEmpty(serviceUrl))
            {
                serviceUrl = url;
            }
            // Builds monitorTable from dt with the extra link column. After that, the grid and the stored
            // copy use monitorTable, and dt is cleared.
            galsaRio.Logic.CoreCommon.AddLinkStringColumn(serviceUrl, sessionId, ref dt, ref monitorTable);
            this.grdMonitorList.DataSource = monitorTable;
            this.Properties["DataSource"] = monitorTable;
            this.grdMonitorList.DataBind();
            dt.Clear();
            // Row checkboxes are disabled while auto refresh is on, matching the disabled buttons.
            this.EnableGridCheckbox(!this.chkAutoRefresh.Checked);
            this.updMain.Update();
        }
    }
}
