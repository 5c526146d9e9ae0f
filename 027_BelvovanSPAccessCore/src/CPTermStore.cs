/*
 * Wraps a server term store, exposing its id, name and content type publishing hub. It hands out
 * wrapped groups and term sets, and lookups by id give null when nothing matches.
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
    /// Wrapper of a server term store.
    /// </summary>
    public class CPTermStore : IxcCPTermStore
    {
        private readonly TermStore store;

        public CPTermStore(TermStore store)
        {
            this.store = store;
        }

        public Guid Id { get { return store.Id; } }
        public string Name { get { return store.Name; } }
        public string ContentTypePublishingHub { get { return store.ContentTypePublishingHub; } }

        public IEnumerable<IxcCPTermGroup> Groups
        {
            // Each read builds a new list of new group wrappers.
            get { return store.Groups.Select(g => (IxcCPTermGroup)new CPTermGroup(g)).ToList(); }
        }

        public IxcCPTermGroup this[Guid guid]
        {
            get
            {
                // Uses the store's own group lookup by id, unlike CPTermGroup, which searches its
                // term sets one by one.
                Group group = store.GetGroup(guid);
                return group == null ? null : new CPTermGroup(group);
            }
        }

        public IxcCPTermSet GetTermSet(Guid termSetId)
        {
            TermSet set = store.GetTermSet(termSetId);
            return set == null ? null : new CPTermSet(set);
        }
    }
}
