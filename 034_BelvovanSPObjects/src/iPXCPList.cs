/*
 * A list or library, securable through IxcSecurableObject. Items are fetched per folder through
 * callbacks or with IxcCPQuery (optionally naming a view), looked up by id, added, or turned into
 * a DataTable. Views, fields, content types and permission checks are also exposed, along with a
 * long set of settings followed by Update. The collection finds lists by Guid, index or name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcCPList : IxcSecurableObject
    {
        /// <summary>
        /// Items are passed to the callback instead of being returned; this overload narrows them
        /// with queryString, and the next one takes the folder alone.
        /// </summary>
        void GetFolderItems(IxcCPFolder folder, string queryString, Action<IxcCPListItemCollection> callback);
        void GetFolderItems(IxcCPFolder folder, Action<IxcCPListItemCollection> callback);
        bool isLibrary();
        IxcCPFolder RootFolder { get; }
        Boolean AddFolder1();
        IxcCPWeb GetParentWeb();
        IxcCPView GetDefaultView();
        IxcCPView GetView(Guid Id);
        IxcCPListItemCollection GetItems(IxcCPQuery query);
        /// <summary>
        /// Same as the query above, but it also names the view to use.
        /// </summary>
        IxcCPListItemCollection GetItems(IxcCPQuery query, string viewName);
        List<Int32> GetUniqueItemIds();
        /// <summary>
        /// Turns an IxcCPListItemCollection, such as one from GetItems, into a
        /// System.Data.DataTable.
        /// </summary>
        DataTable GetDataTable(IxcCPListItemCollection items);
        List<IxcCPView> GetViews();
        IxcCPListItem GetItemById(Int32 id);
        IxcCPListItem AddItem();
        void Update();
        /// <summary>
        /// Checks a given user against an SPBasePermissions mask; IxcCPListItem has the same
        /// method.
        /// </summary>
        Boolean DoesUserHavePermissions(IxcCPUser user, SPBasePermissions permissionMask);
        /// <summary>
        /// Returns an item collection; ProcessOnlyItemsWithUniquePermissions is the related flag.
        /// </summary>
        IxcCPListItemCollection GetItemsWithUniquePermissions();
        Type GetListType();
        bool ProcessOnlyItemsWithUniquePermissions { get; set; }
        /// <summary>
        /// ID is settable here, unlike most ids in these types.
        /// </summary>
        Guid ID { get; set; }
        string Title { get; set; }
        int ItemCount { get; }
        string Description { get; set; }
        string DefaultDisplayFormUrl { get; }
        Boolean Hidden { get; }
        string ImageUrl { get; set; }
        string DefaultViewUrl { get; set; }
        /// <summary>
        /// Folders come back as list items, not IxcCPFolder; use RootFolder and
        /// IxcCPFolder.GetSubFolders for the folder view.
        /// </summary>
        IxcCPListItemCollection Folders { get; }
        IxcCPFieldCollection Fields { get; }
        /// <summary>
        /// BaseTemplate is read-only, while BaseType below can be set.
        /// </summary>
        SPListTemplateType BaseTemplate { get; }
        SPBaseType BaseType { get; set; }
        Boolean MultipleDataList { get; set; }
        IxcCPContentTypeCollection ContentTypes { get; }
        Boolean EnableAttachments { get; set; }
        Boolean EnableModeration { get; set; }
        Boolean EnableMinorVersions { get; set; }
        Boolean EnableVersioning { get; set; }
        Int32 MajorVersionLimit { get; set; }
        Int32 MajorWithMinorVersionsLimit { get; set; }
        DraftVisibilityType DraftVersionVisibility { get; set; }
        /// <summary>
        /// ReadSecurity and WriteSecurity are plain ints, not enums.
        /// </summary>
        int ReadSecurity { get; set; }
        int WriteSecurity { get; set; }
        Boolean OnQuickLaunch { get; set; }
        Boolean ForceCheckout { get; set; }
        Boolean ContentTypesEnabled { get; set; }
        DefaultItemOpen DefaultItemOpen { get; set; }
        string SendToLocationName { get; set; }
        string SendToLocationUrl { get; set; }
        Boolean EnableFolderCreation { get; set; }
        Boolean NoCrawl { get; set; }
        Boolean EnableAssignToEmail { get; set; }
        string ValidationFormula { get; set; }
        string ValidationMessage { get; set; }
        Boolean ExcludeFromOfflineClient { get; set; }
        Boolean NavigateForFormsPages { get; set; }
        /// <summary>
        /// Nullable, so an unset value is kept apart from false.
        /// </summary>
        bool? DisableGridEditing { get; set; }
        string DocumentTemplateUrl { get; set; }
        Boolean AllowContentTypes { get; set; }
        /// <summary>
        /// The default view exists both as this settable property and as GetDefaultView().
        /// </summary>
        IxcCPView DefaultView { get; set; }
        /// <summary>
        /// The parent web is reachable as ParentWeb, ParentWebUrl and GetParentWeb(); only the
        /// first two are settable.
        /// </summary>
        IxcCPWeb ParentWeb { get; set; }
        string ParentWebUrl { get; set; }
        IxcCPViewCollection Views { get; }
        DateTime Created { get; }
        string XMLfolders { get; set; }
    }

    /// <summary>
    /// Lists are found by Guid, position or name, and TryGetById also takes a Guid, alongside the
    /// Guid indexer.
    /// </summary>
    public interface IxcCPListCollection : IEnumerable<IxcCPList>
    {
        IxcCPList this[Guid uniqueID] { get; }
        IxcCPList this[int index] { get; }
        IxcCPList this[string strListName] { get; }
        int Count { get; }
        IxcCPList TryGetById(Guid uniqueID);
    }
}
