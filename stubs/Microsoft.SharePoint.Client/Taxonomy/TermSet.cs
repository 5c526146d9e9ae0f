// Stands in for Microsoft.SharePoint.Client.Taxonomy.TermSet of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermSet : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsAvailableForTagging { get { return Get<bool>(); } }
        public bool IsOpenForTermCreation { get { return Get<bool>(); } }
        public TermCollection Terms { get { return Child<TermCollection>("Terms"); } }
        public TermGroup Group { get { return Child<TermGroup>("Group"); } }
        public TermCollection GetAllTerms() { return Create<TermCollection>(Context, () => ServerValues.Invoke(Server, "GetAllTerms")); }
        public Term GetTerm(Guid termId) { return Create<Term>(Context, () => ServerValues.Invoke(Server, "GetTerm", termId)); }
        public Term ReuseTerm(Term sourceTerm, bool reuseBranch)
        {
            Term term = Create<Term>(Context, null);
            Queue(() => term.Bind(ServerValues.Invoke(Server, "ReuseTerm", sourceTerm.Server, reuseBranch)));
            return term;
        }
    }
}
