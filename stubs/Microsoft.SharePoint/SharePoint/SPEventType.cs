// Stand-in for Microsoft.SharePoint.SPEventType: the changes an alert is raised on.
namespace Microsoft.SharePoint
{
    public enum SPEventType
    {
        Add,
        Modify,
        Delete,
        Discussion,
        All
    }
}
