/*
 * Receives scheduler and report work over Web API and hands each request to a Scheduling instance.
 * The background jobs (alerts, compliance, license and user-count sync, provisioning, anomalous
 * activity) are void actions that pass the base token and let exceptions escape. Queries such as
 * report jobs, task status and data sets go through RunMethod for elevation and a 200/500 reply.
 * ScheduleTask gives three job kinds fixed numbers.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Belvovan.Core.Logic.DataContract;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using xcAdmin.Logic;
using xcAdmin.Services;
using Belvovan.CommonCore.DataContracts.REST;
using xcStandardLib;

namespace xcAdmin.Controllers.api
{
    [ApiAuthorize]
    public class SchedulingController : BaseApiController
    {
        Scheduling schedSvc;

        public SchedulingController()
            : base()
        {
            schedSvc = new Scheduling();
        }


        [System.Web.Http.HttpPostAttribute]
        public HttpResponseMessage ProcessReportJob(xcJobDataContract job)
        {
            return RunMethod<ReportDataContract>(delegate()
            {
                // job.IsFromScheduler is passed alongside the job. Unlike ProcessJob, no token is
                // sent here.
                return schedSvc.ProcessReportJob(job, job.IsFromScheduler);
            }, "ProcessReportJob");
        }

        [HttpPostAttribute]
        public void ProcessJob(xcJobDataContract job)
        {
            // This action is void and sits outside RunMethod, so it runs without the base
            // elevation wrapper, and a thrown exception becomes Web API's default error response.
            schedSvc.ProcessJob(job, this.token, job.IsFromScheduler);
        }

        [HttpPostAttribute]
        public void ProcessAlerts(List<xcJobDataContract> alertjobs)
        {
            schedSvc.ProcessAlerts(alertjobs, this.token);
        }

        [HttpPostAttribute]
        public void ProcessComplianceResults()
        {
            schedSvc.ProcessComplianceResults(this.token);
        }

        [HttpPostAttribute]
        public void ProcessCompliancePending()
        {
            schedSvc.ProcessCompliancePending(this.token);
        }

        [HttpPostAttribute]
        public void SyncLicenseInfo()
        {
            schedSvc.SyncLicenseInfo(this.token);
        }

        [HttpPostAttribute]
        public void SyncUserCountInfo()
        {
            schedSvc.SyncUserCountInfo(this.token);
        }

        [HttpPostAttribute]
        public void ProcessFarmUserCount()
        {
            schedSvc.ProcessFarmUserCount(this.token);
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetTaskStatus(TaskStatusDataContract contract)
        {
            return RunMethod<TaskStatusDataContract>(delegate()
            {
                return schedSvc.GetTaskStatus(contract);
            }, "GetTaskStatus");
        }

        [HttpPostAttribute]
        public void CancelTask(RESTStringWrapper taskId)
        {
            // The task id travels in String1 of the wrapper. A null wrapper throws before the
            // service is called.
            schedSvc.CancelTask(this.token, taskId.String1);
        }

        [HttpPostAttribute]
        public HttpResponseMessage HasWebUniqueRoleAssignments(RESTGuidWrapper guids)
        {
            return RunMethod<bool>(delegate()
            {
                return schedSvc.HasWebUniqueRoleAssignments(guids.guid1, guids.guid2);
            }, "HasWebUniqueRoleAssignments");

        }

        [HttpPostAttribute]
        public HttpResponseMessage GetReportDataSets(RESTStringWrapper TaskID)
        {
            // Returns the populated data sets for the task id in String1, wrapped in a 200 or in a
            // 500 with the error text.
            return RunMethod<List<Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet>>(delegate()
            {
                return schedSvc.GetReportDataSets(TaskID.String1);
            }, "GetReportDataSets");

        }

        [HttpPostAttribute]
        public void ProcessPermissionsTable(RESTPermTableWrapper wrpr)
        {
            // Every wrapper field is forwarded in the service's parameter order, with the token
            // inserted between sUsers and the two group flags.
            schedSvc.ProcessPermissionsTable(wrpr.guid, wrpr.RootType, wrpr.SessionId, wrpr.sCurrentUser,
                wrpr.selection, wrpr.TaskID, wrpr.sUsers, this.token, wrpr.IncludeSPGroups, wrpr.IncludeADGroups);
        }

        [HttpPostAttribute]
        public HttpResponseMessage ProcessOperation(RESTOperationWrapper wrpr)
        {
            return RunMethod<bool>(delegate()
            {
                // Here the token goes first, ahead of the job and operation fields.
                return schedSvc.ProcessOperation(this.token, wrpr.job, wrpr.level,
                    wrpr.sOperationCode, wrpr.sAttributes, wrpr.sAxulliary,
                    wrpr.guid, wrpr.type, wrpr.UMDataKey);
            }, "GetPermissionsTable");
        }

        [HttpPostAttribute]
        public void ProcessProvisioningRequests()
        {
            schedSvc.ProcessProvisioningRequests(this.token);
        }

        [HttpPostAttribute]
        public void ProcessAnomalousActivity()
        {
            schedSvc.ProcessAnomalousActivity(this.token);
        }
        
    }
}

namespace xcAdmin
{
    /// <summary>
    /// The values are set explicitly, so reordering the members keeps each name's number.
    /// </summary>
    internal enum ScheduleTask
    {
        FullDiscoveryJob = 0,
        SchedulerJob = 1,
        AnomalousActivityJob = 2,
    }
}
