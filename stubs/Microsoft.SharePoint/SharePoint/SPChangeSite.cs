// Stand-in for Microsoft.SharePoint.SPChangeSite: a logged change of a site collection.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeSite : SPChange
    {
        internal SPChangeSite(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

    }
}
