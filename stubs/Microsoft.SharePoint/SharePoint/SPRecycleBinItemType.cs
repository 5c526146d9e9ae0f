// Stand-in for Microsoft.SharePoint.SPRecycleBinItemType: what kind of object a deleted item was.
namespace Microsoft.SharePoint
{
    public enum SPRecycleBinItemType
    {
        File = 1,
        FileVersion = 2,
        ListItem = 3,
        List = 4,
        Folder = 5,
        Attachment = 7,
        Web = 9
    }
}
