// Stands in for Microsoft.SharePoint.Client.Web of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A SharePoint web in the client object model. Scalar properties go through Get and Set, and
    /// child objects and server calls are built with Child and Create. Update, DeleteObject and
    /// DoesUserHavePermissions hand their work to Queue. When OnRefresh gets a non-null server
    /// object, it fills EffectiveBasePermissions from the current user's farm permissions.
    /// </summary>
    public class Web : SecurableObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public string Description { get { return Get<string>(); } set { Set(value); } }
        public string Url { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public DateTime Created { get { return Get<DateTime>(); } }
        public DateTime LastItemModifiedDate { get { return Get<DateTime>(); } }
        public uint Language { get { return Get<uint>(); } }
        public string WebTemplate { get { return Get<string>(); } }
        public short Configuration { get { return Get<short>(); } }
        public string MasterUrl { get { return Get<string>(); } set { Set(value); } }
        public bool QuickLaunchEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool TreeViewEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool SyndicationEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool AllowRssFeeds { get { return Get<bool>(); } set { Set(value); } }
        public int UIVersion { get { return Get<int>(); } set { Set(value); } }
        public bool UIVersionConfigurationEnabled { get { return Get<bool>(); } set { Set(value); } }
        public BasePermissions EffectiveBasePermissions { get { return Get<BasePermissions>(); } }
        public ListCollection Lists { get { return Child<ListCollection>("Lists"); } }
        public WebCollection Webs { get { return Child<WebCollection>("Webs"); } }
        public FieldCollection Fields { get { return Child<FieldCollection>("Fields"); } }
        public FieldCollection AvailableFields { get { return Child<FieldCollection>("AvailableFields"); } }
        public ContentTypeCollection ContentTypes { get { return Child<ContentTypeCollection>("ContentTypes"); } }
        public ContentTypeCollection AvailableContentTypes { get { return Child<ContentTypeCollection>("AvailableContentTypes"); } }
        public FolderCollection Folders { get { return Child<FolderCollection>("Folders"); } }
        public Folder RootFolder { get { return Child<Folder>("RootFolder"); } }
        public UserCollection SiteUsers { get { return Child<UserCollection>("SiteUsers"); } }
        public GroupCollection SiteGroups { get { return Child<GroupCollection>("SiteGroups"); } }
        public List SiteUserInfoList { get { return Child<List>("SiteUserInfoList"); } }
        public RoleDefinitionCollection RoleDefinitions { get { return Child<RoleDefinitionCollection>("RoleDefinitions"); } }
        public PropertyValues AllProperties { get { return Child<PropertyValues>("AllProperties"); } }
        public RegionalSettings RegionalSettings { get { return Child<RegionalSettings>("RegionalSettings"); } }
        public Navigation Navigation { get { return Child<Navigation>("Navigation"); } }
        public Web ParentWeb { get { return Child<Web>("ParentWeb"); } }
        public User CurrentUser { get { return Child<User>("CurrentUser"); } }
        internal override void OnRefresh(object server)
        {
            if (server != null)
                SetLoaded("EffectiveBasePermissions", FarmPermissions.OfCurrentUser(server));
        }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
        public User EnsureUser(string logonName) { return Create<User>(Context, () => ServerValues.Invoke(Server, "EnsureUser", logonName)); }
        public User GetUserById(int userId) { return Create<User>(Context, () => ServerValues.Invoke(ServerValues.Read(Server, "SiteUsers"), "GetByID", userId)); }
        public ClientResult<bool> DoesUserHavePermissions(BasePermissions permissionMask)
        {
            ClientResult<bool> result = new ClientResult<bool>();
            Queue(() => result.Value = FarmPermissions.OfCurrentUser(Server).Includes(permissionMask));
            return result;
        }
        public WebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage)
        {
            return Create<WebTemplateCollection>(Context, () => ServerValues.Invoke(Server, "GetAvailableWebTemplates", lcid));
        }
        public ChangeCollection GetChanges(ChangeQuery query) { return ChangeCollection.For(this, query); }
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) { return Create<File>(Context, () => ServerValues.Invoke(Server, "GetFile", serverRelativeUrl)); }
        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) { return Create<Folder>(Context, () => ServerValues.Invoke(Server, "GetFolder", serverRelativeUrl)); }
        public Microsoft.SharePoint.Client.Workflow.WorkflowTemplateCollection WorkflowTemplates { get { return Child<Microsoft.SharePoint.Client.Workflow.WorkflowTemplateCollection>("WorkflowTemplates"); } }
    }
}
