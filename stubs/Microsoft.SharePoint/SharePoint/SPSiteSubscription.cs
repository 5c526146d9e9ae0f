// Stand-in for Microsoft.SharePoint.SPSiteSubscription: the tenant group of site collections a new site
// collection can be created in (a parameter type of the site collection creation calls).
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPSiteSubscription
    {
        internal SPSiteSubscription()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }
    }
}
