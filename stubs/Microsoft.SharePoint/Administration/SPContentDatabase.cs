// Stand-in for Microsoft.SharePoint.Administration.SPContentDatabase: a content database of a web
// application.
namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabase : SPDatabase
    {
        internal SPContentDatabase(string name, SPServer server, SPWebApplication webApplication) : base(name, server)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }
        /// <summary>Read by the product through reflection (the property is newer than some versions).</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>The site collections stored in this database.</summary>
        public SPSiteCollection Sites
        {
            get
            {
                SPSiteCollection sites = new SPSiteCollection(WebApplication);
                foreach (SPSite site in WebApplication.Sites)
                    if (site.ContentDatabase == this)
                        sites.Add(site);
                return sites;
            }
        }

        public int CurrentSiteCount { get { return System.Linq.Enumerable.Count(Sites); } }

        /// <summary>The site counts at which a warning is given and no more sites are added.</summary>
        public int WarningSiteCount { get; set; } = 2000;
        public int MaximumSiteCount { get; set; } = 5000;

        public SPObjectStatus Status { get { return IsReadOnly ? SPObjectStatus.Disabled : SPObjectStatus.Online; } }
    

        /// <summary>Moves the sites into the destination database of the same web application; a site
        /// that cannot move is returned in failedSites with the reason.</summary>
        public void Move(SPContentDatabase destinationDatabase, System.Collections.Generic.List<SPSite> sites, out System.Collections.Generic.Dictionary<SPSite, string> failedSites)
        {
            failedSites = new System.Collections.Generic.Dictionary<SPSite, string>();
            foreach (SPSite site in sites)
            {
                if (destinationDatabase == null || destinationDatabase.WebApplication != site.WebApplication)
                    failedSites.Add(site, "The destination database does not belong to the web application of the site.");
                else if (destinationDatabase.IsReadOnly)
                    failedSites.Add(site, "The destination database is read-only.");
                else
                    site.MoveToDatabase(destinationDatabase);
            }
            foreach (SPSite site in sites)
                Microsoft.SharePoint.Internal.FarmDatabases.Changed(site);
        }

        /// <summary>An empty database object, not attached to a server or web application.</summary>
        public SPContentDatabase() : base(string.Empty, null)
        {
        }
    }
}
