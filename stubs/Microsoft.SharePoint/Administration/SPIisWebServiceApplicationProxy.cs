// Stand-in for Microsoft.SharePoint.Administration.SPIisWebServiceApplicationProxy: a service
// application proxy that reaches its application through an IIS endpoint.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPIisWebServiceApplicationProxy : SPServiceApplicationProxy
    {
        public SPIisWebServiceApplicationProxy(string name, Uri serviceEndpointUri) : base(name)
        {
            ServiceEndpointUri = serviceEndpointUri;
        }

        public Uri ServiceEndpointUri { get; private set; }
    }
}
