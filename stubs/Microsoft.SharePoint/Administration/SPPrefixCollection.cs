// Stand-in for Microsoft.SharePoint.Administration.SPPrefixCollection: the managed paths of a web
// application.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPPrefixCollection : IEnumerable<SPPrefix>
    {
        private readonly List<SPPrefix> prefixes = new List<SPPrefix>();

        internal SPPrefixCollection()
        {
        }

        public int Count { get { return prefixes.Count; } }

        public SPPrefix Add(string strPrefix)
        {
            SPPrefix prefix = new SPPrefix(strPrefix.Trim('/'));
            prefixes.Add(prefix);
            return prefix;
        }

        public bool Contains(string strPrefix)
        {
            return prefixes.Exists(p => string.Equals(p.Name, strPrefix.Trim('/'), StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<SPPrefix> GetEnumerator() { return prefixes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public SPPrefix this[int index] { get { return prefixes[index]; } }
    }
}
