/*
 * Web page for cleaning up a user's group memberships on selected site collections. It runs in two
 * phases: Get Permissions starts a controller job that gathers the user's permission rows, and Run
 * takes the rows ticked in the grid and starts the cleanup. The page works as the view for
 * xcCleanupUserPermsCtrlr, which is created in Page_Init. While either job runs, the timer polls
 * the controller until a Finalize method stops it. The permission table stored in
 * Properties["DataSource"] is read back by later handlers, so row toggles, Run and scheduling all
 * work on the same table. Scheduling serializes the same parameters and selection instead of
 * running them.
 */
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using cpPresenter.IView;
using cpPresenter.Presenter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galsaRio.Logic;
using Belvovan.Core.Logic.Selection;
using System.Linq;
using Telerik.Web.UI;
using System.Drawing;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
namespace xcAdmin
{
    public class xcCleanupUserPerms : Belvovan.Lib.xcPage, ICleanupUserPermsView, xcIView
    {
        protected UpdatePanel updGrid;
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel UpdPanel;
        protected xcLabel lblUsers;
        protected UpdatePanel updPPE;
        protected PeopleEditorControl ctrlUserPicker;
        protected UpdatePanel updView;
        protected xcButton btnView;
        protected UpdatePanel updGetPerms;
        protected CheckBox chkIncludeSPGroups;
        protected CheckBox chkIncludeADGroups;
        protected xcButton btnGetPerms;
        protected xcButton btnGetPermsCancel;
        protected xcLabel XcLabel1;
        protected xcGrid grdPerms;
        protected xcLabel lblInfo;
        protected System.Web.UI.Timer TimerGetPerms;

        protected int nMsg;

        #region Precautionary Code
        /// <summary>
        /// Run, Cancel and Reset live on the master page, and these properties forward to it so the
        /// page can use them as its own controls.
        /// </summary>
        protected xcButton btnCancel
        {
            get { return Master.btnCancel; }
        }

        protected xcButton btnRun
        {
            get { return Master.btnRun; }
        }

        protected xcButton btnReset
        {
            get { return Master.btnReset; }
        }
        #endregion Precautionary Code

        /// <summary>
        /// Typed access to the master page
        /// </summary>
        public new xcAdminActions Master
        {
            // The page must be hosted by an xcAdminActions master. Any other master makes every
            // Master access throw an invalid cast.
            get { return (xcAdminActions)base.Master; }
        }

        /// <summary>
        /// Object for PeopleEditor wrapper class
        /// </summary>
        IxcPeopleEditor objEditor;
        /// <summary>
        /// Presenter object
        /// </summary>
        xcCleanupUserPermsCtrlr ctrlr;

        protected void Page_Init(object sender, EventArgs e)
        {
            // The controller is built in Init so it exists before Page_Load calls InitializeView
            // and before any control event handler uses it.
            ctrlr = new xcCleanupUserPermsCtrlr(this, Master.ctrlr);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            nMsg = 0;
            Page.Title = xcAdminResources.xcCleanupUserPerms;
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);

            // The picker may be empty and its validator is off, so postbacks from other buttons
            // are not blocked. GetUsers triggers validation itself when it needs users.
            objEditor = ctrlUserPicker.pplEditor;
            objEditor.SetAllowEmpty(true);
            objEditor.SetValidatorEnabled(false);

            ctrlr.InitializeView(Page.IsPostBack);

            //Attach Handlers
            btnReset.CausesValidation = false;

