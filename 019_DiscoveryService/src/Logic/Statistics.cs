/*
 * Rebuilds three SharePoint statistics lists, one each for the farm, its web applications and its
 * site collections, from discovery data held in SQL tables. ProcessTask first sets up shared
 * state: the exclusion lists, the data access object and the date-offset flags. It then refreshes
 * the farm, web application and site collection lists in turn through UpdateStatsList. Each
 * refresh deletes every item in the list and, when the matching analytics setting is 1, queries
 * the database, folds the rows into per-key dictionaries, copies them into a DataTable and posts
 * them as one batch. Most failures are logged and swallowed, so one bad row or list does not stop
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Security.Permissions;
using System.Security.Principal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Data.SqlClient;

using DiscoveryService.Framework;
using DiscoveryService.Logic;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;

namespace DiscoveryService.Logic
{
    /// <summary>
    /// Runs as a discovery task. The host sets DatabaseConnectionString, QueueId and
    /// AnalyticsConfigSettings, calls ProcessTask, and disposes the instance afterwards, which
    /// disposes the data access object created during ProcessTask. Public helpers such as
    /// GetWAPSummaryDT, GetServerCount or UpdateStatsList read the exclusion lists, offset flags,
    /// DisplayServices and _DAO filled by PreProcessTask, so they only work after that setup has
    /// run.
    /// </summary>
    class Statistics: DiscoveryService.Framework.IDiscoveryTask, IDisposable
    {
        /// <summary>
        /// Starting value for SummaryRequestCountApprox. In the web application path it is combined
        /// with Math.Max, so a web application with no 30-day row keeps -1 in its list item. In the
        /// site collection path the first matching 30-day row overwrites it, and it stays -1 when
        /// no such row exists.
        /// </summary>
        private const int INITIAL_VALUE_TO_BE_OVERRIDEN = -1;
        
        /// <summary>
        /// Length limit for text values sent to SharePoint. CreateListItems checks string cells
        /// against it and, for a longer value, keeps its first 254 characters before XML-escaping
        /// it.
        /// </summary>
        public const int MAX_STRING_COL_LEN = 255;

        /// <summary>
        /// Titles of the three lists looked up on the ControlPoint site; GetStatsListName returns
        /// one of these when isTemplate is false. SetColumnStructure also compares its listName
        /// argument against them to pick a column layout, so they double as layout keys.
        /// </summary>
        public const string FARM_STATS_LIST_NAME = "Farm Statistics";
        public const string WAP_STATS_LIST_NAME = "Web Application Statistics";
        public const string SITE_STATS_LIST_NAME = "Site Collection Statistics";
        /// <summary>
        /// Template names that GetStatsListName returns when isTemplate is true; the only call in
        /// this class passes false.
        /// </summary>
        public const string FARM_STATS_LIST_TEMPLATE_NAME = "ControlPoint Farm Statistics";
        public const string WAP_STATS_LIST_TEMPLATE_NAME = "ControlPoint Web Application Statistics";
        public const string SITE_STATS_LIST_TEMPLATE_NAME = "ControlPoint Site Collection Statistics";

        /// <summary>
        /// Columns of the farm list, which holds one item per statistic: Statistic Name receives
        /// one of the row labels below and Value receives the matching decimal.
        /// </summary>
        public const string FARM_STATS_LIST_COL_NAME = "Statistic Name";
        public const string FARM_STATS_LIST_COL_VALUE = "Value";
        /// <summary>
        /// Row labels of the farm list. PrepareFarmStatsDict uses them as dictionary keys, and
        /// FillStatsList compares keys against the MB and GB labels to decide which of the two size
        /// rows to write.
        /// </summary>
        public const string FARM_STATS_LIST_ROW_WAP_NO = "# Web Applications";
        public const string FARM_STATS_LIST_ROW_SERVER_NO = "# Servers";
        public const string FARM_STATS_LIST_ROW_SITE_COLL_NO = "# Site Collections";
        public const string FARM_STATS_LIST_ROW_SITE_NO = "# Sites";
        public const string FARM_STATS_LIST_ROW_LIST_NO = "# Lists";
        public const string FARM_STATS_LIST_ROW_FILE_NO = "# Files";
        public const string FARM_STATS_LIST_ROW_SIZE_MB = "Total Size (MB)";
        public const string FARM_STATS_LIST_ROW_SIZE_GB = "Total Size (GB)";
        public const string FARM_STATS_LIST_ROW_REQ_NO = "Requests Last Day";
        public const string FARM_STATS_LIST_ROW_REQ_30_NO = "Requests Last 30 Days (Approx)";
        
        /// <summary>
        /// Column titles of the web application list. CreateListItems resolves each DataTable
        /// column through list.Fields.GetField by this text, so these strings, the columns from
        /// SetColumnStructure and the row assignments in FillStatsList must all agree with the
        /// field titles on the SharePoint list.
        /// </summary>
        public const string WAP_STATS_LIST_COL_NAME = "Web Application Name";
        public const string WAP_STATS_LIST_COL_SITE_COLL_NO = "# Site Collections";
        public const string WAP_STATS_LIST_COL_SITE_NO = "# Sites";
        public const string WAP_STATS_LIST_COL_LIST_NO = "# Lists";
        public const string WAP_STATS_LIST_COL_FILE_NO = "# Files";
        public const string WAP_STATS_LIST_COL_SIZE_MB = "Total Size (MB)";
        public const string WAP_STATS_LIST_COL_SIZE_GB = "Total Size (GB)";
        public const string WAP_STATS_LIST_COL_REQ_NO = "Requests Last Day";
        public const string WAP_STATS_LIST_COL_REQ_30_NO = "Requests Last 30 Days (Approx)";
        public const string WAP_STATS_LIST_COL_LAST_DATE = "Last Date";

        /// <summary>
        /// Column titles of the site collection list, matched the same way as the web application
        /// columns. This layout adds URL and daily user count columns and has no site collection
        /// count.
        /// </summary>
        public const string SITE_STATS_LIST_COL_NAME = "Site Collection Name";
        public const string SITE_STATS_LIST_COL_URL = "URL";
        public const string SITE_STATS_LIST_COL_SITE_NO = "# Sites";
        public const string SITE_STATS_LIST_COL_LIST_NO = "# Lists";
        public const string SITE_STATS_LIST_COL_FILE_NO = "# Files";
        public const string SITE_STATS_LIST_COL_SIZE_MB = "Total Size (MB)";
        public const string SITE_STATS_LIST_COL_SIZE_GB = "Total Size (GB)";
        public const string SITE_STATS_LIST_COL_REQ_NO = "Requests Last Day";
        public const string SITE_STATS_LIST_COL_USER_NO = "# Users Last Day";
        public const string SITE_STATS_LIST_COL_REQ_30_NO = "Requests Last 30 Days (Approx)";
        public const string SITE_STATS_LIST_COL_LAST_DATE = "Last Date";
  
        /// <summary>
        /// Passed to GetWAPSummaryDT and GetSiteHitsDS in place of a date string.
        /// AccessableObjects.ParseInputDates turns it into the start and end dates behind the
        /// Requests Last 30 Days (Approx) figures.
        /// </summary>
        public const string LAST_30_DAYS = "LAST30";

        #region Class properties

        /// <summary>
        /// Must be set before ProcessTask, because PreProcessTask builds the data access object
        /// from it.
        /// </summary>
        public string DatabaseConnectionString { get; set; }
        /// <summary>
        /// Created anew by each PreProcessTask call and then used by every query, by the queue
        /// progress update and by Dispose.
        /// </summary>
        public DataAccessObject _DAO { get; set; }

        public Guid TaskId { get; set; }
        /// <summary>
        /// Queue entry whose status message UpdateStatsList rewrites before each list is refreshed.
        /// </summary>
        public int QueueId { get; set; }
        
        //SharePoint Properties
        public AnalyticsSettings AnalyticsConfigSettings { get; set; }

        /// <summary>
        /// Set to true in PreProcessTask. While it is true, GetWAPSummaryDT, GetSiteHitsDS and
        /// GetSiteStorageDS shift their date range through OffsetByDiscovery before binding it to
        /// the query.
        /// </summary>
        private bool CalculateDiscoveryOffset { get; set; }
        private DateTime asOfDate { get; set; }
        private DateTime asOfDateEnd { get; set; }
        /// <summary>
        /// Passed to OffsetByDiscovery as bOffsetAsOfDate. Because it is true, the start date moves
        /// together with the end date and the range keeps its length.
        /// </summary>
        private bool blnOffsetDiscovery { get; set; }

        /// <summary>
        /// Web application ids from AccessableObjects. PrepareWAPStatsDict and
        /// PrepareSiteCollStatsDict keep these entries but append " (excluded from Discovery)" to
        /// the displayed name.
        /// </summary>
        private List<System.Guid> WAPExclude { get; set; }
        /// <summary>
        /// URL fragments. A site collection whose lower-cased URL contains any of them gets the
        /// same excluded suffix in the site collection list.
        /// </summary>
        private List<string> URLExclude { get; set; }
        /// <summary>
        /// Web application ids read from the DASHBOARDWAPEXCLUDE app setting. Site collections that
        /// belong to these are left out of the site collection list entirely, whereas WAPExclude
        /// only relabels them.
        /// </summary>
        private List<Guid> DashboardWAPExcludeGuidList { get; set; }

        /// <summary>
        /// Set to a new empty list by PreProcessTask and handed out by GetTaskResults, which
        /// returns null if ProcessTask has not run yet.
        /// </summary>
        private List<string> JobResults { get; set; }
        /// <summary>
        /// Full type names of service instances that count toward the server total.
        /// ServiceDisplayable compares them with GetType().ToString(), so each entry must be the
        /// exact namespace-qualified type name. The position of an entry is the index that
        /// ServiceDisplayable returns.
        /// </summary>
        private List<string> DisplayServices { get; set; }
        public List<string> GetTaskResults( )
        {
            return JobResults;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the data access object created in PreProcessTask, so it expects ProcessTask to
        /// have run, since _DAO is unset before that.
        /// </summary>
        public void Dispose()
        {
            _DAO.Dispose();
        }

        #endregion

        #region Primary Processing Functions

        /// <summary>
        /// Resets per-run state before any list is touched: the results list, the service filter,
        /// both exclusion lists, the dashboard exclusion list, a new data access object and the
        /// offset flags. Each ProcessTask call rebuilds all of it, so settings changed between runs
        /// are picked up on the next run.
        /// </summary>
        private void PreProcessTask( )
        {
            JobResults = new List<string>();
            //Temp display services list
            DisplayServices = new List<string> { "Microsoft.SharePoint.Search.Administration.SPSearchDataAccessServiceInstance",
                                           "Microsoft.SharePoint.Administration.SPDatabaseServiceInstance",
                                           "Microsoft.Office.Server.Search.Administration.SearchServiceInstance",
                                           "Microsoft.Office.Excel.Server.ExcelServerSharedWebServiceInstance",
                                           "Microsoft.SharePoint.Administration.SPOutboundMailServiceInstance",
                                           "Microsoft.SharePoint.Administration.SPWebServiceInstance",
                                           "Microsoft.SharePoint.Administration.SPIncomingEmailServiceInstance",
                                           "Microsoft.Office.Server.Conversions.LoadBalancerServiceInstance",
                                           "Microsoft.Office.Server.Conversions.LauncherServiceInstance" };

            WAPExclude = AccessableObjects.GetExcludedWapGuidsList();
            URLExclude = AccessableObjects.GetExcludedUrlsList();

            DashboardWAPExcludeGuidList = GetDashboardWAPExcludeGuidList();

            // Every later query, the GetProcessStatsTime reader and the queue updates go through
            // this object.
            _DAO = new DataAccessObject(DatabaseConnectionString);

            // With both flags on, the date ranges in the three query methods are moved back to the
            // last discovery day, start and end together.
            CalculateDiscoveryOffset = true;
            blnOffsetDiscovery = true;
        }

        public void ProcessTask()
        {
            // Setup must come first, because UpdateStatsList and the query methods read _DAO, the
            // exclusion lists and DisplayServices built there.
            PreProcessTask( );

            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, 
                "Start of Update ControlPoint Statistics Lists", TraceSwitches.Statistics, true );
            
            //refresh the stats list.  caution: passing in false means that the recycle bin is not emptied
            UpdateStatsList(CPStatsListType.FarmStats, true);
            // The three lists are refreshed independently. UpdateStatsList catches and logs its
            // own exceptions, so a failure on one list does not stop the others. Passing true also
            // empties the web's recycle bin after each clear.
            UpdateStatsList(CPStatsListType.WAPStats, true);
            UpdateStatsList(CPStatsListType.SiteCollectionStats, true);

            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, 
                "End of Update ControlPoint Statistics Lists", TraceSwitches.Statistics, true );
            PostProcessTask( );
        }

        private void PostProcessTask()
        {
        }

        private string ExcludedWAPsWhere(bool IncludeURLs, string sSQLName)
        {
            string sExcludeWhere = "";

            int iWAPCount = WAPExclude.Count;

            if (iWAPCount > 0)
            {
                List<string> WAPList = new List<string>();

                foreach (Guid wap in WAPExclude)
                {
                    WAPList.Add("'" + wap + "'");
                }

                sExcludeWhere = string.Join(",", WAPList.ToArray());

                string whereClause = " AND xcTopHierarchy.WAPGUID NOT IN (@WAPS)";

                if (!string.IsNullOrEmpty(sSQLName) && sSQLName == "UPDATE_ANL_ALL_ADD")
                {
                    whereClause = " AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.WAPGUID in (@WAPS))";
                }

                sExcludeWhere = whereClause.Replace("@WAPS", sExcludeWhere);

            }

            int iURLCount = URLExclude.Count;
            StringBuilder sbURL = new StringBuilder();

            if (IncludeURLs && iURLCount > 0)
            {
                string sTHURL = " AND xcTopHierarchy.SITEURL NOT LIKE '%@URL%'";
                if (!string.IsNullOrEmpty(sSQLName) && sSQLName == "UPDATE_ANL_ALL_ADD")
                {
                    sTHURL = " AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.SITEURL like '%@URL%' )";
                }

                foreach (string s in URLExclude)
                {
                    sbURL.Append(sTHURL.Replace("@URL", s.Replace("'", "''")));
                }

                sExcludeWhere = sExcludeWhere + sbURL.ToString();
            }

            return sExcludeWhere;
        }

        /// <summary>
        /// Writes an error banner, then the message and the full exception text, each only when
        /// present, so callers may pass null or empty for either. It never rethrows; callers use it
        /// to log a failure and carry on with the next row.
        /// </summary>
        private void ProcessStatException(Exception ex, string message)
        {
            Log.Instance.WriteTrace(TraceLevel.Error, "**************STATS LIST EXCEPTION******************", TraceSwitches.Statistics, true);
            if (!string.IsNullOrEmpty(message))
            {
                Log.Instance.WriteTrace( TraceLevel.Error, message, TraceSwitches.Statistics, true );
            }
            if (ex != null)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, ex.ToString(), TraceSwitches.Statistics, true);
            }
        }

        /// <summary>
        /// Finds the date the statistics are reported for. The query takes the latest discovery end
        /// time for this farm that is earlier than the farm's most recent end time, which is the
        /// run before the last one. With fewer than two distinct end times the value is NULL, and
        /// the result stays DateTime.MinValue, which FillStatsList treats as not ready.
        /// </summary>
        private DateTime GetProcessStatsTime()
        {
            DateTime processStatsTime = DateTime.MinValue;

            Dictionary<string, object> WhereParms = new Dictionary<string, object>();
            WhereParms.Add("@FARMGUID", SharePointHelper.FarmId);

            SqlDataReader rdr = _DAO.GetDatareaderWParms(@"SELECT max(EndTime) as ProcessStatsTime
             FROM xcDiscoveryLog WHERE FARMGUID= @FARMGUID
             AND (EndTime < (SELECT Max(EndTime) FROM xcDiscoveryLog WHERE FARMGUID= @FARMGUID))", WhereParms);
            try
            {
                if (rdr.Read())
                {
                    if (rdr[0] is DBNull)
                    {
                        processStatsTime = DateTime.MinValue;
                    }
                    else
                    {
                        processStatsTime = rdr.GetDateTime(0);
                    }
                }
                // A real date is capped at yesterday's midnight. Example: the previous run ended
                // at 08:00 today, DateTime.Today.AddDays(-1) is yesterday 00:00, and 08:00 today
                // is later, so the result becomes yesterday 00:00. A run that ended three days ago
                // is kept as it is.
                if (DateTime.Compare(processStatsTime, DateTime.MinValue) > 0)
                {
                    DateTime maxAllowedTime = DateTime.Today.AddDays(-1);
                    if (DateTime.Compare(processStatsTime, maxAllowedTime) > 0)
                    {
                        processStatsTime = maxAllowedTime;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading is logged at Verbose level and turned into MinValue, so
                // FillStatsList skips filling instead of aborting the task.
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetProcessStatsTime(): " + ex.Message, TraceSwitches.Statistics, true);
                processStatsTime = DateTime.MinValue;
            }
            finally
            {
                // The reader is closed and disposed in finally on every path, including after an
                // exception.
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                rdr = null;
            }
            return processStatsTime;
        }

        /// <summary>
        /// True only for a real date; MinValue means the query found no earlier discovery or
        /// failed.
        /// </summary>
        private bool CanPrepareStatsLists(DateTime ProcessStatsTime)
        {
            return (DateTime.Compare(ProcessStatsTime, DateTime.MinValue) > 0);
        }

        /// <summary>
        /// Maps a list type to its title or template name. Undefined and any other value return an
        /// empty string, which UpdateStatsList rejects by throwing inside its own try, so that case
        /// ends up only in the log.
        /// </summary>
        private string GetStatsListName(CPStatsListType listType, bool isTemplate)
        {
            string statsList = String.Empty;
            switch (listType)
            {
                case CPStatsListType.FarmStats:
                    statsList = isTemplate ? FARM_STATS_LIST_TEMPLATE_NAME : FARM_STATS_LIST_NAME;
                    break;
                case CPStatsListType.WAPStats:
                    statsList = isTemplate ? WAP_STATS_LIST_TEMPLATE_NAME : WAP_STATS_LIST_NAME;
                    break;
                case CPStatsListType.SiteCollectionStats:
                    statsList = isTemplate ? SITE_STATS_LIST_TEMPLATE_NAME : SITE_STATS_LIST_NAME;
                    break;
                case CPStatsListType.Undefined:
                default:
                    break;
            }
            return statsList;
        }

        /// <summary>
        /// Refreshes one list. The work runs under SPSecurity.RunWithElevatedPrivileges, and the
        /// SPSite and SPWeb are created inside the delegate so they carry the elevated identity;
        /// both are disposed by the using blocks. Any exception is logged with the list name and
        /// not rethrown, so ProcessTask goes on to the next list.
        /// </summary>
        public void UpdateStatsList(CPStatsListType listType, bool emptyRecycleBin)
        {
            SPList statsList = null;
            string listName = GetStatsListName(listType, false);

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    // The site URL comes from SharePointHelper, and OpenWeb opens the web
                    // addressed by that URL, where the list is looked up by title.
                    using (SPSite site = new SPSite(SharePointHelper.GetControlPointSiteUrl()))
                    {
                        using (SPWeb myWeb = site.OpenWeb())
                        {
                            if (myWeb == null || String.IsNullOrEmpty(listName))
                            {
                                throw new Exception("UpdateStatsList(): Invalid parameter values.");
                            }

                            // A missing list is logged and skipped; nothing is cleared or filled
                            // for it.
                            statsList = SharePointHelper.GetConfigList(myWeb, listName);
                            if (statsList == null)
                            {
                                Log.Instance.WriteTrace(TraceLevel.Error, String.Format("UpdateStatsList(): Could not find the list {0} on {1}", listName, myWeb.Name), TraceSwitches.Statistics, true);
                            }
                            else
                            {
                                Log.Instance.WriteTrace(TraceLevel.Verbose, String.Format("Begin updating {0} List", listName), TraceSwitches.Statistics, true);
                                _DAO.UpdateQueueMessage(QueueId, String.Format("Updating {0} List...", listName));
                                // The list is emptied before the settings check, so turning a
                                // statistic off in AnalyticsConfigSettings leaves its list empty
                                // rather than stale.
                                ClearStatsList(myWeb, statsList, emptyRecycleBin);
                                // Each list type has its own switch, and only the value 1 fills
                                // the list.
                                if ((listType == CPStatsListType.FarmStats && AnalyticsConfigSettings.DiscoverFarmStatistics == 1)
                                    || (listType == CPStatsListType.WAPStats && AnalyticsConfigSettings.DiscoverWAPStatistics == 1)
                                    || (listType == CPStatsListType.SiteCollectionStats && AnalyticsConfigSettings.DiscoverSiteStatistics == 1))
                                {
                                    FillStatsList(myWeb, statsList, listType);
                                }
                                Log.Instance.WriteTrace(TraceLevel.Info, String.Format("End updating {0} List", listName), TraceSwitches.Statistics, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteTrace(TraceLevel.Error, "Error preparing the Stats List " + listName + " : " + ex.ToString(), TraceSwitches.Statistics, true);
                }
            });
        }

        private void SetListColumnValue(SPListItem newListItem, string columnName, Object dbFieldValue)
        {
            Guid aColumn = Guid.Empty;
            try
            {
                if (newListItem != null && !String.IsNullOrEmpty(columnName))
                {
                    for (int loop = 0; loop < newListItem.Fields.Count; loop++)
                    {
                        if (newListItem.Fields[loop].Title.Trim().ToUpper() == columnName.Trim().ToUpper())
                        {
                            aColumn = newListItem.Fields[loop].Id;
                            break;
                        }
                    }
                }
                if (aColumn != Guid.Empty)
                {
                    if (dbFieldValue is System.DBNull)
                    {
                        newListItem[aColumn] = null;
                    }
                    else
                    {
                        string stringValue = dbFieldValue as string;
                        if (stringValue != null)
                        {
                            if (stringValue.Length > MAX_STRING_COL_LEN)    //shorten the string to accomodate SharePoint
                            {
                                stringValue = stringValue.Substring(0, MAX_STRING_COL_LEN).Trim();
                            }
                            newListItem[aColumn] = stringValue;
                        }
                        else
                        {
                            //Other
                            newListItem[aColumn] = dbFieldValue;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills a freshly cleared list. It gets the reporting date, formats it with the short date
        /// pattern and passes the string on. The Prepare methods parse it back with
        /// Convert.ToDateTime under the same culture, so only the date part survives. Each branch
        /// builds a DataTable whose column names match the list fields and sends it through
        /// CreateListItems.
        /// </summary>
        private void FillStatsList(SPWeb myWeb, SPList statsList, CPStatsListType listType)
        {
            string processStatsTimestr;
            DateTime processStatsTime = DateTime.MinValue;
            Dictionary<string, decimal> farmStatsDict = null;
            Dictionary<Guid, WAPStatData> WAPStatsDict = null;
            Dictionary<string, SiteCollStatData> SiteCollStatsDict = null;

            if (statsList == null)
            {
                // A null list surfaces as an exception, which UpdateStatsList logs.
                throw new Exception("FillStatsList: Invalid parameters encountered.");
            }
            processStatsTime = GetProcessStatsTime();
            // When the reporting date is MinValue nothing is added: the list stays empty from the
            // earlier clear and a warning about needing two discoveries is logged.
            if (CanPrepareStatsLists(processStatsTime))
            {
                processStatsTimestr = processStatsTime.ToString("d");
                switch (listType)
                {
                    case CPStatsListType.FarmStats:
                        farmStatsDict = PrepareFarmStatsDict(processStatsTimestr);
                        DataTable statsListDataTable = new DataTable();
                        SetColumnStructure(ref statsListDataTable, FARM_STATS_LIST_NAME);

                        // Only one size row is written, with the MB row met before the GB row as
                        // they are added in PrepareFarmStatsDict. For a total of 500 MB, the MB
                        // row is kept (500 < 1024) and isSizeValueConverted is set, so the GB row
                        // is skipped. For 2048 MB, the MB row is rejected and the flag stays
                        // false, so the GB row is kept because 2.00 >= 1.
                        bool isSizeValueConverted;
                        bool addRowToList;
                        
                        //create the rows of data to be output to the statslist
                        isSizeValueConverted = false;
                        try
                        {
                            // AllowUnsafeUpdates is switched on only around the write and reset in
                            // finally, even when CreateListItems throws.
                            myWeb.AllowUnsafeUpdates = true;
                            foreach (KeyValuePair<string, decimal> fStatsKVPair in farmStatsDict)
                            {
                                addRowToList = true;
                                if ((fStatsKVPair.Key == FARM_STATS_LIST_ROW_SIZE_MB) || (fStatsKVPair.Key == FARM_STATS_LIST_ROW_SIZE_GB))
                                {
                                    if (isSizeValueConverted)
                                    {
                                        addRowToList = false;
                                    }
                                    else
                                    {
                                        //conversion to GB is done only when Total size > 1GB. NOT modified later to send the NEW value to SharePoint
                                        if (fStatsKVPair.Key == FARM_STATS_LIST_ROW_SIZE_MB)
                                        {
                                            addRowToList = (Decimal.Compare(fStatsKVPair.Value, new decimal(1024)) < 0);
                                        }
                                        else if (fStatsKVPair.Key == FARM_STATS_LIST_ROW_SIZE_GB)
                                        {
                                            addRowToList = (Decimal.Compare(fStatsKVPair.Value, Decimal.One) >= 0);
                                        }
                                        isSizeValueConverted = addRowToList;
                                    }
                                }

                                if (addRowToList)
                                {
                                    // A row that cannot be added is dropped without a log entry,
                                    // and the remaining statistics still go out.
                                    try
                                    {
                                        DataRow newRow = statsListDataTable.NewRow();
                                        newRow[FARM_STATS_LIST_COL_NAME] = fStatsKVPair.Key;
                                        newRow[FARM_STATS_LIST_COL_VALUE] = fStatsKVPair.Value;
                                        statsListDataTable.Rows.Add(newRow);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // All farm rows reach SharePoint in a single batch call.
                            CreateListItems(statsList, statsListDataTable);
                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is logged here, not the stack trace.
                            Log.Instance.WriteTrace(TraceLevel.Error, "Error creating Farm  List Items " + ex.Message, TraceSwitches.Statistics, true);
                        }
                        finally
                        {
                            myWeb.AllowUnsafeUpdates = false;
                        }
                        break;
                    case CPStatsListType.WAPStats:
                        // One list item per web application id from PrepareWAPStatsDict. The
                        // counts go into string columns of the DataTable; Last Date is its only
                        // DateTime column.
                        WAPStatsDict = PrepareWAPStatsDict(processStatsTimestr);
                        DataTable wapStatsListDataTable = new DataTable();
                        SetColumnStructure(ref wapStatsListDataTable, WAP_STATS_LIST_NAME);

                        //create the rows of data to be output to the statslist
                        Dictionary<string, string> myMapping = new Dictionary<string, string>();
                        myMapping.Add("WAPName", WAP_STATS_LIST_COL_NAME);
                        myMapping.Add("SiteCollCount", WAP_STATS_LIST_COL_SITE_COLL_NO);
                        myMapping.Add("SiteCount", WAP_STATS_LIST_COL_SITE_NO);
                        myMapping.Add("ListCount", WAP_STATS_LIST_COL_LIST_NO);
                        myMapping.Add("FileCount", WAP_STATS_LIST_COL_FILE_NO);
                        myMapping.Add("SizeMB", WAP_STATS_LIST_COL_SIZE_MB);
                        myMapping.Add("SizeGB", WAP_STATS_LIST_COL_SIZE_GB);
                        myMapping.Add("RequestCount", WAP_STATS_LIST_COL_REQ_NO);
                        myMapping.Add("SummaryRequestCountApprox", WAP_STATS_LIST_COL_REQ_30_NO);
                        myMapping.Add("ReportDate", WAP_STATS_LIST_COL_LAST_DATE);
                        try
                        {
                            myWeb.AllowUnsafeUpdates = true;
                            foreach (KeyValuePair<Guid, WAPStatData> wStats in WAPStatsDict)
                            {
                                WAPStatData wStatsData = wStats.Value;
                                DataRow newRow = wapStatsListDataTable.NewRow();
                                newRow[WAP_STATS_LIST_COL_NAME] = wStatsData.WAPName;
                                newRow[WAP_STATS_LIST_COL_SITE_COLL_NO] = wStatsData.SiteCollCount;
                                newRow[WAP_STATS_LIST_COL_SITE_NO] = wStatsData.SiteCount;
                                newRow[WAP_STATS_LIST_COL_LIST_NO] = wStatsData.ListCount;
                                newRow[WAP_STATS_LIST_COL_FILE_NO] = wStatsData.FileCount;
                                newRow[WAP_STATS_LIST_COL_SIZE_MB] = wStatsData.SizeMB;
                                newRow[WAP_STATS_LIST_COL_SIZE_GB] = wStatsData.SizeGB;
                                newRow[WAP_STATS_LIST_COL_REQ_NO] = wStatsData.RequestCount;
                                // This value is still -1 when no 30-day row matched this web
                                // application.
                                newRow[WAP_STATS_LIST_COL_REQ_30_NO] = wStatsData.SummaryRequestCountApprox;
                                newRow[WAP_STATS_LIST_COL_LAST_DATE] = wStatsData.ReportDate;
                                wapStatsListDataTable.Rows.Add(newRow);
                            }
                            CreateListItems(statsList, wapStatsListDataTable);
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.WriteTrace(TraceLevel.Error, "Error creating WAP Stats List Items " + ex.Message, TraceSwitches.Statistics, true);
                        }
                        finally
                        {
                            myWeb.AllowUnsafeUpdates = false;
                        }
                        break;
                    case CPStatsListType.SiteCollectionStats:
                        // One list item per site collection id. Site collections of
                        // dashboard-excluded web applications are already absent from this
                        // dictionary.
                        SiteCollStatsDict = PrepareSiteCollStatsDict(processStatsTimestr);
                        DataTable siteCollStatsListDataTable = new DataTable();
                        SetColumnStructure(ref siteCollStatsListDataTable, SITE_STATS_LIST_NAME);

                        //create the rows of data to be output to the statslist
                        Dictionary<string, string> mapping = new Dictionary<string, string>();
                        mapping.Add("SiteCollName", SITE_STATS_LIST_COL_NAME);
                        mapping.Add("SiteCollURL", SITE_STATS_LIST_COL_URL);
                        mapping.Add("SiteCount", SITE_STATS_LIST_COL_SITE_NO);
                        mapping.Add("ListCount", SITE_STATS_LIST_COL_LIST_NO);
                        mapping.Add("FileCount", SITE_STATS_LIST_COL_FILE_NO);
                        mapping.Add("SizeMB", SITE_STATS_LIST_COL_SIZE_MB);
                        mapping.Add("SizeGB", SITE_STATS_LIST_COL_SIZE_GB);
                        mapping.Add("RequestCount", SITE_STATS_LIST_COL_REQ_NO);
                        mapping.Add("UserCount", SITE_STATS_LIST_COL_USER_NO);
                        mapping.Add("SummaryRequestCountApprox", SITE_STATS_LIST_COL_REQ_30_NO);
                        mapping.Add("ReportDate", SITE_STATS_LIST_COL_LAST_DATE);
                        try
                        {
                            myWeb.AllowUnsafeUpdates = true;
                            foreach (KeyValuePair<string, SiteCollStatData> sStats in SiteCollStatsDict)
                            {
                                SiteCollStatData sStatsData = sStats.Value;
                                DataRow newRow = siteCollStatsListDataTable.NewRow();
                                newRow[SITE_STATS_LIST_COL_NAME] = sStatsData.SiteCollName;
                                newRow[SITE_STATS_LIST_COL_URL] = sStatsData.SiteCollURL;
                                newRow[SITE_STATS_LIST_COL_SITE_NO] = sStatsData.SiteCount;
                                newRow[SITE_STATS_LIST_COL_LIST_NO] = sStatsData.ListCount;
                                newRow[SITE_STATS_LIST_COL_FILE_NO] = sStatsData.FileCount;
                                // SizeMB and SizeGB stay -1 for a site collection that had no row
                                // in the storage query.
                                newRow[SITE_STATS_LIST_COL_SIZE_MB] = sStatsData.SizeMB;
                                newRow[SITE_STATS_LIST_COL_SIZE_GB] = sStatsData.SizeGB;
                                newRow[SITE_STATS_LIST_COL_REQ_NO] = sStatsData.RequestCount;
                                newRow[SITE_STATS_LIST_COL_USER_NO] = sStatsData.UserCount;
                                newRow[SITE_STATS_LIST_COL_REQ_30_NO] = sStatsData.SummaryRequestCountApprox;
                                newRow[SITE_STATS_LIST_COL_LAST_DATE] = sStatsData.ReportDate;
                                siteCollStatsListDataTable.Rows.Add(newRow);
                            }
                            CreateListItems(statsList, siteCollStatsListDataTable);
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.WriteTrace(TraceLevel.Error, "Error creating Site Coll Stats List Items " + ex.Message, TraceSwitches.Statistics, true);
                        }
                        finally
                        {
                            myWeb.AllowUnsafeUpdates = false;
                        }
                        break;
                }
            }
            else
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning, 
                    "Cannot prepare the ControlPoint Statistics Lists at this time.\r\nThe Statistics Lists processing requires at least two Discoveries to be completed.", 
                    Framework.TraceSwitches.Statistics, true);
            }
        }

        /// <summary>
        /// Parses the comma-separated DASHBOARDWAPEXCLUDE setting into Guids. Each entry is trimmed
        /// before parsing, and an entry that is not a valid Guid is logged as a warning and
        /// skipped, so one bad entry does not discard the others. An empty setting gives an empty
        /// list. For example, a value holding one valid Guid and the word none yields a one-item
        /// list and one warning.
        /// </summary>
        private List<Guid> GetDashboardWAPExcludeGuidList()
        {
            List<Guid> dashboardWAPExcludeGuidList = new List<Guid>();
            string DashboardWAPExcludeString = SharePointHelper.getAppSettings("DASHBOARDWAPEXCLUDE");
            if (DashboardWAPExcludeString != string.Empty)
            {
                string[] DashboardWAPExcludeArray = DashboardWAPExcludeString.Split(',');
                foreach (string DashboardWAPExcludeGuidString in DashboardWAPExcludeArray)
                {
                    try
                    {
                        dashboardWAPExcludeGuidList.Add(new Guid(DashboardWAPExcludeGuidString.Trim()));
                    }
                    catch
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning, "DASHBOARDWAPEXCLUDE Guid is not in the right format: " + DashboardWAPExcludeGuidString, Framework.TraceSwitches.Statistics, true);
                    }
                }
            }
            return dashboardWAPExcludeGuidList;
        }

        //this function creates list items in the specified SP list; requires the DataRow object
        public void CreateListItems(SPList list, DataTable dtExport)
        {
            // Adds every row of dtExport as a new item in one ProcessBatchData call. Each row
            // becomes a Method element with ID New and Cmd Save, numbered from 1. Each non-empty
            // cell becomes a SetVar named by the internal name of the field whose title equals the
            // column name. When the table has no rows, nothing is sent.
            DataRow[] drExport = dtExport.Select("", "");
            // {0} is filled with the 1-based method number. The list id is fixed into the
            // template, so every method targets this list.
            string batchstr = "<Method ID='{0}'><SetList Scope='Request'>" + list.ID.ToString() +
                                "</SetList><SetVar Name='ID'>New</SetVar><SetVar Name='Cmd'>Save</SetVar>";
            // The first placeholder takes the internal field name and the second the formatted
            // value.
            string setVarstr = "<SetVar Name='urn:schemas-microsoft-com:office:office#{0}'>{1}</SetVar>";
            StringBuilder strBuilder = new StringBuilder(5000);
            int cnt = 0;
            foreach (DataRow drow in drExport)
            {
                strBuilder.AppendFormat(batchstr, cnt + 1);
                foreach (DataColumn dcolumn in dtExport.Columns)
                {
                    string strColValue = "";
                    string sColInternalName = string.Empty;
                    // The batch needs the internal name, so the DataTable column name is used as
                    // the field title to find it.
                    sColInternalName = list.Fields.GetField(dcolumn.ColumnName).InternalName;   //assumption is that StatsList Column names and internal names are same

                    // Null and empty cells are skipped entirely, so the new item keeps the field
                    // default. DBNull also lands here, because its ToString is empty.
                    if (drow[dcolumn.ColumnName] != null && !String.IsNullOrEmpty(drow[dcolumn.ColumnName].ToString()))
                    {
                        string ColumnDataType = dcolumn.DataType.ToString();
                        switch (ColumnDataType)
                        {
                            // Booleans are written as integers through Conversions.xcBool2Int.
                            // None of the tables built by SetColumnStructure has a Boolean column.
                            case "System.Boolean":
                                int intValue = 0;
                                if (!String.IsNullOrEmpty(drow[dcolumn.ColumnName].ToString()))
                                {
                                    intValue = Conversions.xcBool2Int((bool)drow[dcolumn.ColumnName]);
                                }
                                strBuilder.AppendFormat(setVarstr, sColInternalName, intValue.ToString());
                                break;
                            case "System.DateTime":
                                // Field<DateTime?> reads the typed date; a null gives no SetVar
                                // for this cell.
                                DateTime? dateColValue = drow.Field<DateTime?>(dcolumn.ColumnName);
                                if (!dateColValue.HasValue)
                                {
                                    break;
                                }

                                // Dates are sent in the ISO 8601 form produced by SPUtility, which
                                // batch updates accept for date fields.
                                strBuilder.AppendFormat(setVarstr, sColInternalName, SPUtility.CreateISO8601DateTimeFromSystemDateTime(dateColValue.Value));
                                break;

                            case "System.String":
                                // Example: a 300-character value exceeds 255 and is cut to its
                                // first 254 characters, while a value of exactly 255 passes whole.
                                if (drow[dcolumn.ColumnName].ToString().Length > MAX_STRING_COL_LEN )
                                {
                                    //In the call to SharePoint, the string being passed is BIGGER than the accepted length.  So SharePoint keeps throwing an 0x80070057 wwException
                                    //On separating out the value and checking, it becomes clear which part of the string is causing the problem.
                                    //so, allow only upto a valid length and move on.
                                    strColValue = drow[dcolumn.ColumnName].ToString().Substring(0, 254);
                                }
                                else
                                {
                                    strColValue = drow[dcolumn.ColumnName].ToString();
                                }
                                // SecurityElement.Escape replaces XML special characters, so names
                                // containing &, < or quotes do not break the batch XML.
                                strBuilder.AppendFormat(setVarstr, sColInternalName, System.Security.SecurityElement.Escape(strColValue));
                                break;

                            // Any other column type is sent as its ToString text, escaped the same
                            // way.
                            default:
                                strColValue = drow[dcolumn.ColumnName].ToString();
                                strBuilder.AppendFormat(setVarstr, sColInternalName, System.Security.SecurityElement.Escape(strColValue));
                                break;
                        }
                    }
                }
                strBuilder.AppendFormat("</Method>");
                cnt++;
            }

            //end processing for the rows, now send the data to SharePoint list

            if (cnt >= 1)
            {
                // The XML header and Batch root are inserted only after all methods are built, and
                // only when at least one row exists.
                strBuilder.Insert(0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");
                strBuilder.Append("</Batch>");
                // The full batch text is traced at Verbose level, so the trace grows with the
                // number of rows.
                Log.Instance.WriteTrace(TraceLevel.Verbose, "Batch XML for Add List Items:\r\n" + strBuilder.ToString(), TraceSwitches.Statistics, true);
                // The whole batch runs on the list's parent web in one request.
                list.ParentWeb.ProcessBatchData(strBuilder.ToString());
                strBuilder = null;
            }
        }

        /// <summary>
        /// Defines the DataTable columns for a list title. Columns added without a type are
        /// strings, so the numbers FillStatsList assigns land in string columns. Last Date is typed
        /// DateTime, so CreateListItems formats it as ISO 8601. A title that matches none of the
        /// three lists leaves the table without columns.
        /// </summary>
        private void SetColumnStructure(ref DataTable dt, string listName)
        {
            if (listName == FARM_STATS_LIST_NAME)
            {
                dt.Columns.Add(FARM_STATS_LIST_COL_NAME);
                dt.Columns.Add(FARM_STATS_LIST_COL_VALUE);
            }
            else if (listName == SITE_STATS_LIST_NAME)
            {
                // The literal titles here equal the shared column constants. Column order only
                // sets the order of the SetVar elements in each Method.
                dt.Columns.Add("# Files");
                dt.Columns.Add("Last Date", typeof(System.DateTime));
                dt.Columns.Add("# Lists");
                dt.Columns.Add(SITE_STATS_LIST_COL_NAME);
                dt.Columns.Add("Requests Last 30 Days (Approx)");
                dt.Columns.Add("Requests Last Day");
                dt.Columns.Add("# Sites");
                dt.Columns.Add("Total Size (GB)");
                dt.Columns.Add("Total Size (MB)");
                dt.Columns.Add(SITE_STATS_LIST_COL_URL);
                dt.Columns.Add(SITE_STATS_LIST_COL_USER_NO);
            }
            else if (listName == WAP_STATS_LIST_NAME)
            {
                dt.Columns.Add("# Files");
                dt.Columns.Add("Last Date", typeof(System.DateTime));
                dt.Columns.Add("# Lists");
                dt.Columns.Add(WAP_STATS_LIST_COL_NAME);
                dt.Columns.Add("Requests Last 30 Days (Approx)");
                dt.Columns.Add("Requests Last Day");
                dt.Columns.Add("# Site Collections");
                dt.Columns.Add("# Sites");
                dt.Columns.Add("Total Size (GB)");
                dt.Columns.Add("Total Size (MB)");
            }
        }

        /// <summary>
        /// Deletes every item of the list through one delete batch and, when asked, then empties
        /// the web's recycle bin. AllowUnsafeUpdates is enabled only for these writes and reset in
        /// finally. An exception is not caught here and reaches UpdateStatsList, which then skips
        /// filling the list.
        /// </summary>
        private void ClearStatsList(SPWeb myWeb, SPList statsList, Boolean emptyRecycleBin)
        {
            Log.Instance.WriteTrace(TraceLevel.Info, "Deleting existing items from " + statsList.Title  + " List", TraceSwitches.Statistics, true);
            StringBuilder batchCmd = BuildBatchDeleteCommand(statsList);
            try
            {
                myWeb.AllowUnsafeUpdates = true;
                myWeb.ProcessBatchData(batchCmd.ToString());
                Log.Instance.WriteTrace(TraceLevel.Info, "Items from " + statsList.Title  + " List have been deleted.", TraceSwitches.Statistics, true);
                if (emptyRecycleBin)
                {
                    // DeleteAll acts on the whole web's recycle bin, not only on items that came
                    // from this list.
                    myWeb.RecycleBin.DeleteAll();
                    Log.Instance.WriteTrace(TraceLevel.Info, "Items from Recycle Bin have been deleted.", TraceSwitches.Statistics, true);
                }
            }
            finally
            {
                myWeb.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Builds a Batch with one Delete method for each existing item id. GetItems is asked only
        /// for the ID field, which keeps the item fetch small. A list with no items yields an empty
        /// Batch element, and that batch is still sent.
        /// </summary>
        private StringBuilder BuildBatchDeleteCommand(SPList spList)
        {
            StringBuilder batchCmd = new StringBuilder();
            batchCmd.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            batchCmd.Append("<Batch>");
            string methodstr = "<Method><SetList Scope=\"Request\">" + spList.ID.ToString() + "</SetList>" +
                     "<SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
            foreach (SPListItem spItem in spList.GetItems(new string[] { "ID" }))
            {
                batchCmd.Append(String.Format(methodstr, spItem.ID.ToString()));
            }
            batchCmd.Append("</Batch>");
            return batchCmd;
        }

        /// <summary>
        /// Computes the farm rows. Counts, sizes and hits are summed over every row of the summary
        /// query for the reporting date, 30-day hits over the LAST30 query, and the server count
        /// comes from SPFarm.Local. All keys are added at the end, so an exception anywhere before
        /// that returns an empty dictionary and the farm list gets no rows.
        /// </summary>
        private Dictionary<string, decimal> PrepareFarmStatsDict(string asOfDate)
        {
            Dictionary<string, decimal> farmStatsDict = new Dictionary<string, decimal>();
            decimal wapCount;
            wapCount = 0;
            decimal countOfServers;
            countOfServers = 0;
            decimal Sites;
            Sites = 0;
            decimal Hosted_Sites;
            Hosted_Sites = 0;
            decimal Lists;
            Lists = 0;
            decimal Files;
            Files = 0;
            decimal Size;
            Size = 0;
            decimal Hits;
            Hits = 0;
            decimal adjustedHits;
            adjustedHits = 0;
            decimal displayValue;

            try
            {
                DateTime tempDate = Convert.ToDateTime(asOfDate);
                DataTable dtWAPSummary = GetWAPSummaryDT(asOfDate);
                int isANL;
                int hitValue;
                foreach (DataRow drWAP in dtWAPSummary.Rows)
                {
                    //Sum the All Row  
                    wapCount += Conversions.xc2Int(drWAP["AppCount"]);
                    // Each summary row carries AppCount 1, so wapCount ends up as the number of
                    // returned rows. Sites sums the site collection counts and Hosted_Sites sums
                    // the site counts.
                    Sites += Conversions.xc2Int(drWAP["SiteCollection"]);
                    Hosted_Sites += Conversions.xc2Int(drWAP["SiteCount"]);
                    Lists += Conversions.xc2Int(drWAP["ListCount"]);
                    Files += Conversions.xc2Int(drWAP["FileCount"]);
                    Size += Conversions.xc2decimal(drWAP["Size"]);
                    isANL = Conversions.xc2Int(drWAP["isANL"]);
                    hitValue = Conversions.xc2Int(drWAP["HITS"]);

                    adjustedHits = 0;
                    // The summary query negates the hits of web applications without analytics
                    // data. Non-negative analytics hits are kept as they are, and everything else
                    // goes through Math.Abs. Example: a row with isANL 1 and HITS 300 and a row
                    // with isANL 0 and HITS -120 give Hits 300 + 120 = 420.
                    if ((isANL == 1) && (hitValue >= 0))
                    {
                        adjustedHits = hitValue; //the query has done the check earlier (SP query=> X - (-X) = 2X) so added x only
                    }
                    else
                    {
                        adjustedHits = Math.Abs(hitValue);                 //abs of x should be x
                    }
                    Hits += adjustedHits;
                }

                // The same summary query run over the LAST30 range; only its hit columns feed this
                // total.
                DataTable dtSummary_Last30_WAP = GetWAPSummaryDT(LAST_30_DAYS);
                decimal Hits_Last30 = 0;
                foreach (DataRow dr in dtSummary_Last30_WAP.Rows)
                {
                    isANL = Conversions.xc2Int( dr["isANL"]);
                    hitValue = Conversions.xc2Int(dr["HITS"]);

                    adjustedHits = 0;
                    if ((isANL == 1) && (hitValue >= 0))
                    {
                        adjustedHits = hitValue; //the query has done the check earlier (SP query=> X - (-X) = 2X) so added x only
                    }
                    else
                    {
                        adjustedHits = Math.Abs(hitValue);
                    }

                    Hits_Last30 += adjustedHits;
                }

                // The server count comes from the live farm object, not from the database.
                displayValue = Conversions.xc2decimal( GetServerCount(SPFarm.Local) );
                countOfServers += displayValue;

                farmStatsDict.Add(FARM_STATS_LIST_ROW_WAP_NO, wapCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SERVER_NO, countOfServers);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SITE_COLL_NO, Sites);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SITE_NO, Hosted_Sites);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_LIST_NO, Lists);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_FILE_NO, Files);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SIZE_MB, Size);
                // GB is derived from the MB total and rounded to two places: 3072.5 MB gives 3.00
                // and 1500 MB gives 1.46.
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SIZE_GB, Math.Round(Size / 1024, 2));
                farmStatsDict.Add(FARM_STATS_LIST_ROW_REQ_NO, Hits);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_REQ_30_NO, Hits_Last30);
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, "Error occured while processing the Farm Stats Data.");
                //trap exception and do not terminate, we still want to try to get the data
            }
            return farmStatsDict;
        }


        /// <summary>
        /// Counts the servers that have at least one online service instance whose type is in
        /// DisplayServices. The break after the first match counts each server once, however many
        /// listed services it runs. A server with no online instance at all is rejected first by
        /// ServerEnabled.
        /// </summary>
        public int GetServerCount(SPFarm myFarm)
        {
            int retVal = 0;
            foreach (SPServer srv in myFarm.Servers)
            {
                if (ServerEnabled(srv))
                {
                    //Display list Services
                    foreach (SPServiceInstance si in srv.ServiceInstances)
                    {
                        int listNbr = ServiceDisplayable(si);
                        if ((si.Status == SPObjectStatus.Online) && (listNbr >= 0))
                        {
                            retVal++;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        private string RemoveSlash(string relativeUrl)
        {
            // Remove starting slash of a "relative url"
            if (relativeUrl.StartsWith("/"))
            {
                relativeUrl = relativeUrl.Remove(0, 1);
            }

            return relativeUrl;
        }

        /// <summary>
        /// Becomes true as soon as one service instance is Online. The loop still visits the rest,
        /// but nothing can turn the result back to false.
        /// </summary>
        public bool ServerEnabled(SPServer spSer)
        {
            bool returnVal = false;
            foreach (SPServiceInstance si in spSer.ServiceInstances)
            {
                if ((returnVal == false) && (si.Status == SPObjectStatus.Online))
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns the position of the object's full type name in DisplayServices, or -1 when the
        /// name is absent. GetServerCount only tests the result for &gt;= 0.
        /// </summary>
        public int ServiceDisplayable(object srv)
        {
            for (int loopC = 0; loopC < DisplayServices.Count; loopC++)
            {
                if (srv.GetType().ToString() == DisplayServices[loopC])
                {
                    return loopC;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds one WAPStatData per web application id from the summary query. The first row for
        /// an id sets the name, tagged when the id is in WAPExclude. Later rows for the same id
        /// raise the counts, size and hits to the larger value instead of adding them. A second
        /// pass fills SummaryRequestCountApprox from the LAST30 query. A row that fails is logged
        /// and skipped.
        /// </summary>
        private Dictionary<Guid, WAPStatData> PrepareWAPStatsDict(string asOfDate)
        {
            Dictionary<Guid, WAPStatData> wapStatsDict = new Dictionary<Guid, WAPStatData>();
            WAPStatData wData;

            string wapName = string.Empty;
            string wapGuidStr;
            Guid wapGuid;

            int isAdmin;
            int Hits;
            int wHits;
            DateTime reportDate;

            string errorMessage = string.Empty;

            reportDate = Convert.ToDateTime(asOfDate);

            //Aggregate Section (for all WAP)
            DataTable dtWAPSumm = GetWAPSummaryDT(asOfDate);
            foreach (DataRow dr in dtWAPSumm.Rows)
            {
                // Reset on each row, so an error message never names the previous web application.
                wapName = string.Empty;
                try
                {
                    wapName = Conversions.xc2string(dr["WAP"]);

                    wapGuidStr = Conversions.xc2string(dr["WAPGUID"]);
                    // A WAPGUID that is not a valid Guid throws here, and the catch skips the row.
                    wapGuid = new Guid(wapGuidStr.Trim());

                    bool isRecordExists = true;
                    if (!wapStatsDict.TryGetValue(wapGuid, out wData))
                    {
                        wData = new WAPStatData();
                        isRecordExists = false;
                    }
                    if (!isRecordExists)
                    {
                        if (WAPExclude.Contains(wapGuid))
                        {
                            wapName += " (excluded from Discovery)";
                        }
                        wData.WAPName = wapName;
                    }

                    int SiteCollCount = Conversions.xc2Int(dr["SiteCollection"]);
                    // Example: rows for one id with SiteCollection 12 and then 15 give 15, not 27.
                    wData.SiteCollCount = isRecordExists ? Math.Max(wData.SiteCollCount, SiteCollCount) : SiteCollCount;

                    int SiteCount = Conversions.xc2Int(dr["SiteCount"]);
                    wData.SiteCount = isRecordExists ? Math.Max(wData.SiteCount, SiteCount) : SiteCount;

                    int ListCount = Conversions.xc2Int(dr["ListCount"]);
                    wData.ListCount = isRecordExists ? Math.Max(wData.ListCount, ListCount) : ListCount;

                    int FileCount = Conversions.xc2Int(dr["FileCount"]);
                    wData.FileCount = isRecordExists ? Math.Max(wData.FileCount, FileCount) : FileCount;

                    decimal WSize = Conversions.xc2decimal(dr["Size"]);
                    wData.SizeMB = isRecordExists ? Math.Max(wData.SizeMB, WSize) : WSize;
                    // GB is recomputed from the kept MB on every row, so it always matches the
                    // larger size.
                    wData.SizeGB = Math.Round(wData.SizeMB / 1024, 2);

                    isAdmin = Conversions.xc2Int(dr["isANL"]);
                    Hits = Conversions.xc2Int(dr["HITS"]);

                    if ((isAdmin == 1) && (Hits >= 0))
                    {
                        wHits = Hits; //the query has done the check earlier (SP query=> X - (-X) = 2X) so added x only
                    }
                    else
                    {
                        wHits = Math.Abs(Hits);
                    }

                    wData.RequestCount = isRecordExists ? Math.Max(wData.RequestCount, wHits) : wHits;
                    wData.ReportDate = reportDate;
                    if (!isRecordExists)
                    {
                        // The -1 start lets Math.Max in the 30-day pass take any real count,
                        // including zero.
                        wData.SummaryRequestCountApprox = INITIAL_VALUE_TO_BE_OVERRIDEN;
                        wapStatsDict.Add(wapGuid, wData);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error occured while processing data for ";
                    if (String.IsNullOrEmpty(wapName))
                    {
                        errorMessage += "one of the Web Applications";
                    }
                    else
                    {
                        errorMessage += wapName;
                    }
                    ProcessStatException(ex, errorMessage);
                    //swallowing exception so that we can keep processing the rest of the data
                }
            }

            errorMessage = "Error occured while processing Requests Last 30 Days for ";
            // The outer try covers the LAST30 query itself, and the inner try lets a single bad
            // row fail on its own.
            try
            {
                //Last 30 Days
                DataTable dtWAPLast30 = GetWAPSummaryDT(LAST_30_DAYS);
                foreach (DataRow dr in dtWAPLast30.Rows)
                {
                    try
                    {
                        wapGuidStr = Conversions.xc2string(dr["WAPGUID"]);
                        wapGuid = new Guid(wapGuidStr.Trim());

                        isAdmin = Conversions.xc2Int(dr["isANL"]);
                        Hits = Conversions.xc2Int(dr["HITS"]);

                        if ((isAdmin == 1) && (Hits >= 0))
                        {
                            wHits = Hits; //the query has done the check earlier (SP query=> X - (-X) = 2X) so added x only
                        }
                        else
                        {
                            wHits = Math.Abs(Hits);
                        }

                        // 30-day rows for web applications missing from the main summary are
                        // ignored.
                        if (wapStatsDict.TryGetValue(wapGuid, out wData))
                        {
                            wData.SummaryRequestCountApprox = Math.Max(wData.SummaryRequestCountApprox, wHits); //even if the returnvalue is negative, max should work
                            wapStatsDict[wapGuid] = wData;
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessStatException(ex, errorMessage + "some of the Web Applications.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, errorMessage + "all Web Applications.");
            }

            return wapStatsDict;
        }

        /// <summary>
        /// SP ANALYTICS
        /// </summary>
        /// <param name="asOfDate"></param>
        /// <returns></returns>
        public DataTable GetWAPSummaryDT(string asOfDate)
        {
            // Runs the web application summary for one date range. The date string is turned into
            // start and end dates, shifted to the last discovery day, and bound as parameters.
            // Counts and sizes come from the latest day on or before the farm's most recent
            // discovery end. Hits are summed over the range, and the union splits web applications
            // by whether they have analytics rows in that range.
            DateTime asOfDateStart;
            asOfDateStart = default(DateTime); //12a.m. 
            DateTime asOfDateEnd;
            asOfDateEnd = default(DateTime); //11:59 p.m
            AccessableObjects.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);

            if (CalculateDiscoveryOffset)
            {
                OffsetByDiscovery(ref asOfDateStart, ref asOfDateEnd, blnOffsetDiscovery);
            }

            Dictionary<string, object> myParms = new Dictionary<string, object>();
            myParms.Add("@FARMGUID", SharePointHelper.FarmId);
            myParms.Add("@STARTDATE", asOfDateStart);
            myParms.Add("@ENDDATE", asOfDateEnd);
            
            // Part one takes web applications whose MAX(isANL) in the range is 1 and returns
            // positive analytics hits with isANL 1. Part two needs that maximum to exist and
            // differ from 1, and its join drops historical rows. Part three covers web
            // applications with no rows in the range (NULL) and keeps historical rows. Parts two
            // and three negate the hit sum and return isANL 0. ORDER BY 1 sorts by FARMGUID.
            string SummaryQuery = @"SELECT   xcTopHierarchy.FARMGUID
                    ,xcTopHierarchy.WAP
                    ,1 as AppCount
                    ,Sum(xcTopHierarchy.IsSite) as SiteCollection,
                    SUM(xcSiteInfo.ListCount) as ListCount, SUM(xcSiteInfo.SiteCount) as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
                    SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
                    (SELECT  SUM(S.Hits) FROM   xcSiteInfo S
                    INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
                    INNER JOIN xcDay D ON S.DayId = D.DayId 
                    WHERE T.WAPGUID=xcTopHierarchy.WAPGUID
                    and D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE and isANL = 1) as HITS,
                    1 as isANL,Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity, 'a' as URL, 'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
                    FROM  xcSiteInfo INNER JOIN
                    xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.isSite=1  
                    WHERE xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID))
                    and(SELECT MAX(S.isANL) from xcSiteInfo AS S INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
                    INNER JOIN xcDay D ON S.DayId = D.DayId 
                    and D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE
                    where T.WAPGUID=xcTopHierarchy.WAPGUID) = 1
                    GROUP BY xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
                    UNION
                    SELECT    xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP,1 as AppCount, Sum(xcTopHierarchy.IsSite) as SiteCollection, SUM(xcSiteInfo.ListCount) as ListCount, SUM(xcSiteInfo.SiteCount)as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
                    SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
                    SUM(-1*xcSiteInfo.Hits) as HITS, 0 as isANL, Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity,'a' as URL, 'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
                    FROM         xcSiteInfo INNER JOIN
                    xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.isSite=1 and xcTopHierarchy.IsHistorical = 0
                    WHERE xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID))
                    and(SELECT MAX(S.isANL) from xcSiteInfo AS S INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
                    INNER JOIN xcDay D ON S.DayId = D.DayId 
                    and D.FullDate <= @ENDDATE
                    and D.FullDate >= @STARTDATE
                    where T.WAPGUID=xcTopHierarchy.WAPGUID )<> 1
                    GROUP BY xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
                    UNION
                    SELECT    xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP,1 as AppCount, Sum(xcTopHierarchy.IsSite) as SiteCollection, SUM(xcSiteInfo.ListCount) as ListCount, SUM(xcSiteInfo.SiteCount)as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
                    SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
                    SUM(-1*xcSiteInfo.Hits) as HITS, 0 as isANL, Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity,'a' as URL, 'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
                    FROM         xcSiteInfo INNER JOIN
                    xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.isSite=1  
                    WHERE xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID))
                    and(SELECT MAX(S.isANL) from xcSiteInfo AS S INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
                    INNER JOIN xcDay D ON S.DayId = D.DayId 
                    and D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE
                    where T.WAPGUID=xcTopHierarchy.WAPGUID )is NULL
                    GROUP BY xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
                    ORDER BY 1";             

            
            return _DAO.GetDataTable(SummaryQuery, myParms);
        }

        /// <summary>
        /// Builds one SiteCollStatData per site collection id in three passes. Hits, users and
        /// counts come from GetSiteHitsDS for the reporting date, 30-day hits from the LAST30 run
        /// of the same query, and then sizes from GetSiteStorageDS. The later passes only update
        /// ids already present, so a site collection missing from the first pass never appears.
        /// Each pass logs failing rows and continues.
        /// </summary>
        private Dictionary<string, SiteCollStatData> PrepareSiteCollStatsDict(string asOfDate)
        {
            Dictionary<string, SiteCollStatData> siteCollStatsDict = new Dictionary<string, SiteCollStatData>();
            SiteCollStatData sCollData, sCollDataFromDict;

            string wapName = null;
            string siteName = null;

            Guid WAPGuid;
            string siteGuid;

            int isAdmin;
            byte isHistorical;
            decimal Users;
            int Hits;
            int sHits;

            bool isWAPExcluded;
            DateTime reportDate;

            string errorMessage = string.Empty;

            reportDate = Convert.ToDateTime(asOfDate);

            DataTable dtSHits = GetSiteHitsDS(asOfDate);
            foreach (DataRow dr in dtSHits.Rows)
            {
                wapName = string.Empty;
                siteName = string.Empty;

                try
                {
                    wapName = Conversions.xc2string(dr["WAP"]);
                    WAPGuid = new Guid(Conversions.xc2string(dr["WAPGUID"]));
                    isWAPExcluded = WAPExclude.Contains(WAPGuid);

                    // Site collections of dashboard-excluded web applications are skipped without
                    // a log entry.
                    if ((DashboardWAPExcludeGuidList == null) || !DashboardWAPExcludeGuidList.Contains(WAPGuid))
                    {
                        siteGuid = Conversions.xc2string(dr["SITEGUID"]);
                        sCollData = new SiteCollStatData();

                        sCollData.SiteCollURL = Conversions.xc2string(dr["SITEURL"]);
                        // Exclusion entries are matched with IndexOf against the lower-cased URL,
                        // so an entry found anywhere in the URL counts as a match.
                        string checkURL = sCollData.SiteCollURL.ToLower();
                        bool isSCollURLExcluded = false;
                        foreach (string s in URLExclude)
                        {
                            //If URL to be excluded met, do not add the list item
                            if ( checkURL.IndexOf(s) >= 0 )
                            {
                                isSCollURLExcluded = true;
                                break;
                            }
                        }
                        // Either exclusion source adds the same suffix to the site collection
                        // name.
                        isWAPExcluded |= isSCollURLExcluded;

                        siteName = Conversions.xc2string(dr["SITE"]);
                        sCollData.SiteCollName = siteName;
                        if (isWAPExcluded)
                        {
                            sCollData.SiteCollName += " (excluded from Discovery)";
                        }

                        sCollData.SiteCount = Conversions.xc2Int(dr["SiteCount"]);
                        sCollData.ListCount = Conversions.xc2Int(dr["ListCount"]);
                        sCollData.FileCount = Conversions.xc2Int(dr["FileCount"]);
                        // -1 marks a size that is not yet known, and the storage pass replaces it.
                        sCollData.SizeMB = -1;
                        sCollData.SizeGB = -1;

                        isAdmin = Conversions.xc2Int(dr["isANL"]);
                        isHistorical = Conversions.xc2byte(dr["isHistorical"]);

                        Users = Conversions.xc2decimal(dr["Users"]);
                        // Users is the daily average computed by the query. It is rounded to two
                        // places for analytics rows and set to 0 otherwise. Example: 140 users
                        // over a 7-day range give 20.00.
                        decimal Users_Last30 = isAdmin == 1 ? Math.Round(Users, 2) : 0;
                        sCollData.UserCount = Users_Last30;

                        // Non-historical analytics rows keep their hit sum as it is. Every other
                        // row goes through Math.Abs, which also covers the raw hit counts returned
                        // by the second part of the query.
                        Hits = Conversions.xc2Int(dr["Hits"]);

                        //isHistorical was not evaluated in the where clause for first query
                        if ((isAdmin == 1) && (isHistorical == 0))
                        {
                            sHits = Hits;
                        }
                        else
                        {
                            sHits = Math.Abs(Hits);
                        }
                        sCollData.RequestCount = sHits;
                        sCollData.ReportDate = reportDate;

                        sCollData.SummaryRequestCountApprox = INITIAL_VALUE_TO_BE_OVERRIDEN;

                        // The first row for a site collection id wins. A later duplicate is
                        // compared with IsEqual and only logged when it differs.
                        if (!siteCollStatsDict.ContainsKey(siteGuid))
                        {
                            siteCollStatsDict.Add(siteGuid, sCollData);
                        }
                        else
                        {
                            //This should ideally never be executed
                            sCollDataFromDict = siteCollStatsDict[siteGuid];
                            if (!sCollDataFromDict.IsEqual(sCollData))
                            {
                                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning, "PrepareSiteCollStatsDict(): The SiteCollStatsDict object already has a different value for the key " + siteGuid, TraceSwitches.Statistics, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error occured while processing data for ";
                    if (string.IsNullOrEmpty(siteName))
                    {
                        errorMessage += "one of the Site Collections";
                    }
                    else
                    {
                        errorMessage += siteName;
                    }
                    errorMessage += " from ";
                    if (string.IsNullOrEmpty(wapName))
                    {
                        errorMessage += "one of the Web Applications";
                    }
                    else
                    {
                        errorMessage += wapName;
                    }
                    ProcessStatException(ex, errorMessage);
                }
            }

            //last 30
            errorMessage = "Error occured while processing Requests Last 30 Days for ";
            try
            {
                DataTable dtSHits_Last30 = GetSiteHitsDS(LAST_30_DAYS);
                foreach (DataRow dr in dtSHits_Last30.Rows)
                {
                    wapName = string.Empty;
                    try
                    {
                        wapName = Conversions.xc2string(dr["WAP"]);

                        siteGuid = Conversions.xc2string(dr["SITEGUID"]);

                        // Only ids created in the first pass are updated.
                        if (siteCollStatsDict.TryGetValue(siteGuid, out sCollData))
                        {
                            isAdmin = Conversions.xc2Int(dr["isANL"]);
                            isHistorical = Conversions.xc2byte(dr["isHistorical"]);

                            Hits = Conversions.xc2Int(dr["Hits"]);
                            //isHistorical was not evaluated in the where clause for this query, so did not have to ignore isHistorical
                            if ((isAdmin == 1) && (isHistorical == 0))
                            {
                                sHits = Hits;
                            }
                            else
                            {
                                sHits = Math.Abs(Hits);
                            }

                            // This is an assignment, not Math.Max: when several 30-day rows share
                            // an id, the last one read sets the value.
                            sCollData.SummaryRequestCountApprox = sHits; //The main point here is that the previous value is being overwritten
                            siteCollStatsDict[siteGuid] = sCollData;
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage += "some of the Site Collections";
                        if (! string.IsNullOrEmpty(wapName)) {
                            errorMessage = errorMessage + " from WAP " + wapName;
                        }
                        ProcessStatException(ex, errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, errorMessage + "all Site Collections.");
            }

            errorMessage = "Error occured while processing the storage values for ";
            //storage 
            try
            {
                // The storage query returns a row for each day in the range for each site
                // collection and has no ORDER BY, so the size kept for an id comes from whichever
                // of its rows is read last.
                DataTable dtSSize = GetSiteStorageDS(asOfDate);
                foreach (DataRow dr in dtSSize.Rows)
                {
                    try
                    {
                        siteGuid = Conversions.xc2string(dr["SITEGUID"]);

                        if (siteCollStatsDict.TryGetValue(siteGuid, out sCollData))
                        {
                            sCollData.SizeMB = Conversions.xc2decimal(dr["Size"]);
                            // Example: 2560 MB gives 2.50 GB.
                            sCollData.SizeGB = Math.Round(sCollData.SizeMB / 1024, 2);
                            siteCollStatsDict[siteGuid] = sCollData;
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessStatException(ex, errorMessage + "some of the Site Collections.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, errorMessage + "all Site Collections.");
            }
            return siteCollStatsDict;
        }


        /// <summary>
        /// SP ANALYTICS
        /// </summary>
        /// <param name="asOfDate"></param>
        /// <returns></returns>
        public DataTable GetSiteHitsDS(string asOfDate)
        {   
            // Returns per-site-collection activity for a date range. The first part covers site
            // collections with any analytics row: counts and owner from the @ENDDATE day, hits
            // summed over the range, and Users as total users divided by the days in the range.
            // The second part covers site collections with no analytics row in the range and
            // returns that day's isANL 0 row. Rows are sorted by the 17th column, Hits, in
            // descending order.
            DateTime asOfDateStart;
            asOfDateStart = default(DateTime); //12a.m. 
            DateTime asOfDateEnd;
            asOfDateEnd = default(DateTime); //11:59 p.m
            AccessableObjects.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);
            string strUser = SharePointHelper.getControlPointAppPoolAccount().ToLower();

            if (CalculateDiscoveryOffset)
            {
                OffsetByDiscovery(ref asOfDateStart, ref asOfDateEnd, blnOffsetDiscovery);
            }

            Dictionary<string, object> myParms = new Dictionary<string, object>();
            myParms.Add("@FARMGUID", SharePointHelper.FarmId);
            myParms.Add("@STARTDATE", asOfDateStart);
            myParms.Add("@ENDDATE", asOfDateEnd);
            myParms.Add("@USERNAME", strUser);

            // isAdmin is 1 & (isHistorical + 1): isHistorical 0 gives 1 & 1 = 1, and isHistorical
            // 1 gives 1 & 2 = 0. The Users divisor is DATEDIFF + 1, so a range from day 1 to day 7
            // divides by 7 and a single-day range divides by 1.
            string query = @"SELECT ( 1 & (xcTopHierarchy.isHistorical +1)) as isAdmin ,
                                     Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
                                     Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, xcTopHierarchy.WAP,
                                     Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
                                     Convert(varchar(50),xcTopHierarchy.WEBURL) as WEBURL,
                                     (select S.ListCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as ListCount,
                                     (select S.SiteCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as SiteCount,   
                                     (select S.filecount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as FileCount,
                                     (select S.Owner from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as Owner,
                                     (SELECT MIN(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
                                      where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as MinDate,
                                     (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
                                      where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1) as MaxDate,
                                     (SELECT SUM(S.Hits) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId
                                      where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID 
                                            and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE ) as Hits,
                                     (SELECT SUM(S.USERS)/(DateDiff(day, (select MIN(D1.FullDate) 
                                      from xcSiteInfo S1 
                                      INNER JOIN xcDay D1 on S1.DayId = D1.DayId 
                                      where S1.isANL=1 and S1.SITEGUID=xcTopHierarchy.SITEGUID and S1.FARMGUID = xcTopHierarchy.FARMGUID and D1.FullDate <= @ENDDATE AND D1.FullDate >= @STARTDATE AND S1.USERS>0), @ENDDATE) +1) 
                                      from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
                                      where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as OldUsers,
                                      (select isnull(sum(users),0)/(select datediff (day, @STARTDATE, @ENDDATE )+ 1)
                                 from xcSiteInfo s, xcDay d where d.dayid = s.dayid and s.isANL=1 and s.siteguid = xcTopHierarchy.SITEGUID
                                 and D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as Users,
                                    1 as isANL, '' as Experience,  
                                    0 as rowOrder, 
                                    xcTopHierarchy.isHistorical,
                                   (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
                                       where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID   and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
                                   FROM xcTopHierarchy  
                                   where exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID
                                        and S.isANL = 1)  
                                   and xcTopHierarchy.IsSite=1 
                                   and xcTopHierarchy.FARMGUID= @FARMGUID  
                            union
                             SELECT (1 & (xcTopHierarchy.isHistorical +1)) as isAdmin ,Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
                               Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, xcTopHierarchy.WAP,
                               Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
                               xcTopHierarchy.WEBURL, xcSiteInfo.ListCount, xcSiteInfo.SiteCount, xcSiteInfo.FileCount, xcSiteInfo.Owner, xcDay.FullDate as MinDate, xcDay.FullDate as MaxDate,
                               Hits, 0 as OldUsers, Users, 0 as isANL, '' as Experience, 0 as rowOrder, xcTopHierarchy.isHistorical,
                                (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
                                     where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
                               FROM xcSiteInfo 
                                   INNER JOIN xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
                                   INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId 
                              where not exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId 
                                        and  D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE 
                                        and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and S.isANL = 1)  and 
                              xcDay.FullDate = @ENDDATE and isANL=0 and xcTopHierarchy.FARMGUID= @FARMGUID 
                              ORDER BY 17 desc";

            return _DAO.GetDataTable(query, myParms);
        }


        /// <summary>
        /// Returns storage rows for every site collection in the farm on each day of the shifted
        /// range. PrepareSiteCollStatsDict takes SITEGUID and Size from them.
        /// </summary>
        public DataTable GetSiteStorageDS(string asOfDate)
        {
            DateTime asOfDateStart;
            asOfDateStart = default(DateTime); //12a.m. 
            DateTime asOfDateEnd;
            asOfDateEnd = default(DateTime); //11:59 p.m
            AccessableObjects.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);
            string strUser = SharePointHelper.getControlPointAppPoolAccount().ToLower();

            if (CalculateDiscoveryOffset)
            {
                OffsetByDiscovery(ref asOfDateStart, ref asOfDateEnd, blnOffsetDiscovery);
            }

            Dictionary<string, object> myParms = new Dictionary<string, object>();
            myParms.Add("@FARMGUID", SharePointHelper.FarmId);
            myParms.Add("@STARTDATE", asOfDateStart);
            myParms.Add("@ENDDATE", asOfDateEnd);
            myParms.Add("@USERNAME", strUser);

            string query = @"SELECT 
1,
  Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID,
  xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
  xcTopHierarchy.WAPGUID, xcTopHierarchy.WAP,
  Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, 
  xcTopHierarchy.SITE, xcTopHierarchy.SITEURL, 
  xcTopHierarchy.CONTENTDB as CONTENTDB, 
  xcTopHierarchy.WEBURL, 
  xcSiteInfo.ListCount, xcSiteInfo.SiteCount, 
  xcSiteInfo.FileCount, xcSiteInfo.Owner, xcSiteInfo.Size, 
  xcSiteInfo.SizeRaw, xcSiteInfo.Quota, xcSiteInfo.Inserted, 
  0 as rowOrder
  FROM xcSiteInfo 
  INNER JOIN xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
  INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId 
  where xcDay.FullDate <= @ENDDATE AND xcDay.FullDate >= @STARTDATE 
  And xcTopHierarchy.FARMGUID= @FARMGUID";

            return _DAO.GetDataTable(query, myParms);
        }
 
        /// <summary>
        /// Shifts a multi-day range by the number of days between today and the last discovery day.
        /// A discovery two days ago gives an offset of -2: both dates move two days back when
        /// bOffsetAsOfDate is true, and only the end date moves otherwise. A single-day range, or a
        /// farm with no recorded discovery, is left unchanged.
        /// </summary>
        public void OffsetByDiscovery(ref DateTime asOfDate, ref DateTime asOfDateEnd, bool bOffsetAsOfDate)
        {
            if (asOfDate != asOfDateEnd)
            {
                // Date strips the time, so the difference between two midnights is a whole number
                // of days and the int cast below loses nothing.
                System.DateTime LastDiscovery = _DAO.GetLastDiscoveryTime(SharePointHelper.FarmId).Date;
                if (LastDiscovery > System.DateTime.MinValue)
                {
                    DateTime WeDateCompareDate = System.DateTime.Now.Date;
                    int wedeOffset = (int)(LastDiscovery - WeDateCompareDate).TotalDays;

                    if (bOffsetAsOfDate) {
                        asOfDate = asOfDate.AddDays(wedeOffset);
                    }
                    asOfDateEnd = asOfDateEnd.AddDays(wedeOffset);
                }
            }
        }

        #endregion
    }
}
