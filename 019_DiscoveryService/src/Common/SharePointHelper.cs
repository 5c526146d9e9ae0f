/*
 * Provides static SharePoint helpers for the discovery service. It builds a base URL from a farm
 * property and reads key/value settings from a list on that site. It also checks a timer job,
 * admin groups, web application policies and site lock states, and finds usage and analytics
 * database connection strings. Most calls run under RunWithElevatedPrivileges and open a new
 * SPSite on the URL from GetControlPointSiteUrl each time, so nothing is cached between calls.
 * Connection strings flow from GetAllSSPConnectionStrings to GetSSPConnectionString, then
 * GetActivityConnections, then GetGlobalProviderConnection (through getAppSettings). When no
 * global setting applies, it falls back to the usage database and to GetWAConnectionString or
 * GetWAConnString14, chosen by major build version. Many failures are logged or swallowed and
 * become "", false, null or FullyLocked, and HidePassword masks passwords before connection
 * strings reach the log.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Xml;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;

namespace DiscoveryService.Common
{
    internal class SharePointHelper
    {
        #region Constants

        /// <summary>
        /// Internal names of the key and value columns in the settings list.
        /// GetConfigSettingByKeyAndSPQuery falls back to Title when an item lacks the key column,
        /// and getAppSettings reads the value column only when the item has it.
        /// </summary>
        private const string LIST_KEY_COLUMN_NAME = "Parameter_x0020_Name";
        private const string LIST_VALUE_COLUMN_NAME = "Parameter_x0020_Value";

        #endregion Constants

        #region SharePoint Utility methods

        /// <summary>
        /// Major part of the local farm's build version. GetWAConnectionString reads the same
        /// number directly from SPFarm.Local rather than through this property.
        /// </summary>
        public static int SPVersion
        {
            get
            {
                return SPFarm.Local.BuildVersion.Major;
            }
        }

        public static Guid FarmId
        {
            get
            {
                return SPFarm.Local.Id;
            }
        }

        /// <summary>
        /// Opens the site at the URL from GetControlPointSiteUrl under elevated privileges and
        /// returns its last security-change time. Exceptions from opening the site are not caught
        /// here and reach the caller.
        /// </summary>
        public static DateTime getControlPointsLastModifiedDate()
        {
            string ControlPointUrl = GetControlPointSiteUrl();
            var LastModified = DateTime.MinValue;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(ControlPointUrl))
                {
                    LastModified = site.LastSecurityModifiedDate;
                }
            });
            return LastModified;
        }

        /// <summary>
        /// Returns the application pool account of the web application hosting that site, with
        /// everything up to and including the first pipe removed. "prefix|name" becomes "name"; a
        /// value without a pipe comes back whole, because IndexOf gives -1, the +1 makes the count
        /// 0, and Remove removes nothing.
        /// </summary>
        public static string getControlPointAppPoolAccount()
        {
            string ControlPointUrl = GetControlPointSiteUrl();
            var AccountName = "";
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(ControlPointUrl))
                {
                    AccountName = site.WebApplication.ApplicationPool.Username.Remove(0, site.WebApplication.ApplicationPool.Username.IndexOf("|") + 1);
                }
            });
            return AccountName;
        }

        /// <summary>
        /// Reports whether the job with the fixed name below, among the job definitions of the
        /// site's web application, is disabled.
        /// </summary>
        public static bool IsDiscoveryTimerJobDisabled()
        {
            var ControlPointUrl = GetControlPointSiteUrl();
            //empty URL - so fhe routine is called before ControlPoint Web Application installation
            if (string.IsNullOrEmpty(ControlPointUrl))
                return true;
            // A missing job, or any exception (including SingleOrDefault finding more than one job
            // of that name), leaves this false, so only a single found and disabled job yields
            // true.
            var IsDisabled = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    using (SPSite site = new SPSite(ControlPointUrl))
                    {
                        var spJob = (from jobDefinition in site.WebApplication.JobDefinitions where jobDefinition.Name == "BelvovanFullDiscovery" select jobDefinition).SingleOrDefault();
                        if (spJob != null)
                            IsDisabled = spJob.IsDisabled;
                    }
                }
                catch
                {
                }
            });
            return IsDisabled;
        }

        /// <summary>
        /// Reads one setting: finds the list item whose key equals KeyName in the settings list and
        /// returns its value column as text, or "" when nothing matches.
        /// </summary>
        public static string getAppSettings(string KeyName)
        {
            string value = "";
            var ControlPointUrl = GetControlPointSiteUrl();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    using (SPSite site = new SPSite(ControlPointUrl))
                    {
                        // OpenWeb() without arguments opens the web addressed by the URL given to
                        // SPSite; it is disposed explicitly after the lookup.
                        var cpRootWeb = site.OpenWeb();
                        var spItem = GetConfigSettingByKeyAndSPQuery(GetConfigList(cpRootWeb, "ControlPoint Settings"), KeyName);

                            if (spItem != null && spItem.Fields.ContainsField(LIST_VALUE_COLUMN_NAME))
                            {
                                // A value column that exists but holds null yields an empty string
                                // rather than a NullReferenceException.
                                value = spItem[LIST_VALUE_COLUMN_NAME] == null ? string.Empty : spItem[LIST_VALUE_COLUMN_NAME].ToString();
                            }
                        cpRootWeb.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Errors opening the site or reading the list are logged with the key, and the
                    // method then returns "". A list that is simply absent gives a null item and
                    // "" without an error.
                    Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Cannot get Config Setting: {0} - {1}", KeyName, ex.ToString()), TraceSwitches.GeneralTrace, true);                    
                }
            });
            if (string.IsNullOrEmpty(value))
                return "";
            return value;
        }

        /// <summary>
        /// Builds the base URL used by most helpers: the stored site URL from the farm property bag
        /// plus a layouts folder suffix. A slash is added only when the stored value lacks a
        /// trailing one, so it is never doubled.
        /// </summary>
        public static string GetControlPointSiteUrl()
        {
            string cp = string.Empty;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPFarm farm = SPFarm.Local;
                if (farm != null && farm.Properties != null)
                {
                    try
                    {
                        // If the property is missing, the Hashtable indexer returns null and
                        // ToString throws. The empty catch then leaves cp as "", which
                        // IsDiscoveryTimerJobDisabled treats as not yet installed.
                        cp = farm.Properties["ControlPointSiteURL"].ToString();
                        string suffix = cp.EndsWith("/") ? "_layouts/belvovan/" : "/_layouts/belvovan/";
                        cp += suffix;
                    }
                    catch
                    {
                    }
                }
            });
            return cp;
        }

        /// <summary>
        /// Lists the members of the site's Business Administrators group as CPUserDetails, with
        /// names passed through AccessableObjects.DeClaimName and lowercased. There is no try
        /// around opening the site, so those errors reach the caller.
        /// </summary>
        public static List<CPUserDetails> GetBusinessAdminUsers()
        {
            List<CPUserDetails> userlist = new List<CPUserDetails>();
            string ControlPointUrl = GetControlPointSiteUrl();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(ControlPointUrl))
                {
                    var rootWeb = site.OpenWeb();
                    SPGroup cpGroup = null;
                    try
                    {
                        // The group indexer throws when no such group exists; that case is logged
                        // at verbose level and an empty list is returned.
                        cpGroup = rootWeb.Groups["Business Administrators"];
                    }
                    catch
                    {
                        Log.Instance.WriteTrace(TraceLevel.Verbose, "Business Admin Group List not found", TraceSwitches.BAUsers, true);
                    }
                    if (cpGroup != null)
                    {
                        SPUserCollection oUsers = cpGroup.Users;
                        if (oUsers != null)
                        {
                            foreach (SPUser user in oUsers)
                            {
                                string loginname = "";
                                // Domain groups are keyed by display name and individual users by
                                // login name, so the loginname value comes from different
                                // properties for the two kinds.
                                if (user.IsDomainGroup)
                                    loginname = AccessableObjects.DeClaimName(user.Name).ToLower();
                                else
                                    loginname = AccessableObjects.DeClaimName(user.LoginName).ToLower();
                                userlist.Add(new CPUserDetails(user.ID, loginname, user.Name, user.IsDomainGroup, user.IsSiteAdmin));
                            }
                        }
                    }
                    rootWeb.Dispose();
                }
            });
            return userlist;
        }

        /// <summary>
        /// Looks up a farm object by id and returns it only if it is a web application; an object
        /// of another type gives null through the as cast.
        /// </summary>
        public static SPWebApplication GetWebApplication(Guid Id)
        {
            return SPFarm.Local.GetObject(Id) as SPWebApplication;
        }

        /// <summary>
        /// Finds a list by its root folder name (its URL segment), compared case-insensitively, not
        /// by its title. Returns the first match, or null for no match or a null web.
        /// </summary>
        public static SPList GetConfigList(SPWeb web, string listName)
        {
            SPList configList = null;
            if (web == null)
                return configList;
            // Cast is needed because SPListCollection is not a generic enumerable; the query is
            // evaluated lazily by Any and FirstOrDefault.
            var matches = web.Lists.Cast<SPList>()
                .Where(list =>
                    list.RootFolder.Name.Equals(listName, StringComparison.InvariantCultureIgnoreCase));
            if (matches != null && matches.Any())
                configList = matches.FirstOrDefault();
            return configList;
        }

        /// <summary>
        /// Loads the list's items with an empty SPQuery and scans them in order. Returns the first
        /// item whose key equals the given key by case-sensitive ==, or null for a null list or no
        /// match.
        /// </summary>
        private static SPListItem GetConfigSettingByKeyAndSPQuery(SPList spList, string key)
        {
            SPListItem configItem = null;
            if (spList != null)
            {
                var qry = new SPQuery();
                SPListItemCollection items = spList.GetItems(qry);
                foreach (SPListItem item in items)
                {
                    try
                    {
                        // Items of lists without the key column are matched on Title instead, so a
                        // list keyed only by title also works.
                        if (item.Fields.ContainsField(LIST_KEY_COLUMN_NAME))
                        {
                            if (item[LIST_KEY_COLUMN_NAME].ToString() == key)
                            {
                                configItem = item;
                                break;
                            }
                        }
                        else
                            if (item["Title"].ToString() == key)
                        {
                            configItem = item;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null key or Title value throws on ToString; the error is logged with
                        // the key and the scan continues with the next item instead of stopping.
                        Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Cannot get Config Setting by key: {0} - {1}", key, ex.ToString()), TraceSwitches.GeneralTrace, true);
                    }
                }
            }
            return configItem;
        }

        /// <summary>
        /// Decodes an encoded claim login into its value through the local claim provider manager;
        /// returns null when no manager is available.
        /// </summary>
        public static string DecodeClaim(string LoginName)
        {
            String sUserName = null;

            SPClaimProviderManager mgr = SPClaimProviderManager.Local;
            if (mgr != null)
            {
                sUserName = mgr.DecodeClaim(LoginName).Value;
            }
            return sUserName;
        }

        /// <summary>
        /// Builds a Windows logon-name claim for the login and returns its encoded string form;
        /// returns null when the local claim provider manager is unavailable.
        /// </summary>
        public static String EncodeClaim(String userLogin)
        {
            String SID = null;

            SPClaimProviderManager mgr = SPClaimProviderManager.Local;
            if (mgr != null)
            {
                SPClaim newClaim = new SPClaim(SPClaimTypes.UserLogonName,
                                                userLogin,
                                                System.Security.Claims.ClaimValueTypes.String,
                                                SPOriginalIssuers.Format(SPOriginalIssuerType.Windows));

                SID = mgr.EncodeClaim(newClaim);
            }

            return SID;
        }

        /// <summary>
        /// Looks the user up first among SiteUsers, then among AllUsers. Each indexer throws when
        /// the user is absent, and null is returned when both fail.
        /// </summary>
        public static SPUser FindUserInSPWeb(SPWeb spweb, string user)
        {
            SPUser retUser = null;
            try
            {
                retUser = spweb.SiteUsers[user];
            }
            catch
            {
                try
                {
                    retUser = spweb.AllUsers[user];
                }
                catch
                {
                }
            }
            return retUser;
        }

        /// <summary>
        /// Compares against the raw pool user name, lowercased but with any pipe prefix kept, so
        /// the caller must pass an already lowercased name. The literal system account name also
        /// counts as the pool user.
        /// </summary>
        public static bool IsPoolUser(SPWeb web, string sCurrentLower)
        {
            return (web.Site.WebApplication.ApplicationPool.Username.ToLower() == sCurrentLower
                    || sCurrentLower == "sharepoint\\system");
        }

        /// <summary>
        /// Returns true when the current user, or any group in GroupsUserBelongsto, is named in a
        /// web application policy whose role is site admin or full control.
        /// </summary>
        public static bool IsWapPolicyUser(SPSite site, String currentUser, List<string> GroupsUserBelongsto)
        {
            bool isSiteAdmin = false;
            var isClaimsAuth = site.WebApplication.UseClaimsAuthentication;
            // Both the current user and each policy name pass through DeClaimName and are
            // lowercased, so entries in GroupsUserBelongsto must already be lowercased to match.
            var sCurrentUserToLower = AccessableObjects.DeClaimName(currentUser).ToLower();
            foreach (SPPolicy p in site.WebApplication.Policies)
            {
                var policUserToLower = AccessableObjects.DeClaimName(p.UserName).ToLower();
                foreach (SPPolicyRole role in p.PolicyRoleBindings)
                {
                    if (role.IsSiteAdmin || role.Type == SPPolicyRoleType.FullControl)
                    {
                        Log.Instance.WriteTrace(TraceLevel.Verbose, "Is Site Admin user on policy:  user = " + sCurrentUserToLower + ", policy group or user = " + policUserToLower, TraceSwitches.TraverseUserRights, true);
                        // A direct name match sets the flag, otherwise the group list decides.
                        // Both loops stop at the first qualifying role, so a later role cannot
                        // reset a true result.
                        if (policUserToLower == sCurrentUserToLower)
                            isSiteAdmin = true;
                        else if (GroupsUserBelongsto.Count > 0)
                            isSiteAdmin = GroupsUserBelongsto.Contains(policUserToLower);
                    }
                    if (isSiteAdmin)
                        break;
                }
                if (isSiteAdmin)
                    break;
            }
            return isSiteAdmin;
        }

        /// <summary>
        /// Checks membership in the Farm Administrators group of the central administration web
        /// application, using its first site collection and that collection's first web; both are
        /// disposed by the using blocks.
        /// </summary>
        public static bool IsFarmAdmin(string loginName)
        {
            bool isFarmAdmin = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                var adminWebApp = SPAdministrationWebApplication.Local;
                using (var adminSite = adminWebApp.Sites[0])
                using (var rootWeb = adminSite.AllWebs[0])
                {
                    SPGroup adminSG = rootWeb.SiteGroups["Farm Administrators"];
                    foreach (SPUser user in adminSG.Users)
                    {
                        // Login names are compared lowercased and whole, so the caller must pass
                        // the same form, claims-encoded or plain, that the group stores.
                        if (user.LoginName.ToLower() == loginName.ToLower())
                        {
                            isFarmAdmin = true;
                            break;
                        }
                    }
                }
            });
            return isFarmAdmin;
        }

        /// <summary>
        /// Uses the application pool account of the configured site's web application, as returned
        /// by getControlPointAppPoolAccount, as the identity to check.
        /// </summary>
        public static bool IsWebAppConfigured(SPWebApplication spWA)
        {
            string infoAppPoolIdentity = getControlPointAppPoolAccount();
            return IsWebAppConfigured(spWA, infoAppPoolIdentity);
        }

        /// <summary>
        /// True when username is the web application's pool account (pipe prefix removed, compared
        /// case-insensitively), or when this is central administration and the current user is a
        /// farm administrator. It is also true when a policy for that user holds a full-control
        /// role.
        /// </summary>
        public static bool IsWebAppConfigured(SPWebApplication spWA, String username)
        {
            bool isConfigured = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                if (spWA.ApplicationPool.Username.Remove(0, spWA.ApplicationPool.Username.IndexOf("|") + 1).ToLower() == username.ToLower()
                    || (spWA.IsAdministrationWebApplication && SPFarm.Local.CurrentUserIsAdministrator(true)))
                {
                    isConfigured = true;
                    // return exits only the elevated delegate; the method itself returns the flag
                    // afterwards.
                    return;
                }
                else
                {
                    foreach (SPPolicy p in spWA.Policies)
                    {
                        // Policy user names get the same pipe-prefix stripping as the pool
                        // account, so "prefix|name" in a policy matches a plain "name".
                        var policyUserName = p.UserName.Remove(0, p.UserName.IndexOf("|") + 1);
                        if (!isConfigured && policyUserName.ToLower() == username.ToLower())
                        {
                            foreach (SPPolicyRole role in p.PolicyRoleBindings)
                            {
                                if (role.Type == SPPolicyRoleType.FullControl)
                                {
                                    isConfigured = true;
                                }
                            }
                        }
                    }
                }
            });
            return isConfigured;
        }


        /// <summary>
        /// Maps a site collection's lock flags to a CPLock value. VersionNumber is consulted only
        /// in the write-locked branch.
        /// </summary>
        public static CPLock GetLock(SPSite spsite, int VersionNumber)
        {
            try
            {
                if (spsite.WriteLocked == false)
                {
                    try
                    {
                        // With CatchAccessDeniedException off, an access-denied read surfaces as
                        // UnauthorizedAccessException instead of SharePoint's own access-denied
                        // handling, and that case is reported as ReadOnlyLockedPreSP2. The setting
                        // stays off on the passed site object afterwards.
                        spsite.CatchAccessDeniedException = false;
                        //just making sure site is accessiable;
                        int webCount = spsite.RootWeb.Webs.Count;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return CPLock.ReadOnlyLockedPreSP2;
                    }
                    // Accessible and not write-locked: the ReadOnly flag gives ReadOnlyLocked,
                    // otherwise the result is NotLocked.
                    if (spsite.ReadOnly)
                        return CPLock.ReadOnlyLocked;
                    return CPLock.NotLocked;
                }
                else
                {
                    // Write-locked branch: with VersionNumber 14 or higher a read-only site is
                    // ReadOnlyLocked. Write-locked but readable gives WriteLocked, and write- and
                    // read-locked gives FullyLocked.
                    if (VersionNumber >= 14 && spsite.ReadOnly)
                        return CPLock.ReadOnlyLocked;
                    if (spsite.WriteLocked && !spsite.ReadLocked)
                        return CPLock.WriteLocked;
                    return CPLock.FullyLocked;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Info, ex.ToString(), TraceSwitches.TraverseHierarchy, true);
                // Any other failure is logged at info level and treated as FullyLocked.
                return CPLock.FullyLocked;
            }
        }

        /// <summary>
        /// Finds the analytics database connection string for a web application through its service
        /// application proxies. Proxy, service and database types are matched by full type-name
        /// strings rather than by type checks.
        /// </summary>
        public static string GetWAConnectionString(SPWebApplication webApp)
        {
            string AnalyticsConnectionString = "";
            SPFarm farm = SPFarm.Local;
            int SPVersion = farm.BuildVersion.Major;
            // Major version 14 looks for the web analytics proxy and hands each farm service to
            // GetWAConnString14. Any other version looks for the search proxy and reads the search
            // analytics reporting database.
            string objTypeNameWAOrSearch = SPVersion == 14
                                          ? "Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsServiceApplicationProxy"
                                          : "Microsoft.Office.Server.Search.Administration.SearchServiceApplicationProxy";
            try
            {
                foreach (SPServiceApplicationProxy pxy in webApp.ServiceApplicationProxyGroup.Proxies)
                {
                    if (pxy.GetType().ToString() == objTypeNameWAOrSearch)
                    {
                        // The wanted proxy is treated as an IIS web service proxy; its endpoint
                        // URI is what GetWAConnString14 matches against service application ids.
                        Uri endpoint = ((SPIisWebServiceApplicationProxy)pxy).ServiceEndpointUri;
                        foreach (SPService svc in farm.Services)
                        {
                            if (SPVersion == 14)
                            {
                                string cs = GetWAConnString14(endpoint, svc);
                                if (cs != "")
                                {
                                    AnalyticsConnectionString = cs;
                                    // The first service that yields a non-empty string wins;
                                    // services that yield "" are skipped with continue.
                                    break;
                                }
                                continue;
                            }
                            else if (svc.GetType().ToString() == "Microsoft.SharePoint.Administration.SPDatabaseService" && svc.Instances.Count > 0)
                            {
                                foreach (SPServiceInstance inst in svc.Instances)
                                {
                                    var dbInst = inst as SPDatabaseServiceInstance;
                                    if (dbInst != null)
                                    {
                                        foreach (SPDatabase db in dbInst.Databases)
                                        {
                                            if (db.GetType().ToString() == "Microsoft.Office.Server.Search.Administration.SearchAnalyticsReportingDatabase")
                                            {
                                                AnalyticsConnectionString = db.DatabaseConnectionString;
                                                // This break leaves only the database loop; other
                                                // instances are still scanned, so a match in a later
                                                // instance replaces an earlier one.
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Leaves the service loop after the first database service that
                                // has instances, whether or not a matching database was found.
                                break;
                            }
                        }
                        // Only the first proxy of the wanted type is used.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings, and the string found so far, or "", is
                // returned.
                Log.Instance.WriteTrace(TraceLevel.Warning, string.Format("Cannot get WA connection: {0}", ex.ToString()), TraceSwitches.TraverseSiteInfo, true);
            }
            return AnalyticsConnectionString;
        }

        /// <summary>
        /// Same search as the web application overload, starting from the site's web application;
        /// changes to one should be mirrored in the other.
        /// </summary>
        public static string GetWAConnectionString(SPSite site)
        {
            string AnalyticsConnectionString = "";
            SPFarm farm = SPFarm.Local;
            int SPVersion = farm.BuildVersion.Major;
            string objTypeNameWAOrSearch = SPVersion == 14
                                          ? "Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsServiceApplicationProxy"
                                          : "Microsoft.Office.Server.Search.Administration.SearchServiceApplicationProxy";
            try
            {
                foreach (SPServiceApplicationProxy pxy in site.WebApplication.ServiceApplicationProxyGroup.Proxies)
                {
                    if (pxy.GetType().ToString() == objTypeNameWAOrSearch)
                    {
                        Uri endpoint = ((SPIisWebServiceApplicationProxy)pxy).ServiceEndpointUri;
                        foreach (SPService svc in farm.Services)
                        {
                            if (SPVersion == 14)
                            {
                                string cs = GetWAConnString14(endpoint, svc);
                                if (cs != "")
                                {
                                    AnalyticsConnectionString = cs;
                                    break;
                                }
                                continue;
                            }
                            // A plain if here behaves like the other overload's else-if, because
                            // the version-14 branch always ends in break or continue.
                            if (svc.GetType().ToString() == "Microsoft.SharePoint.Administration.SPDatabaseService" && svc.Instances.Count > 0)
                            {
                                foreach (SPServiceInstance inst in svc.Instances)
                                {
                                    var dbInst = inst as SPDatabaseServiceInstance;
                                    if (dbInst != null)
                                    {
                                        foreach (SPDatabase db in dbInst.Databases)
                                        {
                                            if (db.GetType().ToString() == "Microsoft.Office.Server.Search.Administration.SearchAnalyticsReportingDatabase")
                                            {
                                                AnalyticsConnectionString = db.DatabaseConnectionString;
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Warning, string.Format("Cannot get WA connection: {0}", ex.ToString()), TraceSwitches.TraverseSiteInfo, true);
            }
            return AnalyticsConnectionString;
        }

        /// <summary>
        /// Flattens farm services into their service applications, then into each application's
        /// service instances, and keeps applications that have an instance on myServer. An
        /// application with several instances on that server appears once per instance.
        /// </summary>
        public static List<SPServiceApplication> GetServiceApplications(SPFarm myFarm, SPServer myServer)
        {
            List<SPServiceApplication> myAppList = new List<SPServiceApplication>();
            try
            {
                myAppList = myFarm.Services
                                .Cast<SPService>()
                                .SelectMany(
                                    service =>
                                        service.Applications.Cast<SPServiceApplication>(),
                                    (service, serviceApp) => new { service, serviceApp })
                                .SelectMany(
                                    c => c.serviceApp.ServiceInstances.Cast<SPServiceInstance>(),
                                    (c, serviceInst) => new { c, serviceInst })
                                .Where(c => c.serviceInst.Server == myServer)
                                .Select(c => c.c.serviceApp).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return myAppList;
        }

        /// <summary>
        /// For the web analytics web service, finds the application whose id ends the proxy
        /// endpoint path and returns its warehouse database connection string. Returns "" when any
        /// step finds nothing.
        /// </summary>
        public static string GetWAConnString14(Uri endpoint, SPService svc)
        {
            bool isLocalService = false;
            string AnalyticsConnectionString = "";
            if (svc.GetType().ToString() == "Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsWebService" && svc.Applications.Count > 0)
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Trying to find Analytics ConnectionString, islocalservice= {0}:{1}:{2}", isLocalService, endpoint.PathAndQuery, svc.Name), TraceSwitches.TraverseSiteInfo, true);
                foreach (SPServiceApplication sapp in svc.Applications)
                {
                    string id = sapp.Id.ToString();
                    if (!isLocalService)
                    {
                        // The id is lowercased with dashes removed and compared with the end of
                        // the lowercased endpoint path. Once one application matches,
                        // isLocalService stays true and later applications are skipped.
                        isLocalService = endpoint.AbsolutePath.ToLower().EndsWith(id.ToLower().Replace("-", ""));
                        if (isLocalService)
                        {
                            // WarehouseSubscriptions is read by reflection rather than through a
                            // typed reference; its string form is then parsed as XML.
                            PropertyInfo subscriptionsProperty = sapp.GetType().GetProperty("WarehouseSubscriptions");
                            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Trying to find Analytics ConnectionString #2, islocalservice= {0}:{1}", isLocalService, subscriptionsProperty == null), TraceSwitches.TraverseSiteInfo, true);
                            if (subscriptionsProperty != null)
                            {
                                object subscriptions = subscriptionsProperty.GetValue(sapp, null);
                                if (subscriptions != null)
                                {
                                    string subscriptionsXml = subscriptions.ToString();
                                    XmlDocument doc = new XmlDocument();
                                    doc.LoadXml(subscriptionsXml);
                                    if (doc.ChildNodes.Count > 0 && doc.ChildNodes[0].ChildNodes.Count > 0)
                                    {
                                        // Takes the inner text of the first child of the first
                                        // node and splits it on semicolons, using the first two
                                        // parts as server and database. For example "srv;db" gives
                                        // server "srv" and database "db"; fewer than two parts
                                        // skip the database search.
                                        string sDbConnectSettings = doc.ChildNodes[0].ChildNodes[0].InnerText;
                                        string[] serverDB = sDbConnectSettings.Split(new char[] { ';' });
                                        if (serverDB.Length >= 2)
                                        {
                                            // Each instance is cast directly to
                                            // SPDatabaseServiceInstance, so another instance type
                                            // would throw InvalidCastException; that reaches the
                                            // try block in GetWAConnectionString.
                                            foreach (SPServiceInstance inst in SPFarm.Local.Services.GetValue<SPDatabaseService>().Instances)
                                            {
                                                SPDatabaseServiceInstance dbinst = (SPDatabaseServiceInstance)inst;
                                                if (dbinst.Status == SPObjectStatus.Online)
                                                {
                                                    foreach (SPDatabase db in dbinst.Databases)
                                                    {
                                                        if (db.GetType().ToString().CompareTo("Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsWarehouseDatabase") == 0)
                                                        {
                                                            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Trying to find Analytics ConnectionString #3, database type= {0},sDb={1},db server={2},db name={3}, fff={4}",
                                                                db.GetType(), sDbConnectSettings, db.Server, db.Name, HidePassword(db.DatabaseConnectionString)), TraceSwitches.TraverseSiteInfo, true);

                                                            // A database matches when its server and name equal
                                                            // the parsed pair case-insensitively. Otherwise the
                                                            // data source and initial catalog of its own
                                                            // connection string are compared the same way.
                                                            var exp = db.Server.Name.ToLower() == serverDB[0].Trim().ToLower() && db.Name.ToLower() == serverDB[1].Trim().ToLower();
                                                            if (!exp)
                                                            {
                                                                if (!string.IsNullOrEmpty(db.DatabaseConnectionString) && db.DatabaseConnectionString.Trim() != "")
                                                                {
                                                                    SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(db.DatabaseConnectionString);
                                                                    exp = sqlBuilder.DataSource.Trim().ToLower() == serverDB[0].Trim().ToLower() && sqlBuilder.InitialCatalog.Trim().ToLower() == serverDB[1].Trim().ToLower();
                                                                }
                                                            }
                                                            if (exp)
                                                            {
                                                                // Later matches overwrite earlier ones, so the last
                                                                // matching warehouse database wins.
                                                                AnalyticsConnectionString = db.DatabaseConnectionString;
                                                                Log.Instance.WriteTrace(TraceLevel.Info, string.Format("Analytics ConnectionString found: {0}", HidePassword(AnalyticsConnectionString)), TraceSwitches.TraverseSiteInfo, true);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return AnalyticsConnectionString;
        }

        /// <summary>
        /// get all ssp connection strings on the farms to Areas-Remote Sites case
        /// </summary>
        public static Dictionary<string, string> GetAllSSPConnectionStrings(bool loggingOnly)
        {
            // Web applications on the excluded list, or without site collections, are skipped;
            // each remaining one is represented by its first site collection.
            List<Guid> excludedwapList = AccessableObjects.GetExcludedWapGuidsList();
            Dictionary<string, string> AllConnectionStrings = new Dictionary<string, string>();
            List<string> uniqueConnectionStrings = new List<string>();
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                if (webApp.Sites != null && webApp.Sites.Count > 0 && !excludedwapList.Contains(webApp.Id))
                {
                    string connString = null;
                    bool isLoggingConnection = false;
                    try
                    {
                        using (SPSite spsite = webApp.Sites[0])
                        {
                            // Exceptions from opening the site or resolving the connection are
                            // swallowed; connString stays null and the uniqueness check below
                            // rejects it.
                            connString = GetSSPConnectionString(spsite, loggingOnly, out isLoggingConnection);
                        }
                    }
                    catch { }
                    // A string equal to one already kept, or a prefix of one, or prefixed by one,
                    // is dropped. A database shared by several web applications is therefore
                    // returned once, under the first web application enumerated.
                    if (isConnectionStringUnique(uniqueConnectionStrings, connString))
                    {
                        if (loggingOnly)
                            isLoggingConnection = true;
                        if (!string.IsNullOrEmpty(connString))
                        {
                            // The key is the integer form of the logging flag from
                            // Conversions.xcBool2Int followed by the web application id, so the
                            // flag travels with the id in one string key.
                            AllConnectionStrings.Add(Conversions.xcBool2Int(isLoggingConnection).ToString() + webApp.Id.ToString(), connString);
                            // Kept lowercased but untrimmed; isConnectionStringUnique lowercases
                            // the candidate for its exact check and trims it too before the prefix
                            // checks.
                            uniqueConnectionStrings.Add(connString.ToLower());
                        }
                    }
                }
            }
            return AllConnectionStrings;
        }

        /// <summary>
        /// Variant that takes an already built AnalyticsConnection; siteurl is used only in log
        /// messages. A null conn is logged as a warning and gives "".
        /// </summary>
        public static string GetSSPConnectionString(string siteurl, AnalyticsConnection conn, bool loggingOnly, out bool isLoggingConnection)
        {
            isLoggingConnection = false;
            string AnalyticsConnectionString = null;
            if (conn != null)
            {
                if (loggingOnly)
                {
                    // Logging-only requests take the logging string and mark it as a logging
                    // connection. Otherwise AnalyticsConnection.getAnalyticsConnection chooses the
                    // string and sets the flag.
                    AnalyticsConnectionString = conn.sLoggingConnectionString;
                    isLoggingConnection = true;
                }
                else
                    AnalyticsConnectionString = conn.getAnalyticsConnection(out isLoggingConnection);
            }
            else
                Log.Instance.WriteTrace(TraceLevel.Warning, "Site : " + siteurl + " connection is not found:", TraceSwitches.TraverseSiteInfo, true);
            // Null is normalized to "", so the log line and callers never see null.
            if (AnalyticsConnectionString == null)
                AnalyticsConnectionString = "";
            Log.Instance.WriteTrace(TraceLevel.Info, "Site : " + siteurl + " connection is returning:" + HidePassword(AnalyticsConnectionString), TraceSwitches.TraverseSiteInfo, true);
            return AnalyticsConnectionString;
        }

        /// <summary>
        /// Builds the AnalyticsConnection for the site's web application through
        /// GetActivityConnections(SPSite), then picks the logging or analytics string as the other
        /// overload does.
        /// </summary>
        public static string GetSSPConnectionString(SPSite spsite, bool loggingOnly, out bool isLoggingConnection)
        {
            isLoggingConnection = false;
            string AnalyticsConnectionString = null;
            Guid appId = spsite.WebApplication.Id;
            string sWebAppId = appId.ToString();
            var conn = GetActivityConnections(spsite);
            if (conn != null)
            {
                if (loggingOnly)
                {
                    AnalyticsConnectionString = conn.sLoggingConnectionString;
                    isLoggingConnection = true;
                }
                else
                    AnalyticsConnectionString = conn.getAnalyticsConnection(out isLoggingConnection);
            }
            else
                Log.Instance.WriteTrace(TraceLevel.Warning, "Site : " + spsite.Url + " connection is not found:", TraceSwitches.TraverseSiteInfo, true);

            if (AnalyticsConnectionString == null)
                AnalyticsConnectionString = "";
            Log.Instance.WriteTrace(TraceLevel.Info, "Site : " + spsite.Url + " connection is returning:" + HidePassword(AnalyticsConnectionString), TraceSwitches.TraverseSiteInfo, true);
            return AnalyticsConnectionString;

        }

        /// <summary>
        /// Fills an AnalyticsConnection for a web application. The logging string comes from the
        /// global logging settings if they list this web application, else from the default usage
        /// application's usage database. The analytics string comes from the global analytics
        /// settings, else from GetWAConnectionString.
        /// </summary>
        public static AnalyticsConnection GetActivityConnections(SPWebApplication webApp)
        {
           
            var conn = new AnalyticsConnection();
            conn.WAPGUID = webApp.Id;
            var sWebAppId = conn.WAPGUID.ToString();
            conn.sLoggingConnectionString = "";
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: Getting Global Logging Connections", TraceSwitches.TraverseSiteInfo, true);
                if (!GetGlobalProviderConnection(ref conn.sLoggingConnectionString, sWebAppId, "GlobalLSP", "GlobalLSPWAPs"))
                    conn.sLoggingConnectionString = SPUsageApplication.DefaultApplication.UsageDatabase.DatabaseConnectionString;
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: Getting Global Analytics Connections", TraceSwitches.TraverseSiteInfo, true);
                // The returned flag only says whether the global analytics pair applied to this
                // web application; when false, sAnalyticsConnectionString is replaced by the
                // database lookup.
                var isSSP2010Config = GetGlobalProviderConnection(ref conn.sAnalyticsConnectionString, sWebAppId, "GlobalWASP", "GlobalWASPWAPs");
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: After Getting Global Analytics Connections", TraceSwitches.TraverseSiteInfo, true);
                if (!isSSP2010Config)
                {
                    conn.sAnalyticsConnectionString = GetWAConnectionString(webApp);
                }
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: After Getting All Connections", TraceSwitches.TraverseSiteInfo, true);
            });
            return conn;
        }


        /// <summary>
        /// Same as the web application overload, except that the fallback analytics lookup starts
        /// from the site through GetWAConnectionString(SPSite).
        /// </summary>
        public static AnalyticsConnection GetActivityConnections(SPSite spsite)
        {
            var conn = new AnalyticsConnection();
            conn.WAPGUID = spsite.WebApplication.Id;
            var sWebAppId = conn.WAPGUID.ToString();
            conn.sLoggingConnectionString = "";
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: Getting Global Logging Connections", TraceSwitches.TraverseSiteInfo, true);
                // Each GetGlobalProviderConnection call reads two settings through getAppSettings,
                // which opens the configured site each time, so this delegate opens that site four
                // times.
                if (!GetGlobalProviderConnection(ref conn.sLoggingConnectionString, sWebAppId, "GlobalLSP", "GlobalLSPWAPs"))
                    conn.sLoggingConnectionString = SPUsageApplication.DefaultApplication.UsageDatabase.DatabaseConnectionString;
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: Getting Global Analytics Connections", TraceSwitches.TraverseSiteInfo, true);
                var isSSP2010Config = GetGlobalProviderConnection(ref conn.sAnalyticsConnectionString, sWebAppId, "GlobalWASP", "GlobalWASPWAPs");
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: After Getting Global Analytics Connections", TraceSwitches.TraverseSiteInfo, true);
                if (!isSSP2010Config)
                {
                    conn.sAnalyticsConnectionString = GetWAConnectionString(spsite);
                }
                Log.Instance.WriteTrace(TraceLevel.Verbose, "GetActivityConnections: After Getting All Connections", TraceSwitches.TraverseSiteInfo, true);
            });

            return conn;
        }

        /// <summary>
        /// Reads a connection-string setting and a comma-separated list of web application ids.
        /// When both are non-empty and the list contains sWebAppId, sConnString is set and true is
        /// returned; otherwise sConnString is left unchanged.
        /// </summary>
        public static bool GetGlobalProviderConnection(ref string sConnString, string sWebAppId, string ConnectionSettingName, string WAPListName)
        {
            bool isSSP2010Config = false;
            string sGlobalConn = SharePointHelper.getAppSettings(ConnectionSettingName);
            string sGlobalWAP = SharePointHelper.getAppSettings(WAPListName);
            if (sGlobalConn != "" && sGlobalWAP != "")
            {
                Log.Instance.WriteTrace(TraceLevel.Info, "Global SSP found:" + HidePassword(sGlobalConn) + ", WAPS:" + sGlobalWAP, TraceSwitches.TraverseSiteInfo, true);
                var aWAPS = new List<string>(sGlobalWAP.Split(new char[] { ',' }));
                foreach (string sWAP in aWAPS)
                {
                    // Entries are compared case-insensitively but untrimmed: a list "a,b" matches
                    // id "b", while "a, b" splits into " b" and does not match.
                    if (sWAP.ToLower() == sWebAppId.ToLower())
                    {
                        isSSP2010Config = true;
                        sConnString = sGlobalConn;
                        Log.Instance.WriteTrace(TraceLevel.Info, "Global ConnectionString found:" + HidePassword(sConnString), TraceSwitches.TraverseSiteInfo, true);
                    }
                }
            }

            return isSSP2010Config;
        }

        /// <summary>
        /// Returns false, meaning treat as duplicate, for a null list or empty key, for an exact
        /// lowercased match, and when either string is a prefix of the other.
        /// </summary>
        private static bool isConnectionStringUnique(List<string> list, string key)
        {
            if (list == null || string.IsNullOrEmpty(key))
                return false;
            // This exact check uses the lowercased but untrimmed key; trimming applies only to the
            // prefix checks below.
            if (list.Contains(key.ToLower()))
                return false;
            key = key.Trim().ToLower();
            var len = key.Length;
            foreach (var item in list)
            {
                var itemLen = item.Length;
                // Example: stored "server=x;database=y" and candidate
                // "server=x;database=y;timeout=5". The candidate is longer and its first 19
                // characters equal the stored item, so it is rejected.
                if (len > itemLen && item == key.Substring(0, itemLen))
                    return false;
                if (len < itemLen && key == item.Substring(0, len))
                    return false;
                if (item == key)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Masks the password before a connection string is logged. A non-empty password becomes
        /// five asterisks and SqlConnectionStringBuilder rebuilds the string, which can normalize
        /// keyword names; null or empty input comes back unchanged.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.Password))
                    builder.Password = "*****";
                return builder.ConnectionString;
            }
            catch
            {
                // Text the builder cannot parse is replaced whole by the mask, so none of it
                // reaches the log.
                return "*****";
            }
        }




        #endregion SharePoint Utility methods

    }
}
