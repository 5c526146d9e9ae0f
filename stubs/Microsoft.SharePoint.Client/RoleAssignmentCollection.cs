// Stands in for Microsoft.SharePoint.Client.RoleAssignmentCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        public RoleAssignment GetByPrincipal(Principal principalToFind) { return Member(assignments => FarmRoles.FindAssignment(assignments, principalToFind.Server)); }
        public RoleAssignment GetByPrincipalId(int principalId) { return Member(assignments => FarmRoles.FindAssignment(assignments, principalId)); }
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            RoleAssignment assignment = Create<RoleAssignment>(Context, null);
            Queue(() => assignment.Bind(FarmRoles.AddAssignment(Server, principal.Server, roleBindings.Local.Select(r => r.Server))));
            Added(assignment);
            return assignment;
        }
    }
}
