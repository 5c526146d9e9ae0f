/*
 * Wraps an SPRoleDefinition, either an existing one or a new one built from a name and permission
 * mask, and defines equality for role definitions by name and role type rather than by reference
 * or Id.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using System;

namespace Belvovan.SPAccessCore
{
    public class CPRoleDefinition : CPBaseObject<SPRoleDefinition>, IxcRoleDefinition, IEquatable<IxcRoleDefinition>
    {
        private SPRoleDefinition spRoleDefinition = null;

        public CPRoleDefinition()
        {
        }

        public CPRoleDefinition(SPRoleDefinition spRoleDefinition)
        {
            this.spRoleDefinition = spRoleDefinition;
        }

        //for new role definition created
        public CPRoleDefinition(string name, SPBasePermissions basePermissions)
        {
            // Built only in memory; nothing in this constructor saves the definition to a web.
            SPRoleDefinition newSPRoleDef = new SPRoleDefinition();
            newSPRoleDef.Name = name;
            newSPRoleDef.BasePermissions = basePermissions;
            spRoleDefinition = newSPRoleDef;
        }

        public string Name
        {
            get { return spRoleDefinition.Name; }
            set { spRoleDefinition.Name = value; }
        }

        /// <summary>
        /// Type is read-only through this wrapper: assigning it throws InvalidOperationException.
        /// </summary>
        public SPRoleType Type
        {
            get { return spRoleDefinition.Type; }
            set
            {
                throw new InvalidOperationException("Property Type cannot be assign to -- it is read only.");
            }
        }

        public SPBasePermissions BasePermissions
        {
            get { return spRoleDefinition.BasePermissions; }
            set { spRoleDefinition.BasePermissions = value; }
        }

        
        public int Id
        {
            get { return spRoleDefinition.Id; }
        }

        public override SPRoleDefinition GetSharePointObject()
        {
            return spRoleDefinition;
        }

        /// <summary>
        /// Hash and Equals both use only Name and Type: two wrappers with Name "Read" and the same
        /// Type compare equal and hash alike even when their Ids differ.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Type.GetHashCode();
        }

        /// <summary>
        /// A null other gives false; any other IxcRoleDefinition implementation is compared by the
        /// same two properties.
        /// </summary>
        public bool Equals(IxcRoleDefinition other)
        {
            if (other == null)
                return false;

            return (Name == other.Name) && (Type == other.Type);
        }
    }
}
