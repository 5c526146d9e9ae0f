/*
 * Wraps a client file collection. Uploads go directly to the server through SaveBinaryDirect on
 * the collection's context, and enumeration wraps each File in a CPFileClient.
 */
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
        FileCollection fileCollection;
        public CPFileCollectionClient(FileCollection fileCollection)
        {
            this.fileCollection = fileCollection;
        }

        public IxcCPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            // The byte array is wrapped in a stream that is disposed as soon as the upload
            // returns.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(file))
            {
                return Add(urlOfFile, stream, overwrite);
            }
        }

        /// <summary>
        /// Uploads the file to its URL (absolute or server-relative) and returns it.
        /// </summary>
        public IxcCPFile Add(string urlOfFile, System.IO.Stream file, bool overwrite)
        {
            ClientContext context = (ClientContext)fileCollection.Context;
            // An absolute URL is reduced to its unescaped path, so a path of
            // "/sites/a/Doc%20Lib/x.txt" becomes "/sites/a/Doc Lib/x.txt"; any other string is
            // taken as already server-relative.
            string serverRelativeUrl = System.Uri.IsWellFormedUriString(urlOfFile, System.UriKind.Absolute)
                ? System.Uri.UnescapeDataString(new System.Uri(urlOfFile).AbsolutePath)
                : urlOfFile;
            File.SaveBinaryDirect(context, serverRelativeUrl, file, overwrite);
            // The returned wrapper refers to the uploaded path without loading it, and its
            // properties load on first use.
            return new CPFileClient(context.Web.GetFileByServerRelativeUrl(serverRelativeUrl));
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<IxcCPFile>)this).GetEnumerator();
        }

        #region IEnumerable<IxcCPFile> Members

        IEnumerator<IxcCPFile> IEnumerable<IxcCPFile>.GetEnumerator()
        {
            foreach (File file in fileCollection)
            {
                yield return new CPFileClient(file);
            }
        }

        #endregion
    }
}
