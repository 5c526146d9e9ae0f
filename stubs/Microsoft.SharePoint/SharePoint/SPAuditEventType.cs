// Stand-in for Microsoft.SharePoint.SPAuditEventType: the kind of event an audit entry records.
namespace Microsoft.SharePoint
{
    public enum SPAuditEventType
    {
        View,
        Delete,
        Copy,
        Custom,
        EventsDeleted,
        ProfileChange,
        SecGroupMemberAdd,
        SecGroupMemberDel,
        SecRoleDefCreate,
        WebGroupCreated,
        WebGroupMemberAdded,
        WebGroupMemberDeleted
    }
}
