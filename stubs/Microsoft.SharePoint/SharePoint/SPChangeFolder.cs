// Stand-in for Microsoft.SharePoint.SPChangeFolder: a logged change of a folder outside lists.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeFolder : SPChange
    {
        internal SPChangeFolder(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public Guid UniqueId { get; internal set; }
        public Guid WebId { get; internal set; }
    }
}
