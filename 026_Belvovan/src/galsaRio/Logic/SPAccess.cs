/*
 * Wraps SharePoint server object model work in static helpers. These find SSP and analytics
 * connection strings, read storage metrics through reflection and walk parent chains for tree
 * nodes. They also check user permissions, create groups, disable timer jobs, fill change-report
 * rows and collect workflow association data. Connection lookups open a connection named "MAIN" on
 * a WebDataManager, read property XML from the configuration database and close it when done,
 * while xcCache holds results under fixed keys so later calls skip the database. Version-specific
 * work is often handed to VersionCompatible or SPAccessC, depending on the detected SharePoint
 * version or hosted mode. Connection strings are masked by HideConnectionPassword before they
 * reach the shared SPAccessSwitch trace output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Management;
using System.Reflection;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Belvovan.Datalayer;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.CPObjects.Classic;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Microsoft.SharePoint.Workflow;
using System.ServiceModel;
using Brabefen.Licensing;
using System.Reflection.Emit;
using Belvovan.Core.Logic;
using System.Diagnostics;
using System.Resources;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPObjects;
using System.IO;
using Belvovan.Core.Logic.Selection;
using OperationBase = Belvovan.Core.Logic.Operations.OperationBase;

namespace galsaRio.Logic
{
    /// <summary>
    /// SP Access class - functions specific to SP 2010 server environment
    /// </summary>
    public static class SPAccess
    {
        /// <summary>
        /// Holds the last answer from CanCalculateStorage. It is null until that method first runs
        /// and is overwritten on every call, never read back in place of recomputing.
        /// </summary>
        static Nullable<bool> canCalculateStorage = null;


        /// <summary>
        /// gets list items from sp list
        /// </summary>
        /// <param name="list">sp list</param>
        /// <returns>list item collection</returns>
        public static SPListItemCollection GetListItemsWithSPQuery(SPList list)
        {
            // Uses the configured query limit, so only one page of at most that many items comes
            // back. Larger lists are cut off rather than paged; GetFolderItems is the paging
            // helper.
            return GetListItemsWithSPQuery(list, CoreSPCompatible.GetQueryLimit());
        }

        public static SPListItemCollection GetListItemsWithSPQuery(SPList list, uint rowLimit)
        {
            // A single SPQuery with no CAML filter, so the result is the first rowLimit items in
            // the list's default order and nothing more.
            SPQuery sweQuery = new SPQuery();
            sweQuery.RowLimit = rowLimit;
            return list.GetItems(sweQuery);
        }

        /// <summary>
        /// gets central admin url for the intranet zone (or whatever zone is passed in)
        /// </summary>
        /// <param name="zone">url zone</param>
        /// <returns>url of CA</returns>
        public static string getCentralAdminURL(SPUrlZone zone)
        {
            return SPAccessC.GetCentralAdminURL(zone);
        }


        public static SPSite GetSPSite(string guid, SPUrlZone CPZone)
        {
            // In hosted mode the site is opened by id alone and the zone argument is ignored.
            // Otherwise the SPSite is opened for the given zone, so URLs it builds use that zone's
            // alternate URL.
            if (SPAccessC.isHosted)
            {
                return new SPSite(new Guid(guid));
            }
            return new SPSite(new Guid(guid), CPZone);
        }


        /// <summary>
        /// gets this farm's diagnostic logging configuration - specifically the number of days to keep trace Logs (which is really what is of interest
        /// </summary>
        /// <returns>int</returns>
        public static int getDiagnosticLoggingConfig()
        {
            // Starts at -1, and that value is returned unchanged on any version other than SPV14,
            // so a caller comparing it with a day count gets false.
            int loggingMaxDaysKept = -1;

            if (VersionCompatible.VersionNumber == SPVersion.SPV14) // This is disabled for sp 2007  - doesnt work awful hard
            {
                // The diagnostics service is read with an empty name against the farm from
                // SPAccessC.GetFarm; only DaysToKeepLogs is taken from it.
                SPDiagnosticsService svc = new SPDiagnosticsService("", SPAccessC.GetFarm());
                loggingMaxDaysKept = svc.DaysToKeepLogs;
            }

            return loggingMaxDaysKept;
        }

        /// <summary>
        /// Check for diagnostic logging status - return true if the kept trace logs still reach back to the passed date
        /// </summary>
        /// <param name="startDate">DateTime</param>
        /// <returns>bool</returns>
        public static bool CheckForLogging(DateTime startDate)
        {
            // Example: a start date 10 days ago with logs kept 14 days gives 14 > 10, true; 20
            // days ago gives false. On versions other than SPV14 the config is -1, so any past
            // start date gives false.
            TimeSpan ts = DateTime.Now - startDate;
            return (getDiagnosticLoggingConfig() > ts.TotalDays);
        }


        /// <summary>
        /// Get The Sharepoint Config Database connection string
        /// </summary>
        /// <param name="spg">SPGlobalAdmin</param>
        /// <returns>string</returns>
        public static string getConfigConnection(SPGlobalAdmin spg)
        {
            // Scans every database service instance of the local farm, skipping any whose status
            // is not Online. It returns the connection string of the first database whose runtime
            // type matches the configuration database.
            foreach (SPDatabaseServiceInstance inst in SPFarm.Local.Services.GetValue<SPDatabaseService>().Instances)
            {
                if (inst.Status == SPObjectStatus.Online)
                {
                    foreach (SPDatabase db in inst.Databases)
                    {
                        // CompareTo returns 0 only on an exact, case-sensitive match of the full
                        // type name, so a subclass of that type would not be accepted.
                        if (db.GetType().ToString().CompareTo("Microsoft.SharePoint.Administration.SPConfigurationDatabase") == 0)
                        {
                            return db.DatabaseConnectionString;
                        }
                    }
                }
            }
            // An empty string, not null, means no online configuration database was found; the
            // callers in this class pass the result straight to OpenConnection.
            return "";
        }


        /// <summary>
        /// getsSSPIDs
        /// </summary>
        /// <param name="spg">SPGlobalAdmin</param>
        /// <returns>List of string</returns>
        public static List<string> getSSPIDs(SPGlobalAdmin spg)
        {
            // Returns an empty list without touching the database when isMossInstalled reports
            // false.
            if (!isMossInstalled()) return new List<string>();

            WebDataManager dbman = new WebDataManager();
            string connectionString = getConfigConnection(spg);
            // The connection is registered under the name "MAIN", which getSSPIDsInternal reads
            // from, so both sides must use the same name.
            dbman.OpenConnection("MAIN", connectionString);
            List<string> sspIds = getSSPIDsInternal(dbman);
            dbman.CloseAll();
            return sspIds;
        }

        /// <summary>
        /// getSSPIDsInternal
        /// </summary>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>List of string</returns>
        public static List<string> getSSPIDsInternal(WebDataManager dbman)
        {
            List<string> list = new List<string>();
            // Expects dbman to already hold an open "MAIN" connection. GET_SSP is looked up by
            // name among the stored SQL statements, and each row's ID column becomes one string,
            // in reader order, with duplicates kept.
            CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "GET_SSP");
            while (dr.Read())
            {
                list.Add(dr["ID"].ToString());
            }
            dr.Close();
            return list;
        }

        /// <summary>
        /// ServiceDisplayable
        /// </summary>
        /// <param name="srv">content object</param>
        /// <returns>int</returns>
        public static int ServiceDisplayable(object srv)
        {
            // Compares the object's full runtime type name with DisplayServices by position and
            // returns the first matching index, or -1. Both arrays have nine entries in matching
            // order, so the index also selects the page in URLServices.
            for (int i = 0; i < DisplayServices.Length; i++)
            {
                if (srv.GetType().ToString() == DisplayServices[i])
                {
                    return i;
                }
            }
            return -1;
        }


        [Obsolete("Use GetCPFarmId() instead")]
        public static Guid getFarmGuid()
        {
            return SPAccessC.GetFarmId();
        }

        /// <summary>
        /// GetCPFarmId reads Id from the farm object given by SPAccessC.GetCPFarm, whereas the
        /// obsolete getFarmGuid asks SPAccessC.GetFarmId directly.
        /// </summary>
        public static Guid GetCPFarmId()
        {
            return SPAccessC.GetCPFarm().Id;
        }

        public static IxcCPFarm GetCPFarm()
        {
            return SPAccessC.GetCPFarm();
        }

        public static string GetControlPointSiteUrl()
        {
            return SPAccessC.GetControlPointSiteUrl();
        }

        public static bool IsHomeFarm(xcFarm farm)
        {
            // The farm is matched by its FARMGUID converted to text.
            return SPAccessC.IsHomeFarm(farm.FARMGUID.ToString());
        }

        public static Dictionary<string, string> GetAllSSPConnectionStrings()
        {
            // Before SPV14, a server where isMossInstalled reports false gets an empty dictionary
            // at once, and nothing is cached for it.
            if (VersionCompatible.VersionNumber < SPVersion.SPV14 && !isMossInstalled())
            {
                return new Dictionary<string, string>();
            }
            Dictionary<string, string> hshSSPConnections = null;
            // The cache is read and written only inside a web request; outside an HttpContext
            // every call rebuilds the dictionary from scratch.
            if (HttpContext.Current != null)
            {
                hshSSPConnections = (Dictionary<string, string>)xcCache.getStoredCacheObject("allSSPConnections", false);
            }

            if (hshSSPConnections != null) return hshSSPConnections;
            
            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
            {
                // From SPV14 on, the whole id-to-connection map is built by VersionCompatible.
                hshSSPConnections = VersionCompatible.getAllSSPConnectionStrings();
            }
            else
            {
                SPGlobalAdmin spg = new SPGlobalAdmin();
                WebDataManager dbman = new WebDataManager();

                // Outside a web request the data manager's DefaultPath is set from
                // SPAccessC.GetAppDataPath before any connection is opened.
                if (HttpContext.Current == null)
                {
                    dbman.DefaultPath = SPAccessC.GetAppDataPath();
                }
                // The configuration database reads run under xcSecurity.RunWithElevatedPrivileges.
                // The dictionary is created inside the delegate and gets one entry per id returned
                // by GET_SSP.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dbman.OpenConnection("MAIN", getConfigConnection(spg));
                    List<string> sspIds = getSSPIDsInternal(dbman);
                    hshSSPConnections = new Dictionary<string, string>();
                    for (int i = 0; i < sspIds.Count; i++)
                    {
                        // An SSP whose database cannot be resolved maps to an empty string rather
                        // than being left out, so every id read from GET_SSP appears as a key.
                        string connectionString = getSSPConnectionString(sspIds[i], dbman);
                        if (connectionString == null)
                        {
                            connectionString = "";
                        }
                        hshSSPConnections.Add(sspIds[i], connectionString);
                    }
                    dbman.CloseAll();
                });

                spg.Dispose();
                // When the GlobalSSP app setting is non-empty, its value is added under the key
                // "-1" next to the real SSP ids.
                if (CoreCommon.getAppSettings("GlobalSSP") != "")
                {
                    hshSSPConnections.Add("-1", CoreCommon.getAppSettings("GlobalSSP"));
                }
            }
            if (HttpContext.Current != null)
            {
                // Stored with the application timeout, so later calls inside web requests get the
                // same dictionary instance back from the cache.
                xcCache.StoreCacheObject(hshSSPConnections, "allSSPConnections", Common.GetApplicationTimeout());
            }
            return hshSSPConnections;
        }

        public static Dictionary<string, string> GetAllSSPConnectionStrings(bool loggingOnly)
        {
            // Before SPV14 the loggingOnly flag plays no part, and the cached id-to-connection map
            // from the other overload is returned.
            if (VersionCompatible.VersionNumber < SPVersion.SPV14)
            {
                return GetAllSSPConnectionStrings();
            }

            var sspConnections = new Dictionary<string, string>();
            var existingConnections = new List<string>();
            bool isLoggingConnection = false;
            // Takes one connection per web application, resolved through its first site
            // collection; web applications without sites are skipped.
            foreach (var wa in SPWebService.ContentService.WebApplications)
            {
                if (wa.Sites == null || wa.Sites.Count <= 0) continue;
                string connection = null;
                try
                {
                    // Sites[0] opens a new SPSite, which the using block disposes. Any failure
                    // while resolving is swallowed and leaves connection null.
                    using (var site = wa.Sites[0])
                    {
                        connection = GetSSPConnectionString(site, loggingOnly, out isLoggingConnection);
                    }
                }
                catch
                {
                }

                // Null, empty, duplicate and prefix-overlapping connections fail the uniqueness
                // test and are dropped, so each distinct database is listed once.
                if (!isConnectionStringUnique(existingConnections, connection)) continue;
                if (loggingOnly)
                {
                    // With loggingOnly every kept entry is flagged as a logging connection.
                    isLoggingConnection = true;
                }
                if (string.IsNullOrEmpty(connection)) continue;
                // The key is Common.xcBool2Int of the logging flag written directly before the web
                // application id. The lowercased connection is remembered for the next uniqueness
                // check.
                sspConnections.Add(Common.xcBool2Int(isLoggingConnection) + wa.Id.ToString(), connection);
                existingConnections.Add(connection.ToLower());
            }
            return sspConnections;
        }

        /// <summary>
        /// Returns false for a null list or an empty key, so a missing connection counts as not
        /// unique and the caller skips it.
        /// </summary>
        private static bool isConnectionStringUnique(List<string> list, string key)
        {
            if (list == null || string.IsNullOrEmpty(key)) return false;
            // The exact lowercase match is tested before trimming; the loop below repeats the
            // comparison on the trimmed form.
            if (list.Contains(key.ToLower())) return false;

            key = key.Trim().ToLower();

            // Two strings count as the same when the shorter is a prefix of the longer. Example:
            // stored "server=a;database=b" (19 characters) and key "Server=A;Database=B;Timeout=5"
            // lowercase to a 29-character key whose first 19 characters equal the stored value, so
            // false is returned.
            var keyLen = key.Length;
            foreach (var value in list)
            {
                var valueLen = value.Length;
                if (keyLen > valueLen)
                {
                    if (value == key.Substring(0, valueLen))
                        return false;
                }
                else if (keyLen < valueLen)
                {
                    if (key == value.Substring(0, keyLen))
                        return false;
                }
                else if (value == key)
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetSSPConnectionString(SPSite spsite, bool loggingOnly, out bool isLoggingConnection)
        {
            // isLoggingConnection starts false and becomes true only on the loggingOnly path or
            // when getAnalyticsConnection sets it.
            isLoggingConnection = false;
            string connection = null;
            // Returns null, not an empty string, in two cases: before SPV14 when isMossInstalled
            // is false, or when the RestrictActivity setting is true. Every later exit turns null
            // into "".
            if ((VersionCompatible.VersionNumber < SPVersion.SPV14 && !isMossInstalled()) || SNames.IsTrue("RestrictActivity"))
            {
                return connection;
            }

            var waGuid = spsite.WebApplication.Id;
            var waid = waGuid.ToString();
            // Results are cached per web application id under "hshSSPConnections" with a timeout
            // value of 300. A new empty dictionary is stored first and then filled in place, so
            // entries added below reach later calls through the same cached instance.
            var hshSSPConnections = (Dictionary<Guid, AnalyticsConnection>)xcCache.getStoredCacheObject("hshSSPConnections", false);
            if (hshSSPConnections == null)
            {
                hshSSPConnections = new Dictionary<Guid, AnalyticsConnection>();
                xcCache.StoreCacheObject(hshSSPConnections, "hshSSPConnections", 300);
                LoggingUtil.WriteTrace(TraceLevel.Info, "GetSSPConnectionString: initializing the dictionary", SPAccessSwitch);
            }
            AnalyticsConnection analyticsConnection = null;

            bool bFound = false;
            // A cached entry short-circuits all database work, even when its strings are empty.
            if (hshSSPConnections.ContainsKey(waGuid))
            {
                analyticsConnection = hshSSPConnections[waGuid];
                bFound = true;
                LoggingUtil.WriteTrace(TraceLevel.Info, "Site : " + spsite.Url + " connection found:" + HideConnectionPassword(Common.xc2string(analyticsConnection.sAnalyticsConnectionString)) + ":" + HideConnectionPassword(Common.xc2string(analyticsConnection.sLoggingConnectionString)), SPAccessSwitch);
            }
            else
            {
                if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                {
                    // From SPV14 on, VersionCompatible builds the AnalyticsConnection. A null
                    // result is cached too and leads to the warning branch further down.
                    analyticsConnection = VersionCompatible.GetSSPConnectionString(spsite);
                }
                else
                {
                    analyticsConnection = new AnalyticsConnection();
                    analyticsConnection.WAPGUID = spsite.WebApplication.Id;
                    
                    // A web application listed in the GlobalSSPWAPs setting takes the GlobalSSP
                    // connection and skips the configuration database entirely.
                    bFound = GetGlobalProviderConnection(ref connection, waid, "GlobalSSP", "GlobalSSPWAPs");
                    if (!bFound)
                    {

                        SPGlobalAdmin spg = new SPGlobalAdmin();
                        WebDataManager dbman = new WebDataManager();
                        dbman.OpenConnection("MAIN", getConfigConnection(spg));
                        // All SSP ids are read first, so one combined query can cover every SSP.
                        List<string> sspIds = getSSPIDsInternal(dbman);

                        //now the query is parameterized, and since we cannot replace a parameter with a sql expression, we replace the value directly
                        string selectAllSspWebApps = dbman.getSQL("SQL", "GET_SSP_APPS"); 
                        // The statement is repeated once per SSP, with @SSPGUID replaced, and the
                        // copies are joined by " UNION "; the extra 10 characters per copy leave
                        // room for those separators. Guid.TryParse lets only well-formed GUID text
                        // into the SQL, because the value is written into the text.
                        StringBuilder sbSelectAllSspWebApps = new StringBuilder((selectAllSspWebApps.Length + 10) * sspIds.Count);
                        for (int i = 0; i < sspIds.Count; i++)
                        {
                            Guid sspGuid;
                            if (!Guid.TryParse(sspIds[i], out sspGuid)) continue;
                            if (sbSelectAllSspWebApps.Length > 0) sbSelectAllSspWebApps.Append(" UNION ");
                            sbSelectAllSspWebApps.Append(selectAllSspWebApps.Replace("@SSPGUID", sspGuid.ToString()));
                        }

                        // With no valid SSP ids nothing is queried and connection stays null,
                        // which becomes an empty logging connection below.
                        if (sbSelectAllSspWebApps.Length > 0)
                        {
                            CPSqlDataReader dr = dbman.GetDatareader("MAIN", sbSelectAllSspWebApps.ToString());
                            String sspId = null;
                            // Reading stops at the first row whose Id text equals the web
                            // application id; that row's GUIDNUM names its SSP.
                            while (!bFound && dr.Read())
                            {
                                if (dr["Id"].ToString() == waid)
                                {
                                    sspId = dr["GUIDNUM"].ToString();
                                    bFound = true;
                                }
                            }
                            dr.Close();
                            if (bFound)
                            {
                                connection = getSSPConnectionString(sspId, dbman);
                            }
                            else
                            {
                                // A web application not tied to any SSP falls back to the farm's
                                // default SSP id from getDefaultSSPGuid.
                                connection = getSSPConnectionString(getDefaultSSPGuid(dbman), dbman);
                            }
                            dbman.CloseAll();
                        }
                        spg.Dispose();
                    }


                    if (connection == null)
                    {
                        connection = "";
                    }

                    // Only the logging connection is filled on this path; the analytics connection
                    // string keeps whatever value AnalyticsConnection starts with.
                    analyticsConnection.sLoggingConnectionString = connection;
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Site : " + spsite.Url + " connection found anew:" + HideConnectionPassword(Common.xc2string(analyticsConnection.sAnalyticsConnectionString)) + ":" + HideConnectionPassword(Common.xc2string(analyticsConnection.sLoggingConnectionString)), SPAccessSwitch);
                }
                // Found and not-found results are both cached, so a failed lookup is not repeated
                // while the cache entry lives.
                hshSSPConnections[waGuid] = analyticsConnection;
            }

            if (analyticsConnection != null)
            {
                // loggingOnly returns the logging string and reports it as a logging connection.
                // Otherwise getAnalyticsConnection chooses the string and sets the flag.
                if (loggingOnly)
                {
                    connection = analyticsConnection.sLoggingConnectionString;
                    isLoggingConnection = true;
                }
                else
                {
                    connection = analyticsConnection.getAnalyticsConnection(out isLoggingConnection);
                }
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Site : " + spsite.Url + " connection is not found:", SPAccessSwitch);
            }

            if (connection == null)
            {
                connection = "";
            }
            LoggingUtil.WriteTrace(TraceLevel.Info, "Site : " + spsite.Url + " connection is returning:" + HideConnectionPassword(connection), SPAccessSwitch);
            return connection;
        }


        /// <summary>
        /// Returns true and overwrites sConnString only when both app settings are non-empty and
        /// the comma-separated list holds the web application id. Ids compare without case, but
        /// entries are not trimmed, so in "idA, idB" the entry " idB" never equals "idB". On false,
        /// sConnString keeps its previous value.
        /// </summary>
        public static bool GetGlobalProviderConnection(ref string sConnString, string sWebAppId, string ConnectionSettingName, string WAPListName)
        {
            bool bFound = false;
            string sSSPDemo = CoreCommon.getAppSettings(ConnectionSettingName);
            string sTheWAPList = CoreCommon.getAppSettings(WAPListName);

            if (sSSPDemo != "" && sTheWAPList != "")
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "Global SSP found:" + HideConnectionPassword(sSSPDemo) + ", WAPS:" + sTheWAPList, SPAccessSwitch);
                List<string> saWapGuids = new List<string>(sTheWAPList.Split(','));
                foreach (string sGuid in saWapGuids)
                {
                    if (sGuid.ToLower() == sWebAppId.ToLower())
                    {
                        bFound = true;
                        sConnString = sSSPDemo;
                        LoggingUtil.WriteTrace(TraceLevel.Info, "Global ConnectionString found:" + HideConnectionPassword(sConnString), SPAccessSwitch);
                    }
                }
            }

            return bFound;
        }

        /// <summary>
        /// Returns the connection string with any password hidden, for tracing
        /// </summary>
        /// <param name="connection">connection string</param>
        /// <returns>string</returns>
        private static string HideConnectionPassword(string connection)
        {
            // Null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(connection)) return connection;
            try
            {
                // SqlConnectionStringBuilder parses the string, replaces any Password with
                // asterisks and rebuilds it, which can also change key spelling and spacing. If
                // the text cannot be parsed, the whole value is replaced by asterisks.
                var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connection);
                if (!string.IsNullOrEmpty(builder.Password)) builder.Password = "*****";
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "*****";
            }
        }

        /// <summary>
        /// getSSPConnectionString
        /// </summary>
        /// <param name="guid">guid for ssp</param>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>Returns null if not found</returns>
        private static string getSSPConnectionString(string guid, WebDataManager dbman)
        {
            // Returns null when the SSP has no properties row, no m_SharedServiceDatabase field,
            // or no farm database object under that id.
            string connectionString = null;

            LoggingUtil.WriteTrace(TraceLevel.Info, "Starting getting SSP connection in SSPConnection1 for SSPGuid:" + guid, SPAccessSwitch);
            XmlDocument doc = getXMLProps(guid, dbman);
            if (doc != null)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "Starting getting SSP connection in SSPConnection1- parsing XMLDOC", SPAccessSwitch);
                string sDBGuid = null;

                // The SSP's stored properties are XML built of fld elements. The text of the field
                // named m_SharedServiceDatabase is the id of its database object in the farm.
                XmlNode node = doc.SelectSingleNode("//fld[@name='m_SharedServiceDatabase']");
                if (node != null && node.FirstChild != null)
                {
                    sDBGuid = node.FirstChild.Value;
                }

                if (sDBGuid != null)
                {
                    // GetObject looks the id up among the farm's objects, and the result is cast
                    // to SPDatabase to reach its connection string.
                    SPDatabase sspDB = (SPDatabase)SPAccessC.GetFarm().GetObject(new Guid(sDBGuid));
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Getting SSP database by guid:" + sDBGuid, SPAccessSwitch);
                    if (sspDB != null)
                    {
                        connectionString = sspDB.DatabaseConnectionString;
                        LoggingUtil.WriteTrace(TraceLevel.Info, "SSP connection found:" + HideConnectionPassword(connectionString), SPAccessSwitch);
                    }
                }
            }
            return connectionString;
        }

        /// <summary>
        /// getSSPAdminAppURL
        /// </summary>
        /// <param name="spg">SPGlobalAdmin</param>
        /// <param name="sUser">sUser</param>
        /// <returns>string</returns>
        public static string getSSPAdminAppURL(string guid, SPGlobalAdmin spg, string sUser)
        {
            // Opens its own "MAIN" connection to the configuration database and closes it in the
            // finally block, so callers need not open one first.
            WebDataManager dbman = new WebDataManager();
            string url = "";

            dbman.OpenConnection("MAIN", getConfigConnection(spg));
            try
            {
                XmlDocument doc = getXMLProps(guid, dbman);
                string siteGuid = null;

                // The administration site id is read from the sFld element (not fld) named
                // m_AdministrationSiteId. A missing document or element leaves the URL empty.
                XmlNode node = doc == null ? null : doc.SelectSingleNode("//sFld[@name='m_AdministrationSiteId']");
                if (node != null && node.FirstChild != null) siteGuid = node.FirstChild.Value;

                if (siteGuid != null)
                {
                    try
                    {
                        using (SPSite spsite = new SPSite(new Guid(siteGuid)))
                        {
                            // The URL is returned only when sUser has Open permission on the
                            // administration site's root web; otherwise the empty string stays.
                            if ((spsite.RootWeb.DoesUserHavePermissions(sUser, Microsoft.SharePoint.SPBasePermissions.Open)))
                            {
                                // Uses the first alternate URL of the site's web application, not
                                // the URL of the administration site itself.
                                url = spsite.WebApplication.AlternateUrls[0].Uri.AbsoluteUri.ToString();
                            }
                        }
                    }
                    catch
                    {
                        // A malformed GUID or a site that cannot be opened is only traced, and the
                        // method still returns an empty string.
                        LoggingUtil.WriteTrace(TraceLevel.Info, "Site Id for SSP is not valid -" + siteGuid, SPAccessSwitch);
                    }
                }
            }
            finally
            {
                dbman.CloseAll();
            }
            return url;
        }

        /// <summary>
        /// getDefaultSSPGuid
        /// </summary>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>string</returns>
        public static string getDefaultSSPGuid(WebDataManager dbman)
        {
            // The default SSP id is cached under "DefaultSSPGuid". An empty string is cached when
            // none is found, so later calls return "" from the cache instead of querying again.
            string ssp = (string)xcCache.getStoredCacheObject("DefaultSSPGuid", false);
                if (ssp != null)  return ssp; 

            // Only the first row returned by GET_ServerFarm is read, and only its Properties XML.
            CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "GET_ServerFarm");
            string propertiesText = null;
            if (dr.Read())
            {
                propertiesText = dr["Properties"].ToString();
            }
            dr.Close();
            if (propertiesText != null)
            {
                XmlDocument doc = new XmlDocument();
                // XmlResolver is set to null so the properties XML is parsed without fetching any
                // external resources.
                doc.XmlResolver = null;
                doc.LoadXml(propertiesText);
                // Every fld element is visited, and a later m_DefaultSharedResourceProvider
                // overwrites an earlier one, so the last match wins.
                foreach (XmlNode n in doc.GetElementsByTagName("fld"))
                {
                    if (n.Attributes["name"] != null && n.Attributes["name"].Value == "m_DefaultSharedResourceProvider")
                        ssp =  n.FirstChild.Value;
                }
            }

            if (ssp == null) ssp = "";
            xcCache.StoreCacheObject(ssp, "DefaultSSPGuid", Common.GetApplicationTimeout());
            return ssp;
        }

        /// <summary>
        /// isConnectionWA
        /// </summary>
        /// <param name="sConnectionString">string</param>
        /// <returns>bool</returns>
        public static bool isConnectionWA(string sConnectionString)
        {
            // Case-insensitive substring test. Example: "Data Source=x;Initial
            // Catalog=WebAnalyticsDB" contains "webanalytics", so it returns true.
            return sConnectionString.ToLower().IndexOf("webanalytics") >= 0;
        }

        /// <summary>
        /// getXMLProps
        /// </summary>
        /// <param name="guid">guid</param>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>returns XmlDocument</returns>
        private static XmlDocument getXMLProps(string guid, WebDataManager dbman)
        {
            // Returns null when no properties row exists; malformed XML makes LoadXml throw an
            // XmlException back to the caller.
            string xmlText = getPropertiesByGuid(dbman, guid);
            if (xmlText == null) return null;
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
                xml.LoadXml(xmlText);
            return xml;
        }


        /// <summary>
        /// getPropertiesByGuid
        /// </summary>
        public static string getPropertiesByGuid(WebDataManager dbman, string sGuid)
        {
            string propertiesText = null;

            // The id goes in as the @OBJECTID parameter of GET_PROPS_BY_GUID. Only the first row's
            // Properties column is read, and the result is null when no row exists.
            Dictionary<string, object> DicParams = new Dictionary<string, object>();
            DicParams.Add("@OBJECTID", sGuid);
            CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "GET_PROPS_BY_GUID",DicParams);
            if (dr.Read())
            {
                propertiesText = dr["Properties"].ToString();
            }
            dbman.WriteEndTime();
            dr.Close();
            return propertiesText;
        }


        /// <summary>
        /// OpenContenDatabase
        /// </summary>
        /// <param name="ConnName">string</param>
        /// <param name="spsite">SPSite</param>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>bool</returns>
        public static bool OpenContenDatabase(string ConnName, SPSite spsite, WebDataManager dbman)
        {   
            // Reuses a connection already registered under ConnName; otherwise opens one to the
            // site's content database. Either way it returns true.
            if (dbman.GetConnection(ConnName, false))
            {
                return true;
            }
            else
            {
                dbman.OpenConnection(ConnName, spsite.ContentDatabase.DatabaseConnectionString);
                return true;
            }
        }

        public static System.Data.DataTable GetSizeInfoFromDb(Microsoft.SharePoint.SPWeb spweb, Belvovan.Lib.WebDataManager dbman, string filename, string sqlName)
        {
            // Keeps the TOP clause and the default MaxFiles value of "1000".
            return GetSizeInfoFromDb(spweb, dbman, filename, sqlName, false);
        }
        /// <summary>
        /// GetSizeInfoFromDb
        /// </summary>
        /// <param name="spweb">SPWeb</param>
        /// <param name="dbman">WebDataManager</param>
        /// <returns>DataTable</returns>
        public static System.Data.DataTable GetSizeInfoFromDb(Microsoft.SharePoint.SPWeb spweb, Belvovan.Lib.WebDataManager dbman, string filename, string sqlName, bool removeTop100, string MaxFiles = "1000")
        {
            // Works on a connection named "CONTENTINFO". bWasOpen records whether the caller
            // already had it open, so the finally block closes it only when this call opened it.
            string sContDBConn = "CONTENTINFO";

            bool bWasOpen = dbman.GetConnection(sContDBConn, false);
            bool bIsOpen = bWasOpen;
            if (!bWasOpen)
            {
                bIsOpen = OpenContenDatabase(sContDBConn, spweb.Site, dbman);
            }

            DataTable WebSizes = null;
            if (bIsOpen)
            {
                Dictionary<string, object> DicParams = new Dictionary<string, object>();
                // These two lines should do NOT require an INT or Float Type
                // Because the queries uses them within a LEFT() or SUBSTRING() which take string\int literals
                DicParams.Add("@SiteId", spweb.Site.ID.ToString());
                DicParams.Add("@WebId", spweb.ID.ToString());
                // MaxFiles is parsed with Int32.Parse, so text that is not a number, such as
                // "all", throws a FormatException.
                DicParams.Add("@MaxFiles", Int32.Parse(MaxFiles));

                try
                {
                    string sSQL = dbman.getSQL(filename,sqlName);
                    if (removeTop100)
                    {
                        // With removeTop100, the text "TOP (@MaxRows)" is cut from the SQL so the
                        // query is not row-limited. The text must match exactly, spacing included,
                        // or nothing is removed.
                        sSQL = sSQL.Replace("TOP (@MaxRows)", "");
                    }

                    // The result table is named "SIZEINFO" and is filled using the parameter
                    // dictionary built above.
                    WebSizes = dbman.GetDataTable("SIZEINFO", sContDBConn, sSQL, DicParams, true);
                }
                finally
                {
                    if (!bWasOpen)
                        dbman.CloseConnection(sContDBConn);
                }
            }

            return WebSizes;
        }

        /// <summary>
        /// GetSizeInfo
        /// </summary>
        /// <param name="spweb">SPWeb</param>
        /// <returns>DataTable</returns>
        public static System.Data.DataTable GetSizeInfo(Microsoft.SharePoint.SPWeb spweb)
        {
            // An empty AdditionalUrl makes the other overload use the web's URL relative to its
            // site collection.
            return GetSizeInfo(spweb, "");
        }

        public static System.Data.DataTable GetSizeInfo(Microsoft.SharePoint.SPWeb spweb, string AdditionalUrl)
        {
            Microsoft.SharePoint.SPSite site = spweb.Site;

            //note if and when GetStorageMetrics becomes public we should remove this reflection code and use the method directly. until then we use reflection during normal operations only if we know we dare use GetStorageMetrics.
            //if we are here we know we need to calculate storage in order to do the gui displays so lets take care of it right now. no more caching for getstorage later.

            // if this is sharepoint2013 the method "GetStorageMetrics" exists on SPSite as internal method
            Type siteType = typeof(Microsoft.SharePoint.SPSite);

            try
            {
                // GetStorageMetrics is a non-public instance method of SPSite that can only be
                // reached by reflection. When it does not exist, null is returned at once.
                System.Reflection.MethodInfo method = siteType.GetMethod("GetStorageMetrics", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                if (method == null)
                    return null;


                List<object> args = new List<object>();
                // The argument order must match the internal signature; a mismatch makes Invoke
                // throw, which the catch below turns into a null result.
                args.Add(string.IsNullOrEmpty(AdditionalUrl) ? SiteActions.GetDestRelativeUrl(spweb.Url, site.ServerRelativeUrl) : AdditionalUrl); //webRelativeUrl
                args.Add(null);            // smSettings
                args.Add(true);            // calculateFullSizeInformation

                // The table holds one row per child, with the type name as text, the URL as text,
                // the id as a Guid and the total size as a long.
                System.Data.DataTable dt = new System.Data.DataTable("Metrics");
                dt.Columns.Add("Type", typeof(String));
                dt.Columns.Add("URL", typeof(String));
                dt.Columns.Add("Id", typeof(Guid));
                dt.Columns.Add("TotalSize", typeof(long));

                object metrics = method.Invoke(site, args.ToArray());

                // Get the Metrics.Children property
                PropertyInfo propInfo = GetObjectProperty(metrics, "Children");
                if (propInfo == null)
                    return null;

                System.Reflection.PropertyInfo typePropInfo = null;
                System.Reflection.PropertyInfo urlPropInfo = null;
                System.Reflection.PropertyInfo propIdPropInfo = null;
                System.Reflection.PropertyInfo sizePropinfo = null;

                // Get the actual children collection
                object childrenCollection = propInfo.GetValue(metrics, null);
                if (childrenCollection != null)
                {
                    // Get the Count property
                    PropertyInfo cntPropInfo = GetObjectProperty(childrenCollection, "Count");
                    // Get the indexer
                    PropertyInfo indexPropInfo = GetObjectProperty(childrenCollection, "Item");
                    if (cntPropInfo != null)
                    {
                        object objVal = cntPropInfo.GetValue(childrenCollection, null);
                        if (objVal != null)
                        {
                            // Count is read as an object and parsed from its text, and Item is
                            // used as an indexer with the position as its only argument.
                            int cnt = int.Parse(objVal.ToString());
                            object[] indexerArgs = new object[1];
                            for (int i = 0; i < cnt; i++)
                            {
                                indexerArgs[0] = i;
                                object child = indexPropInfo.GetValue(childrenCollection, indexerArgs);
                                if (child != null)
                                {
                                    System.Data.DataRow row = dt.NewRow();
                                    // Property lookups are made once, on the first child, and
                                    // reused for every later child, which assumes all children
                                    // share one runtime type.
                                    if (i == 0)
                                    {
                                        typePropInfo = GetObjectProperty(child, "Type");
                                        urlPropInfo = GetObjectProperty(child, "Url");
                                        propIdPropInfo = GetObjectProperty(child, "Id");
                                        sizePropinfo = GetObjectProperty(child, "TotalSize");
                                    }
                                    row["Type"] = typePropInfo.GetValue(child, null).ToString();
                                    row["URL"] = urlPropInfo.GetValue(child, null).ToString();
                                    row["Id"] = (Guid)propIdPropInfo.GetValue(child, null);
                                    long? size = (long?)sizePropinfo.GetValue(child, null);
                                    // A null TotalSize is stored as 0.
                                    row["TotalSize"] = size ?? 0;
                                    dt.Rows.Add(row);
                                }
                            }
                            // The filled table is returned even when it has no rows, e.g. when
                            // Children reports a Count of 0.
                            return dt;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Null is returned when Children or Count is missing, or when any reflection step
            // throws; the exception is discarded without tracing.
            return null;
        }

        public static bool CanCalculateStorage(SPSite site)
        {
            // The GetStorageDirect setting forces false. Otherwise the answer is whether the
            // site's type has the internal GetStorageMetrics method, recomputed on every call.
            if (SNames.IsThisSetting("GetStorageDirect", "true")) 
                canCalculateStorage = false;
            else
                canCalculateStorage = IsGetStorageMetricsAvailableOnsite(site);

            return (bool) canCalculateStorage;
        }

        public static bool IsGetStorageMetricsAvailableOnsite(SPSite site)
        {
            bool isAvailable = false;
            // Any reflection exception counts as the method not being available.
            try
            {
                isAvailable = site.GetType().GetMethod("GetStorageMetrics", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null;
            }
            catch 
            {
                isAvailable = false;
            }

            return isAvailable;
        }

        public static PropertyInfo GetObjectProperty(object obj, string PropertyName)
        {
            // Looks up an instance property by name on the object's runtime type, public or not.
            // It returns null when absent and throws when obj is null.
            return obj.GetType().GetProperty(PropertyName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// The farm node ends every parent chain built by getParentsList.
        /// </summary>
        public static PTTreeNode getFarmNode()
        {
            return quaveRex.Logic.CommonProcessing.CommonC.getFarmNode();
        }


        public static PTTreeNode GetSelectionNode(string type, string guid, string siteguid = null, object o = null)
        {
            return SelectionCommon.GetNodeFromObject(type, guid, siteguid, o);
        }


        public static SPFolder getParentFolder(SPListItem itemToFind, SPFolder folder)
        {
            // Depth-first search. It lists the folder's direct contents, at most GetQueryLimit
            // rows per level, and returns this folder when the item's ID is among them. Otherwise
            // it descends into each subfolder in order and returns the first non-null result, or
            // null if the item is never found.
            SPQuery sweQuery = new SPQuery();

            sweQuery.Folder = folder;
            sweQuery.RowLimit = CoreSPCompatible.GetQueryLimit();
            foreach (SPListItem item in itemToFind.ParentList.GetItems(sweQuery))
            {
                if (item.ID == itemToFind.ID)
                {
                    return folder;
                }
                else
                {
                    if (item.Folder != null)
                    {
                        SPFolder result = getParentFolder(itemToFind, item.Folder);
                        if (result != null)
                            return result;
                    }
                }
            }
            return null;
        }

        [Obsolete("This function is deprecated. Please use GetFolderPath in CPDocument class")]
        public static string getParentFolderPath(SPListItem itemToFind, SPFolder folder, string path)
        {
            // folder and path are not used; SPAccessC.getParentFolderPath works from the item
            // alone.
            return SPAccessC.getParentFolderPath(itemToFind);
        }
        public static List<PTTreeNode> getParentsList(PTTreeNode nd, HttpContext context)
        {
            return getParentsList(nd, null, context);
        }
        public static List<PTTreeNode> getParentsList(PTTreeNode nd, SPSite parentSiteIn, HttpContext context)
        {
            // parentSite tracks the site collection reached along the way. It is disposed at the
            // end only when the caller passed none, so a site handed in by the caller stays open.
            SPSite parentSite = parentSiteIn;
            List<PTTreeNode> list = new List<PTTreeNode>();
            // A farm node has no parents, which ends the recursion with an empty list.
            if (nd.type == "FARM") return list;
            string lookupGuid = nd.guid.ToString();
            string additionalId = nd.GroupId.ToString();
            // Groups, lists and libraries are looked up through their web, with WEBGUID as the
            // lookup id. The extra id is the node's own guid for lists and libraries, or GroupId
            // for groups.
            if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
            {
                lookupGuid = nd.WEBGUID.ToString();
                if (nd.type != "GROUP")
                {
                    additionalId = nd.guid.ToString();
                }
            }

            // When the object cannot be resolved the list stays empty, so the chain stops at this
            // node.
            Object o = SPAccessC.getObjectByTypeGuid(nd.type, lookupGuid, nd.SITEGUID.ToString(), additionalId, parentSite, nd.FARMGUID.ToString());
            if (o != null)
            {
                PTTreeNode parent=null;

                // The parent lookups and the recursion all run under elevated privileges, and the
                // list is filled from inside the delegate.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {

                    // A web application's parent is the farm node, which is added directly with no
                    // further recursion.
                    if (nd.type == "WAP")
                    {
                        list.Add(getFarmNode());
                    }
                    else if (nd.type == "SITE")
                    {
                        SPSite site = o as SPSite;
                        // A site collection's parent is its web application; the SPSite from the
                        // lookup is disposed once the parent node is built.
                        parent = GetSelectionNode("WAP", ((SPSite)o).WebApplication.Id.ToString(), "", site.WebApplication);
                        site.Dispose();
                    }
                    else if (nd.type == "WEB")
                    {
                        SPWeb web = o as SPWeb;
                        parentSite = web.Site;
                        // A root web's parent is its site collection, and the node's own name is
                        // rewritten by GetRootSiteName. Any other web points to its parent web.
                        if (web.IsRootWeb)
                        {
                            parent = GetSelectionNode("SITE", web.Site.ID.ToString(), "", web.Site);
                            nd.name = galsaRio.Reports.ReportsCommon.GetRootSiteName(nd.name);
                        }
                        else
                        {
                            parent = GetSelectionNode("WEB", web.ParentWeb.ID.ToString(), web.ParentWeb.Site.ID.ToString(), web.ParentWeb);
                            if (parentSite == null) parentSite = web.Site;
                        }
                        web.Dispose();
                    }

                    else if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
                    {
                        SPWeb spweb=null;

                        if (nd.type == "GROUP")
                        {
                            spweb = (o as SPGroup).ParentWeb;
                        }
                        else
                        {
                            spweb = (o as SPList).ParentWeb;
                        }
                        // Group, list and library nodes point to their parent web, and that web's
                        // site becomes parentSite for the recursive call.
                        parent = GetSelectionNode("WEB", spweb.ID.ToString(),spweb.Site.ID.ToString(), spweb);
                        parentSite = spweb.Site;
                        spweb.Dispose();
                    }

                    if (parent != null)
                    {
                        // A parent built here may have no image yet, so one is chosen from its
                        // type using the request context.
                        if (parent.image == null) //Image is not set, as we do not call getTheTreeNodeLazy for farm
                            parent.image = Common.getImagebyType(parent.type, context);
                        list.Add(parent);
                        // Parents are added nearest first. For a list in a subweb the result is:
                        // the subweb, the root web, the site collection, the web application, then
                        // the farm.
                        list.AddRange(getParentsList(parent, parentSite, context));
                    }

                    if (parentSiteIn == null && parentSite != null) parentSite.Dispose();
                });
            }
            return list;
        }

        [Obsolete("call getParentsList overload with Http Context")]
        public static List<PTTreeNode> getParentsList(PTTreeNode nd)
        {
            // Obsolete variant without an HTTP context. It passes a null site to the lookup, picks
            // images without a context and recurses through itself.
            SPSite parentSiteIn = null;
            SPSite parentSite = null;
            List<PTTreeNode> list = new List<PTTreeNode>();
            if (nd.type == "FARM") return list;
            string lookupGuid = nd.guid.ToString();
            string additionalId = nd.GroupId.ToString();
            if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
            {
                lookupGuid = nd.WEBGUID.ToString();
                if (nd.type != "GROUP")
                {
                    additionalId = nd.guid.ToString();
                }
            }

            Object o = SPAccessC.getObjectByTypeGuid(nd.type, lookupGuid, nd.SITEGUID.ToString(), additionalId, null, nd.FARMGUID.ToString());
            if (o != null)
            {
                PTTreeNode parent=null;

                xcSecurity.RunWithElevatedPrivileges(delegate()
                {

                    if (nd.type == "WAP")
                    {
                        list.Add(getFarmNode());
                    }
                    else if (nd.type == "SITE")
                    {
                        SPSite site = o as SPSite;
                        parent = GetSelectionNode("WAP", ((SPSite)o).WebApplication.Id.ToString(), "", site.WebApplication);
                        site.Dispose();
                    }
                    else if (nd.type == "WEB")
                    {
                        SPWeb web = o as SPWeb;
                        parentSite = web.Site;
                        if (web.IsRootWeb)
                        {
                            parent = GetSelectionNode("SITE", web.Site.ID.ToString(), "", web.Site);
                            nd.name = galsaRio.Reports.ReportsCommon.GetRootSiteName(nd.name);
                        }
                        else
                        {
                            parent = GetSelectionNode("WEB", web.ParentWeb.ID.ToString(), web.ParentWeb.Site.ID.ToString(), web.ParentWeb);
                            if (parentSite == null) parentSite = web.Site;
                        }
                        web.Dispose();
                    }

                    else if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
                    {
                        SPWeb spweb=null;

                        if (nd.type == "GROUP")
                        {
                            spweb = (o as SPGroup).ParentWeb;
                        }
                        else
                        {
                            spweb = (o as SPList).ParentWeb;
                        }
                        parent = GetSelectionNode("WEB", spweb.ID.ToString(),spweb.Site.ID.ToString(), spweb);
                        parentSite = spweb.Site;
                    }

                    if (parent != null)
                    {
                        if (parent.image == null) //Image is not set, as we do not call getTheTreeNodeLazy for farm
                            parent.image = Common.getImagebyType(parent.type);
                        list.Add(parent);
                        list.AddRange(getParentsList(parent));
                    }

                    if (parentSiteIn == null && parentSite != null) parentSite.Dispose();
                });
            }

            return list;
        }
        /// <summary>
        /// gets the webin the object
        /// </summary>
        /// <param name="host">object [List or ListItem or Web]</param>
        /// <returns>IxcCPWeb or null</returns>
        public static IxcCPWeb GetObjectsWeb(Object host)
        {
            // Returns the host itself when it is a web. For a list it returns the parent web, for
            // an item its list's parent web, and for a group its parent web; any other object
            // gives null.
            IxcCPWeb web = host as IxcCPWeb;
            IxcCPList hostList = host as IxcCPList;
            IxcCPListItem hostListItem = host as IxcCPListItem;
            IxcCPGroup group = host as IxcCPGroup;
            if (hostList != null)
            {
                web = hostList.ParentWeb;
            }
            else if (hostListItem != null)
            {
                web = hostListItem.ParentList.ParentWeb;
            }
            else if (group != null)
            {
                web = group.ParentWeb;
            }
            return web;
        }

        /// <summary>
        /// FindWebByURL
        /// </summary>
        /// <param name="docs">Dictionary<string, string></param>
        /// <param name="weburls">Dictionary<string, string></param>
        /// <param name="webguid">string</param>
        /// <param name="weburl">string</param>
        /// <param name="sOriginalPath">string</param>
        /// <returns>bool</returns>
        public static bool FindWebByURL(Dictionary<string, string> docs, Dictionary<string, string> weburls, ref string webguid, ref string weburl, string sOriginalPath)
        {
            // Finds the web that contains a document URL by trying ever shorter URLs. Answers are
            // cached across calls in docs (path to web id) and weburls (path to server-relative
            // web URL).
            bool isFound = false;
            string sDocPath = sOriginalPath;
            int iWebLen = sDocPath.IndexOf("//");
            if (iWebLen > 0)
            {
                iWebLen = sDocPath.IndexOf("/", iWebLen + 2);
                // The last URL part is removed before the first try, so the document name itself
                // is never tested as a web.
                sDocPath = Common.RemoveLastURLPart(sDocPath);
                if (iWebLen > 0)
                {
                    while (sDocPath.Length > iWebLen && !isFound)
                    {
                        try
                        {
                            // A cached path answers at once. weburl is updated only when weburls
                            // also has the path; otherwise it keeps the value passed in.
                            if (docs.ContainsKey(sDocPath))
                            {
                                isFound = true;
                                webguid = docs[sDocPath];
                                if (weburls.ContainsKey(sDocPath))
                                {
                                    weburl = weburls[sDocPath];
                                }
                            }
                            else
                            {
                                string tempwebguid = "";
                                string tempweburl = "";
                                // Anonymous methods cannot capture ref parameters, so the elevated
                                // delegate writes to tempwebguid and tempweburl, which are copied
                                // to webguid and weburl afterwards.
                                xcSecurity.RunWithElevatedPrivileges(delegate()
                                {
                                    // Opening an SPSite and its web from the path succeeds when
                                    // the path lies inside a site collection. A failure throws,
                                    // and the catch below drops one more URL part.
                                    using (SPSite spsite = new SPSite(sDocPath))
                                    {
                                        using (SPWeb spweb = spsite.OpenWeb())
                                        {
                                            isFound = true;
                                            tempwebguid = spweb.ID.ToString();
                                            tempweburl = spweb.ServerRelativeUrl;
                                            // A trailing slash on the server-relative URL is
                                            // removed, so a root web's "/" becomes the empty
                                            // string.
                                            if (tempweburl.EndsWith("/"))
                                            {
                                                tempweburl = tempweburl.Remove(tempweburl.Length - 1);
                                            }
                                        }
                                    }
                                });
                                if (isFound)
                                {
                                    webguid = tempwebguid;
                                    weburl = tempweburl;
                                    // The original document path is cached, and the matched path
                                    // too when it differs, since Dictionary.Add throws on a
                                    // duplicate key.
                                    docs.Add(sOriginalPath, tempwebguid);
                                    if (sOriginalPath.CompareTo(sDocPath) != 0)
                                    {
                                        docs.Add(sDocPath, tempwebguid);
                                    }
                                    weburls.Add(sDocPath, weburl);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure, including no site at that path, shortens the path by
                            // one part and retries. The loop ends when a web is found or the path
                            // no longer extends past the host.
                            sDocPath = Common.RemoveLastURLPart(sDocPath);
                        }
                    }
                }
            }
            return isFound;
        }

        /// <summary>
        /// Helper function that loads items page by page
        /// </summary>
        /// <param name="splist">The list to query</param>
        /// <param name="callback">A function to invoke per-page</param>
        public static void GetFolderItems(SPList splist, SPFolder folder, Action<SPListItemCollection> callback, string viewattributesString = null)
        {
            GetFolderItems(splist, folder, "", callback, viewattributesString);
        }
        public static void GetFolderItems(SPList splist, SPFolder folder, string queryString, Action<SPListItemCollection> callback, string viewattributesString = null)
        {
            SPQuery query = new SPQuery();
            uint listItemsPerPage = 0;
            // Page size comes from the LISTITEMSPERPAGE setting: "250" gives 250, while an empty,
            // zero or unparsable value leaves 0 and falls back to 100.
            if (!string.IsNullOrEmpty(CoreCommon.getAppSettings("LISTITEMSPERPAGE")))
                uint.TryParse(CoreCommon.getAppSettings("LISTITEMSPERPAGE"), out listItemsPerPage);
            query.RowLimit = (listItemsPerPage > 0) ? listItemsPerPage : 100;
            if (!String.IsNullOrEmpty(queryString)) query.Query = queryString;
            if (!String.IsNullOrEmpty(viewattributesString)) query.ViewAttributes = viewattributesString;

            // Limits the query to the given folder; unless viewattributesString sets a Scope,
            // SharePoint returns only that folder's direct contents.
            query.Folder = folder;
            do
            {
                // Each page is fetched from the position where the previous one ended, and the
                // callback runs only for non-empty pages.
                var items = splist.GetItems(query);
                if (items != null && items.Count > 0) callback(items);
                try
                {
                    // A null page also lands here, because reading its position throws
                    // NullReferenceException, which ends the paging.
                    query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                }
                catch (NullReferenceException) //SP2010 Bug found with large item count, reading an excess page - NullRef thrown trying to set an internal state 
                {
                    break;
                }
            } while (query.ListItemCollectionPosition != null);
        }

        public static void DisposeOfWeb(SPWeb web)
        {
            // The site is read before the web is disposed and disposed after it. Disposing the
            // site closes it for any other web using it, so pass only webs whose site is not
            // shared.
            if (web != null)
            {
                SPSite site = web.Site;
                web.Dispose();
                site.Dispose();
            }
        }

        /// <summary>
        /// Checks if any group or the specific user has permissions given by the permission mask Overwritten for LIstItem
        /// </summary>
        /// <param name="host">SPListItem</param>
        /// <param name="loginName">string</param>
        /// <param name="permissionMask">SPBasePermissions</param>
        /// <returns>true if user has the specific permissions</returns>
        [Obsolete("Use the IxcSecurableObject overload instead")]
        public static bool DoesUserHavePermissions(CPSecurableObject host, string loginName, SPBasePermissions permissionMask)
        {
            SPList splist = null;
            SPListItem spListItem = null;
            SPWeb spWeb = null;

            // Picks the web from the securable object: a list's parent web, an item's web, or the
            // object itself when it is a web.
            if (host.SPSecurableObject is SPList)
            {
                splist = host.SPSecurableObject as SPList;
                spWeb = splist.ParentWeb;
            }
            else if (host.SPSecurableObject is SPListItem)
            {
                spListItem = host.SPSecurableObject as SPListItem;
                spWeb = spListItem.Web;
            }
            else
            {
                spWeb = host.SPSecurableObject as SPWeb;
            }

            SPUser user = null;
            if (spWeb!=null)
                user = VersionCompatible.FindSPUserInSPWeb(spWeb, loginName);
            // A user who cannot be found means false for lists and items; for a web the check goes
            // on with a null user.
            if (user == null)
            {
                if (splist != null || spListItem != null) return false;
            }

            // Hosted mode checks role assignments directly instead of calling SharePoint's
            // DoesUserHavePermissions.
            if (SPAccessC.isHosted)
            {
                SPRoleAssignment roleAssignment = null;
                try
                {
                    // GetAssignmentByPrincipal throws ArgumentException when the user has no
                    // direct assignment. That case is ignored, and only group assignments are
                    // checked.
                    roleAssignment = host.SPSecurableObject.RoleAssignments.GetAssignmentByPrincipal(user);
                }
                catch (ArgumentException)
                {
                }

                if (roleAssignment != null)
                {
                    foreach (SPRoleDefinition role in roleAssignment.RoleDefinitionBindings)
                    {
                        // A single role definition must hold every bit of the mask. Example:
                        // ViewListItems plus EditListItems passes for a role that has both, but
                        // not for two roles that have one each.
                        if ((role.BasePermissions & permissionMask) == permissionMask)
                            return true;
                    }
                }

                // A group assignment counts when the group's Users list holds someone with the
                // same login name, so only direct members of the group are seen.
                IEnumerable<SPRoleAssignment> roleAssignedGroup =
                    from role in host.SPSecurableObject.RoleAssignments.Cast<SPRoleAssignment>()
                    where (role.Member is SPGroup) && (role.Member as SPGroup).Users.Exists((spUser => spUser.LoginName == user.LoginName))
                    select role;

                foreach (var role in roleAssignedGroup)
                {
                    foreach (SPRoleDefinition roleDefinition in role.RoleDefinitionBindings)
                    {
                        if ((roleDefinition.BasePermissions & permissionMask) == permissionMask)
                            return true;
                    }
                }




                return false;

            }
            else
            {
                // Outside hosted mode the most specific object decides: the item, then the list,
                // then the web. The web is checked by login name rather than by SPUser.
                if (spListItem != null)
                {
                    return spListItem.DoesUserHavePermissions(user, permissionMask);
                }
                else if (splist != null)
                {
                    return splist.DoesUserHavePermissions(user, permissionMask);
                }
                else if (spWeb != null)
                {
                    return spWeb.DoesUserHavePermissions(loginName, permissionMask);
                }
            }
            return false;
        }
        /// <summary>
        /// These three wrappers fix the mask to one list-item permission and call the
        /// IxcSecurableObject overload.
        /// </summary>
        public static bool DoesUserHaveViewListItemPermissions(IxcSecurableObject host, string loginName)
        {
            SPBasePermissions permissionMask = SPBasePermissions.ViewListItems;
            return DoesUserHavePermissions(host, loginName, permissionMask);
        }
        public static bool DoesUserHaveEditListItemPermissions(IxcSecurableObject host, string loginName)
        {
            SPBasePermissions permissionMask = SPBasePermissions.EditListItems;
            return DoesUserHavePermissions(host, loginName, permissionMask);
        }
        public static bool DoesUserHaveDeleteListItemPermissions(IxcSecurableObject host, string loginName)
        {
            SPBasePermissions permissionMask = SPBasePermissions.DeleteListItems;
            return DoesUserHavePermissions(host, loginName, permissionMask);
        }
        public static bool DoesUserHavePermissions(IxcSecurableObject host, string loginName, SPBasePermissions permissionMask)
        {
            // Unlike the obsolete overload, a group host is not mapped to its web here.
            IxcCPList cpList = host as IxcCPList;
            IxcCPListItem cpListItem = host as IxcCPListItem;
            IxcCPWeb cpWeb = host as IxcCPWeb;

            if (cpList != null)
            {
                cpWeb = cpList.ParentWeb;
            }
            else if (cpListItem != null)
            {
                cpWeb = cpListItem.ParentList.ParentWeb;
            }
            IxcCPUser user = null;
            if (cpWeb != null)
                user = VersionCompatible.FindSPUserInSPWeb(cpWeb, loginName);
            // Returns false when the host is not a list, item or web, or when the login is not a
            // user of that web.
            if (user == null)
            {
                return false;
            }

            if (SPAccessC.isHosted)
            {
                IxcRoleAssignment roleAssignment = null;
                try
                {
                    // Finds the user's direct assignment by comparing Member with the found user
                    // with ==. SingleOrDefault gives null when nothing matches.
                    roleAssignment = host.RoleAssignments.SingleOrDefault(a => a.Member == user);
                }
                catch (ArgumentException)
                {
                }

                if (roleAssignment != null)
                {
                    foreach (IxcRoleDefinition role in roleAssignment.RoleDefinitionBindings)
                    {
                        if ((role.BasePermissions & permissionMask) == permissionMask)
                            return true;
                    }
                }

                // Group assignments are read by casting each one to SPRoleAssignment, and group
                // users are matched by login against user.Login.
                IEnumerable<SPRoleAssignment> roleAssignedGroup =
                    from role in host.RoleAssignments.Cast<SPRoleAssignment>()
                    where (role.Member is SPGroup) && (role.Member as SPGroup).Users.Exists(spUser => spUser.LoginName == user.Login)
                    select role;

                foreach (var role in roleAssignedGroup)
                {
                    foreach (SPRoleDefinition roleDefinition in role.RoleDefinitionBindings)
                    {
                        if ((roleDefinition.BasePermissions & permissionMask) == permissionMask)
                            return true;
                    }
                }

                return false;

            }
            else
            {
                // Same order as the obsolete overload: the item, then the list, then the web by
                // login name.
                if (cpListItem != null)
                {
                    return cpListItem.DoesUserHavePermissions(user, permissionMask);
                }
                else if (cpList != null)
                {
                    return cpList.DoesUserHavePermissions(user, permissionMask);
                }
                else if (cpWeb != null)
                {
                    return cpWeb.DoesUserHavePermissions(loginName, permissionMask);
                }
            }
            return false;
        }

        public static SPUser GetSPUser(string loginName, SPWeb spWeb)
        {
            // An empty login gives null. Users come from the root web's AllUsers even when spWeb
            // is a subweb. The indexer throws for an unknown login, which is traced at Verbose
            // level and gives null.
            if (string.IsNullOrEmpty(loginName)) return null;

            SPUser user = null;
            try
            {
                if (spWeb.IsRootWeb)
                    user = spWeb.AllUsers[loginName];
                else
                    user = spWeb.Site.RootWeb.AllUsers[loginName];
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("{0} was not found in {1} : {2}", loginName, Common.GetDisplayName(spWeb, false), ex.ToString()), SPAccessC.SPAccessSwitch);
            }
            return user;
        }

        public static IxcCPUser GetUser(string loginName, IxcCPWeb web)
        {
            if (string.IsNullOrEmpty(loginName)) return null;

            IxcCPUser user = null;
            try
            {
                // Same lookup through the interface. It matches Login without regard to case over
                // the root web's full user list, and no match gives null.
                if (web.IsRootWeb)
                    user = web.GetAllUsers().FirstOrDefault(u => u.Login.ToLower() == loginName.ToLower());
                else
                    user = web.Site.RootWeb.GetAllUsers().FirstOrDefault(u => u.Login.ToLower() == loginName.ToLower());
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("{0} was not found in {1} : {2}", loginName, Common.GetDisplayName(web, false), ex.ToString()), SPAccessC.SPAccessSwitch);
            }
            return user;
        }

        public static List<SPUser> GetAllUsersInSPWeb(SPWeb web)
        {
            try
            {
                // Merges AllUsers and SiteUsers through a Union overload keyed on LoginName. Any
                // failure is traced as an error and gives null, so callers must handle null as
                // well as an empty list.
                var allSPUsers = web.AllUsers.Cast<SPUser>().Union(web.SiteUsers.Cast<SPUser>(), i => i.LoginName);
                return allSPUsers == null ? null : allSPUsers.ToList();
            }
            catch (Exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetAllUsersInSPWeb: Could not retrieve users from web.", SPAccessC.SPAccessSwitch, 780);
                return null;
            }
        }

        public static bool IsSiteAdminEx(SPUser spuser, SPWeb spweb)
        {
            // A null user is never treated as an administrator; otherwise the user's own
            // IsSiteAdmin flag decides.
            if (spuser == null)
            {
                return false;
            }
            return (spuser.IsSiteAdmin);
        }

        public static string DisableDiscoveryTimerJob()
        {
            // Returns "" without changes under the client object model, or when the settings list
            // has no DiscoveryEnabled item. A missing settings list throws
            // InvalidOperationException.
            if (SPAccessC.isClientOM)
                return "";

            string sConfigPropertyName = "DiscoveryEnabled";
            string parameterValue = "";

            // The settings site is opened from a URL stored as a farm property, and the settings
            // list is looked up on its top web.
            using (SPSite spsite = new SPSite(SPAccessC.GetFarmProperty("ControlPointSiteURL")))
            {
                using (SPWeb spweb = spsite.OpenWeb())
                {
                    SPList theList = ConfigSetMethods.GetConfigList(spweb, "ControlPoint Settings");
                    if (theList == null) throw new InvalidOperationException(string.Format("{0} List not found", "ControlPoint Settings"));

                    SPListItem listItem = ConfigSetMethods.GetListItemByValue(theList, null, sConfigPropertyName);
                    if (listItem == null)
                        return "";

                    parameterValue = listItem["Parameter Value"].ToString();
                    // Only the text FALSE, in any case, disables the job, and only in the web
                    // application of the settings site. The raw value is returned either way.
                    if (parameterValue.ToUpper() == "FALSE")
                        DisableDiscoveryTimerJob(spsite.WebApplication);
                }
            }

            return parameterValue;
        }

        public static bool DisableDiscoveryTimerJob(SPWebApplication spWA)
        {
            try
            {
                // Disables the first job definition whose TypeName matches, saves the job and the
                // web application, and returns true. No match, or any exception (which is traced),
                // gives false.
                foreach (SPJobDefinition item in spWA.JobDefinitions)
                {
                    if (item.TypeName == "Belvovan.evdeRel.DiscoveryJob")
                    {
                        item.IsDisabled = true;
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Disabled job " + item.Name + " on " + spWA.Name, SPAccessSwitch);
                        item.Update();
                        spWA.Update();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Disabling Discovery job on " + spWA.Name + " _ \n" + ex.ToString(), SPAccessSwitch);
                return false;
            }
        }

        /// <summary>
        /// Same flow as DisableDiscoveryTimerJob, keyed on the ANOMALOUSACTIVITYENABLED item and
        /// the AADJob type name.
        /// </summary>
        public static string DisableAnomalousActivityTimerJob()
        {
            if (SPAccessC.isClientOM)
                return "";

            string sConfigPropertyName = "ANOMALOUSACTIVITYENABLED";
            string parameterValue = "";

            using (SPSite spsite = new SPSite(SPAccessC.GetFarmProperty("ControlPointSiteURL")))
            {
                using (SPWeb spweb = spsite.OpenWeb())
                {
                    SPList theList = ConfigSetMethods.GetConfigList(spweb, "ControlPoint Settings");
                    if (theList == null) throw new InvalidOperationException(string.Format("{0} List not found", "ControlPoint Settings"));

                    SPListItem listItem = ConfigSetMethods.GetListItemByValue(theList, null, sConfigPropertyName);
                    if (listItem == null)
                        return "";

                    parameterValue = listItem["Parameter Value"].ToString();
                    if (parameterValue.ToUpper() == "FALSE")
                        DisableAnomalousActivityTimerJob(spsite.WebApplication);
                }
            }

            return parameterValue;
        }

        public static bool DisableAnomalousActivityTimerJob(SPWebApplication spWA)
        {
            try
            {
                foreach (SPJobDefinition item in spWA.JobDefinitions)
                {
                    if (item.TypeName == "Belvovan.evdeRel.AADJob")
                    {
                        item.IsDisabled = true;
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Disabled job " + item.Name + " on " + spWA.Name, SPAccessSwitch);
                        item.Update();
                        spWA.Update();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Disabling Discovery job on " + spWA.Name + " _ \n" + ex.ToString(), SPAccessSwitch);
                return false;
            }
        }

        public static bool DisableBelvovanTimerJobs(SPWebApplication spWA)
        {
            // Jobs of the three listed types are collected first and deleted after the loop, so
            // JobDefinitions is not changed while being enumerated. Returns true even when nothing
            // matched, and false only on an exception.
            var webApps = new List<SPJobDefinition>();
            try
            {
                foreach (SPJobDefinition item in spWA.JobDefinitions)
                {
                    if (item.TypeName == "Belvovan.evdeRel.ScheduleJob" || item.TypeName == "Belvovan.evdeRel.DiscoveryJob" || item.TypeName == "Belvovan.evdeRel.AADJob")
                        webApps.Add(item);
                }
                if (webApps.Count > 0)
                {
                    foreach (SPJobDefinition item in webApps)
                    {
                        item.IsDisabled = true;
                        // Each job is marked disabled before Delete; the web application is saved
                        // once, after all deletions.
                        item.Delete();
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted job " + item.Name + " on " + spWA.Name, SPAccessSwitch);
                    }
                    spWA.Update();
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleting ControlPoint jobs  on " + spWA.Name + " _ \n" + ex.ToString(), SPAccessSwitch);
                return false;
            }
        }

        public static void createGroup(SPWeb web, string GroupName, SPRoleType rights, string description)
        {
            // This form uses the first site administrator as owner and adds no default member,
            // because it passes bDoNotAddDefaultUser as true.
            createGroup(web, GroupName, rights, description, null, null, true);
        }
        public static void createGroup(SPWeb web, string GroupName, SPRoleType rights, string description, SPMember owner, string syncRequestor)
        {
            // This form passes bDoNotAddDefaultUser as false, so a default member is added when
            // one is known.
            createGroup(web, GroupName, rights, description, owner, syncRequestor, false);
        }


        public static void createGroup(SPWeb web, string GroupName, SPRoleType rights, string description, SPMember owner, string syncRequestor, bool bDoNotAddDefaultUser)
        {
            // An empty group name does nothing.
            if (GroupName == "") return;
            SPGroup grp = null;
            SPMember groupOwner = null;
            SPUser requestorAsUser = null;
            SPUser groupOwnerAsUser = null;
            SPGroup ownerAsGrp = null;
            string userName = null;
            try
            {
                // The SiteGroups indexer throws for an unknown name; the catch turns that into
                // null, which means the group has to be created.
                grp = web.SiteGroups[GroupName];
            }
            catch
            {
            }
            if (grp == null)
            {

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Creating  group" + GroupName, SPAccessSwitch);

                bool isRequestorValidUser;
                if (string.IsNullOrEmpty(syncRequestor))
                {
                    // Without a requestor, the owner is the given one or else the first site
                    // administrator. That owner is also the first member unless
                    // bDoNotAddDefaultUser is set; an owner that is not an SPUser adds null.
                    groupOwner = owner == null ? web.SiteAdministrators[0] : owner;
                    groupOwnerAsUser = groupOwner as SPUser;
                    isRequestorValidUser = false;
                    web.SiteGroups.Add(GroupName, groupOwner, bDoNotAddDefaultUser ? null : groupOwnerAsUser, description); //Having the owner be the same as the user to add could result in incorrect mebership counts

                }
                else
                {
                    isRequestorValidUser = false;
                    // The requestor is matched against site users by login without regard to case.
                    // If absent, it is added under elevated privileges; a failed add is ignored
                    // and leaves isRequestorValidUser false.
                    foreach (SPUser usr in web.SiteUsers)
                    {
                        if (IsIdenticalUser(usr, syncRequestor))
                        {
                            userName = usr.LoginName;
                            isRequestorValidUser = true;
                            break;
                        }
                    }
                    if (!isRequestorValidUser)
                    {
                        // if the site does not have the requestor user we add it
                        Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            try
                            {
                                web.AllowUnsafeUpdates = true;
                                web.SiteUsers.Add(syncRequestor, null, null, null);
                                web.Update();
                                userName = syncRequestor;
                                isRequestorValidUser = true;
                            }
                            catch (Exception) { }
                            finally { web.AllowUnsafeUpdates = false; }
                        });
                    }
                    if (isRequestorValidUser) requestorAsUser = web.SiteUsers[userName];

                    bool isValidOwner = false;
                    if (owner != null)
                    {
                        // A user owner is matched or added to the site users in the same way. A
                        // group owner must already exist among the site groups, matched by name.
                        groupOwnerAsUser = owner as SPUser;
                        if (groupOwnerAsUser != null)
                        {
                            foreach (SPUser usr in web.SiteUsers)
                            {
                                if (IsIdenticalUser(usr, groupOwnerAsUser.LoginName))
                                {
                                    groupOwner = usr;
                                    isValidOwner = true;
                                    break;
                                }
                            }
                            if (!isValidOwner)
                            {
                                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                                {
                                    try
                                    {
                                        web.AllowUnsafeUpdates = true;
                                        web.SiteUsers.Add(groupOwnerAsUser.LoginName, (groupOwnerAsUser.Email), groupOwnerAsUser.Name, groupOwnerAsUser.Notes);
                                        web.Update();
                                        groupOwner = groupOwnerAsUser;
                                        isValidOwner = true;
                                    }
                                    catch (Exception) { }
                                    finally { web.AllowUnsafeUpdates = false; }
                                });
                            }
                        }
                        else
                        {
                            ownerAsGrp = owner as SPGroup;
                            foreach (SPGroup grpOwner in web.SiteGroups)
                            {
                                if (IsIdenticalGroup(grpOwner, ownerAsGrp))
                                {
                                    groupOwner = grpOwner;
                                    isValidOwner = true;
                                    break;
                                }
                            }
                        }
                    }

                    // When the owner could not be used but the requestor is valid, the requestor
                    // becomes the owner.
                    if (!isValidOwner && isRequestorValidUser)
                    {
                        // if there is no valid owner we use the requestor
                        groupOwner = requestorAsUser;
                    }
                    web.SiteGroups.Add(GroupName, groupOwner, bDoNotAddDefaultUser ? null : requestorAsUser, description); //Having the owner be the same as the user to add could result in incorrect mebership counts
                }

            }

            // SPRoleType.None skips all permission work, leaving only the final web.Update.
            if (rights != SPRoleType.None)
            {

                SPGroup spGroup = web.SiteGroups[GroupName];
                bool bSave = false;
                bool bFound = false;
                SPRoleAssignment roleAssignment = null;
                try
                {
                    // GetAssignmentByPrincipal throws ArgumentException when the group has no
                    // assignment on this web. A new assignment is then built, and bSave marks it
                    // for adding rather than updating.
                    roleAssignment = web.RoleAssignments.GetAssignmentByPrincipal(spGroup);
                    foreach (SPRoleDefinition role in roleAssignment.RoleDefinitionBindings)
                    {
                        // bFound is set when an existing binding already has the requested role
                        // type, and in that case nothing is added.
                        if (role.Type == rights)
                        {
                            bFound = true;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Creating new rights for group" + GroupName, SPAccessSwitch);
                    roleAssignment = new SPRoleAssignment(spGroup);
                    bSave = true;
                }
                if (!bFound)
                {
                    SPGroup associatedGroup;
                    // Every role definition of the requested type is bound to the assignment.
                    foreach (SPRoleDefinition roleDefinition in web.RoleDefinitions)
                    {
                        if (roleDefinition.Type == rights)
                        {
                            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                            // A new assignment is added to the web; an existing one has the
                            // binding added in place and is then updated.
                            if (bSave)
                            {
                                web.RoleAssignments.Add(roleAssignment);
                            }
                            else
                            {
                                roleAssignment.Update();
                            }
                        }
                    }
                    {
                        // The group joins the web's associated groups once, after the bindings,
                        // whenever a new binding was needed.
                        associatedGroup = web.SiteGroups[GroupName];
                        web.AssociatedGroups.Add(associatedGroup);
                    }
                }
            }
            // web.Update runs on every path past the name check, even when the group already
            // existed with the right role.
            web.Update();
        }

        public static bool isLastAdmin(SPUser spuser)
        {
            // False unless spuser is a site administrator on a root web. Then it gives true only
            // when every site user of that web has spuser's login name.
            SPWeb web = spuser.ParentWeb;
            if (web.IsRootWeb == false || spuser.IsSiteAdmin == false) return false;
            bool bRet = true;
            foreach (SPUser user in web.SiteUsers)
            {
                if (bRet)
                {
                    if (user.LoginName != spuser.LoginName)
                    {
                        bRet = false;
                    }

                }
            }
            return bRet;
        }
        public static bool isLastAdmin(IxcCPUser spuser)
        {

            // Same test through the interface, comparing Login values exactly.
            IxcCPWeb web = spuser.ParentWeb;
            if (web.IsRootWeb == false || spuser.IsSiteAdmin == false) return false;
            bool bRet = true;
            foreach (var user in web.SiteUsers)
            {
                if (bRet)
                {
                    if (user.Login != spuser.Login)
                    {
                        bRet = false;
                    }

                }
            }
            return bRet;
        }

        public static bool CustomizeCPSite(string CPURL, string weburl, string SiteCollectionAdmin, string sEmail)
        {
            return CustomizeCPSite(CPURL, weburl, SiteCollectionAdmin, null, sEmail);
        }

        public static bool CustomizeCPSite(string CPURL, string weburl, string SiteCollectionAdmin, string ServiceAccount, string sEmail)
        {
            // Returns false after tracing on any exception, including when no web in the site
            // collection has the given URL and spweb stays null.
            bool retVal = true;
            SPWeb spweb = null;

            try
            {
                string sTitle = "ControlPoint Configuration Site";


                string sDescription = CoreCommon.getAppSettings("SITEDESCRIPTION");
                using (SPSite spSite = new SPSite(CPURL))
                {
                    // Finds the web by URL without regard to case, disposing each non-matching web
                    // as it goes. The match is kept and disposed in the finally block.
                    foreach (SPWeb item in spSite.AllWebs)
                    {
                        if (item.Url.ToLower() == weburl.ToLower())
                        {
                            spweb = item;
                            break;
                        }
                        else
                        {
                            item.Dispose();
                        }
                    }

                    spweb.Title = sTitle;
                    spweb.Description = sDescription;
                    spweb.SiteLogoUrl = CoreCommon.FSLayoutsBelvovan() + "images/Belvovan_100.jpg";
                    spweb.Update();

                    //Admin
                    string CPAdmin = CoreCommon.getAppSettings("CPADMIN");
                    // Groups are set up only when the CPADMIN setting is non-empty. Group names
                    // and descriptions come from app settings and from resources.
                    if (CPAdmin != "")
                    {
                        string Admin = CoreCommon.getAppSettings("ADMIN");
                        string Blocer = CoreCommon.getAppSettings("BADMIN");
                        string DARsa = CoreCommon.getAppSettings("RSAADMIN");

                        string Compliance = xcAdminResources.ControlPointComplianceGroup;
                        string Quarantine = xcAdminResources.ControlPointQuarantineGroup;

                        // The group named by CPADMIN gets Administrator rights; the other five
                        // groups get Reader.
                        createGroup(spweb, CPAdmin, SPRoleType.Administrator, CoreCommon.getAppSettings("CPADMIND"));
                        createGroup(spweb, Admin, SPRoleType.Reader, CoreCommon.getAppSettings("ADMIND"));
                        createGroup(spweb, Blocer, SPRoleType.Reader, CoreCommon.getAppSettings("BADMIND"));
                        createGroup(spweb, DARsa, SPRoleType.Reader, CoreCommon.getAppSettings("RSAADMIND"));

                        createGroup(spweb, Compliance, SPRoleType.Reader, Compliance);
                        SPGroup groupCompliance = spweb.SiteGroups[Compliance];
                        // Membership of the two resource-named groups is made visible to
                        // non-members.
                        groupCompliance.OnlyAllowMembersViewMembership = false;
                        groupCompliance.Update();

                        createGroup(spweb, Quarantine, SPRoleType.Reader, Quarantine);
                        SPGroup groupQuarantine = spweb.SiteGroups[Quarantine];
                        groupQuarantine.OnlyAllowMembersViewMembership = false;
                        groupQuarantine.Update();

                        //Assign the site collection administrator to the administrators group
                        spweb.Update();
                        string siteadminemail = String.Empty;


                        // The SiteCollectionAdmin login is added to the group whose name equals
                        // the CPADMIN setting, matched without case. A failure is traced and the
                        // loop goes on.
                        foreach (SPGroup spGroup in spweb.Groups)
                        {
                            try
                            {
                                if (spGroup.Name.ToLower() == CPAdmin.ToLower())
                                {
                                    siteadminemail = SiteCollectionAdmin;
                                    AddUserToGroupIfNotMember(spweb, spGroup, siteadminemail, sEmail);
                                    spGroup.Update();
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString("o") + ":CustomizeCPSite AddUser (" + siteadminemail + "): " + ex.ToString(), SPAccessC.SPAccessSwitch);
                            }
                        }
                        spweb.Update();
                    }

                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString("o") + ":CustomizeCPSite error: " + ex.ToString(), SPAccessC.SPAccessSwitch);
                retVal = false;
            }
            finally
            {
                if (spweb != null) spweb.Dispose();
            }
            return retVal; 
        }

        private static void AddUserToGroupIfNotMember(SPWeb web, SPGroup grp, string user, string email)
        {
            // Returns at once when a member already has exactly that login name.
            IEnumerable<SPUser> members = from SPUser member in grp.Users
                                          select member;
            IEnumerable<SPUser> foundMembers = members.Where((u) => u.LoginName == user);
            if (foundMembers != null && foundMembers.Count() > 0)
                return; // then found him already, no need to add again. can this happen? probably not but this check will make sure it doesnt.

            // Four cases, by whether the web application uses claims and whether DeClaimName
            // yields a plain name. Without claims: no plain name adds user as given, and a plain
            // name is added unless a member already has it. With claims: the encoded form of user,
            // or of the plain name when there is one, is added.
            bool isClaimsEnabled = VersionCompatible.IsClaimsEnabled(web.Site.WebApplication);
            string userAlt = CoreSPCompatible.DeClaimName(web, user);
            if (!isClaimsEnabled && string.IsNullOrEmpty(userAlt))
            {
                grp.Users.Add(user, email, user, "");
                return;
            }
            else if (!isClaimsEnabled && !string.IsNullOrEmpty(userAlt))
            {
                foundMembers = members.Where((u) => u.LoginName == userAlt); //try with stripped if any (claims). if nothing found add the clams version. if something found do not add anything
                if (foundMembers == null || foundMembers.Count() <= 0)
                    grp.Users.Add(userAlt, email, userAlt, "");
                return;
            }
            else if (isClaimsEnabled && string.IsNullOrEmpty(userAlt))
            {
                string encodedUser = VersionCompatible.GetEncodedClaimUser(user);
                grp.Users.Add(encodedUser, email, encodedUser, "");
                return;
            }
            else if (isClaimsEnabled && !string.IsNullOrEmpty(userAlt))
            {
                string encodedUserAlt = VersionCompatible.GetEncodedClaimUser(userAlt); //add encoded version of user.
                grp.Users.Add(encodedUserAlt, email, encodedUserAlt, "");
                return;
            }
        }

        private static bool IsIdenticalUser(SPUser spUser, string loginName)
        {
            // A null user or an empty login never matches; logins compare without regard to case.
            return (spUser != null && !String.IsNullOrEmpty(loginName) && spUser.LoginName.ToLower() == loginName.ToLower());
        }

        private static bool IsIdenticalGroup(SPGroup grp1, SPGroup grp2)
        {
            // Groups match by name without regard to case; a null on either side gives false.
            bool result = false;
            if (grp1 != null && grp2 != null)
            {
                result = (grp1.Name.ToLower() == grp2.Name.ToLower());
            }
            return result;
        }

        /// <summary>
        /// Gets the current user name
        /// </summary>
        /// <returns>user name of the current user</returns>
        public static string GetUserName()
        {
            return SPAccessC.GetUserName();
        }

        /// <summary>
        /// PermissionExists
        /// </summary>
        /// <param name="spweb">SPWeb</param>
        /// <param name="roleType">SPRoleType</param>
        /// <param name="sPermission">string</param>
        /// <param name="trv">Traverse</param>
        /// <param name="host">ISecurableObject</param>
        /// <returns>SPRoleDefinition</returns>
        public static SPRoleDefinition PermissionExists(SPWeb spweb, SPRoleType roleType, string sPermission, Traverse trv, ISecurableObject host)
        {
            // Matches a permission level by role type. For SPRoleType.None, the type custom levels
            // carry, the name must also match without case. Example: Reader returns the Reader
            // level whatever sPermission says, while None with "Approve Docs" needs a level named
            // "approve docs".
            bool bRetVal = false;
            string lower = sPermission.ToLower();
            foreach (SPRoleDefinition PermLevel in spweb.RoleDefinitions)
            {
                if (!bRetVal)
                {
                    bRetVal = (PermLevel.Type == roleType && (!(PermLevel.Type == SPRoleType.None) || PermLevel.Name.ToLower() == lower));
                    if (bRetVal) return PermLevel;
                }
            }
            if (!bRetVal)
            {
                // When nothing matches and a Traverse is given, a warning is added and a task
                // detail is written for host; null is returned in every case.
                if (trv != null)
                {
                    if (trv.ActionData != null) trv.ActionData.addWarning("WARNING");
                    OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv, host, "Permission Level " + sPermission + " does not exist!", true); //added so it is not OOTB but is scanned
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// PermissionExists
        /// </summary>
        /// <param name="web">IxcCPWeb</param>
        /// <param name="roleType">SPRoleType</param>
        /// <param name="sPermission">string</param>
        /// <param name="trv">Traverse</param>
        /// <param name="host">IxcSecurableObject</param>
        /// <returns>IxcRoleDefinition</returns>
        public static IxcRoleDefinition PermissionExists(IxcCPWeb web, SPRoleType roleType, string sPermission, Traverse trv, IxcSecurableObject host)
        {
            // Same matching and warning as the SPWeb overload, through the interface types.
            string lower = sPermission.ToLower();
            foreach (IxcRoleDefinition roleDefinition in web.RoleDefinitions)
            {
                if (roleDefinition.Type == roleType && (roleDefinition.Type != SPRoleType.None || roleDefinition.Name.ToLower() == lower))
                    return roleDefinition;
            }

            if (trv != null)
            {
                if (trv.ActionData != null) trv.ActionData.addWarning("WARNING");
                OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv, host, "Permission Level " + sPermission + " does not exist!", true);
            }
            return null;
        }

        /// <summary>
        /// Gets the SharePoint server user login of that specific site
        /// which is assigned to Sharepoint application pool
        /// </summary>
        /// <param name="site">The current site</param>
        /// <returns>SharePoint server User Login</returns>
        public static string GetSystemUserLogin(SPSite site)
        {
            if (site != null)
            {
                // Returns the account of the web application's application pool; a null site gives
                // the fixed system login text instead.
                return site.WebApplication.ApplicationPool.Username;

            }
            else
                return (@"Sharepoint\system");
        }

        /// <summary>
        /// IsBadSite
        /// </summary>
        /// <param name="spweb">SPWeb</param>
        /// <returns>bool</returns>
        public static bool IsBadSite(SPWeb spweb)
        {
            bool bRetVal = false;
            try
            {
                // Reading Lists.Count serves as a probe: any exception marks the web as bad, and
                // no other check is made.
                Int32 Cnt = spweb.Lists.Count;
            }
            catch
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        public static bool IsBadSite(IxcCPWeb spweb)
        {
            bool bRetVal = false;
            try
            {
                // Same probe through ListCount on the interface.
                spweb.ListCount();
            }
            catch
            {
                bRetVal = true;
            }
            return bRetVal;
        }


        /// <summary>
        /// isServerEnabled
        /// </summary>
        /// <param name="spSer">SPServer</param>
        /// <returns>bool</returns>
        public static bool isServerEnabled(SPServer spSer)
        {
            bool enabled = false;
            // A server counts as enabled when at least one service instance is Online; a server
            // with no instances gives false.
            foreach (SPServiceInstance inst in spSer.ServiceInstances)
            {
                if (!enabled && inst.Status == SPObjectStatus.Online)
                {
                    enabled = true;
                }
            }

            return enabled;
        }

        public static bool IsFoundationOnly()
        {
            return SPAccessC.IsFoundationOnly();
        }

        /// <summary>
        /// Helper
        /// </summary>
        /// <returns></returns>
        public static bool isMossInstalled()
        {
            return SPAccessC.isMossInstalled();
        }


        /// <summary>
        /// isURLCentralAdmin
        /// </summary>
        /// <param name="sURL">sURL</param>
        /// <param name="zone">SPUrlZone</param>
        /// <returns>bool</returns>
        public static bool isURLCentralAdmin(string sURL, SPUrlZone zone)
        {
            return (sURL + "/").ToLower().Contains(getCentralAdminURL(zone).ToLower());
        }

        /// <summary>
        /// Each PopulateChanges overload fills the row's Description for one kind of change, and
        /// URL where one is known; site and web serve only for lookups.
        /// </summary>
        public static void PopulateChanges(this IxcCPChangeItem change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            // Starts from the not-available text. A missing list or item keeps it, and an error
            // while reading the item is swallowed with the text unchanged.
            String sDescription = xcAdminResources.NLA;
            IxcCPList cpList = web.Lists.TryGetById(change.ListId);
            if (cpList != null)
            {
                try
                {
                    IxcCPListItem cpListItem = cpList.GetItemById(change.Id);
                    if (cpListItem != null)
                    {
                        // The description comes from PopulateListInfo, e.g. "List: Docs; Item:
                        // Report", and the row URL is set to the item's URL.
                        sDescription = PopulateListInfo(web, cpList, cpListItem);
                        workRow["URL"] = cpListItem.Url;
                    }
                }
                catch
                {
                }
            }
            workRow["Description"] = sDescription;
        }

        public static void PopulateChanges(this IxcCPChangeAlert change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = xcAdminResources.NLA;
            try
            {
                // The description is "Alert: " plus the title, with the list information and "; "
                // in front when the alert's list is found. Any failure resets it to the
                // not-available text.
                IxcCPAlert cpAlert = web.Alerts[change.Id];
                sDescription = "Alert: " + cpAlert.Title;
                IxcCPList cpList = web.Lists.TryGetById(cpAlert.ListID);
                if (cpList != null)
                {
                    sDescription = PopulateListInfo(web, cpList, cpAlert) + "; " + sDescription;
                }
            }
            catch
            {
                sDescription = xcAdminResources.NLA;
            }
            workRow["Description"] = sDescription;
        }

        public static void PopulateChanges(this IxcCPChangeFile change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = "";
            try
            {
                // Only a concrete CPWeb can fetch a file by unique id; any other web gives "File
                // ID: " followed by the id.
                CPWeb cpWeb = web as CPWeb;
                if (cpWeb != null)
                {
                    IxcCPFile cpFile = cpWeb.GetFile(change.UniqueId);
                    // A file that exists but has no list item leaves the description empty.
                    if (cpFile.Exists)
                    {
                        if (cpFile.Item != null)
                        {
                            sDescription = PopulateListInfo(web, cpFile.Item.ParentList, cpFile.Item);
                            workRow["URL"] = cpFile.Item.Url;
                        }
                    }
                    else
                    {
                        sDescription = xcAdminResources.NLA;
                    }
                }
                else
                {
                    sDescription = string.Format("File ID: {0}", change.UniqueId.ToString());
                }
            }
            catch
            {
                sDescription = xcAdminResources.NLA;
            }
            workRow["Description"] = sDescription;
        }


        public static void PopulateChanges(this IxcCPChangeContentType change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = "";
            try
            {
                // Described by name as "Content Type: " plus the name; a failed lookup gives the
                // not-available text.
                IxcCPContentType cpCType = web.ContentTypes.GetById(change.ContentTypeId);
                sDescription = "Content Type: " + cpCType.Name;
            }
            catch
            {
                sDescription = xcAdminResources.NLA;
            }
            workRow["Description"] = sDescription;
        }
        public static void PopulateChanges(this IxcCPChangeField change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = "";
            try
            {
                // Described as "Field: " plus the field title; a failed lookup gives the
                // not-available text.
                IxcCPField cpField = web.Fields[change.Id];
                sDescription = "Field: " + cpField.Title;
            }
            catch
            {
                sDescription = xcAdminResources.NLA;
            }
            workRow["Description"] = sDescription;
        }

        public static void PopulateChanges(this IxcCPChangeList change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            IxcCPList cpList = web.Lists.TryGetById(change.Id);
            if (cpList != null)
            {
                // The row URL is set to the list's parent web URL, not to the list itself.
                workRow["Description"] = PopulateListInfo(web, cpList, null);
                workRow["URL"] = cpList.ParentWebUrl;
            }
            else
            {
                workRow["Description"] = xcAdminResources.NLA;
            }
        }

        public static void PopulateChanges(this IxcCPChangeGroup change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = "";
            String sGroup = "";
            String sMember = "";
            try
            {
                // A member is added only for CPChangeGroup changes whose user is found, using Name
                // or Login when Name is empty. Example: "Group: Owners; User: " followed by that
                // name.
                IxcCPGroup cpGroup = web.SiteGroups.GetByID(change.Id);
                if (cpGroup != null)
                {
                    sGroup = cpGroup.Name;
                    try
                    {
                        IxcCPUser cpMember = null;
                        CPChangeGroup cpGroupChange = change as CPChangeGroup;
                        if (cpGroupChange!=null)
                        {
                            cpMember = web.SiteUsers.GetByID(cpGroupChange.UserId);
                        }
                        if (cpMember != null)
                        {
                            sMember = Common.xc2string(cpMember.Name);
                            if (sMember == "") sMember = cpMember.Login;
                        }
                    }
                    catch
                    {
                        // A failure reading the member marks only the member as not available; the
                        // group name found above is kept.
                        sMember = xcAdminResources.NLA;
                    }
                }
                else
                {
                    sGroup = xcAdminResources.NLA;
                }
            }
            catch
            {
                sGroup = xcAdminResources.NLA;
            }
            sDescription = "Group: " + sGroup;
            if (sMember != "") sDescription += "; User: " + sMember;
            workRow["Description"] = sDescription;

        }

        public static void PopulateChanges(this IxcCPChangeUser change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = "";
            String sUser = "";
            try
            {
                // Uses the user's Name, or Login when Name is empty; site administrator changes
                // get an extra "; Site Administrator Change".
                IxcCPUser cpUser = web.SiteUsers.GetByID(change.Id);
                if (cpUser != null)
                {
                    sUser = Common.xc2string(cpUser.Name);
                    if (sUser == "") sUser = cpUser.Login;
                }
                else
                {
                    sUser = xcAdminResources.NLA;
                }

            }
            catch
            {
                sUser = xcAdminResources.NLA;
            }
            sDescription = "User: " + sUser;
            CPChangeUser cpUserChange = change as CPChangeUser;
            if (cpUserChange!=null && cpUserChange.IsSiteAdminChange) sDescription += "; Site Administrator Change";
            workRow["Description"] = sDescription;
        }

        public static void PopulateChanges(this IxcCPChangeFolder change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            // Folder changes reuse the URL already in the row, with no SharePoint lookup.
            string sDescription = "Folder: " + Common.xc2string(workRow["URL"]);
            workRow["Description"] = sDescription;
        }

        public static void PopulateChanges(this IxcCPChangeWeb change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            // Web changes take the name from the row's WEB column and set URL from the web passed
            // in; site changes do the same with SITE.
            workRow["Description"] = "Site: " + workRow["WEB"];
            workRow["URL"] = web.Url;

        }
        public static void PopulateChanges(this IxcCPChangeSite change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            workRow["Description"] = "Site Collection: " + workRow["SITE"];
            workRow["URL"] = site.Url;
        }

        public static void PopulateChanges(this IxcCPChangeView change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            String sDescription = xcAdminResources.NLA;
            IxcCPList cpList = web.Lists.TryGetById(change.ListId);
            if (cpList != null)
            {
                // The view is looked up by the change's id within the change's list.
                IxcCPView cpView = cpList.Views[change.Id];
                if (cpView != null)
                {
                    sDescription = PopulateListInfo(web, cpList, cpView);
                    workRow["URL"] = cpView.Url;
                }
            }
            workRow["Description"] = sDescription;
        }

        public static string PopulateListInfo(IxcCPWeb web, Guid ListId, int ItemId)
        {
            // Returns "" when the list or the item cannot be found.
            IxcCPList cpList = web.Lists.TryGetById(ListId);
            if (cpList != null)
            {
                var cpItem = cpList.GetItemById(ItemId);
                if (cpItem != null)
                {
                    return PopulateListInfo(web, cpList, cpItem);
                }
            }
            return string.Empty;
        }

        public static string PopulateListInfo(IxcCPWeb web, IxcCPList list, Object Item)
        {
            String sList = string.Empty;
            String sItem = string.Empty;
            String sItemType = string.Empty;
            try
            {
                // Only list items and views produce text. Any other Item, null included, leaves
                // sItem empty, and the method returns "".
                IxcCPListItem cpItem = Item as IxcCPListItem;
                IxcCPView cpView = Item as IxcCPView;
                sList = list.Title;
                try
                {
                    if (cpItem != null)
                    {
                        sItem = Common.GetDisplayName(cpItem, false);
                        sItemType = "Item";
                    }
                    else if (cpView != null)
                    {
                        sItem = Common.xc2string(cpView.Title);
                        sItemType = "View";
                    }
                }
                catch
                {
                    sItem = xcAdminResources.NLA;
                }
            }
            catch
            {
                sList = xcAdminResources.NLA;
            }
            if (!string.IsNullOrEmpty(sItem))
            {
                // Example: list "Docs" and view "All Items" give "List: Docs; View: All Items".
                return string.Format("List: {0}; {1}: {2}", sList, sItemType, sItem);
            }
            return string.Empty;
        }

        /// <summary>
        /// Helper function that loads items page by page
        /// </summary>
        /// <param name="list">The list to query</param>
        /// <param name="callback">A function to invoke per-page</param>
        public static void GetFolderItems(IxcCPList list, IxcCPFolder folder, Action<IxcCPListItemCollection> callback)
        {
            GetFolderItems(list, folder, "", callback);
        }

        public static void GetFolderItems(IxcCPList list, IxcCPFolder folder, string queryString, Action<IxcCPListItemCollection> callback)
        {
            // Same paging as the SPList overload. The query object comes from SPAccessC.GetQuery,
            // and the page size is parsed into a temporary, so a bad value leaves 0 and falls back
            // to 100.
            var query = SPAccessC.GetQuery();

            uint result;
            uint listItemsPerPage = 0;
            if (!string.IsNullOrEmpty(CoreCommon.getAppSettings("LISTITEMSPERPAGE")) && uint.TryParse(CoreCommon.getAppSettings("LISTITEMSPERPAGE"), out result))
                listItemsPerPage = result;
            query.RowLimit = (listItemsPerPage > 0) ? listItemsPerPage : 100;

            // On SPV14 the scope is set to RecursiveAll, so items in subfolders come back as well.
            if (SPVersion.Version == SPVersion.SPV14)
                query.ViewAttributes = "Scope='RecursiveAll'";
            
            if (!String.IsNullOrEmpty(queryString))
                query.Query = queryString;

            query.Folder = folder;
            do
            {
                var items = list.GetItems(query);
                if (items != null && items.Count > 0) callback(items);
                try
                {
                    // A null page throws NullReferenceException here too, which ends the paging.
                    query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                }
                catch (NullReferenceException) //SP2010 Bug found with large item count, reading an excess page - NullRef thrown trying to set an internal state 
                {
                    break;
                }
            } while (query.ListItemCollectionPosition != null);
        }

        public static Guid GetConfigSiteGuid()
        {
            return SPAccessC.GetCPConfigurationRootSite().Site.ID;
        }

        public static XmlDocument GetExecuteXMLListItemXML(Guid siteId, string listName, string ListItemKey, out string errormsg)
        {
            errormsg = string.Empty;
            // Returns the parsed XML, or null with errormsg set when the file is not XML, no item
            // matches or the list is missing. Any other exception also gives null but leaves
            // errormsg empty.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                using (SPSite site = new SPSite(siteId))
                {
                    using (SPWeb web = site.RootWeb)
                    {
                        SPListCollection lists = web.Lists;
                        if (SiteActions.ListExists(web, listName))
                        {
                            var list = lists[listName];
                            SPQuery sweQuery = new SPQuery();
                            sweQuery.RowLimit = 1;
                            // Matches the item whose file name (FileLeafRef) equals ListItemKey.
                            // SecurityElement.Escape encodes characters such as < and & so the key
                            // cannot break the CAML XML, and RowLimit 1 takes the first match.
                            sweQuery.Query = "<Where><Eq><FieldRef Name=\"FileLeafRef\"/><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(ListItemKey) +
                                             "</Value></Eq></Where>";
                            SPListItemCollection items = list.GetItems(sweQuery);
                            if (items.Count > 0)
                            {
                                SPListItem item = items[0];

                                // The whole file is read into memory and loaded as XML, with the
                                // document's resolver set to null.
                                using (MemoryStream ms = new MemoryStream(item.File.OpenBinary()))
                                {
                                    try
                                    {
                                        doc.Load(ms);
                                    }
                                    catch (Exception)
                                    {
                                        doc = null;
                                        errormsg = string.Format(Belvovan.CommonCore.xcAdminResources.xcExecuteXMLMsg1, ListItemKey);
                                        LoggingUtil.WriteTrace(TraceLevel.Warning, "File " + item.Title + " is not a valid xml file", CoreCommon.NavigationSwitch);
                                    }
                                }
                            }
                            else
                            {
                                doc = null;
                                errormsg = string.Format(Belvovan.CommonCore.xcAdminResources.xcExecuteXMLMsg2, ListItemKey, listName);
                            }
                        }
                        else
                        {
                            doc = null;
                            errormsg = string.Format(Belvovan.CommonCore.xcAdminResources.xcExecuteXMLMsg3, listName, web.Title);
                        }

                    }
                }
            }
            catch
            {
                doc = null;
            }
            return doc;
        }

        public static SPWorkflowAssociation CreateWebWorkflowAssociation(SPWeb web, Guid templateId, string associationName, SPList taskList, SPList historyList)
        {
            return null;
        }

        public static void AddWorkflowAssociationToWeb(SPWeb web, SPWorkflowAssociation association)
        {
        }


        public static void LoadWebWorkflowAssociationDetails(SPWeb web, bool includeListWorkflowAssociations, bool includeSubsitesWorkflowAssociations, out List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData, out List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData, out List<string> reusableWorkflowNames, out List<WebsiteWorkflowAssociationMigrationData> websiteMigrationData)
        {
            OOTB_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            Designer_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            reusableWorkflowNames = new List<string>();

            List<string> tempReuseableWorkflowsName = new List<string>();

            websiteMigrationData = new List<WebsiteWorkflowAssociationMigrationData>();

            List<WebsiteWorkflowAssociationMigrationData> websiteMigrationDataTemp = new List<WebsiteWorkflowAssociationMigrationData>();
            //check whether workflow assciations are present on the subsite and add them to the association list.
            if (includeListWorkflowAssociations && web.Lists != null && web.Lists.Count > 0)
            {
                // The web's own lists are recorded at level List, with the full web URL.
                websiteMigrationDataTemp = LoadListAssociationMigrationData(web, WorkflowHierarchyLevel.List, web.Url, out tempReuseableWorkflowsName);
                websiteMigrationData.AddRange(websiteMigrationDataTemp);
                reusableWorkflowNames.AddRange(tempReuseableWorkflowsName);

            }
            //then check whether there are any subsites in the current subsite and if so retrieve the migration details and add them to the 
            //list of migration data.
            if (includeSubsitesWorkflowAssociations)
            {
                // Direct subsites are recorded through LoadSubsitesMigrationDetails, with URLs
                // relative to web.
                websiteMigrationDataTemp = LoadSubsitesMigrationDetails(web, web, out tempReuseableWorkflowsName);
                websiteMigrationData.AddRange(websiteMigrationDataTemp);
                reusableWorkflowNames.AddRange(tempReuseableWorkflowsName);
            }

            //Maintaining uniqueness of the reusableWorkflowsName list
            if (reusableWorkflowNames != null && reusableWorkflowNames.Count > 0)
            {
                // Names are made distinct after both passes are merged, since the same reusable
                // workflow can be reported more than once.
                reusableWorkflowNames = reusableWorkflowNames.Distinct().ToList();
            }
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadSubsitesMigrationDetails(SPWeb curweb, SPWeb web, out List<string> reusableWorkflowNames)
        {
            List<WebsiteWorkflowAssociationMigrationData> migrationData = new List<WebsiteWorkflowAssociationMigrationData>();
            List<WebsiteWorkflowAssociationMigrationData> workflowMigrationData = new List<WebsiteWorkflowAssociationMigrationData>();
            List<string> tempReusableWorkflowName = new List<string>();
            reusableWorkflowNames = new List<string>();

            if (curweb.Webs != null && curweb.Webs.Count > 0)
            {
                foreach (SPWeb subWeb in curweb.Webs)
                {
                    if (subWeb.Lists != null && subWeb.Lists.Count > 0)
                    {
                        //check whether there are any list workflow associations and collect data
                        workflowMigrationData = LoadListAssociationMigrationData(subWeb, WorkflowHierarchyLevel.Subsite_List, subWeb.Url.Substring(web.Url.Length), out tempReusableWorkflowName);
                        migrationData.AddRange(workflowMigrationData);

                        reusableWorkflowNames.AddRange(tempReusableWorkflowName);
                    }
                }
            }
            return migrationData;
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadListAssociationMigrationData(SPWeb web, WorkflowHierarchyLevel level, string subsiteUrl, out List<string> reusableWorkflowNames)
        {
            List<WebsiteWorkflowAssociationMigrationData> migrationData = new List<WebsiteWorkflowAssociationMigrationData>();
            List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            WebsiteWorkflowAssociationMigrationData data = new WebsiteWorkflowAssociationMigrationData();
            List<string> tempReusableWorkflowName = new List<string>();
            reusableWorkflowNames = new List<string>();
            // Each list with associations yields one entry, and each of its content types with
            // associations yields another, all tagged with level and subsiteUrl. The out lists are
            // replaced on every call, so each entry holds only its own call's data.
            foreach (SPList item in web.Lists)
            {
                //handle list level associations
                if (item.WorkflowAssociations != null && item.WorkflowAssociations.Count > 0)
                {
                    WorkflowAssociationBeforeMigration.GetWorkflowAssociationDetails(web, item.WorkflowAssociations, null, out OOTB_WorkflowAssociationData, out Designer_WorkflowAssociationData, out tempReusableWorkflowName, item.ID.ToString());
                    data = GetAssociationDetailsToAdd(OOTB_WorkflowAssociationData, Designer_WorkflowAssociationData, item.Title, null, level, true, subsiteUrl);
                    migrationData.Add(data);

                    reusableWorkflowNames.AddRange(tempReusableWorkflowName);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Stored workflow association data for the list " + item.Title + " hidden : " + item.Hidden, SiteActions.SiteActionsSwitch);
                }

                if (item.ContentTypes != null && item.ContentTypes.Count > 0)
                {
                    foreach (SPContentType ctype in item.ContentTypes)
                    {
                        if (ctype.WorkflowAssociations != null && ctype.WorkflowAssociations.Count > 0)
                        {
                            WorkflowAssociationBeforeMigration.GetWorkflowAssociationDetails(web, ctype.WorkflowAssociations, ctype.Name, out OOTB_WorkflowAssociationData, out Designer_WorkflowAssociationData, out tempReusableWorkflowName, item.ID.ToString());
                            data = GetAssociationDetailsToAdd(OOTB_WorkflowAssociationData, Designer_WorkflowAssociationData, item.Title, ctype.Name, level, true, subsiteUrl);
                            migrationData.Add(data);

                            reusableWorkflowNames.AddRange(tempReusableWorkflowName);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Stored workflow association data for list " + item.Title + " hidden : " + item.Hidden + " - Content Type " + ctype.Name, SiteActions.SiteActionsSwitch);
                        }
                    }
                }
            }
            return migrationData;
        }

        /// <summary>
        /// Packs the collected lists and labels into one record; contentTypeName is null for
        /// list-level associations.
        /// </summary>
        private static WebsiteWorkflowAssociationMigrationData GetAssociationDetailsToAdd(List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData, List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData, string listName, string contentTypeName, WorkflowHierarchyLevel level, bool isListAssociation, string subsiteUrl)
        {
            return new WebsiteWorkflowAssociationMigrationData()
            {
                OOTB_WorkflowAssociationMigrationData = OOTB_WorkflowAssociationData,
                Designer_WorkflowAssociationMigrationData = Designer_WorkflowAssociationData,
                ListName = listName,
                ContentTypeName = contentTypeName,
                HierarchyLevel = level,
                IsListAssociation = isListAssociation,
                WebUrl = subsiteUrl
            };
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadSubsiteAssociationMigrationData(SPWeb web, WorkflowHierarchyLevel level, string subsiteUrl)
        {
            return null;
        }

        public static void AddWorkflowAssociationToList(SPList list, SPWorkflowAssociation association)
        {
            list.AddWorkflowAssociation(association);
        }

        public static void AddWorkflowAssociationToListContentType(SPList list, SPWorkflowAssociation association, string contentTypeName)
        {
            // The content type is chosen by name from the list's own content types, and the
            // association is added to it.
            list.ContentTypes[contentTypeName].AddWorkflowAssociation(association);
        }

        public static SPContentType UpdateContentTypePolicy(SPContentType sourceCT, SPContentType targetCT)
        {
            return null;
        }

        public static SPWorkflowAssociation CreateWebContentTypeAssociation(SPWeb web, Guid templateId, string associationName, string taskListToAdd, string historyListToAdd)
        {
            return null;
        }
        public static string AddWorkflowAssociationToWebContentType(SPWeb web, SPWorkflowAssociation association, string contentTypeName)
        {
            return string.Empty;
        }

        public static void UpdateWebWorkflowAssociations(SPWeb web, string listName)
        {
        }
        /// <summary>
        /// There is a possibility that the migrated workflow association may not be available in the target list. We check for
        /// the availability or look it up by its name and then return the value the of the InfoPath Field.
        /// </summary>
        /// <returns></returns>
        public static bool CanMigrateThreeStateWorkflow(String associationData, SPList list, string listName, string fieldTitle)
        {
            #region Important nodes in the xml file
            //<Document xmlns:s="uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882" 
            //xmlns:dt="uuid:C2F41010-65B3-11d1-A29F-00AA00C14882" 
            //xmlns:rs= "urn:schemas-microsoft-com:rowset" xmlns:z="#RowsetSchema" xmlns:q="http://schemas.microsoft.com/office/infopath/2003/ns"
            //xmlns:my="http://schemas.microsoft.com/office/infopath/2003/myXSD" 
            //xmlns:xsd="http://microsoft.com/officenet/jumpstart/category.aspx" 
            //xmlns:ma="http://schemas.microsoft.com/office/2004/documentManagement/">
            //<my:myFields>
            //<my:ProcessNow>false</my:ProcessNow>
            //<my:TransitionReminderSubject>The following document requires your attention: &#10;</my:TransitionReminderSubject> <my:incompleteTaskMessageSubject>The following document has not been processed:&#10;</my:incompleteTaskMessageSubject>
            //<my:TaskCompletedMessageBack>No further action is required, this workflow has completed.</my:TaskCompletedMessageBack> 
            //<my:ProcessingState>FR|FA|WF#913B8B6F-36F9-4FF2-A467-CB37C5D0667F|SG#|SC|DD</my:ProcessingState> 
            //** <my:StatusField>11b0091f-094c-4ab7-97ae-0832c02b3d30</my:StatusField> 
            //<my:NewStatus>Draft</my:NewStatus> 
            //<my:Approver/> 
            //<my:Assignee/> 
            //<my:ApprovalStatus>Pending</my:ApprovalStatus><my:IncompleteTaskDuration>0</my:IncompleteTaskDuration> 
            //<my:StateLog> 
            //<StateEntry><State>Draft</State><Author>SP Access</Author> 
            //<LongTimeStamp>2010-10-26T20:04:02Z</LongTimeStamp>
            //</StateEntry>
            //</my:StateLog>
            //</my:myFields>
            //</Document>
            #endregion
            XmlDocument xdoc = new XmlDocument();
            // The my prefix must be registered for the XPath below to resolve. The status field is
            // read from /my:myFields/my:StatusField, and new Guid throws on text that is not a
            // GUID.
            xdoc.XmlResolver = null;
            XmlNamespaceManager ns = new XmlNamespaceManager(xdoc.NameTable);
            ns.AddNamespace("my", "http://schemas.microsoft.com/office/infopath/2003/myXSD");
            xdoc.LoadXml(associationData);
            XmlNode node = xdoc.SelectSingleNode("/my:myFields/my:StatusField", ns);
            Guid guid = new Guid(node.InnerText);

            bool doesContainStatusField = list.Fields[guid] != null; //This is insufficient as the migration does not maintain the GUID during the move

            if (!doesContainStatusField && !string.IsNullOrEmpty(fieldTitle))
            {
                // When no field has that id, a non-empty fieldTitle is tried through
                // ContainsField.
                doesContainStatusField = list.Fields.ContainsField(fieldTitle);
            }

            return doesContainStatusField;
        }
        public static string IsWorkflowFeatureActive(string siteUrl, string templateId)
        {
            string retVal = string.Empty;
            // Returns the display name of the workflow whose required site feature is missing from
            // the site's Features, or "" when it is present or the template id is not listed.
            // Template ids are compared in lowercase.
            using (SPSite curSPSite = new SPSite(siteUrl))
            {
                switch (templateId.ToLower())
                {
                    case "c6964bff-bf8d-41ac-ad5e-b61ec111731c":
                    case "46c389a4-6e18-476c-aa17-289b0c79fb8f":
                        if (curSPSite.Features[new Guid("02464c6a-9d07-4f30-ba04-e9035cf54392")] == null)
                            retVal = "Routing Workflows";
                        break;
                    case "dd19a800-37c1-43c0-816d-f8eb5f4a4145":
                        if (curSPSite.Features[new Guid("c85e5759-f323-4efb-b548-443d2216efb5")] == null)
                            retVal = "Disposition Approval Workflow";
                        break;
                    case "c6964bff-bf8d-41ac-ad5e-b61ec111731a":
                        if (curSPSite.Features[new Guid("fde5d850-671e-4143-950a-87b473922dc7")] == null)
                            retVal = "Three-state Workflow";
                        break;
                    case "b4154df4-cc53-4c4f-adef-1ecf0b7417f6":
                        if (curSPSite.Features[new Guid("c6561405-ea03-40a9-a57f-f25472942a22")] == null)
                            retVal = "Translation Management Workflow";
                        break;
                    case "2f213931-3b93-4f81-b021-3022434a3114":
                        if (curSPSite.Features[new Guid("6c09612b-46af-4b2f-8dfc-59185c962a29")] == null)
                            retVal = "Collect Signatures Workflow";
                        break;
                }
            }
            return retVal;
        }
        public static XmlNamespaceManager GetXomlNameSpaceManager(XmlDocument xomlDoc)
        {
            // Registers prefixes for workflow XOML. XPath on that document must use x, ns0, ns1,
            // ns2 and pc as bound here, since each binding is the full namespace text.
            XmlNamespaceManager ns = new XmlNamespaceManager(xomlDoc.NameTable);
            ns.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            ns.AddNamespace("ns0", "clr-namespace:Microsoft.SharePoint.WorkflowActions;Assembly=Microsoft.SharePoint.WorkflowActions, Version=12.0.0.0, Culture=neutral, PublicKeyToken=null");
            ns.AddNamespace("ns1", "clr-namespace:Microsoft.SharePoint.WorkflowActions.WithKey;Assembly=Microsoft.SharePoint.WorkflowActions, Version=12.0.0.0, Culture=neutral, PublicKeyToken=null");
            ns.AddNamespace("ns2", "clr-namespace:Microsoft.Office.Workflow.Actions;Assembly=Microsoft.Office.Workflow.Actions, Version=12.0.0.0, Culture=neutral, PublicKeyToken=null");
            ns.AddNamespace("pc", "http://schemas.microsoft.com/office/infopath/2007/PartnerControls");
            return ns;
        }
        public static XmlNamespaceManager GetRulesNameSpaceManager(XmlDocument rulesDoc)
        {
            // Rules documents bind ns0 to ns2 to other namespaces than XOML does, so the two
            // managers cannot be swapped.
            XmlNamespaceManager ns = new XmlNamespaceManager(rulesDoc.NameTable);
            ns.AddNamespace("ns0", "clr-namespace:System.CodeDom;Assembly=System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            ns.AddNamespace("ns1", "clr-namespace:System;Assembly=mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            ns.AddNamespace("ns2", "clr-namespace:Microsoft.SharePoint.WorkflowActions;Assembly=Microsoft.SharePoint.WorkflowActions, Version=12.0.0.0, Culture=neutral, PublicKeyToken=null"); //same NS reused in the rule XML
            return ns;
        }

        /// <summary>
        /// Full runtime type names searched by ServiceDisplayable; the order matters because each
        /// position pairs with URLServices.
        /// </summary>
        public static string[] DisplayServices = {
            "Microsoft.SharePoint.Search.Administration.SPSearchDataAccessServiceInstance",
            "Microsoft.SharePoint.Administration.SPDatabaseServiceInstance",
            "Microsoft.Office.Server.Search.Administration.SearchServiceInstance",
            "Microsoft.Office.Excel.Server.ExcelServerSharedWebServiceInstance",
            "Microsoft.SharePoint.Administration.SPOutboundMailServiceInstance",
            "Microsoft.SharePoint.Administration.SPWebServiceInstance",
            "Microsoft.SharePoint.Administration.SPIncomingEmailServiceInstance",
            "Microsoft.Office.Server.Conversions.LoadBalancerServiceInstance",
            "Microsoft.Office.Server.Conversions.LauncherServiceInstance"
        };

        public static string[] URLServices = {
            "@@CentralAdmin@@/_admin/SPSearchServiceInstanceSettings.aspx?ServerId=@@ServerId@@",
            "@@CentralAdmin@@/_admin/CNTDBADM.aspx",
            "@@CentralAdmin@@/_admin/SearchServiceInstanceSettings.aspx?ServerId=@@ServerId@@",
            "@@CentralAdmin@@/_admin/managessp.aspx", 
            "@@CentralAdmin@@/_admin/globalemailconfig.aspx",
            "@@CentralAdmin@@/_admin/applications.aspx",
            "@@CentralAdmin@@/_admin/IncomingEmail.aspx",
            "@@CentralAdmin@@/_admin/DocConvLoadBalancer.aspx",
            "@@CentralAdmin@@/_admin/DocConvLauncher.aspx"

        };

        /// <summary> 
        /// SPAccessSwitch
        /// </summary> 
        public static TraceSwitch SPAccessSwitch = new TraceSwitch("SPAccessSwitch", "SP Access Switch");

        /// <summary>
        /// Fills the row by the kind of the change, with the handler of that kind; a change of
        /// another kind keeps the "not available" description.
        /// </summary>
        public static void PopulateChanges(this IxcCPChange change, DataRow workRow, IxcCPSite site, IxcCPWeb web)
        {
            // Tests run in this order and the first matching interface wins, so a change
            // implementing two of them is handled by the earlier one.
            if (change is IxcCPChangeItem) ((IxcCPChangeItem)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeAlert) ((IxcCPChangeAlert)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeFile) ((IxcCPChangeFile)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeContentType) ((IxcCPChangeContentType)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeField) ((IxcCPChangeField)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeList) ((IxcCPChangeList)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeGroup) ((IxcCPChangeGroup)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeUser) ((IxcCPChangeUser)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeFolder) ((IxcCPChangeFolder)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeWeb) ((IxcCPChangeWeb)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeSite) ((IxcCPChangeSite)change).PopulateChanges(workRow, site, web);
            else if (change is IxcCPChangeView) ((IxcCPChangeView)change).PopulateChanges(workRow, site, web);
            else workRow["Description"] = xcAdminResources.NLA;
        }
    }
}
