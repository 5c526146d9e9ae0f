// Stands in for Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHost of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressBasicHttpBindingServiceHost : System.ServiceModel.ServiceHost
    {
        public MultipleBaseAddressBasicHttpBindingServiceHost(Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses) { }
    }
}
