/*
 * Declares the WCF contract of the scheduling service. As in INavigationService, every operation
 * names CPException as its typed fault, but this interface sits in the xcAdmin.Services namespace,
 * not Belvovan.Services. Most operations take a token string; GetTaskStatus,
 * HasWebUniqueRoleAssignments, GetReportDataSets and GetPermissionsTable take none, and
 * ProcessReportJob is the one job operation without a token and the only one that returns a
 * ReportDataContract.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.Scheduling;

using galsaRio.Logic;

namespace xcAdmin.Services
{
    /// <summary>
    /// The scheduling service of a farm (Services/Scheduling.svc): runs report and action jobs,
    /// alerts and the periodic tasks there. Scheduling serves it, SchedulingClientREST reaches it
    /// over REST.
    /// </summary>
    [ServiceContract]
    public interface IScheduling
    {
        [OperationContract]
        [FaultContract(typeof(CPException))]
        ReportDataContract ProcessReportJob(xcJobDataContract job, bool isFromScheduler);

        /// <summary>
        /// Unlike ProcessReportJob, this returns nothing and needs the token; both take
        /// isFromScheduler in the same way.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessJob(xcJobDataContract job, string token, bool isFromScheduler);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessAlerts(List<xcJobDataContract> alertjobs, string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessComplianceResults(string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessCompliancePending(string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void SyncLicenseInfo(string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void SyncUserCountInfo(string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessFarmUserCount(string token);

        /// <summary>
        /// Receives and returns a TaskStatusDataContract, so the status comes back in the same type
        /// the caller sent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        TaskStatusDataContract GetTaskStatus(TaskStatusDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void CancelTask(string token, string taskId);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool HasWebUniqueRoleAssignments(Guid siteGuid, Guid webGuid);

        /// <summary>
        /// GetReportDataSets and GetPermissionsTable look up by a TaskID string, the same kind of
        /// key that ProcessPermissionsTable and CancelTask take.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        List<xcPopulatedDataSet> GetReportDataSets(string TaskID);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        DataTable GetPermissionsTable(string TaskID);

        /// <summary>
        /// The token sits between sUsers and IncludeSPGroups; RESTPermTableWrapper carries every
        /// other argument under the same names.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessPermissionsTable(string guid, string RootType, string SessionId, string sCurrentUser, List<PTTreeNode> selection, string TaskID, string sUsers, string token, bool IncludeSPGroups, bool IncludeADGroups);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool ProcessOperation(string token, xcJobDataContract job, SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, string UMDataKey);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessProvisioningRequests(string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void ProcessAnomalousActivity(string token);
    }
}
