/*
 * Builds SQL text for top or bottom extreme reports over a SharePoint selection tree. The two
 * selection walkers expand farm, web-application, site-collection and web nodes into sites or
 * webs, pass each one to a per-object processor, and finish by appending one aggregate partial
 * query for the nodes those processors gathered. Every call in a walk shares the same ref state:
 * the `first` flag, the running UNION count and the list of GUIDs already processed. Expansion
 * stops once that count reaches MAX_SQL_UNION_NUM. The list and list-item builders load a
 * version-specific SQL template, fill its placeholders with filters, temp-table names and column
 * expressions, wrap it in a threshold filter and bind parameters through getParamSQL.
 * GetListExtremesSql then wraps such a result in an ordered TOP-N query.
 */
namespace Belvovan.Core.Logic.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using Belvovan.CPCommon;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.Lib;
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPAccessCore;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Administration.Claims;
    using galsaRio.Logic;
    using galsaRio.Reports;
    using xcStandardLib;

    public partial class ExtremeReportsOperation : OperationBase
    {
        #region Site

        /// <summary>
        /// Expands the selection into site collections and hands each unseen, connection-suitable
        /// one to ProcessSiteCollUsage, then returns the accumulated SQL text. processedSiteCols
        /// carries over between calls, so sites already in it are skipped. IsSelectionProcessed is
        /// set to true only when this pass added nothing to that list, for example when every
        /// selected site was handled before or none was suitable. Because expansion stops at
        /// MAX_SQL_UNION_NUM, one call may cover only part of the selection.
        /// </summary>
        private static string GetSiteCollectionSqlBySelection(
            bool IsActivityMode,
            bool isTop,
            DateTime asOfDateStart,
            DateTime asOfDateEnd,
            int iTop,
            decimal threshold,
            string UrlFilter,
            List<PTTreeNode> selection,
            HttpContext context,
            WebDataManager dbMan,
            string connName,
            int maxListCount,
            string currentRptUser,
            bool loggingConnection,
            ref List<Guid> processedSiteCols,
            ref bool IsSelectionProcessed)
        {
            // Site collection nodes gathered by ProcessSiteCollUsage; after the loop they feed a
            // single hits or storage partial query rather than one query per node.
            List<PTTreeNode> colList = new List<PTTreeNode>();
            StringBuilder sb = new StringBuilder();
            // True while no query part has been written to sb. It is passed by ref down every
            // processor so that a UNION separator is written only when an earlier part exists.
            bool first = true;
            // Both flags stay false in this method and are only forwarded to the processors.
            bool isAction = false;
            bool suppressListSpecificSecurity = false;
            // Number of UNION separators written during this call, including those added by
            // processors through the ref argument; it is compared with MAX_SQL_UNION_NUM after
            // each node.
            int numUnionClauses = 0;
            // Snapshot of the processed count, used after the loop to detect whether this pass
            // made any progress.
            int nPrevProcessed = processedSiteCols.Count;
            foreach (PTTreeNode item in selection)
            {
                if (item.type == "SITE")
                {
                    // A site already recorded, whether in this pass or in an earlier one, is not
                    // resolved or queried again.
                    if (!processedSiteCols.Contains(item.guid))
                    {
                        // Resolves the site collection by node type and GUID within the node's
                        // farm. The result can be null, and the checks below handle that.
                        var site = (SPSite)SPAccessC.getObjectByTypeGuid(
                                item.type, item.guid.ToString(),
                                "",
                                string.Empty,
                                string.Empty,
                                null,
                                false,
                                item.FARMGUID.ToString());
                        // The finally disposes the SPSite opened here even if ProcessSiteCollUsage
                        // throws.
                        try
                        {
                            // In activity mode the site must resolve to the same kind of usage
                            // connection, logging or not, as the one this query is built for.
                            // Storage mode accepts every site.
                            if (site != null && isConnectionSuitable(IsActivityMode, loggingConnection, site))
                            {
                                ProcessSiteCollUsage(
                                    IsActivityMode,
                                    site,
                                    isTop,
                                    asOfDateStart,
                                    asOfDateEnd,
                                    iTop,
                                    threshold,
                                    UrlFilter,
                                    currentRptUser,
                                    isAction,
                                    maxListCount,
                                    context,
                                    dbMan,
                                    connName,
                                    ref first,
                                    ref colList,
                                    ref sb,
                                    suppressListSpecificSecurity,
                                    ref processedSiteCols,
                                    ref numUnionClauses);
                            }
                        }
                        finally
                        {
                            if (site != null)
                            {
                                site.Dispose();
                            }
                        }
                    }

                    // The cap is checked after every SITE node, processed or not. Reaching it ends
                    // the whole selection loop, and later nodes are left untouched in this call.
                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
                else if (item.type == "WAP")
                {
                    // The resolved SPWebApplication is not disposed here; ProcessWapUsage opens
                    // and disposes its sites one at a time.
                    var wap = (SPWebApplication)SPAccessC.getObjectByTypeGuid(
                            item.type,
                            item.guid.ToString(),
                            "",
                            0,
                            null,
                            item.FARMGUID.ToString());
                    if (wap != null)
                    {
                        ProcessWapUsage(
                            IsActivityMode,
                            isTop,
                            asOfDateStart,
                            asOfDateEnd,
                            iTop,
                            threshold,
                            UrlFilter,
                            context,
                            dbMan,
                            connName,
                            maxListCount,
                            currentRptUser,
                            colList,
                            sb,
                            ref first,
                            isAction,
                            loggingConnection,
                            wap,
                            ref processedSiteCols,
                            ref numUnionClauses);
                    }

                    // ProcessWapUsage stops at the cap only within its own site loop, so this
                    // check also stops the selection loop.
                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
                else if (item.type == "FARM")
                {
                    // A FARM node expands to every web application of the local content service;
                    // item.FARMGUID is not consulted in this branch.
                    foreach (var wap in SPWebService.ContentService.WebApplications)
                    {
                        ProcessWapUsage(
                            IsActivityMode,
                            isTop,
                            asOfDateStart,
                            asOfDateEnd,
                            iTop,
                            threshold,
                            UrlFilter,
                            context,
                            dbMan,
                            connName,
                            maxListCount,
                            currentRptUser,
                            colList,
                            sb,
                            ref first,
                            isAction,
                            loggingConnection,
                            wap,
                            ref processedSiteCols,
                            ref numUnionClauses);

                        // Leaves only the web-application loop; the check after the loop then
                        // carries the stop out to the selection loop.
                        if (numUnionClauses >= MAX_SQL_UNION_NUM)
                        {
                            break;
                        }
                    }

                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
            }

            // The flag is only ever set to true here and never reset, so the caller's initial
            // value survives a pass that made progress. Example: 5 GUIDs before and 5 after sets
            // it to true; 5 before and 8 after leaves it unchanged.
            if (processedSiteCols.Count <= nPrevProcessed)
            {
                IsSelectionProcessed = true;
            }

            // With no gathered nodes, no aggregate part is added, and the result is whatever the
            // processors wrote, possibly an empty string.
            if (colList.Count > 0)
            {
                string SqlPartial = null;
                // Activity mode builds a hits query over the start and end dates; storage mode
                // builds a size query that takes no dates.
                if (IsActivityMode)
                {
                    SqlPartial = GetSiteCollectionHitsSql_Partial(
                        isTop,
                        asOfDateStart,
                        asOfDateEnd,
                        iTop,
                        threshold,
                        colList,
                        dbMan,
                        loggingConnection,
                        currentRptUser,
                        connName);
                }
                else
                {
                    SqlPartial = GetSiteCollectionStorageSql_Partial(
                        isTop,
                        iTop,
                        threshold,
                        colList,
                        dbMan,
                        currentRptUser,
                        connName);
                }

                // The aggregate part joins earlier parts with UNION and is counted like the
                // separators the processors write. It becomes the first part when nothing was
                // written before it.
                if (!first)
                {
                    sb.AppendLine(" UNION ");
                    numUnionClauses++;
                }
                else
                {
                    first = false;
                }

                sb.AppendLine(SqlPartial);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Visits every site collection of one web application, skips those already in
        /// processedSiteCols and passes the rest to ProcessSiteCollUsage. It shares the caller's
        /// output builder, node list, first flag and union count.
        /// </summary>
        private static void ProcessWapUsage(
           bool IsActivityMode,
           bool isTop,
           DateTime asOfDateStart,
           DateTime asOfDateEnd,
           int iTop,
           decimal threshold,
           string UrlFilter,
           HttpContext context,
           WebDataManager dbMan,
           string connName,
           int maxListCount,
           string currentRptUser,
           List<PTTreeNode> cols,
           StringBuilder sb,
           ref bool first,
           bool isAction,
           bool loggingConnection,
           SPWebApplication wap,
           ref List<Guid> processedSiteCols,
           ref int numUnionClauses)
        {
            // Marks that the one-time connection check has run for this web application. Only the
            // first unprocessed site is tested, and its result stands for the whole application.
            bool connectionChanged = false;
            // Each SPSite yielded by wap.Sites is disposed in the finally below, whether it was
            // processed, skipped as a duplicate, or an exception occurred.
            foreach (SPSite site in wap.Sites)
            {
                try
                {
                    if (!processedSiteCols.Contains(site.ID))
                    {
                        if (IsActivityMode && !connectionChanged)
                        {
                            connectionChanged = true;
                            // An unsuitable first site abandons every remaining site of this web
                            // application; the caller then continues with its next node.
                            if (!isConnectionSuitable(IsActivityMode, loggingConnection, site))
                            {
                                if (site != null)
                                {
                                    site.Dispose();
                                }

                                return;
                            }
                        }

                        ProcessSiteCollUsage(
                            IsActivityMode,
                            site,
                            isTop,
                            asOfDateStart,
                            asOfDateEnd,
                            iTop,
                            threshold,
                            UrlFilter,
                            currentRptUser,
                            isAction,
                            maxListCount,
                            context,
                            dbMan,
                            connName,
                            ref first,
                            ref cols,
                            ref sb,
                            loggingConnection,
                            ref processedSiteCols,
                            ref numUnionClauses);
                    }
                }
                finally
                {
                    if (site != null)
                    {
                        site.Dispose();
                    }
                }

                // The cap is checked after each site, so at most the current site's output is
                // added once the limit is reached.
                if (numUnionClauses >= MAX_SQL_UNION_NUM)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Web-level counterpart of the site collection walker. It expands WEB, SITE, WAP and FARM
        /// nodes into individual webs and tracks them in processedWebs. The same rules apply for
        /// progress, the union cap and the final hits or storage aggregate over webList.
        /// </summary>
        private static string GetSiteSqlBySelection(
           bool IsActivityMode,
           bool isTop,
           DateTime StartDate,
           DateTime EndDate,
           int iTop,
           decimal threshold,
           string RequestedSiteDefinition,
           string UrlFilter,
           List<PTTreeNode> selection,
           HttpContext context,
           WebDataManager dbman,
           int maxListCount,
           string currentRptUser,
           string connName,
           bool loggingConnection,
            ref List<Guid> processedWebs,
            ref bool IsSelectionProcessed)
        {
            StringBuilder sb = new StringBuilder();
            // Web nodes gathered by ProcessWebUsage for the single aggregate partial query built
            // after the loop.
            List<PTTreeNode> webList = new List<PTTreeNode>();
            bool first = true;
            bool suppressListSpecificSecurity = false;

            int numUnionClauses = 0;
            int nPrevProcessed = processedWebs.Count;
            foreach (PTTreeNode item in selection)
            {
                if (item.type == "WEB")
                {
                    // For a WEB node, the parent site collection is opened from item.SITEGUID in
                    // the working zone. The connection check runs on that site, and the web is
                    // then resolved inside it; the using block disposes the site after the web.
                    using (var site = new SPSite(item.SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        if (isConnectionSuitable(IsActivityMode, loggingConnection, site))
                        {
                            // Resolved with the opened site as context; a null result is skipped,
                            // and the finally disposes a web that was found.
                            SPWeb web = (SPWeb)SPAccessC.getObjectByTypeGuid(item.type, item.guid.ToString(), "", string.Empty, string.Empty, site, false, item.FARMGUID.ToString());
                            try
                            {
                                if (web != null)
                                {
                                    // This is the only call that passes item.AllChildren; the
                                    // SITE, WAP and FARM paths reach ProcessWebUsage through
                                    // ProcessSCWebUsage without it.
                                    ProcessWebUsage(
                                            IsActivityMode,
                                            web,
                                            isTop,
                                            StartDate,
                                            EndDate,
                                            iTop,
                                            threshold,
                                            RequestedSiteDefinition,
                                            UrlFilter,
                                            currentRptUser,
                                            suppressListSpecificSecurity,
                                            maxListCount,
                                            context,
                                            dbman,
                                            connName,
                                            ref first,
                                            ref webList,
                                            ref sb,
                                            loggingConnection,
                                            item.AllChildren,
                                            ref processedWebs,
                                            ref numUnionClauses);
                                }
                            }
                            finally
                            {
                                if (web != null)
                                {
                                    web.Dispose();
                                }
                            }
                        }
                    }

                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
                else if (item.type == "SITE")
                {
                    // A SITE node is resolved and disposed by the using block. ProcessSCWebUsage
                    // then walks all of its webs when the connection is suitable.
                    using (SPSite site = (SPSite)SPAccessC.getObjectByTypeGuid(item.type, item.guid.ToString(), "", string.Empty, string.Empty, null, false, item.FARMGUID.ToString()))
                    {
                        if (site != null && isConnectionSuitable(IsActivityMode, loggingConnection, site))
                        {
                            ProcessSCWebUsage(
                                IsActivityMode,
                                isTop,
                                StartDate,
                                EndDate,
                                iTop,
                                threshold,
                                RequestedSiteDefinition,
                                UrlFilter,
                                context,
                                dbman,
                                maxListCount,
                                currentRptUser,
                                connName,
                                loggingConnection,
                                sb,
                                webList,
                                ref first,
                                suppressListSpecificSecurity,
                                site,
                                ref processedWebs,
                                ref numUnionClauses);
                        }
                    }

                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
                else if (item.type == "WAP")
                {
                    // A WAP node is handed to ProcessWAPWebUsage, which applies the connection
                    // check once per web application instead of here.
                    var wap = (SPWebApplication)SPAccessC.getObjectByTypeGuid(item.type, item.guid.ToString(), "", 0, null, item.FARMGUID.ToString());
                    if (wap != null)
                    {
                        ProcessWAPWebUsage(
                                    IsActivityMode,
                                    isTop,
                                    StartDate,
                                    EndDate,
                                    iTop,
                                    threshold,
                                    RequestedSiteDefinition,
                                    UrlFilter,
                                    context,
                                    dbman,
                                    connName,
                                    maxListCount,
                                    currentRptUser,
                                    loggingConnection,
                                    sb,
                                    webList,
                                    ref first,
                                    suppressListSpecificSecurity,
                                    wap,
                                    ref processedWebs,
                                    ref numUnionClauses);
                    }

                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
                else if (item.type == "FARM")
                {
                    // A FARM node covers every web application of the local content service, each
                    // walked like a WAP node.
                    foreach (var wap in SPWebService.ContentService.WebApplications)
                    {
                        ProcessWAPWebUsage(
                                IsActivityMode,
                                isTop,
                                StartDate,
                                EndDate,
                                iTop,
                                threshold,
                                RequestedSiteDefinition,
                                UrlFilter,
                                context,
                                dbman,
                                connName,
                                maxListCount,
                                currentRptUser,
                                loggingConnection,
                                sb,
                                webList,
                                ref first,
                                suppressListSpecificSecurity,
                                wap,
                                ref processedWebs,
                                ref numUnionClauses);

                        if (numUnionClauses >= MAX_SQL_UNION_NUM)
                        {
                            break;
                        }
                    }

                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
            }

            // The progress rule is the same as in the site collection walker: no new web GUIDs in
            // this pass sets the flag to true.
            if (processedWebs.Count <= nPrevProcessed)
            {
                IsSelectionProcessed = true;
            }

            string SqlPartial = null;
            if (webList.Count > 0)
            {
                if (IsActivityMode)
                {
                    SqlPartial = GetSiteHitsSql_Partial(
                        isTop,
                        StartDate,
                        EndDate,
                        iTop,
                        threshold,
                        webList,
                        dbman,
                        loggingConnection,
                        currentRptUser,
                        connName);
                }
                else
                {
                    SqlPartial = GetSiteStorageSql_Partial(
                        isTop,
                        iTop,
                        threshold,
                        webList,
                        dbman,
                        currentRptUser,
                        connName);
                }

                // Appends the aggregate after any parts written by the processors, with a counted
                // UNION separator when something came before it.
                if (!first)
                {
                    sb.AppendLine(" UNION ");
                    numUnionClauses++;
                }
                else
                {
                    first = false;
                }

                sb.AppendLine(SqlPartial);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks every site collection of one web application through ProcessSCWebUsage. There is
        /// no processed-site filter at this level; processedWebs is only forwarded.
        /// </summary>
        private static void ProcessWAPWebUsage(
            bool IsActivityMode,
            bool isTop,
            DateTime StartDate,
            DateTime EndDate,
            int iTop,
            decimal threshold,
            string RequestedSiteDefinition,
            string UrlFilter,
            HttpContext context,
            WebDataManager dbman,
            string connName,
            int maxListCount,
            string currentRptUser,
            bool loggingConnection,
            StringBuilder sb,
            List<PTTreeNode> webList,
            ref bool first,
            bool isAction,
            SPWebApplication wap,
            ref List<Guid> processedWebs,
            ref int numUnionClauses)
        {
            bool connectionChanged = false;

            foreach (SPSite site in wap.Sites)
            {
                try
                {
                    // The one-time check applies to the first site enumerated. If that site is
                    // unsuitable, the method returns and none of the application's sites are
                    // processed.
                    if (IsActivityMode && !connectionChanged)
                    {
                        connectionChanged = true;
                        if (!isConnectionSuitable(IsActivityMode, loggingConnection, site))
                        {
                            if (site != null)
                            {
                                site.Dispose();
                            }

                            return;
                        }
                    }

                    // isAction here receives the suppressListSpecificSecurity value from
                    // GetSiteSqlBySelection, and ProcessSCWebUsage forwards it to ProcessWebUsage.
                    ProcessSCWebUsage(
                        IsActivityMode,
                        isTop,
                        StartDate,
                        EndDate,
                        iTop,
                        threshold,
                        RequestedSiteDefinition,
                        UrlFilter,
                        context,
                        dbman,
                        maxListCount,
                        currentRptUser,
                        connName,
                        loggingConnection,
                        sb,
                        webList,
                        ref first,
                        isAction,
                        site,
                        ref processedWebs,
                        ref numUnionClauses);
                }
                finally
                {
                    if (site != null)
                    {
                        site.Dispose();
                    }
                }

                // The cap is checked after each site collection, so a large application can end
                // the walk partway through.
                if (numUnionClauses >= MAX_SQL_UNION_NUM)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Processes every web of one site collection. Nothing happens when the site is null or
        /// isSCUsageProcessable rejects it.
        /// </summary>
        private static void ProcessSCWebUsage(
            bool IsActivityMode,
            bool isTop,
            DateTime StartDate,
            DateTime EndDate,
            int iTop,
            decimal threshold,
            string RequestedSiteDefinition,
            string UrlFilter,
            HttpContext context,
            WebDataManager dbman,
            int maxListCount,
            string currentRptUser,
            string connName,
            bool loggingConnection,
            StringBuilder sb,
            List<PTTreeNode> webList,
            ref bool first,
            bool isAction,
            SPSite site,
            ref List<Guid> processedWebs,
            ref int numUnionClauses)
        {
            if (site != null && isSCUsageProcessable(site))
            {
                // Loop through all the webs.
                foreach (SPWeb web in site.AllWebs)
                {
                    // AllWebs yields a new SPWeb on each iteration; the finally disposes it
                    // whether it was processed, skipped or caused an exception.
                    try
                    {
                        // Webs flagged by IsBadSite are skipped, but they are still disposed and
                        // still followed by the cap check.
                        if (!galsaRio.Logic.SPAccess.IsBadSite(web))
                        {
                            ProcessWebUsage(
                                IsActivityMode,
                                web,
                                isTop,
                                StartDate,
                                EndDate,
                                iTop,
                                threshold,
                                RequestedSiteDefinition,
                                UrlFilter,
                                currentRptUser,
                                isAction,
                                maxListCount,
                                context,
                                dbman,
                                connName,
                                ref first,
                                ref webList,
                                ref sb,
                                loggingConnection,
                                ref processedWebs,
                                ref numUnionClauses);
                        }
                    }
                    finally
                    {
                        if (web != null)
                        {
                            web.Dispose();
                        }
                    }

                    // Reaching the cap stops the web loop. The calling walkers see the same count
                    // and stop as well.
                    if (numUnionClauses >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a site may contribute to the current query. Storage mode accepts every
        /// site. Activity mode accepts a site only when its resolved usage connection matches the
        /// requested kind, logging or not.
        /// </summary>
        private static bool isConnectionSuitable(bool IsActivityMode, bool loggingConnection, SPSite site)
        {
            if (!IsActivityMode)
            {
                return true;
            }

            bool usesLogConnection;
            // The logging connection is requested from GetSSPConnectionString only on versions
            // above SPV14. On SPV14 and older, the lookup asks for the ordinary connection even
            // when loggingConnection is true.
            bool IsLogConnection = VersionCompatible.VersionNumber > SPVersion.SPV14 && loggingConnection;
            galsaRio.Logic.SPAccess.GetSSPConnectionString(site, IsLogConnection, out usesLogConnection);
            // The comparison is made against loggingConnection, not against the requested value.
            // Example: on a version above SPV14 with loggingConnection true, a site whose lookup
            // reports a logging connection passes, and one reporting the ordinary connection is
            // skipped. On older versions with loggingConnection true, only a site whose lookup
            // still reports a logging connection passes.
            return usesLogConnection == loggingConnection;
        }
        #endregion
        /// <summary>
        /// Builds the parameter-bound partial query for list extremes, ranked by TotalSize in
        /// storage mode or by tp_ItemCount otherwise. It loads the GET_LIST_EXTREMES_PARTIAL
        /// template, points it at the #webGuids temp table, applies the pre-SPV15 list filters, and
        /// wraps it in an optional threshold condition.
        /// </summary>
        private static string GetListExtremesSql_Partial(
            bool isStorage,
            bool isTop,
            int iTop,
            decimal Threshold,
            string RequestedListTemplate,
            bool showHiddenLists,
            List<PTTreeNode> webList,
            WebDataManager dbMan,
            string connName)
        {
            string sqlJoinFilteredTables = null;
            string sqlCondWhere = null;

            string SQL_GET_EXTREMES = "GET_LIST_EXTREMES_PARTIAL";
            // The template text is chosen by database version from the SQL_Reports set.
            string retVal = dbMan.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", false), SQL_GET_EXTREMES); // By Db Version.
            // A negative Threshold disables every threshold condition and parameter below. Zero
            // still counts, so a top storage report with threshold 0 gets TotalSize >= 0.
            bool isMinThreshold = (Threshold.CompareTo(decimal.Zero) >= 0);
            string listFilter = null;
            // The selection web list goes to AddWebGuidsForLists with the Docs alias and the
            // #webGuids temp table name. The template refers to that table through @tempTableName,
            // which is replaced next.
            var filterBuilder = new StringBuilder("@SELECTION");
            var guidTableName = "#webGuids";
            AddWebGuidsForLists(filterBuilder, string.Empty, string.Empty, webList, "Docs", false, false, dbMan, connName, guidTableName);
            retVal = retVal.Replace("@tempTableName", guidTableName);
            // Before SPV15 the template has selection, list-template and hidden-list placeholders.
            // The selection placeholders are emptied because the web filter reaches the query
            // through the temp table instead.
            if (VersionCompatible.VersionNumber < SPVersion.SPV15)
            {
                retVal = retVal.Replace("@SELECTION_DOCS", "");
                retVal = retVal.Replace("@SELECTION_LISTS", "");
                string sqlListTemplateCond = GetListTemplateCond(RequestedListTemplate);
                retVal = retVal.Replace("@LISTTEMPLATE_COND", sqlListTemplateCond);
                // From SPV15 on, listFilter stays null, so this wrapper adds no hidden-list
                // condition for those versions.
                if (showHiddenLists)
                {
                    listFilter = " (1 = 1) ";
                }
                else
                {
                    listFilter = " (ds.tp_Flags & 256 = 0) "; // hide hidden lists
                }
            }            
            // Top reports keep rows at or above the threshold and bottom reports keep rows at or
            // below it. Storage compares TotalSize and item reports compare tp_ItemCount.
            if (isStorage)
            {
                if (isTop)
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.TotalSize >= @THRESHOLD) ";
                    }
                }
                else
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.TotalSize <= @THRESHOLD) ";
                    }
                }
            }
            else
            {
                if (isTop)
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.tp_ItemCount >= @THRESHOLD) ";
                    }
                }
                else
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.tp_ItemCount <= @THRESHOLD) ";
                    }
                }
            }

            // The template becomes the derived table ds, so the filters apply to its computed
            // columns. Example with both filters: select ds.* from ( ... ) ds where (ds.tp_Flags &
            // 256 = 0) and (ds.TotalSize >= @THRESHOLD).
            sqlJoinFilteredTables = "select ds.* from ( " + retVal + " ) ds ";
            if (!string.IsNullOrEmpty(listFilter))
            {
                sqlJoinFilteredTables = sqlJoinFilteredTables +" where "+listFilter;
            }
            // The threshold condition is joined with "and" when the hidden-list filter already
            // opened the where clause, and opens it with "where" otherwise.
            if (isMinThreshold)
            {
                if (!string.IsNullOrEmpty(listFilter))
                {
                    sqlJoinFilteredTables += " and ";
                }
                else
                {
                    sqlJoinFilteredTables +=" where ";
                }

                { sqlJoinFilteredTables += sqlCondWhere; }
            }

            Dictionary<string, object> paramList = new Dictionary<string, object>();

            if (isMinThreshold)
            {
                if (isStorage)
                {
                    // Storage thresholds are scaled by 1024 to match TotalSize; for example, 500
                    // is bound as 512000. Item-count thresholds are bound unchanged.
                    paramList.Add("@THRESHOLD", Threshold * 1024);
                }
                else
                {
                    paramList.Add("@THRESHOLD", Threshold);
                }
            }

            // getParamSQL binds the collected parameters into the returned text, which contains
            // only @THRESHOLD when a threshold is active.
            return dbMan.getParamSQL(sqlJoinFilteredTables, paramList);
        }

        /// <summary>
        /// Builds the parameter-bound partial query for list-item extremes: item storage by size,
        /// or page and visitor activity by hits. It picks one of three templates, fills temp
        /// tables, URL and site filters and per-report column expressions, then adds threshold,
        /// date and farm parameters. Which placeholders are filled depends on storage mode, SP2007
        /// mode and the WA template choice.
        /// </summary>
        private static string GetListItemExtremesSql_Partial(
            ListReportSelector rptSelector,
            bool isStorage,
            bool isTop,
            int iTop,
            string asOfDate,
            decimal Threshold,
            List<PTTreeNode> webList,
            WebDataManager dbMan,
            string connName,
            string StartDate,
            string EndDate,
            string fileType,
            string rptUser)
        {
            string sqlJoinFilteredTables = null;
            string sqlCondWhere = null;

            // SPV12 mode switches the activity columns and filters to the ANL tables instead of
            // RequestUsage.
            bool isSP2007Mode = VersionCompatible.VersionNumber == SPVersion.SPV12;
            bool isMinThreshold = (Threshold.CompareTo(decimal.Zero) >= 0);
            // Both strings are parsed in every mode, so an unparsable StartDate or EndDate throws
            // even for storage reports.
            DateTime asOfDateStart = DateTime.Parse(StartDate);
            DateTime asOfDateEnd = DateTime.Parse(EndDate);

            // For SP2007 activity reports, a non-empty asOfDate overrides the parsed range through
            // ParseInputDates.
            if ((!isStorage) && (!string.IsNullOrEmpty(asOfDate)) && isSP2007Mode)
            {
                ReportsCommon.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);
            }
            // Only MostVisitsToPages activity reports outside SP2007 mode use the WA template, and
            // a SPVersion.Version of SPV15 turns it off again.
            bool isWA = (!isStorage) && (!isSP2007Mode) && rptSelector == ListReportSelector.MostVisitsToPages;

            if (SPVersion.Version == SPVersion.SPV15)
            {
                isWA = false;
            }

            // Example: an activity MostVisitsToPages report on a version other than SPV12 or SPV15
            // loads GET_LIST_ITEM_ACTIVITY_EXTREMES_PARTIAL_WA. Any storage report loads the
            // storage template. Other activity reports load the plain activity template.
            string ITEM_EXTREMES_FILE_NAME = isStorage
                                                 ? "GET_LIST_ITEM_STORAGE_EXTREMES_PARTIAL"
                                                 : isWA
                                                       ? "GET_LIST_ITEM_ACTIVITY_EXTREMES_PARTIAL_WA"
                                                       : "GET_LIST_ITEM_ACTIVITY_EXTREMES_PARTIAL";
            // The second argument is !isStorage, so activity and storage reports can read from
            // different versioned SQL files.
            string retVal = dbMan.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", !isStorage), ITEM_EXTREMES_FILE_NAME); // By Db Version.
            List<PTTreeNode> siteColList = null; 
            Dictionary<string, object> paramsList = new Dictionary<string, object>();
            // Site nodes derived from the web list. They feed the site temp table, the server URL
            // filter and the @SELECTION_SITES condition.
            siteColList = GetSiteListByWebList(webList);
            string guidTableName = "#webGuids";
            string siteTemptable = "#siteGuids";
            // Table alias handed to AddWebGuidsForLists in the activity path: Webs for storage,
            // ANLResource in SP2007 mode, RequestUsage otherwise.
            var selectionFileName = isStorage
                                        ? "Webs"
                                        : isSP2007Mode
                                              ? "ANLResource"
                                              : "RequestUsage";

            // Plain activity template: it needs both temp tables, the web and server URL filters,
            // and the date parameters added further down.
            if (!isWA && !isStorage)
            {
                AddWebGuidsForLists(new StringBuilder("@SELECTION"), string.Empty, string.Empty, webList, selectionFileName, false, false, dbMan, connName, guidTableName);
                GetSiteGuidsAndTempTable(siteColList, rptUser, dbMan, connName, siteTemptable);


                retVal = retVal.Replace("@siteTempTable", siteTemptable);
                retVal = retVal.Replace("@webTempTable", guidTableName);
                // @SELECTION_WEBS is replaced before the bare @SELECTION, and the bare placeholder is
                // matched only where no further name characters follow, so longer placeholders such
                // as @SELECTION_SITES stay whole for later replacement.
                retVal = retVal.Replace("@SELECTION_WEBS", "");
                retVal = Regex.Replace(retVal, "@SELECTION(?!\\w)", "");

                // The web filter is an OR of LIKE predicates on rebuilt paths. The server filter
                // is a comma list of quoted alternate URLs. Either can be an empty string when no
                // URL resolves.
                string urlFilter = GetUrlWebsFilter(webList);
                string serverUrlFilter = GetUrlSitesFilter(siteColList);

                retVal = retVal.Replace("@WEBURL_FILTER", urlFilter);
                retVal = retVal.Replace("@SERVERURL_FILTER", serverUrlFilter);
            }
            else if (!isStorage)
            {
                string waTempTable = "#tempWAGuids";
                // WA template: AddSQLHitParameters receives paramsList, the date range and the web
                // list, and its result fills #tempWAGuids through CreateTempGuidTable. The date
                // parameters below are not added on this path.
                CreateTempGuidTable(Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(paramsList, asOfDateStart, asOfDateEnd, webList), dbMan, connName, waTempTable);
                retVal = retVal.Replace("@tempWAGuids", waTempTable);               
            }

            if (isStorage)
            {
                // @FILETYPE is replaced with the fileType text as converted by xc2string.
                retVal = retVal.Replace("@FILETYPE", CoreCommon.xc2string(fileType));
                // The longer @SELECTION_ placeholders are cleared before the bare @SELECTION
                // replacement, so that replacement cannot cut only their prefix and leave a stray
                // suffix.
                retVal = retVal.Replace("@SELECTION_DOCVERSIONS", "");
                retVal = retVal.Replace("@SELECTION_DOCS", "");
                retVal = retVal.Replace("@SELECTION_WEBS", "");
                var builder = new StringBuilder("@SELECTION");              
                var aliasTableName = "Webs";
                AddWebGuidsForLists(builder, string.Empty, string.Empty, webList, aliasTableName, false, false, dbMan, connName, guidTableName);
                GetSiteGuidsAndTempTable(siteColList, rptUser, dbMan, connName, siteTemptable);


                retVal = retVal.Replace("@siteTempTable", siteTemptable);
                retVal = retVal.Replace("@webTempTable", guidTableName);
                // A plain replacement that removes every remaining bare @SELECTION left in the
                // storage template.
                retVal = retVal.Replace("@SELECTION", "");

                if (isTop)
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.TotalSize >= @THRESHOLD) ";
                    }
                }
                else
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.TotalSize <= @THRESHOLD) ";
                    }
                }
            }
            else
            {
                // The WA template takes none of the column, page, site or grouping placeholders,
                // so this whole block applies only to the plain activity template.
                if (!isWA)
                {
                    switch (rptSelector)
                    {
                        case ListReportSelector.MostVisitsToPages:
                            retVal = retVal.Replace("@FULLURL_Def", isSP2007Mode ? "ANLResource.FULLURL" : "(ServerUrl + (CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE  WHEN webUrl <> '' and WebUrl not like '/%'  THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath)");
                            retVal = retVal.Replace("@DocName_Def", isSP2007Mode ? "ANlresource.DocName" : "DocumentPath");
                            // In SP2007 mode, visits are counted as user-name rows, which needs
                            // the anluser join substituted just below.
                            retVal = retVal.Replace("@HITS_Def", isSP2007Mode ? "Count(AnlUser.UserName)" : "COUNT(RequestCount)");
                            retVal = retVal.Replace("@UserName_Def", "''");
                            if (isSP2007Mode)
                            {
                                retVal = retVal.Replace("@ANLUSER", "inner join anluser WITH (NOLOCK) on anluser.userid=anlhit.userid");
                            }

                            break;
                        case ListReportSelector.MostVisitedPages:
                            retVal = retVal.Replace("@FULLURL_Def", isSP2007Mode ? "ANLResource.FULLURL" :"(ServerUrl + (CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE  WHEN webUrl <> '' and WebUrl not like '/%'  THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath)");                            
                            retVal = retVal.Replace("@DocName_Def", isSP2007Mode ? "ANlresource.DocName" : "DocumentPath");
                            // Page views count ANLHit rows and need no user join, so @ANLUSER is
                            // emptied for this report in SP2007 mode.
                            retVal = retVal.Replace("@HITS_Def", isSP2007Mode ? "COUNT(ANLHit.Id)" : "COUNT(RequestCount)");
                            retVal = retVal.Replace("@UserName_Def", "''");
                            if (isSP2007Mode)
                            {
                                retVal = retVal.Replace("@ANLUSER", string.Empty);
                            }
                            break;
                        case ListReportSelector.MostFrequentVisitors:
                            // This report groups by user, so the URL and document columns are
                            // wrapped in MAX to stay valid under that grouping, giving one
                            // representative page per visitor.
                            retVal = retVal.Replace("@FULLURL_Def", isSP2007Mode ? "ANLResource.FULLURL" : "MAX((ServerUrl + (CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE  WHEN webUrl <> '' and WebUrl not like '/%'  THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath))");
                            retVal = retVal.Replace("@DocName_Def", isSP2007Mode ? "MAX(ANlresource.DocName)" : "MAX(DocumentPath)");
                            retVal = retVal.Replace("@HITS_Def", isSP2007Mode ? "Count(ANLResource.DocName)" : "COUNT(RequestCount)");
                            retVal = retVal.Replace("@UserName_Def", isSP2007Mode ? "AnlUser.UserName" : "UserLogin");
                            if (isSP2007Mode)
                            {
                                retVal = retVal.Replace("@ANLUSER", "inner join anluser WITH (NOLOCK) on anluser.userid=anlhit.userid");
                            }

                            break;
                        // AllItems fills no column placeholders on this path.
                        case ListReportSelector.AllItems:
                            break;
                    }

                    // Only MostVisitedPages is limited to .aspx pages; every other report gets an
                    // empty @PAGE_COND.
                    if (rptSelector == ListReportSelector.MostVisitedPages )
                    {
                        retVal = retVal.Replace("@PAGE_COND", isSP2007Mode ? " AND (ANLResource.FullUrl LIKE '%.aspx') " : " AND (DocumentPath  LIKE '%.aspx')");
                    }
                    else
                    {
                        retVal = retVal.Replace("@PAGE_COND", string.Empty);
                    }


                    string selList = null;
                    var tempBuilder = new StringBuilder("@SELECTION");
                    selectionFileName = isSP2007Mode ? "ANLResource" : "RequestUsage";
                    // AddSelectionWhere builds the site selection condition from siteColList
                    // against the chosen table alias. Outside SP2007 mode, the SITEGUID column
                    // name is rewritten to SiteId before the condition replaces @SELECTION_SITES.
                    Traverse.AddSelectionWhere(tempBuilder, string.Empty, string.Empty, siteColList, selectionFileName);
                    selList = tempBuilder.ToString();
                    if (!isSP2007Mode)
                    {
                        selList = selList.Replace("SITEGUID", "SiteId");
                    }

                    retVal = retVal.Replace("@SELECTION_SITES", selList);

                    switch (rptSelector)
                    {
                        case ListReportSelector.AllItems: break;

                        case ListReportSelector.MostVisitsToPages:
                        case ListReportSelector.MostVisitedPages:
                            // In SP2007 mode the GROUP BY is appended to the end of the template
                            // text instead of filling a placeholder, so that template must end
                            // where a GROUP BY can follow. Otherwise @GROUP_BY takes the same URL
                            // expression that @FULLURL_Def uses unaggregated.
                            if (isSP2007Mode)
                            {
                                retVal = retVal + " GROUP BY ANlResource.FULLURL, ANlresource.DocName ";
                            }
                            else
                            {
                                retVal = retVal.Replace("@GROUP_BY", "GROUP BY ServerUrl+(CASE WHEN SiteUrl='/' THEN '' ELSE SiteUrl END)+(CASE  WHEN webUrl <> '' and WebUrl not like '/%'  THEN '/' + WebUrl ELSE WebUrl END)+DocumentPath, DocumentPath");
                            }

                            break;
                        case ListReportSelector.MostFrequentVisitors:
                            if (isSP2007Mode)
                            {
                                retVal = retVal +
                                         " GROUP BY AnlUser.Username,AnlUser.userid ";
                            }
                            else
                            {
                                retVal = retVal.Replace("@GROUP_BY", "GROUP BY UserLogin");
                            }

                            break;
                    }
                }
                // The farm id is bound for non-SP2007 activity queries built from the plain
                // template.
                if (!isSP2007Mode && !isWA)
                {
                    paramsList.Add("@FARMGUID", SPAccessC.GetFarmId());
                }

                // Activity thresholds compare the computed Hits column and are not scaled, unlike
                // storage sizes.
                if (isTop)
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.Hits >= @THRESHOLD) ";
                    }
                }
                else
                {
                    if (isMinThreshold)
                    {
                        sqlCondWhere = " (ds.Hits <= @THRESHOLD) ";
                    }
                }
            }

            // Wraps the template as the derived table ds. Unlike the list builder, this wrapper
            // adds no list filter, so the where clause appears only when a threshold is active.
            sqlJoinFilteredTables = "select ds.* from ( " + retVal + " ) ds ";
            if (isMinThreshold)
            {
                sqlJoinFilteredTables = sqlJoinFilteredTables +" where " + sqlCondWhere;
            }

            // Dates are bound only for the plain activity template. Both ends are adjusted by
            // GetAdjustedStartDate and GetAdjustedEndDate before xcDate2String formats them.
            if (!isStorage && !isWA)
            {
                paramsList.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(ReportsCommon.GetAdjustedStartDate(asOfDateStart)));
                paramsList.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(ReportsCommon.GetAdjustedEndDate(asOfDateEnd)));
            }

            if (isMinThreshold)
            {
                if (isStorage)
                {
                    // Storage thresholds are scaled by 1024 to match TotalSize; for example, 2 is
                    // bound as 2048.
                    paramsList.Add("@THRESHOLD", Threshold * 1024);
                }
                else
                {
                    paramsList.Add("@THRESHOLD", Threshold);
                }
            }

            return dbMan.getParamSQL(sqlJoinFilteredTables, paramsList);
        }

        private static string GetCommaSeparatedAAM(SPWebApplication wap)
        {
            string commaSeparatedAAM = string.Empty;
            foreach (SPAlternateUrl alternateUrl in wap.AlternateUrls)
            {
                // The trailing slash is trimmed and single quotes are doubled so each URL can sit
                // inside a quoted SQL literal.
                string serverUrl = alternateUrl.Uri.AbsoluteUri.TrimEnd('/').Replace("'", "''");
                commaSeparatedAAM = commaSeparatedAAM + "'" + serverUrl + "',";
            }

            // Removes the comma left after the last quoted URL.
            if (commaSeparatedAAM.EndsWith(","))
            {
                commaSeparatedAAM = commaSeparatedAAM.TrimEnd(',');
            }

            return commaSeparatedAAM;
        }

        private static string GetUrlSitesFilter(List<PTTreeNode> siteList)
        {
            List<string> sitesUrl = new List<string>();
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (PTTreeNode site in siteList)
                {
                    try
                    {
                        // Each site is opened from its SITEGUID in the working zone and disposed
                        // after its web application's URLs are read.
                        using (SPSite elevatedSite = new SPSite(site.SITEGUID, SPAccessC.GetWorkingZone(false)))
                        {
                            // Before SPV14 the string is empty and nothing is added, so the whole
                            // result is an empty string.
                            string sitecolList = (VersionCompatible.VersionNumber >= SPVersion.SPV14) ? GetCommaSeparatedAAM(elevatedSite.WebApplication) : string.Empty;

                            // Sites in the same web application produce identical strings, so each
                            // web application contributes only once. Example: three sites in two
                            // applications give two entries.
                            if (!string.IsNullOrEmpty(sitecolList) && !sitesUrl.Contains(sitecolList))
                            {
                                sitesUrl.Add(sitecolList);
                            }
                        }
                    }
                    catch (Exception ex) 
                    {
                        // A site that cannot be opened is logged and skipped, and the remaining
                        // sites are still processed.
                        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error trying to get the wap url from SiteUrl :  {0}. ErrorMessage : {1} ",site.url,ex.Message), Traverse.TraverseTimingSwitch);
                    }
                }
            });

            // Joining the per-application lists with commas yields one flat list of quoted URLs.
            return string.Join(",", sitesUrl.ToArray<string>());
        }

        /// <summary>
        /// Turns each web node's URL into a LIKE predicate on the rebuilt request path and joins
        /// the predicates with OR. An empty web list, or one in which no URL parses, gives an empty
        /// string.
        /// </summary>
        private static string GetUrlWebsFilter(List<PTTreeNode> webList)
        {
            // The expression rebuilds the site-relative path: a SiteUrl of '/' contributes
            // nothing, and a non-empty WebUrl without a leading slash gets one. Example: SiteUrl
            // '/sites/hr' and WebUrl 'team' give '/sites/hr/team' followed by DocumentPath.
            const string UrlFilter = "LOWER((CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE  WHEN webUrl <> '' and WebUrl not like '/%'  THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath) like '@WEBSITE_URL%'";
            List<string> webUrlFilters = new List<string>();
            foreach (PTTreeNode web in webList)
            {
                try
                {
                    Uri uri = new Uri(web.url);
                    webUrlFilters.Add(UrlFilter.Replace("@WEBSITE_URL", uri.AbsolutePath.Replace("'", "''")));
                }
                catch(Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error trying to get the absolutepath from WebUrl :  {0}. ErrorMessage : {1} ",web.url,ex.Message), Traverse.TraverseTimingSwitch);
                }
            }

            return string.Join(" OR ", webUrlFilters.ToArray<string>());
        }

        private static string GetListExtremesSql(string baseSql, ListReportSelector rptSelector, bool isStorage, bool isTop, int iTop, WebDataManager dbMan)
        {
            if (string.IsNullOrEmpty(baseSql))
            {
                return string.Empty;
            }

            string sqlOrderBy = " order by ";
            string sqlJoinFilteredTables = null;

            if (isStorage)
            {
                sqlOrderBy += "dsLists.TotalSize ";
            }
            else
            {
                // Storage ranks by TotalSize, AllItems by tp_ItemCount, and every other activity
                // report by HITS.
                sqlOrderBy += rptSelector == ListReportSelector.AllItems ? "dsLists.tp_ItemCount " : "dsLists.HITS ";
            }

            // Top reports sort descending so the largest values come first; bottom reports sort
            // ascending.
            if (isTop)
            {
                sqlOrderBy += "DESC ";
            }
            else
            {
                sqlOrderBy += "ASC ";
            }

            // Example: iTop 10 on a top MostVisitedPages report gives SELECT top @LISTQTY
            // dsLists.* from (...) dsLists order by dsLists.HITS DESC, with 10 bound for @LISTQTY.
            sqlJoinFilteredTables = "SELECT top @LISTQTY dsLists.* from (" + baseSql + ") dsLists ";
            sqlJoinFilteredTables += sqlOrderBy;

            Dictionary<string, object> paramList = new Dictionary<string, object>();
            paramList.Add("@LISTQTY", iTop);

            return dbMan.getParamSQL(sqlJoinFilteredTables, paramList);
        }   
    }
}
