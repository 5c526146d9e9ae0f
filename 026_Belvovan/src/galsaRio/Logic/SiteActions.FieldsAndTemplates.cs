/*
 * Holds helpers that carry list data, task assignments and template checks between a source and a
 * destination SharePoint site, plus field filtering for list-mapping screens. GetMetadata walks
 * list items depth-first, folder before children, and collects dates, authors and document IDs
 * into a caller-owned list. AssignTaskItems relies on the sourceTargetListItemPairs map having
 * been filled first, because it finds destination items only through that map. PopulateFields
 * narrows a list's fields to visible, editable, non-lookup columns (user fields excepted) sorted
 * by title, and GetListFieldsProp turns such a list into a property dictionary. CheckTemplateCore
 * decides template compatibility, and OverwriteBlockedSiteTemplate lets an OverwriteTemplates.xml
 * file in the app data folder override or veto that decision.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.IO;
using System.Net.Mail;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using System.DirectoryServices;


using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;

using Belvovan.CommonCore;
using Belvovan.Datalayer;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    public partial class SiteActions : IDisposable
    {
        /// <summary>
        /// The switch's level comes from the application's trace switch configuration under the
        /// name "SiteActions"; it is handed to LoggingUtil when reading the override file fails.
        /// </summary>
        public static TraceSwitch SiteActionsSwitch = new TraceSwitch("SiteActions", "Site Actions Timing switch");
        
        #region public static void SetMetadataDefaults(MovingSiteParameters param)
        public static void SetMetadataDefaults(MovingSiteParameters param)
        {
            List<string> sourceArea = new List<string>();
            List<string> destArea = new List<string>();
            // The term-store comparison runs before any site is opened, so an incompatible pair
            // costs no SPSite allocation.
            if (!VersionCompatible.SitesAreUsingSameTermStore(param.SourceSiteURL, param.DestionationSiteFullURL)) { return; }

            List<xcMetadataDefaults> sourceDefaults = GetSiteMetadataDefaults(param.SourceSiteURL);
            // A source with no defaults also returns before the destination site is opened.
            if (sourceDefaults.Count == 0) { return; }
            using (SPSite destSite = new SPSite(param.DestionationSiteFullURL))
            {
                using (SPWeb destWeb = destSite.OpenWeb())
                {
                    string sDestSiteTitle = destWeb.Site == null ? destWeb.Name : destWeb.Title;
                    bool bDestRootWeb = destWeb.IsRootWeb;
                }
            }
        }
        #endregion

        #region public void AssignTaskItems(MovingSiteParameters param)
        /// <summary>
        /// Appends one xcMetadata per item to listItems and, for folders with recursive set, then
        /// all descendants, so the list ends up in pre-order with each folder just before its
        /// contents.
        /// </summary>
        private static void GetMetadata(List<xcMetadata> listItems, SPWeb web, SPListItem item, bool collectDocId, bool recursive)
        {
            xcMetadata listItem = new xcMetadata();
            listItem.ItemId = item.UniqueId;
            // A list item with no Folder object is treated as a file, which includes plain list
            // items in non-library lists.
            if (item.Folder == null)
            {
                listItem.ListItemType = SPDeploymentObjectType.File;
            }
            else
            {
                listItem.ListItemType = SPDeploymentObjectType.Folder;
            }
            // Created and Modified are stored in the web's regional time zone, so they are shifted
            // to UTC using that web's settings; a different web's zone would shift them wrongly.
            listItem.CreatedDate = web.RegionalSettings.TimeZone.LocalTimeToUTC(Convert.ToDateTime(item["Created"]));
            listItem.ModifiedDate = web.RegionalSettings.TimeZone.LocalTimeToUTC(Convert.ToDateTime(item["Modified"]));
            // User fields hold values in the form "id;#display name", so index 1 is the name part;
            // for "7;#Some User" CreatedBy becomes "Some User". A value without ";#" makes the
            // index throw.
            listItem.CreatedBy = item["Author"].ToString().Split(new string[] { ";#" }, StringSplitOptions.None)[1];
            listItem.ModifiedBy = item["Editor"].ToString().Split(new string[] { ";#" }, StringSplitOptions.None)[1];
            // Document IDs are read only for files, only on version 14 or later and only when the
            // caller asks; otherwise DocumentID keeps its default.
            if (listItem.ListItemType == SPDeploymentObjectType.File && VersionCompatible.VersionNumber >= SPVersion.SPV14 && collectDocId)
            {
                // Reading _dlc_DocId can throw where the column is absent, and the empty catch
                // leaves DocumentID unset rather than stopping the walk.
                try
                {
                    if (item["_dlc_DocId"] != null)
                    {
                        listItem.DocumentID = item["_dlc_DocId"].ToString();
                    }
                }
                catch { }
            }
            // The item is added before its children are visited, which gives the folder-first
            // order.
            listItems.Add(listItem);
            if (listItem.ListItemType == SPDeploymentObjectType.Folder && recursive)
            {
                // Every page of the folder's children is read.
                SPAccess.GetFolderItems(item.ParentList, item.Folder, folderItems =>
                {
                    foreach (SPListItem listItemInFolder in folderItems)
                    {
                        // The same listItems, web and flags go down every level, so nesting depth
                        // is limited only by the call stack.
                        GetMetadata(listItems, web, listItemInFolder, collectDocId, recursive);
                    }
                });
            }
        }
        /// <summary>
        /// Sets "Assigned To" on destination items by turning each source item ID into a
        /// destination unique ID through sourceTargetListItemPairs; source items with no pair are
        /// skipped.
        /// </summary>
        public void AssignTaskItems(MovingSiteParameters param)
        {
            using (SPSite destinationSite = new SPSite(param.DestionationSiteFullURL))
            {
                using (SPWeb destinationWeb = destinationSite.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, destinationSite.ServerRelativeUrl)))
                {
                    // AllowUnsafeUpdates is switched on for the whole loop and back off after it,
                    // so every SystemUpdate inside runs with it enabled.
                    destinationWeb.AllowUnsafeUpdates = true;
                    SPListItem destinationItem;
                    foreach (xcAssignedItems item in param.SourceAssignedItems)
                    {
                        if (sourceTargetListItemPairs.ContainsKey(item.ItemId))
                        {
                            // The destination list is looked up by param.DestionationObjectGuid
                            // for every item, so all assigned items must belong to that one list.
                            destinationItem = destinationWeb.Lists[param.DestionationObjectGuid].GetItemByUniqueId(sourceTargetListItemPairs[item.ItemId]);
                            try
                            {
                                // The user is looked up in AllUsers by the login stored in
                                // AssignedTo; a user missing from the destination makes this
                                // throw, and the empty catch skips only that item.
                                SPUser spuser = destinationWeb.AllUsers[item.AssignedTo];
                                SPFieldUserValue SPAssignTo = new SPFieldUserValue(destinationWeb, spuser.ID, spuser.LoginName);
                                destinationItem["Assigned To"] = SPAssignTo;
                                // SystemUpdate(false) saves the value without changing Modified or
                                // Editor and without adding a new version.
                                destinationItem.SystemUpdate(false);
                            }
                            catch { }
                        }
                    }
                    destinationWeb.AllowUnsafeUpdates = false;
                }
            }
        }
        /// <summary>
        /// Assigns one task item, found by its integer ID in the list named taskListName, to the
        /// user with the given login in SiteUsers; unlike AssignTaskItems, lookup failures are not
        /// caught and reach the caller.
        /// </summary>
        private static void UpdateTaskAssignedTo(string siteURL, string webUrl, string taskListName, string loginName, string email, int itemID)
        {
            using (SPSite destinationSite = new SPSite(siteURL))
            {
                using (SPWeb site = destinationSite.OpenWeb(webUrl))
                {
                    SPListItem destinationItem = site.Lists[taskListName].GetItemById(itemID);
                    // AllowUnsafeUpdates is turned on only after the item is fetched, just before
                    // the write, and turned off after SystemUpdate.
                    site.AllowUnsafeUpdates = true;
                    SPUser spuser = site.SiteUsers[loginName];
                    SPFieldUserValue SPAssignTo = new SPFieldUserValue(site, spuser.ID, spuser.LoginName);
                    destinationItem["Assigned To"] = SPAssignTo;
                    destinationItem.SystemUpdate(false);
                    site.AllowUnsafeUpdates = false;
                }
            }
        }
        #endregion

        #region public static void AddComment(IEnumerable<XElement> element, string comment)
        /// <summary>
        /// Puts the comment text before every element in the sequence; an empty sequence changes
        /// nothing.
        /// </summary>
        public static void AddComment(IEnumerable<XElement> element, string comment)
        {
            XComment commentElement = new XComment(comment);

            foreach (XElement xmlElement in element)
            {
                // LINQ to XML clones a node that already has a parent when it is added again, so
                // each element gets its own copy of the one XComment.
                xmlElement.AddBeforeSelf(commentElement);
            }
        }
        #endregion

        #region public static List<SPField> PopulateFields(SPList spList)
        /// <summary>
        /// To fetch and add List fields into a collection 
        /// </summary>
        /// <param name="spList"></param>
        /// <returns>Collection of SPField</returns>
        public static List<SPField> PopulateFields(SPList spList)
        {
            // The count is read once before the loop, and fields are taken by index from the
            // list's Fields collection.
            int fieldCount = spList.Fields.Count;
            List<SPField> fieldsCollection = new List<SPField>();
            SPField field = null;
            // Each field must pass every filter below to be kept; the first one that fails skips
            // it with continue.
            for (int fieldIndex = 0; fieldIndex < fieldCount; fieldIndex++)
            {
                field = spList.Fields[fieldIndex];
                switch (field.Type)
                {
                    //This condition added to prevent adding following column types

                    case SPFieldType.Computed:
                    case SPFieldType.File:
                    case SPFieldType.Integer:
                    case SPFieldType.Recurrence:
                    case SPFieldType.CrossProjectLink:
                    case SPFieldType.AllDayEvent:
                        // Inside a switch within a loop, continue moves straight to the next
                        // field, while break in the default case only leaves the switch.
                        continue;
                    default:
                        break;
                }
                //This condition added to prevent adding following column types

                if (field.TypeAsString == "TaxonomyFieldType")
                {
                    continue;
                }
                // SPFieldUser derives from SPFieldLookup, so this drops true lookups while letting
                // person fields through.
                if (field is SPFieldLookup)
                {
                    if (field.Type != SPFieldType.User)
                    {
                        continue;
                    }
                }
                // The remaining checks drop fields that are hidden from list settings, read-only,
                // fixed in position or hidden.
                if (field.ShowInListSettings == false)
                {
                    continue;
                }
                if (field.ReadOnlyField)
                {
                    continue;
                }
                if (field.Reorderable == false)
                {
                    continue;
                }
                if (field.Hidden == true)
                {
                    continue;
                }
                fieldsCollection.Add(field);
            }
            // Sorted case-insensitively by Title through CompareSPFieldName, so titles "beta" and
            // "Alpha" come out as "Alpha", "beta".
            fieldsCollection.Sort(CompareSPFieldName);
            return fieldsCollection;
        }
        #endregion

        #region public static List<IxcCPField> PopulateFields(IxcCPList spList)
        /// <summary>
        /// Applies the same filters as the SPList overload to IxcCPField objects and returns them
        /// sorted by title.
        /// </summary>
        public static List<IxcCPField> PopulateFields(IxcCPList spList)
        {
            int fieldCount = spList.Fields.Count;
            List<IxcCPField> fieldsCollection = new List<IxcCPField>();
            IxcCPField field = null;
            for (int fieldIndex = 0; fieldIndex < fieldCount; fieldIndex++)
            {
                field = spList.Fields[fieldIndex];
                // FieldType here plays the role that Type plays in the SPList overload.
                switch (field.FieldType)
                {
                    //This condition added to prevent adding following column types

                    case SPFieldType.Computed:
                    case SPFieldType.File:
                    case SPFieldType.Integer:
                    case SPFieldType.Recurrence:
                    case SPFieldType.CrossProjectLink:
                    case SPFieldType.AllDayEvent:
                        continue;
                    default:
                        break;
                }
                //This condition added to prevent adding following column types

                if (field.TypeAsString == "TaxonomyFieldType")
                {
                    continue;
                }
                if (field != null && field is SPFieldLookup)
                {
                    if (field.FieldType != SPFieldType.User)
                    {
                        continue;
                    }
                }
                if (field.ShowInListSettings == false)
                {
                    continue;
                }
                if (field.ReadOnlyField)
                {
                    continue;
                }
                if (field.Reorderable == false)
                {
                    continue;
                }
                if (field.Hidden == true)
                {
                    continue;
                }
                fieldsCollection.Add(field);
            }
            // string.Compare with no case flag is culture-sensitive and case-sensitive, so titles
            // differing only in case may order differently than in the SPList overload.
            fieldsCollection.Sort(delegate (IxcCPField x, IxcCPField y) { return string.Compare(x.Title, y.Title); });
            return fieldsCollection;
        }
        #endregion

        #region public static Dictionary<string, List<string>> GetListFieldsProp(List<SPField> fields)
        /// <summary>
        /// To add list field properties into an collection with field's InternalName as key
        /// </summary>
        /// <param name="fields"></param>
        /// <returns>Dictionary<string, List<string>></returns>
        public static Dictionary<string, List<string>> GetListFieldsProp(List<SPField> fields)
        {
            // Each entry maps InternalName to a five-item list: type name, internal name, title,
            // field ID and lookup list ID.
            Dictionary<string, List<string>> destlistFieldDictionary = new Dictionary<string, List<string>>();
            foreach (SPField Otherfield in fields)
            {
                // Non-lookup fields, and lookups without a target list, get an empty string in the
                // fifth slot.
                string lookupFieldName = "";
                SPFieldLookup lField = Otherfield as SPFieldLookup;
                if (lField != null)
                    if (lField.LookupList != null)
                        lookupFieldName = lField.LookupList.ToString();

                List<string> fieldProp = new List<string> { Otherfield.Type.ToString(), Otherfield.InternalName, Otherfield.Title, Otherfield.Id.ToString(), lookupFieldName };
                // Dictionary.Add throws if two fields share an InternalName, so the input must
                // hold no duplicates.
                destlistFieldDictionary.Add(Otherfield.InternalName, fieldProp);
            }
            return destlistFieldDictionary;
        }
        #endregion

        #region public static int CompareSPFieldName<T>(T x, T y)
        /// <summary>
        /// Used as the Comparison for List&lt;SPField&gt;.Sort; if either argument is not an
        /// SPField the pair counts as equal (0), so such items keep no defined order.
        /// </summary>
        public static int CompareSPFieldName<T>(T x, T y)
        {
            SPField a = x as SPField;
            SPField b = y as SPField;
            if (a != null && b != null)
            {
                // The true flag makes the title comparison ignore case.
                return String.Compare(a.Title, b.Title, true);
            }
            return 0;
        }
        #endregion

        #region protected static void SetValidationPageRow(string section, string value, DataTable table)
        /// <summary>
        /// This function will add section and value into success page data table.
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="value">Value</param>
        /// <param name="table">DataTable</param>
        protected static void SetValidationPageRow(string section, string value, DataTable table)
        {
            // The table must already have "Section" and "Value" columns, or the assignments throw.
            DataRow newRow = table.NewRow();
            newRow["Section"] = section;
            newRow["Value"] = value;
            // newRow.Table is the table that created the row, so the row is appended to the same
            // table.
            newRow.Table.Rows.Add(newRow);
        }
        #endregion

        #region public static string[] GetSiteLists(SPWeb web)
        /// <summary>
        /// Get the lists of current site
        /// </summary>
        /// <param name="web"></param>
        /// <returns>Array of string</returns>
        public static string[] GetSiteLists(SPWeb web)
        {
            // Titles are returned in the order web.Lists enumerates them, and hidden lists are
            // left out.
            List<string> lists = new List<string>();
            foreach (SPList list in web.Lists)
            {
                if (!list.Hidden)
                {
                    lists.Add(list.Title);
                }
            }
            return lists.ToArray();
        }
        #endregion
        #region public static void CheckTemplateCore(SPWebTemplateCollection tempCol, string nType, ref bool tempExist, string sourceTemplate, string sourceType)
        /// <summary>
        /// Sets tempExist to true when sourceTemplate fits the destination kind in nType, and
        /// throws when the override file forbids it; tempExist is never set back to false except
        /// through an override, so the caller's initial value stands when nothing matches.
        /// </summary>
        public static void CheckTemplateCore(SPWebTemplateCollection tempCol, string nType, ref bool tempExist, string sourceTemplate, string sourceType)
        {
            string direction = "";
            string destinationType = "";
            string sourceTemplateType = "";
            #region Site Template Type
            // Destination codes: WEB and SITE map to "S", WAP to "SC", LIST and LIB to "L"; any
            // other value leaves an empty code.
            switch (nType)
            {
                case "WEB":
                    destinationType = "S";
                    break;
                case "SITE":
                    destinationType = "S";
                    break;
                case "WAP":
                    destinationType = "SC";
                    break;
                case "LIST":
                    destinationType = "L";
                    break;
                case "LIB":
                    destinationType = "L";
                    break;
            }
            #endregion
            #region Site Template Type
            // Source codes differ from destination codes for SITE, which maps to "SC" here but to
            // "S" above.
            switch (sourceType)
            {
                case "WEB":
                    sourceTemplateType = "S";
                    break;
                case "SITE":
                    sourceTemplateType = "SC";
                    break;
                case "WAP":
                    sourceTemplateType = "SC";
                    break;
                case "LIST":
                    sourceTemplateType = "L";
                    break;
                case "LIB":
                    sourceTemplateType = "L";
                    break;
            }
            #endregion
            // The direction joins source and destination codes; sourceType "SITE" with nType "WEB"
            // gives "SC-S", and an unknown sourceType with nType "WEB" gives "-S".
            direction = sourceTemplateType + "-" + destinationType;
            if (direction != "L-L")
            {
                foreach (SPWebTemplate templateItem in tempCol)
                {
                    // Template names are compared case-insensitively, and every matching template
                    // in the collection is checked, not only the first.
                    if (sourceTemplate.ToLower() == templateItem.Name.ToLower())
                    {
                        // A template limited to neither root nor sub webs fits anywhere; otherwise
                        // WAP needs a root-web-only template and every other kind a sub-web-only
                        // one.
                        if (!templateItem.IsRootWebOnly && !templateItem.IsSubWebOnly)
                        {
                            tempExist = true;
                        }
                        else
                        {
                            if (nType == "WAP" ? templateItem.IsRootWebOnly : templateItem.IsSubWebOnly)
                                tempExist = true;
                        }
                        // In the override file, '#' in template names is written as '-', so
                        // "NAME#1" is looked up as "NAME-1"; each call reads the file again, so
                        // the second call repeats the load.
                        if (OverwriteBlockedSiteTemplate(sourceTemplate.Replace('#', '-'), direction) != null)
                        {
                            // An override value replaces the flag from the collection checks; when
                            // it says false, the message thrown depends on whether the destination
                            // is a site collection.
                            tempExist = Convert.ToBoolean(OverwriteBlockedSiteTemplate(sourceTemplate.Replace('#', '-'), direction));
                            if (!tempExist)
                            {
                                if (nType == "WAP")
                                {
                                    throw new Exception(xcAdminResources.SourceSiteTemplateNotCompatibleSC);
                                }
                                else
                                {
                                    throw new Exception(xcAdminResources.SourceSiteTemplateNotCompatibleSS);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // List-to-list moves skip the template collection entirely; only an explicit false
                // in the override file blocks them, and that throws an Exception with no message.
                if (OverwriteBlockedSiteTemplate(sourceTemplate.Replace('#', '-'), direction) != null)
                {
                    tempExist = Convert.ToBoolean(OverwriteBlockedSiteTemplate(sourceTemplate.Replace('#', '-'), direction));
                    if (!tempExist)
                    {
                        throw new Exception();
                    }
                }
            }
        }
        #endregion
        #region public static bool? OverwriteBlockedSiteTemplate(string sourceTemp, string direction)
        /// <summary>
        /// Returns null when OverwriteTemplates.xml is missing or no entry matches, otherwise the
        /// permission for the given direction; a null result tells CheckTemplateCore that no
        /// override applies.
        /// </summary>
        public static bool? OverwriteBlockedSiteTemplate(string sourceTemp, string direction)
        {
            string sourcetemp = sourceTemp;
            bool? canCreate = null;
            try
            {
                string filePath = Common.GetAppDataPath();
                if (File.Exists(Path.Combine(filePath, "OverwriteTemplates.xml")))
                {
                    XDocument templates = XDocument.Load(Path.Combine(filePath, "OverwriteTemplates.xml"));
                    if (templates != null)
                    {
                        // "L-L" reads ListTemplate elements and every other direction reads
                        // SiteTemplate elements, matched on an exact, case-sensitive
                        // SourceTemplateName.
                        string elementName = direction == "L-L" ? "ListTemplate" : "SiteTemplate";
                        // If several elements match, each overwrites canCreate in turn, so the
                        // last one in document order decides.
                        foreach (string value in templates.Descendants(elementName).Where(site => site.Attribute("SourceTemplateName").Value == sourcetemp).Select(e => (string)e))
                        {
                            if (elementName != "ListTemplate")
                            {
                                // A site template value is a string of flag characters where
                                // positions 0 to 3 stand for S-S, S-SC, SC-S and SC-SC; with
                                // "1010", S-S and SC-S give true and the other two give false.
                                char[] cArray = value.ToCharArray();
                                switch (direction)
                                {
                                    case "S-S":

                                       if (cArray[0] == '1')
                                        {
                                            canCreate = true;
                                        }
                                        else
                                        {
                                            canCreate = false;
                                        }
                                        break;
                                    case "S-SC":
                                        if (cArray[1] == '1')
                                        {
                                            canCreate = true;
                                        }
                                        else
                                        {
                                            canCreate = false;
                                        }

                                        break;
                                    case "SC-S":
                                        if (cArray[2] == '1')
                                        {
                                            canCreate = true;
                                        }
                                        else
                                        {
                                            canCreate = false;
                                        }
                                        break;
                                    case "SC-SC":
                                        if (cArray[3] == '1')
                                        {
                                            canCreate = true;
                                        }
                                        else
                                        {
                                            canCreate = false;
                                        }
                                        break;
                                    // A direction outside the four site combinations, such as one
                                    // with an empty code, leaves canCreate unchanged.
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // For list templates only the exact text "1" allows creation; any
                                // other text gives false.
                                if (value == "1")
                                {
                                    canCreate = true;
                                }
                                else
                                {
                                    canCreate = false;
                                }
                            }
                        }
                        return canCreate;
                    }
                }
            }
            catch (Exception ex)
            {
                // A matching element without a SourceTemplateName attribute or a site value
                // shorter than its needed position throws here; it is logged and whatever
                // canCreate held so far is returned.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString() + ". OverwriteTemplates.xml", SiteActionsSwitch);
            }
            return canCreate;
        }
        #endregion
        /// <summary>
        /// A class to hold destination error message and item type
        /// </summary>
        [Serializable]
        public class CopyOperationErrorMsg
        {
            /// <summary>
            /// Item type (site/list)
            /// </summary>
            public CopyOperationErrorType ErrorType { get; set; }

            /// <summary>
            /// Error message string
            /// </summary>
            public string ErrorMessage { get; set; }
        }
        /// <summary>
        /// A class to hold copy operation errors
        /// </summary>
        [Serializable]
        public class CopyOperationResult
        {
            /// <summary>
            /// An error string
            /// </summary>
            public CopyOperationErrorMsg Error { get; set; }

            /// <summary>
            /// Full path to temporary file
            /// </summary>
            public string FileNameToDelete { get; set; }
        }
        /// <summary>
        /// A class to hold data about Moving Site parameters
        /// </summary>
        [Serializable]
        public partial class MovingSiteParameters : ActionDataHolder, IValidatedModel, ICloneable
        {
            /// <summary>
            /// Public field with no reads or writes in this file.
            /// </summary>
            public bool validated;
        }
    }
}
