using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client.Services;

namespace xcAdmin.Services
{
    /// <summary>
    /// File transfer between farms: a farm that finished a scheduled job sends the result file here
    /// to be stored in a list of this farm, and workflow folder files are read from here.
    /// </summary>
    [BasicHttpBindingServiceMetadataExchangeEndpoint]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class FileXferService : Belvovan.Services.WCFServiceBase, IFileXferService
    {
        /// <summary>
        /// Stores the file in the list folder of this farm, as a local job does through SPAccessC.updateList.
        /// </summary>
        public string ProcessUpdateList(byte[] bytes, string sFilename, string sDescription, string sSiteGuid, string sWebGuid, string sListGuid, string sFolderURL, string token)
        {
            ServicesCommon.CheckSecurity(token);
            return SPAccessC.updateList(bytes, sFilename, sDescription, sSiteGuid, sWebGuid, sListGuid, sFolderURL);
        }

        /// <summary>
        /// The files of the folder of the web at sourceUrl, by name.
        /// </summary>
        public Dictionary<string, byte[]> GetFilesInWorkflowFolder(string sourceUrl, string folderUrl)
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            using (SPSite site = new SPSite(sourceUrl))
            using (SPWeb web = site.OpenWeb())
            {
                foreach (SPFile file in web.GetFolder(folderUrl).Files)
                    files[file.Name] = file.OpenBinary();
            }
            return files;
        }
    }
}
