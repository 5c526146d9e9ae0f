// Stands in for Microsoft.SharePoint.Client.SecurableObject of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class SecurableObject : ClientObject
    {
        public bool HasUniqueRoleAssignments { get { return Get<bool>(); } }
        public RoleAssignmentCollection RoleAssignments { get { return Child<RoleAssignmentCollection>("RoleAssignments"); } }
        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // This stub ignores clearSubscopes, while SharePoint, given true, makes the child
            // objects inherit from this object again.
            Queue(() => ((Microsoft.SharePoint.SPSecurableObject)Server).BreakRoleInheritance(copyRoleAssignments));
        }
        public ClientResult<BasePermissions> GetUserEffectivePermissions(string userName)
        {
            ClientResult<BasePermissions> result = new ClientResult<BasePermissions>();
            Queue(() => result.Value = FarmPermissions.OfUser(Server, userName));
            return result;
        }
        public virtual void ResetRoleInheritance()
        {
            Queue(() => ((Microsoft.SharePoint.SPSecurableObject)Server).ResetRoleInheritance());
        }
    }
}
