// Stand-in for Microsoft.SharePoint.Taxonomy.TermSet: a set of terms (a tree) that taxonomy columns take their values from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TermSet
    {
        private readonly List<Term> terms = new List<Term>();

        internal TermSet(Group group, string name, Guid id)
        {
            Group = group;
            Name = name;
            Id = id;
            IsAvailableForTagging = true;
        }

        public Guid Id { get; private set; }
        public string Name { get; set; }
        public Group Group { get; private set; }
        public TermStore TermStore { get { return Group.TermStore; } }
        public bool IsAvailableForTagging { get; set; }
        public bool IsOpenForTermCreation { get; set; }
        public IList<Term> Terms { get { return terms.AsReadOnly(); } }

        public Term CreateTerm(string name, int lcid)
        {
            Term t = new Term(this, null, name, lcid, Guid.NewGuid());
            terms.Add(t);
            return t;
        }

        /// <summary>Every term of the set, at any depth.</summary>
        public IList<Term> GetAllTerms()
        {
            List<Term> all = new List<Term>();
            foreach (Term t in terms) t.AddWithChildren(all);
            return all;
        }

        public Term GetTerm(Guid id)
        {
            return GetAllTerms().FirstOrDefault(t => t.Id == id);
        }

        /// <summary>Puts a term of another set at the top of this one too (with its children when reuseBranch).</summary>
        public Term ReuseTerm(Term sourceTerm, bool reuseBranch)
        {
            Term reused = new Term(this, null, sourceTerm.Name, sourceTerm.DefaultLanguage, sourceTerm.Id) { IsReused = true };
            if (reuseBranch)
                foreach (Term child in sourceTerm.Terms) reused.AddChild(child);
            terms.Add(reused);
            return reused;
        }
    }
}
