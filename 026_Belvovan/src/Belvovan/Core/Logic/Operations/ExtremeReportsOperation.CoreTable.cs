/*
 * Builds the rows of most- and least-used reports for SharePoint content and reorders them.
 * BuildCoreTable reruns a report query with a row limit that grows on each pass. It resolves every
 * new row to the site, web, list, item, file or user it names, and keeps only the rows that pass
 * the access, URL, hidden-list and template checks, stopping once iTop rows are kept.
 * MergeDataTable and GetSortedTable reorder tables through a sorted DataView, and MergeDataTable
 * keeps only the first iTop rows. The activity helpers read hit and user counts through a
 * WebDataManager connection opened for each call. The zero-activity methods walk selected site
 * collections, web applications or the whole farm and add rows to a shared result table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using galsaRio.Logic;

using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;



namespace Belvovan.Core.Logic.Operations
{
	public partial class ExtremeReportsOperation : OperationBase
	{
        /// <summary>
        /// Returns at most iTop rows. Each pass widens the query limit and handles only the rows
        /// past those already seen; rows that are added count toward iTop. Rows that are skipped or
        /// rejected are still counted as seen, so they are not handled again.
        /// </summary>
        private static DataTable BuildCoreTable(ListReportSelector rptSelector, bool isStorage, bool isTop, int iTop, string baseSql, string dtName, string connName, WebDataManager dbMan, string currentRptUser, bool isFromScheduler,
            string UrlFilter, string RequestedListTemplate, bool showHiddenLists)
        {
            DataTable result = null;
            // The columns of the result table depend on the selector, and the later switches write
            // only the columns that fit that selector.
            result = ExtremeReportsOperation.CreateListUsageTable(rptSelector);

            // Scales the query limit so that small iTop values still fetch enough rows to survive
            // filtering.
            int rowNumMultiplier = 1;
            int itemsLimit;
            int maxIterations = ExtremeReportsOperation.GetMaxIterationNum();
            DataTable dtTemp = null;
            DataRow drRow = null;
            string listSql;
            int rowNum = 0;
            int addedItemsCount = 0;
            int iterationItemsCount = 0;
            // Number of rows of the query result already handled, across passes; each pass skips
            // this many rows from the start of its result.
            int rowsCount = 0;

            string sSite = ExtremeReportsOperation.ZERO_GUID;
            string sWeb = ExtremeReportsOperation.ZERO_GUID;
            string sList = ExtremeReportsOperation.ZERO_GUID;
            string sItem = ExtremeReportsOperation.ZERO_GUID;

            Guid guidSite = Guid.Empty;
            Guid guidWeb = Guid.Empty;
            Guid guidList = Guid.Empty;
            Guid guidItem = Guid.Empty;

            #region List specific
            string strTitle = string.Empty;
            string sURL = string.Empty;
            string RelativeURL = string.Empty;
            string LoginName = string.Empty;

            decimal decSizeInBytes = 0;
            decimal decSizeInKByte = 0;

            #region Site/Web/List
            string DirName = string.Empty;
            string LeafName = string.Empty;
            #endregion

            #region List/Item
            int hits = 0;
            #endregion

            #endregion


            int i;

            // A pass ends early when the result is full or when the query stops returning new
            // rows.
            for (i = 0; i < maxIterations; i++)
            {
                // For example, iTop = 5 gives a multiplier of 2 and iTop = 8 gives 1. An iTop
                // below 4, or between 10 and ROW_NUM_MULTIPLIER, falls through to
                // ROW_NUM_MULTIPLIER / iTop rounded to the nearest integer.
                if (iTop >= ROW_NUM_MULTIPLIER) rowNumMultiplier = 1;
                else if (8 <= iTop && iTop <= 9) rowNumMultiplier = 1;
                else if (4 <= iTop && iTop <= 7) rowNumMultiplier = 2;
                else rowNumMultiplier = (int)Math.Round((double)ROW_NUM_MULTIPLIER / iTop);

                // The limit grows linearly with the pass number. With iTop = 5 and a multiplier of
                // 2, passes one, two and three ask for 10, 20 and 30 times ROW_NUM_MULTIPLIER
                // rows.
                itemsLimit = rowNumMultiplier * iTop * ROW_NUM_MULTIPLIER * (i + 1);

                // The query is rebuilt and rerun on every pass, so each result again contains the
                // rows earlier passes handled. The skip at rowsCount treats the first rowsCount
                // rows of the new result as those same rows.
                listSql = GetListExtremesSql(baseSql, rptSelector, isStorage, isTop, itemsLimit, dbMan);
                dtTemp = dbMan.GetDataTable(dtName, connName, listSql);

                //We are not adding any more lists, because there are less lists returned than lists in the result
                bool noMoreItems = dtTemp.Rows.Count <= rowsCount;
                if (noMoreItems)
                    break;

                // Counts positions in this pass's result, so it can be compared with the rows
                // handled in earlier passes.
                iterationItemsCount = 0;
                foreach (DataRow row in dtTemp.Rows)
                {
                    iterationItemsCount++;
                    if (iterationItemsCount <= rowsCount)
                        continue;

                    // Raised before the row is checked, so a row that is later rejected, or
                    // skipped by the continue further down, is never handled again.
                    rowsCount = iterationItemsCount;
                    // Clears the ids left by the previous row. The branch without SITEGUID-style
                    // list data never sets guidList, so it would otherwise keep a stale value.
                    guidSite = Guid.Empty; guidWeb = Guid.Empty; guidList = Guid.Empty;

                    // Data rows and stored item rows carry GUID-typed id columns and path parts.
                    // All other rows carry string GUIDs plus a full URL and a user name.
                    if (rptSelector == ListReportSelector.Data || (rptSelector == ListReportSelector.Item && isStorage))
                    {
                        string key;
                        sSite = Convert.IsDBNull(row["SiteId"]) ? ExtremeReportsOperation.ZERO_GUID : ((Guid)row["SiteId"]).ToString();
                        guidSite = new Guid(sSite);

                        // The column names differ by source: data rows use tp_WebID and tp_ID,
                        // stored item rows use WebId and ListId.
                        key = rptSelector == ListReportSelector.Data ? "tp_WebID" : "WebId";
                        sWeb = Convert.IsDBNull(row[key]) ? ExtremeReportsOperation.ZERO_GUID : ((Guid)row[key]).ToString();
                        guidWeb = new Guid(sWeb);

                        key = rptSelector == ListReportSelector.Data ? "tp_ID" : "ListId";
                        sList = Convert.IsDBNull(row[key]) ? ExtremeReportsOperation.ZERO_GUID : ((Guid)row[key]).ToString();
                        guidList = new Guid(sList);

                        DirName = Convert.IsDBNull(row["DirName"]) ? string.Empty : (string)row["DirName"];
                        LeafName = Convert.IsDBNull(row["LeafName"]) ? string.Empty : (string)row["LeafName"];

                        // Only item rows carry an item unique id. For other selectors guidItem is
                        // not read.
                        if (rptSelector == ListReportSelector.Item)
                        {
                            sItem = Convert.IsDBNull(row["Id"]) ? ExtremeReportsOperation.ZERO_GUID : ((Guid)row["Id"]).ToString();
                            guidItem = new Guid(sItem);
                        }
                    }
                    else
                    {
                        // These columns are read as strings. A value that is not a GUID makes the
                        // Guid constructor throw, and because this parsing sits outside the try
                        // below, the exception leaves BuildCoreTable.
                        sSite = Convert.IsDBNull(row["SITEGUID"]) ? ExtremeReportsOperation.ZERO_GUID : (string)row["SITEGUID"];
                        sWeb = Convert.IsDBNull(row["WEBGUID"]) ? ExtremeReportsOperation.ZERO_GUID : (string)row["WEBGUID"];
                        guidWeb = new Guid(sWeb);
                        guidSite = new Guid(sSite);

                        // In this case the WEBGUID column holds an aggregation id, which is mapped
                        // through WebsByAggregation to the real site and web ids. An unknown id
                        // clears both, so the row skips the SharePoint lookup and is dropped.
                        if (rptSelector == ListReportSelector.Item && VersionCompatible.VersionNumber == SPVersion.SPV14)
                        {
                            if (WebsByAggregation.ContainsKey(guidWeb))
                            {
                                guidSite = WebsByAggregation[guidWeb].guidSite;
                                guidWeb = WebsByAggregation[guidWeb].guidWeb;
                            }
                            else
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Warning, "Site and Web guids not found for aggregation id:" + sWeb, Traverse.TraverseTimingSwitch);
                                guidSite = Guid.Empty;
                                guidWeb = Guid.Empty;
                            }
                            sSite = guidSite.ToString();
                            sWeb = guidWeb.ToString();
                        }

                        sURL = Convert.IsDBNull(row["FULLURL"]) ? string.Empty : (string)row["FULLURL"];
                        LoginName = Convert.IsDBNull(row["UserName"]) ? string.Empty : (string)row["UserName"];
                        // The lower-cased name is used both for the AllUsers lookup and as the
                        // LoginName written to the result.
                        LoginName = LoginName.ToLower();
                    }



                    // Per-row state; a row is added only if flagAdd is true after all checks
                    // below.
                    bool flagAdd = false;
                    ISecurableObject host = null;
                    SPList splist = null;
                    SPListItem spItem = null;
                    SPFile spFile = null;
                    SPUser spUsr = null;
                    bool isFileExists = false;
                    bool webFileNotFound = false;

                    // A row with no site id never reaches SharePoint, and since flagAdd stays
                    // false it is not added.
                    if (guidSite.CompareTo(Guid.Empty) != 0)
                    {
                        try
                        {
                            // Every SharePoint object read for this row comes from this site and
                            // is used only inside this block, before the site is disposed.
                            using (SPSite spSite = new SPSite(guidSite, SPAccessC.GetWorkingZone(false)))
                            {
                                if (rptSelector != ListReportSelector.User)
                                {
                                    // With no web id, the web is found from the path part of the
                                    // full URL instead.
                                    if (guidWeb == Guid.Empty)
                                    {
                                        //new Uri(sURL) can crash in some situations. This ensures we don't crash
                                        try
                                        {
                                            RelativeURL = (new Uri(sURL)).AbsolutePath;
                                        }
                                        catch (Exception)
                                        {
                                            LoggingUtil.WriteTrace(TraceLevel.Warning, String.Format("Bad url or webguid is zero. Item url : {0} and WebGuid : {1}", sURL, guidWeb), Traverse.TraverseTimingSwitch);
                                            // Skips to the next row. The using statement still
                                            // disposes the site, and the row stays counted in
                                            // rowsCount.
                                            continue; 
                                        }
                                    }


                                    // With requireExactUrl false, OpenWeb returns the web that
                                    // best matches the path, not only a web at exactly that URL.
                                    using (SPWeb web = guidWeb != Guid.Empty ? spSite.OpenWeb(guidWeb) : spSite.OpenWeb(RelativeURL, false))
                                    {
                                        //This line is required to preserve the web guid if it's included in the URL
                                        //in this case the only way of restoring the web guid in order to display it later
                                        //in etensive reports as "Item guid" is to overwrite web guid variable again
                                        guidWeb = web.ID;

                                        try
                                        {
                                            host = null; splist = null; spItem = null; spFile = null; isFileExists = false; webFileNotFound = false;
                                            flagAdd = false;
                                            // Resolves the object whose permissions decide the
                                            // row. Any exception thrown here lands in the empty
                                            // catch below and leaves flagAdd with the value it had
                                            // reached.
                                            switch (rptSelector)
                                            {
                                                case ListReportSelector.Data: splist = web.Lists[guidList]; host = splist; break;
                                                case ListReportSelector.Item:
                                                    // Stored item rows name their list and item by id.
                                                    // Other item rows give only a full URL, which must
                                                    // be turned into a server-relative path.
                                                    if (isStorage)
                                                    {
                                                        splist = web.Lists[guidList];
                                                        spItem = splist.GetItemByUniqueId(guidItem);
                                                    }
                                                    else
                                                    {
                                                        //startIndex = the search of second /
                                                        int startIndex = -1;
                                                        string requestedURL = "";
                                                        if (sURL.StartsWith("http://"))
                                                        {
                                                            startIndex = sURL.IndexOf("/", 7);
                                                        }
                                                        else if (sURL.StartsWith("https://"))
                                                        {
                                                            startIndex = sURL.IndexOf("/", 8);
                                                        }
                                                        //start index is the second search string. We need to dump the contents 
                                                        if (startIndex >= 0)
                                                        {
                                                            requestedURL = sURL.Substring(startIndex);
                                                            try
                                                            {
                                                                // A path that names no list item throws, and this is
                                                                // swallowed, leaving spItem null and the row
                                                                // rejected below.
                                                                spItem = web.GetListItem(requestedURL);
                                                            }
                                                            catch {};
                                                        }
                                                    }

                                                    if (spItem != null) host = spItem;
                                                    break;
                                                case ListReportSelector.Document:
                                                    // A file object can come back for a URL with no file
                                                    // behind it, so Exists is checked before anything
                                                    // else is used.
                                                    spFile = web.GetFile(sURL);
                                                    if ((spFile != null) && (spFile.Exists))
                                                    {
                                                        isFileExists = true;
                                                        // Only files in a document library have a list item,
                                                        // which then becomes the object whose permissions
                                                        // are checked.
                                                        if (spFile.InDocumentLibrary)
                                                        {
                                                            try
                                                            {
                                                                spItem = spFile.Item;
                                                            }
                                                            catch { };
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A missing file is recorded here. Further down,
                                                        // such a row is added anyway when no item was found.
                                                        webFileNotFound = true;
                                                    }
                                                    if (spItem != null) host = spItem;
                                                    break;
                                                case ListReportSelector.User: break;
                                            }
                                            // With no host, the access check is not called and
                                            // valid is false; user rows never have a host.
                                            bool valid = host != null && IsSecurableObjAccessible(web, host, currentRptUser, isFromScheduler);

                                            switch (rptSelector)
                                            {
                                                case ListReportSelector.Data:
                                                    // A list row needs both access and a match of
                                                    // UrlFilter against the list and its DirName and
                                                    // LeafName path parts.
                                                    flagAdd = valid && IsUrlPatternAcceptable(splist, UrlFilter, DirName, LeafName); break;
                                                case ListReportSelector.Item:
                                                    if (spItem != null)
                                                    {
                                                        // sItem is overwritten with the unique id of the
                                                        // item actually found, so rows resolved by URL also
                                                        // report a real item id.
                                                        sItem = spItem.UniqueId.ToString();
                                                        // Stored items get a full URL built from the parent
                                                        // web URL and the item URL joined by a slash;
                                                        // URL-based rows keep the URL they came with.
                                                        strTitle = isStorage ? spItem.ParentList.ParentWeb.Url + "/" + spItem.Url : sURL;
                                                        flagAdd = valid && IsUrlPatternAcceptable(spItem, UrlFilter);
                                                        if (flagAdd)
                                                        {
                                                            splist = spItem.ParentList;
                                                            if (splist != null)
                                                            {
                                                                sList = splist.ID.ToString();
                                                                // Hidden lists are dropped unless showHiddenLists is
                                                                // set; otherwise RequestedListTemplate filters by
                                                                // list template, and "All" turns that filter off.
                                                                if (showHiddenLists == false && splist.Hidden == true)
                                                                {
                                                                    flagAdd = false;
                                                                }
                                                                else if (flagAdd && !(RequestedListTemplate.Trim() == "All"))
                                                                {
                                                                    SPListTemplateType templateType = splist.BaseTemplate;
                                                                    // This is a substring test on the template number.
                                                                    // For example, RequestedListTemplate "101,100" keeps
                                                                    // a document library, whose BaseTemplate is 101.
                                                                    flagAdd = (RequestedListTemplate.Trim().IndexOf(((int)templateType).ToString()) >= 0);
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    }
                                                    else flagAdd = false;
                                                    break;
                                                case ListReportSelector.Document:
                                                    string urlPattern = UrlFilter.Trim().ToLower();
                                                    // An empty filter matches every existing file,
                                                    // because IndexOf of an empty string returns 0.
                                                    flagAdd = isFileExists && (sURL.ToLower().IndexOf(urlPattern) >= 0);
                                                    // The access check applies only when the file has a
                                                    // list item. A file with no item is decided only by
                                                    // its existence and the URL filter.
                                                    if (flagAdd && host != null)
                                                    {
                                                        flagAdd &= valid;
                                                    }
                                                    break;
                                                case ListReportSelector.User: break;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    spUsr = null;

                                    try
                                    {
                                        // A login that is not among the site's users makes the
                                        // indexer throw; the empty catch turns that into a null
                                        // user, so the row is rejected.
                                        spUsr = spSite.RootWeb.AllUsers[LoginName];
                                    }
                                    catch (Exception)
                                    {
                                    };

                                    flagAdd = (spUsr != null);
                                }
                            }

                            // A document whose file was not found is added even though neither the
                            // URL filter nor the access check was applied to it.
                            if (webFileNotFound && host == null) flagAdd = true;

                            if (flagAdd)
                            {
                                drRow = result.NewRow();
                                // guidWeb now holds the id of the web that was actually opened, so
                                // rows found through a URL report that web.
                                drRow["SITEGUID"] = guidSite.ToString();
                                drRow["WEBGUID"] = guidWeb.ToString();

                                switch (rptSelector)
                                {
                                    case ListReportSelector.Data:
                                        drRow["LISTGUID"] = sList;
                                        // A null item count is stored as 0.
                                        rowNum = row["tp_ItemCount"] is System.DBNull ? 0 : (int)row["tp_ItemCount"];
                                        drRow["ItemCount"] = rowNum;

                                        break;
                                    case ListReportSelector.Item:
                                        drRow["LISTGUID"] = sList;
                                        drRow["ITEMGUID"] = sItem;
                                        // The item URL is passed through GetNewURLForCurrentCPZone
                                        // with the site id before it is stored.
                                        drRow["ItemURL"] = GetNewURLForCurrentCPZone(guidSite, strTitle); break;
                                    case ListReportSelector.Document:
                                        drRow["ItemURL"] = GetNewURLForCurrentCPZone(guidSite, sURL); break;
                                    case ListReportSelector.User:
                                        drRow["LoginName"] = LoginName; break;
                                }

                                // List and stored-item rows carry sizes and a path; all other
                                // selectors carry hits and a last-access date.
                                if (rptSelector == ListReportSelector.Data || ((rptSelector == ListReportSelector.Item && isStorage)))
                                {
                                    try
                                    {
                                        // Any value that is not a boxed decimal, DBNull included,
                                        // fails the cast and counts as size 0.
                                        decSizeInBytes = (decimal)row["TotalSize"];
                                    }
                                    catch
                                    {
                                        decSizeInBytes = 0;
                                    }

                                    // convert it into KB
                                    decSizeInKByte = Math.Round(Convert.ToDecimal(decSizeInBytes / 1024), 2);

                                    // Lists store the size in KB, which is bytes divided by 1024
                                    // and rounded to two places. For example, 1,536,000 bytes
                                    // becomes 1500.00 and 1,000 bytes becomes 0.98. Items keep
                                    // their size in bytes.
                                    if (rptSelector == ListReportSelector.Data)
                                    {
                                        drRow["Size"] = decSizeInKByte;
                                    }
                                    else
                                    {
                                        drRow["ItemSize"] = Math.Round(decSizeInBytes, 2);
                                    }
                                    // The URL column joins the DirName and LeafName read from the
                                    // row.
                                    drRow["URL"] = SPAccessC.ConcatUrls(DirName, LeafName);
                                }
                                else
                                {
                                    hits = (int)Common.xc2long(row["HITS"]);
                                    drRow["Hits"] = hits;

                                    // On SPV12, a non-null LastAccessed column is copied directly.
                                    // Otherwise the date comes from LastAccessID, converted by
                                    // WADetails.GetDateFromId, and then from LASTACCESSED, which
                                    // is written second and so wins when both are present.
                                    if (VersionCompatible.VersionNumber == SPVersion.SPV12 && dtTemp.Columns.Contains("LastAccessed") &&
                                        drRow.Table.Columns.Contains("LastAccessed") && !(row["LastAccessed"] is System.DBNull))
                                    {
                                        drRow["LastAccessed"] = row["LastAccessed"];
                                    }
                                    else
                                    {
                                        if (dtTemp.Columns.Contains("LastAccessID")) //we have to use last access id
                                        {
                                            if (!(row["LastAccessID"] is System.DBNull))
                                            {
                                                DateTime lastAccessDate = WADetails.GetDateFromId((int)row["LastAccessID"]);
                                                if (drRow.Table.Columns.Contains("LastAccessed"))
                                                    drRow["LastAccessed"] = lastAccessDate;
                                            }
                                        }
                                        if (dtTemp.Columns.Contains("LASTACCESSED"))
                                        {
                                            if (!(row["LASTACCESSED"] is System.DBNull))
                                            {
                                                if (drRow.Table.Columns.Contains("LASTACCESSED"))
                                                    drRow["LastAccessed"] = row["LASTACCESSED"];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while opening the site, resolving the web or filling the
                            // row drops this row without stopping the scan.
                            flagAdd = false;
                        }
                    }

                    // drRow is added only here, after the site block has been left. A row rejected
                    // earlier never reaches the table, even though its DataRow was already
                    // created.
                    if (flagAdd == true)
                    {
                        result.Rows.Add(drRow);
                        addedItemsCount += 1;

                        //We've filled our result, exit the loop
                        if (addedItemsCount >= iTop)
                            break;
                    }
                }

                //We've filled our result, exit the loop
                if (addedItemsCount >= iTop)
                    break;
            }

            //mark the clipping under certain circumstances.
            if (i >= maxIterations)
            {
                // Reached only when every pass ran without filling iTop rows and without the query
                // running out of new rows.
                String trc = "Most/Least Report -> BuildCoreTable: The maximum number of iterations " + maxIterations + " has been reached.";
                LoggingUtil.WriteTrace(TraceLevel.Warning, trc, xcDataManager.DataSwitch);
            }

            return result;
        }




        /// <summary>
        /// Returns false when the check fails and also when it throws, so errors count as no
        /// access.
        /// </summary>
        public static bool IsSecurableObjAccessible(SPWeb spweb, ISecurableObject host, string currentRptUser, bool isFromScheduler)
        {
            bool authorised = false;
            SPUser CompUser = null;
            try
            {

                // A Traverse is created and disposed for every call, so each checked row builds
                // the reporting user's context again.
                using (Traverse trav = new Traverse(isFromScheduler, currentRptUser))
                {
                    // CompUser is filled by reference but then discarded; only the boolean result
                    // is used.
                    authorised = Belvovan.Core.Logic.Details.Details1.CheckListSecurity(ref CompUser, spweb, new CPSecurableObject(host),
                        trav.isUserSCAdmin,
                        trav.oUser, currentRptUser, true);
                }
            }
            catch
            {
            }
            return authorised;
        }
        /// <summary>
        /// Combines adjustmentTbl with the rows already in resultTbl, sorts them by
        /// decisionColName, and refills resultTbl in place with the first iTop rows.
        /// </summary>
        private static void MergeDataTable(DataTable adjustmentTbl, string decisionColName, int iTop, bool isDescOrder, ref DataTable resultTbl)
        {
            string strSortFunc = string.Empty;
            // The spaces around the keyword let it be appended directly to the column name in the
            // DataView sort string.
            string strOrder = (isDescOrder ? " DESC " : " ASC ");
            DataTable mergedTbl = resultTbl.Copy();

            int iRunner;
            // "hits" is matched in any letter case.
            if (decisionColName.ToLower().Equals("hits") && adjustmentTbl.Columns.Contains("SITEGUID"))
            {
                //We don't want to send duplicate site. This only has to be done in cases where the sorting is done by hits
                //We do it only if adjustmentable has SITEGUID, to exclude first two passes against the user table

                foreach (DataRow row in adjustmentTbl.Rows)
                {
                    // HasSiteGuid searches the growing merged table, so rows already in the result
                    // win over new rows. A site that appears twice in adjustmentTbl keeps only its
                    // first row.
                    if (!HasSiteGuid(row["SITEGUID"].ToString(), mergedTbl))
                        mergedTbl.ImportRow(row);
                }
            }
            else
            {
                // preserveChanges is true, so rows in mergedTbl keep their current values when keys
                // collide.
                mergedTbl.Merge(adjustmentTbl, true);
            }
            // The rows are cleared only after the copy has been merged, because mergedTbl still holds
            // the previous contents.
            resultTbl.Rows.Clear();
            // For example, with iTop = 3 and five merged rows sorted by Hits descending, the three
            // highest rows are copied back and the other two are dropped.
            DataView dv = new DataView(mergedTbl);
            strSortFunc = decisionColName + strOrder;
            dv.Sort = strSortFunc;
            for (iRunner = 0; iRunner < dv.Count; iRunner++)
            {
                if (iRunner >= iTop)
                    break;

                // Only the columns of resultTbl are copied, so any extra columns that Merge added
                // to the copy are dropped.
                DataRow row = resultTbl.NewRow();
                foreach (DataColumn col in resultTbl.Columns)
                {
                    row[col.ColumnName] = dv[iRunner][col.ColumnName];
                }

                resultTbl.Rows.Add(row);
            }
        }

        /// <summary>
        /// Linear search, with the GUID strings compared without regard to case.
        /// </summary>
        private static bool HasSiteGuid(string valueToCompare, DataTable table)
        {
            bool isFound = false;
            foreach (DataRow row in table.Rows)
            {
                if (row["SITEGUID"].ToString().ToLower().Equals(valueToCompare.ToLower()))
                {
                    isFound = true;
                    break;
                }
            }
            return isFound;
        }

        /// <summary>
        /// Returns a new table with the same schema and every row in sorted order; dt itself is not
        /// changed.
        /// </summary>
        public static DataTable GetSortedTable(DataTable dt, string sortColumnName, bool isDescOrder)
        {
            string strSortFunc = string.Empty;
            string strOrder = (isDescOrder ? " DESC " : " ASC ");
            // Clone copies the schema without rows, so the sorted rows can be added to it one by
            // one.
            DataTable result = dt.Clone();

            int iRunner;
            DataView dv = new DataView(dt);
            strSortFunc = sortColumnName + strOrder;
            dv.Sort = strSortFunc;
            for (iRunner = 0; iRunner < dv.Count; iRunner++)
            {
                DataRow row = result.NewRow();
                foreach (DataColumn col in result.Columns)
                {
                    row[col.ColumnName] = dv[iRunner][col.ColumnName];
                }

                result.Rows.Add(row);
            }
            return result;
        }
        #region trunk obsolete
        
        //returns the last access date for a particular site guid
        private static bool TryGetLastAccessedDate(SPSite site, string type, string dtstart, string dtend, string sGuid, string siteGuid, WebDataManager dbMan, ref DateTime LastAccessed)
        {
            // Returns true only when the activity query produced a last-access date other than
            // DateTime.MinValue. Every failure returns false, with LastAccessed left at MinValue
            // or at whatever the query set.
            WebDataManager wdMan;
            string sConnString;
            bool SSPonLocalDB;
            bool result = false;
            bool IsSCVersionV15 = VersionCompatible.VersionNumber >= SPVersion.SPV15;
            DateTime firstAccess = DateTime.MinValue;
            LastAccessed = DateTime.MinValue;
            try
            {
                // A new manager is created only when none is passed in. A passed manager is used
                // and has its connection closed afterwards.
                if (dbMan == null)
                {
                    wdMan = new WebDataManager();
                }
                else
                {
                    wdMan = dbMan;
                }
                sConnString = SPAccess.GetSSPConnectionString(site, IsSCVersionV15, out SSPonLocalDB);
                // The connection key depends on whether the SSP database is local, so opening and
                // closing must use the same key.
                string dbKey = SSPonLocalDB ? "LOGDB" : "MAIN";
                if (!string.IsNullOrEmpty(sConnString))
                {
                    try
                    {
                        wdMan.OpenConnection(dbKey, sConnString);
                        galsaRio.Reports.ReportsCommon.GetActivity(type, dtstart, dtend, sGuid, siteGuid, wdMan, ref firstAccess, ref LastAccessed, SSPonLocalDB);
                        // DateTime.MinValue is the "no date" value, so only a real date counts as
                        // success.
                        result = LastAccessed == DateTime.MinValue ? false : true;
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                    finally
                    {
                        // Runs even when the query throws, so the connection under dbKey is closed
                        // on every path once it has been tried.
                        wdMan.CloseConnectionIfExists(dbKey);
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The first assignment to dLastDate can read index 4, so an array of length other than 3
        /// must have at least five elements.
        /// </summary>
        private static bool TryGetLastAccessedDate(decimal[] data, ref DateTime LastAccessed)
        {
            long iLastDate;
            bool result = false;
            decimal dLastDate;
            if (data.Length == 3)
                dLastDate = data[2];
            else
                dLastDate = data[4];
            try
            {
                // data[2] is read as a tick count. A value outside the Int64 or DateTime range
                // throws, and the method then returns false.
                iLastDate = Convert.ToInt64(data[2]);
                LastAccessed = new DateTime(iLastDate);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }
        #endregion


        /// <summary>
        /// Passes a throwaway date for the last-access reference and returns only the activity
        /// array.
        /// </summary>
        private static decimal[] GetActivityData(SPSite site, string type, string dtstart, string dtend, string sGuid, string siteGuid, WebDataManager dbMan)
        {
            DateTime firstAccess = DateTime.MinValue;
            return ExtremeReportsOperation.GetActivityData(site, type, dtstart, dtend, sGuid, siteGuid, ref firstAccess, dbMan);
        }
        private static decimal[] GetActivityData(SPSite site, string type, string dtstart, string dtend, string sGuid, string siteGuid, ref DateTime LastAccessed, WebDataManager dbMan)
        {
            decimal[] result = null;
            
            bool SSPonLocalDB;
            DateTime firstAccess = DateTime.MinValue;
            try
            {
                bool IsSCVersionV15 = VersionCompatible.VersionNumber >= SPVersion.SPV15;
                // An empty connection string skips the query and falls through to the zero result.
                string sConnString = SPAccess.GetSSPConnectionString(site, IsSCVersionV15, out SSPonLocalDB);
                string dbKey = SSPonLocalDB ? "LOGDB" : "MAIN";
                if (!string.IsNullOrEmpty(sConnString))
                {
                    try
                    {
                        // Unlike TryGetLastAccessedDate, dbMan is used directly. A null manager
                        // throws, which the outer catch absorbs, producing the zero result.
                        dbMan.OpenConnection(dbKey, sConnString);
                        result = galsaRio.Reports.ReportsCommon.GetActivity(type, dtstart, dtend, sGuid, siteGuid, dbMan, ref firstAccess, ref LastAccessed, SSPonLocalDB);
                    }
                    finally
                    {
                         dbMan.CloseConnectionIfExists(dbKey);
                    }
                }
            }
            catch
            {

            }

            // Every failure or empty answer becomes a two-element array of zeros, so callers can
            // always read index 0 as hits and index 1 as users.
            if (result == null)
                result = new decimal[2];
            return result;
        }


        /// <summary>
        /// Adds a row for the web only when it has not been processed yet, passes the template, URL
        /// and access checks, and shows no hits in the date range.
        /// </summary>
        private static void ProcessZeroActivityWeb(SPWeb web, string RequestedSiteDefinition, string UrlFilter, string user, bool isAction, HttpContext context, string dtstart, string dtend, WebDataManager dbMan, ref DataTable dtResult)
        {
            decimal[] data = null;
            if (web != null)
            {
                if (IsWebProcessed(web, dtResult))
                    return;
                // The access check runs only after the template and URL checks pass.
                if (IsWebTemplateCodeAcceptable(web, RequestedSiteDefinition) && IsUrlPatternAcceptable(web, UrlFilter) &&
                    Belvovan.Core.Logic.Details.Details1.isSiteAccessible(web, user, true, context, isAction))
                {
                    data = GetActivityData(web.Site, "WEB", dtstart, dtend, web.ID.ToString(), web.Site.ID.ToString(), dbMan);

                    // A failed activity lookup yields zeros, so such a web also counts as having
                    // no hits and is added.
                    if (decimal.Compare(data[0], 0) <= 0)
                    {
                        DataRow newRow = dtResult.NewRow();
                        newRow["Hits"] = 0;
                        newRow["Users"] = data[1];
                        newRow["WEBGUID"] = web.ID.ToString();
                        newRow["SITEGUID"] = web.Site.ID.ToString();
                        newRow["MinDate"] = CoreCommon.xcDate2String(dtend);
                        newRow["MaxDate"] = CoreCommon.xcDate2String(dtstart);

                        dtResult.Rows.Add(newRow);
                        // Commits the new row at once, so every row in dtResult is in the
                        // Unchanged state.
                        dtResult.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the web variant, no hit threshold applies here. Every accessible site collection
        /// that matches the URL filter and is not already in dtResult gets a row with its hit and
        /// user counts.
        /// </summary>
        private static void ProcessZeroActivitySiteColl(SPSite site, string UrlFilter, string user, bool isAction, HttpContext context, string dtstart, string dtend, WebDataManager dbMan, bool isCached, ref DataTable dtResult)
        {
            string UnauthorisedSubsite = string.Empty;
            decimal[] data = null;
            if (site != null)
            {
                if (IsSiteProcessed(site, dtResult))
                    return;
                // The unauthorised subsite name returned here is not used further.
                if (Belvovan.Core.Logic.Details.Details1.isSiteCollectionAccessible(site, user, out UnauthorisedSubsite, context,isAction,false) &&
                    IsUrlPatternAcceptable(site.RootWeb, UrlFilter))
                {
                    DateTime dLastAccessDate = DateTime.MinValue;
                    // No site id is passed for the parent, and the last-access date comes back
                    // through the reference.
                    data = GetActivityData(site, "SITE", dtstart, dtend, site.ID.ToString(), null, ref dLastAccessDate, dbMan);

                    DataRow newRow = dtResult.NewRow();
                    newRow["Hits"] = data[0];
                    newRow["Users"] = data[1];
                    newRow["SITEGUID"] = site.ID.ToString();
                    // Both branches store zero; they differ only in whether it is stored as a
                    // number or as a string.
                    if (isCached)
                        newRow["IsHistorical"] = 0;
                    else
                        newRow["IsHistorical"] = "0";
                    // The date is written only when the query found one, so LastAccessed stays
                    // empty otherwise.
                    if (dLastAccessDate != DateTime.MinValue)
                        newRow["LastAccessed"] = dLastAccessDate.ToShortDateString();
                    newRow["MinDate"] = CoreCommon.xcDate2String(dtend);
                    newRow["MaxDate"] = CoreCommon.xcDate2String(dtstart);

                    dtResult.Rows.Add(newRow);
                    dtResult.AcceptChanges();
                }
            }
        }
        private static bool IsZeroActivitySiteColl(SPSite site, string dtstart, string dtend, WebDataManager dbMan)
        {
            bool result = false;
            if (site != null)
            {
                // For example, a result of {0, 5} gives true. A failed query yields {0, 0} and
                // also gives true.
                result = decimal.Compare(GetActivityData(site, "SITE", dtstart, dtend, site.ID.ToString(), null, dbMan)[0], 0) <= 0;
            }
            return result;
        }

        /// <summary>
        /// Collects a row for each accessible site collection under the selected nodes. The rows
        /// are built by ProcessZeroActivitySiteColl, which skips sites already in the table.
        /// </summary>
        private static DataTable GetAccessibleZeroActivitySiteCollections(string UrlFilter, string asOfDate, string currentRptUser, List<PTTreeNode> selection, HttpContext context, WebDataManager dbMan, bool isCached, string StartDate, string EndDate)
        {
            DataTable result = CreateSiteCollUsageTable();

            bool isAction = false;
            // DateTime.Parse throws on a null or unreadable date, and that exception leaves the
            // method.
            DateTime startDate = DateTime.Parse(StartDate);
            DateTime endDate = DateTime.Parse(EndDate);
            string dtstart = null;
            string dtend = null;

            // The dates are turned into the string form that the activity query and the row date
            // columns use.
            dtstart = Common.xcDate2String(startDate);
            dtend = Common.xcDate2String(endDate);

            // Only the SITE, WAP and FARM node types are handled; nodes of any other type are
            // ignored.
            foreach (PTTreeNode node in selection)
            {
                if (node.type == "SITE")
                {
                    // The site is disposed in the finally block, even when processing throws.
                    SPSite site = (SPSite)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(),
                        string.Empty, string.Empty, string.Empty, null, false, SPAccessC.GetFarmId().ToString());
                    try
                    {
                        if (site != null)
                        {
                            ExtremeReportsOperation.ProcessZeroActivitySiteColl(site, UrlFilter, currentRptUser, isAction, context, dtstart, dtend, dbMan, isCached, ref result);

                        }
                    }
                    finally
                    {
                        if (site != null)
                            site.Dispose();
                    }
                }
                else if (node.type == "WAP")
                {
                    SPWebApplication wap = (SPWebApplication)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(),
                        string.Empty, 0, null, SPAccessC.GetFarmId().ToString());
                    // The is test also guards against a null lookup result, because is returns
                    // false for null.
                    if (wap is SPWebApplication)
                    {
                        // Each site collection is disposed right after use, so only one is open at
                        // a time.
                        foreach (SPSite site in wap.Sites)
                        {
                            try
                            {
                                ExtremeReportsOperation.ProcessZeroActivitySiteColl(site, UrlFilter, currentRptUser, isAction, context, dtstart, dtend, dbMan, isCached, ref result);
                            }
                            finally
                            {
                                if (site != null)
                                    site.Dispose();
                            }
                        }
                    }
                }
                else if (node.type == "FARM")
                {
                    // FARM covers every web application of the content service and every site
                    // collection within each of them.
                    foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
                    {
                        foreach (SPSite site in wap.Sites)
                        {
                            try
                            {
                                ExtremeReportsOperation.ProcessZeroActivitySiteColl(site, UrlFilter, currentRptUser, isAction, context, dtstart, dtend, dbMan, isCached, ref result);
                            }
                            finally
                            {
                                if (site != null)
                                    site.Dispose();
                            }
                        }
                    }
                }
            }
            return result;

        }
	}
}
