/*
 * Holds a role definition's name, type, permission mask and ID as settable properties, with
 * equality based on name and type only.
 */
using System;
using Belvovan.SPObjects;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPRoleDefinitionWS : IxcRoleDefinition, IEquatable<IxcRoleDefinition>
    {
        private string name;
        private SPRoleType type;
        private SPBasePermissions perms;
        private int id;

        #region Public Interface

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SPRoleType Type
        {
            get { return type; }
            set { type = value; }
        }

        public SPBasePermissions BasePermissions
        {
            get { return perms; }
            set { perms = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int GetHashCode(object obj)
        {
            // XORs the hash codes of Name and Type, the same pair that Equals compares. A null
            // Name throws NullReferenceException.
            return Name.GetHashCode() ^
                Type.GetHashCode();
        }

        public bool Equals(IxcRoleDefinition other)
        {
            if (other == null)
            {
                return false;
            }

            // Id and BasePermissions are not compared, so two definitions that differ only in
            // those are equal.
            return Name == other.Name && Type == other.Type;
        }

        #endregion
    }
}
