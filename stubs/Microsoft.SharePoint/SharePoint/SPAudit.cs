// Stand-in for Microsoft.SharePoint.SPAudit: the audit settings of a site, web, list or item (which
// events are recorded) and its entries, kept in memory for the life of the farm object. A site's
// entries start from the farm file's <Audit> entries each time the farm is read; a site's audit
// entries are also in its content database (Internal/FarmDatabases.cs), rewritten when some are deleted.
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
            int deleted = entries.RemoveAll(e => e.Occurred < deleteEndDate.ToUniversalTime());
            if (deleted > 0)
                Internal.FarmDatabases.Changed(Site);
            return deleted;
        }

        /// <summary>The site collection whose audit this is (null for webs, lists and items).</summary>
        internal SPSite Site;

        /// <summary>The entries, oldest first.</summary>
        internal List<Entry> Entries { get { return entries; } }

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
            public int UserId = -1;
            public SPAuditItemType ItemType;
            public string DocLocation;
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
                found.Add(new SPAuditEntry { Occurred = e.Occurred, Event = e.EventType, SourceName = e.SourceName, EventData = e.EventData, UserId = e.UserId, ItemType = e.ItemType, DocLocation = e.DocLocation });
            }
            return new SPAuditEntryCollection(found);
        }
    }
}
