/*
 * Builds report parameters from the page's controls, maps a report task code to a report
 * definition, reads local and global resource text with fallbacks, and runs the linked-group
 * actions. For reports, DetermineReportNameFromSelection turns the task code into a report name
 * and file, and PopulateHTfromUI then fills a parameter dictionary through SetReportParameter,
 * which overwrites keys that already exist. For synchronization, btnProcessLinkGroup_Click gets
 * the selected model id, and ValidateSyncInput turns it into the list of dependent nodes or
 * returns null after showing an error. ProcessSynchronization then runs with the web application
 * digest setting disabled, and restores that setting in a finally block. Dialogs and confirmations
 * are opened through client startup scripts, and the update panels are refreshed so that a partial
 * postback re-renders the buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.UI;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.OuterModel.CommonProcessing;
using galsaRio.Logic;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;

namespace xcAdmin
{
    public partial class xcPermsManagement : xcPage, cpPresenter.IView.IPermsMgrView, xcIView
    {
        /// <summary>
        /// Fills the report parameters from the current state of the page controls.
        /// </summary>
        /// <param name="reportName">Name of the report.</param>
        /// <param name="ht">The parameter dictionary to fill.</param>
        /// <param name="ndCommonScope">The common scope node of the selection.</param>
        /// <returns>The filled parameter dictionary.</returns>
        protected PropertyDict PopulateHTfromUI(string reportName, PropertyDict ht, PTTreeNode ndCommonScope)
        {
            // Works on the caller's dictionary in place and returns that same instance, so keys
            // the caller set earlier remain unless a step below overwrites them.
            PropertyDict properties = ht;
            // Element 1 of the current task list holds the report task code (for example
            // "RptSitePerms") that every branch below compares against, so the list needs at least
            // two entries.
            List<string> task = GetCurrentTask();
            bool anonymousOnly = false;
            bool directUsersOnly = false;
            bool includeADTable = false;
            bool includeImplicit = false;
            bool calculateTotals = false;
            bool isExpanded = chkExpandResults.Checked;
            // UniquePerm is true when the unique-perms box is unchecked, for every task except
            // RptPermChanges, which always gets false. Example: RptSitePerms with the box
            // unchecked gives true, and RptPermChanges gives false whatever the box shows.
            bool uniquePerm = task[1] != "RptPermChanges" && !chkUniquePerms.Checked;
            // Cached data is honoured only for the site permissions task here; the list report
            // forces it on further down.
            bool isCached = task[1] == "RptSitePerms" && rbUseCacheData.Checked;
            bool includeListsAndItems = task[1] == "RptSPGroupAnal" && chkIncludeListAndItems.Checked;
            bool includeItems = task[1] == "RptSitePerms" && chkIncludeListItems.Checked;
            string propertyDisplayName = string.Empty;
            string propertyName = string.Empty;
            string propertyValue = string.Empty;
            // Only the per-list report keeps this initial value; every other report replaces it
            // with the farm id below.
            string farmGuid = "a";
            string rootType = ndCommonScope.type;
            string rootGuid;

            // The anonymous, direct, AD group, implicit and totals options are read only for the
            // site and list permission tasks; every other task sends False for all five.
            if (task[1] == "RptSitePerms" || task[1] == "RptListPerms")
            {
                anonymousOnly = chkAnonymousOnly.Checked;
                directUsersOnly = chkIncludeDirectPermsOnly.Checked;
                includeADTable = chkIncludeADGroupMembers.Checked;
                includeImplicit = chkIncludeUsersWithADGroup.Checked;
                calculateTotals = chkCalcTotUsersWithPerms.Checked;
            }

            // The per-list report always reads cached data and does not look up the farm id.
            if (reportName == "xcrRightsBySiteUserList")
            {
                isCached = true;
            }
            else
            {
                farmGuid = SPAccessC.GetFarmId().ToString();
            }

            // A node that is not a container is rooted at its site guid, while a container node is
            // its own root and uses its own guid; RootType always comes from the node's type.
            if (!ndCommonScope.IsContainer())
            {
                rootGuid = ndCommonScope.SITEGUID.ToString();
            }
            else
            {
                rootGuid = ndCommonScope.guid.ToString();
            }

            // The profile property filter needs the profile service enabled, the second user
            // option checked and a property chosen; otherwise all three profile parameters are
            // sent as empty strings.
            if (ctrlr.isProfileServiceEnabled && chkSelectUsers2.Checked && drpPropertyName.SelectedIndex > -1)
            {
                propertyDisplayName = drpPropertyName.SelectedItem.Text;
                propertyName = drpPropertyName.SelectedValue;
                // When the value list has items and one is selected, its value is used; otherwise
                // the text typed into the dropdown is taken, which allows a value that is not in
                // the list.
                if (drpPropertyValue.Items.Count > 0 && drpPropertyValue.SelectedIndex > -1)
                {
                    propertyValue = drpPropertyValue.SelectedValue;
                }
                else
                {
                    propertyValue = drpPropertyValue.Text;
                }
            }

            SetReportParameter(properties, "userProfilePropertyDisplayName", propertyDisplayName);
            SetReportParameter(properties, "userProfilePropertyValue", propertyValue);
            SetReportParameter(properties, "userProfilePropertyName", propertyName);
            // Flags are passed as strings, and bool.ToString yields "True" or "False".
            SetReportParameter(properties, "DrillAsNew", true.ToString());
            SetReportParameter(properties, "AnonymousOnly", anonymousOnly.ToString());
            SetReportParameter(properties, "isExpanded", isExpanded.ToString());
            SetReportParameter(properties, "DirectUsersOnly", directUsersOnly.ToString());
            SetReportParameter(properties, "IncludeADTable", includeADTable.ToString());
            SetReportParameter(properties, "IncludeImplicit", includeImplicit.ToString());
            SetReportParameter(properties, "UniquePerm", uniquePerm.ToString());
            SetReportParameter(properties, "CustomPermissionLevels", string.Empty);
            // The list report gets no IncludeItems key from here, so any value the caller already
            // put in the dictionary for it is left as it was.
            if (reportName != "xcrRightsBySiteUserList")
            {
                SetReportParameter(properties, "IncludeItems", includeItems.ToString());
            }
            SetReportParameter(properties, "isCached", isCached.ToString());
            SetReportParameter(properties, "CalculateTotals", calculateTotals.ToString());

            string permissionLevels = "Any";
            // The orphaned users task always sends "Any", and so does any other task when no level
            // is selected.
            if (task[1] != "RptOrphanedDomainUsers" && lstPermLevels.SelectedIndex > -1)
            {
                permissionLevels = lstPermLevels.SelectedItem.Value;
            }
            SetReportParameter(properties, "PermissionLevels", permissionLevels);

            string users = string.Empty;
            // Users from the editor and the wildcard text are joined with ';'. Example: editor
            // "a;b" and wildcard "x*" give "a;b;x*". With only the wildcard, no leading separator
            // is added because the trimmed first part is empty.
            if (chkSelectUsers1.Checked)
            {
                users = objEditor.GetUsers(true);
            }
            if (chkSelectUsers3.Checked)
            {
                if (users.Trim().Length > 0)
                {
                    users += ";";
                }
                users += txtUserwc.Text;
            }
            SetReportParameter(properties, "Users", users);

            string customPermissionLevels = string.Empty;
            // Typed custom levels are sent only for the site, list and change reports; every other
            // task sends an empty string, which replaces the empty value set above.
            if (task[1] == "RptSitePerms" || task[1] == "RptListPerms" || task[1] == "RptPermChanges")
            {
                customPermissionLevels = txtOtherLevels.Text.Trim();
            }
            SetReportParameter(properties, "CustomPermissionLevels", customPermissionLevels);
            SetReportParameter(properties, "FARMGUID", farmGuid);
            SetReportParameter(properties, "RootGuid", rootGuid);
            SetReportParameter(properties, "RootType", rootType);
            SetReportParameter(properties, "DASHBOARD", "true");

            // Report-specific parameters are added after the common ones; a report not listed here
            // gets only the common set.
            switch (reportName)
            {
                case "xcrGhostUsers":
                    SetReportParameter(properties, "CreateDeleteJob", false.ToString());
                    SetReportParameter(properties, "LimitOrphansByType", drpLimitReport.SelectedItem.Value);
                    // The root address is derived from the current request URL through the marker
                    // substitution helper.
                    string rootUrl = MenuCommon.SubBelvovanURL("@@BelvovanURL@@", Request.Url.ToString(), "@@BelvovanURL@@");
                    SetReportParameter(properties, "Belvovan_Root", rootUrl);
                    break;
                case "xcrSPGroupPermissions":
                    SetReportParameter(properties, "SPGrpsToConsider", lstSPGroupsToShow.SelectedValue);
                    SetReportParameter(properties, "SPGrpNameIncludes", txtSPGroupNameIncludes.Text);
                    SetReportParameter(properties, "IncludeListsandItems", includeListsAndItems.ToString());
                    break;
                case "xcrCompRightsChangesBySite":
                case "xcrCompRightsChangesByUser":
                    // The change-comparison reports take the site and web guids from the first
                    // selected node, so the selection must hold at least one node.
                    string siteGuid = Selection.SelectionList[0].SITEGUID.ToString();
                    string webGuid = Selection.SelectionList[0].WEBGUID.ToString();
                    SetReportParameter(properties, "ChangesFrom", drpCompPermsFrom.SelectedItem.Value);
                    SetReportParameter(properties, "ChangesTo", drpCompPermsto.SelectedItem.Value);
                    SetReportParameter(properties, "ChangesOnly", chkShowOnlyChanges.Checked.ToString());
                    SetReportParameter(properties, "SiteGuid", siteGuid);
                    SetReportParameter(properties, "WebGuid", webGuid);
                    break;
                case "xcrRightsBySiteUserList":
                    // The list report is scoped to the web of the first selected node.
                    SetReportParameter(properties, "webguid", Selection.SelectionList[0].WEBGUID.ToString());
                    break;
            }
            return properties;
        }

        /// <summary>
        /// Sets a report parameter, adding it when it is not present yet.
        /// </summary>
        /// <param name="properties">The parameter dictionary.</param>
        /// <param name="key">The parameter name.</param>
        /// <param name="value">The parameter value.</param>
        private static void SetReportParameter(PropertyDict properties, string key, object value)
        {
            // Checking first keeps a repeated key from failing on Add and makes the last value
            // win. Example: CustomPermissionLevels is first set empty and later replaced by the
            // typed levels.
            if (properties.ContainsKey(key))
            {
                properties[key] = value;
            }
            else
            {
                properties.Add(key, value);
            }
        }

        /// <summary>
        /// Determines the report name and report file from the selected report task.
        /// </summary>
        /// <param name="selectedReport">The selected report task.</param>
        /// <returns>A dictionary holding the report name and report file name.</returns>
        protected PropertyDict DetermineReportNameFromSelection(string selectedReport)
        {
            // An unknown task code leaves the name empty, so the result holds "" and ".rdlc".
            PropertyDict reportInfo = new PropertyDict();
            string reportName = "";
            switch (selectedReport)
            {
                case "RptOrphanedDomainUsers":
                    reportName = "xcrGhostUsers";
                    break;
                case "RptCompUserAnal":
                    reportName = "xcrComprehensiveUserReport";
                    break;
                case "RptSPGroupAnal":
                    reportName = "xcrSPGroupPermissions";
                    break;
                case "RptPermChanges":
                    // The change report is ordered either by site or by user, depending on the
                    // radio button.
                    reportName = rbBySites.Checked ? "xcrCompRightsChangesBySite" : "xcrCompRightsChangesByUser";
                    break;
                case "RptSitePerms":
                    // Including lists or list items selects the comprehensive variant, and
                    // otherwise the site-level variant is used. Example: by sites with list items
                    // checked gives xcrCompRightsBySiteUser.
                    if (chkIncludeList.Checked || chkIncludeListItems.Checked)
                    {
                        reportName = rbBySites.Checked ? "xcrCompRightsBySiteUser" : "xcrCompRightsByUserSite";
                    }
                    else
                    {
                        reportName = rbBySites.Checked ? "xcrRightsBySiteUser" : "xcrRightsByUserSite";
                    }
                    break;
                case "RptListPerms":
                    reportName = "xcrRightsBySiteUserList";
                    break;
            }
            reportInfo.Add("ReportName", reportName);
            // The file name is the report name with ".rdlc" appended, for example
            // xcrGhostUsers.rdlc.
            reportInfo.Add("ReportFileName", reportName + ".rdlc");
            return reportInfo;
        }

        /// <summary>
        /// Gets the HTML encoded text of a local resource, or the default text if it is not found.
        /// </summary>
        /// <param name="defaultText">The default text.</param>
        /// <param name="ResourceCode">The resource code.</param>
        /// <returns>The encoded resource text.</returns>
        protected string GetLocalResourceText(string defaultText, string ResourceCode)
        {
            string text = "";
            try
            {
                // The lookup runs inside the elevated-privilege wrapper. Any exception from it,
                // including calling ToString on a null result, is caught and logged, and the text
                // is left empty.
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    text = GetLocalResourceObject(ResourceCode).ToString();
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Local Resource Code " + ResourceCode + " not found " + ex.ToString(), new TraceSwitch("GeneralTrace", "GeneralTrace"));
            }
            // An empty or failed lookup falls back to the default text.
            if (string.IsNullOrEmpty(text))
            {
                text = defaultText;
            }
            // The result is HTML-encoded, including a fallback default, so it can be placed in
            // markup.
            return Microsoft.Security.Application.Encoder.HtmlEncode(text);
        }

        /// <summary>
        /// Gets the text of a global resource, or the default text if it is not found.
        /// </summary>
        /// <param name="ResourceFileName">Name of the resource file.</param>
        /// <param name="ResourceCode">The resource code.</param>
        /// <param name="defaultText">The default text.</param>
        /// <returns>The resource text.</returns>
        protected string GetGlobalResourceText(string ResourceFileName, string ResourceCode, string defaultText)
        {
            string text = "";
            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    // The global lookup runs elevated in the same way, and any failure is logged
                    // and leaves the text empty.
                    text = GetGlobalResourceObject(ResourceFileName, ResourceCode).ToString();
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Global Resource Code " + ResourceCode + " not found " + ex.ToString(), new TraceSwitch("GeneralTrace", "GeneralTrace"));
            }
            if (string.IsNullOrEmpty(text))
            {
                text = defaultText;
            }
            // Unlike the local variant, this text is returned without encoding.
            return text;
        }

        /// <summary>
        /// Opens the people picker dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void btnGetUserFromPeoplePicker_Click(object sender, EventArgs e)
        {
            // The sender must be an xcButton, because the cast throws otherwise.
            xcButton button = (xcButton)sender;
            string buttonId = button.ID;
            // Only these two button ids do anything; any other sender is ignored.
            if (buttonId == "btnDupUser" || buttonId == "btnUser")
            {
                // The dialog URL carries the session id so that the picker's result can be tied to
                // this session.
                string url = string.Format(CoreCommon.FSLayoutsBelvovan() + "PeoplePickerDialog.aspx?SessionId={0}", Master.SessionId);
                // The startup script runs on the client after the partial postback and opens the
                // picker.
                ScriptManager.RegisterStartupScript(button, typeof(xcButton), "alertScript", "OpenPeoplePickerDialog('" + url + "');", true);
                // The duplicate-user button refreshes the association panel and returns; the user
                // button refreshes the member panel instead.
                if (button.ID == "btnDupUser")
                {
                    updAssocButtons.Update();
                    return;
                }
                updMemberButtons.Update();
            }
        }

        /// <summary>
        /// Handles the linked group buttons: create, synchronize, schedule and unlink.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void btnProcessLinkGroup_Click(object sender, EventArgs e)
        {
            string url = "";
            xcButton button = (xcButton)sender;
            switch (button.ID)
            {
                case "btnNewLinkGroup":
                case "btnNewLinkMember":
                    {
                        string urlFormat = "xcManageLinkGroups.aspx?SessionId={0}&Task={1}&LinkedGroupId={2}";
                        string jobCode = button.ID == "btnNewLinkGroup" ? "CreateLinkGroup" : "CreateLinkMember";
                        // A new group passes "-1" as the linked group id, while a new member
                        // passes the selected model id it will be attached to.
                        string linkedGroupId = button.ID == "btnNewLinkGroup" ? "-1" : GetSelectedModelId();
                        // The job contract is carried in the URL through PassObjectInURL, so the
                        // target page receives the user, the job code and the action type.
                        url = MenuCommon.PassObjectInURL(new xcJobDataContract
                        {
                            sUser = SPAccessC.GetUserName(),
                            sParmXml = "",
                            sJobScopeXml = "",
                            sJobCode = jobCode,
                            sJobType = "Action"
                        }, string.Format(urlFormat, Master.SessionId, jobCode, linkedGroupId));
                        ScriptManager.RegisterStartupScript(button, typeof(xcButton), "alertScript", "OpenAddLinkedGroupsWindow('" + url + "');", true);
                        if (button.ID == "btnNewLinkGroup")
                        {
                            updAssocButtons.Update();
                        }
                        else
                        {
                            updMemberButtons.Update();
                        }
                        break;
                    }
                case "btnSyncNow":
                case "btnSyncNowMember":
                    {
                        // The member button restricts the work to the checked dependents, while
                        // the group button takes all dependents of the model.
                        string modelId = GetSelectedModelId();
                        List<PTTreeNode> wrkList = ValidateSyncInput(modelId, button.ID == "btnSyncNowMember");
                        // Null means validation has already shown its message and refreshed the
                        // panel.
                        if (wrkList == null)
                        {
                            return;
                        }
                        try
                        {
                            ProcessSynchronization(modelId, wrkList, false);
                            showActionResults();
                        }
                        catch (Exception ex)
                        {
                            // On failure the exception message is shown as an error alert, and the
                            // results view is not shown.
                            ShowMessage("", xcAdminResources.GrpMgr_SynchronizationFailed + ": " + ex.Message, xcPageProto.AlertType.Error, 0, 0);
                            if (button.ID == "btnSyncNow")
                            {
                                updAssocButtons.Update();
                            }
                            else
                            {
                                updMemberButtons.Update();
                            }
                        }
                        break;
                    }
                case "btnSyncSchedule":
                case "btnSyncScheduleMember":
                    {
                        string modelId = GetSelectedModelId();
                        // Scheduling passes false for both buttons, so the job scope holds all
                        // dependents of the model.
                        List<PTTreeNode> wrkList = ValidateSyncInput(modelId, false);
                        if (wrkList == null)
                        {
                            return;
                        }
                        // scheduleData is filled on the page and then serialized into the URL: the
                        // model id goes in as an XML string parameter, and the dependent nodes go
                        // in as the job scope.
                        scheduleData.sUser = SPAccessC.GetUserName();
                        scheduleData.nUserId = CommonC.GetUserId(scheduleData.sUser);
                        scheduleData.sParmXml = CoreCommon.SerializeObjectToXML(modelId, typeof(string));
                        scheduleData.sJobScopeXml = xcSchedule.SerializeSelection(wrkList);
                        scheduleData.sJobCode = "SynchronizeGroups";
                        scheduleData.sJobType = "Action";
                        // The part of the page title after the first '>' becomes the header title,
                        // so the title must contain a '>' or the index throws.
                        string[] titleParts = GetTitle().Split(new char[] { '>' });
                        string dialogTitle = Title;
                        url = string.Format("xcScheduleMaint.aspx?SessionId={0}&DialogTitle={1}&HeaderTitle={2}", Master.SessionId, System.Web.HttpUtility.UrlEncode(dialogTitle), System.Web.HttpUtility.UrlEncode(titleParts[1]));
                        url = MenuCommon.PassObjectInURL(scheduleData, url);
                        // The URL is JavaScript-string encoded because it is placed inside a
                        // single-quoted script literal.
                        ScriptManager.RegisterStartupScript(button, typeof(xcButton), "alertScript", "OpenScheduleWindow('" + System.Web.HttpUtility.JavaScriptStringEncode(url) + "');", true);
                        if (button.ID == "btnSyncSchedule")
                        {
                            updAssocButtons.Update();
                        }
                        else
                        {
                            updMemberButtons.Update();
                        }
                        break;
                    }
                case "btnUnLinkGroups":
                    {
                        string homeFarmUrl = CoreCommon.GetHomeFarmUrl();
                        // No unlinking is done here: the user is only sent to a confirmation page
                        // carrying the task code ConfirmUnlinkMasterGroup.
                        ScriptManager.RegisterStartupScript(btnUnLinkGroups, typeof(string), "alertScript", "Confirm('" + homeFarmUrl + CoreCommon.FSLayoutsBelvovan() + "xcConfirmation.aspx?msg=Do you also want to Permanantly delete:&task=ConfirmUnlinkMasterGroup');", true);
                        updAssocButtons.Update();
                        break;
                    }
                case "btnUnLinkMembers":
                    {
                        string homeFarmUrl = CoreCommon.GetHomeFarmUrl();
                        // The member variant does the same with the task code ConfirmUnlinkMembers
                        // and refreshes the member panel.
                        ScriptManager.RegisterStartupScript(btnUnLinkMembers, typeof(string), "alertScript", "Confirm('" + homeFarmUrl + CoreCommon.FSLayoutsBelvovan() + "xcConfirmation.aspx?msg=Do you also want to Permanantly delete:&task=ConfirmUnlinkMembers');", true);
                        updMemberButtons.Update();
                        break;
                    }
            }
        }

        /// <summary>
        /// Synchronizes the dependent groups with the selected model group.
        /// </summary>
        /// <param name="selectedModelGroupMgmtId">The selected model group id.</param>
        /// <param name="wrkList">The dependent groups to synchronize.</param>
        /// <param name="isInserting">if set to <c>true</c> the groups are being inserted.</param>
        private void ProcessSynchronization(string selectedModelGroupMgmtId, List<PTTreeNode> wrkList, bool isInserting)
        {
            // groupData is filled with the model group's properties, and its GroupName is then
            // used to resolve the model name.
            GroupData groupData = new GroupData();
            string errorMessage = string.Empty;
            GroupMgmtSupport.GetGroupProperties(selectedModelGroupMgmtId, groupData, ref errorMessage);
            string groupName = groupData.GroupName;
            // When the model name cannot be resolved, a warning naming the group and the
            // association is shown and nothing is synchronized.
            if (!CPCommonA.GetModelName(selectedModelGroupMgmtId, groupData, groupName))
            {
                string message = string.Format(xcAdminResources.GrpMgr_ModelGroupNotFound, groupName, groupData.AssocName);
                ShowMessage("", message, xcPageProto.AlertType.Warning, 0, 0);
                updAssocButtons.Update();
                return;
            }
            groupData.isInserting = isInserting;
            // A fresh task id is taken before syncing, and it is passed to SynchronizeSelection so
            // the work is recorded under it.
            Master.GetNewTaskID();
            bool digestChanged = false;
            // digestSetting holds the previous value returned by DisableWebAppDigest, so the
            // finally block can put it back.
            bool digestSetting = false;
            try
            {
                digestChanged = true;
                digestSetting = SPAccessA.DisableWebAppDigest();
            }
            catch (Exception ex)
            {
                // A failure to change the digest setting is logged as a warning, and the sync
                // still runs.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Changing FormDigestSettings: \n" + ex.ToString(), GroupMgmtSupport.SPGroupManagementSwitch);
            }
            try
            {
                GroupMgmtSupport.SynchronizeSelection(Master.TaskID, groupData, wrkList, Master.SessionId, isInserting, false);
            }
            finally
            {
                // Restoring in finally keeps the setting from staying disabled when the sync
                // throws.
                if (digestChanged)
                {
                    SPAccessA.RestoreWAPDigest(digestSetting);
                }
            }
            string status = "";
            // Collected messages are joined with "; " ahead of the action status. Example:
            // ["A","B"] gives "A; B " followed by the status text.
            if (messages.Count > 0)
            {
                status = string.Join("; ", messages.ToArray()) + " ";
            }
            SetStatus(status + MenuCommon.GetActionStatus(groupData) + " " + xcAdminResources.REPORTGEN);
        }

        /// <summary>
        /// Validates the synchronization input and returns the dependent groups to work on.
        /// </summary>
        /// <param name="selectedModelGroupMgmtId">The selected model group id.</param>
        /// <param name="bMemberSelectionOnly">if set to <c>true</c> only the selected dependents are used.</param>
        /// <returns>The dependent groups, or null when the input is not valid.</returns>
        private List<PTTreeNode> ValidateSyncInput(string selectedModelGroupMgmtId, bool bMemberSelectionOnly)
        {
            List<PTTreeNode> wrkList = null;
            string message = string.Empty;
            // "-1" stands for no model group being selected.
            if (selectedModelGroupMgmtId == "-1")
            {
                message = xcAdminResources.GrpMgr_NoValidGroupSelected;
            }
            else
            {
                List<string> dependentIds = new List<string>();
                // In member-only mode the checked dependent ids are passed; otherwise an empty id
                // list is passed.
                if (bMemberSelectionOnly)
                {
                    dependentIds = GetSelectedDependentIdList();
                }
                wrkList = GroupMgmtSupport.GetAssocSelection(selectedModelGroupMgmtId, false, dependentIds);
                // Finding no dependent groups also counts as invalid input.
                if (wrkList.Count == 0)
                {
                    message = xcAdminResources.GrpMgr_NoDependentGroups;
                }
            }
            // Any message means the input is invalid, so the error is shown, the panel is
            // refreshed and null is returned so the caller stops.
            if (message != string.Empty)
            {
                ShowMessage("", message, xcPageProto.AlertType.Error, 0, 0);
                updAssocButtons.Update();
                return null;
            }
            return wrkList;
        }

        /// <summary>
        /// Disconnects the selected dependent groups from the model group, optionally deleting them.
        /// </summary>
        /// <param name="blnDelete">if set to <c>true</c> the dependent groups are deleted.</param>
        private void Disconnect(bool blnDelete)
        {
            string status = string.Empty;
            List<string> dependentIds = null;
            // With no selected rows nothing happens, and the grid is not even rebound.
            if (xcGridMembers.SelectedItems.Count > 0)
            {
                try
                {
                    string modelId = GetSelectedModelId();
                    dependentIds = GetSelectedDependentIdList();
                    // Dissolving runs under a fresh task id passed to DissolveAssoc.
                    Master.GetNewTaskID();
                    UsrMgrData usrMgrData = new UsrMgrData();
                    GroupMgmtSupport.DissolveAssoc(usrMgrData, modelId, blnDelete, dependentIds, Master.TaskID);
                    // Deleting reports the action status and shows the results, while
                    // disconnecting only shows a plain message.
                    if (blnDelete)
                    {
                        status = xcAdminResources.GrpMgr_DependantDeleted + ". " + MenuCommon.GetActionStatus(usrMgrData) + " " + xcAdminResources.REPORTGEN;
                        showActionResults();
                    }
                    else
                    {
                        status = xcAdminResources.GrpMgr_DependantDisconnected;
                    }
                    SetStatus(status);
                }
                catch (Exception ex)
                {
                    // The error is shown as an alert, and the grid is still rebound below.
                    ShowMessage("", xcAdminResources.GrpMgr_DisconnectionFailed + ": " + ex.Message, xcPageProto.AlertType.Error, 0, 0);
                }
                // The grid is rebound and its panel updated so the dependents are shown as they
                // stand now, and the unlink button is enabled only while rows remain selected.
                xcGridMembers.Rebind();
                updmembers.Update();
                btnUnLinkMembers.Enabled = GetSelectedDependentRowCount() > 0;
            }
        }
    }
}
