/*
 * Hooks one inspector into every endpoint of a service host and writes a verbose trace line for
 * each incoming request and each outgoing reply. The request's action goes from
 * AfterReceiveRequest to BeforeSendReply as WCF's correlation state, which is how the reply line
 * names the request it answers.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Belvovan.Services
{
    /// <summary>
    /// Service behavior that BelvovanWCFFactory adds to each service host: every request and
    /// reply of the service's endpoints is traced under the WCFTrace switch.
    /// </summary>
    public class TracingBehavior : IServiceBehavior, IDispatchMessageInspector
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Only ChannelDispatcher entries carry endpoint dispatchers, so other kinds are
            // skipped; the same stateless instance is added to every endpoint.
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher cd = cdb as ChannelDispatcher;
                if (cd == null)
                    continue;
                foreach (EndpointDispatcher ed in cd.Endpoints)
                    ed.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            string action = request.Headers.Action;
            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("WCF request {0} to {1}", action, request.Headers.To),
                BelvovanWCFFactory.WCFTraceSwitch);
            // WCF hands this return value back as correlationState in BeforeSendReply, so the
            // reply trace names the same action.
            return action;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // IsFault is read only after the null check on reply; a fault reply gets " (fault)"
            // appended to the line.
            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("WCF reply to {0}{1}", correlationState,
                reply != null && reply.IsFault ? " (fault)" : ""), BelvovanWCFFactory.WCFTraceSwitch);
        }
    }
}
