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
            Queue(() => ServerValues.Invoke(Server, "BreakRoleInheritance", copyRoleAssignments, clearSubscopes));
        }
        public virtual void ResetRoleInheritance()
        {
            Queue(() => ServerValues.Invoke(Server, "ResetRoleInheritance"));
        }
    }
}
