// Stands in for Microsoft.Online.SharePoint.TenantAdministration.SiteProperties of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SiteProperties : ClientObject
    {
        public string Url { get { return Get<string>(); } }
        public string Title { get { return Get<string>(); } }
        public string Owner { get { return Get<string>(); } }
        public string Template { get { return Get<string>(); } }
        public uint Lcid { get { return Get<uint>(); } }
        public int WebsCount { get { return Get<int>(); } }
        public long StorageUsage { get { return Get<long>(); } }
        public long StorageMaximumLevel { get { return Get<long>(); } }
        public string Status { get { return Get<string>(); } }
        public DateTime LastContentModifiedDate { get { return Get<DateTime>(); } }
        public int CompatibilityLevel { get { return Get<int>(); } }
    }
}
