// Stand-in for Microsoft.SharePoint.Taxonomy.TermStore: a store of term groups, term sets and terms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// Holds its groups in memory with a default language of 1033. CommitAll does nothing, whereas
    /// in SharePoint it saves pending changes to the store.
    /// </summary>
    public class TermStore
    {
        private readonly List<Group> groups = new List<Group>();

        internal TermStore(string name)
        {
            Id = Guid.NewGuid();
            Name = name;
            DefaultLanguage = 1033;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public int DefaultLanguage { get; set; }
        public string ContentTypePublishingHub { get; set; }
        public IList<Group> Groups { get { return groups.AsReadOnly(); } }

        public Group CreateGroup(string name)
        {
            Group g = new Group(this, name, Guid.NewGuid());
            groups.Add(g);
            return g;
        }

        public Group GetGroup(Guid id)
        {
            return groups.FirstOrDefault(g => g.Id == id);
        }

        public TermSet GetTermSet(Guid termSetId)
        {
            return groups.SelectMany(g => g.TermSets).FirstOrDefault(s => s.Id == termSetId);
        }

        public Term GetTerm(Guid termId)
        {
            return groups.SelectMany(g => g.TermSets).SelectMany(s => s.GetAllTerms()).FirstOrDefault(t => t.Id == termId);
        }

        /// <summary>Keeps the changes (they are in memory already).</summary>
        public void CommitAll()
        {
        }
    }
}
