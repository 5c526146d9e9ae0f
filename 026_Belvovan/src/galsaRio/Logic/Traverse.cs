using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Lib;
using System.Text;
using System.Data;
using Belvovan.CPCommon;
using System.Security;
using SPTypes2 = Belvovan.SPObjects;
using xdata = Belvovan.Datalayer;
using Belvovan.Core.Logic.Operations;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.CommonProcessing;
using System.Threading.Tasks;
using quaveRex.Logic.CommonProcessing;
using System.Threading;
using galsaRio.Reports;
using SPAccessCore = Belvovan.SPAccessCore;


namespace galsaRio.Logic
{
    #region Class Traverse

    public class Traverse : IDisposable
    {
        #region Public & Internal Fields 

        /// <summary>
        /// Connection names used with dbman. DISCOVERYCONN carries discovery schema reads and the
        /// xcDay lookup. TASKCONN is opened in InitializeTraverse for actions that have a task id.
        /// </summary>
        public const string DISCOVERYCONN = "DISCOVERY";
        public const string TASKCONN = "TASKLOG";
        /// <summary>
        /// Cache key prefix, followed by the task id. ProcessException stores true under this key
        /// the first time a report or action task records an error.
        /// </summary>
        public const string REPORTERRORS = "ReportErrors";

        /// <summary>
        /// Selects the discovery path in many methods: rows go to per-table rows in TableVault and
        /// RowVault, no report limit applies, security checks on sites are skipped, and
        /// discovery-only hooks such as UpdateDiscoveryTables run.
        /// </summary>
        internal bool isDiscovery = false;
        /// <summary>
        /// True when report rows come from the discovery database instead of a live walk. It is
        /// computed in InitializeTraverseByTypeGuid and cleared for comprehensive rights reports.
        /// While it is true, AttachLastRow leaves the pending work row out of its table.
        /// </summary>
        internal bool isCachedR = false;
        /// <summary>
        /// Refreshed from DiscoveryOperation.AbortDiscovery() in the task constructor and again at
        /// each site collection. IsAbort reads it to decide whether discovery errors end the run.
        /// </summary>
        internal bool AbortDiscoveryOnError = false;

        /// <summary>
        /// Backing field of DiscoveryFinishedWithErrors. ProcessException, failed parallel jobs,
        /// failed job creation and failed DataSet merges set it.
        /// </summary>
        internal bool dfinishedwerrors = false;

        /// <summary>
        /// When true (the default), USERRIGHTS reports skip webs and lists that inherit their
        /// permissions. ProcessAuxilliary overwrites it from the fourth auxiliary value and passes
        /// it on to the operation.
        /// </summary>
        internal bool isUniqueOnly = true;
        /// <summary>
        /// Recomputed for each site collection by ProcessSitesHierarchically. When false, FillWeb
        /// on the root web collects only the selected webs through GetWebs4Processing, and
        /// AddChildSites walks that flat list instead of each web's own subwebs.
        /// </summary>
        internal bool blnProcessSitesHierarchy = true;

        /// <summary>
        /// Set from auxiliary values [4] and [6] in ProcessAuxilliary. Setting ImplicitUsers also
        /// creates a fresh lstProcessedGroups map.
        /// </summary>
        internal bool ImplicitUsers = false;
        internal bool DirectUsersOnly = false;

        /// <summary>
        /// Defaults to true and is re-read from the ABORTREPORTONERROR app setting in
        /// SetCurrentUser. A value that does not parse as a bool keeps it true.
        /// </summary>
        internal bool AbortReportOnError = true;
        internal bool blnOffsetDiscovery = true;
        /// <summary>
        /// Sticky cancellation flag. Once HasProcessBeenCancelled sets it, remaining site
        /// collections, webs and parallel jobs are skipped.
        /// </summary>
        internal bool processCancelled = false;

        internal bool _isPartialDiscovery = false;

        /// <summary>
        /// When false, TraverseFarmbyTypeGuid returns rows without Operation.PostProcessReportData.
        /// PostProcessAction still runs.
        /// </summary>
        public bool runPostProcessReportData = true;
        public bool isAction = false;

        /// <summary>
        /// Usage-source code chosen per site collection in TraverseSiteCollection: "0" by default,
        /// "1" on SPV12 when analytics is available, and on SPV14 "2" when MOSS is installed, else
        /// "1".
        /// </summary>
        internal string typeOfUsage = "0";

        internal bool _isUserSCAdmin = false;
        /// <summary>
        /// Backing field of TooManyRows. RenewRowSimple sets it once a report table reaches the row
        /// limit; from then on it returns the same row without adding more.
        /// </summary>
        internal bool tooManyRows = false;

        internal bool skipDiscoveryOfPermisionsViaAD = true;

        /// <summary>
        /// Whether descendants of the object being visited are in scope without being listed in the
        /// selection. IsObjectIncluded sets it from the matched node. Callers set it back to false
        /// when blnIncludeChanged comes back true, so it normally spans only the subtree of the
        /// node that turned it on.
        /// </summary>
        internal bool blnIncludeChildren = false;

        /// <summary>
        /// Recomputed for each web in FillWeb. It is true when the run is an action or the
        /// operation wants selected content, and the web has entries in Lists or Items. When true,
        /// only selected lists and items are processed.
        /// </summary>
        internal bool ProcessSelectedContent = false;
        internal bool _isComprehensiveRightsReport = false;
        /// <summary>
        /// Set to the isFromScheduler argument in SetCurrentUser.
        /// </summary>
        public bool blnRunFromWebService = false;

        /// <summary>
        /// In hosted mode, RenewRowSimple sends the table to the repository and clears it once it
        /// holds this many rows. It is re-read from HOSTEDBUNCHSIZE; if that does not parse, 20 is
        /// used.
        /// </summary>
        public int iHostedBunchCount = 10; // Count for the paging 
        /// <summary>
        /// When true, ApplyProfilePropertiesFilter skips the web application whenever the operation
        /// reports that its profile filter applies.
        /// </summary>
        internal bool bReassignUsersInvalid = false;

        public bool bTraversedWithErrors = false;
        /// <summary>
        /// Set at the start of InitializeTraverseByTypeGuid and passed by reference to
        /// LoggingUtil.WriteEndTime for the end-of-run timing.
        /// </summary>
        public DateTime startExecution = DateTime.MinValue;

        public bool[] SCAuditFlags = new bool[10];
        /// <summary>
        /// Out value of SPAccess.GetSSPConnectionString. It tells activity code whether the opened
        /// connection is the logging database, and is passed to PopulateActivityColumns.
        /// </summary>
        internal bool isLoggingConnection = false;

        internal bool runAddUsersForDiscovery = false;

        /// <summary>The day of a discovery's site-info rows.</summary>
        private object siteInfoDayId;
        /// <summary>
        /// Running totals of seconds, added to by TraverseSiteCollection and FillWeb and traced at
        /// the end of TraverseFarmbyTypeGuid. Only the permissions, in-FillWeb, before-FillWeb and
        /// after-FillWeb totals are reset per call; the others keep growing for the life of the
        /// instance.
        /// </summary>
        private decimal totalSecondsBeforeFillWeb = 0;
        private decimal totalSecondsAfterFillWeb = 0;
        private decimal totalSecondsPermissions = 0;
        private decimal totalSecondsInFillWeb = 0;
        private decimal totalSecondsInFillWebBefore = 0;
        private decimal totalSecondsInFillWebAfter = 0;
        private decimal totalSecondsInUpdateDB = 0;
        internal decimal totalSecondsForUserrights = 0;           // Accessed through property UserRightsSeconds in UserRightsOperation
        internal decimal totalSecondsForADGroupMembers = 0;       // Accessed through property ADGroupSeconds in UserRightsOperation
        private decimal totalSecondsInDopFillWeb = 0;

        internal int totalExpectedRowsForAllWebs = 0;
        internal int totalOfUserKeysForAllWebs = 0;
        /// <summary>
        /// Incremented each time RenewRowSimple adds a pending row to its table.
        /// </summary>
        private int renewUserRightsCount = 0;

        /// <summary>
        /// Backing fields of the storage counters. They are read and written through GetCounter and
        /// SetCounter as site-level cache variables, so parallel web jobs of one site collection
        /// add to the same totals.
        /// </summary>
        private int sitesCount;
        private int listCount;
        private long fileCount;
        private int hits;
        /// <summary>
        /// Backing field of ReportLimit. Zero means no limit.
        /// </summary>
        private int reportLimit;

        /// <summary>
        /// UniqueItems is reset to 0 before list items are scanned in a comprehensive rights
        /// report. Item processing then raises it, and AddLists4Site copies it into the UniqueItems
        /// column of the list's rows.
        /// </summary>
        internal int AccessibleItems;
        internal int UniqueItems;

        private int _iReportRowCount;
        private int _iReportTotalRowCount;

        /// <summary>
        /// Passed by reference to the date parsers, then assigned again through asOfDate and
        /// asOfDateEnd so parallel jobs see the same dates in the cache.
        /// </summary>
        internal DateTime _asOfDate;
        internal DateTime _asOfDateEnd;

        private string _sRootType;
        private string _limitPermission = "";
        private List<string> _lstLimitPermission;
        private string _LimitOrphansByType = "";

        /// <summary>
        /// Lower-cased web guid from auxiliary value [1], or set in TraverseFarmbyTypeGuid to the
        /// root or selected web for WEB-rooted runs. Many checks compare it with a web id after
        /// ToLower; it decides which single web a WEB-rooted run starts from.
        /// </summary>
        internal string sWebGuid;
        /// <summary>
        /// Lower-cased list guid from auxiliary value [2]. The value "@@@@" stands for all lists
        /// and, with USERRIGHTS, marks a comprehensive rights report.
        /// </summary>
        internal string sListGuid;

        /// <summary>
        /// Identifies the running task. It forms the cache keys for job contracts, parallel
        /// variables and DataSets, and is used for progress and task-log entries. Most progress and
        /// cancellation checks are skipped when it is null or empty.
        /// </summary>
        public String taskID;

        private DataTable _dtWebSizes;
        private List<string> _lstProcessedUsers;
        private List<string> _lstAux;
        private List<string> _lstDontDeleteUsers = new List<string>();
        private List<string> _usersHolder = new List<string>();
        private List<Guid> _lstfeatidFeaturesOfInterest = new List<Guid>();
        private List<string> _dates = new List<string>();

        public List<GroupData> DependentGroupList;

        /// <summary>
        /// Backing fields of the cache-shared collections of the same names. _hshUserGroups maps
        /// each requested user to the groups they belong to. _Lists maps a web id to the selected
        /// list nodes of that web, filled by GetWebs4Processing.
        /// </summary>
        private Dictionary<string, List<string>> _lstProcessedGroups;
        private Dictionary<string, Dictionary<string, bool>> _hshUserGroups = new Dictionary<string, Dictionary<string, bool>>();
        private Dictionary<Guid, Dictionary<Guid, PTTreeNode>> _Lists = new Dictionary<Guid, Dictionary<Guid, PTTreeNode>>();

        /// <summary>
        /// Created fresh in every SetCurrentUser call. Named connections (MAIN, LOGDB, CHANGELOG,
        /// DISCOVERY, xcAdmin) are opened and closed on it per site collection or query, and
        /// Dispose closes all of them.
        /// </summary>
        protected WebDataManager dbman;

        /// <summary>
        /// Set by InitCulture and used by getListTemplateName for resource lookups.
        /// </summary>
        public CultureInfo resourceCulture;

        /// <summary>
        /// Level requested for the run. JOB level turns on item permission scanning in
        /// AddLists4Site and item columns in RenewRowSimple.
        /// </summary>
        internal SPLevel currLevel;

        private CPUserValues _oUser;
        private SPUrlZone _CPZone;
        private PTTreeNode _currentSelection;

        /// <summary>
        /// Action parameters. Constructors and GetTaskCache take the selection and a scheduled user
        /// name from it, and AddJob4WCF passes it on to partial jobs.
        /// </summary>
        public ActionDataHolder ActionData;

        /// <summary>
        /// Id of the local farm, set at the start of each traversal. Selection nodes are matched
        /// against it in ProcessSitesHierarchically, and a cached FARM report is keyed by it.
        /// </summary>
        internal Guid FarmId;

        /// <summary>
        /// Strategy object that receives each level through hooks such as
        /// ProcessWebApplicationOperation, ProcessSiteCollectionReport, ProcessWebReports and
        /// ProcessListReport, and whose flags (ProcessStorage, ProcessActivity, ProcessLists and
        /// others) steer the walk. It must be set before any traversal method runs.
        /// </summary>
        public OperationBase Operation;
        /// <summary>
        /// Nodes chosen by the user. An empty list means the whole requested scope for reports. A
        /// partial job's first node is the object the job was created for.
        /// </summary>
        public List<PTTreeNode> selection = new List<PTTreeNode>();
        /// <summary>
        /// Excluded web application ids and URL filters. IsObjectIncluded applies them only outside
        /// partial discovery, and the URL filter only to site collections in discovery.
        /// </summary>
        internal List<Guid> WAPExclude = new List<Guid>();
        internal List<string> URLExclude = new List<String>();

        /// <summary>
        /// Lazily loaded configuration site and web behind CPSite and CPWeb. Dispose releases them.
        /// </summary>
        private SPSite lCPSite;
        private SPWeb lCPWeb;

        /// <summary>
        /// The list currently handled in AddLists4Site, cleared when that method ends.
        /// </summary>
        internal IxcSecurableObject currenObjectHolder;

        /// <summary>
        /// SPSite and SPWeb behind the current site collection and web when the wrappers are CPSite
        /// and CPWeb. Quota, storage, activity, digest and unsafe-update code reads these rather
        /// than the wrappers.
        /// </summary>
        private SPSite trvCurrentSite;
        private SPWeb trvCurrentWeb;

        /// <summary>
        /// Job contract of the run, taken from the cache in InitializeTraverseByTypeGuid.
        /// AddJob4WCF copies it for each partial job, and its IsPartialJob flag makes
        /// IsWithinParallelProcess true.
        /// </summary>
        public xcJobDataContract job;

        /// <summary>
        /// Static callback that ProcessDataInWCF calls to run each partial job. It must be assigned
        /// before any parallel traversal, or the call throws and the job is recorded as failed.
        /// </summary>
        public static CallProcessOperationDelegate CallProcessOperation;

        /// <summary>
        /// Attribute and auxiliary values saved by TraverseFarmbyTypeGuid so they can be passed
        /// unchanged to every partial job.
        /// </summary>
        private string[] sAttributes;
        private string[] sAuxilliary;

        internal static System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Web id to list id to the selected folders and items of that list. GetWebs4Processing
        /// appends LISTITEM selections here, and AddLists4Site and ProcessSelectedItems read it.
        /// </summary>
        internal Dictionary<Guid, Dictionary<Guid, List<xcListFolder>>> Items = new Dictionary<Guid, Dictionary<Guid, List<xcListFolder>>>();
        /// <summary>
        /// Discovery tables by name (TableVault), and the row currently being filled for each table
        /// (RowVault). RenewRow replaces RowVault entries when it moves to the next object.
        /// </summary>
        internal Dictionary<string, DataTable> TableVault = new Dictionary<string, DataTable>();
        internal Dictionary<string, DataRow> RowVault = new Dictionary<string, DataRow>();

        // This field was renamed to avoid Main class with same name as class "ProgressMonitor"
        public ProgressMonitor progressMonitor = new ProgressMonitor();

        /// <summary>
        /// SharePoint groups from auxiliary value [7]. When it is not empty, a uniquely secured
        /// root web also counts as unique in PopulateWebColumns.
        /// </summary>
        internal string SPGrpsToConsider = string.Empty;

        // Conditional switches throughout all operations at Traverse    
        public static TraceSwitch TraverseTimingSwitch = new TraceSwitch("TraverseTiming", "Reporting Details switch");
        public static TraceSwitch TraverseDetailsSwitch = new TraceSwitch("TraverseDetails", "Reporting Timing switch");
        public static TraceSwitch ListsProcessingSwitch = new TraceSwitch("ListsProcessing", "Lists Processing switch");

        /// <summary>
        /// When false, neither progress writes nor the cancellation checks that ride on them
        /// happen.
        /// </summary>
        public bool AllowWriteProgress = true;
        /// <summary>
        /// Pause passed to Common.Sleep before each discovery row renewal. It is reloaded from the
        /// discovery sleep setting in InitializeTraverse.
        /// </summary>
        internal static int iDiscoverySleep = 1;

        /// <summary>
        /// Collects tables only under client OM or in parallel runs (see AddTabletoDataSet). A
        /// partial job caches a copy of it for the parent, which merges job results back into it
        /// under a Monitor lock.
        /// </summary>
        public DataSet dsEncloser = new DataSet();

        /// <summary>
        /// Columns copied by RenewRowSimple, by index. The first seven are the SPLevel names FARM
        /// through GROUP, followed by three item-related columns.
        /// </summary>
        public static string[] LevelArray = new string[] {
                                    SPLevel.FARM.ToString(), 
                                    SPLevel.SERVER.ToString(),
                                    SPLevel.WAP.ToString(),
                                    SPLevel.SITE.ToString(),
                                    SPLevel.WEB.ToString(),
                                    SPLevel.USER.ToString(),
                                    SPLevel.GROUP.ToString(),
                                    "Title","AccessItems","ItemId"};

        /// <summary>
        /// Static, so every Traverse instance in the process shares the login-to-id map built by
        /// GetUsersInfo.
        /// </summary>
        private static Dictionary<string, int> userIds = null;

        #endregion 

        #region Public & Internal Properties 

        /// <summary>
        /// The properties below read and write their backing fields through GetCacheVar and
        /// SetCacheVar. In a parallel run with a task id, the value is shared through the cache
        /// under its name plus the task id, plus the current site id when the last argument is
        /// true.
        /// </summary>
        internal bool isPartialDiscovery
        {
            get { return GetCacheVar(_isPartialDiscovery, "isPartialDiscovery", false, false); }
            set { SetCacheVar(ref _isPartialDiscovery, "isPartialDiscovery", false, false, value); }
        }

        /// <summary>
        /// Site-level: cached per site collection once CurrentSiteId is set, so parallel web jobs
        /// of one site collection see the admin result computed for it.
        /// </summary>
        internal bool isUserSCAdmin
        {
            get { return GetCacheVar(_isUserSCAdmin, "isUserSCAdmin", false, true); }
            set { SetCacheVar(ref _isUserSCAdmin, "isUserSCAdmin", false, true, value); }
        }

        internal bool TooManyRows
        {
            get { return GetCacheVar(tooManyRows, "tooManyRows", false, false); }
            set { SetCacheVar(ref tooManyRows, "tooManyRows", false, false, value); }
        }

        internal bool isComprehensiveRightsReport
        {
            get { return GetCacheVar(_isComprehensiveRightsReport, "isComprehensiveRightsReport", false, false); }
            set { SetCacheVar(ref _isComprehensiveRightsReport, "isComprehensiveRightsReport", false, false, value); }
        }

        /// <summary>
        /// Plain field access, not shared through the cache.
        /// </summary>
        public bool DiscoveryFinishedWithErrors
        {
            get { return dfinishedwerrors; }
            set { dfinishedwerrors = value; }
        }

        /// <summary>
        /// The counters use GetCounter and SetCounter: site-level cache variables defaulting to 0,
        /// whose cache entry is removed instead of written when the previous value was -1.
        /// </summary>
        internal int SitesCount
        {
            get { return GetCounter(sitesCount, "SitesCount"); }
            set { SetCounter(ref sitesCount, "SitesCount", value); }
        }

        internal int ListCount
        {
            get { return GetCounter(listCount, "ListCount"); }
            set { SetCounter(ref listCount, "ListCount", value); }
        }

        internal long FileCount
        {
            get { return GetCounter(fileCount, "FileCount"); }
            set { SetCounter(ref fileCount, "FileCount", value); }
        }

        internal int Hits
        {
            get { return GetCounter(hits, "Hits"); }
            set { SetCounter(ref hits, "Hits", value); }
        }

        /// <summary>
        /// Zero means unlimited. RenewRowSimple flags TooManyRows at the limit plus one, and
        /// GetCachedReport caps the query at the same count.
        /// </summary>
        internal int ReportLimit
        {
            get { return GetCacheVar(reportLimit, "reportLimit", 0, false); }
            set { SetCacheVar(ref reportLimit, "reportLimit", false, false, value); }
        }

        /// <summary>
        /// Rows added outside partial jobs; RenewRowSimple increments it.
        /// </summary>
        public int iReportRowCount
        {
            get { return GetCacheVar(_iReportRowCount, "iReportRowCount", 0, false); }
            set { SetCacheVar(ref _iReportRowCount, "iReportRowCount", false, false, value); }
        }

