// Stand-in for Microsoft.SharePoint.Deployment.SPUpdateVersions: what an import does with versions of items that already exist.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPUpdateVersions
    {
        Append,
        Overwrite,
        Ignore
    }
}
