/*
 * Walks the SharePoint farm's web applications, site collections and webs, writes one hierarchy
 * row per web to the xcTopHierarchy mirror table, and decides for each site collection whether
 * permissions or analytics discovery work is needed. ProcessTask is the entry point.
 * PreProcessTask resets state and opens _DAO. Then either the pending site work list drives
 * ProcessSiteCollections(List) or, when that list is empty, ProcessFarmHiearchy walks every web
 * service. Both paths build rows through ProcessWebSites and collect them in allHierarchy, whose
 * count lets PostProcessTask retire old rows and copy the mirror into xcTopHierarchy.
 * DatabaseConnectionString, QueueId, TaskId and both settings objects must be set before
 * ProcessTask runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Linq;

#endregion

namespace DiscoveryService.Logic
{
    /// <summary>
    /// Discovery task that rebuilds the site and web hierarchy for the local farm; Dispose needs
    /// _DAO to be set, which PreProcessTask does.
    /// </summary>
    internal class TopHierarchy : IDiscoveryTask, IDisposable
    {
        #region Public Properties
        public string DatabaseConnectionString { get; set; }

        public DataAccessObject _DAO { get; set; }

        public Guid TaskId { get; set; }

        public int QueueId { get; set; }

        public PermissionsSettings PermissionConfigSettings { get; set; }

        public AnalyticsSettings AnalyticsConfigSettings { get; set; }
        /// <summary>
        /// Returned by GetTaskResults; it is null until PreProcessTask creates it empty.
        /// </summary>
        private List<string> JobResults { get; set; }

        /// <summary>
        /// Every row written to the mirror during this run; if it ends up empty, PostProcessTask
        /// leaves xcTopHierarchy untouched.
        /// </summary>
        private List<xcTopHierarchy_MIRROR> allHierarchy { get; set; }

        /// <summary>
        /// Running totals of web applications, site collections and webs, used only for trace
        /// output.
        /// </summary>
        private HierarchySummary summary { get; set; }


        /// <summary>
        /// Web application ids skipped by the farm walk; the site work path does not consult this
        /// list.
        /// </summary>
        private List<Guid> WAPExclude { get; set; }
        /// <summary>
        /// Substrings matched against each lowercased site URL during the farm walk; an entry with
        /// capitals can therefore never match.
        /// </summary>
        private List<string> URLExclude { get; set; }
        /// <summary>
        /// True when USERRIGHTS had no rows at start, forcing permission work for every site in the
        /// farm walk.
        /// </summary>
        private bool NeedInitialPermissions { get; set; }
        /// <summary>
        /// True when xcSiteInfo had no rows at start, forcing analytics work for every site in the
        /// farm walk.
        /// </summary>
        private bool NeedInitialAnalytics { get; set; }
        #endregion


        public List<string> GetTaskResults()
        {
            return JobResults; 
        }

        public void Dispose()
        {
            _DAO.Dispose();
        }

        /// <summary>
        /// Must run before any traversal: it creates the lists, the data access object and the
        /// exclusion lists that every later method reads.
        /// </summary>
        private void PreProcessTask()
        {
            JobResults = new List<string>();
            allHierarchy = new List<xcTopHierarchy_MIRROR>();
            summary = new HierarchySummary();
            
            _DAO = new DataAccessObject(DatabaseConnectionString);
            WAPExclude = AccessableObjects.GetExcludedWapGuidsList();
            URLExclude = AccessableObjects.GetExcludedUrlsList();

            // Empties this farm's mirror rows first, so leftovers from an earlier run are not
            // copied into xcTopHierarchy by PostProcessTask.
            int rowCount = _DAO.ClearMirrorTable("xcTopHierarchy", SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from xcTopHierarchy_Mirror", rowCount), TraceSwitches.TraverseHierarchy);

            // A count of 0 means no permissions have ever been discovered.
            rowCount = _DAO.CheckForRecords("Select count(1) from USERRIGHTS");
            NeedInitialPermissions = (rowCount == 0);
            rowCount = _DAO.CheckForRecords("Select count(1) from xcSiteInfo");
            NeedInitialAnalytics = (rowCount == 0);

            // Runs before ProcessTask reads the site work list, so that read sees the state after
            // this deletion.
            _DAO.DeleteDiscoverySiteWork(SharePointHelper.FarmId, true);
        }

        public void ProcessTask()
        {
            Log.Instance.WriteTrace(TraceLevel.Verbose, "Start Of ProcessHierarchy", TraceSwitches.TraverseHierarchy);
            PreProcessTask();

            // A non-empty list limits the run to the listed site collections; an empty list
            // triggers a full farm walk.
            List<SiteCollectionDetails> iList = _DAO.GetSiteWorkDetails(SharePointHelper.FarmId, false, false, true);
            if (iList.Count > 0)
            {
                ProcessSiteCollections(iList);
            }
            else
            {
                ProcessFarmHiearchy();
            }

            PostProcessTask();
            Log.Instance.WriteTrace(TraceLevel.Verbose, "End Of Process Hierarchy", TraceSwitches.TraverseHierarchy);
        }

        /// <summary>
        /// Collects site work items from every eligible web application and inserts them in one
        /// batch at the end. Any exception is logged and allHierarchy is cleared, so
        /// PostProcessTask then skips the history and copy steps. Mirror rows already written stay
        /// in place until the next run clears them.
        /// </summary>
        private void ProcessFarmHiearchy()
        {

            List<xcSiteWork> farmsitework = new List<xcSiteWork>();
            try
            {
                foreach(var service in SPFarm.Local.Services )
                {
                    if (service is SPWebService)
                    {
                        xcService servicenode = new xcService();
                        servicenode.ServiceGuid = service.Id;
                        servicenode.ServiceName = service.Name;

                        foreach (SPWebApplication wap in ((SPWebService)service).WebApplications)
                        {
                            // Skips Central Administration, web applications that SharePointHelper
                            // does not report as configured, and excluded ids.
                            if (!wap.IsAdministrationWebApplication && SharePointHelper.IsWebAppConfigured(wap) && (!WAPExclude.Contains(wap.Id)))
                            {
                                xcWAP wapnode = new xcWAP();
                                wapnode.WebAppGuid = wap.Id;
                                wapnode.WebAppName = wap.Name;
                                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing WAP: {0}", wap.Name),
                                            TraceSwitches.TraverseHierarchy);
                                summary.TotalWaps++;
                                List<xcSiteWork> wapsitework = ProcessSiteCollections(wap.Sites, servicenode, wapnode);
                                if (wapsitework.Count > 0)
                                {
                                    farmsitework.AddRange(wapsitework);
                                }
                            }
                        }
                    }
                }

                if (farmsitework.Count > 0)
                {
                    _DAO.UpdateQueueMessage(QueueId, String.Format("Writing {0} records to site work", farmsitework.Count));
                    _DAO.InsertDiscoverySiteWorkBatch(farmsitework);
                }

                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total WAPs: {0}, Total Sites: {1}, Total Webs: {2}", summary.TotalWaps, summary.TotalSites, summary.TotalWebs),
                            TraceSwitches.TraverseHierarchy);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during ProcessHierarchy: {0}", ex.Message),
                            TraceSwitches.TraverseHierarchy);
                allHierarchy.Clear();

            }
        }

        /// <summary>
        /// Handles one web application's site collections and returns the work items to queue. Each
        /// site collection's web rows are written to the mirror as soon as that site collection has
        /// been traversed.
        /// </summary>
        private List<xcSiteWork> ProcessSiteCollections(SPSiteCollection sites, xcService servicenode, xcWAP wapnode)
        {
            List<xcSiteWork> wapsitework = new List<xcSiteWork>();
            int numsites = 0;
            // The whole loop runs elevated, so the site, web and usage properties below are read
            // with the application pool's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Each SPSite from the collection is disposed when its iteration ends.
                foreach (SPSite site in sites)
                using (site)
                {
                    // Fully locked site collections are passed over without a row or a work item.
                    if (SharePointHelper.GetLock(site, SharePointHelper.SPVersion) != CPLock.FullyLocked)
                    {
                        bool queueit = true;
                        // numsites counts every unlocked site, excluded ones included, while the
                        // progress total sites.Count also includes locked ones.
                        numsites++;
                        Guid siteguid = site.ID;

                        //see if we have url exlusions
                        if (URLExclude.Count > 0)
                        {
                            string urlLower = site.Url.ToLower();
                            foreach (string u in URLExclude)
                            {
                                if (urlLower.IndexOf(u) >= 0)
                                {
                                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Excluding Site: {0}", site.RootWeb.Title),
                                    TraceSwitches.TraverseHierarchy);
                                    queueit = false;
                                    break;
                                }
                            }
                        }
                        if (queueit)
                        {

                            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing Site: {0}", site.RootWeb.Title),
                                        TraceSwitches.TraverseHierarchy);
                            _DAO.UpdateQueueMessage(QueueId, String.Format("Processing site {0} of {1} for {2} - {3}", numsites, sites.Count, wapnode.WebAppName, site.Url));

                            summary.TotalSites++;

                            xcSite sitenode = new xcSite();
                            sitenode.FarmGuid = SharePointHelper.FarmId;
                            sitenode.Service = servicenode;
                            sitenode.WAP = wapnode;
                            // Storage is divided as a whole number before it becomes decimal, so
                            // 5,767,168 bytes gives 5 and the rounding below has no fraction to
                            // round.
                            decimal sizeMB = site.Usage.Storage / (1024L * 1024L);

                            sitenode.SiteGuid = site.ID;
                            sitenode.SiteUrl = site.Url;
                            sitenode.SiteName = site.RootWeb.Title;
                            sitenode.Size = Math.Round(sizeMB, 2);
                            sitenode.ContentDb = site.ContentDatabase.Name;
                            sitenode.Pages = 0;
                            // Same MD5-derived Guid for the same site id on every run.
                            sitenode.WAId = GetWAId(sitenode.SiteGuid.ToString());

                            // Both dates are captured here because the site is disposed before
                            // they are compared.
                            DateTime siteLSMD = site.LastSecurityModifiedDate;
                            DateTime siteLCMD = site.LastContentModifiedDate;
                            bool hasUniquePerms = false;
                            // hasUniquePerms comes back true if any web in the collection has no
                            // user rights recorded.
                            List<xcTopHierarchy_MIRROR> webRows = ProcessWebSites(site.AllWebs, sitenode, ref hasUniquePerms);
                            // lastUpdate is the latest previous discovery time among the
                            // collection's webs.
                            DateTime lastUpdate = webRows.Max(r => r.INSERTED);
                            site.Dispose();

                            if (webRows.Count > 0)
                            {
                                _DAO.InsertxcTopHierarchyMirror(webRows);
                                allHierarchy.AddRange(webRows);
                            }

                            // Work is needed when the site changed at or after the last discovery:
                            // a security change at 10:00 against lastUpdate 09:00 sets NeedsPerm;
                            // a content change at 08:00 leaves NeedsAnalytics false.
                            bool NeedsPerm = (siteLSMD >= lastUpdate);
                            bool NeedsAnalytics = (siteLCMD >= lastUpdate);


                            // A web without recorded rights forces both kinds of work, even when
                            // the dates show no change.
                            if ((!NeedsPerm) && hasUniquePerms)
                            {
                                NeedsPerm = true;
                                NeedsAnalytics = true;
                            }
                            // Empty USERRIGHTS or xcSiteInfo tables switch the matching flag on
                            // for every site.
                            if (!NeedsPerm)
                            {
                                NeedsPerm = NeedInitialPermissions;
                            }
                            if (!NeedsAnalytics)
                            {
                                NeedsAnalytics = NeedInitialAnalytics;
                            }
                            // Settings are checked last, so a disabled setting overrides every
                            // reason found above.
                            if (PermissionConfigSettings.DiscoverPerms == 0)
                            {
                                NeedsPerm = false;
                            }
                            if ((AnalyticsConfigSettings.DiscoverActivity == 0) && (AnalyticsConfigSettings.DiscoverStorage == 0))
                            {
                                NeedsAnalytics = false;
                            }

                            // Only sites needing some work are queued; Hiearchy is 0 on every item
                            // built here.
                            if (NeedsPerm || NeedsAnalytics)
                            {
                                xcSiteWork item = new xcSiteWork();
                                item.FarmGuid = SharePointHelper.FarmId;
                                item.SiteGuid = siteguid;
                                item.Permissions = Conversions.xcBool2Int(NeedsPerm);
                                item.Analytics = Conversions.xcBool2Int(NeedsAnalytics);
                                item.Hiearchy = 0;
                                wapsitework.Add(item);
                            }
                        }
                    }
                }
            });
            return wapsitework;
        }

        /// <summary>
        /// Re-traverses only the site collections named in the existing site work, opening each by
        /// its GUID. URL exclusions, the initial-table flags and the settings are not applied here,
        /// and each needed site gets UpdateDiscoverySiteWork rather than a batch insert.
        /// </summary>
        private void ProcessSiteCollections(List<SiteCollectionDetails> sites)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (SiteCollectionDetails sitdet in sites)
                {
                    using (SPSite site = new SPSite(sitdet.SiteGuid))
                    {
                        if (SharePointHelper.GetLock(site, SharePointHelper.SPVersion) != CPLock.FullyLocked)
                        {

                            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing Site: {0}", site.RootWeb.Title),
                                        TraceSwitches.TraverseHierarchy);
                            _DAO.UpdateQueueMessage(QueueId, String.Format("Processing {0}", site.Url));

                            summary.TotalSites++;

                            // With no farm walk to supply them, the service and web application
                            // nodes come from the site's own web application.
                            xcService servicenode = new xcService();
                            servicenode.ServiceGuid = site.WebApplication.WebService.Id;
                            servicenode.ServiceName = site.WebApplication.WebService.Name;

                            xcWAP wapnode = new xcWAP();
                            wapnode.WebAppGuid = site.WebApplication.Id;
                            wapnode.WebAppName = site.WebApplication.Name;

                            xcSite sitenode = new xcSite();
                            sitenode.FarmGuid = SharePointHelper.FarmId;
                            sitenode.Service = servicenode;
                            sitenode.WAP = wapnode;
                            decimal sizeMB = site.Usage.Storage / (1024L * 1024L);

                            sitenode.SiteGuid = site.ID;
                            sitenode.SiteUrl = site.Url;
                            sitenode.SiteName = site.RootWeb.Title;
                            sitenode.Size = Math.Round(sizeMB, 2);
                            sitenode.ContentDb = site.ContentDatabase.Name;
                            sitenode.Pages = 0;
                            sitenode.WAId = GetWAId(sitenode.SiteGuid.ToString());
                            bool hasUniquePerms = false;
                            List<xcTopHierarchy_MIRROR> webRows = ProcessWebSites(site.AllWebs, sitenode, ref hasUniquePerms);
                            DateTime lastUpdate = webRows.Max(r => r.INSERTED);

                            if (webRows.Count > 0)
                            {
                                _DAO.InsertxcTopHierarchyMirror(webRows);
                                allHierarchy.AddRange(webRows);
                            }

                            // Dates are read from the live site, which stays open until the using
                            // block ends.
                            bool NeedsPerm = (site.LastSecurityModifiedDate >= lastUpdate);
                            bool NeedsAnalytics = (site.LastContentModifiedDate >= lastUpdate);

                            if ((!NeedsPerm) && hasUniquePerms)
                            {
                                NeedsPerm = true;
                                NeedsAnalytics = true;
                            }

                            if (NeedsPerm || NeedsAnalytics)
                            {
                                _DAO.UpdateDiscoverySiteWork(SharePointHelper.FarmId, site.ID, NeedsPerm, NeedsAnalytics);
                            }

                        }
                    }
                }
            });
        }



        /// <summary>
        /// Builds one mirror row per web in the collection, copying the site-level fields from
        /// sitenode. It sets newPermissionsNeeded to true when any web has no user rights and never
        /// sets it back to false, so the caller must start it at false.
        /// </summary>
        private List<xcTopHierarchy_MIRROR> ProcessWebSites(SPWebCollection websites, xcSite sitenode, ref bool newPermissionsNeeded)
        {
            List<xcTopHierarchy_MIRROR> sitesecurity = new List<xcTopHierarchy_MIRROR>();
            int webscount = 0;

            foreach (SPWeb site in websites)
            {
                webscount++;
                summary.TotalWebs++;
                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing Web: {0}", site.Title),
                            TraceSwitches.TraverseHierarchy);
                // Progress counter is local, so numbering restarts at 1 for each site collection.
                _DAO.UpdateQueueMessage(QueueId, string.Format("Processing {0} of {1} - {2}", webscount, websites.Count, site.Url));

                xcTopHierarchy_MIRROR hierarchyRow = new xcTopHierarchy_MIRROR();

                hierarchyRow.FARMGUID = sitenode.FarmGuid;
                hierarchyRow.SERVERGUID = sitenode.Service.ServiceGuid;
                hierarchyRow.SERVER = sitenode.Service.ServiceName;
                hierarchyRow.WAPGUID = sitenode.WAP.WebAppGuid;
                hierarchyRow.WAP = sitenode.WAP.WebAppName;
                hierarchyRow.SITEGUID = sitenode.SiteGuid;
                hierarchyRow.SITE = sitenode.SiteName;
                hierarchyRow.SITEURL = sitenode.SiteUrl;
                hierarchyRow.Pages = 0;
                hierarchyRow.Size = sitenode.Size;
                hierarchyRow.CONTENTDB = sitenode.ContentDb;
                hierarchyRow.WAID = sitenode.WAId;
                hierarchyRow.TASKID = TaskId;
                int slevel = 1;
                // The root web's URL equals the site URL and stays at level 1.
                bool issite = (sitenode.SiteUrl == site.Url);
                string webtitle = site.Title;
                if (!issite)
                {
                    string webPath = site.Url.Substring(sitenode.SiteUrl.Length);
                    slevel = (webPath.Count(c => c == '/')) + 1;
                    webtitle = new string('.', Math.Max((slevel - 1), 0) * 4) + site.Title;

                }
                hierarchyRow.WEB = webtitle;
                hierarchyRow.WEBGUID = site.ID;
                hierarchyRow.WEBURL = site.Url;
                hierarchyRow.Template = site.WebTemplate + "#" + site.Configuration;
                // Keeps only the file name after the last slash of the custom master page URL.
                hierarchyRow.MasterPage = site.CustomMasterUrl.Substring(site.CustomMasterUrl.LastIndexOf(@"/") + 1);
                hierarchyRow.IsHistorical = 0;

                // Stored as 1 or 0 in a byte column.
                hierarchyRow.ISSECURITYUNIQUE = (byte)(site.HasUniqueRoleAssignments ? 1 : 0);
                hierarchyRow.Theme = (site.Theme == null) ? "Default" : site.Theme.ToString();

                hierarchyRow.Created = Convert.ToDateTime(site.Created);
                hierarchyRow.LastModified = site.LastItemModifiedDate;
                hierarchyRow.IsSite = (byte)((issite) ? 1 : 0);
                hierarchyRow.SLEVEL = (byte)slevel;
                // INSERTED holds the web's previous discovery time from the database, not the
                // current time; the site collection methods compare site dates against the latest
                // of these.
                hierarchyRow.INSERTED = _DAO.GetLastDiscoveryTime4Web(SharePointHelper.FarmId, site.ID,sitenode.SiteGuid);

                // A web with no user rights rows makes the whole site collection need permission
                // work.
                if (!_DAO.WebHasUserRights(SharePointHelper.FarmId, site.ID))
                {
                    newPermissionsNeeded = true;
                }

                sitesecurity.Add(hierarchyRow);
                // Each SPWeb from AllWebs is disposed once its row is built.
                site.Dispose();
            }
            return sitesecurity;
        }

        /// <summary>
        /// Runs only when rows were captured. It marks rows missing from this run as historical,
        /// deletes historical rows, copies the mirror into xcTopHierarchy and clears the mirror, in
        /// that order. Any failure is logged and not rethrown, so ProcessTask still finishes.
        /// </summary>
        private void PostProcessTask()
        {
            try
            {
                if (allHierarchy.Count > 0)
                {
                    // Parameters for the copy: this farm, Guid.Empty as the site id and this
                    // task's id.
                    DeltaTableParameters parms = new DeltaTableParameters()
                    {
                        FarmId = SharePointHelper.FarmId,
                        SiteId = Guid.Empty,
                        TaskId = TaskId
                    };

                    int rowCount = (_DAO.UpdatexcTopHierarchyHistory(SharePointHelper.FarmId, new List<string>())); //Setthe missing elements to historical - INSERTED older than task
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Set {0} records as Historical in xcTopHierarchy", rowCount), TraceSwitches.TraverseHierarchy);

                    // Deletion follows the historical marking, so rows this task did not touch are
                    // removed before the mirror copy is inserted.
                    rowCount = (_DAO.DeletexcTopHierarchyHistory(TaskId, SharePointHelper.FarmId, new List<string>())); //Remove all historical elements
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from xcTopHierarchy", rowCount), TraceSwitches.TraverseHierarchy);

                    rowCount = (_DAO.SegmentedInsert(parms, "xcTopHierarchy"));
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Inserted {0} records into xcTopHierarchy", rowCount), TraceSwitches.TraverseHierarchy);

                    // Mirror rows are removed only after they have been copied.
                    rowCount = _DAO.ClearMirrorTable("xcTopHierarchy", SharePointHelper.FarmId);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from xcTopHierarchy_Mirror", rowCount), TraceSwitches.TraverseHierarchy);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Post Process of Hierarchy: {0}", ex.Message),
                            TraceSwitches.TraverseHierarchy);
            }
        }

        /// <summary>
        /// Turns the 16-byte MD5 hash of a site id string into a Guid, so equal strings always give
        /// equal Guids.
        /// </summary>
        private Guid GetWAId(string id)
        {
            return new Guid(GetHash(id));
        }
        /// <summary>
        /// Hashes the UTF-16 bytes of the input and returns null for null input.
        /// </summary>
        private byte[] GetHash(string input)
        {
            if (input == null)
                return null;
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.Unicode.GetBytes(input);
            return md5.ComputeHash(inputBytes);
        }
    }
}