        /// <summary>
        /// Rows already written to the repository in hosted mode. RenewRowSimple adds it to the
        /// table's row count when checking the report limit.
        /// </summary>
        public int iReportTotalRowCount
        {
            get { return GetCacheVar(_iReportTotalRowCount, "iReportTotalRowCount", 0, false); }
            set { SetCacheVar(ref _iReportTotalRowCount, "iReportTotalRowCount", false, false, value); }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue. PopulateActivityColumns skips report activity when this
        /// date is more than 26 hours before today's midnight.
        /// </summary>
        internal DateTime asOfDate
        {
            get { return GetCacheVar(_asOfDate, "asOfDate", System.DateTime.MinValue, false); }
            set { SetCacheVar(ref _asOfDate, "asOfDate", false, false, value); }
        }

        internal DateTime asOfDateEnd
        {
            get { return GetCacheVar(_asOfDateEnd, "asOfDateEnd", System.DateTime.MinValue, false); }
            set { SetCacheVar(ref _asOfDateEnd, "asOfDateEnd", false, false, value); }
        }

        /// <summary>
        /// The type the traversal was asked to start at, stored before an empty type is defaulted
        /// to FARM. "WEB" restricts FillWeb and ProcessWebData to sWebGuid unless children are
        /// included.
        /// </summary>
        public string sRootType
        {
            get { return GetCacheVar(_sRootType, "sRootType", string.Empty, false); }
            set { SetCacheVar(ref _sRootType, "sRootType", false, false, value); }
        }

        /// <summary>
        /// Permission filter from auxiliary value [5]. "any" or a value starting with "any," is
        /// stored as empty, meaning no filter.
        /// </summary>
        public string limitPermission 
        {
            get { return GetCacheVar(_limitPermission, "limitPermission", "", false); }
            set { SetCacheVar(ref _limitPermission, "limitPermission", false, false, value); }
        }

        /// <summary>
        /// Upper-cased, comma-split form of limitPermission, set only when that filter is not
        /// empty.
        /// </summary>
        public List<string> lstlimitPermission
        {
            get { return GetCacheVar(_lstLimitPermission, "lstLimitPermission", null, false); }
            set { SetCacheVar(ref _lstLimitPermission, "lstLimitPermission", false, false, value); }
        }

        /// <summary>
        /// Orphan type filter from auxiliary value [8] of ghost reports. "all" or a value starting
        /// with "all," is stored as empty.
        /// </summary>
        public string LimitOrphansByType
        {
            get { return GetCacheVar(_LimitOrphansByType, "LimitOrphansByType", "", false); }
            set { SetCacheVar(ref _LimitOrphansByType, "LimitOrphansByType", false, false, value); }
        }

        /// <summary>
        /// Operation code compared throughout (USERRIGHTS, SITESTORAGE, BACKUPPERMISSIONS,
        /// LISTSTORAGE and others) to select special cases, and passed to partial jobs.
        /// </summary>
        public String sGOperationCode { get; set; }

        /// <summary>
        /// Site-level cache of per-web sizes for the current site collection, keyed by Id.
        /// fillSiteDetails reloads it when its first row's SiteId belongs to another site
        /// collection, and ProcessDataInWCF clears it after each site-collection job.
        /// </summary>
        public DataTable dtWebSizes
        {
            get { return GetCacheVar(_dtWebSizes, "dtWebSizes", null, true); }
            set { SetCacheVar(ref _dtWebSizes, "dtWebSizes", false, true, value); }
        }

        /// <summary>
        /// Users already handled. ProcessAuxilliary starts it as a new empty list whenever a user
        /// or ghost value is given.
        /// </summary>
        public List<String> lstProcessedUsers
        {
            get { return GetCacheVar(_lstProcessedUsers, "lstProcessedUsers", null, false); }
            set { SetCacheVar(ref _lstProcessedUsers, "lstProcessedUsers", false, false, value); }
        }

        /// <summary>
        /// Working copy of the requested users. InitializeTraverse sets it from ProcessAuxilliary,
        /// and ApplyProfilePropertiesFilter refills it from usersHolder before each filter pass.
        /// </summary>
        public List<String> lstAux
        {
            get { return GetCacheVar(_lstAux, "lstAux", null, false); }
            set { SetCacheVar(ref _lstAux, "lstAux", false, false, value); }
        }

        /// <summary>
        /// Starts as an empty list and is shared through the cache like the other collections.
        /// </summary>
        public List<String> lstDontDeleteUsers
        {
            get { return GetCacheVar(_lstDontDeleteUsers, "lstDontDeleteUsers", null, false); }
            set { SetCacheVar(ref _lstDontDeleteUsers, "lstDontDeleteUsers", false, false, value); }
        }

        /// <summary>
        /// Holds the users information.
        /// </summary>
        public List<string> usersHolder
        {
            // A null value turns off ApplyProfilePropertiesFilter. InitializeTraverse appends the
            // parsed user list to it.
            get { return GetCacheVar(_usersHolder, "usersHolder", null, false); }
            set { SetCacheVar(ref _usersHolder, "usersHolder", false, false, value); }
        }

        public List<Guid> lstfeatidFeaturesOfInterest
        {
            get { return GetCacheVar(_lstfeatidFeaturesOfInterest, "lstfeatidFeaturesOfInterest", null, false); }
            set { SetCacheVar(ref _lstfeatidFeaturesOfInterest, "lstfeatidFeaturesOfInterest", false, false, value); }
        }

        /// <summary>
        /// Date strings checked by PopulateActivityColumns; analytics are updated for each recent
        /// one during discovery.
        /// </summary>
        public List<string> dates
        {
            get { return GetCacheVar(_dates, "dates", null, false); }
            set { SetCacheVar(ref _dates, "dates", false, false, value); }
        }

        public Dictionary<string, List<string>> lstProcessedGroups
        {
            get { return GetCacheVar(_lstProcessedGroups, "lstProcessedGroups", null, false); }
            set { SetCacheVar(ref _lstProcessedGroups, "lstProcessedGroups", false, false, value); }
        }

        /// <summary>
        /// User string to group name to true, built by LoadUserADGroups. Each entry also contains
        /// ALL AUTHENTICATED USERS.
        /// </summary>
        public Dictionary<string, Dictionary<string, bool>> hshUserGroups
        {
            get { return GetCacheVar(_hshUserGroups, "hshUserGroups", null, false); }
            set { SetCacheVar(ref _hshUserGroups, "hshUserGroups", false, false, value); }
        }

        /// <summary>
        /// Web id to list id to the selection node. GetWebs4Processing rebuilds it for each site
        /// collection that is not processed hierarchically.
        /// </summary>
        public Dictionary<Guid, Dictionary<Guid, PTTreeNode>> Lists
        {
            get { return GetCacheVar(_Lists, "Lists", null, false); }
            set { SetCacheVar(ref _Lists, "Lists", false, false, value); }
        }

        /// <summary>
        /// Exposes the static map, so an assignment here replaces it for every instance.
        /// </summary>
        public Dictionary<string, int> UserIds
        {
            get { return userIds; }
            set { userIds = value; }
        }

        /// <summary>
        /// Permission and override flags of sCurrentUser, loaded in SetCurrentUser. Site filtering
        /// in TraverseWAP, SQL security and list security all read it.
        /// </summary>
        public CPUserValues oUser
        {
            get { return GetCacheVar(_oUser, "oUser", null, false); }
            set { SetCacheVar(ref _oUser, "oUser", false, false, value); }
        }

        /// <summary>
        /// URL zone used to open site collections. SetCurrentUser sets it only for on-premises
        /// runs; otherwise it stays at Default.
        /// </summary>
        public SPUrlZone CPZone
        {
            get { return GetCacheVar(_CPZone, "CPZone", SPUrlZone.Default, false); }
            set { SetCacheVar(ref _CPZone, "CPZone", false, false, value); }
        }

        /// <summary>
        /// Last selection node matched by IsObjectIncluded. In AddChildSites, an AllChildren WEB
        /// node of a WEB-rooted run turns on children for that web's subtree.
        /// </summary>
        public PTTreeNode currentSelection
        {
            get { return GetCacheVar(_currentSelection, "currentSelection", null, false); }
            set { SetCacheVar(ref _currentSelection, "currentSelection", false, false, value); }
        }

        public WebDataManager DBManager
        {
            get { return dbman; }
        }

        public ProgressMonitor ProgMonitor
        {
            get { return progressMonitor; }
        }

        /// <summary>
        /// Loaded on first access by GetCPSite, which may fall back to the current request URL.
        /// </summary>
        public SPSite CPSite
        {
            get
            {
                if (lCPSite == null)
                {
                    GetCPSite();
                }
                return lCPSite;
            }
        }

        public SPWeb CPWeb
        {
            get
            {
                if (lCPWeb == null)
                {
                    GetCPSite();
                }
                return lCPWeb;
            }
        }

        /// <summary>
        /// True only when the operation's AllwaysPopulateReportColumns is set and the run is a
        /// report or discovery; a non-discovery action never fills rows. Each Populate* method and
        /// both RenewRow methods return early when it is false. Operation must be set before this
        /// is read.
        /// </summary>
        public bool populateRows
        {
            get
            {
                bool populate = !isAction || isDiscovery;
                if (!Operation.AllwaysPopulateReportColumns)
                {
                    populate = false;
                }
                return populate;
            }
        }

        #endregion 
 
        #region Internal Variables
        /// <summary>
        /// Used for determining the current site id for a logged context.
        /// </summary>
        private Guid CurrentSiteId = Guid.Empty;
        /// <summary>
        /// Determines the maximum no. of process to run in parallel.
        /// </summary>
        private static int maxParallelProcs = -1;
        /// <summary>
        /// Determines whether parallel discovery sessions are performed.
        /// </summary>
        private static bool? parallelDiscovery = null;
        /// <summary>
        /// Determines whether parallel actions are performed.
        /// </summary>
        private static bool? parallelActions = null;
        /// <summary>
        /// Determines whether parallel report is generated.
        /// </summary>
        private static bool? parallelReports = null;
        /// <summary>
        /// Holds the HTTP context information.
        /// </summary>
        private HttpContext context = HttpContext.Current;

        public string sCurrentUser = "";        // set in SetCurrentUser; used all over

        public string HostedSiteProcessed = "";

        /// <summary>
        /// Static map from task id to every cache key created for that task by GetParallelCacheKey.
        /// RemoveParallelCache4Task evicts those keys at the end of the parent run. All instances
        /// in the process share it.
        /// </summary>
        private static Dictionary<string, List<String>> CacheNames4Removal = new Dictionary<string, List<String>>();

        /// <summary>
        /// Signature of CallProcessOperation. ProcessDataInWCF passes the partial job, the
        /// requested level, the operation code and arguments, the job's site id as guid, "SITE" as
        /// type, and ActionData.
        /// </summary>
        public delegate bool CallProcessOperationDelegate(xcJobDataContract job, SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, ActionDataHolder UMData);

        #endregion 

        #region Constructors
 
        /// <summary>
        /// Runs as the current SharePoint user with no task; the run's flags and Operation are set
        /// by the caller afterwards.
        /// </summary>
        public Traverse()
        {
            SetCurrentUser(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Traverse"/> class.
        /// </summary>
        /// <param name="isFromScheduler">if set to <c>true</c> [is from scheduler].</param>
        /// <param name="sUser">The s user.</param>
        public Traverse(bool isFromScheduler, String sUser)
        {
            // The name must be set before SetCurrentUser, which looks up the user only when
            // sCurrentUser is empty.
            sCurrentUser = sUser;
            SetCurrentUser(isFromScheduler);
        }

        /// <summary>
        /// Action constructor: the selection comes from the action data. A scheduled user name
        /// stored in that data replaces the looked-up current user name.
        /// </summary>
        public Traverse(ActionDataHolder aUMData)
        {
            // Need this so that the action selection is set.
            ActionData = aUMData;
            if (ActionData != null)
            {
                selection = ActionData.selection;
            }

            SetCurrentUser(false);

            // This is done for the Scheduled Job since we don't have access to ASP.NET cache
            if (ActionData.sScheduledCurrentUser != "")
            {
                sCurrentUser = ActionData.sScheduledCurrentUser;
            }
        }

        /// <summary>
        /// Like the action constructor, but with an explicit user name and scheduler flag. The name
        /// is set before SetCurrentUser so no lookup happens.
        /// </summary>
        public Traverse(ActionDataHolder aUMData, bool isFromScheduler, string sUser)
        {
            ActionData = aUMData;

            if (ActionData != null)
            {
                selection = ActionData.selection;
            }

            sCurrentUser = sUser;

            SetCurrentUser(isFromScheduler);
        }

        /// <summary>
        /// Used when only a task id is known. The discovery and action flags are set first because
        /// SetCurrentUser and GetTaskCache read them; for actions, GetTaskCache then reloads
        /// ActionData, the selection and a scheduled user from the cache entry written by
        /// SetTaskCache.
        /// </summary>
        public Traverse(bool aIsDiscovery, bool aIsAction, String aTaskID)
        {
            isDiscovery = aIsDiscovery;

            isAction = aIsAction;
            AbortDiscoveryOnError = DiscoveryOperation.AbortDiscovery();
            taskID = aTaskID;
            SetCurrentUser(false);
            GetTaskCache(taskID);
        }
 
        // Made this method public for calls outside this class. 
        public void SetCurrentUser(bool isFromScheduler)
        {
            dbman = new WebDataManager();

            if (string.IsNullOrEmpty(sCurrentUser))
            {
                sCurrentUser = SPAccess.GetUserName();
            }

            ReportLimit = galsaRio.Reports.ReportsCommon.ReportLimit(isFromScheduler);

            if (!SPAccessCore.SPAccessC.isOnline)
            {
                CPZone = Common.getWorkingZone(isDiscovery);
            }

            oUser = RelaxedS.GetCPUserValues(sCurrentUser);

            if (!SPAccessCore.SPAccessC.isOnline)
            {
                if (isFromScheduler)
                {
                    oUser.isUserFarmAdministrator = SPAccessC.IsUserFarmAdministrator(sCurrentUser);
                }
            }

            blnRunFromWebService = isFromScheduler;

            if (!bool.TryParse(CoreCommon.getAppSettings("ABORTREPORTONERROR"), out AbortReportOnError))
            {
                AbortReportOnError = true;
            }

            // Reset this, in case SetCurrentUser is called after the static may have changed. 
            maxParallelProcs = -1;
        }

        #endregion

        #region Main Traverse Methods

        /// <summary>
        /// Convenience overload that wraps a single auxiliary string into the array form.
        /// </summary>
        public DataTable TraverseFarmbyTypeGuid(
            SPLevel level,
            string sOperationCode,
            string[] sAttributes,
            string sAxulliary,
            string guid,
            string type,
            bool isCached
            )
        {
            string[] sAuxilliary = new string[] { sAxulliary };

            return TraverseFarmbyTypeGuid(level, sOperationCode, sAttributes, sAuxilliary, guid, type, isCached);
        }
         
        /// <summary>
        /// Sets Operation from the caller before delegating, so initialization can read its flags.
        /// </summary>
        public DataTable TraverseFarmbyTypeGuid(
            SPLevel level, 
            OperationBase opBase,
            string sOperationCode,
            string[] sAttributes,
            string sAxulliary,
            string guid,
            string type,
            bool isCached = false
            )
        {
            string[] sAuxilliary = new string[] { sAxulliary };
            Operation = opBase;
            return TraverseFarmbyTypeGuid(level, sOperationCode, sAttributes, sAuxilliary, guid, type, isCached);
        }

        /// <summary>
        /// Main entry point of a traversal. After initialization it takes one of three routes,
        /// chosen by Operation.ProcessFarmOperation and the type: SITE and deeper types traversed
        /// live open each site collection and call TraverseSiteCollection; cached runs read
        /// GetCachedReport; otherwise TraverseFarm walks the farm or a web application. A partial
        /// parallel job returns its raw table at once. The parent run logs timings, post-processes
        /// the data and clears the task's parallel cache entries.
        /// </summary>
        public DataTable TraverseFarmbyTypeGuid(
            SPLevel level, 
            string sOperationCode,
            string[] sAttributes,
            string[] sAuxilliary,
            string guid, // can be site guid, web guid, etc. Depending on the value of <type>
            string type,
            bool isCached = false) 
        {
            DataRow workRow;
            DataTable dt;

            totalSecondsPermissions = 0;
            totalSecondsInFillWeb = 0;
            totalSecondsBeforeFillWeb = 0;
            totalSecondsAfterFillWeb = 0;

            // Node types whose SITEGUID names the site collection to open; for other types the
            // guid is used as passed.
            var types = new List<string>() { "SITE", "WEB", "LIST", "LIB", "LISTITEM", "GROUP", "USER" };

            // A false result means a non-FARM type came without a guid, or a partial job was
            // already cancelled. The table is then returned as created and may be null.
            if (!InitializeTraverseByTypeGuid(level, sOperationCode, sAttributes, sAuxilliary, guid, ref type, ref isCached, out dt, out workRow))
            {
                return dt;
            }

            // The first row stays detached; it reaches the table only through a renewal or through
            // AttachLastRow at the end.
            if (dt != null)
            {
                workRow = dt.NewRow();
                InitializeDiscoveryTaskId(workRow);
            }

            this.sAttributes = sAttributes;
            this.sAuxilliary = sAuxilliary;

            try
            {
                if (SPAccessCore.SPAccessC.isHosted && !isAction && !isDiscovery && selection != null && selection.Count > 0)                    
                {
                    // Hosted Environment :: Initialize the FARM/WAP into SITE to have it support in the consolidated reports.
                    if (type == "FARM" || type == "WAP")
                    {
                        guid = selection.First().SITEGUID.ToString();
                        type = "SITE";
                    }
                }

                // The operation can return false to skip the whole traversal, leaving the empty
                // table.
                if (Operation.ProcessFarmOperation(dt, type, guid))
                {
                    // SPLevel is ordered so that SITE and deeper types compare greater or equal.
                    // Those are walked live unless cached data was requested and the operation
                    // does not insist on live site-collection processing.
                    if ((SPLevel)Enum.Parse(typeof(SPLevel), type) >= SPLevel.SITE
                        && (Operation.AlwaysProcessSiteCollectionLive || !isCached))
                    {
                        var distinctType = new List<string>();
                        var processNodes = new List<PTTreeNode>();

                        // A selection containing list items is reduced to one node per distinct
                        // site collection, so each site collection is walked once and
                        // IsObjectIncluded picks out the items. Otherwise each selected node is
                        // walked on its own.
                        if (selection.Any())
                        {
                            distinctType = selection.Cast<PTTreeNode>().Select(node => node.type).Distinct().ToList();
                            if (distinctType.Contains("LISTITEM"))
                            {
                                foreach (var selectGuid in selection.Cast<PTTreeNode>().Select(node => node.SITEGUID.ToString()).Distinct().ToList())
                                {
                                    processNodes.Add(GetSiteCollectionNode(selectGuid));
                                }
                            }
                            else
                            {
                                foreach (var node in selection)
                                {
                                    processNodes.Add(node);
                                }
                            }
                        }
                        else
                        {
                            // With no selection, the guid itself is taken as a site collection id.
                            processNodes.Add(GetSiteCollectionNode(guid));
                        }

                        if (processNodes.Count > 0)
                        {
                            foreach (var ptTreeNodeObj in processNodes)
                            {
                                if (types.Contains(ptTreeNodeObj.type))
                                {
                                    guid = ptTreeNodeObj.SITEGUID.ToString();
                                }

                                xcSecurity.RunWithElevatedPrivileges(() =>
                                    {
                                        using (IxcCPSite iSite = GetSiteCol(new Guid(guid), CPZone))
                                        {
                                            // The personal-visibility filter can exclude the whole
                                            // web application; this node is then skipped.
                                            if (ApplyProfilePropertiesFilter(iSite)) return;

                                            isCachedR = false;

                                            PopulateFarmColumns(workRow, iSite);
                                            PopulateWAPColumns(workRow, iSite);

                                            if (Operation.ProcessWebApplicationOperation(iSite, ref workRow, level))
                                            {
                                                bool blnContinue = false;

                                                // For a WEB-rooted run without a web guid from the
                                                // auxiliary values, the start web becomes the root
                                                // web when nothing is selected, or the node's own
                                                // web otherwise.
                                                if (type == "WEB" && string.IsNullOrEmpty(sWebGuid))
                                                {
                                                    if (selection == null || selection.Count == 0)
                                                    {
                                                        sWebGuid = iSite.RootWeb.ID.ToString();
                                                    }
                                                    else
                                                    {
                                                        sWebGuid = ptTreeNodeObj.WEBGUID.ToString();
                                                    }
                                                }

                                                // For reports, children are included when the
                                                // selection is null, or when the type is not WEB and
                                                // either the selection is empty or the node's Rank()
                                                // is at most 3. A list-item selection then turns
                                                // this off again, so only selected items are
                                                // visited.
                                                if (!isAction)
                                                {
                                                    if (selection == null || (selection.Count == 0 || ptTreeNodeObj.Rank() <= 3) && type != "WEB")
                                                    {
                                                        blnIncludeChildren = true;
                                                    }
                                                }

                                                if (!isAction && selection != null && selection.Count > 0 && distinctType.Contains("LISTITEM"))
                                                {
                                                    blnIncludeChildren = false;
                                                }

                                                // Site collections whose lock is NoAccess are not
                                                // walked.
                                                if (iSite.GetLock() != CPLock.NoAccess)
                                                {
                                                    TraverseSiteCollection(ref workRow, ref blnContinue, iSite, level);
                                                }
                                            }
                                        }
                                    }
                                    );
                            }
                        }
                    }
                    else if (isCached)
                    {
                        // A cached FARM report is looked up by this farm's id.
                        if (type == "FARM")
                            guid = FarmId.ToString();

                        xcSecurity.RunWithElevatedPrivileges(() =>
                                    {
                                        dt = GetCachedReport(guid, type);
                                    }
                        );
                    }
                    else
                    {
                        // TraverseFarm returns false when the farm is excluded or the run was
                        // cancelled. Null is returned so callers can tell that apart from an empty
                        // table.
                        if(!TraverseFarm(ref workRow, dt, guid, type, isCached, level))
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ProcessException rethrows when IsAbort() is true. Otherwise it records the
                // failure, and the rows gathered so far are still returned.
                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("TraverseFarmbyTypeGuid : {0} , Type: {1}, Exception: {2}", guid, type, ex.Message), TraverseTimingSwitch);
                ProcessException(ex, string.Empty);
            }
            finally
            {
                // In a partial job the pending row is attached and the DataSet copied to the cache
                // for the parent to merge. DisposeDisposables then clears dsEncloser's tables, so
                // the cache copy has to be made first; its own AttachLastRow call does nothing for
                // a row already added.
                if (IsWithinParallelProcess && populateRows && workRow != null)
                {
                    AttachLastRow(workRow);
                    StoreDSInCache();
                }
                // Disposing objects
                DisposeDisposables(workRow);
            }
            
            // Partial jobs stop here; timing logs, post-processing and cache cleanup belong to the
            // parent run.
            if (IsWithinParallelProcess) return dt;

            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Traverse.TraverseFarmbyTypeGuid-END, operation: {0}, type: {1}, guid: {2}, isCached: {3} ", sOperationCode, type, guid, isCachedR), TraverseTimingSwitch);

            // This is for timing 
            LoggingUtil.WriteEndTime(ref startExecution, TraceLevel.Verbose, "TraverseFarmbyTypeGuid", TraverseDetailsSwitch);

            // This is for timing 
            LoggingUtil.WriteTrace(TraceLevel.Warning, "*******************      WebSiteTotals     **********************", TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds for permissions processing = " + totalSecondsPermissions, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds in fillWeb in UpdateDiscoveryTables = " + totalSecondsInUpdateDB, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total total seconds updating USERRIGHTS_Mirror = " + totalSecondsForUserrights, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds in  DiscoveryOperation fillWeb = " + totalSecondsInDopFillWeb, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds processing permissions of ADGroup membership = " + totalSecondsForADGroupMembers, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds in fillWeb = " + totalSecondsInFillWeb, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "*******************  SiteCollectionTotals  **********************", TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds in TraverseSiteCollection before " + totalSecondsBeforeFillWeb, TraverseTimingSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Warning, "Total seconds in TraverseSiteCollection after " + totalSecondsAfterFillWeb, TraverseTimingSwitch);

            // runPostProcessReportData lets callers take the raw rows; PostProcessAction below
            // runs in every case.
            if (runPostProcessReportData)
            {
                // We don't want generic operations from done on the hosted client. We need all data and then process.
                if (!SPAccessCore.SPAccessC.isHosted || !SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
                {
                    Operation.PostProcessReportData(ref dt);
                }
            }

            // Postprocessing of the selected operation. 
            Operation.PostProcessAction(sOperationCode, sAttributes, sAuxilliary, guid, type, isCached, ref dt);

            // Evicts every cache entry this task created through GetParallelCacheKey. Partial jobs
            // have already returned, so only the parent run gets here.
            RemoveParallelCache4Task();

            return dt;
        }

        /// <summary>
        /// Builds a SITE-type node for a site collection id by opening the site with elevated
        /// privileges, filling farm, web application and site guids so the node matches the checks
        /// that user-selected site nodes go through.
        /// </summary>
        private PTTreeNode GetSiteCollectionNode(string siteguid)
        {
            PTTreeNode node = new PTTreeNode();

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (IxcCPSite iSite = GetSiteCol(new Guid(siteguid), CPZone))
                {
                    node = new PTTreeNode(-1, iSite.ID, "SITE", iSite.RootWeb.Title, iSite.Url, 0);
                    node.FARMGUID = SPAccessC.GetFarmId();
                    node.FARMNAME = SPAccessC.GetFarmName();
                    node.WAPGUID = iSite.WebApplication.Id;
                    node.SITEGUID = iSite.ID;
                }
            }
            );
            return node;
        }

        /// <summary>
        /// Caches a copy of dsEncloser under ParallelDataSet + job task id + lower-cased guid of
        /// the first selected node, for the CacheReportFor lifetime. ConsolidateParallelData in the
        /// parent reads the same key with the site or web id, so a partial job's first node must be
        /// that object.
        /// </summary>
        private void StoreDSInCache()
        {
            int maxAge = CoreCommon.CacheReportFor();
            if (IsWithinParallelProcess && selection != null && selection.Count > 0)
            {
                xcCache.StoreCacheObject(dsEncloser.Copy(), "ParallelDataSet" + job.TaskID + selection[0].guid.ToString().ToLower(), maxAge);
            }
        }

        /// <summary>
        /// Initializes the traverse by type guid.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="sOperationCode">The s operation code.</param>
        /// <param name="sAttributes">The s attributes.</param>
        /// <param name="sAxulliary">The s axulliary.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="type">The type.</param>
        /// <param name="isCached">if set to <c>true</c> [is cached].</param>
        /// <param name="dt">The dt.</param>
        /// <param name="workRow">The work row.</param>
        /// <returns></returns>        
        protected bool InitializeTraverseByTypeGuid(
            SPLevel level,
            string sOperationCode,
            string[] sAttributes,
            string[] sAxulliary,
            string guid,
            ref string type,
            ref bool isCached,
            out DataTable dt,
            out DataRow workRow)
        {
            // Multi-farm recognition of Farm membership 
            FarmId = SPAccessC.GetCPFarm().Id;

            // Start time for the end-of-run timing trace.
            startExecution = System.DateTime.Now;

            // Reports and actions let OpFactory prepare the Operation for this code. Operation is
            // read right below, so discovery callers must have assigned it already.
            if (!isDiscovery)
            {
                OpFactory.InitializeTraverseOperation(sOperationCode, this);
            }

            // Cached data is used only when requested, allowed by the operation, and the start
            // type is not WEB (WEBPARTS operations excepted). InitializeTraverse clears it again
            // for comprehensive rights reports.
            isCachedR = !Operation.AlwaysProcessSiteCollectionLive && 
                         isCached &&
                         (type != "WEB" || sOperationCode.StartsWith("WEBPARTS"));

            // A partial job finds its own job contract cached under JobInProcess + task id + first
            // node guid. Client OM runs, and parallel runs that found nothing there, fall back to
            // the key with the task id alone.
            if (IsParallelProcessing && selection != null && selection.Count > 0 && taskID != null)
            {
                job = (xcJobDataContract)xcCache.getStoredCacheObject("JobInProcess" + taskID + selection[0].guid.ToString(), true);
            }

            if (SPAccessCore.SPAccessC.isClientOM || (IsParallelProcessing && job == null))
            {
                if (taskID != null)
                {
                    job = (xcJobDataContract)xcCache.getStoredCacheObject("JobInProcess" + taskID, false);
                }
            }

            // Returns null for cached reports and when no attributes are given; for discovery it
            // is the xcTopHierarchy table.
            dt = InitializeTraverse(sOperationCode, sAttributes, sAxulliary, Operation);

            // Comprehensive rights reports are always walked live.
            if (isComprehensiveRightsReport)
            {
                isCached = false;
            }

            workRow = null;

            sRootType = type;

            currLevel = level;


            // An empty type means the whole farm. Any other type needs a guid, otherwise traversal
            // is abandoned.
            if (string.IsNullOrEmpty(type))
            {
                type = "FARM";
            }
            else
            {
                if (type != "FARM" && string.IsNullOrEmpty(guid))
                {
                    return false;
                }
            }

            if (!IsWithinParallelProcess)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Traverse.TraverseFarmbyTypeGuid-START, operation: {0} ,type: {1} ,guid: {2}", sOperationCode, type, guid), TraverseTimingSwitch);
            }

            // A partial job cancelled before it starts does no work.
            if (IsWithinParallelProcess && HasProcessBeenCancelled("", null))
            {
                return false;
            }

            // Initialize variables
            iReportTotalRowCount = 0;

            if (SPAccessCore.SPAccessC.isHosted && !int.TryParse(CoreCommon.getAppSettings("HOSTEDBUNCHSIZE"), out iHostedBunchCount))
            {
                iHostedBunchCount = 20;
            }
            return true;
        }

        /// <summary>
        /// Walks from the farm, or from one web application, downward. For FARM it checks farm
        /// inclusion, takes the first enabled server, fills farm and server columns and walks each
        /// configured web application except central administration; for WAP it uses the
        /// application's default database server. renewRow records per level whether a row was
        /// already filled, so the next object at that level starts a new row. The loop always ends
        /// after the first enabled server.
        /// </summary>
        protected virtual bool TraverseFarm(ref DataRow workRow, DataTable dt, string guid, string type, bool isCached, SPLevel level)
        {
            var blnIncludeChanged = false;
            var blnContinue = true;

            var mySPFarm = SPAccessC.GetFarm();


            if (mySPFarm != null)
            {
                bool[] renewRow = new bool[3]; // Location 0 used to "Farm", 1 - "WAP", 2 - "SiteCollection"
                var servers = new List<SPServer>();
                SPWebApplication spWA = null;

                if (type == "FARM")
                {
                    servers.AddRange(mySPFarm.Servers);
                    IsObjectIncluded(SPAccessC.GetCPFarm(), out blnIncludeChanged, out blnContinue);

                    if (!blnContinue)
                    {
                        DisposeDisposables(workRow);
                        return false;
                    }
                }
                else if (type == "WAP")
                {
                    spWA = (SPWebApplication)mySPFarm.GetObject(new Guid(guid));
                    SPServer spSer = spWA.WebService.DefaultDatabaseInstance.Server;
                    servers.Add(spSer);
                }

                foreach (var spSer in servers)
                {
                    // Disabled servers are passed over; the first enabled one represents the farm.
                    if (!SPAccess.isServerEnabled(spSer)) continue;

                    // The first server fills the row it was given; a later one starts a new
                    // SERVER-level row.
                    if (renewRow[0])
                    {
                        workRow = RenewRow(workRow, SPLevel.SERVER);
                    }
                    else
                    {
                        renewRow[0] = true;
                    }
                    PopulateFarmColumns(workRow, mySPFarm, spSer);

                    // A SERVER-level request stops after the server columns.
                    if (level <= SPLevel.SERVER)
                    {
                        break;
                    }

                    // renewRow[1] and [2] are reset so the first web application and site
                    // collection fill the current row.
                    if (type == "FARM")
                    {
                        renewRow[1] = false;
                        renewRow[2] = false;
                        foreach (SPWebApplication spWAx in SPWebService.ContentService.WebApplications)
                        {
                            if (spWAx.IsAdministrationWebApplication || !SPAccessC.IsWebAppConfigured(spWAx))
                            {
                                continue;
                            }

                            // TraverseWAP returns false only when the run was cancelled, which
                            // ends the whole farm traversal.
                            if (!TraverseWAP(ref workRow, renewRow, spWAx, level))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // For a single web application the return value is not needed, since there
                        // is nothing further to stop.
                        TraverseWAP(ref workRow, renewRow, spWA, level);
                    }

                    // The farm node's child inclusion ends with the farm's subtree.
                    if (blnIncludeChanged)
                    {
                        blnIncludeChildren = false;
                    }
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles one web application. It continues when the application is selected or lies on
        /// the path to a selected object, writes progress (which doubles as the cancellation
        /// check), applies the visibility filter and fills WAP columns. Below WAP level it collects
        /// the site collections to visit and walks them inline, or turns them into partial jobs
        /// when more than one qualifies for parallel processing. It returns false only on
        /// cancellation.
        /// </summary>
        public bool TraverseWAP(ref DataRow workRow, bool[] renewRow, SPWebApplication spWA, SPLevel level)
        {
            // Progress is written only when there is a task id and progress writing is allowed.
            var blnAllowWriteProgress = !string.IsNullOrEmpty(taskID) && (AllowWriteProgress);

            bool blnIncludeChanged;
            bool blnContinueProcessing;
            // blnContinueProcessing is also true when a selected object lies inside this web
            // application, so it is visited even though not selected itself.
            if (IsObjectIncluded(SPAccessC.GetCPWap(spWA), out blnIncludeChanged, out blnContinueProcessing)
                || blnContinueProcessing)
            {
                // The progress monitor refusing the status update is taken as a cancellation
                // request.
                if (processCancelled || blnAllowWriteProgress && !progressMonitor.SetStatus(taskID, xcAdminResources.Processing1 + " - " + ReportsCommon.GetWAPName(spWA)))
                {
                    DisposeDisposables(workRow);
                    return false;
                }


                // Apply Personal Visbility Policy
                if (ApplyProfilePropertiesFilter(spWA))
                {
                    if (blnIncludeChanged)
                    {
                        blnIncludeChildren = false;
                    }

                    return true;
                }

                // The first site collection of each web application reuses the WAP row rather than
                // renewing it.
                renewRow[2] = false;
                string sWAName = ReportsCommon.GetWAPName(spWA);
                if (renewRow[1])
                {
                    workRow = RenewRow(workRow, SPLevel.WAP);
                }
                else
                {
                    renewRow[1] = true;
                }
           
                //Add WAP columns
                PopulateWAPColumns(workRow, spWA, sWAName);
                Operation.ProcessWebApplicationOperation(spWA, ref workRow, level);

                // Site collections are walked with subRow, which is copied back after the elevated
                // block, because C# does not allow a ref parameter to be used inside an anonymous
                // method.
                var subRow = workRow;

                // A table without an ISADMIN column has no security to check, so every site
                // collection qualifies.
                bool isSecurityNotChecked = workRow.Table.Columns["ISADMIN"] == null;

                if ((int)level > (int)SPLevel.WAP)
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        // For localized discovery - and not the default global discovery 
                        if (!isDiscovery)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Operation: {0} ; Traversing WAP: {1} ; GUID: {2}", sGOperationCode, sWAName, spWA.Id.ToString()), TraverseTimingSwitch);
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Traversing WAP : {0} ; GUID: {1} ", sWAName, spWA.Id.ToString()), LoggingUtil.GeneralTraceSwitch);
                        }

                        var SCollections = new List<IxcCPSite>();

                        // With a selection and no included children (reports, actions or partial
                        // discovery), only the selected site collections are opened. Those that
                        // IsObjectIncluded neither includes nor passes through are disposed at
                        // once.
                        if ((!isDiscovery || isPartialDiscovery) && !blnIncludeChildren && selection.Count > 0)
                        {
                            foreach (var iSite in GetSites4Processing(spWA))
                            {
                                bool blnSiteIncludeChanged;
                                bool blnSiteContinueProcessing;
                                if (IsObjectIncluded(iSite, out blnSiteIncludeChanged, out blnSiteContinueProcessing) | blnSiteContinueProcessing)
                                {
                                    SCollections.Add(iSite);
                                }
                                else
                                {
                                    iSite.Dispose();
                                }

                                // Reset after each check so that one site collection's AllChildren
                                // node does not carry over to the next.
                                blnIncludeChildren = false;
                            }
                        }
                        else
                        {
                            foreach (SPSite site in spWA.Sites)
                            {
                                SCollections.Add(new CPSite(site));
                            }
                        }

                        // Site-level reports skip the per-site admin check below.
                        var definedLevelReport = Operation.SiteLevelReport;

                        var jSCs = new List<xcJobDataContract>();
                        // Partial jobs are used only when more than one site collection is to be
                        // visited.
                        var useParallel = IsParallelProcessing && SCollections.Count() > 1;

                        foreach (IxcCPSite iSite in SCollections)
                        {
                            // In parallel mode the site collection only becomes a job here.
                            // Otherwise, outside discovery, it is walked only while the row limit
                            // is not reached and the user may see it: no security column, a
                            // site-level report, site collection administrator, action or report
                            // security override, business administrator, or farm administrator
                            // when SUPERADMIN is TRUE and the report is not site-level.
                            if (useParallel)
                            {
                                AddJob4WCF(jSCs, iSite.RootWeb, level, false);
                            }
                            else
                                if (isDiscovery ||
                                     (
                                       !TooManyRows &&
                                       (
                                           isSecurityNotChecked || definedLevelReport || (Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(iSite.RootWeb, sCurrentUser)) ||
                                           (
                                               isAction && (oUser.isActionSecurityOverride || oUser.isASOverrideWithPermChecked) ||
                                               (
                                                   (!isAction && (oUser.isReportSecurityOverride || oUser.isRSOverrideWithPermChecked)) ||
                                                   (oUser.isUserBusinessAdministrator || (oUser.isUserFarmAdministrator && CoreCommon.getAppSettings("SUPERADMIN").ToUpper() == "TRUE" && !definedLevelReport))
                                                )
                                           )
                                         )
                                       )
                                    )
                            {
                                // The site is reopened in the working zone for this run, and that
                                // copy is what gets walked.
                                using (IxcCPSite spSite = Common.GetSPSite(iSite, SPAccessCore.SPAccessC.GetWorkingZone(isDiscovery)))
                                {
                                    if (iSite.GetLock() != CPLock.NoAccess)
                                    {
                                        TraverseSiteCollection(ref subRow, ref renewRow[2], spSite, level);
                                    }
                                }
                            }

                            // The collected wrapper is disposed in both branches; only its
                            // reopened copy was walked.
                            iSite.Dispose();

                            if (processCancelled)
                            {
                                break;
                            }
                        }

                        // Jobs run at most MaxParallelProcs at a time. Each runs a separate
                        // partial traversal that caches its DataSet; after all finish, report rows
                        // are merged back per site collection and discovery finalizes the web
                        // application.
                        if (!processCancelled && jSCs.Count > 0)
                        {
                            Parallel.ForEach(
                                jSCs,
                                new ParallelOptions { MaxDegreeOfParallelism = MaxParallelProcs },
                                jobSC =>
                                {
                                    ProcessDataInWCF(jobSC, level, false);
                                });

                            if (populateRows && !isDiscovery)
                            {
                                foreach (IxcCPSite iSite in SCollections)
                                {
                                    ConsolidateParallelData(iSite.ID, iSite.Url, iSite);
                                }
                            }

                            var doi = Operation as DiscoveryOperation;
                            if (doi != null)
                            {
                                doi.FinalizeDiscoveryForParallelWAP();
                            }
                        }

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Operation:{0} , Finished  Traversing WAP {1}", sGOperationCode, sWAName), TraverseTimingSwitch);
                    });

                }

                // Rows renewed inside the elevated block become the caller's current row.
                workRow = subRow;

                // Child inclusion turned on by this web application's own node ends with its
                // subtree.
                if (blnIncludeChanged)
                {
                    blnIncludeChildren = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Wrappers other than CPSite (client OM) are never filtered.
        /// </summary>
        protected virtual bool ApplyProfilePropertiesFilter(IxcCPSite iSite)
        {
            var cpSite = iSite as CPSite;
            if (cpSite == null) return false;

            return ApplyProfilePropertiesFilter(cpSite.GetSPSite().WebApplication);            
        }

        /// <summary>
        /// Apply Personal Visibility.
        /// </summary>
        /// <param name="spWap">The sp web application.</param>
        /// <returns></returns>
        protected virtual bool ApplyProfilePropertiesFilter(SPWebApplication spWap)
        {
            // A null usersHolder turns the filter off. lstAux is refilled from usersHolder before
            // the operation filters it; the web application is skipped when the operation applies
            // its filter and no users are left, or when reassignment users were marked invalid.
            if (usersHolder == null)
                return false;

            if (lstAux != null)
            {
                lstAux.Clear();
            }

            if (usersHolder.Count > 0)
            {
                lstAux.AddRange(usersHolder);
            }

            if (Operation.ApplyProfilePropertiesFilter(spWap))
            {
                if (lstAux == null || lstAux.Count == 0 || bReassignUsersInvalid)
                {
                    return true;
                }                
            }

            return false;
        }
        
        /// <summary>
        /// Handles one site collection: cancellation and inclusion checks, row setup, activity
        /// database connections, the operation's site-collection hooks, then FillWeb on the root
        /// web, which recurses into subwebs, followed by storage and activity columns. Errors go to
        /// ProcessException; MAIN and CHANGELOG are closed in every case, and the time before and
        /// after FillWeb is added to the running totals.
        /// </summary>
        public void TraverseSiteCollection(ref DataRow workRow, ref bool renewRow, IxcCPSite iSite, SPLevel level)
        {
            var tmStart = System.DateTime.Now;

            var startWebProcessing = DateTime.Now;

            DateTime FillWebBeforeStart = DateTime.MinValue;
            DateTime FillWebBeforeEnd = DateTime.MinValue;
            DateTime FillWebAfterEnd = DateTime.MinValue;

            var blnIncludeChanged = false;
            var blnContinue = false;

            // Writes progress with the site URL; a refused update cancels the run.
            if (HasProcessBeenCancelled(xcAdminResources.Processing1 + " - " + iSite.Url, iSite))
            {
                return;
            }

            // Must be set before any site-level cached property is used, because the site id is
            // part of their cache keys.
            CurrentSiteId = iSite.ID;

            var sPSite = iSite as CPSite;
            if (sPSite != null)
                trvCurrentSite = sPSite.GetSPSite();

            // Under client OM the job contract records the site being processed.
            if (SPAccessCore.SPAccessC.isClientOM && job != null)
            {
                job.SiteId = CurrentSiteId;
            }

            // True outside a partial job, or when the partial job covers a whole site collection.
            // A job for a single web must not reset, flush or publish the site-level counters.
            bool blnJobType = NotAWebParallelJob();
            if (blnJobType)
            {
                if (Operation.ProcessStorage || Operation.ProcessActivity)
                {
                    ListCount = 0;
                    FileCount = 0;
                    SitesCount = 0;
                    Hits = 0;
                }
            }

            // Not included but continuing means a selected object lies deeper inside this site
            // collection.
            bool blnIncluded = IsObjectIncluded(iSite, out blnIncludeChanged, out blnContinue);
            if (!blnIncluded && !blnContinue)
            {
                return;
            }

            blnProcessSitesHierarchy = ProcessSitesHierarchically(iSite.ID);

            try
            {
                // Cached per site collection and read by PopulateWebColumns and list security
                // checks of all its webs.
                isUserSCAdmin = Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(iSite.RootWeb, sCurrentUser);

                CPLock SLock;
                string SName;
                string displayName = Common.GetSiteCollectionNameAndLock(iSite, out SLock, out SName, false);

                if (blnIncluded || blnJobType)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info,
                        string.Format("Operation:{0} ; Traversing Site Collection {1} - {2} ; GUID: {3}", sGOperationCode, displayName,
                                      iSite.Url, iSite.ID.ToString()), TraverseTimingSwitch);
                }

                // Update work flags
                AbortDiscoveryOnError = DiscoveryOperation.AbortDiscovery();

                ProtoActions.AdminReconnectAsNeeded(dbman, DISCOVERYCONN);

                // Discovery takes every site collection. Actions need the lock below AddOnlyAll,
                // reports below ReadOnly, and AUDITLOG reports also below AddOnlyAll.
                if (isDiscovery ||
                     (isAction && SLock < CPLock.AddOnlyAll || !isAction && SLock < CPLock.ReadOnly && (sGOperationCode != "AUDITLOG" || SLock < CPLock.AddOnlyAll))
                    )
                {
                    // With the permission-checked report override, the user must at least have
                    // ViewPages on the root web.
                    if (oUser.isRSOverrideWithPermChecked && !SPAccess.DoesUserHavePermissions(iSite.RootWeb, sCurrentUser, SPBasePermissions.ViewPages))
                    {
                        return;
                    }

                    // The first site collection fills the row it was given. Later ones renew it,
                    // which adds the filled row to the table and starts a copy carrying the
                    // enclosing columns.
                    if (renewRow)
                    {
                        workRow = RenewRow(workRow, SPLevel.SITE);
                    }
                    else
                    {
                        renewRow = true;
                    }

                    PopulateSCColumns(iSite, workRow, level, ref displayName);

                    if (blnIncluded || Operation.PreProcessOnSiteCollection)
                    {
                        if (isAction)
                        {
                            // When the action's site-collection hook reports that it handled
                            // everything, the webs are not walked.
                            if (Operation.ProcessSiteCollectionAction(iSite, blnIncludeChanged))
                            {
                                if (blnIncludeChanged)
                                {
                                    blnIncludeChildren = false;
                                }

                                return;
                            }
                        }
                    }
               
                    // Activity must be calculated before the storage since 
                    // the storage reset the isANLAvailable indicator 
                    // Servers where ANL isn't installed, the below activity methods should be skipped... 

                    var isANLAvailable = false;
                    // Activity connections are set up only outside client OM, and in discovery
                    // only outside partial jobs. MAIN is opened on the chosen connection, and on
                    // SPV14 and later also LOGDB when it is a logging connection. A separate
                    // logging database on SPV14 and later is opened as LOGDB; isLoggingConnection
                    // then becomes true on SPV15 and later, and on SPV14 except for the three
                    // activity report operations outside discovery.
                    if (Operation.ProcessActivity && !SPAccessCore.SPAccessC.isClientOM)
                    {
                        if (!isDiscovery || !IsWithinParallelProcess)
                        {
                            Operation.ProcessAuxilliary(sAuxilliary);

                            var loggingConnectionString = SPAccess.GetSSPConnectionString(trvCurrentSite, true, out isLoggingConnection);

                            // For Activity based reports - we need to test for the main connection
                            var useLoggingForActivity = Operation.CheckForLogging(loggingConnectionString);
                            // The operation sees the logging connection string first and decides
                            // whether activity should come from the logging database.
                            var connectionString =
                                SPAccess.GetSSPConnectionString(trvCurrentSite, useLoggingForActivity, out isLoggingConnection);

                            if (!String.IsNullOrEmpty(connectionString))
                            {
                                if (isLoggingConnection && VersionCompatible.VersionNumber >= SPVersion.SPV14)
                                {
                                    dbman.OpenConnection("LOGDB", connectionString);
                                    dbman.OpenConnection("MAIN", connectionString);
                                }
                                else
                                {
                                    dbman.OpenConnection("MAIN", connectionString);
                                }

                                if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !isLoggingConnection && !string.IsNullOrEmpty(loggingConnectionString))
                                {
                                    if (string.Compare(loggingConnectionString, connectionString, StringComparison.InvariantCultureIgnoreCase) != 0)
                                    {
                                        dbman.CloseConnectionIfExists("LOGDB");
                                    }
                                    dbman.OpenConnection("LOGDB", loggingConnectionString);
                                    if (VersionCompatible.VersionNumber >= SPVersion.SPV15)
                                    {
                                        isLoggingConnection = true;
                                    }
                                    else
                                    {
                                        bool IsActivityReport = (Operation is ActivityByUserOperation || Operation is SiteActivityDtlOperation || Operation is SiteActivityOperation);

                                        if (isDiscovery || !IsActivityReport)
                                        {
                                            isLoggingConnection = true;
                                        }
                                    }
                                }

                                isANLAvailable = true;

                                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("DB  Activites DB use Logging : {0}", loggingConnectionString), TraverseTimingSwitch);
                            }

                            // Reset for each site collection before the version checks below
                            // choose the code.
                            typeOfUsage = "0";
                            if (VersionCompatible.VersionNumber == SPVersion.SPV12 & isANLAvailable)
                            {
                                typeOfUsage = "1";
                            }

                            if (VersionCompatible.VersionNumber == SPVersion.SPV14)
                            {
                                if (SPAccess.isMossInstalled())
                                {
                                    typeOfUsage = "2";
                                }
                                else
                                {
                                    typeOfUsage = "1";
                                }
                            }
                        }
                    }

                    // True means the operation produced its result for the whole site collection,
                    // so the webs are skipped.
                    if (Operation.ProcessSiteCollectionReport(iSite, ref workRow, level))
                    {
                        if (blnIncludeChanged)
                        {
                            blnIncludeChildren = false;
                        }

                        return;
                    }

                    // Temporarily override the form digest requirement for the web app.
                    var bDigestNeeded = false;
                    // Form digest validation is switched off only around FillWeb and restored
                    // right after, even when FillWeb fails.
                    if (Operation.ChangeWebApplicationFormDigestSettings && !SPAccessCore.SPAccessC.isOnline)
                    {
                        // Returns whether digest validation was on, so RestoreWAPDigest can put
                        // back the original setting.
                        bDigestNeeded = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(trvCurrentSite);
                    }

                    var blnAddSites = false;
                    FillWebBeforeStart = DateTime.Now;
                    try
                    {
                        // The root web is depth 1. FillWeb recurses into subwebs and may renew
                        // workRow many times.
                        FillWeb(ref workRow, iSite.RootWeb, level, 1, ref blnAddSites, ref blnContinue);
                        FillWebBeforeEnd = DateTime.Now;
                    }
                    finally
                    {
                        // Restore the web application's form digest requirement.
                        if (Operation.ChangeWebApplicationFormDigestSettings && !SPAccessCore.SPAccessC.isOnline)
                        {
                            Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(trvCurrentSite, bDigestNeeded);
                        }
                    }

                    // Kept so discovery can return to the hierarchy row after storage columns were
                    // written into the xcSiteInfo row.
                    var oldWorkRow = workRow;

                    if (Operation.ProcessStorage)
                    {
                        workRow = PopulateStorageColumns(workRow, iSite, oldWorkRow);
                    }

                    // Activity columns are filled only on premises.
                    if (Operation.ProcessActivity && !SPAccessCore.SPAccessC.isOnline)
                    {
                        workRow = PopulateActivityColumns(workRow, renewRow, trvCurrentSite, isANLAvailable, isLoggingConnection);
                    }

                    if (isDiscovery)
                    {
                        workRow = oldWorkRow;

                        if (!SPAccessCore.SPAccessC.isOnline)
                        {
                            try
                            {
                                // A failure here is recorded but does not end the site collection.
                                DiscoveryOperation.DeleteAuditLog(trvCurrentSite, this);
                            }
                            catch (Exception ex)
                            {
                                ProcessException(ex, string.Format("Operation: {0}, Error Traversing Site Collection  - {1}", sGOperationCode, iSite.Url));
                            }
                        }
                    }

                    // Discovery flushes its tables once per site collection, except inside a job
                    // that covers a single web.
                    if (isDiscovery && blnJobType)
                    {
                        ((DiscoveryOperation)Operation).UpdateDiscoveryTables(false);
                    }

                    // In a parallel parent run the counters are set to -1. The next reset to 0
                    // then removes their cache entries instead of storing them (see SetCounter),
                    // so the next site collection starts clean.
                    if (IsParallelProcessing && blnJobType)
                    {
                        if (Operation.ProcessStorage || Operation.ProcessActivity)
                        {
                            ListCount = -1;
                            FileCount = -1;
                            SitesCount = -1;
                            Hits = -1;
                        }
                    }

                    if (blnIncluded || blnJobType)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Operation: {0} , Finished Traversing Site Collection {1} - {2}", sGOperationCode, displayName, iSite.ServerRelativeUrl), TraverseTimingSwitch);
                    }

                    LoggingUtil.WriteEndTime(ref tmStart, TraceLevel.Verbose, "TraverseSiteCollection", TraverseDetailsSwitch);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, string.Format("Operation:{0} , Error Traversing Site Collection  - {1}", sGOperationCode, iSite.Url));
            }
            finally
            {
                // Child inclusion turned on by this site collection's own node ends here. Full
                // discovery checks its time budget after each site collection.
                if (blnIncludeChanged)
                {
                    blnIncludeChildren = false;
                }

                if (isDiscovery && !isPartialDiscovery)
                {
                    // Checks for Iteration 1 expiration
                    ((DiscoveryOperation)Operation).isDiscoveryTimeExpired();
                }

                dbman.CloseConnectionIfExists("MAIN");
                dbman.CloseConnectionIfExists("CHANGELOG");
            }

            FillWebAfterEnd = System.DateTime.Now;

            // Only site collections that reached FillWeb add to the before-FillWeb total.
            if (FillWebBeforeStart != DateTime.MinValue)
            {
                var FillWebBeforeSeconds = FillWebBeforeStart.Subtract(startWebProcessing).TotalSeconds;
                totalSecondsBeforeFillWeb = totalSecondsBeforeFillWeb + (decimal)FillWebBeforeSeconds;
                LoggingUtil.WriteTrace(TraceLevel.Info, "PERF_DATA," + iSite.RootWeb.Title + ", took this many seconds before FillWeb " + FillWebBeforeSeconds, TraverseTimingSwitch);
            }

            if (FillWebAfterEnd != DateTime.MinValue && FillWebBeforeEnd != DateTime.MinValue)
            {
                var FillWebAfterSeconds = FillWebAfterEnd.Subtract(FillWebBeforeEnd).TotalSeconds;
                totalSecondsAfterFillWeb = totalSecondsAfterFillWeb + (decimal)FillWebAfterSeconds;
                LoggingUtil.WriteTrace(TraceLevel.Info, "PERF_DATA," + iSite.RootWeb.Title + ", took this many seconds after FillWeb " + FillWebAfterSeconds, TraverseTimingSwitch);
            }

            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds for site collection (url) " + iSite.RootWeb.Url + " in TraverseSiteCollection before FillWeb " + totalSecondsBeforeFillWeb, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds for site collection (title) " + iSite.RootWeb.Title + "  in TraverseSiteCollection after FillWeb " + totalSecondsAfterFillWeb, TraverseDetailsSwitch);
        }

