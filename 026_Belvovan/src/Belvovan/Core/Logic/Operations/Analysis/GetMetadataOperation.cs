/*
 * Builds a managed metadata report. For each site collection it walks the taxonomy term stores,
 * groups, term sets and terms, and records each one as a flat entry with its parent id in the
 * shared metaData list. For each list it then finds taxonomy columns, optionally counts the items
 * that have a value in them, and writes a row with the list title, column name and term path,
 * resolved by climbing metaData parent links. When item display is on, each item's taxonomy values
 * become further rows built with the same parent walk. ProcessAuxilliary sets the options, and
 * isRowValuable uses them to keep only rows whose term or term set text contains a search term.
 */
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Belvovan.CommonCore;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    internal class GetMetadataOperation : Belvovan.Core.Logic.Operations.OperationBase
    {
        /// <summary>
        /// Flat lookup of every taxonomy node seen so far, searched by Id. It is filled by
        /// ProcessSiteCollectionReport and never cleared, so it grows across site collections, and
        /// the list and item steps read it.
        /// </summary>
        List<MetaDataEntity> metaData = new List<MetaDataEntity>();
        /// <summary>
        /// Set from the third auxiliary value. When true, ProcessListReport also walks the list's
        /// items and writes a row for each item's taxonomy value.
        /// </summary>
        bool bShowItems;
        /// <summary>
        /// Set from the second auxiliary value. When true, each taxonomy column row also gets an
        /// ITEMUSAGECOUNT.
        /// </summary>
        bool bShowCount;
        /// <summary>
        /// Fourth auxiliary value. Only the exact text "TermSet" (the enum name) makes
        /// isRowValuable match against TERMSET; any other value matches against TERM.
        /// </summary>
        string searchBy = string.Empty;
        /// <summary>
        /// Lower-cased search terms from the first auxiliary value. Null means isRowValuable
        /// applies no text filter.
        /// </summary>
        List<string> searchTerms;
        /// <summary>
        /// Scratch entity that SetEntityData fills before each Add.
        /// </summary>
        MetaDataEntity entity;
        public GetMetadataOperation()
        {
                        ProcessSelectedContent = true;
            ProcessLists = true;
            ProcessCommonAux = false;
        }
        /// <summary>
        /// Get auxiliary data,the parameter :Text to search with its seperted by ",
        /// the second parameter is to indicate to the item usage count and third is for showing items of the term
        /// </summary>
        /// <param name="sAuxilliary"> Auxilliary data</param>
        /// <returns>always null</returns>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {

            // Each option is read only if enough values were passed, so missing trailing values
            // keep the defaults: no filter, no count, no items, search by term.
            if (sAuxilliary.Length > 0)
            {
                // The split does not trim, so "red, blue" yields " blue" with a leading space. An
                // empty entry, as from "red,,blue", matches every row, because Contains with an
                // empty string is true.
                searchTerms = sAuxilliary[0].ToLower().Split(',').ToList<string>();
            }
            // it is to indicate to the item usage count 
            if (sAuxilliary.Length > 1)
            {
                // bool.Parse accepts only true or false text (any case) and throws FormatException
                // otherwise, which escapes this method.
                bShowCount = bool.Parse(sAuxilliary[1]);
            }
            // it is for showing items of the term
            if (sAuxilliary.Length > 2)
            {
                bShowItems = bool.Parse(sAuxilliary[2]);
            }
            if (sAuxilliary.Length > 3)
            {
                searchBy = sAuxilliary[3];
            }

            return null;
        }

        public override bool ProcessSiteCollectionReport(Belvovan.SPObjects.IxcCPSite iSite, ref System.Data.DataRow workRow, galsaRio.Logic.SPLevel level)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessSiteCollectionReport: ",galsaRio.Logic.Traverse.TraverseTimingSwitch);
            // Note that we use Taxonomy session to replace SPFarm.GetValue<TaxonomySession>
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Any exception in the walk is logged and swallowed, so metaData keeps whatever
                // was added before the failure.
                try
                {
                    IxcCPTaxonomySession tax = SPAccessC.GetTaxonomySession(iSite);
                    if (tax != null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport: process TaxonomySession", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        foreach (IxcCPTermStore termStore in tax.TermStores)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport: found tStore: " + termStore.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            // Term stores are roots: their parent is Guid.Empty, and that value is
                            // what ends the upward walk in FillTermInfo.
                            SetEntityData(termStore.Id, termStore.Name, Guid.Empty, MetaDataType.TermStore);
                            foreach (IxcCPTermGroup termGroup in termStore.Groups)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport: found group: " + termGroup.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                SetEntityData(termGroup.Id, termGroup.Name, termStore.Id, MetaDataType.TermGroup);
                                foreach (IxcCPTermSet termSet in termGroup.TermSets)
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport: found termset: " + termSet.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    SetEntityData(termSet.Id, termSet.Name, termGroup.Id, MetaDataType.TermSet);
                                    // GetAllTerms is used so nested terms are recorded too, each
                                    // linked to its own parent.
                                    foreach (IxcCPTerm term in termSet.GetAllTerms())
                                    {
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport: found term: " + term.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        // A term's parent is its parent term when nested, else its
                                        // term set, else Guid.Empty. For example, Red under Colors
                                        // in set Palette gets Colors' id, and Colors gets
                                        // Palette's id.
                                        SetEntityData(term.Id, term.Name, (term.Parent != null) ? term.Parent.Id : ((term.TermSet != null) ? term.TermSet.Id : Guid.Empty), MetaDataType.Term);
                                    }
                                }
                            }
                        }
                    }
                    else
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessSiteCollectionReport session is null for site " + iSite.Url, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "ProcessSiteCollectionReport: exception: " + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            });
            return false;
        }

        /// <summary>
        /// Process the list report
        /// </summary>
        /// <param name="iList">The list</param>
        /// <param name="workRow">The row</param>
        public override void ProcessListReport(Belvovan.SPObjects.IxcCPList iList, ref System.Data.DataRow workRow)
        {
            // metaData is filled only by ProcessSiteCollectionReport. If that step added nothing,
            // the list is skipped and workRow is returned unchanged.
            if (metaData == null || metaData.Count == 0)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListReport: no metaData found! ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                return;
            }
            // Lambdas cannot capture ref parameters, so the row is copied to a local, advanced
            // inside the elevated block and written back to workRow at the end.
            System.Data.DataRow row = workRow;
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessListReport (metaData.Count=" + metaData.Count + " for list " + iList.Title, galsaRio.Logic.Traverse.TraverseTimingSwitch);
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                try
                {

                    // Only managed metadata columns, single- and multi-valued, are reported, and
                    // the type names are compared exactly.
                    var Fields = iList.Fields.Where(tf => tf.TypeAsString == "TaxonomyFieldType" || tf.TypeAsString == "TaxonomyFieldTypeMulti");
                    if (Fields.Count() > 0)
                    {
                        foreach (var field in Fields)
                        {
                            // Number of items
                            if (bShowCount)
                            {
                                // The usage count goes onto the same row as this column's term
                                // info, before the row is renewed below.
                                GetAndFillListItems(iList, field, ref row);
                            }

                            IxcCPTaxonomyField txonomyField = field.GetTaxonomyField();
                            if (txonomyField != null) //this is the cast from TaxonomyField to xcCPTaxonomyField
                            {
                                galsaRio.Logic.Traverse.SetData(row, "Title", iList.Title);
                                galsaRio.Logic.Traverse.SetData(row, "COLUMNNAME", field.Title);
                                // A column anchored to a term starts the walk at that term, so
                                // TERM becomes the path down to the anchor. Otherwise the walk
                                // starts at the term set, and only TERMSET, TERMGROUP and
                                // TERMSTORE are filled.
                                FillTermInfo(row, (txonomyField.AnchorId == Guid.Empty) ? txonomyField.TermSetId : txonomyField.AnchorId, string.Empty);
                                // Takes the renewed row so the next column's data lands on a new
                                // ITEM-level row.
                                row = trv.RenewRowSimple(row, galsaRio.Logic.SPLevel.ITEM);
                            }
                            else
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Unable to make a casting from Field to TaxonomyField in order to process it", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            }
                        }
                        if (bShowItems)
                        {
                            // The current row is handed to the item callback as the first element
                            // of the Additions list, and ProcessListItemAction reads it as its
                            // starting row.
                            System.Data.DataRow tmpWrkRow = row;
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListReport: showItems true ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            // Items are fetched from the root folder down. Each collection goes
                            // through ProcessListFolderItems, which is given ProcessListItemAction
                            // as its action.
                            galsaRio.Logic.SPAccess.GetFolderItems(iList, iList.RootFolder, (coll) =>
                            {
                                ListItemsCommon.ProcessListFolderItems(coll, null, trv, new List<object> { tmpWrkRow }, true, true, ProcessListItemAction);
                            });
                            row = tmpWrkRow;
                        }
                    }
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "The list : " + iList.Title + " has not taxonomy fields columns",galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            });
            workRow = row;
        }

        /// <summary>
        /// Process List Item to get the count for the items for every term
        /// </summary>
        /// <param name="list">The list</param>
        /// <param name="field">The field</param>
        /// <param name="workRow">The row</param>
        private void GetAndFillListItems(IxcCPList list, IxcCPField field, ref System.Data.DataRow workRow)
        {
            // Hidden columns, and columns not found by id in the list's fields, are not counted.
            if (field.Hidden == false && list.Fields[field.Id] != null)
            {
                IxcCPQuery query = SPAccessC.GetQuery();
                // The count is of the items this query returns, so it is bounded by this row
                // limit.
                query.RowLimit = CoreSPCompatible.GetQueryLimit();
                // Recursive scope includes items inside folders, not only those at the list root.
                query.ViewAttributes = "Scope=\"Recursive\"";
                // Only ID and content type are requested, since only the number of matches is
                // used.
                query.ViewFields = "<FieldRef Name=\"ID\"/><FieldRef Name=\"ContentTypeId\"/>";
                // Matches items whose value in this column is set; the internal name is inserted
                // into the CAML as it is.
                query.Query = "<Where><IsNotNull><FieldRef Name='" + field.InternalName + "'/></IsNotNull></Where>";

                try
                {
                    IxcCPListItemCollection itemsColl = list.GetItems(query);
                    if (itemsColl != null)
                    {
                        string sUsage = itemsColl.Count.ToString();
                        galsaRio.Logic.Traverse.SetData(workRow, "ITEMUSAGECOUNT", sUsage);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetandFillListItems: SetData row ItemUsageCount : " + sUsage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged with the list and web names and leaves
                    // ITEMUSAGECOUNT unset on the row.
                    string message = "Exception occured in MetaDataOperation while querying the term usage count for the list'" + list.Title +
                        "', website '" + galsaRio.Logic.Common.GetDisplayName(list.ParentWeb, false) + "'. " + ex.ToString();
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            }
        }

        public override void ProcessListItemAction(Belvovan.SPObjects.IxcCPListItem iListItem, Belvovan.SPObjects.IxcCPUser iUser, galsaRio.Logic.Traverse trv, List<Object> Additions)
        {
            // The starting row comes from ProcessListReport through Additions[0]; anything that is
            // not a DataRow gives null here.
            var workRow = Additions[0] as System.Data.DataRow;
            string userLogin = iUser != null ? iUser.Login : "";
            string title;
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessListItemAction for user " + userLogin + " and list " + iListItem.ParentList.Title, galsaRio.Logic.Traverse.TraverseTimingSwitch); 
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                try
                {
                    // Folders are titled with the folder prefix and their name. Other items use
                    // their display name, falling back to Title when it is empty.
                    if (iListItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        title = xcAdminResources.FOLDER + ": " + iListItem.Folder.Name;
                    }
                    else
                    {
                        title = galsaRio.Logic.Common.GetDisplayName(iListItem, false);
                        if (string.IsNullOrEmpty(title))
                        {
                            title = iListItem.Title;
                        }
                    }

                    // Each taxonomy column of the item can add one row; columns whose value cannot
                    // be read are skipped.
                    var Fields = iListItem.Fields.Where(tf => tf.TypeAsString == "TaxonomyFieldType" || tf.TypeAsString == "TaxonomyFieldTypeMulti");
                    foreach (var field in Fields)
                    {
                        IxcCPTaxonomyField txonomyField = field.GetTaxonomyField();
                        if (txonomyField != null) //this is the cast from TaxonomyField to xcCPTaxonomyField
                        {
                            string line = string.Empty;
                            Guid termId = Guid.Empty;

                            // Same visibility and presence filter as the usage count.
                            if (field.Hidden == false && iListItem.Fields[field.Id] != null)
                            {
                                try
                                {
                                    // The value is read only to test that the column can be read
                                    // for this item. If the read throws, continue skips the
                                    // column.
                                    object fieldValue = iListItem.GetFieldValue(field.InternalName);
                                }
                                catch (Exception)
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListItemAction: continue after exception on item[field.InternalName]: " + field.InternalName, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    continue;
                                }

                                // Multi-valued columns join all labels with commas, for example
                                // "Red,Blue". The term path, however, is based only on the first
                                // value's term.
                                if (txonomyField.AllowMultipleValues) // if the field is multiple . meaningful for list filed just Not null for others
                                {
                                    IxcCPTaxonomyFieldValueCollection multipleValues = iListItem.GetTaxonomyFieldValue(field.InternalName) as IxcCPTaxonomyFieldValueCollection;
                                    if ((multipleValues != null) && (multipleValues.Count > 0))
                                    {
                                        foreach (IxcCPTaxonomyFieldValue s in multipleValues)
                                        {
                                            line = line + (line == ""?"":",") + s.Label;
                                        }
                                        // TermGuid is parsed as a Guid. Text that is not a Guid
                                        // throws, and the outer catch ends this item's processing.
                                        termId = new Guid(multipleValues[0].TermGuid);
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListItemAction:  Not AllowMultipleValues; termId: " + termId +", values=" + line, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                     }

                                }
                                else
                                {
                                    IxcCPTaxonomyFieldValue singleValue = iListItem.GetTaxonomyFieldValue(field.InternalName) as IxcCPTaxonomyFieldValue;
                                    if (singleValue != null)
                                    {
                                        line = singleValue.Label;
                                        termId = new Guid(singleValue.TermGuid);
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListItemAction: Not AllowMultipleValues; termId: " + termId + ", values=" + line, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    }
                                }
                                // Only columns with at least one label get a row; empty values
                                // write nothing.
                                if (!(line == string.Empty))
                                {
                                    // fill the fields
                                    workRow = trv.RenewRowSimple(workRow, galsaRio.Logic.SPLevel.ITEM);
                                    galsaRio.Logic.Traverse.SetData(workRow, "ItemId", iListItem.Id.ToString());
                                    galsaRio.Logic.Traverse.SetData(workRow, "Title", title);
                                    galsaRio.Logic.Traverse.SetData(workRow, "LEVEL", galsaRio.Logic.SPLevel.ITEM.ToString());
                                    galsaRio.Logic.Traverse.SetData(workRow, "COLUMNNAME", field.Title);
                                    //looking for the immediate parent id and knowning the type of the term
                                    termId = metaData.Find(e => e.Id == termId).ParentId;
                                    // When the parent is the term set, the labels are the whole
                                    // TERM text, and FillTermInfo then fills only the term set,
                                    // group and store.
                                    if (metaData.Find(e => e.Id == termId).Type == MetaDataType.TermSet)
                                    {
                                        galsaRio.Logic.Traverse.SetData(workRow, "TERM", line);
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessListItemAction: SetData: TERM: with values= '" + line + "'",galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    }
                                    // When the parent is a term, FillTermInfo prefixes the labels
                                    // with the parent path. For example, label "Red" under term
                                    // Colors gives TERM "Colors.Red".
                                    FillTermInfo(workRow, termId, line);
                                    // Renews again so the next column's row starts clean.
                                    workRow = trv.RenewRowSimple(workRow, galsaRio.Logic.SPLevel.ITEM);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = "Exception occured in MetaDataOperation in ProcessListItemAction for an item on the list '" + galsaRio.Logic.Common.GetDisplayName(iListItem.ParentList, false) + "'." + ex.ToString();
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            });
        }

        internal override bool isRowValuable(System.Data.DataRow workRow)
        {
            bool valuable = false;

            // A row is kept only if it names a column and its LEVEL is exactly ITEM or LIST.
            valuable = (CoreCommon.xc2string(workRow["COLUMNNAME"]) != string.Empty) && (CoreCommon.xc2string(workRow["LEVEL"]) == "ITEM" || CoreCommon.xc2string(workRow["LEVEL"]) == "LIST");

            // With search terms set, the row is kept if any term is a substring of the lower-cased
            // TERMSET or TERM text. For example, terms [red, blue] and TERM "Colors.Red" match on
            // "red", and the loop stops there.
            if (valuable && searchTerms != null)
            {
                foreach (string term in searchTerms)
                {
                    // The searchBy comparison is case-sensitive against the enum name.
                    if (searchBy == MetaDataType.TermSet.ToString())
                    {
                        if (CoreCommon.xc2string(workRow["TERMSET"]).ToLower().Contains(term))
                        {
                            valuable = true;
                            break;
                        }
                        else
                        {
                            valuable = false;
                        }

                    }
                    else
                    {
                        if (CoreCommon.xc2string(workRow["TERM"]).ToLower().Contains(term))
                        {
                            valuable = true;
                            break;
                        }
                        else
                        {
                            valuable = false;
                        }
                    }
                }
            }
            return valuable;
        }

        /// <summary>
        /// Fill recursively the term info in the workRow
        /// </summary>
        /// <param name="workRow">The row</param>
        /// <param name="Id">The Id</param>
        /// <param name="values">The value</param>
        void FillTermInfo(System.Data.DataRow workRow, Guid Id, string values)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter FillTermInfo",galsaRio.Logic.Traverse.TraverseTimingSwitch);        
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    // Starts from the given term, term set or anchor id. The Id check below skips
                    // the walk when the found entry has an empty Id.
                    MetaDataEntity entity = metaData.Find(e => e.Id == Id); // to find the entity starts with the termId or the anchor id
                    if (entity.Id != Guid.Empty)
                    {
                        Guid parentID;
                        string line = values;
                        // Climbs parent links until a root with an empty parent, filling one
                        // column per level: terms build TERM, other levels set TERMSTORE,
                        // TERMGROUP or TERMSET. For example, starting at Red with values "" gives
                        // TERM "Red", then "Colors.Red", then sets TERMSET Palette, then TERMGROUP
                        // and TERMSTORE, and stops at the store.
                        do
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "FillTermInfo: start do", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            parentID = entity.ParentId;
                            if (entity.Type == MetaDataType.Term)
                            {
                                // Each term level prepends its name. The dot is added only when
                                // there is already text and the term has a parent.
                                line = entity.Name + (((line != "") && (parentID != Guid.Empty)) ? "." : "") + line;
                                galsaRio.Logic.Traverse.SetData(workRow, "TERM", line);
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "FillTermInfo: setData term: " + line, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            }
                            else
                            {
                                galsaRio.Logic.Traverse.SetData(workRow, (entity.Type == MetaDataType.TermStore) ? "TERMSTORE" : ((entity.Type == MetaDataType.TermGroup) ? "TERMGROUP" : "TERMSET"), entity.Name);
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "FillTermInfo: SetData entity.Name " + entity.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            }
                            entity = metaData.Find(e => e.Id == parentID);
                        } while (parentID != Guid.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // Errors in the walk are logged at Verbose level and leave the columns filled
                    // so far in place.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "FillItemInfo: exception: " + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            });
        }

        void SetEntityData(Guid id, string name, Guid parentID,MetaDataType type)
        {
            // Ids already present are ignored, so a term store reached from several site
            // collections is stored once, and the first parent recorded for an id is the one kept.
            if (metaData.Exists(e => e.Id == id))
                return;
            entity.Id = id;
            entity.Name = name;
            entity.ParentId = parentID;
            entity.Type = type;
            this.metaData.Add(entity);
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SetEntityData: name= " +name,galsaRio.Logic.Traverse.TraverseTimingSwitch);
        }
    }
}
