/*
 * Starts and tracks background jobs for the admin tabs and reports their progress to the view.
 * RunGeneric assigns a fresh task id and sends the job down a multi-farm or a single-farm path.
 * TimerChecks is then called repeatedly to poll status until it returns true. For multi-farm jobs
 * a list of per-farm operations is kept in xcCache under "ACTIONJOBCACHEKEY" plus the task id, and
 * both TimerChecks and CancelJob read it; when no such list exists the single-task path is used.
 * TaskID and SavedStatus live in the shared Properties bag, so they carry over between calls for
 * the same task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using cpPresenter.IView;
using Belvovan.CommonCore;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using Belvovan.CPCommon;
using System.Security.Principal;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.SPAccessCore;
using cpPresenter.Services;
using System.Diagnostics;
using Belvovan.Core.Logic;
using System.Data.SqlClient;
using System.Data;
using xcAdmin.Services;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.OuterModel.CommonProcessing;

namespace cpPresenter.Presenter
{
    public class xcAdminTabsCtrlr : xcBaseController
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process; setting dtStarted changes the
        /// elapsed time shown for all of them.
        /// </summary>
        private static DateTime _StartedDT = DateTime.Now;
        private IAdminTabsView view;
        public DateTime dtStarted { get { return _StartedDT; } set { _StartedDT = value; } }
        public string TaskID
        {
            get
            {
                // Created on first read, so a task id exists even before any job has run.
                if (!this.Properties.ContainsKey("TaskID")) this.Properties["TaskID"] = Guid.NewGuid().ToString();
                return (string)this.Properties["TaskID"];
            }
            set
            {
                this.Properties["TaskID"] = value;
            }
        }
        public string SavedStatus
        {
            get
            {
                if (!this.Properties.ContainsKey("SavedStatus")) this.Properties["SavedStatus"] = "";
                return (string)this.Properties["SavedStatus"];
            }
            set
            {
                this.Properties["SavedStatus"] = value;
            }
        }

        public string GetNewTaskID()
        {
            // Removing the key makes the TaskID getter mint a new GUID, and the saved status is
            // cleared so no text from the previous task is shown.
            this.Properties.Remove("TaskID");
            this.SavedStatus = "";
            return this.TaskID;
        }

        /// <summary>
        /// Returns true once the task is finished, after finalizing the view; isCancelled is set
        /// only when a finished task ended in cancellation.
        /// </summary>
        public bool TimerChecks(bool showrunResults, out bool isCancelled, Uri RequestUrl)
        {
            string status = null;
            bool isFinished = false;
            var progressMonitor = new ProgressMonitor();
            List<MFOperation> MFOperations;
            isCancelled = false;
            MFOperations = xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + this.TaskID, false) as List<MFOperation>;
            if (MFOperations != null && MFOperations.Count > 0)
            {
                // Impersonate(IntPtr.Zero) drops any impersonation so the status calls run as the
                // process identity; Undo in the finally restores the caller.
                var contextMF = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    try
                    {
                        List<MFOperation> nonfinishedOperation = new List<MFOperation>();
                        // Only operations marked "STARTED" are polled; the same status variable is
                        // passed by ref to each call and keeps the value from the last one.
                        List<MFOperation> watingoperations = MFOperations.Where(oper => oper.Status == "STARTED").ToList();
                        if (watingoperations != null)
                            foreach (var mfItem in watingoperations)
                            {
                                // An operation is taken off the list when GetTaskStatus returns
                                // true or reports "CANCEL".
                                if (xcScheduleProto.GetTaskStatus(ref status, mfItem.FarmId, mfItem.TaskId, mfItem.SiteId) || status == "CANCEL")
                                    nonfinishedOperation.Add(mfItem);
                            }

                        if (nonfinishedOperation.Count > 0)
                        {
                            foreach (var fItem in nonfinishedOperation)
                            {
                                MFOperations.Remove(fItem);
                            }
                            // Once the last operation is removed, the whole job counts as
                            // finished; otherwise the shortened list is written back so later
                            // polls skip the operations already done.
                            if (MFOperations.Count == 0) // All multifarm operations are over
                            {
                                xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + this.TaskID, true);
                                isFinished = true;
                            }
                            else
                            {
                                xcCache.StoreCacheObject(MFOperations, "ACTIONJOBCACHEKEY" + this.TaskID, -1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while polling are only traced; the method goes on and reports
                        // whatever status it has.
                        LoggingUtil.WriteTrace(TraceLevel.Error, "CallProcessJob:" + ex.ToString(), WCFClient.WCFTraceSwitch);
                    }
                    finally
                    {
                        if (contextMF != null)
                            contextMF.Undo();
                    }
                }
                catch
                { }
            }
            else // This is a single farm or single site operation
            {
                // Without a cached operation list the task id alone is polled, and its return
                // value decides completion.
                isFinished = xcScheduleProto.GetTaskStatus(ref status, this.TaskID, progressMonitor, RequestUrl);
            }

            if (status == "CANCEL")
            {
                // The raw "CANCEL" value is replaced by the localized text before display, and the
                // status client for this task is closed.
                status = xcAdminResources.Cancelled;

                xcScheduleProto.CloseClient(this.TaskID);
            }
            // A tick with no new status shows the last saved one instead, so the display does not
            // go blank between updates.
            if (!string.IsNullOrEmpty(status))
            {
                this.view.SetStatus(status, DateTime.Now - dtStarted);
                this.SavedStatus = status;
            }
            else if (!string.IsNullOrEmpty(this.SavedStatus))
            {
                this.view.SetStatus(this.SavedStatus, DateTime.Now - dtStarted);
            }

            if (isFinished)
            {
                // The saved status is cleared so the next task starts clean.
                this.SavedStatus = "";
                this.view.FinalizeTask(showrunResults, status);
                // Progress data is removed only for tasks that were not cancelled; cancelled tasks
                // report through isCancelled instead.
                if (status != xcAdminResources.Cancelled)
                    progressMonitor.RemoveStatus(this.TaskID);
                else
                    isCancelled = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels the current task in the progress monitor first, then asks each farm to stop the
        /// operations still running for this task.
        /// </summary>
        public void CancelJob()
        {
            var pMon = new ProgressMonitor();
            pMon.Cancel(this.TaskID);

            // This is a multi farm job
            var operations = xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + this.TaskID, false) as List<MFOperation>;
            if (operations != null)
            {
                // Only operations of this task that are "STARTED" or have an empty status are
                // cancelled; finished ones are left alone.
                List<MFOperation> startedOperations = operations.Where(oper => oper.TaskId == this.TaskID && (oper.Status == "STARTED" || oper.Status == string.Empty)).ToList();
                if (startedOperations != null && startedOperations.Count > 0)
                {
                    var contextMF = WindowsIdentity.Impersonate(IntPtr.Zero);
                    try
                    {
                        try
                        {
                            xcSecurity.RunWithElevatedPrivileges(() =>
                            {
                                foreach (var operation in startedOperations)
                                {
                                    // One client per operation's farm; throwExceptions is turned
                                    // off, and the outer empty catch also swallows failures, so
                                    // one unreachable farm does not stop the loop or the cleanup.
                                    WCFClient proxy = Common.GetWCFClient(operation.FarmId, "Scheduling", false, "", CoreCommon.GetOperationTimeOut());
                                    proxy.throwExceptions = false;
                                    proxy.UseServiceClient<IScheduling>(client =>
                                                {
                                                    client.CancelTask(string.Empty, operation.TaskId);
                                                });
                                }
                            });
                        }
                        finally
                        {
                            if (contextMF != null)
                                contextMF.Undo();
                        }
                    }
                    catch
                    { }
                    // The cached list is read again with the flag set to true whether or not the
                    // cancel calls succeeded.
                    xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + this.TaskID, true);
                }
            }
            else
            {
                // With no multi-farm list, only the client object model mode needs an extra cancel
                // status update.
                if (SPAccessC.isClientOM)
                    SPACompatible.UpdateCancelStatus();
            }
        }

        // Constructor
        public xcAdminTabsCtrlr(IAdminTabsView aview)
            : base(aview)
        {
            this.view = aview;
            // Records the logged-in user as soon as the controller is built, before any job is
            // started.
            xcScheduleProto.StoreLoggedInUser();
        }

        /// <summary>
        /// Returns false for an empty job type, for any exception, or when NOMF blocks a multi-farm
        /// run, in which case isNoMF is true.
        /// </summary>
        public bool RunGeneric(xcJobDataContract job, bool NOMF, out bool isNoMF)
        {
            isNoMF = false;
            try
            {
                // A new task id is taken even when the job is then rejected for an empty type.
                string taskId = this.GetNewTaskID();
                if (!string.IsNullOrEmpty(job.sJobType))
                {
                    job.TaskID = taskId;
                    var progressMonitor = new ProgressMonitor();
                    progressMonitor.SetStatus(taskId, xcAdminResources.Processing1);
                    List<PTTreeNode> nodes = SelectionCommonA.DeserializeSelection(job.sJobScopeXml);
                    bool isMultifarmOperation = SPAccessC.IsMultiFarmOperation(nodes);
                    // The && binds first, so this reads as multi-farm, or client object model with
                    // a sandbox job.
                    if (isMultifarmOperation || SPAccessC.isClientOM && job.IsSandboxJob)
                    {
                        if (NOMF)
                        {
                            // With NOMF set, a run is refused unless it is a single-farm sandbox
                            // job under the client object model; e.g. isClientOM true, sandbox
                            // true, single farm still proceeds to CallProcessJobMF.
                            if (!SPAccessC.isClientOM || (SPAccessC.isClientOM && isMultifarmOperation))
                            {
                                isNoMF = true;
                                return false;
                            }
                        }
                        xcScheduleProto.CallProcessJobMF(job, true, nodes);
                    }
                    else
                    {
                        xcScheduleProto.CallProcessJob(job, true);
                    }
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

    }
}
