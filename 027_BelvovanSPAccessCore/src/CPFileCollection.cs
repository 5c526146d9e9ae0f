/*
 * Wraps a SharePoint file collection, adding files from a byte array or a stream and enumerating
 * the files as CPFile wrappers. The non-generic enumerator hands off to the generic one, so both
 * walk the same underlying collection.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Collections;
using System.IO;

namespace Belvovan.SPAccessCore
{
    public class CPFileCollection : Belvovan.SPObjects.IxcCPFileCollection
    {
        private SPFileCollection spFileCollection;
        public CPFileCollection(SPFileCollection spFileCollection)
        {
            this.spFileCollection = spFileCollection;
        }
        #region IxcCPFileCollection Members

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<Belvovan.SPObjects.IxcCPFile>)this).GetEnumerator();
        }

        public Belvovan.SPObjects.IxcCPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            // Passes the arguments straight to SharePoint; a null file comes back as null rather
            // than as a wrapper. The stream overload below works the same way.
            SPFile spFile = spFileCollection.Add(urlOfFile, file, overwrite);
            if (spFile != null)
                return new CPFile(spFile);
            else
                return null;
        }

        public Belvovan.SPObjects.IxcCPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            SPFile spFile = spFileCollection.Add(urlOfFile, file, overwrite);
            if (spFile != null)
                return new CPFile(spFile);
            else
                return null;
        }

        #endregion

        #region IEnumerable<IxcCPFile> Members

        IEnumerator<Belvovan.SPObjects.IxcCPFile> IEnumerable<Belvovan.SPObjects.IxcCPFile>.GetEnumerator()
        {
            // Yields lazily, so each enumeration creates fresh CPFile wrappers as it goes.
            foreach(SPFile file in this.spFileCollection)
            {
                yield return new CPFile(file);
            }
        }

        #endregion
    }
}
