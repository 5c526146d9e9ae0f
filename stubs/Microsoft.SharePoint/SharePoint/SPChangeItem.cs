// Stand-in for Microsoft.SharePoint.SPChangeItem: a logged change of a list item.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeItem : SPChange
    {
        internal SPChangeItem(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public int Id { get; internal set; }
        public Guid ListId { get; internal set; }
        public Guid WebId { get; internal set; }
        public Guid UniqueId { get; internal set; }
    }
}
