using System.ServiceModel;

using Belvovan.Core.Logic.DataContract;

using galsaRio.Logic;

namespace Belvovan.Services
{
    /// <summary>
    /// Claims and recycle-bin questions about a farm's web applications
    /// (Services/ClaimsUtilityService.svc). ClaimsUtilityService serves it,
    /// ClaimsUtilityClientREST reaches it over REST.
    /// </summary>
    [ServiceContract]
    public interface IClaimsUtilityService
    {
        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool IsWebApplicationClaimsEnabled(string url);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool IsWebApplicationClaimsEnabledEx(string[] url);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        string GetNormalizedNameFromClaim(PTTreeNode userNode);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        bool IsRecycleBinEnabled(string url);
    }
}
