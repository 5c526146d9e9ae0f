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
    }
}
