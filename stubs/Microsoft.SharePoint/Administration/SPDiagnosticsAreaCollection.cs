// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsAreaCollection: a diagnostics
// service's areas by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsAreaCollection : IEnumerable<SPDiagnosticsArea>
    {
        private readonly List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>();

        internal SPDiagnosticsAreaCollection(IEnumerable<SPDiagnosticsArea> items)
        {
            if (items != null) areas.AddRange(items);
        }

        public int Count { get { return areas.Count; } }

        public SPDiagnosticsArea this[string name]
        {
            get { return areas.Find(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsArea> GetEnumerator() { return areas.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
