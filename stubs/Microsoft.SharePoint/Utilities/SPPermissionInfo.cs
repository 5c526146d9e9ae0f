// Stand-in for Microsoft.SharePoint.Utilities.SPPermissionInfo: the role assignments that give a user
// permissions on an object, and the permissions they add up to.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Utilities
{
    public class SPPermissionInfo
    {
        internal SPPermissionInfo(ICollection<SPRoleAssignment> roleAssignments, SPBasePermissions permissions)
        {
            RoleAssignments = roleAssignments;
            Permissions = permissions;
        }

        public ICollection<SPRoleAssignment> RoleAssignments { get; private set; }
        public SPBasePermissions Permissions { get; private set; }
    }
}
