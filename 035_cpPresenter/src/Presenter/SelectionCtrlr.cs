/*
 * Keeps a page's node selection and saves, lists, edits and deletes named selections. The live
 * selection is held either in the controller's Properties store or, in "VAACTION" mode, in a cache
 * entry keyed by session id through GetSelKey. InitController must therefore set SessionId before
 * SelectionList is used. Saved selections go through ListItemsCommonA as rows shaped by
 * GetSavedSelectionsTableLayout, with the node list serialized to XML by SelectionCommonA.
 * ValidateSaveSelection reports problems with a name and selection, SaveSelectionToSPList writes
 * them, and GetSelectionNodeFromReport turns a report's text reference into a single tree node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessCore;
using System.Security.Principal;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using cpPresenter.IView;
using System.Data;
using System.Web.UI.WebControls;
using Belvovan.AdminBridge.Logic.Bridge;

namespace cpPresenter.Presenter
{
    public class SelectionCtrlr : xcBaseController
    {
        ISelectionView view;
        /// <summary>
        /// UniqueID is appended to the Mode and isMainPageSelection keys, so controllers with
        /// different ids keep separate values in Properties.
        /// </summary>
        String UniqueID = "";
        String SessionId = "";

        public static String NodeSelection = "NODESELECTION";
        public static String CommonScope = "COMMONSCOPE";

        /// <summary>
        /// Unlike the Mode and isMainPageSelection keys, this key has no UniqueID suffix.
        /// </summary>
        public String NodeSelectionName = NodeSelection;
        public String CommonScopeName = CommonScope;

        public SelectionCtrlr(ISelectionView aview, String aUniqueID)
            : base(aview)
        {
            view = aview;
            UniqueID = aUniqueID;
        }

        public void InitController(String aSessionId)
        {
            SessionId = aSessionId;
        }

        /// <summary>
        /// Defaults to "ACTION" and stores that default on the first read. Only "VAACTION" changes
        /// where SelectionList is kept.
        /// </summary>
        public String Mode
        {
            get
            {
                if (Properties["SELECTIONMODE" + UniqueID] == null)
                    Properties["SELECTIONMODE" + UniqueID] = "ACTION";
                return (String)(Properties["SELECTIONMODE" + UniqueID]);
            }
            set
            {
                Properties["SELECTIONMODE" + UniqueID] = value;
            }
        }

        /// <summary>
        /// Defaults to true and stores that default on the first read. When false, SelectionList
        /// neither writes to the cache nor seeds it.
        /// </summary>
        public bool isMainPageSelection
        {
            get
            {
                if (Properties["isMainPageSelection" + UniqueID] == null)
                    Properties["isMainPageSelection" + UniqueID] = true;
                return (bool)(Properties["isMainPageSelection" + UniqueID]);
            }
            set
            {
                Properties["isMainPageSelection" + UniqueID] = value;
            }
        }


        /// <summary>
        /// In "VAACTION" mode the list comes from the cache under the "R" key for this session.
        /// Otherwise it comes from Properties, where it is created empty on the first read, so the
        /// getter does not return null.
        /// </summary>
        public List<PTTreeNode> SelectionList
        {
            get
            {
                if (Mode == "VAACTION")
                {
                    List<PTTreeNode> result = GetSelectionFromCache(SessionId, "R");
                    // A missing cache entry yields a new empty list. It is cached only for the
                    // main page selection, so other pages get a fresh list on every read and their
                    // edits to it are not kept.
                    if (result == null)
                    {
                        result = new List<PTTreeNode>();
                        if (isMainPageSelection)
                        {
                            SaveSelection2Cache(result, SessionId, "R");
                        }
                    }
                    return result;
                }
                else
                {
                    if (Properties[NodeSelectionName] == null)
                    {   
                        Properties[NodeSelectionName] = new List<PTTreeNode>();
                    }
                    return (List<PTTreeNode>)(Properties[NodeSelectionName]);
                }
            }
            // In "VAACTION" mode the value is not put in Properties and goes only to the "R" cache
            // entry. In other modes it is stored in Properties and also cached under "N". A null
            // value is still stored in Properties outside "VAACTION" mode, so the next read
            // recreates an empty list, but null is never cached.
            set
            {
                String SelMode = "N";

                if (Mode == "VAACTION")
                {
                    SelMode = "R";
                }
                else
                {
                    Properties[NodeSelectionName] = value;
                }

                if (isMainPageSelection && value != null)
                {
                    SaveSelection2Cache(value, SessionId, SelMode);
                }
            }
        }

        /// <summary>
        /// Picks a prefix for "R", "N" or "S" and combines it with the session id; any other mode
        /// gets no prefix. SaveSelection2Cache and GetSelectionFromCache both build their key here,
        /// so a save and a read with the same arguments use the same entry.
        /// </summary>
        public static String GetSelKey(String SessionId, String sMode)
        {
            String Pr = "";
            if (sMode == "R")
                Pr = "REPORTSSELECTION" + SessionId;
            else if (sMode == "N")
                Pr = "NAVIGATIONSELECTION" + SessionId;
            else if (sMode == "S")
                Pr = "SUBREPORTSELECTION" + SessionId;
            return Pr + SessionId;
        }

        public static void SaveSelection2Cache(List<PTTreeNode> selection, String SessionId, String sMode)
        {
            xcCache.StoreCacheObject(selection, GetSelKey(SessionId, sMode), CoreCommon.GetUIChacheExpiration());
        }

        /// <summary>
        /// Returns null when nothing is cached under the key.
        /// </summary>
        public static List<PTTreeNode> GetSelectionFromCache(string SessionId, string sMode)
        {
            return (List<PTTreeNode>)xcCache.getStoredCacheObject(GetSelKey(SessionId, sMode), false);
        }

        

      

        

        public PTTreeNode GetSelectionNodeFromReport(String sent)
        {
            // Drops the first 8 characters and the last one of the trimmed text. The length used
            // is taken from the trimmed text as well.
            sent = sent.Trim().Substring(8, sent.Trim().Length - 9);
            // The remaining text is a comma list. parts[0] is the node type, parts[1] an
            // identifier, parts[2] the parent when present, and the last part the farm id.
            String[] parts = sent.Split(',');
            String type = parts[0];
            String parent = null;
            int partCount = parts.Length;
            if (partCount >= 3)
            {
                parent = parts[2];
            }
            String FarmId = parts[parts.Length - 1];
            
            // A reference too short to carry a farm id uses the local farm instead. The limits are
            // fewer than 3 parts for SITE, fewer than 4 for WEB and fewer than 5 for other types.
            // For example, "WEB,x,y" has 3 parts, so FarmId comes from SPAccessC.GetFarmId rather
            // than being "y".
            if (((type == "SITE") && (partCount < 3)) ||
                ((type == "WEB") && (partCount < 4)) ||
                ((type != "SITE") && (type != "WEB") && (partCount < 5)))
            {
                FarmId = SPAccessC.GetFarmId().ToString();
            }

            int spid = 0;
            if (type != "SITE" && type != "WEB" && type != "LIST" && parts[0] != "LIST")
            {
                Int32.TryParse(parts[3], out spid);
            }
            PTTreeNode node = null;
            // SITE and WEB pass parts[1] as both the identifier and the name. A LIST on another
            // farm uses parts[3] as its identifier, while a LIST on the home farm is built from
            // all the parts. Any other type returns null.
            if (type == "SITE" || type == "WEB")
            {
                node = SelectionCommonA.GetSelectionNodeMF(FarmId, parts[0], parts[1], parent, parts[1]);
            }
            else if (type == "LIST" && SPAccessA.IsHomeFarm(FarmId) == false)
            {
                node = SelectionCommonA.GetSelectionNodeMF(FarmId, parts[0], parts[3], parent, parts[1]);
            }
            else if (type == "LIST")
            {
                node = SelectionCommonA.GetSelectionListNode(parts, parent);
            }



            return node;
        }


        /// <summary>
        /// Returns one message for each problem found; an empty list means the name and selection
        /// passed. The duplicate check runs only when the first two checks passed. A row with the
        /// same name counts only if its CPUniqueKey differs, so re-saving an item under its own
        /// name is allowed.
        /// </summary>
        public List<String> ValidateSaveSelection(string ListItemName, List<PTTreeNode> Selection, string ListItemDescription, bool PrivatePermissions, string UniqueKey)
        {
            List<String> result = new List<string>();
                if (Selection.Count == 0)
                {
                    result.Add(xcAdminResources.YourSelectionIsNotValid);
                }

                if (ListItemName.Trim() == "")
                {
                    result.Add(xcAdminResources.NothingSelectedInNameListSettings);
                }

                if (result.Count == 0 &&
                (from DataRow row in GetSavedSelectionList().Rows.Cast<DataRow>()
                                where row["SelectionName"].ToString() == ListItemName && 
                                row["CPUniqueKey"].ToString()!=UniqueKey
                                select row).Count() > 0)
                {
                    result.Add(Belvovan.CommonCore.xcAdminResources.DuplicateSaveSelection);
                }

            return result;
        }

        /// <summary>
        /// Returns false if any step throws or if removing the old item fails, and true otherwise.
        /// An empty key means a new item, which gets a new Guid as its key.
        /// </summary>
        public bool SaveSelectionToSPList(string ListItemName, List<PTTreeNode> Selection, string ListItemDescription, bool PrivatePermissions, string user, String CPUniqueKey)
        {
            try
            {
                bool CreateNewCustomCPList = true;
                
                //If the Edit button was pressed, we need to check if the item
                //edited was set to public or private before, but not after. 
                //If there was a change, we need to create a new list, with the
                //right permissions
                if (!string.IsNullOrEmpty(CPUniqueKey))
                {
                    PropertyDict SelectionItem = ListItemsCommonA.GetSavedSelectionItem(CPUniqueKey);
                    bool isPublicSelection = false;

                    bool.TryParse(SelectionItem["PublicSelection"].ToString(), out isPublicSelection);


                    // The stored public flag being equal to PrivatePermissions means the
                    // visibility changes; for example, stored public (true) and now private
                    // (true). In that case the old item is deleted and recreated under the same
                    // key with the new permissions. If the visibility is unchanged, the item is
                    // updated in place.
                    if (isPublicSelection == PrivatePermissions)
                    {
                        if (!DeleteSavedSelection(CPUniqueKey))
                            return false;
                    }
                    else
                        CreateNewCustomCPList = false;
                }

                string SelectionXml = SelectionCommonA.SerializeSelection(Selection);
                if (CreateNewCustomCPList)
                {

                    String UniqueIdString = string.IsNullOrEmpty(CPUniqueKey) ? Guid.NewGuid().ToString() : CPUniqueKey;

                    // Uses the layout without ScopeName. Its column names are the ones
                    // ValidateSaveSelection reads from the saved list.
                    DataTable tbl = GetSavedSelectionsTableLayout(false);

                    DataRow row = tbl.NewRow();
                    row["SelectionName"] = ListItemName;
                    row["Description"] = ListItemDescription;
                    row["SelectionXML"] = SelectionXml;
                    // PublicSelection is stored as the inverse of PrivatePermissions, which is why
                    // the comparison above treats equal values as a change.
                    row["PublicSelection"] = !PrivatePermissions;
                    row["CPUniqueKey"] = UniqueIdString;
                    tbl.Rows.Add(row);

                    ListItemsCommonA.CreateCustomCPList("Saved Selections", tbl, false, UniqueIdString, user, PrivatePermissions);
                }
                else
                {
                    ListItemsCommonA.UpdateSavedSelectionItem(CPUniqueKey, ListItemName, ListItemDescription, SelectionXml);
                }

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool DeleteSavedSelection(String itemkey)
        {
            return ListItemsCommonA.DeleteSavedSelectionItem(itemkey);
        }

        public DataTable GetSavedSelectionList()
        {
            return ListItemsCommonA.GetSavedSelectionsDataTable();
        }

        /// <summary>
        /// bAddScopeName adds a sixth column, ScopeName.
        /// </summary>
        public DataTable GetSavedSelectionsTableLayout(bool bAddScopeName)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("SelectionName", typeof(String));
            tbl.Columns.Add("Description", typeof(String));
            tbl.Columns.Add("SelectionXML", typeof(object));
            tbl.Columns.Add("PublicSelection", typeof(bool));
            tbl.Columns.Add("CPUniqueKey", typeof(String));
            if (bAddScopeName)
                tbl.Columns.Add("ScopeName", typeof(String));
            return tbl;
        }

        public List<PTTreeNode> DeserializeSaveSelectionXml(String xml)
        {
            return SelectionCommonA.DeserializeSelection(xml);
        }

	}
}
