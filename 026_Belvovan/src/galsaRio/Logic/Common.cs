using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    /// <summary>
    /// Helpers the engine shares. The settings, conversion and serialisation helpers come from
    /// CoreCommon; the admin-database ones are CommonC's.
    /// </summary>
    public class Common : CoreCommon
    {
        public static string xcAdminConn = CommonC.xcAdminConn;

        private static PTFarm farmObject;

        public static void LogError(Exception e, string SessionId, string source)
        {
            CommonC.LogError(e, SessionId, source);
        }

        public static string UpdateAdminConnectionString(string connString)
        {
            return CommonC.UpdateAdminConnectionString(connString, null, LoggingUtil.GeneralTraceSwitch);
        }

        /// <summary>The object's display name; exceptionErr (for messages of an error path) gives the object's text when the name cannot be read.</summary>
        public static string GetDisplayName(object o, bool bAddCount = false, bool exceptionErr = false)
        {
            if (!exceptionErr)
                return SPAccessC.GetDisplayName(o, bAddCount);
            try
            {
                return SPAccessC.GetDisplayName(o, bAddCount);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "No display name: " + e.Message, LoggingUtil.GeneralTraceSwitch);
                return o == null ? "" : o.ToString();
            }
        }

        public static string GetSiteCollectionNameAndLock(SPSite site, out CPLock locked, out string sLocked, bool bAddCount = false)
        {
            return SPAccessC.GetSiteCollectionNameAndLock(site, out locked, out sLocked, bAddCount);
        }

        public static string GetSiteCollectionNameAndLock(IxcCPSite site, out CPLock locked, out string sLocked, bool bAddCount)
        {
            return SPAccessC.GetSiteCollectionNameAndLock(site, out locked, out sLocked, bAddCount);
        }

        public static SPUrlZone getWorkingZone(bool isDiscovery)
        {
            return SPAccessC.GetWorkingZone(isDiscovery);
        }

        /// <summary>
        /// The value stored under key, or the default when the dictionary is missing or has no such key.
        /// </summary>
        public static V GetMember<K, V>(Dictionary<K, V> dict, K key)
        {
            V value;
            if (dict != null && key != null && dict.TryGetValue(key, out value))
                return value;
            return default(V);
        }

        /// <summary>
        /// The farm shown at the top of the pages; one object for the application, named once the farm is known.
        /// </summary>
        public static PTFarm getFarmObject()
        {
            if (farmObject == null)
                farmObject = new PTFarm();
            return farmObject;
        }

        public static bool IsGuid(string s)
        {
            Guid g;
            return !string.IsNullOrEmpty(s) && Guid.TryParse(s, out g);
        }

        /// <summary>The URL without its last segment; removeQuery drops a query string first.</summary>
        public static string RemoveLastURLPart(string url, bool removeQuery)
        {
            if (removeQuery && !string.IsNullOrEmpty(url) && url.IndexOf('?') >= 0)
                url = url.Substring(0, url.IndexOf('?'));
            return RemoveLastURLPart(url);
        }

        /// <summary>
        /// The URL without its last segment (and without a trailing slash).
        /// </summary>
        public static string RemoveLastURLPart(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            string s = url.TrimEnd('/');
            int idx = s.LastIndexOf('/');
            return idx > 0 ? s.Substring(0, idx) : s;
        }

        public static bool isWildcardMatch(string wildcardString, string sUser)
        {
            return Belvovan.Core.Logic.Operations.PermissionsOperationBase.isWildcardMatch(wildcardString, sUser);
        }

        public static void Sleep(int milliseconds)
        {
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }

        public static string RemoveHTMLTags(string s)
        {
            return Belvovan.Lib.CPExtensions.RemoveHTMLTags(s);
        }

        /// <summary>
        /// The guids of a comma or semicolon separated setting; a value that is no guid is traced and skipped.
        /// </summary>
        public static List<Guid> GetGuidsList(string list, string description)
        {
            List<Guid> guids = new List<Guid>();
            if (string.IsNullOrEmpty(list))
                return guids;
            foreach (string part in list.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid g;
                if (Guid.TryParse(part.Trim(), out g))
                    guids.Add(g);
                else
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "Invalid guid '" + part.Trim() + "' in " + description, LoggingUtil.GeneralTraceSwitch);
            }
            return guids;
        }

        /// <summary>
        /// True when the selection holds a node of another farm than this one.
        /// </summary>
        public static bool IsMultiFarmOperation(List<PTTreeNode> selection)
        {
            return SPAccessC.IsMultiFarmOperation(selection);
        }

        /// <summary>
        /// The object of the given type that SerializeObjectToXML wrote; skipDecoding leaves the en dash escapes as they are.
        /// </summary>
        public static object DeserializeXMLToObject(string pXmlizedString, Type type, bool skipDecoding = false)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            if (!skipDecoding && NeedsDecoding(pXmlizedString))
                pXmlizedString = Decode(pXmlizedString);
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(StringToUTF8ByteArray(pXmlizedString)))
                return serializer.Deserialize(memoryStream);
        }

        /// <summary>
        /// The App_Data folder: of the web application in a request, else beside the program.
        /// </summary>
        public static string GetAppDataPath()
        {
            return SPAccessC.GetAppDataPath();
        }

        /// <summary>
        /// The part of match that the '*' at starIndex of pattern stands for ("dom\\a*" with "dom\\abc" gives "bc").
        /// </summary>
        public static string GetReplaceString(string pattern, int starIndex, string match)
        {
            if (string.IsNullOrEmpty(pattern) || match == null || starIndex < 0)
                return string.Empty;
            int suffixLength = pattern.Length - starIndex - 1;
            int length = match.Length - starIndex - suffixLength;
            return length > 0 ? match.Substring(starIndex, length) : string.Empty;
        }

        /// <summary>
        /// True when the traversal runs a job that is processed whole in the sandbox.
        /// </summary>
        public static bool IsSandboxJob(Traverse trv)
        {
            return trv != null && trv.job != null && trv.job.IsSandboxJob;
        }

        /// <summary>
        /// The most users one action may take (setting MAXUSERSFORACTIONS); no limit when it is not set.
        /// </summary>
        public static int GetMaxUsersForActions()
        {
            int max;
            if (int.TryParse(getAppSettings("MAXUSERSFORACTIONS"), out max) && max > 0)
                return max;
            return int.MaxValue;
        }

        /// <summary>
        /// The address of a product service (e.g. "NavigationService") on the farm with this id: the farm's
        /// URL from the farm list, or this farm's inbound URL, then the layouts folder and Services/NAME.svc.
        /// An empty name gives the Services/ folder.
        /// </summary>
        public static string GetWCFUrl(string farmGuid, string service)
        {
            xcFarm farm = FindFarm(farmGuid);
            return GetWCFUrl(farm != null && !string.IsNullOrEmpty(farm.URL) ? farm : new xcFarm { URL = GetHomeFarmUrl() }, service);
        }

        public static string GetWCFUrl(xcFarm farm, string service)
        {
            return TrimSlashAtTheEnd(farm.URL) + FSLayoutsBelvovan() + "Services/" + (service == "" ? "" : service + ".svc");
        }

        /// <summary>A client of the service on the farm with this id; no timeout given means the navigation timeout.</summary>
        public static Belvovan.Core.Logic.WCFClient GetWCFClient(string farmId, string service, bool async = false, string sessionId = "", TimeSpan timeout = default(TimeSpan))
        {
            return new Belvovan.Core.Logic.WCFClient(GetWCFUrl(farmId, service), async, sessionId, timeout == TimeSpan.Zero ? GetNavigationTimeOut() : timeout, FindFarm(farmId));
        }

        private static xcFarm FindFarm(string farmGuid)
        {
            Guid id;
            xcFarm farm = null;
            if (Guid.TryParse(farmGuid, out id))
                SPAccessC.GetXcFarmList().TryGetValue(id, out farm);
            return farm;
        }

        /// <summary>Whether the farm with this id uses claims; null when the farm is not in the farm list.</summary>
        public static bool? IsFarmClaims(string farmGuid)
        {
            xcFarm farm = FindFarm(farmGuid);
            return farm == null ? (bool?)null : farm.IsClaims;
        }

        public static Belvovan.Core.Logic.DataContract.FarmDataContract XCFarm2FarmDataContract(xcFarm farm)
        {
            return new Belvovan.Core.Logic.DataContract.FarmDataContract { FARMGUID = farm.FARMGUID, FARMNAME = farm.FARMNAME, URL = farm.URL, STAMP = farm.STAMP, CHANGEMANAGERURL = farm.CHANGEMANAGERURL };
        }

        public static string getWebTemplate(SPWeb web)
        {
            return Belvovan.Core.Logic.Operations.Support.CPExtentionsC.getWebTemplate(web);
        }

        public static string checkForOutboundEmailSettings(SPSite site)
        {
            return Belvovan.Core.Logic.Operations.Support.CPExtentionsC.checkForOutboundEmailSettings(site);
        }

        public static bool isInList(string s, List<string> list)
        {
            return list.Contains(s);
        }

        /// <summary>Whether the recycle bin is on in the web application of the site at this URL.</summary>
        public static bool IsRecycleBinEnabled(string url)
        {
            using (SPSite site = new SPSite(url))
                return site.WebApplication.RecycleBinEnabled;
        }

        public static bool IsRecycleBinEnabled(Guid webApplicationId, Guid siteId)
        {
            using (SPSite site = new SPSite(siteId))
                return site.WebApplication.RecycleBinEnabled;
        }

        /// <summary>The ShowNoPermSPGroups setting: 0 leaves groups without permissions out; 0 when not set.</summary>
        public static int GetShowNoPermsSPGroupsSetting()
        {
            int setting;
            return int.TryParse(getAppSettings("ShowNoPermSPGroups"), out setting) ? setting : 0;
        }

        /// <summary>The user's groups, by upper-case name, each marked true (a member).</summary>
        public static Dictionary<string, bool> getUsersGroups(string user)
        {
            Dictionary<string, bool> groups = new Dictionary<string, bool>();
            foreach (string group in GetUserGroups(user, LoggingUtil.GeneralTraceSwitch, false))
                groups[group.ToUpper()] = true;
            return groups;
        }

        /// <summary>Whether a login is a Windows one: a Windows user ("i:0#.w|") or group ("c:0+.w|") claim, or a classic DOMAIN\name login.</summary>
        public static bool IsWindowsAuthenticationModeLoginName(string login)
        {
            string l = (login ?? "").ToLower();
            return l.StartsWith("i:0#.w|") || l.StartsWith("c:0+.w|") || (l.IndexOf('\\') > 0 && l.IndexOf('|') < 0);
        }

        /// <summary>Renames a farm and sets its URL in the admin database's farm list.</summary>
        public static void UpdateFarm(string farmGuid, string farmName, string url)
        {
            var dm = CommonC.OpenAdminConnection("xcAdmin");
            try
            {
                dm.ExecuteSQLWParams("xcAdmin", "UPDATE xcFarm SET FARMNAME = @FARMNAME, URL = @URL WHERE FARMGUID = @FARMGUID",
                    new Dictionary<string, object> { { "@FARMGUID", farmGuid }, { "@FARMNAME", farmName }, { "@URL", url } });
            }
            finally
            {
                dm.CloseConnectionIfExists("xcAdmin");
            }
        }

        /// <summary>Whether the export file (BASENAME, or BASENAME.cmp when compressed) is in the folder.</summary>
        public static bool ChekingFileExistance(string folder, string baseFileName)
        {
            string path = System.IO.Path.Combine(folder, baseFileName);
            return System.IO.File.Exists(path) || System.IO.File.Exists(path + ".cmp");
        }

        /// <summary>When this product's assembly file was created.</summary>
        public static DateTime GetCPAssemblyDateCreation()
        {
            return System.IO.File.GetCreationTime(typeof(Common).Assembly.Location);
        }

        /// <summary>The nearest web above this one that has its own permissions; its site when none has.</summary>
        public static object GetFirstUniqueParentWeb(object o)
        {
            SPWeb web = o as SPWeb;
            for (SPWeb parent = web == null ? null : web.ParentWeb; parent != null; parent = parent.ParentWeb)
                if (parent.HasUniqueRoleAssignments)
                    return parent;
            return web == null ? null : web.Site;
        }

        /// <summary>The directory object with this SID in the default directory; throws when it is not found there.</summary>
        public static System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string sid)
        {
            var de = new System.DirectoryServices.DirectoryEntry("LDAP://<SID=" + sid + ">");
            de.RefreshCache();
            return de;
        }

        /// <summary>
        /// The audit events an alert type stands for: the security kinds map to the SecGroup/SecRole events,
        /// the others to the event of the same name; none for kinds the audit log has no event for.
        /// </summary>
        public static List<SPAuditEventType> GetAuditEventTypesFromAlertType(xcAlertType alertType)
        {
            List<SPAuditEventType> events = new List<SPAuditEventType>();
            SPAuditEventType ev;
            switch (alertType)
            {
                case xcAlertType.GroupAdd: events.Add(SPAuditEventType.SecGroupCreate); break;
                case xcAlertType.GroupDelete: events.Add(SPAuditEventType.SecGroupDelete); break;
                case xcAlertType.MemberAdd: events.Add(SPAuditEventType.SecGroupMemberAdd); break;
                case xcAlertType.MemberDelete: events.Add(SPAuditEventType.SecGroupMemberDel); break;
                case xcAlertType.NewPermLevel: events.Add(SPAuditEventType.SecRoleDefCreate); break;
                case xcAlertType.PermLevelDelete: events.Add(SPAuditEventType.SecRoleDefDelete); break;
                case xcAlertType.PermLevelChg: events.Add(SPAuditEventType.SecRoleDefModify); break;
                case xcAlertType.UpdatePerm: events.Add(SPAuditEventType.SecRoleBindUpdate); break;
                case xcAlertType.InhBroken: events.Add(SPAuditEventType.SecRoleBindBreakInherit); break;
                case xcAlertType.InhRestored: events.Add(SPAuditEventType.SecRoleBindInherit); break;
                default:
                    if (Enum.TryParse(alertType.ToString(), out ev))
                        events.Add(ev);
                    break;
            }
            return events;
        }

        /// <summary>The user and then its groups as an SQL list of quoted names: 'user','group1',...</summary>
        public static string GetADList(string user, Dictionary<string, bool> groups)
        {
            return string.Join(",", new[] { user }.Concat(groups.Keys).Select(n => "'" + n.Replace("'", "''") + "'"));
        }

        public static string GetADList(string user)
        {
            return GetADList(user, getUsersGroups(user));
        }

        /// <summary>The user name without the claims/hosted user prefix.</summary>
        public static string GetNormalizedUserName(string userName)
        {
            return GetNormalizedNameFromClaim(userName);
        }
    

        /// <summary>
        /// The users a setting excludes from the reports: EXCLUDEDUSERS for activity, ExcludedUsersAudit
        /// for audit; a comma or semicolon separated list, each name de-claimed, lower case and trimmed.
        /// </summary>
        public static List<string> GetExcludedUsers(UsersToExclude which)
        {
            string setting = getAppSettings(which == UsersToExclude.Audit ? "ExcludedUsersAudit" : "EXCLUDEDUSERS");
            List<string> users = new List<string>();
            if (string.IsNullOrEmpty(setting))
                return users;
            foreach (string part in setting.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string user = CoreSPCompatible.DeClaimName(part.Trim()).ToLower().Trim();
                if (user != "" && !users.Contains(user))
                    users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// The group and its incremental copies (NAME_1, NAME_2, ... that are created once a group is full)
        /// among the site groups of the site at url; empty when the group itself is not there.
        /// </summary>
        public static List<string> GetIncrementalSPGroupsByName(string url, string groupName)
        {
            List<string> groups = new List<string>();
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(groupName))
                return groups;
            string name = groupName.Trim();
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(url))
                {
                    List<string> all = new List<string>();
                    foreach (SPGroup group in site.RootWeb.SiteGroups)
                        all.Add(group.Name);
                    if (!all.Any(g => string.Equals(g, name, StringComparison.OrdinalIgnoreCase)))
                        return;
                    groups.Add(all.First(g => string.Equals(g, name, StringComparison.OrdinalIgnoreCase)));
                    groups.AddRange(all.Where(g => IsIncrementalGroupOf(g, name)));
                }
            });
            return groups;
        }

        private static bool IsIncrementalGroupOf(string group, string baseName)
        {
            int n;
            return group.Length > baseName.Length + 1 && group.StartsWith(baseName + "_", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(group.Substring(baseName.Length + 1), out n);
        }

        /// <summary>The names of the site groups of the web at url; removeIncrementalGroups leaves out the NAME_N copies of a group.</summary>
        public static List<string> GetSPGroups(string url, bool removeIncrementalGroups)
        {
            List<string> groups = new List<string>();
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(url))
                using (SPWeb web = site.OpenWeb())
                {
                    foreach (SPGroup group in web.SiteGroups)
                        groups.Add(group.Name);
                }
            });
            if (removeIncrementalGroups)
                groups = groups.Where(g => !groups.Any(b => b != g && IsIncrementalGroupOf(g, b))).ToList();
            return groups;
        }

        /// <summary>
        /// The name of the owners group of the site collection at url: the group that holds Full Control
        /// on its root web; empty when there is none.
        /// </summary>
        public static string GetSiteCollectionOwnersGroup(string url)
        {
            string owners = "";
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(url))
                    owners = GetSiteCollectionOwnerGroupByWeb(site.RootWeb);
            });
            return owners;
        }

        /// <summary>The name of the group that holds Full Control on the web; empty when there is none.</summary>
        public static string GetSiteCollectionOwnerGroupByWeb(SPWeb web)
        {
            foreach (SPRoleAssignment assignment in web.RoleAssignments)
            {
                SPGroup group = assignment.Member as SPGroup;
                if (group != null && assignment.RoleDefinitionBindings.Any(rd => rd.Type == SPRoleType.Administrator))
                    return group.Name;
            }
            return "";
        }

        /// <summary>The group that holds Full Control on the web; null when there is none.</summary>
        public static IxcCPGroup GetSiteCollectionOwnerGroupByWeb(IxcCPWeb web)
        {
            IxcSecurableObject securable = web;
            if (securable == null)
                return null;
            foreach (IxcRoleAssignment assignment in securable.RoleAssignments)
            {
                IxcCPGroup group = assignment.Member as IxcCPGroup;
                if (group != null && assignment.RoleDefinitionBindings.Any(rd => rd.Type == SPRoleType.Administrator))
                    return group;
            }
            return null;
        }

        /// <summary>
        /// The users the permission level is given to on the web: the users assigned it directly and,
        /// when expandGroups, the users of the groups assigned it; each user once.
        /// </summary>
        public static List<SPUser> GetMembersWithPermissionLevel(SPWeb web, string permissionLevel, bool expandGroups)
        {
            List<SPUser> users = new List<SPUser>();
            foreach (SPRoleAssignment assignment in web.RoleAssignments)
            {
                if (!assignment.RoleDefinitionBindings.Any(rd => string.Equals(rd.Name, permissionLevel, StringComparison.OrdinalIgnoreCase)))
                    continue;
                SPUser user = assignment.Member as SPUser;
                SPGroup group = assignment.Member as SPGroup;
                if (user != null)
                    users.Add(user);
                else if (group != null && expandGroups)
                    foreach (SPUser member in group.Users)
                        users.Add(member);
            }
            return users.GroupBy(u => u.LoginName.ToLower()).Select(g => g.First()).ToList();
        }

        public static List<IxcCPUser> GetMembersWithPermissionLevel(IxcCPWeb web, string permissionLevel, bool expandGroups)
        {
            List<IxcCPUser> users = new List<IxcCPUser>();
            IxcSecurableObject securable = web;
            if (securable == null)
                return users;
            foreach (IxcRoleAssignment assignment in securable.RoleAssignments)
            {
                if (!assignment.RoleDefinitionBindings.Any(rd => string.Equals(rd.Name, permissionLevel, StringComparison.OrdinalIgnoreCase)))
                    continue;
                IxcCPUser user = assignment.Member as IxcCPUser;
                IxcCPGroup group = assignment.Member as IxcCPGroup;
                if (user != null)
                    users.Add(user);
                else if (group != null && expandGroups)
                    users.AddRange(group.Users);
            }
            return users.GroupBy(u => (u.Login ?? "").ToLower()).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// The users given access to the product's configuration site: those assigned a permission level on
        /// its root web and the users of the groups assigned one; de-claimed and in lower case.
        /// </summary>
        public static List<string> GetCPUsersFromConfigSite()
        {
            List<string> users = new List<string>();
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                SPWeb web = SPAccessC.GetCPConfigurationRootSite();
                foreach (SPRoleAssignment assignment in web.RoleAssignments)
                {
                    SPGroup group = assignment.Member as SPGroup;
                    IEnumerable<SPUser> members = group != null ? group.Users.Cast<SPUser>() : new[] { assignment.Member as SPUser };
                    foreach (SPUser user in members.Where(u => u != null))
                    {
                        string login = CoreSPCompatible.DeClaimName(user.LoginName).ToLower();
                        if (!users.Contains(login))
                            users.Add(login);
                    }
                }
            });
            return users;
        }

        /// <summary>The groups of the web's site, those without permissions on it too.</summary>
        public static List<SPGroup> GetGroupsIncludingNoPerms(SPWeb web)
        {
            return web.SiteGroups.Cast<SPGroup>().ToList();
        }

        /// <summary>Whether the user holds the permission (an SPBasePermissions name) on the web at url.</summary>
        public static bool DoesUserHavePermissionsOnCPSite(string user, string url, string permission)
        {
            SPBasePermissions perm = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), permission, true);
            bool has = false;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(url))
                using (SPWeb web = site.OpenWeb())
                    has = web.DoesUserHavePermissions(user, perm);
            });
            return has;
        }

        /// <summary>The site collection again, opened in the given zone.</summary>
        public static IxcCPSite GetSPSite(IxcCPSite site, SPUrlZone zone)
        {
            return Belvovan.SPAccessAdmin.SPAccessA.GetSite(site.ID, zone);
        }

        /// <summary>The membership provider of a forms claims login ("i:0#.f|provider|user"); empty for other logins.</summary>
        public static string GetFBAProviderName(string login)
        {
            string[] parts = (login ?? "").Split('|');
            if (parts.Length >= 3 && parts[0].EndsWith(".f", StringComparison.OrdinalIgnoreCase))
                return parts[1];
            return "";
        }

        /// <summary>Whether a zone of the site's web application authenticates through the membership provider.</summary>
        public static bool ValidateFBAProvider(SPSite site, string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
                return false;
            foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
            {
                Microsoft.SharePoint.Administration.SPIisSettings settings;
                if (!site.WebApplication.IisSettings.TryGetValue(zone, out settings) || settings == null)
                    continue;
                if (settings.ClaimsAuthenticationProviders.OfType<SPFormsAuthenticationProvider>()
                        .Any(p => string.Equals(p.MembershipProvider, providerName, StringComparison.OrdinalIgnoreCase)))
                    return true;
            }
            return false;
        }

        /// <summary>Whether a selected node lies in a web application that authenticates users by a provider other than Windows.</summary>
        public static bool DoesSelectionIncludeCustomAuthentication(List<PTTreeNode> selection)
        {
            if (selection == null)
                return false;
            foreach (Guid wapId in selection.Where(nd => nd.FARMGUID == Guid.Empty || SPAccessC.IsHomeFarm(nd.FARMGUID)).Select(nd => nd.WAPGUID).Distinct())
            {
                SPWebApplication wap = SPWebService.ContentService.WebApplications[wapId];
                if (wap == null)
                    continue;
                foreach (Microsoft.SharePoint.Administration.SPIisSettings settings in wap.IisSettings.Values)
                    if (settings != null && settings.ClaimsAuthenticationProviders.Any(p => !(p is SPWindowsAuthenticationProvider)))
                        return true;
            }
            return false;
        }

        /// <summary>The custom properties of the web (its own property bag, not SharePoint's vti_ entries) as "key=value; " pairs.</summary>
        public static string GetCustomPropertiesRow(SPWeb web)
        {
            List<string> props = new List<string>();
            foreach (System.Collections.DictionaryEntry entry in web.AllProperties)
            {
                string key = xc2string(entry.Key);
                if (key.StartsWith("vti_", StringComparison.OrdinalIgnoreCase) || key.StartsWith("_"))
                    continue;
                props.Add(key + "=" + xc2string(entry.Value));
            }
            props.Sort(StringComparer.OrdinalIgnoreCase);
            return string.Join("; ", props);
        }

        /// <summary>
        /// Whether the users (";" separated) may be worked on in this farm: none of them is of a trusted
        /// domain the setting ExcludedTrustedDomains leaves out. Each one that is, is written to the task.
        /// </summary>
        public static bool AreUsersValidToWorkOnThisFarm(string users, xcJobDataContract job, Belvovan.Core.Logic.TaskWriter.ITaskWriter taskWriter = null)
        {
            List<string> excluded = GetExcludedTrustedDomains();
            bool valid = true;
            foreach (string user in (users ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string login = CoreSPCompatible.DeClaimName(user.Trim());
                int idx = login.IndexOf('\\');
                if (idx <= 0 || !IsExcludedTrustedDomain(login.Substring(0, idx).ToUpper(), ref excluded))
                    continue;
                valid = false;
                string msg = string.Format("User {0} is of a domain excluded from this farm (ExcludedTrustedDomains)", login);
                LoggingUtil.WriteTrace(TraceLevel.Warning, msg, LoggingUtil.GeneralTraceSwitch);
                if (taskWriter != null && job != null)
                    taskWriter.WriteTaskDetail(job.TaskID, null, msg, true);
            }
            return valid;
        }

        /// <summary>Removes a farm from the farm list; withData removes what was discovered of it too.</summary>
        public static void DeleteFarm(string farmGuid, bool withData)
        {
            var dm = CommonC.OpenAdminConnection("xcAdmin");
            try
            {
                Dictionary<string, object> parms = new Dictionary<string, object> { { "@FARMGUID", farmGuid } };
                if (withData)
                {
                    foreach (string table in new[] { "xcTopHierarchy", "USERRIGHTS", "WAPRIGHTS", "xcDiscoverySiteWork" })
                        dm.ExecuteSQLWParams("xcAdmin", "DELETE FROM " + table + " WHERE FARMGUID = @FARMGUID", parms);
                }
                dm.ExecuteSQLWParams("xcAdmin", "DELETE FROM xcFarm WHERE FARMGUID = @FARMGUID", parms);
            }
            finally
            {
                dm.CloseConnectionIfExists("xcAdmin");
            }
            Belvovan.CommonCore.xcCache.getStoredCacheObject("FARMLISTCACHEKEY", true);
        }

        /// <summary>A usage record of a scheduled job.</summary>
        public static void PhoneHomeInfo(xcJobDataContract job, CPUserValues cpuv)
        {
            PhoneHome(job.sJobCode, job.sJobName, cpuv != null && cpuv.isUserBusinessAdministrator, true, null);
        }

        /// <summary>
        /// The values of a task detail row (statement INSERT_TASK_DETAIL) for the object the message is
        /// about: its farm, web application, site and web, its name as the subject, and the message.
        /// </summary>
        public static Dictionary<string, object> GetTaskDetailParams(string taskId, object o, string taskMessage, bool isError)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "@TaskId", taskId }, { "@FARMGUID", SPAccessC.GetFarmId().ToString() },
                { "@WAPGUID", Guid.Empty.ToString() }, { "@WAPNAME", "" },
                { "@SITEGUID", Guid.Empty.ToString() }, { "@SITENAME", "" }, { "@SITEURL", "" },
                { "@WEBGUID", Guid.Empty.ToString() }, { "@WEBNAME", "" }, { "@WEBURL", "" },
                { "@Subject", "" }, { "@Operation", LimitDataString(taskMessage ?? "", 4000) }, { "@IsError", isError ? 1 : 0 }
            };
            SPWeb web = o as SPWeb;
            SPSite site = o as SPSite;
            SPList list = o as SPList;
            SPListItem item = o as SPListItem;
            if (item != null)
                list = item.ParentList;
            if (list != null)
                web = list.ParentWeb;
            if (web != null)
                site = web.Site;
            if (site != null)
            {
                parms["@WAPGUID"] = site.WebApplication.Id.ToString();
                parms["@WAPNAME"] = site.WebApplication.Name;
                parms["@SITEGUID"] = site.ID.ToString();
                parms["@SITENAME"] = site.RootWeb.Title;
                parms["@SITEURL"] = site.Url;
            }
            if (web != null)
            {
                parms["@WEBGUID"] = web.ID.ToString();
                parms["@WEBNAME"] = web.Title;
                parms["@WEBURL"] = web.Url;
            }
            IxcCPWeb cpWeb = o as IxcCPWeb;
            IxcCPSite cpSite = cpWeb != null ? cpWeb.ParentSite : o as IxcCPSite;
            if (cpSite != null)
            {
                IxcCPWap wap = cpSite.GetWap();
                parms["@WAPGUID"] = wap.Id.ToString();
                parms["@WAPNAME"] = wap.DisplayName;
                parms["@SITEGUID"] = cpSite.ID.ToString();
                parms["@SITENAME"] = cpSite.RootWeb.Title;
                parms["@SITEURL"] = cpSite.Url;
            }
            if (cpWeb != null)
            {
                parms["@WEBGUID"] = cpWeb.ID.ToString();
                parms["@WEBNAME"] = cpWeb.Title;
                parms["@WEBURL"] = cpWeb.Url;
            }
            if (o != null && (site != null || cpSite != null || o is SPPrincipal || o is SPWebApplication))
                parms["@Subject"] = item != null ? xc2string(item.Name) : SPAccessC.GetDisplayName(o, false);
            return parms;
        }

        /// <summary>Writes the task's summary row (table xcTaskLog) on a connection of its own.</summary>
        public static void SetTaskInfo(string taskId, string xmlinfo, string userName, string type)
        {
            WebDataManager dm = CommonC.OpenAdminConnection("TASKLOG");
            try
            {
                SetTaskInfo(taskId, xmlinfo, userName, dm, type);
            }
            finally
            {
                dm.CloseConnectionIfExists("TASKLOG");
            }
        }

        /// <summary>Writes the task's summary row (table xcTaskLog) through the data manager's TASKLOG connection.</summary>
        public static void SetTaskInfo(string taskId, string xmlinfo, string userName, WebDataManager dbman, string type)
        {
            if (dbman == null)
            {
                SetTaskInfo(taskId, xmlinfo, userName, type);
                return;
            }
            if (!dbman.GetConnection("TASKLOG", false))
                CommonC.OpenAdminConnection("TASKLOG", dbman);
            dbman.ExecuteSQLWParams("TASKLOG", "INSERT INTO xcTaskLog (FARMGUID, TaskId, UserId, TaskType, Info) VALUES (@FARMGUID, @TASKID, @USERID, @TYPE, @INFO)",
                new Dictionary<string, object> { { "@FARMGUID", SPAccessC.GetFarmId().ToString() }, { "@TASKID", taskId }, { "@USERID", userName }, { "@TYPE", type }, { "@INFO", xmlinfo } }, false);
        }

        /// <summary>The summary row of a task that ran on a selection only (a partial discovery): its info is the selection.</summary>
        public static void SetTaskInfoSelectionOnly(Traverse trv, string userName, string type)
        {
            string info = "<Selection>" + Belvovan.Core.Logic.Selection.SelectionCommon.SerializeSelection(trv.selection) + "</Selection>";
            Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(trv.taskID, info, userName, type, trv);
        }
    

        /// <summary>
        /// The alert kinds with their display names (the audit event's resource name, else the kind's
        /// own name); withAll gives every kind, not only those an audit event maps to.
        /// </summary>
        public static Dictionary<xcAlertType, string> GetFriendlyNamesForAlertTypes(bool withAll)
        {
            Dictionary<xcAlertType, string> names = new Dictionary<xcAlertType, string>();
            foreach (KeyValuePair<string, xcAlertType> entry in AlertTypesToAuditEventTypesMap)
            {
                if (!names.ContainsKey(entry.Value))
                    names[entry.Value] = Belvovan.CommonCore.xcAdminResources.ResourceManager.GetString(entry.Key) ?? entry.Value.ToString();
            }
            if (withAll)
            {
                foreach (xcAlertType type in Enum.GetValues(typeof(xcAlertType)))
                    if (!names.ContainsKey(type))
                        names[type] = Belvovan.CommonCore.xcAdminResources.ResourceManager.GetString(type.ToString()) ?? type.ToString();
            }
            return names;
        }

        /// <summary>
        /// The audit alert kinds this installation allows, from the AuditAlertRestrictions setting (the
        /// serialized AuditAlertRestrictions); null when the setting is not there.
        /// </summary>
        public static void GetAuditAlertRestrictions(out AuditAlertRestrictions restrictions)
        {
            restrictions = null;
            string xml = getAppSettings("AuditAlertRestrictions");
            if (!string.IsNullOrEmpty(xml))
                restrictions = (AuditAlertRestrictions)DeserializeXMLToObject(xml, typeof(AuditAlertRestrictions));
        }

        /// <summary>
        /// The login and name of the user with this id in the site's user information table of its
        /// content database (a deleted user stays there); empty when it cannot be read.
        /// </summary>
        public static KeyValuePair<string, string> GetUserInfoFronDB(SPSite site, int userId)
        {
            KeyValuePair<string, string> info = new KeyValuePair<string, string>();
            try
            {
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(site.ContentDatabase.DatabaseConnectionString))
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT tp_Login, tp_Title FROM UserInfo WHERE tp_SiteID = @SiteId AND tp_ID = @UserId", conn))
                {
                    cmd.Parameters.AddWithValue("@SiteId", site.ID);
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    conn.Open();
                    using (System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        if (dr.Read())
                            info = new KeyValuePair<string, string>(xc2string(dr["tp_Login"]), xc2string(dr["tp_Title"]));
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "User " + userId + " not read from the content database: " + e.Message, LoggingUtil.GeneralTraceSwitch);
            }
            return info;
        }

        /// <summary>
        /// The links of the dashboard: the Link elements (URL, under the product's layouts folder, and
        /// Description, "_NAME" for a resource) of App_Data/DashboardLinks.xml; none when it is not there.
        /// </summary>
        public static List<DashboardData> GetLinks()
        {
            List<DashboardData> links = new List<DashboardData>();
            string path = System.IO.Path.Combine(GetAppDataPath(), "DashboardLinks.xml");
            if (!System.IO.File.Exists(path))
                return links;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(path);
            foreach (System.Xml.XmlElement link in doc.GetElementsByTagName("Link"))
                links.Add(new DashboardData { URL = link.GetAttribute("URL"), Description = link.GetAttribute("Description") });
            return links;
        }

        /// <summary>
        /// The documents a compliance scan found sensitive in the node's scope (farm, site, web and list
        /// when given) and scanned in the period, with their severity.
        /// </summary>
        public static List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveDocument> GetSensitiveDocuments(PTTreeNode node, Guid farmGuid, Guid siteGuid, Guid webGuid, Guid listGuid, DateTime startDate, DateTime endDate)
        {
            var docs = new List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveDocument>();
            string sql = "SELECT d.SITEGUID, d.WEBGUID, d.LISTGUID, d.ListItemNo, d.FileName, d.Url, r.SeverityLevel, r.cpPiiRuleId, r.INSERTED "
                + "FROM cpDocPii d, cpDocPiiReturn r WHERE r.cpDocPiiID = d.cpDocPiiID AND d.FARMGUID = @FARMGUID AND r.INSERTED >= @STARTDATE AND r.INSERTED < @ENDDATE";
            Dictionary<string, object> parms = new Dictionary<string, object> { { "@FARMGUID", farmGuid }, { "@STARTDATE", startDate }, { "@ENDDATE", endDate } };
            if (siteGuid != Guid.Empty) { sql += " AND d.SITEGUID = @SITEGUID"; parms["@SITEGUID"] = siteGuid; }
            if (webGuid != Guid.Empty && node.type != "SITE") { sql += " AND d.WEBGUID = @WEBGUID"; parms["@WEBGUID"] = webGuid; }
            if (listGuid != Guid.Empty) { sql += " AND d.LISTGUID = @LISTGUID"; parms["@LISTGUID"] = listGuid; }
            WebDataManager dm = CommonC.OpenAdminConnection("TASKLOG");
            try
            {
                CPSqlDataReaderHolder(dm, sql, parms, dr =>
                {
                    Belvovan.Core.Logic.SensitiveActivity.Entities.SeverityLevel level;
                    Enum.TryParse(xc2string(dr["SeverityLevel"]), true, out level);
                    docs.Add(new Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveDocument
                    {
                        SiteGuid = ToGuid(dr["SITEGUID"]), WebGuid = ToGuid(dr["WEBGUID"]), ListGuid = ToGuid(dr["LISTGUID"]),
                        DocId = xc2Int(dr["ListItemNo"]), Name = xc2string(dr["FileName"]), URL = xc2string(dr["Url"]),
                        ListURL = RemoveLastURLPart(xc2string(dr["Url"])), Profile = xc2string(dr["cpPiiRuleId"]),
                        ScanDate = Convert.ToDateTime(dr["INSERTED"]), SeverityLevel = level
                    });
                });
            }
            finally
            {
                dm.CloseConnectionIfExists("TASKLOG");
            }
            return docs;
        }

        private static Guid ToGuid(object o)
        {
            Guid g;
            return Guid.TryParse(xc2string(o), out g) ? g : Guid.Empty;
        }

        private static void CPSqlDataReaderHolder(WebDataManager dm, string sql, Dictionary<string, object> parms, Action<Belvovan.Datalayer.CPSqlDataReader> row)
        {
            Belvovan.Datalayer.CPSqlDataReader dr = dm.GetDatareaderWParms("TASKLOG", sql, parms);
            try
            {
                while (dr.Read())
                    row(dr);
            }
            finally
            {
                dr.Close();
            }
        }

        /// <summary>
        /// What was done to the sensitive documents of the node's scope (of the list when given) in the
        /// period, read from the site's audit log: each entry on a document with its user and severity.
        /// </summary>
        public static List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveAuditActivity> GetSensitiveActivities(PTTreeNode node, Guid listGuid, DateTime startDate, DateTime endDate, List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveDocument> documents)
        {
            var activities = new List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveAuditActivity>();
            var docs = (documents ?? new List<Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveDocument>()).Where(d =>
                (node.SITEGUID == Guid.Empty || d.SiteGuid == node.SITEGUID)
                && (node.type == "SITE" || node.WEBGUID == Guid.Empty || d.WebGuid == node.WEBGUID)
                && (listGuid == Guid.Empty || d.ListGuid == listGuid)).ToList();
            foreach (var bySite in docs.GroupBy(d => d.SiteGuid))
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite site = new SPSite(bySite.Key))
                    {
                        SPAuditQuery query = new SPAuditQuery(site);
                        query.SetRangeStart(startDate);
                        query.SetRangeEnd(endDate);
                        foreach (SPAuditEntry entry in site.Audit.GetEntries(query))
                        {
                            string location = (entry.DocLocation ?? "").TrimStart('/');
                            var doc = bySite.FirstOrDefault(d => location != "" && d.URL.TrimEnd('/').EndsWith(location, StringComparison.OrdinalIgnoreCase));
                            if (doc == null)
                                continue;
                            string user = "";
                            try { user = site.RootWeb.SiteUsers.GetByID(entry.UserId).LoginName; } catch { user = entry.UserId.ToString(); }
                            activities.Add(new Belvovan.Core.Logic.SensitiveActivity.Entities.SensitiveAuditActivity
                            {
                                SiteGuid = doc.SiteGuid, WebGuid = doc.WebGuid, ListGuid = doc.ListGuid, ListURL = doc.ListURL, DocName = doc.Name,
                                DocId = doc.DocId, ActivityType = entry.Event.ToString(), UserName = user, SeverityLevel = doc.SeverityLevel, ActivityDate = entry.Occurred
                            });
                        }
                    }
                });
            }
            return activities;
        }
    

        /// <summary>
        /// A message when the admin database was made by other scripts than this version expects
        /// (BUILD's DBMajor.DBMinor against CommonC.DBMajorVersion.DBMinorVersion); empty when they match
        /// or the version cannot be read.
        /// </summary>
        public static string CheckScriptMismatch()
        {
            string message = "";
            WebDataManager dm = null;
            try
            {
                dm = CommonC.OpenAdminConnection("xcAdmin");
                Belvovan.Datalayer.CPSqlDataReader dr = dm.GetDatareaderWParms("xcAdmin", dm.getSQL("SQL", "GET_LATEST_BUILD_INFO"), new Dictionary<string, object>());
                try
                {
                    if (dr.Read())
                    {
                        int major = xc2Int(dr["DBMajor"]);
                        int minor = xc2Int(dr["DBMinor"]);
                        if (major != CommonC.DBMajorVersion || minor != CommonC.DBMinorVersion)
                            message = string.Format("The ControlPoint database scripts are version {0}.{1}; this version of ControlPoint needs {2}.{3}.",
                                major, minor, CommonC.DBMajorVersion, CommonC.DBMinorVersion);
                    }
                }
                finally
                {
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Database script version not read: " + e.Message, LoggingUtil.GeneralTraceSwitch);
            }
            finally
            {
                if (dm != null)
                    dm.CloseConnectionIfExists("xcAdmin");
            }
            return message;
        }
    }
}
