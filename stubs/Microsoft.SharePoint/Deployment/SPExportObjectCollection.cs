// Stand-in for Microsoft.SharePoint.Deployment.SPExportObjectCollection: the objects an export takes.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Deployment
{
    public class SPExportObjectCollection : IEnumerable<SPExportObject>
    {
        private readonly List<SPExportObject> objects = new List<SPExportObject>();

        internal SPExportObjectCollection()
        {
        }

        public int Count { get { return objects.Count; } }

        public SPExportObject this[int index] { get { return objects[index]; } }

        public void Add(SPExportObject exportObject)
        {
            objects.Add(exportObject);
        }

        public IEnumerator<SPExportObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
