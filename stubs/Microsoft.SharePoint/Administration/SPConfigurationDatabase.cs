// Stand-in for Microsoft.SharePoint.Administration.SPConfigurationDatabase: the farm's configuration
// database (named as the farm), on the farm's database server, where site collections are registered
// in their web application and content database.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPConfigurationDatabase : SPDatabase
    {
        internal SPConfigurationDatabase(string name, SPServer server) : base(name, server)
        {
        }

        /// <summary>SharePoint's non-public registration (found by reflection) of a new site collection, with no webs yet, at
        /// the URL in the content database; gives its id.</summary>
        internal Guid CreateSite(SPWebApplication webApplication, SPContentDatabase database, string siteUrl, bool hostHeaderIsSiteName)
        {
            if (database == null || database.WebApplication != webApplication)
                throw new SPException("The content database does not belong to the web application.");
            SPSite site = webApplication.Sites.AddEmpty(siteUrl);
            site.HostHeaderIsSiteName = hostHeaderIsSiteName;
            site.MoveToDatabase(database);
            return site.ID;
        }

        /// <summary>Takes the site collection out of its web application.</summary>
        public void RemoveSite(Guid siteId)
        {
            SPSite site = new SPSite(siteId);
            site.WebApplication.Sites.Remove(site);
            Microsoft.SharePoint.Internal.FarmDatabases.Changed(site);
        }
    }
}
