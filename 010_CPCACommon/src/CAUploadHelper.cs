/*
 * Splits a list of files into upload batches for a compliance content-analysis endpoint and
 * returns one status row per file. The constructor reads the batch byte limit from the
 * ComplianceMaxBatchSizeMB app setting. SendFilesToContentAnalysis sends each file above that
 * limit on its own, then walks the rest in chunks of 100, starting a new batch whenever the next
 * file would push the running byte total past the limit. Every batch goes through UploadBatchToCA,
 * which runs the send on a task with a twenty-minute wait and turns the reply text into Sent,
 * Rejected or Error for each file ID in that batch.
 */
using Brabefen.CloudHelper;
using static ConfigFrameWork.ServiceConfiguration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Data.OleDb;

using System.Collections;

using System.Web.Script.Serialization;

using Microsoft.Win32;

namespace CPCACommon
{
    public class CAUploadHelper
    {


#region Fields

        /// <summary>
        /// Endpoint whose OriginalString is passed to every batch send.
        /// </summary>
        private Uri _ComplianceUploadURL { get; set; }
        /// <summary>
        /// Batch limit in bytes, set once in the constructor as the megabyte setting times
        /// 1,000,000.
        /// </summary>
        private float maxBatchUploadSize { get; set; }
        private float maxfileSize { get { return 500000000; } } // 0.5gb
        /// <summary>
        /// Event name given to files on the chunked path; oversized files get their own Workflow
        /// value instead.
        /// </summary>
        private string workflow { get { return "ContentAnalysis"; } }

#endregion


#region Public Methods

        public CAUploadHelper(Uri complianceUploadUrl)
        {
            _ComplianceUploadURL = complianceUploadUrl;
            // file max size was set to 50mb, adjust this for the MaxRequestLength, as not to error
            List<AppSetting> CaSettings = SharePointHelper.getAppSettings(new List<string>() { "ComplianceMaxBatchSizeMB" });
            // The setting row must exist exactly once: SingleOrDefault throws on duplicates, and
            // with no row there is nothing to read Value from, so only a null or empty value falls
            // back to the default below.
            string settingvalue = CaSettings.SingleOrDefault(s => s.Name == "ComplianceMaxBatchSizeMB").Value;
            if (string.IsNullOrEmpty(settingvalue))
            {
                settingvalue = "50";
            }
            // Megabytes are decimal here: the default "50" gives 50,000,000 bytes. A non-numeric
            // setting makes Convert.ToSingle throw and the helper is not built.
            maxBatchUploadSize = Convert.ToSingle(settingvalue) * 1000000;
        }


        /// <summary>
        /// Returns one FileResults per input file, keyed by FileId and carrying the status of the
        /// batch that file was sent in.
        /// </summary>
        public List<FileResults> SendFilesToContentAnalysis(List<FileParameters> thefiles, string AuthToken)
        {            

            var finalresults = new List<FileResults>();
            // A file exactly at the limit stays on the batched path; only strictly larger files
            // are sent alone.
            var wayBigFiles = thefiles.Where(item => item.fileBytes.Length > maxBatchUploadSize).ToList(); 
            var batchFiles = thefiles.Where(item => item.fileBytes.Length <= maxBatchUploadSize).ToList();
            if (wayBigFiles.Count > 0)
            {
                foreach (var theFile in wayBigFiles)
                {
                    // Each oversized file becomes a one-file batch, so the running-size check
                    // further down never applies to it.
                    var sendfile = new SendFile();
                    sendfile.PrepareSingleFileTransfer(theFile.fileBytes);
                    sendfile.AddParametertoSingleFile("FileName", theFile.FileName);
                    sendfile.AddParametertoSingleFile("FileID", theFile.FileId);
                    sendfile.AddEventtoSingleFile(theFile.Workflow);
                    sendfile.AddParametertoSingleFileEvent("Profile", theFile.ProfileId);
                    sendfile.AddParametertoSingleFileEvent("JobID", theFile.JobId);
                    BatchUpload fileBatch = new BatchUpload();
                    fileBatch.AddFiletoBatch(sendfile);
                    var uploadResults = UploadBatchToCA(fileBatch, new List<string>() { theFile.FileId }, AuthToken);
                    finalresults.AddRange(uploadResults);
                }
            }

            if (batchFiles.Count > 0)
            {
                // The chunk size caps the number of files per batch, and the byte limit can split
                // a chunk further. With 250 files the chunks hold 100, 100 and 50.
                int piiBatchSize = 100; // Process in Chuncks of up to 100 items per batch
                for (int i = 0; i < batchFiles.Count; i += piiBatchSize)
                {
                    var currentfilebatch = batchFiles.Skip(i).Take(piiBatchSize).ToList();

                    // Running byte total of the files already added to fileBatch.
                    double currentbatchsize = 0;
                    BatchUpload fileBatch = new BatchUpload();
                    var currentfileids = new List<string>();
                    foreach (var theFile in currentfilebatch)
                    {
                        var sendfile = new SendFile();
                        sendfile.PrepareSingleFileTransfer(theFile.fileBytes);
                        sendfile.AddParametertoSingleFile("FileName", theFile.FileName);
                        sendfile.AddParametertoSingleFile("FileID", theFile.FileId);
                        sendfile.AddEventtoSingleFile(workflow);
                        sendfile.AddParametertoSingleFileEvent("Profile", theFile.ProfileId);
                        sendfile.AddParametertoSingleFileEvent("JobID", theFile.JobId);
                        // if the incoming file makes it exceed the max file size, send off the current batch, then create a new one
                        if ((currentbatchsize + theFile.fileBytes.Length) > maxBatchUploadSize)
                        {
                            // Guards against sending an empty batch.
                            if (fileBatch.UploadBatch.Count > 0)
                            {
                                var uploadResults = UploadBatchToCA(fileBatch, currentfileids, AuthToken);
                                finalresults.AddRange(uploadResults);
                                // The ID list is reset only together with a send, so it always
                                // names exactly the files held in fileBatch.
                                currentfileids = new List<string>();
                            }
                            fileBatch = new BatchUpload();
                            currentbatchsize = 0;
                        }
                        currentbatchsize = currentbatchsize + theFile.fileBytes.Length;                        

                        fileBatch.AddFiletoBatch(sendfile);
                        currentfileids.Add(theFile.FileId);                        
                    }
                    // Sends whatever is left of this chunk, so a batch never spans two chunks of
                    // 100.
                    if (fileBatch.UploadBatch.Count > 0)
                    {
                        var uploadResults = UploadBatchToCA(fileBatch, currentfileids, AuthToken);
                        finalresults.AddRange(uploadResults);
                    }

                }
            }
            // Results are grouped: oversized files come first, then the batched files in chunk
            // order, which need not match the input order.
            return finalresults;
        }

#endregion


#region Private Methods

