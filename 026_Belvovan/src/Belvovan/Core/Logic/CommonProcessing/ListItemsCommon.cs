/*
 * Reads, copies, moves, creates and deletes SharePoint list items, mostly in two parallel forms:
 * one over the server object model types (SPList, SPListItem) and one over the IxcCP wrapper
 * interfaces, which several overloads unwrap back to server types through CPList, CPListItem and
 * CPFolder. Item lookups by id are turned into CAML Where clauses capped at a cutoff, and the ids
 * left over are handed back for a further batch. Traversal walks an item collection, can check
 * security, hands each item to a caller-supplied delegate together with a shared Additions list,
 * and descends into folders through SPAccess.GetFolderItems. Copying and archiving reuse that
 * traversal with the target list placed first in Additions, while bulk creation and deletion send
 * XML batches to ProcessBatchData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

using Microsoft.SharePoint.Client;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Selection;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;

using galsaRio.Logic;

namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// Holds only static members, so no state is kept between calls; every list, web or traversal
    /// object arrives through parameters or through the Additions list.
    /// </summary>
    public class ListItemsCommon
    {
        /// <summary>
        /// Callback applied to each server-model item by ProcessFolderItems. Additions is the same
        /// list instance for every call in one traversal, so a callback can read inputs from it
        /// (CopyListItem reads the target list at index 0) and append results to it.
        /// </summary>
        public delegate void ProcessItem(SPListItem item, SPUser spuser, Traverse trv, List<object> Additions);

        /// <summary>
        /// Wrapper-interface counterpart of ProcessItem, called by ProcessListFolderItems with the
        /// same shared Additions list.
        /// </summary>
        public delegate void ProcessItemGeneric(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> additions);

        /// <summary>
        /// Maps an item id to the folder it stands for, with -1 reserved for the list's root
        /// folder. Any other id whose lookup throws, such as an id not in the list, yields null
        /// after a warning trace, so callers must check for null.
        /// </summary>
        public static SPFolder getSPFolderByItemId(SPList list, int id)
        {
            SPFolder folder = null;
            if (id == (-1))
            {
                folder = list.RootFolder;
            }
            else
            {
                try
                {
                    // For an item that is not a folder, the server object model's Folder property
                    // is null, so that case also comes back as null but without a trace.
                    folder = list.GetItemById(id).Folder;
                }
                catch
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "In the list " + list.Title + " folder with id " + id + "doesn't exist", Traverse.TraverseTimingSwitch);
                }
            }
            return folder;
        }


        /// <summary>
        /// Returns null on any failure, including an unknown site, web or list guid. The SPSite and
        /// SPWeb are left open, since the returned list works through its web.
        /// </summary>
        public static SPList GetList(Guid SiteGuid, Guid WebGuid, Guid ListGuid)
        {
            SPList list = null;
            try
            {
                SPSite site = new SPSite(SiteGuid);
                SPWeb web = site.OpenWeb(WebGuid);
                list = web.Lists[ListGuid];
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Wrapper-interface version of GetList: resolves site, web and list through SPAccessC and
        /// returns null when any of the three steps throws. Nothing opened here is disposed.
        /// </summary>
        public static IxcCPList GetXcList(Guid SiteGuid, Guid WebGuid, Guid ListGuid)
        {
            IxcCPList list = null;
            try
            {
                IxcCPSite site = SPAccessC.GetSite(SiteGuid);
                IxcCPWeb web = site.GetWeb(WebGuid);
                list = web.GetListByID(ListGuid);
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Get the list of items to traverse starting with the itemIds argument
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="list"></param>
        /// <param name="cutoff">The explicit maximum number of items to process in a query batch</param>
        /// <returns></returns>
        public static SPListItemCollection GetListItemsColl(List<int> itemIds, SPList list, string ViewName, int cutoff, SPFolder folder, out List<int> idsinternal)
        {
            SPQuery thisQuery = null;
            // The &&&& marker is replaced by each id to give one CAML equality test on the ID
            // counter field.
            string qTemplate = "<Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">&&&&</Value></Eq>";

            // ViewName is a view guid in string form, and an empty string means a query with no
            // base view. A non-empty value that is not a valid guid makes new Guid throw out of
            // this method.
            if (ViewName != "")
            {
                thisQuery = new SPQuery(list.Views[new Guid(ViewName)]);
            }
            else
            {
                thisQuery = new SPQuery();
            }

            // idsinternal starts as a copy of every requested id and loses its first element for
            // each id put in the query, so on return it holds only the ids beyond the cutoff.
            // Example: ids [5,7,9,11] with cutoff 3 leave [11] for the next batch.
            idsinternal = new List<int>();
            idsinternal.AddRange(itemIds);
            StringBuilder query = new StringBuilder(300);
            // Builds a left-nested Or chain, since a CAML Or takes exactly two operands. For ids
            // [5,7,9]: after 5 the text is the single Eq; after 7 it is <Or>Eq5 Eq7</Or>; after 9
            // it is <Or><Or>Eq5 Eq7</Or>Eq9</Or>.
            for (int i = 0; i < itemIds.Count; i++)
            {
                if (i < cutoff)
                {
                    int currId = itemIds[i];

                        if (i == 0)
                        {
                            query.Append(qTemplate.Replace("&&&&", currId.ToString()));
                        }
                        else
                        {
                            query.Insert(0, "<Or>");
                            query.Append(qTemplate.Replace("&&&&", currId.ToString()) + "</Or>");
                        }
                        idsinternal.RemoveAt(0);
                }
                else
                {
                    // Ids are consumed in order, so once i reaches cutoff no later id can qualify
                    // and the loop ends.
                    break;
                }
            }

            // With no ids at all the Where element is left empty.
            query.Insert(0, "<Where>");
            query.Append("</Where>");
            thisQuery.Query = query.ToString();
            // The row limit is one more than the most ids the Where clause can hold, e.g. 101 for
            // a cutoff of 100.
            uint rowLimit = (uint)(cutoff + 1);
            thisQuery.RowLimit = rowLimit;

            // With no folder the RecursiveAll scope spans every folder and subfolder and returns
            // folder items as well as ordinary items.
            if (folder == null)
            {
                thisQuery.ViewAttributes = "Scope='RecursiveAll'";
            }
            else
            {
                // Setting Folder confines the query to that folder; without a recursive scope only
                // its direct children come back, and only lists flagged MultipleDataList get the
                // Recursive scope here.
                thisQuery.Folder = folder;
                if (list.MultipleDataList)
                {
                    thisQuery.ViewAttributes = "Scope='Recursive'";
                }
            }


            return list.GetItems(thisQuery);
        }

        /// <summary>
        /// Get the list of items to traverse starting with the itemIds argument
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="list"></param>
        /// <param name="cutoff">The explicit maximum number of items to process in a query batch</param>
        /// <returns></returns>
        public static IxcCPListItemCollection GetIListItemsColl(List<int> itemIds, IxcCPList list, string ViewName, int cutoff, IxcCPFolder folder, out List<int> idsinternal)
        {
            IxcCPQuery thisQuery = null;
            // Only the Value element is templated at this level, because outside SPV12 all ids go
            // into a single In clause; the SPV12 branch carries its own full Eq template.
            string qTemplate = "<Value Type=\"Counter\">&&&&</Value>";

            if (ViewName != "")
            {
                // A view guid seeds the query through SPAccessC.GetQuery; an empty ViewName starts
                // from a blank query.
                thisQuery = SPAccessC.GetQuery(list.GetView(new Guid(ViewName)));
            }
            else
            {
                thisQuery = SPAccessC.GetQuery();
            }

            idsinternal = new List<int>();
            idsinternal.AddRange(itemIds);
            StringBuilder query = new StringBuilder(300);
            for (int i = 0; i < itemIds.Count; i++)
            {
                if (i < cutoff)
                {
                    int currId = itemIds[i];
                        // SPVersion.Version picks the CAML form: for SPV12 the same nested Or
                        // chain as GetListItemsColl, otherwise a flat run of Value elements that
                        // is wrapped into In after the loop.
                        if (SPVersion.Version == SPVersion.SPV12)
                        {
                            string qTemplate12 = "<Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">&&&&</Value></Eq>";
                            if (i == 0)
                            {
                                query.Append(qTemplate12.Replace("&&&&", currId.ToString()));
                            }
                            else
                            {
                                query.Insert(0, "<Or>");
                                query.Append(qTemplate12.Replace("&&&&", currId.ToString()) + "</Or>");
                            }
                            idsinternal.RemoveAt(0);
                        }
                        else
                        {
                            query.Append(qTemplate.Replace("&&&&", currId.ToString()));
                            // Both branches drop the head of idsinternal, so the leftover ids are
                            // the same whichever CAML form is used.
                            idsinternal.RemoveAt(0);
                        }
                }
                else
                {
                    break;
                }
            }
            // The In wrapper is added only when there was at least one id, so an empty request
            // still gives an empty Where. Example for ids [5,7] outside SPV12:
            // <Where><In><FieldRef Name='ID' /><Values><Value Type="Counter">5</Value><Value
            // Type="Counter">7</Value></Values></In></Where>.
            if (SPVersion.Version != SPVersion.SPV12 && itemIds.Count > 0)
            {
                query.Insert(0, "<In><FieldRef Name='ID' /><Values>");
                query.Append("</Values></In>");
            }
            query.Insert(0, "<Where>");
            query.Append("</Where>");

            thisQuery.Query = query.ToString();
            uint rowLimit = (uint)(cutoff + 1);
            thisQuery.RowLimit = rowLimit;

            if (folder == null)
            {
                thisQuery.ViewAttributes = "Scope='RecursiveAll'";
            }
            else
            {
                thisQuery.Folder = folder;
                if (list.MultipleDataList)
                {
                    thisQuery.ViewAttributes = "Scope='Recursive'";
                }
            }


            return list.GetItems(thisQuery);
        }
        /// <summary>
        /// Get the list items wrt the view and query spefied and return the table. 
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="list"></param>
        /// <param name="ViewName"></param>
        /// <param name="cutoff"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static DataTable GetListItems(List<int> itemIds, IxcCPList list, string ViewName, int cutoff, IxcCPFolder folder)
        {
            List<int> idsinternal = null;
            // Queries the first cutoff ids and recurses on the leftover ids in idsinternal until
            // none remain beyond the cutoff. Example: 250 ids with cutoff 100 run three queries of
            // 100, 100 and 50 ids.
            var listItems = GetIListItemsColl(itemIds, list, ViewName, cutoff, folder, out idsinternal);
            // The table's schema comes from list.GetDataTable over the fetched items, and each
            // later batch's table is merged into this one.
            DataTable dt = list.GetDataTable(listItems);
            // cutoff must be at least 1 whenever ids are given: with 0 no id is consumed,
            // idsinternal equals itemIds and the recursion never ends.
            if (itemIds.Count > cutoff)
            {
                DataTable dtadd = GetListItems(idsinternal, list, ViewName, cutoff, folder);
                dt.Merge(dtadd);
            }
            return dt;
        }

        /// <summary>
        /// Create a PTTreeNode from a SharePoint list item.
        /// Determines the parent folder in the list and sets the folder holding item as before.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <param name="folders"></param>
        /// <returns></returns>
        public static PTTreeNode CreateNode4Item(SPList list, int id, List<int> folders)
        {
            // Wraps the server list in CPList and defers to the wrapper overload, so both
            // overloads build identical nodes.
            return CreateNode4Item(new CPList(list), id, folders);
        }

        /// <summary>
        /// Create a PTTreeNode from a SharePoint list item.
        /// Determines the parent folder in the list and sets the folder holding item as before.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <param name="Folders"></param>
        /// <returns></returns>
        public static PTTreeNode CreateNode4Item(IxcCPList list, int id, List<int> Folders)
        {
            PTTreeNode node = null;
            IxcCPListItem item = null;
            try
            {
                item = list.GetItemById(id);
            }
            catch
            {
                // An id that cannot be fetched yields no node rather than an exception.
                return null;
            }

            string nodeName = Common.GetDisplayName(item);

            Dictionary<string, string> auxRes = null;
            // The parent web is disposed right after the auxiliary resources are read from it,
            // before the node is built.
            using (IxcCPWeb myWeb = list.GetParentWeb())
                auxRes = SelectionCommon.populateAuxRes(myWeb);

            node = new PTTreeNode(list.ID, "LISTITEM", nodeName, item.Url, auxRes);
            // Folders both switches the icon mode and lists the folder ids whose children are all
            // selected. A folder item with Folders given gets the folder icon and, when its id is
            // listed, AllChildren; with Folders null every item gets the multi-items icon; a plain
            // item with Folders given keeps the node's default image.
            if (item.FileSystemObjectType == SPFileSystemObjectType.Folder && Folders != null)
            {
                node.image = "images/Folder.png";
                if (Folders.Contains(id))
                {
                    node.AllChildren = true;
                }
            }
            else if (Folders == null)
            {
                node.image = "images/Multi-items.gif";
            }
            // Records where the item sits: ID is the parent folder item's id, or stays -1 when
            // GetParentFolder returns null or throws, e.g. when the enclosing folder has no list
            // item.
            xcListFolder xcl = new xcListFolder();
            xcl.ID = -1;
            IxcCPListItem parentItem = null;

            //In case of host header website lookups, the recusrion will goto the web level and fail trying to access the parentWeb.
            //Handling the Exception. 
            try
            {
                parentItem = GetParentFolder(item);
            }
            catch
            {
                parentItem = null;
            }

            if (parentItem != null)
            {
                xcl.ID = parentItem.Id;
            }

            // The item id always goes into Items, while AllChildren gets it only when the node was
            // flagged above; ConsolidateFolders later merges both lists per parent id.
            xcl.Items.Add(item.Id);
            if (node.AllChildren)
            {
                xcl.AllChildren.Add(item.Id);
            }
            node.ListFolders.Add(xcl);

            return node;
        }

        /// <summary>
        /// Get the list item that is the parent is the folder in the list that holds the input item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IxcCPListItem GetParentFolder(IxcCPListItem item)
        {
            // Drops leading and trailing slashes and then the last path segment, so an item URL
            // such as Lists/Tasks/Sub/5_.000 becomes Lists/Tasks/Sub. A URL with no slash makes
            // LastIndexOf return -1 and Remove throw.
            string url = item.Url;
            url = url.TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' });
            url = url.Remove(url.LastIndexOf('/'));

            IxcCPFolder folder;

            IxcCPWeb parentWeb = item.GetParentWeb();
            try
            {
                // Walks upward one segment at a time until a folder exists at the URL; the walk
                // stops on an empty URL, or throws once no slash is left, which CreateNode4Item
                // catches.
                folder = parentWeb.GetFolder(url);
                while (!folder.Exists)
                {
                    url = url.Remove(url.LastIndexOf('/'));
                    if (String.IsNullOrEmpty(url))
                        break;
                    folder = parentWeb.GetFolder(url);
                }
                // Only a folder that exists and has a backing list item is returned; any other
                // outcome gives null.
                if (folder.Exists && folder != null && folder.Item != null)
                {
                    return folder.Item;
                }
            }
            finally
            {
                // The web obtained from the item is disposed on every path, including when the
                // walk throws.
                if (parentWeb != null)
                {
                    parentWeb.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Iinitialize the title column outside scope of status bar so that
        /// it appears in the next page iteration
        /// </summary>
        /// <param name="item"></param>
        /// <param name="workRow"></param>
        /// <param name="ColumnName"></param>
        public static void GetItemTitle(SPListItem item, DataRow workRow, string ColumnName)
        {
            //item type = 1 is folder
            if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
            {
                // Folders are shown as the FOLDER resource text, a colon, a space and the folder's
                // name, without consulting the display name.
                workRow[ColumnName] = Belvovan.CommonCore.xcAdminResources.FOLDER + ": " + item.Folder.Name;
                return;
            }

            // Common.GetDisplayName decides the shown name; when it yields null or empty, the
            // item's Title fills the cell instead.
            string itemNameToShow = Common.GetDisplayName(item);

            workRow[ColumnName] = itemNameToShow;

            if (string.IsNullOrEmpty(itemNameToShow))
            {
                workRow[ColumnName] = item.Title;
            }
        }

        /// <summary>
        /// Iinitialize the title column outside scope of status bar so that
        /// it appears in the next page iteration
        /// </summary>
        /// <param name="item"></param>
        /// <param name="workRow"></param>
        /// <param name="ColumnName"></param>
        public static void GetItemTitle(IxcCPListItem item, DataRow workRow, string ColumnName)
        {
            //item type = 1 is folder
            if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
            {
                // Same rules as the server-model overload, applied through the wrapper's Folder
                // and Title.
                workRow[ColumnName] = Belvovan.CommonCore.xcAdminResources.FOLDER + ": " + item.Folder.Name;
                return;
            }

            string itemNameToShow = Common.GetDisplayName(item);

            workRow[ColumnName] = itemNameToShow;

            if (string.IsNullOrEmpty(itemNameToShow))
            {
                workRow[ColumnName] = item.Title;
            }
        }

        /// <summary>
        /// This function creates the list in the root web if it doesn't exist yet
        /// </summary>
        /// <param name="theListName"></param>
        /// <param name="CPURL"></param>
        /// <param name="dcc"></param>
        /// <returns></returns>
        public static bool CreateConfigurationList(string theListName, string CPURL, DataColumnCollection dcc)
        {
            // no Impersonation needed for client object model
            if (SPAccessC.isClientOM)
                return false;

            // The site is disposed by the using block, and its root web is unwrapped through CPWeb
            // to the server SPWeb that list creation needs.
            using (IxcCPSite site = SPAccessC.GetSite(CPURL))
            {
                SPWeb web = (site.RootWeb as CPWeb).GetWeb();
                // True comes back only when no list with this title existed, compared ignoring
                // case, and the list was created; an existing list gives false, as does the client
                // object model path above.
                if (!DoesListExist(web.Lists, theListName))
                {
                    return CreateListAndFields(theListName, web, dcc, SPListTemplateType.GenericList);
                }
            }
            return false;
        }


        /// <summary>
        /// Create a list in from a datatable with the same columns
        /// </summary>
        /// <param name="theListName"></param>
        /// <param name="web"></param>
        /// <param name="dataColumnCollection"></param>
        /// <param name="typeOfList"></param>
        /// <param name="sourceViewCollection"></param>
        /// <returns></returns>
        public static bool CreateListAndFields(string theListName, SPWeb web, DataColumnCollection dataColumnCollection, SPListTemplateType typeOfList = SPListTemplateType.GenericList
                                                                                                                        , List<IxcCPView> sourceViewCollection = null)
        {
            // Creates the list, adds one field per data column and shows them all in the default
            // view. The result is always true, and failures surface as exceptions.
            SPList newList = CreateListAndLoadFields(theListName, web, dataColumnCollection, typeOfList);

            // replaces the views of the new list with the source views
            if (sourceViewCollection != null)
            {
                // View ids are copied into a separate list first, so views are deleted without
                // enumerating the collection being changed.
                List<Guid> viewDeleteList = newList.Views.Cast<SPView>().Select(spView => spView.ID).ToList();
                foreach (var vID in viewDeleteList)
                {
                    newList.Views.Delete(vID);
                }

                //Add all the source views into the new list
                foreach (IxcCPView view in sourceViewCollection)
                {
                    // ViewType text is parsed case-insensitively into SPViewType; a value that
                    // names no member makes Enum.Parse throw.
                    var spViewType = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.ViewType, true);
                    // Each source view is recreated from its title, field names, query, row limit,
                    // paging, default flag, type and personal flag.
                    newList.Views.Add(view.Title, view.FieldsStringCollection,
                                    view.Query, view.RowLimit, view.Paged, view.DefaultView, spViewType, view.PersonalView);
                }
            }
            return true;
        }

        private static SPList CreateListAndLoadFields(string theListName, SPWeb web, DataColumnCollection dataColumnCollection,
                                                        SPListTemplateType typeOfList = SPListTemplateType.GenericList)
        {
            SPListCollection lists = web.Lists;
            Guid listGuid = Guid.Empty;
            // The list description is the name followed by " Added via Schedule Job"; lists.Add
            // returns the new list's guid, which is used to fetch the list back after the web
            // update.
            listGuid = lists.Add(theListName, (theListName + " Added via Schedule Job"), typeOfList);
            web.Update();
            //Add field to all fields for list
            SPList newList = lists[listGuid];

            List<string> listFields = new List<string>();

            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine("Start adding new columns to SPList:");
            //Add datatable fields to list
            foreach (DataColumn dataColumn in dataColumnCollection)
            {
                // Each column's CLR type is mapped to a SharePoint field type through
                // GetFieldType.
                SPFieldType columnFiledType = GetFieldType(dataColumn.DataType);

                // Fields.Add returns the internal name actually assigned, which can differ from
                // the requested one, so the returned name is what gets kept.
                string newFieldName = AddFieldToList(newList, columnFiledType, dataColumn.ColumnName, false);

                //To handle the case like "Name" which gets added as "{Guid}Name. 
                dataColumn.ColumnName = newFieldName;
                // The caller's DataColumnCollection is renamed in place to the list's field names,
                // so a table using it afterwards matches the list's columns, and listFields keeps
                // the same names for the view.
                listFields.Add(newFieldName);
                logBuilder.AppendLine("Added List Field:" + newFieldName);
            }
            logBuilder.AppendLine("End adding columns");

            logBuilder.AppendLine("Star adding columns to default view in SPList");
            //Add all data table fields to default view
            SPView defaultView = newList.DefaultView;
            // Every new field is appended to the default view in column order, and the view is
            // saved once after the trace is written.
            foreach (string listField in listFields)
            {
                defaultView.ViewFields.Add(listField);
                logBuilder.AppendLine("Added View Field:" + listField);
            }
            logBuilder.AppendLine("End adding columns to default view in SPList");
            // All adds are traced as one verbose message rather than one message per field.
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, logBuilder.ToString(), SPAccess.SPAccessSwitch);
            defaultView.Update();
            return newList;
        }

        private static string AddFieldToList(SPList splist, SPFieldType typeField, string displayName, bool required)
        {
            // If the list already has a field matching the display name, e.g. Title on a generic
            // list, the field is requested as CP_Title instead; CreateListItems and
            // CreateListItemsImpersonate probe for that CP_ prefix when processDifferently is set.
            string internalName = splist.Fields.ContainsField(displayName) ? "CP_" + displayName : displayName;
            return splist.Fields.Add(internalName, typeField, required);
        }

        //add another db to sp type for these types. Node, user, datetime
        public static SPFieldType GetFieldType(Type ColumnDataType)
        {
            // Text is the result for any type code not listed below, e.g. Char, Byte or the
            // unsigned integers, and for a null type, whose type code is Empty.
            SPFieldType fieldType = SPFieldType.Text;
            switch (Type.GetTypeCode(ColumnDataType))
            {
                case TypeCode.Boolean:
                    fieldType = SPFieldType.Boolean;
                    break;
                case TypeCode.String:
                    fieldType = SPFieldType.Text;
                    break;
                case TypeCode.DateTime:
                    fieldType = SPFieldType.DateTime;
                    break;
                // Object covers every non-primitive type, such as Guid or byte arrays, which are
                // stored as multi-line Note fields.
                case TypeCode.Object:
                    fieldType = SPFieldType.Note;
                    break;
                // All signed integer and floating types, Decimal included, become Number fields.
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    fieldType = SPFieldType.Number;
                    break;
            }
            return fieldType;
        }

        /// <summary>
        /// Checks whether the given list collection already has a list with the given title
        /// </summary>
        /// <param name="lists"></param>
        /// <param name="listName"></param>
        /// <returns></returns>
        /// 
        public static bool DoesListExist(SPListCollection lists, string listName)
        {
            // Enumerates the lists until the first title that matches ignoring case; an empty
            // collection gives false.
            foreach (SPList list in lists)
            {
                if (list.Title.Equals(listName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        
        public static void ProcessFolderItems(SPListItemCollection itemsCol, SPUser spuser, Traverse trv, List<object> Additions, bool recurse, bool checkSecurity, ProcessItem delegatedFunction)
        {
            // Overload with no query text, passing an empty string through to the full version.
            ProcessFolderItems(itemsCol, spuser, trv, Additions, recurse, checkSecurity, "", delegatedFunction);
        }

        /// <summary>
        /// Visits each item in order, calls the delegate for items that pass the optional security
        /// check, and when recurse is set descends into every folder item whether or not the folder
        /// itself passed. Folder contents come from SPAccess.GetFolderItems and re-enter this
        /// method with recurse true.
        /// </summary>
        public static void ProcessFolderItems(SPListItemCollection itemsCol, SPUser spuser, Traverse trv, List<object> Additions, bool recurse, bool checkSecurity, string query, ProcessItem delegatedFunction)
        {
            try
            {
                foreach (SPListItem item in itemsCol)
                {
                    // With checkSecurity false every item is passed on; otherwise an item is
                    // passed on only when trv is present and Details1.CheckListSecurity accepts it
                    // in its parent web, so a null trv skips every item. spuser goes by ref, so a
                    // value set by the check carries over to later items.
                    if (checkSecurity == false || (trv != null && Details1.CheckListSecurity(ref spuser, item.ParentList.ParentWeb, new CPSecurableObject(item), trv.isUserSCAdmin, trv.oUser, trv.sCurrentUser)))
                    {
                        // apply function
                        delegatedFunction(item, spuser, trv, Additions);
                    }
                    if (recurse && item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        SPAccess.GetFolderItems(item.ParentList, item.Folder, (coll) => ProcessFolderItems(coll, spuser, trv, Additions, true, checkSecurity, delegatedFunction), null);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // An exception ends processing of the whole collection, not just the failing item.
                // For action runs it is written as a task detail; for reports it is rethrown when
                // AbortReportOnError is set, otherwise the last DataRow in Additions gets the list
                // title with an error marker in LISTNAME and the traversal is flagged as having
                // errors.
                if (trv != null)
                {
                    if (trv.isAction)
                    {
                        OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, null, itemsCol.List, "Exception occured while trying to process the list. " + Common.GetExceptionString(ex), true, trv);
                    }
                    else
                    {
                        if (trv.AbortReportOnError == true)
                        {
                            throw;
                        }
                        if (Additions != null && Additions.Count > 0)
                        {
                            DataRow drow = (Additions[Additions.Count - 1] as DataRow);
                            if (drow != null)
                            {
                                trv.bTraversedWithErrors = true;
                                Traverse.SetData(drow, "LISTNAME", itemsCol.List.Title + "*** Error ***");
                                Additions[Additions.Count - 1] = drow;
                            }
                        }
                    }
                }
                // Every exception that is not rethrown is traced at Error level, including when
                // trv is null.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception occured while trying to process the list '" + itemsCol.List.Title + "'." + ex.ToString(), Traverse.TraverseTimingSwitch, 220);
            }
        }


        /// <summary>
        /// Wrapper-interface overload with no query text, passing an empty string through to the
        /// full version.
        /// </summary>
        public static void ProcessListFolderItems(IxcCPListItemCollection itemsCol, IxcCPUser spuser, Traverse trv, List<object> Additions, bool recurse, bool checkSecurity, ProcessItemGeneric delegatedProcessListItem)
        {
            ProcessListFolderItems(itemsCol, spuser, trv, Additions, true, checkSecurity, string.Empty, delegatedProcessListItem);
        }

        public static void ProcessListFolderItems(IxcCPListItemCollection itemsCol, IxcCPUser spuser, Traverse trv, List<object> Additions, bool recurse, bool checkSecurity, string query, ProcessItemGeneric delegatedFunction)
        {
            try
            {
                foreach (IxcCPListItem item in itemsCol)
                {
                    // SPAccessC.isOnline picks the path for each item. Online, the item goes to
                    // the delegate when checkSecurity is false or trv is present, with no Details1
                    // call, and folders are recognised by comparing FileSystemObjectTypeAsString,
                    // ignoring case, with the client object model's Folder value.
                    if (SPAccessC.isOnline)
                    {
                        if (checkSecurity == false || (trv != null))
                        {
                            // apply function
                            delegatedFunction(item, spuser, trv, Additions);
                        }
                        if (recurse)
                        {
                            if (item.FileSystemObjectTypeAsString.Equals(FileSystemObjectType.Folder.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                SPAccess.GetFolderItems(item.ParentList, item.Folder, (coll) => ProcessListFolderItems(coll, spuser, trv, Additions, true, checkSecurity, delegatedFunction));
                            }
                        }
                    }
                    else
                    {
                        // Offline, the wrapper item is unwrapped through CPListItem to the server
                        // item so the same CheckListSecurity call as ProcessFolderItems can run on
                        // it.
                        CPSecurableObject listItem = new CPSecurableObject((item as CPListItem).GetItem());
                        if (checkSecurity == false || (trv != null && Details1.CheckListSecurity(ref spuser, item.ParentList.ParentWeb, listItem, trv.isUserSCAdmin, trv.oUser, trv.sCurrentUser)))
                        {
                            // apply function
                            delegatedFunction(item, spuser, trv, Additions);
                        }
                        if (recurse && item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                        {
                            SPAccess.GetFolderItems(item.ParentList, item.Folder, (coll) => ProcessListFolderItems(coll, spuser, trv, Additions, true, checkSecurity, delegatedFunction));
                        }
                    }
                    
                }
                
            }
            catch (Exception ex)
            {
                // Error handling matches ProcessFolderItems: a task detail for actions, a rethrow
                // when AbortReportOnError is set, otherwise the last DataRow in Additions is
                // marked and the error is traced.
                if (trv != null)
                {
                    if (trv.isAction)
                    {
                        OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, null, itemsCol.List, "Exception occured while trying to process the list. " + Common.GetExceptionString(ex), true, trv);
                    }
                    else
                    {
                        if (trv.AbortReportOnError == true)
                        {
                            throw;
                        }
                        if (Additions != null && Additions.Count > 0)
                        {
                            DataRow drow = (Additions[Additions.Count - 1] as DataRow);
                            if (drow != null)
                            {
                                trv.bTraversedWithErrors = true;
                                Traverse.SetData(drow, "LISTNAME", itemsCol.List.Title + "*** Error ***");
                                Additions[Additions.Count - 1] = drow;
                            }
                        }
                    }
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception occured while trying to process the list '" + itemsCol.List.Title + "'." + ex.ToString(), Traverse.TraverseTimingSwitch, 220);
            }
        }

        // Signature is the same as the one above, but this version operates on folders, not regular items
        public static void ProcessFolders(SPListItemCollection itemsCol, bool recurse, System.Action<SPListItemCollection> delegatedFunction)
        {
            try
            {
                // Unlike ProcessFolderItems, the delegate receives the whole collection once and
                // then, with recurse set, the contents of each folder item through GetFolderItems;
                // DeleteAllListItemsFromList relies on this to delete one collection at a time.
                delegatedFunction(itemsCol);
                if (recurse)
                {
                    foreach (SPListItem item in itemsCol)
                    {
                        if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                        {
                            SPAccess.GetFolderItems(item.ParentList, item.Folder, delegatedFunction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and swallowed; the walk of this collection stops where the
                // exception occurred.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception occured while trying to process the list '" + itemsCol.List.Title + "'." + ex.ToString(), Traverse.TraverseTimingSwitch, 222);
            }
        }
        // Signature is the same as the one above, but this version operates on folders, not regular items
        public static void ProcessFolders(IxcCPListItemCollection itemsCol, bool recurse, System.Action<IxcCPListItemCollection> delegatedFunction)
        {
            try
            {
                // Same order as the server-model version: the whole collection first, then each
                // folder's contents.
                delegatedFunction(itemsCol);
                if (recurse)
                {
                    foreach (IxcCPListItem item in itemsCol)
                    {
                        if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                        {
                            SPAccess.GetFolderItems(item.ParentList, item.Folder, delegatedFunction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception occured while trying to process the list '" + itemsCol.List.Title + "'." + ex.ToString(), Traverse.TraverseTimingSwitch, 222);
            }
        }

        /// <summary>
        /// This function returns the SPListItemCollection given a SPQuery and the SPFolder that needs to be queried
        /// Returns list items associated with a view
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ViewName"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IxcCPListItemCollection GetListItemsByQueryAndFolder(IxcCPQuery query, string ViewName, IxcCPList list)
        {
            //Set folder for document library
            if (list.AddFolder1() && list.BaseTemplate == SPListTemplateType.DocumentLibrary)
            {
                // For document libraries where AddFolder1 holds, a query aimed at no folder or at
                // the root folder is redirected to the root's subfolder with id 1, changing the
                // caller's query object; a query aimed at any other folder is left alone.
                if (query.Folder == null)
                {
                    query.Folder = list.RootFolder.GetSubFolderById(1);
                }
                else if (query.Folder.URL == list.RootFolder.URL)
                {
                    query.Folder = list.RootFolder.GetSubFolderById(1);
                }
            }

            IxcCPListItemCollection listItems = null;
            IxcCPView tempView = list.GetDefaultView();

            if (ViewName == "DEFAULT")
            {
                // DEFAULT stands for the list's default view, written in upper-case Guid format B,
                // so it carries braces that are stripped again before parsing below.
                ViewName = tempView.Id.ToString("B").ToUpper();
            }
            if (ViewName == "")
            {
                // An empty ViewName runs the query exactly as given, with no view.
                listItems = list.GetItems(query);
            }
            else
            {
                try
                {
                    tempView = list.GetView(new Guid(ViewName.Replace("{", "").Replace("}", "")));
                    if (null != tempView)
                    {
                        string viewXml = SPAccessC.GetQuery(tempView).ViewXml;
                        System.Xml.XmlDocument vXmlDoc = new System.Xml.XmlDocument();
                        // The view's XML comes from a query built on that view and is parsed so it
                        // can be edited before use.
                        vXmlDoc.LoadXml(viewXml);
                        // All the view XMLs have the RowLimit as defined to be a max of 2000 on all the discovery WebParts.
                        // So although this code does not seem to specifically check for list template type, this can bee assumed for now.
                        System.Xml.XmlNode rowLimitNode = vXmlDoc.SelectSingleNode("//RowLimit");
                        // Removing RowLimit lets results go past the view's own limit; the edited
                        // XML then becomes the query's ViewXml.
                        if (rowLimitNode != null)
                        {
                            rowLimitNode.ParentNode.RemoveChild(rowLimitNode);
                        }
                        query.ViewXml = vXmlDoc.OuterXml;

                        listItems = list.GetItems(query);
                    }
                    else // because view is not set properlly when view does not exist inside the list
                    {
                        listItems = list.GetItems(query, ViewName);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "list- get data table: " + CoreCommon.GetExceptionString(ex), SPAccessC.SPAccessSwitch);

                    // On any exception, such as a ViewName that is not a guid, the query runs with
                    // ViewName passed to GetItems as a second argument.
                    listItems = list.GetItems(query, ViewName);
                }
            }
            // listItems is null only when GetItems returned null; the count is traced at verbose
            // level.
            string nItems = (listItems == null ? "is Empty" : "has " + listItems.Count.ToString() + " items");
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "List Item Collection " + nItems, SPAccessC.SPAccessSwitch);
            return listItems;

        }
        /// <summary>
        /// Get All the items in the list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static SPListItemCollection GetAllItems(SPList list)
        {
            // The row limit is the list's ItemCount plus one, e.g. 501 for a list holding 500
            // items, and the RecursiveAll scope includes items and folders in every subfolder.
            SPQuery thisQuery = new SPQuery();
            // Need to be called in this way otherwise well end up lopping half the rows due to the limitation of 50 itemcount under FBA env
            uint rowLimit = (uint)(list.ItemCount + 1);
            thisQuery.RowLimit = rowLimit;
            thisQuery.ViewAttributes = "Scope='RecursiveAll'";

            return list.GetItems(thisQuery);

        }

        /// <summary>
        /// copy list items from the source list to the target list for use in archiving lists
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="targetList"></param>
        /// <returns></returns>
        public static bool CopyListItemsToList(SPList sourceList, SPList targetList)
        {
            // The target list is placed at index 0 of Additions, where CopyListItem reads it. The
            // traversal starts at the root folder with no user and no trv, with security checks
            // off and recursion on. ret never changes, so the result is always true, and failures
            // are traced inside ProcessFolderItems.
            bool ret = true;
            List<object> additions = new List<object>();
            additions.Add(targetList);
            SPAccess.GetFolderItems
                (sourceList,
                    sourceList.RootFolder,
                    itemsCol =>
                        ProcessFolderItems(itemsCol,
                            null,
                            null,
                            additions,
                            true,
                            false,
                            (item, spuser, trv, Additions) => CopyListItem(item, spuser, trv, Additions)), null);
            return ret;
        }

        /// <summary>
        /// copy list items from the source list to the target list for use in archiving lists
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="targetList"></param>
        /// <returns></returns>
        public static bool CopyListItemsToList(IxcCPList sourceList, IxcCPList targetList)
        {
            // Same as the server-model version, but the target is an IxcCPList, which CopyListItem
            // unwraps through CPList.
            bool ret = true;
            List<object> additions = new List<object>();
            additions.Add(targetList);
            SPAccess.GetFolderItems
                (sourceList,
                    sourceList.RootFolder,
                    itemsCol =>
                        ProcessListFolderItems(itemsCol,
                            null,
                            null,
                            additions,
                            true,
                            false,
                            (item, spuser, trv, Additions) => CopyListItem(item, spuser, trv, Additions)));
            return ret;
        }

        /// <summary>
        /// copy list item from the source list to the target list for use in archiving lists
        /// </summary>
        /// <param name="item"></param>
        /// <param name="spuser"></param>
        /// <param name="trv"></param>
        /// <param name="Additions"></param>
        public static void CopyListItem(SPListItem item, SPUser spuser, Traverse trv, List<object> Additions)
        {
            // Nothing happens unless Additions holds an SPList at index 0; each copied item
            // becomes a new item in that list.
            if (Additions == null || Additions.Count == 0) return;

            SPList targetList = Additions[0] as SPList;
            if (targetList == null)
                return;

            SPListItem targetItem = targetList.AddItem();

            foreach (SPField field in item.ParentList.Fields)
            {
                bool fieldShouldBeCopied = true;
                // Created and Modified are skipped by title, compared in upper case, and every
                // other field goes through FieldShouldBeCopied.
                string fieldUpperTitle = field.Title.ToUpper();
                if (fieldUpperTitle == "CREATED" || fieldUpperTitle == "MODIFIED")
                {
                    fieldShouldBeCopied = false;
                }
                else
                {
                    fieldShouldBeCopied = FieldShouldBeCopied(field);
                }

                if (fieldShouldBeCopied)
                {
                    // Values are read and written by field title, so the target list needs fields
                    // with the same titles; a missing title makes the indexer throw, which
                    // ProcessFolderItems catches and traces, ending that collection.
                    targetItem[field.Title] = item[field.Title];
                }
            }

            // SystemUpdate(false) saves without changing Modified and Modified By and without
            // creating a new version.
            targetItem.SystemUpdate(false);
        }

        /// <summary>
        /// copy list item from the source list to the target list for use in archiving lists
        /// </summary>
        /// <param name="item"></param>
        /// <param name="spuser"></param>
        /// <param name="trv"></param>
        /// <param name="Additions"></param>
        public static void CopyListItem(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> Additions)
        {
            if (Additions == null || Additions.Count == 0) return;

            SPList targetList = Additions[0] as SPList;
            // The target may be a raw SPList or a CPList, which is unwrapped to its SPList; any
            // other object at index 0 leaves the item uncopied.
            if (targetList == null && Additions[0] is CPList)
                targetList = (Additions[0] as CPList).GetList();
            if (targetList == null)
                return;

            SPListItem targetItem = targetList.AddItem();

            foreach (IxcCPField field in item.ParentList.Fields)
            {
                bool fieldShouldBeCopied = true;
                string fieldUpperTitle = field.Title.ToUpper();
                if (fieldUpperTitle == "CREATED" || fieldUpperTitle == "MODIFIED")
                {
                    fieldShouldBeCopied = false;
                }
                else
                {
                    fieldShouldBeCopied = FieldShouldBeCopied(field);
                }

                if (fieldShouldBeCopied)
                {
                    // Field metadata comes from the wrapper, but each value is read from the
                    // server item unwrapped through CPListItem.
                    targetItem[field.Title] = (item as CPListItem).GetItem()[field.Title];
                }
            }

            targetItem.SystemUpdate(false);
        }


        /// <summary>
        /// MOVE the parameter item to 'foldername', create foler if it needs to be created
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="item"></param>
        /// <param name="foldername"></param>
        public static void MoveRequestItemToFolder(IxcCPList sourceList, IxcCPListItem item, string foldername)
        {
            const int DEFAULT_MAXREQUEST_ITEMS_IN_FOLDER = 2000;
            int folderMax;

            // The per-folder limit comes from the MaxRequestItemsInFolder app setting, and falls
            // back to 2000 when the setting is missing or not an integer.
            if (!int.TryParse(CoreCommon.getAppSettings("MaxRequestItemsInFolder"), out folderMax))
            {
                folderMax = DEFAULT_MAXREQUEST_ITEMS_IN_FOLDER;
            }

            SPFolder folder = null;
            // checkTobeCreated stays true unless an existing folder is reused or the item goes to
            // the root; while true, the try block below creates a new folder named foldername.
            bool checkTobeCreated = true;
            SPListItem targetListItem = (item as CPListItem).GetItem();
            SPList targetSPList = (sourceList as CPList).GetList();
            //Get the folder name from the settings and move the the last names' to that folder, create if necessary
            if (foldername != "Incomplete")
            {
                // Finds folder items whose title equals foldername; SecurityElement.Escape keeps
                // characters such as < or & from breaking the CAML, and only the first match is
                // used.
                IxcCPQuery folderQuery = SPAccessC.GetQuery();
                folderQuery.Query = String.Format(@"<Where><And><Eq><FieldRef Name='ContentType' /><Value Type='Text'>Folder</Value></Eq>        
                                          <Eq><FieldRef Name='Title' /><Value Type='Text'>{0}</Value></Eq></And></Where>", System.Security.SecurityElement.Escape(foldername));
                IxcCPListItemCollection folderIcol = GetListItemsByQueryAndFolder(folderQuery, "", sourceList);
                if (folderIcol.Count > 0)
                {
                    IxcCPListItem foldItem = folderIcol[0];

                    SPFolder tempfolder = (foldItem.Folder as CPFolder).GetFolder();

                    IxcCPQuery itemQuery = SPAccessC.GetQuery();
                    itemQuery.Folder = foldItem.Folder;
                    itemQuery.Query = @"<OrderBy><FieldRef Name='SiteName' /></OrderBy>";
                    // Counts the items in that folder; below folderMax the folder is reused as the
                    // destination.
                    if (GetListItemsByQueryAndFolder(itemQuery, "", sourceList).Count < folderMax)
                    {
                        folder = tempfolder;
                        checkTobeCreated = false;
                    }
                    else
                    {
                        // A full folder is renamed, both name and title, to foldername, a space
                        // and the local time as yyyy-MM-dd_HH-mm-ss, freeing the name;
                        // checkTobeCreated stays true, so a fresh folder with the original name is
                        // created below. Example with the default limit: when Requests already
                        // holds 2000 items it is renamed, and this item starts a new Requests
                        // folder.
                        sourceList.ParentWeb.AllowUnsafeUpdates = true;
                        string newTitle = String.Format("{0} {1:yyyy-MM-dd_HH-mm-ss}", foldername, DateTime.Now);
                        tempfolder.Item["BaseName"] = newTitle;
                        tempfolder.Item[SPBuiltInFieldId.Title] = newTitle;
                        tempfolder.Item.Update();
                        sourceList.ParentWeb.AllowUnsafeUpdates = false;
                    }
                }
            }
            else // put it in the root
            {
                // Items bound for "Incomplete" go straight to the list's root folder, with no
                // folder lookup.
                folder = targetSPList.RootFolder;
                checkTobeCreated = false;
            }

            try
            {
                // AllowUnsafeUpdates stays on for the writes and is reset to false both on success
                // and in the catch.
                sourceList.ParentWeb.AllowUnsafeUpdates = true;
                if (checkTobeCreated)
                {
                    //create a new folder
                    folder = CreateFolderInList(targetSPList, foldername);
                }

                // Insertion goes before Delete. If the copy fails, InsertItemIntoFolder rethrows
                // the error and the original is kept.
                InsertItemIntoFolder(targetSPList, folder, targetListItem);
                // targetSPList is the unwrapped sourceList, so the move is a copy into a folder of
                // the same list followed by deleting the original item.
                targetListItem.Delete();
                sourceList.Update();
                sourceList.ParentWeb.AllowUnsafeUpdates = false;
            }
            catch (Exception)
            {
                // Any failure, including in folder creation, is swallowed once the flag is reset,
                // and the method returns normally either way.
                sourceList.ParentWeb.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Create a folder on list 'sourceList'
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="folderName"></param>
        public static SPFolder CreateFolderInList(SPList sourceList, string folderName)
        {
            // Adds a folder item directly under the root folder, named folderName, and gives it
            // the same Title; the new SPFolder is read from the saved item.
            SPListItem spCloneFolderItem = sourceList.AddItem(sourceList.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, folderName);
            spCloneFolderItem["Title"] = folderName;
            spCloneFolderItem.Update();
            return spCloneFolderItem.Folder;
        }

        /// <summary>
        /// Insert item to folder
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="folder"></param>
        /// <param name="item"></param>
        public static void InsertItemIntoFolder(SPList sourceList, SPFolder folder, SPListItem item)
        {
            try
            {
                // A new item is added in the given folder, and fields are enumerated from
                // sourceList itself, so the copied item must carry the same field titles;
                // MoveRequestItemToFolder passes an item of that very list.
                SPListItem spListItem = sourceList.AddItem(folder.ServerRelativeUrl, SPFileSystemObjectType.File);

                foreach (SPField field in sourceList.Fields)
                {
                    bool fieldShouldBeCopied = true;
                    string fieldUpperTitle = field.Title.ToUpper();
                    if (fieldUpperTitle == "CREATED" || fieldUpperTitle == "MODIFIED")
                    {
                        fieldShouldBeCopied = false;
                    }
                    else
                    {
                        // The server field is wrapped in CPField so the wrapper form of the copy
                        // filter decides.
                        fieldShouldBeCopied = FieldShouldBeCopied(new CPField(field));
                    }

                    if (fieldShouldBeCopied)
                    {
                        spListItem[field.Title] = item[field.Title];
                    }
                }

                // Update rather than SystemUpdate, so the new item gets its own Created and
                // Modified values; the catch only rethrows, which lets MoveRequestItemToFolder
                // skip the delete.
                spListItem.Update();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Utility function used for copying list items from one copy to another
        /// </summary>
        /// <returns></returns>
        public static bool FieldShouldBeCopied(SPField field)
        {
            // Any read-only or hidden field is rejected first; the rest are excluded when their
            // type is Invalid, Attachments, File, Computed or Lookup, or when their internal name
            // is one of the three listed.
            if (field.ReadOnlyField || field.Hidden)
                return false;
            return (field.Type != SPFieldType.Invalid && field.Type != SPFieldType.Attachments && field.Type != SPFieldType.File &&
                    field.Type != SPFieldType.Computed && field.Type != SPFieldType.Lookup &&
                    field.InternalName != "_HasCopyDestinations" && field.InternalName != "_CopySource" && field.InternalName != "ContentTypeId");
        }

        /// <summary>
        /// Utility function used for copying list items from one copy to another
        /// </summary>
        /// <returns></returns>
        public static bool FieldShouldBeCopied(IxcCPField field)
        {
            // Same filter over the wrapper's FieldType and InternalName, so both overloads agree
            // on which fields are copied.
            if (field.ReadOnlyField || field.Hidden)
                return false;
            return (field.FieldType != SPFieldType.Invalid && field.FieldType != SPFieldType.Attachments && field.FieldType != SPFieldType.File &&
                    field.FieldType != SPFieldType.Computed && field.FieldType != SPFieldType.Lookup &&
                    field.InternalName != "_HasCopyDestinations" && field.InternalName != "_CopySource" && field.InternalName != "ContentTypeId");
        }

        /// <summary>
        /// Produces one Delete method per item inside a single Batch element, with method ids
        /// counting from 1 and the list's guid in every SetList. Example: items with ids 4 and 9
        /// give methods 1 and 2 whose ID SetVars are 4 and 9.
        /// </summary>
        private static StringBuilder buildBatchDeleteCommand(SPListItemCollection Items, SPList spList)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");

            string batchtemplate = "<Method  ID=\"{0}\"><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{1}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
            int i = 1;
            foreach (SPListItem listItem in Items)
            {
                builder.AppendFormat(batchtemplate, (i++), listItem.ID.ToString());
            }
            builder.Append("</Batch>");
            return builder;
        }

        /// <summary>
        /// Wrapper-interface twin that builds the same XML from IxcCPListItem ids.
        /// </summary>
        private static StringBuilder buildBatchDeleteCommand(IxcCPListItemCollection Items, IxcCPList spList)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");

            string batchtemplate = "<Method  ID=\"{0}\"><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{1}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
            int i = 1;
            foreach (IxcCPListItem listItem in Items)
            {
                builder.AppendFormat(batchtemplate, (i++), listItem.Id.ToString());
            }
            builder.Append("</Batch>");
            return builder;
        }

        /// <summary>
        /// Delete a SPListItemCollection in batch mode
        /// </summary>
        /// <param name="Items"></param>
        public static void BatchDelete(SPListItemCollection Items)
        {
            // A null or empty collection sends nothing; otherwise every item goes out in one
            // ProcessBatchData call on the list's parent web.
            if (Items == null || (Items.Count == 0)) return;

            SPList spList = Items.List;
            StringBuilder builder = buildBatchDeleteCommand(Items, spList);
            spList.ParentWeb.ProcessBatchData(builder.ToString());
        }


        /// <summary>
        /// Delete a IxcCPListItemCollection in batch mode
        /// </summary>
        /// <param name="Items"></param>
        public static void BatchDelete(IxcCPListItemCollection Items)
        {
            if (Items == null || (Items.Count == 0)) return;

            IxcCPList spList = Items.List;
            StringBuilder builder = buildBatchDeleteCommand(Items, spList);
            // Same as the server-model version, sent through the wrapper web from GetParentWeb.
            spList.GetParentWeb().ProcessBatchData(builder.ToString());
        }

        /// <summary>
        /// Delete all the list items from the given list before the Migration process.
        /// </summary>
        /// <param name="list"></param>
        public static bool DeleteAllListItemsFromList(SPList list)
        {
            // Starts at the root folder and lets ProcessFolders batch-delete each collection it is
            // handed, with recursion on; failures are traced there, and the result is always true.
            SPAccess.GetFolderItems(list, list.RootFolder, itemsCol => ProcessFolders(itemsCol, true
                                                                                      , (items) => BatchDelete(items)), null);
            return true;
        }

        /// <summary>
        /// Delete all the list items from the given list before the Migration process.
        /// </summary>
        /// <param name="list"></param>
        public static bool DeleteAllListItemsFromList(IxcCPList list)
        {
            SPAccess.GetFolderItems(list, list.RootFolder, itemsCol => ProcessFolders(itemsCol, true
                                                                                      , (items) => BatchDelete(items)));
            return true;
        }

        /// <summary>
        /// Generates a batch with all the rows in the dataTable and adds/updates them in the targetList.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dtExport"></param>
        /// <param name="processDifferently"></param>
        public static void CreateListItems(SPList list, DataTable dtExport, bool processDifferently = false)
        {
            // Select with an empty filter and sort returns every row of the table as an array.
            DataRow[] exportRows = dtExport.Select("", "");

            //For CreateList
            string batchTemplate = "<Method ID='{0}'><SetList Scope='Request'>" + list.ID + "</SetList><SetVar Name='ID'>New</SetVar><SetVar Name='Cmd'>Save</SetVar>";
            // Each row becomes a Save method whose ID SetVar New creates a new item, and each
            // field is set through a SetVar named with the office namespace prefix and the
            // internal name, e.g. urn:schemas-microsoft-com:office:office#Title.
            string setListTemplate = "<SetVar Name='urn:schemas-microsoft-com:office:office#{0}'>{1}</SetVar>";
            StringBuilder batch = new StringBuilder(5000);


            int count = 0;
            //Create commands and past them to SharePoint
            foreach (DataRow workRow in exportRows)
            {
                // Method ids run from 1 in row order.
                batch.AppendFormat(batchTemplate, (count + 1));
                if (processDifferently)
                {
                    // In processDifferently mode each new item's Title is the zero-based row index
                    // as text, e.g. 0, 1, 2.
                    batch.AppendFormat(setListTemplate, "Title", count.ToString());
                }
                foreach (DataColumn dataColumn in dtExport.Columns)
                {
                    string fieldValue = "";

                    string fieldName = string.Empty;
                    // processDifferently matches lists built by CreateListAndLoadFields, where a
                    // taken column name was stored under the CP_ prefix. Otherwise the column name
                    // must be a field title or internal name that GetField finds, and its internal
                    // name is used.
                    if (processDifferently)
                    {
                        fieldName = list.Fields.ContainsField("CP_" + dataColumn.ColumnName) ?
                                              "CP_" + dataColumn.ColumnName : dataColumn.ColumnName;
                    }
                    else
                    {
                        fieldName = list.Fields.GetField(dataColumn.ColumnName).InternalName;
                    }

                    // Null and empty values, DBNull included since its text is empty, add no
                    // SetVar, so those fields keep their defaults.
                    if (workRow[dataColumn.ColumnName] != null && !string.IsNullOrEmpty(workRow[dataColumn.ColumnName].ToString()))
                    {
                        switch (dataColumn.DataType.ToString())
                        {
                            case "System.Boolean":
                                int fieldBoolValue = 0;
                                if (!string.IsNullOrEmpty(workRow[dataColumn.ColumnName].ToString()))
                                {
                                    // Booleans are written as integers through Common.xcBool2Int.
                                    fieldBoolValue = Common.xcBool2Int((bool)workRow[dataColumn.ColumnName]);
                                }
                                batch.AppendFormat(setListTemplate, fieldName, fieldBoolValue.ToString());
                                break;
                            case "System.DateTime":
                                DateTime? fieldDateTimeValue = workRow.Field<DateTime?>(dataColumn.ColumnName);
                                if (fieldDateTimeValue == null)
                                {
                                    // continue moves on to the next column, skipping only this
                                    // field.
                                    continue;
                                }
                                batch.AppendFormat(setListTemplate,
                                                    fieldName,
                                                    SPUtility.CreateISO8601DateTimeFromSystemDateTime(fieldDateTimeValue.Value));
                                break;
                            case "System.String":
                                // Strings longer than 255 characters are cut to their first 254,
                                // while a string of exactly 255 is kept whole; the text is then
                                // XML-encoded so characters such as < and & do not break the batch
                                // markup.
                                string textToWrite = (workRow[dataColumn.ColumnName].ToString().Length > 255) ?
                                                       workRow[dataColumn.ColumnName].ToString().Substring(0, 254) :
                                                       workRow[dataColumn.ColumnName].ToString();

                                fieldValue = Microsoft.Security.Application.Encoder.XmlEncode(textToWrite);
                                batch.AppendFormat(setListTemplate,
                                                    fieldName, fieldValue);
                                break;
                            default:
                                // Any other type is sent as its ToString text, XML-encoded.
                                fieldValue = Microsoft.Security.Application.Encoder.XmlEncode(workRow[dataColumn.ColumnName].ToString());
                                batch.AppendFormat(setListTemplate,
                                                    fieldName, fieldValue);
                                break;
                        }
                    }
                }
                batch.AppendFormat("</Method>");
                if (processDifferently)
                {
                    // In processDifferently mode the batch is sent in chunks: after row index 50,
                    // 100, 150 and so on, and after the last row. The first chunk holds 51 rows
                    // and later ones 50; with 120 rows the calls carry rows 0-50, 51-100 and
                    // 101-119.
                    if ((count >= 50 && (count % 50) == 0) || (count + 1) == exportRows.Count())
                    {
                        // Each chunk gets its own XML header and Batch element, and a fresh
                        // builder is started after sending.
                        batch.Insert(0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");
                        batch.Append("</Batch>");
                        list.ParentWeb.ProcessBatchData(batch.ToString());
                        batch = new StringBuilder(50000);
                    }
                }
                count++;
            }
            // Otherwise all rows go in one batch, sent only when at least one row was processed,
            // so an empty table sends nothing.
            if (!processDifferently)
            {
                if (count >= 1)
                {
                    batch.Insert(0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");
                    batch.Append("</Batch>");
                    list.ParentWeb.ProcessBatchData(batch.ToString());
                    batch = null;
                }
            }
        }

        /// <summary>
        /// Generates a batch with all the rows in the dataTable and adds/updates them in the targetList.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        /// <param name="dtExport"></param>
        /// <param name="user"></param>
        /// <param name="processDifferently"></param>
        public static bool CreateListItemsImpersonate(SPList list, ref SPListItem item, DataTable dtExport, string user, bool processDifferently = false)
        {
            // Assigns the table's values to the single item passed in rather than creating items.
            // It uses the same column-to-field naming rules as CreateListItems, but assigns typed
            // values to the item instead of building batch text.
            DataRow[] exportRows = dtExport.Select("", "");
            string fieldName = string.Empty;
            bool status = true;
            try
            {
                // Every row writes into the same item, so with several rows the last row's
                // non-empty value wins for each column.
                foreach (DataRow workRow in exportRows)
                {
                    foreach (DataColumn dataColumn in dtExport.Columns)
                    {
                        if (processDifferently)
                        {
                            fieldName = list.Fields.ContainsField("CP_" + dataColumn.ColumnName) ?
                                                  "CP_" + dataColumn.ColumnName : dataColumn.ColumnName;
                        }
                        else
                        {
                            fieldName = list.Fields.GetField(dataColumn.ColumnName).InternalName;
                        }

                        if (workRow[dataColumn.ColumnName] != null && !string.IsNullOrEmpty(workRow[dataColumn.ColumnName].ToString()))
                        {
                            switch (dataColumn.DataType.ToString())
                            {
                                case "System.Boolean":
                                    item[fieldName] = Convert.ToBoolean(workRow[dataColumn.ColumnName]);
                                    break;
                                case "System.DateTime":
                                    DateTime? fieldDateTimeValue = workRow.Field<DateTime?>(dataColumn.ColumnName);
                                    if (fieldDateTimeValue == null)
                                    {
                                        // continue moves on to the next column.
                                        continue;
                                    }
                                    item[fieldName] = fieldDateTimeValue;
                                    break;
                                case "System.String":
                                    // Same 255/254 truncation as CreateListItems; no XML encoding
                                    // is applied, since values go straight to the item indexer.
                                    item[fieldName] = ((workRow[dataColumn.ColumnName].ToString().Length > 255) ?
                                                       workRow[dataColumn.ColumnName].ToString().Substring(0, 254) :
                                                       workRow[dataColumn.ColumnName].ToString());
                                    break;
                                default:
                                    item[fieldName] = workRow[dataColumn.ColumnName];
                                    break;
                            }
                        }
                    }
                    status = true;
                }
            }
            catch (Exception ex)
            {
                // The first failure, such as a column with no matching field, stops all remaining
                // rows and columns, is traced with the field name being set, and makes the result
                // false.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed to add column to " + fieldName + " on list '" + list.Title + "' : " + ex.ToString(), SPAccess.SPAccessSwitch);
                status = false;
            }
            // Nothing here saves the item, so the assigned values persist only if the caller
            // updates it.
            return status;
        }

        public static List<xcListFolder> ConsolidateFolders(List<xcListFolder> initialList)
        {
            // A null input gives a new empty list; a single-entry list is returned as the same
            // instance, untouched.
            if (initialList == null)
                return new List<xcListFolder>();
            if (initialList.Count == 1)
                return initialList;

            // Entries are grouped by parent folder ID: the first entry for an ID is kept and
            // receives the Items and AllChildren of every later entry with that ID, so the input's
            // first entries are modified. Example: entries (3,[5]), (-1,[8]), (3,[6]) give
            // (3,[5,6]) and (-1,[8]); duplicate item ids within a group are not removed.
            Dictionary<Int32, xcListFolder> hashFolders = new Dictionary<int, xcListFolder>();
            foreach (xcListFolder item in initialList)
            {
                if (!hashFolders.ContainsKey(item.ID))
                {
                    hashFolders.Add(item.ID, item);
                }
                else
                {
                    hashFolders[item.ID].Items.AddRange(item.Items);
                    hashFolders[item.ID].AllChildren.AddRange(item.AllChildren);
                }
            }
            // An empty input passes through the loop and comes back as a new empty list.
            return hashFolders.Values.ToList<xcListFolder>();
        }
    }
}
