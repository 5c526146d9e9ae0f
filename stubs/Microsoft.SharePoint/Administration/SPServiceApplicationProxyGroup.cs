// Stand-in for Microsoft.SharePoint.Administration.SPServiceApplicationProxyGroup: the service
// application proxies a web application is connected to.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationProxyGroup : SPPersistedObject
    {
        private readonly List<SPServiceApplicationProxy> proxies = new List<SPServiceApplicationProxy>();

        public SPServiceApplicationProxyGroup(string name) : base(name, null)
        {
        }

        public ICollection<SPServiceApplicationProxy> Proxies { get { return proxies; } }

        /// <summary>The proxies used by default; the group is the web application's only group, so all of them.</summary>
        public IEnumerable<SPServiceApplicationProxy> DefaultProxies { get { return proxies; } }
    }
}
