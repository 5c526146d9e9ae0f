/*
 * Runs a page that finds alerts, updates or deletes them in bulk, and supplies their parameters to
 * a job scheduler. The search form's criteria and the master page's tree selection feed
 * ReloadGrid, which fetches matching alerts and stores the resulting DataView in the page's
 * Properties store. Later postbacks, paging and row-selection handlers therefore all work on that
 * same table. Each row's "Selected" column holds its selection state: the checkbox and select-all
 * handlers write it, and item binding copies it back onto the grid. Update, delete and the
 * scheduler hook all go through GetParmValues, which turns the selected rows plus the changes form
 * into xcSharePointAlert objects. The scheduler serializes that list to XML, and
 * jobSchedule_AfterLoad reads it back to restore the form and the row checks when a job is opened
 * in "Update" mode.
 */
using System;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Net.Cache;
using System.Security.Principal;

// custom namespaces

using galsaRio.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.SPObjects;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessCore;


namespace xcAdmin
{
    public partial class xcSPAlertMgr : Belvovan.Lib.xcPage
    {
        #region Page Load
        /// <summary>
        /// Message buffer passed to DisplayMessages and copied to the scheduler. Validators write
        /// into slot nMsg, so at most three messages fit per request, and the two checks on this
        /// page add at most two.
        /// </summary>
        private String[] sMessage = new String[3];

        /// <summary>
        /// Next free slot in sMessage; Page_Load sets it to 0 before any click handler runs.
        /// </summary>
        protected int nMsg = 0;

        /// <summary>
        /// Working copy of the alert table. Handlers reload it from Properties["DataSource"]
        /// because each request gets a new page instance, so this field starts out null.
        /// </summary>
        protected DataView SPAlertsView;

        /// <summary>
        /// Task id taken from the master page just before an update or delete run and passed to the
        /// alert operation.
        /// </summary>
        protected String sTaskId = "";

        // parmValues

        public List<xcSharePointAlert> lstSPAlerts = new List<xcSharePointAlert>();
        /// <summary>
        /// Alert ids of the rows being acted on. GetParmValues refills it from rows whose Selected
        /// column is true, and jobSchedule_AfterLoad fills it from deserialized alerts to re-check
        /// rows.
        /// </summary>
        protected List<string> IDs = new List<string>();

        // reportservice.
        public xcAdmin.Reports.xcReportSrvc rptSrvc = new xcAdmin.Reports.xcReportSrvc();
        /// <summary>
        /// Search criteria captured by btnApplySearch_Click and passed to the alert query in
        /// ReloadGrid; an empty string means no filter on that field.
        /// </summary>
        protected string sSrchEvent = "";
        protected string sSrchFrequency = "";
        protected string sSrchAlertTitle = "";
        protected string sSrchAlertType = "";
        protected string sSrchUsers = "";

        /// <summary>
        /// Typed access to the master page; the cast throws InvalidCastException if the page runs
        /// under a master of another type.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return (xcAdminActions)this.Master; }
        }

        /// <summary>
        /// First-request setup fills labels, column headers and scheduler settings, while the
        /// title, master buttons, message counter and all event handlers are set on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // leave this line at top of PageLoad
            if (SPAccessC.isClientOM)
            {
                // With the client object model in use, the page adds a message and returns before
                // any handler is attached, so no button or grid event is handled on that request.
                AlertMsgs.Add(xcAdminResources.DrillthruOperationValidation);
                return;
            }
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            String sTitle = null;
            // Plus buttons are linked to their multiviews on every request, before any
            // OpenCloseView call below or in a click handler.
            InitializePlusButtons();       

