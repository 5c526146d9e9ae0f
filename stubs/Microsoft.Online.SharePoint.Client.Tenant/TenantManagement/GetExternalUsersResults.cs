// Stands in for Microsoft.Online.SharePoint.TenantManagement.GetExternalUsersResults of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantManagement
{
    public class GetExternalUsersResults : ClientObject
    {
        public ExternalUserCollection ExternalUserCollection { get { return Child<ExternalUserCollection>("Users"); } }
        public int TotalUserCount { get { return Get<int>(); } }
        public int UserCollectionPosition { get { return Get<int>(); } }
    }
}
