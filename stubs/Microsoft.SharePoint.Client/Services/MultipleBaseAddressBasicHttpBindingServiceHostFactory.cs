// Stands in for Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHostFactory of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressBasicHttpBindingServiceHostFactory : System.ServiceModel.Activation.ServiceHostFactory
    {
        /// <summary>Hosts the service the .svc file names on every base address the request came with.</summary>
        public override System.ServiceModel.ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return new MultipleBaseAddressBasicHttpBindingServiceHost(System.Web.Compilation.BuildManager.GetType(constructorString, true), baseAddresses);
        }
    }
}
