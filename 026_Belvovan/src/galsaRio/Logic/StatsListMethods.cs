/*
 * Rebuilds three statistics lists (farm, web application and site collection) in the configuration
 * root site by deleting every existing item and then inserting fresh rows computed from summary
 * data sets. UpdateStatsList runs elevated, opens the web, finds the list by name, and calls
 * ClearStatsList before FillStatsList. FillStatsList first asks the database for the latest
 * processable date, and it writes nothing but a warning when there is none. The Prepare methods
 * turn data sets from the wrapper methods into dictionaries keyed by statistic name, web
 * application GUID or site GUID. They merge a one-day pass, a last-30-days pass and, for site
 * collections, a storage pass. Rows that fail are mostly logged and skipped, so one bad row does
 * not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Belvovan;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;
using System.Web;
using Microsoft.SharePoint;
using galsaRio.Reports;
using DiscoveryService.Framework;

namespace galsaRio.Logic
{
    /// <summary>
    /// This class has methods for creating &amp; updating statistic SharePoint lists.
    /// </summary>
    public static class StatsListMethods
    {
        /// <summary>
        /// Placeholder written into SummaryRequestCountApprox and, for site collections, into
        /// SizeMB and SizeGB before the later passes run. A later pass replaces it only for keys it
        /// finds, so an entry with no matching 30-day or storage row keeps -1, and that -1 reaches
        /// the list. In the web application 30-day pass, Math.Max(-1, hits) with non-negative hits
        /// gives the hits: Math.Max(-1, 12) is 12.
        /// </summary>
        private const int INITIAL_VALUE_TO_BE_OVERRIDEN = -1;
        /// <summary>
        /// Upper bound on the length of a string that SetListColumnValue stores in a list field;
        /// longer strings are cut to this many characters.
        /// </summary>
        public const int MAX_STRING_COL_LEN = 255;

        #region "SharePoint List Names/Column Markers"
        /// <summary>
        /// Farm Statistics List Name
        /// </summary>
        public const string FARM_STATS_LIST_NAME = "Farm Statistics";

        /// <summary>
        /// Web Application Statistics List Name
        /// </summary>
        public const string WAP_STATS_LIST_NAME = "Web Application Statistics";

        /// <summary>
        /// Site Collection Statistics List Name
        /// </summary>
        public const string SITE_STATS_LIST_NAME = "Site Collection Statistics";

        /// <summary>
        /// Farm Statistics List Template Name
        /// </summary>
        public const string FARM_STATS_LIST_TEMPLATE_NAME = "ControlPoint Farm Statistics";

        /// <summary>
        /// Web Application Statistics List Template Name
        /// </summary>
        public const string WAP_STATS_LIST_TEMPLATE_NAME = "ControlPoint Web Application Statistics";

        /// <summary>
        /// Site Collection Statistics List Template Name
        /// </summary>
        public const string SITE_STATS_LIST_TEMPLATE_NAME = "ControlPoint Site Collection Statistics";

        /// <summary>
        /// Statistic Name Column in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_COL_NAME = "Statistic Name";

        /// <summary>
        /// Value Column in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_COL_VALUE = "Value";

        /// <summary>
        /// # Web Applications Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_WAP_NO = "# Web Applications";

        /// <summary>
        /// # Servers Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_SERVER_NO = "# Servers";

        /// <summary>
        /// # Site Collections Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_SITE_COLL_NO = "# Site Collections";

        /// <summary>
        /// # Sites Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_SITE_NO = "# Sites";

        /// <summary>
        /// # Lists Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_LIST_NO = "# Lists";

        /// <summary>
        /// # Files Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_FILE_NO = "# Files";

        /// <summary>
        /// Total Size (MB) Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_SIZE_MB = "Total Size (MB)";

        /// <summary>
        /// Total Size (GB) Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_SIZE_GB = "Total Size (GB)";

        /// <summary>
        /// Requests Last Day Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_REQ_NO = "Requests Last Day";

        /// <summary>
        /// Requests Last 30 Days (Approx) Row in the Farm Statistics List
        /// </summary>
        public const string FARM_STATS_LIST_ROW_REQ_30_NO = "Requests Last 30 Days (Approx)";

        /// <summary>
        /// Web Applications Name Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_NAME = "Web Application Name";

        /// <summary>
        /// # Site Collections Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_SITE_COLL_NO = "# Site Collections";

        /// <summary>
        /// # Sites Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_SITE_NO = "# Sites";

        /// <summary>
        /// # Lists Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_LIST_NO = "# Lists";

        /// <summary>
        /// # Files Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_FILE_NO = "# Files";

        /// <summary>
        /// Total Size (MB) Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_SIZE_MB = "Total Size (MB)";

        /// <summary>
        /// Total Size (GB) Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_SIZE_GB = "Total Size (GB)";

        /// <summary>
        /// Requests Last Day Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_REQ_NO = "Requests Last Day";

        /// <summary>
        /// Requests Last 30 Days (Approx) Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_REQ_30_NO = "Requests Last 30 Days (Approx)";

        /// <summary>
        /// Last Date Column in the Web Application Statistics List
        /// </summary>
        public const string WAP_STATS_LIST_COL_LAST_DATE = "Last Date";

        /// <summary>
        /// Site Collections Name Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_NAME = "Site Collection Name";

        /// <summary>
        /// URL Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_URL = "URL";

        /// <summary>
        /// # Sites Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_SITE_NO = "# Sites";

        /// <summary>
        /// # Lists Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_LIST_NO = "# Lists";

        /// <summary>
        /// # Files Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_FILE_NO = "# Files";

        /// <summary>
        /// Total Size (MB) Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_SIZE_MB = "Total Size (MB)";

        /// <summary>
        /// Total Size (GB) Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_SIZE_GB = "Total Size (GB)";

        /// <summary>
        /// Requests Last Day Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_REQ_NO = "Requests Last Day";

        /// <summary>
        /// # Users Last Day Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_USER_NO = "# Users Last Day";

        /// <summary>
        /// Requests Last 30 Days (Approx) Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_REQ_30_NO = "Requests Last 30 Days (Approx)";

        /// <summary>
        /// Last Date Column in the Site Collection Statistics List
        /// </summary>
        public const string SITE_STATS_LIST_COL_LAST_DATE = "Last Date";

        #endregion

        #region "Constants"
        /// <summary>
        /// This value denotes LAST 30 Days data in the all_sites or all_wap_report page
        /// </summary>
        public const string LAST_30_DAYS = "LAST30";
        #endregion

        #region "Utility Private Methods"
        /// <summary>
        /// Reads a database cell as an int, giving 0 for null, DBNull or anything Common.IsNumeric
        /// rejects. Otherwise the cell's string form goes through int.Parse, and its
        /// FormatException or OverflowException reaches the caller, where the Prepare methods'
        /// catch blocks log it.
        /// </summary>
        private static int xc2int(object os)
        {
            if (os == null || os is DBNull)
            {
                return 0;
            }
            if (Common.IsNumeric(os))
            {
                return int.Parse(os.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Same conversion as xc2int but to byte, used for the isHistorical flag. A numeric string
        /// above 255 or below 0 makes byte.Parse throw OverflowException, which the calling row's
        /// catch logs before skipping that row.
        /// </summary>
        private static byte xc2byte(object os)
        {
            if (os == null || os is DBNull)
            {
                return 0;
            }
            if (Common.IsNumeric(os))
            {
                return byte.Parse(os.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Logs a failure as up to three Error-level trace lines: a fixed banner, then the message
        /// when it is not null or empty, then the full exception text when ex is not null. Passing
        /// null for both still writes the banner.
        /// </summary>
        private static void ProcessStatException(Exception ex, string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Error, "**************STATS LIST EXCEPTION******************", Traverse.TraverseTimingSwitch, 740);
            if (!string.IsNullOrEmpty(message))
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, message, Traverse.TraverseTimingSwitch, 741);
            }

            if (ex != null)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseTimingSwitch, 742);
            }

        }

        /// <summary>
        /// Determines the date until which statistics can be calculated
        /// </summary>
        private static DateTime GetProcessStatsTime()
        {
            // DateTime.MinValue is the sentinel for no usable date. It remains when the query
            // returns no row or a DBNull, or when anything in the try throws, and
            // CanPrepareStatsLists reads it as not enough data.
            DateTime retVal = DateTime.MinValue;

            try
            {
                // Opens the admin database connection named MAIN and runs the query registered as
                // GET_PROCESS_STATS_TIME, with this farm's id passed as text in @FARMGUID.
                xcDataManager xdmx = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());
                CPSqlDataReader CPRead = xdmx.GetDatareader("MAIN", "SQL", "GET_PROCESS_STATS_TIME", parameters);

                // Only the first column of the first row is read; any further rows are ignored.
                if (CPRead.Read())
                {
                    if (CPRead[0] is DBNull)
                        retVal = DateTime.MinValue;
                    else
                        retVal = CPRead.GetDateTime(0);
                }

                CPRead.Close();
                xdmx.CloseAll();

                // The clamp applies only to a real date, so the MinValue sentinel is never turned
                // into yesterday.
                if (DateTime.Compare(retVal, DateTime.MinValue) > 0)
                {
                    //Web Application Statistics List and Site Collection Statistics List record last date as default value at times when enough results are not compiled
                    //Web Application Statistics and Site Collections Statistics lists should have data till yesterday.Mostly DB will have compiled results till previous day.
                    DateTime yesterday = DateTime.Today.AddDays(-1);
                    // Dates after the start of yesterday are pulled back to yesterday at midnight,
                    // because DateTime.Today has no time part. If today is day D, a result of D at
                    // 08:00 or of D-1 at 15:00 becomes D-1 at 00:00, while D-2 at any time stays
                    // as it is.
                    if (DateTime.Compare(retVal, yesterday) > 0)
                    {
                        retVal = yesterday;
                    }
                }
            }
            catch
            {
                // Any failure, such as an unreachable database or an unreadable date, is treated
                // the same as no date.
                retVal = DateTime.MinValue;
            }
            return retVal;
        }

        /// <summary>
        /// Checks if the Statistics Lists can be prepared.
        /// Statistics Lists Update: Check if enough data is compiled before proceeding.
        /// if GET_PROCESS_STATS_TIME returns DateTime.MinValue that means there is not enough data (atleast two dates) in the DB to proceed with the collation of statistics.
        /// </summary>
        private static bool CanPrepareStatsLists(DateTime ProcessStatsTime)
        {
            // True only for a date strictly later than DateTime.MinValue, so the sentinel from
            // GetProcessStatsTime blocks list preparation.
            return DateTime.Compare(ProcessStatsTime, DateTime.MinValue) > 0;
        }

        private static string GetStatsListName(CPStatsListType listType, bool isTemplate)
        {
            // An enum value outside the three handled cases keeps the empty string, which
            // UpdateStatsList rejects with an exception before touching any list.
            string listName = string.Empty;

            switch (listType)
            {
                case CPStatsListType.FarmStats:
                    listName = (isTemplate) ? FARM_STATS_LIST_TEMPLATE_NAME : FARM_STATS_LIST_NAME;
                    break;
                case CPStatsListType.WAPStats:
                    listName = (isTemplate) ? WAP_STATS_LIST_TEMPLATE_NAME : WAP_STATS_LIST_NAME;
                    break;
                case CPStatsListType.SiteCollectionStats:
                    listName = (isTemplate) ? SITE_STATS_LIST_TEMPLATE_NAME : SITE_STATS_LIST_NAME;
                    break;
            }
            return listName;
        }

        #endregion

        #region "Utility Public Methods"
        /// <summary>
        /// Updates all the statistic lists
        /// </summary>
        /// <param name="emptyRecycleBin">Set to True to empty the SPWeb Recycle Bin after the lists are updated.</param>
        public static void UpdateAllStatsLists(bool emptyRecycleBin)
        {
            // The three lists are rebuilt one after another in this order. UpdateStatsList catches
            // and traces its own errors, so a failure on one list does not stop the next. Each
            // call queries the processing date and the summary data again.
            UpdateStatsList(CPStatsListType.FarmStats, emptyRecycleBin);
            UpdateStatsList(CPStatsListType.WAPStats, emptyRecycleBin);
            UpdateStatsList(CPStatsListType.SiteCollectionStats, emptyRecycleBin);
        }

        /// <summary>
        /// This method updates the designated Statistics List with the latest data
        /// </summary>
        /// <param name="listType">The list to be updated.</param>
        /// <param name="emptyRecycleBin">Set this to true to empty the SPWeb Recycle Bin after the list is updated.</param>
        public static void UpdateStatsList(CPStatsListType listType, bool emptyRecycleBin)
        {
            // Declared outside the delegate and assigned inside it, where the lookup runs under
            // the elevated call.
            SPList statsList = null;
            string listName = GetStatsListName(listType, false);

            // All work runs inside the delegate passed to xcSecurity.RunWithElevatedPrivileges.
            // Exceptions thrown within the try are only traced with the list name, so callers get
            // no signal that an update failed.
            xcSecurity.RunWithElevatedPrivileges(() =>
                                                     {
                                                         try
                                                         {
                                                             // A new SPSite is built from the URL of the
                                                             // configuration root site; it and the web opened
                                                             // from it are disposed by the using blocks.
                                                             using (
                                                                 SPSite oSite =
                                                                     new SPSite(
                                                                         SPAccessC.GetCPConfigurationRootSite().Site.Url)
                                                                 )
                                                             {
                                                                 using (SPWeb oWeb = oSite.OpenWeb())
                                                                 {
                                                                     // An empty list name comes from an unhandled
                                                                     // CPStatsListType in GetStatsListName; the thrown
                                                                     // exception lands in the catch below.
                                                                     if (oWeb == null || string.IsNullOrEmpty(listName))
                                                                     {
                                                                         throw new Exception(
                                                                             "UpdateStatsList(): Invalid parameter values.");
                                                                     }

                                                                     // The list is looked up by display name, such as
                                                                     // Farm Statistics, through
                                                                     // ConfigSetMethods.GetConfigList. A null result
                                                                     // aborts the update, and the message names the web.
                                                                     statsList = ConfigSetMethods.GetConfigList(oWeb,
                                                                                                                listName);

                                                                     if (statsList == null)
                                                                     {
                                                                         throw new Exception(
                                                                             "UpdateStatsList(): Could not find the list '" +
                                                                             listName + "' on " + oWeb.Name);
                                                                     }

                                                                     LoggingUtil.WriteTrace(TraceLevel.Info,
                                                                                            "Begin updating " + listName +
                                                                                            " List", Traverse.TraverseTimingSwitch);
                                                                     // Clearing happens before filling, and FillStatsList
                                                                     // may add nothing when no processing date exists or
                                                                     // when data preparation fails. In those cases the
                                                                     // list is left empty until the next successful run.
                                                                     ClearStatsList(oWeb, statsList, emptyRecycleBin);
                                                                     FillStatsList(oWeb, statsList, listType);
                                                                     LoggingUtil.WriteTrace(TraceLevel.Info,
                                                                                            "End updating " + listName +
                                                                                            " List", Traverse.TraverseTimingSwitch);
                                                                 }
                                                             }
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             LoggingUtil.WriteTrace(TraceLevel.Error,
                                                                                    "Error preparing the Stats List " + listName + " : " +
                                                                                    ex.ToString(), Traverse.TraverseTimingSwitch, 743);
                                                         }
                                                     });
        }

        /// <summary>
        /// Writes one value into the field of a list item whose title matches columnName, comparing
        /// trimmed upper-case text so that " value " matches "Value". The first matching field
        /// wins. With no match, a null item or an empty column name, nothing is written. Any
        /// exception from the lookup or the assignment is swallowed, so a failed write leaves the
        /// item unchanged and unreported.
        /// </summary>
        private static void SetListColumnValue(SPListItem newListItem, string columnName, object dbFieldValue)
        {
            Guid columnId = Guid.Empty;

            try
            {
                if (newListItem != null && !string.IsNullOrEmpty(columnName))
                {
                    for (int cntr = 0; cntr < newListItem.Fields.Count; cntr++)
                    {
                        if (newListItem.Fields[cntr].Title.Trim().ToUpper() == columnName.Trim().ToUpper())
                        {
                            columnId = newListItem.Fields[cntr].Id;
                            break;
                        }
                    }
                }

                if (columnId != Guid.Empty)
                {
                    // DBNull clears the field. A plain null is not a string either, so it reaches
                    // the last branch and is assigned as null.
                    if (dbFieldValue is DBNull)
                    {
                        newListItem[columnId] = null;
                    }
                    else
                    {
                        string stringValue = dbFieldValue as string;
                        if (stringValue != null)
                        {
                            // Strings are cut to MAX_STRING_COL_LEN and only then trimmed. A
                            // 300-character value keeps its first 255 characters, minus any
                            // leading or trailing spaces among them, while a 200-character value
                            // is stored untrimmed.
                            if (stringValue.Length > MAX_STRING_COL_LEN)
                            {
                                stringValue = stringValue.Substring(0, MAX_STRING_COL_LEN).Trim();
                            }
                            newListItem[columnId] = stringValue;
                        }
                        else
                        {
                            // Non-string values such as numbers or dates are handed to the item
                            // unchanged, leaving any conversion to the field.
                            newListItem[columnId] = dbFieldValue;
                        }

                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds the list of web application GUIDs named in the DASHBOARDWAPEXCLUDE app setting, a
        /// comma-separated text. Each piece is trimmed and parsed, and a piece that is not a GUID
        /// is logged as a warning and skipped. A setting with two valid GUIDs and one malformed
        /// piece yields two entries, and a trailing comma adds an empty piece that is likewise
        /// logged and skipped. An empty setting yields an empty list.
        /// </summary>
        private static List<Guid> GetDashboardWAPExcludeGuidList()
        {
            List<Guid> dashboardWAPExcludeGuidList = new List<Guid>();
            string strDashboardWAPExclude = CoreCommon.getAppSettings("DASHBOARDWAPEXCLUDE");

            if (strDashboardWAPExclude != string.Empty)
            {
                foreach (string guid in strDashboardWAPExclude.Split(','))
                {
                    try
                    {
                        dashboardWAPExcludeGuidList.Add(new Guid(guid.Trim()));
                    }
                    catch
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Warning, "DASHBOARDWAPEXCLUDE Guid is not in the right format: " + guid, Traverse.TraverseTimingSwitch);
                    }
                }
            }
            return dashboardWAPExcludeGuidList;
        }

        /// <summary>
        /// Computes fresh rows for one statistics list and adds them, expecting ClearStatsList to
        /// have emptied the list already. A null list throws before any database access.
        /// </summary>
        private static void FillStatsList(SPWeb myWeb, SPList statsList, CPStatsListType listType)
        {
            DateTime ProcessStatsTime = DateTime.MinValue;

            if (statsList == null)
            {
                throw new Exception("FillStatsList: Invalid parameters encountered.");
            }

            // The processing date from the database decides both whether anything is written and
            // which day the summaries describe.
            ProcessStatsTime = GetProcessStatsTime();
            if (CanPrepareStatsLists(ProcessStatsTime))
            {
                // The date is passed on as text in the current culture's short date pattern. The
                // Prepare methods turn it back with Convert.ToDateTime, which uses the same
                // current culture, and the wrapper queries receive the same text.
                string sDate = ProcessStatsTime.ToString("d");
                switch (listType)
                {
                    case CPStatsListType.FarmStats:
                        // Farm statistics become one row per dictionary entry, with the statistic
                        // name in one column and its value in the other.
                        Dictionary<string, decimal> farmStatsDict = PrepareFarmStatsDict(sDate);
                        string strFarmStatsColName;

                        DataTable farmDT = new DataTable();
                        SetColumnStructure(ref farmDT, FARM_STATS_LIST_NAME);

                        // addMBValue records that the MB row was taken, so the GB row is then
                        // skipped. When both entries exist, exactly one size row is written,
                        // provided the MB entry is enumerated before the GB entry, which is the
                        // order they were added in. Example: a total of 500 MB adds the MB row
                        // (500 < 1024) and skips GB. A total of 2048 MB skips MB, then adds GB
                        // because 2.00 >= 1.
                        bool addMBValue = false;
                        bool addValue;
                        try
                        {
                            // Unsafe updates are allowed only around item creation and are reset
                            // in finally, even when CreateListItems throws.
                            myWeb.AllowUnsafeUpdates = true;
                            foreach (KeyValuePair<string, decimal> kvp in farmStatsDict)
                            {
                                addValue = true;
                                strFarmStatsColName = kvp.Key;

                                if (strFarmStatsColName == FARM_STATS_LIST_ROW_SIZE_MB || strFarmStatsColName == FARM_STATS_LIST_ROW_SIZE_GB)
                                {
                                    if (addMBValue)
                                    {
                                        addValue = false;
                                    }
                                    else
                                    {
                                        if (strFarmStatsColName == FARM_STATS_LIST_ROW_SIZE_MB)
                                        {
                                            addValue = decimal.Compare(kvp.Value, 1024) < 0;
                                        }
                                        else if (strFarmStatsColName == FARM_STATS_LIST_ROW_SIZE_GB)
                                        {
                                            // GB is always at least 1 whenever MB was 1024 or
                                            // more, since GB is MB / 1024 rounded to two places.
                                            addValue = decimal.Compare(kvp.Value, 1) >= 0;
                                        }
                                        addMBValue = addValue;
                                    }
                                }

                                if (addValue)
                                {
                                    try
                                    {
                                        // A row that cannot be built is dropped silently; the
                                        // others are still written.
                                        DataRow dr = farmDT.NewRow();
                                        dr[FARM_STATS_LIST_COL_NAME] = kvp.Key;
                                        dr[FARM_STATS_LIST_COL_VALUE] = kvp.Value;
                                        farmDT.Rows.Add(dr);
                                    }
                                    catch { }
                                }
                            }
                            // All rows collected in the DataTable are written to the list in one
                            // call after the loop.
                            ListItemsCommon.CreateListItems(statsList, farmDT, false);
                        }
                        finally
                        {
                            myWeb.AllowUnsafeUpdates = false;
                        }
                        break;
                    case CPStatsListType.WAPStats:
                        // One list row per distinct web application GUID, taken from
                        // PrepareWAPStatsDict. An exception thrown there passes up to
                        // UpdateStatsList's catch.
                        Dictionary<Guid, WAPStatData> wapStatsDict = PrepareWAPStatsDict(sDate);
                        WAPStatData wapStatData;
                        DataTable wapDT = new DataTable();
                        SetColumnStructure(ref wapDT, WAP_STATS_LIST_NAME);
                        try
                        {
                            myWeb.AllowUnsafeUpdates = true;
                            foreach (KeyValuePair<Guid, WAPStatData> kvp in wapStatsDict)
                            {
                                wapStatData = kvp.Value;
                                DataRow dr = wapDT.NewRow();
                                dr[WAP_STATS_LIST_COL_NAME] = wapStatData.WAPName;
                                dr[WAP_STATS_LIST_COL_SITE_COLL_NO] = wapStatData.SiteCollCount;
                                dr[WAP_STATS_LIST_COL_SITE_NO] = wapStatData.SiteCount;
                                dr[WAP_STATS_LIST_COL_LIST_NO] = wapStatData.ListCount;
                                dr[WAP_STATS_LIST_COL_FILE_NO] = wapStatData.FileCount;
                                dr[WAP_STATS_LIST_COL_SIZE_MB] = wapStatData.SizeMB;
                                dr[WAP_STATS_LIST_COL_SIZE_GB] = wapStatData.SizeGB;
                                dr[WAP_STATS_LIST_COL_REQ_NO] = wapStatData.RequestCount;
                                // Still -1 for a web application that had no row in the 30-day
                                // data.
                                dr[WAP_STATS_LIST_COL_REQ_30_NO] = wapStatData.SummaryRequestCountApprox;
                                dr[WAP_STATS_LIST_COL_LAST_DATE] = wapStatData.ReportDate;
                                wapDT.Rows.Add(dr);
                            }
                            ListItemsCommon.CreateListItems(statsList, wapDT, false);
                        }
                        finally
                        {
                            myWeb.AllowUnsafeUpdates = false;
                        }
                        break;
                    case CPStatsListType.SiteCollectionStats:
                        //For public customer V5.6.900 release the "Basic Content Management" WAP dispayed 
                        //in the WAP list and the associated site collection records did not appear in the "Site Collections Details" list. 
                        //A partner internal solution contains a XCAdmin config file element that in Dashboard::GetWAPSummaryDS() and
                        //Dashboard::GetDiscoveryDetailsDS() results we are filtering out only the data for these WAPs.
                        List<Guid> DashboardWAPExcludeGuidList = GetDashboardWAPExcludeGuidList();

                        wapStatsDict = PrepareWAPStatsDict(sDate);
                        Dictionary<string, SiteCollStatData> siteCollStatsDict = PrepareSiteCollStatsDict(sDate, DashboardWAPExcludeGuidList);
                        SiteCollStatData siteCollStatData;
                        DataTable siteCollDT = new DataTable();
                        SetColumnStructure(ref siteCollDT, SITE_STATS_LIST_NAME);

                        try
                        {
                            myWeb.AllowUnsafeUpdates = true;
                            // Each entry holds one site collection's counts, sizes and request
                            // figures. Size and 30-day fields that no later pass filled are
                            // written as -1.
                            foreach (KeyValuePair<string, SiteCollStatData> kvp in siteCollStatsDict)
                            {
                                siteCollStatData = kvp.Value;
                                DataRow dr = siteCollDT.NewRow();
                                dr[SITE_STATS_LIST_COL_NAME] = siteCollStatData.SiteCollName;
                                dr[SITE_STATS_LIST_COL_URL] = siteCollStatData.SiteCollURL;
                                dr[SITE_STATS_LIST_COL_SITE_NO] = siteCollStatData.SiteCount;
                                dr[SITE_STATS_LIST_COL_LIST_NO] = siteCollStatData.ListCount;
                                dr[SITE_STATS_LIST_COL_FILE_NO] = siteCollStatData.FileCount;
                                dr[SITE_STATS_LIST_COL_SIZE_MB] = siteCollStatData.SizeMB;
                                dr[SITE_STATS_LIST_COL_SIZE_GB] = siteCollStatData.SizeGB;
                                dr[SITE_STATS_LIST_COL_REQ_NO] = siteCollStatData.RequestCount;
                                dr[SITE_STATS_LIST_COL_USER_NO] = siteCollStatData.UserCount;
                                dr[SITE_STATS_LIST_COL_REQ_30_NO] = siteCollStatData.SummaryRequestCountApprox;
                                dr[SITE_STATS_LIST_COL_LAST_DATE] = siteCollStatData.ReportDate;
                                siteCollDT.Rows.Add(dr);
                            }
                            ListItemsCommon.CreateListItems(statsList, siteCollDT, false);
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
                // Reached when GetProcessStatsTime gave MinValue; only a warning is logged and no
                // rows are added.
                LoggingUtil.WriteTrace(TraceLevel.Warning,
                                       "Cannot prepare the ControlPoint Statistics Lists at this time.\r\n" +
                                       "The Statistics Lists processing requires at least two Discoveries to be completed.", Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Adds to dt the columns named after the list's column constants. Values are set by these
        /// names, so the constants used here must match those used when filling rows. A listName
        /// that matches none of the three names adds no columns, and later assignments by column
        /// name would then throw.
        /// </summary>
        private static void SetColumnStructure(ref DataTable dt, string listName)
        {
            if (listName == FARM_STATS_LIST_NAME)
            {
                dt.Columns.Add(FARM_STATS_LIST_COL_NAME);
                dt.Columns.Add(FARM_STATS_LIST_COL_VALUE);
            }
            else if (listName == SITE_STATS_LIST_NAME)
            {
                dt.Columns.Add(SITE_STATS_LIST_COL_FILE_NO);
                // Only the Last Date columns are typed DateTime. All other columns use the
                // DataColumn default of string, so counts and sizes are stored as text.
                dt.Columns.Add(SITE_STATS_LIST_COL_LAST_DATE, typeof(DateTime));
                dt.Columns.Add(SITE_STATS_LIST_COL_LIST_NO);
                dt.Columns.Add(SITE_STATS_LIST_COL_NAME);
                dt.Columns.Add(SITE_STATS_LIST_COL_REQ_30_NO);
                dt.Columns.Add(SITE_STATS_LIST_COL_REQ_NO);
                dt.Columns.Add(SITE_STATS_LIST_COL_SITE_NO);
                dt.Columns.Add(SITE_STATS_LIST_COL_SIZE_GB);
                dt.Columns.Add(SITE_STATS_LIST_COL_SIZE_MB);
                dt.Columns.Add(SITE_STATS_LIST_COL_URL);
                dt.Columns.Add(SITE_STATS_LIST_COL_USER_NO);
            }
            else if (listName == WAP_STATS_LIST_NAME)
            {
                dt.Columns.Add(WAP_STATS_LIST_COL_FILE_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_LAST_DATE, typeof(DateTime));
                dt.Columns.Add(WAP_STATS_LIST_COL_LIST_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_NAME);
                dt.Columns.Add(WAP_STATS_LIST_COL_REQ_30_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_REQ_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_SITE_COLL_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_SITE_NO);
                dt.Columns.Add(WAP_STATS_LIST_COL_SIZE_GB);
                dt.Columns.Add(WAP_STATS_LIST_COL_SIZE_MB);
            }
        }

        /// <summary>
        /// Deletes every item of statsList in one batch request and can then empty the web's
        /// recycle bin. Unsafe updates are enabled for the batch and reset in finally. If the batch
        /// throws, the error aborts UpdateStatsList before FillStatsList runs.
        /// </summary>
        private static void ClearStatsList(SPWeb myWeb, SPList statsList, bool emptyRecycleBin)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, "Deleting existing items from " + statsList.Title + " List", Traverse.TraverseTimingSwitch);
            //Throttling in execution of  batch statements in Vista and SharePoint 2008
            StringBuilder sbDelete = BuildBatchDeleteCommand(statsList);

            try
            {
                myWeb.AllowUnsafeUpdates = true;
                myWeb.ProcessBatchData(sbDelete.ToString());
                LoggingUtil.WriteTrace(TraceLevel.Info, "Items from " + statsList.Title + " List have been deleted.", Traverse.TraverseTimingSwitch);

                // Previously when items are deleted using external code, the items were mostly put into the custom list Recycle Bin.
                // Now the items are directly moved to the site Recycle Bin again.
                if (emptyRecycleBin)
                {
                    // DeleteAll empties the web's whole recycle bin, not only the items just
                    // deleted from this list.
                    myWeb.RecycleBin.DeleteAll();
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Items from Recycle Bin have been deleted.", Traverse.TraverseTimingSwitch);
                }

            }
            finally
            {
                myWeb.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Builds a CAML Batch document holding one Delete Method element per item, each naming the
        /// list by its GUID and the item by ID. The GUID is joined into the template before
        /// string.Format, and its default text form has no braces, so {0} stays the only
        /// placeholder. For items with IDs 3 and 7, the batch holds two Method elements with ID 3
        /// and ID 7; an empty list gives an empty Batch element.
        /// </summary>
        private static StringBuilder BuildBatchDeleteCommand(SPList spList)
        {
            StringBuilder sbDelete =  new StringBuilder();

            sbDelete.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sbDelete.Append("<Batch>");
            string innerText = "<Method><SetList Scope=\"Request\">" + spList.ID.ToString() + "</SetList><SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
            // GetItems with the single field name ID returns every item while loading only that
            // field.
            foreach (SPListItem li in spList.GetItems("ID"))
            {
                sbDelete.Append(string.Format(innerText, li.ID.ToString()));
            }
            sbDelete.Append("</Batch>");

            return sbDelete;
        }


        /// <summary>
        /// Retrieves a list holding the farm tree node
        /// </summary>
        private static List<PTTreeNode> GetNodes()
        {
            // Every wrapper below passes this single-node list, so the summaries cover the whole
            // farm.
            List<PTTreeNode> nodes = new List<PTTreeNode>();
            PTTreeNode farmNode = SPAccess.getFarmNode();
            nodes.Add(farmNode);

            return nodes;
        }

        #endregion

        #region "quaveRex Method Wrappers"
        /// <summary>
        /// Returns the WAP Summary data that contains the Site Collections count, Sites count, Lists count, Files count, Size, and Requests count.
        /// </summary>
        /// <param name="asOfDate">the date of the statistics mentioned in the returned dataset</param>
        /// <returns>Returns the Web Appliction summary statistics in a DataSet.</returns>
        public static DataSet GetWAPSummaryDS(string asOfDate)
        {
            // asOfDate is either a short date string or LAST_30_DAYS. The current HTTP context, if
            // any, is handed through to the operation.
            return SummaryWapOperation.GetWAPSummary(asOfDate, GetNodes(), HttpContext.Current);
        }

        /// <summary>
        /// Returns the server summary for the farm node; PrepareFarmStatsDict sums its SERVERCOUNT
        /// column.
        /// </summary>
        public static DataSet GetServerSummaryDS()
        {
            // The current user name is read here without an elevated call, unlike in the two
            // wrappers below.
            return ServersOperation.GetServerSummary(GetNodes(), HttpContext.Current, SPAccessC.GetUserName(), false, false);
        }

        /// <summary>
        /// Returns per-site-collection hit data for the period given by asOfDate.
        /// ReportsCommon.ParseInputDates turns asOfDate into start and end dates, which are passed
        /// on as strings.
        /// </summary>
        public static DataSet GetSiteHitsDS(string asOfDate)
        {
            DateTime dtStartDate = default(DateTime);
            DateTime dtEndDate = default(DateTime);

            ReportsCommon.ParseInputDates(asOfDate, ref dtStartDate, ref dtEndDate);

            List<PTTreeNode> nodes = GetNodes();
            string bExact = "UPPER";
            string sUser = null;

            // The user name is read inside an elevated call and captured in sUser for the query.
            xcSecurity.RunWithElevatedPrivileges(()
                => sUser = SPAccessC.GetUserName()
            );

            return SiteActivityOperation.GetSiteHits(null, null, dtStartDate.ToString(), dtEndDate.ToString(), bExact, nodes, sUser, false);
        }

        /// <summary>
        /// Returns site collection storage data. Unlike in GetSiteHitsDS, asOfDate goes to the
        /// operation unparsed.
        /// </summary>
        public static DataSet GetSiteStorageDS(string asOfDate)
        {
            List<PTTreeNode> nodes = GetNodes();
            string bExact = "UPPER";
            string sUser = null;

            xcSecurity.RunWithElevatedPrivileges(()
                => sUser = SPAccessC.GetUserName()
            );

            return SiteStorageOperation.GetSiteStorage(null, null, asOfDate, bExact, nodes, sUser, false);
        }
        #endregion

        #region "Utility Methods to prepare data from the quaveRex method calls."
        /// <summary>
        /// Totals the web application summary into ten named farm figures. Counts and sizes come
        /// from the asOfDate summary, and request totals for the last day and the last 30 days come
        /// from two separate queries. The server count comes from the server summary. All entries
        /// are added only after every query has finished, so any exception leaves the returned
        /// dictionary empty and is only logged.
        /// </summary>
        private static Dictionary<string, decimal> PrepareFarmStatsDict(string asOfDate)
        {
            Dictionary<string, decimal> farmStatsDict = new Dictionary<string, decimal>();
            DateTime ProcessStatsTime = DateTime.MinValue;

            try
            {
                // An asOfDate that Convert.ToDateTime cannot parse throws here and sends control
                // to the catch.
                ProcessStatsTime = Convert.ToDateTime(asOfDate);
                DataSet wapSummaryDS = GetWAPSummaryDS(asOfDate);
                decimal totWAPCount = 0, totSiteCollCount = 0, totSiteCount = 0, totListCount = 0, totFileCount = 0;
                decimal totSizeMB = 0, totReqLastDay = 0, totReq30 = 0, currHit;
                int isANL, iHit;
                foreach (DataRow dr in wapSummaryDS.Tables[0].Rows)
                {
                    // AppCount is summed rather than rows being counted, so the web application
                    // total follows that column's values.
                    totWAPCount += xc2int(dr["AppCount"]);
                    totSiteCollCount += xc2int(dr["SiteCollection"]);
                    totSiteCount += xc2int(dr["SiteCount"]);
                    totListCount += xc2int(dr["ListCount"]);
                    totFileCount += xc2int(dr["FileCount"]);
                    totSizeMB += Common.xc2decimal(dr["Size"]);
                    isANL = xc2int(dr["isANL"]);
                    iHit = xc2int(dr["HITS"]);
                    currHit = 0;

                    // Both branches yield the magnitude of the hit count: 40 stays 40 and -40
                    // becomes 40.
                    if (isANL == 1 && iHit >= 0)
                    {
                        currHit = iHit;
                    }
                    else
                    {
                        currHit = Math.Abs(iHit);
                    }

                    totReqLastDay += currHit;
                }
                // The LAST30 marker asks the summary for the last 30 days. Only its hit column is
                // used, summed with the same sign rule.
                DataSet wapSummaryLast30DS = GetWAPSummaryDS(LAST_30_DAYS);
                totReq30 = 0;
                foreach (DataRow dr in wapSummaryLast30DS.Tables[0].Rows)
                {
                    isANL = xc2int(dr["isANL"]);
                    iHit = xc2int(dr["HITS"]);
                    currHit = 0;

                    if (isANL == 1 && iHit >= 0)
                    {
                        currHit = iHit;
                    }
                    else
                    {
                        currHit = Math.Abs(iHit);
                    }

                    totReq30 += currHit;
                }
                // Server counts from every row of the server summary are summed.
                DataSet serverSummaryWSDs = GetServerSummaryDS();
                decimal totServerCount = 0, serverCount;
                foreach (DataRow dr in serverSummaryWSDs.Tables[0].Rows)
                {
                    serverCount = Common.xc2decimal(dr["SERVERCOUNT"]);
                    totServerCount += serverCount;
                }
                // Insertion order sets the enumeration order that FillStatsList relies on, with MB
                // before GB.
                farmStatsDict.Add(FARM_STATS_LIST_ROW_WAP_NO, totWAPCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SERVER_NO, totServerCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SITE_COLL_NO, totSiteCollCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SITE_NO, totSiteCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_LIST_NO, totListCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_FILE_NO, totFileCount);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SIZE_MB, totSizeMB);
                // GB is derived from the MB total and rounded to two places: 1536 MB gives 1.50,
                // and 1000 MB gives 0.98.
                farmStatsDict.Add(FARM_STATS_LIST_ROW_SIZE_GB, Math.Round(totSizeMB / 1024, 2));
                farmStatsDict.Add(FARM_STATS_LIST_ROW_REQ_NO, totReqLastDay);
                farmStatsDict.Add(FARM_STATS_LIST_ROW_REQ_30_NO, totReq30);

            }
            catch (Exception ex)
            {
                ProcessStatException(ex, "Error occured while processing the Farm Stats Data.");
            }
            return farmStatsDict;
        }

        /// <summary>
        /// Builds one WAPStatData per web application GUID from the asOfDate summary, then fills
        /// SummaryRequestCountApprox from the 30-day summary. When several rows share a GUID, the
        /// name comes from the first row, and each count, size and request figure keeps the largest
        /// value seen. The date parse and the first summary query sit outside any try, so their
        /// exceptions reach UpdateStatsList's catch.
        /// </summary>
        private static Dictionary<Guid, WAPStatData> PrepareWAPStatsDict(string asOfDate)
        {
            Dictionary<Guid, WAPStatData> wapStatsDict = new Dictionary<Guid, WAPStatData>();
            WAPStatData wapData;
            string strWAPName = string.Empty;
            string strWapGUID, strProcessMessage = string.Empty;
            Guid wapGUID;
            int isANL, iHit, currHit;
            DateTime ProcessStatsTime = default(DateTime);
            ProcessStatsTime = Convert.ToDateTime(asOfDate);

            bool isWAPAlreadyAdded;
            int iTemp;
            decimal decTemp;
            DataSet wapSummaryDS = GetWAPSummaryDS(asOfDate);
            foreach (DataRow dr in wapSummaryDS.Tables[0].Rows)
            {
                strWAPName = string.Empty;
                try
                {
                    strWAPName = Common.xc2string(dr["WAP"]);
                    strWapGUID = Common.xc2string(dr["WAPGUID"]);
                    // A WAPGUID that is not a GUID throws, and the row is logged and skipped; the
                    // message names the web application when its name was already read.
                    wapGUID = new Guid(strWapGUID.Trim());

                    isWAPAlreadyAdded = true;
                    // isWAPAlreadyAdded decides between taking the row's values as they are and
                    // merging them into the stored entry with Math.Max.
                    if (!wapStatsDict.TryGetValue(wapGUID, out wapData))
                    {
                        wapData = new WAPStatData();
                        isWAPAlreadyAdded = false;
                    }
                    if (!isWAPAlreadyAdded)
                    {
                        wapData.WAPName = strWAPName;
                    }
                    iTemp = xc2int(dr["SiteCollection"]);
                    wapData.SiteCollCount = isWAPAlreadyAdded ? Math.Max(wapData.SiteCollCount, iTemp) : iTemp;
                    iTemp = xc2int(dr["SiteCount"]);
                    wapData.SiteCount = isWAPAlreadyAdded ? Math.Max(wapData.SiteCount, iTemp) : iTemp;
                    iTemp = xc2int(dr["ListCount"]);
                    wapData.ListCount = isWAPAlreadyAdded ? Math.Max(wapData.ListCount, iTemp) : iTemp;
                    iTemp = xc2int(dr["FileCount"]);
                    wapData.FileCount = isWAPAlreadyAdded ? Math.Max(wapData.FileCount, iTemp) : iTemp;
                    decTemp = Common.xc2decimal(dr["Size"]);
                    // Example: two rows for one GUID with sizes 100 and 300 MB give SizeMB 300,
                    // and SizeGB is recomputed from it as 0.29.
                    wapData.SizeMB = isWAPAlreadyAdded ? Math.Max(wapData.SizeMB, decTemp) : decTemp;
                    wapData.SizeGB = Math.Round(wapData.SizeMB / 1024, 2);

                    isANL = xc2int(dr["isANL"]);
                    iHit = xc2int(dr["HITS"]);
                    // As in the farm totals, both branches give the magnitude of the hit count.
                    if (isANL == 1 && iHit >= 0)
                    {
                        currHit = iHit;
                    }
                    else
                    {
                        currHit = Math.Abs(iHit);
                    }
                    wapData.RequestCount = isWAPAlreadyAdded ? Math.Max(wapData.RequestCount, currHit) : currHit;
                    // ReportDate is set to the processing date for every entry.
                    wapData.ReportDate = ProcessStatsTime;
                    if (!isWAPAlreadyAdded)
                    {
                        // New entries start with -1 for the 30-day figure, so the Math.Max in the
                        // 30-day pass takes the first real value.
                        wapData.SummaryRequestCountApprox = INITIAL_VALUE_TO_BE_OVERRIDEN;
                        wapStatsDict.Add(wapGUID, wapData);
                    }
                }
                catch (Exception ex)
                {
                    strProcessMessage = "Error occured while processing data for ";
                    strProcessMessage += string.IsNullOrEmpty(strWAPName)
                                              ? "one of the Web Applications"
                                              : strWAPName;

                    ProcessStatException(ex, strProcessMessage);
                }
            }
            strProcessMessage = "Error occured while processing Requests Last 30 Days for ";
            // A failing 30-day row is logged and the loop goes on. If the 30-day query itself
            // fails, one error is logged and every 30-day figure stays -1.
            try
            {
                // The 30-day pass only updates GUIDs found in the first pass; web applications
                // present only in the 30-day data are ignored.
                DataSet wapSummary30DS = GetWAPSummaryDS(LAST_30_DAYS);

                foreach (DataRow dr in wapSummary30DS.Tables[0].Rows)
                {
                    try
                    {
                        strWapGUID = Common.xc2string(dr["WAPGUID"]);
                        wapGUID = new Guid(strWapGUID.Trim());

                        isANL = xc2int(dr["isANL"]);
                        iHit = xc2int(dr["HITS"]);
                        if (isANL == 1 && iHit >= 0)
                        {
                            currHit = iHit;
                        }
                        else
                        {
                            currHit = Math.Abs(iHit);
                        }

                        if (wapStatsDict.TryGetValue(wapGUID, out wapData))
                        {
                            // Keeps the largest 30-day hit count seen for the GUID: Math.Max(-1,
                            // 250) gives 250, and a later row with 180 leaves 250.
                            wapData.SummaryRequestCountApprox = Math.Max(wapData.SummaryRequestCountApprox, currHit);
                            wapStatsDict[wapGUID] = wapData;
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessStatException(ex, strProcessMessage + "some of the Web Applications.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, strProcessMessage + "all Web Applications.");
            }
            return wapStatsDict;
        }

        /// <summary>
        /// Builds one SiteCollStatData per site GUID from three queries. Site hits for asOfDate
        /// give names, counts, users and last-day requests, and site hits for the last 30 days give
        /// the 30-day requests. Site storage for asOfDate gives the sizes. Rows from web
        /// applications in DashboardWAPExcludeGuidList are left out entirely, while site
        /// collections excluded from discovery stay in with a marker added to their name. The date
        /// parse and the first query sit outside any try, so their exceptions reach
        /// UpdateStatsList's catch.
        /// </summary>
        private static Dictionary<string, SiteCollStatData> PrepareSiteCollStatsDict(string asOfDate, List<Guid> DashboardWAPExcludeGuidList)
        {
            Dictionary<string, SiteCollStatData> siteCollStatsDict = new Dictionary<string, SiteCollStatData>();
            SiteCollStatData siteCollData, siteCollDataReference;
            string strWAPName = null;
            string strSiteName = null;
            string strProcessMessage = string.Empty;
            Guid currWAPGuid;
            string siteGuid;
            int isANL, iHit, currHit;
            byte isHistorical;
            decimal users, user;
            bool isSiteExcluded = false;
            DateTime ProcessStatsTime = default(DateTime);
            ProcessStatsTime = Convert.ToDateTime(asOfDate);

            DataSet siteHitsDS = GetSiteHitsDS(asOfDate);
            foreach (DataRow dr in siteHitsDS.Tables[0].Rows)
            {
                // Names are reset for each row, so the error message below never names the
                // previous row's site or web application.
                strWAPName = string.Empty;
                strSiteName = string.Empty;

                try
                {
                    strWAPName = Common.xc2string(dr["WAP"]);
                    currWAPGuid = new Guid(Common.xc2string(dr["WAPGUID"]));
                    // The discovery exclusions are loaded again for every row into a new Traverse
                    // instance.
                    Traverse excludedLists = new Traverse();
                    DiscoveryOperation.GetExcludedWAPs(excludedLists);
                    isSiteExcluded = excludedLists.WAPExclude.Contains(currWAPGuid);
                    // A null list disables this filter. A GUID found in the list skips the row
                    // without logging.
                    if (DashboardWAPExcludeGuidList == null || DashboardWAPExcludeGuidList.IndexOf(currWAPGuid) < 0)
                    {
                        siteGuid = Common.xc2string(dr["SITEGUID"]);
                        siteCollData = new SiteCollStatData();
                        siteCollData.SiteCollURL = Common.xc2string(dr["SITEURL"]);
                        // A site collection counts as excluded when its web application is
                        // excluded or when its URL is not included under the loaded exclusion
                        // settings.
                        isSiteExcluded = isSiteExcluded || !DiscoveryOperation.IsUrlIncluded(siteCollData.SiteCollURL, excludedLists);
                        strSiteName = Common.xc2string(dr["SITE"]);
                        siteCollData.SiteCollName = strSiteName;
                        if (isSiteExcluded)
                        {
                            // The resource text is appended after a space, so the list still shows
                            // the site collection but marked as excluded.
                            siteCollData.SiteCollName += " " + Belvovan.CommonCore.xcAdminResources.ExcludedFromDiscovery;
                        }
                        siteCollData.SiteCount = xc2int(dr["SiteCount"]);
                        siteCollData.ListCount = xc2int(dr["ListCount"]);
                        siteCollData.FileCount = xc2int(dr["FileCount"]);
                        // Sizes start at -1 and are filled by the storage pass below; a site with
                        // no storage row keeps -1.
                        siteCollData.SizeMB = INITIAL_VALUE_TO_BE_OVERRIDEN;
                        siteCollData.SizeGB = INITIAL_VALUE_TO_BE_OVERRIDEN;

                        isANL = xc2int(dr["isANL"]);
                        isHistorical = xc2byte(dr["isHistorical"]);
                        users = Common.xc2decimal(dr["Users"]);
                        user = 0;

                        // User counts are kept, rounded to two places, only for rows whose isANL
                        // is 1; all other rows get 0.
                        if (isANL == 1)
                        {
                            user = Math.Round(users, 2);
                        }

                        siteCollData.UserCount = user;

                        iHit = xc2int(dr["Hits"]);
                        // Unlike the web application rule, the raw count is kept, sign included,
                        // when isANL is 1 and isHistorical is 0; otherwise the magnitude is used.
                        // Example: -5 hits stay -5 for a non-historical row with isANL 1, and
                        // become 5 when isHistorical is 1.
                        if (isANL == 1 && isHistorical == 0)
                        {
                            currHit = iHit;
                        }
                        else
                        {
                            currHit = Math.Abs(iHit);
                        }

                        siteCollData.RequestCount = currHit;
                        siteCollData.ReportDate = ProcessStatsTime;
                        siteCollData.SummaryRequestCountApprox = INITIAL_VALUE_TO_BE_OVERRIDEN;

                        // The first row for a site GUID wins. A later row with different data, as
                        // judged by IsEqual, only produces a warning.
                        if (!siteCollStatsDict.ContainsKey(siteGuid))
                        {
                            siteCollStatsDict.Add(siteGuid, siteCollData);
                        }
                        else
                        {
                            siteCollDataReference = siteCollStatsDict[siteGuid];
                            if (!siteCollDataReference.IsEqual(siteCollData))
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Warning,
                                                       "PrepareSiteCollStatsDict(): The SiteCollStatsDict object already has a different value for the key " +
                                                       siteGuid, Traverse.TraverseTimingSwitch);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    strProcessMessage = "Error occured while processing data for ";
                    strProcessMessage += string.IsNullOrEmpty(strSiteName)
                                              ? "one of the Site Collections"
                                              : strSiteName;
                    strProcessMessage += " from ";

                    strProcessMessage += string.IsNullOrEmpty(strWAPName)
                                             ? "one of the Web Applications"
                                             : strWAPName;


                    ProcessStatException(ex, strProcessMessage);
                }
            }
            strProcessMessage = "Error occured while processing Requests Last 30 Days for ";
            try
            {

                // The 30-day pass only touches site GUIDs already collected, and it assigns rather
                // than taking a maximum. With two 30-day rows for one site, the later row's count
                // is kept. The same sign rule as for the last-day hits applies.
                DataSet siteHits30DayDS = GetSiteHitsDS(LAST_30_DAYS);
                foreach (DataRow dr in siteHits30DayDS.Tables[0].Rows)
                {
                    strWAPName = string.Empty;
                    try
                    {
                        strWAPName = Common.xc2string(dr["WAP"]);
                        siteGuid = Common.xc2string(dr["SITEGUID"]);
                        if (siteCollStatsDict.TryGetValue(siteGuid, out siteCollData))
                        {
                            isANL = xc2int(dr["isANL"]);
                            isHistorical = xc2byte(dr["isHistorical"]);
                            iHit = xc2int(dr["Hits"]);
                            if (isANL == 1 && isHistorical == 0)
                            {
                                currHit = iHit;
                            }
                            else
                            {
                                currHit = Math.Abs(iHit);
                            }

                            siteCollData.SummaryRequestCountApprox = currHit;
                            siteCollStatsDict[siteGuid] = siteCollData;
                        }
                    }
                    catch (Exception ex)
                    {
                        strProcessMessage += "some of the Site Collections";
                        if (!string.IsNullOrEmpty(strWAPName))
                        {
                            strProcessMessage += " from WAP " + strWAPName;
                        }

                        ProcessStatException(ex, strProcessMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, strProcessMessage + "all Site Collections.");
            }

            strProcessMessage = "Error occured while processing the storage values for ";
            // If the storage query itself fails, one error is logged and every size stays -1.
            try
            {
                // Storage data for asOfDate overwrites the -1 sizes. SizeGB is SizeMB / 1024
                // rounded to two places, so 2560 MB gives 2.50.
                DataSet siteStorageDS = GetSiteStorageDS(asOfDate);
                foreach (DataRow dr in siteStorageDS.Tables[0].Rows)
                {
                    try
                    {
                        siteGuid = Common.xc2string(dr["SITEGUID"]);
                        if (siteCollStatsDict.TryGetValue(siteGuid, out siteCollData))
                        {
                            siteCollData.SizeMB = Common.xc2decimal(dr["Size"]);
                            siteCollData.SizeGB = Math.Round(siteCollData.SizeMB / 1024, 2);
                            siteCollStatsDict[siteGuid] = siteCollData;
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessStatException(ex, strProcessMessage + "some of the Site Collections.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessStatException(ex, strProcessMessage + "all Site Collections.");
            }

            // Entries missing from the 30-day or storage data keep -1 in those fields, and that
            // value is written to the list.
            return siteCollStatsDict;
        }
        #endregion


    }
}
