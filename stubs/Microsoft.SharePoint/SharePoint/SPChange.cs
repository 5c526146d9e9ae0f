// Stand-in for Microsoft.SharePoint.SPChange: one entry of a change log: what changed, in which site, when.
using System;

namespace Microsoft.SharePoint
{
    public class SPChange
    {
        internal SPChange(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
        {
            ChangeType = changeType;
            SiteId = siteId;
            Time = time;
            ChangeToken = token;
        }

        public SPChangeType ChangeType { get; private set; }
        public Guid SiteId { get; private set; }
        public DateTime Time { get; private set; }
        public SPChangeToken ChangeToken { get; private set; }
    }
}
