// Stand-in for Microsoft.SharePoint.SPChangeCollection: the changes a change query returns, and the
// scopes a change token can mark.
namespace Microsoft.SharePoint
{
    public class SPChangeCollection
    {
        public enum CollectionScope
        {
            Web,
            Site
        }

        private readonly System.Collections.Generic.List<SPChange> changes = new System.Collections.Generic.List<SPChange>();

        public int Count { get { return changes.Count; } }

        public SPChange this[int index] { get { return changes[index]; } }

        public System.Collections.Generic.IEnumerator<SPChange> GetEnumerator() { return changes.GetEnumerator(); }
    }
}
