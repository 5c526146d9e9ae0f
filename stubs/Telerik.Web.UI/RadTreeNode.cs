// Stand-in for Telerik.Web.UI.RadTreeNode (Telerik UI for ASP.NET AJAX): one node of a tree: text, value, child nodes and its expanded, selected and checked state.
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class RadTreeNode : ControlItem, IRadTreeNodeContainer
    {
        private readonly RadTreeNodeCollection nodes;

        public RadTreeNode()
        {
            nodes = new RadTreeNodeCollection(this, null);
            ExpandMode = TreeNodeExpandMode.ClientSide;
            AllowDrag = true;
            AllowDrop = true;
            PostBack = true;
        }

        public RadTreeNode(string text)
            : this(text, text)
        {
        }

        public RadTreeNode(string text, string value)
            : this()
        {
            Text = text;
            Value = value;
        }

        public RadTreeNode(string text, string value, string navigateUrl)
            : this(text, value)
        {
            NavigateUrl = navigateUrl;
        }

        public RadTreeNodeCollection Nodes { get { return nodes; } }
        public RadTreeNode ParentNode { get; internal set; }
        internal RadTreeView OwnerTree { get; set; }
        public RadTreeView TreeView { get { return ParentNode != null ? ParentNode.TreeView : OwnerTree; } }
        public bool Expanded { get; set; }
        public TreeNodeExpandMode ExpandMode { get; set; }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
        public string Category { get; set; }
        public string ContextMenuID { get; set; }
        public bool EnableContextMenu { get; set; } = true;
        public bool AllowDrag { get; set; }
        public bool AllowDrop { get; set; }
        public bool AllowEdit { get; set; }
        public bool PostBack { get; set; }
        public bool Checkable { get; set; } = true;
        /// <summary>
        /// The tree here renders only ImageUrl and never ExpandedImageUrl, SelectedImageUrl or
        /// HoveredImageUrl, whereas Telerik's tree shows those images when the node is expanded,
        /// selected or hovered.
        /// </summary>
        public string ExpandedImageUrl { get; set; }
        public string SelectedImageUrl { get; set; }
        public string HoveredImageUrl { get; set; }

        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }

        public int Index
        {
            get
            {
                if (ParentNode != null) return ParentNode.Nodes.IndexOf(this);
                return TreeView == null ? -1 : TreeView.Nodes.IndexOf(this);
            }
        }

        /// <summary>The indexes from the root down to this node, joined by ':'.</summary>
        public string HierarchicalIndex { get { return ParentNode == null ? Index.ToString() : ParentNode.HierarchicalIndex + ":" + Index; } }

        public string FullPath { get { return ParentNode == null ? Text : ParentNode.FullPath + "/" + Text; } }

        public IList<RadTreeNode> GetAllNodes()
        {
            List<RadTreeNode> all = new List<RadTreeNode>();
            foreach (RadTreeNode child in nodes)
            {
                all.Add(child);
                all.AddRange(child.GetAllNodes());
            }
            return all;
        }

        public void ExpandParentNodes()
        {
            for (RadTreeNode parent = ParentNode; parent != null; parent = parent.ParentNode) parent.Expanded = true;
        }

        public void ExpandChildNodes()
        {
            foreach (RadTreeNode node in GetAllNodes()) node.Expanded = true;
        }

        public void CollapseChildNodes()
        {
            foreach (RadTreeNode node in GetAllNodes()) node.Expanded = false;
        }

        public void CheckChildNodes()
        {
            foreach (RadTreeNode node in GetAllNodes()) node.Checked = true;
        }

        public void UncheckChildNodes()
        {
            foreach (RadTreeNode node in GetAllNodes()) node.Checked = false;
        }

        public void Remove()
        {
            if (ParentNode != null) ParentNode.Nodes.Remove(this);
            else if (TreeView != null) TreeView.Nodes.Remove(this);
        }

        public void Select()
        {
            if (TreeView != null && !TreeView.MultipleSelect) TreeView.UnselectAllNodes();
            Selected = true;
        }

        public RadTreeNode Clone()
        {
            RadTreeNode copy = new RadTreeNode(Text, Value, NavigateUrl) { Expanded = Expanded, ExpandMode = ExpandMode, Category = Category, ToolTip = ToolTip, ImageUrl = ImageUrl, Checked = Checked, CssClass = CssClass, ContextMenuID = ContextMenuID };
            foreach (string key in AttributeKeys) copy.Attributes[key] = Attributes[key];
            foreach (RadTreeNode child in nodes) copy.Nodes.Add(child.Clone());
            return copy;
        }
    

        /// <summary>The node or tree holding this node.</summary>
        public IRadTreeNodeContainer Owner { get { return ParentNode != null ? (IRadTreeNodeContainer)ParentNode : TreeView; } }

        private RadTreeNodeCollection Siblings { get { return Owner == null ? null : Owner.Nodes; } }

        public bool IsAncestorOf(RadTreeNode node)
        {
            for (RadTreeNode parent = node == null ? null : node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == this) return true;
            }
            return false;
        }

        /// <summary>Selects the node and opens the path to it so the tree shows it.</summary>
        public void Focus()
        {
            ExpandParentNodes();
            Select();
        }

        /// <summary>Moves the node in front of this one, among this node's siblings.</summary>
        public void InsertBefore(RadTreeNode node)
        {
            node.Remove();
            Siblings.Insert(Siblings.IndexOf(this), node);
        }

        /// <summary>Moves the node after this one, among this node's siblings.</summary>
        public void InsertAfter(RadTreeNode node)
        {
            node.Remove();
            Siblings.Insert(Siblings.IndexOf(this) + 1, node);
        }
    }
}
