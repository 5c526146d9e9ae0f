// Part of the tenant administration stand-in: the site collections of the farm as a tenant lists, creates and
// administers them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Online.SharePoint.TenantAdministration;

namespace Microsoft.Online.SharePoint
{
    internal static class Sites
    {
        public static List<SiteRecord> Properties(string adminUrl, int startIndex)
        {
            return SPWebService.ContentService.WebApplications.SelectMany(a => a.Sites).Skip(startIndex).Select(s => new SiteRecord(s)).ToList();
        }

        public static SiteRecord PropertiesOf(string url)
        {
            return new SiteRecord(Microsoft.SharePoint.Client.Farm.OpenSite(url));
        }

        /// <summary>
        /// Creation finishes before this returns, so the operation is already complete with a
        /// PollingInterval of zero, whereas SharePoint Online creates the site asynchronously and
        /// callers poll the operation until it completes.
        /// </summary>
        public static OperationRecord Create(SiteCreationProperties properties)
        {
            Uri uri = new Uri(properties.Url);
            SPWebApplication application = SPWebApplication.Lookup(uri);
            if (application == null)
                throw new Microsoft.SharePoint.Client.ServerException("The Web application at " + properties.Url + " could not be found.");
            application.Sites.Add(uri.AbsolutePath, properties.Title, string.Empty, properties.Lcid, properties.Template, properties.Owner, properties.Owner, string.Empty);
            return new OperationRecord { IsComplete = true };
        }

        public static void SetAdmin(string siteUrl, string loginName, bool isSiteAdmin)
        {
            SPUser user = Microsoft.SharePoint.Client.Farm.OpenSite(siteUrl).RootWeb.EnsureUser(loginName);
            user.IsSiteAdmin = isSiteAdmin;
            user.Update();
        }

        internal class SiteRecord
        {
            public SiteRecord(SPSite site)
            {
                Url = site.Url;
                Title = site.RootWeb.Title;
                Owner = site.Owner == null ? null : site.Owner.LoginName;
                Template = site.RootWeb.WebTemplate;
                WebsCount = site.AllWebs.Count;
            }

            public string Url { get; private set; }
            public string Title { get; private set; }
            public string Owner { get; private set; }
            public string Template { get; private set; }
            public int WebsCount { get; private set; }
        }

        internal class OperationRecord
        {
            public bool IsComplete { get; set; }
            public int PollingInterval { get; set; }
        }
    }
}
