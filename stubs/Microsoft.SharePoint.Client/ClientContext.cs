// Stands in for Microsoft.SharePoint.Client.ClientContext: a request context on the site at a URL of the farm.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : ClientRuntimeContext
    {
        private Web web;
        private Site site;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public ClientContext(Uri webFullUrl) : this(webFullUrl.AbsoluteUri)
        {
        }

        public Web Web
        {
            get { return web ?? (web = ClientObject.Create<Web>(this, () => Farm.OpenWeb(Url))); }
        }

        public Site Site
        {
            get { return site ?? (site = ClientObject.Create<Site>(this, () => Farm.OpenSite(Url))); }
        }
    }
}
