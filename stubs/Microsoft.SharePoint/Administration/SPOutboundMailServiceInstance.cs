// Stand-in for Microsoft.SharePoint.Administration.SPOutboundMailServiceInstance: the outbound mail
// (SMTP) server a web application sends through.
namespace Microsoft.SharePoint.Administration
{
    public class SPOutboundMailServiceInstance
    {
        public SPOutboundMailServiceInstance(SPServer server)
        {
            Server = server;
        }

        public SPServer Server { get; private set; }
    }
}
