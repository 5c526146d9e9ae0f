// Stand-in for Microsoft.SharePoint.Administration.SPServiceApplication: a service application of a
// farm service, with the servers it runs on.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplication : SPPersistedObject
    {
        private readonly List<SPServiceInstance> instances = new List<SPServiceInstance>();

        public SPServiceApplication(string name, SPService service) : base(name, service)
        {
        }

        public SPService Service { get { return (SPService)Parent; } }
        public ICollection<SPServiceInstance> ServiceInstances { get { return instances; } }

        /// <summary>The Central Administration pages that manage the application and its permissions;
        /// null, as the stand-in farm has no Central Administration site.</summary>
        public virtual SPAdministrationLink ManageLink { get { return null; } }
        public virtual SPAdministrationLink PermissionsLink { get { return null; } }
    }
}
