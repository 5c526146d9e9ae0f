// Stand-in for Microsoft.SharePoint.SPChangeAlert: a logged change of an alert.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeAlert : SPChange
    {
        internal SPChangeAlert(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid Id { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
