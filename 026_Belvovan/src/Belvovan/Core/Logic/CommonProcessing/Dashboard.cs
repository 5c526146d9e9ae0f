/*
 * Gathers farm-wide dashboard figures for a per-user DashboardContainer: server, web application,
 * site collection and site counts, total and content database storage, the largest site
 * collections, and site creation growth over the last 30 days. GetDashboardData only posts to a
 * REST endpoint, while GetDashboardDataMethod does the gathering: it claims the container, empties
 * it, fills it, then marks it available. In server object model mode it reads storage and summary
 * data through elevated operation and report queries. In client object model mode it pages through
 * search REST results instead. The static RESTRowLimit is both the page size and the startrow step
 * for every search loop. GetSCSizesWithSecurity filters the stored largest-site list for a given
 * user when it is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Xml.Linq;
using Belvovan.CommonCore.DataContracts.REST.Dashboard;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.Dashboard;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using galsaRio.Reports;
using System.ServiceModel.Channels;
using Belvovan.CommonCore;
using System.IO;

namespace Belvovan.Core.Logic.CommonProcessing
{
	public class Dashboard
    {
        /// <summary>
        /// Page size sent as rowlimit in every search query and the step used to compute startrow;
        /// GetDashboardData may overwrite this shared static from the RESTRowLimit app setting.
        /// </summary>
        public static int RESTRowLimit = 50;
        /// <summary>
        /// Maximum number of largest site collections kept in the container's SCSizes list.
        /// </summary>
        private const int TOP_SC_SIZE = 10;

        public static void GetDashboardData()
        {
            try
            {
                // An empty setting keeps the current value; a non-numeric one resets it to 50,
                // because a failed TryParse has already written 0 into the field.
                string val = CoreCommon.getAppSettings("RESTRowLimit");
                if (val != "" && ! int.TryParse(val, out Belvovan.Core.Logic.CommonProcessing.Dashboard.RESTRowLimit))
                    Belvovan.Core.Logic.CommonProcessing.Dashboard.RESTRowLimit = 50;

                // Relative path appended to the REST base address chosen below.
                string path = "UI/api/tile/CalculateDashboardValues";
                RESTClientBase rest;                
                List<string> credentials = null;

                // Server object model mode posts to the configuration root site plus the layouts
                // path and sends no credentials (null); client mode posts relative to the current
                // page with the logged-in user's name and password.
                if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
                {
                    rest = new RESTClientBase(SPAccessC.GetCPConfigurationRootSite().Url + CoreCommon.FSLayoutsBelvovan());
                }
                else
                {
                    string url = HttpContext.Current.Request.Url.ToString();
                    // Keeps the request URL up to and including its last '/', e.g.
                    // ".../a/b/page.aspx" becomes ".../a/b/".
                    rest = new RESTClientBase(url.Substring(0, url.LastIndexOf('/') + 1));
                    string user = SPAccessC.GetUserName();
                    string pass = SPAccessC.GetLoggedUserCredetntials().Password;
                    credentials = new List<string>() { user, pass };
                }

                // The async flag is set before posting; any exception from building or sending the
                // request is logged as a warning and not rethrown.
                rest.CallAsync = true;
                rest.PostMessage<String, List<string>>(path, credentials);

            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Error calling dashboard service: '{0}'. '{1}'", e.Message, e.StackTrace), Traverse.TraverseDetailsSwitch);
            }
        }

        public static void GetDashboardDataMethod()
        {
            DashboardContainer container = null;
            string sUserName = "";
            bool bStarted = false;
            try
            {
                // Get containers
                if (SPAccessC.isClientOM)
                {
                    // Client mode keys the container by the logged-in user; server mode keys it by
                    // the application pool account, so all server-mode callers share one
                    // container.
                    sUserName = SPAccessC.GetUserName();
                }
                else
                    sUserName = Microsoft.SharePoint.SPContext.Current.Web.Site.WebApplication.ApplicationPool.Username;
                RelaxedS.GetCPUserValues(sUserName, true);
                container = DashboardContainer.GetContainer(sUserName);

                // Don't repeat if data is available
                if (container.isDataAvailable || container.isInProcess)
                    return;
                // bStarted is set only here, so the finally block clears isInProcess only when
                // this call was the one that set it.
                lock (container) { container.isInProcess = true; bStarted = true; } // prevents each user from initiating multiple instances

                // The farm node with AllChildren set is the single selection, and the storage and
                // summary queries read selection[0] for its guid and type.
                PTTreeNode fn = CommonC.getFarmNode();
                fn.AllChildren = true;
                List<PTTreeNode> selection = new List<PTTreeNode>() { fn };
                // Clears the container before the new values are added.
                container.Empty();

                if (!SPAccessC.isClientOM)
                {
                    // GetStorage must run first because its GB total is the Total that GetSummary
                    // shows as storage.
                    decimal Total = GetStorage(container, sUserName, selection, DataStorageUnit.GB);
                    GetSummary(container, sUserName, selection, Total);
                }
                else
                    GetSizesFromSearch(container);

                // Growth runs in both modes, after the size and summary data.
                GetGrowth(container);

                // Reached unless an exception escapes; the called methods catch and log most of
                // their own errors, so partial data can still be marked available.
                lock (container) { container.isDataAvailable = true; }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting dashboard data:" + e.ToString(), Traverse.TraverseDetailsSwitch);
            }
            finally
            {
                // container stays null if getting the user or container threw, and bStarted is
                // false if the early return was taken.
                if (container != null && bStarted)
                {
                    lock (container) { container.isInProcess = false; }
                }
            }
        }

        // GET STORAGE
        public static decimal GetStorage(DashboardContainer d, string sUser, List<PTTreeNode> selection, DataStorageUnit unit)
        {
            // Queries site storage for the farm under elevated privileges, sorts the rows by Size,
            // sums them, and stores the TOP_SC_SIZE largest in d.SCSizes. It returns 0 when there
            // are no rows; otherwise it returns the sum, divided by 1024 when unit is GB.
            decimal totalStorage = new decimal();
            try
            {
                DataSet ds = null;
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    ds = SiteStorageOperation.GetSiteStorage(selection[0].guid.ToString(), "FARM", DateTime.Today.ToString(), "UPPER", selection, sUser, false, Guid.NewGuid().ToString());
                });

                // This early return leaves d.SCSizes as it was.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return 0;

                // Clone copies only the schema, so Size's type can still be changed; ImportRow
                // then converts each Size value into the decimal column.
                DataTable dt = ds.Tables[0].Clone();
                dt.Columns["Size"].DataType = typeof(decimal); // convert to decimal so proper sorting gets done
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dt.ImportRow(dr); // only import once doing the conversion
                }

                dt.DefaultView.Sort = "Size DESC"; // default is ASC (desc means retrieve top n), then re-create the table from this default view.
                // ToTable materialises the sorted view, so Rows[0] is the largest site collection
                // in the loop below.
                dt = dt.DefaultView.ToTable();

                // Get total
                object totalValue = dt.Compute("SUM(Size)", "");
                // When every Size is null the sum is DBNull, which prints as empty, so
                // totalStorage stays 0.
                if (totalValue != null && !string.IsNullOrEmpty(totalValue.ToString()))
                {
                    if (!decimal.TryParse(totalValue.ToString(), out totalStorage))
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "GetStorage - unable to parse Sum(Size) totals", Traverse.TraverseDetailsSwitch);
                    }
                }

                // Write top n to dashboard
                List<SCSize> listSCSize = new List<SCSize>();
                for (int iTop = 0; (iTop < TOP_SC_SIZE) && (iTop < dt.Rows.Count); iTop++) // if rows less than top 10, won't enter
                {
                    // Each size is rounded to two decimals and paired with that row's SITEURL.
                    listSCSize.Add(new SCSize(Math.Round(CoreCommon.xc2decimal(dt.Rows[iTop]["Size"]), 2), CoreCommon.xc2string(dt.Rows[iTop]["SITEURL"])));
                }
                // Locks the current list object, then replaces the reference with the new list.
                lock (d.SCSizes) { d.SCSizes = listSCSize; }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error getting Storage dashboard data: {0} - {1}", e.StackTrace, e.ToString()), Traverse.TraverseDetailsSwitch);
            }
            // Also applies after a caught exception, to whatever total was reached; e.g. a sum of
            // 5120 returns 5 for GB.
            if (unit == DataStorageUnit.GB)
                return totalStorage / 1024;
            else
                return totalStorage;
        }

        // GET SUMMARY
        public static void GetSummary(DashboardContainer d, string sUser, List<PTTreeNode> selection, decimal Total)
        {
            // The whole body runs elevated. Each query section has its own try, so one failure
            // does not stop the rest. Each section adds its summary entries only when its query
            // returned rows.
            xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    // Number of servers
                    DataSet ds = null;
                    try {
                        ds = ServersOperation.GetServerSummary(selection, null, sUser, true, false);
                        int iAllServersCount = 0;
                        if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                iAllServersCount += CoreCommon.xc2Int(dr["SERVERCOUNT"]);
                            }
                            // The server count is the SERVERCOUNT column summed over all returned
                            // rows.
                            d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.Servers, CoreCommon.xc2string(iAllServersCount), "Servers.png");
                        }
                    } catch(Exception e) {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting Servers dashboard data:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                    }

                    // Number of web apps, site collections and sites
                    try {
                        // Empty category list passed to the SUMMARYWAP report query, which is run
                        // for the farm as of today.
                        string[] categoryDisp = { };
                        ds = galsaRio.Reports.ReportsCommon.GetTraverseDS(SPLevel.FARM, "SUMMARYWAP", categoryDisp, DateTime.Today.ToShortDateString(), "", "FARM", true, false, sUser, null, selection, "");
                        int iAllAppCount = 0;
                        int iAllSiteColCount = 0;
                        long iAllSiteCount = 0;
                        if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                iAllSiteColCount += CoreCommon.xc2Int(dr["SiteCollection"]);
                                iAllAppCount += CoreCommon.xc2Int(dr["AppCount"]);
                                iAllSiteCount += CoreCommon.xc2long(dr["SiteCount"]);
                            }
                            d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.WebApplications, CoreCommon.xc2string(iAllAppCount), "WebApplications.png");
                            d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.SiteCollections, CoreCommon.xc2string(iAllSiteColCount), "SiteCollections.png");
                            if (iAllSiteCount != 0) // zero indicates not being gathered so ignore
                            {
                                d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.Sites, CoreCommon.xc2string(iAllSiteCount), "Sites.png");
                            }
                        }
                    } catch(Exception e) {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting Summary dashboard data:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                    }

                    // Total Storage
                    if (Total > 0)
                    {
                        Total = decimal.Round(Total, 2);
                        d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.StorageGB, Total.ToString(), "Storage.png");
                    }

                    // Size of Content DBs
                    try {
                        // Each report manager gets a new Guid string, as the storage query does.
                        ReportManager rm = new ReportManager(selection, true, Guid.NewGuid().ToString(), sUser);

                        ds = rm.GetContentDBStorage(selection[0].guid.ToString(), selection[0].type, "");
                        decimal iAllTotal = new decimal();
                        List<string> trackCounts = new List<string>(); // don't allow Count (as this is the # of Frontends, not the size of all database)
                        if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                // The key is "SERVER:CONTENTDB"; rows with both fields empty give
                                // ":" and are skipped. A repeated pair such as "S1:DB1" adds its
                                // data and log size only once.
                                string trackServer = CoreCommon.xc2string(dr["SERVER"]) + ":" + CoreCommon.xc2string(dr["CONTENTDB"]);
                                if (trackServer != ":" && !trackCounts.Contains(trackServer))
                                {
                                    iAllTotal += CoreCommon.xc2decimal(dr["CDBSIZE"]);
                                    iAllTotal += CoreCommon.xc2decimal(dr["LOGSIZE"]); // include the Log
                                    trackCounts.Add(trackServer);
                                }
                            }
                            // The summed data plus log size is divided by 1024 and rounded, e.g.
                            // 3072.5 becomes 3.00.
                            iAllTotal = decimal.Round(iAllTotal / 1024, 2);
                            d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.ContentDataBaseSizeGB, CoreCommon.xc2string(iAllTotal), "ContentDatabases.png");
                        }
                    } catch(Exception e) {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting Content Databases dashboard data:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                    }
                });
        }

        // GET GROWTH
        public static void GetGrowth(DashboardContainer d)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                // Builds one search query for site collections created in the last 30 days and
                // runs it again for webs. Both runs add into the same array of two-day buckets.
                try
                {                    
                    string serviceBase = SPAccessC.GetRestBaseURL();

                    DateTime today = DateTime.Today;
                    DateTime day30 = today.AddDays(-30); // use the underlying time zone format produced (don't need to worry about the time)
                    // Only the first ten characters of the formatted date go into the created>=
                    // filter.
                    string restUrl = serviceBase + "_api/search/query?querytext='contentclass:sts_site AND created>=" + CoreCommon.xcDate2String(day30).Substring(0,10) + "'" +
                                     "&selectproperties='Path,Created'&trimduplicates=false";

                    // 15 buckets of two days each cover the 30-day window; GetGrowthOfType puts
                    // the newest items in bucket 14.
                    long[] growthCounts = new long[15];
                    bool bSitesFound = GetGrowthOfType(restUrl, today, growthCounts);
                    // Swapping the content class reuses the same date filter and properties for
                    // subsites.
                    bool bWebsFound = GetGrowthOfType(restUrl.Replace("sts_site", "sts_web"), today, growthCounts);
                    List<SiteCount> listSiteCount = new List<SiteCount>();
                    if (bSitesFound || bWebsFound)
                    {
                        for (int i = 0; i < growthCounts.Length; i++)
                        {
                            // Bucket i is labelled day i*2+2, so bucket 0 is day 2 and bucket 14
                            // is day 30.
                            listSiteCount.Add(new SiteCount() { day = i*2+2, sites = growthCounts[i]});
                        }
                    }
                    // When neither query found anything, an empty list is stored.
                    lock (d.SiteCounts) { d.SiteCounts = listSiteCount; }
                }
                catch(Exception e) {
                    // On error the growth list is replaced with an empty one, so stale data is not
                    // shown.
                    lock (d.SiteCounts) { d.SiteCounts = new List<SiteCount>(); }
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting dashboard growth data:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                }
            });
        }

        // counts will contain the number of items per two day period, for sites and subsites.  Key is that it's 'created'.
        private static bool GetGrowthOfType(string sRESTUrlBase, DateTime today, long[] counts)
        {
            // Pages through search results and adds one to a bucket of counts for each Created
            // value. It returns false when the first page is empty or an error occurs, and true
            // otherwise.
            try
            {
                bool bMoreData = true;
                string sRestRowLimit = "&rowlimit=" + RESTRowLimit;
                string restUrl = sRESTUrlBase + sRestRowLimit; 
                int iCount = 0;
                
                do
                {
                    List<XElement> listCreated = RESTClientBase.GetKeysOfType(RESTClientBase.GetSearchResultKeys(restUrl), "Created");

                    if (listCreated != null && listCreated.Count > 0) // initial set = rowlimit, else less
                    {
                        foreach (XElement xeKey in listCreated)
                        {
                            // increment proper count based on the createDate
                            XElement xeValue = (XElement)xeKey.NextNode; // assumption: each key has a value directly tied to it
                            // A failed parse leaves DateTime.MinValue, which lands in bucket 0
                            // below.
                            DateTime createdDate = DateTime.MinValue;
                            DateTime.TryParse(xeValue.Value, out createdDate);


                            int newArrayLocation = 14;
                            // Whole days since creation, halved with integer division, are
                            // subtracted from 14. Created today gives 0 and bucket 14. Created 5.7
                            // days ago gives 5/2 = 2 and bucket 12. Created 31 days ago gives 15,
                            // so 14 - 15 = -1 is clamped to bucket 0.
                            int daysDiff = (int)(today.Subtract(createdDate).TotalDays) / 2;
                            newArrayLocation = newArrayLocation - daysDiff;
                            if (newArrayLocation < 0)
                                newArrayLocation = 0;
                            counts[newArrayLocation]++;
                        }
                    }
                    else
                    {
                        // Paging stops at the first page with no Created keys.
                        bMoreData = false;
                        if (iCount == 0)
                            return false; // so no SPSite exception occurs
                    }

                    //advance
                    iCount++;
                    // With a limit of 50 the next pages start at rows 50, 100, 150, and so on.
                    restUrl = sRESTUrlBase + "&startrow=" + (iCount * RESTRowLimit).ToString() + sRestRowLimit;
                } while (bMoreData);
                return true;
            }
            catch(Exception e) {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting dashboard growth data for content class:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                // Counts added before the error stay in the shared array.
                return false;
            }
        }

        // get the large site size and storage
        private static bool GetSizesFromSearch(DashboardContainer d)
        {
            // Pages through site collection search results sorted by size, descending. It sums
            // every Size, keeps the first TOP_SC_SIZE entries as the largest, and writes site
            // collection, site and storage summaries. It returns false after logging an error.
            try
            {
                decimal totalSize = new decimal();

                string serviceBase = SPAccessC.GetRestBaseURL();
                string restUrl = serviceBase + "_api/search/query?querytext='contentclass:sts_site'&selectproperties='Path,Size'&sortlist='Size:descending'&trimduplicates=false";
                bool bMoreData = true;
                string sRestRowLimit = "&rowlimit=" + RESTRowLimit;
                string restUrlIter = restUrl + sRestRowLimit;
                List<SCSize> listSCSize = new List<SCSize>();
                int iTotalCount = 0;
                int iCount = 0;

                do
                {
                    IEnumerable<XElement> listCollectionsSearchResults = RESTClientBase.GetSearchResultKeys(restUrlIter);                    
                    List<XElement> listPath = RESTClientBase.GetKeysOfType(listCollectionsSearchResults, "Path");
                    List<XElement> listSize = RESTClientBase.GetKeysOfType(listCollectionsSearchResults, "Size");

                    // The number of Path keys on each page is added to the site collection count.
                    int iSearchResults = listPath.Count;
                    iTotalCount += iSearchResults;

                    if (listPath != null && listPath.Count > 0) // initial set = rowlimit, else less
                    {
                        for (int iArray = 0; iArray < iSearchResults; iArray++)
                        {
                            // The i-th Size key is paired with the i-th Path key; the value is the
                            // node right after each key.
                            XElement xeValue = (XElement)listSize[iArray].NextNode;
                            decimal dsize = new decimal();
                            // A Size that does not parse counts as 0 in both the total and the
                            // list.
                            decimal.TryParse(xeValue.Value, out dsize);
                            totalSize += dsize;

                            // Because results arrive largest first, the first ten collected are
                            // the ten largest.
                            if (listSCSize.Count < TOP_SC_SIZE)
                            {
                                XElement xeKeyPath = (XElement)listPath[iArray].NextNode;
                                string sURLPath = xeKeyPath.Value;
                                // Each listed size is divided by 1024 and rounded to two places.
                                listSCSize.Add(new SCSize() {size = Math.Round(dsize/1024, 2), url = sURLPath});
                            }
                        }
                        iCount++;
                        restUrlIter = restUrl + "&startrow=" + (iCount * RESTRowLimit).ToString() + sRestRowLimit; // advance to the next page of search results
                    }
                    else
                    {
                        bMoreData = false;                         
                    }

                } while (bMoreData);                

                // The site collection count is the total of Path keys across all pages.
                d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.SiteCollections, CoreCommon.xc2string(iTotalCount), "SiteCollections.png");

                // Site count is the site collections plus the subsites found by search.
                long iCountSitesSearch = GetSiteCountFromSearch();
                d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.Sites, CoreCommon.xc2string((iTotalCount + iCountSitesSearch)), "Sites.png");

                // The raw size total is divided by 1024 and rounded to two places, e.g. 2560 gives
                // 2.50.
                d.AddSummaryData(Belvovan.CommonCore.xcAdminResources.StorageMB, Math.Round(totalSize/1024, 2).ToString(), "Storage.png");

                // Write list with URLs
                lock (d.SCSizes) { d.SCSizes = listSCSize; }
                return true;
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting dashboard sizes data: " + e.ToString(), Traverse.TraverseDetailsSwitch);
                return false;
            }
        }

        private static long GetSiteCountFromSearch()
        {
            // Counts sts_web search results page by page until a page has no Path keys, which
            // takes one more request than the number of full pages. It returns 0 after logging any
            // error.
            try
            {
                string serviceBase = SPAccessC.GetRestBaseURL();
                string restUrl = serviceBase + "_api/search/query?querytext='contentclass:sts_web'&selectproperties='Path'&trimduplicates=false";
                bool bMoreData = true;
                string sRestRowLimit = "&rowlimit=" + RESTRowLimit;
                string restUrlIter = restUrl + sRestRowLimit;
                long iTotalCount = 0;
                int iCount = 0;
                do
                {
                    List<XElement> listPath = RESTClientBase.GetKeysOfType(RESTClientBase.GetSearchResultKeys(restUrlIter), "Path");

                    int iSearchResults = listPath.Count;
                    iTotalCount += iSearchResults;

                    if (listPath != null && listPath.Count > 0) // initial set = rowlimit, else less
                    {
                        iCount++;
                        restUrlIter = restUrl + "&startrow=" + (iCount * RESTRowLimit).ToString() + sRestRowLimit; // advance to the next page of search results
                    }
                    else
                    {
                        bMoreData = false;
                    }
                } while (bMoreData);

                return iTotalCount;
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Error getting dashboard site counts:" + e.ToString(), Traverse.TraverseDetailsSwitch);
                return 0;
            }
        }

        // Check user's permission against the hidden URL
        public static List<SCSize> GetSCSizesWithSecurity(DashboardContainer d, string sUser)
        {
            // In client mode the container's own list is returned with no permission check.
            if (SPAccessC.isClientOM)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetSCSizesWithSecurity - size: {0}", d.SCSizes.Count), Traverse.TraverseDetailsSwitch);
                return d.SCSizes;
            }

            // In server mode a new list is built, so the URLs stored in the container are never
            // changed.
            List<SCSize> listSCSize = new List<SCSize>();
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {                    
                    foreach (SCSize size in d.SCSizes)
                    {
                        string sURL = size.url;
                        // Opens each site collection elevated and disposes it after the check.
                        using (Microsoft.SharePoint.SPSite s = new Microsoft.SharePoint.SPSite(sURL))
                        {
                            bool userHasAccess = false;
                            try
                            {
                                // The user must hold ViewPages on the root web. If the user lacks
                                // it, or the check throws, the URL is replaced by the hidden-URL
                                // text and the size is kept.
                                userHasAccess = s.RootWeb.DoesUserHavePermissions(sUser, Microsoft.SharePoint.SPBasePermissions.ViewPages);
                            }
                            catch (Exception e)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("User doesn't exist: {0} - {1}", e.Message, e.StackTrace), Traverse.TraverseDetailsSwitch);
                            }

                            if (!userHasAccess)
                                sURL = Belvovan.CommonCore.xcAdminResources.SCURLHidden;
                        }
                        listSCSize.Add(new SCSize() { size = size.size, url = sURL });
                    }
                });

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetSCSizesWithSecurity - ListSCSize: {0}", listSCSize.Count), Traverse.TraverseDetailsSwitch);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Error getting dashboard size data for user {0}:", sUser) + e.ToString(), Traverse.TraverseDetailsSwitch);
            }
            // After an outer error this returns the entries already added, possibly none.
            return listSCSize;
        }
    }
}
