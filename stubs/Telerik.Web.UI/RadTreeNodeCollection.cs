// Stand-in for Telerik.Web.UI.RadTreeNodeCollection (Telerik UI for ASP.NET AJAX): the child nodes of a tree or of a node.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadTreeNodeCollection : Collection<RadTreeNode>
    {
        private readonly RadTreeNode parent;
        private readonly RadTreeView tree;

        internal RadTreeNodeCollection(RadTreeNode parent, RadTreeView tree)
        {
            this.parent = parent;
            this.tree = tree;
        }

        public RadTreeNode FindNodeByText(string text) { return this.FirstOrDefault(n => n.Text == text); }
        public RadTreeNode FindNodeByValue(string value) { return this.FirstOrDefault(n => n.Value == value); }

        public void AddRange(IEnumerable<RadTreeNode> nodes)
        {
            foreach (RadTreeNode node in nodes.ToList()) Add(node);
        }

        protected override void InsertItem(int index, RadTreeNode item)
        {
            item.ParentNode = parent;
            item.OwnerTree = tree;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentNode = null;
            base.RemoveItem(index);
        }
    }
}
