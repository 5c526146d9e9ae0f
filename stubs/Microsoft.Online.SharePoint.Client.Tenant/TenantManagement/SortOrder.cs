// Stands in for Microsoft.Online.SharePoint.TenantManagement.SortOrder of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantManagement
{
    public enum SortOrder
    {
        Ascending = 0, Descending = 1
    }
}
