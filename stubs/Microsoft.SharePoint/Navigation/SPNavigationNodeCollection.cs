// Stand-in for Microsoft.SharePoint.Navigation.SPNavigationNodeCollection: the ordered links of one
// level of a web's navigation.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        private readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();
        private SPNavigation navigation;

        internal SPNavigationNodeCollection(SPNavigation navigation)
        {
            this.navigation = navigation;
        }

        public SPNavigation Navigation
        {
            get { return navigation; }
            internal set
            {
                navigation = value;
                foreach (SPNavigationNode node in nodes)
                    node.Attach(this);
            }
        }

        public int Count { get { return nodes.Count; } }

        public SPNavigationNode this[int index] { get { return nodes[index]; } }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            nodes.Add(node);
            node.Attach(this);
            return node;
        }

        public SPNavigationNode AddAsFirst(SPNavigationNode node)
        {
            nodes.Insert(0, node);
            node.Attach(this);
            return node;
        }

        public void Delete(SPNavigationNode node)
        {
            nodes.Remove(node);
        }

        public IEnumerator<SPNavigationNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return nodes.GetEnumerator();
        }
    }
}
