// Stands in for Microsoft.SharePoint.Client.List of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class List : SecurableObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public string Description { get { return Get<string>(); } set { Set(value); } }
        public int BaseTemplate { get { return Get<int>(); } }
        public BaseType BaseType { get { return Get<BaseType>(); } }
        public DateTime Created { get { return Get<DateTime>(); } }
        public int ItemCount { get { return Get<int>(); } }
        public bool Hidden { get { return Get<bool>(); } set { Set(value); } }
        public bool OnQuickLaunch { get { return Get<bool>(); } set { Set(value); } }
        public bool NoCrawl { get { return Get<bool>(); } set { Set(value); } }
        public bool ContentTypesEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool AllowContentTypes { get { return Get<bool>(); } }
        public bool EnableAttachments { get { return Get<bool>(); } set { Set(value); } }
        public bool EnableFolderCreation { get { return Get<bool>(); } set { Set(value); } }
        public bool EnableMinorVersions { get { return Get<bool>(); } set { Set(value); } }
        public bool EnableModeration { get { return Get<bool>(); } set { Set(value); } }
        public bool EnableVersioning { get { return Get<bool>(); } set { Set(value); } }
        public bool ForceCheckout { get { return Get<bool>(); } set { Set(value); } }
        public bool MultipleDataList { get { return Get<bool>(); } set { Set(value); } }
        public string DefaultDisplayFormUrl { get { return Get<string>(); } }
        public string DefaultViewUrl { get { return Get<string>(); } }
        public string DocumentTemplateUrl { get { return Get<string>(); } set { Set(value); } }
        public string ImageUrl { get { return Get<string>(); } set { Set(value); } }
        public string ParentWebUrl { get { return Get<string>(); } }
        public DraftVisibilityType DraftVersionVisibility { get { return Get<DraftVisibilityType>(); } set { Set(value); } }
        public string ValidationFormula { get { return Get<string>(); } set { Set(value); } }
        public string ValidationMessage { get { return Get<string>(); } set { Set(value); } }
        public BasePermissions EffectiveBasePermissions { get { return Get<BasePermissions>(); } }
        public FieldCollection Fields { get { return Child<FieldCollection>("Fields"); } }
        public ViewCollection Views { get { return Child<ViewCollection>("Views"); } }
        public View DefaultView { get { return Child<View>("DefaultView"); } }
        public ContentTypeCollection ContentTypes { get { return Child<ContentTypeCollection>("ContentTypes"); } }
        public Folder RootFolder { get { return Child<Folder>("RootFolder"); } }
        public Web ParentWeb { get { return Child<Web>("ParentWeb"); } }
        internal override void OnRefresh(object server)
        {
            if (server != null)
                SetLoaded("EffectiveBasePermissions", FarmPermissions.OfCurrentUser(server));
        }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
        public ListItem GetItemById(int id) { return Create<ListItem>(Context, () => ServerValues.Invoke(Server, "GetItemById", id)); }
        /// <summary>
        /// A non-numeric id throws FormatException here at once, while the real client object model
        /// sends the string id to the server and reports the failure only at ExecuteQuery.
        /// </summary>
        public ListItem GetItemById(string id) { return GetItemById(int.Parse(id)); }
        public ListItemCollection GetItems(CamlQuery query) { return ListItemCollection.Query(this, query); }
        public View GetView(Guid viewGuid) { return Create<View>(Context, () => ServerValues.Invoke(ServerValues.Read(Server, "Views"), "get_Item", viewGuid)); }
        public ListItem AddItem(ListItemCreationInformation parameters) { return ListItem.Add(this, parameters); }
        public Microsoft.SharePoint.Client.Workflow.WorkflowAssociationCollection WorkflowAssociations { get { return Child<Microsoft.SharePoint.Client.Workflow.WorkflowAssociationCollection>("WorkflowAssociations"); } }
    }
}
