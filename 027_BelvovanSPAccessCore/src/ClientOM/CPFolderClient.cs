using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Class Provides implementation for <see cref="CPFolder" />.
    /// </summary>
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CPFolderClient :IxcCPFolder
    {
        /// <summary>
        /// Folder instance.
        /// </summary>
        private Folder folder;
        /// <summary>
        /// List holding the folder; parent list, web and item lookups use it.
        /// </summary>
        private List list;
        private ClientContext context;

        /// <summary>
        /// Constructor of <see cref="CPFolderClient"/> class with given folder.
        /// </summary>
        /// <param name="fldr">Folder instance.</param>
        public CPFolderClient(ClientContext context, Folder fldr, List lst)
        {
            this.folder = fldr;
            this.context = context;
            this.list = lst;
            // The constructor makes a server round trip, so building a wrapper is never free.
            LoadFolder();
        }

        private void LoadFolder()
        {
            // Loads only what Name, URL, UniqueId, GetParentFolder and GetSubFolders read, in one
            // query.
            context.Load(folder, f => f.Name, f => f.ServerRelativeUrl, f => f.Folders, f => f.ParentFolder);
            context.ExecuteQuery();
        }

        /// <summary>
        /// Constructor of <see cref="CPFolderClient"/> class with the list item of the folder.
        /// </summary>
        /// <param name="item">List item of the folder.</param>
        public CPFolderClient(ClientContext context,List lst, IxcCPListItem item)
        {
            this.context = context;
            this.list = lst;
            this.itemInstanceOfThisFolder = item;
            // The item must be a CPListItemClient; the cast gives null otherwise and GetItem
            // throws.
            ListItem thisItem = (item as CPListItemClient).GetItem();
            folder = thisItem.Folder;
            LoadFolder();
        }

        /// <summary>
        /// Gives the GUID Of the List inside which it resides
        /// </summary>
        public Guid ParentListId
        {
            get { return GetParentList().ID; }
        }

        /// <summary>
        /// Gets the name of the folder.
        /// </summary>
        public string Name
        {
            get
            {
                if (folder != null)
                {
                    return folder.Name;
                }
                else
                {
                    return itemInstanceOfThisFolder.Name;
                }
            }
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string URL
        {
            get
            {
                return GetFolderRelativeUrl();
            }
        }

        /// <summary>
        /// Returns server relative url of current folder.
        /// </summary>
        private string GetFolderRelativeUrl()
        {
            if (folder != null)
            {
                return folder.ServerRelativeUrl;
            }
            else if (itemInstanceOfThisFolder != null)
            {
                string itemUrl = itemInstanceOfThisFolder.Url;
                if (itemInstanceOfThisFolder.FileSystemObjectType != SPFileSystemObjectType.Folder)
                {
                    // For a file item, the folder URL is the item URL with its last segment cut;
                    // "/lib/a/x.docx" gives "/lib/a".
                    itemUrl = itemInstanceOfThisFolder.Url.Substring(0, itemInstanceOfThisFolder.Url.LastIndexOf("/"));
                }
                return itemUrl;
            }
            else
            {
                throw new Exception("Folder is not properly initialized.");
            }
        }

        /// <summary>
        /// Get parent web.
        /// </summary>
        /// <returns>Parent of Folder in <see cref="CPWeb"/> object.</returns>
        public IxcCPWeb GetParentWeb()
        {
            Web spWeb = list.ParentWeb;
            return new CPWebClient(context.Site, spWeb);
        }

        public IxcCPList GetParentList()
        {
            return new CPListClient(list,false);
        }

        /// <summary>
        /// Get parent folder.
        /// </summary>
        /// <returns>Parent Folder in <see cref="CPFolder"/> object.</returns>
        public IxcCPFolder GetParentFolder()
        {
            if (folder.ParentFolder == null || folder.ParentFolder.ServerObjectIsNull == true)
            {
                return null;
            }

            CPFolderClient cpFolderParent = new CPFolderClient(context, folder.ParentFolder,list);
            // parentWebId is passed down by hand since the new wrapper does not compute it.
            cpFolderParent.parentWebId = parentWebId;
            return cpFolderParent;

        }

        public Guid parentWebId;

        /// <summary>
        /// Returns all subfolders.
        /// </summary>
        /// <returns>List of Folders.</returns>
        public List<IxcCPFolder> GetSubFolders()
        {
            List<IxcCPFolder> folderList = new List<IxcCPFolder>();
            foreach (Folder childFolder in folder.Folders)
            {
                // Each subfolder wrapper runs its own load query, one round trip per child.
                CPFolderClient subFolder = new CPFolderClient(context, childFolder, list);
                subFolder.parentWebId = parentWebId;
                folderList.Add(subFolder);
            }
            return folderList;
        }

        /// <summary>
        /// Determines whether this instance is user folder.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is user folder; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserFolder()
        {
            return SPAccessC.IsUserFolder(this);
        }

        /// <summary>
        /// Gets the unique id.
        /// </summary>
        public string UniqueId
        {
            get
            {
                // Joins name and server-relative URL; "a" and "/lib/a" give "a/lib/a".
                return folder.Name + folder.ServerRelativeUrl;
            }
        }

        /// <summary>
        /// Returns the subfolder by id.
        /// </summary>
        /// <param name="i">Index of subfolder.</param>
        /// <returns>Subfolder instance.</returns>
        public IxcCPFolder GetSubFolderById(int i)
        {
            // Index is not checked; out of range throws from the client collection.
            CPFolderClient subFolder = new CPFolderClient(context, folder.Folders[i], list);
            subFolder.parentWebId = parentWebId;
            return subFolder;
        }

        public bool Exists
        {
            get { return true; }
        }

        

        public bool IsItRootFolder()
        {
            if (folder == null) return false;
            // Removes "/Forms" and trailing slashes so "/lib/Forms/" and "/lib" both compare as
            // "/lib".
            string compareTo = folder.ServerRelativeUrl.Replace("/Forms", string.Empty).TrimEnd(new char[]{'/'});
            return compareTo == (GetParentList().RootFolder.URL.TrimEnd(new char[] { '/' }));
        }

        IxcCPListItem itemInstanceOfThisFolder;

        /// <summary>
        /// Instance of ListItem associate with this Folder.
        /// </summary>
        public IxcCPListItem Item
        {
            get
            {
                // Looked up once and cached; the root folder has no list item, so it returns null.
                if (itemInstanceOfThisFolder == null && list != null && IsItRootFolder()==false)
                {
                    CamlQuery camlQuery = new CamlQuery();
                    // FSObjType 1 restricts to folders; RecursiveAll searches every level, and
                    // RowLimit 1 keeps the first match.
                    camlQuery.ViewXml = string.Format(@"
                                            <View Scope='RecursiveAll'>
                                                <Query>
                                                    <Where>
                                                        <And>
                                                            <Eq>
                                                                <FieldRef Name='FSObjType' />
                                                                <Value Type='Integer'>{0}</Value>
                                                            </Eq>
                                                            <Eq>
                                                                <FieldRef Name='FileRef' />
                                                                <Value Type='Text'>{1}</Value>
                                                            </Eq>
                                                       </And>    
                                                    </Where>
                                                </Query>
                                                <ViewFields>
                                                    <FieldRef Name='Title' />
                                                </ViewFields>
                                                <RowLimit>{2}</RowLimit>
                                            </View>",1, System.Security.SecurityElement.Escape(folder.ServerRelativeUrl),1);
                    ListItemCollection folderWhereListItems = list.GetItems(camlQuery);
                    context.Load(folderWhereListItems);
                    context.ExecuteQuery();

                    if (folderWhereListItems != null && folderWhereListItems.Count > 0)
                    {
                        itemInstanceOfThisFolder = new CPListItemClient(context, folderWhereListItems[0], true, this);
                    }
                }
                return itemInstanceOfThisFolder;
            }
        }

        /// <summary>
        /// Returns the ID of the Containing Document library
        /// </summary>
        public Guid ContainingDocumentLibrary
        {
            get
            {
                //Return empty guid if encountered list is not document library. Otherwise
                //send its ID.
                IxcCPList parent=GetParentList();
                // Only document libraries report an ID; other list types give Guid.Empty.
                if (parent.BaseTemplate != SPListTemplateType.DocumentLibrary)
                {

                    return Guid.Empty;
                }
                return parent.ID;
            }
        }

        public List<IxcCPFolder> SubFolders
        {
            get { return GetSubFolders(); }
        }
    }
}
