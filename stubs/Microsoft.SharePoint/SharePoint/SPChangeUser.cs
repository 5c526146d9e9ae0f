// Stand-in for Microsoft.SharePoint.SPChangeUser: a logged change of a user.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeUser : SPChange
    {
        internal SPChangeUser(SPChangeType changeType, Guid siteId, DateTime time, SPChangeToken token)
            : base(changeType, siteId, time, token)
        {
        }

        public int Id { get; internal set; }
        public bool IsSiteAdminChange { get; internal set; }
        public bool Activate { get; internal set; }
    }
}
