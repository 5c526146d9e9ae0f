/*
 * Lets the user restore or break permission inheritance on selected sites and lists, either
 * running it at once or saving it as a scheduled job. Page_Load wires master-page buttons and
 * schedule events on every request, then sets up selection mode and scheduling only on first load.
 * ValidatePage collects messages in AlertMsgs, and SetData copies the controls into the shared
 * data field. That object is then either passed to Actions.ManagePermissionsInheritance or
 * serialized to XML for the schedule, and jobSchedule_AfterLoad reverses this by loading saved XML
 * back into the controls. An Ajax callback carrying "Yes" restores the session and task ids and
 * shows run results.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

using Belvovan;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;

namespace xcAdmin
{
    public partial class xcPermissionInheritanceMgr : xcPage
    {
        /// <summary>
        /// A fresh instance is created per request; it is filled either by SetData from the
        /// controls or by AfterLoad from saved job XML.
        /// </summary>
        private xcPermissionsInheritanceData data = new galsaRio.Logic.xcPermissionsInheritanceData();

        public xcAdminActions Master { get { return (xcAdminActions)Page.Master; } }

        #region Main Code


        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this);
            // This runs on every load, postbacks included, so the client function EnableCopyLeave
            // is called with false whenever Restore is selected.
            if (rbRestore.Checked) ScriptManager.RegisterStartupScript(this, typeof(string), "EnableCopyLeave", @"EnableCopyLeave(false);", true);

            Master.SetTitle(Belvovan.CommonCore.xcAdminResources.ManagePermissionsInheritance);
            this.Title = Belvovan.CommonCore.xcAdminResources.ManagePermissionsInheritance;
            Master.btnReset.UseSubmitBehavior = false;
            // A direct click handler is attached only when the action cannot run asynchronously;
            // otherwise runGeneric is set from canRunAsync below.
            if (!Master.canRunAsync)
            {
                Master.btnRun.Click += new EventHandler(this.btnRun_Click);
            }

            // Event subscriptions do not persist between requests, so these handlers are attached
            // before the IsPostBack return.
            Master.btnReset.Click += new EventHandler(this.btnReset_Click);


            Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);

            if (IsPostBack) return;
            Master.TreeBuilderMaster.SetMode("LIST");
            Master.Selection.TreeBuilder.trvTB.Mode = "LIST";
            Master.Selection.ChooseItems = true;
            Master.Selection.TreeBuilder.trvTB.allowListsAndSites = true;
            Master.btnRun.Visible = true;
            Master.btnReset.Visible = true;
            Master.btnCancel.Visible = false;
            Master.enforcePolicy = true;

            Master.isSchedulingAvailable = true;
            Master.jobSchedule.sJobCode = "PermissionsInheritance";
            Master.jobSchedule.ParentActionMode = "Action";

            Master.HelpLink = (SPAccessC.isOnline) ? Resources.Help.ManageInheritanceOnline : Resources.Help.ManagePermissionsInheritance;

			
			// Generic running and cancelling follow the same canRunAsync flag that decided whether
			// btnRun_Click was wired above.
			Master.runGeneric = Master.canRunAsync;
			Master.canCancel = Master.canRunAsync;
        }



        /// <summary>
        /// Returns the form to its defaults: Restore selected, every other option cleared, and any
        /// previous report and status hidden.
        /// </summary>
        private void btnReset_Click(object Sender, EventArgs e)
        {
            rbRestore.Checked = true;
            rbBreak.Checked = false;
            rbCopy.Checked = false;
            rbLeave.Checked = false;
            cbChildsOnly.Checked = false;
            Master.btnRun.Visible = true;
            Master.ToggleReport("", false);
            Master.SetStatus("");
        }

        private void jobSchedule_getParmsXML(object sender, Logic.scheduleEventArgs e)
        {

            if (!ValidatePage())
            {
                // Messages are copied into sMessage from index 0 and then cleared, so they are
                // reported through the schedule rather than again on the page.
                AlertMsgs.ToArray().CopyTo(Master.jobSchedule.sMessage, 0);
                AlertMsgs.Clear();
                e.isGood = false;
                return;
            }
            // SetData must run first so that the serialized XML reflects the current controls.
            SetData();

            Master.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(xcPermissionsInheritanceData));
            Master.jobSchedule.selectionXML = Logic.xcSchedule.SerializeSelection(Selection1.getSelection(this));


            e.isGood = true;
        }


        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // On first load in Update mode, the saved parameter XML and selection are loaded back
            // into the controls, mirroring SetData field for field.
            if (!Page.IsPostBack)
            {
                if (Master.jobSchedule.FormMaintMode == "Update")
                {
                    data = CoreCommon.DeserializeXMLToObject<xcPermissionsInheritanceData>(Master.jobSchedule.parmXML);
                    Master.Selection.Refresh(Master.jobSchedule.selectionList);
                    rbRestore.Checked = data.blnRestore;
                    rbBreak.Checked = data.blnBreak;
                    rbCopy.Checked = data.blnCopy;
                    rbLeave.Checked = data.blnLeave;
                    cbChildsOnly.Checked = data.blnChildsOnly;
                }
            }
        }


        private void btnRun_Click(object sender, EventArgs e)
        {
            // Generic master-page checks run before this page's own checks; either failure stops
            // the run before data is built.
            if (!Master.GenericallyValidated) return;
            if (!ValidatePage()) return;
            SetData();
            Logic.Actions a = new Logic.Actions(Context);
            try
            {
                // A new task id is obtained before the call, so the action runs under a fresh
                // Master.TaskID.
                Master.GetNewTaskID();
                a.ManagePermissionsInheritance(Master.TaskID,SPAccessC.GetUserName(), data, Logic.Actions.GetGuid(this), Logic.Actions.GetRootType(this), false);
                var sprefix = Logic.MenuCommon.GetActionStatus(a.getDataHolder());
                Master.SetStatus(sprefix + " " + Belvovan.CommonCore.xcAdminResources.REPORTGEN);
            }
            catch (Exception x)
            {
                // On failure the exception text becomes the status, but results are still shown
                // and Run is hidden below.
                Master.SetStatus(CoreCommon.GetExceptionString(x));
            }
            Master.showRunResults();
            Master.btnRun.Visible = false;
            Master.updButtons.Update();
        }
        private bool ValidatePage()
        {

            // Copy and Leave are not checked here, only that Break or Restore is chosen.
            if (!rbBreak.Checked && !rbRestore.Checked)
            {
                AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.NoSelectionPermInheritance);
            }
            bool containschildren=false;
            // containschildren becomes true if any selected node has AllChildren set.
            foreach (var node in Selection1.getSelection(this))
            {
                if (node.AllChildren)
                {
                    containschildren = true;
                }
            }
            // Messages accumulate, so with neither option chosen and children-only ticked without
            // such a node, both alerts are shown.
            if (cbChildsOnly.Checked && !containschildren)
            {
                AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.NOACTIONTAKEN);
            }
            if (AlertMsgs.Count > 0)
            {

                SetAlertProperties(Master.btnRun, Master.updButtons, rbBreak);

                return false;
            }

            return true;
        }
        private void SetData()
        {
            // The selection comes from Master.Selection, while ValidatePage inspected
            // Selection1.getSelection.
            data.selection = Master.Selection.SelectionList;
            data.blnBreak = rbBreak.Checked;
            data.blnRestore = rbRestore.Checked;
            data.blnCopy = rbCopy.Checked;
            data.blnLeave = rbLeave.Checked;
            data.blnChildsOnly = cbChildsOnly.Checked;
            // Both propagation flags are always set true; no control on this page changes them.
            data.blnPropagate2Lists = data.blnPropagate2Items = true;

        }

        /// <summary>
        /// The info button only shows the children-only explanation through the same alert
        /// mechanism.
        /// </summary>
        protected void imgBtnChildsOnly_Click(object sender, EventArgs e)
        {
            AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.ProcessChildsOnlyDetailInfo);
            SetAlertProperties(Master.btnRun, Master.updButtons);
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // Only the "Yes" argument is acted on; any other argument leaves the page unchanged.
            if (e.Argument == "Yes")
            {

                #region Getting session id from URL, upon failure getting it from ViewState.
                if ((Request.QueryString["SessionId"] != null))
                {
                    this.SessionId = Request.QueryString["SessionId"].ToString();
                }
                else
                {
                    // Falls back to the session id stored in ViewState under "mySession" when the
                    // URL has none.
                    this.SessionId = this.ViewState["mySession"] as string;

                }
                #endregion
                // The task id kept in ViewState is copied into Properties before results are
                // shown.
                Properties["TaskID"] = ViewState["TaskID"];
                Master.showRunResults();
                Master.btnRun.Visible = false;
            }
        }
        #endregion
    }
}
