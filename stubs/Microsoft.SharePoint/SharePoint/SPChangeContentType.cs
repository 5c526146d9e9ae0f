// Stand-in for Microsoft.SharePoint.SPChangeContentType: a logged change of a content type.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeContentType : SPChange
    {
        internal SPChangeContentType(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public SPContentTypeId Id { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
