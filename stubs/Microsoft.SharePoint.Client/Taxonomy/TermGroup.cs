// Stands in for Microsoft.SharePoint.Client.Taxonomy.TermGroup of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermGroup : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsSiteCollectionGroup { get { return Get<bool>(); } }
        public bool IsSystemGroup { get { return Get<bool>(); } }
        public TermSetCollection TermSets { get { return Child<TermSetCollection>("TermSets"); } }
    }
}
