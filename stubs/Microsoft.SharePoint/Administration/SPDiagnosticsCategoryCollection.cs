// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsCategoryCollection: an area's
// categories by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategoryCollection : IEnumerable<SPDiagnosticsCategory>
    {
        private readonly List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();

        internal SPDiagnosticsCategoryCollection(SPDiagnosticsArea area, IEnumerable<SPDiagnosticsCategory> items)
        {
            foreach (SPDiagnosticsCategory c in items)
            {
                c.Area = area;
                categories.Add(c);
            }
        }

        public int Count { get { return categories.Count; } }

        public SPDiagnosticsCategory this[string name]
        {
            get { return categories.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsCategory> GetEnumerator() { return categories.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
