/*
 * Implements the IScheduling operations as HTTP posts to a REST service, through the PostMessage
 * helper inherited from RESTClientBase. Each method packs its arguments into one body object and
 * posts it to "api/Scheduling/" followed by the operation name. The body is a job contract, a
 * string or GUID wrapper, or a dedicated wrapper type. Methods with a return value read Result
 * from what PostMessage returns, while the void operations post and ignore the reply. The base
 * address comes from the chosen constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.ServiceModel.Web;

using System.ServiceModel.Activation;

using Belvovan.Core.Logic;

using Belvovan.Core.Logic.DataContract;

using Belvovan.Core.Logic.Scheduling;
using galsaRio.Logic;
using Belvovan.CommonCore.DataContracts.REST;


namespace Belvovan.AdminBridge.Logic.ServiceContract.REST
{
    public class SchedulingClientREST : RESTClientBase, xcAdmin.Services.IScheduling
    {
        #region constructors
        public SchedulingClientREST()
            : base()
        {
            ;
        }

        public SchedulingClientREST(string BaseUri) : base (BaseUri)
        {
            ;
        }
        #endregion constructors

        #region IScheduling functions

        public ReportDataContract ProcessReportJob(xcJobDataContract job, bool isFromScheduler)
{
    // The flag is written onto the caller's job object before it is posted, so the caller sees the
    // changed IsFromScheduler after the call.
    job.IsFromScheduler = isFromScheduler;

return base.PostMessage <ReportDataContract, xcJobDataContract>("api/Scheduling/ProcessReportJob", job).Result;


        }

        public void ProcessJob(xcJobDataContract job, string token, bool isFromScheduler)
        {
            job.IsFromScheduler = isFromScheduler;

            base.PostMessage<string,xcJobDataContract>("api/Scheduling/ProcessJob", job);
        }

        public void ProcessAlerts(List<xcJobDataContract> alertjobs, string token)
        {
            base.PostMessage<string, List<xcJobDataContract>>("api/Scheduling/ProcessAlerts", alertjobs);
        }

        public void ProcessComplianceResults(string token)
        {
            // Operations that take no data still post a string wrapper with an empty String1, so
            // every endpoint receives a body of the same shape.
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = ""
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/ProcessComplianceResults", aWrapper);
        }

        public void ProcessCompliancePending(string token)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = ""
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/ProcessCompliancePending", aWrapper);
        }

        public void SyncLicenseInfo(string token)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = ""
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/SyncLicenseInfo", aWrapper);
        }

        public void SyncUserCountInfo(string token)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = ""
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/SyncUserCountInfo", aWrapper);
        }

        public void ProcessFarmUserCount(string token)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = ""
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/ProcessFarmUserCount", aWrapper);
        }

        public TaskStatusDataContract GetTaskStatus(TaskStatusDataContract contract)
        {
            return base.PostMessage<TaskStatusDataContract,TaskStatusDataContract>("api/Scheduling/GetTaskStatus", contract).Result;
        }

        public void CancelTask(string token, string taskId)
        {
            // The task id travels in String1 of the wrapper; the endpoint name alone selects the
            // cancel operation.
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = taskId
            };
            base.PostMessage<string, RESTStringWrapper>("api/Scheduling/CancelTask", aWrapper);
        }

        public bool HasWebUniqueRoleAssignments(Guid siteGuid, Guid webGuid)
        {
            // Both GUIDs go in one wrapper, with the site in guid1 and the web in guid2, and the
            // endpoint's boolean reply is returned.
            RESTGuidWrapper aWrapper = new RESTGuidWrapper()
            {
                guid1 = siteGuid,
                guid2 = webGuid
            };
            return base.PostMessage<bool, RESTGuidWrapper>("api/Scheduling/HasWebUniqueRoleAssignments", aWrapper).Result;
        }

        public List<xcPopulatedDataSet> GetReportDataSets(string TaskID)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = TaskID
            };
            return base.PostMessage<List<xcPopulatedDataSet>, RESTStringWrapper>("api/Scheduling/GetReportDataSets", aWrapper).Result;
        }

        public DataTable GetPermissionsTable(string TaskID)
        {
            RESTStringWrapper aWrapper = new RESTStringWrapper()
            {
                String1 = TaskID
            };
            return base.PostMessage<DataTable, RESTStringWrapper>("api/Scheduling/GetPermissionsTable", aWrapper).Result;
        }

        public void ProcessPermissionsTable(string aguid, string aRootType, string aSessionId, string asCurrentUser, List<PTTreeNode> aselection, string aTaskID, string asUsers, string token, bool aIncludeSPGroups, bool aIncludeADGroups)
        {
            // All permission-table arguments are copied one-to-one into a single
            // RESTPermTableWrapper body, so the REST endpoint receives them by property name
            // rather than by position.
            RESTPermTableWrapper aWrapper = new RESTPermTableWrapper()
            {
                guid = aguid,
                RootType = aRootType,
                IncludeADGroups = aIncludeADGroups,
                IncludeSPGroups = aIncludeSPGroups,
                sCurrentUser = asCurrentUser,
                selection = aselection,
                SessionId = aSessionId,
                TaskID = aTaskID,
                sUsers = asUsers
            };
            base.PostMessage<string, RESTPermTableWrapper>("api/Scheduling/ProcessPermissionsTable", aWrapper);
        }

        public bool ProcessOperation(string token, xcJobDataContract ajob, SPLevel alevel, string asOperationCode, string[] asAttributes, string[] asAxulliary, string aguid, string atype, String aUMDataKey)
        {
            // The job, level, operation code and both string arrays travel in one
            // RESTOperationWrapper, and the boolean answer from the endpoint is returned to the
            // caller.
            RESTOperationWrapper aWrapper = new RESTOperationWrapper()
            {
                guid = aguid,
                job = ajob,
                level = alevel,
                sOperationCode = asOperationCode,
                sAttributes = asAttributes,
                sAxulliary = asAxulliary,
                type = atype,
                UMDataKey = aUMDataKey
            };
            return base.PostMessage<bool, RESTOperationWrapper>("api/Scheduling/ProcessOperation", aWrapper).Result;
        }

        public void ProcessProvisioningRequests(string token)
        {
            // These two endpoints are posted an empty string as their body, not a wrapper object.
            base.PostMessage<string, string>("api/Scheduling/ProcessProvisioningRequests", "");
        }

        public void ProcessAnomalousActivity(string token)
        {
            base.PostMessage<string, string>("api/Scheduling/ProcessAnomalousActivity", "");
        }

        #endregion IScheduling functions
    }
}
