/*
 * Moves documents through the compliance scan service and keeps the submission tables in step with
 * it. SubmitPiiPendings keeps loading pending document rows through GetFileForSubmissions, groups
 * them by submission, site, web and list, and hands each list's batch to
 * SubmitComplianceBatchAnalysis. On the result side, GetSubmissionFileIds feeds
 * GetSubmissionResults, which asks the service for results in slices, while
 * DeleteSubmissionResults removes a job on the service. GetPendingSubmissions and
 * GetPendingFileSubmissions read the submissions due for result processing, and the two
 * UpdatePIISubDocAttachments overloads write one attachment's result back. Database failures are
 * logged and swallowed, so callers get partial or default results rather than exceptions.
 */
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using quaveRex.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using galsaRio.Logic;
using System.Collections;
using PendingSubmissions = CPCACommon.PendingSubmissions;
using PendingFileSubmissions = CPCACommon.PendingFileSubmissions;
using SubQuestionResponseDto = CPCACommon.SubQuestionResponseDto;
using PIIBatchItem = CPCACommon.PIIBatchItem;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        /// <summary>
        /// Update child attachments associated with Email parent Doc & Submission
        /// </summary>
        /// <param name="jobFileResultInfo"></param>
        /// <param name="searchTermString"></param>
        /// <param name="dbMan"></param>
        /// <param name="dbConn"></param>
        private static bool UpdatePIISubDocAttachments(SubFileScanResults jobFileResultInfo, string searchTermString, WebDataManager dbMan, string dbConn)
        {
            // The submission id, weight, severity and search terms are bound as SQL parameters.
            // File name, status and the details text are spliced into the statement text instead,
            // after their quotes are doubled by EscapeSqlText.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            bool changeStatus = true;

            string piiDetails = string.Empty;
            try
            {
                // The details text repeats the result in one readable line, e.g. "FileId: 12,
                // FileName: a.pdf, Result: High, Score: 7, Status: Processed".
                piiDetails = string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", jobFileResultInfo.FileID, jobFileResultInfo.FileName, jobFileResultInfo.SeverityLevel, jobFileResultInfo.WeightNumber.ToString(), jobFileResultInfo.Status);
                parameters.Add("@cpDocPiiSubmissionId", jobFileResultInfo.FileID);
                parameters.Add("@WeightNumber", jobFileResultInfo.WeightNumber);
                parameters.Add("@SeverityLevel", jobFileResultInfo.SeverityLevel);
                parameters.Add("@SEARCHTERMS", searchTermString);
                // Replacement is plain text substitution. A placeholder name that is also the
                // start of a longer name in the statement would be replaced inside that longer
                // name too.
                string sqlToExecute = dbMan.getSQL("SQL", "UPDATE_DOC_ATTACHMENTS");
                sqlToExecute = sqlToExecute.Replace("@FILENAME", EscapeSqlText(jobFileResultInfo.FileName));
                sqlToExecute = sqlToExecute.Replace("@STATUS", EscapeSqlText(jobFileResultInfo.Status));
                sqlToExecute = sqlToExecute.Replace("@PIIDETAILS", EscapeSqlText(piiDetails));
                // The count of updated rows is not checked, so a statement that matches no row
                // still returns true.
                int iRecordUpdated = dbMan.ExecuteSQLWParams(dbConn, sqlToExecute, parameters);

            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Any failure, from formatting to the update, is logged with the file id and turns
                // the result into false; nothing is rethrown.
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Failed Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email for FileId='" + jobFileResultInfo.FileID + "'" + ex.ToString(), SPAccessC.SPAccessSwitch);
                changeStatus = false;
            }

            return changeStatus;
        }

        /// <summary>
        /// Update child attachments associated with Email parent Doc & Submission
        /// </summary>
        /// <param name="jobFileResultInfo"></param>
        /// <param name="searchTermString"></param>
        /// <param name="dbMan"></param>
        /// <param name="dbConn"></param>
        private static bool UpdatePIISubDocAttachments(JobFileResultInfo jobFileResultInfo, string searchTermString, WebDataManager dbMan, string dbConn)
        {
            // The same update as the overload above, for a JobFileResultInfo, whose id property is
            // FileId rather than FileID. A change to the statement or its placeholders must be
            // made in both overloads.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            bool changeStatus = true;

            string piiDetails = string.Empty;
            try
            {
                piiDetails = string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", jobFileResultInfo.FileId, jobFileResultInfo.FileName, jobFileResultInfo.SeverityLevel, jobFileResultInfo.WeightNumber.ToString(), jobFileResultInfo.Status);
                parameters.Add("@cpDocPiiSubmissionId", jobFileResultInfo.FileId);
                parameters.Add("@WeightNumber", jobFileResultInfo.WeightNumber);
                parameters.Add("@SeverityLevel", jobFileResultInfo.SeverityLevel);
                parameters.Add("@SEARCHTERMS", searchTermString);
                string sqlToExecute = dbMan.getSQL("SQL", "UPDATE_DOC_ATTACHMENTS");
                sqlToExecute = sqlToExecute.Replace("@FILENAME", EscapeSqlText(jobFileResultInfo.FileName));
                sqlToExecute = sqlToExecute.Replace("@STATUS", EscapeSqlText(jobFileResultInfo.Status));
                sqlToExecute = sqlToExecute.Replace("@PIIDETAILS", EscapeSqlText(piiDetails));
                int iRecordUpdated = dbMan.ExecuteSQLWParams(dbConn, sqlToExecute, parameters);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Failed Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email for FileId='" + jobFileResultInfo.FileId + "'" + ex.ToString(), SPAccessC.SPAccessSwitch);
                changeStatus = false;
            }

            return changeStatus;
        }

        /// <summary>
        /// Doubles each single quote so the value can stand inside a quoted SQL literal: O'Brien
        /// becomes O''Brien. Null stays null, and String.Replace with a null replacement removes
        /// the placeholder from the statement.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        public static string DeleteSubmissionResults(string SubmissionId)
        {
            // The delete path comes from the "DeleteJobs" entry of ApiMethodForSCM, with the
            // submission id filled in for {0}, and is appended to the ComplianceResultsURL setting
            // after a slash.
            string baseresultURI = CoreCommon.getAppSettings("ComplianceResultsURL");

            string APIMethod = string.Format(ApiMethodForSCM["DeleteJobs"], SubmissionId);
           
             string token = ComplianceInfo.Load().Token;
            // Without a stored token no request is made and the caller gets an empty string.
            if ( string.IsNullOrEmpty(token))
            {
                return string.Empty;
            }
            // @APIMethod is the same variable as APIMethod; the @ only marks a verbatim
            // identifier.
            string resultURI = baseresultURI + "/" + @APIMethod;

            string resultJson;
            try
            {
                // The response passes through CleanResult twice, first with false and then with
                // true.
                resultJson = CleanResult(DeleteContent(resultURI,token), false);

                resultJson = CleanResult(resultJson, true);
            }
            catch (Exception ex)
            {
                // On failure the exception message is returned in place of the response text, so
                // callers get a string either way and must tell the two apart by content.
                resultJson = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Delete Job: " + ex.ToString(), SDASwitch);
            }

            return resultJson;
        }

        public static List<string> GetSubmissionFileIds(string submissionId)
        {
            List<string> ids = new List<string>();
            // Files whose status is intercepted, Unsupported or Rejected, and documents whose
            // Attachment value is 4, are left out. The submission id goes into the quoted literal
            // with its quotes doubled.
            string sql = string.Format(@"select sd.cpDocPiiSubmissionId from cpPiiSubmission s, cpDocPiiSubmission sd, cpdocpii d (NOLOCK) 
                                          where sd.cpPiiSubmissionId = s.cpPiiSubmissionId 
                                            and d.cpDocPiiID = sd.cpDocPiiID
  	                                        and sd.Status not in ('intercepted', 'Unsupported', 'Rejected') 
                                            and d.Attachment <> 4 and s.cpPiiSubmissionId = '{0}'", EscapeSqlText(submissionId));
            // The query runs with elevated privileges on its own connection named "PII", opened
            // here and closed in the finally block.
            xcSecurity.RunWithElevatedPrivileges(() =>
               {
                  string CONNAME = "PII";
                  WebDataManager dbman = new WebDataManager();
                  dbman.OpenConnection(CONNAME, CommonC.GetConnectionString("xcAdminConnectionString"));
                  CPSqlDataReader dr = null;
                  try
                  {
                     dr = dbman.GetDatareader(CONNAME, sql);
                     while (dr.Read())
                     {
                         ids.Add((dr["cpDocPiiSubmissionId"]).ToString());
                     }
                     dr.Close();
                  }
                  catch (Exception ex)
                  {
                     // An error is logged as a warning, and the ids read before it are still
                     // returned.
                     LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered getting Send Pending files  " + ex.ToString(), PIICommon.SDASwitch);
                  }
                  finally
                  {
                     // The reader can be closed twice, once after the loop and once here.
                     if (dr != null)
                     {
                        dr.Close();
                     }
                     dbman.CloseConnection(CONNAME);
                  }
               
            });
            return ids;
        }

        public static SCMJobResultInfo GetResultsByFileIds(List<string> FileIds)
        {
            SCMJobResultInfo retResults = new SCMJobResultInfo();

            var json = JavaScriptSerializeObject(FileIds);
            // The id list is sent as a JSON array encoded as ASCII; a character outside ASCII is
            // written as '?'. ContentLength is set from the encoded byte count, which must match
            // the bytes written.
            byte[] requestBytes = System.Text.Encoding.ASCII.GetBytes(json);//change the FF id to bytes

            string baseresultURI = CoreCommon.getAppSettings("ComplianceResultsURL");
            string resultURI = baseresultURI + "/api/v1.0/FileResults";

            string token = string.Empty;
            token = ComplianceInfo.Load().Token;
            string resultJson = "";
            try
            {
                var httpRequest = GetPIIWebRequest(resultURI, token, CredentialCache.DefaultCredentials);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                httpRequest.ContentLength = requestBytes.Length;
                using (Stream requestStream = httpRequest.GetRequestStream())
                {
                    requestStream.Write(requestBytes, 0, requestBytes.Length);
                    requestStream.Close();
                }
                StreamReader sr = new StreamReader(httpRequest.GetResponse().GetResponseStream());
                resultJson = sr.ReadToEnd();
                sr.Close();
                // The whole response is read into a string before ParseJsonReturnResult turns it
                // into the result object.
                retResults = ParseJsonReturnResult(resultJson);
            }
            catch (Exception ex)
            {
                resultJson = ex.Message;
                // On failure the default result object comes back with only ErrorMessage set.
                retResults.ErrorMessage = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Get results by file ids: " + ex.ToString(), SDASwitch);
            }

            return retResults;
        }

        public static SCMJobResultInfo GetSubmissionResults(string SubmissionId, string UserId)
        {
            // Every counter starts at zero and the lists start empty, so a submission with no
            // files returns this object unchanged.
            SCMJobResultInfo retResults = new SCMJobResultInfo()
            {
                JobID = SubmissionId,
                FilesUploaded = 0,
                FilesQueued = 0,
                FilesProcessed = 0,
                JsonResults = "",
                FileResults = new List<JobFileResultInfo>(),
                ExecutionTime = 0,
                ErrorMessage = ""
            };

            List<string> ids = GetSubmissionFileIds(SubmissionId);
            // Search terms are read once and shared by every slice.
            List<SubQuestionResponseDto> searchPhrases = listSearchTerms();
            // Ids go to ProcessFileSubmissionList at most 1000 at a time. With 2,500 ids the
            // slices are 0–999, 1000–1999 and 2000–2499, three calls whose counts are summed.
            for (int i=0; i< ids.Count; i+= 1000)
            {
                var fileSummary = ProcessFileSubmissionList(ids.Skip(i).Take(1000).ToList(), searchPhrases, "");
                retResults.FilesUploaded += fileSummary.FilesUploaded;
                retResults.FilesQueued += fileSummary.FilesQueued;
                retResults.FilesProcessed += fileSummary.FilesProcessed;
                if(fileSummary.FilesResults != null && fileSummary.FilesResults.Count > 0)
                {
                    foreach(var result in fileSummary.FilesResults)
                    {
                        // Each file result is copied into a JobFileResultInfo; the FileID of the
                        // slice result becomes FileId here.
                        retResults.FileResults.Add(new JobFileResultInfo { FileId=result.FileID, FileName=result.FileName,Status=result.Status, SearchTerms=result.SearchTerms, SeverityLevel=result.SeverityLevel, WeightNumber=result.WeightNumber });
                    }
                }
            }
            
            return retResults;
        }

        public static List<PIIBatchItem> GetFileForSubmissions(string CONNAME, WebDataManager dbman, ref Dictionary<String, SubmissionProfile> profileSubmission)
        {
            List<PIIBatchItem> pList = new List<PIIBatchItem>();

            // The caller's dictionary is replaced, not added to, so each call returns only the
            // profiles of the rows it read.
            profileSubmission = new Dictionary<String, SubmissionProfile>();

            CPSqlDataReader dr = null;
            try
            {
                dr = dbman.GetDatareader(CONNAME, "SQL", "GET_PENDING_DOCSUBMISSIONS", null);
                while (dr.Read())
                {
                    String FARMGUID = (dr["FARMGUID"]).ToString();
                    String WAPGUID = (dr["WAPGUID"]).ToString();
                    String SITEGUID = (dr["SITEGUID"]).ToString();
                    String WEBGUID = (dr["WEBGUID"]).ToString();
                    String LISTGUID = (dr["LISTGUID"]).ToString();
                    int ListItemNo = Convert.ToInt32(dr["ListItemNo"]);
                    String Status = (dr["Status"]).ToString();
                    String Reason = (dr["Reason"]).ToString();
                    String SubmissionId = (dr["cpPiiSubmissionId"]).ToString();
                    String filename = (dr["FileName"]).ToString();
                    // Attachment is converted from its string form to a 16-bit number, so a value
                    // outside that range or not numeric throws and ends the read.
                    Int16 isAttachment = Convert.ToInt16((dr["Attachment"]).ToString());
                    String url = (dr["Url"]).ToString();
                    string DocId = (dr["cpDocPiiID"]).ToString();
                    string docSubId = (dr["cpDocPiiSubmissionId"]).ToString();
                    string createdBy = (dr["CreatedBy"]).ToString();
                    string lastModBy = (dr["LastModifiedBy"]).ToString();
                    // INSERTED is parsed from its string form under the current culture and stored
                    // as the item's last modified time.
                    DateTime parTimeLastModified = DateTime.Parse((dr["INSERTED"]).ToString());
                    string profileId = (dr["ProfileId"]).ToString();
                    string userId = (dr["UserId"]).ToString();
                    string submitType = (dr["SubmissionType"]).ToString();

                    // Each submission id is stored once, with the profile, user and type of its
                    // first row; later rows of the same submission do not change it.
                    if (!profileSubmission.ContainsKey(SubmissionId))
                    {
                        SubmissionProfile submitProfile = new SubmissionProfile();
                        submitProfile.ProfileId = profileId;
                        submitProfile.UserId = userId;
                        submitProfile.SubmissionType = submitType;
                        profileSubmission.Add(SubmissionId, submitProfile);
                    }

                    PIIBatchItem piiItem = CreatePIIBatchItem(SubmissionId, DocId, FARMGUID, SITEGUID, WEBGUID, LISTGUID, filename, isAttachment, url);
                    piiItem.listItemNo = ListItemNo;
                    piiItem.submitStatus = Status;
                    piiItem.Reason = Reason;
                    piiItem.DocId = DocId;
                    piiItem.DocSubmissionId = docSubId;
                    piiItem.CreatedBy = createdBy;
                    piiItem.LastModifiedBy = lastModBy;
                    piiItem.TimeLastModified = parTimeLastModified;
                    piiItem.ReSubmittedItem = false;
                    pList.Add(piiItem);
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                // A failure ends the read; the rows read before it are returned and the error is
                // logged as a warning.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered getting Send Pending files  " + ex.ToString(), PIICommon.SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            return pList;
        }

        public static int SubmitPiiPendings(string CONNAME, WebDataManager dbman)
        {
            string logMsg = "";
            int iRecords = 0;
           
            try
            {
                string LoggedInUserId = CommonC.GetUserId(CoreSPCompatible.DeClaimName(GetControlPointServiceAccount())).ToString();

                // Each pass reloads the pending rows and submits them. The loop ends only when the
                // count statement returns zero, so the rows of one pass must stop being counted
                // for the loop to finish.
                while (dbman.ExecuteSQL(CONNAME, "SQL", "GET_PENDING_DOCSUBMISSIONS_COUNT", new Dictionary<string, object>(), true) > 0)
                {
                    Dictionary<String, SubmissionProfile> profileSubmission = new Dictionary<string, SubmissionProfile>();

                    List<PIIBatchItem> piiItems = GetFileForSubmissions(CONNAME, dbman, ref profileSubmission);
                    // The returned count totals the items of every pass; an exception ends all
                    // passes and returns the count so far.
                    iRecords += piiItems.Count;

                    if (piiItems.Count > 0)
                    {
                        //File Level PII submit
                        foreach(string subId in piiItems.Select(x => new { x.SubmissionId}).GroupBy(x=>new { x.SubmissionId}).   Select(item=>item.First()).Select(item=>item.SubmissionId).ToList())
                        {
                            foreach(string siteguid in piiItems.Where(item=>item.SubmissionId == subId).Select(x => new { x.siteguid}).GroupBy(x=>new { x.siteguid}).   Select(item=>item.First()).Select(item=>item.siteguid).ToList()) {
                                List<String> webguids = piiItems.Where(item=>item.SubmissionId == subId && item.siteguid == siteguid).Select(x => new { x.webguid}).GroupBy(x=>new { x.webguid}).   Select(item=>item.First()).Select(item=>item.webguid).ToList();

                                using (IxcCPSite site = CoreSPCompatible.GetSite(new Guid(siteguid)))
                                {

                                    foreach (String webguid in webguids)
                                    {
                                        List<String> listguids = piiItems.Where(item=>item.SubmissionId == subId && item.siteguid == siteguid && item.webguid == webguid).Select(x => new { x.listguid}).GroupBy(x=>new { x.listguid}).   Select(item=>item.First()).Select(item=>item.listguid).ToList();
                                        using (IxcCPWeb web = site.OpenWeb(new Guid(webguid)))
                                        {
                                            foreach (String listguid in listguids) {
                                                // A list's items go to the submission in ascending
                                                // list item number.
                                                List<PIIBatchItem> submissionItems = piiItems.Where(item=>item.SubmissionId == subId && item.siteguid == siteguid && item.webguid == webguid && item.listguid == listguid).OrderBy(item=>item.listItemNo).Select(item=>item).ToList();


                                                IxcCPList list = web.GetListByID(new Guid(listguid));

                                                //submit the batches
                                                List<String> taskLogMsgs = new List<string>();

                                                logMsg = "PIIOperation: Submitting {0} items for List {1} Batch Analysis Id {2}";
                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format(logMsg, submissionItems.Count.ToString(), list.Title, subId), SDASwitch);

                                                // profileSubmission holds every submission id,
                                                // because GetFileForSubmissions adds one for each
                                                // row it reads.
                                                SubmitComplianceBatchAnalysis(submissionItems , list, taskLogMsgs, profileSubmission[subId]);

                                                //write task detail
                                                xcSecurity.RunWithElevatedPrivileges(() =>
                                                {
                                                    foreach (var taskLogMsg in taskLogMsgs)
                                                    {
                                                        OperationBase.TaskWriter.WriteTaskDetail(subId, dbman, list, taskLogMsg);
                                                    }
                                                });

                                                logMsg = "PIIOperation: Submitted Batch analysis for List {0}; #files processed: {1}";
                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format(logMsg, list.Title, submissionItems.Count.ToString()), SDASwitch);
                                            }
                                        }
                                    }
                                
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered Submit Pending results  " + ex.ToString(), PIICommon.SDASwitch);
            }
            return iRecords;
        }
        
        //gets the text representation of a listitem
        private static string GetTxtData(IxcCPListItem listItem, int isAttachment)
        { 

            List<String> paraList = new List<String>();
            IEnumerable<IxcCPField> FieldList;
            // Only an item marked with attachment value 2 has its fields read; any other value
            // gives an empty string.
            if (isAttachment == 2)
            {
                //attachment
                String fldname = String.Empty;
                // Because && binds tighter than ||, text fields are taken even when hidden, while
                // note fields are taken only when not hidden.
                FieldList = from F in listItem.Fields
                            where F.FieldType == SPFieldType.Text || F.FieldType == SPFieldType.Note && !F.Hidden
                            select F;
                try
                {
                    foreach (IxcCPField fld in FieldList)
                    {
                        fldname = fld.InternalName;
                        // Each value is cast to string. A value of another type throws, which ends
                        // the loop, and the text of the fields read before it is still returned.
                        paraList.Add((string)listItem.GetFieldValue(fldname));
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Process fieldname: FldType : Title - " + fld.FieldType.ToString() + " : " + fld.Title + "; internalName - " + fldname, SDASwitch);
                    }
                }
                catch (Exception icgex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "error reading fields: fieldname " + fldname + "; ex: " + icgex.ToString(), SDASwitch);
                }
                finally
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "List Item text: " + paraList, SDASwitch);
                }
            }

            if (paraList.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                // Field texts are joined with commas: "Title,Notes" for two fields.
                return string.Join(",", paraList.ToArray());
            }
        }

        private static List<PendingSubmissions> GetPendingSubmissions(string CONNAME, WebDataManager dbman)
        {
            List<PendingSubmissions> retResults = new List<PendingSubmissions>();

            CPSqlDataReader dr = null;
            Dictionary<String, Object> parSqlVars = new Dictionary<string, object>();
            try { 

                // Only submissions with status Pending are read.
                parSqlVars.Add("@Status", "Pending");
                dr = dbman.GetDatareader(CONNAME, "SQL", "GET_SUBMISSIONS_FOR_RETURN_PROCESS_BY_STATUS", parSqlVars);
                while (dr.Read())
                {
                    // The casts unbox the counts, so each column must come back as an int; a null
                    // or another type throws, and the rows collected so far are returned.
                    int iSubmitted = (int)(dr["Submitted"]);
                    int iPending = (int)(dr["Pending"]);
                    int iInProgress = (int)(dr["InProgress"]);
                    int iInQueue = (int)(dr["InQueue"]);
                    // A submission is kept only when at least one of its Submitted, InProgress or
                    // InQueue counts is nonzero. With Pending 3 and Submitted 2 the total is 5,
                    // which differs from 3, so it is kept; with Pending 4 and the others 0 it is
                    // skipped.
                    int iProcessed = iPending + iSubmitted + iInProgress + iInQueue;
                    if(iPending != iProcessed)
                    {
                        PendingSubmissions submitInfo = new PendingSubmissions();
                        submitInfo.SubmissionId = (dr["cpPiiSubmissionId"]).ToString();
                        submitInfo.RuleId = (dr["cpPiiRuleId"]).ToString();
                        submitInfo.UserId = (dr["UserId"]).ToString();
                        submitInfo.subType = (dr["SubmissionType"]).ToString();
                        submitInfo.TotalDocsSubmitted = (int)(dr["Submitted"]);
                        retResults.Add(submitInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), PIICommon.SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            return retResults;

        }
        private static List<PendingFileSubmissions> GetPendingFileSubmissions(string CONNAME, WebDataManager dbman)
        {
            List<PendingFileSubmissions> retResults = new List<PendingFileSubmissions>();

            CPSqlDataReader dr = null;
            Dictionary<String, Object> parSqlVars = new Dictionary<string, object>();
            // Every column is copied as text, and no parameter is passed, so the statement alone
            // decides which file submissions are returned.
            try
            {
                dr = dbman.GetDatareader(CONNAME, "SQL", "GET_FILE_SUBMISSIONS_FOR_RETURN", parSqlVars);
                while (dr.Read())
                {
                    PendingFileSubmissions submitInfo = new PendingFileSubmissions();
                    submitInfo.SubmissionId = (dr["cpPiiSubmissionId"]).ToString();
                    submitInfo.RuleId = (dr["cpPiiRuleId"]).ToString();
                    submitInfo.UserId = (dr["UserId"]).ToString();
                    submitInfo.subType = (dr["SubmissionType"]).ToString();
                    submitInfo.DocSubmissionId = (dr["cpDocPiiSubmissionId"]).ToString();
                    submitInfo.Status = (dr["Status"]).ToString();
                    submitInfo.SITEGUID = (dr["SITEGUID"]).ToString();
                    submitInfo.WEBGUID = (dr["WEBGUID"]).ToString();
                    submitInfo.LISTGUID = (dr["LISTGUID"]).ToString();
                    submitInfo.ListItemNo = (dr["ListItemNo"]).ToString();
                    submitInfo.Attachment = (dr["Attachment"]).ToString();
                    retResults.Add(submitInfo);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning, and the file submissions read before it are
                // returned.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), PIICommon.SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            return retResults;

        }

    }
}
