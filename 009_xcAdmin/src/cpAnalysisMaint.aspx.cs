/*
 * Shows the progress of sensitive-content analysis submissions in a grid and lets an admin filter,
 * refresh and act on them. Page_Init creates the presenter controller before Page_Load wires the
 * button, master selection and master timer events. On first load the page must be opened with
 * cm=true; it configures the master's tree selection for lists and seeds a seven-day date range
 * and the ALL status into the filters dictionary kept in Properties. Filter_Click, the timer and
 * the grid commands all end in LoadGrid, which passes those filters and the master SelectionList
 * to PIICommon.GetScanProgress. ItemDataBound then turns each row's URL columns into links.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using cpPresenter.IView;
using Belvovan.Core.Logic.CommonProcessing;
using xcAdmin.Logic;
using System.Data;
using Telerik.Web.UI;
using System.Web;
using System.IO.Compression;
using System.Web.UI;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace xcAdmin
{
    /// <summary>
    /// Page class that serves as both the submission-analysis view and an xcIView for the admin
    /// framework, so the presenter can call back into it.
    /// </summary>
    public class cpAnalysisMaint : xcPage, ISubmitPIIAnalysisView, xcIView
    {
        protected UpdatePanel updUserPnl;
        protected cpPresenter.Presenter.cpSubmitPIIAnalysisController controller;
        protected RadAjaxManager RadAjaxManager1;
        protected xcLabel lblStatus;
        protected xcLabel lblStartDate;
        protected xcLabel lblEndDate;
        protected xcListBox lstStatus;
        protected xcDateTimePicker dtStartDate;
        protected xcDateTimePicker dtEndDate;
        protected xcButton btnFilter;
        protected xcLabel XcLabel2;
        protected xcLabel XcLabel1;
        protected xcLabel lblAutoRefreshTitle;
        protected xcCheckBox chkAutoRefresh;
        protected xcLabel lblRefreshRate;
        protected xcTextBox txtRefreshRate;
        protected xcLabel lblUnitInverval;
        protected xcLabel lblInAutoRefresh;
        protected xcGrid grdSubmissions;

        /// <summary>
        /// Validation messages gathered by ValidatePrompts on this page instance and shown by
        /// Filter_Click when validation fails.
        /// </summary>
        protected List<string> sMessages = new List<string>();

        /// <summary>
        /// Hides the base Master with a typed cast, so every use of Master or myMaster assumes the
        /// page runs under an xcAdminActions master.
        /// </summary>
        public new xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }

        protected xcAdminActions myMaster { get { return Master; } }

        /// <summary>
        /// Lazily creates the filter dictionary in Properties["ScreenFilters"] so that later reads
        /// in the same page state return the same object. The StartDate, EndDate and Status keys
        /// are filled by InitControls and Filter_Click and read by LoadGrid.
        /// </summary>
        protected Dictionary<string, object> filters
        {
            get
            {
                if (Properties["ScreenFilters"] == null) Properties["ScreenFilters"] = new Dictionary<string, object>();
                return (Dictionary<string, object>)Properties["ScreenFilters"];
            }
            set { Properties["ScreenFilters"] = value; }
        }

        /// <summary>
        /// The controller is built here from this view and the master's ctrlr, so it already exists
        /// when Page_Load calls InitView.
        /// </summary>
        protected void Page_Init()
        {
            controller = new cpPresenter.Presenter.cpSubmitPIIAnalysisController(this, myMaster.ctrlr);
        }

        /// <summary>
        /// Event subscriptions do not survive between requests, so the handlers are attached again
        /// on every load, postbacks included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this);
            controller.InitView(IsPostBack);
            this.btnFilter.Click += new EventHandler(Filter_Click);
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SelectionChanged);
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerGetJobs_Tick);
        }

        /// <summary>
        /// filter click buttion 
        /// </summary>
        protected void Filter_Click(object sender, EventArgs e)
        {
            // Every expired-session path shows the timeout error on the grid and stops before any
            // filter state is changed.
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString()=="True")
            {
                MenuCommon.ShowError(grdSubmissions, xcAdminResources.SessionTimedOut, updUserPnl);
                return;
            }

            bool bOk = ValidatePrompts();
            if (bOk)
            {
                // A new dictionary replaces the stored filters, so no key from an earlier filter
                // run carries over.
                filters = new Dictionary<string, object>();
                filters.Add("StartDate", dtStartDate.SelectedDate);
                filters.Add("EndDate", dtEndDate.SelectedDate);
                StringBuilder status = new StringBuilder();
                // The selected status values are joined with ';' and the trailing separator is
                // trimmed. Two selected items A and B give "A;B", one item gives just its value,
                // and no selection gives an empty string.
                foreach (RadListBoxItem item in this.lstStatus.SelectedItems)
                {
                    status.Append(item.Value + ";");
                }
                filters.Add("Status", status.ToString().TrimEnd(';'));
                
                // Reloads with rebind, which also takes the refresh interval from the text box.
                this.LoadGrid();                
            }
            else
                MenuCommon.DisplayMessages(sMessages.ToArray(), btnFilter, updUserPnl, btnFilter);
        }

        /// <summary>
        /// A date counts as entered when its ValidationDate string is non-empty. When both are
        /// entered, a start after the end adds StartEndMisMatch, and equal dates pass. When either
        /// is missing, one message is added for each missing date, so two empty pickers give two
        /// messages.
        /// </summary>
        protected bool ValidatePrompts()
        {
            bool pageValid = true;
            if (!string.IsNullOrEmpty(this.dtStartDate.ValidationDate) && !string.IsNullOrEmpty(this.dtEndDate.ValidationDate))
            {
                // This relies on a non-empty ValidationDate meaning that SelectedDate holds a
                // value.
                DateTime sDate = this.dtStartDate.SelectedDate.Value;
                DateTime eDate = this.dtEndDate.SelectedDate.Value;
                if (sDate > eDate)
                {
                    pageValid = false;
                    sMessages.Add(xcAdminResources.StartEndMisMatch);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.dtStartDate.ValidationDate))
                {
                    pageValid = false;
                    sMessages.Add(xcAdminResources.MustEnterStartDate);
                }
                if (string.IsNullOrEmpty(this.dtEndDate.ValidationDate))
                {
                    pageValid = false;
                    sMessages.Add(xcAdminResources.MustEnterEndDate);
                }
            }
            return pageValid;
        }
        

        #region ISubmitPIIAnalysisView Members

        /// <summary>
        /// Sets the default range again: the end is now and the start is seven days earlier.
        /// </summary>
        public void ResetControls()
        {
            dtEndDate.SelectedDate = DateTime.Now;
            dtStartDate.SelectedDate = DateTime.Now.AddDays(-7);
        }

        /// <summary>
        /// All setup runs on the first request only. On postbacks the controls keep their posted
        /// state.
        /// </summary>
        public void InitControls(bool isPostBack)
        {
            if (isPostBack == false)
            {
                {
                    bool accessFromCPUI = false;
                    // The check is case-insensitive, so "True" and "TRUE" also pass. A missing or
                    // different cm value throws on the first load.
                    if (Request.QueryString["cm"] != null && Request.QueryString["cm"].ToLower() == "true")
                    {
                        accessFromCPUI = true;
                    }

                    if (!accessFromCPUI)
                    {
                        throw new Exception("ControlPoint's Compliance features can only be accessed from with the ControlPoint application. Please open ControlPoint to utilize these features.");
                    }
                }

                // The master selection tree, its quick search and the tree builder all switch to
                // LIST mode with checkboxes, so the selection holds lists rather than sites or
                // items.
                myMaster.Selection.ChooseItems = true;
                myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = true;
                myMaster.Selection.TreeBuilder.ShowUniqueListItemsOnly = true;
                myMaster.TreeBuilderMaster.SetMode("LIST");

                myMaster.Selection.EnableCheckboxes = true;
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";

                // Scheduling, results, report output and the master's Run, Xml, Reset and Cancel
                // buttons are turned off, because this page has its own grid actions.
                myMaster.isSchedulingAvailable = false;
                myMaster.showResults = false;
                myMaster.Properties["ShowReport"] = "False";

                string formMaster = xcAdminResources.SensitiveContentSubmissionMaintenance;
                myMaster.SetTitle(formMaster);
                myMaster.HelpLink = Resources.Help.cpAnalysisMaint;

                myMaster.btnRun.Visible = false;
                myMaster.btnXml.Visible = false;
                myMaster.btnReset.Visible = false;
                myMaster.btnCancel.Visible = false;
                // The default refresh rate is 60 seconds. LoadGrid turns it into 60000 ms for the
                // master timer.
                txtRefreshRate.Text = Convert.ToString(60);
                dtEndDate.SelectedDate = DateTime.Now;
                dtStartDate.SelectedDate = DateTime.Now.AddDays(-7);


                // The status choices are ALL, then the individual statuses, with two prefixed
                // variants of StatusAnalysisComplete. The text and the value of each list item are
                // the same string.
                List<string> items = new List<string>();
                items.Add(xcAdminResources.ALL);
                items.Add(xcAdminResources.StatusCrawling);
                items.Add(xcAdminResources.StatusScanning);
                items.Add(xcAdminResources.StatusAnalysisComplete);
                items.Add(string.Format("* {0}", xcAdminResources.StatusAnalysisComplete));
                items.Add(string.Format("Ɨ {0}", xcAdminResources.StatusAnalysisComplete));
                items.Add(xcAdminResources.StatusActionsTaken);
                items.Add(xcAdminResources.StatusNoFilesSubmitted);
                items.Add(xcAdminResources.StatusIncomplete);
                this.lstStatus.Items.Clear();
                foreach (string item in items)
                {
                    this.lstStatus.Items.Add(new RadListBoxItem(item, item));
                }

                // ALL is preselected, and the seeded Status filter is ALL to match, so the first
                // grid load agrees with what the list box shows.
                this.lstStatus.Items[0].Selected = true;
                filters = new Dictionary<string, object>();
                filters.Add("StartDate", dtStartDate.SelectedDate);
                filters.Add("EndDate", dtEndDate.SelectedDate);
                filters.Add("Status", xcAdminResources.ALL);
            }
        }

        public void SetControls(galsaRio.Logic.PIIAnalysisData data)
        {
            if (IsPostBack == false)
                return;
        }

        #endregion

        /// <summary>
        /// A change in the master selection resets the controller formats and reloads the grid.
        /// resetGrid then clears DataSource and updates the panel.
        /// </summary>
        protected void SelectionChanged(object sender, EventArgs e)
        {
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(grdSubmissions, xcAdminResources.SessionTimedOut, updUserPnl);
                return;
            }
            controller.resetFormats();
            LoadGrid();
            resetGrid();
        }

        /// <summary>
        /// After the master selection loads, it is trimmed to a single list before the grid is
        /// cleared.
        /// </summary>
        private void Selection_AfterLoad(object sender, EventArgs e)
        {
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(grdSubmissions, xcAdminResources.SessionTimedOut, updUserPnl);
                return;
            }            
            UpdateSelection();
            resetGrid();
        }

        /// <summary>
        /// Only the first selected entry is kept. The master selection control is refreshed with
        /// the shortened list, and the client is sent SetStatusEx with the Irrelevant message.
        /// </summary>
        protected void UpdateSelection()
        {
            // Remove count if more than 1.
            if (myMaster.SelectionList.Count > 1)
            {
                //Not keeping duplicates during the first load, so lets remove all items except the first.
                myMaster.SelectionList.RemoveRange(1, myMaster.SelectionList.Count - 1);
                // The selection control is refreshed straight away, so the trimmed list is what
                // the user sees.
                myMaster.Selection.Refresh(myMaster.SelectionList);

                string script = string.Format("SetStatusEx('{0}');", xcAdminResources.Irrelevant);
                // On postbacks the script goes in as a client script block, and on the first
                // request as a startup script. Both use the key "SetStatus", so it is registered
                // once per request.
                if (Page.IsPostBack)
                    ScriptManager.RegisterClientScriptBlock(Page, typeof(Control), "SetStatus", script, true);
                else
                    ScriptManager.RegisterStartupScript(Page, typeof(Page), "SetStatus", script, true);
            }
        }

        /// <summary>
        /// An AJAX request from the RadAjaxManager only clears the grid and refreshes the panel.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            resetGrid();
        }

        /// <summary>
        /// Clearing DataSource and calling Update on the update panel sends the panel back in the
        /// partial response.
        /// </summary>
        private void resetGrid()
        {
            grdSubmissions.DataSource = null;
            this.updUserPnl.Update();
        }
        

        protected int ConvertSecondsToMilliseconds(string refreshInterval)
        {
            return Convert.ToInt32(TimeSpan.FromSeconds(Convert.ToDouble(refreshInterval)).TotalMilliseconds);
        }
        
        /// <summary>
        /// With rebind false, as from NeedDataSource, only DataSource is assigned and the grid does
        /// its own binding. With rebind true the timer interval is updated and DataBind is called
        /// explicitly.
        /// </summary>
        private void LoadGrid(bool rebind=true)
        {
            if (rebind)
            {
                double seconds;
                // The interval changes only when the text parses and seconds*1000 fits in an int.
                // Otherwise the timer keeps its previous interval. For example, "abc" or "3000000"
                // leaves it unchanged.
                if (double.TryParse(this.txtRefreshRate.Text, out seconds) && seconds * 1000 >= int.MinValue && seconds * 1000 <= int.MaxValue)
                    this.myMaster.TimerMaster.Interval = this.ConvertSecondsToMilliseconds(this.txtRefreshRate.Text);
            }

            // The progress query runs inside RunWithElevatedPrivileges, using the current filters
            // and the master SelectionList.
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    grdSubmissions.DataSource = Belvovan.Core.Logic.CommonProcessing.PIICommon.GetScanProgress(this.filters, this.myMaster.SelectionList);

                    if (rebind)
                    {
                        grdSubmissions.DataBind();
                    }
                });
        }

        /// <summary>
        /// The grid is given data only when something is selected. With an empty SelectionList it
        /// gets no DataSource from this handler.
        /// </summary>
        protected void grdSubmissions_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            if (this.myMaster.SelectionList.Count > 0)
            {
                LoadGrid(false);
            }
        }

        /// <summary>
        /// Sorting only refreshes the update panel. The rebinding comes from the grid asking for
        /// data again.
        /// </summary>
        protected void grdSubmissions_SortCommand(object source, GridSortCommandEventArgs e)
        {
            updUserPnl.Update();
        }

        /// <summary>
        /// For each data row the three link cells default to NOTAVAIL. Reviewed rows (reviewed &gt;
        /// 0) get a task-audit link, plus a detailed-report link when DetailedReportUrl is not
        /// NOTAVAIL. Uploaded rows (uploaded &gt; 0) with a usable NavigationUrl get a view-report
        /// link.
        /// </summary>
        protected void grdSubmissions_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                var dataItem = (GridDataItem)e.Item;
                var row = (System.Data.DataRowView)dataItem.DataItem;

                // The submission id read into siteId becomes the TaskID of the task-audit report
                // URL.
                string siteId = row["cpPiiSubmissionId"].ToString();

                string navUrl = row["NavigationUrl"].ToString();
                string reportUrl = row["DetailedReportUrl"].ToString();
                string upload = row["uploaded"].ToString();
                string review = row["reviewed"].ToString();
                ((GridEditableItem)dataItem)["DetailReport"].Text = xcAdminResources.NOTAVAIL;
                ((GridEditableItem)dataItem)["ViewReport"].Text = xcAdminResources.NOTAVAIL;
                ((GridEditableItem)dataItem)["TaskAudit"].Text = xcAdminResources.NOTAVAIL;

                // reviewed and uploaded are read as text and converted with Convert.ToInt32, so
                // these columns need integer values.
                if (Convert.ToInt32(review) > 0)
                {
                    if (reportUrl != xcAdminResources.NOTAVAIL)
                    {
                        HyperLink DetailReport = new HyperLink();
                        DetailReport.Text = xcAdminResources.View;
                        DetailReport.Target = "_blank";
                        reportUrl = reportUrl + "&cm=true";
                        // Server.HtmlEncode turns every '&' into "&amp;", so it is put back to '&'
                        // to keep the query string intact, and quote, space and '#' are
                        // percent-encoded so they cannot end the href or start a fragment. The URL
                        // must already carry "&cm=true" before this runs.
                        DetailReport.NavigateUrl = Server.HtmlEncode(reportUrl).Replace("&amp;", "&").Replace("'", "%27").Replace(" ", "%20").Replace("#", "%23");
                        DetailReport.ToolTip = xcAdminResources.BrowseToDetailedSecurityClassificationAnalysis;
                        DetailReport.Font.Underline = true;
                        ((GridEditableItem)dataItem)["DetailReport"].Controls.Add(DetailReport);
                    }
                    // The task-audit URL is passed through CoreCommon.ReplaceURLConfig. The result
                    // is then prefixed with the home farm URL and the FSLayoutsBelvovan path to
                    // make it absolute.
                    string taskAuditURL = "xcTelerikReportVwr.aspx";
                    string tempUrl = string.Format("{0}?REPORT=xcrTaskAuditReport&SessionId={1}&ExpandDetails=true&TaskID={2}&HeaderColor=@@HeaderColor@@&HeaderFontColor=@@HeaderFontColor@@&GroupColor=@@GroupColor@@", taskAuditURL, this.SessionId, siteId);
                    tempUrl = CoreCommon.ReplaceURLConfig(tempUrl);

                    HyperLink TaskAudit = new HyperLink();
                    TaskAudit.Text = xcAdminResources.View;
                    TaskAudit.Target = "_blank";
                    TaskAudit.NavigateUrl = CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan() + tempUrl;
                    TaskAudit.ToolTip = xcAdminResources.BrowseToAnalysisTaskAudit;
                    TaskAudit.Font.Underline = true;
                    ((GridEditableItem)dataItem)["TaskAudit"].Controls.Add(TaskAudit);
                }

                // Both conditions must hold: an upload count above zero and a navigation URL other
                // than NOTAVAIL.
                if (Convert.ToInt32(upload) > 0 && navUrl != xcAdminResources.NOTAVAIL)
                {
                    HyperLink ViewReport = new HyperLink();
                    ViewReport.Text = xcAdminResources.View;
                    ViewReport.Target = "_blank";

                    // The selection list is packed into the navigation URL by
                    // MenuCommon.PassObjectInURL before cm=true is appended. The same encoding as
                    // for the detailed-report link follows.
                    navUrl = MenuCommon.PassObjectInURL(this.myMaster.SelectionList, navUrl) + "&cm=true";

                    ViewReport.NavigateUrl = Server.HtmlEncode(navUrl).Replace("&amp;", "&").Replace("'", "%27").Replace(" ", "%20").Replace("#", "%23");
                    ViewReport.ToolTip = xcAdminResources.BrowseToComplianceSummaryReport;
                    ViewReport.Font.Underline = true;

                    ((GridEditableItem)dataItem)["ViewReport"].Controls.Add(ViewReport);
                    
                }
            }

            // The grid's command-item row shows btnRunNow only when
            // SNames.IsTrue("LABMODESCHEDMONITOR") is true.
            if (e.Item is GridCommandItem)
            {
                ((RadButton)((GridCommandItem)e.Item).FindControl("btnRunNow")).Visible = SNames.IsTrue("LABMODESCHEDMONITOR");
            }
        }

        /// <summary>
        /// Handles the grid commands. AlertMsgs is cleared first, so only messages from this
        /// command are shown. RunNow calls xcSchedule.ReviewSchedule and reloads. The other three
        /// commands do nothing unless grid rows are selected.
        /// </summary>
        protected void grdSubmissions_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(grdSubmissions, xcAdminResources.SessionTimedOut, updUserPnl);
                return;
            }
            AlertMsgs = new List<string>();
            string action = e.CommandName;
            switch (action)
            {
                case "RunNow":
                    {
                        xcSchedule.ReviewSchedule();
                        this.LoadGrid();
                        break;
                    }
                case "ReSubmitJob":
                case "GetResults":
                case "ArchiveJob":
                    {
                        if (grdSubmissions.SelectedItems.Count > 0)
                        {
                            // The selected rows are projected from their cell texts. An empty
                            // UserId cell renders as "&nbsp;", which is mapped back to an empty
                            // string.
                            var selection = from row in grdSubmissions.SelectedItems.Cast<GridDataItem>()
                                            select new
                                            {
                                                sid = row["cpPiiSubmissionId"].Text,
                                                userId = row["UserId"].Text == "&nbsp;" ? string.Empty : row["UserId"].Text,
                                                scanName = row["submissionName"].Text,
                                                status = row["JobComplete"].Text,
                                                submissionDate = row["INSERTED"].Text
                                            };

                            // Each builder starts with its resource header. The name of every
                            // skipped job is appended on its own line after it.
                            StringBuilder notArchivedMsg = new StringBuilder(xcAdminResources.ScanningCrawlingJobsNotDeletedMsg);
                            StringBuilder notResubmitedMsg = new StringBuilder(xcAdminResources.CrawlingJobsNotResubmitedMsg);
                            bool showMsgOnDelete = false, showMsgOnResubmit = false;
                            foreach (var item in selection)
                            {
                                if (e.CommandName == "ArchiveJob")
                                {
                                    // Archiving deletes the analysis unless the job is still
                                    // Crawling or Scanning. Those jobs are only listed in the
                                    // message.
                                    if (!item.status.Equals(xcAdminResources.StatusCrawling) && !item.status.Equals(xcAdminResources.StatusScanning))
                                        PIICommon.DeleteComplianceAnalysis(item.sid);
                                    else
                                    {
                                        notArchivedMsg.Append("\n" + item.scanName);
                                        showMsgOnDelete = true;
                                    }
                                }
                                if (e.CommandName == "ReSubmitJob")
                                {
                                    // Resubmission skips only Crawling jobs. Scanning jobs are
                                    // resubmitted.
                                    if (!item.status.Equals(xcAdminResources.StatusCrawling))
                                        PIICommon.ReSubmitAnalysisJob(item.sid);
                                    else
                                    {
                                        notResubmitedMsg.Append("\n" + item.scanName);
                                        showMsgOnResubmit = true;
                                    }
                                       
                                }
                                if (e.CommandName == "GetResults")
                                {
                                    // Call to JavaScript OpenPageEx(url) to open report  window
                                    string url = string.Format("{0}?REPORT=xcrCASubmissionResults&SessionId={1}&SubmissionId={2}&SubmissionName={3}&SubmissionDate={4}&HeaderColor=@@HeaderColor@@&HeaderFontColor=@@HeaderFontColor@@&GroupColor=@@GroupColor@@", "xcTelerikReportVwr.aspx", this.SessionId, item.sid, item.scanName, item.submissionDate);
                                    url = CoreCommon.ReplaceURLConfig(url);
                                    url = CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan() + url;
                                    // The script key "alertScript" is fixed, so ScriptManager
                                    // keeps only the first registration in a request, even when
                                    // several rows are selected.
                                    ScriptManager.RegisterStartupScript(this.btnFilter, typeof(xcButton), "alertScript", string.Format("OpenPageEx('{0}');", HttpUtility.JavaScriptStringEncode(url)), true);
                                }
                            }
                            // A single command sets at most one of the two flags, so at most one
                            // summary message is added.
                            if (showMsgOnDelete)
                                AlertMsgs.Add(notArchivedMsg.ToString());
                            else if (showMsgOnResubmit)
                                AlertMsgs.Add(notResubmitedMsg.ToString());
                            

                            // The grid is reloaded after the batch, so it shows deletions and
                            // resubmissions.
                            this.LoadGrid();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Each master-timer tick reloads with rebind. An edited refresh rate therefore takes
        /// effect on the next tick.
        /// </summary>
        protected void TimerGetJobs_Tick(object sender, EventArgs e)
        {
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(grdSubmissions, xcAdminResources.SessionTimedOut, updUserPnl);
                return;
            }
            this.LoadGrid();
        }

        protected void chkAutoRefresh_Changed(object sender, EventArgs e)
        {
            // The negated checkbox state is passed in, so the date and status filters are disabled
            // while auto-refresh is on and enabled when it is off.
            this.ResetFieldsToOriginalState(!this.chkAutoRefresh.Checked);
        }
        /// <summary>
        /// flag controls only whether the filter controls are enabled. The label and the timer
        /// follow the checkbox itself.
        /// </summary>
        private void ResetFieldsToOriginalState(bool flag)
        {
            //show the appropriate message beside the checkbox
            if (this.chkAutoRefresh.Checked)
                this.lblInAutoRefresh.Text = xcAdminResources.AutoRefreshModeIsOn;
            else
                this.lblInAutoRefresh.Text = xcAdminResources.AutoRefreshModeIsOff;

            this.dtStartDate.Enabled = flag;
            this.dtEndDate.Enabled = flag;
            this.lstStatus.Enabled = flag;

            // Enable/Disable grid refresh
            this.myMaster.TimerMaster.Enabled = this.chkAutoRefresh.Checked;
            // The reload also applies the current refresh-rate text to the timer interval.
            this.LoadGrid();
        }

        /// <summary>
        /// Under elevated privileges, fetches one submission's results. On success it lists the job
        /// id, the file counters and each file result. Otherwise it adds the error message. Either
        /// way it shows the alert on the grid.
        /// </summary>
        protected void GetResultsFromSCM(string SubmissionId, string UserId)
        {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                SCMJobResultInfo result = PIICommon.GetSubmissionResults(SubmissionId, UserId);
                if (string.IsNullOrEmpty(result.ErrorMessage))
                {
                    this.AlertMsgs.Add(string.Format("JobId: {0}", result.JobID.ToString()));
                    this.AlertMsgs.Add(string.Format("FilesUploaded: {0}", result.FilesUploaded.ToString()));
                    this.AlertMsgs.Add(string.Format("FilesProcessed: {0}", result.FilesProcessed.ToString()));
                    this.AlertMsgs.Add(string.Format("FilesQueued: {0}", result.FilesQueued.ToString()));

                    foreach (JobFileResultInfo item in result.FileResults)
                    {
                        this.AlertMsgs.Add(string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", item.FileId, item.FileName, item.SeverityLevel, item.WeightNumber.ToString(), item.Status));
                    }

                    //Check duplicate files
                    List<string> duplicateIds = (from x in result.FileResults
                                                 group x by x.FileId into g
                                                 where g.Count() > 1
                                                 select g.Key).ToList();

                    if (duplicateIds.Count > 0)
                    {
                        foreach (string id in duplicateIds)
                        {
                            List<JobFileResultInfo> items = (from x in result.FileResults
                                                             where x.FileId == id
                                                             select x).ToList();

                            this.AlertMsgs.Add(string.Format("FileId: {0}, Files: {1}", id, items.Count));
                            foreach (JobFileResultInfo item in items)
                            {
                                this.AlertMsgs.Add(string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", item.FileId, item.FileName, item.SeverityLevel, item.WeightNumber.ToString(), item.Status));
                            }
                        }
                    }
                }
                else
                {
                    this.AlertMsgs.Add(result.ErrorMessage);
                }

                // The alert is shown for both the success and the error path, after all messages
                // have been added.
                this.SetAlertProperties(grdSubmissions, "", null, AlertType.Information, null, 850, 180);
            });
        }
    }
}
