// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRoleCollection: the permission policy
// levels of a web application; a new one has the four built-in levels.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyRoleCollection : IEnumerable<SPPolicyRole>
    {
        private readonly List<SPPolicyRole> roles = new List<SPPolicyRole>();

        internal SPPolicyRoleCollection()
        {
            roles.Add(new SPPolicyRole("Full Control", SPPolicyRoleType.FullControl));
            roles.Add(new SPPolicyRole("Full Read", SPPolicyRoleType.FullRead));
            roles.Add(new SPPolicyRole("Deny Write", SPPolicyRoleType.DenyWrite));
            roles.Add(new SPPolicyRole("Deny All", SPPolicyRoleType.DenyAll));
        }

        public int Count { get { return roles.Count; } }

        public SPPolicyRole this[SPPolicyRoleType type] { get { return roles.Find(r => r.Type == type); } }

        public SPPolicyRole this[string name] { get { return roles.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public IEnumerator<SPPolicyRole> GetEnumerator() { return roles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
