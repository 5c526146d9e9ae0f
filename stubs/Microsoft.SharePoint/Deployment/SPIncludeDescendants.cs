// Stand-in for Microsoft.SharePoint.Deployment.SPIncludeDescendants: how much below an exported object the export takes.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPIncludeDescendants
    {
        None,
        Content,
        All
    }
}
