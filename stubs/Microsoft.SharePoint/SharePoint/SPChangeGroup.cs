// Stand-in for Microsoft.SharePoint.SPChangeGroup: a logged change of a group (or of its members).
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeGroup : SPChange
    {
        internal SPChangeGroup(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public int Id { get; internal set; }
        public int UserId { get; internal set; }
    }
}
