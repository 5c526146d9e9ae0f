/*
 * Wraps a taxonomy session for one client context and hands out term store wrappers built on that
 * same context. The session is obtained once in the constructor. Members that walk the session's
 * TermStores call LoadTermStores first and create a new CPTermStoreClient for each store, while
 * the default site collection store is fetched once and cached.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

using Belvovan.SPObjects;
using Belvovan.SPAccessCore.CPObjects.ClientOM;

namespace Belvovan.SPAccessCore.ClientOM
{
    public partial class CPTaxonomySessionClient : IxcCPTaxonomySession
    {
        private TaxonomySession taxonomySession;
        private ClientContext context;
        /// <summary>
        /// Filled on the first read of DefaultSiteCollectionTermStore and reused afterwards; null
        /// until then.
        /// </summary>
        private IxcCPTermStore defaultTermStore;

        /// <summary>
        /// Initializes a new instance of the CPTaxonomySessionClient class.
        /// </summary>
        public CPTaxonomySessionClient(ClientContext context)
        {
            this.context = context;
            this.taxonomySession = TaxonomySession.GetTaxonomySession(this.context);
        }

        public IxcCPTermStore DefaultSiteCollectionTermStore
        {
            get
            {
                if (defaultTermStore == null)
                {
                    TermStore defaultSiteCollectionTermStore = this.taxonomySession.GetDefaultSiteCollectionTermStore();
                    // Only Id and Name are loaded before wrapping; this query runs at most once
                    // per instance because the result is cached.
                    this.context.Load(defaultSiteCollectionTermStore, ts => ts.Id, ts => ts.Name);
                    this.context.ExecuteQuery();

                    defaultTermStore = new CPTermStoreClient(defaultSiteCollectionTermStore, context);
                }
                return defaultTermStore;
            }
        }

        public IEnumerable<IxcCPTermStore> TermStores
        {
            // An iterator: LoadTermStores and the enumeration run only when the caller starts
            // enumerating, and each pass yields fresh wrappers.
            get
            {
                this.LoadTermStores();
                foreach (TermStore termStore in this.taxonomySession.TermStores)
                {
                    yield return new CPTermStoreClient(termStore, context);
                }
            }
        }

        public IxcCPTermStore this[Guid guid]
        {
            get 
            {
                // Linear search by Id that stops at the first match; returns null when no store
                // matches.
                this.LoadTermStores(); 
                IxcCPTermStore client = null;
                foreach (TermStore termStore in this.taxonomySession.TermStores)
                {
                    if (termStore.Id.Equals(guid))
                    {
                        client = new CPTermStoreClient(termStore, context);
                        break;
                    }
                }

                return client;
            }
        }

        public ClientContext GetContex()
        {
            return this.context;
        }

        public TaxonomySession GetTaxonomySession()
        {
            return this.taxonomySession;
        }
        
        public IxcCPTermSet GetTermSet(Guid termSetId)
        {
            this.LoadTermStores();
            // Takes the first store whose GetTermSet result is non-null and stops there; if none
            // match, null is returned. Only the term set Id is loaded, so other term set
            // properties stay unavailable until loaded elsewhere.
            foreach (TermStore termStore in this.taxonomySession.TermStores)
            {
                IxcCPTermSet client = new CPTermStoreClient(termStore, context).GetTermSet(termSetId);
                if (client != null)
                    return client;
            }

            return null;
        }
    }
}
