// Stand-in for Microsoft.SharePoint.Administration.SPServer: a server of the farm.
namespace Microsoft.SharePoint.Administration
{
    public class SPServer : SPPersistedObject
    {
        internal SPServer(string name, string address, SPFarm farm) : base(name, farm)
        {
            Address = address;
        }

        public string Address { get; private set; }

        public static SPServer Local
        {
            get
            {
                foreach (SPServer s in SPFarm.Local.Servers)
                    return s;
                return null;
            }
        }

        private readonly System.Collections.Generic.List<SPServiceInstance> serviceInstances = new System.Collections.Generic.List<SPServiceInstance>();

        /// <summary>The services (applications) that run on this server.</summary>
        public System.Collections.Generic.ICollection<SPServiceInstance> ServiceInstances { get { return serviceInstances; } }

        /// <summary>The server's role in the farm; not set by the farm file.</summary>
        public SPServerRole Role { get; set; }

        /// <summary>A server of the farm known by its machine name, which is also its address.</summary>
        public SPServer(string address, SPFarm farm) : this(address, address, farm)
        {
        }
    }
}
