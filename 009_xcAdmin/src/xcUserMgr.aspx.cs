/*
 * Drives a user-management web page that deletes, duplicates or adds users, adds users to groups,
 * deletes groups, and sets or removes group permissions, depending on a task name kept in page
 * Properties. On the first request the task name is taken from saved schedule data, the TASK query
 * string, or the default "DeleteUser", and the page then shows only the options that task uses.
 * Input from the people pickers, checkboxes and permission list is validated and packed into a
 * UsrMgrData object through the controller. That object is then either serialized as XML for a
 * scheduled job or passed to CPUserMgr.RunSync for an immediate run. The selection trees and
 * buttons come from the xcAdminActions master page. Event handlers are wired again on every
 * request.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using xcAdmin.Logic;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.Operations;
using SPDataAccess = Belvovan.SPAccessAdmin.SPAccessA;
using cpPresenter.Presenter;
using cpPresenter.IView;
using Telerik.Web.UI;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using System.Web.Services;
using System.Web.Script.Serialization;

namespace xcAdmin
{
    /// <summary>
    /// Acts as the view for xcUserMgrCtrlr. The controller is built in Page_Init, and the page
    /// hands it the raw control values, while this class only shows, hides and resets controls.
    /// </summary>
    public class xcUserMgr : xcPage, IUserMgrView, xcIView
    {
        /// <summary>
        /// Source people picker. Page_Load sets it on every request, and SetPageControls and
        /// GetUsers rely on it already being set.
        /// </summary>
        IxcPeopleEditor objEditor;
        /// <summary>
        /// Target people picker. It is assigned only in SetPageControls for DuplicateUser and
        /// DeleteUser and otherwise stays null, which is why GetUsers, Reset and
        /// chckReplicate_OnChange check it before use.
        /// </summary>
        IxcPeopleEditor objEditorTo;
        /// <summary>
        /// Task parameters. jobSchedule_AfterLoad resets this to null and fills it only when an
        /// existing schedule is opened for update, and SetUsrMgrData refills it by ref before a run
        /// or save; null means no saved values to restore.
        /// </summary>
        UsrMgrData data;
        xcUserMgrCtrlr controller;

        #region Page Controls
        /// <summary>
        /// Hides the base Master property with a typed version, so every control and helper from
        /// the master page is reached without casting.
        /// </summary>
        public new xcAdminActions Master
        {
            get
            {
                return (xcAdminActions)base.Master;
            }
        }

        protected xcAdminActions myMaster
        {
            get
            {
                return Master;
            }
        }

        /// <summary>
        /// The Run, Cancel and Reset buttons belong to the master page; these wrappers let the page
        /// wire its own handlers to them.
        /// </summary>
        protected xcButton btnCancel
        {
            get
            {
                return myMaster.btnCancel;
            }
        }
        protected xcButton btnRun
        {
            get
            {
                return myMaster.btnRun;
            }
        }
        protected xcButton btnReset
        {
            get
            {
                return myMaster.btnReset;
            }
        }

        #region Declarable Page Controls
        protected UpdatePanel UpdatePanel2;
        protected xcLabel lblLevelLeft;
        protected xcLabel lblLevel;
        protected xcLabel lblGrpSelection;
        protected Selection1 GrpSelection;
        protected UpdatePanel updPPL1;
        protected xcPanel pnlPicker;
        /// <summary>
        /// The main site/list selection tree is the master page's TreeBuilder, shared with
        /// Master.Selection, so resetting it also changes the selection the task runs against.
        /// </summary>
        protected TreeBuilder TreeBuilder1
        {
            get
            {
                return myMaster.TreeBuilderMaster;
            }
        }
        protected UpdatePanel updDirectPerm;
        protected xcLabel lblPermissions;
        protected xcDropDownList ddlPermissions;
        protected xcPanel pnlPropagate;
        protected xcLabel lblOptions;
        protected xcCheckBox chckLists;
        protected UpdatePanel updLists;

        protected xcCheckBox chckItems;
        protected xcLabel lblUser;
        protected xcLabel lblUserCopyFrom;
        protected xcLabel lblSetUser;
        protected xcLabel lblSetUserGroup;
        protected PeopleEditorControl ctrlPeopleEditor;
        protected xcLabel xctxtDeleteNote;
        protected UpdatePanel updButtons;
        protected xcButton btnView;
        protected xcButton btnViewUserReport;
        protected xcCheckBox chckDeleteProfile;
        protected xcCheckBox chckAlerts;
        protected xcCheckBox chkBackup;
        protected xcCheckBox chckDelMySites;
        protected xcCheckBox chkRemoveDirectPerms;
        protected xcCheckBox chkLeaveGroupPerms;
        protected xcLabel lblUserCopyTo;
        protected xcCheckBox chckReplicate;
        protected UpdatePanel updPPL2;
        protected xcPanel pnlPickerD;
        protected PeopleEditorControl ctrlPeopleEditor2;
        protected xcCheckBox chckDeleteTarget;
        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// Reading this property writes "DeleteUser" into Properties when nothing is stored yet.
        /// After that first read, SetMode's own null check no longer fires, and the value stays
        /// until SetPageControls overwrites it.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "DeleteUser";
                }
                return (string)(Properties["TaskName"]);
            }
        }

        /// <summary>
        /// SetGroupPerm and DeleteGroupPerm share one layout: a second group picker, list/item
        /// propagation, and no people picker.
        /// </summary>
        public bool isGroupPermOperation
        {
            get
            {
                return TaskName == "SetGroupPerm" || TaskName == "DeleteGroupPerm";
            }
        }
        #endregion
        #region Events

        protected void Page_Init(object sender, EventArgs e)
        {
             // Must run before Page_Load and the schedule events, because all of them call into
             // the controller.
             controller= new xcUserMgrCtrlr(this, Master.ctrlr);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Shared first-load setup runs on every request; the branches below split
            // first-request setup from postback work.
            MenuCommon.PageLoad(this, false);
            if (!Page.IsPostBack)
            {
                Master.Selection.TreeBuilder.ShowUniqueListItemsOnly = true;
                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;
                // SetMode must run before isGroupPermOperation is read below, because it may load
                // the task name from the TASK query string.
                SetMode();                
                GrpSelection.isMainPageSelection = false;

                // For group-permission tasks the main tree works in LIST mode so that lists and
                // sites can be picked as permission targets.
                if (isGroupPermOperation)
                {
                    Master.TreeBuilderMaster.SetMode("LIST");
                    Master.Selection.TreeBuilder.trvTB.Mode = "LIST";
                    Master.Selection.TreeBuilder.QuickSearch.trv.Mode = "LIST";
                    Master.Selection.ChooseItems = true;
                    Master.Selection.TreeBuilder.trvTB.allowListsAndSites = true;
                    Master.Selection.TreeBuilder.QuickSearch.chkExpand.Visible = false;
                }

                if (TaskName == "DeleteUser")
                {
                    Master.Selection.EnableListCheckboxes = false;
                }
                // When the master page can run the task asynchronously, the generic run and cancel
                // path is used, and the local Run/Cancel handlers below are not attached.
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;
            }

            // Assigned on every request, because the field does not survive postbacks and later
            // handlers read it.
            objEditor = ctrlPeopleEditor.pplEditor;
            objEditor.SetAllowEmpty(true);

            if (!Page.IsPostBack)
            {
                // A Users query string preloads the source picker through the controller, which
                // may rewrite the value using the root type and GUID. It then sets defaults for a
                // preset deletion: delete profile on, backup and both permission options off.
                if (Request.QueryString["Users"] != null)
                {
                    string user = Request.QueryString["Users"];
                    user= controller.ProcessUsersFromRequest(user, GetRootType(), GetGuid());
                    objEditor.SetCommaSeparatedAccounts(user);
                    chckDeleteProfile.Checked = true;
                    chkBackup.Checked = false;
                    chkRemoveDirectPerms.Checked = false;
                    chkLeaveGroupPerms.Checked = false;
                }
                if (TaskName == "DeleteUser" || TaskName == "AddUser" || TaskName == "DuplicateUser" || TaskName == "AddUser2Group")
                {
                    // Stores the confirmation text on the body element through jQuery data, for
                    // client script to show before running. DeleteUser uses the longer add-on
                    // text.
                    string confirmText = xcAdminResources.ConfirmProceedWithAction;
                    if (TaskName == "DeleteUser")
                    {
                        confirmText = xcAdminResources.ConfirmProceedWithActionAddOn;
                    }
                    
                    ClientScript.RegisterClientScriptBlock(Page.GetType(),
                            "ConfirmText",
                             string.Format("$('body').data('ConfirmText', '{0}');", confirmText),
                             true);
                }
                // Group-oriented tasks open with the selection panel expanded; DeleteGroup also
                // hides the parameters panel because it has no user options.
                if (TaskName == "AddUser2Group" || TaskName == "DeleteGroup")
                {
                    myMaster.IsSelectionPanelExpanded = true;

                    if (TaskName == "DeleteGroup")
                    {
                        myMaster.showParameters = false;
                    }                                     

                }
                #region Translations
                btnView.Text = xcAdminResources.btnViewText;
                btnView.ToolTip = xcAdminResources.btnViewToolTip;
                btnViewUserReport.Text = xcAdminResources.btnViewUserReportText;
                chckAlerts.Text = xcAdminResources.chckAlertsText;
                chckAlerts.ToolTip = xcAdminResources.chckAlertsToolTip;
                chckDeleteProfile.Text = xcAdminResources.chckDeleteProfileText;
                chckDeleteProfile.ToolTip = xcAdminResources.chckDeleteProfileToolTip;
                lblUserCopyTo.Text = xcAdminResources.lblUserCopyToText;
                lblUserCopyTo.ToolTip = xcAdminResources.lblUserCopyToToolTip;
                xctxtDeleteNote.Text = xcAdminResources.xctxtDeleteNoteText;
                chckReplicate.Text = xcAdminResources.chckReplicateText;
                chckDelMySites.Text = xcAdminResources.chckDelMySitesText;
                chckDelMySites.ToolTip = xcAdminResources.chckDelMySitesToolTip;
                #endregion
            }
           
            // Handlers are attached again on every request because ASP.NET does not keep event
            // subscriptions between requests. Run and Cancel are skipped when async runs are
            // available.
            if (!myMaster.canRunAsync)
               btnCancel.Click += new EventHandler(btnCancel_Click);
            
            btnReset.Click += new EventHandler(btnReset_Click);
            if (!myMaster.canRunAsync)
                btnRun.Click += new EventHandler(btnRun_Click);

            // AfterLoad drives SetPageControls, and getParmsXML supplies the serialized task when
            // a schedule is saved.
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);

        }
        //Must enforce page triggers function after user rendering delayed in inner page
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // The selection panel hint for AddUser2Group is set here, not in Page_Load, as the
                // existing comment above explains.
                if (TaskName == "AddUser2Group")
                {
                    myMaster.setPanelImageAndText("itemSelection", "../Images/info-panel.png", xcAdminResources.Selection_AddUserToGroup);
                    
                }
            }
        }

        /// <summary>
        /// Both overloads skip a null picker, so callers can pass objEditorTo even for tasks that
        /// never create it.
        /// </summary>
        void UpdatePickerEntities(IxcPeopleEditor pEditor, List<CPUserEntity> users)
        {
            if (pEditor != null)
            {
                pEditor.UpdateUsers(users);
            }
        }
        void UpdatePickerEntities(IxcPeopleEditor pEditor, List<string> lstUsers)
        {
            if (pEditor != null)
            {
                pEditor.UpdateUsers(lstUsers);

            }
        }

        /// <summary>
        /// Picks the tree mode on the first request only: group tasks browse in USERMGMNTGROUP
        /// mode, all others in USERMGMNT. The user tasks then switch only the quick search to LIST.
        /// </summary>
        private void SetMode()
        {

            if (!Page.IsPostBack)
            {
                string mode = "USERMGMNT";

                // Loads the task from the query string only when none is stored yet; if TASK is
                // missing too, the TaskName getter later falls back to "DeleteUser".
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = Request.QueryString["TASK"];
                }

                if (TaskName == "DeleteGroup" || TaskName == "AddUser2Group")
                {
                    mode = "USERMGMNTGROUP";
                }

                TreeBuilder1.QuickSearch.SetMode(mode);
                TreeBuilder1.trvTB.Mode = mode;
                MenuCommon.GetObjectFromURL(this, false);
                if (TaskName == "AddUser" || TaskName == "DuplicateUser" || TaskName == "DeleteUser")
                {
                    Master.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                }
            }
        }

        /// <summary>
        /// ctrlstate is the task name restored from saved schedule data, or empty. On the first
        /// request it sets the task, hides every optional control, then shows the ones the task
        /// needs and restores saved values from data. On postbacks it only recomputes the title,
        /// and on every call it configures the pickers.
        /// </summary>
        private void SetPageControls(string ctrlstate)
        {
            string helpLink = "";

            string title = null;

            if (!Page.IsPostBack)
            {
                // With no saved task, the TASK query string always wins here, even over a value
                // SetMode stored; a missing or empty value falls back to "DeleteUser".
                if (string.IsNullOrEmpty(ctrlstate))
                {
                    Properties["TaskName"] = Request.QueryString["TASK"];
                    if (Properties["TaskName"] == null || TaskName == "")
                    {
                        Properties["TaskName"] = "DeleteUser";
                    }
                }
                else
                {
                    Properties["TaskName"] = ctrlstate;
                }

                Master.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
                // Only AddUser and SetGroupPerm show the permission dropdown, so only they bind
                // the permission list.
                if (TaskName == "AddUser" || TaskName == "SetGroupPerm")
                {
                    LoadSecurityList();
                }

                // Ties the schedule control to this task code and gets a fresh task ID before any
                // run or save.
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = TaskName;
                myMaster.GetNewTaskID();

                //set default visibility state
                lblUserCopyFrom.Visible = false;
                chckDeleteProfile.Visible = false;
                chckReplicate.Visible = false;
                chckLists.Visible = false;
                chckItems.Visible = false;
                chkRemoveDirectPerms.Visible = false;
                chkLeaveGroupPerms.Visible = false;
                chckItems.Enabled = false;
                chckAlerts.Visible = false;
                chckDelMySites.Visible = false;
                lblPermissions.Visible = false;
                ddlPermissions.Visible = false;
                lblSetUserGroup.Visible = false;
                lblSetUser.Visible = false;
                lblUserCopyTo.Visible = false;
                chckDeleteTarget.Visible = false; ;
                myMaster.lnkAddHelp.Visible = false;
                pnlPropagate.Visible = false;
                chckDeleteTarget.Visible = false;
                GrpSelection.Visible = false;
                lblGrpSelection.Visible = false;
                // Backup before running is offered only when SPAccessC.isClientOM is false.
                chkBackup.Visible = !SPAccessC.isClientOM;

                GetRootType();

                //turn off cancel if after selection 
                btnCancel.Visible = Master.isInSaveParametersMode;

                // data is non-null only when an existing schedule was loaded, so these lines
                // restore its saved option flags.
                if (data != null)
                {
                    chckDeleteProfile.Checked = data.blnDeleteProfile;
                    // Replicate is restored as checked only if it was saved as on and at least one
                    // target user was saved; e.g. blnReplicate true with an empty usersto list
                    // gives unchecked.
                    chckReplicate.Checked = data.blnReplicate && data.usersto != null && data.usersto.Count > 0;
                    chckAlerts.Checked = data.blnDeleteAlerts;
                    chckDelMySites.Checked = data.blnDelMySites;
                    chckLists.Checked = data.blnPropagate2Lists;
                    // chckLists_OnChange copies the lists flag onto chckItems, so the saved item
                    // flag must be applied after this call or it would be overwritten.
                    chckLists_OnChange(null, null);
                    chckItems.Checked = data.blnPropagate2Items;
                    if (chkBackup.Visible)
                    {
                        chkBackup.Checked = data.bBackupFirst;
                    }
                }
                // Group-permission setup: the second selector (GrpSelection) picks the groups,
                // while the main selection picks the lists or sites. The selector gets its own
                // node and scope names and starts from the same farm, root type and GUID as the
                // page.
                if (isGroupPermOperation)
                {
                    pnlPropagate.Visible = true;
                    chckLists.Visible = true;
                    chckItems.Visible = true;
                    lblGrpSelection.Visible = true;
                    GrpSelection.Visible = true;

                    GrpSelection.TreeBuilder.trvTB.allowMixedTypes = false;
                    GrpSelection.TreeBuilder.trvTB.Mode = "USERMGMNTGROUP";
                    GrpSelection.TreeBuilder.trResult.CheckBoxes = false;
                    GrpSelection.TreeBuilder.QuickSearch.SetMode("USERMGMNTGROUP");
                    GrpSelection.TreeBuilder.QuickSearch.chkExpand.Visible = false;

                    GrpSelection.TreeBuilder.QuickSearch.TopFarm = Actions.GetFarm(this);
                    GrpSelection.TreeBuilder.QuickSearch.TopType = Actions.GetRootType(this);
                    GrpSelection.TreeBuilder.QuickSearch.TopGuid = Actions.GetGuid(this);
                    GrpSelection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
                    GrpSelection.NodeSelectionName = "NODESELECTION15";
                    GrpSelection.CommonScopeName = "COMMONSCOPE15";
                    GrpSelection.AuxScopeSensitive = true;
                    if (TaskName == "SetGroupPerm")
                    {
                        lblPermissions.Visible = true;
                        //fill in permission data
                        ddlPermissions.Visible = true;
                    }
                    // Restores the saved permission: it selects a matching dropdown item when the
                    // text is found, or else puts the raw saved text into the dropdown when it is
                    // not null.
                    if (data != null) //from save parms
                    {
                        //fill permissions
                        if (ddlPermissions.Items.FindItemByText(data.sPermission, true) != null)
                        {
                            ddlPermissions.Items.FindItemByText(data.sPermission, true).Selected = true;
                        }
                        else if (data.sPermission != null)
                        {
                            ddlPermissions.Text = data.sPermission;
                        }

                        if (data.GrpSelectionXml != null)
                        {
                            GrpSelection.SelectionList = xcSchedule.DeserializeSelection(data.GrpSelectionXml);
                        }

                    }
                    else
                    {
                        // With no saved data, the group selector starts from the main selection.
                        GrpSelection.Refresh(myMaster.Selection.SelectionList);
                    }
                    GrpSelection.btnPicker_Click(controller.DeepSiteCollections(), null);
                    // The picked group results are cleared unless the page was opened from a
                    // schedule or with a GovPolicyId.
                    if (Page.Request.QueryString["SCHEDULE"] == null && Page.Request.QueryString["GovPolicyId"] == null)
                    {
                        GrpSelection.TreeBuilder.trResult.Nodes.Clear();
                    }

                    lblUser.Visible = false;
                    ctrlPeopleEditor.Visible = false;
                    btnView.Visible = false;
                    btnViewUserReport.Visible = false;
                    chkBackup.Visible = false;
                    chkRemoveDirectPerms.Visible = false;
                    chkLeaveGroupPerms.Visible = false;
                    Master.Selection.ReenableCheckboxes();

                }
                else if (TaskName == "DeleteUser")
                {
                    // DeleteUser shows the delete options and an optional replicate target. The
                    // target picker starts enabled only when replicate is checked, and its browse,
                    // check-names and custom-selection buttons start disabled until
                    // chckReplicate_OnChange runs.
                    SetProfileSelectionButtons(true);
                    xctxtDeleteNote.Visible = true;
                    chckDeleteProfile.Visible = true;
                    chckReplicate.Visible = true;
                    chckAlerts.Visible = true;
                    chckDelMySites.Visible = true;
                    // Deleting My Sites and alerts is not offered when SPAccessC.isClientOM is
                    // true.
                    if (SPAccessC.isClientOM)
                    {                         
                        chckDelMySites.Visible = false;
                        chckAlerts.Visible = false;
                    }
                    Master.Selection.ChooseItems = true;
                    //guiding text
                    helpLink = SPAccessC.isOnline ? Resources.Help.DelUserPermOnline : Resources.Help.DeleteUser;

                    if (data != null)
                    {
                        UpdatePickerEntities(objEditor, data.usersfrom);
                    }

                    pnlPickerD.Visible = true;
                    ctrlPeopleEditor2.pplEditor.SetEnabled(chckReplicate.Checked);
                    ctrlPeopleEditor2.ButonBrowse.Enabled = false;
                    ctrlPeopleEditor2.ButtonCheckNames.Enabled = false;
                    ctrlPeopleEditor2.ButtonCustomSelection.Enabled = false;

                    chkRemoveDirectPerms.Visible = false;
                    chkLeaveGroupPerms.Visible = true;
                }
                else if (TaskName == "DuplicateUser")
                {
                    // DuplicateUser always uses both pickers: source (copy from) and target (copy
                    // to). It can also delete the target's existing access first, restored from
                    // bDeleteBeforeDup.
                    SetProfileSelectionButtons(true);
                    Master.Selection.ChooseItems = true;
                    lblUserCopyFrom.Visible = true;
                    lblUser.Visible = false;                    
                    lblUserCopyTo.Visible = true;
                    chckDeleteTarget.Visible = true;
                    helpLink = SPAccessC.isOnline ? Resources.Help.DuplicateUserOnline : Resources.Help.DuplicateUser;

                    pnlPickerD.Visible = true;
                    chckDeleteTarget.Visible = true;
                    if (data != null)
                    {
                        UpdatePickerEntities(objEditor, data.usersfrom);
                        chckDeleteTarget.Checked = data.bDeleteBeforeDup;
                    }

                }
                else if ((TaskName == "AddUser"))
                {
                    // AddUser grants the chosen permission directly on the selected sites or
                    // lists, with optional propagation to lists and items.
                    SetProfileSelectionButtons(false);
                    chckLists.Visible = true;
                    chckItems.Visible = true;
                    lblPermissions.Visible = true;
                    ddlPermissions.Visible = true;
                    pnlPropagate.Visible = true;
                    lblSetUser.Visible = true;
                    lblUser.Visible = false;
                    //guiding text
                    helpLink = SPAccessC.isOnline ? Resources.Help.AddUserOnline : Resources.Help.AddUser;
                    Master.Selection.ChooseItems = true;
                    //setup permission text
                    if (data != null)
                    {
                        // Maps the saved permission to the canonical spelling of a known role,
                        // comparing in lower case. For example, a saved "READ" that equals
                        // xcAdminResources.Read when both are lowercased shows the resource's own
                        // spelling. Unknown names are shown as saved, and an empty one clears the
                        // dropdown.
                        var sPermission = String.IsNullOrEmpty(data.sPermission) ? string.Empty : data.sPermission.Trim(); 
                        var permissionName = string.Empty; 
                        var lowPerm = string.Empty; 

                        if (sPermission == string.Empty)
                        {
                            ddlPermissions.Text = string.Empty; 
                        }
                        else
                        {  
                            lowPerm = sPermission.ToLower(); 

                            if (lowPerm == xcAdminResources.FullControl.ToLower()) 
                                permissionName = xcAdminResources.FullControl;  
                            else if (lowPerm == xcAdminResources.Design.ToLower()) 
                                permissionName = xcAdminResources.Design;  
                            else if (lowPerm == xcAdminResources.Contribute.ToLower()) 
                                permissionName = xcAdminResources.Contribute;  
                            else if (lowPerm == xcAdminResources.Read.ToLower()) 
                                permissionName = xcAdminResources.Read;  
                            else if (lowPerm == xcAdminResources.Edit.ToLower()) 
                                permissionName = xcAdminResources.Edit;  

                            if (permissionName != string.Empty) 
                                ddlPermissions.Text = permissionName; 
                            else 
                                ddlPermissions.Text = sPermission; 

                            // Saved users are restored into the picker only when a permission name
                            // was saved; an empty permission skips this call.
                            UpdatePickerEntities(objEditor, data.usersto);
                        }

                    }

                    Master.Selection.TreeBuilder.trvTB.allowListsAndSites = true;
                }
                else if ((TaskName == "AddUser2Group"))
                {
                    SetProfileSelectionButtons(false);
                    lblSetUserGroup.Visible = true;
                    chkRemoveDirectPerms.Visible = true;
                    chkLeaveGroupPerms.Visible = false;
                    lblUser.Visible = false;
                    //guiding text
                    helpLink = SPAccessC.isOnline ? Resources.Help.AddUserToGroupOnline : Resources.Help.AddUserToGroup;
                    Master.Selection.TreeBuilder.trvTB.allowMixedTypes = false;

                    if (data != null)
                    {
                        UpdatePickerEntities(objEditor, data.usersto);
                    }

                }
                else if (TaskName == "DeleteGroup")
                {
                    // DeleteGroup works only on the selected groups, so every user-related control
                    // and the parameters panel are hidden.
                    Master.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
                    //guiding text
                    helpLink = Resources.Help.DeleteGroup;
                    lblUser.Visible = false;
                    ctrlPeopleEditor.Visible = false;
                    btnView.Visible = false;
                    chkBackup.Visible = false;
                    chkRemoveDirectPerms.Visible = false;
                    chkLeaveGroupPerms.Visible = false;
                    btnViewUserReport.Visible = false;
                    chkLeaveGroupPerms.Visible = false;
                    Master.hidePanelItem("itemParameters", true);

                }

                if (helpLink != "")
                {
                    myMaster.HelpLink = helpLink;
                }

                // Group tasks open the main picker straight away. checkPicker is turned off, and
                // the DeepSiteCollections setting from the controller is passed in.
                if (TaskName == "AddUser2Group" || TaskName == "DeleteGroup")
                {
                    Master.Selection.btnPicker_Click(controller.DeepSiteCollections(), null);
                    myMaster.checkPicker = false;
                }

                title = controller.GetTitle(TaskName);
                myMaster.SetTitle(title);
            }
            else
            {
                title = controller.GetTitle(TaskName);
            }

            Title = title;


            objEditor.SetValidatorEnabled(false);
            ((WebControl)objEditor).TabIndex = 100;

            // Only the two-picker tasks bind the target editor, looked up by its "pplEditor"
            // control ID; its tab index follows the source picker's index of 100.
            if (TaskName == "DuplicateUser" || TaskName == "DeleteUser")
            {
                objEditorTo = (IxcPeopleEditor)ctrlPeopleEditor2.FindControl("pplEditor");
                ((WebControl)objEditorTo).TabIndex = 180;
                objEditorTo.SetAllowEmpty(true);
                if (!Page.IsPostBack && data != null && data.usersto != null)
                {
                    UpdatePickerEntities(objEditorTo, data.usersto);
                }
            }
            if (SPAccessC.isClientOM)
            {
                btnViewUserReport.Visible = false;
            }
        }

        private void SetProfileSelectionButtons(bool showSecond)
        {
            if (!SPAccessC.isClientOM)
            {
                ctrlPeopleEditor.ButtonCustomSelection.Visible = true;
                if (showSecond)
                {
                    ctrlPeopleEditor2.ButtonCustomSelection.Visible = true;
                }
            }
        }

        //Save Parameter event handler
        void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            // Validation and packing run in the same order as btnRun_Click; e.isGood false makes
            // the schedule dialog reject the save. On success the task data and the current
            // selection are stored as two separate XML strings.
            string sUsersAccounts = GetUsers(true);
            bool bSingleWildcard = false;
            if (!ValidateInput(ref bSingleWildcard))
            {
                e.isGood = false;
                return;
            }

            //process and serialize input
            if (!SetUsrMgrData(true, sUsersAccounts,bSingleWildcard))
            {
                e.isGood = false;
                return;
            }

            string parmsXML = CoreCommon.SerializeObjectToXML(data, typeof(UsrMgrData));
            myMaster.jobSchedule.parmXML = parmsXML;
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;


        }

        //after schedule dialog explicit parameters load event;
        //on failure defaults will be applied
        protected void jobSchedule_AfterLoad(Object sender, EventArgs e)
        {
            // Cleared first, so a new schedule or a postback never reuses data from an earlier
            // load.
            data = null;
            if (!Page.IsPostBack && (myMaster.jobSchedule.FormMaintMode == "Update"))
            {
                string parmsXML = myMaster.jobSchedule.parmXML;
                // Parameters saved in the older UsrMgrDataMirror format are converted through
                // PreProcessPreviousDataFormat; anything else is deserialized directly as
                // UsrMgrData.
                if (parmsXML.Contains("UsrMgrDataMirror"))
                {
                    data = CoreCommon.PreProcessPreviousDataFormat<galsaRio.Logic.UsrMgrDataMirror, galsaRio.Logic.UsrMgrData>(myMaster.jobSchedule.scheduleData);
                }
                else
                {
                    data = CoreCommon.DeserializeXMLToObject<UsrMgrData>(parmsXML);
                }
            }

            // remove all selections that are not in home farm
            if (Request.QueryString["Users"] != null && Request.QueryString["Users"] == "AllDeleted" && TaskName == "DeleteUser")
            {
                List<PTTreeNode> newList = new List<PTTreeNode>();
                foreach (PTTreeNode ptNode in myMaster.Selection.SelectionList)
                {
                    if (SPAccessC.IsHomeFarm(ptNode.FARMGUID))
                    {
                        newList.Add(ptNode);
                    }
                }
                myMaster.Selection.Refresh(newList);
            }

            // A saved task name takes priority in SetPageControls; an empty string makes it use
            // the query string instead.
            string taskname = data == null ? string.Empty : data.TaskName;

            SetPageControls(taskname);
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Stops when the master page's generic validation has failed.
            if (!myMaster.GenericallyValidated)
            {
                return;
            }

            string sUsersAccounts = GetUsers(true);
            // GetUsers returns an empty string both for no users and for failed picker validation.
            // Both stop the run, except for tasks that need no users.
            if (sUsersAccounts == string.Empty && TaskName != "DeleteGroup" && !isGroupPermOperation) // in case of delete group field can be empty
            {
                return;
            }
            bool bSingleWildcard = false;
            if (!ValidateInput(ref bSingleWildcard))
            {
                return;
            }
            //process and serialize input
            if (!SetUsrMgrData(true, sUsersAccounts, bSingleWildcard))
            {
                return;
            }
            //actual call                
            try
            {
                // The local named data holds the run result, so the saved parameters are passed
                // explicitly as this.data.
                ActionDataHolder data = CPUserMgr.RunSync(isGroupPermOperation, TaskName, myMaster.TaskID, GetGuid(), GetRootType(), sUsersAccounts, this.data);

                SetStatus(MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN);

            }
            catch (Exception ex)
            {
                SetStatus(CoreCommon.GetExceptionString(ex));
            }
            // The results panel is shown and Run is hidden on both success and failure; Reset
            // shows Run again.
            myMaster.showRunResults();
            btnRun.Visible = false;
        }



        /// <summary>
        /// The controller checks both pickers, their profile-property selections, the replicate
        /// flag and the permission text. Failure is judged only by whether AlertMsgs has entries
        /// afterwards, and the alerts are shown against the Run button.
        /// </summary>
        private bool ValidateInput(ref bool bSingleWildcard)
        {
            WebControl failControl = null;
            controller.ValidateInput(ref bSingleWildcard, objEditor, objEditorTo, ctrlPeopleEditor.ProfilePropSelection.Value, 
                ctrlPeopleEditor2.ProfilePropSelection.Value, chckReplicate.Checked, ddlPermissions.Text);

            if (AlertMsgs.Count > 0)
            {
                this.SetAlertProperties(btnRun, myMaster.updButtons, failControl);
                return false;
            }
            return true;
        }

        #region Async Run

        /// <summary>
        /// Runs the task only when the client sends the argument "Yes". This path calls neither
        /// ValidateInput nor GenericallyValidated, and passes false as the wildcard flag to
        /// SetUsrMgrData.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument == "Yes")
            {

                string sUsersAccounts = GetUsers(true);
                if (sUsersAccounts == string.Empty && TaskName != "DeleteGroup" && !isGroupPermOperation) // in case of delete group field can be empty
                {
                    return;
                }
                //process and serialize input
                if (!SetUsrMgrData(true, sUsersAccounts,false))
                {
                    return;
                }
                //actual call                 
                try
                {
                    ActionDataHolder result = Belvovan.Core.OuterModel.Operations.CPUserMgr.RunSync(isGroupPermOperation, TaskName, myMaster.TaskID, GetGuid(), GetRootType(), sUsersAccounts, this.data);

                    SetStatus(MenuCommon.GetActionStatus(result) + " " + xcAdminResources.REPORTGEN);

                }
                catch (Exception ex)
                {
                    SetStatus(CoreCommon.GetExceptionString(ex));
                }
                
                myMaster.showRunResults();
                btnRun.Visible = false;
            }
        }

        #endregion

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancels by task ID, so it affects the run started under the current myMaster.TaskID.
            new ProgressMonitor().Cancel(myMaster.TaskID);
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            Reset();
        }

        protected void btnHide_Click(object sender, EventArgs e)
        {
            ToggleReport("", false);            
        }

        /// <summary>
        /// Opens a user report for the names in the source picker. When the picker text is empty
        /// and has not been validated yet, it shows a no-match alert and triggers validation
        /// instead of opening anything.
        /// </summary>
        protected void btnView_Click(object sender, EventArgs e)
        {
            bool showAsDlg = false;

            string users = objEditor.GetUsers(false);

            if (users == string.Empty)
            {
                if (!objEditor.isValidated)
                {
                    AlertMsgs.Add(xcAdminResources.NoExactUserMatchWasFound);
                    objEditor.ValidateUsers();
                    updPPL1.Update();
                    this.SetAlertProperties(btnRun, myMaster.updButtons, null);
                    return;
                }
            }

            string cmdName = ((xcButton)sender).CommandName;
            // The controller builds the URL and decides through showAsDlg whether it opens as a
            // drill-down dialog or in the inline report frame; a null URL means there is nothing
            // to show.
            string url = controller.GetViewURL(ref showAsDlg, users, cmdName, ctrlPeopleEditor.ProfilePropSelection.Value.Trim(), objEditor, Request.QueryString["DASHBOARD"], GetRootType(), GetGuid());
            if (url == null) return;
            
            if (showAsDlg)
            {
                ScriptManager.RegisterClientScriptBlock(btnView, typeof(xcButton), "ViewReportLink", "OpenURLasNewDrillDown('" + url + "','')", true);
            }
            else
            {
                ToggleReport(url, true);
            }
        }

        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // A new selection changes which roles are available, so the permission list is rebound
            // and its panel refreshed on postbacks for the two tasks that show it.
            if (Page.IsPostBack)
            {
                if (TaskName == "AddUser" || TaskName == "SetGroupPerm")
                {
                    LoadSecurityList();
                    updDirectPerm.Update();
                }
            }
            ctrlPeopleEditor.xcReport_Reload();
            ctrlPeopleEditor2.xcReport_Reload();
        }

        protected void LoadSecurityList()
        {
            // The text and value column names are set on the first request only, and the data is
            // rebound on every call.
            if (!Page.IsPostBack)
            {
                ddlPermissions.DataTextField = "PERMISSION";
                ddlPermissions.DataValueField = "PERMVALUE";
            }

            DataTable roles = controller.LoadSecurityList();

            ddlPermissions.DataSource = roles;
            ddlPermissions.DataBind();

        }

        protected void chckReplicate_OnChange(object sender, EventArgs e)
        {
            // Enables all target-picker controls only while replicate is checked, and on every
            // toggle clears users already entered in the target picker.
            ctrlPeopleEditor2.pplEditor.SetEnabled(chckReplicate.Checked);
            ctrlPeopleEditor2.ButonBrowse.Enabled = chckReplicate.Checked;
            ctrlPeopleEditor2.ButtonCheckNames.Enabled = chckReplicate.Checked;
            ctrlPeopleEditor2.ButtonCustomSelection.Enabled = chckReplicate.Checked;
            // clear text if toggled to null
            if (objEditorTo != null)
            {
                objEditorTo.UpdateUsers(new ArrayList());
            }
        }

        //default behavior for item propagation modes based on UserMgmnt spec
        protected void chckLists_OnChange(object sender, EventArgs e)
        {
            // Propagating to lists turns off picking lists and sites directly, so the selection
            // stays at site level; the items option is enabled and checked together with the lists
            // option.
            Master.Selection.TreeBuilder.trvTB.allowListsAndSites = !chckLists.Checked;
            chckItems.Enabled = chckLists.Checked;
            chckItems.Checked = chckLists.Checked;
            updLists.Update();
        }


        protected void ToggleReport(string sUrl, bool show)
        {
            myMaster.ToggleReport(sUrl, show);
        }

        /// <summary>
        /// Returns the picked accounts as one string, or "" when validation failed, so callers
        /// treat empty as a stop signal. When neither the source picker nor its profile-property
        /// selection has a value, the source picker is validated to show the error.
        /// </summary>
        private string GetUsers(bool blnRun)
        {
            bool validationFailed = false;

            // DeleteUser and DuplicateUser read the source picker with false; all other tasks pass
            // true.
            string objSelectionString = objEditor.GetUsers(((TaskName == "DeleteUser" || TaskName == "DuplicateUser") ? false : true));
            if (objSelectionString == string.Empty && ctrlPeopleEditor.ProfilePropSelection.Value == string.Empty)
            {
                objEditor.ValidateUsers();
                updPPL1.Update();
                validationFailed = true;
            }

            string strTargetSelectionString = string.Empty;

            if (objEditorTo != null)
            {
                // The target picker counts only for DuplicateUser, or for DeleteUser with
                // replicate checked. When blnRun is false its users are appended after a ";". When
                // blnRun is true and both the target and its profile selection are empty,
                // validation fails.
                if ((TaskName == "DuplicateUser") || (TaskName == "DeleteUser" && chckReplicate.Checked))
                {
                    strTargetSelectionString = objEditorTo.GetUsers(blnRun);
                    if (strTargetSelectionString != "" && (!blnRun))
                    {
                        objSelectionString = (objSelectionString) + ";" + strTargetSelectionString;
                    }
                    else if (strTargetSelectionString == string.Empty && ctrlPeopleEditor2.ProfilePropSelection.Value == string.Empty && blnRun)
                    {
                        objEditorTo.SetValidatorEnabled(true);                       
                        objEditorTo.ValidateUsers();
                        updPPL2.Update();
                        validationFailed = true;
                    }
                }
            }

            // With SPAccessC.isClientOM true, both picker panels are refreshed on every call.
            if (SPAccessC.isClientOM)
            {
                updPPL1.Update();
                updPPL2.Update();
            }

            return validationFailed ? "" : objSelectionString;
        }


        /// <summary>
        /// Returns the page to its blank state for the current task: options, pickers, status,
        /// report and trees are cleared, and a new task ID is taken. The visibility rules mirror
        /// those in SetPageControls.
        /// </summary>
        private void Reset()
        {
            ctrlPeopleEditor.ProfilePropSelection.Value = string.Empty;
            ctrlPeopleEditor2.ProfilePropSelection.Value = string.Empty;
            chckDelMySites.Checked = false;
            ddlPermissions.Text = "";
            ddlPermissions.SelectedIndex = -1;
            btnRun.Visible = true;
            btnCancel.Visible = Master.isInSaveParametersMode;
            chkBackup.Checked = false;
            chckDeleteTarget.Checked = false;
            chkRemoveDirectPerms.Checked = false;
            chkLeaveGroupPerms.Checked = false;
            // View and backup apply only to user tasks; removing direct permissions applies only
            // to AddUser2Group, and leaving group permissions only to DeleteUser.
            btnView.Visible = !isGroupPermOperation && TaskName != "DeleteGroup";
            chkBackup.Visible = !isGroupPermOperation && TaskName != "DeleteGroup" && !SPAccessC.isClientOM;
            chkRemoveDirectPerms.Visible = !isGroupPermOperation && TaskName == "AddUser2Group";
            chkLeaveGroupPerms.Visible = !isGroupPermOperation && TaskName == "DeleteUser";
            btnViewUserReport.Visible = btnView.Visible;
            objEditor.UpdateUsers(new ArrayList());
            if (objEditorTo != null)
                objEditorTo.UpdateUsers(new ArrayList());
            myMaster.GetNewTaskID();
            SetStatus("");


            chckItems.Checked = false;
            chckLists.Checked = false;
            chckItems.Enabled = false;
            if (SPAccessC.isClientOM)
            {
                btnViewUserReport.Visible = false;
            }
            if (!SPAccessC.isClientOM)
            {
                // Outside client OM, a full TreeBuilder reset is used unless the tree is in group
                // mode with deep site collections, which uses QuickReset. Group tasks also clear
                // their picked nodes and selection list and reopen the picker.
                if (TreeBuilder1.QuickSearch.trv.Mode != "USERMGMNTGROUP" || !controller.DeepSiteCollections()) // in group selectionmode qs reset affects result target
                {
                    TreeBuilder1.Reset();
                     if (TaskName == "AddUser2Group" || TaskName == "DeleteGroup")
                     {
                         TreeBuilder1.QuickSearch.tvQS.UnselectAllNodes();
                         TreeBuilder1.trvTB.cleanTree(TreeBuilder1.trResult);
                         myMaster.Selection.btnPicker_Click(controller.DeepSiteCollections(), null);
                         TreeBuilder1.ClearTargetMenu();
                         myMaster.Selection.SelectionList.Clear();
                     }
                }
                else
                {
                    if (TreeBuilder1.QuickSearch.trv.Mode == "USERMGMNTGROUP" && controller.DeepSiteCollections())
                        TreeBuilder1.QuickReset();
                }
            }
            else
            {
                // Under client OM, the QuickReset condition is always true, since isClientOM holds
                // in this branch.
                if (TreeBuilder1.QuickSearch.trv.Mode == "USERMGMNTGROUP" && controller.DeepSiteCollections() || SPAccessC.isClientOM)
                    TreeBuilder1.QuickReset();
            }

            if (TaskName == "DeleteUser")
            {
                chckReplicate.Checked = false;
                lblUserCopyTo.Visible = false;
                chckDeleteTarget.Visible = false;
                chckDeleteProfile.Checked = false;
                chckAlerts.Checked = false;
                if (objEditorTo != null)
                {
                    ctrlPeopleEditor2.SetAllEnabled(false);
                }
            }

            //limit QuickSearch to the site URL
            if (Actions.GetRootType(this) == "SITE")
            {
                // Takes the text between the last "(" and the last ")" of the site's display name;
                // for example "Docs (abc)" gives "abc". That text then limits quick search. The
                // quick search is left unchanged when either bracket is missing.
                string sURL = SPDataAccess.GetNameByGuid(Actions.GetRootType(this), Actions.GetGuid(this), "");
                int startpos = sURL.LastIndexOf(")");
                int endpos = sURL.LastIndexOf("(");
                string URL = "";
                if (endpos > -1 && startpos > -1)
                {
                    URL = sURL.Substring(endpos + 1, startpos - endpos - 1);
                    TreeBuilder1.QuickSearch.SetURL(URL);
                    TreeBuilder1.QuickSearch.UpdateVisuals();
                }
            }
            // The group selector for permission tasks is cleared the same way as the main tree for
            // group tasks.
            if (isGroupPermOperation)
            {
                GrpSelection.TreeBuilder.QuickSearch.tvQS.UnselectAllNodes();
                GrpSelection.TreeBuilder.trvTB.cleanTree(GrpSelection.TreeBuilder.trResult);
                GrpSelection.btnPicker_Click(controller.DeepSiteCollections(), null);
                GrpSelection.TreeBuilder.ClearTargetMenu();
                GrpSelection.SelectionList.Clear();
            }
            // Partial-update panels are refreshed only for the areas this task uses.
            UpdatePanel2.Update();
            if (TaskName == "AddUser")
            {
                updDirectPerm.Update();
            }

            if (TaskName == "DeleteUser")
            {
                updPPL2.Update();
            }
            ToggleReport("", false);
        }

        public void SetStatus(string msg)
        {
            myMaster.SetStatus(msg);
        }

        private string GetRootType()
        {
            return Actions.GetRootType(this);
        }

        private string GetGuid()
        {
            return Actions.GetGuid(this);
        }
        #region Public methods: IUserMgrView

        public bool SetUsrMgrData(bool blnRun, string sUsersAccounts, bool bSingleWildcard)
        {
            // Collects every option control's state, including whether replicate is visible, and
            // lets the controller build or refresh data by ref. A false result means the input was
            // rejected.
            return controller.SetUsrMgrData(ref data, objEditor, objEditorTo, blnRun, sUsersAccounts, bSingleWildcard, chckDelMySites.Checked, chckDeleteProfile.Checked,
                chckReplicate.Visible, chckReplicate.Checked, chckAlerts.Checked, chckItems.Checked, chkRemoveDirectPerms.Checked,
                chckLists.Checked, ddlPermissions.Text, chkBackup.Checked, chckDeleteTarget.Checked, chkLeaveGroupPerms.Checked);
        }

        public bool GetAndValidateSites(UsrMgrData data)
        {
            // A new group map is filled by GetSelectedSites alongside the returned web GUIDs; an
            // empty map or an empty GUID list counts as no valid selection, shows the NoSites
            // alert and returns false.
            data.groups = new SerializableDictionary<Guid, List<int>>();
            data.webguids = TreeBuilder1.trvTB.GetSelectedSites(data.groups);

            if (data.groups.Count == 0 || data.webguids.Count == 0)
            {
                ShowSelectionOnError = true;
                MenuCommon.PopupAlert(xcAdminResources.NoSites, TreeBuilder1.btnDelete);
                TreeBuilder1.Refresh4Popup();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the source picker's profile-property selection first, and then marks data as
        /// source-driven, so data must already be set. It falls back to the target picker. The
        /// value is split on ":", e.g. "Department:Sales" gives two parts, and null is returned
        /// when neither picker has one.
        /// </summary>
        public string[] GetProfilePropertyValues()
        {
            PeopleEditorControl control = null;
            if (ctrlPeopleEditor.ProfilePropSelection.Value.ToString() != string.Empty)
            {
                data.isSrcPickerUsedProfileSelection = true;
                control = ctrlPeopleEditor;
            }
            else if (ctrlPeopleEditor2.ProfilePropSelection.Value.ToString() != string.Empty)
            {
                control = ctrlPeopleEditor2;
            }

            if (control != null)
            {
                return control.ProfilePropSelection.Value.Split(':');
            }
            return null;
        }

        /// <summary>
        /// Group picks come from the secondary selector's result tree; the main-tree variant below
        /// reads the master page's tree.
        /// </summary>
        public List<PTTreeNode> GetGroupSelection()
        {
            return GrpSelection.TreeBuilder.trvTB.GetPickerSelection(GrpSelection.TreeBuilder.trResult);
        }

        public List<PTTreeNode> GetMainGroupSelection()
        {
            return TreeBuilder1.trvTB.GetPickerSelection(TreeBuilder1.trResult);
        }

        public List<Guid> GetWebGuids(Dictionary<Guid, List<int>> groups)
        {
            return TreeBuilder1.trvTB.GetSelectedSites(groups);
        }
        #endregion

        #endregion

        #region ISyncAsync execution mode
        /// <summary>
        /// Callback shape that takes a task ID string.
        /// </summary>
        public delegate void TaskRun(string taskID);
        #endregion
        
    }
}
