// Stands in for Microsoft.Online.SharePoint.TenantManagement.ExternalUser of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantManagement
{
    public class ExternalUser : ClientObject
    {
        public string AcceptedAs { get { return Get<string>(); } }
        public string DisplayName { get { return Get<string>(); } }
        public string InvitedAs { get { return Get<string>(); } }
        public string InvitedBy { get { return Get<string>(); } }
        public string UniqueId { get { return Get<string>(); } }
        public DateTime WhenCreated { get { return Get<DateTime>(); } }
    }
}
