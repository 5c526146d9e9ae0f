/*
 * Shows the classification results of one submission as a grid split into seven severity tabs,
 * with text search, reclassification of selected rows, and export to Excel or PDF. The page and
 * its controller share state: handlers set a filter on the controller (SelectedTabText or
 * SearchText), call ReloadView, then rebind the grid from controller.TheScanTabView, so the filter
 * must be set before the reload and the rebind must come after it. A first request is refused
 * unless the query string carries cm=true. Reclassification controls sit in the grid's command
 * item and exist only after grdDetail_ItemCreated has captured them.
 */
#region Using Directives

using cpPresenter.IView;
using cpPresenter.Presenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using xcAdmin.Logic;
using galsaRio.Logic;
using Telerik.Web.UI;

#endregion

namespace xcAdmin
{
    // ReSharper disable InconsistentNaming
    public class cpDetailedClassificationAnalysis : xcPage, IDetailedAnalysisView, xcIView
    // ReSharper restore InconsistentNaming
    {
        #region Private Instance Variables

        /// <summary>
        /// Casts the master page on each access, so the page only works under an xcAdminActions
        /// master; any other master makes this cast throw.
        /// </summary>
        protected xcAdminActions myMaster { get { return (xcAdminActions)this.Master; } }
        protected cpDetailedAnalysisController controller;
        /// <summary>
        /// These three buttons belong to the master page; the properties only forward to it.
        /// </summary>
        protected xcButton btnCancel { get { return this.myMaster.btnCancel; } }
        protected xcButton btnRun { get { return this.myMaster.btnRun; } }
        protected xcButton btnReset { get { return this.myMaster.btnReset; } }
        protected xcLabel txtScanName;
        protected xcLabel txtScanDate;
        protected xcGrid grdDetail;
        protected DataView DetailedDataView = null;
        protected xcTextBox txtSearch;
        /// <summary>
        /// Both reclassify controls live in the grid's command item and stay null until
        /// grdDetail_ItemCreated assigns them, which is why every use checks them for null first.
        /// </summary>
        protected RadDropDownList drpReclassify;
        protected RadButton btnReclassify;
        protected bool isPdfExport = false;

        #endregion

        #region Page Controls

        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updMain;
        protected xcLabel lblScanName;
        protected xcLabel lblScanDate;
        protected xcLabel lblSearch;
        protected ImageButton btnSearch;
        protected xcButton btnClear;
        protected UpdatePanel updTabs;
        protected RadTabStrip SeverityTabStrip;
        protected UpdatePanel updgrd;

        #endregion

        #region Protected Methods

        protected void Page_Init()
        {
            // Runs before Page_Load, so the controller exists when InitView is called; it is built
            // over this view and the master's controller.
            controller = new cpDetailedAnalysisController(this, myMaster.ctrlr);
            // The lookups go through updMain because these controls sit inside that update panel;
            // a control of another type makes the cast throw.
            txtScanName = (xcLabel)this.updMain.FindControl("txtScanName");
            txtScanDate = (xcLabel)this.updMain.FindControl("txtScanDate");
            txtSearch = (xcTextBox)this.updMain.FindControl("txtSearch");
            grdDetail = (xcGrid)this.updMain.FindControl("grdDetail");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            string title = null;
            this.Page.Title = xcAdminResources.DetailedClassification;

            // The cm check and the submission ID read run on the first request only; postbacks
            // skip both and rely on the controller's state.
            if (!IsPostBack)
            {
                bool fromCP = false;
                // The value is lowercased before comparing, so "True" or "TRUE" also pass; a
                // missing parameter or any other value leads to the exception below and the page
                // never renders.
                if (Request.QueryString["cm"] != null && Request.QueryString["cm"].ToLower() == "true")
                    fromCP = true;

                if (!fromCP)
                {
                    throw new Exception("ControlPoint's Compliance features can only be accessed from with the ControlPoint application. Please open ControlPoint to utilize these features.");
                }

                title = xcAdminResources.DetailedClassification;
                this.Title = title;
                this.myMaster.SetTitle(title);
                // Request.QueryString matches keys case-insensitively, so this is the same
                // parameter that jobSchedule_getParmsXML reads as "SubmissionID".
                this.controller.SubmissionID = Request.QueryString["SUBMISSIONID"];
            }
            // Called on every request, with the postback flag passed through.
            this.controller.InitView(IsPostBack);
            // Handlers are attached on every request because each request builds a new page and
            // master, so the subscriptions from earlier requests do not carry over.
            myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
            myMaster.jobSchedule.getParmsXML += jobSchedule_getParmsXML;

            // The master's action buttons are hidden on every request, including postbacks.
            myMaster.btnRun.Visible = false;
            myMaster.btnReset.Visible = false;
            myMaster.btnXml.Visible = false;
            myMaster.btnCancel.Visible = false;
        }

        /// <summary>
        /// Does all its work on the first request only: it sets the master's flags, builds the
        /// tabs, binds the grid, fills the scan name and date, and sets up reclassification.
        /// </summary>
        public void InitControls(bool isPostBack)
        {
            if (!isPostBack)
            {
                myMaster.SetTitle(xcAdminResources.DetailedClassification);
                MenuCommon.PageLoad(this, false);
                myMaster.usePiiParametersTab = true;
                myMaster.isSchedulingAvailable = false;
                myMaster.showResults = false;
                myMaster.showSelection = false;
                myMaster.jobSchedule.sJobCode = "SubmitPII";
                myMaster.jobSchedule.ParentActionMode = "Action";
                // Generic running and cancelling both follow the master's canRunAsync value.
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;
                btnCancel.Visible = false;

                PopulateTabStrip();

                PopulateDetailedGrid();

                // The scan name and date are filled only when the progress table exists and has
                // rows; otherwise both labels keep their markup text.
                if (controller.TheScanProgress != null && controller.TheScanProgress.Rows.Count > 0)
                {
                    txtScanName.Text = controller.GetScanName();
                    txtScanDate.Text = controller.GetScanDate();
                }

                // Runs after the grid is bound so that the selection column it shows or hides
                // already exists in the bound grid.
                ShowReclassify();
                this.myMaster.isSchedulingAvailable = false;
                myMaster.usePiiParametersTab = true;
                myMaster.showResults = false;
                myMaster.showSelection = false;

            }
        }

        /// <summary>
        /// The tabs are cleared first, so this can run again after a reclassify or on each command
        /// item creation without adding duplicate tabs.
        /// </summary>
        protected void PopulateTabStrip()
        {
            SeverityTabStrip.Tabs.Clear();
            string passedCount = "0";
            string severeCount = "0";
            string moderateCount = "0";
            string mildCount = "0";
            string unableCount = "0";
            string rejectedCount = "0";
            string inqueueCount = "0";

            // Each tab's value is the same key used for its count and later becomes
            // SelectedTabText; for example 3 severe rows give the tab text "Severe (3)" with the
            // value "Severe".
            passedCount = controller.GetSeverityCountbyFilter("Passed").ToString();
            severeCount = controller.GetSeverityCountbyFilter("Severe").ToString();
            moderateCount = controller.GetSeverityCountbyFilter("Moderate").ToString();
            mildCount = controller.GetSeverityCountbyFilter("Mild").ToString();
            unableCount = controller.GetSeverityCountbyFilter("Undetectable").ToString();
            rejectedCount = controller.GetSeverityCountbyFilter("Rejected").ToString();
            inqueueCount = controller.GetSeverityCountbyFilter("InQueue").ToString();

            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Passed ({0})", passedCount), "Passed"));
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Severe ({0})", severeCount), "Severe"));
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Moderate ({0})", moderateCount), "Moderate"));
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Mild ({0})", mildCount), "Mild"));
            // The "Unable to Classify" tab carries the value "Undetectable", which is the value
            // ShowReclassify tests for.
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Unable to Classify ({0})", unableCount), "Undetectable"));
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Rejected Files ({0})", rejectedCount), "Rejected"));
            SeverityTabStrip.Tabs.Add(new RadTab(string.Format("Queued Files ({0})", inqueueCount), "InQueue"));
        }

        /// <summary>
        /// Hides the master's four action buttons and calls ToggleReport with an empty string and
        /// false.
        /// </summary>
        public void ResetControls()
        {
            myMaster.btnRun.Visible = false;
            myMaster.btnXml.Visible = false;
            myMaster.btnReset.Visible = false;
            myMaster.btnCancel.Visible = false;

            myMaster.ToggleReport(string.Empty, false);
        }

        /// <summary>
        /// The data argument is not read; the method only refreshes the main update panel.
        /// </summary>
        public void SetControls(PIIDetailedData data)
        {
            updMain.Update();
        }

        /// <summary>
        /// Only on a first request in "Update" mode: the stored parameter XML goes to the
        /// controller, and the master's selection is refreshed from the schedule's selection list.
        /// </summary>
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!this.IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                string parmsXML = myMaster.jobSchedule.parmXML;
                this.controller.DeserializeData(parmsXML);

                PIIDetailedData data = CoreCommon.DeserializeXMLToObject<PIIDetailedData>(myMaster.jobSchedule.parmXML);
                myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
            }

        }

        /// <summary>
        /// Reads the submission ID from the current request; if the parameter is absent, ToString
        /// on the null value throws.
        /// </summary>
        protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            string submissionID = Request.QueryString["SubmissionID"].ToString();

            // Hands the task ID, the displayed scan name and date, and the submission ID to the
            // controller.
            this.controller.PopulateData(myMaster.TaskID, txtScanName.Text, txtScanDate.Text, submissionID);
        }

        protected void refresh_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Binds the grid to the controller's current tab view and refreshes the grid's update
        /// panel so a partial postback shows the new rows.
        /// </summary>
        private void PopulateDetailedGrid()
        {
            DataTable dvTable = controller.TheScanTabView;
            this.grdDetail.DataSource = dvTable;
            this.grdDetail.DataBind();
            this.updgrd.Update();
        }

        /// <summary>
        /// Binds the grid like PopulateDetailedGrid and returns the bound table, without refreshing
        /// the update panel.
        /// </summary>
        private DataTable GetTableForExport()
        {
            DataTable dvTable = controller.TheScanTabView;
            this.grdDetail.DataSource = dvTable;
            this.grdDetail.DataBind();
            return dvTable;
        }

        private void PopulateGridForExport()
        {
            DataTable dvTable = controller.TheScanTabView;
            this.grdDetail.DataSource = dvTable;
            this.grdDetail.DataBind();
        }

        /// <summary>
        /// The grid raises this whenever it needs data, for example on paging or Rebind, and gets
        /// the default view of the controller's current tab table.
        /// </summary>
        protected void grdDetail_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            (source as RadGrid).DataSource = this.controller.TheScanTabView.DefaultView;
        }

        /// <summary>
        /// The clicked tab's value becomes the controller's filter before the reload; reversing the
        /// order would bind the previous tab's rows.
        /// </summary>
        protected void SeverityTabStrip_TabClick(object sender, RadTabStripEventArgs e)
        {
            controller.SelectedTabText = e.Tab.Value;
            controller.ReloadView();
            PopulateDetailedGrid();
        }

        /// <summary>
        /// Reclassification is offered only on the "Undetectable" tab and only when no row in the
        /// current view has ResultStatus "Rules Applied"; for example, five rows on that tab with
        /// none marked "Rules Applied" turn on multi-row selection, the selection column, the
        /// button and the dropdown, while any other tab turns all of them off.
        /// </summary>
        protected void ShowReclassify()
        {
            bool showReclassify = false;
            if (controller.SelectedTabText == "Undetectable")
            {
                //check if any file 
                var iscount = controller.TheScanTabView.AsEnumerable().Any(f => f.Field<string>("ResultStatus") == "Rules Applied");

                if (!iscount)
                {
                    showReclassify = true;
                }
            }

            grdDetail.AllowMultiRowSelection = showReclassify;

            if (showReclassify)
            {
                grdDetail.MasterTableView.Columns.FindByUniqueName("ClientSelectColumn").Visible = true;
            }
            else
            {
                grdDetail.MasterTableView.Columns.FindByUniqueName("ClientSelectColumn").Visible = false;
            }
            // Before the command item is created these controls are null, so only the grid
            // settings above take effect.
            if ((btnReclassify != null) && (drpReclassify != null))
            {
                btnReclassify.Visible = showReclassify;
                drpReclassify.Visible = showReclassify;
                EnableReclassify();
            }
        }

        /// <summary>
        /// The button is enabled only while at least one row is selected; the dropdown is always
        /// enabled.
        /// </summary>
        protected void EnableReclassify()
        {
            if ((btnReclassify != null) && (drpReclassify != null))
            {
                btnReclassify.Enabled = (grdDetail.SelectedItems.Count > 0) ? true : false;
                drpReclassify.Enabled = true;
            }
        }

        /// <summary>
        /// Paging needs no rebinding here because the grid pulls its data through
        /// grdDetail_NeedDataSource; only the update panel is refreshed.
        /// </summary>
        protected void grdDetail_PageSizeChanged(object sender, GridPageSizeChangedEventArgs e)
        {
            this.updgrd.Update();
        }

        protected void grdDetail_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            this.updgrd.Update();
        }

        /// <summary>
        /// The search text is stored on the controller and applied on reload; the tab filter set
        /// earlier stays in force.
        /// </summary>
        protected void btnSearch_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            controller.SearchText = txtSearch.Text;
            controller.ReloadView();
            PopulateDetailedGrid();
        }

        protected void btnExportResults_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The command item holds the reclassify controls, so they are captured here each time it
        /// is created; their visibility is then set and the tab counts rebuilt.
        /// </summary>
        protected void grdDetail_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item.ItemType == GridItemType.CommandItem)
            {
                btnReclassify = e.Item.FindControl("btnReclassify") as RadButton;
                drpReclassify = e.Item.FindControl("drpReclassify") as RadDropDownList;
                ShowReclassify();
                PopulateTabStrip();
            }
        }

        /// <summary>
        /// The export type dropdown is found in the same naming container as the clicked button; an
        /// empty selection shows an error and stops before anything changes.
        /// </summary>
        protected void btnExport_Click(object source, EventArgs e)
        {
            xcDropDownList drp = ((xcButton)source).NamingContainer.FindControl("drpExportType") as xcDropDownList;

            string ExportType = drp.SelectedValue;
            if (string.IsNullOrEmpty(ExportType))
            {
                MenuCommon.ShowMessage(btnClear, "", "Please select an Export type", updMain, MsgImageType.Error);
                return;
            }

            // For the export the selection column is hidden and SeverityLevel is shown, then the
            // controller reloads through ReloadViewAll and the grid is rebound before the export
            // settings are applied.
            grdDetail.MasterTableView.Columns.FindByUniqueName("ClientSelectColumn").Display = false;
            grdDetail.MasterTableView.Columns.FindByUniqueName("SeverityLevel").Display = true;
            controller.ReloadViewAll();
            PopulateGridForExport();


            grdDetail.ExportSettings.ExportOnlyData = true;
            // IgnorePaging exports every row rather than only the current page, and the file is
            // named after the displayed scan name.
            grdDetail.ExportSettings.IgnorePaging = true;
            grdDetail.ExportSettings.OpenInNewWindow = true;
            grdDetail.ExportSettings.FileName = txtScanName.Text;
            grdDetail.MasterTableView.UseAllDataFields = true;
            grdDetail.ExcelExportColWidths = new List<int>();
            grdDetail.ExportHeaderRow = new List<string>();
            // "xml" exports ExcelML and "xls" exports Biff, both with fixed column widths and two
            // header rows; "pdf" uses a 300mm by 600mm page with the scan name and date in the
            // header; any other value sets up the grid but exports nothing.
            switch (ExportType)
            {
                case "xml":
                case "xls":
                    grdDetail.ExportSettings.Excel.FileExtension = ExportType;
                    grdDetail.ExportSettings.Excel.Format =
                        (ExportType == "xml" ? GridExcelExportFormat.ExcelML : GridExcelExportFormat.Biff);
                    grdDetail.ExcelExportColWidths = SetExcelBiffColumnWdidths();
                    grdDetail.ExportHeaderRow = SetExportHeaderRows();
                    grdDetail.MasterTableView.ExportToExcel();
                    break;

                case "pdf":
                    grdDetail.IsExportPDF = true;
                    grdDetail.ExportSettings.Pdf.PageHeight = Unit.Parse("300mm");
                    grdDetail.ExportSettings.Pdf.PageWidth = Unit.Parse("600mm");
                    grdDetail.ExportSettings.Pdf.PageHeader.MiddleCell.Text = lblScanName.Text + ": " + txtScanName.Text;
                    grdDetail.ExportSettings.Pdf.PageHeader.MiddleCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Center;
                    grdDetail.ExportSettings.Pdf.PageHeader.RightCell.Text = lblScanDate.Text + ": " + txtScanDate.Text;
                    grdDetail.ExportSettings.Pdf.PageHeader.RightCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Center;
                    grdDetail.PDFExportColWidths = SetPDFBiffColumnWdidths();
                    grdDetail.MasterTableView.ExportToPdf();
                    break;
                default:
                    break;
            }
            // Clears the dropdown's selection; SelectedItem cannot be null here because an empty
            // value already returned above.
            drp.SelectedItem.Selected = false;
        }

        /// <summary>
        /// Returns four fixed widths in this order: 50, 100, 50, 50.
        /// </summary>
        protected List<int> SetExcelBiffColumnWdidths()
        {
            List<int> colwidths = new List<int>();
            colwidths.Add(50);
            colwidths.Add(100);
            colwidths.Add(50);
            colwidths.Add(50);

            return colwidths;
        }

        /// <summary>
        /// Produces one width per displayed column in column order, so it reflects the display
        /// changes made in btnExport_Click before it is called.
        /// </summary>
        protected List<int> SetPDFBiffColumnWdidths()
        {
            List<int> colwidths = new List<int>();
            foreach (GridColumn col in grdDetail.MasterTableView.Columns)
            {
                if (!col.Display) continue;
                // Each visible column's width is the longest string in that column of the current
                // tab view, e.g. values of length 12, 40 and 7 give a width of 40. This assumes
                // every visible column's unique name is also a field in the table. An empty
                // view gives a width of 0.
                int maxlength = controller.TheScanTabView.AsEnumerable().Select(x => Convert.ToString(x[col.UniqueName]).Length).DefaultIfEmpty(0).Max();
                colwidths.Add(maxlength);
            }
            return colwidths;

        }

        /// <summary>
        /// Builds two header lines in the form "label: value", one for the scan name and one for
        /// the scan date.
        /// </summary>
        protected List<string> SetExportHeaderRows()
        {
            List<string> headerRow = new List<string>() { lblScanName.Text + ": " + txtScanName.Text,
                lblScanDate.Text + ": " + txtScanDate.Text };
            return headerRow;
        }

        /// <summary>
        /// For each data row the first control in the URL cell must be a HyperLink or the cast
        /// throws; its text and target come from the row's URL field and it opens in a new window.
        /// </summary>
        protected void grdDetail_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                HyperLink urlLink = (HyperLink)((GridDataItem)e.Item)["URL"].Controls[0];
                urlLink.ToolTip = xcAdminResources.BrowseToListOrFile;
                DataRowView drv = (DataRowView)((GridDataItem)e.Item).DataItem;

                urlLink.Text = drv["URL"].ToString();
                urlLink.Target = "_blank";
                urlLink.NavigateUrl = drv["URL"].ToString();
            }
        }

        /// <summary>
        /// Builds one reclassify record per selected row from that row's cell text, with the new
        /// severity taken from the dropdown's selected text; a row whose cells cannot be read is
        /// dropped by the empty catch and the others go on.
        /// </summary>
        protected void grdDetail_ItemCommand(object source, GridCommandEventArgs e)
        {
            string commandName = e.CommandName;
            if (commandName == "Reclassify")
            {
                if (grdDetail.SelectedItems.Count > 0)
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    List<PIIReclassifyDetails> items = new List<PIIReclassifyDetails>();
                    foreach (GridDataItem dataItem in grdDetail.SelectedItems)
                    {
                        try
                        {
                            Dictionary<string, string> newValues = new Dictionary<string, string>();
                            dataItem.OwnerTableView.ExtractValuesFromItem(newValues, dataItem);
                            PIIReclassifyDetails i = new PIIReclassifyDetails();
                            i.cpDocPiiReturnId = ((GridEditableItem)dataItem)["cpDocPiiReturnId"].Text;
                            i.cpPiiSubmissionId = ((GridEditableItem)dataItem)["cpPiiSubmissionId"].Text;
                            i.cpDocPiiSubmissionId = ((GridEditableItem)dataItem)["cpDocPiiSubmissionId"].Text;
                            i.priorSeverityLevel = ((GridEditableItem)dataItem)["SeverityLevel"].Text;
                            i.cpDocPiiId = ((GridEditableItem)dataItem)["cpDocPiiID"].Text;
                            i.createdBy = ((GridEditableItem)dataItem)["CreatedBy"].Text;
                            i.severityLevel = drpReclassify.SelectedItem.Text;
                            items.Add(i);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    bool UpdateSynonym = false;
                    List<PIIReclassifyDetails> itemsToReclassify = new List<PIIReclassifyDetails>();
                    // The controller returns the records to reclassify and sets UpdateSynonym;
                    // when it is true, a startup script calls ReclassificationAlert() in the
                    // browser once the response loads.
                    itemsToReclassify = controller.CheckReclassificationState(items, out UpdateSynonym);
                    if (UpdateSynonym)
                    {
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "reclassify", "ReclassificationAlert()", true);
                    }
                    controller.ReclassifyItems(drpReclassify.SelectedItem.Text, itemsToReclassify);
                    // The tabs are rebuilt so their counts reflect the new severities, and
                    // clearing DataSource before Rebind makes the grid fetch fresh rows through
                    // grdDetail_NeedDataSource.
                    PopulateTabStrip();
                    this.grdDetail.DataSource = null;
                    grdDetail.Rebind();
                    this.updgrd.Update();
                }
            }
        }

        /// <summary>
        /// Clears both the search box and the controller's search text, then reloads and rebinds,
        /// so only the current tab filter remains.
        /// </summary>
        protected void btnClear_Click(object sender, EventArgs e)
        {
            txtSearch.Text = "";
            controller.SearchText = "";
            controller.ReloadView();
            PopulateDetailedGrid();
        }


        #endregion
    }
}
