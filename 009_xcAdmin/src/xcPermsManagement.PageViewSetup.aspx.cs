/*
 * Adjusts the permissions-management page's controls when the user switches to one of its page
 * views, and builds the rows of the summary table that describes the chosen task.
 * setupControlsforPageView branches on the view id and on the two task values from GetCurrentTask:
 * it sets the help link target, heading texts, which panels show, and rebinds grids or trees from
 * the shared Selection.SelectionList. The Load methods fill drop-downs and list boxes from tables
 * supplied by the ctrlr object. NewTable, the AddRow overloads and AddDividerRow build a
 * two-column HTML table. The Get methods turn the current selections into rows for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Telerik.Web.UI;
using Microsoft.Security.Application;
using Belvovan.SPObjects;
using xcAdmin.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using cpPresenter.Presenter;
using galsaRio.Logic;

namespace xcAdmin
{
    
    public partial class xcPermsManagement : Belvovan.Lib.xcPage, cpPresenter.IView.IPermsMgrView, Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Runs once for each view switch. It needs GetCurrentTask to return at least two entries
        /// for the SelectUsers, ReportParams, SelectScope and Options views, because those views
        /// index sTask[1] directly.
        /// </summary>
        protected void setupControlsforPageView(string PageViewId)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "setupControlsforPageView " + PageViewId, CoreCommon.NavigationSwitch);
            // Entry 0 is compared with top-level choices such as "rbReportOnPerms". Entry 1 is
            // compared with sub-task names such as "DupPermsFromUser", so both feed every branch
            // below.
            List<string> sTask = GetCurrentTask();
            switch (PageViewId)
            {
                case "SelectGroups":
                    lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabGroups  + "');";
                    lblSelectedGroup.Text = this.GetLocalResourceText("Select SharePoint Group(s) to Delete", "SelectGroupsToDelete");
                    break;
                case "SelectUsers":
                    lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabUsers + "');";
                    // The panel for picking the source user shows only for the duplicate-from-user
                    // task.
                    phDupFromUser.Visible = sTask[1] == "DupPermsFromUser";
                    // The heading starts from a default and is then replaced by later matching
                    // checks. Because the report check runs last, it wins whenever sTask[0] is
                    // "rbReportOnPerms".
                    lblUserSelectionHeading.Text = this.GetLocalResourceText("Select Users", "SelectUsers");
                    if (sTask[1] == "AddUsersToSPGroup")
                        lblUserSelectionHeading.Text = this.GetLocalResourceText("Grant Permissions to the following user(s)", "GrantPermsToUsers");
                    if (sTask[1] == "DupPermsFromUser")
                        lblUserSelectionHeading.Text = this.GetLocalResourceText("Duplicate permissions to the following user(s)", "DupPermsToUsers");
                    if (sTask[1] == "DelUserPerms")
                        lblUserSelectionHeading.Text = this.GetLocalResourceText("Delete all permissions for the following user(s)", "DelPermsForUser");
                    if (sTask[0] == "rbReportOnPerms")
                        lblUserSelectionHeading.Text = this.GetLocalResourceText("Select user(s) to include in the report", "SelectUsersToInclude");

                    lblSelectUsers.Text = this.GetLocalResourceText("Select User(s):", "lblSelectUsers");
                    if (sTask[1] == "RptSPGroupAnal")
                        lblSelectUsers.Text = this.GetLocalResourceText("Select User(s) contained in selected SharePoint Group(s):", "SelectUsersInSPGroups");

                    // The select-all panel is hidden first so that any non-report task leaves it
                    // hidden. Only the report branch below can show it again.
                    pnlSelectAllUsers.Visible = false;
                    if (sTask[0] == "rbReportOnPerms")
                    {
                        if (sTask[1] == "RptCompUserAnal")
                        {
                            pnlSelectAllUsers.Visible = false;
                            chkSelectUsers3.Visible = false;
                        }
                        else
                        {
                            pnlSelectAllUsers.Visible =  true;
                            // Select-all ends up checked exactly when none of the three
                            // user-selection methods is checked. For example, with chkSelectUsers2
                            // checked it becomes false, and with all three unchecked it becomes
                            // true.
                            chkSelectUsersAll.Checked = (chkSelectUsers1.Checked || chkSelectUsers2.Checked || chkSelectUsers3.Checked) ? false : true;
                            chkSelectUsers3.Visible = true;
                        }
                    }
                    // Each selection method's input area follows its checkbox, so these three
                    // lines run for every task, not only reports.
                    phUserByName.Visible = chkSelectUsers1.Checked;
                    pnlUserByProfileProperty.Visible = chkSelectUsers2.Checked;
                    pnlUserByWildCard.Visible = chkSelectUsers3.Checked;
                    // Refreshes the update panel that holds the user-selection checkboxes, so the
                    // visibility changes above reach the browser on a partial postback.
                    updUserSelectCb.Update();

                    break;
                case "ReportParams":
                    // Only the help target changes here. A sub-task not listed leaves the link's
                    // previous NavigateUrl in place.
                    switch (sTask[1])
                    {
                        case "RptSitePerms":
                        case "RptListPerms":
                            // Site and list permission reports share one case, and the ternary
                            // picks the matching help topic.
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + (sTask[1] == "RptSitePerms" ? Resources.Help.TabParamSitePerms
                                : Resources.Help.TabParamListPerms) + "');"; ;
                            break;
                        case "RptPermChanges":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamPermChanges + "');";
                            break;
                        case "RptCompUserAnal":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamCompUserInfo + "');";
                            break;
                        case "RptSPGroupAnal":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamGroupPerms + "');"; ;
                            break;
                        case "RptOrphanedDomainUsers":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabParamOrphanedUsers + "');";
                            break;
                    }
                    break;
                case "Associations":
                    lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabMasterGroups + "');";
                    // When the stored id is "-1" the master grid is reloaded before the button
                    // state is computed. Any other value leaves the grid as it is.
                    if (SelectedModelGroupMgmtId == "-1")
                        ReloadLinkMasterGrid();
                    // The link-group buttons are enabled only while at least one master row is
                    // selected.
                    SetLinkGroupButtons(GetSelectedMasterRowCount() > 0);
                    break;
                case "AssociationMembers":
                    lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabMemberGroups + "');";
                    // The selected model id is stored before use, because the header, the member
                    // grid and later postbacks all read SelectedModelGroupMgmtId.
                    SelectedModelGroupMgmtId = GetSelectedModelId();
                    DisplayMasterHeaderForMembers(SelectedModelGroupMgmtId);
                    // The member grid is rebound from the linked members of the selected model,
                    // filtered by the current user's id and name from ctrlr. It then refreshes in
                    // its update panel.
                    xcGridMembers.DataSource = GetLinkedGroupMembers(SelectedModelGroupMgmtId, null, ctrlr.UserId.ToString(), ctrlr.UserName);
                    xcGridMembers.Rebind();
                    updmembers.Update();
                    // The member buttons are enabled only when at least one dependent row is
                    // selected, just as the Associations view does for master rows.
                    SetLinkmemberButtons(GetSelectedDependentRowCount() > 0);
                    break;
                case "SelectScope":
                    lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabSelection + "');"; ;
                    lblSelection.Text = this.GetLocalResourceText("Current Selection", "CurrentSelection");
                    // For the duplicate-site task the label changes, because the current selection
                    // here is the source site rather than the target.
                    if (sTask[1] == "DupSiteSecurity")
                        lblSelection.Text = this.GetLocalResourceText("Duplicate permissions from the following site to the selected site(s) on the options tab", "DupPermsFromSite");

                    // All three scope panels are hidden first. Then each checked radio button
                    // reveals its own panel, so unchecked choices never leave a panel visible from
                    // an earlier view.
                    pnlChangeSelection.Visible = false;
                    phReusableSelection.Visible = false;
                    pnlSaveCurrentSelection.Visible = false;
                    if (rbSelectScope1.Checked || rbSelectScope2.Checked || rbSelectScope3.Checked)
                    {
                        if (rbSelectScope1.Checked)
                        {
                            pnlChangeSelection.Visible = true;
                            // Clears the quick-search tree, the result tree and the target menu
                            // before rebuilding. Without this, nodes from an earlier visit would
                            // be added a second time.
                            ChangeSelection.tvQS.Nodes.Clear();
                            ChangeSelection.trvTB.cleanTree(ChangeSelection.trResult);
                            ChangeSelection.ClearTargetMenuNodes();
                            // Root nodes are added first. Each selected node is then attached with
                            // its parent chain from GetNode4Picker, so the tree shows the path
                            // down to every selected item.
                            MenuCommon.AddRootNodes(ChangeSelection.trResult, ChangeSelection.trvTB, this.Selection.SelectionList);
                            foreach (PTTreeNode objtNode in this.Selection.SelectionList)
                            {
                                List<PTTreeNode> lstParents = SelectionCommonA.GetNode4Picker(ChangeSelection.trvTB.CPURL, objtNode);
                                MenuCommon.AddNode(objtNode, ChangeSelection.trResult, ChangeSelection.trvTB, lstParents);
                            }
                            // The quick-search results are hidden and the control is resized after
                            // the rebuild. Its update panel is then refreshed so the new tree is
                            // rendered.
                            ChangeSelection.QuickSearch.ShowResults(false);
                            ChangeSelection.Resize();
                            ChangeSelection.updTreeBuilder.Update();
                        }
                        if (rbSelectScope2.Checked)
                        {
                            phReusableSelection.Visible = true;
                            // Rebinding the grid makes it fetch the saved reusable selections
                            // again each time this view opens.
                            grdReusableSelections.Rebind();
                        }
                        if (rbSelectScope3.Checked)
                        {
                            pnlSaveCurrentSelection.Visible = true;
                        }

                    }
                    updSelectScope.Update();
                    break;
                case "Options":
                    // The help link is made visible first, and the maintain-selections sub-task
                    // hides it again. The other listed sub-tasks only change its target.
                    lnkHelpInstructions.Visible = true;
                    switch (sTask[1])
                    {
                        case "rbMaintainSelections":
                            lnkHelpInstructions.Visible = false;
                            break;
                        case "DupSiteSecurity":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabDupSiteSecurity + "');"; 
                            break;
                        case "AddUsersToSPGroup":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionsAddUserToGroup + "');"; 
                            break;
                        case "DupPermsFromUser":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionsDupUserPerms + "');"; 
                            break;
                        case "DirectUserPerms":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionGrantUserPerms + "');"; 
                            break;
                        case "DelUserPerms":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelUserPerms + "');"; 
                            break;
                        case "DelSPGroupPerms":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelGroupPerms + "');"; 
                            break;
                        case "DelSPGroup":
                            lnkHelpInstructions.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabOptionDelGroup + "');"; 
                            break;
                    }
                    break;
                case "Summary":
                    // The preview placeholder is cleared before the newly built summary control is
                    // added, so each visit shows one summary rather than piling them up.
                    phPreview.Controls.Clear();
                    phPreview.Controls.Add(loadSummaryPage(sTask));
                    break;
            }
            // Runs after the switch and so has the last word on the help link's visibility. Only
            // the six view ids named here leave it shown.
            if (PageViewId == "SelectScope" || PageViewId == "SelectUsers" || PageViewId == "SelectGroups" 
                || PageViewId == "ReportParams" || PageViewId == "Associations" || PageViewId == "AssociationMembers")
                lnkHelpInstructions.Visible = true;
            else
                lnkHelpInstructions.Visible = false;

        }

        protected void LoadSecurityList()
        {
            // The first flag set selects the list used for direct permissions, while
            // LoadLimitPermsList passes the second flag instead. Both use the current selection
            // list.
            DataTable objListTable = ctrlr.GetAvailablePermissionLevels(true, false, false, this.Selection.SelectionList);
            // A null table returns early and leaves the drop-down as it was.
            if (objListTable == null)
                return;
            ddlDirectPerms.DataTextField = "PERMISSION";
            ddlDirectPerms.DataValueField = "PERMVALUE";
            ddlDirectPerms.DataSource = null;
            ddlDirectPerms.DataSource = objListTable;
            ddlDirectPerms.DataBind();
            // The "SELECT" entry is preselected, so no permission level is picked until the user
            // chooses one.
            ddlDirectPerms.SelectedValue = "SELECT";
        }

        protected void LoadLimitPermsList()
        {
            DataTable objListTable = ctrlr.GetAvailablePermissionLevels(false, true, false, this.Selection.SelectionList);
            if (objListTable == null)
                return;
            lstPermLevels.DataSource = objListTable;
            lstPermLevels.DataTextField = "PERMISSION";
            lstPermLevels.DataValueField = "PERMVALUE";
            lstPermLevels.DataBind();
            // Selects the first permission level by index, whatever that entry is.
            lstPermLevels.SelectedIndex = 0;
        }

        protected void LoadPermCompareLists()
        {
            // An empty selection returns at once, because the site and web GUIDs below come from
            // the first selected node.
            if (this.Selection.SelectionList.Count == 0)
                return;

            string siteGUID = this.Selection.SelectionList[0].SITEGUID.ToString();
            string webGUID = this.Selection.SelectionList[0].WEBGUID.ToString();

            // The two backup lists differ only in the final flag. Both describe the first selected
            // node's site and web, so only that node is used even when more are selected.
            PropertyDict fromBackups = ctrlr.GetBackups(siteGUID, webGUID, false);
            PropertyDict toBackups = ctrlr.GetBackups(siteGUID, webGUID, true);
            // The PropertyDict carries the table under "DataSource" and the column names under
            // "DataTextField" and "DataValueField". Both lists are bound from those entries.
            DataTable fromBackupTable = (DataTable)fromBackups["DataSource"];
            DataTable toBackupTable = (DataTable)toBackups["DataSource"];

            drpCompPermsFrom.DataTextField = fromBackups["DataTextField"].ToString();
            drpCompPermsFrom.DataValueField = fromBackups["DataValueField"].ToString();
            drpCompPermsFrom.DataSource = null;
            drpCompPermsFrom.DataSource = fromBackupTable;
            drpCompPermsFrom.DataBind();

            drpCompPermsto.DataTextField = toBackups["DataTextField"].ToString();
            drpCompPermsto.DataValueField = toBackups["DataValueField"].ToString();
            drpCompPermsto.DataSource = null;
            drpCompPermsto.DataSource = toBackupTable;
            drpCompPermsto.DataBind();
            // "-1" is preselected only when the list has items. An empty list is left without a
            // selected value.
            if (drpCompPermsFrom.Items.Count > 0) drpCompPermsFrom.SelectedValue = "-1";
            if (drpCompPermsto.Items.Count > 0) drpCompPermsto.SelectedValue = "-1";
        }

        protected void LoadLimitReportList()
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "LoadLimitReportList", CoreCommon.NavigationSwitch);
            // ctrlr.GetListData is keyed by the target control's name. The returned dictionary
            // supplies the table and its text and value column names, as in LoadPermCompareLists.
            PropertyDict objListItems = ctrlr.GetListData("drpLimitReport", null);
            DataTable objTable = (DataTable)objListItems["DataSource"];
            drpLimitReport.DataTextField = objListItems["DataTextField"].ToString();
            drpLimitReport.DataValueField = objListItems["DataValueField"].ToString();
            drpLimitReport.DataSource = null;
            drpLimitReport.DataSource = objTable;
            drpLimitReport.DataBind();
            // Preselects the "All" entry as the default limit for the report.
            drpLimitReport.SelectedValue = "All";
        }

        protected void LoadSPGroupsToShowList()
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "LoadSPGroupsToShowList", CoreCommon.NavigationSwitch);
            // Filled the same way as the limit-report list, but the first item is selected by
            // index rather than by value.
            PropertyDict objListItems = ctrlr.GetListData("lstSPGroupsToShow", null);
            DataTable objTable = (DataTable)objListItems["DataSource"];
            lstSPGroupsToShow.DataSource = objTable;
            lstSPGroupsToShow.DataTextField = objListItems["DataTextField"].ToString();
            lstSPGroupsToShow.DataValueField = objListItems["DataValueField"].ToString();
            lstSPGroupsToShow.DataBind();
            lstSPGroupsToShow.SelectedIndex = 0;
        }

        protected void LoadGrantPermsList()
        {
            DataTable objTable = (DataTable)ctrlr.GetListData("Tasks", null)["DataSource"];
        }

        /// <summary>
        /// Builds the full-width container for the summary rows with the "formtable" style and two
        /// pixels of padding and spacing.
        /// </summary>
        protected Table NewTable()
        {
            Table objTable = new Table();
            objTable.CssClass = "formtable";
            objTable.CellPadding = 2;
            objTable.CellSpacing = 2;
            objTable.Width = Unit.Percentage(100);
            return objTable;
        }

        /// <summary>
        /// Divider rows start from the plain AddRow() row and then replace its style. The single
        /// cell spans two columns to line up with the label and value cells from AddRow(text,
        /// value).
        /// </summary>
        protected TableRow AddDividerRow(string strText)
        {
            TableRow objRow = AddRow();
            objRow.CssClass = "formtabledivider";
            TableCell objCell = new TableCell();
            objCell.CssClass = "dividercelltext";
            objCell.Width = Unit.Percentage(100);
            // The divider text is HTML-encoded before it is placed in the cell.
            objCell.Text = Encoder.HtmlEncode(strText);
            objRow.Cells.Add(objCell);
            objCell.ColumnSpan = 2;

            return objRow;
        }

        /// <summary>
        /// Makes a one-cell row whose cell spans both columns, for text that needs no separate
        /// value.
        /// </summary>
        protected TableRow AddRow(string strText)
        {
            TableRow objRow = AddRow();
            TableCell objCell = new TableCell();
            objCell.Width = Unit.Percentage(30);
            objCell.Text = strText;
            objCell.ColumnSpan = 2;
            objRow.Cells.Add(objCell);
            return objRow;
        }

        /// <summary>
        /// Makes a label and value row split 30 and 70 percent, with both texts HTML-encoded. Every
        /// Get method below builds its rows with this overload.
        /// </summary>
        protected TableRow AddRow(string strText, string strValue)
        {
            TableRow objRow = AddRow();
            objRow.CssClass = "tablerow";
            TableCell objTextCell = new TableCell();
            objTextCell.CssClass = "tablecelltext";
            objTextCell.Width = Unit.Percentage(30);
            objTextCell.Text = Encoder.HtmlEncode(strText);
            TableCell objValueCell = new TableCell();
            objValueCell.CssClass = "tablecellvalue";
            objValueCell.Width = Unit.Percentage(70);
            objValueCell.Text = Encoder.HtmlEncode(strValue);
            objRow.Cells.Add(objTextCell);
            objRow.Cells.Add(objValueCell);

            return objRow;
        }

        /// <summary>
        /// The base row shared by every overload. Callers that need another look, such as the
        /// divider, overwrite its CssClass.
        /// </summary>
        protected TableRow AddRow()
        {
            TableRow objRow = new TableRow();
            objRow.CssClass = "tablerow";
            objRow.Width = Unit.Percentage(100);
            return objRow;
        }

        protected TableRow GetWhatToDoValues()
        {
            string strName = "";
            string strValue = "";

            // GetCurrentTaskText(true) supplies display text. Its first entry becomes the row
            // label and its second the value, so it must return at least two entries.
            List<string> sTask = GetCurrentTaskText(true);
            strName = sTask[0];
            strValue = sTask[1];

            return AddRow(strName, strValue);
        }

        /// <summary>
        /// Makes one summary row for each selected node. A FARM, WAP, SITE or WEB node gets a
        /// matching label and the node's name. For example, a SITE node gives "Selected Site
        /// Collection" beside its name.
        /// </summary>
        protected List<TableRow> GetSelectScope(List<string> sTask)
        {
            List<TableRow> objOutput = new List<TableRow>();

            try
            {
                if (this.Selection.SelectionList.Count > 0)
                {
                    foreach (PTTreeNode node in this.Selection.SelectionList)
                    {
                        string strName = "";
                        string strValue = "";
                        switch (node.type)
                        {
                            case "FARM":
                                strName = this.GetLocalResourceText("Selected Farm", "SelectedFarm");
                                strValue = node.name;
                                break;
                            case "WAP":
                                strName = this.GetLocalResourceText("Selected Web Application", "SelectedWAP");
                                strValue = node.name;
                                break;
                            case "SITE":
                                strName = this.GetLocalResourceText("Selected Site Collection", "SelectedSiteCollection");
                                strValue = node.name;
                                break;
                            case "WEB":
                                strName = this.GetLocalResourceText("Selected Site", "SelectedSite");
                                strValue = node.name;
                                break;
                        }
                        objOutput.Add(AddRow(strName, strValue));
                    }
                }
            }
            catch (Exception)
            {
            }
            return objOutput;
        }

        protected List<TableRow> GetSelectUsers(List<string> sTask)
        {
            List<TableRow> objOutput = new List<TableRow>();

            string strName = "";
            string strValue = "";

            // Each check below is independent, so one summary can hold up to four user rows, one
            // for each active selection method.
            if (sTask[0] == "rbReportOnPerms" && chkSelectUsersAll.Checked)
            {
                strName = this.GetLocalResourceText("Selected users:", "SelectedUsers");
                strValue = "All";
                objOutput.Add(AddRow(strName, strValue));
            }

            // The names typed into the people editor are listed only when it exists and the name
            // method is checked.
            if (chkSelectUsers1.Checked && objEditor != null)
            {
                strName = this.GetLocalResourceText("Selected users:", "SelectedUsers");
                strValue = objEditor.GetUsers(false);
                objOutput.Add(AddRow(strName, strValue));
            }
            // Profile-property rows are added only when the profile service is enabled, even if
            // chkSelectUsers2 is checked.
            if (ctrlr.isProfileServiceEnabled)
            {
                if (chkSelectUsers2.Checked)
                {
                    // The property name is added to the label only when an item is selected and it
                    // is not the localized "Select" placeholder. Otherwise the label ends after
                    // "Property Name: ".
                    strName = this.GetLocalResourceText("Property Name: ", "SelectedPropertyName") + (drpPropertyName.SelectedIndex > -1 && drpPropertyName.Text != xcAdminResources.Select? drpPropertyName.Text : "");
                    strValue = this.GetLocalResourceText("Property Value: ", "SelectedPrpertyValue");

                    // Uses the selected item's text when the value list has a selection, and
                    // otherwise the typed text, so a free-entry value still appears.
                    if (drpPropertyValue.Items.Count > 0 && drpPropertyValue.SelectedIndex > -1)
                        strValue += drpPropertyValue.SelectedItem.Text;
                    else
                        strValue += drpPropertyValue.Text;
                    objOutput.Add(AddRow(strName, strValue));
                }
            }

            if (chkSelectUsers3.Checked)
            {
                strName = this.GetLocalResourceText("Select User(s) using wild card character:", "SelectedUserWildCard");
                // The wildcard pattern is shown exactly as typed.
                strValue = txtUserwc.Text;
                objOutput.Add(AddRow(strName, strValue));
            }
            return objOutput;
        }

        protected List<TableRow> GetSelectedGroups(List<string> sTask)
        {
            List<TableRow> objOutput = new List<TableRow>();
            string strName = this.GetLocalResourceText("Selected Group", "GetSelectedGroups");
            try
            {
                // Reads the group picker's result tree. When it has no nodes, an empty list is
                // returned without calling GetPickerSelection.
                if (DeleteGrpSelection.trResult.Nodes.Count > 0)
                {
                    foreach (PTTreeNode node in DeleteGrpSelection.trvTB.GetPickerSelection(DeleteGrpSelection.trResult))
                    {
                        string strValue = "";
                        switch (node.type)
                        {
                            case "GROUP":
                                strValue = node.name;
                                // Cuts a bracketed suffix from the group name. "Owners [Team]"
                                // becomes "Owners". Because the test is > 0, a name that starts
                                // with "[" stays whole.
                                if (strValue.IndexOf("[") > 0 )
                                    strValue = strValue.Substring(0, strValue.IndexOf("[")).Trim();  // remove [site] from output
                                break;
                        }
                        // Non-GROUP nodes still add a row, with the group label and an empty
                        // value.
                        objOutput.Add(AddRow(strName, strValue));
                    }
                }
            }
            catch (Exception)
            {
            }
            // Rows built before any exception are returned. An exception leaves the list with only
            // the groups handled up to that point.
            return objOutput;
        }

    }

}
