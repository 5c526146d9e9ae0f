// Stand-in for Microsoft.SharePoint.Deployment.SPIncludeSecurity: whether a content export takes users and permissions.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPIncludeSecurity
    {
        None,
        All
    }
}
