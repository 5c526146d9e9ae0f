// Stand-in for Microsoft.SharePoint.SPChangeWeb: a logged change of a web.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeWeb : SPChange
    {
        internal SPChangeWeb(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid Id { get; internal set; }
    }
}
