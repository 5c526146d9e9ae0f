// Stands in for Microsoft.SharePoint.Client.Taxonomy.TaxonomySession of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context) { return Create<TaxonomySession>(context, () => FarmTaxonomy.Session(context.Url)); }
        public TermStoreCollection TermStores { get { return Child<TermStoreCollection>("TermStores"); } }
        public TermStore GetDefaultSiteCollectionTermStore() { return Create<TermStore>(Context, () => ServerValues.Read(Server, "DefaultSiteCollectionTermStore")); }
    }
}
