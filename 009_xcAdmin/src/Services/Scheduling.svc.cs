/*
 * Exposes the scheduling operations of a WCF service that a scheduler or admin client calls for
 * report jobs, general jobs, alerts, compliance, license and user-count syncs, permission tables,
 * provisioning and anomalous-activity runs. Most entry points follow the same order: they
 * optionally authenticate, check a security token or the current user, set the culture from the
 * job, and then run the real work in xcSchedule or another logic class inside
 * xcSecurity.RunWithElevatedPrivileges. Long tasks report progress through ProgressMonitor under a
 * task id, and clients poll that status with GetTaskStatus. Results are left in xcCache under a
 * key prefix plus the task id, and GetReportDataSets and GetPermissionsTable read them back. Many
 * failures are logged and turned into FaultException<CPException>.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using System.ServiceModel;

using Microsoft.SharePoint.Client.Services;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic;

using Belvovan.CPCommon;
using Belvovan.Core.Logic.DataContract;
using galsaRio.Logic;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.OuterModel.Scheduling;

using xcAdmin.Logic;

namespace xcAdmin.Services
{
    /// <summary>
    /// ASP.NET compatibility is required, which keeps HttpContext.Current and its Session available
    /// to ProcessProvisioningRequests and ProcessAnomalousActivity. IncludeExceptionDetailInFaults
    /// sends exception details to clients when an exception escapes unwrapped, as it can in
    /// ProcessJob.
    /// </summary>
    [BasicHttpBindingServiceMetadataExchangeEndpoint]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Scheduling : Belvovan.Services.WCFServiceBase, IScheduling
    {
        /// <summary>
        /// Has an empty body, so calling it does nothing.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// Process a Report Job
        /// </summary>
        /// <param name="job">xcJobDataContract for Report Job</param>
        /// <returns>ReportDataContract</returns>
        public ReportDataContract ProcessReportJob(xcJobDataContract job, bool isFromScheduler)
        {
            // Unlike ProcessReportJobFuture, this entry point calls AuthenticateIfOnline and
            // checks the current user rather than a token before the shared body runs.
            AuthenticateIfOnline(job);
            Belvovan.Services.WCFServiceBase.CheckUserSecurity();
            return ProcessReportJobInternal(job, isFromScheduler);
        }

        /// <summary>
        /// Token-based variant: it validates the token only, with no AuthenticateIfOnline step, and
        /// then runs the same internal body.
        /// </summary>
        public ReportDataContract ProcessReportJobFuture(xcJobDataContract job, bool isFromScheduler, string token)
        {
            ServicesCommon.CheckSecurity(token);
            return ProcessReportJobInternal(job, isFromScheduler);
        }

        /// <summary>
        /// Shared body of both report entry points. returnValue is captured by the anonymous
        /// delegate, so the value assigned inside the elevated block is the one returned after it.
        /// </summary>
        private static ReportDataContract ProcessReportJobInternal(xcJobDataContract job, bool isFromScheduler)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "ProcessReportJob in Scheduling.svc is reached. ", Belvovan.Core.Logic.WCFClient.WCFTraceSwitch);

            // Culture is set outside the try block, so a failure here reaches the caller as it is,
            // not as a CPException fault.
            ServicesCommon.InitializeCulture(job);

            ReportDataContract returnValue = new ReportDataContract();

            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    returnValue = xcSchedule.ProcessReportJob(job, isFromScheduler);
                });
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Exception in Scheduling.ProcessReportJob. " + e.ToString(),
                    CPScheduling.SchedulingSwitch, 1010);
                // The full exception text, e.ToString(), goes only to the trace. The fault gets
                // the innermost exception's message and stack trace, so for a wrapper exception
                // the client sees the root cause.
                Exception exBase = e.GetBaseException();
                CPException ex = new CPException()
                {
                    ErrorMessage = "Exception in Scheduling.ProcessReportJob. " + exBase.Message,
                    StackTrace = exBase.StackTrace
                };

                // The reason text is the root message, and the typed CPException detail lets
                // clients catch FaultException<CPException>.
                throw new FaultException<CPException>(ex, new FaultReason(exBase.Message));
            }

            return returnValue;
        }

        /// <summary>
        /// Process a general Job
        /// </summary>
        /// <param name="job">xcJobDataContract for Job</param>
        public void ProcessJob(xcJobDataContract job, string token, bool isFromScheduler)
        {
            // No try/catch here, so any exception from the checks or from xcSchedule.ProcessJob
            // propagates straight to WCF. The order is trace, authentication, token check,
            // culture, then the elevated work.
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "ProcessJob in Scheduling.svc is reached. ", Belvovan.Core.Logic.WCFClient.WCFTraceSwitch);
            AuthenticateIfOnline(job);

            ServicesCommon.CheckSecurity(token);
            
            ServicesCommon.InitializeCulture(job);

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ProcessJob(job, isFromScheduler);
            });
        }

        /// <summary>
        /// The whole batch shares one context: the first alert job drives authentication and
        /// culture, and xcSchedule.ProcessAlerts receives every job with a fixed true as its second
        /// argument.
        /// </summary>
        public void ProcessAlerts(List<xcJobDataContract> alertjobs, string token)
        {

            if (alertjobs != null && alertjobs.Count > 0)
                AuthenticateIfOnline(alertjobs[0]);

            ServicesCommon.CheckSecurity(token);
            
            if (alertjobs.Count > 0)
                ServicesCommon.InitializeCulture(alertjobs[0]);

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ProcessAlerts(alertjobs, true);
            });
        }

        /// <summary>
        /// In client-object-model mode, credentials are read from the cache entry
        /// "JobSchedulingOnlineCredentials", and its first two items are passed to
        /// SPACompatible.Authenticate before the token check. The next four methods repeat this
        /// exact sequence around a different xcSchedule call.
        /// </summary>
        public void ProcessComplianceResults(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                SPACompatible.Authenticate(credentials[0], credentials[1]);
            }
            ServicesCommon.CheckSecurity(token);
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ProcessComplianceResults();
             });
        }

        public void ProcessCompliancePending(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                SPACompatible.Authenticate(credentials[0], credentials[1]);
            }
            ServicesCommon.CheckSecurity(token);
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ProcessCompliancePending();
             });
        }
        /// <summary>
        /// Same authenticate, check and elevate sequence as ProcessComplianceResults, then runs
        /// xcSchedule.SyncLicenseInfo.
        /// </summary>
        public void SyncLicenseInfo(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                SPACompatible.Authenticate(credentials[0], credentials[1]);
            }
            ServicesCommon.CheckSecurity(token);
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.SyncLicenseInfo();
            });
        }
        /// <summary>
        /// Same sequence, then runs xcSchedule.SyncUserCountInfo.
        /// </summary>
        public void SyncUserCountInfo(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                SPACompatible.Authenticate(credentials[0], credentials[1]);
            }
            ServicesCommon.CheckSecurity(token);
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.SyncUserCountInfo();
            });
        }
        /// <summary>
        /// Same sequence, then runs xcSchedule.ProcessFarmUserCount.
        /// </summary>
        public void ProcessFarmUserCount(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                SPACompatible.Authenticate(credentials[0], credentials[1]);
            }
            ServicesCommon.CheckSecurity(token);
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ProcessFarmUserCount();
            });
        }

        /// <summary>
        /// Polling call that takes no token. It fills IsFinal and Status on the contract it
        /// received and returns that same object.
        /// </summary>
        public TaskStatusDataContract GetTaskStatus(TaskStatusDataContract contract)
        {
            String taskId = contract.TaskId;
            String status = "";
            bool isFinal = false;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    galsaRio.Logic.ProgressMonitor PM = new galsaRio.Logic.ProgressMonitor();
                    // The progress key is the task id with the site GUID appended when SiteId is
                    // set. For example, task "T1" with an empty SiteId uses "T1", and with a site
                    // it uses "T1" followed by the GUID's hyphenated text.
                    status = PM.GetStatus(taskId + (contract.SiteId == Guid.Empty ? "" : contract.SiteId.ToString()), ref isFinal);
                    // The raw "CANCEL" status is replaced with the localized Cancelled text, and
                    // that entry is not removed here.
                    if (status == "CANCEL")
                    {
                        status = xcAdminResources.Cancelled;
                    }
                    else if (isFinal)
                    {
                        // A final status is removed once it has been read, so the entry does not
                        // outlive the poll that saw it as final.
                        PM.RemoveStatus(taskId + (contract.SiteId == Guid.Empty ? "" : contract.SiteId.ToString()));
                    }
                });
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Exception in Scheduling.GetTaskStatus. " + e.Message, CPScheduling.SchedulingSwitch, 1011);
                CPException ex = new CPException()
                {
                    ErrorMessage = "Exception in Scheduling.GetTaskStatus. Machine " +
                                   Environment.MachineName + ". " + e.Message
                };
                throw new FaultException<CPException>(ex);
            }
            contract.IsFinal = isFinal;
            contract.Status = status;

            return contract;
        }

        /// <summary>
        /// The token is checked first. Then, inside the elevated block, the task is cancelled in
        /// ProgressMonitor by its plain task id and SPACompatible.UpdateCancelStatus is called.
        /// Failures become a CPException fault that includes the machine name.
        /// </summary>
        public void CancelTask(string token, String taskId)
        {
            ServicesCommon.CheckSecurity(token);

            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    (new galsaRio.Logic.ProgressMonitor()).Cancel(taskId);
                    SPACompatible.UpdateCancelStatus();
                });
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Exception in Scheduling.CancelTask. " + e.Message, CPScheduling.SchedulingSwitch, 1012);
                CPException ex = new CPException()
                {
                    ErrorMessage = "Exception in Scheduling.CancelTask. Machine " +
                                   Environment.MachineName + ". " + e.Message
                };
                throw new FaultException<CPException>(ex);
            }
        }

        /// <summary>
        /// Delegates to CPScheduling without elevation or a token check. Any exception is logged
        /// and turned into a CPException fault, so false is returned only when the lookup itself
        /// returns false.
        /// </summary>
        public bool HasWebUniqueRoleAssignments(Guid siteGuid, Guid webGuid)
        {
            bool hasWebUniqueRoleAssignments = false;
            try
            {
                hasWebUniqueRoleAssignments = CPScheduling.HasWebUniqueRoleAssignments(siteGuid, webGuid);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Exception in Scheduling.HasWebUniqueRoleAssignments. " + e.Message, CPScheduling.SchedulingSwitch, 1013);
                CPException ex = new CPException()
                {
                    ErrorMessage = "Exception in Scheduling.HasWebUniqueRoleAssignments. Machine " +
                                   Environment.MachineName + ". " + e.Message
                };
                throw new FaultException<CPException>(ex);
            }
            return hasWebUniqueRoleAssignments;
        }

        public List<xcPopulatedDataSet> GetReportDataSets(String TaskID)
        {
            // Reads the data sets that another step stored under "SavedDataSets" plus the task id.
            // A missing entry gives null, and an entry of another type throws
            // InvalidCastException.
            return (List<xcPopulatedDataSet>)xcCache.getStoredCacheObject("SavedDataSets" + TaskID, true);
        }
        public System.Data.DataTable GetPermissionsTable(String TaskID)
        {
            // Counterpart of ProcessPermissionsTable, which stores the table under
            // "SavedPermsDataTable" plus the task id.
            return (System.Data.DataTable)xcCache.getStoredCacheObject("SavedPermsDataTable" + TaskID, true);
        }
        /// <summary>
        /// Exceptions are caught inside the delegate and never reach the caller. The outcome is
        /// reported only through the task's final ProgressMonitor status, which GetTaskStatus
        /// exposes.
        /// </summary>
        public void ProcessPermissionsTable(string guid, string RootType, string SessionId, string sCurrentUser, List<galsaRio.Logic.PTTreeNode> aselection, string aTaskID, string sUsers, string token, bool IncludeSPGroups, bool IncludeADGroups)
        {
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "ProcessPermissionsTable in Scheduling.svc is reached. ", Belvovan.Core.Logic.WCFClient.WCFTraceSwitch);

            ServicesCommon.CheckSecurity(token);

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    System.Data.DataTable dt = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetUserToGroupPermissions(guid,
                        RootType,
                        SessionId, sCurrentUser,
                        aselection, aTaskID, sUsers, IncludeSPGroups, IncludeADGroups);
                    // A null table is not cached, but the task is still marked completed, so
                    // GetPermissionsTable can then return null.
                    if (dt != null)
                    {
                        xcCache.StoreCacheObject(dt, "SavedPermsDataTable" + aTaskID, 10);
                    }
                    new galsaRio.Logic.ProgressMonitor().SetFinalStatus(aTaskID, xcAdminResources.ProcessCompleted);
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        "Exception in Scheduling.ProcessPermissionsTable. " + e.Message, CPScheduling.SchedulingSwitch, 1014);
                    // Marks the task finished with "ERROR", so a poller still sees a final state
                    // after a failure.
                    new galsaRio.Logic.ProgressMonitor().SetFinalStatus(aTaskID, "ERROR");
                }
            });
        }

        /// <summary>
        /// Returns true when the traversal reported no errors. If the job's scope XML deserializes
        /// to no nodes, nothing runs and the method returns true.
        /// </summary>
        public bool ProcessOperation(string token, xcJobDataContract job, galsaRio.Logic.SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, string UMDataKey)
        {
            ServicesCommon.CheckSecurity(token);
            ServicesCommon.InitializeCulture(job);
            bool Erorrs = false;
            List<galsaRio.Logic.PTTreeNode> selection = Belvovan.Core.Logic.Selection.SelectionCommon.DeserializeSelection(job.sJobScopeXml);
            // An empty UMDataKey means no action data. The "as" cast also yields null when the
            // cached object is not an ActionDataHolder.
            galsaRio.Logic.ActionDataHolder data = UMDataKey == "" ? null : xcCache.getStoredCacheObject(UMDataKey, true) as galsaRio.Logic.ActionDataHolder;
            if (selection != null && selection.Count > 0)
            {
                // The cache keys combine the task id with the first selected node's GUID. The job
                // is stored before the traversal, and the error flag is stored after it.
                xcCache.StoreCacheObject(job, "JobInProcess" + job.TaskID + selection[0].guid.ToString(), 10);
                // Erorrs is passed by ref, so GetTraverseDS sets the flag that is stored and
                // returned.
                galsaRio.Reports.ReportsCommon.GetTraverseDS(level, sOperationCode,
                    sAttributes, sAxulliary, guid, type, false, job.IsFromScheduler, job.sUser, data, selection, job.TaskID, ref Erorrs, true);
                xcCache.StoreCacheObject(Erorrs, "TraverseWithErrors" + job.TaskID + selection[0].guid.ToString(), 10);
            }
            return !Erorrs;
        }

        public void ProcessProvisioningRequests(string token)
        {
            if (SPAccessC.isClientOM)
            {
                List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                // Logs in the remote user only when the ASP.NET session has no "AUTHHOSTED" value.
                // This relies on the compatibility mode required on the class.
                if (System.Web.HttpContext.Current.Session["AUTHHOSTED"] == null)
                    Belvovan.AdminBridge.Logic.Bridge.DetailsA.LogInRemoteUser(credentials[0], credentials[1]);
            }
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
            // Here the token check runs inside the elevated delegate, after any login, rather than
            // before elevation as in the methods above.
            ServicesCommon.CheckSecurity(token);
            Belvovan.AdminBridge.Logic.Operations.CPProvisioning.ProcessProvisioningRequests();
            });
        }

        public void ProcessAnomalousActivity(string token)
        {
            // Same login and elevated-check pattern as ProcessProvisioningRequests, but every
            // exception, including a failed token check, is only traced and never reaches the
            // caller.
            try
            {
                if (SPAccessC.isClientOM)
                {
                    List<string> credentials = (List<string>)xcCache.getStoredCacheObject("JobSchedulingOnlineCredentials", false);
                    if (System.Web.HttpContext.Current.Session["AUTHHOSTED"] == null)
                        Belvovan.AdminBridge.Logic.Bridge.DetailsA.LogInRemoteUser(credentials[0], credentials[1]);
                }
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    ServicesCommon.CheckSecurity(token);
                    Belvovan.AdminBridge.Logic.Operations.CPAnomalousActivity.ProcessAnomalousActivity();
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "ProcessAnomalousActivity Error: " + ex.Message, CPScheduling.SchedulingSwitch, 1014);
            }
        }

    }
}
