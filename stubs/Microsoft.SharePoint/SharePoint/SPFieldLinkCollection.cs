// Stand-in for Microsoft.SharePoint.SPFieldLinkCollection: the column links of a content type, by id or name.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPFieldLinkCollection : IEnumerable<SPFieldLink>
    {
        private readonly List<SPFieldLink> links = new List<SPFieldLink>();

        public int Count { get { return links.Count; } }
        public SPFieldLink this[Guid id] { get { return links.Find(l => l.Id == id); } }
        public SPFieldLink this[string name] { get { return links.Find(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public void Add(SPFieldLink fieldLink)
        {
            if (this[fieldLink.Id] == null)
                links.Add(fieldLink);
        }

        public void Delete(Guid id)
        {
            links.RemoveAll(l => l.Id == id);
        }

        public IEnumerator<SPFieldLink> GetEnumerator() { return links.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
