// Stand-in for Microsoft.SharePoint.Navigation.SPNavigation: the navigation of a web, its top link
// bar and its quick launch. A subsite shares its parent's top bar until it is given its own.
namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        private readonly SPNavigationNodeCollection topNavigationBar;
        private readonly SPNavigationNodeCollection quickLaunch;
        private readonly SPNavigationNodeCollection globalNodes;
        private int lastId;

        internal SPNavigation(SPWeb web)
        {
            Web = web;
            UseShared = !web.IsRootWeb;
            topNavigationBar = new SPNavigationNodeCollection(this);
            quickLaunch = new SPNavigationNodeCollection(this);
            globalNodes = new SPNavigationNodeCollection(this);
        }

        public SPWeb Web { get; private set; }

        public bool UseShared { get; set; }

        public SPNavigationNodeCollection TopNavigationBar { get { return topNavigationBar; } }

        public SPNavigationNodeCollection QuickLaunch { get { return quickLaunch; } }

        /// <summary>The nodes at the top of the hierarchy: the top bar's and the quick launch's parents.</summary>
        public SPNavigationNodeCollection GlobalNodes { get { return globalNodes; } }

        /// <summary>The node of that id anywhere in the web's navigation, or null.</summary>
        public SPNavigationNode GetNodeById(int id)
        {
            return Find(topNavigationBar, id) ?? Find(quickLaunch, id) ?? Find(globalNodes, id);
        }

        internal int NextId()
        {
            return ++lastId;
        }

        private static SPNavigationNode Find(SPNavigationNodeCollection nodes, int id)
        {
            foreach (SPNavigationNode node in nodes)
            {
                if (node.Id == id)
                    return node;
                SPNavigationNode child = Find(node.Children, id);
                if (child != null)
                    return child;
            }
            return null;
        }
    }
}
