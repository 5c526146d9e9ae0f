/*
 * Represents one SharePoint web through the SOAP web services. LoadWebData fetches the web's
 * metadata, role definitions and per-role member XML in a single SiteData GetWeb call. The simple
 * properties read that cached metadata, and role definitions, role assignments, users and groups
 * are parsed from the cached strings on first use. Lists, child webs, site users and site groups
 * come from the Lists, Webs and UserGroup services and are also cached on first access, with some
 * lookups mixing in client object model objects from the base class. LoadWebData must run before
 * any metadata-backed member is read, and AddRoleAssignment calls it again so that derived
 * collections are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Belvovan.SPAccessCore.ClientOM;
using System.ServiceModel;
using System.Net;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Utilities;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;
using System.Data;
using Belvovan.SPAccessCore.Lists;
using Belvovan.SPAccessCore.SiteData;
using Belvovan.SPAccessCore.UserGroup;
using System.IO;
using System.Net.Http;
using Belvovan.SPAccessCore.Webs;

namespace Belvovan.SPAccessCore.Web_Services
{
    /// <summary>
    /// Wrapper class for web services.
    /// </summary>
	public class CPWebWS : CPWebClient
	{
        /// <summary>
        /// Filled only by LoadWebData and null before it runs. Title, Description, Language,
        /// LocaleID, LastItemModifiedDate, the inheritance flag and the fallback web ID all read
        /// it, so those members need loadAllData true or an explicit LoadWebData call first.
        /// </summary>
        private _sWebMetadata siteMData;
        private _sWebWithTime[] siteTime;
        private _sListWithTime[] lstMData; //for List Data
        private _sFPUrl[] urls; //for FPUrls

        /// <summary>
        /// Role definitions as one XML string, parsed by GetRoleDefnitions into roleDefs in
        /// document order.
        /// </summary>
        private string strRoleDefs;
        /// <summary>
        /// Entry i of this array and of strSPGrps is an XML list of members, and
        /// BuildRoleAssignments binds those members to the i-th parsed role definition.
        /// </summary>
        private string[] strDirectUsrs;
        private string[] strSPGrps;
        /// <summary>
        /// Lazily built caches; LoadWebData resets all four to null so they are rebuilt from
        /// freshly fetched data.
        /// </summary>
        private CPGroupCollectionWS webGroups = null;
        private CPGroupCollectionWS siteGroups = null;
        private CPRoleAssignmentCollectionWS roleAssignments = null;
        private List<CPRoleDefinitionWS> roleDefs = null;
        
        private bool isRootWeb = false;
        private IxcCPSite parentSite;
        private CPWebWS parentWeb = null;
        /// <summary>
        /// Guid.Empty means no ID was assigned, so GetId falls back to the WebID in siteMData.
        /// </summary>
        private Guid webId = System.Guid.Empty;
        private Guid siteColId;
        private string siteUrl;
        private CPListCollectionWS lists;

        /// <summary>
        /// With loadAllData false only Url, GetSiteId and the ID setter are usable until
        /// LoadWebData is called. With true, the metadata is fetched first because
        /// ConstructClientObjects needs the web ID that GetId reads from it.
        /// </summary>
        public CPWebWS(Guid siteColId, string siteUrl, bool loadAllData)
        {
            this.siteUrl = siteUrl;
            this.siteColId = siteColId;
            if (loadAllData)
            {
                LoadWebData();
                this.ConstructClientObjects(siteColId, GetId(), false);
            }
        }

        /// <summary>
        /// Resets the derived caches before refetching so later reads of RoleAssignments, groups
        /// and users reflect the new XML; lists and childWebs keep whatever they already hold.
        /// </summary>
        public void LoadWebData()
        {
            roleAssignments = null;
            roleDefs = null;
            webGroups = null;
            siteGroups = null;
            siteUsers = null;
            using (Belvovan.SPAccessCore.SiteData.SiteData objSite = CommonWS.GetSiteDataService(siteColId, siteUrl))
            {
                objSite.GetWeb(out siteMData, out siteTime, out lstMData, out urls, out strRoleDefs, out strDirectUsrs, out strSPGrps);
            }
        }

        /// <summary>
        /// Chains to the loading constructor, so the web's data is fetched before the parent
        /// reference is stored; GetWebs uses this to give each child its parent without a second
        /// lookup.
        /// </summary>
        public CPWebWS(Guid siteColId, string siteUrl, CPWebWS parentWeb) : this(siteColId, siteUrl, true)
        {
            this.parentWeb = parentWeb;
        }

        public override Guid GetSiteId()
        {
            return this.siteColId;
        }

        public override bool IsRootWeb
        {
            get
            {
                return isRootWeb;
            }
            set
            {
                isRootWeb = value;
            }
        }

        public override Guid ID
        {
            get
            {
                return GetId();
            }
            set
            {
                // An explicitly set ID takes precedence over the metadata ID in GetId, and the
                // client objects are rebuilt against it.
                this.webId = value;
                this.ConstructClientObjects(siteColId, value, false);
            }
        }

        /// <summary>
        /// Resolution order: an assigned webId is returned as is; otherwise the WebID string from
        /// loaded metadata is parsed into a Guid; with neither available an exception is thrown.
        /// </summary>
        private Guid GetId()
        {
            if (this.webId == Guid.Empty)
            {
                if (this.siteMData != null)
                    return new Guid(this.siteMData.WebID);
            }
            else
            {
                return this.webId;
            }
            throw new Exception("Web Id is not initialized");
        }

        public override int LocaleID
        {
            get
            {
                return (int)siteMData.Language;
            }
        }

        public override string Title
        {
            get
            {
                return siteMData.Title;
            }
        }

        public override string Description
        {
            get
            {
                return siteMData.Description;
            }
        }

        public override bool HasUniqueRoleAssignments
        {
            get
            {
                // Inverted from the service's InheritedSecurity flag; the setter only changes the
                // cached metadata and makes no service call.
                return !siteMData.InheritedSecurity;
            }
            set
            {
                siteMData.InheritedSecurity = !value;
            }
        }

        public override bool AllowAnonymousAccess
        {
            get
            {
                return siteMData.AllowAnonymousAccess;
            }
        }

        public override string Url
        {
            get
            {
                return siteUrl;
            }
        }

        public override int DomainGroupsCount
        {
            get
            {
                // Counts principals from the role assignments, via GetUsers, whose IsDomainGroup
                // flag is set, so only principals holding a role on this web are counted.
                return (from user in this.GetUsers() where user.IsDomainGroup select user).Count();
            }
        }

        public override SPObjects.IxcCPWeb ParentWeb
        {
            get
            {
                if (IsRootWeb)
                {
                    return null;
                }
                else
                {
                    if (this.parentWeb != null)
                    {
                        return this.parentWeb;
                    }
                    else
                    {
                        string url = this.Url.Remove(this.Url.LastIndexOf('/'));
                        return new CPWebWS(siteColId, url, true);
                    }
                }
            }
        }

        public override string Theme
        {
            get
            {
                // Queries the Webs service on every read rather than using cached metadata, and
                // returns "N/A" when the web node carries no Theme attribute.
                using (Belvovan.SPAccessCore.Webs.Webs objWebs = CommonWS.GetWebsService(siteColId, siteUrl))
                {
                    XmlNode result = objWebs.GetWeb(this.Url);
                    return result.Attributes["Theme"] != null? result.Attributes["Theme"].Value : "N/A";
                }
            }
        }

        public override IxcCPSite ParentSite
        {
            get
            {
                // Created on first read for the stored site collection ID unless a site was
                // assigned through the setter.
                return parentSite ?? (parentSite = new CPSiteWS(siteColId));
            }
            set
            {
                this.parentSite = value;
            }
        }

        public override uint Language
        {
            get
            {
                return siteMData.Language;
            }
        }

        public override DateTime LastItemModifiedDate
        {
            get
            {
                return this.siteMData.LastModified;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override IxcCPSite Site
        {
            get
            {
                return this.ParentSite;
            }
        }

        public override List<IxcRoleDefinition> RoleDefinitions
        {
            get
            {
                if (roleDefs == null)
                    roleDefs = GetRoleDefnitions(strRoleDefs);
                // The parsed list is cached, but callers get a new upcast list each time, so
                // changes to the returned list do not affect the cache.
                return (from roleDef in roleDefs select (IxcRoleDefinition)roleDef).ToList();
            }
        }

        /// <summary>
        /// Builds the user view from role assignments, which are constructed on demand. It keeps
        /// direct users, security groups and distribution lists and leaves out SharePoint groups,
        /// which GetGroups covers.
        /// </summary>
        public override IxcCPUserCollection GetUsers()
        {
            //Construct it from the role assignments
            List<IxcCPUser> filteredUsers = new List<IxcCPUser>();
            List<IxcRoleAssignment> userRoles = ((CPRoleAssignmentCollectionWS)RoleAssignments).FindAll(role =>
                        role.Member.PrincipalType == SPPrincipalType.User ||
                        role.Member.PrincipalType == SPPrincipalType.SecurityGroup ||
                        role.Member.PrincipalType == SPPrincipalType.DistributionList);
            if (userRoles != null)
            {
                filteredUsers = (from role in userRoles
                                 select (IxcCPUser)role.Member).ToList();
            }
            return new CPUserCollectionWS(filteredUsers, this);
        }

        public override int UserCount()
        {
            return this.GetUsers().Count();
        }

        public override IxcCPGroupCollection GetGroups()
        {
            // Derived from the same role assignments as GetUsers and cached until the next
            // LoadWebData.
            return webGroups ?? (webGroups = new CPGroupCollectionWS(this, this.RoleAssignments));
        }

        public override int GroupCount()
        {
            return this.GetGroups().Count();
        }

        public override IxcCPListCollection Lists
        {
            get
            {
                return lists ?? (lists = this.GetListCollection(siteColId, siteUrl));
            }
        }

        public override int ListCount()
        {
            // The getter builds the collection on first use through two service calls, so even
            // counting lists triggers the full load once.
            return this.Lists == null ? 0 : this.Lists.Count;
        }

        public override IxcCPList GetListByName(string listName)
        {
            // The client object model resolves the list and loads only its Title, costing one
            // round trip. The Lists service is then asked for the list by that title, and a null
            // node is treated as not found.
            List spObject = GetSharePointObject().Lists.GetByTitle(listName);
            ClientContext context = GetContext();
            context.Load(spObject, l => l.Title);
            context.ExecuteQuery();
            XmlNode objLI = null;
            using (Belvovan.SPAccessCore.Lists.Lists objList = CommonWS.GetListsService(siteColId, siteUrl))
            {
                objLI = objList.GetList(spObject.Title);
            }
            if (objLI != null)
            {
                // Unlike GetListByID, which wraps the service XML in a CPListWS, this returns the
                // client-model wrapper.
                return new CPListClient(spObject, true);
            }
            else
            {
                throw new Exception("Could not find the list:" + listName);
            }
        }

        public override IxcCPList GetListByID(Guid listGuid)
        {
            List spObject = GetSharePointObject().Lists.GetById(listGuid);
            ClientContext context = GetContext();
            context.Load(spObject, l => l.Title);
            context.ExecuteQuery();
            XmlNode objLI = null;
            using (Belvovan.SPAccessCore.Lists.Lists objList = CommonWS.GetListsService(siteColId, siteUrl))
            {
                objLI = objList.GetList(spObject.Title);
            }
            if (objLI != null)
            {
                return new CPListWS(objLI, this, siteUrl, spObject);
            }
            else
            {
                throw new Exception("Could not find the list with Guid:" + listGuid);
            }
        }

        public override int SubWebCount()
        {
            var webs = this.GetWebs();
            // -1 signals that the Webs service returned no collection node, as distinct from 0
            // child webs.
            return webs != null ? webs.Count : -1;
        }

        List<IxcCPWeb> childWebs = null;
        /// <summary>
        /// Cached only once the service returns a node, so a null response is retried on the next
        /// call. Each accepted child is constructed with a full GetWeb load, so a web with N
        /// same-host children costs N further service calls.
        /// </summary>
        public override List<IxcCPWeb> GetWebs()
        {
            if (childWebs == null)
            {
                XmlNode webCollNode = null;

                using (Belvovan.SPAccessCore.Webs.Webs service = CommonWS.GetWebsService(siteColId, siteUrl))
                {
                    webCollNode = service.GetWebCollection();
                }
                if (webCollNode != null)
                {
                    childWebs = new List<IxcCPWeb>();
                    XmlNodeList Webs = webCollNode.SelectNodes("*");
                    Uri parentUri = new Uri(this.Url);
                    foreach (XmlNode objWeb in Webs)
                    {
                        string strUrl = objWeb.Attributes["Url"].Value;
                        Uri childUri = new Uri(strUrl);
                        if (parentUri.Host == childUri.Host)
                        {
                            CPWebWS web = new CPWebWS(this.siteColId, strUrl, this);
                            childWebs.Add(web);
                        }
                    }
                }
            }
            return childWebs;
        }

        /// <summary>
        /// Not cached; each call queries the UserGroup service for the web's users.
        /// </summary>
        public override IxcCPUserCollection GetAllUsers()
        {
            XmlNode collUsers;

            using (Belvovan.SPAccessCore.UserGroup.UserGroup objUsr = CommonWS.GetUserGroupService(siteColId, siteUrl))
            {
                collUsers = objUsr.GetUserCollectionFromWeb();
            }
            return new CPUserCollectionWS(collUsers, this);
        }

        /// <summary>
        /// Builds the collection in two passes: the Lists service supplies the list nodes, and
        /// SiteData supplies each list's InheritedSecurity flag, which is applied afterwards by
        /// title. A null first response yields an empty collection and skips the second call.
        /// </summary>
        private CPListCollectionWS GetListCollection(Guid siteCollGuid, string siteUrl)
        {
            CPListCollectionWS listColl = new CPListCollectionWS();

            XmlNode result = null;
            using (Belvovan.SPAccessCore.Lists.Lists objLists = CommonWS.GetListsService(siteCollGuid, siteUrl))
            {
                result = objLists.GetListCollection();
            }
            if (result == null)
            {
                return listColl;
            }

            foreach (XmlNode listNode in result.SelectNodes("*"))
            {
                // bool.Parse throws unless the Hidden attribute reads True or False in any letter
                // case, so every list node must carry it.
                if (!bool.Parse(listNode.Attributes["Hidden"].Value))
                {
                    // Only a client-model reference by ID is taken here; no query is executed for
                    // it.
                    List objList = this.GetSharePointObject().Lists.GetById(new Guid(listNode.Attributes["ID"].Value));
                    CPListWS list = new CPListWS(listNode, this, siteUrl, objList);
                    listColl.Add(list);
                }
            }

            _sList[] lists = null;
            using (Belvovan.SPAccessCore.SiteData.SiteData siteData = CommonWS.GetSiteDataService(siteCollGuid, siteUrl))
            {
                siteData.GetListCollection(out lists);
            }
            if (lists != null)
            {
                // The second service call supplies inheritance flags. Each flag is matched to a
                // list from the first call by title. Titles not in listColl, such as hidden lists, are
                // skipped, because the title indexer returns null for them.
                foreach (_sList listDesc in lists)
                {
                    IxcSecurableObject securable = listColl[listDesc.Title];
                    if (securable != null)
                        securable.HasUniqueRoleAssignments = !listDesc.InheritedSecurity;
                }
            }
            return listColl;
        }

        public override DataTable GetUsageBlob(string blobType)
        {
            string strRPCUrl = CommonWS.GetRPCProtocalUrl(siteColId, siteUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strRPCUrl + "?Cmd=GetUsageBlob&BlobType=" + blobType);
            // Authenticates as the identity the process runs under.
            request.UseDefaultCredentials = true;
            request.ProtocolVersion = HttpVersion.Version11;
            
            request.Method = System.Net.WebRequestMethods.Http.Get;
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();

            return null;
        }

        /// <summary>
        /// Reading RoleDefinitions first fills the roleDefs field that BuildRoleAssignments indexes
        /// into; without it ElementAt would run on a null list. Users are processed before groups.
        /// </summary>
        public override IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (roleAssignments == null)
                {
                    List<IxcRoleDefinition> roleDefs = this.RoleDefinitions;
                    roleAssignments = new CPRoleAssignmentCollectionWS(this);
                    BuildRoleAssignments(strDirectUsrs, "USER");
                    BuildRoleAssignments(strSPGrps, "GROUP");
                }
                return roleAssignments;
            }
        }

        /// <summary>
        /// For each index i, parses one XML document whose root children are principals holding
        /// role definition i. A principal already present, matched by Name, gains role i; otherwise
        /// a new assignment is created. For example, if a user appears in entries 0 and 2, one
        /// assignment with roles 0 and 2 results.
        /// </summary>
        private void BuildRoleAssignments(string[] xmlArray, string mode)
        {
            if (xmlArray != null)
            {
                for (int i = 0; i < xmlArray.Length; i++)
                {
                    XDocument document = XDocument.Parse(xmlArray[i]);
                    IEnumerable<XElement> nodeList = document.Root.Elements();
                    if (nodeList != null)
                    {
                        foreach (XElement userNode in nodeList)
                        {
                            // Casting a missing attribute to string yields null rather than
                            // throwing.
                            string name = (string)userNode.Attribute("Name");
                            IxcRoleAssignment roleAssignment = roleAssignments.Find(r => r.Member.Name == name);
                            if (roleAssignment != null)
                            {
                                ((CPRoleDefnitionBindingCollectionWS)roleAssignment.RoleDefinitionBindings).AddRoleDef(roleDefs.ElementAt(i));
                            }
                            else
                            {
                                IxcPrincipal principal = null;
                                if (mode == "USER")
                                {
                                    principal = new CPUserWS(this, userNode);
                                    // Principals that CommonWS identifies as internal users get no
                                    // assignment and are dropped from every role.
                                    if (CommonWS.IsItInternalUser(principal as CPUserWS))
                                        continue;
                                }
                                else
                                {
                                    principal = new CPGroupWS(this, userNode);
                                }
                                CPRoleAssignmentWS newAssignment = new CPRoleAssignmentWS(this, principal);
                                ((CPRoleDefnitionBindingCollectionWS)(newAssignment.RoleDefinitionBindings)).AddRoleDef(roleDefs.ElementAt(i));
                                roleAssignments.Add(newAssignment);
                            }
                        }
                    }
                }
            }
        }

        public override List<IxcCPUser> SiteAdministrators
        {
            get
            {
                // Filters the cached site users, so the first read triggers the UserGroup fetch.
                var users = from u in this.SiteUsers where u.IsSiteAdmin == true select u;
                return users.ToList();
            }
        }

        /// <summary>
        /// Cleared by LoadWebData; the setter uses an as cast, so assigning any other collection
        /// type stores null and forces a refetch on the next read.
        /// </summary>
        public CPUserCollectionWS siteUsers;
        public override IxcCPUserCollection SiteUsers
        {
            get
            {
                if (siteUsers == null)
                {
                    XmlNode collUsers;
                    using (Belvovan.SPAccessCore.UserGroup.UserGroup objUsr = CommonWS.GetUserGroupService(siteColId, siteUrl))
                    {
                        collUsers = objUsr.GetUserCollectionFromSite();
                    }
                    siteUsers = new CPUserCollectionWS(collUsers, this);
                }
                return siteUsers;
            }
            set
            {
                this.siteUsers = value as CPUserCollectionWS;

            }

        }

        /// <summary>
        /// Returns the child elements of the first child of the given node, or null when the node
        /// is null or has no children.
        /// </summary>
        public static XmlNodeList GetPrincipalNodes(XmlNode result)
        {
            if (result == null)
            {
                return null;
            }
            XmlNodeList objPrincipals = null;
            XmlNodeList roleDefs = result.SelectNodes("*");
            if (roleDefs != null && roleDefs.Count > 0)
            {
                objPrincipals = roleDefs[0].SelectNodes("*");
            }
            return objPrincipals;
        }

        public override IxcCPGroupCollection SiteGroups
        {
            get
            {
                // Fetched once from the site's group collection and filled by CommonWS.ReadGroups;
                // LoadWebData clears it.
                if (siteGroups == null)
                {
                    siteGroups = new CPGroupCollectionWS(this);

                    XmlNode collUsers;

                    using (Belvovan.SPAccessCore.UserGroup.UserGroup objUsr = CommonWS.GetUserGroupService(siteColId, siteUrl))
                    {
                        collUsers = objUsr.GetGroupCollectionFromSite();
                    }
                    CommonWS.ReadGroups(siteGroups, collUsers, this);
                }
                return siteGroups;
            }
        }

        public override IxcCPUser FindUser(string login)
        {
            // Case-insensitive comparison through ToLower on both sides, returning null when no
            // site user matches; a null login throws.
            return this.SiteUsers.FirstOrDefault(u => u.Login.ToLower() == login.ToLower());
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return base.DoesUserHavePermissions(login, permissionMask);
        }

        /// <summary>
        /// Each root child becomes one definition. Type is parsed by enum name and BasePermissions
        /// is a comma-separated list of flag names ORed together, e.g. "ViewListItems,Open" gives
        /// ViewListItems|Open. A missing or unparsable ID becomes 0, a null or empty input returns
        /// an empty list, and an unknown enum name makes Enum.Parse throw.
        /// </summary>
        private List<CPRoleDefinitionWS> GetRoleDefnitions(string xmlRoleDefs)
        {
            List<CPRoleDefinitionWS> roleDefList = new List<CPRoleDefinitionWS>();
            if (!string.IsNullOrEmpty(xmlRoleDefs))
            {
                IEnumerable<XElement> roleNodes = XDocument.Parse(xmlRoleDefs).Root.Elements();
                if (roleNodes != null)
                {
                    foreach (XElement roleNode in roleNodes)
                    {
                        CPRoleDefinitionWS roleDef = new CPRoleDefinitionWS() { Name = (string)roleNode.Attribute("Name") };
                        roleDef.Type = (SPRoleType)Enum.Parse(typeof(SPRoleType), (string)roleNode.Attribute("Type"));
                        SPBasePermissions basePermissions = SPBasePermissions.EmptyMask;
                        foreach (string strPerm in ((string)roleNode.Attribute("BasePermissions")).Split(','))
                        {
                            basePermissions |= (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), strPerm);
                        }
                        roleDef.BasePermissions = basePermissions;
                        int id = 0;
                        int.TryParse((string)roleNode.Attribute("ID"), out id);
                        roleDef.Id = id;
                        roleDefList.Add(roleDef);
                    }
                }
            }
            return roleDefList;
        }

        public override string ToString()
        {
            return this.Title;
        }

        public virtual IxcCPGroup GetGroupById(int grpId)
        {
            return this.SiteGroups.GetByID(grpId);
        }

        public override IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            // Matches on principal ID, not Name, unlike the Name matching used while building the
            // assignments.
            return this.RoleAssignments.FirstOrDefault(r => r.Member.ID == principalToFind.ID);
        }
        /// <summary>
        /// Principals implementing IxcCPUser are added through AddUserToRole with their name, login
        /// and email; anything else is treated as a group by name. LoadWebData then refetches the
        /// web so the next RoleAssignments read includes the new member.
        /// </summary>
        public override void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDef)
        {
            // Site.ID goes through ParentSite, which may create a CPSiteWS on first use.
            using (Belvovan.SPAccessCore.UserGroup.UserGroup objUser = CommonWS.GetUserGroupService(this.Site.ID, this.Url))
            {
                IxcCPUser user = principal as IxcCPUser;
                if (user != null)
                {
                    objUser.AddUserToRole(roleDef.Name, user.Name, user.Login, user.Email, string.Empty);
                }
                else
                {
                    objUser.AddGroupToRole(roleDef.Name, principal.Name);
                }
                LoadWebData();
            }
        }

        public void AddAssociatedGroup(IxcCPGroup group)
        {
        }
    }
}
