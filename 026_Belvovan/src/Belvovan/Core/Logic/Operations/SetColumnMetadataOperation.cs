/*
 * Writes one column on list items as text, a number or managed metadata terms. Scheduled runs go
 * through ProcessJob, which deserializes the parameters and passes them to ActionManager.
 * ProcessListAction checks, per content type, that the column exists with the expected type and
 * that the chosen terms are valid. It then stores the matching updater in SetItem and runs it over
 * the list's items, or the selected folders' items, while unsafe updates are on.
 * ProcessListItemAction runs the same updaters on one item. The updaters share the processed and
 * ignored counters, which each entry point resets and then reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.CPCommon;
using System.Diagnostics;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Operations.Actions;

namespace Belvovan.Core.Logic.Operations
{
    public class SetColumnMetadataOperation : OperationBase
    {
        /// <summary>
        /// Incremented by the updaters and reset at the start of each ProcessListAction and
        /// ProcessListItemAction call, so the totals cover only the current list or item.
        /// </summary>
        int processed = 0;
        int ignored = 0;
        /// <summary>
        /// Holds the updater chosen from the IsString and IsNumeric flags; it is passed to the
        /// folder and selection traversals as the per-item callback.
        /// </summary>
        ListItemsCommon.ProcessItemGeneric SetItem = null;

        /// <summary>
        /// Collects term GUIDs from picker text such as "Red|guid;Blue|guid". Entries are split on
        /// ';', and the second '|'-separated part is parsed, or the whole entry when it has no '|'
        /// and is exactly 36 characters long. Entries that don't parse are skipped, so empty text
        /// adds nothing and returns true. Results are appended to the list passed in, and the
        /// return value is true only when that list holds no duplicate GUID.
        /// </summary>
        public static bool GetGuidsFromPickerText(string termText, ref List<Guid> guids)
        {
            foreach (string term in termText.Split(new char[] { ';' }))
            {
                string[] components = term.Split(new char[] { '|' });
                if (components.Count() >= 2)
                {
                    AddGuid(components[1], ref guids);
                }
                else if (components.Count() == 1 && components[0].Length == 36)
                {
                    AddGuid(components[0], ref guids);
                }
            }

            // Example: "A|g1;B|g1" adds g1 twice, so Distinct gives 1 against a count of 2 and the
            // result is false; GUIDs already in the list before the call count too.
            return guids.Distinct().Count() == guids.Count;
        }

        /// <summary>
        /// Null, empty and unparseable strings are dropped without error, so a bad entry just
        /// shrinks the picked set.
        /// </summary>
        private static void AddGuid(string guid, ref List<Guid> guids)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }

            Guid parsedGuid;

            if (Guid.TryParse(guid, out parsedGuid))
            {
                guids.Add(parsedGuid);
            }
        }

        public SetColumnMetadataOperation()
        {
            ProcessLists = true;
            ReqAllowUnsafeUpdates = true;
        }

        /// <summary>
        /// Scheduled path: the job's parameter XML becomes the action data and UpdateActionData
        /// merges in the job and its selection. The common node's GUID and type tell the action
        /// manager what to work on.
        /// </summary>
        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {

            ActionManager a = new ActionManager();
            SetMetadataDataHolder am = CoreCommon.DeserializeXMLToObject<SetMetadataDataHolder>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, am);
            a.SetColumnMetadataAction(taskID, am, common.guid.ToString(), common.type, true);
        }

        /// <summary>
        /// Applies the requested value to matching items in one list, once for each content type
        /// that passes the checks. A skipped content type moves on to the next. A missing named
        /// content type, a missing term set or an unusable term ends the list without the closing
        /// summary.
        /// </summary>
        public override void ProcessListAction(IxcCPList list)
        {
            SetMetadataDataHolder pt = (SetMetadataDataHolder)(trv.ActionData);
            bool IsString = pt.IsString;
            string Sval = pt.StringVal;
            bool IsNum = pt.IsNumeric;
            double Nval = pt.NumericVal;
            string pickerText = pt.TermPickerText;
            bool overwrite = pt.Overwrite;
            bool append = pt.Append;
            string FieldName = pt.FieldName;

            string taskId = trv.taskID;
            processed = ignored = 0;

            List<IxcCPContentType> contentTypesToProcess = new List<IxcCPContentType>();

            // A named content type limits the work to that one; an empty name processes every
            // content type the list has.
            if (!string.IsNullOrEmpty(pt.ContentTypeName))
            {
                if (list.ContentTypes[pt.ContentTypeName] != null)
                {
                    contentTypesToProcess.Add(list.ContentTypes[pt.ContentTypeName]);
                }

                if (contentTypesToProcess.Count == 0)
                {
                    string msg = "The list " + list.Title + " does not have content type " + pt.ContentTypeName + ". Skipping.";
                    TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                    return;
                }
            }
            else
            {
                foreach (IxcCPContentType ct in list.ContentTypes)
                {
                    contentTypesToProcess.Add(ct);
                }
            }

            foreach (IxcCPContentType ct in contentTypesToProcess)
            {
                IxcCPField field;

                // A null lookup and an ArgumentException both skip the content type with a logged
                // message; any other exception skips it with no message.
                try
                {
                    field = ct.Fields[pt.FieldName];
                    if (field == null)
                    {
                        string msg = string.Format("Column '{0}' does not exists for content type '{1}'. Skipping.", FieldName, ct.Name);
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                        continue;
                    }
                }
                catch (ArgumentException)
                {
                    string msg = "The content type " + ct.Name + " does not contain a column " + FieldName + ". Skipping.";
                    TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                    continue;
                }
                catch
                {
                    continue;
                }

                TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, "Processing items for content type " + ct.Name, false);

                // The column must match the value kind: Text for string values, Number for numeric
                // values, otherwise a managed metadata column. A mismatch skips only this content
                // type.
                if (IsString)
                {
                    if (field.FieldType != SPFieldType.Text)
                    {
                        string msg = "Column " + FieldName + " in content type " + ct.Name + " is of type " + field.FieldType +
                                     ", expected Text. Skipping.";
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                        continue;
                    }
                }
                else if (IsNum)
                {
                    if (field.FieldType != SPFieldType.Number)
                    {
                        string msg = "Column " + FieldName + " in content type " + ct.Name + " is of type " + field.FieldType +
                                     ", expected Number. Skipping.";
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                        continue;
                    }
                }
                else
                {
                    IxcCPTaxonomyField tf = field.GetTaxonomyField();

                    if (tf == null)
                    {
                        string msg = "Column " + FieldName + " in content type " + ct.Name +
                                     " is not a Managed Metadata column. Skipping.";
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                        continue;
                    }

                    // The term set comes from the column's TermSetId in the site's taxonomy
                    // session. Without it the method returns, so later content types are not
                    // processed either.
                    IxcCPTermSet termset = SPAccessC.GetTaxonomySession(list.ParentWeb.Site).GetTermSet(tf.TermSetId);
                    if (termset == null)
                    {
                        string msg = "There was an error in the taxonomy for content type " + ct.Name + " column " + FieldName +
                                     ", skipping it.";
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                        return;
                    }

                    List<Guid> pickedTermGuids = new List<Guid>();

                    // The duplicate check result is ignored here; updateItemMetadata repeats the
                    // parse and rejects duplicates item by item.
                    GetGuidsFromPickerText(pickerText, ref pickedTermGuids);

                    // An unknown term stops the whole list unless append is set, the term set is
                    // open for term creation and the term is found in another term set of the
                    // session, from which it is reused.
                    foreach (Guid guid in pickedTermGuids)
                    {
                        IxcCPTerm term = termset.GetTerm(guid);

                        if (term == null)
                        {
                            if (append && termset.IsOpenForTermCreation
                                && (term = SPAccessC.GetTaxonomySession(list.ParentWeb.Site).TermStores.SelectMany(s => s.Groups)
                                    .SelectMany(g => g.TermSets).Select(s => s.GetTerm(guid)).FirstOrDefault(t => t != null)) != null)
                            {
                                termset.ReuseTerm(term, false);
                            }
                            else
                            {
                                string msg = "Content type " + ct.Name + " column " + FieldName +
                                             " does not allow the specified term. Skipping it.";
                                TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, true);
                                return;
                            }
                        }
                    }

                    // A single-value column accepts one term, so picking two or more skips this
                    // content type while the others are still processed.
                    if (pickedTermGuids.Count > 1 && !tf.AllowMultipleValues)
                    {
                        string msg = "Content type " + ct.Name + " column " + FieldName +
                                     " does not allow multiple terms, and there is more than one term chosen. Skipping.";
                        TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msg, false);
                        continue;
                    }
                }

                // Folder restrictions come only from selection nodes of type LISTITEM, compared
                // case-insensitively through ToUpper, whose GUID equals the current selection's
                // GUID. With none, the whole list is processed.
                List<xcListFolder> folders = new List<xcListFolder>();
                foreach (PTTreeNode node in trv.selection)
                {
                    if (node.type.ToUpper() == "LISTITEM" && node.guid == trv.currentSelection.guid)
                    {
                        folders.AddRange(node.ListFolders);
                    }
                }

                SetItem = null;
                if (IsString)
                {
                    SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemString);
                }
                else if (IsNum)
                {
                    SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemNum);
                }
                else
                {
                    SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemMetadata);
                }

                // Unsafe updates are turned on for the web and the site during item processing,
                // and the previous values are put back once this content type is done.
                bool prevUnsafeWeb = list.ParentWeb.AllowUnsafeUpdates;
                list.ParentWeb.AllowUnsafeUpdates = true;

                bool prevUnsafeSite = list.ParentWeb.Site.AllowUnsafeUpdates;
                list.ParentWeb.Site.AllowUnsafeUpdates = true;

                string query;

                // Whole-list case: the CAML query also matches items whose content type is Folder,
                // so folder items come back alongside items of the target content type, and the
                // walk starts at the root folder.
                if (folders.Count == 0)
                {
                    query = @"<Where>" +
                                @"<Or>" +
                                    @"<Eq>" +
                                        @"<FieldRef Name='ContentType' />" +
                                        @"<Value Type='Text'>" + ct.Name + @"</Value>" +
                                    @"</Eq>" +
                                    @"<Eq>" +
                                        @"<FieldRef Name='ContentType' />" +
                                        @"<Value Type='Text'>Folder</Value>" +
                                    @"</Eq>" +
                                @"</Or>" +
                            @"</Where>";


                    galsaRio.Logic.SPAccess.GetFolderItems(list, list.RootFolder, query, (c) => ListItemsCommon.ProcessListFolderItems(c, null, trv, null, true, true, query, SetItem));


                }
                else
                {
                    // Selected-folder case: only the target content type is matched, and the
                    // folders are handed over keyed by the list ID.
                    query = @"<Where>" +
                                @"<Eq>" +
                                    @"<FieldRef Name='ContentType' />" +
                                    @"<Value Type='Text'>" + ct.Name + @"</Value>" +
                                @"</Eq>" +
                            @"</Where>";

                    Dictionary<Guid, List<xcListFolder>> selFolders = new Dictionary<Guid, List<xcListFolder>>();
                    selFolders.Add(list.ID, folders);
                    trv.ProcessSelectedItems(selFolders, list, query);
                }

                list.ParentWeb.AllowUnsafeUpdates = prevUnsafeWeb;
                list.ParentWeb.Site.AllowUnsafeUpdates = prevUnsafeSite;
            }

            // Example: three items updated and two skipped for an existing value, across all the
            // content types that passed, gives "3 updated, 2 ignored."
            string msgRes = "Processed items for " + list.Title + ". " + processed + " updated, " + ignored + " ignored.";
            TaskWriter.WriteTaskDetail(taskId, trv.DBManager, list, msgRes, false);
        }

        /// <summary>
        /// Sets the text value. Without Overwrite, an item whose column already holds a non-empty
        /// string counts as ignored. In a dry run the value is set in memory but Update is not
        /// called, and the item still counts as processed. Any exception is logged against the item
        /// and counts it as ignored.
        /// </summary>
        private void updateItemString(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> additions)
        {
            try
            {
                SetMetadataDataHolder pt = (SetMetadataDataHolder)(trv.ActionData);
                if (!pt.Overwrite && !string.IsNullOrEmpty((string)item[pt.FieldName]))
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Item " + item.Url + " was not updated because it already has a value (not override set)", CoreCommon.MetaDataSwitch);
                    ignored++;
                    return;
                }

                item[pt.FieldName] = pt.StringVal;
                if (!pt.DryRun)
                {
                    item.Update();
                }

                processed++;
            }
            catch (Exception ex)
            {
                string exMsg = String.Format("Exception while trying to process the item : '" + item.Url + "'. It was not updated. {0}.", Common.GetExceptionString(ex));
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, item, exMsg, true);
                LoggingUtil.WriteTrace(TraceLevel.Error, exMsg, CoreCommon.MetaDataSwitch);
                ignored++;
            }
        }

        /// <summary>
        /// Single-item path: the item must match the named content type, compared
        /// case-insensitively, or any type when the name is empty. Its content type must also
        /// contain the column; then the matching updater runs directly.
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser spuser, Traverse traverse, List<object> additions)
        {
            // Counters are reset so that processed > 0 below means this item was handled. String
            // and number updates count as processed in a dry run too, so the "was updated" message
            // appears then as well; metadata updates count only when saved.
            processed = ignored = 0;

            SetMetadataDataHolder ai = ((SetMetadataDataHolder)(traverse.ActionData));

            if (!string.IsNullOrEmpty(ai.ContentTypeName) && (ai.ContentTypeName.ToLower() != item.ContentType.Name.ToLower()))
            {
                string msg = "The item '" + Common.GetDisplayName(item, false) + "' is not content type " + ai.ContentTypeName + ". Skipping.";
                TaskWriter.WriteTaskDetail(traverse.taskID, traverse.DBManager, item, msg, true);
                return;
            }

            if (!item.ContentType.Fields.ContainsField(ai.FieldName))
            {
                string msg = "The content type " + item.ContentType.Name + " does not contain a column " + ai.FieldName + ". Skipping.";
                TaskWriter.WriteTaskDetail(traverse.taskID, traverse.DBManager, item, msg, true);
                return;
            }

            if (ai.IsString)
            {
                SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemString);
            }
            else if (ai.IsNumeric)
            {
                SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemNum);
            }
            else
            {
                SetItem = new ListItemsCommon.ProcessItemGeneric(updateItemMetadata);
            }

            // Each of the three branches above assigns SetItem, so this check always passes.
            if (SetItem != null)
            {
                SetItem(item, spuser, traverse, additions);
            }

            if (processed > 0)
            {
                string msg = "Item '" + item.Url + "' was updated.";
                TaskWriter.WriteTaskDetail(traverse.taskID, traverse.DBManager, item, msg, true);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, CoreCommon.MetaDataSwitch);
            }
        }

        /// <summary>
        /// Sets the numeric value. Without Overwrite, any non-null existing value leaves the item
        /// ignored. An empty StringVal clears the column to null; otherwise NumericVal is written,
        /// so StringVal decides whether a number is set at all. Dry run and exception handling work
        /// as in updateItemString.
        /// </summary>
        private void updateItemNum(IxcCPListItem item, IxcCPUser user, Traverse trv, List<object> Additions)
        {
            try
            {
                SetMetadataDataHolder pt = (SetMetadataDataHolder)(trv.ActionData);
                if (!pt.Overwrite && item[pt.FieldName] != null)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Item '" + item.Url + "' was not updated because it already has a value (not override set)", CoreCommon.MetaDataSwitch);
                    ignored++;
                    return;
                }
                if (string.IsNullOrEmpty(pt.StringVal))
                    item[pt.FieldName] = null;
                else
                    item[pt.FieldName] = pt.NumericVal;
                if (!pt.DryRun)
                {
                    item.Update();
                }

                processed++;
            }
            catch (Exception ex)
            {
                string exMsg = String.Format("Exception while trying to process the item : '" + item.Url + "'. It was not updated. {0}.", Common.GetExceptionString(ex));
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, item, exMsg, true);
                LoggingUtil.WriteTrace(TraceLevel.Error, exMsg, CoreCommon.MetaDataSwitch);
                ignored++;
            }
        }

        /// <summary>
        /// Sets managed metadata terms. Append and Overwrite together raise an error that the catch
        /// turns into an ignored item. With neither flag set, an item that already has a value is
        /// ignored. Multi-value columns keep existing terms when appending, while single-value
        /// columns reject Append.
        /// </summary>
        public void updateItemMetadata(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> Additions)
        {
            try
            {
                MetadataDataHolder pt = (MetadataDataHolder)(trv.ActionData);
                if (pt.Append && pt.Overwrite)
                {
                    throw new ArgumentException("Append and override are not allowed at the same time");
                }

                string pickerText = pt.TermPickerText;

                IxcCPTaxonomyField f = item.Fields[pt.FieldName].GetTaxonomyField();

                IxcCPTaxonomyFieldValueCollection coll = null;
                IxcCPTaxonomyFieldValue singleValue = null;

                if (f.AllowMultipleValues)
                {
                    coll = (IxcCPTaxonomyFieldValueCollection)item.GetTaxonomyFieldValue(pt.FieldName);

                    if (!pt.Append && !pt.Overwrite)
                    {
                        if (coll.Count > 0)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Item '" + item.Url + "' was not updated because it already has a value (not override and not append set)", CoreCommon.MetaDataSwitch);
                            ignored++;
                            return;
                        }
                    }

                    // existingTerms stays empty unless Append is set, so Overwrite and updates of
                    // an empty column write just the picked terms.
                    string existingTerms = String.Empty;

                    List<Guid> pickedTermGuids = new List<Guid>();
                    if (!GetGuidsFromPickerText(pickerText, ref pickedTermGuids))
                    {
                        throw new SPDuplicateValuesFoundException("Duplicate terms in selection!");
                    }

                    // Existing terms that are also picked are left out so they are not written
                    // twice. Client object model values use the "WssId;#Label|TermGuid;#" form and
                    // server values the "Label|TermGuid;" form. Example: existing A and B with B
                    // picked, on the server, gives "A|gA;" followed by the picker text.
                    if (pt.Append)
                    {
                        foreach (IxcCPTaxonomyFieldValue val in coll)
                        {
                            if (!pickedTermGuids.Contains(new Guid(val.TermGuid)))
                            {
                                if (SPAccessC.isClientOM)
                                    existingTerms += val.WssId + ";#" + val.Label + "|" + val.TermGuid + ";#";
                                else
                                    existingTerms += val.Label + "|" + val.TermGuid + ";";
                            }
                        }
                    }

                    existingTerms += pickerText;

                    // With nothing kept and no picked terms, a required column is counted as
                    // ignored instead of being emptied.
                    if (f.Required && String.IsNullOrEmpty(existingTerms))
                    {
                        ignored++;
                        return;
                    }

                    f.SetFieldValueByValueCollection(item, existingTerms);
                }
                else
                {
                    // Single-value columns: the current value is read before the Append check, and
                    // the term is set from the picker text as it is.
                    singleValue = (IxcCPTaxonomyFieldValue)item.GetTaxonomyFieldValue(pt.FieldName);

                    if (pt.Append)
                    {
                        throw new ArgumentException("Append is not allowed for MetadataFields with single value support");
                    }

                    if (!pt.Append && !pt.Overwrite)
                    {
                        if (singleValue != null)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Item '" + item.Url + "' was not updated because it already has a value (not override and not append set)", CoreCommon.MetaDataSwitch);
                            ignored++;
                            return;
                        }
                    }

                    if (f.Required && String.IsNullOrEmpty(pickerText))
                    {
                        ignored++;
                        return;
                    }

                    f.SetFieldValueByTermName(item, pickerText);

                }

                // Unlike the text and number updaters, a dry run here counts neither processed nor
                // ignored for an item that passes the checks.
                if (!pt.DryRun)
                {
                    item.Update();
                    processed++;
                }
            }
            catch (Exception ex)
            {
                string exMsg = String.Format("Exception while trying to process the item : '" + item.Url + "'. It was not updated. {0}.", Common.GetExceptionString(ex));
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, item, exMsg, true);
                LoggingUtil.WriteTrace(TraceLevel.Error, exMsg, CoreCommon.MetaDataSwitch);
                ignored++;
            }
        }
    }
}
