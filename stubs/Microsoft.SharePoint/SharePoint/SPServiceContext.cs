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
    }
}
