/*
 * Declares the WCF contract for one discovery task, identified by TaskId and QueueId and holding
 * its own data access object; ProcessTask does the work and GetTaskResults returns string results.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DiscoveryService.DataLayer;

namespace DiscoveryService.Framework
{
        [ServiceContract]
    public interface IDiscoveryTask
    {
        string DatabaseConnectionString { get; set; }
        Guid TaskId { get; set; }
        DataAccessObject _DAO { get; set; }
        int QueueId { get; set; }


        /// <summary>
        /// Only this method and GetTaskResults are exposed as service operations.
        /// </summary>
        [OperationContract]
        void ProcessTask();

        [OperationContract]
        List<string> GetTaskResults();
    }
}
