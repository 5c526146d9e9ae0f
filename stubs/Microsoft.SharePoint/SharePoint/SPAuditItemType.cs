// Stand-in for Microsoft.SharePoint.SPAuditItemType: the kind of object an audit entry is about.
namespace Microsoft.SharePoint
{
    public enum SPAuditItemType
    {
        None = 0,
        Document = 1,
        ListItem = 2,
        List = 3,
        Folder = 4,
        Web = 5,
        Site = 6
    }
}
