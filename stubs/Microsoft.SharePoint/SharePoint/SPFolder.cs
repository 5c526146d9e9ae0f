// Stand-in for Microsoft.SharePoint.SPFolder: a folder of a web (its root folder, or a list's folder)
// with its files and subfolders.
using System;

namespace Microsoft.SharePoint
{
    public class SPFolder
    {
        private readonly SPWeb web;
        private readonly SPFolder parentFolder;
        private readonly SPFolderCollection subFolders;
        private readonly SPFileCollection files;

        internal SPFolder(SPWeb web, SPFolder parentFolder, string name, SPList list) : this(web, parentFolder, name, list, true)
        {
        }

        internal SPFolder(SPWeb web, SPFolder parentFolder, string name, SPList list, bool exists)
        {
            this.web = web;
            this.parentFolder = parentFolder;
            Name = name;
            List = list;
            Exists = exists;
            subFolders = new SPFolderCollection(this);
            files = new SPFileCollection(this);
        }

        public string Name { get; private set; }
        public bool Exists { get; private set; }
        public SPWeb ParentWeb { get { return web; } }
        public SPFolder ParentFolder { get { return parentFolder; } }
        public SPFolderCollection SubFolders { get { return subFolders; } }
        public SPFileCollection Files { get { return files; } }
        public Guid ParentListId { get { return List == null ? Guid.Empty : List.ID; } }
        internal SPList List { get; set; }

        /// <summary>The folder's URL relative to its web.</summary>
        public string Url
        {
            get { return parentFolder == null || parentFolder.Url == "" ? Name : parentFolder.Url + "/" + Name; }
        }

        public string ServerRelativeUrl
        {
            get { return web.ServerRelativeUrl.TrimEnd('/') + "/" + Url; }
        }

        /// <summary>The folder at a path below this one, or null.</summary>
        internal SPFolder Find(string relativePath)
        {
            SPFolder folder = this;
            foreach (string part in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = folder.subFolders.Find(part);
                if (folder == null) return null;
            }
            return folder;
        }

        /// <summary>The folder at a path below this one, created where missing.</summary>
        internal SPFolder Ensure(string relativePath)
        {
            SPFolder folder = this;
            foreach (string part in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                folder = folder.subFolders.Find(part) ?? folder.subFolders.Add(part);
            return folder;
        }

        public void Delete()
        {
            if (parentFolder != null) parentFolder.SubFolders.Remove(this);
        }

        private readonly Guid uniqueId = Guid.NewGuid();

        public Guid UniqueId { get { return uniqueId; } }
        public Guid ContainingDocumentLibrary { get { return ParentListId; } }

        /// <summary>The list item of the folder (null for folders outside lists and for the root folder).</summary>
        public SPListItem Item
        {
            get
            {
                if (List == null || parentFolder == null) return null;
                string url = ServerRelativeUrl;
                foreach (SPListItem i in List.Items)
                    if (string.Equals(Convert.ToString(i.GetValue("FileRef")), url, StringComparison.OrdinalIgnoreCase))
                        return i;
                return null;
            }
        }

        private readonly System.Collections.Hashtable properties = new System.Collections.Hashtable();

        /// <summary>The property bag of the folder.</summary>
        public System.Collections.Hashtable Properties { get { return properties; } }

        /// <summary>Saves the folder; its properties are kept in memory with it.</summary>
        public void Update()
        {
        }
    }
}
