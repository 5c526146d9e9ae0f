// Stand-in for Microsoft.SharePoint.SPAuditQuery: which entries SPAudit.GetEntries returns: a time
// range and, when any are added, only the given event types.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAuditQuery
    {
        internal DateTime? RangeStart;
        internal DateTime? RangeEnd;
        internal readonly List<SPAuditEventType> Events = new List<SPAuditEventType>();

        public SPAuditQuery(SPSite site)
        {
        }

        public void SetRangeStart(DateTime start)
        {
            RangeStart = start.ToUniversalTime();
        }

        public void SetRangeEnd(DateTime end)
        {
            RangeEnd = end.ToUniversalTime();
        }

        public void AddEventRestriction(SPAuditEventType eventType)
        {
            if (!Events.Contains(eventType))
                Events.Add(eventType);
        }

        /// <summary>At most this many entries; 0: no limit.</summary>
        public uint RowLimit { get; set; }

        internal bool Matches(DateTime occurred, SPAuditEventType eventType)
        {
            return (!RangeStart.HasValue || occurred >= RangeStart.Value)
                && (!RangeEnd.HasValue || occurred <= RangeEnd.Value)
                && (Events.Count == 0 || Events.Contains(eventType));
        }
    }
}
