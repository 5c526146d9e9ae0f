/*
 * Keeps a per-session selection of list items in a cache and converts it between an
 * item-to-parent-folders dictionary and a list of PTTreeNode selection nodes, using a folder tree
 * of the list built for picking. StoreItemsChosen writes the selection, the raw dictionary and a
 * remove-list flag under cache keys ending in the session id, and GetItemsChosen and
 * RefreshItemsSelection read them back and merge the new items into a caller's selection.
 * ConvertFromSelection walks the tree that LoadTree fills to rebuild each folder's parent chain,
 * ending at -1 for the list root. Other methods read, update and delete rows of the "Saved
 * Selections" list in the configuration root site, matching them on the CPUniqueKey field. The
 * remaining methods export DataTables into SharePoint lists, reusing a list whose columns match,
 * backing it up and replacing it, or picking a new suffixed name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Web.UI;

using Telerik.Web.UI;

using Belvovan.Lib;
using Belvovan.SPObjects;
using Belvovan.AdminBridge.Logic;

using xc = Belvovan.SPAccessCore;
using xcSPObjs = Belvovan.SPObjects;
using xcTreeViewObjs = Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using xcCommonA=Belvovan.SPAccessAdmin;

namespace Belvovan.AdminBridge.Logic.CommonProcessing{
    using galsaRio = global::galsaRio.Logic;
    /// <summary>
    /// Stateless apart from the lock below; every member is static and works on cache entries,
    /// SharePoint objects or arguments passed in.
    /// </summary>
    public class ListItemsCommonA{
        /// <summary>
        /// Process-wide lock; CreateCustomSPList holds it for the whole export, so two exports in
        /// the same process cannot probe, delete and recreate the same list names at once.
        /// </summary>
        static object Mutex = new object();
        /// <summary>
        /// Loads the list under elevated privileges from the node's site, web and list guids,
        /// builds a list-level node from a clone of itemNode, and returns that node followed by
        /// whatever getParentsList returns for it, so index 0 is always the list.
        /// </summary>
        public static List<PTTreeNode> GetListItemParents(PTTreeNode itemNode, string siteURL)
        {
            IxcCPList list = null;
            // The list is assigned inside the delegate and only read after it returns; if
            // GetXcList yields null, the isLibrary call below throws NullReferenceException.
            xcCommonA.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                list = Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetXcList(itemNode.SITEGUID, itemNode.WEBGUID, itemNode.guid);
            });
            // Fields below are set on the object clone returns, not on itemNode.
            PTTreeNode node4List = itemNode.clone();
            // An empty ListFolders means the list node carries no item or folder picks of its own.
            node4List.ListFolders = new List<galsaRio.xcListFolder>();
            // "LIB" and "LIST" are the same type strings RefreshItemsSelection accepts as targets
            // for new items.
            node4List.type = list.isLibrary() ? "LIB" : "LIST";
            node4List.name = galsaRio.Common.GetDisplayName(list);
            // siteURL and the list's ImageUrl are joined as they stand, with no separator added.
            node4List.image = siteURL + list.ImageUrl;
            List<PTTreeNode> nodes = xcCommonA.SPAccessA.getParentsList(node4List);
            // Inserting at 0 puts the list node ahead of the parents from getParentsList.
            nodes.Insert(0, node4List);
            return nodes;
        }
        /// <summary>
        /// Returns the dictionary StoreItemsChosen cached when storeDirect was true; with nothing
        /// cached it returns a new empty dictionary, which is not written back, so callers never
        /// get null but changes to it are lost unless stored again.
        /// </summary>
        public static Dictionary<int, List<int>> getItemsChosenDirect(string SessionId)
        {
            Dictionary<int, List<int>> ItemsChosenDirect = (Dictionary<int, List<int>>)xcCache.getStoredCacheObject("ItemsChosenDirect" + SessionId, true);
            if (ItemsChosenDirect == null)
            {
                ItemsChosenDirect = new Dictionary<int, List<int>>();
            }
            return ItemsChosenDirect;
        }

        /// <summary>
        /// Returns the cached selection, which is null when none was stored, and reports the
        /// RemoveList flag through RemoveParentList.
        /// </summary>
        public static List<PTTreeNode> GetItemsChosen(string SessionId, out bool RemoveParentList)
        {
            List<PTTreeNode> selection = GetSelectionOnly(SessionId);

            object oRemoveList = xcCache.getStoredCacheObject("RemoveList" + SessionId, true);
            // Checking for null before unboxing makes a missing cache entry read as false instead
            // of throwing.
            RemoveParentList = (oRemoveList != null && (bool)oRemoveList);

            return selection;
        }
        public static List<PTTreeNode> GetSelectionOnly(string SessionId)
        {
            return GetSelectionOnly(SessionId, true);
        }
        /// <summary>
        /// Returns the cached object cast to the list type: null when nothing is stored under the
        /// key, InvalidCastException if something of another type is.
        /// </summary>
        public static List<PTTreeNode> GetSelectionOnly(string SessionId, bool remove)
        {
            object oselect = xcCache.getStoredCacheObject("ItemsChosen" + SessionId, true);
            return (List<PTTreeNode>)oselect;
        }
        /// <summary>
        /// Merges the items last stored by StoreItemsChosen into selection in place. ListIndex
        /// names the entry the pick was made from: 0 or more is an index into selection, -2 takes
        /// the list guid from the first new item. Returns false without changing anything when the
        /// index is past the end, nothing is cached, or the entry is not a list, library or list
        /// item.
        /// </summary>
        public static bool RefreshItemsSelection(List<PTTreeNode> selection, string SessionId, ref int ListIndex)
        {
            // With 3 entries, ListIndex 3 makes 3 > 2 true and returns false; negative values pass
            // this check.
            if (ListIndex > selection.Count - 1)
            {
                return false;
            }

            bool bRemoveList = false;
            // itemsChosen is null only when no selection is cached; an empty list passes on and
            // still triggers the merge below.
            List<PTTreeNode> itemsChosen = GetItemsChosen(SessionId, out bRemoveList);
            if (itemsChosen == null)
            {
                return false;
            }

            // Stays Guid.Empty for any negative index other than -2, and for -2 with no new items,
            // so the loop below then drops only LISTITEM nodes whose guid is Guid.Empty.
            Guid listGuid = Guid.Empty;
            if (ListIndex >= 0)
            {
                PTTreeNode selectedNode = selection[ListIndex];
                // Any other node type ends the call here with false, before selection is modified.
                if (selectedNode.type != "LISTITEM" && selectedNode.type != "LIST" && selectedNode.type != "LIB")
                {
                    return false;
                }
                else
                {
                    listGuid = selectedNode.guid;
                }

                // A LIST or LIB entry is dropped when the remove flag is set and there are new
                // items; in every other case, including a LISTITEM entry, the entry stays and only
                // its AllChildren flag is cleared.
                if (selectedNode.type != "LISTITEM" && bRemoveList && itemsChosen.Count > 0)
                {
                    selection.RemoveAt(ListIndex);
                }
                else if (selection[ListIndex].AllChildren)
                {
                    selection[ListIndex].AllChildren = false;
                }
            }
            else if (ListIndex == -2 && itemsChosen.Count > 0)
            {
                // this scenario indicates that the item in the selection under index -1 is the parent list of the selected new items
                // so we have to remove all the items that are already existing under this list
                listGuid = itemsChosen[0].guid;
            }

            // The caller's index is reset whenever the flag is set, whether or not the entry was
            // removed above, because the old position may have shifted.
            if (bRemoveList)
            {
                ListIndex = -1;
            }

            // remove items from the list that matches the guid of the new list items from the selection
            for (int i = selection.Count - 1; i >= 0; i--)
            {
                PTTreeNode node = selection[i];
                // delete the items that comes from that specific selected list
                if (node.guid == listGuid && node.type == "LISTITEM")
                {
                    selection.RemoveAt(i);
                }
            }

            // add the items together with the parent list of it
            selection.AddRange(itemsChosen);

            return true;
        }
        /// <summary>
        /// Drops the entry for a removed LISTITEM node from the direct dictionary. Nothing happens
        /// when the dictionary is null or empty, the node is not a LISTITEM or its ListFolders is
        /// null.
        /// </summary>
        public static void RemoveFromDirectItemsStorage(PTTreeNode node, Dictionary<int, List<int>> DirectItemsStorage)
        {
            if (DirectItemsStorage != null && DirectItemsStorage.Count > 0 && node.type == "LISTITEM" && node.ListFolders != null)
            {
                if (node.ListFolders.Count > 1)
                {
                    // too complex to remove a specific single item in this case, so just clear the whole stored direct selection
                    DirectItemsStorage.Clear();
                }
                else if (node.ListFolders[0].Items.Count > 0)
                {
                    // Only the first item id of the single folder is removed; a node whose one
                    // folder holds several items loses just that first entry.
                    int itemId = node.ListFolders[0].Items[0];
                    if (DirectItemsStorage.ContainsKey(itemId))
                    {
                        DirectItemsStorage.Remove(itemId);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the picked items into selection nodes and caches three entries with the same
        /// configured duration: the nodes, optionally the raw dictionary, and the remove-list flag.
        /// ItemsChosen maps item id to its parent folder ids; Folders holds ids chosen with all
        /// their children. With storeDirect false, any earlier ItemsChosenDirect entry for the
        /// session stays as it was.
        /// </summary>
        public static void StoreItemsChosen(IxcCPList list, Dictionary<int, List<int>> ItemsChosen, List<int> Folders, string SessionId, bool storeDirect, bool RemoveParentList)
        {
            // Get the cache time
            int CacheTime = galsaRio.Common.GetCacheDuration();
            List<PTTreeNode> selection = ConvertToSelection(ItemsChosen, Folders, list);

            // Store it into the cache
            StoreSelectionOnly(SessionId, CacheTime, selection);

            if (storeDirect)
            {
                xcCache.StoreCacheObject(ItemsChosen, "ItemsChosenDirect" + SessionId, CacheTime);
            }
            // The flag is stored on every call, so a later GetItemsChosen reflects this call's
            // value even when storeDirect is false.
            xcCache.StoreCacheObject(RemoveParentList, "RemoveList" + SessionId, CacheTime);
        }
        /// <summary>
        /// Builds one node per item while the pick is small, otherwise a single summary node whose
        /// ListFolders groups the items by their first parent folder. A null or empty dictionary
        /// gives an empty list, never null.
        /// </summary>
        public static List<PTTreeNode> ConvertToSelection(Dictionary<int, List<int>> ItemsChosen, List<int> Folders, IxcCPList list)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            if (ItemsChosen == null || ItemsChosen.Count == 0)
            {
                return selection;
            }

            // TryParse leaves 0 on failure, which is replaced by 5 below; a setting of "0" sends
            // every non-empty pick to the summary branch.
            int listItemCount = -1;
            if (!int.TryParse(galsaRio.CoreCommon.getAppSettings("DISPLAYSINGLELISTITEMS"), out listItemCount))
            {
                listItemCount = 5;
            }
            // The limit is inclusive: 5 items with a limit of 5 give five nodes, 6 items give one
            // summary node.
            if (ItemsChosen.Count <= listItemCount)
            {
                // less than the maximum. So let's add them one by one
                foreach (int ItemId in ItemsChosen.Keys)
                {
                    // Items for which CreateNode4Item returns null are left out of the selection.
                    PTTreeNode NewNode = CreateNode4Item(list, ItemId, Folders);
                    if (NewNode != null)
                    {
                        selection.Add(NewNode);
                    }
                }
            }
            else if (ItemsChosen.Count > 0)
            {
                // The first key in the dictionary's enumeration order serves as the template node;
                // if CreateNode4Item returns null for it, the whole pick yields an empty
                // selection.
                PTTreeNode NewNode = CreateNode4Item(list, ItemsChosen.Keys.ToArray()[0], null);
                if (NewNode != null)
                {
                    // The name comes from the NItemsSelected resource formatted with the item
                    // count, and the node links to the list's default view instead of a single
                    // item.
                    NewNode.name = String.Format(xcAdminResources.NItemsSelected.ToString(), ItemsChosen.Keys.Count.ToString());
                    NewNode.url = list.DefaultViewUrl;
                    Dictionary<int, xcListFolder> folders = new Dictionary<int, xcListFolder>();

                    foreach (int ItemId in ItemsChosen.Keys)
                    {
                        // The first parent id is the item's own folder, as GetParentFoldersList
                        // records the target folder before its ancestors.
                        List<int> ParentFolders = ItemsChosen[ItemId];
                        int FolderId = -1;
                        // An item with no parent ids is grouped under -1, the id used for the list
                        // root; items 12 with parents [4, -1] and 13 with [] land in groups 4 and
                        // -1.
                        if (ParentFolders.Count > 0)
                        {
                            FolderId = ParentFolders[0];
                        }

                        xcListFolder folderNode = null;
                        // Reuses one xcListFolder per folder id, so items sharing a folder end up
                        // in the same group.
                        if (!folders.Keys.Contains(FolderId))
                        {
                            folderNode = new xcListFolder();
                            folderNode.ID = FolderId;
                            folders.Add(FolderId, folderNode);
                        }
                        else
                        {
                            folderNode = folders[FolderId];
                        }
                        folderNode.Items.Add(ItemId);

                        // Do we need to add the folder to the "All Children" group?
                        if (Folders != null && Folders.Contains(ItemId))
                        {
                            folderNode.AllChildren.Add(ItemId);
                        }
                    }
                    // Groups appear in the order the dictionary's values enumerate.
                    NewNode.ListFolders = folders.Values.ToList();
                    selection.Add(NewNode);
                }
            }

            return selection;
        }
        /// <summary>
        /// Caches the selection under the session key, replacing what was there; a negative
        /// expirein falls back to the configured duration, while 0 is passed through unchanged.
        /// </summary>
        public static void StoreSelectionOnly(string SessionId, int expirein, List<PTTreeNode> newSelection)
        {
            if (expirein < 0)
            {
                expirein = galsaRio.Common.GetCacheDuration();
            }
            //store it into cache
            xcCache.StoreCacheObject(newSelection, "ItemsChosen" + SessionId, expirein);
        }
        /// <summary>
        /// Keeps only the LISTITEM nodes of the given list and caches them as the session's
        /// selection; if none match, an empty list is stored rather than null.
        /// </summary>
        public static void GetAndStoreListSelection(string SessionId, int expirein, List<PTTreeNode> selection, Guid ListGuid)
        {
            List<PTTreeNode> newSelection = new List<PTTreeNode>();

            foreach (PTTreeNode node in selection)
            {
                if (node.type == "LISTITEM" && node.guid == ListGuid)
                {
                    newSelection.Add(node);
                }
            }
            StoreSelectionOnly(SessionId, expirein, newSelection);
        }
        /// <summary>
        /// Pass-through to the shared implementation of the same name.
        /// </summary>
        public static PTTreeNode CreateNode4Item(IxcCPList list, int id, List<int> Folders)
        {
            return Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateNode4Item(list, id, Folders);
        }

        /// <summary>
        /// Wraps the server-side web and its site in a CPWeb; the null list makes LoadTree look the
        /// list up by guid.
        /// </summary>
        public static void loadTree(SPWeb web, Guid listGuid, xcTreeView xcTree)
        {
            LoadTree(new xc.CPWeb(web.Site, web), listGuid, xcTree, null);
        }
        /// <summary>
        /// Same as the overload above for a web already wrapped in IxcCPWeb.
        /// </summary>
        public static void loadTree(IxcCPWeb web, Guid listGuid, xcTreeView xcTree)
        {
            LoadTree(web, listGuid, xcTree, null);
        }
        /// <summary>
        /// Replaces the tree's content with one root node for the list, holding its title as text
        /// and the root folder URL as value, and adds the root folder's direct subfolders under it.
        /// iList is looked up from ListGuid only when the caller passes null.
        /// </summary>
        public static void LoadTree(IxcCPWeb web, Guid ListGuid, xcTreeView xcTree, IxcCPList iList)
        {
            xcTree.Nodes.Clear();

            if (iList == null)
            {
                iList = web.GetListByID(ListGuid);
            }
            IxcCPFolder RootFolder = iList.RootFolder;

            RadTreeNode ListNode = new RadTreeNode(iList.Title, RootFolder.URL);
            // "-1" marks the root, matching the -1 used for the list root in parent folder chains;
            // subfolder nodes carry their item id here instead.
            ListNode.ToolTip = "-1";
            // The expand mode decides how the tree control asks for a folder's children: a
            // callback under the client object model, a full server postback otherwise.
            TreeNodeExpandMode expandMode = xc.SPAccessC.isClientOM ? TreeNodeExpandMode.ServerSideCallBack : TreeNodeExpandMode.ServerSide;

            LoadFolderNodes(RootFolder, ListNode, expandMode);

            // Under the client object model the image URL is prefixed with the HOSTEDCONFIGURL
            // setting; on the server the list's ImageUrl is used as it is.
            ListNode.ImageUrl = xc.SPAccessC.isClientOM ? galsaRio.CoreCommon.getAppSettings("HOSTEDCONFIGURL") + iList.ImageUrl : iList.ImageUrl;

            xcTree.Nodes.Add(ListNode);
        }
        /// <summary>
        /// Adds one child node per subfolder that IsUserFolder accepts; other subfolders are
        /// skipped, and only one level is added per call.
        /// </summary>
        public static void LoadFolderNodes(IxcCPFolder folder, RadTreeNode folderNode, TreeNodeExpandMode expandMode)
        {
            RadTreeNode newFolderNode;
            foreach (IxcCPFolder subFolder in folder.GetSubFolders())
            {
                if (subFolder.IsUserFolder())
                {
                    newFolderNode = new RadTreeNode(subFolder.Name, subFolder.URL);
                    newFolderNode.ExpandMode = expandMode;
                    // The tooltip holds the folder's list item id as text, which callers can read
                    // back from the node.
                    newFolderNode.ToolTip = subFolder.Item.Id.ToString();
                    // The client object model gets a relative path; on the server the
                    // configuration root site URL is prefixed so the icon resolves from any site.
                    newFolderNode.ImageUrl = xc.SPAccessC.isClientOM ? "/_layouts/belvovan/images/Folder.png" : xc.SPAccessC.GetCPConfigurationRootSite().Url + "/_layouts/belvovan/images/Folder.png";
                    folderNode.Nodes.Add(newFolderNode);
                }
            }
        }

        /// <summary>
        /// Rebuilds the item-to-parent-folders dictionary from selection nodes, the reverse of
        /// ConvertToSelection, computing each parent chain from the root of foldersTree. Folders
        /// receives the ids chosen with all children. A duplicate item id across nodes makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<int, List<int>> ConvertFromSelection(List<PTTreeNode> selection, out List<int> Folders, xcTreeView foldersTree)
        {
            Dictionary<int, List<int>> ItemsChosen = new Dictionary<int, List<int>>();
            Folders = new List<int>();
            foreach (PTTreeNode node in selection)
            {
                // A node with one folder holding one item is a single-item node; e.g. ListFolders
                // [{ID 4, Items [12]}] gives item 12 the chain found for folder 4.
                if (node.ListFolders.Count == 1 && node.ListFolders[0].Items.Count == 1)
                {
                    int itemId = node.ListFolders[0].Items[0];
                    // if there is only one id in the ListFolders, then means we're dealing with a new item configuration node
                    // so generate the upper folders for it
                    int FolderId = node.ListFolders[0].ID;
                    List<int> ParentFolders = new List<int>();
                    // foldersTree must already hold the list root at Nodes[0], as LoadTree leaves
                    // it; an empty tree makes this index throw.
                    GetParentFoldersList(FolderId, ParentFolders, foldersTree.Nodes[0]);
                    // For a single-item node the flag refers to the item itself, so the item id
                    // goes into Folders.
                    if (node.AllChildren)
                    {
                        Folders.Add(itemId);
                    }
                    // The value is the chain of the item's folder, not including the item's own
                    // id.
                    ItemsChosen.Add(itemId, ParentFolders);
                }
                else
                {
                    // any other situations will not need any conversion
                    foreach (galsaRio.xcListFolder lFolder in node.ListFolders)
                    {
                        int FolderId = lFolder.ID;
                        List<int> ParentFolders = new List<int>();
                        // One ParentFolders list is shared by every item in this folder, so
                        // changing it for one key changes it for all of them.
                        GetParentFoldersList(FolderId, ParentFolders, foldersTree.Nodes[0]);
                        // For a grouped node the flag marks each folder of the node, so the folder
                        // id goes into Folders.
                        if (node.AllChildren)
                        {
                            Folders.Add(FolderId);
                        }
                        foreach (int Item in lFolder.Items)
                        {
                            ItemsChosen.Add(Item, ParentFolders);
                        }
                        // Per-folder AllChildren ids are appended as well; Folders can end up
                        // holding the same id twice.
                        foreach (int Folder in lFolder.AllChildren)
                        {
                            Folders.Add(Folder);
                        }
                    }
                }
            }

            return ItemsChosen;
        }

        /// <summary>
        /// Depth-first search for the folder with the given id; on the way back it records the
        /// folder id first, then each ancestor's id, and -1 in place of the root. E.g. folder 7
        /// inside folder 3 inside the root gives [7, 3, -1]. Returns false and leaves the list
        /// unchanged when no node matches.
        /// </summary>
        private static bool GetParentFoldersList(int id, List<int> parentFolderIds, RadTreeNode folderNode)
        {
            bool isParent = false;
            // A node without an ID attribute yields a null string, which Convert.ToInt32 turns
            // into 0.
            if (id == Convert.ToInt32(folderNode.Attributes["ID"]))
            {

                parentFolderIds.Add(id);
                isParent = true;
            }
            else
            {
                foreach (RadTreeNode child in folderNode.Nodes)
                {
                    if (GetParentFoldersList(id, parentFolderIds, child))
                    {
                        // The root node adds -1 instead of its own attribute, the same id
                        // ConvertToSelection uses for items directly in the list.
                        if (folderNode.ParentNode == null)
                        {
                            // if we like to add the root of the tree, we use -1 as the id
                            parentFolderIds.Add(-1);
                        }
                        else if (folderNode.ParentNode != null)
                        {
                            parentFolderIds.Add(Convert.ToInt32(folderNode.Attributes["ID"]));
                        }
                        isParent = true;
                        // Stopping at the first matching branch records a single chain even if the
                        // id occurs under several children.
                        break;
                    }
                }
            }
            return isParent;
        }
        /// <summary>
        /// Finds the first item of the named list whose CPUniqueKey equals ListItemKey, cuts its
        /// permission inheritance and gives the named site user Full Control. Returns false when
        /// the list, the item or the user lookup throws; with no matching item the index 0 access
        /// throws and ends here.
        /// </summary>
        public static bool CreateCPListItemPermissions(SPWeb web, string listName, string ListItemKey, string username)
        {
            bool CreateCPListItemResult = true;

            try
            {
                SPList SessionCalculatorsList = web.Lists[listName];
                SPQuery CPListQuery = new SPQuery();
                CPListQuery.RowLimit = 1;
                // Escaping the key keeps characters such as < or & from breaking the CAML XML.
                CPListQuery.Query = "<Where><Eq><FieldRef Name=\"CPUniqueKey\"/><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(ListItemKey) + "</Value></Eq></Where>";

                SPListItem newCalculator = SessionCalculatorsList.GetItems(CPListQuery)[0];

                // Breaks inherited permissions
                newCalculator.BreakRoleInheritance(false);

                // Assigns current user with CP custom role
                SPRoleAssignment roleAssignment = new SPRoleAssignment(web.SiteUsers[username]);
                // Errors from adding the role binding or assignment are caught here and do not
                // change the returned value.
                try
                {
                    roleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions["Full Control"]);
                    newCalculator.RoleAssignments.Add(roleAssignment);
                }
                catch (Exception) { }
            }
            catch
            {
                CreateCPListItemResult = false;
            }

            return CreateCPListItemResult;
        }
        /// <summary>
        /// Overwrites the name, description and XML of the saved selection whose CPUniqueKey
        /// matches. Only failures inside the try, such as no item at index 0 or a failing Update,
        /// turn into false; the finally block resets AllowUnsafeUpdates on that path.
        /// </summary>
        public static bool UpdateSavedSelectionItem(string ssUniqueKey, string ssName, string ssDescription, string ssXML)
        {
            SPWeb rootWeb = xc.SPAccessC.GetCPConfigurationRootSite();
            rootWeb.AllowUnsafeUpdates = true;

            // The list is found by its title; the delete, read and table methods below use the
            // same title.
            SPList computersList = rootWeb.Lists["Saved Selections"];
            SPQuery CPListQuery = new SPQuery();

            CPListQuery.RowLimit = 1;
            CPListQuery.Query = "<Where><Eq><FieldRef Name=\"CPUniqueKey\"/><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(ssUniqueKey) + "</Value></Eq></Where>";

            SPListItemCollection localComputers = computersList.GetItems(CPListQuery);
            bool functionReturnValue = true;

            try
            {
                // With no match the collection is empty and indexing 0 throws, which makes the
                // method return false.
                SPListItem localComputer = localComputers[0];

                localComputer["SelectionName"] = ssName;
                localComputer["Description"] = ssDescription;
                localComputer["SelectionXML"] = ssXML;
                localComputer.Update();
            }
            catch
            {
                functionReturnValue = false;
            }
            finally
            {
                rootWeb.AllowUnsafeUpdates = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Deletes the first saved selection whose CPUniqueKey matches; an empty result makes the
        /// Delete line throw, and the method returns false.
        /// </summary>
        public static bool DeleteSavedSelectionItem(string ListItemKey)
        {
            SPWeb rootWeb = xc.SPAccessC.GetCPConfigurationRootSite();
            rootWeb.AllowUnsafeUpdates = true;

            SPList computersList = rootWeb.Lists["Saved Selections"];
            SPQuery CPListQuery = new SPQuery();

            CPListQuery.RowLimit = 1;
            CPListQuery.Query = "<Where><Eq><FieldRef Name=\"CPUniqueKey\"/><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(ListItemKey) + "</Value></Eq></Where>";

            SPListItemCollection localComputers = computersList.GetItems(CPListQuery);
            bool functionReturnValue = true;

            try
            {
                localComputers[0].Delete();
            }
            catch
            {
                functionReturnValue = false;
            }
            finally
            {
                rootWeb.AllowUnsafeUpdates = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Reads one saved selection into a property dictionary. The lookup runs outside the try,
        /// so a missing item throws to the caller; a failure while copying fields is swallowed and
        /// leaves the entries added so far, e.g. a null SelectionXML returns a dictionary holding
        /// only SelectionName.
        /// </summary>
        public static galsaRio.PropertyDict GetSavedSelectionItem(string ListItemKey)
        {
            galsaRio.PropertyDict SavedSelectionDict = new galsaRio.PropertyDict();

            SPList computersList = xc.SPAccessC.GetCPConfigurationRootSite().Lists["Saved Selections"];
            SPQuery CPListQuery = new SPQuery();

            CPListQuery.RowLimit = 1;
            CPListQuery.Query = "<Where><Eq><FieldRef Name=\"CPUniqueKey\"/><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(ListItemKey) + "</Value></Eq></Where>";

            SPListItem localComputer = computersList.GetItems(CPListQuery)[0];
            try
            {

                SavedSelectionDict.Add("SelectionName", localComputer["SelectionName"].ToString());
                SavedSelectionDict.Add("SelectionXML", localComputer["SelectionXML"].ToString());
                // PublicSelection is stored as the raw field value, not converted to text or bool.
                SavedSelectionDict.Add("PublicSelection", localComputer["PublicSelection"]);
                SavedSelectionDict.Add("CPUniqueKey", localComputer["CPUniqueKey"].ToString());

                String SourceDescription = "";
                if (localComputer["Description"] != null)
                {
                    SourceDescription = localComputer["Description"].ToString();
                }
                // A null description is stored as an empty string so the key is always present
                // once reached.
                SavedSelectionDict.Add("Description", SourceDescription);
            }
            catch
            { }
            return SavedSelectionDict;
        }

        /// <summary>
        /// Under elevated privileges, creates the named list in the configuration root site when it
        /// is missing and the table has columns, adds every table row as items, and optionally
        /// restricts the item keyed by ListItemKey to the current user. Any exception caught here
        /// is logged and the method returns false.
        /// </summary>
        public static bool CreateCustomCPList(string listName, DataTable dtExport, bool bUseVersioning, string ListItemKey, string username, bool PrivatePermissions)
        {
            bool CreateCustomCPListReturn = true;
            try
            {
                xcCommonA.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    SPWeb ws = xc.SPAccessC.GetCPConfigurationRootSite();
                    ws.AllowUnsafeUpdates = true;

                    SPListCollection sPlistColl = ws.Lists;
                    if (!Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.DoesListExist(sPlistColl, listName))
                    {
                        // A missing list with no columns is not created, so looking it up on the
                        // next line fails and the call returns false.
                        if (dtExport.Columns.Count > 0)
                            Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateListAndFields(listName, ws, dtExport.Columns, SPListTemplateType.GenericList,null);
                    }
                    SPList resultsList = sPlistColl[listName];

                    if (dtExport.Rows.Count > 0)
                        CreateListItems(resultsList, dtExport);

                    if (PrivatePermissions)
                    {
                        // The account given Full Control comes from GetUserName at the time of the
                        // call.
                        string userNomencl = xcCommonA.SPAccessA.GetUserName();
                        CreateCPListItemPermissions(ws, listName, ListItemKey, userNomencl);
                    }

                    ws.AllowUnsafeUpdates = false;
                });
            }
            catch (Exception ex)
            {
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "in CreateCustomCPList : " + ex.Message, galsaRio.SPAccess.SPAccessSwitch);
                CreateCustomCPListReturn = false;
            }
            return CreateCustomCPListReturn;
        }

        /// <summary>
        /// Finds sUser among the configuration web's users and, when found, writes one new item
        /// through a site opened with that user's token, so the change runs as that account. An
        /// empty or unmatched sUser logs the fact and falls back to CreateCustomCPList without
        /// private permissions.
        /// </summary>
        public static bool CreateCustomCPListImpersonate(string listName, DataTable dtExport, bool bUseVersioning, string ListItemKey, string username, bool PrivatePermissions, string sUser)
        {
            bool CreateCustomCPListReturn = true;
            SPWeb ws = null;

            try
            {
                ws = xc.SPAccessC.GetCPConfigurationRootSite();

                //look for imersonated user
                List<SPUser> arrUsers = xc.SPAccess14C.GetAllUsersInSPWeb(ws);
                SPUserToken wfUser = null;
                // The site id is read before the web is disposed below, because it is needed to
                // reopen the site with the token.
                Guid confSiteGuid = ws.Site.ID;

                if (!string.IsNullOrEmpty(sUser))
                {
                    foreach (SPUser u in arrUsers)
                    {
                        if (xc.SPAccess14C.AreUsersEqual(sUser, u.LoginName))
                        {
                            // The first user that AreUsersEqual matches supplies the token; later
                            // matches are ignored.
                            wfUser = ws.AllUsers[u.LoginName].UserToken;
                            break;
                        }
                    }
                }

                if (ws != null)
                {
                    ws.Dispose();
                }

                if (wfUser == null)
                {
                    CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "CreateCustomCPListImpersonate : unable to impersonate specified workflow account, " + sUser, galsaRio.SPAccess.SPAccessSwitch);
                    // The fallback writes to the list titled "Site Creation Requests", whatever
                    // listName was passed.
                    return CreateCustomCPList("Site Creation Requests", dtExport, false, ListItemKey, "", false);
                }
                else
                {
                    // The using blocks dispose the impersonated site and web even when an
                    // exception leaves the block.
                    using (SPSite configSiteProxy = new SPSite(confSiteGuid, SPUrlZone.Default, wfUser))
                    {
                        using (SPWeb configWebProxy = configSiteProxy.OpenWeb())
                        {
                            configWebProxy.AllowUnsafeUpdates = true;

                            // assume that if an impersonated account is specified in the conf file, it's stored in the conf site
                            SPListCollection sPlistColl = configWebProxy.Lists;
                            if (!Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.DoesListExist(sPlistColl, listName))
                            {
                                if (dtExport.Columns.Count > 0)
                                    Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateListAndFields(listName, configWebProxy, dtExport.Columns, SPListTemplateType.GenericList, null);
                            }
                            SPList resultsList = sPlistColl[listName];


                            // A single new item is created here, unlike CreateCustomCPList which
                            // adds a row per table row; SharePoint saves it only when Update runs.
                            SPListItem item = resultsList.AddItem();

                            // CreateListItemsImpersonate fills the item from the table; a false
                            // result leaves the item unsaved.
                            if (CreateListItemsImpersonate(resultsList, ref item, dtExport, sUser) == true)
                                item.Update();


                            if (PrivatePermissions)
                            {
                                string userNomencl = xcCommonA.SPAccessA.GetUserName();
                                CreateCPListItemPermissions(configWebProxy, listName, ListItemKey, userNomencl);
                            }

                            configWebProxy.AllowUnsafeUpdates = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "in CreateCustomCPList : " + ex.Message, galsaRio.SPAccess.SPAccessSwitch);
                CreateCustomCPListReturn = false;
            }
            return CreateCustomCPListReturn;
        }

        /// <summary>
        /// Builds the empty table the saved selection grid is bound to; ScopeName and HiddenCheck
        /// are added only when asked for.
        /// </summary>
        public static DataTable GetSavedSelectionsTableLayout(bool bAddScopeName)
        {
            DataTable savedSelections = new DataTable();
            savedSelections.Columns.Add("SelectionName", typeof(string));
            savedSelections.Columns.Add("Description", typeof(string));
            savedSelections.Columns.Add("SelectionXML", typeof(object));
            savedSelections.Columns.Add("PublicSelection", typeof(bool));
            savedSelections.Columns.Add("CPUniqueKey", typeof(string));

            if (bAddScopeName)
            {
                savedSelections.Columns.Add("ScopeName", typeof(string));
                savedSelections.Columns.Add("HiddenCheck", typeof(string));
            }

            return savedSelections;
        }
        /// <summary>
        /// Reads every saved selection into the table layout above. In PureSP mode each item is
        /// read through the list item object and kept only if the current user can view it;
        /// otherwise all rows come from the collection's DataTable without a permission check. A
        /// missing list or one with no items gives an empty table.
        /// </summary>
        public static DataTable GetSavedSelectionsDataTable()
        {
            DataTable savedSelections = GetSavedSelectionsTableLayout(true);

            SPWeb rootWeb = xc.SPAccessC.GetCPConfigurationRootSite();

            SPUser thisUser = null;
            if (galsaRio.SNames.IsTrue("PureSP"))
            {
                // The current context's user is tried first, then the configuration root web's
                // user.
                thisUser = SPContext.Current.Web.CurrentUser;
                if (thisUser == null)
                    thisUser = rootWeb.CurrentUser;

                if (thisUser == null)
                    CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "in GetSavedSelectionDataTable -oUser is null: ", galsaRio.SPAccess.SPAccessSwitch);
            }

            SPList computersList = null;
            try
            {
                // A missing list is swallowed here, leaving computersList null and the table
                // empty.
                computersList = rootWeb.Lists["Saved Selections"];
            }
            catch { }

            if (computersList != null && computersList.ItemCount > 0)
            {
                SPListItemCollection localComputers = Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetAllItems(computersList);
                if (galsaRio.SNames.IsTrue("PureSP"))
                {
                    foreach (SPListItem localComputer in localComputers)
                    {
                        bool havePermission = true;
                        if (galsaRio.SNames.IsTrue("PureSP"))
                        {
                            havePermission = localComputer.DoesUserHavePermissions(thisUser, SPBasePermissions.ViewListItems);
                        }
                        if (havePermission)
                        {
                            DataRow itemRow = savedSelections.NewRow();
                            if (localComputer["SelectionName"] != null)
                            {
                                itemRow.SetField<string>("SelectionName", localComputer["SelectionName"].ToString());
                            }
                            if (localComputer["Description"] != null)
                            {
                                itemRow.SetField<string>("Description", localComputer["Description"].ToString());
                            }

                            // A null SelectionXML becomes an empty string, which leaves both
                            // SelectionXML and ScopeName unset in the row.
                            string sXML = localComputer["SelectionXML"] == null ? string.Empty : localComputer["SelectionXML"].ToString();

                            if (sXML != "")
                            {
                                string scopeNames = "";
                                itemRow.SetField<string>("SelectionXML", sXML);

                                // ScopeName lists the distinct names of the deserialized nodes
                                // joined by "; " plus a trailing space; nodes named A, B and A
                                // give "A; B ".
                                List<string> slistNames = SelectionCommonA.DeserializeSelection(sXML).Select(p => p.name).Distinct().ToList();
                                scopeNames = string.Join("; ", slistNames.ToArray()) + " ";

                                itemRow.SetField<string>("ScopeName", scopeNames);
                            }

                            if (localComputer["PublicSelection"] != null)
                            {
                                // Convert.ToBoolean accepts "True" or "False" in any case; other
                                // text throws FormatException, which nothing here catches.
                                bool bBool = Convert.ToBoolean(localComputer["PublicSelection"].ToString());
                                // The check image path is picked from the bool and stored in
                                // HiddenCheck for the grid to show.
                                string suHasPermCheck = bBool ? "Images/Include-check.png" : "Images/include-check-empty.png";

                                itemRow.SetField<bool>("PublicSelection", bBool);
                                itemRow.SetField<string>("HiddenCheck", suHasPermCheck);
                            }

                            if (localComputer["CPUniqueKey"] != null)
                            {
                                itemRow.SetField<string>("CPUniqueKey", localComputer["CPUniqueKey"].ToString());
                            }

                            savedSelections.Rows.Add(itemRow);
                        }
                    }

                }
                else
                {
                    // In this mode field values come from the collection's DataTable, so
                    // PublicSelection is read as text.
                    var results = from dr in localComputers.GetDataTable().AsEnumerable()
                                  select new
                                  {
                                      SelectionName = dr.Field<string>("SelectionName"),
                                      Description = dr.Field<string>("Description"),
                                      SelectionXML = dr.Field<object>("SelectionXML"),
                                      PublicSelection = dr.Field<string>("PublicSelection"),
                                      CPUniqueKey = dr.Field<string>("CPUniqueKey")
                                  };

                    foreach (var localComputer in results)
                    {
                        // Only the exact text "1" counts as public; null or any other value is
                        // false.
                        bool bPublicSelection = "1".Equals(localComputer.PublicSelection) ? true : false;
                        string suHasPermCheck = bPublicSelection ? "Images/Include-check.png" : "Images/include-check-empty.png";

                        DataRow itemRow = savedSelections.NewRow();
                        itemRow.SetField<string>("SelectionName", localComputer.SelectionName);
                        itemRow.SetField<string>("Description", localComputer.Description);
                        itemRow.SetField<bool>("PublicSelection", bPublicSelection);
                        itemRow.SetField<string>("HiddenCheck", suHasPermCheck);
                        itemRow.SetField<string>("CPUniqueKey", localComputer.CPUniqueKey);

                        string sXML = localComputer.SelectionXML == null ? string.Empty : localComputer.SelectionXML.ToString();

                        if (sXML != "")
                        {
                            string scopeNames = "";
                            itemRow.SetField<string>("SelectionXML", sXML);

                            List<string> slistNames = SelectionCommonA.DeserializeSelection(sXML).Select(p => p.name).Distinct().ToList();
                            scopeNames = string.Join("; ", slistNames.ToArray()) + " ";

                            itemRow.SetField<string>("ScopeName", scopeNames);
                        }
                        savedSelections.Rows.Add(itemRow);

                    }
                }
            }

            return savedSelections;
        }
        /// <summary>
        /// Exports the table into a list under the process-wide lock. Starting from listName it
        /// reuses the first existing name whose columns match the table, else tries listName_0,
        /// listName_1 and so on until a name is free; a matching list is optionally backed up,
        /// deleted and recreated with its views, then filled. It returns true or throws.
        /// </summary>
        public static bool CreateCustomSPList(SPWeb site, string listName, DataTable dataTableExport, bool bUseVersioning)
        {
            lock (Mutex)
            {
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Start report exporting to SPList name '{0}' in site `'{1}'", listName, site.Url),galsaRio.SPAccess.SPAccessSwitch);

                string orgListName = listName;
                bool listExist = false;
                SPListCollection ListColl = site.Lists;

                List<IxcCPView> listviews = null;
                SPList existingList = null;

                int ind = 0;
                // E.g. "Report" exists with other columns and "Report_0" exists with matching
                // columns: the loop stops on "Report_0" and reuses it; if "Report_0" were free, a
                // new list would be made there.
                while (Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.DoesListExist(ListColl, listName))
                {
                    if (DoesListLayoutMatchTable(ListColl[listName], dataTableExport.Columns))
                    {
                        existingList = ListColl[listName];
                        // The views are captured before the list is deleted so CreateListAndFields
                        // can give the recreated list the same views.
                        listviews = GetListViews(existingList.Views);
                        listExist = true;
                        break;
                    }
                    listName = orgListName + "_" + ind.ToString();
                    ind++;
                }
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Report will be exported to new SPList name '{0}'", listName), galsaRio.SPAccess.SPAccessSwitch);
                Guid existingListGuid;
                bool bVal = true;

                site.AllowUnsafeUpdates = true;

                if (listExist && existingList != null)
                {
                    // A backup is made only for a non-empty list when versioning is requested;
                    // otherwise the old items are lost with the delete below.
                    if (existingList.ItemCount > 0)
                    {
                        if (bUseVersioning)
                        {
                            CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Report will be exported to SPList with Versioning support", galsaRio.SPAccess.SPAccessSwitch);
                            SPQuery query = new SPQuery();
                            query.RowLimit = 1;
                            query.Query = "<Where><IsNotNull><FieldRef Name=\"Created\" /></IsNotNull></Where>";
                            query.ViewFields = "<FieldRef Name='Title' /><FieldRef Name='ID' /><FieldRef Name='Created' />";

                            // The first item returned with a non-null Created date supplies the
                            // date; the query has no ordering, and the date is turned into text
                            // with DateTime's default format for the backup name.
                            DateTime creationDate = (DateTime)existingList.GetItems(query)[0]["Created"];
                            var backupListName = existingList.Title + "_" + creationDate;
                            // CopyListToList copies only the fields; the items are copied by the
                            // next call when the copy exists.
                            SPList backupList = CopyListToList(existingList, site, backupListName);
                            CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Created backup of SPList with name '{0}'", backupListName), galsaRio.SPAccess.SPAccessSwitch);
                            if (backupList != null)
                            {
                                Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CopyListItemsToList(new xc.CPList(existingList), new xc.CPList(backupList));
                            }
                        }
                    }

                    existingListGuid = existingList.ID;
                    // The old list is deleted by guid before a list with the same name is created
                    // again.
                    ListColl.Delete(existingListGuid);
                    CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Deleted old SPList for report exporting '{0}'", listName), galsaRio.SPAccess.SPAccessSwitch);
                }

                Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateListAndFields(listName, site, dataTableExport.Columns, SPListTemplateType.GenericList,listviews);
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Created new SPList with name '{0}'", listName), galsaRio.SPAccess.SPAccessSwitch);

                SPList resultsList = ListColl[listName];
                if (bVal && dataTableExport.Rows.Count > 0)
                {
                    // Rows are added with processDifferently set, unlike CreateCustomCPList, which
                    // uses the default.
                    CreateListItems(resultsList, dataTableExport, true);
                    CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Created '{0}' items for SPList '{1}'", dataTableExport.Rows.Count, listName), galsaRio.SPAccess.SPAccessSwitch);
                }
                site.AllowUnsafeUpdates = false;

                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("End report exporting to SPList '{0}'", listName), galsaRio.SPAccess.SPAccessSwitch);

                return true;
            }
        }

        /// <summary>
        /// Wraps and clones each view of the collection; the clones are what CreateListAndFields
        /// receives after the source list is deleted.
        /// </summary>
        private static List<IxcCPView> GetListViews(SPViewCollection views)
        {
            List<IxcCPView> ret = new List<IxcCPView>();
            foreach (SPView view in (SPBaseCollection)views)
            {  
                ret.Add(new xc.CPView(view).Clone());        
            }

            return ret.ToList<IxcCPView>();
        }

        /// <summary>
        /// Pass-through to the shared implementation.
        /// </summary>
        public static void CreateListItems(SPList list, DataTable dtExport, bool processDifferently = false)
        {
            Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateListItems(list, dtExport, processDifferently);
        }

        /// <summary>
        /// Pass-through; the item passed by ref is filled by the shared implementation and returned
        /// through the same reference.
        /// </summary>
        public static bool CreateListItemsImpersonate(SPList list, ref SPListItem item, DataTable dtExport, string user, bool processDifferently = false)
        {
            return Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.CreateListItemsImpersonate(list, ref item, dtExport, user, processDifferently);
        }

        /// <summary>
        /// Creates a generic list named targetListName with the source's description, deleting an
        /// existing list of that name first, and adds each copyable source field except Title by
        /// title and type, not required, to the list and its default view. Items are not copied.
        /// </summary>
        public static SPList CopyListToList(SPList sourceList, SPWeb targetSite, string targetListName)
        {
            //drope list with same name in taget site
            if (Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.DoesListExist(targetSite.Lists, targetListName))
            {
                targetSite.Lists.Delete(targetSite.Lists[targetListName].ID);
                targetSite.Update();
            }

            SPListCollection lstColl = targetSite.Lists;
            lstColl.Add(targetListName, sourceList.Description, SPListTemplateType.GenericList);
            SPList newList = lstColl[targetListName];

            foreach (SPField fld in (SPBaseCollection)sourceList.Fields)
            {
                // Title is skipped because the generic list template already has it.
                if (Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.FieldShouldBeCopied(new xc.CPField(fld)) && fld.Title.ToUpper() != "TITLE")
                {
                    // A field already present is not added again, but it is still put into the
                    // default view if missing there.
                    if (!newList.Fields.ContainsField(fld.Title))
                    {
                            newList.Fields.Add(fld.Title, fld.Type, false);
                    }
                    SPView thisView = newList.DefaultView;
                    if (!thisView.ViewFields.Exists(fld.Title))
                    {
                        thisView.ViewFields.Add(fld.Title);
                        thisView.Update();
                    }
                }
            }
            newList.Update();
            return newList;
        }

        /// <summary>
        /// Returns true when every table column exists in the list under its own name or with a
        /// "CP_" prefix and the field type equals the type GetFieldType maps the column's data type
        /// to. It stops at the first mismatch; an empty column collection matches.
        /// </summary>
        public static bool DoesListLayoutMatchTable(SPList list, DataColumnCollection dataColumnCollection)
        {
            CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Verifying if columns layout matches for list '{0}'", list.ParentWebUrl), galsaRio.SPAccess.SPAccessSwitch);
            bool match = true;

            List<string> ignoreColumns = new List<string>();
            ignoreColumns.Add("ISEXTERNAL");
            ignoreColumns.Add("SYSUSERKEY");

            foreach (DataColumn dataColumn in dataColumnCollection)
            {
                SPFieldType fieldType = Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetFieldType(dataColumn.DataType);
                string columnName = dataColumn.ColumnName;
                string newColumnName = dataColumn.ColumnName;

                // The prefix check ignores case, so "cp_Amount" is looked up as it stands while
                // "Amount" is also tried as "CP_Amount".
                if (!columnName.StartsWith("CP_", StringComparison.InvariantCultureIgnoreCase))
                {
                    newColumnName = "CP_" + dataColumn.ColumnName;
                }

                if (!list.Fields.ContainsField(columnName) && !list.Fields.ContainsField(newColumnName))
                {
                    //For ignoring external column processing and not creating in list
                    if (ignoreColumns.Contains(columnName) || ignoreColumns.Contains(newColumnName))
                    {
                        CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Skiping layout matching for column '{0}'", columnName), galsaRio.SPAccess.SPAccessSwitch);
                        continue;
                    }

                    CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("column layout does not match because column '{0}' or '{1}' don't exists", columnName, newColumnName), galsaRio.SPAccess.SPAccessSwitch);
                    match = false;
                }

                if (match)
                {
                    SPField field;
                    // The exact column name is preferred over the prefixed one when both exist.
                    if (list.Fields.ContainsField(columnName))
                    {
                        field = list.Fields[columnName];
                    }
                    else
                    {
                        field = list.Fields[newColumnName];
                    }
                    if (field.Type != fieldType)
                    {
                        match = false;
                    }
                }

                if (!match)
                {
                    break;
                }
            }

            if (match)
            {
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Columns layout matches for list '{0}'", list.ParentWebUrl), galsaRio.SPAccess.SPAccessSwitch);
            }
            else
            {
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Columns layout doesn't match for list '{0}' a new listname will be generated", list.ParentWebUrl), galsaRio.SPAccess.SPAccessSwitch);
            }

            return match;
        }
    }
}
