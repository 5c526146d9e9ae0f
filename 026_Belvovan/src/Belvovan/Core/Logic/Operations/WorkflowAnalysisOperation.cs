/*
 * Builds a SharePoint workflow report as a single DataTable. Depending on _ShowInstances it holds
 * either one summary row per workflow association or one row per workflow instance, and instances
 * are filtered by status, start and end bounds, duration, inactivity and assigned users, while
 * lists are filtered by versioning, type and title. GetWorkflowAnalysis stores the filters in
 * fields, creates the table and runs a farm traversal with this instance. The override methods
 * then add web-level rows from site workflows and list-level rows from associations or item
 * workflows, with ProcessSiteCollectionReport first storing the workflow manager that item lookups
 * need. Every candidate instance passes through ValidateRow, and the report row cap is checked
 * against the table's row count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using galsaRio.Reports;
using System.Linq;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Workflow Operation.
    /// </summary>
    public class WorkflowAnalysisOperation : OperationBase, IDisposable
   {
       /// <summary>
       /// Backing field of the VersionHistoryType property. While it is null,
       /// ValidateListBasedOnSearchParameters skips the versioning check entirely and the three
       /// version flags below are not consulted.
       /// </summary>
       private VersionHistoryType? _versionHistoryType;
       /// <summary>
       /// Workflow manager of the site collection most recently passed to
       /// ProcessSiteCollectionReport. ProcessItemNames reads item workflows and workflow tasks
       /// through it, so that override must have run for the current site collection before any of
       /// its list items are processed.
       /// </summary>
       private SPWorkflowManager wfMgr;
       /// <summary>
       /// Static map from each workflow state to its enum name, filled by the constructor and
       /// shared by every instance. GetWorkflowStateText returns these untranslated names, and the
       /// status, running and done filters compare against them.
       /// </summary>
       private static Dictionary<SPWorkflowState, string> dictStates = new Dictionary<SPWorkflowState, string>();
       /// <summary>
       /// Static map from each workflow state to a resource key, used when GetWorkflowStateText is
       /// asked to translate. It is filled together with dictStates, keyed by the same states, and
       /// only ever grows.
       /// </summary>
       private static Dictionary<SPWorkflowState, string> dictStatesTranslated = new Dictionary<SPWorkflowState, string>();
       /// <summary>
       /// The report table.
       /// </summary>
       private DataTable _reportTable;

      /// <summary>
       /// List of choosen list types.
      /// </summary>
      private List<string> _validListTypes;
      /// <summary>
       /// The _ filter by users.
      /// </summary>
      private List<string> _FilterByUsers;
      /// <summary>
       /// The _ filter by status.
      /// </summary>
      private List<string> _FilterByStatus;
       /// <summary>
       /// The _ show instances.
      /// </summary>
      private bool _ShowInstances;
       /// <summary>
        /// The _is multifarm selection.
       /// </summary>
       private bool _isMultifarmSelection;
       /// <summary>
        /// The name of the list.
       /// </summary>
       private string _listName;

       /// <summary>
        /// The duration.
       /// </summary>
      private int _Duration;
       /// <summary>
       /// The inactive days.
      /// </summary>
      private int _InactiveDays;
       /// <summary>
        /// The started after.
       /// </summary>
       private string _StartedAfter;
       /// <summary>
        /// The ended before.
       /// </summary>
       private string _EndedBefore;
       /// <summary>
        /// The enable major versions.
       /// </summary>
       private bool _enableMajorVersions;
       /// <summary>
        /// The enable minor versions.
       /// </summary>
       private bool _enableMinorVersions;
       /// <summary>
        /// The enable major or minor versions.
       /// </summary>
       private bool _enableMajorOrMinorVersions;

       /// <summary>
       /// The workflow states text
       /// </summary>
       private List<string> WorkflowStatesText = new List<string>
           {
              SPWorkflowState.Cancelled.ToString(),
              SPWorkflowState.Completed.ToString(),
              SPWorkflowState.Expired.ToString(),
              SPWorkflowState.Expiring.ToString(),
              SPWorkflowState.Faulting.ToString(),
              SPWorkflowState.HasNewEvents.ToString(),
              SPWorkflowState.Locked.ToString(),
              SPWorkflowState.NotStarted.ToString(),
              SPWorkflowState.Orphaned.ToString(),
              SPWorkflowState.Running.ToString(),
              SPWorkflowState.Suspended.ToString(),
              SPWorkflowState.Terminated.ToString()
           };
       /// <summary>
       /// The workflow states resource
       /// </summary>
       private List<string> WorkflowStatesResource = new List<string>
           {
              "SPCancelled",
              "SPCompleted",
              "SPExpired",
              "SPExpiring",
              "SPFaulting",
              "SPHasNewEvents",
              "SPLocked",
              "SPNotStarted",
              "SPOrphaned",
              "SPRunning",
              "SPSuspended",
              "SPTerminated"

           };
       /// <summary>
        /// The workflow states.
       /// </summary>
       private List<SPWorkflowState> WorkflowStates = new List<SPWorkflowState>
           {
              SPWorkflowState.Cancelled,
              SPWorkflowState.Completed,
              SPWorkflowState.Expired,
              SPWorkflowState.Expiring,
              SPWorkflowState.Faulting,
              SPWorkflowState.HasNewEvents,
              SPWorkflowState.Locked,
              SPWorkflowState.NotStarted,
              SPWorkflowState.Orphaned,
              SPWorkflowState.Running,
              SPWorkflowState.Suspended,
              SPWorkflowState.Terminated
           };
       /// <summary>
        /// The current states.
       /// </summary>
       private List<string> CurrentStates = new List<string>();
       /// <summary>
        /// The _ list running.
       /// </summary>
       private List<string> _ListRunning = new List<string> { SPWorkflowState.Running.ToString() };
       /// <summary>
        /// The _dict list wf templates.
       /// </summary>
       private Dictionary<Guid, string> _dictListWfTemplates = new Dictionary<Guid, string>();
       /// <summary>
        /// The _ done status.
       /// </summary>
       private List<string> _DoneStatus = new List<string> { SPWorkflowState.Cancelled.ToString(), SPWorkflowState.Completed.ToString(), SPWorkflowState.Expired.ToString(), SPWorkflowState.Orphaned.ToString(), SPWorkflowState.Terminated.ToString() };
       /// <summary>
       /// Represents a WorkflowAnalysisOperation Type.
       /// </summary>
       public enum WorkflowType { OOB, Nintex, SPD, Other, None };
       /// <summary>
       /// Gets or sets the type of the version history.
       /// </summary>
       private VersionHistoryType? VersionHistoryType
       {
           get
           {
               return _versionHistoryType;
           }
           set
           {
               // Setting the value also sets the three version flags that
               // ValidateListBasedOnSearchParameters compares with each list. Setting null stores
               // null and leaves the flags as they were; they are then ignored because the check
               // tests HasValue first.
               _versionHistoryType = value;
               if (_versionHistoryType.HasValue)
               {
                   // Example: MajorVersions gives major true, minor false and any false, so a list
                   // passes only with EnableVersioning on and EnableMinorVersions off.
                   switch (value.Value)
                   {
                       case galsaRio.Logic.VersionHistoryType.NoVersioning:
                           _enableMajorVersions = false;
                           _enableMinorVersions = false;
                           _enableMajorOrMinorVersions = false;
                           break;
                       case galsaRio.Logic.VersionHistoryType.MajorVersions:
                           _enableMajorVersions = true;
                           _enableMinorVersions = false;
                           _enableMajorOrMinorVersions = false;
                           break;
                       case galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions:
                           _enableMajorVersions = true;
                           _enableMinorVersions = true;
                           _enableMajorOrMinorVersions = false;
                           break;
                       // AnyVersioning sets only the any flag and leaves the major and minor flags
                       // unchanged; they are not read while that flag is true, and each of the
                       // other three cases resets it to false.
                       case galsaRio.Logic.VersionHistoryType.AnyVersioning:
                           _enableMajorOrMinorVersions = true;
                           break;
                   }
               }
           }
       }

       /// <summary>
       /// Constructor.
       /// </summary>
       public WorkflowAnalysisOperation()
       {
           var tmp = xcAdminResources.ResourceManager;

           // Configures the base operation to process lists, report at site level and run without
           // parallel processing; the callbacks below share mutable fields such as wfMgr,
           // CurrentStates and _dictListWfTemplates across calls.
           ProcessLists = true;
           SiteLevelReport = true;
           AllowParallelProcessing = false;

           // The three state lists are paired by index, so WorkflowStates[i],
           // WorkflowStatesText[i] and WorkflowStatesResource[i] must describe the same state.
           // They must keep the same order and length; a shift would map a state to the wrong
           // text, and a shorter text list would throw when the loop runs past it.
           for (int iCount = 0; iCount < WorkflowStates.Count; iCount++)
           {
               // The ContainsKey guards make repeated construction harmless: the first instance
               // fills the static maps and later instances find every key already present.
               if (!dictStates.ContainsKey(WorkflowStates[iCount]))
               {
                   dictStates.Add(WorkflowStates[iCount], WorkflowStatesText[iCount]);
               }
               if (!dictStatesTranslated.ContainsKey(WorkflowStates[iCount]))
               {
                   dictStatesTranslated.Add(WorkflowStates[iCount], WorkflowStatesResource[iCount]);
               }
           }

       }

       /// <summary>
       /// Builds the dataset with the help of the other methods in this class
       /// </summary>
       /// <param name="inactiveDays">Inactive days.</param>
       /// <param name="duration">The durtion.</param>
       /// <param name="Users">Users.</param>
       /// <param name="Status">Status.</param>
       /// <param name="listName">List Name.</param>
       /// <param name="validListTypes">Valid List Types.</param>
       /// <param name="StartedAfter">Started after.</param>
       /// <param name="EndedBefore">Ended before.</param>
       /// <param name="ShowInstances">Show instances.</param>
       /// <param name="commonSelection">Common selection.</param>
       /// <param name="selection">Selection.</param>
       /// <returns>The dataset to be displayed on frontend.</returns>
       public DataSet GetWorkflowAnalysis(int inactiveDays, int duration, string Users, string Status, string listName, List<string> validListTypes, string StartedAfter,
          string EndedBefore, Boolean ShowInstances, PTTreeNode commonSelection, List<PTTreeNode> selection, Boolean isFromScheduler, string taskID)
       {
           // taskID must be a GUID string; new Guid throws FormatException otherwise, before any
           // field is set or the table is created.
           Guid taskId = new Guid(taskID);
          DataSet result = new DataSet();
          // A fresh table per call, so rows from an earlier run on the same instance are discarded
          // rather than appended to.
          InitializeReportTable();
          _FilterByUsers = new List<string>();
          // When the selection spans several farms, PopulateListSPColumns later prefixes each web
          // application name with the local farm name.
          _isMultifarmSelection = Common.IsMultiFarmOperation(selection);
          // Users is split on semicolons as given, without trimming. A null or empty string leaves
          // the list empty, which ValidateRow treats as no user filter.
          if (!string.IsNullOrEmpty(Users))
             _FilterByUsers.AddRange(Users.Split(';'));

          _listName = listName;
          _validListTypes = validListTypes;
          _ShowInstances = ShowInstances;
          _Duration = duration;
          _StartedAfter = StartedAfter;
          _EndedBefore = EndedBefore;
          _InactiveDays = inactiveDays;

          _FilterByStatus = new List<string>();
          // Status is split on commas without trimming, and each entry is compared with the
          // untranslated enum names. Example: "Running,Completed" keeps instances whose state
          // includes either flag.
          if (!string.IsNullOrEmpty(Status))
             _FilterByStatus.AddRange(Status.Split(','));

          // Selecting All anywhere in the status list removes status filtering, because
          // ValidateRow skips the status check when _FilterByStatus is empty.
          if (_FilterByStatus.Contains(SPWorkflowState.All.ToString()))
          {
             _FilterByStatus.Clear();
          }
          // The Traverse is disposed at the end of this block; the report table is placed in the
          // result inside it and the result is returned after it.
          using (Traverse trav = new Traverse(new ActionDataHolder(), false, null))
          {
                // If there are multiple selections, the traverse will only traverse the common scope
                trav.ActionData.blnPropagate2Lists = true;
                trav.isAction = false;
                // Only selection nodes whose FARMGUID equals the local farm id are traversed.
                // Example: two webs selected on this farm and one on another farm leave two nodes.
                var farmsSelection = selection.Where(node => node.FARMGUID == SPFarm.Local.Id);
                trav.selection.Clear();
                foreach (var node in farmsSelection)
                {
                   trav.selection.Add(node);
                }
                // The guid and type of this common scope become the start point handed to
                // TraverseFarmbyTypeGuid.
                PTTreeNode cScope = SelectionCommon.getCommonScope(trav.selection);
                trav.taskID = taskId.ToString();
                // This instance is passed as the operation, and rows reach _reportTable only
                // through its override methods below, so the report's content depends on them
                // being invoked for the site collections, webs and lists in scope.
                trav.TraverseFarmbyTypeGuid(SPLevel.ALLSITECOLLECTIONS, this, "WORKFLOWANALYSIS", new string[] { FARMGUID, "SERVER", "WAP", "SITE", "WEB", "SITEURL", "WEBURL", SITE_COLLECTION_ID, WEB_ID, "WORKFLOWANALYSIS" }, string.Empty, cScope.guid.ToString(), cScope.type, false);
             // When ReportsCommon.Check42Many returns true for the table and the scheduler flag,
             // the first row's WEB_URL is overwritten with "-1", and consumers of the DataSet see
             // that value in place of a URL.
             if (ReportsCommon.Check42Many(_reportTable, isFromScheduler))
             {
                _reportTable.Rows[0][WEB_URL] = "-1";
             }
             result.Tables.Add(_reportTable);
          }
          return result;
       }

      #region Workflow Report Columns

      /// <summary>
      /// Workflow name
      /// </summary>
      private const string NAME = "NAME";
      /// <summary>
      /// Url
      /// </summary>
      private const string URL = "URL";
      /// <summary>
       /// The web application name.
      /// </summary>
      private const string WEB_APPLICATION_NAME = "WEB_APPLICATION_NAME";
      /// <summary>
       /// The web application id.
      /// </summary>
      private const string WEB_APPLICATION_ID = "WAPGUID";
      /// <summary>
      /// The site collection name
      /// </summary>
      private const string SITE_COLLECTION_NAME = "SITE_COLLECTION_NAME";
      /// <summary>
      /// The site collection id
      /// </summary>
      private const string SITE_COLLECTION_ID = "SITEGUID";
      /// <summary>
      /// Workflow name
      /// </summary>
      private const string WFNAME = "WFNAME";
      /// <summary>
      /// Workflow description
      /// </summary>
      private const string WFDESC = "WFDESC";
      /// <summary>
      /// Workflow satus
      /// </summary>
      private const string WFSTATUS = "WFSTATUS";
      /// <summary>
      /// Workflow associations
      /// </summary>
      private const string WFASSOCIATIONS = "WFASSOCIATIONS";
      /// <summary>
      /// Workflow progress
      /// </summary>
      private const string WFPROGRESS = "WFPROGRESS";
      /// <summary>
      /// The date the workflow was last updated.
      /// </summary>
      private const string MODIFIED = "MODIFIED";
      /// <summary>
      /// The users who last modified the workflow.
      /// </summary>
      private const string MODIFIEDBY = "MODIFIEDBY";
      /// <summary>
      /// The tasklist associated with the workflow
      /// </summary>
      private const string TASKLIST = "TASKLIST";
      /// <summary>
       /// The tasklistid.
      /// </summary>
      private const string TASKLISTID = "TASKLISTID";
      /// <summary>
      /// The tasklist_url.
      /// </summary>
      private const string TASKLIST_URL = "TASKLIST_URL";
      /// <summary>
      /// The historylist.
      /// </summary>
      private const string HISTORYLIST = "HISTORYLIST";
      /// <summary>
      /// The historylistid.
      /// </summary>
      private const string HISTORYLISTID = "HISTORYLISTID";
      /// <summary>
      /// The historylist_url.
      /// </summary>
      private const string HISTORYLIST_URL = "HISTORYLIST_URL";

      /// <summary>
      /// The associationid.
      /// </summary>
      private const string ASSOCIATIONID = "ASSOCIATIONID";
      /// <summary>
      /// The assoc_created.
      /// </summary>
      private const string ASSOC_CREATED = "ASSOC_CREATED";
      /// <summary>
      /// The assoc_modified.
      /// </summary>
      private const string ASSOC_MODIFIED = "ASSOC_MODIFIED";
      /// <summary>
      /// The assoc_statusurl.
      /// </summary>
      private const string ASSOC_STATUSURL = "ASSOC_STATUSURL";
      /// <summary>
      /// The listwfname.
      /// </summary>
      private const string LISTWFNAME = "LISTWFNAME";
      /// <summary>
      /// The listwfcount.
      /// </summary>
      private const string LISTWFCOUNT = "LISTWFCOUNT";

      /// <summary>
      /// The itemname.
      /// </summary>
      private const string ITEMNAME = "ITEMNAME";
      /// <summary>
      /// The itemid.
      /// </summary>
      private const string ITEMID = "ITEMID";
      /// <summary>
      /// The itemwfname.
      /// </summary>
      private const string ITEMWFNAME = "ITEMWFNAME";
      /// <summary>
      /// The itemwfstarted.
      /// </summary>
      private const string ITEMWFSTARTED = "ITEMWFSTARTED";
      /// <summary>
      /// The itemwflastrun.
      /// </summary>
      private const string ITEMWFLASTRUN = "ITEMWFLASTRUN";
      /// <summary>
      /// The itemwfstatus.
      /// </summary>
      private const string ITEMWFSTATUS = "ITEMWFSTATUS";
      /// <summary>
      /// The itemwfduration.
      /// </summary>
      private const string ITEMWFDURATION = "ITEMWFDURATION";
      /// <summary>
      /// The itemwfinactive.
      /// </summary>
      private const string ITEMWFINACTIVE = "ITEMWFINACTIVE";
      /// <summary>
       /// The itemwfstatusurl.
      /// </summary>
      private const string ITEMWFSTATUSURL = "ITEMWFSTATUSURL";
      /// <summary>
      /// The wfinstanceid.
      /// </summary>
      private const string WFINSTANCEID = "WFINSTANCEID";
      /// <summary>
      /// The listguid.
      /// </summary>
      private const string LISTGUID = "LISTGUID";
      /// <summary>
      /// The defaultviewurl.
      /// </summary>
      private const string DEFAULTVIEWURL = "DEFAULTVIEWURL";
      /// <summary>
      /// The createdby.
      /// </summary>
      private const string CREATEDBY = "CREATEDBY";
      /// <summary>
      /// The web_name.
      /// </summary>
      private const string WEB_NAME = "WEB_NAME";
      /// <summary>
      /// The web_id.
      /// </summary>
      private const string WEB_ID = "WEBGUID";
      /// <summary>
       /// The web_url.
      /// </summary>
      private const string WEB_URL = "WEB_URL";
      /// <summary>
      /// The list_url.
      /// </summary>
      private const string LIST_URL = "LIST_URL";
      /// <summary>
       /// The wap_url.
      /// </summary>
      private const string WAP_URL = "WAP_URL";
      /// <summary>
       /// The templateid.
      /// </summary>
      private const string TEMPLATEID = "TEMPLATEID";
      /// <summary>
       /// The assignedto_tasks.
      /// </summary>
      private const string ASSIGNEDTO_TASKS = "ASSIGNEDTO_TASKS";
      /// <summary>
       /// The farmguid.
      /// </summary>
      private const string FARMGUID = "FARMGUID";
      /// <summary>
      /// The base template name
      /// </summary>
      private const string BASETEMPLATENAME = "BASETEMPLATENAME";
      /// <summary>
      /// The base template Id
      /// </summary>
      private const string BASETEMPLATEID = "BASETEMPLATEID";
      /// <summary>
      /// The docs workflows.
      /// </summary>
      private const string DOCSWORKFLOWS = "DOCSWORKFLOWS";
      /// <summary>
      /// The wflistsettings.
      /// </summary>
      private const string WFLISTSETTINGS = "WFLISTSETTINGS";
      /// <summary>
      /// The workflow type.
      /// </summary>
      private const string WORKFLOWTYPE = "WORKFLOWTYPE";



      #endregion

       #region Overrides
       /// <summary>
        /// Processes the site collection report.
       /// </summary>
       /// <param name="spSiteColl">
       /// The spsitecolllection to process
       /// </param>
       /// <param name="workRow">
       /// The report datatable row
       /// </param>
       /// <param name="level">
       /// The report level
       /// </param>
       /// <returns>
       /// Returns true to continue with subsites
       /// </returns>
       public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, galsaRio.Logic.SPLevel level)
       {
           // Stores the site collection's workflow manager for the item-level lookups in
           // ProcessItemNames. It adds no rows, and it returns false in every case.
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessSiteCollectionReport: ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
           wfMgr = spSiteColl.WorkflowManager;
           return false;
       }


       /// <summary>
       /// Adds the workflows of the current web to the report.
       /// </summary>
       /// <param name="workRow">
       /// The report datatable row
       /// </param>
       /// <param name="spweb">
       /// The Current Web
       /// </param>
       /// <param name="include"></param>
       /// <param name="blnContinue">
       /// The blnContinue.
       /// </param>
       public override void ProcessWebReports(ref DataRow workRow, Microsoft.SharePoint.SPWeb spweb, Boolean include, ref Boolean blnContinue)
       {


           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
               "Enter ProcessWebReports: ",
               galsaRio.Logic.Traverse.TraverseTimingSwitch);
           _FilteredTasklists.Clear();
           // Adds the web's own site-level workflow rows; rows for its lists are added separately
           // through ProcessListReport.
           GetWorkflowsForWeb(spweb, ref workRow);
       }

       #endregion

        /// <summary>
        /// The process list.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <param name="workRow">
        /// The work row.
        /// </param>
        public override void ProcessListReport(SPList list, ref DataRow workRow)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                "Enter ProcessListReport: ",
                galsaRio.Logic.Traverse.TraverseTimingSwitch);
            // A list is skipped once TooManyRows is set or when it fails the versioning, list type
            // or title filter.
            if (!trv.TooManyRows && ValidateListBasedOnSearchParameters(list))
            {
                BuildWorkflows(list.ParentWeb, list);
                // Row cap: with a ReportLimit of 500, TooManyRows is set once the table holds 501
                // rows, and every later list is then skipped by the check above.
                if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
                    trv.TooManyRows = true;
            }
        }



        #region Workflow Report Map Traverse

       /// <summary>
       /// The build workflows.
       /// </summary>
       /// <param name="spWeb">
       /// The webapp.
       /// </param>
       /// <param name="list">
       /// The list.
       /// </param>
       private void BuildWorkflows(SPWeb spWeb, SPList list)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter BuildWorkflows: ", galsaRio.Logic.Traverse.TraverseTimingSwitch);

            try
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "BuildWorkflows: list '" + Common.GetDisplayName(list, false) + "'; WorkflowAssociations count '" + (list.WorkflowAssociations == null ? "null" : list.WorkflowAssociations.Count.ToString()) + "';", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                // The same cap as ProcessListReport uses: nothing is started for this list once
                // the table already holds ReportLimit + 1 rows.
                if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
                    return;

                Guid siteguid = list.ParentWeb.Site.ID;
                Guid webguid = list.ParentWeb.ID;

                // The association map is rebuilt per list, so GetWFName's fallback only finds
                // associations of the list being processed. A duplicate association id keeps the
                // first name seen.
                if (_dictListWfTemplates.Count > 0)
                    _dictListWfTemplates.Clear();
                foreach (SPWorkflowAssociation assoc in list.WorkflowAssociations)
                {
                    if (!_dictListWfTemplates.ContainsKey(assoc.Id))
                        _dictListWfTemplates.Add(assoc.Id, assoc.Name);

                    if (assoc.BaseTemplate != null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "assoc.BaseTemplate.name= '" + assoc.BaseTemplate.Name + "'", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        string btname = assoc.BaseTemplate.Name;
                    }
                    if (assoc.StatusUrl != null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "assoc.statusurl= '" + assoc.StatusUrl.ToString() + "'", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        string surl = assoc.StatusUrl.ToString();


                    }

                }
                // Summary mode writes one row per list association and checks the cap before each
                // one. Instance mode walks every item, and the cap is next tested by
                // ProcessListReport after the whole list has been walked.
                if (_ShowInstances == false)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Dont show instances ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    foreach (SPWorkflowAssociation assoc in list.WorkflowAssociations)
                    {
                        if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
                            break;


                        PopulateSummaryWorkflowRows(list, assoc);
                    }
                }
                else
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Show instances ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    PopulateWorkflowRows(spWeb, list);
                }
            }
            catch (Exception ex)
            {
                // Any exception for the list is logged with the list name and swallowed, so the
                // traversal carries on with the next list and rows already added for this one
                // remain.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "WorkflowAnalysisOperation BuildWorkflows: " + Common.GetDisplayName(list, false) + " Exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 610);
            }
        }


       /// <summary>
       /// The expandable row for a specific web workflow
       /// </summary>
       /// <param name="spweb">
       /// The spweb.
       /// </param>
       /// <param name="assoc">
       /// The assoc.
       /// </param>
       public void PopulateSiteSummaryWorkflowRows(SPWeb spweb, SPWorkflowAssociation assoc)
       {
        try
        {
         LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter PopulateSiteSummaryWorkflowRows: ", galsaRio.Logic.Traverse.TraverseTimingSwitch);


         // This method checks the row cap itself, because GetWorkflowsForWeb loops over site
         // associations without checking it.
         if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
             return;

         Guid siteguid = spweb.Site.ID;
         Guid webguid = spweb.ID;

         DataRow workRow = _reportTable.NewRow();

         // A null list makes PopulateListSPColumns fill the name, URL and LIST_URL columns from
         // the web and leave LISTGUID empty, marking this as a web-level row.
         PopulateListSPColumns(spweb, null, workRow);

         Guid tasklistguid = assoc.TaskListId;
         if (tasklistguid != null)
         {

             // Task list URL is the root folder URL on SPV12; on other versions it is the default
             // view URL, falling back to the root folder URL when the default view URL is null.
             SPList tasklist = ListItemsCommon.GetList(siteguid, webguid, tasklistguid);
             if (tasklist != null)
                 workRow[TASKLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? tasklist.RootFolder.Url : tasklist.DefaultViewUrl != null ? tasklist.DefaultViewUrl : tasklist.RootFolder.Url;
         }
         workRow[TASKLIST] = assoc.TaskListTitle != null ? assoc.TaskListTitle : string.Empty;

         workRow[TASKLISTID] = tasklistguid.ToString();

         var basetemplate = assoc.BaseTemplate != null ? assoc.BaseTemplate : null;
         if (basetemplate != null)
         {
             workRow[TEMPLATEID] = basetemplate.Id.ToString();
             workRow[ASSOC_STATUSURL] = basetemplate.StatusUrl.ToString();
         }

            // History list columns are filled only when the association names a history list;
            // Guid.Empty writes empty strings to all three.
            if (assoc.HistoryListId != Guid.Empty)
            {
                SPList historyList = ListItemsCommon.GetList(siteguid, webguid, assoc.HistoryListId);
                workRow[HISTORYLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? historyList.RootFolder.Url : historyList.DefaultViewUrl != null ? historyList.DefaultViewUrl : historyList.RootFolder.Url;

                workRow[HISTORYLIST] = assoc.HistoryListTitle != null ? assoc.HistoryListTitle : string.Empty;

                workRow[HISTORYLISTID] = assoc.HistoryListId.ToString();
            }
            else
            {
                workRow[HISTORYLIST_URL] = workRow[HISTORYLIST] = workRow[HISTORYLISTID] = string.Empty;
            }

         workRow[LISTWFNAME] = assoc.Name.ToString();

         workRow[ASSOCIATIONID] = assoc.Id.ToString();

            workRow[ASSOC_CREATED] = assoc.Created.ToLocalTime().ToString();
         workRow[MODIFIED] = assoc.Modified.ToLocalTime().ToString();

         // LISTWFCOUNT holds the association's RunningInstances count, so a summary row reports
         // how many instances are running instead of listing them.
         workRow[LISTWFCOUNT] = assoc.RunningInstances.ToString();

            _reportTable.Rows.Add(workRow);
        }
        catch (Exception ex)
        {
         // Rows.Add is the last step in the try block, so an exception logs the error and the
         // partly filled row is never added.
         LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PopulateSummaryWorkflowRows exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 611);
        }

       }

       /// <summary>
       /// The summary row for a specific list workflow association
       /// </summary>
       /// <param name="list">
       /// The list.
       /// </param>
       /// <param name="assoc">
       /// The assoc.
       /// </param>
       private void PopulateSummaryWorkflowRows(SPList list, SPWorkflowAssociation assoc)
       {
           try
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateSummaryWorkflowRows enter", galsaRio.Logic.Traverse.TraverseTimingSwitch);

               Guid siteguid = list.ParentWeb.Site.ID;
               Guid webguid = list.ParentWeb.ID;
               // Builds one summary row for a single list association; BuildWorkflows checks the
               // row cap before each call, so this method does not.
               DataRow workRow = _reportTable.NewRow();

               PopulateListSPColumns(list.ParentWeb, list, workRow);
               Guid tasklistguid = assoc.TaskListId;
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PWFR tasklistguid!=null", galsaRio.Logic.Traverse.TraverseTimingSwitch);

               // Task list URL is the root folder URL on SPV12 and the default view URL otherwise,
               // without a fallback; if the task list cannot be loaded, TASKLIST_URL stays DBNull.
               SPList tasklist = ListItemsCommon.GetList(siteguid, webguid, tasklistguid);
               if (tasklist != null)
                   workRow[TASKLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? tasklist.RootFolder.Url : tasklist.DefaultViewUrl;

               workRow[TASKLIST] = assoc.TaskListTitle != null ? assoc.TaskListTitle : "";

               workRow[TASKLISTID] = tasklistguid.ToString();

               // TEMPLATEID and ASSOC_STATUSURL are written only when the association has a base
               // template; a null StatusUrl becomes an empty string.
               if (assoc.BaseTemplate != null)
               {
                   LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PWFR assoc.BaseTemplate!=null", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                   SPWorkflowTemplate basetemplate = assoc.BaseTemplate;
                   workRow[TEMPLATEID] = basetemplate != null ? basetemplate.Id.ToString() : "";
                   workRow[ASSOC_STATUSURL] = basetemplate.StatusUrl != null ? basetemplate.StatusUrl.ToString() : "";
               }

               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PWFR assoc.HistoryListId!=null", galsaRio.Logic.Traverse.TraverseTimingSwitch);
               Guid historylistguid = assoc.HistoryListId;
               // If a history list id is set but the site or web id is empty, or the list cannot
               // be loaded, none of the three history columns is written and they stay DBNull in
               // the new row.
               if (historylistguid != Guid.Empty)
               {
                   SPList historyList = null;
                   if (siteguid != Guid.Empty && webguid != Guid.Empty)
                       historyList = ListItemsCommon.GetList(siteguid, webguid, historylistguid);
                   if (historyList != null)
                   {
                       LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PWFR historyList !=null", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                       // On SPV12 the root folder URL is used and on other versions the default
                       // view URL; an empty candidate leaves HISTORYLIST_URL unset instead of
                       // falling back to the other one.
                       if (VersionCompatible.VersionNumber == SPVersion.SPV12 && historyList.RootFolder != null && !string.IsNullOrEmpty(historyList.RootFolder.Url))
                           workRow[HISTORYLIST_URL] = historyList.RootFolder.Url;
                       else if (VersionCompatible.VersionNumber != SPVersion.SPV12 && !string.IsNullOrEmpty(historyList.DefaultViewUrl))
                           workRow[HISTORYLIST_URL] = historyList.DefaultViewUrl;

                       LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PWFR before assoc.HistoryListTitle", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                       workRow[HISTORYLIST] = !string.IsNullOrEmpty(assoc.HistoryListTitle) ? assoc.HistoryListTitle : "";

                       workRow[HISTORYLISTID] = historylistguid.ToString();
                   }
               }
               else
                   workRow[HISTORYLIST_URL] = workRow[HISTORYLIST] = workRow[HISTORYLISTID] = string.Empty;

               workRow[LISTWFNAME] = assoc.Name != null ? assoc.Name.ToString() : "";

               workRow[ASSOCIATIONID] = assoc.Id != Guid.Empty ? assoc.Id.ToString() : "";

               workRow[ASSOC_CREATED] = assoc.Created.ToLocalTime().ToString();
               workRow[MODIFIED] = assoc.Modified.ToLocalTime().ToString();

               workRow[LISTWFCOUNT] = assoc.RunningInstances.ToString();

               _reportTable.Rows.Add(workRow);
           }
           catch (Exception ex)
           {
               // Exceptions are logged and the partly built row is discarded, since it is only
               // added at the end of the try block.
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PopulateSummaryWorkflowRows exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 612);
           }
       }

       /// <summary>
       /// Workflows at the web level that may be related to only web or site
       /// </summary>
       /// <param name="spWeb">
       /// The sp web.
       /// </param>
       private void GetWorkflowsForWeb(SPWeb spWeb, ref DataRow workRowOrig)
       {
           // Site-level workflows are read only when VersionCompatible.VersionNumber is SPV14 or
           // later; on earlier versions a web adds no rows of its own.
           if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
           {
               // Summary mode writes one row per site association through
               // PopulateSiteSummaryWorkflowRows; instance mode writes one row per site workflow
               // instance that passes ValidateRow.
               if (_ShowInstances == false)
               {
                   LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetWorkflowsForWeb: Dont show instances ", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                   // There is no try block at this level: PopulateSiteSummaryWorkflowRows catches
                   // its own errors per association, but an exception from
                   // GetSiteWorkflowAssociations leaves this method and reaches ProcessWebReports.
                   SPWorkflowAssociationCollection wfassoc = VersionCompatible.GetSiteWorkflowAssociations(spWeb);
                   foreach (SPWorkflowAssociation assoc in wfassoc)
                   {
                       PopulateSiteSummaryWorkflowRows(spWeb, assoc);
                   }
               }
               else
               {
                   LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetWorkflowsForWeb: Show instances ", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                   PopulateSiteWorkFlows(spWeb);
               }
           }
       }

       /// <summary>
       /// The populate site work flows.
       /// </summary>
       /// <param name="spWeb">
       /// The sp web.
       /// </param>
       private void PopulateSiteWorkFlows(SPWeb spWeb)
       {
           Guid siteguid = spWeb.Site.ID;
           Guid webguid = spWeb.ID;
           string currentStatesString = string.Empty;
           bool blnAddedNewRow = false;
           // One DataRow is reused until it is added. blnAddedNewRow records whether the previous
           // row went into the table, and a new row is created only then, so a rejected workflow's
           // row is simply overwritten by the next PopulateListSPColumns call.
           DataRow workRow = _reportTable.NewRow();
           Guid tasklistguid;
           SPList tasklist = null;
           Dictionary<Guid?, string> dictWfNames = new Dictionary<Guid?, string>();
           string wfname = string.Empty;
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateSiteWorkFlows:", galsaRio.Logic.Traverse.TraverseTimingSwitch);
           try
           {
               // Site workflows and site associations are fetched once per web; each workflow's
               // association is then looked up by its AssociationId.
               SPWorkflowCollection wfItems = VersionCompatible.GetSiteWorkflows(spWeb);
               SPWorkflowAssociationCollection assocs = VersionCompatible.GetSiteWorkflowAssociations(spWeb);
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateSiteWorkflows: workflows count : " + wfItems.Count.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);

               foreach (SPWorkflow wf in wfItems)
               {
                   if (blnAddedNewRow)
                   {
                       workRow = _reportTable.NewRow();
                   }
                   PopulateListSPColumns(spWeb, null, workRow);

                   // The assignment stores the validation result, so a rejected workflow leaves
                   // blnAddedNewRow false and its row is reused for the next workflow.
                   if ((blnAddedNewRow = ValidateRow(spWeb, null, wf)) == true)
                   {
                       SPWorkflowAssociation assoc = null;
                       // An empty AssociationId skips the lookup; with no association found, assoc
                       // stays null, ITEMWFNAME gets the UNKNOWN resource text, and the status URL
                       // and association dates are left empty below.
                       if (wf.AssociationId != Guid.Empty)
                           assoc = assocs[wf.AssociationId];

                       if (assoc != null)
                       {
                           wfname = assoc.Name;
                           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateSiteWorkflows: workflow association name : " + wfname, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                           workRow[ITEMWFNAME] = wfname;
                       }
                       else
                       {
                           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateSiteWorkflows: workflow association name  UNKNOWN.", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                           workRow[ITEMWFNAME] = xcAdminResources.UNKNOWN;
                       }

                       if (assoc != null && assoc.BaseTemplate != null)
                       {
                           workRow[BASETEMPLATENAME] = assoc.BaseTemplate.Name;
                           workRow[BASETEMPLATEID] = assoc.BaseTemplate.Id.ToString();
                       }


                       Guid itemwfinstanceid = wf.InstanceId;
                       workRow[WFINSTANCEID] = itemwfinstanceid.ToString();


                       workRow[CREATEDBY] = wf.AuthorUser.ToString();

                       // When the state has at least one known flag, the status is the
                       // comma-joined translated names of every set flag, such as the texts for
                       // Running and Locked together. Otherwise it is the raw InternalState text
                       // followed by Completed or the InProgress resource text in parentheses,
                       // chosen by IsCompleted.
                       if (IsWorkflowStateDefined(wf, WorkflowStatesText))
                       {
                           // CurrentStates is an instance-level list that ValidateRow also fills,
                           // so it is cleared and refilled here just before its contents are
                           // joined.
                           CurrentStates.Clear();
                           GetWorkflowStateText((int)wf.InternalState, ref CurrentStates, true);
                           if (CurrentStates.Count > 0)
                               currentStatesString = string.Join(",", CurrentStates.ToArray());
                       }
                       else
                       {
                           currentStatesString = wf.IsCompleted ? wf.InternalState.ToString() + " (" + SPWorkflowState.Completed.ToString() + ")"
                                             : wf.InternalState.ToString() + " (" + xcAdminResources.InProgress + ")";
                       }
                       workRow[ITEMWFSTATUS] = currentStatesString;

                       // Start and last-run timestamps are shown in local time as a short date
                       // followed by a short time.
                       workRow[ITEMWFSTARTED] = wf.Created.ToLocalTime().ToShortDateString() + " " + wf.Created.ToLocalTime().ToShortTimeString();
                       workRow[ITEMWFLASTRUN] = wf.Modified.ToLocalTime().ToShortDateString() + " " + wf.Modified.ToLocalTime().ToShortTimeString();
                       workRow[ITEMWFINACTIVE] = "";
                       TimeSpan ts;
                       // For a running, incomplete workflow, duration counts days from creation to
                       // today and ITEMWFINACTIVE counts days since the last modification.
                       // Otherwise duration is creation to last modification and ITEMWFINACTIVE
                       // stays empty. Example: running, created 10 days ago, modified 3 days ago
                       // gives 10 and 3.
                       if (IsWorkflowStateDefined(wf, _ListRunning) && !wf.IsCompleted)
                       {
                           // The ToShortDateString and Convert.ToDateTime round trip drops the
                           // time of day, so differences are whole calendar days; something
                           // created late yesterday counts as 1 day even under 24 hours. These
                           // counts use Created and Modified without ToLocalTime, unlike the
                           // displayed timestamps.
                           ts = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                           workRow[ITEMWFDURATION] = ts.Days.ToString();
                           ts = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Modified.ToShortDateString());
                           workRow[ITEMWFINACTIVE] = ts.Days.ToString();
                       }
                       else
                       {
                           ts = Convert.ToDateTime(wf.Modified.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                           workRow[ITEMWFDURATION] = ts.Days.ToString();
                       }

                       // Task columns are written only when the workflow has a task list, and
                       // history columns only when it has a history list; otherwise they stay
                       // DBNull in the row.
                       if (wf.TaskList != null)
                       {
                           tasklistguid = wf.TaskListId;
                           workRow[TASKLIST] = wf.TaskList.Title;

                           workRow[TASKLISTID] = wf.TaskListId.ToString();

                           tasklistguid = wf.TaskListId;
                           tasklist = ListItemsCommon.GetList(siteguid, webguid, tasklistguid);
                           if (tasklist != null)
                               workRow[TASKLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? tasklist.RootFolder.Url : tasklist.DefaultViewUrl;
                       }
                       else
                           tasklist = null;

                       if (wf.HistoryList != null)
                       {
                           Guid historylistguid = wf.HistoryListId;
                           SPList historylist = ListItemsCommon.GetList(siteguid, webguid, historylistguid);
                           workRow[HISTORYLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? historylist.RootFolder.Url : historylist.DefaultViewUrl;

                           workRow[HISTORYLIST] = wf.HistoryList.Title;

                           workRow[HISTORYLISTID] = wf.HistoryListId.ToString();
                       }
                       // Site workflow rows link to the web-level Workflow.aspx and WrkSetng.aspx
                       // pages without list or item parameters, unlike the item rows written by
                       // ProcessItemNames.
                       workRow[DOCSWORKFLOWS] = string.Format("{0}/_layouts/Workflow.aspx", spWeb.Url);
                       workRow[WFLISTSETTINGS] = string.Format("{0}/_layouts/WrkSetng.aspx", spWeb.Url);
                       // The status page URL joins the web URL, the association's StatusUrl and
                       // the instance id as the WorkflowInstanceID parameter; it is empty when no
                       // association was found.
                       string itemwfstatusurl = assoc == null ? "" : spWeb.Url.ToString() + @"/" + assoc.StatusUrl.ToString() + "?WorkflowInstanceID=" + wf.InstanceId.ToString();
                       workRow[ITEMWFSTATUSURL] = itemwfstatusurl;
                       workRow[ASSOC_CREATED] = assoc == null ? "" : assoc.Created.ToLocalTime().ToString();
                       workRow[ASSOC_MODIFIED] = assoc == null ? "" : assoc.Modified.ToLocalTime().ToString();
                       _reportTable.Rows.Add(workRow);
                       blnAddedNewRow = true;
                   }
               }
           }
           catch (Exception ex)
           {
               // An exception ends processing of the web's remaining site workflows; rows already
               // added stay in the table.
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PopulateSiteWorkflows: Exception" + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch, 613);
           }
       }

       /// <summary>
       /// Whether a workflow is present in it's current state
       /// </summary>
       /// <param name="wfState">
       /// The wf state.
       /// </param>
       /// <param name="stateToCheckFor">
       /// The state to check for.
       /// </param>
       /// <returns>
       /// Whether the WF state is present
       /// </returns>
       private bool WorkflowStatePresent(int wfState, int stateToCheckFor)
       {
           bool inState = false;
           // Bit-flag test: true only when every bit of stateToCheckFor is also set in wfState.
           // Example: a state with Running and Locked set matches Running and matches Locked but
           // not Completed. A stateToCheckFor of zero would match any wfState.
           if ((wfState & stateToCheckFor) == stateToCheckFor)
           {
               inState = true;
           }
           return inState;
       }
       /// <summary>
       /// Gets the workflow state text.
       /// </summary>
       /// <param name="wfState">
       /// State of the wf.
       /// </param>
       /// <param name="currentStates">
       /// The current states.
       /// </param>
       private void GetWorkflowStateText(int wfState, ref List<string> currentStates, bool translate)
       {
           string statupVal;
           System.Resources.ResourceManager rm = xcAdminResources.ResourceManager;

           // The list passed in is cleared first, so afterwards it holds only the names for this
           // state, in WorkflowStates order.
           currentStates.Clear();
           foreach (SPWorkflowState currState in WorkflowStates)
           {
               if (WorkflowStatePresent(wfState, (int)currState))
               {
                   if (translate)
                   {
                       // With translate set, the text is read from the resource manager under the
                       // key from dictStatesTranslated, for the current UI culture; a missing
                       // resource yields null and that state is left out.
                       statupVal = rm.GetString(dictStatesTranslated[currState]);
                   }
                   else
                       statupVal = dictStates[currState];

                   // Null or empty texts and duplicates are skipped, so two states that translate
                   // to the same text appear once.
                   if (!string.IsNullOrEmpty(statupVal) && !currentStates.Contains(statupVal))
                       currentStates.Add(statupVal);
               }
           }
       }

       /// <summary>
       /// The is workflow state defined.
       /// </summary>
       /// <param name="wf">
       /// The workflow.
       /// </param>
       /// <param name="filterByStatus">
       /// The filter by status.
       /// </param>
       private bool IsWorkflowStateDefined(SPWorkflow wf, List<string> filterByStatus)
       {
           // Uses untranslated enum names so the comparison matches lists built from
           // SPWorkflowState.ToString(). Returns true when any set flag's name is in
           // filterByStatus, and false otherwise. Example: a Running state checked against
           // _ListRunning gives true.
           List<string> WfStates = new List<string>();
           GetWorkflowStateText((int)wf.InternalState, ref WfStates, false);
           foreach (var state in WfStates)
           {
               // Only the state name is trimmed; List.Contains compares with ordinal,
               // case-sensitive string equality, so a filter entry of "running" does not match.
               if (filterByStatus.Contains(state.Trim(' ')))
                   return true;
           }
           return false;
       }

       /// <summary>
       /// Validates the row.
       /// </summary>
       /// <param name="spWeb">
       /// The sp web.
       /// </param>
       /// <param name="list">
       /// The list.
       /// </param>
       /// <param name="wf">
       /// The workflow.
       /// </param>
       /// <returns>
       /// Whether the workflow passes the filters.
       /// </returns>
       private bool ValidateRow(SPWeb spWeb, SPList list, SPWorkflow wf)
       {
           // Filters run in order and the first failing one rejects the workflow; a workflow that
           // passes them all, or faces no active filter, is accepted. An exception inside the
           // checks is logged by the outer catch and the method then falls through to return true.
           try
           {
               // Status filter: at least one set flag's enum name must appear in _FilterByStatus.
               if (_FilterByStatus.Count > 0)
               {
                   List<string> CurrentStates = new List<string>();
                   if (!IsWorkflowStateDefined(wf, _FilterByStatus))
                   {
                       return false;
                   }
               }
               // StartedAfter and EndedBefore are parsed with Convert.ToDateTime under the current
               // culture on every call; an unparsable string throws into the outer catch.
               if (!string.IsNullOrEmpty(_StartedAfter))
               {
                   var startedAfter = Convert.ToDateTime(_StartedAfter);
                   // The bound is inclusive: a workflow created exactly at startedAfter passes.
                   if (wf.Created < startedAfter)
                       return false;
               }
               // EndedBefore keeps only finished workflows: at least one flag must be in
               // _DoneStatus and Modified must be strictly before the bound, so a running workflow
               // always fails it. The states are read into the instance-level CurrentStates list
               // that the populate methods also use.
               if (!string.IsNullOrEmpty(_EndedBefore))
               {
                   var endedBefore = Convert.ToDateTime(_EndedBefore);
                   GetWorkflowStateText((int)wf.InternalState, ref CurrentStates, false);
                   bool isDone = false;
                   foreach (var state in CurrentStates)
                   {
                       if (_DoneStatus.Contains(state))
                           isDone = true;
                   }
                   if (!(wf.Modified < endedBefore && isDone))
                       return false;
               }
               // Keeps workflows lasting strictly more than _Duration days, measured like
               // ITEMWFDURATION: today minus creation for a running, incomplete workflow,
               // otherwise last modification minus creation. Example: _Duration 5 rejects a 5-day
               // workflow and keeps a 6-day one.
               if (_Duration > 0)
               {
                   TimeSpan duration;
                   if (IsWorkflowStateDefined(wf, _ListRunning) && !wf.IsCompleted)
                   {
                       duration = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                   }
                   else
                   {
                       duration = Convert.ToDateTime(wf.Modified.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                   }
                   if (duration.Days <= _Duration)
                   {
                       return false;
                   }
               }
               // Once _InactiveDays is positive, only running, incomplete workflows can pass; the
               // days since last modification must then exceed it. Example: 7 rejects a workflow
               // last modified 7 days ago and keeps one modified 8 days ago.
               if (_InactiveDays > 0)
               {
                   if (wf.IsCompleted) return false;
                   if (!IsWorkflowStateDefined(wf, _ListRunning)) return false;
                   var inactiveDays = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Modified.ToShortDateString());
                   if (inactiveDays.Days <= _InactiveDays)
                   {
                       return false;
                   }
               }

               if (_FilterByUsers.Count > 0)
               {
                   //if task list is null fail
                   if (wf.TaskList == null)
                       return false;
                   // validate if the assigned to user in tasks matches the email filter
                   int iCount = 0;
                   // The Where clause is built by nesting, because a CAML Or holds exactly two
                   // conditions. For resolved users A, B and C it becomes EqA after A, then
                   // <Or>EqA EqB</Or>, then <Or><Or>EqA EqB</Or>EqC</Or>.
                   string wherexml = string.Empty;
                   string xmlstart = "<Or>";
                   string xmlend = "</Or>";

                   SPQuery _query = null;
                   bool valid = false;
                   foreach (string s in _FilterByUsers)
                   {
                       // Entries that do not resolve to a user in this web are skipped and add no
                       // condition; if none resolve, the workflow is rejected below.
                       SPUser user = VersionCompatible.FindSPUserInSPWeb(spWeb, s);
                       if (user != null)
                       {
                           valid = true;
                           SPFieldUserValue userValue = new SPFieldUserValue(spWeb, user.ID, user.Name);

                           // The query object is recreated for each resolved user with the same
                           // settings, so the last one created receives the final Where clause.
                           // Scope=Recursive also reaches tasks in subfolders, and RowLimit caps
                           // how many matching tasks come back and are examined.
                           _query = new SPQuery();
                           _query.RowLimit = CoreSPCompatible.GetQueryLimit();
                           _query.ViewAttributes = "Scope=\"Recursive\"";
                           // The user's lookup value is XML-escaped before it goes into the CAML
                           // text, so a name containing & or < stays a literal value inside the
                           // Value element.
                           string eqxml = "<Eq><FieldRef Name='AssignedTo'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(userValue.LookupValue) + "</Value></Eq>";
                           iCount++;
                           if (iCount == 1)
                               wherexml = eqxml;
                           else
                               wherexml = xmlstart + wherexml + eqxml + xmlend;
                       }
                   }
                   if (!valid)
                       return false;
                   _query.Query = "<Where>" + wherexml + "</Where>";

                   try
                   {
                       // The workflow passes as soon as any matching task's WorkflowInstanceID
                       // equals this instance id; tasks whose field is missing or is not a GUID
                       // are skipped by the inner catch.
                       SPListItemCollection _Listitems = wf.TaskList.GetItems(_query);
                       for (int iIndex = 0; iIndex < _Listitems.Count; iIndex++)
                       {
                           try
                           {
                               Guid guid = new Guid(_Listitems[iIndex]["WorkflowInstanceID"].ToString());
                               if (guid == wf.InstanceId)
                                   return true;
                           }
                           catch (Exception)
                           {
                           }
                       }

                   }
                   catch (Exception ex)
                   {
                       // A failed task query is logged and the workflow is then rejected by the
                       // return after this block.
                       LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "ValidateRow Tasklist Getitems: " + Common.GetDisplayName(list, false) + " - " + wf.TaskList.Title + " Exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 615);
                   }

                   return false;

               }



           }
           catch (Exception ex)
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "WorkflowAnalysis ValidateRow exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 616);
           }
           return true;
       }

       /// <summary>
       /// Gets the wf name.
       /// </summary>
       /// <param name="_dictWFtmps">
       /// The _dict wf tmps.
       /// </param>
       /// <param name="wfassoc">
       /// The wfassoc.
       /// </param>
       /// <param name="wf">
       /// The workflow.
       /// </param>
       private string GetWFName(Dictionary<Guid, string> _dictWFtmps, SPWorkflowAssociation wfassoc, SPWorkflow wf)
       {
           string tempname = string.Empty;
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter GetWFName", galsaRio.Logic.Traverse.TraverseTimingSwitch);
           // Prefers the association's own non-empty name; otherwise searches the per-list map
           // built in BuildWorkflows for the workflow's AssociationId. Returns null when neither
           // gives a name, and the caller then shows UNKNOWN.
           if (wfassoc != null && !string.IsNullOrEmpty(wfassoc.Name))
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetWFName: wf" + wfassoc.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
               return wfassoc.Name;

           }
           else
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetWFName: traverse dictionary count=" + _dictListWfTemplates.Count.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);

               foreach (var key in _dictListWfTemplates.Keys)
               {
                   if (wf.AssociationId == key)
                   {
                       return _dictListWfTemplates[key];
                   }
               }
           }
           return null;
       }

       /// <summary>
       /// Returns the content type's association whose Id equals the workflow's AssociationId, or
       /// null when none does; ProcessItemNames uses it as the second lookup after the list's own
       /// associations.
       /// </summary>
       private SPWorkflowAssociation GetWorkflowAssocFromCT(SPContentType itemCT, SPWorkflow wf)
       {
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter GetWorkflowAssocFromCT", galsaRio.Logic.Traverse.TraverseTimingSwitch);
           foreach (SPWorkflowAssociation assoc in itemCT.WorkflowAssociations)
               if (assoc.Id == wf.AssociationId)
                   return assoc;
           return null;
       }

       /// <summary>
       /// The populate work flow rows.
       /// </summary>
       /// <param name="spWeb">
       /// The sp web.
       /// </param>
       /// <param name="list">
       /// The list.
       /// </param>
       private void PopulateWorkflowRows(SPWeb spWeb, SPList list)
       {
           try
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateWorkflowRows: call ProcessItemsForWFs on list ' " + Common.GetDisplayName(list, false) + "'", galsaRio.Logic.Traverse.TraverseTimingSwitch);

               ProcessItemsForWFs(list, spWeb);
           }
           catch (Exception ex)
           {
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PopulateWorkflowRows: " + Common.GetDisplayName(list, false) + " Exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 621);
           }
       }
        /// <summary>
        /// Starts the item walk at the list's root folder: SPAccess.GetFolderItems is given a
        /// callback that passes item collections to AddListItems, which reaches subfolders the same
        /// way. An exception is logged and ends the walk for this list.
        /// </summary>
        public void ProcessItemsForWFs(SPList list, SPWeb spWeb)
        {
            try
            {
                string name = Common.GetDisplayName(list, false);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessItemsForWFs: " + name, galsaRio.Logic.Traverse.TraverseTimingSwitch);

                SPAccess.GetFolderItems(list, list.RootFolder, coll => AddListItems(coll, list, spWeb), null);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "ProcessItemsForWFs: Exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 617);
            }
        }

        /// <summary>
        /// Processes each item's workflows, then for a folder item walks that folder's contents
        /// through the same callback so nested folders are covered. An exception stops the rest of
        /// this collection, while rows already added remain.
        /// </summary>
        private void AddListItems(SPListItemCollection itemsCol, SPList list, SPWeb spWeb)
        {
            try
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                    "Enter AddListItems: itemsCol.count= " + itemsCol.Count.ToString(),
                    galsaRio.Logic.Traverse.TraverseTimingSwitch);
            foreach (SPListItem item in itemsCol)
            {
                ProcessItemNames(item, spWeb, list);
                if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                {
                    SPAccess.GetFolderItems(item.ParentList, item.Folder, coll => AddListItems(coll, list, spWeb), null);
                }
            }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "AddListItems: Exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 618);
            }
        }

       /// <summary>
       /// Keyed by GUID and cleared at the start of every web in ProcessWebReports.
       /// </summary>
       private Dictionary<Guid, SPListItemCollection> _FilteredTasklists = new Dictionary<Guid, SPListItemCollection>();

       /// <summary>
       /// The process item names.
       /// </summary>
       /// <param name="item">
       /// The item.
       /// </param>
       /// <param name="spWeb">
       /// The sp web.
       /// </param>
       /// <param name="list">
       /// The list.
       /// </param>
       private void ProcessItemNames(SPListItem item, SPWeb spWeb, SPList list)
       {
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enter ProcessItemNames: for web '" + Common.GetDisplayName(spWeb, false) + "'; list '" + Common.GetDisplayName(list, false) + "'; item '" + Common.GetDisplayName(item, false) + "';", galsaRio.Logic.Traverse.TraverseTimingSwitch);
           SPWorkflowCollection _WFItems;
           Guid siteguid = list.ParentWeb.Site.ID;
           Guid webguid = list.ParentWeb.ID;
           string currentStatesString = string.Empty;
           bool blnAddedNewRow = false;
           // The same row reuse as PopulateSiteWorkFlows: a new row is created only after the
           // previous one was added, so a rejected workflow's row is overwritten for the next one.
           DataRow workRow = _reportTable.NewRow();
           Guid tasklistguid;
           SPList tasklist = null;
           Dictionary<Guid?, string> dictWfNames = new Dictionary<Guid?, string>();
           string wfname = string.Empty;
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessItemNames: item.workflows.count=" + item.Workflows.Count.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
           try
           {
               // Items with no workflows are skipped before wfMgr is asked, and wfMgr must already
               // hold the current site collection's workflow manager.
               if (item.Workflows.Count > 0)
               {
                   _WFItems = wfMgr.GetItemWorkflows(item);
                   LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessItemNames: wfItems.count=" + _WFItems.Count.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                   foreach (SPWorkflow wf in _WFItems)
                   {
                       LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Processing workflow item", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                       // Folder items never get rows of their own; their contents are reached
                       // through AddListItems.
                       if (item.FileSystemObjectType != SPFileSystemObjectType.Folder)
                       {
                           if (blnAddedNewRow)
                           {
                               workRow = _reportTable.NewRow();
                           }
                           PopulateListSPColumns(spWeb, list, workRow);
                           
                           if ((blnAddedNewRow = ValidateRow(spWeb, list, wf)) == true)
                           {
                               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessItemNames: wf.AssociationId" + wf.AssociationId.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);

                               // Association lookup falls back in three steps: the list's
                               // associations, then the item's content type, then
                               // VersionCompatible.GetWFAssoc; the result can still be null.
                               SPWorkflowAssociation wfassoc = list.WorkflowAssociations[wf.AssociationId];
                               if (wfassoc == null)
                               {
                                   SPContentType itemCT = item.ContentType;
                                   wfassoc = GetWorkflowAssocFromCT(itemCT, wf);
                               }
                               if (wfassoc == null)
                               {
                                   wfassoc = VersionCompatible.GetWFAssoc(list, wf);
                               }
                               wfname = GetWFName(_dictListWfTemplates, wfassoc, wf);
                               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessItemNames: wfname=" + wfname, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                               // A null or empty name is shown as the UNKNOWN resource text.
                               workRow[ITEMWFNAME] = (string.IsNullOrEmpty(wfname) ? xcAdminResources.UNKNOWN : wfname);
                               if (wfassoc != null && wfassoc.BaseTemplate != null)
                               {
                                   workRow[BASETEMPLATENAME] = wfassoc.BaseTemplate.Name;
                                   workRow[BASETEMPLATEID] = wfassoc.BaseTemplate.Id.ToString();

                                   // WORKFLOWTYPE, like the base template columns, is written only
                                   // when the association has a base template; otherwise it stays
                                   // DBNull.
                                   workRow[WORKFLOWTYPE] = GetWorkflowType(wfassoc).ToString();
                               }

                               Guid itemwfinstanceid = wf.InstanceId;
                               workRow[WFINSTANCEID] = itemwfinstanceid.ToString();

                               workRow[ITEMNAME] = VersionCompatible.GetWFItemName(item, wf);
                               workRow[ITEMID] = item.ID.ToString();
                               workRow[LISTGUID] = list.ID.ToString();
                               workRow[CREATEDBY] = wf.AuthorUser.ToString();

                               // Status text follows the same rules as PopulateSiteWorkFlows:
                               // translated names of every set known flag, or the raw state with a
                               // Completed or InProgress suffix.
                               if (IsWorkflowStateDefined(wf, WorkflowStatesText))
                               {
                                   CurrentStates.Clear();
                                   GetWorkflowStateText((int)wf.InternalState, ref CurrentStates, true);
                                   if (CurrentStates.Count > 0)
                                       currentStatesString = string.Join(",", CurrentStates.ToArray());
                               }
                               else
                               {
                                   currentStatesString = wf.IsCompleted ? wf.InternalState.ToString() + " (" + SPWorkflowState.Completed.ToString() + ")"
                                                     : wf.InternalState.ToString() + " (" + xcAdminResources.InProgress + ")";
                               }
                               workRow[ITEMWFSTATUS] = currentStatesString;

                               workRow[ITEMWFSTARTED] = wf.Created.ToLocalTime().ToShortDateString() + " " + wf.Created.ToLocalTime().ToShortTimeString();
                               workRow[ITEMWFLASTRUN] = wf.Modified.ToLocalTime().ToShortDateString() + " " + wf.Modified.ToLocalTime().ToShortTimeString();
                               workRow[ITEMWFINACTIVE] = "";
                               TimeSpan ts;
                               // Day counts follow PopulateSiteWorkFlows: today-based duration and
                               // inactivity for a running, incomplete workflow, otherwise creation
                               // to last modification, all in whole calendar days.
                               if (IsWorkflowStateDefined(wf, _ListRunning) && !wf.IsCompleted)
                               {
                                   ts = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                                   workRow[ITEMWFDURATION] = ts.Days.ToString();
                                   ts = Convert.ToDateTime(DateTime.Today.ToShortDateString()) - Convert.ToDateTime(wf.Modified.ToShortDateString());
                                   workRow[ITEMWFINACTIVE] = ts.Days.ToString();
                               }
                               else
                               {
                                   ts = Convert.ToDateTime(wf.Modified.ToShortDateString()) - Convert.ToDateTime(wf.Created.ToShortDateString());
                                   workRow[ITEMWFDURATION] = ts.Days.ToString();
                               }

                               if (wf.TaskList != null)
                               {
                                   tasklistguid = wf.TaskListId;
                                   SPListItemCollection _ItemCol = wfMgr.GetWorkflowTasks(item, itemwfinstanceid);
                                   workRow[TASKLIST] = wf.TaskList.Title;

                                   workRow[TASKLISTID] = wf.TaskListId.ToString();

                                   tasklistguid = wf.TaskListId;
                                   tasklist = ListItemsCommon.GetList(siteguid, webguid, tasklistguid);
                                   if (tasklist != null)
                                       workRow[TASKLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? tasklist.RootFolder.Url : tasklist.DefaultViewUrl;
                               }
                               else
                                   tasklist = null;

                               if (wf.HistoryList != null)
                               {
                                   Guid historylistguid = wf.HistoryListId;
                                   SPList historylist = ListItemsCommon.GetList(siteguid, webguid, historylistguid);
                                   workRow[HISTORYLIST_URL] = VersionCompatible.VersionNumber == SPVersion.SPV12 ? historylist.RootFolder.Url : historylist.DefaultViewUrl;

                                   workRow[HISTORYLIST] = wf.HistoryList.Title;

                                   workRow[HISTORYLISTID] = wf.HistoryListId.ToString();
                               }
                               // Item rows link to Workflow.aspx with the item id and list id and
                               // to the list's workflow settings page; the status URL adds List
                               // and WorkflowInstanceID parameters after the association's
                               // StatusUrl.
                               workRow[DOCSWORKFLOWS] = string.Format("{0}/_layouts/Workflow.aspx?ID={1}&List={2}", spWeb.Url, wf.ItemId, list.ID);
                               workRow[WFLISTSETTINGS] = string.Format("{0}/_layouts/WrkSetng.aspx?List={1}", spWeb.Url, list.ID);
                               string itemwfstatusurl = wfassoc == null ? "" : spWeb.Url.ToString() + @"/" + wfassoc.StatusUrl.ToString() + "?List=" + list.ID.ToString() + "&WorkflowInstanceID=" + wf.InstanceId.ToString();
                               workRow[ITEMWFSTATUSURL] = itemwfstatusurl;
                               workRow[ASSOC_CREATED] = wfassoc == null ? "" : wfassoc.Created.ToLocalTime().ToString();
                               workRow[ASSOC_MODIFIED] = wfassoc == null ? "" : wfassoc.Modified.ToLocalTime().ToString();
                               _reportTable.Rows.Add(workRow);
                               blnAddedNewRow = true;
                           }
                       }
                   }
               }
           }
           catch (Exception ex)
           {
               // An exception stops the item's remaining workflows; rows already added for the
               // item stay in the table.
               LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "ProcessItemNames: Exception" + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch, 619);
           }
       }

       /// <summary>
       /// The add list columns.
       /// </summary>
       /// <param name="list">
       /// The list.
       /// </param>
       /// <param name="row">
       /// The row.
       /// </param>
        private void PopulateListSPColumns(SPWeb spWeb, SPList list, DataRow row)
        {
         string replacemsg = string.Empty;
         try
         {
          LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateListSPColumns: enter", galsaRio.Logic.Traverse.TraverseTimingSwitch);
          LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PopulateListSPColumns: website '" + Common.GetDisplayName(spWeb, false) + "'; list '" + (list != null ? Common.GetDisplayName(list.ParentWeb, false) : "null") + "';", galsaRio.Logic.Traverse.TraverseTimingSwitch);


          // With a multi-farm selection each WEB_APPLICATION_NAME starts with the local farm's
          // name and " > "; a farm named F and a web application W give "F > W".
          if (_isMultifarmSelection)
             replacemsg = Common.getFarmObject().sName + " > ";
          // A null list means a web-level row, so name, URLs and ids come from spWeb and LIST_URL
          // falls back to the web URL. With a list, its parent web is used instead of spWeb.
          row[NAME] = list == null ? Common.GetDisplayName(spWeb, false) : Common.GetDisplayName(list, false);
          row[WEB_APPLICATION_NAME] = list != null ? replacemsg + Common.GetDisplayName(SPAccessC.GetCPWap(list.ParentWeb.Site.WebApplication), false) : replacemsg + Common.GetDisplayName(SPAccessC.GetCPWap(spWeb.Site.WebApplication), false);
          // Guid values end up as text because InitializeReportTable creates every column with the
          // default string type.
          row[WEB_APPLICATION_ID] = list != null ? list.ParentWeb.Site.WebApplication.Id : spWeb.Site.WebApplication.Id;
          row[SITE_COLLECTION_NAME] = list != null ? Common.GetDisplayName(list.ParentWeb.Site.RootWeb, false) : Common.GetDisplayName(spWeb.Site.RootWeb, false);
          row[SITE_COLLECTION_ID] = list != null ? list.ParentWeb.Site.ID : spWeb.Site.ID;
          row[FARMGUID] = SPAccess.getFarmGuid().ToString();
          row[WEB_NAME] = list != null ? Common.GetDisplayName(list.ParentWeb, false) : Common.GetDisplayName(spWeb, false);
          row[WEB_ID] = list != null ? list.ParentWeb.ID : spWeb.ID;
          row[URL] = list != null ? list.ParentWeb.Url : spWeb.Url;
          row[WEB_URL] = list != null ? list.ParentWeb.Url : spWeb.Url;
          row[LIST_URL] = list != null ? list.DefaultViewUrl : spWeb.Url;
          row[WAP_URL] = list != null ? SPAccessC.GetWAPUrl(list.ParentWeb.Site.WebApplication) : SPAccessC.GetWAPUrl(spWeb.Site.WebApplication);
          row[LISTGUID] = list != null ? list.ID.ToString() : "";
          // DEFAULTVIEWURL is written only for list rows and stays DBNull in web-level rows.
          if (list != null)
          {
           row[DEFAULTVIEWURL] = list.DefaultViewUrl != null ? list.DefaultViewUrl.ToString() : "";
          }
            
         }
         catch (Exception ex)
         {
          // A failure part-way leaves the earlier columns set; callers still go on to fill and
          // possibly add the row.
          LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PopulateListSPColumns exception: " + ex, galsaRio.Logic.Traverse.TraverseTimingSwitch, 620);
         }
        }
        #endregion

        #region private Methods

       /// <summary>
       /// The initialize report table.
       /// </summary>
       private void InitializeReportTable()
       {
           // Every column is added by name only, so each one is a string column and assigned
           // values are stored as their text. A column used by the populate methods must be added
           // here, otherwise assigning it through the DataRow indexer throws ArgumentException.
           _reportTable = new DataTable();
           _reportTable.Columns.Add(NAME);
           _reportTable.Columns.Add(URL);
           _reportTable.Columns.Add(FARMGUID);
           _reportTable.Columns.Add(WEB_APPLICATION_NAME);
           _reportTable.Columns.Add(WEB_APPLICATION_ID);
           _reportTable.Columns.Add(SITE_COLLECTION_NAME);
           _reportTable.Columns.Add(SITE_COLLECTION_ID);
           _reportTable.Columns.Add(WFNAME);
           _reportTable.Columns.Add(WFDESC);
           _reportTable.Columns.Add(WFSTATUS);
           _reportTable.Columns.Add(WFASSOCIATIONS);
           _reportTable.Columns.Add(WFPROGRESS);
           _reportTable.Columns.Add(ITEMNAME);
           _reportTable.Columns.Add(MODIFIED);
           _reportTable.Columns.Add(MODIFIEDBY);
           _reportTable.Columns.Add(TASKLIST);
           _reportTable.Columns.Add(TASKLISTID);
           _reportTable.Columns.Add(TASKLIST_URL);
           _reportTable.Columns.Add(HISTORYLIST);
           _reportTable.Columns.Add(HISTORYLISTID);
           _reportTable.Columns.Add(HISTORYLIST_URL);
           _reportTable.Columns.Add(ASSOCIATIONID);
           _reportTable.Columns.Add(ASSOC_CREATED);
           _reportTable.Columns.Add(ASSOC_MODIFIED);
           _reportTable.Columns.Add(ASSOC_STATUSURL);
           _reportTable.Columns.Add(LISTWFNAME);
           _reportTable.Columns.Add(LISTWFCOUNT);
           _reportTable.Columns.Add(ITEMID);
           _reportTable.Columns.Add(ITEMWFNAME);
           _reportTable.Columns.Add(BASETEMPLATEID);
           _reportTable.Columns.Add(BASETEMPLATENAME);
           _reportTable.Columns.Add(ITEMWFSTARTED);
           _reportTable.Columns.Add(ITEMWFLASTRUN);
           _reportTable.Columns.Add(ITEMWFSTATUS);
           _reportTable.Columns.Add(ITEMWFSTATUSURL);
           _reportTable.Columns.Add(WFINSTANCEID);
           _reportTable.Columns.Add(LISTGUID);
           _reportTable.Columns.Add(DEFAULTVIEWURL);
           _reportTable.Columns.Add(CREATEDBY);
           _reportTable.Columns.Add(WEB_NAME);
           _reportTable.Columns.Add(WEB_ID);
           _reportTable.Columns.Add(WEB_URL);
           _reportTable.Columns.Add(WAP_URL);
           _reportTable.Columns.Add(LIST_URL);
           _reportTable.Columns.Add(TEMPLATEID);
           _reportTable.Columns.Add(ITEMWFDURATION);
           _reportTable.Columns.Add(ITEMWFINACTIVE);
           _reportTable.Columns.Add(DOCSWORKFLOWS);
           _reportTable.Columns.Add(ASSIGNEDTO_TASKS);
           _reportTable.Columns.Add(WFLISTSETTINGS);
           _reportTable.Columns.Add(WORKFLOWTYPE);
       }



       /// <summary>
       /// The log exception.
       /// </summary>
       /// <param name="ex">
       /// The ex.
       /// </param>
       /// <param name="message">
       /// The message.
       /// </param>
       private void LogException(Exception ex, string message)
       {
           LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "LogException WorkflowOperation: " + message + ": " + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
       }

       /// <summary>
       /// The validate list based on search parameters.
       /// </summary>
       /// <param name="list">
       /// The list.
       /// </param>
       /// <returns>
       /// The validate list based on search parameters.
       /// </returns>
       private bool ValidateListBasedOnSearchParameters(SPList list)
       {
           // A list passes when it meets every active filter: versioning when VersionHistoryType
           // is set, list type, and title. Each later filter runs only while valid is still true.
           bool valid = true;
           if (VersionHistoryType.HasValue)
           {
               if (_enableMajorOrMinorVersions)
               {
                   // With AnyVersioning the list only needs EnableVersioning on; minor versions
                   // may be on or off.
                   if (list.EnableVersioning != _enableMajorOrMinorVersions)
                       valid = false;
               }
               else
               {
                   // Otherwise both settings must equal the flags exactly: MajorAndMinorVersions
                   // requires EnableVersioning and EnableMinorVersions both on, and NoVersioning
                   // requires both off.
                   if (list.EnableVersioning != _enableMajorVersions || list.EnableMinorVersions != _enableMinorVersions)
                       valid = false;
               }
           }

           // An empty type list, or one containing "All", accepts every list type. Otherwise the
           // list's BaseTemplate enum text must equal one entry exactly and case-sensitively, for
           // example "DocumentLibrary".
           if (valid && _validListTypes.Count > 0 && !_validListTypes.Contains("All"))
           {
               valid = false;
               foreach (string list_type in _validListTypes)
               {
                   if (list.BaseTemplate.ToString() == list_type)
                   {
                       valid = true;
                       break;
                   }
               }
           }

           //check for list name match
           if (valid && !string.IsNullOrEmpty(_listName))
           {
               // The list name is matched as plain text, case-insensitively, anywhere in the
               // title.
               Regex containsStringExp = new Regex(Regex.Escape(_listName), RegexOptions.IgnoreCase);
               if (!containsStringExp.IsMatch(list.Title))
               {
                   valid = false;
               }
           }
           return valid;
       }

        /// <summary>
        /// Classifies an association by its InstantiationUrl: null or empty gives OOB, the first
        /// path prefix gives the second member, Workflows/ gives SPD, and any other URL keeps None.
        /// StartsWith here is case-sensitive, so a prefix in different case is not recognized.
        /// </summary>
        public WorkflowType GetWorkflowType(SPWorkflowAssociation assoc)
        {
         WorkflowType wfType = WorkflowType.None;
         if (string.IsNullOrEmpty(assoc.InstantiationUrl))
             wfType = WorkflowType.OOB;
         else if (assoc.InstantiationUrl.StartsWith("_layouts/NintexWorkflow/"))
             wfType = WorkflowType.Nintex;
         else if (assoc.InstantiationUrl.StartsWith("Workflows/"))
             wfType = WorkflowType.SPD;
         return wfType;
            
        }


        #region IDisposable implementation
       /// <summary>
       /// The dispose.
       /// </summary>
       public void Dispose()
       {
           // Disposing the operation also disposes _reportTable, which is the same table placed in
           // the DataSet returned by the last GetWorkflowAnalysis call.
           Dispose(true);
           GC.SuppressFinalize(this);
       }

       /// <summary>
       /// The dispose.
       /// </summary>
       /// <param name="disposing">
       /// The disposing.
       /// </param>
       protected virtual void Dispose(bool disposing)
       {
           if (disposing)
           {
               if (_reportTable != null)
               {
                   _reportTable.Dispose();
               }
           }
       }

       #endregion
       #endregion
   }
}
