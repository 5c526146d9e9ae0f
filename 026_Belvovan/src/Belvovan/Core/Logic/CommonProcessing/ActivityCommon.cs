/*
 * Resolves the connection strings for the SharePoint usage-logging and analytics databases, then
 * reads hit and user totals from them. GetActivityConnections runs with elevated privileges and
 * tries globally configured providers first. It then falls back to the usage proxy and to
 * GetWAConnectionString, which branches on SPVersion.Version between a reflection-based warehouse
 * lookup and a search reporting database lookup. GetActivity reads one row through a
 * WebDataManager command, and the 2013 helpers sum per-day or per-month columns of a reader
 * already positioned on a row. The AddSQLHitParameters overloads record aggregate ids in
 * ExtremeReportsOperation's static dictionaries, which GetWebGuidForAggregateId reads back.
 */
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Operations;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public class ActivityCommon
    {
        /// <summary>
        /// Returns the analytics database connection string for the site's web application, or an
        /// empty string when none is found. An exception is only traced as a warning, and whatever
        /// wacs held at that point is returned. Only the first proxy whose runtime type name equals
        /// waType is examined, because the break after the service loop also leaves the proxy loop.
        /// </summary>
        public static string GetWAConnectionString(SPSite site)
        {
            string wacs = "";
            SPFarm farm = SPAccessC.GetFarm();
            // The proxy type depends on the version: the WebAnalytics proxy when SPVersion.Version
            // equals SPVersion.SPV14, otherwise the Search proxy. Types here are matched by their
            // full name string rather than by type.
            string waType = (SPVersion.Version == SPVersion.SPV14) ? "Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsServiceApplicationProxy" : "Microsoft.Office.Server.Search.Administration.SearchServiceApplicationProxy";
            try
            {
                foreach (SPServiceApplicationProxy serviceApplicationProxy in site.WebApplication.ServiceApplicationProxyGroup.Proxies)
                {
                    if (serviceApplicationProxy.GetType().ToString().Equals(waType))
                    {
                        // The cast requires every matching proxy to be an
                        // SPIisWebServiceApplicationProxy. Its endpoint is only used by the SPV14
                        // branch, to pick out the service application.
                        Uri endpoint = ((SPIisWebServiceApplicationProxy)serviceApplicationProxy).ServiceEndpointUri;
                        foreach (SPService svc in farm.Services)
                        {
                            if (SPVersion.Version == SPVersion.SPV14)
                            {
                                // Each farm service is offered to GetWAConnString14, which returns
                                // empty for any service that is not the web analytics web service.
                                // The first non-empty result ends the service loop.
                                string cs = GetWAConnString14(endpoint, svc);
                                if (cs != "")
                                {
                                    wacs = cs;
                                    break;
                                }
                            }
                            else
                            {
                                // In the other branch the endpoint is not used. The first database
                                // service that has instances is searched for a search analytics
                                // reporting database, and the break after its instance loop ends
                                // the service loop whether or not one was found.
                                if (svc.GetType().ToString() == "Microsoft.SharePoint.Administration.SPDatabaseService")
                                    if (svc.Instances.Count > 0)
                                    {
                                        foreach (SPServiceInstance instance in svc.Instances)
                                        {
                                            SPDatabaseServiceInstance inst = instance as SPDatabaseServiceInstance;
                                            if (inst != null)
                                            {
                                                foreach (SPDatabase db in inst.Databases)
                                                {
                                                    if (db.GetType().ToString() == "Microsoft.Office.Server.Search.Administration.SearchAnalyticsReportingDatabase")
                                                    {
                                                        wacs = db.DatabaseConnectionString;
                                                        // This break only leaves the database loop of the
                                                        // current instance, so later instances are still
                                                        // scanned and a later match overwrites wacs.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                        break;      //serviceApplicationProxy
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Cannot get WA connection:" + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }
            return wacs;
        }

        /// <summary>
        /// Looks up the web analytics warehouse connection string for one farm service. It returns
        /// empty unless svc's runtime type is the web analytics web service with at least one
        /// application. An application must also match the endpoint and expose a
        /// WarehouseSubscriptions value naming a server and database that an online farm database
        /// matches.
        /// </summary>
        static string GetWAConnString14(Uri endpoint, SPService svc)
        {
            bool islocalservice = false;
            string wacs = "";
            if (svc.GetType().ToString() == "Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsWebService")
                if (((SPPersistedObjectCollection<SPServiceApplication>)(svc.Applications)).Count > 0)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Trying to find Analytics ConnectionString, islocalservice=" + islocalservice.ToString()
                        + ":" + endpoint.PathAndQuery + ":" + svc.Name, galsaRio.Logic.SPAccess.SPAccessSwitch);
                    foreach (SPServiceApplication sapp in svc.Applications)
                    {
                        string sSapp = sapp.Id.ToString();
                        if (!islocalservice)
                        {
                            // An application matches when the endpoint path ends with its Id
                            // without hyphens, compared case-insensitively. For example, an Id
                            // written as 8-4-4-4-12 hex groups must appear as the last 32 hex
                            // characters of the path. Once one matches, islocalservice stays true
                            // and later applications are skipped.
                            islocalservice = endpoint.AbsolutePath.ToLower().EndsWith(sSapp.ToLower().Replace("-", ""));
                            if (islocalservice)
                            {
                                // WarehouseSubscriptions is read by reflection, so a missing
                                // property (pInfo null) or a null value leaves the result empty.
                                System.Reflection.PropertyInfo pInfo = sapp.GetType().GetProperty("WarehouseSubscriptions");
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Trying to find Analytics ConnectionString #2, islocalservice=" + islocalservice.ToString()
                                    + ":" + (pInfo == null).ToString(), galsaRio.Logic.SPAccess.SPAccessSwitch);
                                if (pInfo != null)
                                {
                                    object pValue = pInfo.GetValue(sapp, null);
                                    if (pValue != null)
                                    {
                                        string s = pValue.ToString();
                                        XmlDocument subscriptions = new XmlDocument();
                                        // With XmlResolver set to null, LoadXml does not resolve
                                        // external entities or DTDs referenced by the subscription
                                        // XML.
                                        subscriptions.XmlResolver = null;
                                        subscriptions.LoadXml(s);
                                        if (subscriptions.ChildNodes.Count > 0 && subscriptions.ChildNodes[0].ChildNodes.Count > 0)
                                        {
                                            // Only the text of the first child of the first
                                            // top-level node is used. It is split on ';', with
                                            // part 0 taken as the server name and part 1 as the
                                            // database name, so text with fewer than two parts
                                            // triggers no database search.
                                            string sDb = subscriptions.ChildNodes[0].ChildNodes[0].InnerText;
                                            string[] dbParts = sDb.Split(new char[] { ';' });
                                            if (dbParts.Length >= 2)
                                            {
                                                // The database search uses SPFarm.Local rather than
                                                // the farm fetched by the caller, and it scans only
                                                // instances whose status is Online.
                                                SPDatabaseService dbService = SPFarm.Local.Services.GetValue<SPDatabaseService>();
                                                foreach (SPDatabaseServiceInstance dbInstance in dbService.Instances)
                                                {
                                                    if (dbInstance.Status == SPObjectStatus.Online)
                                                    {
                                                        foreach (SPDatabase db in dbInstance.Databases)
                                                        {
                                                            if (db.GetType().ToString().CompareTo("Microsoft.Office.Server.WebAnalytics.Administration.WebAnalyticsWarehouseDatabase") == 0)
                                                            {
                                                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Concat(new object[] { "Trying to find Analytics ConnectionString #3, database type=", db.GetType(), ",sDb=", sDb, ",db server=", db.Server, ",db name=", db.Name }), galsaRio.Logic.SPAccess.SPAccessSwitch);
                                                                // A database matches when its server name and
                                                                // database name equal the two subscription parts,
                                                                // ignoring case. Failing that, the DataSource and
                                                                // InitialCatalog parsed from its connection string
                                                                // are compared the same way, trimmed on both sides.
                                                                bool isMatch = db.Server.Name.ToLower() == dbParts[0].Trim().ToLower() && db.Name.ToLower() == dbParts[1].Trim().ToLower();
                                                                if (!isMatch && !string.IsNullOrEmpty(db.DatabaseConnectionString) && db.DatabaseConnectionString.Trim() != "")
                                                                {
                                                                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(db.DatabaseConnectionString);
                                                                    isMatch = builder.DataSource.Trim().ToLower() == dbParts[0].Trim().ToLower() && builder.InitialCatalog.Trim().ToLower() == dbParts[1].Trim().ToLower();
                                                                }
                                                                if (isMatch)
                                                                {
                                                                    // The loop does not break, so if several warehouse
                                                                    // databases match, the last one scanned wins.
                                                                    wacs = db.DatabaseConnectionString;
                                                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Analytics ConnectionString found", galsaRio.Logic.SPAccess.SPAccessSwitch);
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
            return wacs;
        }

        /// <summary>
        /// Builds an AnalyticsConnection holding the web application id plus the logging and
        /// analytics connection strings for the site. Both lookups run inside
        /// xcSecurity.RunWithElevatedPrivileges, and the lambda writes into conn's fields, which
        /// are returned after that call.
        /// </summary>
        public static galsaRio.Logic.AnalyticsConnection GetActivityConnections(SPSite spsite)
        {
            galsaRio.Logic.AnalyticsConnection conn = new galsaRio.Logic.AnalyticsConnection();
            conn.WAPGUID = spsite.WebApplication.Id;
            string sWebAppId = conn.WAPGUID.ToString();
            // Starting from empty matters, because the proxy loop below only assigns a logging
            // string while it is still empty.
            conn.sLoggingConnectionString = "";
            xcSecurity.RunWithElevatedPrivileges(new Action(() =>
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: Getting Global Logging Connections", SPAccessC.SPAccessSwitch);
                // The global provider settings under the GlobalLSP and GlobalLSPWAPs keys for this
                // web application id are tried first. The usage proxy path runs only when that
                // call returns false.
                if (!galsaRio.Logic.SPAccess.GetGlobalProviderConnection(ref conn.sLoggingConnectionString, sWebAppId, "GlobalLSP", "GlobalLSPWAPs"))
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: Getting Context", SPAccessC.SPAccessSwitch);
                    SPServiceContext context = SPServiceContext.GetContext(spsite);
                    if (context != null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: Getting Proxies", SPAccessC.SPAccessSwitch);
                        // Proxies come from the current service context when there is one,
                        // otherwise from the site's context. The site context must still be
                        // non-null to reach this point.
                        SPServiceContext proxyContext = (SPServiceContext.Current != null) ? SPServiceContext.Current : context;
                        IEnumerable<SPServiceApplicationProxy> proxies = proxyContext.GetProxies(typeof(SPUsageApplicationProxy));
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: After Getting Proxies", SPAccessC.SPAccessSwitch);
                        foreach (SPServiceApplicationProxy proxy in proxies)
                        {
                            SPUsageApplicationProxy usageProxy = (SPUsageApplicationProxy)proxy;
                            // Only the first usage proxy supplies the logging connection string;
                            // later proxies are ignored because the string is no longer empty.
                            if (conn.sLoggingConnectionString == "")
                            {
                                conn.sLoggingConnectionString = usageProxy.DatabaseConnectionString;
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Logging ConnectionString found", galsaRio.Logic.SPAccess.SPAccessSwitch);
                            }
                        }
                    }
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: Getting Global Analytics Connections", SPAccessC.SPAccessSwitch);
                // Analytics follows the same pattern with the GlobalWASP keys. It falls back to
                // GetWAConnectionString, which yields an empty string when nothing is found.
                bool hasGlobalAnalytics = galsaRio.Logic.SPAccess.GetGlobalProviderConnection(ref conn.sAnalyticsConnectionString, sWebAppId, "GlobalWASP", "GlobalWASPWAPs");
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: After Getting Global Analytics Connections", SPAccessC.SPAccessSwitch);
                if (!hasGlobalAnalytics)
                {
                    conn.sAnalyticsConnectionString = GetWAConnectionString(spsite);
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetActivityConnections: After Getting All Connections", SPAccessC.SPAccessSwitch);
            }));
            return conn;
        }

        /// <summary>
        /// Reads hits, users, and the first and last activity dates for a site or web over a date
        /// range. Slots 0 and 1 of the result hold hits and users, and slots 2 and 3 stay 0 except
        /// for a web, where both become -1. MinDate and LastAccessed are overwritten only when a
        /// row exists and that column is not null.
        /// </summary>
        public static decimal[] GetActivity(string type, string dtstart, string dtend, string sGuid, string siteGuid, WebDataManager dbman, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
        {
            decimal[] results = new decimal[4] { 0, 0, 0, 0 };
            Dictionary<string, object> hshParms = new Dictionary<string, object>();
            // Both dates are parsed with DateTime.Parse using the current culture. They are sent
            // as date id strings computed as year*10000 + month*100 + day.
            hshParms.Add("@STARTDATE", WADetails.GetDateId(DateTime.Parse(dtstart)).ToString());
            hshParms.Add("@ENDDATE", WADetails.GetDateId(DateTime.Parse(dtend)).ToString());
            Guid AggId = Guid.Empty;
            string cmdTag = "GET_ACTIVITY_WA";
            // A web is identified by hashing its site and web ids together and uses the
            // no-children command, while any other type hashes sGuid alone. The Guid constructor
            // throws if a string is not a valid Guid.
            if (type != "WEB")
                AggId = WADetails.GetWAId(new Guid(sGuid));
            else
            {
                cmdTag = "GET_ACTIVITY_WA_NO_CHILDREN";
                AggId = WADetails.GetWebWAId(new Guid(siteGuid), new Guid(sGuid));
            }
            hshParms.Add("@AGGGUID", AggId);
            // The SQL text is looked up by command tag in the SQL_14 group and run on the MAIN
            // connection.
            string sSQL = dbman.getSQL("SQL_14", cmdTag);
            CPSqlDataReader dr = dbman.GetDatareaderWParms("MAIN", sSQL, hshParms);
            try
            {
                // Only the first row is read. With no row, the array stays all zeros and the ref
                // dates are left untouched.
                if (dr.Read())
                {
                    results[0] = galsaRio.Logic.Common.xc2decimal(dr["Hits"]);
                    results[1] = galsaRio.Logic.Common.xc2decimal(dr["Users"]);
                    if (type == "WEB")
                    {
                        results[2] = -1;
                        results[3] = -1;
                    }
                    if (!(dr["MinDate"] is System.DBNull))
                    {
                        MinDate = WADetails.GetDateFromId((int)dr["MinDate"]);
                    }
                    if (!(dr["LastAccessed"] is System.DBNull))
                    {
                        LastAccessed = WADetails.GetDateFromId((int)dr["LastAccessed"]);
                        // A last-access date later than now is treated as unknown and reset to
                        // DateTime.MinValue.
                        if (LastAccessed > DateTime.Now)
                            LastAccessed = DateTime.MinValue;
                    }
                }
            }
            finally
            {
                // The end time is written and the reader closed even when reading throws.
                dbman.WriteEndTime();
                dr.Close();
            }
            return results;
        }

        /// <summary>
        /// Sets the start and end date ids in hshParms, replacing any existing values, then returns
        /// the aggregate ids for the selected nodes.
        /// </summary>
        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, DateTime StartDate, DateTime EndDate, List<galsaRio.Logic.PTTreeNode> cols)
        {
            hshParms["@STARTDATE"] = WADetails.GetDateId(StartDate).ToString();
            hshParms["@ENDDATE"] = WADetails.GetDateId(EndDate).ToString();
            return AddSQLHitParameters(hshParms, cols);
        }

        /// <summary>
        /// Turns each selected node into an aggregate id string, in selection order, and registers
        /// it in ExtremeReportsOperation's static maps. Site-level nodes map the id to the node
        /// guid, and web nodes map it to the site and web guid pair. Existing keys are kept, so a
        /// duplicate node appears twice in the list but is stored once. A null or empty cols
        /// returns a single Guid.Empty string.
        /// </summary>
        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, List<galsaRio.Logic.PTTreeNode> cols)
        {
            List<string> aggregateIds = new List<string>();
            if (cols != null && cols.Count > 0)
            {
                foreach (galsaRio.Logic.PTTreeNode node in cols)
                {
                    Guid aggregateId;
                    if (node.type != "WEB")
                    {
                        aggregateId = WADetails.GetWAId(node.guid);
                        if (!ExtremeReportsOperation.SitesByAggregation.ContainsKey(aggregateId))
                            ExtremeReportsOperation.SitesByAggregation.Add(aggregateId, node.guid);
                    }
                    else
                    {
                        aggregateId = WADetails.GetWebWAId(node.SITEGUID, node.guid);
                        if (!ExtremeReportsOperation.WebsByAggregation.ContainsKey(aggregateId))
                        {
                            galsaRio.Logic.SiteWebGuids swg = new galsaRio.Logic.SiteWebGuids();
                            swg.guidSite = node.SITEGUID;
                            swg.guidWeb = node.guid;
                            ExtremeReportsOperation.WebsByAggregation.Add(aggregateId, swg);
                        }
                    }
                    aggregateIds.Add(aggregateId.ToString());
                }
            }
            else
            {
                aggregateIds.Add(Guid.Empty.ToString());
            }
            return aggregateIds;
        }

        /// <summary>
        /// Works like the node overload, but for a list of web id strings under one site. Each
        /// string must parse as a Guid, or the Guid constructor throws.
        /// </summary>
        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, Guid SiteGuid, List<string> WebGuids)
        {
            List<string> aggregateIds = new List<string>();
            if (WebGuids != null && WebGuids.Count > 0)
            {
                foreach (string webGuid in WebGuids)
                {
                    Guid webId = new Guid(webGuid);
                    Guid aggregateId = WADetails.GetWebWAId(SiteGuid, webId);
                    if (!ExtremeReportsOperation.WebsByAggregation.ContainsKey(aggregateId))
                    {
                        galsaRio.Logic.SiteWebGuids swg = new galsaRio.Logic.SiteWebGuids();
                        swg.guidSite = SiteGuid;
                        swg.guidWeb = webId;
                        ExtremeReportsOperation.WebsByAggregation.Add(aggregateId, swg);
                    }
                    aggregateIds.Add(aggregateId.ToString());
                }
            }
            else
            {
                aggregateIds.Add(Guid.Empty.ToString());
            }
            return aggregateIds;
        }

        /// <summary>
        /// Reverses the web mapping recorded by the AddSQLHitParameters overloads. It returns
        /// Guid.Empty for any id never registered as a web, since only WebsByAggregation is
        /// checked.
        /// </summary>
        internal static Guid GetWebGuidForAggregateId(Guid AggregateId)
        {
            if (ExtremeReportsOperation.WebsByAggregation.ContainsKey(AggregateId))
                return ExtremeReportsOperation.WebsByAggregation[AggregateId].guidWeb;
            return Guid.Empty;
        }

        /// <summary>
        /// Reads hits and average unique users from the current reader row and fills the caller's
        /// dates array. dates[0] gets the start shown, dates[1] the end shown, and dates[2], when
        /// present, the last processing time. The array must have at least two elements.
        /// </summary>
        internal static decimal[] GetActivity2013(CPSqlDataReader dr, DateTime StartDate, DateTime EndDate, DateTime[] dates)
        {
            decimal[] results = null;
            // The current month comes from today's date converted to UTC and is compared with the
            // month of the row's LastProcessingTime.
            int currentMonth = DateTime.Today.ToUniversalTime().Month;
            DateTime lastProcessingTime = (DateTime)dr["LastProcessingTime"];
            int processedMonth = lastProcessingTime.Month;
            int monthNumber = (int)dr["MonthNumber"];
            dates[1] = lastProcessingTime.ToLocalTime();
            if (dates.Length >= 3)
                dates[2] = dates[1];
            // Day slots are used only when processing ran this month, the row's start and end
            // month numbers both equal its MonthNumber, and the range spans under 15 days. For
            // example, the 1st to the 10th qualifies because the 1st plus 15 days falls after the
            // 10th. Otherwise month slots are summed and the start is moved to the first of its
            // month.
            if (currentMonth == processedMonth
                && (int)dr["StartMonthNumber"] == monthNumber
                && (int)dr["EndMonthNumber"] == monthNumber
                && StartDate.AddDays(15) > EndDate)
            {
                results = GetHitsAndUsers2013(dr, (int)dr["StartDayNumber"], (int)dr["EndDayNumber"], false);
                dates[0] = StartDate.ToLocalTime();
            }
            else
            {
                results = GetHitsAndUsers2013(dr, (int)dr["StartMonthNumber"], (int)dr["EndMonthNumber"], true);
                dates[0] = new DateTime(StartDate.Year, StartDate.Month, 1);
                // When processing last ran in an earlier month, the end shown becomes the last day
                // of EndDate's month; otherwise it stays at the last processing time.
                if (currentMonth != processedMonth)
                    dates[1] = new DateTime(EndDate.Year, EndDate.Month, DateTime.DaysInMonth(EndDate.Year, EndDate.Month));
            }
            return results;
        }

        /// <summary>
        /// Returns hits summed over the slots and unique users averaged per slot. When StartSlot
        /// exceeds EndSlot the range wraps, running from StartSlot to the last slot (36 for months,
        /// 14 for days) and then from 0 to EndSlot. For months with StartSlot 35 and EndSlot 1,
        /// slots 35, 36, 0 and 1 are summed, and users are divided by 1 + 1 + (36 - 35 + 1) = 4.
        /// </summary>
        internal static decimal[] GetHitsAndUsers2013(CPSqlDataReader dr, int StartSlot, int EndSlot, bool isMonths)
        {
            decimal[] results = new decimal[2];
            if (StartSlot <= EndSlot)
            {
                GetHitsAndUsers2013(dr, StartSlot, EndSlot, isMonths, results);
                // For a plain range such as slots 3 to 5, the divisor is 5 - 3 + 1 = 3.
                results[1] = results[1] / (EndSlot - StartSlot + 1);
            }
            else
            {
                int lastSlot = isMonths ? 36 : 14;
                GetHitsAndUsers2013(dr, StartSlot, lastSlot, isMonths, results);
                GetHitsAndUsers2013(dr, 0, EndSlot, isMonths, results);
                int slotCount = EndSlot + 1 + (lastSlot - StartSlot + 1);
                results[1] = results[1] / slotCount;
            }
            return results;
        }

        /// <summary>
        /// Adds the Hits and UUs columns of each slot into results[0] and results[1] without
        /// resetting them, so the wrapping caller can accumulate two ranges into one array. Nothing
        /// is added when StartSlot exceeds EndSlot.
        /// </summary>
        internal static void GetHitsAndUsers2013(CPSqlDataReader dr, int StartSlot, int EndSlot, bool isMonths, decimal[] results)
        {
            string prefix = isMonths ? "Month" : "Day";
            if (StartSlot <= EndSlot)
            {
                for (int slot = StartSlot; slot <= EndSlot; slot++)
                {
                    // Slot numbers below 10 get a leading zero. Slot 7 of a day range reads
                    // Day07Hits and Day07UUs, and slot 12 of a month range reads Month12Hits.
                    string column = prefix + (slot > 9 ? "" : "0") + slot.ToString();
                    results[0] += GetDecimalData(dr, column + "Hits");
                    results[1] += GetDecimalData(dr, column + "UUs");
                }
            }
        }

        /// <summary>
        /// Null database values count as 0, so an empty slot adds nothing to the sums.
        /// </summary>
        internal static decimal GetDecimalData(CPSqlDataReader dr, string Column)
        {
            if (dr[Column] is System.DBNull)
                return 0;
            return galsaRio.Logic.Common.xc2decimal(dr[Column]);
        }
    }
}
