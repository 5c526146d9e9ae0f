/*
 * Builds rows for a farm hierarchy permissions report covering webs, lists and, when enabled,
 * folders and list items. Each row gets a display title, a flag for unique permissions and a
 * per-list sort number. ProcessAuxilliary stores the report options in static fields shared by
 * every instance, so it has to run before the item processing and post-processing that read them.
 * The base traversal hands rows to the per-web, per-list and per-item overrides, while cached runs
 * load rows through GetSQL4Cached and reshape titles in ProcessCachedReportData.
 * PostProcessReportData runs last and, unless unique-only display is switched off, keeps only the
 * rows marked for display.
 */
using System.Collections.Generic;
using System.Data;
using Belvovan.CommonCore; using Belvovan.Datalayer; using Belvovan.Lib;
using Belvovan.CPCommon; using Belvovan.SPAccessCore;
using Belvovan.SPObjects; 
using System;
using System.Text;
using System.Linq;

using Microsoft.SharePoint;
using galsaRio.Logic; 

namespace Belvovan.Core.Logic.Operations
{
    public class FarmHierarchyOperation : PermissionsOperationBase
    {
        static string IncludeLists = "";
        static string DisplayURLs = "";
        static string DisplayUnique = "";
        static string IncludeFoldersItems = "";
        /// <summary>
        /// Running item counter written to SORTITEM. ProcessListReport resets it to zero and each
        /// item row pre-increments it, so the items of one list are numbered 1, 2, 3 in the order
        /// they are processed.
        /// </summary>
        static int SortItem = 0;

        /// <summary>
        /// Starts as a site-level report with child sites added for processing. List and item
        /// permission processing stay off until ProcessAuxilliary turns them on.
        /// </summary>
        public FarmHierarchyOperation() : base()
        {
            ProcessItems = false;
            ProcessLists = false;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            AlwaysProcessSiteCollectionLive = false;
            AddChildSites4Processing = true;
            ProcessItemsPermissions = false;
        }

        /// <summary>
        /// Reads four positional options: include lists, display URLs, display unique and include
        /// folders/items; an array shorter than four throws. Values are compared case-insensitively
        /// with "true", and the flags are only ever switched on here, never back off. Returns null.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            IncludeLists = sAuxilliary[0];
            DisplayURLs = sAuxilliary[1];
            DisplayUnique = sAuxilliary[2];
            IncludeFoldersItems = sAuxilliary[3];

            if (IncludeFoldersItems.ToLower() == "true")
            {
                ProcessItemsPermissions = true;
            }

