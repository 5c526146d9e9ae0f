/*
 * Polls the database for scan work that is still outstanding, gets its results through
 * CAResultsHelper, and writes them into the submission, return and search-term tables. It can then
 * stamp a ScanResult column on SharePoint list items and apply rule actions such as quarantine,
 * deletion and alert e-mails. The constructor reads the app settings and opens the one connection
 * that every query here uses, and Dispose releases it. ProcessPendingFileResults works per
 * document submission in batches of up to 1000 ids. ProcessPendingResults works per job and hands
 * each JobSummaryInfo to UpdateTheJobResult. Rule actions flow through TakeActionsProcess, then
 * ApplyPiiRule for each document, then SendEmailBySeverityLevel for each severity bucket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using ConfigFrameWork;
using Logger;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using static ConfigFrameWork.ServiceConfiguration;
using System.Diagnostics;
using System.Data.SqlClient;

namespace CPCACommon
{
    /// <summary>
    /// Each instance owns one database connection, created in SetProperties and released by
    /// Dispose. Every read and write below goes through that connection and through the settings
    /// list loaded at construction, so an instance cannot be used after Dispose.
    /// </summary>
    public class CAResultsDAO : DataLayerBase, IDisposable
    {
        private bool alreadyDisposed = false;
        /// <summary>
        /// Holds the string form of the Guid given to the constructor; SetProperties assigns it as
        /// its last step.
        /// </summary>
        private string threadGuid { get; set; }
        private string _ComplianceResultsURL { get; set; }
        private string _ComplianceAPIResultsMethod { get; set; }
        /// <summary>
        /// When true, each processed result also writes the ScanResult column on the matching
        /// SharePoint list items through UpdateListItemsWithReturnResults.
        /// </summary>
        private bool _AutomaticComplianceUpdateOfListItems { get; set; }
        private string _ServiceAcctName { get; set; }
        private int _ServiceAcctId { get; set; }
        /// <summary>
        /// When true, both batch entry points return at once without touching the database;
        /// SetProperties also makes it true when the setting is missing or empty.
        /// </summary>
        private bool _IsCPUsingTimerJob { get; set; }
        /// <summary>
        /// Gates the decrypt-in-place step that ProcessPendingFileResults runs for submissions of
        /// type "Single".
        /// </summary>
        private bool _IsFileEncryptionEnabled { get; set; }
        /// <summary>
        /// Passphrase handed to DataConversion.CryptBytes by SwapEncryptedForDecrypted.
        /// </summary>
        private string _EncryptionPassphrase { get; set; }
        /// <summary>
        /// Set only by the two-argument constructor; the one-argument constructor leaves it null.
        /// </summary>
        public ServiceConfig _ConfigSettings { get; set; }

        /// <summary>
        /// All setup is in SetProperties, so constructing an instance already loads settings, opens
        /// the connection object and looks up the service account.
        /// </summary>
        public CAResultsDAO(Guid theThread)
        {
            SetProperties(theThread);
        }

        /// <summary>
        /// The config object is stored before SetProperties runs; apart from that this behaves like
        /// the one-argument constructor.
        /// </summary>
        public CAResultsDAO(Guid theThread, ServiceConfig Cfg)
        {
            _ConfigSettings = Cfg;
            SetProperties(theThread);
        }

        /// <summary>
        /// Loads settings and builds the connection. Every lookup uses SingleOrDefault(...).Value.
        /// A name missing from the returned list therefore makes .Value run on null and throw, and
        /// a name returned twice makes SingleOrDefault throw, so either case fails the constructor.
        /// </summary>
        private void SetProperties(Guid theThread)
        {

            // We will only process pending results and pass them to CAServerObject library
            // All other Actions are handled by CAServerObject library
            _IsFileEncryptionEnabled = false;
            _EncryptionPassphrase = "";

            // Every setting read later through the shared settings list must be named here,
            // including the three e-mail body templates that ApplyPiiRule reads long after
            // construction.
            List<string> appSettingsList = new List<string>
                {"ComplianceClientId","ComplianceAuthURL",
                  "ISSCMBYTIMERJOBENABLED",
                  "xcAdminConnectionString", "ComplianceResultsURL", "ComplianceAPIResultsMethod", "AutomaticComplianceUpdateOfListItems",
                  "ComplianceMildLevelThreatsEmailBody", "ComplianceModerateLevelThreatsEmailBody",
                  "ComplianceSevereLevelThreatsEmailBody"};
            // The result is kept in the shared settings field so later methods, notably
            // ApplyPiiRule, can read the same values without another lookup.
            settings = SharePointHelper.getAppSettings(appSettingsList);

            // Setup database connection
            dbconnectionstring = settings.SingleOrDefault(s => s.Name == "xcAdminConnectionString").Value;
            // The same connection string is also placed in a static property of SharePointHelper;
            // being static, it is shared across all instances in the process.
            SharePointHelper.ControlPointConnectionString = dbconnectionstring;

            // This connection object serves every GetDatareaderWParms, executeNonQuery and insert
            // call in the class until Dispose nulls it.
            oConnection = new dbConnection(dbconnectionstring);

            // Get the list of pending submissions
            _ComplianceResultsURL =  settings.SingleOrDefault(s => s.Name == "ComplianceResultsURL").Value;
            _ComplianceAPIResultsMethod = settings.SingleOrDefault(s => s.Name == "ComplianceAPIResultsMethod").Value;
            // The raw setting text is turned into a bool by DataConversion before it is stored.
            _AutomaticComplianceUpdateOfListItems = DataConversion.xc2Bool(settings.SingleOrDefault(s => s.Name == "AutomaticComplianceUpdateOfListItems").Value);
            String _IsCPUsingTimerJobStr = settings.SingleOrDefault(s => s.Name == "ISSCMBYTIMERJOBENABLED").Value;

            // The four values are traced before interpretation so the raw setting text can be seen
            // in the log.
            WriteTrace(TraceLevel.Verbose, $"ComplianceResultsURL {_ComplianceResultsURL}", TraceSwitches.DataLayer);
            WriteTrace(TraceLevel.Verbose, $"ComplianceAPIResultsMethod {_ComplianceAPIResultsMethod}", TraceSwitches.DataLayer);
            WriteTrace(TraceLevel.Verbose, $"AutomaticComplianceUpdateOfListItems {_AutomaticComplianceUpdateOfListItems}", TraceSwitches.DataLayer);
            WriteTrace(TraceLevel.Verbose, $"ISSCMBYTIMERJOBENABLED {_IsCPUsingTimerJobStr}", TraceSwitches.DataLayer);

            // A missing or empty value counts as true. Otherwise only "true" after trimming and
            // lower-casing counts: " True " gives true, while "false" or "yes" give false.
            _IsCPUsingTimerJob = string.IsNullOrEmpty(_IsCPUsingTimerJobStr) || _IsCPUsingTimerJobStr.Trim().ToLower() == "true";

            // The account name is resolved from SharePointHelper and its user id is stored;
            // ProcessPendingFileResults passes that id to ProcessFileSubmissionList.
            _ServiceAcctName = SharePointHelper.getControlPointAppPoolAccount();
            _ServiceAcctId = this.GetAccountUserId(_ServiceAcctName);
            threadGuid = theThread.ToString();
        }

        /// <summary>
        /// Releases the shared connection and clears the field, after which every method that
        /// queries the database cannot run on this instance.
        /// </summary>
        public void Dispose()
        {
            oConnection.Dispose();
            oConnection = null;
        }

        /// <summary>
        /// Handles outstanding work per document submission. It reads the pending rows, asks the
        /// helper for results in batches of up to 1000 ids, and writes each changed result. It then
        /// runs the rule actions and closes the job once no document in it is still outstanding.
        /// </summary>
        public void ProcessPendingFileResults()
        {
            // With the timer-job flag on, nothing is read or written.
            if (this._IsCPUsingTimerJob)
            {
                WriteTrace(TraceLevel.Info, "ControlPoint is currently using SharePoint Timer Job to Process CA. Set Configuration setting to false to overide behavior and use windows service to process CA", TraceSwitches.DataLayer);
                return;
            }

            WriteTrace(TraceLevel.Info, "Processing Pending Results..", TraceSwitches.DataLayer);

            // GetPendingFileSubmissions catches its own query errors, so a failed query yields an
            // empty or partial list here rather than an exception.
            List<PendingFileSubmissions> fileList = GetPendingFileSubmissions();

            WriteTrace(TraceLevel.Info, $"{fileList.Count} Submissions returned..", TraceSwitches.DataLayer);

            // With no pending rows the helper is never created and no service call is made.
            if (fileList.Count == 0)
            {
                return;
            }

            // The helper is built with the results URL and method name read in SetProperties.
            CAResultsHelper crh = new CAResultsHelper(_ComplianceResultsURL, _ComplianceAPIResultsMethod);

            // Ids are lower-cased before de-duplication, so "ABC" and "abc" count once; the same
            // lower-casing is used when matching results back at 127.
            List<string> uniqueList = fileList.Select(item => item.DocSubmissionId.ToLower()).Distinct().ToList();

            // Iteration counter used only in the trace text; it starts at 1 and rises once per
            // chunk.
            int i = 1;
            // Chunks of 1000 ids: with 2500 ids, ct takes 0, 1000 and 2000, giving chunks of 1000,
            // 1000 and 500.
            for(int ct = 0; ct < uniqueList.Count; ct += 1000)
            { 
                var chunkList = uniqueList.Skip(ct).Take(1000).ToList();

                // A chunk whose FilesResults is null or empty is skipped entirely, with no status
                // check for its jobs.
                FileSummaryInfo filesDone = crh.ProcessFileSubmissionList(chunkList, _ServiceAcctId);
                if (filesDone.FilesResults != null && filesDone.FilesResults.Count > 0)
                {
                    WriteTrace(TraceLevel.Info, $"{filesDone.FilesResults.Count} Results to update for iteration{i}..", TraceSwitches.DataLayer);

                    foreach (var fsr in filesDone.FilesResults)
                    {
                        try
                        {
                            // The result is matched to its pending row by case-insensitive id. Any
                            // exception while handling one result, including a lookup that finds
                            // no row or more than one, is caught at 167 and only logged, so the
                            // loop goes on with the next result.
                            PendingFileSubmissions fileInfo = fileList.Where(item => item.DocSubmissionId.ToLower() == fsr.FileID.ToLower()).SingleOrDefault();
                            // The result is written only when its status differs from the stored
                            // one; an unchanged status skips the write, the decryption and the
                            // rule, but the job-status check below still runs.
                            if(fsr.Status != fileInfo.Status)
                            {
                                // Process the results
                                this.ProcessFileScanResult(fsr, fileInfo.SubmissionId);

                                // ProcessFileScanResult receives the job id (SubmissionId) so that
                                // its list-item pass covers the whole job.
                                if (_IsFileEncryptionEnabled)
                                {
                                    // The decrypt step runs only for submissions of type "Single"
                                    // and only after the result has been written.
                                    if (fileInfo.subType == "Single")
                                    {
                                        this.SwapEncryptedForDecrypted(fileInfo.SITEGUID, fileInfo.WEBGUID,
                                            fileInfo.LISTGUID, fileInfo.ListItemNo);
                                    }
                                }

                                //process rule if attached
                                if (!string.IsNullOrEmpty(fileInfo.RuleId))
                                {
                                    // Rule actions run only for the three severity levels that
                                    // carry action XML; any other value, such as "Passed",
                                    // triggers nothing. TakeActionsProcess works on every analysed
                                    // document of the job and skips those already in
                                    // cpPiiActionsTaken.
                                    if (fsr.SeverityLevel == "Severe" || fsr.SeverityLevel == "Moderate" || fsr.SeverityLevel == "Mild")
                                    {
                                        // Traces the severity and rule id before the rule is
                                        // applied.
                                        WriteTrace(TraceLevel.Verbose, "After processing policy result, last status, rule= " + fsr.SeverityLevel + "  " + fileInfo.RuleId, TraceSwitches.DataLayer);

                                        // The empty string is the ruleName argument; the rule
                                        // itself is looked up by its id.
                                        this.TakeActionsProcess(fileInfo.SubmissionId, "", fileInfo.RuleId);
                                    }
                                }
                            }

                            //check if job status needs updating
                            string jobStatus = this.GetJobDocsCount(fileInfo.SubmissionId.ToString()) > 0 ? "Pending" : "Received";
                            // GetJobDocsCount counts documents of the job still in Send pending,
                            // Submitted, In Progress or a Queue-prefixed status. Only at zero is
                            // the job marked Received, with a duration of 1, and a cpPiiReturn row
                            // inserted with empty JSON, duration 1 and one file processed.
                            if (jobStatus == "Received")
                            {
                                //Update the Scan status on to a completed state
                                this.UpdatePiiSubStatusDuration(jobStatus, 1, fileInfo.SubmissionId);

                                //Add a record to cpPiiReturn table so CA results page can self load the results; 
                                this.InsertPiiFileReturn(fileInfo.SubmissionId, "", 1, 1);
                            }
                        }
                        catch(Exception ex)
                        {
                            // Failures are logged at Warning level only; the remaining results of
                            // the chunk are still processed.
                            WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
                        }
                    }
                }
                // Advances the iteration number shown in the trace for the next chunk.
                i = i + 1;
            }
        }

        /// <summary>
        /// Writes one file result and its sub-files to the database inside a try, then updates the
        /// list items of the job outside that try. The list step therefore runs even when the
        /// database step throws part-way.
        /// </summary>
        public void ProcessFileScanResult(FileScanResult fsr, string JobId)
        {
            #region database updates

            try
            {
                // The status written here is cut to 49 characters when longer than 50 (see
                // UpdatePIISubDoc).
                this.UpdatePIISubDoc(fsr.Status, fsr.FileID);
                WriteTrace(TraceLevel.Verbose, "After UpdatePIISubDoc  " + fsr.FileID, TraceSwitches.DataLayer);

                // Inserts or updates the cpDocPiiReturn row for this submission and document.
                this.UpdateCpDocPIIReturn(fsr);
                WriteTrace(TraceLevel.Verbose, "After call to update return method. Severity: " + fsr.SeverityLevel, TraceSwitches.DataLayer);

                // new Guid(fsr.FileID) throws on a non-Guid id; the catch at 223 logs it and the
                // sub-file updates below are skipped.
                if(fsr.SearchTerms.Count > 0)
                {
                    this.CreateSearchTerms(new Guid(fsr.FileID), fsr.SearchTerms);
                }


                // Sub-files are written as separate documents of type Attachment 4, created or
                // matched under the parent's submission.
                if (fsr.SubFiles.Count > 0)
                {
                    WriteTrace(TraceLevel.Verbose, $"FileId: {fsr.FileID}, Files: {fsr.SubFiles.Count}", TraceSwitches.DataLayer);

                    foreach (var fi in fsr.SubFiles)
                    {
                        // The parent's FileID is copied onto each sub-file because the attachment
                        // SQL finds the parent document and job through that id, and matches the
                        // attachment row only by file name.
                        fi.FileID = fsr.FileID;
                        // Stays empty when a sub-file has no search terms, so the SQL adds no
                        // cross-reference rows.
                        string searchTermString = "";
                        
                        if(fi.SearchTerms.Count > 0)
                        {
                            // Terms are joined with commas, for example 3, 17 and 42 become
                            // "3,17,42", which the attachment SQL splits again on commas.
                            searchTermString = String.Join(",", fi.SearchTerms.Select(n => n.ToString()).ToArray());
                        }

                        // The call returns true when executeNonQuery reports a value above -1;
                        // either outcome is only traced.
                        if (this.UpdatePIISubDocAttachments(fi, searchTermString))
                        {
                            WriteTrace(TraceLevel.Verbose, "Successful Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email. cpDocPiiSubmissionId = " + fsr.FileID, TraceSwitches.DataLayer);
                        }
                        else
                        {
                            WriteTrace(TraceLevel.Verbose, "Failed to Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email. cpDocPiiSubmissionId = " + fsr.FileID, TraceSwitches.DataLayer);
                        }
                    }
                }

                // One summary trace line per processed file, written after all its database
                // updates.
                WriteTrace(TraceLevel.Verbose, $"FileId: {fsr.FileID}, FileName: {fsr.FileName}, Result: {fsr.SeverityLevel}, Score: {fsr.WeightNumber.ToString()}, Status: {fsr.Status}", TraceSwitches.DataLayer);

            }
            catch (Exception ex)
            {
                // Errors here are logged at Error level and do not stop the list-item update
                // below.
                WriteTrace(TraceLevel.Error, "PIIOperation: Exception while parsing pii returned result. " + ex.ToString(), TraceSwitches.DataLayer);
            }
            #endregion

            #region Update ListItems with scan status
            //Update the ListItem with scan status : to be done only for web/list/regular files and not network/email attachments
            int nbrItemsUpdated = 0;
            // Runs only when automatic list-item updates are enabled, and covers every analysed
            // document of the job, not just this file.
            if (this._AutomaticComplianceUpdateOfListItems)
            {
                // Returns the number of list-item writes made for the job.
                nbrItemsUpdated = this.UpdateListItemsWithReturnResults(JobId);
                WriteTrace(TraceLevel.Verbose, "After updating lists with PII, updates = " + nbrItemsUpdated.ToString(), TraceSwitches.DataLayer);
            }
            #endregion
        }

        /// <summary>
        /// Handles outstanding work per job. It reads the Pending jobs that still have outstanding
        /// documents, asks the helper for their results, and passes each job result to
        /// UpdateTheJobResult.
        /// </summary>
        public void ProcessPendingResults()
        {
            if (this._IsCPUsingTimerJob)
            {
                WriteTrace(TraceLevel.Info, "ControlPoint is currently using SharePoint Timer Job to Process CA. Set Configuration setting to false to overide behavior and use windows service to process CA", TraceSwitches.DataLayer);
                return;
            }

            WriteTrace(TraceLevel.Info, "Processing Pending Results..", TraceSwitches.DataLayer);

            // Only jobs with ResultStatus Pending and at least one document still Submitted, In
            // Progress or Queue-prefixed come back.
            List<PendingSubmissions> subsList = GetPendingScanSubmissions();

            WriteTrace(TraceLevel.Info, $"{subsList.Count} Submissions returned..", TraceSwitches.DataLayer);

            if (subsList.Count == 0)
            {
                return;
            }

            CAResultsHelper crh = new CAResultsHelper(_ComplianceResultsURL, _ComplianceAPIResultsMethod);

            // The helper receives the whole job list at once, with no chunking as in
            // ProcessPendingFileResults.
            List<JobSummaryInfo> resultsList = crh.ProcessSubmissionList(subsList);

            WriteTrace(TraceLevel.Info, $"{resultsList.Count} Results to update..", TraceSwitches.DataLayer);

            if (resultsList.Count > 0)
            {
                // UpdateTheJobResult has no catch of its own, so an exception raised there leaves
                // this loop, and the remaining job results are not processed.
                foreach (JobSummaryInfo jsi in resultsList)
                {
                    this.UpdateTheJobResult(jsi);
                }
            }
        }


        /// <summary>
        /// Fetches results for one job and records only their search terms; statuses and return
        /// rows are not touched here. It runs whatever the timer-job flag says.
        /// </summary>
        public void ProcessPendingResultsByJob(string JobId)
        {
            // GetPendingScanSubmissionByJobId returns an empty object when no row matches or the
            // query fails, so an empty SubmissionId ends the call.
            PendingSubmissions pendingSubmissionByJob = this.GetPendingScanSubmissionByJobId(JobId);
            if (string.IsNullOrEmpty(pendingSubmissionByJob.SubmissionId))
            {
                return;
            }

            // Unlike the batch methods, this path does not require the job to have outstanding
            // documents.
            CAResultsHelper crh = new CAResultsHelper(this._ComplianceResultsURL, _ComplianceAPIResultsMethod);

            // The helper result may be null, in which case nothing is written.
            JobSummaryInfo resultsList = crh.ProcesstheSubmissionReceipt(pendingSubmissionByJob);

            if (resultsList != null)
            {
                foreach (var item in resultsList.FilesResults)
                {
                    // Each FileId must parse as a Guid; a non-Guid id throws, and this method does
                    // not catch it.
                    this.CreateSearchTerms(new Guid(item.FileId), item.SearchTerms);
                }
            }
        }

        /// <summary>
        /// Returns the search-term ids already linked to a document submission. A non-Guid id or a
        /// query error is logged, and the list read so far is returned, possibly empty.
        /// </summary>
        public List<int> GetCachedSearchTerms(string cpDocPiiSubmissionId)
        {
            List<int> results = new List<int>();
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {
                dicItems.Add("@CPDOCPIISUBMISSIONID", new Guid(cpDocPiiSubmissionId));
                // The id is passed as a Guid parameter rather than as text.
                dr = GetDatareaderWParms(@"SELECT SearchTermId FROM cpPiiDocSearchTermXref Where cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID", dicItems);
                while (dr.Read())
                    results.Add(Convert.ToInt32(dr["SearchTermId"].ToString()));

                dr.Close();
            }
            catch (Exception ex)
            {
                // Logged at Warning level; callers receive the list as filled so far.
                WriteTrace(TraceLevel.Warning, "Problem encountered getting Search Terms  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }
            return (results);
        }

        /// <summary>
        /// Inserts only the terms not already linked. With cached [3, 5] and terms [3, 7, 7] the
        /// new list is [7, 7]: cached values are filtered out, but repeats within terms are not
        /// merged, so each repeat is inserted.
        /// </summary>
        public void CreateSearchTerms(Guid docSubmissionId, List<int> terms)
        {
            // The cache is read once per call, before any insert, so terms inserted in this loop
            // are not in it.
            List<int> cachedterms = this.GetCachedSearchTerms(docSubmissionId.ToString());

            List<int> NewSearchTerms = terms.Where(p2 => cachedterms.Any(p1 => p1 == p2) == false).ToList();

            if (NewSearchTerms.Count > 0)
            {
                foreach (int term in NewSearchTerms)
                {
                    // The formatted text is used only for the trace line below; nothing is sent.
                    string email = string.Format("File {0}, Term {1}", docSubmissionId, term);
                    WriteTrace(TraceLevel.Verbose, email, TraceSwitches.DataLayer);
                    // One insert statement per new term.
                    this.InsertFileSearchTermXref(docSubmissionId, term);
                }
            }

            return;
        }

        /// <summary>
        /// Reads every document submission still in Submitted, In Progress or Queued, oldest job
        /// first. A query error is logged and the rows read so far are returned.
        /// </summary>
        public List<PendingFileSubmissions> GetPendingFileSubmissions()
        {
            List<PendingFileSubmissions> fileList = new List<PendingFileSubmissions>();

            SqlDataReader dr = null;
            try
            {
                // Each row is one document submission joined to its job and document. Rows with
                // Attachment 4, the child documents that the attachment SQL creates, are left out,
                // so only parent documents are polled. The status test is exact, so other
                // Queue-prefixed values are not included here.
                dr = GetDatareaderWParms(@"select s.cpPiiSubmissionId, s.Inserted, s.SubmissionType, s.cpPiiRuleId, s.UserId, sd.cpDocPiiSubmissionId, sd.Status, d.SITEGUID, d.WEBGUID, d.LISTGUID, d.ListItemNo, d.Attachment
   from cpPiiSubmission s, cpDocPiiSubmission sd, cpdocpii d (NOLOCK) 
  where sd.cpPiiSubmissionId = s.cpPiiSubmissionId 
    and d.cpDocPiiID = sd.cpDocPiiID
  	and sd.Status in ('Submitted', 'In Progress', 'Queued') 
    and d.Attachment <> 4 
  Order by s.Inserted ASC", new Dictionary<string, object>());

                while (dr.Read())
                {
                    // Every column is read through ToString, so a database NULL becomes an empty
                    // string. For example, a job with no rule gives RuleId "", which the
                    // IsNullOrEmpty check in ProcessPendingFileResults treats as "no rule".
                    PendingFileSubmissions fileInfo = new PendingFileSubmissions();
                    fileInfo.SubmissionId = dr["cpPiiSubmissionId"].ToString();
                    fileInfo.RuleId = dr["cpPiiRuleId"].ToString();
                    fileInfo.UserId = dr["UserId"].ToString();
                    fileInfo.subType = dr["SubmissionType"].ToString();
                    fileInfo.DocSubmissionId = dr["cpDocPiiSubmissionId"].ToString();
                    fileInfo.Status = dr["Status"].ToString();
                    fileInfo.SITEGUID = dr["SITEGUID"].ToString();
                    fileInfo.WEBGUID = dr["WEBGUID"].ToString();
                    fileInfo.LISTGUID = dr["LISTGUID"].ToString();
                    fileInfo.ListItemNo = dr["ListItemNo"].ToString();
                    fileInfo.Attachment = dr["Attachment"].ToString();
                    
                    // Rows are added in reader order, so the list keeps the oldest-job-first
                    // ordering of the query.
                    fileList.Add(fileInfo);
                }
            }
            catch (Exception ex)
            {
                // On a query or read error the partial list is still returned by the code after
                // finally.
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            return (fileList);
        }


        /// <summary>
        /// Reads jobs whose ResultStatus is Pending together with a count of their outstanding
        /// documents, oldest first; a query error is logged and the jobs read so far are returned.
        /// </summary>
        public List<PendingSubmissions> GetPendingScanSubmissions()
        {
            List<PendingSubmissions> lstJobs = new List<PendingSubmissions>();

            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {

                // The status is a parameter, bound to the fixed value "Pending".
                dicParm.Add("@Status", "Pending");

                // The subquery counts documents in Submitted or In Progress, or with any status
                // starting with "Queue". Send pending is not counted here, although
                // GetJobDocsCount does count it.
                dr = GetDatareaderWParms(@"select cpPiiSubmissionId, SubmissionName, SubmissionText, Inserted, SubmissionType, ScanDuration, JobScope, cpPiiRuleId, UserId,
                                                                        (Select Count(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc 
                                                                            Where doc.cpPiiSubmissionId = s.cpPiiSubmissionId and (doc.Status in ('Submitted', 'In Progress') or doc.status like 'Queue%')) as Submitted 
                                                                            from cpPiiSubmission s WITH (NOLOCK) where ResultStatus = @Status Order by s.Inserted ASC", dicParm);

                while (dr.Read())
                {
                    //Are there any docs in submission
                    if ((int)dr["Submitted"] > 0)
                    {
                        // Jobs whose count is zero are left out even though their ResultStatus is
                        // still Pending.
                        PendingSubmissions ps = new PendingSubmissions();
                        ps.SubmissionId = dr["cpPiiSubmissionId"].ToString();
                        ps.RuleId = dr["cpPiiRuleId"].ToString();
                        ps.UserId = dr["UserId"].ToString();
                        ps.subType = dr["SubmissionType"].ToString();
                        // The count is read by direct cast to int, the type COUNT returns.
                        ps.TotalDocsSubmitted = (int)dr["Submitted"];
                        lstJobs.Add(ps);
                    }
                }

                dr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }

            // Returns the jobs collected so far, even after a logged error.
            return (lstJobs);

        }


        /// <summary>
        /// Same query as GetPendingScanSubmissions but for one job id, with no status filter and no
        /// requirement that documents be outstanding. A non-Guid JobId or a query error is logged
        /// and an empty object is returned.
        /// </summary>
        public PendingSubmissions GetPendingScanSubmissionByJobId(string JobId)
        {
            PendingSubmissions jInfo = new PendingSubmissions();
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {

                // new Guid throws on a malformed id; the catch below handles it, leaving every
                // field of the result unset.
                dicParm.Add("@JobId", new Guid(JobId));

                dr = GetDatareaderWParms(@"select cpPiiSubmissionId, SubmissionName, SubmissionText, Inserted, SubmissionType, ScanDuration, JobScope, cpPiiRuleId, UserId,
                                                                (Select Count(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc 
                                                                    Where doc.cpPiiSubmissionId = s.cpPiiSubmissionId and (doc.Status in ('Submitted', 'In Progress') or doc.status like 'Queue%')) as Submitted 
                                                                    from cpPiiSubmission s WITH (NOLOCK) where cpPiiSubmissionId=@JobId Order by s.Inserted ASC", dicParm);

                // Only the first row is read; the filter is on the job id.
                if (dr.Read())
                {

                    jInfo.SubmissionId = dr["cpPiiSubmissionId"].ToString();
                    jInfo.RuleId = dr["cpPiiRuleId"].ToString();
                    jInfo.UserId = dr["UserId"].ToString();
                    jInfo.subType = dr["SubmissionType"].ToString();
                    // TotalDocsSubmitted comes from the same outstanding-document count as in the
                    // list query.
                    jInfo.TotalDocsSubmitted = (int)dr["Submitted"];

                }

                dr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }

            return (jInfo);

        }

        /// <summary>
        /// Returns one entry per return row of the job's document submissions, carrying the
        /// document, return and submission ids and the severity. A query error is logged and the
        /// entries read so far are returned.
        /// </summary>
        public List<JobFileReview> GetDocReviewedByJobId(String JobId)
        {
            List<JobFileReview> fileResults = new List<JobFileReview>();
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {
                // The job id goes in as a string parameter.
                dicParm.Add("@cpPiiSubmissionId", JobId);
                string sqlExec = @"select pr.cpDocPiiId, pr.SeverityLevel, pr.cpDocPiiReturnId, pr.cpDocPiiSubmissionID 
                                                    from cpDocPiiReturn pr, cpDocPiiSubmission ps1 
                                                    where ps1.cpDocPiiSubmissionId = pr.cpDocPiiSubmissionId 
                                                    and ps1.cpPiiSubmissionId = @cpPiiSubmissionId";
                dr = GetDatareaderWParms(sqlExec, dicParm);

                while (dr.Read())
                {
                    JobFileReview fileResult = new JobFileReview()
                    {
                        cpDocPiiSubmissionID = dr["cpDocPiiSubmissionID"].ToString(),
                        cpDocPiiID = dr["cpDocPiiId"].ToString(),
                        cpDocPiiReturnId = dr["cpDocPiiReturnId"].ToString(),
                        SeverityLevel = dr["SeverityLevel"].ToString()
                    };
                    fileResults.Add(fileResult);
                }

                dr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }

            return (fileResults);
        }


        /// <summary>
        /// Writes one job's results in a fixed order. It stores the raw JSON row, then handles file
        /// ids that occur more than once, then the remaining results, then the job status, and
        /// finally the optional list-item pass. The job status is computed only after every
        /// document row has been updated, so the outstanding count reflects this batch.
        /// </summary>
        public void UpdateTheJobResult(JobSummaryInfo jsi)
        {
            // Store the JSON result of the job
            this.InsertPiiFileReturn(jsi);

            // Check for duplicate results
            var dupList = (from x in jsi.FilesResults
                        group x by x.FileId into g
                        where g.Count() > 1
                        select g.Key).ToList();

            // dupList holds file ids that appear more than once in the results. With ids A, B, B,
            // dupList is [B]: both B entries go through this branch and A goes through the normal
            // branch below.
            if (dupList.Count > 0)
            {
                foreach (string id in dupList)
                {
                    // The stored file name of the submission, or "" when none is found; it decides
                    // which duplicate entry is the parent.
                    string fileName = GetSubmissionDocRec(id);
                    //  Loop thru them
                    List<JobScanResult> fileProblems = jsi.FilesResults.Where(x => x.FileId == id).ToList();
                    WriteTrace(TraceLevel.Verbose, $"FileId: {id}, Files: {fileProblems.Count}", TraceSwitches.DataLayer);

                    foreach (JobScanResult fi in fileProblems)
                    {

                        // The comparison is exact and case-sensitive. An entry whose name differs
                        // from the stored one is treated as an attachment and gets its own child
                        // document rows. The entry that matches updates the parent's status and
                        // return row.
                        if (fi.FileName != fileName)
                        {
                            // The JobScanResult overload writes the attachment's status, return
                            // row and search terms in one SQL batch.
                            this.UpdatePIISubDocAttachments(fi);
                        }
                        else
                        {
                            this.UpdatePIISubDoc(fi.Status, fi.FileId);
                            this.UpdateCpDocPIIReturn(fi);
                        }

                        // Traces each duplicate entry after its writes.
                        WriteTrace(TraceLevel.Verbose, $"FileId: {fi.FileId}, FileName: {fi.FileName}, Result: {fi.SeverityLevel}, Score: {fi.WeightNumber.ToString()}, Status: {fi.Status}", TraceSwitches.DataLayer);
                    }
                }
            }


            #region normal (non-duplicate) results
            // Every result whose id is not in dupList is written to its own submission and return
            // rows.
            foreach (JobScanResult pi in jsi.FilesResults)
            {
                // The Contains test is exact, so the ids here must match those grouped above.
                if(!dupList.Contains(pi.FileId))
                {
                    //Update the Status of this File (pii Analyzed Document)

                    this.UpdatePIISubDoc(pi.Status, pi.FileId);
                    WriteTrace(TraceLevel.Verbose, "After UpdatePIISubDoc  " + pi.FileId, TraceSwitches.DataLayer);


                    this.UpdateCpDocPIIReturn(pi);
                    WriteTrace(TraceLevel.Verbose, "After call to update return method. Severity: " + pi.SeverityLevel, TraceSwitches.DataLayer);


                    // Search terms are linked only for non-duplicate results; for duplicates they
                    // travel inside the attachment SQL.
                    if (pi.SearchTerms.Count > 0)
                    {
                        this.CreateSearchTerms(new Guid(pi.FileId), pi.SearchTerms);
                    }
                }
            }
            #endregion

            //Update the Scan status of job on the cpPiiSubmission table after all results of each doc are processed
            string jobStatus = this.GetJobDocsCount(jsi.JobID) > 0 ? "Pending" : "Received";
            // The job stays Pending while any document is outstanding and becomes Received at
            // zero; the scan duration comes from the job's ExecutionTime.
            this.UpdatePiiSubStatusDuration(jobStatus, jsi.ExecutionTime, jsi.JobID);

            //Update the ListItem with scan status : to be done only for web/list/regular files and not network/email attachments
            int nbrItemsUpdated = 0;

            // The list-item pass runs once per job, after the job status is written.
            if (this._AutomaticComplianceUpdateOfListItems)
            {
                nbrItemsUpdated = this.UpdateListItemsWithReturnResults(jsi.JobID);
                WriteTrace(TraceLevel.Verbose, "After updating lists with PII, updates = " + nbrItemsUpdated.ToString(), TraceSwitches.DataLayer);
            }
        }

        /// <summary>
        /// Counts documents of a job still in Send pending, Submitted or In Progress, or with a
        /// Queue-prefixed status. Callers treat zero as "job finished".
        /// </summary>
        public int GetJobDocsCount(string JobId)
        {
            Dictionary<string, object> dicParm = new Dictionary<string, object>();
            // The job id is bound as a string parameter.
            dicParm.Add("@SubGuid", JobId);

            //Get the count of unscanned docs
            return (CheckForRecords($@"select COUNT(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc WITH (NOLOCK) 
             where  (doc.Status in ('Send pending', 'Submitted', 'In Progress') or doc.status like 'Queue%') and doc.cpPiiSubmissionId = @SubGuid ", dicParm));
        }

        /// <summary>
        /// Returns the stored file name of a document submission, or "" when no row matches or the
        /// query fails; only the fileName column of the row is read.
        /// </summary>
        public string GetSubmissionDocRec(string FileId)
        {
            String returnName = "";
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {
                // The id is bound as a string parameter.
                dicParm.Add("@FileId", FileId);

                string _GetSubmissionDocRec = "Select SiteGuid, WEBGUID, LISTGUID, ListItemNo, cpPiiSubmissionId, d.cpDocPiiID as cpDocPiiID, d.Attachment as attachmentType, d.Url as Url, d.FileName as fileName, d.Title as title \r\n                                                        FROM cpDocPiiSubmission ds, cpDocPii d WHERE ds.cpDocPiiID = d.cpDocPiiID and cpDocPiiSubmissionId = @FileId";

                dr = GetDatareaderWParms(_GetSubmissionDocRec, dicParm);


                // Only the first matching row is used.
                if (dr.Read())
                    returnName = dr["fileName"].ToString();

                dr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }
            return returnName;
        }

        /// <summary>
        /// Returns the cpDocPiiId of a document submission, or "" when none is found. The left join
        /// to cpPiiReturn can give one row per return row of the job, and only the first is read.
        /// </summary>
        public string GetSubmissionDocId(string FileId)
        {
            String returnId = "";
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            SqlDataReader dr = null;
            try
            {
                dicParm.Add("@cpDocPiiSubmissionId", FileId);

                string _GetSubmissionDocRec = "select cpDocPiiId, cpPiiReturnId from cpDocPiiSubmission ds\r\n             left outer join cpPiiReturn s on ds.cpPiiSubmissionId = s.cpPiiSubmissionid where ds.cpDocPiiSubmissionId = @cpDocPiiSubmissionId ";

                dr = GetDatareaderWParms(_GetSubmissionDocRec, dicParm);


                //Get the record after the overloaded insert record for  matching attachment
                if (dr.Read())
                    returnId = dr["cpDocPiiId"].ToString();

                dr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting results  " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }

            }
            return returnId;
        }

        /// <summary>
        /// Returns every document of a job that has a return row, ordered by site, web, list and
        /// item number. UpdateListItemsWithReturnResults depends on that order to see rows of the
        /// same item one after another.
        /// </summary>
        public List<PIIDocumentsAnalyzed> GetDocumentsAnalyzed(string JobId)
        {
            List<PIIDocumentsAnalyzed> AnalyzedDocuments = new List<PIIDocumentsAnalyzed>();
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            dicParm.Add("@cpPiiSubmissionId", JobId);

            SqlDataReader dr = null;
            try
            {
                // Inner joins mean documents without a cpDocPiiReturn row are not returned.
                dr = GetDatareaderWParms(@"select dps.cpPiiSubmissionId, dpr.cpDocPiiSubmissionId, dpr.cpDocPiiID, dpr.cpDocPiiReturnId, dpr.WeightNumber, dpr.SeverityLevel, 
                                                                doc.FARMGUID, doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo, doc.FileName, Url, Attachment
                                                            from cpDocPiiSubmission dps, cpDocPiiReturn dpr, cpDocPii doc 
                                                        where dpr.cpDocPiiSubmissionId = dps.cpDocPiiSubmissionId and dps.cpDocPiiId = doc.cpDocPiiId 
                                                            and dps.cpPiiSubmissionId = @cpPiiSubmissionId
                                                        order by doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo", dicParm);

                while(dr.Read())
                {
                    WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... reading ", TraceSwitches.DataLayer);
                    PIIDocumentsAnalyzed doc = new PIIDocumentsAnalyzed();
                    // Columns are read by direct cast. A NULL in any of them throws
                    // InvalidCastException, which the catch below logs, and the documents read
                    // before it are still returned.
                    doc.cpDocPiiID = (Guid)dr["cpDocPiiId"];
                    doc.cpDocPiiSubmissionId = (Guid)dr["cpDocPiiSubmissionId"];
                    doc.cpDocPiiReturnId = (Guid)dr["cpDocPiiReturnId"];
                    doc.cpPiiSubmissionId = (Guid)dr["cpPiiSubmissionId"];
                    doc.listGuid = (Guid)dr["LISTGUID"];
                    doc.farmGuid = (Guid)dr["FARMGUID"];
                    doc.siteGuid = (Guid)dr["SITEGUID"];
                    doc.webGuid = (Guid)dr["WEBGUID"];
                    doc.listItemNo = (int)dr["ListItemNo"];
                    doc.severityLevel = (string)dr["SeverityLevel"];
                    doc.FileName = (string)dr["FileName"];
                    doc.Url = (string)dr["Url"];
                    // Attachment is converted by DataConversion instead of a direct cast.
                    doc.attachment = DataConversion.xc2Int(dr["Attachment"]);
                    AnalyzedDocuments.Add(doc);
                }
                dr.Close();

            }
            catch (Exception ex)
            {
                // Logged at Warning level; the caller then works with the partial list.
                WriteTrace(TraceLevel.Warning, "Problem encountered getting return items for update " + ex.ToString(), TraceSwitches.DataLayer);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            return (AnalyzedDocuments);
        }

        /// <summary>
        /// Replaces a list item's file content with its decrypted bytes. Opening the site, web,
        /// list or item happens outside the try, so those failures reach the caller. Failures while
        /// reading, decrypting or saving are logged here.
        /// </summary>
        public void SwapEncryptedForDecrypted(string siteguid, string webguid, string listguid, string ItemNo)
        {
            // Convert.ToInt32 throws on a non-numeric item number before anything is opened.
            int ItemNoI = Convert.ToInt32(ItemNo);
            WriteTrace(TraceLevel.Verbose, "Starting SwapEncryptedForDecrypted... start " + ItemNo, TraceSwitches.DataLayer);

            using (SPSite newSite = new SPSite(siteguid))
            {
                using (SPWeb newWeb = newSite.OpenWeb(new Guid(webguid)))
                {
                    // GetList is called with true, the throw-on-missing option.
                    SPList list = newWeb.Lists.GetList(new Guid(listguid), true);
                    SPListItem item = list.GetItemById(ItemNoI);
                    try
                    {
                        // AllowUnsafeUpdates lets SharePoint accept the write without the security
                        // validation of a web request.
                        newWeb.AllowUnsafeUpdates = true;
                        SPFile file = item.File;
                        byte[] docBytesCurrentlyEncrypted = file.OpenBinary();

                        // An empty file is left as it is.
                        if (docBytesCurrentlyEncrypted.Length > 0)
                        {
                            // The last argument false selects the decrypt direction of CryptBytes.
                            byte[] docBytesAfterDecryption = DataConversion.CryptBytes(_EncryptionPassphrase, docBytesCurrentlyEncrypted, false);

                            // The save runs inside DisabledItemEventsScope, as do the other list
                            // writes in this class.
                            using (new DisabledItemEventsScope())
                            {
                                file.SaveBinary(docBytesAfterDecryption);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        WriteTrace(TraceLevel.Error, "Problem Decrypting ListItem " + list.Title + ", " + ItemNo + " " + e.Message, TraceSwitches.DataLayer);
                    }
                    newWeb.Dispose();
                }
                newSite.Dispose();
            }
        }

        /// <summary>
        /// Writes an aggregated severity into the ScanResult column for every analysed item of a
        /// job and returns the number of writes. Documents are grouped site, then web, then list,
        /// with one SPSite and one SPWeb open per group. Any exception ends the whole pass, and the
        /// count so far is returned.
        /// </summary>
        public int UpdateListItemsWithReturnResults(string JobId)
        {
            int nbrItems = 0;
            WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... start " + JobId, TraceSwitches.DataLayer);

            try
            {
                List<PIIDocumentsAnalyzed> AnalyzedDocuments = this.GetDocumentsAnalyzed(JobId);
                if (AnalyzedDocuments.Count > 0)
                {
                    // Distinct site Guids in first-seen order; the grouping by an anonymous type
                    // keeps one entry per site.
                    foreach (Guid siteguid in AnalyzedDocuments.GroupBy(x => new { x.siteGuid }).Select(item => item.First()).Select(item => item.siteGuid).ToList())
                    {
                        // Distinct webs within the current site.
                        List<Guid> webguids = AnalyzedDocuments.Where(item => item.siteGuid == siteguid).GroupBy(x => new { x.webGuid }).Select(item => item.First()).Select(item => item.webGuid).ToList();
                        using (SPSite newSite = new SPSite(siteguid))
                        {
                            foreach (Guid webguid in webguids)
                            {
                                // Distinct lists within the current web.
                                List<Guid> lstGuids = AnalyzedDocuments.Where(item => item.siteGuid == siteguid && item.webGuid == webguid).GroupBy(x => new { x.listGuid }).Select(item => item.First()).Select(item => item.listGuid).ToList();
                                using (SPWeb newWeb = newSite.OpenWeb(webguid))
                                {
                                    foreach (Guid listguid in lstGuids)
                                    {
                                        //process all PII returned for the list of documents
                                        List<PIIDocumentsAnalyzed> lstDocsWithPii = AnalyzedDocuments.Where(item => item.siteGuid == siteguid && item.webGuid == webguid && item.listGuid == listguid).Select(item => item).ToList();
                                        // Item numbers start at 1 in SharePoint, so 0 makes the
                                        // first document of each list start a new aggregate.
                                        int lastItemNo = 0;
                                        string aggregatedSeverityLevels = "";
                                        // True makes the first write in each list check for, and
                                        // if needed create, the ScanResult column.
                                        // UpdateListItemScanStatus returns false afterwards, so
                                        // later items in the same list skip the check. Because the
                                        // flag is declared per list, each list is checked once.
                                        bool needNewListItem = true;
                                        // Decides whether the current aggregate differs from what
                                        // was last written for this item.
                                        bool reviseAggregate = true;
                                        //create a flag that will indicate if a new item needs to be updated in the list_item record,
                                        //intialize it once to avoid default Scan Results field not found error 
                                        foreach (PIIDocumentsAnalyzed doc in lstDocsWithPii)
                                        {

                                            //if multiple pii results are found, create a aggregate of results : mutliple listitems in the same document
                                                    if (doc.listItemNo == lastItemNo)
                                                    {
                                                        // Precedence is Severe over Moderate over Mild over
                                                        // Passed and Undetectable. For rows of item 7
                                                        // arriving as Mild, Severe, Passed, the first starts
                                                        // at Mild and writes it. Severe then replaces it and
                                                        // writes again. Passed cannot lower it, so nothing
                                                        // more is written and item 7 ends as Severe.
                                                        string priorSeverityLevels = aggregatedSeverityLevels;
                                                        // Once Severe is reached, no later row of the same
                                                        // item can change it.
                                                        if (aggregatedSeverityLevels != "Severe")
                                                        {
                                                            if (doc.severityLevel == "Severe")
                                                                aggregatedSeverityLevels = doc.severityLevel;
                                                            else if (doc.severityLevel == "Moderate" && (aggregatedSeverityLevels == "Mild" || aggregatedSeverityLevels == "Passed" || aggregatedSeverityLevels == "Undetectable"))
                                                                aggregatedSeverityLevels = doc.severityLevel;
                                                            else if (doc.severityLevel == "Mild" && (aggregatedSeverityLevels == "Passed" || aggregatedSeverityLevels == "Undetectable"))
                                                                aggregatedSeverityLevels = doc.severityLevel;
                                                        }
                                                        // A row that leaves the aggregate unchanged causes
                                                        // no write, which avoids repeated updates of the
                                                        // same item.
                                                        reviseAggregate = aggregatedSeverityLevels != priorSeverityLevels;
                                                    }
                                                    else
                                                    {
                                                        // A new item number always starts a fresh aggregate
                                                        // from its own severity and is written if it is one
                                                        // of the four accepted values.
                                                        reviseAggregate = true;
                                                        aggregatedSeverityLevels = doc.severityLevel;
                                                    }

                                            // Depends on the query order: rows of one item must be
                                            // consecutive for the aggregate to cover them.
                                            lastItemNo = doc.listItemNo;

                                            if (reviseAggregate) //when multiple items have been raised on the same list item, only after processing the last attachment
                                            {                    //with it's own sensitive data details (older pii records will be processed but resultant logic will cause it to be skipped)
                                                // Only these four values are written. An item whose
                                                // only result is Undetectable, or any other value,
                                                // keeps its current column value.
                                                if (aggregatedSeverityLevels == "Severe" || aggregatedSeverityLevels == "Moderate" || aggregatedSeverityLevels == "Mild" || aggregatedSeverityLevels == "Passed")
                                                {
                                                    newWeb.AllowUnsafeUpdates = true;
                                                    // The list is fetched again for every write; GetList
                                                    // with true throws if the list is gone, which ends
                                                    // the pass.
                                                    SPList list = newWeb.Lists.GetList(listguid, true);
                                                    // nbrItems counts writes, not distinct items: item 7
                                                    // in the example above counts 2.
                                                    needNewListItem = UpdateListItemScanStatus(list, doc.listItemNo, aggregatedSeverityLevels, needNewListItem);
                                                    nbrItems++;

                                                }
                                            }
                                        }//foreach (PIIDocumentsAnalyzed doc in lstDocsWithPii)
                                    }
                                }
                            }
                            newSite.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in any site, web, list or item ends the whole pass, not just the
                // current item.
                WriteTrace(TraceLevel.Error, "Problem encountered updating return items " + ex.ToString(), TraceSwitches.DataLayer);
            }
            WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... end, nbrItems: " + nbrItems.ToString(), TraceSwitches.DataLayer);
            // Number of ScanResult writes made before the pass finished or failed.
            return nbrItems;
        }

        /// <summary>
        /// Sets the ScanResult text column of one list item, first making sure the column exists
        /// when reviewListObject is true. It returns false once that check has been made, or the
        /// value passed in otherwise, so the caller can carry the flag forward.
        /// </summary>
        public bool UpdateListItemScanStatus(SPList list, int itemNo, string severityLevel, bool reviewListObject = true)
        {
            // A missing item makes GetItemById throw before any try in this method, so the
            // exception reaches the caller.
            SPListItem item = list.GetItemById(itemNo);
            // The column setup and the item write both run inside DisabledItemEventsScope.
            using (new DisabledItemEventsScope())
            {
                if (reviewListObject)
                {
                    WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... needNewListItem ", TraceSwitches.DataLayer);
                    bool addColumn = true;
                    // The column is detected by its display title "Scan Result", while the writes
                    // below use the internal name "ScanResult" that the XML gives it.
                    foreach (SPField field in list.Fields)
                    {
                        if (field.Title == "Scan Result")
                        {
                            addColumn = false;
                            break;
                        }
                    }

                    if (addColumn)
                    {
                        WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... addColumn ", TraceSwitches.DataLayer);
                        // Adds an optional text field whose internal and static name is
                        // ScanResult, then saves the list.
                        list.Fields.AddFieldAsXml("<Field Type='Text' DisplayName='Scan Result' Name='ScanResult' StaticName='ScanResult' Required='FALSE' />");
                        list.Update();
                        // The new field is also added to the list's default view and saved there.
                        SPView view = list.DefaultView;
                        view.ViewFields.Add("ScanResult");
                        view.Update();

                        try
                        {
                            // The item is read again after the field change, so the indexer below
                            // sees the new column; a failure is logged and the earlier item is
                            // kept.
                            item = list.GetItemById(itemNo);
                        }
                        catch (Exception exce)
                        {
                            WriteTrace(TraceLevel.Error, "PIIOperation: problem getting item after add Scan Results field for " + list.Title + ", " + itemNo.ToString() + " " + exce.Message, TraceSwitches.DataLayer);
                        }
                    }

                    // Set so the caller stops re-checking the column for this list.
                    reviewListObject = false;
                    WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... update ListItem " + severityLevel, TraceSwitches.DataLayer);

                }

                try
                {
                    string fieldName = "ScanResult";
                    string newField = String.Empty;
                    // A null value counts as empty, so the first write always happens when the
                    // severity is not empty.
                    if (item[fieldName] != null)
                    {
                        newField = item[fieldName].ToString().Trim();
                    }
                    // The comparison uses the trimmed stored text, so " Mild " already matches
                    // "Mild" and causes no update.
                    if (newField != severityLevel)
                    {
                        item[fieldName] = severityLevel;
                        // In SharePoint, SystemUpdate(false) saves the field without changing
                        // Modified or Editor and without creating a new version.
                        item.SystemUpdate(false);
                    }                
                }
                catch (Exception e)
                {
                    // Field write failures are logged and do not stop the caller's loop.
                    WriteTrace(TraceLevel.Error, "PIIOperation: problem updating ListItem " + list.Title + ", " + itemNo.ToString() + " " + e.Message, TraceSwitches.DataLayer);
                }

            }
            // False once the column check has run, otherwise the value passed in.
            return reviewListObject;
        }
        
       
        /// <summary>
        /// Applies a rule to every analysed document of job piiGuid that has no entry in
        /// cpPiiActionsTaken, records each action, and collects e-mail bodies by severity. It then
        /// sends one e-mail per severity and marks the job "Rules Applied". The return value counts
        /// each document visited plus each recorded action: with 3 documents, 2 of them newly
        /// actioned, it is 3 + 2 = 5.
        /// </summary>
        public int TakeActionsProcess(string piiGuid, string ruleName, string ruleGuid)
        {
            int nbrActions = 0;
            string docId = "";
            string docSubId = "";
            string docPiiId = "";
            string actionStatus = "";
            // One task id is shared by every ApplyPiiRule and e-mail call of this run.
            Guid taskId = Guid.NewGuid();
            string piiStatus;
            string defaultActionStatus = "Action job results";
            string piiRA = "";
            string returnPiiLog = "Rules Applied";

            // Documents lacking a return row are not in this list, so they receive no action.
            List<PIIDocumentsAnalyzed> AnalyzedDocuments = this.GetDocumentsAnalyzed(piiGuid);
            // Read once before the loop, so documents actioned during this run are not in it.
            List<DocumentsActioned> ActionedDocuments = this.GetJobDocsActioned(piiGuid.ToString());
            StringBuilder severeText = new StringBuilder();
            StringBuilder moderateText = new StringBuilder();
            StringBuilder mildText = new StringBuilder();

            string emailBody = string.Empty;
            Dictionary<string, string> approvalTemplates = new Dictionary<string, string>();
            nbrActions = 0;

            // The rule is read once and used for every document and for all three e-mails.
            PIIProfileRules selRule = this.GetSelectedProfileRuleByGuid(ruleGuid);

            foreach (PIIDocumentsAnalyzed doc in AnalyzedDocuments)
            {
                try
                {
                    emailBody = string.Empty;
                    piiRA = doc.severityLevel;
                    docId = doc.cpDocPiiID.ToString();
                    docSubId = doc.cpDocPiiSubmissionId.ToString();
                    docPiiId = doc.cpDocPiiReturnId.ToString();
                    // Counts every document visited, including those skipped below as already
                    // actioned.
                    nbrActions++;
                    string piiActionTaken = "";
                    // Compares the string forms of cpDocPiiSubmissionId, so a document with any
                    // recorded action is skipped.
                    if (ActionedDocuments.Any(s => s.cpDocPiiSubmissionId == doc.cpDocPiiSubmissionId.ToString()) == false)
                    {

                        // A fresh SPSite and SPWeb are opened per document and disposed after the
                        // rule runs.
                        using (SPSite site = new SPSite(doc.siteGuid))
                        {
                            using (SPWeb web = site.OpenWeb(doc.webGuid))
                            {
                                SPList list = web.Lists.GetList(doc.listGuid, true);
                                // Both the return value and piiActionTaken carry the action type
                                // read from the rule XML; an empty value means no action XML was
                                // applied for this severity.
                                piiStatus = ApplyPiiRule(doc.cpDocPiiSubmissionId, selRule, piiRA, taskId.ToString(), site, web, list, doc.listItemNo, doc.attachment, doc.FileName,
                                    doc.cpPiiSubmissionId, doc.cpDocPiiID, ref approvalTemplates, out piiActionTaken, out emailBody);
                                web.Dispose();
                            }
                            site.Dispose();
                        }

                        // With an action type, the action is recorded and becomes the document's
                        // status; without one, the severity itself becomes the status.
                        if (!string.IsNullOrEmpty(piiStatus))
                        {
                            try
                            {
                                // InsertActionsTaken catches its own errors and returns false, so
                                // nbrActions increases whether or not the row was stored.
                                this.InsertActionsTaken(doc.cpDocPiiSubmissionId, doc.cpPiiSubmissionId, doc.cpDocPiiID, piiRA, ruleGuid, piiStatus, piiActionTaken);
                                nbrActions++;
                                actionStatus = piiStatus;
                            }
                            catch (Exception insErr)
                            {
                                WriteTrace(TraceLevel.Error, $"{System.DateTime.Now.ToString()}: Insert to cpPiiActionsTaken failed -" + insErr.ToString(), TraceSwitches.DataLayer);
                            }
                        }
                        else
                        {
                            actionStatus = piiRA;
                        }

                        // The same status goes onto the document submission, the return row and
                        // the document, in that order.
                        this.UpdatePIISubDoc(actionStatus, docSubId);
                        // Writes the fixed text "Action job results" as the return row's detail,
                        // together with the rule id.
                        this.UpdatePIIDocReturn(actionStatus, defaultActionStatus, ruleGuid, docPiiId);
                        this.UpdatePIIDoc(actionStatus, docId);

                        // Only Mild, Moderate and Severe bodies are collected; a blank line
                        // separates bodies in each bucket.
                        if (!string.IsNullOrEmpty(emailBody))
                        {
                            if (piiRA == "Mild")
                            {
                                mildText.AppendLine(emailBody);
                                mildText.AppendLine();
                            }
                            else if (piiRA == "Moderate")
                            {
                                moderateText.AppendLine(emailBody);
                                moderateText.AppendLine();
                            }
                            else if (piiRA == "Severe")
                            {
                                severeText.AppendLine(emailBody);
                                severeText.AppendLine();
                            }
                        }

                    }
                    else
                    {
                        // would normally be a duplicate action on doc  
                        WriteTrace(TraceLevel.Warning, System.DateTime.Now.ToString() + ": Attempt to take action on item already acted upon was prevented. ", TraceSwitches.DataLayer);
                    }
                }
                catch (Exception actionError)
                {
                    // The failing document is logged with its ids and the loop continues with the
                    // next document.
                    emailBody = $"An error occurred when applying action to the item with id : {docId} . Error - " + actionError.Message;
                    WriteTrace(TraceLevel.Error, System.DateTime.Now.ToString() + ": Error occurred when applying action to the item  - cpPiiReturnId " + docPiiId + " docId " + docId + " docSubId " + docSubId + " Error : " + actionError.ToString(), TraceSwitches.DataLayer);
                }
            }

            try
            {
                // The literal text is used as the subject base, with " - Mild", " - Moderate" or "
                // - Severe" appended.
                string emailSubject = "ComplianceAlertEmailSubject";
                // Each non-empty bucket is sent once, using that severity's action XML to choose
                // recipients.
                if (mildText != null && mildText.Length > 0)
                {
                    this.SendEmailBySeverityLevel(selRule.MildLevelActionDetails, mildText.ToString(), $"{emailSubject} - Mild", taskId.ToString());
                }
                if (moderateText != null && moderateText.Length > 0)
                {
                    this.SendEmailBySeverityLevel(selRule.ModerateLevelActionDetails, moderateText.ToString(), $"{emailSubject} - Moderate", taskId.ToString());
                }
                if (severeText != null && severeText.Length > 0)
                {
                    this.SendEmailBySeverityLevel(selRule.SevereLevelActionDetails, severeText.ToString(), $"{emailSubject} - Severe", taskId.ToString());
                }
                returnPiiLog = "Rules Applied";
                // SendEmailBySeverityLevel catches its own errors, so the job normally reaches
                // this status update after the sends.
                this.UpdatePiiSubRuleAndStatus(returnPiiLog, piiGuid, ruleGuid);
            }
            catch (Exception sendMailEx)
            {
                WriteTrace(TraceLevel.Error, $"{System.DateTime.Now.ToString()}: loop ended early - " + sendMailEx.ToString(), TraceSwitches.DataLayer);
            }

            // Documents visited plus actions recorded.
            return (nbrActions);
        }

        /// <summary>
        /// Applies one document's rule action and prepares its e-mail body. The severity selects
        /// the action XML and a body template, and the XML's Type element becomes the result.
        /// Quarantine, RemoveContent and NoAction are carried out here. A severity other than mild,
        /// moderate or severe leaves the result empty, and the caller then uses the severity as the
        /// status.
        /// </summary>
        public string ApplyPiiRule(Guid cpDocSubmissionId, PIIProfileRules rules, string severityLevel, string taskId, SPSite site, SPWeb web, SPList list, int itemNo, int attachmentType, string fileName,
                                            Guid cpPiiSubmissionId, Guid cpDocPiiID, ref Dictionary<string, string> approvalTemplates, out string actionStatus, out string emailBody)
        {
            SPListItem item;
            String result = String.Empty;
            emailBody = String.Empty;
            // Default to no Action
            String actionXml = string.Empty;
            string itemName = string.Empty;
            int itemMaxWorkflows = 10;
            Dictionary<string, string> templateMap = approvalTemplates;
            string taskName = string.Empty;


            // The action work runs only while itemMaxWorkflows is above zero.
            if (itemMaxWorkflows > 0)
            {
                try
                {
                    //Get the corresponding xml metadata of every item based on the rule type foudnd for the same
                    item = list.GetItemById(itemNo);
                    WriteTrace(TraceLevel.Verbose, System.DateTime.Now.ToString() + ": item number " + itemNo + " list " + list.Title, TraceSwitches.DataLayer);
                    // The item details give the name used in error messages.
                    PIIItemDetails itemD = SharePointHelper.GetItemDetails(item, fileName, attachmentType);
                    itemName = itemD.name;
                    // Matching is case-insensitive through ToLower, so "Severe" and "severe"
                    // select the same branch.
                    switch (severityLevel.ToLower())
                    {
                        case ("mild"):
                            actionXml = rules.MildLevelActionDetails;
                            // Each severity has its own body template from the settings list
                            // loaded at construction.
                            emailBody = settings.SingleOrDefault(s => s.Name == "ComplianceMildLevelThreatsEmailBody").Value;
                            break;
                        case ("moderate"):
                            actionXml = rules.ModerateLevelActionDetails;
                            emailBody = settings.SingleOrDefault(s => s.Name == "ComplianceModerateLevelThreatsEmailBody").Value;
                            break;
                        case ("severe"):
                            actionXml = rules.SevereLevelActionDetails;
                            emailBody = settings.SingleOrDefault(s => s.Name == "ComplianceSevereLevelThreatsEmailBody").Value;
                            break;
                    }

                    // An empty action XML skips all action work, leaving the result empty and
                    // emailBody holding only the template.
                    if (!String.IsNullOrEmpty(actionXml))
                    {
                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // Approval XML is cut before the first "<dfs:myFields" and closed with
                            // "</ApprovalUsers></Action>" so that the remainder loads as XML. If
                            // the marker is absent, IndexOf gives -1 and Substring throws, which
                            // the catch at 1162 turns into an error body.
                            if (actionXml.Contains("<Action><Type>Approval</Type>"))
                            {
                                int approvalGrpPos = actionXml.IndexOf("<dfs:myFields");
                                string secSection = actionXml.Substring(approvalGrpPos, actionXml.Length - (25 + approvalGrpPos));
                                actionXml = actionXml.Substring(0, approvalGrpPos);
                                actionXml = actionXml + "</ApprovalUsers></Action>";

                            }

                            xmlDoc.LoadXml(actionXml);

                            // The action type is the text of Type under the root Action element; a
                            // missing element throws and is handled by the catch below.
                            result = xmlDoc.SelectSingleNode("/Action").SelectSingleNode("Type").InnerText;
                            taskName = result;
                            // Placeholders are filled only for non-Approval actions that have a
                            // body. Contains is case-sensitive, so a token is replaced only when
                            // present in exactly this case.
                            if ((result != "Approval") && (!String.IsNullOrEmpty(emailBody)))
                            {
                                emailBody = emailBody.Contains("@@Action@@") ? emailBody.ReplaceCaseInsensitive("@@Action@@", $"'{result}'") : emailBody;
                                // The list link is formed as the web URL, "/" and the list's root
                                // folder URL, wrapped in quotes and spaces.
                                emailBody = emailBody.Contains("@@ListUrl@@") ? emailBody.ReplaceCaseInsensitive("@@ListUrl@@", "' " + web.Url + "/" + list.RootFolder.Url + " '") : emailBody;
                                emailBody = emailBody.Contains("@@DocumentName@@") ? emailBody.ReplaceCaseInsensitive("@@DocumentName@@", $"'{item.Name}'") : emailBody;
                            }

                            // The previous AllowUnsafeUpdates value is kept so it can be restored
                            // after the action.
                            Boolean prevUnsafe = web.AllowUnsafeUpdates;
                            web.AllowUnsafeUpdates = true;
                            // Type values other than the three cases leave the item untouched, but
                            // the caller still records them as the action.
                            switch (result)
                            {
                                case "Quarantine":
                                    using (new DisabledItemEventsScope())
                                    {
                                        // When QuarantineDocument returns true, its e-mail body
                                        // replaces the template. When it returns false, its out
                                        // values are stored as a cpPiiQuarantineDocument row.
                                        if (SharePointHelper.QuarantineDocument(cpDocSubmissionId, cpPiiSubmissionId, cpDocPiiID, site, web, list, itemNo, attachmentType, fileName, out 
                                            string quarantinedFileName, out int versionCount, out string documentLocation, out string documentUrl, out string createdBy, out string lastModifiedBy, out string permissionList, out string emailbody))
                                        {
                                            emailBody = emailbody;
                                        }
                                        else
                                        {
                                            this.InsertQuarantineDocument(cpDocSubmissionId, cpPiiSubmissionId, cpDocPiiID, quarantinedFileName, versionCount, documentLocation, documentUrl, createdBy, lastModifiedBy, permissionList);
                                        }
                                    }
                                    break;
                                case "RemoveContent":
                                    // The list and item are read again from the web before
                                    // deleting.
                                    list = web.Lists[list.ID];
                                    item = list.GetItemById(itemNo);
                                    // Delete removes the item directly, whereas SPListItem.Recycle
                                    // would move it to the recycle bin.
                                    item.Delete();
                                    break;
                                case "NoAction":
                                    break;
                            }

                            // Restores the value saved at 1131 once the action has finished.
                            web.AllowUnsafeUpdates = prevUnsafe;
                        }
                        catch (Exception e)
                        {
                            // An error body replaces the template. The result keeps whatever type
                            // was read before the failure, so the caller may still record that
                            // action.
                            emailBody = taskName + " Problem encountered when applying rule " + rules.RuleName + " on item " + itemNo.ToString() + " of list " + list.Title +
                                        " of web site " + web.Title + ", file " + itemD.name + " for SubmissionId " + cpDocSubmissionId;
                            WriteTrace(TraceLevel.Error, System.DateTime.Now.ToString() + ": Problem encountered When applying rule for item " + itemNo.ToString() + " of list " + list.Title + " of web site " + web.Title + ", file " + itemD.name + " , action type: " + result + " rule  " + rules.RuleName + " SubmissionId " + cpDocSubmissionId + ", stacktrace " + e.ToString(), TraceSwitches.DataLayer);
                        }
                    }

                }
                catch (Exception exce)
                {
                    // Errors before the XML work, such as a missing item, are described by item
                    // name, list, web and submission, and the message becomes the e-mail body.
                    String inError = "Problem encountered when applying rule " + rules.RuleName + " on item " + itemName + " of list " + list.Title +
                                        " of web site " + web.Title + " for SubmissionId " + cpDocSubmissionId;
                    emailBody = inError;
                    WriteTrace(TraceLevel.Error, System.DateTime.Now.ToString() + ": " + inError + ", stacktrace " + exce.ToString(), TraceSwitches.DataLayer);
                }
            }
            approvalTemplates = templateMap;
            // Always equal to the returned result, since taskName is set from it.
            actionStatus = taskName;
            return (result);
        }

        /// <summary>
        /// Sends one severity's collected e-mail text according to the action XML. RemoveContent
        /// and NoAction go to the listed users when AlertUser is true. Quarantine goes to the
        /// quarantine group when AlertGroup is true, and also to the listed users when AlertUser is
        /// true. Approval goes to the WorkflowStarter address. Empty XML sends nothing, and errors
        /// are logged.
        /// </summary>
        public void SendEmailBySeverityLevel(string actionXml, string emailBody, string emailSubject, string taskId)
        {
            string actionType = string.Empty;

            if (!String.IsNullOrEmpty(actionXml))
            {
                try
                {
                    #region To duplicate the fix found in 2012 for the issue with ApprovalGroup EmailToUser
                    // Same cut of Approval XML as in ApplyPiiRule, so the root Action element
                    // loads.
                    if (actionXml.Contains("<Action><Type>Approval</Type>"))
                    {
                        int approvalGrpPos = actionXml.IndexOf("<dfs:myFields");
                        string secSection = actionXml.Substring(approvalGrpPos, actionXml.Length - (25 + approvalGrpPos));
                        actionXml = actionXml.Substring(0, actionXml.IndexOf("<dfs:myFields"));
                        actionXml = actionXml + "</ApprovalUsers></Action>";
                    }
                    #endregion
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(actionXml);
                    XmlNode itemNode = xmlDoc.SelectSingleNode("/Action");
                    // A missing Type element throws and is caught by the outer handler at 1285.
                    actionType = itemNode.SelectSingleNode("Type").InnerText;

                    // determine email and/or choose email text.
                    bool sendMailToUser = false;
                    try
                    {

                        // Types other than the four named ones send nothing.
                        switch (actionType)
                        {
                            case "RemoveContent":
                            case "NoAction":
                                // bool.Parse accepts "true" or "false" in any case; other text or
                                // a missing node throws, and the catch at 1257 logs it, so no mail
                                // is sent.
                                if (bool.Parse(itemNode.SelectSingleNode("AlertUser").InnerText))
                                    sendMailToUser = true;
                                break;
                            case "Quarantine":
                                if (bool.Parse(itemNode.SelectSingleNode("AlertGroup").InnerText))
                                {
                                    string groupUsers = string.Empty;
                                    string returnMessage;

                                    // Returns the group's addresses and possibly a message, which
                                    // is put in front of the body.
                                    List<string> lstAdminGrpUsers = SharePointHelper.GetQuarantineGroupUsers("Email", out returnMessage);

                                    if (lstAdminGrpUsers != null && lstAdminGrpUsers.Count > 0)
                                    {
                                        // MailAddressCollection.Add accepts several addresses
                                        // separated by commas, so the whole group goes in one
                                        // message.
                                        groupUsers = string.Join(",", lstAdminGrpUsers.ToArray()); // one or more group users separated by comma as supported for mail address parameter
                                        if (!string.IsNullOrEmpty(returnMessage))
                                        {
                                            emailBody = returnMessage + " " + emailBody;
                                        }
                                        this.SendPiiEmailNotifications(groupUsers, emailSubject, emailBody);
                                    }
                                    else
                                    {
                                        WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString() }: No users found in quarantine group. Xml : " + actionXml, TraceSwitches.DataLayer);
                                    }
                                }

                                // A Quarantine action can mail both the group and the listed
                                // users.
                                if (bool.Parse(itemNode.SelectSingleNode("AlertUser").InnerText))
                                    sendMailToUser = true;
                                break;
                            case "Approval":
                                // Reads Action/ApprovalUsers/WorkflowStarter from the trimmed XML;
                                // the subject here is the fixed literal text instead of the
                                // severity subject.
                                string workflowStarterEmail = xmlDoc.SelectSingleNode("Action/ApprovalUsers/WorkflowStarter").InnerText;
                                if (!string.IsNullOrEmpty(workflowStarterEmail))
                                {
                                    this.SendPiiEmailNotifications(workflowStarterEmail, "xcAdminResources.ApprovalWorkflowEmailSubject", emailBody);
                                }
                                else
                                {
                                    WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString() } : Workflow starter email not found for the approval workflow. Xml {actionXml}", TraceSwitches.DataLayer);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString() }Error when identifying action type / sending mail . Xml : " + actionXml + " stack trace : " + ex.ToString(), TraceSwitches.DataLayer);
                    }
                    if (sendMailToUser)
                    {
                        // Recipients are the Email children of Action/Users/User.
                        XmlNodeList reportUserNodes = xmlDoc.SelectNodes("Action/Users/User");

                        string recipientEmailAddress = string.Empty;
                        if (reportUserNodes != null && reportUserNodes.Count > 0)
                        {
                            for (int ct = 0; ct < reportUserNodes.Count; ct++)
                            {
                                // Each address is followed by a comma: two users give
                                // "first,second,", and the trailing comma is removed at 1273. A
                                // User without an Email child throws, and the outer catch logs it.
                                recipientEmailAddress = $"{recipientEmailAddress}{reportUserNodes[ct].SelectSingleNode("Email").InnerText},";
                            }
                        }
                        // With no addresses collected, nothing is sent and an error is logged.
                        if (!string.IsNullOrEmpty(recipientEmailAddress))
                        {
                            recipientEmailAddress = recipientEmailAddress.Substring(0, recipientEmailAddress.Length - 1);
                            this.SendPiiEmailNotifications(recipientEmailAddress, emailSubject, emailBody);
                        }
                        else
                        {
                            WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString() } User emails were not found. Xml : " + actionXml, TraceSwitches.DataLayer);
                        }
                    }

                }
                catch (Exception sendMailEx)
                {
                    WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString() }: Problem encountered when sending PII email, Xml : " + actionXml + " stacktrace " + sendMailEx.ToString(), TraceSwitches.DataLayer);
                }
            }
        }



        /// <summary>
        /// Mail is attempted only when the body is non-empty and both the SMTP server and the
        /// sender address are configured; otherwise it returns with at most a log line.
        /// </summary>
        private void SendPiiEmailNotifications(string emails, string subject, string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString()} : No email body found.", TraceSwitches.DataLayer);
                return;
            }

            ServerMailAdress serverAddress = SharePointHelper.GetMailAddress();
            if (!string.IsNullOrEmpty(serverAddress.SmtpAddress) && !string.IsNullOrEmpty(serverAddress.OutboundMailSenderAddress))
            {
                // No attachment is sent from this path.
                sendMail(serverAddress.OutboundMailSenderAddress, emails, subject, body, serverAddress.SmtpAddress, null, null);
            }
        }

        /// <summary>
        /// Sends one plain-text message, with an optional in-memory attachment, through the given
        /// SMTP host. It returns "" on success or the exception text on failure, and never throws
        /// for send errors.
        /// </summary>
        public static string sendMail(string sFrom, string sTo, string esubj, string etext, string sClient, string sFileName, byte[] bytes)
        {
            string rv = "";

            System.Net.Mail.MailMessage mailMsg = new System.Net.Mail.MailMessage();
            System.IO.MemoryStream memoryStream = null;
            try
            {
                // An attachment is added only when bytes are supplied, named by sFileName.
                if (bytes != null)
                {
                    memoryStream = new System.IO.MemoryStream(bytes);
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                    System.Net.Mail.Attachment attach = new System.Net.Mail.Attachment(memoryStream, sFileName);
                    mailMsg.Attachments.Add(attach);
                }

                mailMsg.From = new System.Net.Mail.MailAddress(sFrom);
                // sTo may hold several comma-separated addresses.
                mailMsg.To.Add(sTo);
                mailMsg.Subject = esubj;
                mailMsg.IsBodyHtml = false;
                mailMsg.Body = etext;

                // The SmtpClient is created with only a host name, so it uses the default SMTP
                // port.
                System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(sClient);
                smtpClient.Send(mailMsg);

            }
            catch (Exception ex)
            {
                rv = ex.ToString();
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
            }
            return rv;
        }

        /// <summary>
        /// Reads the rule by id for the current farm or for no farm. Fields are filled only when
        /// the row has a non-empty RuleName; otherwise the returned object keeps its defaults.
        /// </summary>
        public PIIProfileRules GetSelectedProfileRuleByGuid(string ruleGuid)
        {

            PIIProfileRules profileRules = new PIIProfileRules();

            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("@RuleGuid", ruleGuid);
            // The farm filter also accepts rules whose FarmId is NULL.
            param.Add("@FarmId", SharePointHelper.FarmId);
            SqlDataReader dr = null;

            dr = GetDatareaderWParms(@"Select cpPiiRuleId, RuleName, SeverityLevel, UserCreatedBy, UpdateDtTime, MildLevelActionDetails, ModerateLevelActionDetails, SevereLevelActionDetails, Status 
                                                            From cpPiiRules 
                                                            Where cpPiiRuleId = @RuleGuid AND (FarmId is null or FarmId = @FarmId)", param);

            // Only the first matching row is read.
            if (dr.Read())
            {
                if (dr["cpPiiRuleId"] != null && dr["RuleName"] != null && !String.IsNullOrEmpty(dr["RuleName"].ToString()))
                {
                    profileRules.cpPiiRuleId = (Guid)dr["cpPiiRuleId"];
                    profileRules.RuleName = dr["RuleName"].ToString();
                    // UserCreatedBy is parsed as an int through its string form.
                    profileRules.CreatedBy = int.Parse(dr["UserCreatedBy"].ToString());
                    profileRules.MildLevelActionDetails = dr["MildLevelActionDetails"].ToString();
                    profileRules.ModerateLevelActionDetails = dr["ModerateLevelActionDetails"].ToString();
                    profileRules.SevereLevelActionDetails = dr["SevereLevelActionDetails"].ToString();
                    profileRules.Status = dr["Status"].ToString();
                }
            }
            dr.Close();

            return profileRules;
        }

        /// <summary>
        /// Returns every cpPiiActionsTaken row of the job as strings; TakeActionsProcess uses it to
        /// skip documents that already have an action.
        /// </summary>
        public List<DocumentsActioned> GetJobDocsActioned(string JobId)
        {
            List<DocumentsActioned> ActionedDocuments = new List<DocumentsActioned>();
            Dictionary<string, object> dicParm = new Dictionary<string, object>();

            // The job id is bound as a string parameter.
            dicParm.Add("@SubGuid", JobId);

            SqlDataReader dr = null;

            dr = GetDatareaderWParms(@"Select cpPiiSubmissionId, cpDocPiiSubmissionId, cpDocPiiId 
                                                        From cpPiiActionsTaken where cpPiiSubmissionId = @SubGuid", dicParm);
            while (dr.Read())
            {
                WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... reading ", TraceSwitches.DataLayer);
                DocumentsActioned doc = new DocumentsActioned();
                doc.cpDocPiiID = dr["cpDocPiiId"].ToString();
                doc.cpDocPiiSubmissionId = dr["cpDocPiiSubmissionId"].ToString();
                doc.cpPiiSubmissionId = dr["cpPiiSubmissionId"].ToString();

                ActionedDocuments.Add(doc);
            }
            dr.Close();

            return ActionedDocuments;
        }

        /// <summary>
        /// Doubles single quotes, for example O'Neil becomes O''Neil.
        /// </summary>
        public string convertQuotes(string str)
        {
            return str.Replace("'", "''");
        }
        /// <summary>
        /// Upserts the cpDocPiiReturn row for one file result, keyed by document submission id and
        /// its document id. An existing row gets a new detail, score and severity. Otherwise a row
        /// is inserted with a new id, the file name and the empty-Guid rule id.
        /// </summary>
        public void UpdateCpDocPIIReturn(FileScanResult jsr)
        {
            Guid docId = Guid.Empty;
            string docIdGuidStr = docId.ToString();

            // Detail text in the form "FileId: …, FileName: …, Result: …, Score: …, Status: …",
            // with quotes doubled afterwards.
            string detail = String.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", jsr.FileID, jsr.FileName, jsr.SeverityLevel, jsr.WeightNumber.ToString(), jsr.Status);
            detail = convertQuotes(detail);

            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            dicItems.Add("@CPDOCPIISUBMISSIONID", jsr.FileID);
            dicItems.Add("@PIIDETAIL", detail);
            dicItems.Add("@FILENAME", jsr.FileName);
            dicItems.Add("@WEIGHTNUMBER", jsr.WeightNumber);
            dicItems.Add("@SEVERITYLEVEL", jsr.SeverityLevel);
            dicItems.Add("@CPPIIRULEID", docIdGuidStr);

            // The document id is resolved from the submission first. The existing return row is
            // then looked up by both ids, and the branch updates it or inserts a new one.
            string _Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn = @"BEGIN
            DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @CPDOCID UNIQUEIDENTIFIER;

            SELECT @CPDOCID = d.cpDocPiiID
                FROM cpDocPii d, cpDocPiiSubmission s
                WHERE d.cpDocPiiID = s.cpDocPiiID 
                AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
            
            select @CPDOCRETURNID = cpDocPiiReturnId
              from cpDocPiiReturn 
             where cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
               and cpDocPiiID = @CPDOCID

   		
	            IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
                BEGIN
                    UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAIL, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
 		             WHERE cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID and cpDocPiiID = @CPDOCID
                END
                ELSE
                BEGIN
                    INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], [FileName], cpPiiRuleId, cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
                    VALUES( @PIIDETAIL, @WEIGHTNUMBER, @SEVERITYLEVEL, @FILENAME, @CPPIIRULEID, @CPDOCPIISUBMISSIONID, @CPDOCID, NEWID() )
                END
        END";

            // The parameters are merged into the SQL by GetParamFilledSQL, and the batch runs as
            // one statement string.
            string insertSqlExecuteScalar = GetParamFilledSQL(_Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn, dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);

        }

        /// <summary>
        /// Same upsert as the FileScanResult overload, for a JobScanResult, which carries its id in
        /// FileId.
        /// </summary>
        public void UpdateCpDocPIIReturn(JobScanResult jsr)
        {
            Guid docId = Guid.Empty;
            String docIdGuidStr = docId.ToString();

            string detail = String.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", jsr.FileId, jsr.FileName, jsr.SeverityLevel, jsr.WeightNumber.ToString(), jsr.Status);
            detail = convertQuotes(detail);

            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            dicItems.Add("@CPDOCPIISUBMISSIONID", jsr.FileId);
            dicItems.Add("@PIIDETAIL", detail);
            dicItems.Add("@FILENAME", jsr.FileName);
            dicItems.Add("@WEIGHTNUMBER", jsr.WeightNumber);
            dicItems.Add("@SEVERITYLEVEL", jsr.SeverityLevel);
            dicItems.Add("@CPPIIRULEID", docIdGuidStr);

            string _Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn = @"BEGIN
            DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @CPDOCID UNIQUEIDENTIFIER;

            SELECT @CPDOCID = d.cpDocPiiID
                FROM cpDocPii d, cpDocPiiSubmission s
                WHERE d.cpDocPiiID = s.cpDocPiiID 
                AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
            
            select @CPDOCRETURNID = cpDocPiiReturnId
              from cpDocPiiReturn 
             where cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
               and cpDocPiiID = @CPDOCID

   		
	            IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
                BEGIN
                    UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAIL, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
 		             WHERE cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID and cpDocPiiID = @CPDOCID
                END
                ELSE
                BEGIN
                    INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], [FileName], cpPiiRuleId, cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
                    VALUES( @PIIDETAIL, @WEIGHTNUMBER, @SEVERITYLEVEL, @FILENAME, @CPPIIRULEID, @CPDOCPIISUBMISSIONID, @CPDOCID, NEWID() )
                END
        END";

            string insertSqlExecuteScalar = GetParamFilledSQL(_Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn, dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);

        }

        /// <summary>
        /// Inserts one cpPiiReturn row for a job with a new id, ScanStatus "Ready" and the current
        /// server time, and returns the new id. ProcessPendingFileResults calls it with empty JSON,
        /// a duration of 1 and one file processed.
        /// </summary>
        public Guid InsertPiiFileReturn(string JobID, string JsonResult, int ExecutionTime, int FilesProcessed)
        {
            #region Save results

            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            Guid piiReturnGuid = System.Guid.NewGuid();

            dicItems.Add("@cpPiiReturnId", piiReturnGuid);
            dicItems.Add("@cpPiiSubmissionId", JobID);
            dicItems.Add("@FileResults", JsonResult);
            dicItems.Add("@ScanDuration", ExecutionTime);
            dicItems.Add("@FilesProcessed", FilesProcessed);
            dicItems.Add("@ScanStatus", "Ready");

            string insertSqlExecuteScalar = GetParamFilledSQL(@"INSERT INTO cpPiiReturn (cpPiiReturnId, cpPiiSubmissionId, FileResults, ScanDuration, INSERTED, FilesProcessed, ScanStatus)
                                                   values (@cpPiiReturnId, @cpPiiSubmissionId, @FileResults, @ScanDuration, GETDATE(), @FilesProcessed, @ScanStatus) ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
            #endregion

            return piiReturnGuid;
        }

        /// <summary>
        /// Same insert as above, storing the job's raw JSON, execution time and file count;
        /// UpdateTheJobResult calls it before any document is updated.
        /// </summary>
        public Guid InsertPiiFileReturn(JobSummaryInfo jsi)
        {
            #region Save results

            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            Guid piiReturnGuid = System.Guid.NewGuid();

            dicItems.Add("@cpPiiReturnId", piiReturnGuid);
            dicItems.Add("@cpPiiSubmissionId", jsi.JobID);
            dicItems.Add("@FileResults", jsi.JsonResult);
            dicItems.Add("@ScanDuration", jsi.ExecutionTime);
            dicItems.Add("@FilesProcessed", jsi.FilesProcessed);
            dicItems.Add("@ScanStatus", "Ready");

            string insertSqlExecuteScalar = GetParamFilledSQL(@"INSERT INTO cpPiiReturn (cpPiiReturnId, cpPiiSubmissionId, FileResults, ScanDuration, INSERTED, FilesProcessed, ScanStatus)
                                                   values (@cpPiiReturnId, @cpPiiSubmissionId, @FileResults, @ScanDuration, GETDATE(), @FilesProcessed, @ScanStatus) ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
            #endregion

            return piiReturnGuid;
        }

        /// <summary>
        /// Inserts a cpDocPiiReturn row with a new id and the current time. It returns false only
        /// when an exception was caught and logged.
        /// </summary>
        public bool InsertCpDocPiiReturn(string docId, string docSubId, string fileName, string piiDetail, int weightNumber, string threatLevel, string returnId)
        {
            //Insert a cpPiiReturn for each file processed...
            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            bool results = true;

            Guid docIdGuid = System.Guid.Empty;
            String docIdGuidStr = docIdGuid.ToString();

            Guid guid = System.Guid.NewGuid();
            String _cpDocPiiReturnId = guid.ToString();

            try
            {
                dicItems.Add("@cpDocPiiReturnId", _cpDocPiiReturnId);
                dicItems.Add("@cpDocPiiID", docId);
                dicItems.Add("@cpDocPiiSubmissionId", docSubId);
                dicItems.Add("@PiiDetail", piiDetail);
                // The file name has its quotes doubled before it is bound.
                dicItems.Add("@FileName", convertQuotes(fileName));
                dicItems.Add("@WeightNumber", weightNumber);
                dicItems.Add("@SeverityLevel", threatLevel);
                dicItems.Add("@cpPiiRuleId", docIdGuidStr);  //cpDocPiiReturn.cpPiiRuleId is a guid and not int and hence inserting empty guid

                String Insert_cpDocPiiReturn = @"Insert into cpDocPiiReturn (cpDocPiiReturnId, cpDocPiiID, cpDocPiiSubmissionId, PiiDetail, FileName, WeightNumber, SeverityLevel, cpPiiRuleId, INSERTED)
     values ( @cpDocPiiReturnId, @cpDocPiiID, @cpDocPiiSubmissionId, @PiiDetail, @FileName, @WeightNumber, @SeverityLevel, @cpPiiRuleId, GETDATE() ) ";

                String insertSqlExecuteScalar = GetParamFilledSQL(Insert_cpDocPiiReturn, dicItems);
                this.oConnection.executeNonQuery(insertSqlExecuteScalar);


            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Error, $"Insert to cpDocPiiReturn failed -" + ex.ToString(), TraceSwitches.DataLayer);
                results = false;
            }
            return results;
        }

        // This can be inserts or updates depending on what attachment processes exist
        // 
        public bool UpdatePIISubDocAttachments(SubFileScanResults fi, string searchTermString)
        {
            /// This method is called when an attachment is processed and
            /// our parent document has been processed.
            /// 
            /// There are two cases, there is an existing cpPiiDoc and cpDocPiiSubmission
            /// already done. This document from the subscription has already been processed,
            /// but we get results for all versions of attachments (i.e. current, prevoius, draft)
            /// In this case we are either inserting or creating a new document submisson for the 
            /// attachment.
            /// 
            /// In the Second case we do not have any docs for this submission and we are inserting
            /// the cpDocPII and the cpDocPiiSubmission records.
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            // Writes a sub-file result, including its search terms, into the document, submission
            // and return tables as one SQL batch. Status text longer than 50 characters is cut to
            // its first 49: a 51-character status is stored as 49 characters, while a 50-character
            // one is kept.
            string statusStr = fi.Status;

            if (statusStr.Length > 50)
            {
                statusStr = statusStr.Substring(0, 49);
            }

            // The detail is built from the untruncated status and has its quotes doubled.
            string detail = String.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", fi.FileID, fi.FileName, fi.SeverityLevel, fi.WeightNumber.ToString(), fi.Status);
            detail = convertQuotes(detail);
       
            dicItems.Add("@STATUS", statusStr);
            // fi.FileID must parse as a Guid, which here is the parent's submission id copied in
            // by ProcessFileScanResult.
            dicItems.Add("@CPDOCPIISUBMISSIONID", new Guid(fi.FileID));
            dicItems.Add("@PIIDETAILS", detail);
            dicItems.Add("@FILENAME", convertQuotes(fi.FileName));
            dicItems.Add("@WEIGHTNUMBER", fi.WeightNumber);
            dicItems.Add("@SEVERITYLEVEL", fi.SeverityLevel);
            // Comma-separated term ids such as "3,17", or "" when there are none.
            dicItems.Add("@SEARCHTERMS", searchTermString);

            // The batch finds an existing child document with Attachment 4, the same location and
            // this file name. If one exists, it updates that document's status, then updates or
            // creates a submission and return row copied from the parent's. If none exists, it
            // creates all three rows from the parent's. It then splits the term list on commas and
            // links each term not yet linked: "3,17" handles 3 in the loop and 17 in the final
            // block.
            string _Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn = @"BEGIN
            DECLARE @CPDOCID UNIQUEIDENTIFIER;
            DECLARE @CPDOCSUBID UNIQUEIDENTIFIER;
            DECLARE @CPSUBID UNIQUEIDENTIFIER;
            DECLARE @SEARCHTERMID VARCHAR(MAX);
  		    DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @SID INT;

	        SELECT @CPDOCID = c.cpDocPiiID, @CPSUBID = s.cpPiiSubmissionId
	        FROM cpDocPii d, cpDocPiiSubmission s, cpDocPii c
	        WHERE d.cpDocPiiID = s.cpDocPiiID 
	        AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        AND d.FarmGuid = c.FARMGUID AND d.WAPGuid = c.WAPGUID AND d.SITEGUID = c.SITEGUID
	        AND d.WEBGUID = c.WEBGUID AND d.LISTGUID = c.LISTGUID AND d.ListItemNo = c.ListItemNo
	        AND d.Url = c.Url AND c.Attachment = 4
	        AND c.FileName = @FILENAME

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN
		        SELECT @CPDOCSUBID = cpDocPiiSubmissionId
		        FROM cpDocPiiSubmission 
		        WHERE cpDocPiiID = @CPDOCID AND cpPiiSubmissionId = @CPSUBID
	        END

	        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
	        BEGIN
		        SELECT @CPDOCRETURNID = cpDocPiiReturnId
		        FROM cpDocPiiReturn
		        WHERE cpDocPiiSubmissionId = @CPDOCSUBID and cpDocPiiID = @CPDOCID
	        END

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN

		        UPDATE cpDocPii SET status = @STATUS
		        WHERE cpDocPiiID = @CPDOCID

		        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
		        BEGIN
			        UPDATE cpDocPiiSubmission SET status = @STATUS
			        WHERE cpDocPiiSubmissionId = @CPDOCSUBID
		        END
		        ELSE
		        BEGIN
			        SET @CPDOCSUBID = NEWID()
						  
			        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
			        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
			        FROM cpDocPiiSubmission s 
			        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
		
		        IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
		        BEGIN
			        UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAILS, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
			        WHERE cpDocPiiReturnId = @CPDOCRETURNID
		        END
		        ELSE
		        BEGIN
			        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
			        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
			        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
	        END
	        ELSE
	        BEGIN
		        SET @CPDOCID = NEWID()
		        SET @CPDOCSUBID = NEWID()
						  
		        Insert Into cpDocPii (FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, [status], [FileName],  Attachment, cpDocPiiID)
		        SELECT FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, d.[status], @FILENAME, 4, @CPDOCID 
			        from cpDocPii d, cpDocPiiSubmission s 
		        where d.cpDocPiiID = s.cpDocPiiID AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
		        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
		        FROM cpDocPiiSubmission s 
		        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
		        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
		        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        END

        	set @SEARCHTERMID = @SEARCHTERMS

	        WHILE charindex(',',@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId
  				  FROM cpPiiDocSearchTermXref
				 WHERE cpDocPiiSubmissionId = @CPDOCSUBID
				   AND SearchTermId = left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1)

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1))
                END

                set @SEARCHTERMID = right(@SEARCHTERMID,len(@SEARCHTERMID)-charindex(',',@SEARCHTERMID))
	        END

	        if LEN(@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId FROM cpPiiDocSearchTermXref WHERE cpDocPiiSubmissionId = @CPDOCSUBID AND SearchTermId = @SEARCHTERMID

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , @SEARCHTERMID)
                END
	        END

        END";

            // True when executeNonQuery reports a value above -1.
            return (this.oConnection.executeNonQuery(GetParamFilledSQL(_Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn, dicItems)) > -1);

        }


        // This can be inserts or updates depending on what attachment processes exist
        // 
        public void UpdatePIISubDocAttachments(JobScanResult fi)
        {

            /// This method is called when an attachment is processed and
            /// our parent document has been processed.
            /// 
            /// There are two cases, there is an existing cpPiiDoc and cpDocPiiSubmission
            /// already done. This document from the subscription has already been processed,
            /// but we get results for all versions of attachments (i.e. current, prevoius, draft)
            /// In this case we are either inserting or creating a new document submisson for the 
            /// attachment.
            /// 
            /// In the Second case we do not have any docs for this submission and we are inserting
            /// the cpDocPII and the cpDocPiiSubmission records.
            /// 
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            // Same database work as the other UpdatePIISubDocAttachments overload, for a
            // JobScanResult. Here the detail and file name are bound without quote doubling, a
            // null term list becomes "", and nothing is returned. Status is cut to 49 characters
            // when longer than 50.
            string statusStr = fi.Status;

            if (statusStr.Length > 50)
            {
                statusStr = statusStr.Substring(0, 49);
            }

            dicItems.Add("@STATUS", statusStr);
            // FileId must parse as a Guid or the constructor throws before any SQL runs.
            dicItems.Add("@CPDOCPIISUBMISSIONID", new Guid(fi.FileId));
            dicItems.Add("@PIIDETAILS", String.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}", fi.FileId, fi.FileName, fi.SeverityLevel, fi.WeightNumber.ToString(), fi.Status));
            dicItems.Add("@FILENAME", fi.FileName);
            dicItems.Add("@WEIGHTNUMBER", fi.WeightNumber);
            dicItems.Add("@SEVERITYLEVEL", fi.SeverityLevel);
            // Terms are joined with commas here rather than by the caller.
            dicItems.Add("@SEARCHTERMS", fi.SearchTerms != null ? String.Join(",", fi.SearchTerms.Select(n => n.ToString()).ToArray()) : "");

            // The SQL is the same batch as the other overload, keyed by the parent submission id
            // and the attachment file name.
            string _Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn = @"BEGIN
            DECLARE @CPDOCID UNIQUEIDENTIFIER;
            DECLARE @CPDOCSUBID UNIQUEIDENTIFIER;
            DECLARE @CPSUBID UNIQUEIDENTIFIER;
            DECLARE @SEARCHTERMID VARCHAR(MAX);
  		    DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @SID INT;

	        SELECT @CPDOCID = c.cpDocPiiID, @CPSUBID = s.cpPiiSubmissionId
	        FROM cpDocPii d, cpDocPiiSubmission s, cpDocPii c
	        WHERE d.cpDocPiiID = s.cpDocPiiID 
	        AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        AND d.FarmGuid = c.FARMGUID AND d.WAPGuid = c.WAPGUID AND d.SITEGUID = c.SITEGUID
	        AND d.WEBGUID = c.WEBGUID AND d.LISTGUID = c.LISTGUID AND d.ListItemNo = c.ListItemNo
	        AND d.Url = c.Url AND c.Attachment = 4
	        AND c.FileName = @FILENAME

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN
		        SELECT @CPDOCSUBID = cpDocPiiSubmissionId
		        FROM cpDocPiiSubmission 
		        WHERE cpDocPiiID = @CPDOCID AND cpPiiSubmissionId = @CPSUBID
	        END

	        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
	        BEGIN
		        SELECT @CPDOCRETURNID = cpDocPiiReturnId
		        FROM cpDocPiiReturn
		        WHERE cpDocPiiSubmissionId = @CPDOCSUBID and cpDocPiiID = @CPDOCID
	        END

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN

		        UPDATE cpDocPii SET status = @STATUS
		        WHERE cpDocPiiID = @CPDOCID

		        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
		        BEGIN
			        UPDATE cpDocPiiSubmission SET status = @STATUS
			        WHERE cpDocPiiSubmissionId = @CPDOCSUBID
		        END
		        ELSE
		        BEGIN
			        SET @CPDOCSUBID = NEWID()
						  
			        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
			        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
			        FROM cpDocPiiSubmission s 
			        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
		
		        IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
		        BEGIN
			        UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAILS, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
			        WHERE cpDocPiiReturnId = @CPDOCRETURNID
		        END
		        ELSE
		        BEGIN
			        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
			        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
			        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
	        END
	        ELSE
	        BEGIN
		        SET @CPDOCID = NEWID()
		        SET @CPDOCSUBID = NEWID()
						  
		        Insert Into cpDocPii (FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, [status], [FileName],  Attachment, cpDocPiiID)
		        SELECT FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, d.[status], @FILENAME, 4, @CPDOCID 
			        from cpDocPii d, cpDocPiiSubmission s 
		        where d.cpDocPiiID = s.cpDocPiiID AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
		        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
		        FROM cpDocPiiSubmission s 
		        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
		        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
		        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        END

        	set @SEARCHTERMID = @SEARCHTERMS

	        WHILE charindex(',',@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId
  				  FROM cpPiiDocSearchTermXref
				 WHERE cpDocPiiSubmissionId = @CPDOCSUBID
				   AND SearchTermId = left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1)

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1))
                END

                set @SEARCHTERMID = right(@SEARCHTERMID,len(@SEARCHTERMID)-charindex(',',@SEARCHTERMID))
	        END

	        if LEN(@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId FROM cpPiiDocSearchTermXref WHERE cpDocPiiSubmissionId = @CPDOCSUBID AND SearchTermId = @SEARCHTERMID

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , @SEARCHTERMID)
                END
	        END

        END";

            // The executeNonQuery result is not returned by this overload.
            this.oConnection.executeNonQuery(GetParamFilledSQL(_Update_Insert_cpDocPii_cpDocPiiSubmission_cpDocPiiReturn, dicItems));

        }

        /// <summary>
        /// Sets a document submission's status. Text longer than 50 characters is cut to its first
        /// 49, the same rule as the attachment writers.
        /// </summary>
        public void UpdatePIISubDoc(string newStatus, string cpDocPiiSubmissionId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            if (newStatus.Length > 50)
            {
                newStatus = newStatus.Substring(0, 49);
            }

            dicItems.Add("@newStatus", newStatus);
            dicItems.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpDocPiiSubmission set Status = @newStatus where cpDocPiiSubmissionId = @cpDocPiiSubmissionId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Sets cpDocPii.Status with no length limit applied.
        /// </summary>
        public void UpdatePIIDoc(string newStatus, string cpDocPiiId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@newStatus", newStatus);
            dicItems.Add("@cpDocPiiId", cpDocPiiId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpDocPii set Status = @newStatus where cpDocPiiId = @cpDocPiiId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Writes piiDetail and ruleGuid onto the cpDocPiiReturn row with the given id;
        /// TakeActionsProcess passes "Action job results" as the detail.
        /// </summary>
        public void UpdatePIIDocReturn(string newStatus, string piiDetail, string ruleGuid, string cpDocPiiReturnId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@newStatus", newStatus);
            dicItems.Add("@piiDetail", piiDetail);
            dicItems.Add("@piiRuleId", ruleGuid);
            dicItems.Add("@cpDocPiiReturnId", cpDocPiiReturnId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpDocPiiReturn set PIIDetail = @piiDetail, cpPiiRuleId = @piiRuleId where cpDocPiiReturnId = @cpDocPiiReturnId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Sets a job's ResultStatus and its rule id together; TakeActionsProcess uses it to mark a
        /// job "Rules Applied".
        /// </summary>
        public void UpdatePiiSubRuleAndStatus(string piiStatus, string cpPiiSubId, string RuleId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@piiStatus", piiStatus);
            dicItems.Add("@cpPiiRuleId", RuleId);
            dicItems.Add("@cpPiiSubId", cpPiiSubId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpPiiSubmission set ResultStatus = @piiStatus, cpPiiRuleId = @cpPiiRuleId where cpPiiSubmissionId = @cpPiiSubId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Sets only a job's ResultStatus.
        /// </summary>
        public void UpdatePiiSubStatus(string piiStatus, string cpPiiSubId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@piiStatus", piiStatus);
            dicItems.Add("@cpPiiSubId", cpPiiSubId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpPiiSubmission set ResultStatus = @piiStatus where cpPiiSubmissionId = @cpPiiSubId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Sets a job's ResultStatus and ScanDuration; the duration is bound as a string.
        /// </summary>
        public void UpdatePiiSubStatusDuration(string piiStatus, int duration, string cpPiiSubId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@duration", duration.ToString());
            dicItems.Add("@piiStatus", piiStatus);
            dicItems.Add("@cpPiiSubmissionId", cpPiiSubId);

            string insertSqlExecuteScalar = GetParamFilledSQL(@"Update cpPiiSubmission set ResultStatus = @piiStatus, ScanDuration = @duration where cpPiiSubmissionId = @cpPiiSubmissionId ", dicItems);
            this.oConnection.executeNonQuery(insertSqlExecuteScalar);
        }

        /// <summary>
        /// Stores the values returned by a quarantine under a new id and the current time. This
        /// write uses SqlParameters built by SetSQLParameters and executeInsertQueryNoTrans.
        /// </summary>
        public void InsertQuarantineDocument(Guid cpDocPiiSubmissionId, Guid cpPiiSubmissionId, Guid cpDocPiiID, string fileName, int versionCount, string documentLocation, string documentUrl, string createdBy, string lastModifiedBy, string permissionList)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();

            dicItems.Add("@cpPiiQuarantineDocumentId", System.Guid.NewGuid());
            dicItems.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
            dicItems.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
            dicItems.Add("@cpDocPiiID", cpDocPiiID);
            dicItems.Add("@FileName", fileName);
            dicItems.Add("@VersionCount", versionCount);
            dicItems.Add("@DocumentLocation", documentLocation);
            dicItems.Add("@DocumentUrl", documentUrl);
            dicItems.Add("@CreatedBy", createdBy);
            dicItems.Add("@LastModifiedBy", lastModifiedBy);
            dicItems.Add("@PermissionList", permissionList);

            this.oConnection.executeInsertQueryNoTrans(@"INSERT INTO cpPiiQuarantineDocument (cpPiiQuarantineDocumentId, cpDocPiiSubmissionId, cpPiiSubmissionId, cpDocPiiID, FileName, VersionCount, DocumentLocation, DocumentUrl, CreatedBy, LastModifiedBy, PermissionList, INSERTED)
                                                        VALUES (@cpPiiQuarantineDocumentId, @cpDocPiiSubmissionId, @cpPiiSubmissionId, @cpDocPiiID, @FileName, @VersionCount, @DocumentLocation, @DocumentUrl, @CreatedBy, @LastModifiedBy, @PermissionList, GETDATE())", this.oConnection.SetSQLParameters(dicItems));
        }

        /// <summary>
        /// Records one action for a document. It returns true when the insert reports more than
        /// zero rows; a malformed ruleGuid or a database error is logged and gives false.
        /// </summary>
        public bool InsertActionsTaken(Guid cpDocPiiSubmissionId, Guid cpPiiSubmissionId, Guid cpDocPiiID, string threatLevel, string ruleGuid, string actionTaken, string actionStatus)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            bool results = false;

            Guid piiActionTakenId = System.Guid.NewGuid();

            try
            {
                dicItems.Add("@cpPiiActionsTakenId", piiActionTakenId.ToString());
                dicItems.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
                dicItems.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
                dicItems.Add("@SeverityLevel", threatLevel);
                dicItems.Add("@ActionTaken", actionTaken);
                // new Guid throws on a malformed rule id, which the catch turns into a false
                // result.
                dicItems.Add("@cpPiiRuleId", new Guid(ruleGuid));
                dicItems.Add("@cpDocPiiId", cpDocPiiID);
                dicItems.Add("@ActionStatus", actionStatus);

                results = this.oConnection.executeInsertQueryNoTrans(@"INSERT INTO cpPiiActionsTaken (cpPiiActionsTakenId, cpPiiSubmissionId, cpDocPiiSubmissionId, cpDocPiiId, SeverityLevel, ActionTaken, cpPiiRuleId, ActionStatus, INSERTED)
                                                            VALUES (@cpPiiActionsTakenId, @cpPiiSubmissionId, @cpDocPiiSubmissionId, @cpDocPiiId, @SeverityLevel, @ActionTaken, @cpPiiRuleId, @ActionStatus, GETDATE())", this.oConnection.SetSQLParameters(dicItems)) > 0;

            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Error, $"{DateTime.Now.ToString()}: Insert to cpPiiActionsTaken failed -" + ex.ToString(), TraceSwitches.DataLayer);
                results = false;
            }
            return results;
        }

        /// <summary>
        /// Inserts one term link with no existence check; CreateSearchTerms filters out terms that
        /// are already linked before calling it.
        /// </summary>
        public void InsertFileSearchTermXref(Guid docSubmissionId, int SearchTermId)
        {
            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            dicItems.Add("@SEARCHTERMID", SearchTermId);
            dicItems.Add("@CPDOCPIISUBMISSIONID", docSubmissionId);

            string insertSql = GetParamFilledSQL(@"INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId, SearchTermId) VALUES (@CPDOCPIISUBMISSIONID, @SEARCHTERMID)", dicItems);
            this.oConnection.executeNonQuery(insertSql);
        }

        /// <summary>
        /// Returns the integer from a single-column query without parameters.
        /// </summary>
        public int CheckForRecords(string sql)
        {
            return this.oConnection.executeSingleIntegerColumnQuery(sql, null);
        }

        /// <summary>
        /// The dictionary is turned into SqlParameters before the query runs; GetJobDocsCount uses
        /// this overload.
        /// </summary>
        public int CheckForRecords(string sql, Dictionary<string, object> hshParms)
        {
            //Convert the hashtable to parameters array

            List<SqlParameter> parameters = ConvertToSqlParameters(hshParms);

            return this.oConnection.executeSingleIntegerColumnQuery(sql, parameters);
        }

        /// <summary>
        /// Every trace in the class goes through here to Log.WriteTrace, with the last argument
        /// fixed to true.
        /// </summary>
        public void WriteTrace(TraceLevel tl, string message, TraceSwitches ts)
        {
            Log.WriteTrace(tl, message, ts, true);
        }
    }
}
