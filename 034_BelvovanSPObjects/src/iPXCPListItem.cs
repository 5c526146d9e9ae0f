/*
 * A list item, itself securable. It gives names, id, version count, file-system type, URL, parent
 * list, folder, file, attachments, modification data, fields, content type and workflows. Values
 * are read and written by field name, changes are saved with Update or SystemUpdate, and
 * DeleteObject removes the item.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

namespace Belvovan.SPObjects
{
    public interface IxcCPListItem : IxcSecurableObject
    {
        string Name { get; }
        string DisplayName { get; }
        Int32 Id { get; }
        int VersionCount { get; }
        string Title { get; }
        /// <summary>
        /// The object type is given both as the SharePoint enum and, below, as text.
        /// </summary>
        SPFileSystemObjectType FileSystemObjectType { get; }
        string FileSystemObjectTypeAsString { get; }
        string Url { get; }
        IxcCPList ParentList { get; }
        IxcCPFolder Folder { get; }
        IxcCPFile File { get; }
        IxcCPAttachmentCollection Attachments { get; }
        DateTime TimeLastModifiedOrMinimum { get; }
        string Author { get; }
        string Editor { get; }
        IxcCPFieldCollection Fields { get; set; }
        Boolean HasUniqueRoleAssignments { get; }
        /// <summary>
        /// Gives the underlying item as an untyped object.
        /// </summary>
        Object WrappedObject { get; }
        IxcCPContentType ContentType { get; }
        IxcCPWeb GetParentWeb();
        Boolean DoesUserHavePermissions(IxcCPUser user, SPBasePermissions permissionMask);
        /// <summary>
        /// The bool says whether the item's version number is incremented by this save.
        /// </summary>
        void SystemUpdate(bool icrementListItemVersion);
        /// <summary>
        /// Values can be accessed by field name through SetFieldValue and GetFieldValue or through
        /// the string indexer.
        /// </summary>
        void SetFieldValue(string fieldName, object value);
        Object GetFieldValue(string fieldName);
        /// <summary>
        /// Reads a taxonomy value by internal field name and returns it untyped.
        /// </summary>
        Object GetTaxonomyFieldValue(String internalFieldName);
        string GetValueAsString(String fieldName);
        void Update();
        string GetParentFolderPath();
        void DeleteObject();
        Object this[string fieldName] { get; set; }
        /// <summary>
        /// Exposes SharePoint's own SPWorkflowCollection rather than a wrapper.
        /// </summary>
        SPWorkflowCollection Workflows { get; }

    }

    /// <summary>
    /// Items are found by Guid or position, or through TryGetById with an integer id. Add creates
    /// an entry from a folder URL, an SPFileSystemObjectType and a leaf name, and the collection
    /// also gives the owning list, a count and the paging position.
    /// </summary>
    public interface IxcCPListItemCollection : IEnumerable<IxcCPListItem>
    {
        IxcCPListItem this[Guid uniqueId] { get; }
        IxcCPListItem this[int iIndex] { get; }
        IxcCPList List { get; }
        IxcCPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName);
        int Count { get; }
        IxcCPListItemCollectionPosition ListItemCollectionPosition { get; }
        IxcCPListItem TryGetById(int itemId);

    }
}
