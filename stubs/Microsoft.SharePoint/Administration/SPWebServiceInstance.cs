// Stand-in for Microsoft.SharePoint.Administration.SPWebServiceInstance: a server's instance of the
// farm's content web service (a web front end).
namespace Microsoft.SharePoint.Administration
{
    public class SPWebServiceInstance : SPServiceInstance
    {
        internal SPWebServiceInstance(SPWebService service, SPServer server) : base("Microsoft SharePoint Foundation Web Application", server)
        {
            Service = service;
            Status = SPObjectStatus.Online;
            service.Instances.Add(this);
            server.ServiceInstances.Add(this);
        }
    }
}
