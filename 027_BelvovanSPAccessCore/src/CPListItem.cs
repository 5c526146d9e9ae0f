/*
 * Wraps one SharePoint list item behind the list-item and securable-object interfaces. Reads go
 * straight to the item, while Fields, Folder, File and RoleAssignments are wrapped once on first
 * use and then reused by the same instance. Field writes through SetFieldValue or the string
 * indexer change only the in-memory item until Update or SystemUpdate saves it. Author and Editor
 * resolve user names from the item's user fields and fall back to an empty string on any failure.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Workflow;

namespace Belvovan.SPAccessCore
{
    //Wrapper for ListItem
    public class CPListItem : IxcCPListItem, IxcSecurableObject
    {
        /// <summary>
        /// The wrapped item; every member reads from it or writes to it.
        /// </summary>
        SPListItem item;
        /// <summary>
        /// Cache for RoleAssignments, created on first read.
        /// </summary>
        CPRoleAssignmentCollection roleCol;
        /// <summary>
        /// Cache for Fields; the Fields setter can also replace it.
        /// </summary>
        IxcCPFieldCollection fields;
        public IxcCPAttachmentCollection attachments;
        /// <summary>
        /// Caches for Folder and File; each is filled once and never refreshed.
        /// </summary>
        IxcCPFolder folder;
        IxcCPFile file;


        public CPListItem(SPListItem item)
        {
            this.item = item;
        }

        //Get the underlying object.
        public SPListItem GetItem()
        {
            return item;
        }

        #region Wrapper for SPListItem

        public string Name
        {
            get
            {
                return item.Name;
            }
        }

        public int Id
        {
            get
            {
                return item.ID;
            }
        }

        public int VersionCount
        {
            get
            {
                return item.Versions.Count;
            }
        }

        public string Title
        {
            get
            {
                // Falls back in two steps: an ArgumentException from Title gives the item's Name,
                // and any other exception gives its DisplayName. The narrower catch must come
                // first, or the general one would take every case.
                try
                {
                    return item.Title;
                }
                catch (ArgumentException)
                {
                    return item.Name;
                }
                catch (Exception)
                {
                    return item.DisplayName;
                }
            }
        }

        public object WrappedObject
        {
            get { return item; }
        }

        /// <summary>
        /// Wraps a single taxonomy value; null, or any other value type, gives null. For collections
        /// use GetTaxonomyFieldValue.
        /// </summary>
        public IxcCPTaxonomyFieldValue this[Guid guid]
        {
            get
            {
                TaxonomyFieldValue tfv = item[guid] as TaxonomyFieldValue;
                return tfv == null ? null : new CPTaxonomyFieldValue(tfv);
            }
        }

        public Belvovan.SPObjects.IxcCPContentType ContentType
        {
            get { return new CPContentType(this.item.ContentType); }
        }

        public bool HasUniqueRoleAssignments
        {
            get
            {
                return item.HasUniqueRoleAssignments;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        // For pages/documents - file is of type "file". For folders, of type "folder."
        public SPFileSystemObjectType FileSystemObjectType
        {
            get
            {
                // Any item without a folder reports File, including a plain list item that has no
                // file.
                if (item.Folder != null)
                {
                    return SPFileSystemObjectType.Folder;
                }
                return SPFileSystemObjectType.File;
            }
        }

        public string FileSystemObjectTypeAsString
        {
            get { return this.FileSystemObjectType.ToString(); }
        }

        //User friendly URL
        public string Url
        {
            get
            {
                return item.Url;
            }
        }

        // The list to which this item belongs.
        public Belvovan.SPObjects.IxcCPList ParentList
        {
            get
            {
                // A new list wrapper is built on every read, so its cached role assignments are
                // not shared between reads.
                return new CPList(item.ParentList);
            }
        }

        #region Who updated what / when
        public string Author
        {
            get
            {
                try
                {
                    // Looks up the "Author" user field on the parent list and parses the item's
                    // raw value text into a user value. Any failure is swallowed and yields an
                    // empty string, such as a missing field, a null stored value whose ToString
                    // throws, or a user that cannot be resolved.
                    SPFieldUser authorField = item.ParentList.Fields.GetField("Author") as SPFieldUser;
                    if (authorField != null)
                    {
                        SPFieldUserValue uservalue = authorField.GetFieldValue(item["Author"].ToString()) as SPFieldUserValue;
                        if (uservalue != null)
                        {
                            SPUser user = uservalue.User;
                            if (user != null)
                            {
                                return user.Name;
                            }
                        }
                    }
                }
                catch
                {
                }
                return string.Empty;
            }
        }

        public string Editor
        {
            get
            {
                try
                {
                    // Same resolution as Author, using the "Editor" field.
                    SPFieldUser editorField = item.ParentList.Fields.GetField("Editor") as SPFieldUser;
                    if (editorField != null)
                    {
                        SPFieldUserValue uservalue = editorField.GetFieldValue(item["Editor"].ToString()) as SPFieldUserValue;
                        if (uservalue != null)
                        {
                            SPUser user = uservalue.User;
                            if (user != null)
                            {
                                return user.Name;
                            }
                        }
                    }
                }
                catch
                { }

                return string.Empty;
            }
        }
        #endregion

        // A convenience method for getting the parent  web list. This object must also implement IxcSecurableObject.
        public Belvovan.SPObjects.IxcCPWeb GetParentWeb()
        {
            // Builds a new web wrapper on each call from the parent list's web and its site.
            return new CPWeb(item.ParentList.ParentWeb.Site, item.ParentList.ParentWeb);
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return item.DoesUserHavePermissions(permissionMask);
        }

        // Gets the role assignments for the securable object.
        public Belvovan.SPObjects.IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (roleCol == null)
                {
                    // Passes this item as the owner, so the collection reads and changes this
                    // item's assignments.
                    roleCol = new CPRoleAssignmentCollection(this);
                }
                return roleCol;
            }
        }

        public bool DoesUserHavePermissions(IxcCPUser user, SPBasePermissions permissionMask)
        {
            // The user must be a CPUser wrapper; its SharePoint user is checked against the mask.
            return item.DoesUserHavePermissions(((CPUser)user).GetUser(), permissionMask);
        }
        #endregion

        #region Lazily-instantiated members

        public IxcCPFieldCollection Fields
        {
            get
            {
                if (this.fields == null)
                {
                    // Wrapped once from the item's field collection and reused by GetField.
                    this.fields = new CPFieldCollection(item.Fields);
                }
                return this.fields;
            }
            set
            {
                this.fields = value;
            }
        }

        public IxcCPFolder Folder
        {
            get
            {
                if (folder == null)
                {
                    // Wraps item.Folder as it is at the first read; later reads return that same
                    // wrapper.
                    folder = new CPFolder(item.Folder);
                }
                return folder;
            }
        }

        public IxcCPFile File
        {
            get
            {
                if (file == null)
                {
                    // Same caching as Folder, for the item's file.
                    file = new CPFile(item.File);
                }
                return file;
            }
        }
        #endregion

        #region Moved from CPBaseObject:Memento pattern? 

        public void SystemUpdate(bool icrementListItemVersion)
        {
            // Saves the item through SystemUpdate; the flag says whether a new item version is
            // created.
            item.SystemUpdate(icrementListItemVersion);
        }
        #endregion

        #region readding methods in CPListItem

        /// <summary>
        /// Returns the wrapper of the item's field with the given name.
        /// </summary>
        public IxcCPField GetField(string fieldName)
        {
            return Fields.GetField(fieldName);
        }

        /// <summary>
        ///  Borrowed from CPListITem
        /// </summary>
        public void SetFieldValue(string fieldName, object value)
        {
            // Changes only the in-memory item; Update or SystemUpdate must follow to save it.
            item[fieldName] = value;
        }

        public object GetFieldValue(string fieldName)
        {
            return item[fieldName];
        }

        public string GetValueAsString(string fieldName)
        {
            // A null field value gives null rather than an empty string; otherwise the value's own
            // ToString text is returned.
            if (item[fieldName] == null)
            {
                return null;
            }
            return item[fieldName].ToString();
        }

        //Resets role inheritance
        public void ResetRoleInheritance()
        {
            item.ResetRoleInheritance();
        }

        //Breaks role inheritance
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            //Handle Stupid private webs that don't allow roles to be changed by taking control of the web.
            bool oldAUU = item.ParentList.ParentWeb.AllowUnsafeUpdates;
            // The flag is true only for the duration of the call; the previous value is written
            // back right after.
            item.ParentList.ParentWeb.AllowUnsafeUpdates = true;
            item.BreakRoleInheritance(copyRoleAssignments);
            item.ParentList.ParentWeb.AllowUnsafeUpdates = oldAUU;
        }

        //Breaks role inheritance
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // Uses the same temporary AllowUnsafeUpdates switch as the single-argument overload,
            // with the inheritance break done through the CoreSPCompatible helper.
            bool oldAUU = item.ParentList.ParentWeb.AllowUnsafeUpdates;
            item.ParentList.ParentWeb.AllowUnsafeUpdates = true;
            CoreSPCompatible.BreakRoleInheritance(this.item, copyRoleAssignments, clearSubscopes);
            item.ParentList.ParentWeb.AllowUnsafeUpdates = oldAUU;
        }

        public void Update()
        {
            item.Update();
        }

        public Belvovan.SPObjects.IxcRoleAssignment GetAssignmentByPrincipal(Belvovan.SPObjects.IxcPrincipal principalToFind)
        {
            // Principal resolution is outside the try, so its failures reach the caller; a failed
            // lookup on this item's assignments becomes null.
            SPPrincipal principal = CPWeb.GetPrincipal(principalToFind);
            SPRoleAssignment sra;
            try
            {
                sra = this.item.RoleAssignments.GetAssignmentByPrincipal(principal);
            }
            catch (Exception)
            {
                sra = null;
            }
            if (sra != null)
            {
                return new CPRoleAssignment(sra);
            }
            return null;
        }

        public void AddRoleAssignment(Belvovan.SPObjects.IxcPrincipal iPrincipal, Belvovan.SPObjects.IxcRoleDefinition iRoleDefinition)
        {
            // Goes through the cached RoleAssignments wrapper, creating it if needed.
            CPWeb.AddRoleAssignment(iPrincipal, iRoleDefinition, RoleAssignments);
        }

        public string DisplayName
        {
            get
            {
                return item.DisplayName;
            }
        }

        #endregion

        #region Added due to Pst1.4 items

        public string GetParentFolderPath()
        {
            // Delegates to SPAccessC, passing this wrapper rather than the raw item.
            return SPAccessC.GetParentFolderPath(this);
        }

        public void DeleteObject()
        {
            // Deletes the item in SharePoint at once; no Update call follows.
            item.Delete();
        }

        #endregion

        // Gets or sets the value of the specified field in the SPListItem object by referencing the field name.
        object IxcCPListItem.this[string fieldName]
        {
            get
            {
                return item[fieldName];
            }
            set
            {
                item[fieldName] = value;
            }
        }

        public Belvovan.SPObjects.IxcCPAttachmentCollection Attachments
        {
            get
            {
                // A new attachment wrapper is built on every read; it is not cached like Fields.
                return new CPAttachmentCollection(item.Attachments);
            }
        }

        public DateTime TimeLastModifiedOrMinimum
        {
            get
            {
                // An empty Modified value gives DateTime.MinValue, so callers can compare dates
                // without a null check. A non-null value must be a DateTime, or the cast throws.
                if (this.GetFieldValue("Modified") == null)
                {
                    return DateTime.MinValue;
                }
                return (DateTime)this.GetFieldValue("Modified");
            }
        }

        public object GetTaxonomyFieldValue(string internalFieldName)
        {
            // Returns a single-value wrapper, a collection wrapper, or null for an empty or
            // non-taxonomy value, so callers must check the type of the returned object.
            object fieldValue = GetFieldValue(internalFieldName);
            if (fieldValue == null)
            {
                return null;
            }
            TaxonomyFieldValue tfv = fieldValue as TaxonomyFieldValue;
            if (tfv != null)
            {
                return new CPTaxonomyFieldValue(tfv);
            }
            TaxonomyFieldValueCollection tfvc = fieldValue as TaxonomyFieldValueCollection;
            if (tfvc != null)
            {
                return new CPTaxonomyFieldValueCollection(tfvc);
            }
            return null;
        }

        public SPWorkflowCollection Workflows
        {
            // The raw SharePoint workflow collection, not wrapped.
            get { return item.Workflows; }
        }
    }
}
