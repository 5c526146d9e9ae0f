/*
 * Wraps a SharePoint folder and lets callers walk the folder tree up to its parent folder, list
 * and web and down to its subfolders, each result returned as a new wrapper. Every member reads
 * from the one SPFolder passed to the constructor, and the user-folder test is handed to SPAccessC
 * with this wrapper.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    public class CPFolder : IxcCPFolder
    {
        private SPFolder folder;
        public CPFolder(SPFolder fldr)
        {
            folder = fldr;
        }
        public SPFolder GetFolder()
        {
            return folder;
        }
        public Guid ParentListId { get { return folder.ParentListId; } }
        public string Name { get { return folder.Name; } }
        public string URL { get { return folder.Url; } }
        public IxcCPWeb GetParentWeb() { return new CPWeb(folder.ParentWeb.Site, folder.ParentWeb); }
        public IxcCPList GetParentList()
        {
            // Finds the list by looking up ParentListId in the parent web's Lists collection.
            return new CPList(folder.ParentWeb.Lists[folder.ParentListId]);
        }
        public List<IxcCPFolder> GetSubFolders()
        {
            // Builds a new list on each call; the SubFolders property below does the same.
            List<IxcCPFolder> newLIst = new List<IxcCPFolder>();
            foreach (SPFolder item in folder.SubFolders)
            {
                newLIst.Add(new CPFolder(item));
            }            
            return newLIst;
        }
        public bool IsUserFolder()
        {
            return SPAccessC.IsUserFolder(this);
        }
        public IxcCPFolder GetParentFolder()
        {
            // A null ParentFolder yields null instead of a wrapper around null.
            if (folder.ParentFolder == null) return null;
            return new CPFolder(folder.ParentFolder);
        }
        public string UniqueId { get { return folder.UniqueId.ToString(); } }
        public IxcCPFolder GetSubFolderById(int i)
        {
            // i is passed to the SubFolders indexer as a position.
            return new CPFolder(folder.SubFolders[i]);
        }
        public bool Exists { get { return folder.Exists; } }
        /// <summary>
        /// Null when the folder's Item is null.
        /// </summary>
        public IxcCPListItem Item { get { if (folder.Item != null) return new CPListItem(folder.Item); else return null; } }
        public Guid ContainingDocumentLibrary { get { return folder.ContainingDocumentLibrary; } }
        /// <summary>
        /// Gets the child SPFolder objects within the current SPFolder.
        /// </summary>
        public List<IxcCPFolder> SubFolders
        {
            get
            {
                List<IxcCPFolder> newLIst = new List<IxcCPFolder>();
                foreach (SPFolder item in folder.SubFolders)
                {
                    newLIst.Add(new CPFolder(item));
                }
                return newLIst;
            }
        }
    }
}