        /// <summary>
        /// The reply describes the whole batch, so every file ID passed in gets the same status.
        /// The caller must pass the IDs of exactly the files in FileBatch.
        /// </summary>
        private List<FileResults> UploadBatchToCA(BatchUpload FileBatch, List<string> fileIds, string AuthToken)
        {
            List<FileResults> responses = new List<FileResults>();
            string misMsg = "";
            string logmessage = "";
            try
            {
                string uploadmsg = "";
                // The send runs on a task so the wait can be abandoned after twenty minutes.
                // uploadmsg is both captured by the lambda and assigned from its return value.
                var task = Task.Factory.StartNew(() => { return uploadmsg = FileBatch.SendFileBatch(_ComplianceUploadURL.OriginalString, AuthToken); });
                // Task.Wait with a timeout does not stop the task. If it has not yet written
                // uploadmsg, the timeout text below is used, which fails the success check and
                // marks the batch Rejected.
                if (task.Wait(TimeSpan.FromMinutes(20)))
                {
                    logmessage = string.Format("SubmitComplianceBatchAnalysis: Waiting for FileBatch: {0}", FileBatch.CorrelationID);
                    WriteTrace(TraceLevel.Verbose, logmessage, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPSP);
                }
                else if (String.IsNullOrEmpty(uploadmsg))
                {
                    uploadmsg = "Send Batch Interface Timed out";
                }
                // Success is recognised only by this phrase in the reply. Any other text,
                // including the timeout message, counts as a rejection.
                if (uploadmsg.Contains("All files are submitted to Workflow Queue"))
                {
                    logmessage = string.Format("SubmitComplianceBatchAnalysis: FileBatch uploaded with correlation ID: {0}", FileBatch.CorrelationID);
                    WriteTrace(TraceLevel.Verbose, logmessage, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPSP);
                    misMsg = "Sent";
                }
                else
                {
                    misMsg = "Rejected";
                    logmessage = string.Format("SubmitComplianceBatchAnalysis: FileBatch rejected for correlation ID: {0} do to {1}", FileBatch.CorrelationID, uploadmsg);
                    WriteTrace(TraceLevel.Info, logmessage, ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPSP);
                }
            }
            catch (Exception exms)
            {
                misMsg = "Error";
                WriteTrace(TraceLevel.Error, "SendFileBatch call: " + exms.ToString() + " with correlation ID: " + FileBatch.CorrelationID.ToString(), ConfigFrameWork.ServiceConfiguration.TraceSwitches.CPSP);
            }

            foreach (var fileid in fileIds)
            {
                // JobId is left empty, so callers get only the file ID and the status.
                responses.Add(new FileResults() { FileId = fileid, JobId = "", Status = misMsg });
            }
            return responses;
        }
        public void WriteTrace(TraceLevel tr, string sMsg, ConfigFrameWork.ServiceConfiguration.TraceSwitches switcht)
        {
            Logger.Log.WriteTrace(tr, sMsg, switcht, true);
        }


#endregion

    }


}