        /// <summary>
        /// selection[0] is the node the partial job was created for; AddJob4WCF gives
        /// site-collection jobs a SITE node.
        /// </summary>
        private bool NotAWebParallelJob()
        {
            return (!IsWithinParallelProcess || selection[0].type == "SITE");
        }

        /// <summary>
        /// Once true, stays true for the instance. It becomes true when the discovery time limit
        /// has expired, or when the progress monitor refuses a status update for the task. For a
        /// cancelled action with a securable object, a single "Operation is Cancelled" task detail
        /// is written.
        /// </summary>
        protected bool HasProcessBeenCancelled(string message, object o)
        {
            if (!processCancelled)
            {
                processCancelled = (isDiscovery && DiscoverySingleton.DiscoveryTimeExpired) ||
                                   (AllowWriteProgress && !string.IsNullOrEmpty(taskID) && !progressMonitor.SetStatus(taskID, message));

                if (processCancelled && isAction && !isDiscovery && !string.IsNullOrEmpty(taskID) && o != null)
                {
                    OperationBase.TaskWriter.WriteTaskDetail(taskID, null, o, "Operation is Cancelled", false, this, null);
                }
            }

            return processCancelled;
        }

        /// <summary>
        /// Prepares the result table. Reports and actions open the task log connection for actions,
        /// parse auxiliary values (adding a returned user list to usersHolder), and create an empty
        /// TraverseSet table with the attribute columns unless data comes from cache. Discovery
        /// reads the sleep setting, sets today's as-of dates and creates the xcTopHierarchy,
        /// WEBPARTS and USERRIGHTS tables, returning the first.
        /// </summary>
        public DataTable InitializeTraverse(string sOperationCode, string[] sAttributes = null, string[] sAuxilliary = null, OperationBase opBase = null)
        {
            DataTable dt = null;

            if (!isDiscovery)
            {
                if (isAction && !string.IsNullOrEmpty(taskID))
                {
                    quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(TASKCONN, dbman);
                }

                if (sAuxilliary != null)
                {
                    var auxValues = ProcessAuxilliary(sOperationCode, sAuxilliary) as List<string>;
                    if (auxValues != null)
                    {
                        lstAux = auxValues;
                        usersHolder.AddRange(lstAux);
                    }
                }

                // Has to come after ProcessAuxilliary, which sets sListGuid from auxiliary value
                // [2].
                isComprehensiveRightsReport = (sOperationCode == "USERRIGHTS" && sListGuid == "@@@@")
                                              || sOperationCode == "BACKUPPERMISSIONS";

                isCachedR = isCachedR && !isComprehensiveRightsReport;

                if (!isCachedR && sAttributes != null)
                {
                    dt = ReportsCommon.createEmptyTable(sAttributes, "TraverseSet");

                    // Registered in dsEncloser only for client OM or parallel runs.
                    AddTabletoDataSet(dt);
                }
            }
            else if (isDiscovery)
            {
                iDiscoverySleep = CoreCommon.GetDiscoverySleep();

                ReportsCommon.ParseInputDates(DateTime.Today.ToString(), ref _asOfDate, ref _asOfDateEnd);
                asOfDate = _asOfDate;
                asOfDateEnd = _asOfDateEnd;

                dt = InitializeDiscoveryTable("xcTopHierarchy");
                InitializeDiscoveryTable("WEBPARTS");
                InitializeDiscoveryTable("USERRIGHTS");
            }
            return dt;
        }

