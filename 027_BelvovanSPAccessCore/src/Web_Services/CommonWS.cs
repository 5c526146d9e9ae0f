/*
 * Static helpers for the SOAP (ASMX) side of SharePoint access. Each Get…Service factory builds a
 * proxy whose Url is the site URL plus "/_vti_bin/<Name>.asmx" and then runs
 * InitializeCredentials, which picks a forms-auth cookie container, the logged-in user's
 * credentials or the default network credentials. The higher-level helpers call these proxies
 * inside using blocks and turn the XML results into wrapper objects. RemoveHeaders strips the
 * outer two element levels, ReadUsersFromXML also drops system accounts, and EnsureUser builds a
 * synthetic User element from People.asmx results. The admin flag and the config site are cached
 * through xcCache under string keys built from the site and user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Xml;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using System.Diagnostics;
using System.Web;
using System.Net;
using System.Xml.Linq;
using Belvovan.SPAccessCore.ClientOM;
using Microsoft.SharePoint.Client;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore.People;
using Belvovan.SPAccessCore.Sites;
using Belvovan.SPAccessCore.Alerts;
using Belvovan.SPAccessCore.SiteData;
using Belvovan.SPAccessCore.Lists;
using Belvovan.SPAccessCore.Webs;
using Belvovan.SPAccessCore.UserGroup;


namespace Belvovan.SPAccessCore.Web_Services
{
    public class CommonWS
    {
        //
        // Get the site service
        //
        public static Belvovan.SPAccessCore.Sites.Sites GetSiteService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.Sites.Sites objService;

            objService = new Belvovan.SPAccessCore.Sites.Sites();
            objService.Url = siteURL + "/" + "_vti_bin" + "/" + "Sites.asmx";

            // Credentials are attached before the proxy is returned, so callers can invoke it
            // right away. The caller owns the proxy and disposes it, as the using blocks below do.
            InitializeCredentials(siteGuid, objService);

            return objService;
        }

        //
        // Get People Service
        //
        public static Belvovan.SPAccessCore.People.People GetPeopleService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.People.People Service;

            Service = new Belvovan.SPAccessCore.People.People();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "People.asmx";

            InitializeCredentials(siteGuid, Service);

            return Service;
        }

        //
        // Get Alerts Service
        //
        public static Belvovan.SPAccessCore.Alerts.Alerts GetAlertsService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.Alerts.Alerts Service;

            Service = new Belvovan.SPAccessCore.Alerts.Alerts();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "Alerts.asmx";

            InitializeCredentials(siteGuid, Service);

            return Service;
        }

        //
        // Get SiteData Service
        //
        public static Belvovan.SPAccessCore.SiteData.SiteData GetSiteDataService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.SiteData.SiteData Service;

            Service = new Belvovan.SPAccessCore.SiteData.SiteData();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "SiteData.asmx";

            InitializeCredentials(siteGuid, Service);

            return Service;
        }

        public static Belvovan.SPAccessCore.Lists.Lists GetListsService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.Lists.Lists Service;

            Service = new Belvovan.SPAccessCore.Lists.Lists();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "Lists.asmx";

            InitializeCredentials(siteGuid, Service);
            return Service;
        }

        public static Belvovan.SPAccessCore.Webs.Webs GetWebsService(Guid siteGuid, String siteUrl)
        {
            Belvovan.SPAccessCore.Webs.Webs Service;

            Service = new Belvovan.SPAccessCore.Webs.Webs();
            Service.Url = siteUrl + "/" + "_vti_bin" + "/" + "Webs.asmx";

            InitializeCredentials(siteGuid, Service);
            return Service;
        }

        //
        // Get the UserGroup service
        //
        public static Belvovan.SPAccessCore.UserGroup.UserGroup GetUserGroupService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.UserGroup.UserGroup Service;

            Service = new Belvovan.SPAccessCore.UserGroup.UserGroup();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "UserGroup.asmx";

            InitializeCredentials(siteGuid, Service);

            return Service;
        }

        //
        // Get the Copy service
        //
        public static Belvovan.SPAccessCore.CopyDocs.Copy GetCopyService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.CopyDocs.Copy Service;

            Service = new Belvovan.SPAccessCore.CopyDocs.Copy();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "Copy.asmx";

            InitializeCredentials(siteGuid, Service);
            return Service;

        }

        //
        // Get the User Profile Service
        //
        public static Belvovan.SPAccessCore.UserProfileService.UserProfileService GetUserProfileService(Guid siteGuid, String siteURL)
        {
            Belvovan.SPAccessCore.UserProfileService.UserProfileService Service;

            Service = new Belvovan.SPAccessCore.UserProfileService.UserProfileService();
            Service.Url = siteURL + "/" + "_vti_bin" + "/" + "UserProfileService.asmx";

            InitializeCredentials(siteGuid, Service);
            return Service;
        }

        /// <summary>
        /// The order of the checks decides the auth mode. Forms mode sets only the cookie container
        /// and leaves Credentials untouched. Otherwise the logged-in user's credentials are used,
        /// and when no user is logged in the process's default network credentials are used.
        /// </summary>
        public static void InitializeCredentials(Guid siteGuid, System.Web.Services.Protocols.SoapHttpClientProtocol service)
        {
            if (CoreCommon.IsForms())
            {
                // A new client context and helper are built on every call, so each proxy creation
                // in forms mode repeats the cookie acquisition.
                service.CookieContainer = GetAuthenticationCookie(siteGuid);
            }
            else if (SPAccessC.GetLoggedInUser() != null)
            {
                service.Credentials = SPAccessC.GetLoggedUserCredetntials();
            }
            else
                service.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
        }

        #region CookieContainer

        public static System.Net.CookieContainer GetAuthenticationCookie(Guid siteColId)
        {
            ClientContext ctx = SPAccessClientC.InitiateClientContextNoCredentials(siteColId);
            return GetCookieContainer(siteColId.ToString(), ctx);
        }

        public static System.Net.CookieContainer GetAuthenticationCookie(string siteUrl)
        {
            ClientContext ctx = SPAccessClientC.InitiateClientContextNoCredentials(siteUrl);
            return GetCookieContainer(siteUrl, ctx);
        }

        /// <summary>
        /// siteId is either a GUID string or a URL, depending on which GetAuthenticationCookie
        /// overload called it. The STS URL and realm come back through ref but are discarded here;
        /// only the helper's cookies are returned.
        /// </summary>
        public static CookieContainer GetCookieContainer(string siteId, ClientContext context)
        {
            string stsUrl = "";
            string msOnlineRealm = "";

            SPAccessHTTPHelperWrapper helper = SPAccessClientC.GetOnlineHelper(siteId, true, ref stsUrl, ref msOnlineRealm, context);
            return helper.CookieContainer;
        }
        #endregion

        #region UserGroup WebSerivce

        public static XmlNode GetRolesAndPermissionsForCurrentUser(Guid siteGuid, String siteURL)
        {
            XmlNode outNode = null;
            // The proxy is disposed before the node is returned. The node is an already parsed
            // in-memory XmlNode, so it stays readable afterwards.
            using (Belvovan.SPAccessCore.UserGroup.UserGroup usrGroup = GetUserGroupService(siteGuid, siteURL))
            {
                outNode = usrGroup.GetRolesAndPermissionsForCurrentUser();
            }
            return outNode;
        }

        #endregion

        #region Site WebService

        public static void LoadSiteMetaData(Guid siteCollGuid, string siteUrl, CPSiteWS site)
        {
            _sSiteMetadata oneSiteMetaData;
            _sWebWithTime[] subsites = null;
            string strWebTemplate = null;
            string strWebDescription = null;
            string[] aLanguagesOfTargetWeb = null;

            //
            //  Create the web service object and assign the URL
            //
            Belvovan.SPAccessCore.SiteData.SiteData _objService = GetSiteDataService(siteCollGuid, siteUrl);
            try
            {
                //
                // Call the web service
                //
                _objService.GetSite(out oneSiteMetaData, out subsites, out strWebDescription, out strWebTemplate, out aLanguagesOfTargetWeb);
            }
            finally
            {
                // Disposal sits in finally, so a SOAP fault from GetSite still releases the proxy
                // before the exception propagates.
                if (_objService != null)
                    _objService.Dispose();
            }
        }

        #endregion

        public static string GetRPCProtocalUrl(Guid siteColId, string siteUrl)
        {
            return siteUrl + "/_vti_bin/owssvr.dll";
        }

        /// <summary>
        /// Returns a web object. WebServices are used internally. You need to pass site collection ID and site URL.
        /// </summary>
        public static IxcCPWeb GetWebObject(Guid siteColId, string siteUrl, bool loadAllData)
        {
            return new CPWebWS(siteColId, siteUrl, loadAllData);
        }

        /// <summary>
        /// A client-object-model web is opened only to read its Url and is disposed at once. The
        /// returned object is a web-service wrapper built from that URL with full data loading.
        /// </summary>
        public static IxcCPWeb GetWebById(Guid webId, Guid siteId)
        {
            string siteUrl = "";
            using (CPWebClient web = new CPWebClient(siteId, webId, false))
            {
                siteUrl = web.Url;
            }
            return new CPWebWS(siteId, siteUrl, true);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Each element child of the result's
        /// first element becomes a CPUserWS, and a null or childless result adds nothing.
        /// </summary>
        public static void ReadUsersFromXML(List<IxcCPUser> users, XmlNode result, IxcCPWeb parentWeb)
        {
            XmlNodeList listItems;
            CPUserWS user;

            listItems = RemoveHeaders(result);
            if (listItems != null)
                foreach (XmlNode item in listItems)
                {
                    user = new CPUserWS(parentWeb, item);

                    //
                    // Remove internal users
                    //
                    if (!IsItInternalUser(user))
                        users.Add(user);
                }
        }

        #region GetUsersFromXML

        public static bool IsItInternalUser(IxcCPUser iUser)
        {
            return IsItInternalUser(iUser.Login);
        }

        /// <summary>
        /// Exact, case-sensitive matches against fixed system and claims logins, plus any login
        /// that contains "_spo" anywhere. A null login throws at the Contains call.
        /// </summary>
        public static bool IsItInternalUser(string userName)
        {
            return (userName == "c:0(.s|true" || userName == "i:0#.f|membership|c:0(.s|true" ||
                    userName == "c:0!.s|windows" || userName == "i:0#.f|membership|c:0!.s|windows" ||
                    userName.Contains("_spo") || userName == "SHAREPOINT\\system" ||
                    userName == "i:0#.f|membership|SHAREPOINT\\system");
        }
        #endregion

        #region GetGroupsFromXML

        /// <summary>
        /// Returns the grandchild elements under the first child element. For
        /// &lt;A&gt;&lt;B&gt;&lt;C/&gt;&lt;C/&gt;&lt;/B&gt;&lt;/A&gt; the result is the two C
        /// nodes. It returns null when result is null or has no element children, and an empty list
        /// when the first child has none.
        /// </summary>
        public static XmlNodeList RemoveHeaders(XmlNode result)
        {
            if (result == null)
                return null;

            XmlNodeList retNodes = null;

            XmlNodeList tagNodes = result.SelectNodes("*");
            if (tagNodes != null && tagNodes.Count > 0)
            {
                retNodes = tagNodes[0].SelectNodes("*");
            }

            return retNodes;
        }

        /// <summary>
        /// Like ReadUsersFromXML but with no filtering, so every group node is added to the
        /// collection.
        /// </summary>
        public static void ReadGroups(CPGroupCollectionWS groups, XmlNode result, IxcCPWeb parent)
        {
            XmlNodeList listItems;
            CPGroupWS group;

            listItems = RemoveHeaders(result);

            if (listItems != null)
                foreach (XmlNode item in listItems)
                {
                    group = new CPGroupWS(parent, item);
                    groups.Add(group);
                }
        }
        #endregion

        #region SCAdmin

        public static bool IsUserSCAdmin(IxcCPUser iUser, IxcCPWeb iWeb, bool refreshCache = false)
        {
            return IsUserSCAdmin(iUser.Login, iWeb.GetSiteId(), iWeb.Url, refreshCache);
        }

        public static bool IsUserSCAdmin(string loginName, Guid siteGuid, string siteURL,bool refreshCache=false)
        {
            // An empty login stands for the current user, and that resolved name also becomes part
            // of the cache key.
            if (loginName == string.Empty)
                loginName = SPAccessC.GetUserName();

            // The key is built from the raw login, while the service call below uses the
            // GetCloudUserName form of it. Both spellings of one user therefore get separate cache
            // entries.
            string key = "SCAdmin" + siteGuid + loginName;

            bool retVal;
            if (!refreshCache)
            {
                object storedObj = xcCache.getStoredCacheObject(key, false);
                // The null test uses ReferenceEquals on the boxed value, so a cached false is
                // still returned and does not count as a miss.
                if (!object.ReferenceEquals(storedObj, null))
                    return (bool)storedObj;
            }
            retVal = false;

            XmlNode userNode = null;
            try
            {
                using (Belvovan.SPAccessCore.UserGroup.UserGroup user = GetUserGroupService(siteGuid, siteURL))
                {
                    string siteCollAdminLogin = CoreCommon.GetCloudUserName(loginName);
                    userNode = user.GetUserInfo(siteCollAdminLogin);
                }
            }
            catch
            {
                // Any service failure counts as not-admin instead of propagating, and the catch
                // discards the exception.
                retVal = false;
            }
            if (userNode != null && userNode.HasChildNodes)
            {
                // The first child must be an element, or the cast throws. The attribute value is
                // compared case-insensitively, so "True" and "true" both count.
                XmlAttribute adminAttr = ((XmlElement)userNode.ChildNodes[0]).Attributes["IsSiteAdmin"];
                if (adminAttr != null && adminAttr.Value.ToLower() == "true")
                {
                    retVal = true;
                }
            }
            // The result is cached even when the call failed, so a failed lookup reads as false
            // until a caller passes refreshCache.
            CoreCommon.StoreInRefreshableCache(retVal, key);
            return retVal;
        }
        #endregion

        public static CPGroupCollectionWS GetUserGroups(string logIn,IxcCPWeb parentWeb, CPGroupCollectionWS groups)
        {
            try
            {
                // The incoming collection is replaced first, so the returned collection never
                // holds anything passed in.
                groups = new CPGroupCollectionWS(parentWeb);
                XmlNode groupNodes = null;
                using (Belvovan.SPAccessCore.UserGroup.UserGroup userGroup = GetUserGroupService(parentWeb.GetSiteId(), parentWeb.Url))
                {
                    groupNodes = userGroup.GetGroupCollectionFromUser(logIn);
                }
                ReadGroups(groups, groupNodes, parentWeb);

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. The caller then receives whatever groups
                // were read before the failure, often an empty collection.
                LoggingUtil.WriteTrace(TraceLevel.Error, CoreCommon.GetExceptionString(ex),
                    SPAccessC.SPAccessSwitch);
            }
            return groups;
        }

        #region RemoveUser
        public static void RemoveUserFromSite(string login, Guid siteGuid,string siteUrl)
        {
            using (Belvovan.SPAccessCore.UserGroup.UserGroup userGroup = GetUserGroupService(siteGuid, siteUrl))
            {
                userGroup.RemoveUserFromSite(login);
            }
        }
        #endregion

        public static IxcCPUser EnsureUser(IxcCPWeb web, string loginName)
        {
            // ensureUsers is true, so the People service is asked to add an unknown login to the
            // site while resolving it.
            PrincipalInfo[] users = ResolvePrincipals(loginName, web.Url, web.Site.ID, true);

            if (users != null && users.Count() > 0)
            {
                // Only the first resolved principal is used. A loginName with several
                // ";"-separated entries ignores every entry after the first.
                PrincipalInfo principalInfo = users[0];

                XElement xElem = new XElement(XName.Get("User"));

                // XElement.SetAttributeValue removes or omits an attribute whose value is null, so
                // a principal without an email gets no Email attribute at all.
                xElem.SetAttributeValue(XName.Get("ID"), principalInfo.UserInfoID);
                xElem.SetAttributeValue(XName.Get("LoginName"), principalInfo.AccountName);
                xElem.SetAttributeValue(XName.Get("Name"), principalInfo.DisplayName);
                xElem.SetAttributeValue(XName.Get("Email"), principalInfo.Email);

                var isSCAdmin = IsUserSCAdmin(loginName, web.Site.ID, web.Url, false);
                // The bool is written through XML conversion as "true" or "false", the same form
                // IsUserSCAdmin tests for when it reads a user node. A cached admin result may be
                // used here.
                xElem.SetAttributeValue(XName.Get("IsSiteAdmin"), isSCAdmin);
                xElem.SetAttributeValue(XName.Get("IsDomainGroup"), principalInfo.PrincipalType == Belvovan.SPAccessCore.People.SPPrincipalType.SecurityGroup);

                return new CPUserWS(web, xElem);
            }

            // The same exception is thrown when the service returns null and when it returns an
            // empty array.
            throw new Exception("failed to add user to the web site:" + loginName);

        }

        public static PrincipalInfo[] ResolvePrincipals(string usersText, string siteUrl, Guid siteGuid, bool ensureUsers)
        {
            using (Belvovan.SPAccessCore.People.People peopleService = GetPeopleService(siteGuid, siteUrl))
            {
                // Empty entries are removed before trimming, so "a; ;b" gives ["a", "", "b"]: the
                // space-only entry survives as an empty string.
                string[] principals = usersText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select<string, string>(p => p.Trim()).ToArray();
                // The search covers users and security groups together. This is how EnsureUser can
                // mark the result as a domain group.
                return peopleService.ResolvePrincipals(principals, Belvovan.SPAccessCore.People.SPPrincipalType.User | Belvovan.SPAccessCore.People.SPPrincipalType.SecurityGroup, ensureUsers);
            }
        }

        internal static IxcCPWeb GetConfigSite()
        {
            // The cache key includes the current user's name, so each user gets a separate cached
            // config site.
            string configSiteStorageKeyOnline = "ConfigSiteOnline" + SPAccessC.GetUserName();
            IxcCPWeb configSite = (IxcCPWeb)xcCache.getStoredCacheObject(configSiteStorageKeyOnline, false);
            if (configSite == null)
            {
                // The site and web are both requested with Guid.Empty, and CPSiteWS and its GetWeb
                // decide what that selects.
                CPSiteWS tSite = new CPSiteWS(Guid.Empty);
                configSite = tSite.GetWeb(Guid.Empty);

                // A null result is not cached, so every later call retries the lookup until one
                // succeeds.
                if (configSite != null)
                {
                    xcCache.StoreCacheObject(configSite, configSiteStorageKeyOnline, 10);
                }
            }
            return configSite;

        }
    }
}
