/*
 * Wraps a SharePoint client object model list item behind the IxcCPListItem interface, translating
 * each member into client-side Load and ExecuteQuery calls. Most property getters check whether
 * the needed property is already loaded and only then make a server round trip, so the first read
 * of a property may block on the network while later reads use the loaded value. Writes such as
 * field updates, role inheritance changes and deletion are sent to the server at once. Related
 * wrappers for the parent list, folder, file and role assignments are built on first use and kept
 * in fields, so later calls return the same instances.
 */
namespace Belvovan.SPAccessCore.ClientOM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Belvovan.SPObjects;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;
    using Microsoft.SharePoint.Workflow;

    using FieldType = Microsoft.SharePoint.Client.FieldType;

    /// <summary>
    /// <inheritdoc cref="IxcCPListItem" />
    /// </summary>
    [System.Security.Permissions.PermissionSet(
        System.Security.Permissions.SecurityAction.Demand,
        Name = "FullTrust")]
    public class CPListItemClient : IxcCPListItem
    {
        #region Fields

        /// <summary>
        /// The wrapped client object; loads go through its own Context, while writes go through the
        /// stored context.
        /// </summary>
        private ListItem item;
        /// <summary>
        /// Set by the first constructor, or left null by the folder constructor and then built
        /// lazily by ParentList.
        /// </summary>
        private CPListClient parentList;
        private ClientContext context;
        /// <summary>
        /// Set by the folder constructor, or built lazily by Folder from the item's parent list.
        /// </summary>
        private IxcCPFolder folder;
        /// <summary>
        /// Built on the first File read and reused afterwards.
        /// </summary>
        private IxcCPFile file;
        /// <summary>
        /// Built on the first RoleAssignments read and reused afterwards.
        /// </summary>
        public CPRoleAssignmentCollectionClient cachedRoleAssignments;
        private IxcCPFieldCollection fields;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CPListItemClient"/> class.
        /// </summary>
        /// <param name="context">Context of Client SharePoint</param>
        /// <param name="item">Sharepoint Object to wrap up</param>
        /// <param name="loadItemProp">If true, Specify loading Item Properties</param>
        /// <param name="parentList">reference to Parent List</param>
        public CPListItemClient(
            ClientContext context,
            ListItem item,
            bool loadItemProp,
            CPListClient parentList)
        {
            this.context = context;
            this.item = item;
            // LoadItem runs ExecuteQuery, so passing true costs a server round trip during
            // construction.
            if (loadItemProp)
            {
                LoadItem(item);
            }

            // A null here is allowed; ParentList then builds the wrapper from the item when it is
            // first needed.
            this.parentList = parentList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CPListItemClient"/> class.
        /// </summary>
        /// <param name="context">Context of Client SharePoint</param>
        /// <param name="item">Sharepoint Object to wrap up</param>
        /// <param name="loadItemProp">If true, Specify loading Item Properties</param>
        /// <param name="folder">reference to Parent Folder</param>
        public CPListItemClient(ClientContext context, ListItem item, bool loadItemProp, IxcCPFolder folder)
            : this(context, item, loadItemProp, (CPListClient)null)
        {
            // The chained constructor runs first with a null parent list, so this wrapper starts
            // with a folder but no list.
            this.folder = folder;
        }

        #endregion

        /// <summary>
        /// Gets list item value from current item properties
        /// </summary>
        /// <returns>current Sharepoint Object</returns>
        public ListItem GetItem() => item;

        /// <summary>
        /// Loads the properties for list item.
        /// </summary>
        /// <param name="item">The item.</param>
        public static void LoadItem(ListItem item)
        {
            // Load(item) fetches the default scalar properties, and the later Load calls add the
            // named ones, including the FileRef value that Url reads. All of them go out in the
            // single ExecuteQuery below.
            item.Context.Load(item);
            item.Context.Load(item, i => i.DisplayName);
            item.Context.Load(item, i => i.HasUniqueRoleAssignments);
            item.Context.Load(item, i => i["FileRef"]);
            item.Context.Load(item, i => i.Id);
            item.Context.ExecuteQuery();
        }

        #region Public Properties

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Name" />
        /// </summary>
        public string Name
        {
            get
            {
                // IsObjectPropertyInstantiated avoids a repeat round trip when LoadItem or an
                // earlier read has already brought DisplayName.
                if (!item.IsObjectPropertyInstantiated("DisplayName"))
                {
                    item.Context.Load(item, i => i.DisplayName);
                    item.Context.ExecuteQuery();
                }

                // Name and Title both return DisplayName through the same lazy load, so they
                // always give the same value.
                return item.DisplayName;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Id" />
        /// </summary>
        public int Id
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("Id"))
                {
                    item.Context.Load(item, i => i.Id);
                    item.Context.ExecuteQuery();
                }

                return item.Id;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Title" />
        /// </summary>
        public string Title
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("DisplayName"))
                {
                    item.Context.Load(item, i => i.DisplayName);
                    item.Context.ExecuteQuery();
                }

                return item.DisplayName;
            }
        }

        /// <summary>
        /// Gets taxonomy field value as IxcCPTaxonomyFieldValue for taxonomy field
        /// </summary>
        /// <param name="guid"> Id of value</param>
        /// <returns>IxcCPTaxonomyFieldValue</returns>
        public IxcCPTaxonomyFieldValue this[Guid guid]
        {
            get
            {
                // The field values (when not yet loaded) and the field's internal name are fetched
                // in one request.
                if (!item.IsObjectPropertyInstantiated("FieldValues"))
                    item.Context.Load(item, i => i.FieldValues);
                // GetById only builds a request path; the field's internal name becomes readable
                // after the ExecuteQuery below, which also sends the FieldValues load if one was
                // queued.
                Field field = item.ParentList.Fields.GetById(guid);
                item.Context.Load(field, f => f.InternalName);
                item.Context.ExecuteQuery();

                // FieldValues is keyed by internal name, so the GUID is turned into that name
                // first. If no key matches, FirstOrDefault gives null. If the value is not a
                // TaxonomyFieldValue, the `as` cast passes null into the wrapper.
                return
                    item.FieldValues.Where(value => value.Key.Equals(field.InternalName))
                        .Select(value => new CPTaxonomyFieldValueClient(value.Value as TaxonomyFieldValue))
                        .FirstOrDefault();
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.ContentType" />
        /// </summary>
        public IxcCPContentType ContentType
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("ContentType"))
                {
                    item.Context.Load(item, i => i.ContentType);
                    item.Context.ExecuteQuery();
                }

                // A new wrapper is built on each read; only the loaded client content type is
                // shared.
                return new CPContentTypeClient(context, item.ContentType);
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.HasUniqueRoleAssignments" />
        /// </summary>
        public bool HasUniqueRoleAssignments
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("HasUniqueRoleAssignments"))
                {
                    item.Context.Load(item, i => i.HasUniqueRoleAssignments);
                    item.Context.ExecuteQuery();
                }

                // The value is loaded once and then kept on the client object, so a change made on
                // the server after that is not seen here.
                return item.HasUniqueRoleAssignments;
            }

            set
            {
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.WrappedObject" />
        /// </summary>
        public object WrappedObject => item;

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Url" />
        /// </summary>
        public string Url => item["FileRef"] as string;

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.FileSystemObjectType" />
        /// </summary>
        public SPFileSystemObjectType FileSystemObjectType
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("FileSystemObjectType"))
                {
                    item.Context.Load(item, i => i.FileSystemObjectType);
                    item.Context.ExecuteQuery();
                }

                // The client enum value becomes the server SPFileSystemObjectType by name, so a
                // client value of File gives SPFileSystemObjectType.File. A name missing from the
                // server enum makes Enum.Parse throw ArgumentException.
                return (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), item.FileSystemObjectType.ToString());
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.FileSystemObjectTypeAsString" />
        /// </summary>
        public string FileSystemObjectTypeAsString
        {
            get
            {
                if (!item.IsObjectPropertyInstantiated("FileSystemObjectType"))
                {
                    item.Context.Load(item, i => i.FileSystemObjectType);
                    item.Context.ExecuteQuery();
                }

                return item.FileSystemObjectType.ToString();
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.ParentList" />
        /// </summary>
        public IxcCPList ParentList
        {
            get
            {
                // The wrapper is cached, so the Load below runs at most once for this instance,
                // even though the item's ParentList object is shared.
                if (this.parentList == null)
                {
                    if (!item.IsObjectPropertyInstantiated("ParentList"))
                    {
                        item.Context.Load(item, i => i.ParentList);
                        item.Context.ExecuteQuery();
                    }

                    this.parentList = new CPListClient(context, item.ParentList);
                }

                return this.parentList;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.GetParentWeb" />
        /// </summary>
        public IxcCPWeb GetParentWeb() => this.ParentList.ParentWeb;

        /// <summary>
        /// Checks the current user's effective permissions on the item against every bit set in the
        /// mask. The answer is true only when each requested permission is held.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            // EffectiveBasePermissions is a value property, so IsPropertyAvailable is the check
            // that says whether it was already loaded.
            if (!item.IsPropertyAvailable("EffectiveBasePermissions"))
            {
                item.Context.Load(item, i => i.EffectiveBasePermissions);
                item.Context.ExecuteQuery();
            }

            BasePermissions effective = item.EffectiveBasePermissions;
            ulong mask = (ulong)permissionMask;
            // Bit n of the mask is checked as PermissionKind n + 1. For example, a mask of 5 has
            // bits 0 and 2 set, so kinds 1 and 3 must both be held. A mask of 0 checks nothing and
            // returns true.
            for (int bit = 0; bit < 64; bit++)
            {
                if ((mask & (1UL << bit)) != 0 && !effective.Has((PermissionKind)(bit + 1)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the server for a given user's effective permissions on this item by login name,
        /// then compares them with the mask.
        /// </summary>
        public bool DoesUserHavePermissions(IxcCPUser user, SPBasePermissions permissionMask)
        {
            // The ClientResult holds no value until the ExecuteQuery below runs, so Value must not
            // be read before it.
            ClientResult<BasePermissions> userPermissions = item.GetUserEffectivePermissions(user.Login);
            item.Context.ExecuteQuery();
            return CPWebClient.HasMask(userPermissions.Value, permissionMask);
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.RoleAssignments" />
        /// </summary>
        public IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (this.cachedRoleAssignments == null)
                {
                    // The parent web is cast to CPWebClient, so a web wrapper of any other type
                    // makes this getter throw InvalidCastException.
                    this.cachedRoleAssignments = new CPRoleAssignmentCollectionClient(
                        item.RoleAssignments,
                        this,
                        (CPWebClient)this.GetParentWeb());
                }

                return this.cachedRoleAssignments;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Fields" />
        /// </summary>
        public IxcCPFieldCollection Fields
        {
            get
            {
                // Any failure while reading the parent list's fields is swallowed, and the getter
                // then returns null.
                try
                {
                    List list = item.ParentList;
                    if (list.IsObjectPropertyInstantiated("Fields"))
                    {
                        list.Context.Load(list, l => l.Fields);
                        list.Context.ExecuteQuery();
                    }

                    // A new collection wrapper is built on each read over the list's client Fields
                    // collection.
                    return new CPFieldCollectionClient(list.Fields);


                }
                catch
                {
                    return null;
                }
            }

            set
            {
                this.fields = value;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Folder" />
        /// </summary>
        public IxcCPFolder Folder
        {
            get
            {
                if (this.folder == null)
                {
                    if (!item.IsObjectPropertyInstantiated("ParentList"))
                    {
                        item.Context.Load(item, i => i.ParentList);
                        item.Context.ExecuteQuery();
                    }

                    // The folder wrapper receives the parent list and this item, so ParentList
                    // needs to be loaded before it is built.
                    this.folder = new CPFolderClient(context, item.ParentList,this);
                }

                return this.folder;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.File" />
        /// </summary>
        public IxcCPFile File
        {
            get
            {
                if (this.file == null)
                {
                    if (!item.IsObjectPropertyInstantiated("File"))
                    {
                        item.Context.Load(item, i => i.File);
                        item.Context.ExecuteQuery();
                    }

                    // The wrapper is cached, so the File load runs at most once per instance.
                    this.file = new CPFileClient(item.File);
                }

                return this.file;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.VersionCount" />
        /// </summary>
        public int VersionCount
        {
            get
            {
                try
                {
                    // _UIVersionString is parsed as a decimal and truncated, so "3.0" gives 3 and
                    // "2.5" gives 2. A missing key, a null value, unloaded FieldValues or text
                    // that will not parse all fall into the catch and give 0.
                    return decimal.ToInt32(decimal.Parse(item.FieldValues["_UIVersionString"] as string));
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.SystemUpdate(bool)" />
        /// </summary>
        public void SystemUpdate(bool icrementListItemVersion)
        {
            // This client wrapper always throws here.
            throw new NotSupportedException();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.SetFieldValue(System.String,System.Object)" />
        /// </summary>
        public void SetFieldValue(string fieldName, object value)
        {
            // The value is staged, Update is queued and ExecuteQuery sends both at once, so each
            // call to this method is one round trip.
            item[fieldName] = value;
            item.Update();

            context.ExecuteQuery();
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.GetFieldValue(System.String)" />
        /// </summary>
        public object GetFieldValue(string fieldName)
        {

            // The name passed in is checked as an object property; when that check is false, the
            // field value is requested through the indexer and loaded with one ExecuteQuery.
            if (!item.IsObjectPropertyInstantiated(fieldName))
            {
                item.Context.Load(item, i => i[fieldName]);
                item.Context.ExecuteQuery();
            }

            return item[fieldName];
        }

        object IxcCPListItem.this[string fieldName]
        {
            get { return GetFieldValue(fieldName); }
            // The setter only stages the value on the client object; nothing reaches the server
            // until Update or another call that runs ExecuteQuery.
            set { item[fieldName] = value; }
        }

        #endregion

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Author" />
        /// </summary>
        public string Author
        {
            get
            {
                try
                {
                    // Author is a user field, so the display text comes from
                    // FieldUserValue.LookupValue. A value of another type, a null value or any
                    // exception gives an empty string.
                    return (GetFieldValue("Author") as FieldUserValue)?.LookupValue ?? string.Empty;
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Editor" />
        /// </summary>
        public string Editor
        {
            get
            {
                try
                {
                    // Same as Author but reads the Editor field: the last modifier's lookup text,
                    // or an empty string.
                    return (GetFieldValue("Editor") as FieldUserValue)?.LookupValue ?? string.Empty;
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.GetValueAsString(string)" />
        /// </summary>
        public string GetValueAsString(string fieldName)
        {
            object field = GetFieldValue(fieldName);
            // A null field value gives null, not an empty string; any other value uses its own
            // ToString.
            return field?.ToString();
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.ResetRoleInheritance" />
        /// </summary>
        public void ResetRoleInheritance()
        {
            this.item.ResetRoleInheritance();
            // Inheritance is reset on the server right away.
            context.ExecuteQuery();
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.BreakRoleInheritance(bool)" />
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            // Keeps child scopes as they are, because clearSubscopes is passed as false.
            this.BreakRoleInheritance(copyRoleAssignments, false);
        }

        /// <summary>
        /// <inheritdoc
        ///     cref="Belvovan.SPObjects.IxcSecurableObject.BreakRoleInheritance(System.Boolean,System.Boolean)" />
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // Both flags pass straight to the client call, and the change is sent at once.
            this.item.BreakRoleInheritance(copyRoleAssignments, clearSubscopes);
            this.context.ExecuteQuery();
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Update" />
        /// </summary>
        public void Update()
        {
            // Sends any values staged through the indexer setter, together with anything else
            // queued on the context.
            this.item.Update();
            context.ExecuteQuery();
        }

        /// <summary>
        /// <inheritdoc cref="System.Object.ToString" />
        /// </summary>
        public override string ToString() => this.Title;

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.GetAssignmentByPrincipal" />
        /// </summary>
        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            // GetByPrincipalId only builds a request. Whether the assignment exists is decided by
            // CPWebClient.IsItValidRoleAssignment, and this method returns null when that check
            // fails.
            RoleAssignment assignment = this.item.RoleAssignments.GetByPrincipalId(principalToFind.ID);

            if (!CPWebClient.IsItValidRoleAssignment(assignment, this.context))
            {
                return null;
            }

            return new CPRoleAssignmentClient(assignment, (CPWebClient)this.GetParentWeb());
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcSecurableObject.AddRoleAssignment" />
        /// </summary>
        public void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition)
        {
            // RoleAssignments is passed so the cached collection wrapper is the one the helper
            // works with; it is created on first use if needed.
            SPAccessClientC.AddRoleAssignment(this.context, principal, roleDefinition, this.RoleAssignments);
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.DisplayName" />
        /// </summary>
        public string DisplayName => this.Title;

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.GetParentFolderPath" />
        /// </summary>
        public string GetParentFolderPath() => SPAccessC.GetParentFolderPath(this);

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.DeleteObject" />
        /// </summary>
        public void DeleteObject()
        {
            // The delete is queued and sent at once.
            this.item.DeleteObject();
            this.context.ExecuteQuery();
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Attachments" />
        /// </summary>
        public IxcCPAttachmentCollection Attachments
        {
            get
            {
                // AttachmentFiles is loaded once per client object; later reads reuse the loaded
                // collection in a new wrapper.
                if (!this.item.IsObjectPropertyInstantiated("AttachmentFiles"))
                {
                    this.item.Context.Load(this.item, i => i.AttachmentFiles);
                    this.item.Context.ExecuteQuery();
                }

                return new CPAttachmentCollectionClient(this.item.AttachmentFiles);
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.TimeLastModifiedOrMinimum" />
        /// </summary>
        public DateTime TimeLastModifiedOrMinimum
        {
            get
            {
                // GetFieldValue may make a round trip if the Modified value is not yet loaded.
                object mod = this.GetFieldValue("Modified");
                if (mod == null)
                {
                    return DateTime.MinValue;
                }

                // The date goes through its string form and is parsed back with current culture
                // rules. If parsing fails, TryParse leaves lastModified at its default,
                // DateTime.MinValue, so failure and a null value give the same result.
                DateTime.TryParse(mod.ToString(), out DateTime lastModified);
                return lastModified;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.GetTaxonomyFieldValue" />
        /// </summary>
        public object GetTaxonomyFieldValue(string internalFieldName)
        {
            // Tries the value first as a single taxonomy term, then as a term collection, and
            // returns the first wrapper that can be built. Otherwise it returns null.
            try
            {
                object prop = this.GetFieldValue(internalFieldName);
                if (prop == null)
                {
                    return null;
                }

                try
                {
                    // When prop is not a TaxonomyFieldValue, the explicit cast throws, the inner
                    // catch takes it, and the collection attempt runs next.
                    if (!(prop is TaxonomyFieldValue value))
                    {
                        value = (TaxonomyFieldValue)prop;
                    }

                    if (value != null)
                    {
                        return new CPTaxonomyFieldValueClient(value);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (!(prop is TaxonomyFieldValueCollection collection))
                    {
                        // CastTo needs a ClientObject, so a value of another type makes the cast
                        // throw. That exception is swallowed and the method returns null.
                        collection = this.context.CastTo<TaxonomyFieldValueCollection>((ClientObject)prop);
                    }

                    if (collection != null)
                    {
                        return new CPTaxonomyFieldValueCollectionClient(collection);
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListItem.Workflows" />
        /// </summary>
        public SPWorkflowCollection Workflows => throw new NotSupportedException();
    }
}
