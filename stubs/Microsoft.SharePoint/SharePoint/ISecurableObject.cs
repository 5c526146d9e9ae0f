// Stand-in for Microsoft.SharePoint.ISecurableObject: what every object with role assignments (web,
// list, item) offers, whatever its kind.
namespace Microsoft.SharePoint
{
    public interface ISecurableObject
    {
        bool HasUniqueRoleAssignments { get; }

        SPRoleAssignmentCollection RoleAssignments { get; }

        void BreakRoleInheritance(bool copyRoleAssignments);

        void ResetRoleInheritance();
    }
}
