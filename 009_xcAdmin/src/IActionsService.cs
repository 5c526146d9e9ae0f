using System;
using System.ServiceModel;
using Belvovan.Core.Logic.Operations;

namespace xcAdmin
{
    /// <summary>
    /// The actions other programs start on this farm through ActionsService.svc; each returns the id of the task it started.
    /// </summary>
    [ServiceContract]
    public interface IActionsService
    {
        [OperationContract]
        Guid BackupPermissions(BackupPermissionsContract backupPermissionsProperties);

        [OperationContract]
        Guid DeleteSite(DeleteSiteContract deleteSiteProperties);

        [OperationContract]
        Guid DeleteUserPermissions(DeleteUserPermissionsContract deleteUserPermissionsProperties);

        [OperationContract]
        Guid DuplicateUserPermissions(DuplicateUserPermissionsContract duplicateUserPermissionsProperties);

        [OperationContract]
        Guid RunDiscovery(DiscoveryContract discoveryProperties, out string message);

        [OperationContract]
        Guid SetUserDirectPermissions(SetUserDirectPermissionsContract setUserPermissionsProperties);

        [OperationContract]
        Guid ExecuteXml(ExecuteXmlContract executeXmlProperties);
    }
}
