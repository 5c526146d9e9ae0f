// Stand-in for Microsoft.SharePoint.Taxonomy.Term: a term of a term set, with its labels and child terms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// Labels and child terms live in memory, and Name reads and writes the first default label.
    /// Deprecate only sets the flag, and CreateLabel quietly makes a label non-default when that
    /// language already has a default.
    /// </summary>
    public class Term
    {
        private readonly List<Term> terms = new List<Term>();
        private readonly List<Label> labels = new List<Label>();

        internal Term(TermSet termSet, Term parent, string name, int lcid, Guid id)
        {
            TermSet = termSet;
            Parent = parent;
            Id = id;
            DefaultLanguage = lcid;
            labels.Add(new Label(this, name, lcid, true));
            IsAvailableForTagging = true;
        }

        public Guid Id { get; private set; }
        public string Name { get { return labels.First(l => l.IsDefaultForLanguage).Value; } set { labels.First(l => l.IsDefaultForLanguage).Value = value; } }
        internal int DefaultLanguage { get; private set; }
        public TermSet TermSet { get; private set; }
        public TermStore TermStore { get { return TermSet.TermStore; } }
        public Term Parent { get; private set; }
        public IList<Term> Terms { get { return terms.AsReadOnly(); } }
        public bool IsDeprecated { get; private set; }
        public bool IsReused { get; internal set; }
        public bool IsAvailableForTagging { get; set; }

        public Term CreateTerm(string name, int lcid)
        {
            Term t = new Term(TermSet, this, name, lcid, Guid.NewGuid());
            terms.Add(t);
            return t;
        }

        internal void AddChild(Term child)
        {
            terms.Add(child);
        }

        public void Deprecate(bool doDeprecate)
        {
            IsDeprecated = doDeprecate;
        }

        public Label CreateLabel(string labelName, int lcid, bool isDefault)
        {
            Label l = new Label(this, labelName, lcid, isDefault && !labels.Any(x => x.Language == lcid && x.IsDefaultForLanguage));
            labels.Add(l);
            return l;
        }

        public LabelCollection GetAllLabels(int lcid)
        {
            return new LabelCollection(labels.Where(l => l.Language == lcid).ToList());
        }

        public LabelCollection Labels { get { return new LabelCollection(labels); } }

        internal void AddWithChildren(List<Term> all)
        {
            all.Add(this);
            foreach (Term t in terms) t.AddWithChildren(all);
        }
    }
}
