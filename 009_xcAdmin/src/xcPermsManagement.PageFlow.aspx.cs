/*
 * Runs a multi-step permissions task page: it switches wizard tabs, handles client ajax callbacks,
 * starts report or action jobs and shows their results when they finish. Ajax callbacks arrive as
 * one string that is split into a command and positional arguments, then sent to selection saving,
 * link-grid refreshes, unlinking or people-picker updates. btnRun_Click creates scheduleData and
 * rptObj, validates and fills the job contract, hides the run buttons and starts the master timer.
 * Page_PreInit wires TaskFinished to the master's TaskCompleted event. TaskFinished then restores
 * the buttons and loads either the report viewer or the task audit report through ShowTabPage and
 * ToggleReport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using cpPresenter.IView;
using cpPresenter.Presenter;
using cpPresenter.Services;
using System.Web; using galsaRio.Logic;
using Belvovan.AdminUtils;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Bridge;
using quaveRex.Logic.CommonProcessing;
using System.Web.UI;
using System.Diagnostics;

namespace xcAdmin
{
    public partial class xcPermsManagement : Belvovan.Lib.xcPage, cpPresenter.IView.IPermsMgrView, Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// The argument is a command name followed by parameters. People-picker callbacks use a
        /// multi-character delimiter because their third part is XML, and splitting it on commas
        /// would cut it wherever the XML holds a comma.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e)
        {
            // A null argument does nothing.
            if (e.Argument != null)
            {


                string[] sArgs = null;

                // Contains matches anywhere in the string, e.g.
                // "PeoplePickerCallBack@@DELIMITOR@@editorId@@DELIMITOR@@<xml>" yields three
                // parts.
                if (e.Argument.Contains("PeoplePickerCallBack"))
                {
                    sArgs = e.Argument.Split(new string[] { "@@DELIMITOR@@" }, StringSplitOptions.None);
                }
                else
                {
                    // E.g. "ConfirmUnlinkMasterGroup,OK,true,false" gives sArgs[0..3]. Each case
                    // reads fixed positions, so the client must send at least as many parts as
                    // that case reads.
                    sArgs = e.Argument.Split(new char[] { ',' });
                }

                // Commands matching no case fall through the switch with no effect.
                string cmd = sArgs[0].Trim();

                switch (cmd)
                {
                    case "ConfirmSaveSelection":
                        // Only the exact trimmed text "true" saves. The save uses the Reusable*
                        // properties, so they must already hold the selection when the confirm
                        // round trip starts.
                        if (sArgs[1].Trim() == "true")
                        {
                            ctrlr.SaveSelectionToSPList(ReusableSelectionName, ReusableSelectionList, ReusableSelectionDescr, ReusableSecurityTrim, ctrlr.UserName, ReusableSelectionKey);

                            // ReusableSelectionScreen records which button began the save, and
                            // that decides which panels are reset afterwards.
                            if (ReusableSelectionScreen == "btnSaveSelection")
                            {
                                pnlReusableSelection.Visible = true;
                                pnlDupSiteSecurity.Visible = false;
                                phSaveSelectionHeader.Visible = false;

                                txtSelectionName.Text = "";
                                txtSelectionDescrp.Text = "";
                                rbPublicSelection.Checked = true;
                                rbPrivateSelection.Checked = false;

                                phSaveSelection.Visible = false;

                                // The grid is rebound so the selection just saved appears in the
                                // list.
                                grdSavedSelections.DataSource = ctrlr.GetSavedSelectionList();
                                grdSavedSelections.Rebind();

                                updHowTo.Update();
                            }

                            if (ReusableSelectionScreen == "btnSaveSelection2")
                            {
                                rbSelectScope3.Checked = false;
                                pnlSaveCurrentSelection.Visible = false;
                                updSelectScope.Update();
                            }
                        }
                        break;

                    case "Scheduled":
                        // Index 1 of the current task text is the value placed into the
                        // scheduled-message format.
                        List<string> arrText = GetCurrentTaskText(false);
                        string strScheduledText = string.Format(xcAdminResources.TaskHasBeenScheduled, arrText[1]);
                        ShowMessage("", strScheduledText, xcPageProto.AlertType.Success, 0, 0);
                        updNavButtons.Update();
                        break;

                    case "RefreshMaster":
                        if (sArgs[1].Trim() == "Refresh")
                        {
                            // The model id is read first because every following call uses
                            // SelectedModelGroupMgmtId.
                            SelectedModelGroupMgmtId = GetSelectedModelId();
                            GetAllMasterGroups();
                            ReloadLinkMasterGrid();
                            // Link buttons are enabled only while at least one master row is
                            // selected.
                            SetLinkGroupButtons(GetSelectedMasterRowCount() > 0);
                            DisplayMasterHeaderForMembers(SelectedModelGroupMgmtId);
                            xcGridMembers.DataSource = GetLinkedGroupMembers(SelectedModelGroupMgmtId, null, ctrlr.UserId.ToString(), ctrlr.UserName);
                            xcGridMembers.Rebind();
                        }
                        break;

                    case "RefreshMember":
                        // Unlike RefreshMaster, this keeps the stored model id and only reloads
                        // the members grid.
                        if (sArgs[1].Trim() == "Refresh")
                        {
                            DisplayMasterHeaderForMembers(SelectedModelGroupMgmtId);
                            xcGridMembers.DataSource = GetLinkedGroupMembers(SelectedModelGroupMgmtId, null, ctrlr.UserId.ToString(), ctrlr.UserName);
                            xcGridMembers.Rebind();
                            updmembers.Update();
                            SetLinkmemberButtons(GetSelectedDependentRowCount() > 0);
                        }
                        break;

                    case "ConfirmUnlinkMembers":
                        // Any second part other than "Cancel" confirms. bool.Parse accepts "true"
                        // or "false" in any case and throws FormatException on anything else.
                        if (sArgs[1].Trim() != "Cancel")
                        {
                            bool bDissolveMember = bool.Parse(sArgs[2]);
                            Disconnect(bDissolveMember);
                        }
                        break;

                    case "ConfirmUnlinkMasterGroup":
                        // Same confirmation rule as above, with the clear-scope flag read from the
                        // fourth part.
                        if (sArgs[1].Trim() != "Cancel")
                        {
                            bool bDissolveMaster = bool.Parse(sArgs[2]);
                            bool bClearScope = bool.Parse(sArgs[3]);
                            DissolveAssociation(bDissolveMaster, bClearScope);
                        }
                        break;

                    case "PeoplePickerCallBack":
                        // The raw callback parts are traced before parsing so a failing payload
                        // can be seen in the log.
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Param_1: " + sArgs[1], CoreCommon.NavigationSwitch);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Param_2: " + sArgs[2], CoreCommon.NavigationSwitch);

                        System.Xml.Linq.XDocument xDoc;
                        // DTDs are ignored and no resolver is set, so the reader does not load
                        // outside resources named in the posted XML.
                        System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
                        using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(sArgs[2]), xmlSettings))
                        {
                            xDoc = System.Xml.Linq.XDocument.Load(xmlReader);
                        }
                        // The callback names its picker by client id plus "_pplEditor"; both ids
                        // are built here to see which picker sent it.
                        string sPplEditor = ctrlPeopleEditor.ClientID + "_pplEditor";
                        string sPplEditorFrm = ctrlPeopleEditor2.ClientID + "_pplEditor";

                        // Every Entity element must carry DisplayText and Key attributes; reading
                        // Value on a missing one throws NullReferenceException. The query is lazy
                        // and runs once at ToArray.
                        var nodeaccountnames = from Entity
                                               in xDoc.Descendants("Entity")
                                               select new
                                               {
                                                   AccountName = Entity.Attribute("DisplayText").Value,
                                                   Keyname = Entity.Attribute("Key").Value
                                               };

                        var nodeobjfound = nodeaccountnames.ToArray();
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Entities: " + nodeobjfound.Length, CoreCommon.NavigationSwitch);

                        // If sArgs[1] matches neither picker, no editor is updated.
                        if (sArgs[1].Trim() == sPplEditor)
                        {
                            if (nodeobjfound != null && nodeobjfound.Count() > 0)
                            {
                                List<string> lstlogin = new List<string>();

                                foreach (var item in nodeobjfound)
                                {
                                    lstlogin.Add(item.AccountName);
                                }

                                // The DisplayText values, not the keys, are passed to the editor
                                // as the user list.
                                if (lstlogin.Count > 0)
                                    objEditor.UpdateUsers(lstlogin);
                            }

                            updPPL1.Update();
                        }

                        // This is a separate check rather than an else, so each picker id is
                        // tested on its own.
                        if (sArgs[1].Trim() == sPplEditorFrm)
                        {
                            if (nodeobjfound != null && nodeobjfound.Count() > 0)
                            {
                                List<string> lstlogin = new List<string>();

                                foreach (var item in nodeobjfound)
                                {
                                    lstlogin.Add(item.AccountName);
                                }

                                if (lstlogin.Count > 0)
                                    objEditorFrom.UpdateUsers(lstlogin);
                            }

                            updPPL2.Update();
                        }
                
                        break;
                }
            }
        }

        /// <summary>
        /// E.g. isTop true registers setTimeout("javascript:scroll(0,0);",500); false scrolls to
        /// document.body.clientHeight. The fixed key means one such script per response, and the
        /// btnRunNow1 anchor ties it to the partial update.
        /// </summary>
        protected void ScrollToTopBottom(bool isTop)
        {
            string javaScript = "setTimeout(\"javascript:scroll(" + (isTop ? "0,0);\",500);" : "0,document.body.clientHeight);\",500);");
            ScriptManager.RegisterClientScriptBlock(this.btnRunNow1, typeof(Belvovan.Lib.xcButton), "ScrollToTopBottom", javaScript, true);

            updNavButtons.Update();
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Fresh contract and report objects are created on every run. TaskFinished and
            // ShowReport read them later.
            scheduleData = new xcJobDataContract();
            rptObj = new xcAdmin.Logic.xcReportData();

            // If validation fails nothing scrolls and no job starts.
            if (!PopulateJobDataContract()) return;
            
            ScrollToTopBottom(false);

            // Job types other than "Report" and "Action" start nothing.
            switch (scheduleData.sJobType)
            {
                case "Report":
                    ExecuteReport(scheduleData);
                    break;
                case "Action":
                    ExecuteAction(scheduleData);
                    break;
            }

        }

        private void SetPageView(string pv)
        {
            // Instructions are set before the switch, so an unknown view name still changes the
            // labels but leaves the active view as it was.
            SetPageInstructions(pv);
            switch (pv)
            {
                case "DefaultView":
                    contentMultiPage.SetActiveView(DefaultView);
                    break;
                case "SelectScope":
                    contentMultiPage.SetActiveView(SelectScope);
                    break;
                case "SelectUsers":
                    contentMultiPage.SetActiveView(SelectUsers);
                    break;
                case "Options":
                    contentMultiPage.SetActiveView(Options);
                    break;
                case "ReportParams":
                    contentMultiPage.SetActiveView(ReportParams);
                    break;
                case "Associations":
                    contentMultiPage.SetActiveView(Associations);
                    break;
                case "AssociationMembers":
                    contentMultiPage.SetActiveView(AssociationMembers);
                    break;
                case "SelectGroups":
                    contentMultiPage.SetActiveView(SelectGroups);
                    break;
                case "Summary":
                    contentMultiPage.SetActiveView(Summary);
                    break;
                case "Results":
                    contentMultiPage.SetActiveView(Results);
                    break;
            }
        }

        private void DisableTabPage(string tabValue)
        {
            // A tab value that is not found is ignored.
            Telerik.Web.UI.RadMenuItem tab = rmTabs.Items.FindItemByValue(tabValue);

            if (tab != null)
            {
                tab.Enabled = false;
            }
        }

        private void ShowMessage(string title, string message, Belvovan.Lib.xcPageProto.AlertType alertType = xcPageProto.AlertType.Success, int oWidth = 0, int oHeight = 0)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // An empty title gives only the fixed header; any other title is appended after a
            // colon.
            string header = (title != "") ? "ControlPoint: " + title : "ControlPoint";

            if (Page.IsPostBack)
                sb.Append("<script language='javascript'>");

            sb.Append("var imageId = ' icon");
            // The alert type's numeric value forms the icon class suffix applied to the popup
            // element.
            sb.Append((int)alertType);
            sb.Append("';");
            sb.Append("var oWnd = radalert('");
            sb.Append(message);
            sb.Append("'," + oWidth + "," + oHeight + ",'");
            sb.Append(header);
            sb.Append("');");
            sb.Append("var popupElement = oWnd.get_popupElement();");
            sb.Append("popupElement.className = popupElement.className + imageId;");
            sb.Append("</script>");

            string scriptString = sb.ToString();
            // The fixed key "alertCustom" allows one such alert per response. addScriptTags is
            // false because the string builds its own script tags.
            ScriptManager.RegisterClientScriptBlock(Page, typeof(System.Web.UI.Page), "alertCustom", scriptString, false);
        }

        private void SetPageInstructions(string tab)
        {
            // Index 1 of the current task is the task identifier the inner switches test. Tabs
            // that set no bottom text, such as ReportParams and Summary, keep "Next, select Run
            // Now >".
            List<string> coretaskarr = GetCurrentTask();
            string lbltopText = "";
            string lblbottomText = "Next, select Run Now >";

            switch (tab)
            {
                case "DefaultView":
                    lbltopText = "";
                    lblbottomText = "";
                    break;
                case "SelectScope":
                    lbltopText = "Select scope to act on";

                    lblbottomText = "Next, define user(s) to act on >";
                    // E.g. DupSiteSecurity gives "Next, define option(s) to act on >". Among the
                    // report tasks only RptOrphanedDomainUsers changes the users prompt.
                    switch (coretaskarr[1])
                    {
                        case "RptOrphanedDomainUsers":
                        case "RptCompUserAnal":
                        case "RptSPGroupAnal":
                        case "RptPermChanges":
                        case "RptSitePerms":
                        case "RptListPerms":
                            if (coretaskarr[1] == "RptOrphanedDomainUsers")
                                lblbottomText = "Next, define parameter(s) to act on >";
                            break;
                        case "DupSiteSecurity":
                            lblbottomText = "Next, define option(s) to act on >";
                            break;
                        case "AddUsersToSPGroup":
                        case "DupPermsFromUser":
                        case "DirectUserPerms":
                        case "DelUserPerms":
                        case "DelSPGroupPerms":
                        case "DelSPGroup":
                            // Only the two group-deletion tasks point to the groups step; the
                            // other user tasks keep the users prompt.
                            if (coretaskarr[1] == "DelSPGroupPerms" || coretaskarr[1] == "DelSPGroup")
                                lblbottomText = "Next, define group(s) to act on >";
                            break;
                    }
                    break;

                case "SelectUsers":
                    lbltopText = "Select user(s) to act on";
                    lblbottomText = "Next, define parameter(s) to act on >";
                    switch (coretaskarr[1])
                    {
                        case "AddUsersToSPGroup":
                        case "DupPermsFromUser":
                        case "DirectUserPerms":
                        case "DelUserPerms":
                            lblbottomText = "Next, define option(s) to act on >";
                            break;
                    }
                    break;

                case "Options":
                    // The selection-maintenance task clears both labels on the Options tab.
                    if (coretaskarr[1] == "rbMaintainSelections")
                    {
                        lbltopText = "";
                        lblbottomText = "";
                    }
                    else
                        lbltopText = "Select option(s) to act on";
                    break;
                
                case "ReportParams":
                    lbltopText = "Select parameter(s) to act on";
                    break;

                case "Associations":
                case "AssociationMembers":
                    lbltopText = "";
                    lblbottomText = "";
                    break;

                case "SelectGroups":
                    lbltopText = "Select group(s) to act on";

                    // Only DelSPGroupPerms changes the bottom text here; other tasks keep the Run
                    // Now prompt.
                    switch (coretaskarr[1])
                    {
                        case "DelSPGroupPerms":
                            lblbottomText = "Next, define option(s) to act on >";
                            break;
                    }
                    break;

                case "Results":
                    lblbottomText = "";
                    break;
            }

            lblTabInstructions.Text = lbltopText;
            lblNextInstructions.Text = lblbottomText;
        }

        /// <summary>
        /// The order matters: the view and its labels are set first, then the tab is shown, enabled
        /// and selected, and only then are the view's controls set up.
        /// </summary>
        private void ShowTabPage(string tabValue)
        {
            SetPageView(tabValue);
            Telerik.Web.UI.RadMenuItem tab = rmTabs.Items.FindItemByValue(tabValue);

            if (tab != null)
            {
                tab.Visible = true;
                tab.Enabled = true;
                tab.Selected = true;
            }

            this.setupControlsforPageView(tabValue);

            // Opening the parameters tab collapses the advanced settings panel on the client.
            if (tabValue == "ReportParams")
            {
                string newscript = "MyTogglePanel('DivAdvancedContent',false);";
                ScriptManager.RegisterClientScriptBlock(lblAdvancedSettings1, lblAdvancedSettings1.GetType(), "HideAdvancedContent", newscript, true);
            }
            updTabStrip.Update();
        }

        protected void showActionResults()
        {
            string asSPAccessC = "xcTelerikReportVwr.aspx";
            // The report URL carries the audit report name, session id and task id, with the @@…@@
            // color placeholders left in the string. ReplaceURLConfig is applied after them.
            string rUrl = string.Format("{0}?REPORT={1}&SessionId={2}&ExpandDetails=true&TaskID={3}&HeaderColor=@@HeaderColor@@&HeaderFontColor=@@HeaderFontColor@@&GroupColor=@@GroupColor@@", asSPAccessC, "xcrTaskAuditReport", Master.SessionId, Master.TaskID);

            // The dashboard flag is passed on only when the query value equals "true" in any case.
            if (galsaRio.Logic.CoreCommon.xc2string(Page.Request.QueryString["DASHBOARD"]).ToLower() == "true")
            {
                rUrl = rUrl + "&DASHBOARD=true";
            }

            rUrl = galsaRio.Logic.CoreCommon.ReplaceURLConfig(rUrl);

            this.ShowTabPage("Results");
            ToggleReport(rUrl, true);
        }

        protected void ToggleReport(string sUrl, bool show)
        {
            hfReportUrl.Value = sUrl;
            // HtmlEncode is undone for &, < and >, and single quotes get a backslash so the URL
            // fits inside the quoted JavaScript string, e.g. "a&b" becomes "a&amp;b" and then
            // "a&b" again.
            string js = "this.loadURL('" + Server.HtmlEncode(sUrl).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("'", "\\'") + "');";

            ScriptManager.RegisterClientScriptBlock(this.btnRunNow1, typeof(Belvovan.Lib.xcButton), "ToggleResults", js, true);
            updResultsFrame.Update();
        }

        protected void ExecuteAction(galsaRio.Logic.xcJobDataContract job)
        {
            // An empty job type does nothing.
            if (!String.IsNullOrEmpty(job.sJobType))
            {
                Master.TimerMaster.Enabled = true;
                Master.ctrlr.dtStarted = DateTime.Now;
                btnCancel1.Visible = true;
                btnSchedule1.Visible = false;
                btnReset1.Visible = false;
                btnRunNow1.Visible = false;
                bool showError;
                // When RunGeneric returns false, the error is shown only if showError is set,
                // which picks the multi-farm message. Either way the timer stops and the buttons
                // return.
                if (!this.Master.ctrlr.RunGeneric(job, Master.NOMF, out showError)) 
                {
                    if (showError)
                    {
                        xcAdmin.Logic.MenuCommon.ShowError(btnRunNow1, showError ? xcAdminResources.NoMultiFarmSelection : xcAdminResources.NOVALIDSELECTION, updNavButtons);
                    }
                    Master.TimerMaster.Enabled = false;
                    RestoreButtons(job.sJobType);
                    return;
                }

                // On success the timer keeps polling, and completion arrives through TaskCompleted
                // into TaskFinished.
                Master.SetStatus(xcAdminResources.LOADINGREPORTDATA);
                updNavButtons.Update();
                Master.UpdateTimer.Update();
            }
        }

        protected void ExecuteReport(galsaRio.Logic.xcJobDataContract job)
        {
            string taskID = Master.TaskID;
            // The job is registered as one-time under the current user, then set to produce a
            // DataSet under the master's task id so progress can be tracked by that id.
            galsaRio.Logic.CoreCommon.InitializeOneTimeJob(job, SPAccessC.GetUserName());
            rptObj.job4Async = job;
            rptObj.job4Async.sReportFormat = "DataSet";
            rptObj.job4Async.TaskID = taskID;
            galsaRio.Logic.ProgressMonitor pm = new galsaRio.Logic.ProgressMonitor();
            pm.SetStatus(taskID, xcAdminResources.Processing1);

            // After the job is handed off, the buttons are hidden and the timer started so the
            // page polls until TaskCompleted fires.
            xcScheduleProto.CallProcessJob(rptObj.job4Async, true);

            Master.ctrlr.dtStarted = DateTime.Now;
            Master.TimerMaster.Enabled = true;
            btnCancel1.Visible = true;
            btnReset1.Visible = false;
            btnRunNow1.Visible = false;
            btnSchedule1.Visible = false;

            Master.SetStatus(xcAdminResources.LOADINGREPORTDATA);
            updNavButtons.Update();
            updResultsFrame.Update();
            Master.UpdateTimer.Update();


        }
        protected void ShowReport(string rname, string rfilename)
        {
            bool useout = Belvovan.Lib.LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";
            // Without data sets nothing is shown and the result tab is not opened.
            if (!rptObj.isThereDataSets())
                return;
            string username = "";
            // A user name is looked up only when a session id exists; with none the user id stays
            // 0.
            if (!string.IsNullOrEmpty(Master.SessionId))
                username = SPAccessC.GetUserName();
            else
                username = "";
            if (string.IsNullOrEmpty(username))
                rptObj.nUserId = 0;
            else
            {
                rptObj.nUserId = CommonC.GetUserId(username);
                rptObj.sCurrentUser = username;
            }

            rptObj.rptSrvc.sCurrentUser = username;

            rptObj.isFarmAdmin = DetailsA.isUserFarmAdministrator();

            // The report's scope comes from the scope XML in the job contract built at run time.
            List<galsaRio.Logic.PTTreeNode> nodes = SelectionCommonA.DeserializeSelection(scheduleData.sJobScopeXml);

            rptObj.rptSrvc.selection = nodes;
            rptObj.reportFileName = rfilename;
            rptObj.reportName = rname;
            rptObj.reportTitle = "";
            // When the app setting is "true", the session id is also stored as the report's data
            // key.
            if (useout)
                rptObj.sDTKey = Master.SessionId;
            string asSPAccessC = "xcTelerikReportVwr.aspx";
            string xpUrl = string.Format("{0}?SessionId={1}", asSPAccessC, Master.SessionId);
            // The filled report object is passed to the viewer inside the URL.
            xpUrl = xcAdmin.Logic.MenuCommon.PassObjectInURL(rptObj, xpUrl);
            this.ShowTabPage("Results");
            ToggleReport(xpUrl, true);

        }

        private void RestoreButtons(string jobtype)
        {
            btnReset1.Visible = true;
            // Reset always returns. Schedule and Run Now return only for "Report" jobs, and Cancel
            // is hidden.
            btnSchedule1.Visible = jobtype == "Report" ? true : false;
            btnRunNow1.Visible = jobtype == "Report" ? true : false;
            btnCancel1.Visible = false;
            updNavButtons.Update();
        }

        protected void TaskFinished(object sender, TaskCompeleteEventArgs e)
        {

            RestoreButtons(scheduleData.sJobType);
            // When results are not to be shown, Run Now is made visible whatever the job type,
            // including "Action".
            if (e.showtaskresults)
            {
                switch (scheduleData.sJobType)
                {
                    case "Report":
                        ShowReport(rptObj.reportName, rptObj.reportFileName);
                        break;

                    case "Action":
                        Master.SetStatus(e.taskstatus);
                        showActionResults();
                        break;
                }
            }
            else
            {
                btnRunNow1.Visible = true;
            }
        }

        public void SetStatus(string message)
        {
            // Messages sent through this overload are dropped while the master timer runs, so a
            // job's status is not overwritten.
            if (!this.Master.TimerMaster.Enabled)
                this.Master.SetStatus(message);
        }

        public void SetStatus(string status, TimeSpan tsTimeElapsed)
        {
            // Milliseconds are dropped, e.g. 1.02:03:04.567 gives "1.02:03:04 - status".
            TimeSpan ts = new TimeSpan(tsTimeElapsed.Days, tsTimeElapsed.Hours, tsTimeElapsed.Minutes, tsTimeElapsed.Seconds);
            this.Master.SetStatus(ts.ToString() + " - " + status);
        }

        public void SetStatus(string status, DateTime dtDateTime)
        {
            // DateTime.ToString uses the current culture's format.
            this.Master.SetStatus(dtDateTime.ToString() + ": " + status);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // A new page object is built for each request, so the handler is attached on every
            // request, and before load.
            Master.TaskCompleted += new xcAdminTabs.TaskDelegate(TaskFinished);
        }

        protected bool PopulateJobDataContract()
        {
            // The contract is filled only when the form validates.
            if (!ValidateForm())
                return false;

            PopulateJobContract();

            return true;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Page_Load", CoreCommon.NavigationSwitch);
            // The mode is read from the query only on the first load ("siteadmin" in any case).
            if (!Page.IsPostBack && Request.QueryString["Mode"] != null)
            {
                isSiteAdminMode = Request.QueryString["Mode"].ToLower() == "siteadmin";
            }
             

            if (isSiteAdminMode)
            {
                xcAdmin.Logic.MenuCommon.PageLoad(this, true);
            }
            else
            {
                xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            }

            if (!Page.IsPostBack)
            {
                // The configuration root site is fetched on the first request only.
                Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite();
            }

            btnReset1.Text = xcAdminResources.Reset1;
            btnCancel1.Text = xcAdminResources.Cancel;
            // Run Now gets its localized text only when scheduling is available.
            if (Master.isSchedulingAvailable)
                btnRunNow1.Text = xcAdminResources.RunNow;

            // Event and editor wiring runs on every request before ctrlr.InitializeView, which
            // comes last so the editors are assigned first.
            Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            objEditor = ctrlPeopleEditor.pplEditor;
            objEditor.SetAllowEmpty(true);
            objEditorFrom = ctrlPeopleEditor2.pplEditor;
            objEditorFrom.SetAllowEmpty(true);
            ctrlr.InitializeView(Page.IsPostBack);
        }

        protected void Selection_AfterLoad(object sender, EventArgs e)
        {
            // The selection is pre-filled from SiteAdminSelection only on first load and only when
            // it is empty.
            if (!Page.IsPostBack)
            {
                if (Selection.SelectionList == null || Selection.SelectionList.Count == 0)
                {
                    if (SiteAdminSelection.Count > 0)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Calling Selection Refresh", CoreCommon.NavigationSwitch);
                        Selection.Refresh(SiteAdminSelection);
                        updSelection.Update();
                    }
                }
            }
        }



        /// <summary>
        /// Builds a one-item selection for the web named by SiteGuid and WebGuid. A missing value
        /// stays an empty string, and new Guid("") throws FormatException.
        /// </summary>
        public List<galsaRio.Logic.PTTreeNode> GetSiteAdminSelection()
        {
            string sSiteGuid = "";
            string sWebId = "";
            List<galsaRio.Logic.PTTreeNode> selection = new List<galsaRio.Logic.PTTreeNode>();

            if (Request.QueryString["SiteGuid"] != null)
            {
                sSiteGuid = Request.QueryString["SiteGuid"];
            }

            if (Request.QueryString["WebGuid"] != null)
            {
                sWebId = Request.QueryString["WebGuid"];
            }

            Guid siteguid = new Guid(sSiteGuid);
            Guid webguid = new Guid(sWebId);

            // The web is opened and turned into a node with elevated privileges, and it is
            // disposed once the node is built.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (CPWeb cpw = new CPWeb(siteguid, webguid))
                {
                    galsaRio.Logic.PTTreeNode node = Belvovan.Core.Logic.Selection.SelectionCommon.CreateNodeFromObject(cpw.GetWeb(), false);
                    selection.Add(node);
                }
            });

            return selection;
        }

        /// <summary>
        /// Returns one farm node whose FARMGUID and FARMNAME are copied from its own id and name,
        /// with AllChildren set, built under elevated privileges.
        /// </summary>
        public List<galsaRio.Logic.PTTreeNode> GetFarmSelection()
        {
            List<galsaRio.Logic.PTTreeNode> selection = new List<galsaRio.Logic.PTTreeNode>();

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                Belvovan.SPObjects.IxcCPFarm farm = SPAccessA.GetFarm();

                galsaRio.Logic.PTTreeNode node = new galsaRio.Logic.PTTreeNode(EntityType.Farm, farm.Id, "FARM", farm.Name, "", -1);
                node.FARMGUID = node.guid;
                node.FARMNAME = node.name;
                node.AllChildren = true;

                selection.Add(node);
            });

            return selection;
        }
    }
}
