// Part of the client object model stand-in: role assignments and their role definition bindings on the farm.
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmRoles
    {
        public static void AddBinding(object bindings, object roleDefinition)
        {
            ((SPRoleDefinitionBindingCollection)bindings).Add((SPRoleDefinition)roleDefinition);
        }

        public static void RemoveBinding(object bindings, object roleDefinition)
        {
            ((SPRoleDefinitionBindingCollection)bindings).Remove((SPRoleDefinition)roleDefinition);
        }

        public static void RemoveAllBindings(object bindings)
        {
            ((SPRoleDefinitionBindingCollection)bindings).RemoveAll();
        }

        public static void DeleteAssignment(object assignments, object assignment)
        {
            ((SPRoleAssignmentCollection)assignments).Remove(((SPRoleAssignment)assignment).Member);
        }

        public static object FindAssignment(IEnumerable<object> assignments, object principal)
        {
            return FindAssignment(assignments, ((SPPrincipal)principal).ID);
        }

        public static object FindAssignment(IEnumerable<object> assignments, int principalId)
        {
            SPRoleAssignment found = assignments.Cast<SPRoleAssignment>().FirstOrDefault(a => a.Member.ID == principalId);
            if (found == null)
                throw new ServerException("Can not find the principal with id: " + principalId + ".");
            return found;
        }

        public static object AddAssignment(object assignments, object principal, IEnumerable<object> roleDefinitions)
        {
            SPRoleAssignment assignment = new SPRoleAssignment((SPPrincipal)principal);
            foreach (SPRoleDefinition roleDefinition in roleDefinitions)
                assignment.RoleDefinitionBindings.Add(roleDefinition);
            ((SPRoleAssignmentCollection)assignments).Add(assignment);
            return ((SPRoleAssignmentCollection)assignments).GetAssignmentByPrincipal((SPPrincipal)principal);
        }
    }
}
