using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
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

        public static string GetDisplayName(object o, bool bAddCount = false)
        {
            return SPAccessC.GetDisplayName(o, bAddCount);
        }

        public static string GetSiteCollectionNameAndLock(SPSite site, out CPLock locked, out string sLocked, bool bAddCount = false)
        {
            return SPAccessC.GetSiteCollectionNameAndLock(site, out locked, out sLocked, bAddCount);
        }

        public static string GetSiteCollectionNameAndLock(IxcCPSite site, out CPLock locked, out string sLocked, bool bAddCount)
        {
            return SPAccessC.GetSiteCollectionNameAndLock(site, out locked, out sLocked, bAddCount);
        }

        public static SPBasePermissions GetCPUserPermission()
        {
            return SPAccessC.GetCPUserPermission();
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
        /// The product's version: the assembly version, or its file version when asked.
        /// </summary>
        public static Version GetCPCurrentVersion(bool useFileVersion)
        {
            Assembly asm = typeof(Common).Assembly;
            if (useFileVersion)
            {
                string fileVersion = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
                Version v;
                if (!string.IsNullOrEmpty(fileVersion) && Version.TryParse(fileVersion, out v))
                    return v;
            }
            return asm.GetName().Version;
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

        /// <summary>Whether a claims login is a Windows one: a Windows user ("i:0#.w|") or group ("c:0+.w|") claim.</summary>
        public static bool IsWindowsAuthenticationModeLoginName(string login)
        {
            string l = (login ?? "").ToLower();
            return l.StartsWith("i:0#.w|") || l.StartsWith("c:0+.w|");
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
    }
}
