/*
 * Wraps a server term group: its id, name and scope flags pass straight through, and its term sets
 * are wrapped on demand.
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
    /// Wrapper of a server term group.
    /// </summary>
    public class CPTermGroup : IxcCPTermGroup
    {
        private readonly Group group;

        public CPTermGroup(Group group)
        {
            this.group = group;
        }

        public Guid Id { get { return group.Id; } }
        public string Name { get { return group.Name; } }
        public bool IsSystemGroup { get { return group.IsSystemGroup; } }
        public bool IsSiteCollectionGroup { get { return group.IsSiteCollectionGroup; } }
        /// <summary>
        /// ToList builds a new list on each read, so changes to the returned list do not reach the
        /// group.
        /// </summary>
        public List<Guid> SiteCollectionAccessIds { get { return group.SiteCollectionAccessIds.ToList(); } }

        public IEnumerable<IxcCPTermSet> TermSets
        {
            get { return group.TermSets.Select(s => (IxcCPTermSet)new CPTermSet(s)).ToList(); }
        }

        public IxcCPTermSet this[Guid guid]
        {
            get
            {
                // A linear search of the group's term sets by id. When nothing matches,
                // FirstOrDefault gives null and the indexer returns null.
                TermSet set = group.TermSets.FirstOrDefault(s => s.Id == guid);
                return set == null ? null : new CPTermSet(set);
            }
        }
    }
}