            if (!Page.IsPostBack)
            {
                XcPlusAlrtSrch.OpenCloseView(XcPlusAlrtSrch, mvAlrtSrch);
                grdSPAlerts.MasterTableView.AllowMultiColumnSorting = false;

                // the mode in which the control should operate

                ctlAlertChgs.FormUseMode = "MultiUpdate";
                // Both forms are SPAlertMaint controls: one runs in "MultiUpdate" mode as the
                // changes form and the other in "Search" mode as the criteria form.
                ctlAlertSearch.FormUseMode = "Search";

                // enable scheduling for this report
                myMaster.isSchedulingAvailable = true;

                // always enforce policies when running report
                myMaster.enforcePolicy = true;

                // Scheduler settings for this action: job code "ChangeSPAlerts", no recurring
                // runs, and the "UpdateOnly" schedule constraint.
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "ChangeSPAlerts";
                myMaster.jobSchedule.bAllowRecurring = false;
                myMaster.jobSchedule.ScheduleConstraint = "UpdateOnly";

                myMaster.HelpLink = Resources.Help.ManageSharePointAlerts;
                XcLabel2.Text = xcAdminResources.UpdateDeleteLabel;
                btnApplySearch.Text = xcAdminResources.Find;
                btnSelectAll.Text = xcAdminResources.SelectAll;
                btnDeleteSelected.Text = xcAdminResources.DeleteSelected;
                btnUpdateSelected.Text = xcAdminResources.UpdateSelected;
                // Headers are looked up by data field, so each name here must match a bound
                // column's data field in the grid markup.
                grdSPAlerts.Columns.FindByDataField("TitleofAlert").HeaderText = xcAdminResources.AlertTitle;
                grdSPAlerts.Columns.FindByDataField("ListTitle").HeaderText = xcAdminResources.GridBoundColumnResource4;
                grdSPAlerts.Columns.FindByDataField("UserforAlert").HeaderText = xcAdminResources.GridBoundColumnResource8;
                grdSPAlerts.Columns.FindByDataField("EventType").HeaderText = xcAdminResources.GridBoundColumnResource10;
                grdSPAlerts.Columns.FindByDataField("AlertType").HeaderText = xcAdminResources.GridBoundColumnResource9;
                grdSPAlerts.Columns.FindByDataField("AlertFrequency").HeaderText = xcAdminResources.GridBoundColumnResource11;
                grdSPAlerts.Columns.FindByDataField("AlertTime").HeaderText = xcAdminResources.GridBoundColumnResource12;

                grdSPAlerts.Columns.FindByDataField("Item").HeaderText = xcAdminResources.GridBoundColumnResource13;
                grdSPAlerts.Columns.FindByDataField("ItemID").HeaderText = xcAdminResources.GridBoundColumnResource14;
                grdSPAlerts.Columns.FindByDataField("FilterDescription").HeaderText = xcAdminResources.GridBoundColumnResource15;
                grdSPAlerts.Columns.FindByDataField("WEB").HeaderText = xcAdminResources.GridBoundColumnResource16;
                grdSPAlerts.Columns.FindByDataField("SITE").HeaderText = xcAdminResources.GridBoundColumnResource17;
                grdSPAlerts.Columns.FindByDataField("WAP").HeaderText = xcAdminResources.GridBoundColumnResource18;
                grdSPAlerts.Columns.FindByDataField("WEBURL").HeaderText = xcAdminResources.GridBoundColumnResource19;
                grdSPAlerts.Columns.FindByDataField("ListUrl").HeaderText = xcAdminResources.GridBoundColumnResource20;

                // The mode in which the TreeBuilder and QuickSearch should operate
                string sMode = "LIST";
                // Tree and quick search are both put in "LIST" mode, the same node type
                // jobSchedule_AfterLoad uses when it preselects a list from the query string.
                myMaster.TreeBuilderMaster.QuickSearch.SetMode(sMode);
                myMaster.TreeBuilderMaster.trvTB.Mode = sMode;

                // The grid stays hidden until a search runs or a scheduled job is opened for
                // update.
                grdSPAlerts.Visible = false;
            }
            sTitle = xcAdminResources.ManageSharePointAlerts;


            // set title
            Title = sTitle;
            this.myMaster.SetTitle(sTitle);

            // Of the master's buttons only Reset is shown; its click is wired to reset_Click
            // below.
            myMaster.btnRun.Visible = false;
            myMaster.btnReset.Visible = true;
            myMaster.btnCancel.Visible = false;

            nMsg = 0;


            // setup all the event handlers we need

