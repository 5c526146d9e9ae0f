/*
 * Holds the process-wide switches that decide whether SharePoint is reached through the server
 * object model or remotely. It also gathers the helpers the rest of the code calls: farm identity
 * and properties, Central Administration and web application URLs per zone, the configuration
 * site, opening tree objects by type and id, display names and tooltips, and user and permission
 * checks. Until InitializeCPOnline runs, the flags stay false, so every method takes its
 * server-object-model path through SPFarm.Local. Several results are kept in the shared cache
 * under fixed keys with the UI cache expiration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using Belvovan.CommonCore;
using Belvovan.Core.Logic.DataContract;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPObjects;
using galsaRio.Logic;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Common SharePoint access: the flags telling which object model the product works through
    /// (server, client or web services; on premises or online) and the farm, configuration site,
    /// zone, user and naming helpers every part uses.
    /// </summary>
    public static class SPAccessC
    {
        #region Flags and shared state

        /// <summary>True when SharePoint is reached through the client object model / web services.</summary>
        public static bool isClientOM = false;

        /// <summary>True in the hosted environment (a tenant reached remotely, AUTHHOSTED set).</summary>
        public static bool isHosted = false;

        /// <summary>True for SharePoint Online.</summary>
        public static bool isOnline = false;

        /// <summary>
        /// The switch passed to every trace call in this class and in MsOnlineClaimsHelper, so one
        /// setting controls the level of all their messages.
        /// </summary>
        public static TraceSwitch SPAccessSwitch = new TraceSwitch("SPAccessSwitch", "SP Access Switch");

        /// <summary>Site collections known in the hosted environment: id to lower-case URL.</summary>
        public static Dictionary<Guid, string> HostedSiteCollections = new Dictionary<Guid, string>();

        /// <summary>Name of the trusted identity provider used for ADFS accounts.</summary>
        public static string ADFSProvider = string.Empty;

        /// <summary>Active Directory membership check, set by the application at start.</summary>
        public static Func<string, string, bool> IsUserInADGroup;

        /// <summary>
        /// Farm property key holding the configuration site's URL. When it is empty, several
        /// lookups fall back to the site of the current request.
        /// </summary>
        private const string CPSiteProperty = "ControlPointSiteURL";
        /// <summary>
        /// Prefix of the cache keys for normalized logins, so the cache holds one entry per login.
        /// </summary>
        private const string NormalizedNameKey = "NormalizedName_";

        #endregion

        #region Environment

        /// <summary>
        /// Reads the hosted flags from the settings: any AUTHHOSTED value means the hosted (client
        /// object model) environment; a configuration URL on sharepoint.com means SharePoint Online.
        /// </summary>
        public static void InitializeCPOnline()
        {
            string auth = CoreCommon.getAppSettings("AUTHHOSTED");
            // Any non-empty AUTHHOSTED value, whatever it says, switches on hosted mode, and the
            // client object model always goes with it.
            isHosted = !string.IsNullOrEmpty(auth);
            isClientOM = isHosted;
            string configUrl = CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            // Online needs hosted mode plus one of three things: no HOSTEDCONFIGURL, a URL
            // containing ".sharepoint.com", or AUTHHOSTED equal to FORMS in any case. auth is
            // never null here because the isHosted test short-circuits first. For example,
            // AUTHHOSTED=forms with an on-premises config URL still sets isOnline.
            isOnline = isHosted && (string.IsNullOrEmpty(configUrl) || configUrl.ToLower().Contains(".sharepoint.com") || auth.ToUpper() == "FORMS");
        }

        public static void InitializeClaimsSettings()
        {
            // The provider is looked up only on the server object model; in client mode
            // ADFSProvider keeps whatever it already holds.
            if (!isClientOM)
                SPAccess14C.SetADFSProvider();
        }

        public static bool IsADFSEnable()
        {
            return !string.IsNullOrEmpty(ADFSProvider);
        }

        public static string GetAppDataPath()
        {
            // Order of preference: the web application's App_Data folder during a request, then
            // the APPDATAPATH setting, then App_Data under the process base directory.
            if (HttpContext.Current != null)
                return HttpContext.Current.Server.MapPath("~/App_Data");
            string path = CoreCommon.getAppSettings("APPDATAPATH");
            if (!string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
        }

        public static Version GetSharePointBuildVersion()
        {
            // There is no client-mode branch here; the local farm object is always read.
            return SPFarm.Local.BuildVersion;
        }

        /// <summary>SharePoint Server (not only Foundation): the farm runs the user profile service.</summary>
        public static bool isMossInstalled()
        {
            // In client mode this always answers true, so IsFoundationOnly answers false there.
            if (isClientOM) return true;
            foreach (SPService svc in SPFarm.Local.Services)
            {
                // Matches any farm service whose name contains "UserProfile", case ignored;
                // services without a name are skipped.
                if (svc.Name != null && svc.Name.IndexOf("UserProfile", StringComparison.OrdinalIgnoreCase) > -1)
                    return true;
            }
            return false;
        }

        public static bool IsFoundationOnly()
        {
            return !isMossInstalled();
        }

        public static bool isServerEnabled(SPServer spServer)
        {
            // A server counts as enabled when at least one of its service instances is online; a
            // server with no instances gives false.
            foreach (SPServiceInstance inst in spServer.ServiceInstances)
            {
                if (inst.Status == SPObjectStatus.Online)
                    return true;
            }
            return false;
        }

        /// <summary>Number of web front ends: servers running an online web application service.</summary>
        public static int WFEs()
        {
            // Client mode reports a single front end without inspecting anything.
            if (isClientOM) return 1;
            int count = 0;
            foreach (SPServer server in SPFarm.Local.Servers)
            {
                // A server is counted once if any online service instance has "Web" in its name
                // (any case). Several matching instances on one server still add only one.
                if (server.ServiceInstances.Any(i => i.Status == SPObjectStatus.Online && i.Name != null
                    && i.Name.IndexOf("Web", StringComparison.OrdinalIgnoreCase) > -1))
                    count++;
            }
            return count;
        }

        #endregion

        #region Farm

        public static SPFarm GetFarm()
        {
            return SPFarm.Local;
        }

        public static IxcCPFarm GetCPFarm()
        {
            // Either flag selects the hosted farm singleton; only a plain server deployment gets
            // the classic one. GetFarmId and GetFarmName both go through this.
            if (isClientOM || isHosted)
                return CPFarmHosted.Instance;
            return CPFarmClassic.Instance;
        }

        public static Guid GetFarmId()
        {
            return GetCPFarm().Id;
        }

        public static string GetFarmName()
        {
            return GetCPFarm().DisplayName;
        }

        public static bool IsHomeFarm(Guid farmGuid)
        {
            // Guid.Empty counts as this farm, so nodes without a recorded farm are handled
            // locally.
            return farmGuid == Guid.Empty || farmGuid == GetFarmId();
        }

        public static bool IsHomeFarm(string farmGuid)
        {
            // An empty string also means this farm, while text that is not a GUID means another
            // farm: "" gives true and "abc" gives false.
            if (string.IsNullOrEmpty(farmGuid)) return true;
            Guid farmId;
            if (!Guid.TryParse(farmGuid, out farmId)) return false;
            return IsHomeFarm(farmId);
        }

        /// <summary>True when the service address is one of this farm's web application URLs.</summary>
        public static bool IsHomeFarmByUri(Uri serviceUri)
        {
            // A missing address counts as this farm. In client mode an address never does, and on
            // the server it does only when it resolves to one of the farm's web applications.
            if (serviceUri == null) return true;
            if (isClientOM) return false;
            return SPWebApplication.Lookup(serviceUri) != null;
        }

        public static bool IsMultiFarmOperation(List<PTTreeNode> nodes)
        {
            if (nodes == null) return false;
            // A single node outside this farm is enough to make the operation multi-farm; a null
            // list is not one.
            return nodes.Any(n => !IsHomeFarm(n.FARMGUID));
        }

        public static string GetFarmProperty(string name)
        {
            // Client mode never reads the farm: every property, like a missing key, reads as an
            // empty string.
            if (isClientOM) return string.Empty;
            object value = SPFarm.Local.Properties[name];
            return value == null ? string.Empty : value.ToString();
        }

        public static void SetFarmProperty(string name, string value)
        {
            SPFarm farm = SPFarm.Local;
            // Update persists the property bag; without it, the value would stay only in this farm
            // object.
            farm.Properties[name] = value;
            farm.Update();
        }

        public static string GetControlPointSiteUrl()
        {
            string cp = GetFarmProperty(CPSiteProperty);
            if (string.IsNullOrEmpty(cp))
                return string.Empty;
            // Appends the application's layouts path with exactly one slash, whether or not the
            // stored URL ends in "/". When no URL is stored, the result is "".
            return cp + (cp.EndsWith("/") ? "_layouts/belvovan/" : "/_layouts/belvovan/");
        }

        /// <summary>The farms of the admin database, kept in the cache, by farm id.</summary>
        public static Dictionary<Guid, xcFarm> GetXcFarmList()
        {
            Dictionary<Guid, xcFarm> farms = xcCache.getStoredCacheObject("xcFarmList", false) as Dictionary<Guid, xcFarm>;
            if (farms == null)
            {
                farms = new Dictionary<Guid, xcFarm>();
                // Built from the farm properties list. Entries whose FarmGuid is not a GUID are
                // skipped, and a repeated id keeps its first entry.
                foreach (FarmPropertiesDataContract props in GetAllFarmProperties())
                {
                    Guid id;
                    if (Guid.TryParse(props.FarmGuid, out id) && !farms.ContainsKey(id))
                        farms.Add(id, new xcFarm { FARMGUID = id, URL = props.CentralAdminUrl });
                }
            }
            return farms;
        }

        /// <summary>Properties of every known farm, as kept in the cache (this farm's at least).</summary>
        public static List<FarmPropertiesDataContract> GetAllFarmProperties()
        {
            List<FarmPropertiesDataContract> all = xcCache.getStoredCacheObject("AllFarmProperties", false) as List<FarmPropertiesDataContract>;
            if (all == null)
            {
                // On a cache miss the list is rebuilt with this farm alone and cached for the UI
                // expiration period.
                all = new List<FarmPropertiesDataContract>();
                FarmPropertiesDataContract home = new FarmPropertiesDataContract();
                home.FarmGuid = GetFarmId().ToString();
                // The zone comes from the ZONE setting (Default if unset). The Central
                // Administration URL is taken for that zone, except in client mode, where the
                // HOSTEDCENTRALURL setting is used.
                home.Zone = GetCPURLZone(GetWorkingZone(false));
                home.CentralAdminUrl = isClientOM ? GetCentralAdminURL() : getCentralAdminURL(home.Zone);
                home.IsOnline = isOnline;
                home.isLowerEnd = IsFoundationOnly();
                // The home farm is always marked as accessible to the user.
                home.UserHasAccess = true;
                all.Add(home);
                xcCache.StoreCacheObject(all, "AllFarmProperties", CoreCommon.GetUIChacheExpiration());
            }
            return all;
        }

        public static FarmPropertiesDataContract GetFarmPropertiesFromCache(string farmGuid)
        {
            // Farm ids are compared as strings with case ignored; the first match wins, and null
            // is returned when none matches.
            return GetAllFarmProperties().FirstOrDefault(f => string.Equals(f.FarmGuid, farmGuid, StringComparison.OrdinalIgnoreCase));
        }

        public static List<SPWebApplication> GetWebApplications()
        {
            List<SPWebApplication> waps = new List<SPWebApplication>();
            // Copies the content service's web applications into a list; the Central
            // Administration application belongs to the administration service and is not
            // included.
            foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
                waps.Add(wa);
            return waps;
        }

        /// <summary>The web application serving the ControlPoint configuration site.</summary>
        public static SPWebApplication GetBelvovanWAP()
        {
            return GetCPConfigurationRootSite().Site.WebApplication;
        }

        public static string getCentralAdminURL(CPURLZone zone)
        {
            // Converts the zone by name (see GetSPUrlZone) and then looks up the Central
            // Administration URL for it.
            return GetCentralAdminURL(GetSPUrlZone(zone));
        }

        public static string GetCentralAdminURL()
        {
            // In client mode the HOSTEDCENTRALURL setting is returned as is.
            if (isClientOM)
                return CoreCommon.getAppSettings("HOSTEDCENTRALURL");
            return GetCentralAdminURL(SPUrlZone.Default);
        }

        /// <summary>Central Administration URL of the zone, without a trailing slash; "" when none.</summary>
        public static string GetCentralAdminURL(SPUrlZone zone)
        {
            // In client mode the zone is ignored and the HOSTEDCENTRALURL setting is returned as
            // is.
            if (isClientOM)
                return CoreCommon.getAppSettings("HOSTEDCENTRALURL");
            // The first administration web application with a response URL for the zone wins. Its
            // trailing slash is dropped so callers can append "/path".
            foreach (SPWebApplication wa in SPWebService.AdministrationService.WebApplications)
            {
                Uri uri = wa.GetResponseUri(zone);
                if (uri != null)
                    return uri.ToString().TrimEnd('/');
            }
            return string.Empty;
        }

        #endregion

        #region Zones

        /// <summary>The zone URLs are given in: the ZONE setting, else Default.</summary>
        public static SPUrlZone GetWorkingZone()
        {
            return GetWorkingZone(false);
        }

        public static SPUrlZone GetWorkingZone(bool isDiscovery)
        {
            // Discovery reads DISCOVERYZONE first and falls back to ZONE when that is empty; a
            // normal call reads ZONE only.
            string setting = CoreCommon.getAppSettings(isDiscovery ? "DISCOVERYZONE" : "ZONE");
            if (isDiscovery && string.IsNullOrEmpty(setting))
                setting = CoreCommon.getAppSettings("ZONE");
            SPUrlZone zone;
            // Parsing ignores case, so "intranet" gives Intranet. An unknown name or a missing
            // setting gives Default.
            if (!string.IsNullOrEmpty(setting) && Enum.TryParse(setting, true, out zone))
                return zone;
            return SPUrlZone.Default;
        }

        public static CPURLZone GetWorkingCPZone(bool isDiscovery)
        {
            return GetCPURLZone(GetWorkingZone(isDiscovery));
        }

        public static SPUrlZone GetSPUrlZone(CPURLZone zone)
        {
            // Conversion goes by member name, so the two zone enums must share their names; an
            // unmatched name makes Enum.Parse throw ArgumentException. GetCPURLZone below relies
            // on the same rule.
            return (SPUrlZone)Enum.Parse(typeof(SPUrlZone), zone.ToString());
        }

        public static CPURLZone GetCPURLZone(SPUrlZone zone)
        {
            return (CPURLZone)Enum.Parse(typeof(CPURLZone), zone.ToString());
        }

        public static string GetWAPName(SPWebApplication wa)
        {
            if (wa == null) return string.Empty;
            // Prefers the display name and falls back to the Default-zone URL; a null application
            // gives "".
            if (!string.IsNullOrEmpty(wa.DisplayName)) return wa.DisplayName;
            return GetWAPUrl(wa);
        }

        public static string GetWAPUrl(SPWebApplication wa)
        {
            return GetWAPUrl(wa, SPUrlZone.Default);
        }

        public static string GetWAPUrl(SPWebApplication wa, SPUrlZone zone)
        {
            // A null response URI becomes an empty string.
            Uri uri = wa.GetResponseUri(zone);
            return uri == null ? string.Empty : uri.ToString();
        }

        /// <summary>The URL of the web application in the working zone.</summary>
        public static string GetAlternateUrlForWorkingZone(SPWebApplication wa)
        {
            return GetWAPUrl(wa, GetWorkingZone(false));
        }

        /// <summary>A server-relative path made absolute on the web application's working-zone URL.</summary>
        public static string GetAlternateUrlForWorkingZone(SPWebApplication wa, string serverRelativeUrl)
        {
            // When no URI is produced, the server-relative path is returned unchanged instead of
            // an absolute URL.
            Uri uri = wa.GetResponseUri(GetWorkingZone(false), serverRelativeUrl);
            return uri == null ? serverRelativeUrl : uri.ToString();
        }

        public static string GetAlternateUrlForWorkingZone(SPList list, string serverRelativeUrl)
        {
            // An empty path means the list's root folder.
            if (string.IsNullOrEmpty(serverRelativeUrl))
                serverRelativeUrl = list.RootFolder.ServerRelativeUrl;
            return GetAlternateUrlForWorkingZone(list.ParentWeb.Site.WebApplication, serverRelativeUrl);
        }

        public static string GetAlternateUrlForWorkingZone(SPList list, string dirName, string leafName)
        {
            return GetAlternateUrlForWorkingZone(list, ConcatUrls(dirName, leafName));
        }

        public static string GetAlternateUrlForWorkingZone(IxcCPList list, string serverRelativeUrl)
        {
            // A server-side wrapper goes through the SPList overload. Any other list builds the
            // URL by joining its site URL with the part of the path after the site's own
            // server-relative prefix.
            CPList cpList = list as CPList;
            if (cpList != null)
                return GetAlternateUrlForWorkingZone(cpList.GetList(), serverRelativeUrl);
            if (string.IsNullOrEmpty(serverRelativeUrl))
                serverRelativeUrl = list.RootFolder.URL;
            // Example: site URL ".../sites/a", site path "/sites/a" and path "/sites/a/Docs".
            // ServerRelativeStart gives 8, leaving "/Docs", and ConcatUrls yields
            // ".../sites/a/Docs".
            return ConcatUrls(list.ParentWeb.ParentSite.Url, serverRelativeUrl.Substring(ServerRelativeStart(serverRelativeUrl, list.ParentWeb.ParentSite.ServerRelativeUrl)));
        }

        public static string GetAlternateUrlForWorkingZone(IxcCPList list, string dirName, string leafName)
        {
            return GetAlternateUrlForWorkingZone(list, ConcatUrls(dirName, leafName));
        }

        private static int ServerRelativeStart(string serverRelativeUrl, string siteRelativeUrl)
        {
            // The site prefix is compared without its trailing slash. A root site "/" trims to "",
            // so the whole path is kept (start 0). The whole path is also kept when it does not
            // begin with the prefix, case ignored.
            string root = (siteRelativeUrl ?? "/").TrimEnd('/');
            if (root.Length > 0 && serverRelativeUrl.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return root.Length;
            return 0;
        }

        /// <summary>Joins two URL parts with exactly one slash between them.</summary>
        public static string ConcatUrls(string first, string second)
        {
            // Nulls act as empty strings, and an empty part returns the other one unchanged.
            // Example: "a/" and "/b" give "a/b", while "a" and "" give "a".
            first = first ?? string.Empty;
            second = second ?? string.Empty;
            if (first.Length == 0) return second;
            if (second.Length == 0) return first;
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }

        #endregion

        #region Configuration site

        /// <summary>
        /// Outside a web request, makes a request context on the configuration site so that
        /// SPContext.Current is found.
        /// </summary>
        public static void CreateSPContextIfNull()
        {
            // Acts only outside a request and only on the server object model; an existing HTTP
            // context is never replaced.
            if (HttpContext.Current != null || isClientOM)
                return;
            string url = GetFarmProperty(CPSiteProperty);
            if (string.IsNullOrEmpty(url))
                return;
            // The request carries only the configuration URL, with no file name or query string,
            // and the response writes to a throwaway StringWriter.
            HttpRequest request = new HttpRequest("", url, "");
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
        }

        /// <summary>The configuration site's root web: the site the farm property names, else the context's.</summary>
        public static SPWeb GetCPConfigurationRootSite()
        {
            // The farm-property route wins; the current request's site is tried only when that
            // route gives no web.
            SPWeb web = GetCPConfigurationRootSiteNew();
            return web ?? GetCPConfigurationRootSiteOld();
        }

        public static SPWeb GetCPConfigurationRootSiteNew()
        {
            string url = GetFarmProperty(CPSiteProperty);
            if (string.IsNullOrEmpty(url))
                return null;
            SPWeb web = null;
            // The site is opened inside the elevated delegate, and the web found in it is captured
            // in the outer variable and returned.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                web = ConfigurationWeb(new SPSite(url));
            });
            return web;
        }

        /// <summary>The configuration web of the current request's site collection.</summary>
        public static SPWeb GetCPConfigurationRootSiteOld()
        {
            // Tries to build a context outside a request. The second test covers a context that
            // still cannot be made: no configured URL, client mode, or an HTTP context without a
            // SharePoint one.
            if (SPContext.Current == null)
                CreateSPContextIfNull();
            if (SPContext.Current == null)
                return null;
            return ConfigurationWeb(SPContext.Current.Site);
        }

        /// <summary>The site collection's web named "cpconfig" or titled "ControlPoint Configuration Site"
        /// (as ConfigSetMethods.GetConfigList finds it), else its root web.</summary>
        private static SPWeb ConfigurationWeb(SPSite site)
        {
            // Walks every web of the site collection and returns the first whose name or title
            // matches (case ignored). With no match, the root web is returned.
            foreach (SPWeb w in site.AllWebs)
            {
                if (string.Equals(w.Name, Belvovan.Lib.ConfigSetMethods.CPCONFIGSITENAME, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w.Title, Belvovan.Lib.ConfigSetMethods.CPCONFIGSITETITLE, StringComparison.OrdinalIgnoreCase))
                    return w;
            }
            return site.RootWeb;
        }

        /// <summary>A web of the configuration site opened for the caller (who disposes it).</summary>
        public static SPWeb GetCPWebIfAllElse(bool isDiscovery)
        {
            // The URL comes from the farm property, else from the request's configuration web; if
            // neither gives one, the result is null.
            string url = GetFarmProperty(CPSiteProperty);
            if (string.IsNullOrEmpty(url))
            {
                SPWeb root = GetCPConfigurationRootSiteOld();
                url = root == null ? null : root.Url;
            }
            if (string.IsNullOrEmpty(url))
                return null;
            SPSite site = new SPSite(url);
            // Reopens the same site collection by id in the working zone (DISCOVERYZONE for
            // discovery), so the web's URLs use that zone.
            return new SPSite(site.ID, GetWorkingZone(isDiscovery)).OpenWeb();
        }

        public static IxcCPWeb GetCPConfigurationSite()
        {
            // In client mode the configuration site comes from the web service layer.
            if (isClientOM)
                return CommonWS.GetConfigSite();
            SPWeb web = GetCPConfigurationRootSite();
            return web == null ? null : new CPWeb(web);
        }

        public static IxcCPWeb GetCurrentWeb()
        {
            if (isClientOM)
                return CommonWS.GetConfigSite();
            return new CPWeb(Guid.Empty, Guid.Empty);
        }

        /// <summary>The configuration site is a sub site when it is not the root of its site collection.</summary>
        public static bool IsBelvovanSubSite()
        {
            // The answer is cached under a fixed key for the UI expiration period. ResetCPSubSite
            // reads the same key with true.
            bool? cached = xcCache.getStoredCacheObject("IsBelvovanSubSite", false) as bool?;
            if (cached.HasValue) return cached.Value;
            bool isSub = false;
            string url = GetFarmProperty(CPSiteProperty);
            if (!string.IsNullOrEmpty(url))
            {
                using (SPSite site = new SPSite(url))
                {
                    // Compares the configured URL's path with the site collection's path, both
                    // without trailing slash and case ignored. A configured path
                    // "/sites/cp/config" on site "/sites/cp" is a sub site, while "/sites/cp/" is
                    // not.
                    isSub = !string.Equals(new Uri(url).AbsolutePath.TrimEnd('/'), site.ServerRelativeUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
                }
            }
            xcCache.StoreCacheObject(isSub, "IsBelvovanSubSite", CoreCommon.GetUIChacheExpiration());
            return isSub;
        }

        public static void ResetCPSubSite()
        {
            xcCache.getStoredCacheObject("IsBelvovanSubSite", true);
        }

        /// <summary>The hosted primary site collection: HOSTEDCONFIGURL up to its "cpconfig" sub site.</summary>
        public static string GetPrimarySiteCollectionUrl()
        {
            string url = CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            // Cuts at the first "cpconfig" anywhere in the URL (case ignored) and keeps the slash
            // before it, so ".../sites/a/cpconfig" gives ".../sites/a/". A URL without it is
            // returned whole.
            int pos = url.ToLower().IndexOf("cpconfig");
            if (pos > -1)
                url = url.Substring(0, pos);
            return url;
        }

        /// <summary>True when the primary site collection is itself configured (it is not a "cpconfig" sub site).</summary>
        public static bool IsPrimarySiteConfigured()
        {
            // Uses the same case-insensitive test as GetPrimarySiteCollectionUrl, so the two
            // always agree on whether a "cpconfig" part is present.
            return CoreCommon.getAppSettings("HOSTEDCONFIGURL").ToLower().IndexOf("cpconfig") < 0;
        }

        /// <summary>The application's own URL under the configuration site, ending with "/".</summary>
        public static string GetRedirectionFullUrl()
        {
            if (isClientOM)
            {
                string url = CoreCommon.getAppSettings("HOSTEDCONFIGURL");
                // Client mode uses HOSTEDCONFIGURL itself. The server path already ends with "/"
                // through GetControlPointSiteUrl, or is "" when no site is configured.
                return url.EndsWith("/") ? url : url + "/";
            }
            return GetControlPointSiteUrl();
        }

        /// <summary>The base of REST calls: the configured (or primary) site URL ending with "/".</summary>
        public static string GetRestBaseURL()
        {
            string url = isClientOM ? CoreCommon.getAppSettings("HOSTEDCONFIGURL") : GetFarmProperty(CPSiteProperty);
            // When the chosen source has no URL, the primary site collection URL derived from
            // HOSTEDCONFIGURL is used instead.
            if (string.IsNullOrEmpty(url))
                url = GetPrimarySiteCollectionUrl();
            return url.EndsWith("/") ? url : url + "/";
        }

        #endregion

        #region Sites and objects

        public static IxcCPSite GetSite(Guid siteId)
        {
            return CoreSPCompatible.GetSite(siteId);
        }

        public static IxcCPSite GetSite(string url)
        {
            return CoreSPCompatible.GetSite(url);
        }

        public static IxcCPSite GetSite(Guid siteId, CPURLZone zone)
        {
            // The zone matters only on the server object model, where the site is opened so its
            // URLs use that zone; client mode ignores it.
            if (isClientOM)
                return CoreSPCompatible.GetSite(siteId);
            return new CPSite(new SPSite(siteId, GetSPUrlZone(zone)));
        }

        public static IxcCPWeb GetWeb(SPWeb web)
        {
            return new CPWeb(web);
        }

        public static IxcCPWap GetCPWap(object o)
        {
            // Hosted or client mode always yields the single hosted web application object,
            // whatever o is.
            if (isClientOM || isHosted)
                return CPWapHosted.Instance;
            // No object means the web application of the configuration site, or null if that site
            // cannot be found.
            if (o == null)
            {
                SPWeb web = GetCPConfigurationRootSite();
                return web == null ? null : CPWapClassic.GetInstance(web.Site);
            }
            // Accepted inputs, in order: an existing wrapper (returned as is), a persisted farm
            // object, a server site and a site wrapper. Anything else gives null.
            IxcCPWap wap = o as IxcCPWap;
            if (wap != null) return wap;
            SPPersistedObject persisted = o as SPPersistedObject;
            if (persisted != null) return CPWapClassic.GetInstance(persisted);
            SPSite spSite = o as SPSite;
            if (spSite != null) return CPWapClassic.GetInstance(spSite);
            CPSite cpSite = o as CPSite;
            if (cpSite != null) return CPWapClassic.GetInstance(cpSite.GetSPSite());
            return null;
        }

        /// <summary>
        /// The server object of a tree node: FARM, WAP, SITE; WEB / LIST / LIB / LISTITEM / GROUP
        /// within the site (guid is then the web id, additionalId the list or group id and
        /// additionalId2 the item id). Null for another farm or an object that cannot be opened.
        /// </summary>
        public static object getObjectByTypeGuid(string type, string guid, string siteguid, string additionalId, string additionalId2, SPSite parentSite, bool throwException, string farmId)
        {
            // Objects of other farms are not opened here; they come back as null without an error.
            if (!IsHomeFarm(farmId)) return null;
            object spObject = null;
            try
            {
                SPFarm farm = SPFarm.Local;
                // Type names are compared exactly, case included. A type not listed here falls
                // into the within-site branch and yields the web.
                if (type == "FARM")
                    spObject = farm;
                else if (type == "WAP")
                    spObject = farm.GetObject(new Guid(guid)) as SPWebApplication;
                else if (type == "SERVER")
                    spObject = farm.GetObject(new Guid(guid));
                else if (type == "SITE")
                    spObject = parentSite ?? new SPSite(new Guid(guid), GetWorkingZone(false));
                else
                {
                    SPSite site = parentSite ?? new SPSite(new Guid(siteguid), GetWorkingZone(false));
                    // An empty web id means the site's root web.
                    SPWeb web = string.IsNullOrEmpty(guid) ? site.RootWeb : site.OpenWeb(new Guid(guid));
                    spObject = web;
                    if (type == "GROUP")
                        spObject = web.SiteGroups.GetByID(int.Parse(additionalId));
                    else if ((type == "LIST" || type == "LIB" || type == "LISTITEM") && !string.IsNullOrEmpty(additionalId))
                    {
                        SPList list = web.Lists[new Guid(additionalId)];
                        spObject = list;
                        if (type == "LISTITEM" && !string.IsNullOrEmpty(additionalId2))
                            spObject = list.GetItemById(int.Parse(additionalId2));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a bad GUID or a missing object, is either rethrown with a
                // hint to refresh the hierarchy prefixed to the original message, or traced as a
                // warning and turned into null.
                if (throwException)
                    throw new Exception("If you have recently created or updated a site, you may need to refresh the farm hierarchy." + e.Message, e);
                LoggingUtil.WriteTrace(TraceLevel.Warning, e.ToString(), SPAccessSwitch);
                spObject = null;
            }
            return spObject;
        }

        public static object getObjectByTypeGuid(string type, string guid, string siteguid, string additionalId, SPSite parentSite, string farmId)
        {
            // Never throws on lookup failure: throwException is false and no item id is passed.
            return getObjectByTypeGuid(type, guid, siteguid, additionalId, null, parentSite, false, farmId);
        }

        public static object getObjectByTypeGuid(string type, string guid, string siteguid, int groupId, SPSite parentSite, string farmId)
        {
            // The group id goes into the additionalId slot as its decimal text.
            return getObjectByTypeGuid(type, guid, siteguid, groupId.ToString(), null, parentSite, false, farmId);
        }

        /// <summary>The site id of a content database partition (site map) id: the id itself where it is a site.</summary>
        public static Guid GetSiteIdFromPartitionId(string partitionId)
        {
            Guid id;
            // Text that is not a GUID gives Guid.Empty.
            if (!Guid.TryParse(partitionId, out id)) return Guid.Empty;
            foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
                foreach (SPSite s in wa.Sites)
                    if (s.ID == id) return id;
            return id;
        }

        public static CPLock GetLock(SPSite site)
        {
            try
            {
                // Checks run from strongest to weakest: read-locked wins over read-only, which
                // wins over write-locked.
                if (site.ReadLocked) return CPLock.NoAccess;
                if (site.ReadOnly) return CPLock.ReadOnly;
                if (site.WriteLocked) return CPLock.AddOnly;
                return CPLock.None;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, ex.ToString(), SPAccessSwitch);
                // A failure while reading the lock flags is traced at Info level and reported as
                // Locked.
                return CPLock.Locked;
            }
        }

        public static string GetLockStatus(CPLock locked)
        {
            switch (locked)
            {
                case CPLock.None: return string.Empty;
                case CPLock.ReadOnly: return "Read Only";
                case CPLock.NoAccess: return "No Access";
                // Both add-only states share one label. Any other value, such as Locked, shows its
                // enum name.
                case CPLock.AddOnly:
                case CPLock.AddOnlyAll: return "Adding Content Prevented";
                default: return locked.ToString();
            }
        }

        /// <summary>The site collection's name (root web title and URL), with its lock.</summary>
        public static string GetSiteCollectionNameAndLock(SPSite site, out CPLock locked, out string sLocked, bool addCount)
        {
            locked = GetLock(site);
            sLocked = GetLockStatus(locked);
            string name = GetDisplayName(site, addCount, false);
            // The label is appended in brackets only when the site has a lock, e.g.
            // "Team(/sites/team) [Read Only]".
            if (sLocked.Length > 0)
                name += " [" + sLocked + "]";
            return name;
        }

        public static string GetSiteCollectionNameAndLock(IxcCPSite site, out CPLock locked, out string sLocked, bool addCount)
        {
            CPSite cpSite = site as CPSite;
            if (cpSite != null && !isClientOM)
                return GetSiteCollectionNameAndLock(cpSite.GetSPSite(), out locked, out sLocked, addCount);
            // Other site wrappers report their own lock.
            locked = site.GetLock();
            sLocked = GetLockStatus(locked);
            return GetDisplayName(site, addCount, false);
        }

        public static IxcCPQuery GetQuery()
        {
            // Client mode gets its query from the compatibility layer, while the server builds
            // CPQuery directly; the view overload below works the same way.
            if (isClientOM) return CoreSPCompatible.GetQuery();
            return new CPQuery();
        }

        public static IxcCPQuery GetQuery(IxcCPView view)
        {
            if (isClientOM) return CoreSPCompatible.GetQuery(view);
            return new CPQuery(view);
        }

        public static IxcCPTaxonomySession GetTaxonomySession(IxcCPSite site)
        {
            return CoreSPCompatible.GetTaxonomySession(site);
        }

        /// <summary>Ids of every item of the list (folders included).</summary>
        public static List<int> GetListItemIds(SPList list)
        {
            List<int> ids = new List<int>();
            SPQuery query = new SPQuery();
            // RecursiveAll returns the items in every folder level as well as the folders
            // themselves, and only the ID field is requested.
            query.ViewAttributes = "Scope=\"RecursiveAll\"";
            query.ViewFields = "<FieldRef Name=\"ID\" />";
            foreach (SPListItem item in list.GetItems(query))
                ids.Add(item.ID);
            return ids;
        }

        public static string GetFieldValue(SPListItem item, string fieldName)
        {
            // A field without a value gives "". An unknown field name makes the item indexer
            // throw.
            object value = item[fieldName];
            return value == null ? string.Empty : value.ToString();
        }

        public static string GetFieldValue(IxcCPListItem item, string fieldName)
        {
            // In client mode the compatibility layer reads the value.
            if (isClientOM) return CoreSPCompatible.GetFieldValue(item, fieldName);
            object value = item[fieldName];
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>Lists that hold several data sets (not the 202 meeting-series template) get folders.</summary>
        public static bool AddFolder1(SPList list)
        {
            return list.MultipleDataList && (int)list.BaseTemplate != 202;
        }

        /// <summary>A folder users made: one with a list item behind it (not Forms or other system folders).</summary>
        public static bool IsUserFolder(IxcCPFolder folder)
        {
            // A null or missing folder, one without an item, or one named exactly Forms
            // (case-sensitive) is not a user folder.
            return folder != null && folder.Exists && folder.Item != null && folder.Name != "Forms";
        }

        /// <summary>The item's folder path inside its list ("" at the list root).</summary>
        public static string GetParentFolderPath(IxcCPListItem item)
        {
            // A missing FileDirRef value is treated as empty, which yields "" (the list root).
            string dir = item.GetValueAsString("FileDirRef") ?? string.Empty;
            string root = item.ParentList.RootFolder.URL ?? string.Empty;
            return RelativeFolder(dir, root);
        }

        public static string getParentFolderPath(SPListItem item)
        {
            string dir = GetFieldValue(item, "FileDirRef");
            // The same computation as the wrapper overload, using the root folder's
            // server-relative URL.
            return RelativeFolder(dir, item.ParentList.RootFolder.ServerRelativeUrl);
        }

        private static string RelativeFolder(string dir, string root)
        {
            // Both paths get one leading slash and no trailing one before the root prefix is cut.
            // Example: dir "/sites/a/Docs/Sub/Inner/" with root "sites/a/Docs" gives "Sub/Inner".
            // A dir outside the root comes back whole without outer slashes.
            dir = "/" + dir.Trim('/');
            root = "/" + root.Trim('/');
            if (dir.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                dir = dir.Substring(root.Length);
            return dir.Trim('/');
        }

        /// <summary>Writes a job's output file to a document library (in the given folder) of a site.</summary>
        public static string updateList(byte[] bytes, string fileName, string jobName, string siteGuid, string webGuid, string listGuid, string folderUrl)
        {
            string status = string.Empty;
            try
            {
                // Runs under elevated privileges, so the write uses the application pool account
                // rather than the caller's rights. The site and web are disposed when the block
                // ends.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite site = new SPSite(new Guid(siteGuid), GetWorkingZone(false)))
                    using (SPWeb web = site.OpenWeb(new Guid(webGuid)))
                    {
                        // Allows the update without form digest validation, which a call made
                        // outside a page postback would otherwise fail.
                        web.AllowUnsafeUpdates = true;
                        SPList list = web.Lists[new Guid(listGuid)];
                        // An empty folder URL writes to the library's root folder; otherwise the
                        // web resolves the given folder URL.
                        SPFolder folder = string.IsNullOrEmpty(folderUrl) ? list.RootFolder : web.GetFolder(folderUrl);
                        // Only the file-name part of fileName is kept, and true overwrites any
                        // existing file with that name.
                        folder.Files.Add(ConcatUrls(folder.ServerRelativeUrl, Path.GetFileName(fileName)), bytes, true);
                    }
                });
            }
            catch (UnauthorizedAccessException)
            {
                // Lack of rights is reported with the fixed status "ShareListSetting" and is not
                // logged. Other failures are logged as errors and return their message, and an
                // empty status means success.
                status = "ShareListSetting";
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot save " + jobName + " to the list: " + ex.ToString(), SPAccessSwitch);
                status = ex.Message;
            }
            return status;
        }

        public static SPQuotaTemplate getQuotaTemplate(string name)
        {
            // Returns the first template whose name matches with case ignored, or null when none
            // does.
            foreach (SPQuotaTemplate t in SPWebService.ContentService.QuotaTemplates)
                if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                    return t;
            return null;
        }

        public static List<string> getQuotaTemplateNames()
        {
            List<string> names = new List<string>();
            // Client mode returns an empty list.
            if (isClientOM) return names;
            foreach (SPQuotaTemplate t in SPWebService.ContentService.QuotaTemplates)
                names.Add(t.Name);
            return names;
        }

        /// <summary>Maximum then warning storage level of the quota template; empty when no template has that name.</summary>
        public static List<long> getQuotaTemplateStorageLevels(string name)
        {
            List<long> levels = new List<long>();
            SPQuotaTemplate template = getQuotaTemplate(name);
            if (template != null)
            {
                // Index 0 holds the maximum level and index 1 the warning level.
                levels.Add(template.StorageMaximumLevel);
                levels.Add(template.StorageWarningLevel);
            }
            return levels;
        }

        /// <summary>The audit of a site, web, list or item (wrapped or not), and in siteAudit that of its site collection.</summary>
        public static SPAudit GetSPAudit(object o, bool withSite, out SPAudit siteAudit)
        {
            // siteAudit stays null unless withSite is set and the object unwraps to a site, web,
            // list or item.
            siteAudit = null;
            SPAudit audit = GetSPAudit(o);
            if (withSite)
            {
                SPSite site = null;
                object inner = Unwrap(o);
                // Each kind climbs to its site collection: a web through Site, a list through its
                // parent web, an item through its list's parent web.
                if (inner is SPSite) site = (SPSite)inner;
                else if (inner is SPWeb) site = ((SPWeb)inner).Site;
                else if (inner is SPList) site = ((SPList)inner).ParentWeb.Site;
                else if (inner is SPListItem) site = ((SPListItem)inner).ParentList.ParentWeb.Site;
                if (site != null) siteAudit = site.Audit;
            }
            return audit;
        }

        public static SPAudit GetSPAudit(object o)
        {
            object inner = Unwrap(o);
            // Wrappers are unwrapped first; any other type, null included, gives null.
            if (inner is SPSite) return ((SPSite)inner).Audit;
            if (inner is SPWeb) return ((SPWeb)inner).Audit;
            if (inner is SPList) return ((SPList)inner).Audit;
            if (inner is SPListItem) return ((SPListItem)inner).Audit;
            return null;
        }

        private static object Unwrap(object o)
        {
            // Only the four server wrappers are unwrapped; anything else, server objects included,
            // passes through unchanged.
            if (o is CPSite) return ((CPSite)o).GetSPSite();
            if (o is CPWeb) return ((CPWeb)o).GetWeb();
            if (o is CPList) return ((CPList)o).GetList();
            if (o is CPListItem) return ((CPListItem)o).GetItem();
            return o;
        }

        #endregion

        #region Names

        public static string AddCount2Name(string name, int count, bool addCount)
        {
            if (!addCount) return name;
            // Example: "Docs", 12 and true give "Docs (12)"; with addCount false the name is
            // returned untouched.
            return name + " (" + count + ")";
        }

        public static string GetDisplayName(object o)
        {
            return GetDisplayName(o, false, false, null);
        }

        public static string GetDisplayName(object o, bool addCount)
        {
            return GetDisplayName(o, addCount, false, null);
        }

        public static string GetDisplayName(object o, bool addCount, bool blnDispose)
        {
            return GetDisplayName(o, addCount, blnDispose, null);
        }

        /// <summary>
        /// The name shown for a tree object: farm, web application, site collection (root web title
        /// and URL), web, list, group (with its permission levels on the given web), user. With
        /// addCount the number of children follows in brackets. blnDispose disposes the object.
        /// </summary>
        public static string GetDisplayName(object o, bool addCount, bool blnDispose, object parentWeb)
        {
            if (o == null) return string.Empty;
            string name;
            // The checks run in order, so an object matching several types takes the first branch.
            // CPWapClassic is tested before IxcCPWap, so it uses DisplayName and SiteCount rather
            // than its own GetDisplayName.
            if (o is string) name = (string)o;
            else if (o is SPFarm || o is IxcCPFarm) name = GetFarmName();
            else if (o is SPWebApplication)
            {
                SPWebApplication wa = (SPWebApplication)o;
                name = AddCount2Name(GetWAPName(wa), wa.Sites.Count, addCount);
            }
            else if (o is CPWapClassic)
            {
                IxcCPWap wap = (IxcCPWap)o;
                name = AddCount2Name(wap.DisplayName, wap.SiteCount, addCount);
            }
            else if (o is IxcCPWap) name = ((IxcCPWap)o).GetDisplayName(addCount);
            else if (o is SPServer || o is SPPersistedObject) name = GetPersObjName((SPPersistedObject)o);
            else if (o is SPSite)
            {
                SPSite site = (SPSite)o;
                // When the root web has no title, the name is just the server-relative URL. With
                // addCount, the count is of the root web's sub webs.
                name = SiteName(site.RootWeb == null ? null : site.RootWeb.Title, site.ServerRelativeUrl);
                if (addCount) name = AddCount2Name(name, site.RootWeb.Webs.Count, true);
            }
            else if (o is IxcCPSite)
            {
                IxcCPSite site = (IxcCPSite)o;
                IxcCPWeb root = site.RootWeb;
                name = SiteName(root == null ? null : root.Title, site.ServerRelativeUrl);
            }
            else if (o is SPWeb)
            {
                SPWeb web = (SPWeb)o;
                // The count of direct sub webs is read only when addCount is set.
                name = AddCount2Name(web.Title, addCount ? web.Webs.Count : 0, addCount);
            }
            else if (o is IxcCPWeb) name = ((IxcCPWeb)o).Title;
            else if (o is SPList)
            {
                SPList list = (SPList)o;
                // The item count is read only when addCount is set; the wrapper branch below does
                // the same.
                name = AddCount2Name(list.Title, addCount ? list.ItemCount : 0, addCount);
            }
            else if (o is IxcCPList)
            {
                IxcCPList list = (IxcCPList)o;
                name = AddCount2Name(list.Title, addCount ? list.ItemCount : 0, addCount);
            }
            else if (o is SPGroup) name = GroupName((SPGroup)o, addCount, parentWeb);
            else if (o is IxcCPGroup && !(o is CPGroup)) name = ((IxcCPGroup)o).GetDisplayName(addCount);
            else if (o is CPGroup) name = GroupName(((CPGroup)o).GetGroup(), addCount, parentWeb);
            else if (o is SPUser) name = ((SPUser)o).Name;
            else if (o is SPListItem) name = ((SPListItem)o).Name;
            else if (o is IxcCPListItem) name = ((IxcCPListItem)o).DisplayName;
            else if (o is IxcPrincipal) name = ((IxcPrincipal)o).Name;
            else name = o.ToString();

            // Disposal happens after the name has been read. An object that is not IDisposable is
            // left alone, and the caller must not use a disposed object afterwards.
            if (blnDispose)
            {
                IDisposable disposable = o as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
            // A null name from any branch becomes "".
            return name ?? string.Empty;
        }

        private static string SiteName(string title, string serverRelativeUrl)
        {
            if (string.IsNullOrEmpty(title)) return serverRelativeUrl;
            // There is no space before the bracket: "Team" with "/sites/team" gives
            // "Team(/sites/team)".
            return title + "(" + serverRelativeUrl + ")";
        }

        /// <summary>The group's name followed by the permission levels it holds on the web, e.g. "Team [Read,Edit]".</summary>
        private static string GroupName(SPGroup group, bool addCount, object parentWeb)
        {
            string name = group.Name;
            SPWeb web = parentWeb as SPWeb;
            // The web may come as a server web or as a CPWeb wrapper; anything else skips the role
            // lookup.
            if (web == null && parentWeb is CPWeb) web = ((CPWeb)parentWeb).GetWeb();
            if (web != null)
            {
                foreach (SPRoleAssignment ra in web.RoleAssignments)
                {
                    // Only a role assignment held by the group itself counts, and the first match
                    // ends the search.
                    if (ra.Member is SPGroup && ((SPGroup)ra.Member).ID == group.ID)
                    {
                        List<string> roles = new List<string>();
                        foreach (SPRoleDefinition rd in ra.RoleDefinitionBindings)
                            roles.Add(rd.Name);
                        if (roles.Count > 0)
                            name += " [" + string.Join(",", roles.ToArray()) + "]";
                        break;
                    }
                }
            }
            // The user count follows the role list, e.g. "Team [Read,Edit] (4)".
            return AddCount2Name(name, addCount ? group.Users.Count : 0, addCount);
        }

        public static string GetPersObjName(SPPersistedObject o)
        {
            if (o == null) return string.Empty;
            // Prefers the display name, else the name; null gives "".
            return string.IsNullOrEmpty(o.DisplayName) ? o.Name : o.DisplayName;
        }

        /// <summary>The tooltip of a tree object: its URL where it has one, else its name.</summary>
        public static string GetToolTip(object o)
        {
            if (o is SPWebApplication) return GetWAPUrl((SPWebApplication)o, GetWorkingZone(false));
            if (o is IxcCPWap) return ((IxcCPWap)o).Url;
            if (o is SPSite) return ((SPSite)o).Url;
            if (o is IxcCPSite) return ((IxcCPSite)o).Url;
            if (o is SPWeb) return ((SPWeb)o).Url;
            if (o is IxcCPWeb) return ((IxcCPWeb)o).Url;
            // A list's URL is built from the parent web URL and the root folder's web-relative
            // URL.
            if (o is SPList) return ((SPList)o).ParentWeb.Url + "/" + ((SPList)o).RootFolder.Url;
            // Types without a URL fall back to their display name, without counts.
            return GetDisplayName(o);
        }

        #endregion

        #region Users

        /// <summary>
        /// The current user's login: the hosted sign-in, the request's SharePoint user, the
        /// request's authenticated user, else the process account.
        /// </summary>
        public static string GetUserName()
        {
            // Each source is tried in turn, and the first non-empty one wins. In client mode the
            // SharePoint context is never consulted.
            if (isClientOM)
            {
                string logged = GetLoggedInUser();
                if (!string.IsNullOrEmpty(logged)) return logged;
            }
            else if (SPContext.Current != null)
            {
                SPUser user = SPContext.Current.Web.CurrentUser;
                if (user != null) return user.LoginName;
            }
            HttpContext http = HttpContext.Current;
            // The authenticated request user is used only when the earlier sources gave nothing;
            // the Windows identity running the process comes last.
            if (http != null && http.User != null && http.User.Identity != null && http.User.Identity.IsAuthenticated)
                return http.User.Identity.Name;
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>The login signed in to the hosted environment in this session, or null.</summary>
        public static string GetLoggedInUser()
        {
            HttpContext http = HttpContext.Current;
            if (http == null || http.Session == null) return null;
            // The session key AUTHHOSTED holds the hosted login. Without an HTTP context or
            // session, as on a background thread, the result is null.
            return http.Session["AUTHHOSTED"] as string;
        }

        public static bool isUserLoggedIn()
        {
            return !string.IsNullOrEmpty(GetLoggedInUser());
        }

        public static NetworkCredential GetLoggedUserCredetntials()
        {
            HttpContext http = HttpContext.Current;
            if (http == null || http.Session == null) return null;
            string login = http.Session["AUTHHOSTED"] as string;
            string pwd = http.Session["AUTHHOSTEDPWD"] as string;
            // No login means no credentials even if a password is stored. A login without a
            // password yields a credential with a null password.
            if (login == null) return null;
            return new NetworkCredential(login, pwd);
        }

        /// <summary>The login as shown: without its claims prefix.</summary>
        public static string GetUserDisplayLogin(IxcCPWeb web, string login)
        {
            if (string.IsNullOrEmpty(login)) return login;
            // An empty or null login is returned unchanged. Without a web, the claim prefix is
            // stripped without site context.
            if (web == null) return CoreSPCompatible.DeClaimName(login);
            return CoreSPCompatible.DeClaimName(web, login);
        }

        public static CPUserValues GetCPUserValues(string userName)
        {
            CPUserValues values = GetCPUserValuesFromCache(userName);
            // Never null: a cache miss yields a new object carrying only the user name.
            return values ?? new CPUserValues { sUser = userName };
        }

        public static CPUserValues GetCPUserValuesFromCache(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return null;
            // The cache key uses the login with its claim prefix removed, so the claims and plain
            // forms of one login share an entry.
            return xcCache.getStoredCacheObject("CPUserValues" + CoreSPCompatible.DeClaimName(userName), false) as CPUserValues;
        }

        /// <summary>The base permission that lets a user see a site under a security override (RPTSECOVRW-LEVEL, else ManageWeb).</summary>
        public static SPBasePermissions GetCPUserPermission()
        {
            SPBasePermissions userPermission;
            // Reads the static permission setting by enum name; an empty or unknown name falls
            // back to ManageWeb.
            if (Enum.TryParse(CPUserValues.permission, out userPermission))
                return userPermission;
            return SPBasePermissions.ManageWeb;
        }

        public static bool IsUserFarmAdministrator()
        {
            return IsUserFarmAdministrator(GetUserName());
        }

        public static bool IsUserFarmAdministrator(string login)
        {
            return IsUserFarmAdministrator(login, false);
        }

        /// <summary>Member of the Central Administration site's Farm Administrators group (claims prefixes ignored).</summary>
        public static bool IsUserFarmAdministrator(string login, bool useCache)
        {
            // Client mode never has farm administrators, and an empty login is never one.
            if (isClientOM || string.IsNullOrEmpty(login)) return false;
            // The cache key uses the lower-cased login with its claim prefix kept, so the claims
            // and plain forms of one login are cached separately.
            string key = "IsFarmAdmin" + login.ToLower();
            if (useCache)
            {
                bool? cached = xcCache.getStoredCacheObject(key, false) as bool?;
                if (cached.HasValue) return cached.Value;
            }
            string plain = CoreSPCompatible.DeClaimName(login).ToLower();
            bool isAdmin = false;
            // Runs elevated so the check does not depend on the current user's rights on Central
            // Administration.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                foreach (SPWebApplication wa in SPWebService.AdministrationService.WebApplications)
                {
                    foreach (SPSite site in wa.Sites)
                    {
                        foreach (SPGroup group in site.RootWeb.SiteGroups)
                        {
                            // Groups are matched by the exact, case-sensitive name "Farm
                            // Administrators".
                            if (group.Name != "Farm Administrators") continue;
                            foreach (SPUser user in group.Users)
                            {
                                // Both sides pass through DeClaimName and lower-casing before the
                                // comparison. Every site of every administration application is
                                // searched, with no early exit once a match is found.
                                if (CoreSPCompatible.DeClaimName(user.LoginName).ToLower() == plain)
                                    isAdmin = true;
                            }
                        }
                    }
                }
            });
            if (useCache)
                xcCache.StoreCacheObject(isAdmin, key, CoreCommon.GetUIChacheExpiration());
            return isAdmin;
        }

        /// <summary>Keeps isFarmAdmin, or sets it when the account is a farm administrator of the Central Administration application.</summary>
        public static bool DetermineFarmAdmin(string account, SPWebApplication wap, bool isFarmAdmin)
        {
            if (isFarmAdmin) return true;
            // Only the Central Administration application can grant farm administrator status
            // here; any other application leaves it false.
            if (wap == null || !wap.IsAdministrationWebApplication) return false;
            return IsUserFarmAdministrator(account);
        }

        /// <summary>The account (the configuration site's application pool account by default) has full control of the web application.</summary>
        public static bool IsWebAppConfigured(SPWebApplication spWA)
        {
            string account = string.Empty;
            SPWeb web = GetCPConfigurationRootSite();
            // The default account is the configuration site's application pool user. If the site
            // or pool is missing, an empty account is checked.
            if (web != null && web.Site.WebApplication.ApplicationPool != null)
                account = web.Site.WebApplication.ApplicationPool.Username;
            return IsWebAppConfigured(spWA, account);
        }

        public static bool IsWebAppConfigured(SPWebApplication spWA, string username)
        {
            if (spWA == null) return false;
            string user = StripClaim(username).ToLower();
            // The account is configured if it is the application's own pool account, or if a web
            // application policy for it carries a Full Control role.
            if (spWA.ApplicationPool != null && StripClaim(spWA.ApplicationPool.Username).ToLower() == user)
                return true;
            foreach (SPPolicy p in spWA.Policies)
            {
                if (StripClaim(p.UserName).ToLower() != user) continue;
                foreach (SPPolicyRole role in p.PolicyRoleBindings)
                    if (role.Type == SPPolicyRoleType.FullControl)
                        return true;
            }
            return false;
        }

        private static string StripClaim(string name)
        {
            name = name ?? string.Empty;
            return name.Remove(0, name.IndexOf("|") + 1);
        }

        public static SPPrincipalInfo ResolvePrincipal(SPWebApplication wap, string login, bool isAdfs)
        {
            // ADFS logins resolve through the claims route; all others are resolved as Windows
            // principals of any type.
            if (isAdfs)
                return SPAccess14C.ResolveClaimsPrincipal(wap, login);
            return SPUtility.ResolveWindowsPrincipal(wap, login, SPPrincipalType.All, false);
        }

        public static string GetCachedNormalizedName(string login, ref bool found)
        {
            string value = xcCache.getStoredCacheObject(NormalizedNameKey + login, false) as string;
            // found is true only when a non-null string is cached, so a cached empty name can be
            // told apart from a miss.
            found = value != null;
            return value;
        }

        public static void SetCachedNormalizedName(string login, string normalized)
        {
            // Stored for the UI cache expiration under the prefix plus the login as given, with
            // its case kept.
            xcCache.StoreCacheObject(normalized, NormalizedNameKey + login, CoreCommon.GetUIChacheExpiration());
        }

        #endregion

        /// <summary>The ids of every item of the list, in its folders too, for any object model.</summary>
        public static List<int> GetListItemIds(IxcCPList list)
        {
            CPList cpList = list as CPList;
            // A server wrapper uses the SPList overload. Other lists run the same RecursiveAll,
            // ID-only query through the query object GetQuery picks for the current mode.
            if (cpList != null)
                return GetListItemIds(cpList.GetList());
            List<int> ids = new List<int>();
            IxcCPQuery query = GetQuery();
            query.ViewAttributes = "Scope=\"RecursiveAll\"";
            query.ViewFields = "<FieldRef Name=\"ID\" />";
            foreach (IxcCPListItem item in list.GetItems(query))
                ids.Add(item.Id);
            return ids;
        }
    }
}
