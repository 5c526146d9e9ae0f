/*
 * Exposes a site collection's server taxonomy session through the product's interfaces. Every term
 * store or term set it hands out is a new wrapper built on each call. A store or set that cannot
 * be found comes back as null rather than as a wrapper around null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wrapper of the server taxonomy session of a site collection.
    /// </summary>
    public class CPTaxonomySession : IxcCPTaxonomySession
    {
        private readonly TaxonomySession session;

        public CPTaxonomySession(SPSite site)
        {
            session = new TaxonomySession(site);
        }

        public IxcCPTermStore DefaultSiteCollectionTermStore
        {
            // The session's default store is read twice, once for the null test and once to build
            // the wrapper.
            get { return session.DefaultSiteCollectionTermStore == null ? null : new CPTermStore(session.DefaultSiteCollectionTermStore); }
        }

        public IEnumerable<IxcCPTermStore> TermStores
        {
            // ToList materializes the result, so the caller gets a fixed list of new wrappers
            // rather than a lazy query over the live collection.
            get { return session.TermStores.Select(s => (IxcCPTermStore)new CPTermStore(s)).ToList(); }
        }

        public IxcCPTermStore this[Guid guid]
        {
            get
            {
                TermStore store = session.TermStores[guid];
                return store == null ? null : new CPTermStore(store);
            }
        }

        public IxcCPTermSet GetTermSet(Guid termSetId)
        {
            TermSet set = session.GetTermSet(termSetId);
            return set == null ? null : new CPTermSet(set);
        }
    }
}
