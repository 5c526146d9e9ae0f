/*
 * Gathers per-site-collection statistics for the farm's pending discovery work and loads them into
 * xcSiteInfo by way of the xcSiteInfo_MIRROR table. ProcessTask runs three steps in order.
 * PreProcessTask reads settings and exclusion lists, clears the mirror, makes sure today has an
 * xcDay row, repairs missed days and caches each discovered web application's analytics
 * connections. ProcessSiteCollections reads storage, quota, web and list counts and, when enabled,
 * the day's hits and users for each pending site, then bulk-inserts the rows into the mirror.
 * PostProcessTask moves mirror rows into xcSiteInfo, then back-fills activity for missed days and
 * recomputes sizes straight from the content databases. The steps share state through private
 * properties set in that order, so the analytics and size methods only work after PreProcessTask
 * has run.
 */
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace DiscoveryService.Logic
{
    /// <summary>
    /// the class is used to represent the discovery task for Site
    /// </summary>
    class SiteInfo : IDiscoveryTask, IDisposable
    {
        /// <summary>
        /// Must be set before ProcessTask, because PreProcessTask builds _DAO from it and
        /// UpdateAllAnalytics opens its own connection with it.
        /// </summary>
        public string DatabaseConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Created in PreProcessTask and released by Dispose, so Dispose needs ProcessTask to have
        /// run first. It is used for all reads and writes against the discovery database.
        /// </summary>
        public DataAccessObject _DAO
        {
            get;
            set;
        }

        /// <summary>
        /// Stamped on every xcSiteInfo row built here and passed in the DeltaTableParameters used
        /// to move mirror rows into xcSiteInfo.
        /// </summary>
        public Guid TaskId
        {
            get;
            set;
        }

        /// <summary>
        /// Identifies the queue entry whose message is updated with progress text throughout the
        /// run.
        /// </summary>
        public int QueueId
        {
            get;
            set;
        }

        /// <summary>
        /// Its DiscoverStorage and DiscoverActivity flags are compared with 1 in
        /// ProcessSiteCollections and PostProcessTask, so it must be set before ProcessTask.
        /// </summary>
        public AnalyticsSettings AnalyticsConfigSettings
        {
            get;
            set;
        }

        private int DiscoverySqlTimeOut
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced with a new empty list in PreProcessTask, so it is null until ProcessTask has
        /// started.
        /// </summary>
        List<string> JobResults
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by web application id. It is filled once per run in ProcessWAPConnectionStrings
        /// and read for every site in ProcessSiteCollections.
        /// </summary>
        private Dictionary<Guid, AnalyticsConnection> WapAnalyticsConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the connections for the site currently being processed. It is overwritten for
        /// every site, and GetActivityInt reads it to choose its database.
        /// </summary>
        private AnalyticsConnection AnalyticsConnectionInfo
        {
            get;
            set;
        }
        
        /// <summary>
        /// DayId written to every row this run creates. It stays 0 if the day setup in
        /// PreProcessTask fails.
        /// </summary>
        private int MaxDayId
        {
            get;
            set;
        }

        /// <summary>
        /// Date strings from the data layer. UpdateAllAnalytics parses each one with
        /// DateTime.Parse, and only dates within the last 31 days are processed.
        /// </summary>
        private List<string> missingdays
        {
            get;
            set;
        }
        

        /// <summary>
        /// Web application ids left out of the size pass in UpdateAllSizes and turned into NOT IN /
        /// NOT EXISTS filters by ExcludedWAPsWhere.
        /// </summary>
        private List<Guid> WAPExclude
        {
            get;
            set;
        }

        /// <summary>
        /// URL fragments that ExcludedWAPsWhere turns into LIKE filters on xcTopHierarchy.SITEURL.
        /// Single quotes are doubled before the values go into SQL.
        /// </summary>
        private List<string> URLExclude
        {
            get;
            set;
        }
        
        /// <summary>
        /// From the RestrictContent setting. When true, getSiteSums skips the direct database size
        /// query even if storage calculation is allowed.
        /// </summary>
        private bool bRestricted
        {
            get;
            set;
        }

        /// <summary>
        /// From the GetStorageDirect setting. It is the opposite of bcanCalculateStorage, which
        /// PreProcessTask derives from it.
        /// </summary>
        private bool bGetStorageDirect
        {
            get;
            set;
        }

        /// <summary>
        /// Always set to !bGetStorageDirect in PreProcessTask. In getSiteSums it picks the
        /// GET_WEBS_SIZES_1 statement and forces the API size to be used.
        /// </summary>
        private bool bcanCalculateStorage
        {
            get;
            set;
        }
        
        /// <summary>
        /// Logging-database connection string for the site being processed. It is set in
        /// ProcessSiteCollections just before the activity lookup for that site.
        /// </summary>
        private string sLoggingConnString
        {
            get;
            set;
        }

        /// <summary>
        /// Activity connection string for the current site. GetActivity reads it directly, so it
        /// must have been set for the same site beforehand.
        /// </summary>
        private string sActivityConnString
        {
            get;
            set;
        }
        

        /// <summary>
        /// Returns the list held by the task itself, not a copy, so results added later are visible
        /// to the caller.
        /// </summary>
        public List<string> GetTaskResults()
        {
            return this.JobResults;
        }

        #region IDisposable Members

       /// <summary>
       /// Only the data access object is released. Connections opened in the analytics and size
       /// methods are disposed where they are created.
       /// </summary>
       public void Dispose()
        {
            _DAO.Dispose();
        }
        #endregion

        /// <summary>
        /// Run once at the start of ProcessTask. It sets every shared property the later steps
        /// read: the settings flags, the exclusion lists, the missing days, MaxDayId and the
        /// per-web-application connection cache. Only the mirror-clearing and day-insert block is
        /// guarded. A failure in GetMissingDays, RepairDiscoveryDays or ProcessWAPConnectionStrings
        /// leaves this method and ProcessTask through the exception.
        /// </summary>
        private void PreProcessTask()
        {            
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Start of Pre Process SiteInfo", TraceSwitches.TraverseSiteInfo,true);
            
            JobResults = new List<string>();
            _DAO = new DataAccessObject(DatabaseConnectionString);
            bRestricted = Conversions.xc2Bool(SharePointHelper.getAppSettings("RestrictContent"));
            bGetStorageDirect = Conversions.xc2Bool(SharePointHelper.getAppSettings("GetStorageDirect"));
            // Keeps the two storage flags opposite. Example: GetStorageDirect true gives
            // bcanCalculateStorage false, so CanRunStorageOperation returns false and getSiteSums
            // skips the database size query.
            bcanCalculateStorage = !bGetStorageDirect;            
            WAPExclude = AccessableObjects.GetExcludedWapGuidsList();
            URLExclude = AccessableObjects.GetExcludedUrlsList();
            // Read before RepairDiscoveryDays runs, so the list reflects the days missing at the
            // start of this run.
            missingdays = _DAO.GetMissingDays(SharePointHelper.FarmId);
            
           #region Clear Mirror and insert Day Entry for Today
            
            // The mirror is emptied first so that only rows built in this run are moved into
            // xcSiteInfo by PostProcessTask. The xcDay insert is guarded by NOT EXISTS, so running
            // the task twice on one day adds no duplicate day row.
            try
            {
                //Delete all records for the farm from Mirror
                var delrows = _DAO.ClearMirrorTable("xcSiteInfo", SharePointHelper.FarmId);
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from xcSiteInfo_MIRROR", delrows), TraceSwitches.TraverseSiteInfo, true);

                // need to insert today in case not there.. to avoid issues 
                _DAO.ExecuteSql("INSERT INTO xcDay (DayId,FullDate,IsHistorical) \r\n" +
                                "             SELECT DATEDIFF(day,Convert(datetime,36524),GetDate()) ,\r\n" +
                                "                    CONVERT(datetime,CONVERT(char(10),GETDATE(),120),120),0 \r\n" +
                                "              WHERE NOT EXISTS (SELECT DayId from xcDay where DayId=DATEDIFF(day,Convert(datetime,36524),GetDate()))");
                // Read after today's row is ensured. If any step in this try throws, the error is
                // only logged and MaxDayId keeps its default of 0.
                MaxDayId = _DAO.GetMaxDay();
            }
            catch (Exception e)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error occurred during Pre Process User Rights: {0}", e.Message), TraceSwitches.TraverseSiteInfo, true);
            }
            #endregion            
       
            // The queue message is updated before the repair so the queue shows what the run is
            // waiting on.
            _DAO.UpdateQueueMessage(QueueId, "Repairing Missed Discovery Days");
            _DAO.RepairDiscoveryDays(SharePointHelper.FarmId);
            
            // Must run before ProcessSiteCollections, which skips every site whose web application
            // has no entry in the cache this fills.
            ProcessWAPConnectionStrings();
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "End of Pre Process SiteInfo", TraceSwitches.TraverseSiteInfo, true);

        }

        /// <summary>
        /// Entry point: PreProcessTask, then the list of pending sites, then
        /// ProcessSiteCollections, then PostProcessTask. An exception while loading or processing
        /// sites is logged and ends the method early, so PostProcessTask does not run. The mirror
        /// keeps its rows until the next run's PreProcessTask clears it, and sites not yet marked
        /// done stay pending.
        /// </summary>
        public void ProcessTask()
        {
            List<SiteCollectionDetails> sites = new List<SiteCollectionDetails>();
            int sitestowork = 0;
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Start of Process SiteInfo", TraceSwitches.TraverseSiteInfo,true);
            // Called outside the try below, so its unguarded failures are not caught here.
            PreProcessTask();
            

            try
            {

                sites = _DAO.GetSiteWorkDetails(SharePointHelper.FarmId, false, true, false);
                // This count is also what PostProcessTask uses to decide whether to move data.
                // With zero pending sites, nothing is written to xcSiteInfo.
                sitestowork = sites.Count;

                if (sitestowork > 0)
                {
                    ProcessSiteCollections(sites);
                }

                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "End of Process SiteInfo", TraceSwitches.TraverseSiteInfo, true);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Error occurred during ProcessHierarchy: {0}", ex.Message), TraceSwitches.TraverseSiteInfo, true);
                return;
            }
            // Reached only when loading and processing the sites did not throw.
            PostProcessTask(sitestowork);
        }

        /// <summary>
        /// Runs only when there was pending work. Order matters: today's rows for the mirrored
        /// sites are deleted from xcSiteInfo, the mirror is inserted, and the mirror is cleared.
        /// Only then do the analytics and size updates run, since they are UPDATE statements
        /// against rows that must already be in xcSiteInfo. Work entries are deleted last. Any
        /// exception is logged at Verbose level and skips every step after it, including the
        /// DiscoverySiteWork cleanup.
        /// </summary>
        private void PostProcessTask(int sitestowork)
        {
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Start of Post Process SiteInfo", TraceSwitches.TraverseSiteInfo,true);
            if (sitestowork > 0)
            {
                try
                {
                    //logic to delete the data exists for the day, in case of multiple inserts.
                    var delrows = _DAO.DeleteSiteInfoRecordsForRunDay(SharePointHelper.FarmId);
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Deleted {0} records from xcSiteInfo that were in xcSiteinfo_mirror", delrows), TraceSwitches.TraverseSiteInfo, true);

                    DeltaTableParameters Parm = new DeltaTableParameters { FarmId = SharePointHelper.FarmId, SiteId = Guid.Empty, TaskId = this.TaskId };

                    var insertedRows = _DAO.SegmentedInsert(Parm, "xcSiteInfo");
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Inserted {0} records into xcSiteInfo from xcSiteinfo_mirror", insertedRows), TraceSwitches.TraverseSiteInfo, true);

                    //Delete all records for the farm from Mirror
                    delrows = _DAO.ClearMirrorTable("xcSiteInfo", SharePointHelper.FarmId);
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from xcSiteInfo_MIRROR", delrows), TraceSwitches.TraverseSiteInfo, true);
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update statistics", TraceSwitches.TraverseSiteInfo, true);                    

                    // Both the missed-day activity back-fill and the size recalculation depend on
                    // DiscoverActivity, not on DiscoverStorage. The analytics pass runs before the
                    // size pass.
                    if (this.AnalyticsConfigSettings.DiscoverActivity == 1)
                    {
                        SPSecurity.RunWithElevatedPrivileges(delegate()
                        {                            
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update statistics I", TraceSwitches.TraverseSiteInfo, true);
                            _DAO.UpdateQueueMessage(QueueId, "Update statistics I");
                            UpdateAllAnalytics(missingdays);

                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update statistics II", TraceSwitches.TraverseSiteInfo, true);
                            _DAO.UpdateQueueMessage(QueueId, "Update statistics II");
                            UpdateAllSizes();
                        });
                    }

                    // Optional step controlled by the RemoveLegacySC setting, which is read fresh
                    // at this point rather than cached in PreProcessTask.
                    if (Conversions.xc2Bool(SharePointHelper.getAppSettings("RemoveLegacySC")))
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update statistics III", TraceSwitches.TraverseSiteInfo, true);
                        _DAO.UpdateQueueMessage(QueueId, "Update statistics III");
                        _DAO.DeleteLegacySiteInfoRecords();
                    }
                    
                    // Clears the farm's work queue only after every earlier step succeeded. If any
                    // of them throws, the work rows stay and are picked up again by the next run.
                    var delwork = _DAO.DeleteDiscoverySiteWork(SharePointHelper.FarmId, false);
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from DiscoverySiteWork", delwork), TraceSwitches.TraverseSiteInfo, true);
                    
                }
                catch (Exception e)
                {
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Error occurred during Post Process SiteInfo: {0}", e.Message), TraceSwitches.TraverseSiteInfo, true);
                }
            }
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, "End of Post Process SiteInfo", TraceSwitches.TraverseSiteInfo, true);     
        }


        /// <summary>
        /// Builds the per-run cache of analytics connections, one entry per web application the
        /// data layer reports as discovered. The lookups run under elevated privileges. A web
        /// application whose lookup throws is logged and left out of the dictionary.
        /// </summary>
        private void ProcessWAPConnectionStrings()
        {
            WapAnalyticsConnection = new Dictionary<Guid, AnalyticsConnection>();
            // The dictionary is replaced, not merged, so connections from an earlier run on the
            // same instance are dropped.
            List<Guid> waps = _DAO.GetDiscoveredWAPs(SharePointHelper.FarmId, false);
            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (Guid w in waps)
                
                {
                    try
                    {
                        SPWebApplication wap = SharePointHelper.GetWebApplication(w);
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Retrieving Analytics Connections for WAP: {0}", wap.Name), TraceSwitches.TraverseSiteInfo, true);
                        _DAO.UpdateQueueMessage(QueueId, string.Format("Retrieving Analytics Connections for WAP: {0}", wap.Name));
                        
                        AnalyticsConnection aconn = SharePointHelper.GetActivityConnections(wap);
                        // Each web application's connections are cached once per run. A failing
                        // one is only logged and left out, and its sites are skipped later.
                        WapAnalyticsConnection.Add(w, aconn);
                        
                    }
                    catch (Exception)
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("ProcessWAPConnectionStrings for WAPID: {0}", w), TraceSwitches.TraverseSiteInfo, true);
                    }
                }
           });        
        }

        #region Update Sizes

        private string GetWebSizesSQL()
        {
            string WebSizes = "SELECT (( \r\n" +
	                                "\t ( SELECT ISNULL(SUM(StorageMetricsChanges.DeltaSize),0) \r\n" +
	                                "\t from StorageMetricsChanges inner join Docs ON Docs.Id=StorageMetricsChanges.DocId  AND StorageMetricsChanges.SiteId=Docs.SiteId  \r\n" +
	                                "\t where Docs.WebId= W.Id ) \r\n" +
                                "+\r\n" +
                                " (   SELECT  \r\n" +
                                "       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))\r\n" +
                                "    FROM \r\n" +
                                "        AllWebParts as WebParts WITH (NOLOCK)  \r\n" +
                                "    JOIN  \r\n" +
                                "        AllLists WITH (NOLOCK)  \r\n" +
                                "    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x  \r\n" +
                                "    WHERE \r\n" +
                                "        tp_Deleted = 0 and tp_WebId=W.Id ) \r\n" +
                                ")) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,  \r\n" +
                                "Title,SiteId from Webs W where SiteId= @SITEGUID and W.Id= @WEBGUID";
            
            // Exact trailing filters searched for below. The match is a case-sensitive EndsWith,
            // so the query text must end with exactly these strings for the replacement to happen.
            string SidDefn = "where SiteId= @SITEGUID";
            string WidDefn = "where SiteId= @SITEGUID and W.Id= @WEBGUID";
            switch (SharePointHelper.SPVersion)
            {
                case 14:
                {
                        // Version 14 sums document, version, list item, web part, personalization,
                        // metadata and first-stage recycle bin sizes per web. It divides the total
                        // by 1024 and rounds to two places, so TotalSize is in KB. UpdateSCSize
                        // relies on this when it multiplies version 14 sizes back by 1024. Files
                        // counts documents with a non-null size, multiplied by 1.0 to make it
                        // decimal.
                        WebSizes = "SELECT DISTINCT\r\n" +
                                            "ROUND((\r\n"+
                                            "(SELECT \r\n" +
			                                "\t  ISNULL(SUM(CAST(ISNULL(Docs.Size, 0) AS BIGINT) +\r\n" +
			                                "    CAST(ISNULL(Docs.MetaInfoSize, 0) AS BIGINT) +\r\n" +
			                                "    CAST(ISNULL(Docs.UnVersionedMetaInfoSize,0) AS BIGINT) +\r\n" +
			                                "    CAST(152 AS BIGINT)),0) \r\n" +
			                                "    FROM\r\n" + 
			                                "        AllDocs as Docs WITH (NOLOCK) \r\n" + 
			                                "    WHERE\r\n" +
			                                "        WebId = W.Id and Docs.DeleteTransactionId=0x\r\n" +
                                            ")\r\n" +
                                            "\r\n" +
                                            "+\r\n" +
                                            "\r\n" +
                                            "(SELECT \r\n" + 
                                            "\t(ISNULL((SUM(CAST((ISNULL(DocVersions.Size, 0) + ISNULL(DocVersions.MetaInfoSize, 0)) AS BIGINT))),0))\r\n" + 
                                            "     FROM\r\n" + 
                                            "        AllDocs as Docs WITH (NOLOCK)\r\n" + 
                                            "        JOIN  \r\n" + 
                                            "        AllDocVersions as DocVersions WITH (NOLOCK)\r\n" +
                                            "\t\t\ton Docs.ID=DocVersions.ID  and \r\n" +
                                            "\t\t\tDocs.DeleteTransactionId=0x  and \r\n" +
                                            "\t\t\tDocVersions.DeleteTransactionId=0x and\r\n" +
                                            "\t\t\tDocs.IsCurrentVersion = 1\r\n" +
                                            "    WHERE\r\n" + 
                                            "        WebId = W.Id\r\n" +
                                            ")\r\n" +
		                                    "\t+\r\n" +
                                            "\r\n" +
		                                    "( SELECT \r\n" +
                                            "       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))\r\n" +
                                            "    FROM\r\n" + 
                                            "        UserDataVersioned WITH (NOLOCK) \r\n" +
                                            "    Inner JOIN \r\n" + 
                                            "        AllLists WITH (NOLOCK) \r\n" + 
                                            "    on UserDataVersioned.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x\r\n" +
                                            "    )\r\n" +
                                            "\r\n" +
		                                    "+\r\n" +
		                                    " (   SELECT \r\n" +
                                            "       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))\r\n" +
                                            "    FROM\r\n" + 
                                            "        WebParts WITH (NOLOCK) \r\n" + 
                                            "    JOIN \r\n" + 
                                            "        AllLists WITH (NOLOCK) \r\n" +
                                            "    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x\r\n" +
                                            "    WHERE\r\n" + 
                                            "        tp_Deleted = 0\r\n" +
                                            "\r\n" +
                                            ")\r\n" +
                                            "+\r\n" +
                                            " (   SELECT \r\n" + 
                                            "       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))\r\n" + 
                                            "    FROM\r\n" + 
                                            "        Personalization WITH (NOLOCK) \r\n" + 
                                            "    INNER JOIN \r\n" + 
                                            "        AllDocs WITH (NOLOCK) \r\n" + 
                                            "    on AllDocs.Id=Personalization.tp_PageUrlId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x\r\n" +
                                            "    WHERE\r\n" + 
                                            "       \r\n" +
                                            "        tp_Deleted = 0\r\n" +
                                            ")\r\n" +
                                            "+\r\n" +
                                            "(\r\n" +
                                            "    SELECT \r\n" + 
                                            "       (ISNULL((SUM(CAST((ISNULL(ComMd.Size, 0)) AS BIGINT))),0))\r\n" + 
                                            "    FROM\r\n" + 
                                            "        ComMD WITH (NOLOCK)\r\n" + 
                                            "    INNER JOIN \r\n" + 
                                            "        AllDocs WITH (NOLOCK) \r\n" + 
                                            "    on AllDocs.Id=ComMd.DocId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x\r\n" +
                                            "    \r\n" +
                                            "\r\n" +
                                            ")\r\n" +
                                            "   +\r\n" +
                                            "(\r\n" +
                                            "    SELECT \r\n" +
                                            "        ISNULL(SUM(Size),0)\r\n" +
                                            "    FROM\r\n" +
                                            "        RecycleBin WITH (NOLOCK)\r\n" +
                                            "    WHERE\r\n" +
                                            "        WebId = W.Id AND\r\n" +
                                            "        BinId = 1\r\n" +
		                                    "))*1.0/1024,2) as TotalSize, Id, (Select Count(Size) from Docs WITH (NOLOCK)  where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title,SiteId from Webs W where SiteId= @SITEGUID";

                        // Example: the text ends with "where SiteId= @SITEGUID", so it becomes
                        // "... from Webs W order by SiteId". The rows then cover every site in the
                        // content database in site order.
                        if (WebSizes.EndsWith(SidDefn))
                        {
                            WebSizes = WebSizes.Replace(SidDefn, " order by SiteId");
                        }
                    break;
                }
                case 15:
                case 16:
                {
                        // Versions 15 and 16 add the web's storage-metrics delta total to its web
                        // part sizes without scaling, so TotalSize here is in the units of those
                        // tables rather than KB.
                        WebSizes = "SELECT (( \r\n" +
                                        "\t ( SELECT ISNULL(SUM(StorageMetricsChanges.DeltaSize),0) \r\n" +
                                        "\t from StorageMetricsChanges inner join Docs ON Docs.Id=StorageMetricsChanges.DocId  AND StorageMetricsChanges.SiteId=Docs.SiteId  \r\n" +
                                        "\t where Docs.WebId= W.Id ) \r\n" +
                                        "+\r\n" +
                                        " (   SELECT  \r\n" +
                                        "       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))\r\n" +
                                        "    FROM \r\n" +
                                        "        AllWebParts as WebParts WITH (NOLOCK)  \r\n" +
                                        "    JOIN  \r\n" +
                                        "        AllLists WITH (NOLOCK)  \r\n" +
                                        "    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x  \r\n" +
                                        "    WHERE \r\n" +
                                        "        tp_Deleted = 0 and tp_WebId=W.Id ) \r\n" +
                                        ")) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,  \r\n" +
                                        "Title,SiteId from Webs W where SiteId= @SITEGUID and W.Id= @WEBGUID";

                        // The filter here includes the web id, so both the site and web conditions
                        // are removed together and the query lists all webs ordered by SiteId.
                        if (WebSizes.EndsWith(WidDefn))
                        {
                            WebSizes = WebSizes.Replace(WidDefn, " order by SiteId");
                        }
                    break;
                }
            }

            return WebSizes;
        }


        /// <summary>
        /// Walks every non-admin, configured, non-excluded web application, and every content
        /// database in it, under the caller's elevated context. Each web's size goes to
        /// xcTopHierarchy, and each site's summed file count and size go to today's xcSiteInfo row.
        /// Any exception for one content database is swallowed, so the pass moves on to the next
        /// database.
        /// </summary>
        private void UpdateAllSizes()
        {
            string sql = GetWebSizesSQL();

            //iterate over WAPs
            foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
            {


                if (!wap.IsAdministrationWebApplication && SharePointHelper.IsWebAppConfigured(wap) && !WAPExclude.Contains(wap.Id))
                {
                    //iterate over content databases
                    foreach (SPContentDatabase cdb in wap.ContentDatabases)
                    {
                        try
                        {
                            // A database without a connection string is logged as a warning and
                            // skipped.
                            string connstring = cdb.DatabaseConnectionString;
                            if (connstring == null)
                            {
                                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning,
                                    string.Format("Content database: {0} error:{1}", cdb.DisplayName, "Connection String is null"),
                                    TraceSwitches.TraverseSiteInfo, true);
                                continue;
                            }

                            using (dbConnection siteconn = new dbConnection(connstring))
                            {
                                // Executed with no parameters, which matches the versions whose
                                // filter placeholders were replaced in GetWebSizesSQL.
                                DataTable dta = siteconn.executeSelectQuery(sql);

                                // Running totals for the site whose rows are being read. They
                                // start at Guid.Empty and zero, so the first row always starts a
                                // new group without writing anything.
                                Guid CurrentSiteGUID = new Guid();
                                decimal CurrentSCSize = 0;
                                decimal CurrentSCFileCount = 0;

                                decimal Files;
                                decimal TotalSize;

                                foreach (DataRow w in dta.Rows)
                                {
                                    Files = Conversions.xc2decimal(w["Files"]);
                                    TotalSize = Conversions.xc2decimal(w["TotalSize"]);

                                    Guid CurrentRowSiteGUID = (Guid)w["SiteId"];

                                    // Every web row is written individually, whatever the site
                                    // grouping does.
                                    UpdateWebSize(CurrentRowSiteGUID, (Guid)w["Id"], TotalSize, SharePointHelper.FarmId);


                                    // Rows arrive ordered by SiteId, so a new site id means the
                                    // previous site is complete. Example: rows (A, 10 files, 100),
                                    // (A, 5, 50), (B, 3, 30). A is written as 15 files and 150
                                    // when B's row is read, and B is written by the final flush
                                    // below. A site whose summed file count is 0 is never written.
                                    if (CurrentSiteGUID != CurrentRowSiteGUID)
                                    {
                                        if (CurrentSCFileCount != 0)
                                        {
                                            UpdateSCSize(CurrentSiteGUID, DateTime.Today, CurrentSCFileCount, CurrentSCSize, SharePointHelper.FarmId);
                                        }


                                        CurrentSCFileCount = Files;
                                        CurrentSCSize = TotalSize;

                                        CurrentSiteGUID = CurrentRowSiteGUID;
                                    }
                                    else
                                    {
                                        CurrentSCFileCount += Files;
                                        CurrentSCSize += TotalSize;


                                    }
                                }
                                //update last records
                                if (CurrentSCFileCount != 0)
                                {
                                    // Writes the last site of the database, which no later row
                                    // would trigger.
                                    UpdateSCSize(CurrentSiteGUID, DateTime.Today, CurrentSCFileCount, CurrentSCSize, SharePointHelper.FarmId);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns -1 for the administration web application or one SharePointHelper does not treat
        /// as configured. Otherwise it processes all of the web application's site collections and
        /// returns 1.
        /// </summary>
        private int ProcessWebApplication(SPWebApplication wap)
        {

            int siteCols = -1;

            if (!wap.IsAdministrationWebApplication && SharePointHelper.IsWebAppConfigured(wap))
            {
                siteCols = 1;
                ProcessSiteCollection(wap.Sites);

            }
            return siteCols;

        }
        #endregion        
        /// <summary>
        /// Processes every site collection of a web application under elevated privileges. It skips
        /// fully locked sites and sites with no content change since their last discovery time. For
        /// the rest it builds a row with size from getSiteSums, quota, and web and list counts, and
        /// inserts all rows into the mirror in one call. Each SPSite from the enumeration is
        /// disposed here, including the skipped ones.
        /// </summary>
        private int ProcessSiteCollection(SPSiteCollection sites)
        {
            int SiteNum = 0;
            List<xcSiteInfo> siteinfoList = new List<xcSiteInfo>();

            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

                foreach (SPSite site in sites)
                {
                    // Overwrites the shared per-site connection info. It is not read again within
                    // this method, since hits and users are set to 0 here.
                    AnalyticsConnectionInfo = SharePointHelper.GetActivityConnections(site);

                    if (SharePointHelper.GetLock(site, SharePointHelper.SPVersion) == CPLock.FullyLocked)
                    {
                        site.Dispose();
                        continue;
                    }

                    DateTime DiscoveryTime = _DAO.GetLastDiscoveryTime4SC(SharePointHelper.FarmId, site.ID);

                    // A site whose last content change is older than its last discovery is
                    // skipped. A site changed exactly at or after that time is processed again.
                    if (site.LastContentModifiedDate < DiscoveryTime)
                    {
                        site.Dispose();
                        continue;
                    }

                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                        string.Format("Traversing Site: {0}", site.RootWeb.Title), TraceSwitches.TraverseSiteInfo,true);
                    xcSiteInfo si = new xcSiteInfo
                    {
                        SiteGuid = site.ID,
                        FarmGuid = SharePointHelper.FarmId,
                        TaskId = TaskId,

                        Owner = site.Owner.Name,
                    };
                    // StorageMaximumLevel is in bytes, so dividing by 1024 twice gives MB.
                    // Example: 104,857,600 gives 100.00.
                    double QuotaValue = Math.Round(site.Quota.StorageMaximumLevel / (1024D * 1024D), 2);

                    List<decimal> sums = getSiteSums(site.RootWeb);
                    // getSiteSums returns [file count, size], and only the size entry is used
                    // here, divided by 1024 and rounded to two places.
                    si.Size = Conversions.xc2decimal(Math.Round((double)sums[1] / 1024D, 2));
                    si.SizeRaw = sums[1];
                    si.Quota = Conversions.xc2decimal(QuotaValue);
                    si.Hits = 0;
                    si.Users = 0;
                    si.DayId = this.MaxDayId;
                    si.isANL = 0;
                    // AllWebs includes the root web, so SiteCount is at least 1 for a site with no
                    // subwebs. Each SPWeb is disposed after counting.
                    foreach (SPWeb w in site.AllWebs)
                    {
                        si.ListCount += w.Lists.Count;
                        si.SiteCount += 1;
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                        string.Format("Traversing Web: {0}", w.Title), TraceSwitches.TraverseSiteInfo,true);


                        w.Dispose();
                    }
                    siteinfoList.Add(si);
                    site.Dispose();
                }
            });
            _DAO.InsertxcSiteInfoMirror(siteinfoList);
            return SiteNum;
        }
        
        /// <summary>
        /// Builds one xcSiteInfo row per pending site under elevated privileges. The using block
        /// disposes each SPSite, including when the loop continues early. Storage is read from the
        /// site's usage only when DiscoverStorage is 1. Hits and users are looked up for today only
        /// when DiscoverActivity is 1. All rows are inserted into the mirror in one call after the
        /// loop, so an exception partway through writes none of them.
        /// </summary>
        private void ProcessSiteCollections(List<SiteCollectionDetails> sites)
        {
            int numprocessed = 0;
            List<xcSiteInfo> siteinfoList = new List<xcSiteInfo>();

            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (SiteCollectionDetails siteDetails in sites)
                {
                    
                    using (SPSite site = new SPSite(siteDetails.SiteGuid))
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                       string.Format("Traversing Site Info for Site: {0}", site.RootWeb.Title), TraceSwitches.TraverseSiteInfo, true);
                        // The counter is incremented before the message is built, so the first
                        // site reads "Processing 1 of N".
                        _DAO.UpdateQueueMessage(QueueId, $"Processing {++numprocessed} of {sites.Count} {site.Url} ");


                        // A site whose web application's connections were not loaded in
                        // ProcessWAPConnectionStrings is skipped and stays pending for the next run.
                        AnalyticsConnection wapConn;
                        // Depends on ProcessWAPConnectionStrings having run in this same run; the
                        // lookup key is the site's web application id.
                        if (!WapAnalyticsConnection.TryGetValue(site.WebApplication.Id, out wapConn))
                        {
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("No Analytics Connections for WAPID: {0}, skipping site {1}", site.WebApplication.Id, site.Url), TraceSwitches.TraverseSiteInfo, true);
                            continue;
                        }
                        AnalyticsConnectionInfo = wapConn;
                        xcSiteInfo si = new xcSiteInfo
                        {
                            SiteGuid = site.ID,
                            FarmGuid = SharePointHelper.FarmId,
                            TaskId = TaskId,

                            Owner = site.Owner.Name,
                        };
                        // Example: Usage.Storage 5,242,880 bytes gives Size 5120.00 (KB) and
                        // SizeRaw 5242880. A quota of 104,857,600 bytes gives Quota 100.00 (MB).
                        // With storage discovery off, all three stay 0.
                        if (this.AnalyticsConfigSettings.DiscoverStorage == 1)
                        {
                            double QuotaValue = Math.Round(site.Quota.StorageMaximumLevel / (1024D * 1024D), 2);
                            si.Size = Conversions.xc2decimal(Math.Round(site.Usage.Storage / 1024D, 2));
                            si.SizeRaw = site.Usage.Storage;
                            si.Quota = Conversions.xc2decimal(QuotaValue);
                        }
                        else
                        {
                            si.Size = 0;
                            si.SizeRaw = 0;
                            si.Quota = 0;
                        }

                        decimal Hits = 0;
                        decimal Users = 0;
                        bool IsAnalytics = false;
                        
                        if (this.AnalyticsConfigSettings.DiscoverActivity == 1)
                        {
                            bool isLogSameAsActivity = false;
                            // Both calls share one out flag, and the second call overwrites
                            // whatever the first set. The second call's value is the one tested
                            // below.
                            sLoggingConnString = SharePointHelper.GetSSPConnectionString(site.Url, AnalyticsConnectionInfo, true, out isLogSameAsActivity);

                            sActivityConnString = SharePointHelper.GetSSPConnectionString(site.Url, AnalyticsConnectionInfo, false, out isLogSameAsActivity);

                            if (!string.IsNullOrEmpty(sActivityConnString))
                            {
                                // On version 14 and later, the flag is set to true when a distinct
                                // logging connection exists, meaning non-empty and different
                                // ignoring case. GetActivities receives it as isLoggingConnection
                                // and then queries the logging database's RequestUsage tables.
                                // Example: version 15, logging "A", activity "B", flag false from
                                // the call: the flag becomes true and GetActivityInt uses the
                                // GET_SITE_ACTIVITY_14 query.
                                if (SharePointHelper.SPVersion >= 14 && !isLogSameAsActivity && !string.IsNullOrEmpty(sLoggingConnString) && string.Compare(sLoggingConnString, sActivityConnString, StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    isLogSameAsActivity = true;
                                }

                                // isANL is 1 whenever an activity connection string was found,
                                // even if the query later returns no rows.
                                IsAnalytics = true;
                            }

                            DateTime iStartDate = new DateTime();
                            DateTime iEndDate = new DateTime();

                            AccessableObjects.ParseInputDates(DateTime.Today.ToString(), ref iStartDate, ref iEndDate);

                            // The activity methods always return four values. Only the first two,
                            // hits and users, are used here.
                            List<decimal> acts = GetActivities(site.ID.ToString(), DateTime.Today.ToString(), isLogSameAsActivity);


                            if (acts.Count > 0)
                            {
                                // Negative results, such as placeholder values, are stored as 0.
                                Hits = acts[0]<0?0:acts[0];
                                Users = acts[1]<0?0:acts[1];
                            }
                        }
                        // Convert.ToInt32 on a decimal rounds to the nearest integer, with halves
                        // going to the even number, so 2.5 hits become 2. Users keeps its fraction
                        // because it is an average over days.
                        si.Hits = Convert.ToInt32(Hits);
                        si.Users = Users;
                        si.DayId = this.MaxDayId;

                        if (IsAnalytics)
                        {
                            si.isANL = 1;
                        }
                        else
                        {
                            si.isANL = 0;
                        }
                        si.Inserted = DateTime.Now;

                        // Same counting as in ProcessSiteCollection: every web, root included,
                        // adds 1 to SiteCount and its list count to ListCount.
                        foreach (SPWeb w in site.AllWebs)
                        {
                            si.ListCount += w.Lists.Count;
                            si.SiteCount += 1;
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                            string.Format("Traversing Web: {0}", w.Title), TraceSwitches.TraverseSiteInfo,true);


                            w.Dispose();
                        }
                        siteinfoList.Add(si);
                    }
                }


            });
            if (siteinfoList.Count > 0)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Inserting {0} records into xcSiteInfo_Mirror", siteinfoList.Count), TraceSwitches.TraverseSiteInfo, true);
                //Bulk Insert into SiteInfo_Mirror
                _DAO.InsertxcSiteInfoMirror(siteinfoList);

                // Sites are marked done in DiscoverySiteWork only after their rows are in the mirror.
                foreach (xcSiteInfo done in siteinfoList)
                {
                    _DAO.UpdateDiscoverySiteWork(SharePointHelper.FarmId, done.SiteGuid, false);
                }
            }
        }
        
        /// <summary>
        /// For each site id, asks the data layer to copy rows into XCSITEINFO_MIRROR, scoped by
        /// this farm, that site and this task. Progress shows as a single queue message for the
        /// whole batch.
        /// </summary>
        private void ProcessUpToDateSites(List<Guid> sites)
        {
            _DAO.UpdateQueueMessage(QueueId, "Processing Up To Date sites");
            foreach (Guid item in sites)
            {
                DeltaTableParameters Parms = new DeltaTableParameters
                {
                    FarmId = SharePointHelper.FarmId,
                    SiteId = item,
                    TaskId = TaskId
                };
                _DAO.MirrorDeltaInsert(Parms, "XCSITEINFO_MIRROR");
            }

        }
        #region Analytics Work
        
        /// <summary>
        /// Given PreProcessTask's setup, this returns true exactly when GetStorageDirect is off.
        /// Example: GetStorageDirect false gives bcanCalculateStorage true and a result of true.
        /// </summary>
        private bool CanRunStorageOperation()
        {
            bool CanCalculateStorage = false;
            if (this.bGetStorageDirect)
            {
                CanCalculateStorage = false;
            }
            else
            {
                CanCalculateStorage = this.bcanCalculateStorage;
            }
            return CanCalculateStorage;
        }

        /// <summary>
        /// Returns a two-item list: [file count, size]. The database query runs only when storage
        /// may be calculated and content is not restricted. Its rows give the file count, and their
        /// sizes are summed too. However, whenever the special path is off or bcanCalculateStorage
        /// is true, the size is replaced by the site's usage storage in KB. So in that case the
        /// table contributes only the file count. On a read-only content database at version 12,
        /// size is 0.
        /// </summary>
        List<decimal> getSiteSums(SPWeb spweb)
        {
            List<decimal> sums = new List<decimal>();

            bool bSpecialPermissions = ((CanRunStorageOperation()) && (!this.bRestricted));

            decimal Filecount = 0;
            decimal decSize = 0;

            // Starts as an empty table, so when the database path is skipped the summing loop
            // below adds nothing and the file count stays 0.
            DataTable tbl = new DataTable();
            
            //if special permission provided && we are not restricted to use them, we can use the result.
            if (bSpecialPermissions)
            {

                // Statement name passed to the data layer. The "_1" suffix is used when storage
                // can be calculated, and otherwise a version suffix is added.
                string sqlName = "GET_WEBS_SIZES";
                if (bcanCalculateStorage)
                {
                    sqlName = sqlName + "_1";
                }
                else
                {
                    switch (SharePointHelper.SPVersion)
                    {
                        case 14:
                            {
                                sqlName = sqlName + "_14";
                                break;
                            }
                        case 15:
                        case 16:
                            {
                                sqlName = sqlName + "_15";
                                break;
                            }
                    }
                }
                tbl = GetSizeInfoFromDb(spweb, sqlName);

                if (tbl != null)
                {
                    // Keys the result on Id, which requires Id values to be unique within the
                    // returned rows.
                    tbl.PrimaryKey = new DataColumn[] { tbl.Columns["Id"] };
                }
            }

            if (tbl != null)
            {

                foreach (DataRow r in tbl.Rows)
                {
                    decimal count = 0;
                    decimal sizeCount = 0;
                    // Empty or null cells count as 0 without logging. A non-empty value that does
                    // not parse as decimal is logged and also counts as 0, because TryParse leaves
                    // the out value at 0.
                    if (r["Files"] != null && !string.IsNullOrEmpty(r["Files"].ToString()) && !Decimal.TryParse(r["Files"].ToString(), out count))
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                            string.Format(" Cannot Parse Files to decimal {0}", spweb.Url), TraceSwitches.TraverseSiteInfo, true);

                    if (r["TotalSize"] != null && !string.IsNullOrEmpty(r["TotalSize"].ToString()) && !Decimal.TryParse(r["TotalSize"].ToString(), out sizeCount))
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                            string.Format(" Cannot Parse TotalSize to decimal {0}", spweb.Url), TraceSwitches.TraverseSiteInfo, true);
                    Filecount = Filecount + count;
                    decSize = decSize + sizeCount;
                }
            }
            // This block runs in every case except the direct database path with
            // bcanCalculateStorage false. Any size summed above is then overwritten here.
            if (!bSpecialPermissions || bcanCalculateStorage)    
            {
                // API fetch.

                //SharePoint does not give this api, would throw error msg cannot call read/write for ReadOnly site.                
                if (SharePointHelper.SPVersion > 12 ||
                   !isContentDBReadOnly(spweb.Site))  
                {
                    
                    // Usage.Storage is in bytes, so this gives KB rounded to two places. Example:
                    // 3,145,728 gives 3072.00.
                    decSize = Conversions.xc2decimal(Math.Round(spweb.Site.Usage.Storage / 1024D, 2));
                }
                else
                {
                    decSize = 0;
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, "The content database is read-only , the site size is unavailable", TraceSwitches.TraverseSiteInfo, true);
                }
            }
            sums.Add(Filecount);
            sums.Add(decSize);
            return sums;
        }

        /// <summary>
        /// Reads an IsReadOnly property on the content database by reflection, so it works whether
        /// or not the property exists in the loaded assembly. A missing property or any exception
        /// gives false.
        /// </summary>
        private bool isContentDBReadOnly(SPSite site)
        {
            try
            {
                PropertyInfo pIsReadOnly = site.ContentDatabase.GetType().GetProperty("IsReadOnly");
                if (pIsReadOnly != null)
                {
                    return (bool)pIsReadOnly.GetValue(site.ContentDatabase, null);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the named size statement against the web's own content database through a new data
        /// access object, passing the site id, web id and 1000.
        /// </summary>
        public DataTable GetSizeInfoFromDb(SPWeb spweb, string sqlName)
        {
            DataAccessObject DAO = new DataAccessObject(spweb.Site.ContentDatabase.DatabaseConnectionString);
            return DAO.GetSizeInfoBySite(spweb.Site.ID, spweb.ID, 1000, sqlName);
        }


        #region StorageMetrics
        /// <summary>
        /// Only version 12 is checked. It looks for a non-public instance GetStorageMetrics method
        /// on SPSite by reflection. Every other version, or a reflection failure, gives false.
        /// </summary>
        public bool IsGetStorageMetricsAvailableOnsite(SPSite site)
        {
            bool result = false;
            if (SharePointHelper.SPVersion == 12)
            {
                try
                {
                    result = site.GetType().GetMethod("GetStorageMetrics", BindingFlags.NonPublic | BindingFlags.Instance) != null;

                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        #region Crazy Code part
        /// <summary>
        /// Returns -1 when storage metrics could not be read. Otherwise it sums TotalSize over
        /// every child whose Type is not "Web". Example: children Web 500, List 200, Folder 50 give
        /// 250.
        /// </summary>
        public long GetWebSizeInfo(SPWeb spweb)
        {
            DataTable tblInfo = GetSizeInfo(spweb, "");

            if (tblInfo == null)
            {
                return -1;
            }
            return tblInfo.AsEnumerable().Where(x => x.Field<string>("Type") != "Web").Sum(x => x.Field<long>("TotalSize"));
        }

        /// <summary>
        /// Calls SPSite's non-public GetStorageMetrics by reflection and copies each child's Type,
        /// Url, Id and TotalSize into a "Metrics" table. The child properties are looked up once on
        /// the first item and reused for the others, so all children must share that shape. Any
        /// missing method, missing Children or Count, or exception returns null. A null TotalSize
        /// is stored as 0.
        /// </summary>
        public DataTable GetSizeInfo(SPWeb spweb, string AdditionalUrl)
        {
            SPSite site = spweb.Site;
            Type type = typeof(SPSite);
            try
            {
                MethodInfo mGetStorageMetrics = type.GetMethod("GetStorageMetrics", BindingFlags.Instance | BindingFlags.NonPublic);
                if (mGetStorageMetrics == null)
                {
                    return null;
                }

                List<object> objList = new List<object>();
                // The first argument is the web's path relative to the site, unless an explicit
                // AdditionalUrl is given. For the root web GetDestRelativeUrl returns "".
                objList.Add(string.IsNullOrEmpty(AdditionalUrl) ? GetDestRelativeUrl(spweb.Url, site.ServerRelativeUrl) : AdditionalUrl);

                objList.Add(null);
                objList.Add(true);

                DataTable tbl = new DataTable("Metrics");
                tbl.Columns.Add("Type", typeof(string));
                tbl.Columns.Add("URL", typeof(string));
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("TotalSize", typeof(Int64));

                // Invoked with exactly three arguments: the URL, null and true. The argument list
                // must match the method's signature, or Invoke throws and null is returned.
                object metrcs = mGetStorageMetrics.Invoke(site, objList.ToArray());

                PropertyInfo objChildren = GetObjectProperty(metrcs, "Children");
                if (objChildren != null)
                {
                    PropertyInfo pType = null;
                    PropertyInfo pURL = null;
                    PropertyInfo pID = null;
                    PropertyInfo pTotalSize = null;

                    object Children = objChildren.GetValue(metrcs, null);
                    if (Children != null)
                    {
                        PropertyInfo objCount = GetObjectProperty(Children, "Count");
                        PropertyInfo objItem = GetObjectProperty(Children, "Item");
                        if (objCount != null)
                        {
                            object iCountobj = objCount.GetValue(Children, null);
                            if (iCountobj != null)
                            {
                                int iCount = int.Parse(iCountobj.ToString());
                                object[] items = new object[1];
                                for (int i = 0; i < iCount; i++)
                                {
                                    items[0] = i;

                                    // Items are read through the collection's indexer property,
                                    // passing the loop index as the single index value.
                                    object oitem = objItem.GetValue(Children, items);
                                    if (oitem != null)
                                    {
                                        DataRow row = tbl.NewRow();
                                        if (i == 0)
                                        {
                                            pType = GetObjectProperty(oitem, "Type");
                                            //URL (Virtual Path)
                                            pURL = GetObjectProperty(oitem, "Url");
                                            pID = GetObjectProperty(oitem, "Id");
                                            pTotalSize = GetObjectProperty(oitem, "TotalSize");
                                        }
                                        row["Type"] = (pType.GetValue(oitem, null)).ToString();
                                        row["URL"] = (pURL.GetValue(oitem, null)).ToString();
                                        row["Id"] = (Guid)pID.GetValue(oitem, null);

                                        long? TotalSize = (long?)pTotalSize.GetValue(oitem, null);
                                        row["TotalSize"] = TotalSize ?? 0;

                                        tbl.Rows.Add(row);
                                    }

                                }


                                // The table is returned even when Count is 0, giving an empty
                                // table rather than null.
                                return tbl;
                            }
                        }
                    }
                }
            }

            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds SQL text appended to the analytics UPDATE, so every fragment starts with " AND".
        /// With no exclusions it returns "". Example: excluded ids g1, g2 give " AND
        /// xcTopHierarchy.WAPGUID NOT IN ('g1','g2')". For the UPDATE_ANL_ALL_ADD name, the same
        /// ids become a NOT EXISTS subquery on xcTopHierarchy correlated to the xcSiteInfo row
        /// being updated.
        /// </summary>
        private string ExcludedWAPsWhere(bool IncludeURLs, string sSQLName)
        {
            string sWhere = "";

            int WAPSNotInCSV = this.WAPExclude.Count;

            if (WAPSNotInCSV > 0)
            {
                List<string> waps = new List<string>();
                foreach (Guid w in WAPExclude)
                {
                    // Guid values are written straight into the SQL as quoted literals; their text
                    // holds only hex digits and dashes.
                    waps.Add("'" + w.ToString() + "'");
                }

                sWhere = string.Join(",", waps.ToArray());

                string sqlSegmentWAPS = " AND xcTopHierarchy.WAPGUID NOT IN (@WAPS)";
                if (!string.IsNullOrEmpty(sSQLName) && sSQLName == "UPDATE_ANL_ALL_ADD")
                {
                    sqlSegmentWAPS = " AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.WAPGUID in (@WAPS))";
                }


                sWhere = sqlSegmentWAPS.Replace("@WAPS", sWhere);
            }

            int URLsNotInCSV = this.URLExclude.Count;

            StringBuilder sbURLWhere = new StringBuilder();

            // URL filters are added only when requested. Each URL adds its own fragment, so three
            // URLs add three AND clauses. A null entry becomes an empty pattern, and quotes are
            // doubled.
            if (IncludeURLs && URLsNotInCSV > 0)
            {
                string sqlSegmentWAPS = " AND xcTopHierarchy.SITEURL NOT LIKE '%@URL%'";
                if (!string.IsNullOrEmpty(sSQLName) && sSQLName == "UPDATE_ANL_ALL_ADD")
                {
                    sqlSegmentWAPS = " AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.SITEURL like '%@URL%' )";
                }
                foreach (string s in URLExclude)
                {
                    sbURLWhere.Append(sqlSegmentWAPS.Replace("@URL", (s ?? "").Replace("'", "''")));
                }

                sWhere = sWhere + sbURLWhere.ToString();
            }

            return sWhere;

        }

        #endregion
        #endregion
        #endregion

        #region Work for Analytics

        /// <summary>
        /// Gets the activity data for the Farm
        /// </summary>
        /// <param name="missingdates"></param>
        public void UpdateAllAnalytics(List<string> missingdates)
        {
            // Back-fills hits and users in xcSiteInfo for each missing date no older than 31 days,
            // once per SSP connection string. The query is chosen by version and by whether the
            // key starts with "0", which marks the web analytics or logging source. A failure on
            // one date is logged and the next date is tried. A failure outside that loop ends the
            // current SSP, and its connection is disposed in the finally.
            Dictionary<string, string> ssps = SharePointHelper.GetAllSSPConnectionStrings(false);
            // Built once for all SSPs and dates from the current exclusion lists, and appended to
            // every UPDATE made in this method.
            string sSPELevelDef = this.ExcludedWAPsWhere(true, "UPDATE_ANL_ALL_ADD");

            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Updating All Analytics."), TraceSwitches.TraverseSiteInfo, true);
            // The inner query makes one row per lower-cased login, partition and site. The outer
            // query sums hits per site and divides the count of those rows by the days from the
            // earliest log time to @ENDDATE, or by 1 when that is zero. Example: 12 login rows
            // with the earliest log two days before the end give 6 users. @PartitionIds is
            // text-replaced before use.
            string sqlGetSiteStats = @"SELECT SiteId as SiteGuid,SUM(Hits) as Hits, 
                    CASE WHEN (DateDiff(day, MIN(MinDate), @ENDDATE)=0) THEN (Convert(decimal,Count(Users))/1.0) ELSE (Convert(decimal,Count(Users))/(DateDiff(day,MIN(MinDate),@ENDDATE))) END as Users,
                    MIN(MinDate)  as MinDate 
              From (Select SiteId,PartitionId,Count(RequestUsage.RequestCount) AS Hits, Lower(UserLogin) AS Users, MIN(LogTime) as MinDate
                      from RequestUsage WITH (NOLOCK) 
                     where LogTime>= @STARTDATE and LogTime< @ENDDATE and PartitionId in (@PartitionIds) 
                       and WebId<>'00000000-0000-0000-0000-000000000000' and FarmId= @FARMGUID and HttpStatus='200'
                     group by Lower(UserLogin), PartitionId ,SiteId )  as a  group by SiteId";

            // Opened on the discovery database and disposed at the end. It is not used for queries
            // here.
            dbConnection discdbman = new dbConnection(this.DatabaseConnectionString);

            //iterate over SSPs
            foreach (string key in ssps.Keys)
            {
                string sSSPConnection = ssps[key];


                dbConnection spdbman = new dbConnection(sSSPConnection);

                try
                {
                    foreach (string item in missingdates)
                    {
                        // Example: a date 40 days ago is skipped and one 10 days ago is processed.
                        // The final pass below uses the same 31-day bound.
                        if (DateTime.Parse(item).AddDays(31) < DateTime.Today)
                            continue;

                        try
                        {
                            Dictionary<string, object> Parms = new Dictionary<string, object>();
                            string sqlGetSiteActivity = @"SELECT SiteId as SiteGuid,SUM(Hits) as Hits, 
                    CASE WHEN (DateDiff(day, MIN(MinDate), @ENDDATE)=0) THEN (Convert(decimal,Count(Users))/1.0) ELSE (Convert(decimal,Count(Users))/(DateDiff(day,MIN(MinDate),@ENDDATE))) END as Users,
                    MIN(MinDate)  as MinDate 
              From (Select SiteId,PartitionId,Count(RequestUsage.RequestCount) AS Hits, Lower(UserLogin) AS Users, MIN(LogTime) as MinDate
                      from RequestUsage WITH (NOLOCK) 
                     where LogTime>= @STARTDATE and LogTime< @ENDDATE and PartitionId in (@PartitionIds) 
                       and WebId<>'00000000-0000-0000-0000-000000000000' and FarmId= @FARMGUID and HttpStatus='200'
                     group by Lower(UserLogin), PartitionId ,SiteId )  as a  group by SiteId";

                            // Keys starting with "0" on version 14 or later select the web
                            // analytics sources. Their results carry web analytics ids, which
                            // UpdateAnalyticsRecord maps to site ids.
                            bool is2013loggingserver = (SharePointHelper.SPVersion >= 14 && key.StartsWith("0"));
                            if (is2013loggingserver)
                            {
                                if (SharePointHelper.SPVersion >= 15)
                                {
                                    // Version 15 and later read the single most recent
                                    // AnalyticsItemData row since the start date. GetActivity2013
                                    // then sums its day or month columns.
                                    sqlGetSiteActivity = @"SELECT TOP 1 dbo.fn_GetDaySlot(LastProcessingTime,0) as DayNumber, dbo.fn_GetDaySlot( @STARTDATE ,0) as StartDayNumber, dbo.fn_GetDaySlot( @ENDDATE ,0) as EndDayNumber,
                          dbo.fn_GetMonthSlot(LastProcessingTime,0) as MonthNumber, dbo.fn_GetMonthSlot( @STARTDATE ,0) as StartMonthNumber, dbo.fn_GetMonthSlot( @ENDDATE ,0) as EndMonthNumber,
                          dbo.fn_GetDaySlot(dbo.fn_GetFirstDayOfMonth(LastProcessingTime),0 ) as FirstDay, LastProcessingTime  as LastAccessed, *
               FROM [dbo].[AnalyticsItemData] WITH (INDEX=IX_AnalyticsItemData_LastProcessingTime, NOLOCK)
              Where ItemUri <> '00000000-0000-0000-0000-000000000000' and ScopeId='00000000-0000-0000-0000-000000000000'
                and AggregationLevel=0 and EventType=1 and LastProcessingTime>= @STARTDATE and TotalHitsCount > 0
              order by LastProcessingTime desc";
                                }
                                else
                                {
                                    // Version 14 web analytics works on integer DateIds. Start and
                                    // end are both the DateId of the missing day, so the users
                                    // divisor is 1.
                                    sqlGetSiteActivity = @"select AggregationId as SiteGuid,SUM(Hits) as Hits, Convert(decimal,SUM(Users))/( @ENDDATE - MIN(DateId)+1) as Users, Min(DateId) as MinDate
               from (select AggregationId,Frequency as Hits, 0 as Users, DateId  from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId>= @STARTDATE and DateId<= @ENDDATE  and MetricType=1
                      UNION
                     select AggregationId,0 as Hits, Frequency as Users ,DateId from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId>= @STARTDATE and DateId<= @ENDDATE  and MetricType=2 ) as a 
             group by AggregationId";
                                }

                                if (SharePointHelper.SPVersion == 14)
                                {
                                    int DateId = WADetails.GetDateId(DateTime.Parse(item));
                                    Parms.Add("@STARTDATE", DateId);
                                    Parms.Add("@ENDDATE", DateId);
                                }
                                else
                                {
                                    Parms.Add("@STARTDATE",
                                        Conversions.GetAdjustedStartDate(SharePointHelper.SPVersion, DateTime.Parse(item),
                                            true));
                                    Parms.Add("@ENDDATE",
                                        Conversions.GetAdjustedEndDate(SharePointHelper.SPVersion, DateTime.Parse(item),
                                            true));
                                }
                            }
                            else
                            {
                                // The plain RequestUsage path: on version 14 and later the day
                                // runs from local midnight to the next midnight, both in UTC, with
                                // the farm id and the day's partition ids filled in. Below version
                                // 14, start and end are the same parsed date, taken as they are.
                                Parms.Add("@STARTDATE", DateTime.Parse(item));
                                DateTime dtEnd = DateTime.Parse(item);
                                if (SharePointHelper.SPVersion >= 14)
                                {
                                    Parms["@STARTDATE"] = DateTime.Parse(item).ToUniversalTime();
                                    dtEnd = dtEnd.AddDays(1).ToUniversalTime();
                                    Parms.Add("@FARMGUID", SharePointHelper.FarmId);

                                    sqlGetSiteActivity = sqlGetSiteStats.Replace("@PartitionIds", getPartionsList(DateTime.Parse(item), DateTime.Parse(item), spdbman));
                                }
                                Parms.Add("@ENDDATE", dtEnd);
                            }


                            // The reader is closed and disposed in the finally below, whether the
                            // loop succeeds or throws.
                            SqlDataReader dr = spdbman.GetDatareaderWParms(sqlGetSiteActivity, Parms); ;
                            try
                            {
                                string strUri;
                                decimal hits;
                                decimal users;

                                while (dr.Read())
                                {
                                    // Version 15 and later web analytics rows have no Hits or
                                    // Users columns. Their values come from the day or month slot
                                    // columns instead, and the id from ItemUri.
                                    if (SharePointHelper.SPVersion >= 15 && is2013loggingserver)
                                    {
                                        DateTime[] dtCalculatedStartEnd = new DateTime[2];
                                        decimal[] actvityresults = GetActivity2013(dr, (DateTime)Parms["@STARTDATE"],
                                            (DateTime)Parms["@ENDDATE"], dtCalculatedStartEnd);
                                        hits = actvityresults[0];
                                        users = actvityresults[1];
                                        strUri = dr["ItemUri"].ToString();
                                    }
                                    else
                                    {
                                    hits = Conversions.xc2decimal(dr["Hits"]);
                                    users = Conversions.xc2decimal(dr["Users"]);
                                        strUri = dr["SiteGuid"].ToString();
                                    }
                                    // Each result row updates the matching xcSiteInfo row for that
                                    // date. The flag makes the update translate a web analytics id
                                    // into a site id.
                                    UpdateAnalyticsRecord(strUri, item, hits, users, SharePointHelper.FarmId, sSPELevelDef, is2013loggingserver);
                                }
                                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Updated Analytics for  SSP: {0} for the date {1}", key, item), TraceSwitches.TraverseSiteInfo, true);

                            }
                            catch (Exception ex)
                            {
                                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Updated Analytics for  SSP: {0} for the date {1}", key, item), TraceSwitches.TraverseSiteInfo, true);
                                // Rethrown after logging, so the outer per-date catch logs it as
                                // an error and the loop moves on to the next date.
                                throw ex;
                            }
                            finally
                            {
                                if (dr != null)
                                {
                                    dr.Close();
                                    dr.Dispose();
                                }
                                dr = null;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error Updating Analytics for  SSP: {0} for the date {1} \r\n {2} ", key, item, e.Message), TraceSwitches.TraverseSiteInfo, true);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        string.Format(
                            "Error updating analytics from SSP: {0}",
                            key), TraceSwitches.TraverseSiteInfo, true);
                }
                finally
                {
                    spdbman.Dispose();
                }
            }

            /*
             * when there is a global site, but there were no results to return from analytics where we follow a specific analytics server
             * when scoped all site collections.
             */
            try
            {
                // After all SSPs, rows for each recent missing date that still hold a negative
                // Users value are reset to 0 hits and 0 users and marked as analytics rows.
                foreach (string item in missingdates)
                {
                    if (DateTime.Parse(item).AddDays(31) >= DateTime.Today)
                        UpdateAnalyticsRecord(null, item, 0, 0, SharePointHelper.FarmId, sSPELevelDef, false);
                }
            }
            catch (Exception)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,string.Format("Error updating analytics with no activity "), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                discdbman.Dispose();
            }
        }

        /// <summary>
        /// This uses the result to update the analytics record based on site guid.
        /// </summary>
        private int UpdateAnalyticsRecord(string SiteId, string processDate, decimal hits, decimal users, Guid FarmId, string sAdd, bool isWA)
        {
            // Builds and runs one UPDATE on xcSiteInfo for one farm and day, followed by the
            // exclusion text in sAdd. The DayId is computed from @DATEPASSED with the same
            // DATEDIFF expression used when inserting today's xcDay row, so the two must stay
            // identical. @DATEPASSED is converted with style 120, so the string from xcDate2String
            // must be in a form SQL Server accepts for that style.
            Dictionary<string, object> Parms = new Dictionary<string, object>();
                Parms.Add("@FARMGUID", FarmId);
            string sSQLStatement = @"UPDATE xcSiteInfo SET Hits= @HITS,Users= @USERS, isANL=1 where xcSiteInfo.SITEGUID= @SITEGUID and 
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime, @DATEPASSED,120))";
            // A null SiteId switches to the reset statement, which needs only the farm and date
            // parameters.
            if (SiteId == null)
            {
                sSQLStatement = @"UPDATE xcSiteInfo SET Hits=0,Users=0, isANL=1 where Users < 0 and
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime, @DATEPASSED,120))";
            }
            else
                {
                // The text replacement keeps @SITEGUID inside the subquery, so the same parameter
                // now matches xcTopHierarchy.WAID for site rows, and the UPDATE reaches every site
                // carrying that id. A non-guid SiteId makes new Guid throw.
                if (isWA)
                    sSQLStatement = sSQLStatement.Replace("@SITEGUID", "(SELECT SITEGUID from xcTopHierarchy where IsSite = 1 and WAID= @SITEGUID)");
                Parms.Add("@SITEGUID", new Guid(SiteId));
                Parms.Add("@HITS", hits);
                Parms.Add("@USERS", users);
            }
            Parms.Add("@DATEPASSED", Conversions.xcDate2String(processDate));
            
            List<SqlParameter> SqlParms = _DAO.ConvertToSqlParameters(Parms);
            return _DAO.ExecuteSql(sSQLStatement+sAdd, SqlParms);

        }

        private int UpdateSCSize(Guid SiteId, DateTime processDate, decimal filecount, decimal size, Guid FarmId)
        {
            Dictionary<string, object> Parms = new Dictionary<string, object>();
            Parms.Add("@SITEGUID", SiteId);
                Parms.Add("@FARMGUID", FarmId);
            // Size is stored in KB to two places and SizeRaw in bytes. On version 14 the input is
            // already in KB.
            decimal sizeBytes = SharePointHelper.SPVersion == 14 ? size * 1024 : size;
            Parms.Add("@SIZE", Math.Round(sizeBytes / 1024, 2));
            Parms.Add("@SIZERAW", sizeBytes);
            Parms.Add("@FILECOUNT", filecount);
            Parms.Add("@DATEPASSED", processDate);

            List<SqlParameter> SqlParms = _DAO.ConvertToSqlParameters(Parms);
            string sqlUpdateSCSizeAndCount = @"UPDATE xcSiteInfo SET FileCount= @FILECOUNT,Size= @SIZE, SizeRaw= @SIZERAW where xcSiteInfo.SITEGUID= @SITEGUID and 
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime,@DATEPASSED,120))";
            return _DAO.ExecuteSql(sqlUpdateSCSizeAndCount, SqlParms);
        }

        /// <summary>
        /// Stores one web's size on its xcTopHierarchy row exactly as the size query returned it,
        /// with no unit conversion. A web with no xcTopHierarchy row is left unchanged.
        /// </summary>
        private int UpdateWebSize(Guid SiteId, Guid WebId, decimal size, Guid FarmId)
        {
            Dictionary<string, object> Parms = new Dictionary<string, object>();
            Parms.Add("@SITEGUID", SiteId);
                Parms.Add("@FARMGUID", FarmId);
            Parms.Add("@SIZE", size);
            Parms.Add("@WEBGUID", WebId);

            List<SqlParameter> SqlParms = _DAO.ConvertToSqlParameters(Parms);

            string sqlUpdateWEBSize = @"UPDATE xcTopHierarchy SET Size= @SIZE where xcTopHierarchy.SITEGUID= @SITEGUID and 
             xcTopHierarchy.FARMGUID= @FARMGUID  and xcTopHierarchy.WEBGUID= @WEBGUID";
            return _DAO.ExecuteSql(sqlUpdateWEBSize, SqlParms);
        }

        /// <summary>
        /// Gets the activity (hits and users) of a site collection for the given day.
        /// </summary>
        /// <param name="SiteId"></param>
        /// <param name="processDate"></param>
        /// <param name="isLoggingConnection"></param>
        /// <returns></returns>
        public List<decimal> GetActivities(string SiteId, string processDate, bool isLoggingConnection)
        {
            // Looks up one day's activity for a site collection. The web analytics aggregation
            // tables are used only on version 14 with no separate logging connection, and every
            // other case goes to GetActivityInt. Both return four values: hits, users, and two
            // web-level slots.
            DateTime MinDate = DateTime.MinValue;

            DateTime LastAccessed = DateTime.MinValue;


            List<decimal> results = new List<decimal>();

            if ((SharePointHelper.SPVersion == 14) && !isLoggingConnection )
            {
                results = GetActivity("Site", processDate, processDate,
                    SiteId, "", ref MinDate, ref LastAccessed, isLoggingConnection);
            }
            else
            {
                results = GetActivityInt("Site", processDate, processDate,
                    SiteId, "", ref MinDate, ref LastAccessed, isLoggingConnection);
            }
            
            return results;

        }
        /// <summary>
        /// Gets the activity from the web analytics aggregation tables.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dtstart"></param>
        /// <param name="dtend"></param>
        /// <param name="sGuid"></param>
        /// <param name="siteGuid"></param>
        /// <param name="MinDate"></param>
        /// <param name="LastAccessed"></param>
        /// <returns></returns>
        public List<decimal> GetActivity(string type, string dtstart, string dtend,
            string sGuid, string siteGuid, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
        {
            // Reads one site's hits and users from WATrafficAggregationByDate on the connection in
            // sActivityConnString. That field must already hold the connection for the same site.
            // The site guid is mapped to its web analytics id first. Any read error is logged and
            // zeros are returned. The reader is closed in the finally, but an exception while
            // opening it leaves this method.
            List<decimal> results = new List<decimal>() { 0, 0, 0, 0 };
            Dictionary<string, object> parms = new Dictionary<string, object>();

            // Dates are turned into integer DateIds and passed as strings. For a single day both
            // are equal, so datediff(...)+1 in the query divides users by 1.
            parms.Add("@STARTDATE", WADetails.GetDateId(DateTime.Parse(dtstart)).ToString());
            parms.Add("@ENDDATE", WADetails.GetDateId(DateTime.Parse(dtend)).ToString());
            
            string query =
                    @"select SUM(Hits) as Hits, Convert(decimal,SUM(Users))/(select datediff(day,@STARTDATE,@ENDDATE)+1) as Users, Min(DateId) as MinDate, 
                    (select max(DateId) from WATrafficAggregationByDate  WITH (NOLOCK) where  AggregationId= @AGGGUID and MetricType=1) as LastAccessed
               from (select Frequency as Hits, 0 as Users, DateId  from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId >= @STARTDATE and DateId <= @ENDDATE  and AggregationId= @AGGGUID and MetricType=1
              UNION
             select  0 as Hits, Frequency as Users ,DateId from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId >= @STARTDATE and DateId <= @ENDDATE  and AggregationId= @AGGGUID and MetricType=2) as a";
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetActivity SQL: {0}", query), TraceSwitches.TraverseSiteInfo, true);
            Guid waloggingId = WADetails.GetWAId(new Guid(sGuid));

            parms.Add("@AGGGUID", waloggingId);

            dbConnection spdbman = new dbConnection(sActivityConnString);

            SqlDataReader dr = spdbman.GetDatareaderWParms(query, parms);
            try
            {


                if (dr.Read())
                {
                    results[0] = Conversions.xc2decimal(dr["Hits"]);
                    results[1] = Conversions.xc2decimal(dr["Users"]);
                    if (type == "WEB")
                    {
                        results[2] = -1;
                        results[3] = -1;
                    }

                    if (!(dr["MinDate"] is DBNull))
                    {
                        MinDate = WADetails.GetDateFromId((Int32)dr["MinDate"]);
                    }
                    if (!(dr["LastAccessed"] is DBNull))
                    {
                        LastAccessed = WADetails.GetDateFromId((Int32)dr["LastAccessed"]);
                        // A last-access time in the future is treated as unknown and reset to
                        // DateTime.MinValue.
                        if (LastAccessed > DateTime.Now)
                            LastAccessed = DateTime.MinValue;
                    }
                }
            }

            catch (Exception e)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetActivity: '{0}' - '{1}'", e.Message, e.StackTrace), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                dr.Close();
            }

            spdbman.Dispose();
            return results;
        }

        /// <summary>
        /// Reads one site's activity from the logging database (RequestUsage) or, on version 15 and
        /// later without logging, from AnalyticsItemData through GetActivity2013. It uses the
        /// shared AnalyticsConnectionInfo for the current site. The window is always the whole
        /// given day, from midnight to 23:59:59. Errors while reading are rethrown after the reader
        /// is closed. In ProcessSiteCollections such an error escapes to ProcessTask, which then
        /// skips PostProcessTask.
        /// </summary>
        public List<decimal> GetActivityInt(string type, string dtstart, string dtend,
            string sGuid, string siteGuid, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
        {
            List<decimal> results = new List<decimal>() { 0, 0, 0, 0 };
            Dictionary<string, object> parms = new Dictionary<string, object>();
            DateTime startDate = Conversions.GetAdjustedStartDate(SharePointHelper.SPVersion, DateTime.Parse(dtstart), isLoggingConnection);
            DateTime endDate = Conversions.GetAdjustedEndDate(SharePointHelper.SPVersion, DateTime.Parse(dtend), isLoggingConnection);

            parms.Add("@GUID", sGuid);
            if (SharePointHelper.SPVersion == 15 && !isLoggingConnection)
                parms.Add("@GUIDG", new Guid(sGuid));
        
            string sqlGetSiteHPActivityBySite = "";

            // These assignments replace the adjusted dates computed above. Example: dtstart and
            // dtend both "D" give a start of D 00:00:00 and an end of D 23:59:59.
            startDate = DateTime.Parse(dtstart);
            DateTime endDay = DateTime.Parse(dtend);
           
            endDay = endDay.AddDays(1);
            endDate = endDay.Subtract(new TimeSpan(0, 0, 1));

            parms.Add("@STARTDATE", startDate);
            parms.Add("@ENDDATE", endDate);

            string ssconnection = "";
            // The logging connection is used only when the caller asked for it and the version is
            // 14 or later. Everything else goes to the analytics connection.
            if (isLoggingConnection && SharePointHelper.SPVersion >= 14)
            {
            ssconnection = this.AnalyticsConnectionInfo.sLoggingConnectionString;
            } 
            else
            {
            ssconnection = this.AnalyticsConnectionInfo.sAnalyticsConnectionString;
            }
            // Picks between the two statements below. At version 15 or later without logging, this
            // is GET_SITE_ACTIVITY_15, and otherwise GET_SITE_ACTIVITY_14 from version 14 on.
            string sqlName = GetFileByVersion("GET_SITE_ACTIVITY", isLoggingConnection);
            switch (sqlName)
            {
                case "GET_SITE_ACTIVITY_14":
                {
                    sqlGetSiteHPActivityBySite = @"SELECT SUM(Hits) as Hits, 
                    Convert(decimal,Count(Users))/(CASE WHEN DateDiff(day,MIN(MinDate),@ENDDATE)>0 THEN DateDiff(day,MIN(MinDate),@ENDDATE) ELSE 1 END) as Users,
                    MIN(MinDate) as MinDate, MAX(LastAccessed) as LastAccessed 
              From (Select PartitionId, Count(RequestUsage.RequestCount) AS Hits, Lower(UserLogin) AS Users, MIN(LogTime) as MinDate, MAX(logTime) as LastAccessed
                      from RequestUsage  WITH (NOLOCK) 
                     where LogTime>= @STARTDATE and LogTime< @ENDDATE and PartitionId in (@PartitionIds) 
                       and WebId<>'00000000-0000-0000-0000-000000000000' and  SiteId = @GUID and FarmId= @FARMGUID and HttpStatus='200'
                     group by Lower(UserLogin), PartitionId ) as a";
                    break;
                }
                case "GET_SITE_ACTIVITY_15":
                {
                    sqlGetSiteHPActivityBySite = @"SELECT TOP 1 dbo.fn_GetDaySlot(LastProcessingTime,0) as DayNumber, dbo.fn_GetDaySlot( @STARTDATE ,0) as StartDayNumber, dbo.fn_GetDaySlot( @ENDDATE ,0) as EndDayNumber,
                          dbo.fn_GetMonthSlot(LastProcessingTime,0) as MonthNumber, dbo.fn_GetMonthSlot( @STARTDATE ,0) as StartMonthNumber, dbo.fn_GetMonthSlot( @ENDDATE ,0) as EndMonthNumber,
                          dbo.fn_GetDaySlot(dbo.fn_GetFirstDayOfMonth(LastProcessingTime),0 ) as FirstDay, LastProcessingTime  as LastAccessed, *
               FROM [dbo].[AnalyticsItemData] WITH (INDEX=IX_AnalyticsItemData_LastProcessingTime, NOLOCK)
              Where ItemUri= @GUID and ScopeId='00000000-0000-0000-0000-000000000000' and AggregationLevel=0 and 
                    EventType=1 and LastProcessingTime>= @STARTDATE and TotalHitsCount > 0
              order by LastProcessingTime desc";
                    break;
                }

            }

            dbConnection spdbman = new dbConnection(ssconnection);
            // The partition list is text-replaced into the query, and the farm id is added only on
            // the logging path, matching the placeholders of the RequestUsage statement.
            if (SharePointHelper.SPVersion >= 14 && isLoggingConnection)
            {
                string pList = getPartionsList(startDate, endDate, spdbman);
                sqlGetSiteHPActivityBySite = sqlGetSiteHPActivityBySite.Replace("@PartitionIds", pList);
                parms.Add("@FARMGUID", SharePointHelper.FarmId);
            }
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetActivityInt SQL: {0}", sqlGetSiteHPActivityBySite), TraceSwitches.TraverseSiteInfo, true);
            SqlDataReader dr = spdbman.GetDatareaderWParms(sqlGetSiteHPActivityBySite, parms);
            try
            {
                // Only the first row is read. The RequestUsage statement aggregates to a single
                // row and the AnalyticsItemData statement uses TOP 1.
                if (dr.Read())
                {
                    if (SharePointHelper.SPVersion >= 15 && !isLoggingConnection)
                    {
                        DateTime[] dtCalculatedStartEnd = new DateTime[2];
                        DateTime dtStart = (DateTime)parms["@STARTDATE"];
                        DateTime dtEnd = (DateTime)parms["@ENDDATE"];
                        decimal[] actvityresults = GetActivity2013(dr, dtStart, dtEnd, dtCalculatedStartEnd);
                        results[0] = actvityresults[0];
                        results[1] = actvityresults[1];
                        results[2] = new decimal(-2); //temporary place holders
                        results[3] = new decimal(-2);
                        MinDate = dtCalculatedStartEnd[0];
                        LastAccessed = dtCalculatedStartEnd[1];
                    }
                    else
                    {
                        Conversions.xc2decimal(dr["Hits"]);
                        Conversions.xc2decimal(dr["Users"]);
                    if (!(dr["Hits"] is DBNull))
                    {
                        results[0] = Conversions.xc2decimal(dr["Hits"]);
                    }

                    if (!(dr["Users"] is DBNull))
                    {
                        results[1] = Conversions.xc2decimal(dr["Users"]);
                    }

                    if (type == "WEB")
                    {
                        if (!(dr["HPHits"] is DBNull))
                        {
                            results[2] = Conversions.xc2decimal(dr["HPHits"]);
                            }

                        if (!(dr["HPUsers"] is DBNull))
                        {
                            results[3] = Conversions.xc2decimal(dr["HPUsers"]);
                        }
                    }

                    if (!(dr["MinDate"] is DBNull))
                    {
                        MinDate = dr.GetDateTime(dr.GetOrdinal("MinDate"));
                    }

                    if (!(dr["LastAccessed"] is DBNull))
                    {
                        LastAccessed = dr.GetDateTime(dr.GetOrdinal("LastAccessed"));
                    }
                    }

                    // A future last-access time falls back to MinDate. That is DateTime.MinValue
                    // unless the row supplied a MinDate.
                    if (!(dr["LastAccessed"] is DBNull) && LastAccessed > DateTime.Now)
                    {
                        LastAccessed = MinDate;
                    }
                }
                else if (SharePointHelper.SPVersion >= 1)// no results, set minDate to endDate
                {
                    // With no row, MinDate becomes the end of the window while hits and users stay
                    // 0.
                    MinDate = (DateTime)parms["@ENDDATE"];
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                dr.Close();
            }
            spdbman.Dispose();
            return results;
        }
        

        /// <summary>
        /// Returns the comma-separated PartitionId values that cover the window, for text
        /// replacement into an IN (...) clause. A window starting more than 365 days ago is
        /// replaced by the last year up to now. The end is pushed one day forward, and both ends
        /// are sent as UTC. Example: ids 3 and 4 give "3,4", and no rows give "-1", which keeps the
        /// IN clause valid. On a query error the error is logged and whatever was built so far is
        /// returned. The caller owns dbman and disposes it.
        /// </summary>
        public string getPartionsList(DateTime dtstart, DateTime dtend, dbConnection dbman)
        {

            StringBuilder sbPartitions = new StringBuilder(20);
            Dictionary<string, object> dictParms = new Dictionary<string, object>();
            DateTime startDate = dtstart;
            DateTime endDate = dtend;

            var period = DateTime.Now.Subtract(startDate);

            if (period.Days > 365)
            {
                startDate = DateTime.Now.AddYears(-1);
                endDate = DateTime.Now;
            }
            dictParms.Add("@STARTDATE", startDate.ToUniversalTime());
            dictParms.Add("@ENDDATE", endDate.AddDays(1).ToUniversalTime());
            SqlDataReader dr = null;

            try
            {
                string sqlQuery = "SELECT PartitionId from dbo.fn_PartitionIdRangeMonthly( @STARTDATE, @ENDDATE)";
                dr = dbman.GetDatareaderWParms(sqlQuery, dictParms);
                while (dr.Read())
                {
                    sbPartitions.Append(Conversions.xc2string(dr["PartitionId"])+ ",");
                }
                if (sbPartitions.Length > 0)
                    sbPartitions.Remove(sbPartitions.Length - 1, 1);
                else
                {
                    sbPartitions.Append("-1");
                }
            }
            catch (Exception e)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,string.Format("Error getting partition ID's: '{0}' - '{1}'", e.Message, e.StackTrace), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return sbPartitions.ToString();
        }

        /// <summary>
        /// Adds a version suffix to a statement name. Example: at version 15 with false it gives
        /// "_15". At version 15 with true, or at version 14, it gives "_14". Below 14 the name is
        /// returned unchanged.
        /// </summary>
        private string GetFileByVersion(string sStatementName, bool DontAlterInVersion15)
        {
            string sqlFileName = sStatementName;
            if (SharePointHelper.SPVersion >= 15 && !DontAlterInVersion15)
            {
                sqlFileName += "_15";
            }
            else if (SharePointHelper.SPVersion >= 14)
            {
                sqlFileName += "_14";
            }
            return sqlFileName;
        }

        /// <summary>
        /// Turns one AnalyticsItemData row into hits and average users, and fills dates with the
        /// covered start and end. It uses daily slot columns only when the current UTC month equals
        /// the row's processing month, the start and end month slots equal the row's month slot,
        /// and the window is under 15 days long. Otherwise it uses monthly slots, starting from the
        /// first of the start month. When the months differ, it ends on the last day of the end
        /// month. A single-day query in the current month takes the daily path.
        /// </summary>
        private decimal[] GetActivity2013(SqlDataReader dr, DateTime StartDate, DateTime EndDate, DateTime[] dates)
        {
            decimal[] result = null;
            int iFirstDay = DateTime.Today.ToUniversalTime().Month;
            int iLastDay = ((DateTime)dr["LastProcessingTime"]).Month;
            int sqlCurrentMonth = (Int32)dr["MonthNumber"];

            dates[1] = ((DateTime)dr["LastProcessingTime"]).ToLocalTime();
            if(dates.Length >= 3)
                dates[2] = dates[1];
            if (iFirstDay == iLastDay && (Int32)dr["StartMonthNumber"] == sqlCurrentMonth && (Int32)dr["EndMonthNumber"] == sqlCurrentMonth
                && StartDate.AddDays(15) > EndDate)
            {
                result = GetHitsAndUsers2013(dr, (Int32)dr["StartDayNumber"], (Int32)dr["EndDayNumber"], false);
                dates[0] = StartDate.ToLocalTime();
            }
            else
            {
                result = GetHitsAndUsers2013(dr, (Int32)dr["StartMonthNumber"], (Int32)dr["EndMonthNumber"], true);
                dates[0] = new System.DateTime(StartDate.Year, StartDate.Month, 1);
                if (iFirstDay != iLastDay)
                {
                    dates[1] = new System.DateTime(EndDate.Year, EndDate.Month, System.DateTime.DaysInMonth(EndDate.Year, EndDate.Month));
                }
            }
            return result;
        }
        /// <summary>
        /// Sums hits and unique users over a range of slots and divides users by the number of
        /// slots. Example: slots 3 to 5 give a divisor of 3. When the start slot is after the end
        /// slot, the range wraps around: it sums start up to the fixed prefix length, then 0 up to
        /// the end. Example with days: start 12 and end 1 read slots 12, 13, 14, 0 and 1, and the
        /// divisor is 1+1+(14-12+1)=5.
        /// </summary>
        private decimal[] GetHitsAndUsers2013(SqlDataReader dr, int StartSlot, int EndSlot, bool isMonths)
        {
            decimal[] results = new decimal[2];
            if (StartSlot <= EndSlot)
            {
                GetHitsAndUsers2013(dr, StartSlot, EndSlot, isMonths, results);
                results[1] = results[1] / (EndSlot - StartSlot + 1);
            }
            else
            {
                int prefixLen = isMonths ? 36 : 14;
                GetHitsAndUsers2013(dr, StartSlot, prefixLen, isMonths, results);
                GetHitsAndUsers2013(dr, 0, EndSlot, isMonths, results);
                int suffixLen = EndSlot + 1 + (prefixLen - StartSlot + 1);
                results[1] = results[1] / suffixLen;
            }
            return results;
        }

        /// <summary>
        /// Adds each slot's Hits and UUs columns into results[0] and results[1]. Nothing is added
        /// when the start slot is after the end slot.
        /// </summary>
        private void GetHitsAndUsers2013(SqlDataReader dr, int StartSlot, int EndSlot, bool isMonths, decimal[] results)
        {
            string sSection = isMonths ? "Month" : "Day";
            if (StartSlot <= EndSlot)
            {
                for (int iday = StartSlot; iday <= EndSlot; iday++)
                {
                    // Slot numbers are zero-padded to two digits. Example: day 3 reads Day03Hits
                    // and Day03UUs, and month 12 reads Month12Hits.
                    string sCol = sSection + (iday > 9 ? "" : "0") + iday.ToString();
                    results[0] = results[0] + GetDecimalData(dr, sCol + "Hits");
                    results[1] = results[1] + GetDecimalData(dr, sCol + "UUs");
                }
            }
        }

        /// <summary>
        /// A DBNull cell counts as 0, so missing slot columns with null values do not break the
        /// sums.
        /// </summary>
        private decimal GetDecimalData(SqlDataReader dr, string Column)
        {
            if(dr[Column] is DBNull)
               return 0;
            return Conversions.xc2decimal(dr[Column]);
        }

        /// <summary>
        /// Finds a public or non-public instance property by name on the object's runtime type,
        /// returning null when there is none. It is used to read internal storage-metrics objects
        /// by reflection.
        /// </summary>
        public PropertyInfo GetObjectProperty(object obj, string PropertyName)
        {
            return obj.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
        #endregion
        /// <summary>
        /// Returns a web's path relative to its site collection, lower-cased, with no leading or
        /// trailing slash, and "" when the URL is the site itself. It is used as the first argument
        /// to GetStorageMetrics in GetSizeInfo.
        /// </summary>
        public string GetDestRelativeUrl(string DestionationSiteFullURL, string ServerRelativeUrl)
        {
            DestionationSiteFullURL = DestionationSiteFullURL.ToLower();
            ServerRelativeUrl = ServerRelativeUrl.ToLower();
            string result = "";

            string[] urlParts = DestionationSiteFullURL.TrimEnd('/').Split('/');
            // Comparison happens after lower-casing and trimming trailing slashes, so "/Sites/A/"
            // and "/sites/a" count as the same.
            if (DestionationSiteFullURL.TrimEnd('/') == ServerRelativeUrl.TrimEnd('/'))
                return "";

            if (ServerRelativeUrl == "/" || ServerRelativeUrl == "")
            {
                for (int i = 3; i < urlParts.Length; i++)
                {
                    result = result + "/" + urlParts[i];
                }
                return result.TrimStart('/');
            }

            // The scheme prefix is removed so that the search below starts at the host name.
            if (DestionationSiteFullURL.StartsWith("http://"))
                DestionationSiteFullURL = DestionationSiteFullURL.Remove(0, 7);
            else if (DestionationSiteFullURL.StartsWith("https://"))
                DestionationSiteFullURL = DestionationSiteFullURL.Remove(0, 8);            

            // Drops everything up to the end of the first occurrence of the site's relative URL.
            // Example: "host/sites/a/sub/" with "/sites/a" finds it at index 4 and removes 12
            // characters, leaving "/sub/", which is trimmed to "sub".
            result = DestionationSiteFullURL.Remove(0, DestionationSiteFullURL.IndexOf(ServerRelativeUrl) + ServerRelativeUrl.Count()).TrimStart('/').TrimEnd('/');
            return result;
        }
    }
}