            // Handlers are attached on every request, because delegate subscriptions are not kept
            // between requests. Attaching them in Load still comes before ASP.NET raises the
            // postback click and tick events.
            btnReset.Click += new System.EventHandler(btnReset_Click);
            btnRun.Click += new System.EventHandler(btnRun_Click);
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            btnView.Click += new System.EventHandler(btnView_Click);
            btnGetPerms.Click += new System.EventHandler(btnGetPerms_Click);
            btnGetPermsCancel.Click += new System.EventHandler(btnGetPermsCancel_Click);
            TimerGetPerms.Tick += new EventHandler<EventArgs>(TimerGetPerms_Tick);
            //Wiring up Webselector events
            Master.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
            Master.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            grdPerms.ItemDataBound += new GridItemEventHandler(grdPerms_ItemDataBound);
            if (!IsPostBack)
            {
                //register client javascript
                string confirmText = Belvovan.CommonCore.xcAdminResources.ConfirmProceedWithGetPermissionsAction;
                // On first load, the confirmation text is stored on the body element through
                // jQuery data so client script can read it.
                this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "ConfirmText", string.Format("$('body').data('ConfirmText', '{0}');", confirmText), true);
            }
        }
        #region IView Members
        /// <summary>
        /// This function initializes all the controls to default setting
        /// </summary>
        public void InitializeControls()
        {
            // These are first-load defaults only. Later postbacks keep whatever state the handlers
            // have set.
            if (!Page.IsPostBack)
            {
                //Restrict the selection to site collections
                Master.Selection.TreeBuilder.QuickSearch.SetMode("SITE");
                // The quick search and the tree are both limited to SITE nodes with minimum rank 3
                // and no mixed types, so only site collections can be picked.
                Master.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
                Master.Selection.TreeBuilder.QuickSearch.trv.minimumRank = 3;
                Master.Selection.TreeBuilder.trvTB.Mode = "SITE";
                Master.Selection.TreeBuilder.trvTB.minimumRank = 3;
                Master.Selection.TreeBuilder.trvTB.allowMixedTypes = false;

                Master.runGeneric = false;
                Master.isSchedulingAvailable = false;
                // The same task key is used by ValidateScopeSelection to filter the selection, so
                // the two must match.
                ctrlr.TaskName = "AddUser2GroupClean";

                //set custom settings
                grdPerms.AllowSorting = false;
                btnRun.Visible = true;
                // Run stays disabled until ToggleRowSelection finds at least one ticked row.
                btnRun.Enabled = false;
                btnReset.Visible = true;
                btnCancel.Visible = false;
                btnGetPermsCancel.Visible = false;
                TimerGetPerms.Enabled = false;
                lblInfo.Visible = false;

                Master.HelpLink = Resources.Help.xcCleanupUserPerms;
                grdPerms.MasterTableView.AllowMultiColumnSorting = false;

                // Cancel is offered only when the master reports that the task can run
                // asynchronously.
                Master.canCancel = Master.canRunAsync;

                Master.SetTitle(Page.Title);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Selection loaded event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Selection_AfterLoad(object sender, EventArgs e)
        {
            // A null or empty list is replaced with a fresh list, so UpdateSelection can always
            // call AddRange on it.
            if (ctrlr.SiteCollectionSelection == null || ctrlr.SiteCollectionSelection.Count == 0)
                ctrlr.SiteCollectionSelection = new List<PTTreeNode>();
            // On first load the selection is checked here. On postbacks,
            // Selection_SelectionChanged does it instead.
            if (!Page.IsPostBack)
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// Webselector event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {

            if (Page.IsPostBack)
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// updates the SiteSelection
        /// </summary>
        void UpdateSelection()
        {

            // The master's selection is merged into the controller's list and deduplicated by the
            // key from theMatcher.
            ctrlr.SiteCollectionSelection.AddRange(Master.SelectionList);
            ctrlr.SiteCollectionSelection = ctrlr.SiteCollectionSelection.Distinct(theMatcher).ToList();
            //remove other items
            PTTreeNode[] nodes = ctrlr.SiteCollectionSelection.Where(node => node.type != "SITE").ToArray(); //remove non sites
            if (nodes != null && nodes.Count() > 0)
            {
                foreach (var node in nodes)
                    ctrlr.SiteCollectionSelection.Remove(node);
                List<PTTreeNode> sites = new List<PTTreeNode>(ctrlr.SiteCollectionSelection);
                //Refresh the treeview
                Master.Selection.Refresh(sites);
                BadSelectionResolvedMessage();
            }
            // The list is rebuilt from Master.SelectionList on every path, so the merged and
            // filtered list above only drives the tree refresh and the message.
            ctrlr.SiteCollectionSelection = new List<PTTreeNode>();
            ctrlr.SiteCollectionSelection.AddRange(Master.SelectionList);
        }

        private void BadSelectionResolvedMessage()
        {
            // The script calls the client-side SetStatusEx with the resource text.
            string script = "SetStatusEx('" + xcAdminResources.Irrelevant + "');";
            // On postbacks the script goes out as a client script block. On first load it is
            // registered as a startup script, which runs after the page markup.
            if (Page.IsPostBack)
                ScriptManager.RegisterClientScriptBlock(this.Page, typeof(Control), "SetStatus", script, true);
            else
                ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "SetStatus", script, true);
        }

        /// <summary>
        /// Root element type evaluator
        /// </summary>
        Func<PTTreeNode, object> theMatcher = node =>
        {
            // Each node is keyed by the GUID that matches its own type, and any other type falls
            // back to node.guid. For example, two SITE nodes with the same SITEGUID count as one.
            return node.type == "FARM" ? node.FARMGUID :
             node.type == "WAP" ? node.WAPGUID :
             node.type == "SITE" ? node.SITEGUID :
             node.type == "WEB" ? node.WEBGUID :
             (object)node.guid;
        };


        #endregion Events

        #region Telerik codebehind

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
        }

        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            // The row checkbox's naming container is the grid row. The Site, User and Group cell
            // texts identify which table row to mark.
            CheckBox chkName = (sender as CheckBox);
            GridDataItem item = ((GridDataItem)chkName.NamingContainer);

            string siteURL = ((GridEditableItem)item)["Site"].Text;
            string userName = ((GridEditableItem)item)["User"].Text;
            string groupName = ((GridEditableItem)item)["Group"].Text;

            // The controller returns the stored table with the row's selection flag set to the
            // checkbox state. The table is stored back, and the grid is rebound from it.
            DataTable dt = ctrlr.UpdateTableUserPerms((DataTable)Properties["DataSource"], siteURL, userName, groupName, chkName.Checked);
            bool bRowsSelected = ctrlr.AreRowsSelected(dt);

            Properties["DataSource"] = dt;
            grdPerms.DataSource = dt;
            grdPerms.DataBind();
            // Run is enabled only while at least one row remains selected.
            btnRun.Enabled = bRowsSelected;

            if (Page.IsPostBack)
            {
                updGrid.Update();
                Master.updButtons.Update();
            }
        }

        #endregion Telerik codebehind

        /// <summary>
        /// This function handles the event for remaining Include AD and Include SP groups
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void chkIncludeSPGroups_Changed(object sender, EventArgs e)
        {
            // At least one group type must stay included. Unchecking SP while AD is already
            // unchecked turns AD back on, and the AD handler below does the reverse.
            if (!chkIncludeSPGroups.Checked && !chkIncludeADGroups.Checked)
                chkIncludeADGroups.Checked = true;
        }

        /// <summary>
        /// This function handles the event for remaining Include AD and Include SP groups
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void chkIncludeADGroups_Changed(object sender, EventArgs e)
        {
            if (!chkIncludeSPGroups.Checked && !chkIncludeADGroups.Checked)
                chkIncludeSPGroups.Checked = true;
        }

        private void DisplayUserMessage(Color color, string message)
        {
            // The message is shown beside the Run button and also written to the trace at Error
            // level.
            xcAdmin.Logic.MenuCommon.ShowError(btnRun, message, this.Master.updButtons);
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, CoreCommon.NavigationSwitch, 1090);
        }

        #region Eventhandler

        /// <summary>
        /// This function is an event handler for btnView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnView_Click(object sender, EventArgs e)
        {
            List<PTTreeNode> selected = new List<PTTreeNode>(Master.SelectionList);

            // The users are read straight from the editor here. Unlike GetUsers, there is no
            // validation when the picker is empty.
            string users = objEditor.GetUsers(false);


            string url = ctrlr.GetViewURL(selected, users, GetRootType(), GetGuid(), chkIncludeSPGroups.Checked, chkIncludeADGroups.Checked);
            // The client script opens the built URL through OpenURLasNewDrillDown.
            ScriptManager.RegisterClientScriptBlock(btnView, typeof(xcButton), "ViewReportLink", string.Format("OpenURLasNewDrillDown('{0}','')", url), true);

            // A script registered against btnView is sent in an async postback only if the panel
            // containing it is refreshed.
            updView.Update();
        }

        /// <summary>
        /// This function handles the Event for cancel button.
        /// It cancels the running task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            ProgressMonitor monitor = new ProgressMonitor();
            // The cancel request is sent for the master's current task ID.
            monitor.Cancel(Master.TaskID);
        }
        protected bool ValidateScopeSelection()
        {
            bool isvalid = true;
            // Only nodes valid for the AddUser2GroupClean operation are kept. An empty result
            // shows NOVALIDSELECTION on Run. Otherwise the tree is refreshed to show just the
            // filtered nodes.
            List<PTTreeNode> selected = SelectionCommon.FilterSelection4Operation(Master.Selection.SelectionList, "AddUser2GroupClean");
            if (selected.Count == 0)
            {
                isvalid = false;
            }
            else
                Master.Selection.Refresh(selected);
            if (!isvalid)
            { 
                xcAdmin.Logic.MenuCommon.ShowError(btnRun, xcAdminResources.NOVALIDSELECTION, this.Master.updButtons);
            } 
            return isvalid;
        }
        /// <summary>
        /// This function handles the Event for Run button for Run simulation and Update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // The order matters here. ValidateParameters hands the stored table to the controller
            // before ResetGrid clears it, and swapping the two would pass a null table.
            if (!ValidateParameters()) return;
            if (!ValidateScopeSelection()) return;
            ResetGrid();
            objEditor.UpdateUsers(new ArrayList());
            // Starting the timer makes TimerGetPerms_Tick poll the controller until
            // FinalizePermissionCleanUpprocess disables it.
            TimerGetPerms.Enabled = true;
            if (Master.canCancel)
                btnCancel.Visible = true;

            btnReset.Visible = false;
            btnRun.Visible = false;
            // If the controller cannot start the run, the buttons return to their idle state with
            // Run disabled.
            if (!ctrlr.RunCleanupPermissions())
            {
                btnReset.Visible = true;
                btnCancel.Visible = false;
                btnRun.Visible = true;
                btnRun.Enabled = false;
            }
        }
        /// <summary>
        /// This function handles the Event for reset button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            Reset();

        }

        /// <summary>
        /// This function handles event for Get Permissions button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnGetPerms_Click(object sender, EventArgs e)
        {
            if (!ValidateScopeSelection()) return;
            // This is an empty string when both the picker and the profile property selection are
            // empty. In that case the picker's validation is shown, but the job still starts.
            string userName = GetUsers(false);
            btnCancel.Visible = false;
            btnGetPerms.Enabled = false;
            btnGetPermsCancel.Visible = true;
            updGetPerms.Update();
            ResetGrid();
            // The start time is recorded on the master's controller just before the timer starts
            // polling.
            Master.ctrlr.dtStarted = DateTime.Now;
            TimerGetPerms.Enabled = true;
            ctrlr.RunGetPermissionData(GetGuid(), GetRootType(), userName, chkIncludeSPGroups.Checked, chkIncludeADGroups.Checked);
        }

        /// <summary>
        /// This function cancel the Get Permissions process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnGetPermsCancel_Click(object sender, EventArgs e)
        {
            Master.CancelJob();
        }

        /// <summary>
        /// Timer handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TimerGetPerms_Tick(object sender, EventArgs e)
        {
            // Each tick hands the current request URL to the controller's checks. Both Finalize
            // methods turn the timer off.
            ctrlr.TimerChecks(this.Request.Url);
        }

        /// <summary>
        /// jobSchedule_getParmsXML implementation
        /// It triggered when Schduling from the client javascript
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            // Scheduling uses the same table check as Run. A failed check sets isGood to false and
            // stores nothing in the job.
            if (!ValidateParameters())
            {
                e.isGood = false;
                return;
            }
            // The job receives the controller's serialized parameters and the serialized
            // selection, in place of running now.
            Master.jobSchedule.parmXML = ctrlr.SerializeData();
            Master.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(Master.getSelection());
            if (Page.IsPostBack)
            {
                // On postback the grid and picker are cleared, just as they are after Run.
                ResetGrid();
                objEditor.UpdateUsers(new ArrayList());
            }
            e.isGood = true;
        }
        #endregion

        /// <summary>
        /// This function handles the event after loading the RadwebSelector in Client side
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                var objects = Master.Selection.SelectionList;

                // Only when an existing schedule is opened for update are its saved parameters and
                // selection restored into the controller and tree.
                if (Master.jobSchedule.FormMaintMode == "Update")
                {
                    ctrlr.DeserializeData(Master.jobSchedule.parmXML);
                    Master.Selection.Refresh(Master.jobSchedule.selectionList);
                }
            }
        }


        #region Utility Methods

        /// <summary>
        /// This function resets all the variables and controls in the Page for Reset button
        /// </summary>
        private void Reset()
        {
            ResetGrid();
            // An empty status clears the master's status text.
            SetStatus("");
            btnRun.Visible = true;
            btnRun.Enabled = false;
            btnCancel.Visible = false;

            // Any report shown by the master is hidden.
            Master.ToggleReport("", false);

            Master.updButtons.Update();
        }

        /// <summary>
        /// This function resets the Grid and DataSource
        /// </summary>
        private void ResetGrid()
        {
            // Clearing the stored table as well as the grid means later row toggles and Run
            // validation see no data.
            Properties["DataSource"] = null;
            grdPerms.DataSource = null;
            grdPerms.DataBind();
            lblInfo.Visible = false;
            // The refresh is needed for the emptied grid to appear after an async postback.
            updGrid.Update();
        }
        /// <summary>
        /// This function return the user names separated by semi colon(;)
        /// </summary>
        /// <param name="blnRun"></param>
        /// <returns></returns>
        private string GetUsers(bool blnRun)
        {
            bool bPplPickerError = false;
            string strUsers = objEditor.GetUsers(blnRun);

            // The error branch is taken only when both the editor string and ProfilePropSelection
            // are empty. Since strUsers is already empty then, the branch changes nothing but the
            // validation display.
            if ((strUsers == string.Empty) && (ctrlUserPicker.ProfilePropSelection.Value == string.Empty))
            {
                objEditor.ValidateUsers();
                bPplPickerError = true;
            }
            if (bPplPickerError)
            {
                return "";
            }
            return strUsers;
        }


        #endregion

        #region IView Methods

        public bool ValidateParameters()
        {
            // Validity here means the controller accepted the stored permission table.
            return SetCleanUpPermsData();
        }
        public void SetStatus(string message)
        {
            Master.SetStatus(message);
        }
        public void SetStatus(string status, TimeSpan timeelapsed)
        {
            Master.SetStatus(status,timeelapsed);
        }
        public string GetRootType()
        {
            return xcAdmin.Logic.Actions.GetRootType(this);
        }
        public string GetGuid()
        {
            return xcAdmin.Logic.Actions.GetGuid(this);
        }
        /// <summary>
        /// This function set datatable for simulation
        /// </summary>
        /// <returns></returns>
        public bool SetCleanUpPermsData()
        {
            return ctrlr.SetUserPermsData((DataTable)Properties["DataSource"]);
        }

        public void FinalizePermissionTableProcess(DataTable dt, bool bCancelled)
        {
            // The timer stops and the buttons go idle, with Run disabled because no row of the new
            // table is ticked yet.
            TimerGetPerms.Enabled = false;
            btnReset.Visible = true;
            btnCancel.Visible = false;
            btnRun.Visible = true;
            btnRun.Enabled = false;
            Master.updButtons.Update();
            // The returned table is stored so that row toggles and Run work on it.
            Properties["DataSource"] = dt;
            grdPerms.DataSource = dt;
            grdPerms.DataBind();
            lblInfo.Visible = true;
            // The grid panel is refreshed only on postbacks; a first-load render already includes
            // the grid.
            if (Page.IsPostBack)
            {
                updGrid.Update();
            }
            btnGetPerms.Enabled = true;
            btnGetPermsCancel.Visible = false;
            // The people pickers are cleared on the client only when the job was not cancelled, so
            // a cancelled fetch keeps the entered users.
            if (!bCancelled)
                ScriptManager.RegisterClientScriptBlock(btnGetPerms, btnGetPerms.GetType(), "ClearPeoplePicker", "clearPeoplePickers();", true);

            updGetPerms.Update();

        }

        public void FinalizePermissionCleanUpprocess(bool showResults, string status)
        {
            TimerGetPerms.Enabled = false;
            btnReset.Visible = true;
            btnCancel.Visible = false;
            btnRun.Visible = true;
            btnRun.Enabled = false;
            // This passes true unless the status equals ProcessCompleted.
            Master.ScrollToTopBottom(!string.Equals(status, xcAdminResources.ProcessCompleted));
            if (showResults)
            {
                Master.showRunResults();
            }

        }

        #endregion
        string []sMessage = new string[3];
        //Formats group headers and hides the check box of rows that have no group
        protected void grdPerms_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // In group headers, '#' characters are turned into non-breaking spaces.
            if (e.Item is GridGroupHeaderItem)
            {

                GridGroupHeaderItem groupHeader = (GridGroupHeaderItem)e.Item; 
                DataRowView groupDataRow = (DataRowView)e.Item.DataItem;
                groupHeader.DataCell.Text = groupHeader.DataCell.Text.Replace("#", "&nbsp;");
            }
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                CheckBox chkbox = item.FindControl("chkSelectRow") as CheckBox;
                // A GroupId of zero or less counts as no group. Such a checkbox is both disabled
                // and hidden, so the row cannot be ticked; for example, GroupId 0 hides it, while
                // 12 shows it.
                int val = Convert.ToInt32(((DataRowView)item.DataItem)["GroupId"]);
                chkbox.Enabled = val <= 0 ? false : true;
                chkbox.Visible = val <= 0 ? false : true;
            }
        }
    }
}
