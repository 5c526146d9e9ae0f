using System.Collections.Generic;
using System.ServiceModel;

using Belvovan.Core.Logic.DataContract;

namespace xcAdmin.Services
{
    /// <summary>
    /// File transfer between farms (Services/FileXferService.svc): uploads a file into a list
    /// and reads the files of a workflow folder. FileXferClientREST reaches it over REST.
    /// </summary>
    [ServiceContract]
    public interface IFileXferService
    {
        [OperationContract]
        [FaultContract(typeof(CPException))]
        string ProcessUpdateList(byte[] bytes, string sFilename, string sDescription, string sSiteGuid, string sWebGuid, string sListGuid, string sFolderURL, string token);

        [OperationContract]
        [FaultContract(typeof(CPException))]
        Dictionary<string, byte[]> GetFilesInWorkflowFolder(string sourceUrl, string folderUrl);
    }
}
