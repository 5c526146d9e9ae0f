/*
 * Collects pending compliance-analysis items, reads each document's bytes from SharePoint, uploads
 * them in per-list batches to the configured upload endpoint, and records the outcome in the
 * database and the task audit. Construction reads app settings, opens the database connection and
 * resolves the service account, and Dispose closes that connection, so Dispose must come last.
 * ProcessPensingFileSubmissions, or a direct call to SubmitPiiPendings, groups the pending items
 * by site, then web, then list, and opens each SPSite and SPWeb once per group.
 * SubmitComplianceBatchAnalysis loads a list's items with one CAML query, sends the usable ones in
 * a single upload, marks database rows Submitted or Rejected, and fills the task-audit list that
 * its caller writes out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Diagnostics;

using static ConfigFrameWork.ServiceConfiguration;
using ConfigFrameWork;

using System.Runtime.Serialization.Json;

using Brabefen.Cloud.Core.Server.Models;
using AppLogger = Logger.Log;
using System.IO;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;


namespace CPCACommon
{
    /// <summary>
    /// Provides methods to communicate with the PII Services endpoints
    /// </summary>
    public class CAUploadDAO : DataLayerBase, IDisposable
    {
        #region Properties 

        /// <summary>
        /// String form of the GUID given to the constructor. It is passed to GetFileForSubmissions
        /// to select the pending items this instance handles.
        /// </summary>
        private string threadGuid { get; set; }
        /// <summary>
        /// Parsed from the ComplianceUploadURL setting and handed to CAUploadHelper for every batch
        /// upload.
        /// </summary>
        private Uri _ComplianceUploadURL { get; set; }

        /// <summary>
        /// App-pool account name from SharePointHelper and the user id looked up for it during
        /// SetProperties.
        /// </summary>
        private string _ServiceAcctName { get; set; }
        private int _ServiceAcctId { get; set; }

        /// <summary>
        /// True when the ISSCMBYTIMERJOBENABLED setting is empty or equals "true", ignoring case
        /// and surrounding spaces. While it is true, ProcessPensingFileSubmissions returns without
        /// doing any work.
        /// </summary>
        private bool _IsCPUsingTimerJob { get; set; }
        /// <summary>
        /// SetProperties resets these to false and an empty passphrase. Uploaded bytes pass through
        /// DataConversion.CryptBytes only when the flag is true and the item's SubmissionType is
        /// "Single".
        /// </summary>
        private bool _IsFileEncryptionEnabled { get; set; }
        private string _EncryptionPassphrase { get; set; }

        private List<string> AllowableExtensions = new List<string> { ".doc", ".docx", ".pdf", ".xls", ".xlsx", ".ppt", ".pptx", ".pps", ".msg", ".eml", ".txt" };

        /// <summary>
        /// Set only by the second constructor, before SetProperties runs.
        /// </summary>
        private ServiceConfig _ConfigSettings { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Both constructors end in SetProperties, so once construction returns every instance has
        /// an open connection and resolved settings.
        /// </summary>
        public CAUploadDAO(Guid theThread)
        {
            SetProperties(theThread);
        }
        public CAUploadDAO(Guid theThread, ServiceConfig ConfigSettings)
        {
            _ConfigSettings = ConfigSettings;
            SetProperties(theThread);
        }
        /// <summary>
        /// Loads the five named app settings in one call and derives the connection, upload URL,
        /// timer-job flag and service account from them. Each lookup reads
        /// SingleOrDefault(...).Value. A missing setting name gives null and throws
        /// NullReferenceException, and a duplicated name throws InvalidOperationException. A
        /// malformed ComplianceUploadURL makes the Uri constructor throw.
        /// </summary>
        private void SetProperties(Guid theThread)
        {
            _IsFileEncryptionEnabled = false;
            _EncryptionPassphrase = "";

            List<string> settingsNames = new List<string> { "xcAdminConnectionString",
                                                            "ComplianceClientId",
                                                            "ComplianceAuthURL",
                                                            "ComplianceUploadURL",
                                                            "ISSCMBYTIMERJOBENABLED"};
            settings = SharePointHelper.getAppSettings(settingsNames);//so that we have folder configuration values
            dbconnectionstring = settings.SingleOrDefault(s => s.Name == "xcAdminConnectionString").Value;
            // The connection string is pushed onto SharePointHelper before the connection object
            // is built and before the service account is resolved.
            SharePointHelper.ControlPointConnectionString = dbconnectionstring;

            oConnection = new dbConnection(dbconnectionstring);

            _ComplianceUploadURL = new Uri(settings.SingleOrDefault(s => s.Name == "ComplianceUploadURL").Value);

            String strIsCPUsingTimerJob = settings.SingleOrDefault(s => s.Name == "ISSCMBYTIMERJOBENABLED").Value;
            // For example, " True " gives true and "false" gives false. An empty value also gives
            // true, so this service stays idle unless the setting holds something other than true.
            _IsCPUsingTimerJob = String.IsNullOrEmpty(strIsCPUsingTimerJob) || strIsCPUsingTimerJob.Trim().ToLower() == "true";

            _ServiceAcctName = SharePointHelper.getControlPointAppPoolAccount();
            _ServiceAcctId = GetAccountUserId(_ServiceAcctName);

            threadGuid = theThread.ToString();
        }
        /// <summary>
        /// Close Database Connection
        /// </summary>
        public void Dispose()
        {
            // The connection is set to null after it is disposed, so a second Dispose call, or any
            // database method used afterwards, throws NullReferenceException.
            oConnection.Dispose();
            oConnection = null;
        }

        #endregion

        #region Publics

        /// <summary>
        /// Tool to get All Pending Submissions for the current farm server and process them
        /// </summary>
        public void ProcessPensingFileSubmissions()
        {
            // Nothing is fetched or submitted while the timer-job flag is set. The trace tells the
            // operator which setting to change to have this service do the processing instead.
            if (_IsCPUsingTimerJob) // control point is using timer job;so do not continue
            {
                WriteTrace(TraceLevel.Info, "ControlPoint is currently using SharePoint Timer Job to Process CA. Set Configuration setting to false to overide behavior and use windows service to process CA", ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                return;
            }
            
            ///service is responsible for
            /// 1) Submitting content to CA to get analysis
            WriteTrace(TraceLevel.Info, "Processing Pending Submissions..", ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
            //1) Submitting content from content cache for CA  : CP_GetPendingSubmissions
            List<PIIBatchItem> AllFilesForSubmission = GetFileForSubmissions(threadGuid);
            // The pending items are fetched by this instance's thread GUID. An empty result ends
            // the run without opening any SharePoint site.
            WriteTrace(TraceLevel.Info, string.Format("{0} Pending Submissions returned..", AllFilesForSubmission.Count), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
            //Call the process pending submiission
            if (AllFilesForSubmission.Count > 0)
            {
                SubmitPiiPendings(AllFilesForSubmission);
            }

        }

        private string GetSiteUrl(string Url)
        {
            string sectionUrl = Url;
            if (Url.ToLower().Contains("/sites/") || Url.ToLower().Contains("/teams/"))
            {
                int i = Url.ToLower().IndexOf("/sites/");
                if (i < 0)
                {
                    i = Url.ToLower().IndexOf("/teams/");
                }
                if (i > 0)
                {
                    i = i + 8;
                }
                sectionUrl = Url.Substring(0, i);
                List<string> secs = Url.Substring(i).Split('/').ToList<string>();
                sectionUrl = sectionUrl + secs[0];
            }
            return sectionUrl;
        }


        /// <summary>
        /// Upload each file to the Compliance Analyzer Service
        /// </summary>
        /// <param name="AllFilesForSubmission">List of BatchItem containing details for the files to be processed.</param>
        /// <returns>Count of the total number of files processed.</returns>
        public int SubmitPiiPendings(List<PIIBatchItem> AllFilesForSubmission)
        {
            // Returns the number of items passed in, whether or not they upload. An exception in
            // any site stops the loop, is traced as a warning, and leaves the later sites
            // unprocessed.
            int FileCount = 0;
            string FarmGuid = SharePointHelper.FarmId.ToString();
            string WapName = string.Empty;
            string WapGuid = string.Empty;
            string SiteName = string.Empty;
            string SiteGuid = string.Empty;
            string SiteUrl = string.Empty;
            string WebName = string.Empty;
            string WebGuid = string.Empty;
            string WebUrl = string.Empty;

            try
            {
                //first count the total number of files we are going to analyze
                FileCount += AllFilesForSubmission.Count;
                if (AllFilesForSubmission.Count > 0)
                {
                    //if files exist for analysis let's process everything for this submission
                    //get a unique site in the files set
                    var uniqueSites = (from x in AllFilesForSubmission
                                       group x by new { x.siteguid }
                                           into item
                                           select item.First()).Select(item => item.siteguid).ToList();


                    // uniqueSites keeps the first occurrence of each distinct siteguid in input
                    // order. Each site collection is therefore opened once for all its items,
                    // whatever their SubmissionId.
                    foreach (string siteGuid in uniqueSites)
                    {
                        ProcessSiteForSubmission(siteGuid, AllFilesForSubmission);
                    }


                }//files to process


            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered Submit Pending results  " + ex.ToString(), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
            }

            return FileCount;

        }


        /// <summary>
        /// Upload each file of the submission to the Content Analysis Service
        /// </summary>
        /// <param name="SubmissionId">Id of the submission to process.</param>
        /// <param name="AllFilesForSubmission">List of BatchItem containing details for the files to be processed.</param>
        private void ProcessSubmission(string SubmissionId, List<PIIBatchItem> AllFilesForSubmission)
        {
            //get a unique site in the files set
            var uniqueSites = (from x in AllFilesForSubmission
                   where x.SubmissionId == SubmissionId
                   group x by new { x.siteguid }
                       into item
                       select item.First()).Select(item => item.siteguid).ToList();


            // Same grouping as SubmitPiiPendings, but limited to items whose SubmissionId matches.
            // Items from other submissions in the same site are left for their own call.
            foreach (string siteGuid in uniqueSites)
            {
                ProcessSiteForSubmission(SubmissionId, siteGuid, AllFilesForSubmission);
            }

        }
        /// <summary>
        /// Collects the distinct web GUIDs of one site within one submission, in first-seen order,
        /// and hands them to the submission-filtered web overload.
        /// </summary>
        private void ProcessSiteForSubmission(string SubmissionId, string siteGuid, List<PIIBatchItem> AllFilesForSubmission)
        {

            List<string> uniqueWebs = (from item in AllFilesForSubmission
                                       where item.SubmissionId == SubmissionId &&
                                        item.siteguid == siteGuid
                               group item by new { item.webguid }
                                         into item
                                   select item.First()).Select(item => item.webguid).ToList();

            ProcessWebsForSubmission(SubmissionId, siteGuid, uniqueWebs, AllFilesForSubmission);
        }

        /// <summary>
        /// Overload without a submission filter: every pending item on the site is grouped by web,
        /// whatever its SubmissionId.
        /// </summary>
        private void ProcessSiteForSubmission(string siteGuid, List<PIIBatchItem> AllFilesForSubmission)
        {

            List<string> uniqueWebs = (from item in AllFilesForSubmission
                                       where item.siteguid == siteGuid
                               group item by new { item.webguid }
                                         into item
                                   select item.First()).Select(item => item.webguid).ToList();

            ProcessWebsForSubmission(siteGuid, uniqueWebs, AllFilesForSubmission);
        }

        /// <summary>
        /// Opens the site collection once, then each listed web, and for every distinct list in
        /// that web submits all of its pending items as one batch. The site and web details
        /// captured here come from the SPSite and SPWeb, not from the queued items, and feed the
        /// task-audit parameters. Nothing is caught here: a malformed GUID string makes the Guid
        /// constructor throw, and any exception propagates to SubmitPiiPendings.
        /// </summary>
        private void ProcessWebsForSubmission(string siteGuid, List<string> uniqueWebs, List<PIIBatchItem> AllFilesForSubmission)
        {
            string szStatus = "";
            string siteId = string.Empty;
            string siteName = string.Empty;
            string siteUrl = string.Empty;
            string wapName = string.Empty;
            string wapGuid = string.Empty;
            string webGuid = string.Empty;
            string webUrl = string.Empty;
            string webName = string.Empty;

            using (var site = new SPSite(new Guid(siteGuid)))
            {
                siteId = site.ID.ToString();
                siteName = site.RootWeb.Title;
                siteUrl = site.Url;
                wapName = site.WebApplication.Name;
                wapGuid = site.WebApplication.Id.ToString();

                foreach (string webguid in uniqueWebs)
                {
                    using (var web = site.OpenWeb(new Guid(webguid)))
                    {
                        webGuid = web.ID.ToString();
                        webUrl = web.Url;
                        webName = web.Title;

                        var uniqueLists = (from item in AllFilesForSubmission
                                           where item.siteguid == siteGuid &&
                                                 item.webguid == webguid
                                           group item by new { item.listguid }
                                               into item
                                               select item.First()).Select(item => item.listguid).ToList();

                        foreach (string listguid in uniqueLists)
                        {
                            // Items are sorted by listItemNo before filtering. The upload order,
                            // however, follows the order in which list.GetItems returns the
                            // matching items.
                            List<PIIBatchItem> FilesToSubmit = (from item in AllFilesForSubmission.OrderBy(item => item.listItemNo)
                                                                where item.siteguid == siteGuid &&
                                                                      item.webguid == webguid &&
                                                                      item.listguid == listguid
                                                                select item).ToList();

                            // The list is looked up by GUID on the web that is already open. Its
                            // title is used in the traces and as the audit subject.
                            SPList Plist = web.Lists[new Guid(listguid)];

                            List<TaskAuditResult> TaskLogMsgs = new List<TaskAuditResult>();
                            List<string> messages = new List<string>();

                            //Submit the batch 
                            szStatus = "PIIOperation: Submitting {0} items for List {1}";
                            WriteTrace(TraceLevel.Verbose, string.Format(szStatus, FilesToSubmit.Count.ToString(), Plist.Title), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                            // The batch call appends zero-length, failure and summary entries to
                            // TaskLogMsgs. The audit is written only when it added at least one
                            // entry.
                            SubmitComplianceBatchAnalysis(FilesToSubmit, Plist, TaskLogMsgs);//messages -> TaskLoggin

                            //write to task Audit - generate a file with unique name and write number of files and errors to it
                            if (TaskLogMsgs.Count > 0)
                            {
                                // @IsError is 0 for every audit written here, including audits
                                // whose messages report rejected files or a failed upload.
                                Dictionary<string, object> parameters = new Dictionary<string, object>
                                    {
                                        {"@FARMGUID", SharePointHelper.FarmId},
                                        {"@Subject", Plist.Title},
                                        {"@IsError", 0},
                                        //Needed for server name when setting the task id, used by notification
                                        {"@WAPNAME", wapName},
                                        {"@WAPGUID", wapGuid},
                                        {"@SITENAME", siteName},
                                        {"@SITEGUID", siteId},
                                        {"@SITEURL", siteUrl},
                                        {"@WEBNAME", webName},
                                        {"@WEBGUID", webGuid},
                                        {"@WEBURL", webUrl}
                                    };

                                WriteToTaskAudit(TaskLogMsgs, parameters);

                            }


                            szStatus = "PIIOperation: Submitted Batch analysis for List {0}; #files processed: {1}";
                            WriteTrace(TraceLevel.Verbose, string.Format(szStatus, Plist.Title, FilesToSubmit.Count.ToString()), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                        }

                        web.Dispose();
                    }

                }

                site.Dispose();
            }


        }



        /// <summary>
        /// Upload each file of the submission to the Compliance Analyzer Service
        /// </summary>
        /// <param name="SubmissionId">Id of the submission to process.</param>
        /// <param name="siteGuid">Id of the site holding the files.</param>
        /// <param name="uniqueWebs">Ids of the webs holding the files.</param>
        /// <param name="AllFilesForSubmission">List of BatchItem containing details for the files to be processed.</param>
        private void ProcessWebsForSubmission(string SubmissionId, string siteGuid, List<string> uniqueWebs, List<PIIBatchItem> AllFilesForSubmission)
        {
            string szStatus = "";
            string siteId = string.Empty;
            string siteName = string.Empty;
            string siteUrl = string.Empty;
            string wapName = string.Empty;
            string wapGuid = string.Empty;
            string webGuid = string.Empty;
            string webUrl = string.Empty;
            string webName = string.Empty;

            // Mirrors the unfiltered overload, except that lists and files are also filtered by
            // SubmissionId and the trace includes that id.
            using (var site = new SPSite(new Guid(siteGuid)))
            {

                siteId = site.ID.ToString();
                siteName = site.RootWeb.Title;
                siteUrl = site.Url;
                wapName = site.WebApplication.Name;
                wapGuid = site.WebApplication.Id.ToString();

                foreach (string webguid in uniqueWebs)
                {
                    using (var web = site.OpenWeb(new Guid(webguid)))
                    {
                        webGuid = web.ID.ToString();
                        webUrl = web.Url;
                        webName = web.Title;

                        var uniqueLists = (from item in AllFilesForSubmission
                                           where item.SubmissionId == SubmissionId &&
                                                 item.siteguid == siteGuid &&
                                                 item.webguid == webguid
                                           group item by new { item.listguid }
                                           into item
                                           select item.First()).Select(item => item.listguid).ToList();

                        foreach (string listguid in uniqueLists)
                        {
                            // The SubmissionId filter keeps one list's batch to that submission's
                            // items only.
                            List<PIIBatchItem> FilesToSubmit = (from item in AllFilesForSubmission.OrderBy(item => item.listItemNo)
                                                                where item.SubmissionId == SubmissionId &&
                                                                      item.siteguid == siteGuid &&
                                                                      item.webguid == webguid &&
                                                                      item.listguid == listguid
                                                                select item).ToList();

                            SPList Plist = web.Lists[new Guid(listguid)];

                            List<TaskAuditResult> TaskLogMsgs = new List<TaskAuditResult>();
                            List<string> messages = new List<string>();

                            //Submit the batch 
                            szStatus = "PIIOperation: Submitting {0} items for List {1} Batch Analysis Id {2}";
                            WriteTrace(TraceLevel.Verbose, string.Format(szStatus, FilesToSubmit.Count.ToString(), Plist.Title, SubmissionId), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                            SubmitComplianceBatchAnalysis(FilesToSubmit, Plist, TaskLogMsgs);//messages -> TaskLogging

                            //write to task Audit - generate a file with unique name and write number of files and errors to it
                            if (TaskLogMsgs.Count > 0)
                            {
                                Dictionary<string, object> parameters = new Dictionary<string, object>
                                    {
                                        {"@FARMGUID", SharePointHelper.FarmId},
                                        {"@Subject", Plist.Title},
                                        {"@IsError", 0},
                                        //Needed for server name when setting the task id, used by notification
                                        {"@WAPNAME", wapName},
                                        {"@WAPGUID", wapGuid},
                                        {"@SITENAME", siteName},
                                        {"@SITEGUID", siteId},
                                        {"@SITEURL", siteUrl},
                                        {"@WEBNAME", webName},
                                        {"@WEBGUID", webGuid},
                                        {"@WEBURL", webUrl}
                                    };

                                WriteToTaskAudit(TaskLogMsgs, parameters);

                            }


                            szStatus = "PIIOperation: Submitted Batch analysis for List {0}; #files processed: {1}";
                            WriteTrace(TraceLevel.Verbose, string.Format(szStatus, Plist.Title, FilesToSubmit.Count.ToString()), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                        }

                        web.Dispose();
                    }

                }

                site.Dispose();
            }

        }



        /// <summary>
        /// Submits only list items from same library
        /// </summary>
        /// <param name="files">PIIBatchItem list of files to submit.</param>
        /// <returns>List of messages indicating results</returns>
        public List<string> SubmitComplianceBatchAnalysis(List<PIIBatchItem> files, SPList list, List<TaskAuditResult> TaskLogMsgs)
        {

            // The auth token is fetched for the first distinct UserId in the batch, so every file
            // in this list batch is uploaded under that one user's token. Later, Convert.ToInt32
            // needs this string to be numeric.
            string token = files.Select(o => o.UserId).Distinct().FirstOrDefault().ToString();
            var FileCount = files.Count;
            PIIBatchItem ThisFile = new PIIBatchItem();
            List<string> messages = new List<string>();
            List<string> rejectedFileIds = new List<string>();
            List<string> acceptedFileIds = new List<string>();


            List<string> allListItemNos = new List<string>();
            string statusMsg = "";
            List<FileParameters> listItemsForBatch = new List<FileParameters>();

            //set query to all files in this library
            string qry = "<Where><In><FieldRef Name=\"ID\" /><Values>{0}</Values></In></Where>";
            List<string> fileIDs = new List<string>();

            SPQuery spQry;

            foreach (PIIBatchItem aFile in files)
            {
                // Each pending item becomes an Integer Value element, so the CAML In clause
                // fetches exactly these item IDs. For items 4 and 9 the Values element holds
                // <Value Type="Integer">4</Value><Value Type="Integer">9</Value>.
                fileIDs.Add(string.Format("<Value Type=\"Integer\">{0}</Value>", aFile.listItemNo));
            }
            spQry = new SPQuery();
            // Recursive scope makes the query reach items inside the list's folders as well as
            // those at its root.
            spQry.ViewAttributes = "Scope=\"Recursive\"";
            spQry.Query = string.Format(qry, string.Join("", fileIDs.ToArray()));

            //get all items in library
            foreach (SPListItem lst_item in list.GetItems(spQry))
            {
                //there should always be a match, or something is wrong
                ThisFile = files.Where(x => x.listItemNo == lst_item.ID).SingleOrDefault();

                // ThisFile is matched by item ID with SingleOrDefault, which runs before this try.
                // Duplicate listItemNo values in files therefore throw outside the per-item catch
                // and end the whole batch call.
                try
                {
                    byte[] sharepointFileBytes = null;
                    // isAttachment selects the source of the bytes. A value of 2 joins the item's
                    // text fields into a string, 1 loads the file at ThisFile.URL from the parent
                    // web, and any other value uses the item's own file. If the item has no file
                    // and isAttachment is not 2, the bytes stay null and the item is rejected
                    // below as zero length.
                    if (lst_item.File != null || ThisFile.isAttachment == 2)
                    {
                        SPFile sp_file = null;
                        if (ThisFile.isAttachment == 2)
                        {
                            ThisFile.txtData = GetTxtData(lst_item, ThisFile.isAttachment);
                            sharepointFileBytes = DataConversion.StringToBytes(ThisFile.txtData);
                        }
                        else
                        {
                            if (ThisFile.isAttachment == 1)
                            {
                                sp_file = list.ParentWeb.GetFile(ThisFile.URL);
                            }
                            else
                            {
                                sp_file = lst_item.File;
                            }
                            sharepointFileBytes = sp_file.OpenBinary();

                            // Empty content skips CryptBytes and falls through to the zero-length
                            // rejection.
                            if (_IsFileEncryptionEnabled && ThisFile.SubmissionType == "Single")
                            {
                                //we only encrypt single item submissions, it costs too much to search files to find which ones need decripting for Batch analysis
                                if (sharepointFileBytes.Length > 0)
                                {
                                    sharepointFileBytes = DataConversion.CryptBytes(_EncryptionPassphrase, sharepointFileBytes, false);
                                }
                            }
                        }
                    }

                    // Empty content is marked Rejected in the database rather than uploaded, and
                    // gets its own audit line. This covers an empty file, a missing file, or text
                    // fields that joined to nothing.
                    bool allowProcessing = true;
                    //if zero length, skip this item.
                    if (sharepointFileBytes == null || sharepointFileBytes.Length == 0)
                    {
                        allowProcessing = false;
                        statusMsg = string.Format("File {0}, Doc Id {1} cannot be uploaded because it is Zero Length", ThisFile.filename, ThisFile.DocSubmissionId);
                        TaskLogMsgs.Add(new TaskAuditResult()
                        {
                            JobId = ThisFile.SubmissionId,
                            Message = statusMsg
                        });
                        rejectedFileIds.Add(ThisFile.DocSubmissionId);
                        // jobStatus and Reason are set only on the in-memory item. The database
                        // status written at the end is Rejected.
                        ThisFile.jobStatus = "StatusContentSkipped";
                        ThisFile.Reason = "Zero Length File";
                    }

                    if (allowProcessing)
                    {
                        // File names lose every character outside letters, digits, space, dot and
                        // underscore before upload. For example, "Q3 report (final)#.docx" becomes
                        // "Q3 report final.docx".
                        var localFilename = StripSpecialCharacter(ThisFile.filename);
                        // FileId carries DocSubmissionId. Upload results are matched back on this
                        // key, and the cpDocPiiSubmission rows are updated by it.
                        listItemsForBatch.Add(new FileParameters
                        {
                            fileBytes = sharepointFileBytes,
                            FileName = localFilename,
                            FileId = ThisFile.DocSubmissionId,
                            Workflow = "ContentAnalysis",
                            ProfileId = ThisFile.ProfileId,
                            JobId = ThisFile.SubmissionId
                        });
                        statusMsg = string.Format("PIIOperation: SubmitComplianceBatchAnalysis: jobID: {0}; if we got here then success, bytes {1}", ThisFile.SubmissionId, sharepointFileBytes.Count().ToString());
                        WriteTrace(TraceLevel.Verbose, statusMsg, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                    }



                }
                //catch everything to allow processing to continue
                catch (Exception ex)
                {
                    // Any failure reading or preparing one item is traced, audited and the item
                    // rejected, and the loop moves on to the next item. The exception text also
                    // goes into messages, which later adds audit entries for the uploaded jobs.
                    statusMsg = string.Format("PIIOperation: SubmitComplianceBatchAnalysis: jobID: {0}; fileID: {1}; ex: {2}", ThisFile.SubmissionId, ThisFile.DocSubmissionId, ex.ToString());
                    WriteTrace(TraceLevel.Error, statusMsg, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                    TaskLogMsgs.Add(new TaskAuditResult()
                    {
                        JobId = ThisFile.SubmissionId,
                        Message = statusMsg
                    });
                    rejectedFileIds.Add(ThisFile.DocSubmissionId);
                    messages.Add("SubmitPIIException : " + ex.ToString());
                    ThisFile.jobStatus = "StatusIncomplete";
                }
            }


            // Nothing is uploaded when every item was skipped or failed. Those rejections still
            // reach the database update below.
            if (listItemsForBatch.Count > 0)
            {
                // uploads and updates the db
                try
                {
                    var helper = new CAUploadHelper(_ComplianceUploadURL);
                    // A non-numeric first user id makes Convert.ToInt32 throw. Like any token or
                    // upload failure, it is caught below and rejects the whole batch.
                    string token_val = GetUserAuthToken(Convert.ToInt32(token)).UserTokens.Token;
                    // BatchSize is the total byte count across all files in the batch and is used
                    // only in the trace.
                    double BatchSize = listItemsForBatch.Sum(item => item.fileBytes.Length);

                    statusMsg = String.Format("PIIOperation: SubmitComplianceBatchAnalysis: SendFileBatch2, Files: {0} Batch Size: {1} endpoint: {2}", listItemsForBatch.Count, (BatchSize), _ComplianceUploadURL);
                    WriteTrace(TraceLevel.Verbose, statusMsg, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                    var fileResults = helper.SendFilesToContentAnalysis(listItemsForBatch, token_val);
                    // Results with status Rejected or Error join the earlier rejections, and Sent
                    // counts as accepted. A result with any other status lands in neither list, so
                    // its database row keeps its current status.
                    rejectedFileIds.AddRange(fileResults.Where(x=>x.Status == "Rejected" || x.Status == "Error").Select(a => a.FileId));
                    acceptedFileIds = fileResults.Where(x=> x.Status == "Sent").Select(a => a.FileId).ToList();

                    // The rejected count in this summary includes items rejected before the
                    // upload, such as zero-length files.
                    string statusLogMsg = string.Format("Files attempted {0}, Files Submitted {1}, Files Rejected {2}", listItemsForBatch.Count, acceptedFileIds.Count, rejectedFileIds.Count);
                    messages.Add(statusLogMsg);


                }
                catch (Exception ex)
                {
                    // When the upload throws, every file in the batch is rejected. The audit
                    // message lists all rejected ids, including those rejected before the upload,
                    // and is filed under the job id of the last item read in the loop.
                    var fileIDList = listItemsForBatch.Select(a => a.FileId).ToList();
                    rejectedFileIds.AddRange(fileIDList);

                    statusMsg = string.Format("SubmitComplianceBatchAnalysis: SendFileBatch2, {0} Files rejected, ({1}) - {2}", fileIDList.Count, String.Join(",", rejectedFileIds.ToArray()), ex.ToString());
                    
                    TaskLogMsgs.Add(new TaskAuditResult()
                    {
                        JobId = ThisFile.SubmissionId,
                        Message = statusMsg
                    });
                    WriteTrace(TraceLevel.Error, "PIIOperation: SendFileBatch call: " + ex.ToString(), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);

                }

            }
            
            // Each message is copied into the audit once per distinct JobId among the uploaded
            // items. For a batch spanning jobs 11 and 12 with one summary message, two entries are
            // added. When nothing was uploaded, jobIds is empty and the messages reach only the
            // trace.
            foreach (string message in messages)
            {
                List<string> jobIds = listItemsForBatch.GroupBy(item => new { item.JobId })
                       .Select(item => item.First())
                           .Select(item => item.JobId)
                               .ToList();

                foreach (string jobId in jobIds)
                {
                    TaskLogMsgs.Add(new TaskAuditResult()
                    {
                        JobId = jobId,
                        Message = string.Format("Submit for Batch Analysis result: {0}", message)
                    });
                }

                statusMsg = "PIIOperation: SubmitComplianceBatchAnalysis: jobID: after SendFileBatch, uploadresults " + message;
                WriteTrace(TraceLevel.Verbose, statusMsg, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
            }

            // Accepted and rejected ids are written back as two separate UPDATE statements. Single
            // quotes inside ids are doubled and null ids become empty strings, so the ids a and
            // b'c produce IN ('a','b''c').
            if (acceptedFileIds.Count > 0 || rejectedFileIds.Count > 0)
            {
                //update our db for the pii
                string sqlStatement = "";
                if (acceptedFileIds.Count > 0)
                {
                    string ids = "'" + string.Join("','", acceptedFileIds.Select(id => (id ?? string.Empty).Replace("'", "''")).ToArray()) + "'";
                    sqlStatement = string.Format("Update cpDocPiiSubmission set Status = '{0}' where cpDocPiiSubmissionId in ({1})", "Submitted", ids);
                    oConnection.executeNonQuery(sqlStatement);
                }

                if (rejectedFileIds.Count > 0)
                {
                    string ids = "'" + string.Join("','", rejectedFileIds.Select(id => (id ?? string.Empty).Replace("'", "''")).ToArray()) + "'";
                    sqlStatement = string.Format("Update cpDocPiiSubmission set Status = '{0}' where cpDocPiiSubmissionId in ({1})", "Rejected", ids);
                    oConnection.executeNonQuery(sqlStatement);
                }
                acceptedFileIds.Clear();
                rejectedFileIds.Clear();
            }

            // The returned messages repeat what was already added to TaskLogMsgs and written to
            // the trace.
            return messages;

        }


        /// <summary>
        /// Removes runs of characters other than ASCII letters, digits, space, dot and underscore,
        /// so accented and other non-ASCII letters are removed too. A name made entirely of such
        /// characters becomes empty.
        /// </summary>
        private string StripSpecialCharacter(string inputContent)
        {
            string regMatchString = @"[^0-9a-zA-Z ._]+";
            return Regex.Replace(inputContent, regMatchString, string.Empty);
        }
        /// <summary>
        /// Builds text content for an item by joining its field values with commas; any
        /// isAttachment other than 2 returns an empty string. Because &amp;&amp; binds tighter than
        /// ||, Text fields are taken even when hidden, while Note fields are taken only when
        /// visible. A null value adds an empty entry, so Title "A", a null Text field and Notes "B"
        /// give "A,,B". A value that is not a string makes the cast throw, which ends the loop but
        /// keeps the values already collected.
        /// </summary>
        private string GetTxtData(SPListItem listItem, int isAttachment)
        {
          
            List<string> ValuesColl = null;
            if (isAttachment == 2)
            {
                string fldname = string.Empty;
                ValuesColl = new List<string>();
                try
                {


                    foreach (SPField item in listItem.Fields)
                    {
                        if (item.Type == SPFieldType.Text || item.Type == SPFieldType.Note && (!item.Hidden))
                        {
                            fldname = item.InternalName;
                            ValuesColl.Add((string)listItem[fldname]);

                            WriteTrace(TraceLevel.Verbose, "Process fieldname: FldType : Title - " + item.FieldValueType.ToString() + " : " + item.Title + "; internalName - " + fldname, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteTrace(TraceLevel.Verbose, "error reading fields: fieldname " + fldname + "; ex: " + ex.ToString(), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                }
                finally
                {
                    WriteTrace(TraceLevel.Verbose, "List Item text: " + ValuesColl, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPProcessing);
                }
            }


            if (ValuesColl == null || ValuesColl.Count == 0)
            {
                return string.Empty;
            }
            return string.Join(",", ValuesColl.ToArray());
        }

        /// <summary>
        /// Wrapper method for AppLogger.Log.WriteTrace 
        /// </summary>
        public void WriteTrace(TraceLevel tl, string message, ConfigFrameWork.ServiceConfiguration.TraceSwitches ts)
        {
            // Always passes true as the fourth argument to AppLogger.WriteTrace.
            AppLogger.WriteTrace(tl, message, ts, true);
            return;
        }

        #endregion

    }
}
