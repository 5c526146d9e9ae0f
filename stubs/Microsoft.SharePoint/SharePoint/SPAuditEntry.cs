// Stand-in for Microsoft.SharePoint.SPAuditEntry: one recorded audit event (time in UTC).
using System;

namespace Microsoft.SharePoint
{
    public class SPAuditEntry
    {
        internal SPAuditEntry()
        {
        }

        public DateTime Occurred { get; internal set; }
        public SPAuditEventType Event { get; internal set; }
        public string SourceName { get; internal set; }
        public string EventData { get; internal set; }
        public int UserId { get; internal set; }
        public SPAuditItemType ItemType { get; internal set; }
        public Guid ItemId { get; internal set; }
        public string DocLocation { get; internal set; }
    }
}
