/*
 * Lets a user pick items from one SharePoint list or library and hands the picked set back to the
 * window that opened the page. The folder tree (xcTree) decides which folder the Telerik grid
 * (RadGrid1) shows. populateGrid loads each folder's rows, caches them by folder GUID, and
 * rebuilds the grid columns whenever the view changes. The selection lives in intItemIds, which
 * maps each picked item ID to the parent folder IDs of the tree node that was current when it was
 * added; grid events keep it in step with the row checkboxes. Conflicting picks raise a client
 * confirm, whose answer comes back through RadAjaxManager1_AjaxRequest, and Apply stores the set
 * for the session before closing.
 */
using System;
using System.ComponentModel;
using System.Data;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Telerik.Web.UI;

using galsaRio.Logic;
using xcAdmin.Logic;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using System.Text;

namespace xcAdmin
{
    public partial class ListItemsPicker : Belvovan.Lib.xcPage
    {
        /// <summary>
        /// Rows of the folder currently shown. populateGrid and RadGrid1_NeedDataSource reassign
        /// it, and RadGrid1_ItemEvent reads its row count for the pager.
        /// </summary>
        public DataView dt;
        /// <summary>
        /// Static, so a single value is shared by every request in the application domain rather
        /// than held per page instance.
        /// </summary>
        public static string cacheID;
        /// <summary>
        /// Query built by the last tree click or expand. ShowItemswithUniquePermissions reuses it,
        /// or creates one when it is still null in this request.
        /// </summary>
        private IxcCPQuery spQuery;
        public bool ControlsDeserialized
        {
            get
            {
                if (this.ViewState["ControlsDeserialized"] == null)
                    this.ViewState["ControlsDeserialized"] = false;
                return (bool)this.ViewState["ControlsDeserialized"];
            }

            set
            {
                this.ViewState["ControlsDeserialized"] = value;
            }
        }
        /// <summary>
        /// Folder whose contents the grid shows; getSPFolder sets it. When it reads null,
        /// MakeSureSelectedFolderIsNotNull rebuilds it from the tree's selected node.
        /// </summary>
        public IxcCPFolder SelectedFolder
        {
            get { return (IxcCPFolder)Properties["SelectedFolder"]; }
            set { Properties["SelectedFolder"] = value; }
        }

