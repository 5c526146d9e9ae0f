// Stand-in for Microsoft.SharePoint.SPRoleCollection: the old (2003) view of the permission levels a
// group or user holds.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPRoleCollection : IEnumerable<SPRole>
    {
        private readonly List<SPRole> roles;

        internal SPRoleCollection(List<SPRole> roles)
        {
            this.roles = roles;
        }

        public int Count { get { return roles.Count; } }
        public SPRole this[int index] { get { return roles[index]; } }

        public IEnumerator<SPRole> GetEnumerator() { return roles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
