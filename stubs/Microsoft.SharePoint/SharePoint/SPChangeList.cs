// Stand-in for Microsoft.SharePoint.SPChangeList: a logged change of a list.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeList : SPChange
    {
        internal SPChangeList(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid Id { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
