/*
 * Wraps a client RoleDefinition as IxcRoleDefinition. Its role kind and permission mask are
 * translated to the server-side SPRoleType and SPBasePermissions through DetailsClient on each
 * read. Name can be changed on the wrapped object, but Type cannot. Equality is by name and role
 * type, not by Id.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPRoleDefinitionClient : CPBaseObject<RoleDefinition>, IxcRoleDefinition, IEquatable<IxcRoleDefinition>
    {
        private RoleDefinition roleDefinition;

        override public RoleDefinition GetSharePointObject()
        {
            return roleDefinition;
        }

        public CPRoleDefinitionClient(RoleDefinition roleDefinition)
        {
            this.roleDefinition = roleDefinition;
        }

        #region IxcRoleDefinition Members

        public string Name
        {
            get
            {
                return roleDefinition.Name;
            }
            set
            {
                // The new name is set only on the client object; nothing here sends it to the
                // server.
                roleDefinition.Name = value;
            }
        }

        public Microsoft.SharePoint.SPRoleType Type
        {
            get
            {
                return DetailsClient.GetSPRoleType(roleDefinition.RoleTypeKind);
            }
            set
            {
                throw new InvalidOperationException("Property Type cannot be assign to -- it is read only.");
            }
        }

        public Microsoft.SharePoint.SPBasePermissions BasePermissions
        {
            get
            {
                return DetailsClient.GetSPBasePermissions(roleDefinition.BasePermissions);
            }
            set { throw new NotImplementedException(); }
        }

        public int Id
        {
            get { return roleDefinition.Id; }
        }

        #endregion

        public RoleDefinition GetRoleDefinition()
        {
            return roleDefinition;
        }

        #region object overrides

        public bool Equals(IxcRoleDefinition other)
        {
            if (other == null) return false;
            // Two wrappers match when both name and role type agree, so separate wrappers around
            // the same definition compare equal.
            return (this.Name == other.Name && this.Type == other.Type);
        }

        public override int GetHashCode()
        {
            // The hash combines the same two values that Equals compares, so definitions that are
            // equal also hash equally.
            return Name.GetHashCode() ^ Type.GetHashCode();
        }
        #endregion
    }
}
