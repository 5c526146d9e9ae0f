/*
 * Copies the text of a source column into a managed metadata (taxonomy) column on every matching
 * list, creating the target column when it does not exist, with a dry-run mode that leaves items
 * unchanged. ProcessSiteCollectionAction resolves the selected term set and builds a lower-cased
 * label index in childTerms/childLabels. ProcessListAction then resolves the source and target
 * columns, creating or renaming them as needed, and calls ProcessContentTypes. That method queries
 * items per content type and hands each one to SetTaxonomyfromSourceCol, which picks a value
 * through MatchSourceTermtext and writes it through UpdateItemMetadataFromText. Per-list fields
 * such as taxFieldId, bReusingTarget and the counters are reset at the start of each list, while
 * the label index persists for as long as it is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Scheduling;
using xcAdminResources = Belvovan.CommonCore.xcAdminResources;
using Common = galsaRio.Logic.Common;

namespace Belvovan.Core.Logic.Operations
{
    public partial class CreateMetadataColumnOperation : OperationBase
    {
        /// <summary>
        /// Site collection being processed, set in ProcessSiteCollectionAction. Log messages read
        /// its Url, and AddTermLabels reads its root web language, so it must be set before the
        /// label index is built.
        /// </summary>
        private IxcCPSite currentSiteCol = null;
        /// <summary>
        /// Term stores of the current taxonomy session; only the one whose Id matches the requested
        /// store is searched for the term set.
        /// </summary>
        private IEnumerable<IxcCPTermStore> termStoreCollection;

        /// <summary>
        /// Lower-cased term name or label mapped to its term. Filled in step with childLabels, so
        /// both dictionaries always hold the same keys.
        /// </summary>
        public Dictionary<string, IxcCPTerm> childTerms = new Dictionary<string, IxcCPTerm>();
        /// <summary>
        /// Lower-cased term name or label mapped to the term's name. When both dictionaries are
        /// empty, the index is treated as not yet built and is loaded on demand.
        /// </summary>
        private Dictionary<string, string> childLabels = new Dictionary<string, string>();
        private IxcCPTaxonomySession session;
        /// <summary>
        /// Taxonomy view of the current list's target column, set in ProcessListAction before any
        /// item is visited. Its AllowMultipleValues and Required values steer how existing values
        /// are read and whether an empty result may be written.
        /// </summary>
        private IxcCPTaxonomyField taxonomyFieldTarget;
        /// <summary>
        /// Term set found by GetTaxonomyTreeProperties; the default-term check and
        /// GetExistingTargetLabels resolve terms against it.
        /// </summary>
        private IxcCPTermSet selectedTermSet = null;
        /// <summary>
        /// Items written for the current list; reset at the start of ProcessListAction and reported
        /// in the closing summary message.
        /// </summary>
        private int processed = 0;
        /// <summary>
        /// Items skipped for the current list, counted the same way as processed.
        /// </summary>
        private int ignored = 0;
        /// <summary>
        /// True when the target column already existed on the list, false when it was created in
        /// this run. It decides whether existing values are checked and which items are still
        /// handled in simulation.
        /// </summary>
        private bool bReusingTarget = false;
        /// <summary>
        /// Name the user asked for when the target column had to be created under a temporary
        /// unique name; empty otherwise. It is used in messages and for the final rename.
        /// </summary>
        private string targetFieldNameOriginal = string.Empty;
        /// <summary>
        /// Id of the target column on the current list. Guid.Empty until it is found or created;
        /// SetTaxonomyfromSourceCol falls back to data.MMDFieldGuid while it is still empty.
        /// </summary>
        private Guid taxFieldId = Guid.Empty;

        /// <summary>
        /// Copied from data.bDryRun for each site collection. When true, items are not updated,
        /// renames are skipped, and WriteToLog prefixes its messages.
        /// </summary>
        public bool SimulationMode = false;

        public CreateMetadataColumnOperation()
            : base()
        {
            // Sets the OperationBase switches for list processing, selected content,
            // site-collection pre-processing and unsafe updates that this operation relies on.
            this.ProcessLists = true;
            this.ProcessSelectedContent = true;
            this.PreProcessOnSiteCollection = true;
            this.ReqAllowUnsafeUpdates = true;
        }

        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            // Returns true on every path; its only effect is normalising the content type filter
            // held in the shared action data.
            CreateManagedMetadataData data = (CreateManagedMetadataData)this.trv.ActionData;
            // The "all content types" resource text is compared case-insensitively. A match is
            // blanked so GetContentTypesToProcess falls into its branch that takes every content
            // type of the list.
            if (data.ContentTypeName.ToLower() == xcAdminResources.ALL.ToLower())
            {
                data.ContentTypeName = "";
            }
            return true;
        }

        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager actionManager = new ActionManager();
            // A scheduled job carries its parameters as XML; they are turned back into the action
            // data object before the selection is applied.
            CreateManagedMetadataData actionData = CoreCommon.DeserializeXMLToObject<CreateManagedMetadataData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, actionData);
            // Runs the whole action for the common node's guid and type through ActionManager; the
            // warnings it collects become the job's status text.
            actionManager.CreateManagedMetadataAction(taskID, actionData, common.guid.ToString(), common.type, true);
            job.sStatus = actionData.sWarnings;
        }

        /// <summary>
        /// Returns true on each path that logs a skip of the site collection (no term store, term
        /// set not found, invalid default term) and false otherwise.
        /// </summary>
        public override bool ProcessSiteCollectionAction(IxcCPSite spSiteColl, bool blnIncludeChanged)
        {
            CreateManagedMetadataData data = (CreateManagedMetadataData)this.trv.ActionData;
            // Simulation mode is refreshed per site collection from the dry-run flag, so every
            // later step of this run sees the same setting.
            SimulationMode = data.bDryRun;

            selectedTermSet = selectedTermSet ?? null;
            currentSiteCol = spSiteColl;
            string msg = string.Empty;
            // The index is only loaded while both dictionaries are empty, so an index built for an
            // earlier site collection is reused rather than reloaded.
            if (childTerms.Count == 0 && childLabels.Count == 0)
            {
                if (GetTaxonomyTreeProperties(spSiteColl, data.term_TermstoreID, data.term_TermsetID))
                {
                    return true;
                }
                else if (childLabels.Count == 0)
                {
                    return false;
                }
            }

            // A configured default term must belong to the selected term set. Each GUID in the
            // picker text is looked up in the set, and its name is checked against the label
            // index.
            if (!string.IsNullOrEmpty(data.defaultTerm))
            {
                List<Guid> termIds = new List<Guid>();
                // termIds is filled from the picker text by
                // SetColumnMetadataOperation.GetGuidsFromPickerText.
                SetColumnMetadataOperation.GetGuidsFromPickerText(data.TermPickerText, ref termIds);
                bool bFound = false;
                foreach (Guid termId in termIds)
                {
                    if (this.selectedTermSet != null)
                    {
                        IxcCPTerm ct = selectedTermSet.GetTerm(termId);
                        if (ct != null && childLabels.ContainsKey(ct.Name.ToLower()))
                        {
                            bFound = true;
                        }
                    }
                    else
                    {
                        // Without a term set no GUID can match, so bFound stays false and only the
                        // raw picker text can still pass the check below.
                        WriteToLog("CreateMetadata.ProcessSiteCollectionAction selected TermSet is null", spSiteColl, false, TraceLevel.Error);
                    }
                }

                // As a last chance, the whole picker text, lower-cased, is tried as a label key.
                // Example: picker text "Finance" passes when "finance" is an indexed name or
                // label, even if no GUID matched.
                if (!bFound && !childLabels.ContainsKey(data.TermPickerText.ToLower()))
                {
                    msg = "The default term specified '" + data.termName + "' is not valid for the selected TermSet '" + data.termsetName + "' for the site collection '" + currentSiteCol.Url.ToString() + "'. Skipping site collection.";
                    WriteToLog(msg, spSiteColl, false, TraceLevel.Verbose);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true to request a skip (no term store, or term set missing in the matching
        /// store). Returns false when the index was rebuilt or when no store matched the id,
        /// leaving the index untouched in the latter case.
        /// </summary>
        private bool GetTaxonomyTreeProperties(IxcCPSite site, Guid terStoreId, Guid termSetId)
        {
            string msg = string.Empty;
            // Replaces the session held by the operation with one for the given site.
            session = SPAccessC.GetTaxonomySession(site);
            if (session.TermStores != null && session.TermStores.Count() <= 0)
            {
                msg = "The site '" + currentSiteCol.Url + "' does not have any Taxonomy TermStore. Skipping site collection.";
                WriteToLog(msg, site, false, TraceLevel.Verbose);
                return true;
            }
            this.termStoreCollection = session.TermStores;
            // Only the store whose Id equals the requested one is used; the break below stops
            // after the first match.
            foreach (IxcCPTermStore term in this.termStoreCollection.Where(term => term.Id == terStoreId))
            {
                selectedTermSet = term.GetTermSet(termSetId);
                if (selectedTermSet == null)
                {
                    msg = "Cannot find the selected Termset at the site '" + currentSiteCol.Url + "'. Skipping site collection.";
                    WriteToLog(msg, site, false, TraceLevel.Verbose);
                    return true;
                }
                else
                {
                    // Rebuilds childTerms and childLabels from the term set just found.
                    this.CreateLabels();
                }
                break;
            }
           return false;
        }

        /// <summary>
        /// All per-list instance state is reset first, because the same operation object visits
        /// many lists and would otherwise carry the previous list's target id, counters and rename
        /// state.
        /// </summary>
        public override void ProcessListAction(IxcCPList list)
        {
            string msg = string.Empty;
            taxFieldId = Guid.Empty;
            processed = ignored = 0;
            targetFieldNameOriginal = string.Empty;
            bReusingTarget = false;

            CreateManagedMetadataData data = (CreateManagedMetadataData)this.trv.ActionData;
            // An empty content type name yields every content type of the list; a named one yields
            // at most that single type.
            List<IxcCPContentType> contentTypeCollection = GetContentTypesToProcess(list, data.ContentTypeName);

            //Do not create field if we do not have any content types to process.
            if (contentTypeCollection.Count == 0)
            {
                msg = (SimulationMode ? "Simulation Mode: " : "") + "List '" + Common.GetDisplayName(list) + "' does not contain content type '" + data.ContentTypeName + "'.Skipping";
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, CoreCommon.MetaDataSwitch);
                return;
            }

            // The source column is searched by its stored id first, then by trimmed,
            // case-insensitive title; when several titles match, the first is taken.
            IxcCPField sourceField = FindFieldByID(list.Fields, data.TextFieldGuid);
            if (sourceField == null)
            {
                List<IxcCPField> values = FindFieldByName(list.Fields, data.SelectedSrcColumn);
                bool isDuplicated = false;
                sourceField = ValidateDuplicateFieldNames(values, out isDuplicated);
            }

            // Even a column found by id must carry the expected title, compared lower-cased and
            // trimmed. Example: title "Topic " matches "topic", but a field found by id and titled
            // "Subject" makes the list be skipped.
            if (sourceField == null || sourceField.Title.ToLower().Trim() != data.SelectedSrcColumn.ToLower().Trim())
            {
                msg = (SimulationMode ? "Simulation Mode: " : "") + "The list '" + Common.GetDisplayName(list) + "' does not exist or not contain source column '" + data.SelectedSrcColumn + "'. Skipping.";
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, CoreCommon.MetaDataSwitch);
                return;
            }

            string uniqueColName = string.Empty;

            // Target lookup tries MMDFieldGuid first, then the display name. A hit is reused as
            // is, and only a miss leads to creating a new column.
            IxcCPField fieldMMD = SearchTargetField(list, data.MMDFieldGuid, data.MMDColumnName);
            if (fieldMMD != null)
            {
                taxFieldId = fieldMMD.Id;
                bReusingTarget = true;
            }
            else
            {
                // We can assume the target field is new and so we need to create it.
                AddMMDFieldToList(list, ref fieldMMD, ref data);
               
                // AddMMDFieldToList hands back null when creation failed; the catch there has
                // already logged the cause.
                if (fieldMMD == null)
                {
                    msg = "The target field '" + data.MMDColumnName + "' could not be created on the list '" + Common.GetDisplayName(list) + "'. The termset or term may be invalid. Skipping.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);
                    return;
                }
            }

            // Renaming applies only when a new name for the source column is given. If source and
            // target names are equal, the display-name lookup above may have returned the source
            // column itself.
            if (!string.IsNullOrEmpty(data.RenamedColumnName))
            {
                string srcFieldName = data.SelectedSrcColumn.ToLower().Trim();
                string targetFieldName = data.MMDColumnName.ToLower().Trim();
                if (srcFieldName == targetFieldName)
                {
                    // Same column for source and target: a new target is created under a temporary
                    // unique name and later renamed to the user's name. Example: source and target
                    // "Category" with rename "Category Old" gives a column "Category_<guid>",
                    // which is renamed to "Category" after the source becomes "Category Old".
                    if (fieldMMD.Id == sourceField.Id)
                    {
                        // Let's remember the target fieldName set by user.
                        targetFieldNameOriginal = data.MMDColumnName;
                        uniqueColName = FindUniqueColumnName(list, data.MMDColumnName);
                        bReusingTarget = false;
                        // The temporary name is stored in data, so the title check and
                        // ProcessContentTypes below use it instead of the user's name.
                        data.MMDColumnName = uniqueColName;
                        fieldMMD = null;
                        taxFieldId = Guid.Empty;
                        AddMMDFieldToList(list, ref fieldMMD, ref data);
                        if (fieldMMD == null)
                        {
                            msg = "The target field '" + targetFieldNameOriginal + "' could not be created on the list '" + Common.GetDisplayName(list) + "'. The termset or term may be invalid. Skipping.";
                            WriteToLog(msg, list, false, TraceLevel.Verbose);
                            return;
                        }
                    }
                    else
                    {
                        // Equal names but different columns cannot be told apart by title, so the
                        // list is skipped rather than guessing which is which.
                        msg = "Ambiguous source column '" + sourceField.Title + "' and target column '" + fieldMMD.Title + "' in list '" + Common.GetDisplayName(list) + "'. Internal name and display name may be in conflict. Skipping.";
                        WriteToLog(msg, list, false, TraceLevel.Verbose);
                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(FindField(list.Fields, data.RenamedColumnName)))
                {
                    msg = "The list '" + Common.GetDisplayName(list) + "' contains a field with the same name as the rename source field '" + data.RenamedColumnName + "'. Skipping.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);
                    return;
                }
            }

            this.taxonomyFieldTarget = fieldMMD.GetTaxonomyField();
            // A reused target, or any target in simulation, must expose a taxonomy view; otherwise
            // it is an ordinary column and the list is skipped.
            if (bReusingTarget || SimulationMode)
            {
                if ((fieldMMD != null) && (this.taxonomyFieldTarget == null))
                {
                    msg = "Column " + (string.IsNullOrEmpty(targetFieldNameOriginal) ? data.MMDColumnName : targetFieldNameOriginal) + " in list " + Common.GetDisplayName(list) + " is not a Managed Metadata column. Skipping.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);
                    return;
                }
            }

            // Outside simulation the target's title must equal the expected name, ignoring case.
            // Example: a column found by MMDFieldGuid titled "Tags" while data names "Keywords"
            // makes the list be skipped as ambiguous.
            if (!SimulationMode && fieldMMD.Title.ToLower() != data.MMDColumnName.ToLower())
            {
                msg = "The list '" + Common.GetDisplayName(list) + "' contains an ambiguous target column '" + data.MMDColumnName + "'. It might be that the internal name is in conflict with the source column name. Skipping.";
                WriteToLog(msg, list, false, TraceLevel.Verbose);
                return;
            }

            // The condition holds in simulation or when a target column exists. In simulation the
            // id is taken from the column only when it was reused.
            if ((!SimulationMode && fieldMMD != null) || SimulationMode)
            {
                if (!SimulationMode || (SimulationMode && bReusingTarget))
                {
                    taxFieldId = fieldMMD.Id;
                }
                // Item values are copied before any renaming, so the source column is still
                // reachable under its stored title while items are read.
                ProcessContentTypes(list, data, contentTypeCollection);
                
                if (!string.IsNullOrEmpty(data.RenamedColumnName))
                {
                    if (sourceField != null)
                    {
                        RenameColumn(list, sourceField.Id, data.RenamedColumnName, this.SimulationMode, data.SelectedSrcColumn);
                    }

                    // Only when a temporary unique name was used and not in simulation: the new
                    // column is looked up again by that name and given the user's original name.
                    if (!string.IsNullOrEmpty(targetFieldNameOriginal) && !string.IsNullOrEmpty(uniqueColName) && !SimulationMode)
                    {
                        fieldMMD = list.Fields.GetField(uniqueColName);
                        if (fieldMMD != null)
                        {
                            RenameColumn(list, fieldMMD.Id, targetFieldNameOriginal, this.SimulationMode, uniqueColName);
                        }
                    }
                }
            }
            // Counters are per list, because the start of this method reset them.
            msg = "Processed items for " + Common.GetDisplayName(list) + ". " + processed + " updated, " + ignored + " ignored.";
            WriteToLog(msg, list, false, TraceLevel.Verbose);
        }

        /// <summary>
        /// Id lookup is tried only for a non-empty id; the title match is case-insensitive without
        /// trimming. Returns null when neither lookup matches.
        /// </summary>
        private IxcCPField SearchTargetField(IxcCPList list, Guid  fieldGuid, string fielName)
        {
            IxcCPField field = null;
            if (fieldGuid != Guid.Empty)
            {
                field = FindFieldByID(list.Fields, fieldGuid);
            }
            
            IxcCPField fieldMMD = field;
            if (field ==  null)
            {
                fieldMMD = FindFieldByDisplayName(list.Fields, fielName);
            }

            return fieldMMD;
        }

        /// <summary>
        /// Returns true on every path. The early return after a requested skip leaves any remaining
        /// content types unprocessed.
        /// </summary>
        public bool ProcessContentTypes(IxcCPList list, CreateManagedMetadataData data, List<IxcCPContentType> types)
        {
            string msg;
            string targetField = data.MMDColumnName;
            string sourceField = data.SelectedSrcColumn;
           
            foreach (IxcCPContentType contentType in types)
            {
                // Sealed content types are passed over; SetTaxonomyfromSourceCol skips items of
                // sealed types as well.
                if (contentType.Sealed)
                    continue;
               
                //We do not need checks for Content type here as the same is already checked in ProcessList method.
                if (!SimulationMode)
                {
                    msg = "Processing items for content type '" + contentType.Name + "'.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);

                    // Same id-then-title lookup as for the list, but against the content type's
                    // own fields. In simulation these checks are skipped entirely.
                    IxcCPField sourceFieldValue = FindFieldByID(contentType.Fields, data.TextFieldGuid);
                    if (sourceFieldValue == null)
                    {
                        List<IxcCPField> values = FindFieldByName(contentType.Fields, sourceField);
                        bool isDuplicated = false;
                        sourceFieldValue = ValidateDuplicateFieldNames(values, out isDuplicated);
                    }
                    
                    if (sourceFieldValue == null)
                    {
                        msg = "The content type " + contentType.Name + " does not contain the source column '" + data.SelectedSrcColumn + "'. Skipping.";
                        WriteToLog(msg, list, false, TraceLevel.Verbose);
                        continue;
                    }

                    // Only single-line text source columns are converted; any other field type
                    // skips this content type.
                    if (sourceFieldValue.FieldType != Microsoft.SharePoint.SPFieldType.Text)
                    {
                        msg = "Source Column " + sourceField + " in content type " + contentType.Name + " is of type " + sourceFieldValue.FieldType.ToString() + ", expected Text. Skipping.";
                        WriteToLog(msg, list, false, TraceLevel.Verbose);
                        continue;
                    }
                }

                // If the index is still empty, it is loaded from the target column's own store
                // (SspId) and term set, which covers lists reached without a usable site-level
                // index.
                if (childTerms.Count == 0 && childLabels.Count == 0)
                {
                    if (GetTaxonomyTreeProperties(list.ParentWeb.Site, taxonomyFieldTarget.SspId, taxonomyFieldTarget.TermSetId))
                    {
                        return true;
                    }
                }
               
                // A newly created target with a default term and overwrite turned on requires the
                // default term id to exist in the selected term set. Otherwise this content type
                // is logged and none of its items are visited.
                if (!bReusingTarget && !string.IsNullOrEmpty(data.defaultTerm) && data.overwriteTerms && this.selectedTermSet.GetTerm(data.termId) == null)
                {
                    msg = "Content type '" + contentType.Name + "', column '" + (string.IsNullOrEmpty(targetFieldNameOriginal) ? targetField : targetFieldNameOriginal) + "' does not allow the specified term. Skipping it.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);
                }
                else
                {
                    // Wraps SetTaxonomyfromSourceCol as the per-item callback used by the folder
                    // traversal.
                    ListItemsCommon.ProcessItemGeneric SetItem = new ListItemsCommon.ProcessItemGeneric(this.SetTaxonomyfromSourceCol);
                    // Current unsafe-update settings are saved before they are switched on, so
                    // they can be put back once the items are done.
                    bool webAllowUnsafeUpdates = list.ParentWeb.AllowUnsafeUpdates;
                    bool siteAllowUnsafeUpdates = list.ParentWeb.Site.AllowUnsafeUpdates;
                    if (!SimulationMode)
                    {
                        RestoreSecurityValidation(list, true, true);
                    }
                    // CAML filter matching items whose ContentType equals this type's name, or
                    // Folder.
                    string query = "<Where><Or><Eq><FieldRef Name='ContentType' /><Value Type='Text'>" + contentType.Name + "</Value></Eq><Eq><FieldRef Name='ContentType' /><Value Type='Text'>Folder</Value></Eq></Or></Where>";
                    // The collection handed to the callback goes to
                    // ListItemsCommon.ProcessListFolderItems together with the same query and the
                    // per-item delegate.
                    SPAccess.GetFolderItems(list, list.RootFolder, query, new Action<IxcCPListItemCollection>(
                        (coll) => { ListItemsCommon.ProcessListFolderItems(coll, null, trv, null, true, true, query, SetItem); }
                        ));
                    
                    //Restore the values to earlier state.
                    if (!SimulationMode)
                    {
                        RestoreSecurityValidation(list, webAllowUnsafeUpdates, siteAllowUnsafeUpdates);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns an empty list when the named type is absent, which makes ProcessListAction skip
        /// the list.
        /// </summary>
        public List<IxcCPContentType> GetContentTypesToProcess(IxcCPList list, string contentTypeName)
        {
            var ContentTypeCollection = new List<IxcCPContentType>();

            if (!string.IsNullOrEmpty(contentTypeName))
            {
                // The indexer is read once as a test and again to fetch the type; both reads use
                // the same name.
                if (list.ContentTypes[contentTypeName] != null)
                {
                    IxcCPContentType typeToAdd = list.ContentTypes[contentTypeName];
                    if (typeToAdd != null)
                    {
                        ContentTypeCollection.Add(typeToAdd);
                    }
                }

                if (ContentTypeCollection.Count == 0)
                {
                    string msg = (SimulationMode ? "Simulation Mode: " : "") + "The list " + Common.GetDisplayName(list) + " does not have content type " + contentTypeName + ". Skipping.";
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, CoreCommon.MetaDataSwitch);
                    return ContentTypeCollection;
                }
            }
            else
            {
                // No name given: every content type on the list is taken, including sealed ones,
                // which ProcessContentTypes then passes over.
                foreach (IxcCPContentType type in list.ContentTypes)
                {
                    ContentTypeCollection.Add(type);
                }
            }
            return ContentTypeCollection;
        }

        /// <summary>
        /// Renames by field id. Nothing happens in simulation or when the id is not found, and a
        /// failure is logged and reported without being rethrown, so the caller carries on.
        /// </summary>
        private void RenameColumn(IxcCPList list, Guid id, string renameCol, bool simulationMode, string sourceColumn)
        {
            string msg;

            try
            {
                // Looking up by id rather than title keeps the rename on the intended column even
                // when titles are shared.
                IxcCPField field = FindFieldByID(list.Fields, id);
                if (!simulationMode && field != null)
                {
                    field.Title = renameCol;
                    field.Update();
                    msg = "Renamed list source column '" + sourceColumn+ "' to '" + renameCol + "', on list '" + Common.GetDisplayName(list) + "'.";
                    WriteToLog(msg, list, false, TraceLevel.Verbose);
                }
            }
            catch (Exception ex)
            {
                string errMsg = (SimulationMode ? "Simulation Mode: RenamedSourceColumn Exception: " : "RenamedSourceColumn Exception: ") + ex.ToString();  
                TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, list, "Update source column failed due to errors. See log for more details", true);
                LoggingUtil.WriteTrace(TraceLevel.Error, errMsg, CoreCommon.MetaDataSwitch, 310);
            }
        }

        /// <summary>
        /// Feeds every collected term to AddTermLabels in list order, which sets which term owns a
        /// shared label.
        /// </summary>
        private void AddChildLabels(List<IxcCPTerm> terms)
        {
            foreach (IxcCPTerm term in terms)
            {
                this.AddTermLabels(term);
            }
        }

        /// <summary>
        /// Rebuilds the label index from selectedTermSet. Both dictionaries are cleared first, so
        /// nothing from an earlier term set remains.
        /// </summary>
        private void CreateLabels()
        {
            List<IxcCPTerm> terms = new List<IxcCPTerm>();

            this.childTerms.Clear();
            this.childLabels.Clear();

            // Each term returned by GetAllTerms is followed by all its descendants. A term reached
            // twice only adds list entries, because AddTermLabels ignores keys already present.
            foreach (IxcCPTerm term in selectedTermSet.GetAllTerms())
            {
                terms.Add(term);
                GetAllChildren(term, terms);
            }
            AddChildLabels(terms);
        }

        /// <summary>
        /// Depth-first, appending each child before that child's own children. Example: A with
        /// child B, which has child C, appends B then C after A.
        /// </summary>
        private void GetAllChildren(IxcCPTerm term, List<IxcCPTerm> terms)
        {
            IEnumerable<IxcCPTerm> childTerms = term.Terms;
            if (childTerms != null && childTerms.Count() > 0)
            {
                foreach (IxcCPTerm cterm in childTerms)
                {
                    terms.Add(cterm);
                    GetAllChildren(cterm, terms);
                }
            }
        }

        /// <summary>
        /// Indexes the term under its name and under each of its labels in the language of the
        /// site collection's root web, lower-cased. A label already taken by an earlier term keeps
        /// that term.
        /// </summary>
        private void AddTermLabels(IxcCPTerm term)
        {
            List<string> labels = new List<string>();
            labels.Add(term.Name);
            // Labels are requested in the root web's language of currentSiteCol. The result may
            // hold either server or client object model Label objects; any other object is
            // ignored.
            System.Collections.IEnumerable allLabels = term.GetAllLabels((int)currentSiteCol.RootWeb.Language) as System.Collections.IEnumerable;
            if (allLabels != null)
            {
                foreach (object label in allLabels)
                {
                    if (label is Microsoft.SharePoint.Taxonomy.Label)
                        labels.Add(((Microsoft.SharePoint.Taxonomy.Label)label).Value);
                    else if (label is Microsoft.SharePoint.Client.Taxonomy.Label)
                        labels.Add(((Microsoft.SharePoint.Client.Taxonomy.Label)label).Value);
                }
            }
            foreach (string label in labels)
            {
                // Empty names or labels are skipped, so "" never becomes a key.
                if (string.IsNullOrEmpty(label))
                    continue;
                string key = label.ToLower();
                // Example: with terms [Red under Colors, Red under Wines] in that order, key "red"
                // points to the Colors term, and the Wines term adds only its other labels.
                if (!this.childLabels.ContainsKey(key))
                {
                    this.childLabels.Add(key, term.Name);
                    this.childTerms.Add(key, term);
                }
            }
        }

        /// <summary>
        /// Every message goes both to the trace log under the metadata switch and to the task
        /// detail record. bErr is passed only to the task detail.
        /// </summary>
        private void WriteToLog(string msg, object o, bool bErr, TraceLevel level)
        {
            string message = this.SimulationMode ? "Simulation Mode: " + msg : msg;
            LoggingUtil.WriteTrace(level, message, CoreCommon.MetaDataSwitch);
            TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, o, message, bErr);
        }

        /// <summary>
        /// Builds root + "_" + a new GUID and draws again while FindField still finds a column with
        /// that name. Example: root "Category" gives "Category_" followed by a 36-character GUID
        /// string.
        /// </summary>
        private string FindUniqueColumnName(IxcCPList list, string root)
        {
            bool bFreeName = false;
            string name;
            name = root + "_" + Guid.NewGuid().ToString();
            while (!bFreeName)
            {
                if (!string.IsNullOrEmpty(FindField(list.Fields, name)))
                {
                    name = root + "_" + Guid.NewGuid().ToString();
                }
                else
                {
                    bFreeName = true;
                }
            }
            return name;
        }

        /// <summary>
        /// Returns the first field whose title matches ignoring case, without trimming. Returns
        /// null for an empty name or no match.
        /// </summary>
        private IxcCPField FindFieldByDisplayName(IxcCPFieldCollection fields, string column)
        {
            if (!string.IsNullOrEmpty(column))
            {
                foreach (IxcCPField field in fields.Where(f => f.Title.ToLower() == column.ToLower()))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Guid.Empty returns null without scanning, so unset ids in the action data simply fall
        /// through to title lookups.
        /// </summary>
        private IxcCPField FindFieldByID(IxcCPFieldCollection fields, Guid id)
        {
            if (id != Guid.Empty)
            { 
                foreach (IxcCPField field in fields.Where(f => f.Id == id))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first candidate and sets isDuplicated when there are several. Because
        /// FindFieldByName returns null rather than an empty list, values is never an empty list
        /// here.
        /// </summary>
        private IxcCPField ValidateDuplicateFieldNames(List<IxcCPField> values, out bool isDuplicated)
        {
            isDuplicated = false;
            if (values != null)
            {
                if (values.Count > 1)
                {
                    isDuplicated = true;
                }
                return values.First();
            }
            return null;
        }

        /// <summary>
        /// Trimmed, case-insensitive title match. Returns null instead of an empty list when
        /// nothing matches, which ValidateDuplicateFieldNames relies on.
        /// </summary>
        private List<IxcCPField> FindFieldByName(IxcCPFieldCollection fields, string title)
        {
            var allValues = new List<IxcCPField>(); 
            if (!string.IsNullOrEmpty(title))
            {
                IEnumerable<IxcCPField> repeatedItems = fields.Where(f => f.Title.Trim().ToLower() == title.Trim().ToLower());
                if (repeatedItems.Count() > 0)
                {
                    allValues.AddRange(repeatedItems);
                    return allValues;
                }
            }
            return null;
        }


        /// <summary>
        /// Used as an existence test by name: a throwing GetField is caught and reported as an
        /// empty string.
        /// </summary>
        private string FindField(IxcCPFieldCollection fields, string column)
        {
            string name = string.Empty;
            try
            {
                name = fields.GetField(column).Title;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return name;
        }

        /// <summary>
        /// Computes the value to write into newTermText for one item. Returns false when the item
        /// must be counted as ignored. The source text is lower-cased and trimmed and looked up in
        /// the label index; for multi-value targets it is first split on ';'.
        /// </summary>
        public bool MatchSourceTermtext(IxcCPListItem listItem, ref string newTermText, string sourceValue, IxcCPField rowField, CreateManagedMetadataData data)
        {
            string msg;
            IxcCPTerm term = null;

            
            // Reading the existing value follows the list-level taxonomyFieldTarget, while the
            // branch below follows this item's own target field.
            IxcCPTaxonomyField tagrgetField = rowField.GetTaxonomyField();
            string sourceTermText = sourceValue.ToLower().Trim();
            List<string> targetValuesToCompare = new List<string>();

            // Existing target labels are collected lower-cased so they can be compared directly
            // with the lower-cased source parts.
            if (this.taxonomyFieldTarget.AllowMultipleValues)
            {
                IxcCPTaxonomyFieldValueCollection targetField = (IxcCPTaxonomyFieldValueCollection)listItem.GetTaxonomyFieldValue(rowField.InternalName);

                if (targetField != null)
                {
                    foreach (IxcCPTaxonomyFieldValue t in targetField)
                    {
                        targetValuesToCompare.Add(t.Label.ToLower());
                    }
                }
            }
            else
            {
                IxcCPTaxonomyFieldValue targetField = (IxcCPTaxonomyFieldValue)listItem.GetTaxonomyFieldValue(rowField.InternalName);

                if (targetField != null)
                {
                    targetValuesToCompare.Add(targetField.Label.ToLower());
                }
            }

            // Example: source "Red; Green;" gives parts "red", " green" and ""; the loop below
            // trims each part and drops the empty one.
            string[] sourceSplit = sourceTermText.Split(';');
            if (tagrgetField.AllowMultipleValues)
            {
                List<string> newTermList = new List<string>();
                List<string> updateTermList = new List<string>();
                foreach (string s in sourceSplit)
                {
                    string value = s.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A part already present on the item is kept as an update; a new part is
                        // added only when it is an indexed name or label, as "Name|Id" in server
                        // format.
                        if (targetValuesToCompare.Contains(value))               
                        {
                            updateTermList.Add(value);
                        }
                        else if (this.childTerms.TryGetValue(value, out term))
                        {
                            string bestTermMatch = CreateTermFullFormat(tagrgetField.AllowMultipleValues, -1, term.Name, term.Id);
                            newTermList.Add(bestTermMatch);
                        }
                    }
                }

                // Proceeds with a result when at least one new term matched, or when every
                // existing label was supplied again. Example: target "red;blue", source
                // "red;green" with green indexed, append off gives [green, red]; with append on it
                // gives [green, red, blue].
                if (newTermList.Count > 0 || (targetValuesToCompare.Count == updateTermList.Count && updateTermList.Count > 0))
                {
                    if (data.appendTerms)
                    {
                        foreach (string s in GetExistingTargetLabels(tagrgetField, targetValuesToCompare))
                        {
                            newTermList.Add(s);
                        }
                    }
                    else
                    {
                        foreach (string s in GetExistingTargetLabels(tagrgetField, updateTermList))
                        {
                            newTermList.Add(s);
                        }
                    }
                }
                else
                {
                    // Nothing new matched: the chosen fallback decides. Default value, then blank,
                    // then skip are tried in that order.
                    if (data.bUseDefaultValue)
                    {
                        string defaultTerm = GetDefaultTerms(tagrgetField);
                        if (String.IsNullOrEmpty(defaultTerm))
                        {
                            msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because the source value " + sourceTermText + " did not match a term and the target column's default term is not defined.";
                            WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                            return false;
                        }
                        else
                        {
                            // Without append, existing matches are kept if any; otherwise the
                            // column's default text is used as is.
                            if (!data.appendTerms)
                            {
                                if (updateTermList.Count > 0)
                                {
                                    newTermList = GetExistingTargetLabels(tagrgetField, updateTermList);
                                }
                                else
                                {
                                    newTermText = GetDefaultTerms(tagrgetField);
                                }
                            }
                            else
                            {
                                foreach (string s in GetExistingTargetLabels(tagrgetField, targetValuesToCompare))
                                {
                                    // With append, existing labels whose text already appears
                                    // inside the default string are left out, so they are not
                                    // repeated next to the default.
                                    if (!defaultTerm.Contains(s))
                                    {
                                        newTermList.Add(s);
                                    }
                                }
                                newTermList.Add(defaultTerm);
                            }
                        }
                    }
                    else if (data.bUseBlank)
                    {
                        if (!data.appendTerms)
                        {
                            if (updateTermList.Count > 0)
                            {
                                newTermList = GetExistingTargetLabels(tagrgetField, updateTermList);
                            }
                            else
                            {
                                newTermText = "";
                            }
                        }
                        else
                        {
                            newTermList = GetExistingTargetLabels(tagrgetField, targetValuesToCompare);
                        }
                    }
                    else if (data.bSkipIt)
                    {
                        newTermList = GetExistingTargetLabels(tagrgetField,targetValuesToCompare);
                    }
                }
                // Only a non-empty list overwrites newTermText; otherwise it keeps the default
                // text, the blank value or whatever the caller passed in.
                if (newTermList.Count > 0)
                {
                    newTermText = JoinMultipleTerms(newTermList);
                }
            }
            else
            {
                // Single-value target: a source equal to the current label needs no write, so the
                // item is ignored.
                if (targetValuesToCompare.Contains(sourceTermText))
                {
                    msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because source value '" + sourceTermText + "' already exists in the target column's termset " + this.selectedTermSet.Name + ".";
                    WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                    return false;
                }
                else if (!this.childTerms.TryGetValue(sourceTermText, out term))
                {
                    if (data.bUseDefaultValue)
                    {
                        string defaultValue = GetDefaultTerms(tagrgetField);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            newTermText = defaultValue;
                        }
                        else
                        {
                            msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because the source value " + sourceTermText + " did not match a term and the target column's default term is not defined.";
                            WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                            return false;
                        }
                    }
                    else if (data.bUseBlank)
                    {
                        newTermText = string.Empty;
                    }
                    else if (data.bSkipIt && bReusingTarget && targetValuesToCompare.Count > 0)
                    {
                        newTermText = GetExistingTargetLabels(tagrgetField, targetValuesToCompare)[0];
                    }
                }

                // On a match the term's own name is written. Example: source "fin", indexed as a
                // label of the term "Finance", gives "Finance".
                if (term != null)
                {
                    newTermText = CreateTermFullFormat(tagrgetField.AllowMultipleValues, -1, term.Name, term.Id);
                }
            }
            return true;
        }

        /// <summary>
        /// Maps lower-cased labels back to terms by name only, in input order and without
        /// duplicates. A label that is only a synonym finds no name and is dropped. Returns an
        /// empty list when no term set is selected.
        /// </summary>
        private List<string> GetExistingTargetLabels(IxcCPTaxonomyField taxField, List<string> currentLabels)
        {
            var existingLabels = new List<string>();
            if (this.selectedTermSet != null)
            {
                IEnumerable<IxcCPTerm> terms = this.selectedTermSet.GetAllTerms();
                foreach (string label in currentLabels)
                {
                    IxcCPTerm currentTerm = terms.FirstOrDefault(t => t.Name.ToLower() == label);
                    if (currentTerm != null)
                    {
                        string fullExistingTerm = CreateTermFullFormat(taxField.AllowMultipleValues, -1, currentTerm.Name, currentTerm.Id);
                        if (!existingLabels.Contains(fullExistingTerm))
                        {
                            existingLabels.Add(fullExistingTerm);
                        }
                    }
                }
            }
            return existingLabels;
        }

        /// <summary>
        /// Converts the column's typed default into text for a write. Multi-value defaults are
        /// split on ';', each part cut after its first '#' and before '|', kept only if it is an
        /// indexed key, and rejoined in full format.
        /// </summary>
        private string GetDefaultTerms(IxcCPTaxonomyField taxField)
        {
            string termText = string.Empty;
            if (taxField.AllowMultipleValues)
            {
                string[] defaultSplit = taxField.DefaultValueTyped.Trim().Split(';');
                List<string> defaultTermsList = new List<string>();
                foreach (string s in defaultSplit)
                {
                    // If there is #, get the actual value in after #. e.g. 123;#12|guid2 will set a value of 12.
                    string defaultValue = (s.IndexOf("#") >= 0) ? s.Substring(s.IndexOf("#") + 1) : s;
                     // If there is |, there is a GUID associated with this so ignore the guid. e.g. creata event|guid1... will set a value creata event.
                    if (defaultValue.Contains("|"))
                    {
                        defaultValue = defaultValue.Substring(0, defaultValue.IndexOf('|'));
                    }
                    IxcCPTerm defaultTerm = null;
                    // Example: default "5;#Red|g1" splits into "5" and "#Red|g1"; "5" is kept only
                    // if some term is labelled "5", while "#Red|g1" becomes "Red" and is looked
                    // up.
                    if (this.childTerms.TryGetValue(defaultValue.ToLower(), out defaultTerm))
                    {
                        string fullDefaultTerm = CreateTermFullFormat(taxField.AllowMultipleValues, -1, defaultTerm.Name, defaultTerm.Id);
                        defaultTermsList.Add(fullDefaultTerm);
                    }
                }
                termText = JoinMultipleTerms(defaultTermsList);
            }
            else
            {
                // If there is #, get the actual value in after #. e.g. 123;#12|guid2 will set a value of 12. As this is a single value column so we do not have case for 123;#12;#23|guid1;# 
                termText = (taxField.DefaultValueTyped.IndexOf("#") >= 0) ? taxField.DefaultValueTyped.Substring(taxField.DefaultValueTyped.IndexOf("#") + 1) : taxField.DefaultValueTyped;
                // If there is |, there is a GUID associated with this so ignore the guid. e.g. creata event|guid1... will set a value creata event.
                if (termText.Contains("|"))
                {
                    termText = termText.Substring(0, termText.IndexOf('|'));
                }
            }
            return termText;
        }

        /// <summary>
        /// Per-item callback. It resolves the source and target columns on the item, filters out
        /// items that cannot or should not change, and writes the value MatchSourceTermtext
        /// returns. Paths that write or ignore return directly; the trailing ignored++ is reached
        /// after the catch or when the source column is not text.
        /// </summary>
        public void SetTaxonomyfromSourceCol(
            IxcCPListItem listItem,
            IxcCPUser spuser,
            Traverse trv,
            List<object> Additions
        )
        {
            CreateManagedMetadataData data = (CreateManagedMetadataData)trv.ActionData;
            string msg;
            bool bOriginalSimulationMode = this.SimulationMode;
            try
            {
                // A created column sets taxFieldId in ProcessListAction; otherwise the id stored
                // in the action data is used.
                if ((this.taxFieldId == Guid.Empty) && data.MMDFieldGuid != Guid.Empty)
                {
                    this.taxFieldId = data.MMDFieldGuid;
                }
                
                if (listItem.ContentType.Sealed)
                    return;

                //Let's catch any problems finding fields by id.
                IxcCPField targetField = this.FindFieldByID(listItem.Fields, this.taxFieldId);
                IxcCPField sourceField = this.FindFieldByID(listItem.Fields, data.TextFieldGuid);

                //If not found let's search by display name and handle any duplicate column names found too.
                if (sourceField == null)
                {
                    List<IxcCPField> values = FindFieldByName(listItem.Fields, data.SelectedSrcColumn);
                    bool isDuplicated = false;
                    sourceField = ValidateDuplicateFieldNames(values, out isDuplicated);

                    // Two source columns with the same title on the item's content type make the
                    // value ambiguous, so the item is ignored.
                    if (isDuplicated)
                    {
                        msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because list content type contains Repeated Column Name '" + data.SelectedSrcColumn + "'.";
                        WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                        ignored++;
                        return;
                    }
                }
               
                // Outside simulation both columns must be present on the item. In simulation a new
                // target may not be physically present, so this check is skipped.
                if (!bOriginalSimulationMode)
                {
                    if (targetField == null)
                    {
                       msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because list content type does not include target column '" + targetFieldNameOriginal +"'.";
                        WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                        ignored++;
                        return;
                    }
                    else if (sourceField == null)
                    {
                        msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because list content type does not include target column '" + data.SelectedSrcColumn + "'.";
                        WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                        ignored++;
                        return;
                    }
                }

                if (sourceField.FieldType == Microsoft.SharePoint.SPFieldType.Text)
                {
                    string sourceValue = string.Empty;
                    string targetValue = string.Empty;
                    
                    object srcVal = listItem[sourceField.InternalName];
                    if (srcVal != null)
                        sourceValue = srcVal.ToString();
                    
                    targetValue = GetTargetValueText(listItem, data, targetField);
                    
                    // Outside simulation, or for a reused target, an item that already has a value
                    // is left alone unless overwrite or append is chosen. GetTargetValueText
                    // returns empty when overwrite is on.
                    if (!bOriginalSimulationMode || (bOriginalSimulationMode && bReusingTarget))
                    {
                        if (!string.IsNullOrEmpty(targetValue))
                        {
                            if (!data.overwriteTerms && !data.appendTerms)
                            {
                                msg = "Ignoring listItem '" + Common.GetDisplayName(listItem) + "' because target column already contains value (" + targetValue + ").";
                                WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                                ignored++;
                                return;
                            }
                        }
                    }

                    // Matching runs when the source is an indexed key, when the target was reused,
                    // or when default or blank is chosen. Example: a new target with skip chosen
                    // and source "unknown" falls through to the "not found" message.
                    if (childLabels.ContainsKey(sourceValue.ToLower())
                        ||
                        (bReusingTarget
                        ||
                        (
                            (!childLabels.ContainsKey(sourceValue.ToLower())) && (data.overwriteTerms) && (data.bUseDefaultValue || data.bUseBlank))
                            ||
                            (!bReusingTarget && (data.bUseDefaultValue || data.bUseBlank)))
                        )
                    {
                        string newTermText = string.Empty;
                        if (!MatchSourceTermtext(listItem, ref newTermText, sourceValue, targetField, data))
                        {
                            ignored++;
                            return;
                        }
                        else if (!bOriginalSimulationMode || (bOriginalSimulationMode && bReusingTarget))
                        {
                            // An empty result cannot go into a required column, so the item is
                            // ignored instead of written.
                            if (string.IsNullOrEmpty(newTermText) && this.taxonomyFieldTarget.Required)
                            {
                                msg = "Item '" + listItem.Url + "' was not updated because it requires a value and the source value does not have a valid replacement.";
                                WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                                ignored++;
                                return;
                            }
                            else
                            {
                                UpdateItemMetadataFromText(listItem, targetField.GetTaxonomyField(), targetField.InternalName, newTermText, bOriginalSimulationMode);
                                return;
                            }
                        }
                    }
                    
                    // Items reaching here matched nothing; the message tells an empty source apart
                    // from an unmatched one.
                    if (string.IsNullOrEmpty(sourceValue))
                    {
                        msg = "Item '" + listItem.Url + "' was not updated because the source value is empty (no match in termset).";
                    }
                    else
                    {
                        msg = "Item '" + listItem.Url + "' was not updated because match to the source value '" + sourceValue + "' was not found in the termset.";
                    }
                    
                    WriteToLog(msg, listItem, false, TraceLevel.Verbose);
                    ignored++;
                    return;
                }
            }
            catch (Exception ex)
            {
                string str = Common.GetDisplayName(listItem, exceptionErr: true);
                string message = (SimulationMode ? "Simulation Mode: " : "") + "SetTaxonomyFromSourceCol exception: Ignoring listItem '" + str + "', Exception: '" + ex.Message + "'. '" + ex.Source + "'";
                LoggingUtil.WriteTrace(TraceLevel.Error, message, CoreCommon.MetaDataSwitch, 312);
                message = (SimulationMode ? "Simulation Mode: " : "") + "Ignoring listItem '" + str + "'. Error occurred trying to set taxonomy field in target. See log for more details.";
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, listItem, message, isError: true);
            }
            ignored++;
        }

        /// <summary>
        /// Returns the current value as text. Multi-value entries are in full format and joined; a
        /// single value is just its label.
        /// </summary>
        private string GetTargetValueText(IxcCPListItem listItem, CreateManagedMetadataData data, IxcCPField targetField)
        {
            string targetValue = string.Empty;
            // Existing target text is read only when overwrite is not chosen. In every other
            // case it stays empty, so the "already has value" check passes.
            if (!data.overwriteTerms)
            {
                if (this.taxonomyFieldTarget.AllowMultipleValues)
                {
                    IxcCPTaxonomyFieldValueCollection targetFieldValues = (IxcCPTaxonomyFieldValueCollection)listItem.GetTaxonomyFieldValue(targetField.InternalName);
                    if (targetFieldValues != null)
                    {
                        var newTermList = new List<string>();
                        foreach (IxcCPTaxonomyFieldValue t in targetFieldValues)
                        {
                            // Uses the stored WssId, so on the client object model an entry looks
                            // like "5;#Red|g1"; on the server it is "Red|g1".
                            string FullExistingTerm = CreateTermFullFormat(this.taxonomyFieldTarget.AllowMultipleValues, t.WssId, t.Label, new Guid(t.TermGuid));
                            newTermList.Add(FullExistingTerm);
                        }
                        targetValue = JoinMultipleTerms(newTermList);
                    }
                }
                else
                {
                    IxcCPTaxonomyFieldValue targetValueText = (IxcCPTaxonomyFieldValue)listItem.GetTaxonomyFieldValue(targetField.InternalName);
                    if (targetValueText != null)
                    {
                        targetValue = targetValueText.Label;
                    }
                }
            }
            return targetValue;
        }

        /// <summary>
        /// Writes newTermText into the item's taxonomy column and counts the item as processed,
        /// including in simulation, where item.Update is not called.
        /// </summary>
        public void UpdateItemMetadataFromText(IxcCPListItem item, IxcCPTaxonomyField taxonomyField, string fieldName, string newTermText, bool bSimulationMode)
        {
            if (taxonomyField.AllowMultipleValues)
            {
                taxonomyField.SetFieldValueByValueCollection(item, newTermText);
            }
            else
            {
                // A single plain name on the server object model is resolved by case-insensitive
                // name to "Name|Id". Example: "finance" becomes "Finance|<term id>". Text that
                // already contains '|' is passed through unchanged.
                if (!String.IsNullOrEmpty(newTermText) && !newTermText.Contains("|"))
                {
                    if (this.selectedTermSet != null && !SPAccessC.isClientOM)
                    {
                        IxcCPTerm term = this.selectedTermSet.GetAllTerms().FirstOrDefault(t => t.Name.ToLower() == newTermText.ToLower());
                        if (term != null)
                        {
                            newTermText = term.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id.ToString();
                        }
                    }
                }

                taxonomyField.SetFieldValueByTermName(item, newTermText);
            }

            if (!bSimulationMode)
            {
                item.Update();
            }
            processed++;
        }

        /// <summary>
        /// With a known id and field, only checks that the field's type is single or multi taxonomy
        /// and nulls it if not; otherwise creates a new column. Any exception also leaves taxField
        /// null, which callers treat as failure.
        /// </summary>
        private void AddMMDFieldToList(IxcCPList list, ref IxcCPField taxField, ref CreateManagedMetadataData data)
        {
            try
            {
                if (taxFieldId != Guid.Empty && taxField != null)
                {
                    if (taxField.TypeAsString != "TaxonomyFieldType" && taxField.TypeAsString != "TaxonomyFieldTypeMulti")
                    {
                        string msg = "The list '" + Common.GetDisplayName(list) + "' contains the column '" + (string.IsNullOrEmpty(targetFieldNameOriginal) ? taxField.Title : targetFieldNameOriginal) + "', but it is not a managed metadata type. Skipping.";
                        WriteToLog(msg, list, false, TraceLevel.Verbose);
                        taxField = null;
                    }
                }
                else
                {
                    IxcCPTaxonomyField fieldMMD = CreateMMDField(list, ref data);
                    taxField = fieldMMD.GetTaxonomyFieldAsField();
                }
            }
            catch (Exception ex)
            {
                taxField = null;
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error trying to add Metadata column: '{0}', '{1}'", ex.Message, ex.StackTrace), CoreCommon.MetaDataSwitch, 312);
            }
        }

        /// <summary>
        /// Creates the column with deletion allowed and crawling off. When the id is not yet known,
        /// the column is found again in list.Fields by title to take its id and taxonomy view.
        /// </summary>
        private IxcCPTaxonomyField CreateMMDField(IxcCPList list, ref CreateManagedMetadataData data)
        {
            bool allowDeletion = true;
            bool noCrawl = true;

            IxcCPTaxonomyField field = AddTaxonomyField(list, allowDeletion, noCrawl, data);
            if ((field != null) && (taxFieldId == Guid.Empty))
            {
                IxcCPField taxonomyField = FindFieldByDisplayName(list.Fields, field.Title);
                taxFieldId = taxonomyField.Id;
                return taxonomyField.GetTaxonomyField();
            }
            return field;
        }

        /// <summary>
        /// Creates and configures the taxonomy column from the action data. Unsafe updates are
        /// switched on outside simulation and the saved settings are restored afterwards. Any
        /// exception is logged and reported, and null is returned.
        /// </summary>
        private IxcCPTaxonomyField AddTaxonomyField(IxcCPList list, bool allowDeletion, bool noCrawl, CreateManagedMetadataData data)
        {
            string msg = string.Empty;
            IxcCPTaxonomyField taxField = null;
            string newTarget = data.MMDColumnName;

            bool webAllowUnsafeUpdates = list.ParentWeb.AllowUnsafeUpdates;
            bool siteAllowUnsafeUpdates = list.ParentWeb.Site.AllowUnsafeUpdates;
            if (!SimulationMode)
            {
                RestoreSecurityValidation(list, true, true);
            }

            try
            {
                // Created as the single-value taxonomy type; multiple values are switched on below
                // through AllowMultipleValues.
                taxField = list.Fields.CreateNewField("TaxonomyFieldType", newTarget).GetTaxonomyField();

                if (taxField == null)
                {
                    RestoreSecurityValidation(list, webAllowUnsafeUpdates, siteAllowUnsafeUpdates);
                    throw new Exception(string.Format("it was not possible to create a MetadataColumn  : {{ {0} }} in list : {{ {1} }}", newTarget, list.Title));
                }
                taxField.SspId = data.termset_TermstoreID;
                taxField.Open = data.bAllowFillIn;
                taxField.TermSetId = data.termset_TermsetID;
                // Indexed follows the unique-values setting, since SharePoint requires a column to
                // be indexed before it can enforce unique values.
                taxField.Indexed = data.bEnforceUnique;
                taxField.AllowDeletion = allowDeletion;
                taxField.NoCrawl = noCrawl;
                taxField.Required = data.bRequireInfo;
                taxField.Description = data.Description;
                taxField.AllowMultipleValues = data.bAllowMultiple;
                taxField.EnforceUniqueValues = data.bEnforceUnique;
                // A term id in the data anchors the column below that term; without one, the whole
                // term set is open.
                if (data.termset_TermID != Guid.Empty)
                {
                    taxField.AnchorId = data.termset_TermID;
                }
                if (!string.IsNullOrEmpty(data.defaultTerm))
                {
                    // A multi-value default that already contains '#' is stored as given.
                    // Otherwise one is built. Example: defaultTerm "Red" with termId G gives
                    // "-1;#Red|G".
                    if (data.bAllowMultiple && data.defaultTerm.Contains("#"))
                    {
                        taxField.DefaultValue = data.defaultTerm;
                    }
                    else
                    {
                        taxField.DefaultValue = "-1;#" + data.defaultTerm + TaxonomyField.TaxonomyGuidLabelDelimiter.ToString() + data.termId;
                    }
                    taxField.UserCreated = false;
                }
                taxField.Update();

                msg = "Added managed metadata field '" + (string.IsNullOrEmpty(targetFieldNameOriginal) ? newTarget : targetFieldNameOriginal) + "' to list '" + Common.GetDisplayName(list) + "'.";
                WriteToLog(msg, list, false, TraceLevel.Verbose);

                if (data.bAddtoDefaultView)
                {
                    IxcCPView defaultView = list.DefaultView;
                    // Added when the column is missing from the list fields or from the default
                    // view's fields. The update is skipped in simulation.
                    if ((!list.Fields.Exists(taxField) || (!defaultView.ViewFields.Exists(taxField.InternalName))))
                    {
                        if (!SimulationMode)
                        {
                            try
                            {
                                defaultView.ViewFields.Add(taxField.Title);
                                defaultView.Update();
                                msg = "Added managed metadata field '" + (string.IsNullOrEmpty(targetFieldNameOriginal) ? newTarget : targetFieldNameOriginal) + "' to default view.";
                                WriteToLog(msg, list, false, TraceLevel.Verbose);
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error trying to add Metadata column to default view: '{0}', '{1}'", ex.Message, ex.StackTrace), CoreCommon.MetaDataSwitch, 312);
                                RestoreSecurityValidation(list, webAllowUnsafeUpdates, siteAllowUnsafeUpdates);
                                // The rethrow reaches the outer catch below, so a view failure
                                // makes this method return null even though the column was created
                                // and updated before.
                                throw ex;
                            }
                        }
                    }
                }
                // Restore the values to earlier state.
                if (!SimulationMode)
                {
                    // Puts back the unsafe-update settings saved before creation.
                    RestoreSecurityValidation(list, webAllowUnsafeUpdates, siteAllowUnsafeUpdates);
                }
            }
            catch (Exception exc)
            {
                // The failure is logged in full to the trace and in short form to the task detail,
                // and null tells the caller that creation failed.
                string strDName = Common.GetDisplayName(list, exceptionErr: true);
                msg = (SimulationMode ? "Simulation Mode: " : "") + "Ignoring list '" + strDName + "'. Exception when attempting to add taxonomy field: " + exc.ToString();
                LoggingUtil.WriteTrace(TraceLevel.Error, (SimulationMode ? "Simulation Mode: " : "") + msg, CoreCommon.MetaDataSwitch, 313);
                msg = (SimulationMode ? "Simulation Mode: " : "") + "Ignoring list '" + strDName + "'. Error trying to add taxonomy field. See log for more details.";
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, (SimulationMode ? "Simulation Mode: " : "") + msg, false);
                return null;
            }
            return taxField;
        }

        /// <summary>
        /// Sets AllowUnsafeUpdates on the parent web and on its site and saves each. Callers pass
        /// true to switch them on, then pass the values they saved beforehand to restore them.
        /// </summary>
        private void RestoreSecurityValidation(IxcCPList list, bool webAllowUnsafeUpdates, bool siteAllowUnsafeUpdates)
        {
            list.ParentWeb.AllowUnsafeUpdates = webAllowUnsafeUpdates;
            list.ParentWeb.Update();

            list.ParentWeb.Site.AllowUnsafeUpdates = siteAllowUnsafeUpdates;
            list.ParentWeb.Site.Update();
        }

        /// <summary>
        /// Example: ["Red|g1", "Blue|g2"] gives "Red|g1;Blue|g2" on the server. On the client,
        /// where entries are "-1;#Red|g1", the ";#" joiner gives "-1;#Red|g1;#-1;#Blue|g2".
        /// </summary>
        private string JoinMultipleTerms(List<string> newTermList)
        {
            string MMDTermText = string.Empty;
            if (SPAccessC.isClientOM)
            {
                MMDTermText = String.Join(";#", newTermList.ToArray());
            }
            else
            {
                MMDTermText = String.Join(";", newTermList.ToArray());
            }
            return MMDTermText;
        }

        /// <summary>
        /// Single-value columns take the bare label. Multi-value columns take "label|id" on the
        /// server and "wssid;#label|id" on the client. Most callers pass -1 for wssid;
        /// GetTargetValueText passes the stored one.
        /// </summary>
        private string CreateTermFullFormat(bool allowMultipleValues, int wssid, string label, Guid id)
        {
            string FullTermName = string.Empty;
            if (allowMultipleValues)
            {
                if (SPAccessC.isClientOM)
                {
                    FullTermName = wssid + ";#" + label + TaxonomyField.TaxonomyGuidLabelDelimiter + id;
                }
                else
                {
                    FullTermName = label + TaxonomyField.TaxonomyGuidLabelDelimiter + id;
                }
            }
            else
            {
                FullTermName = label;
            }
            return FullTermName;
        }
    }
}
