/*
 * Declares the WCF contract of the navigation service. Each method is one operation, and every one
 * names CPException as the typed fault it may send back, so a client can catch the same fault type
 * whatever it calls. Arguments and results are data contracts from
 * Belvovan.Core.Logic.DataContract, PTTreeNode values from galsaRio.Logic, or plain strings, lists
 * and dictionaries, so all of them must stay serializable for WCF.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Belvovan.Core.Logic.DataContract;

using galsaRio.Logic;

namespace Belvovan.Services
{
    /// <summary>
    /// The navigation service of a farm (Services/NavigationService.svc): the tree, the farms
    /// known to it and their properties. NavigationService serves it, NavigationClientREST
    /// reaches it over REST.
    /// </summary>
    [ServiceContract]
    public interface INavigationService
    {
        /// <summary>
        /// Returns its result as a string, not a node type; BuildXmlTree2 takes a
        /// SearchDataContract in place of a NavigationDataContract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        string BuildXmlTree(NavigationDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        string BuildXmlTree2(SearchDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        string PopulateNode(NavigationDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool CheckPermissionsToRun(NavigationDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        PTTreeNode[] GetParentNodes(SelectionDataContract contract);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        PTTreeNode GetFarmNode();

        /// <summary>
        /// Takes the node's type and guid, and the siteguid and webguid, as separate strings
        /// alongside the SelectionDataContract, and returns one node, where GetParentNodes returns
        /// an array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        PTTreeNode GetSelectionNode(SelectionDataContract contract, string type, string guid, string siteguid, string webguid);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        FarmPropertiesDataContract GetFarmProperties(FarmPropertiesDataContract contract);

        /// <summary>
        /// Both cache operations return nothing, so a caller learns of a failure only through the
        /// CPException fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        void UpdateFarmCache();

        [OperationContract]
        [FaultContract(typeof(CPException))]
        void UpdateFarmCacheConditionally();

        [OperationContract]
        [FaultContract(typeof(CPException))]
        List<FarmDataContract> GetFarms();

        [OperationContract]
        [FaultContract(typeof(CPException))]
        FarmDataContract GetFarm(string guid);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        string GetLocalVersion();

        /// <summary>
        /// Takes a dictionary of properties keyed by string and returns one of the same type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        Dictionary<string, UserProfileProperty> GetUserProfileProperties(List<Guid> wapguids, Dictionary<string, UserProfileProperty> properties);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        List<string> GetUserProfiles(List<string> users, List<Guid> wapguids, string userProfilePropertyName, string userProfilePropertyValue);

        /// <summary>
        /// Takes and returns a Dictionary&lt;Guid, List&lt;Guid&gt;&gt;, so the result of one call
        /// has the type needed to pass it into the next together with another guid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPException))]
        Dictionary<Guid, List<Guid>> GetWapGuids(Dictionary<Guid, List<Guid>> distinctWaps, Guid guid);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool CheckChrucken(string User, string Chruken);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        string GetCentralAdminURL();
    }
}
