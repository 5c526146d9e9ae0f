/*
 * Starts the Create Managed Metadata action and reads taxonomy and content type details from
 * SharePoint lists for it. Data and Errors are created the first time they are read.
 * ExecuteActionSync hands the data to ActionManager and returns the resulting action data.
 * getTaxanomyInfo finds the term store and term set behind one column, and getListTypes maps a
 * list's content types to their columns grouped by field type. mergeTypeDicts combines two such
 * maps and drops any content type whose shape differs between them.
 */
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System;
using System.Collections.Generic;


namespace Belvovan.Core.OuterModel.Operations
{
    /// <summary>
    /// Model that starts the Create Managed Metadata action
    /// </summary>
    public class CreateManagedMetadataModel
    {
        private CreateManagedMetadataData _data;
        /// <summary>
        /// Never returns null: a new CreateManagedMetadataData is created the first time Data is
        /// read if it was not set before.
        /// </summary>
        public CreateManagedMetadataData Data 
        { 
            get 
            { 
                if (_data == null)
                    _data = new CreateManagedMetadataData();
                return _data;
            }
            set 
            {
                _data = value; 
            }
        }
        private List<string> errors;
        public List<string> Errors
        {
            get
            {
                if (errors == null)
                    errors = new List<string>();
                return errors;
            }
        }

        /// <summary>
        /// Starts the Create Managed Metadata action
        /// </summary>
        public galsaRio.Logic.ActionDataHolder ExecuteActionSync(string taskID, string guid, string type, bool isFromScheduler)
        {
            // Passes the backing field _data rather than the Data property, so no default object
            // is created here; if Data was never read or set, null is passed on.
            ActionManager actMplb = new ActionManager();
            actMplb.CreateManagedMetadataAction(taskID, _data, guid, type, isFromScheduler);
            return actMplb.TraverseObj.ActionData;
        }

        /// <summary>
        /// Method used for getting termStore and term set ID
        /// </summary>
        public static void getTaxanomyInfo(galsaRio.Logic.PTTreeNode list, string columnName, out Guid termStoreId, out Guid termSetId)
        {
            // Opens the web through AllWebs using the node's GUIDs, then checks the named column
            // of the list. SspId is used as the term store ID.
            using (SPSite site = new SPSite(list.SITEGUID))
            {
                using (SPWeb web = site.AllWebs[list.WEBGUID])
                {
                    SPList spList = web.Lists[list.guid];
                    if (spList.Fields[columnName] is TaxonomyField)
                    {
                        TaxonomyField tax = spList.Fields[columnName] as TaxonomyField;
                        termStoreId = tax.SspId;
                        termSetId = tax.TermSetId;
                        return;
                    }
                }
            }
            // Reached only when the column is not a TaxonomyField, so both out values are
            // Guid.Empty.
            termStoreId = Guid.Empty;
            termSetId = Guid.Empty;
        }

        /// <summary>
        /// Method used for getting list types
        /// </summary>
        public static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> getListTypes(galsaRio.Logic.PTTreeNode list, string filter)
        {
            // Reads the content types of the list itself, not those of the web, and builds the map
            // with populateTypeDict.
            using (SPSite site = new SPSite(list.SITEGUID))
            {
                using (SPWeb web = site.AllWebs[list.WEBGUID])
                {
                    SPList spList = web.Lists[list.guid];
                    return populateTypeDict(filter, spList.ContentTypes);
                }
            }
        }

        /// <summary>
        /// Method used for populating dictionary with Content Type and column information
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> populateTypeDict(string filter, SPContentTypeCollection types)
        {
            // The map goes from content type name to group key to column title to column values.
            // The group key is METADATA for taxonomy fields and the SPFieldType name for other
            // fields. Example: content type Document with taxonomy column Region and text column
            // Title gives Document -> {METADATA -> Region, Text -> Title}.
            Dictionary <string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> dict =  new Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>();
            foreach (SPContentType type in types)
            {
                // The match is a case-insensitive substring test, so an empty filter keeps every
                // content type.
                if (type.Name.ToLower().Contains(filter.ToLower()))
                {
                    try
                    {
                        // If the name is already a key, Add throws and the catch keeps the
                        // existing entry, which this type's columns then extend.
                        dict.Add(type.Name, new Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>());
                    }
                    catch (ArgumentException) { /*If the content type is already there, continue*/ }
                    foreach (SPField field in type.Fields)
                    {
                        TaxonomyField taxonomyField = field as TaxonomyField;
                        try
                        {
                            dict[type.Name].Add((taxonomyField == null) ? field.Type.ToString() : "METADATA", new Dictionary<string, ManagedMetadataColumnValues>());
                        }
                        catch (ArgumentException) { /*If the type is already there, continue*/ }

                        // Non-taxonomy columns keep Guid.Empty as TermSetId. Only taxonomy columns
                        // also record the fill-in, multi-value and required settings.
                        Guid termSetID = default (Guid);
                        if (taxonomyField != null)
                            termSetID = taxonomyField.TermSetId;

                        // The first column with a given title in a group wins; later columns with
                        // the same title are skipped.
                        if (!dict[type.Name][(taxonomyField == null) ? field.Type.ToString() : "METADATA"].ContainsKey(field.Title))
                        {
                            if (taxonomyField != null)
                            {
                                dict[type.Name]["METADATA"].Add(field.Title, new ManagedMetadataColumnValues { TermSetId = termSetID, AllowFillIn = taxonomyField.Open, AllowMulti = taxonomyField.AllowMultipleValues, IsRequired = taxonomyField.Required});
                            }
                            else
                            {
                                dict[type.Name][field.Type.ToString()].Add(field.Title, new ManagedMetadataColumnValues { TermSetId = termSetID });
                            }
                            
                        }

                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Method used for adding merging dictionaries
        /// </summary>
        private static void mergeTypeDicts(Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> dict1, ref Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> dict2, ref List<string> removedTypes)
        {
            // Folds dict1 into dict2. A new content type name is added and shares dict1's inner
            // dictionary. A name already in dict2 is kept only if every group and column of
            // dict1's entry also exists in dict2 and the != test finds no difference. On a
            // mismatch the name is removed from dict2 and recorded in removedTypes, so later
            // merges skip it. Only dict1's side is checked, so extra groups or columns in dict2
            // never cause a removal.
            foreach (KeyValuePair<string,Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> type in dict1)
            {
                if(!removedTypes.Contains(type.Key))
                {
                    try
                    {
                        dict2.Add(type.Key, type.Value);
                    }
                    catch (ArgumentException)
                    {
                        bool remove = false;
                        Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>> groups2 = dict2[type.Key];
                        foreach (KeyValuePair<string, Dictionary<string, ManagedMetadataColumnValues>> group in type.Value)
                        {
                            // The inner break only leaves the column loop, so the remove test here
                            // stops the group loop on its next pass.
                            if (!groups2.ContainsKey(group.Key) || remove)
                            {
                                remove = true;
                                break;
                            }
                            Dictionary<string, ManagedMetadataColumnValues> columns1 = group.Value;
                            Dictionary<string, ManagedMetadataColumnValues> columns2 = groups2[group.Key];
                            foreach (string column in columns1.Keys)
                            {
                                if (!columns2.ContainsKey(column) || columns2[column] != columns1[column])
                                {
                                    remove = true;
                                    break;
                                }
                            }
                        }
                        if (remove)
                        {
                            removedTypes.Add(type.Key);
                            dict2.Remove(type.Key);
                        }
                    }
                }
            }
        }

  }
}
