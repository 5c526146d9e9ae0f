using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using System.Collections;
using System.Collections.Generic;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Provides implementation of <see cref="CPFileCollection"/>
    /// </summary>
    public class CPFileCollectionClient : IxcCPFileCollection
    {
        /// <summary>
        /// Wraps the collection without loading it; it must be loaded before enumerating.
        /// </summary>
        FileCollection fileCollection;
        public CPFileCollectionClient(FileCollection fileCollection)
        {
            this.fileCollection = fileCollection;
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<IxcCPFile>)this).GetEnumerator();
        }

        #region IEnumerable<IxcCPFile> Members

        IEnumerator<IxcCPFile> IEnumerable<IxcCPFile>.GetEnumerator()
        {
            // Each file becomes a new CPFileClient; properties load lazily per file.
            foreach (File file in fileCollection)
            {
                yield return new CPFileClient(file);
            }
        }

        #endregion
    }
}
