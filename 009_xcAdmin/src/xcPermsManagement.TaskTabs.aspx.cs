/*
 * Decides which tabs of the task tab strip are shown for the task picked in the parent "what to
 * do" menu and its child menu, and resets the controls on those tabs to their defaults for that
 * task. GetCurrentTask and GetCurrentTaskText turn the selected menu values and texts into a
 * two-entry list: parent first, child second. LoadTabstrip shows or hides tabs from that list.
 * SetupTabsForAction then runs LoadTabstrip, setupDefaultsforTask, the page title and the Run Now
 * / Schedule buttons in that order. ResetScreenControls returns the page to its starting state,
 * with every tab hidden and the action buttons disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.CPCommon;
using Belvovan.SPObjects;
using Belvovan.Lib;
using cpPresenter.IView;
using cpPresenter.Presenter;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Belvovan.CommonCore;
using System.Linq.Expressions;
using galsaRio.Logic;
using Telerik.Web.UI;


namespace xcAdmin
{
    /// <summary>
    /// SAM Permissions Management page logic
    /// </summary>
    public partial class xcPermsManagement : xcPage, IPermsMgrView, xcIView
    {
        #region parent-child menu methods

        /// <summary>
        /// Load tab strip to only show tabs needed for the current task
        /// </summary>
        /// <param name="Initialize">true - first pass through</param>
        protected void LoadTabstrip(Boolean Initialize = false)
        {
            {
                // Writes a verbose trace entry naming this method, tagged with the navigation
                // switch.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "LoadTabstrip", galsaRio.Logic.CoreCommon.NavigationSwitch);

                // Each constant is a position both in the radtabs list and in rmTabs.Items, so it
                // must match where the tab sits in the strip. Note that tabMgrParent is 7 and
                // tabPathScope is 8, which is not the order they are declared in.
                const int tabSelectScope = 0;
                const int tabSelectUsers = 1;
                const int tabSelectGroups = 2;
                const int tabOptions = 3;
                const int tabReportParams = 4;
                const int tabPaths = 5;
                const int tabPathOptions = 6;
                const int tabPathScope = 8;
                const int tabMgrParent = 7;

                //Option to show certain tabs
                List<bool> radtabs = new List<bool>() { false, false, false, false, false, false, false, false, false };
                // CurrentTask stays empty when Initialize is true. All nine flags in radtabs then
                // stay false, so the loop below hides every tab, including ones a previous task
                // had shown.
                List<string> CurrentTask = new List<string>();

                // if initial load then all menu items are hidden
                // this makes sure they are hidden after a reset is called
                if (!Initialize)
                {
                    // GetCurrentTask always returns two entries, parent then child, so the Count
                    // check passes whenever this branch runs. Index 1 is the child task value used
                    // by the switch.
                    CurrentTask = GetCurrentTask();
                    if (CurrentTask.Count > 0)
                    {
                        // The parent tab is shown for every task by default. Only the
                        // ManageAssociations and rbMaintainSelections cases turn it back off.
                        radtabs[tabMgrParent] = true;
                        // The switch is on the child value. For Maintain Selections,
                        // GetCurrentTask copies the parent value into the child slot, which is why
                        // the "rbMaintainSelections" case below can match here.
                        switch (CurrentTask[1])
                        {

                            // All report tasks share the scope, report parameters and path scope
                            // tabs. They differ only in whether the users tab is shown.
                            case "RptOrphanedDomainUsers":
                            case "RptCompUserAnal":
                            case "RptSPGroupAnal":
                            case "RptPermChanges":
                            case "RptSitePerms":
                            case "RptListPerms":
                                {
                                    radtabs[tabSelectScope] = true;
                                    // For example, RptOrphanedDomainUsers hides the Users tab,
                                    // while RptSitePerms and the other reports in this group show
                                    // it.
                                    radtabs[tabSelectUsers] = (CurrentTask[1] == "RptOrphanedDomainUsers" ? false : true);
                                    radtabs[tabReportParams] = true;
                                    radtabs[tabPathScope] = true;
                                }
                                break;

                            // Manage Associations uses only the two path tabs, and it also hides
                            // the parent tab that was switched on above.
                            case "ManageAssociations":
                                {
                                    radtabs[tabPaths] = true;
                                    radtabs[tabPathOptions] = true;
                                    radtabs[tabMgrParent] = false;
                                }
                                break;

                            // Duplicating site security needs a scope, the options tab and path
                            // scope, but no user or group selection.
                            case "DupSiteSecurity":
                                {
                                    radtabs[tabSelectScope] = true;
                                    radtabs[tabOptions] = true;
                                    radtabs[tabPathScope] = true;

                                }
                                break;


                            case "AddUsersToSPGroup":
                            case "DupPermsFromUser":
                            case "DirectUserPerms":
                            case "DelUserPerms":
                            case "DelSPGroupPerms":
                            case "DelSPGroup":
                                {
                                    radtabs[tabSelectScope] = true;
                                    // The group-delete tasks pick groups instead of users. Traced
                                    // results: DelSPGroup gives users false, groups true, options
                                    // false. DelSPGroupPerms gives users false, groups true,
                                    // options true. AddUsersToSPGroup gives users true, groups
                                    // false, options true.
                                    radtabs[tabSelectUsers] = (CurrentTask[1] == "DelSPGroupPerms" || CurrentTask[1] == "DelSPGroup" ? false : true);
                                    radtabs[tabSelectGroups] = (CurrentTask[1] == "DelSPGroupPerms" || CurrentTask[1] == "DelSPGroup" ? true : false);
                                    radtabs[tabOptions] = (CurrentTask[1] == "DelSPGroup" ? false : true);
                                    radtabs[tabPathScope] = true;
                                }
                                break;

                            // Maintaining saved selections shows only the options tab, which holds
                            // the reusable selection grid, and hides the parent tab.
                            case "rbMaintainSelections":
                                {
                                    radtabs[tabOptions] = true;
                                    radtabs[tabMgrParent] = false;
                                }
                                break;

                            // An unrecognised child leaves only the parent tab visible, because
                            // tabMgrParent was already set to true above.
                            default: break;
                        } // end of switch
                    }
                }

                // The loop indexes rmTabs.Items by position for all nine flags. The strip must
                // therefore hold at least nine items, in the order the constants assume, or
                // Items[i] will throw.
                for (int i = 0; i < radtabs.Count; i++)
                {
                    rmTabs.Items[i].Visible = radtabs[i];

                    // disable the path scope tab when 
                    // tab is visible.
                    if (i == tabPathScope && radtabs[i])
                    {
                        // The path scope tab is shown but greyed out whenever it is visible. This
                        // method only ever sets Enabled to false and never back to true.
                        rmTabs.Items[i].Enabled = false;
                    }
                }

                //force refresh
                this.updTabStrip.Update();
            }
        }

        /// <summary>
        /// Setup the tabs based on the action selcted
        /// </summary>
        protected void SetupTabsForAction()
        {

            // Writes a verbose trace entry naming this method, tagged with the navigation switch.
            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "SetupTabsForAction", galsaRio.Logic.CoreCommon.NavigationSwitch);

            // LoadTabstrip must run before setupDefaultsforTask, because that method resets
            // controls only on tabs that are currently visible.
            LoadTabstrip();

            string TitleText = "";
            List<string> CurrentTask = GetCurrentTask();
            // With ForSummaryPage set to true, the child text is empty for Maintain Selections, so
            // the title shows the parent text alone.
            List<string> TaskText = GetCurrentTaskText(true);
            // The title is built from the texts: parent "A" and child "B" give "A > B". A parent
            // with no child text gives just "A", and an empty parent text leaves the title empty.
            if (!String.IsNullOrEmpty(TaskText[0]))
            {
                TitleText = TaskText[0];
                if (!String.IsNullOrEmpty(TaskText[1]))
                {
                    TitleText = TitleText + " > " + TaskText[1];
                }
            }
            // Resets the defaults on the tabs LoadTabstrip just made visible for this task.
            setupDefaultsforTask(CurrentTask);

            SetTitle(TitleText);
            // run now and scheduling options can't be used for maintain selections and manage associations
            bool ShowNavButtons = true;
            // The child slot is checked for Manage Associations, while the parent slot is checked
            // for Maintain Selections. Neither task can be run now or scheduled.
            if (CurrentTask[1] == "ManageAssociations")
            {
                ShowNavButtons = false;
            }
            if (CurrentTask[0] == "rbMaintainSelections")
            {
                ShowNavButtons = false;
            }

            btnRunNow1.Visible = ShowNavButtons;
            btnSchedule1.Visible = ShowNavButtons;

            // ResetScreenControls leaves these buttons visible but disabled, so they are enabled
            // here once a task has been chosen.
            if (btnRunNow1.Visible)
            {
                btnRunNow1.Enabled = true;
            }
            if (btnSchedule1.Visible)
            {
                btnSchedule1.Enabled = true;
            }

            // Refreshes the navigation button panel so the visibility and enabled changes reach
            // the browser on a partial postback.
            updNavButtons.Update();
        }

        /// <summary>
        /// Reset screen to inital state (do not change main menu choice)
        /// Reset - Cancel
        /// </summary>
        /// <param name="UpdateThePanel"></param>
        protected void ResetScreenControls(Boolean UpdateThePanel)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "ResetScreenControls", galsaRio.Logic.CoreCommon.NavigationSwitch);

            // Clears the selection on every item of the main menu, so no task stays chosen after
            // the reset.
            foreach (RadMenuItem item in rmWhatToDo.Items)
            {
                item.Selected = false;
            }
            // After the menu panel is refreshed, LoadTabstrip(true) hides every tab, and then a
            // new task ID is requested from the master page.
            this.updWhatToDo.Update();

            // hide all tabs;
            LoadTabstrip(true);

            //get new tasking id
            Master.GetNewTaskID();

            //reset status message
            Master.ShowMaintainSelectionHelp = false;
            // Clears the page title and shows the default view, so no tab content remains on
            // screen.
            SetTitle("");
            //By default show the first view in the multipage control
            this.SetPageView("DefaultView");

            // The full control reset and the status message clear happen only when UpdateThePanel
            // is true. Otherwise the previous control values and status are kept.
            if (UpdateThePanel)
            {
                //reset the state of all the controls
                ResetAllControlsState();
            }

            // control button - run now or schedule
            // call, to make sure buttons are visible and disabled.
            btnCancel1.Visible = false;
            // Run Now and Schedule stay visible but disabled until SetupTabsForAction enables them
            // for a task that supports them.
            btnRunNow1.Visible = true;
            btnRunNow1.Enabled = false;
            btnSchedule1.Visible = true;
            btnSchedule1.Enabled = false;
            updNavButtons.Update();

            if (UpdateThePanel)
            {
                // The status line is cleared only on a full reset, so a status message set just
                // before a partial reset stays visible.
                Master.SetStatus("");
            }

        }
        /// <summary>
        /// Get current selection in the WhatToDo menu
        /// if the selection isn't rbMaintainSelections, then 
        /// we also need the child value from the Tabstrip
        /// </summary>
        /// <returns></returns>
        protected List<string> GetCurrentTask()
        {
            // Builds a fixed two-entry list, where index 0 is the selected parent value and index
            // 1 is the child value. Callers index both entries directly.
            List<string> TaskValue = new List<string>();
            string parent = "";
            string child = "";
            parent = SelectedParent;
            // default to ManageSelections, because it doesn't 
            // have child menu items. 
            if (SelectedParent == "rbMaintainSelections")
            {
                // Maintain Selections has no child menu, so the parent value is repeated as the
                // child. Both CurrentTask[0] and CurrentTask[1] then read "rbMaintainSelections".
                child = SelectedParent;
            }
            else
            {
                // For every other parent, the child comes from the child menu selection.
                child = SelectedChild;
            }
            TaskValue.Add(parent);
            TaskValue.Add(child);

            return TaskValue;
        }
        /// <summary>
        /// Return space-separated text for both parent and child menu items
        /// </summary>
        /// <returns></returns>
        protected List<string> GetCurrentTaskText(Boolean ForSummaryPage = false)
        {

            // Returns parent text then child text, the same layout as GetCurrentTask but with
            // display strings.
            List<string> TaskText = new List<string>();
            string parent = "";
            string child = "";
            parent = SelectedParentText;
            child = SelectedChildText;
            // For Maintain Selections, the child text becomes the parent text. On the summary page
            // (ForSummaryPage true) it is empty instead, which keeps the title from repeating the
            // same words twice.
            if (SelectedParent == "rbMaintainSelections")
            {
                // only need the parent(MaintainSelections)
                // string          
                child = (!ForSummaryPage ? SelectedParentText : "");
            }
            TaskText.Add(parent);
            TaskText.Add(child);

            return TaskText;
        }

        /// <summary>
        /// Set controls to default states based on task to be performed
        /// 
        /// </summary>
        /// <param name="task"></param>
        protected void setupDefaultsforTask(List<string> task)
        {


            // reset report url
            hfReportUrl.Value = "";

            // loop over the tabstrip and reset all controls to default state
            // only the tabs that are visible will update their controls.
            foreach (RadMenuItem parentItem in this.rmTabs.Items)
            {
                // Hidden tabs are skipped, so their controls keep whatever values they had before.
                if (parentItem.Visible)
                {

                    // The tab item's Value chooses which group of controls to reset. Values other
                    // than the five handled below, such as the path tabs, fall to default and are
                    // left untouched.
                    string ControlName = (parentItem).Value;
                    switch (ControlName)
                    {
                        // Clears all three scope radio buttons, empties the quick search tree,
                        // clears the change selection tree and rebinds the reusable selections
                        // grid.
                        case "SelectScope":
                            this.rbSelectScope1.Checked = false;
                            this.rbSelectScope2.Checked = false;
                            this.rbSelectScope3.Checked = false;
                            this.ChangeSelection.tvQS.Nodes.Clear();
                            this.ClearTree(ChangeSelection);
                            this.grdReusableSelections.Rebind();
                            break;
                        // SelectGroups falls through into SelectUsers, so both tabs run the same
                        // reset of the user and group pickers.
                        case "SelectGroups":
                        //fall thru
                        case "SelectUsers":
                            {

                                // Either user editor may be null. Each one that exists is given an
                                // empty list, which clears any users picked earlier.
                                if (objEditor != null)
                                {
                                    objEditor.UpdateUsers(new ArrayList());
                                }
                                if (objEditorFrom != null)
                                {
                                    objEditorFrom.UpdateUsers(new ArrayList());
                                }
                                // "Select all users" starts checked only for report tasks, and not
                                // for RptCompUserAnal. For example, parent rbReportOnPerms with
                                // child RptSitePerms gives true, with child RptCompUserAnal gives
                                // false, and any non-report parent gives false.
                                this.chkSelectUsersAll.Checked = (task[0] == "rbReportOnPerms" && task[1] == "RptCompUserAnal" ? false : (task[0] == "rbReportOnPerms" ? true : false));
                                this.chkSelectUsers1.Checked = false;
                                this.chkSelectUsers2.Checked = false;
                                this.chkSelectUsers3.Checked = false;
                                this.txtUserwc.Text = "";
                                // The profile property dropdowns are reset only when the profile
                                // service is enabled.
                                if (ctrlr.isProfileServiceEnabled)
                                {
                                    // SelectedItem is null when nothing is selected, so the index
                                    // check prevents a null dereference.
                                    if (this.drpPropertyName.SelectedIndex > -1)
                                    {
                                        this.drpPropertyName.SelectedItem.Selected = false;
                                    }
                                    if (this.drpPropertyValue.Items.Count > 0)
                                    {
                                        this.drpPropertyValue.Items.Clear();
                                    }
                                    this.drpPropertyValue.Text = "";
                                }

                                // The group-delete tasks also need the delete group picker made
                                // available on this tab.
                                if (task[1] == "DelSPGroupPerms" || task[1] == "DelSPGroup")
                                {
                                    SetGroupPickerAvailable(DeleteGrpSelection);
                                }

                            }
                            break;
                        case "ReportParams":
                            // Add all the report defaults
                            this.rbBySites.Checked = true;
                            this.rbByUsers.Checked = false;
                            this.chkIncludeList.Checked = false;
                            this.chkIncludeListItems.Checked = false;
                            // check discovery switch is on and enable disable respective radio buttons accordingly
                            this.rbUseCacheData.Enabled = galsaRio.Logic.CoreCommon.isDiscoveryEnabled ? true : false;
                            // The tooltip is set only in the disabled case. Nothing here clears it
                            // when discovery is on.
                            if(!this.rbUseCacheData.Enabled)
                                this.rbUseCacheData.ToolTip = xcAdminResources.RequiresDiscovery2;
                            // Exactly one data source ends up checked: cached data when discovery
                            // is on, real-time data otherwise.
                            this.rbUseCacheData.Checked = galsaRio.Logic.CoreCommon.isDiscoveryEnabled ? true : false;
                            this.rbUseRealTime.Checked = !galsaRio.Logic.CoreCommon.isDiscoveryEnabled ? true : false;
                            this.chkExpandResults.Checked = true;
                            this.chkUniquePerms.Checked = true;
                            this.chkIncludeUsersWithADGroup.Checked = false;
                            this.chkIncludeADGroupMembers.Checked = false;
                            this.chkIncludeDirectPermsOnly.Checked = false;
                            this.chkAnonymousOnly.Checked = false;
                            // Both list boxes go back to their first entry.
                            this.lstPermLevels.SelectedIndex = 0;
                            this.lstSPGroupsToShow.SelectedIndex = 0;
                            // hide all param groups
                            this.phSPGroupAnal.Visible = false;
                            this.phReportPermLevels.Visible = false;
                            this.phReportOtherPermLevels.Visible = false;
                            this.pnlLimitReportTo.Visible = false;
                            this.phPermChanges.Visible = false;
                            this.phReportParameters.Visible = false;
                            this.phAdvancedSettings.Visible = false;
                            this.phPermReportTypes.Visible = false;
                            this.phIncludeListsAndItems.Visible = false;
                            this.lblGroupBy.Visible = false;
                            this.rbBySites.Visible = false;
                            this.rbByUsers.Visible = false;
                            this.chkIncludeList.Visible = false;
                            this.chkIncludeListItems.Visible = false;
                            this.chkCalcTotUsersWithPerms.Visible = false;
                            this.rbUseCacheData.Visible = false;
                            this.rbUseRealTime.Visible = false;
                            this.chkExpandResults.Visible = false;
                            this.chkUniquePerms.Visible = false;
                            this.chkIncludeUsersWithADGroup.Visible = false;
                            this.chkIncludeADGroupMembers.Visible = false;
                            this.chkIncludeDirectPermsOnly.Visible = false;
                            this.chkAnonymousOnly.Visible = false;
                            // Default label text for the permission-level filter. RptSPGroupAnal
                            // replaces it with the group wording.
                            this.lblRptPermLevels.Text = GetLocalResourceText("Limit to users with permission level(s):", "LimitToUsersPermLevels");
                            this.txtOtherLevels.Text = "";

                            // Chooses the report-specific help link and the parameter controls to
                            // show, based on the child task.
                            switch (task[1])
                            {
                                case "RptSitePerms":
                                case "RptListPerms":
                                    {
                                        // One help link serves both reports, and the help resource
                                        // is picked by which of the two tasks is selected.
                                        this.lnkHelpParams.NavigateUrl = "javascript:this.OpenHelpEx('" + (task[1] == "RptSitePerms" ? Resources.Help.TabParamSitePerms : Resources.Help.TabParamListPerms) + "');";
                                        // The grouping, list/item inclusion and
                                        // cache-versus-real-time options are shown only for site
                                        // permissions. List permissions hides them.
                                        Boolean isSitePerms = (task[1] == "RptSitePerms");

                                        this.phPermReportTypes.Visible = isSitePerms;
                                        this.phIncludeListsAndItems.Visible = isSitePerms;
                                        this.lblGroupBy.Visible = isSitePerms;
                                        this.rbBySites.Visible = isSitePerms;
                                        this.rbByUsers.Visible = isSitePerms;
                                        this.chkIncludeList.Visible = isSitePerms;
                                        this.chkIncludeListItems.Visible = isSitePerms;
                                        this.rbUseCacheData.Visible = isSitePerms;
                                        this.rbUseRealTime.Visible = isSitePerms;
                                        // These parameter and advanced settings are shown for both
                                        // site and list permission reports.
                                        this.phReportParameters.Visible = true;
                                        this.chkCalcTotUsersWithPerms.Visible = true;

                                        this.phAdvancedSettings.Visible = true;
                                        this.phReportPermLevels.Visible = true;
                                        this.phReportOtherPermLevels.Visible = true;
                                        this.chkExpandResults.Visible = true;
                                        this.chkUniquePerms.Visible = true;
                                        this.chkIncludeUsersWithADGroup.Visible = true;
                                        this.chkIncludeADGroupMembers.Visible = true;
                                        this.chkIncludeDirectPermsOnly.Visible = true;
                                        this.chkAnonymousOnly.Visible = true;

                                        // Fills the permission-level filter list after the panels
                                        // that display it have been made visible.
                                        this.LoadLimitPermsList();

                                        break;
                                    }
                                // The permission changes report shows grouping and the change
                                // parameters, but not the list/item inclusion or cache options.
                                case "RptPermChanges":
                                    {
                                        this.lnkHelpParams.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamPermChanges + "');";

                                        this.phPermReportTypes.Visible = true;
                                        this.lblGroupBy.Visible = true;
                                        this.rbBySites.Visible = true;
                                        this.rbByUsers.Visible = true;
                                        this.phPermChanges.Visible = true;

                                        this.phAdvancedSettings.Visible = true;
                                        this.phReportPermLevels.Visible = true;
                                        this.phReportOtherPermLevels.Visible = true;
                                        this.chkExpandResults.Visible = true;

                                        this.LoadLimitPermsList();
                                        // Also loads the lists used to compare permissions for
                                        // this report.
                                        this.LoadPermCompareLists();


                                        break;
                                    }
                                // Computer user analysis shows the list item option and advanced
                                // settings, and explicitly keeps the permission-level filter
                                // hidden.
                                case "RptCompUserAnal":
                                    {
                                        this.lnkHelpParams.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamCompUserInfo + "');";
                                        this.phReportParameters.Visible = true;
                                        this.phIncludeListsAndItems.Visible = true;
                                        this.chkIncludeListItems.Visible = true;

                                        this.phAdvancedSettings.Visible = true;
                                        this.phReportPermLevels.Visible = false;
                                        this.chkExpandResults.Visible = true;
                                        this.chkUniquePerms.Visible = true;

                                        break;
                                    }
                                // Group analysis clears the group name filter and the list/item
                                // checkbox, shows them, and resets the group list to its first
                                // entry after loading the permission levels.
                                case "RptSPGroupAnal":
                                    {
                                        this.lnkHelpParams.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamGroupPerms + "');";
                                        this.phSPGroupAnal.Visible = true;
                                        this.lstSPGroupsToShow.Visible = true;
                                        this.txtSPGroupNameIncludes.Text = "";
                                        this.chkIncludeListAndItems.Checked = false;
                                        this.chkIncludeListAndItems.Visible = true;

                                        this.phAdvancedSettings.Visible = true;
                                        this.phReportPermLevels.Visible = true;
                                        // Changes the label wording from users to groups for this
                                        // report.
                                        this.lblRptPermLevels.Text = GetLocalResourceText("Limit to groups with permission level(s):", "LimitToGroupsPermLevels");
                                        this.chkExpandResults.Visible = true;
                                        this.chkUniquePerms.Visible = true;

                                        this.LoadLimitPermsList();
                                        this.lstSPGroupsToShow.SelectedIndex = 0;
                                        break;
                                    }
                                // The orphaned users report shows the limit-report-to panel and
                                // loads its list, instead of the permission-level filter.
                                case "RptOrphanedDomainUsers":
                                    {
                                        this.lnkHelpParams.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamOrphanedUsers + "');";
                                        this.pnlLimitReportTo.Visible = true;

                                        this.phAdvancedSettings.Visible = true;
                                        this.chkExpandResults.Visible = true;
                                        this.chkUniquePerms.Visible = true;
                                        // Loads the choices for the limit-report-to panel that was
                                        // just made visible.
                                        this.LoadLimitReportList();
                                        break;
                                    }

                                // For any other child task, all parameter groups stay hidden from
                                // the reset above.
                                default: break;

                            }
                            break;
                        case "Options":

                            // Reset all the elements in the options panel
                            this.txtSelectionName.Text = "";
                            // Clears the selection name and description, and sets the default for
                            // duplicated permissions to add rather than replace.
                            this.txtSelectionDescrp.Text = "";
                            // "Add to permissions" is the default; "Replace permissions" and
                            // backup start unchecked.
                            this.rbAddToPerms.Checked = true;
                            this.rbReplacePerms.Checked = false;
                            this.chkBackupPermsBeforeOp.Checked = false;
                            this.ddlDirectPerms.SelectedIndex = 0;
                            this.chkLists.Checked = false;
                            this.chkItems.Checked = false;
                            this.chkDeleteProfile.Checked = false;
                            this.chkBackup.Checked = false;
                            this.chkLeaveGroupPerms.Checked = false;
                            this.chkAlerts.Checked = false;
                            // hide All the chk/radbtn for all groups
                            this.pnlReusableSelection.Visible = false;
                            // Every option panel is hidden first. The switch below then shows only
                            // the panel for the current task.
                            this.phSaveSelectionHeader.Visible = false;
                            this.phAddUsersToSpGroup.Visible = false;
                            this.phDupUserPerms.Visible = false;
                            this.phGrantDirectPerms.Visible = false;
                            this.phDeleteUserPerms.Visible = false;
                            this.phSaveSelection.Visible = false;
                            this.pnlDupSiteSecurity.Visible = false;
                            this.phDupSiteChks.Visible = false;
                            this.pnlPropagate.Visible = false;
                            this.lblddlPerms.Visible = false;
                            this.ddlDirectPerms.Visible = false;
                            // The options help link is shown by default. Only Maintain Selections
                            // hides it.
                            this.phHelpOptions.Visible = true;

                            // Chooses the options panel and help link by child task.
                            switch (task[1])
                            {
                                // This case matches because GetCurrentTask copies the parent value
                                // into the child slot for Maintain Selections.
                                case "rbMaintainSelections":
                                    //show the user select list = default
                                    this.phHelpOptions.Visible = false;
                                    this.pnlReusableSelection.Visible = true;
                                    this.grdSavedSelections.Rebind();
                                    break;
                                case "DupSiteSecurity":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabDupSiteSecurity + "');";

                                    // Clears the destination site tree and points its quick search
                                    // at the farm level. It then hides the search results and
                                    // resizes the control.
                                    this.ClearTree(DupSiteSelection);
                                    this.DupSiteSelection.QuickSearch.TopType = "FARM";
                                    this.DupSiteSelection.QuickSearch.TopGuid = "a";
                                    // Search results start hidden.
                                    this.DupSiteSelection.QuickSearch.ShowResults(false);
                                    this.DupSiteSelection.Resize();

                                    this.pnlDupSiteSecurity.Visible = true;
                                    this.lblDupSiteSecurity.Text = GetLocalResourceText("Duplicate Permissions to the following site(s)", "DupPermsToSites");
                                    // Member handling defaults to merging, with replace and
                                    // do-not-copy turned off.
                                    this.rbMergeMembers.Checked = true;
                                    this.rbReplaceMembers.Checked = false;
                                    this.rbDoNotCopy.Checked = false;
                                    //The following options are only specific to sites and their contents
                                    Boolean Visible = true;
                                    // The local Visible is always true here, so all three site
                                    // options are both shown and checked.
                                    this.phDupSiteChks.Visible = Visible;
                                    this.cbBackupFirst.Visible = Visible;
                                    this.cbReplacePerms.Visible = Visible;
                                    this.cbUniqueDupLists.Visible = Visible;
                                    this.cbReplacePerms.Checked = Visible;
                                    this.cbBackupFirst.Checked = Visible;
                                    this.cbUniqueDupLists.Checked = Visible;

                                    break;
                                // Adding users to a group needs the group picker, so it is made
                                // available and its label set. The propagate panel stays hidden
                                // for this task.
                                case "AddUsersToSPGroup":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionsAddUserToGroup + "');";
                                    this.pnlPropagate.Visible = false;
                                    this.phAddUsersToSpGroup.Visible = true;
                                    SetGroupPickerAvailable(GrpSelection);
                                    this.lblGrpSelection.Text = GetLocalResourceText("Select SharePoint Group to add selected User(s) to", "SelectGroupToAddUser");
                                    break;
                                case "DupPermsFromUser":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionsDupUserPerms + "');";
                                    this.phDupUserPerms.Visible = true;
                                    break;
                                case "DirectUserPerms":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionGrantUserPerms + "');";
                                    // The security list is loaded before the permission dropdown
                                    // is shown, so the dropdown is filled when it appears.
                                    LoadSecurityList();
                                    this.phGrantDirectPerms.Visible = true;
                                    this.pnlPropagate.Visible = true;
                                    this.chkLists.Text = GetLocalResourceText("Add permissions to all lists with unique (not inherited) permissions", "AddPermsToLists");
                                    this.chkItems.Text = GetLocalResourceText("Add permissions to all items with unique (not inherited) permissions", "AddPermsToListItems");
                                    this.lblddlPerms.Visible = true;
                                    this.ddlDirectPerms.Visible = true;
                                    break;
                                case "DelUserPerms":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelUserPerms + "');";
                                    this.phDeleteUserPerms.Visible = true;
                                    break;
                                // Deleting group permissions reuses the grant panel and propagate
                                // checkboxes, but relabels the list and item options with delete
                                // wording.
                                case "DelSPGroupPerms":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelGroupPerms + "');";
                                    this.phGrantDirectPerms.Visible = true;
                                    this.pnlPropagate.Visible = true;
                                    this.chkLists.Text = GetLocalResourceText("Delete permissions from all lists with unique (not inherited) permissions", "DelPermsToLists");
                                    this.chkItems.Text = GetLocalResourceText("Delete permissions from all items with unique (not inherited) permissions", "DelPermsToListItems");
                                    break;
                                // Deleting a group sets only the help link, so every option panel
                                // stays hidden from the reset above.
                                case "DelSPGroup":
                                    this.lnkHelpOptions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelGroup + "');";
                                    break;

                                default: break;
                            }

                            break;

                        default: break;
                    } // end of switch

                } // if it is visible
            }// loop
        }
        #endregion

    }
}
