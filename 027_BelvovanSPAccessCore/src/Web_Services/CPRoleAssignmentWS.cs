/*
 * Pairs one principal with its role-definition bindings on a CPWebWS.
 */
using System;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPRoleAssignmentWS : IxcRoleAssignment
    {
        IxcPrincipal member;
        CPWebWS parent;
        CPRoleDefnitionBindingCollectionWS roles;

        /// <summary>
        /// This constructor rejects null but sets no parent and no bindings, so
        /// RoleDefinitionBindings returns null.
        /// </summary>
        public CPRoleAssignmentWS(IxcPrincipal principal)
        {
            if (principal == null)
            {
                throw new ArgumentNullException();
            }
            member = principal;
        }
        public CPRoleAssignmentWS(CPWebWS parent, IxcPrincipal member)
        {
            this.parent = parent;
            this.member = member;

            // Built after member is set, because the binding collection reads Member in its
            // constructor.
            roles = new CPRoleDefnitionBindingCollectionWS(parent, this);
        }

        public IxcPrincipal Member
        {
            get { return member; }
        }

        public IxcRoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return roles; }
        }

        public void Update()
        {
        }
    }
}
