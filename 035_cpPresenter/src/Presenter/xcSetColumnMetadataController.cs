/*
 * Drives a view where a user picks a content type, a column type and a column, then builds the
 * request that sets that column's value. getTypes loads a cache keyed by content type, then column
 * type, then column name, for the current selection, and refills the type list. fillColumnDropDown
 * fills the column list either from that cache or, when one list is selected, from that list's own
 * columns. SetColumnProperties then pushes the chosen column's details to the view. The caches and
 * the single-list flag live in the page Properties, so InitView clears them on a first load and
 * keeps them across postbacks, and populateData turns the entered values into a
 * SetMetadataDataHolder.
 */
using System;
using System.Collections.Generic;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Operations;
using System.Linq;
using cpPresenter.IView;
using galsaRio.Logic;

namespace cpPresenter.Presenter
{
    public class xcSetColumnMetadataController : xcBaseController
    {
        public xcSetColumnMetadataController(ISetColumnMetadataView view, xcAdminActionsCtrlr masterCtrlr)
            : base(view, masterCtrlr)
        {
            // Keeps the typed view so the members of ISetColumnMetadataView can be called without
            // casting the base view.
            iView = view;
        }

        public void InitView(Boolean isPostBack)
        {
            iView.InitControls(isPostBack);
            // A first load drops any cached dictionaries so column lists start empty, while
            // postbacks keep them for the following dropdown events.
            if (!isPostBack)
            {
                contentTypeDict = null;
                singleListDict = null;
            }
        }

        public SetMetadataDataHolder populateData(String taskID, Boolean append, Boolean overwrite, Boolean dryRun, String contentType, String columnName, Boolean isMMD, Boolean isText, String text, String taxControlText, Guid fieldId)
        {
            SetMetadataDataHolder smeDH = new SetMetadataDataHolder();

            smeDH.TaskID = taskID;
            smeDH.Append = append;
            smeDH.Overwrite = overwrite;
            smeDH.ContentTypeName = contentType;
            smeDH.DryRun = dryRun;
            smeDH.FieldId = fieldId;

            // The ALL choice means no content-type filter and is passed on as an empty name.
            if (smeDH.ContentTypeName == xcAdminResources.ALL)
            {
                smeDH.ContentTypeName = "";
            }

            smeDH.FieldName = columnName;
            // Only one value kind is filled: managed metadata takes the term picker text and sets
            // neither IsNumeric nor IsString.
            if (isMMD == true)
            {
                smeDH.TermPickerText = taxControlText;
            }
            else
            {
                if (isText == false)
                {
                    smeDH.IsNumeric = true;
                    smeDH.StringVal = text;
                    // Empty text is accepted as numeric without parsing, so NumericVal keeps the
                    // holder's initial value. Non-empty text that Double.TryParse rejects, such as
                    // "12a", makes the method return null instead of a holder, so callers must
                    // check for null.
                    if (!String.IsNullOrEmpty(text) && !Double.TryParse(text, out smeDH.NumericVal))
                    {
                        return null;
                    }
                }
                else
                {
                    smeDH.IsString = true;
                    smeDH.StringVal = text;
                }
            }

            return smeDH;
        }
        public void fillColumnDropDown()
        {
            iView.ClearColumns();
            String contentType = iView.GetContentType();
            // No types have been loaded, as after a first load or resetTypes, so a single selected
            // list is the only source of columns; otherwise the list stays cleared.
            if (contentTypeDict == null)
            {
                String columnTypeForSingleList = iView.GetColumnType();
                fillColumnsIfList(columnTypeForSingleList);
                return;
            }
            if (contentType == xcAdminResources.ALL || contentType == "")
            {
                // this has been added in case ALL is Current Selection
                // and if a List node has been selected.
                String columnType = iView.GetColumnType();
                fillColumnsIfList(columnType);
                return;
            }
            // From here columns come from the content-type cache, so the flag tells
            // SetColumnProperties not to read singleListDict.
            singleList = false;
            String columnTypeString = "";
            String columnTypeFromDropDown = iView.GetColumnType();
            // Maps the dropdown value to the cache's column-type key, e.g. "TEXT" becomes "Text";
            // any value other than METADATA or TEXT is treated as Number.
            if (columnTypeFromDropDown == "METADATA")
            {
                columnTypeString = "METADATA";
            }
            else if (columnTypeFromDropDown == "TEXT")
            {
                columnTypeString = "Text";
            }
            else
            {
                columnTypeString = "Number";
            }
            // Only null can reach here, since an empty string returned above; indexing the
            // dictionary with a null key would throw ArgumentNullException, which the catch below
            // does not handle.
            if (String.IsNullOrEmpty(contentType))
            {
                return;
            }
            Dictionary<String, ManagedMetadataColumnValues> valuesDict;
            try
            {
                // A content type with no columns of this type raises KeyNotFoundException, which
                // becomes an empty column list.
                valuesDict = contentTypeDict[contentType][columnTypeString];
            }
            catch (KeyNotFoundException)
            {
                valuesDict = new Dictionary<String, ManagedMetadataColumnValues>();
            }
            iView.SetColumns(valuesDict.Keys.ToList());
        }
        public void SetColumnProperties()
        {
            String columnName = iView.GetColumnName();
            // The Select placeholder means no column is chosen, so the view's field attributes are
            // left as they are.
            if (columnName == xcAdminResources.Select)
            {
                return;
            }
            ManagedMetadataColumnValues mmcv = new ManagedMetadataColumnValues();
            // The singleList flag comes from the last fillColumnDropDown call, so it must run
            // before this method.
            if (singleList == true)
            {
                // On a miss TryGetValue sets mmcv to null, so the view receives null; in the other
                // branch a miss leaves the empty instance created above.
                singleListDict.TryGetValue(columnName, out mmcv);
            }
            else
            {
                String contentType = iView.GetContentType();
                String colType = iView.GetColumnType();
                String colName = iView.GetColumnName();
                // Same key mapping as fillColumnDropDown; both must stay in step or the lookups
                // will miss.
                if (colType == "METADATA")
                {
                    colType = "METADATA";
                }
                else if (colType == "TEXT")
                {
                    colType = "Text";
                }
                else
                {
                    colType = "Number";
                }

                try
                {
                    mmcv = contentTypeDict[contentType][colType][colName];
                }
                catch (KeyNotFoundException) { }
            }
            iView.SetFieldAttributes(mmcv);
        }
        public void getTypes(String filterText)
        {
            List<String> types = new List<String>();
            // A selection that reduces to one list loads only that list's content types and offers
            // ALL; any other selection loads types across the whole selection, without ALL.
            PTTreeNode node = isSingleList(iView.SelectionList);
            if (node != null)
            {
                contentTypeDict = CPSetMetadata.getListTypes(node, filterText);
            }
            else
            {
                contentTypeDict = CPSetMetadata.GetTypes(iView.SelectionList, filterText);
            }
            types = contentTypeDict.Keys.ToList();
            if(node != null)
            {
                types.Add(xcAdminResources.ALL);
            }
            iView.SetTypes(types);
            // Refills the columns, because the ones shown may belong to the previous types.
            fillColumnDropDown();
        }
        public void resetTypes()
        {
            // Clearing the cache sends fillColumnDropDown down its single-list path, so columns
            // appear only when one list is selected.
            contentTypeDict = null;
            iView.ClearTypes();
            fillColumnDropDown();
        }
        
