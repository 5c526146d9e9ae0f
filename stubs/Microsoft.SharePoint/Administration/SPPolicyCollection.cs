// Stand-in for Microsoft.SharePoint.Administration.SPPolicyCollection: the user policies of a web
// application or of one of its zones, with the zone's anonymous policy.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyCollection : IEnumerable<SPPolicy>
    {
        private readonly List<SPPolicy> policies = new List<SPPolicy>();

        public SPAnonymousPolicy AnonymousPolicy { get; set; }
        public int Count { get { return policies.Count; } }

        public IEnumerator<SPPolicy> GetEnumerator() { return policies.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>A policy for the user (no rights until role bindings are added).</summary>
        public SPPolicy Add(string userName, string displayName)
        {
            SPPolicy policy = new SPPolicy(userName, displayName);
            policies.Add(policy);
            return policy;
        }
    }
}
