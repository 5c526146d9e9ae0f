/*
 * Starts admin jobs, polls their progress and cancels them for a view. Per-task state (start time,
 * task id, last shown status) lives in the view's property dictionary rather than in fields.
 * RunGeneric makes a fresh task id, may attach to a farm discovery that is already running, and
 * then sends the job to single-farm or multi-farm processing. TimerChecks is then called
 * repeatedly: it reads the operation list cached under "ACTIONJOBCACHEKEY" plus TaskID, or else
 * asks the schedule for the task status, then updates the view and finalizes once the task is
 * done. CancelJob raises the cancel flag, signals each started farm operation and marks the status
 * Cancelling, which TimerChecks keeps showing until the task finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Belvovan.SPAccessAdmin;
using System.Security.Principal;
using Belvovan.AdminBridge.Logic.CommonProcessing;

using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.SPObjects;

using Microsoft.Win32;
using cpPresenter.Services;
using xcAdmin.Services;
using Belvovan.CPCommon;
using System.Data;
using Belvovan.Core.Logic;
using System.Linq;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using System.Web;

namespace cpPresenter.Presenter
{
  public class xcAdminActionsCtrlr : xcBaseController
  {
    IAdminActionsView view;
    
    public xcAdminActionsCtrlr(IAdminActionsView aview) : base(aview)
    {
      view = aview;

      // Runs on every construction, before any job method can be called.
      xcScheduleProto.StoreLoggedInUser();
    }

    /// <summary>
    /// Set to the current time on first read when absent, so the elapsed time passed to SetStatus
    /// counts from that first read unless it is assigned explicitly.
    /// </summary>
    public DateTime dtStarted
    {
      get
      {
        if (!Properties.ContainsKey("dtStarted"))
        {
          Properties["dtStarted"] = DateTime.Now;
        }
        return (DateTime)Properties["dtStarted"];
      }
      set
      {
        Properties["dtStarted"] = value;
      }
    }

    /// <summary>
    /// A GUID string made on first read and kept in Properties. It keys both the cached operation
    /// list and the progress monitor entry, so it must stay the same across polls of one task.
    /// </summary>
    public string  TaskID
    {
        get
        {
            if (!Properties.ContainsKey("TaskID"))
            {
                Properties["TaskID"] = Guid.NewGuid().ToString();
            }
            return (string)Properties["TaskID"];
        }

        set
        {
            Properties["TaskID"] = value;
        }
    }
    
     /// <summary>
     /// Last status pushed to the view. An empty string means nothing has been shown yet for the
     /// current task.
     /// </summary>
     public string SavedStatus
    {
        get
        {
            if (!Properties.ContainsKey("SavedStatus"))
            {
                Properties["SavedStatus"] = string.Empty;
            }
            return (string)Properties["SavedStatus"];
        }

        set
        {
            Properties["SavedStatus"] = value;
        }
    }
     
    /// <summary>
    /// Removing the key makes the TaskID getter create a new GUID. Clearing SavedStatus keeps a
    /// Cancelling text left from an earlier task from blocking status updates for the new one.
    /// </summary>
    public string GetNewTaskID()
    {
      Properties.Remove("TaskID");
      SavedStatus = string.Empty;
      return TaskID;
    }

    /// <summary>
    /// Returns true only on the poll that sees the task finish. isCancelled is set only when that
    /// finish carries the Cancelled status.
    /// </summary>
    public bool TimerChecks(bool showrunResults, out bool isCancelled, Uri RequestUrl)
    {
      string WCFstatus = null;
      bool IsTaskFinished = false;

      ProgressMonitor monitor = new ProgressMonitor();
      
      isCancelled = false;

      // Read with the flag false here; the same call with true is made once no operations remain.
      List<MFOperation> task = xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, false) as List<MFOperation>;

      if (task != null && task.Count > 0)
      {
          // Impersonating IntPtr.Zero reverts to the process identity for the status calls, and
          // Undo in the finally block restores the caller.
          WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero);
          try
          {
              try
              {
                  try
                  {
                      List<MFOperation> cancelledOps = new List<MFOperation>();
                      // Only operations in the "STARTED" state are polled; operations in any other
                      // state stay in the list untouched.
                      List<MFOperation> startedOperations = task.Where(oper => oper.Status == "STARTED").ToList();

                      if (startedOperations != null)
                      {
                          foreach (MFOperation operation in startedOperations)
                          {
                              // An operation counts as done when GetTaskStatus returns true or
                              // leaves "CANCEL" in WCFstatus. WCFstatus is shared by every call
                              // through ref, so after the loop it holds what the last call left,
                              // and that value drives the status shown below.
                              if (xcScheduleProto.GetTaskStatus(ref WCFstatus, operation.FarmId, operation.TaskId, operation.SiteId) || WCFstatus == "CANCEL")
                              {
                                  cancelledOps.Add(operation);
                              }
                          }
                      }

                      if (cancelledOps.Count > 0)
                      {
                          foreach (MFOperation mfOp in cancelledOps)
                          {
                              task.Remove(mfOp);
                          }

                      // With every operation removed the task is finished; otherwise the shortened
                      // list is stored back under the same key for the next poll.
                      if (task.Count == 0)
                      {                    
                          xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, true);

                          IsTaskFinished = true;                   
                      }
                      else
                      {
                          xcCache.StoreCacheObject(task, "ACTIONJOBCACHEKEY" + TaskID, -1);
                      }
                      }
                  }
                  catch (Exception ex)
                  {
                      // Logged and not rethrown, so this poll goes on with whatever status was
                      // gathered before the error.
                      Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "CallProcessJob:" + ex.ToString(), WCFClient.WCFTraceSwitch, 1200);
                  }
              }
              finally
              {
                  if (impersonationContext != null)
                  {
                      impersonationContext.Undo();
                  }
              }
          }
          catch
          {
          }
      }
      else
      {
         // Single-task path, where the call's return value is itself the finished flag.
         IsTaskFinished = xcScheduleProto.GetTaskStatus(ref WCFstatus, TaskID, monitor, RequestUrl);
      }
     
      // The raw "CANCEL" status is replaced with the localized Cancelled text before display. The
      // client is closed only outside MVC.
      if (WCFstatus == "CANCEL")
      {
          WCFstatus = xcAdminResources.Cancelled;
          if (!galsaRio.Logic.CoreCommon.isMVC)
          {
              xcScheduleProto.CloseClient(TaskID);
          }
      }
      
      // SavedStatus will contain "cancelling" for a while after the last Status has been set to "cancelled"
      if (!String.IsNullOrEmpty(WCFstatus))
      {
          // Example: after CancelJob, SavedStatus is Cancelling, and a later poll that reports a
          // processing status is not shown. The view keeps showing Cancelling until the poll on
          // which the task is finished.
          if (IsTaskFinished || (SavedStatus != xcAdminResources.Cancel && SavedStatus != xcAdminResources.Cancelling))
          {
              view.SetStatus(WCFstatus, DateTime.Now - dtStarted);
              SavedStatus = WCFstatus;
          }
      }
      else if (!String.IsNullOrEmpty(SavedStatus))
      {
          // With no new status, the saved one is shown again so the elapsed time keeps advancing.
          view.SetStatus(SavedStatus, DateTime.Now - dtStarted);
      }
      
      if (IsTaskFinished)
      {
        // WCFstatus!=xcAdminResources.Cancelled : do not clear status, it will be shown after page refresh
        SavedStatus = string.Empty;

        view.FinalizeTask(showrunResults, WCFstatus);
        if (WCFstatus != xcAdminResources.Cancelled)
        {
            // The progress entry is removed only for tasks that were not cancelled; a cancelled
            // task is reported to the caller through isCancelled instead.
            monitor.RemoveStatus(TaskID);
        }
        else
        {
            isCancelled = true;
        }        
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// Calls that follow see SavedStatus as Cancelling, so TimerChecks holds that text until the
    /// task reports finished.
    /// </summary>
    public void CancelJob()
    {
      ProgressMonitor monitor = new ProgressMonitor();

      // Cancel : sets the cancel flag
      monitor.Cancel(TaskID);
      
      // CancelTask : sends the cancel signal to all farms with tasks in database.
      object cacheObject = xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, false);
      List<MFOperation> task = cacheObject as List<MFOperation>;
      
      if (task != null)
      {
          // Only operations of this controller's TaskID whose status is "STARTED" or empty get a
          // cancel signal.
          List<MFOperation> startedOperations = task.Where(oper => oper.TaskId == TaskID && (oper.Status == "STARTED" || oper.Status == string.Empty)).ToList();
          if (startedOperations != null && startedOperations.Count > 0)
          {
              WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero);
              try
              {
                  try
                  {
                      xcSecurity.RunWithElevatedPrivileges
                     (() =>
                     {
                         foreach (MFOperation operation in startedOperations)
                         {
                             // Each operation gets its own Scheduling client for its farm, with
                             // the operation timeout and throwExceptions turned off before
                             // CancelTask is called.
                             WCFClient client = galsaRio.Logic.Common.GetWCFClient(operation.FarmId, "Scheduling", false, string.Empty, galsaRio.Logic.CoreCommon.GetOperationTimeOut());
                             client.throwExceptions = false;
                             client.UseServiceClient<IScheduling>((client1) =>
                             {
                                 client1.CancelTask(string.Empty, operation.TaskId); ;
                             });
                         }
                     });
                  }
                  finally
                  {
                      if (impersonationContext != null)
                      {
                          impersonationContext.Undo();
                      }
                  }
              }
              catch { }
              // Runs after the cancel attempts whatever their outcome, because any exception from
              // them is caught just above.
              xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + TaskID, true);
          }
      }
      else
      {
          // With no cached operation list, the cancel status is updated through SPACompatible, and
          // only under the client object model.
          if (SPAccessC.isClientOM)
          {
              SPACompatible.UpdateCancelStatus();
          }
      }

      view.SetStatus(xcAdminResources.Cancelling);
      SavedStatus = xcAdminResources.Cancelling;
    }

    /// <summary>
    /// Returns true once the job is dispatched. It returns false when a full discovery is already
    /// running, when the job has no type, when the job is deferred because NOMF is set (with isNoMF
    /// then true), or after an exception, whose text is shown and finalized on the view.
    /// </summary>
    public bool RunGeneric(xcJobDataContract job, bool NOMF, out bool isNoMF)
    {
      isNoMF = false;
      try
      {
        // A fresh task id is taken first, so the cache key and monitor entry for this run start
        // empty.
        string taskid = GetNewTaskID();
        List<PTTreeNode> nodes = null;

        if (job != null && !String.IsNullOrEmpty(job.sJobType))
        {
          nodes = SelectionCommonA.DeserializeSelection(job.sJobScopeXml);
        }

        if (job.sJobCode == "Discovery")
        {
          // This local shadows the dtStarted property. DateTime.MinValue means no full discovery
          // is running.
          DateTime dtStarted = DiscoveryOperation.isDiscoveryRunning();
          if (dtStarted != DateTime.MinValue)
          {      
              view.SetStatus(xcAdminResources.TASK_FullDiscoveryRuns);
              view.FinalizeTask(false, xcAdminResources.TASK_FullDiscoveryRuns);

              return false;
          }

          // For an empty selection or a farm-level one, an already started discovery task is
          // adopted by taking its id. Later polls then follow that task instead of starting
          // another one.
          if (nodes == null || nodes.Count == 0 || nodes[0].type == "FARM")
          {
              string farmTaskID = DiscoveryOperation.GetDiscoveryTaskID();

              // get recently started discovery operation running currently
              if (!String.IsNullOrEmpty(farmTaskID))
              {                  
                  TaskID = farmTaskID;

                  taskid = TaskID;
                  string WCFstatus = "";
                  ProgressMonitor monitor = new ProgressMonitor();

                  Uri RequestUrl = null;
                  // The request URL comes from HttpContext when a request exists. Without one, the
                  // status is read by farm id with an empty site GUID.
                  if (HttpContext.Current != null && HttpContext.Current.Request != null)
                  {
                      RequestUrl = HttpContext.Current.Request.Url;
                  }

                  // took control over an existing operation.
                  if (RequestUrl != null)
                  {
                      xcScheduleProto.GetTaskStatus(ref WCFstatus, TaskID, monitor, RequestUrl);
                  }
                  else
                  {
                      xcScheduleProto.GetTaskStatus(ref WCFstatus, SPAccessC.GetFarmId().ToString(), TaskID, Guid.Empty);
                  }

                  if (WCFstatus != "")
                  {
                      // override the status assigned in GetTaskStatus
                      monitor.OverrideStatus(TaskID, xcAdminResources.Processing1);
                  }
              }
          }
        }

        if (!String.IsNullOrEmpty(job.sJobType))
        {
          // The job carries the task id, whether new or adopted, so its progress is tracked under
          // the same key the polls use.
          job.TaskID = taskid;
          ProgressMonitor monitor = new ProgressMonitor();
          monitor.SetStatus(taskid, xcAdminResources.Processing1);

          bool IsMultiFarm = SPAccessC.IsMultiFarmOperation(nodes);
          if (IsMultiFarm || (SPAccessC.isClientOM && job.IsSandboxJob))
          {
             // To avoid cyclic operation calls between service and caller, we send the task to database if NOMF is true.
             if (NOMF)
             {
              // Example: with NOMF true and no client object model, isNoMF becomes true and the
              // job is not run here. Under the client object model that happens only for
              // multi-farm jobs, so a single-farm sandbox job still goes on to CallProcessJobMF.
              if (!SPAccessC.isClientOM || (SPAccessC.isClientOM & IsMultiFarm))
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
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        string msg = CoreCommon.GetExceptionString(ex);
        view.SetStatus(msg);
        view.FinalizeTask(false, msg);
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Child controllers read the view's selection through this property via their MasterCtrlr.
    /// </summary>
    public List<PTTreeNode> Selection
    {
        get
        {
            return view.SelectionList;
        }
    }

  }
}
