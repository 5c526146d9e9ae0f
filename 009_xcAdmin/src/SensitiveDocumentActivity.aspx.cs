/*
 * Drives a report page showing activity on sensitive documents as a severity line chart, three
 * paged grids (files, users, activity), four counter tiles and a grid export. The page is a
 * passive view: Page_Init builds the controller from the factory with this page as its argument,
 * and afterwards the page only raises events carrying the date range, severity, selection scope
 * and paging or sorting data. Data comes back through the public Load methods and the counter and
 * total properties. Those values, the stored range and the active tab live in ViewState between
 * postbacks. Page_Init must run first, then Page_Load, then Refresh, tab, sort and export
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Web.UI;
using Telerik.Web.UI.HtmlChart;

using Belvovan.Core.Logic.SensitiveActivity;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using Belvovan.CommonCore.Export;
using Belvovan.Core.Logic;
using Belvovan.Lib;

using galsaRio.Logic;
using galsaRio.Reports;

using cpPresenter.Presenter;
using cpPresenter.IView;
using cpPresenter.Events;

using AE= Belvovan.CommonCore;
using AExport= Belvovan.CommonCore.Export;
using Entities = Belvovan.Core.Logic.SensitiveActivity.Entities;

namespace xcAdmin
{
    public partial class SensitiveDocumentActivity : Belvovan.Lib.xcPage, ISensitiveActivityView, AE.xcIView
    {
        /// <summary>
        /// Created in Page_Init by passing this page to the factory, so it exists before Page_Load
        /// raises any event.
        /// </summary>
        xcSensitiveActivityCtrl _control;

        /// <summary>
        /// Labels for the export's "Filter By" parameter, chosen by GetPriority.
        /// </summary>
        private const string SEVERE = "Severe Only";
        private const string MODERATE = "Moderate or Severe";
        private const string MILD = "Mild or Greater";

        /// <summary>
        /// Snapshot of the chart's series as declared in markup, kept in Properties so hidden
        /// series can be restored. When nothing is stored the getter returns a new empty list each
        /// time, so adding to that list stores nothing; only the private setter saves a list.
        /// </summary>
        public List<LineSeries> LineSeries
        { 
            get 
            {
                if (Properties["LineSeries"] == null) return new List<LineSeries>();
                return (List<LineSeries>)Properties["LineSeries"];
            }
            private set { Properties["LineSeries"] = value; }
        }

       #region Page Events

        /// <summary>
        /// Typed access to the master page through the designer's Master property.
        /// </summary>
        protected xcAdminAction MasterPage
        {
            get
            {
                return this.Master;
            }
        }

        /// <summary>
        /// Runs on every request; the block below runs only on the first GET.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Shared menu setup runs on postbacks too, ahead of any of this page's own work.
            Logic.MenuCommon.PageLoad(this, false);

            if (!IsPostBack)
            {
                MasterPage.SetTitle("Sensitive Document Activity");
                MasterPage.SetHelp(Resources.Help.SensitiveDocumentActivity);

                RadAjaxPanelBase.EnableAJAX = true;

                // Default range is the last 30 days: start at midnight 30 days back, end at
                // 23:59:59 today.
                StartDatePicker.SelectedDate = DateTime.Now.Date.AddDays(-30);
                EndDatePicker.SelectedDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                // The StartDate and EndDate getters unbox without a null check, so both are seeded
                // with default(DateTime) before anything reads them.
                StartDate = new DateTime();
                EndDate = new DateTime();

                // The Selection setter also writes the selection to the cache under key "R".
                this.Selection = Logic.MenuCommon.GetSelection((xcPage)this.Page);

                // The first load always asks for Severe activity, whatever the dropdown shows,
                // over the range the pickers were just set to.
                OnLoadLastScanDataEvent();
                OnLoadSensitiveAuditActivitiesEvent(Entities.SeverityLevel.Severe, GetNewStartDate(), GetNewEndDate(), this.Selection);
                MultiView1.SetActiveView(ViewChart);
                UpdateCounters();

                // The header link and icon show only the first selected node; with no selection
                // they are left as in markup.
                if (this.Selection != null && this.Selection.Count != 0)
                {
                    SelectionReference.InnerText = this.Selection[0].url;
                    selectionIcon.Src = GetSelectionIcon(this.Selection[0]);
                }

                // Export stays hidden because the chart tab is active; only the grid tabs enable
                // it.
                DisableExportControls();
            }

            // Refreshes the tiles on every request, so on the first load they are written twice,
            // the second time after the load events.
            UpdateCounters();

            HiddenColumn();
        }

        /// <summary>
        /// Maps a severity name to its export label. Matching is exact and case-sensitive: only
        /// "Severe" and "Moderate" have their own labels, and any other string, null included, gets
        /// MILD.
        /// </summary>
        private string GetPriority(string level)
        {
            switch (level)
            {
                case "Severe":
                    level = SEVERE;
                    break;
                case "Moderate":
                    level = MODERATE;
                    break;
                default:
                    level = MILD;
                    break;
            }

            return level;
        }

        /// <summary>
        /// Walks every node in Selection, filling in a missing image from its node type, and
        /// returns the image of the last node, not of treeNode. The filled images are written back
        /// onto the selection nodes. Any exception is logged under "SDAR" and the result so far is
        /// returned, which is empty if the failure came before the first node.
        /// </summary>
        private string GetSelectionIcon(PTTreeNode treeNode)
        {
            string result = string.Empty;

            var currentSelection = this.Selection;
            Logic.TreeNavigation homePage = new Logic.TreeNavigation(this);
            try
            {
                foreach (PTTreeNode node in currentSelection)
                {
                    if (String.IsNullOrEmpty(node.image))
                        node.image = homePage.getImagebyType(node.type);

                    result = node.image;
                }
                
            }
            catch (Exception ex)
            {
                LogError(ex, this.SessionId, "SDAR");
            }

            return result;
        }

        /// <summary>
        /// Copies the ViewState counters into the four tiles. A NumberDaysLastScan of -1 blanks the
        /// fourth tile and sets the literal to "DISABLED"; any other value, 0 included, is shown as
        /// a number.
        /// </summary>
        private void UpdateCounters()
        {
            TileOneValue.InnerHtml = LimitLabel(this.TotalSensitiveDocs);
            TileTwoValue.InnerHtml = LimitLabel(this.TotalSensitiveDocsAcceced);
            TileThreeValue.InnerHtml = LimitLabel(this.TotalUsersForSensitiveDocs);

            if (this.NumberDaysLastScan == -1)
            {
                TileFourValue.InnerHtml = "";
                lit.Text = "DISABLED";
            }
            else
                TileFourValue.InnerHtml = this.NumberDaysLastScan.ToString();
        }

        /// <summary>
        /// Shortens large counts for the tiles. Below 100000 the number prints as is; from 100000
        /// it is divided by 1000 with "K", from 1000000 by 1000000 with "M". It uses one en-US
        /// decimal and then strips ".0". Example: 123456 gives "123.5K", 100000 gives "100.0K" then
        /// "100K", 2500000 gives "2.5M".
        /// </summary>
        private string LimitLabel(int value)
        {

            if (value >= 100000)
            {
                double div = 1000;
                char unit = 'K';
                if (value >= 1000000)
                {
                    div = 1000000;
                    unit = 'M';
                }

                return String.Format("{0}{1}", (value / div).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")), unit).Replace(".0", "");
            }

            return value.ToString();
        }

        /// <summary>
        /// Hides key and link columns by setting Display to false, so they still exist in the grid
        /// but are not shown. The users grid has no names listed, so nothing is hidden there.
        /// </summary>
        private void HiddenColumn()
        {
            SetColumnDisplay(HiddenColumnFiles, this.RadGridFiles, false);
            SetColumnDisplay(HiddenColumnUsers, this.RadGridUsers, false);
            SetColumnDisplay(HiddenColumnActivity, this.RadGridActivity, false);
        }

        private void SetColumnDisplay(string[] columnNames, RadGrid rGrid, bool display)
        {
            foreach (string colName in columnNames)
            {
                GridColumn[] columns = rGrid.MasterTableView.AutoGeneratedColumns;
                if (columns != null)
                {
                    foreach (GridColumn column in columns)
                    {
                        if (column.UniqueName.Equals(colName))
                            column.Display = display;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Init runs before Load, so the controller exists before Page_Load raises the load events.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            Logic.MenuCommon.InitializeApplicationOnBegin();
            _control = FactoryController.CreateSensitiveActivityController(this);
        }

        /// <summary>
        /// Packs the request with the page sizes of all three grids, so one event can fill the
        /// first page of each. With no subscriber nothing happens; the handler is copied to a local
        /// first so it cannot become null between the check and the call.
        /// </summary>
        protected virtual void OnLoadSensitiveAuditActivitiesEvent(Entities.SeverityLevel severityLevel, DateTime startDate, DateTime endDate, List<PTTreeNode> selectedScope)
        {
            EventHandler<SensitiveAuditActivityEventArgs> handler = LoadSensitiveAuditActivitiesEvent;
            if (handler != null)
            {
                handler(this, new SensitiveAuditActivityEventArgs(severityLevel, startDate, endDate, selectedScope, this.RadGridFiles.PageSize, this.RadGridUsers.PageSize, this.RadGridActivity.PageSize));
            }
        }

        /// <summary>
        /// Asks for the last-scan data behind the counter tiles; does nothing when no one has
        /// subscribed.
        /// </summary>
        protected virtual void OnLoadLastScanDataEvent()
        {
            EventHandler handler = LoadLastScanDataEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads ViewState first and falls back to the shared cache under key "R" when ViewState
        /// has no entry. The setter always writes ViewState but updates the cache only for a
        /// non-null value, so assigning null makes later reads return the cached selection.
        /// </summary>
        public List<PTTreeNode> Selection
        {
            get {
                if (this.ViewState["Selection"] == null) {
                    return Logic.MenuCommon.GetSelectionFromCache((xcPage)this.Page, "R");
                }
          
                return (List<PTTreeNode>)this.ViewState["Selection"];
            }
            protected set { this.ViewState["Selection"] = value;

                if (value != null)
                {
                    Logic.MenuCommon.SaveSelection2Cache(value, (xcPage)this.Page, "R");
                }
            }
        }
        /// <summary>
        /// The counter properties below return 0 when ViewState has no entry, so UpdateCounters
        /// shows 0 until data arrives.
        /// </summary>
        public int TotalSensitiveDocs
        {
            get
            {
                return this.ViewState["TotalSensitiveDocs"] != null ? (int)this.ViewState["TotalSensitiveDocs"] : 0;
            }
            set
            {
                this.ViewState["TotalSensitiveDocs"] = value;
            }
        }
        public int TotalSensitiveDocsAcceced
        {
            get
            {
                return this.ViewState["TotalSensitiveDocsAcceced"] != null ? (int)this.ViewState["TotalSensitiveDocsAcceced"] : 0;
            }
            set
            {
                this.ViewState["TotalSensitiveDocsAcceced"] = value;
            }
        }
        public int TotalUsersForSensitiveDocs
        {
            get
            {
                return this.ViewState["TotalUsersForSensitiveDocs"] != null ? (int)this.ViewState["TotalUsersForSensitiveDocs"] : 0;
            }
            set
            {
                this.ViewState["TotalUsersForSensitiveDocs"] = value;
            }
        }
        /// <summary>
        /// UpdateCounters treats -1 as disabled scanning; when the entry is missing this reads 0,
        /// which is shown as a number.
        /// </summary>
        public int NumberDaysLastScan
        {
            get
            {
                return this.ViewState["NumberDaysLastScan"] != null ? (int)this.ViewState["NumberDaysLastScan"] : 0;
            }
            set
            {
                this.ViewState["NumberDaysLastScan"] = value;
            }
        }
        /// <summary>
        /// Defaults to Severe. RefreshClick restores the dropdown from it after a bad date range,
        /// and the export reports it as the filter.
        /// </summary>
        public Entities.SeverityLevel SelectedSeverityLevel
        {
            get
            {
                return this.ViewState["SelectedSeverityLevel"] != null ? (Entities.SeverityLevel)ViewState["SelectedSeverityLevel"] : Entities.SeverityLevel.Severe;
            }
            set { this.ViewState["SelectedSeverityLevel"] = value; }
        }
        /// <summary>
        /// No default: reading it before a value has been stored throws, which is why Page_Load
        /// seeds it on the first request.
        /// </summary>
        public DateTime StartDate
        {
            get { return (DateTime)this.ViewState["StartDate"]; }
            set { this.ViewState["StartDate"] = value; }
        }
        public DateTime EndDate
        {
            get { return (DateTime)this.ViewState["EndDate"]; }
            set { this.ViewState["EndDate"] = value; }
        }

        /// <summary>
        /// Sets the axis unit first because the boundary padding picks its matching rule from that
        /// unit. Then it snapshots the declared series once, clears the chart, and re-adds a subset
        /// chosen by the dropdown. Severe adds all three stored series, ModerateAndSevere the first
        /// two, MildAndGreater only the first. If the snapshot does not hold exactly three series,
        /// the chart is left with none.
        /// </summary>
        public void LoadActivityBySeverity(List<SensitiveActivityBySeverity> sensitiveActivityBySeverities, bool dataBind, DateTime startDate, DateTime endDate)
        {
            ModifyXaxisUnitStep(startDate, endDate);
            // BaseUnit.Value is safe here because ModifyXaxisUnitStep has just assigned the unit.
            AddZeroActivitiesAsRangeBoundary(ref sensitiveActivityBySeverities, startDate, endDate, this.LineChart.PlotArea.XAxis.BaseUnit.Value);

            if (this.LineSeries.Count == 0)
            {
                List<LineSeries> lineSeries = new List<LineSeries>();
                foreach (object item in this.LineChart.PlotArea.Series)
                {
                    lineSeries.Add(item as LineSeries);
                }
                this.LineSeries = lineSeries;
            }

            // Removes from the end so the remaining indexes stay valid while the list shrinks.
            for (int i = this.LineChart.PlotArea.Series.Count; i > 0; i--)
            {
                this.LineChart.PlotArea.Series.RemoveAt(i - 1);
            }
            
            // Uses the dropdown's current value, not SelectedSeverityLevel; Enum.Parse throws if
            // the value is not an enum name.
            Entities.SeverityLevel severityLevel = (Entities.SeverityLevel) Enum.Parse(typeof(Entities.SeverityLevel), this.SeverityLevel.SelectedValue);
            if (this.LineSeries.Count == 3)
            {
                switch (severityLevel)
                {
                    case Entities.SeverityLevel.Severe:
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[0]);
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[1]);
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[2]);
                        break;
                    case Entities.SeverityLevel.ModerateAndSevere:
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[0]);
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[1]);
                        break;
                    case Entities.SeverityLevel.MildAndGreater:
                        this.LineChart.PlotArea.Series.Add(this.LineSeries[0]);
                        break;
                }
            }

            this.LineChart.DataSource = sensitiveActivityBySeverities;

            // The data source is always replaced, but binding happens only when the caller asks,
            // so a later bind in the page cycle can pick it up instead.
            if (dataBind) this.LineChart.DataBind();
        }

        /// <summary>
        /// Picks the axis unit, label format and label step from the whole days in the range,
        /// truncated. Up to 50 days: hourly unit, day labels, step 2 above 25. Up to 200: hourly,
        /// day labels, step 14 above 150, else 7. Up to 1500: daily unit, month labels, step 2
        /// above 750. Beyond that: monthly unit, year labels, step 2 above 9100. Example: the
        /// default range runs about 30.99 days, which truncates to 30, giving hours with step 2. A
        /// negative range falls in the first branch.
        /// </summary>
        private void ModifyXaxisUnitStep(DateTime startDate, DateTime endDate)
        {
            int periodTime = (int)endDate.Subtract(startDate).TotalDays;

            if (periodTime <= 50)
            {
                this.LineChart.PlotArea.XAxis.BaseUnit = DateTimeBaseUnit.Hours;
                SetLineChartDateFormat(FormatDate.Day);
                if (periodTime > 25)
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 2;
                else
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 1;
            }
            else if (periodTime <= 200)
            {
                this.LineChart.PlotArea.XAxis.BaseUnit = DateTimeBaseUnit.Hours;

                SetLineChartDateFormat(FormatDate.Day);
                if (periodTime > 150)
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 14;
                else
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 7;
            }
            else if (periodTime <= 1500)
            {
                this.LineChart.PlotArea.XAxis.BaseUnit = DateTimeBaseUnit.Days;
                SetLineChartDateFormat(FormatDate.Month);
                if (periodTime > 750)
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 2;
                else
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 1;
            }
            else
            {
                this.LineChart.PlotArea.XAxis.BaseUnit = DateTimeBaseUnit.Months;
                SetLineChartDateFormat(FormatDate.Year);
                if (periodTime > 9100)
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 2;
                else
                    this.LineChart.PlotArea.XAxis.LabelsAppearance.Step = 1;
            }
        }

        /// <summary>
        /// Writes the format both to the hidden field, where page script can read it, and to the
        /// axis labels, so the two always match. "hh" is the 12-hour clock hour.
        /// </summary>
        private void SetLineChartDateFormat(FormatDate format)
        {
            string formatDate = string.Empty;

            switch (format)
            {
                case FormatDate.Year:
                    formatDate = "yyyy";
                    break;
                case FormatDate.Month:
                    formatDate = "MMM/yyyy";
                    break;
                case FormatDate.Day:
                    formatDate = "MMM/dd";
                    break;
                case FormatDate.Hour:
                    formatDate = "hh";
                    break;
                default:
                    formatDate = "MMM/dd";
                    break;
            }

            ChartDateFormatHiddenField.Value = formatDate;
            this.LineChart.PlotArea.XAxis.LabelsAppearance.DataFormatString = formatDate;
        }

        /// <summary>
        /// Appends a zero point at the start and the end of the range when no existing point shares
        /// that boundary's bucket. The bucket is the calendar day for Hours, the year and month for
        /// Days, and the year for Months; any other unit finds no match, so both zero points are
        /// added. The Hours case compares against the picker dates, not the parameters. New points
        /// go at the end of the list without sorting. Example: with the Days unit and a start in a
        /// month that already has a point, no start point is added.
        /// </summary>
        private void AddZeroActivitiesAsRangeBoundary(ref List<SensitiveActivityBySeverity> sensitiveActivityBySeverities, DateTime startDate, DateTime endDate, DateTimeBaseUnit dateTimeBaseUnit)
        {
            SensitiveActivityBySeverity firstElement = null;
            SensitiveActivityBySeverity lastElement = null;

            if (dateTimeBaseUnit == DateTimeBaseUnit.Hours) 
            {
                firstElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Date == this.GetNewStartDate().Date);
                lastElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Date == this.GetNewEndDate().Date);
            }            
            else if (dateTimeBaseUnit == DateTimeBaseUnit.Days) 
            {
                firstElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Year == startDate.Year && x.DateAcceced.Month == startDate.Month);
                lastElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Year == endDate.Year && x.DateAcceced.Month == endDate.Month);
            }
            else if (dateTimeBaseUnit == DateTimeBaseUnit.Months) {
                firstElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Year == startDate.Year);
                lastElement = sensitiveActivityBySeverities.FirstOrDefault(x => x.DateAcceced.Year == endDate.Year);
            } 

            if (firstElement == null)
            {
                SensitiveActivityBySeverity startZeroElement = new SensitiveActivityBySeverity() { DateAcceced = startDate, Mild = 0, Moderate = 0, Severe = 0 };
                sensitiveActivityBySeverities.Add(startZeroElement);
            }
            if (lastElement == null)
            {
                SensitiveActivityBySeverity endZeroElement = new SensitiveActivityBySeverity() { DateAcceced = endDate, Mild = 0, Moderate = 0, Severe = 0 };
                sensitiveActivityBySeverities.Add(endZeroElement);
            }
        }

        /// <summary>
        /// VirtualItemCount is read from TotalItemsUsers at call time, so the total must already be
        /// set for the pager to span all rows while the data source holds just one page.
        /// </summary>
        public void LoadActivityByUser(List<SensitiveActivityByUser> sensitiveActivityByUsers, bool dataBind)
        { 
            this.RadGridUsers.VirtualItemCount = this.TotalItemsUsers;
            this.RadGridUsers.DataSource = sensitiveActivityByUsers;

            if (dataBind) this.RadGridUsers.DataBind();
        }
        /// <summary>
        /// Same paging pattern as the users grid, and grouping is rebuilt on each call. Rebind
        /// raises NeedDataSource again, unlike DataBind.
        /// </summary>
        public void LoadSensitiveDocuments(List<SensitiveDocument> sensitiveDocuments, bool dataBind)
        {
            this.RadGridFiles.VirtualItemCount = this.TotalItemsFiles;
            this.RadGridFiles.DataSource = sensitiveDocuments;
            GroupFilesGrid();
            if (dataBind) this.RadGridFiles.Rebind();
        }

        /// <summary>
        /// Same as the files grid, using the activity total and activity grouping.
        /// </summary>
        public void LoadSensitiveAuditActivities(List<SensitiveAuditActivity> sensitiveAuditActivities, bool dataBind)
        {
            this.RadGridActivity.VirtualItemCount = this.TotalItemsSensitiveActivity;
            this.RadGridActivity.DataSource = sensitiveAuditActivities;
            GroupAuditActivities();
            if (dataBind) this.RadGridActivity.Rebind();
        }

        /// <summary>
        /// Drops existing group expressions whose first group field is ListURL or ListGuid, then
        /// adds one that groups by ListGuid. The header shows the ListURL value after the " List: "
        /// text with no separator, so repeated loads do not stack groupings.
        /// </summary>
        private void GroupFilesGrid()
        {
            for (int index = 0; index < this.RadGridFiles.MasterTableView.GroupByExpressions.Count; index++)
            {
                if (this.RadGridFiles.MasterTableView.GroupByExpressions[index].GroupByFields[0].FieldName == "ListURL" ||
                    this.RadGridFiles.MasterTableView.GroupByExpressions[index].GroupByFields[0].FieldName == "ListGuid")
                {
                    this.RadGridFiles.MasterTableView.GroupByExpressions.RemoveAt(index);
                }
            }
            GridGroupByExpression expression = new GridGroupByExpression();
            GridGroupByField field = new GridGroupByField();
            field.FieldName = "ListGuid";
            GridGroupByField customField = new GridGroupByField();
            customField.FieldName = "ListURL";
            customField.HeaderText = " List: ";
            customField.HeaderValueSeparator = "";
            customField.FormatString = "{0}";
            expression.SelectFields.Add(customField);
            expression.GroupByFields.Add(field);
            this.RadGridFiles.MasterTableView.GroupByExpressions.Add(expression);
        }

        /// <summary>
        /// Same grouping as GroupFilesGrid, applied to the activity grid.
        /// </summary>
        private void GroupAuditActivities()
        {
            for (int index = 0; index < this.RadGridActivity.MasterTableView.GroupByExpressions.Count; index++)
            {
                if (this.RadGridActivity.MasterTableView.GroupByExpressions[index].GroupByFields[0].FieldName == "ListURL" ||
                    this.RadGridActivity.MasterTableView.GroupByExpressions[index].GroupByFields[0].FieldName == "ListGuid")
                {
                    this.RadGridActivity.MasterTableView.GroupByExpressions.RemoveAt(index);
                }
            }
            GridGroupByExpression expression = new GridGroupByExpression();
            GridGroupByField field = new GridGroupByField();
            field.FieldName = "ListGuid";
            GridGroupByField customField = new GridGroupByField();
            customField.FieldName = "ListURL";
            customField.HeaderText = " List: ";
            customField.HeaderValueSeparator = "";
            customField.FormatString = "{0}";
            expression.SelectFields.Add(customField);
            expression.GroupByFields.Add(field);
            this.RadGridActivity.MasterTableView.GroupByExpressions.Add(expression);
        }

        /// <summary>
        /// Events raised by this view; the page never handles them itself, it only passes paging,
        /// sorting and range details outward.
        /// </summary>
        public event EventHandler<SensitiveAuditActivityEventArgs> LoadSensitiveAuditActivitiesEvent;
        public event EventHandler LoadLastScanDataEvent;
        public event EventHandler<NeedDataSourceEventArgs> OnFilesNeedDataSource;
        public event EventHandler<NeedDataSourceEventArgs> OnUsersNeddDataSource;
        public event EventHandler<NeedDataSourceEventArgs> OnSensitiveActivityNeedDataSource;

        #region Public Properties

        /// <summary>
        /// Full row count of the files query, used as the grid's virtual count and as the export
        /// row count.
        /// </summary>
        public int TotalItemsFiles
        {
            get
            {
                return this.ViewState["TotalItemsFiles"] != null ? (int)this.ViewState["TotalItemsFiles"] : 0;
            }
            set
            {
                this.ViewState["TotalItemsFiles"] = value;
            }
        }
        public int TotalItemsUsers
        {
            get
            {
                return this.ViewState["TotalItemsUsers"] != null ? (int)this.ViewState["TotalItemsUsers"] : 0;
            }
            set
            {
                this.ViewState["TotalItemsUsers"] = value;
            }
        }

        /// <summary>
        /// Remembers the active tab across postbacks; btnExport_Click uses it to choose which grid
        /// to export, and the default "Chart" exports nothing.
        /// </summary>
        public string CurrentTabView
        {
            get
            {
                return this.ViewState["CurrentTabView"] != null ? (string)this.ViewState["CurrentTabView"] : "Chart";
            }
            set
            {
                this.ViewState["CurrentTabView"] = value;
            }
        }

        public int TotalItemsSensitiveActivity
        {
            get
            {
                return this.ViewState["TotalItemsSensitiveActivity"] != null ? (int)this.ViewState["TotalItemsSensitiveActivity"] : 0;
            }
            set
            {
                this.ViewState["TotalItemsSensitiveActivity"] = value;
            }
        }
        #endregion

        #region Chart, Files, Users, Export buttons, Tab strip and grids Events
        /// <summary>
        /// End of the picker's day: a picker date of midnight on day D gives D at 23:59:59. An
        /// empty picker converts to DateTime.MinValue, giving 23:59:59 on that first day.
        /// </summary>
        public DateTime GetNewEndDate()
        {
            return Convert.ToDateTime(EndDatePicker.SelectedDate).Date.AddDays(1).AddSeconds(-1);
        }
        /// <summary>
        /// Returns the picker value unchanged, with any time part; an empty picker gives
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetNewStartDate()
        {
            return Convert.ToDateTime(StartDatePicker.SelectedDate);
        }
        /// <summary>
        /// Throws if the dropdown value is not a SeverityLevel name.
        /// </summary>
        public Entities.SeverityLevel GetNewSeverityLevel()
        {
            return (Entities.SeverityLevel)Enum.Parse(typeof(Entities.SeverityLevel), this.SeverityLevel.SelectedValue);
        }
        /// <summary>
        /// On an invalid range the message is queued and the pickers and dropdown are reset from
        /// the ViewState values. The reload then runs anyway, using those restored values instead
        /// of the rejected ones.
        /// </summary>
        protected void RefreshClick(object sender, EventArgs e)
        {
            string errorMessage = string.Empty;
            if (!IsValidDateRange(ref errorMessage))
            {
                this.AlertMsgs.Add(errorMessage);
                StartDatePicker.SelectedDate = this.StartDate;
                EndDatePicker.SelectedDate = this.EndDate;
                SeverityLevel.SelectedValue = this.SelectedSeverityLevel.ToString();
            }

            OnLoadLastScanDataEvent();
            OnLoadSensitiveAuditActivitiesEvent(GetNewSeverityLevel(), GetNewStartDate(), GetNewEndDate(), this.Selection);
            UpdateCounters();
        }

        /// <summary>
        /// Fails when either picker is empty, or when the start is not before the end of the end
        /// picker's day. A start and end on the same day are valid, since midnight comes before
        /// 23:59:59.
        /// </summary>
        private bool IsValidDateRange(ref string errorMessage)
        {
            bool validDateRange = true;
            errorMessage = string.Empty;

            if (!StartDatePicker.SelectedDate.HasValue || !EndDatePicker.SelectedDate.HasValue)
            {
                errorMessage = Belvovan.CommonCore.xcAdminResources.NOTADATE;
                validDateRange = false;
            }
            else if (GetNewStartDate() >= GetNewEndDate())
            {
                errorMessage = Belvovan.CommonCore.xcAdminResources.StartEndMisMatch;
                validDateRange = false;
            }

            return validDateRange;
        }

        /// <summary>
        /// Builds the paging request; toExport marks a full fetch for export, and with no
        /// subscriber nothing happens.
        /// </summary>
        private void GridNeedDataSource(EventHandler<NeedDataSourceEventArgs> evtHandler, int pageIndex, int pageSize, bool toExport)
        {
            if (evtHandler != null)
            {
                evtHandler(this, new NeedDataSourceEventArgs()
                {
                    CurrentPageIndex = pageIndex, 
                    PageSize = pageSize,
                    IsToExport = toExport
                });
            }
        }

        /// <summary>
        /// RadGrid raises NeedDataSource when it needs rows, such as on paging or Rebind; the page
        /// forwards only the grid's current page index and size.
        /// </summary>
        protected void RadGridFiles_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            GridNeedDataSource(OnFilesNeedDataSource, this.RadGridFiles.CurrentPageIndex, this.RadGridFiles.PageSize, false);
        }
        protected void RadGridUsers_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            GridNeedDataSource(OnUsersNeddDataSource, this.RadGridUsers.CurrentPageIndex, this.RadGridUsers.PageSize, false);
        }
        protected void RadGridActivity_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            GridNeedDataSource(OnSensitiveActivityNeedDataSource, this.RadGridActivity.CurrentPageIndex, this.RadGridActivity.PageSize, false);
        }

        /// <summary>
        /// Export button and type list are shown and enabled together, only on the grid tabs.
        /// </summary>
        private void EnableExportControls()
        {
            this.RadButtonExport.Enabled = true;
            this.drpExportType.Enabled = true;
            this.RadButtonExport.Visible = true;
            this.drpExportType.Visible = true;
        }

        private void DisableExportControls()
        {
            this.RadButtonExport.Enabled = false;
            this.drpExportType.Enabled = false;
            this.RadButtonExport.Visible = false;
            this.drpExportType.Visible = false;
        }

        /// <summary>
        /// Switches the view and records the tab for later exports. Grid tabs turn export on.
        /// "Chart" and any unknown value go to the chart, turn export off, and recompute the axis
        /// from the stored range, not from the pickers.
        /// </summary>
        protected void RadTabStrip1_TabClick(object sender, RadTabStripEventArgs e)
        {
            switch (e.Tab.Value)
            {
                case "Files":
                    {
                        this.MultiView1.SetActiveView(this.ViewFiles);
                        this.CurrentTabView = "Files";
                        EnableExportControls();

                        return;
                    }

                case "Users":
                    {
                        this.MultiView1.SetActiveView(this.ViewUsers);
                        this.CurrentTabView = "Users";
                        EnableExportControls();

                        return;
                    }

                case "Activity":
                    {
                        this.MultiView1.SetActiveView(this.ViewActivity);
                        this.CurrentTabView = "Activity";
                        EnableExportControls();

                        return;
                    }

                case "Chart":
                default:
                    {
                        this.MultiView1.SetActiveView(this.ViewChart);
                        this.CurrentTabView = "Chart";
                        DisableExportControls();

                        ModifyXaxisUnitStep(this.StartDate, this.EndDate);
                        return;
                    }
            }
        }

        /// <summary>
        /// Exports one grid in full. The row count is capped at the report limit, with a warning in
        /// the template. The capped count is requested as page 0 with the export flag, and the
        /// grid's page size is set to it so every fetched row is on one page. Example: with a limit
        /// of 5000 and 7200 rows, 5000 are requested and "Total" reads 5000. A zero total uses page
        /// size 1. Types other than xml, xls and pdf fill the template but export nothing.
        /// </summary>
        private void ExportGrid(string fileTypeExport, string fileName, xcGrid grid, EventHandler<NeedDataSourceEventArgs> pagingEventHandler, int totalItems, string title)
        {
            if (grid == null || String.IsNullOrEmpty(fileTypeExport))
            {
                this.AlertMsgs.Add(AE.xcAdminResources.NoValues);
                return;
            }

            bool isLimitedExport = false;
            string limitMessage = string.Empty;

            // Passes false, the value set just above, as the limited-export flag.
            int reportLimit = ReportsCommon.ReportLimit(isLimitedExport);

            // Taken before capping, so the template's record flag reflects the real total.
            bool hasRecords = totalItems > 0;

            if (totalItems > reportLimit)
            {
                limitMessage = string.Format(Traverse.ResourceManager.GetString("TOOMANYROWS", System.Globalization.CultureInfo.CurrentCulture), reportLimit);
                totalItems = reportLimit;
            }
            // The data request carries its own page size, so it does not depend on the grid's
            // PageSize, which is set just after.
            GridNeedDataSource(pagingEventHandler, 0, totalItems, true);

            grid.PageSize = totalItems == 0 ? 1 : totalItems;
            grid.CurrentPageIndex = 0;

            grid.ExportTemplate.FileName = string.Format("SDAR_{0}", fileName);
            grid.ExportTemplate.Header.UserName = SPAccess.GetUserName();
            grid.ExportTemplate.Footer.TextLeft = "Selection: " + (Selection != null && Selection.Count > 0 ? Selection[0].url : String.Empty);
            grid.ExportTemplate.Title = title;
            grid.ExportTemplate.Message = limitMessage;
            grid.ExportTemplate.Parameters.Add(new ExportParameter()
            {
                FieldName = "Selection",
                FieldValue = (Selection != null && Selection.Count > 0 ? Selection[0].url : String.Empty)
            });

            grid.ExportTemplate.Parameters.Add(new ExportParameter()
            {
                FieldName = "Filter By",
                FieldValue = GetPriority(this.SelectedSeverityLevel.ToString())
            });

            grid.ExportTemplate.Parameters.Add(new ExportParameter()
            {
                FieldName = "Total",
                FieldValue = totalItems.ToString()
            });

            grid.ExportTemplate.HasRecords = hasRecords;

            grid.ExportHeaderRow = new List<string>() { "Sensitive Document Activity Report" };
            switch (fileTypeExport)
            {
                case "xml":
                case "xls":
                    {

                        // For Excel-style output, columns lacking a header text or unique name are
                        // hidden so they do not appear as empty columns in the file.
                        foreach (GridColumn column in grid.MasterTableView.RenderColumns)
                        {
                            if (String.IsNullOrEmpty(column.HeaderText) || String.IsNullOrEmpty(column.UniqueName))
                            {
                                if (column.Visible || column.Display)
                                {
                                    column.Visible = false;
                                    column.Display = false;
                                }
                            }
                        }

                        grid.ExportToExcelHtml();

                        return;
                    }
                case "pdf":
                    {
                        grid.ExportToPdf();
                        return;
                    }
            }
        }

        /// <summary>
        /// Titles each export with the stored range, not the pickers. In the "MM/dd/yy" format the
        /// slash becomes the current culture's date separator. On the chart tab nothing is
        /// exported.
        /// </summary>
        protected void btnExport_Click(object source, EventArgs e)
        {
            string fileTypeExport = drpExportType.SelectedValue;
            string strTitle = string.Empty;
            string strDate = string.Format("({0} to {1})", StartDate.ToString("MM/dd/yy"), EndDate.ToString("MM/dd/yy"));

            switch (this.CurrentTabView)
            {
                case "Files":
                    strTitle = string.Format("{0} {1}", "SCM Classified Documents", strDate);
                    ExportGrid(fileTypeExport, "Files", RadGridFiles, OnFilesNeedDataSource, TotalItemsFiles, strTitle);
                    return;
                case "Users":
                    strTitle = string.Format("{0} {1}", "Users Accessing Sensitive Documents", strDate);
                    ExportGrid(fileTypeExport, "Users", RadGridUsers, OnUsersNeddDataSource, TotalItemsUsers, strTitle);
                    return;
                case "Activity":
                    strTitle = string.Format("{0} {1}", "Sensitive Documents Activity", strDate);
                    ExportGrid(fileTypeExport, "Activity", RadGridActivity, OnSensitiveActivityNeedDataSource, TotalItemsSensitiveActivity, strTitle);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Passes the new sort order's enum name and the sorted column, taken from the command
        /// argument, together with the grid's current page.
        /// </summary>
        protected void RadGridFiles_SortCommand(object source, GridSortCommandEventArgs e)
        {
            string newSortOrder = (e.NewSortOrder.ToString());
            string column = e.CommandArgument.ToString();
            int pageSize = this.RadGridFiles.PageSize;
            int pageIndex = this.RadGridFiles.CurrentPageIndex;
            GridSortCommand(OnFilesSortCommand, newSortOrder, column, pageIndex, pageSize);
        }

        /// <summary>
        /// Same forwarding as the files grid, for users.
        /// </summary>
        protected void RadGridUsers_SortCommand(object source, GridSortCommandEventArgs e)
        {
            string newSortOrder = (e.NewSortOrder.ToString());
            string column = e.CommandArgument.ToString();
            int pageSize = this.RadGridUsers.PageSize;
            int pageIndex = this.RadGridUsers.CurrentPageIndex;
            GridSortCommand(OnUsersSortCommand, newSortOrder, column, pageIndex, pageSize);
        }

        /// <summary>
        /// Same forwarding as the files grid, for activity.
        /// </summary>
        protected void RadGridActivity_SortCommand(object source, GridSortCommandEventArgs e)
        {
            string newSortOrder = (e.NewSortOrder.ToString());
            string column = e.CommandArgument.ToString();
            int pageSize = this.RadGridActivity.PageSize;
            int pageIndex = this.RadGridActivity.CurrentPageIndex;
            GridSortCommand(OnSensitiveActivitySortCommand, newSortOrder, column, pageIndex, pageSize);
        }

        /// <summary>
        /// Builds the sort request; with no subscriber the sort is not passed on.
        /// </summary>
        private void GridSortCommand(EventHandler<SortEventArgs> evtHandler, string sortOrder, string column, int pageIndex, int pageSize)
        {
            if (evtHandler != null)
            {
                evtHandler(this, new SortEventArgs()
                {                         
                    SortOrder = sortOrder, 
                    Column = column,
                    PageSize = pageSize, 
                    CurrentPageIndex = pageIndex
                });
            }
        }

        /// <summary>
        /// Sort events, one per grid, raised by GridSortCommand.
        /// </summary>
        public event EventHandler<SortEventArgs> OnSensitiveActivitySortCommand;
        public event EventHandler<SortEventArgs> OnUsersSortCommand;
        public event EventHandler<SortEventArgs> OnFilesSortCommand;
        #endregion


        /// <summary>
        /// In export, the ScanDate and DateAcceced cells get the Excel "\@" text format, so Excel
        /// keeps the exported date text instead of converting it.
        /// </summary>
        protected void RadGridFiles_ExportCellFormatting(object sender, ExportCellFormattingEventArgs e)
        {
            if (e.FormattedColumn.UniqueName == "ScanDate" || e.FormattedColumn.UniqueName == "DateAcceced")
            {
                e.Cell.Style["mso-number-format"] = "\\@";
            }
        }

        public static readonly string[] HiddenColumnFiles = new string[] {    "SiteGuid", "WebGuid", "ListGuid", "ListURL", "DocId" };
        public static readonly string[] HiddenColumnUsers = new string[] { };
        public static readonly string[] HiddenColumnActivity = new string[] { "SiteGuid", "WebGuid", "ListGuid", "ListURL", "DocId", "URL" };

        /// <summary>
        /// Axis label formats chosen in SetLineChartDateFormat.
        /// </summary>
        public enum FormatDate
        {
            Hour = 0, Day = 1, Month = 2, Year = 3
        }           
    }
}
