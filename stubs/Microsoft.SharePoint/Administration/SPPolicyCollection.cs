// Stand-in for Microsoft.SharePoint.Administration.SPPolicyCollection: the user policies of a web
// application or of one of its zones, with the zone's anonymous policy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyCollection : IEnumerable<SPPolicy>
    {
        private readonly List<SPPolicy> policies = new List<SPPolicy>();

        public SPAnonymousPolicy AnonymousPolicy { get; set; }
        public int Count { get { return policies.Count; } }

        public SPPolicy this[string userName]
        {
            get
            {
                foreach (SPPolicy p in policies)
                    if (string.Equals(p.UserName, userName, StringComparison.OrdinalIgnoreCase)) return p;
                return null;
            }
        }

        /// <summary>The policy of userName, created when there is none.</summary>
        public SPPolicy Add(string userName, string displayName)
        {
            SPPolicy policy = this[userName];
            if (policy == null)
            {
                policy = new SPPolicy(userName, displayName);
                policies.Add(policy);
            }
            return policy;
        }

        public void Remove(string userName)
        {
            policies.RemoveAll(p => string.Equals(p.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<SPPolicy> GetEnumerator() { return policies.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
