/*
 * Tracks the role definitions bound to one role assignment and mirrors changes to the server
 * through the UserGroup service. The principal is captured from the assignment at construction. A
 * SharePoint group is sent by name; any other principal must be a CPUserWS and is sent by login.
 * Add and Remove call the service, while AddRoleDef only records a binding locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore.UserGroup;

namespace Belvovan.SPAccessCore.Web_Services
{
    internal class CPRoleDefnitionBindingCollectionWS : IxcRoleDefinitionBindingCollection
    {
        private CPWebWS parent;
        private CPRoleAssignmentWS roleAssignmt;
        List<CPRoleDefinitionWS> listRoleDefns = new List<CPRoleDefinitionWS>();
        IxcPrincipal member;

        public CPRoleDefnitionBindingCollectionWS(CPWebWS parent, CPRoleAssignmentWS roleAssignmt)
        {
            this.parent = parent;
            this.roleAssignmt = roleAssignmt;

            member = roleAssignmt.Member;
        }

        public IxcRoleDefinition this[int index]
        {
            get
            {
                // An out-of-range index returns null instead of throwing.
                if (index < 0 || listRoleDefns.Count == 0 || index >= listRoleDefns.Count)
                {
                    return null;
                }

                return listRoleDefns[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(IxcRoleDefinition roleDefinition)
        {
            // A definition that is not a CPRoleDefinitionWS throws InvalidCastException. The local
            // add happens before the service call, so the entry stays even if that call fails.
            listRoleDefns.Add((CPRoleDefinitionWS)roleDefinition);

            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parent.Site.ID, parent.Url))
            {
                if (roleAssignmt.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup)
                {
                    userGroupProxy.AddGroupToRole(roleDefinition.Name, member.Name);
                }
                else
                {
                    CPUserWS user = member as CPUserWS;
                    // For a non-group member that is not a CPUserWS, user is null and reading its
                    // Name throws NullReferenceException.
                    userGroupProxy.AddUserToRole(roleDefinition.Name, user.Name, user.Login, user.Email, String.Empty);
                }
            }
        }

        public void AddRoleDef(IxcRoleDefinition roleDef)
        {
            listRoleDefns.Add((CPRoleDefinitionWS)roleDef);
        }

        public void RemoveAll()
        {
            // Opens a separate service proxy for each definition. If one removal throws, Clear is
            // not reached and every entry stays in the local list.
            foreach (var item in listRoleDefns)
            {
                RemoveMemberFromRole(item);
            }
            listRoleDefns.Clear();
        }

        private void RemoveMemberFromRole(CPRoleDefinitionWS rolDef)
        {
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parent.Site.ID, parent.Url))
            {
                if (roleAssignmt.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup)
                {
                    userGroupProxy.RemoveGroupFromRole(rolDef.Name, member.Name);
                }
                else
                {
                    CPUserWS user = member as CPUserWS;
                    userGroupProxy.RemoveUserFromRole(rolDef.Name, user.Login);
                }
            }
        }

        public IEnumerator<IxcRoleDefinition> GetEnumerator()
        {
            return listRoleDefns.Cast<IxcRoleDefinition>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return listRoleDefns.Cast<IxcRoleDefinition>().GetEnumerator();
        }

        public void Remove(IxcRoleDefinition roleDefinition)
        {
           
            // A definition of another type becomes null and fails inside RemoveMemberFromRole. The
            // server removal runs before the local one.
            CPRoleDefinitionWS roleDef = roleDefinition as CPRoleDefinitionWS;
            RemoveMemberFromRole(roleDef);
            listRoleDefns.Remove(roleDef);
        }
    }
}
