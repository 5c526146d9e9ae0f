/*
 * Archives audit log entries for the sites selected in the tree, keeping the given number of days.
 * It can run at once or be saved as an "ArchiveAuditLog" job through the master's jobSchedule
 * control. The buttons belong to the xcAdminActions master, and InitializePage wires their
 * handlers on every load. A run goes from btnRun_Click through ValidateParameters to TransferLogs,
 * which starts an AuditTransfer under a new task id. When every selected node is a farm, a client
 * radconfirm asks first. The answer returns as an Ajax request that stores it in view state and,
 * if confirmed, repeats the run.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Core.Logic;
using Belvovan.Lib;
using Belvovan.CommonCore;
using xcAdmin.Logic;
using galsaRio.Logic;
using Resources;
using Telerik.Web.UI;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;

namespace xcAdmin
{
    public class xcArchiveAuditLogs : xcPage
    {
        protected UpdatePanel udpArchiveAuditLogs;
        protected RadAjaxManager RadAjaxManager1;
        protected xcLabel lblNumberOfDaysToRetain;
        protected xcTextBox txtDaysToRetain;
        protected xcLabel DaysError;
        /// <summary>
        /// View state key for the answer to the whole-farm confirmation. Null means it has not been
        /// asked yet. ValidateParameters clears it after one confirmed pass.
        /// </summary>
        private const string FARMCONFIRMED = "FarmConfirmed";
        protected xcAdminActions myMaster { get { return (xcAdminActions)Page.Master; } }
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }

        /// <summary>
        /// Scheduling stays enabled unless the CanScheduleArchiveAuditLog setting equals "false" in
        /// any letter case; a value such as "no" leaves it on.
        /// </summary>
        public bool isAuditLogScheduleAble
        {
            get
            {
                bool isAble = true;
                if (CoreCommon.getAppSettings("CanScheduleArchiveAuditLog").ToUpper() == "FALSE")
                {
                    isAble = false;
                }
                return isAble;
            }
        }

        /// <summary>
        /// Pops the message beside the run button. If the button exists, it also moves focus there
        /// and refreshes the master's button panel so the change reaches the client on a partial
        /// postback.
        /// </summary>
        private void DisplayError(String message)
        {
            MenuCommon.PopupAlert(message, btnRun);
            if (btnRun != null)
            {
                MenuCommon.SetFocusLater(btnRun);
                if (myMaster.updButtons != null)
                {
                    myMaster.updButtons.Update();
                }
            }
        }

        /// <summary>
        /// Shows a bold heading line followed by the exception message, anchored on the run button.
        /// </summary>
        private void DisplayError(Exception ex)
        {
            MenuCommon.DisplayMessages(new List<String>() { "<b>Control Point Errors</b>", ex.Message }.ToArray(),
                btnRun, myMaster.updButtons, btnRun);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, true);
            try
            {
                InitializePage();
                // Cancel and Reset skip validation, so they still work while the days box holds
                // invalid text.
                btnCancel.CausesValidation = false;
                btnReset.CausesValidation = false;
                if (!IsPostBack)
                {
                    btnCancel.Visible = false;

                    myMaster.isSchedulingAvailable = isAuditLogScheduleAble;
                    // A SCHEDULE query parameter collapses the selection panel. Without it the
                    // panel starts expanded, and the picker is opened at once below.
                    myMaster.IsSelectionPanelExpanded = Page.Request.QueryString["SCHEDULE"] == null;

                    // Limits the tree and its quick search to sites, with security trimming,
                    // rooted at the farm, type and guid that Actions derives from this page.
                    myMaster.Selection.TreeBuilder.SetMode("SITE");
                    myMaster.Selection.TreeBuilder.QuickSearch.SetMode("SITE");
                    myMaster.Selection.TreeBuilder.QuickSearch.trv.UseSecurityTrimming = true;
                    myMaster.Selection.TreeBuilder.trvTB.Mode = "SITE";
                    myMaster.Selection.TreeBuilder.QuickSearch.TopFarm = Actions.GetFarm(this);
                    myMaster.Selection.TreeBuilder.QuickSearch.TopType = Actions.GetRootType(this);
                    myMaster.Selection.TreeBuilder.QuickSearch.TopGuid = Actions.GetGuid(this);

                    if (myMaster.IsSelectionPanelExpanded) myMaster.Selection.btnPicker_Click(false,null);

                    myMaster.HelpLink = Help.xcArchiveAuditLog;
                }
                // The schedule events are hooked on every load while scheduling is allowed,
                // because the schedule control raises them on later postbacks.
                if (isAuditLogScheduleAble)
                {
                    myMaster.jobSchedule.ParentActionMode = "Action";
                    myMaster.jobSchedule.sJobCode = "ArchiveAuditLog";
                    myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
                    myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
                }
            }
            catch (Exception ex) { DisplayError(ex); }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                myMaster.SetStatus("");
                txtDaysToRetain.Text = string.Empty;
                myMaster.ToggleReport("", false);
                btnCancel.Visible = false;
                btnRun.Visible = true;
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!myMaster.GenericallyValidated) { return; }

            myMaster.SetStatus("");
            // Only one archive may run at a time, so the check on AuditTransfer.IsRunning comes
            // before any validation or transfer.
            if (AuditTransfer.IsRunning)
            {
                DisplayError("Another archive process is runnig. Only one process can be running at a time.");
                return;
            }

            try { 
                // A visible picker panel means the selection has not been applied yet, so the run
                // is refused with the no-valid-selection message.
                if (myMaster.Selection.pnlPicker1.Visible)
                {
                    // DisplayMessages receives a ten-slot array with only the first entry filled.
                    String[] errors = new String[10];
                    errors[0] = xcAdminResources.NOVALIDSELECTION;
                    MenuCommon.DisplayMessages(errors, btnRun, myMaster.updButtons, null);
                    return;
                } 
            }
            catch { }

            try
            {
                if (ValidateParameters(false))
                {
                    // Hiding the run button before the transfer prevents a second press while the
                    // report frame is refreshed and shown.
                    btnRun.Visible = false;
                    TransferLogs();
                    myMaster.updframe.Update();
                    myMaster.ToggleReport("", true);
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
                return;
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Cancels by the task id that TransferLogs stored on the master for the current
                // run.
                ProgressMonitor pm = new ProgressMonitor();
                pm.Cancel(myMaster.TaskID);
                MenuCommon.DisplayMessages(new List<String>() { "<b>Archive Cancellation</b>", "The audit log archive process has been cancelled" }.ToArray(), btnRun, myMaster.updButtons, btnRun);
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }
        
        /// <summary>
        /// Expects the "DaysToRetain" key that jobSchedule_getParmsXML writes when a schedule is
        /// saved.
        /// </summary>
        protected void SetControls(PropertyDict data)
        {
            txtDaysToRetain.Text = data["DaysToRetain"].ToString();
        }

        /// <summary>
        /// Runs only on the first request and only when an existing schedule is opened for update.
        /// It restores the saved days value and node selection and collapses the selection panel.
        /// </summary>
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (! IsPostBack)
            {
                if (myMaster.jobSchedule.FormMaintMode == "Update")
                {
                    myMaster.IsSelectionPanelExpanded = false;
                    PropertyDict data = xcSchedule.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);
                    SetControls(data);
                    myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
                }
            }
        }

        /// <summary>
        /// Called by the schedule control on save. With valid input it stores the days value as
        /// parameter XML and the current selection as selection XML, then reports success through
        /// e.isGood. Invalid input sets isGood to false and stores nothing.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!ValidateParameters(true)) { e.isGood = false; return; }

            PropertyDict dataD = new PropertyDict();
            dataD.Add("DaysToRetain", txtDaysToRetain.Text);

            myMaster.jobSchedule.parmXML = xcSchedule.turnParmDictionaryIntoXML(dataD);
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());

            e.isGood = true;
        }
        
        /// <summary>
        /// Receives the answer from the client confirm callback. A true answer records the
        /// confirmation and repeats validation and the transfer; a false answer records the
        /// refusal, so the next run asks again.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {
                if (Convert.ToBoolean(e.Argument))
                {
                    ViewState[FARMCONFIRMED] = true;
                    if (ValidateParameters(false))
                    {
                        btnRun.Visible = false;
                        TransferLogs();
                        myMaster.updframe.Update();
                        myMaster.ToggleReport("", true);
                        return;
                    }
                }
                else
                {
                    ViewState[FARMCONFIRMED] = false;
                }
            }
        }

        private void InitializePage()
        {
            myMaster.SetTitle(xcAdminResources.ArchiveAuditLogsPageTitle);
            lblNumberOfDaysToRetain.Text = xcAdminResources.DaysToRetain;
            btnReset.Click += new EventHandler(btnReset_Click);
            // Button events fire after Page_Load, so these handlers must be attached on every
            // request, postbacks included.
            btnRun.Click += new EventHandler(btnRun_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
        }

        /// <summary>
        /// Any text that int.TryParse accepts passes, including "0" and negative numbers. An empty
        /// box or "7.5" shows the whole-number error and returns false.
        /// </summary>
        private bool ValidateParameters(bool isSchedule)
        {
            try
            {
                DaysError.Text = "";
                int days;
                if (!int.TryParse(txtDaysToRetain.Text, out days))
                {
                    DaysError.Text = xcAdminResources.EnterWholeNumberMsg;
                    return false;
                }
                // isFarm ends true only when every selected node has type "FARM". FARM and FARM
                // gives true, FARM and SITE gives false, and an empty selection gives false.
                bool isFarm = false;
                foreach (PTTreeNode ptTreeNode in myMaster.Selection.SelectionList)
                {
                    if (ptTreeNode.type != "FARM")
                    {
                        isFarm = false;
                        break;
                    }
                    else
                        isFarm = true;
                }
                if (isFarm)
                {
                    // Without a stored confirmation, an immediate run registers a radconfirm whose
                    // callback posts the answer back, and this call returns false. A schedule save
                    // only shows a warning and carries on.
                    if (ViewState[FARMCONFIRMED] == null || (!Convert.ToBoolean(ViewState[FARMCONFIRMED])))
                    {
                        if (isSchedule == false)
                        {
                            String script = "radconfirm('" + xcAdminResources.WholeFarmSelectedMsg + "',confirmCallBackFn);";
                            ScriptManager.RegisterStartupScript(this, GetType(), "radalert", script, true);
                            return false;
                        }
                        else
                        {
                            MenuCommon.ShowMessage(this, "",xcAdminResources.WholeFarmSelectedMsgSchedule);
                            return true;
                        }
                    }
                }
                // A confirmation is used once and cleared here, so each later whole-farm run asks
                // again.
                if (Convert.ToBoolean(ViewState[FARMCONFIRMED]))
                {
                    ViewState[FARMCONFIRMED] = null;
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
                return false;
            }
            return true;
        }

        private void TransferLogs()
        {
            try
            {
                myMaster.TaskID = Guid.NewGuid().ToString();
                String connectionString = LibCommon.getAppSettings("ArchiveAuditLogConnectionString");
                int maxRecordsAtATime;
                // The number of records handled at a time comes from
                // ArchiveAuditLogProcessInterval; a missing or non-numeric setting falls back to
                // 1.
                if (!int.TryParse(LibCommon.getAppSettings("ArchiveAuditLogProcessInterval"), out maxRecordsAtATime))
                {
                    maxRecordsAtATime = 1;
                }
                // int.Parse relies on ValidateParameters having already accepted the days text.
                AuditTransfer at = new AuditTransfer(myMaster.Selection.SelectionList, int.Parse(txtDaysToRetain.Text), maxRecordsAtATime, connectionString, myMaster.TaskID);
                at.RunAuditLogTransfer();
                myMaster.showRunResults();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }
    }
}
