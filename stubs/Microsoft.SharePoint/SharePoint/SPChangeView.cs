// Stand-in for Microsoft.SharePoint.SPChangeView: a logged change of a list view.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeView : SPChange
    {
        internal SPChangeView(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid Id { get; internal set; }
        public Guid ListId { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
