/*
 * Runs the group management page: the upper grid lists associations between a model group and its
 * dependents, and the lower grid lists the dependents of the association selected above. Two
 * picker panels, each built on a TreeBuilder, let the user pick one GROUP node to start a new
 * association, or sites and groups to adopt as dependents. The chosen dependents are then
 * synchronized with the model through GroupMgmtSupport. Upper-grid selection drives every
 * lower-grid rebind, because xcGridDown_NeedDataSource reads it through GetSelectedModelId. Both
 * pickers keep their selection in the same parent-page property, and the scheduler hook stores the
 * selected model id as parameter XML. OnLoadComplete reads that XML back when an existing schedule
 * is opened for update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.Lib;
using quaveRex.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.CPCommon;

namespace xcAdmin
{
    public partial class xcGroupManager : xcPage
    {
        #region " Constants "

        public delegate void AfterLoadDelegate(object sender, EventArgs e);
        /// <summary>
        /// Notes collected while adjusting a dependent selection in btnApplyDown_Click.
        /// ProcessSynchronization joins them into the status text. The list is created with each
        /// page instance, so it starts empty on every request.
        /// </summary>
        public List<String> messages = new List<string>();

        #endregion

        #region " Global Variables "

        /// <summary>
        /// Keys into ParentPage.Properties. NodeSelection holds the picker selection list and
        /// CommonScope holds the node computed by getCommonScope for that selection.
        /// </summary>
        public static String NodeSelection = "NODESELECTION";
        public static String CommonScope = "COMMONSCOPE";
        
        #endregion

        #region " Class Properties "

        /// <summary>
        /// Backed by ViewState so it survives postbacks. It reads as "-1" until
        /// xcGridUp_EditCommand stores the GROUPMGMTID of the row being edited.
        /// </summary>
        private string SelectedForEditGroupMgmtId
        {
            get
            {
                if (ViewState["SelectedForEditGroupMgmtId"] == null)
                    ViewState["SelectedForEditGroupMgmtId"] = "-1";
                return ((string)ViewState["SelectedForEditGroupMgmtId"]);
            }
            set { ViewState["SelectedForEditGroupMgmtId"] = value; }
        }

        public xcPage ParentPage
        {
            get { return ((xcPage)this.Page); }
        }

        /// <summary>
        /// SelectionListUp and SelectionListDown both go through GetSelectionList and
        /// SetSelectionList, so they read and write the same NodeSelection entry. Writing one
        /// replaces what the other returns.
        /// </summary>
        public List<PTTreeNode> SelectionListUp { get { return GetSelectionList(); } set { SetSelectionList(value); } }
        public List<PTTreeNode> SelectionListDown { get { return GetSelectionList(); } set { SetSelectionList(value); } }

        #endregion

        #region " Event Arguments "

        public event AfterLoadDelegate AfterLoad;

        #endregion

        #region " Standard Page Routines "

        #region " Message Display Routines "

        /// <summary>
        /// Every status message also scrolls the master page, so the message is brought into view.
        /// </summary>
        private void SetStatus(string msg)
        {
            Master.SetStatus(msg);
            Master.ScrollToTopBottom(true);
        }

        private void ShowMessage(string msg)
        {
            SetStatus(msg);
        }

        private void ClearMessage()
        {
            SetStatus(string.Empty);
        }

        private void ShowErrorMessage(Exception ex)
        {
            ShowMessage(CoreCommon.GetExceptionString(ex));
        }

        private void LogMessage(string msg)
        {
            GroupMgmtSupport.LogMessage(msg);
        }

        private void LogExceptionMessage(string methodName, Exception ex)
        {
            GroupMgmtSupport.LogExceptionInfo(methodName, ex, true, SessionId);
        }

        /// <summary>
        /// Trims the text and does nothing when the result is empty. Otherwise it logs the text and
        /// shows it next to btnAdoptNew, refreshing the lower update panel.
        /// </summary>
        private void ShowAndLogMessage(string msg)
        {
            string cleanMsg = (string.IsNullOrEmpty(msg)) ? string.Empty : msg.Trim();
            if (cleanMsg != string.Empty)
            {
                LogMessage(cleanMsg);
                MenuCommon.ShowMessage(btnAdoptNew, "", cleanMsg, updDown);
            }
        }

        /// <summary>
        /// Logs first, so the exception is recorded even if showing the message fails.
        /// </summary>
        private void ShowAndLogExceptionMessage(string methodName, Exception ex)
        {
            LogExceptionMessage(methodName, ex);
            ShowErrorMessage(ex);
        }

        #endregion

        #region " Validation Routines "

        /// <summary>
        /// Hides the master's report area and refreshes its panel. Action handlers call this first
        /// so earlier run results don't stay on screen.
        /// </summary>
        private void CollapseResultsPanel()
        {
            Master.ToggleReport("", false);
            Master.updP1();
        }

        protected void AssocNameValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = IsUserInputValid(args);
        }

        /// <summary>
        /// Only checks that the trimmed value is not empty. Uniqueness of the name is checked
        /// separately by AssocValidator_ServerValidate.
        /// </summary>
        private bool IsUserInputValid(ServerValidateEventArgs args)
        {
            return (args.Value.Trim() != String.Empty);
        }

        #endregion

        #region " Page Control Routines "

        /// <summary>
        /// Must run after the upper grid is bound, since it keys off its row count. The association
        /// buttons are enabled only when at least one association exists. Disconnect and Delete
        /// Group start disabled until SetDependentButtons sees selected dependent rows.
        /// </summary>
        private void PreparePageControls()
        {
            bool blnHasAssociations = (xcGridUp.Items.Count > 0);
            Master.btnRun.Visible = false;
            Master.btnReset.Visible = false;
            Master.btnCancel.Visible = false;
            btnNewAssoc.Enabled = true;
            btnDeleteAssoc.Enabled = blnHasAssociations;
            btnSync.Enabled = blnHasAssociations;
            btnDissolveAssoc.Enabled = blnHasAssociations;
            btnAdoptNew.Enabled = blnHasAssociations;
            btnDisconnect.Enabled = false;
            btnDeleteGroup.Enabled = false;
        }

        #endregion

        #endregion

        #region " Grid Display Routines "

        #region " Refresh Grid Logic "

        private void LoadUpperGrid()
        {
            xcGridUp.Rebind();
            updUp.Update();
        }

        /// <summary>
        /// Rebind raises xcGridDown_NeedDataSource, which picks the dependents of whatever upper
        /// row is selected at this moment. The button state is recomputed afterwards from the new
        /// lower-grid selection.
        /// </summary>
        private void LoadLowerGrid()
        {
            xcGridDown.Rebind();
            updDown.Update();
            SetDependentButtons();
        }

        /// <summary>
        /// The order matters here. The upper grid is bound and its first row selected before the
        /// lower grid loads, so the lower grid shows the first association's dependents. With an
        /// empty upper grid, GetSelectedModelId returns "-1".
        /// </summary>
        private void ReloadGrids()
        {
            LoadUpperGrid();
            if (xcGridUp.Items.Count > 0)
                xcGridUp.Items[0].Selected = true;

            LoadLowerGrid();
        }

        #endregion

        #region " Grid Row Selection Routines "

        /// <summary>
        /// Collects the GROUPMGMTID cell text of each selected dependent row. Disconnect passes
        /// this list to DissolveAssoc.
        /// </summary>
        private List<string> GetSelectedDependentList()
        {
            List<string> list = new List<string>();
            foreach (GridDataItem dataItem in xcGridDown.SelectedItems)
                list.Add(dataItem["GROUPMGMTID"].Text);
            return list;
        }

        /// <summary>
        /// Counts selected rows by enumerating the grid's SelectedItems collection.
        /// </summary>
        private int GetSelectedDependentRowCount()
        {
            int rows = 0;
            foreach (GridDataItem dataItem in xcGridDown.SelectedItems)
                rows++;
            return rows;
        }

        /// <summary>
        /// Disconnect and Delete Group are enabled only while at least one dependent row is
        /// selected.
        /// </summary>
        private void SetDependentButtons()
        {
            bool blnEnable = (GetSelectedDependentRowCount() > 0);
            btnDisconnect.Enabled = blnEnable;
            btnDeleteGroup.Enabled = blnEnable;
        }

        /// <summary>
        /// Returns the GROUPMGMTID of the first selected upper row, or "-1" when nothing is
        /// selected or the value is not numeric. The loop always exits after the first selected
        /// item, so only that one row is ever examined.
        /// </summary>
        private string GetSelectedModelId()
        {
            string GroupMgmtId = "-1";
            foreach (GridDataItem dataItem in xcGridUp.SelectedItems)
            {
                // Handle case where selection event is not reported due to spurious http requests from grid component
                DataRowView dataItemData = (DataRowView)dataItem.DataItem;
                // When the row carries no bound data, the grid is rebound and the row at the same
                // index is re-selected. Its DataRowView is then read from the fresh binding.
                if (dataItemData == null)
                {
                    int index = dataItem.ItemIndex;
                    xcGridUp.Rebind();
                    dataItemData = xcGridUp.Items[index].DataItem as DataRowView;
                    xcGridUp.Items[index].Selected = true;
                }
                GroupMgmtId = dataItemData["GROUPMGMTID"].ToString();
                // A numeric id is returned as is. Anything else falls through and is reset to
                // "-1", the value callers treat as "no association".
                if (GroupMgmtId.IsNumeric())
                    break;
                GroupMgmtId = "-1";
                break;
            }
            return (GroupMgmtId);
        }

        #endregion

        #endregion

        #region " Picker Panel Routines "

        /// <summary>
        /// Lazily creates an empty list on first read, so callers never get null from the
        /// SelectionList properties.
        /// </summary>
        private List<PTTreeNode> GetSelectionList()
        {
            if (ParentPage.Properties[NodeSelection] == null)
                ParentPage.Properties[NodeSelection] = new List<PTTreeNode>();
            return ((List<PTTreeNode>)ParentPage.Properties[NodeSelection]);
        }

        private void SetSelectionList(List<PTTreeNode> value)
        {
            ParentPage.Properties[NodeSelection] = value;
        }

        private void SetColumnResizing(xcGrid xcGrid1, bool resize)
        {
            foreach (GridColumn column in xcGrid1.Columns)
                column.Resizable = resize;
        }


        /// <summary>
        /// Fills in a default when the selection is empty. If the page has a root type and its guid
        /// is set and not one of the two placeholder strings, the default is the node for that
        /// root. Otherwise the default is the farm node. Because selection is passed by ref, the
        /// new list reaches the caller, which stores it back through the SelectionList setter.
        /// </summary>
        private void Refresh(xcGrid xcGrid1, UpdatePanel updSelection, ref List<PTTreeNode> selection)
        {
            
            if (selection == null || selection.Count == 0)
            {
                selection = new List<PTTreeNode>();
                PTTreeNode nd = null;
                string sginfo=Actions.GetGuid(this.ParentPage);
                if ((Actions.GetRootType(this.ParentPage) != null) && sginfo != null && sginfo != "a" && sginfo != "@@Guid@@")
                {
                    nd = SPAccess.GetSelectionNode(Actions.GetRootType(this.ParentPage), Actions.GetGuid(this.ParentPage), Actions.GetSiteGuid(this.ParentPage), null);
                    // The root node's AllChildren flag is set from IsContainer, so container roots
                    // include their children.
                    if (nd != null) // This is not efficient but the QS0n intances do not know whether it has children
                        nd.AllChildren = nd.IsContainer();
                }
                if (nd != null)
                    selection.Add(nd);
                else
                {
                    // The farm fallback always includes all children, so the default scope covers
                    // the whole farm.
                    selection.Add(CommonC.getFarmNode());
                    selection[0].AllChildren = true;
                }

            }
            TreeNavigation nav = new TreeNavigation(this.Page as Belvovan.Lib.xcPage);
            // Nodes without an image get one looked up from their type before the grid displays
            // them.
            foreach (PTTreeNode nd in selection)
            {
                if (string.IsNullOrEmpty(nd.image))
                    nd.image = nav.getImagebyType(nd.type);
            }
            // The common scope is recomputed whenever the selection is refreshed. btnApplyClick
            // and btnApplyUp_Click clear it first so no stale value remains.
            ParentPage.Properties[CommonScope] = getCommonScope(selection);
            
        }

        /// <summary>
        /// Shows or hides the picker. Closing it (showPicker false) also refreshes the selection,
        /// so an empty list is replaced by the default before the panel updates.
        /// </summary>
        private void ToggleView(xcPanel pnlSelection, xcPanel pnlPicker, xcGrid xcGrid1, UpdatePanel updSelection, bool showPicker, ref List<PTTreeNode> SelectionList)
        {
            pnlPicker.Visible = showPicker;
            if (!showPicker)
                Refresh(xcGrid1, updSelection, ref SelectionList);
            updSelection.Update();
        }

        /// <summary>
        /// Empties the picker's result tree, shows the picker and resizes the tree builder. The
        /// quick search is set up only when its tree has no nodes yet, so reopening the picker
        /// keeps the earlier search results.
        /// </summary>
        private void btnPickerClick(xcPanel pnlSelection, TreeBuilder TreeBuilderMaster, xcPanel pnlPicker,
            xcGrid xcGrid1, UpdatePanel updSelection, ref List<PTTreeNode> SelectionList)
        {
            Selection2Picker(SelectionList,  TreeBuilderMaster.trResult, TreeBuilderMaster.trvTB);
            ToggleView(pnlSelection, pnlPicker, xcGrid1, updSelection, true, ref SelectionList);
            TreeBuilderMaster.Resize();
            if (pnlPicker.Visible && TreeBuilderMaster.QuickSearch.tvQS.Nodes.Count == 0)
            {
                TreeBuilderMaster.QuickSearch.TopType = Actions.GetRootType(ParentPage);
                TreeBuilderMaster.QuickSearch.TopGuid = Actions.GetGuid(ParentPage);
                TreeBuilderMaster.QuickSearch.ShowResults(false);
                TreeBuilderMaster.QuickSearch.TopTitle = xcAdminResources.AvailableItems;
                TreeBuilderMaster.DestinationTitle = xcAdminResources.SelectedItems;
            }
        }

        /// <summary>
        /// Replaces the selection with the picker's choice. An empty choice shows a warning and
        /// leaves the picker open. Otherwise the picker is closed through ToggleView, which
        /// refreshes the new selection.
        /// </summary>
        private void btnApplyClick(xcPanel pnlSelection, TreeBuilder TreeBuilderMaster, xcPanel pnlPicker, 
            xcGrid xcGrid1, UpdatePanel updSelection, Control control, ref List<PTTreeNode> SelectionList)
        {
            SelectionList = TreeBuilderMaster.trvTB.GetPickerSelection(TreeBuilderMaster.trResult);
            ParentPage.Properties[CommonScope] = null;
            if (SelectionList.Count == 0)
            {
                MenuCommon.ShowMessage(control, "", xcAdminResources.NOVALIDSELECTION, null, MsgImageType.Warning);
                updSelection.Update();
                return;
            }
            ToggleView(pnlSelection, pnlPicker, xcGrid1, updSelection, false, ref SelectionList);
        }

        /// <summary>
        /// The checkbox's row index is used directly as an index into SelectionList, which relies
        /// on the grid rows being in the same order as the list.
        /// </summary>
        private void chckIncludeCheckedChanged(object sender, xcGrid xcGrid1, UpdatePanel updSelection, ref List<PTTreeNode> SelectionList)
        {
            xcCheckBox xcchk = (xcCheckBox)sender;
            GridDataItem gdi = (GridDataItem)xcchk.NamingContainer;
            int Index = gdi.ItemIndex;
            if (Index > -1)
            {
                PTTreeNode selectedNode = SelectionList[Index];
                selectedNode.AllChildren = xcchk.Checked;
                // Only a newly checked box triggers the pruning of children. The grid refreshes
                // only when something was actually removed.
                if (xcchk.Checked && DeleteCheckedChildren(selectedNode, ref SelectionList))
                    Refresh(xcGrid1, updSelection, ref SelectionList);
            }
        }

        /// <summary>
        /// Removes entries that have nd among their parents and sit in the same farm and site
        /// collection but on a different web. Those entries are already covered once nd includes
        /// all children. Returns true when at least one entry was removed.
        /// </summary>
        private bool DeleteCheckedChildren(PTTreeNode nd, ref List<PTTreeNode> SelectionList)
        {
            bool delparent = false;
            // Walking backwards keeps the indices of the entries not yet visited valid after
            // RemoveAt.
            for (int j = SelectionList.Count - 1; j >= 0; j--) // Upon adding new selected node, clear out its children if an included parent exists
            {
                PTTreeNode curr = SelectionList[j];
                if (curr.FARMGUID == nd.FARMGUID && curr.SITEGUID == nd.SITEGUID && curr.WEBGUID != nd.WEBGUID)  // Sanity check, don't run this until we have paid dues to the SharePoint Gods
                {
                    List<PTTreeNode> parents = Belvovan.AdminBridge.Logic.Bridge.MenuCommonA.getParentsList(curr);
                    bool found = false;
                    foreach (PTTreeNode parent in parents)
                    {
                        // The found flag stops a second RemoveAt for the same index when nd
                        // matches more than one parent in the list.
                        if (!found && parent.isEqual(nd)) // the parent exists and presumably has allchildren checked
                        {
                            found = true;
                            if (!delparent) delparent = true;
                            //  We do not leave this selected node out, but delete "against" previous one
                            SelectionList.RemoveAt(j);
                        }
                    }
                }
            }
            return delparent;
        }

        /// <summary>
        /// Cancels a delete request when only one row is left, so a selection can never be emptied
        /// from the grid.
        /// </summary>
        private void xcGridItemCommand(GridCommandEventArgs e, List<PTTreeNode> SelectionList, xcButton btnApply, UpdatePanel upTreeBuilder)
        {
            if (e.CommandName == RadGrid.DeleteCommandName)
            {
                if (SelectionList.Count == 1)
                {
                    e.Canceled = true;
                    MenuCommon.ShowMessage(btnApply, "", xcAdminResources.CannotDeleteRow, upTreeBuilder, MsgImageType.Warning);
                }
            }
        }

        /// <summary>
        /// Removes the row's node from the list by its grid index, then refreshes. If the list
        /// becomes empty, Refresh puts the default node back.
        /// </summary>
        private void xcGridDeleteCommand(GridCommandEventArgs e, xcGrid xcGrid1, UpdatePanel updSelection, ref List<PTTreeNode> SelectionList)
        {
            GridDataItem gridItem = e.Item as GridDataItem;
            if (gridItem.ItemIndex > -1)
            {
                SelectionList.RemoveAt(gridItem.ItemIndex);
            }
            Refresh(xcGrid1, updSelection, ref SelectionList);
        }
        #endregion

        #region " Page Events "

        /// <summary>
        /// OnLoadComplete runs after Page_Load, so on a first load the upper grid has already been
        /// bound by ReloadGrids when AssociationExists scans its rows below.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            //Page Title changes from UserGroup Admin to Group Admin - Donot change the Action key value becuasue report template etc. are configured using the same key.
            if (!IsPostBack)
            {
                String mode = galsaRio.Logic.CoreEnum.Actions.USERMGMNTGROUP.ToString();
                TreeBuilderMasterUp.QuickSearch.AllowMultiFarm = false;
                TreeBuilderMasterUp.QuickSearch.SetMode(mode);
                TreeBuilderMasterUp.QuickSearch.chkExpand.Visible = true;
                TreeBuilderMasterUp.QuickSearch.chkExpand.Enabled = true;

                TreeBuilderMasterUp.trvTB.Mode = mode;
                // Only the upper quick-search tree is limited to a single selection. A new
                // association takes exactly one model group, while the lower picker may return
                // several nodes.
                TreeBuilderMasterUp.tvQS.MultipleSelect = false;

                mode = galsaRio.Logic.CoreEnum.Actions.USERMGMNTGROUP.ToString();
                TreeBuilderMasterDown.QuickSearch.AllowMultiFarm = false;
                TreeBuilderMasterDown.QuickSearch.SetMode(mode);
                TreeBuilderMasterDown.QuickSearch.chkExpand.Visible = true;
                TreeBuilderMasterDown.QuickSearch.chkExpand.Enabled = true;

                TreeBuilderMasterDown.trvTB.Mode = mode;

                Master.jobSchedule.ParentActionMode = "Action";
                Master.jobSchedule.sJobCode = "SynchronizeGroups";
                // When an existing schedule is opened for update, its parameter XML holds the
                // model GROUPMGMTID that jobSchedule_getParmsXML serialized. That association is
                // selected and its dependents are bound directly.
                if (Master.jobSchedule.FormMaintMode == "Update")
                {
                    // Assume for now that only one association included in this schedule
                    string modelGroupMgmtId = CoreCommon.DeserializeXMLToSimple<string>(Master.jobSchedule.parmXML);
                    if (AssociationExists(modelGroupMgmtId))
                    {
                        SelectAssociation(modelGroupMgmtId);
                        updUp.Update();
                        xcGridDown.DataSource = GroupMgmtSupport.GetDependentGroups(modelGroupMgmtId);
                        xcGridDown.Rebind();
                        updDown.Update();
                    }
                    else
                        MenuCommon.ShowMessage(btnNewAssoc, "", xcAdminResources.GrpMgr_ReferencedAssocNotFound, null, MsgImageType.Warning);
                }
                // Has the upper tree builder reset whenever a node is added.
                TreeBuilderMasterUp.ResetOnAdd = true;
            }
        }

        /// <summary>
        /// Grid loading and control preparation happen only on the first request. Later postbacks
        /// rely on the grids' own state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);

            if (!IsPostBack)
            {
                // ReloadGrids must come before PreparePageControls, which reads the upper grid's
                // item count.
                ReloadGrids();
                PreparePageControls();

                Master.SetTitle(Page.Title);
                Master.enforcePolicySync = true;
                Master.lnkAddHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.GroupMgmt + "');";
                Master.HelpLink = Resources.Help.GroupMgmt;
                Master.showSelection = false;
                Master.isSchedulingAvailable = true;
            }

            // Event subscriptions are not kept between requests, so the scheduler handler is
            // attached again on every request, postbacks included.
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
        }

        /// <summary>
        /// A client "Refresh" request rebuilds the upper picker's result tree. Any other argument
        /// is ignored.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument.ToString() == "Refresh")
            {
                TreeBuilderMasterUp.Reset();
                TreeBuilderMasterUp.RefreshResultTree();
                upTreeBuilderUp.Update();
            }
        }
        #endregion

        #region " Grid Events "

        #region " Upper Grid Events "

        /// <summary>
        /// Clicking an upper row rebinds the lower grid, which then shows the dependents of the
        /// newly selected association.
        /// </summary>
        protected void xcGridUp_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.CommandName == RadGrid.RowClickCommandName && e.Item is GridDataItem)
            {
                LoadLowerGrid();
                ClearMessage();
            }
        }

        protected void xcGridUp_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets the row's view link. A GroupId of "-1" makes the link show an alert telling the
        /// user to synchronize membership first. Otherwise the link opens the web's people page
        /// filtered by that group. The URL is JavaScript-encoded without quotes, because the format
        /// string already wraps it in quotes.
        /// </summary>
        private void SetViewDetailNavigateUrl(string LinkCtrlName, GridItemEventArgs e) 
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem gridItem = e.Item as GridDataItem;
                string strWebUrl = gridItem["WEBURL"].Text;
                string strGroupId = gridItem["GroupId"].Text;

                xcHyperLink lnkViewModel = (xcHyperLink)e.Item.FindControl(LinkCtrlName);
                string jsFunctionName = "";
                string strNavigateUrl = "";

                if (strGroupId == "-1")
                {
                    jsFunctionName = "javascript:this.alert('{0}');";
                    strNavigateUrl = "You must syncronize membership first";
                }
                else
                {
                    jsFunctionName = "javascript:this.OpenViewGroupWnd('{0}');";
                    strNavigateUrl = Microsoft.Security.Application.Encoder.JavaScriptEncode(strWebUrl + "/_layouts/people.aspx?MembershipGroupId=" + strGroupId, false);
                }

                lnkViewModel.NavigateUrl = string.Format(jsFunctionName, strNavigateUrl);
            }
        }

        protected void xcGridUp_ItemDataBound(object sender, GridItemEventArgs e)
        {
            this.SetViewDetailNavigateUrl("viewModelLink", e);
        }

        protected void xcGridUp_PreRender(object sender, EventArgs e)
        {

        }

        protected void xcGridUp_CancelCommand(object source, GridCommandEventArgs e)
        {
        }

        /// <summary>
        /// Remembers which association is being edited so the id survives the postback that submits
        /// the edit form.
        /// </summary>
        protected void xcGridUp_EditCommand(object source, GridCommandEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem dataItem = e.Item as GridDataItem;
                SelectedForEditGroupMgmtId = dataItem["GROUPMGMTID"].Text;
            }
        }

        /// <summary>
        /// The name is valid only when no association uses it yet.
        /// </summary>
        protected void AssocValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            string AssocName = args.Value;
            args.IsValid = (!GroupMgmtSupport.DoesAssocNameExist(AssocName));
        }

        /// <summary>
        /// Renames an association from its edit form. The new name is stripped of HTML tags and
        /// then HTML-encoded. The update call is made only when the name is not blank and differs
        /// from the current grid value after trimming and ignoring case. The upper grid is reloaded
        /// in every case.
        /// </summary>
        protected void xcGridUp_UpdateCommand(object source, GridCommandEventArgs e)
        {
            string newAssocName = string.Empty;
            string assocNameInGrid = string.Empty;
            string GroupMgmtId = string.Empty;

            if (e.Item is GridEditFormItem)
            {
                GridEditFormItem editFormItem = (GridEditFormItem)e.Item;
                GridDataItem gridItem = editFormItem.ParentItem;
                xcTextBox txtAssocName = (xcTextBox)editFormItem.FindControl("txtAssocName");
                if (txtAssocName != null)
                {
                    newAssocName = txtAssocName.Text;
                    newAssocName = Server.HtmlEncode(newAssocName.RemoveHTMLTags());
                }
                assocNameInGrid = gridItem["ASSOCNAME"].Text;
                GroupMgmtId = gridItem["GROUPMGMTID"].Text;
                if (!string.IsNullOrEmpty(newAssocName) && (newAssocName.Trim() != string.Empty && newAssocName.Trim().ToUpper() != assocNameInGrid.Trim().ToUpper()))
                    GroupMgmtSupport.UpdateGroupName(GroupMgmtId, newAssocName, true);

                LoadUpperGrid();
            }
        }

        /// <summary>
        /// The sort expression is added as ascending only when the field is not sorted yet, so
        /// repeated clicks on a header don't add duplicate expressions.
        /// </summary>
        protected void xcGridUp_SortCommand(object source, GridSortCommandEventArgs e)
        {
            if (!e.Item.OwnerTableView.SortExpressions.ContainsExpression(e.SortExpression))
            {
                GridSortExpression sortExpr = new GridSortExpression();
                sortExpr.FieldName = e.SortExpression;
                sortExpr.SortOrder = GridSortOrder.Ascending;
                e.Item.OwnerTableView.SortExpressions.AddSortExpression(sortExpr);
            }
        }

        /// <summary>
        /// Supplies every association on each rebind. btnApplyUp_Click later reads this same
        /// DataSource back as a DataTable.
        /// </summary>
        protected void xcGridUp_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            xcGridUp.DataSource = GroupMgmtSupport.GetAllAssociations();
        }

        protected void xcGridUp_DeleteCommand(object source, GridCommandEventArgs e)
        {
        }
        #endregion

        #region " Lower Grid Events "

        /// <summary>
        /// Binds the dependents of the selected association. With no selection, "-1" is passed to
        /// GetDependentGroups.
        /// </summary>
        protected void xcGridDown_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            string GroupMgmtId = GetSelectedModelId();
            xcGridDown.DataSource = GroupMgmtSupport.GetDependentGroups(GroupMgmtId);
        }

        protected void xcGridDown_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.CommandName == RadGrid.RowClickCommandName && e.Item is GridDataItem)
            {
                SetDependentButtons();
                ClearMessage();
            }
        }

        protected void xcGridDown_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        protected void xcGridDown_DeleteCommand(object source, GridCommandEventArgs e)
        {
        }

        /// <summary>
        /// Sets the row's view link, then sets each sync checkbox from its column. A checkbox is
        /// checked only when the column text is exactly "1".
        /// </summary>
        protected void xcGridDown_ItemDataBound(object sender, GridItemEventArgs e)
        {
            this.SetViewDetailNavigateUrl("viewDepLink", e);

            if (e.Item is GridDataItem)
            {
                DataRowView dataItemData = (DataRowView)((GridDataItem)e.Item).DataItem;
                xcCheckBox cbSyncMemberships = (xcCheckBox)e.Item.FindControl("cbSyncMemberships");
                string str = dataItemData["SYNCMEMBERSHIPS"].ToString();
                cbSyncMemberships.Checked = (str == "1") ? true : false;
                xcCheckBox cbSyncPermissions = (xcCheckBox)e.Item.FindControl("cbSyncPermissions");
                str = dataItemData["SYNCPERMISSIONS"].ToString();
                cbSyncPermissions.Checked = (str == "1") ? true : false;
            }
        }

        protected void xcGridDown_PreRender(object sender, EventArgs e)
        {

        }

        protected void xcGridDown_SortCommand(object source, GridSortCommandEventArgs e)
        {
            if (!e.Item.OwnerTableView.SortExpressions.ContainsExpression(e.SortExpression))
            {
                GridSortExpression sortExpr = new GridSortExpression();
                sortExpr.FieldName = e.SortExpression;
                sortExpr.SortOrder = GridSortOrder.Ascending;
                e.Item.OwnerTableView.SortExpressions.AddSortExpression(sortExpr);
            }
        }
        #endregion
        #endregion

        #region " Action Methods "

        #region " Picker Panel Controls "

        #region " Upper (Model Group) Button Events "

        /// <summary>
        /// Creates a new association from the upper picker. The picker choice must be non-empty,
        /// its first node must be a GROUP, and that group must not already be in use, either in the
        /// bound grid data or in stored data. rows becomes positive only after a successful insert
        /// returns a numeric id. Only then are the grids reloaded and the new association selected.
        /// </summary>
        protected void btnApplyUp_Click(object sender, EventArgs e)
        {
            string msg = string.Empty;
            string GroupMgmtId = null;
            int rows = 0;
            bool blnHaltProcessing = false;
            GroupData groupData = new GroupData();
            try
            {
                // Handle Picker panel
                CollapseResultsPanel();
                SelectionListUp = TreeBuilderMasterUp.trvTB.GetPickerSelection(TreeBuilderMasterUp.trResult);
                ParentPage.Properties[CommonScope] = null;
                if (SelectionListUp.Count == 0)
                {
                    msg = xcAdminResources.NOVALIDSELECTION;
                    blnHaltProcessing = true;
                }
                else if (SelectionListUp[0].type != "GROUP")
                {
                    // Only the first selected node is checked. Any further nodes are still passed
                    // to GetNewModelGroupParams below.
                    msg = xcAdminResources.GrpMgr_SelectGroupForNewAssoc;
                    blnHaltProcessing = true;
                }
                else
                {
                    GroupMgmtSupport.GetNewModelGroupParams(SelectionListUp, groupData);
                    // Two checks are made: one against the rows currently bound to the upper grid,
                    // and one asking GetGroupMgmtId, where "-1" means no id was found for the
                    // group.
                    if (GroupMgmtSupport.IsExistingAssociation(groupData.FarmGuid, groupData.SiteGuid, groupData.WebGuid, groupData.GroupId, (DataTable)xcGridUp.DataSource)
                        || GroupMgmtSupport.GetGroupMgmtId(groupData.FarmGuid, groupData.SiteGuid, groupData.WebGuid, groupData.GroupId) != "-1")
                        msg = xcAdminResources.GrpMgr_SelectedGroupAlreadyInUse;
                    else
                    {
                        GroupMgmtSupport.InsertModelGroup(groupData);
                        GroupMgmtId = GroupMgmtSupport.GetGroupMgmtId(groupData.FarmGuid, groupData.SiteGuid, groupData.WebGuid, groupData.GroupId);
                        // TryParse leaves rows at 0 when the id is "-1" or not a number, so the
                        // follow-up block below is skipped.
                        Int32.TryParse(GroupMgmtId, out rows);  // validates that GroupMgmtId contains a number
                    }
                }
                // Only the two halting warnings refresh the upper panel. The "already in use"
                // warning is shown without that refresh.
                if (!string.IsNullOrEmpty(msg))
                {
                    MenuCommon.ShowMessage(btnNewAssoc, "", msg, null, MsgImageType.Warning);
                    if (blnHaltProcessing) updUp.Update();
                }

                pnlPickerUp.Visible = false;
                // After a successful insert, the grid is reloaded before SelectAssociation, which
                // can only find the new row once it is bound. The lower grid is loaded after the
                // selection, so it shows the new association's dependents.
                if (rows > 0)
                {
                    msg = string.Format(xcAdminResources.GrpMgr_NewAssocCreated, groupData.GroupName);
                    LoadUpperGrid();
                    SelectAssociation(GroupMgmtId);
                    LoadLowerGrid();
                    PreparePageControls();
                    updDown.Update();
                }
                // Runs on every path that did not throw. Warning text is also combined with the
                // follow-up text and written to the status bar.
                ShowAndLogMessage(msg + xcAdminResources.GrpMgr_NewAssocCreatedNext);
                SetStatus(msg);
            }
            catch (Exception ex)
            {
                ShowAndLogExceptionMessage(xcAdminResources.GrpMgr_FailedCreateAssoc, ex);
            }
        }

        /// <summary>
        /// Selects the first upper row whose GROUPMGMTID text equals the given id. Nothing is
        /// selected when there is no match.
        /// </summary>
        private void SelectAssociation(string GroupMgmtId)
        {
            if (xcGridUp.Items.Count > 0)
            {
                foreach (GridDataItem gridItem in xcGridUp.Items)
                {
                    if (gridItem["GROUPMGMTID"].Text == GroupMgmtId)
                    {
                        gridItem.Selected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any bound upper row carries the given GROUPMGMTID. Only the rows bound
        /// at the time of the call are searched.
        /// </summary>
        private bool AssociationExists(string GroupMgmtId)
        {
            bool blnExists = false;
            if (xcGridUp.Items.Count > 0)
            {
                foreach (GridDataItem gridItem in xcGridUp.Items)
                {
                    if (gridItem["GROUPMGMTID"].Text == GroupMgmtId)
                    {
                        blnExists = true;
                        break;
                    }
                }
            }
            return (blnExists);
        }
        #endregion
        #region " Lower (Dependent) Button Events "

        /// <summary>
        /// Adds dependents to the selected association. The checks run in order and stop at the
        /// first failure: an empty picker choice, no selected association, a choice that is not
        /// only sites or groups, and the model's site collection being part of the choice. Only
        /// then is the selection adjusted, checked for conflicts and synchronized as an insert.
        /// </summary>
        protected void btnApplyDown_Click(object sender, EventArgs e)
        {
            string GroupMgmtId = null;
            string msg = string.Empty;
            List<PTTreeNode> wrkList = null;
            GroupData groupData = new GroupData();
            List<string> depGuids = null;
            string alertMsg = string.Empty;
            string conflictGroups = string.Empty;
            int viewstateTotal = 0;
            string msgFromTest = string.Empty;

            try
            {
                SelectionListDown = TreeBuilderMasterDown.trvTB.GetPickerSelection(TreeBuilderMasterDown.trResult);
                GroupMgmtId = GetSelectedModelId();
                if (SelectionListDown.Count == 0)
                {
                    MenuCommon.ShowMessage(btnAdoptNew, "", xcAdminResources.NOVALIDSELECTION, null, MsgImageType.Warning);
                    updDown.Update();
                }
                else if (xcGridUp.SelectedItems.Count <= 0)
                {
                    MenuCommon.ShowMessage(btnAdoptNew, "", xcAdminResources.GrpMgr_SelectAssocFirst, null, MsgImageType.Warning);
                    updUp.Update();
                    updDown.Update();
                }
                else if (!GroupMgmtSupport.IsValidSelection(SelectionListDown))
                {
                    MenuCommon.ShowMessage(btnAdoptNew, "", xcAdminResources.GrpMgr_SelectSitesOrGroupsOnly, null, MsgImageType.Warning);
                    updDown.Update();
                }
                else if (GroupMgmtSupport.IsModelSiteCollUsed(SelectionListDown, GroupMgmtId, ref msgFromTest)) 
                {
                    MenuCommon.ShowMessage(btnAdoptNew, "", msgFromTest, null, MsgImageType.Warning);
                    updDown.Update();
                }
                else
                {
                    // The association's existing dependent web guids are passed along with the
                    // picker choice. GetAdjustedDependentSelectionList builds the work list from
                    // both and may add notes to the messages field.
                    depGuids = GroupMgmtSupport.GetDependentWebGuidList(GroupMgmtId);
                    wrkList = GroupMgmtSupport.GetAdjustedDependentSelectionList(SelectionListDown, depGuids, messages);
                    // When any group in the work list belongs to another association, nothing is
                    // synchronized. The conflicting group names are appended to the warning.
                    if (GroupMgmtSupport.AreGroupsUsedInOtherAssoc(wrkList, ref viewstateTotal, ref conflictGroups))
                    {
                        msg = xcAdminResources.GrpMgr_ThereAreConflictGroups;
                        msg =  msg + ": " + conflictGroups;
                        MenuCommon.ShowMessage(btnAdoptNew, "", msg, null, MsgImageType.Warning);
                        updDown.Update();
                    }
                    else
                    {
                        // The status message depends on the count. For example, 3 new dependents
                        // give "3" followed by the multiple-dependents text, while exactly 1 uses
                        // the single-dependent text.
                        if (wrkList.Count > 0)
                        {
                            ProcessSynchronization(GroupMgmtId, wrkList, true);
                            if (wrkList.Count == 1)
                                msg = xcAdminResources.GrpMgr_OneNewDependant;
                            else
                                msg = wrkList.Count.ToString() + xcAdminResources.GrpMgr_MultipleNewDependants;
                            Master.SetStatus(msg);
                        }
                        else
                        {
                            // An empty work list returns early, so the picker stays open and the
                            // lower grid is not reloaded.
                            msg = xcAdminResources.GrpMgr_DependantAlreadyInUse;
                            ShowAndLogMessage(msg);
                            return;
                        }
                        pnlPickerDown.Visible = false;
                        LoadLowerGrid();
                        updDown.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowAndLogExceptionMessage(xcAdminResources.GrpMgr_FailedAdoptDependant, ex);
            }
        }

        #endregion

        #region " Shared Routines "

        /// <summary>
        /// Scheduler callback. It runs the same checks as btnSync_Click and reports failure through
        /// e.isGood. On success it stores the model id as parameter XML, which OnLoadComplete later
        /// reads back, and stores the dependent work list as selection XML.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            string modelGroupMgmtId = string.Empty;
            List<PTTreeNode> wrkList = ValidateSyncInput(ref modelGroupMgmtId);
            if (wrkList == null)
            {
                e.isGood = false;
                return;
            }
            
            string parmsXml = CoreCommon.SerializeObjectToXML(modelGroupMgmtId, typeof(string));
            Master.jobSchedule.parmXML = parmsXml;
            Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(wrkList);
            e.isGood = true;
        }

        /// <summary>
        /// Loads the model group's properties by id and confirms the model group can still be
        /// found. If it cannot, it shows a message and returns without syncing. After that it gets
        /// a new task id, turns off the web-application form digest around SynchronizeSelection,
        /// and writes a status line that includes any collected messages.
        /// </summary>
        private void ProcessSynchronization(string selectedModelGroupMgmtId, List<PTTreeNode> wrkList, bool isInserting)
        {
            GroupData groupData = new GroupData();
            string assocRule = string.Empty;
            GroupMgmtSupport.GetGroupProperties(selectedModelGroupMgmtId, groupData, ref assocRule);
            string templateGroupName = groupData.GroupName;
            
            // If the model group cannot be found, a message naming the template group and the
            // association is shown and no synchronization happens.
            if (!CPCommonA.GetModelName(selectedModelGroupMgmtId, groupData, templateGroupName))
            {
                string msg = string.Format(xcAdminResources.GrpMgr_ModelGroupNotFound, templateGroupName, groupData.AssocName);
                ShowAndLogMessage(msg);
                return;
            }

            groupData.isInserting = isInserting;

            // A new task id is fetched before the sync, because SynchronizeSelection is handed
            // Master.TaskID.
            Master.GetNewTaskID();
            bool blnTurnDigestOff = false;
            bool originalFormDigestSettings = false;

            try
            {
                // Need to disable FormDigestSetting at the WebApp level as well.
                blnTurnDigestOff = true;
                // The flag is set before the call. If DisableWebAppDigest throws, the finally
                // block still calls RestoreWAPDigest, with originalFormDigestSettings still false.
                originalFormDigestSettings = SPAccessA.DisableWebAppDigest();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Changing FormDigestSettings: \n" + ex, GroupMgmtSupport.SPGroupManagementSwitch);
            }

            // If the sync throws, the status step below is skipped, the digest setting is still
            // restored and the exception reaches the caller.
            try
            {
                GroupMgmtSupport.SynchronizeSelection(Master.TaskID, groupData, wrkList, SessionId, isInserting, false);
            }
            finally
            {
                // Restores the digest setting that DisableWebAppDigest returned, and does so
                // whether or not the sync succeeded.
                if (blnTurnDigestOff)
                {
                    SPAccessA.RestoreWAPDigest(originalFormDigestSettings);
                }
            }
            
            string msgString = String.Empty;
            // Collected notes are joined with "; " and put in front of the action status. For
            // example, two notes "a" and "b" produce "a; b " followed by the status text.
            if (messages.Count > 0)
                msgString = String.Join("; ",messages.ToArray()) + " ";
            SetStatus(msgString + MenuCommon.GetActionStatus(groupData) + " " + xcAdminResources.REPORTGEN);
        }

        /// <summary>
        /// Opens the platform's new-group page for a web chosen in the upper quick-search tree.
        /// Exactly one WEB node must be among the selected nodes. Zero or several WEB nodes show
        /// the same "select one site" warning, which is prepared before the checks.
        /// </summary>
        protected void btnCreateNewGroup_Click(object sender, EventArgs e)
        {
            List<PTTreeNode> systemNode = null;
            int count = 0;
            PTTreeNode systemWeb = null;
            string msg = null;
            try
            {
                // create the new group on the system web site
                CollapseResultsPanel();
                TreeNavigation tv = new TreeNavigation(this);
                msg = xcAdminResources.GrpMgr_SelectOneSite;
                systemNode = tv.GetSelectionFromTree(TreeBuilderMasterUp.tvQS);
                if (systemNode.Count == 0)
                {
                    MenuCommon.ShowMessage(btnCreateNewGroup, "", msg, null, MsgImageType.Warning);
                    updUp.Update();
                }
                if (systemNode.Count > 0)
                {
                    // Only WEB nodes are counted. Nodes of other types in the selection are
                    // ignored, and count must end at exactly 1.
                    foreach (PTTreeNode nd in systemNode)
                    {
                        if (nd.type == "WEB")
                        {
                            count += 1;
                            systemWeb = nd;
                        }
                    }
                    if (count != 1)
                    {
                        systemWeb = null;
                        MenuCommon.ShowMessage(btnCreateNewGroup, "", msg, null, MsgImageType.Warning);
                        updUp.Update();
                    }
                }

                if (systemWeb != null)
                {
                    // The popup script is registered on the button, so it runs when the partial
                    // postback returns.
                    string url = systemWeb.url + "/_layouts/newgrp.aspx";
                    string popupScript = "<script language='javascript'>javascript:this.OpenCreateNewGroupWnd('{0}');</script>";
                    popupScript = string.Format(popupScript, url);
                    ScriptManager.RegisterClientScriptBlock(btnCreateNewGroup, typeof(string), "PopupScript", popupScript, false);
                    updUp.Update();
                }
            }
            catch (Exception ex)
            {
                ShowAndLogExceptionMessage(xcAdminResources.GrpMgr_FailedCreateNewGroup, ex);
            }
        }
        #endregion

        /// <summary>
        /// The cancel handlers copy the shared list into a local, because properties cannot be
        /// passed by ref, and then store back whatever Refresh produced.
        /// </summary>
        protected void btnCancelUp_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            List<PTTreeNode> SelectionList = SelectionListUp;
            ToggleView(pnlSelectionUp, pnlPickerUp, xcGridUp, updUp, false, ref SelectionList);
            SelectionListUp = SelectionList;            
        }
        
        protected void btnCancelDown_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            List<PTTreeNode> SelectionList = SelectionListDown;
            ToggleView(pnlSelectionDown, pnlPickerDown, xcGridDown, updDown, false, ref SelectionList);
            SelectionListDown = SelectionList;  
        }

        /// <summary>
        /// Same local copy and write-back pattern as the cancel handlers, so any pruning done by
        /// chckIncludeCheckedChanged is stored.
        /// </summary>
        protected void chckIncludeUp_CheckedChanged(object sender, EventArgs e)
        {
            List<PTTreeNode> SelectionList = SelectionListUp;
            chckIncludeCheckedChanged(sender, xcGridUp, updUp, ref SelectionList);
            SelectionListUp = SelectionList;   
        }
        
        protected void chckIncludeDown_CheckedChanged(object sender, EventArgs e)
        {
            List<PTTreeNode> SelectionList = SelectionListDown;
            chckIncludeCheckedChanged(sender, xcGridDown, updDown, ref SelectionList);
            SelectionListDown = SelectionList;
        }
        #endregion

        #region " Upper Grid Button Events "

        /// <summary>
        /// Opens the upper picker, using the shared selection list as its starting point.
        /// </summary>
        public void btnNewAssoc_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            List<PTTreeNode> SelectionList = SelectionListUp;
            btnPickerClick(this.pnlSelectionUp, this.TreeBuilderMasterUp, pnlPickerUp, xcGridUp, updUp, ref SelectionList);
            SelectionListUp = SelectionList;   
        }

        /// <summary>
        /// Re-synchronizes all dependents of the selected association, with isInserting set to
        /// false. The lower grid is reloaded and run results are shown only when validation returns
        /// a work list.
        /// </summary>
        public void btnSync_Click(object sender, EventArgs e)
        {
            string selectedModelGroupMgmtId = null;
            string msg = string.Empty;

            try
            {
                List<PTTreeNode> wrkList = ValidateSyncInput(ref selectedModelGroupMgmtId);
                if (wrkList != null)
                {
                    ProcessSynchronization(selectedModelGroupMgmtId, wrkList, false);
                    LoadLowerGrid();
                    updDown.Update();
                    Master.showRunResults();
                }
            }
            catch (Exception ex)
            {
                ShowAndLogExceptionMessage(xcAdminResources.GrpMgr_SynchronizationFailed, ex);
            }
        }

        /// <summary>
        /// Shared by btnSync_Click and the scheduler callback. It returns null after showing a
        /// message when no numeric association is selected or the association has no dependents.
        /// Otherwise it returns the association's stored dependent selection.
        /// selectedModelGroupMgmtId is set in every case.
        /// </summary>
        private List<PTTreeNode> ValidateSyncInput(ref string selectedModelGroupMgmtId)
        {
            List<PTTreeNode> wrkList = null;
            string msg = string.Empty;
            selectedModelGroupMgmtId = GetSelectedModelId();
            
            if (selectedModelGroupMgmtId == "-1")
            {
                msg = xcAdminResources.GrpMgr_NoValidGroupSelected;
            }
            else
            {
                wrkList = GroupMgmtSupport.GetAssocSelection(selectedModelGroupMgmtId, false, null);
                if (wrkList.Count == 0)
                {
                    msg = xcAdminResources.GrpMgr_NoDependentGroups;
                }
            }
            if (msg != string.Empty)
            {
                ShowAndLogMessage(msg);
                return null;
            }
            return wrkList;
        }

        public void btnDissolveAssoc_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            DissolveAssociation(false);
        }

        public void btnDeleteAssoc_Click(object sender, EventArgs e)
        {
            DissolveAssociation(true);
        }

        /// <summary>
        /// Null is passed in place of a dependent id list, in contrast to Disconnect, which passes
        /// the selected dependents. blnDelete selects between the dissolve message and the delete
        /// message, and only the delete path shows run results. Both grids and the button states
        /// are reloaded afterwards.
        /// </summary>
        private void DissolveAssociation(bool blnDelete)
        {
            string GroupMgmtId = string.Empty;
            string msg = string.Empty;

            try
            {
                GroupMgmtId = GetSelectedModelId();
                Master.GetNewTaskID();
                UsrMgrData data = new UsrMgrData();
                // A fresh task id is fetched before the call, because DissolveAssoc receives
                // Master.TaskID and fills data, which GetActionStatus reads for the delete
                // message.
                GroupMgmtSupport.DissolveAssoc(data, GroupMgmtId, blnDelete, null, Master.TaskID);
                ReloadGrids();
                PreparePageControls();
                if (!blnDelete)
                {
                    msg = xcAdminResources.GrpMgr_AssocDissolved;
                }
                else
                {
                    msg = xcAdminResources.GrpMgr_AssocDeleted + ". " + MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN;
                    Master.showRunResults();
                }
                // we cannot use ShowAndLogMessage because the final message has to be retained in the Master viewstate
                SetStatus(msg);
            }
            catch (Exception ex)
            {
                msg = (blnDelete) ? xcAdminResources.GrpMgr_FailedDeleteAssoc : xcAdminResources.GrpMgr_FailedDissolveAssoc;
                ShowAndLogExceptionMessage(msg, ex);
            }
        }
        #endregion

        #region " Lower Grid Button Events "
        /// <summary>
        /// The lower picker opens only when an association is selected above. Adopted dependents
        /// need a model to attach to.
        /// </summary>
        public void btnAdoptNew_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            if (xcGridUp.SelectedItems.Count <= 0)
            {
                MenuCommon.ShowMessage(btnAdoptNew, "", xcAdminResources.GrpMgr_SelectAssocFirst, null, MsgImageType.Warning);
                updUp.Update();
            }
            else
            {
                List<PTTreeNode> SelectionList = SelectionListDown;
                btnPickerClick(pnlSelectionDown, this.TreeBuilderMasterDown, pnlPickerDown, xcGridDown, updDown, ref SelectionList);
                SelectionListDown = SelectionList;
                Master.ScrollToTopBottom(false);
            }
        }

        public void btnDisconnect_Click(object sender, EventArgs e)
        {
            CollapseResultsPanel();
            Disconnect(false);
        }

        /// <summary>
        /// Does nothing unless at least one dependent row is selected. It passes the selected
        /// association and the selected dependent ids to DissolveAssoc. blnDelete chooses the
        /// message and whether run results are shown. Only the lower grid is reloaded.
        /// </summary>
        private void Disconnect(bool blnDelete)
        {
            string msg = string.Empty;
            List<string> GroupMgmtIds = null;
            int rows = GetSelectedDependentRowCount();
            if (rows > 0)
            {
                try
                {
                    //Assume a model group is selected
                    string GroupMgmtId = GetSelectedModelId();
                    GroupMgmtIds = GetSelectedDependentList();
                    Master.GetNewTaskID();
                    UsrMgrData data = new UsrMgrData();
                    GroupMgmtSupport.DissolveAssoc(data, GroupMgmtId, blnDelete, GroupMgmtIds, Master.TaskID);
                    LoadLowerGrid();
                    if (!blnDelete)
                    {
                        msg = xcAdminResources.GrpMgr_DependantDisconnected;
                    }
                    else
                    {
                        msg = xcAdminResources.GrpMgr_DependantDeleted + ". " + MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN;
                        Master.showRunResults();
                    }
                    // we cannot use ShowAndLogMessage because the final message has to be retained in the Master viewstate
                    SetStatus(msg);
                }
                catch (Exception ex)
                {
                    //Handle local exception and continue
                    ShowAndLogExceptionMessage(xcAdminResources.GrpMgr_DisconnectionFailed, ex);
                }
            }
        }

        public void btnDeleteGroup_Click(object sender, EventArgs e)
        {
            Disconnect(true);
        }

        /// <summary>
        /// Keeps at least one of the two sync options on for a row. For example, with memberships
        /// already off, unchecking permissions turns memberships back on. The resulting pair is
        /// saved for the row's GROUPMGMTID and the lower grid is rebound.
        /// </summary>
        public void cbSyncOptions_CheckedChanged(object sender, EventArgs e, bool bMembershipsChanged)
        {
            // Assumes the checkbox's parent's parent is the grid row, that is, the checkbox sits
            // directly in a cell of the row.
            GridDataItem dataItem = ((xcCheckBox)sender).Parent.Parent as GridDataItem;
            xcCheckBox cbSyncMemberships = (xcCheckBox)dataItem.FindControl("cbSyncMemberships");
            xcCheckBox cbSyncPermissions = (xcCheckBox)dataItem.FindControl("cbSyncPermissions");
            // bMembershipsChanged tells which box was just clicked. The other box is the one that
            // gets forced back on.
            if (bMembershipsChanged && !cbSyncMemberships.Checked && !cbSyncPermissions.Checked)
                cbSyncPermissions.Checked = true;
            else if (!bMembershipsChanged && !cbSyncPermissions.Checked && !cbSyncMemberships.Checked)
                cbSyncMemberships.Checked = true;
            string GroupMgmtId = dataItem["GROUPMGMTID"].Text;
            if (cbSyncMemberships != null && cbSyncPermissions != null)
                GroupMgmtSupport.UpdateGroupOptions(GroupMgmtId, cbSyncMemberships.Checked, cbSyncPermissions.Checked);
            LoadLowerGrid();
        }

        public void cbSyncMembership_CheckedChanged(object sender, EventArgs e)
        {
            cbSyncOptions_CheckedChanged(sender, e, true);
        }

        public void cbSyncPermissions_CheckedChanged(object sender, EventArgs e)
        {
            cbSyncOptions_CheckedChanged(sender, e, false);
        }

        #endregion

        #endregion

        #region " Miscellaneous Routines "

        /// <summary>
        /// Typed access to the master page, which provides the status bar, the run and result
        /// controls and the job schedule.
        /// </summary>
        public xcAdminActions Master
        {
            get { return ((xcAdminActions)Page.Master); }
        }

        /// <summary>
        /// Empties the picker's result tree before the picker is shown.
        /// </summary>
        static public void Selection2Picker(List<PTTreeNode> selection, xcTreeView trMenu, TreeNavigation trv)
        {
            trMenu.Nodes.Clear();
        }

       
        #endregion

        /// <summary>
        /// Narrows a selection to one shared ancestor node, starting from the first node. A node
        /// whose type is not in the listed set becomes the SITE node of its site collection. Later
        /// nodes can widen the scope from SITE to WAP or to the whole farm. Once the result is
        /// FARM, the remaining nodes are skipped. An empty selection returns null.
        /// </summary>
        static public PTTreeNode getCommonScope(List<PTTreeNode> selection)
        {
            PTTreeNode commonParent = null;
            foreach (PTTreeNode nd in selection)
            {
                if (commonParent == null)
                {
                    commonParent = nd;
                    if (commonParent.type != "FARM"
                        && commonParent.type != "WAP"
                        && commonParent.type != "SITE"
                        && commonParent.type != "LIST"
                        && commonParent.type != "LIB")
                        commonParent = SPAccess.GetSelectionNode("SITE", commonParent.SITEGUID.ToString(), null, null);
                }
                else if (commonParent.type != "FARM")
                {
                    // All nodes must share this WAP. The first node from another WAP returns the
                    // farm node at once.
                    if (commonParent.type == "WAP")
                    {
                        if (commonParent.WAPGUID == nd.WAPGUID)
                            continue;
                        return SPAccess.getFarmNode();
                    }
                    else if (commonParent.type == "SITE")
                    {
                        // A node from another site collection widens SITE to its WAP, or to the
                        // farm when the WAPs differ. For example, two webs in one site collection
                        // stay at SITE, while sites in two different WAPs give the farm node.
                        if (commonParent.SITEGUID != nd.SITEGUID)
                        {
                            if (commonParent.WAPGUID != nd.WAPGUID) 
                                return SPAccess.getFarmNode();
                            commonParent = new PTTreeNode(1, commonParent.WAPGUID, "WAP", commonParent.WAPNAME, "", 2);
                            commonParent.WAPGUID = commonParent.guid;   
                        }
                    }
                    else
                    { // level is web
                        // This branch covers the types left in the set, LIST and LIB. A node from
                        // a different site collection widens the scope the same way as the SITE
                        // branch above.
                        if (commonParent.SITEGUID != nd.SITEGUID)
                        {
                            if (commonParent.WAPGUID != nd.WAPGUID) 
                                return SPAccess.getFarmNode();
                            commonParent = new PTTreeNode(1, commonParent.WAPGUID, "WAP", commonParent.WAPNAME, "", 2);
                            commonParent.WAPGUID = commonParent.guid;                            
                        }
                        else
                        {
                            // A node from the same site collection widens the scope to that
                            // collection's SITE node. The WAP guid is saved before the node is
                            // replaced.
                            Guid wapguid = commonParent.WAPGUID;
                            commonParent = new PTTreeNode(1, commonParent.SITEGUID, "SITE", commonParent.SITENAME, "", 2);
                            commonParent.WAPGUID = wapguid;
                            commonParent.SITEGUID = commonParent.guid;
                        }
                    }
                }
            }
            // Returns the narrowest node found. It is the first node itself when every later node
            // stayed within its scope.
            return commonParent;
        }
    }
}
