// Stand-in for Microsoft.SharePoint.SPServiceContext: the service context of a site collection, through
// which the service applications (user profiles, social data) of the farm are reached.
using System;

namespace Microsoft.SharePoint
{
    public class SPServiceContext
    {
        internal SPSite Site { get; private set; }

        public static SPServiceContext GetContext(SPSite site)
        {
            if (site == null) throw new ArgumentNullException("site");
            return new SPServiceContext { Site = site };
        }

        /// <summary>The context of the current request's site collection; null outside a request.</summary>
        public static SPServiceContext Current
        {
            get
            {
                SPContext current = SPContext.Current;
                return current == null ? null : GetContext(current.Site);
            }
        }

        /// <summary>The proxies of the given type in the site's web application's proxy group.</summary>
        public System.Collections.Generic.IEnumerable<Microsoft.SharePoint.Administration.SPServiceApplicationProxy> GetProxies(Type type)
        {
            return System.Linq.Enumerable.Where(Site.WebApplication.ServiceApplicationProxyGroup.DefaultProxies, p => type.IsInstanceOfType(p));
        }
    }
}
