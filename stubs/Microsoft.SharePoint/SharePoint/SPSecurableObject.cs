// Stand-in for Microsoft.SharePoint.SPSecurableObject: the common base of the objects that carry
// role assignments (web, list, item). An object inherits its parent's assignments until
// BreakRoleInheritance gives it its own.
using System.Linq;

namespace Microsoft.SharePoint
{
    public abstract class SPSecurableObject : ISecurableObject
    {
        internal SPRoleAssignmentCollection uniqueRoleAssignments;

        /// <summary>The object whose assignments this one inherits (the list of an item, the web of a list).</summary>
        internal virtual SPSecurableObject RoleParent { get { return null; } }

        public virtual bool HasUniqueRoleAssignments { get { return uniqueRoleAssignments != null; } }

        public virtual SPRoleAssignmentCollection RoleAssignments
        {
            get { return uniqueRoleAssignments ?? RoleParent.RoleAssignments; }
        }

        public virtual void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (uniqueRoleAssignments != null) return;
            SPRoleAssignmentCollection inherited = RoleParent.RoleAssignments;
            uniqueRoleAssignments = new SPRoleAssignmentCollection(this);
            if (copyRoleAssignments)
                uniqueRoleAssignments.AddCopies(inherited.Select(ra => ra.Copy()));
        }

        /// <summary>Drops the object's own assignments: it inherits its parent's again.</summary>
        public virtual void ResetRoleInheritance()
        {
            uniqueRoleAssignments = null;
        }

        /// <summary>The web whose users the permission checks look up.</summary>
        internal virtual SPWeb SecurableWeb { get { return null; } }

        /// <summary>The permissions the user holds here: all for a site collection administrator, else
        /// those of the roles assigned here to the user or to a group the user is in.</summary>
        internal SPBasePermissions EffectivePermissions(SPUser user)
        {
            if (user == null) return SPBasePermissions.EmptyMask;
            if (user.IsSiteAdmin) return SPBasePermissions.FullMask;
            SPBasePermissions granted = SPBasePermissions.EmptyMask;
            foreach (SPRoleAssignment assignment in RoleAssignments)
            {
                SPGroup group = assignment.Member as SPGroup;
                if (assignment.Member == user || (group != null && group.Members.Contains(user)))
                    foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
                        granted |= role.BasePermissions;
            }
            return granted;
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            SPWeb web = SecurableWeb;
            return DoesUserHavePermissions(web == null ? null : web.CurrentUser, permissionMask);
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask)
        {
            return (EffectivePermissions(user) & permissionMask) == permissionMask;
        }

        /// <summary>The assignments here that give the user (or a group of the user) permissions.</summary>
        public Microsoft.SharePoint.Utilities.SPPermissionInfo GetUserEffectivePermissionInfo(string userName)
        {
            SPWeb web = SecurableWeb;
            SPUser user = web == null ? null : web.SiteUsers.Find(userName);
            System.Collections.Generic.List<SPRoleAssignment> found = new System.Collections.Generic.List<SPRoleAssignment>();
            if (user != null)
                foreach (SPRoleAssignment assignment in RoleAssignments)
                {
                    SPGroup group = assignment.Member as SPGroup;
                    if (assignment.Member == user || (group != null && group.Members.Contains(user)))
                        found.Add(assignment);
                }
            return new Microsoft.SharePoint.Utilities.SPPermissionInfo(found, EffectivePermissions(user));
        }

        /// <summary>Gives the object its own assignments; clearSubscopes is taken as given (children keep theirs).</summary>
        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            BreakRoleInheritance(copyRoleAssignments);
        }
    }
}
