// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRoleBindingCollection: the policy roles a
// user policy grants.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyRoleBindingCollection : IEnumerable<SPPolicyRole>
    {
        private readonly List<SPPolicyRole> roles = new List<SPPolicyRole>();

        public int Count { get { return roles.Count; } }

        public void Add(SPPolicyRole role)
        {
            if (!roles.Contains(role)) roles.Add(role);
        }

        public void Remove(SPPolicyRole role)
        {
            roles.Remove(role);
        }

        public IEnumerator<SPPolicyRole> GetEnumerator() { return roles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