        /// <summary>
        /// Parses all the permissions (for users/user groups/web roles) with all of their specifics
        /// to a flat file accessible by <code>workRow</code>
        /// </summary>
        /// <param name="workRow">A flat file for writing parsed results</param>
        /// <param name="iWeb">An SPWeb to parse for permissions</param>    
        /// <param name="LevelDown">SPLevel reached</param>
        /// <param name="level">current depth of the web being parsed</param>
        /// <param name="blnIncludeChanged">Indicates if any child web was changed</param>
        /// <param name="blnContinue">Indicates whether child webs should be processed</param>
        /// <returns>Returns <code>false</code> if no row was added</returns>
        public bool FillWeb(ref DataRow workRow, IxcCPWeb iWeb, SPLevel LevelDown, int level, ref bool blnIncludeChanged, ref bool blnContinue)
        {
            // Returns true when the web was added to processing. workRow may be renewed many times
            // inside, and the caller continues with the last row.
            var blnAddSite = false;

            DateTime FillWebStart = DateTime.Now;
            DateTime ParseStart = DateTime.MinValue;
            DateTime ParseReached = DateTime.MinValue;
            DateTime UpdateDBWebStart = DateTime.MinValue;
            DateTime UpdateDBWebEnd = DateTime.MinValue;
            DateTime DopFillWebStart = DateTime.MinValue;
            DateTime DopFillWebEnd = DateTime.MinValue;
            List<string> partialUsersHolder = new List<string>();

            blnIncludeChanged = false;
            blnContinue = false;

            // IsObjectIncluded decides whether this web produces a row. The root web always
            // continues to its children.
            blnAddSite = IsObjectIncluded(iWeb, out blnIncludeChanged, out blnContinue);

            IEnumerable<IxcCPWeb> iWebs = null;

            if (iWeb.IsRootWeb)
            {
                blnContinue = true;
                if (!blnProcessSitesHierarchy)
                {
                    // When the site collection is not walked hierarchically, only the selected
                    // webs are collected here (which also fills Lists and Items) and handed to
                    // AddChildSites later.
                    iWebs = GetWebs4Processing(iWeb.ParentSite);
                }
            }

            Microsoft.SharePoint.SPWeb spWeb = null;
            var cpWeb = iWeb as CPWeb;
            if (cpWeb != null)
            {
                trvCurrentWeb = cpWeb.GetWeb();
                spWeb = trvCurrentWeb;
            }

            var doi = Operation as DiscoveryOperation;

            if (isDiscovery)
            {
                // In parallel discovery, a root web that another job already processed adds no
                // row.
                if (ParallelProcessingAllowed && ParallelDiscovery && iWeb.IsRootWeb && doi.WasObjectProcessed(iWeb, true))
                {
                    blnAddSite = false;
                }

                // A web that adds no discovery row clears WEBGUID, and still descends while above
                // the operation's CUTLEVEL.
                if (!blnAddSite)
                {
                    workRow["WEBGUID"] = Guid.Empty;
                    if (level < doi.CUTLEVEL)
                    {
                        blnContinue = true;
                    }
                }
            }

            if (!blnAddSite && !blnContinue)
            {
                return false;
            }
            bool blnIs2Add = false;

            if (blnAddSite)
            {
                var SPWIsBadSite = SPAccess.IsBadSite(iWeb);

                if (!SPWIsBadSite)
                {
                    // For WEB-rooted runs, only the start web, or its descendants when children
                    // are included, are processed.
                    if (
                        (!(sRootType == "WEB") ||
                         iWeb.ID.ToString().ToLower() == sWebGuid.ToLower() ||
                         (sRootType == "WEB" && blnIncludeChildren)
                         )
                        )
                    {
                        ProcessSelectedContent = (isAction || Operation.ProcessSelectedContent) && (Common.GetMember(Lists, iWeb.ID) != null || Common.GetMember(Items, iWeb.ID) != null);
                        bool isWebIncluded = (!ProcessSelectedContent) || IsWebIncluded(iWeb);
                        // Discovery treats every site as accessible; otherwise the current user's
                        // access is checked.
                        bool isSiteAccessible = isDiscovery || Belvovan.Core.Logic.Details.Details1.isSiteAccessible(iWeb, sCurrentUser, !isUserSCAdmin, null, isAction);

                        blnIs2Add = AddWeb2Processing(iWeb, blnAddSite, LevelDown, isSiteAccessible);

                        // Update basic properties
                        PopulateWebColumns(workRow, iWeb, blnIs2Add, isSiteAccessible, level);
                        // Turned on only for webs added to processing by operations that need it,
                        // and turned off again near the end of FillWeb.
                        if (blnIs2Add && Operation.ReqAllowUnsafeUpdates && trvCurrentWeb != null)
                        {
                            trvCurrentWeb.AllowUnsafeUpdates = true;
                        }

                        if (Operation.ProcessStorage)
                        {
                            ListCount = ListCount + iWeb.Lists.Count;
                            SitesCount = SitesCount + 1;
                        }

                        // Sandbox jobs hand the whole web to VersionCompatible.ExecuteTask instead
                        // of the in-process hooks below.
                        if (job == null || !job.IsSandboxJob)
                        {
                            // Site reports run before permissions, except for BACKUPPERMISSIONS,
                            // which runs them after the permissions further down.
                            if (isDiscovery || (blnIs2Add && isWebIncluded && Operation.OpName != "BACKUPPERMISSIONS"))
                            {
                                FillReports4Site(ref workRow, iWeb, blnAddSite, ref blnContinue);
                            }
                            
                            if (blnIs2Add && isWebIncluded)
                            {
                                // Permission operations run at the SPLevel values before LIST (WEB for
                                // discovery, SITE and WEB for rights reports and user actions, GROUP
                                // for group deletion); from LIST on only in comprehensive rights
                                // reports, which include the web rows. Permission backup also needs
                                // the site reports, which run after the permissions here instead
                                // of before.
                                if (Operation is PermissionsOperationBase && ((int)LevelDown < (int)SPLevel.LIST || isComprehensiveRightsReport))
                                {
                                    ParseStart = System.DateTime.Now;
                                    ((PermissionsOperationBase)Operation).ProcessPermissionsOps(ref workRow, iWeb, ref partialUsersHolder);
                                    ParseReached = System.DateTime.Now;

                                    double timeSeconds = ParseReached.Subtract(ParseStart).TotalSeconds;
                                    double originalSeconds = ParseStart.Subtract(FillWebStart).TotalSeconds;
                                    LoggingUtil.WriteTrace(TraceLevel.Info, "PERF_DATA," + iWeb.Title + ", url " + iWeb.Url + ", took this many seconds for permissions " + timeSeconds, TraverseTimingSwitch);
                                    totalSecondsPermissions = totalSecondsPermissions + (decimal)timeSeconds;
                                    totalSecondsInFillWebBefore = totalSecondsInFillWebBefore + (decimal)originalSeconds;

                                    if (Operation.OpName == "BACKUPPERMISSIONS")
                                    {
                                        FillReports4Site(ref workRow, iWeb, blnAddSite, ref blnContinue);
                                    }
                                }
                                else if (blnAddSite)
                                {
                                    // Operations without permission processing get their web
                                    // action for included webs.
                                    Operation.ProcessWebAction(iWeb, ref blnContinue);
                                }
                            }

                            // An empty WEBGUID makes isRowValuable reject this FARMHIERARCHY row
                            // when it is attached.
                            if (!blnIs2Add && Operation.OpName == "FARMHIERARCHY")
                            {
                                workRow["WEBGUID"] = string.Empty;
                            }

                            if (isDiscovery)
                            {
                                // The discovery operation's own per-web work is timed separately
                                // into totalSecondsInDopFillWeb.
                                DopFillWebStart = System.DateTime.Now;
                                ((DiscoveryOperation)Operation).FillWeb(ref workRow, iWeb, LevelDown, level);
                                DopFillWebEnd = System.DateTime.Now;
                                double FillWebsSeconds = DopFillWebEnd.Subtract(DopFillWebStart).TotalSeconds;
                                totalSecondsInDopFillWeb = totalSecondsInDopFillWeb + (decimal)FillWebsSeconds;
                            }
                        }
                        else
                        {
                            try
                            {
                                // The sandbox task appends rows to dsEncloser. The last row of the
                                // work row's table then becomes the work row, and in discovery it
                                // gets the depth, root-web flag and task id.
                                VersionCompatible.ExecuteTask(job, iWeb, ref dsEncloser);                               

                                if (populateRows && workRow != null)
                                {
                                    var DT = workRow.Table;
                                    if (DT.Rows.Count > 0)
                                    {
                                        var lastRow = DT.Rows[DT.Rows.Count - 1];

                                        if (isDiscovery)
                                        {
                                            lastRow["SLEVEL"] = workRow["SLEVEL"];
                                            lastRow["IsSite"] = iWeb.IsRootWeb ? 1 : 0;
                                            InitializeDiscoveryTaskId(lastRow);
                                        }

                                        workRow = lastRow;
                                    }
                                }

                            }
                            catch (System.Exception ex)
                            {
                                // Reports rethrow when IsAbort() is true. Actions never rethrow
                                // here; the failure goes to the task log instead.
                                if (!isAction)
                                {
                                    if (IsAbort())
                                        throw;
                                }
                                string msg = "Exception while running sandbox job for " + iWeb.Url + ": " + ex.ToString();
                                LoggingUtil.WriteTrace(TraceLevel.Error, msg, TraverseTimingSwitch, 800);

                                // In discovery the site is recorded as failed for the task;
                                // reports and actions are only marked as traversed with errors.
                                if (isDiscovery)
                                {
                                    DiscoveryOperation.SetFailedSiteId(taskID, CurrentSiteId);
                                    DiscoveryFinishedWithErrors = true;
                                }
                                else
                                {
                                    bTraversedWithErrors = true;
                                }

                                if (isAction && !isDiscovery)
                                {
                                    OperationBase.TaskWriter.WriteTaskDetail(taskID, this, iWeb, msg, true, null);
                                }
                            }
                        }
                        
                        // We need to call AddLists4Site only if it's a list (in this case we have list* operation) or it's a site with orphans presettings
                        if (blnIs2Add)
                        {
                            if ((int)LevelDown >= (int)SPLevel.LIST || ProcessSelectedContent ||
                                (ActionData != null && ActionData.blnPropagate2Lists)
                                )
                            {
                                // Lists are added for LIST-level and deeper requests, for selected
                                // content, or when the action propagates to lists.
                                AddLists4Site(iWeb, ref workRow, lstAux);
                            }
                        }

                        Operation.PostProcessWeb(iWeb);
                    }
                }
                else
                {
                    // A bad root web still gets a discovery row with its site marked inaccessible,
                    // and counts towards SitesCount.
                    if (isDiscovery && SPWIsBadSite && iWeb.IsRootWeb)
                    {
                        PopulateWebColumns(workRow, iWeb, true, false, level);

                        if (Operation.ProcessStorage)
                        {
                            SitesCount = SitesCount + 1;
                        }

                        LoggingUtil.WriteTrace(TraceLevel.Warning, "The site " + iWeb.Url + " is a \"bad\" site - information is inaccessible.", TraverseTimingSwitch);
                    }
                }

                // Discovery
                if (isDiscovery)
                {
                    // Discovery tables are updated after every web that was added.
                    UpdateDBWebStart = System.DateTime.Now;
                    doi.UpdateDiscoveryTables(true);
                    UpdateDBWebEnd = System.DateTime.Now;
                }
            }

            // Performance FillWeb Total Time
            totalSecondsInFillWeb = totalSecondsInFillWeb + (decimal)System.DateTime.Now.Subtract(FillWebStart).TotalSeconds;

            double AfterPermissionsSeconds = 0;
            double UpdateDBSeconds = 0;

            // For timing execution of events within FillWeb after processing Permissions 
            if (ParseReached != DateTime.MinValue)
            {
                AfterPermissionsSeconds = System.DateTime.Now.Subtract(ParseReached).TotalSeconds;
                totalSecondsInFillWebAfter = totalSecondsInFillWebAfter + (decimal)AfterPermissionsSeconds;
            }

            if (UpdateDBWebEnd != DateTime.MinValue && UpdateDBWebStart != DateTime.MinValue)
            {
                UpdateDBSeconds = UpdateDBWebEnd.Subtract(UpdateDBWebStart).TotalSeconds;
                totalSecondsInUpdateDB = totalSecondsInUpdateDB + (decimal)UpdateDBSeconds;
                LoggingUtil.WriteTrace(TraceLevel.Info, "PERF_DATA," + iWeb.Title + ", took this many seconds for UpdateDiscoveryTables = " + UpdateDBSeconds, TraverseTimingSwitch);
            }

            LoggingUtil.WriteEndTime(ref FillWebStart, TraceLevel.Verbose, "FillWeb " + iWeb.Url, TraverseDetailsSwitch);

            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds for web (url) " + iWeb.Url + " in fillWeb before permissions = " + totalSecondsInFillWebBefore, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds for permissions processing " + totalSecondsPermissions, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds in fillWeb in UpdateDiscoveryTables = " + totalSecondsInUpdateDB, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds in fillWeb after permissions = " + totalSecondsInFillWebAfter, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds processing permissions of ADGroup membership =  " + totalSecondsForADGroupMembers, TraverseDetailsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Info, "running total seconds for web (title) " + iWeb.Title + "  in fillWeb = " + totalSecondsInFillWeb, TraverseDetailsSwitch);

            // Children are walked for subwebs, and for the root web only when the requested level
            // is deeper than SITE.
            if (blnContinue)
            {
                if (level > 1 || (int)LevelDown > (int)SPLevel.SITE)
                {
                    AddChildSites(iWeb, level + 1, ref workRow, LevelDown, iWebs);
                }
            }

            if (blnIncludeChanged)
            {
                blnIncludeChildren = false;
            }

            // Full discovery checks its time budget for webs at or above the operation's CUTLEVEL.
            if (isDiscovery && !isPartialDiscovery && doi.CUTLEVEL > 1 && level <= doi.CUTLEVEL)
            {
                // Checks for Iteration and Partial Discovery expiration
                doi.isDiscoveryTimeExpired();
            }

            // Process deletions
            if (partialUsersHolder.Count >= 1)
            {
                // Users collected by the permission operation for this web are passed to
                // DeleteUsersOperation.DeleteUserProfile together with the web.
                DeleteUsersOperation.DeleteUserProfile(partialUsersHolder, iWeb, this);
            }

            // Switches AllowUnsafeUpdates back off on the SPWeb that was opened for this call.
            if (blnAddSite && Operation.ReqAllowUnsafeUpdates && trvCurrentWeb != null && spWeb.AllowUnsafeUpdates)
            {
                spWeb.AllowUnsafeUpdates = false;
            }

            return blnIs2Add;
        }

        /// <summary>
        /// Decides whether a web is processed. Discovery takes every web. Otherwise the web must be
        /// included and accessible, or, for actions, the user needs ManageWeb. Unique-only
        /// USERRIGHTS reports below WEB level drop inheriting subwebs other than the start web.
        /// </summary>
        public bool AddWeb2Processing(IxcCPWeb iWeb, bool include, SPLevel LevelDown, bool isSiteAccessible )
        {
            var blnIs2Add = isDiscovery || (include && isSiteAccessible);

            if (isAction && !blnIs2Add)
            {
                blnIs2Add = include && SPAccess.DoesUserHavePermissions(iWeb, sCurrentUser, SPBasePermissions.ManageWeb);
            }

            if (sGOperationCode.IndexOf("USERRIGHTS") >= 0 && !isComprehensiveRightsReport && isUniqueOnly)
            {
                if ((int)LevelDown >= (int)SPLevel.WEB)
                {
                    if (!iWeb.HasUniqueRoleAssignments)
                    {
                        if (!iWeb.IsRootWeb)
                            {
                                if (sWebGuid.ToLower() != iWeb.ID.ToString().ToLower())
                                {
                                    blnIs2Add = false;
                                }
                            }
                    }
                }
            }

            // For SITE-level or site-collection-level reports, a subweb counts only if it is the
            // start web. For example, with sWebGuid empty such a report keeps just the root web.
            if (blnIs2Add && !isDiscovery)
            {
                blnIs2Add = (!iWeb.IsRootWeb && ((int)LevelDown <= (int)SPLevel.SITE || Operation.SCLevelReport))
                         ? Common.xc2string(sWebGuid).ToLower() == iWeb.ID.ToString().ToLower()
                         : true;
            }

            return blnIs2Add;

        }


        /// <summary>
        /// Adds site storage figures when the operation wants them and storage may be computed (not
        /// client OM, see CanRunStorageOperation), then always calls the operation's web report
        /// hook. Discovery stores Pages and Size; SITESTORAGEDTL stores list and subweb counts,
        /// owner, file count, size and quota. The file count is added to FileCount in both cases.
        /// </summary>
        public void FillReports4Site(ref DataRow workRow, IxcCPWeb iWeb, bool include, ref bool blnContinue)
        {
            if (!SPAccessCore.SPAccessC.isClientOM && 
                Operation.ProcessSiteStorage 
                && CanRunStorageOperation(trvCurrentWeb)
                )
            {
                List<decimal> sites = fillSiteDetails(ref workRow, trvCurrentWeb);                
                if (isDiscovery)
                {
                    workRow["Pages"] = sites[0];
                    workRow["Size"] = sites[1];

                }
                else
                {
                    if (sGOperationCode == "SITESTORAGEDTL")
                    {
                        workRow["ListCount"] = trvCurrentWeb.Lists.Count;
                        workRow["SiteCount"] = trvCurrentWeb.Webs.Count;

                        try
                        {
                            workRow["Owner"] = trvCurrentWeb.Site.Owner.Name;
                        }
                        catch
                        {
                            // The owner lookup can throw; the cell then shows the not-available
                            // text and processing goes on.
                            workRow["Owner"] = xcAdminResources.NOTAVAIL;
                        }

                        workRow["FileCount"] = sites[0];
                        workRow["Size"] = sites[1];
                        
                        IxcCPSite iSite = iWeb.Site;
                        FillStorageQuotaInfo(workRow, iSite);
                    }
                }

                FileCount = FileCount + (int)sites[0];

            }

            Operation.ProcessWebReports(ref workRow, iWeb, include, ref blnContinue);

        }

        /// <summary>
        /// Fills the site details.
        /// </summary>
        /// <param name="workRow">The work row.</param>
        /// <param name="spweb">The spweb.</param>
        /// <returns></returns>
        public List<decimal> fillSiteDetails(ref DataRow workRow, SPWeb spweb)
        {
            // Returns two values: file count, then size. Sizes for all webs of a site collection
            // are loaded once by a stored query into dtWebSizes, keyed by Id, and reloaded when
            // the table belongs to another site collection. The RestrictContent setting turns the
            // query off, leaving zeros unless a table for this site collection is already loaded.
            List<decimal> sizeInfo = new List<decimal>();

            var pIsRemoteDBEnabled = SPAccess.CanCalculateStorage(spweb.Site);

            var hasToLoadSizesInfo = !SNames.IsThisSetting("RestrictContent", "true");
            
            DataRow dr = null;

            if (hasToLoadSizesInfo)
            {
                if ((dtWebSizes == null || dtWebSizes.Rows.Count == 0) || (dtWebSizes.Rows[0]["SiteId"].ToString() != spweb.Site.ID.ToString()))
                {
                    // Remote-database sites use the "_1" command from the plain SQL_Reports file;
                    // others use the version-specific file.
                    var uWeb = pIsRemoteDBEnabled ? "_1" : "";
                    var commandName = "GET_WEBS_SIZES" + uWeb;
                    string fileName = pIsRemoteDBEnabled ? "SQL_Reports" : ReportsCommon.GetFileByVersion("SQL_Reports", false);

                    DataTable result = SPAccess.GetSizeInfoFromDb(spweb, dbman, fileName, commandName);
                    result.PrimaryKey = new DataColumn[] { result.Columns["Id"] };                    
                    dtWebSizes = result;
                }
            }

            if (dtWebSizes != null)
            {
                try
                {
                    // A missing web gives a null row and zeros; a failing lookup is traced and
                    // treated the same way.
                    dr = dtWebSizes.Rows.Find(spweb.ID);
                }
                catch(Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, " Cannot find WebSizes row for " + spweb.Url + ": " + e.ToString(), TraverseTimingSwitch);
                }
            }

