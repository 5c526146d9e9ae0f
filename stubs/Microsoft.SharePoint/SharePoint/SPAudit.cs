// Stand-in for Microsoft.SharePoint.SPAudit: the audit settings of a site, web, list or item (which
// events are recorded) and its entries, kept in memory for the life of the farm object.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAudit
    {
        private readonly List<Entry> entries = new List<Entry>();
        private SPAuditMaskType savedFlags;

        internal SPAudit()
        {
        }

        /// <summary>The events recorded; a change holds once Update is called.</summary>
        public SPAuditMaskType AuditFlags { get; set; }

        public void Update()
        {
            savedFlags = AuditFlags;
        }

        public void WriteAuditEvent(SPAuditEventType eventType, string sourceName, string eventData)
        {
            entries.Add(new Entry { Occurred = DateTime.UtcNow, EventType = eventType, SourceName = sourceName, EventData = eventData });
        }

        /// <summary>Deletes the entries that occurred before the date; returns how many went.</summary>
        public int DeleteEntries(DateTime deleteEndDate)
        {
            return entries.RemoveAll(e => e.Occurred < deleteEndDate.ToUniversalTime());
        }

        private static readonly Dictionary<string, SPAudit> audits = new Dictionary<string, SPAudit>();

        /// <summary>The one audit of the object with this key (kind and id).</summary>
        internal static SPAudit For(string key)
        {
            lock (audits)
            {
                SPAudit audit;
                if (!audits.TryGetValue(key, out audit))
                    audits[key] = audit = new SPAudit();
                return audit;
            }
        }

        internal sealed class Entry
        {
            public DateTime Occurred;
            public SPAuditEventType EventType;
            public string SourceName;
            public string EventData;
        }

        /// <summary>The entries the query asks for, oldest first.</summary>
        public SPAuditEntryCollection GetEntries(SPAuditQuery query)
        {
            List<SPAuditEntry> found = new List<SPAuditEntry>();
            foreach (Entry e in entries)
            {
                if (query != null && !query.Matches(e.Occurred, e.EventType))
                    continue;
                if (query != null && query.RowLimit > 0 && found.Count >= query.RowLimit)
                    break;
                found.Add(new SPAuditEntry { Occurred = e.Occurred, Event = e.EventType, SourceName = e.SourceName, EventData = e.EventData, UserId = -1 });
            }
            return new SPAuditEntryCollection(found);
        }
    }
}
