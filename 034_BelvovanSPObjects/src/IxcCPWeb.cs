/*
 * Declares the contract for a wrapped SharePoint web: its lists, subwebs, users, groups, role
 * definitions, content types, fields, files, alerts and change log, all returned as the project's
 * own interfaces. Inheriting IxcSecurableObject gives every web role-assignment and inheritance
 * operations. Because it is IDisposable, each instance, including every entry in the list GetWebs
 * returns, holds resources the caller must release. GetChangeQuery builds the query object that
 * GetChanges consumes.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using galsaRio.Logic;
using System.Data;

namespace Belvovan.SPObjects
{
    public interface IxcCPWeb : IxcSecurableObject, IDisposable
    {
        IxcCPUser FindUser(string login);
        /// <summary>
        /// The display name comes back through the out parameter alongside the bool, so one call
        /// both tests the name and returns the group's display name.
        /// </summary>
        bool IsUserNameADGroup(string userName, out string adGroupDisplayName);
        IxcCPList GetListByID(Guid guid);
        IxcCPList GetListByName(string listName);
        List<IxcCPWeb> GetWebs();
        IxcCPUserCollection GetUsers();
        IxcCPUserCollection GetAllUsers();
        IxcCPGroupCollection GetGroups();
        IxcCPGroup GetGroupById(Int32 grpId);
        IxcCPGroup GetGroupByName(String name);
        DataTable GetUsageBlob(string blobType);
        Boolean IsCurrentWeb { get; }
        Boolean IsRootWeb { get; set; }
        bool GetOfflineClientAvailability();
        int GetWebVisualUpdateSettings();
        bool HideTaiwan(int LCID);
        int ListCount();
        int GroupCount();
        int UserCount();
        int SubWebCount();
        Guid GetSiteId();
        IxcCPFolder GetFolder(String url);
        /// <summary>
        /// Unlike the inherited mask-only overload, this one names the login to check;
        /// SPBasePermissions is a flags enum, so one mask can require several rights.
        /// </summary>
        bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask); 
        IxcCPChangeQuery GetChangeQuery(bool AllChangeObjectTypes, bool AllChangeTypes);
        IxcCPChangeCollection GetChanges(IxcCPChangeQuery query);
        void AddAssociatedGroup(IxcCPGroup group);
        IxcCPListCollection Lists { get; }
        Guid ID { get; set; }
        string Title { get; }
        IxcCPSite ParentSite { get; set; }
        int DomainGroupsCount { get; }
        bool AllowRssFeeds { get; }
        IxcCPWeb ParentWeb { get; }
        IxcCPFolder RootFolder { get; }
        string WebTemplate { get; }
        bool AllowAutomaticASPXPageIndexing { get; }
        /// <summary>
        /// A method rather than an indexer: each key lookup returns a string.
        /// </summary>
        string AllProperties(string key);
        string ASPXPageIndexMode { get; }
        int LocaleID { get; }
        bool NoCrawl { get; }
        bool QuickLaunchEnabled { get; }
        string Description { get; }
        string SiteLogoUrl { get; }
        string SiteLogoDescription { get; }
        bool SyndicationEnabled { get; }
        string Theme { get; }
        bool TreeViewEnabled { get; }
        bool RequestAccessEnabled { get; }
        bool AllowAnonymousAccess { get; }
        bool AllowUnsafeUpdates { get; set; }
        string AnonymousState { get; }
        string RequestAccessEmail { get; }
        string ServerRelativeUrl { get; }
        string Url { get; }
        uint Language { get; }
        DateTime LastItemModifiedDate { get; set; }
        string MasterUrl { get; set; }
        DateTime Created { get; set; }
        Int16 Configuration { get; }
        IxcCPContentTypeCollection ContentTypes { get; }
        IxcCPContentTypeCollection AvailableContentTypes { get; }
        List<IxcCPUser> SiteAdministrators { get; }
        IxcCPUserCollection SiteUsers { get; }
        IxcCPGroupCollection SiteGroups { get; }
        List<IxcRoleDefinition> RoleDefinitions { get; }
        IxcCPFieldCollection AvailableFields { get; }
        IxcCPFileCollection Files { get; }
        IxcCPFieldCollection Fields { get; }
        IxcCPSite Site { get; }
        IxcCPFile GetFile(string strUrl);
        /// <summary>
        /// The NOTSET default is compiled into each calling site, so changing it means recompiling
        /// the callers.
        /// </summary>
        IxcCPUser EnsureUser(string loginName, SPLevel level = SPLevel.NOTSET);
        /// <summary>
        /// Lcid is unsigned here, matching Language and IxcCPWebTemplate.Lcid, while LocaleID is an
        /// int.
        /// </summary>
        IxcCPWebTemplateCollection GetAvailableWebTemplates(UInt32 Lcid, bool culture);
        IxcCPAlertCollection Alerts { get; }
        void Update();
        string ProcessBatchData(string query);
    }
}