        /// <summary>
        /// Holds a PTTreeNode in ViewState under its own key. The selection logic in this class
        /// reads xcTree.SelectedNode directly.
        /// </summary>
        public PTTreeNode SelectedNode
        {
            get
            {
                if (this.ViewState["SelectedNode"] != null)
                    return (PTTreeNode)(this.ViewState["SelectedNode"]);
                return null;
            }
            set
            {
                this.ViewState["SelectedNode"] = value;
            }
        }
        public string CurrentUser
        {
            get
            {
                if (this.ViewState["CurrentUser"] != null)
                    return (string)(this.ViewState["CurrentUser"]);
                return null;
            }
            set
            {
                this.ViewState["CurrentUser"] = value;
            }
        }
        /// <summary>
        /// The site, web and list GUIDs come from the query string on the first request and are
        /// kept in ViewState across postbacks. Guid.Empty means not set, and Page_Load stops early
        /// when WebGuid is empty.
        /// </summary>
        public System.Guid SiteGuid
        {
            get
            {
                if (this.ViewState["SiteGuid"] != null)
                    return (System.Guid)(this.ViewState["SiteGuid"]);
                return System.Guid.Empty;
            }
            set
            {
                this.ViewState["SiteGuid"] = value;
            }
        }
        public System.Guid WebGuid
        {
            get
            {
                if (this.ViewState["WebGuid"] != null)
                    return (System.Guid)(this.ViewState["WebGuid"]);
                return System.Guid.Empty;
            }
            set
            {
                this.ViewState["WebGuid"] = value;
            }
        }
        public System.Guid ListGuid
        {
            get
            {
                if (this.ViewState["ListGuid"] != null)
                    return (System.Guid)(this.ViewState["ListGuid"]);
                return System.Guid.Empty;
            }
            set
            {
                this.ViewState["ListGuid"] = value;
            }
        }
        public List<GridColumns> ColumnNames
        {
            get
            {
                if (this.ViewState["ColumnNames"] != null)
                    return (List<GridColumns>)(this.ViewState["ColumnNames"]);
                return null;
            }
            set
            {
                this.ViewState["ColumnNames"] = value;
            }
        }
        public string PreviousView
        {
            get
            {
                if (this.ViewState["PreviousView"] != null)
                    return (string)(this.ViewState["PreviousView"]);
                return null;
            }
            set
            {
                this.ViewState["PreviousView"] = value;
            }
        }
        /// <summary>
        /// Resolves the list lazily from the three GUIDs inside an elevated block when Properties
        /// holds none, then writes the result back through the setter so later reads reuse it. If
        /// the lookup returns null, null is stored and the lookup runs again on the next read.
        /// </summary>
        public IxcCPList ParentList
        {
            get
            {
                IxcCPList list = (IxcCPList)Properties["ParentList"];
                if (list == null)
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        list = ListItemsCommon.GetXcList(this.SiteGuid,this.WebGuid,this.ListGuid);

                    });
                }
                this.ParentList = list;                
                return list;

            }
            set
            {
                Properties["ParentList"] = value;
            }
        }

        /// <summary>
        /// The picked set. Each key is an item ID; each value is the list of parent folder IDs
        /// recorded for that item when it was added. The getter creates an empty dictionary on
        /// first read, so callers never get null from it. Its Count feeds lblTotalCount, and an
        /// empty dictionary makes Apply refuse to close.
        /// </summary>
        public Dictionary<int, List<int>> intItemIds
        {
            get
            {
                if (this.ViewState["intItemIds"] == null)
                    this.ViewState["intItemIds"] = new Dictionary<int, List<int>>();
                return (Dictionary<int, List<int>>)this.ViewState["intItemIds"];
            }

            set
            {
                this.ViewState["intItemIds"] = value;
            }
        }
        /// <summary>
        /// IDs of folder items whose include-all-subfolders box is ticked.
        /// areFolderChildrenIncluded and DisplayOneImage read it, and Apply passes it to
        /// StoreItemsChosen alongside intItemIds.
        /// </summary>
        public List<int> FoldersWithAllChildren
        {
            get
            {
                if (Properties["FoldersWithAllChildren"] == null)
                    Properties["FoldersWithAllChildren"] = new List<int>();
                return (List<int>)Properties["FoldersWithAllChildren"];
            }
            set
            {
                Properties["FoldersWithAllChildren"] = value;
            }
        }

        /// <summary>
        /// Item ID that the pending confirm dialog is about. -1 means none, and
        /// UpdateSelectionByConfimation then falls back to the first selected grid row.
        /// </summary>
        public int ConfirmationId
        {
            get
            {
                if (this.ViewState["ConfirmationId"] == null)
                    this.ViewState["ConfirmationId"] = -1;
                return (int)this.ViewState["ConfirmationId"];
            }

            set
            {
                this.ViewState["ConfirmationId"] = value;
            }
        }

        /// <summary>
        /// True when the pending confirm came from ticking a folder's include-children box rather
        /// than from a row click. RadAjaxManager1_AjaxRequest resets it after the answer is
        /// handled.
        /// </summary>
        public bool ConfirmationInclude
        {
            get
            {
                if (this.ViewState["ConfirmationInclude"] == null)
                    this.ViewState["ConfirmationInclude"] = false;
                return (bool)this.ViewState["ConfirmationInclude"];
            }

            set
            {
                this.ViewState["ConfirmationInclude"] = value;
            }
        }

        /// <summary>
        /// Cell index of the ID value in a grid row, read by GetItemId. The default of 4 fits the
        /// layout where the include-children template column comes before the select column.
        /// populateGrid lowers it to 3 when that column is dropped, and Page_Load does the same on
        /// every copy/move postback.
        /// </summary>
        public int IDFIELDINDEX
        {
            get
            {
                if (Properties["IDFIELDINDEX"] == null)
                    Properties["IDFIELDINDEX"] = 4;
                return (int)Properties["IDFIELDINDEX"];
            }

            set
            {
                Properties["IDFIELDINDEX"] = value;
            }
        }

        /// <summary>
        /// Column objects that populateGrid creates, in display order. On each postback Page_Load
        /// clears RadGrid1.Columns and re-adds these, so the columns created in code exist again
        /// before events fire.
        /// </summary>
        public List<GridColumn> GridColumns
        {
            get
            {
                if (Properties["GridColumns"] == null)
                    Properties["GridColumns"] = new List<GridColumn>();
                return (List<GridColumn>)Properties["GridColumns"];
            }

            set
            {
                Properties["GridColumns"] = value;
            }
        }

        public const int INCLUDEFIELDINDEX = 2;

        /// <summary>
        /// Rows for every picked item, loaded by ShowOnlySelectedItems. RadGrid1_NeedDataSource
        /// binds it while show-all-selected is checked.
        /// </summary>
        public DataTable dtSelected
        {
            get
            {
                return (DataTable)Properties["dtSelected"];
            }

            set
            {
                Properties["dtSelected"] = value;
            }
        }

        /// <summary>
        /// Schema-only clone of the first bound data source, taken in populateGridInitial.
        /// populateGrid binds it as an empty view when a postback load returns nothing.
        /// </summary>
        public DataTable dtEmpty
        {
            get
            {
                return (DataTable)Properties["dtEmpty"];
            }

            set
            {
                Properties["dtEmpty"] = value;
            }
        }
        /// <summary>
        /// The mode letters come from the MODE query value. Page_Load turns policy mode into
        /// general mode after locking the list checkbox, so later code only tests GENERAL_MODE and
        /// COPY_MOVE_MODE.
        /// </summary>
        public const string GENERAL_MODE = "G";
        public const string COPY_MOVE_MODE = "M";
        public const string POLICY_MODE = "P";        
        

        /// <summary>
        /// Returns GENERAL_MODE whenever the stored value is null. A request without MODE stores
        /// null in Page_Load and therefore behaves as general mode.
        /// </summary>
        public string Mode
        {
            get
            {
                if (Properties["Mode"] == null)
                    Properties["Mode"] = GENERAL_MODE;
                return (string)Properties["Mode"];
            }

            set
            {
                Properties["Mode"] = value;
            }
        }

        /// <summary>
        /// Set only in general mode, from the user's business-administrator flag. When false,
        /// AdjustSecurity reverts impersonation. Its string form goes to GetDataTable and to the
        /// grid's checkSecurity attribute.
        /// </summary>
        public bool checkSecurity
        {
            get
            {
                if (Properties["checkSecurity"] == null)
                    Properties["checkSecurity"] = false;
                return (bool)Properties["checkSecurity"];
            }
            set
            {
                Properties["checkSecurity"] = value;
            }
        }

        /// <summary>
        /// Looks a column up by internal name. ID is asked for as "Id" when the English name of the
        /// root web's language culture starts with "Dutch", and as "ID" otherwise. Any exception,
        /// including one for a missing field, is logged at verbose level and returned as null.
        /// </summary>
        protected IxcCPField GetFieldByInternalName(IxcCPList list, string colName)
        {
            IxcCPField field = null;
            try
            {
                if (colName.ToUpper() == "ID")
                {
                    if (new System.Globalization.CultureInfo((int)list.ParentWeb.Site.RootWeb.Language).EnglishName.StartsWith("Dutch"))
                    {
                        field = list.Fields.GetFieldByInternalName("Id");
                    }
                    else
                    {
                        field = list.Fields.GetFieldByInternalName("ID");
                    }
                }
                else
                {
                    field = list.Fields.GetFieldByInternalName(colName);
                }
            }
            catch (Exception exc)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, exc.ToString() + " Could not col " + colName + "by GetFieldByInternalName", Traverse.ListsProcessingSwitch);
                field = null;
            }
            return field;
        }

        /// <summary>
        /// Uses the same ID handling through the field indexer. Other names are read only when
        /// ContainsField reports them, so an unknown name gives null without an exception.
        /// </summary>
        protected IxcCPField GetFieldByCollectionName(IxcCPList list, string colName)
        {
            IxcCPField field = null;
            try
            {
                if (colName.ToUpper() == "ID")
                {
                    if (new System.Globalization.CultureInfo((int)list.ParentWeb.Site.RootWeb.Language).EnglishName.StartsWith("Dutch"))
                    {
                        field = list.Fields["Id"];
                    }
                    else
                    {
                        field = list.Fields["ID"];
                    }
                }
                else if (list.Fields.ContainsField(colName))
                {
                    field = list.Fields[colName];
                }
            }
            catch (Exception exc)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, exc.ToString() + " Could not col " + colName + "by GetFieldByCollectionName", Traverse.ListsProcessingSwitch);
                field = null;
            }
            return field;
        }

        /// <summary>
        /// Tries the internal-name lookup first and falls back to the collection lookup, so a field
        /// found by either route is returned. Null means neither lookup found it.
        /// </summary>
        protected IxcCPField GetFieldForList(IxcCPList list, string colName) 
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting col field: " + colName, Traverse.ListsProcessingSwitch);
            IxcCPField field = GetFieldByInternalName(list, colName);
            if (field == null)
                field = GetFieldByCollectionName(list, colName);
            return field;
        }

        /// <summary>
        /// Builds ColumnNames from the current view's fields and skips names that neither lookup
        /// resolves. The ID column is always placed at the front, and a hidden IsFolder text column
        /// is added for DisplayOneImage to read.
        /// </summary>
        protected void populateColumnNames(IxcCPList list)
        {
            List<GridColumns> arr = new List<GridColumns>();

            foreach (string colName in GetView(list).ViewFields)
            {                
                IxcCPField field = GetFieldForList(list, colName);
                if (field != null)
                {
                    GridColumns information = new GridColumns();
                    information.ColumnName = colName;
                    // With SPAccessC.isOnline, LinkFilename, Editor and Author are stored as Name,
                    // Modified_By and Created_By. populateGrid matches these names against the
                    // data table's columns, so a name missing there produces no grid column.
                    if (SPAccessC.isOnline)
                    {
                        if (colName == "LinkFilename")
                        {
                            information.ColumnName = "Name";
                        }
                        else if (colName == "Editor")
                        {
                            information.ColumnName = "Modified_By";
                        }
                        else if (colName == "Author")
                        {
                            information.ColumnName = "Created_By";
                        }
                    }
                    information.ColumnType = field.FieldType;
                    if (colName.ToLower() == "id")
                        arr.Insert(0, information);
                    else
                        arr.Add(information);
                }
            }
            // LinkTitle is renamed to Title only when the view has no separate Title entry, so two
            // columns never end up with the same name.
            if (arr.Exists(c => c.ColumnName.ToLower() == "linktitle"))
            {
                if (!arr.Exists(c => c.ColumnName.ToLower() == "title"))
                    arr.Find(c => c.ColumnName.ToLower() == "linktitle").ColumnName = "Title";
            }
            
            // Make sure ID field is in list.
            IxcCPField idField = GetFieldForList(list, "ID");
            // If the view leaves out ID, the list's ID field is inserted at position 0 under its
            // internal name, so GetItemId has an ID cell to read whenever the field exists.
            if (idField != null)
            {
                if (!arr.Exists(s => s.ColumnName.ToLower() == "id"))
                {
                    GridColumns information = new GridColumns();
                    information.ColumnName = idField.InternalName;
                    information.ColumnType = idField.FieldType;
                    arr.Insert(0, information);
                }
            }
            //Add Hidden IsFolder field
            GridColumns isFolderColumn = new GridColumns();
            isFolderColumn.ColumnName = "IsFolder";
            isFolderColumn.ColumnType = SPFieldType.Text;
            // IsFolder goes before the last two entries, or at the end when exactly two exist.
            // Example: with ID, Title, Modified, Editor and Created (5 entries) the position is 3,
            // which gives ID, Title, Modified, IsFolder, Editor, Created. With ID and Title (2
            // entries) it lands at index 2, after both.
            int position = ((arr.Count - 2) == 0) ? arr.Count : arr.Count - 2;
            arr.Insert(position, isFolderColumn);
            ColumnNames = arr;
        }

        /// <summary>
        /// Row count captured by RadGrid1_ItemEvent for the pager. Page_PreRender copies it to
        /// VirtualItemCount when it is above zero and then resets it to 0.
        /// </summary>
        public int TotalListItemCount
        {
            get
            {
                if (this.ViewState["TotalListItemCount"] == null)
                    return 0;
                else
                    return (int)this.ViewState["TotalListItemCount"];
            }
            set
            {
                this.ViewState["TotalListItemCount"] = value;
            }
        }

        /// <summary>
        /// The checkbox sits two levels below its grid item, so Parent.Parent is the row whose
        /// Selected flag follows the box.
        /// </summary>
        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
        
            ((checkBox.Parent.Parent) as GridItem).Selected = checkBox.Checked;
        }
        /// <summary>
        /// Binds the list's root folder. On the first request it also restores any selection saved
        /// for this session: ConvertFromSelection rebuilds intItemIds and FoldersWithAllChildren
        /// from the tree, and the grid switches to show-all-selected.
        /// </summary>
        protected IxcCPList populateGridInitial()
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Start of Initial Population of Picker Grid ", new TraceSwitch("SiteActions", "Site Actions Timing switch"));
            IxcCPList list = ParentList;
            IxcCPQuery query = SPAccessC.GetQuery();
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                if (list != null)
                {
                    query.Folder = list.RootFolder;
                    list = populateGrid(query);

                    if (!Page.IsPostBack)
                    {
                        List<PTTreeNode> storedSelection = ListItemsCommonA.GetSelectionOnly(this.SessionId);
                        if (storedSelection != null && storedSelection.Count > 0)
                        {
                            List<int> toAddFolders = null;
                            intItemIds = ListItemsCommonA.ConvertFromSelection(storedSelection, out toAddFolders, this.xcTree);
                            FoldersWithAllChildren = toAddFolders;
                            chckShowAllSelected.Checked = true;
                            ShowAllSelected(true);
                        }
                        UpdateTotals();
                    }
                }
            });
            // The rebind is skipped on the first request while a restored selection is showing, so
            // the dtSelected binding made by ShowAllSelected is not replaced with folder rows.
            if (Page.IsPostBack || !chckShowAllSelected.Checked)
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    RadGrid1.Rebind();
                });
            }
            updGrid.Update();
            // The clone keeps the columns but no rows. populateGrid binds it when a later postback
            // load returns null.
            if (RadGrid1.DataSource != null)
            {
                if (RadGrid1.DataSource is DataView)
                    dtEmpty = ((DataView)RadGrid1.DataSource).Table.Clone();
                else if (RadGrid1.DataSource is DataTable)
                    dtEmpty = ((DataTable)RadGrid1.DataSource).Clone();
            }
            
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "End of Initial Population of Picker Grid ", new TraceSwitch("SiteActions", "Site Actions Timing switch"));
            return list;
        }

        /// <summary>
        /// Binds the rows of Query.Folder and returns the list that GetDataTable resolved. Rows are
        /// cached per folder UniqueId in Properties. The list is queried again when nothing is
        /// cached or the view differs from PreviousView, and a view change also rebuilds every grid
        /// column.
        /// </summary>
        protected IxcCPList populateGrid(IxcCPQuery Query)
        {
            MyCustomFilteringColumnCS filteringColumn = new MyCustomFilteringColumnCS();
            string id = string.Empty;
            if (Query.Folder != null)
            {
                id = Query.Folder.UniqueId.ToString();
                if (id != string.Empty)
                {
                    dt = GetItems(id);
                }
            }
            string currentView = GetViewName();
            // Example: going back to a folder already visited with the same view reuses its cached
            // DataView, while switching views forces a fresh GetDataTable even for folders already
            // cached.
            if (dt == null || this.PreviousView != currentView)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Call to Populate DataView for current view: " + currentView + " and security check of " + checkSecurity.ToString(), new TraceSwitch("SiteActions", "Site Actions Timing switch"));
                dt = filteringColumn.GetDataTable(Query, SiteGuid, WebGuid, ListGuid, "", currentView, checkSecurity.ToString());
                // A postback that loads nothing still binds an empty table with the right columns,
                // unless selected items are being shown.
                if (dt == null && Page.IsPostBack && !chckShowAllSelected.Checked)
                    dt = dtEmpty.AsDataView();
                // A null on the first request means there is nothing to pick. Every control is
                // disabled and the window closes itself after 5000 ms.
                if (dt == null)
                {
                    if (!Page.IsPostBack)
                    {
                        btnApply.Visible = false;
                        btnCancel.Visible = false;
                        btnReset.Visible = false;
                        chckShowAllSelected.Enabled = false;
                        cbShowUniqueOnly.Enabled = false;
                        chckList.Enabled = false;
                        xcTree.Enabled = false;
                        RadGrid1.Enabled = false;
                        ddViews.Enabled = false;
                        btnUpdTotal.Enabled = false;
                        string closeCode = @"setTimeout('window.close();',5000);";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "returntoparent", closeCode, true);
                    }
                    // The no-valid-selection message appears only for an empty list or while
                    // show-all-selected is checked.
                    if (ParentList.ItemCount == 0 || chckShowAllSelected.Checked)
                    {
                        MenuCommon.ShowMessage(btnApply, "", xcAdminResources.NOVALIDSELECTION, updButtons);
                    }
                    return filteringColumn.List;
                }
                if (PreviousView != currentView)
                {
                    GridTemplateColumn checkColumn = null;                    
                    // isPlain means general mode and the data has an icon column. In that case the
                    // existing first column, the include-children checkbox template, is kept and
                    // the ID cell stays at index 4; otherwise IDFIELDINDEX becomes 3.
                    bool isPlain = (Mode == GENERAL_MODE && (dt.Table.Columns.Contains("DocIcon") || dt.Table.Columns.Contains("TypeImage")));
                    if (isPlain)
                        checkColumn = (GridTemplateColumn)RadGrid1.Columns[0];
                    else
                        IDFIELDINDEX = 3;
                    RadGrid1.Columns.Clear();
                    GridColumns.Clear();
                    if (isPlain)
                    {
                        RadGrid1.Columns.Add(checkColumn);
                        checkColumn.HeaderText = xcAdminResources.AllChildren;
                        checkColumn.AllowFiltering = false;
                        GridColumns.Add(checkColumn);
                    }
                    // The client selection column always comes right after the optional template
                    // column, ahead of the data columns.
                    GridClientSelectColumn checkcolumn = new GridClientSelectColumn();
                    RadGrid1.Columns.Add(checkcolumn);
                    GridColumns.Add(checkcolumn);

                    // Adds one sortable, filterable column for each ColumnNames entry found in the
                    // data table. HasUniqueRoleAssignments is used only as a row filter and never
                    // shown.
                    foreach (GridColumns an in ColumnNames)
                    {
                        if (an.ColumnName != "HasUniqueRoleAssignments")
                        {
                            DataColumn col = dt.Table.Columns[an.ColumnName];                            
                            if (col != null)
                            {
                                MyCustomFilteringColumnCS columnsCS = new MyCustomFilteringColumnCS();
                                RadGrid1.Columns.Add(columnsCS);
                                columnsCS.DataType = col.DataType;
                                columnsCS.DataField = col.ColumnName;
                                columnsCS.SortExpression = columnsCS.DataField;
                                columnsCS.UniqueName = col.ColumnName;
                                columnsCS.HeaderText = col.Caption;
                                columnsCS.AllowSorting = true;
                                columnsCS.AllowFiltering = true;
                                // Icon columns hold the images added by DisplayImages, so sorting
                                // and filtering are turned off for them.
                                if (col.ColumnName == "DocIcon" || col.ColumnName == "TypeImage")
                                {
                                    columnsCS.AllowSorting = false;
                                    columnsCS.AllowFiltering = false;
                                    if (SPAccessC.isClientOM)
                                        columnsCS.HeaderText = "Type";
                                }
                                // IsFolder stays in the row cells, where DisplayOneImage reads "1"
                                // for folders, but is not displayed.
                                if (col.ColumnName == "IsFolder")
                                {
                                    columnsCS.Display = false;
                                }
                                // DateTime columns get no filter box.
                                if (columnsCS.DataType == System.Type.GetType("System.DateTime"))
                                {
                                    columnsCS.AllowFiltering = false;
                                }
                                GridColumns.Add(columnsCS);
                            }
                        }
                    }

                    // The hidden ItemPath column is always last. ShowAllSelected toggles the
                    // visibility of the last column, and RadGrid1_ItemDataBound writes folder
                    // paths into the last cell.
                    MyCustomFilteringColumnCS itemPathColumn = new MyCustomFilteringColumnCS();
                    RadGrid1.Columns.Add(itemPathColumn);
                    itemPathColumn.DataType = typeof(string);
                    itemPathColumn.UniqueName = "ItemPath";
                    itemPathColumn.HeaderText = xcAdminResources.FolderPath;
                    itemPathColumn.AllowSorting = false;
                    itemPathColumn.AllowFiltering = false;
                    itemPathColumn.Visible = false;
                    GridColumns.Add(itemPathColumn);                    
                }
                // A fresh load replaces the folder's cache entry. When the folder is null or has
                // no ID, nothing is cached.
                if (!string.IsNullOrEmpty(id))
                {
                    RemoveItems(id);
                    StoreItems(dt, id);
                }
            }


            // The filter string "HasUniqueRoleAssignments" keeps only rows where that column is
            // true. It is applied on every call, to cached and fresh views alike.
            if (this.cbShowUniqueOnly.Checked)
            {
                dt.RowFilter = "HasUniqueRoleAssignments";
            }
            else
            {
                dt.RowFilter = "";
            }

            RadGrid1.DataSource = dt;
            RadGrid1.MasterTableView.EnableColumnsViewState = true;

            // Recorded after binding so the next call can detect a view change and rebuild the
            // columns.
            this.PreviousView = currentView;

            return filteringColumn.List;
        }

        /// <summary>
        /// Returns the selected view value and forces the first entry when nothing is selected.
        /// Returns an empty string when the dropdown has no items.
        /// </summary>
        private string GetViewName()
        {
            string viewName = "";
            if (ddViews.Items.Count > 0)
            {
                if (ddViews.SelectedIndex <= 0)
                {
                    ddViews.SelectedIndex = 0;
                }
                viewName = ddViews.SelectedValue;
            }
            return viewName;
        }

        /// <summary>
        /// Rebuilds SelectedFolder through getSPFolder from the tree's selected node when none is
        /// stored. With no selected node it stays null.
        /// </summary>
        private void MakeSureSelectedFolderIsNotNull()
        {
            if (SelectedFolder == null)
            {
                IxcCPList parentList = ListItemsCommon.GetXcList(this.SiteGuid, this.WebGuid, this.ListGuid);
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    if (xcTree.SelectedNode != null)
                    {
                        using (IxcCPWeb web = SPAccessA.GetWeb(SiteGuid, WebGuid))
                        {
                            this.getSPFolder(parentList.RootFolder, xcTree.SelectedNode.Value, web);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// With nothing picked, it turns show-all-selected back off, rebinds the folder view and
        /// shows a message. Otherwise it loads every picked ID in the current view into dtSelected
        /// through GetListItems and binds that table directly.
        /// </summary>
        protected void ShowOnlySelectedItems()
        {
            string ViewName = GetViewName();

            MyCustomFilteringColumnCS filteringColumn = new MyCustomFilteringColumnCS();
            if (intItemIds.Count == 0)
            {
                chckShowAllSelected.Checked = false;
                cbShowUniqueOnly.Checked = false;
                cbShowUniqueOnly.Visible = true;
                updUpper.Update();
                RadGrid1.Rebind();
                MenuCommon.ShowMessage(btnApply, "", xcAdminResources.NOVALIDSELECTION, updButtons);
            }
            else
            {
                List<int> ids = new List<int>();
                ids.AddRange(intItemIds.Keys);

                AdjustSecurity();

                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    dtSelected = ListItemsCommon.GetListItems(ids, this.ParentList, ViewName, 50, null);
                });
                RadGrid1.DataSource = dtSelected;
                RadGrid1.DataBind();
                updGrid.Update();
            }
        }

        /// <summary>
        /// When checkSecurity is false, WindowsIdentity.Impersonate(IntPtr.Zero) reverts the thread
        /// to the process identity before the list reads that follow.
        /// </summary>
        private void AdjustSecurity()
        {
            if (!checkSecurity)
            {
                System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero);
            }
        }
        /// <summary>
        /// A page change syncs the checkboxes of the page being left, except in show-all-selected
        /// mode, where rows come from dtSelected.
        /// </summary>
        protected void RadGrid1_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            if (!chckShowAllSelected.Checked)
            {
                UpdateSelectedFull();
            }
        }

        protected void RadGrid1_SortCommand(object source, GridSortCommandEventArgs e)
        {
            string expression = e.SortExpression;
        }

        /// <summary>
        /// Folds the current page's checkbox states into intItemIds, tagging new picks with the
        /// tree node's parent folders, then refreshes the total. It is called before anything that
        /// changes which rows the grid shows, so picks on the visible page are not lost.
        /// </summary>
        private void UpdateSelectedFull()
        {
            List<int> parentFoldersList = GetParentFoldersList();
            UpdateSelectionFromGridPage(parentFoldersList, RadGrid1);
            UpdateTotals();

        }

        /// <summary>
        /// Binds the cached rows of SelectedFolder and never queries the list here. When the folder
        /// has no cache entry, dt is null and the earlier data source stays. In show-all-selected
        /// mode dtSelected is bound instead.
        /// </summary>
        protected void RadGrid1_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            this.MakeSureSelectedFolderIsNotNull();

            if (!(chckShowAllSelected.Checked))
            {
                IxcCPQuery spQuery = SPAccessC.GetQuery();
                spQuery.Folder = SelectedFolder;
                MyCustomFilteringColumnCS filteringColumn = new MyCustomFilteringColumnCS();
                string id = "";
                if (spQuery.Folder != null)
                {
                    id = spQuery.Folder.UniqueId.ToString();
                }

                dt = GetItems(id);

                if (dt != null)
                {
                    if (this.cbShowUniqueOnly.Checked)
                    {
                        dt.RowFilter = "HasUniqueRoleAssignments";
                    }
                    else
                    {
                        dt.RowFilter = "";
                    }
                    RadGrid1.DataSource = dt;
                }
            }
            else
            {
                RadGrid1.DataSource = dtSelected;
            }
            updGrid.Update();
            UpdateTotals();

            

        }

        /// <summary>
        /// Creates the custom column type when the grid rebuilds columns from state.
        /// </summary>
        protected void RadGrid1_ColumnCreating(object sender, GridColumnCreatingEventArgs e)
        {
            if (e.ColumnType == (typeof(MyCustomFilteringColumnCS)).Name)
            {
                e.Column = new MyCustomFilteringColumnCS();
            }
        }

        /// <summary>
        /// When every row on the page is selected, or none is, the whole selection is cleared
        /// first, including items from other folders. Selected rows are then added and unselected
        /// ones removed.
        /// </summary>
        protected void RefreshSelection()
        {
            if (RadGrid1.SelectedItems.Count == RadGrid1.Items.Count || RadGrid1.SelectedItems.Count == 0)
            {
                intItemIds.Clear();
            }

            foreach (GridDataItem uSelectedRow in RadGrid1.Items)
            {
                int id = GetItemId(uSelectedRow);
                if (uSelectedRow.Selected)
                {
                    AddItemWithParents(id);
                }
                else if (intItemIds.Keys.Contains(id))
                {
                    intItemIds.Remove(id);
                }
            }
        }

        /// <summary>
        /// IDs already present keep their original parent list; only new IDs are added.
        /// </summary>
        private void AddItemWithParents(int id)
        {
            List<int> parentFolders = GetParentFoldersList();
            if (!intItemIds.Keys.Contains(id))
            {
                intItemIds.Add(id, parentFolders);
            }
        }

        /// <summary>
        /// Empty or non-numeric cell text gives 0.
        /// </summary>
        private int GetItemId(GridDataItem dataItem)
        {
            int id;
            int.TryParse(dataItem.Cells[IDFIELDINDEX].Text, out id);
            return id;

        }

        /// <summary>
        /// Resets every column's filter function and value and the table's filter expression, then
        /// rebinds.
        /// </summary>
        protected void clearFilters()
        {
            foreach (GridColumn column in RadGrid1.MasterTableView.Columns)
            {
                column.CurrentFilterFunction = GridKnownFunction.NoFilter;
                column.CurrentFilterValue = string.Empty;
            }
            RadGrid1.MasterTableView.FilterExpression = string.Empty;
            RadGrid1.MasterTableView.Rebind();
        }

        /// <summary>
        /// Handles single-row picks and checks them against folder-level picks. A conflict
        /// registers a confirm dialog whose answer later reaches UpdateSelectionByConfimation.
        /// Everything runs inside one elevated block and ends by refreshing the total.
        /// </summary>
        protected void RadGrid1_ItemCommand(object source, GridCommandEventArgs e)
        {

            string user = SPAccessC.GetUserName();
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                // A Filter command first clears the filter values of all columns in the owner
                // table.
                if (e.CommandName == "Filter")
                {
                    foreach (GridColumn column in e.Item.OwnerTableView.Columns)
                    {
                        column.CurrentFilterValue = string.Empty;
                        column.CurrentFilterFunction = GridKnownFunction.NoFilter;
                    }
                }
                if (e.CommandName == "RowClick")
                {
                    List<int> parentFolders = GetParentFoldersList();
                    if ((e.Item) is GridDataItem)
                    {
                        int id = GetItemId(((GridDataItem)(e.Item)));
                        if (((GridDataItem)(e.Item)).Selected)
                        {
                            if (this.xcTree.SelectedNode != null)
                            {
                                // Copy/move: an existing pick recorded outside the current node's
                                // folder, or recorded deeper than the current node (a longer
                                // parent list), conflicts with this pick and raises a confirm. The
                                // keys are copied first so the loop reads a fixed list.
                                if (Mode == COPY_MOVE_MODE)
                                {
                                    List<int> keysToBeRemoved = new List<int>();
                                    foreach (int key in intItemIds.Keys)
                                    {
                                        keysToBeRemoved.Add(key);
                                    }
                                    foreach (int intId in keysToBeRemoved)
                                    {
                                        List<int> folderlist = intItemIds[intId];
                                        if (!folderlist.Contains(Convert.ToInt32(this.xcTree.SelectedNode.ToolTip)) ||
                                            (folderlist.Contains(Convert.ToInt32(this.xcTree.SelectedNode.ToolTip))
                                            && folderlist.Count > parentFolders.Count))// Triggers When only subbdirectories are removed by unchecking
                                        {
                                            ConfirmSelectionChanges(id);
                                        }
                                    }
                                }
                            }
                            // General mode: a conflict exists when any ancestor folder of the
                            // current node is picked with all children included.
                            if (Mode == GENERAL_MODE)
                            {
                                bool contained = false;
                                
                                foreach (int intId in parentFolders)
                                {
                                    if (!contained && intItemIds.Keys.Contains(intId))
                                    {
                                        contained = areFolderChildrenIncluded(intId);
                                    }
                                }
                                if (contained)
                                {
                                    ConfirmSelectionChanges(id);
                                }
                            }                            
                            // The clicked item is added even when a confirm was raised; the answer
                            // can remove it again.
                            if (!intItemIds.Keys.Contains(id))
                            {
                                intItemIds.Add(id, parentFolders);
                            }
                        }
                        else if (Mode == COPY_MOVE_MODE)
                        {
                            // Copy/move deselect: if the current node's own folder is picked, the
                            // user is asked. The item is removed either way.
                            if (this.xcTree.SelectedNode != null &&
                                this.xcTree.SelectedNode.ToolTip != "-1")
                            {
                                if (intItemIds != null && AnyParentIsSelected(this.xcTree.SelectedNode, intItemIds))
                                    ConfirmSelectionChanges(id);                                
                            }
                            intItemIds.Remove(id);
                        }
                        

                        // The whole page is synced next, so the checkbox states of other rows are
                        // taken as well.
                        RadGrid grid = (RadGrid)source;
                        this.UpdateSelectionFromGridPage(parentFolders, grid);

                        IxcCPQuery spQuery = SPAccessC.GetQuery();
                        MakeSureSelectedFolderIsNotNull();
                        spQuery.Folder = SelectedFolder;
                        string selectedFolderId = "";
                        if (spQuery.Folder != null)
                        {
                            selectedFolderId = spQuery.Folder.UniqueId.ToString();
                        }
                        DataView dt = GetItems(selectedFolderId);

                        // Copy/move: when the current folder itself is picked, every other row in
                        // its cache is added with the same parents. When the click was a deselect,
                        // any other pick whose parent list contains the clicked ID is dropped.
                        // Errors for a single row are ignored.
                        if (Mode == COPY_MOVE_MODE && dt != null)
                        {
                            foreach (DataRow itemrow in dt.Table.Rows)
                            {
                                int intId;
                                int.TryParse(itemrow["ID"].ToString(), out intId);
                                if (this.xcTree.SelectedNode != null && 
                                    this.xcTree.SelectedNode.ToolTip != "-1" && 
                                    !intItemIds.Keys.Contains(intId) && 
                                    intId != id && 
                                    intItemIds.Keys.Contains(int.Parse(this.xcTree.SelectedNode.ToolTip)))
                                    intItemIds.Add(intId, parentFolders);
                                try
                                {
                                    int iId;
                                    int.TryParse(itemrow["ID"].ToString(), out iId);
                                    if (!((GridDataItem)(e.Item)).Selected)
                                    {
                                        if (iId == id)
                                        {
                                            List<int> keysToBeRemoved = new List<int>();
                                            foreach (int key in intItemIds.Keys)
                                            {
                                                keysToBeRemoved.Add(key);
                                            }
                                            foreach (int intId1 in keysToBeRemoved)
                                            {
                                                bool remove = false;
                                                foreach (int itemId in intItemIds[intId1])
                                                {
                                                    if (id == itemId && id != intId1)
                                                        remove = true;

                                                }
                                                if (remove)
                                                    intItemIds.Remove(intId1);
                                            }

                                        }

                                    }


                                }

                                catch (Exception)
                                {
                                }
                            }                        
                        }

                        RadGrid1.Rebind();
                        
                    }
                }


                this.UpdateTotals();

            });
        }

        private bool areFolderChildrenIncluded(int parentId)
        {
            return FoldersWithAllChildren.Contains(parentId);
        }

        private void ConfirmSelectionChanges(int id)
        {
            ConfirmSelectionChanges(id, false);
        }

        /// <summary>
        /// Records what the answer applies to and registers a radconfirm startup script that calls
        /// confirmCallBackFn. Using the fixed key "radalert" means several calls in one request
        /// register the script only once.
        /// </summary>
        private void ConfirmSelectionChanges(int id, bool comesFromInclude)
        {
            this.ConfirmationInclude = comesFromInclude;
            this.ConfirmationId = id;
            string cnfrmscrpt = "radconfirm('" + xcAdminResources.SelectingLstItmMsg + "',confirmCallBackFn);";

            ScriptManager.RegisterStartupScript(this, GetType(), "radalert", cnfrmscrpt, true);

        }

        private void UpdateTotals()
        {
            // Shows the number of picked IDs; children covered by include-all folders are not
            // counted separately.
            lblTotalCount.Text = intItemIds.Count.ToString();
            updTotal.Update();
        }

        /// <summary>
        /// Besides syncing, attaches a fresh icon image to each row. The same ParentFolderIds list
        /// instance is stored for every row added in this pass.
        /// </summary>
        private void UpdateSelectionFromGridPage(List<int> ParentFolderIds, RadGrid grid)
        {
            foreach (GridDataItem uSelectedRow in grid.Items)
            {
                System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
                DisplayImages(uSelectedRow, img);
                int id = this.GetItemId(uSelectedRow);                
                if (!uSelectedRow.Selected)
                {                    
                    intItemIds.Remove(id);                   
                }
                else if( !intItemIds.Keys.Contains(id) )
                {                    
                    intItemIds.Add(id, ParentFolderIds);
                }
                
            }            
        }

        /// <summary>
        /// Strips markup from the cell text and marks rows whose ID is picked as selected. In
        /// show-all-selected mode it also writes the item's folder path into the last (ItemPath)
        /// cell.
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if ((e.Item) is GridDataItem)
            {
                GridDataItem dataBoundItem = (e.Item as GridDataItem);
                foreach (TableCell uCell in (dataBoundItem).Cells)
                {
                    string text = string.Empty;

                    if (!string.IsNullOrEmpty(uCell.Text))
                    {
                        // Cut out HTML 
                        text = System.Text.RegularExpressions.Regex.Replace(uCell.Text, "<(.|\\n)*?>", string.Empty);
                        // A cell is rewritten only when stripping leaves non-empty text that
                        // differs from the original.
                        if (string.IsNullOrEmpty(text))
                        {
                            text = "&nbsp;";
                        }
                        else if (!text.Equals(uCell.Text))
                        {
                            uCell.Text = text;
                        }
                    }
                }
                int id =  -1;

                if (intItemIds != null)
                {
                    id = this.GetItemId(dataBoundItem);
                    if (intItemIds.Keys.Contains(id))
                    {
                        dataBoundItem.Selected = true;
                        if (this.chckShowAllSelected.Checked)
                        {
                            List<int> selectedNodeParents = intItemIds[id];
                            StringBuilder FolderPath = new StringBuilder("/");
                            // Looks up every parent except the last and puts each name in front of
                            // the path. Example: parents [a, b, c] with names A and B for a and b
                            // build "/A/" and then "/B/A/". IDs whose lookup fails are skipped.
                            if (selectedNodeParents.Count > 1)
                            {
                                for (int i = 0; i < (selectedNodeParents.Count - 1); i++ )
                                {
                                    int selectedId = selectedNodeParents[i];
                                    try
                                    {
                                        IxcCPListItem selNode = ParentList.GetItemById(selectedId);
                                        FolderPath.Insert(0, "/" + selNode.Name);
                                    }
                                    catch { continue; }
                                }
                            }
                            dataBoundItem.Cells[dataBoundItem.Cells.Count - 1].Width = System.Web.UI.WebControls.Unit.Pixel(40);
                            dataBoundItem.Cells[dataBoundItem.Cells.Count - 1].Text = FolderPath.ToString();
                        }
                    }
                }

                if (this.xcTree.SelectedNode != null)
                {
                    // Copy/move below the root node: if the node's folder is picked, every row is
                    // shown selected and added with the node's parent IDs; otherwise rows that are
                    // not picked are shown unselected.
                    if (Mode == COPY_MOVE_MODE && this.xcTree.SelectedNode.ToolTip != "-1")
                    {
                        int itemId = this.GetItemId(dataBoundItem);
                        if (AnyParentIsSelected(this.xcTree.SelectedNode, intItemIds))
                        {                            
                            dataBoundItem.Selected = true;
                            if (this.xcTree.SelectedNode.ParentNode != null &&
                                    intItemIds != null && 
                                    !intItemIds.Keys.Contains(Convert.ToInt32(this.xcTree.SelectedNode.ToolTip)))
                            {
                                dataBoundItem.Selected = false;
                            }
                            List<int> parentIdList = new List<int>();
                            xcListItemCopy.ParentFolderNodeIds(parentIdList, this.xcTree.SelectedNode);
                            if (!intItemIds.Keys.Contains(itemId) && dataBoundItem.Selected) //add
                                intItemIds.Add(itemId, parentIdList);

                        }
                        else if (!intItemIds.Keys.Contains(itemId))//remove                        
                            dataBoundItem.Selected = false;
                        

                        
                    }
                }



                // Each row gets an icon image whose ID is the row index.
                System.Web.UI.WebControls.Image iconImage = new System.Web.UI.WebControls.Image();
                iconImage.ID = e.Item.ItemIndex.ToString();
                iconImage.EnableViewState = true;
                DisplayImages(dataBoundItem, iconImage);

                
            }
        }
        /// <summary>
        /// Final step before rendering. It hands the captured row count to the pager, enables
        /// select-all only when the grid has rows (updating updTotal when that changes), rebinds,
        /// and zeroes the count for the next request.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (TotalListItemCount > 0)
            {
                RadGrid1.VirtualItemCount = TotalListItemCount;
            }
            bool prevState = chkBxSelectAll.Enabled;
            chkBxSelectAll.Enabled = ( RadGrid1.Items != null && RadGrid1.Items.Count > 0 );
            if (prevState != chkBxSelectAll.Enabled)
            {
                updTotal.Update();
            }
            RadGrid1.Rebind();
            TotalListItemCount = 0;
        }

        /// <summary>
        /// Pager items get the extra page sizes.
        /// </summary>
        protected void RadGrid1_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridPagerItem)
                IncreasePagerSizeAsNeeded(e, this.TotalListItemCount);
            
        }
        /// <summary>
        /// Does nothing when no tree node is selected, because the parent list is then empty.
        /// Checking adds every row of the selected folder, or of the root when there is none.
        /// Unchecking removes the rows of the root folder and, recursively, of all its subfolders.
        /// </summary>
        protected void SelectAllItemsCheckedChanged(object sender, EventArgs e)
        {
            List<int> parentIdList = GetParentFoldersList();
            if (parentIdList != null && parentIdList.Count > 0)
            {
                IxcCPList uList = ParentList;                
                IxcCPQuery query = SPAccessC.GetQuery();
                MyCustomFilteringColumnCS filteringColumn = new MyCustomFilteringColumnCS();
                string currentView = GetViewName();
                if (uList != null)
                {
                    MakeSureSelectedFolderIsNotNull();
                    RecursiveSelectAll(this.chkBxSelectAll.Checked && SelectedFolder != null ? SelectedFolder : uList.RootFolder, filteringColumn, query, currentView, !this.chkBxSelectAll.Checked);
                }

                RadGrid1.Rebind();
                UpdateTotals();
            }
        }

        /// <summary>
        /// Reuses one query object and sets its Folder on each call. Every row ID must parse as an
        /// int, or int.Parse throws.
        /// </summary>
        private void RecursiveSelectAll(IxcCPFolder folder, MyCustomFilteringColumnCS filteringColumn, IxcCPQuery query, string currentView, bool recurse)
        {
            query.Folder = folder;
            DataView dt = filteringColumn.GetDataTable(query, SiteGuid, WebGuid, ListGuid, "", currentView, checkSecurity.ToString());
            if(dt != null)
            {
                foreach (DataRow dtr in dt.Table.Rows)
                {
                    int itemId = int.Parse(dtr["ID"].ToString());
                    if (this.chkBxSelectAll.Checked)
                    {
                        if (!intItemIds.Keys.Contains(itemId))
                        {
                            intItemIds.Add(itemId, GetParentFoldersList());
                        }
                    }
                    else
                    {
                        if (intItemIds.Keys.Contains(itemId))
                            intItemIds.Remove(itemId);
                    }
                }
            }
            if (recurse)
            {
                List<IxcCPFolder> subfolders = folder.GetSubFolders();
                if (subfolders != null && subfolders.Count > 0)
                {
                    foreach (IxcCPFolder subFolder in subfolders)
                        RecursiveSelectAll(subFolder, filteringColumn, query, currentView, true);
                }
            }
        }
        /// <summary>
        /// When the pager initializes, records the row count of dt, or the paging manager's count
        /// when dt is null.
        /// </summary>
        protected void RadGrid1_ItemEvent(object sender, GridItemEventArgs e)
        {
            if ( e.EventInfo is GridInitializePagerItem)
            {                
                if (dt != null)
                    TotalListItemCount = dt.Table.Rows.Count;
                else
                    TotalListItemCount = ((GridInitializePagerItem)e.EventInfo).PagingManager.DataSourceCount;
            }
        }


        /// <summary>
        /// Adds 100, 200 and 500 to the page-size combo when they are missing, sorts the entries
        /// numerically, and selects the current page size if it is listed.
        /// </summary>
        private void IncreasePagerSizeAsNeeded(GridItemEventArgs e, int size)
        {
            List<int> PageSizes = new List<int>();
            PageSizes.Add(100);
            PageSizes.Add(200);
            PageSizes.Add(500);
            RadComboBox PageSizeComboBox = ((RadComboBox)(e.Item.FindControl("PageSizeComboBox")));
            foreach (int PageSize in PageSizes)
            {
                RadComboBoxItem newItem = new RadComboBoxItem(PageSize.ToString(), PageSize.ToString());
                newItem.Attributes.Add("ownerTableViewId", e.Item.OwnerTableView.ClientID);
                if (PageSizeComboBox.Items.FindItemByValue(PageSize.ToString()) == null)
                PageSizeComboBox.Items.Add(newItem);
            }

            PageSizeComboBox.Items.Sort(new PagerRadComboBoxItemComparer());

            if (PageSizeComboBox.Items.FindItemByValue(e.Item.OwnerTableView.PageSize.ToString()) != null)
            PageSizeComboBox.Items.FindItemByValue(e.Item.OwnerTableView.PageSize.ToString()).Selected = true;
           
        }
        /// <summary>
        /// Compares numerically when both values parse as int, and as strings otherwise. Example:
        /// "20" against "100" gives 20 &lt; 100, whereas string order would put "100" first.
        /// </summary>
        internal class PagerRadComboBoxItemComparer : IComparer<RadComboBoxItem>, IComparer
        {
            public int Compare(RadComboBoxItem x, RadComboBoxItem y)
            {
                int yValue = 0;
                int xValue = 0;
                if (int.TryParse(x.Value, out xValue) &&
                    int.TryParse(y.Value, out yValue))
                {
                    return xValue.CompareTo(yValue);
                }
                else
                {
                    return x.Value.CompareTo(y.Value);
                }
            }

            int IComparer.Compare(object x, object y)
            {
                return this.Compare((RadComboBoxItem)x, (RadComboBoxItem)y);
            }
        }
        /// <summary>
        /// Ticking a folder's include-all-children box when an existing pick already lists that
        /// folder as a parent raises the include confirm and changes nothing yet. Otherwise
        /// FoldersWithAllChildren follows the box, and ticking also picks the folder itself.
        /// </summary>
        protected void chckIncludeFolder_CheckedChanged(object sender, EventArgs e)
        {
            xcCheckBox checkBox = (xcCheckBox)sender;
            GridDataItem uSelectedRow = (GridDataItem)(checkBox.NamingContainer);
            // Items with ItemIndex -1 are not data rows and are ignored.
            if (uSelectedRow.ItemIndex > -1)
            {
                int id = this.GetItemId(uSelectedRow);
                if (checkBox.Checked)
                {
                    foreach (List<int> ls in intItemIds.Values)
                    {
                        if (ls.Contains(id))
                        {
                            ConfirmSelectionChanges(id, true);                            
                            return;
                        }
                    }                    
                }
                
                //FoldersWithAllChildren is used to keep track which folders 
                //the user has decided to 'Include all sub dirs', so 
                //that when the user collapses the folders and the grid
                //has to be rebinded, this info continues to be remembered
                if (checkBox.Checked && !FoldersWithAllChildren.Contains(id))
                    FoldersWithAllChildren.Add(id);
                else if (!checkBox.Checked && FoldersWithAllChildren.Contains(id))
                    FoldersWithAllChildren.Remove(id);

                if (checkBox.Checked && !intItemIds.Keys.Contains(id))
                {
                    AddItemWithParents(id);
                    RadGrid1.Rebind();
                }
            }
        }

        /// <summary>
        /// Puts the image in the DocIcon cell, or in TypeImage when DocIcon is absent. With neither
        /// column, nothing is added.
        /// </summary>
        private void DisplayImages(GridDataItem dataBoundItem, System.Web.UI.WebControls.Image img)
        {
            if (RadGrid1.MasterTableView.GetColumnSafe("DocIcon") != null)
            {
                ((GridEditableItem)(dataBoundItem))["DocIcon"].Controls.Add(img);                
                this.DisplayOneImage(dataBoundItem, img);
            }
            else if (RadGrid1.MasterTableView.GetColumnSafe("TypeImage") != null)
            {
                ((GridEditableItem)(dataBoundItem))["TypeImage"].Controls.Add(img);
                this.DisplayOneImage(dataBoundItem, img);
            }
        }

        /// <summary>
        /// Rows with "1" in IsFolder get folder.gif, and in general mode their include-children
        /// checkbox (Cells[2].Controls[1]) is shown and ticked only when the folder is picked with
        /// children included. Other rows get ic{DocIcon}.gif, or icgen.gif when DocIcon is missing
        /// or "&amp;nbsp;"; for example, DocIcon "docx" gives .../_layouts/images/icdocx.gif. In
        /// client OM mode, a configured hosted URL replaces the base URL.
        /// </summary>
        private void DisplayOneImage(GridDataItem dataBoundItem, System.Web.UI.WebControls.Image img)
        {

            int id = this.GetItemId(dataBoundItem);
            string hostedConfigActive = SPAccessC.isClientOM ? CoreCommon.getAppSettings("HOSTEDCONFIGURL") : string.Empty;
            if (!string.IsNullOrEmpty(((GridEditableItem)(dataBoundItem))["IsFolder"].Text))
            {
                if (((GridEditableItem)(dataBoundItem))["IsFolder"].Text == "1")
                {
                    img.ImageUrl = (hostedConfigActive == string.Empty ? SPAccess.getCentralAdminURL(SPUrlZone.Default) : hostedConfigActive) + "/_layouts/images/folder.gif";
                    if (this.Mode == GENERAL_MODE)
                    {
                        xcCheckBox incFolderChild = (xcCheckBox)dataBoundItem.Cells[2].Controls[1];
                        incFolderChild.Visible = true;
                        incFolderChild.Checked = intItemIds.Keys.Contains(id) && this.areFolderChildrenIncluded(id);
                    }

                }
                else
                {
                    img.ImageUrl = string.Format("{0}/_layouts/images/ic{1}.gif", (hostedConfigActive == string.Empty ? SPAccessC.GetCPConfigurationRootSite().Url : hostedConfigActive)
                        , (RadGrid1.MasterTableView.GetColumnSafe("DocIcon") != null && ((GridEditableItem)(dataBoundItem))["DocIcon"].Text != "&nbsp;" ? ((GridEditableItem)(dataBoundItem))["DocIcon"].Text : "gen"));
                }
            }
            else
            {
                img.ImageUrl = string.Format("{0}/_layouts/images/ic{1}.gif", (hostedConfigActive == string.Empty ? SPAccessC.GetCPConfigurationRootSite().Url : hostedConfigActive)
                    , (RadGrid1.MasterTableView.GetColumnSafe("DocIcon") != null && ((GridEditableItem)(dataBoundItem))["DocIcon"].Text != "&nbsp;" ? ((GridEditableItem)(dataBoundItem))["DocIcon"].Text : "gen"));
            }
            // When the icon file is missing locally, icxaml falls back to icxml and icpdf falls
            // back to icgen.
            if (img.ImageUrl.Contains("icxaml.gif") && !System.IO.File.Exists(Server.MapPath("/_layouts/images/icxaml.gif")))
                img.ImageUrl = img.ImageUrl.Replace("icxaml.gif", "icxml.gif");
            if (img.ImageUrl.Contains("icpdf.gif") && !System.IO.File.Exists(Server.MapPath("/_layouts/images/icpdf.gif")))
                img.ImageUrl = img.ImageUrl.Replace("icpdf.gif", "icgen.gif");

        }

        /// <summary>
        /// Applies the confirm answer. proceed comes from RadAjaxManager1_AjaxRequest: in copy/move
        /// mode it equals the user's yes, and a no never reaches here. In general mode a yes
        /// arrives as false and a no as true.
        /// </summary>
        protected void UpdateSelectionByConfimation(bool proceed)
        {
            List<int> parentIdList = GetParentFoldersList();

            int id = this.ConfirmationId;

            if (id == -1)
                id = this.GetItemId((GridDataItem)((this.RadGrid1.SelectedItems[0])));

            
            if (this.xcTree.SelectedNode != null)
            {
                // sameNode is true when the ID belongs to some folder node below the tree root.
                bool sameNode = IsCurrentItemFolder(id.ToString(), this.xcTree.Nodes[0]);
                if (!this.ConfirmationInclude)
                {
                    // For row conflicts, each real ancestor (not -1 or 0) is removed from the
                    // picks on a copy/move yes when the ID is a folder. On a general yes for a
                    // non-folder item, the ancestor loses its include-children flag instead.
                    foreach (int pd in parentIdList)
                    {
                        if (pd != -1 && pd != 0)
                            if ((sameNode && this.Mode == COPY_MOVE_MODE) || (!sameNode && !proceed))
                            {
                                if (proceed && Mode == COPY_MOVE_MODE)
                                    intItemIds.Remove(pd);
                                else if (this.FoldersWithAllChildren.Contains(pd) && !proceed)
                                    FoldersWithAllChildren.Remove(pd);
                            }
                    }
                }
                else
                {
                    // Include conflict answered yes in general mode (proceed false): the folder
                    // gets all-children, and the descendants picked one by one are removed because
                    // the folder now covers them.
                    if (!proceed)
                    {
                        FoldersWithAllChildren.Add(id);
                        List<int> removeIdSet = new List<int>();
                        foreach (int key in intItemIds.Keys)
                        {
                            if (intItemIds[key].Contains(id))
                                removeIdSet.Add(key);
                        }
                       foreach (int rid in removeIdSet)
                            intItemIds.Remove(rid);
                    }
                }
                // Copy/move yes applies the same rule as the row-click check and removes every
                // pick outside the current node or deeper than it.
                if (proceed && Mode == COPY_MOVE_MODE)
                {
                    List<int> keysToBeRemoved = new List<int>();
                    foreach (int key in intItemIds.Keys)
                    {
                        keysToBeRemoved.Add(key);
                    }
                    foreach (int intId in keysToBeRemoved)
                    {
                        List<int> folderlist = intItemIds[intId];
                        bool containsSelectedNode = folderlist.Contains(Convert.ToInt32(this.xcTree.SelectedNode.ToolTip));   
                        if (!containsSelectedNode ||
                            (containsSelectedNode 
                            && folderlist.Count > parentIdList.Count))// Triggers When only subbdirectories are removed by unchecking
                            intItemIds.Remove(intId);
                    }
                }
            }


            // Last step: a general no removes the clicked item and unticks the first selected row,
            // while a general yes adds the item with the current parents if it is missing.
            if (intItemIds.Keys.Contains(id) &&                
                ((proceed && Mode == GENERAL_MODE && !ConfirmationInclude) ||
                (Mode == COPY_MOVE_MODE && !proceed)))
            {
                intItemIds.Remove(id);
                this.RadGrid1.SelectedItems[0].Selected = false;
            }
            else if (!intItemIds.Keys.Contains(id) && !proceed)
            {
                intItemIds.Add(id, parentIdList);
            }            
            RadGrid1.Rebind();
        }

        /// <summary>
        /// Folder cache entries are keyed "ListItems" plus the folder GUID; ClearAllItems removes
        /// all of them by that prefix.
        /// </summary>
        protected void StoreItems(DataView dt, string FolderId)
        {
            Properties["ListItems" + FolderId] = dt;
        }

        protected void RemoveItems(string FolderId)
        {
            Properties.Remove("ListItems" + FolderId);
        }

        protected DataView GetItems(string FolderId)
        {
            return (DataView)Properties["ListItems" + FolderId];
        }

        /// <summary>
        /// The keys are copied first, because removing while enumerating Properties.Keys would
        /// invalidate the enumerator.
        /// </summary>
        protected void ClearAllItems()
        {
            List<string> list = new List<string>();
            foreach (string s in Properties.Keys)
            {
                list.Add(s);
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].StartsWith("ListItems"))
                    Properties.Remove(list[i]);
            }
        }

        /// <summary>
        /// Loads a node's child folders and binds that folder in the grid. The getSPFolder call
        /// also updates SelectedFolder for later rebinds.
        /// </summary>
        private void PopulateNodeOnDemand(RadTreeNodeEventArgs e, TreeNodeExpandMode expandMode)
        {            
            AdjustSecurity();
            IxcCPFolder fldr = null;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (IxcCPWeb web = SPAccessA.GetWeb(SiteGuid, WebGuid))
                {
                    getSPFolder(this.ParentList.RootFolder, e.Node.Value, web);
                    fldr = web.GetFolder(e.Node.Value);
                    ListItemsCommonA.LoadFolderNodes(fldr, e.Node, expandMode);
                }
            });
            spQuery = SPAccessC.GetQuery();
            spQuery.Folder = fldr;
            populateGrid(spQuery);

            

            e.Node.Expanded = true;
        }

        /// <summary>
        /// Resets the display toggles. A node that already has children returns early without
        /// reloading; otherwise the visible page's picks are synced before the grid switches
        /// folder.
        /// </summary>
        protected void xcTree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {            
            chckShowAllSelected.Checked = false;
            cbShowUniqueOnly.Visible = true;
            cbShowUniqueOnly.Checked = false;
            updUpper.Update();

            if (e.Node.Nodes.Count > 0)
                return;
            UpdateSelectedFull();            

            string selectedValue = e.Node.Value;
            

            PopulateNodeOnDemand(e, TreeNodeExpandMode.ServerSideCallBack);
            RadGrid1.Rebind();
            updGrid.Update();
            chkBxSelectAll.Checked = false;

        }

        /// <summary>
        /// Loads the folder tree and ColumnNames for the current view. The client-object-model path
        /// uses ParentList's web, while the server path opens the web by GUID and disposes of it.
        /// The first node is then selected.
        /// </summary>
        protected void loadTree()
        {
            AdjustSecurity();

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                if (SPAccessC.isClientOM)
                {
                    ListItemsCommonA.LoadTree(this.ParentList.GetParentWeb(), ListGuid, xcTree, ParentList);
                    populateColumnNames(this.ParentList);
                }
                else
                {
                    using (IxcCPWeb web = SPAccessA.GetWeb(SiteGuid, WebGuid))
                    {
                        ListItemsCommonA.LoadTree(web, ListGuid, xcTree, null);
                        populateColumnNames(web.GetListByID(this.ListGuid));
                    }
                }
                if (xcTree.Nodes.Count > 0)
                    xcTree.Nodes[0].Selected = true;
                updTree.Update();
            });
        }

        /// <summary>
        /// Syncs the picks of the page being left, resolves the clicked folder, rebinds with
        /// filters cleared, and unticks select-all.
        /// </summary>
        protected void xcTree_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
            chckShowAllSelected.Checked = false;
            cbShowUniqueOnly.Visible = true;
            cbShowUniqueOnly.Checked = false;
            updUpper.Update();

            UpdateSelectedFull();
            AdjustSecurity();
            string selectedValue = e.Node.Value;
            IxcCPFolder fldr = null;
            IxcCPList parentList = ListItemsCommon.GetXcList(this.SiteGuid, this.WebGuid, this.ListGuid);
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (IxcCPWeb web = SPAccessA.GetWeb(SiteGuid, WebGuid))
                {
                    this.getSPFolder(parentList.RootFolder, selectedValue, web);
                    fldr = web.GetFolder(selectedValue);
                }
            });
            spQuery = SPAccessC.GetQuery();
            spQuery.Folder = fldr;
            populateGrid(spQuery);
            clearFilters();
            RadGrid1.Rebind();
            updGrid.Update();
            chkBxSelectAll.Checked = false;
        }
        /// <summary>
        /// For the root URL, a document library whose list reports AddFolder1 shows subfolder 1
        /// instead of the root. Any other URL is resolved directly. The folder's GUID goes into the
        /// grid's FolderGuid attribute.
        /// </summary>
        protected void getSPFolder(IxcCPFolder rootFolder, string url, IxcCPWeb web)
        {

            if (rootFolder.URL == url)
            {
                IxcCPList list = rootFolder.GetParentList();
                if (list.AddFolder1() && list.BaseTemplate == SPListTemplateType.DocumentLibrary)
                {
                    this.SelectedFolder = rootFolder.GetSubFolderById(1);
                    RadGrid1.Attributes.Add("FolderGuid", this.SelectedFolder.UniqueId.ToString());
                }
                else
                {
                    this.SelectedFolder = rootFolder;
                    RadGrid1.Attributes.Add("FolderGuid", rootFolder.UniqueId.ToString());
                }
            }
            else
            {
                this.SelectedFolder = web.GetFolder(url);
                RadGrid1.Attributes.Add("FolderGuid", this.SelectedFolder.UniqueId.ToString());
            }
        }

        /// <summary>
        /// A view change rebuilds the tree and columns and drops every folder cache entry, because
        /// cached rows follow the old view's columns.
        /// </summary>
        protected void ddViews_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            loadTree();
            ClearAllItems();
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Call Initial Population of Picker Grid from View DropDown", new TraceSwitch("SiteActions", "Site Actions Timing switch"));
            this.populateGridInitial();
            if ((ddViews.SelectedIndex >= 0))
            {
                RadGrid1.Attributes["ViewName"] = ddViews.SelectedValue;
            }
        }

        /// <summary>
        /// On the first request it needs LISTGUID, WEBGUID and SITEGUID as GUID strings (a
        /// malformed value makes the Guid constructor throw). It then sets mode and security, loads
        /// the tree, fills the view dropdown and binds the root folder. On postbacks it only
        /// re-adds the stored columns.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {            
            
            MenuCommon.PageLoad(this, false);
            CurrentUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            if (!Page.IsPostBack)
            {
                if (Request.QueryString["LISTGUID"] == null || Request.QueryString["WEBGUID"] == null || Request.QueryString["SITEGUID"] == null)
                {
                    throw new ControlPointException("List data provided is insufficient");
                }

                ListGuid = new Guid(Request.QueryString["LISTGUID"]);
                WebGuid = new Guid(Request.QueryString["WEBGUID"]);
                SiteGuid = new Guid(Request.QueryString["SITEGUID"]);

                Mode = Request.QueryString["MODE"];
                if (Mode == POLICY_MODE)
                {

                    // Policy mode locks the list checkbox and then continues as general mode.
                    this.chckList.Checked = true;
                    this.chckList.Enabled = false;
                    Mode = GENERAL_MODE;
                }
                // checkSecurity is set only here; other modes keep the false default, so
                // AdjustSecurity reverts impersonation for them.
                if (Mode == GENERAL_MODE)
                {
                    CPUserValues currentUserValues = RelaxedS.GetCPUserValues(CurrentUser);
                    checkSecurity = currentUserValues.isUserBusinessAdministrator;
                    chckList.Checked = true;
                    chckList.Enabled = false;
                    if ((Request.QueryString["type"] != null) && (Request.QueryString["type"] == "ITEM"))
                    {
                        chckList.Enabled = false;
                    }
                }
                else
                {
                    chckList.Checked = true; //lists only for publish
                    chckList.Enabled = false;
                }

                if (this.WebGuid == Guid.Empty)
                {
                    return;
                }
                if (this.xcTree.Nodes == null || this.xcTree.Nodes.Count == 0)
                    loadTree();

                RadGrid1.Attributes.Add("SiteGuid", this.SiteGuid.ToString());
                RadGrid1.Attributes.Add("WebGuid", this.WebGuid.ToString());
                RadGrid1.Attributes.Add("ListGuid", this.ListGuid.ToString());
                RadGrid1.Attributes.Add("checkSecurity", this.checkSecurity.ToString());
                // Hidden views and views whose URL contains WebFldr.aspx are skipped. Item values
                // are view GUIDs in uppercase braced form, the form GetView parses back.
                foreach (IxcCPView vw in this.ParentList.GetViews())
                {
                    if (!vw.Hidden && vw.Url.IndexOf("WebFldr.aspx") == -1)
                    {
                        RadComboBoxItem item = new RadComboBoxItem(vw.Title, vw.Id.ToString("B").ToUpper());
                        item.Selected= vw.DefaultView;
                        ddViews.Items.Add(item);
                    }
                }
                bool tempShowChecked;
                // ShowUniqueOnly=true turns on the unique-permissions filter before the first
                // bind; missing or unparsable values leave it off.
                if (Request.QueryString["ShowUniqueOnly"] != null)
                    if (bool.TryParse(Request.QueryString["ShowUniqueOnly"], out tempShowChecked))
                        if (tempShowChecked)
                            this.cbShowUniqueOnly.Checked = true;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Call Initial Population of Picker Grid from Page Load", new TraceSwitch("SiteActions", "Site Actions Timing switch"));
                populateGridInitial();
                RadGrid1.Attributes.Add("ViewName", this.ParentList.GetDefaultView().Id.ToString("B").ToUpper());
            }
            else
            {
                // Copy/move grids have no include-children template column, so the ID cell index
                // is set to 3 on every postback.
                if (Mode == COPY_MOVE_MODE)
                {
                    IDFIELDINDEX = 3;
                }
                // Must Recreate grid columns after Postback
                RadGrid1.Columns.Clear();
                foreach (GridColumn column in GridColumns)
                {
                    RadGrid1.Columns.Add(column);
                }
            }


        }


        /// <summary>
        /// The argument is comma-separated with the answer as its second part, for example
        /// "x,true". A yes calls the update with proceed equal to copy/move mode; a no calls it
        /// with true only in general mode.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {
                if (e.Argument.Split(',')[1] == "true")
                {
                    UpdateSelectionByConfimation((this.Mode == COPY_MOVE_MODE));
                }
                else
                    if (this.Mode == GENERAL_MODE)
                    {
                        UpdateSelectionByConfimation(true);
                    }

                this.ConfirmationInclude = false;
            }
        }


        protected void btnUpdTotal_Click(object sender, EventArgs e)
        {
            this.UpdateSelectedFull();
            this.UpdateTotals();
        }

        /// <summary>
        /// Syncs the current page first. An empty selection shows a message and resets instead of
        /// closing. Otherwise it re-reads the list with elevation and stores the picks, include-all
        /// folders, mode and list flag under the session ID before closing.
        /// </summary>
        protected void btnApply_Click(object sender, EventArgs e)
        {
            UpdateSelectedFull();
            if (intItemIds.Count == 0)
            {
                MenuCommon.ShowMessage(btnApply, "", xcAdminResources.CannotDeleteAllItems, updTotal);
                btnReset_Click(sender, e);
                return;
            }

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                this.ParentList = ListItemsCommon.GetXcList(this.SiteGuid,this.WebGuid, this.ListGuid);
            });

            ListItemsCommonA.StoreItemsChosen(this.ParentList, intItemIds, this.FoldersWithAllChildren, this.SessionId, (Mode == COPY_MOVE_MODE), chckList.Checked);

            returnToParent();
        }


        /// <summary>
        /// Calls GetItemsChosen for the session and then returns to the parent window without
        /// storing anything.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            bool isListMode;
            ListItemsCommonA.GetItemsChosen(this.SessionId, out isListMode);
            returnToParent();

        }
        /// <summary>
        /// On a full request the script is a startup script. During an async postback it is tied to
        /// btnApply, and updButtons is updated so the script is sent with that panel's partial
        /// render.
        /// </summary>
        private void returnToParent()
        {
            string closeCode = @"ReturnToParent();";
            if (!Page.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "returntoparent", closeCode, true);
            }
            else // Found when an AJAX postBack calls this function after populating the grid
            {
                ScriptManager.RegisterClientScriptBlock(this.btnApply, this.btnApply.GetType(), "returntoparent", closeCode, true);
                updButtons.Update();
            }
        }

        /// <summary>
        /// Clears every pick and resets all display toggles and select-all, then rebinds the
        /// current folder.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            intItemIds.Clear();
            chckShowAllSelected.Checked = false;
            cbShowUniqueOnly.Checked = false;
            cbShowUniqueOnly.Visible = true;
            chkBxSelectAll.Checked = false;
            updUpper.Update();
            RadGrid1.Rebind();
            updGrid.Update();
            UpdateTotals();
        }

        protected void cbShowUniqueOnly_CheckedChanged(object sender, EventArgs e)
        {
            // Turning the filter on reloads through populateGrid, which applies the RowFilter;
            // turning it off rebinds, and NeedDataSource clears the filter.
            if (this.cbShowUniqueOnly.Checked)
            {
                ShowItemswithUniquePermissions();
            }
            else
            {                
                RadGrid1.Rebind();
            }

        
        }
        /// <summary>
        /// For checking to see if current item has unique security
        /// When 'Show Unique Only' is selected this call is run to ensure
        /// that even after PostBacks the 'Show Unique Only' selection is
        /// not lost.
        /// </summary>
        private void ShowItemswithUniquePermissions()
        {
            if (spQuery == null)
            {
                spQuery = SPAccessC.GetQuery();
            }
            
            if (SelectedFolder == null)
            {
                spQuery.Folder = ParentList.RootFolder;
            }
            else
            {
                spQuery.Folder = SelectedFolder;
            }
            populateGrid(spQuery);
            RadGrid1.DataBind();
            updGrid.Update();
        }
        protected void chckShowAllSelected_CheckedChanged(object sender, EventArgs e)
        {
            ShowAllSelected(chckShowAllSelected.Checked);
        }
        /// <summary>
        /// The chckShowAllSelected Checkbox has code processed for before and after. 
        /// The postback Event of the checkbox triggers this function only.
        /// </summary>
        private void ShowAllSelected(bool show)
        {
            // The last column is the hidden ItemPath column, shown only while selected items are
            // listed.
            RadGrid1.Columns[RadGrid1.Columns.Count - 1].Visible = show;
            if (show)
            {
                cbShowUniqueOnly.Visible = false;
                // On postbacks the visible page is synced first, so its picks are included in
                // dtSelected.
                if (Page.IsPostBack)
                    UpdateSelectedFull();
                
                ShowOnlySelectedItems();
            }
            else
            {
                cbShowUniqueOnly.Visible = true;
                RadGrid1.Rebind();
                
            }
            cbShowUniqueOnly.Checked = false;
        }


        /// <summary>
        /// Depth-first search below node that compares folder IDs stored in ToolTip; the node
        /// passed in is not compared itself.
        /// </summary>
        protected bool IsCurrentItemFolder(string Id, RadTreeNode node)
        {
            if (node.Nodes != null)
            {
                foreach (RadTreeNode subNode in node.Nodes)
                {
                    if (subNode.ToolTip == Id)
                        return true;
                    if (IsCurrentItemFolder(Id, subNode))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks only the given node's own folder ID (its ToolTip); the parameter shadows the
        /// property of the same name. A non-numeric ToolTip makes Convert.ToInt32 throw.
        /// </summary>
        private bool AnyParentIsSelected(RadTreeNode SelectedNode, Dictionary<int, List<int>> intItemIds)
        {            
            if (intItemIds.Keys.Contains(Convert.ToInt32(SelectedNode.ToolTip)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Empty when no tree node is selected, which SelectAllItemsCheckedChanged treats as
        /// nothing to do.
        /// </summary>
        private List<int> GetParentFoldersList()
        {
            List<int> parentIdList = new List<int>();
            if (this.xcTree.SelectedNode != null)
            {
                xcListItemCopy.ParentFolderNodeIds(parentIdList, this.xcTree.SelectedNode);
            }
            return parentIdList;
        }

        /// <summary>
        /// Uses the dropdown value, or the default view's ID in the same braced uppercase form when
        /// nothing is selected; new Guid parses either one.
        /// </summary>
        protected IxcCPView GetView(IxcCPList list)
        {
            string ViewName = null;
            if (ddViews.SelectedIndex >= 0)
            {
                ViewName = ddViews.SelectedValue;
            }
            else
            {
                ViewName = list.GetDefaultView().Id.ToString("B").ToUpper();
            }

            return list.GetView(new Guid(ViewName));
        }


    }
}
