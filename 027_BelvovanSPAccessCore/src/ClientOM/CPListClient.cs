/*
 * Wraps a SharePoint client object model list and its ClientContext behind the IxcCPList
 * interface, so callers read list settings, items, folders, views and permissions without building
 * client queries themselves. Most getters check whether a property has been loaded and, if not,
 * load it in its own server round trip through EnsureProperty and the shared expressions in
 * Property. Item retrieval builds CAML queries, runs them, and wraps the results in
 * CPListItemCollectionClient, and GetDataTable flattens such a collection into a DataTable.
 * Property setters change only the client-side list until Update sends them, while permission and
 * inheritance calls execute at once. The list, its context, the cached fields and content types,
 * and the ProcessOnlyItemsWithUniquePermissions flag are shared by all members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Data;
using System.Security.Permissions;
using Microsoft.SharePoint.Client.Utilities;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Linq.Expressions;
using tax = Microsoft.SharePoint.Client.Taxonomy;
using Belvovan.SPObjects;
using Belvovan.CPCommon;
using System.Diagnostics;
using System.Globalization;

namespace Belvovan.SPAccessCore.ClientOM
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class CPListClient : CPBaseObject<List>, IxcCPList, IxcSecurableObject, IxcCPClientObject<List>
    {
        /// <summary>
        /// The wrapped client list; every server request made by this class goes through its
        /// context.
        /// </summary>
        protected Microsoft.SharePoint.Client.List list;
        /// <summary>
        /// Taken from list.Context in the constructor, so a list whose context is not a
        /// ClientContext fails with InvalidCastException there.
        /// </summary>
        private ClientContext context;
        /// <summary>
        /// Filled on the first read of Fields and reused afterwards, so fields added on the server
        /// later are not seen through this wrapper.
        /// </summary>
        private CPFieldCollectionClient fields;
        private CPListItemCollectionClient folders;
        /// <summary>
        /// Filled on the first read of ContentTypes and then reused without refreshing.
        /// </summary>
        private CPContentTypeCollectionClient contentTypes;
        /// <summary>
        /// Guid.Empty until a caller sets it; RootFolder copies it into each folder wrapper it
        /// builds.
        /// </summary>
        public Guid parentWebId = Guid.Empty;
        /// <summary>
        /// Backing field of XMLfolders.
        /// </summary>
        private string listFolders;
        /// <summary>
        /// When a caller sets this, RoleAssignments returns it instead of building a new collection
        /// wrapper.
        /// </summary>
        public CPRoleAssignmentCollectionClient cachedRoleAssignments;

        /// <summary>
        /// The context is taken from list.Context, as in the other constructor, and the list's
        /// basic properties are always loaded in one round trip.
        /// </summary>
        public CPListClient(ClientContext context, List list)
            : this(list, true)
        {
        }

        /// <summary>
        /// With loadList false no request is made, so getters that read the list directly without
        /// ensuring the property (ItemCount, Hidden, ID, ImageUrl) need the caller to load those
        /// values first, or CSOM throws because the property is not initialized.
        /// </summary>
        public CPListClient(List list, bool loadList)
        {
            this.list = list;
            this.context = (ClientContext)list.Context;
            if (loadList)
                LoadList(context, list);
        }

        #region Interface Implementation

        public override List GetSharePointObject() { return list; }

        public ClientContext GetContext() { return context; }

        public List GetList() { return list; }

        /// <summary>
        /// BaseType ensures itself, so the first call may cost a round trip.
        /// </summary>
        public virtual bool isLibrary()
        {
            return BaseType == SPBaseType.DocumentLibrary;
        }

        /// <summary>
        /// A new web wrapper is built on each call.
        /// </summary>
        public virtual IxcCPWeb GetParentWeb() { return new CPWebClient(this.context.Site, this.list.ParentWeb); }
        /// <summary>
        /// Read by GetItems; GetItemsWithUniquePermissions sets it only for the duration of its own
        /// GetItems call.
        /// </summary>
        public bool ProcessOnlyItemsWithUniquePermissions
        {
            get;
            set;
        }

        /// <summary>
        /// The count loaded by LoadList; it is not refreshed on later reads.
        /// </summary>
        public virtual int ItemCount
        {
            get { return list.ItemCount; }
        }

        public virtual string Title
        {
            get
            {
                // Loads only when the title has never been loaded, so a rename made on the server
                // afterwards is not seen here.
                if (!list.IsObjectPropertyInstantiated("Title"))
                {
                    this.list.Context.Load(list, l => l.Title);
                    this.list.Context.ExecuteQuery();
                }
                return this.list.Title;
            }
            // Changes only the client-side value; the server sees it after Update.
            set { list.Title = value; }
        }

        public virtual string DefaultDisplayFormUrl
        {
            get
            {
                // Same load-once pattern as Title: one round trip on first read, none afterwards.
                if (!list.IsObjectPropertyInstantiated("DefaultDisplayFormUrl"))
                {
                    this.list.Context.Load<List>(this.list, l => l.DefaultDisplayFormUrl);
                    this.list.Context.ExecuteQuery();
                }
                return this.list.DefaultDisplayFormUrl;
            }
        }

        public virtual string Description
        {
            get
            {
                EnsureProperty("Description", Property.Description);
                return list.Description;
            }
            set { list.Description = value; }
        }

        public virtual bool HasUniqueRoleAssignments
        {
            get
            {
                // Loads on every read, even when the value is already present, so each read costs
                // a round trip and reflects the current server state after inheritance is broken
                // or reset.
                this.context.Load(list, Property.HasUniqueRoleAssignments);
                this.context.ExecuteQuery();

                return this.list.HasUniqueRoleAssignments;
            }
            set
            {
            }
        }

        public virtual bool Hidden { get { return list.Hidden; } }

        public virtual string ImageUrl
        {
            get { return list.ImageUrl; }
            set { throw new NotImplementedException(); }
        }

        public virtual string DefaultViewUrl
        {
            get
            {
                // DefaultViewUrl is among LoadList's properties, so this load only runs when the
                // list was built without loading.
                if (!list.IsPropertyAvailable("DefaultViewUrl"))
                {
                    this.context.Load(list, l => l.DefaultViewUrl);
                    this.context.ExecuteQuery();
                }
                return list.DefaultViewUrl;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual Guid ID
        {
            get { return list.Id; }
            set { throw new NotImplementedException(); }
        }

        public IxcCPFolder RootFolder
        {
            get
            {
                // A new folder wrapper is built on every read and given the current parentWebId.
                return new CPFolderClient(context, list.RootFolder, list) { parentWebId = parentWebId };
            }
        }

        /// <summary>
        /// True when MultipleDataList is set and the raw BaseTemplate value is not 202;
        /// MultipleDataList may cost a round trip, while list.BaseTemplate is read as already
        /// loaded.
        /// </summary>
        public bool AddFolder1()
        {
            return MultipleDataList && list.BaseTemplate != 202;
        }

        public IxcCPView GetDefaultView()
        {
            // The filter runs on the server and Include loads only the DefaultView flag of each
            // view; when no view matches, FirstOrDefault yields null and that null is handed to
            // CPViewClient.
            var views = this.context.LoadQuery(list.Views.Include(v => v.DefaultView).Where(x => x.DefaultView == true));
            this.context.ExecuteQuery();

            // Only 1 view can be default
            return new CPViewClient(views.FirstOrDefault());
        }

        public IxcCPView GetView(Guid Id)
        {
            // No request is made here; list.GetView returns a client proxy whose properties load
            // only when a later query asks for them.
            return new CPViewClient(list.GetView(Id));
        }

        public IxcCPListItemCollection GetItemsWithUniquePermissions()
        {
            // An empty query wrapper is passed so that GetItems applies no filter of its own
            // beyond the unique-permission step.
            IxcCPQuery query = new CPQueryClient();
            ProcessOnlyItemsWithUniquePermissions = true;
            IxcCPListItemCollection items = this.GetItems(query);
            // If GetItems throws, this reset is skipped and the flag stays true for later GetItems
            // calls.
            ProcessOnlyItemsWithUniquePermissions = false;
            return items;
        }

        public IxcCPListItemCollection GetItems(IxcCPQuery query, string viewName)
        {
            // Ignore the View
            return GetItems(query);
        }

        public IxcCPListItem GetItemById(int id)
        {
            // No round trip here; the item is loaded, if at all, by the CPListItemClient
            // constructor it is passed to.
            Microsoft.SharePoint.Client.ListItem item = list.GetItemById(id);
            return new CPListItemClient(context, item, true, this);
        }
        public IxcCPFieldCollection Fields
        {
            get
            {
                if (fields == null)
                {
                    // Fields is loaded once before the collection wrapper is built, so the wrapper
                    // sees the loaded field list.
                    EnsureProperty("Fields", l => l.Fields);
                    fields = new CPFieldCollectionClient(list.Fields);
                }
                return fields;

            }
        }

        public virtual SPListTemplateType BaseTemplate
        {
            get
            {
                EnsureProperty("BaseTemplate", l => l.BaseTemplate );
                // The client value is cast to the server-side enum by its number.
                return (SPListTemplateType)list.BaseTemplate;
            }
        }

        /// <summary>
        /// Casts the client base type to the server-side SPBaseType by numeric value; the setter is
        /// not supported.
        /// </summary>
        public virtual SPBaseType BaseType { get { EnsureProperty("BaseType", Property.BaseType); return (SPBaseType)list.BaseType; } set { throw new NotImplementedException(); } }

        public bool MultipleDataList
        {
            get
            {
                EnsureProperty("MultipleDataList", l => l.MultipleDataList);
                return list.MultipleDataList;
            }
            set { list.MultipleDataList = value; }
        }

        public DataTable GetDataTable(IxcCPListItemCollection items)
        {
            // On null or empty input the table is returned with no columns at all, not even
            // DocIcon.
            DataTable data = new DataTable();
            if (items == null || items.Count == 0)
            {
                return data;
            }

            // Add all the columns to the table first
            IxcCPListItem firstItem = items[0];

            // Columns come only from the first item's field names, so a field present only on
            // later items gets no column.
            Microsoft.SharePoint.Client.ListItem item = ((CPListItemClient)firstItem).GetItem();
            CPListItemClient.LoadItem(item);
            foreach (string fieldName in item.FieldValues.Keys)
            {
                data.Columns.Add(fieldName);
            }

            foreach (IxcCPListItem itemin in items)
            {
                // Each item must be a CPListItemClient; any other implementation of the interface
                // makes this cast throw InvalidCastException.
                Microsoft.SharePoint.Client.ListItem clientItem = ((CPListItemClient)itemin).GetItem();
                CPListItemClient.LoadItem(clientItem);
                // A blank row is appended first and then filled by position, with Rows.Count - 1
                // always pointing at it.
                data.Rows.Add(data.NewRow());
                for (int columnNumber = 0; columnNumber < data.Columns.Count; columnNumber++)
                {
                    object valueObject = clientItem[data.Columns[columnNumber].ColumnName];
                    object cellValue = null;

                    if (valueObject != null)
                    {
                        // The switch compares only the simple type name, so any value type with
                        // one of these names takes that branch.
                        switch (valueObject.GetType().Name)
                        {
                            // User and lookup values are reduced to their display text; the id
                            // part is dropped.
                            case "FieldUserValue":
                                FieldUserValue fuv = valueObject as FieldUserValue;
                                if (fuv != null) cellValue = fuv.LookupValue;
                                break;
                            case "FieldLookupValue":
                                FieldLookupValue flv = valueObject as FieldLookupValue;
                                if (flv != null) cellValue = flv.LookupValue;
                                break;
                            case "FieldUrlValue":
                                // For URL values only the address is kept; the description is
                                // dropped.
                                FieldUrlValue furlv = valueObject as FieldUrlValue;
                                if (furlv != null) cellValue = furlv.Url;
                                break;
                            case "File":
                                {
                                    cellValue = itemin.Title;
                                }
                                break;
                            case "DateTime":
                                {
                                    // Formats the date on the server in the web's regional
                                    // settings; with the locale id it costs one round trip per
                                    // date cell, so 10 items with 2 date fields make 20 requests.
                                    ClientResult<string> dateTimeConverstation = Utility.FormatDateTime(context, context.Web, (DateTime)valueObject, DateTimeFormat.DateTime);
                                    context.Load(context.Web.RegionalSettings, r => r.LocaleId);
                                    context.ExecuteQuery();
                                    // The formatted text is parsed back with the web's regional locale id
                                    // as the culture, so the cell holds a DateTime in web local
                                    // time. If the server's format does not parse under that
                                    // culture, Convert.ToDateTime throws and the export stops.
                                    cellValue = Convert.ToDateTime(dateTimeConverstation.Value, new CultureInfo((int)context.Web.RegionalSettings.LocaleId));
                                }
                                break;
                            default:
                                // All other values, strings and numbers included, go into the cell
                                // as they are.
                                cellValue = valueObject;
                                break;

                        }
                    }
                    data.Rows[data.Rows.Count - 1][columnNumber] = cellValue;
                }
            }

            // Rename Name column to conform to the ListItemCollection.

            if (data.Columns.Contains("FileLeafRef"))
            {
                // The renames run after all rows are filled, so cell values stay in their columns
                // by position.
                data.Columns["FileLeafRef"].ColumnName = "Name";
            }
            if (data.Columns.Contains("Editor"))
            {
                data.Columns["Editor"].ColumnName = "Modified_By";
            }
            if (data.Columns.Contains("Author"))
            {
                data.Columns["Author"].ColumnName = "Created_By";
            }

            // DocIcon is added last as an empty column, so every row holds null there. It is added
            // only if no DocIcon column already exists from the item fields.
            if (!data.Columns.Contains("DocIcon"))
                data.Columns.Add("DocIcon");
            return data;
        }

        public IxcCPContentTypeCollection ContentTypes
        {
            get
            {
                if (contentTypes == null)
                {
                    EnsureProperty("ContentTypes", Property.ContentTypes);
                    // Loaded once before the wrapper is built; later reads reuse the same wrapper.
                    contentTypes = new CPContentTypeCollectionClient(context, list.ContentTypes);
                }
                return contentTypes;
            }
        }

        /// <summary>
        /// These getters read the list directly and are not in LoadList's set, so the caller must
        /// load them first, for example through InitializeProperties; setters wait for Update.
        /// </summary>
        public bool EnableAttachments { get { return list.EnableAttachments; } set { list.EnableAttachments = value; } }

        public bool EnableModeration { get { return list.EnableModeration; } set { list.EnableModeration = value; } }

        public bool EnableMinorVersions { get { return list.EnableMinorVersions; } set { list.EnableMinorVersions = value; } }

        public virtual bool EnableVersioning { get { return list.EnableVersioning; } set { list.EnableVersioning = value; } }

        public int MajorVersionLimit { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public int MajorWithMinorVersionsLimit { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        /// <summary>
        /// Converts between the server and client DraftVisibilityType enums by numeric value in
        /// both directions.
        /// </summary>
        public Microsoft.SharePoint.DraftVisibilityType DraftVersionVisibility { get { return (Microsoft.SharePoint.DraftVisibilityType)list.DraftVersionVisibility; } set { list.DraftVersionVisibility = (Microsoft.SharePoint.Client.DraftVisibilityType)value; } }

        public int ReadSecurity { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public int WriteSecurity { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public bool OnQuickLaunch { get { return list.OnQuickLaunch; } set { list.OnQuickLaunch = value; } }

        public bool ForceCheckout
        {
            get
            {
                // Ensured on read, so it works even when LoadList did not include it.
                EnsureProperty("ForceCheckout", Property.ForceCheckout);
                return list.ForceCheckout;
            }
            set { list.ForceCheckout = value; }
        }

        /// <summary>
        /// Like EnableAttachments, these values must be loaded by the caller before reading and are
        /// sent only by Update.
        /// </summary>
        public bool ContentTypesEnabled { get { return list.ContentTypesEnabled; } set { list.ContentTypesEnabled = value; } }

        public bool EnableFolderCreation { get { return list.EnableFolderCreation; } set { list.EnableFolderCreation = value; } }

        public bool NoCrawl { get { return list.NoCrawl; } set { list.NoCrawl = value; } }

        public string ValidationFormula
        {
            get
            {
                // Ensured on read; the setter's value reaches the server on Update.
                EnsureProperty("ValidationFormula", Property.ValidationFormula);
                return list.ValidationFormula;
            }
            set { list.ValidationFormula = value; }
        }

        public string ValidationMessage
        {
            get
            {
                EnsureProperty("ValidationMessage", Property.ValidationMessage);
                return list.ValidationMessage;
            }
            set { list.ValidationMessage = value; }
        }

        public IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                // When cachedRoleAssignments is unset, a new collection wrapper is built on every read, so state
                // kept on one wrapper is not seen on the next read.
                if (this.cachedRoleAssignments == null)
                {
                    // The parent web wrapper is rebuilt for each collection through GetParentWeb
                    // and cast to CPWebClient.
                    return new CPRoleAssignmentCollectionClient(list.RoleAssignments, this, (CPWebClient)this.GetParentWeb());
                }
                else
                {
                    return this.cachedRoleAssignments;
                }

            }
        }
        #endregion

        /// <summary>
        /// Loads fourteen list properties in a single round trip; the getters that read without
        /// ensuring depend on this set.
        /// </summary>
        public static void LoadList(ClientContext context, List list)
        {
            context.Load(list,
                Property.HasUniqueRoleAssignments,
                Property.ImageUrl,
                Property.Hidden,
                Property.DefaultViewUrl,
                Property.RootFolder,
                Property.ItemCount,
                Property.Title,
                Property.Id,
                Property.BaseTemplate,
                Property.DocumentTemplateUrl,
                Property.ParentWebUrl,
                Property.Created,
                Property.Description,
                Property.MultipleDataList
                );
            context.ExecuteQuery();
        }

        public void GetFolderItems(IxcCPFolder folder, Action<IxcCPListItemCollection> callback)
        {
            // An empty query string leaves the CAML Query element empty, so every item in the
            // folder is passed on.
            GetFolderItems(folder, string.Empty, callback);
        }

        /// <summary>
        /// The items the query selects; while ProcessOnlyItemsWithUniquePermissions is set, only
        /// those with permissions of their own.
        /// </summary>
        public IxcCPListItemCollection GetItems(IxcCPQuery query)
        {
            // The first request loads only Id and HasUniqueRoleAssignments through Include, so
            // without the flag the returned items carry just those two values.
            ListItemCollection items = list.GetItems(((CPQueryClient)query).GetQuery());
            context.Load(items, c => c.Include(i => i.Id, i => i.HasUniqueRoleAssignments));
            context.ExecuteQuery();
            if (ProcessOnlyItemsWithUniquePermissions)
            {
                // Filtering is done on the client over the items already fetched.
                List<int> unique = items.Where(i => i.HasUniqueRoleAssignments).Select(i => i.Id).ToList();
                CamlQuery byId = new CamlQuery();
                // The second query matches the collected IDs at any folder depth; with IDs 3 and 7
                // it becomes an In element holding two Counter values. With no unique items it
                // matches ID 0, which no list item has, so the result is empty.
                byId.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where>" + (unique.Count == 0
                    ? "<Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Eq>"
                    : "<In><FieldRef Name=\"ID\" /><Values>" + string.Concat(unique.Select(id => "<Value Type=\"Counter\">" + id + "</Value>")) + "</Values></In>")
                    + "</Where></Query></View>";
                // This replaces the caller's result, so the items returned are the
                // unique-permission ones among those the caller's query selected, now loaded with
                // all their default fields.
                items = list.GetItems(byId);
                context.Load(items);
                context.ExecuteQuery();
            }
            return new CPListItemCollectionClient(context, items, this);
        }

        /// <summary>
        /// Hands the items of the folder (those the CAML query string selects, or all) to the
        /// callback, a page of LISTITEMSPERPAGE (default 100) at a time.
        /// </summary>
        public void GetFolderItems(IxcCPFolder folder, string queryString, Action<IxcCPListItemCollection> callback)
        {
            uint perPage = 0;
            // If the setting is missing or not a number, TryParse leaves perPage at 0 and the
            // RowLimit falls back to 100; "250" gives pages of 250.
            uint.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("LISTITEMSPERPAGE"), out perPage);
            CamlQuery query = new CamlQuery();
            // The folder URL scopes the query to that folder, and with no Scope attribute only its
            // direct contents are returned.
            query.FolderServerRelativeUrl = folder.URL;
            // queryString is placed as it is inside the Query element, so it must be a CAML
            // fragment such as a Where or OrderBy.
            query.ViewXml = "<View><Query>" + (queryString ?? string.Empty) + "</Query><RowLimit>" + (perPage > 0 ? perPage : 100) + "</RowLimit></View>";
            do
            {
                ListItemCollection items = list.GetItems(query);
                context.Load(items);
                context.ExecuteQuery();
                // Empty pages are not handed on, so for an empty folder the callback is never
                // called.
                if (items.Count > 0)
                    callback(new CPListItemCollectionClient(context, items, this));
                // The server returns a position while more rows remain and null after the last
                // page; with 250 items and 100 per page the callback gets 100, 100 and 50.
                query.ListItemCollectionPosition = items.ListItemCollectionPosition;
            } while (query.ListItemCollectionPosition != null);
        }

        public List<IxcCPView> GetViews()
        {
            // Loads the whole view collection once, then wraps each view.
            EnsureProperty("Views", Property.Views);
            return list.Views.Select(v => (IxcCPView)new CPViewClient(v)).ToList();
        }

        /// <summary>
        /// The folders of the list, at any depth.
        /// </summary>
        public IxcCPListItemCollection Folders
        {
            get
            {
                CamlQuery query = new CamlQuery();
                // FSObjType 1 selects folder items; the query has no RowLimit, and each read
                // queries the server again.
                query.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query></View>";
                ListItemCollection items = list.GetItems(query);
                context.Load(items);
                context.ExecuteQuery();
                return new CPListItemCollectionClient(context, items, this);
            }
        }



        #region All the properties that are not available in CSOM move it to server code in item action

        #region Client Context Not Available
        public DefaultItemOpen DefaultItemOpen
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public string SendToLocationName
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public string SendToLocationUrl
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public bool EnableAssignToEmail
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool ExcludeFromOfflineClient
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public bool NavigateForFormsPages
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            // The current user's effective permissions are loaded once and reused, so later
            // permission changes are not seen by this check.
            EnsureProperty("EffectiveBasePermissions", l => l.EffectiveBasePermissions);
            return CPWebClient.HasMask(list.EffectiveBasePermissions, permissionMask);
        }
        public bool DoesUserHavePermissions(IxcCPUser user, SPBasePermissions permissionMask)
        {
            // Asks the server for the given login's permissions on this list; every call is its
            // own round trip.
            ClientResult<BasePermissions> userPermissions = list.GetUserEffectivePermissions(user.Login);
            context.ExecuteQuery();
            return CPWebClient.HasMask(userPermissions.Value, permissionMask);
        }
        public bool? DisableGridEditing
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        #endregion


        #region Client Context Is Available, Set , Get

        public string DocumentTemplateUrl { get { return list.DocumentTemplateUrl; } set { list.DocumentTemplateUrl = value; } }

        public bool AllowContentTypes
        {
            get
            {
                // Loaded on first read only; the setter is not supported.
                if (!list.IsPropertyAvailable("AllowContentTypes"))
                {
                    this.context.Load(list, Property.AllowContentTypes);
                    this.context.ExecuteQuery();
                }
                return list.AllowContentTypes;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public IxcCPView DefaultView
        {
            get
            {
                // Each read queries the server for the default view again.
                return GetDefaultView();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IxcCPWeb ParentWeb
        {
            get
            {
                // Builds a new web wrapper on every read.
                return this.GetParentWeb();
            }
            set
            {
            }
        }

        public virtual string ParentWebUrl
        {
            get
            {
                // Usually already loaded by LoadList; otherwise one round trip on first read.
                if (!list.IsPropertyAvailable("ParentWebUrl"))
                {
                    this.context.Load(list, l => l.ParentWebUrl);
                    this.context.ExecuteQuery();
                }
                return this.list.ParentWebUrl;
            }
            set { throw new NotImplementedException(); }
        }

        public IxcCPViewCollection Views
        {
            get
            {
                EnsureProperty("Views", Property.Views);
                // Views is loaded once; each read wraps the same loaded collection in a new
                // wrapper.
                return new CPViewCollectionClient(this.list.Views);
            }
        }




        public virtual DateTime Created
        {
            get
            {
                // Ensured on read, though LoadList normally loads it already.
                EnsureProperty("Created", Property.Created);
                return list.Created;
            }
        }

        #endregion

        #region Methods
        public void Update()
        {
            // Sends every pending client-side property change made through the setters in one
            // request.
            list.Update();
            context.ExecuteQuery();
        }
        public void InitializeProperties(params Expression<Func<List, object>>[] retrievals)
        {
            // Loads the given expressions in one round trip; use it before reading getters that do
            // not ensure their own property.
            this.context.Load(list, retrievals);
            this.context.ExecuteQuery();
        }

        public IxcCPListItem AddItem()
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.List<int> GetUniqueItemIds()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executes at once, so the list inherits its parent's permissions again as soon as this
        /// returns.
        /// </summary>
        public void ResetRoleInheritance()
        {
            list.ResetRoleInheritance();
            context.ExecuteQuery();
        }
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            // Breaks inheritance without clearing the unique permissions of child items.
            BreakRoleInheritance(copyRoleAssignments, false);
        }
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // Both flags go straight to CSOM: copyRoleAssignments keeps the parent's assignments,
            // clearSubscopes resets unique permissions below this list.
            list.BreakRoleInheritance(copyRoleAssignments, clearSubscopes);
            context.ExecuteQuery();
        }

        #endregion

        #endregion

        public override string ToString()
        {
            // Reading Title may cost a round trip if it has not been loaded.
            return Title;
        }

        /// <summary>
        /// propertyName must match the property propExpression loads; otherwise the check never
        /// sees it as loaded and every call loads it again.
        /// </summary>
        private void EnsureProperty(string propertyName, Expression<Func<List, object>> propExpression)
        {
            if (!this.list.IsObjectPropertyInstantiated(propertyName))
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Property " + propertyName + " - Initializing", SPAccessC.SPAccessSwitch);
                this.context.Load(list, propExpression);
                this.context.ExecuteQuery();
            }
        }

        /// <summary>
        /// Shared property expressions used by LoadList, EnsureProperty and Load calls, so one list
        /// of selectors serves single and batch loads.
        /// </summary>
        public static class Property
        {
            public static Expression<Func<List, object>> Title = l => l.Title;
            public static Expression<Func<List, object>> DocumentTemplateUrl = l => l.DocumentTemplateUrl;
            public static Expression<Func<List, object>> HasUniqueRoleAssignments = l => l.HasUniqueRoleAssignments;
            public static Expression<Func<List, object>> Description = l => l.Description;
            public static Expression<Func<List, object>> ImageUrl = l => l.ImageUrl;
            public static Expression<Func<List, object>> DefaultViewUrl = l => l.DefaultViewUrl;
            public static Expression<Func<List, object>> RootFolder = l => l.RootFolder;
            public static Expression<Func<List, object>> MultipleDataList = l => l.MultipleDataList;
            public static Expression<Func<List, object>> ContentTypes = l => l.ContentTypes;
            public static Expression<Func<List, object>> EnableAttachments = l => l.EnableAttachments;
            public static Expression<Func<List, object>> EnableFolderCreation = l => l.EnableFolderCreation;
            public static Expression<Func<List, object>> EnableMinorVersions = l => l.EnableMinorVersions;
            public static Expression<Func<List, object>> EnableModeration = l => l.EnableModeration;
            public static Expression<Func<List, object>> EnableVersioning = l => l.EnableVersioning;
            public static Expression<Func<List, object>> DraftVersionVisibility = l => l.DraftVersionVisibility;
            public static Expression<Func<List, object>> OnQuickLaunch = l => l.OnQuickLaunch;
            public static Expression<Func<List, object>> ForceCheckout = l => l.ForceCheckout;
            public static Expression<Func<List, object>> ContentTypesEnabled = l => l.ContentTypesEnabled;
            public static Expression<Func<List, object>> NoCrawl = l => l.NoCrawl;
            public static Expression<Func<List, object>> ValidationFormula = l => l.ValidationFormula;
            public static Expression<Func<List, object>> ValidationMessage = l => l.ValidationMessage;
            public static Expression<Func<List, object>> BaseType = l => l.BaseType;
            public static Expression<Func<List, object>> Hidden = l => l.Hidden;
            public static Expression<Func<List, object>> ItemCount = l => l.ItemCount;
            public static Expression<Func<List, object>> Id = l => l.Id;
            public static Expression<Func<List, object>> BaseTemplate = l => l.BaseTemplate;
            public static Expression<Func<List, object>> AllowContentTypes = l => l.AllowContentTypes;
            public static Expression<Func<List, object>> ParentWeb = l => l.ParentWeb;
            public static Expression<Func<List, object>> ParentWebUrl = l => l.ParentWebUrl;
            public static Expression<Func<List, object>> Views = l => l.Views;
            public static Expression<Func<List, object>> Created = l => l.Created;

        }

        // Work Around 
        public string InternalName
        {
            get
            {
                // The name is taken from the default view's URL, which is ensured on the first
                // read.
                if (DefaultViewUrl != null)
                {
                    string viewUrl;
                    if (BaseType == SPBaseType.DocumentLibrary)
                    {
                        // For a library "/sites/a/Shared Documents/Forms/AllItems.aspx" this cuts
                        // to "/sites/a/Shared Documents"; a library URL without "/Forms/" makes
                        // Substring throw.
                        viewUrl = DefaultViewUrl.Substring(0, DefaultViewUrl.LastIndexOf("/Forms/"));
                    }
                    else
                    {
                        // For a list "/sites/a/Lists/Tasks/AllItems.aspx" this cuts to
                        // "/sites/a/Lists/Tasks".
                        viewUrl = DefaultViewUrl.Substring(0, DefaultViewUrl.LastIndexOf('/'));
                    }
                    // Keeps the last path segment, so the examples give "Shared Documents" and
                    // "Tasks".
                    return viewUrl.Substring(viewUrl.LastIndexOf('/')).Trim('/');
                }
                else
                {
                    return Title;
                }
            }
        }

        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            // No request yet; the returned proxy is checked against the server by
            // IsItValidRoleAssignment.
            RoleAssignment roleAssignment = list.RoleAssignments.GetByPrincipalId(principalToFind.ID);

            // When that check fails, null is returned instead of a wrapper.
            if (CPWebClient.IsItValidRoleAssignment(roleAssignment, this.context))
                return new CPRoleAssignmentClient(roleAssignment, (CPWebClient)this.ParentWeb);
            else
                return null;
        }

        /// <summary>
        /// Goes through the RoleAssignments property, so when cachedRoleAssignments is unset a fresh collection
        /// wrapper is used.
        /// </summary>
        public void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition)
        {
            SPAccessClientC.AddRoleAssignment(context, principal, roleDefinition, RoleAssignments);
        }

        /// <summary>
        /// The runtime type of the wrapped client list.
        /// </summary>
        public System.Type GetListType() { return list.GetType(); }


        /// <summary>
        /// Only stores and returns the string; nothing here parses it or sends it to the server.
        /// </summary>
        public string XMLfolders
        {
            get { return listFolders; }
            set { listFolders = value; }
        }


    }
}
