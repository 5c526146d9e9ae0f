// Stand-in for Microsoft.SharePoint.Navigation.SPNavigationNode: one link of a web's navigation, with
// its child links. It gets its id when it is added to a web's navigation.
namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigationNode
    {
        private SPNavigationNodeCollection children;

        public SPNavigationNode(string title, string url) : this(title, url, false)
        {
        }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
            IsExternal = isExternal;
        }

        public int Id { get; private set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public bool IsExternal { get; private set; }

        /// <summary>The collection the node was added to; null until then.</summary>
        public SPNavigationNodeCollection ParentCollection { get; private set; }

        public SPNavigationNodeCollection Children
        {
            get
            {
                if (children == null)
                    children = new SPNavigationNodeCollection(ParentCollection == null ? null : ParentCollection.Navigation);
                return children;
            }
        }

        public void Update()
        {
        }

        public void Delete()
        {
            if (ParentCollection != null)
                ParentCollection.Delete(this);
        }

        internal void Attach(SPNavigationNodeCollection collection)
        {
            ParentCollection = collection;
            if (Id == 0 && collection.Navigation != null)
                Id = collection.Navigation.NextId();
            if (children != null)
                children.Navigation = collection.Navigation;
        }

        /// <summary>The id of the node this one is a child of; 0 for a node at the top of a bar.</summary>
        public int ParentId
        {
            get
            {
                SPNavigation navigation = ParentCollection == null ? null : ParentCollection.Navigation;
                if (navigation == null)
                    return 0;
                foreach (SPNavigationNodeCollection top in new[] { navigation.TopNavigationBar, navigation.QuickLaunch, navigation.GlobalNodes })
                {
                    SPNavigationNode parent = ParentIn(top);
                    if (parent != null)
                        return parent.Id;
                }
                return 0;
            }
        }

        private SPNavigationNode ParentIn(SPNavigationNodeCollection nodes)
        {
            foreach (SPNavigationNode node in nodes)
            {
                foreach (SPNavigationNode child in node.Children)
                    if (child == this)
                        return node;
                SPNavigationNode deeper = ParentIn(node.Children);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }
    }
}
