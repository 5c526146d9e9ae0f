// Stand-in for Microsoft.SharePoint.SPFileSystemObjectType: what a list item is.
namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1,
        Web = 2
    }
}
