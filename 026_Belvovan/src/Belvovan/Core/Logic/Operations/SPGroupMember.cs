using System;

using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// A new class upon AAUser with reserved IsGroupMember property
    /// </summary>
    public class SPGroupMember : IEquatable<SPGroupMember>
    {
        /// <summary>
        /// Login name of the user
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// Display name of the user
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Email of the user or group
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Not read by this code; it is kept for callers that set it.
        /// </summary>
        public string SPUrl { get; set; }

        /// <summary>
        /// Mark whether the user is recorded by GroupAudit (already added to the group)
        /// If it is true, then no other processing is needed
        /// </summary>
        public bool IsGroupMember { get; set; }

        /// <summary>
        /// Written into the task detail message as the way the user was added.
        /// </summary>
        public string MemberAction { get; set; }
        /// <summary>
        /// Default user constructor
        /// </summary>
        public SPGroupMember()
        {
        }

        /// <summary>
        /// Constructor with all of the relevant entries
        /// </summary>
        /// <param name="login">login name</param>
        /// <param name="display">display name</param>
        /// <param name="email">email name</param>
        /// <param name="action">group action added</param>
        public SPGroupMember(string login, string display, string email, string action, string spurl,bool isGroupMember)
        {
            LoginName = login;
            DisplayName = display;
            Email = email;
            MemberAction = action;
            SPUrl = spurl;
            IsGroupMember = isGroupMember;
        }

        ///<summary>
        ///Checks for Object equality
        ///</summary>
        public bool Equals(SPGroupMember other)
        {
            // Member equality is decided by login name alone through SameMember; display name and
            // email are ignored.
            SameMember groupCompare = new SameMember();
            if (groupCompare.Equals(this, other))
                return true;
            else return false;
        }

        /// <summary>
        /// Overriding Equal object method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Reference equality; List and LINQ methods that use object.Equals will not match by
            // login name.
            return base.Equals(obj);
        }
        /// <summary>
        /// Overriding GetHasCode() Object method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Reference-based hash, matching Equals(object) but not the login-name IEquatable
            // equality.
            return base.GetHashCode();
        }
    }
}
