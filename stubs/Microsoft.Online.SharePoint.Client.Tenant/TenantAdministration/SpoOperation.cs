// Stands in for Microsoft.Online.SharePoint.TenantAdministration.SpoOperation of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SpoOperation : ClientObject
    {
        public bool IsComplete { get { return Get<bool>(); } }
        public int PollingInterval { get { return Get<int>(); } }
    }
}
