/*
 * Wraps one SharePoint web (SPWeb) and its site collection behind IxcCPWeb, and turns SharePoint
 * objects and collections into CP wrapper types as they are requested. An instance can take the
 * request's context web, open its own site and web from GUIDs, or wrap objects handed in by a
 * caller. The isCurrentWeb and disposeParent flags record which case applies, and Dispose uses
 * them to decide what it releases. Most members read the wrapped web on each access. Role
 * assignments, site administrators and site users are built on first access and then reused.
 * Static helpers turn CP principals and role definitions back into SharePoint objects so role
 * assignments can be changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore.CPObjects.Classic;
using Microsoft.SharePoint.Utilities;
using galsaRio.Logic;
using Belvovan.CPCommon;

namespace Belvovan.SPAccessCore
{
    public class CPWeb : IxcCPWeb
    {
        /// <summary>
        /// When the GUID constructor gets an empty site GUID and there is no SPContext, web is null
        /// and site stays unset; Dispose then does nothing.
        /// </summary>
        SPWeb web;
        SPSite site;
        /// <summary>
        /// Set this to true if you want to dispose of the parent object objects, such as when you create a 
        /// web and a site object from an Guids.  Set false if object is passed in so you don't dispose of a parent
        /// object that belongs somewhere else
        /// </summary>
        bool disposeParent = false;
        /// <summary>
        /// True only when the web came from SPContext.Current. Dispose checks this flag so that the
        /// context web, which this instance does not own, is left alone.
        /// </summary>
        bool isCurrentWeb = false;

        List<IxcCPGroup> cpGroups;
        /// <summary>
        /// Built on the first read of RoleAssignments and kept for the life of this instance.
        /// </summary>
        CPRoleAssignmentCollection cachedRoleAssignments = null;

        /// <summary>
        /// Both are built on first access by SiteAdministrators and SiteUsers and then reused, so
        /// they show the web as it was at that first read.
        /// </summary>
        List<IxcCPUser> siteAdmins;
        IxcCPUserCollection siteUsers;

        #region Dispose Section

        /// <summary>
        /// An empty SiteGuid means the request's current web is used if there is one. Otherwise a
        /// new SPSite is opened in the working zone and owned by this instance through
        /// disposeParent, and WebGuid picks the web, with an empty WebGuid selecting the root web.
        /// Example: (siteId, Guid.Empty) opens the site and wraps its RootWeb, and Dispose later
        /// releases both.
        /// </summary>
        public CPWeb(Guid SiteGuid, Guid WebGuid)
        {
            if (SiteGuid == Guid.Empty)
            {
                if (SPContext.Current != null)
                {
                    this.web = SPContext.Current.Web;
                    this.site = this.web.Site;
                    this.isCurrentWeb = true;
                }
                else
                {
                    this.web = null;
                }
            }
            else
            {
                bool useClaims = false;
                
                this.site = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(useClaims));
                this.disposeParent = true;
                if (WebGuid == Guid.Empty)
                {
                    this.web = this.site.RootWeb;
                }
                else
                    this.web = this.site.OpenWeb(WebGuid);
            }
        }

        /// <summary>
        /// Wraps objects supplied by the caller. disposeParent stays false, so Dispose never
        /// releases the site; the web itself is still disposed because isCurrentWeb is false.
        /// </summary>
        public CPWeb(SPSite asite, SPWeb aweb)
        {
            this.site = asite;
            this.web = aweb;
        }

        /// <summary>
        /// Takes the site from the web's own Site property; both ownership flags stay false, as in
        /// the two-argument constructor.
        /// </summary>
        public CPWeb(SPWeb aweb)
        {
            this.site = aweb.Site;
            this.web = aweb;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // We only want to do anything if there's someone calling dispose from the code, not the GC
            // This dispose logic can only be called if we create our own web and site objects from a Guid, as we 
            // pass in the parent site so we don't want to dispose of that object elsewhere if it was passed in as a param
            if (disposing && !this.isCurrentWeb && this.web != null) // make sure we don't dispose of our object if the current web as passed in - we don't own it
            {
                // The web is released whenever the guard passes, including webs handed in through
                // the SPWeb constructors. The site is released as well only when this instance
                // opened it from a GUID.
                this.web.Dispose();
                if (this.disposeParent && this.site != null)
                    this.site.Dispose();
            }
        }
        #endregion

        public int ListCount()
        {
            return web.Lists.Count;
        }

        public int GroupCount()
        {
            return web.Groups.Count;
        }

        public int UserCount()
        {
            return web.Users.Count;
        }

        public int SubWebCount()
        {
            return web.Webs.Count;
        }

        public Guid GetSiteId()
        {
            return site.ID;
        }

        public IxcCPSite ParentSite
        {
            get { return new CPSite(this.site); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns null for the root web. Otherwise it wraps SPWeb.ParentWeb together with the same
        /// site, so disposing the returned wrapper disposes that parent web but not the shared
        /// site.
        /// </summary>
        public IxcCPWeb ParentWeb
        {
            get
            {
                if (this.IsRootWeb)
                {
                    return null;
                }
                else
                {
                    return new CPWeb(this.site, this.web.ParentWeb);
                }
            }
        }

        public IxcCPFolder RootFolder
        {
            get { return new CPFolder(web.RootFolder); } 
        }

        public IxcCPChangeQuery GetChangeQuery(bool AllChangeObjectTypes, bool AllChangeTypes)
        {
            return new CPChangeQuery(AllChangeObjectTypes, AllChangeTypes);
        }

        public IxcCPChangeCollection GetChanges(IxcCPChangeQuery query)
        {
            // The query must be a CPChangeQuery, such as one from GetChangeQuery, because the cast
            // unwraps it to the SharePoint query; any other implementation causes an
            // InvalidCastException.
            return new CPChangeCollection(web.GetChanges(((CPChangeQuery)query).GetSharePointObject()));
        }

        public bool IsCurrentWeb
        {
            get { return isCurrentWeb; }
        }

        #region IxcSPObject Members

        #region Params
        #region Essential: Params important to KitchenSink

        /// <summary>
        /// Looks the key up in the web's property bag and returns the value as text, or null when
        /// the key has no value.
        /// </summary>
        public string AllProperties(string key)
        {
            Object result = web.AllProperties[key];
            if (result != null)
            {
                return result.ToString();
            }
            else
            {
                return (null);
            }
        }

        public bool SyndicationEnabled
        {
            get { return web.SyndicationEnabled; }
        }

        public bool NoCrawl
        {
            get { return web.NoCrawl; }
        }

        public bool AllowAutomaticASPXPageIndexing
        {
            get { return web.AllowAutomaticASPXPageIndexing; }
        }

        public string ASPXPageIndexMode
        {
            get { return web.ASPXPageIndexMode.ToString(); }
        }

        public bool IsRootWeb
        {
            get { return web.IsRootWeb; }
            set { throw new NotImplementedException(); }
        }

        public int LocaleID
        {
            get { return web.Locale.LCID; }
        }

        public bool QuickLaunchEnabled
        {
            get { return web.QuickLaunchEnabled; }
        }

        public string Title
        {
            get { return web.Title; }
        }

        public string Description
        {
            get { return web.Description; }
        }


        public IxcCPContentTypeCollection ContentTypes
        {
            get { return new CPContentTypeCollection(web.ContentTypes); }
        }

        public IxcCPContentTypeCollection AvailableContentTypes
        {
            get { return new CPContentTypeCollection(web.AvailableContentTypes); }
        }

        public bool HasUniqueRoleAssignments
        {
            get
            {
                return web.HasUniqueRoleAssignments;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string SiteLogoUrl
        {
            get { return web.SiteLogoUrl; }
        }

        public string SiteLogoDescription
        {
            get { return web.SiteLogoDescription; }
        }

        public string Theme
        {
            get { return web.Theme; }
        }

        public bool TreeViewEnabled
        {
            get { return web.TreeViewEnabled; }
        }

        public bool RequestAccessEnabled
        {
            get { return web.RequestAccessEnabled; }
        }

        public bool AllowAnonymousAccess
        {
            get { return web.AllowAnonymousAccess; }
        }

        public string AnonymousState
        {
            get { return web.AnonymousState.ToString(); }
        }

        public string RequestAccessEmail
        {
            get { return web.RequestAccessEmail; }
        }

        public string ServerRelativeUrl
        {
            get { return web.ServerRelativeUrl; }
        }

        public string Url
        {
            get { return web.Url; }
        }

        public Guid ID
        {
            get { return web.ID; }
            set { }
        }

        public bool GetOfflineClientAvailability()
        {
            return CoreSPCompatible.GetOfflineClientAvailability(web);
        }

        public int GetWebVisualUpdateSettings()
        {
            return CoreSPCompatible.GetWebVisualUpdateSettings(web);
        }
        #endregion

        public bool HideTaiwan(int LCID)
        {
            return CoreSPCompatible.HideTaiwan(web, LCID);
        }

        #endregion

        public SPWeb GetWeb()
        {
            return web;
        }

        /// <summary>
        /// Each child web is wrapped with this instance's site through the two-argument
        /// constructor, so disposing a child releases only that child web.
        /// </summary>
        public List<IxcCPWeb> GetWebs()
        {
            List<IxcCPWeb> ret = new List<IxcCPWeb>();
            foreach (SPWeb webInColl in web.Webs)
            {
                ret.Add(new CPWeb(site, webInColl));
            }

            return ret;
        }

        public IxcCPUserCollection GetUsers()
        {
            return new CPUserCollection(web.Users);
        }


        public IxcCPUserCollection GetAllUsers()
        {
            return new CPUserCollection(web.AllUsers);
        }

        public IxcCPGroupCollection GetGroups()
        {
            if (web.Groups != null)
                return new CPGroupCollection(web.Groups);
            else
                return null;
        }

        /// <summary>
        /// Returns null instead of a wrapper when SharePoint returns no list for the GUID.
        /// </summary>
        public IxcCPList GetListByID(Guid guid)
        {
            SPList splist = (web.Lists.GetList(guid, true));
            if (splist == null) return null;
            return new CPList(splist);
        }

        public IxcCPFolder GetFolder(string url)
        {
            return new CPFolder(web.GetFolder(url));
        }

        public string WebTemplate
        {
            get { return web.WebTemplate; }
        }

        public bool AllowUnsafeUpdates
        {
            get
            {
                return web.AllowUnsafeUpdates;
            }
            set
            {
                web.AllowUnsafeUpdates = value;
            }
        }

        public bool AllowRssFeeds
        {
            get
            {
                return web.AllowRssFeeds;
            }
        }

        public IxcCPList GetListByName(string listName)
        {
            SPList splist = web.Lists[listName];
            if (splist == null) return null;
            return new CPList(splist);
        }

        public int DomainGroupsCount
        {
            get { throw new NotImplementedException(); }
        }

        public IxcCPGroup GetGroupByName(string groupName)
        {
            IxcCPGroupCollection grpCol = this.GetGroups();

            // First checks the groups for an exact, case-sensitive name match and throws a plain
            // Exception naming the group when there is none. Otherwise the collection's name
            // indexer supplies the result.
            if (grpCol.Any(group => group.Name == groupName)==false)
                throw new Exception(string.Format("The group '{0}' does not exist", groupName));

            return grpCol[groupName];
        }

        #region GetBlob

        public DataTable GetUsageBlob(string blobType)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion

        /// <summary>
        /// Created once per CPWeb and cached, so repeated reads and the instance AddRoleAssignment
        /// share the same collection object.
        /// </summary>
        public IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (this.cachedRoleAssignments == null)
                {
                    this.cachedRoleAssignments = new CPRoleAssignmentCollection(this);
                }
                return this.cachedRoleAssignments;
            }
        }

        public List<IxcCPUser> SiteAdministrators
        {
            get
            {
                if (siteAdmins == null)
                {

                    siteAdmins = new List<IxcCPUser>();
                    // Wraps each SharePoint site administrator as a CPUser; the callback ignores
                    // the index argument of ForEach.
                    this.web.SiteAdministrators.ForEach((x, i) => siteAdmins.Add(new CPUser(x)));

                }
                return siteAdmins;
            }
        }

        public IxcCPUserCollection SiteUsers
        {
            get
            {
                if (siteUsers == null)
                {
                    // Wraps web.SiteUsers once; FindUser searches this cached collection.
                    siteUsers = new CPUserCollection(this.web.SiteUsers);
                }
                return siteUsers;
            }
        }

        /// <summary>
        /// Helper function
        /// </summary>
        /// <param name="users">The SharePoint users to wrap</param>
        /// <returns></returns>
        private List<IxcCPUser> GetCPUserCollection(SPUserCollection users)
        {
            // Turns each user in the collection into a CPUser, keeping collection order.
            var cpUsers = new List<IxcCPUser>();
            users.ForEach((x, i) => cpUsers.Add(new CPUser(x)));
            return cpUsers;
        }


        public IxcCPGroupCollection SiteGroups
        {
            get
            {
                if (web.SiteGroups != null)
                    return new CPGroupCollection(web.SiteGroups);
                else
                    return null;
            }
        }

        public IxcCPUser FindUser(string login)
        {
            return SiteUsers.Where(x => x.Login.ToLower() == login.ToLower()).FirstOrDefault();
        }

        public IxcCPListCollection Lists
        {
            get { return new CPListCollection(web.Lists); }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return web.DoesUserHavePermissions(permissionMask);
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return web.DoesUserHavePermissions(login, permissionMask);
        }

        public IxcCPFieldCollection AvailableFields
        {
            get { return new CPFieldCollection(web.AvailableFields); }
        }

        public virtual IxcCPWebTemplateCollection GetAvailableWebTemplates(UInt32 Lcid, Boolean IncludeCrossLanguage)
        {
            return new CPWebTemplateCollection(web.GetAvailableWebTemplates(Lcid, IncludeCrossLanguage));
        }

        public IxcCPFileCollection Files
        {
            get { return new CPFileCollection(web.Files); }
        }

        public IxcCPFieldCollection Fields
        {
            get { return new CPFieldCollection(web.Fields); }
        }

        public IxcCPSite Site
        {
            get
            {
                if (web.Site != null)
                    return new CPSite(web.Site);
                else
                    return null;
            }
        }

        public IxcCPFile GetFile(string strUrl)
        {
            SPFile file = web.GetFile(strUrl);
            if (file != null)
                return new CPFile(file);
            else
                return null;
        }

        public IxcCPAlertCollection Alerts
        {
            get { return new CPAlertCollection(web.Alerts); }
        }

        public IxcCPUser EnsureUser(string loginName, SPLevel level)
        {
            return new CPUser(web.EnsureUser(loginName));
        }

        public List<IxcRoleDefinition> RoleDefinitions
        {
            get {
                var roleDefs = new List<IxcRoleDefinition>();
                // Builds a new list of CPRoleDefinition wrappers on every read; unlike
                // RoleAssignments, nothing is cached.
                web.RoleDefinitions.ForEach((r, i) => roleDefs.Add(new CPRoleDefinition(r)));
                return roleDefs;
            }
        }


        public void Update()
        {
            web.Update();
        }

        /// <summary>
        /// So we are going to have to give an 'out' parameter.  You can't pass an out parameter through a method, but we can
        /// call CoreSPCompatible directly - so no reason to pass this through CPWeb.  The original version worked that way.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="adName"></param>
        /// <returns></returns>
        public bool IsUserNameADGroup(string userName, out string adName)
        {
            // Resolves the name against the web application that holds this web's site collection;
            // adName is set by the CoreSPCompatible call.
            return CoreSPCompatible.IsUserNameADGroup(this.web.Site.WebApplication, userName, out adName);
        }

        public void ResetRoleInheritance()
        {
            // The web is saved first, so pending property changes are committed before inheritance
            // is reset.
            web.Update();
            web.ResetRoleInheritance();
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            // preservation fix - restore AllowUnsafeUpdates afterwards
            bool original = web.AllowUnsafeUpdates;
            // copyRoleAssignments decides whether the inherited assignments are copied into the
            // web's new unique set.
            web.BreakRoleInheritance(copyRoleAssignments);
            web.AllowUnsafeUpdates = original;
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // preservation fix - restore AllowUnsafeUpdates afterwards
            bool original = web.AllowUnsafeUpdates;
            // clearSubscopes is forwarded to CoreSPCompatible together with copyRoleAssignments;
            // the flag is restored afterwards in the same way as in the one-argument overload.
            CoreSPCompatible.BreakRoleInheritance(web, copyRoleAssignments, clearSubscopes);
            web.AllowUnsafeUpdates = original;
        }

        public uint Language
        {
            get { return web.Language; }
        }

        public DateTime LastItemModifiedDate
        {
            get
            {
                return web.LastItemModifiedDate;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #region xcKSVSWebPropertyProvider Members


        public string MasterUrl
        {
            get
            {
                return web.MasterUrl;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region xcKSVSWebsPropertyProvider Members


        public DateTime Created
        {
            get
            {
                return web.Created;
            }
            set
            {
                throw new NotImplementedException();
            }
        }


        public short Configuration
        {
            get
            {
                return web.Configuration;
            }
        }

        #endregion

        #region Made these fixes in 6.1

        /// <summary>
        /// Gets the role assignment that applies to the principal.
        /// </summary>
        /// <param name="principalToFind">The role assignment for this principal will be returned</param>
        /// <returns>Returns an IXcRoleAssignment</returns>
        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            // Principals other than CPGroup or CPUser make the conversion throw
            // ArgumentOutOfRangeException before any lookup happens.
            SPPrincipal principal = CPWeb.GetPrincipal(principalToFind);
            SPRoleAssignment roleAssign;

            // Any exception from the lookup becomes a null result, so a principal with no
            // assignment on this web and any other lookup failure both return null.
            try
            {
                roleAssign = web.RoleAssignments.GetAssignmentByPrincipal(principal);
            }
            catch (Exception)
            {
                roleAssign = null;
            }

            return roleAssign != null ? new CPRoleAssignment(roleAssign) : null;
        }

        public void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition)
        {
            // Adds the assignment to this web's cached RoleAssignments collection.
            AddRoleAssignment(principal, roleDefinition, this.RoleAssignments);
        }

        /// <summary>
        /// Needs concrete CPRoleDefinition and CPRoleAssignmentCollection arguments. For other
        /// implementations the as-casts give null, and the member calls below then throw
        /// NullReferenceException.
        /// </summary>
        public static void AddRoleAssignment(IxcPrincipal iPrincipal, IxcRoleDefinition iRoleDefinition,
            IxcRoleAssignmentCollection iRoleAssgmnts)
        {
            CPRoleDefinition roleDefinition = iRoleDefinition as CPRoleDefinition;
            SPPrincipal principal = CPWeb.GetPrincipal(iPrincipal);
            CPRoleAssignmentCollection roleAssignments = iRoleAssgmnts as CPRoleAssignmentCollection;

            // The new assignment for the principal gets this single role definition binding before
            // it is added, so through this assignment the principal receives exactly that role.
            SPRoleAssignment roleAssignment = new SPRoleAssignment(principal);
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition.GetSharePointObject());

            roleAssignments.GetSharePointObject().Add(roleAssignment);
        }

        /// <summary>
        /// Helper function to convert framework principal interfaces to SharePoint principals.
        /// </summary>
        /// <param name="principalToFind">the generic principal to convert</param>
        /// <returns>the SharePoint principal</returns>
        public static SPPrincipal GetPrincipal(IxcPrincipal principalToFind)
        {
            Type principalType = principalToFind.GetType();

            SPPrincipal principal = null;
            // Dispatch uses the exact runtime type name, so a class derived from CPGroup or CPUser
            // under another name falls to the default branch and throws.
            switch (principalType.Name)
            {
                case "CPGroup":
                    principal = (principalToFind as CPGroup).GetSharePointObject();
                    break;
                case "CPUser":
                    principal = (principalToFind as CPUser).GetSharePointObject();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("principalToFind");
            }
            return principal;
        }

        #endregion

        // one consistent string value for all objects
        public override string ToString()
        {
            return this.Title;
        }

        public IxcCPGroup GetGroupById(Int32 grpId)
        {
            // Searches the site groups one by one for the numeric ID; returns null when no group
            // has that ID.
            return SiteGroups.Where(g => g.ID == grpId).FirstOrDefault();
        }


        public IxcCPFile GetFile(Guid UniqueId)
        {
            SPFile file = web.GetFile(UniqueId);
            if (file != null)
                return new CPFile(file);
            else
                return null;
        }

        #region xcKSVSWebPropertyProvider Members

        public void AddAssociatedGroup(IxcCPGroup group)
        {
            IList<SPGroup> AssociatedGroups = this.web.AssociatedGroups;
            CPGroup CP = group as CPGroup;
            SPGroup objSPGRoup = CP != null ? CP.GetGroup() : null;
            // Adds the group only when it is a CPGroup with an underlying SPGroup, the associated
            // groups list exists, and the list does not already report containing that group.
            if (objSPGRoup != null && AssociatedGroups != null && !AssociatedGroups.Contains(objSPGRoup))
            {
                AssociatedGroups.Add(objSPGRoup);
            }
        }

        /// <summary>
        /// Processes the batch data.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>returns the Processed XmlData</returns>
        public string ProcessBatchData(String query)
        {
            // Passes the batch query text to SPWeb.ProcessBatchData and returns its result string
            // unchanged.
            return this.web.ProcessBatchData(query);
        }
        #endregion
    }
}
