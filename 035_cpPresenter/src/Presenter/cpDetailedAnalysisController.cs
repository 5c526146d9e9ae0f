/*
 * Loads the detailed rows of one PII scan and hands them to a view, filtered by the selected tab
 * and an optional file-name search. Its state is kept in the base controller's Properties store:
 * the loaded rows, the filtered tab rows, the search text, the submission id, the scan name and
 * date, and the selected tab. ScreenName chooses both the data source in LoadScanProgress and the
 * filter path in FilterViewBy, so it must be set before InitView runs. After a reclassification
 * the rows are reloaded from PIIAccess and filtered again, so the tab view matches the stored
 * data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;
using System.Web.UI;

namespace cpPresenter.Presenter
{
    public class cpDetailedAnalysisController : xcBaseController
    {

        IDetailedAnalysisView view;
        /// <summary>
        /// Holds the deserialized form data and the error list that IsValid and GetErrors read. It
        /// is created once per controller instance.
        /// </summary>
        PIIDetailedModel model = new PIIDetailedModel();
        public string ScreenName { get { return (string)Properties["ScreenName"]; } set { Properties["ScreenName"] = value; } }
        public DataTable TheScanProgress { get { return (DataTable)Properties["TheScanProgress"]; } set { Properties["TheScanProgress"] = value; } }
        public DataTable TheScanTabView { get { return (DataTable)Properties["TheScanTabView"]; } set { Properties["TheScanTabView"] = value; } }
        public string SearchText { get { return (string)Properties["SearchText"]; } set { Properties["SearchText"] = value; } }
        public string SubmissionID { get { return (string)Properties["SubmissionID"]; } set { Properties["SubmissionID"] = value; } }
        public string ScanName { get { return (string)Properties["ScanName"]; } set { Properties["ScanName"] = value; } }

        public string ScanDate { get { return (string)Properties["ScanDate"]; } set { Properties["ScanDate"] = value; } }

        public string SelectedTabText { get { return (string)Properties["SelectedTabText"]; } set { Properties["SelectedTabText"] = value; } }

        public cpDetailedAnalysisController(IDetailedAnalysisView view, xcAdminActionsCtrlr masterCtrlr)
            : base(view , masterCtrlr)
        {
            this.view = view;
        }




        public void InitView(bool isPostBack)
        {




            // Data is loaded only on the first request. On a postback the existing Properties
            // values are kept, and only the view's controls are initialized again.
            if (!isPostBack)
            {
                // A submission id that is already set wins. Otherwise it is looked up from
                // ScanName, and getSubmissionID also assigns the property itself.
                if (string.IsNullOrEmpty(SubmissionID))
                    SubmissionID = getSubmissionID(ScanName);

                TheScanProgress = LoadScanProgress();
                SearchText = "";
                // The default tab depends on the screen: the actions-taken screen opens on
                // "NoAction" rows, and every other screen opens on "Passed" severity rows.
                SelectedTabText = ScreenName == "DetailActionsTaken" ? "NoAction" : "Passed";
                TheScanTabView = FilterViewBy(TheScanProgress, SelectedTabText);
            }

            view.InitControls(isPostBack);

        }






        /// <summary>
        /// Both paths treat "ALL" as no row filter. Only the severity path applies SearchText.
        /// </summary>
        public DataTable FilterViewBy(DataTable dt, string filter)
        {
            if (ScreenName == "DetailActionsTaken")
                return FilterViewByActionTaken(dt, filter);
            else
                return FilterViewBySeverityLevel(dt, filter);
        }


        /// <summary>
        /// Builds a DataView RowFilter expression. For example, level "High" with search "a%b"
        /// gives "SeverityLevel = 'High' and FileName like '%a[%]b%'". A null table returns an
        /// empty table with no columns.
        /// </summary>
        public DataTable FilterViewBySeverityLevel(DataTable dt, string filterSeverityLevel)
        {
            DataTable dtResult = new DataTable();
            if (dt != null)
            {
                // DefaultView is the one shared view of the table, so the RowFilter set below
                // stays on dt.DefaultView after this method returns.
                var dvScanProgressView = dt.DefaultView;

                string filter = string.Empty;

                // An empty argument falls back to the currently selected tab.
                if (string.IsNullOrEmpty(filterSeverityLevel)) filterSeverityLevel = SelectedTabText;

                // "ALL" leaves the filter empty, which shows every row. The search clause below is
                // also skipped under "ALL".
                if (!string.IsNullOrEmpty(filterSeverityLevel) && filterSeverityLevel != "ALL")
                {
                    filter = "SeverityLevel = 'filter'";
                    // Single quotes are doubled so the level stays inside the quoted literal of
                    // the filter expression.
                    filter = filter.Replace("filter", filterSeverityLevel.Replace("'", "''"));
                }

                if (!string.IsNullOrEmpty(SearchText) && filterSeverityLevel != "ALL")
                {
                    filter = filter + " and FileName like '%search%'";
                    // EscapeLikeValue neutralizes LIKE wildcards, so user text is matched
                    // literally inside the '%…%' pattern.
                    filter = filter.Replace("search", EscapeLikeValue(SearchText));
                }


                dvScanProgressView.RowFilter = filter;

                // ToTable copies only the rows visible through the filter, with all columns, into
                // a new table.
                dtResult = dvScanProgressView.ToTable();
            }
            return dtResult;
        }

        /// <summary>
        /// Wraps the LIKE wildcards *, %, [ and ] in brackets and doubles single quotes. For
        /// example, "50%'s" becomes "50[%]''s".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                    sb.Append('[').Append(ch).Append(']');
                else if (ch == '\'')
                    sb.Append("''");
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }


        public DataTable FilterViewByActionTaken(DataTable dt, string filterActionTaken)
        {


            // Starts as an empty copy of the schema, so a table with no rows still returns its
            // columns.
            DataTable dtResult = dt != null ? dt.Clone() : new DataTable();

            if (dt != null && dt.Rows.Count > 0)
            {
                // For "ALL" the result is a full copy of every row, not the input table itself.
                dtResult = dt.AsEnumerable().CopyToDataTable();

                if (filterActionTaken != "ALL")
                {
                   
                    // The comparison is exact and case-sensitive. Rows whose ActionTaken is null
                    // never match a non-null filter.
                    var result =  from r in dt.AsEnumerable()
                                        where r.Field<string>("ActionTaken") == filterActionTaken
                                        select r;

                    // CopyToDataTable throws on an empty sequence, so the no-match case returns an
                    // empty schema clone instead.
                    dtResult = result.Any() ? result.CopyToDataTable() :  dt.Clone();

                }


               
            }

            return dtResult;
        }



        /// <summary>
        /// Counts rows of TheScanProgress, which must already be loaded. "ALL" counts every row;
        /// any other value counts exact, case-sensitive SeverityLevel matches.
        /// </summary>
        public int GetSeverityCountbyFilter(string filter)
        {
            int count = 0;

            switch (filter)
            {
                case "ALL":
                    count = TheScanProgress.Rows.Count;
                    break;
                default:

                    count = TheScanProgress.AsEnumerable()
                            .Where(row => row.Field<string>("SeverityLevel") == filter)
                            .ToArray<DataRow>().Count();
                    break;

            }


            return count;
        }

        public void ReclassifyItems(string severityLevel, List<PIIReclassifyDetails> reclassifyItems)
        {

             // The change is written first, then the rows are read back, so the counts and the tab
             // view reflect the stored levels.
             PIIAccess.ReclassifyItems(severityLevel, reclassifyItems);
            
            TheScanProgress = LoadScanProgress();
            TheScanTabView = FilterViewBy(TheScanProgress, SelectedTabText);
        }


         /// <summary>
         /// changeItems is true only when PIIAccess returns fewer items than were passed in.
         /// </summary>
         public List<PIIReclassifyDetails> CheckReclassificationState(List<PIIReclassifyDetails> reclassifyItems, out bool changeItems)
        {
            changeItems = false;
            var filteredReclassifyItems = PIIAccess.CheckReclassificationState(reclassifyItems);

            if (filteredReclassifyItems.Count < reclassifyItems.Count)
                 changeItems = true;
            
            return filteredReclassifyItems;

        }
 

        /// <summary>
        /// This does not change SelectedTabText, so a later ReloadView returns to the selected tab.
        /// </summary>
        public void ReloadViewAll()
        {
            TheScanTabView = FilterViewBy(TheScanProgress, "ALL");

        }

         public void ReloadView()
        {
            TheScanTabView = FilterViewBy(TheScanProgress, SelectedTabText);

        }
        /// <summary>
        /// ScreenName selects the data source and must match the filter path chosen in
        /// FilterViewBy.
        /// </summary>
        public DataTable LoadScanProgress()
        {

            DataTable dt = new DataTable();
            if (ScreenName == "DetailActionsTaken")
                dt = PIIAccess.GetDetailedActionsTakenAnalysis(SubmissionID);
            else
                dt = PIIAccess.GetDetailedAnalysis(SubmissionID);

            return dt;
        }

        public void DeserializeData(string xml)
        {
            // Replaces model.Data entirely, then pushes the new data into the view's controls.
            model.Data = xml.DeserializeXMLToObject<PIIDetailedData>();
            this.view.SetControls(this.model.Data);
        }

        public void resetFormats()
        {
             
        }

        /// <summary>
        /// Valid means model.Errors is empty after Validate has run on the current model.Data.
        /// </summary>
        public bool IsValid()
        {
            model.Data.Validate();
            return model.Errors.Count <= 0;
        }

        /// <summary>
        /// Copies the scan identity onto the existing model.Data and returns that same instance.
        /// </summary>
        public PIIDetailedData PopulateData(string taskID, 
            
           string ScanName,string ScanDate, string SubmissionID)
        {

            model.Data.ScanName = ScanName;
            model.Data.ScanDate = ScanDate;
            model.Data.SubmissionID = SubmissionID;
            

            return model.Data;
        }



        /// <summary>
        /// When ScanName is empty, the current SubmissionID is returned unchanged.
        /// </summary>
        public string getSubmissionID(string ScanName)
        {
            if (!string.IsNullOrEmpty(ScanName))
                SubmissionID = PIIAccess.GetSubmissionIDfromName(ScanName);

            return SubmissionID;
        }


        /// <summary>
        /// Only the first returned row is read. When nothing is found, ScanName and ScanDate keep
        /// their previous values.
        /// </summary>
        public void getSubmissionNameAndDateByID(string Id)
        {
            DataTable dt = PIIAccess.GetPiiSubmissionDataById(Id);
            if (dt != null && dt.Rows.Count > 0)
            {
                ScanName = dt.Rows[0]["SubmissionName"].ToString();
                ScanDate = dt.Rows[0]["Inserted"].ToString();
            }

        }
       

        /// <summary>
        /// Takes the name from the first loaded row only when none is set, and stores it so later
        /// calls reuse it.
        /// </summary>
        public string GetScanName()
        {
            if (string.IsNullOrEmpty(ScanName) && TheScanProgress != null && TheScanProgress.Rows.Count > 0)
                return ScanName = TheScanProgress.Rows[0]["ScanName"].ToString();
            else return ScanName;
        }


        public string GetScanDate()
        {

            // Works like GetScanName, but reads the ScanDate column.
            if (string.IsNullOrEmpty(ScanDate) && TheScanProgress != null && TheScanProgress.Rows.Count > 0)
                return ScanDate = TheScanProgress.Rows[0]["ScanDate"].ToString();
            else return ScanDate;

        }


        public DataTable GetPiiActionsTakenBySubmissionId(string SubmissionId)
        {

            return PIICommon.GetPiiActionsTakenBySubmissionId(SubmissionId);
        }
        public List<string> GetErrors()
        {
            return this.model.Errors;
        }
    }
}
