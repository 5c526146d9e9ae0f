// Stands in for Microsoft.Online.SharePoint.TenantAdministration.Tenant of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context) { Defer(() => Farm.OpenSite(context.Url)); }
        public Site GetSiteByUrl(string url) { return Create<Site>(Context, () => Farm.OpenSite(url)); }
        /// <summary>
        /// includeDetail is ignored here, and every record carries the same few fields, whereas the
        /// library uses it to decide whether detailed properties are fetched.
        /// </summary>
        public SPOSitePropertiesEnumerable GetSiteProperties(int startIndex, bool includeDetail) { return Create<SPOSitePropertiesEnumerable>(Context, () => Sites.Properties(Context.Url, startIndex)); }
        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail) { return Create<SiteProperties>(Context, () => Sites.PropertiesOf(url)); }
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            SpoOperation operation = Create<SpoOperation>(Context, null);
            Queue(() => operation.Bind(Sites.Create(siteCreationProperties)));
            return operation;
        }
        public void SetSiteAdmin(string siteUrl, string loginName, bool isSiteAdmin) { Queue(() => Sites.SetAdmin(siteUrl, loginName, isSiteAdmin)); }
    }
}
