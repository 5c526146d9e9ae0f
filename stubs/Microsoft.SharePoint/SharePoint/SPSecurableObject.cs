// Stand-in for Microsoft.SharePoint.SPSecurableObject: the common base of the objects that carry
// role assignments (web, list, item). An object inherits its parent's assignments until
// BreakRoleInheritance gives it its own.
namespace Microsoft.SharePoint
{
    public abstract class SPSecurableObject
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
                foreach (SPRoleAssignment ra in inherited) uniqueRoleAssignments.Add(ra.Copy());
        }

        /// <summary>Drops the object's own assignments: it inherits its parent's again.</summary>
        public virtual void ResetRoleInheritance()
        {
            uniqueRoleAssignments = null;
        }
    }
}
