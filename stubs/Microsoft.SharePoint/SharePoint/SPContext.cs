// Stand-in for Microsoft.SharePoint.SPContext: the site and web of the current web request, found from
// the request's URL on the farm (null outside a request, or for a URL no web application of the farm
// serves).
using System;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPContext";
        private readonly SPSite site;
        private readonly SPWeb web;

        private SPContext(SPWeb web)
        {
            this.web = web;
            site = web.Site;
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                try
                {
                    return GetContext(http);
                }
                catch (System.IO.FileNotFoundException)
                {
                    return null;
                }
            }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext current = context.Items[ItemKey] as SPContext;
            if (current == null)
            {
                SPSite s = new SPSite(context.Request.Url.ToString());
                current = new SPContext(s.OpenWeb());
                context.Items[ItemKey] = current;
            }
            return current;
        }

        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext(web);
        }

        public SPSite Site { get { return site; } }
        public SPWeb Web { get { return web; } }
    }
}
