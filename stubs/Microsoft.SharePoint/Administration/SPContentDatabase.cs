// Stand-in for Microsoft.SharePoint.Administration.SPContentDatabase: a content database of a web
// application and the site collections it holds.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabase : SPDatabase
    {
        internal SPContentDatabase(string name, SPServer server, SPWebApplication webApplication) : base(name, server)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }
        public bool IsReadOnly { get; set; }

        public IEnumerable<SPSite> Sites
        {
            get
            {
                foreach (SPSite site in WebApplication.Sites)
                    if (site.ContentDatabase == this) yield return site;
            }
        }

        public int CurrentSiteCount
        {
            get { int n = 0; foreach (SPSite s in Sites) n++; return n; }
        }
    }
}
