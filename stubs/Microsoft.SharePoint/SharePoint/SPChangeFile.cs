// Stand-in for Microsoft.SharePoint.SPChangeFile: a logged change of a file outside lists.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeFile : SPChange
    {
        internal SPChangeFile(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid UniqueId { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
