// Stands in for Microsoft.SharePoint.Client.Group of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Group : Principal
    {
        public string Description { get { return Get<string>(); } set { Set(value); } }
        public bool AllowMembersEditMembership { get { return Get<bool>(); } set { Set(value); } }
        public bool OnlyAllowMembersViewMembership { get { return Get<bool>(); } set { Set(value); } }
        public bool AllowRequestToJoinLeave { get { return Get<bool>(); } set { Set(value); } }
        public bool CanCurrentUserEditMembership { get { return Get<bool>(); } }
        public string OwnerTitle { get { return Get<string>(); } }
        public UserCollection Users { get { return Child<UserCollection>("Users"); } }
        public Principal Owner { get { return Child<Principal>("Owner"); } }
        public void Update() { QueueUpdate(); }
    }
}
