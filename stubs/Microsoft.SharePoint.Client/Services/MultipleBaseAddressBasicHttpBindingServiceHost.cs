// Stands in for Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHost of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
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
            Description.Behaviors.Add(new RequestContextBehavior());
        }

        /// <summary>The services require ASP.NET compatibility (HttpContext.Current is their request), which Mono's WCF
        /// does not give: it runs the operation on a thread of its own. Each operation gets its request's HttpContext
        /// here, read from the ASP.NET request Mono's request context holds (its Context.Source).</summary>
        private class RequestContextBehavior : IServiceBehavior, IDispatchMessageInspector
        {
            public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

            public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
            {
                foreach (ChannelDispatcher channel in host.ChannelDispatchers.OfType<ChannelDispatcher>())
                    foreach (EndpointDispatcher endpoint in channel.Endpoints)
                        endpoint.DispatchRuntime.MessageInspectors.Add(this);
            }

            public void Validate(ServiceDescription description, ServiceHostBase host) { }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                RequestContext http = OperationContext.Current == null ? null : OperationContext.Current.RequestContext;
                object info = http == null ? null : http.GetType().GetProperty("Context")?.GetValue(http);
                System.Web.HttpContext.Current = info == null ? null : info.GetType().GetProperty("Source")?.GetValue(info) as System.Web.HttpContext;
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                System.Web.HttpContext.Current = null;
            }
        }
    }
}
