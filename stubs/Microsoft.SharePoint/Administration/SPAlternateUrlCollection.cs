// Stand-in for Microsoft.SharePoint.Administration.SPAlternateUrlCollection: a web application's URLs.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPAlternateUrlCollection : IEnumerable<SPAlternateUrl>
    {
        private readonly List<SPAlternateUrl> urls = new List<SPAlternateUrl>();

        public int Count { get { return urls.Count; } }
        public SPAlternateUrl this[int index] { get { return urls[index]; } }

        public void Add(SPAlternateUrl url)
        {
            urls.Add(url);
        }

        public SPAlternateUrl GetResponseUrl(SPUrlZone zone)
        {
            return urls.Find(u => u.UrlZone == zone);
        }

        /// <summary>
        /// Does nothing in this stub, while SharePoint's Update saves the URL mappings to the
        /// configuration database.
        /// </summary>
        public void Update()
        {
        }

        public IEnumerator<SPAlternateUrl> GetEnumerator() { return urls.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private readonly System.Guid id = System.Guid.NewGuid();

        /// <summary>The id of the web application's alternate access mapping collection.</summary>
        public System.Guid Id { get { return id; } }
    }
}
