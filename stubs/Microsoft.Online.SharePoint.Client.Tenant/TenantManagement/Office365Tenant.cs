// Stands in for Microsoft.Online.SharePoint.TenantManagement.Office365Tenant of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantManagement
{
    public class Office365Tenant : ClientObject
    {
        public Office365Tenant(ClientRuntimeContext context) : base(context) { Defer(() => Farm.OpenSite(context.Url)); }
        public GetExternalUsersResults GetExternalUsersForSite(string siteUrl, int position, int pageSize, string filter, SortOrder sortOrder)
        {
            return Create<GetExternalUsersResults>(Context, () => ExternalUsers.ForSite(siteUrl, position, pageSize, filter, sortOrder));
        }
    }
}
