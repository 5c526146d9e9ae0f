/*
 * Builds a summary table of the choices made on the permissions page, and runs the grids that link
 * master groups to their member groups. loadSummaryPage walks the visible tabs of rmTabs in order
 * and appends a divider plus the rows from one of the builder methods below, which key on sTask[1]
 * (GetSelectedOptions first maps it through actionxref). The linked-groups part keeps the master
 * group table in Properties["MasterDataSource"]. GetAllMasterGroups fills that table,
 * NeedDataSource binds it, and GetDataRowFromGrid and cbSelect_CheckedChanged read and update its
 * rows. A row click in the master grid enables the link buttons and rebinds the members grid,
 * whose data and header come from the id returned by GetSelectedModelId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Microsoft.Security.Application;
using Telerik.Web.UI;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class xcPermsManagement : xcPage, cpPresenter.IView.IPermsMgrView, xcIView
    {

        /// <summary>
        /// Builds name/value rows for the report parameter tab, with sTask[1] choosing the report
        /// kind, so sTask needs at least two entries. Only the free-text boxes are HTML-encoded
        /// (both label and text); checkbox labels and list item texts go in as they are. Row order
        /// follows the checks below; for RptSitePerms it is group-by, list and item flags, data
        /// source, permission levels, other levels, count and AD options, unique perms, then expand
        /// results.
        /// </summary>
        protected List<TableRow> GetSelectedParameters(List<string> sTask)
        {
            List<TableRow> rows = new List<TableRow>();
            string sName = "";
            string sValue = "";
            switch (sTask[1])
            {
                case "RptSPGroupAnal":
                    // Whitespace-only input counts as empty and adds no row.
                    if (txtSPGroupNameIncludes.Text.Trim().Length > 0)
                    {
                        sName = Encoder.HtmlEncode(lblGroupNameIncludes.Text);
                        sValue = Encoder.HtmlEncode(txtSPGroupNameIncludes.Text);
                        rows.Add(AddRow(sName, sValue));
                    }

                    if (chkIncludeListAndItems.Checked)
                    {
                        sName = chkIncludeListAndItems.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }

                    // SelectedIndex of -1 means nothing is chosen, so the row is skipped.
                    if (lstSPGroupsToShow.SelectedIndex > -1)
                    {
                        sName = lblSPGroupToShow.Text;
                        sValue = lstSPGroupsToShow.SelectedItem.Text;
                        rows.Add(AddRow(sName, sValue));

                    }
                    break;
                // The three reports share one block, and the inner checks narrow it down: group-by
                // for all but list perms, list/item flags and data source for site perms, and the
                // from/to comparison choices for permission changes.
                case "RptSitePerms":
                case "RptListPerms":
                case "RptPermChanges":
                    if (sTask[1] != "RptListPerms")
                    {
                        sName = lblGroupBy.Text;
                        sValue = (rbBySites.Checked ? rbBySites.Text : rbByUsers.Text);
                        rows.Add(AddRow(sName, sValue));
                    }

                    if (sTask[1] == "RptSitePerms")
                    {
                        if (chkIncludeList.Checked)
                        {
                            sName = chkIncludeList.Text;
                            sValue = "Yes";
                            rows.Add(AddRow(sName, sValue));
                        }
                        if (chkIncludeListItems.Checked)
                        {
                            sName = chkIncludeListItems.Text;
                            sValue = "Yes";
                            rows.Add(AddRow(sName, sValue));
                        }

                        // For site perms this row is always added; when rbUseCacheData is
                        // unchecked it shows rbUseRealTime's text.
                        sName = (rbUseCacheData.Checked == true ? rbUseCacheData.Text : rbUseRealTime.Text);
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));

                    }
                    if (sTask[1] == "RptPermChanges")
                    {
                        // An entry whose trimmed text equals the Select placeholder resource
                        // counts as no choice, so the placeholder never shows in the summary.
                        if (drpCompPermsFrom.SelectedIndex > -1 && drpCompPermsFrom.SelectedItem.Text.Trim() != xcAdminResources.Select)
                        {
                            sName = lblCompPermsFrom.Text;
                            sValue = drpCompPermsFrom.SelectedItem.Text;
                            rows.Add(AddRow(sName, sValue));
                        }

                        if (drpCompPermsto.SelectedIndex > -1 && drpCompPermsto.SelectedItem.Text.Trim() != xcAdminResources.Select)
                        {
                            sName = lblCompPermsTo.Text;
                            sValue = drpCompPermsto.SelectedItem.Text;
                            rows.Add(AddRow(sName, sValue));
                        }

                        if (chkShowOnlyChanges.Checked)
                        {
                            sName = chkShowOnlyChanges.Text;
                            sValue = "Yes";
                            rows.Add(AddRow(sName, sValue));
                        }

                    }


                    break;
                case "RptOrphanedDomainUsers":
                    if (drpLimitReport.SelectedIndex > -1)
                    {
                        sName = lblLimitReport.Text;
                        sValue = drpLimitReport.SelectedItem.Text;
                        rows.Add(AddRow(sName, sValue));
                    }
                    break;
            }
            // Permission levels apply to every report except orphaned domain users, including
            // report kinds that no case above matched.
            if (sTask[1] != "RptOrphanedDomainUsers")
            {
                if (lstPermLevels.SelectedIndex > -1)
                {
                    sName = lblRptPermLevels.Text;
                    sValue = lstPermLevels.SelectedItem.Text;
                    rows.Add(AddRow(sName, sValue));
                }
            }

            // Other levels apply only to the three permission reports; the text is HTML-encoded
            // like the name filter.
            if (sTask[1] == "RptSitePerms"
                || sTask[1] == "RptListPerms"
                || sTask[1] == "RptPermChanges")
            {
                if (txtOtherLevels.Text.Trim().Length > 0)
                {
                    sName = Encoder.HtmlEncode(lblOtherLevels.Text);
                    sValue = Encoder.HtmlEncode(txtOtherLevels.Text);
                    rows.Add(AddRow(sName, sValue));
                }
            }
            // The user-count and AD group options apply only to site and list permission reports.
            switch (sTask[1])
            {
                case "RptSitePerms":
                case "RptListPerms":
                    if (chkCalcTotUsersWithPerms.Checked)
                    {
                        sName = chkCalcTotUsersWithPerms.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }

                    // Include Users with AD group permissions
                    if (chkIncludeUsersWithADGroup.Checked)
                    {
                        sName = chkIncludeUsersWithADGroup.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkIncludeADGroupMembers.Checked)
                    {
                        sName = chkIncludeADGroupMembers.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkIncludeDirectPermsOnly.Checked)
                    {
                        sName = chkIncludeDirectPermsOnly.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkAnonymousOnly.Checked)
                    {
                        sName = chkAnonymousOnly.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    break;
            }

            // Unique perms is left out only for permission changes, while expand results is added
            // for any report kind.
            if (sTask[1] != "RptPermChanges")
            {
                if (chkUniquePerms.Checked)
                {
                    sName = chkUniquePerms.Text;
                    sValue = "Yes";
                    rows.Add(AddRow(sName, sValue));
                }
            }
            if (chkExpandResults.Checked)
            {
                sName = chkExpandResults.Text;
                sValue = "Yes";
                rows.Add(AddRow(sName, sValue));
            }
            return rows;
        }
        /// <summary>
        /// Builds option rows for the chosen action, switching on the key that actionxref gives for
        /// task[1] rather than on task[1] itself; keys with no case return an empty list.
        /// </summary>
        protected List<TableRow> GetSelectedOptions(List<string> task)
        {
            string opt = actionxref[task[1]];
            List<TableRow> rows = new List<TableRow>();
            string sName = "";
            string sValue = "";
            switch (opt)
            {
                case "DuplicateUser":
                    // The user editor may be absent, and its user string is added only when it is
                    // not blank.
                    if (objEditorFrom != null)
                    {
                        sValue = objEditorFrom.GetUsers(false);
                        if (sValue.Trim() != "")
                        {
                            sName = XcLabel1.Text;
                            rows.Add(AddRow(sName, sValue));
                        }
                    }
                    if (chkBackupPermsBeforeOp.Checked)
                    {
                        sName = chkBackupPermsBeforeOp.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }

                    // The add-or-replace row is always added, naming rbReplacePerms whenever
                    // rbAddToPerms is unchecked.
                    sName = (rbAddToPerms.Checked == true ? rbAddToPerms.Text : rbReplacePerms.Text);
                    sValue = "Yes";
                    rows.Add(AddRow(sName, sValue));

                    break;
                case "DeleteUser":
                    if (chkDeleteProfile.Checked)
                    {
                        sName = chkDeleteProfile.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkLeaveGroupPerms.Checked)
                    {
                        sName = chkLeaveGroupPerms.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkAlerts.Checked)
                    {
                        sName = chkAlerts.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkBackup.Checked)
                    {
                        sName = chkBackup.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    break;
                // Adds one row per picked tree item, all named with the group selection label;
                // non-GROUP items give an empty value. A trailing bracketed part is cut from group
                // names, so "Owners [web]" becomes "Owners". A bracket at position 0 is left in
                // place because IndexOf must be greater than 0. Any exception from the picker is
                // swallowed, keeping the rows gathered before it.
                case "AddUser2Group":
                    sName = lblGrpSelection.Text;
                    try
                    {
                        if (GrpSelection.trResult.Nodes.Count > 0)
                        {
                            foreach (var t in GrpSelection.trvTB.GetPickerSelection(GrpSelection.trResult))
                            {

                                sValue = "";
                                switch (t.type)
                                {
                                    case "GROUP":
                                        sValue = t.name;

                                        if (sValue.IndexOf("[") > 0)
                                        {
                                            sValue = sValue.Substring(0, sValue.IndexOf("[")).Trim();
                                        }
                                        break;
                                }
                                rows.Add(AddRow(sName, sValue));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "AddUser":
                case "DeleteGroupPerm":
                    // The direct permission row is only for AddUser and only when a selected item
                    // has non-empty text; the list and item checkboxes apply to both actions.
                    if (opt == "AddUser" && ddlDirectPerms.SelectedIndex > -1)
                    {
                        string permName = "";
                        if (ddlDirectPerms.SelectedIndex > -1)
                        {
                            permName = ddlDirectPerms.SelectedItem.Text;
                        }
                        else permName = ddlDirectPerms.Text;

                        if (permName != "")
                        {
                            sName = lblddlPerms.Text;
                            sValue = permName;
                            rows.Add(AddRow(sName, sValue));
                        }
                    }

                    if (chkLists.Checked) // Checking if lists checkbox is checked or not
                    {
                        sName = chkLists.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (chkItems.Checked)// Checking if Items checkbox is checked or not
                    {
                        sName = chkItems.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }

                    break;
                // Adds one row per picked node, named by its type through local resources with
                // English fallbacks. A node of any other type adds a row with empty name and
                // value. Exceptions are swallowed as in the group picker.
                case "DuplicateSitePermissions":
                    try
                    {
                        if (DupSiteSelection.trResult.Nodes.Count > 0)
                        {
                            foreach (var t in DupSiteSelection.trvTB.GetPickerSelection(DupSiteSelection.trResult))
                            {
                                sName = "";
                                sValue = "";
                                switch (t.type)
                                {
                                    case "WEB":
                                        sName = GetLocalResourceText("Selected Site", "SelectedSite");
                                        sValue = t.name;
                                        break;
                                    case "SITE":
                                        sName = GetLocalResourceText("Site Collection", "SelectedSiteCollection");
                                        sValue = t.name;
                                        break;
                                    case "WAP":
                                        sName = GetLocalResourceText("Selected Web Application", "SelectWAP");
                                        sValue = t.name;
                                        break;
                                }
                                rows.Add(AddRow(sName, sValue));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (cbBackupFirst.Checked)
                    {
                        sName = cbBackupFirst.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (cbReplacePerms.Checked)
                    {
                        sName = cbReplacePerms.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    if (cbUniqueDupLists.Checked)
                    {
                        sName = cbUniqueDupLists.Text;
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }

                    // The inheritance row appears only when at least one of the four radios is
                    // visible. The nested choice falls back to rbLeaveUnique's text when none of
                    // the first three is checked.
                    if (rbInheritNextLevel.Visible || rbInheritAll.Visible || rbUniqueDupLists.Visible || rbLeaveUnique.Visible)
                    {
                        sName = (rbInheritNextLevel.Checked == true ? rbInheritNextLevel.Text :
                            (rbInheritAll.Checked == true ? rbInheritAll.Text :
                           (rbUniqueDupLists.Checked == true ? rbUniqueDupLists.Text : rbLeaveUnique.Text)));
                        sValue = "Yes";
                        rows.Add(AddRow(sName, sValue));
                    }
                    break;

            }
            return rows;
        }

        /// <summary>
        /// Always starts with the what-to-do section, then adds one section per visible tab in
        /// rmTabs order for the five handled tab values, using the tab text as the divider. Hidden
        /// tabs and other values add nothing, so the summary follows the wizard's visible steps.
        /// </summary>
        protected Table loadSummaryPage(List<string> sTask)
        {

            Table summaryTable = NewTable();
            summaryTable.Rows.Add(AddDividerRow("What do you want to do?"));
            summaryTable.Rows.Add(this.GetWhatToDoValues());
            foreach (RadMenuItem item in rmTabs.Items)
            {
                if (item.Visible == true)
                {
                    switch (item.Value)
                    {
                        case "SelectScope":
                            summaryTable.Rows.Add(AddDividerRow(item.Text));
                            summaryTable.Rows.AddRange(this.GetSelectScope(sTask).ToArray());
                            break;
                        case "SelectUsers":
                            summaryTable.Rows.Add(AddDividerRow(item.Text));
                            summaryTable.Rows.AddRange(this.GetSelectUsers(sTask).ToArray());
                            break;
                        case "SelectGroups":
                            summaryTable.Rows.Add(AddDividerRow(item.Text));
                            summaryTable.Rows.AddRange(this.GetSelectedGroups(sTask).ToArray());
                            break;
                        case "ReportParams":
                            summaryTable.Rows.Add(AddDividerRow(item.Text));
                            summaryTable.Rows.AddRange(this.GetSelectedParameters(sTask).ToArray());
                            break;
                        case "Options":
                            summaryTable.Rows.Add(AddDividerRow(item.Text));
                            summaryTable.Rows.AddRange(this.GetSelectedOptions(sTask).ToArray());
                            break;
                    }
                }
            }



            return summaryTable;

        }

        #region Linking Groups Event Handlers
        /// <summary>
        /// Maps a grid item to its row in the cached master table through the GROUPMGMTID data key.
        /// Rows.Find depends on the primary key set in GetAllMasterGroups and returns null when no
        /// row matches. The cached table must already be stored in Properties.
        /// </summary>
        private DataRow GetDataRowFromGrid(GridDataItem item)
        {
            DataTable dt = Properties["MasterDataSource"] as DataTable;
            long GroupMgmtId = CoreCommon.xc2long(item.OwnerTableView.DataKeyValues[item.ItemIndex]["GROUPMGMTID"]);
            return dt.Rows.Find(GroupMgmtId);
        }
        /// <summary>
        /// One handler serves two checkboxes, chosen by sender ID, and keeps them mutually
        /// exclusive. Checking one disables the other, and unchecking it enables the other again.
        /// </summary>
        protected void chkDeleteProfile_CheckedChanged(object sender, EventArgs e)
        {
            var chk = (xcCheckBox)sender;
            var id = chk.ID;

            switch (id)
            {
                case "chkDeleteProfile":
                    chkLeaveGroupPerms.Enabled = !chk.Checked;
                    break;
                case "chkLeaveGroupPerms":
                    chkDeleteProfile.Enabled = !chk.Checked;
                    break;
            }
        }

        /// <summary>
        /// Selects or clears the member row with its checkbox, so SelectedItems (which the unlink
        /// and sync actions read) matches the tick, and sets the unlink button as a row click does.
        /// </summary>
        protected void chkSelectMember_CheckedChanged(object sender, EventArgs e)
        {
            var chk = (xcCheckBox)sender;
            var item = (GridDataItem)chk.NamingContainer;
            var index = item.ItemIndex;
            if (index > -1)
            {
                item.Selected = chk.Checked;
            }

            SetLinkmemberButtons(GetSelectedDependentRowCount() > 0);
            updmembers.Update();
        }

        /// <summary>
        /// Stores the tick in the cached table's Selected column. AcceptChanges leaves the row
        /// unchanged rather than modified. The reload then rebinds from that table and goes back to
        /// the first page.
        /// </summary>
        protected void cbSelect_CheckedChanged(object sender, EventArgs e)
        {
            var chk = (xcCheckBox)sender;
            var item = (GridDataItem)chk.NamingContainer;
            var index = item.ItemIndex;
            if (index > -1)
            {
                DataRow dr = GetDataRowFromGrid(item);
                if (dr != null)
                {
                    dr["Selected"] = chk.Checked;
                    dr.AcceptChanges();
                }
            }
            ReloadLinkMasterGrid();
        }
        /// <summary>
        /// Page index is reset before Rebind so the grid shows page 0 of the cached table.
        /// Selection is applied after the rebind because rebinding recreates the items, and the
        /// panel refresh sends the result to the client.
        /// </summary>
        protected void ReloadLinkMasterGrid()
        {
            xcGridAssociations.CurrentPageIndex = 0;
            xcGridAssociations.Rebind();
            SelectMasterGridItem();
            updmastergroups.Update();
        }
        /// <summary>
        /// Selects rows on the current page whose GROUPMGMTID equals SelectedModelGroupMgmtId,
        /// compared as strings. "-1" means no model group is remembered, so the first row is
        /// selected instead. If the remembered id is not on the current page, no row is selected.
        /// </summary>
        protected void SelectMasterGridItem()
        {
            if (SelectedModelGroupMgmtId != "-1")
            {
                for (int i = 0; i < xcGridAssociations.Items.Count; i++)
                {
                    string id = xcGridAssociations.Items[i].GetDataKeyValue("GROUPMGMTID").ToString();
                    if (SelectedModelGroupMgmtId == id)
                    {
                        xcGridAssociations.Items[i].Selected = true;
                    }
                }
            }
            else if (xcGridAssociations.Items.Count > 0)
            {
                xcGridAssociations.Items[0].Selected = true;
            }
        }
        /// <summary>
        /// Binds the cached table instead of querying again, so paging and sorting work on the
        /// in-memory copy; GetAllMasterGroups must have run first.
        /// </summary>
        protected void xcGridAssociations_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            DataTable dt = Properties["MasterDataSource"] as DataTable;
            xcGridAssociations.DataSource = dt;
        }

        /// <summary>
        /// Loads master groups for the current user and farm, then sets GROUPMGMTID as primary key
        /// so Rows.Find works later. Setting the key throws if the ids repeat. A Selected column is
        /// added, and Clone copies the schema and key. Each row is copied with Selected forced to
        /// false, so reloading clears every tick before the table replaces the cached one.
        /// </summary>
        protected void GetAllMasterGroups()
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetaAllMasterGroups", CoreCommon.NavigationSwitch);
            DataTable dt = GroupMgmtSupport.GetAllMasterGroups(ctrlr.UserId, SPAccessA.GetFarmId().ToString(), ctrlr.UserName);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["GROUPMGMTID"] };
            dt.Columns.Add(new DataColumn("Selected", typeof(bool)));
            DataTable masterGroups = dt.Clone();
            DataRow[] drs = dt.Select();
            foreach (DataRow dr in drs)
            {
                DataRow newDR = masterGroups.NewRow();
                newDR.ItemArray = dr.ItemArray;
                if (masterGroups.Columns["Selected"] != null)
                {
                    newDR["Selected"] = false;
                }
                masterGroups.Rows.Add(newDR);
            }
            Properties["MasterDataSource"] = masterGroups;
        }

        /// <summary>
        /// A command that arrives already cancelled only has its flag cleared; nothing else runs
        /// for it.
        /// </summary>
        protected void xcGridAssociations_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.Canceled == true)
            {
                e.Canceled = false;
            }
            else
            {
                switch (e.CommandName)
                {

                    // A row click enables the link group buttons when any master row is selected,
                    // and rebinds the members grid so it shows the clicked group's members.
                    case RadGrid.RowClickCommandName:
                        SetLinkGroupButtons(GetSelectedMasterRowCount() > 0);
                        xcGridMembers.Rebind();
                        updmembers.Update();
                        break;
                    case RadGrid.EditCommandName:
                        updmastergroups.Update();
                        break;
                    // Cancel and Update share the cleanup, but only Update writes. The new name
                    // has HTML tags stripped and is HTML-encoded, then compared trimmed and
                    // case-insensitively with the cell text. For example, "Sales" edited to "SALES
                    // " counts as unchanged and nothing is saved. A name already in use gives an
                    // alert instead of an update.
                    case RadGrid.CancelCommandName:
                    case RadGrid.UpdateCommandName:
                        string newAssocName = string.Empty;
                        string oldAssocName = string.Empty;
                        string groupmgmtid = string.Empty;

                        if (e.Item is GridEditFormItem)
                        {
                            GridEditFormItem item = (GridEditFormItem)e.Item;
                            GridDataItem newgrditem = item.ParentItem;
                            xcTextBox txtAssocName = (xcTextBox)item.FindControl("txtAssocName");
                            if (txtAssocName != null)
                            {
                                newAssocName = txtAssocName.Text;
                                newAssocName = Server.HtmlEncode(Common.RemoveHTMLTags(newAssocName));
                            }
                            oldAssocName = newgrditem["ASSOCNAME"].Text;
                            groupmgmtid = newgrditem["GROUPMGMTID"].Text;
                            // Remembering the edited row lets SelectMasterGridItem reselect it
                            // after the rebind below.
                            SelectedModelGroupMgmtId = groupmgmtid;

                            if (e.CommandName == RadGrid.UpdateCommandName)
                            {
                                if (!string.IsNullOrEmpty(newAssocName))
                                {
                                    if (newAssocName.Trim() != string.Empty && newAssocName.Trim().ToUpper() != oldAssocName.Trim().ToUpper())
                                    {
                                        if (GroupMgmtSupport.DoesAssocNameExist(newAssocName))
                                        {
                                            AlertMsgs.Add("This Linked Group Name is already in use");
                                        }
                                        else
                                        {
                                            GroupMgmtSupport.UpdateGroupName(groupmgmtid, newAssocName, true);
                                        }
                                    }
                                }
                                // Reloads and rebinds after every Update, even with no change,
                                // which also resets the Selected ticks in the cached table.
                                GetAllMasterGroups();
                                xcGridAssociations.Rebind();
                            }

                        }
                        // Closing the edit form after reselecting means the grid returns to normal
                        // display with the edited row still selected for the buttons.
                        SelectMasterGridItem();
                        xcGridAssociations.MasterTableView.ClearEditItems();
                        updmastergroups.Update();
                        SetLinkGroupButtons(GetSelectedMasterRowCount() > 0);

                        break;

                }
            }

        }
        protected void xcGridAssociations_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets a row link's script URL from its WEBURL and GroupId cells. A GroupId of "-1" means
        /// the linked group has no membership group yet, so the link only shows an alert. Otherwise
        /// it opens the people page for that MembershipGroupId.
        /// </summary>
        private void SetViewDetailNavigateUrl(String LinkCtrlName, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem dataBoundItem = e.Item as GridDataItem;
                string weburl = dataBoundItem["WEBURL"].Text;
                string mgmtid = dataBoundItem["GroupId"].Text;
                xcHyperLink viewModelLink = (xcHyperLink)e.Item.FindControl(LinkCtrlName);
                string jsfunction = "";
                string jsparam = "";
                if (mgmtid == "-1")
                {
                    jsfunction = "javascript:this.alert('{0}');";
                    jsparam = "You must syncronize membership first";
                }
                else
                {
                    jsfunction = "javascript:this.OpenViewGroupWnd('{0}');";
                    jsparam = Encoder.JavaScriptEncode(weburl + "/_layouts/people.aspx?MembershipGroupId=" + mgmtid, false);
                }
                // weburl and mgmtid are script-encoded before being placed inside a single-quoted
                // script string.
                viewModelLink.NavigateUrl = string.Format(jsfunction, jsparam);
            }
        }
        /// <summary>
        /// Runs for every item bound, but SetViewDetailNavigateUrl acts only on data items, so
        /// header and footer items are skipped.
        /// </summary>
        protected void xcGridAssociations_ItemDataBound(object sender, GridItemEventArgs e)
        {
            SetViewDetailNavigateUrl("viewModelLink", e);
        }
        public void AssocValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {

        }

        /// <summary>
        /// Enables the sync, schedule and unlink buttons and the AssociationMembers tab together; a
        /// missing tab is tolerated.
        /// </summary>
        protected void SetLinkGroupButtons(bool selected)
        {
            btnSyncNow.Enabled = selected;
            btnSyncSchedule.Enabled = selected;
            btnUnLinkGroups.Enabled = selected;
            updAssocButtons.Update();
            RadMenuItem rmTabItem = rmTabs.Items.FindItemByValue("AssociationMembers");
            if (rmTabItem != null)
            {
                rmTabItem.Enabled = selected;
                updTabStrip.Update();
            }

        }
        /// <summary>
        /// Only the unlink-members button depends on the member grid selection.
        /// </summary>
        protected void SetLinkmemberButtons(bool selected)
        {
            btnUnLinkMembers.Enabled = selected;
            updMemberButtons.Update();
        }
        protected void xcGridAssociations_UpdateCommand(object source, GridCommandEventArgs e)
        {
        }
        /// <summary>
        /// Adds an ascending expression only for a field that has none yet; an existing expression
        /// for the field is left for the grid to handle.
        /// </summary>
        protected void xcGridAssociations_SortCommand(object source, GridSortCommandEventArgs e)
        {
            if (!e.Item.OwnerTableView.SortExpressions.ContainsExpression(e.SortExpression))
            {
                GridSortExpression newExpression = new GridSortExpression();
                newExpression.FieldName = e.SortExpression;
                newExpression.SortOrder = GridSortOrder.Ascending;
                e.Item.OwnerTableView.SortExpressions.AddSortExpression(newExpression);

            }
        }
        /// <summary>
        /// A new page size below 1 cancels the change, and the panel is refreshed either way.
        /// </summary>
        protected void xcGridAssociations_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            updmastergroups.Update();
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }
        protected void xcGridAssociations_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            updmastergroups.Update();
        }
        /// <summary>
        /// The three resource texts are format strings with {0}. Labels are cleared first, then
        /// filled from the GroupData that GetGroupProperties fills for the id.
        /// </summary>
        protected void DisplayMasterHeaderForMembers(string GroupMgmtId)
        {
            String AssocName = GetLocalResourceText("Linked Group Name: {0}", "lblLinkedName");
            String MasterName = GetLocalResourceText("Master Group Name: {0}", "lblMasterName");
            String MasteruRL = GetLocalResourceText("Master URL: {0}", "lblMasterUrl");
            lblLinkedNameTitle.Text = "";
            lblMasterNameTitle.Text = "";
            lblMasterUrlTitle.Text = "";
            GroupData gd = new GroupData();
            string LinkedGroupName = "";
            GroupMgmtSupport.GetGroupProperties(GroupMgmtId, gd, ref LinkedGroupName);
            lblLinkedNameTitle.Text = string.Format(AssocName, gd.AssocName);
            lblMasterNameTitle.Text = string.Format(MasterName, gd.GroupName);
            lblMasterUrlTitle.Text = string.Format(MasteruRL, gd.WebUrl);
        }

        /// <summary>
        /// Copies member groups into a clone with an added Selected column forced to false, the
        /// same way as the master table but with no primary key. SelectedGroupIds is passed
        /// through, and the members grid passes null.
        /// </summary>
        protected DataTable GetLinkedGroupMembers(string GroupMgmtId, List<string> SelectedGroupIds, string userid, string userName)
        {

            DataTable dt = GroupMgmtSupport.GetMemberGroups(GroupMgmtId, SelectedGroupIds, userid, userName);
            dt.Columns.Add(new DataColumn("Selected", typeof(bool)));
            DataTable memberGroups = dt.Clone();
            DataRow[] drs = dt.Select();
            foreach (DataRow dr in drs)
            {
                DataRow newDR = memberGroups.NewRow();
                newDR.ItemArray = dr.ItemArray;
                if (memberGroups.Columns["Selected"] != null)
                {
                    newDR["Selected"] = false;
                }
                memberGroups.Rows.Add(newDR);
            }
            return memberGroups;
        }
        /// <summary>
        /// Runs on every members rebind, so the header labels are refreshed together with the rows
        /// for the current model id.
        /// </summary>
        protected void xcGridMembers_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            String GroupMgmtId = GetSelectedModelId();
            DisplayMasterHeaderForMembers(GroupMgmtId);
            xcGridMembers.DataSource = GetLinkedGroupMembers(GroupMgmtId, null, ctrlr.UserId.ToString(), ctrlr.UserName);
        }
        /// <summary>
        /// Counts selected items by enumerating SelectedItems; 0 means nothing is selected and the
        /// dependent buttons are disabled.
        /// </summary>
        private int GetSelectedMasterRowCount()
        {
            int count = 0;
            foreach (GridDataItem griditem in xcGridAssociations.SelectedItems)
            {
                count++;

            }
            return count;
        }
        /// <summary>
        /// Same count for the members grid, which drives the unlink-members button.
        /// </summary>
        private int GetSelectedDependentRowCount()
        {
            int count = 0;
            foreach (GridDataItem griditem in xcGridMembers.SelectedItems)
            {
                count++;

            }
            return count;
        }
        #endregion

    }
}
