// Stands in for Microsoft.SharePoint.Client.Taxonomy.TermStore of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStore : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public int DefaultLanguage { get { return Get<int>(); } }
        public string ContentTypePublishingHub { get { return Get<string>(); } }
        public TermGroupCollection Groups { get { return Child<TermGroupCollection>("Groups"); } }
        public TermSet GetTermSet(Guid termSetId) { return Create<TermSet>(Context, () => ServerValues.Invoke(Server, "GetTermSet", termSetId)); }
        public Term GetTerm(Guid termId) { return Create<Term>(Context, () => ServerValues.Invoke(Server, "GetTerm", termId)); }
        public void CommitAll() { Queue(() => ServerValues.Invoke(Server, "CommitAll")); }
    }
}
