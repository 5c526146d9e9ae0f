/*
 * Scans SharePoint lists, library files, attachments and list-item text for personally
 * identifiable information. Each candidate is recorded in the PII database and queued in the batch
 * list of a shared PIIAnalysisData for later analysis. ProcessJob passes a whole job to the action
 * manager. ProcessListAction, sProcessList and ProcessList page through one list, and
 * ProcessListItemAction handles a single item; all of these end in the last ProcessListItem
 * overload, which decides per file whether to submit it. The traversal's ActionData carries
 * settings, the batch list and the skipped count between calls, and its taskID serves as the
 * submission id. Static counters let a temporary license intercept items once an upload limit is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

using Microsoft.SharePoint;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using SPRuntime = Belvovan.SPAccessCore.CoreSPCompatible;
using xcStandardLib;
using PIIBatchItem = CPCACommon.PIIBatchItem;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// The instance methods read a trv field that this class does not declare, so its ActionData
    /// must hold a PIIAnalysisData before ProcessListAction, sProcessList or ProcessList runs.
    /// </summary>
    public  class PersonallyIdentifiableInfoOperation : OperationBase
    {
        /// <summary>
        /// Static and shared by every instance. It is overwritten by each constructor run, and when
        /// true it turns on the upload-limit checks in ContinueProcessingAction, in the batching
        /// step and in UpdateProcessingCounts.
        /// </summary>
        public static bool ProcessingWithTemporyLicense = false;
        /// <summary>
        /// The default of 20000 holds only until a constructor replaces it with the value from
        /// PIICommon.GetComplianceUploadLimit.
        /// </summary>
        public static int ProcessingWithTemporyLicenseLimit = 20000;
        /// <summary>
        /// The uploaded count read at construction. When it is zero, resubmitted items are not
        /// subtracted from processed counts, so every batched item counts against the limit.
        /// </summary>
        public static int ProcessingWithTemporyLicenseStartCount = 0;

        /// <summary>
        /// Deserializes the job's parameter XML into PIIAnalysisData, gives recurring jobs a unique
        /// scan name, and hands the data to the action manager under the common node's guid and
        /// type. Any warnings the submission leaves are then copied into the job status.
        /// </summary>
        public override void ProcessJob(string TaskID, xcJobDataContract job,
            List<PTTreeNode> selection, PTTreeNode common)
        {
            var pOperations = new Actions.ActionManager();
            var analysisData = CoreCommon.DeserializeXMLToObject<PIIAnalysisData>(job.sParmXml);
            // Renaming happens only for recurring jobs whose scan name is already taken; a one-off
            // job keeps a duplicate name as given.
            if(job.Recurring && !String.IsNullOrEmpty(analysisData.ScanName)
            &&!PIICommon.IsSubmissionNameUnique(analysisData.ScanName)){
                // The name is split on single spaces so that each token of an earlier appended
                // timestamp can be tested on its own.
                var sName = analysisData.ScanName.Split(' ').ToList();
                var sNameList = new List<string>();
                foreach(var str in sName){
                   try{
                        DateTime currDate = DateTime.Parse(str);
                    }catch (Exception ex) {
                        // A token that fails DateTime.Parse is kept, unless it is the AM/PM
                        // designator, which does not parse alone. Tokens that do parse as a date
                        // or time skip this catch and are dropped.
                        if(!(str == "PM" || str == "AM")){
                            sNameList.Add(str);
                        }
                    }
                }
                // With a stored name of "Weekly Scan" followed by an earlier timestamp, the date
                // and time tokens are dropped and the current timestamp is appended. Repeated runs
                // therefore keep a single timestamp instead of a growing one. Both the parse and
                // ToString use the current culture.
                analysisData.ScanName = string.Join(" ", sNameList.ToArray()) + " " + DateTime.Now.ToString();
            }
            
            // The job code is forced to the submit action before the action data is stored, so the
            // scheduler records this job as a PII submission.
            job.sJobCode = "SubmitPII";
            // Skipped counts must start at zero before submission, because the per-list task
            // details report analysisData.skippedItems.
            InitAnalysisData(analysisData);
            Core.Logic.Scheduling.SchedulingCommon.UpdateActionData(job, selection, analysisData);
            // The final true and the common node's guid and type are passed straight through; the
            // selection list only reaches the action through UpdateActionData above.
            pOperations.SubmitPIIAction(TaskID, analysisData, common.guid.ToString(), common.type, true); 
            
           
            job.sStatus = analysisData.sWarnings;
        }

        private static void InitAnalysisData(PIIAnalysisData data)
        {
            //12.4.218 - added for including failures count
            data.skippedItems = 0;
        }

        /// <summary>
        /// Enables both auxiliary-common and list processing, then reloads the three static license
        /// fields. Creating any instance therefore refreshes the limit state for all of them.
        /// </summary>
        public PersonallyIdentifiableInfoOperation()
            : base()
        {
            ProcessCommonAux = true;
            ProcessLists = true;
            // The flag is true when the feature string of the license stamp does not contain the
            // PII feature (IndexOf returns -1), so only licenses without that feature are subject
            // to the upload limit.
            ProcessingWithTemporyLicense = Details.CPLicenseActivator.GetStamp("", Common.GetCPCurrentVersion(false), true).Features.IndexOf(BelvovanValue.getFeature("PII")) < 0;
            ProcessingWithTemporyLicenseLimit = PIICommon.GetComplianceUploadLimit();
            // The start count is taken once here. Later limit checks call
            // GetComplianceUploadedCount again to get the live value.
            ProcessingWithTemporyLicenseStartCount = PIICommon.GetComplianceUploadedCount();
        }
        /// <summary>
        /// Processes one list item that an event or policy has handed in. Additions[0] is the rule
        /// id, [1] is the source ("EV" or anything else) and [2] is the profile id. The element at
        /// index 0 is read for the trace before any check, so the list must not be empty, and the
        /// "EV" path needs all three entries.
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem iListItem, IxcCPUser iUser,
            galsaRio.Logic.Traverse trv, List<object> Additions)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, "in ProcessListItemAction : Additions " + Additions[0].ToString(), PIICommon.SDASwitch);
            int processedCount =  0;
            // With a temporary license, an item arriving after the uploaded count reaches the
            // limit is ignored silently and the operation keeps going.
            if(!ContinueProcessingAction())
            {
                // maximum limit exceeded, do not process
                return;
            }
            if(Additions[1].ToString() == "EV" )
            {
                // Only the "EV" path creates a Traverse when none is given. The non-EV call and
                // the block below use trv directly.
                if (trv == null)
                    trv = new Traverse();
                processedCount = ProcessListItem(iListItem, trv, "EV", Additions[0].ToString(), Additions[2].ToString());
            }
            else
            {
                // Any source other than "EV" is treated as a compliance-analysis ("CA") submission
                // without a rule or profile.
                processedCount = ProcessListItem(iListItem, trv, "CA", null, null);
            }
            // Under elevated privileges, the method checks whether this item completes its list.
            // trv.Items is looked up by web id and then by list id to get the items planned for
            // the list.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                var itemsToBeProcessedInListCount = Common.GetMember(trv.Items, iListItem.ParentList.ParentWeb.ID);
                if (itemsToBeProcessedInListCount != null && itemsToBeProcessedInListCount.ContainsKey(iListItem.ParentList.ID))
                {
                    var processData = (PIIAnalysisData)trv.ActionData;
                    // The list counts as finished when batched items plus skipped items reach the
                    // planned count. For example, 10 planned items with 7 batched and 3 skipped
                    // gives 10 >= 10, so the task detail is written once for the library.
                    if (processData.skippedItems + processData.lstPIIBatch.Count >= itemsToBeProcessedInListCount[iListItem.ParentList.ID].Count)
                    {
                        int failureCount = processData.skippedItems;
                        // The skipped part appears only when the count is positive, giving for
                        // example "Processed 7 items; Skipped items 3; from library 'Docs'".
                        string detailTextToLog = String.Format("Processed {0} items; {1}from library '{2}'", processedCount.ToString(),
                            failureCount > 0 ? $"Skipped items {failureCount}; " : "",
                            iListItem.ParentList.Title);
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, iListItem.ParentList, detailTextToLog);
                    }
                }
            });
            // A count of zero leaves the stored upload total untouched. Resubmitted items were
            // already subtracted by ProcessListItem, so 0 is passed for them here.
            if (processedCount > 0)
            {
                UpdateProcessingCounts(processedCount, 0); 
            }
        }

        /// <summary>
        /// Returns false only when a temporary license is active and the live uploaded count is at
        /// or above the limit. With a limit of 20000, a count of 20000 stops processing and 19999
        /// does not.
        /// </summary>
        public bool ContinueProcessingAction()
        {
            bool doProcessing = true;
            // For Temporary license, Avoid uploading to compliance once we hit the limit, Log a message, but do not stop the operation.
            if (ProcessingWithTemporyLicense && PIICommon.GetComplianceUploadedCount() >= ProcessingWithTemporyLicenseLimit)
            {
                doProcessing = false;
            }
            return doProcessing;
        }

        public override void ProcessListAction(IxcCPList list)
        {
            try
            {
                var analysisData = (PIIAnalysisData)trv.ActionData;
                // A new batch list is started for every list, so the counts reported by
                // ProcessList cover that list alone.
                analysisData.lstPIIBatch = new List<PIIBatchItem>();
                var tempBaseTemplate = list.BaseTemplate.ToString();
                // A list is scanned only when the selected formats contain the "All" resource
                // value or the list's base template number as a string. A null selection skips
                // every list.
                if (analysisData.SelectedFileFormats != null &&
                (analysisData.SelectedFileFormats.Contains(xcAdminResources.All1) || analysisData.SelectedFileFormats.Contains(tempBaseTemplate)))
                {
                    ProcessList(list);
                }
                else
                {
                    // SelectedFileFormatsText is joined for the trace only. It is assumed non-null
                    // here even though SelectedFileFormats was null-checked.
                    var SelectedBaseTemplatesStr = string.Join(", ", analysisData.SelectedFileFormatsText.ToArray());
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: ProcessListAction: Omitting '" + list.Title + "'; Selected BaseTemplates: '" + SelectedBaseTemplatesStr + "'; Actual BaseTemplate: " + tempBaseTemplate, PIICommon.SDASwitch);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from ProcessList, is traced at verbose level and not
                // rethrown, so the traversal continues with the next list.
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: Exception while processing list '" + list.Title + "'. " + ex.ToString(), PIICommon.SDASwitch);
            }
        }

        /// <summary>
        /// Entry point by string ids. The Guid constructor throws on a malformed id, and unlike
        /// ProcessListAction there is no catch here and the batch list is not reset before
        /// ProcessList runs.
        /// </summary>
        public void sProcessList(string siteguid, string webguid, string listguid)
        {
            Guid siteId = new Guid(siteguid);
            Guid webId = new Guid(webguid);
            Guid listId = new Guid(listguid);

            // The site, web and list ids resolve the list object; the same base-template filter as
            // ProcessListAction follows.
            IxcCPList list = ListItemsCommon.GetXcList(siteId, webId, listId);

            var analysisData = (PIIAnalysisData)trv.ActionData;
            var tempBaseTemplate = list.BaseTemplate.ToString();
            if (analysisData.SelectedFileFormats != null &&
            (analysisData.SelectedFileFormats.Contains(xcAdminResources.All1) || analysisData.SelectedFileFormats.Contains(tempBaseTemplate)))
            {
                ProcessList(list);
            }            
            
        }

        
        /// <summary>
        /// Scans every item of one list in pages. Each item gets its library file checked, then,
        /// for non-library lists, its attachments and its field text. One PII connection is shared
        /// by all calls, and all rows are recorded under the task id as submission id.
        /// </summary>
        public void ProcessList(IxcCPList list)
        {
            var webguid = list.ParentWeb.ID.ToString();
            var siteguid = list.ParentWeb.Site.ID.ToString();
            var listguid = list.ID.ToString();
            var farmguid = list.ParentWeb.Site.WebApplication.Farm.Id.ToString();
            var wapguid = list.ParentWeb.Site.WebApplication.Id.ToString();
            var analysisData = (PIIAnalysisData)trv.ActionData;

            string submissionId = "";
            int processedItems = 0;
            string strSelection = "";
            // The current traversal selection is serialized once and stored with the submission
            // row.
            strSelection = Core.Logic.Selection.SelectionCommon.SerializeSelection(trv.selection);

            string scanname = analysisData.ScanName;
            string scandescription = analysisData.ScanDescription;
            string profileid = analysisData.ProfileId;
            string userid = analysisData.UserId;

            // Empty lists open no connection, write no task detail and change no counts.
            if (list.ItemCount > 0)
            {
                
                WebDataManager dbManPII = new WebDataManager();
                const string dbTypePII = "PII";                
                // The connection is opened here and passed down to every ProcessListItem call, so
                // those calls do not open their own. It is closed after the try block.
                dbManPII.OpenConnection(dbTypePII, CommonC.GetConnectionString("xcAdminConnectionString"));
                submissionId = trv.taskID;

                if (String.IsNullOrEmpty(scanname)) { scanname = "Compliance Scan " + System.DateTime.Now.ToString(); }
                // The submission row is inserted only when the task id is not yet in the database,
                // so later lists of the same task reuse one submission.
                if (!PIICommon.DoesSubmissionIDExist(submissionId, dbManPII, dbTypePII))
                {
                    CommonC.InsertCpSubmission(submissionId, "Bulk", scanname, scandescription, strSelection, null, profileid,  userid, dbManPII);
                }
                var listItemIds = SPAccessC.GetListItemIds(list);

                // For example, 120 items divided into pages of 50 gives Ceiling(2.4) = 3 pages.
                int scrollingBatchCount = 50;
                int totalItemCount = list.ItemCount;
                double totalPages = (totalItemCount > 0) ? Math.Ceiling(totalItemCount / (double)scrollingBatchCount) : 0;
                analysisData.lstPIIBatch.Clear();
                try
                {
                    if (totalPages > 0)
                    {
                        List<int> remainingItemsIds = null;
                        for (int pgIndex = 0; pgIndex < totalPages; pgIndex++)
                        {
                            // The first page draws from all item ids. Each call returns through
                            // the out parameter the ids it did not fetch, and the next page
                            // fetches from those.
                            var bucket = ListItemsCommon.GetIListItemsColl((remainingItemsIds == null) ? listItemIds : remainingItemsIds, list, "", scrollingBatchCount, null, out remainingItemsIds);

                            // The first call uses the overload that only acts on library files
                            // (isAttachment 0). For items of an ordinary list it returns 0 without
                            // recording anything.
                            foreach (var ixcListItem in bucket)
                            {
                                //Process the item first
                                processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                                    submissionId, dbManPII, processedItems, ixcListItem, analysisData, trv, "CA", null, 0);

                                try
                                {
                                    // Note: Item attachments will not be reviewed for libraries 
                                    if (!list.isLibrary())
                                    {

                                        // isAttachment codes used by the record-building overload:
                                        // 0 is a library file, 1 an item attachment, 2 the item's
                                        // own field text.
                                        int isAttachment = 1;
                                        // Attachments are scanned only when the analysis settings
                                        // ask for them. The single-item path scans them
                                        // regardless.
                                        if (((analysisData.bIncludeAttachments) && (ixcListItem.Attachments.Count > 0)))
                                        {
                                            IxcCPAttachmentCollection attachments = ixcListItem.Attachments;
                                            try
                                            {
                                                for (int index = 0; index < ixcListItem.Attachments.Count; index++)
                                                {
                                                    isAttachment = 1;
                                                    var attachmentName = string.Empty;
                                                    if (SPAccessC.isClientOM)
                                                    {
                                                        string tempUrl = attachments.UrlPrefix;
                                                        // In the client object model, the prefix is cut at
                                                        // its last '/' and the attachment name is appended
                                                        // after a '/'. The server path simply concatenates
                                                        // prefix and name.
                                                        tempUrl = tempUrl.Substring(0, tempUrl.LastIndexOf("/"));
                                                        attachmentName = tempUrl + "/" + attachments[index];
                                                    }
                                                    else
                                                    {
                                                        attachmentName = attachments.UrlPrefix + attachments[index];
                                                    }

                                                    var file = list.ParentWeb.GetFile(attachmentName);
                                                    // The prefix passed on matches the form used to
                                                    // build the name: the raw prefix on the server, or
                                                    // the prefix minus its last segment plus '/' in the
                                                    // client model.
                                                    var urlPrefix = (!SPAccessC.isClientOM) ? attachments.UrlPrefix : Common.RemoveLastURLPart(attachments.UrlPrefix) + "/";
                                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "ProcessListItem: fileURL '" + attachmentName + "'; URLPrefix '" + urlPrefix + "'; isAttachment " + isAttachment, PIICommon.SDASwitch);
                                                    processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                                                        submissionId, dbManPII, processedItems, ixcListItem, analysisData, trv, isAttachment, file, urlPrefix, "CA", null);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: ProcessList attachment error processing attachment : " + ixcListItem.Name + " exception: " + ex.ToString(), PIICommon.SDASwitch);
                                            }

                                        }

                                        Boolean includeTextData = true;
                                        // Text scanning is off only when the
                                        // IncludeTextWhenScanning setting reads "false" in any
                                        // letter case. Any other value keeps it on.
                                        if (CoreCommon.getAppSettings("IncludeTextWhenScanning").ToUpper() == "FALSE")
                                        {
                                            includeTextData = false;
                                        }

                                        isAttachment = 2;
                                        if (includeTextData)
                                        {
                                            // Lists with base template 544 (Workflow History)
                                            // never have their text scanned; their attachments
                                            // still are.
                                            if (list.BaseTemplate.ToString() != "544") //Workflow History
                                            {
                                                // Finally process the actual item itself
                                                processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                                                   submissionId, dbManPII, processedItems, ixcListItem, analysisData, trv, isAttachment, null, null, "CA", null);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: ProcessList attachments exception: " + ixcListItem.Name + " exception: " + ex.ToString(), PIICommon.SDASwitch);
                                }
                            }

                        }
                    }

                    //12.4.218 - editing for adding status for failed operations and skipped items
                    var failureCount = analysisData.skippedItems;
                    // The reported count is the size of the batch list, not the running total
                    // returned by the calls, so items that were skipped or intercepted are not
                    // included.
                    processedItems = analysisData.lstPIIBatch.Count;
                    string detailTextToLog = "Processed " + processedItems.ToString() + " items; " + ((failureCount > 0) ? $"Skipped items {failureCount};" : "") + " from library '" + list.Title + "'";
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, detailTextToLog);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while processing list '" + list.Title + "'. " + ex.ToString(), PIICommon.SDASwitch);
                }

                // Connection cleanup is outside the try, so it runs even when the paging loop
                // throws.
                dbManPII.CloseAll();
                if(processedItems > 0 && ProcessingWithTemporyLicense)
                {
                    // Resubmitted items are counted from the whole batch, so
                    // UpdateProcessingCounts can leave them out of the upload total when a start
                    // count exists.
                    int reSubmittedItemsCount = (((PIIAnalysisData)trv.ActionData).lstPIIBatch).AsEnumerable().Count(i => i.ReSubmittedItem);
                    UpdateProcessingCounts(processedItems, reSubmittedItemsCount);
                } 
            }
        }



        /// <summary>
        /// Adds code to iterate through the List and call ProcessListItem once for the List Item and once for 
        /// each attachment
        /// Includes cap.104e on Item Level : Review final state of lists
        /// </summary>
        /// <param name="src"></param>
        /// <returns>int - number of items processed</returns>
        private static int ProcessListItem(IxcCPListItem li, Traverse trv, string src, string ruleid, string profileid)
        {
            // Scans a single item and returns the batch size, less resubmitted items when a
            // temporary license with a nonzero start count applies. It opens and closes its own
            // PII and task-log connections.
            int processedItems = 0;
            PTTreeNode node = null;
            IxcCPList list = li.ParentList;
            string submissionId = trv.taskID;
            string scanname = "";
            string scandescription = "";
            string strSelection = "";
            string profile = "";

            // A traversal without a task id gets a new GUID, which is written back to trv so later
            // calls on the same traversal share the submission.
            if(string.IsNullOrEmpty(submissionId))
                trv.taskID = submissionId = System.Guid.NewGuid().ToString();

            var analysisData = (PIIAnalysisData)trv.ActionData;

            var webguid = list.ParentWeb.ID.ToString();
            var siteguid = list.ParentWeb.Site.ID.ToString();
            var listguid = list.ID.ToString();
            var farmguid = list.ParentWeb.Site.WebApplication.Farm.Id.ToString();
            var wapguid = list.ParentWeb.Site.WebApplication.Id.ToString();
            string nodeType = "";
            bool listItem = li.ParentList.isLibrary();
            nodeType = listItem ? "LIB" : "LIST";
            string uid = CommonC.GetUserId(SPRuntime.DeClaimName(PIICommon.GetControlPointServiceAccount())).ToString();
            // Without analysis data, defaults are built locally. The scan name uses an
            // invariant-culture timestamp with milliseconds, and the description names the file
            // for a library or the title for a list.
            if (analysisData == null)
            {
                analysisData = new PIIAnalysisData();
                analysisData.ScanName = scanname = "Compliance Scan " + System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt", CultureInfo.InvariantCulture);
                analysisData.ScanDescription = scandescription = (listItem) ?
                    xcAdminResources.ScanTriggeredForLibItem + "'" + li.Name + "'" :
                    xcAdminResources.ScanTriggeredForListItem + "'" + li.Title + "'";
                analysisData.lstPIIBatch = new List<PIIBatchItem>();
                // A missing profile id or "0" falls back to the ComplianceProfileId app setting.
                if (string.IsNullOrEmpty(profileid) || profileid == "0")
                    analysisData.ProfileId = profile = CoreCommon.getAppSettings("ComplianceProfileId");
                else analysisData.ProfileId = profile = profileid;
                analysisData.UserId = uid;
            }
            else
            {
                scanname = analysisData.ScanName;
                scandescription = analysisData.ScanDescription;
                profile = analysisData.ProfileId;
                uid = analysisData.UserId;
            }

            // Event-driven scans add the item's list or library node to the selection, so the
            // serialized selection below records where the scan came from.
            if (src == "EV")
            {
                node = SPAccess.GetSelectionNode(nodeType, webguid, siteguid, new Guid(listguid));
                trv.selection.Add(node);
            }

            strSelection = Core.Logic.Selection.SelectionCommon.SerializeSelection(trv.selection);

            var dbManPII = new WebDataManager();
            const string dbTypePII = "PII";
            dbManPII.OpenConnection(dbTypePII, CommonC.GetConnectionString("xcAdminConnectionString"));
            // The submission type is "Single" for event scans and "Bulk" for everything else; the
            // rule id is stored with it whichever type applies.
            string subtype = (src == "EV") ? "Single" : "Bulk";
            if (!PIICommon.DoesSubmissionIDExist(submissionId, dbManPII, dbTypePII))
            {

                CommonC.InsertCpSubmission(submissionId, subtype, scanname, scandescription, strSelection, ruleid, profile, uid, dbManPII);
            }

            if (li.ParentList.isLibrary())
            {
                // A library item is submitted once as its file. Attachments and field text apply
                // only to ordinary lists.
                int processIsAttachment = 0;
                processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                                submissionId, dbManPII, processedItems, li, analysisData, trv, src, ruleid, processIsAttachment);

            }
            else
            {
                int processIsAttachment = 1;
                // All attachments are scanned here whether or not bIncludeAttachments is set. An
                // exception stops the remaining attachments of this item but not the text step.
                if (((li.Attachments.Count > 0)))
                {
                    IxcCPAttachmentCollection attachments = li.Attachments;
                    try
                    {
                        for (int index = 0; index < li.Attachments.Count; index++)
                        {
                            processIsAttachment = 1;
                            var attachmentName = string.Empty;
                            if (SPAccessC.isClientOM)
                            {
                                string tempUrl = attachments.UrlPrefix;
                                tempUrl = tempUrl.Substring(0, tempUrl.LastIndexOf("/"));
                                attachmentName = tempUrl + "/" + attachments[index];
                            }
                            else
                            {
                                attachmentName = attachments.UrlPrefix + attachments[index];
                            }

                            var file = list.ParentWeb.GetFile(attachmentName);
                            var urlPrefix = (!SPAccessC.isClientOM) ? attachments.UrlPrefix : Common.RemoveLastURLPart(attachments.UrlPrefix) + "/";
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "ProcessListItem: fileURL '" + attachmentName + "'; URLPrefix '" + urlPrefix + "'; isAttachment " + processIsAttachment, PIICommon.SDASwitch);
                            processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                                submissionId, dbManPII, processedItems, li, analysisData, trv, processIsAttachment, file, urlPrefix, src, ruleid);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: ProcessList attachment error processing attachment : " + li.Name + " exception: " + ex.ToString(), PIICommon.SDASwitch);
                    }
                }

                // The text step follows the same IncludeTextWhenScanning rule and Workflow History
                // exclusion as ProcessList.
                Boolean includeTextData = true;
                if (CoreCommon.getAppSettings("IncludeTextWhenScanning").ToUpper() == "FALSE")
                {
                    includeTextData = false;
                }

                processIsAttachment = 2;
                if (includeTextData)
                {
                    if (list.BaseTemplate.ToString() != "544") //Workflow History
                    {
                        processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                           submissionId, dbManPII, processedItems, li, analysisData, trv, processIsAttachment, null, null, src, ruleid);
                    }

                }
            }

            //update the status from 'Running' to 'Pending'
            var dbManTaskLog = CommonC.OpenAdminConnection("TASKLOG");
            // The submission status is moved to Pending through a separate task-log connection
            // once all parts of the item are recorded.
            CommonC.UpdatePiiSubStatus("Pending", submissionId, dbManTaskLog, "TASKLOG");

            string operaType = "Analyze Content";
            var submitSource = src == "EV" ? "ComtrolPoint Policy Submit" : "List Item Submit";
            // The task XML stores the operation name, the scan name in the Analysis element and
            // the submit source in the FileFormatFilter value.
            string taskXML = String.Format("<UserData><TopInfo><operation>{0}</operation><Analysis>{1}</Analysis><FileFormatFilter><Value>{2}</Value></FileFormatFilter></TopInfo></UserData>", operaType, analysisData.ScanName, submitSource);
            TaskWriter.WriteTaskInfo(submissionId, taskXML, trv.sCurrentUser, 
              dbManTaskLog, operaType);

            dbManTaskLog.CloseAll();
            dbManPII.CloseAll();
            if( processedItems > 0  && ProcessingWithTemporyLicense)
            {
                // With a start count of zero nothing is subtracted. Otherwise, for example, 5
                // processed with 2 resubmitted returns 3, and the result is clamped at 0.
                int reSubmittedItemsCount = ProcessingWithTemporyLicenseStartCount > 0 ? analysisData.lstPIIBatch.AsEnumerable().Count(i => i.ReSubmittedItem) : 0;
                processedItems -= reSubmittedItemsCount;
                if(processedItems < 0)
                {
                    processedItems = 0;
                }
            }
            return processedItems;
        }

        /// <summary>
        /// Adds this run's uploads to the stored compliance count, only under a temporary license.
        /// With a nonzero start count, 10 processed and 4 resubmitted add 6; with a zero start
        /// count all 10 are added. Negative results become 0.
        /// </summary>
        private static void UpdateProcessingCounts(int processedItems, int resubmittedItems)
        {
            if (ProcessingWithTemporyLicense)
            {
                // subtract re-submitted items from processedItems, so that those items will not be counted against Maximum count
                int uploadCounter = ProcessingWithTemporyLicenseStartCount > 0 ? (processedItems - resubmittedItems) : processedItems;
                if (uploadCounter < 0)
                {
                    uploadCounter = 0;
                }
                // The stored total is read fresh and rewritten here. Two runs updating at the same
                // time each add their own count to whatever value they read.
                PIICommon.UpdateComplianceUploadLimit(PIICommon.GetComplianceUploadedCount() + uploadCounter );
            }
        }

        /// <summary>
        /// processes the passed in IxcListItem li as a library file:
        ///  - inserts into DocPII table a row
        ///  - adds a line for the item to CPSubmission table
        /// </summary>
        /// <param name="dbManPII"></param>
        /// <param name="li"></param>
        /// <param name="processedCount"></param>
        /// <returns></returns>
        private static int ProcessListItem(string webguid, string siteguid, string listguid, string farmguid, string wapguid,
            string submissionId, WebDataManager dbManPII, int processedCount,
            IxcCPListItem li, PIIAnalysisData piiData, Traverse trv, string src, string ruleid, int isAttachment)
        {
            // Returns 0 for every isAttachment other than 0 and for any library item whose file
            // cannot be read, so its result is not a running total.
            int processedItems = 0;

            if (isAttachment == 0)
            {
                try
                {
                    // Reading the name makes an item without a file throw here, and the empty
                    // catch then skips it.
                    string fileName = li.File.Name;   
                    processedItems = ProcessListItem(webguid, siteguid, listguid, farmguid, wapguid,
                   submissionId, dbManPII, processedCount,
                   li, piiData, trv,isAttachment, li.File, string.Empty, src, ruleid);
                }
                catch
                {

                }
            }

            return processedItems;
        }


        /// <summary>
        /// processes the passed in IxcListItem li:
        ///  - inserts into DocPII table a row
        ///  - adds a line for the item to CPSubmission table
        ///  decided based on PIIBatchItem.submitStatus whether to include item's doc id in passed in PIIBatchItem.DocSubIds List
        ///  - needs not call BatchSubmitListItemForAnalysis for each list item because it forwards the PIIBatchItem collection
        /// to the ScanPIIProcessor which persists the data into db in batch mode anyway.
        ///  - also needs not open/close db connection for each list item because the ProcessList and SubmitScan functions
        /// would have done it for us.
        /// </summary>
        /// <param name="webguid"></param>
        /// <param name="siteguid"></param>
        /// <param name="listguid"></param>
        /// <param name="farmguid"></param>
        /// <param name="wapguid"></param>
        /// <param name="submissionId"></param>
        /// <param name="dbManPII"></param>
        /// <param name="li"></param>
        /// <param name="piiData"></param>
        /// <param name="isAttachment"></param>
        /// <param name="file"></param>
        /// <param name="UrlPrefix"></param>
        /// <param name="processedCount"></param>
        /// <returns></returns>
        private static int ProcessListItem(string webguid, string siteguid, string listguid, string farmguid, string wapguid,
            string submissionId, WebDataManager dbManPII, int processedCount,
            IxcCPListItem li, PIIAnalysisData piiData, Traverse trv, int isAttachment, IxcCPFile file, string UrlPrefix, string src, string ruleid)
        {
            // A new id for this document submission is created on every call. It links the DocPii
            // submission row to the batch item built below.
            Guid subDocId = Guid.NewGuid();
            string fileName = "";
            // The parameter dictionary grows as the method runs: location guids now, then
            // @FileName, URL and author fields, then @Status and @Reason. A key added twice would
            // throw, which is why @Status is checked before it is set.
            Dictionary<string, Object> dicParams = new Dictionary<string, Object>();
            dicParams.Add("@siteguid", siteguid);
            dicParams.Add("@webguid", webguid);
            dicParams.Add("@listguid", listguid);
            dicParams.Add("@farmguid", farmguid);
            dicParams.Add("@wapguid", wapguid);
            string scanname = piiData.ScanName;
            string scandescription = piiData.ScanDescription;

            string strSelection = "";
            const string dbTypePII = "PII";
            bool bIncludeFile = true;
            DateTime lastAccessed = DateTime.MinValue;
            string data = String.Empty;
            // This block runs only when the caller supplied no submission id. The new id lives
            // only in this call, so nothing is written back to trv.
            if (string.IsNullOrEmpty(submissionId))
            {
                submissionId = Guid.NewGuid().ToString();

                if (src == "EV")
                {
                    var node = Core.Logic.Selection.SelectionCommon.GetCPNodeFromObject("LISTITEM", listguid, siteguid, li);
                    trv.selection.Add(node);
                    piiData.ScanName = scanname = "Policy Scan " + DateTime.Now.ToString();
                    // For a file or an attachment the description becomes the file name. File must
                    // be non-null here, because for isAttachment 0 it is li.File.
                    if (isAttachment == 0 || isAttachment == 1)
                        piiData.ScanDescription = file.Name;
                }

                strSelection = Core.Logic.Selection.SelectionCommon.SerializeSelection(trv.selection);
                
                // ensure that the submissionId GUID is unique
                if (!PIICommon.DoesSubmissionIDExist(submissionId, dbManPII, dbTypePII))
                {
                    if (src == "CA")
                    {
                        if (String.IsNullOrEmpty(scanname)) { piiData.ScanName = scanname = "Compliance Scan " + DateTime.Now.ToString(); }
                        CommonC.InsertCpSubmission(submissionId, "Bulk", scanname, scandescription, strSelection, ruleid, piiData.ProfileId, piiData.UserId, dbManPII);
                    }
                    else
                    {
                        scandescription = piiData.ScanDescription;
                        
                        try
                        {
                            // The rule id is stored only when it parses as a GUID. A null or
                            // malformed id throws and the catch inserts the row without a rule.
                            Guid ruleguid = new Guid(ruleid);
                            CommonC.InsertCpSubmission(submissionId, "Single", scanname, scandescription, strSelection, ruleid, piiData.ProfileId, piiData.UserId, dbManPII);
                            
                        }
                        catch(Exception ex)
                        {
                            CommonC.InsertCpSubmission(submissionId, "Single", scanname, scandescription, strSelection, null, piiData.ProfileId, piiData.UserId, dbManPII);
                        }
                        
                    }
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "ProcessListItem: '" + scanname + "'; '" + scandescription + "'", PIICommon.SDASwitch);
                }
            }
            try
            {
                // Failure to read a library file's time or name drops the file without stopping
                // the call.
                if (isAttachment == 0 && li.File != null)
                {
                    IxcCPFile tempFile = li.File;
                    try
                    {
                        lastAccessed = tempFile.TimeLastModifiedOrMinimum.ToLocalTime();
                        fileName = tempFile.Name;

                        dicParams.Add("@FileName", fileName);
                    }
                    catch (Exception ex)
                    {
                        bIncludeFile = false;
                    }
                }
                else if (isAttachment == 1 && file != null)
                {
                    lastAccessed = file.TimeLastModifiedOrMinimum.ToLocalTime();
                    fileName = file.Name;
                    dicParams.Add("@FileName", fileName);
                }
                else if (isAttachment == 2)
                {
                    lastAccessed = li.TimeLastModifiedOrMinimum.ToLocalTime();
                    string InternalName = string.Empty;
                    // Text fields are read even when hidden, while Note fields must be visible.
                    // Their values are concatenated with no separator into one text blob.
                    var allFields = li.Fields.Where(F => F.FieldType == SPFieldType.Text || (F.FieldType == SPFieldType.Note && !F.Hidden));
                    try
                    {
                        foreach (var fld in allFields)
                        {
                            InternalName = fld.InternalName;
                            // A field whose value is not a string makes the cast throw, and the
                            // catch then excludes the whole item's text.
                            data += (string)li.GetFieldValue(InternalName);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Process fieldname: FldType : Title - " + fld.FieldType.ToString() + " : " + fld.Title + "; internalName - " + InternalName, PIICommon.SDASwitch);
                        }

                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "error reading fields: fieldname " + InternalName + "; ex: " + ex.ToString(), PIICommon.SDASwitch);
                        bIncludeFile = false;
                    }
                    finally
                    {
                        // Empty text excludes the item. Otherwise the text gets a synthetic name
                        // "TEXT_<list id>_<item id>.txt", which also passes the extension test
                        // below.
                        if (string.IsNullOrEmpty(data))
                        {
                            bIncludeFile = false;
                        }
                        else
                        {
                            fileName = "TEXT_" + li.ParentList.ID.ToString() + "_" + li.Id.ToString() + ".txt";

                            dicParams.Add("@FileName", fileName);
                        }
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, ((bIncludeFile) ? "List Item text length: " + data.Length : "List Item text empty"), PIICommon.SDASwitch);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: SubmitComplianceAnalysis: ex " + ex.ToString(), PIICommon.SDASwitch);
                bIncludeFile = false;
            }
            if (bIncludeFile)
            {
                try
                {
                    FilePiiStatus fstat = new FilePiiStatus();
                    string url = string.Empty;
                    string createdBy = string.Empty;
                    string modifiedBy = string.Empty;
                    DateTime timeLastModified = DateTime.MinValue;

                    // The details give the URL, author, editor and modification time used both for
                    // the database row and for the batch item.
                    var itemDetails = PIICommon.GetItemDetails(li, fileName, isAttachment);
                    createdBy = itemDetails.createdBy;
                    url = itemDetails.url;
                    modifiedBy = itemDetails.modifiedBy;
                    timeLastModified = itemDetails.timeLastModified;

                    var subState = "";
                    var reason = "";
                    var docPiiId = "";
                    bool storeFlag = false;
                    bool reSubmitted = false;

                    int attachment = isAttachment;
                    dicParams.Add("@URL", itemDetails.fileUrl);
                    dicParams.Add("@Attachment", attachment);
                    dicParams.Add("@CreatedBy", createdBy);
                    dicParams.Add("@LastModifiedBy", modifiedBy);
                    // At this point the dictionary identifies the item fully. The status record
                    // that GetFilePiiStatus returns decides the branch below through
                    // docReviewedBefore, LastSubmitTime, docId and nextSubItemNo.
                    var itemId = li.Id;
                    dicParams.Add("@ListItemNo", itemId);
                    dicParams.Add("@Title", li.Title);

                    //Get the file docid, version
                    fstat = CommonC.GetFilePiiStatus(dicParams, dbManPII);

                    // The extension test takes everything from the last '.' onward, so
                    // "report.PDF" is checked as ".pdf"; a name with no '.' is unsupported.
                    if (!PIICommon.HasAllowableExtension(fileName))
                    {
                        //unsuppported file extension
                        if (!fstat.docReviewedBefore)
                            docPiiId = PIICommon.InsertPiiDoc(dicParams, dbManPII);

                        // An unsupported file still gets a document row the first time it is seen
                        // and always gets a submission row, but it is counted as skipped and never
                        // batched.
                        subState = "Unsupported";
                        reason = "File has been skipped for Analysis because it is an unsupported file type";

                        //if it is an attachment, they are added by the main item
                        //if it is a file, the issue is with the file itself
                        ++piiData.skippedItems;
                        storeFlag = false;
                    }
                    else if (fstat.docReviewedBefore && fstat.LastSubmitTime > lastAccessed)
                    {
                        // Reaching this branch means the last submission is later than the file's
                        // modification time. It is resubmitted only when the settings allow it,
                        // and then marked resubmitted so the limit check treats it differently.
                        if (piiData.bAllowResubmitFiles)
                        {
                            subState = "Submitted";
                            reason = "Resubmit file that has not been modified since last submission (override)";

                            if (!dicParams.ContainsKey("@cpDocPiiId"))
                                dicParams.Add("@cpDocPiiId", fstat.docId);
                            // Setting docPiiId from fstat first has no effect, because
                            // UpdatePiiDoc's return value replaces it.
                            docPiiId = fstat.docId;
                            docPiiId = PIICommon.UpdatePiiDoc(dicParams, dbManPII);
                            reSubmitted = true;
                            storeFlag = true;
                        }
                        else
                        {
                            subState = "Intercepted";
                            reason = "File not modified since last submission";
                            ++piiData.skippedItems;
                            storeFlag = false;
                        }
                    }
                    else if (fstat.docReviewedBefore && fstat.LastSubmitTime < lastAccessed)
                    {
                        //File was modified since last submission, therefore submit again

                        subState = "Submitted";
                        // A file changed since its last submission keeps its document id but gets
                        // a new submission record. When both times are exactly equal, no branch
                        // matches, so the status stays empty and only a submission row is written.
                        reason = "Subsequent Review";
                        // docPiiId is same as before, new submission id will be inserted into DocSubmission table
                        docPiiId = fstat.docId;
                        storeFlag = true;
                         docPiiId = PIICommon.UpdatePiiDoc(dicParams, dbManPII);
                    }
                    else if (!fstat.docReviewedBefore)
                    {
                        subState = "Submitted";
                        reason = "initial review";

                        // Only first reviews add @Status before the document insert. The later
                        // status step overwrites it with the final value.
                        dicParams.Add("@Status", subState);
    
                        docPiiId = PIICommon.InsertPiiDoc(dicParams, dbManPII);
                        storeFlag = true;
                    }

                    // Only items about to be batched are checked against the limit, so unsupported
                    // or unchanged files never count toward it.
                    if (storeFlag && ProcessingWithTemporyLicense)
                    {
                        bool timeLimitReached = false;
                        if (!reSubmitted)
                        {
                            // Re-submitted items are not counted against 20K limit if files were not modified

                            // items that were at least been once allowed to be submitted
                            int reSubmittedItemsCount = piiData.lstPIIBatch.AsEnumerable()
                                .Count(i => i.ReSubmittedItem);


                            // New uploads are the live uploaded count plus the non-resubmitted
                            // items already batched. With 19990 uploaded and 12 batched of which 2
                            // were resubmitted, 19990 + 10 = 20000 reaches a limit of 20000 and
                            // the item is intercepted.
                            if (PIICommon.GetComplianceUploadedCount() + (piiData.lstPIIBatch.Count - reSubmittedItemsCount) >= ProcessingWithTemporyLicenseLimit)
                            {
                                timeLimitReached = true;
                            }
                        }
                        else if (fstat.LastReason.Contains("File not submitted, upload limit reached"))
                        {
                            // it was a re-submitted item, and earlier it did not have to be re-submitted because the upload limit was reached.
                            timeLimitReached = true;
                        }
                        // An intercepted item is recorded with this reason, so a later
                        // resubmission of it is also stopped by the LastReason check above.
                        if(timeLimitReached)
                        {
                            ++piiData.skippedItems;
                            subState = "Intercepted";
                            reason = "File not submitted, upload limit reached";
                            storeFlag = false;                          
                        }
                    }

                    // "Submitted" is stored as "Send pending", and the same value goes to both the
                    // submission row and the batch item.
                    subState = ((subState == "Submitted") ? "Send pending" : subState);
                    // add the val of subState into dicParams so that CPSubmissions.Status will be equal to CPDocPII.SubmitStatus
                    if (!dicParams.ContainsKey("@Status"))
                        dicParams.Add("@Status", subState);
                    else
                        dicParams["@Status"] = subState;
                    dicParams.Add("@Reason", reason);

                    // Every item that gets this far gets a submission row, whether it was batched,
                    // skipped or intercepted. nextSubItemNo from the status record numbers it.
                    CommonC.InsertDocPiiSubmission(dicParams, dbManPII, submissionId, subDocId.ToString(), fstat.nextSubItemNo);

                    if (storeFlag)
                    {
                        // Text entries take their name from the item details. Files and
                        // attachments take it from file, which is li.File for library files.
                        string tempFileName = (isAttachment == 2) ? itemDetails.name : file.Name;
                        PIIBatchItem piiBatchItem = PIICommon.CreatePIIBatchItem(submissionId, subDocId.ToString(), farmguid, siteguid, webguid, listguid,
                            tempFileName, isAttachment, url);
                        piiBatchItem.submitStatus = subState;
                        piiBatchItem.Reason = reason;
                        piiBatchItem.DocId = docPiiId;
                        piiBatchItem.DocSubmissionId = subDocId.ToString();
                        piiBatchItem.CreatedBy = createdBy.ToString();
                        piiBatchItem.LastModifiedBy = modifiedBy.ToString();
                        piiBatchItem.nextSubItemNo = fstat.nextSubItemNo;
                        piiBatchItem.TimeLastModified = timeLastModified; //Added for UTC time conversion in Reveal
                        piiBatchItem.listItemNo = li.Id;
                        piiBatchItem.txtData = data;
                        piiBatchItem.ReSubmittedItem = reSubmitted;

                        if (piiBatchItem != null)
                        {
                            piiData.lstPIIBatch.Add(piiBatchItem);
                        }
                    }

                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: Preparing to submit for analysis: " + fileName +
                        "( " + url + "); lastAccessed on " + lastAccessed, PIICommon.SDASwitch);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while processing file '" + fileName + "'. " + ex.ToString(), PIICommon.SDASwitch);
                }
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: NOT submitted for analysis: " + fileName + "; lastAccessed on " + lastAccessed, PIICommon.SDASwitch);
            }

            // The return value is the batch list's total size, not the number this call added. It
            // falls back to the passed-in count only when no batch list exists.
            if (piiData.lstPIIBatch != null)
            {
                processedCount = piiData.lstPIIBatch.Count;
            }

            return processedCount;
        }

        

    }
}
