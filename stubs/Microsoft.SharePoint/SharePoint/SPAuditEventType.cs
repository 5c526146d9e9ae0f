// Stand-in for Microsoft.SharePoint.SPAuditEventType: the kind of one audited event.
namespace Microsoft.SharePoint
{
    public enum SPAuditEventType
    {
        CheckOut = 1,
        CheckIn = 2,
        View = 3,
        Delete = 4,
        Update = 5,
        ProfileChange = 6,
        ChildDelete = 7,
        SchemaChange = 8,
        SecGroupCreate = 9,
        SecGroupDelete = 10,
        SecGroupMemberAdd = 11,
        SecGroupMemberDel = 12,
        SecRoleDefCreate = 13,
        SecRoleDefDelete = 14,
        SecRoleDefModify = 15,
        SecRoleDefBreakInherit = 16,
        SecRoleBindUpdate = 17,
        SecRoleBindInherit = 18,
        SecRoleBindBreakInherit = 19,
        EventsDeleted = 20,
        Undelete = 21,
        Workflow = 22,
        Copy = 23,
        Move = 24,
        AuditMaskChange = 25,
        Search = 26,
        ChildMove = 27,
        FileFragmentWrite = 28,
        Custom = 100,
        WebGroupCreated = 101,
        WebGroupMemberAdded = 102,
        WebGroupMemberDeleted = 103
    }
}
