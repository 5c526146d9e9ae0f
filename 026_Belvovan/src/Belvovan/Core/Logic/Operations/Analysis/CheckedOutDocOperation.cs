/*
 * Reports documents that are checked out in SharePoint site collections, one report row per file.
 * ProcessAuxilliary parses the option strings into filter fields, and it must run before
 * ProcessSiteCollectionReport because every later check reads those fields. For each site
 * collection, the selections are split into two groups. Selections at site-collection or web level
 * without drafts use one cross-list SPSiteDataQuery per selection. Every other selection is walked
 * library by library with SPQuery and, optionally, the library's CheckedOutFiles collection. Both
 * paths end in the PopulateDataInWorkRow overloads, which apply the user, date, name and extension
 * filters and append the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System.Web.UI.WebControls;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using System.Linq;
using System.Web;
using System.IO;
using galsaRio.Logic;
using galsaRio.Reports;


namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Holds the per-instance filter state filled by ProcessAuxilliary and reused for every site
    /// collection this instance processes.
    /// </summary>
    public class CheckedOutDocOperation : OperationBase
    {
        /// <summary>
        /// docs and webURLs are only handed to SPAccess.FindWebByURL; they live as long as the
        /// instance, so anything that method stores in them carries over between rows and site
        /// collections.
        /// </summary>
        private Dictionary<string, string> docs = new Dictionary<string, string>();
        private Dictionary<string, string> webURLs = new Dictionary<string, string>();
        /// <summary>
        /// Filled by SeparateWildCardPatterns with user entries that contain exactly one '*';
        /// isUserExcluded consults it.
        /// </summary>
        private List<string> userWildcards = new List<string>();
        /// <summary>
        /// An empty start date disables the date filter entirely, even when an end date is set.
        /// </summary>
        private String startDate = "";
        private String endDate = "";
        /// <summary>
        /// When true, every selection goes to the per-library SPQuery path and the library's
        /// CheckedOutFiles are reported as drafts.
        /// </summary>
        private bool includeDrafts;
        /// <summary>
        /// Compared with the full file name including the extension, using List.Contains, so the
        /// match is exact and case-sensitive.
        /// </summary>
        private List<string> excludeFiles = new List<string>();
        /// <summary>
        /// Lower-case extensions without the dot; a list holding a single empty string means every
        /// extension is accepted.
        /// </summary>
        private List<string> includeFileExtensions = new List<string>();
        /// <summary>
        /// Stored lower-case and matched as a substring of the file name without its extension.
        /// </summary>
        private string fileNamePattern = string.Empty;

        public CheckedOutDocOperation()
        {

        }

        /// <summary>
        /// Adds "UserName" to the UserColumNames list inherited from the base class.
        /// </summary>
        protected override void InitProps()
        {
            UserColumNames.Add("UserName");
        }

        /// <summary>
        /// Reads options by position: 0 user list, 1 and 2 the user profile property name and
        /// value, 3 includeDrafts, 5 and 6 start and end dates, 7 extensions, 8 excluded names, 9
        /// name pattern. Returns the non-wildcard users, or null.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            var inputFileExtTypes = string.Empty;
            var inputExcludeFiles = string.Empty;
            // A null array returns before any field is touched, so all filters keep their
            // defaults.
            if (sAuxilliary == null)
            {
                return null;
            }
            if (sAuxilliary.Length > 1)
            {
                userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[1]);
            }
            if (sAuxilliary.Length > 2)
            {
                userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[2]);
            }
            if (sAuxilliary.Length > 3)
            {
                // Boolean.Parse accepts only true or false in any letter case; other text throws
                // out of this method, because this part is not inside the try block.
                this.includeDrafts = Boolean.Parse(CoreCommon.xc2string(sAuxilliary[3]));
            }
            if (sAuxilliary.Length > 5)
            {
                this.startDate = CoreCommon.xc2string(sAuxilliary[5]);
            }
            if (sAuxilliary.Length > 6)
            {
                this.endDate = CoreCommon.xc2string(sAuxilliary[6]);
            }
            if (sAuxilliary.Length > 7)
            {
                inputFileExtTypes = CoreCommon.xc2string(sAuxilliary[7]);
            }
            if (sAuxilliary.Length > 8)
            {
                inputExcludeFiles = CoreCommon.xc2string(sAuxilliary[8]);
            }
            if (sAuxilliary.Length > 9)
            {
                this.fileNamePattern = CoreCommon.xc2string(sAuxilliary[9]).ToLower();
            }

            // Example "*.DOCX,pdf,All" gives ["docx","pdf",""]. For "*.DOCX" the last dot is at
            // index 1, leaving "DOCX", then "docx". "pdf" has no dot, so index -1 keeps it whole.
            // "All" becomes "all", which maps to "". An absent position 7 splits to [""], the
            // single-empty "all extensions" case. Spaces are not trimmed.
            this.includeFileExtensions = (inputFileExtTypes.Split(',')).ToList();
            for (int extIndex = 0; extIndex < includeFileExtensions.Count; extIndex++)
            {
                var ext = includeFileExtensions[extIndex];
                var ind = ext.LastIndexOf('.');
                ext = ext.Substring(ind + 1).ToLower();
                includeFileExtensions[extIndex] = (ext != "All".ToLower()) ? ext : string.Empty;
            }

            //parse file names to exclude
            string[] excludeFileNames = inputExcludeFiles.Split(',');
            // Split always yields at least one entry, so this test hinges on the first entry:
            // "none" in any case leaves excludeFiles unchanged. An empty input gives [""] and is
            // taken as a list of names.
            if (excludeFileNames.Count() > 0 && excludeFileNames[0].ToLower() != "none")
            {
                var fileNamesFromXML = new List<string>();
                try
                {
                    // "all" loads a predefined name list from XML, choosing the 2010 file when the
                    // SharePoint version is newer than SPV12.
                    if (excludeFileNames[0].ToLower() == "all".ToLower())
                    {
                        if (VersionCompatible.VersionNumber > SPVersion.SPV12)
                        {
                            DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2010.xml", false, ref fileNamesFromXML);
                        }
                        else
                        {
                            DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2007.xml", false, ref fileNamesFromXML);
                        }
                    // The loaded list replaces any exclusions set earlier on this instance.
                    excludeFiles = fileNamesFromXML;
                    }
                    else
                    {
                        excludeFiles = excludeFileNames.ToList();
                    }                    
                }
                catch { }
            }

            // Users are separated by ';' and lowered. Example "dom\ann;dom\b*;x*y*" leaves users
            // ["dom\ann","x*y*"] and moves "dom\b*" into userWildcards; "x*y*" has two stars, so
            // it stays as a literal name.
            if (sAuxilliary[0] != null && sAuxilliary[0] != "")
            {
                List<string> users = new List<string>();
                users.AddRange(sAuxilliary[0].ToLower().Split(new char[] { ';' }));
                SeparateWildCardPatterns(ref users, ref userWildcards);
                return users;

            }
            // A null or empty user entry returns no list.
            return null;
        }

        /// <summary>
        /// Moves patterns into wildCardUsers in a second loop, because removing from users inside
        /// the first foreach would invalidate the enumerator. Because it appends to the field,
        /// repeated calls on one instance add more patterns. Duplicate patterns are each added and
        /// each removed.
        /// </summary>
        private void SeparateWildCardPatterns(ref List<string> users, ref List<string> wildCardUsers)
        {
            if (users.Count == 0)
            {
                return;
            }

            foreach (string user in users)
            {
                if (user.Contains('*') && (user.IndexOf('*') == user.LastIndexOf('*')))
                {
                    wildCardUsers.Add(user);
                }
            }

            foreach (string wildCardUser in wildCardUsers)
            {
                users.Remove(wildCardUser);
            }
        }

        /// <summary>
        /// Splits the selections between the two query paths and adds matching checkouts to the
        /// report. Any exception stops the rest of this site collection and is reported as an error
        /// of the traversal; the method still returns true.
        /// </summary>
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            try
            {
                List<PTTreeNode> selForSPSiteDataQuery, selForSPQuery;
                // Both lists are always created, possibly empty, before either query path runs.
                DivideSelectionIntoTwoLists(spSiteColl, out selForSPSiteDataQuery, out selForSPQuery);

                if (selForSPSiteDataQuery.Count > 0)
                {
                    foreach (PTTreeNode selection in selForSPSiteDataQuery)
                    {
                        // trv.lstAux is passed on as the user filter list for both paths.
                        PopulateDataUsingSPSiteDataQuery(spSiteColl, selection, trv.lstAux, ref workRow);
                    }
                }

                if (selForSPQuery.Count > 0)
                {
                    foreach (PTTreeNode selection in selForSPQuery)
                    {
                        PopulateDataUsingSPQuery(spSiteColl, selection, trv.lstAux, ref workRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first exception skips all remaining selections of this site collection,
                // including the SPQuery ones.
                trv.ProcessException(ex, "Error reporting checked out documents of site collection " + spSiteColl.Url);
            }

            return true;
        }

        /// <summary>
        /// Selections ranked below 3 apply to every site collection; selections ranked 3 or more
        /// count only when their SITEGUID is this site collection. Without drafts, ranks below 5 go
        /// to the SPSiteDataQuery list and higher ranks go to SPQuery. With drafts, everything goes
        /// to SPQuery, since CheckedOutFiles is read per library.
        /// </summary>
        private void DivideSelectionIntoTwoLists(SPSite spSiteColl, out List<PTTreeNode> selForSPSiteDataQuery, out List<PTTreeNode> selForSPQuery)
        {
            selForSPSiteDataQuery = new List<PTTreeNode>();
            selForSPQuery = new List<PTTreeNode>();            

            foreach (PTTreeNode selection in trv.selection)
            {             
                if (selection.Rank() < 3)//Server, Server Farm, Web App             
                {
                    if (!this.includeDrafts)
                    {
                        selForSPSiteDataQuery.Add(selection);
                    }
                    else
                    {
                        selForSPQuery.Add(selection);
                    }
                }
                if (selection.Rank() >= 3)
                {
                    // Selections belonging to other site collections are skipped here and handled
                    // when that site collection is processed.
                    if (selection.SITEGUID.Equals(spSiteColl.ID))
                    {
                        if (!this.includeDrafts && (selection.Rank().Equals(3) || selection.Rank().Equals(4)))
                        {
                            selForSPSiteDataQuery.Add(selection);
                        }
                        else
                        {
                            selForSPQuery.Add(selection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two cross-list queries. The first finds every checked-out item in document
        /// libraries; the second finds those that also carry _vti_ItemDeclaredRecord. Only rows of
        /// the first query with no match in the second are reported.
        /// </summary>
        private void PopulateDataUsingSPSiteDataQuery(SPSite site, PTTreeNode selection, List<string> users, ref DataRow workRow)
        {     
            // RootWeb belongs to the SPSite and is not disposed here. A web opened by guid for
            // rank 4 is disposed at the end of the method.
            var spWeb = (selection.Rank() <= 3 ? site.RootWeb : site.OpenWeb(selection.guid));
            
            SPSiteDataQuery spSiteDataQuery = new SPSiteDataQuery(); SPSiteDataQuery spDeclaredRecordQuery = new SPSiteDataQuery();
            // BaseType='1' limits both queries to document libraries.
            spSiteDataQuery.Lists = "<Lists BaseType='1'/>";
            spDeclaredRecordQuery.Lists = "<Lists BaseType='1'/>";
            spSiteDataQuery.ViewFields = "<FieldRef Name='Title' />" + "<FieldRef Name='ID' />";
            spDeclaredRecordQuery.ViewFields = "<FieldRef Name='Title' />" + "<FieldRef Name='ID' />";
            spSiteDataQuery.ViewFields += "<FieldRef ID='" + new Guid("94f89715-e097-4e8b-ba79-ea02aa8b7adb") + "' />";
            // Each query is capped separately at the report limit, so the declared-record query
            // may not see every record among the capped checkouts.
            spSiteDataQuery.RowLimit = (uint)trv.ReportLimit;
            spDeclaredRecordQuery.ViewFields += "<FieldRef ID='" + new Guid("94f89715-e097-4e8b-ba79-ea02aa8b7adb") + "' />";
            spDeclaredRecordQuery.RowLimit = (uint)trv.ReportLimit;

            // LookupId="TRUE" tests the lookup id of CheckoutUser rather than its display text.
            spSiteDataQuery.Query = "<Where><IsNotNull><FieldRef Name=\"CheckoutUser\" LookupId=\"TRUE\"/></IsNotNull></Where>";
            spDeclaredRecordQuery.Query = "<Where><And><IsNotNull><FieldRef Name=\"CheckoutUser\" LookupId=\"TRUE\"/></IsNotNull><IsNotNull><FieldRef Name=\"_vti_ItemDeclaredRecord\" /></IsNotNull></And></Where>";

            // Rank 3 or below spans the whole site collection. Rank 4 with AllChildren spans the
            // web and its sub webs. Rank 4 without AllChildren sets no Webs element, so the query
            // covers only the web it runs on.
            if (selection.Rank() <= 3)
            {
                spSiteDataQuery.Webs = "<Webs Scope='SiteCollection' />";
                spDeclaredRecordQuery.Webs = "<Webs Scope='SiteCollection' />";
            }
            else if (selection.Rank() == 4)
            {
                // AllChildren is compared through its string form, lower-cased, against "true".
                if (selection.AllChildren.ToString().ToLower() == "true")
                {
                    spSiteDataQuery.Webs = "<Webs Scope='Recursive' />";
                    spDeclaredRecordQuery.Webs = "<Webs Scope='Recursive' />";
                }
            }

            var spCFiles = spWeb.GetSiteData(spSiteDataQuery);
            var spDfiles = spWeb.GetSiteData(spDeclaredRecordQuery);

            var differentCFiles = CheckoutsNotMatching(spCFiles, spDfiles);
            // Clone copies only the schema. Rows owned by the source table are re-added through
            // their ItemArray, because a DataRow cannot be added to a second table.
            var spCFilesFinal = spCFiles.Clone();
            foreach (var differentCFile in differentCFiles)
            {
                spCFilesFinal.Rows.Add(differentCFile.ItemArray);
            }

            PopulateDataInWorkRow(site, spWeb, null, spCFilesFinal, null, null, users, ref workRow);

            if (selection.Rank() > 3)
            {
                spWeb.Dispose();
            }
        }

        /// <summary>
        /// A left outer join keyed on ListId, WebId and ID keeps the checkout rows with no
        /// declared-record partner. Example: checkouts (L1,W1,5) and (L1,W1,6) with a record
        /// (L1,W1,6) return only the row for item 5. Each unmatched row appears once.
        /// </summary>
        private List<DataRow> CheckoutsNotMatching(DataTable dtCheckout, DataTable dtDeclaredRecords)
        {
            var notMatching = new List<DataRow>();
            var query = from u in dtCheckout.AsEnumerable() 
                        // Join the dataset with the items from the declared records dataset using the combined key of List ID, Web ID and item ID
                        join                  
                        g in dtDeclaredRecords.AsEnumerable() 
                            on 
                            new { listId = u.Field<string>("ListId"), webId = u.Field<string>("WebId"), itemId = u.Field<string>("ID") }
                            equals
                            new { listId = g.Field<string>("ListId"), webId = g.Field<string>("WebId"), itemId = g.Field<string>("ID") }
                        into combinedResult
                        // Perform a left outer join
                        from f in combinedResult.DefaultIfEmpty()
                        select new { row = u, NoMatch = (f == null) };
            //Filter the dataset to get only items which are checked out but not declared as records
            var result = query.Where(_ => _.NoMatch);
            // The LINQ result is never null; Count enumerates the join once more before the loop.
            if (result != null && result.Count() > 0)
            {
                foreach (var nonRecord in result)
                {
                    notMatching.Add(nonRecord.row);
                }
            }
            return notMatching;
        }

        /// <summary>
        /// Rank 3 or below visits every web and list in the site collection. Rank 4 visits one web,
        /// or the security-trimmed web GUIDs under it when AllChildren is set. Rank 5 is a single
        /// library found by WEBGUID and guid.
        /// </summary>
        private void PopulateDataUsingSPQuery(SPSite site, PTTreeNode selection, List<string> users, ref DataRow workRow)
        {
            if (selection.Rank() <= 3)    //Site collection selection
            {
                // Each SPWeb from AllWebs is a new object, so finally disposes it even when a list
                // fails.
                foreach (SPWeb web in site.AllWebs)
                {
                    try
                    {
                        foreach (SPList list in web.Lists)
                        {
                            PopulateDataUsingSPQuery(site, web, list, users, ref workRow);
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
            if (selection.Rank() == 4)         //Webs and its sub webs added
            {
                using (SPWeb web = site.OpenWeb(selection.guid))
                {
                    if (selection.AllChildren.ToString().ToLower() == "false")
                    {
                        foreach (SPList list in web.Lists)
                        {
                            PopulateDataUsingSPQuery(site, web, list, users, ref workRow);
                        }
                    }
                    else
                    {
                        List<string> lSecTrimmedWebs = new List<string>();
                        // The web GUID strings come from
                        // FileTypeStorageOperation.AddWebGuidsSecurityTrimmed, keyed on the
                        // current user's login name.
                        FileTypeStorageOperation.AddWebGuidsSecurityTrimmed(ref lSecTrimmedWebs, web, web.CurrentUser.LoginName);

                        foreach (string webGUID in lSecTrimmedWebs)
                        {
                            using (SPWeb subWeb = site.OpenWeb(new Guid(webGUID)))
                            {
                                foreach (SPList list in subWeb.Lists)
                                {
                                    PopulateDataUsingSPQuery(site, subWeb, list, users, ref workRow);
                                }
                            }
                        }
                    }
                }
            }

            if (selection.Rank() == 5)    //Document Library                
            {
                using (SPWeb web = site.OpenWeb(selection.WEBGUID))
                {
                    // An unknown list guid throws here; the outer handler in
                    // ProcessSiteCollectionReport catches it and stops this site collection.
                    PopulateDataUsingSPQuery(site, web, web.Lists[selection.guid], users, ref workRow);
                }
            }
        }

        /// <summary>
        /// Lists that are not document libraries are ignored. Drafts are added first, then the
        /// checked-out items found by SPQuery.
        /// </summary>
        private void PopulateDataUsingSPQuery(SPSite site, SPWeb web, SPList docLib, List<string> users, ref DataRow workRow)
        {
            var docLibForSPCheckedOutFiles = docLib as SPDocumentLibrary;
            if (docLibForSPCheckedOutFiles != null)
            {                
                if (this.includeDrafts)
                {
                    var drafts = docLibForSPCheckedOutFiles.CheckedOutFiles;
                    PopulateDataInWorkRow(site, web, docLibForSPCheckedOutFiles, null, null, drafts, users, ref workRow);
                }

                var q = new SPQuery();
                // This limit is replaced by the report limit a few lines below, so only the later
                // value applies.
                q.RowLimit = CoreSPCompatible.GetQueryLimit();
                // Recursive scope includes files inside folders of the library.
                q.ViewAttributes = "Scope=\"Recursive\"";
                q.Query = "<Where><IsNotNull><FieldRef Name=\"CheckoutUser\" /></IsNotNull></Where>";

                // If _vti_itemdeclaredrecord field is present in document library then we want checked out files not declared as records
                // since records are declared checked out checked in by system.
                if (docLibForSPCheckedOutFiles.Fields.ContainsField("_vti_ItemDeclaredRecord"))
                {
                    q.Query = "<Where><And><IsNotNull><FieldRef Name=\"CheckoutUser\" /></IsNotNull>" +
                        "<IsNull><FieldRef Name=\"_vti_ItemDeclaredRecord\" /></IsNull>" +
                        "</And></Where>";
                }
                // Caps the rows per library, not for the whole report.
                q.RowLimit = (uint)trv.ReportLimit;
                var items = docLib.GetItems(q);
                PopulateDataInWorkRow(site, web, docLibForSPCheckedOutFiles, null, items, null, users, ref workRow);
            }
        }

        /// <summary>
        /// Exactly one source is used, tested in this order: the DataTable from SPSiteDataQuery,
        /// then SPQuery items, then drafts. Each empty source returns without adding rows.
        /// </summary>
        private void PopulateDataInWorkRow(SPSite site, SPWeb web, SPDocumentLibrary docLib, DataTable dt, SPListItemCollection itemCollection, IList<SPCheckedOutFile> drafts, IList<string> users, ref DataRow workRow)
        {
            string spsiteURL = site.Url;
            if (dt != null)     //When work with SPSiteData filtering is done directly on the backend tables          
            {
                if (dt.Rows.Count == 0)
                {
                    return;
                }
                Uri siteURL = new Uri(site.Url);
                if (siteURL.AbsolutePath != "/") //have the site collection not installed on the root of the server                    
                {
                    spsiteURL = spsiteURL.Replace(siteURL.AbsolutePath, "");
                }
                foreach (DataRow row in dt.Rows)
                {
                    // A row with fewer than 4 columns ends processing of the whole table, not just
                    // that row.
                    if (row.ItemArray.Length < 4)
                    {
                        return;
                    }

                    // Everything up to and including the first '#' is dropped; with no '#' the
                    // index is -1 and the whole value is kept. Example "12;#sites/a/Docs/x.docx"
                    // becomes "sites/a/Docs/x.docx".
                    string relativeURL = row[4].ToString();
                    int ind = relativeURL.IndexOf('#');
                    relativeURL = relativeURL.Substring(ind + 1);
                    try
                    {
                        string webGUID = "";
                        string parentWebGUID = "";
                        if (galsaRio.Logic.SPAccess.FindWebByURL(docs, webURLs, ref webGUID, ref parentWebGUID, spsiteURL + "/" + relativeURL))
                        {
                            using (SPWeb parentWeb = site.OpenWeb(new Guid(webGUID)))
                            {
                                // The file is fetched through the query web by absolute URL, while
                                // the web found by FindWebByURL supplies the web columns of the
                                // row.
                                SPFile spfile = web.GetFile(spsiteURL + "/" + relativeURL);
                                PopulateDataInWorkRow(parentWeb, docLib, workRow, spsiteURL, relativeURL, spfile, users);
                            }
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "PopulateDataInWorkRow: Could not find webGUID for the file with URL : " + spsiteURL + "/" + relativeURL, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        }

                      
                    }
                    catch { }
                }
            }
            else if (itemCollection != null)    //Work with SPQuery
            {
                if (itemCollection.Count == 0)
                {
                    return;
                }
                
                foreach (SPListItem item in itemCollection)
                {                    
                    // SPQuery rows have no relative URL, so DRILLURL and RELATIVEDOCURL stay empty
                    // for them.
                    PopulateDataInWorkRow(web, docLib, workRow, spsiteURL, "", item.File, users);
                }
            }
            else if (drafts != null)
            {
                if (drafts.Count == 0)
                {
                    return;
                }
                foreach (SPCheckedOutFile draft in drafts)
                {
                    if (isUserExcluded(users, draft.CheckedOutBy))
                    {
                        continue;
                    }

                    if (!CheckForDateAndExclusions(draft, null))
                    {
                        continue;
                    }
                    var lib = docLib;
                    Uri siteURL = new Uri(web.Url);
                    // RenewRow returns the row to fill. Storing it in the ref parameter lets the
                    // caller and the next iteration continue from the latest row.
                    workRow = trv.RenewRow(workRow, SPLevel.SPFile);
                    workRow["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(draft.TimeLastModified);
                    workRow["FULLURL"] = string.Format("{0}/{1}", siteURL.GetLeftPart(UriPartial.Authority), draft.Url);
                    // The "###" prefix marks a draft name. A leaf name without a dot is kept whole.
                    workRow["DOCNAME"] = "###" + Path.GetFileNameWithoutExtension(draft.LeafName);
                    workRow["WEB"] = Common.GetDisplayName(web, false);
                    workRow["WEBGUID"] = web.ID;
                    workRow["WEBURL"] = web.Url;
                    workRow["LISTNAME"] = lib.Title;
                    workRow["LISTGUID"] = lib.ID;
                    workRow["LISTURL"] = lib.DefaultViewUrl;
                    workRow["USERNAME"] = draft.CheckedOutBy.LoginName;
                    workRow["USERDISPLAYNAME"] = draft.CheckedOutBy.Name;;
                    workRow["RELATIVEDOCURL"] = draft.Url;
                    workRow["ISDRAFT"] = "true";
                    // Drafts use TimeLastModified here, the same value CheckForDateAndExclusions
                    // filters them on.
                    workRow["CHECKEDOUTSINCE"] = TimeZone.CurrentTimeZone.ToLocalTime(draft.TimeLastModified);
                    // Lock, checkout-requirement and creation columns stay empty for drafts.
                    workRow["LOCKEDBYUSER"] = "";
                    workRow["LOCKEDDATE"] = "";
                    workRow["LOCKEXPIRES"] = "";
                    workRow["LOCKTYPE"] = "";
                    workRow["REQUIRESCHECKOUT"] = "";
                    workRow["TIMECREATED"] = "";
                    workRow["DOCNAMEWITHEXT"] = draft.LeafName;
                    workRow["DOCSIZE"] = draft.Length;
                    // A leading slash is dropped so DRILLURL is always relative.
                    workRow["DRILLURL"] = draft.Url.StartsWith("/") ? draft.Url.Substring(1) : draft.Url;
                    workRow.Table.Rows.Add(workRow);
                }
            }
        }

        /// <summary>
        /// Generic function that populates the data of one checked out file in the datatable
        /// </summary>    
        private void PopulateDataInWorkRow(SPWeb web, SPDocumentLibrary lib, DataRow workRow, string spsiteURL, string relativeURL, SPFile file, IList<string> users)
        {
            var user = VersionCompatible.GetCheckOutUser(file);
            if (user == null)
            {
                return;
            }

            if (isUserExcluded(users, user))
            {
                return;
            }

            if (!CheckForDateAndExclusions(null, file))
            {
                return;
            }

            // The site data path passes no library, so it is taken from the file's parent list,
            // cast to SPDocumentLibrary.
            if (lib == null && file.InDocumentLibrary)
            {
                lib = (SPDocumentLibrary)file.Item.ParentList;
            }
            workRow = trv.RenewRow(workRow, SPLevel.SPFile);
            workRow["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(file.TimeLastModified);
            string spFileUrl = file.Url;

            string[] fileUrlParts = spFileUrl.Split(new char[] { '/' });
            string[] webUrlParts = web.Url.Split(new char[] { '/' });

            var fileLast = fileUrlParts.FirstOrDefault();
            var webLast = webUrlParts.LastOrDefault();
            if (fileLast == webLast)
            {
                string onlyRelativeUrl = spFileUrl;
                onlyRelativeUrl = onlyRelativeUrl.Substring(onlyRelativeUrl.IndexOf("/"));
                workRow["FULLURL"] = string.Format("{0}{1}", web.Url, onlyRelativeUrl);
            }
            else
            {
                workRow["FULLURL"] = web.Url.EndsWith("/") ? web.Url + file.Url : web.Url + "/" + file.Url;
            }
            workRow["DRILLURL"] = relativeURL.StartsWith("/") ? relativeURL.Substring(1) : relativeURL;
            workRow["DOCNAME"] = Path.GetFileNameWithoutExtension(file.Name);
            workRow["WEB"] = Common.GetDisplayName(web, false);
            workRow["WEBGUID"] = web.ID;
            workRow["WEBURL"] = web.Url;
            workRow["LISTNAME"] = lib.Title;
            workRow["LISTGUID"] = lib.ID;
            workRow["LISTURL"] = lib.DefaultViewUrl;
            workRow["USERNAME"] = user.LoginName;
            workRow["USERDISPLAYNAME"] = user.Name;
            workRow["RELATIVEDOCURL"] = relativeURL;
            workRow["ISDRAFT"] = "false";
            // Regular files report their real checkout date, which is also the date filtered on.
            workRow["CHECKEDOUTSINCE"] = TimeZone.CurrentTimeZone.ToLocalTime(file.CheckedOutDate);
            workRow["TIMECREATED"] = TimeZone.CurrentTimeZone.ToLocalTime(file.TimeCreated);
            workRow["DOCNAMEWITHEXT"] = file.Name;
            workRow["DOCSIZE"] = file.Length;
            workRow.Table.Rows.Add(workRow);
        }

        /// <summary>
        /// Returns true only when a user filter exists, the login is not in the list, and no
        /// wildcard matches it. The login is passed through CoreSPCompatible.DeClaimName and
        /// lowered for the exact list check. Wildcards are matched against the unchanged login
        /// name.
        /// </summary>
        private bool isUserExcluded(IList<string> users, SPUser user)
        {
            if (users == null)
            {
                return false;
            }

            // An empty list with wildcards present still filters: only logins that match a
            // wildcard are kept.
            if (users.Count == 0 && userWildcards.Count == 0)
            {
                return false;
            }

            if (users.Contains(CoreSPCompatible.DeClaimName(user.LoginName).ToLower()))
            {
                return false;
            }

            foreach (string userWildcard in userWildcards)
            {
                if (Common.isWildcardMatch(userWildcard, user.LoginName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exactly one of cfile and spFile is expected. Dates are checked first, and only when a
        /// start date exists. The bounds come from the ReportsCommon adjusters, and endDate is
        /// passed even when it is empty.
        /// </summary>
        private bool CheckForDateAndExclusions(SPCheckedOutFile cfile, SPFile spFile)
        {
            var checkedOutDate = (cfile == null) ? spFile.CheckedOutDate : cfile.TimeLastModified;

            if (!string.IsNullOrEmpty(this.startDate))
            {
                if (checkedOutDate < DateTime.Parse(ReportsCommon.GetAdjustedStartDate(this.startDate)) || checkedOutDate > DateTime.Parse(ReportsCommon.GetAdjustedEndDate(this.endDate, true)))
                    return false;
            }
            var fileName = (cfile == null) ? spFile.Name.ToString() : cfile.LeafName.ToString();
            var ind = fileName.LastIndexOf('.');
            // Example "Report.Q1.DOCX": the last dot is at 9, so the extension is "docx" and the
            // name without extension is "report.q1".
            var fileExt = fileName.Substring(ind + 1).ToLower();
            // A name with no dot gives an index of -1, so the extension becomes the whole name and
            // the name is kept whole.
            var fileNameOnly = fileName.Substring(0, ind < 0 ? fileName.Length : ind).ToLower();
            if (excludeFiles.Contains(fileName))
            {
                return false;
            }
            // A single empty entry means "all"; any other list requires the file's extension to
            // appear in it.
            if ((this.includeFileExtensions.Count == 1 && string.IsNullOrEmpty(this.includeFileExtensions[0])) == false)
            {
                if (!(this.includeFileExtensions.Contains(fileExt)))
                {
                    return false;
                }
            }
            // An empty pattern matches every name.
            if(!string.IsNullOrEmpty(fileNamePattern) && fileNameOnly.Contains(fileNamePattern) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only rows with a non-empty DOCNAME count; draft names always start with "###", so they
        /// always count.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return (Common.xc2string(workRow["DOCNAME"]) != "");
        }
    }
}
