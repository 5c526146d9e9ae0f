// Stand-in for Microsoft.SharePoint.Taxonomy.Group: a group of term sets in a term store (a site collection group is reachable from its sites).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// Keeps its term sets and site collection ids in memory, and CreateTermSet gives each new set
    /// a fresh random id.
    /// </summary>
    public class Group
    {
        private readonly List<TermSet> termSets = new List<TermSet>();
        private readonly List<Guid> siteCollectionAccessIds = new List<Guid>();

        internal Group(TermStore store, string name, Guid id)
        {
            TermStore = store;
            Name = name;
            Id = id;
        }

        public Guid Id { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public TermStore TermStore { get; private set; }
        public bool IsSystemGroup { get; internal set; }
        public bool IsSiteCollectionGroup { get { return siteCollectionAccessIds.Count > 0; } }
        public IList<Guid> SiteCollectionAccessIds { get { return siteCollectionAccessIds.AsReadOnly(); } }
        public IList<TermSet> TermSets { get { return termSets.AsReadOnly(); } }

        public TermSet CreateTermSet(string name)
        {
            TermSet s = new TermSet(this, name, Guid.NewGuid());
            termSets.Add(s);
            return s;
        }

        public void AddSiteCollectionAccess(Guid siteId)
        {
            if (!siteCollectionAccessIds.Contains(siteId)) siteCollectionAccessIds.Add(siteId);
        }
    }
}
