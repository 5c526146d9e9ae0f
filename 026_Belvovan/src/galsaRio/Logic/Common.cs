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
    }
}
