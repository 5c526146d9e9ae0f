/*
 * Builds data for usage reports over SharePoint content: the union SQL that finds list or
 * list-item extremes across a tree selection, and DataSets of site collection and web activity or
 * storage. The SQL builder walks each selected node down to its webs and hands each web to
 * ProcessWebForLists. Both share a StringBuilder, a first-piece flag, a union counter and a
 * processed-web list through ref parameters, and every loop stops once the counter reaches
 * MAX_SQL_UNION_NUM. The activity methods run under elevated privileges: for least-active reports
 * they first gather zero-activity rows, then query ranked rows and merge the two, then fill each
 * row from the live SharePoint object and relabel rows whose object cannot be opened. The
 * blank-data methods return the same table shapes with no rows, so callers get a consistent
 * schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic;
using galsaRio.Logic;
using galsaRio;
using galsaRio.Reports;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.Datalayer;
using Belvovan.Lib;

namespace Belvovan.Core.Logic.Operations
{
    public partial class ExtremeReportsOperation : OperationBase
    {
        #region Operation Function
        #region List Extremes Report

        ///<description>
        /// This function returns the SQL-string containing all lists or all list items 
        /// that are within the boundaries of the current user selections (from the tree).
        /// These entries will be filtered by returning only those that either have zero 
        /// activity (if that check-box is checked), or by those that have activity above 
        /// the designated threshold value.  List templates to filter on and hidden list
        /// inclusion is also handled.  In addition, this SQL will also return the applicable
        /// first registered date, as well as the date of the first list/list-item access
        /// after that registered date.
        /// </description>
        private static string GetListExtremesSqlBySelection(galsaRio.Logic.ListReportSelector rptSelector, bool isStorage,
            bool isTop, int iTop, decimal Threshold, List<galsaRio.Logic.PTTreeNode> selection, HttpContext context, WebDataManager dbMan, string connName,
            string RequestedSiteDefinition, string RequestedListTemplate, string UrlFilter, string asOfDate, bool showHiddenLists, int maxListCount, string currentRptUser, ref List<Guid> processedWebs, ref bool IsSelectionProcessed, String StartDate, String EndDate)
        {
            // s holds an extra SQL condition on LeafName that only the list-item style reports
            // below receive; it stays empty when no URL filter is given.
            string s = "";
            if (!string.IsNullOrEmpty(UrlFilter))
            {
                // Single quotes are doubled so the value stays inside the SQL string literal. The
                // wildcard is only on the left, so this matches leaf names that end with the
                // filter; for example UrlFilter "O'Neil.docx" yields " and LeafName like
                // '%O''Neil.docx' ".
                s = " and LeafName like '%" + UrlFilter.Replace("'", "''") + "' ";
            }
            // resultSQL, isFirst, webGUIDList, baseListCount and processedWebs are shared with
            // ProcessWebForLists through ref parameters, so each call sees what earlier webs
            // added.
            StringBuilder resultSQL = new StringBuilder();
            // webGUIDList is only read after the walk: whatever ProcessWebForLists leaves in it
            // becomes one more SQL piece below.
            List<PTTreeNode> webGUIDList = new List<PTTreeNode>();
            bool isFirst = true;
            bool firstNode = true;
            // baseListCount counts UNION joins; every loop level compares it with
            // MAX_SQL_UNION_NUM so the whole walk ends once the cap is reached.
            int baseListCount = 0;
            // Records how many webs were processed before this call; comparing it with the count
            // afterwards tells whether this call handled any new web.
            int currentList = processedWebs.Count;

            // Each node is handled by its type string; a node of any other type is passed over.
            foreach (PTTreeNode node in selection)
            {
                if (node.type == "WEB")
                {
                    // A WEB node opens its site collection by SITEGUID, then resolves the web by
                    // its own guid, and the using blocks dispose both. Only this branch passes
                    // node.AllChildren to ProcessWebForLists.
                    using (SPSite sSite = new SPSite(node.SITEGUID, SPAccessC.GetWorkingZone(false)))
                    using (SPWeb sWeb = (SPWeb)SPAccessC.getObjectByTypeGuid(node.type.ToString(), node.guid.ToString(), "", "", "", sSite, false, node.FARMGUID.ToString()))
                    {
                        if (sWeb != null)
                        {
                            ProcessWebForLists(sWeb, rptSelector, isStorage, isTop, iTop, Threshold, RequestedSiteDefinition, RequestedListTemplate, UrlFilter, asOfDate, showHiddenLists, currentRptUser,
                                                firstNode, maxListCount, context, dbMan, connName, node.AllChildren, ref isFirst, ref webGUIDList, ref resultSQL, ref processedWebs, ref baseListCount, StartDate, EndDate);
                        }
                    }
                    // Checked after the using blocks, so the SharePoint objects are released
                    // before the node loop is left.
                    if (baseListCount >= MAX_SQL_UNION_NUM)
                        break;
                    continue;
                }
                if (node.type == "SITE")
                {
                    // A SITE node resolves its site collection and walks every web in it, but only
                    // when isSCUsageProcessable accepts that collection.
                    using (SPSite tempSite = (SPSite)SPAccessC.getObjectByTypeGuid(node.type.ToString(), node.guid.ToString(), "", "", "", null, false, node.FARMGUID.ToString()))
                    {
                        if ((tempSite != null) && isSCUsageProcessable(tempSite))
                        {
                            // Each SPWeb from AllWebs is a new object, so the finally disposes it
                            // even when ProcessWebForLists throws; webs that IsBadSite flags are
                            // passed over.
                            foreach (SPWeb eWeb in tempSite.AllWebs)
                            {
                                try
                                {
                                    if (!SPAccess.IsBadSite(eWeb))
                                    {
                                        ProcessWebForLists(eWeb, rptSelector, isStorage, isTop, iTop, Threshold, RequestedSiteDefinition, RequestedListTemplate, UrlFilter, asOfDate, showHiddenLists, currentRptUser,
                                                            firstNode, maxListCount, context, dbMan, connName, ref isFirst, ref webGUIDList, ref resultSQL, ref processedWebs, ref baseListCount, StartDate, EndDate);
                                    }
                                }
                                finally
                                {
                                    if (eWeb != null) eWeb.Dispose();
                                }
                                // Breaking here leaves only the web loop; the check after the
                                // using block then leaves the node loop as well.
                                if (baseListCount >= MAX_SQL_UNION_NUM)
                                    break;
                            }
                        }
                    }
                    if (baseListCount >= MAX_SQL_UNION_NUM)
                        break;
                    continue;
                }
                if (node.type == "WAP")
                {
                    // A WAP node walks every site collection of the web application; each SPSite
                    // from Sites is disposed in its finally, and each web inside it in the inner
                    // finally.
                    SPWebApplication tempWAP = (SPWebApplication)SPAccessC.getObjectByTypeGuid(node.type.ToString(), node.guid.ToString(), "", 0, null, node.FARMGUID.ToString());
                    if (tempWAP != null)
                    {
                        foreach (SPSite wapSite in tempWAP.Sites)
                        {
                            try
                            {
                                if (isSCUsageProcessable(wapSite))
                                {
                                    foreach (SPWeb wapWeb in wapSite.AllWebs)
                                    {
                                        try
                                        {
                                            if (!SPAccess.IsBadSite(wapWeb))
                                            {
                                                ProcessWebForLists(wapWeb, rptSelector, isStorage, isTop, iTop, Threshold, RequestedSiteDefinition, RequestedListTemplate, UrlFilter, asOfDate, showHiddenLists, currentRptUser,
                                                                    firstNode, maxListCount, context, dbMan, connName, ref isFirst, ref webGUIDList, ref resultSQL, ref processedWebs, ref baseListCount, StartDate, EndDate);
                                            }
                                        }
                                        finally
                                        {
                                            if (wapWeb != null) wapWeb.Dispose();
                                        }
                                        // The cap is rechecked at each nesting level, so one hit
                                        // unwinds the web, site and node loops in turn.
                                        if (baseListCount >= MAX_SQL_UNION_NUM)
                                            break;
                                    }
                                }
                            }
                            finally
                            {
                                if (wapSite != null) wapSite.Dispose();
                            }
                            if (baseListCount >= MAX_SQL_UNION_NUM)
                                break;
                        }
                    }
                    if (baseListCount >= MAX_SQL_UNION_NUM)
                        break;
                    continue;
                }
                if (node.type == "FARM")
                {
                    // A FARM node does not use its own guid: it walks every web application of the
                    // content service, then every site collection and web, with the same disposal
                    // and cap checks.
                    foreach (SPWebApplication wapNode in SPWebService.ContentService.WebApplications)
                    {
                        foreach (SPSite sSite in wapNode.Sites)
                        {
                            try
                            {
                                if (isSCUsageProcessable(sSite))
                                {
                                    foreach (SPWeb eWeb in sSite.AllWebs)
                                    {
                                        try
                                        {
                                            if (!SPAccess.IsBadSite(eWeb))
                                            {
                                                ProcessWebForLists(eWeb, rptSelector, isStorage, isTop, iTop, Threshold, RequestedSiteDefinition, RequestedListTemplate, UrlFilter, asOfDate, showHiddenLists, currentRptUser,
                                                                    firstNode, maxListCount, context, dbMan, connName, ref isFirst, ref webGUIDList, ref resultSQL, ref processedWebs, ref baseListCount, StartDate, EndDate);
                                            }
                                        }
                                        finally
                                        {
                                            if (eWeb != null) eWeb.Dispose();
                                        }
                                        if (baseListCount >= MAX_SQL_UNION_NUM)
                                            break;
                                    }
                                }
                            }
                            finally
                            {
                                if (sSite != null) sSite.Dispose();
                            }
                            if (baseListCount >= MAX_SQL_UNION_NUM)
                                break;
                        }
                        if (baseListCount >= MAX_SQL_UNION_NUM)
                            break;
                    }
                    // This is the last type branch, so it needs no continue.
                    if (baseListCount >= MAX_SQL_UNION_NUM)
                    {
                        break;
                    }
                }
            }

            // IsSelectionProcessed is set only when the walk added no webs. For example, 5 webs
            // before and 5 after sets it to true, while 5 before and 8 after leaves it as the
            // caller passed it.
            if (processedWebs.Count <= currentList)
            {
                IsSelectionProcessed = true;
            }
            // Leftover web guids become one final SQL piece, built by report kind.
            if (webGUIDList.Count > 0)
            {
                string sqlStr = string.Empty;
                // A selector value not listed here leaves sqlStr empty, and that empty line is
                // still appended below.
                switch (rptSelector)
                {
                    // The list report gets no LeafName condition; only the three item-level kinds
                    // receive s.
                    case ListReportSelector.List:
                        sqlStr = GetListExtremesSql_Partial(isStorage, isTop, iTop, Threshold,
                                                                RequestedListTemplate, showHiddenLists, webGUIDList, dbMan, connName);
                        break;
                    case ListReportSelector.ListItem:
                    case ListReportSelector.Document:
                    case ListReportSelector.OutdatedDocuments:
                        sqlStr = GetListItemExtremesSql_Partial(rptSelector, isStorage, isTop, iTop, asOfDate, Threshold, webGUIDList,
                                                                dbMan, connName, StartDate, EndDate, s, currentRptUser);
                        break;
                }

                // isFirst is false once any piece has been written, here or inside
                // ProcessWebForLists. In that case a UNION joins the new piece to the earlier text
                // and is counted; the very first piece is written without one.
                if (!isFirst)
                {
                    resultSQL.AppendLine(" UNION ");
                    baseListCount++;
                }
                else
                    isFirst = false;

                resultSQL.AppendLine(sqlStr);
            }
            // When nothing qualified anywhere in the selection, an empty string is returned.
            return resultSQL.ToString();
        }

        #endregion // List Extremes Report (above)
        #endregion // Operation Function

        #region Site Collection Usage Functions

        /// <summary>
        /// Picks activity or storage data by isActivity; the storage path does not receive
        /// StartDate or EndDate.
        /// </summary>
        public static DataSet GetLiveSiteCollUsageData(bool isActivity, bool isTop, string guid, string asOfDate, int iTop,
            decimal Threshold, string UrlFilter, List<galsaRio.Logic.PTTreeNode> selection, HttpContext context, bool isFromScheduler,
            string currentRptUser, string StartDate, string EndDate)
        {
            DataSet ds = null;

            if (isActivity)
                ds = GetSiteCollAnalytics(isTop, guid, asOfDate, iTop, Threshold, UrlFilter, selection, context,
                    isFromScheduler, currentRptUser, StartDate, EndDate);
            else
                ds = GetSiteCollStorageData(isTop, guid, asOfDate, iTop, Threshold, UrlFilter, selection, context,
                    isFromScheduler, currentRptUser);

            return ds;
        }

        /// <summary>
        /// Returns the site collection usage table with no rows, an inactive count of zero and a
        /// rank column, so an empty report has the same shape as a filled one; if the table cannot
        /// be created, the DataSet has no tables.
        /// </summary>
        public static DataSet GetBlankSiteCollUsageData()
        {
            DataTable dt = CreateSiteCollUsageTable();
            DataSet ds = new DataSet();

            if (dt != null)
            {
                AddInactiveCountColumn(dt, 0);
                ds.Tables.Add(dt);
                // The rank column is added after the table joins the DataSet because AddRankColumn
                // works on the DataSet.
                AddRankColumn(ds);
            }

            return ds;
        }

        /// <summary>
        /// The same empty shape, built for the web usage report.
        /// </summary>
        public static DataSet GetBlankWebUsageData()
        {
            DataTable dt = CreateWebUsageTable();
            DataSet ds = new DataSet();

            if (dt != null)
            {
                AddInactiveCountColumn(dt, 0);
                ds.Tables.Add(dt);
                AddRankColumn(ds);
            }

            return ds;
        }

        /// <summary>
        /// The same empty shape for the list usage report, with its columns chosen by the report
        /// selector.
        /// </summary>
        public static DataSet GetBlankListUsageData(galsaRio.Logic.ListReportSelector rptSelector)
        {
            DataTable dt = CreateListUsageTable(rptSelector);
            DataSet ds = new DataSet();

            if (dt != null)
            {
                AddInactiveCountColumn(dt, 0);
                ds.Tables.Add(dt);
                AddRankColumn(ds);
            }

            return ds;
        }

        /// <summary>
        /// Completes one site collection row from the live SPSite, writing IsAdmin as a number for
        /// cached tables or as a string plus OwnerUserID for live ones.
        /// </summary>
        private static void FillSiteCollRow(DataRow drow, string currentRptUser, bool isCached)
        {
            string SCguid = null;
            Guid SCObjGUID = Guid.Empty;

            bool isUserSCAdmin = false;
            // SITEGUID must hold a string; a malformed value makes the Guid constructor throw
            // outside the try, so the exception reaches the caller.
            SCguid = (string)drow["SITEGUID"];
            SCObjGUID = new Guid(SCguid);

            // Rows whose SITEGUID is the empty guid are left unchanged.
            if (SCObjGUID.CompareTo(Guid.Empty) != 0)
            {
                bool isFound = false;
                try
                {
                    using (SPSite sSCObj = new SPSite(SCObjGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        // isFound records that the SPSite opened. The catch uses it to tell a site
                        // collection that cannot be opened from one that failed later while its
                        // details were being read.
                        isFound = true;

                        drow["Size"] = GetSiteCollSizeMB(sSCObj);
                        string experience = CoreSPCompatible.GetExperienceVersion(SCObjGUID).ToString();
                        drow["Experience"] = experience;
                        drow["isANL"] = 1;
                        drow["WAPGUID"] = sSCObj.WebApplication.Id.ToString();
                        drow["WAP"] = Common.GetDisplayName(SPAccessC.GetCPWap(sSCObj), false);
                        drow["SITE"] = Common.GetDisplayName(sSCObj, false);
                        drow["SITEURL"] = sSCObj.Url;
                        drow["SiteCount"] = sSCObj.AllWebs.Count;
                        drow["Owner"] = sSCObj.Owner.LoginName;
                        // StorageMaximumLevel is in bytes, so dividing by 1048576 gives megabytes;
                        // for example 1073741824 becomes 1024.00.
                        drow["Quota"] = Math.Round(sSCObj.Quota.StorageMaximumLevel / 1048576M, 2);
                        drow["SERVER"] = "0"; // only for standalone version
                        isUserSCAdmin = IsUserSCAdmin(sSCObj.RootWeb, currentRptUser);

                        // Cached rows keep IsAdmin as a number; live rows get it as a string
                        // together with the owner's user ID, matching the two table kinds.
                        if (isCached)
                            drow["IsAdmin"] = (isUserSCAdmin ? 1 : 0);
                        else
                        {
                            drow["IsAdmin"] = (isUserSCAdmin ? "1" : "0");
                            drow["OwnerUserID"] = sSCObj.Owner.ID.ToString();
                        }
                        // AcceptChanges makes the filled values the row's current, unchanged
                        // state.
                        drow.AcceptChanges();
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSiteCollAnalytics: " + "Problem filling in detailed information for the site collection with the Id = '" + SCguid + "'.  " + ex.ToString(), Traverse.TraverseTimingSwitch);
                    // Only a failure to open the site collection relabels the row as deleted and
                    // historical; a later failure leaves the row partly filled and not accepted.
                    if (!isFound)
                    {
                        drow["SITE"] = Belvovan.CommonCore.xcAdminResources.Deleted + ": " + Belvovan.CommonCore.xcAdminResources.SiteCollection + " " + SCguid;
                        if (isCached)
                        {
                            drow["IsAdmin"] = 0;
                            drow["isHistorical"] = 1;
                        }
                        else
                        {
                            drow["IsAdmin"] = "0";
                            drow["isHistorical"] = "1";
                        }
                        drow["SITEURL"] = string.Empty;
                        drow.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Builds site collection activity rows for a most- or least-active report and returns them
        /// in a new DataSet, together with the inactive row count.
        /// </summary>
        private static DataSet GetSiteCollAnalytics(bool isTopActivity, string guid, string asOfDate, int iTop,
            decimal activityThreshold, string UrlFilter, List<galsaRio.Logic.PTTreeNode> selection, System.Web.HttpContext context, bool isFromScheduler, string currentRptUser, string StartDate, string EndDate)
        {
            DataSet ds = new DataSet();

            DataTable dt = null;
            DataTable adjustmentTbl = CreateSiteCollUsageTable();

            int maxListCount = MAX_NODE_LIST_LEN;
            int addedZeroActivityRows = 0;
            int inactiveRowNum = 0;
            bool isTotalZeroActivityRecordAdded = false;
            // HITS is the column used both to merge zero-activity rows and to sort the result.
            string decisionColName = "HITS";

            string siteguid = null;
            Guid SiteObjGUID;
            bool isUserSCAdmin = false;
            // isCached stays false in this method, so rows take the string IsAdmin form together
            // with OwnerUserID.
            bool isCached = false;

            // These locals are captured by the elevated delegate; dt and inactiveRowNum are read
            // after it returns.
            DateTime asOfDateStart = System.DateTime.Now;
            DateTime asOfDateEnd = System.DateTime.Now;
            string dtstart = null;
            string dtend = null;
            decimal[] activityData = null;

            WebDataManager dbMan = new WebDataManager();

            // Everything that touches SharePoint or the content databases runs inside this
            // elevated delegate.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // asOfDate is split into a start and an end date, which are then formatted as
                // strings for the activity lookups.
                ReportsCommon.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);

                dtstart = Common.xcDate2String(asOfDateStart);
                dtend = Common.xcDate2String(asOfDateEnd);

                // If we are getting the most-active site collections, but a top-number higher than we have site collections which
                // some activity, then we should add those listed with zero activity to fill out the grid...
                if (!isTopActivity)
                {
                    // For a least-active report, zero-activity site collections are gathered first
                    // into adjustmentTbl, and inactiveRowNum counts them.
                    AddZeroActivityData(GetAccessibleZeroActivitySiteCollections(UrlFilter, asOfDate, currentRptUser, selection, context, dbMan, false, StartDate, EndDate),
                        iTop, activityThreshold, "SITECOLL_LIVE", currentRptUser, ref adjustmentTbl, ref addedZeroActivityRows, ref inactiveRowNum, ref isTotalZeroActivityRecordAdded);
                }
                // The activity query runs when top rows are wanted, or when zero-activity rows
                // alone cannot fill iTop. For example, with iTop 10, four inactive rows lead to
                // the query and a merge, while twelve skip it.
                if (isTopActivity || (!isTopActivity && inactiveRowNum < iTop))
                {
                    dt = GetSiteCollectionsByActivity(isTopActivity, guid, asOfDate, iTop, activityThreshold, UrlFilter, selection, context,
                        maxListCount, currentRptUser, StartDate, EndDate);
                    if (!isTopActivity)
                    {
                        if (dt == null)
                        {
                            dt = CreateSiteCollUsageTable();
                        }
                        // Zero-activity rows are merged into the ranked rows on HITS, limited by
                        // iTop; a new empty table is used when the query returned none.
                        MergeDataTable(adjustmentTbl, decisionColName, iTop, false, ref dt);
                    }
                }
                else
                {
                    // There are enough zero-activity rows, so they alone make up the table.
                    dt = CreateSiteCollUsageTable();
                    foreach (DataRow dtr in adjustmentTbl.Rows)
                    {
                        dt.ImportRow(dtr);
                    }
                }

                if (dt != null)
                {
                    // Each row is completed from its live site collection: size, hits and users
                    // for the dtstart to dtend range, names, URLs, web count, owner and quota.
                    foreach (DataRow drow in dt.Rows)
                    {
                        siteguid = (string)drow["SITEGUID"];
                        SiteObjGUID = new Guid(siteguid);

                        if (SiteObjGUID.CompareTo(Guid.Empty) != 0)
                        {
                            bool isFound = false;
                            try
                            {
                                using (SPSite sSCObj = new SPSite(SiteObjGUID, SPAccessC.GetWorkingZone(false)))
                                {
                                    isFound = true;
                                    drow["Size"] = GetSiteCollSizeMB(sSCObj);

                                    // GetActivityData returns hits at index 0 and users at index
                                    // 1; the site guid is passed both as the object and as its
                                    // site collection.
                                    activityData = GetActivityData(sSCObj, "SITE", dtstart, dtend, siteguid, siteguid, dbMan);

                                    drow["Hits"] = activityData[0];
                                    drow["Users"] = activityData[1];
                                    string experience = CoreSPCompatible.GetExperienceVersion(SiteObjGUID).ToString();
                                    drow["Experience"] = experience;
                                    drow["isANL"] = 1;
                                    drow["WAPGUID"] = sSCObj.WebApplication.Id.ToString();
                                    drow["WAP"] = Common.GetDisplayName(SPAccessC.GetCPWap(sSCObj), false);
                                    drow["SITE"] = Common.GetDisplayName(sSCObj, false);
                                    drow["SITEURL"] = sSCObj.Url;
                                    drow["SiteCount"] = sSCObj.AllWebs.Count;
                                    drow["Owner"] = sSCObj.Owner.LoginName;
                                    // Bytes to megabytes, rounded to two places, as in
                                    // FillSiteCollRow.
                                    drow["Quota"] = Math.Round(sSCObj.Quota.StorageMaximumLevel / 1048576M, 2);
                                    drow["SERVER"] = "0"; // only for standalone version

                                    isUserSCAdmin = IsUserSCAdmin(sSCObj.RootWeb, currentRptUser);

                                    if (isCached)
                                        drow["IsAdmin"] = (isUserSCAdmin ? 1 : 0);
                                    else
                                    {
                                        drow["IsAdmin"] = (isUserSCAdmin ? "1" : "0");
                                        drow["OwnerUserID"] = sSCObj.Owner.ID.ToString();
                                    }
                                    drow.AcceptChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSiteCollAnalytics: " + "Problem filling in detailed information for the site collection with the Id = '" + siteguid + "'.  " + ex.ToString(), Traverse.TraverseTimingSwitch);
                                // The same rule as FillSiteCollRow: only a site collection that
                                // cannot be opened is relabeled as deleted and historical.
                                if (!isFound)
                                {
                                    drow["SITE"] = Belvovan.CommonCore.xcAdminResources.Deleted + ": " + Belvovan.CommonCore.xcAdminResources.SiteCollection + " " + siteguid;
                                    if (isCached)
                                    {
                                        drow["IsAdmin"] = 0;
                                        drow["isHistorical"] = 1;
                                    }
                                    else
                                    {
                                        drow["IsAdmin"] = "0";
                                        drow["isHistorical"] = "1";
                                    }
                                    drow["SITEURL"] = string.Empty;
                                    drow.AcceptChanges();
                                }
                            }
                        }
                    }
                    // In order to sort by the added-column with all "zeros", we will always rank them by the last 'true' column
                    // (this is only valid on each instance as all data is recalced on each request)
                    if (ThereAreZeroActivityRecordsOnly(dt, decisionColName))
                    {
                        string SortedColumn = "Site";
                        // All-zero data is first ordered by Site, so the rows have a name order
                        // before the final HITS sort.
                        dt = GetSortedTable(dt, SortedColumn, false);
                    }

                    // Final order is by HITS, with isTopActivity passed as the direction flag.
                    dt = GetSortedTable(dt, decisionColName, isTopActivity);
                }
            });

            if (dt != null)
            {
                // Check42Many is applied only when there is a result table.
                ReportsCommon.Check42Many(dt, isFromScheduler);
            }
            else
                dt = CreateSiteCollUsageTable();

            // The inactive row count is attached to whichever table is returned, including an
            // empty one.
            AddInactiveCountColumn(dt, inactiveRowNum);
            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// Finds the site collection that holds a web by asking each content database of the
        /// selection for the web's site guid. The first guid other than empty or ZERO_GUID opens
        /// that SPSite and ends the search. The caller owns the returned SPSite and must dispose
        /// it; null means no database gave a usable guid.
        /// </summary>
        private static SPSite GetSiteCollFromContentDB(string webguid, List<galsaRio.Logic.PTTreeNode> selection)
        {
            SPSite site = null;
            string siteGUIDString = null;
            string connstr = "ConnForSiteCollObj";
            CPSqlDataReader dr = null;
            Dictionary<string, object> p = new Dictionary<string, object>();

            WebDataManager dbMan = new WebDataManager();
            List<SPContentDatabase> dbs = GetContentDBListBySelection(selection, "SITE");

            p.Add("@WEBGUID", webguid);

            foreach (SPContentDatabase db in dbs)
            {
                // An error on one database is swallowed, so the search goes on with the next one.
                try
                {
                    // Every database is reached under the same connection name, which is closed in
                    // the finally before the next database is tried.
                    dbMan.OpenConnection(connstr, db.DatabaseConnectionString);
                    dr = dbMan.GetDatareader(connstr, "SQL_Reports", "GET_SITEGUID_BY_WEBGUID", p);
                    if (dr.Read())
                    {
                        siteGUIDString = (string)dr["SiteGuid"];
                    }

                    if (!string.IsNullOrEmpty(siteGUIDString) && siteGUIDString != ExtremeReportsOperation.ZERO_GUID)
                    {
                        site = new SPSite(new Guid(siteGUIDString), SPAccessC.GetWorkingZone(false));
                        break;
                    }
                }
                catch
                {
                }
                finally
                {
                    // The reader and the connection are closed on every pass, including the one
                    // that breaks out with a site.
                    if (dr != null) dr.Close();
                    dbMan.CloseConnectionIfExists(connstr);
                }
            }

            return site;
        }

        /// <summary>
        /// Builds web activity rows for a most- or least-active report over StartDate to EndDate
        /// and returns them in a new DataSet, together with the inactive row count.
        /// </summary>
        public static DataSet GetSiteAnalytics(bool isTopActivity, bool isCached, string guid, string StartDate, string EndDate,
            int iTop, decimal activityThreshold, string RequestedSiteDefinition, string UrlFilter, 
            List<galsaRio.Logic.PTTreeNode> selection, System.Web.HttpContext context, bool isFromScheduler, string currentRptUser,
            string rptUsageType)
        {
            DataSet ds = new DataSet();

            DataTable dt = null;
            DataTable adjustmentTbl = CreateWebUsageTable();

            string webguid = null;
            string siteguid = null;
            Guid webGUID;
            Guid siteGUID;
            decimal wsize = 0;
            bool isUserSCAdmin = false;

            int maxListCount = MAX_NODE_LIST_LEN;
            int addedZeroActivityRows = 0;
            int inactiveRowNum = 0;
            bool isTotalZeroActivityRecordAdded = false;
            bool isSiteDeletedOrMoved = false;
            string decisionColName = "HITS";

            DateTime asOfDateStart = System.DateTime.Now;
            DateTime asOfDateEnd = System.DateTime.Now;
            string dtstart = null;
            string dtend = null;
            decimal[] activityData = null;

            WebDataManager dbMan = new WebDataManager();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Unlike the site collection report, the range comes from StartDate and EndDate
                // rather than a single as-of date.
                ParseInputDates(StartDate, EndDate, ref asOfDateStart, ref asOfDateEnd);

                dtstart = Common.xcDate2String(asOfDateStart);
                dtend = Common.xcDate2String(asOfDateEnd);
                // If we are getting the most-active sites, but a top-number higher than we have sites which
                // some activity, then we should add those listed with zero activity to fill out the grid...
                if (!isTopActivity || (isCached && rptUsageType == USAGE_TYPE_WEB_LEAST_ACTIVE))
                {
                    AddZeroActivityData(GetAccessibleZeroActivitySites(StartDate, EndDate, RequestedSiteDefinition, UrlFilter, selection, context, dbMan, currentRptUser),
                        iTop, activityThreshold, "SITES_LIVE", currentRptUser, ref adjustmentTbl, ref addedZeroActivityRows, ref inactiveRowNum, ref isTotalZeroActivityRecordAdded);
                }
                // With isTopActivity true the query always runs, so in the cached least-active
                // case the zero-activity rows are merged into its result rather than replacing it.
                if (isTopActivity || (!isTopActivity && inactiveRowNum < iTop))
                {
                    dt = GetSitesByActivity(isTopActivity, StartDate, EndDate, iTop, activityThreshold, RequestedSiteDefinition,
                        UrlFilter, selection, context, maxListCount, currentRptUser);
                    if (!isTopActivity || (isCached && rptUsageType == USAGE_TYPE_WEB_LEAST_ACTIVE))
                    {
                        if (dt == null)
                        {
                            dt = CreateWebUsageTable();
                        }
                        MergeDataTable(adjustmentTbl, decisionColName, iTop, false, ref dt);
                    }
                }
                else
                {
                    dt = CreateWebUsageTable();
                    foreach (DataRow dtr in adjustmentTbl.Rows)
                    {
                        dt.ImportRow(dtr);
                    }
                }

                if (dt != null)
                {
                    foreach (DataRow drow in dt.Rows)
                    {
                        webguid = (string)drow["WEBGUID"];
                        webGUID = new Guid(webguid);

                        // SITEGUID is read through ToString, so any non-null value gets as far as
                        // the Guid parse.
                        siteguid = drow["SITEGUID"].ToString();
                        siteGUID = new Guid(siteguid);

                        // Reset for each row; it decides whether the row is relabeled after
                        // enrichment.
                        isSiteDeletedOrMoved = false;

                        if (siteGUID.CompareTo(Guid.Empty) != 0)
                        {
                            SPSite sSCObj = null;
                            try
                            {
                                try
                                {
                                    // If the site collection cannot be opened by its guid, the
                                    // content databases are searched for the one holding the web;
                                    // a failure there leaves sSCObj null.
                                    sSCObj = new SPSite(siteGUID, SPAccessC.GetWorkingZone(false));
                                }
                                catch
                                {
                                    try
                                    {
                                        sSCObj = GetSiteCollFromContentDB(webguid, selection);
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Activity is fetched before the null check, so it is requested
                                // even when no site collection was found.
                                activityData = GetActivityData(sSCObj, "WEB", dtstart, dtend, webguid, siteguid, dbMan);

                                if (sSCObj != null)
                                {
                                    // The web is resolved inside the site collection that was
                                    // found, using the local farm id.
                                    using (SPWeb sWeb = (SPWeb)SPAccessC.getObjectByTypeGuid("WEB", webguid, "", "", "", sSCObj, false, SPAccessC.GetFarmId().ToString()))
                                    {
                                        if (sWeb != null)
                                        {
                                            DateTime lastActDate = DateTime.MinValue;
                                            wsize = GetWebSize(sWeb);

                                            // The value from GetWebSize is divided by 1024 and
                                            // rounded to two places; for example 5120 becomes
                                            // 5.00.
                                            drow["Size"] = Math.Round((wsize / 1024M), 2);
                                            drow["Hits"] = activityData[0];
                                            // SITEGUID is overwritten with the ID of the site
                                            // collection actually opened, which can differ when it
                                            // came from the content database search.
                                            drow["SITEGUID"] = sWeb.Site.ID.ToString();
                                            drow["SITE"] = Common.GetDisplayName(sWeb.Site, false);
                                            drow["SITEURL"] = sWeb.Site.Url;
                                            drow["WEB"] = Common.GetDisplayName(sWeb, false);
                                            drow["WEBURL"] = sWeb.Url;
                                            drow["WEBDESCR"] = sWeb.Description;
                                            drow["WEBDEF"] = Common.getWebTemplate(sWeb);
                                            // Cannot load "Web Usage" report: null reference exceptions causes report campaign to fail
                                            try
                                            {
                                                // If the author cannot be read, the row gets an
                                                // empty author and user ID "-1" instead of failing.
                                                drow["AUTHOR"] = sWeb.Author.LoginName;
                                                drow["AuthorUserID"] = sWeb.Author.ID.ToString();
                                            }
                                            catch
                                            {
                                                drow["AUTHOR"] = string.Empty;
                                                drow["AuthorUserID"] = "-1";
                                            }
                                            drow["WebCreateDate"] = sWeb.Created;
                                            drow["WebModifyDate"] = sWeb.LastItemModifiedDate;

                                            // The last-access date is set only when one is found;
                                            // otherwise the column keeps its earlier value.
                                            if (TryGetLastAccessedDate(sSCObj, "WEB", StartDate, EndDate, webguid, siteguid, null, ref lastActDate))
                                            {
                                                drow["WebLastAccessedDate"] = lastActDate;
                                            }

                                            drow["Users"] = activityData[1];
                                            drow["SERVER"] = "0"; // only for standalone version

                                            isUserSCAdmin = IsUserSCAdmin(sWeb, currentRptUser);

                                            // Always the string form here; this method has no
                                            // numeric IsAdmin variant.
                                            drow["IsAdmin"] = (isUserSCAdmin ? "1" : "0");
                                        }
                                        else
                                        {
                                            isSiteDeletedOrMoved = true;
                                            LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSiteAnalytics: " + "Could not instantiate the web site with ID = '" + webguid + "'.", Traverse.TraverseTimingSwitch);
                                        }
                                    }

                                    // Only a fully filled row is accepted here; a missing web is
                                    // accepted later, after relabeling.
                                    if (!isSiteDeletedOrMoved)
                                    {
                                        drow.AcceptChanges();
                                    }
                                }
                                else
                                {
                                    isSiteDeletedOrMoved = true;
                                    LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSiteAnalytics: " + "Could not instantiate the parent site collection with ID = '" + siteguid + "' for the web site with ID = '" + webguid + "'.", Traverse.TraverseTimingSwitch);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception marks the row as deleted or moved; the log names
                                // the web only when the site collection had opened.
                                isSiteDeletedOrMoved = true;
                                string outMsg;
                                if (sSCObj == null)
                                {
                                    outMsg = string.Empty;
                                }
                                else
                                {
                                    outMsg = "Problem filling in detailed information for the web site with ID = '" + webguid + "'.  ";
                                }

                                LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSiteAnalytics: " + outMsg + ex.ToString(), Traverse.TraverseTimingSwitch);
                            }
                            finally
                            {
                                // The SPSite, whether opened directly or found by the content
                                // database search, is disposed here.
                                if (sSCObj != null) sSCObj.Dispose();
                            }
                        }

                        // Rows whose web or site collection cannot be found keep their other
                        // values but get a deleted-or-moved label, no URL and IsAdmin "0". Rows
                        // with an empty SITEGUID skip enrichment and are not relabeled.
                        if (isSiteDeletedOrMoved)
                        {
                            drow["WEB"] = Belvovan.CommonCore.xcAdminResources.DeletedOrMoved + ": " + Belvovan.CommonCore.xcAdminResources.Site + " " + webguid;
                            drow["IsAdmin"] = "0";
                            drow["WEBURL"] = string.Empty;
                            drow.AcceptChanges();
                        }
                    }
                    // In order to sort by the added-column with all "zeros", we will always rank them by the last 'true' column
                    // (this is only valid on each instance as all data is recalced on each request)
                    if (ThereAreZeroActivityRecordsOnly(dt, decisionColName))
                    {
                        // All-zero data is first ordered by web name before the final HITS sort.
                        string SortedColumn = "WEB";
                        dt = GetSortedTable(dt, SortedColumn, false);
                    }

                    dt = GetSortedTable(dt, decisionColName, isTopActivity);
                }
            });
            if (dt != null)
            {
                ReportsCommon.Check42Many(dt, isFromScheduler);
            }
            else
            {
                // A null result becomes an empty web table, so the caller always gets one table
                // carrying the inactive count.
                dt = CreateWebUsageTable();
            }

            AddInactiveCountColumn(dt, inactiveRowNum);
            ds.Tables.Add(dt);

            return ds;
        }

        #endregion // Site Collection Usage Functions
    }
}
