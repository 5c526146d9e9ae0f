// Stands in for Microsoft.Online.SharePoint.TenantAdministration.SiteCreationProperties of the SharePoint Online tenant administration client library.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Template { get; set; }
        public uint Lcid { get; set; }
        /// <summary>
        /// Sites.Create reads only Url, Title, Owner, Template and Lcid, so these level, quota and
        /// time zone values are never applied, unlike SharePoint Online.
        /// </summary>
        public int CompatibilityLevel { get; set; }
        public long StorageMaximumLevel { get; set; }
        public double UserCodeMaximumLevel { get; set; }
        public int TimeZoneId { get; set; }
    }
}
