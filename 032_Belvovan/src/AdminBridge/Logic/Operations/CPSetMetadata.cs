/*
 * Collects column and content-type descriptions from SharePoint lists, webs, site collections, web
 * applications, the farm and the content type publishing hubs, and keys each entry by title. Each
 * entry is a ManagedMetadataColumnValues. GetListColumns and getListColumns build a flat
 * title-to-column map for one list and rename clashing titles with the owning content type or the
 * field id. GetTypes builds a three-level map from content type name to field type to field title.
 * populateTypeDict builds one such map from each content type collection, and MergeTypeDicts folds
 * these maps together. Sites are opened inside xcSecurity.RunWithElevatedPrivileges delegates, and
 * results gathered there are read once the delegate returns.
 */
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.Operations
{
    /// <summary>
    /// All members are static and keep no state between calls, so each call opens its own sites and
    /// webs and builds fresh dictionaries.
    /// </summary>
    public class CPSetMetadata
    {
        /// <summary>        
        /// Returns a list of columns.
        /// </summary>        
        /// <param name="list">The list parameter to get columns from</param> 
        /// <returns>
        /// Returns a list of columns.
        /// </returns>
        public static Dictionary<string, ManagedMetadataColumnValues> GetListColumns(PTTreeNode list, List<TypeField> typeFields, bool bAllowDuplicateKeys)
        {
            // The node type is uppercased before the comparison, so "list", "Lib" and "LISTITEM"
            // all pass; any other node type returns null rather than an empty map.
            if (list.type.ToUpper() != "LIST" && list.type.ToUpper() != "LIB" && list.type.ToUpper() != "LISTITEM")
            {
                return null;
            }
            var columns = new Dictionary<string, ManagedMetadataColumnValues>();
            // The delegate fills the columns dictionary declared outside it, so the result is
            // complete only after RunWithElevatedPrivileges returns.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (var site = SPAccessC.GetSite(list.SITEGUID))
                {
                    // The web is chosen from all webs of the site collection by matching its ID
                    // against the node's WEBGUID, and it is disposed when the using block ends.
                    using (var web = site.GetAllWebs().FirstOrDefault(w => w.ID == list.WEBGUID))
                    {
                        var cplist = web.Lists[list.guid];
                        foreach (var curField in cplist.Fields)
                        {
                            // An empty title means "do not add"; it stays empty when the title
                            // already exists and bAllowDuplicateKeys is true, so the first field
                            // keeps the name and the later one is dropped.
                            string title = string.Empty;
                            ManagedMetadataColumnValues mmc = null;
                            var tField = curField.GetTaxonomyField();
                            // A taxonomy field is taken with its term set, anchor and flags only
                            // when METADATA is among the requested kinds.
                            if (typeFields.Contains(TypeField.METADATA) && tField != null)
                            {
                                mmc = new ManagedMetadataColumnValues
                                {
                                    TermSetId = tField.TermSetId,
                                    FieldId = curField.Id,
                                    AllowFillIn = tField.Open,
                                    AllowMulti = tField.AllowMultipleValues,
                                    IsRequired = tField.Required,
                                    AnchorID = tField.AnchorId,
                                    TypeField = TypeField.METADATA
                                };
                            }
                            // Only a field not already taken as a taxonomy field is checked
                            // here, so with TypeField.ALL a taxonomy field keeps its details.
                            else if ((typeFields.Contains(TypeField.NUMERIC) && curField.FieldType == Microsoft.SharePoint.SPFieldType.Number) ||
                                (typeFields.Contains(TypeField.SINGLE_LINE_TEXT) && curField.FieldType == Microsoft.SharePoint.SPFieldType.Text) ||
                                (typeFields.Contains(TypeField.TEXT) && curField.FieldType == Microsoft.SharePoint.SPFieldType.Text) ||
                                typeFields.Contains(TypeField.ALL))
                            {
                                //we only need the Title so we don't need any translation here.
                                mmc = new ManagedMetadataColumnValues { TermSetId = Guid.Empty, FieldId = curField.Id };
                            }
                            // mmc is still null when the field matched none of the requested
                            // kinds, and such a field is skipped entirely.
                            if (mmc != null)
                            {
                                if (!columns.ContainsKey(curField.Title))
                                {
                                    title = curField.Title;
                                }
                                else
                                {
                                    // For example, a second field titled "Status" that belongs to
                                    // content type "Invoice" becomes "Status (Invoice)", and if
                                    // that key exists too it becomes "Status (Invoice,<field
                                    // id>)".
                                    if (!bAllowDuplicateKeys)
                                    {
                                        // The content type is looked up only for a clashing title,
                                        // which keeps the walk over content types off the common
                                        // path.
                                        var ctype = FindCTbySourceID(cplist, curField);
                                        if (ctype == null)
                                        {
                                            // With no owning content type found, the field id
                                            // alone tells the two titles apart, e.g. "Status
                                            // (<field guid>)".
                                            title = curField.Title + " (" + curField.Id + ")";
                                        }
                                        else
                                        {
                                            title = curField.Title + " (" + ctype.Name + ")";
                                            // still a duplicate
                                            if (columns.ContainsKey(title))
                                            {
                                                title = curField.Title + " (" + ctype.Name + "," +
                                                        curField.Id + ")";
                                            }
                                        }
                                    }
                                }

                                if (title != string.Empty)
                                {
                                    // A renamed title can still clash, and in that case the field
                                    // is left out silently and the earlier entry stays.
                                    if (!columns.ContainsKey(title))
                                    {
                                        columns.Add(title, mmc);
                                    }
                                }
                            }
                        }
                    }
                }
            });
            // A list with no matching fields yields an empty dictionary, not null.
            return columns;
        }

        /// <summary>
        /// Older string-based variant. columnType is matched case-insensitively against "METADATA",
        /// "NUMERIC", "SINGLE LINE TEXT", "TEXT" and "ALL". As in GetListColumns, the else-if
        /// takes a field either as a taxonomy entry or as a plain one, never both.
        /// </summary>
        public static Dictionary<string, ManagedMetadataColumnValues> getListColumns(PTTreeNode list, string columnType, bool bAllowDuplicateKeys)
        {
            if (list.type.ToUpper() != "LIST" && list.type.ToUpper() != "LIB" && list.type.ToUpper() != "LISTITEM")
            {
                return null;
            }
            var columns = new Dictionary<string, ManagedMetadataColumnValues>();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
            using (var site = SPAccessC.GetSite(list.SITEGUID))
            {
                using (var web = site.GetAllWebs().FirstOrDefault(w=>w.ID==list.WEBGUID))
                {
                    var cplist = web.Lists[list.guid];
                    foreach (var curField in cplist.Fields)
                    {
                        string title = string.Empty;
                        ManagedMetadataColumnValues mmc = null;
                        var tField = curField.GetTaxonomyField();
                        // Unlike GetListColumns, the taxonomy entry built here leaves TypeField
                        // unset.
                        if (columnType.ToUpper() == "METADATA" && tField != null)
                        {
                            mmc = new ManagedMetadataColumnValues
                            {
                                TermSetId = tField.TermSetId,
                                FieldId = curField.Id,
                                AllowFillIn = tField.Open,
                                AllowMulti=tField.AllowMultipleValues,
                                IsRequired=tField.Required,
                                AnchorID=tField.AnchorId
                            };
                            
                        } else if ((columnType.ToUpper() == "NUMERIC" && curField.FieldType == Microsoft.SharePoint.SPFieldType.Number) ||
                            (columnType.ToUpper() == "SINGLE LINE TEXT" && curField.FieldType == Microsoft.SharePoint.SPFieldType.Text)||
                            (columnType.ToUpper() == "TEXT" && curField.FieldType == Microsoft.SharePoint.SPFieldType.Text) ||
                            columnType.ToUpper()=="ALL")
                        {
                            //we only need the Title so we don't need any translation here.
                            mmc = new ManagedMetadataColumnValues { TermSetId = Guid.Empty, FieldId = curField.Id };
                        }
                        if (mmc != null)
                        {
                            // The duplicate handling below works the same way as in
                            // GetListColumns, renaming or dropping a field according to
                            // bAllowDuplicateKeys.
                            if (!columns.ContainsKey(curField.Title))
                            {
                                title = curField.Title;
                            }
                            else
                            {
                                if (!bAllowDuplicateKeys)
                                {
                                    var ctype = FindCTbySourceID(cplist, curField);
                                    if (ctype == null)
                                    {
                                        title = curField.Title + " (" + curField.Id + ")";
                                    }
                                    else
                                    {
                                        title = curField.Title + " (" + ctype.Name + ")";
                                        // still a duplicate
                                        if (columns.ContainsKey(title))
                                        {
                                            title = curField.Title + " (" + ctype.Name + "," +
                                                    curField.Id + ")";
                                        }
                                    }
                                }
                            }

                            if (title != string.Empty)
                            {
                                if (!columns.ContainsKey(title))
                                {
                                    columns.Add(title, mmc);
                                }
                            }
                        }
                    }
                }
            }
            });
            return columns;
        }

        /// <summary>
        /// Finds the content type of the list that carries the same field, judged by field Id and
        /// matching SourceId; the first such type wins and null comes back when none matches.
        /// </summary>
        public static IxcCPContentType FindCTbySourceID(IxcCPList slist, IxcCPField field)
        {
            var sourceId = field.SourceId;
            foreach (var ct in slist.ContentTypes)
            {
                // A content type whose Fields indexer throws for this Id is treated as not holding
                // the field, and the loop moves on to the next type.
                try
                {
                    var ctField = ct.Fields[field.Id];
                    if (ctField != null && ctField.SourceId == sourceId)
                        return ct;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>        
        /// Gets a list of Content Types defined in the destination scope.
        /// </summary>        
        /// <param name="list">The list to check for the types</param>
        /// <param name="filter">The filter string for the result</param> 
        /// <returns>
        /// Returns a list of Content types and the fields in dictionary format.
        /// </returns>
        public static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> getListTypes(PTTreeNode list, string filter)
        {
            // slist is assigned inside the elevated delegate and its content types are read after
            // the delegate returns.
            IxcCPList slist = null;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
            using (var site = SPAccessC.GetSite(list.SITEGUID))
            {
                using (var web = site.GetAllWebs().FirstOrDefault(w=>w.ID==list.WEBGUID))
                {
                    
                    slist = web.Lists[list.guid];
                }
            }
            });
            // Uses the same filter rules as every other content type source, so a list's types
            // merge cleanly with the rest in GetTypes.
            return populateTypeDict(filter, slist.ContentTypes);
        }

        /// <summary>
        /// Builds content type name -&gt; field type key -&gt; field title -&gt; column values for
        /// one collection. A null collection gives an empty map, which lets callers merge without
        /// checking.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> populateTypeDict(string filter, IxcCPContentTypeCollection types)
        {
            var typeDict = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();

            if (types == null)
            {
                return typeDict;
            }

            IEnumerable<IxcCPContentType> filteredTypes = null;

            // A null or empty filter keeps every content type.
            if (string.IsNullOrEmpty(filter))
            {
                filteredTypes = types;
            }
            else
            {
                // The type name and the filter are both lowercased, so the match is
                // case-insensitive.
                filteredTypes = types.Where(t => t.Name.ToLower().Contains(filter.ToLower()));
            }

            foreach (var type in filteredTypes)
            {
                string ctTitle = type.Name;
                // Two content types with the same name share one entry, so their fields are pooled
                // under that name.
                if (!typeDict.ContainsKey(ctTitle))
                {
                    typeDict.Add(ctTitle, new Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>());
                }

                foreach (var field in type.Fields) //each field inside the the current 
                {
                    var sourceType = typeDict[ctTitle];
                    var txnmyField = field.GetTaxonomyField();
                    // The middle key is "METADATA" for taxonomy fields and otherwise the
                    // SPFieldType name, such as "Number" or "Text".
                    string fType = GetFieldType(txnmyField, field);
                    // Fetches or creates the bucket for this field type inside the current content
                    // type's entry.
                    var sourceFieldTitle = GetSourceFieldTitle(ref sourceType, fType);
                    // Non-taxonomy fields get Guid.Empty as their term set id.
                    var termSetId = GetTermSetId(txnmyField);

                    // Within one content type and field type bucket, the first field with a given
                    // title is kept and later ones with that title are ignored.
                    if (!sourceFieldTitle.ContainsKey(field.Title))
                    {
                        if (txnmyField != null)
                        {
                            sourceFieldTitle.Add(field.Title, new ManagedMetadataColumnValues
                            {
                                TermSetId = termSetId,
                                FieldId = field.Id,
                                AllowFillIn=txnmyField.Open,
                                AllowMulti=txnmyField.AllowMultipleValues,
                                IsRequired=txnmyField.Required,
                                AnchorID=txnmyField.AnchorId
                            });
                        }
                        else
                        {
                            sourceFieldTitle.Add(field.Title, new ManagedMetadataColumnValues
                            {
                                TermSetId = termSetId,
                                FieldId = field.Id
                            });
                        }
                    }

                }
            }

            return typeDict;
        }

        /// <summary>
        /// Get-or-create helper: after the call, sourceType always holds a dictionary under
        /// fieldType, and that same dictionary is returned.
        /// </summary>
        private static Dictionary<string, ManagedMetadataColumnValues> GetSourceFieldTitle(ref Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>> sourceType, string fieldType)
        {
            if (!sourceType.ContainsKey(fieldType))
            {
                sourceType.Add(fieldType, new Dictionary<string, ManagedMetadataColumnValues>());
            }
            return sourceType[fieldType];
        }

        private static string GetFieldType(IxcCPTaxonomyField txnmyField, IxcCPField field)
        {
            if (txnmyField == null)
            {
                // SPFieldType.ToString gives the enum member name, so these keys read like
                // "Number" or "Choice".
                return field.FieldType.ToString(); //top lvl type, medatadata or not
            }
            else
            {
                return "METADATA";
            }
        }

        private static Guid GetTermSetId(IxcCPTaxonomyField txnmyField)
        {
            // new Guid() is Guid.Empty, which is the value returned for a non-taxonomy field.
            var termSetId = new Guid();
            if (txnmyField != null)
            {
                termSetId = txnmyField.TermSetId;
            }
            return termSetId;
        }

        /// <summary>
        /// Walks every web application of the farm and merges their content type maps into one.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> GetTypesFARM(string filterText)
        {
            var types = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();
            foreach (var wap in CPFarmClassic.Instance.Waps)
            {
                MergeTypeDicts(GetTypesWap(wap.Id, filterText), ref types);
            }
            return types;
        }

        /// <summary>
        /// Reads the site collections of one web application and merges the content types of each
        /// into one map.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> GetTypesWap(Guid wapId, string filterText)
        {
            var output = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();
            var wap = CPWapClassic.GetInstance(wapId);

            var sites = wap.Sites;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                foreach (var site in sites)
                {
                    // Site collections locked read-only are skipped, so their content types never
                    // reach the output.
                    if (site.GetLock() != CPLock.ReadOnly)
                    {
                        // Each site collection is opened and disposed in turn inside the elevated
                        // delegate.
                        using (var current = SPAccessC.GetSite(site.ID))
                        {
                            MergeTypeDicts(GetContentTypesSite(current, filterText), ref output);
                        }
                    }
                }
            });
            return output;
        }

        /// <summary>
        /// Takes both the web-level and the list-level content types of every web in the site
        /// collection, so a type defined on a web and again on its lists is merged under one name.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> GetContentTypesSite(IxcCPSite site, string filter)
        {
            var output = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();

            // GetAllWebs yields every web of the site collection, not only the root web, despite
            // the loop variable's name.
            foreach (var root in site.GetAllWebs())
            {
                var lists = root.Lists;
                MergeTypeDicts(populateTypeDict(filter, root.ContentTypes), ref output);

                foreach (var list in lists)
                {
                    MergeTypeDicts(populateTypeDict(filter, list.ContentTypes), ref output);
                }
            }

            return output;
        }

        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> GetCommonTypes(string filterText)
        {
            var output = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();

            // The term stores come from the taxonomy session of the configuration site, and each
            // store may name a content type publishing hub site.
            foreach (var store in SPAccessC.GetTaxonomySession(SPAccessC.GetCPConfigurationSite().Site).TermStores)
            {
                if (store.ContentTypePublishingHub != null)
                {
                    try
                    {

                        // The hub is opened by the string form of its ContentTypePublishingHub
                        // value, and only that site's root web content types are read.
                        using (var site = SPAccessC.GetSite(store.ContentTypePublishingHub.ToString()))
                        {
                            string message = "Merging types for store '" + store.Name + "' in content type publishing hub '" + store.ContentTypePublishingHub.ToString() + "' from RootWeb '" + site.RootWeb.Title + "'.";
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, message, CoreCommon.MetaDataSwitch);
                            MergeTypeDicts(populateTypeDict(filterText, site.RootWeb.ContentTypes), ref output);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A hub that cannot be opened or read is logged at Error level, and the
                        // loop goes on to the next store.
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, CoreCommon.MetaDataSwitch);
                        continue;
                    }
                }
                else
                {
                    // Stores without a hub are only traced at Verbose level and add nothing to the
                    // output.
                    string message = "ContentTypePublishingHub is null for store '" + store.Name + "'.";
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, message, CoreCommon.MetaDataSwitch);
                }
            }

            return output;
        }

        /// <summary>
        /// Merges sourceData into result. A content type name that result does not yet have is
        /// added with the source's inner dictionary object itself. A name it already has is merged
        /// bucket by bucket through MergeValueTypes.
        /// </summary>
        private static void MergeTypeDicts(Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> sourceData, ref Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> result)
        {
            foreach (var sourceTypes in sourceData)
            {
                var sourceTypeName = sourceTypes.Key;
                var sourceTypeValue = sourceTypes.Value;

                if (!result.ContainsKey(sourceTypeName))
                {
                    result.Add(sourceTypeName, sourceTypeValue);

                }
                else //compare and merge values   
                {
                    var destTypeValue = result[sourceTypeName];
                    // destTypeValue refers to the dictionary stored in result, so changes made by
                    // MergeValueTypes land in result directly.
                    MergeValueTypes(sourceTypeValue, ref destTypeValue);
                }
            }
        }

        /// <summary>
        /// For each field type bucket in source, creates a matching empty bucket in result when it
        /// is missing, then copies the titles across.
        /// </summary>
        private static void MergeValueTypes(Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>> source, ref Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>> result)
        {
            foreach (var sourceValues in source)
            {
                var sourceValuesValue = sourceValues.Value;
                var sourceValueName = sourceValues.Key;
                
                var sourceValue = result.ContainsKey(sourceValueName);
                Dictionary<string, ManagedMetadataColumnValues> destValueType = null;
                if( sourceValue == false)
                {
                    result.Add(sourceValueName, new Dictionary<string, ManagedMetadataColumnValues>());
                    destValueType = result[sourceValueName];
                }
                else
                {
                    destValueType = result[sourceValueName];
                }


                // Titles already present in the destination bucket are left untouched, so the
                // earlier source wins for each field title.
                MergeValuesTitles(ref sourceValuesValue, ref destValueType);
            }
        }

        /// <summary>
        /// Adds only the titles result lacks. For example, source {A, B} merged into result {B}
        /// gives {B (unchanged), A}.
        /// </summary>
        private static void MergeValuesTitles(ref Dictionary<string, ManagedMetadataColumnValues> source, ref Dictionary<string, ManagedMetadataColumnValues> result)
        {
            foreach (var sourceVals in source)
            {
                var sourceVal = sourceVals.Value;
                string sourceValName = sourceVals.Key;

                if (!result.ContainsKey(sourceValName))
                {
                    result.Add(sourceValName, sourceVal);
                }
            }
        }

        /// <summary>
        /// The content types of the content type publishing hubs, merged with those under each
        /// selected farm, web application, site collection, web or list.
        /// </summary>
        public static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> GetTypes(List<PTTreeNode> selection, string filterText)
        {
            // Hub content types are gathered first, so on a clash of content type, field type and
            // title, the hub's values are kept over those from the selection.
            var types = GetCommonTypes(filterText);
            foreach (PTTreeNode node in selection)
            {
                // The switch compares node.type exactly, so nodes of any other type or case, such
                // as "LIB" or "LISTITEM", add nothing to the result.
                switch (node.type)
                {
                    case "FARM":
                        // A FARM node reads every web application, so selecting the farm together
                        // with a WAP inside it reads that WAP twice; the merge keeps the first
                        // values.
                        MergeTypeDicts(GetTypesFARM(filterText), ref types);
                        break;
                    case "WAP":
                        MergeTypeDicts(GetTypesWap(node.guid, filterText), ref types);
                        break;
                    case "SITE":
                    case "WEB":
                        // found is filled inside the elevated delegate and merged into types only
                        // once the delegate has returned.
                        var found = new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();
                        xcSecurity.RunWithElevatedPrivileges(delegate
                        {
                            using (var site = SPAccessC.GetSite(node.SITEGUID))
                            {
                                // A SITE node covers all webs and lists of the site collection,
                                // while a WEB node covers only the web whose ID equals node.guid
                                // and that web's lists.
                                if (node.type == "SITE")
                                {
                                    found = GetContentTypesSite(site, filterText);
                                }
                                else
                                {
                                    using (var web = site.GetAllWebs().FirstOrDefault(w => w.ID == node.guid))
                                    {
                                        MergeTypeDicts(populateTypeDict(filterText, web.ContentTypes), ref found);
                                        foreach (var list in web.Lists)
                                            MergeTypeDicts(populateTypeDict(filterText, list.ContentTypes), ref found);
                                    }
                                }
                            }
                        });
                        MergeTypeDicts(found, ref types);
                        break;
                    case "LIST":
                        // A LIST node goes through getListTypes, which reads only that list's
                        // content types.
                        MergeTypeDicts(getListTypes(node, filterText), ref types);
                        break;
                }
            }
            // The merged map is returned even when the selection is empty, and then it holds the
            // hub content types only.
            return types;
        }
    }
}
