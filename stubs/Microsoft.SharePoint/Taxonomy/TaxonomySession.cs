// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomySession: the term stores a site reaches. The farm has one managed metadata term store,
// kept in memory (empty until groups, term sets and terms are created).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomySession
    {
        private static readonly TermStore farmStore = new TermStore("Managed Metadata Service");

        public TaxonomySession(SPSite site)
        {
            Site = site;
        }

        public TaxonomySession(SPSite site, bool updateCache) : this(site)
        {
        }

        public SPSite Site { get; private set; }

        public TermStoreCollection TermStores { get { return new TermStoreCollection(new[] { farmStore }); } }

        public TermStore DefaultSiteCollectionTermStore { get { return farmStore; } }

        public TermStore DefaultKeywordsTermStore { get { return farmStore; } }

        public TermSet GetTermSet(Guid termSetId)
        {
            return TermStores.Select(s => s.GetTermSet(termSetId)).FirstOrDefault(t => t != null);
        }

        public Term GetTerm(Guid termId)
        {
            return TermStores.Select(s => s.GetTerm(termId)).FirstOrDefault(t => t != null);
        }
    }
}
