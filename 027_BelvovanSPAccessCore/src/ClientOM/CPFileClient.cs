/*
 * Wraps a client-object-model File and loads its properties on demand, each load being one
 * ExecuteQuery round trip through the file's own client context. Content is read by queuing a
 * stream request, executing it and copying the result into memory. The stream accessor reuses that
 * byte array. Writes go through SaveBinaryDirect on the file's server-relative path. A few members
 * return fixed values instead of querying the server.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Provides implementation of <see cref="CPFile"/>
    /// </summary>
    public class CPFileClient : IxcCPFile
    {
        File file;

        public CPFileClient(File file)
        {
            this.file = file;
        }

        /// <summary>
        /// Reads the whole content through OpenBinary and exposes it as a read-only MemoryStream,
        /// so the returned stream is already in memory and holds no server connection.
        /// </summary>
        public System.IO.Stream OpenBinaryStream()
        {
            return new System.IO.MemoryStream(OpenBinary(), false);
        }

        /// <summary>
        /// Replaces the content of the file.
        /// </summary>
        public void SaveBinary(byte[] content)
        {
            // SaveBinaryDirect takes a server-relative path rather than the File object, so the
            // URL is fetched first in its own round trip.
            file.Context.Load(file, f => f.ServerRelativeUrl);
            file.Context.ExecuteQuery();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(content))
            {
                // The final true overwrites whatever is already stored at that path.
                File.SaveBinaryDirect((ClientContext)file.Context, file.ServerRelativeUrl, stream, true);
            }
        }

        public byte[] OpenBinary()
        {
            // The stream result's Value is filled only after ExecuteQuery, so the request is
            // queued here and read after the round trip below; the Load of the file goes in the
            // same batch.
            var fileContent = file.OpenBinaryStream();
            file.Context.Load(file);
            file.Context.ExecuteQuery();
            if (fileContent != null)
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    // Copies in 64 KB chunks until Read returns 0; for example, a 150 KB file
                    // takes three reads of 64, 64 and 22 KB.
                    var buffer = new byte[64 * 1024];
                    var read = 0;
                    while ((read = fileContent.Value.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    return ms.ToArray();
                }
            }
            else
            {
                // Reached when no stream result was produced.
                throw new System.InvalidOperationException();
            }
        }

        

        public bool Exists
        {
            get { return file.Exists; }
        }

        public string AuthorName
        {
            get
            {

                // Author is loaded only when the check reports it as not loaded yet; the login
                // name of that user is returned.
                if (!file.IsObjectPropertyInstantiated("AuthorName"))
                {
                    file.Context.Load(file, f => f.Author);
                    file.Context.ExecuteQuery();
                }

                return file.Author.LoginName;
            }
        }

        public string ModifiedByName
        {
            get
            {
                if (!file.IsObjectPropertyInstantiated("ModifiedByName"))
                {
                    file.Context.Load(file, f => f.ModifiedBy);
                    file.Context.ExecuteQuery();
                }

                return file.ModifiedBy.LoginName;
            }
           
        }


        public IxcCPListItem Item
        {
            get
            {

                ListItem fileItem = file.ListItemAllFields;
                if (fileItem != null)
                {
                    // Opens a separate ClientContext bound to the parent web's URL and hands it to
                    // the list item wrapper, together with a folder wrapper for the item's folder;
                    // building that folder wrapper runs a query of its own.
                    ClientContext innerContext = new ClientContext(fileItem.ParentList.ParentWeb.Url);
                    CPFolderClient fldrCli = new CPFolderClient(innerContext,fileItem.Folder,fileItem.ParentList);
                    return new CPListItemClient(innerContext, fileItem, true, fldrCli);
                }
                else
                    return null;
            }
        }

        public string Name
        {
            get
            {
                // Fetches only the Name property, in one round trip, when it is not already
                // loaded.
                if (!file.IsObjectPropertyInstantiated("Name"))
                {
                    ClientContext context = (file.Context as ClientContext);
                    context.Load(file, fl => fl.Name);
                    context.ExecuteQuery();
                }

                return file.Name;
            }
        }

        public long Length
        {
            get
            {
                return file.Length;
            }
        }


        public System.DateTime TimeLastModifiedOrMinimum
        {
            get
            {
                if (!file.IsObjectPropertyInstantiated("TimeLastModified"))
                {
                    ClientContext context = (file.Context as ClientContext);
                    context.Load(file, fl => fl.TimeLastModified);
                    context.ExecuteQuery();
                }
             
                return file.TimeLastModified;
            }
        }

        public string Url
        {
            get
            {
                if (!file.IsObjectPropertyInstantiated("Url"))
                {
                    ClientContext context = (file.Context as ClientContext);
                    context.Load(file, fl => fl.ServerRelativeUrl);
                    context.ExecuteQuery();
                }

                // Returns the server-relative path, not an absolute URL.
                return file.ServerRelativeUrl;
            }
        }


        /// <summary>
        /// Always reports false; the check-out setting is not queried.
        /// </summary>
        public bool IsCheckOutRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always empty; the check-out state is not queried either.
        /// </summary>
        public string CheckOutStatus 
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
