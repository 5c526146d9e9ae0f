// Stand-in for Microsoft.SharePoint.Administration.SPDatabaseServiceInstance: a database server of the
// farm and the databases on it.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPDatabaseServiceInstance : SPServiceInstance
    {
        private readonly List<SPDatabase> databases = new List<SPDatabase>();

        public SPDatabaseServiceInstance(SPServer server) : base("", server)
        {
        }

        public ICollection<SPDatabase> Databases { get { return databases; } }
    }
}
