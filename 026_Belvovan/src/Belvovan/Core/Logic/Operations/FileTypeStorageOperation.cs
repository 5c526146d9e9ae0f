/*
 * Reports file counts and sizes per file extension across the content databases covered by a tree
 * selection. GetFileTypeStorageDataSet first turns the extension text into a quoted SQL list. For
 * each content database it then collects site and web GUIDs from the trimmed selection, fills
 * stored query templates with those lists and an extension filter, and runs each query on that
 * database's connection. The per-query tables are merged, grouped by extension, ordered by total
 * size and cut at the report limit into one table. Errors are traced per content database and do
 * not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Microsoft.SharePoint;

using Belvovan.CommonCore; using Belvovan.Datalayer; using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPObjects;

using galsaRio.Logic;
using System.Web;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Details;
using System.Linq;
using System.Data.Linq;
using RepCommon = galsaRio.Reports;
namespace Belvovan.Core.Logic.Operations
{
    public class FileTypeStorageOperation : OperationBase
    {
        /// <summary>
        /// This will store the list (copy) of extensions to include or exclude. Includes or Excludes the file types with the specified extensions
        /// depending on the value of the bool flag 'include'.
        /// </summary>
        List<string> fileExtensions = null;
        /// <summary>
        /// This flag indicates whether the filesizes are to be retrieved for the file type[s] with the extension[s] specified in the string fileExtensions
        /// or for all the file types with the extension, excluding the provided ones.
        /// </summary>
        bool include;

        public FileTypeStorageOperation() : base() { }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            return null;
        }

        /// <summary>
        /// Empty override: no item permissions are gathered for this report.
        /// </summary>
        public override void ProcessListItemsPermissions(IxcCPListItemCollection iListItemsColl, ref DataRow wrkRow)
        {
        }

        /// <summary>
        /// Counts one file into per-extension totals. When fileExtensions has entries, include
        /// keeps only the listed types and exclude drops them. The test lowercases type, so list
        /// entries must be lowercase to match. The fileExtensions and include fields must be set
        /// beforehand, since a null list throws.
        /// </summary>
        private void processFile(string type, int size, ref Dictionary<string, int> totalFiles, ref Dictionary<string, int> totalSize)
        {
            #region This region is to process whether the this file is to be included for processing or excluded
            //This if block for -> if conditon has been checked by the user to include or ignore some specific file extensions.
            if (fileExtensions.Count > 0)
            {
                if (include == true)
                {
                    if (!fileExtensions.Contains(type.ToLower()))
                        return;
                }
                else
                {
                    if (fileExtensions.Contains(type.ToLower()))
                        return;
                }
            }
            #endregion

            int totalFilesCount;
            int totalFileSize;
            // Both dictionaries are updated together, so checking both keys keeps them in step.
            // For example, two "pdf" files of 100 and 250 give a count of 2 and a size of 350.
            // Keys use type as passed, so "PDF" and "pdf" are totaled separately.
            if (!totalFiles.ContainsKey(type) && !totalSize.ContainsKey(type))
            {
                totalFiles.Add(type, 1);
                totalSize.Add(type, size);
            }
            else
            {
                totalFilesCount = totalFiles[type];
                totalFileSize = totalSize[type];
                totalFilesCount += 1;
                totalFileSize += size;
                totalFiles[type] = totalFilesCount;
                totalSize[type] = totalFileSize;
            }
        }

        /// <summary>
        /// Empty override: the consolidated table gets no further processing.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
        }

        /// <summary>
        /// Builds the dataset for the selection: one table per non-empty query per content
        /// database, consolidated at the end into a single table.
        /// </summary>
        public System.Data.DataSet GetFileTypeStorageDataSet(string guid, string webguid, string RootType, string SessionId, string fileExtensions, bool include,
                                                     string sCulture, List<PTTreeNode> selection, HttpContext context, bool isFromScheduler, string currentRptUser, string TaskID)
        {
            DataSet ds = new DataSet("FileTypeStorageDS");
            int countDT = 0;

            // This trims the string parameter, which hides the list field of the same name; the
            // include parameter hides its field too, so neither field is set here. Empty text
            // splits into one empty entry, which yields an empty extension list.
            fileExtensions = fileExtensions.Trim();
            List<string> listExceptionalExt = fileExtensions.Split(',').ToList();
            string extSubSQL = FileTypeStorageOperation.GetCommaSeperatedString(listExceptionalExt);

            string strConnectionName = "ConnectionForSizes";
            WebDataManager db = new WebDataManager();
            // Queries are built before the connection is opened. An exception for one database is
            // traced and the loop moves on, and the finally block closes the connection either
            // way.
            foreach (SPContentDatabase contentDb in ExtremeReportsOperation.GetContentDBListBySelection(selection, "WEB"))
            {
                try
                {
                    List<PTTreeNode> selectionTrimmed = ExtremeReportsOperation.GetTrimmedSelection(contentDb, selection);
                    List<string> sqlQueries = this.GetSQLForThisContentDb(selectionTrimmed, db, extSubSQL, include);
                    db.OpenConnection(strConnectionName, contentDb.DatabaseConnectionString);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetFileTypeStorage: Connection '" + strConnectionName + "' has been opened. Database: " + contentDb.Name, Traverse.TraverseTimingSwitch);
                    foreach (string sqlQuery in sqlQueries)
                    {
                        if (!string.IsNullOrEmpty(sqlQuery))
                        {
                            // Table names are numbered across all databases because a DataSet
                            // needs unique table names. Empty queries, which come from selections
                            // with no sites or webs, are skipped.
                            ds.Tables.Add(db.GetDataTable("SelectionTable_" + countDT, strConnectionName, sqlQuery, null));
                            countDT++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, ex.Message + "StackTrace: " + ex.StackTrace, Traverse.TraverseTimingSwitch);
                }
                finally
                {
                    db.CloseConnectionIfExists(strConnectionName);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetFileTypeStorage: Connection '" + strConnectionName + "' has been closed.", Traverse.TraverseTimingSwitch);
                }
            }
            ConsolidateDataTablesForeachContentDB(ref ds);
            return ds;
        }

        /// <summary>
        /// Turns entries into a quoted, comma-separated SQL list. Each entry is trimmed, has one
        /// leading dot removed and its single quotes doubled, and blank entries are skipped, so ["
        /// .pdf", "doc", ""] gives "'pdf','doc'". The same method also quotes GUID lists.
        /// </summary>
        public static string GetCommaSeperatedString(List<string> list)
        {
            string result = "";
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    string ext = item.Trim();
                    if (!string.IsNullOrEmpty(ext))
                    {
                        if (string.Equals(ext.First().ToString(), "."))
                        {
                            ext = ext.Remove(0, 1);
                        }
                    }
                    if (!string.IsNullOrEmpty(ext))
                    {
                        result = result + ",'" + ext.Replace("'", "''") + "'";
                    }
                }
                if (!string.IsNullOrEmpty(result))
                {
                    // Drops the leading comma added before the first entry.
                    result = result.Remove(0, 1);
                }
                if (result.Contains("''") && result.Length == 2)
                {
                    result = "";
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the site query, then the web query, for one content database. A query whose GUID
        /// list is empty stays an empty string and the caller skips it. An exception returns
        /// whatever was added so far, possibly nothing.
        /// </summary>
        private List<string> GetSQLForThisContentDb(List<PTTreeNode> trimmedSelection, WebDataManager dbMan, string extSubSQL, bool include)
        {
            List<string> sqlQueries = new List<string>();
            List<string> SiteGuid = new List<string>();
            List<string> WebGuid = new List<string>();
            string sql_SitesSize = "";
            string sql_WebsSize = "";

            try
            {
                GetSiteAndWebGuids(trimmedSelection, ref SiteGuid, ref WebGuid);
                string siteGuidCommaSeparated = FileTypeStorageOperation.GetCommaSeperatedString(SiteGuid);
                string webGuidCommaSeparated = FileTypeStorageOperation.GetCommaSeperatedString(WebGuid);
                if (!string.IsNullOrEmpty(siteGuidCommaSeparated))
                {
                    // The GUID list is spliced in as text in place of @siteGuidList;
                    // GetCommaSeperatedString has already quoted its entries.
                    sql_SitesSize = dbMan.getSQL(RepCommon.ReportsCommon.GetFileByVersion("SQL_Reports"), "GET_AllDOCS_BY_SITEGUIDS", null).Replace("@siteGuidList", siteGuidCommaSeparated);
                }
                if (!string.IsNullOrEmpty(webGuidCommaSeparated))
                {
                    sql_WebsSize = dbMan.getSQL(RepCommon.ReportsCommon.GetFileByVersion("SQL_Reports"), "GET_AllDOCS_BY_WEBGUIDS", null).Replace("@webGuidList", webGuidCommaSeparated);
                }
                // Fills the extension placeholder. Include gives, for example, " AND Extension IN
                // ('pdf','doc') ", while exclude adds '000' and '' to a NOT IN list. With no
                // extensions, only '000' and '' are excluded.
                if (!string.IsNullOrEmpty(extSubSQL))
                {
                    if (include == true)
                    {
                        sql_SitesSize = sql_SitesSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension IN (" + extSubSQL + ") ");
                        sql_WebsSize = sql_WebsSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension IN (" + extSubSQL + ") ");
                    }
                    else
                    {
                        sql_SitesSize = sql_SitesSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension NOT IN (" + extSubSQL + ", '000', '') ");
                        sql_WebsSize = sql_WebsSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension NOT IN (" + extSubSQL + ", '000', '') ");
                    }
                }
                else
                {
                    sql_SitesSize = sql_SitesSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension NOT IN ('000','') ");
                    sql_WebsSize = sql_WebsSize.Replace("@@EXTENSION_PARAMETER@@", " AND Extension NOT IN ('000','') ");
                }
                sqlQueries.Add(sql_SitesSize);
                sqlQueries.Add(sql_WebsSize);
            }
            catch (Exception)
            {

            }
            return sqlQueries;
        }


        /// <summary>
        /// Sorts selection nodes into GUID lists: non-WEB nodes go to SiteGuid and WEB nodes to
        /// WebGuid. A WEB node with AllChildren set contributes its own ID and every descendant
        /// web's ID. An exception is traced and stops the remaining nodes, keeping what was already
        /// collected.
        /// </summary>
        private static void GetSiteAndWebGuids(List<PTTreeNode> trimmedSelection, ref List<string> SiteGuid, ref List<string> WebGuid)
        {
            try
            {
                foreach (var node in trimmedSelection)
                {
                    if (node.type == "WEB")
                    {
                        // Calling ToString before comparing with "true" accepts AllChildren
                        // whether it holds a bool or text.
                        if (node.AllChildren.ToString().ToLower() == "true")
                        {
                            using(SPSite iSite = new SPSite(node.SITEGUID))
                            {
                                var spWeb = iSite.OpenWeb(node.WEBGUID);

                                AddWebGuids(ref WebGuid, spWeb);

                                // The using block disposes the site; the opened web is disposed
                                // here after its subtree has been walked.
                                if (spWeb != null)
                                    spWeb.Dispose();
                            }
                        }
                        else
                        {
                            WebGuid.Add(node.guid.ToString());
                        }
                    }
                    else
                    {
                        SiteGuid.Add(node.guid.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetFileTypeStorage: Error while getting GUIDS '" + ex.Message + "' ", Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Depth-first walk that adds the web's ID and then every descendant's ID, skipping IDs
        /// already present. Each subweb is disposed in finally once its subtree is done, while the
        /// caller owns the top web.
        /// </summary>
        public static void AddWebGuids(ref List<string> WebGuid, SPWeb web)
        {
            if (!WebGuid.Contains(web.ID.ToString()))
            {
                WebGuid.Add(web.ID.ToString());
            }
            foreach (SPWeb subWeb in web.Webs)
            {
                try
                {
                    AddWebGuids(ref WebGuid, subWeb);// add recursion when include all sub-webs was checked
                }
                finally
                {
                    if (subWeb != null)
                        subWeb.Dispose();
                }
            }
        }

        private void ConsolidateDataTablesForeachContentDB(ref DataSet ds)
        {
            try
            {
                // Both tables share the schema that the grouping reads. Merge copies the rows of
                // each non-empty per-query table, and each table is disposed afterwards.
                DataTable mergedTable = new DataTable();
                mergedTable.Columns.Add("Extension", typeof(string));
                mergedTable.Columns.Add("TotalFiles", typeof(Int64));
                mergedTable.Columns.Add("TotalSize", typeof(decimal));
                mergedTable.Columns.Add("SERVER", typeof(string));

                DataTable consolidatedTable = new DataTable();
                consolidatedTable.Columns.Add("Extension", typeof(string));
                consolidatedTable.Columns.Add("TotalFiles", typeof(Int64));
                consolidatedTable.Columns.Add("TotalSize", typeof(decimal));
                consolidatedTable.Columns.Add("SERVER", typeof(string));

                foreach (DataTable table in ds.Tables)
                {
                    if (table.Rows.Count > 0)
                    {
                        mergedTable.Merge(table);
                    }
                    table.Dispose();
                }
                // Taking one more group than the limit shows whether the limit was exceeded. If
                // limit+1 groups come back, every row gets "-1" in the SERVER column, otherwise
                // "0". For a limit of 100, 101 groups mean "-1", and all 101 are written.
                int limit = RepCommon.ReportsCommon.ReportLimit(false);
                var results = mergedTable.AsEnumerable()
                    .GroupBy(row => row.Field<string>("Extension"))
                    .OrderByDescending(grp => grp.Sum(r => r.Field<decimal>("TotalSize")))
                    .Select(grp => new { ext = grp.Key, fileSum = grp.Sum(r => r.Field<Int64>("TotalFiles")), SizeSum = grp.Sum(r => r.Field<decimal>("TotalSize")), limitReached = "0" })
                    .Take(limit + 1);

                string limitReached = results.Count() == (limit + 1) ? "-1" : "0";

                foreach (var row in results)
                {
                    // The total size goes through DuplicateFilesOperation.GetFileSizeMB before it
                    // is stored.
                    consolidatedTable.Rows.Add(new object[] { row.ext, row.fileSum, DuplicateFilesOperation.GetFileSizeMB(row.SizeSum), limitReached });
                }

                // Reset removes the per-query tables and their schema, so the returned dataset
                // holds only the consolidated table.
                ds.Reset();
                ds.Tables.Add(consolidatedTable);
            }
            catch (Exception ex)
            {
                // On failure the dataset is neither reset nor given the consolidated table.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, ex.Message + "ConsolidateDataTablesForeachContentDB() StackTrace:" + ex.StackTrace, Traverse.TraverseTimingSwitch);
            }
        }


        /// <summary>
        /// Works like AddWebGuids, but adds a web only when Details1.isSiteAccessible returns true
        /// for currentUser, and does not check for duplicates. Subwebs are still visited when their
        /// parent is not added, and each is disposed after its subtree.
        /// </summary>
        public static void AddWebGuidsSecurityTrimmed(ref List<string> WebGuid, SPWeb web, string currentUser)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "AddWebGuidsSecurityTrimmed: " + web.Name + " | " + currentUser, Traverse.TraverseTimingSwitch);
            var isAccessible = Details1.isSiteAccessible(web, currentUser, true, null, false);
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "AddWebGuidsSecurityTrimmed: isAccessible" + (isAccessible ? "true" : "false"), Traverse.TraverseTimingSwitch);
            if (isAccessible)
            {
                WebGuid.Add(web.ID.ToString());
            }
            foreach (SPWeb subWeb in web.Webs)
            {
                try
                {
                    AddWebGuidsSecurityTrimmed(ref WebGuid, subWeb, currentUser);// add recursion when include all sub-webs was checked 
                }
                finally
                {
                    if (subWeb != null)
                        subWeb.Dispose();
                }
            }
        }


    }
}
