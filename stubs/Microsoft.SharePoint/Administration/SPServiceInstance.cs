// Stand-in for Microsoft.SharePoint.Administration.SPServiceInstance: a service (application) running
// on a server of the farm.
namespace Microsoft.SharePoint.Administration
{
    public class SPServiceInstance : SPPersistedObject
    {
        public SPServiceInstance(string name, SPServer server) : base(name, server)
        {
            Server = server;
        }

        public SPServer Server { get; private set; }

        public SPObjectStatus Status { get; set; }

        public string TypeName { get { return DisplayName; } }
        /// <summary>The service this instance runs.</summary>
        public SPService Service { get; set; }
    }
}
