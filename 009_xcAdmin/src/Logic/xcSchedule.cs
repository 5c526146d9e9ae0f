/*
 * Runs the farm's scheduled and ad hoc admin jobs and the periodic background work around them.
 * ReviewSchedule reads this farm's due schedule rows, marks rows whose ids are in RunningJobs as
 * Running, and sends alert jobs as one batch and other jobs one at a time to the Scheduling
 * service. ProcessJob runs a single report, action or compliance job, and ProcessAlerts runs a
 * batch of alert jobs; both end in FinalizeJob. FinalizeJob sends output through
 * processJobDistribution and records the audit row and the schedule's next state. The static
 * counters and flags are shared by all requests in the process, and they keep ReviewSchedule from
 * overfilling MAXSUBMIT slots and from starting a background task that is already running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.TaskWriter;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.OuterModel.Scheduling;
using Belvovan.CPCommon;
using CPCommon = Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using cpLicensing.UtilityClasses;
using xcAdmin.Services;
using xcAdmin.xcAdminService;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using PC = cpPresenter.Services.xcScheduleProto;
using SPAccessAdmin = Belvovan.SPAccessAdmin;

namespace xcAdmin.Logic
{
	public class xcSchedule
	{
		/// <summary>
		/// Number of scheduled ProcessJob runs in progress in this process. ReviewSchedule
		/// subtracts it from MAXSUBMIT to get free slots, and it runs the orphan review only when
		/// the count is zero.
		/// </summary>
		public static int nRunningProcesses = 0;
		/// <summary>
		/// Ids of scheduled jobs inside ProcessJob. ReviewSchedule marks matching rows as Running
		/// so they are not submitted again, and ReviewScheduleForOrphans leaves their audit rows
		/// alone. ProcessJob adds the id on entry and removes one occurrence on every exit path.
		/// </summary>
		public static List<int> RunningJobs = new List<int>();
        /// <summary>
        /// In this class this is only compared, reset, advanced by OVERIDESCHEDULETIMERMINUTES and
        /// written to the trace. Nothing here waits on it.
        /// </summary>
        public static DateTime scheduleTimeGate;
        /// <summary>
        /// Each of these flags is set true at the start of its matching method and cleared in that
        /// method's finally block. ReviewSchedule skips the matching service call or local call
        /// while the flag is set.
        /// </summary>
        public static bool isAlertProcessingRunning;
        public static bool isComplianceResultsRunning;
        public static bool isCompliancePendingRunning;
        public static bool isSyncLicenseInfoWithLicensingServerRunning;
        public static bool isSyncFarmUserCountInfoWithLicensingServerRunning;
        public static bool isProcessFarmUserCountRunning;
        /// <summary>
        /// Set by ReviewSchedule when a Running or Pending FarmUserCount row starts within the next
        /// seven days. It is never cleared in this class, and while it is true ProcessFarmUserCount
        /// does not start an ad hoc count.
        /// </summary>
        public static bool isFarmUserCountScheduled;

        /// <summary>
        /// Smallest unit that TrimDate keeps.
        /// </summary>
        public enum DateTimePrecision
        {
			Hour,
			Minute,
			Second
		}

		/// <summary>
		/// Renders the task audit report for taskId as PDF, scoped to the single given node, and
		/// returns the bytes left in reportData.bytes. The status string from the report call is
		/// stored in sStatus but is not checked here.
		/// </summary>
		public static byte[] RunTaskAuditReport(PTTreeNode node, Guid taskId, String adminLoginName)
		{
			Boolean useOutOfPSession = LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";
			xcJobDataContract reportData = new xcJobDataContract();
			xcReportData schedRpt = new xcReportData();

			using (BackgroundReportPage rpt = new BackgroundReportPage())
			{
				schedRpt.reportName = "xcrTaskAuditReport";
				reportData.sReportFormat = "PDF";


				// A new contract with no TaskID gets a GUID. That GUID is only the session key
				// used below and is separate from the audited taskId.
				if (string.IsNullOrEmpty(reportData.TaskID))
				{
					reportData.TaskID = Guid.NewGuid().ToString();
				}

				// TaskID picks the task whose audit is reported, and ExpandDetails asks for the
				// detailed form.
				PropertyDict htParmValues = new PropertyDict
				                            	{
				                            		{"TaskID", taskId.ToString()},
				                            		{"ExpandDetails", true}
				                            	};
				// With out-of-process session state, the report reads its session under the
				// generated key.
				if (useOutOfPSession)
				{
					htParmValues.Add("SessionId", reportData.TaskID);
				}

				schedRpt.htParmValues = htParmValues;

				schedRpt.rptSrvc.selection = new List<PTTreeNode> {node};
				reportData.sStatus = rpt.CreateScheduledTelerikReport(reportData, schedRpt, schedRpt.rptSrvc.selection);
			}
			return reportData.bytes;
		}

		/// <summary>
		/// Turns a node list into the XML kept in sJobScopeXml. DeserializeSelection below is the
		/// reverse, and ProcessJob, ProcessReportJob and ProcessAlerts use it.
		/// </summary>
		public static string SerializeSelection(List<PTTreeNode> nds) {
			return SelectionCommonA.SerializeSelection(nds);
		}
		
		public static List<PTTreeNode> DeserializeSelection(string xmlString) {
			return SelectionCommonA.DeserializeSelection(xmlString);
		}
		
		/// <summary>
		/// Converts between the parameter XML stored on a job and a PropertyDict by forwarding to
		/// SchedulingCommon.
		/// </summary>
		public static PropertyDict turnXMLParametersIntoHashtable(string xmlstring)
		{
			return SchedulingCommon.turnXMLParametersIntoHashtable(xmlstring);
		}
		
		public static string turnParmDictionaryIntoXML( PropertyDict htParmValues )
		{
			return SchedulingCommon.turnParmDictionaryIntoXML(htParmValues);
		}
		
		/// <summary>
		/// Rebuilds the value without the parts smaller than the chosen unit. Milliseconds are
		/// always dropped, and the new DateTime has Kind Unspecified. Example: 14:37:52.800 with
		/// Minute gives 14:37:00.
		/// </summary>
		public static DateTime TrimDate(DateTime date, DateTimePrecision precision)
		{
			switch (precision)
			{
					case DateTimePrecision.Hour:
						return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0,0);
					case DateTimePrecision.Minute:
						return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
					case DateTimePrecision.Second:
						return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
					default:
						return date;   // do nothing
			}
		}
		
		
		/// <summary>
		/// Sets the e-mail body for an xcJobData job. When TaskID is "" the message is used as is.
		/// Otherwise a non-empty message selects the "completed with errors" text and an empty one
		/// the "completed" text; the message itself is not included. A null TaskID takes the second
		/// path with no link.
		/// </summary>
		public static void SetJobCompleteMessage(string sMessage, xcJobData job, string TaskID)
		{
			var sLinkMessage= "";
			if (!string.IsNullOrEmpty(TaskID))
			{
				try
				{
					// A failure while building the report link is swallowed, and the body is then
					// sent without the link.
					sLinkMessage = " "+xcAdminResources.REPORTAT+" "+CPCommonA.GetCPBaseURL()+CoreCommon.FSLayoutsBelvovan()+"xcReport.aspx?REPORT=xcrTaskAuditReport&TaskID="+TaskID+"&ExpandDetails=true";
				}
				catch {}
			}

			if (TaskID == "")
				job.sEmailMessageText = sMessage;
			else
			{
				if (String.IsNullOrEmpty(sMessage))
					job.sEmailMessageText = "\n" + xcAdminResources.JOBCOMPLETE + sLinkMessage;
			
				else
					job.sEmailMessageText = "\n" + xcAdminResources.JOBCOMPLETEERRORS + sLinkMessage;
			}
			
			
		}
		
		/// <summary>
		/// Steps dtNextRun by nInterval*periods until it passes the current time. With positive
		/// periods it moves forward until it is no longer before now; with negative periods it
		/// moves back until it is before now. Example: dtNextRun 08:00, HOURLY, interval 2, periods
		/// 1, now 13:30 gives 10:00, 12:00, then 14:00. A non-recurring job gets dtNextRun back
		/// unchanged.
		/// </summary>
		public static DateTime GetRelativeStartDate(xcJobDataContract job, int periods)
		{
			DateTime newDate = job.dtNextRun;
			DateTime now = DateTime.Now;
			String intervalType = job.sIntervalType;
			int units = job.nInterval * periods;
			
			if (job.Recurring == true)
			{
				// For this loop to make progress the interval must be non-zero and the type must
				// be one of the five names tested below, compared without regard to case.
				while ((periods > 0 && newDate < now) || (periods < 0 && newDate >= now))
				{
					if (intervalType.ToUpper() == "DAILY")
						newDate = newDate.AddDays(units);
					else if (intervalType.ToUpper() == "HOURLY")
						newDate = newDate.AddHours(units);
					else if (intervalType.ToUpper() == "WEEKLY")
						newDate = newDate.AddDays(units*7);
					else if (intervalType.ToUpper() == "MONTHLY")
						newDate = newDate.AddMonths(units);
					else if (intervalType.ToUpper() == "MINUTES")
						newDate = newDate.AddMinutes(units);

				}
			}

			return newDate;
		}
		
		
		/// <summary>
		/// Returns DateTime.MinValue whatever the arguments are.
		/// </summary>
		public static DateTime getLastSuccessTime(int jobId, xcDataManager dbMan)
		{
			return DateTime.MinValue;
		}
		
				/// <summary>
				/// On a request from the home URL, the table comes from the cache under
				/// "SavedPermsDataTable" plus the task id, and a missing entry gives null.
				/// Otherwise this farm's Scheduling service is asked for it.
				/// </summary>
				[Obsolete]
		public static DataTable GetPermissionsTable(String aTaskId)
		{
			#region temporary

			if (IsRequestsFromTheHomeUrl())
			{
				return (DataTable)xcCache.getStoredCacheObject("SavedPermsDataTable" + aTaskId);
			}

			string FarmId = SPAccessC.GetFarmId().ToString();
			DataTable permissionsTable = null;
			
			Common.GetWCFClient(FarmId, "Scheduling").UseServiceClient<IScheduling>(
				
					(client) => {
			                     	                     	permissionsTable = client.GetPermissionsTable(aTaskId);
			                     }
			);
			return permissionsTable;
			#endregion
		}

		/// <summary>
		/// On a request from the home URL, the datasets come from the cache key "SavedDataSets"
		/// plus the task id. ProcessJob and ProcessReportJob store that key for DataSet-format
		/// reports. Otherwise this farm's Scheduling service is called under elevated privileges.
		/// </summary>
		public static List<xcPopulatedDataSet> GetReportData(String aTaskId)
		{
			#region temporary

			if (IsRequestsFromTheHomeUrl())
			{
				return (List<xcPopulatedDataSet>)xcCache.getStoredCacheObject("SavedDataSets" + aTaskId);
			}

			string FarmId = SPAccessC.GetFarmId().ToString();
			List<xcPopulatedDataSet> datasets = null;
			
			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				Common.GetWCFClient(FarmId, "Scheduling").UseServiceClient<IScheduling>(
					
						(client) => {
				                     	                     	datasets = client.GetReportDataSets(aTaskId);
				                     }
				);
			});
			return datasets;
			#endregion
		}

		/// <summary>
		/// Needs a current HTTP request. Without one, HttpContext.Current is null and reading
		/// Request throws.
		/// </summary>
		public static bool IsRequestsFromTheHomeUrl()
		{
			return cpPresenter.Services.xcScheduleProto.IsRequestsFromTheHomeUrl(HttpContext.Current.Request.Url);
		}
		
		/// <summary>
		/// Prepares a report's parameters for unattended use and, when bRemote is set, fills its
		/// datasets. It returns "" on success or the fill error message. DataSet-format reports
		/// rethrow instead, because their caller needs the data itself.
		/// </summary>
		public static string ProcessReportObjects(xcJobDataContract rpt, xcReportData me, bool bRemote)
		{
			
			string sReportFormat = rpt.sReportFormat;
			string sOutputFileName = rpt.sOutputFileName;
			bool bAppendDateTime = rpt.bIncludeStamp;
			bool bIncludeListVersions = rpt.bUseListVersioning;
			System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			string sdt = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", ci);
			string retval = "";
			me.PreProcessReport(me.reportName, false);
			rpt.sReportJobToScope = me.toScope;

			// SessionId is cleared, and isExpanded and ExpandDetails are forced to true, but only
			// where those keys already exist after reconciling.
			me.ReconcileParmsAndHash(true);

			if (me.htParmValues.ContainsKey("SessionId"))
				me.htParmValues["SessionId"] = null;

			if (me.htParmValues.ContainsKey("isExpanded"))
				me.htParmValues["isExpanded"] = true;

			if (me.htParmValues.ContainsKey("ExpandDetails"))
				me.htParmValues["ExpandDetails"] = true;

			string theKey="";
			string sDate = "";

			DateTime dtCalc;
			Dictionary<string, string> toReplace = new Dictionary<string, string>();
			// StartDate, EndDate, and any AsOfDate not starting with LAST or NOW are shifted by
			// nOffsetDays through CoreCommon.OffsetDate. The shifted value is written back with
			// DateTime.ToString, so parsing and writing both use the current culture.
			foreach (var kvp in me.htParmValues)
			{
				theKey = kvp.Key.ToString();
				if (theKey == "StartDate" || theKey == "EndDate" || (theKey == "AsOfDate" && !(kvp.Value.ToString().StartsWith("LAST") || kvp.Value.ToString().StartsWith("NOW"))))
				{
					sDate = kvp.Value.ToString();
					if (me.nOffsetDays != 0)
					{
						dtCalc = DateTime.Parse(sDate);
						dtCalc = CoreCommon.OffsetDate(dtCalc, me.nOffsetDays);
						sDate = dtCalc.ToString();
						// New values are collected in toReplace and written after the loop,
						// because changing the dictionary while enumerating it would end the
						// enumeration with an exception.
						toReplace.Add(theKey, sDate);
					}
					sDate = me.ConvertStringDateToYYYYMMDD(sDate);
				}
			}

			foreach (var kvp in toReplace)
			{
				me.htParmValues[kvp.Key] = kvp.Value;
			}

			if (bRemote)
			{
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before fillDataSets (ProcessReportObjects) - job # " + rpt.nScheduledJobId, CPScheduling.SchedulingSwitch);
				
				try
				{
					me.fillDataSets();
				}
				catch (Exception e)
				{
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "after fillDataSets (ProcessReportObjects) - job #" + rpt.nScheduledJobId + ":" + e.ToString(), CPScheduling.SchedulingSwitch, 890);
					if (sReportFormat == "DataSet")
						throw e;

					CommonC.LogError(e, "", "CreateScheduledReport");
					retval = e.Message;
				}
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "After fillDataSets (ProcessReportObjects)  - job # " + rpt.nScheduledJobId, CPScheduling.SchedulingSwitch);


			}
			return retval;
		}
		
		#region Process Report Job
		/// <summary>
		/// Fills a report's datasets without rendering it and returns them with the parameter
		/// datasets. nOffsetDays is the shift from the scheduled start to now, and
		/// ProcessReportObjects applies it to the date parameters.
		/// </summary>
		public static ReportDataContract ProcessReportJob(xcJobDataContract job, bool isScheduled)
		{
			var ret = new ReportDataContract();

			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "IN ProcessReportJob - job #" + job.nScheduledJobId + ":", CPScheduling.SchedulingSwitch);
			xcReportData schedRpt = new xcReportData();

			int nOffsetDays = CoreCommon.CalculateOffsetDays(job.dtSchedStart, System.DateTime.Now);
			var selection = DeserializeSelection(job.sJobScopeXml);
	
			schedRpt.nOffsetDays = nOffsetDays;
			schedRpt.PopulateReportFromJob(job, isScheduled, selection);
			// In client-object-model or parallel mode, the job is cached under "JobInProcess" plus
			// its TaskID so that other parts of the processing can look it up.
			if (SPAccessC.isClientOM || galsaRio.Logic.Traverse.ParallelProcessingAllowed)
			{
				xcCache.StoreCacheObject(job, "JobInProcess" + job.TaskID, 10);
			}

			List<xcPopulatedDataSet> sets = null;
			// A Users parameter is checked against this farm before any data is read.
			if (schedRpt.htParmValues.ContainsKey("Users"))
			{
				Common.AreUsersValidToWorkOnThisFarm((schedRpt.htParmValues["Users"]).ToString(), job);
			}

			SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
			             	{
								job.sStatus = ProcessReportObjects(job, schedRpt, true);
			             	});

			// Only the DataSet format returns and caches datasets; for other formats
			// PopulatedDataSets is null.
			if (job.sReportFormat == "DataSet")
			{
				sets = schedRpt.xcSets;
				xcCache.StoreCacheObject(sets, "SavedDataSets" + job.TaskID, 10);
			}
			ret.PopulatedDataSets = sets;
			ret.ParameterDatasets = schedRpt.ParameterDatasets;
			return ret;
		}
		#endregion
		
		#region Process Job - scheduled or not
		/// <summary>
		/// Runs one job to completion: it registers scheduled runs, writes the audit row, runs the
		/// report or the operations, then calls FinalizeJob from finally. Ad hoc runs rethrow
		/// errors after setting the progress monitor's final status, while scheduled runs only
		/// record them.
		/// </summary>
		public static void ProcessJob( xcJobDataContract job, bool isScheduled ) {
			// Registration happens before any check, so that a concurrent ReviewSchedule already
			// sees the job as Running. The early Discovery return and the finally block each undo
			// it.
			if (isScheduled == true)
			{
				RunningJobs.Add(job.nScheduledJobId);
				nRunningProcesses++;

			}
			int nJobAuditId = 0;
			string sAuditJobStatus = "Submitted";
			string distjobstatus = "";
			ProgressMonitor monitor = new ProgressMonitor();
			bool isParentJob=false;
			bool canceled = false;
			bool isDiscoveryException = false;

			bool useOutOfPSession = LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";
			List<xcPopulatedDataSet> setsTobeCached = null;

			// A non-partial Discovery job while another Discovery is running returns at once, with
			// no audit row and no FinalizeJob call.
			if (job.sJobCode == "Discovery" && Belvovan.AdminBridge.Logic.Operations.CPDiscovery.isDiscoveryRunning() != DateTime.MinValue && !job.IsPartialJob)
			{
				if (isScheduled == true)
				{
					nRunningProcesses--;
					RunningJobs.Remove(job.nScheduledJobId);
				}
				return;
			}
			

			if( string.IsNullOrEmpty( job.TaskID ) ) {
				job.TaskID = Guid.NewGuid().ToString();
			}
			// After each branch and in finally, TaskID is set back to this value, so the monitor
			// and FinalizeJob use the same key whatever the processing left in TaskID.
			String saveTaskID = job.TaskID;
			WindowsImpersonationContext sw = null;
			try {
				CPCommon.LoggingUtil.WriteTrace( TraceLevel.Verbose, "Starting job #" + job.nScheduledJobId, CPScheduling.SchedulingSwitch );
				
				// A failure while collecting usage stats is only traced and does not stop the job.
				try
				{
					CPUserValues cpuv = DetailsA.GetUserValues(job.sUser);
					Common.PhoneHomeInfo(job, cpuv);
				}
				catch (Exception e2)
				{
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose,"failed to write stats Info " + job.sJobCode + ", " + e2.Message, CPScheduling.SchedulingSwitch);
				}
				List<PTTreeNode> selection = DeserializeSelection(job.sJobScopeXml);
				if( string.IsNullOrEmpty( job.TaskID ) ) {
					job.TaskID = Guid.NewGuid().ToString();
				}
				
				// For scheduled runs the schedule row is set to Running and a Submitted audit row
				// is inserted. Ad hoc runs keep nJobAuditId at 0, and FinalizeJob returns early
				// for them.
				if (isScheduled == true)
				{
					CommonC.updateJobScheduleLimited(job.nScheduledJobId, nActive: 1, dtNext: job.dtNextRun, sScheduleStatus: "Running");
					nJobAuditId = CommonC.insertJobAudit(job.nScheduledJobId, sAuditJobStatus, job.TaskID, job.sJobScopeXml, job.sParmXml);
				}

				job.sStatus = "";
				// When impersonation is enabled, the rest of the job runs as job.sUser until the
				// context is undone.
				bool useImpersonation = ImpersonateIfNeeded(job, ref sw);

				if (SPAccessC.isClientOM || galsaRio.Logic.Traverse.ParallelProcessingAllowed)
				{
					xcCache.StoreCacheObject(job, "JobInProcess" + saveTaskID, 10);
				}

				if( job.sJobType == "Report" ) {
					xcReportData schedRpt = new xcReportData();
					if(isScheduled && useOutOfPSession) 
					{
						schedRpt.sDTKey = job.TaskID;
					}
					int nOffsetDays = CoreCommon.CalculateOffsetDays(job.dtSchedStart, System.DateTime.Now);
					schedRpt.nOffsetDays = nOffsetDays;
					schedRpt.PopulateReportFromJob(job, isScheduled, selection);
					// For a hierarchy run, CheckJobForMultiProcess decides whether this is a
					// parent job. A parent renders nothing here; it only moves its schedule to the
					// next state, and FinalizeJob later records ParentJob as its audit status.
					if (job.runByHierarchy)
					{
						schedRpt.PreProcessReport(job.sJobCode, false);
						isParentJob = schedRpt.CheckJobForMultiProcess(job);
					}
					if (!isParentJob)
					{
						using (BackgroundReportPage brpt = new BackgroundReportPage())
						{
							// Under impersonation the report runs as the job user; otherwise it
							// runs with elevated privileges.
							if (useImpersonation)
							{
								job.sStatus = brpt.CreateScheduledTelerikReport(job, schedRpt, selection);
							}
							else
							{
								SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
								{
									job.sStatus = brpt.CreateScheduledTelerikReport(job, schedRpt, selection);
								});

							}
							// DataSet output is cached under the saved TaskID so that
							// GetReportData can return it later.
							if (job.sReportFormat == "DataSet")
							{
								setsTobeCached = schedRpt.xcSets;
								if (setsTobeCached != null)
									xcCache.StoreCacheObject(setsTobeCached, "SavedDataSets" + saveTaskID, 10);
							}
						}
					}
					else
					{
						int nAction = 1;
						String sNextStatus = DetermineActiveNextAndStatus(job, ref nAction);
						CommonC.updateJobScheduleLimited(job.nScheduledJobId, nAction, job.dtNextRun, sNextStatus);
					}
					job.TaskID = saveTaskID;

				}
				else if( job.sJobType == "Action" || job.sJobType=="Compliance") {
					bool isDiscovery = job.sJobCode == "Discovery";
					string error = "";
					
					// Partial jobs skip the farm check. When the check fails without a message, a
					// generic one is built before throwing.
					if (!job.IsPartialJob && !CheckIfOpCanBeRun(job.sJobCode, selection, out error))
					{
						if (error.Length == 0)
							error = String.Format("Operation {0} cannot be run on farm", job.sJobCode);
						throw new Belvovan.CommonCore.ControlPointException(error);
					}

					// Hosted sandbox jobs go through the compatibility path, unless
					// HOSTEDCLIENTRUN is true or left unset.
					if (SPAccessC.isClientOM && job.IsSandboxJob == true && !galsaRio.Logic.SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
					{
						SPACompatible.ProcessJob4Hosted(job, monitor, selection);
					}
					else
					{
						if (SPAccessC.isClientOM)
						{
							// With the client object model, a missing selection or a selection
							// made only of this farm's node is split into smaller nodes. Discovery
							// keeps the farm node as well.
							if (selection == null || (selection.Count == 1 && selection[0].type == "FARM" && selection[0].guid == SPAccessC.GetFarmId()))
							{
								selection = SplitFarmSelection(selection, isDiscovery);
							}
						}

						// When XmlActions.Run returns true the status becomes "Job Failed". The
						// job then still goes through both operation runners below.
						if (job.sJobCode == "ExecuteXml")
						{
							if (XmlActions.Run(job.sParmXml, saveTaskID))
								job.sStatus = "Job Failed";

						}

						// Both runners get the same job and selection, in this order.
						xcScheduleA.RunOperations(job, selection, isScheduled);
						ActionsClassic.RunOperations(job, selection, isScheduled);
					}

					job.TaskID = saveTaskID;

					// Discovery takes its message from the progress monitor and passes "" as the
					// task id, so the body is the monitor's status with no report link.
					if (job.sJobCode != "Discovery")
					{
						SetJobCompleteMessage(job.sStatus, job, job.TaskID);
					}
					else
						SetJobCompleteMessage(monitor.GetStatus(job.TaskID, ref isDiscoveryException), job, "");
				}
				// Impersonation is undone before final status and distribution. FinalizeJob then
				// runs elevated instead of as the job user. If an exception skips this line, the
				// context is undone in the finally block.
				if (sw != null)
				{
					sw.Undo();
					sw = null;
				}

				// Ad hoc, non-partial, non-Discovery runs get a final monitor status, chosen by
				// whether sStatus is empty. SubmitPII uses the upload wording.
				if (!job.IsPartialJob && !isScheduled && job.sJobCode != "Discovery")
				{
					if (job.sJobCode == "SubmitPII")
						monitor.SetFinalStatus(saveTaskID, string.IsNullOrEmpty(job.sStatus) ? xcAdminResources.UploadCompleted : xcAdminResources.UploadCompletedWithSomeErrors);
					else
					{
						monitor.SetFinalStatus(saveTaskID, string.IsNullOrEmpty(job.sStatus) ? xcAdminResources.ProcessCompleted : xcAdminResources.ProcessCompletedWithSomeErrors);
					}
				}
				
				// Cancellation is checked only for scheduled runs, and FinalizeJob then records
				// them as cancelled.
				if (isScheduled) canceled = monitor.CheckCancel(job.TaskID);

			}	// end try
			catch( Exception exc ) {
				CommonC.LogError(exc, "", "ProcessJob");
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Processing job #" + job.nScheduledJobId + ":" + exc.ToString(), CPScheduling.SchedulingSwitch, 892);

				// Ad hoc runs report the original exception text. Scheduled runs overwrite the
				// status only when an audit row exists to record it.
				if (!isScheduled)
				{
					job.sStatus = CoreCommon.GetOriginalExceptionString(exc);
				}
				else
					if (nJobAuditId > 0)
						job.sStatus = CoreCommon.GetExceptionString(exc);

				// Ad hoc, non-partial failures are shown on the monitor and rethrown; the finally
				// block still runs first. In all other cases the error is kept in sStatus and only
				// finalization follows.
				if (!job.IsPartialJob && !isScheduled)
				{
					monitor.SetFinalStatus(saveTaskID, job.sStatus);
					throw exc;
				}
				else
					setsTobeCached = null;
			}
			finally {
				// Covers exceptions that skipped the earlier Undo.
				if (sw != null)
					sw.Undo();
				job.TaskID = saveTaskID;
				if (!job.IsPartialJob)
				{
					// distjobstatus is "" here, so FinalizeJob takes the task id for the audit row
					// from job.TaskID.
					FinalizeJob(job, nJobAuditId, distjobstatus, isScheduled, isParentJob, canceled);
				}

				if (isScheduled == true)
				{
					nRunningProcesses--;
					RunningJobs.Remove(job.nScheduledJobId);
				}
			}
		}

		/// <summary>
		/// Replaces a farm-level selection with SPACompatible's split. For Discovery the farm node
		/// is appended after the split: the single given node, or a new node for this farm when
		/// there is not exactly one.
		/// </summary>
		public static List<PTTreeNode> SplitFarmSelection(List<PTTreeNode> selection, bool isDiscovery)
		{
			PTTreeNode farm = null;
			if (isDiscovery)
			{
				if (selection != null && selection.Count == 1)
					farm = selection[0];
				else
					farm = new PTTreeNode(EntityType.Farm, SPAccessC.GetFarmId(), "FARM", "FARM", "", 1);
			}

			selection = SPACompatible.SplitFarmSelection(selection);

			if (isDiscovery)
				selection.Add(farm);
			
			return selection;
		}
		/// <summary>
		/// Returns true when the selection is empty, when the operation code is unknown, or when no
		/// node belongs to this farm. Otherwise only the first node of this farm is tested, and on
		/// refusal the message lists the operation's exclusions.
		/// </summary>
		public static bool CheckIfOpCanBeRun(string sJobCode, List<PTTreeNode> selection, out string errorMessage)
		{
			errorMessage = "";
			if (selection.Count > 0)
			{
				galsaRio.Logic.ProtoActions.PopulateContractAux(new FarmPropertiesDataContract());
				var oper = galsaRio.Logic.ProtoActions.GetOperation(sJobCode);
				var farmsel = selection.Cast<PTTreeNode>().Where(nd => nd.FARMGUID == SPAccessC.GetFarmId()).ToList();

				if (oper != null && farmsel != null && farmsel.Count > 0 && !Belvovan.Core.Logic.Selection.SelectionCommon.ProceedWithAction(farmsel[0], oper))
				{
					errorMessage = string.Format("Operation {0} cannot be run on farm {1}, possible reasons: {2}", sJobCode, farmsel[0].FARMNAME, String.Join(",", oper.Exclusions.ToArray()));
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, errorMessage, CPScheduling.SchedulingSwitch, 893);
					return false;
				}

			}
			return true;
		}
		
		/// <summary>
		/// Returns whether ENABLEIMPERSONATION is on, not whether impersonation succeeded. wic is
		/// assigned only when the setting is on, so callers undo it only when it is non-null.
		/// </summary>
		private static bool ImpersonateIfNeeded(xcJobDataContract job, ref WindowsImpersonationContext wic)
		{
			bool impersonate = LibCommon.getAppSettings("ENABLEIMPERSONATION").ToLower() == "true";
			if (impersonate)
			{
				wic = CoreCommon.Impersonate(job.sUser);
			}
			return impersonate;
		}
		
		/// <summary>
		/// Adds a one-off, active, Pending Action schedule row for the copy or move described by
		/// parms1, with a Both distribution copied from job. The new row starts the backup-day
		/// count later than the original start and ends one hour after it. Finally, the caller's
		/// job gets the code from CPCopyMove.GetJobCode.
		/// </summary>
		public static void InsertScheduleForCopy(galsaRio.Logic.ActionDataHolder parms1, xcJobDataContract job)
		{
			string sOp;
			string parmXml = CPCopyMove.GetMovingParameters(parms1, out sOp);

			xcJobDataContract jobNew = new xcJobDataContract();
			// The XML serialize and deserialize round trip makes a separate copy, so changes to
			// jobNew do not reach job.
			jobNew = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(CoreCommon.SerializeObjectToXML(job, typeof(xcJobDataContract)));
			
			// GetMovingParameters must return a non-empty string. Its first character is dropped
			// unless it already starts the XML.
			if (parmXml[0] != '<')
			{
				parmXml = parmXml.Remove(0, 1);
			}

			jobNew.sParmXml = parmXml;
			jobNew.dtSchedStart = jobNew.dtSchedStart.AddDays(Convert.ToDouble(CPCopyMove.GetBackupDays(parms1)));
			jobNew.dtSchedEnd = jobNew.dtSchedStart.AddHours(1);


			jobNew.sJobCode = sOp;
			jobNew.sJobType = "Action";

			jobNew.sScheduleStatus = "Pending";
			int sendLog = 0;
			int sendList = 0;
			// The two flags are stored as 0 or 1 in IncludeDateTimeStamp and UseListVersioning.
			if (jobNew.bIncludeStamp) sendLog = 1;
			if (jobNew.bUseListVersioning) sendList = 1;


			int distToAdmins = 0;
			int distToSiteCollAdmins = 0;
			int runByHierarchy = 0;
			int parentJobId = 0;

			jobNew.sFarmGuid = SPAccessA.GetFarmId().ToString();

			Dictionary<string, object> ht = new Dictionary<string, object>();
			ht.Add("@Parms", jobNew.sParmXml);
			ht.Add("@JobScope", jobNew.sJobScopeXml);
			ht.Add("@JobType", jobNew.sJobType);
			ht.Add("@JobCode", jobNew.sJobCode);
			ht.Add("@ReportFormat", jobNew.sReportFormat);
			ht.Add("@DistToAdmins", distToAdmins);
			ht.Add("@DistToSiteCollAdmins", distToSiteCollAdmins);
			ht.Add("@RunByHierarchy", runByHierarchy);
			ht.Add("@ParentJobId", parentJobId);
			ht.Add("@JobName", CPCopyMove.GetJobName(parms1, jobNew.sJobName));
			ht.Add("@Recurring", 0);
			ht.Add("@Active", 1);
			ht.Add("@TypeInterval", "");
			ht.Add("@OutputFileName", jobNew.sOutputFileName);
			ht.Add("@Interval", jobNew.nInterval);
			ht.Add("@StartScheduleDt", jobNew.dtSchedStart);
			ht.Add("@EndScheduleDt", jobNew.dtSchedEnd);
			ht.Add("@NextRunDt", jobNew.dtSchedStart);
			ht.Add("@ScheduleJobText", jobNew.sScheduleJobText);
			ht.Add("@ScheduleStatus", jobNew.sScheduleStatus);
			ht.Add("@UserId", jobNew.nUserId);
			ht.Add("@IncludeDateTimeStamp", sendLog);
			ht.Add("@UseListVersioning", sendList);
			
			// The new row id is needed before the distribution row can be attached to it.
			jobNew.nScheduledJobId = CommonC.InsertScheduleRow(ht);

			var dist = new xcJobDistributionData();
			dist.sEmailMessageText = job.sEmailMessageText;
			dist.sEmailTo = job.sEmailTo;
			dist.sEmailSubjectLine = job.sEmailSubjectLine;
			dist.sDistType = "Both";
			dist.nSequence = 1;
			
			CommonC.insertJobDistribution(jobNew.nScheduledJobId, dist);

			job.sJobCode = CPCopyMove.GetJobCode(parms1);
		}
		
		/// <summary>
		/// Records the result of a scheduled run. It returns "" at once for ad hoc runs or ids of 0
		/// or less. Otherwise it distributes the output, works out the audit status, and writes the
		/// audit row and the schedule state, all under elevated privileges. It returns the audit
		/// status that was written.
		/// </summary>
		public static string FinalizeJob(xcJobDataContract distjobdata,
		                                 int nJobAuditId, string sTaskId, bool IsScheduled, bool isParentJob, bool isJobCancelled)
		{

			if (distjobdata.nScheduledJobId <= 0 || IsScheduled == false)
			{
				return "";
			}
			int nActive = 1;
			string sScheduleStatus = distjobdata.sScheduleStatus;
			string sJobStatus = "";
			string sStatusMessage = distjobdata.sStatus;
			string sEmailSettingsError = "";
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Finalizing job #" + distjobdata.nScheduledJobId + ",  status: " + distjobdata.sStatus, CPScheduling.SchedulingSwitch);


			xcSecurity.RunWithElevatedPrivileges(
				() =>
				{
					try
					{
						#region despensable code
						// Parent jobs skip distribution. Their audit status is set in the finally
						// block below.
						if (! isParentJob)
						{
							CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Finalizing job #" + distjobdata.nScheduledJobId + ", getting e-mail settings ", CPScheduling.SchedulingSwitch);
							sEmailSettingsError = CPScheduling.SetMailSettings(distjobdata);

							if (string.IsNullOrEmpty(distjobdata.sStatus))
							{
								CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Finalizing job #" + distjobdata.nScheduledJobId + ",  processing distributions " + distjobdata.sStatus, CPScheduling.SchedulingSwitch);
								// The mail-settings error is placed in sStatus because
								// processJobDistribution keeps a non-empty incoming status in
								// sResult. That stops every e-mail row from sending and carries
								// the error into the returned status.
								distjobdata.sStatus = sEmailSettingsError;
								distjobdata.sStatus = processJobDistribution(distjobdata.nScheduledJobId, distjobdata, "");
								CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Finalizing job #" + distjobdata.nScheduledJobId + ",changing schedule  status: " + distjobdata.sStatus, CPScheduling.SchedulingSwitch);
								// A list-sharing setting message counts as success. Any other
								// non-empty distribution result becomes DistributionError.
								if (distjobdata.sStatus == "" || distjobdata.sStatus == xcAdminResources.ShareListSetting)
								{
									sJobStatus = isJobCancelled & IsScheduled ? xcAdminResources.CancelledJob : xcAdminResources.Complete;
								}
								else
								{
									sJobStatus = xcAdminResources.DistributionError;
								}
							}
							else
							{
								// A job that already failed is marked Failed. Action, Report and
								// Compliance jobs still send the failure distribution, and the
								// original message is restored if the distribution left sStatus
								// empty.
								sJobStatus = xcAdminResources.Failed;
								if (distjobdata.sJobType == "Action" || distjobdata.sJobType == "Report" || distjobdata.sJobType == "Compliance")
								{
									processJobDistribution(distjobdata.nScheduledJobId, distjobdata, sJobStatus);
									if (string.IsNullOrEmpty(distjobdata.sStatus)) distjobdata.sStatus = sStatusMessage;
								}
							}
						}
						#endregion despensable code
					}
					catch (Exception e)
					{
						sJobStatus = xcAdminResources.Failed;
						distjobdata.sStatus = CoreCommon.GetExceptionString(e);
						CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Finalizing job #" + distjobdata.nScheduledJobId + ":" + e.ToString(), CPScheduling.SchedulingSwitch, 894);
						CommonC.LogError(e, "", "FinalizeJob:" + System.Environment.MachineName);
					}
					finally
					{
						try
						{
							if (isParentJob == false)
							{
								// Non-parent jobs get their Active flag, next run and status from
								// DetermineActiveNextAndStatus. The next run may be clamped to the
								// schedule end.
								sScheduleStatus = DetermineActiveNextAndStatus(distjobdata, ref nActive);
								if (string.IsNullOrEmpty(sTaskId)) sTaskId = distjobdata.TaskID;
							}
							// IsScheduled is always true here because of the early return, so
							// cancellation alone decides between CancelledJob and Complete.
							if (IsScheduled)
							{
								if (isParentJob)
								{
									sJobStatus = isJobCancelled & IsScheduled ? xcAdminResources.CancelledJob : xcAdminResources.Complete;
									distjobdata.sStatus = xcAdminResources.ParentJob;
								}

								CommonC.updateJobAuditById(nJobAuditId, sJobStatus, distjobdata.sStatus, sTaskId);
								// Parent schedules were already updated in ProcessJob, so only
								// non-parent rows are written here. Old-format jobs also get their
								// parameter XML rewritten.
								if (!isParentJob)
								{
									CommonC.updateJobScheduleLimited(distjobdata.nScheduledJobId, nActive, distjobdata.dtNextRun, sScheduleStatus);
									if (distjobdata.IsOldFormat)
										CommonC.updateJobScheduleDataLimited(distjobdata.nScheduledJobId, distjobdata.sParmXml);

								}
							}
						}
						catch (Exception e2)
						{
							CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Writing status- " + CoreCommon.xc2string(distjobdata.sStatus) + "Finalizing job #" + CoreCommon.xc2string(distjobdata.nScheduledJobId) + ":" + e2.ToString(), CPScheduling.SchedulingSwitch, 895);
							CommonC.LogError(e2, "", "FinalizeJob2");
						}
					}
                }
				);
			return sJobStatus;
		}

		/// <summary>
		/// Recurring jobs whose next run or the current time is past the schedule end become
		/// Retired and inactive, with dtNextRun set to the end. Example: end at 18:00 and next run
		/// 19:00 gives Retired with a next run of 18:00. Other recurring jobs stay Pending and
		/// active, and non-recurring jobs always retire.
		/// </summary>
		private static string DetermineActiveNextAndStatus(xcJobDataContract distjobdata, ref int nActive)
		{
		    string sScheduleStatus;
		    if (distjobdata.Recurring)
		    {
		        if (distjobdata.dtNextRun > distjobdata.dtSchedEnd || System.DateTime.Now > distjobdata.dtSchedEnd)
		        {
		            nActive = 0;
		            distjobdata.dtNextRun = distjobdata.dtSchedEnd;
		            sScheduleStatus = "Retired";
		        }
		        else
		        {
		            nActive = 1;  // leave active while recurring
		            sScheduleStatus = "Pending";
		        }
		    }
		    else
		    {
		        nActive = 0;
		        sScheduleStatus = "Retired";
		    }
		    return sScheduleStatus;
		}
		
		/// <summary>
		/// Reads the distribution rows of a scheduled job.
		/// </summary>
		public static string processJobDistribution( int nJobId, xcJobDataContract j, string sJobStatus )
		{
			return processJobDistribution( nJobId,j,sJobStatus, true);
		}

        /// <summary>
        /// True when at least one List or Both row points to a farm URL other than this farm's,
        /// compared without regard to case. The first Email-only row returns false and stops the
        /// scan, and no rows also gives false.
        /// </summary>
        public static bool isJobToRemoteFarmOnly(int nJobId)
        {
            String sDistType = "";
            Boolean isRemote = false;

            WebDataManager dbMan = new WebDataManager();
            const string DMConn = "xcAdmin";
            CommonC.OpenAdminConnection(DMConn, dbMan);

            CPSqlDataReader rdr = CommonC.ReadDistribution(nJobId, true, dbMan, DMConn);
            if (rdr == null) return false;
            String localFarm = CommonC.getFarmNode().url;
            while (rdr.Read())
            {
                sDistType = "";
                sDistType = (String)rdr["DistType"];
                if (sDistType == "List" | sDistType == "Both")
                {
                    String remoteFarm = CoreCommon.xc2string(rdr["FARMURL"]);
                    if (!string.IsNullOrEmpty(remoteFarm) && !string.IsNullOrEmpty(localFarm) && remoteFarm.ToLower() != localFarm.ToLower())
                    {
                        isRemote = true;
                    }
                }
                else
                {
                    isRemote = false;
                    break;
                }
            }
            rdr.Close();
            return isRemote;
        }

        /// <summary>
        /// Sends a job's output to each of its distribution rows and returns the combined status.
        /// List and Both rows upload the file to a list, on a remote farm through its file transfer
        /// service or locally through updateList. Email and Both rows send mail with the file
        /// attached.
        /// </summary>
        public static string processJobDistribution( int nJobId, xcJobDataContract j, string sJobStatus, Boolean isScheduledJob )
		{
			// An alert with an empty message text sends nothing.
			if (j.sJobType == "Alert" && string.IsNullOrEmpty(j.sEmailMessageText))
				return "";

			string sResult = "";
			// For a failed job the earlier status is discarded. Otherwise it is kept in sResult,
			// and a non-empty sResult stops mail from being sent below.
			if (sJobStatus == "Failed")
			{
				j.sStatus = "";
			}
			else
			{
				sResult = j.sStatus;
				j.sStatus = "";
			}

			string sUpdateListStatus = "";
			String sSendMailResult = "";
			String sEmail = "";
			bool isEmailMixed = false;
			String sMailErrors = "";

			WebDataManager dbMan = new WebDataManager();
			const string DMConn = "xcAdmin";
			CommonC.OpenAdminConnection(DMConn,  dbMan);
			
			String sDistType = "";
			String sListguid = "";
            String sFarmURL = "";
            String sSiteguid = "";
            String sWebguid = "";
            String sFolderUrl = "";

			CPSqlDataReader rdr = CommonC.ReadDistribution( nJobId, isScheduledJob, dbMan, DMConn );
			if (rdr == null)
			{
				dbMan.CloseConnectionIfExists(DMConn);
				return "Reading distribution failed";
			}
			while (rdr.Read() ) {
				sDistType = "";
				sDistType = (String)rdr["DistType"];
				if( sDistType == "List"  | sDistType == "Both"){
					sListguid = CoreCommon.xc2string(rdr["LISTGUID"]);
                    sFarmURL = CoreCommon.xc2string(rdr["FARMURL"]);
                    sSiteguid = CoreCommon.xc2string(rdr["SITEGUID"]);
                    sWebguid = CoreCommon.xc2string(rdr["WEBGUID"]);
                    sFolderUrl = CoreCommon.xc2string(rdr["FOLDERURL"]);
                    String localFarm = CommonC.getFarmNode().url;
                    // A row whose farm URL differs from this farm's is uploaded remotely. The
                    // combined size of the file and the call's string arguments must stay within
                    // maxmessagesize, or the method returns FileTransferFailure at once.
                    if (!string.IsNullOrEmpty(sFarmURL) && !string.IsNullOrEmpty(localFarm) && sFarmURL.ToLower() != localFarm.ToLower())
					{
						string clientToken = ServicesCommon.InitializeAdminService("");
						
						string remoteUrl = sFarmURL;
						long maxmessagesize = 2147483547;

						if (j.bytes.Length + j.sCompleteFileName.Length + j.sJobName.Length +
							sSiteguid.Length + sWebguid.Length + sListguid.Length + sFolderUrl.Length + clientToken.Length > maxmessagesize)
						{
							sJobStatus = "Failed";
							j.sStatus = xcAdminResources.FileTransferFailure;
							CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "File is too large to transfer to remote farm '" + sFarmURL + ", Title: " + j.sCompleteFileName, CPScheduling.SchedulingSwitch, 896);
							rdr.Close();
							dbMan.CloseConnectionIfExists(DMConn);
							return j.sStatus;
						}
						string xferSvcUrl = remoteUrl + CoreCommon.FSLayoutsBelvovan() + "Services/FileXferService.svc";
						CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "calling remote service ProcessUpdateList: Remote FarmURL : " + remoteUrl + ", serviceUrl : " + xferSvcUrl + ", ScheduleJobID : " + j.nScheduledJobId + ", Status : " + j.sStatus, CPScheduling.SchedulingSwitch);

						var client = new WCFClient(xferSvcUrl);
						

						WindowsImpersonationContext wic = null;
						// The upload runs under the job user's identity when impersonation is
						// enabled, and the finally block undoes it even if the call fails.
						ImpersonateIfNeeded(j, ref wic);
		
						try
						{
						client.UseServiceClient<IFileXferService>(
							(clt) => {
		                     	                     	        sUpdateListStatus = clt.ProcessUpdateList(j.bytes, j.sCompleteFileName, j.sJobName, sSiteguid, sWebguid, sListguid, sFolderUrl, clientToken); 
		                     }
						);
						}
						finally
						{
						if (wic != null)
							wic.Undo();
						}




					}
					else if (!string.IsNullOrEmpty(sListguid) && !string.IsNullOrEmpty(sSiteguid) && j.bytes != null && j.bytes.Length > 0)
					{
						WindowsImpersonationContext wic = null;
						ImpersonateIfNeeded(j, ref wic);
						CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Finalizing job #" + j.nScheduledJobId + ", calling updateList " + j.sStatus, CPScheduling.SchedulingSwitch);
						sUpdateListStatus =
								SPAccessC.updateList(j.bytes, j.sCompleteFileName, j.sJobName, sSiteguid, sWebguid, sListguid, sFolderUrl);
						if (sUpdateListStatus == "ShareListSetting")
							sUpdateListStatus = xcAdminResources.ShareListSetting;
						if (wic != null)
							wic.Undo();
					}
				}

				if( sDistType == "Email"  | sDistType == "Both") {
					j.sEmailSubjectLine = CoreCommon.xc2string(rdr["EmailSubjectLine"]);
					// The row's body is followed by the job's own message for Alert, Action and
					// Compliance jobs, which is the text SetJobCompleteMessage or ProcessAlerts
					// produced. A failed job gets a Failed prefix.
					j.sEmailMessageText = CoreCommon.xc2string(rdr["EmailMessageText"]) + ((j.sJobType=="Alert" || j.sJobType == "Action" || j.sJobType == "Compliance")? j.sEmailMessageText: "");
					if (sJobStatus == "Failed")
						j.sEmailMessageText = "Job Status: Failed.     " + j.sEmailMessageText;
					j.sEmailTo = CoreCommon.xc2string(rdr["EmailAddress"]);
					
					// Admin distribution options replace the recipient list with what
					// AddSiteAdminDistribution returns.
					if (j.distToAdmins || j.distToSiteAdmins)
					j.sEmailTo = SchedulingCommon.AddSiteAdminDistribution(j);
					

					if (!string.IsNullOrEmpty(j.sEmailTo))
					{
						
						if (string.IsNullOrEmpty(sResult))
						{
						// Semicolons and commas both separate addresses, and invalid addresses are
						// dropped. sEmail is declared outside the row loop, so addresses collected
						// for one row stay in the list for later rows.
						string[] emails = j.sEmailTo.Replace(";", ",").Split(',');
						for (int i = 0; i < emails.Length; i++)
						{
							if (CPReportsCommon.isEmailOkay(emails[i]))
							{
								if (string.IsNullOrEmpty(sEmail))
									sEmail = emails[i];
								else
									sEmail = sEmail + "," + emails[i];
							}
						}
						CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Sending e-mail. To:" + sEmail + ", Subject: " + j.sEmailSubjectLine + ", Body: " + j.sEmailMessageText, CPScheduling.SchedulingSwitch);
						sSendMailResult = CoreCommon.sendMail(j.sEmailFrom, sEmail, j.sEmailSubjectLine,
						                                      j.sEmailMessageText, j.smtpName, j.sCompleteFileName, j.bytes);
						// When sending returns an error, the message text is appended to the
						// status as well.
						if (!string.IsNullOrEmpty(sSendMailResult))
						{
							if(!string.IsNullOrEmpty(j.sEmailMessageText))
							j.sStatus = j.sStatus + "   " + j.sEmailMessageText;
						}
						}
						else
						{
							isEmailMixed = true;
						}
					}
				}
			}
			rdr.Close();
			dbMan.CloseConnectionIfExists(DMConn);

			// sResult survives only when an e-mail row was skipped because of it.
			if (!isEmailMixed)
				sResult = "";

			// Only the last list upload result is kept. The status is then built as the skipped
			// earlier status, then the mail error, then the list status, separated by spaces.
			// Example: sResult "A" and mail error "B" give "A B ".
			if (!string.IsNullOrEmpty(sUpdateListStatus))
				j.sStatus = sUpdateListStatus;

			if (!string.IsNullOrEmpty(sSendMailResult))
				j.sStatus = sSendMailResult + " " + j.sStatus;

			if (!string.IsNullOrEmpty(sResult))
				j.sStatus =  sResult  + " " + j.sStatus;

			return j.sStatus;

		}
		#endregion

		/// <summary>
		/// Same rules as the xcJobData overload. The link here also carries TopType=FARM and
		/// RUNNOW=true.
		/// </summary>
		public static void SetJobCompleteMessage(string sMessage, xcJobDataContract job, String TaskID)
		{
			var sLinkMessage = "";
			if (!string.IsNullOrEmpty(TaskID))
			{
				try
				{
					sLinkMessage = " " + xcAdminResources.REPORTAT + " " + CPCommonA.GetCPBaseURL() + CoreCommon.FSLayoutsBelvovan() + "xcReport.aspx?TopType=FARM&REPORT=xcrTaskAuditReport&TaskID=" + TaskID + "&ExpandDetails=true&RUNNOW=true";
				}
				catch {}
			}
			if (TaskID == "")
				job.sEmailMessageText = sMessage;
			else
			{
				if (String.IsNullOrEmpty(sMessage))
					job.sEmailMessageText = "\n" + xcAdminResources.JOBCOMPLETE + sLinkMessage;
				else
					job.sEmailMessageText = "\n" + xcAdminResources.JOBCOMPLETEERRORS + sLinkMessage;
			}


		}

		#region Review Schedule
		/// <summary>
		/// Starts anomalous activity processing and always returns "".
		/// </summary>
		public static string ReviewAAD()
		{
			PC.StartAnomalousActivity();
			
			return "";
		}
		/// <summary>
		/// One scheduler pass. It checks the license, then, when licensed, reviews orphans and
		/// submits due alert, report and action jobs within the MAXSUBMIT slots, then compliance
		/// and anomalous-activity work. License and user-count syncing run even without a license.
		/// It returns a summary, or the exception text when job submission fails.
		/// </summary>
		public static string ReviewSchedule()
		{
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "Scheduling processing started, beginning ReviewSchedule, user: " + SPAccessC.GetUserName(), CPScheduling.SchedulingSwitch);
			var licenseAccquired = true;
			var errorMessage = "";
			// A license failure of any kind is traced. It skips job submission but not the sync
			// calls at the end.
			try 
			{
				CPLicenseActivator.GetStamp("", Common.GetCPCurrentVersion(false), true);
			}
			catch (System.Runtime.Serialization.SerializationException ex)
			{
				licenseAccquired = false;
				errorMessage = string.Format("Error serializing: '{0}'. '{1}'", ex.Message, ex.StackTrace);
			}
			catch (galsaRio.Logic.LicenseException ex)
			{
				licenseAccquired = false;
				errorMessage = string.Format("Error getting existing license: '{0}'. '{1}'", ex.Message, ex.StackTrace);
			}
			catch (Exception ex)
			{
				licenseAccquired = false;
				errorMessage = string.Format(string.Format("Error getting license: '{0}'. '{1}'", ex.Message, ex.StackTrace));
			}
			
			if (!licenseAccquired)
			{
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, errorMessage, CPScheduling.SchedulingSwitch);
			}
			
			// The token and the service URL are fetched before the license branch because the sync
			// calls after it need them too.
			string token = ServicesCommon.InitializeAdminService("");
			string reviewRemoteScheduleUrl;
			string retValue = "";
			reviewRemoteScheduleUrl = ServicesCommon.GetServiceURL("", "Services/Scheduling.svc");

			if (licenseAccquired)
			{
				string farmGuid = SPAccessC.GetFarmId().ToString();
				
				if (scheduleTimeGate < DateTime.Now.AddDays(-1))
				{
					scheduleTimeGate = TrimDate(DateTime.Now, DateTimePrecision.Minute);
				}
				int nOverideRetryInterval = 0;
				nOverideRetryInterval = (int)galsaRio.Logic.CoreCommon.xc2long(LibCommon.getAppSettings("OVERIDESCHEDULETIMERMINUTES"));
				// isDiscoveryRunning gives DateTime.MinValue when no Discovery is running. A
				// Discovery started within the last two days returns "DiscoveryInProcess" before
				// anything is submitted or synced.
				if (CPDiscovery.isDiscoveryRunning() > DateTime.Now.AddDays(-2))
				{
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Scheduling processing deferred due to Discovery, next scheduled to proceed at: " + scheduleTimeGate.ToString(), CPScheduling.SchedulingSwitch);
					return "DiscoveryInProcess";

				}
				// Orphans are reviewed only when no scheduled job is running in this process.
				if (nRunningProcesses == 0)
				{
					ReviewScheduleForOrphans();
				}
				
				PC.StartProvisioningProcess();
				RefreshComplianceTokens();
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "Scheduling processing started, number of running processes:" + nRunningProcesses + ", user: " + SPAccessC.GetUserName(), CPScheduling.SchedulingSwitch);
				WebDataManager dbMan = new WebDataManager();
				string sConn = "xcAdmin";
				try
				{
					CommonC.OpenAdminConnection(sConn, dbMan);

					PropertyDict ParmList = new PropertyDict();
					int maxprocesses;
					// An unreadable MAXSUBMIT counts as 0. Example: MAXSUBMIT 5 with 2 running
					// leaves 3 non-alert jobs for this pass, and a negative result submits none.
					int.TryParse(LibCommon.getAppSettings("MAXSUBMIT"), out maxprocesses);
					maxprocesses = maxprocesses - nRunningProcesses;
					int nToDo = 0;
					int nOrgDone = 0;
					DateTime now = DateTime.Now;
					string userName = "";
					CPSqlDataReader rdr = null;

					ParmList.Add("@FARMGUID", farmGuid);
					try
					{
						rdr = dbMan.GetDatareader(sConn, "SQL", "GET_SCHEDULE", ParmList);
					}
					catch (Exception e)
					{
						LoggingUtil.WriteTrace(TraceLevel.Error, "Problem Reviewing Schedule " + e.ToString(), SchedulingCommon.SchedulingSwitch, 897);
					}
					List<xcJobDataContract> alerts = new List<xcJobDataContract>();
					List<xcJobDataContract> jobstoProcess = new List<xcJobDataContract>();
					bool isDiscoveryIn = false;
					// Reading stops after the row that brings in a Discovery job.
					while (rdr.Read()  && ! isDiscoveryIn)
					{
						var j = CommonC.GetJobFromDR(rdr);
						DateTime nextDateTime = DateTime.Now;
						if (j.sJobCode == "FarmUserCount" && j.dtSchedStart >= nextDateTime && j.dtSchedStart <= nextDateTime.AddDays(7))
						{
							if (j.sScheduleStatus == "Running" || j.sScheduleStatus == "Pending")
								isFarmUserCountScheduled=true;
						}
						userName = CommonC.GetUserName((int)rdr["UserId"]);
						j.sUser = userName;
						// The end of the last run, or the schedule start when there is none,
						// becomes the start of the alert window in ProcessAlerts.
						j.dtLastGoodRun = rdr["RunEndDtTime"] is DBNull ? j.dtSchedStart : (DateTime) rdr["RunEndDtTime"];


						// Rows of jobs still inside ProcessJob count as Running, so they are not
						// submitted again.
						foreach (int aJobID in RunningJobs)
						{
							if (aJobID == j.nScheduledJobId)
							{
								j.sScheduleStatus = "Running";
							}
						}
						if (j.dtNextRun <= now && j.sScheduleStatus != "Running")
						{
							// Discovery clears jobs already picked and sets nOrgDone to one below
							// the limit. Example: limit 5 gives 4, and adding Discovery fills the
							// fifth slot, so it runs alone.
							if (j.sJobCode == "Discovery")
							{
								jobstoProcess.Clear();
								nOrgDone = maxprocesses - 1;
								isDiscoveryIn = true;
							}

							// Recurring jobs advance their next run only when they are alerts or a
							// slot is free. A job left out keeps its due time and is picked up by
							// a later pass.
							if (j.Recurring)
							{
								if (j.sJobType == "Alert" || nOrgDone < maxprocesses)
								{
									j.dtNextRun = GetRelativeStartDate(j, 1);

								}
							}
							if (j.sJobType == "Alert")
							{
				
								j.sStatus = "";
								
								alerts.Add(j);
							}
							else
							{
								// nToDo counts every due non-alert job, including those left out
								// for lack of slots.
								nToDo++;
								if (nOrgDone < maxprocesses)
								{
									jobstoProcess.Add(j);
									LoggingUtil.WriteTrace(TraceLevel.Info, "Adding job to processing:" + j.nScheduledJobId + ", user: " + SPAccessC.GetUserName(), CPScheduling.SchedulingSwitch);
									nOrgDone++;
								}
							}
							
						}
					}
					rdr.Close();

					if (isDiscoveryIn)
						nOrgDone = 1;
					
					// All due alerts go to the service in a single call.
					if (alerts.Count > 0)
					{
						new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(
							clt => clt.ProcessAlerts(alerts, token)
						);
					}
					xcJobDataContract wkJob = null;
					try
					{
						// Each job gets its own client and call. An exception ends the loop, so
						// the remaining jobs wait for the next pass.
						for (int i = 0; i < jobstoProcess.Count; i++)
						{
							xcJobDataContract jobToExecute = jobstoProcess[i];
							wkJob = jobstoProcess[i];
							StoreOnlineLogin(ref jobToExecute);
							var wcfClient = new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC };
							wcfClient.UseServiceClient<IScheduling>(
								clt => clt.ProcessJob(jobToExecute, token, true));
						}
					}
					catch (Exception e)
					{
						if (wkJob == null)
							throw new Belvovan.CommonCore.ControlPointException("No job found to process");
						
						CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Error submitting job " + wkJob.nScheduledJobId + " " + e.ToString(), CPScheduling.SchedulingSwitch, 898);
					}

					if (!isDiscoveryIn)
						retValue = nOrgDone + " scheduled requests submitted. " + nToDo + " found in queue.";
					else
						retValue = "Discovery job found in queue, 1 scheduled request submitted. ";

					scheduleTimeGate = scheduleTimeGate.AddMinutes(nOverideRetryInterval);
					
					// Compliance work runs only on versions newer than SPV12 with
					// ISSCMBYTIMERJOBENABLED true or left unset, and each part is skipped while
					// its flag shows it running.
					if (VersionCompatible.VersionNumber > SPVersion.SPV12 && galsaRio.Logic.SNames.IsTrueOrDefault("ISSCMBYTIMERJOBENABLED"))
					{
						if (! isComplianceResultsRunning)
						{
							new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(
								clt => clt.ProcessComplianceResults(token));
						}

						if (! isCompliancePendingRunning)
						{
	
							new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(
								clt => clt.ProcessCompliancePending(token));
						}

					}


					var isAADEnabled = CoreCommon.getAppSettings("ANOMALOUSACTIVITYENABLED").ToLower() == "true" ? 1 : 0;
					if (isAADEnabled != 0)
					{
						PC.StartAnomalousActivity();
					}

				}
				catch (Exception ex2)
				{
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Error processing schedules " + ex2.ToString(), CPScheduling.SchedulingSwitch, 899);
					return ex2.ToString();   // this error will show in the scheduler log
				}
				finally
				{
					dbMan.CloseConnectionIfExists(sConn);
				}
			}
			
			// Both sync calls run whether or not the license was acquired, skipped only while
			// their flags are set.
			if (! isSyncLicenseInfoWithLicensingServerRunning)
			{ 
				new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(
					clt => clt.SyncLicenseInfo(token));
		        	
			}

			if (!isSyncFarmUserCountInfoWithLicensingServerRunning)
			{
				new WCFClient(reviewRemoteScheduleUrl, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(
					  clt => clt.SyncUserCountInfo(token));
					
			}
			// The farm user count runs in process, and not under the client object model.
			if (!SPAccessC.isClientOM && ! isProcessFarmUserCountRunning)
			{
				PC.ProcessFarmUserCount();
			}
			
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, retValue + " Next scheduled to proceed at: " + scheduleTimeGate.ToString(), CPScheduling.SchedulingSwitch);
			return retValue;
		}
		/// <summary>
		/// Copies the hosted login from session state into the job: AUTHHOSTED into schedulerUser
		/// and AUTHHOSTEDPWD into Chruken. It needs a current request with session state, and
		/// AUTHHOSTEDPWD must be present whenever AUTHHOSTED is.
		/// </summary>
		public static void StoreOnlineLogin(ref xcJobDataContract jobToExecute)
		{
			if (HttpContext.Current.Session["AUTHHOSTED"] != null)
			{
				jobToExecute.schedulerUser = HttpContext.Current.Session["AUTHHOSTED"].ToString();
				jobToExecute.Chruken = HttpContext.Current.Session["AUTHHOSTEDPWD"].ToString();
			}

		}
		/// <summary>
		/// Finds audit rows left unfinished, marks them Failed, and moves their schedules to the
		/// next state. A single job object is reused for every row read.
		/// </summary>
		public static void ReviewScheduleForOrphans()
		{
			var dbMan = CommonC.OpenAdminConnection("DBCONN");
			var j = new xcJobDataContract();
			DateTime nextDateTime = DateTime.Now;
			int nJobAuditId = 0;
			string sJobId = "";
			string oldStatus = "Job failed for unknown reasons, possibly due to an unexpected IIS or operating system event";
			string sStatus = "";
			int nActive = 0;
			bool isJobOrphan = false;
			// The cutoff is twelve hours before now. Only runs that started earlier than that
			// count as orphaned.
			DateTime dtNow = DateTime.Now.AddHours(-12);
			DateTime lastRunStartTime = new DateTime();
			bool isUpdateRequired = false;

			try
			{
				PropertyDict toGet = new PropertyDict();
				CPSqlDataReader rdr = dbMan.GetDatareader("DBCONN", "SQL", "GET_ORPHANED_SCHEDULE_AND_LAST_AUDIT", toGet);
				while (rdr.Read())
				{
					isUpdateRequired = false;
					j.nScheduledJobId = (int)rdr["ScheduledJobId"];
					nJobAuditId = (int)CoreCommon.xc2long(rdr["JobAuditId"]);
					sJobId = CoreCommon.xc2string(rdr["TaskId"]);
					j.Active = Convert.ToBoolean(rdr["Active"]);
					j.Recurring = Convert.ToBoolean(rdr["Recurring"]);
					j.dtSchedStart = ((DateTime)rdr["SchedStartDtTime"]);
					j.dtNextRun = rdr["NextRunDtTime"] is DBNull ? j.dtSchedStart : (DateTime)rdr["NextRunDtTime"];
					j.dtSchedEnd = rdr["SchedEndDtTime"] is DBNull ? DateTime.MaxValue : (DateTime)rdr["SchedEndDtTime"];
					j.nInterval = (int) CoreCommon.xc2long(rdr["Interval"]);
					j.sIntervalType = CoreCommon.xc2string(rdr["IntervalType"]);
					sStatus = (string)rdr["JobStatus"];

					lastRunStartTime = (DateTime) rdr["RunStartDtTime"];

					isJobOrphan = false;
					// isJobOrphan becomes true when the id is in RunningJobs. Such a job is left
					// alone even when it is old.
					if (nJobAuditId > 0 && (sStatus != "Complete" && sStatus != "Failed"))
					{
						foreach (int aJobID in RunningJobs)
						{
							if (aJobID == j.nScheduledJobId)
							{
								isJobOrphan = true;
							}
						}
						if (!isJobOrphan && lastRunStartTime < dtNow)
						{
							CommonC.updateJobAuditById(nJobAuditId, "Failed", oldStatus, sJobId);
							isUpdateRequired = true;
						}
					}
					// Computed for every row. Example: DAILY interval 1, next run three days ago
					// at 02:00, now 10:00: it steps a day at a time to tomorrow at 02:00.
					nextDateTime = GetRelativeStartDate(j, 1);
					if (isUpdateRequired)
					{
						// A job past its end or not recurring retires, keeping its stored next
						// run. Otherwise it goes back to Pending with the stepped date.
						if (j.dtNextRun > j.dtSchedEnd || !j.Recurring)
						{
							j.sScheduleStatus = "Retired";
							nActive = 0;
							nextDateTime = j.dtNextRun;
						}
						else
						{
							j.sScheduleStatus = "Pending";
							nActive = 1;  // leave active while recurring
						}
						CommonC.updateJobScheduleLimited(j.nScheduledJobId, nActive, nextDateTime, j.sScheduleStatus);
					}
				}
			}
			finally
			{
				dbMan.CloseAll();
			}
		}

		public static void RefreshComplianceTokens()
		{
			if (VersionCompatible.VersionNumber == SPVersion.SPV12)
				return;

			var tokenClientId = CoreCommon.getAppSettings("ComplianceClientId");
			var tokenAuthUrl = CoreCommon.getAppSettings("ComplianceAuthUrl");

			var cpUsers = PIICommon.GetComplianceUsers();
			// Nothing is done without compliance users.
			if (cpUsers == null || cpUsers.Rows.Count == 0)
				return;
			
			var now = DateTime.Now;
			now = now.ToUniversalTime();
			// The cutoff is one hour after now in UTC. Tokens whose expiry is at or before that
			// time are refreshed. An expiry that cannot be parsed throws out of the whole refresh.
			var nowTokenIsAboutToExpire = now.AddMinutes(60);
			var tokensAboutToGetExpire = (from row in cpUsers.AsEnumerable()
			                              where DateTime.Parse(CoreCommon.xc2string(row["ComplianceExpiry"])) <= nowTokenIsAboutToExpire
			                              select row).ToList();
			if (tokensAboutToGetExpire.Count == 0)
				return;

			// Each expiring refresh token is exchanged. A null result leaves that user's stored
			// tokens as they are.
			foreach (var userData in tokensAboutToGetExpire)
			{
				var refreshToken = userData.Field<string>("ComplianceRefreshToken");
				var userName = userData.Field<string>("UserName");
				var accessToken = PIICommon.GetRefreshToken(tokenClientId, refreshToken, tokenAuthUrl);
				if (accessToken != null)
				{
					PIICommon.SetComplianceDBInfo(accessToken.Token, accessToken.RefreshToken, accessToken.ExpireDate, userName);
				}
			}
		}

		/// <summary>
		/// Submits pending compliance items on the COMPLIANCE connection. The flag stays set for
		/// the whole call so ReviewSchedule does not request it twice.
		/// </summary>
		public static void ProcessCompliancePending()
		{
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "calling compliance ", CPScheduling.SchedulingSwitch);
			isCompliancePendingRunning= true;
			const string compliance = "COMPLIANCE";
			var dbMan = CommonC.OpenAdminConnection(compliance);
			try
			{	
				PIICommon.SubmitPiiPendings(compliance, dbMan);
			}
			finally
			{
				dbMan.CloseAll();
				isCompliancePendingRunning = false;
			}
		}
		
		/// <summary>
		/// With PiiResultsTestMode set to TRUE, results are reviewed by the placeholder routine
		/// rather than against the API server.
		/// </summary>
		public static void ProcessComplianceResults()
		{
			var bypassCheckingApiServerForResults = false;
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "calling compliance ", CPScheduling.SchedulingSwitch);
			isComplianceResultsRunning = true;
			if (CoreCommon.xc2string(LibCommon.getAppSettings("PiiResultsTestMode")).ToUpper() == "TRUE")
			{
				bypassCheckingApiServerForResults = true;
			}
			const string piiconnstring = "COMPLIANCE";
			var dbMan = CommonC.OpenAdminConnection(piiconnstring);
			try
			{
				if (bypassCheckingApiServerForResults)
				{
					PIICommon.ReviewPiiForResultsPlaceHolder(piiconnstring, dbMan);
				}
				else
				{
					PIICommon.ReviewPiiForResults(piiconnstring, dbMan);
				}
			}
			finally
			{
				dbMan.CloseAll();
				isComplianceResultsRunning = false;
			}
		}

		/// <summary>
		/// Syncs at most once per calendar day. Any difference between the date of LastSync and
		/// today, including a later date, triggers a sync.
		/// </summary>
		public static void SyncLicenseInfo()
		{
			CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "calling SyncLicenseInfo ", CPScheduling.SchedulingSwitch);
			isSyncLicenseInfoWithLicensingServerRunning = true;
			try
			{
				var licenseManager = LicenseManager.Instance;
				var lastSyncDate = licenseManager.LicenseInfo.LastSync;
				lastSyncDate = lastSyncDate.Date;
				if (lastSyncDate.CompareTo(DateTime.Now.Date) !=0)
					licenseManager.SyncServerLicenseInfo();
			}
			finally
			{
				isSyncLicenseInfoWithLicensingServerRunning = false;
			}

		}

		/// <summary>
		/// Sends the farm user count only when it changed, then stores the count with its sync time
		/// in the farm's stamp.
		/// </summary>
		public static void SyncUserCountInfo()
		{
			
				CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, "calling SyncFarmUserCountInfo ", CPScheduling.SchedulingSwitch);
				isSyncFarmUserCountInfoWithLicensingServerRunning = true;

				try
				{
					var licenseManager = LicenseManager.Instance;

					var userCountInfo = new FarmUserCountInfo();
					var farmGuid = SPAccess.GetCPFarmId();
					userCountInfo = licenseManager.GetFarmUserCountInfo(farmGuid);

					if (userCountInfo.UserCountChanged)
					{ 
						licenseManager.SyncFarmUserCountInfo(userCountInfo.UserCount);
						userCountInfo.FarmGuid = farmGuid;
						userCountInfo.LastUserCount = userCountInfo.UserCount;
						userCountInfo.UpdatedToLicensingServer = true;
						userCountInfo.LastUpdatedFarmUserCountInfoToLicensingServer = DateTime.Now;
						licenseManager.UpdateStampInXcFarm(farmGuid, LicenseHelper.ObjectToByteArray(userCountInfo));

					}
				}
				finally
				{
					isSyncFarmUserCountInfoWithLicensingServerRunning = false;
				}
			
		}

		/// <summary>
		/// Starts an ad hoc FarmUserCount job when none is scheduled and the stored count is more
		/// than 24 hours old. Missing count info starts nothing. The job runs with isScheduled
		/// false, so its errors propagate from here after the flag is cleared.
		/// </summary>
		public static void ProcessFarmUserCount()
		{
			isProcessFarmUserCountRunning = true;
			try
			{
				var licenseManager = LicenseManager.Instance;
				var licenseData = new LicenseDataManager();
				var userCountInfo = new FarmUserCountInfo();
				if (!isFarmUserCountScheduled)
				{
					var thisFarm = SPAccessC.GetCPFarm();
					
					userCountInfo = licenseData.GetFarmUserCountInfo(SPAccess.GetCPFarmId());
					if (userCountInfo!=null && ((System.DateTime.Now - userCountInfo.UserCountDate).TotalHours > 24))
					{
						xcSchedule.ProcessJob(GetFarmUserCountJobContract(thisFarm), false);
					}
					
				}
			}
	
			finally
			{
				isProcessFarmUserCountRunning = false;
			}
			
		}
		/// <summary>
		/// Builds a one-off Action job that counts users on the given farm, scoped to that farm's
		/// node. The user id stays 0 when there is no current user name.
		/// </summary>
		public static xcJobDataContract GetFarmUserCountJobContract(IxcCPFarm farm)
		{
			var now = DateTime.Now;
			var userName = SPAccessC.GetUserName();
			var userId = 0;
			if (!string.IsNullOrEmpty(userName)) userId = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(userName);
			return new xcJobDataContract
				{
					Active = true,
					IsFromScheduler = false,
					IsOldFormat = false,
					IsPartialJob = false,
					IsSandboxJob = false,
					Recurring = false,
					bIncludeStamp = false,
					bUseListVersioning = false,
					distToAdmins = false,
					distToSiteAdmins = false,
					dtNextRun = now,
					dtSchedStart = now,
					nInterval = 0,
					nUserId = userId,
					parentJobId = 0,
					sUser = userName,
					runByHierarchy = false,
					sIntervalType = "HOURLY",
					sJobCode = "FarmUserCount",
					sJobName = "FarmUserCount",
					sJobType = "Action",
					sJobScopeXml = SelectionCommon.SerializeSelection(new List<PTTreeNode> { GetFarmNode(farm) }),
					sParmXml = "<FarmUserCount />",
					sScheduleStatus = "Pending",
				};
		}
		/// <summary>
		/// Builds the selection node for a farm, using its central administration URL in the
		/// Default zone.
		/// </summary>
		public static PTTreeNode GetFarmNode(IxcCPFarm farm)
		{
			return new PTTreeNode()
			{
				name = farm.Name,
				type = "FARM",
				guid = farm.Id,
				iNodeId = 0,
				iParentId = -1,
				AllChildren = true,
				actionId = "nonsense",
				url = farm.CAUrls[CPURLZone.Default],
				image = "images/Farm.png",
				auxRsc = new Dictionary<string, string>
                          {
                              {"FARMGUID", farm.Id.ToString()},
                              {"FARMNAME", farm.DisplayName},
                              {"FARMTOOLTIP", string.Empty}
                          }
			};
		}

		/// <summary>
		/// An alert job's parameters. Parameters that do not name xcCPAlertsMgrData use the format
		/// read by RestoreData; the others are deserialized as XML.
		/// </summary>
		private static xcCPAlertsMgrData ReadAlertsData(string parmXml)
		{
			if (!parmXml.Contains("xcCPAlertsMgrData"))
			{
				xcCPAlertsMgrData alertData = new xcCPAlertsMgrData();
				alertData.RestoreData(parmXml);
				return alertData;
			}
			return CoreCommon.DeserializeXMLToObject<xcCPAlertsMgrData>(parmXml);
		}

		/// <summary>
		/// Runs alert jobs in two passes. The first groups their site collections by lower-cased
		/// URL, joining event types and keeping the earliest window start, so that PopulateAlerts
		/// reads each collection once. The second filters those events for each job. Scheduled runs
		/// e-mail and finalize each job; an ad hoc run returns the first job's text at once.
		/// </summary>
		public static string ProcessAlerts(List<xcJobDataContract> alertjobs, bool isScheduled)
		{
			string retval=null;
			isAlertProcessingRunning = true;
            Dictionary<string, PTTreeNode> uniqueCollections = new Dictionary<string, PTTreeNode>();
			DateTime jobEnd = DateTime.Now;
            Dictionary<string, xcCPAlertsMgrData> allEvents = new Dictionary<string, xcCPAlertsMgrData>();
			Dictionary<string, DateTime> startTime = new Dictionary<string, DateTime>();
			Dictionary<int, JobAddInfo> jobExtra = new Dictionary<int, JobAddInfo>();
			var jobsToBeProcessed = new List<xcJobDataContract>();
			
			string sStatusRunning = "@@NULL@@";
			try
			{
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "Starting alert processing", CPScheduling.SchedulingSwitch);
				
				foreach (var j in alertjobs)
				{
					try
					{
						LoggingUtil.WriteTrace(TraceLevel.Verbose, "Parsing the job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser, CPScheduling.SchedulingSwitch);
						j.sStatus = "";
						var jobInfo = new JobAddInfo();
						// Scheduled runs get a Running audit row, with sStatusRunning passed in
						// the task id position.
						if (isScheduled) jobInfo.nJobAuditId = CommonC.insertJobAudit(j.nScheduledJobId, "Running", sStatusRunning, j.sJobScopeXml, j.sParmXml);
						DateTime jobLastGoodRun = j.dtLastGoodRun;
						int maxIntervals = 0;
						// MINUTES jobs look back MaxAlertProcessingPeriod intervals, and all other
						// types look back three.
						maxIntervals = (int)galsaRio.Logic.CoreCommon.xc2long(LibCommon.getAppSettings("MaxAlertProcessingPeriod"));
						maxIntervals = j.sIntervalType.ToUpper() == "MINUTES" ? -maxIntervals : -3;
						DateTime oldestPossStart = GetRelativeStartDate(j, maxIntervals);
						// Example: HOURLY interval 1 with next run 11:00 at 10:30 steps back by 3
						// hours to 08:00. A last good run equal to the schedule start, or earlier
						// than that, begins the window at 08:00.
						if (jobLastGoodRun == j.dtSchedStart || jobLastGoodRun < oldestPossStart)
						{
							jobLastGoodRun = oldestPossStart;
						}

						jobInfo.jobStartTime = jobLastGoodRun;
						var jobNodes = DeserializeSelection(j.sJobScopeXml);
						jobInfo.collections = SelectionCommonA.GetCollectionsFromSelection(jobNodes, j.sUser, HttpContext.Current, false);
						foreach (PTTreeNode node in jobInfo.collections)
						{
							string url = node.url.ToLower();
						    xcCPAlertsMgrData alertData = ReadAlertsData(j.sParmXml);
                            
                            // A collection already seen gains this job's missing event types and
                            // keeps the earlier of the two window starts.
                            if (uniqueCollections.ContainsKey(url))
							{
								xcCPAlertsMgrData theAlerts = allEvents[url];

																
								foreach (xcAlertType at in alertData.EventTypes)
								{

									if (!theAlerts.EventTypes.Contains(at))
										theAlerts.EventTypes.Add(at);
								}
								
								DateTime eachstart = startTime[url];
								if (jobLastGoodRun < eachstart)
								{
									startTime[url] = jobLastGoodRun;	
								}
							}
							else
							{
								uniqueCollections.Add(url, node);
								allEvents.Add(url, alertData);
								startTime[url] = jobLastGoodRun;
							}
						}
						// A duplicate job id throws here and is handled as a parse failure. A job
						// that fails before this line has no jobExtra entry, so its audit row is
						// not updated in the catch.
						jobExtra.Add(j.nScheduledJobId, jobInfo);
						jobsToBeProcessed.Add(j);
					}
					catch (Exception ex)
					{
						LoggingUtil.WriteTrace(TraceLevel.Error, "The job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser + " cannot be parsed :" + ex.ToString(), CPScheduling.SchedulingSwitch, 900);
						j.sStatus = CoreCommon.GetExceptionString(ex);
						if (isScheduled && jobExtra.ContainsKey(j.nScheduledJobId) && jobExtra[j.nScheduledJobId].nJobAuditId > 0 )
						{
							CommonC.updateJobAuditById(jobExtra[j.nScheduledJobId].nJobAuditId, "Failed", ex.ToString(), sStatusRunning);
						}
					}
				}

				var allRetAlerts = new Dictionary<string, List<xcAlertItem>>();
				
				// One event read per unique collection, covering the union of types from the
				// earliest start.
				foreach (var node in uniqueCollections.Values.ToList())
				{
					CPScheduling.PopulateAlerts(jobEnd, allEvents, startTime, allRetAlerts, node);
				}


				foreach (var j in jobsToBeProcessed)
				{
					var jobInfo = jobExtra[j.nScheduledJobId];
					try
					{
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Processing the job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser, CPScheduling.SchedulingSwitch);
						var sw = new System.Text.StringBuilder(300);
						xcCPAlertsMgrData ca = ReadAlertsData(j.sParmXml);

						foreach (PTTreeNode node in jobInfo.collections.ToList())
						{
							string url = node.url.ToLower();
							var theAlerts = allRetAlerts[url];
							
							var sl = new System.Text.StringBuilder(300);
							foreach (var item in theAlerts)
							{
								var type = item.type;
								var add = false;
								// A job watching STSVideoPortalPublish also receives major and
								// minor content events.
								if (ca.EventTypes.Contains(xcAlertType.STSVideoPortalPublish)
								    && (type == xcAlertType.STSContentBecameMajor || type == xcAlertType.ContentBecameMinor)
								    )
								{
									add = true;
								}
								
								if (add || ca.EventTypes.Contains(type))
								{
									// Each job keeps only events from its own window start,
									// because the shared read began at the earliest start of all
									// jobs on that collection.
									if (item.EventTime >= jobInfo.jobStartTime)
									{
										sl.Append(item.Format(!isScheduled));
										
									}
								}
							}
							if (sl.Length > 0)
							{
                                // Scheduled output is plain text for e-mail and file; ad hoc
                                // output is HTML for the page.
                                string cr = isScheduled ? "\r\n" : "<br/><strong>*******";

                                sw.Append(cr + "From " + jobInfo.jobStartTime.ToString() + " to " + jobEnd.ToString() + cr + "Site Collection: " + node.name + " - " + node.url+ (isScheduled?"":"******</strong><br/>") + sl.ToString());
							}


						}
						// Scheduled jobs get the text as body and as a UTF-8 .txt attachment,
						// named from sOutputFileName or "Alerts" plus an invariant-culture time
						// stamp, and then go through FinalizeJob.
						if (isScheduled)
						{
							LoggingUtil.WriteTrace(TraceLevel.Verbose, "Message: the job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser + ":" + sw.ToString(), CPScheduling.SchedulingSwitch);
							j.sEmailMessageText = sw.ToString();
							j.bytes = System.Text.Encoding.UTF8.GetBytes(sw.ToString());

							var ci = System.Globalization.CultureInfo.InvariantCulture;
							if (!string.IsNullOrEmpty(j.sOutputFileName)) {
								j.sCompleteFileName = string.Format("{0} {1}.txt", j.sOutputFileName, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", ci));
							}
							else {
								j.sCompleteFileName = string.Format("Alerts {0}.txt", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", ci));
							}

							
							// The placeholder is passed as the task id, the same value used when
							// the audit row was inserted.
							j.sStatus = FinalizeJob(j, jobInfo.nJobAuditId, sStatusRunning, isScheduled, false, false);
						}
						else
							return  sw.ToString();

					}
					catch (Exception ex2)
					{
						LoggingUtil.WriteTrace(TraceLevel.Error, "The job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser + " cannot be processed :" + ex2.ToString(), CPScheduling.SchedulingSwitch, 901);
						j.sStatus = CoreCommon.GetExceptionString(ex2);
						if (isScheduled)
						{
						 	CommonC.updateJobAuditById(jobInfo.nJobAuditId, "Failed", ex2.ToString(), sStatusRunning);
						}
					}
				}

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Alert processing ended", CPScheduling.SchedulingSwitch);
                
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "Error processing alerts" + e.ToString(), CPScheduling.SchedulingSwitch, 992);
				// On a failure outside the per-job handlers, every job whose status is still empty
				// gets its audit row marked Failed. A missing jobExtra entry throws and is only
				// traced.
				foreach (var j in alertjobs)
				{
					if (j.sStatus == "")
					{
						try
						{
							CommonC.updateJobAuditById(jobExtra[j.nScheduledJobId].nJobAuditId, "Failed", e.ToString(), sStatusRunning);
						}
						catch (Exception e2)
						{
							LoggingUtil.WriteTrace(TraceLevel.Error, "The job #" + j.nScheduledJobId + " - " + j.sJobName + "for " + j.sUser + "status cannot be updated to Failed :" + e2.ToString(), CPScheduling.SchedulingSwitch, 993);
						}
					}
				}
                CommonC.LogError(e, "", "ProcessAlerts");
			}
			finally
			{
				isAlertProcessingRunning = false;
			}
			return retval;
		}
		/// <summary>
		/// Runs the given alert types on a selection once, as an ad hoc alert job, and returns HTML
		/// headed by the requested start. An empty result shows the None text.
		/// </summary>
		public static string ProcessAlertsNow( List<PTTreeNode> selection, xcCPAlertsMgrData alerts, DateTime StartTime)
		{
			
			var listjob = new xcJobDataContract
			             {
			             	Active = true,
			             	dtNextRun = StartTime > DateTime.Now ? DateTime.Now : StartTime,
			             	dtSchedEnd = DateTime.MaxValue,
							nInterval = 0,
			             	sIntervalType = "MONTHLY",
			             	nScheduledJobId = 1,
			             	Recurring = false,
			             	sJobCode = "ALERT",
			             	sJobName = "ALERT Run Now",
			             	sJobScopeXml = SerializeSelection(selection),
			             	sJobType = "ALERT",
			             	sParmXml = CoreCommon.SerializeObjectToXML(alerts, typeof(xcCPAlertsMgrData)),
			             	sUser = SPAccessC.GetUserName()
			             };
			listjob.dtSchedStart = listjob.dtNextRun;

			var sOut = "";
            // Runs elevated with isScheduled false, so no audit rows are written and the first
            // job's text is returned directly.
            SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() => { sOut = ProcessAlerts(new List<xcJobDataContract> { listjob }, false); });

			// The header shows the StartTime as passed in, before it is capped to now.
			sOut = "<strong>" + xcAdminResources.AlertsFrom + " " + StartTime + " " + xcAdminResources.ToNow + ".<br/>" 
				+ (string.IsNullOrEmpty(sOut) ? xcAdminResources.None : sOut);
			

			return sOut;
		}
		#endregion Review Schedule
		
	}
}