            btnUpdateSelected.Click += new EventHandler(btnUpdateSelected_Click);
            btnDeleteSelected.Click += new EventHandler(btnDeleteSelected_Click);
            btnApplySearch.Click += new EventHandler(btnApplySearch_Click);
            btnSelectAll.Click += new EventHandler(btnSelectAll_Click);
            grdSPAlerts.NeedDataSource += new Telerik.Web.UI.GridNeedDataSourceEventHandler(this.grdSPAlerts_NeedDataSource);
            myMaster.btnReset.Click += new System.EventHandler(reset_Click);
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            grdSPAlerts.PageSizeChanged += new Telerik.Web.UI.GridPageSizeChangedEventHandler(grdSPAlerts_PageSizeChanged);
            grdSPAlerts.PageIndexChanged += new Telerik.Web.UI.GridPageChangedEventHandler(grdSPAlerts_PageIndexChanged);
            grdSPAlerts.SortCommand += new Telerik.Web.UI.GridSortCommandEventHandler(grdSPAlerts_SortCommand);
            // Every grid item command is routed to Duplicate_Click.
            grdSPAlerts.ItemCommand += new Telerik.Web.UI.GridCommandEventHandler(Duplicate_Click);
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            // The scheduler raises getParmsXML to ask this page for job parameters; see
            // jobSchedule_getParmsXML.
            myMaster.jobSchedule.getParmsXML += jobSchedule_getParmsXML;

        }
        #endregion

        /// <summary>
        /// On postbacks the grid is rebound at pre-render. This raises NeedDataSource, which reads
        /// the stored view, so Selected changes made by handlers earlier in the request reach the
        /// output.
        /// </summary>
        protected void RadGrid1_PreRender(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                grdSPAlerts.Rebind();
            }
        }

        #region Events
        public void reset_Click(object sender, EventArgs e)
        {
            // Only the first two message slots are cleared.
            System.Array.Clear(sMessage, 0, 2);


            // clear the grid and the list of SPAlerts kept in view/session
            ctlAlertChgs.resetForm();
            ctlAlertSearch.resetForm();
            if (mvAlrtUpdt.ActiveViewIndex == 0)
            {
                XcPlusAlrtUpdt.OpenCloseView(XcPlusAlrtUpdt, mvAlrtUpdt);
            }
            if (mvAlrtSrch.ActiveViewIndex == -1)
            {
                XcPlusAlrtSrch.OpenCloseView(XcPlusAlrtSrch, mvAlrtSrch);
            }
            


            // clear out the datasource and the grid
            SPAlertsView = (DataView)this.Properties["DataSource"];

            // set selected to false
            if (SPAlertsView != null)
            {
                foreach (DataRowView drv in SPAlertsView)
                {
                    drv["Selected"] = false;
                }
            }
            grdSPAlerts.DataSource = SPAlertsView;
            grdSPAlerts.DataBind();
            grdSPAlerts.Visible = false;
            pnlGrid.Update();


            // clear selected object list, report and messages
            myMaster.ToggleReport("", false);

        }


        /// <summary>
        /// Reads the search form and turns "ANY" into an empty criterion, then switches both
        /// sections and reloads the grid. Update and delete call this handler again afterwards so
        /// the grid shows the alerts as they are after the change.
        /// </summary>
        private void btnApplySearch_Click(object sender, EventArgs e)
        {
            grdSPAlerts.Visible = true;

            sSrchEvent = ((xcDropDownList)ctlAlertSearch.FindControl("ddEventTypes")).SelectedValue;
            sSrchFrequency = ((xcDropDownList)ctlAlertSearch.FindControl("ddFrequency")).SelectedValue;
            sSrchAlertTitle = ctlAlertSearch.txtAlertTitle.Text;
            sSrchAlertType = ((xcDropDownList)ctlAlertSearch.FindControl("ddAlertType")).SelectedValue;

            // The people picker is found by control id inside the search form; the string from
            // GetUsers(false) becomes the user criterion.
            IxcPeopleEditor op = (IxcPeopleEditor)ctlAlertSearch.FindControl("pckUsers").FindControl("pplEditor");
            sSrchUsers = op.GetUsers(false);

            if (sSrchEvent == "ANY") sSrchEvent = "";
            if (sSrchFrequency == "ANY") sSrchFrequency = "";
            if (sSrchAlertType == "ANY") sSrchAlertType = "";

            XcPlusAlrtUpdt.OpenCloseView(XcPlusAlrtUpdt, mvAlrtUpdt);
            XcPlusAlrtSrch.OpenCloseView(XcPlusAlrtSrch, mvAlrtSrch);

            // get the Alerts that satisfy the search criteria.
            ReloadGrid();
        }


        /// <summary>
        /// Only the grid selection is checked before a delete; the changes form is not validated.
        /// GetParmValues(true) still builds one alert per selected row, but its new title, day,
        /// hour and filter stay empty or 0.
        /// </summary>
        private void btnDeleteSelected_Click(object sender, EventArgs e)
        {
            lstSPAlerts.Clear();
            string sUserName = "";

            if (areRowsinGrid())
            {
                GetParmValues(true);
                sUserName = SPAccessC.GetUserName();
                sTaskId = myMaster.GetNewTaskID();

                Belvovan.Core.OuterModel.Operations.CPSPAlerts.DeleteMultipleAlerts(lstSPAlerts, sTaskId, sUserName);


                myMaster.showRunResults();

                lstSPAlerts.Clear();
                // Runs the search again with the current criteria so deleted alerts drop out of
                // the grid.
                btnApplySearch_Click(sender, e);

            }
            else
            {
                // display validation messages

                xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, myMaster.btnRun, myMaster.updButtons, myMaster.btnRun);

            }
        }



        /// <summary>
        /// Validation needs selected grid rows and at least one entered change. The update call is
        /// skipped when GetParmValues finds no selected rows in the stored table, but the grid is
        /// refreshed either way.
        /// </summary>
        private void btnUpdateSelected_Click(object sender, EventArgs e)
        {
            lstSPAlerts.Clear();
            string sUserName = "";

            if (ValidatePrompts())
            {

                GetParmValues(false);
                // The list can be empty even after validation passes: validation counts the grid's
                // selected items, while GetParmValues reads the Selected column of the stored
                // table.
                if (lstSPAlerts.Count > 0)
                {
                    sUserName = SPAccessC.GetUserName();
                    sTaskId = myMaster.GetNewTaskID();

                    // update the alert


                    Belvovan.Core.OuterModel.Operations.CPSPAlerts.UpdateMultipleAlerts(lstSPAlerts, sTaskId, sUserName, false, myMaster.getSelection());


                    myMaster.showRunResults();
                }
                lstSPAlerts.Clear();
                btnApplySearch_Click(sender, e);
            }
            else
            {

                if (String.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }

                // display validation messages
                xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, myMaster.btnRun, myMaster.updButtons, myMaster.btnRun);
            }
        }


        /// <summary>
        /// Marks every row of the stored table as selected, including rows on other grid pages,
        /// then rebinds so ItemDataBound checks the visible rows. Nothing happens when the grid
        /// shows no items.
        /// </summary>
        private void btnSelectAll_Click(object source, EventArgs e)
        {
            // if there are items in the grid set them as selected... 

            if (grdSPAlerts.Items.Count > 0)
            {
                SPAlertsView = (DataView)this.Properties["DataSource"];
                foreach (DataRowView SPAlertrow in SPAlertsView)
                {
                    SPAlertrow["Selected"] = true;
                }

                grdSPAlerts.DataSource = SPAlertsView;
                grdSPAlerts.DataBind();

                pnlGrid.Update();
            }


        }




        /// <summary>
        /// Does work only on the first request. It prefills the search form when the page is opened
        /// for a list via the query string, and restores a scheduled job's parameters when the
        /// scheduler opens it in "Update" mode.
        /// </summary>
        private void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            List<PTTreeNode> sel = myMaster.getSelection();

            if (!Page.IsPostBack)
            {
                // if we got here with parameters to preselect, let's preselect
                if (Request.QueryString["ListGUID"] != null)
                {
                    List<PTTreeNode> scn = new List<PTTreeNode>();

                    // A list node for the current farm is built from the ListGUID, SiteGUID and
                    // WebGUID query values; if none comes back, the master's selection is left
                    // unchanged.
                    PTTreeNode node = SelectionCommonA.GetSelectionNodeMF(SPAccessC.GetFarmId().ToString(), "LIST", Request.QueryString["ListGUID"], Request.QueryString["SiteGUID"], Request.QueryString["WebGUID"]);
                    if (node != null)
                    {
                        scn.Add(node);
                        this.myMaster.Selection.Refresh(scn);
                    }

                    // The comparison is against the empty string, so this branch runs when
                    // AlertTitle is absent (null) and is skipped only when it is present but
                    // empty.
                    if (Request.QueryString["AlertTitle"] != "")
                    {
                        ((TextBox)ctlAlertSearch.FindControl("txtAlertTitle")).Text = Request.QueryString["AlertTitle"];
                        // Each drop-down keeps its current choice when the query value matches
                        // none of its items.
                        Telerik.Web.UI.RadComboBoxItem item = ((xcDropDownList)ctlAlertSearch.FindControl("ddEventTypes")).FindItemByValue(Request.QueryString["ChangeType"]);
                        if(item != null)
                        {
                            item.Selected = true;
                        }

                        item = ((xcDropDownList)ctlAlertSearch.FindControl("ddFrequency")).FindItemByValue(Request.QueryString["Frequency"]);
                        if (item != null)
                        {
                            item.Selected = true;
                        }

                        item = ((xcDropDownList)ctlAlertSearch.FindControl("ddAlertType")).FindItemByValue(Request.QueryString["AlertType"]);
                        if (item != null)
                        {
                            item.Selected = true;
                        }

                        // Accounts arrive as one comma-separated string and are validated in the
                        // picker right after being set.
                        IxcPeopleEditor op = (IxcPeopleEditor)ctlAlertSearch.FindControl("pckUsers").FindControl("pplEditor"); 
                        op.SetCommaSeparatedAccounts(Request.QueryString["User"]);
                        op.ValidateUsers();

                    }

                }

                // if this after load is triggered by the loading of a SPAlert for update
                // then load up the parmvalues form with values from the selected item.
                if (this.myMaster.jobSchedule.FormMaintMode == "Update")
                {
                    // parmXML is the XML written by jobSchedule_getParmsXML, so it deserializes to
                    // the same alert list. Only the first alert fills the form, which is enough
                    // because GetParmValues gives every alert the same title, event, frequency,
                    // schedule and filter.
                    string parmXML = this.myMaster.jobSchedule.parmXML;
                    lstSPAlerts =
                        CoreCommon.DeserializeXMLToObject<List<xcSharePointAlert>>(parmXML);

                    ctlAlertChgs.txtAlertTitle.Text = lstSPAlerts[0].sNewAlertTitle;
                    ctlAlertChgs.ddEventTypes.SelectedValue = lstSPAlerts[0].sEvent;
                    ctlAlertChgs.ddFrequency.SelectedValue = lstSPAlerts[0].sFrequency;
                    if (lstSPAlerts[0].sFrequency == "Weekly")
                    {
                        ctlAlertChgs.ddDay.SelectedValue = lstSPAlerts[0].sDay;
                        // Only the hour is stored, so the picker gets today's date at that hour:
                        // nHour 14 gives 14:00 today, and any minutes originally picked are lost.
                        ctlAlertChgs.rtpTime.SelectedDate = DateTime.Today.AddHours(lstSPAlerts[0].nHour);
                    }
                    else if (lstSPAlerts[0].sFrequency == "Daily")
                    {
                        ctlAlertChgs.rtpTime.SelectedDate = DateTime.Today.AddHours(lstSPAlerts[0].nHour);
                    }
                    ctlAlertChgs.CheckFrequency();
                    // Only four filter codes map back to radio buttons; for any other stored code
                    // the filter radios keep their current state.
                    if (lstSPAlerts[0].sFilterCode == "Alerts_anything")
                    {
                        ctlAlertChgs.rbAnything.Checked = true;
                    }
                    else if (lstSPAlerts[0].sFilterCode == "Alerts_1")
                    {
                        ctlAlertChgs.rbAlerts1.Checked = true;
                    }
                    else if (lstSPAlerts[0].sFilterCode == "Alerts_2")
                    {
                        ctlAlertChgs.rbAlerts2.Checked = true;
                    }
                    else if (lstSPAlerts[0].sFilterCode == "Alerts_0")
                    {
                        ctlAlertChgs.rbAnyChange.Checked = true;
                    }
                    // The job's selection is restored before ReloadGrid because the query scope is
                    // computed from the master's selection.
                    myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);

                    // open the text update view so that it is easier to see the selected SPAlert details.
                    XcPlusAlrtUpdt.OpenCloseView(XcPlusAlrtUpdt, mvAlrtUpdt);

                    // get the results for the list of selected SPAlerts
                    ReloadGrid();

                    // set the 'checked' status of the selected items in the grid
                    foreach (var srv in lstSPAlerts)
                    {
                        IDs.Add(srv.sAlertId);
                    }


                    if (IDs.Count > 0)
					{
						// Only rows whose AlertId matches a saved alert get Selected set to true.
						// With saved ids A and B, just those two rows are flagged, and the
						// DataBind that follows runs ItemDataBound, which turns the flags into
						// checked grid rows.
						foreach (DataRow row in from row in SPAlertsView.Table.Rows.Cast<DataRow>()
												where IDs.Contains(row["AlertId"].ToString())
												select row) {
							row["Selected"] = true;
						}
					}
                    grdSPAlerts.DataBind();

                    // lets clean up and leave search view open and only show results 
                    XcPlusAlrtSrch.OpenCloseView(XcPlusAlrtSrch, mvAlrtSrch);
                    grdSPAlerts.Visible = true;
                    pnlGrid.Update();

                }

            }

        }


        void Selection_AfterLoad(object sender, EventArgs e)
        {
            List<PTTreeNode> sel = myMaster.getSelection();
        }

        /// <summary>
        /// When validation fails, the messages are copied into the scheduler's own array and isGood
        /// is set to false. Otherwise the alert list and tree selection are serialized into parmXML
        /// and selectionXML, which jobSchedule_AfterLoad reads back when the job is opened for
        /// update.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            if (!ValidatePrompts())
            {
                // CopyTo starting at 0 writes all three slots, so the scheduler's message array
                // must hold at least three entries.
                this.sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }
            GetParmValues(false);

            string sParmXML = CoreCommon.SerializeObjectToXML(lstSPAlerts, typeof(List<xcSharePointAlert>));

            this.myMaster.jobSchedule.parmXML = sParmXML;
            this.myMaster.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(this.myMaster.getSelection());

            e.isGood = true;

        }

        /// <summary>
        /// Builds lstSPAlerts from the stored table's selected rows and the changes form. It
        /// appends to the list, so the update and delete handlers clear it first. The return value
        /// is always true.
        /// </summary>
        private bool GetParmValues(bool forDelete)
        {
            bool bIsGood = true;

            // Values taken from Form
            string sTitle = "";
            string sFilterCode = "";
            string sFilterText = "";
            string sDay = "";
            int nHour = 0;

            SPAlertsView = (DataView)this.Properties["DataSource"];
            IDs.Clear();
            // Ids are taken from the whole table, so selections on other grid pages count too.
            // Every row's Selected value must be a bool, or the cast throws.
            IDs.AddRange(
                (from row in SPAlertsView.Table.Rows.Cast<DataRow>() where (bool) row["Selected"] select row["AlertId"].ToString()
                ).ToList());



            // Event and frequency are read even for a delete, so deleted alerts carry whatever the
            // changes form shows.
            String sEvent = ctlAlertChgs.ddEventTypes.SelectedValue;
            String sFrequency = ctlAlertChgs.ddFrequency.SelectedValue;

            if (!forDelete)
            {
                // A day and hour are read only for a frequency that is not empty, "Immediate",
                // "Unchanged" or "none". For "Daily" with 09:30 picked, nHour becomes 9; with no
                // time picked it stays 0.
                if (!String.IsNullOrEmpty(sFrequency) && sFrequency != "Immediate" &&
                    sFrequency != "Unchanged" && sFrequency != "none")
                {
                    sDay = ctlAlertChgs.ddDay.SelectedValue;
                    nHour = 0;
                    if (ctlAlertChgs.rtpTime.SelectedDate.HasValue)
                    {
                        nHour = ctlAlertChgs.rtpTime.SelectedDate.Value.Hour;
                    }
                }

                // The first checked radio in this fixed order sets the filter code and copies its
                // label text; with none checked the code is empty.
                if (ctlAlertChgs.rbAnything.Checked)
                {
                    sFilterCode = "Alerts_anything";
                    sFilterText = ctlAlertChgs.rbAnything.Text;
                }
                else
                {
                    if (ctlAlertChgs.rbAlerts1.Checked)
                    {
                        sFilterCode = "Alerts_1";
                        sFilterText = ctlAlertChgs.rbAlerts1.Text;
                    }
                    else
                    {
                        if (ctlAlertChgs.rbAlerts2.Checked)
                        {
                            sFilterCode = "Alerts_2";
                            sFilterText = ctlAlertChgs.rbAlerts2.Text;
                        }
                        else
                        {
                            if (ctlAlertChgs.rbAlerts3.Checked)
                            {
                                sFilterCode = "Alerts_3";
                                sFilterText = ctlAlertChgs.rbAlerts3.Text;
                            }
                            else
                            {
                                if (ctlAlertChgs.rbAlerts4.Checked)
                                {
                                    sFilterCode = "Alerts_4";
                                    sFilterText = ctlAlertChgs.rbAlerts4.Text;
                                }
                                else
                                {
                                    if (ctlAlertChgs.rbAlerts5.Checked)
                                    {
                                        sFilterCode = "Alerts_5";
                                        sFilterText = ctlAlertChgs.rbAlerts5.Text;
                                    }
                                    else
                                    {
                                        if (ctlAlertChgs.rbAlerts6.Checked)
                                        {
                                            sFilterCode = "Alerts_6";
                                            sFilterText = ctlAlertChgs.rbAlerts6.Text;
                                        }
                                        else
                                        {
                                            if (ctlAlertChgs.rbAlerts7.Checked)
                                            {
                                                sFilterCode = "Alerts_7";
                                                sFilterText = ctlAlertChgs.rbAlerts7.Text;
                                            }
                                            else
                                            {
                                                if (ctlAlertChgs.rbAlerts8.Checked)
                                                {
                                                    sFilterCode = "Alerts_8";
                                                    sFilterText = ctlAlertChgs.rbAlerts8.Text;
                                                }
                                                else
                                                {

                                                    if (ctlAlertChgs.rbAlertsView.Checked)
                                                    {
                                                        sFilterCode = "Alerts_View";
                                                        sFilterText = ctlAlertChgs.rbAlertsView.Text;
                                                    }
                                                    else
                                                    {
                                                        if (ctlAlertChgs.rbAnyChange.Checked)
                                                        {
                                                            sFilterCode = "Alerts_0";
                                                            sFilterText = ctlAlertChgs.rbAnyChange.Text;
                                                        }
                                                        else sFilterCode = "";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (!String.IsNullOrEmpty(ctlAlertChgs.txtAlertTitle.Text))
                {
                    // The new title is HTML-encoded before it is stored, so a title such as "A&B"
                    // is sent as "A&amp;B".
                    sTitle = Microsoft.Security.Application.Encoder.HtmlEncode(ctlAlertChgs.txtAlertTitle.Text);
                }
            }

            // Rows.Find looks each id up by the table's primary key, so the query result must be
            // keyed on the alert id.
            foreach (var sID in IDs)
            {
                DataRow row = SPAlertsView.Table.Rows.Find(sID);
                xcSharePointAlert SPAlert = new xcSharePointAlert();
                SPAlert.sAlertId = row["AlertID"].ToString();
                SPAlert.sWebGuid = row["WEBGUID"].ToString();
                SPAlert.sSiteGuid = row["SITEGUID"].ToString();
                SPAlert.sAlertTitle = row["TitleofAlert"].ToString();
                SPAlert.sListGuid = row["ListId"].ToString();
                SPAlert.sAlertType = row["AlertType"].ToString();
                SPAlert.sNewAlertTitle = sTitle;
                SPAlert.sFrequency = sFrequency;
                SPAlert.sEvent = sEvent;

                // All four ids must parse as GUIDs. The Guid constructor otherwise throws
                // FormatException, ending the call with lstSPAlerts only partly filled.
                Guid siteGuid = new Guid(SPAlert.sSiteGuid);
                Guid webGuid = new Guid(SPAlert.sWebGuid);
                Guid alertGuid = new Guid(SPAlert.sAlertId);
                Guid listGuid = new Guid(SPAlert.sListGuid);

                // The hour stays 0 and the day unset unless the frequency passes the same
                // scheduled-frequency test used above.
                SPAlert.nHour = 0;
                if (!String.IsNullOrEmpty(SPAlert.sFrequency) && SPAlert.sFrequency != "Immediate" &&
                    SPAlert.sFrequency != "Unchanged" && SPAlert.sFrequency != "none")
                {
                    SPAlert.sDay = sDay;
                    SPAlert.nHour = nHour;
                }
                SPAlert.sFilterCode = sFilterCode;
                SPAlert.sFilterText = sFilterText;

                // Each alert's selection holds just its own node, built from its site, web, alert
                // and list GUIDs.
                var alertNode = Belvovan.Core.OuterModel.Operations.CPSPAlerts.GetAlertNode(SPAlert, siteGuid, webGuid, alertGuid, listGuid);
                SPAlert.selection.Clear();
                SPAlert.selection.Add(alertNode);

                // add SPAlerts to list for updating
                lstSPAlerts.Add(SPAlert);
            }
            return bIsGood;
        }



        #endregion


        #region helper methods


        private void InitializePlusButtons()
        {
            XcPlusAlrtSrch.MultiView = mvAlrtSrch;
            XcPlusAlrtUpdt.MultiView = mvAlrtUpdt;
        }



        /// <summary>
        /// Queries alerts inside the common scope of the master's tree selection using the search
        /// criteria, then binds the grid and stores the view. With no common scope it returns
        /// without touching the grid, so earlier results stay.
        /// </summary>
        protected void ReloadGrid()
        {

            // the tree selection in use on this page
            List<PTTreeNode> scn = myMaster.getSelection();

            // common scope of selection - let ADBridgeLogic do the calcs
            PTTreeNode scnCommon = SelectionCommonA.getCommonScope(scn);
            if (scnCommon == null) return;

            // The scope node's GUID and type become the first two query arguments.
            String sAsOfDate = scnCommon.guid.ToString();
            String sType = scnCommon.type;

            // get the selection table 

            rptSrvc.selection = scn;

            // if called from scheduler, will run correctly despite current session is null
            DataSet metroOutput = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetSPAlerts(sAsOfDate, sType, "", "WEB", sSrchUsers,
                sSrchEvent, sSrchFrequency, sSrchAlertTitle, sSrchAlertType, null,
                rptSrvc.selection,
                rptSrvc.isFromScheduler,
                rptSrvc.TaskID,
                rptSrvc.sCurrentUser, "", "");

            // Only the first table of the returned DataSet is used.
            SPAlertsView = metroOutput.Tables[0].DefaultView;

            grdSPAlerts.DataSource = SPAlertsView;

            // Attempt to maintain the state of the view on Post. 
            this.Properties["DataSource"] = SPAlertsView;

            grdSPAlerts.DataBind();


            // The panel is refreshed on postbacks and on first loads outside "Update" mode. On a
            // first load in "Update" mode, jobSchedule_AfterLoad marks the rows and calls
            // pnlGrid.Update itself afterwards.
            if (Page.IsPostBack || (!Page.IsPostBack && myMaster.jobSchedule.FormMaintMode != "Update"))
            {
                pnlGrid.Update();
            }

        }

        /// <summary>
        /// Ensure that the reqiured info has been supplied before attempting to update
        /// </summary>
        /// <returns></returns>
        protected bool ValidatePrompts()
        {
            // Both checks always run, so both messages can be queued: areRowsinGrid's in slot 0,
            // then the no-change message.
            bool bIsGood = true;
            bIsGood = this.areRowsinGrid();



            // The form counts as unchanged when frequency and event are on their first entries,
            // the title is empty and none of these four radios is checked.
            if (ctlAlertChgs.ddFrequency.SelectedIndex == 0 &&
                string.IsNullOrEmpty(ctlAlertChgs.txtAlertTitle.Text) &&
                ctlAlertChgs.ddEventTypes.SelectedIndex == 0 &&
                !ctlAlertChgs.rbAnything.Checked &&
                !ctlAlertChgs.rbAnyChange.Checked &&
                !ctlAlertChgs.rbAlerts2.Checked &&
                !ctlAlertChgs.rbAlerts1.Checked)
            {
                this.sMessage[nMsg] = xcAdminResources.NoChangesEntered;
                nMsg++;
                bIsGood = false;
            }

            return bIsGood;
        }


        /// <summary>
        /// Counts the grid's selected items, which ItemDataBound and the checkbox handler set from
        /// the Selected column.
        /// </summary>
        protected bool areRowsinGrid()
        {
            bool isGood = true;

            if (grdSPAlerts.SelectedItems.Count == 0)
            {
                this.sMessage[nMsg] = xcAdminResources.MustSelect;
                nMsg++;
                isGood = false;
            }
            return isGood;
        }

        #endregion

        #region grid event handlers

        /// <summary>
        /// Always supplies the stored view, so rebinding, paging and sorting never rerun the alert
        /// query.
        /// </summary>
        private void grdSPAlerts_NeedDataSource(object source, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            grdSPAlerts.DataSource = (DataView)this.Properties["DataSource"];
            updSPMgr.Update();
        }


        /// <summary>
        /// Do processing when the grid row selection (checkbox) is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cbSelect_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox sits inside a grid row, so its naming container is that row; an
            // ItemIndex of -1 is ignored.
            xcCheckBox cb = (xcCheckBox)sender;
            Telerik.Web.UI.GridDataItem row = (Telerik.Web.UI.GridDataItem)cb.NamingContainer;
            if (row.ItemIndex > -1)
            {
                // The flag is written to the stored table first so it survives paging and rebinds;
                // the visible row is then marked to match.
                DataRow item = GetDataRowFromGrid(row);
                if (item != null)
                {
                    item["Selected"] = cb.Checked;
                }
                row.Selected = cb.Checked;
            }
        }


        /// <summary>
        /// Returns the data row associated with this grid item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private DataRow GetDataRowFromGrid(Telerik.Web.UI.GridDataItem item)
        {
            // Reads the item's AlertID data key and finds the matching table row by primary key;
            // the result is null when no row has that key.
            SPAlertsView = (DataView)this.Properties["DataSource"];
            string sItemID = CoreCommon.xc2string(item.OwnerTableView.DataKeyValues[item.ItemIndex]["AlertID"]);
            return SPAlertsView.Table.Rows.Find(sItemID);
        }


        /// <summary>
        /// Paging only reassigns the stored view, so each new page is cut from the same table and
        /// keeps its Selected flags.
        /// </summary>
        private void grdSPAlerts_PageIndexChanged(Object source, Telerik.Web.UI.GridPageChangedEventArgs e)
        {
            DataView metroSource = (DataView)this.Properties["DataSource"];
            grdSPAlerts.DataSource = metroSource;
        }

        private void grdSPAlerts_PageSizeChanged(Object source, Telerik.Web.UI.GridPageSizeChangedEventArgs e)
        {
            DataView metroSource = (DataView)this.Properties["DataSource"];
            grdSPAlerts.DataSource = metroSource;
        }

        private void grdSPAlerts_SortCommand(Object source, Telerik.Web.UI.GridSortCommandEventArgs e)
        {
        }

        /// <summary>
        /// Copies each bound row's Selected flag onto its grid item; this keeps check marks across
        /// pages and after select-all.
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {


            if (e.Item is Telerik.Web.UI.GridDataItem)
            {
                Telerik.Web.UI.GridDataItem item = e.Item as Telerik.Web.UI.GridDataItem;
                DataRow drv = GetDataRowFromGrid(item);
                if (drv != null)
                {
                    item.Selected = (bool)drv["Selected"];
                }
            }
        }

        public void Duplicate_Click(Object sender, Telerik.Web.UI.GridCommandEventArgs e)
        {
            string pageLoc = "xcSetSharePointAlerts.aspx?SessionId=" + SessionId;
            pageLoc = galsaRio.Logic.CoreCommon.ReplaceURLConfig(pageLoc);
            pageLoc = Logic.MenuCommon.PassObjectInURL(myMaster.Selection.SelectionList, pageLoc);

            updSPMgr.Update();
        }
        #endregion
    }
}
