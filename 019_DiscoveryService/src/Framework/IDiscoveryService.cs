/*
 * Declares a WCF service contract for running a discovery job and returning its results as a list
 * of strings; only the two methods marked OperationContract become service operations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace DiscoveryService.Framework
{
    [ServiceContract]
    public interface IDiscoveryService
    {
        /// <summary>
        /// Interface properties without OperationContract are not exposed over WCF, so these two
        /// can only be set on a local instance.
        /// </summary>
        string DatabaseConnectionString { get; set; }
        DiscoveryRunSettings DiscoveryConfigSettings { get; set; }

   
        [OperationContract]
        void ProcessJob();

        [OperationContract]
        List<string> GetJobResults();

    }
}