        /// <summary>
        /// Kept in the page's Properties, so these caches last across postbacks of one page and
        /// are not shared with other pages or users.
        /// </summary>
        private Dictionary<String, Dictionary<String, Dictionary<String, ManagedMetadataColumnValues>>> contentTypeDict
        {
            get { return (Dictionary<String, Dictionary<String, Dictionary<String, ManagedMetadataColumnValues>>>)Properties["SetColumnMetadata.contentTypeDict"]; }
            // Assigning null removes the key rather than storing null.
            set { if (value == null) Properties.Remove("SetColumnMetadata.contentTypeDict"); else Properties["SetColumnMetadata.contentTypeDict"] = value; }
        }
        private Dictionary<String, ManagedMetadataColumnValues> singleListDict
        {
            get { return (Dictionary<String, ManagedMetadataColumnValues>)Properties["SetColumnMetadata.singleListDict"]; }
            set { if (value == null) Properties.Remove("SetColumnMetadata.singleListDict"); else Properties["SetColumnMetadata.singleListDict"] = value; }
        }
        private Boolean singleList
        {
            // Reads false when the key has never been stored.
            get { return Properties["SetColumnMetadata.singleList"] != null && (Boolean)Properties["SetColumnMetadata.singleList"]; }
            set { Properties["SetColumnMetadata.singleList"] = value; }
        }
        private ISetColumnMetadataView iView;

        /// <summary>
        /// Returns the first LIST, LIB or LISTITEM node only when every other selected node is a
        /// LISTITEM with the same guid; otherwise it returns null. E.g. [LIST g1, LISTITEM g1]
        /// yields the LIST node, and [LIST g1, LIST g2] yields null. An empty selection, or one
        /// with a node of any other type anywhere, even before the found node, also yields null.
        /// </summary>
        private PTTreeNode isSingleList(List<PTTreeNode> selectionList)
        {
            Int32 i = 0;
            PTTreeNode node = null;
            for (; i < selectionList.Count; i++)
            {
                if (selectionList[i].type == "LIST" || selectionList[i].type == "LIB" || selectionList[i].type == "LISTITEM")
                {
                    node = selectionList[i];
                    break;
                }
            }
            if (node == null)
            {
                return null;
            }
            foreach (PTTreeNode sel in selectionList)
            {
                if (sel == node)
                {
                    continue;
                }
                else
                {
                    if (sel.type != "LISTITEM" || sel.guid != node.guid)
                    {
                        return null;
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Sets singleList. For a single list it also caches that list's columns of the requested
        /// type and shows their names. Returns whether a single list was found.
        /// </summary>
        private Boolean fillColumnsIfList(String type)
        {
            PTTreeNode node = isSingleList(iView.SelectionList);
            if (node != null)
            {
                singleList = true;
                singleListDict = CPSetMetadata.getListColumns(node, type, false);
                iView.SetColumns(singleListDict.Keys.ToList());
                return true;
            }
            singleList = false;
            return false;
        }
    }

}
