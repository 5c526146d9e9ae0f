// Stand-in for Microsoft.SharePoint.Administration.SPServiceApplicationCollection: the service
// applications of a farm service.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationCollection : SPPersistedObjectCollection<SPServiceApplication>, IEnumerable<SPServiceApplication>
    {
        private readonly List<SPServiceApplication> applications = new List<SPServiceApplication>();

        public int Count { get { return applications.Count; } }

        public IEnumerator<SPServiceApplication> GetEnumerator() { return applications.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
