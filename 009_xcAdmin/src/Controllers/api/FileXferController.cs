/*
 * Accepts file uploads into lists and serves workflow-folder files through FileXferService.
 * ProcessUpdateList reads the raw request body as the file bytes and takes all metadata from X-
 * headers. Because of that, it does its own elevation and error handling instead of using
 * RunMethod. The token fetched by the base constructor is passed through to the upload service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Net.Http;
using System.Net;
using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.SPAccessAdmin;
using xcAdmin.Logic;
using xcAdmin.Services;

namespace xcAdmin.Controllers.api
{
    [ApiAuthorize]
    public class FileXferController : BaseApiController
    {

        FileXferService xferSvc;
        public FileXferController()
            : base()
        {
            xferSvc = new FileXferService();
        }

        [HttpPostAttribute]
        public HttpResponseMessage ProcessUpdateList()
        {
            HttpResponseMessage response = null;
            HttpRequestMessage request = Request;

            try
            {
                // The whole body is read into memory as one byte array before any header is
                // examined.
                byte[] bytes = request.Content.ReadAsByteArrayAsync().Result;
                string sFilename = GetHeader(request, "X-sFilename");
                string sDescription = GetHeader(request, "X-sDescription");
                string sSiteGuid = GetHeader(request, "X-sSiteGuid");
                string sWebGuid = GetHeader(request, "X-sWebGuid");
                string sListGuid = GetHeader(request, "X-sListGuid");
                string sFolderURL = GetHeader(request, "X-sFolderURL");

                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    string result = xferSvc.ProcessUpdateList(bytes, sFilename, sDescription, sSiteGuid, sWebGuid, sListGuid, sFolderURL, this.token);
                    // The response is built inside the elevated block. A service failure skips
                    // this line, and the catch below returns a 500 with the exception text.
                    response = request.CreateResponse(HttpStatusCode.OK, result);
                });
            }
            catch (Exception e)
            {
                response = request.CreateResponse<string>(HttpStatusCode.InternalServerError,
                    "Error running service method ProcessUpdateList."
                        + Environment.NewLine + e.ToString());
            }
            return response;
        }

        private static string GetHeader(HttpRequestMessage request, string headerName)
        {
            string headerValue = "";
            // Only the first value of a repeated header is used, and an absent header gives an
            // empty string rather than null.
            if (request.Headers.Contains(headerName))
            {
                headerValue = request.Headers.GetValues(headerName).FirstOrDefault();
            }
            return headerValue;
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetFilesInWorkflowFolder(RESTStringWrapper wrpr)
        {
            // Both strings are read before RunMethod. A null wrapper therefore throws here instead
            // of being turned into a 500.
            string sourceUrl = wrpr.String1;
            string folderUrl = wrpr.String2;
            return RunMethod<Dictionary<string, byte[]>>(delegate()
            {
                return xferSvc.GetFilesInWorkflowFolder(sourceUrl, folderUrl);
            }, "GetFilesInWorkflowFolder");
        }

        public Dictionary<string, byte[]> GetFilesInWorkflowFolder(string sourceUrl, string folderUrl)
        {
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            dict.Add("boo", new byte[] {17, 18, 19, 20});
            dict.Add("clue", new byte[] {27, 28, 29, 30});
            dict.Add("brew", new byte[] { 37, 38, 27, 28, 29, 30, 17, 18, 19, 20 });
            return dict;
        }
    }
}
