// Stand-in for Microsoft.SharePoint.SPAuditEntryCollection: the entries SPAudit.GetEntries found.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAuditEntryCollection : IEnumerable
    {
        private readonly List<SPAuditEntry> entries;

        internal SPAuditEntryCollection(List<SPAuditEntry> entries)
        {
            this.entries = entries;
        }

        public int Count { get { return entries.Count; } }

        public SPAuditEntry this[int index] { get { return entries[index]; } }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }
}
