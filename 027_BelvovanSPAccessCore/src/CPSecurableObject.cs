using Microsoft.SharePoint;
using System;
using System.Linq;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wrapper for the SPSecurableObject class.
    /// </summary>
    public class CPSecurableObject
    {
        SPSecurableObject host;

        /// <summary>
        /// Gets a value that specifies whether the current object has unique role assignments.
        /// </summary>
        public bool HasUniqueRoleAssignments
        {
            get { return host.HasUniqueRoleAssignments; }
        }

        /// <summary>
        /// Returns the native SPSecurableObject
        /// </summary>
        public SPSecurableObject SPSecurableObject
        {
            get { return host; }
        }

        /// <summary>
        /// Stops the current object from inheriting role assignments from its parent object.
        /// </summary>
        /// <param name="copyRoleAssignments">true to keep a copy of the existing permission levels on the current securable object; otherwise, false.</param>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            host.BreakRoleInheritance(copyRoleAssignments);
        }

        /// <summary>
        /// Removes all unique role assignments from the current object and enables inheriting role assignments from the parent object.
        /// </summary>
        public void ResetRoleInheritance()
        {
            host.ResetRoleInheritance();
        }

        /// <summary>
        /// Sets AllowUnsafeUpdates property of the host object
        /// </summary>
        public bool AllowUnsafeUpdates
        {
            set
            {
                // Only an SPWeb carries this flag; for lists and items setting it does nothing.
                if (host is SPWeb)
                {
                    ((SPWeb)host).AllowUnsafeUpdates = value;
                }
            }
        }

        /// <summary>
        /// Returns the role assignment of the given principal on the object, or null if it cannot be found.
        /// </summary>
        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principalToFind)
        {
            try
            {
                // Any failure, including a principal with no assignment on this object, is turned
                // into null.
                return host.RoleAssignments.GetAssignmentByPrincipal(principalToFind);
            }
            catch
            {
                return null;
            }
           
        }
        public CPSecurableObject(object securableObject )
        {
            this.host = securableObject as SPSecurableObject;
            // Anything that is not an SPSecurableObject, null included, is rejected at
            // construction.
            if (this.host == null) { throw new Exception("Invalid object passed"); }
        }

    }
}
