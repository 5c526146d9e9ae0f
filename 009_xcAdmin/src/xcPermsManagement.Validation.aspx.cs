/*
 * Backs the validation side of the permissions-management page. It switches the group picker that
 * matches the chosen task, saves and cancels reusable scope selections, and validates each visible
 * wizard tab against the current task. It also checks people-picker and wildcard entries and
 * builds the report data object from the selection and UI values. Validators share the page's
 * AlertMsgs list: they add messages to it and usually report failure when it is non-empty, so it
 * should start empty. The Reusable* properties hold a pending save, and ParentPage.Properties
 * carries the computed common scope to report setup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic;
using galsaRio.Logic;
using Presenter = cpPresenter.Presenter;

using Microsoft.SharePoint;
using System.Runtime.InteropServices;
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using xcAdmin.Logic;
using Belvovan.AdminUtils;
using System.Threading;
using Telerik.Web.UI;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Web.UI.HtmlControls;
using System.Reflection.Emit;
using Microsoft.SharePoint.Client;
using Belvovan.Lib;

namespace xcAdmin
{
    public partial class xcPermsManagement : Belvovan.Lib.xcPage, cpPresenter.IView.IPermsMgrView, xcIView
    {

        #region  SetGroupPickerSearch
        /// <summary>
        /// dailer - enables/disables search option
        /// </summary>
        protected void SetGroupPickerSearch()
        {
            // The task list is read as [0] = the chosen radio-button group and [1] = the subtask
            // inside it; tasks outside the grant and remove groups leave both pickers untouched.
            List<string> task = GetCurrentTask();
            switch (task[0])
            {
                case "rbGrantPermChanges":
                case "rbRemovePerms":
                    switch (task[1])
                    {
                        case "AddUsersToSPGroup":
                            // Adding users to a group picks from GrpSelection, while both delete
                            // subtasks below use DeleteGrpSelection; GetGroupSelection reads back
                            // from the same pair, so the two must stay in step.
                            this.SetGroupPickerAvailable(GrpSelection);
                            this.updGrpPicker.Update();
                            break;
                        case "DelSPGroupPerms":
                        case "DelSPGroup":
                            this.SetGroupPickerAvailable(DeleteGrpSelection);
                            this.updSelectedGroups.Update();
                            break;
                    }
                    break;
            }
        }
        #endregion

        #region Save Selection Handlers
        protected void btnCancelApply_Click(object sender, System.EventArgs e)
        {
            // Only xcButton senders are expected; the cast throws InvalidCastException for any
            // other control, and an unknown ID falls through without changing the UI.
            string btnID = ((Belvovan.Lib.xcButton)sender).ID;
            switch(btnID) 
            {
                //save selection link in Save Selection section
                case "btnCancelSaveSelection": 
                    // Returns the Save Selection section to its list view and resets the form to
                    // its defaults (empty name and description, public visibility) before
                    // rebinding the saved-selections grid.
                    this.pnlReusableSelection.Visible = true;
                    this.pnlDupSiteSecurity.Visible = false;
                    this.phSaveSelectionHeader.Visible = false;
                    this.txtSelectionName.Text = "";
                    this.txtSelectionDescrp.Text = "";
                    this.rbPublicSelection.Checked = true;
                    this.rbPrivateSelection.Checked = false;
                    this.phSaveSelection.Visible = false;
                    this.grdSavedSelections.Rebind();
                    this.updHowTo.Update();
                    break;
                case "btnCancelApplyUp":
                case "btnCancelApplySelection":
                case "btnCancelSaveSelection2":
                    //close save reusable selection contents in Select Scope tab
                    this.rbSelectScope1.Checked = false;
                    // All three scope radio buttons are cleared and visibility is reset to public,
                    // so the next save in the Select Scope tab starts from a blank choice.
                    this.rbSelectScope2.Checked = false;
                    this.rbSelectScope3.Checked = false;
                    this.rbPublic.Checked = true;
                    this.rbPrivate.Checked = false;
                    this.pnlChangeSelection.Visible = false;
                    this.phReusableSelection.Visible = false;
                    this.pnlSaveCurrentSelection.Visible = false;
                    this.updSelectScope.Update();
                    break;
            }
        }

        protected void btnSaveSelection_Click(object sender, System.EventArgs e)
        {
            Belvovan.Lib.xcButton btnSaveSelection = (Belvovan.Lib.xcButton)sender;
            String alert = "";
            // Every pending reusable-selection value is reset before the button-specific branch
            // fills it in. ReusableSelectionKey is not reset here: the Select Scope path clears
            // it, while the Save Selection section path keeps whatever key it already held.
            this.ReusableSelectionList = new List<PTTreeNode>();
            this.ReusableSelectionName = "";
            this.ReusableSelectionDescr = "";
            this.ReusableSecurityTrim = false;
            this.ReusableSelectionScreen = "";

            switch (btnSaveSelection.ID)
            {
                case "btnSaveSelection2":
                    //save selection link in Select Scope tab
                    this.ReusableSelectionList = this.Selection.SelectionList;
                    this.ReusableSelectionName = this.txtSaveCurrentSelection.Text;
                    this.ReusableSelectionDescr = this.txtCurrentSelectionDescription.Text;
                    this.ReusableSecurityTrim = this.rbPrivate.Checked;
                    this.ReusableSelectionKey = "";
                    break;
                case "btnSaveSelection":
                    //save selection link in Save Selection section
                    this.ReusableSelectionList = this.DupSiteSelection.trvTB.GetPickerSelection(this.DupSiteSelection.trResult);
                    this.ReusableSelectionName = this.txtSelectionName.Text;
                    this.ReusableSelectionDescr = this.txtSelectionDescrp.Text;
                    this.ReusableSecurityTrim = this.rbPrivateSelection.Checked;
                    break;
            }
            //check alerts and display message on th UI,
            if (ReusableSelectionList.Count == 0) alert = xcAdminResources.YourSelectionIsNotValid;
            // The name check runs after the list check, so when both fail the empty-name message
            // replaces the empty-list message; for example, an empty list with the name "  " shows
            // only NothingSelectedInNameListSettings. Whitespace-only names count as empty.
            if (ReusableSelectionName.Trim() == "") alert = xcAdminResources.NothingSelectedInNameListSettings;
            if (alert != "")
            {
                // On failure only the update panel of the screen that raised the click is
                // refreshed, then the handler stops before any controller call.
                this.ShowMessage("Save Selection", alert, xcPageProto.AlertType.Alert);
                if (btnSaveSelection.ID == "btnSaveSelection")
                {
                    this.updHowTo.Update();
                }
                else
                {
                    this.updSelectScope.Update();
                }
                return;
            }
            //check reusable selection name against existing selections
            List<string> scripts = this.ctrlr.ValidateSaveSelection(this.ReusableSelectionName, ReusableSelectionList,
                this.ReusableSelectionDescr, this.ReusableSecurityTrim, this.ReusableSelectionKey);
            // A non-empty result from ValidateSaveSelection means the controller wants the user to
            // confirm, for example over an existing name. Only the first message is shown.
            if (scripts.Count > 0)
            {
                // JavaScriptStringEncode escapes quotes and line breaks so the message fits inside
                // the single-quoted JavaScript literal passed to radconfirm.
                string script = "radconfirm('" + HttpUtility.JavaScriptStringEncode(scripts[0].ToString()) + "',confirmSaveSelectionCallBackFn);";
                ScriptManager.RegisterStartupScript(btnSaveSelection, typeof(Belvovan.Lib.xcButton), "Confirm Save Reusable Selection", script, true);
                // Nothing is saved on this request; ReusableSelectionScreen records which button
                // started the save, and the Reusable* values stay set for whatever handles the
                // confirmation.
                this.ReusableSelectionScreen = btnSaveSelection.ID;
                if (btnSaveSelection.ID == "btnSaveSelection")
                {
                    this.updHowTo.Update();
                }
                else
                {
                    this.updSelectScope.Update();
                }
                return;
            }
            //save reusable selection
            this.ctrlr.SaveSelectionToSPList(ReusableSelectionName, ReusableSelectionList, ReusableSelectionDescr, ReusableSecurityTrim, this.ctrlr.UserName, this.ReusableSelectionKey);
            if (btnSaveSelection.ID == "btnSaveSelection")
            {
                //save selection link in Save Selection section
                this.pnlReusableSelection.Visible = true;
                this.pnlDupSiteSecurity.Visible = false;
                this.phSaveSelectionHeader.Visible = false;
                this.txtSelectionName.Text = "";
                this.txtSelectionDescrp.Text = "";
                this.rbPublicSelection.Checked = true;
                this.rbPrivateSelection.Checked = false;
                this.phSaveSelection.Visible = false;
                // DataSource is set to null before being assigned again so the grid takes the
                // freshly loaded list, including the entry just saved.
                this.grdSavedSelections.DataSource = null;
                this.grdSavedSelections.DataSource = this.ctrlr.GetSavedSelectionList();
                this.grdSavedSelections.Rebind();
                this.updHowTo.Update();
            }
            if (btnSaveSelection.ID == "btnSaveSelection2")
            {
                //save selection link in Select Scope tab
                this.rbSelectScope3.Checked = false;
                this.txtSelectionName.Text = "";
                this.txtSelectionDescrp.Text = "";
                this.rbPublic.Checked = true;
                this.rbPrivate.Checked = false;
                this.pnlSaveCurrentSelection.Visible = false;
                this.updSelectScope.Update();
            }
        }
        #endregion

        #region Validate Tasks
        protected bool ValidateTask(out int FailedTab, List<string> task)
        {
            // FailedTab stays -1 unless a visible tab fails. The loop stops at the first failing
            // tab in rmTabs order, so later tabs are never validated; hidden tabs are skipped.
            FailedTab = -1;
            //go through all controls
            for (int j = 0; j < this.rmTabs.Items.Count; j++)
            {
                if (this.rmTabs.Items[j].Visible)
                {
                    switch (this.rmTabs.Items[j].Value)
                    {
                        case "SelectScope":
                            // Each tab is matched to its validator by the tab item's Value; tabs
                            // with any other value are not checked.
                            if (!this.ValidateSelection(task, Selection.SelectionList))
                                FailedTab = j;
                            break;
                        case "SelectUsers":
                            if (!this.ValidateUsers(task))
                                FailedTab = j;
                            break;
                        case "SelectGroups":
                            if (!this.ValidateGroups(task))
                                FailedTab = j;
                            break;
                        case "ReportParams":
                            if (!this.ctrlr.ValidateParameters(task))
                                FailedTab = j;
                            break;
                        case "Options":
                            if (!this.ValidateOptions(task))
                                FailedTab = j;
                            break;
                    }
                }
                if (FailedTab > -1)
                    break;
            }

            // Some validators fail without adding a message, for example when no user checkbox is
            // ticked, so the generic MustSelect text is added only when nothing more specific was
            // recorded.
            if (FailedTab > -1 && this.AlertMsgs.Count == 0) this.AlertMsgs.Add(xcAdminResources.MustSelect);
            return (FailedTab == -1);
        }
        #endregion

        #region Validate Selection
        protected List<String> CheckForInvalidSelections(List<PTTreeNode> SelectionList)
        {
            // Each saved node is looked up again by farm, type, object, site and web GUID; a
            // lookup that throws or returns null marks the node as no longer existing.
            List<PTTreeNode> InvalidSelection = new List<PTTreeNode>();
            foreach (PTTreeNode ptNode in SelectionList)
            {
                PTTreeNode ptNewNode = null;
                try
                {
                    ptNewNode = ctrlr.GetSelectionNodeMF(ptNode.FARMGUID.ToString(), ptNode.type, ptNode.guid.ToString(), ptNode.SITEGUID.ToString(), ptNode.WEBGUID.ToString());
                }
                catch
                {
                    ptNewNode = null;
                }
                if (ptNewNode == null)
                    InvalidSelection.Add(ptNode);
            }
            // The result is empty when every node resolves. Otherwise it holds the
            // InvalidReUsableObjects header followed by one entry per missing node name.
            List<String> validationMessages = new List<string>();
            if (InvalidSelection.Count > 0)
            {
                validationMessages.Add(xcAdminResources.InvalidReUsableObjects);
                foreach (PTTreeNode ptNode in InvalidSelection)
                {
                    validationMessages.Add(ptNode.name);
                    // The caller's list is changed in place: missing nodes are removed from it.
                    // The removal happens after the foreach over SelectionList, because removing
                    // during that enumeration would throw.
                    SelectionList.Remove(ptNode);
                }
            }
            return validationMessages;
        }


        protected bool ValidateSelection(List<string> task, List<PTTreeNode> SelectionList)
        {
            // An empty selection fails at once, before any task lookup.
            if (SelectionList.Count == 0)
            {
                this.AlertMsgs.Add(xcAdminResources.NOVALIDSELECTION);
                return false;
            }

            String actionName = "";
            switch (task[0])
            {
                case "rbReportOnPerms":
                    string taskName = task[1];
                    switch (task[1])
                    {
                        case "RptPermChanges":
                            // Report tasks are split into a site-based or user-based variant using
                            // rbBySites. Site permission reports also pick the composite variant
                            // when lists or list items are included; for example, RptSitePerms
                            // with chkIncludeList ticked and by-user chosen becomes
                            // RptCompSitePermsUser.
                            taskName = this.rbBySites.Checked ? "RptPermChangesSite" : "RptPermChangesUser"; 
                            break;
                        case "RptSitePerms":
                            if(this.chkIncludeList.Checked || this.chkIncludeListItems.Checked)
                                taskName = this.rbBySites.Checked ? "RptCompSitePermsSite" : "RptCompSitePermsUser";
                            else
                                taskName = this.rbBySites.Checked ? "RptSitePermsSite" : "RptSitePermsUser";
                            break;
                    }
                    // Report names are looked up in reportOperationxref and management tasks in
                    // actionxref. A name that is not a key makes the dictionary indexer throw
                    // KeyNotFoundException, so every subtask must be mapped.
                    actionName = reportOperationxref[taskName];
                    break;
                case "rbMangeSitePerms":
                case "rbGrantPermChanges":
                case "rbRemovePerms":
                    actionName = actionxref[task[1]];
                    break;
            }
            //Get Current Task
            List<string> taskText = this.GetCurrentTaskText(false);
            //Check the validation of the selection
            CPOperation op = ProtoActions.GetOperation(actionName);
            // An operation without any exclusions accepts any non-empty selection. This early
            // return skips the level, multi-select and farm checks below.
            if (op == null || op.Exclusions.Count == 0)
                return true;

            // Starts from the four scope levels and removes the operation's level exclusions; for
            // example, LevelExclusions ["FARM","WAP"] leaves only SITE and WEB, so a selected WAP
            // node then fails.
            List<String> allowableTypes = new List<string>() { "FARM", "WAP", "SITE", "WEB" };
            //remove excluded levels from the allowable types

            if (op.LevelExclusions.Count > 0)
            {
                for (int i = 0; i < op.LevelExclusions.Count; i++)
                {
                    if (allowableTypes.Contains(op.LevelExclusions[i]))
                        allowableTypes.Remove(op.LevelExclusions[i]);
                }
            }

            // With the NOMS exclusion, selecting more than one node is reported and the per-node
            // checks are skipped.
            if (op.HasExclusion("NOMS") && SelectionList.Count > 1)
            {
                this.AlertMsgs.Add(String.Format(xcAdminResources.NoMultiSelect, taskText[1]));
            }
            else
            {
                bool multiFarmSelected = true;
                bool disallowedTypeSelected = false;
                // The loop stops at the first node that fails either check, so at most one of the
                // two messages below is added. With NOMF, a node outside the home farm sets
                // multiFarmSelected to false; a node whose type is not allowed sets
                // disallowedTypeSelected.
                foreach (PTTreeNode ptNode in SelectionList)
                {
                    if (op.HasExclusion("NOMF") && !SPAccessA.IsHomeFarm(ptNode.FARMGUID))
                    {
                        multiFarmSelected = false;
                        break;
                    }
                    if (!allowableTypes.Contains(ptNode.type))
                    {
                        disallowedTypeSelected = true;
                        break;
                    }
                }
                if (!multiFarmSelected)
                {
                    this.AlertMsgs.Add(xcAdminResources.NoMultiFarmSelection);
                }
                if (disallowedTypeSelected)
                {
                    this.AlertMsgs.Add(String.Format(xcAdminResources.LevelSelectionOnly, xcAdminResources.Site, taskText[1]));
                }
            }
            // The result depends on the whole AlertMsgs list, so any message already present
            // before this call also makes validation fail.
            if (this.AlertMsgs.Count > 0)
                return false;

            return true;
        }


        protected bool ValidateUsers(List<string> task)
        {
            //check that one or more people selection checkboxes were checked
            bool blAllUnchecked = !(this.chkSelectUsers1.Checked || this.chkSelectUsers2.Checked || this.chkSelectUsers3.Checked);

            String actionName = "";
            switch (task[0])
            {
                case "rbReportOnPerms":
                    string taskName = task[1];
                    switch (task[1])
                    {
                        case "RptPermChanges":
                            taskName = this.rbBySites.Checked ? "RptPermChangesSite" : "RptPermChangesUser"; 
                            break;
                        case "RptSitePerms":
                            if(this.chkIncludeList.Checked || this.chkIncludeListItems.Checked)
                                taskName = this.rbBySites.Checked ? "RptCompSitePermsSite" : "RptCompSitePermsUser";
                            else
                                taskName = this.rbBySites.Checked ? "RptSitePermsSite" : "RptSitePermsUser";
                            break;
                    }
                    actionName = reportOperationxref[taskName];
                    break;
                case "rbMangeSitePerms":
                case "rbGrantPermChanges":
                case "rbRemovePerms":
                    actionName = actionxref[task[1]];
                    break;
            }
            
            // For reports, the "all users" checkbox accepts immediately and skips every check
            // below. With no source ticked, validation fails without a message, leaving the
            // generic text to ValidateTask.
            if (task[0] == "rbReportOnPerms")
            {
                if (this.chkSelectUsersAll.Checked)
                    return true;
                else if (blAllUnchecked)
                    return false;
            }
            else
            {
                if (blAllUnchecked)
                    return false;
            }

            //Perms By User Task:
            bool ValidateFrom = true;
            bool AllowExtraDomainChars = false;

            bool bExtraChars = false;
            bool isWildCard = false;
            List<CPUserEntity> fromCPentities = null;
            List<CPUserEntity> toCPEntitles = null;

            if (task[1] == "DupPermsFromUser" && this.objEditorFrom != null)
            {
                // For duplicating from a user, the source editor is checked first; bExtraChars
                // records whether any source login contains an asterisk. Any message added here
                // ends validation.
                this.ValidatePP(ref bExtraChars, this.objEditorFrom, false, false);
                if (this.AlertMsgs.Count > 0)
                    return false;
                // From Wildcard support in wildcards
                fromCPentities = this.objEditorFrom.GetCPEntities(ValidateFrom, !AllowExtraDomainChars);
                if (fromCPentities == null || fromCPentities.Count == 0)
                {
                    this.AlertMsgs.Add(xcAdminResources.NoExactUserMatchWasFound);
                    return false;
                }
            }
            //if people picker is selected
            if (this.chkSelectUsers1.Checked)
            {
                if (this.objEditor == null) return false;
                // GetUsers runs with blnRun true, so it only tests for an empty editor and does
                // not fire the picker's own validators.
                if (!this.GetUsers(true, actionName)) return false;

                this.ValidatePP(ref isWildCard, this.objEditor, false, false);
                if (this.AlertMsgs.Count > 0)
                    return false;
                // Asterisks are not accepted in the people picker itself; wildcard users must come
                // through the wildcard text box.
                if (isWildCard)
                {
                    this.AlertMsgs.Add(xcAdminResources.WildCardNotValid);
                    return false;
                }
                toCPEntitles = this.objEditor.GetCPEntities(ValidateFrom, AllowExtraDomainChars);
                if (toCPEntitles == null || toCPEntitles.Count == 0)
                {
                    this.AlertMsgs.Add(xcAdminResources.NoExactUserMatchWasFound);
                    return false;
                }
            }
            //if profile property is selected and profile service is enabled
            if (this.ctrlr.isProfileServiceEnabled && this.chkSelectUsers2.Checked)
            {
                // The profile-property source needs a property name and a value. The value comes
                // from the dropdown selection when the dropdown has items, or from its free text
                // when it has none. It is checked only when the profile service is enabled.
                if (this.drpPropertyName.SelectedIndex == -1)
                    return false;
                if (this.drpPropertyValue.Items.Count > 0 && this.drpPropertyValue.SelectedIndex == -1)
                    return false;
                if (this.drpPropertyValue.Items.Count == 0 && this.drpPropertyValue.Text == "")
                    return false;
            }
            //if wildcard is selected 
            if (this.chkSelectUsers3.Checked)
            {
                if (string.IsNullOrEmpty(this.txtUserwc.Text))
                    return false;
                // The wildcard text box is checked with domain validation on, so it needs a
                // backslash before the asterisk. A string without an asterisk is rejected as not a
                // wildcard.
                this.ValidatePP(ref isWildCard, this.txtUserwc.Text, true);
                if (!isWildCard)
                {
                    this.AlertMsgs.Add(xcAdminResources.InvalidWildcardString);
                    return false;
                }
                if (this.AlertMsgs.Count > 0)
                    return false;
            }
            if (task[1] == "DupPermsFromUser")
            {
                // A side counts as matching several accounts when it resolved to more than one
                // entity. The check fails only when both the source and target are wildcards with
                // several matches; for example, a source "DOMAIN\a*" matching three users plus a
                // wildcard target matching two is rejected, while a single-user source passes.
                bool fromIsAcntname = (fromCPentities != null && fromCPentities.Count > 1);
                bool isToAcnt = false;
                if (toCPEntitles != null && toCPEntitles.Count > 1)
                {
                    isToAcnt = true;
                }

                bool isFrom_Wildcard = bExtraChars && fromIsAcntname;
                bool isTo_Wildcard = isWildCard && isToAcnt;
                if ((fromIsAcntname || isToAcnt) && (isFrom_Wildcard && isTo_Wildcard))
                {
                    this.AlertMsgs.Add(xcAdminResources.SingleUserForWildcardOnly);
                    return false;
                }
            }

            return true;
        }

        private bool GetUsers(bool blnRun, string TaskName)
        {
            // An empty string from the editor's GetUsers means no users were entered. With blnRun
            // false the editor's validators are also run so the page can flag the field.
            bool isValid = true;
            if (this.objEditor.GetUsers(blnRun) == "")
            {
                if (!blnRun)
                    this.objEditor.ValidateUsers();
                isValid = false;
            }
            // The source editor is examined only when the target editor was already empty and the
            // task is DuplicateUser, so isValid can never turn true here; the block only triggers
            // the source editor's validators when blnRun is false.
            if (isValid == false && TaskName == "DuplicateUser" && this.objEditorFrom != null
                 && this.objEditorFrom.GetUsers(blnRun) == "" )
            {
                if (!blnRun)
                {
                    this.objEditorFrom.SetValidatorEnabled(true);
                    this.objEditorFrom.ValidateUsers();
                }
                isValid = false;
            }
            return isValid;
        }

        protected bool ValidateOptions(List<string> task)
        {          
            // Options are keyed by the management action name, so report tasks must not reach this
            // method, since their subtask names go through reportOperationxref instead.
            String actionName = actionxref[task[1]];

            switch (actionName)
            {
                case "AddUser2Group":
                    Dictionary<Guid, List<int>> WebGuidList = new Dictionary<Guid, List<int>>();

                    // Only the number of entries that GetWebGuids writes into the dictionary is
                    // used here; the returned GUID list is ignored.
                    this.GetWebGuids(WebGuidList);
                    if (WebGuidList.Count == 0)
                    {
                        this.AlertMsgs.Add(xcAdminResources.NoSites);
                        return false;
                    }
                    // Group choices for adding users come from the add-to-group picker
                    // (GrpSelection).
                    List<PTTreeNode> nodelist = GetGroupSelection(true);
                    if (nodelist == null || nodelist.Count ==0)
                    {
                        this.AlertMsgs.Add(xcAdminResources.ChooseGroupsAlert);
                    }
                    break;
                case "AddUser":
                   // The permission level comes from the selected item text or, with nothing
                   // selected, from the typed text; an empty value or the "Select" placeholder
                   // text counts as no choice.
                   string paraDirectPerms = ((this.ddlDirectPerms.SelectedIndex > -1) ? this.ddlDirectPerms.SelectedItem.Text : this.ddlDirectPerms.Text);
                   if (paraDirectPerms == "" || paraDirectPerms.Trim() == xcAdminResources.Select )
                    {
                        this.AlertMsgs.Add(xcAdminResources.SelPermLevelAlert);
                        return false;
                    }
                   break;
                case "DuplicateSitePermissions":
                    if (this.DupSiteSelection.trResult.Nodes.Count == 0)
                    {
                        this.AlertMsgs.Add(xcAdminResources.YouMustSelectTarget);
                        return false;
                    }
                    else
                    {
                        // Every destination node must be on the same farm as the first source
                        // node. This relies on Selection.SelectionList holding at least one node,
                        // and the loop stops at the first node from another farm.
                        Guid id = this.Selection.SelectionList[0].FARMGUID;
                        List<PTTreeNode> DestList = this.DupSiteSelection.trvTB.GetPickerSelection(this.DupSiteSelection.trResult);
                        bool AllSameFarm = true;
                        foreach (PTTreeNode node in DestList)
                        {
                            if (node.FARMGUID != id)
                            {
                                AllSameFarm = false;
                                break;
                            }
                        }
                        if (!AllSameFarm)
                        {
                            this.AlertMsgs.Add(xcAdminResources.NoCrossFarmAction);
                            return false;
                        }
                    }
                    break;
            }
            return true;
        }

        protected bool ValidateGroups(List<string> task)
        {
            string actionName = actionxref[task[1]];
            switch (actionName)
            {
                case "DeleteGroupPerm":
                case "DeleteGroup":
                    // Both delete actions read from the delete picker (DeleteGrpSelection). An
                    // empty choice adds the message matching the action.
                    List<PTTreeNode> selTargetNodeList = this.GetGroupSelection(false);

                    if (selTargetNodeList == null || selTargetNodeList.Count == 0)
                    {
                        if (actionName == "DeleteGroupPerm")
                        {
                            this.AlertMsgs.Add(xcAdminResources.ChooseGroupDelPermsAlert);
                        }
                        else
                        {
                            this.AlertMsgs.Add(xcAdminResources.ChooseGroupDelAlert);
                        }
                    }
                    else if (actionName == "DeleteGroup")
                    {
                        // The per-group rights check runs only for users flagged as business
                        // administrators. Each selected group needs the user to be its site admin
                        // or to have member-edit rights, and every group that fails adds its own
                        // message.
                        string loginName = SPAccessA.GetUserName();
                        if (Belvovan.AdminBridge.Logic.Bridge.DetailsA.GetUserValues(loginName).isUserBusinessAdministrator)
                        {
                            foreach (GroupData gdata in ctrlr.GetGroupData(selTargetNodeList))
                            {
                                if ((!ctrlr.isSiteAdmin(gdata.SiteGuid, loginName)) && (!GroupMgmtSupport.DoesUserHaveMemberEditPerms(gdata, loginName)))
                                {
                                    this.AlertMsgs.Add(string.Format("User does not have permissions to delete {0}", gdata.GroupName));
                                }
                            }
                        }
                    }
                    break;
            }
            // As in ValidateSelection, any message already in AlertMsgs makes this fail, including
            // ones added before this call.
            if (this.AlertMsgs.Count != 0) return false;
            else return true;
        }

        public List<PTTreeNode> GetGroupSelection(bool bUseGroupPicker)
        {
            // true selects the add-to-group picker and false the delete picker; the empty list
            // created first is always replaced by the picker result.
            List<PTTreeNode> selNodeList = new List<PTTreeNode>();
            if (bUseGroupPicker)
                selNodeList = GrpSelection.trvTB.GetPickerSelection(GrpSelection.trResult);
            else
                selNodeList = DeleteGrpSelection.trvTB.GetPickerSelection(DeleteGrpSelection.trResult);
            return selNodeList;
        }

        public List<Guid> GetWebGuids(Dictionary<Guid, List<int>> groups)
        {
            // Fills the caller's dictionary with the selected sites from the scope tree and
            // returns their GUIDs.
            return Selection.TreeBuilder.trvTB.GetSelectedSites(groups);
        }

        //DEVNOTE 529: if only a pre-seleted groups are asked for by the AddGrouSPGroup Permissions
        protected List<PTTreeNode> GetSelectSitesForSelectedGroups(Dictionary<int, PTTreeNode> FarmNodes, PTTreeNode CommonScopeNode) 
        {
            // FarmNodes is keyed by node id, and each node's iParentId points to its parent entry.
            // For every GROUP node the method walks up to the level below the common scope: a WAP
            // scope stops at SITE and a SITE scope stops at WEB.
            List<PTTreeNode> SiteNodeList = new List<PTTreeNode>();
            List<Guid> SiteIds = new List<Guid>();
            foreach (PTTreeNode grpNode in FarmNodes.Values)
            {
                if (grpNode.type != "GROUP")
                    continue;
                //Navigate up the hierarchy to the parent site (web application scope) or parent web (site scope)
                PTTreeNode parentNode;
                // TryGetValue sets parentNode to null when the id is missing, which ends the walk
                // without adding anything.
                FarmNodes.TryGetValue(grpNode.iParentId, out parentNode);
                if (parentNode != null)
                {
                    string sSiteType = "";

                    switch(CommonScopeNode.type)
                    {
                        case "WAP":
                            sSiteType = "SITE"; 
                            break;
                        case "SITE":
                            sSiteType = "WEB"; 
                            break;
                    }
                    // For any other scope type sSiteType stays empty, so the walk ends only at a
                    // node whose type is empty or when a parent id is missing. For example, under
                    // a WAP scope a group whose parent is a WEB climbs past that WEB to its SITE.
                    while (parentNode != null && parentNode.type != sSiteType)
                    {
                        FarmNodes.TryGetValue(parentNode.iParentId, out parentNode);
                    }//while
                    if (parentNode != null && !SiteIds.Contains(parentNode.guid))
                    {
                        // Each site or web is added once, tracked by GUID. AllChildren is set on
                        // the node object taken from FarmNodes, so the caller's dictionary sees
                        // the change too.
                        parentNode.AllChildren = true;
                        SiteIds.Add(parentNode.guid);
                        SiteNodeList.Add(parentNode);
                    }
                }
            }
            return SiteNodeList;
        }

        protected void ValidatePP(ref bool containsAst, IxcPeopleEditor pp, bool bValidateResolved, bool bValidateDomainName)
        {
            // Entities are read with both GetCPEntities flags true. containsAst is only ever set
            // to true, never cleared, so the caller's initial false carries through when no login
            // has an asterisk.
            List<CPUserEntity> lst = pp.GetCPEntities(true, true);
            int astIndex;
            int slstIndex;
            foreach (CPUserEntity userEntity in lst)
            {
                astIndex = userEntity.Login.IndexOf("*");
                // With bValidateResolved, an unresolved login without an asterisk stops the scan
                // with CannotValidateUser; wildcard logins are allowed to stay unresolved.
                if (bValidateResolved && !userEntity.IsResolved && astIndex == -1)
                {
                    this.AlertMsgs.Add(xcAdminResources.CannotValidateUser);
                    return;
                }
                if (astIndex != -1)
                {
                    containsAst = true;
                }
                slstIndex = userEntity.Login.IndexOf("\\");
                if (string.IsNullOrEmpty(userEntity.Login) || astIndex != -1)
                {
                    // A second asterisk is rejected: for "a*b*", IndexOf gives 1 but LastIndexOf
                    // gives 3. This message does not stop the scan.
                    if (astIndex != userEntity.Login.LastIndexOf("*"))
                    {
                        this.AlertMsgs.Add(xcAdminResources.InvalidWildcardString);
                    }
                    if (bValidateDomainName)
                    {
                        // With domain validation, the backslash must come before the asterisk.
                        // "DOMAIN\ab*" has the backslash at 6 and the asterisk at 9 and passes.
                        // After the first wildcard login that passes, the loop breaks and later
                        // entities are not examined.
                        if (slstIndex == -1)
                        {
                            this.AlertMsgs.Add(xcAdminResources.WildCardNoDomainSource);
                            return;
                        }
                        else if (slstIndex > astIndex)
                        {
                            this.AlertMsgs.Add(xcAdminResources.WildCardInvalidDomainName);
                            return;
                        }
                        break;
                    }
                }
            }
        }

        protected void ValidatePP(ref bool containsAst, string pp, bool bValidateDomainName)
        {
            // Text without an asterisk adds no message and leaves containsAst unchanged; the
            // caller treats that case as not a wildcard.
            int astIndex = pp.IndexOf("*");
            if (astIndex != -1)
            {
                containsAst = true;
                int slstIndex = pp.IndexOf("\\");
                if (astIndex != pp.LastIndexOf("*"))
                {
                    this.AlertMsgs.Add(xcAdminResources.InvalidWildcardString);
                }
                // Same domain rule as the editor overload: "DOMAIN\*" passes (backslash 6,
                // asterisk 7), while "ab*\DOMAIN" fails with WildCardInvalidDomainName.
                if (bValidateDomainName)
                {
                    if (slstIndex == -1)
                    {
                        this.AlertMsgs.Add(xcAdminResources.WildCardNoDomainSource);
                        return;
                    }
                    else if (slstIndex > astIndex)
                    {
                        this.AlertMsgs.Add(xcAdminResources.WildCardInvalidDomainName);
                    }
                }
            }

        }
        #endregion

        #region Report Object
        protected xcReportData SetupReportObject(string reportName, string reportFileName)
        {

            // Builds a fresh report object for one request, taking its culture from the current
            // thread so formatting matches the request.
            xcReportData xcrd = new xcReportData();

            xcrd.reportFileName = reportFileName;
            xcrd.reportName = reportName;
            xcrd.sCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            xcrd.resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            xcrd.xcParms.Clear();

            //Get report file string & definition
            XDocument rptDefDoc, rptNsuDoc, rptGrdDoc;
            // ReadTelerikReportFiles returns the resolved file name through the same
            // reportFileName variable, so the later Replace strips ".trdx" from the resolved name,
            // not from the argument.
            xcReportData.ReadTelerikReportFiles(reportFileName, out reportFileName, out rptDefDoc, out rptNsuDoc, out rptGrdDoc);
            xcrd.identifyTelerikDataSets(rptDefDoc);
            xcrd.readTelerikReportParameters(rptDefDoc, rptNsuDoc, rptGrdDoc, reportFileName.Replace(".trdx", ""), reportName);
            
            //set up paramters
            xcrd.sDTKey = this.Master.SessionId;
            // Parameter values are first taken from the query string, then loaded from
            // configuration; UI values are merged in afterwards.
            xcrd.htParmValues = xcrd.LoadQueryString(this);
            xcrd.LoadValuesFromConfig(false, true);

            xcrd.rptSrvc.selection = this.Selection.SelectionList;

            //Get selection from select scope tab
            PTTreeNode commonScope = null;
            // The two rights-change reports use the first selected node as their scope, or null
            // when nothing is selected. Every other report computes the common scope first;
            // SetCommonScope must run before the Properties read or a stale value would be used.
            if (reportName != "xcrCompRightsChangesBySite" && reportName != "xcrCompRightsChangesByUser")
            {
                SetCommonScope();
                commonScope = ParentPage.Properties[Presenter.SelectionCtrlr.CommonScope]
                    as PTTreeNode;
            }
            else
            {
                List<PTTreeNode> selNode = Selection.SelectionList;
                if (selNode.Count > 0)
                    commonScope = selNode[0];
            }

            //override with values from UI & from selection
            xcrd.htParmValues = this.PopulateHTfromUI(reportName, xcrd.htParmValues, commonScope);
            
            //set report title
            xcrd.htParmValues["ReportTitle"] = xcrd.reportTitle = this.GetGlobalResourceText("Reports", reportName.ToLower().Trim() + "_FORMTITLE", reportName);
            
            // Reconciliation runs last so it sees the final parameter table and the chosen scope.
            xcrd.ReconcileParmsAndHash(true, commonScope);

            xcrd.sSelectScope = "";

            return xcrd;
            
        }

        protected void SetCommonScope()
        {
            // The computed common scope of the current selection is stored under the presenter's
            // CommonScope key, where SetupReportObject reads it back.
            PTTreeNode commonScopeNode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(this.Selection.SelectionList);
            ParentPage.Properties[Presenter.SelectionCtrlr.CommonScope] = commonScopeNode;
        }
        #endregion
    }
}
