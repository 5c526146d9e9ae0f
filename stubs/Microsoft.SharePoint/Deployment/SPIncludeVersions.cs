// Stand-in for Microsoft.SharePoint.Deployment.SPIncludeVersions: which versions of items a content export takes (numbered as the product's export options store them).
namespace Microsoft.SharePoint.Deployment
{
    public enum SPIncludeVersions
    {
        All = 4,
        CurrentVersion = 2,
        LastMajor = 1,
        LastMajorAndMinor = 3
    }
}