            if (IncludeLists.ToLower() == "true")
            {
                ProcessLists = true;
            }
            return null;
        }

        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            xcDataManager dManager = trv.DBManager;
            sb.Append(dManager.getSQL("SQL_Reports", "GET_FARMHIERARCHY", null));
        }



        /// <summary>
        /// Additions[0] carries the row to fill. It is renewed at item level, filled, added to its
        /// own table and written back to Additions[0] for the caller. Any exception is traced, and
        /// the item then gets no row.
        /// </summary>
        public override void ProcessListItemPermissionsDelegate(IxcCPListItem spListItem, IxcCPUser iUser, Traverse trv, List<object> Additions)
        {     
            try
            {
                DataRow itemRow = Additions[0] as DataRow;
                if (DisplayUnique.ToLower() == "true")
                {
                    // With unique-only display, items that inherit permissions add no row at all.
                    if (!spListItem.HasUniqueRoleAssignments) return;
                }

                itemRow = trv.RenewRow(itemRow, SPLevel.ITEM);

                itemRow["LEVEL"] = SPLevel.ITEM.ToString();
                itemRow["ITEMID"] = spListItem.Id.ToString();
                
                string folder = spListItem.Url.TrimStart('/').TrimEnd('/');
                // The parent path is the URL up to its last slash. For example, "/Docs/Sub/a.txt"
                // trims to "Docs/Sub/a.txt" and becomes "Docs/Sub". A URL with no slash makes
                // Remove(-1) throw, and the outer catch then skips the item.
                folder = folder.Remove(folder.LastIndexOf('/'));
                itemRow["PARENTFOLDER"] = folder;

                if (spListItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
                {
                    itemRow["LEVEL"] = "FOLDER";
                    itemRow["FOLDERNAME"] = spListItem.Folder.Name;
                    itemRow["ITEMNAME"] = spListItem.Title;
                    
                    string itemUrl = spListItem.Url != null ? spListItem.Url.ToString() : spListItem.Folder.Name;
                    // Cuts a folder URL back to its parent, so "Docs/Folder1" becomes "Docs". A
                    // slash only at position 0, or no slash at all, leaves the URL whole.
                    int index = itemUrl.LastIndexOf('/') > 0 ? itemUrl.LastIndexOf('/') : itemUrl.Length;
                    if(index < itemUrl.Length) itemUrl = itemUrl.Remove(index);

                    itemRow["ITEMURL"] = itemUrl;
                    if (spListItem.Folder != null)
                    {
                        // For folders, the parent folder's URL replaces the path derived from the
                        // trimmed URL above.
                        itemRow["PARENTFOLDER"] = spListItem.Folder.GetParentFolder().URL;
                    }
                }
                else
                {
                    // Under the client object model, settings-list items are named by their
                    // Parameter_x0020_Name field. If reading that field throws, the name falls
                    // back to the title.
                    if (SPAccessC.isClientOM && spListItem.ParentList.Title == "ControlPoint Settings")
                    {
                        string key = spListItem.Title;
                        try { 
                            key = SPAccessC.GetFieldValue(spListItem, "Parameter_x0020_Name");
                        }
                        catch(Exception ex) { LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetItems FarmHierarchyOperation exception: " + ex.ToString(), Traverse.TraverseTimingSwitch); }

                        itemRow["ITEMNAME"] = key;
                    }
                    else
                    {
                        string itemName = Common.GetDisplayName(spListItem, false);

                        if (string.IsNullOrEmpty(itemName)) itemName = spListItem.Title;

                        // Keeps only the part after the last slash, so "a/b/c.txt" becomes
                        // "c.txt". With no slash the index is -1 and Remove(0, 0) changes nothing;
                        // a trailing slash leaves the name whole.
                        int index = itemName.LastIndexOf('/');
                        if (index < itemName.Length && !itemName.EndsWith("/"))
                        {
                            itemName = itemName.Remove(0, index + 1);
                        }
                        itemRow["ITEMNAME"] = itemName;
                    }
                    itemRow["ITEMURL"] = spListItem.Url != null ? spListItem.Url.ToString() : "";
                }
                itemRow["NORMALIZEDTITLE"] = spListItem.ParentList.ParentWeb.Title.ToString();
                //Add additional column if not already existing
                if (!itemRow.Table.Columns.Contains("ISSECURITYUNIQUE"))
                {
                    // Item rows come from a table that may lack this column, so it is added on
                    // first use before being set.
                    itemRow.Table.Columns.Add(new DataColumn("ISSECURITYUNIQUE", typeof(string)));
                }
                itemRow["ISSECURITYUNIQUE"] = spListItem.HasUniqueRoleAssignments ? "1" : "0";
                itemRow["SORTITEM"] = ++SortItem;
                itemRow.Table.Rows.Add(itemRow);

                Additions[0] = itemRow;
            }
            catch (Exception ex) { LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetItems FarmHierarchyOperation exception: " + ex.ToString(), Traverse.TraverseTimingSwitch); }
        }

        /// <summary>
        /// Runs once per list; zeroing SortItem here restarts item numbering for each list.
        /// </summary>
        public override void ProcessListReport(SPList list, ref DataRow workRow)
        {
            string listUrl = list.DefaultViewUrl;
            workRow["LISTURL"] = SPAccessC.GetAlternateUrlForWorkingZone(list, string.Empty);
            workRow["NORMALIZEDTITLE"] = list.ParentWeb.Title.ToString();
            SortItem = 0;
        }

        /// <summary>
        /// Server object model overload. It and the overload below make sure the report columns
        /// exist before writing the web's uniqueness flag and title.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            AddExtraColumns(workRow.Table);
            workRow["ISSECURITYUNIQUE"] = spweb.HasUniqueRoleAssignments ? "1" : "0";
            workRow["NORMALIZEDTITLE"] = spweb.Title.ToString();
        }

        public override void ProcessWebReports(ref DataRow workRow, IxcCPWeb iWeb, bool include, ref bool blnContinue)
        {
            AddExtraColumns(workRow.Table);
            workRow["ISSECURITYUNIQUE"] = iWeb.HasUniqueRoleAssignments ? "1" : "0";
            workRow["NORMALIZEDTITLE"] = iWeb.Title.ToString();
        }

        /// <summary>
        /// Adds each missing report column as a string column. Columns already present are left
        /// untouched whatever their type, so repeated calls are harmless.
        /// </summary>
        private static void AddExtraColumns(DataTable dt)
        {
            string[] aColumns = { "Title", "Unique", "Items", "LISTGUID", "LEVEL", "ITEMID", "LISTNAME","Img","NORMALIZEDTITLE", 
                              "LISTURL",  "DOCURL", "URL", "ITEMNAME", "USER", "SORTITEM", "UNIQUEITEMS","ITEMURL",
                              "ISSECURITYUNIQUE","PARENTFOLDER","FOLDERNAME"
                            }; 
            foreach (string colname in aColumns)
            {
                if (!dt.Columns.Contains(colname))
                    dt.Columns.Add(new DataColumn(colname, typeof(string)));
            }
        }


        /// <summary>
        /// Normalizes cached rows, where SLEVEL gives the depth and WEB the indented web name. An
        /// exception is traced and stops processing of the remaining rows.
        /// </summary>
        public override void ProcessCachedReportData(ref DataTable dt)
        {
            try 
            {
                //Add additional columns to be processed
                AddExtraColumns(dt);

                int nDeep;
                string webName = string.Empty;
                foreach (DataRow workRow in dt.Rows)
                {
                    nDeep = 0;
                    if (!string.IsNullOrEmpty(workRow["SLEVEL"].ToString()))
                        nDeep = Convert.ToInt32(workRow["SLEVEL"].ToString());

                    webName = workRow["WEB"].ToString();

                    // Indentation removal: SLEVEL 3 gives nDeep 2, so a name starting with '.'
                    // loses its first 8 characters. SLEVEL 2 or less leaves the name unchanged. A
                    // name shorter than nDeep*4 throws.
                    if (nDeep > 0) nDeep--;
                    if (webName.IndexOf('.') == 0
                        && nDeep > 1)
                        webName = webName.Substring(nDeep * 4, webName.Length - nDeep * 4);

                    workRow["NORMALIZEDTITLE"] = webName;
                    workRow["LISTNAME"] = string.Empty;
                }
            }
            catch (Exception ex) { LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "ProcessedCachedReportData FarmHierarchyOperation exception: " + ex.ToString(), Traverse.TraverseTimingSwitch); }
        }

        /// <summary>
        /// Unless DisplayUnique is "false", filters the table down to rows marked for display. The
        /// table must already have ISSECURITYUNIQUE and DEPTH columns and no DISPLAY column,
        /// otherwise this throws.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            if (DisplayUnique.ToLower() == "false") return;
            bool boolUnique = false;
            bool boolLevel = false;

            if (dt.Columns.Contains("UNIQUE")) boolUnique = true;
            if (dt.Columns.Contains("LEVEL")) boolLevel = true;

            dt.Columns.Add(new DataColumn("DISPLAY", typeof(string)));
            // The copy holds all rows while dt is cleared. Marked rows are then imported back, so
            // dt keeps its schema, including DISPLAY.
            DataTable cloned = dt.Copy();
            dt.Clear();
            int rowCount = cloned.Rows.Count;
            for (int index = 0; index < rowCount; index++)
            {
                DataRow row = cloned.Rows[index];
               
                string strUnique = "";
                string strLevel = "";

                if (boolUnique) strUnique = row["UNIQUE"].ToString().ToUpper();
                if (boolLevel) strLevel = row["LEVEL"].ToString().ToUpper();
                string strSecureU = row["ISSECURITYUNIQUE"].ToString().ToUpper();
                string strDepth = row["DEPTH"].ToString().ToUpper();
                //This is a list item and the unique flag is set
                if (strLevel == "ITEM" && strSecureU == "1")
                {
                    row["DISPLAY"] = "1";
                }
                else if (strLevel == "LIST" && strUnique == "TRUE")
                {
                    row["DISPLAY"] = "1";
                }
                else if (strLevel == "" || strLevel == "WEB") 
                {
                    // Webs, and rows with no level, are shown when they are unique or at the top
                    // depth (empty or "1"). FOLDER rows, and rows that fail every test, get no
                    // mark and are dropped.
                    if (strSecureU == "1" || strDepth == "" || strDepth == "1")
                        row["DISPLAY"] = "1";
                }
            }
            //Import only the rows we need
            foreach (DataRow row in cloned.Rows)
            {
                // "Display" finds the DISPLAY column because DataRow lookup by column name is
                // case-insensitive. Unmarked rows hold DBNull, whose text is empty, so they are
                // skipped.
                if (!string.IsNullOrEmpty(row["Display"].ToString())
                    && (string)row["Display"] == "1")
                    dt.ImportRow(row);
            }
            cloned.Clear();
        }

        /// <summary>
        /// Every row is kept.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return true;
        }

    }
}