            if (dr != null)
            {
                decimal filesCount = 0;
                decimal totalSize = 0;
                // Empty values stay 0; values that do not parse are traced and also stay 0,
                // because TryParse writes 0 on failure.
                if (dr["Files"] != null && !string.IsNullOrEmpty(dr["Files"].ToString()) && !decimal.TryParse(dr["Files"].ToString(), out filesCount))
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, " Cannot Parse Files to decimal " + spweb.Url, TraverseTimingSwitch);
                }
                if (dr["TotalSize"] != null && !string.IsNullOrEmpty(dr["TotalSize"].ToString()) && !decimal.TryParse(dr["TotalSize"].ToString(), out totalSize))
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, " Cannot Parse TotalSize to decimal " + spweb.Url, TraverseTimingSwitch);
                }
                sizeInfo.Add(filesCount);
                sizeInfo.Add(totalSize);
            }
            else
            {
                sizeInfo.Add((decimal)0.0);
                sizeInfo.Add((decimal)0.0);
            }

            // For remote databases the size comes from GetWebSizeInfo divided by 1024 and rounded
            // to two places, so 5120 becomes 5.00. A negative result keeps the table value.
            if (pIsRemoteDBEnabled)
            {
                var size = Belvovan.Core.Logic.Operations.SiteStorageDTLOperation.GetWebSizeInfo(spweb);

                if (size >= 0)
                {
                    sizeInfo[1] = (decimal)Math.Round(((double)size / 1024), 2);
                }
            }
            return sizeInfo;
        }

        /// <summary>
        /// Returns the file and size totals of a whole site collection by summing every row of the
        /// web-size table, loading it when needed without storing it in dtWebSizes. If sizes cannot
        /// be loaded, or the database is remote, the size is the site's Usage.Storage divided by
        /// 1024, so 2,097,152 gives 2048.00. It is 0 only for an on-premises SPV12 site whose
        /// content database is read-only.
        /// </summary>
        public List<decimal> getSiteSums(SPWeb spweb)
        {
            List<decimal> sizeInfo = new List<decimal>();

            DataTable result = new DataTable();

            decimal files = 0;
            decimal totalSize = 0;

            var pIsRemoteDBEnabled = SPAccess.CanCalculateStorage(spweb.Site);

            var hasToLoadSizesInfo = CanRunStorageOperation(spweb) && !SNames.IsThisSetting("RestrictContent", "true");
            if (hasToLoadSizesInfo)
            {
                if ((dtWebSizes == null || dtWebSizes.Rows.Count == 0) || (dtWebSizes.Rows[0]["SiteId"].ToString() != spweb.Site.ID.ToString()))
                {
                    var commandName = "GET_WEBS_SIZES" + (pIsRemoteDBEnabled ? "_1" : "");
                    string fName = pIsRemoteDBEnabled ? "SQL_Reports" : ReportsCommon.GetFileByVersion("SQL_Reports", false);

                    result = SPAccess.GetSizeInfoFromDb(spweb, dbman, fName, commandName);
                }
                else
                {
                    result = dtWebSizes;
                }

                foreach (DataRow dr in result.Rows)
                {
                    decimal filesCount = 0;
                    decimal totalFileSize = 0;
                    if (dr["Files"] != null && !string.IsNullOrEmpty(dr["Files"].ToString()) && !decimal.TryParse(dr["Files"].ToString(), out filesCount))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Warning, "getSiteSums - Cannot Parse Files to decimal " + spweb.Url, TraverseTimingSwitch);
                    }
                    if (dr["TotalSize"] != null && !string.IsNullOrEmpty(dr["TotalSize"].ToString()) && !decimal.TryParse(dr["TotalSize"].ToString(), out totalFileSize))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Warning, "getSiteSums - Cannot Parse TotalSize to decimal " + spweb.Url, TraverseTimingSwitch);
                    }
                    files = files + filesCount;
                    totalSize = totalSize + totalFileSize;
                }
            }

            if (!hasToLoadSizesInfo | pIsRemoteDBEnabled)
            {
                if (SPAccessCore.SPAccessC.isHosted || VersionCompatible.VersionNumber > SPVersion.SPV12 || !isContentDBReadOnly(spweb.Site))
                {
                    totalSize = CoreCommon.xc2decimal(Math.Round((((double)spweb.Site.Usage.Storage) / 1024), 2));
                }
                else
                {
                    totalSize = 0;
                    LoggingUtil.WriteTrace(TraceLevel.Error, "The content database is read-only , the site size is unavailable", TraverseTimingSwitch, 790);
                }
            }


            sizeInfo.Add(files);
            sizeInfo.Add(totalSize);

            return sizeInfo;
        }
        
        /// <summary>
        /// Never in hosted mode. Otherwise reports, actions and partial discovery always compute
        /// storage; full discovery only when the "S" speed enhancement is off or the site allows
        /// storage calculation.
        /// </summary>
        private bool CanRunStorageOperation(SPWeb spweb)
        {
            return !SPAccessCore.SPAccessC.isHosted &&
                    (
                        !isDiscovery ||
                        isPartialDiscovery ||
                        !DiscoveryOperation.RunSpeedEnhancement("S") ||
                        SPAccess.CanCalculateStorage(spweb.Site)
                    );
        }

        /// <summary>
        /// Adds the child sites.
        /// Recursive function to go through all web sites in site collection
        /// We pass in the web and check if it has children and we use the
        /// level to only check the depth we need. 
        /// </summary>

        public void AddChildSites(IxcCPWeb iWeb, int level, ref DataRow workRow, SPLevel LevelDown, IEnumerable<IxcCPWeb> iChildWebs)
        {
            // Hierarchical mode, or included children, enumerates each web's own subwebs at every
            // depth. Otherwise only the root web goes on, using the pre-selected webs gathered by
            // GetWebs4Processing.
            bool useProfileApproach = blnProcessSitesHierarchy || blnIncludeChildren;
            if (!useProfileApproach && !iWeb.IsRootWeb)
            {
                return;
            }

            // The operation decides whether each child web starts a new row or keeps filling the
            // current one.
            bool doRenew = Operation.RenewRowInAddChildSites;
            bool destroyRequired = false;

            if (!useProfileApproach)
            {
                // Pre-selected webs are disposed here only if the walk throws. On success each is
                // disposed by ProcessWebData or right after its job is created.
                destroyRequired = true;
            }
            else
            {
                iChildWebs = iWeb.GetWebs();
            }

            // Saved and restored at the end, so turning children on for an AllChildren web
            // selection lasts only for this web's subtree.
            bool includedChildren = blnIncludeChildren;

            if (sRootType == "WEB" && currentSelection != null && currentSelection.AllChildren && !blnIncludeChildren)
            {
                blnIncludeChildren = true;
            }

            var jWebs = new List<xcJobDataContract>();

            try
            {
                // Parallel only with more than one child and when the ParallelProcSites setting is
                // true.
                var processInParallel = IsParallelProcessing 
                    && iChildWebs.Count() > 1 
                    && SNames.IsTrue(SNames.ParallelProcSites);

                foreach (IxcCPWeb childWeb in iChildWebs)
                {
                    if (processInParallel)
                    {
                        AddJob4WCF(jWebs, childWeb, LevelDown, true);
                        childWeb.Dispose();
                    }
                    else
                    {
                        // level is passed by reference, so a depth recomputed for one child
                        // carries into the next child's call.
                        ProcessWebData(iWeb, ref level, ref workRow, LevelDown, doRenew, childWeb);
                    }
                }
                                               
                if (jWebs.Count > 0)
                {
                    Parallel.ForEach(
                        jWebs,
                        new ParallelOptions { MaxDegreeOfParallelism = MaxParallelProcs },
                        jobSC =>
                        {
                            ProcessDataInWCF(jobSC, LevelDown, true);
                        });

                    // Each child job's report rows are merged back by web id.
                    if (populateRows && !isDiscovery)
                    {
                        foreach (IxcCPWeb childWeb in iChildWebs)
                        {
                            ConsolidateParallelData(childWeb.ID, childWeb.Url, childWeb);
                        }
                    }
                }
            }
            catch
            {
                if (destroyRequired)
                {
                    foreach (IxcCPWeb childWeb in iChildWebs)
                    {
                        childWeb.Dispose();
                    }
                }

                throw;
            }

            blnIncludeChildren = includedChildren;
        }

        /// <summary>
        /// Reads the DataSet a partial job cached for this site or web id and merges it into
        /// dsEncloser, adding missing columns and keeping existing values (preserveChanges true).
        /// It waits at most 300 ms for the lock. If nothing was cached or the lock was not
        /// obtained, the run is marked as finished with errors. The given object is disposed on
        /// both paths.
        /// </summary>
        private void ConsolidateParallelData(Guid ID, string URL, IDisposable o2Dispose)
        {
            var browseDS = (DataSet)xcCache.getStoredCacheObject("ParallelDataSet" + job.TaskID + ID.ToString().ToLower(), true);
            if (browseDS != null && Monitor.TryEnter(dsEncloser, 300))
            {
                try
                {
                    dsEncloser.Merge(browseDS, true, MissingSchemaAction.Add);
                }
                finally
                {
                    Monitor.Exit(dsEncloser);
                    browseDS = null;
                    if (o2Dispose != null)
                    {
                        o2Dispose.Dispose();
                    }
                }
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Could not merge data for " + URL + "due to the racing connditions",TraverseDetailsSwitch);
                dfinishedwerrors = true;
                if(isDiscovery)
                {
                    DiscoveryFinishedWithErrors = true;
                }
                if(o2Dispose!=null)
                {
                    o2Dispose.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles one child web on the sequential path. It stops early when cancelled or out of
        /// discovery time, warns about bad sites, applies the WEB-rooted scope rule, renews the
        /// row, writes an indented title, checks cancellation through progress, then calls FillWeb,
        /// which recurses further. The web is disposed in every case.
        /// </summary>
        private void ProcessWebData(
            IxcCPWeb iParentWeb, 
            ref int level, 
            ref DataRow workRow, 
            SPLevel LevelDown,
            bool renewRow, 
            IxcCPWeb iWeb)
        {
            if (processCancelled || isDiscovery && DiscoverySingleton.DiscoveryTimeExpired)
            {
                iWeb.Dispose();
                return;
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "ProcessWebData -" + iParentWeb.Url + ", processing starts -child: " + iWeb.Url, TraverseDetailsSwitch);

            var SPWIsBadSite = SPAccess.IsBadSite(iWeb);
            try
            {
                if (!SPWIsBadSite)
                {
                    if (!(sRootType == "WEB") ||
                         iWeb.ID.ToString().ToLower() == sWebGuid.ToLower() ||
                         (sRootType == "WEB" && blnIncludeChildren))
                    {
                        if (!(iWeb.IsRootWeb))
                        {
                            if (renewRow)
                            {
                                workRow = RenewRow(workRow, SPLevel.WEB);
                            }

                            bool blnIncludeChangedOff = false;
                            bool blnContinueOff = false;

                            // SITESTORAGE rows need no web title or progress step.
                            if (!(sGOperationCode == "SITESTORAGE"))
                            {
                                string webTitle;

                                if (!(sGOperationCode == "GETFILES"))
                                {
                                    // Depth values outside the accepted range are reset to 256
                                    // before the title is built.
                                    if (level < unchecked((Int32)0xE0000000) || level > unchecked(0x1FFFFFFF))
                                    {
                                        level = 256;
                                    }

                                    // Depth is taken from the URL when parallel or not including
                                    // children: the path after the site collection URL, counting
                                    // slashes plus one. For example, web path /hr/team gives 2
                                    // slashes, so depth 3, and the title gets (3-1)*4 = 8 leading
                                    // dots.
                                    if (IsParallelProcessing || !blnIncludeChildren)
                                    {
                                        var webUrl = iWeb.Url.Substring(iWeb.Site.Url.Length);
                                        level = webUrl.Count(c => c == '/') + 1;
                                    }

                                    webTitle = new string('.', Math.Max(level - 1, 0) * 4) + iWeb.Title;
                                }
                                else
                                {
                                    webTitle = iWeb.Title;
                                }

                                SetData(workRow, SPLevel.WEB.ToString(), webTitle);

                                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Operation:{0} , Traversing Site: {1} - {2}, GUID: {3}", sGOperationCode, webTitle, iWeb.Url, iWeb.ID.ToString()), TraverseTimingSwitch);

                                if (taskID != null)
                                {
                                    var blnAllowWriteProgress = AllowWriteProgress;
                                    if (AllowWriteProgress && sGOperationCode == "BACKUPPERMISSIONS")
                                    {// Only backup permissions need to let the user cancel the backup only for the selected site collections/webs
                                     // solution: check if the site is selected by the user. If not do not show the progress.
                                        blnAllowWriteProgress = false;
                                        foreach (PTTreeNode node in selection)
                                        {
                                            if (node.url == iWeb.Url)
                                            {
                                                blnAllowWriteProgress = true;
                                                break;
                                            }
                                        }


                                    }
                                    // A cancelled run stops before FillWeb and disposes the web.
                                    if (blnAllowWriteProgress && HasProcessBeenCancelled(xcAdminResources.Processing1 + " - " + iWeb.Url, iWeb))
                                    {
                                        iWeb.Dispose();
                                        return;
                                    }
                                }
                            }

                            FillWeb(ref workRow, iWeb, LevelDown, level, ref blnIncludeChangedOff, ref blnContinueOff);
                        }
                    }
                }
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("BAD SITE! Operation: {0}, Traversing Site: {1} , GUID: {2}", sGOperationCode, iWeb.Url, iWeb.ID.ToString()), TraverseTimingSwitch);
                }
            }
            catch (System.Exception ex)
            {
                ProcessException(ex, "Error Traversing site " + iWeb.Url);
            }
            finally
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "addChildSites-" + iParentWeb.Url + "child - processing ends" + iWeb.Url, TraverseDetailsSwitch);
                iWeb.Dispose();
            }
        }

        /// <summary>
        /// Runs one partial job through the static CallProcessOperation delegate on a
        /// Parallel.ForEach worker thread. HttpContext.Current is set from the context captured at
        /// construction so code run by the job can find it. A false result or an exception marks
        /// the run as finished with errors; a thread abort only flags the discovery operation.
        /// Site-collection jobs then finalize discovery for that site and clear dtWebSizes.
        /// </summary>
        private void ProcessDataInWCF(xcJobDataContract NewJob, SPLevel LevelDown, bool isWeb)
        {
            if (processCancelled)
            {
                // Jobs left over after cancellation return after a short pause.
                Thread.Sleep(100);
                return;
            }

            var doi = Operation as DiscoveryOperation;
            if (HttpContext.Current == null)
            {
                HttpContext.Current = context;
            }

            string url = "Not known yet";
            try
            {
                if (!CallProcessOperation(NewJob, LevelDown, sGOperationCode, sAttributes, sAuxilliary, NewJob.SiteId.ToString(), SPLevel.SITE.ToString(), ActionData))
                {
                    bTraversedWithErrors = true;
                    if(isDiscovery)
                    {
                        DiscoveryFinishedWithErrors = true;
                    }
                    dfinishedwerrors = true;
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                if (doi != null)
                {
                    doi.isThreadAborting = true;
                }
                LogException(ex, "ProcessWebDataInWCF: Thread is being aborted -" + url);
            }
            catch (System.Exception ex)
            {
                ProcessException(ex, "ProcessWebDataInWCF: Cannot process job for " + url);
                bTraversedWithErrors = true;
                if (isDiscovery)
                {
                    DiscoveryFinishedWithErrors = true;
                }
                dfinishedwerrors = true;
            }
            finally
            {
                if (!isWeb && doi != null)
                {
                    doi.FinalizeDiscoveryForParallelSC();
                }

                if (!isWeb)
                {
                    dtWebSizes = null;
                }
            }
        }

        /// <summary>
        /// Creates a partial job for a site collection or web. It deep-copies the current job
        /// through XML serialization, marks the copy partial, gives it a selection of just that
        /// object and sets its site id. Bad sites, and objects that parallel discovery already
        /// processed, are skipped. Failures are logged and mark the run as finished with errors
        /// rather than stopping it.
        /// </summary>
        private void AddJob4WCF(List<xcJobDataContract> jobs, IxcCPWeb iWeb, SPLevel LevelDown, bool isWeb)
        {
            var doi = Operation as DiscoveryOperation;

            string url = "Not known yet";
            if (SPAccess.IsBadSite(iWeb)) return;
            try
            {
                url = iWeb.Url;
                xcJobDataContract newJob = null;

                if (doi != null)
                {
                    if (doi.WasObjectProcessed(iWeb, isWeb))
                    {
                        return;
                    }
                }

                newJob = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(CoreCommon.SerializeObjectToXML(job, typeof(xcJobDataContract)));

                if (job == null)
                {
                    throw new ControlPointException("Add jobs for processing: Cannot process parallel jobs. You might consider turning down MaxParallelProcs setting to a smaller value.");
                }


                newJob.IsPartialJob = true;

                if (isWeb)
                {
                    // A web job includes its children when the current subtree includes children,
                    // or in discovery.
                    newJob.sJobScopeXml = SelectionCommon.CreateOneWebSelection(job, iWeb, blnIncludeChildren || isDiscovery);
                }
                else
                {
                    // Site-collection jobs get a single SITE node, which is what
                    // NotAWebParallelJob checks for.
                    var node = SelectionCommon.CreateNodeFromObject(iWeb.Site, true);
                    var newSelection = new List<PTTreeNode> { node };
                    newJob.sJobScopeXml = SelectionCommon.SerializeSelection(newSelection);
                }

                newJob.SiteId = iWeb.Site.ID;

                jobs.Add(newJob);
            }
            catch (System.Exception ex)
            {
                ProcessException(ex, "AddJobs4WCF: Cannot add job for " + url);
                bTraversedWithErrors = true;
                if (isDiscovery)
                {
                    DiscoveryFinishedWithErrors = true;
                }
                dfinishedwerrors = true;
            }
        }

        /// <summary>
        /// Visits the lists of a web. LISTSTORAGE hands the web to its own operation. Otherwise a
        /// list is taken when nothing is selected in this web, or the list itself is selected
        /// (Lists) or has selected items (Items), and the user passes the list security check.
        /// Visible lists get their own row and report or action call; selected items are handled by
        /// ProcessSelectedItems.
        /// </summary>
        public void AddLists4Site(IxcCPWeb iWeb, ref DataRow workRow, List<string> lstAux)
        {
            IxcCPUser sUser = null;
            
            if (sGOperationCode == "LISTSTORAGE")
            {
                SPUser user = null;
                ((ListStorageOperation)Operation).AddListsForSite(trvCurrentWeb, ref workRow, ref user);
            }
            else
            {
                var lstsWanted = Common.GetMember(Lists, iWeb.ID);

                var lstWithItems = Common.GetMember(Items, iWeb.ID);

                IxcCPListCollection iColLists = iWeb.Lists;

                for (int i = 0; i < iColLists.Count; i++)
                {
                    IxcCPList iList = iColLists[i];
                    
                    bool blnItems = ((lstsWanted != null && lstsWanted.ContainsKey(iList.ID)));
                    bool blnFolders = ((lstWithItems != null && lstWithItems.ContainsKey(iList.ID)));

                    var blnList2Process = ((lstsWanted == null && lstWithItems == null)
                                        || blnItems
                                        || blnFolders)
                                        && Belvovan.Core.Logic.Details.Details1.CheckListSecurity(ref sUser, iWeb, iList, isUserSCAdmin, oUser, sCurrentUser);

                    bool isOrphansSearch = false;

                    if (blnList2Process)
                    {
                        // Unique-only USERRIGHTS reports skip inheriting lists, except in
                        // comprehensive reports or JOB-level requests for a specific list.
                        bool blnIs2Add = !((sGOperationCode == "USERRIGHTS" && isUniqueOnly && !(iList.HasUniqueRoleAssignments) &&
                                            !isComprehensiveRightsReport
                                            && !(currLevel == SPLevel.JOB && sListGuid != "@@@@")));

                        if (blnIs2Add && (!iList.Hidden))
                        {
                            // A row is made when the level is LIST, the list matches sListGuid or
                            // "@@@@", or all lists are wanted, provided only selected content is
                            // not being processed; a selected list (blnItems) always gets one.
                            if (
                                (
                                    (currLevel == SPLevel.LIST) ||
                                    (iList.ID.ToString() == sListGuid || sListGuid == "@@@@") ||
                                    (lstsWanted == null && Operation.ProcessLists && String.IsNullOrEmpty(sListGuid))
                                )
                                && !ProcessSelectedContent
                                || blnItems)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Info, "AddLists4Site - Processing List: " + iList.Title, ListsProcessingSwitch);
                                currenObjectHolder = iList;

                                // Each list starts a new row at WEB level, so site and web columns
                                // carry over.
                                workRow = RenewRow(workRow, SPLevel.WEB);

                                if (workRow.Table.Columns.Contains("Title"))
                                {
                                    workRow["Title"] = iList.Title;
                                    workRow["Unique"] = iList.HasUniqueRoleAssignments.ToString();
                                    workRow["Items"] = iList.ItemCount;
                                    workRow["LISTGUID"] = iList.ID.ToString(); // The DropDowns use this
                                    workRow["LEVEL"] = "LIST";
                                    workRow["LISTNAME"] = iList.Title;
                                    workRow["Img"] = getImage(iList.ImageUrl);
                                    isOrphansSearch = true;
                                }

                                iList.ProcessOnlyItemsWithUniquePermissions = Operation.ProcessOnlyItemsWithUniquePermissions;

                                if (ProcessSelectedContent || Operation.ProcessLists)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Processing the list :" + iList.Title, TraverseDetailsSwitch);
                                    if (isAction)
                                    {
                                        Operation.ProcessListAction(iList);
                                    }
                                    else
                                    {
                                        Operation.ProcessListReport(iList, ref workRow);
                                    }
                                }

                                // Item permissions are scanned only for JOB-level requests, and in
                                // comprehensive reports only when the operation processes items.
                                if (Operation.ProcessItemsPermissions && (currLevel == SPLevel.JOB))
                                {
                                    if (isComprehensiveRightsReport && Operation.ProcessItems || !isComprehensiveRightsReport)
                                    {
                                        // Process items that have lists with unique permissions  
                                        var tmpWrkRow = workRow;

                                        if (isComprehensiveRightsReport)
                                        {
                                            UniqueItems = 0;
                                        }
                                        
                                        SPAccess.GetFolderItems(iList, 
                                            iList.RootFolder, 
                                                delegate(IxcCPListItemCollection coll)
                                                {
                                                    Operation.ProcessListItemsPermissions(coll, ref tmpWrkRow);                                                
                                                });
                                        workRow = tmpWrkRow;

                                        // The unique-item count is written onto the trailing rows
                                        // of this list. RenewRowSimple first adds the pending row
                                        // to the table; the loop then walks back from the last row
                                        // while LISTGUID matches. For example, if the last three
                                        // rows belong to this list, all three get the count.
                                        if (UniqueItems > 0 && workRow.Table.Rows.Count > 0)
                                        {
                                            var newItemRow = RenewRowSimple(workRow, currLevel);

                                            //Traverse backwards - to update all list rows with the total unique item count
                                            int pos = workRow.Table.Rows.Count - 1;
                                            newItemRow = workRow.Table.Rows[pos];
                                            newItemRow["UniqueItems"] = UniqueItems;
                                            String sListId = CoreCommon.xc2string(newItemRow["LISTGUID"]);

                                            while (CoreCommon.xc2string(newItemRow["LISTGUID"]) == sListId)
                                            {
                                                newItemRow["UniqueItems"] = UniqueItems;
                                                pos = pos - 1;
                                                if (pos < 0)
                                                {
                                                    break;
                                                }
                                                newItemRow = workRow.Table.Rows[pos];
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // If the selection contains list with unique items then only those unique items are processed
                        if (blnFolders)
                        {
                            // Passes whether a list row was written and the current row to the
                            // item processing.
                            var additions = new List<object> { isOrphansSearch, workRow };
                            CoreSPCompatible.InitializePropertiesForPermActions(iList);
                            ProcessSelectedItems(lstWithItems, iList, "", additions);
                        }

                        isOrphansSearch = false;
                    }
                }
            }

            currenObjectHolder = null;
        }

        /// <summary>
        /// Same as the overload below, with an empty additions list.
        /// </summary>
        public void ProcessSelectedItems(Dictionary<Guid, List<xcListFolder>> listsWithItems, IxcCPList iList, string queryString)
        {
            var Additions = new List<dynamic>();

            ProcessSelectedItems(listsWithItems, iList, queryString, Additions);
        }

        /// <summary>
        /// For each consolidated folder of the list's selected items, fetches items in pages of 50
        /// and passes them to ProcessListFolderItems with the operation's item action. Folder ID -1
        /// stands for the root folder. Each page returns the positions still to scan, which the
        /// next page uses in place of the full item list. Folders listed in AllChildren have all
        /// their items processed.
        /// </summary>
        public void ProcessSelectedItems(Dictionary<Guid, List<xcListFolder>> listsWithItems, IxcCPList iList, string queryString, List<dynamic>Additions)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessSelectedItems - Processing List: " + iList.Title, ListsProcessingSwitch);
            foreach (var folder in ListItemsCommon.ConsolidateFolders(listsWithItems[iList.ID]))
            {
                IxcCPFolder iFolder = null;

                if (folder.ID == -1)
                {
                    iFolder = iList.RootFolder;
                }
                else
                {
                    iFolder = iList.GetItemById(folder.ID).Folder;
                }

                if (iFolder != null && folder.Items.Count > 0)
                {
                    var seq = folder.Items.Count;
                    int totalSize;

                    // Page count rounded up: 120 items gives 2 full pages plus 20, so 3; exactly
                    // 100 gives 2.
                    if (seq % 50 == 0)
                    {
                        totalSize = seq / 50;
                    }
                    else
                    {
                        totalSize = seq / 50 + 1;
                    }

                    List<int> lastScanPositions = null;
                    for (int j = 0; j < totalSize; j++)
                    {
                        // Remember "folder", in the next line, is list folder (a special DS object) - not the SP folder
                        ListItemsCommon.ProcessListFolderItems(
                            ListItemsCommon.GetIListItemsColl(lastScanPositions == null ? folder.Items : lastScanPositions, iList, "", 50, iFolder, out lastScanPositions),
                                null, this, Additions, false, true, queryString, Operation.ProcessListItemAction);
                    }
                }

                foreach (var id in folder.AllChildren)
                {
                    var iFolderAll = iList.GetItemById(id).Folder;

                    SPAccess.GetFolderItems(iList, iFolderAll, queryString,
                              delegate(IxcCPListItemCollection coll)
                              {
                                  ListItemsCommon.ProcessListFolderItems(coll, null, this, Additions, true, true, queryString, Operation.ProcessListItemAction);
                              });
                }
            }
        }

        /// <summary>
        /// Older SPList-based version kept for callers that still pass SharePoint lists.
        /// </summary>
        [Obsolete]
        public void ProcessSelectedItems(Dictionary<Guid, List<xcListFolder>> listsWithItems, SPList list, string queryString)
        {
            var Additions = new List<dynamic>();

            ProcessSelectedItems(listsWithItems, list, queryString, Additions);
        }

        [Obsolete]
        public void ProcessSelectedItems(Dictionary<Guid, List<xcListFolder>> listsWithItems, SPList list, string queryString, List<dynamic>Additions)
        {
            // Same paging over SPList objects, with the page count computed as seq/50 + 1.
            LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessSelectedItems - Processing List: " + list.Title, ListsProcessingSwitch);
            foreach (var folder in ListItemsCommon.ConsolidateFolders(listsWithItems[list.ID]))
            {
                var spFolder = ListItemsCommon.getSPFolderByItemId(list, folder.ID);
                if (spFolder != null && folder.Items.Count > 0)
                {
                    var seq = folder.Items.Count;
                    int totalSize = seq / 50 + 1;

                    List<int> lastScanPositions = null;
                    for (int j = 0; j < totalSize; j++)
                    {
                        Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.ProcessFolderItems(
                            Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetListItemsColl(lastScanPositions == null ? folder.Items : lastScanPositions, list, "", 50, spFolder, out lastScanPositions),
                                null, this, Additions, false, true, queryString, Operation.ProcessListItemAction);
                    }
                }

                foreach (var id in folder.AllChildren)
                {
                    var spFolderCurrent = ListItemsCommon.getSPFolderByItemId(list, id);
                    SPAccess.GetFolderItems(list, spFolderCurrent, queryString,
                              delegate(SPListItemCollection coll)
                              {
                                  Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.ProcessFolderItems(coll, null, this, Additions, true, true, queryString, Operation.ProcessListItemAction);
                              });
                }
            }
        }

        // ALERT | Disposable | Object returned must be disposed. 
        public IxcCPSite GetSiteCol(Guid siteId, SPUrlZone spZone)
        {
            // Client OM opens the site through the compatibility layer; otherwise through the
            // overridable GetSite.
            if (SPAccessCore.SPAccessC.isClientOM)
            {
                return CoreSPCompatible.GetSite(siteId);
            }
            else
            {
                return GetSite(siteId, spZone);
            }
        }

        /// <summary>
        /// Overridable hook for opening a site collection in the given zone; the caller disposes
        /// the result.
        /// </summary>
        protected virtual IxcCPSite GetSite(Guid siteId, SPUrlZone spZone)
        {
            // ALERT | Disposable | Object returned must be disposed. 
            return new CPSite(new SPSite(siteId, spZone));
        }
       
        /// <summary>
        /// Only CPSite wrappers carry a web application to read.
        /// </summary>
        protected virtual void PopulateWAPColumns(DataRow workRow, IxcCPSite iSite)
        {
            if(populateRows)
            {
                var cp = iSite as CPSite;
                if (cp != null)
                {                    
                    var sPSite = cp.GetSPSite();
                    PopulateWAPColumns(workRow, sPSite.WebApplication, ReportsCommon.GetWAPName(sPSite.WebApplication));
                }
             }   
        }

        /// <summary>
        /// Farm columns come from the local farm and the web application's default database server.
        /// </summary>
        protected virtual void PopulateFarmColumns(DataRow workRow, IxcCPSite site)
        {
            if (populateRows)
            {
                var cp = site as CPSite;
                if (cp != null)
                {
                    PopulateFarmColumns(workRow, SPFarm.Local, cp.GetSPSite().WebApplication.WebService.DefaultDatabaseInstance.Server);
                }
            }
        }

        private void PopulateFarmColumns(DataRow workRow, SPFarm mySPFarm, SPServer spSer)
        {
            if (populateRows)
            {
                SetData(workRow, SPLevel.FARM.ToString(), mySPFarm.Name);
                SetData(workRow, "FARMGUID", mySPFarm.Id.ToString());
                SetData(workRow, SPLevel.SERVER.ToString(), spSer.Name);
                SetData(workRow, "SERVERGUID", spSer.Id.ToString());
            }
        }

        /// <summary>
        /// Multi-farm reports prefix the web application name with the farm name and " &gt; ".
        /// </summary>
        private void PopulateWAPColumns(DataRow workRow, SPWebApplication spWA, string sWAName)
        {
            if (populateRows)
            {
                if (Operation.ReportIsMultiFarmEnabled && Common.IsMultiFarmOperation(selection) && !string.IsNullOrEmpty(sWAName))
                {
                    SetData(workRow, SPLevel.WAP.ToString(), Common.getFarmObject().sName + " > " + sWAName);
                }
                else
                {
                    SetData(workRow, SPLevel.WAP.ToString(), sWAName);
                }

                SetData(workRow, "WAPGUID", spWA.Id.ToString());

                SetData(workRow, "WAPURL", SPAccessCore.SPAccessC.GetWAPUrl(spWA, SPAccessCore.SPAccessC.GetWorkingZone(false)));
            }
        }


        /// <summary>
        /// For DTL operations the SITE column keeps the site collection title, while sTitle becomes
        /// the root site name and is written to the WEB column when the level is below SITE.
        /// CONTENTDB holds the content database name on premises and a fixed text online. Discovery
        /// also stores the web application id.
        /// </summary>
        private void PopulateSCColumns(IxcCPSite iSite, DataRow workRow, SPLevel level, ref string sTitle)
        {
            if (populateRows)
            {
                var sSCName = "";

                if (sGOperationCode.EndsWith("DTL"))
                {
                    sSCName = sTitle;
                    // Get the sTitle for the root site
                    sTitle = ReportsCommon.GetRootSiteName(sTitle);
                    SetData(workRow, SPLevel.SITE.ToString(), sSCName);
                }
                else
                {
                    SetData(workRow, SPLevel.SITE.ToString(), sTitle);
                }


                if (level > SPLevel.SITE)
                {
                    SetData(workRow, SPLevel.WEB.ToString(), sTitle);
                }

                SetData(workRow, "SITEURL", iSite.Url);
                SetData(workRow, "SITEGUID", iSite.ID.ToString());
                SetData(workRow, "IsSite", "1");
                if (!SPAccessCore.SPAccessC.isOnline)
                {
                    SetData(workRow, "CONTENTDB", GetContentDBName(((CPSite)iSite).GetSPSite()));
                }
                else
                {
                    SetData(workRow, "CONTENTDB", "HOSTED ONLINE");
                }

                if (isDiscovery) 
                {
                    workRow["WAID"] = WADetails.GetWAId(iSite.ID);
                }
            }
        }


        protected string GetContentDBName(SPSite site)
        {
            return site.ContentDatabase.Name;
        }

        /// <summary>
        /// In discovery the values go to the xcSiteInfo row of this site collection instead of the
        /// hierarchy row. List, file and site counts are the totals FillWeb accumulated. Size
        /// columns are written in discovery while time remains, or for SITESTORAGE and
        /// SITESTORAGETREND.
        /// </summary>
        private DataRow PopulateStorageColumns(DataRow workRow, IxcCPSite iSite, DataRow topLevelRow)
        {
            if (isDiscovery)
            {
                workRow = GetWorkRow("xcSiteInfo", topLevelRow);
                // The row's day, as the discovery service stamps its site-info rows: the last xcDay row, else today's,
                // read once a run (xcDay is written only when the run ends).
                if (siteInfoDayId == null)
                    siteInfoDayId = dbman.GetDataTable("xcDay", DISCOVERYCONN, "Select ISNULL(max(DayId), DATEDIFF(day,Convert(datetime,36524),GetDate())) as MaxDayId from xcDay").Rows[0][0];
                workRow["DayId"] = siteInfoDayId;
            }

            workRow["ListCount"] = ListCount;
            workRow["FileCount"] = FileCount;
            workRow["SiteCount"] = SitesCount;

            try
            {
                workRow["Owner"] = iSite.Owner.Name;
            }
            catch
            {
                workRow["Owner"] = xcAdminResources.NOTAVAIL;
            }

            if (isDiscovery && (!DiscoverySingleton.DiscoveryTimeExpired) ||
                (sGOperationCode == "SITESTORAGE" || sGOperationCode == "SITESTORAGETREND"))
            {
                // Under client OM the quota bytes are the size: 52,428,800 / 1,048,576 = 50.00 for
                // Size, and /1024 = 51,200 for SizeRaw.
                if (SPAccessCore.SPAccessC.isClientOM)
                {
                    long iQuota = FillStorageQuotaInfo(workRow, iSite);
                    workRow["Size"] = Math.Round((double)iQuota / 1048576, 2);
                    workRow["SizeRaw"] = Math.Round(Convert.ToDecimal(iQuota) / 1024, 0);
                    workRow["FileCount"] = 0;
                }
                else
                {
                    FillStorageQuotaInfo(workRow, iSite);

                    // On premises the size comes from getSiteSums in KB; Size divides by 1024
                    // again, so 2048 KB becomes 2.00.
                    List<decimal> sizeInfo = getSiteSums(trvCurrentSite.RootWeb);
                    workRow["Size"] = Math.Round((double)sizeInfo[1] / 1024, 2);
                    workRow["SizeRaw"] = sizeInfo[1];
                    workRow["FileCount"] = sizeInfo[0];
                }
            }

            return workRow;
        }

        /// <summary>
        /// Fills Hits and Users for a site collection from the activity database.
        /// ActivityByUserOperation fills its own data. Reports stop early when the as-of date is
        /// more than 26 hours before today's midnight, for ACTIVITYBY* operations and for
        /// site-level reports. Negative figures become 0; on failure Hits is 0 and Users is -1.
        /// </summary>
        protected DataRow PopulateActivityColumns(DataRow workRow, bool renewRow, SPSite spSiteColl, bool isANLAvailable, bool isLoggingConnection)
        {
            if (isANLAvailable)
            {
                if (Operation is ActivityByUserOperation)
                {

                    ((ActivityByUserOperation)Operation).PopulateActivityData(
                            ref workRow,
                            renewRow,
                            spSiteColl,
                            isLoggingConnection
                        );
                }
                else
                {
                    bool discoveryEnhancement = DiscoveryOperation.RunSpeedEnhancement("A");

                    bool runActivities = !DiscoverySingleton.DiscoveryTimeExpired;

                    if (isDiscovery)
                    {
                        // Discovery updates analytics for recent dates in partial runs, or when
                        // the "A" speed enhancement is on and time remains.
                        if (isPartialDiscovery || (runActivities && discoveryEnhancement))
                        {
                            foreach (var urlDate in dates)
                            {
                                DateTime date = DateTime.Parse(urlDate);
                                // A date counts as recent within 15 days on SPV15 and later, 31
                                // days otherwise; on SPV14 a date 20 days ago is updated, one 40
                                // days ago is not.
                                if (date.AddDays(SPAccessCore.SPVersion.Version >= SPAccessCore.SPVersion.SPV15 ? 15 : 31) >= DateTime.Today)
                                {
                                    try
                                    {
                                        DiscoveryOperation.UpdateAnalytics(spSiteColl.ID.ToString(), urlDate, dbman, isLoggingConnection);
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Updated analytics for site {0}, day: {1}", spSiteColl.Url, urlDate), TraverseTimingSwitch);
                                    }
                                    catch (Exception ex)
                                    {
                                        ProcessException(ex, "Error Updating Analytics for site collection " + spSiteColl.Url);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            if (!isDiscovery)
            {
                if ((asOfDate < DateTime.Today.AddHours(-26)) || sGOperationCode.StartsWith("ACTIVITYBY") || Operation.SiteLevelReport)
                {
                    return workRow;
                }
            }

            workRow["Hits"] = 0;
            workRow["Users"] = -1;

            decimal[] tempActivities;

            if (VersionCompatible.VersionNumber >= SPVersion.SPV12 || !isContentDBReadOnly(spSiteColl))
            {
                try
                {
                    var date = asOfDate.ToString();
                    tempActivities = DiscoveryOperation.GetActivities(spSiteColl.ID.ToString(), date, dbman, isLoggingConnection);

                    decimal hits = tempActivities[0];

                    if (hits < 0) { hits = 0; }

                    decimal activeUsers = tempActivities[1];

                    if (activeUsers < 0) { activeUsers = 0; }

                    workRow["Hits"] = hits;
                    workRow["Users"] = activeUsers;

                    LoggingUtil.WriteTrace(TraceLevel.Verbose,
                                           String.Format(
                                               "Get Activities Discovery  Date: {0} Site: {1} , Hits : {2}  User:{3}",
                                               date, spSiteColl.Url, hits, activeUsers), TraverseTimingSwitch);
                }
                catch (Exception ex)
                {
                    workRow["Hits"] = 0;
                    workRow["Users"] = -1;

                    LoggingUtil.WriteTrace(TraceLevel.Error,
                                           String.Format(
                                               "Get Activities Discovery for Today  Site: '{0}' . {1}", spSiteColl.Url,
                                               ex.Message), TraverseTimingSwitch);
                }
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "The content database is read-only , the activity is unavailable", TraverseTimingSwitch, 791);
            }

            return workRow;
        }

        /// <summary>
        /// Reads IsReadOnly by reflection so the same code works where the property is absent. A
        /// missing property, or any error, counts as writable.
        /// </summary>
        private bool isContentDBReadOnly(SPSite site)
        {
            try
            {
                PropertyInfo prop = site.ContentDatabase.GetType().GetProperty("IsReadOnly");
                if (prop != null)
                {
                    return (Boolean)prop.GetValue(site.ContentDatabase, null);
                }

                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Writes per-web columns when the web was added, and otherwise only clears WEBURL.
        /// Discovery stores the depth in SLEVEL; reports store LEVEL = WEB and DEPTH. isAdmin is 1
        /// for site collection administrators, or for site-level reports on accessible sites.
        /// </summary>
        private void PopulateWebColumns(DataRow workRow, IxcCPWeb iWeb, bool blnAddSite,  bool isSiteAccessible, int level)
        {
            if (populateRows)
            {
                if (blnAddSite)
                {
                    SetData(workRow, "WEBURL", iWeb.Url);
                    SetData(workRow, "WEBGUID", iWeb.ID.ToString());

                    if (!isDiscovery)
                    {
                        SetData(workRow, "LEVEL", SPLevel.WEB.ToString());
                        SetData(workRow, "DEPTH", level.ToString());
                    }
                    else
                    {
                        workRow["SLEVEL"] = level;
                    }

                    SetData(workRow, "isAdmin", Common.xcBool2Int(isUserSCAdmin || (Operation.SiteLevelReport && isSiteAccessible)).ToString());

                    SPUser user = null;

                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessCore.SPAccessC.isClientOM)
                        user = VersionCompatible.FindSPUserInSPWeb(trvCurrentWeb, sCurrentUser);

                    // A uniquely secured root web counts as unique only in comprehensive reports
                    // or when groups to consider were given.
                    var sIUnique = 0;
                    if (iWeb.HasUniqueRoleAssignments)
                    {
                        if (!iWeb.IsRootWeb || isComprehensiveRightsReport || !String.IsNullOrEmpty(SPGrpsToConsider))
                        {
                            sIUnique = 1;
                        }
                    }
                    SetData(workRow, "IsSecurityUnique", sIUnique.ToString());

                    // Hosted Farm :: Get the LimitedStorage property from SPSite.
                    if (SPAccessCore.SPAccessC.isHosted && sGOperationCode == "SITESTORAGEDTL")
                    {
                        FillStorageQuotaInfo(workRow, iWeb.ParentSite);
                    }
                }
                else
                {
                    SetData(workRow, "WEBURL", "");
                }
            }
        }

        
        /// <summary>
        /// Writes Quota in MB and returns the raw value. Client OM divides the quota by the storage
        /// figure and by 1,048,576, writing 0 when either is 0. On premises it reads
        /// trvCurrentSite's StorageMaximumLevel, not iSite, so 104,857,600 bytes gives 100.00;
        /// trvCurrentSite must already be the site collection being written.
        /// </summary>
        private long FillStorageQuotaInfo(DataRow workRow, IxcCPSite iSite)
        {
            long maxQuote;

            if (SPAccessCore.SPAccessC.isClientOM)
            {
                double storage = 0.0;
                maxQuote = CoreSPCompatible.GetStorage(iSite, out storage);

                if (maxQuote != 0 && storage != 0)
                {
                    workRow["Quota"] = Math.Round(((maxQuote / storage) / 1048576), 2);
                }
                else
                {
                    workRow["Quota"] = 0.0;
                }
            }
            else
            {
                maxQuote = trvCurrentSite.Quota.StorageMaximumLevel;                
                workRow["Quota"] = Math.Round((double)maxQuote / 1048576, 2);
            }
            return maxQuote;
        }

        /// <summary>
        /// Gets the current cached data from the ActionData object parameter. 
        /// </summary>
        public void GetTaskCache(string taskID)
        {
            // Only actions with a task id read the cache. A missing entry leaves ActionData null
            // and the selection unchanged.
            if (isAction && !string.IsNullOrEmpty(taskID))
            {
                ActionData = (ActionDataHolder)xcCache.getStoredCacheObject("ActionData_" + taskID, false);

                this.taskID = taskID;

                if (ActionData != null)
                {
                    selection = ActionData.selection;
                    if (ActionData.sScheduledCurrentUser != "")
                    {
                        sCurrentUser = ActionData.sScheduledCurrentUser;
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of GetTaskCache: stores action data under "ActionData_" + task id with the
        /// UI cache expiry, so a Traverse built from the task id alone can find it.
        /// </summary>
        public static void SetTaskCache(string taskId, ActionDataHolder data)
        {
            xcCache.StoreCacheObject(data, "ActionData_" + taskId,CoreCommon.GetUIChacheExpiration());
        }

        /// <summary>
        /// Wraps the details, and the event type when given, in XML elements.
        /// </summary>
        public void WriteAuditEntry(object host, string sDetails, SPAuditEventType? eventType)
        {
            WriteAuditEntry(host,
                     "<Details>" + sDetails + "</Details>" +
                     (!eventType.HasValue ? "" : "<EventType>" + eventType.ToString() + "</EventType>")
                     );
        }

        /// <summary>
        /// Adds the task id when present, the source, the action code and the administrator, then
        /// writes a Custom audit event when both audit objects are found and the operation agrees.
        /// Client OM writes nothing; write failures are only traced.
        /// </summary>
        public void WriteAuditEntry(object host, string xmlPart)
        {
            if (SPAccessCore.SPAccessC.isClientOM)
            {
                return;
            }

            string sDocument=(taskID==null?"":"<TaskId>"+taskID+"</TaskId>") +
                     "<Source>ControlPoint</Source>" +
                     "<Action>" + sGOperationCode + "</Action>" +
                     "<Administrator>" + sCurrentUser + "</Administrator>" +
                     xmlPart;

            SPAudit audit = null;
            SPAudit siteAudit = null;
            audit = SPAccessCore.SPAccessC.GetSPAudit(host, true, out siteAudit);

            if (audit != null && siteAudit != null)
            {
                try
                {
                    if (Operation.WriteCustomAuditRecord(siteAudit))
                    {
                        audit.WriteAuditEvent(SPAuditEventType.Custom, "ControlPoint", sDocument);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "Cannot write audit entry:\n" + ex.ToString(), TraverseTimingSwitch);
                }
            }

        }

        /// <summary>
        /// Returns " Root Site" or " Subsite" (with a leading space) for webs, "List: " plus the
        /// list name for list items, and an empty string otherwise or on error.
        /// </summary>
        internal string GetHostType(IxcSecurableObject host)
        {
            string sSector = "";
            var cPList = host as IxcCPListItem;
            var cPWeb = host as IxcCPWeb;
            try
            {
                if (cPWeb != null)
                {                   
                    if (cPWeb.IsRootWeb)
                    {
                        sSector = " Root Site";
                    }
                    else
                    {
                        sSector = " Subsite";
                    }
                }
                else if(cPList != null)
                {
                    sSector = "List: " + Common.GetDisplayName(cPList.ParentList,false);
                }
            }
            catch
            {
            }

            return sSector;
        }

        /// <summary>
        /// Parses the date range into the backing fields, then assigns through the properties so
        /// parallel jobs see the dates in the cache.
        /// </summary>
        public void ParseInputDates(string[] sAuxilliary)
        {
            ReportsCommon.ParseInputDates(sAuxilliary, ref _asOfDate, ref _asOfDateEnd);
            asOfDate = _asOfDate;
            asOfDateEnd = _asOfDateEnd;
        }

        /// <summary>
        /// Sets each flag to whether the audit's flags contain the mask at the same index, and
        /// returns true if any is set. AuditFlags must be at least as long as
        /// ClassicCommon.AuditMasks; an exception is logged and the result so far returned.
        /// </summary>
        public bool IsAuditEnabled(ref bool[] AuditFlags, SPAudit audit)
        {
            var result = false;

            try
            {
                for (int j = 0; j < ClassicCommon.AuditMasks.Length; j++)
                {
                    AuditFlags[j] = (audit.AuditFlags & ClassicCommon.AuditMasks[j]) != 0;

                    if (AuditFlags[j])
                    {
                        result = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException(ex, "IsAuditEnabled Exception ");
            }

            return result;
        }

        /// <summary>
        /// Copies workRow's values into row, then makes row the work row. On failure it is logged
        /// and workRow stays unchanged.
        /// </summary>
        public void CloneRow(ref DataRow workRow, ref DataRow row)
        {
            try
            {
                row.ItemArray = workRow.ItemArray;
                workRow = row;
            }
            catch (Exception ex)
            {
                LogException(ex, "CloneRow");
            }
        }
        
        /// <summary>
        /// Image URLs lose their first character before the central administration URL is
        /// prepended, so "/x.gif" becomes "x.gif". Empty or one-character values use BLANK16.GIF.
        /// </summary>
        internal string getImage(string url)
        {
            string sImageURL = url;
            if (string.IsNullOrEmpty(sImageURL) || sImageURL.Length <= 1)
            {
                sImageURL = "BLANK16.GIF";
            }
            else
            {
                sImageURL = sImageURL.Substring(1);
            }
            return GetImage(sImageURL);
        }

        internal virtual string GetImage(string url)
        {
            return SPAccess.getCentralAdminURL(CPZone) + url;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Attaches the pending row, disposes a summary operation, and clears dsEncloser's tables.
        /// Callers that cache the DataSet must do so before this call.
        /// </summary>
        protected void DisposeDisposables(DataRow workRow)
        {            
                AttachLastRow(workRow);

                var osups = Operation as SummaryOperationBase;
                if(osups!=null)
                {
                    osups.Dispose();
                }

                dsEncloser.Tables.Clear();
        }

        /// <summary>
        /// Adds the last detached work row to its table when rows are populated, the data is not
        /// cached and the row passes isRowValuable. A RowNotInTableException is ignored.
        /// </summary>
        protected void AttachLastRow(DataRow workRow)
        {
            try
            {
                if (!isCachedR && populateRows && workRow != null && (workRow.RowState == DataRowState.Detached) && isRowValuable(workRow))
                {
                    workRow.Table.Rows.Add(workRow);
                }
            }
            catch (RowNotInTableException)
            {
            }
        }


        #endregion


        /// <summary>
        /// Finishes the current row and returns a fresh one for the next object at this level.
        /// Reports simply use RenewRowSimple. Discovery pauses, renews one row per table named by
        /// GetRenewalNames and stores each new row in RowVault, returning the one for the first
        /// table. Sandbox jobs renew only xcSiteInfo and xcTopHierarchy, the latter from the row
        /// passed in.
        /// </summary>
        internal DataRow RenewRow(DataRow workRow, SPLevel level)
        {
            if (!populateRows)
            {
                return workRow;
            }

            if (!isDiscovery)
            {
                return RenewRowSimple(workRow, level);
            }

            Sleep();

            string[] renewalTables = GetRenewalNames(level);

            if (renewalTables == null)
            {
                return RenewRowSimple(workRow, level);
            }

            foreach (string sTableName in renewalTables)
            {
                if (!Common.IsSandboxJob(this) || sTableName == "xcSiteInfo" || sTableName == "xcTopHierarchy")
                {
                    DataRow nRow;

                    if (Common.IsSandboxJob(this) && sTableName == "xcTopHierarchy")
                    {
                        nRow = workRow;
                    }
                    else
                    {
                        nRow = GetWorkRow(sTableName, workRow);
                    }

                    DataRow newRow = RenewRowSimple(nRow, level);

                    RowVault[sTableName] = newRow;
                }
            }

            return RowVault[renewalTables[0]];
        }

        /// <summary>
        /// Adds workRow to its table if still detached and valuable, checks the report limit, and
        /// returns a new detached row carrying the enclosing columns. It returns workRow itself
        /// when rows are not populated or a report already has too many rows. Tables renewed at
        /// GROUP level must have SITEADMIN and Unique columns, and at LIST level and deeper Unique,
        /// Items, LISTGUID, LISTNAME and img, because those are written without a column check.
        /// </summary>
        internal DataRow RenewRowSimple(DataRow workRow, SPLevel level)
        {
            if ( (!isDiscovery && TooManyRows) || (!populateRows) )
            {
                return workRow;
            }
            var theTable = workRow.Table;

            if (workRow.RowState == DataRowState.Detached && isRowValuable(workRow))
            {
                renewUserRightsCount++;
                theTable.Rows.Add(workRow);
                
                if (!IsWithinParallelProcess)
                {
                    iReportRowCount++;
                }
            }

            // With ReportLimit 500, TooManyRows is set once the table, plus rows already flushed
            // in hosted mode, reaches 501. The extra row is what shows truncation; GetCachedReport
            // asks the database for the same 501.
            if (!isDiscovery && ReportLimit > 0)
            {
                if ((SPAccessCore.SPAccessC.isHosted ? iReportTotalRowCount : 0) + theTable.Rows.Count >= (ReportLimit + 1))
                {
                    TooManyRows = true;
                }
            }

            var newRow = theTable.NewRow();

            InitializeDiscoveryTaskId(newRow);

            // LevelArray is ordered FARM, SERVER, WAP, SITE, WEB, USER, GROUP, Title, AccessItems,
            // ItemId. Copying indices below the level value carries the names of all enclosing
            // levels. For example, a level with value 4 copies FARM through SITE; a level past the
            // array (a folder, file or alert row) copies all of them. Changing the order of either
            // LevelArray or SPLevel changes what is copied.
            for (int i = 0; i <= ((int)level - 1) && i < LevelArray.Length; i++)
            {
                if (theTable.Columns[LevelArray[i]] != null)
                {
                    newRow[LevelArray[i]] = workRow[LevelArray[i]];
                }
            }

            if (theTable.Columns["FARMGUID"] != null)
            {
                newRow["FARMGUID"] = workRow["FARMGUID"];
            }

            if (theTable.Columns["SERVERGUID"] != null)
            {
                newRow["SERVERGUID"] = workRow["SERVERGUID"];
            }

            if (theTable.Columns["WAPGUID"] != null)
            {
                newRow["WAPGUID"] = workRow["WAPGUID"];
            }

            if (theTable.Columns["WAPURL"] != null)
            {
                newRow["WAPURL"] = workRow["WAPURL"];
            }

            if ((int)level >= (int)SPLevel.SITE)
            {
                if (theTable.Columns["SITEURL"] != null)
                {
                    newRow["SITEURL"] = workRow["SITEURL"];
                }

                if (theTable.Columns["SITEGUID"] != null)
                {
                    newRow["SITEGUID"] = workRow["SITEGUID"];
                }
            }
            
            if ((int)level >= (int)SPLevel.WEB)
            {
                if (theTable.Columns["WEBURL"] != null)
                {
                    newRow["WEBURL"] = workRow["WEBURL"];
                }

                if (theTable.Columns["WEBGUID"] != null)
                {
                    newRow["WEBGUID"] = workRow["WEBGUID"];
                }

                if (theTable.Columns["IsSecurityUnique"] != null)
                {
                    newRow["IsSecurityUnique"] = workRow["IsSecurityUnique"];
                }

                if (theTable.Columns["isAdmin"] != null)
                {
                    newRow["isAdmin"] = workRow["isAdmin"];
                }

                if (theTable.Columns["CONTENTDB"] != null)
                {
                    newRow["CONTENTDB"] = workRow["CONTENTDB"];
                }

                if (theTable.Columns["DEPTH"] != null)
                {
                    newRow["DEPTH"] = workRow["DEPTH"];
                }

                if (level == SPLevel.GROUP)
                {
                    if (theTable.Columns["GroupHasNoPermissions"] != null)
                    {
                        newRow["GroupHasNoPermissions"] = workRow["GroupHasNoPermissions"];
                    }

                    if (theTable.Columns["GROUP"] != null)
                    {
                        newRow["GROUP"] = workRow["GROUP"];
                    }

                    if (theTable.Columns["GROUPID"] != null)
                    {
                        newRow["GROUPID"] = workRow["GROUPID"];
                    }
                    
                    newRow["SITEADMIN"] = "+";

                    newRow["Unique"] = "true";
                }
                if (level == SPLevel.USER)
                {

                    if (theTable.Columns["ISGROUP"] != null)
                    {
                        newRow["ISGROUP"] = workRow["ISGROUP"];
                    }
                    if (theTable.Columns["USERNAME"] != null)
                    {
                        newRow["USERNAME"] = workRow["USERNAME"];
                    }
                    if (!isDiscovery && theTable.Columns["AllowOrphanDelete"] != null)
                    {
                        newRow["AllowOrphanDelete"] = workRow["AllowOrphanDelete"];
                    }
                }
                
                if ((int)level >= (int)SPLevel.LIST)
                {
                    newRow["Unique"] = workRow["Unique"];
                    newRow["Items"] = workRow["Items"];
                    if (theTable.Columns["GROUPID"]!=null)
                    {
                        newRow["GROUPID"] = workRow["GROUPID"];
                    }
                    if (theTable.Columns["ADMEMBER"] != null)
                    {
                        newRow["ADMEMBER"] = workRow["ADMEMBER"];
                    }
                    newRow["LISTGUID"] = workRow["LISTGUID"];
                    newRow["LISTNAME"] = workRow["LISTNAME"];
                    newRow["img"] = workRow["img"];

                    if (level == SPLevel.JOB)
                    {
                        if (theTable.Columns["ItemId"] != null)
                        {
                            newRow["ItemId"] = workRow["ItemId"];
                        }

                        if (theTable.Columns["Title"] != null)
                        {
                            newRow["Title"] = workRow["Title"];
                        }
                    }
                }
                if (theTable.Columns["LEVEL"] != null)
                {
                    newRow["LEVEL"] = workRow["LEVEL"];
                }
            }

             // Hosted runs send the table to the repository every iHostedBunchCount rows. On
             // success the rows are added to iReportTotalRowCount and cleared; on failure they
             // stay and are sent again at a later renewal.
             if (SPAccessCore.SPAccessC.isHosted && theTable.Rows.Count >= iHostedBunchCount)
            {
                bool bResultStatus = false;

                try
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Writing table" + theTable.TableName + " to repository, number of records: " + theTable.Rows.Count, TraverseTimingSwitch);
                    WriteRowsToRepository(theTable, taskID);
                    bResultStatus = true;
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Error writing table" + theTable.TableName + " to repository: " + ex.ToString(), TraverseTimingSwitch, 792);
                }

                if (bResultStatus)
                {
                    iReportTotalRowCount += theTable.Rows.Count;
                    theTable.Rows.Clear();
                }
            }

            return newRow;
        }

        /// <summary>
        /// In discovery, TASKID is set to the task id's first 36 characters parsed as a GUID, or
        /// Guid.Empty without a task id, so a task id with extra characters still maps to its GUID.
        /// Other runs leave the row as it is.
        /// </summary>
        public void InitializeDiscoveryTaskId(DataRow row)
        {
            if (isDiscovery)
            {
                Guid tid = Guid.Empty;
                if (!string.IsNullOrEmpty(taskID))
                {
                    if (taskID.Length > 36)
                    {
                        tid = new Guid(taskID.Substring(0, 36));
                    }
                    else
                    {
                        tid = new Guid(taskID);
                    }
                }
                SetData(row, "TASKID", tid.ToString());
            }
        }
        
        /// <summary>
        /// Rejects rows the operation rejects, rows with an empty SITEGUID, and FARMHIERARCHY rows
        /// with an empty WEBGUID. Comprehensive unique-only reports also reject web rows without
        /// unique security and list rows whose Unique is false.
        /// </summary>
        internal bool isRowValuable(DataRow workRow)
        {
            if (!Operation.isRowValuable(workRow) || (workRow.Table.Columns["SITEGUID"] != null && workRow["SITEGUID"].ToString() == "") ||
                (Operation.OpName == "FARMHIERARCHY" && workRow.Table.Columns["WEBGUID"] != null &&
                 workRow["WEBGUID"].ToString() == ""))
            {
                return false;
            }

            if (isComprehensiveRightsReport && isUniqueOnly)
            {
                if ((Common.xc2string(workRow["LISTGUID"]) == "") && (Common.xc2string(workRow["IsSecurityUnique"]) == "0"))
                {
                    return false;
                }
                else if ((Common.xc2string(workRow["LISTGUID"]) != "") && (Common.xc2string(workRow["Unique"]).ToLower() == "false"))
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Columns the table does not have are skipped without error, so each table's schema
        /// decides which values are kept.
        /// </summary>
        public static void SetData(DataRow row, string name, string data)
        {
            if (row.Table.Columns[name.ToUpper()] != null)
            {
                row[name.ToUpper()] = data;
            }
        }

        internal object ProcessAuxilliary(string sOperation, string[] sAuxilliary)
        {
            if (Operation.ProcessCommonAux)
            {
                List<string> usersList = null;

                if (sAuxilliary.Length > 1)
                {
                    sWebGuid = sAuxilliary[1].ToLower();
                }

                if (sAuxilliary.Length > 2)
                {
                    sListGuid = Common.xc2string(sAuxilliary[2]).ToLower();
                }

                if (sAuxilliary.Length > 3)
                {
                    isUniqueOnly = Boolean.Parse(sAuxilliary[3]);
                    Operation.ProcessOnlyItemsWithUniquePermissions = isUniqueOnly;
                }

                if (sAuxilliary.Length > 4)
                {
                    ImplicitUsers = Boolean.Parse(sAuxilliary[4]);
                    lstProcessedGroups = new Dictionary<string, List<string>>();
                }

                if (sOperation == "USERRIGHTS" || sOperation == "BACKUPPERMISSIONS")
                {
                    if (sAuxilliary.Length > 5)
                    {
                        limitPermission = Common.xc2string(sAuxilliary[5]);

                        // "any" alone, or a list starting with "any,", clears the filter, since
                        // ANY already takes in the others.
                        if ((limitPermission.ToLower() == "any") ||
                            ((limitPermission != "")
                             && (limitPermission.Length > 3)
                             && (limitPermission.Substring(0, 4).ToLower() == "any,")))
                        {
                            limitPermission = "";
                        }

                        if (!string.IsNullOrEmpty(limitPermission))
                        {
                            lstlimitPermission = new List<string>(limitPermission.ToUpper().Trim().Split(','));
                        }

                        if (sAuxilliary.Length > 6)
                        {
                            DirectUsersOnly = Boolean.Parse(sAuxilliary[6]);
                        }
                        if (sAuxilliary.Length > 7)
                        {
                            SPGrpsToConsider = Common.xc2string(sAuxilliary[7]);
                        }
                    }
                }

                Operation.ProcessAuxilliary(sAuxilliary);
                if (!string.IsNullOrEmpty(sAuxilliary[0]))
                {
                    lstProcessedUsers = new List<string>();

                    if (sAuxilliary[0] == "@GHOST@")
                    {
                        if (sAuxilliary.Length > 8)
                        {
                            LimitOrphansByType = Common.xc2string(sAuxilliary[8]);

                            if ((LimitOrphansByType.ToLower() == "all") ||
                                ((LimitOrphansByType != "") 
                                && (LimitOrphansByType.Length > 3)
                                && (LimitOrphansByType.Substring(0, 4).ToLower() == "all,")) )
                            {
                                LimitOrphansByType = "";
                            }
                        }
                        ((UserRightsOperation)Operation).InitializeGhostReport();
                        return null;
                    }
                    usersList = new List<string>();

                    // Parse out aux info :: users and groups
                    string[] sTemp;
                    if (sOperation.StartsWith("WEBPARTS"))
                    {
                        sTemp = ReportsCommon.GetListBoxParameters(sAuxilliary[0], true);
                    }
                    else
                    {
                        sTemp = sAuxilliary[0].ToLower().Split(';');
                    }

                    usersList.AddRange(sTemp);

                    if (Operation.InitUsersGroups)
                    {
                        LoadUserADGroups(usersList);
                    }

                    // Returns the user list. Ghost reports return null, and other cases return
                    // what the operation's own ProcessAuxilliary returns.
                    return usersList;
                }
            }
            else if (Operation.ProcessDatesParm)
            {
                // Date-based operations parse either a range or a single as-of date from [0].
                if (Operation.ProcessDatesParmRange)
                {
                    ParseInputDates(sAuxilliary);
                }
                else
                {
                    ReportsCommon.ParseInputDates(sAuxilliary[0], ref _asOfDate, ref _asOfDateEnd);
                    asOfDate = _asOfDate;
                    asOfDateEnd = _asOfDateEnd;
                }
            }

            return Operation.ProcessAuxilliary(sAuxilliary);
        }

        /// <summary>
        /// Builds hshUserGroups: each distinct user string maps to its groups plus ALL
        /// AUTHENTICATED USERS. Partial parallel jobs skip this and read the parent's map from the
        /// cache through the property.
        /// </summary>
        public void LoadUserADGroups(List<string> Users)
        {
            if (Users == null) return;

            if (!IsParallelProcessing || !IsWithinParallelProcess)
            {              
                hshUserGroups = new Dictionary<string, Dictionary<string, bool>>();

                foreach(var userString in Users)
                {                
                    if (!hshUserGroups.ContainsKey(userString))
                    {
                        var userGrp = Common.getUsersGroups(userString);
                        if (!userGrp.ContainsKey("ALL AUTHENTICATED USERS"))
                        {
                            userGrp.Add("ALL AUTHENTICATED USERS", true);
                        }

                        hshUserGroups.Add(userString, userGrp);
                    }
                }
            }
        }

        // The purpose of this check is to figure out if the processing can be done in an orderly top-down manner
        // meaning once you're done with processing a site, do not pick it up again while traversing the same site list.
        // A site can be picked from the Selection from multiple paths in which case it'll be picked up more than once.
        // This function ensures that every site is only picked up once and in an orderly manner.
        [Obsolete]
        public bool ProcessSitesHierarchically(SPSite site)
        {
            Guid siteguid = site.ID;
            return ProcessSitesHierarchically(siteguid);
        }
        /// <summary>
        /// Returns false when a web guid was given, or when the selection names specific webs of
        /// this site collection in this farm; then only those webs are visited through
        /// GetWebs4Processing. It returns true for full discovery outside partial jobs (unless a
        /// hosted client-OM run with HOSTEDCLIENTRUN), while children are included, or with no
        /// selection and no web guid.
        /// </summary>
        public bool ProcessSitesHierarchically(Guid siteid)
        {
            if ((isDiscovery &&
                (
                    !SPAccessCore.SPAccessC.isHosted || 
                    !SPAccessCore.SPAccessC.isClientOM || 
                    !SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
                    && 
                    !IsWithinParallelProcess
                ) ||
                 blnIncludeChildren ||
                 ((selection.Count == 0) && (Common.xc2string(sWebGuid) == "")))
            
            {
                return true;
            }

            if (Common.xc2string(sWebGuid) != "")
            {
                return false;
            }

            foreach (PTTreeNode node in selection)
            {
                if ((node.FARMGUID == FarmId) &&
                    (node.SITEGUID == siteid) &&
                    (node.WEBGUID != Guid.Empty))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens each distinct site collection in the selection that belongs to this web
        /// application's farm and id, in CPZone. The caller owns the returned wrappers and must
        /// dispose them.
        /// </summary>
        public List<IxcCPSite> GetSites4Processing(SPWebApplication spWap)
        {
            var lstSites = new List<IxcCPSite>();
            var tmpSitesIDs = new List<Guid>();

            if (selection != null)
            {
                foreach (PTTreeNode nodeTemp in selection)
                {

                    if ((nodeTemp.FARMGUID == spWap.Farm.Id)
                        && (nodeTemp.WAPGUID == spWap.Id)
                        && (!tmpSitesIDs.Contains(nodeTemp.SITEGUID)))
                    {
                        var cpsite = new CPSite(new SPSite(nodeTemp.SITEGUID, CPZone));

                        lstSites.Add(cpsite);
                        tmpSitesIDs.Add(nodeTemp.SITEGUID);
                    }
                }
            }

            return lstSites;
        }

        /// <summary>
        /// Collects the webs to visit in a site collection that is not walked hierarchically, and
        /// rebuilds Lists (Items is only added to). A single 36-character, non-empty web guid with
        /// only WEB nodes selected, and an operation that does not add child sites, gives just that
        /// web. Otherwise each selected node of this farm, web application and site collection that
        /// names a web contributes: webs once each (with accessible descendants for AllChildren
        /// when the operation adds child sites), LIST and LIB nodes into Lists, LISTITEM folders
        /// into Items.
        /// </summary>
        public List<IxcCPWeb> GetWebs4Processing(IxcCPSite iSite)
        {
            var lstWebs = new List<IxcCPWeb>();
            var tmpWebsIds = new List<Guid>();

            Lists = new Dictionary<Guid, Dictionary<Guid, PTTreeNode>>();

            var processWebScope = Common.xc2string(sWebGuid) != ""
                && Common.xc2string(sWebGuid) != Guid.Empty.ToString() 
                && sWebGuid.Length == Guid.Empty.ToString().Length
                && !Operation.AddChildSites4Processing;

            if (processWebScope && selection != null)
            {
                var nonWebNodes = selection.Cast<PTTreeNode>().Where(node => node.type != "WEB").ToList();
                processWebScope = nonWebNodes == null || !(nonWebNodes.Count > 0);
            }

            if (processWebScope)
            {
                try
                {
                    var webScope = iSite.GetWeb(new Guid(sWebGuid));
                    lstWebs.Add(webScope);
                }
                catch
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Bad web site found in " + iSite.Url + ",  web guid: " + sWebGuid, TraverseDetailsSwitch);
                }
            }
            else if (selection != null)
            {
                foreach (PTTreeNode nodeTemp in selection)
                {
                    if ((nodeTemp.FARMGUID ==  SPAccessCore.SPAccessC.GetCPFarm().Id) &&
                        (nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iSite).Id) &&
                        (nodeTemp.SITEGUID == iSite.ID) &&
                        (nodeTemp.WEBGUID != Guid.Empty))
                    {
                        // A web already taken is opened again for list and item nodes so their
                        // lists are still recorded; it is not added a second time.
                        if (!tmpWebsIds.Contains(nodeTemp.WEBGUID) || nodeTemp.isList() || nodeTemp.type == "LISTITEM")
                        {
                            var iWeb = iSite.GetWeb(nodeTemp.WEBGUID);
                            if (!tmpWebsIds.Contains(nodeTemp.WEBGUID))
                            {
                                if (Operation.AddChildSites4Processing)
                                {
                                    if (nodeTemp.type == "WEB")
                                    {
                                        if (Belvovan.Core.Logic.Details.Details1.isSiteAccessible(iWeb, sCurrentUser, true, null, false))
                                        {
                                            lstWebs.Add(iWeb);
                                            tmpWebsIds.Add(nodeTemp.WEBGUID);
                                        }

                                        if (nodeTemp.AllChildren)
                                        {
                                            AddChildSitesRecursively(iWeb, lstWebs, tmpWebsIds);
                                        }
                                    }
                                }
                                else
                                {
                                    lstWebs.Add(iWeb);
                                    tmpWebsIds.Add(nodeTemp.WEBGUID);
                                }
                            }

                            if (nodeTemp.type == "LIB" ||
                                nodeTemp.type == "LIST")
                            {
                                var lists = Common.GetMember(Lists, nodeTemp.WEBGUID);

                                var blnWebKeyExisted = (lists != null);
                                if (lists == null)
                                {
                                    lists = new Dictionary<Guid, PTTreeNode>();
                                }

                                lists.Add(nodeTemp.guid, nodeTemp);

                                if (!blnWebKeyExisted)
                                {
                                    Lists.Add(nodeTemp.WEBGUID, lists);
                                }
                            }
                            else if (nodeTemp.type == "LISTITEM")
                            {
                                var itemsGroup = Common.GetMember(Items, nodeTemp.WEBGUID);

                                var blnWebKeyExisted = (itemsGroup != null);

                                if (itemsGroup == null)
                                {
                                    itemsGroup = new Dictionary<Guid, List<xcListFolder>>();
                                    Items.Add(nodeTemp.WEBGUID, itemsGroup);
                                }
                                var lists = Common.GetMember(itemsGroup, nodeTemp.guid);

                                if (!blnWebKeyExisted || lists == null)
                                {
                                    lists = new List<xcListFolder>();
                                    itemsGroup.Add(nodeTemp.guid, lists);
                                }

                                lists.AddRange(nodeTemp.ListFolders);                               
                            }
                        }
                    }
                }

            }

            return lstWebs;
        }

        /// <summary>
        /// SPSite-based version using AllWebs, with the same selection rules.
        /// </summary>
        [Obsolete]
        public List<SPWeb> GetWebs4Processing(SPSite site)
        {
            var lstWebs = new List<SPWeb>();
            var tmpWebsIds = new List<Guid>();

            Lists = new Dictionary<Guid, Dictionary<Guid, PTTreeNode>>();

            var processWebScope = Common.xc2string(sWebGuid) != ""
                && Common.xc2string(sWebGuid) != Guid.Empty.ToString()
                && sWebGuid.Length == Guid.Empty.ToString().Length
                && !Operation.AddChildSites4Processing;

            if (processWebScope && selection != null)
            {
                var nonWebNodes = selection.Cast<PTTreeNode>().Where(node => node.type != "WEB").ToList();
                processWebScope = nonWebNodes == null || !(nonWebNodes.Count > 0);
            }

            if (processWebScope)
            {
                var webScope = site.AllWebs[new Guid(sWebGuid)];
                lstWebs.Add(webScope);
            }
            else if (selection != null)
            {
                foreach (PTTreeNode nodeTemp in selection)
                {
                    if ((nodeTemp.FARMGUID == SPAccessCore.SPAccessC.GetCPFarm().Id) &&
                        (nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(site).Id) &&
                        (nodeTemp.SITEGUID == site.ID) &&
                        (nodeTemp.WEBGUID != Guid.Empty))
                    {
                        if (!tmpWebsIds.Contains(nodeTemp.WEBGUID) || nodeTemp.isList() || nodeTemp.type == "LISTITEM")
                        {
                            var iWeb = site.AllWebs[nodeTemp.WEBGUID];
                            if (!tmpWebsIds.Contains(nodeTemp.WEBGUID))
                            {
                                if (Operation.AddChildSites4Processing)
                                {
                                    if (nodeTemp.type == "WEB")
                                    {
                                        if (Belvovan.Core.Logic.Details.Details1.isSiteAccessible(iWeb, sCurrentUser, true, null, false))
                                        {
                                            lstWebs.Add(iWeb);
                                            tmpWebsIds.Add(nodeTemp.WEBGUID);
                                        }

                                        if (nodeTemp.AllChildren)
                                        {
                                            AddChildSitesRecursively(iWeb, lstWebs, tmpWebsIds);
                                        }
                                    }
                                }
                                else
                                {
                                    lstWebs.Add(iWeb);
                                    tmpWebsIds.Add(nodeTemp.WEBGUID);
                                }
                            }

                            if (nodeTemp.type == "LIB" ||
                                nodeTemp.type == "LIST")
                            {
                                var lists = Common.GetMember(Lists, nodeTemp.WEBGUID);

                                var blnWebKeyExisted = (lists != null);
                                if (lists == null)
                                {
                                    lists = new Dictionary<Guid, PTTreeNode>();
                                }

                                lists.Add(nodeTemp.guid, nodeTemp);

                                if (!blnWebKeyExisted)
                                {
                                    Lists.Add(nodeTemp.WEBGUID, lists);
                                }
                            }
                            else if (nodeTemp.type == "LISTITEM")
                            {
                                var itemsGroup = Common.GetMember(Items, nodeTemp.WEBGUID);

                                var blnWebKeyExisted = (itemsGroup != null);

                                if (itemsGroup == null)
                                {
                                    itemsGroup = new Dictionary<Guid, List<xcListFolder>>();
                                    Items.Add(nodeTemp.WEBGUID, itemsGroup);
                                }
                                var lists = Common.GetMember(itemsGroup, nodeTemp.guid);

                                if (!blnWebKeyExisted || lists == null)
                                {
                                    lists = new List<xcListFolder>();
                                    itemsGroup.Add(nodeTemp.guid, lists);
                                }

                                lists.AddRange(nodeTemp.ListFolders);
                            }
                        }
                    }
                }

            }

            return lstWebs;
        }

        /// <summary>
        /// Depth-first: adds every accessible descendant. Inaccessible webs are left out, but their
        /// children are still searched.
        /// </summary>
        private void AddChildSitesRecursively(IxcCPWeb iWeb, List<IxcCPWeb> iWebs, List<Guid> guids)
        {
            var webs = iWeb.GetWebs();

            foreach (IxcCPWeb w in webs)
            {
                if (Belvovan.Core.Logic.Details.Details1.isSiteAccessible(w, sCurrentUser, true, null, false))
                {
                    iWebs.Add(w);
                    guids.Add(w.ID);
                }

                if (w.GetWebs().Count > 0)
                {
                    AddChildSitesRecursively(w, iWebs, guids);
                }
            }
        }

        /// <summary>
        /// SPWeb-based version of the same depth-first search.
        /// </summary>
        [Obsolete]
        private void AddChildSitesRecursively(SPWeb web, List<SPWeb> webs, List<Guid> guids)
        {
            foreach (SPWeb w in web.Webs)
            {
                if (Belvovan.Core.Logic.Details.Details1.isSiteAccessible(w, sCurrentUser, true, null, false))
                {
                    webs.Add(w);
                    guids.Add(w.ID);
                }

                if (w.Webs.Count > 0)
                {
                    AddChildSitesRecursively(w, webs, guids);
                }
            }
        }

        /// <summary>
        /// True when a WEB node names this web by guid or WEBGUID. For sandbox jobs, also when a
        /// list or list-item node lies in this web of the same site collection and web application.
        /// </summary>
        public bool IsWebIncluded(IxcCPWeb iWeb)
        {        
            var blnIsWebIncluded = false;
            foreach (PTTreeNode node in selection)
            {
                //Want to hit all lists in the case of a listitem job as selection will be on different webs, so need to hit all of them 
                var sandboxIncluded = false;
                if(job != null && job.IsSandboxJob)
                {
                    sandboxIncluded = ((node.isList() || (node.type == "LISTITEM")) && node.WEBGUID == iWeb.ID);

                }
                if ((node.type == "WEB" && (node.guid == iWeb.ID || node.WEBGUID == iWeb.ID)) ||
                    ( sandboxIncluded &&
                     node.SITEGUID ==  iWeb.Site.ID &&
                     node.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iWeb.Site).Id))
                {
                    blnIsWebIncluded = true;
                    break;
                }
            }

            return blnIsWebIncluded;
        }

        /// <summary>
        /// Central scope test used at every level. It returns whether the object itself is
        /// selected, sets blnContinueProcessing when traversal should go on below it, and sets
        /// blnIncludeChanged when the match turned blnIncludeChildren on. Exclusions come first:
        /// excluded web applications outside partial discovery, discovery's own rule, and URL
        /// filters for site collections in full discovery.
        /// </summary>
        public bool IsObjectIncluded(object iObject, out bool blnIncludeChanged, out bool blnContinueProcessing)
        {
            bool blnFarm, blnWAP, blnSite, blnWeb;

            blnFarm = blnWAP = blnSite = blnWeb = false;

            SPTypes2.IxcCPWap iWAP;
            IxcCPSite iSite = null;
            IxcCPWeb iWeb = null;

            iWAP = iObject as SPTypes2.IxcCPWap;
            if (iWAP != null)
            {
                blnWAP = true;
            }
            else
            {
                iSite = iObject as SPTypes2.IxcCPSite;
                if (iSite != null)
                {
                    blnSite = true;
                }
                else
                {
                    iWeb = iObject as SPTypes2.IxcCPWeb;
                    if (iWeb != null)
                    {
                        blnWeb = true;
                    }
                    else
                    {
                        if (iObject is SPTypes2.IxcCPFarm)
                        {
                            blnFarm = true;
                        }
                    }
                }
            }

            // Defaults: no change, and continue unless a rule below says otherwise.
            blnIncludeChanged = false;
            blnContinueProcessing = true;

            var blnSkipping = (!isPartialDiscovery && blnWAP && WAPExclude.Contains(iWAP.Id));
            if (blnSkipping ||
               (isDiscovery && !((DiscoveryOperation)Operation).IsObjectIncluded(iObject)))
            {
                blnContinueProcessing = false;
                return false;
            }

            if (blnSite && URLExclude.Count > 0 && isDiscovery && !isPartialDiscovery && !DiscoveryOperation.IsUrlIncluded(iSite.Url, this))
            {
                blnContinueProcessing = false;
                return false;
            }

            // Everything is in when a report has no selection, or in full discovery outside
            // web-only jobs (except hosted client-OM runs with HOSTEDCLIENTRUN).
            if ((selection.Count == 0 && !isDiscovery) 
            || (isDiscovery && ((!SPAccessCore.SPAccessC.isHosted || !SPAccessCore.SPAccessC.isClientOM || !SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
                && (NotAWebParallelJob() && !blnSkipping && !isPartialDiscovery))))
            {
                return true;
            }

            // Inside a subtree whose children are included, every object is in.
            if (blnIncludeChildren)
            {
                return true;
            }

            // From here on an object continues only if it matches a selection node or lies on the
            // path to one.
            blnContinueProcessing = false;

            var blnObjectIncluded = false;

            foreach (PTTreeNode nodeTemp in selection)
            {
                // Nodes with an empty farm guid count as belonging to this farm.
                if ((nodeTemp.FARMGUID == Guid.Empty) || (nodeTemp.FARMGUID == SPAccessCore.SPAccessC.GetCPFarm().Id))
                {
                    if ((!blnObjectIncluded &&
                            ((nodeTemp.type == "FARM" && blnFarm) ||
                            (nodeTemp.type == "WAP" && blnWAP && nodeTemp.guid == iWAP.Id) ||
                            ((nodeTemp.type == "SITE" || nodeTemp.type == "ONEDRIVE") && blnSite && nodeTemp.guid == iSite.ID && nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iSite).Id))) ||
                        ((
                            nodeTemp.type == "WEB" ||
                            nodeTemp.type == "GROUP" ||
                            nodeTemp.type == "LIST" ||
                            nodeTemp.type == "LIB" ||
                            nodeTemp.type == "LISTITEM"
                            ) && blnWeb && (nodeTemp.guid == iWeb.ID || nodeTemp.WEBGUID == iWeb.ID) &&
                        (nodeTemp.SITEGUID == iWeb.GetSiteId() && nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iWeb.ParentSite).Id)))
                    {
                        blnObjectIncluded = true;

                        currentSelection = nodeTemp;

                        // A match includes all children for AllChildren nodes, ONEDRIVE nodes and,
                        // in reports, SITE nodes. Lists and list items never include children,
                        // since their content is chosen through Lists and Items.
                        var blnAllChildren = nodeTemp.AllChildren || nodeTemp.type == "ONEDRIVE";

                        if (nodeTemp.type == "SITE" && !isAction)
                        {
                            blnAllChildren = true;
                        }

                        if (nodeTemp.type == "LISTITEM" || nodeTemp.isList())
                        {
                            blnAllChildren = false;
                        }

                        blnIncludeChanged = blnAllChildren;
                        // Sets the shared flag directly. The caller turns it off when
                        // blnIncludeChanged comes back true, once that subtree is finished.
                        blnIncludeChildren = blnAllChildren;

                        blnContinueProcessing = true;
                    }

                    // Not selected itself, but containing a selected node (same web application,
                    // or same site collection and application) keeps traversal going. A farm
                    // always continues.
                    if (!blnObjectIncluded && blnContinueProcessing == false)
                    {
                        if ((blnFarm) || 
                            ((blnWAP && nodeTemp.WAPGUID == iWAP.Id) ||
                             (blnSite && (nodeTemp.SITEGUID == iSite.ID && nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iSite).Id) ||
                             (blnWeb && (nodeTemp.SITEGUID == iWeb.GetSiteId() && nodeTemp.WAPGUID == SPAccessCore.SPAccessC.GetCPWap(iWeb.ParentSite).Id)))))
                        {
                            // Find the parent selection
                            blnContinueProcessing = true;
                        }
                    }
                }
            }

            return blnObjectIncluded;
        }

        #region Exception Methods

        /// <summary>
        /// Static trace of message, exception text and stack, with no change to run state.
        /// </summary>
        public static void LogException(System.Exception exception, string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("{0}: '{1}' - '{2}'", message, exception.Message, exception.StackTrace), TraverseTimingSwitch);
        }

        /// <summary>
        /// Processes the exception.
        /// Create a method for logging failures and exceptions
        /// for the operations.
        /// </summary>
        /// <param name="ex">The ex.</param>        
        public void ProcessException(Exception ex, string message)
        {
            // When IsAbort() is true, the exception is wrapped and rethrown to end the run.
            // Otherwise both error flags are set, a ReportErrors flag is cached once per task for
            // reports and actions, the error is traced and, on premises, logged through
            // Common.LogError.
            if (IsAbort())
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("ProcessException: '{0}' - '{1}'", ex.Message, ex.StackTrace), TraverseTimingSwitch, 793);
                throw new Exception("", ex);
            }

            dfinishedwerrors = true;
            bTraversedWithErrors = true;

            if (!isDiscovery && !string.IsNullOrEmpty(taskID) && xcCache.getStoredCacheObject(REPORTERRORS + taskID, false) == null)
            {
                xcCache.StoreCacheObject(true, REPORTERRORS + taskID, (int)CoreCommon.GetNavigationTimeOut().TotalMinutes);
            }

            LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("{0}\r\n'{1}' - '{2}'", message, ex.Message, ex.StackTrace), TraverseTimingSwitch, 794);

            if (!SPAccessCore.SPAccessC.isHosted)
            {
                try
                {
                    Common.LogError(ex, "", "");
                }
                catch (Exception innerEx)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error,
                                           string.Format("Cannot log exception: {0}", innerEx.Message), TraverseTimingSwitch, 795);
                }
            }
        }

        /// <summary>
        /// Reports abort on error according to ABORTREPORTONERROR, actions always abort, and
        /// discovery follows AbortDiscoveryOnError.
        /// </summary>
        protected bool IsAbort()
        {
            return (!isDiscovery && (isAction || AbortReportOnError) || isDiscovery && AbortDiscoveryOnError);
        }

        #endregion        
     
        /// <summary>
        /// Marks as deleted each row whose first value is the string Value. A null table is ignored
        /// and errors are logged.
        /// </summary>
        internal void RemoveRow(ref DataTable dtCopy, string Value)
        {
            if (dtCopy == null)
            {
                return;
            }
            
            try
            {
                for (int i = 0; i < dtCopy.Rows.Count; i++)
                {
                    if (Value == dtCopy.Rows[i].ItemArray[0] as string)
                    {
                        dtCopy.Rows[i].Delete();
                    }
                }
            }
            catch (System.Exception exception)
            {
                LogException(exception, "RemoveRow Exception: Value = " + Value);
            }
        }


        /// <summary>
        /// Writes the data rows to the repository.
        /// </summary>
        /// <param name="dt">The data table.</param>
        /// <param name="TaskID">The task ID.</param>
        public static void  WriteRowsToRepository(DataTable dt, string TaskID)
        {
            // Validate the table 
            if (dt == null || dt.Rows.Count == 0) return;

            // Sends a copy of the table, wrapped in a DataSet named Wrapper4Tables, to the task's
            // repository list under the table's name. A null or empty table is ignored; the caller
            // clears the original after success.
            var ds = new DataSet("Wrapper4Tables");
            var ndt = dt.Copy(); 

            ds.Tables.Add(ndt);
            ConfigSetMethods.WriteToRepositoryList(TaskID, dt.TableName, ds);

            // Clear the rows since the data has been already written
            ndt.Rows.Clear();            
            ndt = null;
        }
        
        #region Culture Initialization

        /// <summary>
        /// Loads Resources.Reports from the App_GlobalResources assembly on first use and shares it
        /// across instances.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Resources.Reports", System.Reflection.Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Defaults to en-US and also sets the current thread's culture.
        /// </summary>
        public void InitCulture(String sCulture)
        {
            if (String.IsNullOrEmpty(sCulture))
            {
                sCulture = "en-US";
            }
            resourceCulture = new CultureInfo((sCulture));
            Thread.CurrentThread.CurrentCulture = resourceCulture;
        }

        /// <summary>
        /// Looks up "ltmp_" + template id; falls back to the id itself, and to the NA resource only
        /// when the id is empty.
        /// </summary>
        public string getListTemplateName(string TemplateId)
        {
            string sResult = ResourceManager.GetString("ltmp_" + TemplateId, resourceCulture);

            if (string.IsNullOrEmpty(sResult))
                sResult = TemplateId;

            if (string.IsNullOrEmpty(sResult))
                sResult = ResourceManager.GetString("NA", resourceCulture);
                        
            return sResult;
        }
        #endregion

        #region Discover Methods

        /// <summary>
        /// Gets the cached report.
        /// Sets up the data base and then decides which query to execute depending
        /// upon the level, the query string has already been built and is set of user's
        /// access
        /// </summary>
        /// <param name="guid">The sGUID.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public DataTable GetCachedReport(string guid, string type)
        {
            // Opens the admin connection and caps the row count at the limit plus one with SET
            // ROWCOUNT, so 500 becomes 501 and truncation can be detected. It then builds the
            // query, adds an external-users filter to USERRIGHTS when asked, reads into
            // TraverseSet and lets the operation post-process the table.
            string adminConnection = "xcAdmin";
            
            quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(adminConnection, dbman);

            if (ReportLimit > 0)
            {
                dbman.ExecuteSQL(adminConnection, "SET ROWCOUNT " + Common.xc2string(ReportLimit + 1));
            }

            var hshParm = new Dictionary<string, object>();

            string sQuery = GetSQL4Cached(guid, type, hshParm);

            DataTable dt;
            
            if (Operation.trv.sGOperationCode == "USERRIGHTS")
            {
                var rightsOp = Operation as UserRightsOperation;
                if (rightsOp != null && rightsOp.IsJustExternalUsers)
                {
                    sQuery = sQuery.Insert(sQuery.Length, "and USERRIGHTS.ISEXTERNAL IS NOT NULL");
                }
            }

            dt = dbman.GetDataTable("TraverseSet", adminConnection, sQuery, hshParm, true);

            Operation.ProcessCachedReportData(ref dt);            
            dbman.CloseConnection(adminConnection);

            return dt;
        }

        /// <summary>
        /// Turns a comma list of permission names into a column list. Known names map to
        /// USERRIGHTS.&lt;name&gt;, ANY is dropped, and unknown names together add USERRIGHTS.OTHER
        /// once. For example "READER,X,Y" gives "USERRIGHTS.READER,USERRIGHTS.OTHER". Names are
        /// compared case-sensitively; the empty check reads the limitPermission property, the split
        /// uses the argument.
        /// </summary>
        public string GetLimitPermissionFields(string limitPermissions)
        {
            var permissions = new string[] { "ANY",
                                             "ADMINISTRATOR", 
                                             "WEBDESIGNER", 
                                             "CONTRIBUTOR", 
                                             "READER",
                                             "EDITOR",
                                             "GUEST",
                                             "SITEADMIN"
                                           };

            var sbLimitSQL = new StringBuilder(500);

            if (limitPermission == "")
            {
                sbLimitSQL.Append("");
            }
            else
            {
                var perms = limitPermissions.Split(',');
                bool blnPermSelected = false;
                int nPermCount = 0;
                for (int i = 0; i < perms.Length; i++)
                {
                    bool blnSupported = false;
                    for (int j = 0; j < permissions.Length; j++)
                    {
                        if (perms[i] == permissions[j])
                        {
                            blnSupported = true;
                        }
                    }

                    if (blnSupported)
                    {
                        if (perms[i] != "ANY")
                        {
                            sbLimitSQL.Append("USERRIGHTS." + perms[i] + ",");
                            nPermCount++;
                        }
                    }
                    else
                    {
                        if (!blnPermSelected)
                        {
                            sbLimitSQL.Append("USERRIGHTS.OTHER,");
                            blnPermSelected = true;
                            nPermCount++;
                        }
                    }
                }
                if (nPermCount > 0)
                {
                    sbLimitSQL.Remove(sbLimitSQL.Length - 1, 1);
                }
            }

            return sbLimitSQL.ToString();

        }

        /// <summary>
        /// Same mapping with each column inside MAX(), for grouped queries: "READER,X" gives
        /// "MAX(USERRIGHTS.READER),MAX(USERRIGHTS.OTHER)".
        /// </summary>
        public string GetLimitMaxPermissionFields(string limitPermissions)
        {
            var permissions = new string[] { "ANY",
                                             "ADMINISTRATOR", 
                                             "WEBDESIGNER", 
                                             "CONTRIBUTOR", 
                                             "READER",
                                             "EDITOR",
                                             "GUEST",
                                             "SITEADMIN"
                                           };

            var sbLimitSQL = new StringBuilder(500);

            if (limitPermission == "")
            {
                sbLimitSQL.Append("");
            }
            else
            {
                var perms = limitPermissions.Split(',');
                bool blnPermSelected = false;
                int nPermCount = 0;
                for (int i = 0; i < perms.Length; i++)
                {
                    bool blnSupported = false;
                    for (int j = 0; j < permissions.Length; j++)
                    {
                        if (perms[i] == permissions[j])
                        {
                            blnSupported = true;
                        }
                    }

                    if (blnSupported)
                    {
                        if (perms[i] != "ANY")
                        {
                            sbLimitSQL.Append("MAX(USERRIGHTS." + perms[i] + "),");
                            nPermCount++;
                        }
                    }
                    else
                    {
                        if (!blnPermSelected)
                        {
                            sbLimitSQL.Append("MAX(USERRIGHTS.OTHER),");
                            blnPermSelected = true;
                            nPermCount++;
                        }
                    }
                }
                if (nPermCount > 0)
                {
                    sbLimitSQL.Remove(sbLimitSQL.Length - 1, 1);
                }
            }

            return sbLimitSQL.ToString();
        }

        /// <summary>
        /// Builds " AND (... OR ...) ". Known names require the column to be not null, ANY adds
        /// nothing, and each unknown name becomes a LIKE match on USERRIGHTS.OTHER with quotes
        /// doubled. The parenthesis closes only when something was added, so "ANY" alone gives an
        /// empty string and "READER,X" gives conditions for both.
        /// </summary>
        public string GetPermissionClause(string limitPermissions)
        {
            var permissions = new string[] { "ANY",
                                             "ADMINISTRATOR", 
                                             "WEBDESIGNER", 
                                             "CONTRIBUTOR", 
                                             "READER",
                                             "EDITOR",
                                             "GUEST",
                                             "SITEADMIN"
                                           };

            var sbLimitSQL = new StringBuilder(500);

            if (limitPermission == "")
            {
                sbLimitSQL.Append("");
            }
            else
            {
                var perms = limitPermissions.Split(',');
                string connect = " AND (";
                int nPermCount = 0;

                foreach (string t in perms)
                {
                    bool blnSupported = false;

                    for (int j = 0; j < permissions.Length; j++)
                    {
                        if (t == permissions[j])
                        {
                            blnSupported = true;
                        }
                    }

                    if (blnSupported)
                    {
                        if (t != "ANY")
                        {
                            sbLimitSQL.Append(connect + "USERRIGHTS." + t + " IS NOT NULL ");
                            connect = " OR ";
                        }
                        else
                        {
                            nPermCount--;
                        }
                    }
                    else
                    {
                        sbLimitSQL.Append(connect + "USERRIGHTS.OTHER like '%" + t.Replace("'", "''") + "%' ");
                        connect = " OR ";
                    }
                    nPermCount++;
                }

                if (nPermCount > 0)
                {
                    sbLimitSQL.Append(" ) ");
                }
            }

            return sbLimitSQL.ToString();
        }

        public string GetSQL4Cached(string guid, string type, Dictionary<string, object> hshParm)
        {
            if (selection != null && selection.Count > 0 && sGOperationCode != "GETCONTROLPOINTPOLICIES")
            {
                PTTreeNode topLevelNode = null;

                if (SPAccessCore.SPAccessC.isClientOM)
                {
                    object CommonScopeObj = xcCache.getStoredCacheObject("CommonScope" + taskID, false);
                    if (CommonScopeObj != null)
                    {
                        //We know we can cast safely here since we are responsible for writing this object into cache
                        topLevelNode = (PTTreeNode)CommonScopeObj;
                    }
                }
                else
                {
                    topLevelNode = SelectionCommon.getCommonScope(selection);
                    if (topLevelNode == null) topLevelNode = selection[0];
                }

                if (topLevelNode != null)
                {
                    type = topLevelNode.type;
                    guid = type == "FARM" ? SPAccessCore.SPAccessC.GetFarmId().ToString() : topLevelNode.guid.ToString();
                }
                else
                {
                    string msg = string.Format("common scope is was not found for selection list. Guid : {0} - Type : {0}", guid, type);
                    LoggingUtil.WriteTrace(TraceLevel.Warning, msg, TraverseDetailsSwitch);
                }
            }

            var sb = new StringBuilder(200);
            // For type SITE this is xcTopHierarchy.SITEGUID.
            var COL = "xcTopHierarchy." + type + "GUID";
            hshParm.Add("@GUID", guid);
            hshParm.Add("@REPCAP", Common.xc2string(ReportLimit + 1));

            if (Operation.CalculateDiscoveryOffset)
            {
                var showOpCode = sGOperationCode;
                if (showOpCode != "SUMMARYWAP") {
                    // The base query name is "GET_" plus the code from its fifth character on, so
                    // code ABCDSIZE uses GET_SIZE; SUMMARYWAP keeps its name and gets ONLINE
                    // appended under client OM.
                    showOpCode = "GET_" + sGOperationCode.Substring(4);
                }
                else
                {
                    hshParm.Add("@FARMGUID", FarmId);
                }

                ReportsCommon.LogDiscoveryExecutionDate(_asOfDate, _asOfDateEnd, showOpCode);
                asOfDate = _asOfDate;
                asOfDateEnd = _asOfDateEnd;

                hshParm.Add("@STARTDATE", asOfDate);
                hshParm.Add("@ENDDATE", asOfDateEnd);

                if (SPAccessCore.SPAccessC.isClientOM)
                    hshParm.Add("@isANL", 0);
                else
                    hshParm.Add("@isANL", 1);

                if (showOpCode == "SUMMARYWAP" && SPAccessCore.SPAccessC.isClientOM)
                {
                    showOpCode = string.Format("{0}{1}", showOpCode, "ONLINE");
                }

                // Query suppoted for the Discovery
                sb.Append(dbman.getSQL("SQL_Reports", showOpCode, null));
            }
            
            // Query supported for the UI (ACTION/REPORT)
            Operation.GetSQL4Cached(sb, guid, type, hshParm);

            sb.Replace("@COL", COL);

            AddSelectionWhere(sb, null, null, selection);

            // Farm administrator rights apply to these queries except USERRIGHTS and WEBPART*
            // operations.
            bool isFarmAdmin = oUser.isUserFarmAdministrator && (sGOperationCode != "USERRIGHTS") && !sGOperationCode.StartsWith("WEBPART");

            AddSecurity2SQL(sb, isFarmAdmin, DBManager, sCurrentUser, Operation.SiteLevelReport);

            return sb.ToString();
        }

        /// <summary>
        /// For the action classes to not need a user selection ds
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="pGuid"></param>
        /// <param name="pType"></param>
        /// <param name="selection"></param>
        public static void AddSelectionWhere(StringBuilder sb, string pGuid, string pType, List<PTTreeNode> selection)
        {
            AddSelectionWhere(sb, pGuid, pType, selection, "xcTopHierarchy");
        }

        /// <summary>
        /// ANL tables get no parent farm condition.
        /// </summary>
        public static void AddSelectionWhere(StringBuilder sb, string pGuid, string pType, List<PTTreeNode> selection, string sTablename)
        {
            var IPIncluded = !sTablename.StartsWith("ANL");

            AddSelectionWhere(sb, pGuid, pType, selection, sTablename, IPIncluded);
        }

        public static void AddSelectionWhere(StringBuilder sb, string pGuid, string pType, List<PTTreeNode> selection, string sTablename, bool IncludeParent )
        {
            AddSelectionWhere(sb, pGuid, pType, selection, sTablename, IncludeParent, false);
        }

        public static void AddSelectionWhere(StringBuilder sb, string pGuid, string pType, List<PTTreeNode> selection, string sTablename, bool IncludeParent, bool IncludeLists)
        {
            string name = sTablename;

            if (string.IsNullOrEmpty(name))
            {
                name = "";
            }
            else
            {
                if (name.IndexOf(".") < 0)
                {
                    name = name + ".";
                }
            }
            var sWheres = "";

            var lstFarm = new List<string>(); // Farms
            var lstFarmS = new List<string>(); // Site's farmguid
            var lstFarmW = new List<string>(); // Web's farmguid
            var lstFarmL = new List<string>(); // List's farmguid
            var lstWAP = new List<string>(); // WAPs
            var lstSite = new List<string>(); // Sites
            var lstWeb = new List<string>(); // Webs
            var lstLib = new List<string>(); // Lists

            if (sb.ToString().IndexOf("@SELECTION") >= 0)
            {
                foreach (PTTreeNode nodeTemp in selection)
                {
                    if (!SPAccessCore.SPAccessC.IsHomeFarm(nodeTemp.FARMGUID))
                    {
                        continue;
                    }
                    if ((nodeTemp.type == "FARM") && (!SPAccessCore.SPAccessC.IsHomeFarm(nodeTemp.guid)))
                    {
                        continue;
                    }
                    if (nodeTemp.type == "FARM" && pGuid != nodeTemp.guid.ToString())
                    {
                        lstFarm.Add(nodeTemp.guid.ToString());
                    }
                    else if (nodeTemp.type == "WAP" && pGuid != nodeTemp.guid.ToString())
                    {
                        lstWAP.Add(nodeTemp.guid.ToString());
                    }
                    else if (nodeTemp.type == "SITE" && pGuid != nodeTemp.guid.ToString())
                    {
                        lstSite.Add(nodeTemp.guid.ToString());

                        if (!lstFarmS.Contains(nodeTemp.FARMGUID.ToString()))
                        {
                            if (nodeTemp.FARMGUID != Guid.Empty) lstFarmS.Add(nodeTemp.FARMGUID.ToString());
                        }
                    }
                    else if (nodeTemp.type == "WEB" && pGuid != nodeTemp.guid.ToString())
                    {
                        lstWeb.Add(nodeTemp.guid.ToString());

                        if (!sTablename.StartsWith("ANL"))
                        {
                            if (!lstFarmW.Contains(nodeTemp.FARMGUID.ToString()))
                            {
                                if (nodeTemp.FARMGUID != Guid.Empty) lstFarmW.Add(nodeTemp.FARMGUID.ToString());
                            }
                        }
                    }
                    else if (nodeTemp.type == "LIST" || nodeTemp.type == "LIB")
                    {
                        if (pGuid != nodeTemp.guid.ToString())
                        {
                            if (IncludeLists)
                            {
                                lstLib.Add(nodeTemp.guid.ToString());
                                if (!lstFarmL.Contains(nodeTemp.FARMGUID.ToString()))
                                {
                                    if (nodeTemp.FARMGUID != Guid.Empty)
                                    {
                                        lstFarmL.Add(nodeTemp.FARMGUID.ToString());
                                    }
                                }
                            }
                            else
                            {
                                if (!lstWeb.Contains(nodeTemp.WEBGUID.ToString()))
                                {
                                    lstWeb.Add(nodeTemp.WEBGUID.ToString());
                                    if (!lstFarmW.Contains(nodeTemp.FARMGUID.ToString()))
                                    {
                                        if (nodeTemp.FARMGUID != Guid.Empty) lstFarmW.Add(nodeTemp.FARMGUID.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                var pSite = name + "SITEGUID in (";
                var sSeparator = " OR ";
                var sConnector = "";

                var pList = name + "LISTGUID in (";
                if (lstLib.Count > 0)
                {
                    var sListClause = xdata.xcDataManager.CreateInClause(lstLib, pList) + (IncludeParent && lstFarmL.Count > 0
                                   ? " and " +
                                     xdata.xcDataManager.CreateInClause(lstFarmL, name + "FARMGUID in (")
                                   : "");

                    if (lstSite.Count == 0 && lstWAP.Count == 0 && lstWeb.Count == 0)
                    {
                        sWheres += sListClause;
                    }
                    else
                    {
                        sWheres = sWheres + sListClause + " or ";
                    }
                }

                var pWeb = name + "WEBGUID in (";
                if (lstWeb.Count > 0)
                {
                    var sWebClause = xdata.xcDataManager.CreateInClause(lstWeb, pWeb) + (IncludeParent && lstFarmW.Count > 0
                                   ? " and " +
                                     xdata.xcDataManager.CreateInClause(lstFarmW, name + "FARMGUID in (")
                                   : "");

                    if (lstSite.Count == 0 && lstWAP.Count == 0)
                    {
                        sWheres += sWebClause;
                    }
                    else
                    {
                        sWheres = sWheres + sWebClause + " or ";
                    }
                }

                if (lstSite.Count > 0)
                {
                    sWheres = sWheres + xdata.xcDataManager.CreateInClause(lstSite, pSite) + (IncludeParent && lstFarmS.Count > 0
                                   ? " and " +
                                     xdata.xcDataManager.CreateInClause(lstFarmS, name + "FARMGUID in (")
                                   : "");
                    sConnector = sSeparator;
                }

                var pFarm = sConnector +
                            name + "FARMGUID in (";
                if (lstFarm.Count > 0)
                {
                    sWheres = sWheres + xdata.xcDataManager.CreateInClause(lstFarm, pFarm);
                    sConnector = sSeparator;
                }

                var pWap = sConnector + name + "WAPGUID in (";
                if (lstWAP.Count > 0)
                {
                    sWheres = sWheres + xdata.xcDataManager.CreateInClause(lstWAP, pWap);
                }

                if (sWheres != "")
                {
                    sWheres = " and (" + sWheres + ") ";
                }
            }

            // executes even if nothing in selection list
            sb.Replace("@SELECTION", sWheres);
            
        }

        /// <summary>
        /// Method to Pass Admin Permissions for Farm admins .
        /// </summary>
        /// <param name="sb">The sb.</param>
        /// <param name="isUserFarmAdmin">Whether the user is a farm administrator.</param>
        /// <param name="dbman">The dbman.</param>
        /// <param name="user">The user.</param>
        public static void AddSecurity2SQL(StringBuilder sb, bool isUserFarmAdmin, WebDataManager dbman, string user, bool isSiteReport = false)
        {
            // Replaces @xcTopHierarchy with the user's security query: ADD_ADMIN_SECURITY for a
            // report security override, or for a farm administrator when SUPERADMIN parses true,
            // otherwise ADD_SECURITY, filtering on isAdmin, isSiteAdmin for site reports, or
            // isReader for the permission-checked override. First, xcAdminAccess column references
            // are rewritten: full override users see 1, permission-checked override users use
            // isReader, and site reports by users whose permission is not exactly ManageWeb use
            // isSiteAdmin.
            string changeUser = SPAccessCore.CoreSPCompatible.DeClaimName((SPWeb)null, user);

            if (sb.ToString().IndexOf("@xcTopHierarchy") > 0)
            {
                var up = RelaxedS.GetCPUserValues(changeUser);

                var commandName = "xcTopHierarchy";
                var file = "ADD_SECURITY";
                var column = "isAdmin";
                var replacements = new Dictionary<string, string>();

                if (isSiteReport) column = "isSiteAdmin";

                if (up.isRSOverrideWithPermChecked)
                {
                    column = "isReader";
                }

                if (up.isUserFarmAdministrator || up.isReportSecurityOverride)
                {
                    bool bSuperDuperAdmin;
                    bool.TryParse(CoreCommon.getAppSettings("SUPERADMIN"), out bSuperDuperAdmin);
                    if (up.isReportSecurityOverride || bSuperDuperAdmin)
                    {
                        file = "ADD_ADMIN_SECURITY";
                    }
                }

                var siteAdminColumn = "xcAdminAccess.isSiteAdmin";
                var adminColumn = "xcAdminAccess.isAdmin";
                var readerColumn = "xcAdminAccess.isReader";

                if (up.isReportSecurityOverride)
                {
                    replacements.Add(siteAdminColumn + ",", "");
                    replacements.Add(siteAdminColumn, "1");
                    ReplaceIsAdmin(sb, replacements, adminColumn, "1");
                }
                else if (up.isRSOverrideWithPermChecked)
                {
                    replacements.Add(siteAdminColumn, readerColumn);
                    ReplaceIsAdmin(sb, replacements, adminColumn, readerColumn);
                }
                else if (isSiteReport && (long)Common.GetCPUserPermission() != (long)SPBasePermissions.ManageWeb)
                {
                    ReplaceIsAdmin(sb, replacements, adminColumn, siteAdminColumn);
                }

                foreach (var key in replacements.Keys)
                {
                    sb.Replace(key, replacements[key]);
                }

                var parameters = new Dictionary<string, object>();
                parameters.Add("@AdminColumn", column);
                parameters.Add("@UserName", changeUser.ToLower());

                commandName = dbman.getSQL("SQL_Reports", file, parameters);
                sb.Replace("@xcTopHierarchy", commandName);
            }
            else
            {
                // Queries without the security marker only get the lower-cased user name, with
                // quotes doubled, in place of @USERNAMETOP.
                if (sb.ToString().Contains("@USERNAMETOP"))
                {
                    sb.Replace("@USERNAMETOP", changeUser.ToLower().Replace("'", "''"));
                }
            }
        }

        /// <summary>
        /// Chooses how to substitute xcAdminAccess.isAdmin from how the query uses it: inside MAX()
        /// the alias follows the closing parenthesis, in a bit-and expression no alias is added,
        /// otherwise the value gets "as isAdmin". With replaceWith "1",
        /// "MAX(xcAdminAccess.isAdmin)" becomes "MAX(1) as isAdmin".
        /// </summary>
        private static void ReplaceIsAdmin(StringBuilder sb, Dictionary<string, string> dReplace, string isAdmin, string replaceWith)
        {
            if (sb.ToString().Contains("MAX(xcAdminAccess.isAdmin)"))
            {
                dReplace.Add(isAdmin + ")", replaceWith + ") as isAdmin");
                return;
            }

            if (sb.ToString().Contains("xcAdminAccess.isAdmin &"))
            {
                dReplace.Add(isAdmin, replaceWith + " ");
                return;
            }

            dReplace.Add(isAdmin, replaceWith + " as isAdmin");
        }
        #endregion

        
        #region Discovery database methods
        // create table to store data
        public DataTable InitializeDiscoveryTable(string TableName)
        {
            // Registering a name twice throws, which is why DiscoveryTable checks TableVault
            // first.
            DataTable dt = InitializeDataTable(TableName);
            TableVault.Add(TableName, dt);
            return dt;
        }

        /// <summary>
        /// Gets the schema of &lt;name&gt;_MIRROR without rows: FMTONLY ON returns metadata only,
        /// and WHERE 1=2 matches nothing. FMTONLY is switched off again on the DISCOVERY
        /// connection.
        /// </summary>
        public virtual DataTable InitializeDataTable(string TableName)
        {
            var stsql = "SET FMTONLY ON";

            dbman.ExecuteSQL(DISCOVERYCONN, stsql);

            var SQL = " select * from " + TableName + "_MIRROR where 1=2";

            DataTable dt = dbman.GetDataTable(TableName, DISCOVERYCONN, SQL, null);

            stsql = "SET FMTONLY OFF";

            dbman.ExecuteSQL(DISCOVERYCONN, stsql);

            AddTabletoDataSet(dt);

            return dt;
        }

        /// <summary>
        /// Only client OM and parallel runs collect tables in dsEncloser, since that is what gets
        /// cached and merged. A table with the same name is replaced.
        /// </summary>
        public void AddTabletoDataSet(DataTable dt)
        {
            if (!SPAccessCore.SPAccessC.isClientOM && !IsParallelProcessing) return;

            if (dsEncloser.Tables.Contains(dt.TableName))
                dsEncloser.Tables.Remove(dt.TableName);

            dsEncloser.Tables.Add(dt);
        }

        /// <summary>
        /// Creates and registers the table on first request.
        /// </summary>
        public DataTable DiscoveryTable(string name)
        {
            if (!TableVault.ContainsKey(name))
            {
                InitializeDiscoveryTable(name);
            }

            return TableVault[name];
        }

        /// <summary>
        /// Tables needing a fresh row when moving to the next object at a level: five up to SITE,
        /// three at WEB, only USERRIGHTS at USER, and xcTopHierarchy below. RenewRow returns the
        /// row of the first entry.
        /// </summary>
        internal string[] GetRenewalNames(SPLevel level)
        {
            if (level <= SPLevel.SITE)
            {
                return new[] { "xcTopHierarchy", "xcSiteInfo", "USERRIGHTS", "WEBPARTS", "WAPRIGHTS" };
            }
            else if (level == SPLevel.WEB)
            {
                return new[] { "xcTopHierarchy", "USERRIGHTS", "WEBPARTS" };
            }
            else if (level == SPLevel.USER)
            {
                // Added User Row, to get the duplicate row data replicated at same level tables
                return new[] { "USERRIGHTS" };
            }

            return new[] { "xcTopHierarchy" };
        }

        /// <summary>
        /// Returns the current row for a discovery table from RowVault, creating and registering a
        /// new row the first time; the passed row is also registered under its own table name. The
        /// returned row then gets farm, web application, site and web guids copied from workRow
        /// wherever both tables have the column.
        /// </summary>
        internal DataRow GetWorkRow(string sTableName, DataRow workRow)
        {
            if (!RowVault.ContainsKey(workRow.Table.TableName))
            {
                RowVault.Add(workRow.Table.TableName, workRow);
            }

            DataRow row = null;
            DataTable table = DiscoveryTable(sTableName);

            if (RowVault.ContainsKey(sTableName))
            {
                row = RowVault[sTableName];
            }
            else
            {
                if (workRow.Table.TableName == sTableName)
                {
                    row = workRow;
                }
                else
                {
                    row = table.NewRow();
                    InitializeDiscoveryTaskId(row);
                }

                RowVault.Add(sTableName, row);
            }

            if (table.Columns["WAPGUID"] != null && workRow.Table.Columns["WAPGUID"] != null)
            {
                row["WAPGUID"] = workRow["WAPGUID"];
            }

            if (table.Columns["SITEGUID"] != null && workRow.Table.Columns["SITEGUID"] != null)
            {
                row["SITEGUID"] = workRow["SITEGUID"];
            }

            if (table.Columns["WEBGUID"] != null && workRow.Table.Columns["WEBGUID"] != null)
            {
                row["WEBGUID"] = workRow["WEBGUID"];
            }

            if (table.Columns["FARMGUID"] != null && workRow.Table.Columns["FARMGUID"] != null)
            {
                row["FARMGUID"] = workRow["FARMGUID"];
            }

            return row;
        }
        #endregion

        #region Mirroring

        /// <summary>
        /// Fills the shared UserIds map once per process, mapping logins to ids from the discovery
        /// user table. Client OM leaves it empty. With PureSP or MVC the configuration root site is
        /// reopened with elevated privileges in the working zone; otherwise CPWeb is read.
        /// </summary>
        public virtual void GetUsersInfo()
        {
            if (UserIds == null)
            {
                UserIds = new Dictionary<string, int>();

                if ( SPAccessCore.SPAccessC.isClientOM)
                {
                    return;
                }

                if (SNames.IsTrue("PureSP") || CoreCommon.isMVC)
                {
                    var sWeb = SPAccessCore.SPAccessC.GetCPConfigurationRootSite();

                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        var zone = SPAccessCore.SPAccessC.GetWorkingZone(isDiscovery);
                        using (var siteCollection = new SPSite(sWeb.Site.ID, zone))
                        {
                            using (SPWeb siteRootWeb = siteCollection.OpenWeb())
                            {
                                GetUsersInfoFromWeb(siteRootWeb);
                            }
                        }
                    });
                }
                else
                {
                    GetUsersInfoFromWeb(CPWeb);
                }
            }
        }

        private void GetUsersInfoFromWeb(SPWeb oWeb)
        {
            if (oWeb != null)
            {
                foreach (SPUser user in oWeb.AllUsers)
                {
                    var userLogin = SPAccessCore.CoreSPCompatible.DeClaimName(oWeb, user);

                    // Domain groups are expanded to their members only when ProcessADGroupBAdmins
                    // is true; otherwise they are left out.
                    if (user.IsDomainGroup)
                    {
                        string sError = string.Empty;

                        bool processADGroups = false;
                        bool.TryParse(CoreCommon.getAppSettings("ProcessADGroupBAdmins"), out processADGroups);

                        if (processADGroups)
                        {
                            var result = ActDirGroupUser.GetGroupData(userLogin, ref sError);
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "GetUsersInfo: Errors while processing group members for " + userLogin + " Errors: " + sError, TraverseDetailsSwitch);

                            if (result != null)
                            {
                                foreach (DataRow row in result.Table.Rows)
                                {
                                    AddUserId(row[0].ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        AddUserId(userLogin);
                    }
                }
            }
        }

        /// <summary>
        /// The system account is replaced by the web application's pool account, and built-in
        /// accounts are dropped. The first id stored for a lower-cased login is kept.
        /// </summary>
        private void AddUserId(string loginName)
        {
            var sUser = loginName.ToLower();
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetUsersInfo- AddUserId: User " + sUser, TraverseDetailsSwitch);

            if (sUser == @"sharepoint\system")
            {
                loginName = CPSite.WebApplication.ApplicationPool.Username;
                sUser = loginName.ToLower();
            }

            if (!IncludeCPAdmin(sUser))
            {
                return;
            }

            var id = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(loginName, dbman, DISCOVERYCONN);

            if (!UserIds.ContainsKey(sUser))
            {
                UserIds.Add(sUser, id);
            }
        }

        /// <summary>
        /// Excludes logins starting with the sharepoint\ or nt authority\ prefixes and the
        /// all-authenticated group.
        /// </summary>
        private bool IncludeCPAdmin(string lower)
        {
            return !(lower.StartsWith(@"sharepoint\") || lower.StartsWith("nt authority\\") || lower.StartsWith("all authenticated"));
        }

        internal void Sleep()
        {
            Common.Sleep(iDiscoverySleep);
        }
        #endregion

        #region Cleanup Methods         
        
        /// <summary>
        /// Loads the configuration root site and web, ignoring failures. Without them it falls back
        /// to the site at the current request URL minus its last segment, so a path ending
        /// a/b/page.aspx opens a/b; this fallback needs an HTTP request.
        /// </summary>
        internal void GetCPSite()
        {
            if (lCPWeb == null)
            {
                // ALERT | Disposable | Object returned must be disposed. 
                try
                {
                    lCPWeb = SPAccessCore.SPAccessC.GetCPConfigurationRootSite();
                    lCPSite = SPAccessCore.SPAccessC.GetCPConfigurationRootSite().Site;
                }
                catch (Exception)
                {
                }                
            }

            if (lCPWeb == null)
            {
                var url = System.Web.HttpContext.Current.Request.Url.ToString();
                var i = url.LastIndexOf("/");

                if (i > 0)
                {
                    url = url.Substring(0, i);
                }

                lCPSite = new SPSite(url);
                lCPWeb = CPSite.RootWeb;
            }
        }
        #endregion 
      
        #region IDisposable Members

        /// <summary>
        /// Releases dsEncloser, the configuration site and web, a disposable operation, and all
        /// dbman connections.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dsEncloser != null)
                {
                    dsEncloser.Dispose();
                }

                if(lCPWeb != null)
                {
                    lCPWeb.Dispose();
                }

                if(lCPSite != null)
                {
                    lCPSite.Dispose();
                }

                var iDisp = Operation as IDisposable;
                if (iDisp != null)
                {
                    iDisp.Dispose();
                }

                if(dbman != null)
                {
                    dbman.CloseAll();
                }
            }
        }
        #endregion

        #region Parallel Processing

        /// <summary>
        /// The old value is checked before assignment: a counter that was -1 has its cache entry
        /// removed instead of overwritten.
        /// </summary>
        void SetCounter<T>(ref T counter, string CounterName, T value)
        {
            SetCacheVar(ref counter, CounterName, CoreCommon.xc2long(counter) == -1, true, value);
        }

        /// <summary>
        /// Counters are site-level cache variables defaulting to 0.
        /// </summary>
        T GetCounter<T>(T counter, string CounterName)
        {
            return GetCacheVar(counter, CounterName, default(T), true);
        }

        /// <summary>
        /// Always updates the field. In parallel runs with a task id it also stores the value in
        /// the cache without expiry, or evicts the entry when Remove is set or the value is null.
        /// Site-level variables are shared only once CurrentSiteId is known.
        /// </summary>
        internal void SetCacheVar<T>(ref T ThisVar, String VarName, bool Remove, bool isSiteLevelVar, T value)
        {
            ThisVar = value;

            if (IsParallelProcessing && !string.IsNullOrEmpty(taskID))
            {
                if (!isSiteLevelVar || CurrentSiteId != Guid.Empty)
                {
                    var varName = GetParallelCacheKey(VarName, isSiteLevelVar);

                    if (Remove || value == null)
                    {
                        xcCache.getStoredCacheObject(varName, true);
                    }
                    else
                    {
                        xcCache.StoreCacheObject(ThisVar, varName, -1);
                    }
                }
            }
        }

        /// <summary>
        /// In parallel runs with a task id it returns the cached value, seeding the cache from the
        /// field, or the default, when there is no entry, so the first reader publishes its local
        /// value. Otherwise, and for site-level variables before CurrentSiteId is set, it returns
        /// the field.
        /// </summary>
        internal T GetCacheVar<T>(T ThisVar, String VarName, T DefaultValue, bool isSiteLevelVar)
        {
            if (IsParallelProcessing && !string.IsNullOrEmpty(taskID))
            {
                if (!isSiteLevelVar || CurrentSiteId != Guid.Empty)
                {                   
                    var varName = GetParallelCacheKey(VarName, isSiteLevelVar);

                    var cacheObj = xcCache.getStoredCacheObject(varName, false);

                    if (cacheObj == null)
                    {
                        if (DefaultValue != null || ThisVar != null)
                        {
                            xcCache.StoreCacheObject(ThisVar != null ? ThisVar : DefaultValue, varName, -1);
                            cacheObj = xcCache.getStoredCacheObject(varName, false);
                        }
                    }

                    ThisVar = (T)cacheObj;
                }
            }

            return ThisVar;
        }

        /// <summary>
        /// The key is name + task id, plus the site id for site-level variables, e.g. "SitesCount"
        /// + task + site guid. Each key is remembered per task in CacheNames4Removal for cleanup.
        /// </summary>
        private string GetParallelCacheKey(String VarName, bool isSiteLevelVar)
        {
            string varName = VarName + taskID + (isSiteLevelVar ? CurrentSiteId.ToString() : "");

            if (!CacheNames4Removal.ContainsKey(taskID))
            {
                var key = new List<string> { varName };
                CacheNames4Removal.Add(taskID, key);
            }
            else
            {
                var k = CacheNames4Removal[taskID];

                if (!k.Contains(varName))
                {
                    k.Add(varName);
                }
            }

            return varName;
        }

        /// <summary>
        /// Removes parallel variables from cache for the current task.
        /// </summary>
        private void RemoveParallelCache4Task()
        {
            // Partial jobs share keys with the parent, so only the parent evicts them. The key
            // list is copied before the loop, and a failure for one key does not stop the rest.
            if (IsWithinParallelProcess)
            {
                return;
            }

            if (!string.IsNullOrEmpty(taskID) && ParallelProcessingAllowed && CacheNames4Removal.ContainsKey(taskID))
            {
                try
                {
                    //Let us have a local copy
                    var keys = CacheNames4Removal[taskID];
                    var CacheNamesss = new List<String>();
                    CacheNamesss.AddRange(keys);

                    foreach (var key in CacheNamesss)
                    {
                        if (key == null) continue;

                        try
                        {
                            xcCache.getStoredCacheObject(key, true);
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Removing tasks from parallel cache failed for " + taskID + ", key = " + key + ": " + ex.ToString(),TraverseTimingSwitch);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "Removing tasks from parallel cache failed for " + taskID + ": " + ex.ToString(),TraverseTimingSwitch);
                }
            }
        }
       
        /// <summary>
        /// Read from the MaxParallelProcs setting and kept in a static until SetCurrentUser resets
        /// it. A value of 1 or less disables parallel processing.
        /// </summary>
        public static int MaxParallelProcs
        {
            get
            {
                if (maxParallelProcs == -1)
                {
                    maxParallelProcs = (int)CoreCommon.xc2long(CoreCommon.getAppSettings("MaxParallelProcs"));
                }
                return maxParallelProcs;
            }
        }

        public static bool ParallelDiscovery
        {
            get
            {
                return GetParallelSetting(parallelDiscovery, "D");
            }
        }

        public static bool ParallelActions
        {
            get
            {
                return GetParallelSetting(parallelActions, "A");
            }
        }

        public static bool ParallelReports
        {
            get
            {
                return GetParallelSetting(parallelReports, "R");
            }
        }

        /// <summary>
        /// Parallelism for a kind of run (D discovery, A actions, R reports) needs MaxParallelProcs
        /// above 1 and the ParallelProcs setting to contain the letter, in any case; discovery is
        /// also on when the setting is empty. With MaxParallelProcs 4 and ParallelProcs "dr",
        /// discovery and reports run in parallel, actions do not.
        /// </summary>
        private static bool GetParallelSetting(bool? parallelSetting, string Letter)
        {
            if (!parallelSetting.HasValue)
            {
                parallelSetting = false;

                if (Traverse.MaxParallelProcs > 1)
                {
                    string parallelProcs = CoreCommon.getAppSettings(SNames.ParallelProcs).ToUpper();

                    // It's OK if ParallelProcs is not set for Discovery
                    if ((parallelProcs == "" && Letter == "D") || parallelProcs.IndexOf(Letter) >= 0)
                    {
                        parallelSetting = true;
                    }
                }
            }

            return parallelSetting.Value;
        }

        /// <summary>
        /// Never for online runs.
        /// </summary>
        public static bool ParallelProcessingAllowed
        {
            get { return !SPAccessC.isOnline && Traverse.MaxParallelProcs > 1; }
        }

        /// <summary>
        /// True when parallel processing is allowed and either no operation is set yet, or the
        /// operation permits it and the setting for its kind of run is on.
        /// </summary>
        public bool IsParallelProcessing
        {
            get
            {
                return ParallelProcessingAllowed
                    && (Operation == null || Operation.AllowParallelProcessing
                        && ((Operation is DiscoveryOperation && Traverse.ParallelDiscovery)
                            || (!(Operation is DiscoveryOperation)
                                && ((isAction && Traverse.ParallelActions) || (!isAction && Traverse.ParallelReports))
                            )
                        )
                    );                        
            }
        }

        /// <summary>
        /// True when this instance runs a partial job created by AddJob4WCF rather than the parent
        /// run.
        /// </summary>
        public bool IsWithinParallelProcess
        {
            get
            {
                return job != null && job.IsPartialJob;
            }
        }
        #endregion
    }      
    #endregion
}
