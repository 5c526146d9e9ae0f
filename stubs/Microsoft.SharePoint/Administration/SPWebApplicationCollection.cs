// Stand-in for Microsoft.SharePoint.Administration.SPWebApplicationCollection: a service's web
// applications, by name, index or id.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        private readonly List<SPWebApplication> items = new List<SPWebApplication>();

        internal void Add(SPWebApplication webApp)
        {
            items.Add(webApp);
        }

        public int Count { get { return items.Count; } }
        public SPWebApplication this[int index] { get { return items[index]; } }
        public SPWebApplication this[Guid id] { get { return items.Find(w => w.Id == id); } }

        public SPWebApplication this[string name]
        {
            get { return items.Find(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPWebApplication> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
