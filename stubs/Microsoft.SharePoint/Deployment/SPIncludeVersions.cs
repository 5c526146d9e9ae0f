// Stand-in for Microsoft.SharePoint.Deployment.SPIncludeVersions: which versions of items a content export takes.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPIncludeVersions
    {
        All,
        CurrentVersion,
        LastMajor,
        LastMajorAndMinor
    }
}
