/*
 * Builds the result tables for extreme reports, which rank site collections, sites, lists and list
 * items by storage or activity. The Get* methods walk either the content databases chosen by the
 * selection or a set of service connection strings. For each one they open a named connection and
 * call a SQL builder repeatedly until it sets isCompleted, passing a skip list by reference
 * between calls. Each batch becomes a table that is copied into the running result the first time
 * and merged into it by MergeDataTable after that. The Create*Table methods define the schemas
 * that the Build* and AddRowToResults* methods fill, and two helpers rebuild an item URL on a
 * site's scheme, host and port.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio;
using galsaRio.Logic;
using galsaRio.Reports;
using Common=galsaRio.Logic.Common;

using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using Belvovan.Datalayer;


namespace Belvovan.Core.Logic.Operations
{	
	/// <summary>
	/// Handles Independent Reports
	/// </summary>
    public partial class ExtremeReportsOperation : OperationBase
    {
        /// <summary>
        /// Returns site collections ranked by storage across every content database matched by the
        /// selection, or null when no database produced a batch. One WebDataManager and one
        /// connection name are reused for all databases, so each connection must be closed before
        /// the next one is opened. listSkipSites is created once and never cleared here, so the
        /// builder sees the sites recorded while processing earlier databases.
        /// </summary>
        private static DataTable GetSiteCollByStorage(bool isTopStorage, int iTop, decimal storageThreshold,
            string UrlFilter,
            List<PTTreeNode> selection,
            HttpContext context, int maxListCount, string currentRptUser)
        {
            DataTable resultTbl = null;
            string strConnName = "ConnectionForSizes";
            WebDataManager dbMan = new WebDataManager();
            List<PTTreeNode> localSelection = null;
            string CoreSql = null;
            List<Guid> listSkipSites = new List<Guid>();
            bool isCompleted = false;

            // The "SITE" argument selects the content databases that hold the selected
            // site-collection-level nodes.
            foreach (SPContentDatabase content_db in GetContentDBListBySelection(selection, "SITE"))
            {
                try
                {
                    // Trims the selection to the nodes in this content database; if none remain,
                    // the connection is still opened and closed but no query runs.
                    localSelection = GetTrimmedSelection(content_db, selection);
                    // The connection is opened before the loop because the SQL builders below
                    // receive dbMan and the connection name along with the selection.
                    dbMan.OpenConnection(strConnName, content_db.DatabaseConnectionString);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "GetSiteCollByStorage: Connection '" + strConnName + "' has been opened. Database: " + content_db.Name, Traverse.TraverseTimingSwitch);

                    // Must be reset for each database: the previous database's loop only ended
                    // once this flag was true, so without the reset later databases would never be
                    // queried.
                    isCompleted = false;

                    if (localSelection.Count > 0)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetSiteCollByStorage: Content DB processing started.", Traverse.TraverseTimingSwitch);
                        // Each pass asks the builder for the next batch of SQL. The loop ends only
                        // when the builder sets isCompleted through its ref parameter, and the SQL
                        // returned on that final call is built but never executed.
                        while (!isCompleted)
                        {
                            // Both dates are passed as DateTime.MinValue and the activity-related
                            // flags as false, since this is a storage ranking. listSkipSites and
                            // isCompleted are updated by the builder between calls.
                            CoreSql = GetSiteCollectionSqlBySelection(false, isTopStorage, DateTime.MinValue, DateTime.MinValue, iTop, storageThreshold,
                                                                      UrlFilter, localSelection, context, dbMan, strConnName,
                                                                      maxListCount, currentRptUser, false, ref listSkipSites,
                                                                      ref isCompleted);

                            // Wraps the selection SQL in the storage query that applies the top
                            // count and direction.
                            CoreSql = GetSiteCollStorageSql(CoreSql, isTopStorage, iTop, dbMan);
                            // Removes this exact filter text by plain string replacement. Any
                            // difference in spacing or letter case in the generated SQL would
                            // leave the clause in place.
                            CoreSql = CoreSql.Replace("and S.FARMGUID in ('00000000-0000-0000-0000-000000000000')", " ");

                            // Only batches from calls that did not signal completion are executed
                            // and merged.
                            if (!isCompleted)
                            {
                                // isActivity is false, so BuildSiteCollTable takes the data-table
                                // path and AddRowToResults fills Size in KB from the TotalSize
                                // bytes.
                                DataTable tmpTbl = BuildSiteCollTable(false, string.Empty, strConnName, dbMan, CoreSql);

                                if (resultTbl == null)
                                {
                                    // The first batch is copied, so the result holds its own rows
                                    // independent of the batch table.
                                    resultTbl = tmpTbl.Copy();
                                }
                                else
                                {
                                    string decisionCol = "Size";//column to use for decision making
                                    // Later batches are folded in by MergeDataTable, which ranks
                                    // on the Size column using iTop and the same top or bottom
                                    // direction.
                                    MergeDataTable(tmpTbl, decisionCol, iTop, isTopStorage, ref resultTbl);
                                }
                            }
                        }//while (!isCompleted)
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetSiteCollByStorage: Content DB processing finished.", Traverse.TraverseTimingSwitch);
                    }
                }
                finally
                {
                    // Runs even when a query or the builder throws, so the shared connection name
                    // is released before the next database or before the exception leaves the
                    // method.
                    dbMan.CloseConnectionIfExists(strConnName);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "GetSiteCollByStorage: Connection '" + strConnName + "' has been closed.", Traverse.TraverseTimingSwitch);
                }
            }
            // Null when every database had an empty trimmed selection or finished without a batch.
            return resultTbl;
        }//private static DataTable GetSiteCollByStorage( 

        /// <summary>
        /// Site-level (web) version of GetSiteCollByStorage. It uses the "WEB" database list, a
        /// fixed list length, and the site SQL builders, and it does not strip the farm filter.
        /// Rows are built by BuildSiteTable into the web schema and merged on Size.
        /// </summary>
        private static DataTable GetSitesByStorage(bool isTopStorage, int iTop, decimal storageThreshold,
            string RequestedSiteDefinition, string UrlFilter,
            List<PTTreeNode> selection,
            HttpContext context, string currentRptUser)
        {
            DataTable resultTbl = null;
            string strConnName = "ConnectionForSizes";
            WebDataManager dbMan = new WebDataManager();
            List<PTTreeNode> localSelection = null;
            int maxListCount = MAX_NODE_LIST_LEN;//There is no limit for selection of farm/nodes/root nodes, depends on user.
            List<Guid> listSkipSites = new List<Guid>();
            string WebAndSiteSql = null;
            bool isCompleted = false;


            // Content databases are chosen with the "WEB" level, so selections below site
            // collection level are matched.
            foreach (SPContentDatabase content_db in GetContentDBListBySelection(selection, "WEB"))
            {
                try
                {
                    // Same per-database trimming as the collection report; an empty trimmed
                    // selection skips all queries for this database.
                    localSelection = GetTrimmedSelection(content_db, selection);
                    dbMan.OpenConnection(strConnName, content_db.DatabaseConnectionString);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "GetSitesByStorage: Connection '" + strConnName + "' has been opened. Database: " + content_db.Name, Traverse.TraverseTimingSwitch);

                    // Reset per database so the batch loop runs again after the previous database
                    // completed.
                    isCompleted = false;

                    if (localSelection.Count > 0)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetSitesByStorage: Content DB processing started.", Traverse.TraverseTimingSwitch);
                        while (!isCompleted)
                        {
                            // Unlike the collection builder, this call passes the connection name
                            // after currentRptUser and sets the flag before listSkipSites to true.
                            WebAndSiteSql = GetSiteSqlBySelection(false, isTopStorage,
                                  DateTime.MinValue, DateTime.MinValue, iTop, storageThreshold,
                                  RequestedSiteDefinition, UrlFilter, localSelection,
                                  context, dbMan, maxListCount, currentRptUser, strConnName, true, ref listSkipSites, ref isCompleted);

                            // Adds the storage ranking around the site SQL, using iTop and the
                            // direction.
                            WebAndSiteSql = GetSiteStorageSql(WebAndSiteSql, isTopStorage, iTop, dbMan);
                            if (!isCompleted)
                            {
                                // With isActivity false, BuildSiteTable goes through
                                // AddRowToResultsWeb, which keeps every row and converts TotalSize
                                // from bytes to KB.
                                DataTable tmpTbl = BuildSiteTable(false, string.Empty, strConnName, dbMan, WebAndSiteSql);
                                if (resultTbl == null)
                                {
                                    // First batch: take a private copy as the starting result.
                                    resultTbl = tmpTbl.Copy();
                                }
                                else
                                {
                                    string decisionCol = "Size";//column to use for decision making
                                    // Subsequent batches are merged on Size so the combined table
                                    // stays ranked across batches and databases.
                                    MergeDataTable(tmpTbl, decisionCol, iTop, isTopStorage, ref resultTbl);
                                }
                            }
                        }//while (!isCompleted)
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetSitesByStorage: Content DB processing finished.", Traverse.TraverseTimingSwitch);
                    }
                }
                finally
                {                    
                    // Closes the connection even on failure so the reused name can be opened again
                    // for the next database.
                    dbMan.CloseConnectionIfExists(strConnName);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "GetSitesByStorage: Connection '" + strConnName + "' has been closed.", Traverse.TraverseTimingSwitch);
                }
            }
            // Null if no batch was ever executed.
            return resultTbl;
        }//private static DataTable GetSitesByStorage()


        /// <summary>
        /// Executes one batch of list or item SQL through BuildCoreTable and folds it into
        /// resultTbl, which is passed by reference. On the first call resultTbl is null and
        /// receives a copy of the batch. Later calls merge on decisionColName with iTop and isTop
        /// as the direction. The caller must pass the same resultTbl variable on every call for
        /// batches to accumulate.
        /// </summary>
        private static void GetResultListTable(ListReportSelector rptSelector, bool isStorage,
            bool isTop, int iTop,
            string baseSql, string connName, WebDataManager dbMan,
            string currentRptUser, bool isFromScheduler,
            string UrlFilter,
            string RequestedListTemplate,
            bool showHiddenLists,
            string decisionColName,
            ref DataTable resultTbl
            )
        {
            DataTable tmpTbl = BuildCoreTable(rptSelector, isStorage, isTop, iTop,
                baseSql, string.Empty, connName, dbMan, currentRptUser, isFromScheduler,
                UrlFilter, RequestedListTemplate, showHiddenLists);

            if (resultTbl == null)
            {
                resultTbl = tmpTbl.Copy();
            }
            else
            {
                MergeDataTable(tmpTbl, decisionColName, iTop, isTop, ref resultTbl);
            }
        }


        /// <summary>
        /// Returns ranked list or list item rows. List reports and item storage reports query each
        /// content database. Item activity reports query each service connection string returned by
        /// SPAccess instead. All batches are folded into one result through GetResultListTable, and
        /// the method returns null when nothing ran.
        /// </summary>
        private static DataTable GetListData(
            ListReportSelector rptSelector, bool isStorage, bool isTop, int iTop,
            decimal Threshold, string RequestedSiteDefinition, string RequestedListTemplate,
            string UrlFilter, string asOfDate,
            List<PTTreeNode> selection,
            HttpContext context, bool isFromScheduler,
            bool showHiddenLists, int maxListCount,
            string currentRptUser, string StartDate, string EndDate)
        {
            DataTable resultTbl = null;
            string strConnName = "ListDataConnection";
            WebDataManager dbMan = new WebDataManager();
            string decisionCol = null;
            List<PTTreeNode> localSelection = null;
            List<Guid> listSkipSites = new List<Guid>();
            bool isCompleted = false;

            // Picks the ranking column. A list report ranks by Size or ItemCount. Any other
            // selector ranks by ItemSize or Hits, for example ListItem with isStorage false ranks
            // by Hits. These names must exist in the table the batches produce.
            if (rptSelector == ListReportSelector.List)
            {
                decisionCol = isStorage ? "Size" : "ItemCount";//column to use for decision making
            }
            else
            {
                decisionCol = isStorage ? "ItemSize" : "Hits";//column to use for decision making
            }

            string SqlListData;

            // Item storage still comes from the content databases; only item activity, the else
            // branch, reads from the service connections.
            if ((rptSelector == ListReportSelector.List) || (rptSelector == ListReportSelector.ListItem && isStorage))
            {
                foreach (SPContentDatabase content_db in GetContentDBListBySelection(selection, "WEB"))
                {
                    try
                    {
                        // The selection is trimmed per content database here, while the
                        // service-connection branch below passes the full selection.
                        localSelection = GetTrimmedSelection(content_db, selection);
                        dbMan.OpenConnection(strConnName, content_db.DatabaseConnectionString);
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetListData: Connection '" + strConnName + "' has been opened. Database: " + content_db.Name, Traverse.TraverseTimingSwitch);

                        // Reset so each content database runs its own batch loop.
                        isCompleted = false;

                        if (localSelection.Count > 0)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Info, "GetListData: Content DB processing started.", Traverse.TraverseTimingSwitch);
                            // Same batch protocol as the site reports: loop until the builder
                            // reports completion through isCompleted and skip the final SQL.
                            while (!isCompleted)
                            {
                                SqlListData = GetListExtremesSqlBySelection(rptSelector,
                                isStorage, isTop, iTop, Threshold,
                                localSelection, context, dbMan, strConnName, RequestedSiteDefinition, RequestedListTemplate,
                                UrlFilter, asOfDate,
                                showHiddenLists, maxListCount,
                                currentRptUser, ref listSkipSites, ref isCompleted, StartDate, EndDate);

                                if (!isCompleted)
                                {
                                    // Merges this batch into resultTbl using the decision column
                                    // chosen above.
                                    GetResultListTable(rptSelector, isStorage, isTop, iTop, SqlListData, strConnName, dbMan,
                                              currentRptUser, isFromScheduler, UrlFilter, RequestedListTemplate,
                                              showHiddenLists, decisionCol, ref resultTbl);
                                }
                            }//while (!isCompleted)
                            LoggingUtil.WriteTrace(TraceLevel.Info, "GetListData: Content DB processing finished.", Traverse.TraverseTimingSwitch);
                        }
                    }
                    finally
                    {
                        // Releases the shared connection name even if a batch throws.
                        dbMan.CloseConnectionIfExists(strConnName);
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetListData: Connection '" + strConnName + "' has been closed.", Traverse.TraverseTimingSwitch);
                    }
                }
            }//if ((rptSelector == ListReportSelector.List) || (rptSelector == ListReportSelector.ListItem && isStorage))
            else
            {
                // Item Activity, loop through all SSP DBs
                Dictionary<string,string> itemactivityconnections
                    = SPAccess.GetAllSSPConnectionStrings(!(rptSelector == ListReportSelector.ListItem && SPVersion.Version < SPVersion.SPV15));
               
                // The flag passed to GetAllSSPConnectionStrings is false only for list item
                // reports when the version is below SPV15. Each key and connection string pair is
                // then queried on its own.
                foreach (string key in itemactivityconnections.Keys)
                {
                    // Both the completion flag and the skip list are reset for every connection.
                    // Each service database is therefore paged from the start, unlike the
                    // content-database branch where listSkipSites carries over.
                    isCompleted = false;
                    listSkipSites.Clear();

                    // The key is also tested below, where keys starting with "1" are skipped for
                    // list item reports unless the version is SPV12 or SPV15.
                    string connstring = itemactivityconnections[key];

                    //Open a separate connection for each SSP.
                    //Skipping online ssp for Standard in case of 2010 as we don't have data in online ssp
                    if (rptSelector != ListReportSelector.ListItem || SPVersion.Version == SPVersion.SPV12 || SPVersion.Version == SPVersion.SPV15 || !key.StartsWith("1"))
                    {
                        // Connections that fail the key test above are never opened, so they add
                        // nothing to the result.
                        try
                        {
                            dbMan.OpenConnection(strConnName, connstring);
                            
                            while (!isCompleted)
                            {
                                // The untrimmed selection is passed, because these connections are
                                // not content databases and GetTrimmedSelection is not applied to
                                // them.
                                SqlListData = GetListExtremesSqlBySelection(rptSelector,
                                                                    isStorage, isTop, iTop, Threshold,
                                                                    selection, context, dbMan, strConnName, RequestedSiteDefinition, RequestedListTemplate,
                                                                    UrlFilter, asOfDate,
                                                                    showHiddenLists, maxListCount,
                                                                    currentRptUser,
                                                                    ref listSkipSites, ref isCompleted, StartDate, EndDate);

                                if (!isCompleted)
                                {
                                    // Same fold as the content-database branch, so both sources
                                    // produce one merged table.
                                    GetResultListTable(rptSelector, isStorage, isTop, iTop, SqlListData, strConnName, dbMan,
                                              currentRptUser, isFromScheduler, UrlFilter, RequestedListTemplate,
                                              showHiddenLists, decisionCol, ref resultTbl);
                                }
                            }//while (!isCompleted)
                        }
                        finally
                        {
                            // Closed per connection so the same name can be reopened for the next
                            // key.
                            dbMan.CloseConnectionIfExists(strConnName);
                        }
                    }
                }
            }

            // Null when no batch ran in either branch.
            return resultTbl;
        }

        #region Build tables

        /// <summary>
        /// Defines the site collection schema filled by BuildSiteCollTable. The column is named
        /// isHistorical, and writes to "IsHistorical" still reach it because DataRow name lookup
        /// falls back to a case-insensitive match. LastAccessed, MaxDate and MinDate are string
        /// columns.
        /// </summary>
        private static DataTable CreateSiteCollUsageTable()
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("Size", typeof(decimal));
            tbl.Columns.Add("Hits", typeof(int));
            tbl.Columns.Add("isHistorical", typeof(int));
            tbl.Columns.Add("WAPGUID", typeof(string));
            tbl.Columns.Add("WAP", typeof(string));
            tbl.Columns.Add("SITEGUID", typeof(string));
            tbl.Columns.Add("SITE", typeof(string));
            tbl.Columns.Add("SITEURL", typeof(string));
            tbl.Columns.Add("SiteCount", typeof(int));
            tbl.Columns.Add("Owner", typeof(string));
            tbl.Columns.Add("Quota", typeof(decimal));
            tbl.Columns.Add("Users", typeof(decimal));
            tbl.Columns.Add("isANL", typeof(int));
            tbl.Columns.Add("Experience", typeof(string));
            tbl.Columns.Add("IsOnline", typeof(int));
            tbl.Columns.Add("SERVER", typeof(string));
            tbl.Columns.Add("IsAdmin", typeof(string));
            tbl.Columns.Add("OwnerUserID", typeof(string));
            tbl.Columns.Add("LastAccessed", typeof(string));
            tbl.Columns.Add("MaxDate", typeof(string));
            tbl.Columns.Add("MinDate", typeof(string));
            // Makes every column nullable, so rows that fill only the storage or only the activity
            // fields can still be added.
            foreach (DataColumn col in tbl.Columns) { col.AllowDBNull = true; }
            return tbl;
        }//private static DataTable CreateSiteCollUsageTable()

        /// <summary>
        /// Returns an empty copy of the first table's schema, because Clone copies columns but not
        /// rows. It returns null when the data set is null or has no tables.
        /// </summary>
        private static DataTable CreateSiteCollUsageTableForCached(DataSet ds)
        {
            DataTable tbl = null;
            if (ds != null
                && ds.Tables != null
                && ds.Tables.Count > 0)
            {
                tbl = ds.Tables[0].Clone();
            }
            return tbl;
        }

        /// <summary>
        /// Defines the site (web) schema filled by BuildSiteTable. It has no isHistorical column,
        /// which is why the web paths only write IsHistorical when isWeb is false.
        /// </summary>
        private static DataTable CreateWebUsageTable()
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("Size", typeof(decimal));
            tbl.Columns.Add("Hits", typeof(int));
            tbl.Columns.Add("SITEGUID", typeof(string));
            tbl.Columns.Add("SITE", typeof(string));
            tbl.Columns.Add("SITEURL", typeof(string));
            tbl.Columns.Add("WEBGUID", typeof(string));
            tbl.Columns.Add("WEB", typeof(string));
            tbl.Columns.Add("WEBURL", typeof(string));
            // Setting a longer string into WEBURL makes the DataTable throw instead of truncating.
            tbl.Columns["WEBURL"].MaxLength = 255;
            tbl.Columns.Add("WEBDESCR", typeof(string));
            tbl.Columns.Add("WEBDEF", typeof(string));
            tbl.Columns.Add("AUTHOR", typeof(string));
            tbl.Columns.Add("WebCreateDate", typeof(DateTime));
            tbl.Columns["WebCreateDate"].AllowDBNull = true;
            tbl.Columns.Add("WebModifyDate", typeof(DateTime));
            tbl.Columns.Add("Users", typeof(decimal));
            tbl.Columns.Add("SERVER", typeof(string));
            tbl.Columns.Add("IsAdmin", typeof(string));
            tbl.Columns.Add("AuthorUserID", typeof(string));
            tbl.Columns.Add("WebLastAccessedDate", typeof(DateTime));
            tbl.Columns.Add("LastAccessed", typeof(string));
            tbl.Columns.Add("MaxDate", typeof(string));
            tbl.Columns.Add("MinDate", typeof(string));
            // Every column, including the DateTime ones, accepts DBNull, so missing dates do not
            // block a row.
            foreach (DataColumn col in tbl.Columns) { col.AllowDBNull = true; }
            return tbl;
        }//private static DataTable CreateWebUsageTable()

        /// <summary>
        /// Builds the list report schema. For any selector other than List, it also adds the
        /// item-level columns, including ItemSize and Hits, which GetListData uses as decision
        /// columns for item reports.
        /// </summary>
        private static DataTable CreateListUsageTable(ListReportSelector rptSelector)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("SERVER", typeof(string));
            tbl.Columns.Add("WAP", typeof(string));
            tbl.Columns.Add("IsAdmin", typeof(string));
            tbl.Columns.Add("SITEGUID", typeof(string));
            tbl.Columns.Add("SITE", typeof(string));
            tbl.Columns.Add("SITEURL", typeof(string));
            tbl.Columns.Add("CONTENTDB", typeof(string));
            tbl.Columns.Add("WEBGUID", typeof(string));
            tbl.Columns.Add("WEB", typeof(string));
            tbl.Columns.Add("WEBURL", typeof(string));
            tbl.Columns.Add("LISTGUID", typeof(string));
            tbl.Columns.Add("LISTNAME", typeof(string));
            tbl.Columns.Add("Title", typeof(string));
            tbl.Columns.Add("Description", typeof(string));
            tbl.Columns.Add("Img", typeof(string));
            tbl.Columns.Add("URL", typeof(string));
            tbl.Columns.Add("ListTemplate", typeof(string));
            tbl.Columns.Add("BaseType", typeof(short));
            tbl.Columns.Add("Hidden", typeof(string));
            tbl.Columns.Add("ItemCount", typeof(int));
            tbl.Columns.Add("Size", typeof(decimal));
            tbl.Columns.Add("Created", typeof(DateTime));
            tbl.Columns.Add("LastModified", typeof(DateTime));
            tbl.Columns.Add("Author", typeof(string));
            tbl.Columns.Add("AuthorUserId", typeof(int));
            tbl.Columns.Add("SharePointVersionNo", typeof(int));
            // Item columns are added only for non-list selectors, so a List table has no ItemSize
            // or Hits columns.
            if (rptSelector != ListReportSelector.List)
            {
                tbl.Columns.Add("ITEMGUID", typeof(string));
                tbl.Columns.Add("ItemURL", typeof(string));
                tbl.Columns.Add("ItemName", typeof(string));
                tbl.Columns.Add("LoginName", typeof(string));
                tbl.Columns.Add("UserName", typeof(string));
                tbl.Columns.Add("UserId", typeof(int));
                tbl.Columns.Add("EmailAddr", typeof(string));
                tbl.Columns.Add("ItemSize", typeof(decimal));
                tbl.Columns.Add("Hits", typeof(int));
                tbl.Columns.Add("Folder", typeof(string));
                tbl.Columns.Add("FileType", typeof(string));
                tbl.Columns.Add("ItemTimeCreated", typeof(DateTime));
                tbl.Columns.Add("ItemTimeLastModified", typeof(DateTime));
                tbl.Columns.Add("ItemCreatedBy", typeof(string));
                tbl.Columns.Add("CreatorUserId", typeof(int));
                tbl.Columns.Add("ItemLastModifiedBy", typeof(string));
                tbl.Columns.Add("ModifierUserId", typeof(int));
                tbl.Columns.Add("Owner", typeof(string));
                tbl.Columns.Add("OwnerUserId", typeof(int));
                tbl.Columns.Add("LastAccessed", typeof(DateTime));
                tbl.Columns.Add("LastAccessID", typeof(int));
            }
            // All list and item columns are nullable, since list rows leave every item column
            // empty.
            foreach (DataColumn col in tbl.Columns) { col.AllowDBNull = true; }
            return tbl;
        }//private static DataTable CreateListUsageTable()

        /// <summary>
        /// Convenience overload used by the storage reports. It passes iTop 0, threshold 0, isTop
        /// false and MinValue dates. If it reached the AnalyticsItemData path, Math.Min(count, 0)
        /// would add no rows, so it only suits the data-table path.
        /// </summary>
        private static DataTable BuildSiteCollTable(bool isActivity, string dtName,
            string connName, WebDataManager dbMan, string sql)
        {
            return BuildSiteCollTable(isActivity, dtName, connName, dbMan, sql, 0, decimal.Zero, false, DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        /// Creates a fresh site collection table and fills it on one of two paths, chosen by
        /// isActivity and by the SQL text.
        /// </summary>
        private static DataTable BuildSiteCollTable(bool isActivity, string dtName,
            string connName, WebDataManager dbMan, string sql, int iTop, decimal Threshold, bool isTop,
            DateTime StartDate, DateTime EndDate)
        {

            DataTable resultBuildTable = CreateSiteCollUsageTable();
            // Only activity SQL that mentions AnalyticsItemData is read row by row with
            // client-side totals. All other SQL, including all storage SQL, is loaded as one
            // table.
            if (isActivity && sql.Contains("AnalyticsItemData"))//SP2013 activity
            {
                BuildActivitySiteCollTable15(resultBuildTable, dtName, connName, dbMan, sql, iTop, Threshold, isTop, StartDate, EndDate, false);
            }
            else
            {
                // Loads the whole result, then copies it row by row with isWeb false, so site
                // guids use the collection mapping.
                DataTable coreTbl = dbMan.GetDataTable(dtName, connName, sql);
                AddRowToResults(isActivity, resultBuildTable, coreTbl, false);
            }
            return resultBuildTable;
        }

        /// <summary>
        /// Builds site collection activity table for Online (2013) version
        /// Aggregation is done on client side
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="dtName"></param>
        /// <param name="connName"></param>
        /// <param name="dbMan"></param>
        /// <param name="sql"></param>
        /// <param name="iTop"></param>
        /// <param name="Threshold"></param>
        /// <param name="isTop"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        private static void BuildActivitySiteCollTable15(DataTable ret, string dtName,
            string connName, WebDataManager dbMan, string sql, int iTop, decimal Threshold, bool isTop,
            DateTime StartDate, DateTime EndDate, bool isWeb)
        {
            // The requested range is adjusted before being handed to GetActivity2013 for each row.
            var adjustedStartDate = galsaRio.Reports.ReportsCommon.GetAdjustedStartDate(StartDate, false);
            var adjustedEndDate = galsaRio.Reports.ReportsCommon.GetAdjustedEndDate(EndDate, false);

            //SiteGuid, Hits(total), TotalUsers, MinDate, MaxDate
            var unsortedList = new List<Tuple<string,decimal,decimal,DateTime, DateTime,DateTime,string>>();
            // Tuple items are: site guid, activity, the second activity value, three dates and the
            // web guid. The reader is disposed when the block ends.
            using (var reader = dbMan.GetDatareader(connName, sql))
            {
                while (reader.Read())
                {
                    // GetActivity2013 fills three dates. The first becomes MinDate, the second
                    // MaxDate, and the third is used for LastAccessed.
                    DateTime[] outDate = new DateTime[3];
                    decimal[] outDecimals = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetActivity2013(reader, adjustedStartDate, adjustedEndDate, outDate);
                    // The first returned value is the activity used for filtering, sorting and the
                    // Hits column; the second goes to Users.
                    decimal Activity = outDecimals[0];

                    // A threshold of zero or less keeps every row. Otherwise top reports keep
                    // activity at or above it and bottom reports keep activity at or below it; for
                    // example, with threshold 10 and isTop, 12 is kept and 8 is dropped.
                    if( Threshold <= 0 || ((isTop && Activity >= Threshold) || (!isTop && Activity <= Threshold)))
                    {
                        string siteGuid = null;
                        string strWebGuid = null;
                        if (isWeb)
                        {
                            // For sites the site id is derived from the CID column through
                            // GetSiteIdFromPartitionId, and the web guid is read directly.
                            siteGuid = SPAccessC.GetSiteIdFromPartitionId(reader["CID"].ToString()).ToString();
                            strWebGuid = reader["WebGuid"].ToString();
                        }
                        else
                        {
                            // Site collection rows carry the guid from the SiteGuid column and an
                            // empty web guid.
                            siteGuid = reader["SiteGuid"].ToString();
                            strWebGuid = "";
                        }
                        
                        unsortedList.Add(new Tuple<string,decimal,decimal,DateTime, DateTime,DateTime,string>
                            (siteGuid, Activity, outDecimals[1], outDate[0], outDate[1], outDate[2],strWebGuid));
                    }
                }

                //sort
                if (unsortedList.Count > 0)
                {
                    // Sorts by activity, descending for top reports and ascending otherwise.
                    // List.Sort is not stable, so rows with equal activity may come out in any
                    // order.
                    unsortedList.Sort(delegate(Tuple<string, decimal, decimal, DateTime, DateTime, DateTime, string> t1, Tuple<string, decimal, decimal, DateTime, DateTime, DateTime, string> t2)
                    {
                        if (isTop)
                            return t2.Item2.CompareTo(t1.Item2);//desc
                        else
                            return t1.Item2.CompareTo(t2.Item2);//asc
                    });

                    // Keeps at most iTop rows; with 50 matches and iTop 10 the loop adds 10, and
                    // an iTop of zero or less adds none.
                    int howMany = Math.Min(unsortedList.Count, iTop);
                    for (int i = 0; i < howMany; i++)
                    {
                        DataRow destRow = ret.NewRow();//take target format

                        Tuple<string, decimal, decimal, DateTime, DateTime, DateTime, string> src = unsortedList[i];
                        destRow["SITEGUID"] = src.Item1;

                        // Collection tables get the historical flag set to 0, and site tables get
                        // the web guid instead, matching the columns each schema has.
                        if (!isWeb)
                        {
                            destRow["IsHistorical"] = 0;
                        }
                        else
                        {
                            destRow["WEBGUID"] = src.Item7;
                        }

                        destRow["Users"] = src.Item3;
                        // Hits holds the activity total computed from the reader, which may be
                        // fractional, even though the column is an int.
                        destRow["Hits"] = src.Item2;

                        // LastAccessed uses the third date unless it is in the future. In that
                        // case it falls back to the MaxDate value, or to one day before now if
                        // that is also in the future. For example, third date tomorrow and MaxDate
                        // last week gives last week.
                        if (src.Item6 > DateTime.Now)
                        {
                            if (src.Item5 > DateTime.Now)
                            {
                                destRow["LastAccessed"] = DateTime.Now.AddDays(-1);
                            }
                            else
                            {
                                destRow["LastAccessed"] = src.Item5;
                            }
                        }
                        else
                        {
                            destRow["LastAccessed"] = src.Item6;
                        }

                        // MinDate and MaxDate are stored as strings formatted by xcDate2String,
                        // matching the string columns of both schemas.
                        destRow["MinDate"] = galsaRio.Logic.CoreCommon.xcDate2String(src.Item4);

                        destRow["MaxDate"] = galsaRio.Logic.CoreCommon.xcDate2String(src.Item5);
                        ret.Rows.Add(destRow);
                    }
                }
            }

        }//BuildActivitySiteCollTable15

        /// <summary>
        /// Copies each row of a loaded table into the report schema. On SPV14, when the source has
        /// a WebAnalytics column, the SiteGuid value is treated as an aggregation id and mapped
        /// through SitesByAggregation or WebsByAggregation; an unmapped id is kept and a warning is
        /// logged. Activity rows fill Users, Hits and LastAccessed, and storage rows fill Size.
        /// Every source row is added.
        /// </summary>
        private static void AddRowToResults(bool isActivity, DataTable ret, DataTable coreTbl, bool isWeb)
        {
            DataRow retRow = null;
            string strSiteGuid = ZERO_GUID,
                   strWebGuid = ZERO_GUID;
            decimal decUsers = 0, decSize = 0;
            int iHits = 0;
            // The WebAnalytics column is tested once, and its presence drives both the guid
            // mapping and the LastAccessed conversion.
            bool hasWA = coreTbl.Columns.Contains("WebAnalytics");
            foreach (DataRow tmpRow in coreTbl.Rows)
            {
                retRow = ret.NewRow();

                //Begin - For WebAnalytics v14 aggregation support
                strSiteGuid = Common.xc2string(tmpRow["SiteGuid"]);

                if (!isWeb)
                {
                    if (hasWA
                        && Belvovan.SPAccessCore.SPVersion.Version == Belvovan.SPAccessCore.SPVersion.SPV14)
                    {
                        // new Guid throws FormatException if the SiteGuid text is not a GUID, but
                        // only on this aggregation path.
                        Guid siteGuid = new Guid(strSiteGuid);
                        if (SitesByAggregation.ContainsKey(siteGuid))
                        {
                            strSiteGuid = SitesByAggregation[siteGuid].ToString();
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Site guid not found for aggregation id:" + strSiteGuid, Traverse.TraverseTimingSwitch);
                        }
                    }
                }
                else
                {
                    strWebGuid = Common.xc2string(tmpRow["WebGuid"]);

                    if (hasWA
                        && Belvovan.SPAccessCore.SPVersion.Version == Belvovan.SPAccessCore.SPVersion.SPV14)
                    {
                        Guid strKey = new Guid(strSiteGuid);
                        if (WebsByAggregation.ContainsKey(strKey))
                        {
                            // One aggregation id maps to both a site and a web guid, and both
                            // replace the values read from the row.
                            strSiteGuid = WebsByAggregation[strKey].guidSite.ToString();
                            strWebGuid = WebsByAggregation[strKey].guidWeb.ToString();
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Site and Web guids not found for aggregation id:" + strSiteGuid, Traverse.TraverseTimingSwitch);
                        }
                    }

                    // WEBGUID is written only for web rows, so collection tables never need that
                    // column.
                    retRow["WEBGUID"] = strWebGuid;
                }
                retRow["SITEGUID"] = strSiteGuid;
                //End - For WebAnalytics v14 aggregation support

                if (!isWeb)
                {
                    // Writes the schema's isHistorical column through the case-insensitive name
                    // lookup.
                    retRow["IsHistorical"] = 0;
                }

                if (isActivity)
                {
                    // Users is rounded to two decimals, and a negative value is stored as 0.
                    decUsers = Common.xc2decimal(tmpRow["Users"]);
                    if (decUsers >= 0)
                        decUsers = Math.Round(decUsers, 2);
                    else
                        decUsers = 0; //invalid user list value...
                    retRow["Users"] = decUsers;
                    iHits = (int)Common.xc2long(tmpRow["Hits"]);
                    retRow["Hits"] = iHits;

                    // LastAccessed is copied only when the source has it. A DBNull becomes an
                    // empty string, and a WebAnalytics source stores an int id that GetDateFromId
                    // converts to a date.
                    if (tmpRow.Table.Columns.Contains("LastAccessed"))
                    {
                        if (!(tmpRow["LastAccessed"] is DBNull))
                        {
                            if (hasWA) //Convert int to datetime
                            {
                                // The unboxing cast requires the stored value to be exactly an
                                // int; any other boxed type throws InvalidCastException.
                                DateTime date = Core.Logic.CommonProcessing.WADetails.GetDateFromId((int)tmpRow["LastAccessed"]);
                                if (retRow.Table.Columns.Contains("LastAccessed"))
                                    retRow["LastAccessed"] = date;
                            }
                            else
                                retRow["LastAccessed"] = tmpRow["LastAccessed"];
                        }
                        else
                            retRow["LastAccessed"] = string.Empty;
                    }
                }
                else
                {
                    //coreTbl["TotalSize"] should be the size in Bytes
                    //so we need to convert to KB before we load
                    //destination table.
                    decSize = Common.xc2decimal(tmpRow["TotalSize"]);
                    // Worked example: TotalSize 1536 bytes becomes 1.5 KB, and 1000 bytes becomes
                    // 0.98 after rounding.
                    retRow["Size"] = Math.Round(decSize / 1024, 2);//Bytes->KB
                }
                ret.Rows.Add(retRow);
            }//foreach
        }//AddRowToResults()

        /// <summary>
        /// Web version of AddRowToResults. It clears ret first and maps guids the same way. For
        /// activity it keeps only rows whose hits pass the threshold: at or above it when
        /// isMostActive, otherwise at or below it. Storage rows are always kept.
        /// </summary>
        private static void AddRowToResultsWeb(bool isActivity, DataTable ret, DataTable coreTbl, bool isWeb, bool isMostActive, decimal threshold)
        {
            DataRow retRow = null;
            string strSiteGuid = ZERO_GUID,
                   strWebGuid = ZERO_GUID;
            decimal decUsers = 0, decSize = 0;
            int iHits = 0,iHitsCount=0;
            bool hasWA = coreTbl.Columns.Contains("WebAnalytics");
            // Any rows already in ret are removed, so the table holds only rows from this source
            // table.
            ret.Clear();
            foreach (DataRow tmpRow in coreTbl.Rows)
            {
                retRow = ret.NewRow();

                //Begin - For WebAnalytics v14 aggregation support
                strSiteGuid = Common.xc2string(tmpRow["SiteGuid"]);

                if (!isWeb)
                {
                    if (hasWA
                        && Belvovan.SPAccessCore.SPVersion.Version == Belvovan.SPAccessCore.SPVersion.SPV14)
                    {
                        Guid siteGuid = new Guid(strSiteGuid);
                        if (SitesByAggregation.ContainsKey(siteGuid))
                        {
                            strSiteGuid = SitesByAggregation[siteGuid].ToString();
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Site guid not found for aggregation id:" + strSiteGuid, Traverse.TraverseTimingSwitch);
                        }
                    }
                }
                else
                {
                    strWebGuid = Common.xc2string(tmpRow["WebGuid"]);

                    if (hasWA
                        && Belvovan.SPAccessCore.SPVersion.Version == Belvovan.SPAccessCore.SPVersion.SPV14)
                    {
                        Guid strKey = new Guid(strSiteGuid);
                        if (WebsByAggregation.ContainsKey(strKey))
                        {
                            strSiteGuid = WebsByAggregation[strKey].guidSite.ToString();
                            strWebGuid = WebsByAggregation[strKey].guidWeb.ToString();
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Site and Web guids not found for aggregation id:" + strSiteGuid, Traverse.TraverseTimingSwitch);
                        }
                    }

                    retRow["WEBGUID"] = strWebGuid;
                }
                retRow["SITEGUID"] = strSiteGuid;
                //End - For WebAnalytics v14 aggregation support

                if (!isWeb)
                {
                    retRow["IsHistorical"] = 0;
                }

                if (isActivity)
                {
                    decUsers = Common.xc2decimal(tmpRow["Users"]);
                    if (decUsers >= 0)
                        decUsers = Math.Round(decUsers, 2);
                    else
                        decUsers = 0; //invalid user list value...
                    retRow["Users"] = decUsers;
                    iHits = (int)Common.xc2long(tmpRow["Hits"]);
                    retRow["Hits"] = iHits;

                    if (tmpRow.Table.Columns.Contains("LastAccessed"))
                    {
                        if (!(tmpRow["LastAccessed"] is DBNull))
                        {
                            if (hasWA) //Convert int to datetime
                            {
                                DateTime date = Core.Logic.CommonProcessing.WADetails.GetDateFromId((int)tmpRow["LastAccessed"]);
                                if (retRow.Table.Columns.Contains("LastAccessed"))
                                    retRow["LastAccessed"] = date;
                            }
                            else
                                retRow["LastAccessed"] = tmpRow["LastAccessed"];
                        }
                        else
                            retRow["LastAccessed"] = string.Empty;
                    }
                }
                else
                {
                    //coreTbl["TotalSize"] should be the size in Bytes
                    //so we need to convert to KB before we load
                    //destination table.
                    decSize = Common.xc2decimal(tmpRow["TotalSize"]);
                    retRow["Size"] = Math.Round(decSize / 1024, 2);//Bytes->KB
                }

                // Reads Hits back from the new row. For storage rows it is empty, so the count
                // becomes 0, but that value is not used for them.
                if (retRow.Table.Columns.Contains("Hits"))
                {
                    iHitsCount = int.Parse(string.IsNullOrEmpty(retRow["Hits"].ToString()) ? "0" : retRow["Hits"].ToString());
                }

                if (isActivity)
                {
                    if (isMostActive)
                    {
                        // Convert.ToInt32 rounds the decimal threshold to the nearest integer,
                        // with halves going to the even number. With threshold 5 and isMostActive,
                        // 7 hits are kept and 3 are dropped. A threshold of 0 keeps every
                        // non-negative count here, while in the least-active branch it keeps only
                        // counts of 0 or less.
                        if (iHitsCount >= Convert.ToInt32(threshold))
                        {
                            ret.Rows.Add(retRow);
                        }
                        else
                        {
                            // Skips the row: a row from NewRow that is never added is simply
                            // discarded.
                            continue;
                        }
                    }
                    else
                    {
                        if (iHitsCount <= Convert.ToInt32(threshold))
                        {
                            ret.Rows.Add(retRow);
                        }
                        else
                        {
                            continue;
                        }
                    }

                }
                else
                {
                    // Storage rows bypass the threshold and are all added.
                    ret.Rows.Add(retRow);
                }                
            }//foreach
        }//AddRowToResultsWeb()


        /// <summary>
        /// Overload used by the storage site report. It passes threshold 0 and isTop false, which
        /// only matter to the activity paths, since with isActivity false every row is kept.
        /// </summary>
        private static DataTable BuildSiteTable(bool isActivity, string dtName,
            string connName, WebDataManager dbMan, string sql)
        {
            return BuildSiteTable(isActivity, dtName, connName, dbMan, sql, 0, decimal.Zero, false, DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        /// Creates a fresh web table and fills it either from reader-based activity totals or from
        /// a loaded table.
        /// </summary>
        private static DataTable BuildSiteTable(bool isActivity, string dtName,
            string connName, WebDataManager dbMan, string sql, int iTop, decimal Threshold, bool isTop,
            DateTime StartDate, DateTime EndDate)
        {

            DataTable resultBuildTable = CreateWebUsageTable();
            if (isActivity && sql.Contains("AnalyticsItemData"))//SP2013 activity
            {
                // isWeb is true, so site ids come from the CID column and each row carries a web
                // guid.
                BuildActivitySiteCollTable15(resultBuildTable, dtName, connName, dbMan, sql, iTop, Threshold, isTop, StartDate, EndDate, true);
            }
            else
            {
                DataTable coreTbl = dbMan.GetDataTable(dtName, connName, sql);
                // isTop is passed as isMostActive, so the same flag sets both the ranking
                // direction and the threshold comparison.
                AddRowToResultsWeb(isActivity, resultBuildTable, coreTbl, true, isTop, Threshold);
            }
            return resultBuildTable;
        }
        #endregion

        /// <summary>
        /// Opens the site by id in the zone returned by GetWorkingZone(false), disposing it
        /// afterwards, and rebuilds the item URL on that site's URL.
        /// </summary>
        private static string GetNewURLForCurrentCPZone(Guid guidSite, string itemFullUrl)
        {
            string fixedNewUrl = string.Empty;

            using (SPSite site = new SPSite(guidSite, SPAccessC.GetWorkingZone(false)))
            {
                fixedNewUrl = GetNewURLForCurrentCPZone(site.Url, itemFullUrl);
            }

            return fixedNewUrl;
        }

        /// <summary>
        /// Keeps scheme, host and port from the site URL and only the path from the item URL. A
        /// query string or fragment on the item is dropped, and the port is always written, even
        /// when it is the scheme's default.
        /// </summary>
        private static string GetNewURLForCurrentCPZone(string urlSite, string itemFullURL)
        {
            // Both strings must be absolute URIs; a relative or malformed value makes the Uri
            // constructor throw UriFormatException.
            Uri tempUri = new Uri(itemFullURL);
            Uri siteUri = new Uri(urlSite);
            return string.Format("{0}://{1}:{2}{3}"
                                , siteUri.Scheme
                                , siteUri.Host
                                , siteUri.Port
                                , tempUri.AbsolutePath);

        }
    }
}
