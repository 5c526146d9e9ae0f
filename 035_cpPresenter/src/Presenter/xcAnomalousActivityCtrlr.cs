/*
 * Loads anomalous-activity audit rows, computes summary totals and filters the rows by user, date
 * range and severity for a view, and also builds an audit report URL. On the first load
 * InitializeView fetches the audits and points the filtered table at the same data. It then
 * computes the totals, seeds the scope selection with the farm node including all children, and
 * reads the error texts from the view before initializing its controls. Severities from 1 to 6 are
 * weighted through the setup list's Segma values. The risk score is the weighted severity sum
 * divided by the number of distinct event days.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using System.Data;
using System.Text;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Bridge;


using galsaRio.Logic;
using cpPresenter.IView;


namespace cpPresenter.Presenter
{
    /// <summary>
    /// xcAnomalousActivityCtrlr is the controller class that handles the DB and the view information. 
    /// </summary>
    public class xcAnomalousActivityCtrlr : xcBaseController
    {
        IAnomalousActivityView view;
        const string xcAdminConn = "xcAdmin";

        public xcAnomalousActivityCtrlr(IAnomalousActivityView iview)
            : base(iview)
        {
            view = iview;

        }

        #region Properties
        /// <summary>
        /// These totals are filled by SetAutitHeaderInfo on the first load. The int and double
        /// casts need a stored value before any read.
        /// </summary>
        public DataTable TheAuditRecords { get { return (DataTable)Properties["TheAuditRecords"]; } set { Properties["TheAuditRecords"] = value; } }
        public DataTable TheFilterAuditRecords { get { return (DataTable)Properties["TheFilterAuditRecords"]; } set { Properties["TheFilterAuditRecords"] = value; } }
        public int TotalAuditRecords { get { return (int)Properties["TotalAuditRecords"]; } set { Properties["TotalAuditRecords"] = value; } }
        public int TotalHighRiskRecords { get { return (int)Properties["TotalHighRiskRecords"]; } set { Properties["TotalHighRiskRecords"] = value; } }
        public int TotalUniqueUserRecords { get { return (int)Properties["TotalUniqueUserRecords"]; } set { Properties["TotalUniqueUserRecords"] = value; } }
        public double TotalRiskScore { get { return (double)Properties["TotalRiskScore"]; } set { Properties["TotalRiskScore"] = value; } }

        /// <summary>
        /// Created on first read when the Properties entry is null, so callers never receive null.
        /// </summary>
        private Dictionary<string, string> ErrorMessagesList
        {
            get
            {
                if (Properties["ErrorMessagesList"] == null)
                    Properties["ErrorMessagesList"] = new Dictionary<string, string>();

                return (Dictionary<string, string>)Properties["ErrorMessagesList"];
            }
            set { Properties["ErrorMessagesList"] = value; }
        }

        /// <summary>
        /// Also created lazily. GetErrorMessages joins these entries for display.
        /// </summary>
        public List<string> ErrorsFound
        {
            get
            {
                if (Properties["ErrorsFound"] == null)
                    Properties["ErrorsFound"] = new List<string>();

                return (List<string>)Properties["ErrorsFound"];
            }
            set { Properties["ErrorsFound"] = value; }
        }

        public List<PTTreeNode> SelectionList
        {
            get
            {
                if (Properties["SelectionList"] == null)
                    Properties["SelectionList"] = new List<PTTreeNode>();

                return (List<PTTreeNode>)Properties["SelectionList"];
            }
            set { Properties["SelectionList"] = value; }
        }

        #endregion Properties

        #region Actions

        public void InitializeView(bool isPostBack)
        {

            if (!isPostBack)
            {
                TheAuditRecords = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivityAudits();
                // Both properties hold the same table reference, not a copy, until a filter
                // assigns a new table.
                TheFilterAuditRecords = TheAuditRecords;

                SetAutitHeaderInfo(TheAuditRecords);
                SelectionList = new List<PTTreeNode>();
                PTTreeNode farmNode = galsaRio.Logic.SPAccess.getFarmNode();
                // AllChildren set on the farm node makes the default scope cover the whole farm.
                farmNode.AllChildren = true;
                SelectionList.Add(farmNode);

                // The message texts are loaded before InitControls, so the view can already use
                // them when it sets itself up.
                GetResourceMessages();

                view.InitControls();

            }

        }


        private void SetAutitHeaderInfo(DataTable dt)
        {
            TotalAuditRecords = dt.Rows.Count;
            // Only rows with EventSeverity exactly 3 or 6 count toward the high-risk total.
            TotalHighRiskRecords = FilterAuditsBySeverity(dt, new List<int>() { 3, 6 }).Rows.Count;
            TotalUniqueUserRecords = FilterAuditsByUniqueUsers(dt).Rows.Count;
            TotalRiskScore = CalculateRiskScore(dt);
        }

        /// <summary>
        /// A null or empty user list skips user filtering, and only the date range is applied.
        /// Dates are compared by calendar day with inclusive bounds, so the same start and end day
        /// keeps that whole day.
        /// </summary>
        public DataTable FilterAuditsByUserAndOrDate(DataTable dt, List<string> users, DateTime startdate, DateTime enddate)
        {

            DataTable dtResult = dt;
            if (users != null && users.Count > 0)
            {

                // Each row's user name is lowercased and normalized before comparison, and each
                // wanted name is lowercased. Matching is therefore case-insensitive on the
                // normalized form.
                var aRes = (from r in dt.AsEnumerable()
                                         where (users.Any(b => RemoveUserNamePrefix(r.Field<string>("UserName").ToLower()).Equals(b.ToLower()) ))
                                         select r);

                // CopyToDataTable throws on an empty sequence, so a failed match yields an empty
                // schema clone instead.
                if (aRes.Any())
                {
                    dtResult = aRes.CopyToDataTable();
                }
                else
                    dtResult = dt.Clone();


            }


            var result = from r in dtResult.AsEnumerable()
                         where r.Field<DateTime>("EventTime").Date >= startdate.Date && r.Field<DateTime>("EventTime").Date <= enddate.Date
                         select r;


            // When no row is in range, the result is a clone of the input schema with no rows.
            if (!result.Any()) return dt.Clone();

           
            return result.CopyToDataTable();
           
         
        }


        private string RemoveUserNamePrefix(string name)
        { 
             return   galsaRio.Logic.Common.GetNormalizedUserName(name);
            
        
        }

        
        /// <summary>
        /// Keeps the rows whose EventSeverity is in the given list. When none match, it returns an
        /// empty schema clone rather than throwing.
        /// </summary>
        public DataTable FilterAuditsBySeverity(DataTable dt, List<int> severity)
        {
            var result = from r in dt.AsEnumerable()
                                        where severity.Contains(r.Field<int>("EventSeverity"))

                                        select r;

            if (!result.Any()) return dt.Clone();

            return result.CopyToDataTable();

        }


        /// <summary>
        /// Collapses the audits into one row per UserName. Each row holds the smallest DisplayName,
        /// the earliest EventTime, the latest event time, and the summed weighted severity in
        /// EventSeverity. The distinct-day count of the whole input is taken before grouping.
        /// </summary>
        public DataTable FilterAuditsByUniqueUsers(DataTable dt)
        {
             
           List<AADSetupClass> setup = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivitySetup();
            int days = GetEventDays(dt);
            // The clone keeps the audit columns and adds TotalDays and MaxEventTime, so
            // GetEventDays can later recognize this summary shape.
            DataTable dtnew = dt.Clone();

                dtnew.Columns.Add(new DataColumn("TotalDays", typeof(int)));
                dtnew.Columns.Add(new DataColumn("MaxEventTime", typeof(DateTime)));


           var results = dt.AsEnumerable().GroupBy(r => r.Field<string>("UserName"))
                        .Select(g => new
                        {
                            UserName = g.Key,
                            DisplayName = g.Min(r => r.Field<string>("DisplayName")),
                            EventTime = g.Min(r => r.Field<DateTime>("EventTime")),
                            EventSeverity = g.Sum(r => GetEventSeveritySegma(r.Field<int>("EventSeverity"), setup )),
                            MaxEventTime = g.Max(r => r.Field<DateTime>("EventTime"))
                            
                        });

            if (results.Any())
            {
                foreach (var userActivity in results) {
                    var row = dtnew.NewRow();
                    row["UserName"] = userActivity.UserName;
                    row["DisplayName"] = userActivity.DisplayName;
                    row["EventTime"] = userActivity.EventTime;
                    row["EventSeverity"] = userActivity.EventSeverity;

                    row["MaxEventTime"] = userActivity.MaxEventTime;
            
                    // Only the first row gets the day count and the others get 0, so summing
                    // TotalDays in GetEventDays recovers the original count. For example, three
                    // users over 4 days gives 4, 0 and 0, which sums to 4.
                    row["TotalDays"] = dtnew.Rows.Count > 0 ? 0 : days;     //Populate for the first row items

                    dtnew.Rows.Add(row);
                }
            }

          return dtnew;
        }

    

       /// <summary>
       /// Weighted severity per distinct day. For example, a weighted sum of 12 over 3 days gives
       /// 4.0. An empty table has 0 days and yields 0 instead of dividing by zero.
       /// </summary>
       public double CalculateRiskScore(DataTable dt)
       {
           int eventSeveritySum = GetSumEventSeverity(dt);
           int totalDays = GetEventDays(dt);


            if (totalDays != 0)
                return (double)eventSeveritySum / totalDays;
            else
                return 0;
        }


       /// <summary>
       /// Levels below 7 are replaced by setup[level - 1].Segma when setup has entries; for
       /// example, level 3 reads setup[2]. This needs levels of at least 1 and a setup list with at
       /// least that many entries. Level 7 or above, or an empty setup, keeps the raw level.
       /// </summary>
       public int GetEventSeveritySegma(int EventSeverity, List<AADSetupClass> setup)
       {
            int nSegma = EventSeverity;

             if (setup.Count > 0 && EventSeverity < 7)
            {
                int pos = EventSeverity - 1;
                nSegma = setup[pos].Segma;
            }

           return nSegma;
       }

       public int GetSumEventSeverity(DataTable dt)
       {
            // The setup list is fetched on each call and shared by every row of the sum.
            List<AADSetupClass> setup = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivitySetup();

           return dt.AsEnumerable().Sum(r => GetEventSeveritySegma(r.Field<int>("EventSeverity"), setup));

              

        }

       /// <summary>
       /// A table that already has a TotalDays column is a per-user summary, so its days are the
       /// column sum. A raw audit table counts the distinct calendar dates of EventTime.
       /// </summary>
       public int GetEventDays (DataTable dt)
       {
           int totaldays = 1;

            if (dt.Columns.Contains("TotalDays"))
            {
                totaldays = dt.AsEnumerable().Sum(x => x.Field<int>("TotalDays"));

            }
            else
           {
                var eventTime = dt.AsEnumerable().Select(row => row.Field<DateTime>("EventTime").Date).Distinct();
               totaldays = eventTime.Distinct().ToList().Count;

            }

           return totaldays;
       }

        #endregion Actions


        #region methods

        private void GetResourceMessages()
        {
            ErrorMessagesList = view.GetPageErrorMessages();
        }

        /// <summary>
        /// When the name is missing, a "Message for … not found" text is returned instead of
        /// throwing.
        /// </summary>
        private string GetResourceMessage(string name)
        {
            string sMsg = string.Format("Message for {0} not found", name);
            if (ErrorMessagesList.ContainsKey(name))
                sMsg = ErrorMessagesList[name];

            return sMsg;
        }
        /// <summary>
        /// Returns an empty string when no errors are recorded.
        /// </summary>
        public string GetErrorMessages()
        {
            string sMsg = "";
            if (ErrorsFound.Count > 0)
            {
                sMsg = ConsolidateMessages(ErrorsFound);
            }
            return sMsg;
        }

        /// <summary>
        /// Skips empty entries and joins the rest with " &lt;br/&gt; ". Newlines become
        /// &lt;br/&gt;, carriage returns are removed, and apostrophes are encoded. For example,
        /// "a\r\nb" and "it's" become "a&lt;br/&gt;b &lt;br/&gt; it&amp;#39;s".
        /// </summary>
        public string ConsolidateMessages(List<string> msgs)
        {
            StringBuilder sbMsg = new StringBuilder();
            foreach (string s in msgs)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (sbMsg.Length > 0)
                        sbMsg.Append(" <br/> ");
                    sbMsg.Append(s.Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;"));
                }
            }

            return sbMsg.ToString();
        }

        /// <summary>
        /// Splits on ';', passes each part through CoreSPCompatible.DeClaimName and joins the
        /// results with ';' again. Empty parts are kept in place.
        /// </summary>
        public string GetDeclaimedUsers(string sUsers )
        {

            List<string> listUsers = sUsers.Split(';').ToList();
            List<string> listDecUsers = new List<string>();

            foreach (string user in listUsers)
            {

                listDecUsers.Add(CoreSPCompatible.DeClaimName(user));
            }

            return  string.Join(";", listDecUsers.ToArray());
           
        }

        public string GetViewURL(List<PTTreeNode> selectedScope, string sUsers, string RootType, string RootGuid, DateTime eventtime)
        {
            string sDeclaimedUser = GetDeclaimedUsers(sUsers);

            // The report window runs from the day before the event to the day after, each as a
            // date without time, in YYYYMMDD form.
            string DateFrom = SchedulingCommon.ConvertDateToYYYYMMDD(eventtime.AddDays(-1).Date);
            string DateTo = SchedulingCommon.ConvertDateToYYYYMMDD(eventtime.AddDays(1).Date);
            string commandLine =
              String.Format("xcReport.aspx?REPORT=xcrAuditReport&LISTING=true&TITLE=Audit+Log+Analysis&SessionId={0}&TopType={1}&TopGuid={2}&Users={3}&StartDate={4}&EndDate={5}&RUNNOW=true",
                            this.SessionId, RootType, RootGuid, sDeclaimedUser, DateFrom, DateTo);

            // The selected scope is added to the URL by MenuCommonA.PassObjectInURL after the
            // query string is built.
            commandLine = MenuCommonA.PassObjectInURL(selectedScope, commandLine);

            return commandLine;

        }
        #endregion



    }
}
