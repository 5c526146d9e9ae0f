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

        private SPObjectStatus status = SPObjectStatus.Online;
        private int maximumSiteCount = 15000;

        public SPObjectStatus Status { get { return status; } set { status = value; } }
        public int MaximumSiteCount { get { return maximumSiteCount; } set { maximumSiteCount = value; } }

        /// <summary>The site collections of the web application stored in this database.</summary>
        public System.Collections.Generic.List<Microsoft.SharePoint.SPSite> Sites
        {
            get
            {
                System.Collections.Generic.List<Microsoft.SharePoint.SPSite> sites = new System.Collections.Generic.List<Microsoft.SharePoint.SPSite>();
                foreach (Microsoft.SharePoint.SPSite site in WebApplication.Sites)
                    if (site.ContentDatabase == this) sites.Add(site);
                return sites;
            }
        }
    }
}
