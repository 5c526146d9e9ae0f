// Stand-in for Microsoft.SharePoint.SPFolderCollection: a folder's subfolders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPFolder owner;
        private readonly List<SPFolder> folders = new List<SPFolder>();

        internal SPFolderCollection(SPFolder owner)
        {
            this.owner = owner;
        }

        public int Count { get { return folders.Count; } }
        public SPFolder this[int index] { get { return folders[index]; } }

        public SPFolder this[string url]
        {
            get
            {
                SPFolder folder = url.StartsWith("/") || url.Contains("://")
                    ? owner.ParentWeb.RootFolder.Find(owner.ParentWeb.WebRelative(url))
                    : owner.Find(url);
                if (folder == null) throw new FileNotFoundException("The folder " + url + " does not exist.");
                return folder;
            }
        }

        internal SPFolder Find(string name)
        {
            return folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SPFolder Add(string url)
        {
            // Only the last segment is used, so the folder is always made directly under the
            // owner. SharePoint creates it at the path the URL gives.
            string name = url.TrimEnd('/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            SPFolder folder = Find(name);
            if (folder == null)
            {
                folder = new SPFolder(owner.ParentWeb, owner, name, owner.List);
                folders.Add(folder);
            }
            return folder;
        }

        internal void Remove(SPFolder folder)
        {
            folders.Remove(folder);
        }

        public IEnumerator<SPFolder> GetEnumerator() { return folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
