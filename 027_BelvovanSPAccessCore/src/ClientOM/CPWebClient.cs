using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.SPAccessCore.CPObjects.ClientOM;
using Belvovan.SPObjects;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPAccessCore.CPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
	public partial class CPWebClient : CPBaseObject<Web>, IxcCPWeb
	{
		Web web;
		IxcCPWeb parentWeb = null;
		IxcCPSite parentSite = null;
		Site site;
		ClientContext context;
		bool disposeParent = false;
		PropertyValues propValues;
		List<IxcCPWeb> webs = null;
		CPGroupCollectionClient groups = null;
		List<IxcCPList> lists = new List<IxcCPList>();
		List<IxcCPUser> users = null;
		bool allowUnsafeUpdates = false;
		CPRoleAssignmentCollectionClient cachedRoleAssignments = null;
		CPUserCollectionClient siteUsers = null;
		List<IxcRoleDefinition> roleDefs = null;

		/// <summary>
		/// Empty constructor
		/// </summary>
		public CPWebClient()
		{
		}

		/// <summary>
		/// Construct CPWebClient object
		/// </summary>
		/// <param name="siteGuid">Guid of the site</param>
		/// <param name="webGuid">Guid of web to be loaded</param>
		public CPWebClient(Guid siteGuid, Guid webGuid)
			: this(siteGuid, webGuid, true)
		{
		}

		/// <summary>
		/// Construct CPWebClient object
		/// </summary>
		/// <param name="siteGuid">guid of the site</param>
		/// <param name="webGuid">guid of web to be loaded</param>
		/// <param name="loadWeb">flag to signify whether to laod site and web</param>
		public CPWebClient(Guid siteGuid, Guid webGuid, bool loadWeb)
		{
			ConstructClientObjects(siteGuid, webGuid, loadWeb);
		}
		public void ConstructClientObjects(Guid siteGuid, Guid webGuid, bool loadWeb)
		{
			context = SPAccessClientC.GetClientContext(siteGuid);
			// This object created the context, so Dispose also releases it along with the cached
			// parent site and parent web.
			disposeParent = true;
			InitializeWeb(webGuid);
			// When loadWeb is false, no query is sent here. Properties are then fetched on demand
			// by EnsureProperty.
			if (loadWeb)
				LoadSitenWeb(site, web);
		}

		private void InitializeWeb(Guid WebGuid)
		{
			site = context.Site;
			// An empty web id selects the configuration web instead of opening a web by id.
			if (WebGuid == Guid.Empty)
				web = SPAccessClientC.GetCPConfigSite();
			else
			{
				web = site.OpenWebById(WebGuid);
			}
		}

		private void LoadSitenWeb(Site oSite, Web oWeb)
		{
			context.Load(oSite, s => s.Id, s => s.Url);
			LoadWeb(oWeb, context);
		}

		/// <summary>
		/// Preloads all user specified properties by an operation code
		/// </summary>
		/// <param name="OperationCode">Operation code</param>
		public void PreloadProperties(string OperationCode)
		{
			bool bNeedExecQuery = false;
			// Only the "DISCOVERY" code preloads properties. Any other code sends no query.
			if (OperationCode == "DISCOVERY")
			{
				context.Load(web,
					webie => webie.MasterUrl,
					webie => webie.Configuration,
					webie => webie.WebTemplate,
					webie => webie.Created);
				bNeedExecQuery = true;
			}
			if (bNeedExecQuery)
				context.ExecuteQuery();
		}

		
		/// <summary>
		/// Construct CPWebClient object
		/// </summary>
		/// <param name="aContext">Client Context</param>
		/// <param name="WebGuid">guid of web to be loaded</param>
		public CPWebClient(ClientContext aContext, Guid WebGuid)
		{
			context = aContext;
			InitializeWeb(WebGuid);
			LoadSitenWeb(site, web);
		}

		/// <summary>
		/// Explicit constructor taking Context and web
		/// </summary>
		/// <param name="aContext">Client Context</param>
		/// <param name="web">Web Object</param>
		public CPWebClient(ClientContext aContext, Web web)
		{
			context = aContext;
			this.web = web;
			this.site = aContext.Site;
		}

		/// <summary>
		/// Explicit constructor taking site and web.
		/// </summary>
		/// <param name="asite">Site Object</param>
		/// <param name="aweb">Web Object</param>
		public CPWebClient(Site asite, Web aweb)
		{
			context = asite.Context as ClientContext;
			this.site = asite;
			this.web = aweb;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

		}
		protected virtual void Dispose(Boolean disposing)
		{
			// Instances built from an existing context or site do not own them, so disposing them
			// releases nothing.
			if (disposing && disposeParent && context !=null)
			{
				if (parentSite != null)
					parentSite.Dispose();
				if (parentWeb != null)
					parentWeb.Dispose();
				context.Dispose();
			}
		}

		public override Web GetSharePointObject()
		{
			return web;
		}

		public ClientContext GetContext()
		{
			return context;
		}

		/// <summary>
		/// Gets list count.
		/// </summary>
		public virtual Int32 ListCount() { return Lists.Count; }

		/// <summary>
		/// Gets group count.
		/// </summary>
		public virtual Int32 GroupCount() { return SiteGroups.Count();}

		/// <summary>
		/// Gets User count.
		/// </summary>
		public virtual Int32 UserCount()
		{
			// The count comes from the user information list's item count, so it covers every user
			// entry in the site collection, not only users with access to this web.
			EnsureProperty("SiteUserInfoList", website => website.SiteUserInfoList);
			return web.SiteUserInfoList.ItemCount;
		}

		/// <summary>
		/// Gets subweb count.
		/// </summary>
		public virtual Int32 SubWebCount()
		{ 
			// Reads the count from the loaded subweb collection.
			LoadWebs();
			return web.Webs.Count;
		}

		/// <summary>
		/// Gets site id.
		/// </summary>
		public virtual Guid GetSiteId() { return ParentSite.ID; }

		/// <summary>
		/// Creates a change query with the given options.
		/// </summary>
		/// <param name="AllChangeObjectTypes">Include all change object types</param>
		/// <param name="AllChangeTypes">Include all change types</param>
		public IxcCPChangeQuery GetChangeQuery(bool AllChangeObjectTypes, bool AllChangeTypes)
		{
			return new CPChangeQueryClient(AllChangeObjectTypes, AllChangeTypes);
		}

		/// <summary>
		/// Gets changes by specifying query options.
		/// </summary>
		/// <param name="query">IxcCPChnageQuery object</param>
		public IxcCPChangeCollection GetChanges(IxcCPChangeQuery query)
		{
			// Only a query created by GetChangeQuery is accepted, because it is cast to the client
			// implementation.
			ChangeCollection sChanges = web.GetChanges(((CPChangeQueryClient)query).GetSharePointObject());
			context.Load(sChanges);
			context.ExecuteQuery();
			return new CPChangeCollectionClient(sChanges);
		}

		/// <summary>
		/// Gets all properties for the given key
		/// </summary>
		/// <param name="key">Key</param>
		public string AllProperties(string key)
		{
			// Property values are fetched once and then cached. A failed fetch returns an empty
			// string and leaves the cache empty, so the next call tries again.
			if (propValues == null)
			{
				try
				{
					EnsureProperty("AllProperties", website => website.AllProperties);
					propValues = web.AllProperties;
					context.Load(propValues);
					context.ExecuteQuery();
				}
				catch(Exception)
				{
					return string.Empty;
				}
			}
			Object value = null;
			Dictionary<string, object> dictionary = propValues.FieldValues;
			if (dictionary.ContainsKey(key))
				value = dictionary[key];
			if (value != null)
				return value.ToString();
			// A missing key or a null value yields null, which differs from the empty string
			// returned on a fetch failure.
			return null;
		}

		/// <summary>
		/// Gets Syndication enabled.
		/// </summary>
		public bool SyndicationEnabled
		{
			get
			{
				EnsureProperty("SyndicationEnabled", webie => webie.SyndicationEnabled);
				return web.SyndicationEnabled;
			}
		}

		/// <summary>
		/// NoCrawl - Not valid at client OM
		/// </summary>
		public bool NoCrawl
		{
			get { return false; }
		}

		/// <summary>
		/// Not valid
		/// </summary>
		public bool AllowAutomaticASPXPageIndexing
		{
			get { return false; }
		}

		/// <summary>
		/// N/A
		/// </summary>
		public string ASPXPageIndexMode
		{
			get { return null; }
		}

		/// <summary>
		/// Gets Root webstatus.
		/// </summary>
		public virtual bool IsRootWeb
		{
			get
			{
				// Each call may cost a round trip to load the root web and this web's id.
				return (this.ID == this.ParentSite.RootWeb.ID);
			}
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Gets LCID.
		/// </summary>
		public virtual int LocaleID
		{
			get
			{
				EnsureProperty("Language", webie => webie.Language);
				return (int)web.Language;
			}
		}

		/// <summary>
		/// Gets information whether Quick Launch is enabled.
		/// </summary>
		public bool QuickLaunchEnabled
		{
			get
			{
				EnsureProperty("QuickLaunchEnabled", webie => webie.QuickLaunchEnabled);
				return web.QuickLaunchEnabled;
			}
		}

		/// <summary>
		/// Gets title of the web.
		/// </summary>
		public virtual String Title
		{
			get
			{
				EnsureProperty("Title", webie => webie.Title);
				return web.Title;
			}
		}

		/// <summary>
		/// Gets description of the web.
		/// </summary>
		public virtual String Description
		{
			get
			{
				EnsureProperty("Description", webie => webie.Description);
				return web.Description;
			}
		}

		/// <summary>
		/// Gets content types in the web.
		/// </summary>
		public virtual IxcCPContentTypeCollection ContentTypes
		{
			get
			{
				EnsureProperty("ContentTypes", webie => webie.ContentTypes);
				return new CPContentTypeCollectionClient(context, web.ContentTypes);
			}
		}

		/// <summary>
		/// Gets available content types in the web.
		/// </summary>
		public virtual IxcCPContentTypeCollection AvailableContentTypes
		{
			get
			{
				EnsureProperty("AvailableContentTypes", webie => webie.AvailableContentTypes);
				return new CPContentTypeCollectionClient(context,web.AvailableContentTypes);
			}
		}

		/// <summary>
		/// Gets unique role assignment info.
		/// </summary>
		public virtual bool HasUniqueRoleAssignments
		{
			get
			{
				EnsureProperty("HasUniqueRoleAssignments", webie => webie.HasUniqueRoleAssignments);
				return web.HasUniqueRoleAssignments;
			}
			set { }
		}

		/// <summary>
		/// Gets parent web object.
		/// </summary>
		public virtual IxcCPWeb ParentWeb
		{
			get
			{
				if (this.IsRootWeb)
					return null;
				// The parent web is opened and loaded once, then cached for this instance. The
				// root web has no parent and yields null.
				if(parentWeb == null)
				{
					context.Load(web.ParentWeb, webie => webie.ServerRelativeUrl);
					context.ExecuteQuery();
					// The parent is reopened through the site by its URL, so that it is a
					// standalone web object with its base properties loaded.
					Web parentWeb = site.OpenWeb(web.ParentWeb.ServerRelativeUrl);
					LoadWeb(parentWeb, context);
					this.parentWeb = new CPWebClient(site, parentWeb);
				}
				return this.parentWeb;
			}
		}

		/// <summary>
		/// Gets root folder.
		/// </summary>
		public IxcCPFolder RootFolder
		{
			get
			{
				return new CPFolderClient(context, web.RootFolder, null) { parentWebId = this.ID };
			}
		}

		/// <summary>
		/// Not valid - returns null
		/// </summary>
		public string SiteLogoUrl
		{
			get { return null; }
		}

		/// <summary>
		/// Not valid - returns null
		/// </summary>
		public string SiteLogoDescription
		{
			get { return null; }
		}

		/// <summary>
		/// Not valid - returns N/A
		/// </summary>
		public virtual string Theme
		{
			get
			{
				return "N/A";
			}
		}

		public bool TreeViewEnabled
		{
			get
			{
				EnsureProperty("TreeViewEnabled", webie => webie.TreeViewEnabled);
				return web.TreeViewEnabled;
			}
		}

		public bool RequestAccessEnabled
		{
			get { return false; }
		}
		public virtual bool AllowAnonymousAccess
		{
			get { return false; }
		}
		public string AnonymousState
		{
			get { return null; }
		}

		public string RequestAccessEmail
		{
			get { return null; }
		}

		public virtual string ServerRelativeUrl
		{
			get
			{
				EnsureProperty("ServerRelativeUrl", webie => webie.ServerRelativeUrl);
				return web.ServerRelativeUrl;
			}
		}

		public virtual string Url
		{
			get
			{
				EnsureProperty("Url", webie => webie.Url);
				return web.Url;
			}
		}

		public virtual Guid ID
		{
			get
			{
				EnsureProperty("Id", webie => webie.Id);
				return web.Id;
			}
			set { }
		}

		private int UIVersion
		{
			get
			{
				EnsureProperty("UIVersion", webie => webie.UIVersion);
				return web.UIVersion;
			}
		}

		private bool UIVersionConfigurationEnabled
		{
			get
			{
				EnsureProperty("UIVersionConfigurationEnabled", webie => webie.UIVersionConfigurationEnabled);
				return web.UIVersionConfigurationEnabled;
			}
		}

		public bool IsCurrentWeb
		{
			get
			{
				// The comparison is case-insensitive on the full URL, so a trailing slash or
				// scheme difference makes it false.
				return (this.Url.ToLower() == galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCONFIGURL").ToLower());
			}
		}

		public bool GetOfflineClientAvailability()
		{
			return false;
		}

		public int GetWebVisualUpdateSettings()
		{
			// Maps UI version 3 to 1. Version 4 with UI version configuration enabled maps to 2.
			// Any other combination maps to 3.
			if (this.UIVersion == 3)
				return 1;
			else if (UIVersion == 4 && this.UIVersionConfigurationEnabled)
				return 2;
			return 3;
		}

		/// <summary>
		/// Not valid - always returns false
		/// </summary>
		public bool HideTaiwan(int LCID)
		{
			return false;
		}

		/// <summary>
		/// Gets web from CPWebClient.
		/// </summary>
		public Web GetWeb()
		{
			return web;
		}
		
		/// <summary>
		/// Gets Site from CPWebClient.
		/// </summary>
		public Site GetSite()
		{
			return site;
		}

		/// <summary>
		/// Gets parent site.
		/// </summary>
		public virtual IxcCPSite ParentSite
		{
			get
			{	
				if(parentSite == null)
				{
					parentSite = new CPSiteClient(this.site, this.context);
				}
				return this.parentSite;
			}
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Get subwebs of a web.
		/// </summary>
		public virtual List<IxcCPWeb> GetWebs()
		{
			if (webs == null)
			{
				webs = new List<IxcCPWeb>();
				LoadWebs();
				IEnumerator<Web> iter = web.Webs.GetEnumerator();
				while (iter.MoveNext())
				{
					IxcCPWeb childWeb = new CPWebClient(site, iter.Current);
					webs.Add(childWeb);
				}
			}
			return webs;
		}

		/// <summary>
		/// Gets users and security groups having direct permissions.
		/// </summary>
		/// <returns>Returns IxcCPUserCollection of users with direct permissions</returns>
		public virtual IxcCPUserCollection GetUsers()
		{
			if (users == null)
			{
				// Only principals that hold direct role assignments on this web are returned, and
				// the result is computed once per instance. Later permission changes are not
				// reflected.
				users = RoleAssignments.Cast<IxcRoleAssignment>().ToList().FindAll(x =>
				{
					return
						x.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.User ||
						x.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup;
				}).Select(x => (IxcCPUser)x.Member).ToList();
			}
			return new CPUserCollectionClient(users);
		}
		private void AddAUser(List<IxcCPUser> users, User usr)
		{
			context.Load(usr, u => u.Id, u => u.Title, u => u.LoginName, u => u.PrincipalType);
			context.ExecuteQuery();
			users.Add(new CPUserClient(usr, this));
		}


		/// <summary>
		/// Gets all users from web object - Site level.
		/// </summary>
		/// <returns>Returns IxcCPUserCollection of existing users</returns>
		public virtual IxcCPUserCollection GetAllUsers()
		{
			return new CPUserCollectionClient(this.web);
		}

		/// <summary>
		/// Gets Grroups at the Web level
		/// </summary>
		/// <returns>Returns CPGroupCollectionClient with the list of groups</returns>
		public virtual IxcCPGroupCollection GetGroups()
		{
			if (groups == null)
			{
				// The group collection is built once and cached, and it holds only SharePoint
				// groups with direct assignments on this web.
				IEnumerable<CPGroupClient> gr = RoleAssignments.Where<IxcRoleAssignment>(ra =>
				{
					return ra.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup;
				}).Select(x => (CPGroupClient)x.Member);
				// ParentWeb is null for the root web, so the collection then gets a null parent.
				groups = new CPGroupCollectionClient(this.context, gr, (CPWebClient)this.ParentWeb);
			}
			return groups;
		}
		
		/// <summary>
		/// Helper function to load a web object
		/// </summary>
		/// <param name="web">Web object</param>
		/// <param name="context">context</param>
		public static void LoadWeb(Web web, ClientContext context)
		{
			// Loading goes through the web's own context, but the query is executed on the given
			// context. The two are expected to be the same context.
			web.Context.Load(web,
				w => w.ServerRelativeUrl,
				w => w.Title,
				w => w.HasUniqueRoleAssignments,
				w => w.Id);
			context.ExecuteQuery();
		}

		/// <summary>
		/// Gets a list based on its GUID. This method is valid at site level.
		/// </summary>
		/// <param name="guid">Guid of the list.</param>
		/// <returns>Returns IxcCPList.</returns>
		public virtual IxcCPList GetListByID(Guid guid)
		{
			List sList = web.Lists.GetById(guid);
			if(sList == null)
				return null;

			return new CPListClient(context, sList) { parentWebId = this.ID };
		}

		/// <summary>
		/// Gets folder object based on folder URL.
		/// </summary>
		/// <param name="url">Server Relative URL of folder</param>
		public IxcCPFolder GetFolder(string url)
		{
			// The web's server-relative URL is stripped of its leading slash and removed from the
			// given URL, leaving a path relative to the web. For example, web "/sites/a" and url
			// "/sites/a/Docs/F" give "Docs/F". For the root web "/" the stripped prefix is empty
			// and nothing is cut.
			string serverRelativeSiteURL = this.ServerRelativeUrl.TrimStart(new char[] { '/' });
			int iSiteURLIndex = url.IndexOf(serverRelativeSiteURL);
			if (iSiteURLIndex > -1)
				url = url.Substring(iSiteURLIndex + (serverRelativeSiteURL.Length == 0 ? 0 : serverRelativeSiteURL.Length + 1));
			
			Folder sFolder = web.GetFolderByServerRelativeUrl(url);
			string listName = galsaRio.Logic.CoreCommon.GetListNameFromRelativeUrl(url);
			// Throws if no list in Lists has an internal name equal to the list name taken from
			// the URL.
			List sList = ((CPListClient)this.Lists.FirstOrDefault(l => ((CPListClient)l).InternalName == listName)).GetList();
			return new CPFolderClient(context, sFolder, sList) { parentWebId = this.ID };
		}

		/// <summary>
		/// Gets the available web templates for a given LCID.
		/// </summary>
		/// <param name="Lcid">Locale ID</param>
		/// <param name="IncludeCrossLanguage">True for including all languages</param>
		/// <returns>List of WebTemplate objects.</returns>
		public IxcCPWebTemplateCollection GetAvailableWebTemplates(uint Lcid, bool IncludeCrossLanguage)
		{
			return new CPWebTemplateCollectionClient(web.GetAvailableWebTemplates(Lcid, IncludeCrossLanguage));
		}

		/// <summary>
		/// Gets the name of the web template.
		/// </summary>
		public string WebTemplate
		{
			get
			{
				EnsureProperty("WebTemplate", webie => webie.WebTemplate);
				return web.WebTemplate;
			}
		}

		/// <summary>
		/// Gets information about whether RSS Feeds are allowed in the Web.
		/// </summary>
		public bool AllowRssFeeds
		{
			get
			{
				EnsureProperty("AllowRssFeeds", webie => webie.AllowRssFeeds);
				return web.AllowRssFeeds;
			}
		}

		/// <summary>
		/// Determines whether this instance allow unsafe updates.
		/// </summary>
		public bool AllowUnsafeUpdates
		{
			get
			{
				return allowUnsafeUpdates;
			}
			set
			{
				allowUnsafeUpdates = value;
			}
		}

		/// <summary>
		/// Gets a list of web
		/// </summary>
		/// <param name="listName">List name</param>
		/// <returns>IxcCPList object</returns>
		public virtual IxcCPList GetListByName(string listName)
		{
			// GetByTitle returns a lazy proxy, so an unknown title fails only when the list is
			// first loaded, not here.
			List list = web.Lists.GetByTitle(listName);
			if (list == null)
				return null;

			return new CPListClient(context, list) { parentWebId = this.ID };
		}

		/// <summary>
		/// DomainGroupsCount - Not implemented at client OM.
		/// </summary>
		public virtual int DomainGroupsCount
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Gets a SharePoint group by its Id
		/// </summary>
		/// <param name="grpId">Group id</param>
		/// <returns>SharePoint group object</returns>
		public virtual IxcCPGroup GetGroupById(int grpId)
		{
			Group grp = web.SiteGroups.GetById(grpId);
			context.Load(grp, iGrp => iGrp.Id, iGrp => iGrp.LoginName);
			context.ExecuteQuery();
			return new CPGroupClient(grp);
		}

		/// <summary>
		/// Gets SharePoint group by name.
		/// </summary>
		/// <param name="name">Login name of the group</param>
		/// <returns>SPGroup object</returns>
		public virtual IxcCPGroup GetGroupByName(string name)
		{
			// The site groups collection is created on each call and is never null, so a missing
			// name is left to the collection's indexer.
			if (this.SiteGroups != null)
				return this.SiteGroups[name];
			throw new ControlPointException(string.Format("SharePoint Group with the name '{0}' is not found", name));
		}

		public virtual System.Data.DataTable GetUsageBlob(string blobType)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets property role assignment object
		/// </summary>
		public virtual IxcRoleAssignmentCollection RoleAssignments
		{
			get
			{
				if (cachedRoleAssignments == null)
					cachedRoleAssignments = new CPRoleAssignmentCollectionClient(web.RoleAssignments, this, this);
				return cachedRoleAssignments;
			}
		}

		/// <summary>
		/// Gets a list of Site admins
		/// </summary>
		/// <returns>List of Site admins</returns>
		public virtual List<IxcCPUser> SiteAdministrators
		{
			get { return SiteUsers.Where<IxcCPUser>(x => x.IsSiteAdmin).ToList(); }
		}

		/// <summary>
		/// Is SiteUsers initialized yet?
		/// </summary>
		public bool IsSiteUsersInitialized()
		{
			return (siteUsers != null);
		}

		/// <summary>
		/// Gets the site users of the web
		/// </summary>
		public virtual IxcCPUserCollection SiteUsers
		{
			get
			{
				if (siteUsers == null)
					siteUsers = new CPUserCollectionClient(web.SiteUsers, this);
				return siteUsers;
			}
			set
			{
				// Assigning any value that is not a CPUserCollectionClient clears the cache.
				siteUsers = value as CPUserCollectionClient;
			}
		}

		/// <summary>
		/// Gets a list of groups
		/// </summary>
		public virtual IxcCPGroupCollection SiteGroups
		{
			get
			{
				return new CPGroupCollectionClient(context, this);
			}
		}

		/// <summary>
		/// Finds a site user by its login name.
		/// </summary>
		/// <param name="login">login</param>
		/// <returns>User object if found else null</returns>
		public virtual IxcCPUser FindUser(string login)
		{
			// Login matching ignores case. This loads every site user when SiteUsers is not yet
			// initialized.
			return SiteUsers.FirstOrDefault(x => x.Login.ToLower() == login.ToLower());
		}

		/// <summary>
		/// Checks the user permission
		/// </summary>
		/// <param name="permissionMask">permission mask</param>
		/// <returns>Specifies whether user has the permission</returns>
		public virtual bool DoesUserHavePermissions(SPBasePermissions permissionMask)
		{
			EnsureProperty("EffectiveBasePermissions", webie => webie.EffectiveBasePermissions);
			return HasMask(web.EffectiveBasePermissions, permissionMask);
		}

		public virtual bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
		{
			// The query runs right away, so each call costs one round trip.
			ClientResult<BasePermissions> userPermissions = web.GetUserEffectivePermissions(login);
			context.ExecuteQuery();
			return HasMask(userPermissions.Value, permissionMask);
		}

		internal static bool HasMask(BasePermissions permissions, SPBasePermissions permissionMask)
		{
			// An unloaded or missing permission set counts as "no permission" rather than
			// throwing.
			if (permissions == null)
				return false;
			ulong mask = (ulong)permissionMask;
			// SPBasePermissions is a 64-bit mask, while the client call takes it as two 32-bit
			// halves, high word first then low word. For example, a mask of 0x0000000100000002 is
			// passed as high 1 and low 2.
			return permissions.HasPermissions((uint)(mask >> 32), (uint)(mask & 0xFFFFFFFF));
		}

		/// <summary>
		/// Gets all the fields available in the web
		/// </summary>
		public IxcCPFieldCollection AvailableFields
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Gets all files available in the root folder.
		/// </summary>
		public IxcCPFileCollection Files
		{
			// The first folder of the web is taken to be the root folder. The collection must
			// already be loaded, or the index fails.
			get { return new CPFileCollectionClient(this.web.Folders[0].Files); }
		}

		/// <summary>
		/// Gets all fields available in the web
		/// </summary>
		public IxcCPFieldCollection Fields
		{
			get { return new CPFieldCollectionClient(web.Fields); }
		}

		/// <summary>
		/// Gets parent site.
		/// </summary>
		public virtual IxcCPSite Site
		{
			get { return ParentSite; }
		}

		/// <summary>
		/// Gets a file based on server relative URL. This method is valid even at the site level.
		/// </summary>
		/// <param name="strUrl">Server relative URL.</param>
		public IxcCPFile GetFile(string strUrl)
		{
			var file = web.GetFileByServerRelativeUrl(strUrl);
			return (file != null) ? new CPFileClient(file) : null;
		}

		/// <summary>
		/// Not valid - alerts for user specific alerts.
		/// </summary>
		public IxcCPAlertCollection Alerts
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Ensure a user object corresponding to the user given by login name. 
		/// Only users belonging to non-host web can be added to a CPWebClient object.
		/// </summary>
		/// <param name="loginName">Login Name of the user to be added</param>
		/// <param name="level">User level</param>
		/// <returns>IxcCPUser</returns>
		public IxcCPUser EnsureUser(string loginName, galsaRio.Logic.SPLevel level)
		{
			// Clears the cached site users so that the next read of SiteUsers sees the user
			// ensured here.
			SiteUsers = null;
			string loginname = galsaRio.Logic.CoreCommon.GetCloudUserName(loginName);
			if (level == galsaRio.Logic.SPLevel.CLOUD)
				return CommonWS.EnsureUser(this, loginname);

			// Any failure on the first attempt leads to exactly one repeat of the same request. A
			// second failure propagates to the caller.
			try
			{
				var user = web.EnsureUser(loginname);
				context.Load(user, u => u.LoginName);
				context.ExecuteQuery();
				return new CPUserClient(user, this);
			}
			catch
			{
				var user = web.EnsureUser(loginname);
				context.Load(user, u => u.LoginName);
				context.ExecuteQuery();
				return new CPUserClient(user, this);
			}
			
		}

		/// <summary>
		/// Updates the web
		/// </summary>
		public void Update()
		{
			web.Update();
			context.ExecuteQuery();
		}

		/// <summary>
		/// This function returns true if the userName sent is an Active Directory group name
		/// </summary>
		/// <param name="userName">input param for which the isGroup needs to be found</param>
		/// <param name="adName">returns AD Group Name if it's an AD group, else empty</param>
		/// <returns>true if the userName sent is a group name in Active Directory</returns>
		public bool IsUserNameADGroup(string userName, out string adName)
		{
			adName = string.Empty;
			bool retVal = false;
			object adValue = xcCache.getStoredCacheObject(userName + "AmIDomain", false);
			if (adValue == null)
			{
				IxcCPUser usr = CommonWS.EnsureUser(this, userName);
				if (usr != null)
				{
					if (usr.IsDomainGroup)
						adName = usr.Name;
					retVal = usr.IsDomainGroup;
					// The result is cached only when the user resolves. When it does not, false is
					// returned and the lookup repeats on the next call.
					xcCache.StoreCacheObject((retVal.ToString() + "!" + adName), userName + "AmIDomain", 0);
				}
			}
			else
			{
				// Cached values have the form "<bool>!<name>" as written below. For example,
				// "True!Sales" gives true and "Sales", and "False!" gives false and an empty name.
				string[] adValueStr = ((string)adValue).Split('!');
				retVal = Convert.ToBoolean(adValueStr[0]);
				adName = adValueStr[1];
			}
			return retVal;
		}

		/// <summary>
		/// This function reset the role inheritance data
		/// </summary>
		public void ResetRoleInheritance()
		{
			web.ResetRoleInheritance();
			context.ExecuteQuery();
			// Keeps the local flag in step with the server. The property setter stores nothing, so
			// the next read still comes from the loaded web value.
			HasUniqueRoleAssignments = false;
		}

		/// <summary>
		/// This function break the role inheritance data
		/// </summary>
		/// <param name="copyRoleAssignments">copy role assignments</param>
		public void BreakRoleInheritance(bool copyRoleAssignments)
		{
			BreakRoleInheritance(copyRoleAssignments, false);
		}

		/// <summary>
		/// This function break the role inheritance data
		/// </summary>
		/// <param name="copyRoleAssignments">copy role assignments</param>
		/// <param name="clearSubscopes">clear subscopes</param>
		public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
		{
			web.BreakRoleInheritance(copyRoleAssignments, clearSubscopes);
			context.ExecuteQuery();
			// Keeps the local flag in step with the server, as in ResetRoleInheritance.
			HasUniqueRoleAssignments = true;
		}

		/// <summary>
		/// Gets WebLanguage
		/// </summary>
		public virtual uint Language
		{
			get
			{
				EnsureProperty("Language", webie => webie.Language);
				return web.Language;
			}
		}

		/// <summary>
		/// Gets last item's modified date on the web
		/// </summary>
		public virtual DateTime LastItemModifiedDate
		{
			get
			{
				EnsureProperty("LastItemModifiedDate", webie => webie.LastItemModifiedDate);
				return web.LastItemModifiedDate;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Gets the master URL of the web
		/// </summary>
		public string MasterUrl
		{
			get
			{
				EnsureProperty("MasterUrl", webie => webie.MasterUrl);
				return web.MasterUrl;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Gets the date when the web was created
		/// </summary>
		public DateTime Created
		{
			get
			{
				EnsureProperty("Created", webie => webie.Created);
				return web.Created;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Gets the configuration of the web template used by the web
		/// </summary>
		public short Configuration
		{
			get
			{
				EnsureProperty("Configuration", webie => webie.Configuration);
				return web.Configuration;
			}
		}

		/// <summary>
		/// Gets the role assignment info by principal
		/// </summary>
		/// <param name="principalToFind">principal to find</param>
		/// <returns>IxcRoleAssignment object</returns>
		public virtual IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
		{
			RoleAssignment role = web.RoleAssignments.GetByPrincipalId(principalToFind.ID);
			if (!IsItValidRoleAssignment(role, context)) return null;
            return new CPRoleAssignmentClient(role, this);
		}

		internal static bool IsItValidRoleAssignment(RoleAssignment roleAssignment, ClientContext context)
		{
			try
			{
				// Getting a role assignment by principal id is lazy on the client, so a missing
				// assignment only surfaces as a server error here. Any failure is taken to mean
				// "no assignment".
				context.Load(roleAssignment, r => r.PrincipalId);
				context.ExecuteQuery();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Adds a role assignment
		/// </summary>
		/// <param name="principal">Login Name</param>
		/// <param name="roleDefinition">Role Definition</param>
		public virtual void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition)
		{
			SPAccessClientC.AddRoleAssignment(context, principal, roleDefinition, this.RoleAssignments);
		}

		public override string ToString()
		{
			return this.Title;
		}

		public RegionalSettings RegionalSettings
		{
			get
			{
				// TimeZone and TimeZones are loaded in the same round trip as RegionalSettings.
				// The check only looks at RegionalSettings, so loading it alone elsewhere would
				// leave them unloaded here.
				if(!web.IsObjectPropertyInstantiated("RegionalSettings"))
				{
					context.Load(web, w => w.RegionalSettings, 
						w=>w.RegionalSettings.TimeZone, 
						w=>w.RegionalSettings.TimeZones);
					context.ExecuteQuery();
				}
				return web.RegionalSettings;
			}
		}

		public void AddAssociatedGroup(IxcCPGroup group)
		{
		}
		
		private void EnsureProperty(string propertyName, Expression<Func<Web, object>> propExpression)
		{
			// Each property is fetched at most once per web object: the server round trip only
			// happens when the property has not been instantiated yet, whether by this helper,
			// LoadWeb or PreloadProperties.
			if (!web.IsObjectPropertyInstantiated(propertyName))
			{
				context.Load(web, propExpression);
				context.ExecuteQuery();
			}

		}

		#region Preloaded NA functions
		public string ProcessBatchData(string query)
		{
			throw new NotImplementedException();
		}

		public IxcCPUser EnsureUser(string loginName)
		{
			throw new NotImplementedException();
		}

		private void fu(RoleDefinition r, int i)
		{ 
			roleDefs.Add(new CPRoleDefinitionClient(r));
		}
		#endregion

		/// <summary>
		/// The lists of the web.
		/// </summary>
		public virtual IxcCPListCollection Lists
		{
			get
			{
				EnsureProperty("Lists", website => website.Lists);
				return new CPListCollectionClient(context, web.Lists);
			}
		}

		/// <summary>
		/// The permission levels of the web, read once.
		/// </summary>
		public virtual List<IxcRoleDefinition> RoleDefinitions
		{
			get
			{
				if (roleDefs == null)
				{
					roleDefs = new List<IxcRoleDefinition>();
					EnsureProperty("RoleDefinitions", website => website.RoleDefinitions);
					web.RoleDefinitions.ForEach<RoleDefinition>(fu);
				}
				return roleDefs;
			}
		}

		/// <summary>
		/// Loads the sub webs of the web (once).
		/// </summary>
		private void LoadWebs()
		{
			EnsureProperty("Webs", website => website.Webs);
		}
	}
}
