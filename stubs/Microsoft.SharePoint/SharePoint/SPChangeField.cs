// Stand-in for Microsoft.SharePoint.SPChangeField: a logged change of a site column.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeField : SPChange
    {
        internal SPChangeField(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid Id { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
