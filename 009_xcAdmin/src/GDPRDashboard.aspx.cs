/*
 * Code-behind for a GDPR compliance dashboard page that shows four count tiles, a monthly column
 * chart of scanned versus sensitive files, a donut chart of site coverage and a governance policy
 * grid. Page_Init creates the DashboardMainCtrlr that every later step reads from, so it must run
 * before Page_Load, which passes the postback flag to the controller's InitializeView. On a first
 * request InitControls sets titles and help and fills the tiles and both charts, while the grid
 * loads through its NeedDataSource event. When the controller reports TestMode, fixed sample
 * numbers replace the controller's queries. A static web method returns tile data from a list
 * shared by all requests.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;

using Telerik.Web.UI;
using Belvovan.SPAccessAdmin;
using cpLicensing;
using cpPresenter.IView;
using cpPresenter.Presenter;
using System.Web.Services;
using System.Drawing;
using Resources;

namespace xcAdmin
{
    public partial class GDPRDashboard : Belvovan.Lib.xcPage, IDashboardMainView
    {
        /// <summary>
        /// Static, so one value is shared by every request in the application and is overwritten by
        /// each Page_Init.
        /// </summary>
        private static string FarmId = "";

        #region Members
        /// <summary>
        /// Created in Page_Init; every data method on this page reads through it, so none of them
        /// may run before Page_Init.
        /// </summary>
        private DashboardMainCtrlr ctrlr;

        /// <summary>
        /// Static list shared across all users and requests; GetTileData reads it by position.
        /// </summary>
        private static List<LiveNewsTileData> dataItems = new List<LiveNewsTileData>();


        /// <summary>
        /// Returns the designer's typed Master, so SetTitle and SetHelp can be called without a
        /// cast.
        /// </summary>
        protected xcAdminAction MasterPage
        {
            get { return Master; }
        }

        private List<int> TileCaptions { get; set; }

        /// <summary>
        /// Another name for the controller's TestMode, used by the grid's data source handler.
        /// </summary>
        private bool FillWithTestData
        {
            get { return ctrlr.TestMode; }
        }
        #endregion

        /// <summary>
        /// Page web method called from script; it needs no page instance, so it can use only static
        /// state such as dataItems.
        /// </summary>
        [WebMethod]
        public static LiveNewsTileData GetTileData(object context)
        {
            LiveNewsTileData tileData = new LiveNewsTileData();
            int index = 0;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    if (context != null)
                    {
                        // The script payload arrives as a name/value dictionary, and its "Value"
                        // entry must be a numeric string.
                        IDictionary<string, object> @params = (IDictionary<string, object>)context;

                        // For example, a Value of "2" makes index 2; if the parse throws, the
                        // empty catch leaves index at 0.
                        index = int.Parse((string)@params["Value"]);

                        // Every case is empty, so the chosen tile depends only on index.
                        switch (index)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                        }
                    }
                });
            }
            catch { }

            // The lookup sits outside the try, so an index outside dataItems raises an exception
            // to the caller instead of being swallowed.
            return dataItems[index];
        }

        #region PageBehavior

        protected void Page_Load(object sender, EventArgs e)
        {

            Logic.MenuCommon.PageLoad(this, false);
            
            // Runs on every request, including postbacks; the controller gets the postback flag so
            // first-load work can be skipped.
            ctrlr.InitializeView(Page.IsPostBack);
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // Application setup is done before the controller is built, since the controller is
            // created right after it.
            Logic.MenuCommon.InitializeApplicationOnBegin();

            ctrlr = new DashboardMainCtrlr(this);

            FarmId = ctrlr.GetFarmId;
        }

        /// <summary>
        /// Titles, tiles and charts are filled only on the first request; the O365 block below runs
        /// on every request.
        /// </summary>
        public void InitControls(bool IsPostBack)
        {
            if (!IsPostBack)
            {
                Title = "ControlPoint Dashboard for GDPR Compliance";
                MasterPage.SetTitle("ControlPoint Dashboard for GDPR Compliance");
                MasterPage.SetHelp(Help.GDPRDashboard);
                lblManageGovPolicyTitle.Text = WizardQuestions.ManageGovPolicyTitle;
                lnkHelp.Text = "Governance Policy Manager Quick Start Guide";
                lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + Help.xcGovernancePolicy + "');";
                LoadTileCaptions();

                LoadSensitiveScanChart();
                LoadSensitiveDonutChart();
            }

            // O365 farms hide the governance policy grid together with its title and help link;
            // NeedDataSource also gives the grid no data in that case unless test mode is on.
            if(ctrlr.IsO365)
            {
                grdGovPolicy.Visible = false;
                lblManageGovPolicyTitle.Visible = false;
                lnkHelp.Visible = false;
            }
        }
        #endregion PageBehavior

        /// <summary>
        /// Each item's index equals its position in the list, which is how a numeric index picks a
        /// tile.
        /// </summary>
        private List<LiveNewsTileData> GetLiveTileData()
        {
            List<LiveNewsTileData> tileData = new List<LiveNewsTileData>();

            if (ctrlr.TestMode)
            {
                tileData = new List<LiveNewsTileData>() {   new LiveNewsTileData() { index = 0, caption = "8,155", title = "Number of Site Collections", imageName = "liveTile1.png" },
                                                            new LiveNewsTileData() { index = 1, caption = "28",    title = "Number of Active PII Audit Reports", imageName = "liveTile2.png" }, 
                                                            new LiveNewsTileData() { index = 2, caption = "81",    title = "Sites with Auditing Enabled",   imageName = "liveTile3.png" }, 
                                                            new LiveNewsTileData() { index = 3, caption = "12",    title = "Anomalous Events Detected",     imageName = "liveTile4.png" }    };
            }
            else
            {
                tileData = new List<LiveNewsTileData>() {   new LiveNewsTileData() { index = 0, caption = ctrlr.NumberOfSiteCollections.ToString(),   title = "Number of Site Collections",   imageName = "liveTile1.png" },
                                                            new LiveNewsTileData() { index = 1, caption = ctrlr.GetNumberOfPIIAudit().ToString(),               title = "Number of Active PII Audit Reports",   imageName = "liveTile2.png" },
                                                            new LiveNewsTileData() { index = 2, caption = ctrlr.GetPercentofSiteWithAuditing().ToString(),      title = "Sites with Auditing Enabled",   imageName = "liveTile3.png" },
                                                            new LiveNewsTileData() { index = 3, caption = ctrlr.GetNumberofAnomalousEvents().ToString(),        title = "Anomalous Events Detected", imageName = "liveTile4.png" }  };
            }

            return tileData;
        }
        #region Dashboard Data

        /// <summary>
        /// Four numbers fill the four tile labels in a fixed order: site collections, PII audit
        /// reports, percent of sites with auditing, and anomalous events.
        /// </summary>
        private void LoadTileCaptions()
        {
            List<int> captions = new List<int>();

            if (ctrlr.TestMode)
            {
                captions = new List<int>() { 323, 120, 135, 75 };
            }
            else
            {
                // Convert.ToInt32 turns the auditing percentage into a whole number so all four
                // values fit one int list.
                captions = new List<int>() { ctrlr.NumberOfSiteCollections,
                                             ctrlr.GetNumberOfPIIAudit(),
                                             Convert.ToInt32(ctrlr.GetPercentofSiteWithAuditing()),
                                             ctrlr.GetNumberofAnomalousEvents()
                                           };
            }

            lblTileCaption1.Text = captions[0].ToString();
            lblTileCaption2.Text = captions[1].ToString();
            // Only the third tile gets a percent sign; in test mode it shows "135%".
            lblTileCaption3.Text = string.Format("{0}%", captions[2].ToString());
            lblTileCaption4.Text = captions[3].ToString();
        }
        #endregion

        #region Sensitive File Scan

        /// <summary>
        /// The chart's series refer to DataTable columns by name, so the table must have YearMonth,
        /// TotSensitive and TotScanned columns.
        /// </summary>
        public void LoadSensitiveScanChart()
        {
            DataTable dt = new DataTable();

            if (!ctrlr.TestMode)
            {
                dt = ctrlr.GetScannedData();
            }
            else
            {
               dt = GetScannedDataTemp();
            }

            // Clearing first keeps series from building up when the chart is loaded again.
            SensitiveObjectScan.PlotArea.Series.Clear();

            ColumnSeries sensitiveSeries = new ColumnSeries();
            sensitiveSeries.Name = "Total Sensitive";
            sensitiveSeries.DataFieldY = "TotSensitive";
            sensitiveSeries.Appearance.FillStyle.BackgroundColor = ColorTranslator.FromHtml("#666666");
            sensitiveSeries.TooltipsAppearance.BackgroundColor = ColorTranslator.FromHtml("#666666");
            sensitiveSeries.TooltipsAppearance.Color = Color.White;
            sensitiveSeries.TooltipsAppearance.DataFormatString = "{0} files";

            ColumnSeries scannedSeries = new ColumnSeries();
            scannedSeries.Name = "Total Scanned";
            scannedSeries.DataFieldY = "TotScanned";
            scannedSeries.Appearance.FillStyle.BackgroundColor = ColorTranslator.FromHtml("#00366C");
            scannedSeries.TooltipsAppearance.BackgroundColor = ColorTranslator.FromHtml("#00366C");
            scannedSeries.TooltipsAppearance.Color = Color.White;
            scannedSeries.TooltipsAppearance.DataFormatString = "{0} files";

            SensitiveObjectScan.PlotArea.Series.Add(sensitiveSeries);
            SensitiveObjectScan.PlotArea.Series.Add(scannedSeries);

            SensitiveObjectScan.PlotArea.XAxis.Items.Clear();
            SensitiveObjectScan.PlotArea.XAxis.DataLabelsField = "YearMonth";

            // These defaults set the Y axis when the table has no rows.
            int MaxAxis = 500000;
            int MajorUnit = 100000;

            if(dt.Rows.Count>0)
            { 
                // The (int) cast needs each cell to hold a boxed int; a DBNull or another numeric
                // type would throw.
                int totSensitive = dt.Rows.Cast<DataRow>().Max(row => (int)(row["TotSensitive"]));
                int totScanned = dt.Rows.Cast<DataRow>().Max(row => (int)(row["TotScanned"]));

                MaxAxis = totSensitive>totScanned ? totSensitive : totScanned;

                // Rounds the larger maximum up to the next multiple of 100, always leaving
                // headroom: 1234 becomes 1300, an exact 1200 also becomes 1300, and 0 becomes 100.
                int rem = MaxAxis % 100;
                if (rem == 0)
                {
                    MaxAxis = MaxAxis + 100;
                }
                else
                {
                    MaxAxis = MaxAxis + (100 - rem);
                }

                // Five steps span the axis; 1300 gives a step of 260.
                MajorUnit = MaxAxis / 5;
            }

            SensitiveObjectScan.PlotArea.YAxis.MaxValue = MaxAxis;
            SensitiveObjectScan.PlotArea.YAxis.Step = MajorUnit;

            SensitiveObjectScan.DataSource = dt;
        }

        protected DataTable GetScannedDataTemp()
        {
            DataTable resultsTable = new DataTable("ScannedFilesByMonth");

            // create the columns
            resultsTable.Columns.Add("YearMonth", typeof(DateTime));
            resultsTable.Columns.Add("TotSensitive", typeof(int));
            resultsTable.Columns.Add("TotScanned", typeof(int));

            // Starts from the last day of the current month.
            DateTime currMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

            List<DateTime> dates = new List<DateTime>() { currMonth };

            // The loop walks back one month at a time and stops once it has 8 dates: the current
            // month and the seven before it. AddMonths keeps the day only if it exists, so after
            // passing February the later dates fall on the 28th or 29th, not on month ends.
            for (var date = currMonth; date <= currMonth; date = date.AddMonths(-1))
            {
                if (!dates.Contains(date))
                    dates.Add(date);

                if (dates.Count >= 8) //stop after 8 months
                    break;
            }

            // The table is still empty here, so Except keeps all 8 dates.
            foreach (var date in dates.Except(resultsTable.Rows.Cast<DataRow>().Select(row => (DateTime)row["YearMonth"])))
            {
                //these are temp values to display the chart. 
                int totSensitive = date.Month * 25;
                // Sample values grow with the month number: December gives 300 sensitive and 360
                // scanned.
                int totScanned = date.Month * 30;
                
                resultsTable.Rows.Add(new object[] { date, totSensitive, totScanned });
            }

            // Sorts oldest first so the X axis runs forward in time; CopyToDataTable returns a new
            // table with the same columns.
            return resultsTable.Rows.Cast<DataRow>().OrderBy(row => (DateTime)row["YearMonth"]).CopyToDataTable();
        }
        #endregion SensitiveFileScan

        #region Donut Chart
        /// <summary>
        /// Builds the three donut slices, which are scan-only sites, sites with scans plus policies
        /// or jobs, and the rest, then binds them to the chart.
        /// </summary>
        public void LoadSensitiveDonutChart()
        {
            DonutChartData donutData = new DonutChartData();

            if (ctrlr.TestMode)
            {
                // The test values work out to 13300/323 ≈ 41.18 and 15300/323 ≈ 47.37. After
                // rounding they are 41 and 47, which leaves 12 for the rest.
                donutData.percentSitesWithScan = (Convert.ToDecimal(133) * 100 / Convert.ToDecimal(323)); //Sites With Scans (Any Scan) 
                donutData.percentScansPlusJobs = (Convert.ToDecimal(153) * 100 / Convert.ToDecimal(323)); //Scan + Polocies & Jobs + Only Jobs
                donutData.percentSitesWithScan = Math.Round(donutData.percentSitesWithScan, 0);
                donutData.percentScansPlusJobs = Math.Round(donutData.percentScansPlusJobs, 0);
                donutData.percentRestOfDonut = 100 - (donutData.percentSitesWithScan + donutData.percentScansPlusJobs);
            }
            else
            {
                donutData = GetDonotChartData();
            }
            
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            // The columns are created without a type, so they use DataColumn's default string type
            // and the decimal values are stored as text.
            dt.Columns.Add(new DataColumn("PieValue"));
            dt.Columns.Add(new DataColumn("PieName"));
            dt.Columns.Add(new DataColumn("PieColor"));

            SensitiveDonutChart.PlotArea.Series.Clear();

            DonutSeries donutSeries = new DonutSeries();
            donutSeries.HoleSize = 40;
            donutSeries.LabelsAppearance.TextStyle.Color = Color.White;
            donutSeries.LabelsAppearance.Position = Telerik.Web.UI.HtmlChart.PieLabelsPosition.InsideEnd;
            // Kendo-style client templates read PieValue from each bound row, so the column name
            // here must match the DataTable.
            donutSeries.LabelsAppearance.ClientTemplate = "#=dataItem.PieValue#%";

            donutSeries.TooltipsAppearance.Color = Color.White;
            donutSeries.TooltipsAppearance.ClientTemplate = "#=dataItem.PieValue#% #=dataItem.PieName# ";
            donutSeries.DataFieldY = "PieValue";
            donutSeries.ColorField = "PieColor";
            donutSeries.NameField = "PieName";

            SensitiveDonutChart.PlotArea.Series.Add(donutSeries);
            // The hole shows the scans-plus-jobs share, the second slice, for example "47%" in
            // test mode.
            lblDonutHole.Text = string.Format("{0}%", donutData.percentScansPlusJobs);


            // Populate datatable with data
            dt.Rows.Add(donutData.percentSitesWithScan, "of all sites have only SCM scans", "#0072CE");
            dt.Rows.Add(donutData.percentScansPlusJobs, "of all sites have SCM scans plus Policys and Scheduled Jobs", "#62B5E5");
            dt.Rows.Add(donutData.percentRestOfDonut, "of all sites without SCM", "#00366C");

            ds.Tables.Add(dt);

            SensitiveDonutChart.DataSource = ds;
            SensitiveDonutChart.DataBind();

        }

        /// <summary>
        /// Gathers site counts from the controller and turns them into whole-number percentages of
        /// all site collections.
        /// </summary>
        protected DonutChartData GetDonotChartData()
        {
            DonutChartData donutData = new DonutChartData();

            donutData.TotalSites = ctrlr.NumberOfSiteCollections;
            donutData.TotalSitesWithCA = ctrlr.SitesWithCAScansOnly();
            donutData.TotalSitesWithCAPoliciesWithJobs = ctrlr.GetNumberOfSitePoliciesandJobsWithoutScan();
            int totalSitesCA_CAPolicyResult = ctrlr.GetNumberOfSitePoliciesandJobsWithScan();
            int totalSitesCA_CAPolicyJobs = 0;

            // The "plus jobs" slice is the sum of sites with a scan plus policies or jobs and sites
            // with policies or jobs but no scan; scan-only sites are the first slice, so the three
            // slices do not overlap.
            totalSitesCA_CAPolicyJobs = totalSitesCA_CAPolicyResult + donutData.TotalSitesWithCAPoliciesWithJobs;

            // These are int divisions that truncate before Math.Round runs, so the rounding
            // changes nothing. For example, 133 of 323 sites gives 13300/323 = 41, and a zero site
            // total gives 0 instead of a divide-by-zero.
            donutData.percentSitesWithScan = (donutData.TotalSites == 0) ? 0 : ((donutData.TotalSitesWithCA * 100) / donutData.TotalSites);
            donutData.percentScansPlusJobs = (donutData.TotalSites == 0) ? 0 :((totalSitesCA_CAPolicyJobs * 100) / donutData.TotalSites);

            donutData.percentSitesWithScan = Math.Round(donutData.percentSitesWithScan, 0);
            donutData.percentScansPlusJobs = Math.Round(donutData.percentScansPlusJobs, 0);
            // As in the test branch, the remainder subtracts both shares.
            // When both shares are 0 the remainder is also 0, so with no data all three slices are
            // 0.
            donutData.percentRestOfDonut = ((donutData.percentSitesWithScan + donutData.percentScansPlusJobs) == 0) ? 0 : (100 - (donutData.percentSitesWithScan + donutData.percentScansPlusJobs));

            return donutData;
        }

        #endregion

        #region GovernancePolicyGrid

        /// <summary>
        /// With test data on, the grid is filled even for O365. With it off, O365 farms get no data
        /// source.
        /// </summary>
        protected void grdGovPolicy_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            if (FillWithTestData)
            {
                grdGovPolicy.DataSource = ctrlr.LoadGovernancePolicyTable();
            }
            else
            {
                if (!ctrlr.IsO365 )
                {
                    grdGovPolicy.DataSource = ctrlr.LoadGovernancePoliciesGrid();
                }
            }
        }

        /// <summary>
        /// Replaces the grid's built-in sort with a cycle on the clicked column. A new column
        /// starts Descending, then goes to Ascending, then None, then back to Descending.
        /// </summary>
        protected void grdGovPolicy_SortCommand(object source, GridSortCommandEventArgs e)
        {
            GridTableView gridTableView = e.Item.OwnerTableView;
            // Cancelling stops the grid from also running its own sort change on the same click.
            e.Canceled = true;
            GridSortExpression newSortExpr = new GridSortExpression();
            newSortExpr.FieldName = e.SortExpression;
            if (gridTableView.SortExpressions.Count == 0 || gridTableView.SortExpressions[0].FieldName != e.SortExpression)
            {
                newSortExpr.SortOrder = GridSortOrder.Descending;
            }
            else if (gridTableView.SortExpressions[0].SortOrder == GridSortOrder.Descending)
            {
                newSortExpr.SortOrder = GridSortOrder.Ascending;
            }
            else if (gridTableView.SortExpressions[0].SortOrder == GridSortOrder.Ascending)
            {
                newSortExpr.SortOrder = GridSortOrder.None;
            }
            else if (gridTableView.SortExpressions[0].SortOrder == GridSortOrder.None)
            {
                newSortExpr.SortOrder = GridSortOrder.Descending;
            }

            gridTableView.SortExpressions.AddSortExpression(newSortExpr);

            // Rebinding raises NeedDataSource again with the new sort, and updating the panel
            // sends the refreshed grid back in the partial postback.
            gridTableView.Rebind();
            updWizardPolicy.Update();
        }

        #endregion
    }
}

namespace xcAdmin
{
    /// <summary>
    /// Marked for data-contract serialization as the return type of GetTileData. The lower-case
    /// property names are the member names it uses.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class LiveNewsTileData
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int index { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string caption { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string title { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string imageName { get; set; }
    }

    /// <summary>
    /// Holds both raw site counts and rounded percentages. Only the three percent properties are
    /// bound into the donut, and the TestMode branch sets just those.
    /// </summary>
    public class DonutChartData
    {
        public int TotalSites { get; set; }
        public int TotalSitesWithCA { get; set; }
        public int TotalSitesWithCAPoliciesWithJobs { get; set; }
        public decimal percentSitesWithScan { get; set; }
        public decimal percentScansPlusJobs { get; set; }
        public decimal percentRestOfDonut { get; set; }
    }
}
