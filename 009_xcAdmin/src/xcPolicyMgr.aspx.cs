/*
 * Code-behind for a page that lists policies in a Telerik grid and lets an administrator filter,
 * select, delete and re-register them, or schedule a job that re-registers all of them. ReloadGrid
 * queries policies for the common scope of the master page's tree selection and the filter inputs,
 * drops duplicate PolicyId rows, and stores the resulting DataView in Properties["DataSource"].
 * Paging, select-all, reset and selection handlers rebind from that stored view instead of
 * querying again. Row selection lives in the view's boolean "Selected" column: handlers set it,
 * each item's PreRender copies it onto grid items, and GetSelectedPoliciesIds writes the current
 * page's ticks back before building SelectedIDs. Page_Load wires the server-side handlers on every
 * request, while tree mode, column headers, the rule list and the scheduler job code are set only
 * on the first request.
 */
using Belvovan;
using xcAdmin.Logic;
using Belvovan.Lib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace xcAdmin
{
    public partial class xcPolicyMgr : xcPage
    {
        #region vars

        /// <summary>
        /// Holds up to three messages for one request; nMsg indexes the next free slot and is reset
        /// to 0 in every Page_Load.
        /// </summary>
        string[] sMessage = new string[3];
        /// <summary>
        /// Start of the date range passed to the policy query: ten years before today, with the end
        /// date left at DateTime.MaxValue.
        /// </summary>
        protected DateTime lowDate = DateTime.Today.AddYears(-10);
        /// <summary>
        /// String PolicyIds chosen for delete or re-register; GetSelectedPoliciesIds clears and
        /// rebuilds it on each call.
        /// </summary>
        protected List<string> SelectedIDs = new List<string>();
        protected string IDofSelectedItem = "";
        protected int nMsg;
        protected DataView PolicyDataView;
        protected string sUser;
        protected int nUserId;

        /// <summary>
        /// Carries the tree selection, scheduler flag and task id into the policy query in
        /// ReloadGrid.
        /// </summary>
        public xcAdmin.Reports.xcReportSrvc rptSrvc = new xcAdmin.Reports.xcReportSrvc();

        #endregion


        #region properties
        /// <summary>
        /// Kept in ViewState so it survives postbacks; the first read stores and returns false.
        /// </summary>
        public bool ControlsDeserialized
        {
            get
            {
                if (ViewState["ControlsDeserialized"] == null)
                {
                    ViewState["ControlsDeserialized"] = false;
                }
                return (bool)ViewState["ControlsDeserialized"];
            }
            set
            {
                ViewState["ControlsDeserialized"] = value;
            }
        }

        /// <summary>
        /// Casts the master page, so the page only works under an xcAdminActions master; any other
        /// master throws InvalidCastException here.
        /// </summary>
        protected xcAdmin.xcAdminActions myMaster
        {
            get { return (xcAdmin.xcAdminActions)Master; }
        }
        #endregion

        #region methods

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);

            string FName = null;
            Title = Belvovan.CommonCore.xcAdminResources.ManagePolicies;

            // Setup inside this block runs on the first request only; controls keep these values
            // through their view state afterwards.
            if (!IsPostBack)
            {
                // Without an Action query-string value the tree works in "USERMGMNT" mode; with
                // any value it uses "LIST" mode.
                if (Request.QueryString["Action"] == null)
                {
                    myMaster.TreeBuilderMaster.trvTB.Mode = "USERMGMNT";
                    myMaster.TreeBuilderMaster.QuickSearch.SetMode("USERMGMNT");
                }
                else
                {
                    myMaster.TreeBuilderMaster.trvTB.Mode = "LIST";
                    myMaster.TreeBuilderMaster.QuickSearch.SetMode("LIST");
                }

                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "TaskTypeControlPointPolicies";

                grdPolicyList.MasterTableView.AllowMultiColumnSorting = false;

                myMaster.HelpLink = Resources.Help.CPPolicyMgr;

                FName = Belvovan.CommonCore.xcAdminResources.ManagePolicies;
                myMaster.SetTitle(FName);
                Title = FName;

                object value = GetLocalResourceObject("SelectedResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("Selected").HeaderText = GetLocalResourceObject("SelectedResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("linkstring").HeaderText = GetLocalResourceObject("EditResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("PolicyName").HeaderText = GetLocalResourceObject("PolicyNameResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("Active").HeaderText = GetLocalResourceObject("ActiveResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("PolicyNote").HeaderText = GetLocalResourceObject("PolicyDescriptionResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("RuleName").HeaderText = GetLocalResourceObject("PolicyRuleResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("LoginName").HeaderText = GetLocalResourceObject("LoginNameResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("Inserted").HeaderText = GetLocalResourceObject("CreatedDateResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("UpdateBy").HeaderText = GetLocalResourceObject("UpdatedByResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("UpdateDtTime").HeaderText = GetLocalResourceObject("UpdateDateResource1.Text").ToString();
                grdPolicyList.Columns.FindByUniqueName("GovPolicy").HeaderText = GetLocalResourceObject("GovPolicyResource1.Text").ToString();

                // Fills the rule filter, with the ALL text given as the catch-all entry; Reset
                // later selects index 0.
                Belvovan.AdminBridge.Logic.Operations.CPPolicy.LoadPolicyRulesToDropDown(ddlRules, Belvovan.CommonCore.xcAdminResources.ALL);

                // Only farm administrators see the owner filter; ReloadGrid reads the owner picker
                // only for them as well.
                if (Belvovan.AdminBridge.Logic.Bridge.DetailsA.isUserFarmAdministrator())
                {
                    PlaceHolder1.Visible = true;
                }
            }

            // Handlers added in code are not kept between requests, so they are attached on every
            // load, postbacks included, or the postback events would not reach them.
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            grdPolicyList.PageSizeChanged += new Telerik.Web.UI.GridPageSizeChangedEventHandler(grdPolicyList_PageSizeChanged);
            grdPolicyList.PageIndexChanged += new Telerik.Web.UI.GridPageChangedEventHandler(grdPolicyList_PageIndexChanged);

            // The client confirm runs first; returning false cancels the postback, so the server
            // Click only fires after the user agrees.
            btnDeleteSelected.OnClientClick = "return confirm('" + Belvovan.CommonCore.xcAdminResources.AreYouSureYouWantToDelete + "');";
            btnDeleteSelected.Click += new EventHandler(deleteSelected_Click);
            btnRefresh.Click += new EventHandler(refresh_Click);
            btnSelectAll.Click += new EventHandler(btnSelectAll_Click);
            // Ticking or unticking "active only" posts back at once and reruns the same filtered
            // reload as the refresh button.
            cbActiveOnly.CheckedChanged += new EventHandler(refresh_Click);
            cbActiveOnly.AutoPostBack = true;

            myMaster.btnRun.Visible = false;
            myMaster.btnReset.Visible = true;
            myMaster.btnCancel.Visible = false;
            myMaster.btnXml.Visible = false;

            nMsg = 0;
            myMaster.btnReset.Click += new EventHandler(btnReset_Click);

            //NEW main selections event handler
            myMaster.Selection.SelectionChanged += new xcAdmin.Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
        }

        /// <summary>
        /// Any change to the master page's tree selection requeries the grid, since the common
        /// scope and selection passed to the query come from it.
        /// </summary>
        private void Selection_SelectionChanged(object sender, EventArgs e)
        {
            ReloadGrid();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // A new task id is taken so later runs start under a fresh task.
            myMaster.GetNewTaskID();
            // Reset clears every stored "Selected" flag and the filter inputs, then rebinds from
            // the stored view without querying again. With no view stored yet (no common scope)
            // there are no flags to clear.
            DataView view = (DataView)Properties["DataSource"];
            if (view != null)
            {
                foreach (DataRow myRow in view.Table.Rows)
                {
                    myRow["Selected"] = false;
                }
            }

            grdPolicyList.DataSource = view;
            grdPolicyList.DataBind();

            txtPolicyName.Text = "";
            cbActiveOnly.Checked = false;
            ddlRules.SelectedIndex = 0;

            // The owner filter is cleared by handing the people editor an empty user list; the
            // lookup by id may return null, in which case it is skipped.
            Belvovan.SPObjects.IxcPeopleEditor CurrentPEditor = (Belvovan.SPObjects.IxcPeopleEditor)OwnerPicker.FindControl("pplEditor");
            if (CurrentPEditor != null)
            {
                CurrentPEditor.UpdateUsers(new ArrayList());
            }
            // Hides the report panel so old results are not shown with the reset filters.
            myMaster.ToggleReport("", false);
            updMain.Update();
        }

        /// <summary>
        /// Sets the flag on every stored row, rows on other grid pages included; each item's
        /// PreRender then marks the matching grid items selected. With no stored view, nothing is
        /// flagged and the grid is bound to null.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            DataView view = (DataView)Properties["DataSource"];
            if (view != null)
            {
                foreach (DataRow myRow in view.Table.Rows)
                {
                    myRow["Selected"] = true;
                }
            }

            grdPolicyList.DataSource = view;
            grdPolicyList.DataBind();
            updMain.Update();
        }

        protected void btnInfoRegister_Click(object sender, System.EventArgs e)
        {
            // Versions newer than SPV12 get one re-register note; SPV12 or older get the other.
            if (Belvovan.SPAccessAdmin.SPACompatible.VersionNumber() > Belvovan.SPAccessCore.SPVersion.SPV12)
                MenuCommon.PopupAlert(Belvovan.CommonCore.xcAdminResources.Policy_ReRegisterNote, btnInfoRegister);
            else
                MenuCommon.PopupAlert(Belvovan.CommonCore.xcAdminResources.Policy_ReRegisterNote2007, btnInfoRegister);
        }
        
        /// <summary>
        /// Runs after the scheduler control loads; on the first request it labels the schedule
        /// panel with the re-register-all text.
        /// </summary>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                myMaster.setPanelText("itemSchedule", Belvovan.CommonCore.xcAdminResources.Policy_ReRegisterAll);
            }
        }

        /// <summary>
        /// Supplies the scheduled job's parameters: a one-item list ["ALL"] serialized to XML, plus
        /// the current tree selection, then marks the request good.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            List<string> vals = new List<string>();
            vals.Add("ALL");
            string sParms = galsaRio.Logic.CoreCommon.SerializeObjectToXML(vals, typeof(List<string>));
            // When the serialized text does not begin with '<', one leading character is removed
            // so the stored value starts at the XML markup. The serializer must return non-empty
            // text, as index 0 is read.
            if (sParms[0] != '<')
            {
                sParms = sParms.Remove(0, 1);
            }
            myMaster.jobSchedule.parmXML = sParms;

            // Save Selection to the scheduler
            myMaster.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(myMaster.getSelection());

            e.isGood = true;
        }

        /// <summary>
        /// Fills the grid only on the first request; on postbacks the grid is rebound by whichever
        /// handler ran.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                ReloadGrid();
            }
        }

        /// <summary>
        /// Header, footer and pager items are skipped; each data item gets its own PreRender
        /// handler, which restores its selection just before it renders.
        /// </summary>
        protected void grdPolicyList_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                e.Item.PreRender += new EventHandler(grdPolicyList_ItemPreRender);
            }

        }

        /// <summary>
        /// For every stored row flagged true, every grid item whose PolicyId cell text equals that
        /// row's PolicyId is selected. It never unselects an item, and the whole scan repeats once
        /// per data item.
        /// </summary>
        private void grdPolicyList_ItemPreRender(object sender, EventArgs e)
        {
            if (Properties["DataSource"] != null)
            {
                foreach (DataRow myRow in ((DataView)Properties["DataSource"]).Table.Rows)
                {
                    // The flag is compared as lowercased text, so a DBNull flag (ToString gives
                    // "") counts as not selected.
                    if (myRow["Selected"].ToString().ToLower() == "true")
                    {
                        foreach (GridDataItem item in grdPolicyList.Items)
                        {
                            if (item["PolicyId"].Text == myRow["PolicyId"].ToString())
                            {
                                item.Selected = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also called from paging with a null argument. It only sets flags to true for the grid's
        /// selected items and never clears them, so unticking on the client is not reflected in the
        /// stored view here; GetSelectedPoliciesIds applies the current page's ticks.
        /// </summary>
        protected void cbSelect_CheckedChanged(object sender, EventArgs e)
        {
            // The sender must be the xcGrid; paging passes the grid as the source. Each selected
            // data item whose key matches a stored row gets its flag set to true.
            foreach (var item in ((Belvovan.Lib.xcGrid)sender).SelectedItems)
            {
                GridDataItem dataItem = item as GridDataItem;
                if (dataItem != null)
                {
                    DataRow dataRow = GetDataRowFromGrid(dataItem);
                    if (dataRow != null)
                    {
                        dataRow["Selected"] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a grid item to its stored row through the item's PolicyId data key. A stored view
        /// must exist, and its table needs a PolicyId primary key for Rows.Find; null is returned
        /// when no row has that key.
        /// </summary>
        private DataRow GetDataRowFromGrid(GridDataItem item)
        {
            DataView view = (DataView)Properties["DataSource"];
            // The data key is converted to long before the lookup.
            long key = galsaRio.Logic.CoreCommon.xc2long(item.OwnerTableView.DataKeyValues[item.ItemIndex]["PolicyId"]);
            return view.Table.Rows.Find(key);
        }

        /// <summary>
        /// Sorting requeries through ReloadGrid rather than sorting the stored view.
        /// </summary>
        protected void RadGrid1_SortCommand(object source, GridSortCommandEventArgs e)
        {
            ReloadGrid();
        }

        /// <summary>
        /// Deletes the row's policy through DeleteBackup, keyed by its PolicyId as a string.
        /// </summary>
        protected void RadGrid1_DeleteCommand(object sender, GridCommandEventArgs e)
        {
            string delResult = "";

            delResult = galsaRio.Logic.PermissionsCommon.DeleteBackup((e.Item as GridDataItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["PolicyId"].ToString());
            // An empty result means success: the grid is requeried and a deleted message shown.
            // Any other text is the error and is shown through the message array.
            if (string.IsNullOrEmpty(delResult))
            {
                ReloadGrid();
                MenuCommon.ShowMessage(btnRefresh, "", Belvovan.CommonCore.xcAdminResources.DeletedMessage, updMain);
            }
            else
            {
                // Adds the error to the next free message slot and advances the index.
                sMessage[nMsg] = delResult;
                nMsg++;
                MenuCommon.DisplayMessages(sMessage, btnRefresh, updMain, btnRefresh);
            }
        }

        /// <summary>
        /// Paging rebinds from the stored view when one exists, so filter inputs changed since the
        /// last reload do not apply; without a stored view it queries again.
        /// </summary>
        private void grdPolicyList_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            if (Properties["DataSource"] != null)
            {
                DataView policyView = (DataView)Properties["DataSource"];
                grdPolicyList.DataSource = policyView;
                grdPolicyList.DataBind();
            }
            else
            {
                ReloadGrid();
            }

            // After rebinding, the grid's currently selected items get their stored flags set to
            // true.
            cbSelect_CheckedChanged(source, null);
        }

        /// <summary>
        /// Only hands the stored view to the grid as its source; no explicit DataBind is made here.
        /// </summary>
        private void grdPolicyList_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            DataView policyView = (DataView)Properties["DataSource"];
            grdPolicyList.DataSource = policyView;
        }

        /// <summary>
        /// Binds the stored view when one exists and then requeries through ReloadGrid; with no
        /// stored view it does nothing.
        /// </summary>
        private void grdPolicyList_SortCommand(object source, GridSortCommandEventArgs e)
        {
            // For a column "PolicyName" sorted descending this gives "PolicyName DESC"; any other
            // order gives " ASC".
            string expression = e.SortExpression + ((e.NewSortOrder == GridSortOrder.Descending) ? " DESC" : " ASC");
            DataView dv = (DataView)Properties["DataSource"];
            if (dv != null)
            {
                grdPolicyList.DataSource = dv;
                grdPolicyList.DataBind();
                ReloadGrid();
            }
        }

        /// <summary>
        /// Data items get an edit icon link; the header replaces its Selected control with a text
        /// label.
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem dataItem = e.Item as GridDataItem;

                string link = dataItem["linkstring"].Text.ToString();

                GridDataItem editedItem = e.Item as GridDataItem;
                HyperLink editLink = new HyperLink();

                // The id is the item index, so it is unique among the items of one page.
                editLink.ID = e.Item.ItemIndex.ToString();
                editLink.EnableViewState = true;
                editLink.Target = "_blank";

                editedItem["linkstring"].Controls.Add(editLink);
                editLink.ImageUrl = Belvovan.SPAccessAdmin.SPAccessA.GetCurrentWeb().Url + "/_layouts/images/edit.gif";

                // Copies the target URL from the HyperLink that is the first control of the fourth
                // cell, then clears that link's text so only the new icon shows. A change to the
                // column order would break this cast.
                editLink.NavigateUrl = ((HyperLink)dataItem.Cells[3].Controls[0]).NavigateUrl;

                ((HyperLink)dataItem.Cells[3].Controls[0]).Text = "";

                return;
            }

            // Data items have already returned, so only the header reaches this point.
            if (e.Item is GridHeaderItem)
            {
                GridHeaderItem header = (GridHeaderItem)e.Item;

                // Hides the header's first control in the Selected column and adds a localized
                // label in its place.
                header["Selected"].Controls[0].Visible = false; ;
                //replace the checkbox with a label
                Label l = new Label();
                l.Text = GetLocalResourceObject("SelectedResource1.Text").ToString();
                l.ID = "lbl1";
                header["Selected"].Controls.Add(l);
            }
        }

        protected void RadGrid1_ItemCommand(object source, GridCommandEventArgs e)
        {
        }

        /// <summary>
        /// Also runs when the active-only box changes. The grid is requeried only if the prompts
        /// validate.
        /// </summary>
        protected void refresh_Click(object sender, EventArgs e)
        {

            if (ValidatePrompts())
            {
                ReloadGrid();
            }
            else
            {
                // When no earlier step of this request put a message in the first slot, a generic
                // parameter error is shown instead.
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = Belvovan.CommonCore.xcAdminResources.ParmCatchAllError;
                }
                MenuCommon.DisplayMessages(sMessage, btnRefresh, updMain, btnRefresh);
            }
        }

        /// <summary>
        /// Requeries policies and rebinds the grid. The stored view it sets is what paging,
        /// select-all, reset and the selection methods work from.
        /// </summary>
        protected void ReloadGrid()
        {
            DateTime startDate = lowDate;
            DateTime EndDate = DateTime.MaxValue;
            List<galsaRio.Logic.PTTreeNode> selection = myMaster.getSelection();

            // The query needs a scope common to all selected tree nodes; its type is passed along.
            galsaRio.Logic.PTTreeNode commonScope = Belvovan.Core.Logic.Selection.SelectionCommon.getCommonScope(selection);

            rptSrvc.selection = selection;

            string requestedUser = "";

            // A farm administrator filters by the first owner chosen in the picker, or by no owner
            // when none is chosen; other users always see their own login.
            if (Belvovan.AdminBridge.Logic.Bridge.DetailsA.isUserFarmAdministrator())
            {
                List<galsaRio.Logic.CPUserEntity> listOfOwners = OwnerPicker.pplEditor.GetCPEntities(true, true);
                if (listOfOwners.Count > 0)
                    requestedUser = listOfOwners[0].Login;
            }
            else
                requestedUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();

            // With no common scope it returns before querying, leaving the grid and stored view as
            // they were.
            if (commonScope == null)
                return;

            // Filters: trimmed name text, the active-only flag as "True" or "False", the chosen
            // rule value, the date range, and the selection, scheduler flag and task id from the
            // report service.
            DataSet dsMain = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetControlPointPolicies(null, commonScope.type, SessionId,
                requestedUser, txtPolicyName.Text.Trim(), cbActiveOnly.Checked.ToString(), ddlRules.SelectedValue, startDate, EndDate, 
                rptSrvc.selection, rptSrvc.isFromScheduler, rptSrvc.TaskID);

            DataTable ds;
            ds = new DataTable();

            
            ds = dsMain.Tables[0];

            DataTable dt = new DataTable();
            List<int> policyIdUniq = new List<int>();
            // Walks rows from last to first and keeps the first PolicyId it meets, so of
            // duplicates the highest-index row stays. For PolicyIds 5, 7, 5 at indexes 0 to 2:
            // index 2 keeps 5, index 1 keeps 7, index 0 is deleted. PolicyId must hold int values
            // for the casts.
            for (int i = ds.Rows.Count - 1; i >= 0; i--)
            {

                if (policyIdUniq.Contains((int)ds.Rows[i]["PolicyId"]))
                {
                    ds.Rows[i].Delete();
                }
                else
                {
                    policyIdUniq.Add((int)ds.Rows[i]["PolicyId"]);
                }

            } 

            string sUrl = Request.Url.ToString();
            int nLoc = sUrl.ToLower().LastIndexOf("/");
            if (nLoc > 0)
            {
                sUrl = sUrl.Substring(0, (nLoc + 1));
            }

            // Handlers later call Rows.Find and read the Selected column on the stored view's
            // table, so that table needs a PolicyId primary key and a Selected column.
            ds.PrimaryKey = new DataColumn[] { ds.Columns["PolicyId"] };
            ds.Columns.Add(new System.Data.DataColumn("Selected", typeof(bool)));
            
            
            DataTable oTable = new DataTable();            
            // The service URL is preferred for the links; the page's base URL is used only when it
            // comes back empty.
            string trgURL = xcAdmin.Services.ServicesCommon.GetServiceURL(string.Empty, string.Empty);
            if (string.IsNullOrEmpty(trgURL))
            {
                trgURL = sUrl;
            }
            // The call takes both tables by reference; afterwards the rows of ds are cleared and
            // oTable's default view is the one stored and bound.
            galsaRio.Logic.CoreCommon.AddLinkStringColumn(trgURL, this.SessionId, ref ds, ref oTable);
            ds.Clear();
            PolicyDataView = oTable.DefaultView;
            grdPolicyList.DataSource = PolicyDataView;
            // Storing the view here replaces any earlier one, so all previous Selected flags are
            // lost on every reload.
            Properties["DataSource"] = PolicyDataView;
            grdPolicyList.DataBind();
            updMain.Update();
        }


        /// <summary>
        /// Clicking this button will re-register the pre-selected policies
        /// </summary>
        protected void btnRgSelected_OnClick(object sender, System.EventArgs e)
        {
            try
            {
                myMaster.GetNewTaskID();

                // Reads the selection from the stored view's "Selected" flags, after the current
                // page's ticks are applied to them. Selected rows on other pages are therefore
                // included.
                GetSelectedPoliciesIds();

                // Re-registers the chosen ids under the task id taken just before; the grid is
                // then requeried.
                Belvovan.Core.Logic.Operations.PolicyActions.ReRegisterPolicies(SelectedIDs, myMaster.TaskID);
                ReloadGrid();

            }
            catch (Exception ex)
            {
                // Failures are written to the policy trace switch with event id 1152 and shown in
                // the master page status.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch, 1152);
                myMaster.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }
        }


        /// <summary>
        /// re-register all the policies in the grid
        /// </summary>
        protected void btnRgAll_OnClick(object sender, System.EventArgs e)
        {

            try
            {
                myMaster.GetNewTaskID();

                List<string> allIds = new List<string>();
                // Takes the keys of the grid's current items, that is the rows on the page shown
                // when paging is on, not every stored row.
                foreach (GridDataItem item in grdPolicyList.Items)
                {
                    allIds.Add(item.OwnerTableView.DataKeyValues[item.ItemIndex]["PolicyId"].ToString());
                }

                // Uses the new task id; after the requery the run results are shown.
                Belvovan.Core.Logic.Operations.PolicyActions.ReRegisterPolicies(allIds, myMaster.TaskID);
                ReloadGrid();
                myMaster.showRunResults();
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch, 1153);
                myMaster.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }

        }


        protected void deleteSelected_Click(object sender, System.EventArgs e)
        {
            GetSelectedPoliciesIds();

            // The empty check and the delete both use SelectedIDs, built from the stored flags, so
            // rows flagged on other pages count as selected.
            int iSelectcount = SelectedIDs.Count;
            try
            {
                // With nothing selected, a message is queued and a no-valid-selection alert added,
                // and nothing is deleted.
                if (iSelectcount == 0)
                {
                    sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.NoJobsSelected;
                    nMsg++;
                    AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.NOVALIDSELECTION);

                }
                else
                {
                    // The id list is passed by reference to the delete call; the grid is requeried
                    // afterwards.
                    Belvovan.Core.Logic.Operations.PolicyActions.DeletePoliciesInList(ref SelectedIDs, myMaster.TaskID);
                    ReloadGrid();
                }

            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch, 1154);
                myMaster.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }
            // Run results are shown whether the delete ran, found nothing selected or failed.
            myMaster.showRunResults();
        }


        /// <summary>
        /// Rebuilds SelectedIDs as strings from the stored view, after the ticks of the rows on the
        /// current grid page have replaced their stored flags, so a row unticked there is not
        /// taken. A previous call's ids never carry over.
        /// </summary>
        private void GetSelectedPoliciesIds()
        {
            // Cleared first, so with no stored view the list stays empty.
            SelectedIDs.Clear();
            DataView dv = (DataView)Properties["DataSource"];
            if (dv == null)
                return;
            foreach (GridDataItem item in grdPolicyList.Items)
            {
                DataRow dataRow = GetDataRowFromGrid(item);
                if (dataRow != null)
                {
                    // The tick state of each item on the current page overwrites its stored flag,
                    // in both directions.
                    dataRow["Selected"] = item.Selected;
                }
            }
            // Example: stored flags 1 true, 2 false, 3 true, with 3 shown on the page but
            // unticked; 3 becomes false and the list is ["1"].
            SelectedIDs.AddRange(dv.Table.Rows.Cast<DataRow>().Where(row => row["Selected"].ToString().ToLower() == "true").Select(row => row["PolicyId"].ToString()).ToList());
        }


        /// <summary>
        /// Returns false only when the owner picker resolved no entity but found several matches
        /// for the text typed, and adds an alert for that case.
        /// </summary>
        protected bool ValidatePrompts()
        {
            bool retVal = true;

            if (OwnerPicker.pplEditor.GetCPEntities(true, true).Count == 0 &&
                OwnerPicker.pplEditor.HasMultipleMatches())
            {
                AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.PeopleEditorMultipleMatchesFound);
                retVal = false;
            }

            return retVal;
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {

        }

        /// <summary>
        /// Removes the rules entry with value "24", matched ignoring case, when it is present in
        /// the list.
        /// </summary>
        protected void ddlRules_EditControl()
        {
            if (ddlRules.FindItemByValue("24", true) != null)
            {
                RadComboBoxItem ds = new RadComboBoxItem();
                ddlRules.FindItemByValue("24", true).Remove();
            }
        }
        #endregion
    }
}
