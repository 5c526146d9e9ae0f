// Stands in for Microsoft.SharePoint.Client.User of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class User : Principal
    {
        public string Email { get { return Get<string>(); } set { Set(value); } }
        public bool IsSiteAdmin { get { return Get<bool>(); } set { Set(value); } }
        public UserIdInfo UserId { get { return Get<UserIdInfo>(); } }
        public GroupCollection Groups { get { return Child<GroupCollection>("Groups"); } }
        public void Update() { QueueUpdate(); }
    }
}
