// Stand-in for Telerik.Web.UI.RadTreeView (Telerik UI for ASP.NET AJAX): a tree built on ASP.NET's WebControl: it renders its nodes as nested HTML lists (with check boxes when CheckBoxes is set), keeps them in view state, and raises NodeClick, NodeExpand, NodeCheck, NodeDrop and ContextMenuItemClick from postbacks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true, "Nodes")]
    [PersistChildren(false)]
    public class RadTreeView : WebControl, IPostBackEventHandler, IPostBackDataHandler, IRadTreeNodeContainer
    {
        private readonly RadTreeNodeCollection nodes;
        private readonly RadTreeViewContextMenuCollection contextMenus = new RadTreeViewContextMenuCollection();
        private readonly AnimationSettings expandAnimation = new AnimationSettings();
        private readonly AnimationSettings collapseAnimation = new AnimationSettings();
        private bool checkedChanged;

        public RadTreeView()
            : base(HtmlTextWriterTag.Div)
        {
            nodes = new RadTreeNodeCollection(null, this);
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadTreeNodeCollection Nodes { get { return nodes; } }

        /// <summary>
        /// No context menu is rendered here and no link sends a "menu" argument, so
        /// ContextMenuItemClick fires only when a postback argument of that form arrives, unlike
        /// Telerik's tree, which shows its context menus on right-click.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTreeViewContextMenuCollection ContextMenus { get { return contextMenus; } }

        public AnimationSettings ExpandAnimation { get { return expandAnimation; } }
        public AnimationSettings CollapseAnimation { get { return collapseAnimation; } }
        public bool CheckBoxes { get; set; }
        public bool TriStateCheckBoxes { get; set; }
        /// <summary>
        /// CheckChildNodes and TriStateCheckBoxes are only stored: checking a node here changes no
        /// other node, whereas Telerik's tree checks or unchecks a node's children with it and
        /// shows a parent's mixed state when these are set.
        /// </summary>
        public bool CheckChildNodes { get; set; }
        public bool MultipleSelect { get; set; }
        public bool EnableDragAndDrop { get; set; }
        public bool EnableDragAndDropBetweenNodes { get; set; }
        /// <summary>
        /// ShowLineImages, SingleExpandPath and the drag-and-drop switches are only stored here,
        /// whereas Telerik's tree draws connecting lines, collapses a node's siblings when it is
        /// expanded, and lets the user drag nodes.
        /// </summary>
        public bool ShowLineImages { get; set; } = true;
        public bool SingleExpandPath { get; set; }
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string DataFieldID { get; set; }
        public string DataFieldParentID { get; set; }
        /// <summary>
        /// DataSource and the Data fields are only stored: nothing here builds nodes from them or
        /// raises NodeCreated or NodeDataBound, whereas Telerik's DataBind builds the node tree
        /// from DataFieldID and DataFieldParentID.
        /// </summary>
        public object DataSource { get; set; }
        public string OnClientNodeClicking { get; set; }
        public string OnClientNodeClicked { get; set; }
        public string OnClientContextMenuItemClicking { get; set; }
        public string OnClientContextMenuShowing { get; set; }
        public string OnClientNodeChecked { get; set; }
        public string OnClientNodeExpanding { get; set; }
        public string OnClientNodeDropping { get; set; }
        public string OnClientNodeDragging { get; set; }
        public string OnClientLoad { get; set; }

        public event RadTreeViewEventHandler NodeClick;
        public event RadTreeViewEventHandler NodeExpand;
        public event RadTreeViewEventHandler NodeCollapse;
        public event RadTreeViewEventHandler NodeCheck;
        public event RadTreeViewEventHandler NodeCreated;
        public event RadTreeViewEventHandler NodeDataBound;
        public event RadTreeViewDragDropEventHandler NodeDrop;
        public event RadTreeViewContextMenuEventHandler ContextMenuItemClick;

        public IList<RadTreeNode> GetAllNodes()
        {
            List<RadTreeNode> all = new List<RadTreeNode>();
            foreach (RadTreeNode node in nodes)
            {
                all.Add(node);
                all.AddRange(node.GetAllNodes());
            }
            return all;
        }

        public RadTreeNode SelectedNode { get { return GetAllNodes().FirstOrDefault(n => n.Selected); } }
        public IList<RadTreeNode> SelectedNodes { get { return GetAllNodes().Where(n => n.Selected).ToList(); } }
        public string SelectedValue { get { RadTreeNode n = SelectedNode; return n == null ? "" : n.Value; } }
        public IList<RadTreeNode> CheckedNodes { get { return GetAllNodes().Where(n => n.Checked).ToList(); } }

        public RadTreeNode FindNodeByText(string text) { return GetAllNodes().FirstOrDefault(n => n.Text == text); }
        public RadTreeNode FindNodeByValue(string value) { return GetAllNodes().FirstOrDefault(n => n.Value == value); }
        public RadTreeNode FindNodeByUrl(string url) { return GetAllNodes().FirstOrDefault(n => n.NavigateUrl == url); }
        public RadTreeNode FindNodeByAttribute(string name, string value) { return GetAllNodes().FirstOrDefault(n => n.Attributes[name] == value); }

        public void ExpandAllNodes() { foreach (RadTreeNode n in GetAllNodes()) n.Expanded = true; }
        public void CollapseAllNodes() { foreach (RadTreeNode n in GetAllNodes()) n.Expanded = false; }
        public void UnselectAllNodes() { foreach (RadTreeNode n in GetAllNodes()) n.Selected = false; }
        public void ClearSelectedNodes() { UnselectAllNodes(); }
        public void UncheckAllNodes() { foreach (RadTreeNode n in GetAllNodes()) n.Checked = false; }
        public void ClearCheckedNodes() { UncheckAllNodes(); }

        private RadTreeNode NodeAt(string path)
        {
            RadTreeNodeCollection level = nodes;
            RadTreeNode node = null;
            foreach (string part in (path ?? "").Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index;
                if (!int.TryParse(part, out index) || index < 0 || index >= level.Count) return null;
                node = level[index];
                level = node.Nodes;
            }
            return node;
        }

        /// <summary>Arguments: click:PATH, expand:PATH, collapse:PATH, drop:SOURCE:DEST-PATH:POSITION, menu:PATH:ITEM-VALUE.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = (eventArgument ?? "").Split(new[] { '|' });
            RadTreeNode node = parts.Length > 1 ? NodeAt(parts[1]) : null;
            switch (parts[0])
            {
                case "click":
                    if (node == null) return;
                    if (!MultipleSelect) UnselectAllNodes();
                    node.Selected = true;
                    if (NodeClick != null) NodeClick(this, new RadTreeNodeEventArgs(node));
                    break;
                case "expand":
                    if (node == null) return;
                    node.Expanded = true;
                    if (NodeExpand != null) NodeExpand(this, new RadTreeNodeEventArgs(node));
                    break;
                case "collapse":
                    if (node == null) return;
                    node.Expanded = false;
                    if (NodeCollapse != null) NodeCollapse(this, new RadTreeNodeEventArgs(node));
                    break;
                case "drop":
                    if (NodeDrop != null && parts.Length > 3)
                    {
                        RadTreeViewDropPosition position;
                        Enum.TryParse(parts[3], out position);
                        NodeDrop(this, new RadTreeNodeDragDropEventArgs(node, NodeAt(parts[2]), position));
                    }
                    break;
                case "menu":
                    if (ContextMenuItemClick != null && parts.Length > 2)
                    {
                        RadMenuItem item = contextMenus.SelectMany(m => m.GetAllItems()).FirstOrDefault(i => i.Value == parts[2]) ?? new RadMenuItem(parts[2]);
                        ContextMenuItemClick(this, new RadTreeViewContextMenuEventArgs(node, item));
                    }
                    break;
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!CheckBoxes) return false;
            HashSet<string> posted = new HashSet<string>((postCollection[UniqueID + "$checked"] ?? "").Split(','));
            List<RadTreeNode> all = GetAllNodes().ToList();
            foreach (RadTreeNode node in all)
            {
                bool isChecked = posted.Contains(node.HierarchicalIndex);
                if (node.Checked != isChecked)
                {
                    node.Checked = isChecked;
                    checkedChanged = true;
                    node.Attributes["__changed"] = "1";
                }
            }
            return checkedChanged;
        }

        public void RaisePostDataChangedEvent()
        {
            foreach (RadTreeNode node in GetAllNodes().Where(n => n.Attributes["__changed"] == "1").ToList())
            {
                node.Attributes.Remove("__changed");
                if (NodeCheck != null) NodeCheck(this, new RadTreeNodeEventArgs(node));
            }
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), SaveNodes(nodes));
        }

        private static object[] SaveNodes(RadTreeNodeCollection list)
        {
            return list.Select(n =>
            {
                string[] keys = n.AttributeKeys;
                return (object)new object[] { n.Text, n.Value, n.Expanded, n.Selected, n.Checked, n.NavigateUrl, n.ImageUrl, n.ToolTip, n.Category, n.ContextMenuID, (int)n.ExpandMode, n.CssClass, n.Enabled, keys, keys.Select(k => n.Attributes[k]).ToArray(), SaveNodes(n.Nodes) };
            }).ToArray();
        }

        private static void LoadNodes(RadTreeNodeCollection list, object[] saved)
        {
            list.Clear();
            foreach (object[] s in saved)
            {
                RadTreeNode n = new RadTreeNode((string)s[0], (string)s[1], (string)s[5])
                {
                    Expanded = (bool)s[2], Selected = (bool)s[3], Checked = (bool)s[4], ImageUrl = (string)s[6], ToolTip = (string)s[7],
                    Category = (string)s[8], ContextMenuID = (string)s[9], ExpandMode = (TreeNodeExpandMode)(int)s[10], CssClass = (string)s[11], Enabled = (bool)s[12]
                };
                string[] keys = (string[])s[13];
                string[] values = (string[])s[14];
                for (int k = 0; k < keys.Length; k++) n.Attributes[keys[k]] = values[k];
                list.Add(n);
                LoadNodes(n.Nodes, (object[])s[15]);
            }
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(pair.First);
            if (pair.Second != null) LoadNodes(nodes, (object[])pair.Second);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                Page.ClientScript.GetPostBackEventReference(this, "");
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadTreeView " + CssClass).Trim());
            if (!Width.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            if (!Height.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
            foreach (string key in Style.Keys) writer.AddStyleAttribute(key, Style[key]);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, nodes, true);
        }

        private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection list, bool visible)
        {
            if (list.Count == 0) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtUL");
            if (!visible) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode node in list)
            {
                if (!node.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, ("rtLI " + (node.CssClass ?? "")).Trim());
                writer.AddAttribute("data-value", node.Value ?? "");
                writer.AddAttribute("data-index", node.HierarchicalIndex);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (node.Nodes.Count > 0 || node.ExpandMode != TreeNodeExpandMode.ClientSide)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, node.Expanded ? "rtMinus" : "rtPlus");
                    // A collapsed ClientSide node's toggle gets no handler here, so it cannot be
                    // opened from the page, and other expand modes make a full postback, whereas
                    // Telerik's tree expands ClientSide nodes in the browser and uses a callback
                    // for ServerSideCallBack.
                    if (Page != null && (node.ExpandMode != TreeNodeExpandMode.ClientSide || node.Expanded))
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, (node.Expanded ? "collapse|" : "expand|") + node.HierarchicalIndex));
                    }
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write(node.Expanded ? "-" : "+");
                    writer.RenderEndTag();
                }
                if (CheckBoxes && node.Checkable)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                    writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$checked");
                    writer.AddAttribute(HtmlTextWriterAttribute.Value, node.HierarchicalIndex);
                    if (node.Checked) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                    writer.RenderBeginTag(HtmlTextWriterTag.Input);
                    writer.RenderEndTag();
                }
                if (!string.IsNullOrEmpty(node.ImageUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(node.ImageUrl));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtImg");
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Class, node.Selected ? "rtIn rtSelected" : "rtIn");
                if (!string.IsNullOrEmpty(node.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
                if (!string.IsNullOrEmpty(node.NavigateUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(node.NavigateUrl));
                    if (!string.IsNullOrEmpty(node.Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, node.Target);
                }
                else if (Page != null && node.PostBack && node.Enabled)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, "click|" + node.HierarchicalIndex));
                }
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(node.Text ?? "");
                writer.RenderEndTag();
                RenderNodes(writer, node.Nodes, node.Expanded);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    

        public string OnClientContextMenuShown { get; set; }
        public bool PersistLoadOnDemandNodes { get; set; } = true;

        public RadTreeNode FindNode(Predicate<RadTreeNode> match)
        {
            return GetAllNodes().FirstOrDefault(n => match(n));
        }
    }
}
