// Stands in for Microsoft.SharePoint.Client.Taxonomy.Term of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class Term : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsAvailableForTagging { get { return Get<bool>(); } }
        public bool IsDeprecated { get { return Get<bool>(); } }
        public bool IsReused { get { return Get<bool>(); } }
        public bool IsRoot { get { return Get<bool>(); } }
        public int TermsCount { get { return Get<int>(); } }
        public TermCollection Terms { get { return Child<TermCollection>("Terms"); } }
        public LabelCollection Labels { get { return Child<LabelCollection>("Labels"); } }
        public Term Parent { get { return Child<Term>("Parent"); } }
        public TermSet TermSet { get { return Child<TermSet>("TermSet"); } }
        public LabelCollection GetAllLabels(int lcid) { return Create<LabelCollection>(Context, () => ServerValues.Invoke(Server, "GetAllLabels", lcid)); }
    }
}
