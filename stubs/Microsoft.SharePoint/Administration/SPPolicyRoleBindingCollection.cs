// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRoleBindingCollection: the policy roles a
// user policy grants.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyRoleBindingCollection : IEnumerable<SPPolicyRole>
    {
        private readonly List<SPPolicyRole> roles = new List<SPPolicyRole>();

        public IEnumerator<SPPolicyRole> GetEnumerator() { return roles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Binds the policy role (once).</summary>
        public void Add(SPPolicyRole role)
        {
            if (!roles.Contains(role)) roles.Add(role);
        }
    }
}
