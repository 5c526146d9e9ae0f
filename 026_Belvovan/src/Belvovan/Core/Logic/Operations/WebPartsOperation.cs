/*
 * Builds the WEBPARTS report rows for one site. fillWebParts first scans the site's root-folder
 * files and visible document libraries within a size limit. It gathers every web part placed on
 * .aspx pages into a map from part type name to page URL: each page value holds the comma-joined
 * part titles, and sibling "_Hidden"/"_Closed" keys hold counts. It then writes one row per
 * matching Web Part Gallery item, expands it into one row per page through fillWebPartPages, and
 * removes that type from the map; leftover placed types get rows of their own. Name filters, the
 * closed/hidden-only flag and the web guid arrive through ProcessAuxilliary and also shape the SQL
 * built for cached report data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Reflection;
using System.Runtime;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;


using Belvovan.Datalayer;

using Belvovan.SPAccessCore;
using galsaRio.Logic;
using galsaRio.Reports;

using Belvovan;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.SPObjects;


namespace Belvovan.Core.Logic.Operations
{
    public class WebPartsOperation:OperationBase
    {

        public WebPartsOperation()
        {
            //The SiteCollection Operations here either are expected to process every site collection or do nothing
            AlwaysProcessSiteCollectionLive = false;
            //This has not yet been implemented for hosted and was not expected for WeParts
            ProcessCommonAux = false;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
        }


        //AUXILIARIES HANDLING
        internal List<string> lstWebParts = new List<string>();
        /// <summary>
        /// Substring filters matched against lowercased part names, while lstWebParts above holds
        /// exact names; when both lists are empty every part is reported.
        /// </summary>
        internal List<string> lstLikeParts = new List<string>();
        /// <summary>
        /// When true, isRowValuable keeps only rows with a Closed or Hidden value and GetSQL4Cached
        /// adds the matching numeric condition.
        /// </summary>
        internal bool ClosedHiddenOnly = false;
        internal string sWebParts = "";
        internal string sLikeParts = "";

        //If operation specific auxilliaries are passed as an array of strings, this is the handler.
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Expected layout: [0] comma-separated exact names, [1] comma-separated substrings,
            // [2] closed/hidden-only flag, optional [3] web guid; fewer than three entries throws
            // IndexOutOfRangeException. Entries are split on commas without trimming, so "a, b"
            // yields " b" with a leading space.
            sWebParts = sAuxilliary[0].ToLower();
            sLikeParts = sAuxilliary[1].ToLower();
            // The lists are appended to rather than replaced, so another call adds to the entries
            // already held.
            if (!string.IsNullOrEmpty(sWebParts)) lstWebParts.AddRange(sWebParts.ToLower().Split(','));
            if (!string.IsNullOrEmpty(sLikeParts)) lstLikeParts.AddRange(sLikeParts.ToLower().Split(','));
            // An unparsable value leaves ClosedHiddenOnly false, since TryParse writes false on
            // failure.
            bool.TryParse(sAuxilliary[2], out ClosedHiddenOnly);

            if(sAuxilliary.Length>3) {
                  trv.sWebGuid = sAuxilliary[3].ToLower();
            }
            return null;
        }

        //This method is used by the Timed Run and Local Run both
        public override void ProcessWebReports(ref DataRow workRow, IxcCPWeb spweb, bool include, ref bool blnContinue)
        {
            // The static method swaps rows internally but restores workRow to the incoming row
            // before returning, both on success and on error.
            fillWebParts(ref workRow, spweb, trv, lstWebParts, lstLikeParts);

        }

        //Taken from the original WebPartsReports
        //workRow is NextRow
        public static void fillWebParts(ref DataRow workRow, IxcCPWeb iWeb, galsaRio.Logic.Traverse trv, List<string> lstWebParts, List<string> lstLikeParts)
        {
            // Only CPWeb wrappers expose the SPWeb; any other IxcCPWeb produces no rows.
            CPWeb spweb = iWeb as CPWeb;
            if (spweb == null) return;
            SPWeb curWeb = spweb.GetWeb();

            DateTime startTime = DateTime.Now;
            List<string> alParts = new List<string>();
            // Kept so the caller's row can be handed back at the end; the rows created below go
            // into the table instead.
            DataRow old_workRow = workRow;

            // Null lists become empty ones, which IsPartIncluded treats as "include every part".
            if(lstLikeParts == null)  lstLikeParts = new List<string>();
            if(lstWebParts == null)   lstWebParts = new List<string>();


            // For WEBPARTSUSED addedone starts true, so even the first part renews the row before
            // writing and the incoming row is never filled; otherwise the first part is written
            // into the incoming row.
            bool addedone = (trv.sGOperationCode.CompareTo("WEBPARTSUSED") == 0);
            // Page is WEBPARTSUSED for internal use
            //Dictionary<PageURL, Titles and Hidden/Closed counts> --- pull all the pages, and then take out the ones that are in libraries and 
            //             known WebPart pages.
            Dictionary<string, Dictionary<string, string>> PartPages = new Dictionary<string, Dictionary<string, string>>();
            // Document libraries with more items than this are skipped. An empty WEBPAGESLIMIT
            // keeps 50, a non-numeric one falls back to 50, 0 removes the limit, and a negative
            // value skips every library because no ItemCount is at or below it.
            int numfiles = 50;

            string sNumFiles = CoreCommon.getAppSettings("WEBPAGESLIMIT");
            if (sNumFiles != "" && !int.TryParse(sNumFiles, out numfiles))
            {
                numfiles = 50;
            }
            try
            {
                // On hosted installations page scanning is skipped, so PartPages stays empty and
                // gallery items are reported with Page set to NONE.
                if (!SPAccessC.isHosted)
                {
                    if (curWeb.Files.Count > 0)
                    {
                        // Only files directly in the web's root folder, such as default.aspx;
                        // subfolders are not walked here.
                        foreach (SPFile file in curWeb.Files)
                        {

                            fillWebPartsBySPFile(file, ref PartPages, trv);

                        }
                    }

                    foreach (SPList splist in curWeb.Lists)
                    {

                        // Only visible document libraries, read through
                        // SPAccess.GetListItemsWithSPQuery; items that have no file are skipped.
                        if ((splist as SPDocumentLibrary) != null && !splist.Hidden)
                        {
                            if (numfiles == 0 || splist.ItemCount <= numfiles)
                            {
                                foreach (SPListItem item in SPAccess.GetListItemsWithSPQuery((SPDocumentLibrary)splist))
                                {
                                    SPFile file = item.File;
                                    if (file != null)
                                    {
                                        fillWebPartsBySPFile(file, ref PartPages, trv);
                                    }
                                }
                            }
                        }
                    }
                }

                // In discovery runs rows are written to the WEBPARTS row obtained from the
                // traverse, while old_workRow still points at the caller's row for restoring.
                if (trv.isDiscovery)
                {
                    old_workRow = workRow;
                    workRow = trv.GetWorkRow("WEBPARTS", workRow);
                }

                // Gallery items come from the site collection's root web, so every web of a
                // collection lists the same gallery parts; only the page usage differs per web.
                foreach (SPList lstsite in curWeb.Site.RootWeb.Lists)
                {

                    if (lstsite.BaseTemplate == SPListTemplateType.WebPartCatalog)
                    {
                        foreach (SPListItem item in SPAccess.GetListItemsWithSPQuery(lstsite))
                        {
                            // Lowercased to match the lowercased filter lists.
                            string nameoftheitem = item.Name.ToLower();

                            bool isIncludedByPartList = IsPartIncluded(lstWebParts, lstLikeParts, nameoftheitem);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "processing part " + item.Name, Traverse.TraverseDetailsSwitch);
                            // alParts keeps a gallery name from being reported twice.
                            if (isIncludedByPartList && !alParts.Contains(item.Name))
                            {
                                alParts.Add(item.Name);
                                if (addedone) workRow = trv.RenewRowSimple(workRow, SPLevel.WEB);
                                else addedone = true;
                                // A title failure is ignored; when the part is found on a page,
                                // fillWebPartPages overwrites Title with the page's part titles
                                // anyway.
                                try { workRow["Title"] = item.Title; }
                                catch { }
                                workRow["Name"] = item.Name;
                                try
                                {
                                    // A missing or unreadable author falls back to the system
                                    // account text, and LastAuthor below follows the same rule.
                                    if (item.File.Author != null)
                                        workRow["Author"] = item.File.Author.Name;
                                    else
                                        workRow["Author"] = xcAdminResources.SystemAccount;
                                }
                                catch { workRow["Author"] = xcAdminResources.SystemAccount; }
                                try
                                {
                                    if (item.File.ModifiedBy != null)
                                        workRow["LastAuthor"] = item.File.ModifiedBy.Name;
                                    else
                                        workRow["LastAuthor"] = xcAdminResources.SystemAccount;
                                }
                                catch { workRow["LastAuthor"] = xcAdminResources.SystemAccount; }
                                // Bytes to kilobytes with two decimals, e.g. 2560 bytes gives 2.5.
                                workRow["Size"] = Math.Round((((double)item.File.Length) / 1024), 2);
                                workRow["Created"] = item.File.TimeCreated;
                                workRow["Modified"] = item.File.TimeLastModified;
                                workRow["Folder"] = GetFileCatalog(item.File);
                                workRow["ListID"] = item.ID.ToString();

                                //Grab all the pages where this web part is in use
                                string sWebPartTypeName = Common.xc2string(item.File.Properties["WebPartTypeName"]);                    //NOt a standard prop
                                // Pages are keyed by the runtime type name recorded in
                                // fillWebPartsBySPFile, so a gallery item only gets page rows when
                                // its WebPartTypeName equals that type name.
                                fillWebPartPages(sWebPartTypeName, PartPages, ref workRow, trv);
                                // Removing the type keeps the loop below from reporting the same
                                // placements a second time without gallery details.
                                PartPages.Remove(sWebPartTypeName);
                            }

                        }
                    }

                }

                //All the ones where they are being placement in a page...not just the 'lists' of Web Part Gallery
                foreach (string wp in PartPages.Keys)
                {
                    // Types placed on pages with no matching gallery item are reported under their
                    // type name with placeholder size, dates, authors and folder; the filters are
                    // tested against this lowercased type name, not a gallery file name.
                    string tag = wp;
                    string tagname = tag.ToLower();
                    if (IsPartIncluded(lstWebParts, lstLikeParts, tagname))
                    {

                        if (addedone) workRow = trv.RenewRowSimple(workRow, SPLevel.WEB);
                        else addedone = true;
                        workRow["Name"] = tag;
                        workRow["Size"] = 0d;
                        workRow["Created"] = DateTime.Parse("01/01/1900");
                        workRow["Modified"] = DateTime.Parse("01/01/1900");
                        workRow["Author"] = xcAdminResources.NOTAVAIL;
                        workRow["LastAuthor"] = xcAdminResources.NOTAVAIL;
                        workRow["Folder"] = "N/A";
                        //Grab all the pages where this web part is in use
                        fillWebPartPages(wp, PartPages, ref workRow, trv);

                    }
                }
                // The row filled last is left unadded by fillWebPartPages, so it is added here
                // when still detached and accepted by trv.isRowValuable; an incoming row that was
                // never filled has no Name.
                if ((workRow.RowState == DataRowState.Detached) && trv.isRowValuable(workRow)) workRow.Table.Rows.Add(workRow);
                // Hands the caller back its own row rather than the last row created here.
                workRow = old_workRow;
                LoggingUtil.WriteEndTime(ref startTime, TraceLevel.Verbose, "fillWebParts", Traverse.TraverseDetailsSwitch);
            }
            catch (Exception Ex)
            {
                // On any failure the caller's row is restored and the error goes to the traverse;
                // rows already added stay in the table.
                workRow = old_workRow;
                trv.ProcessException(Ex, "Error creating WEBPARTS records for site " + curWeb.Url);
            }
        }

        /// <summary>
        /// Both lists empty gives true; an exact match in lstWebParts wins, otherwise any substring
        /// from lstLikeParts includes the part, and a miss against whichever lists are set gives
        /// false. E.g. likes ["content"] with "contenteditor.dwp" gives true; names ["a.dwp"], no
        /// likes, with "b.dwp" gives false.
        /// </summary>
        private static bool IsPartIncluded(List<string> lstWebParts, List<string> lstLikeParts, string itemname)
        {
            bool isIncludedByPartList = true;
            if (lstWebParts.Count > 0)
            {
                isIncludedByPartList = lstWebParts.Contains(itemname);
                if (isIncludedByPartList) return true;
            }
            if (lstLikeParts.Count > 0)
            {
                foreach (string item in lstLikeParts)
                {
                    isIncludedByPartList = itemname.Contains(item);
                    if (isIncludedByPartList) return true;
                }
            }
            return isIncludedByPartList;
        }

        //Count the hidden & closed parts in each item.   Will also be pulling the gallary parts off the Closed-hidden and OnPage lists
        //        \iterating through files is not recursive, so only looking a file.Limited will find the Galleryparts
        protected static void fillWebPartsBySPFile(SPFile file, ref Dictionary<string, Dictionary<string, string>> hshParts, Traverse trv)
        {
            // Only URLs ending in aspx (any case) are inspected; if the part manager cannot be
            // opened or read, the page is skipped silently, keeping whatever parts were recorded
            // before the failure.
            if ((file.Url != null) && (file.Url.ToLower().EndsWith("aspx")))
            {
                try
                {
                    // Shared scope reads the page's shared layout, not any user's personalization.
                    using (var part_manager = file.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
                    {
                        if (part_manager != null)
                        {
                            foreach (System.Web.UI.WebControls.WebParts.WebPart spwebpart in part_manager.WebParts)
                            {
                                string sType = "";
                                string sTitle = "";
                                // A part whose type cannot be loaded appears as an ErrorWebPart;
                                // reflection reads its RepresentedWebPartType to get the intended
                                // type, whose short name becomes the title. If that throws or
                                // yields an empty string, the ErrorWebPart's own type and title
                                // are used.
                                if (spwebpart.GetType().ToString().ToLower().Contains("microsoft.sharepoint.webpartpages.errorwebpart"))
                                {
                                    try
                                    {
                                        Type tt = spwebpart.GetType();
                                        if (tt != null)
                                        {
                                            System.Reflection.PropertyInfo pi = tt.GetProperty("RepresentedWebPartType");
                                            sType = pi.GetValue(spwebpart, null).ToString();
                                            sTitle = (pi.GetValue(spwebpart, null) as Type).Name;
                                        }
                                    }
                                    catch { sType = spwebpart.GetType().ToString(); sTitle = spwebpart.Title; }
                                    if (string.IsNullOrEmpty(sType))
                                    {
                                        sType = spwebpart.GetType().ToString();
                                        sTitle = spwebpart.Title;
                                    }
                                }
                                else
                                {
                                    sType = spwebpart.GetType().ToString();
                                    sTitle = spwebpart.Title;
                                }

                                // Closed and hidden markers are appended to the title in
                                // parentheses, using discovery or admin resource text depending on
                                // the run.
                                if (spwebpart.IsClosed)
                                {
                                    //setting this for Local Run here
                                    sTitle += "(" + (trv.isDiscovery ? xcDiscoveryResources.CLOSED : xcAdminResources.CLOSED) + ")";
                                }
                                if (spwebpart.Hidden)
                                {
                                    sTitle += "(" + (trv.isDiscovery ? xcDiscoveryResources.Hidden : xcAdminResources.Hidden) + ")";
                                }

                                // lstPages maps a page URL to the comma-joined titles of this
                                // type's parts on that page, plus URL+"_Hidden" and URL+"_Closed"
                                // keys holding counts. E.g. two hidden parts A and B of one type
                                // on default.aspx give "default.aspx" -> both titles with the
                                // hidden marker, and "default.aspx_Hidden" -> "2".
                                Dictionary<string, string> lstPages = null;
                                if (hshParts.ContainsKey(sType))
                                {
                                    lstPages = hshParts[sType];
                                }
                                if (lstPages == null)
                                {
                                    lstPages = new Dictionary<string, string>();
                                }
                                if (!lstPages.ContainsKey(file.Url))
                                {
                                    lstPages.Add(file.Url, sTitle);
                                }
                                else
                                {
                                    lstPages[file.Url] = lstPages[file.Url] + "," + sTitle;
                                }
                                if (spwebpart.Hidden)
                                {
                                    string pageHiddenKey = file.Url + "_Hidden";
                                    AddClosedOrHiddenCount(lstPages, pageHiddenKey);
                                }
                                if (spwebpart.IsClosed)
                                {
                                    string pageClosedKey = file.Url + "_Closed";
                                    AddClosedOrHiddenCount(lstPages, pageClosedKey);
                                }
                                // The dictionary is stored back under the type key; for an
                                // existing key it is the same instance.
                                if (hshParts.ContainsKey(sType))
                                {
                                    hshParts[sType] = lstPages;
                                }
                                else
                                {
                                    hshParts.Add(sType, lstPages);
                                }
                            }
                            // The SPWeb behind a SPLimitedWebPartManager is disposed separately,
                            // as SharePoint's dispose guidance requires; disposing the manager
                            // does not release it.
                            part_manager.Web.Dispose();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes one row per page that holds the given type. The first page goes into the current
        /// row; each further page adds the current row to the table if valuable and continues in a
        /// column-by-column copy, so gallery details repeat on every page row. The last row stays
        /// unadded in workRow for the caller, and Page stays NONE when the type was never found on
        /// a page.
        /// </summary>
        internal static void fillWebPartPages(string sPartType, Dictionary<string, Dictionary<string, string>> hshParts, ref DataRow workRow, Traverse trv)
        {
            Dictionary<string, string> lstPages = null;

            workRow["Page"] = "NONE";
            if (hshParts.ContainsKey(sPartType))
                lstPages = hshParts[sPartType];
            if (lstPages != null)
            {
                int i = 0;
                foreach (string sPageURL in lstPages.Keys)
                {
                    // Count keys are skipped here; FillClosedOrHiddenCount reads them for the page
                    // they belong to.
                    if (sPageURL.EndsWith("_Closed") || sPageURL.EndsWith("_Hidden"))
                    {
                    }
                    else
                    {
                        if (i > 0)
                        {
                            DataTable dt = workRow.Table;
                            if (trv.isRowValuable(workRow)) dt.Rows.Add(workRow);
                            DataRow dr = workRow.Table.NewRow();
                            for (int j = 0; j < workRow.ItemArray.Length; j++)
                            {
                                dr[dt.Columns[j]] = workRow[dt.Columns[j]];
                            }
                            workRow = dr;
                        }
                        workRow["Page"] = sPageURL;
                        // The page's part titles, with their closed/hidden markers, replace the
                        // gallery title.
                        workRow["Title"] = lstPages[sPageURL];
                        // A count is written only when the page has that key; otherwise the column
                        // keeps whatever the copied row held.
                        FillClosedOrHiddenCount(workRow, lstPages, sPageURL, "Hidden");
                        FillClosedOrHiddenCount(workRow, lstPages, sPageURL, "Closed");
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Parent path of the file URL, e.g. "_catalogs/wp/a.webpart" gives "_catalogs/wp"; a URL
        /// with no slash, or only a leading one, gives "/".
        /// </summary>
        internal static string GetFileCatalog(SPFile file)
        {
            int nud = file.Url.LastIndexOf("/");
            if (nud <= 0)
            {
                return "/";
            }
            return file.Url.Substring(0, nud);
        }

        //We also need to swallow the WebPartPageALL row we don't need
        internal override bool isRowValuable(DataRow workRow)
        {
            // A row is kept only when it has a Name, when WEBPARTSUSED rows point at a real page
            // rather than NONE, and when closed/hidden-only mode finds a Closed or Hidden value;
            // unset cells hold DBNull, whose ToString is empty.
            return ((Common.xc2string(workRow["Name"]) != "")
                        && ((trv.sGOperationCode != "WEBPARTSUSED") || (workRow["Page"].ToString() != "NONE"))
                        && (!ClosedHiddenOnly || workRow["Closed"].ToString() != "" || workRow["Hidden"].ToString() != ""));
        }

        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            // The filters below start with AND, so the GET_WEBPARTS text must already contain a
            // WHERE clause; part names are bound as parameters.
            sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_WEBPARTS", null));
            hshParm.Add("@Closed", xcAdminResources.CLOSED);
            hshParm.Add("@Hidden", xcAdminResources.Hidden);
            string AndOr = " AND (";
            // E.g. names ["a","b"] and likes ["c"] append " AND  ( NAME IN ( @WebPart0, @WebPart1)
            // OR NAME Like @LikePart0)".
            if (lstWebParts.Count > 0)
            {
                StringBuilder sbInParams = new StringBuilder(500);
                int iPart = 0;
                foreach (string str in lstWebParts)
                {
                    string sParm = "@WebPart" + iPart++;
                    hshParm[sParm] = str;
                    sbInParams.Append(", " + sParm);
                }
                // Substring(1) drops the leading comma of the parameter list.
                sb.Append(" AND  ( NAME IN (" + sbInParams.ToString().Substring(1) + ")");
                AndOr = " OR";
            }
            // Like patterns are wrapped in %, mirroring IsPartIncluded's substring test; with no
            // exact names the first pattern opens the group with " AND (".
            if (lstLikeParts.Count > 0)
            {
                int iLike = 0;
                foreach (string str in lstLikeParts)
                {
                    string sParm = "@LikePart" + iLike++;
                    hshParm[sParm] = "%" + str + "%";
                    sb.Append(AndOr + " NAME Like " + sParm);
                    AndOr = " OR";
                }
            }
            // The group is closed only when one of the two branches opened it.
            if ((lstWebParts.Count > 0) || (lstLikeParts.Count > 0))
            {
                sb.Append(")");
            }
            if (trv.sGOperationCode == "WEBPARTSUSED")
            {
                sb.Append(" AND PAGE<>'NONE' ");
            }
            if (ClosedHiddenOnly)
            {
                // Here Closed and Hidden are compared as numbers, while isRowValuable only tests
                // them for being non-empty.
                sb.Append(" AND (WEBPARTS.Closed> 0 or WEBPARTS.Hidden>0) ");
            }
            sb.Append(" ORDER BY WEBPARTS.Page Desc");
        }


        public override void ProcessCachedReportData(ref DataTable dt)
        {
            ReportsCommon.PrependFarmName(ref dt, trv);
        }

        /// <summary>
        /// Reads the count stored under page + "_" + column, e.g. "default.aspx_Hidden", into that
        /// column; a missing or non-numeric value leaves the column unchanged.
        /// </summary>
        private static void FillClosedOrHiddenCount(DataRow workRow, Dictionary<string, string> lstPages, string key, string colName)
        {
            int i = 0;
            string s = key + "_" + colName;
            if (lstPages.ContainsKey(s) && int.TryParse(lstPages[s], out i))
            {
                workRow[colName] = i;
            }
        }

        /// <summary>
        /// Increments the string counter under key, starting at "1"; a non-numeric stored value
        /// restarts the count at "1".
        /// </summary>
        private static void AddClosedOrHiddenCount(Dictionary<string, string> lst, string key)
        {
            if (!lst.ContainsKey(key))
            {
                lst.Add(key, "1");
                return;
            }
            else
            {
                string s = lst[key];
                int i = 0;
                if (!int.TryParse(s, out i))
                {
                    i = 0;
                }
                lst[key] = (i + 1).ToString();
            }
        }
    }
}
