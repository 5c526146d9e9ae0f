// Stand-in for Microsoft.SharePoint.SPRoleAssignmentCollection: the role assignments of a web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();

        internal SPRoleAssignmentCollection(object parent)
        {
            Parent = parent;
        }

        public object Parent { get; private set; }
        public int Count { get { return assignments.Count; } }
        public SPRoleAssignment this[int index] { get { return assignments[index]; } }

        /// <summary>Adds the assignment, or adds its levels to the principal's existing one.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            Insert(roleAssignment);
            Changed();
        }

        /// <summary>Adds the copies of an inherited collection's assignments, with one rewrite of the content database.</summary>
        internal void AddCopies(IEnumerable<SPRoleAssignment> copies)
        {
            bool added = false;
            foreach (SPRoleAssignment copy in copies) { Insert(copy); added = true; }
            if (added) Changed();
        }

        private void Insert(SPRoleAssignment roleAssignment)
        {
            SPRoleAssignment existing = assignments.Find(a => a.Member.ID == roleAssignment.Member.ID);
            if (existing == null) { roleAssignment.Parent = ParentSecurableObject; assignments.Add(roleAssignment); }
            else foreach (SPRoleDefinition d in roleAssignment.RoleDefinitionBindings) existing.RoleDefinitionBindings.Add(d);
        }

        /// <summary>Keeps the farm's content database in step with the assignments.</summary>
        private void Changed()
        {
            SPWeb web = ParentSecurableObject?.SecurableWeb;
            if (web != null) Microsoft.SharePoint.Internal.FarmDatabases.Changed(web.Site);
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment a = assignments.Find(r => r.Member.ID == principal.ID);
            if (a == null) throw new ArgumentException("Value does not fall within the expected range.");
            return a;
        }

        public void Remove(SPPrincipal principal)
        {
            assignments.RemoveAll(a => a.Member.ID == principal.ID);
            Changed();
        }

        public void Remove(int index)
        {
            assignments.RemoveAt(index);
            Changed();
        }

        public IEnumerator<SPRoleAssignment> GetEnumerator() { return assignments.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>The web, list or item these assignments are on.</summary>
        public SPSecurableObject ParentSecurableObject { get { return Parent as SPSecurableObject; } }
    }
}
