/*
 * Implements a web user control that shows a list of tree nodes as the current selection in a
 * grid, and lets the user change it through a picker tree, an XML upload, or saved reusable
 * selections. A SelectionCtrlr created in OnInit holds most of the state and backs SelectionList
 * and the key-name properties; ViewState flags and the hosting xcPage's Properties dictionary hold
 * the rest. Page_Load builds the first selection from URL objects, drill-thru parameters, cache or
 * the query string, then calls Refresh, which recomputes each node's flags and rebinds the grid.
 * btnApply_Click is the shared postback handler for the picker, upload and saved-selection panels,
 * and for two client script functions that Page_Load registers. Several handlers raise
 * SelectionChanged after altering the list, and AfterLoad fires at the end of every Page_Load.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.IO;
using System.Web.UI.WebControls;
using System.ComponentModel;
using galsaRio.Logic;
using xcAdmin.Logic;
using Belvovan.Lib;
using Telerik.Web.UI;
using System.Security.Policy;
using cpPresenter.Presenter;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;


namespace xcAdmin
{
    public partial class Selection1 : UserControl,ISelectionView, xcIView
    {
        #region Delegates

        /// <summary>
        /// Signature of the AfterLoad event, which Page_Load raises as its last step, passing on
        /// its own sender and arguments.
        /// </summary>
        public delegate void AfterLoadDelegate(object sender, System.EventArgs e);
        /// <summary>
        /// Signature of SelectionChanged, raised after the apply, add-to-selection and row-delete
        /// paths have altered SelectionList.
        /// </summary>
        public delegate void SelectionChangedDelegate(object sender, System.EventArgs e);
        
        #endregion

        #region Members

        /// <summary>
        /// Created in OnInit from this view and the control's UniqueID; it is null until then, so
        /// no property that delegates to it may be read earlier.
        /// </summary>
        SelectionCtrlr ctrlr;
        #endregion

        #region Properties
        
        /// <summary>
        /// Page_Load appends ClientID to this key name for any control that is not the main page
        /// selection, so each selection on a page keeps its own entry.
        /// </summary>
        public string NodeSelectionName
        {
            get { return ctrlr.NodeSelectionName; }
            set { ctrlr.NodeSelectionName = value; }
        }
        
        /// <summary>
        /// getCommonScope reads the page Properties under this name, and the general apply path of
        /// btnApply_Click sets that entry to null.
        /// </summary>
        public string CommonScopeName
        {
            get { return ctrlr.CommonScopeName; }
            set { ctrlr.CommonScopeName = value; }
        }

        /// <summary>
        /// Compared with "VAACTION". In that mode Refresh leaves an empty selection empty instead
        /// of seeding it from the query string, and the first report node added switches the
        /// control back to the grid view.
        /// </summary>
        [Browsable(false)]
        public string Mode 
        {
            get { return ctrlr.Mode; }
            set { ctrlr.Mode = value; }
        }
        /// <summary>
        /// When true, Page_Load seeds the selection from the URL, Refresh publishes the common
        /// scope to the page, and the picker takes its top level from the page's root type and
        /// guid.
        /// </summary>
        [Browsable(false)]
        public bool isMainPageSelection
        {
            get { return ctrlr.isMainPageSelection; }
            set { ctrlr.isMainPageSelection = value; }
        }

        /// <summary>
        /// Exposes the embedded TreeBuilderMaster control, which holds the picker's quick-search
        /// tree and result tree.
        /// </summary>
        [Browsable(false)]
        public TreeBuilder TreeBuilder 
        {
            get { return TreeBuilderMaster; }
        }
        

        /// <summary>
        /// Kept by the controller. Refresh replaces it, and many handlers change this list in place
        /// and then call Refresh so that the grid matches it.
        /// </summary>
        [Browsable(false)]
        public List<PTTreeNode> SelectionList
        {
            get{return ctrlr.SelectionList;}
            set { ctrlr.SelectionList=value;}
        }

        [Browsable(false)]
        public xcPanel pnlPicker1
        {
            get { return pnlPicker; }
        }

        /// <summary>
        /// Casts the hosting page, so it throws InvalidCastException on a page that is not an
        /// xcPage; most members of this control depend on it.
        /// </summary>
        [Browsable(false)]
        public xcPage ParentPage
        {
            get { return (xcPage)Page; }
        }

        /// <summary>
        /// The link button, which call the Picker dialog
        /// </summary>
        [Browsable(false)]
        public ImageButton lnkPicker
        {
            get { return btnPicker; }
        }
        
        /// <summary>
        /// The apply button in the Picker dialog
        /// </summary>
        [Browsable(false)]
        public xcButton btnApplyPicker
        {
            get { return btnApply; }
        }
        
        /// <summary>
        /// The cancel button in the Picker dialog
        /// </summary>
        [Browsable(false)]
        public xcButton btnCancelPicker
        {
            get { return btnCancel; }
        }

        /// <summary>
        /// The selection GridView
        /// </summary>
        [Browsable(false)]
        public xcGrid SelectionGrid
        {
            get { return xcGrid1; }
        }

        /// <summary>
        /// A flag which indicated if to allow ListCheckboxes to appear in the selection. 
        /// If set to false the flag will also hide the Lists level in the Picker tree.
        /// </summary>
        [Browsable(false)]
        public bool EnableListCheckboxes 
        {
            // Stored in the page-wide Properties under a key with no UniqueID suffix, so every
            // selection control on the page shares this flag. It defaults to true on first read.
            get 
            {
                if (ParentPage.Properties["EnableListCheckboxes"] == null)
                    ParentPage.Properties["EnableListCheckboxes"] = true;
                return (bool)ParentPage.Properties["EnableListCheckboxes"]; 
            }
            set { ParentPage.Properties["EnableListCheckboxes"] = value; }
        }

        /// <summary>
        /// Page_Load sets this when a drill-thru selection cannot be rebuilt. It defaults to false
        /// and lasts across postbacks in ViewState.
        /// </summary>
        [Browsable(false)]

        public bool SessionTimeOut
        {
            get
            {
                if (ViewState["SessionTimeOut"] == null)
                    ViewState["SessionTimeOut"] = false;
                return (bool)ViewState["SessionTimeOut"];
            }
            set { ViewState["SessionTimeOut"] = value; }
        }
        /// <summary>
        /// A flag which indicates if throw the current Selection you'll be able to access to the list items through the rows in the selection itself, and not just through the picker.
        /// </summary>
        [Browsable(false)]
        public bool ChooseItems
        {
            // Defaults to false and lasts across postbacks in ViewState.
            get
            {
                if (ViewState["ChooseItems"] == null)
                    ViewState["ChooseItems"] = false;
                return (bool)ViewState["ChooseItems"];
            }
            // Setting the flag reruns Refresh on a non-empty selection so that each row's
            // chooseItems is recalculated. It also pushes the value into both picker trees, so
            // TreeBuilder must already exist at that point.
            set
            {

                ViewState["ChooseItems"] = value;
                if (SelectionList.Count > 0)
                {
                    Refresh(SelectionList);
                }
                TreeBuilder.QuickSearch.trv.chooseitems = value;
                TreeBuilder.trvTB.chooseitems = value;

            }
        }

        /// <summary>
        /// A flag which indicated if to paint checkboxes in the selection. 
        /// If set to false the flag will also hide the checkboxes of the pciker tree.
        /// </summary>
        [Browsable(false)]
        public bool EnableCheckboxes
        {
            // Defaults to true. Refresh combines this flag with the list and subsite flags to
            // compute each row's allEditable.
            get 
            {
                if (ViewState["EnableCheckboxes"] == null)
                    ViewState["EnableCheckboxes"] = true;
                return (bool)ViewState["EnableCheckboxes"]; 
            }
            // Also writes the same value into the shared EnableListCheckboxes, so turning
            // checkboxes back on turns list checkboxes on as well.
            set 
            { 
                ViewState["EnableCheckboxes"] = value;
                EnableListCheckboxes = value;
            }
        }
        /// <summary>
        /// A flag which indicated if to all the subsite checkboxes are checked. 
        /// </summary>
        [Browsable(false)]
        public bool MandatorySubsites
        {
            // Defaults to false. When true, Refresh locks the checkbox of every WEB node and
            // forces that node to include its children.
            get
            {
                if (ViewState["MandatorySubsites"] == null)
                    ViewState["MandatorySubsites"] = false;
                return (bool)ViewState["MandatorySubsites"];
            }
            // Writes the same value into EnableListCheckboxes, so setting this flag to false also
            // turns list checkboxes off.
            set
            {
                ViewState["MandatorySubsites"] = value;
                EnableListCheckboxes = value;
            }
        }

        /// <summary>
        /// A flag which indicates if to allow multiple objects in the result
        /// </summary>
        [Browsable(false)]
        public bool IsMultiSelection 
        {
            // Defaults to true. Page_Load shows the upload's Replace checkbox only when multiple
            // selection is allowed.
            get 
            {
                if (ViewState["@IsMultiSelection"] == null)
                    ViewState["@IsMultiSelection"] = true;
                return (bool)ViewState["@IsMultiSelection"]; 
            }
            set 
            { 
                ViewState["@IsMultiSelection"] = value;
            }
        }
        
        /// <summary>
        /// -1 means no row has been chosen. The grid's Choose command sets it, and the ItemsChosen
        /// postback reads it and resets it to -1 after refreshing from the grid view.
        /// </summary>
        [Browsable(false)]
        public int ClickedRow
        {
            get
            {
                if (ViewState["ClickedRow"] == null)
                    ViewState["ClickedRow"] = -1;
                return (int)ViewState["ClickedRow"];
            }
            set { ViewState["ClickedRow"] = value; }
        }

        /// <summary>
        /// Passes straight through to the quick-search part of the picker.
        /// </summary>
        [Browsable(false)]
        public bool AllowMultiFarm
        {
            get { return TreeBuilderMaster.QuickSearch.AllowMultiFarm; }
            set { TreeBuilderMaster.QuickSearch.AllowMultiFarm = value; }
        }

        /// <summary>
        /// Kept in the page Properties under a key suffixed with UniqueID, so each control has its
        /// own map. No default is created here; the ItemsChosen postback fills it on xcListItemCopy
        /// pages.
        /// </summary>
        public Dictionary<int, List<int>> DirectItemsStorage
        {
            get { return (Dictionary<int, List<int>>)ParentPage.Properties["DirectItemsStorage" + UniqueID]; }
            set { ParentPage.Properties["DirectItemsStorage" + UniqueID] = value; }
        }

        /// <summary>
        /// A per-control flag, false by default. For a selection that is not the main one, it
        /// decides whether the picker opens at farm level or at the common scope of the current
        /// list.
        /// </summary>
        public bool AuxScopeSensitive
        {
            get { 
                if (ParentPage.Properties["AuxScopeSensitive" + UniqueID]==null)
                {
                    ParentPage.Properties["AuxScopeSensitive" + UniqueID]=false;
                }
                return (bool)ParentPage.Properties["AuxScopeSensitive" + UniqueID]; 
            }
            set { ParentPage.Properties["AuxScopeSensitive" + UniqueID] = value; }
        }

        /// <summary>
        /// Exposes the page's dictionary; the setter ignores the value it is given.
        /// </summary>
        public galsaRio.Logic.PropertyDict Properties
        {
            get
            {
                return ParentPage.Properties;
            }
            set { }
        }

        #endregion

        #region Events

        public event AfterLoadDelegate AfterLoad;
        public event SelectionChangedDelegate SelectionChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Used as the key for controller initialisation and for the cached objects that the apply
        /// handlers read.
        /// </summary>
        public string SessionId
        {
            get
            {
                return ParentPage.SessionId;
            }
        }

        public List<string> AlertMsgs
        {
            get
            {
                return ParentPage.AlertMsgs;
            }
            set
            {
                ParentPage.AlertMsgs = value;
            }
        }

        /// <summary>
        /// Set to true just before an alert or error message is queued, so that the page keeps the
        /// selection visible.
        /// </summary>
        public bool ShowSelectionOnError
        {
            get
            {
                return ParentPage.ShowSelectionOnError;
            }
            set
            {
                ParentPage.ShowSelectionOnError = value;
            }
        }

        /// <summary>
        /// Enable or disable the selection grid
        /// </summary>
        /// <param name="enable">enable/disable</param>
        public void EnableSelectionGrid(bool enable)
        {
            xcGrid1.Enabled = enable;
        }

        /// <summary>
        /// Adds the nodes of a cached data table to the selection list and refreshes the grid.
        /// </summary>
        /// <param name="sSessionId">the session id of the cached data table</param>
        /// <param name="sParmInfo">additional parameter information</param>
        /// <returns>the result of adding the nodes</returns>
        public bool Add2SelectionFromCachedDataTable(string sSessionId, string sParmInfo)
        {
            // Receives the number of rows in the cached table from the helper's out parameter.
            int iDataSetTableCount = 0;

            // Reads MaxObjectsForSelection from the app settings; a result of 0 is replaced with
            // Int32.MaxValue, meaning no limit.
            int iSelectionListLimit = (int)CoreCommon.xc2long(CoreCommon.getAppSettings("MaxObjectsForSelection"));

            if (iSelectionListLimit == 0)
                iSelectionListLimit = Int32.MaxValue;

            // The helper receives the live SelectionList, and the grid is then refreshed from that
            // same list.
            bool bRetVal = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.Add2SelectionFromCachedDataTable(SelectionList, sSessionId, sParmInfo, out iDataSetTableCount);
            Refresh(SelectionList);

            // Example: with a limit of 500 and a cached table of 500 rows, the TooMany alert is
            // queued. The check uses the table's count, not the selection's length, and nothing is
            // removed from the selection.
            if (iDataSetTableCount >= iSelectionListLimit)
            {
                ShowSelectionOnError = true;
                AlertMsgs.Add(string.Format(xcAdminResources.TooMany, iDataSetTableCount.ToString()));
            }
            
            return bRetVal;
        }

        public void ChangeGridHeightOnLoad(int height)
        {
            // A zero or negative height leaves the grid's scroll height unchanged.
            if (height > 0)
                xcGrid1.ClientSettings.Scrolling.ScrollHeight = Unit.Pixel(height);
        }

        //IView method
        public void Refresh(List<PTTreeNode> selection)
        {            
            // Used only to fill in default images for nodes that have none.
            TreeNavigation trv = new TreeNavigation(this.ParentPage);

            // A null or empty selection is seeded from the query string, except in VAACTION mode,
            // where it stays empty.
            if ((selection == null || selection.Count == 0) && Mode != "VAACTION")
            {
                selection = new List<PTTreeNode>();
                PTTreeNode selectedNode = null;
                string farmguid = CoreCommon.xc2string(Page.Request.QueryString["FARMGUID"]);

                string actguid = CoreCommon.xc2string(Page.Request.QueryString["listguid"]);
                string webguid = CoreCommon.xc2string(Page.Request.QueryString["WebGuid"]);
                string actname = CoreCommon.xc2string(Page.Request.QueryString["listname"]);

                string toptype = CoreCommon.xc2string(Request.QueryString["TopType"]);
                string topguid = xcAdmin.Logic.Actions.GetGuid(ParentPage);

                    // Seeding needs a main page selection, a root type and a guid other than "a"
                    // and "@@Guid@@"; "a" is the TopGuid that btnPicker_Click assigns for a
                    // farm-level picker.
                    if (isMainPageSelection && xcAdmin.Logic.Actions.GetRootType(ParentPage) != null && topguid != null 
                        && topguid != "a" && topguid != "@@Guid@@")
                        {
                            // A missing FARMGUID falls back to the id returned by
                            // SPAccessC.GetFarmId.
                            if (farmguid == "")
                                farmguid = SPAccessC.GetFarmId().ToString();

                            // With no list guid, the node is looked up from the page's root type
                            // and guid; with one, it is looked up as a LIST node under the given
                            // web.
                            if (string.IsNullOrEmpty(actguid))
                                selectedNode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetSelectionNodeMF(farmguid, xcAdmin.Logic.Actions.GetRootType(ParentPage),
                                    xcAdmin.Logic.Actions.GetGuid(ParentPage), xcAdmin.Logic.Actions.GetSiteGuid(ParentPage), "");
                            else
                                selectedNode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetSelectionNodeMF(farmguid, "LIST", actguid, xcAdmin.Logic.Actions.GetSiteGuid(ParentPage),
                                    webguid);

                            // AllChildren follows IsContainer(), so container nodes start out
                            // including their children.
                            if (selectedNode != null)
                                selectedNode.AllChildren = selectedNode.IsContainer();
                        }
                // If no node was found but TopType is FARM, a farm node is used instead; otherwise
                // the seeded list stays empty.
                if (selectedNode != null)
                    selection.Add(selectedNode);
                else if (toptype == "FARM")
                {
                    selection.Add(quaveRex.Logic.CommonProcessing.CommonC.getFarmNode());
                }
            }

            // On a first load Page_Load has already called InitController during this request as
            // well; on postbacks only Page_Load's call runs.
            if (!IsPostBack)
            {
                ctrlr.InitController(((xcPage)Page).SessionId);                
            }
            // Stores the list, which may have been seeded above, in the controller before the
            // per-node flags are recomputed from it.
            SelectionList = selection;

            //if the selection is a main page selection, we save the scope as a session property
            //This way everyone who uses this selection will know this scope
            if (isMainPageSelection)
                ParentPage.Properties[SelectionCtrlr.CommonScope] = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(selection);

            // The flags are recomputed on every refresh, so changes to EnableCheckboxes,
            // EnableListCheckboxes, MandatorySubsites or ChooseItems only show in the grid after
            // the next Refresh.
            foreach (var nd in SelectionList)
            {
                if (string.IsNullOrEmpty(nd.image))
                    nd.image = trv.getImagebyType(nd.type);

                // Example: with EnableCheckboxes true, EnableListCheckboxes false and
                // MandatorySubsites false, a node whose isList() is true is not editable and a WEB
                // node is. With MandatorySubsites true, every WEB node is locked.
                nd.allEditable = EnableCheckboxes && (!nd.isList() || EnableListCheckboxes) && (!MandatorySubsites || nd.type != "WEB");
                // Row-level item choosing is offered only for nodes whose FARMGUID
                // SPAccessA.IsHomeFarm accepts.
                nd.chooseItems = ChooseItems && SPAccessA.IsHomeFarm(nd.FARMGUID);


                if (MandatorySubsites && nd.type == "WEB")
                {
                    nd.AllChildren = true;
                }
            }

            // The master and detail tables are both bound to the whole list;
            // xcGrid1_DetailTableDataBind narrows each detail table to its row's url.
            xcGrid1.MasterTableView.DataSource = SelectionList;            
            xcGrid1.MasterTableView.DetailTables[0].DataSource = SelectionList;
            // The rebind, which fires ItemDataBound for every row, runs through
            // xcSecurity.RunWithElevatedPrivileges.
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate { xcGrid1.Rebind(); });
            // Columns become resizable only when the grid has more than one row.
            SetColumnResizing(SelectionList.Count > 1);

            // The grid sits in an UpdatePanel, so a partial postback shows the new rows only after
            // this Update call.
            updSelection.Update();
        }

        public void SetColumnResizing(bool resize)
        {
            // Each column is cast to GridColumn to set Resizable.
            foreach (Object c in xcGrid1.Columns)
                ((GridColumn)c).Resizable = resize;
        }

        /// <summary>
        /// Refresh the UpdatePanel surrounding the Picker.
        /// </summary>
        public void UpdatePickerVisuals()
        {
            // The picker trees live in upTreeBuilder, so changes made to them during a partial
            // postback only reach the browser through this call.
            upTreeBuilder.Update();
        }

        public void ToggleView(bool showPicker)
        {
            // The grid panel and the picker panel are shown one at a time.
            pnlSelection.Visible = !showPicker;
            pnlPicker.Visible = showPicker;
            
            // Hiding the picker rebinds the grid from SelectionList, so picker changes must
            // already be copied into SelectionList, as ApplyPicker does, before calling with
            // false.
            if(!showPicker)
                Refresh(SelectionList);
            
            updSelection.Update();
        }

        /// <summary>
        /// Handles a report callback string. Anything not starting with "AddNode(" is ignored and
        /// returns false. The result is true only when the node replaced the grid's list because
        /// the list was empty or held another node type.
        /// </summary>
        public bool Add2SelectionFromReport(string sent)
        {
            bool isNewType = false;
            if (sent.StartsWith("AddNode("))
            {
                PTTreeNode selectedNode = ctrlr.GetSelectionNodeFromReport(sent);
                if (selectedNode != null)
                {
                    selectedNode.AllChildren = selectedNode.IsContainer();

                    // In VAACTION mode the first node switches the control to the grid view so
                    // that it lands in the grid.
                    if (SelectionList.Count == 0 && Mode=="VAACTION")
                    {
                        ToggleView(false);
                    }

                    bool IsHomeFarm = SPAccessA.IsHomeFarm(selectedNode.FARMGUID.ToString());
                    // A node from another farm while the grid is hidden runs the apply handler
                    // directly with null arguments. That handler then branches on the current
                    // request's __EVENTARGUMENT as it would for a click.
                    if (!IsHomeFarm && !xcGrid1.Visible)
                    {
                        btnApply_Click(null, null);
                    }

                    if (xcGrid1.Visible)
                    {
                        // A node already in the selection is skipped, so the grid is not refreshed
                        // and the result stays false.
                        if (!selectedNode.isNodeInSelection(SelectionList))
                        {
                            // Only one node type is kept at a time. Example: a list of two WEB
                            // rows that receives a LIST node is cleared and ends up holding only
                            // that LIST node.
                            if (SelectionList.Count == 0 || (SelectionList.Count > 0 && SelectionList[0].type != selectedNode.type))
                            {
                                SelectionList.Clear();
                                isNewType = true;
                            }

                            SelectionList.Add(selectedNode);
                            Refresh(SelectionList);
                        }
                    }
                    else
                    {
                        
                        // With the picker open, home-farm nodes are inserted into the picker's
                        // result tree under their parent chain; nodes from other farms are not
                        // added on this branch.
                        if (IsHomeFarm)
                        {
                            List<galsaRio.Logic.PTTreeNode> parents = Belvovan.AdminBridge.Logic.Bridge.MenuCommonA.getParentsList(selectedNode);
                            xcAdmin.Logic.MenuCommon.AddNode(selectedNode, TreeBuilderMaster.trResult, TreeBuilderMaster.trvTB, parents);

                            upTreeBuilder.Update();

                        }
                    }
                }
            }
            
            return isNewType;
        }

        /// <summary>
        /// Empties the list and rebinds the grid without raising SelectionChanged; for the main
        /// page selection, Refresh may seed the list again from the query string.
        /// </summary>
        public void ClearSelection()
        {
            SelectionList.Clear();
            Refresh(SelectionList);
        }

        #endregion

        #region Statics

        /// <summary>
        /// Reads the unsuffixed NodeSelection key from the page, whereas Page_Load gives controls
        /// other than the main one a NodeSelectionName suffixed with ClientID.
        /// </summary>
        public static List<galsaRio.Logic.PTTreeNode> getSelection(xcPage page)
        {
            return (List<galsaRio.Logic.PTTreeNode>)page.Properties[SelectionCtrlr.NodeSelection];
        }
        
        /// <summary>
        /// Looks up this control's own key, which Page_Load may have suffixed; the entry is null
        /// after a successful general apply until Refresh stores it again.
        /// </summary>
        public PTTreeNode getCommonScope(xcPage page)
        {
            return (PTTreeNode)page.Properties[CommonScopeName];
        }
        
        /// <summary>
        /// Copies a list of nodes into a picker tree. In replace mode the tree is rebuilt from its
        /// root nodes and each node is inserted under its own parent chain. In add mode, used after
        /// list items are chosen, only the items under the first node's list are touched.
        /// </summary>
        public static void Selection2Picker(List<PTTreeNode> selection, xcTreeView trMenu, TreeNavigation trv, bool AddToExistingNode, 
                                            bool removeExistingChildren, bool removeParentList)
        {
            if (!AddToExistingNode)
            {
                trMenu.Nodes.Clear();
                MenuCommon.AddRootNodes(trMenu, trv, selection);
                foreach (PTTreeNode node in selection)
                {
                    // Works out each node's ancestor chain from the tree's CPURL so that the node
                    // can be attached at its real position.
                    List<PTTreeNode> parents = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetNode4Picker(trv.CPURL, node);

                    MenuCommon.AddNode(node, trMenu, trv, parents);
                }
            }
            else // when using ChooseItems we only update the picker for list items
            {
                if (selection.Count > 0)
                {
                    // The parents are computed from selection[0] only, and every node in the list
                    // is inserted under that same chain.
                    List<PTTreeNode> parents = Belvovan.AdminBridge.Logic.CommonProcessing.ListItemsCommonA.GetListItemParents(selection[0], trv.CPURL);
                    if (removeParentList && parents.Count > 0)
                    {
                        // The parent list's image is swapped through AlterImage with the
                        // "_Disabled" suffix argument.
                        parents[0].image = quaveRex.Logic.CommonProcessing.CommonC.AlterImage(parents[0].image, parents[0].type, "_Disabled");
                    }
                    if (removeExistingChildren && parents.Count > 0)
                    {
                        // The list node's existing children are cleared and RemoveLibNode is
                        // called on it before the new items are added, so earlier choices do not
                        // remain beside the new ones.
                        RadTreeNode listNode = MenuCommon.isNodeInTree(parents[0], trMenu, trv);
                        if(listNode != null)
                            listNode.Nodes.Clear();
                        MenuCommon.RemoveLibNode(parents[0], trMenu, trv);
                    }

                    foreach (PTTreeNode node in selection)
                    {
                        // Fills in a default image by node type, as Refresh does for grid rows.
                        if (string.IsNullOrEmpty(node.image))
                            node.image = trv.getImagebyType(node.type);
                        
                        MenuCommon.AddNode(node, trMenu, trv, parents);
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The controller must exist before Page_Load and before any property that delegates to
            // it; UniqueID is passed in so that per-control keys stay separate.
            ctrlr = new SelectionCtrlr(this, UniqueID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, before the keys are renamed below and before Refresh.
            ctrlr.InitController(ParentPage.SessionId);

            // When there's more than one selection in the page we can't use the shared properties, 
            // which are actually stored in the page object, so we set the session properties with 
            // the user control's name as a suffix.

            if (!isMainPageSelection)
            {
                CommonScopeName = SelectionCtrlr.CommonScope + ClientID;
                NodeSelectionName = SelectionCtrlr.NodeSelection + ClientID;
            }
            if(!IsPostBack)
            {
                List<PTTreeNode> selection = null;
                // True only for the main page selection when NOMS contains "true" in any letter
                // case. It later cuts the selection down to its first node and locks the control.
                bool NOMS = isMainPageSelection && Page.Request.QueryString["NOMS"] != null && (Request.QueryString["NOMS"].ToLower().IndexOf("true") >= 0);

                if (isMainPageSelection)
                {
                    // Passed to GetObjectFromURL; it is true unless the request is a drill-thru.
                    bool BeforeButtonPress = true;
                    
                    var DrillDown = Page.Request.QueryString["DrillThruReport"] != null && (Request.QueryString["DrillThruReport"].ToLower().IndexOf("true") >= 0);
                    if (DrillDown)
                        BeforeButtonPress = false;

                    // The result is used only when it is a List<PTTreeNode>. Otherwise the as-cast
                    // gives null, and loading falls through to the drill-thru and cache branches.
                    selection = MenuCommon.GetObjectFromURL(ParentPage, BeforeButtonPress) as List<PTTreeNode>;

                    bool loadedFromCache = false;
                    if (selection == null)
                    {
                        if (DrillDown)
                        {
                            string FarmGuid = CoreCommon.xc2string(Request.QueryString["FARMGUID"]).Trim();
                            string RootType = CoreCommon.xc2string(Request.QueryString["RootType"]).Trim();
                            string RootGuid = CoreCommon.xc2string(Request.QueryString["RootGuid"]).Trim();
                            string Webguid = CoreCommon.xc2string(Request.QueryString["webguid"]).Trim();
                            string Listguid = CoreCommon.xc2string(Request.QueryString["listguid"]).Trim();

                            // A drill-thru node that cannot be found returns null, which is
                            // recorded as a session timeout.
                            selection = ShrinkSelection4DrillDown(FarmGuid, RootType, RootGuid, Webguid, Listguid);
                            if (selection == null)
                                SessionTimeOut = true;
                        }
                        // Also reached when the drill-thru rebuild failed. ADD, POPUP or
                        // STANDALONE load from the cache, with direction "N" for STANDALONE and
                        // "R" otherwise.
                        if (selection == null && (Page.Request.QueryString["ADD"] != null || Page.Request.QueryString["POPUP"] != null || Page.Request.QueryString["STANDALONE"] != null))
                        {
                            string direction = "R";
                            if (Page.Request.QueryString["STANDALONE"] != null)
                                direction = "N";
                            selection = MenuCommon.GetSelectionFromCache(ParentPage, direction);
                            // Set even if the cache returned null, so the merge step below is
                            // skipped either way.
                            loadedFromCache = true;
                        }
                    }
                    else
                    {
                        // Each node loaded from the URL may have its guid and type overridden by
                        // RootType and RootGuid.
                        foreach (PTTreeNode nd in selection)
                            UpdateTreeNodeFromURL(nd);
                    }

                    // Selections from the URL or a drill-thru go through ApplySelection, and the
                    // controller's SelectionList is then taken as the result. Cached selections,
                    // NOMS and RUNNOW skip this step and are shown as loaded.
                    if (!loadedFromCache && selection != null && selection.Count > 0 && !NOMS && Page.Request.QueryString["RUNNOW"] == null)
                    {
                        ApplySelection(selection);
                        selection = SelectionList;
                    }
                }

                if (selection == null)
                    selection = new List<PTTreeNode>();

                if (NOMS)
                {
                    // Example: three nodes become one, because RemoveRange(1, 2) keeps only the
                    // first.
                    if (selection != null && selection.Count > 1)
                    {
                        selection.RemoveRange(1, selection.Count - 1);
                    }
                    // Setting EnableCheckboxes to false also turns list checkboxes off, and
                    // Disable hides the customise buttons and disables the grid.
                    EnableCheckboxes = false;
                    Disable();
                }
                
                // Refresh seeds an empty selection from the query string and binds the grid.
                Refresh(selection);

                // Initialize the title of the result trees in the Quick Search. 
                TreeBuilderMaster.SourceTitle = xcAdminResources.AvailableItems;
                TreeBuilderMaster.DestinationTitle = xcAdminResources.SelectedItems;
                // Show the Count column in the Quick Search tree (Available Items)
                TreeBuilderMaster.QuickSearch.trv.AddCount = true;
                // The upload's Replace checkbox is shown only when multiple selection is allowed.
                chckReplace.Visible = IsMultiSelection;                
            }
            
            // Both client functions post back through btnApply with an event argument;
            // btnApply_Click reads it from __EVENTARGUMENT to choose its branch.
            string script = " function ItemsChosen() { __doPostBack('" + btnApply.UniqueID + "', 'ItemsChosen');  }" + Environment.NewLine +
                            " function AddToSelection() { __doPostBack('" + btnApply.UniqueID + "', 'AddToSelection');  }";
            // Registered as a startup script on the first load and as a client script block on
            // postbacks, under the same key and type in both cases.
            if (!IsPostBack)
            {
                ScriptManager.RegisterStartupScript(btnApply, btnApply.GetType(), "ItemsChosen", script, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(btnApply, btnApply.GetType(), "ItemsChosen", script, true);
            }

            // The setting is compared with "true" in any letter case; any other value hides the
            // save and load saved-selection buttons.
            bool IsLabMode = CoreCommon.getAppSettings("LABMODE").ToLower() == "true" ? true : false;
            btnSelectSelection.Visible = btnSaveSelection.Visible = IsLabMode; 

            // Raised last, after the selection has been loaded and bound.
            if (AfterLoad != null)
            {
                AfterLoad(sender, e);
            }
        }

        /// <summary>
        /// Overrides a node loaded from the URL using RootType and RootGuid. Only WEBAPP, SITEC and
        /// WEB roots change it: the matching guid field and guid become RootGuid, and type becomes
        /// the root name. Example: RootType=WEB with a non-empty guid G sets WEBGUID and guid to G
        /// and type to "WEB". The node is changed in place and the same object is returned.
        /// </summary>
        private PTTreeNode UpdateTreeNodeFromURL(PTTreeNode selectedNode)
        {
            string RootType = ParentPage.Request.QueryString["RootType"];
            string RootGuid = ParentPage.Request.QueryString["RootGuid"];
            string wapguid = ParentPage.Request.QueryString["WAPGUID"];
            string siteguid = ParentPage.Request.QueryString["SITEGUID"];
            string webguid = ParentPage.Request.QueryString["WEBGUID"];

            if (!string.IsNullOrEmpty(RootType) && !string.IsNullOrEmpty(RootGuid))
            {
                // The Guid constructor throws on a malformed RootGuid, and an empty guid leaves
                // the node unchanged.
                Guid TwinId = new Guid(RootGuid);
                if (TwinId != Guid.Empty)
                {
                    // Enum.Parse throws when RootType is not an SPLevel name; the levels listed
                    // first leave the node as it is.
                    SPLevel treeRootType = (SPLevel)Enum.Parse(typeof(SPLevel), RootType);
                    switch (treeRootType)
                    {
                        case SPLevel.FARM:
                        case SPLevel.WAP:
                        case SPLevel.SITE:
                        case SPLevel.LIBRARY:
                        case SPLevel.LIST:
                        case SPLevel.FOLDER:
                        case SPLevel.ITEM:
                            break;
                        case SPLevel.WEBAPP:
                            selectedNode.WAPGUID = TwinId;
                            selectedNode.guid = TwinId;
                            selectedNode.type = treeRootType.ToString();
                            break;
                        case SPLevel.SITEC:
                            selectedNode.SITEGUID = TwinId;
                            selectedNode.guid = TwinId;
                            selectedNode.type = treeRootType.ToString();
                            break;
                        case SPLevel.WEB:
                            selectedNode.WEBGUID = TwinId;
                            selectedNode.guid = TwinId;
                            selectedNode.type = treeRootType.ToString();
                            break;
                    }
                }
            }
            return selectedNode;
        }

        /// <summary>
        /// Returns null when the node cannot be found, which Page_Load treats as a session timeout;
        /// otherwise it returns a list with one node.
        /// </summary>
        public List<PTTreeNode> ShrinkSelection4DrillDown(string farmguid, string RootType, string RootGuid, string webguid, string listguid)
        {
            // Builds the selection for a drill-thru from the farm, root, web and list guids passed in the URL.

            List<PTTreeNode> selection = new List<PTTreeNode>();

            string actguid = RootGuid;
            string siteguid = null;

            // For WEB roots RootGuid names the site and webguid is the target. Example:
            // RootType=WEB, RootGuid=S, webguid=W looks up W with site S.
            if (RootType == "WEB")
            {
                actguid = webguid;
                siteguid = RootGuid;
            }
            
            // An empty list guid selects the root node itself; for a FARM root the farm guid is
            // used as the target.
            if (listguid == "")
            {
                if (RootType == "FARM")
                {
                    actguid = farmguid;
                }

                PTTreeNode selectedNode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetSelectionNodeMF(farmguid, RootType, actguid, siteguid, webguid);
                if (selectedNode == null)
                    return null;

                // As in Refresh, AllChildren follows IsContainer() for a root node.
                selectedNode.AllChildren = selectedNode.IsContainer();
                selection = new List<PTTreeNode>() { selectedNode };
            }
            else
            {
                //This is a library node
                PTTreeNode libnode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetSelectionNodeMF(farmguid, "LIST", listguid, siteguid, webguid);
                // A list node found on this branch is used without setting AllChildren.
                if (libnode == null)
                    return null;
                Uri u = new Uri(libnode.image, UriKind.RelativeOrAbsolute);
                bool uri = u.IsAbsoluteUri;
                selection = new List<PTTreeNode>() { libnode };
            }

            return selection;
        }

        /// <summary>
        /// Hides only the picker, show-picker and upload buttons; download and the button panel
        /// stay as they were.
        /// </summary>
        public void DisableCustomizeSelection()
        {
            btnPicker.Visible = false;
            btnShowPicker.Visible = false;
            btnUpload.Visible = false;
        }

        public void Disable()
        {
            // On top of hiding the customise buttons, this hides the whole button panel and
            // disables the grid.
            DisableCustomizeSelection();
            pnlButtons.Visible = false;
            xcGrid1.Enabled = false;
        }

        /// <summary>
        /// Upload and download are always hidden; the picker buttons and the button panel follow
        /// ShowPicker, which defaults to false.
        /// </summary>
        public void DisableAllButtons(bool ShowPicker = false)
        {
            btnPicker.Visible = ShowPicker;
            btnShowPicker.Visible = ShowPicker;
            btnUpload.Visible = false;
            btnDownload.Visible = false;
            pnlButtons.Visible = ShowPicker;
        }

        /// <summary>
        /// Reverses Disable and sets EnableCheckboxes, which also turns list checkboxes back on,
        /// then refreshes so the rows pick up editable flags; the upload button is left as it is.
        /// </summary>
        public void ReenableCheckboxes()
        {
            xcGrid1.Enabled = true;
            btnPicker.Visible = true;
            btnShowPicker.Visible = true;
            pnlButtons.Visible = true;
            EnableCheckboxes = true;
            Refresh(SelectionList);
        }

        public void btnPicker_Click(object sender, EventArgs e)
        {
            // The picker result tree is replaced with the current selection before the picker is
            // shown.
            Selection2Picker(SelectionList, TreeBuilderMaster.trResult, TreeBuilderMaster.trvTB, false, false, false);
            ToggleView(true);
            TreeBuilderMaster.Resize();
            
            // The quick-search root is set only while the quick-search tree is empty, so reopening
            // the picker keeps an earlier search.
            if(pnlPicker.Visible && TreeBuilderMaster.QuickSearch.tvQS.Nodes.Count == 0)
            {
                if (isMainPageSelection)
                {
                    // An empty main selection opens the picker at farm level with TopGuid "a";
                    // otherwise the page's root type and guid are used.
                    if (SelectionList.Count == 0)
                    {
                        TreeBuilderMaster.QuickSearch.TopType = "FARM";
                        TreeBuilderMaster.QuickSearch.TopGuid = "a";
                    }
                    else
                    {
                        TreeBuilderMaster.QuickSearch.TopType = xcAdmin.Logic.Actions.GetRootType(ParentPage);
                        TreeBuilderMaster.QuickSearch.TopGuid = xcAdmin.Logic.Actions.GetGuid(ParentPage);
                    }

                }
                else
                {
                    // ScopeNode is used only when AuxScopeSensitive is true.
                    PTTreeNode ScopeNode = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(SelectionList);
                    if (!AuxScopeSensitive)
                        TreeBuilderMaster.QuickSearch.TopType = "FARM";
                    else
                    {
                        TreeBuilderMaster.QuickSearch.TopType = ScopeNode.type;
                        TreeBuilderMaster.QuickSearch.TopGuid = ScopeNode.guid.ToString();
                    }
                }

                // A caller can pass a bool true as sender to skip ShowResults(false); any other
                // sender, including null or the button itself, runs it.
                if (sender == null || !(sender is bool) || !((bool)sender))
                    TreeBuilderMaster.QuickSearch.ShowResults(false);
            }
        }

        public void btnDownload_Click(object sender, EventArgs e)
        {
            // Serialises with xcSchedule.SerializeSelection; ApplyUpload reads files back with
            // xcSchedule.DeserializeSelection.
            MenuCommon.CallDownloadPage(xcAdmin.Logic.xcSchedule.SerializeSelection(SelectionList), btnDownload, updButtons1, "Selection");
        }

        public void btnUpload_Click(object sender, EventArgs e)
        {
            // Opens the picker panel but hides the tree builder in favour of the upload panel, so
            // a later apply takes the upload branch.
            ToggleView(true);
            TreeBuilderMaster.Visible = false;
            pnlUpload.Visible = true;
            upload.ClearAll();
        }

        protected void btnApply_Click(object sender, EventArgs e)
        {
            // AddToSelection merges a cached list, ItemsChosen syncs chosen list items, and any
            // other argument applies whichever picker, upload or saved-selection panel is visible.
            if (Request.Params.Get("__EVENTARGUMENT") == "AddToSelection")
            {
                // The cache key combines "Add2Selection" with the session id; an empty or missing
                // list changes nothing and raises no event.
                List<PTTreeNode> selection = (List<PTTreeNode>)xcCache.getStoredCacheObject("Add2Selection" + ParentPage.SessionId, true);
                
                if (selection != null && selection.Count > 0)
                {
                    ApplySelection(selection);

                    Refresh(SelectionList);

                    if (SelectionChanged != null)
                        SelectionChanged(sender, e);
                }
            }
            else if (Request.Params.Get("__EVENTARGUMENT") == "ItemsChosen")
            {
                // Only xcListItemCopy pages keep the directly chosen item ids in this control's
                // storage map.
                if (ParentPage is xcListItemCopy)
                    DirectItemsStorage = Belvovan.AdminBridge.Logic.CommonProcessing.ListItemsCommonA.getItemsChosenDirect(ParentPage.SessionId);

                // The clicked row index is passed by reference to RefreshItemsSelection, which may
                // change it.
                int IndexAfterSwitchFSRV = this.ClickedRow;

                if (this.pnlSelection.Visible)
                {
                    // From the grid view the chosen items are merged into SelectionList, and the
                    // grid is refreshed only when the helper reports a change.
                    if (Belvovan.AdminBridge.Logic.CommonProcessing.ListItemsCommonA.RefreshItemsSelection(SelectionList, ParentPage.SessionId, ref IndexAfterSwitchFSRV))
                    {
                        Refresh(SelectionList);
                    }
                    // Cleared so that a later ItemsChosen postback does not reuse the old row.
                    this.ClickedRow = -1;
                }
                else
                {
                    // From the picker, the result tree is filled first if empty. -2 is passed in,
                    // and a -1 coming back makes Selection2Picker show the parent list as
                    // disabled.
                    if (this.TreeBuilder.trResult.Nodes.Count == 0)
                        this.TreeBuilder.AddUpdateNodes(false);
                    
                    List<PTTreeNode> selection = new List<PTTreeNode>();
                    IndexAfterSwitchFSRV = -2;

                    if (Belvovan.AdminBridge.Logic.CommonProcessing.ListItemsCommonA.RefreshItemsSelection(selection, ParentPage.SessionId, ref IndexAfterSwitchFSRV))
                    {
                        Selection2Picker(selection, this.TreeBuilder.trResult, this.TreeBuilder.trvTB, true, true, (IndexAfterSwitchFSRV == -1));

                        // When no items came back, the clicked list's children in the result tree
                        // are cleared, and the list node is removed if its info says it is not
                        // enabled.
                        if(selection.Count==0)
                        {
                            RadTreeNode node = MenuCommon.isNodeInTree(TreeBuilderMaster.ClickedListNode, TreeBuilderMaster.trResult, TreeBuilderMaster.trvTB);
                            if (node != null)
                                node.Nodes.Clear();

                            PTTreeNode n = TreeBuilderMaster.trvTB.getNodeInfo(node);
                            if (n != null && !n.isEnabled())
                            {
                                node.Remove();
                            }
                        }

                        this.TreeBuilder.RefreshResultTree();
                    }
                }
            }
            else
            {
                List<string> errmsg = new List<string>();
                bool removed = false;

                // These checks run in order and each one overwrites removed, so with several
                // panels visible the last one decides, while errmsg gathers entries from all of
                // them.
                if (TreeBuilderMaster.Visible)
                {
                    removed = ApplyPicker();
                }

                if (pnlUpload.Visible)
                {
                    removed = ApplyUpload(errmsg);
                }

                if (pnlSaveSelection.Visible)
                {
                    removed = ApplySavedSelectionToList(errmsg);
                }

                if (pnlSelectSelection.Visible)
                {
                    removed = ApplySavedSelectionToGrid(errmsg);
                }

                // Any error, or a true failure result, stops here with a message and leaves the
                // current panel open.
                if (errmsg.Count > 0 | removed)
                {
                    string alertscript;
                    string errmsgcheck = xcAdminResources.NOVALIDSELECTION;

                    // The first error message is shown; with only the failure flag set,
                    // NOVALIDSELECTION is used.
                    if (errmsg.Count > 0)
                        errmsgcheck = errmsg[0];
                    // A duplicate saved-selection name asks for confirmation on the client, with
                    // confirmSaveSelectionCallBackFn as the callback.
                    if (errmsgcheck == xcAdminResources.DuplicateSaveSelection)
                    {
                        alertscript = "radconfirm('" + errmsgcheck + "',confirmSaveSelectionCallBackFn);";
                        ScriptManager.RegisterStartupScript(btnSaveSelection, typeof(xcButton), "Confirm Save Reusable Selection", alertscript, true);
                        updSelection.Update();
                    }
                    else
                    {
                        ShowSelectionOnError = true;
                        xcAdmin.Logic.MenuCommon.ShowMessage(btnPicker, "", errmsgcheck, updSelection);
                    }
                    return;
                }
                // ToggleView(false) below runs Refresh, which stores the scope again from the new
                // list for the main page selection.
                ParentPage.Properties[CommonScopeName] = null;
                
                // Restores the tree builder so that the next picker opening shows the trees
                // instead of the save or load panel.
                if (pnlSaveSelection.Visible || pnlSelectSelection.Visible)
                {
                    TreeBuilderMaster.Visible = true;
                    pnlSaveSelection.Visible = false;
                    pnlSelectSelection.Visible = false;
                }
                ToggleView(false);

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
        }

        
        public bool ApplyPicker()
        {
            // Returns true on failure: an empty picker result, or more than one node when both the
            // SiteUI and Action request values are present. Example: three nodes with both present
            // return true and leave SelectionList unchanged; without them the three nodes replace
            // it.
            List<PTTreeNode> selection = TreeBuilderMaster.trvTB.GetPickerSelection(TreeBuilderMaster.trResult);

            var TestObjFinder = Page.Request["SiteUI"] != null && Page.Request["Action"] != null;
            
            bool conditions = (selection.Count == 0 || (TestObjFinder && selection.Count > 1));

            if (!conditions)
                SelectionList = selection;

            return conditions;
        }

        private bool ApplyUpload(List<string> errmsg)
            {
            try
            {
                // This is the inverse of chckReplace, so a checked Replace box clears
                // SelectionList before the uploaded nodes are merged.
                bool bSelectedReplace = !chckReplace.Checked;

                if (String.IsNullOrEmpty(upload.FileName))
            {
                    // Applying with no file chosen is reported as an error.
                    errmsg.Add(xcAdminResources.MustUploadXMLBeforeApply);
                }
                else
            {
                StreamReader SR = new StreamReader(upload.UploadedStream);
                // The position is reset to 0 so that reading starts at the beginning of the
                // uploaded stream, wherever it currently stands.
                SR.BaseStream.Position = 0;
                string XMLFile = SR.ReadToEnd();
                if (XMLFile != "")
                {
                    List<PTTreeNode> list = xcSchedule.DeserializeSelection(XMLFile);
                    if (list != null && list.Count > 0)
                        {
                        // The upload panel is closed and the tree builder restored only after a
                        // successful merge.
                        if (!bSelectedReplace)
                            SelectionList.Clear();

                        ApplySelection(list);
                        Refresh(SelectionList);
                        pnlUpload.Visible = false;
                        TreeBuilderMaster.Visible = true;
                        upload.ClearAll();
                    }
                    else
                    {
                            // A file that deserialises to no nodes is reported as an invalid
                            // selection.
                            errmsg.Add(xcAdminResources.NOVALIDSELECTION);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into a message instead of being rethrown.
                errmsg.Add(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }

            // Returns true when errmsg holds any entry, including entries added before this call.
            return errmsg.Count > 0;
        }

        /// <summary>
        /// Merges nodes through AddToSelection, passing the quick-search mode and minimum rank.
        /// With the grid, upload or load panel visible, the target is SelectionList. Otherwise it
        /// is the picker's current result, which is then written back to the result tree.
        /// </summary>
        private void ApplySelection(List<PTTreeNode> list)
            {
                bool bIrrelevant = false;

            if (pnlSelection.Visible || pnlUpload.Visible || pnlSelectSelection.Visible)
            {
                bIrrelevant = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.AddToSelection(SelectionList, TreeBuilderMaster.QuickSearch.trv.Mode, list, TreeBuilderMaster.QuickSearch.trv.minimumRank, ParentPage);
            }
            else
            {
                List<PTTreeNode> pickerList = TreeBuilderMaster.trvTB.GetPickerSelection(TreeBuilderMaster.trResult);
                bIrrelevant = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.AddToSelection(pickerList, TreeBuilderMaster.QuickSearch.trv.Mode, list, TreeBuilderMaster.QuickSearch.trv.minimumRank, ParentPage);
                Selection2Picker(pickerList, TreeBuilderMaster.trResult, TreeBuilderMaster.trvTB, false, false, false);
                TreeBuilderMaster.RefreshResultTree();
            }

            // A true result from AddToSelection shows the Irrelevant status message, but only
            // under an xcAdminActions master page.
            if (bIrrelevant)
            {
                MasterPage MasterP = Page.Master;
                if (MasterP != null && MasterP is xcAdminActions)
                {
                    string StatusScript = "SetStatusEx('" + xcAdminResources.Irrelevant + "');";
                    // On postbacks the script goes out as a client script block and the picker
                    // panel is updated; on a first load it is a startup script.
                    if (Page.IsPostBack)
                    {
                        ScriptManager.RegisterClientScriptBlock(TreeBuilder.btnDelete, typeof(xcButton), "SetStatus", StatusScript, true);
                        UpdatePickerVisuals();
                    }

                    else
                        ScriptManager.RegisterStartupScript(TreeBuilder.btnDelete, typeof(xcButton), "SetStatus", StatusScript, true);
                }
            }
        }
        
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves SelectionList as it was. If an upload or saved-selection panel replaced the
            // tree builder, the tree builder is restored and the upload is cleared.
            if (!(TreeBuilderMaster.Visible))
            {
                pnlSaveSelection.Visible = false;
                pnlSelectSelection.Visible = false;
                pnlUpload.Visible = false;
                TreeBuilderMaster.Visible = true;
                upload.ClearAll();
            }
            if (SelectionList != null && SelectionList.Count > 0)
            {
                // The picker result tree is cleaned only when a selection exists; ToggleView then
                // rebinds the grid from the unchanged list.
                TreeBuilderMaster.trvTB.cleanTree(TreeBuilderMaster.trResult);
            }
            ToggleView(false);
        }

        /// <summary>
        /// Sets whether the node of the row includes its children
        /// </summary>
        /// <param name="sender">The object that rises the event</param>
        /// <param name="e">Event args</param>
        protected void chckInclude_CheckedChanged(object sender, EventArgs e)
        {
            xcCheckBox chkInclude = (xcCheckBox)sender;
            // The grid row's index maps straight to SelectionList, because the grid is bound to
            // that list in order.
            GridDataItem gdItem = (GridDataItem)chkInclude.NamingContainer;

            if (gdItem.ItemIndex > -1)
            {
                PTTreeNode addNode = SelectionList[gdItem.ItemIndex];
                addNode.AllChildren = chkInclude.Checked;
                // Checking the box asks DeleteNodeChildren to remove nodes this one now covers,
                // and the grid refreshes only when it reports a removal. Unchecking only clears
                // the flag.
                if(chkInclude.Checked && Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.DeleteNodeChildren(SelectionList, addNode))
                    Refresh(SelectionList);
            }
        }
        
        protected void xcGrid1_ItemCommand(object source, GridCommandEventArgs e)
        {
            // The last remaining row cannot be deleted; the command is cancelled and a message is
            // shown instead.
            if (e.CommandName == "Delete" && SelectionList.Count == 1)
            {
                e.Canceled = true;
                ShowSelectionOnError = true;
                xcAdmin.Logic.MenuCommon.ShowMessage(btnApply, "", xcAdminResources.CannotDeleteRow, upTreeBuilder);
                return;
            }
            
            // Remembers the row for the later ItemsChosen postback and opens the items picker for
            // that node.
            if (e.CommandName == "Choose")
            {
                GridDataItem item = e.Item as GridDataItem;
                if (SelectionList.Count >= item.ItemIndex)
                {
                    ClickedRow = item.ItemIndex;

                    PTTreeNode node = SelectionList[item.ItemIndex];
                    this.TreeBuilder.CallItemsPicker(node, SelectionList);
                }
            }
        }

        protected void xcGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;
                int nodeIdx = e.Item.ItemIndex;

                // Rows of LISTITEM nodes have their Choose button relabelled as Review.
                if (nodeIdx >= 0 && SelectionList[nodeIdx].type == "LISTITEM")
                {
                    xcButton objEditItem = item.FindControl("btnChoose") as xcButton;
                    if (objEditItem != null)
                    {
                        objEditItem.Text = xcAdminResources.Review;

                    }
                }
            }
            
        }

        protected void xcGrid1_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {
            // Each row's detail table shows the nodes that share the row's url data key. Example:
            // two nodes with the same url both appear under each of their rows.
            GridDataItem dataItem = (GridDataItem)e.DetailTableView.ParentItem;
            string url=((dataItem.GetDataKeyValue("url")).ToString());
            e.DetailTableView.DataSource = SelectionList.Cast<PTTreeNode>().Where(nd => nd.url == url).ToList<PTTreeNode>();


        }

        /// <summary>
        /// Delete the node from the selection
        /// <param name="source">The object that rises the event</param>
        /// <param name="e">Event args</param>
        /// </summary>
        protected void xcGrid1_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem item = (GridDataItem)e.Item;

            #region Handle unchoose of list items by deleting the item id from the storage dictionary

            // The row's chosen item ids are removed from DirectItemsStorage before the node itself
            // is removed from the list.
            Belvovan.AdminBridge.Logic.CommonProcessing.ListItemsCommonA.RemoveFromDirectItemsStorage(SelectionList[item.ItemIndex], DirectItemsStorage);
            #endregion
            if (item.ItemIndex > -1)
            {
                SelectionList.RemoveAt(item.ItemIndex);
            }

            // The picker result tree is rebuilt from the shortened list only when it already has
            // nodes.
            if (this.TreeBuilder.trResult != null && this.TreeBuilder.trResult.Nodes.Count > 0)
            {
                Selection2Picker(SelectionList, this.TreeBuilder.trResult, this.TreeBuilder.trvTB, false, false, false);
            }

            Refresh(SelectionList);

            if (SelectionChanged != null)
                SelectionChanged(source, e);
        }

        /// <summary>
        /// to save the new selection in list
        /// </summary>
        /// <param name="errmsg">List of errors</param>
        /// <returns>true/false</returns>
        protected bool ApplySavedSelectionToList(List<string> errmsg)
        {
            // Always returns false; validation errors reach the caller through errmsg, which the
            // caller also checks.
            List<PTTreeNode> selection = SelectionList;
            string selectionName = txtSaveCurrentSelection.Text;

            string selectionDescription = txtCurrentSelectionDescription.Text;
            // A checked Private option saves the selection as private; after a successful save the
            // form goes back to Public.
            bool selectedscope = rbPrivate.Checked;
            List<string> errors = ctrlr.ValidateSaveSelection(selectionName, selection, selectionDescription, selectedscope, "");
            errmsg.AddRange(errors);
            if (errors.Count == 0)
            {

                // The saving user's name is passed through DeClaimName before being stored with
                // the selection.
                string effectiveuser = CoreSPCompatible.DeClaimName(SPAccessA.GetUserName());
                ctrlr.SaveSelectionToSPList(selectionName, selection, selectionDescription, selectedscope, effectiveuser, "");
                //clean the screen to the next selection 
                txtSaveCurrentSelection.Text = "";
                txtCurrentSelectionDescription.Text = "";
                rbPublic.Checked = true;
                rbPrivate.Checked = false;
            }
            return false;
        }

        /// <summary>
        /// to update the selection list grid with the new selection
        /// </summary>
        /// <param name="errmsg">List of errors</param>
        /// <returns>true/false</returns>
        protected bool ApplySavedSelectionToGrid(List<string> errmsg)
        {
            string sxml = "";

            // Only the first selected row is used. With none selected the method returns true, so
            // the caller shows NOVALIDSELECTION.
            foreach (GridDataItem item in grdReusableSelections.SelectedItems)
            {
                sxml = item["SelectionXML"].Text;
                break;
            }
            if (sxml == "")
                return true;

            var selection = ctrlr.DeserializeSaveSelectionXml(sxml);
            // Replace clears SelectionList and lets Refresh store the saved list as the new
            // selection; otherwise the saved nodes are merged in through ApplySelection.
            if (chkReplaceSS.Checked == true)
            {
                SelectionList.Clear();
                Refresh(selection);
            }
            else
            {
                ApplySelection(selection);
                Refresh(SelectionList);
            }

            updSelection.Update();
            return false;
        }

        protected void btnSaveSelection_Click(object sender, EventArgs e)
        {
            ToggleView(true);
            TreeBuilderMaster.Visible = false;

            // Proposes a name and description from the distinct node names with the "Name:" prefix
            // removed. Example: "Name: HR" and "Name: Sales" give the name "HR_Sales" and the
            // description "HR; Sales".
            List<string> lstNamespart = (from p in SelectionList select p.NameWPref.Replace("Name:", "").Trim()).Distinct().ToList();

            txtSaveCurrentSelection.Text = String.Join("_", lstNamespart.ToArray());
            txtCurrentSelectionDescription.Text = String.Join("; ", lstNamespart.ToArray());
            rbPublic.Checked = true;
            rbPrivate.Checked = false;
            pnlSaveSelection.Visible = true;

            updSelection.Update();
            return;

        }

        protected void btnSelectSelection_Click(object sender, EventArgs e)
        {
            // Shows the saved-selection list in place of the picker trees; Rebind fetches the rows
            // through NeedDataSource.
            ToggleView(true);
            TreeBuilderMaster.Visible = false;
            pnlSelectSelection.Visible = true;
            grdReusableSelections.Rebind();

            updSelection.Update();
        }

        protected void grdReusableSelections_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // The list of saved selections comes from the controller on each rebind.
            grdReusableSelections.DataSource = ctrlr.GetSavedSelectionList();
        }
        
        protected void grdReusableSelections_SortCommand(object source, GridSortCommandEventArgs e)
        {
            updSelection.Update();
        }
        
        protected void grdReusableSelections_ItemCommand(object source, GridCommandEventArgs e)
        {
            // Apply is disabled on every grid command and enabled again only by a row click that
            // leaves a row selected.
            btnApply.Enabled = false;

            if (e.CommandName == RadGrid.RowClickCommandName)
            {
                if (e.Item is GridDataItem)
                {
                    btnApply.Enabled = grdReusableSelections.SelectedItems.Count > 0;
                    updSelection.Update();
                }
            }
        }

        protected void grdReusableSelections_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            updSelection.Update();
            // A page size below 1 is rejected by cancelling the change.
            if (e.NewPageSize < 1)
                e.Canceled = true;
        }

        protected void grdReusableSelections_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            updSelection.Update();
        }
        #endregion
    }
}
