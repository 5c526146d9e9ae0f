using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Data;
using Belvovan.Lib;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.OuterModel.Scheduling;
using Belvovan.CPCommon;
using Belvovan.Services;

using xcAdmin.Logic;
using galsaRio.Logic;
using galsaRio.Reports;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;

namespace xcAdmin
{
    /// <summary>
    /// Summary description for CPActions
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class xcActionSvc : System.Web.Services.WebService
    {
        /// <summary>
        /// Trace switch
        /// </summary>
        public static TraceSwitch SiteActionsSwitch = new TraceSwitch("SiteActions", "Site Actions Timing switch");
        /// <summary>
        /// Filled by the ASMX runtime from the incoming SOAP header for every method marked
        /// SoapHeader("xcSoapHead"). CheckSecurity reads its xcHdrKy, so a protected method can
        /// only succeed when the header is sent. It is an instance field, and the runtime creates a
        /// service instance per request, so the value belongs to the single request being handled.
        /// </summary>
        public xcSoapHeader xcSoapHead;

        /// <summary>
        /// Returns the current version of Proservices
        /// </summary>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string GetCPVersion()
        {
            // GetCPCurrentVersion is called with false. Only the Major and Minor parts are joined
            // with a dot, so build and revision are dropped, and a minor part of zero still prints
            // as "0".
            Version CPInstalledVersion = CPCommonA.GetCPCurrentVersion(false);
            return CPInstalledVersion.Major + "." + CPInstalledVersion.Minor;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool IsAvailable()
        {
            // The method can only return true; any exception raised by CheckSecurity reaches the
            // caller as a SOAP fault instead of a false result.
            CheckSecurity(xcSoapHead);
            return true;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void ClearMenuDataCache()
        {
            CheckSecurity(xcSoapHead);
            // The work lives in the public ClearMenuCacheInternal, which performs no header check
            // of its own; this web method only adds CheckSecurity in front of it.
            ClearMenuCacheInternal();
        }
        
        public void ClearMenuCacheInternal()
        {
            // Clears the navigation menu cache first. Then, only when SPAccessC.isClientOM is
            // false, it calls GetCPConfigurationRootSite for its effect and discards the returned
            // value.
            Navigation.ClearMenuCacheInternal();
            if (!SPAccessC.isClientOM)
                SPAccessC.GetCPConfigurationRootSite();
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void InsertIntoCache(object param, string key)
        {
            CheckSecurity(xcSoapHead);

            try
            {
                // The object is stored through xcCache inside an elevated block, with 10 as the
                // last argument. The key is exactly what the caller sends, so BackupPermission can
                // later find node lists stored under "PermissionsBackup_" plus a task id.
                xcSecurity.RunWithElevatedPrivileges(() => {
                    xcCache.StoreCacheObject(param, key, 10);
                });
            }
            catch (Exception ex)
            {
                // The full exception goes only to the trace. The caller receives a new Exception
                // carrying just the RemoteServiceAccntMsg resource text, so the original type and
                // stack are not sent back.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1057);
                throw new Exception(xcAdminResources.RemoteServiceAccntMsg);
            }
        }

        /// <summary>
        /// Instance shortcut used by the web methods. It passes this request's Context so the
        /// static overload can restore it when HttpContext.Current is missing.
        /// </summary>
        private void CheckSecurity(xcSoapHeader hdr)
        {
            CheckSecurity(hdr, Context);
        }

        /// <summary>
        /// Runs three steps in order: the header key is validated by ServicesCommon.CheckSecurity,
        /// then HttpContext.Current is restored from the passed context when it is null, and only
        /// then is a SharePoint context created. Because it is static, code without a service
        /// instance can call it with an explicit context.
        /// </summary>
        public static void CheckSecurity(xcSoapHeader hdr, HttpContext context)
        {
            // A null hdr makes this line throw NullReferenceException before any other step. The
            // two false arguments are passed unchanged to ServicesCommon.
            xcAdmin.Services.ServicesCommon.CheckSecurity(hdr.xcHdrKy, false, false);
            if (HttpContext.Current == null)
            {
                // HttpContext.Current can be null when the call runs on a thread without a request
                // context, and assigning the service's own Context puts it back. If that context
                // is null too, only a warning is traced and the method carries on.
                HttpContext.Current = context;
                if (HttpContext.Current == null)
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "HTTPContext is NULL in the web service", (galsaRio.Logic.Traverse.TraverseTimingSwitch));
            }
            // Comes after the HttpContext step because a SharePoint context is tied to the current
            // HTTP context.
            SPAccessC.CreateSPContextIfNull();
        }
        /// <summary>
        /// Log from proservices to CPFarm
        /// </summary>
        /// <param name="message"></param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void Log(String message,String traceSwitchName, String traceSwitchDescription)
        {
                CheckSecurity(xcSoapHead);
                // Every message is written at TraceLevel.Error with event id 1058, whatever its
                // content. The TraceSwitch is created on each call from the caller's name and
                // description. A System.Diagnostics TraceSwitch takes its level from the
                // configuration entry with that name.
                LoggingUtil.WriteTrace(TraceLevel.Error, message, new System.Diagnostics.TraceSwitch(traceSwitchName, traceSwitchDescription), 1058);
        }

        /// <summary>
        /// Full discovery routine
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool FullDiscovery(String taskId)
        {
            // Passes true so that FullDiscoveryCall validates the SOAP header itself.
            // FullDiscoveryAuto passes false because it has already run the check.
            return FullDiscoveryCall(taskId, true);
        }

        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public bool FullDiscoveryForms(String taskId, String User, String Password)
        {
            try
            {
                // Online initialization runs before the provisioning setup is read. The account
                // used for authentication comes from that setup, not from the request.
                CPCommonA.InitializeCPOnline();
                String userName = "";
                String password = "";
                // Only the first row of GetProvisioningSetup(1) is used. With no rows, the method
                // traces the problem and returns false, and no final status is written for taskId.
                DataTable dataDummy = ProvisionActions.GetProvisioningSetup(1);
                if (dataDummy.Rows.Count > 0)
                {
                    DataRow drDummy = dataDummy.Rows[0];
                    userName = drDummy["AccountName"].ToString();
                    password = drDummy["AccountPwd"].ToString();
                }
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Discovery: {0}", "Authenticated User and Password not found"), CPScheduling.SchedulingSwitch, 1041);
                    return false;
                }
                // When the stored account authenticates, discovery runs through FullDiscoveryCall
                // with the header check on. When it does not, the task's final status becomes
                // "User is not authorized", so the outcome can be read back by task id.
                if (SPACompatible.Authenticate(userName, password))
                    return FullDiscoveryCall(taskId, true);
                else
                {
                    ProgressMonitor ProgMon = new ProgressMonitor();
                    ProgMon.SetFinalStatus(taskId, "User is not authorized");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in this method, for example from InitializeCPOnline,
                // GetProvisioningSetup or Authenticate, is traced with id 1040 and turned into the
                // task's final status through CoreCommon.GetExceptionString. The method then
                // returns false instead of raising a SOAP fault.
                ProgressMonitor ProgMon = new ProgressMonitor();
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseTimingSwitch, 1040);
                ProgMon.SetFinalStatus(taskId, CoreCommon.GetExceptionString(ex));
                return false;
            }
        }
        /// <summary>
        /// Making the discovery call
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="bCheckSecurity"></param>
        /// <returns></returns>
        public bool FullDiscoveryCall(String taskId, bool bCheckSecurity)
        {
            // Starts as true and turns false only in the catch branch that records a final status;
            // the claims case below leaves it true.
            bool returnVal = true;
            try
            {
                // The header check sits inside the try, so a failed check ends as a final status
                // on taskId and a false return, not a SOAP fault.
                if (bCheckSecurity)
                    CheckSecurity(xcSoapHead);

                //Update aqdUser Table 
                //aqdUser Table stores all users information 
                //if aqdUser name is not present in the aqdUser Table or if email and displayname are empty, 
                //job will connect AD to get user information and store it. 
                CPDiscovery.UpdateUsersInfo();

                //Farm Discovery
                xcJobDataContract job = new xcJobDataContract();
                // Builds a one-time job record with job type "Action", code "Discovery" and
                // parameter XML "<PartialDiscovery/>". The sandbox flag follows the
                // RunNightlyDiscoveryInSandbox setting, read through SNames.IsTrue.
                job.sJobType = "Action";
                job.sJobCode = "Discovery";
                job.IsSandboxJob = SNames.IsTrue(SNames.RunNightlyDiscoveryInSandbox);
                job.sParmXml = "<PartialDiscovery/>";
                List<PTTreeNode> ForTree = new List<PTTreeNode>();
                // The scope is a single tree node of EntityType.Farm built from this farm's id.
                // SerializeSelection turns the one-node list into the XML stored in sJobScopeXml.
                ForTree.Add(new PTTreeNode(EntityType.Farm, SPAccessC.GetFarmId(), "FARM", "FARM", "", 1));
                job.sJobScopeXml = xcSchedule.SerializeSelection(ForTree);
                // Using the caller's taskId links this job's progress to the ProgressMonitor entry
                // that CancelTask and GetTaskStatus look up by the same id.
                job.TaskID = taskId;
                // The job must be initialized for the current user before ProcessJob runs it.
                // ProcessJob is then called with true inside an elevated block, and this method
                // waits for that call to return.
                CoreCommon.InitializeOneTimeJob(job, SPAccessC.GetUserName());
                xcSecurity.RunWithElevatedPrivileges(() => xcSchedule.ProcessJob(job, true));
            }
            catch (Exception ex)
            {
                // Caught this exception only in claims base authentication. 
                // Fix: Handled the exception, problem will continue.

                if (ex.InnerException is ThreadAbortException && CoreCommon.IsBelvovanWAPClaimsEnabled())
                {
                    // When claims are enabled and the inner exception is a ThreadAbortException,
                    // the error is only traced at Info level. No final status is written and the
                    // method still returns true.
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Belvovan as Claims, Discovery threw error: " + ex.InnerException.Message, Traverse.TraverseTimingSwitch);
                }
                else
                {
                    // Every other failure records the full ex.ToString() text as the task's final
                    // status and makes the method return false.
                    ProgressMonitor ProgMon = new ProgressMonitor();
                    ProgMon.SetFinalStatus(taskId, ex.ToString());
                    returnVal = false;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Cancel a task created by the scheduler
        /// </summary>
        /// <param name="taskID"></param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void CancelTask(String taskID)
        {
            // WindowsIdentity.Impersonate with IntPtr.Zero ends any impersonation, so the cancel
            // runs as the process identity; the returned context is undone in finally. Exceptions
            // from Cancel are swallowed, so the caller gets no sign of whether the cancel took
            // effect. GetTaskStatus later reports a "CANCEL" status as the localized Cancelled
            // text.
            WindowsImpersonationContext currentimpersonation = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero);
            CheckSecurity(xcSoapHead);
            try
            {
                ProgressMonitor ProgMon = new ProgressMonitor();
                ProgMon.Cancel(taskID);
            }
            catch
            {
            }
            finally
            {
                if (currentimpersonation != null)
                {
                    currentimpersonation.Undo();
                }
            }
        }
        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public void FullDiscoveryAuto()
        {
            // Entry point that takes no task id. It reuses the id of a discovery that has already
            // started, when there is one, and it never throws: every error ends up only in the
            // trace.
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "xcActionService Start FullDiscovery", Traverse.TraverseTimingSwitch);

            try
            {
                string startedTaskId = string.Empty;

                CheckSecurity(xcSoapHead);

                try
                {
                    // If looking up the started task id throws, the error is traced (startedTaskId
                    // is still empty at that point) and rethrown. The outer catch traces it again
                    // and the method returns normally.
                    startedTaskId = Belvovan.Core.Logic.Operations.DiscoveryOperation.GetDiscoveryTaskID();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("xcActionService FullDiscovery Error in GetDiscoveryTaskID() method. StartedTaskId : {0}", startedTaskId), Traverse.TraverseTimingSwitch);
                    throw ex;
                }

                // An empty or null id from GetDiscoveryTaskID is replaced by a fresh Guid string,
                // so discovery always runs under some task id. FullDiscoveryCall is then given
                // false because the header was checked above, and its bool result is not used.
                string taskId = string.IsNullOrEmpty(startedTaskId) ? Guid.NewGuid().ToString() : startedTaskId;

                //Farm Discovery
                FullDiscoveryCall(taskId, false);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("Discovery Job - ErrorMessage : {0}", ex.ToString()), Traverse.TraverseTimingSwitch);
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "xcActionService End FullDiscovery", Traverse.TraverseTimingSwitch);
        }

        /// <summary>
        /// Get the Job Status
        /// </summary>
        /// <param name="TaskId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool GetTaskStatus(String TaskId, ref string status)
        {
            // Runs as the process identity for the status read, as CancelTask does. status is a
            // ref parameter, so in SOAP it travels in the request and comes back in the response.
            WindowsImpersonationContext currentimpersonation = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero);
            CheckSecurity(xcSoapHead);
            bool result = false;
            try
            {
                ProgressMonitor ProgMon = new ProgressMonitor();
                // GetStatus returns the status text and sets result through its ref argument. A
                // status of "CANCEL" is replaced with the localized Cancelled text and the entry
                // is kept. Otherwise, when result is true, the entry is removed right after this
                // read. Exceptions are swallowed, and the method returns whatever result holds,
                // false by default.
                status = ProgMon.GetStatus(TaskId, ref result);
                if (status == "CANCEL")
                {
                    status = xcAdminResources.Cancelled;                    
                }
                else if (result == true)
                {                    
                    ProgMon.RemoveStatus(TaskId);
                }
            }
            catch { }
            finally { if (currentimpersonation != null) { currentimpersonation.Undo(); } }
            return result;
        }
        
        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public bool JobSchedulerForms(String User, String Password)
        {
            // Initializes online mode and checks the header, then reads the scheduler account from
            // the first provisioning setup row. With no rows it traces the problem under the Job
            // Scheduler prefix and returns false.
            CPCommonA.InitializeCPOnline();
            CheckSecurity(xcSoapHead);
            String userName = "";
            String password = "";
            DataTable dataDummy = ProvisionActions.GetProvisioningSetup(1);
            if (dataDummy.Rows.Count > 0)
            {
                DataRow drDummy = dataDummy.Rows[0];
                userName = drDummy["AccountName"].ToString();
                password = drDummy["AccountPwd"].ToString();
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Job Scheduler: {0}", "Authenticated User and Password not found"), CPScheduling.SchedulingSwitch, 1041);
                return false;
            }
            // An account that fails authentication throws an exception with the text "User is not
            // authorized", which reaches the caller as a SOAP fault. A missing setup row instead
            // returns false.
            if (SPACompatible.Authenticate(userName, password))
            {
                bool bReturnCode = true;
                xcAdmin.Logic.Actions main = new Actions();
                try
                {
                    // Under the client object model, the authenticated name and password are
                    // cached under the "JobSchedulingOnlineCredentials" key, with the UI cache
                    // expiration, before ProcessSchedule runs. An exception from ProcessSchedule
                    // is traced with event id 1041 and turns the result to false.
                    if (SPAccessC.isClientOM)
                        xcCache.StoreCacheObject(new List<string> { userName, password }, "JobSchedulingOnlineCredentials", CoreCommon.GetUIChacheExpiration());
    
                    main.ProcessSchedule();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Job Scheduler:" + ex.ToString(), CPScheduling.SchedulingSwitch, 1041);
                    bReturnCode = false;
                }
                return bReturnCode;
            }
            else
                throw new ControlPointException("User is not authorized");
        }
        
        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public bool JobScheduler()
        {
            // Errors never leave this method as SOAP faults. A ThreadAbortException is traced at
            // Verbose with id 1041, any other exception at Error with id 1042, and both return
            // false. The runtime raises a ThreadAbortException again at the end of its catch
            // block, so in that case the false result may never reach the caller.
            bool bReturnCode = true;
            xcAdmin.Logic.Actions main = new Actions();
            try
            {
                CheckSecurity(xcSoapHead);
                main.ProcessSchedule();
            }
            catch (ThreadAbortException tax)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Job Scheduler:" + tax.ToString(), CPScheduling.SchedulingSwitch, 1041);
                bReturnCode = false;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Job Scheduler:" + ex.ToString(), CPScheduling.SchedulingSwitch, 1042);
                bReturnCode = false;
            }
            return bReturnCode;
        }
        
        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public bool AnomalousActivityDetectionJob()
        {
            // Has the same shape as JobScheduler but runs ProcessAnomalousActivityDetection. The
            // header check is inside the try, so a failed check is traced with id 1042 and returns
            // false.
            bool bReturnCode = true;
            xcAdmin.Logic.Actions main = new Actions();
            try
            {
                CheckSecurity(xcSoapHead);
                main.ProcessAnomalousActivityDetection();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Anomalous Activity Detection:" + ex.ToString(), CPScheduling.SchedulingSwitch, 1042);
                bReturnCode = false;
            }
            return bReturnCode;
        }
        
        [WebMethod(EnableSession = true), SoapHeader("xcSoapHead"), TraceExtension]
        public bool AnomalousActivityDetectionJobForms(String User, String Password)
        {
            // Checks the header after online initialization and takes the account from the first
            // provisioning setup row; with no row it returns false without running detection.
            // After authentication succeeds, the credentials are cached for the client object
            // model, as in JobSchedulerForms, before detection runs.
            bool bReturnCode = true;
            CPCommonA.InitializeCPOnline();
            CheckSecurity(xcSoapHead);
            String userName = "";
            String password = "";
            DataTable dataDummy = ProvisionActions.GetProvisioningSetup(1);
            if (dataDummy.Rows.Count > 0)
            {
                DataRow drDummy = dataDummy.Rows[0];
                userName = drDummy["AccountName"].ToString();
                password = drDummy["AccountPwd"].ToString();
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Discovery: {0}", "Authenticated User and Password not found"), CPScheduling.SchedulingSwitch, 1041);
                return false;
            }
            if (SPACompatible.Authenticate(userName, password))
            {
                if (SPAccessC.isClientOM)
                    xcCache.StoreCacheObject(new List<string> { userName, password }, "JobSchedulingOnlineCredentials", CoreCommon.GetUIChacheExpiration());

                xcAdmin.Logic.Actions main = new Actions();
                try
                {
                    main.ProcessAnomalousActivityDetection();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Anomalous Activity Detection:" + ex.ToString(), CPScheduling.SchedulingSwitch, 1042);
                    bReturnCode = false;
                }
            }
            return bReturnCode;
        }
        
        #region Archive
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool BackupPermission(String taskId, String userName)
        {
            //background Execution
            bool bReturnCode = true;
            // Backs up permissions for a task. Tree nodes cached under "PermissionsBackup_" plus
            // taskId, for example by InsertIntoCache, select the scope; with no cached nodes, the
            // overload without nodes runs. Any exception becomes the task's final status and a
            // false return.
            Belvovan.Core.Logic.Operations.Actions.ActionManager main = new Belvovan.Core.Logic.Operations.Actions.ActionManager();
            try
            {
                CheckSecurity(xcSoapHead);
                // getStoredCacheObject is called with true and its result is cast to
                // List<PTTreeNode>. An object of another type stored under that key makes the cast
                // throw, and the catch turns that into a final status.
                List<PTTreeNode> Nodes = (List<PTTreeNode>)xcCache.getStoredCacheObject("PermissionsBackup_" + taskId, true);
                if (Nodes != null)
                {
                    // With cached nodes, the method pauses one second and lowers the current
                    // thread's priority to BelowNormal; the node-based backup then runs on this
                    // same thread.
                    Thread.Sleep(1000);
                    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                    main.BackupPermission(taskId, userName, Nodes);
                }
                else
                    main.BackupPermission(taskId, userName);
            }
            catch (Exception ex)
            {
                ProgressMonitor ProgMon = new ProgressMonitor();
                ProgMon.SetFinalStatus(taskId, ex.ToString());
                bReturnCode = false;
            }
            return bReturnCode;
        }

        #endregion
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void ProcessAlerts(List<xcAdminService.xcJobData> alertjobs)
        {
            CheckSecurity(xcSoapHead);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void ProcessJob(xcAdminService.xcJobData job)
        {
            CheckSecurity(xcSoapHead);
        }


        /// <summary>
        /// will return something with the CUrrent system Memory
        /// </summary>
        /// <returns></returns>
	
        [WebMethod, TraceExtension]
        public long ProduceLotsaRecords()
        {
            // Builds a DataTable named "Test" with the 19 string columns S1 to S19. It adds
            // ReportLimit(true) rows, with every cell set to the same constant string; a limit of
            // 1000 gives 19,000 cells.
            string[] ColumnHeadings = { "S1", "S2", "S3", "S4", "S5", "S6", "S7", "S8", "S9", "S10", "S11", "S12", "S13", "S14", "S15", "S16", "S17", "S18", "S19" };
            DataTable dtResult = new DataTable("Test");
            ReportsCommon.createColumns(ColumnHeadings, dtResult);

            int limit = galsaRio.Reports.ReportsCommon.ReportLimit(true);
            for (int i = 0; i < limit; i++)
            {

                DataRow newRow = dtResult.NewRow();
                for (int j = 0; j < dtResult.Columns.Count; j++)
                    newRow[j] = "aaaaaaaaaaaaaaaaaaaaddddddddddddddddddddddddddddddddaaaaaaaaaaaaaaaaaaaaaaaaayyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyygggggggggggggggggggggggg888888888888888888888888888888888";
                dtResult.Rows.Add(newRow);
            }

            // GetTotalMemory(false) does not force a collection first. The figure is the number of
            // bytes the runtime currently counts as allocated across the whole process, not only
            // the table.
            return GC.GetTotalMemory(false);
        }
        #region Belvovan.Common.API.AuditLog.Transfer
        /// <summary>
        /// Transfers the audit logs.
        /// </summary>
        /// <param name="includedWebApplications">The included web applications.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="processInterval">The process interval.</param>
        /// <param name="numberOfDaysToLeaveInAuditLog">The number of days to leave in audit log.</param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void TransferAuditLogs(List<String> includedWebApplications, string connectionString, string taskId, int processInterval, int numberOfDaysToLeaveInAuditLog, string currentUser)
        {
            // A web application is included when includedWebApplications contains either its Name
            // or its Id string, and each match adds a WebApplicationNodeFactory node. A null or
            // empty list means nothing is transferred at all.
            CheckSecurity(xcSoapHead);
            List<PTTreeNode> Nodes = new List<PTTreeNode>();
            List<SPWebApplication> webApps = SPAccessC.GetWebApplications();

            if (includedWebApplications != null && includedWebApplications.Count > 0)
            {
                foreach (SPWebApplication wa in webApps)
                {
                    if (includedWebApplications.Contains(wa.Name) == false && (includedWebApplications.Contains(wa.Id.ToString()) == false))
                        continue;

                    NodeFactory nodeFactory = new WebApplicationNodeFactory(wa);
                    Nodes.Add(nodeFactory.FactoryMethod());
                }

                // The transfer runs synchronously in this request. The constructor takes the
                // days-to-leave value before the process interval, the reverse of this method's
                // parameter order. It still runs when no web application matched, with an empty
                // node list.
                AuditTransfer auditTransfer = new AuditTransfer(Nodes, numberOfDaysToLeaveInAuditLog, processInterval, connectionString,  taskId, currentUser);
                auditTransfer.RunAuditLogTransfer();
            }
        }

        /// <summary>
        /// Gets the audit log settings.
        /// </summary>
        /// <returns>Returns a AuditLogAppSettings Object</returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public AuditLogAppSettings GetAuditLogSettings()
        {
            try
            {
                CheckSecurity(xcSoapHead);
                AuditLogAppSettings appSettings = new AuditLogAppSettings();
                // The three settings are read by key and passed to Load without parsing. Any
                // failure is traced with id 1059 and rethrown with throw;, which keeps the
                // original stack trace.
                var webapp = LibCommon.getAppSettings("ARCHIVEAUDITLOGINCLUDEDWEBAPPLICATIONS");
                var connectionString = LibCommon.getAppSettings("ARCHIVEAUDITLOGCONNECTIONSTRING");
                var processInterval = LibCommon.getAppSettings("ARCHIVEAUDITLOGPROCESSINTERVAL");

                appSettings.Load(webapp, connectionString, processInterval);
                return appSettings;
            }
            catch (Exception exc)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exc.ToString(), AuditTransfer.AuditTransferSwitch, 1059);
                throw;
            }
        }

        /// <summary>
        /// Sets the error task for audit transfer.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="taskDetailMessage">The task detail message.</param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void SetErrorTaskForAuditTransfer(string taskId, string taskDetailMessage)
        {
            CheckSecurity(xcSoapHead);
            WebDataManager webDataManager = new WebDataManager();
            // A missing task id is replaced by a fresh Guid, so the detail row and the info row
            // always share one id.
            if (string.IsNullOrEmpty(taskId))
                taskId = Guid.NewGuid().ToString();

            // Writes a task detail with the message, then the task info, recorded for
            // "Administrator" under the code "DELETEAUDITLOGS". The info's Details element embeds
            // the message and the local DateTime.Now, for example "<Details>Connection failed at
            // {local time}</Details>".
            OperationBase.TaskWriter.WriteTaskDetail(taskId, webDataManager, new object(), taskDetailMessage, false);
            OperationBase.TaskWriter.WriteTaskInfo(taskId, string.Format("<Details>{0} at {1}</Details>", taskDetailMessage, DateTime.Now.ToString()),
                "Administrator", "DELETEAUDITLOGS");
        }

        /// <summary>
        /// Determines whether [is audit log archive running].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is audit log archive running]; otherwise, <c>false</c>.
        /// </returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool IsAuditLogArchiveRunning()
        {
            // Reads the static AuditTransfer.IsRunning, so the answer covers only transfers
            // started in this process.
            return AuditTransfer.IsRunning;
        }
		#endregion

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopyMoveSite(string xmlObject)
        {
            // Pauses one second before the header check and all further work.
            Thread.Sleep(1000);
            CheckSecurity(xcSoapHead);

            // Each of the four error flags holds the return of a task-detail write, where true
            // means that step logged an error. processImportStarted marks the point after which a
            // failure triggers deleting the destination site.
            bool processBackupError = false;
            bool processImportError = false;
            bool processDestNavSettingsError = false;
            bool processImportStarted = false;
            bool CopyMoveSiteError = false;

            //Moving Site Parameters object coming from client has all required parmeters overriting
            //moving site parameters values returned because import site function does not update destination fileds only.
            SiteActions.MovingSiteParameters moveParm = CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(xmlObject);            
            // HTML-decodes the two source URL fields, so an "&amp;" sent by the client becomes "&"
            // before use. Destination fields are used as received.
            moveParm.SourceSiteURL = HttpUtility.HtmlDecode(moveParm.SourceSiteURL);
            moveParm.SourceServerRelativeUrl = HttpUtility.HtmlDecode(moveParm.SourceServerRelativeUrl);
            xcAdminService.xcActionSvc svc = null;

            // Site Collections - Copy to can use a custom credential for the destination
            if (!moveParm.UseCustomCredential)
            {
                // The proxy to the destination farm's service is built even when the destination
                // is this farm, but it is used only on the !IsDestinationFarmSame paths. A
                // trailing '/' is trimmed from the URL first.
                svc = Actions.InitializeAdminService(moveParm.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000);
            }
            else
            {
                String decryptedCredential = string.Empty;
                // The custom credential is decrypted and split on backslashes into three values
                // for InitializeAdminService. With fewer than three parts this throws
                // IndexOutOfRangeException before the try, so it reaches the caller and no task
                // info is written.
                Belvovan.Core.Logic.ActDirGroupUserSupport.Decrypt(moveParm.CustomCredential, ref decryptedCredential);
                String[] credArray = decryptedCredential.Split(new char[] { '\\' });
                svc = Actions.InitializeAdminService(moveParm.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000, credArray[0], credArray[1], credArray[2]);
            }
            
            SiteActions.MovingSiteParameters movesiteparam = new SiteActions.MovingSiteParameters();
            
            String movingSiteParamXML = "";
            String importParamXML_Local = "";
            try
            {
                if (!String.IsNullOrEmpty(moveParm.DestinationSiteTitle))
                {
                    // Runs only when a destination title is given. The destination backup file
                    // name is built from that title, typed Site when DestionationObjectType is
                    // "SITE" and Web for anything else.
                    moveParm.DestinationBackupFileName = SiteActions.CreateFileName(moveParm.DestionationObjectType == "SITE" ? SPDeploymentObjectType.Site : SPDeploymentObjectType.Web, moveParm.DestinationSiteTitle);
                }
                // Serialized after the file name is set, so the XML that each later local or
                // remote step receives carries it. This string is replaced only by the result of
                // the overwrite delete below.
                movingSiteParamXML = CoreCommon.SerializeObjectToXML(moveParm, typeof(SiteActions.MovingSiteParameters));

                // Task info is written only when InsertTaskInfo is set, and CopyMove clears it for
                // some batch entries. Locally it is recorded for SiteOwnerLogin, and on another
                // farm for ADDestinationUserName. A failure is traced and rethrown; since the
                // import has not started, nothing on the destination is deleted.
                if (moveParm.InsertTaskInfo)
                {
                    try
                    {
                        SiteActions.SetTaskInfo(movingSiteParamXML, moveParm.SiteOwnerLogin);

                        if (!moveParm.IsDestinationFarmSame)
                        {
                            svc.SetSiteActionTaskInfo(movingSiteParamXML, moveParm.ADDestinationUserName);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Inserting task info is failed.Opreation copymovesite settaskinfo", CPCopyMove.SiteActionsSwitch, 1043);
                        LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1044);
                        throw;
                    }
                }
                // Exports the source to FileName in FileLocation, and the returned parameters,
                // serialized, become the export step's task detail. On another farm,
                // CopyMoveSiteError ends up holding the destination write's result, which replaces
                // the local one.
                importParamXML_Local = CoreCommon.SerializeObjectToXML(new SiteActions().ExportObject(moveParm, moveParm.FileName, moveParm.FileLocation), typeof(SiteActions.MovingSiteParameters));

                CopyMoveSiteError = SiteActions.SetTaskDetail(importParamXML_Local);
                if (!moveParm.IsDestinationFarmSame)
                {
                    CopyMoveSiteError = svc.SetSiteActionTaskDetail(importParamXML_Local, true);
                }

                // With overwrite, the existing destination site is deleted first, remotely or
                // locally. A non-null result replaces movingSiteParamXML, so create and import use
                // the parameters the delete returned.
                if (moveParm.DestinationOverwrite)
                {
                    String movingSiteParamXMLAfterDelete = null;
                    if (!moveParm.IsDestinationFarmSame)
                    {
                        movingSiteParamXMLAfterDelete = svc.DeleteDestinationSite(movingSiteParamXML);
                    }
                    else
                    {
                        movingSiteParamXMLAfterDelete = SiteActions.DeleteDestinationSite(movingSiteParamXML);
                    }

                    if (movingSiteParamXMLAfterDelete != null)
                    {
                        movingSiteParamXML = movingSiteParamXMLAfterDelete;
                        if (!moveParm.IsDestinationFarmSame)
                        {
                            processBackupError = svc.SetSiteActionTaskDetail(movingSiteParamXMLAfterDelete, true);
                        }
                        else
                        {
                            // Locally, the delete result is scanned for TaskDetails entries with
                            // TaskError set, and the loop stops after the first one. For example,
                            // details [false, true, false] leave processBackupError true after the
                            // second entry. Any error throws before the import starts, so no
                            // rollback delete follows.
                            SiteActions.MovingSiteParameters movingSiteParamAfterDelete = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(movingSiteParamXMLAfterDelete, typeof(SiteActions.MovingSiteParameters), false);

                            foreach (SiteActions.TaskDetailMessages td in movingSiteParamAfterDelete.TaskDetails)
                            {
                                if (processBackupError == true)
                                    break;
                                processBackupError = td.TaskError;
                            }
                        }
                        if (processBackupError == true)
                            throw new Exception("Backup CAB file is failed! Please check you export log file.");
                    }
                }

                //Calling CreateSite if destination site doesn't exist with same title
                String createSiteParamXML = null;
                if (!moveParm.IsDestinationFarmSame)
                {
                    createSiteParamXML = svc.CreateSite(movingSiteParamXML);
                }
                else
                {
                    createSiteParamXML = SiteActions.CreateSite(movingSiteParamXML);
                }

                // Set right after CreateSite returns and before the import. From here on, any
                // exception makes the catch delete the destination that was built.
                processImportStarted = true;

                // On another farm the detail is written there first and then locally;
                // processImportError keeps the local write's result.
                if (createSiteParamXML != null)
                {
                    if (!moveParm.IsDestinationFarmSame)
                    {
                        processImportError = svc.SetSiteActionTaskDetail(createSiteParamXML, true);
                    }

                    processImportError = SiteActions.SetTaskDetail(createSiteParamXML);
                }

                String importedSiteXMLBack = null;
                SiteActions importObject = new SiteActions();

                // The import runs on the farm that owns the destination, and the menu cache is
                // cleared on that same farm afterwards.
                if (!moveParm.IsDestinationFarmSame)
                {
                    importedSiteXMLBack = svc.ImportSite(movingSiteParamXML);
                    svc.ClearMenuDataCache();

                }
                else
                {
                    importedSiteXMLBack = importObject.ImportSite(movingSiteParamXML);
                    ClearMenuDataCache();

                }

                if (importedSiteXMLBack != null)
                {
                    if (!moveParm.IsDestinationFarmSame)
                    {
                        processDestNavSettingsError = svc.SetSiteActionTaskDetail(importedSiteXMLBack, true);
                    }

                    processDestNavSettingsError = SiteActions.SetTaskDetail(importedSiteXMLBack);
                }

                //Calling webservice method to apply navigation and inheritance settings on source site before Copy/Move sites
                try
                {
                    // Subsite permission and navigation settings are applied only for "SITE" and
                    // "WEB" destinations, while SetMetadataDefaults runs for every type. Failures
                    // in this block are traced with id 1045 and never fail the copy.
                    if (moveParm.DestionationObjectType == "SITE" ||
                        moveParm.DestionationObjectType == "WEB")
                    {

                        String navSettingXML = null;

                        if (!moveParm.IsDestinationFarmSame)
                        {
                            navSettingXML = svc.DestinationSubSitePermSettings(movingSiteParamXML);
                        }
                        else
                        {
                            navSettingXML = SiteActions.DestinationSubSitePermSettings(movingSiteParamXML);
                        }

                        if (navSettingXML != null)
                        {
                            if (!moveParm.IsDestinationFarmSame)
                            {
                                svc.SetSiteActionTaskDetail(navSettingXML, true);
                            }
                            SiteActions.SetTaskDetail(navSettingXML);
                        }

                        String perSettingXML = null;

                        if (!moveParm.IsDestinationFarmSame)
                        {
                            perSettingXML = svc.DestinationNavigationSettings(movingSiteParamXML);
                        }
                        else
                        {
                            perSettingXML = SiteActions.DestinationNavigationSettings(movingSiteParamXML);
                        }

                        if (perSettingXML != null)
                        {
                            if (!moveParm.IsDestinationFarmSame)
                            {
                                svc.SetSiteActionTaskDetail(perSettingXML, true);
                            }
                            SiteActions.SetTaskDetail(perSettingXML);
                        }
                    }
                    SiteActions.SetMetadataDefaults(moveParm);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1045);
                }
                // Workflow associations are migrated when any of the three include flags is set.
                // On another farm the destination returns error strings, which are added to the
                // task audit log here.
                if (moveParm.IncludeWebWorkflowAssociations || moveParm.IncludeListWorkflowAssociations || moveParm.IncludeSubsitesWorkflowAssociations)
                {
                    if (!moveParm.IsDestinationFarmSame)
                    {
                        String[] workflowErrors = svc.MigrateSiteWorkflowAssociations(movingSiteParamXML);
                        if (workflowErrors != null && workflowErrors.Length > 0)
                        {
                            WorkflowAssociationMigration.AddMessageToTaskAuditLog(moveParm, workflowErrors.ToList());
                        }
                    }
                    else
                    {
                        WorkflowAssociationMigration.MigrateSiteWorkflowAssociations(moveParm);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch);
                String deleteSiteParamXML_Local = "";
                // Rollback runs only after the import has started. Earlier failures return the
                // error without touching the destination.
                if (processImportStarted) //copy move is successful, but contains some errors during event receivers calling
                {
                    try
                    {
                        // After a five-second wait, the destination parameters are rebuilt from
                        // movingSiteParamXML, which may be the version returned by the overwrite
                        // delete.
                        Thread.Sleep(5000);
                        SiteActions.MovingSiteParameters movingSiteParamDest = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(movingSiteParamXML, typeof(SiteActions.MovingSiteParameters), false);
                        String destinationSiteURL_Local = "";
                        // The URL to delete is DestionationSiteFullURL for "WAP" and for
                        // overwritten "SITE" or "WEB" targets. Otherwise it is DestionationSiteURL
                        // joined to DestinationRelativeURL with exactly one '/', so "sites/a/" and
                        // "/b" give "sites/a/b".
                        if (movingSiteParamDest.DestionationObjectType == "WAP" ||
                            (movingSiteParamDest.DestionationObjectType == "SITE" && movingSiteParamDest.DestinationOverwrite == true) ||
                            (movingSiteParamDest.DestionationObjectType == "WEB" && movingSiteParamDest.DestinationOverwrite == true))
                        {
                            destinationSiteURL_Local = movingSiteParamDest.DestionationSiteFullURL;
                        }
                        else
                        {
                            destinationSiteURL_Local = movingSiteParamDest.DestionationSiteURL.TrimEnd(new char[] { '/', '\\' }) + "/" + movingSiteParamDest.DestinationRelativeURL.TrimStart(new char[] { '/', '\\' });
                        }

                        // The delete target is typed "SITE" for a "WAP" move or an overwritten
                        // site collection, and "WEB" otherwise. The type test reads moveParm,
                        // while the overwrite test reads the rebuilt parameters.
                        if (moveParm.DestionationObjectType.Equals("WAP")
                            || (moveParm.DestionationObjectType.Equals("SITE") && movingSiteParamDest.DestinationOverwrite))
                        {
                            movingSiteParamDest.DestionationObjectType = "SITE";
                        }
                        else
                        {
                            movingSiteParamDest.DestionationObjectType = "WEB";
                        }
                        movingSiteParamDest.DestionationSiteURL = destinationSiteURL_Local;
                        // Backup is turned off and overwrite on, so the delete removes the
                        // just-imported site without making a backup first.
                        movingSiteParamDest.DestinationBackup = false;
                        movingSiteParamDest.DestinationOverwrite = true;
                        String movingSiteParamDestXML = CoreCommon.SerializeObjectToXML(movingSiteParamDest, typeof(SiteActions.MovingSiteParameters));

                        // Options.conf - Enabling Rollback of Failure during Copy/Move Operations
                        string valueStr = LibCommon.getAppSettings("COPYSITEROLLBACK");
                        // Rollback happens unless the COPYSITEROLLBACK setting is "false" in any
                        // letter case. "FALSE" disables it; any other value leaves it on.
                        if (valueStr.ToLower() != "false") 
                        {
                            if (!movingSiteParamDest.IsDestinationFarmSame)
                            {
                                svc.DeleteDestinationSite(movingSiteParamDestXML);

                            }
                            else
                            {
                                SiteActions.DeleteDestinationSite(movingSiteParamDestXML);
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // A failed rollback does not hide the original error: its exception text
                        // is added after a '-' in the returned string.
                        deleteSiteParamXML_Local = CoreCommon.GetExceptionString(ex1);
                        LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex1.Message, ex1.StackTrace), CPCopyMove.SiteActionsSwitch, 1046);
                    }
                }
                // Returns the original error text, a '-', and the rollback error, with an empty
                // tail when rollback succeeded or was not attempted. The finally block below still
                // runs before the return completes.
                return CoreCommon.GetExceptionString(ex) + "-" + deleteSiteParamXML_Local;
            }
            finally
            {
                try
                {
                    // Runs on every exit, including the error return, and removes the local export
                    // at FileLocation plus '\' plus FileName; for example "D:\Temp\" and "x" give
                    // "D:\Temp\x". A failed delete is only traced.
                    SiteActions.DeleteExportFiles(moveParm.FileLocation.TrimEnd(new char[] { '/', '\\' }) + "\\" + moveParm.FileName, moveParm.Compress);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1047);
                }
            }

            String returnValue = "";
            // An empty string means full success. ProcessCompletedWithSomeErrors means at least
            // one task-detail write reported an error, and CopyMove maps that to PartialSuccess.
            if (processBackupError || CopyMoveSiteError || processImportError || processDestNavSettingsError)
            {
                returnValue = xcAdminResources.ProcessCompletedWithSomeErrors;
            }

            return returnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopyMove(string xmlObject)
        {
            // Traces the whole incoming XML at Verbose before parsing it.
            LoggingUtil.WriteTrace(TraceLevel.Verbose, xmlObject, CPCopyMove.SiteActionsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Method Started: Begin CopyMove Method", CPCopyMove.SiteActionsSwitch);
            List<SiteActions.CopyOperationResult> result = new List<SiteActions.CopyOperationResult>();
            SiteActions.CopyOperationResult copyOperationResult = null;

            // The input is a list of MovingSiteParameters. Entries are processed one after
            // another, in order, and each yields exactly one CopyOperationResult.
            List<SiteActions.MovingSiteParameters> movingSiteParamList = CoreCommon.DeserializeXMLToObject<List<SiteActions.MovingSiteParameters>>(xmlObject);

            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMove) CurrentUser: {0}", SPAccessC.GetUserName()), CPCopyMove.SiteActionsSwitch);

            string movingSiteParamXML = string.Empty;
            int count = 0;
            string fileName = "";
            string backupFileName = "";
            // Holds the previous entry's IncludeDescendants, so that consecutive site or web
            // entries can share one task info record.
            SPIncludeDescendants previousIncludeDescendants = SPIncludeDescendants.None;

            foreach (SiteActions.MovingSiteParameters parm in movingSiteParamList)
            {
                parm.InsertTaskInfo = true;
                copyOperationResult = new SiteActions.CopyOperationResult();
                copyOperationResult.Error = new SiteActions.CopyOperationErrorMsg();

                // From the second entry on, a site or web entry writes task info only when its
                // IncludeDescendants differs from the previous entry's; list and list item entries
                // never write it. For example, web entries with All, All, None get true, false,
                // true.
                if (count == 1 || count > 1)
                {
                    if (parm.SourceObjectType == SPDeploymentObjectType.Site ||
                        parm.SourceObjectType == SPDeploymentObjectType.Web)
                    {
                        //SPDeploymentObjectType: SPClientOMSource_DeploymentObjectType
                        if (previousIncludeDescendants != parm.IncludeDescendants)
                        {
                            parm.InsertTaskInfo = true;
                        }
                        else
                        {
                            parm.InsertTaskInfo = false;
                        }

                    }
                    else if (parm.SourceObjectType == SPDeploymentObjectType.List ||
                     parm.SourceObjectType == SPDeploymentObjectType.ListItem)
                    {
                        parm.InsertTaskInfo = false;
                    }
                }
                // Updated for every entry, whatever its type, so a list entry between two webs
                // also becomes the previous value.
                previousIncludeDescendants = parm.IncludeDescendants;

                // Copy/Move history shows the destination URL (or multiple destinations) for site collection, web, and list operations
                if (count == 0)
                {
                    // Only the first entry carries a history destination: its own full URL for a
                    // single entry, or the MultipleDestinations text when the batch holds more
                    // than one entry.
                    parm.TaskInfoDestinationURL = parm.DestionationSiteFullURL;

                    if (movingSiteParamList.Count > 1)
                    {
                        parm.TaskInfoDestinationURL = xcAdminResources.MultipleDestinations;
                    }
                }

                // A fresh export file name, and a backup name that uses BackupDays, are made for
                // each entry and stored on it. CopyMoveSite or CopyMoveList then exports under
                // that name, and the result below reports it.
                fileName = SiteActions.CreateFileName(parm.SourceObjectType, parm.SourceTitle);
                backupFileName = SiteActions.CreateFileName(parm.SourceObjectType, parm.SourceTitle, parm.BackupDays);

                parm.FileName = fileName;
                parm.BackupFileName = backupFileName;

                // A site collection with no relative URL takes the last '/' segment of the full
                // destination URL, so "host/sites/team" gives "team"; a trailing '/' leaves an
                // empty segment. A list with no relative URL gets an empty string instead of null.
                if (parm.SourceObjectType == SPDeploymentObjectType.Site && string.IsNullOrEmpty(parm.DestinationRelativeURL))
                {
                    string[] urlParts = parm.DestionationSiteFullURL.Split('/');
                    var partCount = urlParts.Count();
                    parm.DestinationRelativeURL = urlParts[partCount - 1];
                }
                else if (parm.SourceObjectType == SPDeploymentObjectType.List && string.IsNullOrEmpty(parm.DestinationRelativeURL))
                {
                    parm.DestinationRelativeURL = "";
                }

                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMove) DestionationSiteFullURL: {0}; FileLocation: {1}", parm.DestionationSiteFullURL, parm.FileLocation), CPCopyMove.SiteActionsSwitch);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMove) Action: {0}", parm.Action), CPCopyMove.SiteActionsSwitch);

                // Each entry is serialized with its updated fields and sent to CopyMoveSite for
                // Site and Web, or to CopyMoveList for List and ListItem. Both run in this request
                // and make their own header checks.
                movingSiteParamXML = CoreCommon.SerializeObjectToXML(parm, parm.GetType());
                try
                {
                    string strReturn = "";
                    if (parm.SourceObjectType == SPDeploymentObjectType.Site ||
                        parm.SourceObjectType == SPDeploymentObjectType.Web)
                    {
                        strReturn = CopyMoveSite(movingSiteParamXML);
                    }
                    else if (parm.SourceObjectType == SPDeploymentObjectType.List ||
                        parm.SourceObjectType == SPDeploymentObjectType.ListItem)
                    {
                        strReturn = CopyMoveList(movingSiteParamXML);
                    }

                    // A non-empty return equal to ProcessCompletedWithSomeErrors is a partial
                    // success. Any other non-empty text is the error message from a failed step,
                    // and an empty string is success. An exception escaping the call also counts
                    // as Error.
                    if (!string.IsNullOrEmpty(strReturn))
                    {
                        if (strReturn != xcAdminResources.ProcessCompletedWithSomeErrors)
                        {
                            copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Error;
                            copyOperationResult.Error.ErrorMessage = strReturn;
                        }
                        else
                        {
                            copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.PartialSuccess;
                            copyOperationResult.Error.ErrorMessage = strReturn;
                        }
                    }
                    else
                    {
                        copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Success;
                        copyOperationResult.Error.ErrorMessage = string.Empty;
                    }
                }
                catch (System.Exception ex) //copy move is not successful at all
                {
                    copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Error;
                    copyOperationResult.Error.ErrorMessage = CoreCommon.GetExceptionString(ex);
                }

                // Only outright errors get a task detail here, carrying the error message; partial
                // successes already wrote their details inside the called method.
                if (copyOperationResult.Error.ErrorType == SiteActions.CopyOperationErrorType.Error)
                {
                    SiteActions.SetTaskDetail(parm, copyOperationResult.Error.ErrorMessage);
                }

                count++;
                // Reports the local export path built with Path.Combine, which adds a separator
                // when FileLocation lacks a trailing one.
                copyOperationResult.FileNameToDelete = System.IO.Path.Combine(parm.FileLocation, parm.FileName);
                result.Add(copyOperationResult);
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Method Finished: End CopyMove Method", CPCopyMove.SiteActionsSwitch);
            // Returns the serialized list of results, one per input entry, in input order.
            return CoreCommon.SerializeObjectToXML(result, result.GetType());
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopySiteAnotherContent(string xmlObject)
        {
            // UseBackupRestore chooses the path: true runs the backup-and-restore method and false
            // the direct move. Both check the header themselves and return the same kind of
            // serialized result list.
            SiteActions.MovingSiteParameters parm = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(SiteActions.MovingSiteParameters), false);
            String returnValue = "";
            if (parm.UseBackupRestore == true)
            {
                returnValue = CopySiteToAnotherContentDBOld(xmlObject);
            }
            else
            {
                returnValue = CopySiteToAnotherContentDBNew(xmlObject);
            }
            return returnValue;
        }

        #region "    CopySiteAnotherContentDB OLD METHOD   "
        public string CopySiteToAnotherContentDBOld(string xmlObject)
        {
            List<SiteActions.CopyOperationResult> result = new List<SiteActions.CopyOperationResult>();
            SiteActions.CopyOperationResult copyOperationResult = new SiteActions.CopyOperationResult();
            copyOperationResult.Error = new SiteActions.CopyOperationErrorMsg();

            // This "backup not successful" resource text is the message for every failure before
            // the restore.
            String msgSkipped = xcAdminResources.Backupforthissiteisnotsuccessfull;

            CheckSecurity(xcSoapHead);
            Thread.Sleep(1000);
            bool processBackupError = false;


            //Moving Site Parameters object coming from client has all required parmeters overriting
            //moving site parameters values returned because import site function does not update destination fileds only.
            SiteActions.MovingSiteParameters moveParm = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(SiteActions.MovingSiteParameters), false);
            moveParm.SourceSiteURL = HttpUtility.HtmlDecode(moveParm.SourceSiteURL);
            moveParm.SourceServerRelativeUrl = HttpUtility.HtmlDecode(moveParm.SourceServerRelativeUrl);
            xcAdminService.xcActionSvc svc = Actions.InitializeAdminService(moveParm.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000);

            SiteActions.MovingSiteParameters movesiteparam = new SiteActions.MovingSiteParameters();

            string movingSiteParamXML = "";
            try
            {
                // Builds the export name, then the destination backup name when a destination
                // title is given, then a backup name with -1 as its days argument, pausing one
                // second after each of the first two.
                moveParm.FileName = SiteActions.CreateFileName(moveParm.SourceObjectType, moveParm.SourceTitle);
                Thread.Sleep(1000);
                if (!String.IsNullOrEmpty(moveParm.DestinationSiteTitle))
                {
                    moveParm.DestinationBackupFileName = SiteActions.CreateFileName(moveParm.DestionationObjectType == "SITE" ? SPDeploymentObjectType.Site : SPDeploymentObjectType.Web, moveParm.DestinationSiteTitle);
                    Thread.Sleep(1000);
                }
                moveParm.BackupFileName = SiteActions.CreateFileName(moveParm.SourceObjectType, moveParm.SourceTitle, -1);
                movingSiteParamXML = CoreCommon.SerializeObjectToXML(moveParm, typeof(SiteActions.MovingSiteParameters));

                // Task info is always written here, for SiteOwnerLogin, before any export.
                SiteActions.SetTaskInfo(movingSiteParamXML, moveParm.SiteOwnerLogin);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Task Info is inserted,  user:" + moveParm.SiteOwnerLogin, CPCopyMove.SiteActionsSwitch);
                SiteActions importObject = new SiteActions();
                // Runs only when BACKUPSITETOANOTHERCONTENTDB is "true" in any letter case. The
                // source is first exported to DestinationBackupFileLocation, and a true result
                // from SetTaskDetail, meaning the export logged an error, aborts with the backup
                // message.
                string valueStr = LibCommon.getAppSettings("BACKUPSITETOANOTHERCONTENTDB");
                if (valueStr.ToLower() == "true")
                {
                    //Export temp info
                    SiteActions.MovingSiteParameters tempImportParam = importObject.ExportObject(moveParm, moveParm.FileName, moveParm.DestinationBackupFileLocation); //export content db for backup...
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Export is completed on temp location, filename: " + moveParm.FileName + ", location: " + moveParm.FileLocation, CPCopyMove.SiteActionsSwitch);
                    String tempImportParamXML = CoreCommon.SerializeObjectToXML(tempImportParam, typeof(SiteActions.MovingSiteParameters));

                    //Export backup info
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Export is completed on backup location, filename: " + moveParm.BackupFileName + ", location: " + moveParm.BackupFileLocation, CPCopyMove.SiteActionsSwitch);
                    if ((SiteActions.SetTaskDetail(tempImportParamXML)) == true)
                    {
                        throw new Exception(msgSkipped);
                    }
                }

                //Delete
                if (moveParm.DestinationOverwrite)
                {
                    String movingSiteParamXMLAfterDelete = null;
                    try
                    {
                        // With overwrite, the site is backed up through BackupSite with true. Any
                        // failure aborts with the backup message followed by the exception text.
                        SiteActions.BackupSite(movingSiteParamXML, true);
                    }
                    catch (Exception bkexception)
                    {
                        throw new Exception(msgSkipped + bkexception.ToString());
                    }
                    // The delete uses a copy of the parameters with DestinationBackup set to
                    // false, because the backup has just been made.
                    SiteActions.MovingSiteParameters ReturnedObject = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(movingSiteParamXML, typeof(SiteActions.MovingSiteParameters), false);
                    ReturnedObject.DestinationBackup = false;
                    String returnedObjectXML = CoreCommon.SerializeObjectToXML(ReturnedObject, typeof(SiteActions.MovingSiteParameters));
                    SPContentDatabase destDB = new SPContentDatabase();
                    // Picks the content database named DestinationContentDBName. If no name
                    // matches, the loop leaves destDB on the last database in the collection, and
                    // that database is checked below.
                    foreach (SPContentDatabase db in ReturnedObject.DestionationFarmWebApplication.ContentDatabases)
                    {
                        destDB = db;
                        if (moveParm.DestinationContentDBName == db.Name)
                            break;
                    }
                    // The delete runs only when the chosen database is Online and has room. With
                    // MaximumSiteCount 5000 and 4999 sites it proceeds; with 5000 sites it throws
                    // Destdbisnotavailableorfull.
                    if (destDB.Status == SPObjectStatus.Online && destDB.MaximumSiteCount > destDB.Sites.Count)
                    {
                        movingSiteParamXMLAfterDelete = SiteActions.DeleteDestinationSite(returnedObjectXML);
                    }
                    else
                    {
                        throw new Exception(xcAdminResources.Destdbisnotavailableorfull);
                    }

                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Site is deleted. ", CPCopyMove.SiteActionsSwitch);

                    if (movingSiteParamXMLAfterDelete != null)
                    {
                        SiteActions.MovingSiteParameters movingSiteParamAfterDelete = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(movingSiteParamXMLAfterDelete, typeof(SiteActions.MovingSiteParameters), false);

                        foreach (SiteActions.TaskDetailMessages td in movingSiteParamAfterDelete.TaskDetails)
                        {
                            // Stops at the first TaskDetails entry flagged TaskError; any such
                            // error aborts with the backup message.
                            if (processBackupError == true)
                                break;
                            processBackupError = td.TaskError;
                        }
                        if (processBackupError == true)
                            throw new Exception(msgSkipped);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure before the restore ends here. The result list holds one Error
                // entry with the full exception text, and the method returns without restoring.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString() + ". Process ended before import start.", CPCopyMove.SiteActionsSwitch, 1048);
                copyOperationResult.Error.ErrorMessage = ex.ToString();
                copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Error;
                result.Add(copyOperationResult);
                return CoreCommon.SerializeObjectToXML(result, result.GetType());
            }

            try
            {
                string tempMoveParamXML = null;
                // The restore runs on the original parameters, and its task detail is written when
                // present. Only an exception marks the result as Error.
                tempMoveParamXML = SiteActions.RestoreSiteCollection(movingSiteParamXML);
                if (tempMoveParamXML != null)
                {
                    SiteActions.SetTaskDetail(tempMoveParamXML);
                }

            }
            catch (Exception ex)
            {
                copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Error;
                copyOperationResult.Error.ErrorMessage = ex.ToString();
                result.Add(copyOperationResult);
                return CoreCommon.SerializeObjectToXML(result, result.GetType());
            }
            // Reached only when the restore did not throw; one Success entry with an empty message
            // is returned.
            copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Success;
            copyOperationResult.Error.ErrorMessage = "";
            result.Add(copyOperationResult);
            return CoreCommon.SerializeObjectToXML(result, result.GetType());
        }

        #endregion
        #region "    CopySiteAnotherContentDB NEW METHOD   "

        public string CopySiteToAnotherContentDBNew(string xmlObject)
        {
            List<SiteActions.CopyOperationResult> result = new List<SiteActions.CopyOperationResult>();
            SiteActions.CopyOperationResult copyOperationResult = new SiteActions.CopyOperationResult();
            copyOperationResult.Error = new SiteActions.CopyOperationErrorMsg();
            // The parameters are deserialized before the header check; the check then runs,
            // followed by a one-second pause.
            SiteActions.MovingSiteParameters moveParm = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(SiteActions.MovingSiteParameters), false);
            List<SiteActions.TaskDetailMessages> tdResults = new List<SiteActions.TaskDetailMessages>();
            CheckSecurity(xcSoapHead);
            Thread.Sleep(1000);
            try
            {                
                // Writes task info, then a task detail built from the parameters with TaskDetails
                // set to an empty array. Last comes the detail returned by MoveToAnotherContentDB,
                // which receives the original XML unchanged.
                SiteActions.SetTaskInfo(CoreCommon.SerializeObjectToXML(moveParm, typeof(SiteActions.MovingSiteParameters)), moveParm.SiteOwnerLogin);
                moveParm.TaskDetails = tdResults.ToArray();
                SiteActions.SetTaskDetail(Common.SerializeObjectToXML(moveParm, typeof(SiteActions.MovingSiteParameters)));
                SiteActions.SetTaskDetail(SiteActions.MoveToAnotherContentDB(xmlObject));
            }
            catch (Exception ex)
            {
                // Any exception yields one Error result carrying the exception text.
                copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Error;
                copyOperationResult.Error.ErrorMessage = ex.ToString();
                result.Add(copyOperationResult);
                return CoreCommon.SerializeObjectToXML(result, result.GetType());
            }

            copyOperationResult.Error.ErrorType = SiteActions.CopyOperationErrorType.Success;
            copyOperationResult.Error.ErrorMessage = "";
            result.Add(copyOperationResult);
            return CoreCommon.SerializeObjectToXML(result, result.GetType());
        }
        #endregion

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopyMoveList(string xmlObject)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "(CopyMoveList) Method Started: Begin CopyMoveList Method.", CPCopyMove.SiteActionsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMove) CurrentUser: {0}", SPAccessC.GetUserName()), CPCopyMove.SiteActionsSwitch);

            CheckSecurity(xcSoapHead);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "(CopyMoveList) executed CheckSecurity().", CPCopyMove.SiteActionsSwitch);

            // Pauses one second after the header check, before the parameters are parsed.
            Thread.Sleep(1000);
            //2014: Task Detail Error logged but not highlighted. [Partial Success]
            // processBackupError - Error occurs during export
            // processDeleteListError - Error occur during deleting list
            // processImportError - //Error occurs while import
            // processImportListSecurityError - Error occur while copying list security
            bool processBackupError = false;
            bool processDeleteListError = false;
            bool processImportError = false;
            bool processImportListSecurityError = false;
            bool processImportStarted = false;

            //Moving Site Parameters object coming from client has all required parmeters overriting
            //moving site parameters values returned because import site function does not update destination fields only.
            SiteActions.MovingSiteParameters param = CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(xmlObject);
            // As in CopyMoveSite, only the two source URL fields are HTML-decoded.
            param.SourceSiteURL = HttpUtility.HtmlDecode(param.SourceSiteURL);
            param.SourceServerRelativeUrl = HttpUtility.HtmlDecode(param.SourceServerRelativeUrl);

            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) SourceSiteURL: {0}", param.SourceSiteURL), CPCopyMove.SiteActionsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) DestionationFarmBelvovanURL: {0}", param.DestionationFarmBelvovanURL), CPCopyMove.SiteActionsSwitch);

            xcAdminService.xcActionSvc svc = null;
            // Site Collections - Copy to can use a custom credential for the destination
            if (!param.UseCustomCredential)
            {
                svc = Actions.InitializeAdminService(param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) Created instance of Destination Service ({0}).", param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' })), CPCopyMove.SiteActionsSwitch);
            }
            else
            {
                String decryptedCredential = string.Empty;
                // The destination proxy is built as in CopyMoveSite, with the decrypted credential
                // split into three backslash-separated parts. The trace records the first two as
                // domain and login name.
                Belvovan.Core.Logic.ActDirGroupUserSupport.Decrypt(param.CustomCredential, ref decryptedCredential);
                String[] credArray = decryptedCredential.Split(new char[] { '\\' });
                svc = Actions.InitializeAdminService(param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000, credArray[0], credArray[1], credArray[2]);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) Created instance of Destination Service ({0}). With following parameters- Domain: {1}; LoginName: {2}", param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), credArray[0], credArray[1]), CPCopyMove.SiteActionsSwitch);
            }

            // listcreation policy must not block copy or move if Inaccessible Sites checkbox (in Copy and move wizard) is checked
            bool policyExist = false;
            if (param.IsDestinationFarmSame)
            {
                // The policy check runs before any work: rule 8, which the trace names
                // InhibitListCreation, with the list template id as a string and an empty web id
                // for a root-web destination. The same farm checks through the local
                // ValidateCPPolicy; another farm is asked through svc. For example, template 101
                // is sent as "101" and parsed back to 101.
                policyExist = ValidateCPPolicy(param.ADDestinationUserName, 8, param.ListTemplateId.ToString(), param.DestinationSiteColId, param.IsDestinationRootWeb ? Guid.Empty : param.DestinationSiteGuidListItems, Guid.Empty);
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "(CopyMoveList) Checking the policy rule: 8(InhibitListCreation)", CPCopyMove.SiteActionsSwitch);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) Passing following parameters to distination service to ValidateCPPolicy.  IsDestinationFarmSame: {0}; ADDestinationUserName: {1}; ListTemplateId: DestinationSiteColId: {2}; DestinationSiteColId: {3}; DestinationSiteGuidListItems: {4}", param.IsDestinationFarmSame, param.ADDestinationUserName, param.ListTemplateId.ToString(), param.DestinationSiteColId, param.DestinationSiteGuidListItems), CPCopyMove.SiteActionsSwitch);

                policyExist = svc.ValidateCPPolicy(param.ADDestinationUserName, 8, param.ListTemplateId.ToString(), param.DestinationSiteColId, param.IsDestinationRootWeb ? Guid.Empty : param.DestinationSiteGuidListItems, Guid.Empty);
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(CopyMoveList) Does InhibitListCreation Policy exist? : {0}", policyExist), CPCopyMove.SiteActionsSwitch);

            if (policyExist)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Destination site has CPPolicy to prevent of list creation. Copy operation is aborted.", CPCopyMove.SiteActionsSwitch, 1049);
                // A matching policy stops the copy with this message before any task info or
                // export. CopyMove treats the message as an Error and writes it as a task detail.
                return "Destination site has CPPolicy to prevent of list creation. Copy operation is aborted.";
            }

            SiteActions.MovingSiteParameters movesiteparam = new SiteActions.MovingSiteParameters();
            String movingSiteParamXML = string.Empty, importParamXML_Local = string.Empty;
            try
            {
                if (param.DestinationOverwrite)
                {
                    // With overwrite, a destination backup name is created from the source title,
                    // using the Folder object type.
                    param.DestinationBackupFileName = SiteActions.CreateFileName(SPDeploymentObjectType.Folder, param.SourceTitle);
                }
                Thread.Sleep(1000);

                movingSiteParamXML = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));

                // Task info here is written only when InsertTaskInfo is set, so only the entries
                // CopyMove marks write it, on both farms when they differ.
                if (param.InsertTaskInfo)
                {
                    SiteActions.SetTaskInfo(movingSiteParamXML, param.SiteOwnerLogin);
                    if (!param.IsDestinationFarmSame)
                    {
                        svc.SetSiteActionTaskInfo(movingSiteParamXML, param.ADDestinationUserName);
                    }
                }

                #region Getting List permission information

                if (param.IncludeSecurity == Microsoft.SharePoint.Deployment.SPIncludeSecurity.All)
                {
                    // With full security, the permissions of the source list, its items and its
                    // folders are collected elevated and stored on param before the export. Later
                    // steps read them from the parameters that ExportObject returns.
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        List<SiteActions.ListPermissions> sLisPerms = SiteActions.GetListPermissions(param.SourceSiteURL, param.SourceTitle);
                        SiteActions.xcListPerms xcListPerms = new SiteActions.xcListPerms();
                        xcListPerms.ListPerms = sLisPerms.ToArray();
                        param.ListPerm = xcListPerms;

                        List<SiteActions.ListItemPermissions> sListItemPerms = SiteActions.GetListItemPermsCollection(param.SourceSiteURL, param.SourceTitle);
                        SiteActions.xcListItemPerms xcListItemPerms = new SiteActions.xcListItemPerms();
                        xcListItemPerms.ListItemPerms = sListItemPerms.ToArray();
                        param.ListItemPerm = xcListItemPerms;

                        List<SiteActions.ListItemPermissions> sListFolderPerms = SiteActions.GetListFolderPermsCollection(param.SourceSiteURL, param.SourceTitle);
                        SiteActions.xcListFolderPerms xcListFolderPerms = new SiteActions.xcListFolderPerms();
                        xcListFolderPerms.ListFolderPerms = sListFolderPerms.ToArray();
                        param.ListFolderPerm = xcListFolderPerms;
                    });
                }

                #endregion

                movesiteparam = new SiteActions().ExportObject(param, param.FileName, param.FileLocation);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Exported SiteParameters on local. (FileName: {0}; FileLocation:{1})", param.FileName, param.FileLocation), CPCopyMove.SiteActionsSwitch);

                importParamXML_Local = CoreCommon.SerializeObjectToXML(movesiteparam, typeof(SiteActions.MovingSiteParameters));
                processBackupError = SiteActions.SetTaskDetail(importParamXML_Local);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Set Export task detail on local.", CPCopyMove.SiteActionsSwitch);

                if (!param.IsDestinationFarmSame)
                {
                    processBackupError = svc.SetSiteActionTaskDetail(importParamXML_Local, true);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Set Site action task detail on destination for Export task.", CPCopyMove.SiteActionsSwitch);
                }

                // If the export produced no XML, the pre-export parameters are used for the delete
                // and the import.
                if (string.IsNullOrEmpty(importParamXML_Local))
                {
                    importParamXML_Local = movingSiteParamXML;
                }

                // With overwrite, the existing destination list is deleted using the export
                // result. Its task detail is written on both farms when they differ, and
                // processDeleteListError keeps the local write's result.
                if (param.DestinationOverwrite)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "List exists on destination.", CPCopyMove.SiteActionsSwitch);

                    String movingSiteParamXMLAfterDelete = null;
                    if (!param.IsDestinationFarmSame)
                    {
                        movingSiteParamXMLAfterDelete = svc.DeleteDestinationList(importParamXML_Local);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted List on destination.", CPCopyMove.SiteActionsSwitch);
                    }
                    else
                    {
                        movingSiteParamXMLAfterDelete = SiteActions.DeleteDestinationList(importParamXML_Local);
                    }

                    if (movingSiteParamXMLAfterDelete != null)
                    {
                        if (!param.IsDestinationFarmSame)
                        {
                            processDeleteListError = svc.SetSiteActionTaskDetail(movingSiteParamXMLAfterDelete, true);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Set Site action task detail on destination for Delete List task.", CPCopyMove.SiteActionsSwitch);
                        }

                        processDeleteListError = SiteActions.SetTaskDetail(movingSiteParamXMLAfterDelete);
                    }
                }

                // From here on, any exception deletes the destination list in the catch below.
                processImportStarted = true;

                String importedSiteXMLBack = null;
                SiteActions importObject = new SiteActions();
                if (!param.IsDestinationFarmSame)
                {
                    // The import runs where the destination lives, followed by a menu cache clear
                    // on that farm.
                    importedSiteXMLBack = svc.ImportSite(importParamXML_Local);
                    svc.ClearMenuDataCache();
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Imported site with List on destination.", CPCopyMove.SiteActionsSwitch);
                }
                else
                {
                    importedSiteXMLBack = importObject.ImportSite(importParamXML_Local);
                    ClearMenuDataCache();
                }

                #region Collecting ListItemGUID cross references
                // Builds a map from source item Guid to destination item Guid out of the
                // ListItemGuidXref in the import result. The map drives the permission and
                // metadata remapping below; entries missing from it keep their source ids.
                Dictionary<Guid, Guid> itemXref = new Dictionary<Guid, Guid>();
                SiteActions.MovingSiteParameters returnedObj = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(importedSiteXMLBack, typeof(SiteActions.MovingSiteParameters), false);
                if (returnedObj.ListItemGuidXref.Count > 0)
                {
                    foreach (KeyValuePair<Guid, Guid> K in returnedObj.ListItemGuidXref)
                    {
                        itemXref.Add(K.Key, K.Value);
                    }
                }
                #endregion

                String createSiteParamXMLNew = null;
                if (importedSiteXMLBack != null)
                {
                    if (!param.IsDestinationFarmSame)
                    {
                        processImportError = svc.SetSiteActionTaskDetail(importedSiteXMLBack, true);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Set Site action task detail on destination for Import site(with List) task.", CPCopyMove.SiteActionsSwitch);
                    }

                    processImportError = SiteActions.SetTaskDetail(importedSiteXMLBack);
                }

                if (param.IncludeSecurity == Microsoft.SharePoint.Deployment.SPIncludeSecurity.All)
                {
                    // Waits five seconds, then sets DestListItemName for each item and folder
                    // permission whose ListItemName, parsed as a Guid, is in the map; an entry for
                    // source A mapped to B gets "B". A ListItemName that is not a Guid throws
                    // FormatException, which ends in the rollback catch.
                    Thread.Sleep(5000);
                    if (movesiteparam.ListItemPerm != null && movesiteparam.ListItemPerm.ListItemPerms != null)
                    {
                        foreach (SiteActions.ListItemPermissions X in movesiteparam.ListItemPerm.ListItemPerms)
                        {
                            if (itemXref.ContainsKey(new Guid(X.ListItemName)))
                            {
                                X.DestListItemName = (itemXref[new Guid(X.ListItemName)]).ToString();
                            }
                        }
                    }

                    if (movesiteparam.ListFolderPerm != null && movesiteparam.ListFolderPerm.ListFolderPerms != null)
                    {
                        foreach (SiteActions.ListItemPermissions X in movesiteparam.ListFolderPerm.ListFolderPerms)
                        {
                            if (itemXref.ContainsKey(new Guid(X.ListItemName)))
                            {
                                X.DestListItemName = (itemXref[new Guid(X.ListItemName)]).ToString();
                            }
                        }
                    }

                    String movingSiteParamXMLWithItemGUIDS = CoreCommon.SerializeObjectToXML(movesiteparam, typeof(SiteActions.MovingSiteParameters));
                    if (!param.IsDestinationFarmSame)
                    {
                        // The permission list with destination names is sent to CopyListSecurity
                        // on the destination farm, or run locally. importObject's
                        // sourceTargetListItemPairs is cleared afterwards on both paths.
                        createSiteParamXMLNew = svc.CopyListSecurity(movingSiteParamXMLWithItemGUIDS);
                    }
                    else
                    {
                        createSiteParamXMLNew = importObject.CopyListSecurity(movingSiteParamXMLWithItemGUIDS);
                    }
                    importObject.sourceTargetListItemPairs.Clear();
                }

                if (createSiteParamXMLNew != null)
                {
                    if (!param.IsDestinationFarmSame)
                    {
                        processImportListSecurityError = svc.SetSiteActionTaskDetail(createSiteParamXMLNew, true);
                    }
                    processImportListSecurityError = SiteActions.SetTaskDetail(createSiteParamXMLNew);
                }

                #region Applying metadata defaluts
                try
                {
                    // Metadata defaults are applied, the source metadata is read, and each ItemId
                    // found in the map is replaced by its destination id before
                    // UpdateListItemMetaData runs. Errors here are traced with id 1050 and the
                    // copy continues.
                    SiteActions.SetMetadataDefaultsForList(param);
                    param.Metadata = SiteActions.GetMetadata(param.SourceSiteURL, param.SourceWebURL, param.SourceTitle, param.CopyDocumentID);

                    foreach (SiteActions.xcMetadata Data in param.Metadata)
                    {
                        if (itemXref.ContainsKey(Data.ItemId))
                        {
                            Guid newID = itemXref[Data.ItemId];
                            Data.ItemId = newID;
                        }
                    }

                    String movingSiteParamXMLWithItemMetadata = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));
                    if (!param.IsDestinationFarmSame)
                    {
                        svc.UpdateListItemMetaData(movingSiteParamXMLWithItemMetadata);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Updated List Item meta data on List at destination farm.", CPCopyMove.SiteActionsSwitch);
                    }
                    else
                    {
                        importObject.UpdateListItemMetaData(movingSiteParamXMLWithItemMetadata);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1050);
                }
                #endregion

                if (param.IncludeListWorkflowAssociations)
                {
                    if (!param.IsDestinationFarmSame)
                    {
                        // For another farm, the parameters, now carrying the remapped metadata,
                        // are serialized and sent. Any returned error strings go to the task audit
                        // log.
                        String movingSiteParamXMLWithItemMetadata = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));
                        String[] workflowErrors = svc.MigrateListWorkflowAssociations(movingSiteParamXMLWithItemMetadata);

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Migrated List workflow associations to destination farm.", CPCopyMove.SiteActionsSwitch);
                        if (workflowErrors != null && workflowErrors.Length > 0)
                        {
                            WorkflowAssociationMigration.AddMessageToTaskAuditLog(param, workflowErrors.ToList());
                        }
                    }
                    else
                    {
                        WorkflowAssociationMigration.MigrateListWorkflowAssociations(param);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1051);
                String deleteSiteParamXML_Local = "";
                // A failure after the import has started waits five seconds, then deletes the
                // destination list with backup turned off, using the current parameters. A failed
                // delete's text is added to the returned error after a '-'.
                if (processImportStarted)//copy move is successful, but contains some errors during event receivers calling
                {
                    try
                    {
                        Thread.Sleep(5000);
                        param.DestinationBackup = false;
                        String deleteSiteParamXML = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));

                        if (!param.IsDestinationFarmSame)
                        {
                            svc.DeleteDestinationList(deleteSiteParamXML);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted List on destination farm due to above exception.", CPCopyMove.SiteActionsSwitch);
                        }
                        else
                        {
                            SiteActions.DeleteDestinationList(deleteSiteParamXML);
                        }
                    }
                    catch (Exception ex1)
                    {
                        deleteSiteParamXML_Local = CoreCommon.GetExceptionString(ex1);
                    }
                }
                return CoreCommon.GetExceptionString(ex) + "-" + deleteSiteParamXML_Local;
            }
            finally
            {
                try
                {
                    // The local export file is removed on every exit, using the Compress flag.
                    // Both the deletion and any failure are only traced.
                    SiteActions.DeleteExportFiles(param.FileLocation.TrimEnd(new char[] { '/', '\\' }) + "\\" + param.FileName, param.Compress);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted export file. File - " + param.FileLocation.TrimEnd(new char[] { '/', '\\' }) + "\\" + param.FileName, CPCopyMove.SiteActionsSwitch);
                }
                catch (Exception ex)
                {                    
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1052);
                }
            }

            String returnValue = "";
            // Empty on success, and ProcessCompletedWithSomeErrors when any task-detail write
            // reported an error. A policy block or an exception returns its own text earlier.
            if (processBackupError || processDeleteListError || processImportError || processImportListSecurityError)
            {
                returnValue = xcAdminResources.ProcessCompletedWithSomeErrors;
            }
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "(CopyMoveList) Method Finished: End CopyMoveList Method.", CPCopyMove.SiteActionsSwitch);
            return returnValue;
        }
        
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopyMoveListItem(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            Thread.Sleep(1000);
            bool processBackupError = false;
            bool processBackupDestError = false;
            bool processImportError = false;
            bool processImportListSecurityError = false;

            //Moving Site Parameters object coming from client has all required parmeters overriting
            //moving site parameters values returned because import site function does not update destination fileds only.
            SiteActions.MovingSiteParameters param = CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(xmlObject);
            param.SourceSiteURL = HttpUtility.HtmlDecode(param.SourceSiteURL);
            param.SourceServerRelativeUrl = HttpUtility.HtmlDecode(param.SourceServerRelativeUrl);
            xcAdminService.xcActionSvc svc = null;
            // Site Collections - Copy to can use a custom credential for the destination
            if (!param.UseCustomCredential)
            {
                svc = Actions.InitializeAdminService(param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000);
            }
            else
            {
                String decryptedCredential = string.Empty;
                Belvovan.Core.Logic.ActDirGroupUserSupport.Decrypt(param.CustomCredential, ref decryptedCredential);
                String[] credArray = decryptedCredential.Split(new char[] { '\\' });
                svc = Actions.InitializeAdminService(param.DestionationFarmBelvovanURL.TrimEnd(new char[] { '/' }), 36000000, credArray[0], credArray[1], credArray[2]);
            }

            SiteActions.MovingSiteParameters movesiteparam = new SiteActions.MovingSiteParameters();
            String movingSiteParamXML = "";
            String importParamXML_Local = "";

            try
            {
                // The export name uses the File object type, and a move also gets a backup name
                // built with BackupDays. Task info is then written in every case, on both farms
                // when they differ.
                param.FileName = SiteActions.CreateFileName(SPDeploymentObjectType.File, param.SourceTitle);
                Thread.Sleep(1000);

                if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem)
                {
                    param.BackupFileName = SiteActions.CreateFileName(SPDeploymentObjectType.File, param.SourceTitle, param.BackupDays);
                }
                movingSiteParamXML = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));
                SiteActions.SetTaskInfo(movingSiteParamXML, param.SiteOwnerLogin);

                if (!param.IsDestinationFarmSame)
                {
                    svc.SetSiteActionTaskInfo(movingSiteParamXML, param.ADDestinationUserName);
                }

                if (param.IncludeSecurity == Microsoft.SharePoint.Deployment.SPIncludeSecurity.All)
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        // GetListItemPermissions fills param while running elevated. The remapping
                        // below reads the results from the parameters that ExportObject returns.
                        SiteActions.GetListItemPermissions(param);
                    });
                }

                movesiteparam = new SiteActions().ExportObject(param, param.FileName, param.FileLocation);

                importParamXML_Local = CoreCommon.SerializeObjectToXML(movesiteparam, typeof(SiteActions.MovingSiteParameters));
                processBackupError = SiteActions.SetTaskDetail(importParamXML_Local);
                if (!param.IsDestinationFarmSame)
                {
                    processBackupError = svc.SetSiteActionTaskDetail(importParamXML_Local, true);
                }

                // Only when overwriting with backup enabled: before the import, the destination
                // web is exported as a backup.
                if (param.DestinationOverwrite && param.DestinationBackup)
                {
                    // A serialize-and-deserialize round trip gives an independent copy, so the
                    // fields changed for the backup do not alter param.
                    SiteActions.MovingSiteParameters movingSiteParamDest = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters)), typeof(SiteActions.MovingSiteParameters), false);

                    // Without this, an exported list item is imported as an invalid version
                    if (movingSiteParamDest.IsDestinationRootWeb)
                    {
                        // The export source becomes the destination web itself: typed Site for a
                        // root web and Web otherwise, identified by DestinationSiteGuidListItems,
                        // and exported with all security.
                        movingSiteParamDest.SourceObjectType = SPDeploymentObjectType.Site;
                    }
                    else
                    {
                        movingSiteParamDest.SourceObjectType = SPDeploymentObjectType.Web;
                    }

                    movingSiteParamDest.SourceObjectGuid = movingSiteParamDest.DestinationSiteGuidListItems;
                    movingSiteParamDest.IncludeSecurity = Microsoft.SharePoint.Deployment.SPIncludeSecurity.All;
                    String movingTempParamXML = CoreCommon.SerializeObjectToXML(movingSiteParamDest, typeof(SiteActions.MovingSiteParameters));

                    String copyResultXML_Local = null;
                    if (!param.IsDestinationFarmSame)
                    {
                        // The backup name is the object type, '_', the destination URL with '/'
                        // turned into '_' and illegal characters filtered, then
                        // year.month.day(hour.minute.second).CAB. There is no zero padding and no
                        // separator before the year, and false is passed as OverwriteDestination.
                        copyResultXML_Local = svc.ExportObject(movingTempParamXML, movingSiteParamDest.SourceObjectType + "_" + SiteActions.FilterIllegalCharFromFileName(movingSiteParamDest.DestionationSiteFullURL.Replace("/", "_")) + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB", movingSiteParamDest.DestinationBackupFileLocation, false);
                    }
                    else
                    {
                        SiteActions copyresult = new SiteActions();
                        copyResultXML_Local = copyresult.ExportObject(movingTempParamXML, movingSiteParamDest.SourceObjectType + "_" + SiteActions.FilterIllegalCharFromFileName(movingSiteParamDest.DestionationSiteFullURL.Replace("/", "_")) + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB", movingSiteParamDest.DestinationBackupFileLocation, false);
                    }

                    if (copyResultXML_Local != null)
                    {
                        if (!param.IsDestinationFarmSame)
                        {
                            processBackupDestError = svc.SetSiteActionTaskDetail(copyResultXML_Local, true);
                        }

                        processBackupDestError = SiteActions.SetTaskDetail(copyResultXML_Local);
                    }
                }

                String createSiteParamXMLNew = "";
                SiteActions importObject = new SiteActions();
                if (!param.IsDestinationFarmSame)
                {
                    // The ListItemGuidXref of the import result supplies the source-to-destination
                    // item map, built the same way as in CopyMoveList.
                    createSiteParamXMLNew = svc.ImportSite(importParamXML_Local);
                }
                else
                {
                    createSiteParamXMLNew = importObject.ImportSite(importParamXML_Local);
                }
                Dictionary<Guid, Guid> itemXref = new Dictionary<Guid, Guid>();
                SiteActions.MovingSiteParameters returnedObj = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(createSiteParamXMLNew, typeof(SiteActions.MovingSiteParameters), false);
                if (returnedObj.ListItemGuidXref.Count > 0)
                {
                    foreach (KeyValuePair<Guid, Guid> K in returnedObj.ListItemGuidXref) { itemXref.Add(K.Key, K.Value); }
                }
                if (createSiteParamXMLNew != null)
                {
                    if (!param.IsDestinationFarmSame)
                    {
                        processImportError = svc.SetSiteActionTaskDetail(createSiteParamXMLNew, true);
                    }
                    processImportError = SiteActions.SetTaskDetail(createSiteParamXMLNew);
                }

                if (param.IncludeSecurity == Microsoft.SharePoint.Deployment.SPIncludeSecurity.All)
                {
                    // Waits two seconds, then remaps item and folder permission names as
                    // CopyMoveList does, before copying the list security.
                    Thread.Sleep(2000);
                    if (movesiteparam.ListItemPerm != null && movesiteparam.ListItemPerm.ListItemPerms != null)
                    {
                        foreach (SiteActions.ListItemPermissions X in movesiteparam.ListItemPerm.ListItemPerms)
                        {
                            if (itemXref.ContainsKey(new Guid(X.ListItemName)))
                            {
                                X.DestListItemName = (itemXref[new Guid(X.ListItemName)]).ToString();
                            }
                        }
                    }

                    if (movesiteparam.ListFolderPerm != null && movesiteparam.ListFolderPerm.ListFolderPerms != null)
                    {
                        foreach (SiteActions.ListItemPermissions X in movesiteparam.ListFolderPerm.ListFolderPerms)
                        {
                            if (itemXref.ContainsKey(new Guid(X.ListItemName)))
                            {
                                X.DestListItemName = (itemXref[new Guid(X.ListItemName)]).ToString();
                            }
                        }
                    }

                    String listSecurityParamXML = CoreCommon.SerializeObjectToXML(movesiteparam, typeof(SiteActions.MovingSiteParameters));

                    String listSecurityResultXML = null;
                    if (!param.IsDestinationFarmSame)
                    {
                        listSecurityResultXML = svc.CopyListSecurity(listSecurityParamXML);
                    }
                    else
                    {
                        listSecurityResultXML = importObject.CopyListSecurity(listSecurityParamXML);
                    }

                    if (listSecurityResultXML != null)
                    {
                        if (!param.IsDestinationFarmSame)
                        {
                            svc.SetSiteActionTaskDetail(listSecurityResultXML, true);
                        }

                        SiteActions.SetTaskDetail(listSecurityResultXML);
                    }
                }

                #region Applying metadata defaluts
                try
                {
                    // Metadata is read for the selected ListItems. A failure here is traced with
                    // id 1053, and the remapping and update still run with whatever param.Metadata
                    // holds.
                    param.Metadata = SiteActions.GetMetadata(param.ListItems, param.SourceSiteURL, param.SourceWebURL, param.SourceTitle, param.CopyDocumentID);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1053);
                }
                try
                {
                    // Each metadata ItemId found in the map is replaced by its destination id
                    // before the update. Errors are traced with id 1054 and do not fail the copy.
                    foreach (SiteActions.xcMetadata Data in param.Metadata)
                    {
                        if (itemXref.ContainsKey(Data.ItemId))
                        {
                            Guid newID = itemXref[Data.ItemId];
                            Data.ItemId = newID;
                        }
                    }

                    String metadataParamXML = CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));
                    if (!param.IsDestinationFarmSame)
                    {
                        svc.UpdateListItemMetaData(metadataParamXML);
                    }
                    else
                    {
                        importObject.UpdateListItemMetaData(metadataParamXML);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1054);
                }
                #endregion

                importObject.sourceTargetListItemPairs.Clear();

                String sourceBackupResultXML = null;
                // For a move with BackupBeforeDelete set and BackupDays of 0, the source web is
                // backed up next, but only when export, destination backup and import reported no
                // errors.
                if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem && param.BackupBeforeDelete && param.BackupDays == 0)
                {
                    if (!(processBackupError || processBackupDestError || processImportError))
                    {
                        SiteActions.MovingSiteParameters sourceMovingSiteParameter = (SiteActions.MovingSiteParameters)Common.DeserializeXMLToObject(CoreCommon.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters)), typeof(SiteActions.MovingSiteParameters), false);

                        // Without this, an exported list item is imported as an invalid version
                        if (sourceMovingSiteParameter.IsSourceRootWeb)
                        {
                            // Mirrors the destination backup: a root web is typed Site and any
                            // other web Web, identified by SourceSiteGuidListItems, with full
                            // security. The file is "Site_", the filtered source URL, '_', and the
                            // same timestamp, exported to BackupFileLocation with
                            // OverwriteDestination true.
                            sourceMovingSiteParameter.SourceObjectType = SPDeploymentObjectType.Site;
                        }
                        else
                        {
                            sourceMovingSiteParameter.SourceObjectType = SPDeploymentObjectType.Web;
                        }

                        sourceMovingSiteParameter.SourceObjectGuid = sourceMovingSiteParameter.SourceSiteGuidListItems;
                        sourceMovingSiteParameter.IncludeSecurity = Microsoft.SharePoint.Deployment.SPIncludeSecurity.All;
                        String sourceMovingSiteParameterXML = CoreCommon.SerializeObjectToXML(sourceMovingSiteParameter, typeof(SiteActions.MovingSiteParameters));

                        if (!param.IsDestinationFarmSame)
                        {
                            sourceBackupResultXML = svc.ExportObject(sourceMovingSiteParameterXML, "Site_" + SiteActions.FilterIllegalCharFromFileName(sourceMovingSiteParameter.SourceSiteURL.Replace("/", "_")) + "_" + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB", sourceMovingSiteParameter.BackupFileLocation, true);
                        }
                        else
                        {
                            sourceBackupResultXML = new SiteActions().ExportObject(sourceMovingSiteParameterXML, "Site_" + SiteActions.FilterIllegalCharFromFileName(sourceMovingSiteParameter.SourceSiteURL.Replace("/", "_")) + "_" + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB", sourceMovingSiteParameter.BackupFileLocation, true);
                        }

                        if (sourceBackupResultXML != null)
                        {
                            if (!param.IsDestinationFarmSame)
                            {
                                processImportListSecurityError = svc.SetSiteActionTaskDetail(sourceBackupResultXML, true);
                            }
                            // The source backup's task-detail result is kept in
                            // processImportListSecurityError, so an error in the source backup
                            // also yields ProcessCompletedWithSomeErrors.
                            processImportListSecurityError = SiteActions.SetTaskDetail(sourceBackupResultXML);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1055);
                // Any exception returns its text directly; unlike CopyMoveSite and CopyMoveList,
                // no destination delete is attempted.
                return CoreCommon.GetExceptionString(ex);
            }
            finally
            {
                try
                {
                    // Cleanup always passes true as the compress flag, whatever param.Compress
                    // holds.
                    SiteActions.DeleteExportFiles(param.FileLocation.TrimEnd(new char[] { '/', '\\' }) + "\\" + param.FileName, true);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch, 1056);
                }
            }

            String returnValue = "";
            // Empty on success, and ProcessCompletedWithSomeErrors when any of the four step flags
            // is set.
            if (!(processBackupError || processBackupDestError || processImportError || processImportListSecurityError))
            {
                return returnValue;
            }
            else
            {
                returnValue = xcAdminResources.ProcessCompletedWithSomeErrors;
            }
            return returnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void SetSiteActionTaskInfo(string xmlObject, string userName)
        {
            // Remote endpoint for the source farm's task info write. After the header check, the
            // XML and the user name go to SiteActions.SetTaskInfo unchanged.
            CheckSecurity(xcSoapHead);
            SiteActions.SetTaskInfo(xmlObject, userName);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool SetSiteActionTaskDetail(string xmlObject, bool isDestination)
        {
            CheckSecurity(xcSoapHead);
            // Returns SetTaskDetail's result, which is true when the detail reports an error.
            // Source farms call it with isDestination true and fold the result into their error
            // flags.
            return SiteActions.SetTaskDetail(xmlObject, isDestination);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string GetDestinationGuid(string destinationUrl, String type)
        {
            CheckSecurity(xcSoapHead);
            // After the header check, passes the destination URL and the type string to
            // SiteActions.GetDestinationGuid and returns its string.
            return SiteActions.GetDestinationGuid(destinationUrl, type);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string ExportObject(string xmlObject, string fileName, string fileLocation, bool OverwriteDestination)
        {
            CheckSecurity(xcSoapHead);
            // Remote export entry point: a new SiteActions runs the export with the caller's file
            // name, location and OverwriteDestination flag. CopyMoveListItem calls it for
            // destination and source backups on another farm.
            return new SiteActions().ExportObject(xmlObject, fileName, fileLocation, OverwriteDestination);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string ImportSite(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Import step for the source farm's copy methods. It returns the parameters whose
            // ListItemGuidXref the caller turns into its item map.
            return new SiteActions().ImportSite(xmlObject);
        }


        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CreateSite(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Create step of CopyMoveSite on another farm; when it returns null, the caller writes
            // no task detail for it.
            return SiteActions.CreateSite(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void UpdateListItemMetaData(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Receives parameters whose Metadata ItemIds the caller has already remapped to
            // destination ids.
            new SiteActions().UpdateListItemMetaData(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CopyListSecurity(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Receives permissions whose DestListItemName the caller has already filled from its
            // item map.
            return new SiteActions().CopyListSecurity(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public List<string> MigrateListWorkflowAssociations(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // The List<string> result travels in SOAP as an array, so callers receive the workflow
            // errors as a String[].
            return WorkflowAssociationMigration.MigrateListWorkflowAssociations(CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(xmlObject));
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public List<string> MigrateSiteWorkflowAssociations(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            return WorkflowAssociationMigration.MigrateSiteWorkflowAssociations(CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(xmlObject));
        }
        
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DeleteDestinationSite(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Called for the overwrite delete and the rollback delete of site copies; the returned
            // XML may replace the caller's parameters.
            return SiteActions.DeleteDestinationSite(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DeleteSourceSite(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            return SiteActions.DeleteSourceSite(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DeleteDestinationList(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Called for the overwrite delete and the rollback delete of list copies on the
            // destination farm.
            return SiteActions.DeleteDestinationList(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DeleteSourceList(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            return SiteActions.DeleteSourceList(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DestinationSubSitePermSettings(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            return SiteActions.DestinationSubSitePermSettings(xmlObject);
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string DestinationNavigationSettings(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            return SiteActions.DestinationNavigationSettings(xmlObject);
        }
        #region Archive

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool MoveList(string xmlObject)
        {
            CheckSecurity(xcSoapHead);
            // Runs SiteActions.MoveList after the header check and returns its boolean unchanged.
            return new SiteActions().MoveList(xmlObject);
        }
        #endregion

        /// <summary>
        /// Adds the destination farm service user to the destination list during copy operations.
        /// </summary>
        /// <param name="DestionationSiteFullURL"></param>
        /// <param name="ListName"></param>
        /// <param name="ADDestinationUserName"></param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void ListItemCreatedByUpdate(string DestionationSiteFullURL, string ListName, string ADDestinationUserName)
        {
            CheckSecurity(xcSoapHead);
            // After the header check, passes the destination site URL, the list name and the
            // destination user to SiteActions.ListItemCreatedByUpdate.
            SiteActions.ListItemCreatedByUpdate(DestionationSiteFullURL, ListName, ADDestinationUserName);
        }
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string ValidateTempLocation(string user, string location)
        {
            CheckSecurity(xcSoapHead);
            string belvovanadmin = "";
            try
            {

                // Checks that both the current web application's pool account, lowercased, and the
                // given user can use the location, passing true to each check. Success returns an
                // empty string. Any failure, including a missing SPContext, returns a message
                // naming both accounts along with the exception.
                belvovanadmin = SPContext.Current.Site.WebApplication.ApplicationPool.Username.ToLower();
                CPCopyMove.ValidateSecurityCopyLocation(belvovanadmin, location, true);
                CPCopyMove.ValidateSecurityCopyLocation(user, location, true);
            }
            catch (Exception ex)
            {
                return "Temp location does not permission for user :" + belvovanadmin + "," + user + "- Error:" + ex.ToString();
            }
            return "";
        }
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool IsClaimsEnabled(string url)
        {
            return VersionCompatible.IsClaimsEnabled(url);
        }

        //listCreation/Deletion/ListItemDeletion/Insertion policy is to be honored during copy process
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool ValidateCPPolicy(string policyUser, int ruleId, string policyRuleValue, Guid siteId, Guid webId, Guid listId)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "(ValidateCPPolicy) Method Started: Begin ValidateCPPolicy Method.", CPCopyMove.SiteActionsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(ValidateCPPolicy) SPAccessC.GetUserName(): {0}", SPAccessC.GetUserName()), CPCopyMove.SiteActionsSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("(ValidateCPPolicy) Validate CP Policy using following parameters. policyUser: {0}; ruleId: {1}; policyRuleValue: {2}; DestinationSiteId: {3}; WebId: {4}; listId: {5}", policyUser, ruleId, policyRuleValue, siteId, webId, listId), CPCopyMove.SiteActionsSwitch);

            CheckSecurity(xcSoapHead);

            // The rule id is cast to PolicyRules. List creation checks the template id parsed from
            // policyRuleValue, list deletion also passes listId, and every other rule returns
            // false. Convert.ToInt32 turns a null value into 0 and throws FormatException on text
            // such as "abc".
            switch ((PolicyRules)ruleId)
            {
                case PolicyRules.InhibitListCreation:
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "(ValidateCPPolicy) Method Finished: End ValidateCPPolicy Method.", CPCopyMove.SiteActionsSwitch);
                    return PolicyActions.CPPolicyEventReceiverListAdding(policyUser, siteId, webId, Convert.ToInt32(policyRuleValue));
                case PolicyRules.InhibitListDeletion:
                    return PolicyActions.CPPolicyEventReceiverListDeleting(policyUser, siteId, webId, listId, Convert.ToInt32(policyRuleValue));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adding document.
        /// </summary>
        /// <param name="user">User login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">parent web id</param>
        /// <param name="listId">parent list id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemAdding(string user, Guid siteId, Guid webId, Guid listId, string fileAttribute)
        {
            // Pattern shared by the receiver checks below: the result is a local assigned inside
            // the elevated delegate. The method therefore relies on RunWithElevatedPrivileges
            // running the delegate before it returns; if the delegate never runs, the result stays
            // false.
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // The user, the site, web and list ids, and the fileAttribute string go to
                // PolicyActions unchanged.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemAdding(user, siteId, webId, listId, fileAttribute);
            });

            return rtnValue;
        }

        /// <summary>
        /// Added item
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">added item id</param>
        /// <param name="objType">object type: item/file/folder/list</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemAdded(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // objType follows the item, file, folder and list kinds named in the summary and
                // is passed on as an int without checks.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemAdded(user, siteId, webId, listId, listItemId, objType);
            });

            return rtnValue;
        }

        /// <summary>
        /// updating item
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">updating item id</param>
        /// <param name="objType">object type: item/file/folder/list</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemUpdating(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Same elevated pass-through for the updating event, with the item id and the
                // object kind.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemUpdating(user, siteId, webId, listId, listItemId, objType);
            });

            return rtnValue;
        }

        /// <summary>
        /// Updated item
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">updated item id</param>
        /// <param name="objType">object type: item/file/folder/list</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemUpdated(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Same elevated pass-through for the updated event, after the item has changed.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemUpdated(user, siteId, webId, listId, listItemId, objType);
            });

            return rtnValue;
        }

        /// <summary>
        /// Deleting item
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="itemId">deleting item id</param>
        /// <param name="objType">object type: item/file/folder/list</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemDeleting(string user, Guid siteId, Guid webId, Guid listId, Guid itemId, int objType)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Same elevated pass-through for the deleting event, keyed by itemId.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemDeleting(user, siteId, webId, listId, itemId, objType);
            });

            return rtnValue;
        }

        /// <summary>
        /// Adding item attachment adding
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">item id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemAttachmentAdding(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Elevated check before an attachment is added to the item.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemAttachmentAdding(user, siteId, webId, listId, listItemId);
            });

            return rtnValue;
        }

        /// <summary>
        /// Added item attachment added
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">item id</param>
        /// <param name="attchUrl">attached file</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemAttachmentAdded(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, string attchUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Elevated pass-through after an attachment is added, with its URL.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemAttachmentAdded(user, siteId, webId, listId, listItemId, attchUrl);
            });

            return rtnValue;
        }

        /// <summary>
        /// Deleting item attachment
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">parent list id</param>
        /// <param name="listItemId">item id</param>
        /// <param name="attchUrl">attached file which will be deleted</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverItemAttachmentDeleting(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, string attchUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Elevated check before the attachment at attchUrl is deleted.
                rtnValue = PolicyActions.CPPolicyEventReceiverItemAttachmentDeleting(user, siteId, webId, listId, listItemId, attchUrl);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void PolicyListEventReceiverListAdded(Guid siteId, Guid webId, Guid listId)
        {
            CheckSecurity(xcSoapHead);
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Opens the site and the web by id inside using blocks, so both are disposed even
                // when registration fails, all running elevated.
                using (SPSite site = new SPSite(siteId))
                {
                    using (SPWeb web = site.OpenWeb(webId))
                    {
                        // Registers eight item-level events, covering add, delete, attachment and
                        // update, on the list, each bound to the same receiver class in the
                        // xcCPPolicy assembly. web.Lists[listId] is looked up again for each type.
                        List<SPEventReceiverType> ril = new List<SPEventReceiverType>() {
                            SPEventReceiverType.ItemAdding,
                            SPEventReceiverType.ItemAdded,
                            SPEventReceiverType.ItemDeleting,
                            SPEventReceiverType.ItemAttachmentAdding,
                            SPEventReceiverType.ItemAttachmentAdded,
                            SPEventReceiverType.ItemAttachmentDeleting,
                            SPEventReceiverType.ItemUpdating,
                            SPEventReceiverType.ItemUpdated
                        };

                        foreach (SPEventReceiverType type in ril)
                            web.Lists[listId].EventReceivers.Add(
                                type,
                                "xcCPPolicy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f6ebd95f5aa3a9ee",
                                "xcCPPolicy.ControlPointPolicyItemEventReceiver");
                    }
                }
            });
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void PolicyListEventReceiverItemDeletionListAdded(Guid siteId, Guid webId, Guid listId)
        {
            CheckSecurity(xcSoapHead);
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(siteId))
                {
                    using (SPWeb web = site.OpenWeb(webId))
                    {
                        // Registers only the two deleting events, so the list gets just the
                        // deletion checks.
                        List<SPEventReceiverType> ril = new List<SPEventReceiverType>() {
                            SPEventReceiverType.ItemDeleting,
                            SPEventReceiverType.ItemAttachmentDeleting
                        };
                        foreach (SPEventReceiverType type in ril)
                            web.Lists[listId].EventReceivers.Add(
                                type,
                                "xcCPPolicy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f6ebd95f5aa3a9ee",
                                "xcCPPolicy.ControlPointPolicyItemEventReceiver");
                    }
                }
            });
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void PolicyListEventReceiverContentInsertionListAdded(Guid siteId, Guid webId, Guid listId)
        {
            CheckSecurity(xcSoapHead);
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = new SPSite(siteId))
                {
                    using (SPWeb web = site.OpenWeb(webId))
                    {
                        // Registers only the three after-events: item added, attachment added and
                        // item updated.
                        List<SPEventReceiverType> ril = new List<SPEventReceiverType>() {
                            SPEventReceiverType.ItemAdded,
                            SPEventReceiverType.ItemAttachmentAdded,
                            SPEventReceiverType.ItemUpdated
                        };
                        foreach (SPEventReceiverType type in ril)
                            web.Lists[listId].EventReceivers.Add(
                                type,
                                "xcCPPolicy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f6ebd95f5aa3a9ee",
                                "xcCPPolicy.ControlPointPolicyItemEventReceiver");
                    }
                }
            });
        }
        #region Site policy
        /// <summary>
        /// Adding web
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="parentWebId">parent web id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverWebAdding(string user, Guid siteId, Guid parentWebId)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Elevated pass-through for creating a web under parentWebId.
                rtnValue = PolicyActions.CPPolicyEventReceiverWebAdding(user, siteId, parentWebId);
            });

            return rtnValue;
        }

        /// <summary>
        /// Deleting web
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverWebDeleting(string user, Guid siteId, Guid webId)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                rtnValue = PolicyActions.CPPolicyEventReceiverWebDeleting(user, siteId, webId);
            });

            return rtnValue;
        }

        /// <summary>
        /// Provisioned web
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="parentWebId">parent web id</param>
        /// <param name="currentWebId">provisioned web id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public string CPPolicyEventReceiverWebProvisioned(string user, Guid siteId, Guid parentWebId, Guid currentWebId)
        {
            CheckSecurity(xcSoapHead);
            string rtnValue = "";

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Unlike the boolean checks around it, this method checks the header and returns
                // the string from PolicyActions; the result stays empty when the delegate assigns
                // nothing.
                rtnValue = PolicyActions.CPPolicyEventReceiverWebProvisioned(user, siteId, parentWebId, currentWebId);
            });

            return rtnValue;
        }

        /// <summary>
        /// Adding list
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listTemplateId">list template id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverListAdding(string user, Guid siteId, Guid webId, int listTemplateId)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // listTemplateId is passed as an int. ValidateCPPolicy reaches the same
                // PolicyActions check during copy operations.
                rtnValue = PolicyActions.CPPolicyEventReceiverListAdding(user, siteId, webId, listTemplateId);
            });

            return rtnValue;
        }

        /// <summary>
        /// Added list
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">list id</param>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public void CPPolicyEventReceiverListAdded(String user, Guid siteId, Guid webId, Guid listId)
        {
            CheckSecurity(xcSoapHead);
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Returns nothing; the header is checked before the elevated call.
                PolicyActions.CPPolicyEventReceiverListAdded(user, siteId, webId, listId);
            });
        }

        /// <summary>
        /// Deleting list
        /// </summary>
        /// <param name="user">login name</param>
        /// <param name="siteId">site id</param>
        /// <param name="webId">web id</param>
        /// <param name="listId">list id</param>
        /// <param name="listTemplateId">list template id</param>
        /// <returns></returns>
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyEventReceiverListDeleting(string user, Guid siteId, Guid webId, Guid listId, int listTemplateId)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // ValidateCPPolicy's InhibitListDeletion branch calls the same PolicyActions
                // method.
                rtnValue = PolicyActions.CPPolicyEventReceiverListDeleting(user, siteId, webId, listId, listTemplateId);
            });

            return rtnValue;
        }

        #region Security policy
        #region Role policy
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyRoleAssignmentAddingEventReceiver(string userloginname, Guid siteId, Guid webid, string listUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Each security receiver calls PolicyActions.CPPolicySecurityEventReceiver with
                // its own PolicyRules value. Role assignment and inheritance methods pass listUrl;
                // the definition and group methods pass an empty string.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, listUrl, PolicyRules.InhibitRoleAssignmentAdding);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyRoleAssignmentDeletingEventReceiver(string userloginname, Guid siteId, Guid webid, string listUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitRoleAssignmentDeleting, scoped by listUrl.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, listUrl, PolicyRules.InhibitRoleAssignmentDeleting);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyRoleDefinitionAddingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitRoleDefinitionAdding, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitRoleDefinitionAdding);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyRoleDefinitionDeletingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitRoleDefinitionDeleting, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitRoleDefinitionDeleting);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyRoleDefinitionUpdatingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitRoleDefinitionUpdating, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitRoleDefinitionUpdating);
            });

            return rtnValue;
        }
        #endregion
        #region Inheritance policy
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyInheritanceBreakingEventReceiver(string userloginname, Guid siteId, Guid webid, string listUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitInheritanceBreaking, scoped by listUrl.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, listUrl, PolicyRules.InhibitInheritanceBreaking);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyInheritanceResettingEventReceiver(string userloginname, Guid siteId, Guid webid, string listUrl)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitInheritanceResetting, scoped by listUrl.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, listUrl, PolicyRules.InhibitInheritanceResetting);
            });

            return rtnValue;
        }
        #endregion
        #region Group policy
        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyGroupAddingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitGroupAdding, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitGroupAdding);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyGroupDeletingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitGroupDeleting, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitGroupDeleting);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyGroupUpdatingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitGroupUpdating, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitGroupUpdating);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyGroupUserAddingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitGroupUserAdding, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitGroupUserAdding);
            });

            return rtnValue;
        }

        [WebMethod, SoapHeader("xcSoapHead"), TraceExtension]
        public bool CPPolicyGroupUserDeletingEventReceiver(string userloginname, Guid siteId, Guid webid)
        {
            bool rtnValue = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // Rule InhibitGroupUserDeleting, with no list scope.
                rtnValue = PolicyActions.CPPolicySecurityEventReceiver(userloginname, siteId, webid, string.Empty, PolicyRules.InhibitGroupUserDeleting);
            });

            return rtnValue;
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Serializable data carrier with only public fields, so XML serialization maps each field
        /// to an element; it contains no logic.
        /// </summary>
        [Serializable]
        public class xcJobData
        {
            public string sEmailFrom;
            public string smtpName;
            public string sCompleteFileName;
            public string sStatus;
            public string sUser;
            /// <summary>
            /// XML serialization writes a byte array as base64 text.
            /// </summary>
            public byte[] bytes;
            public int nScheduledJobId;
            public string sFarmGuid;
            public string sJobType;
            public string sJobCode;
            public string sScheduleJobText;
            public string sParmXml;
            public bool Recurring;
            public string sJobScopeXml;
            /// <summary>
            /// DateTime fields are value types, so unset ones serialize as DateTime.MinValue
            /// instead of being left out.
            /// </summary>
            public DateTime dtSchedStart;
            public DateTime dtSchedEnd;
            public DateTime dtNextRun;
            public bool Active;
            public int nUserId;
            public int nInterval;
            public string sIntervalType;
            public string sJobName;
            public bool bIncludeStamp;
            public bool bUseListVersioning;
            public string sScheduleStatus;
            public string sOutputFileName;
            public string sReportFormat;
            public string sEmailTo;
            public string sEmailSubjectLine;
            public string sEmailMessageText;
            public DateTime dtLastGoodRun;
        }
    }
}
