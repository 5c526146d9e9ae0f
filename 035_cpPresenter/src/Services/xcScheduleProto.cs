/*
 * Starts, polls and fans out scheduling work over WCF, either on the home farm or on other farms.
 * Status queries read the local progress monitor when the request comes from the home URL, and
 * otherwise ask the Scheduling service of a farm. Before a job starts, the code gets a fresh token
 * and the Scheduling service URL. It then stamps the acting user from the HTTP session onto the
 * job and calls ProcessJob or ProcessOperation through a WCFClient named "SchedulingClient" plus
 * the task ID, which is the name CloseClient passes to CloseChannels. CallProcessJobMF clones a
 * job for each farm in the selection and keeps the resulting operation list in a cache entry keyed
 * by task ID, so repeated calls start only operations that have not started yet. The start-up
 * methods at the end call the service under elevated privileges and log any failure instead of
 * throwing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Web;
using Belvovan.Core.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using xcAdmin.Services;
using galsaRio.Logic;
using xcStandardLib;

namespace cpPresenter.Services
{
    /// <summary>
    /// Static helpers only. The state they share lives in the static job-code array, the xcCache
    /// entries keyed by task ID, and the HTTP session.
    /// </summary>
    public class xcScheduleProto
    {
        /// <summary>
        /// IsHostedJobLocal matches these codes exactly and case-sensitively, so "Discovery"
        /// returns true but "discovery" returns false.
        /// </summary>
        private static string[] LocalJobTypes4Hosted = { "Discovery" };
        public static bool IsHostedJobLocal(string JobCode)
        {
            return LocalJobTypes4Hosted.Contains(JobCode);
        }

        /// <summary>
        /// Returns whether the task has reached a final state and writes its latest status text
        /// into status. Requests from the home URL read pm directly. Any other request goes to the
        /// current farm's Scheduling service with an empty site Guid.
        /// </summary>
        public static bool GetTaskStatus(ref string status, string TaskID, galsaRio.Logic.ProgressMonitor pm, Uri RequestUrl)
        {
            bool bIsFinal = false;
            // When MultipleProcesses is not "true", this check is always true, so pm is always
            // used.
            if (IsRequestsFromTheHomeUrl(RequestUrl))
            {
                status = pm.GetStatus(TaskID, ref bIsFinal);
                return bIsFinal;
            }

            string sHomeFarmID = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
            return GetTaskStatus(ref status, sHomeFarmID, TaskID, Guid.Empty);
        }

        /// <summary>
        /// Asks the Scheduling service of FarmId for the task's status. Exceptions are switched off
        /// on the client, so a failed call shows up as serviceCallSuccessful being false rather
        /// than as a throw. In that case the method returns true and sets status to a fixed error
        /// text, so a caller that loops until the task is final still reaches an end.
        /// </summary>
        public static bool GetTaskStatus(ref string status, string FarmId, string taskId, Guid siteGuid)
        {
            Belvovan.Core.Logic.DataContract.TaskStatusDataContract taskInfo = new Belvovan.Core.Logic.DataContract.TaskStatusDataContract() { TaskId = taskId, SiteId = siteGuid };
            // A lambda cannot capture a ref parameter, so the status is copied into a local and
            // written back after the elevated block has run.
            string currentStatus = status;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
            {
                var client = galsaRio.Logic.Common.GetWCFClient(FarmId, "Scheduling");
                client.throwExceptions = false;
                client.UseServiceClient<IScheduling>((client2) =>
                                                         {
                                                             taskInfo = client2.GetTaskStatus(taskInfo);
                                                         });

                if (client.serviceCallSuccessful)
                    currentStatus = taskInfo.Status;
                else
                {
                    // A failed call may have left taskInfo null. It is rebuilt here so that
                    // IsFinal can be set, and read on the return line.
                    if (taskInfo == null)
                    {
                        taskInfo = new Belvovan.Core.Logic.DataContract.TaskStatusDataContract() { TaskId = taskId, SiteId = siteGuid };
                    }
                    taskInfo.IsFinal = true;
                    currentStatus = "Process ended with errors";
                }
            });
            status = currentStatus;

            return taskInfo.IsFinal;
        }

        public static bool IsRequestsFromTheHomeUrl(Uri RequestUrl)
        {
            if (galsaRio.Logic.CoreCommon.getAppSettings("MultipleProcesses").ToLower() != "true")
                return true;

            Uri homeUrl = new Uri(galsaRio.Logic.CoreCommon.GetHomeFarmUrl());
            return (RequestUrl.Authority.ToLower() == homeUrl.Authority.ToLower());
        }

        /// <summary>
        /// Closes the channels registered under "SchedulingClient" plus TaskId. CallProcessJob and
        /// CallPopulatePermissionsTable name their clients the same way.
        /// </summary>
        public static void CloseClient(string TaskId)
        {
            WCFClient.CloseChannels("SchedulingClient" + TaskId);
        }

        /// <summary>
        /// Under the client object model, this saves the current Windows identity name as
        /// LoggedInUser. InitializeJobProcessing copies that value onto the job when no
        /// WindowsLoggedInUser entry is present.
        /// </summary>
        public static void StoreLoggedInUser() {
            if (SPAccessC.isClientOM)
            {
                HttpContext.Current.Session["LoggedInUser"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            }
        }

        /// <summary>
        /// Gets a fresh token and URL, and sets the acting user on the job, before dispatching it
        /// through the four-argument overload.
        /// </summary>
        public static void CallProcessJob(xcJobDataContract job, bool async)
        {
			string token;
            string serviceurl;
            InitializeJobProcessing(job, out token, out serviceurl);
            CallProcessJob(job, async, token, serviceurl);
        }

        /// <summary>
        /// Fills token and serviceurl, then changes the job in place: it sets sOtherUser from the
        /// session and, outside the client object model, fills a missing Chruken. The job carries
        /// these values to the service, so this must run before the call.
        /// </summary>
        private static void InitializeJobProcessing(xcJobDataContract job, out string token, out string serviceurl)
        {
            //Scalability: to be on the safe side we need to get fresh copy of token whenever we start the job.
            ServicesCommon.InitializeAdminServiceStd(out token, out serviceurl);

            // With the client object model, the session's Windows user wins over LoggedInUser. Both
            // branches check Session for null before reading it.
            if (SPAccessC.isClientOM && HttpContext.Current.Session != null && (string)HttpContext.Current.Session["WindowsLoggedInUser"] != null)
            {
                //this is necessary to call ProcessJob under user context instead of service account (by default when selist is scheduled
                //SchedulingClient under SP timer call ProcessJob under service account whereas this line sets the job to be processed under current user account)
                //Preventing security exception: 5155: AppPool is using an identity that prevents it from communicating with the local farm
                job.sOtherUser = (string)HttpContext.Current.Session["WindowsLoggedInUser"];
            }
            else if (HttpContext.Current.Session != null && HttpContext.Current.Session["LoggedInUser"] != null)
            {
                //storing to session the person that has actually called the REST service.  In case of scheduled job to a remote farm - we'll invoke
                //WCF on service account, but we would still need to record the person that has scheduled the job.
                job.sOtherUser = (string)HttpContext.Current.Session["LoggedInUser"];
            }

            // If the session has no LoggedInChruken entry, Chruken ends up null.
            if (!SPAccessC.isClientOM && string.IsNullOrEmpty(job.Chruken) && HttpContext.Current.Session != null)
            {
                //If chruken is not provided, because no userprincipalname in AD or REST request on behalf of non-AD user - we'll use Session["LoggedInChruken"] for identitfying the user
                job.Chruken = (string)HttpContext.Current.Session["LoggedInChruken"];
            }

        }

        /// <summary>
        /// Sends the job to the Scheduling service at serviceurl. In synchronous mode, exceptions
        /// from ProcessJob propagate to the caller. In async mode they are logged at Error level
        /// and swallowed, so the caller never sees them.
        /// </summary>
        public static void CallProcessJob(xcJobDataContract job, bool async, string token, string serviceurl)
        {
            WCFClient client = new WCFClient(serviceurl, async, "SchedulingClient" + job.TaskID, galsaRio.Logic.CoreCommon.GetOperationTimeOut());
            LoggingUtil.WriteTrace(TraceLevel.Info, "CallProcessJob(Async) with URL" + serviceurl, WCFClient.WCFTraceSwitch);
            client.UseServiceClientWCF<IScheduling>((client2) =>
                      {
                          try
                          {
                              client2.ProcessJob(job, token, false);
                          }
                          catch (Exception ex)
                          {
                              if (!async)
                                  throw;

                              LoggingUtil.WriteTrace(TraceLevel.Error, "CallProcessJob(Async):" + ex.ToString(), WCFClient.WCFTraceSwitch, 1210);
                          }

                      });

        }
        /// <summary>
        /// Fans one job out across the farms in selection. Example: nodes on farms A, A and B give
        /// farmIds [A, B]. If the cache already holds an operation for A with status "STARTED",
        /// only B gets a new operation and a start call, and the list of two operations is written
        /// back. An empty selection adds no operations but still stores the cached or empty list.
        /// </summary>
        public static void CallProcessJobMF(xcJobDataContract job, bool async, List<PTTreeNode> selection)
        {
            // A missing cache entry, or one that is not a List<MFOperation>, is treated as an
            // empty list.
            List<MFOperation> operations = Belvovan.CommonCore.xcCache.getStoredCacheObject("ACTIONJOBCACHEKEY" + job.TaskID, false) as List<MFOperation>;
            if (operations == null)
                operations = new List<MFOperation>();

            //STEP 1 - get list of Farm IDs to process 
            List<Guid> farmIds = selection.Select(s => s.FARMGUID).Distinct().ToList();

            //STEP 2 - Get information about the farms
            List<Belvovan.Core.Logic.DataContract.FarmDataContract> farmList = new List<Belvovan.Core.Logic.DataContract.FarmDataContract>();
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // A farm for which GetFarm returns null is dropped silently, so its selected nodes
                // are never scheduled.
                foreach (Guid farmId in farmIds)
                {
                    Belvovan.Core.Logic.DataContract.FarmDataContract farm = null;

                    Belvovan.Core.Logic.WCFClient navClient = galsaRio.Logic.Common.GetWCFClient(farmId.ToString(), "NavigationService");
                    // Farm lookups use the navigation timeout, not the operation timeout that job
                    // calls use.
                    navClient.OperationTimeout = galsaRio.Logic.CoreCommon.GetNavigationTimeOut();

                    LoggingUtil.WriteTrace(TraceLevel.Info, "CallProcessJobMF:getFarm with URL" + navClient.ServiceUri.ToString(),
                        WCFClient.WCFTraceSwitch);

                    navClient.UseServiceClient<Belvovan.Services.INavigationService>((client =>
                        {
                            farm = client.GetFarm(farmId.ToString());
                        }));

                    if (farm != null)
                        farmList.Add(farm);
                }
            });

            //STEP 3 - Prepare MFOperation list for each farm 
            foreach (var farm in farmList)
            {
                // Farms that already have an operation in the cached list are skipped. The match
                // is on the string form of FARMGUID.
                if (operations.Any(o => o.FarmId == farm.FARMGUID.ToString()))
                    continue;
                List<PTTreeNode> sel = selection.Where(t => t.FARMGUID == farm.FARMGUID).ToList();
                // An XML round trip makes a deep copy. Each farm's job can then carry its own
                // scope, user and sFarmGuid without changing the caller's job or any other farm's
                // copy.
                xcJobDataContract sJob = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(CoreCommon.SerializeObjectToXML(job, typeof(xcJobDataContract)));
                // The copy's scope is narrowed to the nodes that belong to this farm.
                sJob.sJobScopeXml = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.SerializeSelection(sel);
                Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.AdjustJobUser(sJob, farm.FARMGUID);
                operations.Add(CreateMFOperation(sJob, farm));
            }

            //STEP 4 - Schedule operations
            string token = ServicesCommon.InitializeAdminService("", -1, "", "", "");
            // All operations started by this call share one token.
            foreach (MFOperation op in operations)
            {
                // Only operations with an empty status are started. Each is marked STARTED before
                // the async call, and that call logs errors rather than throwing, so a failed
                // start still stays STARTED in the cache.
                if (op.Status == String.Empty)
                {
                    op.Status = "STARTED";
                    CallProcessJob(op.Job, true, token, op.ServiceUrl);
                    // Waits for the configured pause between starting one farm and the next.
                    System.Threading.Thread.Sleep(CoreCommon.GetDiscoverySleep());
                }
            }

            // Writes the whole list back under the same key, including earlier entries, so a later
            // call for this task knows which farms are already covered.
            Belvovan.CommonCore.xcCache.StoreCacheObject(operations, "ACTIONJOBCACHEKEY" + job.TaskID,-1);
        }

        /// <summary>
        /// Runs a single operation through ProcessOperation. ServicesCommon.CheckSecurity installs
        /// this method as Traverse.CallProcessOperation. A synchronous call returns the service's
        /// result. An async call waits for completion and then reads a cached error flag for the
        /// first selected node.
        /// </summary>
        public static bool CallProcessOperation(xcJobDataContract job, galsaRio.Logic.SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, galsaRio.Logic.ActionDataHolder UMData)
        {
            string token;
            var bReturn = true;
            string serviceUrl;

            // The call is async only for SPV15 or later outside MVC. Otherwise the service's
            // return value is used directly.
            var isAsyncCall = (SPVersion.Version >= SPVersion.SPV15 && !CoreCommon.isMVC);

            InitializeJobProcessing(job, out token, out serviceUrl);

            // A new Guid in the channel name gives parallel operations for the same task separate
            // channels.
            WCFClient serviceClient = new WCFClient(serviceUrl, isAsyncCall, "SchedulingClient" + job.TaskID + Guid.NewGuid(), galsaRio.Logic.CoreCommon.GetOperationTimeOut());
            serviceClient.DoNotUseCallback = true;

            LoggingUtil.WriteTrace(TraceLevel.Info, "CallProcessOperation with URL" + serviceUrl, WCFClient.WCFTraceSwitch);

            serviceClient.UseServiceClient<IScheduling>((client2) =>
                                                            {
                                                                try
                                                                {
                                                                    SPAccessC.CreateSPContextIfNull();
                                                                    var key = "";
                                                                    // UMData goes to the service as a fresh cache key
                                                                    // rather than as an argument. When there is no
                                                                    // UMData, the key is an empty string.
                                                                    if (UMData != null)
                                                                    {
                                                                        key = Guid.NewGuid().ToString();
                                                                        Belvovan.CommonCore.xcCache.StoreCacheObject(UMData, key, 5);
                                                                    }
                                                                    bReturn = client2.ProcessOperation(token, job, level, sOperationCode,
                                                                                                    sAttributes, sAxulliary, guid, type, key);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // The error is logged and then rethrown, so the
                                                                    // failure still reaches the caller.
                                                                    LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot process parallel jobs. You might consider turning down MaxParallelProcs setting to a smaller value. " + System.Environment.NewLine + "CallProcessOperation:" + ex.ToString() + @",Site ID:" + guid, WCFClient.WCFTraceSwitch, 1212);
                                                                    throw;
                                                                }
                                                            });

            if (isAsyncCall)
            {

                // Blocks until the async call completes, then releases the wait handle and the
                // channel.
                serviceClient.AsyncResult.AsyncWaitHandle.WaitOne();
                serviceClient.AsyncResult.AsyncWaitHandle.Close();

                WCFClient.CloseChannels(serviceClient.AsyncResult);
                //load value from cache with Guid
                bReturn = true;
                // With an empty scope, or no cached flag, the result stays true. If
                // "TraverseWithErrors" plus the task ID and the first node's guid holds true, the
                // method returns false.
                List<PTTreeNode> selections = Belvovan.Core.Logic.Selection.SelectionCommon.DeserializeSelection(job.sJobScopeXml);
                if (selections != null && selections.Count > 0)
                {
                    var errorObjectInstance = Belvovan.CommonCore.xcCache.getStoredCacheObject("TraverseWithErrors" + job.TaskID + selections[0].guid, true);
                    if (errorObjectInstance != null)
                    {
                        bReturn = !(bool)errorObjectInstance;
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Builds a pending operation; the empty Status is what CallProcessJobMF treats as "not
        /// started". It also writes the farm ID into the job's sFarmGuid, changing the job that was
        /// passed in.
        /// </summary>
        public static MFOperation CreateMFOperation(xcJobDataContract job, Belvovan.Core.Logic.DataContract.FarmDataContract farm)
        {
            MFOperation op = new MFOperation();
            op.TaskId = job.TaskID;
            op.Job = job;
            op.FarmUrl = farm.URL;
            op.FarmId = farm.FARMGUID.ToString();
            // Points at the target farm's Scheduling service, not the local one.
            op.ServiceUrl = galsaRio.Logic.Common.GetWCFUrl(farm.FARMGUID.ToString(), "Scheduling");
            op.Status = String.Empty;
            op.Job.sFarmGuid = op.FarmId;
            return op;
        }

        /// <summary>
        /// Starts building the permissions table through an async call. Errors are logged at Error
        /// level and not thrown. REST is forced when running under MVC.
        /// </summary>
        public static void CallPopulatePermissionsTable(string guid, string RootType, string SessionId, string sCurrentUser, List<PTTreeNode> aselection, string aTaskID, string sUsers, bool IncludeSPGroups, bool IncludeADGroups)
        {
            string token;
            string serviceurl;

            ServicesCommon.InitializeAdminServiceStd(out token, out serviceurl);

            WCFClient serviceClient = new WCFClient(serviceurl, true, "SchedulingClient" + aTaskID, galsaRio.Logic.CoreCommon.GetOperationTimeOut());
            serviceClient.enforceREST = CoreCommon.isMVC;

            LoggingUtil.WriteTrace(TraceLevel.Info, "CallPopulatePermissionsTable(Async) with URL" + serviceurl, WCFClient.WCFTraceSwitch);

            serviceClient.UseServiceClient<IScheduling>((client2) =>
                                                            {
                                                                try
                                                                {
                                                                    client2.ProcessPermissionsTable(guid, RootType, SessionId, sCurrentUser, aselection, aTaskID, sUsers, token, IncludeSPGroups, IncludeADGroups);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    LoggingUtil.WriteTrace(TraceLevel.Error, "CallPopulatePermissionsTable(Async):" + ex.ToString(), WCFClient.WCFTraceSwitch, 1211);
                                                                }
                                                            });

        }

        /// <summary>
        /// Does nothing on SPV12 or earlier. Any exception, including one raised during elevation,
        /// is logged to the policy trace switch and not thrown.
        /// </summary>
        public static void StartProvisioningProcess()
        {
            try
            {
                if (SPVersion.Version <= SPVersion.SPV12)
                    return;


                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    //Scalability: to be on the safe side we need to get fresh copy of token whenever we start the job.
                    string token = ServicesCommon.InitializeAdminService("", -1, "", "", "");
                    // Each call gets a client with a new Guid name, so these start-up calls never
                    // share a channel.
                    WCFClient serviceClient = new WCFClient(ServicesCommon.GetServiceURL("", "Services/Scheduling.svc"), true, Guid.NewGuid().ToString(), galsaRio.Logic.CoreCommon.GetOperationTimeOut());
                    serviceClient.enforceREST = CoreCommon.isMVC;
                    serviceClient.UseServiceClient<IScheduling>((client2) => client2.ProcessProvisioningRequests(token));
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot start Provisioning processing:" + ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch);
            }
        }

        /// <summary>
        /// Same pattern as StartProvisioningProcess, but it calls ProcessAnomalousActivity and logs
        /// to the WCF trace switch.
        /// </summary>
        public static void StartAnomalousActivity()
        {
            try
            {
                if (SPVersion.Version <= SPVersion.SPV12)
                    return;


                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    //Scalability: to be on the safe side we need to get fresh copy of token whenever we start the job.
                    string token = ServicesCommon.InitializeAdminService("", -1, "", "", "");
                    WCFClient serviceClient = new WCFClient(ServicesCommon.GetServiceURL("", "Services/Scheduling.svc"), true, Guid.NewGuid().ToString(), galsaRio.Logic.CoreCommon.GetOperationTimeOut());
                    serviceClient.enforceREST = CoreCommon.isMVC;
                    serviceClient.UseServiceClient<IScheduling>((client2) => client2.ProcessAnomalousActivity(token));
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot start Anomalous Activity processing:" + ex.ToString(), WCFClient.WCFTraceSwitch);
            }
        }

        /// <summary>
        /// Unlike the two methods above, there is no version check, so this call is made on every
        /// version.
        /// </summary>
        public static void ProcessFarmUserCount()
        {
            try
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    //Scalability: to be on the safe side we need to get fresh copy of token whenever we start the job.
                    string token = ServicesCommon.InitializeAdminService("", -1, "", "", "");
                    WCFClient serviceClient = new WCFClient(ServicesCommon.GetServiceURL("", "Services/Scheduling.svc"), true, Guid.NewGuid().ToString(), galsaRio.Logic.CoreCommon.GetOperationTimeOut());
                    serviceClient.enforceREST = CoreCommon.isMVC;
                    serviceClient.UseServiceClient<IScheduling>((client2) => client2.ProcessFarmUserCount(token));
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot start Process farm user count processing:" + ex.ToString(), WCFClient.WCFTraceSwitch);
            }
        }
    }

}
