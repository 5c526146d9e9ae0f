/*
 * Exposes a SharePoint web application policy collection through IxcCPPolicyCollection, passing
 * additions and the anonymous policy straight to the wrapped SPPolicyCollection, which callers can
 * also read or replace through the public property.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belvovan.SPAccessCore
{
    public class CPPolicyCollection : IxcCPPolicyCollection
    {
        public SPPolicyCollection policyCollection { get; set; }
        public CPPolicyCollection(SPPolicyCollection policyCollection)
        {
            this.policyCollection = policyCollection;
        }
        
        /// <summary>
        /// Adds a policy entry for the given user name with the given display name, directly on the
        /// wrapped collection.
        /// </summary>
        public void Add(string userName, string displayName)
        {
            policyCollection.Add(userName, displayName);
        }

        public SPAnonymousPolicy AnonymousPolicy
        {
            get { return policyCollection.AnonymousPolicy; }
        }

        public IEnumerator<IxcCPPolicy> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }
    }
}
