/*
 * Builds a content type report for each web. ProcessAuxilliary first turns seven option strings
 * into flags and name lists that every later step reads, so it must run before ProcessWebReports.
 * ProcessWebReports then gathers the web's available content types and each visible list's content
 * types into one dictionary, keyed by type name, or by name plus parent name when the plain name
 * is taken or does not match. When item usage or item listing is requested, list items are walked
 * page by page and folder by folder to count items for each list entry. CreateWorkRows then
 * applies the limit and not-used filters and writes one row per type, per list use or per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Web;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Administration;
using System.IO;
using System.Collections;
using Microsoft.SharePoint.Client;
using System.Data;
using galsaRio.Logic;
using System.Data.SqlClient;
using Microsoft.SharePoint.Taxonomy;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// The options below are kept across calls, while each ProcessWebReports call builds its own
    /// local dictionary of ContentType entries.
    /// </summary>
    public class ContentTypesOperation : OperationBase
    {
        /// <summary>
        /// Pairs a content type ID with the names of lists.
        /// </summary>
        public struct ListCT
        {
            public String CTID;
            public List<String> lstLName;
        };
        /// <summary>
        /// One list's use of a content type entry: the list's display name, the list ID as a
        /// string, the parent type name, the source web and an item count.
        /// </summary>
        public class ListType
        {
            public String Name { get; set; }
            public String Guid { get; set; }
            public String Parent { get; set; }
            public String Source { get; set; }
            /// <summary>
            /// Starts at the list's ItemCount; ProcessWebReports sets it to zero before counting
            /// items one by one, and SetCount can overwrite it.
            /// </summary>
            public int itemCount { get; set; }
            /// <summary>
            /// Filled by IncrementItemCount only when bShowItems is set; the parameterless
            /// constructor leaves it null, while CreateWorkRows reads its Count, so entries need
            /// the five-argument constructor.
            /// </summary>
            public List<ItemInfo> itemNames { get; set; }

            public ListType() { }

            public ListType(String Name, String Guid, String Parent, string source, int itemCount)
            {
                //public ListType specifing, the name (desc), GUID of CT and the Source List (can be different from the current list).
                this.Name = Name;
                this.Guid = Guid;
                this.Parent = Parent;
                this.Source = source;
                this.itemCount = itemCount;
                this.itemNames = new List<ItemInfo>();
            }
        }
        /// <summary>
        /// Title and URL of one list item, recorded only when item names are requested.
        /// </summary>
        public class ItemInfo
        {
            public String Title;
            public String itemUrl;

            public ItemInfo(String Title, String url)
            {
                this.Title = Title;
                this.itemUrl = url;
            }
        }
        /// <summary>
        /// One report entry: a content type's ID, name, group, source, parent, usage count and the
        /// lists that use it in the current web.
        /// </summary>
        public class ContentType
        {
            public String CTID { get; set; }
            public String Columns { get; set; }
            public String CTName { get; set; }
            public String GroupName { get; set; }
            public String SourceOrigin { get; set; }
            public String SourceURL { get; set; }
            public String ParentType { get; set; }
            /// <summary>
            /// Number of usages returned by SPContentTypeUsage.GetUsages, held as a string and
            /// copied into the INUSE column unchanged.
            /// </summary>
            public String AdoptedCount { get; set; }
            /// <summary>
            /// True when the entry came from the web's available types in AddContentTypeToDict,
            /// false when it was first created from a list in AddListToDict.
            /// </summary>
            public bool IsInherited { get; set; }
            /// <summary>
            /// Set each time a list use is added in AddListToDict.
            /// </summary>
            public bool bHasUsedCTs { get; set; }
            /// <summary>
            /// Set only in AddContentTypeToDict, when the type's parent web URL equals the current
            /// web's URL.
            /// </summary>
            public bool bHasDefinedCTs { get; set; }
            /// <summary>
            /// Empty means no visible list in this web uses the entry.
            /// </summary>
            public List<ListType> listNames { get; set; }

            /// <summary>
            /// Leaves listNames null, so such an object cannot go through CreateWorkRows as it
            /// stands.
            /// </summary>
            public ContentType()
            {
                bHasUsedCTs = false;
                bHasDefinedCTs = false;
            }
            public ContentType(String ctid, String columns, String ctname, String groupName,
                                    String source, String url, String parent, String count, bool isInherited)
            {
                //public ContentTypes specifing, the CTID, Name (desc), Source and CT Property counts. 
                this.CTID = ctid;
                this.Columns = columns;
                this.CTName = ctname;
                this.GroupName = groupName;
                this.SourceOrigin = source;
                this.SourceURL = url;
                this.ParentType = parent;
                this.AdoptedCount = count;
                this.IsInherited = isInherited;
                this.listNames = new List<ListType>();
                bHasUsedCTs = false;
                bHasDefinedCTs = false;
            }
        }
        /// <summary>
        /// variables for inputs
        /// </summary>     
        internal string sLimitCTs = "";
        /// <summary>
        /// Lowercased, trimmed name fragments from option 0; a type is kept when its lowercased
        /// name contains any of them, and an empty list keeps every type.
        /// </summary>
        internal List<string> lstSelectCTs = new List<string>();
        internal bool bShowColumnNames;
        /// <summary>
        /// Keeps only types without list uses, both when entries are added (usage count at most
        /// zero) and when rows are written.
        /// </summary>
        internal bool bShowNotUsed;
        internal bool bShowItemUsage;
        internal bool bShowItems;
        /// <summary>
        /// Drops types whose exact name is in lstCommonTypes.
        /// </summary>
        internal bool bExcludeCommon;
        internal string LimitSitesByCT = "";
        /// <summary>
        /// Tokens of option 6, lowercased but not trimmed, compared with the lowercased Defined,
        /// Used, DNotInUse and NotInUse resource strings.
        /// </summary>
        internal List<string> lstLimitSitesByCT = new List<string>();
        /// <summary>
        /// Exact, case-sensitive names read from CommonContentTypes.xml; filled only when
        /// bExcludeCommon is set.
        /// </summary>
        internal List<string> lstCommonTypes = new List<string>();
        
        //used for limiting the result list to content types should ONLY have valid rows
        internal override bool isRowValuable(DataRow workRow)
        {
            // Because writeWorkRow clears GROUP after each write, the row left in workRow
            // afterward fails this check until GROUP is set again.
            return (Common.xc2string(workRow["GROUP"]) != "") && 
                (Common.xc2string(workRow["WEBURL"]) != "");
        }

        /// <summary>
        /// Expects at least seven entries; a missing index or a flag string other than true or
        /// false throws from the parsing lines, which sit outside the try block, so only the file
        /// loading is guarded.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            string message = "";
            sLimitCTs = sAuxilliary[0].ToLower();
            if (!string.IsNullOrEmpty(sLimitCTs))
            {
                lstSelectCTs.AddRange(sLimitCTs.ToLower().Split(','));
            }
            // Example: option 0 "Doc, Invoice" splits into "doc" and " invoice", and Trim turns
            // these into "doc" and "invoice"; they are added to whatever the list already holds.
            lstSelectCTs = lstSelectCTs.ConvertAll(i => { return i.Trim(); });
            // bool.Parse accepts only true or false, in any letter case, and throws a
            // FormatException for anything else, an empty string included.
            bShowColumnNames = bool.Parse(sAuxilliary[1].ToLower());
            bShowNotUsed = bool.Parse(sAuxilliary[2].ToLower());
            bShowItemUsage = bool.Parse(sAuxilliary[3].ToLower());
            bShowItems = bool.Parse(sAuxilliary[4].ToLower());
            bExcludeCommon = bool.Parse(sAuxilliary[5].ToLower());
            LimitSitesByCT = sAuxilliary[6].ToLower();
            if (!string.IsNullOrEmpty(LimitSitesByCT))
            {
                // These tokens are not trimmed, so "used, defined" yields " defined", which
                // matches no resource string.
                lstLimitSitesByCT.AddRange(LimitSitesByCT.ToLower().Split(','));
            }

            try
            {
                if (bExcludeCommon)
                {
                    XDocument defContentTypes = null;
                    String filePath = String.Empty;

                    // Hosted setups read the file through the configuration store; others read it
                    // from the default path on disk, if it exists.
                    if (SPAccessC.isHosted)
                    {
                        defContentTypes = ConfSetMethods.GetAppDataByFileNameAsXDoc("CommonContentTypes.xml", Belvovan.Lib.ConfigSetMethods.CPWeb);
                    }
                    else
                    {
                        filePath = galsaRio.Logic.CoreCommon.getDefaultPath("CommonContentTypes.xml", System.Web.HttpContext.Current);
                        if (System.IO.File.Exists(filePath))
                        {
                            defContentTypes = XDocument.Load(filePath);
                        }
                    }

                    if (defContentTypes != null)
                    {
                        // Every CommonContentType element anywhere in the document gives its Name
                        // attribute; an element without Name throws, and the catch below logs it,
                        // keeping the names read so far.
                        var defObjs = from item in defContentTypes.Descendants("CommonContentType")
                                      select item;
                        String s = "";
                        foreach (XElement defObj in defObjs)
                        {
                            s = defObj.Attribute("Name").Value.ToString();
                            if (!lstCommonTypes.Contains(s))
                            {
                                lstCommonTypes.Add(s);
                            }
                        }
                    }
                    else
                    {
                        // In hosted mode filePath stays empty, so the message names no path.
                        message = "Warning Content Types report: Exclude common selected, but file does not exist '" + filePath;
                        LoggingUtil.WriteTrace(TraceLevel.Info, message, Traverse.TraverseTimingSwitch);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "ProcessAuxilliary Content types report exception: ");
            }
            // Always returns null; the result of this method is the filled option fields.
            return null;
        }

        /// <summary>
        /// Fills dictCT from the web's content types first and its lists second, so list uses can
        /// attach to the entries the web already defines, then writes the rows; any failure is
        /// logged and never rethrown.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            try
            {
                Dictionary<string, ContentType> dictCT = new Dictionary<string, ContentType>();

                // Blanks the report columns so no value set before this call carries into rows
                // written for this web.
                workRow["CTID"] = "";
                workRow["LISTID"] = "";
                workRow["LISTNAME"] = "";
                workRow["INHERITED"] = "";
                workRow["NAME"] = "";
                workRow["GROUP"] = "";
                workRow["SOURCE"] = "";
                workRow["SOURCEURL"] = "";
                workRow["PARENT"] = "";
                workRow["COLUMNS"] = "";
                workRow["INUSE"] = "";
                workRow["ITEMTITLE"] = "";
                workRow["ITEMURL"] = "";
                
                // Available content types include those inherited from parent webs, not only the
                // ones defined in this web.
                var CTypes = spweb.AvailableContentTypes;

                foreach (SPContentType ct in CTypes)
                {
                    try
                    {
                        var localId = ct.Id.ToString();   // make sure there is an exception if local id missing
                        // Like the ID read above, this throws for a type with no group, and the
                        // catch below skips that type.
                        var sGroup = ct.Group.ToString();
                        // hidden content types are ignored
                        if (ct.Hidden || ct.Group.ToLower() == "_hidden") continue;

                        AddContentTypeToDict(CTypes, ct, spweb, ref dictCT);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "ProcessWebReports ContentTypes-enumerate SPContentType");
                    }
                }

                foreach (SPList list in spweb.Lists)
                {
                    var sLName = "";

                    try
                    {
                        // Hidden lists are left out entirely, both their content types and their
                        // items.
                        if (!list.Hidden) AddListToDict(ref dictCT, spweb, list); else continue;
                        if (bShowItemUsage || bShowItems)
                        {
                            // Only the list's first content type is checked; if it is hidden the
                            // list gets no item counts, and a list with no content types throws
                            // here and is logged by the catch for that list.
                            if (!list.ContentTypes[0].Hidden && list.ContentTypes[0].Group.ToLower() != "_hidden")
                            {
                                string sListName = Common.GetDisplayName(list, false);
                                string guid = list.ID.ToString();

                                // performance: with a single content type and no item names wanted, use the list's item count
                                if (list.ContentTypes.Count == 1 && !bShowItems)
                                {
                                    sLName = list.ContentTypes[0].Name.ToString();
                                    int itemcount = list.ItemCount;
                                    if (dictCT.Keys.Contains(sLName))
                                    {
                                        SetItemCount(ref dictCT, list, guid, itemcount);
                                    }
                                }
                                else
                                {
                                    // Items are counted one by one below, so this list's usage
                                    // counts start at zero, not at the list's item count that
                                    // AddListToDict gave them.
                                    foreach (ContentType entry in dictCT.Values)
                                        foreach (ListType usage in entry.listNames)
                                            if (usage.Guid == guid) usage.itemCount = 0;

                                    // Do this for each page.
                                    SPAccess.GetFolderItems(list, list.RootFolder, coll =>
                                                            {
                                                                // The callback runs once for each page of items that
                                                                // GetFolderItems returns from the root folder, so
                                                                // counts build up across pages.
                                                                AddListItems(coll, ref dictCT, list, guid);
                                                            });
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "ProcessWebReports ContentTypes- enumerate lists");
                    }
                }

                // Runs once, after both the web types and the list uses are in the dictionary.
                CreateWorkRows(ref workRow, dictCT);
            }
            catch (Exception ex)
            {
                LogException(ex, "ContentTypesOperation:ProcessWebReports exception: ");
            }
        }

        /// <summary>
        /// Logs at Info level with the full exception text; callers carry on after logging, so one
        /// bad type, list or item does not stop the report.
        /// </summary>
        private void LogException(Exception ex, string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, "LogException ContentTypesOperation: " + message + ": " + ex.ToString(), Traverse.TraverseTimingSwitch);
        }
        /// <summary>
        /// Writes rows for every dictionary entry that passes the filters; the workRow columns are
        /// set again for each row, because writeWorkRow clears GROUP.
        /// </summary>
        private void CreateWorkRows(ref DataRow workRow, Dictionary<string, ContentType> dict)
        {
            // Each limit is on when its lowercased resource string appears among the option 6
            // tokens.
            bool bLimitByDefined = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.Defined.ToLower());
            bool bLimitByUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.Used.ToLower());
            bool bLimitByDefNotUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.DNotInUse.ToLower());
            bool bLimitByNotUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.NotInUse.ToLower());

            try
            {
                bool bWrite = true;

                foreach (string key in dict.Keys)
                {
                    workRow["GROUP"] = "";

                    //Option to limit web sites by projection of defined or used content type
                    if (bLimitByDefined && !dict[key].bHasDefinedCTs) continue;
                    // All active limits must pass; with Defined and NotInUse both chosen, only
                    // entries defined in this web and used by no list are written.
                    if (bLimitByUsed && dict[key].listNames.Count <= 0) continue;
                    if (bLimitByDefNotUsed && (!dict[key].bHasDefinedCTs || dict[key].listNames.Count > 0)) continue;
                    if (bLimitByNotUsed && dict[key].listNames.Count > 0) continue;
                    // With bShowNotUsed set, any entry that gained a list use is dropped, so only
                    // entries without lists are written.
                    if (bShowNotUsed && dict[key].listNames.Count > 0) continue;

                    if (bExcludeCommon && lstCommonTypes.Contains(dict[key].CTName.ToString()))
                        continue;

                    bWrite = true;
                    workRow["CTID"] = dict[key].CTID;
                    workRow["NAME"] = dict[key].CTName;
                    // The dictionary key, either the plain name or a composite such as
                    // "InvoiceDocument" for type Invoice with parent Document.
                    workRow["KEY"] = key;
                    workRow["SOURCE"] = dict[key].SourceOrigin;
                    workRow["SOURCEURL"] = dict[key].SourceURL;
                    workRow["PARENT"] = dict[key].ParentType;
                    workRow["INUSE"] = dict[key].AdoptedCount;
                    workRow["COLUMNS"] = dict[key].Columns;
                    string sIsInherited = dict[key].IsInherited.ToString().ToLower();
                    workRow["INHERITED"] = sIsInherited;

                    // An unused entry gives exactly one row, with empty list and item columns and
                    // an item count of zero.
                    if (dict[key].listNames.Count == 0)
                    {
                        workRow["GROUP"] = dict[key].GroupName;
                        workRow["LISTNAME"] = "";
                        workRow["LISTGUID"] = "";
                        workRow["LISTPARENT"] = "";
                        workRow["LISTSOURCE"] = "";
                        workRow["ITEMCOUNT"] = 0;
                        workRow["ITEMTITLE"] = "";
                        workRow["ITEMURL"] = "";
                        if (bWrite)
                        {
                            writeWorkRow(ref workRow);
                        }
                        continue;
                    }

                    bWrite = true;
                    if (bWrite)
                    {
                        workRow["GROUP"] = dict[key].GroupName;

                        foreach (var listName in dict[key].listNames)
                        {
                            // List entries with an empty name produce no row at all.
                            if (!string.IsNullOrEmpty(listName.Name))
                            {
                                workRow["GROUP"] = dict[key].GroupName;
                                workRow["LISTNAME"] = listName.Name;
                                workRow["LISTPARENT"] = listName.Parent;
                                workRow["LISTSOURCE"] = listName.Source;
                                workRow["ITEMCOUNT"] = listName.itemCount.ToString();
                                workRow["LISTGUID"] = listName.Guid.ToString();

                                // A list use with no item records gives one row with empty item
                                // columns.
                                if (listName.itemNames.Count == 0)
                                {
                                    workRow["ITEMTITLE"] = "";
                                    workRow["ITEMURL"] = "";
                                    writeWorkRow(ref workRow);

                                    continue;
                                }

                                // One row per recorded item; a type used in two lists, the first
                                // with three recorded items and the second with none, gives four
                                // rows.
                                foreach (var item in listName.itemNames)
                                {
                                    workRow["GROUP"] = dict[key].GroupName;
                                    workRow["ITEMTITLE"] = item.Title;
                                    workRow["ITEMURL"] = item.itemUrl;

                                    writeWorkRow(ref workRow);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "CreateWorkRows ");
            }
        }

        /// <summary>
        /// Returns true as soon as any entry meets any active limit, and false for an empty
        /// dictionary or when no limit is chosen; here Used checks bHasUsedCTs, where
        /// CreateWorkRows checks the list count.
        /// </summary>
        private bool isWebSiteIncluded(Dictionary<string, ContentType> dict)
        {
            bool bLimitByDefined = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.Defined.ToLower());
            bool bLimitByUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.Used.ToLower());
            bool bLimitByDefNotUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.DNotInUse.ToLower());
            bool bLimitByNotUsed = lstLimitSitesByCT.Contains(Belvovan.CommonCore.xcAdminResources.NotInUse.ToLower());

            foreach (string key in dict.Keys)
            {
                //Option to limit web sites by projection of defined or used content type
                if (bLimitByDefined && dict[key].bHasDefinedCTs) return true;
                if (bLimitByUsed && dict[key].bHasUsedCTs) return true;
                if (bLimitByDefNotUsed && dict[key].bHasDefinedCTs && dict[key].listNames.Count() == 0) return true;
                if (bLimitByNotUsed && dict[key].listNames.Count() == 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Hands the filled row to RenewRow, then makes a new row of the same table and passes both
        /// rows by reference to CloneRow.
        /// </summary>
        private void writeWorkRow(ref DataRow workRow)
        {

            trv.RenewRow(workRow, SPLevel.SITE);
            DataRow newRow = workRow.Table.NewRow();
            trv.CloneRow(ref workRow, ref newRow);
            // GROUP is cleared on whatever row workRow refers to after CloneRow, so callers must
            // set GROUP again before the next write.
            workRow["GROUP"] = "";
        }

        /// <summary>
        /// Adds one web-level type under its name, or under name plus parent name when the name is
        /// already taken, subject to the name filter, the common list and bShowNotUsed; a type
        /// whose key is already present is skipped.
        /// </summary>
        private void AddContentTypeToDict(SPContentTypeCollection CTypes, SPContentType ct, SPWeb spweb, ref Dictionary<string, ContentType> dict)
        {

            string ctname = ct.Name.ToString();
            string cId = ct.Id.ToString();
            string cValue = ct.Parent.Name.ToString();
            string cUrl = ct.ParentWeb.Url.ToString();
            string cParent = ct.Parent.Name.ToString();
            string sGroupName = ct.Group.ToString();
            // Example: a type whose parent web is the current web counts as defined here; one
            // inherited from a parent web does not.
            bool bDefined = (cUrl == spweb.Url.ToString());
            int count = 0;

            if (lstSelectCTs != null && lstSelectCTs.Count > 0)
            {
                bool bFound = false;
                foreach (string sName in lstSelectCTs)
                {
                    // Matching is by substring, so the filter "doc" keeps both "Document" and
                    // "Link to a Document".
                    if (ctname.ToLower().Contains(sName))
                    {
                        bFound = true;
                    }
                }
                if (!bFound) return;
            }

            // Compares the exact name with case, unlike the name filter above.
            if (bExcludeCommon && lstCommonTypes.Contains(ctname))
                return;

            // Looks the type up again by name in the same collection; if the lookup finds nothing,
            // or the ID is empty, the type is skipped.
            SPContentType element = CTypes[ctname];

            if (element == null || string.IsNullOrEmpty(cId)) return;

            try
            {
                string cAttr = "";
                string sDefinedIn = ct.ParentWeb.ToString();
                string sKey = ctname;
                bool bAddNew = false;

                // Column names are always gathered for web types, whatever bShowColumnNames says.
                GetColumnNames(ct.Fields, ref cAttr);                
                IList<SPContentTypeUsage> cusages = SPContentTypeUsage.GetUsages(element);

                if (cusages != null) count = cusages.Count;

                if (dict.ContainsKey(sKey))
                {
                    // Example: with "Invoice" already stored, a second "Invoice" whose parent is
                    // "Document" goes under "InvoiceDocument"; one whose parent is also named
                    // "Invoice", or whose composite key exists already, is not added.
                    if (cParent != sKey)
                    {
                        sKey = ctname + cParent;
                        if (!dict.ContainsKey(sKey)) bAddNew = true;
                    }
                }
                else
                {
                    bAddNew = true;
                }

                // option to allow showing content types that are NOT used
                if (bAddNew && ((bShowNotUsed && count <= 0) || !bShowNotUsed))
                {
                    ContentType newctype = new ContentType(cId, cAttr, ctname, 
                                                            sGroupName, sDefinedIn, cUrl, cParent, count.ToString(), true);

                    dict.Add(sKey, newctype);
                    if (bDefined) newctype.bHasDefinedCTs = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "AddContentTypeToDict:");
            }

        }

        /// <summary>
        /// Records each visible, selected content type of one list as a list use, attaching it to
        /// an existing entry or creating a list-sourced entry when no key matches.
        /// </summary>
        private void AddListToDict(ref Dictionary<string, ContentType> dictCT, SPWeb spweb, SPList list)
        {
            string ctname = "";

            try
            {
                string sDefinedIn = Common.GetDisplayName(list, false);
                string guid = list.ID.ToString();
                // Stays empty unless bShowColumnNames is set; GetColumnNames then refills it for
                // each type.
                string cAttr = "";

                SPContentTypeCollection listCTs = list.ContentTypes;

                for (int ctIndex = 0; ctIndex < listCTs.Count; ctIndex++)
                {
                    var ctid = listCTs[ctIndex].Id.ToString();
                    string ctype = listCTs[ctIndex].Name.ToString();
                    string source = listCTs[ctIndex].ParentWeb.ToString();
                    string parent = listCTs[ctIndex].Parent.Name.ToString();
                    ctname = ctype;

                    if (bExcludeCommon && lstCommonTypes.Contains(ctname))
                        continue;

                    if (listCTs[ctIndex].Group.ToLower() == "_hidden" || listCTs[ctIndex].Hidden) continue;
                    if (bShowColumnNames)
                    {
                        SPFieldCollection fields = listCTs[ctIndex].Fields;
                        GetColumnNames(fields, ref cAttr);
                    }

                    if (lstSelectCTs != null && lstSelectCTs.Count > 0)
                    {
                        bool bFound = false;
                        foreach (string sName in lstSelectCTs)
                        {
                            if (ctype.ToLower().Contains(sName))
                            {
                                bFound = true;
                            }
                        }
                        if (!bFound) continue;
                    }

                    SPContentType element;

                    // The plain-name entry is used only when the type's name equals its parent's
                    // name; example: list type "Invoice" with parent "Invoice" joins entry
                    // "Invoice".
                    if (dictCT.ContainsKey(ctname) && ctname == parent)
                    {
                        // The list use starts with the list's total ItemCount, not just the items
                        // of this type.
                        ListType newlistname = new ListType(sDefinedIn, guid, parent, source, list.ItemCount);
                        dictCT[ctname].listNames.Add(newlistname);
                        dictCT[ctname].bHasUsedCTs = true;

                        continue;
                    }

                    // Otherwise the key becomes name plus parent, such as "InvoiceDocument" for
                    // type Invoice with parent Document, matching the composite keys made by
                    // AddContentTypeToDict.
                    ctname = ctname + parent;
                    if (dictCT.ContainsKey(ctname))
                    {
                        ListType newlistname = new ListType(sDefinedIn, guid, parent, source, list.ItemCount);
                        dictCT[ctname].listNames.Add(newlistname);
                        dictCT[ctname].bHasUsedCTs = true;

                        continue;
                    }
                    else
                    {
                        element = listCTs[ctype];
                        int count = 0;
                        IList<SPContentTypeUsage> cusages = SPContentTypeUsage.GetUsages(element);

                        if (cusages != null) count = cusages.Count;

                        ListType newlistname = new ListType(sDefinedIn, guid, parent, source, list.ItemCount);
                        // A type first seen on a list gets the list's display name as its source
                        // and IsInherited false.
                        ContentType newctype = new ContentType(listCTs[ctIndex].Id.ToString(),
                                                                 cAttr,
                                                                 ctype,
                                                                 listCTs[ctIndex].Group.ToString(),
                                                                 sDefinedIn,
                                                                 listCTs[ctIndex].ParentWeb.Url.ToString(),
                                                                 listCTs[ctIndex].Parent.Name.ToString(),
                                                                 count.ToString(),
                                                                 false);

                        newctype.listNames.Add(newlistname);
                        dictCT.Add(ctname, newctype);
                        dictCT[ctname].bHasUsedCTs = true;
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "AddListToDict");
            }
        }

        /// <summary>
        /// Adds one to the first list use whose name (ignoring case) and ID both match, and records
        /// the item when item names are requested; an unknown key or list changes nothing.
        /// </summary>
        private void IncrementItemCount(ref Dictionary<string, ContentType> dictCT, string listname, string guid, string key, string itemName, string itemurl)
        {
            try
            {
                if (dictCT.ContainsKey(key))
                {
                    foreach (var listEntry in dictCT[key].listNames)
                    {
                        if (listEntry.Name.ToLower() == listname.ToLower() && listEntry.Guid == guid)
                        {
                            listEntry.itemCount++;

                            if (bShowItems && !string.IsNullOrEmpty(itemName))
                            {
                                listEntry.itemNames.Add(new ItemInfo(itemName, itemurl));
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "IncrementItemCount");
            }
        }

        /// <summary>
        /// Resolves the list's display name and ID and passes them, with the given key and count,
        /// to SetCount.
        /// </summary>
        private void SetItemCount(ref Dictionary<string, ContentType> dictCT, SPList list, string key, int count)
        {
            try
            {
                string sListName = Common.GetDisplayName(list, false);
                string guid = list.ID.ToString();

                SetCount(ref dictCT, sListName, guid, key, count);

            }
            catch (Exception ex)
            {
                LogException(ex, "SetItemCount");
            }
        }

        /// <summary>
        /// Overwrites the count of the first list use that matches by name (ignoring case) and ID;
        /// an empty dictionary, an absent key or no matching list changes nothing.
        /// </summary>
        private void SetCount(ref Dictionary<string, ContentType> dict, string listname, string guid, string key, int count)
        {
            try
            {
                if (dict.Keys.Count == 0 || !dict.ContainsKey(key)) return;

                foreach (var listEntry in dict[key].listNames)
                {
                    if (listEntry.Name.ToLower() == listname.ToLower() && listEntry.Guid == guid)
                    {
                        listEntry.itemCount = count;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "SetCount exception");

            }
        }
        #region Item Collection
        /// <summary>
        /// Counts each item of one page under the key its content type maps to, then walks into
        /// folders to count their contents too.
        /// </summary>
        private void AddListItems(SPListItemCollection itemsCol, ref Dictionary<string, ContentType> dictCT, SPList list, string guid)
        {
            string key = "";
            try
            {
                foreach (SPListItem item in itemsCol)
                {
                    // Items with no content type, or a hidden one, are not counted.
                    if (item.ContentType == null || item.ContentType.Hidden || item.ContentType.Group.ToLower() == "_hidden") continue;

                    key = item.ContentType.Name.ToString();
                    string sParent = item.ContentType.Parent.Name.ToString();
                    // Uses the same key rule as AddListToDict: the plain name only when it is
                    // stored and equals the parent's name, otherwise name plus parent.
                    if (!(dictCT.ContainsKey(key) && key == sParent)) key = key + sParent;

                    // A folder item is counted under its own type before its contents are walked.
                    ProcessItemNames(item, ref dictCT, list, guid, key);

                    if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        // Get it's folder items
                        var tmpDictCT = dictCT;
                        // A lambda cannot capture a ref parameter, so the local copy is captured
                        // instead; it refers to the same dictionary, so the nested calls update it
                        // directly.
                        SPAccess.GetFolderItems(item.ParentList, item.Folder, iCol =>
                                                {
                                                    AddListItems(iCol, ref tmpDictCT, list, guid);
                                                });
                        dictCT = tmpDictCT;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "AddListItems");
            }
        }

        /// <summary>
        /// Counts the item under its key (the content type name, or name plus parent as
        /// AddListToDict stores it) only when that key exists, so items of filtered or excluded
        /// types are dropped.
        /// </summary>
        private void ProcessItemNames(SPListItem item, ref Dictionary<string, ContentType> dictCT, SPList list, string guid, string key)
        {
            string sItemName = "";
            string sListName = Common.GetDisplayName(list, false);
            try
            {
                // The item's own name is read but not used; counting goes by the key passed in.
                if (item.ContentType.Name != null)
                {
                    string cName = item.ContentType.Name.ToString();

                    if (dictCT.Keys.Contains(key))
                    {
                        sItemName = Common.GetDisplayName(item, false);

                        // The item URL joins the web URL and the item's Url with a slash.
                        string itemurl = item.ParentList.ParentWeb.Url + "/" + item.Url.ToString();
                        IncrementItemCount(ref dictCT, sListName, guid, key, sItemName, itemurl);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "ProcessItemNames");
            }
        }

        #endregion

        /// <summary>
        /// Prepends each title, so fields A, B, C give "C; B; A; ", in reverse order with a
        /// trailing separator; an empty collection gives "".
        /// </summary>
        private void GetColumnNames(SPFieldCollection fields, ref string sFields)
        {
            sFields = "";
            foreach (SPField fld in fields)
            {
                sFields = fld.Title.ToString() + "; " + sFields;
            }
        }

    }
}
