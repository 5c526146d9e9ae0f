/*
 * Entry point to term stores: the site collection's default store, all stores, lookup of a store
 * by Guid, and direct term-set lookup by Guid.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTaxonomySession
    {
        IxcCPTermStore DefaultSiteCollectionTermStore { get; }
        IEnumerable<IxcCPTermStore> TermStores { get; }
        IxcCPTermStore this[Guid guid] { get; }
        /// <summary>
        /// Finds a term set without first picking a store; IxcCPTermStore.GetTermSet does the same
        /// within one store.
        /// </summary>
        IxcCPTermSet GetTermSet(Guid termSetId);
    }
}
