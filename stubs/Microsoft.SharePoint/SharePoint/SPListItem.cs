// Stand-in for Microsoft.SharePoint.SPListItem: a list item; its values are kept per column internal
// name. Update saves it to the list (new items get the next ID), running the ItemAdding/ItemUpdating
// receivers first (their AfterProperties changes are kept; a cancel refuses the save with the
// receiver's message) and ItemAdded/ItemUpdated after, then the list's workflows that start on
// create or change. Delete runs ItemDeleting/ItemDeleted.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint.Internal;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPListItem : SPItem
    {
        private readonly SPList list;
        private Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly SPAttachmentCollection attachments;
        private int id;

        internal SPListItem(SPList list, SPFile file)
        {
            this.list = list;
            File = file;
            UniqueId = Guid.NewGuid();
            attachments = new SPAttachmentCollection(this);
            if (file != null) values["FileLeafRef"] = file.Name;
        }

        /// <summary>An item stored under a given ID (the user information list's principals).</summary>
        internal SPListItem(SPList list, int id) : this(list, null)
        {
            this.id = id;
        }

        internal SPListItem Copy()
        {
            SPListItem copy = new SPListItem(list, File);
            copy.CopyValuesFrom(this);
            return copy;
        }

        internal void CopyValuesFrom(SPListItem other)
        {
            id = other.id;
            UniqueId = other.UniqueId;
            File = other.File;
            values = new Dictionary<string, object>(other.values, StringComparer.OrdinalIgnoreCase);
            uniqueRoleAssignments = other.uniqueRoleAssignments;
        }

        /// <summary>The item gets its own assignments at once, as stored, with no Update.</summary>
        public override void BreakRoleInheritance(bool copyRoleAssignments)
        {
            base.BreakRoleInheritance(copyRoleAssignments);
            SPListItem stored = list.Stored(id);
            if (stored != null) stored.uniqueRoleAssignments = uniqueRoleAssignments;
        }

        public override int ID { get { return id; } }
        public Guid UniqueId { get; private set; }
        public SPList ParentList { get { return list; } }
        internal override SPSecurableObject RoleParent { get { return list; } }
        /// <summary>
        /// Each read builds a new collection whose count is 0 before the first save and 1 after;
        /// SharePoint keeps a version per save when the list has versioning on.
        /// </summary>
        public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(this); } }
        public SPWeb Web { get { return list.ParentWeb; } }
        public override SPFieldCollection Fields { get { return list.Fields; } }
        public SPFile File { get; private set; }
        public SPFolder Folder { get { return FolderOfItem(); } }
        public SPAttachmentCollection Attachments { get { return attachments; } }
        public SPFileSystemObjectType FileSystemObjectType
        {
            get { object type; return values.TryGetValue("FSObjType", out type) && type is int ? (SPFileSystemObjectType)(int)type : SPFileSystemObjectType.File; }
        }
        public string Title { get { return values.ContainsKey("Title") ? values["Title"] as string : null; } }
        public string Name { get { return File != null ? File.Name : Title; } }
        public string DisplayName { get { return Name; } }

        /// <summary>The item's URL relative to its web.</summary>
        public string Url
        {
            get { return File != null ? File.Url : list.RootFolder.Url + "/" + id.ToString(CultureInfo.InvariantCulture) + "_.000"; }
        }

        internal Dictionary<string, object> Values { get { return values; } }

        internal object GetValue(string internalName)
        {
            switch (internalName)
            {
                case "ID": return id == 0 ? (object)null : id;
                case "Attachments": return attachments.Count > 0;
                case "ContentType": return ContentType.Name;
                case "FileRef": return values.ContainsKey("FileRef") ? values["FileRef"] : FileRefUrl();
                default:
                    object value;
                    return values.TryGetValue(internalName, out value) ? value : null;
            }
        }

        private static SPField Field(SPField field, string name)
        {
            if (field == null) throw new ArgumentException("Value does not fall within the expected range. Column '" + name + "' does not exist.");
            return field;
        }

        public override object this[string fieldName]
        {
            get { return GetValue(Field(list.Fields.GetFieldOrNull(fieldName), fieldName).InternalName); }
            set { Set(Field(list.Fields.GetFieldOrNull(fieldName), fieldName), value); }
        }

        public override object this[int index]
        {
            get { return GetValue(list.Fields[index].InternalName); }
            set { Set(list.Fields[index], value); }
        }

        public override object this[Guid fieldId]
        {
            get { return GetValue(list.Fields[fieldId].InternalName); }
            set { Set(list.Fields[fieldId], value); }
        }

        private void Set(SPField field, object value)
        {
            if (field.InternalName == "ID") return;
            values[field.InternalName] = field.Convert(value);
        }

        public override void Update()
        {
            Save(true);
        }

        public void SystemUpdate()
        {
            Save(false);
        }

        /// <summary>
        /// The flag is ignored here, so this acts as the parameterless SystemUpdate; in SharePoint,
        /// true lets the save add a new item version.
        /// </summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            Save(false);
        }

        private void Save(bool stampEditor)
        {
            bool isNew = id == 0 || list.Stored(id) == null;
            SPItemEventProperties before = new SPItemEventProperties(isNew ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating, list, isNew ? null : list.Stored(id).Copy(), id);
            foreach (KeyValuePair<string, object> v in values)
                before.AfterProperties[v.Key] = v.Value;
            if (!isNew)
                foreach (KeyValuePair<string, object> v in list.Stored(id).Values)
                    before.BeforeProperties[v.Key] = v.Value;
            if (File != null) before.AfterProperties["vti_filesize"] = File.Length;
            before.AfterUrl = Url;
            before.BeforeUrl = isNew ? null : Url;
            if (!EventHost.Run(before, list.EventReceivers, list.ParentWeb.EventReceivers, list.ParentWeb.Site.EventReceivers))
                return;
            foreach (System.Collections.DictionaryEntry e in before.AfterProperties)
            {
                SPField field = list.Fields.GetFieldOrNull((string)e.Key);
                if (field != null && field.InternalName != "ID") values[field.InternalName] = field.Convert(e.Value);
            }
            SPUser user = list.ParentWeb.CurrentUser;
            string userValue = user == null ? null : user.ID.ToString(CultureInfo.InvariantCulture) + ";#" + user.Name;
            if (isNew)
            {
                id = list.NewItemId();
                values["Created"] = DateTime.Now;
                values["Author"] = userValue;
                if (list.IsLibrary) values["Created_x0020_By"] = user == null ? null : user.LoginName;
            }
            if (stampEditor || isNew)
            {
                values["Modified"] = DateTime.Now;
                values["Editor"] = userValue;
                if (list.IsLibrary) values["Modified_x0020_By"] = user == null ? null : user.LoginName;
            }
            list.Save(this);
            SPItemEventProperties after = new SPItemEventProperties(isNew ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated, list, this, id);
            foreach (KeyValuePair<string, object> v in values)
                after.AfterProperties[v.Key] = v.Value;
            after.AfterUrl = Url;
            EventHost.Run(after, list.EventReceivers, list.ParentWeb.EventReceivers, list.ParentWeb.Site.EventReceivers);
            foreach (SPWorkflowAssociation association in list.WorkflowAssociations)
                if (association.Enabled && (isNew ? association.AutoStartCreate : association.AutoStartChange))
                    list.ParentWeb.Site.WorkflowManager.StartWorkflow(this, association, "");
            FarmDatabases.Changed(list.ParentWeb.Site);
        }

        /// <summary>Deletes the item after the ItemDeleting receivers allow it.</summary>
        public void Delete()
        {
            SPItemEventProperties deleting = new SPItemEventProperties(SPEventReceiverType.ItemDeleting, list, this, id);
            foreach (KeyValuePair<string, object> v in values)
                deleting.BeforeProperties[v.Key] = v.Value;
            deleting.BeforeUrl = Url;
            if (!EventHost.Run(deleting, list.EventReceivers, list.ParentWeb.EventReceivers, list.ParentWeb.Site.EventReceivers))
                return;
            list.Forget(id);
            if (File != null) File.ParentFolder.Files.Remove(File);
            SPItemEventProperties deleted = new SPItemEventProperties(SPEventReceiverType.ItemDeleted, list, null, id);
            deleted.BeforeUrl = Url;
            EventHost.Run(deleted, list.EventReceivers, list.ParentWeb.EventReceivers, list.ParentWeb.Site.EventReceivers);
            FarmDatabases.Changed(list.ParentWeb.Site);
        }

        /// <summary>Deletes the item as Delete does and keeps it in its web's recycle bin.</summary>
        public Guid Recycle()
        {
            SPFile file = File;
            string dir = DirRef;
            Delete();
            if (list.Stored(id) != null) return Guid.Empty;
            return Web.Recycled(Name, dir.TrimStart('/'), file != null ? SPRecycleBinItemType.File : SPRecycleBinItemType.ListItem, file != null ? file.Length : 0);
        }

        public SPAudit Audit { get { return SPAudit.For("item:" + UniqueId); } }

        internal override SPWeb SecurableWeb { get { return Web; } }

        /// <summary>The item's content type: the one its ContentTypeId names, else the list's first.</summary>
        public SPContentType ContentType
        {
            get
            {
                object id = GetValue("ContentTypeId");
                SPContentType t = null;
                if (id != null && id.ToString().StartsWith("0x"))
                    t = ParentList.ContentTypes[new SPContentTypeId(id.ToString())];
                return t ?? ParentList.ContentTypes[0];
            }
        }

        /// <summary>The workflows started on the item.</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowCollection Workflows { get { return Web.Site.WorkflowManager.GetItemWorkflows(this); } }

        /// <summary>The item's property bag: its column values, by internal name.</summary>
        public System.Collections.Hashtable Properties
        {
            get { return new System.Collections.Hashtable(values, StringComparer.OrdinalIgnoreCase); }
        }
    
        /// <summary>Saves the item without adding a version.</summary>
        public void UpdateOverwriteVersion()
        {
            SystemUpdate(false);
        }

        /// <summary>Whether a published (major) version of the item exists; the stand-in keeps one version per saved item.</summary>
        public bool HasPublishedVersion { get { return Versions.Count > 0; } }

        /// <summary>Places a new item in a folder of the list (FileDirRef); a folder item also names its folder (FileLeafRef).</summary>
        internal void SetLocation(string folderUrl, SPFileSystemObjectType type, string leafName)
        {
            values["FileDirRef"] = folderUrl;
            values["FSObjType"] = (int)type;
            if (leafName != null) values["FileLeafRef"] = leafName;
        }

        /// <summary>The server-relative URL of the folder the item is in (FileDirRef): the list's root folder unless it was placed in another.</summary>
        internal string DirRef
        {
            get { return (values.ContainsKey("FileDirRef") ? values["FileDirRef"] as string : null) ?? list.RootFolder.ServerRelativeUrl; }
        }

        /// <summary>The item's server-relative URL (FileRef): its file's, its folder's, else its own in its folder.</summary>
        private string FileRefUrl()
        {
            if (File != null) return File.ServerRelativeUrl;
            if (FileSystemObjectType == SPFileSystemObjectType.Folder)
                return DirRef.TrimEnd('/') + "/" + values["FileLeafRef"];
            return DirRef.TrimEnd('/') + "/" + id.ToString(CultureInfo.InvariantCulture) + "_.000";
        }

        /// <summary>The folder a folder item stands for, or null for other items.</summary>
        internal SPFolder FolderOfItem()
        {
            if (FileSystemObjectType != SPFileSystemObjectType.Folder) return null;
            string dir = values.ContainsKey("FileDirRef") ? values["FileDirRef"] as string : null;
            SPFolder parent = list.FolderAt(dir);
            return parent == null ? null : parent.Find(values["FileLeafRef"] as string);
        }
    }
}
