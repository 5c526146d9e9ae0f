/*
 * Takes a scan job's JSON result, turns it into per-file result objects, writes those results to
 * the database and, when a setting allows, stamps the matching list items with a "Scan Result"
 * value. ParseJsonReturnResult converts the JSON into an SCMJobResultInfo, mapping raw results to
 * severity words and content types to search-term ids. ParsePiiReturnResult writes every file
 * result on one shared connection through UpdatePIISubDoc, UpdateCpDocPIIReturn and
 * CreateSearchTerms, merging search terms for file ids that appear more than once. It then may
 * call UpdateListItemsWithReturnResults, which reads the job's return rows back and walks them by
 * site, web and list, calling UpdateListItemScanStatus whenever an item's combined severity
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using galsaRio.Logic;
using System.Collections;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;
using System.Diagnostics;
using Belvovan.SPAccessAdmin;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SubQuestionResponseDto = CPCACommon.SubQuestionResponseDto;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        /// <summary>
        /// Returns how many UpdateListItemScanStatus calls were made for the job. It returns 0 when
        /// the query yields no rows or fails, because both catch blocks only log. The count is
        /// whatever the delegate has added to nbrItems by the time RunWithElevatedPrivileges
        /// returns.
        /// </summary>
        public static int UpdateListItemsWithReturnResults(String JobId)
        {
            // Declared outside the delegate so the closure can increment it and the method can
            // return it.
            int nbrItems = 0;

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... start " + JobId, SDASwitch);

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // "PII" is the connection key; the open, the read and the close on dbMan must all
                // use the same key.
                string dbConn = "PII";
                List<PIIDocumentsAnalyzed> piiDocItemAnalyzedList = new List<PIIDocumentsAnalyzed>();
                CPSqlDataReader rdr = null;
                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("@cpPiiSubmissionId", JobId);
                var dbMan = new WebDataManager();
                dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

                try
                {
                    // All rows are read into piiDocItemAnalyzedList before any list is touched, so
                    // the connection is closed before the site work begins. A DBNull in any cast
                    // column throws, which the catch below logs, and the rows read before it are
                    // still processed.
                    rdr = dbMan.GetDatareader(dbConn, "SQL", "GET_RETURN_ITEMS_FOR_LISTITEM_UPDATE", parms);
                    while (rdr.Read())
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... reading ", SDASwitch);

                        PIIDocumentsAnalyzed piiDocItemAnalyzed = new PIIDocumentsAnalyzed();
                        piiDocItemAnalyzed.cpDocPiiID = (Guid) rdr["cpDocPiiId"];
                        piiDocItemAnalyzed.cpDocPiiSubmissionId = (Guid)rdr["cpDocPiiSubmissionId"];
                        piiDocItemAnalyzed.cpPiiSubmissionId = (Guid)rdr["cpPiiSubmissionId"];
                        piiDocItemAnalyzed.listGuid = (Guid)rdr["LISTGUID"];
                        piiDocItemAnalyzed.farmGuid = (Guid)rdr["FARMGUID"];
                        piiDocItemAnalyzed.siteGuid = (Guid)rdr["SITEGUID"];
                        piiDocItemAnalyzed.webGuid = (Guid)rdr["WEBGUID"];
                        piiDocItemAnalyzed.listItemNo = (int)rdr["ListItemNo"];
                        piiDocItemAnalyzed.severityLevel = (string)rdr["SeverityLevel"];


                        piiDocItemAnalyzedList.Add(piiDocItemAnalyzed);
                    }
                    rdr.Close();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem encountered getting return items for update " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    if (rdr != null)
                    {
                        rdr.Close();
                    }
                    // Runs whether the read succeeded or failed, so the connection never stays
                    // open into the list walk.
                    dbMan.CloseConnection(dbConn);
                }

                // walk the items grouped by SiteGuid, WebGuid, ListGuid, no duplicates because of items with multiple attachments
                try
                {
                    // With no rows there is nothing to open, and the method returns 0.
                    if (piiDocItemAnalyzedList.Count > 0)
                    {


                        // GroupBy on siteGuid followed by First yields each site once, in
                        // first-seen order. For example, rows for sites A, B, A give [A, B], so
                        // each site is opened only once.
                        foreach (Guid siteguid in piiDocItemAnalyzedList.GroupBy(x => new { x.siteGuid }).Select(item => item.First()).Select(item => item.siteGuid).ToList())
                        {
                            // The distinct webs seen within this site, again in first-seen order.
                            List<Guid> webContColl = piiDocItemAnalyzedList.Where(item => item.siteGuid == siteguid
                             ).GroupBy(x => new { x.webGuid }).Select(item => item.First()).Select(item => item.webGuid).ToList();

                            using (IxcCPSite xcSite = CoreSPCompatible.GetSite(siteguid))
                            {
                                foreach (Guid webguid in webContColl)
                                {
                                    // The distinct lists within this site and web, so each list's
                                    // items are handled in one pass.
                                    List<Guid> listContColl = piiDocItemAnalyzedList
                                    .Where(item => item.siteGuid == siteguid
                                        && item.webGuid == webguid
                                     ).GroupBy(x => new { x.listGuid }).Select(item => item.First()).Select(item => item.listGuid).ToList();

                                    using (IxcCPWeb xcWeb = xcSite.OpenWeb(webguid))
                                    {
                                        foreach (Guid listguid in listContColl)
                                        {
                                            // Keeps the reader's row order and does no sorting.
                                            // Rows for the same listItemNo are therefore merged
                                            // below only when they sit next to each other, which
                                            // relies on the query returning one item's rows
                                            // consecutively.
                                            List<PIIDocumentsAnalyzed> lstItems = piiDocItemAnalyzedList
                                                    .Where( item => item.siteGuid == siteguid
                                                        && item.webGuid == webguid
                                                        && item.listGuid == listguid
                                                     ).Select(item => item).ToList();

                                            // 0 serves as the "no previous item" marker, so the
                                            // first row normally starts a new item.
                                            int lastListItem = 0;
                                            string resultSeverityLevel = "";
                                            bool needNewListItem = true;
                                            // Starts true for each list, so the first
                                            // UpdateListItemScanStatus call on the list checks for
                                            // the column. That call returns false, which skips the
                                            // check for the list's remaining items.
                                            bool reviewListObject = true;

                                            foreach (PIIDocumentsAnalyzed item in lstItems)
                                            {
                                                // A repeated listItemNo means another file of the
                                                // same item, and the higher severity is kept: Severe
                                                // above Moderate above Mild above Passed or
                                                // Undetectable. For example, item 7 with Mild,
                                                // Severe, Moderate writes Mild, then raises it to
                                                // Severe and writes again, then leaves Severe and
                                                // skips the write.
                                                if (lastListItem == item.listItemNo)
                                                {
                                                    // atleast one file of the email had the significating severity
                                                    string priorSeverityLevel = resultSeverityLevel;
                                                     if (resultSeverityLevel != "Severe")
                                                     {
                                                         if (item.severityLevel == "Severe")
                                                         {
                                                             resultSeverityLevel = item.severityLevel;
                                                         }
                                                         else if (item.severityLevel == "Moderate" && (resultSeverityLevel == "Mild" || resultSeverityLevel == "Passed" || resultSeverityLevel == "Undetectable"))
                                                         {
                                                             resultSeverityLevel = item.severityLevel;
                                                         }
                                                         else if (item.severityLevel == "Mild" && (resultSeverityLevel == "Passed" || resultSeverityLevel == "Undetectable"))
                                                         {
                                                             resultSeverityLevel = item.severityLevel;
                                                         }
                                                     }
                                                     // True only when the combined level rose, so an item
                                                     // is rewritten only when its stored level would
                                                     // change.
                                                     needNewListItem = resultSeverityLevel != priorSeverityLevel;
                                                }
                                                else
                                                {
                                                    // A new item starts from its own first row's
                                                    // severity, whatever that string is.
                                                    needNewListItem = true;
                                                    resultSeverityLevel = item.severityLevel;
                                                }

                                                lastListItem = item.listItemNo;

                                                if (needNewListItem)
                                                {
                                                    // Only these four levels are written and counted.
                                                    // "Undetectable", "InQueue" or any other string
                                                    // never reaches the list item, although a later
                                                    // higher row for the same item can still be written.
                                                    if (resultSeverityLevel == "Severe" || resultSeverityLevel == "Moderate" || resultSeverityLevel == "Mild" || resultSeverityLevel == "Passed")
                                                    {
                                                        xcWeb.AllowUnsafeUpdates = true;
                                                        // The list is looked up for each write, and
                                                        // reviewListObject is passed in and taken back so
                                                        // the column check runs once per list.
                                                        reviewListObject = UpdateListItemScanStatus(xcWeb.GetListByID(listguid), item.listItemNo, resultSeverityLevel, reviewListObject);
                                                        ++nbrItems;
                                                    }
                                                }
                                            }
                                        }
                                        xcWeb.Dispose();
                                    }
                                }
                                xcSite.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception anywhere in the walk ends it for all remaining sites. Items
                    // already written stay written and stay counted.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Problem encountered updating return items " + ex.ToString(), SDASwitch);
                }
            });
            
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... end, nbrItems: " + nbrItems.ToString(), SDASwitch);
            return nbrItems;
        }

        /// <summary>
        /// Writes severityLevel into the item's scan-result column, comparing first so that an
        /// unchanged value is not written again. When reviewListObject is true, it first makes sure
        /// a field titled "Scan Result" exists, adding it to the list and its default view if
        /// missing. It returns false after that check and otherwise hands back the value it was
        /// given.
        /// </summary>
        public static bool UpdateListItemScanStatus(IxcCPList list, int itemNo, string severityLevel, bool reviewListObject = true)
        {

            // This fetch sits outside any try, so a missing item throws to the caller, whose catch
            // ends the whole walk.
            IxcCPListItem listItem = list.GetItemById(itemNo);

            using(new DisabledItemEventsScope())
            {

                if (reviewListObject)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... needNewListItem ", SDASwitch);

                    // check column exists on list

                    bool addScanStatusCol = true;
                    // Presence is judged by the display title alone, so any field titled "Scan
                    // Result" counts as present whatever its internal name.
                    foreach (IxcCPField field in list.Fields)
                    {
                        if (field.Title == "Scan Result")
                        {
                            addScanStatusCol = false;
                            break;
                        }
                    }
                    if (addScanStatusCol)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... addColumn ", SDASwitch);
                        // need to update the list and view with new column -- and reload list.
                        list.Fields.AddFieldAsXml("<Field Type='Text' DisplayName='Scan Result' Name='ScanResult' StaticName='ScanResult' Required='FALSE' />");
                        // The list is updated to commit the new field before the default view is
                        // changed and the item is fetched again.
                        list.Update();
                        IxcCPView view = list.DefaultView;
                        // The view takes the internal name ScanResult given in the field XML, not
                        // the display title.
                        view.ViewFields.Add("ScanResult");
                        view.Update();
                        try
                        {
                            // If this re-fetch fails, listItem keeps the instance fetched before
                            // the column was added, and the write below is still tried.
                            listItem = list.GetItemById(itemNo);
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: problem getting item after add Scan Results field for " + list.Title + ", " + itemNo.ToString() + " " + ex.Message, SDASwitch);
                        }
                    }
                    // Set false whether or not a column was added, so the caller skips the check
                    // for the rest of this list.
                    reviewListObject = false;

                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in updateListItems... update ListItem " + severityLevel, SDASwitch);

                }
                try
                {
                    // The column key depends on SPAccessC.isClientOM: "Scan_x0020_Result" in that
                    // mode, otherwise the static name "ScanResult".
                    string colName = SPAccessC.isClientOM ? "Scan_x0020_Result" : "ScanResult";
                    // A null or empty value reads as "" and other values are trimmed, so a stored
                    // " Mild " equals "Mild" and the write is skipped.
                    string pievalue = string.IsNullOrEmpty(listItem.GetValueAsString(colName)) ? "" : listItem.GetValueAsString(colName).Trim();
                    if (pievalue != severityLevel)
                    {
                        listItem.SetFieldValue(colName, severityLevel);
                        listItem.SystemUpdate(false);
                    }


                }
                catch (Exception ex)
                {
                    // Failures while writing are only logged, and reviewListObject is still
                    // returned, so the caller goes on to the next item.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: problem updating ListItem " + list.Title + ", " + itemNo.ToString() + " " + ex.Message, SDASwitch);
                }               
            }
            return reviewListObject;
        }

        
        /// <summary>
        /// Builds an SCMJobResultInfo from the JSON text and never throws for bad input. Any
        /// exception is stored in ErrorMessage, and the fields set before it are kept. A null
        /// jsonResult also ends up there, because ToString is called on it.
        /// </summary>
        public static SCMJobResultInfo ParseJsonReturnResult(String jsonResult)
        {
            SCMJobResultInfo returnValue = new SCMJobResultInfo();
            List<SubQuestionResponseDto> listSearchTermsSetting = new List<SubQuestionResponseDto>();
            try
            {
                // The search-term settings are loaded once per call and used below to map
                // content-type titles to SubQuestion ids.
                listSearchTermsSetting = listSearchTerms();
                returnValue.JsonResults = jsonResult;
                JObject json = JObject.Parse(jsonResult.ToString());
                JToken token = json["JobID"];
                JToken tokenFileQ = json["FilesUploaded"];
                JToken tokenFileP = json["FilesProcessed"];
                JToken tokenQU = json["FilesQueued"];

                // The top-level counters are optional, and missing ones keep their defaults. A
                // present value that is not an integer makes int.Parse throw, which ends parsing
                // with an ErrorMessage.
                if (token != null)
                {
                    returnValue.JobID = json["JobID"].ToString();
                }
                if (tokenFileQ != null)
                {
                    returnValue.FilesUploaded = int.Parse(json["FilesUploaded"].ToString());
                }
                if (tokenFileP != null)
                {
                    returnValue.FilesProcessed = int.Parse(json["FilesProcessed"].ToString());
                }
                if (tokenQU != null)
                {
                    returnValue.FilesQueued = int.Parse(json["FilesQueued"].ToString());
                }

                JToken tokenR = json["FileResults"];
                // Created before the FileResults token is checked, so the list is non-null and
                // possibly empty whenever parsing gets this far. ParsePiiReturnResult reads its
                // Count straight away.
                returnValue.FileResults = new List<JobFileResultInfo>();
                if (tokenR != null)
                {
                    // Each entry needs FileID, FileName, Status and a non-empty Results array
                    // whose first element has Result and ContentTypes; only Results[0] is read. A
                    // missing piece throws and drops the remaining entries, but the entries
                    // already added are kept.
                    foreach (JObject jobj in JArray.Parse(json["FileResults"].ToString()))
                    {
                        string fileId = jobj["FileID"].ToString();


                        string fileName = jobj["FileName"].ToString();

                        String result = jobj["Results"][0]["Result"].ToString();
                        String status = jobj["Status"].ToString();
                        // Any status containing "Queue" overrides the result with "InQueue". That
                        // value matches no case in the switch below, so it passes through
                        // unchanged.
                        if (status.Contains("Queue"))
                        {
                            result = "InQueue";
                        }
                        if (string.IsNullOrEmpty(result))
                        {
                            result = "Undetectable";
                        }
                        else
                        {
                            // The comparison ignores case, so "Unable To Read" becomes
                            // "Undetectable" and "NONE" becomes "Passed". Any other value is kept
                            // as given, with its original casing; for example, "Severe" stays
                            // "Severe".
                            switch (result.ToLower())
                            {
                                case "unable to determine":
                                case "unable to read":
                                    result = "Undetectable";
                                    break;
                                case "none":
                                    result = "Passed";
                                    break;
                            }
                        }

                        // -1 marks a missing Score, and that value goes to the database as
                        // WeightNumber.
                        int resultScore = -1;
                        JToken tokenFam = jobj["Results"][0]["Score"];
                        if (tokenFam != null)
                        {
                            resultScore = int.Parse(jobj["Results"][0]["Score"].ToString());
                        }
                        JobFileResultInfo jsr = new JobFileResultInfo
                        {
                            FileId = fileId,
                            FileName = fileName,
                            SeverityLevel = result,
                            WeightNumber = resultScore,
                            Status = status
                        };

                        List<int> searchTermId = new List<int>();
                        
                        // Each content type's Type is matched exactly, case included, against
                        // SubQuestion titles, and unmatched types are dropped. Duplicates are
                        // kept: types X, Y, X, where only X matches a SubQuestion with id 12, give
                        // [12, 12].
                        foreach (JObject contentInResult in JArray.Parse(jobj["Results"][0]["ContentTypes"].ToString()))
                        {
                            var searchTermInJson = contentInResult["Type"].ToString();

                            SubQuestionResponseDto foundSearchTerm = listSearchTermsSetting.FirstOrDefault(st => st.SubQuestion != null && st.SubQuestion.Title == searchTermInJson);
                            if (foundSearchTerm != null)
                            {
                                searchTermId.Add(foundSearchTerm.SubQuestion.SubQuestionId);
                            }
                        }

                        jsr.SearchTerms = searchTermId;

                        returnValue.FileResults.Add(jsr);
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue.ErrorMessage = String.Format("Exception while parsing pii returned result. {0}", ex.ToString());
            }
            return returnValue;
        }
        /// <summary>
        /// Writes each file result to the database and then, when the setting allows, updates the
        /// list items. It returns "NoResults" for an empty FileResults before any other work;
        /// FileResults must not be null. Otherwise it returns the SeverityLevel of the last
        /// FileResults entry, or "" if an exception stops the loop before any entry is reached.
        /// </summary>
        public static string ParsePiiReturnResult(SCMJobResultInfo jobResult, string hdrGuid){
            List<string> listOfFilesWithMultipleResult = new List<string>();

            WebDataManager dbMan = new WebDataManager();
            string lastStatus = "";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "" + "Before parsing json. ", SDASwitch);
            if (jobResult.FileResults.Count == 0)
            {
                return "NoResults";
            }

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                string dbConn = "PII";
                // This one connection is shared by UpdatePIISubDoc, UpdateCpDocPIIReturn,
                // CreateSearchTerms and the attachment helper, and the finally closes it.
                dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

                try
                {

                    // Finds the file ids that occur more than once, such as an email sent with its
                    // attachments under one id. For example, ids [a, b, a] give [a].
                    listOfFilesWithMultipleResult = jobResult.FileResults
                        .GroupBy(x => x.FileId).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
                    if (listOfFilesWithMultipleResult.Count > 0)
                    {

                        foreach (string fileIdWithMultipleResult in listOfFilesWithMultipleResult)
                        {
                            // GetSubmissionDocRec uses its own connection. The entry whose
                            // FileName equals the stored name is treated as the main record and
                            // the others as attachments. If it returns null, every entry with a
                            // non-null name takes the attachment path.
                            var fileNameWithMultipleResults = GetSubmissionDocRec(fileIdWithMultipleResult);

                            List<JobFileResultInfo> filesWithSameId = jobResult.FileResults.Where(x => x.FileId == fileIdWithMultipleResult).ToList();
                            List<int> searchTermInSameId = new List<int>();

                            foreach (JobFileResultInfo jre in filesWithSameId)
                            {
                                if (jre.SearchTerms.Count > 0)
                                {
                                    foreach (int jst in jre.SearchTerms)
                                    {
                                        searchTermInSameId.Add(jst);
                                    }
                                }
                            }

                            // The union of search terms across all entries with this id, without
                            // duplicates and in first-seen order. For example, [3, 5] and [5, 7]
                            // give [3, 5, 7], joined as "3,5,7".
                            searchTermInSameId = searchTermInSameId.Distinct().ToList();
                            string concatSearchTerms = string.Join( ",", searchTermInSameId.Select(n => n.ToString()).ToArray());
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("FileId: {0}, Files: {1}",
                       fileIdWithMultipleResult, filesWithSameId.Count()), SDASwitch);


                            foreach (JobFileResultInfo fileWithSameId in filesWithSameId)
                            {
                                if (fileWithSameId.FileName != fileNameWithMultipleResults)
                                {
                                    // Attachment entries get the merged term string. The bool
                                    // result only decides which message is logged.
                                    var updatePiiSubResult = UpdatePIISubDocAttachments(fileWithSameId, concatSearchTerms, dbMan, dbConn);
                                    if (updatePiiSubResult)
                                    {
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, ("Successful Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email. cpDocPiiSubmissionId = " + fileWithSameId.FileId), SDASwitch);
                                    }
                                    else
                                    {
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, ("Failed to Insert or update cpDocPii, cpDocPiiSubmission and cpDocPiiReturn records for child attachment of Email. cpDocPiiSubmissionId = " + fileWithSameId.FileId), SDASwitch);
                                    }                                                                       
                                }
                                else
                                {
                                    // The main entry is written like the normal path, but with the
                                    // merged term list. That list is stored only when the main
                                    // entry's own SearchTerms is non-empty.
                                    CommonC.UpdatePIISubDoc(fileWithSameId.Status, fileWithSameId.FileId, dbMan, dbConn);

                                    UpdateCpDocPIIReturn(fileWithSameId, dbMan, dbConn);
                                    if (fileWithSameId.SearchTerms.Count > 0)
                                    {
                                        CreateSearchTerms(new Guid(fileWithSameId.FileId), searchTermInSameId, dbMan, dbConn);
                                    }
                                }

                                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}",
                                fileWithSameId.FileId, fileWithSameId.FileName, fileWithSameId.SeverityLevel, fileWithSameId.WeightNumber.ToString(),
                                fileWithSameId.Status), SDASwitch);
                                lastStatus = fileWithSameId.SeverityLevel;
                            }
                        
                        }
                    }


                    // Ids handled in the block above are skipped here so they are not written
                    // twice. lastStatus is still updated for every entry, so the method returns
                    // the last entry's level.
                    foreach (JobFileResultInfo jsr in jobResult.FileResults) // <-- normal process path
                    {
                        if (!listOfFilesWithMultipleResult.Contains(jsr.FileId))
                        {
                            CommonC.UpdatePIISubDoc(jsr.Status, jsr.FileId, dbMan, dbConn);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After UpdatePIISubDoc  " + jsr.FileId, SDASwitch);
                            UpdateCpDocPIIReturn(jsr, dbMan, dbConn);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After call to update return method. Severity: " + jsr.SeverityLevel, SDASwitch);
                            if (jsr.SearchTerms.Count > 0)
                            {
                                CreateSearchTerms(new Guid(jsr.FileId), jsr.SearchTerms, dbMan, dbConn);
                            }
                        }
                        lastStatus = jsr.SeverityLevel;
                    }// for each in ret loop

                }// end try
                catch (Exception e)
                {
                    // An exception stops the remaining writes, and records already written stay.
                    // The list update below still runs.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while parsing pii returned result. " + e.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            }
            );

            var updates = 0;
            // Runs only after the connection is closed and all rows are written, because
            // UpdateListItemsWithReturnResults reads those rows back by JobID. The ToUpper call
            // makes the "TRUE" match ignore case.
            if (CoreCommon.getAppSettings("AutomaticComplianceUpdateOfListItems").ToUpper() == "TRUE")
            {
                updates = UpdateListItemsWithReturnResults(jobResult.JobID);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "" + "After updating lists with PII, updates = " + updates.ToString(), SDASwitch);
            }
            return lastStatus;
        }

        /// <summary>
        /// Joins the ids into one comma-separated string, so [3, 5, 7] becomes "3,5,7" and an empty
        /// list becomes "". It runs on the caller's open connection and neither opens nor closes
        /// it.
        /// </summary>
        private static void CreateSearchTerms(Guid cpDocPiiSubmissionId, List<int> searchTerm, WebDataManager dbMan, string dbConn)
        {
            var concatSearchTerms = String.Join(",", searchTerm.Select(n => n.ToString()).ToArray());

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@CPDOCPIISUBMISSIONID", cpDocPiiSubmissionId);
            parms.Add("@SEARCHTERMS", concatSearchTerms);


            string sql = dbMan.getSQL("SQL", "UPDATE_SEARCH_TERM");
            dbMan.ExecuteSQLWParams(dbConn, sql, parms, false);
        }

        /// <summary>
        /// Returns the FileName stored for the given submission id, using its own connection, which
        /// the finally always closes. If several rows match, the last one read wins. It returns
        /// null when no row matches or when the query fails.
        /// </summary>
        private static string GetSubmissionDocRec(string FileId)
        {
            string fileName = null;
            var dbMan = new WebDataManager();
            string dbConn = "PII";
            CPSqlDataReader rdr = null;
            dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
            Dictionary<string, object> parms = new Dictionary<string, object>();
            try
            {
                parms.Add("@cpDocPiiSubmissionId", FileId);

                rdr = dbMan.GetDatareader("PII", "SQL", "GET_FileName_By_Id", parms);


                while (rdr.Read())
                {

                    fileName = rdr["FileName"].ToString();
                }

            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Problem fetching file name from fileId " + ex.ToString(), SDASwitch);
                return null;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
                dbMan.CloseConnection(dbConn);
            }

            return fileName;
        }

        /// <summary>
        /// Writes one file's score, severity and a summary text through the UPDATE_DOC_RETURN
        /// statement on the caller's connection. The id, weight, severity and rule id go in as
        /// parameters. FileName and the summary are put straight into the SQL text with single
        /// quotes doubled, so it's.docx becomes it''s.docx, and a null FileName becomes empty.
        /// </summary>
        public static void UpdateCpDocPIIReturn(JobFileResultInfo jsr, WebDataManager dbMan, string dbConn)
        {
            var pii_rule = new Guid();
            pii_rule = Guid.Empty;
            string sql_rule = pii_rule.ToString();

            string piiDetail = string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}",
                                 jsr.FileId, jsr.FileName, jsr.SeverityLevel, jsr.WeightNumber.ToString(),
                                 jsr.Status);

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@CPDOCPIISUBMISSIONID", jsr.FileId);
            parms.Add("@WEIGHTNUMBER", jsr.WeightNumber);
            parms.Add("@SEVERITYLEVEL", jsr.SeverityLevel);
            parms.Add("@CPPIIRULEID", sql_rule);


            string sql = dbMan.getSQL("SQL", "UPDATE_DOC_RETURN");
            sql = sql.Replace("@FILENAME", (jsr.FileName ?? "").Replace("'", "''"));
            sql = sql.Replace("@PIIDETAIL", piiDetail.Replace("'", "''"));

            dbMan.ExecuteSQLWParams(dbConn, sql, parms, false);
        }

        /// <summary>
        /// Does the same as the JobFileResultInfo overload for a FileScanResult, taking the id from
        /// FileID.
        /// </summary>
        public static void UpdateCpDocPIIReturn(FileScanResult jsr, WebDataManager dbMan, string dbConn)
        {
            var pii_rule = new Guid();
            pii_rule = Guid.Empty;
            string sql_rule = pii_rule.ToString();

            string piiDetail = string.Format("FileId: {0}, FileName: {1}, Result: {2}, Score: {3}, Status: {4}",
                                 jsr.FileID, jsr.FileName, jsr.SeverityLevel, jsr.WeightNumber.ToString(),
                                 jsr.Status);

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@CPDOCPIISUBMISSIONID", jsr.FileID);
            parms.Add("@WEIGHTNUMBER", jsr.WeightNumber);
            parms.Add("@SEVERITYLEVEL", jsr.SeverityLevel);
            parms.Add("@CPPIIRULEID", sql_rule);


            string sql = dbMan.getSQL("SQL", "UPDATE_DOC_RETURN");
            sql = sql.Replace("@FILENAME", (jsr.FileName ?? "").Replace("'", "''"));
            sql = sql.Replace("@PIIDETAIL", piiDetail.Replace("'", "''"));

            dbMan.ExecuteSQLWParams(dbConn, sql, parms, false);
        }
    }
}
