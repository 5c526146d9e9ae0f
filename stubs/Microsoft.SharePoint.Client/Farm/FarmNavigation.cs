// Part of the client object model stand-in: navigation nodes of a web. The in-memory farm keeps no navigation
// for its webs, so adding a node fails as on a web whose navigation cannot be reached.
namespace Microsoft.SharePoint.Client
{
    internal static class FarmNavigation
    {
        public static object Add(object nodes, string title, string url, bool isExternal, bool asLastNode, object previousNode)
        {
            throw new ServerException("The navigation of this web is not available.");
        }
    }
}
