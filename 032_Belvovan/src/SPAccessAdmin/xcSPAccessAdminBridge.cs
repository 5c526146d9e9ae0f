/*
 * Bridges the admin tool's shared logic to SharePoint through the client object model.
 * SPAccessClient does the client-side work: it looks up and caches the menu list, reads XML files,
 * decides whether a user may open a site, and checks hosted logins. SPACompatible is a static
 * facade over SPAccessClient, CommonClient and DetailsClient, so callers reach these operations
 * through one type. BelvovanWCFFactory builds WCF hosts limited to HTTP and HTTPS. It adds tracing
 * and optional metadata publishing, then swaps each endpoint's binding for a named configuration
 * when the host opens. ClaimsUtilityService exposes claims and recycle-bin checks and returns
 * failures as faults.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.UI;

using System.Data;
using System.Security;
using System.Security.Principal;

using System.Reflection;

using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.Activation;
using System.Diagnostics;


using Belvovan.CPCommon;
using Belvovan.CommonCore;

using Belvovan.Core.Logic;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Navigation;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.People;
using Belvovan.SPAccessCore.ClientOM;

using Belvovan.SPAccessCore.Web_Services;

using Belvovan.SPObjects;

using Belvovan.AdminBridge;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Controls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;

using galsaRio.Logic;

using Belvovan.AdminBridge.Logic.Bridge;

using System.Reflection.Emit;
using System.Web.Configuration;
using System.Web.Management;
using System.Configuration.Provider;
using System.Web.Security;

using Navigation = Belvovan.Core.Logic.Navigation.Navigation;
using Operations = Belvovan.Core.Logic.Operations;
using PrincipalInfo = Belvovan.SPAccessCore.People.PrincipalInfo;

namespace Belvovan.SPAccessAdmin  
{
    #region SPAccessClient 
    public partial class SPAccessClient
    {

        #region Common Methods

        //Helper functions

        private static Microsoft.SharePoint.Client.List GetMenuList(IxcCPWeb thisweb, string ClientCacheKey)
        {
            // The cast means the web must be a CPWebClient; the list comes from that web's
            // client-side object.
            CPWebClient web = thisweb as CPWebClient;
            Microsoft.SharePoint.Client.List menuList = null;
            // With no cache key, every call looks the list up again and nothing is cached.
            if (string.IsNullOrEmpty(ClientCacheKey))
            {
                menuList = web.GetWeb().Lists.GetByTitle("ControlPoint Menus");
            }
            else
            {
                // The cache key is the caller's key plus a fixed suffix, so key "abc" is stored as
                // "abcControlPointMenuList". Different keys give separate cached lists.
                menuList = xcCache.getStoredCacheObject(ClientCacheKey + "ControlPointMenuList", false) as Microsoft.SharePoint.Client.List;
                if (menuList == null)
                {
                    menuList = web.GetWeb().Lists.GetByTitle("ControlPoint Menus");
                    // The entry lasts as long as the navigation timeout, in whole minutes. A
                    // timeout of 90.5 minutes is stored as 90, because the cast drops the
                    // fraction.
                    xcCache.StoreCacheObject(menuList, ClientCacheKey + "ControlPointMenuList", (int)CoreCommon.GetNavigationTimeOut().TotalMinutes);
                }
            }
            return menuList;
        }

        /// <summary>
        /// Fills xmlDoc from the file at FilePath. It returns false only when a stream came back
        /// and its content failed to parse as XML; results[index] is used just to name the file in
        /// that warning.
        /// </summary>
        private static bool LoadFile(List<ListItem> results, ClientContext context, int index, XmlDocument xmlDoc, string FilePath, TraceSwitch trsv)
        {
            System.Net.HttpWebResponse response;
            // The call also hands back the HTTP response, which must be closed apart from the
            // stream.
            Stream stream = SPAccessClientC.GetFileInfo(context, FilePath, out response);

            if (stream != null)
            {
                try
                {
                    xmlDoc.Load(stream);
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "File " + results[index].DisplayName + " is not a valid xml file :" + ex.ToString(), trsv);
                    return false;
                }
                finally
                {
                    // The finally block closes the stream and the response whether or not parsing
                    // succeeded, including on the early return false.
                    stream.Close();
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
            else if (response != null)
            {
                response.Close();
            }
            return true;
        }

        //End Helper functions

        public static string GetOrigin(ListItem item)
        {
            // Lowercased so callers get one casing for the item's Target value, whatever was
            // saved.
            return item["Target"].ToString().ToLower();
        }

        public static ClientContext GetClientContext(Guid siteGuid)
        {
            return SPAccessClientC.GetClientContext(siteGuid);
        }

        public static ClientContext GetClientContext(string siteUrl)
        {
            return SPAccessClientC.GetClientContext(siteUrl);
        }

        /// <summary>
        /// Grants access to any web that is not a root web when subsite rights are not checked.
        /// Otherwise a site collection admin is always allowed, and anyone else must hold the
        /// permission chosen below. Any exception during the checks denies access.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb webc, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        {
            bool blnOK = false;

            CPWebClient web = webc as CPWebClient;
            // Loads the underlying client web before IsRootWeb and the permission checks read it.
            web.GetWeb();

            if ((blnCheckSubsiteRights || web.IsRootWeb))
            {
                try
                {
                    blnOK = SPAccessClient.isUserSCAdmin(web, sCurrentUser);
                    if (!blnOK)
                    {
                        // A non-admin on a root web is only checked further when subsite rights or
                        // view-pages is requested. Otherwise blnOK stays false.
                        if ((blnCheckSubsiteRights | useViewPages))
                        {
                            Microsoft.SharePoint.SPBasePermissions permLevel = Microsoft.SharePoint.SPBasePermissions.ManageWeb;

                            if (useSecurityOverride)
                            {
                                // The permission is picked in a fixed order: ManageWeb by default,
                                // then the override permission, then ViewPages, which wins over
                                // both. For example, useSecurityOverride and useViewPages both
                                // true means ViewPages is checked.
                                permLevel = SPAccessC.GetCPUserPermission();
                            }
                            if (useViewPages)
                            {
                                permLevel = Microsoft.SharePoint.SPBasePermissions.ViewPages;
                            }
                            blnOK = DetailsClient.DoesUserHavePermission(web, permLevel);
                        }
                    }
                }
                catch
                {
                    blnOK = false;
                }
            }
            else
            {
                blnOK = true;
            }

            return blnOK;
        }

        /// <summary>
        /// Only a CPWebClient is checked against its parent site collection. Any other IxcCPWeb
        /// gets false without a call. The cached answer is used, because refreshCache is passed as
        /// false.
        /// </summary>
        public static bool isUserSCAdmin(IxcCPWeb web, string sCurrentUser)
        {
            CPWebClient webc = web as Belvovan.SPAccessCore.ClientOM.CPWebClient;
            if (webc != null)
            {
                IxcCPSite parentSite = web.ParentSite;
                return CommonWS.IsUserSCAdmin(sCurrentUser, parentSite.ID, parentSite.Url, false);
            }
            return false;
        }

        public static bool IsUserSCAdmin(Guid siteId, string siteUrl, string loginName, bool refreshCache = false)
        {
            return CommonWS.IsUserSCAdmin(loginName, siteId, siteUrl, refreshCache);
        }

        /// <summary>
        /// Follows the same decision rules as isSiteAccessible, but identifies the site by id and
        /// URL through CommonClient. It therefore works with any IxcCPWeb, not just CPWebClient.
        /// </summary>
        public static bool IsSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        {
            bool blnOK = false;
            if ((blnCheckSubsiteRights || web.IsRootWeb))
            {
                try
                {
                    // The web's own URL is passed as the site URL for the admin check.
                    blnOK = IsUserSCAdmin(web.GetSiteId(), web.Url, sCurrentUser);
                    if (!blnOK)
                    {
                        if ((blnCheckSubsiteRights | useViewPages))
                        {
                            Microsoft.SharePoint.SPBasePermissions permLevel = Microsoft.SharePoint.SPBasePermissions.ManageWeb;

                            if (useSecurityOverride)
                            {
                                permLevel = SPAccessC.GetCPUserPermission();
                            }
                            if (useViewPages)
                            {
                                permLevel = Microsoft.SharePoint.SPBasePermissions.ViewPages;
                            }
                            blnOK = CommonClient.DoesUserHasPermissions(web.GetSiteId(), web.Url, permLevel);
                        }
                    }
                }
                catch
                {
                    blnOK = false;
                }
            }
            else
            {
                blnOK = true;
            }

            return blnOK;
        }

        /// <summary>
        /// Convenience overload that throws away the error message.
        /// </summary>
        public static bool Authenticate(string login, string pwd)
        {
            string errorMessage;
            return Authenticate(login, pwd, out errorMessage);
        }

        /// <summary>
        /// Checks a hosted login in up to two steps. The first step is a forms cookie check or a
        /// principal lookup. If that does not authenticate, it falls back to opening the current
        /// web. Login and password are put in the session before the checks and removed again on
        /// any failure.
        /// </summary>
        public static bool Authenticate(string login, string pwd, out string errorMessage)
        {
            bool isAuthenticated = false;
            // Lowercased first, so the user values and session hold the same lower-case login that
            // the checks use.
            login = login.ToLower();
            errorMessage = String.Empty;
            string sHostedSiteUrl = CoreCommon.getAppSettings("HOSTEDCONFIGURL").ToLower();
            if (!SPAccessC.IsPrimarySiteConfigured() && sHostedSiteUrl.IndexOf("cpconfig") > -1)
            {
                sHostedSiteUrl = sHostedSiteUrl.Substring(0, sHostedSiteUrl.IndexOf("cpconfig"));
            }

            // Stores the password in the user values before any check runs; the checks below run
            // with these values in place.
            RelaxedS.SetCPUserValues(login).Pwd = pwd;

            HttpContext.Current.Session["AUTHHOSTED"] = login;
            HttpContext.Current.Session["AUTHHOSTEDPWD"] = pwd;

            if (DetailsA.isForms()) //forms
            {
                ClientContext context = new ClientContext(sHostedSiteUrl);
                Guid gResolve = Guid.Empty;
                // In forms mode, a missing cookie container ends the login at once. A cookie does
                // not set isAuthenticated, so a forms login still goes on to the current-web check
                // below.
                if (SPAccessClientC.GetHelperExplicit(gResolve.ToString(), login, ref  pwd, context, true).CookieContainer == null)
                {
                    HttpContext.Current.Session.Remove("AUTHHOSTED");
                    HttpContext.Current.Session.Remove("AUTHHOSTEDPWD");
                    return false;
                }
            }
            else
            {
                //Verify that the login exists
                try
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Making a web service call to resolve the login " + login, Navigation.NavigationTimingSwitch);
                    // The login counts as found if at least one returned principal is resolved. A
                    // null array or no resolved entries leaves it unauthenticated and moves on to
                    // the fallback.
                    PrincipalInfo[] aInfos = CommonClient.ResolvePrincipals(login, sHostedSiteUrl, Guid.Empty);
                    if (aInfos != null)
                    {
                        if ((aInfos.Where(info => info.IsResolved)).Any())
                        {
                            isAuthenticated = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Failed to resolve the principal " + login + ". " + ex.ToString(), Navigation.NavigationTimingSwitch);
                    isAuthenticated = false;
                }

            }

            if (!isAuthenticated)
            {
                // Fallback check: if the current web can be opened with the values stored above,
                // the login is accepted. Any exception fails the login, and its message goes back
                // to the caller.
                try
                {
                    SPAccessA.GetCurrentWeb();
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("User {0} authentication is successfull.", login), Navigation.NavigationTimingSwitch);
                    isAuthenticated = true;
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("User {0} is failed access the config site. {1}", login, ex.ToString()), Navigation.NavigationTimingSwitch);
                    errorMessage = ex.Message;
                    isAuthenticated = false;
                }
            }

            // Removing the session entries on failure means a rejected login leaves no credentials
            // behind for later requests.
            if (!isAuthenticated)
            {
                HttpContext.Current.Session.Remove("AUTHHOSTED");
                HttpContext.Current.Session.Remove("AUTHHOSTEDPWD");
            }

            return isAuthenticated;
        }

        //For O365 legacy
        public static bool AuthenticateAgainstTenant(string login, string pwd, out string errorMessage)
        {
            bool isAuthenticated = false;

            login = login.ToLower();

            errorMessage = String.Empty;

            string sHostedSiteUrl = CoreCommon.getAppSettings("HOSTEDCONFIGURL").ToLower();
            int index = sHostedSiteUrl.IndexOf(".sharepoint.com");
            if (index > -1)
            {
                sHostedSiteUrl = sHostedSiteUrl.Substring(0, index + 15);
            }

            RelaxedS.SetCPUserValues(login).Pwd = pwd;

            HttpContext.Current.Session["AUTHHOSTED"] = login;
            HttpContext.Current.Session["AUTHHOSTEDPWD"] = pwd;

            if (DetailsA.isForms()) //forms
            {
                ClientContext context = new ClientContext(sHostedSiteUrl);
                Guid gResolve = Guid.Empty;
                if (SPAccessClientC.GetHelperExplicit(gResolve.ToString(), login, ref  pwd, context, true).CookieContainer == null)
                {
                    HttpContext.Current.Session.Remove("AUTHHOSTED");
                    HttpContext.Current.Session.Remove("AUTHHOSTEDPWD");
                    return false;
                }
            }
            else
            {
                //Verify that the login exists
                try
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Making a web service call to resolve the login " + login, Navigation.NavigationTimingSwitch);
                    PrincipalInfo[] aInfos = CommonClient.ResolvePrincipals(login, sHostedSiteUrl, Guid.Empty);
                    if (aInfos != null)
                    {
                        if ((aInfos.Where(info => info.IsResolved)).Any())
                        {
                            isAuthenticated = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Failed to resolve the principal " + login + ". " + ex.ToString(), Navigation.NavigationTimingSwitch);
                    isAuthenticated = false;
                }

            }

            if (!isAuthenticated)
            {
                try
                {
                    // SharePointOnlineCredentials takes the password as a SecureString, so it is
                    // copied in one character at a time.
                    SecureString secureString = new SecureString();
                    foreach (char c in pwd.ToCharArray())
                    {
                        secureString.AppendChar(c);
                    }
                    ClientContext context = new ClientContext(sHostedSiteUrl);
                    SharePointOnlineCredentials credentials = new SharePointOnlineCredentials(login, secureString);
                    context.Credentials = credentials;
                    // ExecuteQuery sends the request with these credentials. Any exception it
                    // throws counts as a failed login, and its message is returned in
                    // errorMessage.
                    context.ExecuteQuery();
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("User {0} authentication is successfull.", login), Navigation.NavigationTimingSwitch);
                    isAuthenticated = true;
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("User {0} is failed access the config site. {1}", login, ex.ToString()), Navigation.NavigationTimingSwitch);
                    errorMessage = ex.Message;
                    isAuthenticated = false;
                }
            }

            if (!isAuthenticated)
            {
                HttpContext.Current.Session.Remove("AUTHHOSTED");
                HttpContext.Current.Session.Remove("AUTHHOSTEDPWD");
            }

            return isAuthenticated;
        }

        #endregion
    }
    #endregion

    #region SPACompatible
    /// <summary>
    /// Static entry points that hide which access layer does the work. Most members just forward to
    /// SPAccessClient, CommonClient, DetailsClient or CoreSPCompatible.
    /// </summary>
    public class SPACompatible
    {
        #region Common methods

        public static int VersionNumber()
        {
            return SPVersion.Version;
        }

        public static void SetAxdManage(object o, bool manage)
        {
            // Anything other than a ScriptLink is ignored without error.
            ScriptLink bl = o as ScriptLink;
            if (bl != null)
                bl.ManageAxdScripts = manage;
        }

        public static void GetUsersFromPeopleEditorControl(IxcPeopleEditor pplEd, ref string sUsers, bool blnValidate)
        {
            SPAccess14A.GetUsersFromPeopleEditorControl(pplEd, ref sUsers, blnValidate);
        }

        public static bool HasMultipleMatches(IxcPeopleEditor pplEd)
        {
            return SPAccess14A.HasMultipleMatches(pplEd);
        }

        public static bool IsClaimsEnabled(string url)
        {
            return SPAccess14C.IsClaimsEnabled(url);
        }

        public static INavigation GetNavigationClient(Navigation nav)
        {
            return new NavigationClient(nav);
        }

        /// <summary>
        /// Maps an operation code to an operation instance. Each operation accepts both its plain
        /// code and its "O365" code. Any other code, including null, returns null, so callers must
        /// handle that.
        /// </summary>
        public static Operations.OperationBase CreateVersionSpecificOperations(string OpCode)
        {
            Operations.OperationBase op = null;
            if (OpCode == "CreateManagedMetadata" || OpCode == "CreateManagedMetadataO365")
            {
                op = new Operations.CreateMetadataColumnOperation();
            }
            else if (OpCode == "SetColumnMetadata" || OpCode == "SetColumnMetadataO365")
            {
                op = new Operations.SetColumnMetadataOperation();
            }

            return op;
        }

        /// <summary>
        /// Constructs and returns a web object. 
        /// </summary>
        /// <param name="siteId">Site for which web needs to be returned.</param>
        /// <param name="WebId">Web for which web needs to be returned.</param>
        /// <returns>Instance of a IxcCPWeb</returns>
        public static IxcCPWeb GetWeb(Guid siteId, Guid WebId)
        {
            // Always builds a client-model web, whatever server model is in use.
            return new CPWebClient(siteId, WebId);
        }

        public static IxcCPWeb GetCurrentWeb()
        {
            return SPACompatible.GetWeb(Guid.Empty, Guid.Empty);
        }
        /// <summary>
        /// Constructs and returns a site object. 
        /// </summary>
        /// <param name="siteId">SiteCollection of site for which site object (IxcCPSite object) needs to be returned.</param>
        /// <returns>Instance of a IxcCPSite</returns>
        public static IxcCPSite GetSite(Guid siteId)
        {
            return CoreSPCompatible.GetSite(siteId);
        }

        public static IxcCPSite GetCurrentSite()
        {
            return GetSite(Guid.Empty);
        }

        public static int GetExperienceVersion(Guid siteid)
        {
            return CoreSPCompatible.GetExperienceVersion(siteid);
        }

        public static List<int> GetWAPExperienceRange(Guid wapid)
        {
            return CoreSPCompatible.GetWAPExperienceRange(wapid);
        }

        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        {
            return SPAccessClient.isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isUserFarmAdmin, useSecurityOverride, useViewPages);
        }

        public static bool Authenticate(string Login, string Pwd)
        {
            return SPAccessClient.Authenticate(Login, Pwd);
        }

        public static bool Authenticate(string Login, string Pwd, out string errorMessage)
        {
            return SPAccessClient.Authenticate(Login, Pwd, out errorMessage);
        }

        public static bool AuthenticateAgainstTenant(string Login, string Pwd, out string errorMessage)
        {
            return SPAccessClient.AuthenticateAgainstTenant(Login, Pwd, out errorMessage);
        }

        public static IxcPeopleEditor CreateClientPeopleEditor()
        {
            return new xcPeopleEditorClient() { Rows = 3, Columns = 20 };
        }

        public static Guid GetGuid(SPSiteContainer site)
        {
            // A null container or any type other than SPSiteContainerClient returns Guid.Empty.
            Belvovan.SPAccessCore.ClientOM.SPSiteContainerClient scc = site as Belvovan.SPAccessCore.ClientOM.SPSiteContainerClient;
            if (scc != null)
                return scc.guid;
            return Guid.Empty;
        }

        public static bool DoesUserHavePermission(IxcCPWeb web, SPBasePermissions perm)
        {
            return DetailsClient.DoesUserHavePermission(web, perm);
        }

        public static bool CheckListSecurity(IxcCPList host, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser, bool isReport)
        {
            // The host must be a CPListClient; any other IxcCPList fails on this cast.
            return DetailsClient.CheckListSecurity(((CPListClient)host).GetList(), isUserSCAdmin, oUser, sCurrentUser, isReport);
        }

        public static bool DoesUserHavePermission(IxcCPList list, SPBasePermissions perm)
        {
            return DetailsClient.DoesUserHavePermission(list, perm);
        }

        /// <summary>
        /// Stores configuration through the client path or the server path. useFreshWeb only
        /// affects the server path. Once either path finishes, the PureSP flag and the version
        /// number in CoreCommon are refreshed.
        /// </summary>
        public static void StoreConfigSettings(bool useFreshWeb)
        {
            if (SPAccessC.isClientOM)
            {
                CommonClient.StoreConfigSettings();
            }
            else
            {
                ConfSetMethods.StoreConfigSettings(useFreshWeb);
            }

            CoreCommon.isPureSP = SNames.IsTrue("PureSP");
            CoreCommon.VersionNumber = SPACompatible.VersionNumber();
        }

        public static XmlDocument GetCustomizedTreeSP(string fileName, bool blnCustomize, Navigation nav, string cnamelong, string cnameshort, string sModel)
        {
            return SPAccessClient.GetCustomizedTreeSP(fileName, blnCustomize, nav, cnamelong, cnameshort, sModel);
        }

        public static void ProcessJob4Hosted(xcJobDataContract job, ProgressMonitor pm, List<PTTreeNode> selection)
        {
            CommonClient.ProcessJobForHosted(job, pm, selection);
        }

        internal static System.Data.DataSet ProcessReport4Hosted(object invoker, object[] myParamValues, string methodName, ParameterInfo[] methodParms)
        {
            return CommonClient.ProcessReportForHosted(invoker, myParamValues, methodName, methodParms);
        }

        public static void SetDiscoveryMethod()
        {
            if (SPAccessC.isClientOM)
            {
                // Only in client mode is the hosted discovery delegate set. Otherwise whatever
                // delegate was already assigned stays.
                Operations.DiscoveryOperation.RunDiscovery4HostedMethod = CommonClient.RunDiscovery4Hosted;
            }
        }

        public static List<PTTreeNode> SplitFarmSelection(List<PTTreeNode> selection)
        {
            // Runs the split for the current user's name.
            return SplitFarmSelection(selection, SPAccessC.GetUserName());
        }

        public static List<PTTreeNode> SplitFarmSelection(List<PTTreeNode> selection, string currentUser)
        {
            return CommonClient.SplitFarmSelection(selection, currentUser);
        }

        public static List<SPSiteContainer> FilterSiteCollections(List<SPSiteContainer> hostedSites, bool IncludeOneDrive)
        {
            return CommonClient.FilterSiteCollections(hostedSites, IncludeOneDrive);
        }

        public static string GetCurrentUserPassword(string Login)
        {
            return CommonClient.GetCurrentUserPassword(Login);
        }

        public static void UpdateCancelStatus()
        {
            CommonClient.UpdateCancelStatus();
        }

        /// <summary>
        /// This overload never security-trims, because it passes false. Use the overload below to
        /// choose. In both, nav must be a NavigationClient, such as one from GetNavigationClient,
        /// or the cast throws.
        /// </summary>
        internal static void AddSiteCollections(List<SPSiteContainer> hostedSites, XmlDocument xmldoc, XmlNode node,
            int iWapNodeId, string sUser, bool isFullDiscovery, bool isSearchTree, INavigation nav)
        {
            ((NavigationClient)nav).AddSiteCollections(hostedSites, xmldoc, node, iWapNodeId, sUser, isFullDiscovery, isSearchTree, false);
        }

        internal static void AddSiteCollections(List<SPSiteContainer> hostedSites, XmlDocument xmldoc, XmlNode node,
            int iWapNodeId, string sUser, bool isFullDiscovery, bool isSearchTree, INavigation nav, bool doSecurityTrim)
        {
            ((NavigationClient)nav).AddSiteCollections(hostedSites, xmldoc, node, iWapNodeId, sUser, isFullDiscovery, isSearchTree, doSecurityTrim);
        }

        /// <summary>
        /// Like the other navigation helpers, nav must be a NavigationClient for this cast to
        /// succeed.
        /// </summary>
        internal static void PopulateGroupsUsers(XmlNode node, PTTreeNode nd, INavigation nav)
        {
            ((NavigationClient)nav).PopulateGroupUsers(node, nd);
        }

        internal static void PopulateLists(XmlNode node, PTTreeNode nd, INavigation nav)
        {
            ((NavigationClient)nav).PopulateLists(node, nd);
        }

        #endregion


        /// <summary>
        /// Version of the server-side scripts this build ships: they are built and deployed with
        /// this assembly, so they carry its version.
        /// </summary>
        public static readonly string SERVER_SIDE_SCRIPT_VERSION = typeof(SPACompatible).Assembly.GetName().Version.ToString();
    }

    #endregion
}

namespace Belvovan.Services
{
    #region WCF Services

    #region Service Factory

    /// <summary>
    /// Builds the WCF hosts for these services and sets their endpoints up for basic HTTP and
    /// HTTPS.
    /// </summary>
    public class BelvovanWCFFactory : Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHostFactory
    {
        /// <summary>
        /// Static, so one switch controls tracing for every host this factory creates.
        /// </summary>
        public static TraceSwitch WCFTraceSwitch = new TraceSwitch("WCFTrace", "Switch for WCF tracing");
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Keeps only HTTP and HTTPS base addresses. Others, such as net.tcp, are dropped
            // before the host is built.
            IEnumerable<Uri> urls = baseAddresses.Where(ba => ba.Scheme.Equals(Uri.UriSchemeHttp) || ba.Scheme.Equals(Uri.UriSchemeHttps)).Select(ba => ba);
            ServiceHost svcHost = null;
            svcHost = new Microsoft.SharePoint.Client.Services.MultipleBaseAddressBasicHttpBindingServiceHost(serviceType, urls.ToArray());
            if (svcHost != null)
            {
                // Tracing is added to every host, whether or not metadata is enabled.
                svcHost.Description.Behaviors.Add(new TracingBehavior());
                // Metadata publishing is only turned on when the inbound URL setting has a value.
                if (Belvovan.Lib.LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL") != "")
                {
                    string myHttpProtocol = Belvovan.Lib.LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL");
                    if (!string.IsNullOrEmpty(myHttpProtocol))
                    {
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("In CreateServiceHost: INBOUNDCONTROLPOINTURL has value {0}.", myHttpProtocol),
                            BelvovanWCFFactory.WCFTraceSwitch);
                        //TO ENABLE METADATA EXCHANGE
                        string scheme = myHttpProtocol.ToLower().Contains("https:") ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
                        Uri url = urls.FirstOrDefault(u => u.Scheme == scheme);
                        if (url != default(Uri))
                        {
                            if (url.Scheme == Uri.UriSchemeHttp)
                            {
                                var mBehavior = new ServiceMetadataBehavior();
                                mBehavior.HttpGetEnabled = true;
                                mBehavior.HttpGetUrl = url;
                                svcHost.Description.Behaviors.Add(mBehavior);
                            }
                            else
                            {
                                var mBehavior = new ServiceMetadataBehavior();
                                mBehavior.HttpsGetEnabled = true;
                                mBehavior.HttpsGetUrl = url;
                                svcHost.Description.Behaviors.Add(mBehavior);
                            }
                        }
                    }
                }


                // Bindings are replaced when the host opens rather than here, because the
                // endpoints are not yet in the description at this point.
                svcHost.Opening += new EventHandler(OnHost_Opening);
            }
            return svcHost;
        }

        /// <summary>
        /// Replaces each endpoint's binding with a named BasicHttpBinding from configuration,
        /// chosen by the endpoint's listen scheme. Both named bindings must exist in the
        /// configuration file, or constructing them throws and the host fails to open.
        /// </summary>
        void OnHost_Opening(object sender, EventArgs e)
        {
            ServiceHost host = sender as ServiceHost;
            if (host.Description != null && host.Description.Endpoints != null)
            {
                foreach (var item in host.Description.Endpoints)
                {
                    if (item != null && item.Binding != null)
                    {
                        if (item.ListenUri.Scheme == Uri.UriSchemeHttps)
                        {
                            item.Binding = new BasicHttpBinding("customBasicHttpBindingServerSSL");
                        }
                        else
                        {
                            item.Binding = new BasicHttpBinding("customBasicHttpBindingServer");
                        }
                        // Logs the resulting security mode and transport credential type, so a
                        // binding mismatch shows up in the trace.
                        string sInfo = string.Format("Server Bindings for {0} service, Uri Scheme {1}, Security Mode {2}, CredentialType {3}",
                                item.Name, item.ListenUri.Scheme, ((BasicHttpBinding)item.Binding).Security.Mode.ToString(), ((BasicHttpBinding)item.Binding).Security.Transport.ClientCredentialType.ToString());
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, sInfo, BelvovanWCFFactory.WCFTraceSwitch);
                    }
                }
            }
        }
        static void ConfigureBasicHttpBinding(BasicHttpBinding basicBinding)
        {
        }

    }

    #endregion

    #region service contracts
    #region IClaimsUtilityService

    /// <summary>
    /// Requires ASP.NET compatibility mode. Exception details are included in faults, and each
    /// method wraps errors in a CPException fault.
    /// </summary>
    [Microsoft.SharePoint.Client.Services.BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ClaimsUtilityService : WCFServiceBase, IClaimsUtilityService
    {
        public bool IsWebApplicationClaimsEnabled(string url)
        {
            try
            {
                return VersionCompatible.IsClaimsEnabled(url);
            }
            catch (Exception ex)
            {
                throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
            }
        }

        public bool IsWebApplicationClaimsEnabledEx(string[] urls)
        {
            try
            {
                // Returns true at the first URL with claims enabled and does not check the rest.
                // An empty array gives false. A null array throws, and the error returns as a
                // fault.
                if (urls.Any(i => VersionCompatible.IsClaimsEnabled(i)))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
            }
        }

        public string GetNormalizedNameFromClaim(PTTreeNode userNode)
        {
            try
            {
                // Before version SPV14 no normalization is tried, and the method returns null.
                if (VersionCompatible.VersionNumber < SPVersion.SPV14)
                    return null;

                // The site and web are opened from the node's GUIDs and disposed by the using
                // blocks, even when the lookup throws.
                using (SPSite spSite = new SPSite(userNode.SITEGUID))
                {
                    using (SPWeb web = spSite.AllWebs[userNode.WEBGUID])
                    {
                        return CoreSPCompatible.GetNormalizedNameFromClaim(web, userNode.name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this fault carries the full exception text, not just
                // the message.
                throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.ToString() });
            }
        }
        public bool IsRecycleBinEnabled(string url)
        {
            // Unlike the other methods here, errors are not wrapped in a CPException fault.
            return galsaRio.Logic.Common.IsRecycleBinEnabled(url);
        }
    }

    #endregion
    #endregion

    #endregion
}
