/*
 * Provides a search box for a name, a URL and an optional group name, with a Telerik tree of
 * search results below it. On first load, Page_Load sets the search scope (TopType, TopGuid,
 * TopFarm) through Actions. The Go button, Reset and the two checkbox handlers all go through
 * ShowResults. ShowResults builds an XmlDocument with the shared TreeNavigation helper and fills
 * the tree from it; when cached search applies, it also adds nodes from rows returned by
 * SearchCommon.Search. Scope and helper state live in xcPage.Properties under keys prefixed with
 * ClientID, so each instance on a page keeps its own values across calls. Tree and menu events are
 * passed on to the host page through the public events.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using xcAdmin.Logic;
using galsaRio.Logic;
using galsaRio.Search;
using System.Data;
using System.Text;
using System.Web;
using System.Xml;
using Node = Telerik.Web.UI.RadTreeNode;
using Telerik.Web.UI;
using SearchCommon = galsaRio.Search.SearchCommon;

#endregion

namespace xcAdmin
{
    public class QuickSearch : System.Web.UI.UserControl
    {
        #region Controls
        protected UpdatePanel updSearch;
        public xcCheckBox chkExpand;
        protected xcPanel pnlSearch;
        protected xcLabel lblTitle;
        protected xcLabel lblGroup;
        protected xcTextBox txtGroupName;
        protected xcCheckBox chkShowNoPermsGroups;
        protected xcLabel lblName;
        protected xcTextBox txtName;
        protected ImageButton btnGo;
        protected xcLabel lblURL;
        protected xcTextBox txtURL;
        protected xcPanel pnlTree;
        protected xcTreeView tvQSearch;
        protected RadTreeViewContextMenu EmptyMenu1;
        protected RadTreeViewContextMenu FARMSMenu;
        protected RadTreeViewContextMenu WAPSMenu;
        protected RadTreeViewContextMenu SITESMenu;
        protected RadTreeViewContextMenu WEBSMenu;
        protected RadTreeViewContextMenu LISTSMenu;
        protected RadTreeViewContextMenu GROUPSMenu;
        protected RadTreeViewContextMenu USERSMenu;
        protected RadTreeViewContextMenu SubtreeMenu;
        protected RadTreeViewContextMenu SubtreeMenuList;
        #endregion
        #region Events
        public delegate void BeforeSearchEventDelegate(object sender, EventArgs e);
        public event BeforeSearchEventDelegate BeforeSearch;

        public delegate void TreeNodeClickEventDelegate(object sender, EventArgs e);
        public event TreeNodeClickEventDelegate TreeNodeClick;

        public delegate void TreeNodeCheckedEventDelegate(object sender, RadTreeNodeEventArgs e);
        public event TreeNodeCheckedEventDelegate TreeNodeChecked;

        public delegate void TreeDropEventDelegate(object sender, RadTreeNodeDragDropEventArgs e);
        public event TreeDropEventDelegate TreeDrop;

        public delegate void ContextMenuItemClickEventDrelegate(Object sender, RadTreeViewContextMenuEventArgs e);
        public event ContextMenuItemClickEventDrelegate ContextMenuItemClick;

        #endregion
        #region Accessors & Setters
        [System.ComponentModel.Browsable(false)]
        public xcPage xcPage
        {
            get { return (xcPage)Page; }
        }

        [System.ComponentModel.Browsable(false)]
        public xcTreeView tvQS
        {
            get
            {
                return tvQSearch;
            }
        }

        public xcPanel PnlSearch
        {
            get { return pnlSearch; }
        }
        #region Width / Height
        /// <summary>
        /// width 0 means the panel fills its container. heightOffset is the room kept for the
        /// search fields above the tree, and heightScroll is also taken off the tree height.
        /// </summary>
        private int width, height, heightOffset = 90, heightScroll = 14;

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        #endregion
        /// <summary>
        /// Created empty on first read and kept in page properties. While it is empty, cached
        /// results are not filtered; once it holds any Guid, ShowResults adds only SITE children
        /// whose guid is in the list.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public List<Guid> AvailableOnlySites
        {
            get
            {
                if (xcPage.Properties[this.ClientID + "AvailableOnlySites"] == null)
                {
                    xcPage.Properties[this.ClientID + "AvailableOnlySites"] = new List<Guid>();
                }
                return (List<Guid>)xcPage.Properties[this.ClientID + "AvailableOnlySites"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "AvailableOnlySites"] = value;
            }
        }
        /// <summary>
        /// Created lazily for the tree's UniqueID and stored per ClientID, so its Mode and data are
        /// shared by every later call during the request.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public TreeNavigation trv
        {
            get
            {
                if (xcPage.Properties[this.ClientID + "TreeNavigation"] == null)
                {
                    xcPage.Properties[this.ClientID + "TreeNavigation"] = new TreeNavigation(xcPage, this.tvQSearch.UniqueID, "FarmNodes");
                }
                return (TreeNavigation)xcPage.Properties[this.ClientID + "TreeNavigation"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TreeNavigation"] = value;
            }
        }
        /// <summary>
        /// Defaults to "FARM" on first read when no scope has been stored yet.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string TopType
        {
            get
            {
                if (xcPage.Properties[this.ClientID + "TopType"] == null)
                {
                    xcPage.Properties[this.ClientID + "TopType"] = "FARM";
                }
                return (string)xcPage.Properties[this.ClientID + "TopType"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TopType"] = value;
            }
        }
        /// <summary>
        /// When nothing has been held, it falls back to the current TopGuid without storing it, so
        /// the fallback follows later changes to TopGuid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string TopGuidHolder
        {
            get
            {
                if (xcPage.Properties[this.ClientID + "TopGuidHolder"] == null)
                {
                    return (string)xcPage.Properties[this.ClientID + "TopGuid"];
                }
                return (string)xcPage.Properties[this.ClientID + "TopGuidHolder"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TopGuidHolder"] = value;
            }
        }
        /// <summary>
        /// On first read it copies the stored TopType value and keeps it. If TopType was never
        /// stored, it returns null and tries again on the next read.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string TopTypeHolder
        {
            get
            {
                if (xcPage.Properties[this.ClientID + "TopTypeHolder"] == null)
                {
                    xcPage.Properties[this.ClientID + "TopTypeHolder"] = xcPage.Properties[this.ClientID + "TopType"];
                }
                return (string)xcPage.Properties[this.ClientID + "TopTypeHolder"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TopTypeHolder"] = value;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public string TopGuid
        {
            get
            {
                return (string)xcPage.Properties[this.ClientID + "TopGuid"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TopGuid"] = value;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public string TopFarm
        {
            get
            {
                return (string)xcPage.Properties[this.ClientID + "TopFarm"];
            }
            set
            {
                xcPage.Properties[this.ClientID + "TopFarm"] = value;
            }
        }
        /// <summary>
        /// Treated as true until a value is stored.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool AllowMultiFarm { get {
            if (xcPage.Properties[this.ClientID + "AllowMultiFarm"] == null)
                return true;
            return (bool)xcPage.Properties[this.ClientID + "AllowMultiFarm"]; 
        }
            set { xcPage.Properties[this.ClientID + "AllowMultiFarm"] = value; }
        }
        private string toptitle = "";
        /// <summary>
        /// Setting it updates the label at once. setTopTitle checks lblTitle for null because the
        /// property may be set before the child controls exist.
        /// </summary>
        public string TopTitle
        {
            get { return toptitle; }
            set
            {
                toptitle = value;
                setTopTitle();
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// The layout, scope and title work runs only on the first request. Later postbacks keep
        /// that state in the control and page properties and only register the script again.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (xcPage.isMainPage)
                {
                    lblName.Attributes.Add("style", "color:white;");
                    lblURL.Attributes.Add("style", "color:white;");
                    tvQS.CssClass = "TreeView, rtvNavTreeView";
                }
                this.Resize();

                // The scope read here is the starting point that chkExpand_CheckedChanged saves
                // into the holder properties and later restores.
                this.TopType = Actions.GetRootType(this.xcPage);
                this.TopGuid = Actions.GetGuid(this.xcPage);
                this.TopFarm = Actions.GetFarm(this.xcPage);

                if (!string.IsNullOrEmpty(this.TopTitle))
                {
                    // "@" means "no title": setting it to empty makes setTopTitle hide the label.
                    if (this.TopTitle == "@")
                    {
                        this.TopTitle = "";
                    }
                    else
                    {
                        setTopTitle();
                    }
                }
                SearchCommon.SetClickOnEnter(this.txtName, this.btnGo);
                SearchCommon.SetClickOnEnter(this.txtURL, this.btnGo);
                SearchCommon.SetClickOnEnter(this.txtGroupName, this.btnGo);
                ExpandScopeVisibility();
                // At farm scope there is nothing wider to expand to unless multi-farm choosing is
                // switched on. In that case the box is locked checked, so chkExpand_CheckedChanged
                // cannot run from it.
                if (TopType == "FARM")
                {
                    if (!AllowMultiFarm || (AllowMultiFarm && !SNames.IsTrue("MULTIFARMCHOOSE")))
                    {
                        chkExpand.Checked = true;
                        chkExpand.Enabled = false;
                    }
                }
            }
            // Runs on every request, postbacks included. The version query string changes the
            // script URL whenever the version changes, so a browser does not reuse an older cached
            // copy.
            ScriptManager.RegisterClientScriptInclude(tvQS, typeof(xcTreeView), "QuickSearchScript", "Scripts/Picker.js?P=" + Common.GetCPCurrentVersion(false));
        }

        public void setTopTitle()
        {
            if (this.lblTitle != null)
            {
                this.lblTitle.Text = toptitle;
                this.lblTitle.Visible = !string.IsNullOrEmpty(toptitle);
            }
        }

        /// <summary>
        /// An empty CSS value falls back to the "Label" class before the title text is applied
        /// through setTopTitle().
        /// </summary>
        public void setTopTitle(String title, String CSS)
        {
            if (string.IsNullOrEmpty(CSS))
            {
                CSS = "Label";
            }
            this.lblTitle.CssClass = CSS;
            this.toptitle = title;
            setTopTitle();
        }
        /// <summary>
        /// A width of 0 or less leaves the tree width unset and makes the panel 100%. A height is
        /// applied only when it is larger than heightOffset.
        /// </summary>
        public void Resize()
        {
            if (this.width > 0)
            {
                this.pnlSearch.Width = Unit.Pixel(this.width);
                this.tvQS.Width = Unit.Pixel(this.width - 5);
            }
            else
            {
                this.pnlSearch.Width = Unit.Percentage(100);
            }

            this.txtGroupName.Width = Unit.Percentage(98);
            this.txtName.Width = Unit.Percentage(98);
            this.txtURL.Width = Unit.Percentage(98);
            if (height > heightOffset)
            {
                this.pnlSearch.Height = Unit.Pixel(height);

                // The second check overrides the first. Example with height 400: group box visible
                // on a postback gives 400-90-25-14 = 271; first request with txtName hidden gives
                // addedHeight -60, so 400-90+60-14 = 356.
                int addedHeight = 0;
                if (this.txtGroupName.Visible)
                {
                    addedHeight = 25;
                }
                if (!this.Page.IsPostBack && !this.txtName.Visible)
                {
                    addedHeight = -(this.heightOffset) + 30;
                }
                this.tvQSearch.Height = Unit.Pixel(height - heightOffset - addedHeight - heightScroll);
            }
        }
        public void UpdateVisuals()
        {
            updSearch.Update();
        }
        /// <summary>
        /// Uses txtName.Visible as the current state, so calling it twice with the same value does
        /// not shift the height twice. The tree grows or shrinks by heightOffset-35 = 55 pixels
        /// (for example 271 becomes 326 when hiding); the group controls are left as they are.
        /// </summary>
        public void ToggleTop(bool blnVisible)
        {
            if (this.txtName.Visible != blnVisible)
            {
                this.lblName.Visible = blnVisible;
                this.lblURL.Visible = blnVisible;
                this.txtName.Visible = blnVisible;
                this.txtURL.Visible = blnVisible;
                this.btnGo.Visible = blnVisible;
                int h = (int)this.tvQSearch.Height.Value;
                if (!blnVisible)
                    h += this.heightOffset - 35;
                else
                    h -= this.heightOffset - 35;
                this.tvQSearch.Height = Unit.Pixel(h);
            }
        }
        public void ShowResults(bool blnTopNodeOnly)
        {
            string sURL = this.txtURL.Text.Trim();
            // With site scope and no filters, the URL filter becomes "/", so the later blnAll
            // argument is true even though the user typed nothing.
            if (TopType == "SITE" && txtName.Text == "" && txtURL.Text == "")
            {
                sURL = "/";
            }
            bool blnDeepSiteCollections = (LibCommon.getAppSettings("DeepSiteCollections").ToLower() == "true");
            DataTable dt = null;
            bool blnCachedSearch = false;
            // Cached search needs the CACHEDSEARCH setting and no top-node-only request. Below
            // site level it also needs DeepSiteCollections. With any filter text it is used; with
            // none, it is used only for deep site collections below farm scope.
            if (LibCommon.getAppSettings("CACHEDSEARCH").ToLower() == "true" &&
                ((TopType != "SITE") || ((TopType == "SITE") & blnDeepSiteCollections)) &&
                !blnTopNodeOnly)
            {
                if (txtName.Text != "" || txtURL.Text != "" || txtGroupName.Text != "")
                {
                    blnCachedSearch = true;
                }
                else
                {
                    blnCachedSearch = blnDeepSiteCollections && TopType != "FARM";
                }
            }
            // In a cached search the XML tree is built with only its top node, and the rows from
            // SearchCommon.Search then supply the matches beneath it.
            bool blnTopOnly = blnTopNodeOnly | blnCachedSearch;

            bool blnShowNoPermsGroups = false;
            if (chkShowNoPermsGroups.Visible)
            {
                blnShowNoPermsGroups = chkShowNoPermsGroups.Checked;
            }
            XmlDocument doc = trv.BuildXmlTree(this.TopType, this.TopGuid,
                                               txtName.Text.Trim(), sURL, txtGroupName.Text, blnTopOnly, TopFarm, blnShowNoPermsGroups);

            this.ShowResults(doc, ((txtName.Text != "" || sURL != "" || txtGroupName.Text != "") || blnTopOnly));

            if (blnCachedSearch && !blnTopNodeOnly)
            {
                StringBuilder query = new StringBuilder(150);
                query.Append(galsaRio.Search.SearchCommon.Encode3PieceValue(null, txtName));
                query.Append(galsaRio.Search.SearchCommon.Encode3PieceValue(null, txtURL));
                query.Append(galsaRio.Search.SearchCommon.Encode3PieceValue(null, txtGroupName));
                // Tree node 0 is the top node just rebuilt by ShowResults(doc, ...). It is passed
                // as the search scope, so this line expects the tree to have at least one node.
                PTTreeNode n = trv.getNodeInfo(tvQS.Nodes[0]);

                // Runs of two spaces are removed first, then any remaining single spaces become
                // ';'. For example, "a b  c" becomes "a bc" and then "a;bc".
                dt = SearchCommon.Search(query.ToString().Replace("  ", "").Replace("  ", " ").Replace(" ", ";"), Actions.EnsureGuid(TopType, TopGuid), TopType, new List<PTTreeNode> { n });
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "ShowResults -Cached:" + dt.Rows.Count + " rows were retrieved", CoreCommon.NavigationSwitch);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // In SITE mode only rows whose byte IsSite column equals 1 become nodes; in
                    // other modes every row is used.
                    if (!(trv.Mode == "SITE") || (byte)dt.Rows[i]["IsSite"] == 1)
                    {
                        PTTreeNode curNode;
                        List<PTTreeNode> parents;
                        CreateResultNode(dt.Rows[i], out curNode, out parents);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "ShowResults -Cached: Node" + curNode.WEBNAME + " " + curNode.type + " " + curNode.guid + ": " + parents.Count + " parents were found", CoreCommon.NavigationSwitch);
                        // The parent list lets AddNode place the result under its ancestor nodes
                        // instead of at the root.
                        Node h = MenuCommon.AddNode(curNode, tvQS, trv, parents);
                        // Outside SITE and USERMGMNT modes, the lists of each matched web are
                        // loaded into its XML node and added as child tree nodes.
                        if (!(trv.Mode == "SITE") && !(trv.Mode == "USERMGMNT"))
                        {
                            curNode = trv.getNodeInfo(h);
                            XmlNode nodeXml = trv.getNodeInfo(h).xmlNode;
                            trv.getLists(nodeXml, curNode, "");
                            foreach (XmlNode childList in nodeXml.ChildNodes)
                            {
                                bool blnHasAccess = true;
                                if (this.AvailableOnlySites.Count > 0 && childList.Attributes["type"].Value == "SITE")
                                {
                                    string l = childList.Attributes["guid"].Value;
                                    // The Guid constructor throws if the guid attribute is not a
                                    // valid Guid string, which stops the whole result loop.
                                    Guid g = new Guid(l);
                                    blnHasAccess = this.AvailableOnlySites.Contains(g);
                                }
                                if (blnHasAccess)
                                {
                                    trv.createNodeFromXML(childList, h, curNode.iNodeId, true, tvQS);
                                }
                            }
                        }
                    }
                }
                // Expanding everything makes every cached match visible without further clicks.
                if (!blnTopNodeOnly && !(trv.Mode == "SITE")&& !(trv.Mode == "USERMGMNT"))
                {
                    tvQS.ExpandAll();
                }
            }
            // The lone top node is switched to client-side expansion, so opening it happens in the
            // browser rather than through a server request.
            if (blnTopNodeOnly)
            {
                if (this.tvQSearch.Nodes.Count >= 1)
                {
                    tvQSearch.Nodes[0].ExpandMode = TreeNodeExpandMode.ClientSide;
                }
            }
        }
        /// <summary>
        /// Maps one search row to a detached node whose ids are -1. In SITE mode it is a site node
        /// built from the SITE columns; otherwise it is a web node that also records its site.
        /// Leading dots are stripped from the web name, so "..Team" becomes "Team". Any malformed
        /// Guid column makes the Guid constructor throw.
        /// </summary>
        public void CreateResultNode(DataRow row, out PTTreeNode nd, out List<PTTreeNode> parents)
        {
            String type = "WEB";
            if (trv.Mode == "SITE")
            {
                type = "SITE";
                nd = new PTTreeNode(-1, new Guid(row["SITEGUID"].ToString()),
                    type, row["SITE"].ToString(), row["SITEURL"].ToString(), -1);
            }
            else
            {
                var webName = row["WEB"].ToString();
                while (webName.StartsWith("."))
                {
                    webName = webName.Substring(1);
                }
                nd = new PTTreeNode(-1, new Guid(row["WEBGUID"].ToString()),
                    type, webName, row["WEBURL"].ToString(), -1);
                nd.SITEGUID = new Guid(row["SITEGUID"].ToString());
                nd.SITENAME = row["SITE"].ToString();
            }
            nd.WAPGUID = new Guid(row["WAPGUID"].ToString());
            nd.FARMGUID = new Guid(row["FARMGUID"].ToString());
            nd.image = this.trv.getImagebyType(type);
            // The parents come from the node's own guids, so the WAPGUID and FARMGUID assignments
            // above must come before this call.
            parents = SPAccessA.getParentsList(nd);
        }
        public void ShowResults(XmlDocument doc, bool blnAll)
        {
            // populateTreeFromXML is given the property key, not the document, so the document
            // must be stored under that key first.
            xcPage.Properties[this.ClientID + "FarmTree"] = doc;
            trv.populateTreeFromXML(tvQSearch, ClientID + "FarmTree", blnAll, true);
            // After collapsing, only the root and its children that have subnodes are opened
            // again. When blnAll is false, each such child's whole subtree is expanded as well.
            this.tvQS.CollapseAllNodes();
            if (this.tvQS.Nodes.Count > 0)
            {
                this.tvQS.Nodes[0].Expanded = true;
                foreach (Node n in this.tvQS.Nodes[0].Nodes)
                {
                    // When SPAccessC.isClientOM is true, WEB children stay closed, and their nodes
                    // are not expanded further.
                    if (trv.getNodeInfo(n).type == "WEB" && SPAccessC.isClientOM)
                    {
                        n.Expanded = false;
                        continue;
                    }
                    if (n.Nodes.Count > 0)
                    {
                        n.Expanded = true;
                        if (!blnAll)
                        {
                            n.ExpandChildNodes();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The mode is stored on the shared TreeNavigation, so it is the Mode that ShowResults and
        /// CreateResultNode read afterwards.
        /// </summary>
        public void SetMode(string mode)
        {
            this.trv.Mode = mode;
            if (mode == "USERMGMNTGROUP")
            {
                this.lblGroup.Visible = true;
                this.txtGroupName.Visible = true;
                this.chkShowNoPermsGroups.Visible = !SPAccessC.isClientOM;
                int showNoPermSPGroups = Common.GetShowNoPermsSPGroupsSetting();
                // Setting values 1 and 2 both start the box checked; any other value leaves it
                // unchecked.
                this.chkShowNoPermsGroups.Checked = showNoPermSPGroups == 1 || showNoPermSPGroups == 2;
            }
            // Picker modes allow drag and drop and multiple selection. Only NAVIGATION and CHILD
            // get the context menu items instead.
            if (mode != "NAVIGATION" && mode != "CHILD")
            {
                this.tvQS.EnableDragAndDrop = true;
                this.tvQS.MultipleSelect = true;
            }
            else
            {
                if (mode != "LIST" && mode != "LIBONLY")
                {
                    this.trv.AddContextMenuItems(this.tvQS);
                }
            }
            // ExpandScopeVisibility only ever hides chkExpand, so a later mode change never shows
            // it again.
            ExpandScopeVisibility();
        }
        /// <summary>
        /// Clears only the name and URL; a group-name filter stays and is applied to the new
        /// search.
        /// </summary>
        public void Reset()
        {
            this.txtName.Text = "";
            this.txtURL.Text = "";
            ShowResults(false);
            UpdateVisuals();
        }
        public void SetName(String sName)
        {
            this.txtName.Text = sName;
            UpdateVisuals();
        }
        public void SetURL(String sName)
        {
            txtURL.Text = sName;
            UpdateVisuals();
        }
        /// <summary>
        /// Selects every direct child. With blnAll it recurses into all of them; otherwise it
        /// recurses only into children whose image URL contains "folder" in any letter case. Each
        /// recursive call also refreshes the update panel.
        /// </summary>
        public void HighlightChildren(Node node, bool blnAll)
        {
            foreach (Node cn in node.Nodes)
            {
                cn.Selected = true;
                if (blnAll)
                {
                    this.HighlightChildren(cn, true);
                    continue;
                }
                if (cn.ImageUrl.ToLower().IndexOf("folder") >= 0)
                {
                    this.HighlightChildren(cn, false);
                }
            }
            UpdateVisuals();
        }
        public void ExpandScopeVisibility()
        {
            // The DASHBOARD query value is compared case-insensitively, so "True" also hides the
            // box.
            if (trv.Mode == "NAVIGATION" || trv.Mode == "CHILD"
                || trv.Mode == "BUILD"
                || CoreCommon.xc2string(this.Page.Request.QueryString["DASHBOARD"]).ToLower() == "true")
            {
                chkExpand.Visible = false;
            }
        }
        #endregion

        #region Events Handling
        /// <summary>
        /// BeforeSearch is raised before the search, so a handler can change the filters or scope
        /// that ShowResults then reads.
        /// </summary>
        protected void btnGo_Click(object sender, ImageClickEventArgs e)
        {
            if (BeforeSearch != null)
            {
                BeforeSearch(sender, e);
            }
            this.ShowResults(false);
        }
        /// <summary>
        /// Loads a node's children on demand, using the same no-permission-groups flag as
        /// ShowResults. It then switches the node to client-side expansion so reopening it needs no
        /// new request.
        /// </summary>
        protected void tvQSearch_TreeNodePopulate(object sender, RadTreeNodeEventArgs e)
        {
            bool blnShowNoPermsGroups = false;
            if (this.chkShowNoPermsGroups.Visible)
            {
                blnShowNoPermsGroups = this.chkShowNoPermsGroups.Checked;
            }
            this.trv.PopulateNodefromXML((xcTreeView)sender, e.Node, false, false, blnShowNoPermsGroups);
            e.Node.ExpandMode = TreeNodeExpandMode.ClientSide;
        }
        protected void tvQSearch_ContextMenuItemClick(object sender, RadTreeViewContextMenuEventArgs e)
        {
            if (ContextMenuItemClick != null)
            {
                this.ContextMenuItemClick(sender, e);
            }
        }
        /// <summary>
        /// Passes the clicked node, not the tree, as the sender; NodeChecked below does the same,
        /// while NodeDrop passes the tree.
        /// </summary>
        protected void tvQSearch_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
            if (TreeNodeClick != null)
            {
                this.TreeNodeClick(e.Node, e);
            }
        }
        protected void tvQSearch_NodeChecked(object sender, RadTreeNodeEventArgs e)
        {
            if (TreeNodeChecked != null)
            {
                this.TreeNodeChecked(e.Node, e);
            }
        }
        protected void tvQSearch_NodeDrop(object sender, RadTreeNodeDragDropEventArgs e)
        {
            if (TreeDrop != null)
            {
                this.TreeDrop(sender, e);
            }
        }
        /// <summary>
        /// Checking saves the current scope in the holder properties and widens it to the current
        /// farm. Unchecking restores the saved scope, so check and uncheck must pair up.
        /// </summary>
        protected void chkExpand_CheckedChanged(object sender, EventArgs e)
        {
            bool blnRefresh = false;
            if (chkExpand.Checked)
            {
                this.TopTypeHolder = TopType;
                this.TopGuidHolder = TopGuid;
                this.TopType = "FARM";
                this.TopGuid = SPAccessC.GetFarmId().ToString();
                blnRefresh = true;
            }
            else
            {
                this.TopType = this.TopTypeHolder;
                this.TopGuid = this.TopGuidHolder;
            }
            // Only a widening with multi-farm choosing enabled rebuilds the farm list trees.
            // Unchecking always reruns the normal search with the restored scope.
            if (blnRefresh && AllowMultiFarm && SNames.IsTrue("MULTIFARMCHOOSE"))
            {
                List<XmlDocument> info = this.trv.BuildXmlTree(false, "", null, true);
                this.trv.populateTreeFromXML(this.tvQSearch, info, false);
            } else {
                ShowResults(false);
            }
            UpdateVisuals();
        }
        /// <summary>
        /// The tree is rebuilt because the group list depends on the flag; ShowResults reads the
        /// box state again when it runs.
        /// </summary>
        protected void chkShowNoPermsGroups_CheckedChanged(object sender, EventArgs e)
        {
            if (AllowMultiFarm && SNames.IsTrue("MULTIFARMCHOOSE"))
            {
                List<XmlDocument> info = this.trv.BuildXmlTree(false, "", null, true);
                this.trv.populateTreeFromXML(this.tvQSearch, info, false);
            } else {
                ShowResults(false);
            }
            UpdateVisuals();
        }
        #endregion
    }
}
