// Stand-in for Microsoft.SharePoint.Taxonomy.TermStoreCollection: the term stores of a session, by position, id or name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// Copies the stores it is given; an id or name that matches none gives null.
    /// </summary>
    public class TermStoreCollection : IEnumerable<TermStore>
    {
        private readonly List<TermStore> stores;

        internal TermStoreCollection(IEnumerable<TermStore> stores)
        {
            this.stores = stores.ToList();
        }

        public int Count { get { return stores.Count; } }
        public TermStore this[int index] { get { return stores[index]; } }
        public TermStore this[Guid id] { get { return stores.FirstOrDefault(s => s.Id == id); } }
        public TermStore this[string name] { get { return stores.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public IEnumerator<TermStore> GetEnumerator() { return stores.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
