// Stands in for Microsoft.Online.SharePoint.TenantAdministration.SPOSitePropertiesEnumerable of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        public string NextStartIndexFromSharePoint { get { return Get<string>(); } }
    }
}
