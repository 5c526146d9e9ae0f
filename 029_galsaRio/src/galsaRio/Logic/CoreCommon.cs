/*
 * Static helpers that the rest of the application calls directly. Settings are read by name
 * through getAppSettings and turned into limits, timeouts, paths and flags, each with its own
 * fallback when a value is missing or unparsable. Other methods cache objects in the ASP.NET
 * runtime cache, build job and report page links from a job's type and code, read XML into objects
 * either with XmlSerializer or through the GetDM readers, which call one another by target type,
 * and resolve Windows identities and group names for a login. Shared state lives in static fields:
 * the trace switches, DomainMappings, the mode flags and two settings cached on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Security.Principal;
using System.Security.Policy;
using System.Web;
using System.Data;
using System.IO;
using System.Configuration;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;
using System.Data.SqlClient;
using System.Net;
using System.Diagnostics;
using System.Net.Mail;
using System.Threading;
using System.Globalization;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using System.Security.AccessControl;

using Belvovan.CPCommon;

namespace galsaRio.Logic
{
    /// <summary>
    /// Summary description for xcCommonCode
    /// </summary>
    public class CoreCommon
    {
        /// <summary>
        /// TraceSwitch takes its level from the configuration switch named by its first argument,
        /// e.g. "Navigation" for NavigationSwitch. The switches are passed to the
        /// LoggingUtil.WriteTrace calls in this class.
        /// </summary>
        public static TraceSwitch MetaDataSwitch = new TraceSwitch("MetaDataSwitch", "MetaData Operations switch");
        public static TraceSwitch WorkflowSwitch = new TraceSwitch("WorkflowSwitch", "Workflow Operations switch");
        public static TraceSwitch NavigationSwitch = new TraceSwitch("Navigation", "Navigation switch");
        public static Dictionary<string, string> DomainMappings = new Dictionary<string, string>();
        public static string[] sConfigStrings = new string[] { "ReportServer", "HeaderColor", "HeaderFontColor", "GroupColor", "Cachedrep" };
        /// <summary>
        /// When true, getWindowsIdentity returns null for every user and IsBuiltin stops treating
        /// MACHINE\name logins as built-in.
        /// </summary>
        public static bool isHosted = false;
        public static bool isPureSP = false;
        public static bool isMVC = false;
        public static int VersionNumber = 15;
        public static bool isDiscoveryEnabled = false;

        /// <summary>
        /// Maps audit event type names to alert types by exact, case-sensitive key. An indexer
        /// lookup with a name not listed here throws KeyNotFoundException, so TryGetValue is the
        /// form that tolerates unknown event names.
        /// </summary>
        public static Dictionary<string, xcAlertType> AlertTypesToAuditEventTypesMap = new Dictionary<string, xcAlertType>()
        {
            { "SiteAdd", xcAlertType.SiteAdd },
            { "SiteDelete", xcAlertType.SiteDelete },
            { "AuditMaskChange", xcAlertType.Audit },
            { "SecRoleBindBreakInherit", xcAlertType.InhBroken },
            { "SecRoleBindInherit", xcAlertType.InhRestored },
            { "SecRoleDefCreate", xcAlertType.NewPermLevel },
            { "SecRoleDefDelete", xcAlertType.PermLevelDelete },
            { "SecRoleDefModify", xcAlertType.PermLevelChg },
            { "SecRoleBindUpdate", xcAlertType.UpdatePerm },
            { "SecGroupCreate", xcAlertType.GroupAdd },
            { "SecGroupDelete", xcAlertType.GroupDelete },
            { "SecGroupMemberAdd", xcAlertType.MemberAdd },
            { "SecGroupMemberDel", xcAlertType.MemberDelete },
            { "Copy", xcAlertType.Copy },
            { "CheckOut", xcAlertType.CheckOut },
            { "CheckIn", xcAlertType.CheckIn },
            { "View", xcAlertType.View },
            { "ChildDelete", xcAlertType.ChildDelete },
            { "Delete", xcAlertType.Delete },
            { "Update", xcAlertType.Update },
            { "ProfileChange", xcAlertType.ProfileChange },
            { "SchemaChange", xcAlertType.SchemaChange },
            { "Undelete", xcAlertType.Undelete },
            { "Workflow", xcAlertType.Workflow },
            { "Move", xcAlertType.Move },
            { "Search", xcAlertType.Search },
            { "ChildMove", xcAlertType.ChildMove },
            { "FileFragmentWrite", xcAlertType.FileFragmentWrite },
            { "SecRoleDefBreakInherit", xcAlertType.SecRoleDefBreakInherit },
            { "EventsDeleted", xcAlertType.EventsDeleted },
            { "Custom", xcAlertType.Custom }
        };

        // This delegate has to be defined for AD-enabled web side to call web extensions.
        public delegate List<string> ActDirGroupUserSupport_GetAnyGroupsForUser(string username, bool getAllGroupNames);
        /// <summary>
        /// Invoked by GetUserGroups when no WindowsIdentity is available or when all group names
        /// are asked for. If nothing has been assigned, the call throws NullReferenceException
        /// inside GetUserGroups' try block. The caller then receives an empty list or the error
        /// marker instead of an exception.
        /// </summary>
        public static ActDirGroupUserSupport_GetAnyGroupsForUser GetAnyGroupsForUser;

        /// <summary>
        /// Cache for useOperationsAccount; null means the setting has not been read yet. It is read
        /// once per application domain, so a later change takes effect only after a restart.
        /// </summary>
        private static bool? _useOperationsAccount;
        public static bool useOperationsAccount
        {
            get
            {
                if (!_useOperationsAccount.HasValue)
                {
                    _useOperationsAccount = SNames.IsThisSetting("UseOperationsAccount", "true");
                }
                return _useOperationsAccount.Value;
            }
        }
               
        /// <summary>
        /// Same one-time caching as _useOperationsAccount, but the field is public. Other code can
        /// assign it, or reset it to null so the next read consults the setting again.
        /// </summary>
        public static bool? _bypassWindowsIdentity;
        public static bool bypassWindowsIdentity
        {
            get
            {
                if (!_bypassWindowsIdentity.HasValue)
                {
                    _bypassWindowsIdentity = SNames.IsThisSetting("ByPassWindowsIdentity", "true");
                }
                return _bypassWindowsIdentity.Value;
            }
        }
        /// <summary>
        /// Deep copy of an object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static T Clone<T>(T source)
        {
            // Makes a deep copy by running the whole object graph through BinaryFormatter. The
            // check looks at the declared type T only. A serializable T whose instance holds a
            // non-serializable object still fails later, with SerializationException from
            // Serialize.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Avoid serialization exception for using nullable value
            if (Object.ReferenceEquals(source, null))
            {
                // A null source is returned as default(T) without serializing anything.
                return default(T);
            }

            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // Serialize leaves the stream positioned at its end. Without rewinding,
                // Deserialize would find no data and throw.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Converts one enum type to another by member name: the source value's ToString is parsed
        /// as T. A value with the same name in both enums maps across, and a name missing from T
        /// throws ArgumentException. Combined flags become text such as "A, B", which Enum.Parse
        /// also accepts when both names exist in T.
        /// </summary>
        public static T ConvertSPCP<T, P>(P type)
        {
            return (T)Enum.Parse(typeof(T), type.ToString());
        }

        /// <summary>
        /// Stores the object for GetCacheDuration minutes with no extra seconds, then appends
        /// cacheID to the key list kept by InsertCashedDataKey.
        /// </summary>
        public static void StoreInRefreshableCache(Object o, string cacheID)
        {
            xcCache.StoreCacheObject(o, cacheID, CoreCommon.GetCacheDuration(), 0);
            InsertCashedDataKey(cacheID);
        }

        /// <summary>
        /// Keeps a ';'-separated list of the keys stored through StoreInRefreshableCache so they
        /// can be found later. It lives one minute longer than the items, so the list outlasts
        /// them. Keys already listed are appended again, and the read and write are not atomic.
        /// </summary>
        public static void InsertCashedDataKey(string cacheID)
        {
            String key = "CacheDataKeys";
            String sCachedDataKeys = "";
            object oStoredData = xcCache.getStoredCacheObject(key, false);
            if (oStoredData != null)
            {
                // Appends to the existing list, e.g. stored "a;b" plus "c" gives "a;b;c". The
                // first key stored starts the list without a separator.
                sCachedDataKeys = (string)oStoredData + ";" + cacheID;
            }
            else
            {
                sCachedDataKeys = cacheID;
            }
            xcCache.StoreCacheObject(sCachedDataKeys, key, CoreCommon.GetCacheDuration() + 1);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Key " + key + " was stored in cache", CoreCommon.NavigationSwitch);
        }

        /// <summary>
        /// Minutes used by StoreInRefreshableCache and InsertCashedDataKey. The default 60 applies
        /// only when the setting is empty. A non-numeric value yields 0, because TryParse writes 0
        /// to its out argument on failure: "abc" gives 0, while "30" gives 30.
        /// </summary>
        public static int GetCacheDuration()
        {
            int nCacheDuration = 60;
            //default cache duration is 60 min
            String sValue = getAppSettings("CACHEDURATION");
            if (sValue != "")
            {
                Int32.TryParse(sValue, out nCacheDuration);
            }
            return nCacheDuration;
        }

        /// <summary>
        /// Stores with a sliding expiration of expirein minutes and no seconds, as described for
        /// the four-argument overload.
        /// </summary>
        public static void StoreCacheObject(Object oPassed, String sKey, int expirein)
        {
            StoreCacheObject(oPassed, sKey, expirein, 0);
        }

        /// <summary>
        /// Puts an item in the ASP.NET runtime cache with NotRemovable priority, so memory pressure
        /// does not evict it. Positive minutes or seconds give a sliding expiration: (5, 30) keeps
        /// the item for five and a half minutes after its last access. (0, 0) gives neither sliding
        /// nor absolute expiration, so the item stays until it is removed or the application
        /// restarts.
        /// </summary>
        public static void StoreCacheObject(Object oPassed, String sKey, int expireinMinutes, int expireinSeconds)
        {
            if (HttpRuntime.Cache == null) return;

            TimeSpan tsOffset;

            if ((expireinMinutes > 0) || (expireinSeconds > 0))
            {// specific time span
                tsOffset = new TimeSpan(0, expireinMinutes, expireinSeconds);
            }
            else
            {// no sliding expiration
                tsOffset = System.Web.Caching.Cache.NoSlidingExpiration;
            }

            // Mono's cache throws when Insert replaces a NotRemovable item, so the old one is removed first.
            HttpRuntime.Cache.Remove(sKey);
            HttpRuntime.Cache.Insert(sKey, oPassed, null,
                System.Web.Caching.Cache.NoAbsoluteExpiration, tsOffset,
                System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// Returns the cached item for key, or null when the key is absent or the cache is null.
        /// With blnRemove set, the item is removed after it is read, so it can be read only once.
        /// </summary>
        public static Object getStoredCacheObject(String key, bool blnRemove)
        {
            if (HttpRuntime.Cache == null)
                return null;

            Object oPassed = HttpRuntime.Cache.Get(key);
            if (blnRemove)
            {
                HttpRuntime.Cache.Remove(key);
            }
            return oPassed;
        }

        /// <summary>
        /// Adds the configured user prefix to a login unless the login must stay as it is. That is
        /// the case when no prefix is configured, when the login already starts with the prefix or
        /// with "i:0#", when IsItInternalUser matches it, or when it holds the role-manager marker.
        /// For example, with prefix "p|" the login "user1" becomes "p|user1", while "p|user1" is
        /// returned unchanged.
        /// </summary>
        public static string GetCloudUserName(string userName)
        {
            string sPrefix = GetUserPrefix();
            if (sPrefix == "" || userName.StartsWith(sPrefix) || userName.StartsWith("i:0#")
                || IsItInternalUser(userName) || userName.Contains("c:0-.f|rolemanager|"))
            {
                return userName;
            }
            return sPrefix + userName;
        }

        /// <summary>
        /// Strips the configured prefix. String.Replace removes every occurrence, not only a
        /// leading one; with prefix "p|", the login "p|user1" gives "user1". With no prefix
        /// configured, the login is returned unchanged.
        /// </summary>
        public static string GetNormalizedNameFromClaim(string userLogin)
        {
            string sPrefix = GetUserPrefix();
            if (string.IsNullOrEmpty(sPrefix))
            {
                return userLogin;
            }
            return userLogin.Replace(sPrefix, string.Empty);
        }

        /// <summary>
        /// Forms setups, as decided by IsForms, read HOSTEDUSERPREFIX; all others read
        /// ADUserPrefixForClaims.
        /// </summary>
        private static string GetUserPrefix()
        {
            return getAppSettings(IsForms() ? "HOSTEDUSERPREFIX" : "ADUserPrefixForClaims");
        }

        /// <summary>
        /// Reads the cached flag without removing it. Only a value whose text parses as true
        /// returns true; a missing entry, unparsable text or false all give false.
        /// </summary>
        public static bool IsBelvovanWAPClaimsEnabled()
        {
            object oClaimsEnabled = xcCache.getStoredCacheObject("BelvovanIsClaimsEnabled", false);
            bool isClaimsEnabled = false;
            if (oClaimsEnabled != null && Boolean.TryParse(oClaimsEnabled.ToString(), out isClaimsEnabled) && isClaimsEnabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive matches against three fixed logins, plus any login containing
        /// "_spo". GetCloudUserName passes these logins through unchanged.
        /// </summary>
        public static bool IsItInternalUser(string userName)
        {
            return userName == "c:0(.s|true" || userName == "c:0!.s|windows" || userName.Contains("_spo") || userName == "SHAREPOINT\\system";
        }

        /// <summary>
        /// Extracts the list's URL segment. For "/sites/a/Lists/Tasks/AllItems.aspx", the text
        /// after "Lists/" is "Tasks/AllItems.aspx", which cuts to "Tasks". Without "Lists/", as in
        /// "/Shared Documents/Forms/AllItems.aspx", the leading slash is trimmed and the first
        /// segment, "Shared Documents", is returned. The "Lists/" search is case-sensitive.
        /// </summary>
        public static string GetListNameFromRelativeUrl(string relUrl)
        {
            string sListName = relUrl;
            if (sListName.IndexOf("Lists/") > -1)
            {
                sListName = sListName.Substring(sListName.IndexOf("Lists/") + 6);
            }
            sListName = sListName.Trim(new char[] { '/' });
            if (sListName.IndexOf('/') > 0)
            {
                sListName = sListName.Substring(0, sListName.IndexOf('/'));
            }
            return sListName;
        }

        /// <summary>
        /// True when AUTHHOSTED equals "FORMS" ignoring case; any other value gives false.
        /// </summary>
        public static bool IsForms()
        {
            String sAuthenticationType = getAppSettings("AUTHHOSTED");
            if (sAuthenticationType.ToUpper() == "FORMS")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Single point through which every setting in this class is read. Callers here treat an
        /// empty result as not configured and fall back to their own defaults.
        /// </summary>
        public static String getAppSettings(string key)
        {
            return xcCache.GetAppSettings(key, false);

        }

        /// <summary>
        /// Returns the folder name that follows "_layouts/" in the request URL, lower-cased. The 15
        /// hive is mapped to "15/belvovan" so links stay inside the product folder. Outside a
        /// request, or when no such segment exists, it falls back to "Belvovan".
        /// </summary>
        public static String BelvovanDirName()
        {
            if (HttpContext.Current != null)
            {
                string sURL = HttpContext.Current.Request.Url.AbsolutePath.ToLower();
                int segmentStart = sURL.IndexOf("_layouts");
                if (segmentStart == -1)
                    return "Belvovan";
                // Nine is the length of "_layouts/", so segmentStart now points at the first
                // character of the next segment.
                segmentStart += 9;
                int segmentEnd = sURL.IndexOf("/", segmentStart);
                if (segmentEnd == -1)
                    return "Belvovan";

                // Example: "/sites/a/_layouts/15/page.aspx" yields the segment "15", which is then
                // mapped as described above, and "/_layouts/custom/page.aspx" yields "custom". A
                // URL that ends right after "_layouts/" has no closing slash and takes the
                // fallback.
                string res = sURL.Substring(segmentStart, segmentEnd - segmentStart);
                if (res == "15")
                {
                    res = "15/belvovan";
                }

                return res;
            }
            return "Belvovan";

        }

        /// <summary>
        /// Relative form with no leading slash, e.g. "_layouts/custom". FSLayoutsBelvovan adds
        /// slashes on both sides.
        /// </summary>
        public static String LayoutsBelvovan()
        {
            return "_layouts/" + BelvovanDirName();
        }

        /// <summary>
        /// Rooted form with both slashes, e.g. "/_layouts/custom/", so a file name can be appended
        /// directly. MVCUI appends "UI" to it.
        /// </summary>
        public static String FSLayoutsBelvovan()
        {
            return "/_layouts/" + BelvovanDirName() + "/";
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise it removes every trailing slash and
        /// lower-cases, e.g. "/Sites/A//" gives "/sites/a", so two URLs can be compared with plain
        /// string equality.
        /// </summary>
        public static string TrimSlashAtTheEnd(string s)
        {
            if (s == null)
                return String.Empty;

            return s.TrimEnd(new char[] { '/' }).ToLower();
        }

        /// <summary>
        /// Read from settings on every access; nothing is cached.
        /// </summary>
        public static String ADFSProvider
        {
            get
            {
                return getAppSettings("ADFSProvider");
            }
        }

      

        /// <summary>
        /// During a request, a non-empty app setting with the same name is returned first. Outside
        /// a request, or when that setting is empty, the configuration connectionStrings section is
        /// used. A missing entry there throws an Exception naming sName.
        /// </summary>
        public static String GetConnectionString(String sName)
        {
            ConnectionStringSettings css;
            // adding support to connectionstring configuration settings from the Admin UI
            if (HttpContext.Current != null)
            {
                String sValue = getAppSettings(sName);
                if (!string.IsNullOrEmpty(sValue))
                {
                    return sValue;
                }
            }

            css = null;
            css = ConfigurationManager.ConnectionStrings[sName];
            if (css == null)
            {
                throw new Exception("No " + sName + " connection string");
            }
            return css.ConnectionString;
        }

        /// <summary>
        /// Looks the type up in the cached image map and returns its path, or "NONE" when the map
        /// is not cached or has no entry for the type. In PureSP mode the path is rooted in the
        /// layouts folder; otherwise it is relative, e.g. an entry "web.png" gives
        /// "images/web.png".
        /// </summary>
        public static string getImagebyType(string sType, System.Web.HttpContext context = null)
        {
            object oTreeImages = xcCache.getStoredCacheObject("TreeImages", false);
            if (oTreeImages == null)
                return "NONE";

            Dictionary<string, string> dicTreeImages = (Dictionary<string, string>)oTreeImages;
            if (dicTreeImages == null || !dicTreeImages.ContainsKey(sType))
                return "NONE";

            string sImagePath = SNames.IsTrue("PureSP") ? ("/" + CoreCommon.LayoutsBelvovan() + "/images/") : "images/";
            return string.Format("{0}{1}", sImagePath, dicTreeImages[sType]);
        }

        /// <summary>
        /// Reads a row limit from the named setting. A missing, non-numeric or below-2 value falls
        /// back to 45: "1" or "x" gives 45, while "200" gives 200.
        /// </summary>
        public static int GetLimit(String name)
        {
            int REPCAP = 45;
            int value = 0;
            String sRepcap = getAppSettings(name);
            if (!string.IsNullOrEmpty(sRepcap) && int.TryParse(sRepcap, out value))
            {
                if (value < 2)
                {
                    return REPCAP;
                }
                return value;

            }
            else
            {
                return REPCAP;
            }
        }
        /// <summary>
        /// Scheduled runs use SCHEDULEDREPCAP and interactive runs use REPCAP, each with GetLimit's
        /// fallback.
        /// </summary>
        public static int ReportLimit(bool isFromScheduler)
        {
            if (isFromScheduler)
            {
                return GetLimit("SCHEDULEDREPCAP");
            }
            return GetLimit("REPCAP");
        }

        /// <summary>
        /// Reports whether the table holds more rows than the limit. int.MaxValue means no limit,
        /// and returning early also keeps the increment below from overflowing. With a limit of 45
        /// the threshold becomes 46, so 45 rows returns false and 46 rows returns true.
        /// </summary>
        public static bool Check42Many(DataTable dt, int ReportLimit)
        {
            if (ReportLimit == int.MaxValue)
                return false;

            ReportLimit += 1;
            if (dt == null || dt.Rows == null || dt.Rows.Count < ReportLimit)
            {
                return false;
            }


            // When the limit is exceeded and a SERVER column exists, every row's SERVER value is
            // set to "-1" in place. The caller's table is changed as a side effect.
            if (dt.Columns.Contains("SERVER"))
            {
                dt.Rows.Cast<DataRow>().Select(row => row).ToList().ForEach(row =>
                {
                    row["SERVER"] = "-1";
                });
            }
            return true;

        }

        /// <summary>
        /// Builds linkTable as a copy of dt with the same schema, rewriting each row's linkstring
        /// into a full job page link with "&amp;cm=true" added. The table must have JobType,
        /// JobCode and linkstring columns. Governance policy rows also need xcGovernancePolicyId
        /// whenever a GovPolicy column is present.
        /// </summary>
        public static void AddLinkStringColumn(string sURLBase, string SessionId, ref DataTable dt, ref DataTable linkTable)
        {
            string ls = "";
            bool blnGovernancePolicyExists = dt.Columns.Contains("GovPolicy");
            // Clone copies the columns and constraints but no rows; each row is rebuilt below from
            // the matching source row.
            linkTable = dt.Clone();
            DataRow[] dc = dt.Select();

            int nDtCount = 0;
            foreach (DataRow dr in dc)
            {
                DataRow dcNew = linkTable.NewRow();
                // Copies all column values at once. The columns line up because linkTable has dt's
                // schema.
                dcNew.ItemArray = dr.ItemArray;
                // Rows in the copy are unselected whenever a Selected column exists.
                if (linkTable.Columns["Selected"] != null)
                {
                    dcNew["Selected"] = false;
                }

                // xcGovernancePolicyId is read from the source row, and only when GovPolicy
                // exists, so tables without a GovPolicy column never touch the id column.
                bool isGovernancePolicy = blnGovernancePolicyExists && CoreCommon.xc2string(dr["xcGovernancePolicyId"]) != "";
                string sJobType = CoreCommon.xc2string(dcNew["JobType"]);
                string sJobCode = CoreCommon.xc2string(dcNew["JobCode"]);
                // Governance policy rows ignore their stored linkstring and use a policy query
                // fragment, with the job code forced to UpdateGovernancePolicy.
                // UpdateUrlByJobeTypeCode maps that code to the governance categories page when
                // the job type is Action.
                if (isGovernancePolicy)
                {
                    sJobCode = "UpdateGovernancePolicy";
                    ls = "&PolicyId=" + CoreCommon.xc2string(dr["xcGovernancePolicyId"]) + "&FromPolicyMgr=true";
                }
                else
                {
                    ls = CoreCommon.xc2string(dcNew["linkstring"]);
                }
                ls = UpdateUrlByJobeTypeCode(sURLBase, SessionId, ls, sJobType, sJobCode);
                // Appended after any client object model parameters added by
                // UpdateUrlByJobeTypeCode, so it is the last query parameter.
                ls += "&cm=true";

                dcNew.SetField<string>("linkstring", ls);

                linkTable.Rows.Add(dcNew);
                nDtCount++;
            }
        }

        /// <summary>
        /// Turns a job's stored query fragment into a page link. The job type, with "Sandbox"
        /// removed, picks the branch: the first switch handles Report, Compliance and Alert, and
        /// the second handles Action. Any other type returns ls as given, apart from the client
        /// object model parameters. Example: type "SandboxReport", code "xcrUsage1" and ls
        /// "xcReport.aspx?id=1" give the base plus "xcMostLeastReport.aspx?id=1&amp;SessionId=" and
        /// the session id.
        /// </summary>
        public static string UpdateUrlByJobeTypeCode(string sURLBase, string SessionId, string ls, string jobType, string sJobCode)
        {
            string url = "";
            // Replace removes "Sandbox" wherever it appears, so sandboxed variants share the links
            // of the normal types.
            string sNormalizedJobType = jobType.Replace("Sandbox", string.Empty);
            switch (sNormalizedJobType)
            {
                case "Report":
                    // Usage reports and activity-by-profile reports open their own pages instead
                    // of xcReport.aspx, and a session id is added only when the fragment lacks
                    // one. Other reports only get the base URL prefixed.
                    if (sJobCode.StartsWith("xcrUsage"))
                    {
                        ls = sURLBase + ls.Replace("xcReport.aspx?", "xcMostLeastReport.aspx?");
                        if (!ls.Contains("SessionId="))
                            ls += "&SessionId=" + SessionId;
                    }
                    else if (sJobCode.StartsWith("xcrActivityByProfile"))
                    {
                        ls = sURLBase + ls.Replace("xcReport.aspx?", "xcActivityByProfile.aspx?");
                        if (!ls.Contains("SessionId="))
                            ls += "&SessionId=" + SessionId;
                    }
                    else
                    {
                        ls = sURLBase + ls;
                    }
                    break;
                case "Compliance":
                    // ls is appended right after the session id, so a fragment such as "&x=1"
                    // stays a separate parameter.
                    ls = sURLBase + "cpSubmitPIIAnalysis.aspx?SessionId=" + SessionId + ls;
                    break;
                case "Alert":
                    ls = sURLBase + "xcCPAlertsMgrEx.aspx?SessionId=" + SessionId + ls;
                    break;
            }

            switch (sNormalizedJobType)
            {
                // Each known Action code selects a page whose URL ends in "SessionId=", and the
                // session id and fragment are appended after the chain. An unknown code leaves url
                // empty, giving base, session id and fragment joined directly.
                case "Action":
                    if (sJobCode == "TaskTypeControlPointPolicies")
                    { url = "xcPolicyMgr.aspx?Action=0&SessionId="; }
                    else if (sJobCode == "AutoAddUsersToCP")
                    { url = "xcAutoAddUsersToCP.aspx?NOMS=true&Action=0&SessionId="; }
                    else if (sJobCode == "DeleteList")
                    { url = "xcDeleteLists.aspx?NOMS=true&Action=0&SessionId="; }
                    else if (sJobCode == "CopySite")
                    { url = "xcMove.aspx?NOMS=true&Action=0&SessionId="; }
                    else if (sJobCode == "MoveSite")
                    { url = "xcMove.aspx?NOMS=true&Action=1&SessionId="; }
                    else if (sJobCode == "Move_Site_to_New_Content_Database")
                    { url = "xcMove.aspx?NOMS=true&Action=5&SessionId="; }
                    else if (sJobCode == "CopyList" || sJobCode == "DeleteSourceList")
                    { url = "xcMoveList.aspx?NOMS=true&Action=0&SessionId="; }
                    else if (sJobCode == "MoveList")
                    { url = "xcMoveList.aspx?NOMS=true&Action=4&SessionId="; }
                    else if (sJobCode == "CopyListItem")
                    { url = "xcListItemCopy.aspx?Action=3&SessionId="; }
                    else if (sJobCode == "MoveListItem" || sJobCode == "DeleteSourceListItem")
                    { url = "xcListItemCopy.aspx?Action=4&SessionId="; }
                    else if (sJobCode == "DeleteSourceSite")
                    { url = "xcMove.aspx?NOMS=true&SessionId="; }
                    else if (sJobCode == "BackupPermissions")
                    { url = "xcTask.aspx?TASK=BackupPermissions&SessionId="; }
                    else if (sJobCode == "RestorePermissions")
                    { url = "xcBackupRestoreMgr.aspx?TASK=ListBackups&SessionId="; }
                    else if (sJobCode == "DeletePermissionsBackups")
                    { url = "xcBackupRestoreMgr.aspx?TASK=ListBackups&SessionId="; }
                    else if (sJobCode == "DuplicateSitePermissions")
                    { url = "xcDuplicatePermissions.aspx?TASK=DuplicateSitePermissions&SessionId="; }
                    else if (sJobCode == "ChangeSPAlerts")
                    { url = "xcSPAlertMgr.aspx?TASK=ChangeSPAlerts&SessionId="; }
                    else if (sJobCode == "SetSPAlerts")
                    { url = "xcSetSharePointAlerts.aspx?TASK=SetSPAlerts&SessionId="; }
                    else if (sJobCode == "SetColumnMetadata")
                    { url = "xcSetColumnMetadata.aspx?SessionId="; }
                    else if (sJobCode == "CreateManagedMetadata")
                    { url = "xcManagedMetadata.aspx?SessionId="; }
                    else if (sJobCode == "SetColumnMetadataO365")
                    { url = "xcSetColumnMetadataO365.aspx?SessionId="; }
                    else if (sJobCode == "CreateManagedMetadataO365")
                    { url = "xcManagedMetadataO365.aspx?SessionId="; }
                    else if (sJobCode == "Discovery")
                    { url = "xcTask.aspx?TASK=FullDiscovery&SessionId="; }
                    else if (sJobCode == "FarmUserCount")
                    { url = "xcTask.aspx?TASK=FarmUserCount&SessionId="; }
                    else if (sJobCode == "GrantAccessRights")
                    { url = "xcTask.aspx?TASK=GrantAccessRights&SessionId="; }
                    else if (sJobCode == "SetCollection")
                    { url = "xcSiteMgr.aspx?SessionId="; }
                    else if (sJobCode == "SetSite")
                    { url = "xcSiteProperties.aspx?SessionId="; }
                    else if (sJobCode == "DuplicateSite")
                    { url = "xcSiteProperties.aspx?Action=2&FromScheduleMonitor=true&SessionId="; }
                    else if (sJobCode == "DeleteUser" || sJobCode == "AddUser" || sJobCode == "AddUser2Group"
                              || sJobCode == "DuplicateUser" || sJobCode == "DeleteGroup" || sJobCode == "SetGroupPerm"
                              || sJobCode == "DeleteGroupPerm")
                    { url = "xcUserMgr.aspx?TaskName=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "SetAudit")
                    { url = "xcAuditMgr.aspx?SessionId="; }
                    else if (sJobCode == "SynchronizeGroups")
                    { url = "xcGroupManager.aspx?SessionId="; }
                    else if (sJobCode == "CollectionFeatures" || sJobCode == "WebsiteFeatures")
                    { url = "xcFeatureMgr.aspx?TASK=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "ExecuteXml")
                    { url = "xcExecuteXml.aspx?SessionId="; }
                    else if (sJobCode == "SetListProperties")
                    { url = "xcSetListProperties.aspx?TaskName=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "DuplicateListProperties")
                    { url = "xcSetListProperties.aspx?Action=2&FromScheduleMonitor=true&TaskName=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "PermissionsInheritance")
                    { url = "xcPermissionInheritanceMgr.aspx?Task=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "ManagePolicy")
                    { url = "xcPolicy.aspx?SessionId="; }
                    else if (sJobCode == "MigrateUser")
                    { url = "xcMigrateUser.aspx?Task=" + sJobCode + "&SessionId="; }
                    else if (sJobCode == "SubmitPII")
                    {
                        url = "cpSubmitPIIAnalysis.aspx?TASK=SubmitPII&SessionId=";
                    }
                    else if (sJobCode == "PurgeData")
                    { url = "xcStorageMaintenance.aspx?SessionId="; }
                    else if (sJobCode == "DeleteSite")
                    { url = "xcDeleteSite.aspx?NOMS=true&SessionId="; }
                    else if (sJobCode == "UpdateGovernancePolicy")
                    {
                        url = "Governance/Categories.aspx?SessionId="; 
                    }
                    else if (sJobCode == "ArchiveAuditLog")
                    { url = "xcArchiveAuditLogs.aspx?SessionId="; }

                    // ManagePolicy is the only code that gets an "&" between the session id and
                    // the fragment.
                    if (sJobCode == "ManagePolicy")
                        ls = sURLBase + url + SessionId + "&" + ls;
                    else
                    ls = sURLBase + url + SessionId + ls;
                    break;
            }
            // In client object model mode, the code and the original job type are added as they
            // are. The job type still contains "Sandbox" if it had it.
            if (xcSecurity.IsClientOM)
                ls = ls + String.Format("&{0}={1}&{2}={3}", "JobCode", sJobCode, "JobType", jobType);

            return ls;
        }



        public static string ReplaceURLConfig(string sURL)
        {
            foreach (string c in sConfigStrings)
            {
                if (sURL.IndexOf("@@" + c + "@@") >= 0)
                {
                    string sTimeStamp = "";
                    if (c == "ReportServer") //to fix IE crash
                    {
                        sTimeStamp = "&rc:emissionTime=" + System.DateTime.Now.Ticks.ToString();
                    }
                    sURL = sURL.Replace("@@" + c + "@@", CoreCommon.getAppSettings(c.ToUpper()).Replace("#", "%23")) + sTimeStamp;
                }
            }
            return sURL;
        }

        #region sendmail
        /// <summary>
        /// Sends email report attachment according to global settings
        /// </summary>
        public static string sendMail(string sFrom, string sTo, string esubj, string etext, string sClient, string sFileName = null, byte[] bytes = null)
        {
            // Sends a plain-text message through the SMTP host sClient, attaching bytes under
            // sFileName when bytes are given. Errors are not thrown: the full exception text is
            // returned, and an empty string means the send succeeded. sTo may hold several
            // comma-separated addresses, which MailAddressCollection.Add accepts.
            string sErrorMessage = "";
            MailMessage mailMessage = new MailMessage();
            MemoryStream memoryStream = null;
            try
            {
                if (bytes != null)
                {
                    memoryStream = new MemoryStream(bytes);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    System.Net.Mail.Attachment st = new System.Net.Mail.Attachment(memoryStream, sFileName);
                    mailMessage.Attachments.Add(st);
                }
                mailMessage.From = new MailAddress(sFrom);
                mailMessage.To.Add(sTo);
                mailMessage.Subject = esubj;
                mailMessage.IsBodyHtml = false;
                mailMessage.Body = etext;

                SmtpClient smtp = new SmtpClient(sClient);
                smtp.Send(mailMessage);
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.ToString();
            }
            finally
            {
                // The attachment's stream is closed in finally, so it is released whether or not
                // the send worked.
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
            }
            return sErrorMessage;
        }
        #endregion sendmail

        /// <summary>
        /// Runs a full garbage collection only when FORCEGC is "true" in any letter case; otherwise
        /// it does nothing.
        /// </summary>
        public static void ForceGC()
        {
            if (CoreCommon.getAppSettings("FORCEGC").ToLower() == "true")
            {
                System.GC.Collect();
                System.GC.WaitForFullGCComplete();
            }
        }

        /// <summary>
        /// Prepares a job to run once, right away: active, non-recurring, status Pending, next run
        /// equal to its start, and a schedule window of one day from now. job.sJobCode must be set
        /// first, because the job name is built as "code:user". The current thread's culture is
        /// recorded with the job.
        /// </summary>
        public static void InitializeOneTimeJob(xcJobDataContract job, string sUserName)
        {
            job.sUser = sUserName;
            job.dtSchedEnd = DateTime.Now.AddDays(1);
            job.dtSchedStart = DateTime.Now;
            job.sIntervalType = "";
            job.nInterval = 1;
            job.sJobName = job.sJobCode + ":" + job.sUser;
            job.sScheduleJobText = "";
            job.Active = true;
            job.Recurring = false;
            job.sScheduleStatus = "Pending";
            job.dtNextRun = job.dtSchedStart;
            job.CultureName = Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// Default 600 when the setting is empty. int.Parse is used, so a non-numeric value throws
        /// FormatException rather than falling back.
        /// </summary>
        public static int GetApplicationTimeout()
        {
            int nTimeout = 600;
            String sTimeOut = getAppSettings("STIMEOUT");
            if (sTimeOut != "")
            {//0 - Unlimited execution time
                nTimeout = int.Parse(sTimeOut); //min
            }
            return nTimeout;
        }

        /// <summary>
        /// Seconds, with a default of 3600 when the setting is missing or not a number. Fractional
        /// values such as "90.5" are accepted.
        /// </summary>
        public static TimeSpan GetNavigationTimeOut()
        {
            TimeSpan serverTimeOut = TimeSpan.FromSeconds(3600);

            double serverTimeInSeconds;
            if (Double.TryParse(CoreCommon.getAppSettings("SERVERTIMEOUT"), out serverTimeInSeconds) == true)
            {
                serverTimeOut = TimeSpan.FromSeconds(serverTimeInSeconds); //seconds
            }
            return serverTimeOut;
        }

        /// <summary>
        /// Hours, with a default of 24; fractions work, e.g. "0.5" gives 30 minutes.
        /// </summary>
        public static TimeSpan GetOperationTimeOut()
        {
            TimeSpan operationTimeOut = TimeSpan.FromHours(24);

            double operationTime;
            if (Double.TryParse(CoreCommon.getAppSettings("OPERATIONTIMEOUT"), out operationTime) == true)
            {
                operationTimeOut = TimeSpan.FromHours(operationTime);
            }
            return operationTimeOut;
        }

        /// <summary>
        /// Default 10. Unlike GetCacheDuration, a non-numeric value is reset to 10 instead of being
        /// left at the 0 that TryParse writes.
        /// </summary>
        public static int GetUIChacheExpiration()
        {
            int uiCacheDuration = 10;
            String sValue = getAppSettings("UICACHEDURATION");
            if (sValue != "")
            {
                if (!Int32.TryParse(sValue, out uiCacheDuration))
                {
                    uiCacheDuration = 10;
                }
            }
            return uiCacheDuration;
        }

        /// <summary>
        /// Returns the configured home farm URL without one trailing slash. When the setting is
        /// empty and a request is running, the request's scheme, host and port are used. A
        /// &lt;MACHINENAME&gt; placeholder found after the first character is replaced with this
        /// machine's name, but in that case the whole URL is upper-cased.
        /// </summary>
        public static string GetHomeFarmUrl()
        {
            String sValue = null;
            String sURL = getAppSettings("INBOUNDCONTROLPOINTURL");

            if (sURL != null && sURL.Length > 0 && sURL.EndsWith("/")) // clean up in case user put in / at end
                sURL = sURL.Substring(0, sURL.Length - 1);

            if (sURL == "" && HttpContext.Current != null)
            {
                sValue = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
            }
            else if (sURL.ToUpper().IndexOf("<MACHINENAME>") > 0)
            {
                sValue = sURL.ToUpper().Replace("<MACHINENAME>", System.Environment.MachineName);
            }
            else
            {
                sValue = sURL;
            }
            return sValue;
        }

        /// <summary>
        /// Treats NT AUTHORITY, ALL AUTHENTICATED and BUILTIN logins as built-in, matched
        /// case-insensitively by prefix. When not hosted, any account local to this machine also
        /// counts, e.g. "SERVER1\svc" on SERVER1.
        /// </summary>
        public static bool IsBuiltin(string loginName)
        {
            string upperLogin = loginName.ToUpper();
            if (upperLogin.StartsWith("NT AUTHORITY")
                || upperLogin.StartsWith("ALL AUTHENTICATED")
                || upperLogin.StartsWith("BUILTIN")
                || !isHosted && upperLogin.StartsWith(GetEnvironmentMachineName().ToUpper() + "\\"
                ))
                return true;

            return false;
        }

        // should only be used for powershell module
        public static string GetEnvironmentMachineName()
        {
            return System.Environment.MachineName;
        }

        /// <summary>
        /// Loads the XML file when it exists and sets fileName to its bare name, e.g.
        /// "C:\cfg\jobs.xml" gives "jobs". When the file is missing, fileName keeps the full path
        /// and an empty XmlDocument is returned. XmlResolver is null, so external resources
        /// referenced by the document are not fetched.
        /// </summary>
        public static XmlDocument ReadXMLFile(string filePath, ref string fileName)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            fileName = filePath;

            if (File.Exists(filePath))
            {
                fileName = GetFileNameFromPath(fileName);
                xdoc.Load(filePath);
            }

            return xdoc;
        }

        /// <summary>
        /// Cuts the extension at the last dot first, then the directory at the last backslash or
        /// slash, e.g. "a/b/c.tar.gz" gives "c.tar".
        /// </summary>
        public static string GetFileNameFromPath(string fileName)
        {
            int pos = fileName.LastIndexOf(".");
            if (pos > -1)
            {
                fileName = fileName.Substring(0, pos);
            }
            pos = fileName.LastIndexOfAny(new[] { '\\', '/' });
            if (pos > -1)
            {
                fileName = fileName.Substring(pos + 1);
            }
            return fileName;
        }

        /// <summary>
        /// Splits ExcludedTrustedDomains on ';' and turns each entry into trimmed upper case, as
        /// IsExcludedTrustedDomain does with its input. Empty entries, such as one from a trailing
        /// ';', are kept as empty strings. Any exception is swallowed and the list built so far is
        /// returned.
        /// </summary>
        public static List<string> GetExcludedTrustedDomains()
        {
            List<string> domains = new List<string>();
            try
            {
                string sValue = CoreCommon.getAppSettings("ExcludedTrustedDomains");
                if (!string.IsNullOrEmpty(sValue))
                {
                    string[] arrDomains = sValue.Split(';');
                    for (int i = 0; i < arrDomains.Length; i++)
                    {
                        string domain = arrDomains[i].ToUpper().Trim();
                        domains.Add(domain);
                    }
                }
            }
            catch
            {
                //not logging for performance reasons...
            }

            return domains;
        }

        /// <summary>
        /// Any exception while reading the setting gives false.
        /// </summary>
        public static bool IsDeepSearchSiteAdminRights()
        {
            bool isDeepSearchSiteAdminRights = false;
            try
            {
                isDeepSearchSiteAdminRights = SNames.IsTrue("DeepSearchSiteAdminRights");
            }
            catch
            {
                isDeepSearchSiteAdminRights = false;//not logging for performance reasons...
            }

            return isDeepSearchSiteAdminRights;
        }

        /// <summary>
        /// Null or empty dc gives false. Otherwise the name is trimmed and upper-cased like the
        /// entries from GetExcludedTrustedDomains, so " dom1 " matches "DOM1".
        /// </summary>
        public static bool IsExcludedTrustedDomain(string dc, ref List<string> domains)
        {
            bool isExcludedTrustedDomain = false;
            if (string.IsNullOrEmpty(dc))
                return isExcludedTrustedDomain;

            string sDomain = dc.ToUpper().Trim();

            isExcludedTrustedDomain = domains.Contains(sDomain);

            return isExcludedTrustedDomain;
        }

        /// <summary>
        /// Default 3 when the setting is missing or non-numeric.
        /// </summary>
        public static int GetDiscoverySleep()
        {
            int sleep;
            if (!Int32.TryParse(CoreCommon.getAppSettings("DISCOVERYSLEEP"), out sleep))
            {
                sleep = 3;
            }

            return sleep;
        }

        public static NetworkCredential GetCredentials(string login, string password)
        {
            NetworkCredential curCredential = null;

            int slashIndex = login.IndexOf("\\");
            if (slashIndex >= 0)
            {
                string domain = login.Substring(0, slashIndex);
                login = login.Substring(slashIndex + 1);
                curCredential = new NetworkCredential(login, password, domain);
            }
            else
            {
                curCredential = new NetworkCredential(login, password);
            }

            return curCredential;
        }

        public static bool isUseSQLAccount()
        {
            return SNames.IsThisSetting("UseSQLAccount", "true");
        }

        /// <summary>
        /// Dedicated when either RunningMode or RunningModeConfig is "D".
        /// </summary>
        public static bool isRunningDedicated()
        {
            return SNames.IsThisSetting("RunningMode", "D") || SNames.IsThisSetting("RunningModeConfig", "D");
        }

        /// <summary>
        /// Restricted mode is also reported for every dedicated setup.
        /// </summary>
        public static bool isRunningRestricted()
        {
            return SNames.IsThisSetting("RunningMode", "R") || isRunningDedicated();
        }

        /// <summary>
        /// Minutes, with a default of 60 when the setting is empty or non-numeric.
        /// </summary>
        public static int CacheReportFor()
        {
            int reportCacheTime = 60; //min
            string cacheSetting = CoreCommon.getAppSettings("CACHEREPORT4"); //"0"-disables reporting caching
            if ((cacheSetting != "") && (!Int32.TryParse(cacheSetting, out reportCacheTime)))
            {
                reportCacheTime = 60;
            }
            return reportCacheTime;
        }

        /// <summary>
        /// Serializes to UTF-8 XML text, then applies two rewrites: en dashes when ReplaceNDash is
        /// on, and the accented letters listed in ConvertForHtmlCodes. DeserializeXMLToSimple
        /// undoes the en dash step before parsing.
        /// </summary>
        public static string SerializeObjectToXML(Object pObject, Type type)
        {
            String XmlizedString = null;
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            XmlSerializer xs = new XmlSerializer(type);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

            xs.Serialize(xmlTextWriter, pObject);
            // The UTF-8 writer emits a byte order mark, which decodes as U+FEFF before the first
            // '<'. The check below strips it.
            XmlizedString = UTF8ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray());

            if (XmlizedString[0] != '<')
            {
                XmlizedString = XmlizedString.Remove(0, 1); //need this for compatibility with generic serializers
            }

            if (NeedsEncoding(XmlizedString))
            {
                XmlizedString = Encode(XmlizedString);
            }
            XmlizedString = ConvertForHtmlCodes(XmlizedString);

            return XmlizedString;
        }

        /// <summary>
        /// Only the listed accented Latin letters are replaced by numeric character references;
        /// other non-ASCII characters stay as they are. An XML parser turns the references back
        /// into the letters, so deserialization needs no reverse step.
        /// </summary>
        public static string ConvertForHtmlCodes(String xmlstring)
        {
            return xmlstring.Replace("À", "&#192;").Replace("à", "&#224;").Replace("Â", "&#194;").Replace("â", "&#226;")
                .Replace("É", "&#201;").Replace("é", "&#233;").Replace("È", "&#200;").Replace("è", "&#232;")
                .Replace("Ê", "&#202;").Replace("ê", "&#234;").Replace("Ë", "&#203;").Replace("ë", "&#235;")
                .Replace("Î", "&#206;").Replace("î", "&#238;").Replace("Ï", "&#207;").Replace("ï", "&#239;")
                .Replace("Ô", "&#212;").Replace("ô", "&#244;")
                .Replace("Ù", "&#217;").Replace("ù", "&#249;").Replace("Û", "&#219;").Replace("û", "&#251;").Replace("Ü", "&#220;").Replace("ü", "&#252;")
                .Replace("Á", "&#193;").Replace("á", "&#225;").Replace("Í", "&#205;").Replace("í", "&#237;")
                .Replace("Ñ", "&#209;").Replace("ñ", "&#241;").Replace("Ó", "&#211;").Replace("ó", "&#243;")
                .Replace("Ú", "&#218;").Replace("ú", "&#250;");
        }

        /// <summary>
        /// Reverses the en dash encoding when needed, then parses the UTF-8 bytes with
        /// XmlSerializer. Malformed XML comes back as InvalidOperationException from Deserialize.
        /// </summary>
        public static T DeserializeXMLToSimple<T>(String pXmlizedString)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            if (NeedsDecoding(pXmlizedString))
            {
                pXmlizedString = Decode(pXmlizedString);
            }

            MemoryStream memoryStream = new MemoryStream(CoreCommon.StringToUTF8ByteArray((pXmlizedString)));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            return (T)serializer.Deserialize(memoryStream);
        }

        /// <summary>
        /// Same as DeserializeXMLToSimple, with T limited to classes that have a parameterless
        /// constructor.
        /// </summary>
        public static T DeserializeXMLToObject<T>(String pXmlizedString) where T : class, new()
        {
            return DeserializeXMLToSimple<T>(pXmlizedString);
        }

        /// <summary>
        /// Both checks depend on the ReplaceNDash setting. With it off, the serialization helpers
        /// apply neither Encode nor Decode.
        /// </summary>
        public static bool NeedsEncoding(string text)
        {
            return SNames.IsTrue(SNames.ReplaceNDash) && text.IndexOf("–") >= 0;
        }

        public static bool NeedsDecoding(string text)
        {
            return SNames.IsTrue(SNames.ReplaceNDash) && text.IndexOf("&amp;ndash;") >= 0;
        }

        /// <summary>
        /// Round trip: "a–b" becomes "a&amp;amp;ndash;b" here, and Decode turns it back into "a–b".
        /// </summary>
        public static string Encode(string text)
        {
            string res = string.Empty;
            return text.Replace("–", "&amp;ndash;");
        }

        public static string Decode(string text)
        {
            string res = string.Empty;
            return text.Replace("&amp;ndash;", "–");
        }

        /// <summary>
        /// Creates T and lets it fill itself from the XML when it implements XMLDeserializable.
        /// Otherwise the error is traced and the new object is returned with its default values.
        /// </summary>
        public static T DeserializeXMLManually<T>(XmlDocument doc) where T : class, new()
        {
            T result = new T();
            DeserializeObjectProps(doc, result, typeof(T));
            return result;
        }

        private static void DeserializeObjectProps(XmlNode doc, object target, Type targetType)
        {
            XMLDeserializable deserializable = (target as XMLDeserializable);
            if (deserializable != null)
            {
                deserializable.DeserializeFromXML(doc);
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Object of type " + targetType.Name + " is not XML-deserializable",
                    LoggingUtil.GeneralTraceSwitch, 810);
            }
        }

        /// <summary>
        /// Returns the inner text of the first element named name at any depth below doc, in
        /// document order, or "" when there is none. With an empty name the first direct child node
        /// is used; for an element holding plain text, that is the text itself.
        /// </summary>
        public static string GetDMString(XmlNode doc, string name)
        {
            var list = GetChildList(doc, name);
            if (list == null || list.Count == 0)
                return "";

            return list[0].InnerText;
        }

        /// <summary>
        /// Named lookups use GetElementsByTagName, which searches all descendants by qualified
        /// name. They work only when doc is an XmlElement or XmlDocument; other node kinds give
        /// null. An empty name returns the node's direct children instead.
        /// </summary>
        private static XmlNodeList GetChildList(XmlNode doc, string name)
        {
            XmlNodeList list = null;
            if (!string.IsNullOrEmpty(name))
            {
                var el = (doc as XmlElement);
                if (el != null)
                {
                    list = el.GetElementsByTagName(name);
                }
                else
                {
                    var xmldoc = (doc as XmlDocument);
                    if (xmldoc != null)
                        list = xmldoc.GetElementsByTagName(name);
                }
            }
            else
            {
                list = doc.ChildNodes;
            }
            return list;
        }

        /// <summary>
        /// Returns false when the text is missing or is not "true" or "false" in any letter case.
        /// Boolean.TryParse also ignores surrounding white space.
        /// </summary>
        public static bool GetDMBool(XmlNode doc, string name)
        {
            bool result;
            if (!Boolean.TryParse(GetDMString(doc, name), out result))
            {
                return false;
            }

            return Boolean.Parse(GetDMString(doc, name));
        }

        /// <summary>
        /// Returns 0 when the text is missing or not a valid Int32, e.g. "12.5" or a value beyond
        /// the Int32 range.
        /// </summary>
        public static int GetDMInt(XmlNode doc, string name)
        {
            int result;
            if (!Int32.TryParse(GetDMString(doc, name), out result))
            {
                return 0;
            }

            return Int32.Parse(GetDMString(doc, name));
        }

        /// <summary>
        /// Parsed with the current culture; missing or unparsable text gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetDMDate(XmlNode doc, string name)
        {
            DateTime result;
            if (!DateTime.TryParse(GetDMString(doc, name), out result))
            {
                return DateTime.MinValue;
            }

            return DateTime.Parse(GetDMString(doc, name));
        }

        /// <summary>
        /// Empty or malformed text gives Guid.Empty instead of an exception.
        /// </summary>
        public static Guid GetDMGuid(XmlNode doc, string name)
        {
            string val = GetDMString(doc, name);
            if (string.IsNullOrEmpty(val))
            {
                return Guid.Empty;
            }

            try
            {
                return new Guid(val);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Builds a List of the given element type from the children of the first element named
        /// name, reading each child with GetDMValue and an empty name. Example:
        /// &lt;Names&gt;&lt;string&gt;a&lt;/string&gt;&lt;string&gt;b&lt;/string&gt;&lt;/Names&gt;
        /// read as strings gives ["a", "b"]. A missing element gives null. Any failure while
        /// reading, such as a child that is not an element, turns the whole result into null.
        /// </summary>
        public static object GetDMList(XmlNode doc, string name, Type type)
        {
            var list = GetChildList(doc, name);
            if (list == null || list.Count == 0)
            {
                return null;
            }
            try
            {
                Type listType = typeof(List<>);
                Type[] listTypeParam = new Type[] { type };
                object resList = Activator.CreateInstance(listType.MakeGenericType(listTypeParam));
                foreach (XmlNode node in (list[0] as XmlElement).ChildNodes)
                {
                    var li = (resList as System.Collections.IList);
                    var itemValue = GetDMValue((XmlElement)node, "", type);
                    li.Add(itemValue);
                }
                return resList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Needs a public parameterless constructor; a creation failure gives null. The object is
        /// filled from doc itself through DeserializeObjectProps.
        /// </summary>
        public static object GetDMObject(XmlNode doc, Type type)
        {
            try
            {
                object resObject = Activator.CreateInstance(type);
                DeserializeObjectProps(doc, resObject, type);

                return resObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads an object array written as &lt;anyType&gt; elements under the first element named
        /// name. Each entry's type comes from its first attribute, compared as literal text, so the
        /// document must use the xsi and xsd prefixes and put the type attribute first. xsi:nil
        /// gives an empty string; booleans and ints parse, with empty text giving false or 0;
        /// strings are kept; any other type leaves null in that slot. Example: &lt;anyType
        /// xsi:type="xsd:int"&gt;5&lt;/anyType&gt; gives 5.
        /// </summary>
        public static object[] GetDMObjects(XmlNode doc, string name)
        {
            var list = GetChildList(doc, name);
            if (list == null || list.Count == 0) return null;

            var objList = (list[0] as XmlElement).GetElementsByTagName("anyType");
            if (objList == null || objList.Count == 0) return null;

            object[] objs = new object[objList.Count];

            for (var i = 0; i < objList.Count; i++)
            {
                var val = objList[i].InnerText;
                var attr = objList[i].Attributes[0];
                if (attr.Name == "xsi:nil")
                {
                    objs[i] = string.Empty;
                    continue;
                }
                else
                {
                    switch (attr.Value)
                    {
                        case "xsd:Boolean":
                        case "xsd:boolean":
                            objs[i] = (val == string.Empty) ? false : Convert.ToBoolean(val);
                            break;

                        case "xsd:String":
                        case "xsd:string":
                            objs[i] = val;
                            break;

                        case "xsd:Int32":
                        case "xsd:int":
                            objs[i] = (val == string.Empty) ? 0 : Convert.ToInt32(val);
                            break;
                    }

                }
            }

            return objs;
        }

        /// <summary>
        /// Dispatches on the target type; the list and dictionary readers call it recursively.
        /// Order matters: the fixed simple types come first, and SerializableDictionary is checked
        /// before List. Enums are read by member name, giving null when empty and throwing
        /// ArgumentException on an unknown name. Any other generic type, including nullable types,
        /// gives null. Everything else is read as a nested object from doc itself, ignoring name.
        /// </summary>
        public static object GetDMValue(XmlNode doc, string name, Type type)
        {

            if (type == typeof(string))
                return GetDMString(doc, name);

            if (type == typeof(bool))
                return GetDMBool(doc, name);

            if (type == typeof(Int32))
                return GetDMInt(doc, name);

            if (type == typeof(DateTime))
                return GetDMDate(doc, name);

            if (type == typeof(Guid))
                return GetDMGuid(doc, name);

            if (type == typeof(object[]))
                return GetDMObjects(doc, name);

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(SerializableDictionary<,>))
                return GetDMSerializableDictionary(doc, name, type);

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elemType = type.GetGenericArguments()[0];

                return GetDMList(doc, name, elemType);
            }

            if (type.IsEnum)
            {
                var val = GetDMString(doc, name);
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }
                return Enum.Parse(type, val);
            }

            if (type.IsGenericType)
                return null;

            return GetDMObject(doc, type);

        }


        /// <summary>
        /// Builds the dictionary from the element children of the first element named name. Each
        /// child must hold the key as its first child node and the value as its second, e.g.
        /// &lt;item&gt;&lt;key&gt;a&lt;/key&gt;&lt;value&gt;1&lt;/value&gt;&lt;/item&gt;. Children
        /// that are not elements are skipped. Entries are added with IDictionary.Add.
        /// </summary>
        private static object GetDMSerializableDictionary(XmlNode doc, string name, Type type)
        {
            Type keyType = type.GetGenericArguments()[0];
            Type valueType = type.GetGenericArguments()[1];

            var list = GetChildList(doc, name);
            if (list == null || list.Count == 0)
                return null;

            Type listType = typeof(SerializableDictionary<,>);
            Type[] listTypeParams = new Type[] { keyType, valueType };
            object resList = Activator.CreateInstance(listType.MakeGenericType(listTypeParams));

            var dicList = (resList as System.Collections.IDictionary);
            var coll = (list[0] as XmlElement).ChildNodes;
            foreach (XmlNode node in coll)
            {
                XmlElement el = node as XmlElement;
                if (el == null) continue;

                object entryKey = GetDMValue(el.ChildNodes[0], "", keyType);
                object entryValue = GetDMValue(el.ChildNodes[1], "", valueType);
                dicList.Add(entryKey, entryValue);
            }

            return resList;
        }

        /// <summary>
        /// Upgrades a job's parameters from an old format K to the current T. When K declares a
        /// public instance method named RestoreData, it is invoked on the parsed data. Its result
        /// is serialized back into job.sParmXml and IsOldFormat is set, so the job object is
        /// changed in place. Without such a method, or when parsing yields null, default(T) is
        /// returned and the job is left as it was.
        /// </summary>
        public static T PreProcessPreviousDataFormat<K, T>(xcJobDataContract job)
            where K : class, new()
            where T : class
        {
            // first deserialize as old type
            string sParmXml = job.sParmXml;
            // Parsing happens before any check, so XML whose root does not match K throws
            // InvalidOperationException here.
            var oldData = DeserializeXMLToObject<K>(sParmXml);
            if (oldData == null) return default(T);

            // check whether this is old type that can be converted
            var oldMethods = typeof(K).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (oldMethods == null || oldMethods.Length == 0)
                return default(T);

            // DeclaredOnly limits the search to methods declared on K itself. Two RestoreData
            // overloads on K make SingleOrDefault throw InvalidOperationException.
            var method = oldMethods.SingleOrDefault(i => i.Name == "RestoreData");
            if (method == null)
                return default(T);

            // this is old job type => convert to new
            var newData = (T)method.Invoke(oldData, null);
            sParmXml = CoreCommon.SerializeObjectToXML(newData, typeof(T));
            job.IsOldFormat = true;
            job.sParmXml = sParmXml;

            return newData;
        }

        /// <summary>
        /// UTF-8 helpers; GetBytes here writes no byte order mark.
        /// </summary>
        public static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        public static string UTF8ByteArrayToString(byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        /// <summary>
        /// ASCII helpers. Characters outside ASCII become '?' in both directions, so non-ASCII text
        /// does not survive them.
        /// </summary>
        public static Byte[] StringToByteArray(string pXmlString)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(pXmlString);
        }

        public static string ByteArrayToString(byte[] characters)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        /// <summary>
        /// Resolves the Windows identity with elevated privileges, then starts impersonation on the
        /// calling thread. Returns null whenever getWindowsIdentity gives no identity, so callers
        /// must check for null. A returned context stays active until Undo or Dispose is called on
        /// it.
        /// </summary>
        public static WindowsImpersonationContext Impersonate(string sUser)
        {
            WindowsIdentity wi = null;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                wi = getWindowsIdentity(sUser);
            });


            WindowsImpersonationContext ictx = null;

            if (wi != null)
            {
                ictx = wi.Impersonate();
            }
            return ictx;

        }

        /// <summary>
        /// Builds a WindowsIdentity for a login, or returns null. Null comes back when the
        /// operations account or bypass setting is on, when hosted, and for NT AUTHORITY, ALL
        /// AUTHENTICATED, BUILTIN, SHAREPOINT\system or local machine accounts. It also comes back
        /// when the constructor throws SecurityException; other exceptions reach the caller.
        /// </summary>
        public static WindowsIdentity getWindowsIdentity(string sUser)
        {
            if (useOperationsAccount || bypassWindowsIdentity)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "getWindowsIdentity :BypassWindowsIdentity or UseOperationsAcccount is true", MetaDataSwitch);
                return null;
            }
            LoggingUtil.WriteTrace(TraceLevel.Info, "getWindowsIdentity : User input: " + sUser, MetaDataSwitch);
            if (isHosted)
                return null;

            string upperUser = sUser.Trim().ToUpper();
            if (upperUser.StartsWith("NT AUTHORITY") || upperUser.StartsWith("ALL AUTHENTICATED")
                || upperUser.StartsWith("BUILTIN") || upperUser.StartsWith("SHAREPOINT\\SYSTEM") ||
                upperUser.StartsWith(System.Environment.MachineName.ToUpper() + "\\"))
                return null;

            string[] sUserParts = sUser.Split(new char[] { '\\' });
            string userAccountName;
            if (sUserParts.Length > 1)
            {
                string sDomain = sUserParts[0];
                if (DomainMappings.ContainsKey(sDomain))
                {
                    sDomain = DomainMappings[sDomain];
                }

                userAccountName = sUserParts[1] + "@" + sDomain;
            }
            else if (sUser.IndexOf("@") >= 0)
            {
                userAccountName = sUser;
            }
            else
            {
                userAccountName = sUser + "@" + System.Environment.UserDomainName;
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "getWindowsIdentity is called for UserID: " + userAccountName, MetaDataSwitch);

            try
            {
                // This constructor takes a user principal name and no password.
                WindowsIdentity wi = new WindowsIdentity(userAccountName);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "getWindowsIdentity WI this line is seen if there is no error.", MetaDataSwitch);
                return wi;
            }
            catch (SecurityException se)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "getWindowsIdentity WI ERROR: " + se.ToString(), MetaDataSwitch);
            }

            return null;
        }

        /// <summary>
        /// Translates each group SID in the token to its DOMAIN\Group account name. A SID that
        /// cannot be translated throws IdentityNotMappedException, which GetUserGroups catches.
        /// </summary>
        public static List<string> GetWindowsGroups(WindowsIdentity id)
        {
            List<string> groups = new List<string>();
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetWindowsGroups for : " + id.Name, MetaDataSwitch);
            if (id.Groups != null)
            {
                foreach (IdentityReference group in id.Groups)
                {
                    NTAccount ntAccount = (NTAccount)group.Translate(typeof(NTAccount));
                    groups.Add(ntAccount.Value);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "WindowsGroups " + ntAccount.Value + " for : " + id.Name, MetaDataSwitch);
                }
            }

            return groups;
        }

        /// <summary>
        /// With the operations account setting on, no identity is looked up and null is returned,
        /// which sends GetUserGroups to the GetAnyGroupsForUser delegate.
        /// </summary>
        public static WindowsIdentity GetUserWindowsIdentity(string sUser)
        {
            WindowsIdentity wi = null;
            if (!useOperationsAccount)
                wi = getWindowsIdentity(sUser); 

            return wi;
        }

        /// <summary>
        /// Traces to NavigationSwitch and does not ask for all group names.
        /// </summary>
        public static List<string> GetUserGroups(string sUser, bool checkForError = false)
        {
            return GetUserGroups(sUser, NavigationSwitch, checkForError);
        }

        /// <summary>
        /// Returns the user's groups from the Windows token when one can be built, and from the
        /// GetAnyGroupsForUser delegate otherwise or whenever getAllGroupNames is set. An empty
        /// user gives an empty list. On any error, with checkForError set, the result holds only
        /// "CheckFoundErrorGettingGroups", so callers can tell a failure from having no groups;
        /// without it an empty list is returned.
        /// </summary>
        public static List<string> GetUserGroups(string sUser, TraceSwitch trcswtch, bool checkForError, bool getAllGroupNames = false)
        {
            List<string> groups = new List<string>();
            if (!string.IsNullOrEmpty(sUser))
            {
                try
                {
                    WindowsIdentity id = getAllGroupNames ? null : GetUserWindowsIdentity(sUser);
                    if (id == null)  // SharePoint Online, Restricted account or connection to AD
                    {
                        groups = GetAnyGroupsForUser(sUser, getAllGroupNames);
                    }
                    else
                    {
                        groups = GetWindowsGroups(id);
                    }
                }
                catch (Exception getE)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "Error getting user's " + sUser + " AD groups: " + getE.ToString(), trcswtch);
                    if (checkForError)
                        groups.Add("CheckFoundErrorGettingGroups");
                    else
                        return new List<string>();
                }
            }

            return groups;
        }

        /// <summary>
        /// Counts whole calendar days between the two dates, ignoring time of day. 23:59 on one day
        /// to 00:01 the next gives 1, and an earlier toDate gives a negative count.
        /// </summary>
        public static int CalculateOffsetDays(DateTime fromDate, DateTime toDate)
        {
            DateTime fromDateTmp = fromDate.Date;
            TimeSpan diffTime = toDate.Date.Subtract(fromDateTmp);
            int nOffset = diffTime.Days;

            return nOffset;
        }

        /// <summary>
        /// Keeps the time of day; a negative offset moves backwards.
        /// </summary>
        public static DateTime OffsetDate(DateTime inDate, int nOffset)
        {
            return inDate.AddDays(nOffset);
        }

        /// <summary>
        /// Uses the same exception for both the full text and the message.
        /// </summary>
        public static String GetExceptionString(Exception ex)
        {
            return GetExceptionString(ex, ex);
        }

        /// <summary>
        /// DEVENV gives the full stack text and takes priority over HideAllExceptions, which gives
        /// only a generic message. Otherwise the message of messageException is returned. Settings that are
        /// empty or not "true"/"false" count as false.
        /// </summary>
        public static String GetExceptionString(Exception ex, Exception messageException)
        {
            bool isDEVENV;
            Boolean.TryParse(CoreCommon.getAppSettings("DEVENV").ToLower(), out isDEVENV);
            bool hiddenFull;
            Boolean.TryParse(CoreCommon.getAppSettings("HideAllExceptions").ToLower(), out hiddenFull);

            if (isDEVENV)
                return ex.ToString();

            if (hiddenFull)
                return xcAdminResources.ErrorHappens;

            return messageException.Message;
        }

        /// <summary>
        /// Walks the InnerException chain to the deepest exception, or stops at the first
        /// ControlPointException on the way, and uses that exception's message. The full text in
        /// DEVENV mode still comes from ex. Example: an outer exception wrapping a
        /// ControlPointException that wraps an IOException gives the ControlPointException's
        /// message.
        /// </summary>
        public static String GetOriginalExceptionString(Exception ex)
        {
            Exception innerEx = ex;
            Exception previousEx = innerEx.InnerException;
            while (previousEx != null)
            {
                innerEx = previousEx;
                if (previousEx is ControlPointException) 
                    break;
                previousEx = innerEx.InnerException;
            }

            return GetExceptionString(ex, innerEx);
        }

        /// <summary>
        /// Always throws a ControlPointException wrapping exc. exc.Message follows the fixed
        /// sentence with no separating space.
        /// </summary>
        public static void ThrowNotFoundException(Exception exc)
        {
            throw new ControlPointException("If you have recently created or updated a site, you may need to refresh the farm hierarchy." + exc.Message, exc);
        }

        /// <summary>
        /// A capacity of 0 means 2000. Longer input is cut to the capacity, so 2500 characters
        /// become the first 2000.
        /// </summary>
        public static string LimitDataString(string input, int iCapacity)
        {
            if (iCapacity == 0) iCapacity = 2000;

            if (input.Length > iCapacity)
                return input.Substring(0, iCapacity);
            else
                return input;
        }

        /// <summary>
        /// Rejects any text containing "';" with a ControlPointException, then doubles each single
        /// quote so the value can sit inside a quoted SQL literal, e.g. "it's" becomes "it''s".
        /// </summary>
        public static string ValidateInputAgainstSQLInjection(string input)
        {
            if (!CheckInputSQLSecurity(input))
            {
                throw new ControlPointException("String " + input + " is invalid and presents security risk.");
            }

            return input.Replace("'", "''");
        }

        /// <summary>
        /// True when the text does not contain a single quote followed by a semicolon.
        /// </summary>
        public static bool CheckInputSQLSecurity(string input)
        {
            return !input.Contains("';");
        }

        /// <summary>
        /// Null, DBNull and false give false; a boxed true gives true. Because o is typed object,
        /// the String.Empty test compares references. Any other string, such as "true", reaches the
        /// Boolean cast and throws InvalidCastException, as do other non-bool values.
        /// </summary>
        public static bool xc2Bool(object o)
        {
            if (o == null || o is System.DBNull || o == System.String.Empty || !(Boolean)o)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses the value's text: "12" gives 12, while null, DBNull, empty text, "12.5" or an
        /// out-of-range number give 0.
        /// </summary>
        public static int xc2Int(object o)
        {
            if (o == null || o is System.DBNull || o == System.String.Empty)
            {
                return 0;
            }
            int res = 0;
            if (Int32.TryParse(o.ToString(), out res))
            {
                return res;
            }
            return 0;
        }

        /// <summary>
        /// Null and DBNull become ""; everything else uses its ToString.
        /// </summary>
        public static string xc2string(object os)
        {
            if (os == null || os is System.DBNull)
            {
                return "";
            }
            else
            {
                return os.ToString();
            }
        }

        /// <summary>
        /// The value is checked and read with invariant culture and NumberStyles.Any; a decimal
        /// value is truncated, and one outside the Int64 range gives 0.
        /// </summary>
        public static long xc2long(object os)
        {
            return Belvovan.Lib.CPExtensions.xc2long(os);
        }

        /// <summary>
        /// Parses with the current culture; null, DBNull and unparsable text give 0.
        /// </summary>
        public static decimal xc2decimal(object os)
        {
            if (os == null || os is DBNull)
            {
                return 0.0M;
            }

            decimal dValue = 0.0M;
            if (decimal.TryParse(os.ToString(), out dValue))
            {
                return dValue;
            }
            return 0.0M;
        }

        /// <summary>
        /// Checks with the invariant culture and NumberStyles.Any, so group separators, exponents
        /// and parentheses are accepted; "(1,000.5)" counts as numeric. Null converts to an empty
        /// string and is not numeric.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            double retNum;
            return Double.TryParse(Convert.ToString(Expression), System.Globalization.
            NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }
        public static int xcBool2Int(bool boolValue)
        {
            if (boolValue)
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// The "u" pattern gives "yyyy-MM-dd HH:mm:ssZ" without converting the time zone. Taking 19
        /// characters drops the trailing Z, leaving "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static String xcDate2String(DateTime dt)
        {
            return (string.Format("{0:u}", dt).Substring(0, 19));
        }

        /// <summary>
        /// The text is first parsed with the current culture; text that is not a date throws
        /// FormatException.
        /// </summary>
        public static String xcDate2String(String date)
        {
            return (string.Format("{0:u}", DateTime.Parse(date)).Substring(0, 19));
        }

        /// <summary>
        /// Maps "App_Data/" plus the file name through getMappedPath.
        /// </summary>
        public static string getDefaultPath(string fileName, HttpContext context)
        {
            return getMappedPath(@"App_Data/" + fileName, context);
        }

        /// <summary>
        /// With a request context, the path is resolved against the current layouts folder by
        /// GetRootURLPath and then mapped to a physical path. Without one, the path is returned
        /// unchanged.
        /// </summary>
        public static string getMappedPath(string filePath, HttpContext context)
        {
            if (context != null)
            {
                string sValue = GetRootURLPath(filePath, context);

                return context.Server.MapPath(sValue);
            }

            return filePath;
        }

        /// <summary>
        /// Rebuilds a path relative to the Belvovan layouts folder from the current request URL. A
        /// request under "_layouts/15/belvovan/" keeps that prefix, e.g.
        /// "/sites/a/_layouts/15/belvovan/x.aspx" with "App_Data/f.xml" gives
        /// "/sites/a/_layouts/15/belvovan/App_Data/f.xml".
        /// </summary>
        public static string GetRootURLPath(string filePath, HttpContext context)
        {
            string sValue = filePath;
            if (sValue.StartsWith(@"/"))
            {
                sValue = sValue.Substring(1);
            }

            string sAbsolutePath = context.Request.Url.AbsolutePath;
            //if asked for page in Belvovan
            string sToken = "_layouts/15/belvovan/";
            int pos = sAbsolutePath.ToLower().IndexOf(sToken);
            if (pos >= 0)
            {
                sValue = sAbsolutePath.Substring(0, pos + sToken.Length) + filePath;
            }
            else
            {   //asked for page in layouts 
                // Other layouts pages keep the URL up to and including the slash after the folder
                // that follows "_layouts/". For example, "/sites/a/_layouts/custom/p.aspx" with
                // "App_Data/f.xml" gives "/sites/a/_layouts/custom/App_Data/f.xml".
                pos = sAbsolutePath.ToLower().IndexOf("_layouts/");
                pos = sAbsolutePath.IndexOf("/", pos + 9);
                if (pos >= 0)
                {
                    sValue = sAbsolutePath.Substring(0, pos + 1) + sValue;
                }
            }

            return sValue;
        }

        //Gets User Server File Permissions
        public static FileSystemRights GetDirectoryPermissions(string user, string domainName, string folderPath)
        {
            // Returns the file system rights of the first access rule on folderPath, inherited
            // rules included, that matches the user's identity. Failing that, it returns those of
            // the first rule that matches one of that identity's groups, or one of the current
            // process identity's groups when that is the same account. With no match the result is
            // 0, meaning no flags. Exceptions, including the one thrown for a path containing '/',
            // are rethrown to the caller.
            try
            {
                string userName = (String.IsNullOrEmpty(domainName)) ? user : (domainName + "\\" + user).ToLower();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Get Directory Permissions for {0}", userName), MetaDataSwitch);
                if (folderPath.Contains("/"))
                {
                    throw new Exception("");
                }
                DirectorySecurity folderSecurity = Directory.GetAccessControl(folderPath, AccessControlSections.Access);
                var wi = getWindowsIdentity(userName);
                if (wi != null)
                {
                    // The identity's Owner SID is compared with each rule's SID; IdentityReference
                    // overloads == to compare values.
                    SecurityIdentifier sid = wi.Owner;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Security Identifier for {0} is {1}", userName, sid.ToString()), MetaDataSwitch);

                    foreach (FileSystemAccessRule fsAccessRule in folderSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                    {
                        if (fsAccessRule.IdentityReference == sid)
                        {
                            return fsAccessRule.FileSystemRights;
                        }
                    }
                }

                //Check group level permission
                var cwi = wi;
                if (cwi == null)
                {
                    // No identity can be built for built-in or local accounts (or with the bypass
                    // settings); their groups are known only when the account is the one this
                    // process runs as, as for "AppPool" after Impersonate(IntPtr.Zero).
                    var current = WindowsIdentity.GetCurrent();
                    if (current != null && String.Equals(current.Name, userName, StringComparison.OrdinalIgnoreCase))
                        cwi = current;
                }
                if (cwi != null && cwi.Groups != null)
                {
                    IdentityReferenceCollection objGroups = cwi.Groups;
                    // Rules are scanned in order, and for each rule every group is checked; the
                    // first rule that matches any group wins.
                    foreach (FileSystemAccessRule rule in folderSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                    {
                        foreach (IdentityReference grp in objGroups)
                        {
                            // Groups are translated to SIDs so they compare with rules read as
                            // SecurityIdentifier.
                            SecurityIdentifier sid = (SecurityIdentifier)grp.Translate(typeof(SecurityIdentifier));
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Rule Identity is {0} and group Identity is {1}", rule.IdentityReference.ToString(), sid.ToString()), MetaDataSwitch);
                            if (rule.IdentityReference == sid)
                            {
                                return rule.FileSystemRights;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return default(FileSystemRights);
        }

        /// <summary>
        /// This is a helper method to get the full dll path for eg the install job dll
        /// </summary>
        /// <param name="fullDLLName"></param>
        /// <returns></returns>
        public static string GetDLLFullPath(string fullDLLName)
        {

            // Requires a current request. It maps the request's folder and upper-cases it. When
            // the folder lies under \TEMPLATE\LAYOUTS\, that part is replaced with \ISAPI\ plus
            // the DLL name, e.g. "C:\HIVE\TEMPLATE\LAYOUTS\X" gives "C:\HIVE\ISAPI\" plus the
            // name. Otherwise the upper-cased folder itself is returned, without the DLL name.
            string sPath = HttpContext.Current.Server.MapPath("").ToUpper();
            int layoutsIndex = sPath.IndexOf("\\TEMPLATE\\LAYOUTS\\");
            if (layoutsIndex >= 0)
            {
                sPath = sPath.Substring(0, layoutsIndex) + "\\ISAPI\\" + fullDLLName;
            }

            return sPath;
        }
    

        /// <summary>The base address of the MVC pages (area UI) in the product's layouts folder.</summary>
        public static string MVCUI
        {
            get { return FSLayoutsBelvovan() + "UI"; }
        }

        /// <summary>
        /// Shows the message in an alert window of the given size when the page loads; the message is
        /// escaped for the script unless isEncoded.
        /// </summary>
        public static void Alert(System.Web.UI.Page page, string message, bool isEncoded, int width, int height)
        {
            // The script key is derived from the script's hash, so the same message and size
            // registered twice on one page run once.
            string text = isEncoded ? message : HttpUtility.JavaScriptStringEncode(message);
            string script = "radalert('" + text + "'," + width + "," + height + ",'ControlPoint');";
            System.Web.UI.ScriptManager.RegisterStartupScript(page, page.GetType(), "CPAlert" + Math.Abs(script.GetHashCode()), script, true);
        }

        /// <summary>The password as a read-only SecureString.</summary>
        public static SecureString GetSecureString(string password)
        {
            // A null password yields an empty SecureString. MakeReadOnly stops any further changes
            // to it.
            SecureString secure = new SecureString();
            foreach (char c in password ?? "")
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>The base permission that lets a user see a site under a security override (CPUserValues.permission, else ManageWeb).</summary>
        public static Microsoft.SharePoint.SPBasePermissions GetCPUserPermission()
        {
            Microsoft.SharePoint.SPBasePermissions userPermission;
            // Enum.TryParse is case-sensitive here and accepts comma-separated names or a number;
            // any other text falls back to ManageWeb.
            if (Enum.TryParse(CPUserValues.permission, out userPermission))
                return userPermission;
            return Microsoft.SharePoint.SPBasePermissions.ManageWeb;
        }

        /// <summary>
        /// The product's version: the assembly version, or its file version when asked.
        /// </summary>
        public static Version GetCPCurrentVersion(bool useFileVersion)
        {
            Assembly asm = typeof(CoreCommon).Assembly;
            if (useFileVersion)
            {
                string fileVersion = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
                Version v;
                if (!string.IsNullOrEmpty(fileVersion) && Version.TryParse(fileVersion, out v))
                    return v;
            }
            return asm.GetName().Version;
        }

        /// <summary>The web's template as NAME#configuration with its title (see CPExtentionsC.getWebTemplate).</summary>
        public static string GetWebTemplate(Microsoft.SharePoint.SPWeb web)
        {
            return Belvovan.Core.Logic.Operations.Support.CPExtentionsC.getWebTemplate(web);
        }

        /// <summary>
        /// The web's template as NAME#configuration followed by the title of that template among those
        /// available in the web's language; the key alone when it is not among them.
        /// </summary>
        public static string GetWebTemplate(Belvovan.SPObjects.IxcCPWeb web)
        {
            // A null web gives an empty string. Template names are compared ignoring case, giving
            // "STS#0 (title)" for a matching template. Any exception while listing templates is
            // swallowed, and the bare key is returned.
            if (web == null)
                return string.Empty;
            string webTemplateStr = web.WebTemplate + "#" + web.Configuration;
            try
            {
                foreach (Belvovan.SPObjects.IxcCPWebTemplate template in web.GetAvailableWebTemplates(web.Language, true))
                {
                    if (string.Equals(template.Name, webTemplateStr, StringComparison.OrdinalIgnoreCase))
                        return webTemplateStr + " (" + template.Title + ")";
                }
            }
            catch
            {
            }
            return webTemplateStr;
        }

        /// <summary>
        /// Sends a usage record (feature, what it counts, whether the user is a business administrator,
        /// extra values) when usage reporting was started; does nothing otherwise.
        /// </summary>
        public static void PhoneHomeInfo(string feature, string description, string user, Dictionary<string, string> info = null)
        {
            // The per-user values are looked up in the cache under "CPUserValues" plus the login
            // text after its last '|'; "a|b|user1" uses "user1", and a login without '|' is used
            // whole. Without cached values, the user counts as not a business administrator. The
            // record is sent as not scheduled.
            string login = user ?? "";
            CPUserValues uv = xcCache.getStoredCacheObject("CPUserValues" + login.Substring(login.LastIndexOf('|') + 1), false) as CPUserValues;
            PhoneHome(feature, description, uv != null && uv.isUserBusinessAdministrator, false, info);
        }

        /// <summary>
        /// Does nothing while the telemetry client is null. The info dictionary is copied, so the
        /// caller's dictionary is not changed. Description is set last and overwrites any
        /// Description key in info. The two flags are sent as "True" or "False" text.
        /// </summary>
        protected static void PhoneHome(string feature, string description, bool isBA, bool isScheduled, Dictionary<string, string> info)
        {
            if (ControlPoint.ThirdPartyWrapper.TelemetryPreemptive.paClient == null)
                return;
            Dictionary<string, string> ext = info == null ? new Dictionary<string, string>() : new Dictionary<string, string>(info);
            ext["Description"] = description ?? "";
            ControlPoint.ThirdPartyWrapper.TelemetryPreemptive.FeatureTick(feature, isBA.ToString(), isScheduled.ToString(), true, ext);
        }
    }
}
