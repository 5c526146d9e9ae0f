// Stand-in for Microsoft.SharePoint.Administration.SPSiteCollection: a web application's site
// collections, by index or URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly List<SPSite> sites = new List<SPSite>();
        private readonly SPWebApplication webApplication;

        internal SPSiteCollection(SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        internal void Add(SPSite site)
        {
            sites.Add(site);
        }

        public int Count { get { return sites.Count; } }
        public SPWebApplication WebApplication { get { return webApplication; } }
        public SPSite this[int index] { get { return sites[index]; } }

        public SPSite this[string url]
        {
            get
            {
                string path = url.Contains("://") ? new Uri(url).AbsolutePath : url;
                path = "/" + path.Trim('/');
                SPSite site = sites.Find(s => string.Equals(s.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
                if (site == null) throw new FileNotFoundException("The site " + url + " could not be found in the Web application.");
                return site;
            }
        }

        public IEnumerator<SPSite> GetEnumerator() { return sites.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
