// Stands in for Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHost of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressBasicHttpBindingServiceHost : System.ServiceModel.ServiceHost
    {
        /// <summary>A basic HTTP endpoint of each service contract on each base address; metadata (?wsdl) where the
        /// service asks for it with BasicHttpBindingServiceMetadataExchangeEndpointAttribute.</summary>
        public MultipleBaseAddressBasicHttpBindingServiceHost(Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses)
        {
            foreach (Uri address in baseAddresses)
                foreach (Type contract in serviceType.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)))
                    AddServiceEndpoint(contract, new BasicHttpBinding(), address);
            if (serviceType.IsDefined(typeof(BasicHttpBindingServiceMetadataExchangeEndpointAttribute), false))
            {
                ServiceMetadataBehavior metadata = Description.Behaviors.Find<ServiceMetadataBehavior>();
                if (metadata == null)
                    Description.Behaviors.Add(metadata = new ServiceMetadataBehavior());
                metadata.HttpGetEnabled = true;
            }
        }
    }
}
