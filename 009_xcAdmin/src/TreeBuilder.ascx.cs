/*
 * A user control that pairs a quick-search source tree with a destination tree (trMenu). The user
 * can copy nodes across with buttons, drag and drop or a context menu, reorder or remove them, and
 * open a list-items picker popup. Destination state is held in a TreeNavigation kept in the page's
 * Properties, so every handler in the same page works on the same instance. Most handlers pass the
 * tree work to MenuCommon and then call Update on one UpdatePanel, so only that region refreshes.
 * The mode given to SetMode decides whether checkboxes show and whether drags inside the
 * destination reorder nodes, which happens only in "BUILD". Height lives in ViewState and must be
 * set before Resize is called.
 */
using System;
using System.Linq;
using System.Web.UI;
using Belvovan.Lib;
using Telerik.Web.UI;
using xcAdmin.Logic;
using galsaRio.Logic;
using System.Collections.Generic;
using Belvovan.AdminBridge.Logic.CommonProcessing;

namespace xcAdmin
{
    public class TreeBuilder : System.Web.UI.UserControl
    {
        /// <summary>
        /// These titles are plain fields rather than ViewState, so they hold only what was set
        /// during the current request; Page_Load reads them only on the first load.
        /// </summary>
        private string desttitle = "";
        private string sourcetitle = "";

        #region PUBLIC PROPS

        [System.ComponentModel.Browsable(false)]
        public xcPage xcPage {
            get { return (xcPage)Page; }
        }

        [System.ComponentModel.Browsable(false)]
        public xcTreeView tvQS { get { return QuickSearchUC.tvQS; } }

        [System.ComponentModel.Browsable(false)]
        public xcTreeView trResult { get { return trMenu; } }

        [System.ComponentModel.Browsable(false)]
        public xcButton btnDelete { get { return btnRemove; } }

        [System.ComponentModel.Browsable(false)]
        public xcButton btnAdd { get { return btnMoveNode; } }

        [System.ComponentModel.Browsable(false)]
        public QuickSearch QuickSearch { get { return QuickSearchUC; } }

        [System.ComponentModel.Browsable(false)]
        public UpdatePanel updTreeBuilder { get { return updAll; } }

        protected UpdatePanel updAll;
        protected UpdatePanel updRemove;
        protected UpdatePanel updMenu;
        protected xcPanel pnlChoice;
        protected xcLabel lblExplanation;
        protected xcLabel lblExplanation2;
        protected QuickSearch QuickSearchUC;
        protected xcPanel pnlMiddle;
        protected xcButton btnMoveNode;
        protected xcButton btnRemove;
        protected xcLabel lblTargetTitle;
        protected System.Web.UI.WebControls.LinkButton btnClearAll;
        protected xcPanel pnlResults;
        protected xcTreeView trMenu;
        /// <summary>
        /// Resize reads this plain field when sizing the quick search to 40% of the control's
        /// width.
        /// </summary>
        int width;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// The setter writes this field, but the getter reads only ViewState, so ViewState is the
        /// value that counts.
        /// </summary>
        int height;
        /// <summary>
        /// Height to display
        /// this has no meaning for the main display, just for the popup context.
        /// Hence, in viewState.
        /// </summary>
        public int Height
        {
            get 
            {
                // ViewState is seeded with 0 when empty, so an unset Height returns 0 instead of
                // failing on the unbox of null.
                if (ViewState["ThisHeight"] == null)
                    ViewState["ThisHeight"] = 0;
                return (int)ViewState["ThisHeight"]; 
            }
            set 
            {
                height = value;
                ViewState["ThisHeight"] = value; 
            }
        }
        public string SourceTitle
        {
            get { return sourcetitle; }
            set
            {
                sourcetitle = value;
               
            }
        }


        public bool ShowUniqueListItemsOnly
        {
            // A missing ViewState entry reads as false.
            get { return ViewState["ShowUniqueListItemsOnly"] != null && (bool)ViewState["ShowUniqueListItemsOnly"]; }
            set { ViewState["ShowUniqueListItemsOnly"] = value; }
        }

        public string DestinationTitle
        {
            get { return desttitle; }
            set {
                desttitle = value;
                // Pushing the title to the label right away means a title set after the first load
                // is still shown.
                setDestTitle();
            }
        }

