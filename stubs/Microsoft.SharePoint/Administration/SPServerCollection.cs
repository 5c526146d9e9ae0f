// Stand-in for Microsoft.SharePoint.Administration.SPServerCollection: the farm's servers, by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServerCollection : IEnumerable<SPServer>
    {
        private readonly List<SPServer> servers = new List<SPServer>();

        internal void Add(SPServer server)
        {
            servers.Add(server);
        }

        public int Count { get { return servers.Count; } }

        public SPServer this[string name]
        {
            get { return servers.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPServer> GetEnumerator() { return servers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
