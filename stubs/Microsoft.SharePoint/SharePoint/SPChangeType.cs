// Stand-in for Microsoft.SharePoint.SPChangeType: the kind of a logged change.

namespace Microsoft.SharePoint
{
    public enum SPChangeType
    {
        NoChange,
        Add,
        Update,
        Delete,
        Rename,
        MoveAway,
        MoveInto,
        Restore,
        RoleAdd,
        RoleDelete,
        RoleUpdate,
        AssignmentAdd,
        AssignmentDelete,
        MemberAdd,
        MemberDelete,
        SystemUpdate,
        Navigation,
        ScopeAdd,
        ScopeDelete,
        ListContentTypeAdd,
        ListContentTypeDelete,
        Dirty,
        Activity
    }
}
