/*
 * Runs a page that copies permissions from the first node of the master page's selection to the
 * targets picked in Selection91, either at once or as a scheduled job. Page_Load wires the buttons
 * and scheduler events on every request, and OnLoadComplete sets defaults on the first request.
 * ValidatePrompts fills the shared sMessage/nMsg buffer, and GetParmValues fills the shared parms
 * object; both duplicate_Click and jobSchedule_getParmsXML use them. A FARM target needs a second
 * click through btnYes, and the view-state flags bConfirmFarm and bDupFarmConfirmed track that
 * across postbacks.
 */
using Belvovan.Lib;
using System;
using System.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.OuterModel.Scheduling;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Administration;

using Telerik.Web.UI;
using xcAdmin;
using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class xcDuplicatePermissions : xcPage
    {
        /// <summary>
        /// Casts the master page on each access, so the page only works under an xcAdminActions
        /// master; any other master throws InvalidCastException.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return ((xcAdminActions)(this.Master)); }
        }

        /// <summary>
        /// Never returns null: on first read the getter stores an empty string in view state and
        /// returns it.
        /// </summary>
        public string sXMLSelection
        {
            get
            {
                if (this.ViewState["sXMLSelection"] == null)
                    ViewState["sXMLSelection"] = "";
                return (string)this.ViewState["sXMLSelection"];
            }
            set { this.ViewState["sXMLSelection"] = value; }
        }

        /// <summary>
        /// True while the farm confirmation panel is waiting for an answer; kept in view state so
        /// it survives the btnYes/btnNo postback, and defaults to false.
        /// </summary>
        public bool bConfirmFarm
        {
            get
            {
                if (this.ViewState["bConfirmFarm"] == null)
                    ViewState["bConfirmFarm"] = false;
                return (bool)this.ViewState["bConfirmFarm"];
            }
            set { this.ViewState["bConfirmFarm"] = value; }
        }
        /// <summary>
        /// Set by btnYes so that duplicate_Click skips the farm prompt and runs; cleared after each
        /// run attempt and by btnNo.
        /// </summary>
        public bool bDupFarmConfirmed
        {
            get
            {
                if (this.ViewState["bDupFarmConfirmed"] == null)
                    ViewState["bDupFarmConfirmed"] = false;
                return (bool)this.ViewState["bDupFarmConfirmed"];
            }
            set { this.ViewState["bDupFarmConfirmed"] = value; }
        }
        /// <summary>
        /// LoadComplete fires after postback event handlers, so the Run re-enable below sees flags
        /// already changed by duplicate_Click, btnYes or btnNo.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            // Refreshes the job's selection XML from the master selection on every request,
            // postbacks included.
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            if (!IsPostBack)
            {
                Selection91.isMainPageSelection = false;

                Selection91.TreeBuilder.trvTB.Mode = "USERMGMNT";
                Selection91.TreeBuilder.QuickSearch.SetMode("USERMGMNT");

                // For a new job, opens the target picker and clears its result tree; in "Update"
                // mode jobSchedule_AfterLoad restores the saved targets instead.
                if (myMaster.jobSchedule.FormMaintMode != "Update")
                {
                    Selection91.btnPicker_Click(null, null);
                    Selection91.TreeBuilder.trResult.Nodes.Clear();
                }

                bConfirmFarm = false;
                bDupFarmConfirmed = false;

                rbInheritAll.Checked = false;
                rbInheritNextLevel.Checked = false;
                rbLeaveUnique.Checked = false;
                rbUniqueDupLists.Checked = false;
                rbMergeMembers.Checked = true;
                myMaster.setPanelImageAndText("itemSelection", "../Images/info-panel.png",
                                              xcAdminResources.Selection_DuplicateSiteSecurity);
            }

            // Leaves Run disabled while a farm confirmation is pending; duplicate_Click disabled
            // it when it showed the panel.
            if (!bDupFarmConfirmed && !bConfirmFarm && IsPostBack)
            {
                myMaster.btnRun.Enabled = true;
                myMaster.updButtons.Update();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            // Resets the message index each request so ValidatePrompts writes from slot 0 of the
            // three-slot sMessage array.
            nMsg = 0;
            string sTitle = null;

            Selection91.AllowMultiFarm = false;
            Selection91.NodeSelectionName = "NODESELECTION91";
            Selection91.CommonScopeName = "COMMONSCOPE91";
            if (!IsPostBack)
            {
                myMaster.btnRun.Visible = true;
                myMaster.btnReset.Visible = false;
                myMaster.btnCancel.Visible = false;
                Selection91.isMainPageSelection = false;

                myMaster.isSchedulingAvailable = true;
                myMaster.HelpLink = Resources.Help.DuplicateSitePermissions;

                cbReplacePerms.Checked = true;
                cbBackupFirst.Checked = true;
                cbUniqueDupLists.Checked = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "DuplicateSitePermissions";

                // Generic running and cancelling are allowed only when the master can run
                // asynchronously.
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;

                Selection91.TreeBuilder.trvTB.Mode = "USERMGMNT";
                Selection91.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
            }

            sTitle = xcAdminResources.DuplicateSiteSecurity;
            this.Title = sTitle;
            myMaster.SetTitle(sTitle);

            // Run is bound to duplicate_Click only when canRunAsync is false; handlers are
            // attached on every request because ASP.NET does not keep event subscriptions between
            // requests.
            if (!myMaster.canRunAsync)
            {
                this.myMaster.btnRun.Click += duplicate_Click;
            }
            myMaster.btnReset.Click += btnReset_Click;
            // AfterLoad refills the controls from a saved job, and getParmsXML supplies the
            // parameters when the job is scheduled.
            myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
            myMaster.jobSchedule.getParmsXML += jobSchedule_getParmsXML;
        }

        /// <summary>
        /// Count of messages written to sMessage in this request.
        /// </summary>
        protected int nMsg;
        /// <summary>
        /// Three slots, one for each failure ValidatePrompts can report: inherited site, no target
        /// chosen, cross-farm target.
        /// </summary>
        private string[] sMessage = new string[3];
        /// <summary>
        /// Shared parameter object filled by GetParmValues and used by both the immediate run and
        /// the scheduled run.
        /// </summary>
        protected DupOrRestorePermParameters parms = new DupOrRestorePermParameters();

        /// <summary>
        /// Restores the same defaults as the first load, then empties the target selection and
        /// reopens the picker.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            rbMergeMembers.Checked = true;
            myMaster.btnRun.Visible = true;
            myMaster.btnReset.Visible = false;
            cbReplacePerms.Checked = true;
            cbBackupFirst.Checked = true;
            cbUniqueDupLists.Checked = true;
            Selection91.ClearSelection();

            Selection91.btnPicker_Click(null, null);
        }
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            // On failure, copies the messages into the scheduler and reports failure through
            // e.isGood, without building any XML.
            if (!ValidatePrompts())
            {
                // Array.CopyTo throws if the scheduler's message array is shorter than three
                // slots.
                sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }

            GetParmValues();
            string xml = "";

            xml = CoreCommon.SerializeObjectToXML(parms, typeof(DupOrRestorePermParameters));

            // If the serialized text does not start with '<', drops exactly one leading character
            // so the stored XML starts with markup.
            if (xml[0] != '<')
                xml = xml.Remove(0, 1);
            myMaster.jobSchedule.parmXML = xml;
            e.isGood = true;
        }

        /// <summary>
        /// Reads source details from the master's first selected node and targets from Selection91;
        /// the master selection must hold at least one node, or indexing [0] throws.
        /// </summary>
        private void GetParmValues()
        {
            parms.bBackupFirst = cbBackupFirst.Checked;
            parms.bDupList = cbUniqueDupLists.Checked;
            parms.xmlTargetSelection = xcSchedule.SerializeSelection(Selection91.SelectionList);
            parms.sUser = SPAccessC.GetUserName();
            // Left empty for scheduled jobs; duplicate_Click overwrites it with a new GUID for an
            // immediate run.
            parms.taskId = "";
            parms.bInheritAll = rbInheritAll.Checked;
            parms.bInheritNextLevel = rbInheritNextLevel.Checked;
            parms.bLeaveUnique = rbLeaveUnique.Checked;
            parms.bReplacePerms = cbReplacePerms.Checked;
            parms.sSelectedObjName = myMaster.Selection.SelectionList[0].name;
            parms.sSelGuid = myMaster.Selection.SelectionList[0].guid.ToString();
            parms.sSrcNodeType = myMaster.Selection.SelectionList[0].type;
            parms.sWebName = myMaster.Selection.SelectionList[0].WEBNAME;
            parms.sSrcSiteGuid = myMaster.Selection.SelectionList[0].SITEGUID.ToString();
            parms.sSrcWebGuid = myMaster.Selection.SelectionList[0].WEBGUID.ToString();
            parms.bLeaveMembers = rbDoNotCopy.Checked;
            parms.bMergeMembers = rbMergeMembers.Checked;
            parms.bReplaceMembers = rbReplaceMembers.Checked;
        }
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Restores controls only when editing a saved job on the first request; the local
            // parms hides the shared field.
            if (myMaster.jobSchedule.FormMaintMode == "Update" && !IsPostBack)
            {
                var parms = CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(myMaster.jobSchedule.parmXML);

                cbBackupFirst.Checked = parms.bBackupFirst;
                cbUniqueDupLists.Checked = parms.bDupList;
                // The radio is cleared, and the saved flag goes to the checkbox cbUniqueDupLists.
                rbUniqueDupLists.Checked = false;
                cbReplacePerms.Checked = parms.bReplacePerms;
                rbInheritAll.Checked = parms.bInheritAll;
                rbInheritNextLevel.Checked = parms.bInheritNextLevel;
                rbLeaveUnique.Checked = parms.bLeaveUnique;
                Selection91.SelectionList = xcSchedule.DeserializeSelection(parms.xmlTargetSelection);
                // Refresh shows the deserialized target nodes in the control.
                Selection91.Refresh(Selection91.SelectionList);
                rbReplaceMembers.Checked = parms.bReplaceMembers;
                rbMergeMembers.Checked = parms.bMergeMembers;
                rbDoNotCopy.Checked = parms.bLeaveMembers;
            }
        }

        /// <summary>
        /// Event handler that turns the Run button back on.
        /// </summary>
        protected void run_enable(object sender, EventArgs e)
        {
            myMaster.btnRun.Enabled = true;
        }

        protected void btnYes_Click(object sender, EventArgs e)
        {
            // Sets the confirmed flag before calling duplicate_Click, so its FARM check is skipped
            // and the copy proceeds.
            bDupFarmConfirmed = true;
            duplicate_Click(sender, e);

        }
        protected void btnNo_Click(object sender, EventArgs e)
        {
            // Cancels the farm copy: reopens an empty picker, clears both flags and hides the
            // panel; OnLoadComplete then re-enables Run because both flags are false.
            Selection91.TreeBuilder.trvTB.Mode = "USERMGMNT";
            Selection91.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
            Selection91.btnPicker_Click(null, null);
            Selection91.TreeBuilder.trResult.Nodes.Clear();
            bConfirmFarm = false;
            bDupFarmConfirmed = false;
            pnlValidateFarm.Visible = false;
            UpdDupFarm.Update();
        }
        
        protected void duplicate_Click(object sender, EventArgs e)
        {
            if (!ValidatePrompts())
            {
                MenuCommon.DisplayMessages(sMessage, myMaster.btnRun, myMaster.updButtons, myMaster.btnRun);
                return;
            }
            // A fresh GUID per run is stored in Properties and passed to the copy through
            // parms.taskId.
            Properties["TaskID"] = Guid.NewGuid().ToString();
            string sTaskID = (string)Properties["TaskID"];
            string duplicationError = "";
            string user = SPAccessC.GetUserName();
            GetParmValues();
            parms.taskId = sTaskID;
            var selectionList = Selection91.SelectionList;

            // Trace for a FARM target: the first click sets bConfirmFarm and shows the panel, so
            // the block below is skipped (!true || false); after btnYes, bDupFarmConfirmed is
            // true, this block is skipped, and the copy runs.
            if (selectionList[0].type == "FARM" && !bDupFarmConfirmed)
            {
                bConfirmFarm = true;
                lblDuplicateToFarm.Text = xcAdminResources.ConfirmFarmSecurityDuplication;
                pnlValidateFarm.Visible = true;
                myMaster.btnRun.Enabled = false;
                UpdDupFarm.Update();
                myMaster.updButtons.Update();

            }

            if (!bConfirmFarm || bDupFarmConfirmed)
            {

                // Returns an empty string on success, or an error text that is shown in
                // UpdatePanel2.
                duplicationError = PermissionsCommon.DuplicatePermissionsFromSiteToTarget(parms, selectionList, myMaster.Selection.SelectionList);
                if (string.IsNullOrEmpty(duplicationError))
                {
                    myMaster.showRunResults();
                }
                else
                {
                    sMessage[nMsg] = duplicationError;
                    nMsg++;
                    MenuCommon.DisplayMessages(sMessage, myMaster.btnRun, UpdatePanel2, myMaster.btnRun);
                }
                // Clears both flags after any attempt, so the next FARM run asks for confirmation
                // again.
                bConfirmFarm = false;
                bDupFarmConfirmed = false;

                // Hides the confirmation panel only after a successful run; after an error it
                // stays visible.
                if (string.IsNullOrEmpty(duplicationError) && pnlValidateFarm.Visible)
                {
                    pnlValidateFarm.Visible = false;
                    UpdDupFarm.Update();
                }
            }
        }

        /// <summary>
        /// Collects every failure instead of stopping at the first, so up to three messages can be
        /// shown together.
        /// </summary>
        protected bool ValidatePrompts()
        {
            bool bRetVal = true;
            bool hasUniqueRoleAssignments = false;

            // Only a WEB source is checked: copying from a site that inherits its permissions (no
            // unique role assignments) is rejected.
            if
            (
                myMaster.Selection.SelectionList.Count > 0 &&
                myMaster.Selection.SelectionList[0].type == "WEB"
            )
            {
                // A source on another farm is queried through that farm's "Scheduling" WCF client
                // under elevated privileges; a home-farm source is checked locally through
                // CPScheduling.
                if
                (
                    !SPAccessA.IsHomeFarm(myMaster.Selection.SelectionList[0].FARMGUID.ToString())
                )
                {
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                            var wcfClient = Common.GetWCFClient
                            (
                                myMaster.Selection.SelectionList[0].FARMGUID.ToString(),
                                "Scheduling"
                            );

                            // The operation timeout is set before the service call it limits.
                            wcfClient.OperationTimeout = CoreCommon.GetOperationTimeOut();
                        wcfClient.UseServiceClient<Services.IScheduling>(
                            delegate(Services.IScheduling client)
                            {
                                hasUniqueRoleAssignments
                                    = client.HasWebUniqueRoleAssignments
                                    (
                                        myMaster.Selection.SelectionList[0].SITEGUID,
                                        myMaster.Selection.SelectionList[0].guid
                                    );
                            }
                        );
                    }
                    );
                }
                else
                {
                    var xcTreeNode = myMaster.Selection.SelectionList[0];
                    hasUniqueRoleAssignments
                        = CPScheduling.HasWebUniqueRoleAssignments
                        (
                            xcTreeNode.SITEGUID,
                            xcTreeNode.guid
                        );
                }

                if (!hasUniqueRoleAssignments)
                {
                    sMessage[nMsg] = xcAdminResources.SiteIsInherited;
                    nMsg++;
                    bRetVal = false;
                }
            }

            // A still-visible picker means no target was confirmed, so the action cannot run.
            if (this.Selection91.TreeBuilder.Visible)
            {
                sMessage[nMsg] = xcAdminResources.YouMustSelectTarget;
                nMsg++;
                bRetVal = false;
            }

            // Every target must be on the same farm as the source node; the loop stops at the
            // first mismatch so the message is added only once.
            foreach (var node in this.Selection91.SelectionList)
            {
                if (node.FARMGUID != myMaster.Selection.SelectionList[0].FARMGUID)
                {
                    sMessage[nMsg] = xcAdminResources.NoCrossFarmAction;
                    nMsg++;
                    bRetVal = false;
                    break;
                }
            }

            return bRetVal;
        }
    }
}
