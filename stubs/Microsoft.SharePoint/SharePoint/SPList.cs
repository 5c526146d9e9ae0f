// Stand-in for Microsoft.SharePoint.SPList: a list of a web with its columns, items and root folder.
// Items live in the list; GetItems and Items hand out copies, and a copy's Update saves it back (with
// the item event receivers run).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Internal;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPList : SPSecurableObject
    {
        private readonly SPWeb web;
        private readonly SPFieldCollection fields;
        private readonly SPEventReceiverDefinitionCollection eventReceivers;
        private readonly SPWorkflowAssociationCollection workflowAssociations;
        private readonly List<SPListItem> stored = new List<SPListItem>();
        private readonly SPViewCollection views = new SPViewCollection();
        private int nextId = 1;

        internal SPList(SPWeb web, string title, string description, string url, SPListTemplateType template)
        {
            this.web = web;
            ID = Guid.NewGuid();
            Title = title;
            Description = description ?? "";
            BaseTemplate = template;
            Created = DateTime.Now;
            LastItemModifiedDate = Created;
            EnableAttachments = !IsLibrary;
            fields = new SPFieldCollection(this);
            eventReceivers = new SPEventReceiverDefinitionCollection(this);
            workflowAssociations = new SPWorkflowAssociationCollection(this);
            RootFolder = web.RootFolder.Ensure(url);
            RootFolder.List = this;
            views.ParentList = this;
            fields.Create("Title", "Title", SPFieldType.Text);
            if (IsLibrary) fields.Create("FileLeafRef", "Name", SPFieldType.File);
            fields.Create("ID", "ID", SPFieldType.Counter).ReadOnlyField = true;
            fields.Create("Created", "Created", SPFieldType.DateTime).ReadOnlyField = true;
            fields.Create("Modified", "Modified", SPFieldType.DateTime).ReadOnlyField = true;
            fields.Create("Author", "Created By", SPFieldType.User).ReadOnlyField = true;
            fields.Create("Editor", "Modified By", SPFieldType.User).ReadOnlyField = true;
            // Every list has the built-in Content Type column: the name of each item's content type.
            fields.Create("ContentType", "Content Type", SPFieldType.Computed).ReadOnlyField = true;
            if (IsLibrary)
            {
                // A library's documents also carry their creator's and last modifier's login as text, and the user they are checked out to.
                fields.Create("Created_x0020_By", "Document Created By", SPFieldType.Text).ReadOnlyField = true;
                fields.Create("Modified_x0020_By", "Document Modified By", SPFieldType.Text).ReadOnlyField = true;
                fields.Create("CheckoutUser", "Checked Out To", SPFieldType.User).ReadOnlyField = true;
            }
            if (!IsLibrary) fields.Create("Attachments", "Attachments", SPFieldType.Attachments);
            SPView allItems = new SPView(this, "All Items");
            allItems.ViewFields.Add(IsLibrary ? "LinkFilename" : "LinkTitle");
            views.AddView(allItems);
        }

        internal bool IsLibrary
        {
            get { return BaseTemplate == SPListTemplateType.DocumentLibrary || BaseTemplate == SPListTemplateType.PictureLibrary || BaseTemplate == SPListTemplateType.WebPageLibrary || BaseTemplate == SPListTemplateType.MasterPageCatalog || BaseTemplate == SPListTemplateType.WebPartCatalog || BaseTemplate == SPListTemplateType.ListTemplateCatalog; }
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }

        /// <summary>The list's title.</summary>
        public override string ToString()
        {
            return Title;
        }

        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPBaseType BaseType { get { return IsLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; } }
        public bool Hidden { get; set; }
        public bool EnableAttachments { get; set; }
        public bool OnQuickLaunch { get; set; }
        public SPViewCollection Views { get { return views; } }
        public SPView DefaultView { get { return views[0]; } }
        public DateTime Created { get; private set; }
        public DateTime LastItemModifiedDate { get; private set; }
        public SPWeb ParentWeb { get { return web; } }
        internal override SPSecurableObject RoleParent { get { return web; } }
        public string ParentWebUrl { get { return web.ServerRelativeUrl; } }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get { return fields; } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return eventReceivers; } }
        public SPWorkflowAssociationCollection WorkflowAssociations { get { return workflowAssociations; } }
        public int ItemCount { get { return stored.Count; } }
        public string DefaultViewUrl { get { return RootFolder.ServerRelativeUrl + (IsLibrary ? "/Forms/AllItems.aspx" : "/AllItems.aspx"); } }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, stored.Select(i => i.Copy()).ToList()); }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> from = stored;
            if (query.ListItemCollectionPosition != null)
                from = stored.Where(i => i.ID > query.ListItemCollectionPosition.LastId);
            // A query of a folder gives the items directly in it.
            if (query.Folder != null)
                from = from.Where(i => string.Equals(i.DirRef.TrimEnd('/'), query.Folder.ServerRelativeUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            List<SPListItem> page = Caml.Select(this, from, query);
            SPListItemCollection result = new SPListItemCollection(this, page.Select(i => i.Copy()).ToList());
            // A full page may have more after it: the position of its last item lets the next query go on.
            if (query.RowLimit > 0 && page.Count == query.RowLimit)
                result.ListItemCollectionPosition = new SPListItemCollectionPosition("Paged=TRUE&p_ID=" + page[page.Count - 1].ID);
            return result;
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = stored.Find(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item.Copy();
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            SPListItem item = stored.Find(i => i.UniqueId == uniqueId);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item.Copy();
        }

        public SPListItem AddItem()
        {
            return new SPListItem(this, null);
        }

        internal int NewItemId() { return nextId++; }
        internal SPListItem Stored(int id) { return stored.Find(i => i.ID == id); }

        internal void Save(SPListItem item)
        {
            SPListItem existing = Stored(item.ID);
            if (existing == null) stored.Add(item.Copy());
            else existing.CopyValuesFrom(item);
            LastItemModifiedDate = DateTime.Now;
        }

        /// <summary>The user information list's item of a principal, under the principal's ID, with its name and notes.</summary>
        internal void KeepPrincipal(int id, string name, string notes)
        {
            SPListItem item = Stored(id);
            if (item == null)
            {
                item = new SPListItem(this, id);
                stored.Add(item);
                if (nextId <= id) nextId = id + 1;
            }
            item.Values["Title"] = name;
            item.Values["Notes"] = notes;
        }

        internal void Forget(int id)
        {
            stored.RemoveAll(i => i.ID == id);
            LastItemModifiedDate = DateTime.Now;
        }

        public void Update()
        {
        }

        /// <summary>Deletes the list after the ListDeleting receivers (on the web and the site
        /// collection) allow it.</summary>
        public void Delete()
        {
            web.Lists.Delete(ID);
        }

        /// <summary>Every item of the list (the stand-in keeps all fields, not only those named).</summary>
        public SPListItemCollection GetItems(params string[] fields)
        {
            return Items;
        }

        public SPAudit Audit { get { return SPAudit.For("list:" + ID); } }

        public bool MultipleDataList { get; set; }

        private SPContentTypeCollection listContentTypes;

        internal override SPWeb SecurableWeb { get { return ParentWeb; } }

        public bool AllowContentTypes { get; set; } = true;
        public bool ContentTypesEnabled { get; set; }
        public bool EnableModeration { get; set; }
        public bool EnableFolderCreation { get; set; } = true;
        public bool EnableAssignToEmail { get; set; }
        public bool ForceCheckout { get; set; }
        public bool NoCrawl { get; set; }
        public bool ExcludeFromOfflineClient { get; set; }
        public bool NavigateForFormsPages { get; set; }
        public bool DisableGridEditing { get; set; }
        public int MajorVersionLimit { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
        public int ReadSecurity { get; set; } = 1;
        public int WriteSecurity { get; set; } = 1;
        public DraftVisibilityType DraftVersionVisibility { get; set; }
        public DefaultItemOpen DefaultItemOpen { get; set; }
        public string SendToLocationName { get; set; } = "";
        public string SendToLocationUrl { get; set; } = "";
        public string ValidationFormula { get; set; } = "";
        public string ValidationMessage { get; set; } = "";
        public string ImageUrl { get { return "/_layouts/15/images/" + (IsLibrary ? "itdl.png" : "itgen.png"); } }
        public string DefaultDisplayFormUrl { get { return RootFolder.ServerRelativeUrl + (IsLibrary ? "/Forms/DispForm.aspx" : "/DispForm.aspx"); } }

        /// <summary>The list's content types (its items' "Item" or "Document" first).</summary>
        public SPContentTypeCollection ContentTypes
        {
            get
            {
                if (listContentTypes == null)
                {
                    listContentTypes = new SPContentTypeCollection(Fields);
                    SPContentType basic = new SPContentType(null, listContentTypes, IsLibrary ? "Document" : "Item");
                    basic.Id = new SPContentTypeId(IsLibrary ? "0x0101" : "0x01");
                    foreach (SPField f in Fields)
                        if (!f.Hidden) basic.FieldLinks.Add(new SPFieldLink(f));
                    listContentTypes.Add(basic);
                }
                return listContentTypes;
            }
        }

        public SPView GetView(Guid viewGuid)
        {
            foreach (SPView v in Views)
                if (v.ID == viewGuid) return v;
            throw new ArgumentException("Value does not fall within the expected range.");
        }

        /// <summary>The folders of the list, at any depth.</summary>
        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, stored.Where(i => i.FileSystemObjectType == SPFileSystemObjectType.Folder).Select(i => i.Copy()).ToList()); }
        }

        /// <summary>The ids of the items that have permissions of their own.</summary>
        public List<SPListItemInfo> GetItemsWithUniquePermissions()
        {
            return stored.Where(i => i.HasUniqueRoleAssignments).Select(i => new SPListItemInfo(i.ID)).ToList();
        }

        /// <summary>The items the query selects, read through the named view's columns.</summary>
        public SPListItemCollection GetItems(SPQuery query, string viewId)
        {
            return GetItems(query);
        }

        /// <summary>The list keeps its changes as they are made; the flag (a migration's update) changes nothing here.</summary>
        public void Update(bool bFromMigration)
        {
            Update();
        }

        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }

        /// <summary>The user who made the list; the web's author unless set.</summary>
        public SPUser Author { get { return author ?? ParentWeb.Author; } set { author = value; } }
        private SPUser author;

        /// <summary>Whether the list may be deleted; Recycle refuses a list that may not.</summary>
        public bool AllowDeletion { get; set; } = true;

        /// <summary>What anonymous users may do in the list (nothing unless granted).</summary>
        public SPBasePermissions AnonymousPermMask64 { get; set; } = SPBasePermissions.EmptyMask;

        /// <summary>Deletes the list and keeps it in its web's recycle bin.</summary>
        public Guid Recycle()
        {
            if (!AllowDeletion)
                throw new SPException("The list " + Title + " may not be deleted.");
            Delete();
            return ParentWeb.Recycled(Title, ParentWeb.ServerRelativeUrl.TrimStart('/'), SPRecycleBinItemType.List, 0);
        }

        /// <summary>Adds the workflow association to the associations here.</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowAssociation AddWorkflowAssociation(Microsoft.SharePoint.Workflow.SPWorkflowAssociation workflowAssociation)
        {
            return WorkflowAssociations.Add(workflowAssociation);
        }

        /// <summary>A new item in the folder at folderUrl (server-relative, below the root folder); folder items get their folder.</summary>
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType)
        {
            return AddItem(folderUrl, underlyingObjectType, null);
        }

        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPFolder parent = FolderAt(folderUrl);
            if (parent == null) throw new ArgumentException("The folder " + folderUrl + " is not in the list " + Title + ".");
            if (underlyingObjectType == SPFileSystemObjectType.Folder)
            {
                if (string.IsNullOrEmpty(leafName)) throw new ArgumentException("A folder item needs a name.");
                parent.Ensure(leafName);
            }
            SPListItem item = new SPListItem(this, null);
            item.SetLocation(parent.ServerRelativeUrl, underlyingObjectType, leafName);
            return item;
        }

        /// <summary>The folder of this list at a server-relative url (null or empty: the root folder), or null.</summary>
        internal SPFolder FolderAt(string folderUrl)
        {
            string root = RootFolder.ServerRelativeUrl.TrimEnd('/');
            if (string.IsNullOrEmpty(folderUrl)) return RootFolder;
            string url = folderUrl.TrimEnd('/');
            if (!url.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return null;
            return RootFolder.Find(url.Substring(root.Length));
        }
    }
}
