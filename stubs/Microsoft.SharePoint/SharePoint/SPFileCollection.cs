// Stand-in for Microsoft.SharePoint.SPFileCollection: the files of a folder. A file added to a
// document library's folder gets its list item (with the item event receivers run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPFolder folder;
        private readonly List<SPFile> files = new List<SPFile>();

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public int Count { get { return files.Count; } }
        public SPFile this[int index] { get { return files[index]; } }

        public SPFile this[string urlOfFile]
        {
            get
            {
                SPFile file = Find(urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1));
                if (file == null) throw new FileNotFoundException("The file " + urlOfFile + " does not exist.");
                return file;
            }
        }

        internal SPFile Find(string name)
        {
            return files.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            return Add(urlOfFile, file, false);
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            MemoryStream copy = new MemoryStream();
            file.CopyTo(copy);
            return Add(urlOfFile, copy.ToArray(), overwrite);
        }

        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            // Only the last path segment is kept, so the file always lands in this collection's
            // folder. SharePoint places a file added with a longer URL in the folder that the URL
            // names.
            string name = urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1);
            SPFile existing = Find(name);
            if (existing != null)
            {
                if (!overwrite) throw new SPException("A file with the name " + existing.ServerRelativeUrl + " already exists.");
                existing.SaveBinary(file);
                if (existing.Item != null) existing.Item.Update();
                return existing;
            }
            SPFile added = new SPFile(folder, name, file, true);
            files.Add(added);
            if (folder.List != null)
            {
                try
                {
                    SPListItem item = new SPListItem(folder.List, added);
                    added.Item = item;
                    item.Update();
                }
                catch
                {
                    files.Remove(added);
                    throw;
                }
            }
            return added;
        }

        public void Delete(string urlOfFile)
        {
            this[urlOfFile].Delete();
        }

        /// <summary>Adds a file that has no list item (attachments, web files).</summary>
        internal SPFile AddPlain(string name, byte[] content)
        {
            SPFile file = new SPFile(folder, name, content, true);
            files.Add(file);
            return file;
        }

        internal void Remove(SPFile file)
        {
            files.Remove(file);
        }

        public IEnumerator<SPFile> GetEnumerator() { return files.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public SPFile Add(string urlOfFile, Stream file)
        {
            return Add(urlOfFile, file, false);
        }
    }
}
