/*
 * Wraps an SPRoleAssignment so callers can read its member and role bindings and save it, either
 * around an existing assignment or as a new one built for a user or group wrapper.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    public class CPRoleAssignment : IxcRoleAssignment
    {
        private SPRoleAssignment roleAssignment;

        public CPRoleAssignment(SPRoleAssignment roleAssignment)
        {
            this.roleAssignment = roleAssignment;
        }

        public CPRoleAssignment(IxcPrincipal principal)
        {
            // The user or group wrapper is unwrapped to its SPPrincipal.
            roleAssignment = new SPRoleAssignment(CPWeb.GetPrincipal(principal));
        }

        /// <summary>
        /// Returns a CPUser for a user member, a CPGroup for a group member and null for any other
        /// principal type; a new wrapper is made on each read.
        /// </summary>
        public IxcPrincipal Member
        {
            get
            {
                SPUser user = roleAssignment.Member as SPUser;
                if (user != null)
                {
                    return new CPUser(user);
                }
                SPGroup group = roleAssignment.Member as SPGroup;
                if (group != null)
                {
                    return new CPGroup(group);
                }

                return null;
            }
        }

        public IxcRoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return new CPRoleDefinitionBindingCollection(roleAssignment.RoleDefinitionBindings); }
        }

        public SPRoleAssignment GetSPRoleAssginment()
        {
            return roleAssignment;
        }

        /// <summary>
        /// Persists changes made through RoleDefinitionBindings to SharePoint.
        /// </summary>
        public void Update()
        {
            roleAssignment.Update();
        }
    }
}
