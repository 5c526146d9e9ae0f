using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using static ConfigFrameWork.ServiceConfiguration;

namespace CPCACommon
{
    /// <summary>
    /// Reads scan results back from the content-analysis results service, with the token of the
    /// user that submitted the files (from the admin database, refreshed when it runs out).
    /// </summary>
    public class CAResultsHelper : DataLayerBase
    {
        private string _ResultsURL { get; set; }
        private string _APIResultsMethod { get; set; }

        /// <param name="resultsUrl">ComplianceResultsURL: the service's base address.</param>
        /// <param name="apiResultsMethod">ComplianceAPIResultsMethod: the path of a job's results, {0} the job id.</param>
        public CAResultsHelper(string resultsUrl, string apiResultsMethod)
        {
            _ResultsURL = (resultsUrl ?? string.Empty).TrimEnd('/');
            _APIResultsMethod = apiResultsMethod ?? string.Empty;
            settings = SharePointHelper.getAppSettings(new List<string>() { "xcAdminConnectionString", "ComplianceClientId", "ComplianceAuthURL" });
            dbconnectionstring = settings.SingleOrDefault(s => s.Name == "xcAdminConnectionString").Value;
            oConnection = new dbConnection(dbconnectionstring);
        }

        /// <summary>
        /// The results of the given files (cpDocPiiSubmissionId), asked for as the given user.
        /// </summary>
        public FileSummaryInfo ProcessFileSubmissionList(List<string> fileIds, int userId)
        {
            FileSummaryInfo summary = new FileSummaryInfo() { FilesResults = new List<FileScanResult>() };
            try
            {
                string token = GetUserAuthToken(userId).UserTokens.Token;
                string json = CallResultsService(_ResultsURL + "/api/v1.0/FileResults", token, JsonConvert.SerializeObject(fileIds));
                summary = JsonConvert.DeserializeObject<FileSummaryInfo>(json) ?? summary;
                summary.JsonResult = json;
                if (summary.FilesResults == null) summary.FilesResults = new List<FileScanResult>();
                foreach (FileScanResult fsr in summary.FilesResults)
                {
                    if (fsr.SearchTerms == null) fsr.SearchTerms = new List<int>();
                    if (fsr.SubFiles == null) fsr.SubFiles = new List<SubFileScanResults>();
                }
            }
            catch (Exception ex)
            {
                summary.ErrorMessage = ex.Message;
                WriteTrace(TraceLevel.Error, "ProcessFileSubmissionList: " + ex.ToString(), TraceSwitches.DataLayer);
            }
            return summary;
        }

        /// <summary>
        /// The results of each pending job; jobs whose results cannot be read are left out.
        /// </summary>
        public List<JobSummaryInfo> ProcessSubmissionList(List<PendingSubmissions> submissions)
        {
            List<JobSummaryInfo> results = new List<JobSummaryInfo>();
            foreach (PendingSubmissions ps in submissions)
            {
                JobSummaryInfo jsi = ProcesstheSubmissionReceipt(ps);
                if (jsi != null) results.Add(jsi);
            }
            return results;
        }

        /// <summary>
        /// The results of one job, or null when they cannot be read.
        /// </summary>
        public JobSummaryInfo ProcesstheSubmissionReceipt(PendingSubmissions submission)
        {
            try
            {
                string token = GetUserAuthToken(DataConversion.xc2Int(submission.UserId)).UserTokens.Token;
                string json = CallResultsService(_ResultsURL + "/" + string.Format(_APIResultsMethod, submission.SubmissionId).TrimStart('/'), token, null);
                JobSummaryInfo jsi = JsonConvert.DeserializeObject<JobSummaryInfo>(json);
                if (jsi == null) return null;
                if (string.IsNullOrEmpty(jsi.JobID)) jsi.JobID = submission.SubmissionId;
                jsi.JsonResult = json;
                if (jsi.FilesResults == null) jsi.FilesResults = new List<JobScanResult>();
                foreach (JobScanResult jsr in jsi.FilesResults)
                {
                    if (jsr.SearchTerms == null) jsr.SearchTerms = new List<int>();
                }
                return jsi;
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Error, "ProcesstheSubmissionReceipt: job " + submission.SubmissionId + " " + ex.ToString(), TraceSwitches.DataLayer);
                return null;
            }
        }

        /// <summary>
        /// GET, or POST of a JSON body, with the bearer token; gives the reply's text.
        /// </summary>
        private string CallResultsService(string url, string token, string jsonBody)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("Authorization", "Bearer " + token);
            request.Timeout = 1200000;
            if (jsonBody != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(jsonBody);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = body.Length;
                using (Stream rs = request.GetRequestStream())
                {
                    rs.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
