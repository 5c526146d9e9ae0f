/*
 * Client for the file transfer service. ProcessUpdateList posts raw file bytes with the upload's
 * metadata as named parameters, and GetFilesInWorkflowFolder posts two URLs and gets back file
 * contents keyed by string. Both go through RESTClientBase and return the Result of the posted
 * message.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.Core.Logic;

using Microsoft.SharePoint.Client;

using xcAdmin.Services;

using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.ServiceContract.REST
{
    public class FileXferClientREST : RESTClientBase, IFileXferService
    {
        public FileXferClientREST()
            : base() { }

        public FileXferClientREST(string BaseUri)
            : base(BaseUri)
        {
        }

        /// <summary>
        /// Only non-empty arguments become parameters, so an empty description or folder URL is
        /// left out rather than sent as an empty value.
        /// </summary>
        public string ProcessUpdateList(byte[] bytes, string sFilename, string sDescription, string sSiteGuid, string sWebGuid, string sListGuid, string sFolderURL, string token)
        {
            Dictionary<string, string> paramDic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(sFilename))
            {
                paramDic.Add("sFilename", sFilename);
            }
            if (!string.IsNullOrEmpty(sDescription))
            {
                paramDic.Add("sDescription", sDescription);
            }
            if (!string.IsNullOrEmpty(sSiteGuid))
            {
                paramDic.Add("sSiteGuid", sSiteGuid);
            }
            if (!string.IsNullOrEmpty(sWebGuid))
            {
                paramDic.Add("sWebGuid", sWebGuid);
            }
            if (!string.IsNullOrEmpty(sListGuid))
            {
                paramDic.Add("sListGuid", sListGuid);
            }
            if (!string.IsNullOrEmpty(sFolderURL))
            {
                paramDic.Add("sFolderURL", sFolderURL);
            }

            // The byte array is passed as the message content, with paramDic carrying the metadata
            // alongside it.
            return PostByteMessage<string>("api/FileXfer/ProcessUpdateList", bytes, paramDic).Result;            
        }

        public Dictionary<string, byte[]> GetFilesInWorkflowFolder(string sourceUrl, string folderUrl)
        {
            // sourceUrl travels as String1 and folderUrl as String2.
            RESTStringWrapper param = new RESTStringWrapper { String1 = sourceUrl, String2 = folderUrl };
            return PostMessage<Dictionary<string, byte[]>, RESTStringWrapper>("api/FileXfer/GetFilesInWorkflowFolder", param).Result;
        }      
    }
}
