/*
 * Builds the SQL text for the Top/Most/Inactive site collection, web and list reports, for both
 * hit counts and storage size. The ProcessSiteCollUsage, ProcessWebUsage and ProcessWebForLists
 * routines share state through ref parameters: a batch list of nodes, a StringBuilder, a first
 * flag, a list of processed ids and a UNION counter. Each accepted node goes into the batch. When
 * the batch reaches maxListCount, a partial query is built for it and appended to the
 * StringBuilder, joined by UNION. Building a partial also creates and fills a temp GUID table
 * through the data manager, which the partial SQL joins against. GetHitsSql, GetSiteCollStorageSql
 * and GetSiteStorageSql then wrap the combined text with a top-N select and a sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using galsaRio.Logic;

using galsaRio.Reports;

using Belvovan.SPAccessCore;
using System.Web;
using Microsoft.SharePoint;

using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Selection;

namespace Belvovan.Core.Logic.Operations
{

    public partial class ExtremeReportsOperation: OperationBase
    {
        /*
         * Code to handle the results of the Top/Most/Inactive Site/Web/List Reports.
         */

        private static int GetMaxIterationNum()
        {
            // Falls back to the class default when the setting is missing, empty or cannot be
            // parsed.
            int iIterationLimit = MAX_DEFAULT_ITERATION_NUM;
            // The setting value arrives as text, so it is parsed here; a value such as "abc" makes
            // Int32.Parse throw, the empty catch swallows it, and the default stays in place.
            string sMaxIterationLimit = CoreCommon.getAppSettings(MAX_ITERATION_NUM_CP_LIST_SETTING_NAME);
            if (!string.IsNullOrEmpty(sMaxIterationLimit))
            {
                try
                {
                    iIterationLimit = Int32.Parse(sMaxIterationLimit);
                }
                catch { }
            }

            // Clamps the result to at least one, so "0" or "-5" both give 1 and callers always get
            // at least one iteration.
            if (iIterationLimit < 1)
            {
                iIterationLimit = 1;
            }

            return iIterationLimit;
        }

        #region Supporting SQL methods

        /// <summary>
        /// Creates a list of SPSites out of the parent web(s) of the operation pTree.
        /// Needed to be able to create the temp tables that need DB connection info, which SPSite gives.
        /// </summary>
        /// <param name="webList"></param>
        /// <returns></returns>
        private static List<PTTreeNode> GetSiteListByWebList(List<PTTreeNode> webList)
        {
            // Builds one SITE node per distinct site collection that owns a WEB node in the input;
            // nodes of any other type are ignored.
            List<PTTreeNode> SiteList = new List<PTTreeNode>();
            PTTreeNode webParentSite = null;
            bool isDuplicate;
            foreach (PTTreeNode node in webList)
            {
                if (node.type == "WEB")
                {
                    // The SPSite is opened in the working zone only to look up the site's
                    // selection node, and the using block disposes it right after.
                    using (SPSite site = new SPSite(node.SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        if (site != null)
                        {
                            // The site GUID is passed as both identifying arguments because the
                            // node being requested is the site collection itself.
                            webParentSite = SPAccess.GetSelectionNode("SITE", node.SITEGUID.ToString(), node.SITEGUID.ToString(), site);
                            if (webParentSite != null)
                            {

                                // Duplicates are found by a linear scan over the nodes already
                                // added, comparing SITEGUID. Ten webs spread over two site
                                // collections therefore yield two nodes, kept in order of first
                                // appearance.
                                isDuplicate = false;
                                foreach (var addedNode in SiteList)
                                {
                                    if (webParentSite.SITEGUID.CompareTo(addedNode.SITEGUID) == 0)
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                                if (!isDuplicate)
                                {
                                    SiteList.Add(webParentSite);
                                }
                            }
                        }

                    }
                }
            }
            return SiteList;
        }
 
        /// <summary>
        /// Create the sql for the current site collection from the list. The SQL is not a total select statement, but a partial
        /// which will be glommed together in UNION statements in another method.
        /// Create the temp table if needed in the process.
        /// </summary>
        /// <param name="isTopActivity"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="iTop"></param>
        /// <param name="activityThreshold"></param>
        /// <param name="cols"></param>
        /// <param name="dbMan"></param>
        /// <returns></returns>
        private static string GetSiteCollectionHitsSql_Partial(bool isTopActivity,
                                    DateTime StartDate, DateTime EndDate,
                                    int iTop, Decimal activityThreshold,
                                    List<PTTreeNode> cols,
                                    WebDataManager dbMan,
                                    Boolean loggingConnection,
                                    String currentRptUser, String connName)
        {

            // Delegates with isSite set to true, which selects the site-collection SQL key, the
            // historical site usage table and the site temp table inside GetHitsSql_Partial.
            return GetHitsSql_Partial(true, isTopActivity, StartDate, EndDate,
                                        activityThreshold, cols,
                                        dbMan, loggingConnection, currentRptUser, connName);
        }


        /// <summary>
        /// Create the sql for the current sites. The SQL is not a total select statement, but a partial
        /// which will be glommed together in UNION statements in another method.
        /// Create the temp table if needed in the process.
        /// </summary>
        /// <param name="isTopActivity"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="iTop"></param>
        /// <param name="activityThreshold"></param>
        /// <param name="webList"></param>
        /// <param name="dbman"></param>
        /// <returns></returns>
        private static string GetSiteHitsSql_Partial(bool isTopActivity,
                                    DateTime StartDate, DateTime EndDate,
                                    int iTop, Decimal activityThreshold,
                                    List<PTTreeNode> webList,
                                    WebDataManager dbman,
                                    Boolean loggingConnection,
                                    String currentRptUser, String connName)
        {

            // Delegates with isSite set to false, which selects the web SQL key, the historical
            // web usage table and the #guid_tbl web GUID table inside GetHitsSql_Partial.
            return GetHitsSql_Partial(false, isTopActivity, StartDate, EndDate,
                                        activityThreshold, webList, dbman,
                                        loggingConnection, currentRptUser, connName);

        }

        /// <summary>
        /// Chooses one of three data sources. The Logging path is used when the version has no Web
        /// Analytics or when loggingConnection is set. The Web Analytics 2010 path is used when the
        /// version is exactly SPV14, and the Web Analytics 2013 path is used for later versions.
        /// The result is a fragment with parameters already substituted, which callers join with
        /// UNION. Temp tables are created as a side effect before the fragment is returned.
        /// </summary>
        private static string GetHitsSql_Partial(bool isSite, bool isTopActivity,
                                    DateTime StartDate, DateTime EndDate,
                                    Decimal activityThreshold,
                                    List<PTTreeNode> cols,
                                    WebDataManager dbMan,
                                    Boolean loggingConnection,
                                    String currentRptUser, String connName)
        {

            string havingClause                 = null;
            var parameters                      = new Dictionary<string, object>();

            // hasWA is true for SPV14 and later. Only when it is true and the connection is not
            // the logging one do the temp-table paths run.
            var hasWA                           = SPVersion.Version >= SPVersion.SPV14;
            var isCreateTempTableRequired       = hasWA && !loggingConnection;

            // The SQL key picks the scaffold text from the versioned SQL_Reports file. For
            // example, isSite with Web Analytics and no logging connection gives
            // GET_SITE_COLLECTION_HITS_PARTIAL_WA.
            string wrkKeyName                   = (isSite) ? "GET_SITE_COLLECTION_HITS_PARTIAL" :
                                                              "GET_SITE_HITS_PARTIAL";
            // Only the 2013-and-later branch uses this table name; the Logging web path uses
            // #guid_tbl and the 2010 path uses #tempAggTable.
            string tempTableName                = (isSite) ? "#tempAnalSiteGuids" : "#tempAnalWebGuids";


            if (isCreateTempTableRequired) wrkKeyName += "_WA";

            //create sql scaffold
            StringBuilder partialSql = new StringBuilder(dbMan.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", loggingConnection),
                                                                            wrkKeyName));

            // Names the historical usage table whose columns the Logging path filters and sums
            // when Web Analytics is absent.
            string usageTable                   = (isSite) ? "ANLHistoricalSiteUsage" :
                                                              "ANLHistoricalWebUsage";

            // Logging path. The scaffold is adjusted in text before parameters are substituted, so
            // placeholders such as @tempTableName and @SELECTION must be replaced here and not
            // through the parameter dictionary.
            if (isCreateTempTableRequired == false)
            {
                // get the usage data from Logging.
                if (usageTable == "ANLHistoricalSiteUsage")
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetHitsSql_Partial: Fetching Site Collection usage data from Logging ",
                           Belvovan.Datalayer.xcDataManager.DataSwitch);
                    // For site collections, the selection filter for cols is added against
                    // RequestUsage when Web Analytics exists and against the historical site table
                    // otherwise.
                    galsaRio.Logic.Traverse.AddSelectionWhere(
                        partialSql,
                        string.Empty, string.Empty,
                        cols,
                        (hasWA) ? "RequestUsage" : usageTable);
                }
                else
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetHitsSql_Partial: Fetching Web usage data from Logging ",
                           Belvovan.Datalayer.xcDataManager.DataSwitch);
                    //pre-2010, post-2007
                    if (!hasWA)
                    {
                        // Before Web Analytics, the web selection filter goes against the
                        // historical web table; the trailing true pads the filter with a null
                        // value.
                        galsaRio.Logic.Traverse.AddSelectionWhere(
                        partialSql,
                        string.Empty, string.Empty,
                        cols,
                        usageTable, true); //pad with null value
                    }
                    // For webs, the selection is given to the query as a temp table of web GUIDs
                    // instead of an inline filter. The scaffold's @tempTableName is pointed at it
                    // and @SELECTION is blanked.
                    string tempTableForGuid = "#guid_tbl";
                    GetWebguidsAndTempTable(
                        cols, currentRptUser, dbMan, connName, tempTableForGuid);
                    partialSql.Replace("@tempTableName", tempTableForGuid);
                    partialSql.Replace("@SELECTION", "");
                }

                string groupBy = null;
                // With Web Analytics, the scaffold's GUID column names are rewritten to the
                // RequestUsage names. StringBuilder.Replace changes every occurrence in the text,
                // including occurrences inside longer tokens. A GROUP BY on SiteId or WebId is
                // then appended so each row aggregates one object.
                if (hasWA)
                {                
                    //replace fields
                    partialSql.Replace("WEBGUID", "WebId");
                    partialSql.Replace("SITEGUID", "SiteId");
                    partialSql.Replace("WAPGUID", "WebApplicationId");
                    partialSql.Replace("FARMGUID", "FarmId");

                    groupBy = (isSite) ? "SiteId " : "WebId ";
                    partialSql.AppendLine(" group by " + groupBy);
                }
                else
                {
                    groupBy = (isSite) ? "ANLHistoricalSiteUsage.SiteGuid " :
                                              "ANLHistoricalWebUsage.WebGuid ";
                }

                // Both dates are passed as DateTime values on this path, unlike the 2013 path,
                // which passes formatted strings.
                parameters.Add("@STARTDATE", StartDate);
                // Extends the end to the last second of the end day, so an end date at midnight
                // becomes 23:59:59 that day and hits during that day are counted.
                parameters.Add("@ENDDATE", EndDate.AddDays(1).AddSeconds(-1));

            }
            else if (SPVersion.Version == SPVersion.SPV14)
            {
                // get the usage data from Web Analytics 2010
                string tempAggTableName = "#tempAggTable";

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetHitsSql_Partial: Fetching 2010 usage data from Web Analytics ",
                       Belvovan.Datalayer.xcDataManager.DataSwitch);
                //create temp table and push guids to it
                CreateTempGuidTable(VersionCompatible.AddSQLHitParameters(parameters, StartDate, EndDate, cols),
                                dbMan,
                                connName,
                                tempAggTableName);
                // The 2010 path writes the list returned by VersionCompatible.AddSQLHitParameters
                // into #tempAggTable and passes the table name to the scaffold as @tempAggTable.
                parameters.Add("@tempAggTable", tempAggTableName);
            }
            else
            {
                // get the usage data from Web Analytics 2013
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetHitsSql_Partial: Fetching 2013 or later usage data from Web Analytics ",
                       Belvovan.Datalayer.xcDataManager.DataSwitch);
                // The 2013 path passes start and end as strings produced by xcDate2String from the
                // adjusted dates, not as DateTime values.
                parameters.Add("@STARTDATE", 
                                    galsaRio.Logic.Common.xcDate2String(ReportsCommon.GetAdjustedStartDate(StartDate, false)));
                parameters.Add("@ENDDATE", 
                                    galsaRio.Logic.Common.xcDate2String(ReportsCommon.GetAdjustedEndDate(EndDate, false)));

                //create temp table and push guids to it
                CreateTempGuidTable(cols.Select(node =>
                                (isSite) ? node.SITEGUID.ToString() : node.WEBGUID.ToString()).ToList(),
                            dbMan,
                            connName,
                            tempTableName);
                // The temp table holds the SITEGUID of each node when isSite is true and the
                // WEBGUID otherwise, and the scaffold reads its name from @tempAnalName.
                parameters.Add("@tempAnalName", tempTableName);
            }

            // A HAVING filter is built only for versions up to SPV14 and only when the threshold
            // is zero or more. A negative threshold therefore turns the activity filter off, and
            // 2013 and later never receive one here.
            bool addHavingClause = SPVersion.Version <= SPVersion.SPV14
                && (Decimal.Compare(activityThreshold, 0) >= 0);

            // Picks the column summed in the having clause: Hits from the temp tables,
            // a 1 per non-null RequestCount from RequestUsage (so the sum equals
            // COUNT(RequestCount)), or the historical table's Hits column.
            string countCalc = (isCreateTempTableRequired) ? "Hits" :
                                              (hasWA) ? "CASE WHEN RequestCount IS NULL THEN 0 ELSE 1 END" :
                                              usageTable + ".Hits";
            if (isTopActivity)
            {
                if (addHavingClause)
                {
                    // Top activity keeps groups at or above the threshold. With threshold 5 on a
                    // temp-table path this yields " having SUM(Hits) >=  5 ". The value is
                    // inserted as text, not as a bound parameter.
                    havingClause = " having SUM(" + countCalc + ") >=  " 
                                        + activityThreshold.ToString() + " ";
                }
            }
            else
            {
                if (addHavingClause)
                {
                    // Least activity keeps groups at or below the threshold, for example " having
                    // SUM(Hits)  <=  5 ".
                    havingClause = " having SUM(" + countCalc + ")  <=  " 
                                        + activityThreshold.ToString() + " ";
                }
            }
            
            var sql                         = partialSql.ToString();
            // @THRESHOLDEXPRESSION is always added, so when no HAVING clause applies the scaffold
            // placeholder receives null.
            parameters.Add("@THRESHOLDEXPRESSION", havingClause);

            // Returns the scaffold with every collected parameter substituted by getParamSQL.
            return dbMan.getParamSQL(sql, parameters);
        }

        /// <summary>
        /// Create partial Site Coll Storage SQL. Should be combined with the other pieces once
        /// instantiated.
        /// </summary>
        /// <param name="isTopStorage"></param>
        /// <param name="iTop"></param>
        /// <param name="storageThreshold"></param>
        /// <param name="cols"></param>
        /// <param name="dbMan"></param>
        /// <returns></returns>
        private static string GetSiteCollectionStorageSql_Partial(bool isTopStorage,
                                    int iTop,
                                    Decimal storageThreshold,
                                    List<PTTreeNode> cols,
                                    WebDataManager dbMan,
                                    String currentRptUser, String connName)
        {

            string baseSql                                  = null;
            string ThresholdExpression                      = null;
            string theKey                                   = "GET_SITE_COLL_STORAGE_PARTIAL";
            // This scaffold comes from the unversioned SQL_Reports file, unlike the hits and web
            // storage scaffolds, which go through GetFileByVersion.
            string sSQLStorageSizes                         = dbMan.getSQL("SQL_Reports", theKey);
            
            string subquery                                 = null;

            // A threshold of zero or more enables the size filter, and a negative threshold
            // returns every site collection in the batch.
            var hasThreshold                                = (Decimal.Compare(storageThreshold, 0) >= 0);
            
            string tempTableName                            = "#guid_tbl";
            // The scaffold refers to @tempTableName, so #guid_tbl is created and filled with the
            // distinct node GUIDs before the text is used.
            GetSiteGuidsAndTempTable(cols, currentRptUser, dbMan, connName, tempTableName);

            // subquery is null at this point, and concatenating null adds nothing, so this is the
            // scaffold followed by the grouping on S.Id.
            baseSql 			                = sSQLStorageSizes + subquery + " Group By S.Id ";
            if (isTopStorage)
            {
                if (hasThreshold)
                {
                    ThresholdExpression = " (TotalSize >= @THRESHOLD) ";
                }
            }
            else
            {
                if (hasThreshold)
                {
                    ThresholdExpression = " (TotalSize <= @THRESHOLD) ";
                }
            }

            // The grouped query is wrapped as derived table ds, so that the outer WHERE can test
            // the aggregated TotalSize column by name.
            baseSql   = "select ds.* from (" + baseSql + ") ds ";

            if (hasThreshold)
            {
                baseSql += " where " + ThresholdExpression;
            }

            var parameters                              = new Dictionary<string, object>();
            parameters.Add("@tempTableName", tempTableName);
            if (hasThreshold)
            {
                // The threshold is multiplied by 1024 before comparison with TotalSize, so a
                // threshold of 5 is sent as 5120.
                parameters.Add("@THRESHOLD", storageThreshold * 1024);
            }

            // Substitutes @tempTableName and, when present, @THRESHOLD into the text.
            var sql                                     = dbMan.getParamSQL(baseSql, parameters);

            return sql;
        }

        /// <summary>
        /// Wrap sql piece from GetSiteCollectionStorageSql_Partial and add count code for topX
        /// </summary>
        /// <param name="baseSiteCollStorageSql"></param>
        /// <param name="isTopStorage"></param>
        /// <param name="iTop"></param>
        /// <param name="dbMan"></param>
        /// <returns></returns>
        private static string GetSiteCollStorageSql(string baseSiteCollStorageSql,
                                    bool isTopStorage, int iTop, WebDataManager dbMan)
        {
            // An empty base fragment yields an empty string, which lets the caller skip a report
            // for which nothing was collected.
            if (string.IsNullOrEmpty(baseSiteCollStorageSql))
            {
                return string.Empty;
            }

            string sql                                          = null;
            const string ORDERBY_CLAUSE_DESC                    = " order by TotalSize DESC ";
            const string ORDERBY_CLAUSE_ASC                     = " order by TotalSize ASC ";
            string sSortClause                                  = null;
            if (isTopStorage)
            {
                sSortClause = ORDERBY_CLAUSE_DESC;
            }
            else
            {
                sSortClause = ORDERBY_CLAUSE_ASC;
            }

            // Top storage sorts by TotalSize descending and least storage sorts ascending, so with
            // iTop 10 the outer select keeps the ten largest or the ten smallest rows of the
            // unioned fragments.
            sql = "select top @SITEQTY dsSite.* from ("
                                                    + baseSiteCollStorageSql + ") dsSite " + sSortClause;        
            var parameters                              = new Dictionary<string, object>();
            parameters.Add("@SITEQTY", iTop);

            return dbMan.getParamSQL(sql, parameters);

        }

        /// <summary>
        /// Web collections 2010+ get data from both subsites and main web; the 
        /// pre-2010 version of the query checks only against the URL to find the webs
        /// but 2010+ uses the webId; create partial storage SQL and tacked to other pieces later.
        /// </summary>
        /// <param name="isTopStorage"></param>
        /// <param name="iTop"></param>
        /// <param name="storageThreshold"></param>
        /// <param name="webList"></param>
        /// <param name="dbMan"></param>
        /// <returns></returns>
        private static string GetSiteStorageSql_Partial(bool isTopStorage,
                                    int iTop,
                                    Decimal storageThreshold,
                                    List<PTTreeNode> webList,
                                    WebDataManager dbMan,
                                    String currentRptUser, String connName)
        {

            string sql                                      = null;
            string baseSql                                  = null;
            string ThresholdExpression                      = null;
            string theKey                                   = "GET_WEBS_SIZES";
            // Reads the GET_WEBS_SIZES scaffold from the non-logging versioned file. Only its text
            // up to the TotalSize column is kept, and the rest of the query is built here.
            string sSQLStorageSizes                         = dbMan.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", false), theKey);
            
  
            string totalSizeField                           = "TotalSize";
            // For SPV15 and later, the search for TotalSize starts at character 100 of the
            // scaffold; earlier versions search from the start. The scaffold must contain
            // TotalSize at or after that position for the cut to land after that column.
            int ic                                          = (SPVersion.Version >= SPVersion.SPV15) ? 100 : 0;
            // lenDseKeyword is the index just past the TotalSize keyword, and the substring up to
            // it keeps the select list through that column.
            int lenDseKeyword                               = sSQLStorageSizes.IndexOf(totalSizeField, ic) + totalSizeField.Length;

            // Appends per-web columns after TotalSize. Files counts documents whose Size is not
            // null, multiplied by 1.0 to make it decimal. The two GUIDs are converted to nvarchar,
            // and GetHitsSql can detect the WebGuid name in the text.
            string baseSubclause                            = sSQLStorageSizes.Substring(0, lenDseKeyword)
                                                                    + ", (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title, FullUrl as WebUrl, Convert(nvarchar(50),SiteId) as SiteGuid, Convert(nvarchar(50),Id) as WebGuid";
            // The join hard-codes #guid_tbl and its ObjectGuid column, so it must match
            // tempTableName below and the table that CreateTempGuidTable creates.
            string fromClause                               = " from Webs W INNER JOIN #guid_tbl on W.Id = ObjectGuid WHERE (1 = 1) ";

            string tempTableName                            = "#guid_tbl";
            // Fills #guid_tbl with the GUIDs of the web list that PermissionsCommon builds for
            // currentRptUser from webList, so only those webs survive the join.
            GetWebguidsAndTempTable(webList, currentRptUser, dbMan, connName, tempTableName);

            var hasThreshold                                = (Decimal.Compare(storageThreshold, 0) >= 0);

            sql                                 = baseSubclause + fromClause;
            string subquery                     = null;

            // Groups by every non-aggregated output column, so each web yields one row with its
            // summed size.
            baseSql                 = sql + subquery + " Group By SiteId, Id, Title, FullUrl ";            
            if (isTopStorage)
            {
                if (hasThreshold)
                {
                    ThresholdExpression = " (TotalSize >= @THRESHOLD) ";
                }
            }
            else
            {
                if (hasThreshold)
                {
                    ThresholdExpression = " (TotalSize <= @THRESHOLD) ";
                }
            }

            string addTopClause                             = "";
            baseSql          = "select ds.* from ("
                                                       + baseSql + ") ds ";
            
            if (string.IsNullOrEmpty(addTopClause) == false)
            {
                baseSql       = baseSql + " where " + addTopClause;
            }

            // As in the site collection version, the threshold becomes a WHERE on the derived
            // table's TotalSize, and a negative threshold leaves every web in.
            if (hasThreshold && string.IsNullOrEmpty(ThresholdExpression) == false)
            {
                baseSql       = baseSql + " where " + ThresholdExpression;
            }

            var parameters                              = new Dictionary<string, object>();
            if(hasThreshold)
            {
                // The threshold is scaled by 1024 here as well, so a threshold of 2 is sent as
                // 2048.
                parameters.Add("@THRESHOLD", storageThreshold * 1024);
            }

            return dbMan.getParamSQL(baseSql, parameters);
        }

        /// <summary>
        /// Wrap sql piece from GetSiteStorageSql_Partial and add count code for topX
        /// </summary>
        /// <param name="baseStorageSql"></param>
        /// <param name="isTopStorage"></param>
        /// <param name="iTop"></param>
        /// <param name="dbMan"></param>
        /// <returns></returns>
        private static string GetSiteStorageSql(string baseStorageSql,
                                    bool isTopStorage, int iTop, WebDataManager dbMan)
        {
            // Returns empty for an empty fragment, mirroring GetSiteCollStorageSql.
            if (string.IsNullOrEmpty(baseStorageSql))
            {
                return string.Empty;
            }

            string sql                                          = null;
            string sortClause                                   = null;
            var parameters                                      = new Dictionary<string, object>();

            if (isTopStorage)
            {
                sortClause                                      = " order by TotalSize DESC ";
            }
            else
            {
                sortClause                                      = " order by TotalSize ASC ";
            }

            // Sorts by TotalSize descending for top and ascending otherwise, and keeps iTop rows
            // through @SITEQTY.
            sql = "select top @SITEQTY dsSite.* from (" + baseStorageSql + ") dsSite " + sortClause;
            parameters.Add("@SITEQTY", iTop);

            return dbMan.getParamSQL(sql, parameters);
        }

        #region GUIDs

        /// <summary>
        /// Retrieves the TreeNodes guids and pushes them to temp table that we join
        /// with when there are too many nodes.
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="dbMan"></param>
        /// <param name="tempTableName"></param>
        /// <returns></returns>
        public static string GetWebguidsAndTempTable(List<PTTreeNode> cols, String currentRptUser,
                                    WebDataManager dbMan, String connName, String tempTableName)
        {
            // The GUIDs come from the guidWeb of each entry that PermissionsCommon.BuildWebList
            // returns for the user and nodes, not directly from the nodes.
            CreateTempGuidTable(PermissionsCommon.BuildWebList(currentRptUser, cols)
                                            .Select(sw => sw.guidWeb.ToString()).ToList(),
                            dbMan,
                            connName,
                            tempTableName);

            // Returns the name it was given, so callers can splice it into SQL.
            return tempTableName;
        }

        /// <summary>
        /// Retrieves the TreeNodes guids and pushes them to temp table that we join
        /// with when there are too many nodes.
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="dbMan"></param>
        /// <param name="tempTableName"></param>
        public static void GetSiteGuidsAndTempTable(List<PTTreeNode> cols, String currentRptUser,
                                    WebDataManager dbMan, String connName, String tempTableName)
        {
            // Distinct removes repeated node GUIDs, so a site collection that appears twice is
            // inserted only once.
            CreateTempGuidTable(cols.Select(node => node.guid.ToString()).Distinct().ToList(),
                            dbMan, connName, tempTableName);
        }

        /// <summary>
        /// Gathers web GUIDs from a mixed selection and writes them to a temp table; nodes whose
        /// GUID equals pGuid are skipped.
        /// </summary>
        public static void AddWebGuidsForLists(StringBuilder sb, string pGuid, string pType, List<PTTreeNode> selection, string sTablename, bool IncludeParent,
                                                bool IncludeLists, 
                                                WebDataManager dbMan, String connName, String tempTableName)
        {
            List<string> webGuidList, listGuidList;
            webGuidList                                 = new List<string>();
            listGuidList                                = new List<string>();

            foreach (PTTreeNode node in selection)
            {
                // WEB nodes add their own GUID without a duplicate check.
                if (node.type == "WEB" && pGuid != node.guid.ToString())
                {
                    webGuidList.Add(node.guid.ToString());
                }
                else if (node.type == "LIST" 
                            || node.type == "LIB")
                {
                    if (pGuid != node.guid.ToString())
                    {
                        if (IncludeLists)
                        {
                            listGuidList.Add(node.guid.ToString());
                        }
                        else
                        {
                            // When IncludeLists is false, each list or library contributes its
                            // parent WEBGUID, added only once however many lists share that web.
                            if (!webGuidList.Contains(node.WEBGUID.ToString()))
                                webGuidList.Add(node.WEBGUID.ToString());
                        }
                    }
                }
            }

            // Only the gathered web GUIDs are written to the temp table.
            CreateTempGuidTable(webGuidList, dbMan, connName, tempTableName);
        }

        /// <summary>
        /// For given list of guids, create a temporary table with guid name
        /// and write the guids into it.
        /// </summary>
        /// <param name="guidList"></param>
        /// <param name="dbman"></param>
        /// <param name="connName"></param>
        /// <returns></returns>
        public static string CreateTempGuidTable(List<string> guidList,
                                    WebDataManager dbman, string connName, String tempTableName)
        {
            // Creates the table named tempTableName and then inserts one row per GUID, so n GUIDs
            // cost n+1 ExecuteSQL calls on connName. An empty list leaves an empty table.
            try
            {
                var parameters           = new Dictionary<string, object>();
                //create temp table
                parameters.Add("@TableName", tempTableName);
                // The table name travels as @TableName, and the CREATE_MOST_LEAST_TEMP_TABLE and
                // INSERT_INTO_MOST_LEAST_TEMP_TABLE statements read it from there.
                dbman.ExecuteSQL(connName, "SQL_Reports",
                                                                    "CREATE_MOST_LEAST_TEMP_TABLE",
                                                                    parameters);

                //now fill it
                foreach (var guid in guidList)
                {
                    // The dictionary is reused, so it is cleared and refilled on each pass,
                    // leaving only this GUID and the table name for the insert.
                    parameters.Clear();
                    parameters.Add("@TableName", tempTableName);
                    parameters.Add("@guid", guid);
                    dbman.ExecuteSQL(connName, "SQL_Reports",
                                                                    "INSERT_INTO_MOST_LEAST_TEMP_TABLE",
                                                                    parameters);
                }
            }
            catch (Exception guidFillEx)
            {
                // Any failure in creating or filling the table is logged as a warning and
                // swallowed. The caller still receives the table name and goes on to build SQL
                // that refers to a table that may be missing or only partly filled.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, 
                              String.Format("CreateTempGuidTable: Problem creating or filling temp table. '{0}' - '{1}'",
                                    guidFillEx.Message, guidFillEx.StackTrace),
                               Belvovan.Datalayer.xcDataManager.DataSwitch);
            }

            // Returns the name it was given whether or not the statements succeeded.
            return tempTableName;
        }

        /// <summary>
        /// Takes the hit base query and tacks on the subquery for where the top x of it is taken and also
        /// runs the temp columns select to give us the complete query
        /// </summary>
        /// <param name="baseHitsSql"></param>
        /// <param name="isTopActivity"></param>
        /// <param name="iTop"></param>
        /// <param name="dbman"></param>
        /// <returns></returns>
        private static string GetHitsSql(string baseHitsSql, bool isTopActivity,
                                    int iTop, WebDataManager dbman)
        {
            // An empty fragment yields an empty string, so callers can detect that nothing was
            // collected.
            if (string.IsNullOrEmpty(baseHitsSql))
            {
                return string.Empty;
            }

            const string SITEQTY = "@SITEQTY";

            string sql = null;
            StringBuilder sbTopSql = new StringBuilder("SELECT top " + SITEQTY + " baseDS.* from (");
            var parameters = new Dictionary<string, object>();
            // The tie-break column is picked from the text. Any fragment that contains WebGuid is
            // treated as a web report, and any other as a site collection report.
            string groupby = (baseHitsSql).Contains("WebGuid") ? "WebGuid" : "SiteGuid";
            string orderbyClause = null;

            if (isTopActivity)
            {
                orderbyClause = "order by Hits DESC, " + groupby + " ";
            }
            else
            {
                orderbyClause = "order by Hits ASC, " + groupby + " ";
            }

            //never use more than the user requested
            parameters.Add(SITEQTY, iTop);

            // The unioned fragments become derived table baseDS; with iTop 10 and isTopActivity,
            // the result is the ten highest-hit rows, with ties ordered by GUID.
            sbTopSql.Append(baseHitsSql);
            sbTopSql.Append(" ) baseDS ");

            sbTopSql.Append(orderbyClause);

            sql = sbTopSql.ToString();
            return dbman.getParamSQL(sql, parameters);
        }

        #endregion
        
        #region Processing listings

        /// <summary>
        /// Adds one site collection to the current batch if the user can access it and its root web
        /// passes the URL filter. When the batch is already at maxListCount, the batch is flushed
        /// as a partial SQL fragment and the new site starts the next batch. Nodes left in cols
        /// when the walk ends are not emitted here, so the caller must flush them.
        /// </summary>
        private static void ProcessSiteCollUsage(
                                    bool IsActivityMode,
                                    SPSite site, bool isTop,
                                    DateTime asOfDateStart, DateTime asOfDateEnd,
                                    int iTop, decimal threshold,
                                    string UrlFilter, string user,
                                    bool isAction, int maxListCount, HttpContext context,
                                    WebDataManager dbMan, string connName,
                                    ref bool first, ref List<PTTreeNode> cols,
                                    ref StringBuilder sb,
                                    bool loggingConnection,
                                    ref List<Guid> processedSiteCols,
                                    ref int numUnionClauses)
        {
            string data                         = string.Empty;
            string siteURL                      = "";
            PTTreeNode node                     = null;
            
            // isSiteCollectionAccessible also outputs the site URL used for the storage node; the
            // URL pattern is tested against the site's root web.
            if (Details1.isSiteCollectionAccessible(site, user, out siteURL, context, isAction, false)
                    && IsUrlPatternAcceptable(site.RootWeb, UrlFilter, null, null))
            {
                // A null URL from the access check is turned into an empty string before it is
                // stored on the storage node.
                if (siteURL == null)
                {
                    siteURL = string.Empty;
                }

                // Activity mode needs a full selection node carrying GUIDs for the hits SQL;
                // storage mode builds a plain node from the site id, URL and address.
                if (IsActivityMode)
                {
                    node = SelectionCommon.GetNodeFromObject("SITE", site.ID.ToString(), null, site);
                }
                else
                {
                    node = new PTTreeNode(1, site.ID, 
                                        "SITE", 
                                        siteURL, 
                                        site.Url,
                                        0);
                }

                // The site id is recorded even when it lands in a new batch, so the caller can see
                // which site collections were covered.
                processedSiteCols.Add(site.ID);

                //page boundary handled here
                if (cols.Count < maxListCount)
                {
                    // With maxListCount 3, sites A, B and C fill the batch. D then triggers SQL
                    // for A, B and C, and cols becomes just D.
                    cols.Add(node);
                }
                else
                {
                    if (IsActivityMode)
                    {
                        // The hits partial also creates that batch's temp tables through dbMan, so
                        // each flushed batch carries its own temp data.
                        data = GetSiteCollectionHitsSql_Partial(isTop,
                                    asOfDateStart, asOfDateEnd, 
                                    iTop, threshold, cols, dbMan, loggingConnection, user, null);                            
                    }
                    else
                    {
                        data = GetSiteCollectionStorageSql_Partial(isTop,
                                    iTop, threshold, cols, dbMan, user, connName);
                    }
                    
                    // numUnionClauses counts separators, not fragments, so after four flushed
                    // batches it is 3. The first flag keeps a UNION from preceding the first
                    // fragment.
                    if (!first)
                    {
                        sb.AppendLine(" UNION ");
                        numUnionClauses += 1;
                    }
                    else
                        first = false;

                    sb.AppendLine(data);

                    // The batch is cleared only after its SQL has been generated from it, because
                    // the partial methods read cols directly.
                    cols.Clear();
                    cols.Add(node);
                }
            }
        }
        
        private static void ProcessWebUsage(bool IsActivityMode,
                                    SPWeb web, bool isTop,
                                    DateTime StartDate,
                                    DateTime EndDate, int iTop,
                                    decimal threshold, string RequestedSiteDefinition,
                                    string UrlFilter, string user,
                                    bool isAction, int maxListCount, HttpContext context,
                                    WebDataManager dbman, string connName,
                                    ref bool first,
                                    ref List<PTTreeNode> webList,
                                    ref StringBuilder sb,
                                    bool loggingConnection,
                                    ref List<Guid> processedWebs,
                                    ref int numUnionClauses)
        {
            // Non-recursive form: it processes this web only, without walking subwebs.
            ProcessWebUsage(IsActivityMode, web, isTop, StartDate,
                                    EndDate, iTop, threshold, RequestedSiteDefinition,
                                    UrlFilter, user, isAction, maxListCount, context,
                                    dbman, connName, ref first, 
                                    ref webList, ref sb,
                                    loggingConnection, false, ref processedWebs, ref numUnionClauses);
        }
        
        /// <summary>
        /// Same batching as ProcessSiteCollUsage, applied to webs. It can also walk subwebs depth
        /// first, and it stops descending once the UNION count reaches MAX_SQL_UNION_NUM.
        /// </summary>
        private static void ProcessWebUsage(bool IsActivityMode,
                                    SPWeb web, bool isTop,
                                    DateTime StartDate,
                                    DateTime EndDate, int iTop,
                                    decimal threshold, string RequestedSiteDefinition,
                                    string UrlFilter, string user,
                                    bool isAction, int maxListCount, HttpContext context,
                                    WebDataManager dbman, string connName,
                                    ref bool first,
                                    ref List<PTTreeNode> webList,
                                    ref StringBuilder sb,
                                    bool loggingConnection,
                                    bool recursive,
                                    ref List<Guid> processedWebs,
                                    ref int numUnionClauses)
        {
            string data                     = string.Empty;
            PTTreeNode node                 = null;

            // Webs already in processedWebs are not added again. The subweb walk below still runs
            // for them, because it sits outside this check.
            if (processedWebs.Contains(web.ID) == false)
            {
                // A web must match the requested site definition, pass the URL filter and be
                // accessible to the user. A web that fails still has its subwebs visited when
                // recursive is true.
                if (IsWebTemplateCodeAcceptable(web, RequestedSiteDefinition)
                    && IsUrlPatternAcceptable(web, UrlFilter, null, null)
                    && Details1.isSiteAccessible(web, user, true, context, isAction))
                {
                    //add node
                    if (IsActivityMode)
                    {
                        node = SelectionCommon.GetNodeFromObject("WEB", 
                                                            web.ID.ToString(), 
                                                            web.Site.ID.ToString(), 
                                                            web);
                    }
                    else
                    {
                        node = new PTTreeNode(1, web.ID, 
                                            "WEB", 
                                            web.Title, 
                                            web.Url, 
                                            0);
                    }
                    // The farm id is set on the node in both modes.
                    node.FARMGUID = web.Site.WebApplication.Farm.Id;

                    // The id is recorded before batching, so a later visit to the same web, for
                    // example from an overlapping start point, skips it.
                    processedWebs.Add(web.ID);

                    // When the batch is full, it is emitted as one hits or storage fragment and
                    // restarted with this node, as in ProcessSiteCollUsage.
                    if (webList.Count < maxListCount)
                    {
                        webList.Add(node);
                    }
                    else
                    {

                        if (IsActivityMode)
                        {
                            data = GetSiteHitsSql_Partial(isTop,
                                        StartDate, EndDate,
                                        iTop, threshold, webList, dbman, loggingConnection, user, connName);
                        }
                        else
                        {
                            data = GetSiteStorageSql_Partial(
                                        isTop,
                                        iTop, threshold, webList, dbman, user, connName);
                        }

                        // The first flag and numUnionClauses are shared by ref across the whole
                        // walk, so fragments from all recursion levels form one UNION chain.
                        if (!first)
                        {
                            sb.AppendLine(" UNION ");
                            numUnionClauses += 1;
                        }
                        else
                            first = false;

                        sb.AppendLine(data);

                        // Clearing after generation matters, because the storage and hits partials
                        // read webList when they are called.
                        webList.Clear();
                        webList.Add(node);
                    }
                }
            }

            // The limit is checked before descending, so once enough fragments exist no further
            // subwebs are opened.
            if (numUnionClauses < MAX_SQL_UNION_NUM)
            {
                if (recursive)
                {
                    foreach (SPWeb subWeb in web.Webs)
                    {
                        // Each subweb from web.Webs is disposed by the using block once its own
                        // subtree has been processed.
                        using (SPWeb parsedWeb = subWeb)
                        {
                            ProcessWebUsage(IsActivityMode, parsedWeb, isTop,
                                                                    StartDate, EndDate,
                                                                    iTop, threshold, RequestedSiteDefinition,
                                                                    UrlFilter, user,
                                                                    isAction, maxListCount, context,
                                                                    dbman, connName,
                                                                    ref first,
                                                                    ref webList, ref sb,
                                                                    loggingConnection, true, ref processedWebs, ref numUnionClauses);
                        }
                        // Stops the sibling loop as soon as any child pushes the count to the
                        // limit, leaving the rest of the tree unvisited.
                        if (numUnionClauses >= MAX_SQL_UNION_NUM)
                        { break; }
                    }
                }
            }

        }
        
        /// <summary>
        /// Walks webs for the list and item reports with the same batching, deduplication and UNION
        /// limit as ProcessWebUsage. rptSelector decides which list SQL each full batch produces.
        /// The URL filter is applied in SQL through sWhere, not to the web itself.
        /// </summary>
        private static void ProcessWebForLists(SPWeb web,
                                    ListReportSelector rptSelector,
                                    Boolean isStorage,
                                    bool isTop, int iTop,
                                    decimal Threshold, string RequestedSiteDefinition,
                                    string RequestedListTemplate, string UrlFilter,
                                    string asOfDate, bool showHiddenLists, string user,
                                    bool isAction, int maxListCount, HttpContext context,
                                     WebDataManager dbMan, string connName,
                                     bool recursive, ref bool first,
                                    ref List<PTTreeNode> webList,
                                    ref StringBuilder sb, ref List<Guid> processedWebs,
                                    ref int numUnionClauses, string StartDate, string EndDate)
        {
            string sWhere = "";
            // The URL filter becomes a suffix match on LeafName with single quotes doubled. Filter
            // "a'b.docx" gives " and LeafName like '%a''b.docx' ".
            if (!string.IsNullOrEmpty(UrlFilter))
            {
                sWhere         = " and LeafName like '%" + UrlFilter.Replace("'", "''") + "' ";
            }
            string data      = string.Empty;

            // Already processed webs are skipped here, but their subwebs are still walked below.
            if (processedWebs.Contains(web.ID) == false)
            {
                // Only the site definition and access are checked for the web; the URL filter
                // reaches the item query through sWhere instead.
                if (IsWebTemplateCodeAcceptable(web, RequestedSiteDefinition)
                                    && Details1.isSiteAccessible(web, user, true, context, isAction))
                {
                    //add node
                    PTTreeNode node = new PTTreeNode(1, web.ID, 
                                                        "WEB", 
                                                        web.Title, 
                                                        web.Url, 0);
                    node.WEBGUID    = web.ID;
                    node.SITEGUID   = web.Site.ID;
                    node.WAPGUID    = web.Site.WebApplication.Id;
                    node.FARMGUID   = web.Site.WebApplication.Farm.Id;

                    // The node carries web, site, web application and farm GUIDs, which the list
                    // SQL builders read from webList.
                    processedWebs.Add(web.ID);

                    if (webList.Count < maxListCount)
                    {
                        webList.Add(node);
                    }
                    else
                    {

                        // SIZEXLISTSORTER builds list-level extremes. QTYXLISTSORTER,
                        // SIZEXITEMSORTER and SIZEXITEMVERSORTER build item-level extremes, and
                        // only the item path receives the dates, the LeafName filter and the user.
                        if (rptSelector == ListReportSelector.SIZEXLISTSORTER)
                        {
                            data = GetListExtremesSql_Partial(isStorage, isTop,
                                        iTop, Threshold, RequestedListTemplate, showHiddenLists, 
                                        webList, dbMan, connName);
                        }
                        else if (rptSelector == ListReportSelector.QTYXLISTSORTER ||
                                    rptSelector == ListReportSelector.SIZEXITEMSORTER || 
                                        rptSelector == ListReportSelector.SIZEXITEMVERSORTER)
                        {
                            data = GetListItemExtremesSql_Partial(rptSelector, isStorage, isTop,
                                        iTop, asOfDate, Threshold, webList, dbMan, connName,
                                        StartDate, EndDate, sWhere, user);
                        }

                        // The UNION chain is shared with the outer caller through first, sb and
                        // numUnionClauses, as in ProcessWebUsage.
                        if (!first)
                        {
                            sb.AppendLine(" UNION ");
                            numUnionClauses += 1;
                        }
                        else
                            first = false;

                        sb.AppendLine(data);

                        // The full batch is replaced by a new one containing only the current web,
                        // so no web is lost at the boundary.
                        webList.Clear();
                        webList.Add(node);
                    }
                }
            }

            // Recursion is attempted only while the UNION count is below MAX_SQL_UNION_NUM.
            if (numUnionClauses < MAX_SQL_UNION_NUM)
            {
                if (recursive)
                {
                    foreach (SPWeb subWeb in web.Webs)
                    {
                        // Each subweb is disposed after its subtree is processed, and the walk
                        // stops once the UNION limit is reached.
                        using (SPWeb parsedWeb = subWeb)
                        {
                            ProcessWebForLists(parsedWeb, rptSelector,
                                                    isStorage, isTop, iTop,
                                                    Threshold, RequestedSiteDefinition, 
                                                    RequestedListTemplate, UrlFilter,
                                                    asOfDate, showHiddenLists, user, 
                                                    isAction, maxListCount, context,
                                                     dbMan, connName, 
                                                     true, ref first,
                                                    ref webList, ref sb,
                                                    ref processedWebs, ref numUnionClauses,
                                                    StartDate, EndDate);
                        }
                        if (numUnionClauses >= MAX_SQL_UNION_NUM)
                        { break; }
                    }
                }
            }

        }

        private static void ProcessWebForLists(SPWeb web,
                                    ListReportSelector rptSelector,
                                    Boolean isStorage,
                                    bool isTop, int iTop,
                                    decimal Threshold, string RequestedSiteDefinition,
                                    string RequestedListTemplate, string UrlFilter,
                                    string asOfDate, bool showHiddenLists, string user,
                                    bool isAction, int maxListCount, HttpContext context,
                                     WebDataManager dbMan, string connName,
                                     ref bool first,
                                    ref List<PTTreeNode> webList,
                                    ref StringBuilder sb, ref List<Guid> processedWebs,
                                    ref int numUnionClauses, string StartDate, string EndDate)
        {
            // Non-recursive form: it processes this web alone by passing false for recursive.
            ProcessWebForLists(web, rptSelector,
                                    isStorage, isTop, iTop,
                                    Threshold, RequestedSiteDefinition,
                                    RequestedListTemplate, UrlFilter,
                                    asOfDate, showHiddenLists, user,
                                    isAction, maxListCount, context,
                                    dbMan, connName,
                                    false, ref first,
                                    ref webList, ref sb,
                                    ref processedWebs, ref numUnionClauses,
                                    StartDate, EndDate);
        }
#endregion
        #endregion

    }

}
