// Stand-in for Microsoft.SharePoint.SPFileVersionCollection: the earlier versions of a file.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPFileVersionCollection : IEnumerable
    {
        /// <summary>
        /// Nothing here ever fills this list, so the collection stays empty. SharePoint lists a
        /// file's earlier versions here when versioning is on.
        /// </summary>
        private readonly List<SPFileVersion> versions = new List<SPFileVersion>();

        internal SPFileVersionCollection()
        {
        }

        public int Count { get { return versions.Count; } }

        public SPFileVersion this[int index] { get { return versions[index]; } }

        public IEnumerator GetEnumerator()
        {
            return versions.GetEnumerator();
        }
    }
}
