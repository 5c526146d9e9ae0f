/*
 * A Telerik tree view that supplies a default CSS class and font names and records the previously
 * selected node. It also sets expand and collapse animations whenever a node is clicked. Two extra
 * values are kept in the owning page's Properties store rather than on the control. The NodeClick
 * handler is attached in the constructor and can be detached with RemoveNodeClickEvent. Static
 * helpers test whether one node lies above another in a tree.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;


namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcTreeView runat=server></{0}:xcTreeView>")]
    public class xcTreeView : RadTreeView, IxcControl
    {
        /// <summary>
        /// Removes the handler added in the constructor; this matches because delegates for the
        /// same target and method compare equal.
        /// </summary>
        public void RemoveNodeClickEvent()
        {
            this.NodeClick -= new RadTreeViewEventHandler(xcTreeView_SelectedNodeChanged);
        }
        public xcTreeView()
        {
            this.NodeClick +=new RadTreeViewEventHandler(xcTreeView_SelectedNodeChanged);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Font names are filled in only when the markup gave none, so explicitly set fonts are
            // kept.
            if (Font.Names.Length == 0)
            {
                LibCommon.SetFontNames(Font);
            }
        }

        private void xcTreeView_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Stores whatever SelectedNode holds at the moment the click event fires.
            PrevSelectedNode = SelectedNode;
            // The expand animation is set to twice the collapse duration, with the same easing for
            // both.
            ExpandAnimation.Duration = 80;
            ExpandAnimation.Type = AnimationType.InOutQuad;
            CollapseAnimation.Duration = 40;
            CollapseAnimation.Type = AnimationType.InOutQuad;
        }

        [Browsable(false)]
        public RadTreeNode PrevSelectedNode
        {
            // The key is UniqueID plus a suffix, so several trees on one page keep separate
            // entries; if the page is not an xcPageProto, the cast throws InvalidCastException.
            get { return (RadTreeNode)((xcPageProto)Page).Properties[UniqueID + "PrevSelectedNode"]; }
            set { ((xcPageProto)Page).Properties[UniqueID + "PrevSelectedNode"] = value; }
        }

        [Browsable(false)]
        public string ContextMenuAdd
        {
            get { return (string)((xcPageProto)Page).Properties[UniqueID + "ContextMenuAdd"]; }
            set { ((xcPageProto)Page).Properties[UniqueID + "ContextMenuAdd"] = value; }
        }

        public void ExpandAll()
        {
            this.ExpandAllNodes();
        }

        public TreeNodeTypes ShowCheckBoxes
        {
            get
            {
                if (this.CheckBoxes == true)
                    return TreeNodeTypes.All;
                else
                    return TreeNodeTypes.None;
            }
            set
            {
                // Only All turns checkboxes on; any other value, such as Leaf, turns them off, and
                // the getter then reports None, so such values do not round-trip.
                if (value == TreeNodeTypes.All)
                    this.CheckBoxes = true;
                else
                    this.CheckBoxes = false;
            }
        }

        public override string CssClass
        {
            get
            {
                // An empty class is replaced by the default and stored, so this getter has a side
                // effect.
                if (base.CssClass.Equals(""))
                {
                    base.CssClass = this.GetDefaultClass();
                }
                return base.CssClass;
            }

            set
            {
                base.CssClass = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            LibCommon.SetClass(this);
            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        public string GetDefaultClass()
        {
            return "TreeView";
        }

        /// <summary>
        /// Walks the ancestors, starting at child's parent, and compares each with ==. For root, A,
        /// B, calling isUpTree(B, root) checks A and then root, and returns true. A node is not its
        /// own ancestor, and a null child throws.
        /// </summary>
        public static Boolean isUpTree(TreeNode child,TreeNode parent)
        {
            for (TreeNode child_parent = child.Parent;child_parent!=null;child_parent = child_parent.Parent)
            {
                if (child_parent == parent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The same ancestor walk over ParentNode, for Telerik nodes.
        /// </summary>
        public static Boolean isUpTree(RadTreeNode child, RadTreeNode parent)
        {
            for (RadTreeNode child_parent = child.ParentNode; child_parent != null; child_parent = child_parent.ParentNode)
            {
                if (child_parent == parent)
                    return true;
            }
            return false;
        }
    }
}
