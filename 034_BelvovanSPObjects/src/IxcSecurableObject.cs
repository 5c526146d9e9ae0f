/*
 * Declares the permission checks, role-assignment access and inheritance control shared by
 * securable objects such as IxcCPWeb. The single-argument BreakRoleInheritance overload leaves the
 * clearSubscopes behaviour to the implementer.
 */
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcSecurableObject
    {
        bool HasUniqueRoleAssignments { get; set; }
        bool DoesUserHavePermissions(SPBasePermissions permissionMask);
        IxcRoleAssignmentCollection RoleAssignments { get; }
        void BreakRoleInheritance(bool copyRoleAssignments);
        void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes);
        void ResetRoleInheritance();
        IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind);
        void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition);
    }
}
