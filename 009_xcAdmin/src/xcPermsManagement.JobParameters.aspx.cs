/*
 * Sets up the permissions-management page, responds to menu and tab clicks, and turns the chosen
 * task plus the form's control values into a scheduled job in scheduleData. Clicks on rmWhatToDo
 * record SelectedParent/SelectedChild and go through CallSubItemsScreens, which sets the title,
 * the tabs and the visible page view. ValidateForm checks the current task before
 * PopulateJobContract reads it. PopulateJobContract then branches to either a report job or an
 * action job. For actions, GetParamXmlForAction serializes either DupOrRestorePermParameters or
 * UsrMgrData built from the selectors and checkboxes. These steps share ctrlr, scheduleData,
 * rptObj and the actionxref mapping from menu values to task names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.Lib;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using quaveRex.Logic.CommonProcessing;
using cpPresenter.Presenter;
using cpPresenter.IView;
using System.ServiceModel;
using System.Diagnostics;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using System.DirectoryServices.AccountManagement;
using Belvovan.SPAccessCore;

namespace xcAdmin
{
    public partial class xcPermsManagement : xcPage, IPermsMgrView, xcIView
    {

        /// <summary>
        /// Does its work only on the first request, not on postbacks. It reads the Mode query
        /// string, resolves the current user, configures every tree selector, loads group lists,
        /// builds help links and loads the task menu.
        /// </summary>
        public void InitializeControls()
        {
            if (!IsPostBack)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InitializeControls", CoreCommon.NavigationSwitch);
                
                // The comparison is done after ToLower, so "SiteAdmin" and "siteadmin" both switch
                // to site-admin mode. When Mode is absent, isSiteAdminMode keeps whatever value it
                // already had.
                if (Request.QueryString["Mode"] != null)
                    isSiteAdminMode = String.Equals(Request.QueryString["Mode"].ToLower(), "siteadmin");

                if (isSiteAdminMode)
                    SiteAdminSelection = GetSiteAdminSelection();
                else
                    SiteAdminSelection = GetFarmSelection();

                // UserName must be set before the next line, because the user id is looked up from
                // this de-claimed name.
                ctrlr.UserName = CoreSPCompatible.DeClaimName(Belvovan.SPAccessAdmin.SPAccessA.GetUserName());
                ctrlr.UserId = CommonC.GetUserId(ctrlr.UserName);

                //MASTER PAGE
                Master.CurrrentLoggedInUser = ctrlr.UserName;

                //Setup Selector //
                Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
                Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";

                Selection.DisableAllButtons(false);

                //Change Permission Selector
                //-------------------------
                ChangeSelection.SourceTitle = xcAdminResources.AvailableItems;
                ChangeSelection.DestinationTitle = xcAdminResources.SelectedItems;

                ChangeSelection.QuickSearch.SetMode("USERMGMNT");
                // The quick-search tree and the tree builder of ChangeSelection get the same two
                // restrictions (no mixed types, minimumRank 3), so both ways of picking apply the
                // same rule.
                ChangeSelection.QuickSearch.trv.allowMixedTypes = false;
                ChangeSelection.QuickSearch.trv.minimumRank = 3;

                ChangeSelection.trvTB.Mode = "USERMGMNT";
                ChangeSelection.trvTB.allowMixedTypes = false;
                ChangeSelection.trvTB.minimumRank = 3;

                //Add Group Selector
                //-------------------------

                GrpSelection.SourceTitle = xcAdminResources.AvailableItems;
                GrpSelection.DestinationTitle = xcAdminResources.SelectedItems;

                // Group selectors use the USERMGMNTGROUP mode and an empty AvailableOnlySites
                // list, and their expand checkbox is hidden.
                GrpSelection.QuickSearch.SetMode("USERMGMNTGROUP");
                GrpSelection.QuickSearch.trv.allowMixedTypes = false;
                GrpSelection.QuickSearch.chkExpand.Visible = false;
                GrpSelection.QuickSearch.AvailableOnlySites = new List<Guid>();


                GrpSelection.trvTB.Mode = "USERMGMNTGROUP";
                GrpSelection.trvTB.allowMixedTypes = false;
                // Checkboxes are turned off on the result tree; the picked groups are read later
                // through trvTB.GetPickerSelection(trResult).
                GrpSelection.trResult.CheckBoxes = false;
                //--------

                DeleteGrpSelection.SourceTitle = xcAdminResources.AvailableItems;
                DeleteGrpSelection.DestinationTitle = xcAdminResources.SelectedItems;

                DeleteGrpSelection.QuickSearch.SetMode("USERMGMNTGROUP");
                DeleteGrpSelection.QuickSearch.trv.allowMixedTypes = false;
                DeleteGrpSelection.QuickSearch.chkExpand.Visible = false;
                DeleteGrpSelection.QuickSearch.AvailableOnlySites = new List<Guid>();


                DeleteGrpSelection.trvTB.Mode = "USERMGMNTGROUP";
                DeleteGrpSelection.trvTB.allowMixedTypes = false;
                DeleteGrpSelection.trResult.CheckBoxes = false;

                //Duplicate Selector
                //-------------------------
                DupSiteSelection.SourceTitle = xcAdminResources.AvailableItems;
                DupSiteSelection.DestinationTitle = xcAdminResources.SelectedItems;

                DupSiteSelection.QuickSearch.SetMode("USERMGMNT");
                DupSiteSelection.trvTB.Mode = "USERMGMNT";

                // Group data is loaded before ResetScreenControls runs, so the reset works with
                // populated lists.
                GetAllMasterGroups();
                LoadSPGroupsToShowList();

                this.ResetScreenControls(false);

                updTabStrip.Update();
                SetTitle("");
                Master.canCancel = true;


                // Each help link is a javascript: URL that passes a help resource string, in
                // single quotes, to OpenHelpEx on the client.
                lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.PermissionsManagement + "');";
                lnkHelp.Visible = true;
                this.lnkHelpWhatToDo.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabWhatToDo + "');";
                this.lnkHelpSelection.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabSelection + "');";
                this.lnkHelpUsers.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabUsers + "');";
                this.lnkHelpGroups.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabGroups + "');";
                this.lnkHelpMasterGroups.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabMasterGroups + "');";
                this.lnkHelpMemberGroups.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabMemberGroups + "');";
                this.lnkHelpSummary.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabSummary + "');";

                // The controller's navigation XML fills the task menu whose clicks are handled by
                // rmWhatToDo_ItemClick.
                rmWhatToDo.LoadXml(ctrlr.GetNavigationMenu());

            }
        }

        #region IPermsMgrView

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        public bool SetPermsionTaskData()
        {
            return true;
        }

        /// <summary>
        /// Always returns the three keys ControlName, ControlValue and ControlText. For an unknown
        /// control name, or a dropdown with nothing selected, the value and text stay empty
        /// strings. The switch is case-sensitive, so the second case matches only "drpCompPermsto"
        /// with a lowercase t. Example: "drpCompPermsFrom" with selected value "5" gives
        /// ControlValue "5" and the text of lblCompPermsFrom.
        /// </summary>
        public PropertyDict GetControlValues(string controlname)
        {
            PropertyDict retVal = new PropertyDict();
            string controlValue = "", controlText = "";
            switch (controlname)
            {
                case "drpCompPermsFrom":
                    if (drpCompPermsFrom.SelectedIndex > -1)
                    {
                        controlValue = drpCompPermsFrom.SelectedValue;
                        controlText = lblCompPermsFrom.Text;
                    }
                    break;

                case "drpCompPermsto":
                    if (drpCompPermsto.SelectedIndex > -1)
                    {
                        controlValue = drpCompPermsto.SelectedValue;
                        controlText = lblCompPermsTo.Text; ;
                    }
                    break;
            }

            retVal.Add("ControlName", controlname);
            retVal.Add("ControlValue", controlValue);
            retVal.Add("ControlText", controlText);

            return retVal;
        }
        #endregion

        #region ISelectionBase MEMBERS
        /// <summary>
        /// Get the Root Type for the Tree Traversal from the Selected Context
        /// </summary>
        /// <returns></returns>
        public string GetRootType()
        {
            // Delegates to Actions, passing this page as the selection context.
            return Actions.GetRootType(this);
        }
        #endregion

        #region ISelectionBase MEMBERS
        /// <summary>
        /// Get the Guid from the Selected Context
        /// </summary>
        /// <returns></returns>
        public string GetGuid()
        {
            return Actions.GetGuid(this);
        }
        #endregion

        #region Internal Support Functions

        /// <summary>
        /// Populate the Job Scope and Parms for XC JobControl
        /// </summary>
        protected void PopulateJobContract()
        {
            // taskData[0] is treated as the task group (the parent menu value) and taskData[1] as
            // the task. With no task, scheduleData is left untouched. Within the action groups,
            // only the seven listed tasks fill scheduleData; any other task leaves it unchanged.
            List<string> taskData = GetCurrentTask();
            if (taskData.Count <= 0) return;

            string taskGroup = taskData[0];
            string task;

            switch (taskGroup)
            {
                case "rbReportOnPerms":
                    PropertyDict reportData = DetermineReportNameFromSelection(taskData[1]);
                    // For reports, ReportName serves both to set up the report object and, below,
                    // as the job code.
                    rptObj = SetupReportObject(reportData["ReportName"].ToString(), reportData["ReportFileName"].ToString());
                    scheduleData.sUser = SPAccessC.GetUserName();
                    scheduleData.nUserId = CommonC.GetUserId(scheduleData.sUser);
                    scheduleData.sParmXml = rptObj.turnReportHashtableIntoXML();
                    scheduleData.sJobScopeXml = xcSchedule.SerializeSelection(rptObj.rptSrvc.selection);
                    scheduleData.sJobCode = reportData["ReportName"].ToString();
                    scheduleData.sJobType = "Report";
                    break;

                case "rbMangeSitePerms":
                case "rbGrantPermChanges":
                case "rbRemovePerms":
                    task = taskData[1];
                    switch (task)
                    {
                        case "DupSiteSecurity":
                        case "DupPermsFromUser":
                        case "DirectUserPerms":
                        case "DelUserPerms":
                        case "AddUsersToSPGroup":
                        case "DelSPGroupPerms":
                        case "DelSPGroup":
                            // The scope defaults to the main selection. AddUsersToSPGroup and
                            // DelSPGroup instead use the groups picked in their own group
                            // selector.
                            List<PTTreeNode> jobList = Selection.SelectionList;

                            if(task == "AddUsersToSPGroup")
                            {
                                jobList = GrpSelection.trvTB.GetPickerSelection(GrpSelection.trResult);

                            }
                            if (task == "DelSPGroup")
                            {
                                jobList = DeleteGrpSelection.trvTB.GetPickerSelection(DeleteGrpSelection.trResult);
                            }

                            scheduleData.sUser = SPAccessC.GetUserName();
                            scheduleData.nUserId = CommonC.GetUserId(scheduleData.sUser);
                            // Parameter XML and job code are both keyed by the menu value;
                            // actionxref is the same mapping GetParmValuesForUserMgr uses to
                            // derive its TaskName.
                            scheduleData.sParmXml = GetParamXmlForAction(taskData[1]);
                            scheduleData.sJobScopeXml = xcSchedule.SerializeSelection(jobList);
                            scheduleData.sJobCode = actionxref[taskData[1]];
                            scheduleData.sJobType = "Action";
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns an empty list unless the chosen groups' sites are non-empty and at least one
        /// node of the main selection is missing from them; in that case it returns those group
        /// sites. Example: selection {A,B} and group sites {A,C} give {A,C}, while selection {A}
        /// gives an empty list. Any GroupTask other than the three named leaves groupSiteNodes
        /// empty.
        /// </summary>
        protected List<PTTreeNode> DetermineIfNewSelectionListNeeded(string GroupTask)
        {
            List<PTTreeNode> newJobList = new List<PTTreeNode>();
            List<PTTreeNode> groupSiteNodes = new List<PTTreeNode>();
            
            //Setup common scope
            SetCommonScope();
            // SetCommonScope must run first so this property holds the common scope. The as-cast
            // yields null if the stored value is not a PTTreeNode.
            PTTreeNode common = ParentPage.Properties[SelectionCtrlr.CommonScope] as PTTreeNode;

            if (GroupTask == "AddUsersToSPGroup")
            {
                groupSiteNodes = GetSelectSitesForSelectedGroups(GrpSelection.trvTB.FarmNodes, common);

            }
            else if (GroupTask == "DelSPGroupPerms" || GroupTask == "DelSPGroup")
            {
                groupSiteNodes = GetSelectSitesForSelectedGroups(DeleteGrpSelection.trvTB.FarmNodes, common);
            }

            if (groupSiteNodes.Count > 0)
            {
                //if any "scope node" does not appear in groupSiteNodes then we need to use groupSiteNodes
                //as the job list because it means those sites were never selected
                bool fScopeMismatch = false;
                foreach (PTTreeNode scopeNode in Selection.SelectionList)
                {
                    if (groupSiteNodes.Where(groupSiteNode => scopeNode == groupSiteNode).FirstOrDefault() == null)
                    {
                        fScopeMismatch = true;
                    }
                }

                if (fScopeMismatch)
                {
                    newJobList = groupSiteNodes;
                }
            }
            
            return newJobList;
        }

        /// <summary>
        /// Only DupSiteSecurity and the six user/group actions produce XML. For any other action
        /// parmXml stays empty, and indexing its first character throws.
        /// </summary>
        protected string GetParamXmlForAction(string action)
        {
            string parmXml = "";

            switch (action)
            {
                case "DupSiteSecurity":
                    parmXml = CoreCommon.SerializeObjectToXML(GetParmValuesForDupSite(), typeof(DupOrRestorePermParameters));
                    break;

                case "AddUsersToSPGroup":
                case "DupPermsFromUser":
                case "DirectUserPerms":
                case "DelUserPerms":
                case "DelSPGroupPerms":
                case "DelSPGroup":
                    parmXml = CoreCommon.SerializeObjectToXML(GetParmValuesForUserMgr(action), typeof(UsrMgrData));
                    break;
            }

            // When the serialized text does not start with '<', exactly one leading character is
            // removed so the result starts at the markup.
            if (parmXml[0] != '<')
            {
                parmXml = parmXml.Remove(0, 1);
            }

            return parmXml;

        }


        /// <summary>
        /// Check selections, sites for Users and return True/False
        /// </summary>
        /// <param name="data">Return Data of Sites array for the Destination</param>
        /// <returns>true/false</returns>
        protected bool GetAndValidateSites(UsrMgrData data, string TaskName)
        {
            data.groups = new SerializableDictionary<Guid, List<int>>();
            
            switch (TaskName)
            {
                case "AddUser2Group":
                    data.webguids = GrpSelection.trvTB.GetSelectedSites(data.groups);
                    break;

                case "DeleteGroup":
                    data.webguids = DeleteGrpSelection.trvTB.GetSelectedSites(data.groups);
                    break;
                default:
                    data.webguids = Selection.TreeBuilder.trvTB.GetSelectedSites(data.groups);
                    break;

            }
            if (data.groups.Count == 0 || data.webguids.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps only nodes whose type is "GROUP" and whose GroupId is non-zero. Order and
        /// duplicates are kept as in the input.
        /// </summary>
        public List<int> GetGroupsID(List<PTTreeNode> grpSelections)
        {
            List<int> groupIdList = new List<int>();

            foreach (PTTreeNode tnode in grpSelections)
            {
                if (tnode.type == "GROUP" && tnode.GroupId != 0)
                {
                    groupIdList.Add(tnode.GroupId);
                }
            }

            return groupIdList;
        }

        /// <summary>
        /// Gets the param values for user manager.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        protected UsrMgrData GetParmValuesForUserMgr(string action)
        {
            UsrMgrData data = new UsrMgrData();

            // Everything below branches on the mapped task name, not on the menu value passed in.
            string TaskName = actionxref[action];

            // True only for SetGroupPerm and DeleteGroupPerm. It later forces bSingleWildcard to
            // false and makes group ids get collected.
            bool multipleUserSelection =
                    TaskName == "SetGroupPerm" || TaskName == "DeleteGroupPerm" ? true : false;

            bool someUsersSelected = false;
            bool wildCardUsed = false;

            // update if profile properties are needed
            if (ctrlr.isProfileServiceEnabled && chkSelectUsers2.Checked && drpPropertyName.SelectedIndex > -1)
            {
                data.isSrcPickerUsedProfileSelection = TaskName != "DuplicateUser" && ctrlr.isProfileServiceEnabled ? true : false;
                data.userProfilePropertyName = drpPropertyName.SelectedValue;
                if (drpPropertyValue.Items.Count > 0 && drpPropertyValue.SelectedIndex > -1)
                { data.userProfilePropertyValue = drpPropertyValue.SelectedValue; }
                else
                { data.userProfilePropertyValue = drpPropertyValue.Text; }
            }

            data.blnDelMySites = false;
            data.blnDeleteProfile = chkDeleteProfile.Checked;
            data.blnReplicate = TaskName == "DuplicateUser" || TaskName == "AddUser" ? true : false;
            data.blnDeleteAlerts = chkAlerts.Checked;

            // Setup the list to include which objects we want to work on.


            data.blnPropagate2Items = TaskName == "DeleteUser" || chkItems.Checked || rbReplacePerms.Checked ? true : false;
            data.blnPropagate2Lists = TaskName == "DeleteUser" || chkLists.Checked || rbReplacePerms.Checked ? true : false;

            // objEditor supplies the destination names. objEditorFrom is read only for
            // DuplicateUser, which takes its source users from there.
            string strUserFromNames = objEditor.GetUsers(true);
            string strUserFromNamesFrom = TaskName == "DuplicateUser" ? objEditorFrom.GetUsers(true) : "";

            // The wildcard text is appended after a ';' only when names already exist. Example:
            // "a;b" plus "x*" gives "a;b;x*", and an empty list plus "x*" gives "x*".
            if (chkSelectUsers3.Checked)
            {
                someUsersSelected = true;
                if (strUserFromNames.Trim().Length > 0)
                    strUserFromNames += ";";

                strUserFromNames += txtUserwc.Text;
            }

            // Store the name and pick it up later to load it to the treeview           
            string[] sourceUserNames = (TaskName == "DuplicateUser" ? strUserFromNamesFrom : strUserFromNames).Split(';');
            data.usersfrom.AddRange(sourceUserNames);

            #region Make Destination User List

            string[] userFromNamesEntries = strUserFromNames.Split(';');
            string[] userFromNamesFromEntries = strUserFromNamesFrom.Split(';');

            // usersto is rebuilt from scratch. It stays empty for DeleteUser. When the wildcard
            // box is checked, the typed text is added as an unresolved entry.
            data.usersto = new List<CPUserEntity>();
            if (TaskName != "DeleteUser")
            {
                objEditor.AddCPEntities(data.usersto, false, false);
                if (chkSelectUsers3.Checked)
                {
                    CPUserEntity det = new CPUserEntity();
                    det.Login = txtUserwc.Text;
                    det.DisplayName = txtUserwc.Text;
                    det.Description = "This entry is not found. Click for more action";
                    det.IsResolved = false;
                    det.Email = null;
                    det.PrincipalType = null;
                    det.EntityType = "";
                    data.usersto.Add(det);
                }
            }
            #endregion
            // Computed only for DuplicateUser. It is true when both name strings split into one
            // entry each, the source contains '*', and the wildcard box is checked. Example:
            // source "a*" and only "x" typed in the wildcard box give true.
            bool singleWildcard = false;
            if (TaskName == "DuplicateUser")
            {
                wildCardUsed = strUserFromNamesFrom.Contains("*") ? true : false;
                singleWildcard = userFromNamesFromEntries.Length == 1 &&
                                 userFromNamesEntries.Length == 1 &&
                                 wildCardUsed &&
                                 someUsersSelected ? true : false;
            }

            // Only AddUser2Group and DeleteGroup need explicit sites. If validation fails, data is
            // returned early without setting blnRun or TaskName.
            data.blnFullScope = TaskName != "AddUser2Group" && TaskName != "DeleteGroup";
            if (!data.blnFullScope && !GetAndValidateSites(data, TaskName)) return data;

            data.blnRun = true;

            data.sPermission = string.Empty;
            
            // Only AddUser takes a permission: the selected item's text, or the typed text.
            // SetRolesByPermission sees this value before it is lowercased.
            if (TaskName == "AddUser")
            {
                data.sPermission = ddlDirectPerms.SelectedIndex > -1 ? ddlDirectPerms.SelectedItem.Text : ddlDirectPerms.Text;
            }

            CPUserMgr.SetRolesByPermission(data);
            data.sPermission = data.sPermission.ToLower();

            List<PTTreeNode> grpSelections = new List<PTTreeNode>();
            // SetGroupPerm and AddUser2Group read GrpSelection, and DeleteGroupPerm reads
            // DeleteGrpSelection. Group ids and the selection XML are stored for every case except
            // AddUser2Group.
            if (multipleUserSelection || TaskName == "AddUser2Group")
            {
                if (TaskName == "SetGroupPerm" || TaskName == "AddUser2Group")
                {
                    grpSelections = GrpSelection.trvTB.GetPickerSelection(GrpSelection.trResult);
                }
                if (TaskName == "DeleteGroupPerm")
                {
                    grpSelections = DeleteGrpSelection.trvTB.GetPickerSelection(DeleteGrpSelection.trResult);
                }
                if (TaskName != "AddUser2Group")
                {
                    data.spGroups = GetGroupsID(grpSelections);
                    data.GrpSelectionXml = SelectionCommonA.SerializeSelection(grpSelections);
                }
            }
            // AddUser2Group scopes the job to the picked groups; every other task uses the main
            // selection.
            data.selection = TaskName == "AddUser2Group" ? grpSelections : Selection.SelectionList;

            // Backup uses a different checkbox for DuplicateUser and for DeleteUser; other tasks
            // leave bBackupFirst unset.
            if (TaskName == "DuplicateUser")
            {
                data.bBackupFirst = chkBackupPermsBeforeOp.Checked;
            }
            else if (TaskName == "DeleteUser")
            {
                data.bBackupFirst = chkBackup.Checked;
            }

            // DeleteUser never deletes before duplicating but always removes direct permissions;
            // other tasks follow rbReplacePerms.
            data.bDeleteBeforeDup = TaskName == "DeleteUser" ? false : rbReplacePerms.Checked;
            data.bRemoveDirectPerms = TaskName == "DeleteUser" || rbReplacePerms.Checked ? true : false;
            data.bLeaveGroupPerms = chkLeaveGroupPerms.Checked;
            data.bSingleWildcard = multipleUserSelection ? false : singleWildcard;

            // For AddUser2Group, propagation to lists and items depends only on the replace
            // option, overriding the values set earlier.
            if (TaskName == "AddUser2Group")
            {
                data.blnPropagate2Lists = rbReplacePerms.Checked;
                data.blnPropagate2Items = rbReplacePerms.Checked;
            }

            data.TaskName = TaskName;
            return data;
        }

        /// <summary>
        /// Gets the parm values for dup site.
        /// </summary>
        /// <returns></returns>
        protected DupOrRestorePermParameters GetParmValuesForDupSite()
        {
            // The first node of the main selection is the source, so the selection must be
            // non-empty. The targets come from the DupSiteSelection picker and are stored as
            // serialized XML, and all three inherit/leave-unique flags are fixed to false.
            DupOrRestorePermParameters retVal = new DupOrRestorePermParameters();

            List<PTTreeNode> SelectionList = Selection.SelectionList;
            List<PTTreeNode> TargetList = DupSiteSelection.trvTB.GetPickerSelection(DupSiteSelection.trResult);

            retVal.taskId = "";
            retVal.bBackupFirst = cbBackupFirst.Checked;
            retVal.bDupList = cbUniqueDupLists.Checked;
            retVal.sUser = SPAccessC.GetUserName();
            retVal.bInheritAll = false;
            retVal.bInheritNextLevel = false;
            retVal.bLeaveUnique = false;
            retVal.bReplacePerms = cbReplacePerms.Checked;
            retVal.xmlTargetSelection = xcSchedule.SerializeSelection(TargetList);

            retVal.sSelectedObjName = SelectionList[0].name;
            retVal.sSelGuid = SelectionList[0].guid.ToString();
            retVal.sSrcNodeType = SelectionList[0].type;
            retVal.sWebName = SelectionList[0].WEBNAME;
            retVal.sSrcSiteGuid = SelectionList[0].SITEGUID.ToString();
            retVal.sSrcWebGuid = SelectionList[0].WEBGUID.ToString();

            // Member handling mirrors the three radio buttons: leave, merge or replace members.
            retVal.bLeaveMembers = rbDoNotCopy.Checked;
            retVal.bMergeMembers = rbMergeMembers.Checked;
            retVal.bReplaceMembers = rbReplaceMembers.Checked;
            
            return retVal;
        }

        /// <summary>
        /// Validate the Form for Data Completeness
        /// </summary>
        /// <returns>true/false</returns>
        protected bool ValidateForm()
        {
            // taskData must have at least two entries, and both must be non-empty. When
            // ValidateTask fails, idx names the tab to switch to. The alert list is merged into
            // one message and then cleared, so old alerts are not shown again.
            int idx = -1;

            List<string> taskData = GetCurrentTask();
            if (string.IsNullOrEmpty(taskData[0]) || string.IsNullOrEmpty(taskData[1])) return false;

            if (!ValidateTask(out idx, taskData))
            {
                rmTabs.Items[idx].Selected = true;
                SetPageView(this.rmTabs.Items[idx].Value);
                this.setupControlsforPageView(this.rmTabs.Items[idx].Value);

                string consolidatedMessage = ConsolidateMessages(this.AlertMsgs);
                this.AlertMsgs = new List<string>();
                ShowMessage("", consolidatedMessage, AlertType.Alert, 0, 0);
                updTabStrip.Update();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Skips null or empty messages and joins the rest with "; &lt;br/&gt; ". Newlines become
        /// &lt;br/&gt;, carriage returns are dropped and apostrophes become &amp;#39;. Example:
        /// ["a\r\nb", "", "c'd"] gives "a&lt;br/&gt;b; &lt;br/&gt; c&amp;#39;d".
        /// </summary>
        protected string ConsolidateMessages(List<string> msgs)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string item in msgs)
            {
                if (string.IsNullOrEmpty(item)) continue;

                if (sb.Length > 0) sb.Append("; <br/> ");

                sb.Append(item.Replace("\n", "<br/>").Replace("\r", "").Replace("\'", "&#39;"));
            }

            return sb.ToString();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// A top-level item (owned by the RadMenu) sets only the parent, except
        /// rbMaintainSelections, which also becomes the child. A sub-item takes its parent values
        /// from the menu item that owns it. rbMaintainSelections resets everything and opens the
        /// Options tab if it exists; all other values go through CallSubItemsScreens.
        /// </summary>
        protected void rmWhatToDo_ItemClick(object sender, RadMenuEventArgs e)
        {
            //clear status just so there are no elements displayed
            SetStatus("");

            // save the selection one level higher
            //adding selected item when clicled header.
            SelectedChild = "";
            SelectedParent = "";
            SelectedChildText = "";
            SelectedParentText="";
            if (e.Item.Owner is RadMenu)
            {
                SelectedParent = e.Item.Value;
                SelectedParentText = e.Item.Text;
                if (SelectedParent == "rbMaintainSelections")
                {
                    SelectedChild = SelectedParent;
                }
            }
            else
            {
                // Any owner that is not the RadMenu is cast to RadMenuItem.
                RadMenuItem parentMenu = (RadMenuItem)e.Item.Owner;
                SelectedParent = parentMenu.Value;
                SelectedParentText = parentMenu.Text;
                SelectedChild = e.Item.Value;
                SelectedChildText = e.Item.Text;
            }

            // Change tabs and their visibility status
            string selected = e.Item.Value;

            if (selected == "rbMaintainSelections")
            {
                ResetAllControlsState();
                Master.ShowMaintainSelectionHelp = true;
                SetTitle(e.Item.Text);
                SetupTabsForAction();

                RadMenuItem tab = rmTabs.Items.FindItemByValue("Options");

                if (tab != null)
                {
                    tab.Selected = true;
                    SetPageView(tab.Value);
                    this.setupControlsforPageView(tab.Value);
                    updTabStrip.Update();
                }
            }
            else
            {
                Master.ShowMaintainSelectionHelp = false;
                CallSubItemsScreens(e.Item);
            }
        }

        /// <summary>
        /// Unlike rmWhatToDo_ItemClick, this handler does not update the
        /// SelectedParent/SelectedChild values.
        /// </summary>
        protected void RadMenu2_ItemClick(object sender, RadMenuEventArgs e)
        {
            CallSubItemsScreens(e.Item);
        }

        /// <summary>
        /// The first switch resets the title and tabs only for the known task values. The second
        /// maps the value to a page view, falling back to DefaultView. Example: "DelSPGroup" opens
        /// SelectGroups, while an unlisted value keeps the current title and tabs but still shows
        /// DefaultView.
        /// </summary>
        protected void CallSubItemsScreens(RadMenuItem Item)
        {
            //clear status just so there are no elements displayed
            SetStatus("");

            // Change tabs and their visibility status
            string selected = Item.Value;

            switch (selected)
            {
                case "ManageAssociations":
                case "ManageMembers":
                case "RptOrphanedDomainUsers":
                case "RptCompUserAnal":
                case "RptSPGroupAnal":
                case "RptPermChanges":
                case "RptSitePerms":
                case "RptListPerms":
                case "DupSiteSecurity":
                case "AddUsersToSPGroup":
                case "DupPermsFromUser":
                case "DirectUserPerms":
                case "DelUserPerms":
                case "DelSPGroupPerms":
                case "DelSPGroup":
                    SetTitle(Item.Text);
                    ResetControlsForTabs();
                    SetupTabsForAction();
                    break;
            }

            string pageView = "DefaultView";
            selected = Item.Value;
            switch (selected)
            {
                case "RptOrphanedDomainUsers":
                case "RptCompUserAnal":
                case "RptSPGroupAnal":
                case "RptPermChanges":
                case "RptSitePerms":
                case "RptListPerms":
                    pageView = "ReportParams";
                    break;

                case "ManageAssociations":
                case "ManageMembers":
                    pageView = "Associations";
                    break;

                case "DupSiteSecurity":
                    pageView = "Options";
                    break;

                case "AddUsersToSPGroup":
                case "DupPermsFromUser":
                case "DirectUserPerms":
                case "DelUserPerms":
                    pageView = "SelectUsers";
                    break;

                case "DelSPGroupPerms":
                case "DelSPGroup":
                    pageView = "SelectGroups";
                    break;
                default:
                    break;
            }

            ShowTabPage(pageView);
        }

        /// <summary>
        /// Any tab click switches the view; only the Results tab also loads the report from the URL
        /// held in hfReportUrl.
        /// </summary>
        protected void rmTabs_ItemClick(object sender, RadMenuEventArgs e)
        {
            //clear status just so there are no elements displayed
            SetStatus("");

            // Change tabs and their visibility status
            ShowTabPage(e.Item.Value);

            // Load any reports in the background once we have a result
            if (e.Item.Value == "Results")
            {
                ToggleReport(hfReportUrl.Value, true);
            }
        }

        #endregion

        #region utility fn

        /// <summary>
        /// Returns modelID as string if selected row else -1
        /// </summary>
        private string GetSelectedModelId()
        {
            // Returns the GROUPMGMTID cell text of the first selected grid row, or "-1" when no
            // row is selected; the loop stops after that first row.
            string strModelID = "-1";
            foreach (GridDataItem item in xcGridAssociations.SelectedItems)
            {
                strModelID = item["GROUPMGMTID"].Text;
                break;
            }
            return strModelID;
        }
        #endregion
    }
}
