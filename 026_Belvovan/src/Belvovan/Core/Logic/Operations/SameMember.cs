using System.Collections.Generic;

using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Define the same user in our local
    /// Two Users are same when their identical entries are equal
    /// </summary>
    public class SameMember : EqualityComparer<SPGroupMember>
    {
        /// <summary>
        /// Overriding Equals (true if same, false if not the same)
        /// </summary>
        /// <param name="m1" >User 1</param>
        /// <param name="m2" >User 2</param>
        /// <returns></returns>
        public override bool Equals(SPGroupMember m1, SPGroupMember m2)
        {
            // Equality depends on VersionCompatible.AreUsersEqual, and a null m1 or m2 throws.
            if (VersionCompatible.AreUsersEqual(m1.LoginName, m2.LoginName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Provides available hash code to perform comparison
        /// </summary>
        /// <param name="mx" >SPGroupMember object</param>
        /// <returns>int : hash code generated from its login name</returns>
        public override int GetHashCode(SPGroupMember mx)
        {
            // Case-sensitive hash of the raw login name; if AreUsersEqual treats names
            // differently, equal members can hash differently.
            return (mx.LoginName.GetHashCode());
        }
    }
}