        [System.ComponentModel.Browsable(false)]
        public TreeNavigation trvTB
        {
            get
            {
                // Putting ClientID in the key gives each TreeBuilder on a page its own
                // TreeNavigation; it is created lazily on first access and bound to trMenu's
                // UniqueID.
                if (xcPage.Properties[this.ClientID + "TreeNavigation"] == null)
                    xcPage.Properties[this.ClientID + "TreeNavigation"] = new TreeNavigation(xcPage, trMenu.UniqueID, "FarmNodes1");
                return (TreeNavigation)xcPage.Properties[this.ClientID + "TreeNavigation"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TreeNavigation"] = value;
            }
        }

        bool deleteRoot=false;
        public bool DeleteRoot
        {
            get { return deleteRoot; }
            set { deleteRoot = value; }
        }

        public xcLabel Check2Include
        {
            get { return lblExplanation2; }
        }


        [System.ComponentModel.Browsable(false)]
        public PTTreeNode ClickedListNode
        {
            // The node is kept in ViewState, so the PTTreeNode stored here has to be something
            // ViewState can persist.
            get { return (PTTreeNode)ViewState["ClickedListGuid"]; }
            set { ViewState["ClickedListGuid"] = value; }
        }

        /// <summary>
        /// Reset the tree each time a 'Add' button is pushed?
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool ResetOnAdd
        {
            // The missing entry is seeded with false, so ResetOnAdd is off by default.
            get { if (ViewState["ResetOnAdd"] == null) ViewState["ResetOnAdd"] = false; return (bool)ViewState["ResetOnAdd"]; }
            set { ViewState["ResetOnAdd"] = value; }
        }

        #endregion

        #region protected
        protected void Page_Load(object sender, EventArgs e)
        {
            // Titles and checkbox display are set only on the first request, not on postbacks.
            if (!IsPostBack){
                setDestTitle();
                QuickSearch.TopTitle = sourcetitle;

                // In any mode other than BUILD, USERMGMNTGROUP or LIBONLY, the destination shows
                // checkboxes, which trMenu_NodeCheck handles; in those three modes the label
                // explaining the checkboxes is hidden instead.
                if (trvTB.Mode != "BUILD" && trvTB.Mode != "USERMGMNTGROUP" && trvTB.Mode != "LIBONLY") {

                    trMenu.CheckBoxes = true;

                } else { //hide LABEL
                    Check2Include.Visible = false;
                }

            }
        }

        #endregion

        #region Public methods

        public void setDestTitle()
        {
            // Nothing happens when the label field is null; an empty or null title hides the
            // label.
            if (lblTargetTitle != null)
            {
                lblTargetTitle.Text = desttitle;
                lblTargetTitle.Visible = !String.IsNullOrEmpty(desttitle);
            }
        }

        /// <summary>
        /// Sets the mode for both quicksearch and the tree.
        /// </summary>
        /// <param name="mode"></param>
        public void SetMode(string mode)
        {
            // The tree navigation and the quick search are given the same mode string so both
            // sides behave alike.
            trvTB.Mode = mode;
            QuickSearch.SetMode(mode);
        }


        protected void btnUp_Click(object sender, EventArgs e)
        {
            // true moves the node up and false moves it down; btnRemove is handed over along with
            // the tree.
            MenuCommon.MoveVertically(trMenu, true, trvTB, btnRemove);
            updMenu.Update();
        }

        protected void btnDown_Click(object sender, EventArgs e)
        {
            MenuCommon.MoveVertically(trMenu, false, trvTB, btnRemove);
            updMenu.Update();
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            // deleteRoot is passed through to decide whether the root may be deleted as well.
            MenuCommon.DeleteFromMenu(trMenu, deleteRoot, trvTB);
            updMenu.Update();
        }

        protected void btnMoveNode_Click(object sender, EventArgs e)
        {
            AddUpdateNodes(false);
        }
        protected void btnMoveSubTree_Click(object sender, EventArgs e)
        {
            AddUpdateNodes(true);
        }

        protected void trMenu_SelectedNodeChanged(object sender, Telerik.Web.UI.RadTreeNodeEventArgs e)
        {
            // Ancestors are expanded so the newly selected node is visible, and the node itself is
            // opened.
            if (trMenu.SelectedNode != null) {
                trMenu.SelectedNode.ExpandParentNodes();
                trMenu.SelectedNode.Expanded = true;
            }

            updMenu.Update();

        }

        /// <summary>
        /// Do the drag.
        /// </summary>
        protected void trMenu_NodeDrop(object sender, Telerik.Web.UI.RadTreeNodeDragDropEventArgs e)
        {
            bool updateMenu = false;
            // A drop onto the quick-search tree, on the tree itself or on one of its nodes, is
            // treated as a removal and goes through the same DeleteFromMenu call as the delete
            // button.
            if (e.HtmlElementID == QuickSearchUC.tvQS.ClientID || (e.DestDragNode != null && e.DestDragNode.TreeView.ClientID == QuickSearchUC.tvQS.ClientID)) {

                MenuCommon.DeleteFromMenu(trMenu, deleteRoot, trvTB);
                updateMenu = true;
            } else {

                // Reordering inside the destination happens only in BUILD mode; in other modes the
                // drop is ignored with no panel refresh.
                if (trvTB.Mode != "BUILD") return;
              
                RadTreeNode sourceNode = e.SourceDragNode;
                RadTreeNode destNode = e.DestDragNode;
                RadTreeViewDropPosition dropPosition = e.DropPosition;
                
                // sometimes, source does not have tree info; I am defending against nulls.
                if (sourceNode != null && destNode != null) {

                    // With zero or one selected nodes only the dragged node moves. With several,
                    // each selected node is placed relative to destNode in turn: with Above, A, B,
                    // C end as A B C X, because each InsertBefore lands directly before X; with
                    // Below they end as X C B A.
                    if (sourceNode.TreeView.SelectedNodes.Count <= 1) {

                        PerformDragAndDrop(dropPosition, sourceNode, destNode);

                    } else if (sourceNode.TreeView.SelectedNodes.Count > 1) {

                        foreach (RadTreeNode node in sourceNode.TreeView.SelectedNodes) {
                            PerformDragAndDrop(dropPosition, node, destNode);
                        }

                    }

                    (destNode.TreeView.Page as xcPage).Properties["TREESTORAGE"] = trvTB.RebuildXmlTree(trMenu);

                    updateMenu = true;
                
                }

            }

            // The menu panel is refreshed only when a removal or a move actually took place.
            if (updateMenu) updMenu.Update();

        }

        protected void QuickSearchUC_ContextMenuItemClick(object sender, RadTreeViewContextMenuEventArgs e)
        {
            // The menu value picks the action: copy a subtree, highlight all or only immediate
            // children in the quick search, or open the items picker for the clicked node.
            switch (e.MenuItem.Value)
            {
                case "Subtree":
                    AddUpdateNodes(true);
                    break;
                case "All":
                    QuickSearchUC.HighlightChildren(e.Node, true);
                    break;
                case "Immediate":
                    QuickSearchUC.HighlightChildren(e.Node, false);
                    break;
                case "ChooseItems":
                    //choose only from subtree
                    List<PTTreeNode> selection = trvTB.GetPickerSelection(trResult);
                    PTTreeNode node = QuickSearchUC.trv.getNodeInfo(e.Node);
                    CallItemsPicker(node, selection);
                    break;

            }


        }


        /// <summary>
        /// For when we drag quicksearch -> app tree
        /// </summary>
        protected void source_tree_onDrop(object sender, Telerik.Web.UI.RadTreeNodeDragDropEventArgs e)
        {

            // Only drops whose target is the destination tree element, or a node inside that tree,
            // are handled; any other target returns at once.
            if (e.HtmlElementID != trMenu.ClientID && !(e.DestDragNode != null && e.DestDragNode.TreeView.ClientID == trMenu.ClientID))
                return;


            RadTreeNode sourceNode = e.SourceDragNode;
            RadTreeNode destNode = e.DestDragNode;
            RadTreeViewDropPosition dropPosition = e.DropPosition;

            // The drop target becomes the only selected node in trMenu before AddUpdateNodes runs.
            if (destNode != null) {

                destNode.TreeView.ClearSelectedNodes();
                destNode.Selected = true;
            }

            // In BUILD mode a drop on empty tree space, with no target node, adds nothing; in
            // other modes nodes are added even without a target node.
            if (destNode != null || trvTB.Mode != "BUILD") {


                AddUpdateNodes(false);
            }

        }

        private static void PerformDragAndDrop(RadTreeViewDropPosition dropPosition, RadTreeNode sourceNode,
            RadTreeNode destNode) {

            // Moving a node onto itself or into one of its own descendants is refused, since
            // detaching the source would also detach the target.
            if (sourceNode.Equals(destNode) || sourceNode.IsAncestorOf(destNode)) {
                return;
            }

            // The node is detached from its current owner, a parent node or the tree, before it is
            // reinserted at its new place.
            sourceNode.Owner.Nodes.Remove(sourceNode);

            switch (dropPosition) {

                case RadTreeViewDropPosition.Over:
                    if (!sourceNode.IsAncestorOf(destNode)) {
                        destNode.Nodes.Add(sourceNode);
                    }

                    break;
                case RadTreeViewDropPosition.Above:
                    destNode.InsertBefore(sourceNode);
                    break;

                case RadTreeViewDropPosition.Below:
                    destNode.InsertAfter(sourceNode);
                    break;

            }

        }


        /// <summary>
        /// This is the 'normal' method to call
        /// </summary>
        /// <param name="blnSubtree"></param>
        public void AddUpdateNodes(bool blnSubtree)
        {
            // After adding, both the remove panel and the menu panel are refreshed.
            AddNodes(blnSubtree);

            updRemove.Update();
            updMenu.Update();
        }


        /// <summary>
        /// Resize control AFTER height has been set.
        /// </summary>
        public void Resize()
        {
            // The quick search is given 57 px less than the control and the tree 72 px less. For
            // example, a Height of 600 gives 543 and 528, and a Width of 1000 gives a quick search
            // width of 400; a Width of 0 leaves the quick search width as it was.
            QuickSearchUC.Height = this.Height - 57;
            QuickSearchUC.Resize();

            if (this.Width != 0){
                QuickSearchUC.Width = (int)(width * .4);
            }
            trMenu.Height = System.Web.UI.WebControls.Unit.Pixel(this.Height-72);
            pnlChoice.Height = this.Height;
        }

        /// <summary>
        /// Resize and set the height
        /// </summary>
        /// <param name="iHeight"></param>
        public void Resize(int iHeight)
        {
            // The setter writes ViewState first, so the Resize call that follows reads the new
            // height.
            Height = iHeight;
            Resize();
        }

        #endregion


        #region private
        private void AddNodes(bool blnSubtree)
        {
            // When ResetOnAdd is set, the destination is cleared before each add; null sender and
            // args are passed because the handler does not use them.
            if (ResetOnAdd)
                btnClearAll_Click(null, null);

            int topNodes = trMenu.Nodes.Count;

            // MenuCommon copies from the quick search into trMenu and reports whether anything was
            // added.
            bool bHasAdded = MenuCommon.AddNodes(QuickSearch.tvQS, trMenu, blnSubtree, QuickSearch.trv, trvTB, btnRemove);
            
            // A successful add refreshes the quick-search visuals; when nothing was added, only
            // the remove panel is refreshed.
            if (bHasAdded)
                QuickSearchUC.UpdateVisuals();
            else
                Refresh4Popup();


        }

        #endregion

        #region public API
        /// <summary>
        /// Resets the entire control.
        /// </summary>
        public void Reset()
        {
            QuickSearchUC.Reset();
            QuickReset();
        }
        /// <summary>
        /// Reset ONLY the manage tree navigation; keep the QS unchanged.
        /// </summary>
        public void QuickReset()
        {
            // The tree is cleaned through trvTB, its menu nodes are deleted, and iMenuItemId is
            // set to -1; the quick search is left untouched.
            trvTB.cleanTree(trResult);
            MenuCommon.DeleteFromMenu(trMenu, deleteRoot, trvTB);
            trvTB.iMenuItemId = -1;

        }

        /// <summary>
        /// Rebuilds only the action tree.
        /// </summary>
        public void RefreshResultTree()
        {
            updMenu.Update();
        }

        public void Refresh4Popup()
        {
            updRemove.Update();
        }

        /// <summary>
        /// Performs the submittal to see if we need to ask child items
        /// </summary>
        /// <param name="node"></param>
        /// <param name="selection"></param>
        public void CallItemsPicker(PTTreeNode node, List<PTTreeNode> selection)
        {

            // The current selection is stored under the session id and the list guid, and the same
            // session id and guid are then passed in the popup's query string.
            ListItemsCommonA.GetAndStoreListSelection(xcPage.SessionId, -1, selection, node.guid);
            ClickedListNode = node;
            string extraquery = "";

            // The MODE=P check runs after MODE=M and overwrites it, so P wins when both apply. A
            // copy page that deletes on choose and has a LISTITEM node gets "&MODE=P&type=ITEM".
            if (xcPage is xcListItemCopy)
                extraquery = "&MODE=M";

            if (SelectionCommonA.shouldDeleteListIfItemsChosen(xcPage))
                extraquery = "&MODE=P";
          
            if (node.type == "LISTITEM")
                extraquery += "&type=ITEM";

            // The popup is opened through the client-side OpenPageEx function at 800 by 600, with
            // the site, web and list guids taken from the node.
            string script = "OpenPageEx('xcListItemsPicker.aspx?SITEGUID=" + node.SITEGUID.ToString() +
                "&WEBGUID=" + node.WEBGUID.ToString() +
                "&LISTGUID=" + node.guid.ToString() +
                "&ShowUniqueOnly="+ShowUniqueListItemsOnly.ToString() +
                "&SessionId=" + xcPage.SessionId + extraquery + "','ChooseItems',800,600);";

            // Registering the script with ScriptManager under a fixed key makes OpenPageEx run
            // when the response reaches the browser, including after a partial postback.
            ScriptManager.RegisterStartupScript(btnRemove, typeof(xcButton), "toggleItemsPicker", script, true);

            updRemove.Update();

        }



        public void ClearTargetMenuNodes()
        {

            // In action mode the whole tree is emptied; otherwise the first root node is kept, its
            // children are cleared and it becomes the selected node; an empty tree is left as it
            // is.
            if (trvTB.isActionMode()) {
                trMenu.Nodes.Clear();

            } else if (trMenu.Nodes.Count > 0) {
                trMenu.Nodes[0].Nodes.Clear();
                trMenu.Nodes[0].Selected = true;
            }
        }

        public void ClearTargetMenu()
        {
            ClearTargetMenuNodes();
            updMenu.Update();
        }

        /// <summary>
        /// Clears context trees in quicksearch and the action menu
        /// </summary>
        protected void btnClearAll_Click(object sender, EventArgs e)
        {
            // AddNodes also calls this handler with null arguments, so it must not rely on sender
            // or e.
            trvTB.cleanTree(trResult);
            ClearTargetMenu();
        }
        #endregion


        /// <summary>
        /// If you click a node, it becomes enabled immediately.
        /// Also, if you click all children, remove the tree.
        /// </summary>
        protected void trMenu_NodeCheck(object sender, RadTreeNodeEventArgs e)
        {

            // getNodeInfo may return null; in that case only the checkbox-and-children step below
            // applies.
            PTTreeNode clickedNode = trvTB.getNodeInfo(e.Node);
            bool updateMenu = false;

            if (clickedNode != null) {
            
                // AllChildren follows the checkbox state both when it is checked and when it is
                // cleared.
                clickedNode.AllChildren = e.Node.Checked;

                if (clickedNode.type == "WEB" || (clickedNode.isList())) {

                    // A WEB or list node that is not yet enabled switches to its enabled image
                    // when checked; clearing the checkbox does not switch it back.
                    if (!MenuCommon.IsNodeEnabled(e.Node) && e.Node.Checked) {
                        clickedNode.image = MenuCommon.GetEnabledImage(clickedNode.image);
                        e.Node.ImageUrl = clickedNode.image;
                        updateMenu = true;    
                    }
                    

                }
            }

            // Checking a node that has children removes those children and selects the node, so
            // the single check stands for the whole subtree.
            if (e.Node.Checked && e.Node.Nodes.Count > 0) {
                e.Node.Nodes.Clear();
                e.Node.Selected = true;
                updateMenu = true;
            }

            if (updateMenu)
                updMenu.Update();
        }
    }
}
