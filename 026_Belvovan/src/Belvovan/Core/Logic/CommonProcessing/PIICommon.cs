/*
 * Static helpers for sensitive-content (compliance) scans of SharePoint content, split between the
 * farm admin database and a remote analysis service reached over HTTP. Scans move in this order:
 * SubmitComplianceBatchAnalysis uploads list files and marks each document Submitted or Rejected.
 * ReviewPiiForResults later polls the service and, once every file is back, marks the submission
 * Received and runs its rule's actions through TakeActionsProcess. The same class also builds
 * progress tables for the scan grid, checks names and membership, and maintains profiles and
 * search terms through the ApiMethodForSCM paths, writing an audit task after each successful
 * change. Most database work opens a named admin connection per call, usually under
 * xcSecurity.RunWithElevatedPrivileges, and closes it in a finally block. Errors are mostly logged
 * to SDASwitch and replaced by a default result rather than thrown.
 */
using System;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.Lib;
using Belvovan.Datalayer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Client.Taxonomy;
using Belvovan.CPCommon;
using System.Data;
using galsaRio.Logic;
using galsaRio;
using quaveRex.Logic.CommonProcessing;
using System.Security.Cryptography;

using System.Security.Principal;
using PIIBatchItem = CPCACommon.PIIBatchItem;


namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        #region Constants
        /// <summary>
        /// Of these weights, only DefaultMildWeight is read in this class:
        /// ReviewPiiForResultsPlaceHolder uses its value 11 as the length of its repeating test
        /// cycle.
        /// </summary>
        public const int DefaultMildWeight = 11;
        public const int DefaultModerateWeight = 51;
        public const int DefaultSevereWeight = 100;
        /// <summary>
        /// The valid threshold range runs from 1 up to 2147483647, which is int.MaxValue, so any
        /// positive int is accepted.
        /// </summary>
        public const int ValidThresholdMin = 1;
        public const int ValidThresholdMax = 2147483647;
        #endregion

        /// <summary>
        /// The shared trace switch passed to most LoggingUtil.WriteTrace calls in this class;
        /// IsListItemScanned logs to SPAccessC.SPAccessSwitch instead.
        /// </summary>
        public static System.Diagnostics.TraceSwitch SDASwitch = new System.Diagnostics.TraceSwitch("SDASwitch", "Sensitive Data Analysis switch");

        /// <summary>
        /// Returns the per-farm upload cap: the ComplianceLimit app setting when present, never
        /// above 20000, and 20000 when the setting is missing or empty.
        /// </summary>
        public static int GetComplianceUploadLimit()
        {
            int complianceUploadLimit = 20000;
            string limit = CoreCommon.getAppSettings("ComplianceLimit");
            if (string.IsNullOrEmpty(limit) == false)
            {
                complianceUploadLimit = CoreCommon.xc2Int(limit);
                // A setting of "5000" gives 5000, while "50000" is cut back to 20000, so the
                // setting can only lower the cap.
                if (complianceUploadLimit > 20000)//limit of 20 thousand is the upper limit
                {
                    complianceUploadLimit = 20000;
                }
            }
            return complianceUploadLimit;
        }

        /// <summary>
        /// Reads the farm's stored ComplianceLimit value, which UpdateComplianceUploadLimit writes
        /// encrypted, and decrypts it into an int; 0 when nothing is stored or the read fails.
        /// </summary>
        public static int GetComplianceUploadedCount()
        {
            String limit = "";
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());      
          
            WebDataManager dbMan = CommonC.OpenAdminConnection("xcAdminConn");
            try
            {
                CPSqlDataReader dr = dbMan.GetDatareader("xcAdminConn", "SQL", "GET_COMPLIANCE_LIMITS", hshParm);
                // If the query returns several rows, the last one read wins.
                while (dr.Read())
                {
                    limit = CoreCommon.xc2string(dr["ComplianceLimit"]);
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Error in GetComplianceUser: {0}", ex.Message), SDASwitch);
            }
            finally
            {
                dbMan.CloseAll();
            }
            int result = 0;
            // An empty value, either because no row was found or because the read threw and was
            // logged, gives 0 without calling Decrypt.
            if (string.IsNullOrEmpty(limit) == false)
            {
                string decryptedResult = "";
                ActDirGroupUserSupport.Decrypt(limit, ref decryptedResult);
                result = CoreCommon.xc2Int(decryptedResult);
            }
            return result;
            
        }

        /// <summary>
        /// Encrypts the count as text and stores it against this farm's GUID, which
        /// GetComplianceUploadedCount then reads back; returns true only when the UPDATE ran
        /// without throwing.
        /// </summary>
        public static bool UpdateComplianceUploadLimit(int uploadcount)
        {
            bool ok = false;
            string encryptedlimit = null;
            ActDirGroupUserSupport.Encrypt(uploadcount.ToString(),ref encryptedlimit);
            WebDataManager dbMan = new WebDataManager();

            // ok is set only after ExecuteSQL returns, so any exception inside the delegate leaves
            // the method returning false; the connection is closed in either case.
            xcSecurity.RunWithElevatedPrivileges(
          delegate()
          {
              try
              {

                  dbMan.OpenConnection("PII", CommonC.GetConnectionString("xcAdminConnectionString"));
                  Dictionary<String, Object> hshParm = new Dictionary<string, object>();
                  hshParm.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());
                  hshParm.Add("@ComplianceLimit", encryptedlimit);
                  dbMan.ExecuteSQL("PII", "SQL", "UPDATE_FARM_COMPLIANCE_LIMITS", hshParm);
                  ok = true;
              }
              catch (Exception ex)
              {
                  LoggingUtil.WriteTrace(TraceLevel.Error, "UpdateComplianceUploadLimit: Exception while updating UpdateComplianceUploadLimit. " + ex.ToString(), SDASwitch);
              }
              finally
              {

                  dbMan.CloseConnection("PII");
              }
          });
            return ok;
        }
        
        /// <summary>
        /// Tells whether the account is in the compliance administrators group, or in the
        /// quarantine administrators group when checkForQuarantine is set, on the configuration
        /// site's root web. Errors are logged and count as not a member.
        /// </summary>
        public static bool IsMemberOfComplianceAdminsGroup(string userAccount,bool checkForQuarantine = false)
        {
            bool bfound = false;
            xcSecurity.RunWithElevatedPrivileges(
          delegate()
          {

              using (IxcCPSite centralAdminSite = SPAccessC.GetSite(SPAccessC.GetCPConfigurationSite().Url))
              {

                  using (IxcCPWeb centralAdminWeb = centralAdminSite.RootWeb)
                  {
                      IxcCPUserCollection usersInGroup = null;

                      try
                      {
                          // The flag picks which of the two fixed group names is looked up;
                          // GetGroupByName is expected to return a group, and any exception it
                          // raises is caught by the outer catch.
                          string complianceAdminsGroupName = checkForQuarantine == false ? "ControlPoint Compliance Administrators" : "ControlPoint Quarantine Administrators";

                          usersInGroup = centralAdminWeb.GetGroupByName(complianceAdminsGroupName).Users;

                          //Check if within complinace group
                          if (usersInGroup != null)
                          {
                              string deClaimedUserName = CoreSPCompatible.DeClaimName(userAccount);
                              try
                              {
                                  foreach (IxcCPUser user in usersInGroup)
                                  {
                                      string declaimedUserAccount = CoreSPCompatible.DeClaimName(centralAdminWeb, user);
                                      // Domain-group entries are checked through Active Directory
                                      // membership of the given account, while plain user entries
                                      // are compared by name.
                                      if (user.IsDomainGroup)
                                      {
                                          //this is an active directory group and calling function shold call xcSecurity.RunWithElevatedPrivileges(
                                          if (ActDirGroupUser.IsUserInADGroup(declaimedUserAccount, deClaimedUserName))
                                          {
                                              bfound = true;
                                          }
                                      }
                                      else
                                      {
                                          // Both names are declaimed, lower-cased and trimmed
                                          // before comparing, so case and surrounding spaces do
                                          // not matter.
                                          if (deClaimedUserName.ToLower().Trim() == declaimedUserAccount.ToLower().Trim())
                                          {
                                              bfound = true;
                                          }
                                      }
                                      // The loop stops at the first match; later members are not
                                      // examined.
                                      if (bfound) break;
                                  }
                              }
                              catch (Exception ex)
                              {
                                  LoggingUtil.WriteTrace(TraceLevel.Error, "IsMemberOfComplianceAdminsGroup: Exception2: " + ex.ToString(), SDASwitch);
                              }
                          }
                      }
                      catch (Exception ex)
                      {
                          LoggingUtil.WriteTrace(TraceLevel.Error, "IsMemberOfComplianceAdminsGroup: Exception1: " + ex.ToString(), SDASwitch);
                      }
                  }
              }
          });
            return bfound;
        }
       /// <summary>
       /// Returns the next scheduled scan date as text, the NoneScheduled resource string when the
       /// stored value is empty or DBNull, and "" when the query fails.
       /// </summary>
       public static string GetNextScheduledScan()
        {
            DataTable dt = new DataTable("NextSchScan");
            String NxtDt = "";
            xcSecurity.RunWithElevatedPrivileges(
            delegate()
            {
                String lstrFAML;
                Dictionary<String, Object> hshParm = new Dictionary<string, object>();
                WebDataManager dbManPII = new WebDataManager();
                try
                {
                    string CONNAME = "SCANPROGRESS";
                    CommonC.OpenAdminConnection(CONNAME, dbManPII);
                    lstrFAML = dbManPII.getSQL("SQL", "GET_PII_NextScheduledScan");
                    dt = dbManPII.GetDataTable("NextSchScan", CONNAME, lstrFAML, hshParm);
                    // Only the first row is read; an empty result throws on Rows[0], which the
                    // catch logs, leaving NxtDt as "".
                    NxtDt = dt.Rows[0]["NextScanDate"].ToString();
                    if (NxtDt == null || NxtDt.Length == 0)
                    {
                        NxtDt = Belvovan.CommonCore.xcAdminResources.NoneScheduled;
                    }
                }
                catch (Exception ex)
                {
                    dt = null;
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: GetNextScheduledScan: " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbManPII.CloseAll();
                }
            });
            return NxtDt;
        }


        public static void ReviewPiiForResultsPlaceHolder(String CONNAME, WebDataManager dbman)
        {
            CPSqlDataReader dr = null;
            Dictionary<string, object> hshParm = new Dictionary<string, object>();

            string cpDocPiiId = "";
            string cpDocPiiSubmissionId = "";
            string filename = "";
            string status = "Received"; 
            string reason = "test results";
            int result_value = 0;
            List<String> Possiblevalues = new List<string>();
            Possiblevalues.Add("Severe"); Possiblevalues.Add("Passed"); Possiblevalues.Add("Mild");
            Possiblevalues.Add("Moderate"); Possiblevalues.Add("Undetectable");
            string testOverride = CoreCommon.getAppSettings("PIIResultsTestOverride");
            // The override counts only when it is one of the five listed severity names; anything
            // else, including an empty setting, is ignored, and the pattern below is used.
            if (!Possiblevalues.Contains(testOverride)) { testOverride = string.Empty; }

            string lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Passed";

            string cpPiiSubmissionIdtemp = "";

            WebDataManager dbmanAdmin = new WebDataManager();
            dbmanAdmin.OpenConnection("MARS", CommonC.GetConnectionString("xcAdminConnectionString"));
            int i = 0;
            string cpPiiRuleId = string.Empty;
            List<string> uniquePiiSubmissionids = new List<string>();
            string lSubmissionType = "";
            try
            {
                dr = dbman.GetDatareader(CONNAME, "SQL", "GET_SUBMITTED_ITEMS_FOR_REVIEW", hshParm);

            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Problem Reviewing Submissions " + ex.ToString(), SDASwitch);
            }
            try
            {
                while (dr.Read())
                {
                    hshParm.Clear();
                    result_value = 0; //only reset for each submission item
                    // Each item starts as Severe with value 0; an item that hits none of the
                    // counter cases below keeps those values.
                    lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Severe";
                    cpDocPiiId = dr["cpDocPiiId"].ToString();
                    cpDocPiiSubmissionId = dr["cpDocPiiSubmissionId"].ToString();
                    cpPiiSubmissionIdtemp = dr["cpPiiSubmissionId"].ToString();

                    if (!uniquePiiSubmissionids.Contains(cpPiiSubmissionIdtemp)) { uniquePiiSubmissionids.Add(cpPiiSubmissionIdtemp); }

                    filename = dr["FileName"].ToString();

                    cpPiiRuleId = dr["cpPiiRuleId"].ToString();
                    lSubmissionType = dr["SubmissionType"].ToString();

                    // i counts items across the whole reader, not per submission, so the pattern
                    // runs over all rows in one sequence.
                    i = i + 1;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "in loop Reviewing Submissions " + i.ToString(), SDASwitch);
                    // Items 1 to 11 of each cycle get: 1st Mild/10, 5th and 6th Moderate/20, 10th
                    // Severe/2, 11th Severe/50 and a counter reset to 0, all others Severe/0; the
                    // 12th item then starts the next cycle as item 1.
                    if (i == DefaultMildWeight)
                    {
                        result_value = 50;
                        lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Severe";
                        i = 0;
                    }
                    else if (i == 5 || i == 6)
                    {
                       
                        result_value = 20;
                        lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Moderate";
                    }
                    else if (i == 10)
                    {
                        result_value = 2;
                        lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Severe";
                    }
                    else if (i == 1)
                    {
                        result_value = 10;
                        lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Mild";
                    }

                    Guid gid ;
                      gid = Guid.Empty;
                    // Every made-up return row is written with an empty GUID and the fixed reason
                    // "test results" over the MARS admin connection.
                    CommonC.InsertCpDocPiiReturn(cpDocPiiId, cpDocPiiSubmissionId, filename, reason, result_value, lastStat, gid.ToString(), dbmanAdmin, "MARS");


                    // When the row carries a rule, actions run right away for each item whose
                    // severity is Mild, Moderate or Severe, as well as per submission further
                    // down.
                    if (string.IsNullOrEmpty(cpPiiRuleId) == false)
                    {
                        if (lastStat == "Severe" || lastStat == "Moderate" || lastStat == "Mild")
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After processing policy result in test mode, last status, rule= " + lastStat + "  " + cpPiiRuleId, SDASwitch);
                                TakeActionsProcess(cpPiiSubmissionIdtemp, "", cpPiiRuleId); //no need for a queue for quick policy testing.
                        }
                    }

                }
                try
                {
                    // hshParm was cleared at the start of each row and is not refilled, so this
                    // statement runs with @newStatus as its only parameter.
                    hshParm.Add("@newStatus", "Results returned");
                    dbmanAdmin.ExecuteSQL("MARS", "SQL", "Update_PIISubDoc_PlaceHolder", hshParm);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": update to cpDocPiiSubmission failed -" + ex.ToString(), SDASwitch);

                }
                string lStat = lastStat;

                // Every distinct submission id seen in the reader is marked Received once, after
                // all its items have their return rows.
                foreach (string sCpPiiSubmissionId in uniquePiiSubmissionids)
                {
                    CommonC.UpdatePiiSubStatus(status, sCpPiiSubmissionId, dbmanAdmin, "MARS"); //only update entire submission when we have the full result set
                    // cpPiiRuleId, lSubmissionType and lStat hold the values from the last row
                    // read, and these are applied to every submission in the list.
                    if (!string.IsNullOrEmpty(cpPiiRuleId) && lSubmissionType == "Single")
                    {
                        if (lStat == "Severe" || lStat == "Moderate" || lStat == "Mild")
                        {
                            TakeActionsProcess(sCpPiiSubmissionId, "", cpPiiRuleId); //no need for a queue for quick policy testing
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Review results -" + ex.ToString(), SDASwitch);
            }
            finally
            {
                dbmanAdmin.CloseAll();
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }


        /// <summary>
        /// The function that returns the scan progress based on the combination of filters.
        /// </summary>
        /// <param name="filters"></param>
        /// <returns>DataTable</returns>
        public static DataTable GetScanProgress(Dictionary<string, object> filters, List<PTTreeNode> nds)
        {
            // Loads all jobs within the node scope, with no session id, and keeps only the rows
            // that pass the date and status filters; filters must hold the StartDate, EndDate and
            // Status keys.
            DataTable dt = GetScanProgress("", nds);
            DateTime startDate = Convert.ToDateTime((filters["StartDate"]));
            DateTime endDate = Convert.ToDateTime(filters["EndDate"]);
            // Status is a ';'-separated list, for example "Scanning;Actions Taken", matched
            // against the JobComplete text that GetProgressMessage put in each row; the ALL
            // resource string in the list lets every status through.
            List<string> status = filters["Status"].ToString().Split(';').ToList();
            // Both date bounds are inclusive, and the inserted column is cast straight to
            // DateTime, so it must hold a date in every row.
            IEnumerable<DataRow> expr = from row in dt.Rows.OfType<DataRow>()
                                        where (DateTime)row["inserted"] >= startDate
                                        where (DateTime)row["inserted"] <= endDate
                                        where (status.Contains(row["JobComplete"].ToString()) || status.Contains(Belvovan.CommonCore.xcAdminResources.ALL))
                                        select row;
            // Clone copies only the columns, including the ones GetScanProgress added, so
            // ImportRow can copy the matching rows in.
            DataTable filteredTable = dt.Clone();
            expr.ToList().ForEach(r => filteredTable.ImportRow(r));
            return filteredTable;
        }

        /// <summary>
        /// Checks each list node against this submission. The counts returned for all nodes are
        /// added together.
        /// Any nonzero count means scanned.
        /// </summary>
        public static bool IsListItemScanned(List<PTTreeNode> nds, string cpPiiSubmissionId, WebDataManager dbManPII, string CONNAME)
        {
            // Sums the Records counts that GET_PII_FilterJobsWithListItem returns for each node; a
            // node whose query fails is logged and adds nothing.
            int numberOfScannedDocs = 0;

            xcSecurity.RunWithElevatedPrivileges(
            delegate()
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();

                foreach (PTTreeNode arrNode in nds)
                {
                    try
                    {
                        hshParm.Clear();
                        // cpPiiSubmissionId must be in GUID form; otherwise the Guid constructor
                        // throws for each node, and the result is false.
                        hshParm.Add("@cpPiiSubmissionId", new Guid(cpPiiSubmissionId));
                        hshParm.Add("@FarmGuid", arrNode.FARMGUID);
                        hshParm.Add("@WapGuid", arrNode.WAPGUID);
                        hshParm.Add("@SiteGuid", arrNode.SITEGUID);
                        hshParm.Add("@WebGuid", arrNode.WEBGUID);
                        hshParm.Add("@ListGuid", arrNode.guid);
                        // The item numbers of all folders of the node are joined with commas, for
                        // example folders holding [3,7] and [12] give "3,7,12"; a node with no
                        // folders sends "0".
                        if (arrNode.ListFolders.Count > 0)
                        {
                            List<int> itemNos = new List<int>();
                            for (int k = 0; k < arrNode.ListFolders.Count; k++)
                            {
                                itemNos.AddRange(arrNode.ListFolders[k].Items);
                            }
                            hshParm.Add("@ListItemNo", string.Join(",", itemNos.Select(n => n.ToString()).ToArray()));
                        }
                        else
                        {
                            hshParm.Add("@ListItemNo", "0");
                        }
                        CPSqlDataReader resultQuery = null;
                        // The connection is opened and closed again for each node, so dbManPII is
                        // left closed on return, as the caller's finally also expects.
                        CommonC.OpenAdminConnection(CONNAME, dbManPII);
                        resultQuery = dbManPII.GetDatareader(CONNAME, "SQL", "GET_PII_FilterJobsWithListItem", hshParm);
                        while (resultQuery.Read())
                        {
                            numberOfScannedDocs += Convert.ToInt32(resultQuery["Records"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + "Could not fetch data : " + ex.ToString(), SPAccessC.SPAccessSwitch);
                    }
                    finally
                    {
                        dbManPII.CloseAll();
                    }
                }
            });
            // Any positive total, from any node, makes the submission count as scanned.
            if (numberOfScannedDocs == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }


        #region GetScanProgress

        //Get spcific RQ Owner-submitted scan information

        public static DataTable GetScanProgress(string sessionID, List<PTTreeNode> nds)
        {
            DataTable dt = new DataTable("AllSubmittedJobs");
            DataTable dtFiltered = new DataTable("SubmittedJobs");
            // The REPCAP limit caps how many rows go into the returned table.
            int maxRowsToReturn = CoreCommon.GetLimit("REPCAP");

            xcSecurity.RunWithElevatedPrivileges(
            delegate()
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                WebDataManager dbManPII = new WebDataManager();
                try
                {
                    string CONNAME = "SCANPROGRESS";
                    CommonC.OpenAdminConnection(CONNAME, dbManPII);
                    string lstrFAML = dbManPII.getSQL("SQL", "GET_PII_SubmittedJobsProgress");
                    dt = dbManPII.GetDataTable("AllSubmittedJobs", CONNAME, lstrFAML, hshParm);

                    //Add fields to be rendered by grid view.
                    dt.Columns.Add("Progress", typeof(string));
                    dt.Columns.Add("DetailedReportUrl", typeof(string));
                    dt.Columns.Add("JobComplete", typeof(string));
                    dt.Columns.Add("NavigationURL", typeof(string));


                    // The clone is taken after the four display columns are added, so the filtered
                    // table has them too.
                    dtFiltered = dt.Clone();

                    foreach (DataRow row in dt.Rows)
                    {
                        // Only jobs whose stored scope falls within the selected nodes are kept;
                        // for a list-item selection, the job must also have scanned one of those
                        // items.
                        if (IsJobScopeInFormScopeNoms(row["JobScope"].ToString(), nds))
                        {
                            if (nds.Count > 0 && nds[0].type == "LISTITEM")
                            {

                                string sCpPiiSubmissionId = row["cpPiiSubmissionId"].ToString();
                                if (IsListItemScanned(nds, sCpPiiSubmissionId, dbManPII, CONNAME) == false)
                                {
                                    continue;
                                }
                            }

                            DataRow newrow = dtFiltered.NewRow();

                            string reviewed = row["reviewed"].ToString();
                            string submitted = row["submitted"].ToString();
                            string intercepted = row["intercepted"].ToString();
                            string interceptedExt = row["interceptedExt"].ToString();
                            string uploaded = row["uploaded"].ToString();
                            string taskStatus = row["JobStatus"].ToString();
                            string actionsTakenCount = row["ActionsTakenCount"].ToString();

                            // The status text goes into the JobComplete column, which the filter
                            // overload later compares against its Status list.
                            string progressMessage = GetProgressMessage(reviewed, submitted, intercepted, uploaded, interceptedExt, taskStatus, actionsTakenCount);

                            row["JobComplete"] = progressMessage;
                            // For example, reviewed "3" and submitted "5" give "3 out of 5".
                            string progressStatus = reviewed + " out of " + submitted;
                            row["Progress"] = progressStatus;
                            row["DetailedReportUrl"] = Belvovan.CommonCore.xcAdminResources.NOTAVAIL;
                            row["NavigationURL"] = Belvovan.CommonCore.xcAdminResources.NOTAVAIL;

                            // Convert.ToInt32 throws when reviewed or uploaded is not numeric; the
                            // catch then ends the whole loop, and the rows copied so far are
                            // returned.
                            if (Convert.ToInt32(reviewed) > 0)
                            {
                                row["DetailedReportUrl"] = string.Format("cpDetailedClassificationAnalysis.aspx?SUBMISSIONID={0}", row["cpPiiSubmissionId"].ToString());
                            }
                            // The summary link needs at least one uploaded file and carries the
                            // session, submission name, id and insert time as query values.
                            if (Convert.ToInt32(uploaded) > 0)
                            {
                                row["NavigationURL"] = string.Format(
                                 "cpComplianceSummary.aspx?REPORT=ComplianceSummary&SessionId={0}&LISTING=true&SubmissionName={1}&cpPiiSubmissionId={2}&inserted={3}",
                                 sessionID, row["submissionName"].ToString(), row["cpPiiSubmissionId"].ToString(), row["inserted"].ToString());
                            }

                            // The values, including the ones just set on the source row, are
                            // copied into a new row of dtFiltered.
                            newrow.ItemArray = row.ItemArray;
                            dtFiltered.Rows.Add(newrow);
                            // The loop ends as soon as the cap is reached, so later matching jobs
                            // are not shown.
                            if (dtFiltered.Rows.Count >= maxRowsToReturn) { break; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    dt = null;
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: GetScanProgress: " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbManPII.CloseAll();
                }
            });

            return dtFiltered;
        }

        /// <summary>
        /// Returns the per-file analysis rows of one submission, or null when the query fails.
        /// </summary>
        public static DataTable GetDetailedAnalysis(string cpPiiSubmissionId)
        {
            DataTable dt = new DataTable("DetailedAnalysis");
            xcSecurity.RunWithElevatedPrivileges(
            delegate()
            {

                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                WebDataManager dbManPII = new WebDataManager();
                try
                {
                    string CONNAME = "PII";
                    CommonC.OpenAdminConnection(CONNAME, dbManPII);
                    hshParm.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
                    string lstrFAML = dbManPII.getSQL("SQL", "GET_Detailed_Analysis");
                    dt = dbManPII.GetDataTable("DetailedAnalysis", CONNAME, lstrFAML, hshParm);

                    foreach (DataRow row in dt.Rows)//if an attachment change filename to title if poss'
                    {
                        if (!(row["Title"] is System.DBNull))
                        {
                            int attachment;
                            int.TryParse(row["Attachment"].ToString(), out attachment);
                            // Rows with Attachment 2 and a non-null Title show the title in the
                            // Filename column; all other rows keep their file name.
                            if (attachment == 2) //Attachment Constant - 1 is not attachment or is library.
                            {
                                row["Filename"] = row["Title"];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Callers get null rather than an empty table on failure and must check for
                    // it.
                    dt = null;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: GetDetailedAnalysis for submission id: " + cpPiiSubmissionId + ": Exception: " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbManPII.CloseAll();
                }
            });
            return dt;
        }

        /// <summary>
        /// Check if the submission name is unique
        /// </summary>
        /// <param name="submissionName">submission name</param>
        public static bool IsSubmissionNameUnique(string submissionName)
        {
            // Opens a dedicated connection and defers to the three-argument overload; a name
            // counts as unique (true) when the lookup fails.
            WebDataManager dbManPII = new WebDataManager();
            bool rc = true;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(
             delegate()
             {
                 try
                 {

                     string CONNAME = "PIINAME";

                     dbManPII.OpenConnection(CONNAME, CommonC.GetConnectionString("xcAdminConnectionString"));
                     rc = IsSubmissionNameUnique(submissionName, dbManPII, CONNAME);



                 }
                 catch (Exception ex)
                 {
                     LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: IsSubmissionNameUnique(name): submissionName: " + submissionName + " ex: " + ex.ToString(), SDASwitch);

                 }
                 finally
                 {
                     dbManPII.CloseAll();
                 }
             });
            return rc;
        }
        /// <summary>
        /// Returns the SubmissionID of the first row matching the name, or an empty string when no
        /// row matches or the query fails.
        /// </summary>
        public static string GetSubmissionIDfromName(string submissionName)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            WebDataManager dbManPII = new WebDataManager();
            DataTable dt = new DataTable("SubmissionID");
            string submissionId = string.Empty;
            hshParm.Add("@cpSubmissionName", submissionName);
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(
             delegate()
             {
                 try
                 {

                     string CONNAME = "PIISubID";

                     dbManPII.OpenConnection(CONNAME, CommonC.GetConnectionString("xcAdminConnectionString"));
                     string lstrFAML = dbManPII.getSQL("SQL", "GET_PII_SubmissionID");
                     dt = dbManPII.GetDataTable("SubmissionID", CONNAME, lstrFAML, hshParm);
                     if (dt != null && dt.Rows.Count > 0)
                     {
                         submissionId = dt.Rows[0]["SubmissionID"].ToString();
                     }



                 }
                 catch (Exception ex)
                 {
                     LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: GetSubmissionIDfromName(name): submissionName: " + submissionName + " ex: " + ex.ToString(), SDASwitch);

                 }
                 finally
                 {
                     dbManPII.CloseAll();
                 }
             });
            return submissionId;
        }

        /// <summary>
        /// Asks GET_PII_UniqueSubmissionName for how many submissions carry this name; true unless
        /// the count is above zero, and also true when the read fails. The caller owns the
        /// connection.
        /// </summary>
        public static bool IsSubmissionNameUnique(string submissionName, WebDataManager dbManPII, string conname)
        {
            bool rc = true;
            int count = 0;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(
              delegate()
              {
                  Dictionary<String, Object> hshParm = new Dictionary<string, object>();
                  hshParm.Add("@cpSubmissionName", submissionName);
                  CPSqlDataReader dr = null;
                  try
                  {
                      dr = dbManPII.GetDatareader(conname, "SQL", "GET_PII_UniqueSubmissionName", hshParm);
                      if (dr.Read())
                      {
                          // The direct (int) cast needs the cpHowManyNames column to come back as
                          // a SQL int; any other type throws and is logged, leaving rc true.
                          count = (int)dr["cpHowManyNames"];
                          if (count > 0) { rc = false; }
                      }
                  }
                  catch (Exception ex)
                  {
                      LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: IsSubmissionNameUnique: submissionName: " + submissionName + " ex: " + ex.ToString(), SDASwitch);
                  }
                  finally
                  {
                      if (dr != null)
                      {
                          dr.Close();
                      }
                  }
              });
            return rc;
        }

        /// <summary>
        /// The inverse default of IsSubmissionNameUnique: false unless GET_PII_UniqueSubID reports
        /// a count above zero, so a failed read means the id does not exist.
        /// </summary>
        public static bool DoesSubmissionIDExist(string submissionID, WebDataManager dbManII, string conname)
        {
            bool rc = false;
            Dictionary<String, Object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@cpSubmissionID", submissionID);
            CPSqlDataReader dr = null;
            try
            {
                dr = dbManII.GetDatareader(conname, "SQL", "GET_PII_UniqueSubID", hshParm);
                if (dr.Read())
                {
                    int count = (int)dr["cpHowManyIDs"];
                    if (count > 0) { rc = true; }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: DoesSubmissionIDExist: submissionID: " + submissionID + " ex: " + ex.ToString(), SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            return rc;
        }

        /// <summary>
        /// Turns the counts of one job row into the status text shown in the scan grid. Text that
        /// is not a number becomes -1; a -1 in the task status, actions, reviewed, submitted or
        /// intercepted count leaves the StatusIncomplete default.
        /// </summary>
        public static string GetProgressMessage(string reviewed, string submitted, string intercepted, string uploaded, string interceptedExt, string taskStatus, string actionsTakenCount)
        {
            int i_reviewed, i_submitted, task_status, i_actionsTaken, i_intercepted, i_interceptedExt, uploaded_files;
            if (!int.TryParse(reviewed, out i_reviewed))
                i_reviewed = -1;
            if (!int.TryParse(submitted, out i_submitted))
                i_submitted = -1;
            if (!int.TryParse(taskStatus, out task_status))
                task_status = -1;
            if (!int.TryParse(actionsTakenCount, out i_actionsTaken))
                i_actionsTaken = -1;
            if (!int.TryParse(intercepted, out i_intercepted))
                i_intercepted = -1;
            if (!int.TryParse(interceptedExt, out i_interceptedExt))
                i_interceptedExt = -1;
            if (!int.TryParse(uploaded, out uploaded_files))
                uploaded_files = -1;

            //default
            string result = Belvovan.CommonCore.xcAdminResources.StatusIncomplete;

            // uploaded and interceptedExt are not part of this check: an unparsed uploaded value
            // reaches the branches below as -1 and leads to StatusCrawling.
            if (task_status == -1 || i_actionsTaken == -1 || i_reviewed == -1 || i_submitted == -1 || i_intercepted == -1)
            {
                return result;
            }

            // Externally intercepted files are taken out of the submitted count before any
            // comparison; submitted 10 with interceptedExt 2 is compared as 8.
            i_submitted = i_submitted - i_interceptedExt;
            // Task status 0 means crawling, whatever the counts are; a negative status other than
            // -1 leaves the default.
            if (task_status == 0)
            {
                result = Belvovan.CommonCore.xcAdminResources.StatusCrawling;
            }
            else if (task_status > 0)
            {
                // Once any action has been taken, that status wins over every count-based case.
                if (i_actionsTaken == 0)
                {
                    if (i_submitted == 0)
                    {
                        result = Belvovan.CommonCore.xcAdminResources.StatusNoFilesSubmitted;
                    }
                    else if (i_submitted == i_intercepted)
                    {
                        // Submitted (after the external subtraction) equal to intercepted means
                        // every file was intercepted, and this case is marked with a leading "* ".
                        result = "* " + Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete; // Appended '*' to differentiate cases with no files slected for analysis.
                    }
                    else if (uploaded_files > 0)
                    {
                        // With 5 uploaded and 3 reviewed, the job is still scanning; with 5 and 5,
                        // the next test applies.
                        if (uploaded_files > i_reviewed)
                        {
                            result = Belvovan.CommonCore.xcAdminResources.StatusScanning;
                        }
                        else if (i_submitted >= uploaded_files) //Some files have all had metadata 'rolled back' if a duplicate title/filename presently exists and then there has been an analysis rule applied resulting in i_submitted < i_intercepted
                        {
                            result = Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete;
                            // Submitted 8, intercepted 2, uploaded 5 and reviewed 5: 8 >= 5 gives
                            // complete, and 8 - 2 = 6 >= 5 adds the "Ɨ " mark. When submitted is
                            // below uploaded, the text stays StatusIncomplete.
                            if (i_intercepted > 0 && (i_submitted - i_intercepted) >= uploaded_files)
                            {
                                result = "Ɨ " + Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete; // Appended 'Ɨ' to differentiate cases with that analysis completed with files intercepted. 
                            }
                        }
                    }
                    else
                    {
                        // No uploads yet, while files were submitted and no actions were taken,
                        // still counts as crawling.
                        result = Belvovan.CommonCore.xcAdminResources.StatusCrawling;
                    }
                }
                else if (i_actionsTaken > 0)
                {
                    result = Belvovan.CommonCore.xcAdminResources.StatusActionsTaken;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// True unless GET_PII_CanInsertDoc reports more than zero matching rows for the given
        /// parameters; a failed read also gives true.
        /// </summary>
        public static bool CanInsertDocPII(Dictionary<String, Object> hshParm, WebDataManager dbManII, string conname)
        {
            bool rc = true;
            CPSqlDataReader dr = null;
            try
            {
                dr = dbManII.GetDatareader(conname, "SQL", "GET_PII_CanInsertDoc", hshParm);
                if (dr.Read())
                {
                    if ((int)dr["cpHowManyRows"] > 0)
                    {

                        rc = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: DoesDocPiiExist: exception " + ex.ToString(), SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            return rc;
        }

        /// <summary>
        /// Sets a failure status only when the answer lacks the PII_200OK resource text but still
        /// contains the OK resource text in any case; otherwise status and reason are left as the
        /// caller passed them.
        /// </summary>
        public static void GetHttpResults(string httpResult, ref string status, ref string reason)
        {
            //HTTP/1.1 200 OK
            if (!httpResult.Contains(Belvovan.CommonCore.xcAdminResources.PII_200OK) && httpResult.ToLower().Contains(Belvovan.CommonCore.xcAdminResources.OK.ToLower()))
            {
                status = "Content Submission failed";
                reason = httpResult;
            }
        }

        /// <summary>
        /// Updates the document row only when one already exists (CanInsertDocPII false); nothing
        /// is inserted. The returned GUID is newly generated on every call and is not used in the
        /// update parameters.
        /// </summary>
        public static string UpdatePiiDoc(Dictionary<String, Object> hshParm, WebDataManager dbManPII)
        {

            //generate record for this submitted doc
            Guid gid = new Guid();
            gid = System.Guid.NewGuid();
            string sgid = gid.ToString();
            try
            {
                // The existence check and the update both use the connection named "PII", which
                // the caller must already have open on dbManPII.
                if (CanInsertDocPII(hshParm, dbManPII, "PII") == false)
                {
                    dbManPII.ExecuteSQL("PII", "SQL", "UPDATE_DOC_PII", hshParm);
                }

            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPii failed -" + ex.ToString(), SDASwitch);
            }

            return sgid;
        }

        #region Compliance service calls and maintenance
        /// <summary>
        /// The paths of the compliance analysis service's API, appended to the ComplianceResultsURL setting.
        /// </summary>
        public static Dictionary<string, string> ApiMethodForSCM = new Dictionary<string, string>
        {
            {"GetProfiles", "/api/v1.0/Profiles"},
            {"GetProfileById", "/api/v1.0/Profiles/{0}"},
            {"CreateProfile", "/api/v1.0/Profiles"},
            {"UpdateProfile", "/api/v1.0/Profiles/{0}"},
            {"DeleteProfile", "/api/v1.0/Profiles/{0}"},
            {"GetSearchTerms", "/api/v1.0/SearchTerms"},
            {"CreateSearchTerm", "/api/v1.0/SearchTerms"},
            {"UpdateSearchTerm", "/api/v1.0/SearchTerms/{0}"},
            {"DeleteSearchTerm", "/api/v1.0/SearchTerms/{0}"},
            {"GetModelRegex", "/api/v1.0/SearchTerms/{0}/Regex"},
            {"CreateRegex", "/api/v1.0/Regex"},
            {"UpdateRegex", "/api/v1.0/Regex/{0}"},
            {"DeleteRegex", "/api/v1.0/Regex/{0}"},
            {"DeleteJobs", "api/v1.0/Jobs/{0}"}
        };

        /// <summary>
        /// The file extensions the compliance analysis accepts.
        /// </summary>
        public static List<string> AllowableExtensions = new List<string> { ".doc", ".docx", ".pdf", ".xls", ".xlsx", ".ppt", ".pptx", ".pps", ".msg", ".eml", ".txt" };

        /// <summary>
        /// True when the name ends in one of AllowableExtensions, in any case ("report.PDF" is
        /// checked as ".pdf"); a name with no '.' has none.
        /// </summary>
        public static bool HasAllowableExtension(string fileName)
        {
            // "archive.tar.gz" is checked as ".gz" and rejected, since only the text after the
            // last dot counts; a null name throws.
            int dot = fileName.LastIndexOf('.');
            return dot >= 0 && AllowableExtensions.Contains(fileName.Substring(dot).ToLower());
        }

        /// <summary>
        /// The body of the service's answer; when clean is set, a JSON string answer is unwrapped.
        /// </summary>
        public static string CleanResult(System.Net.WebResponse response, bool clean)
        {
            string result;
            // The whole body is read before the response is closed, so callers get plain text with
            // no open stream.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
            {
                result = reader.ReadToEnd();
            }
            response.Close();
            return CleanResult(result, clean);
        }

        /// <summary>
        /// With clean set, surrounding quotes are removed and escaped quotes and backslashes restored,
        /// so "\"{\\\"value\\\":5}\"" gives {"value":5}.
        /// </summary>
        public static string CleanResult(string result, bool clean)
        {
            if (!clean || string.IsNullOrEmpty(result))
            {
                return result;
            }
            string ret = result.Trim();
            // Quotes are removed only when they are at both ends after trimming; escaped quotes
            // are restored before backslashes, and an unquoted answer such as 42 passes through as
            // "42".
            if (ret.Length >= 2 && ret.StartsWith("\"") && ret.EndsWith("\""))
            {
                ret = ret.Substring(1, ret.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            }
            return ret;
        }

        /// <summary>
        /// Copies the arguments into a new batch item; the list item number, text data and job
        /// status are not set here.
        /// </summary>
        public static PIIBatchItem CreatePIIBatchItem(string subId, string DocSubId, string farmguid, string siteguid, string webguid, string listguid, string filename, int is_attachment, string docurl)
        {
            PIIBatchItem pibi = new PIIBatchItem();
            pibi.SubmissionId = subId;
            pibi.DocSubmissionId = DocSubId;
            pibi.farmguid = farmguid;
            pibi.siteguid = siteguid;
            pibi.webguid = webguid;
            pibi.listguid = listguid;
            pibi.filename = filename;
            pibi.isAttachment = is_attachment;
            pibi.URL = docurl;
            return pibi;
        }

        /// <summary>
        /// The scan results of the given files (cpDocPiiSubmissionId). The content types found are
        /// turned into search term ids through searchPhrases. A blank token is the current user's.
        /// </summary>
        public static FileSummaryInfo ProcessFileSubmissionList(List<string> fileIds, List<CPCACommon.SubQuestionResponseDto> searchPhrases, string token)
        {
            FileSummaryInfo summary = new FileSummaryInfo() { FilesResults = new List<FileScanResult>() };
            // The token is resolved once, before the request, from the stored compliance info of
            // the current user.
            if (string.IsNullOrEmpty(token))
            {
                token = ComplianceInfo.Load().Token;
            }
            try
            {
                // The file id list is sent as JSON in ASCII, which fits ids such as GUIDs but
                // would lose any non-ASCII characters.
                byte[] body = System.Text.Encoding.ASCII.GetBytes(JavaScriptSerializeObject(fileIds));
                string resultURI = CoreCommon.getAppSettings("ComplianceResultsURL").TrimEnd('/') + "/api/v1.0/FileResults";
                System.Net.WebRequest request = GetPIIWebRequest(resultURI, token, System.Net.CredentialCache.DefaultCredentials);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = body.Length;
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
                string json = CleanResult(request.GetResponse(), true);
                summary.JsonResult = json;
                Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.Linq.JObject.Parse(json);
                summary.JobID = CoreCommon.xc2string(result["JobID"]);
                // Missing counters become 0; JobID goes through xc2string rather than a cast.
                summary.FilesUploaded = result["FilesUploaded"] == null ? 0 : (int)result["FilesUploaded"];
                summary.FilesProcessed = result["FilesProcessed"] == null ? 0 : (int)result["FilesProcessed"];
                summary.FilesQueued = result["FilesQueued"] == null ? 0 : (int)result["FilesQueued"];
                if (result["FileResults"] != null)
                {
                    foreach (Newtonsoft.Json.Linq.JObject file in result["FileResults"])
                    {
                        FileScanResult fsr = new FileScanResult
                        {
                            FileID = CoreCommon.xc2string(file["FileID"]),
                            FileName = CoreCommon.xc2string(file["FileName"]),
                            Status = CoreCommon.xc2string(file["Status"]),
                            SeverityLevel = "Undetectable",
                            WeightNumber = -1,
                            SearchTerms = new List<int>(),
                            SubFiles = new List<SubFileScanResults>()
                        };
                        // Only the first entry of a file's Results array is read; a file with no
                        // results keeps Undetectable and -1.
                        Newtonsoft.Json.Linq.JToken first = (file["Results"] != null && file["Results"].HasValues) ? file["Results"][0] : null;
                        if (first != null)
                        {
                            string severity = CoreCommon.xc2string(first["Result"]);
                            // Empty, "unable to determine" and "unable to read" become
                            // Undetectable, and "none" becomes Passed; any other result, such as
                            // "Severe", is kept with its case as sent.
                            switch (severity.ToLower())
                            {
                                case "":
                                case "unable to determine":
                                case "unable to read":
                                    severity = "Undetectable";
                                    break;
                                case "none":
                                    severity = "Passed";
                                    break;
                            }
                            fsr.SeverityLevel = severity;
                            if (first["Score"] != null)
                            {
                                fsr.WeightNumber = (int)first["Score"];
                            }
                            if (first["ContentTypes"] != null)
                            {
                                foreach (Newtonsoft.Json.Linq.JObject contentType in first["ContentTypes"])
                                {
                                    string type = CoreCommon.xc2string(contentType["Type"]);
                                    // Each content type found is matched to a search phrase by
                                    // exact, case-sensitive title, and the ids of the matches are
                                    // collected; types with no match are dropped.
                                    CPCACommon.SubQuestionResponseDto found = searchPhrases.FirstOrDefault(st => st.SubQuestion != null && st.SubQuestion.Title == type);
                                    if (found != null)
                                    {
                                        fsr.SearchTerms.Add(found.SubQuestion.SubQuestionId);
                                    }
                                }
                            }
                        }
                        // A status containing "Queue" overrides whatever severity was read, so
                        // queued files always show as InQueue.
                        if (fsr.Status.Contains("Queue"))
                        {
                            fsr.SeverityLevel = "InQueue";
                        }
                        summary.FilesResults.Add(fsr);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the summary holds the files parsed so far together with the error
                // text, and is returned rather than thrown.
                summary.ErrorMessage = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: ProcessFileSubmissionList: " + ex.ToString(), SDASwitch);
            }
            return summary;
        }

        /// <summary>
        /// Uploads the items of one list to the compliance analysis as one batch, under the token of
        /// the user who submitted the scan, and marks each item Submitted or Rejected. Messages for the
        /// task log are added to taskLogMsgs; the upload results are returned.
        /// </summary>
        public static List<string> SubmitComplianceBatchAnalysis(List<PIIBatchItem> files, IxcCPList list, List<string> taskLogMsgs, SubmissionProfile profile)
        {
            List<string> messages = new List<string>();
            List<string> rejectedFileIds = new List<string>();
            List<string> acceptedFileIds = new List<string>();
            List<CPCACommon.FileParameters> listItemsForBatch = new List<CPCACommon.FileParameters>();
            string statusMsg;

            // Each file is read separately; a failure on one file rejects that file only, and the
            // rest of the batch goes on.
            foreach (PIIBatchItem thisFile in files)
            {
                try
                {
                    byte[] fileBytes = null;
                    IxcCPListItem listItem = list.GetItemById(thisFile.listItemNo);
                    // isAttachment 2 sends the item's text data as UTF-8, 1 reads the file at the
                    // item's URL from the parent web, and any other value reads the item's own
                    // file.
                    if (thisFile.isAttachment == 2)
                    {
                        thisFile.txtData = GetTxtData(listItem, thisFile.isAttachment);
                        fileBytes = System.Text.Encoding.UTF8.GetBytes(thisFile.txtData ?? string.Empty);
                    }
                    else
                    {
                        IxcCPFile file = (thisFile.isAttachment == 1) ? list.ParentWeb.GetFile(thisFile.URL) : listItem.File;
                        if (file != null)
                        {
                            fileBytes = file.OpenBinary();
                        }
                    }

                    // Empty or unreadable content is rejected before upload and given the
                    // StatusContentSkipped job status with a zero-length reason.
                    if (fileBytes == null || fileBytes.Length == 0)
                    {
                        statusMsg = string.Format("File {0}, Doc Id {1} cannot be uploaded because it is Zero Length", thisFile.filename, thisFile.DocSubmissionId);
                        taskLogMsgs.Add(statusMsg);
                        rejectedFileIds.Add(thisFile.DocSubmissionId);
                        thisFile.jobStatus = "StatusContentSkipped";
                        thisFile.Reason = "Zero Length File";
                        continue;
                    }
                    // The file name loses every character outside letters, digits, space, dot and
                    // underscore, so "Q1 report (final).docx" is sent as "Q1 report final.docx".
                    listItemsForBatch.Add(new CPCACommon.FileParameters
                    {
                        fileBytes = fileBytes,
                        FileName = System.Text.RegularExpressions.Regex.Replace(thisFile.filename, @"[^0-9a-zA-Z ._]+", string.Empty),
                        FileId = thisFile.DocSubmissionId,
                        Workflow = "ContentAnalysis",
                        ProfileId = profile.ProfileId,
                        JobId = thisFile.SubmissionId
                    });
                }
                catch (Exception ex)
                {
                    statusMsg = string.Format("PIIOperation: SubmitComplianceBatchAnalysis: jobID: {0}; fileID: {1}; ex: {2}", thisFile.SubmissionId, thisFile.DocSubmissionId, ex.ToString());
                    LoggingUtil.WriteTrace(TraceLevel.Error, statusMsg, SDASwitch);
                    taskLogMsgs.Add(statusMsg);
                    rejectedFileIds.Add(thisFile.DocSubmissionId);
                    thisFile.jobStatus = "StatusIncomplete";
                }
            }

            // All accepted files go in one call, under the token of the user who owns the profile,
            // not the current user.
            if (listItemsForBatch.Count > 0)
            {
                try
                {
                    CPCACommon.CAUploadHelper helper = new CPCACommon.CAUploadHelper(new Uri(CoreCommon.getAppSettings("ComplianceUploadURL")));
                    List<CPCACommon.FileResults> fileResults = helper.SendFilesToContentAnalysis(listItemsForBatch, ComplianceInfo.Load(profile.UserId).Token);
                    // Rejected and Error count as rejected, and Sent as accepted; any other status
                    // puts the file in neither list, so its row is left unchanged.
                    rejectedFileIds.AddRange(fileResults.Where(x => x.Status == "Rejected" || x.Status == "Error").Select(x => x.FileId));
                    acceptedFileIds.AddRange(fileResults.Where(x => x.Status == "Sent").Select(x => x.FileId));
                    // The rejected count here also includes files rejected earlier in the loop,
                    // not just those rejected by the service.
                    messages.Add(string.Format("Files attempted {0}, Files Submitted {1}, Files Rejected {2}", listItemsForBatch.Count, acceptedFileIds.Count, rejectedFileIds.Count));
                }
                catch (Exception ex)
                {
                    // If the call throws, every file of the batch is rejected, and no summary
                    // message is added.
                    rejectedFileIds.AddRange(listItemsForBatch.Select(x => x.FileId));
                    statusMsg = string.Format("SubmitComplianceBatchAnalysis: SendFileBatch, {0} Files rejected - {1}", listItemsForBatch.Count, ex.ToString());
                    taskLogMsgs.Add(statusMsg);
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: SendFileBatch call: " + ex.ToString(), SDASwitch);
                }
            }
            foreach (string message in messages)
            {
                taskLogMsgs.Add(string.Format("Submit for Batch Analysis result: {0}", message));
            }

            // Status updates run after the upload, so a document is marked Submitted only when the
            // service has answered Sent; a failure here is logged, and the returned messages are
            // unchanged.
            WebDataManager dbMan = CommonC.OpenAdminConnection("PIIBATCH");
            try
            {
                string sql = dbMan.getSQL("SQL", "UPDATE_DOCSUBMISSION_STATUS");
                foreach (string id in acceptedFileIds)
                {
                    dbMan.ExecuteSQLWParams("PIIBATCH", sql, new Dictionary<string, object> { { "@STATUS", "Submitted" }, { "@DOCSUBMISSIONID", id } }, false);
                }
                foreach (string id in rejectedFileIds)
                {
                    dbMan.ExecuteSQLWParams("PIIBATCH", sql, new Dictionary<string, object> { { "@STATUS", "Rejected" }, { "@DOCSUBMISSIONID", id } }, false);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: SubmitComplianceBatchAnalysis status update: " + ex.ToString(), SDASwitch);
            }
            finally
            {
                dbMan.CloseConnection("PIIBATCH");
            }
            return messages;
        }

        /// <summary>
        /// The users of this farm registered for the compliance service, with their tokens.
        /// </summary>
        public static DataTable GetComplianceUsers()
        {
            // On failure, the empty table created here is returned rather than null.
            DataTable users = new DataTable("ComplianceUsers");
            WebDataManager dbMan = CommonC.OpenAdminConnection("PIIUSERS");
            try
            {
                Dictionary<string, object> parms = new Dictionary<string, object> { { "@FARMGUID", SPAccessC.GetFarmId().ToString() } };
                users = dbMan.GetDataTable("ComplianceUsers", "PIIUSERS", dbMan.getSQL("SQL", "GET_COMPLIANCE_INFO_ALL"), parms, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: GetComplianceUsers: " + ex.ToString(), SDASwitch);
            }
            finally
            {
                dbMan.CloseConnection("PIIUSERS");
            }
            return users;
        }

        /// <summary>
        /// Removes the compliance registration (tokens) of the user on this farm.
        /// </summary>
        public static void DeleteComplianceUsers(string userId)
        {
            // The row is matched on both the user and this farm's GUID, so registrations on other
            // farms stay.
            ExecuteComplianceStatement("DELETE_USER_COMPLIANCE", new Dictionary<string, object> { { "@USERID", userId }, { "@FARMGUID", SPAccessC.GetFarmId().ToString() } });
        }

        /// <summary>
        /// Archives a compliance scan: its results are deleted from the analysis service and its rows
        /// from the admin database.
        /// </summary>
        public static void DeleteComplianceAnalysis(string submissionId)
        {
            // The service-side delete runs first, and the database rows are removed after it;
            // ExecuteComplianceStatement logs errors rather than throwing them.
            DeleteSubmissionResults(submissionId);
            ExecuteComplianceStatement("DELETE_PII_SUBMISSION", new Dictionary<string, object> { { "@SUBMISSIONID", submissionId } });
        }

        /// <summary>
        /// Puts the files of a scan back to 'Send pending', so the next upload run submits them again.
        /// </summary>
        public static void ReSubmitAnalysisJob(string submissionId)
        {
            ExecuteComplianceStatement("RESUBMIT_PII_SUBMISSION", new Dictionary<string, object> { { "@SUBMISSIONID", submissionId } });
        }

        /// <summary>
        /// Runs one named SQL statement on its own elevated admin connection; errors are logged and
        /// swallowed, so callers cannot tell whether it succeeded.
        /// </summary>
        private static void ExecuteComplianceStatement(string statementId, Dictionary<string, object> parms)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                WebDataManager dbMan = CommonC.OpenAdminConnection("PIIMAINT");
                try
                {
                    dbMan.ExecuteSQLWParams("PIIMAINT", dbMan.getSQL("SQL", statementId), parms, false);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: " + statementId + ": " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection("PIIMAINT");
                }
            });
        }

        /// <summary>
        /// The latest scan whose scope lies within the selection, or null when there is none.
        /// </summary>
        public static Belvovan.Core.Logic.SensitiveActivity.Entities.ScanData GetLastScannedDateByNode(List<PTTreeNode> selection)
        {
            Belvovan.Core.Logic.SensitiveActivity.Entities.ScanData scanData = null;
            WebDataManager dbMan = CommonC.OpenAdminConnection("PIISCAN");
            try
            {
                // The query returns the newest scans first, so the first scope match is the latest
                // one, and the loop stops there.
                DataTable scans = dbMan.GetDataTable("Scans", "PIISCAN", dbMan.getSQL("SQL", "GET_SUBMISSIONS_LATEST_FIRST"), null, true);
                foreach (DataRow row in scans.Rows)
                {
                    if (IsJobScopeInHierarchy(CoreCommon.xc2string(row["JobScope"]), selection))
                    {
                        scanData = new Belvovan.Core.Logic.SensitiveActivity.Entities.ScanData
                        {
                            Name = CoreCommon.xc2string(row["SubmissionName"]),
                            ScanDate = Convert.ToDateTime(row["Inserted"]),
                            PIISubmissionId = CoreCommon.xc2string(row["cpPiiSubmissionId"]),
                            SubmissionType = CoreCommon.xc2string(row["SubmissionType"]),
                            SubmissionStatus = CoreCommon.xc2string(row["ResultStatus"])
                        };
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: GetLastScannedDateByNode: " + ex.ToString(), SDASwitch);
            }
            finally
            {
                dbMan.CloseConnection("PIISCAN");
            }
            return scanData;
        }

        /// <summary>
        /// Records a reclassification of a scanned document and sets its new severity level.
        /// </summary>
        public static void InsertPiiInterventionItem(Guid cpDocPiiReturnId, Guid cpPiiSubmissionId, Guid cpDocPiiSubmissionId, Guid cpDocPiiId, string severityLevel, string priorSeverityLevel, string createdBy)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // There is no catch here: the connection is closed in finally, and any error from
                // the insert is not caught in this method.
                WebDataManager dbMan = CommonC.OpenAdminConnection("PII");
                try
                {
                    CommonC.InsertPiiInterventionItem(cpDocPiiReturnId, cpPiiSubmissionId, cpDocPiiSubmissionId, cpDocPiiId, severityLevel, priorSeverityLevel, createdBy, dbMan, "PII");
                }
                finally
                {
                    dbMan.CloseConnection("PII");
                }
            });
        }

        /// <summary>
        /// The items that can still be reclassified: those whose stored severity level is still the
        /// one they were shown with. Items changed meanwhile by someone else are left out.
        /// </summary>
        public static List<PIIReclassifyDetails> CheckReclassificationState(List<PIIReclassifyDetails> reclassifyItems)
        {
            List<PIIReclassifyDetails> items = new List<PIIReclassifyDetails>();
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                WebDataManager dbMan = CommonC.OpenAdminConnection("PIIRECLASS");
                try
                {
                    string sql = dbMan.getSQL("SQL", "GET_DOC_PII_RETURN_SEVERITY");
                    foreach (PIIReclassifyDetails item in reclassifyItems)
                    {
                        // Each item is checked with its own query, and it is kept only while the
                        // stored severity still equals the severity it was shown with; on error,
                        // the items checked so far are returned.
                        DataTable dt = dbMan.GetDataTable("Severity", "PIIRECLASS", sql, new Dictionary<string, object> { { "@cpDocPiiReturnId", item.cpDocPiiReturnId } }, true);
                        if (dt.Rows.Count > 0 && CoreCommon.xc2string(dt.Rows[0]["SeverityLevel"]) == item.priorSeverityLevel)
                        {
                            items.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: CheckReclassificationState: " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection("PIIRECLASS");
                }
            });
            return items;
        }

        /// <summary>
        /// The title without the characters the compliance service does not take in a title.
        /// </summary>
        public static string StripSpecialCharacterForScmTitle(string title)
        {
            // "Q1: Sales/Report" becomes "Q1 SalesReport", and null becomes an empty string.
            return System.Text.RegularExpressions.Regex.Replace(title ?? string.Empty, @"[^0-9a-zA-Z ._]+", string.Empty);
        }

        /// <summary>
        /// True when another profile (not profileId) already has this title, whatever its case.
        /// </summary>
        public static bool CheckProfileExists(string profileName, string profileId)
        {
            // " Finance " and "finance" count as the same title, but a profile never clashes with
            // its own id.
            return GetComplianceProfilesList().Any(p => p.ProfileId != profileId && string.Equals((p.Title ?? "").Trim(), (profileName ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static ProfileInfoReturn CreateProfile(ProfileInfo profile, string authToken)
        {
            // The audit entry is written only when the request reports no error.
            ProfileInfoReturn ret = SendProfileRequest("POST", ApiMethodForSCM["CreateProfile"], profile, authToken);
            WriteProfileAudit(ret, "Profile \"" + profile.Title + "\" created successfully");
            return ret;
        }

        public static ProfileInfoReturn UpdateProfile(ProfileInfo profile, string authToken)
        {
            ProfileInfoReturn ret = SendProfileRequest("PUT", string.Format(ApiMethodForSCM["UpdateProfile"], profile.ProfileID), profile, authToken);
            WriteProfileAudit(ret, "Profile \"" + profile.Title + "\" updated successfully");
            return ret;
        }

        public static ProfileInfoReturn DeleteProfile(string profileId, string profileName)
        {
            // A delete sends no body and an empty token, so the current user's token is used.
            ProfileInfoReturn ret = SendProfileRequest("DELETE", string.Format(ApiMethodForSCM["DeleteProfile"], profileId), null, "");
            WriteProfileAudit(ret, "Profile \"" + profileName + "\" deleted successfully");
            return ret;
        }

        /// <summary>
        /// Sends a profile (or nothing, for a delete) to the service; a blank token is the current
        /// user's. The id the service answers with is returned, or the error.
        /// </summary>
        private static ProfileInfoReturn SendProfileRequest(string method, string apiMethod, object body, string authToken)
        {
            // ProfileId stays -1 when the call fails, or on a delete whose answer is not a number.
            ProfileInfoReturn ret = new ProfileInfoReturn { ProfileId = -1 };
            string token = string.IsNullOrEmpty(authToken) ? ComplianceInfo.Load().Token : authToken;
            string sUrl = CoreCommon.getAppSettings("ComplianceResultsURL").TrimEnd('/') + apiMethod;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    string result;
                    // A null body is taken as a delete: DeleteContent is used, and method is only
                    // written to the log.
                    if (body == null)
                    {
                        result = CleanResult(DeleteContent(sUrl, token), true);
                    }
                    else
                    {
                        result = SendJson(sUrl, method, body, token);
                    }
                    int id;
                    // A numeric answer is the new or changed id; otherwise, an update keeps the id
                    // of the profile it sent.
                    if (int.TryParse(result, out id))
                    {
                        ret.ProfileId = id;
                    }
                    else if (body is ProfileInfo)
                    {
                        ret.ProfileId = ((ProfileInfo)body).ProfileID;
                    }
                });
            }
            catch (Exception ex)
            {
                ret.ErrorMessage = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: profile " + method + " " + sUrl + ": " + ex.ToString(), SDASwitch);
            }
            return ret;
        }

        private static string SendJson(string sUrl, string method, object body, string token)
        {
            // Unlike ProcessFileSubmissionList, the JSON here is sent as UTF-8, and the answer is
            // unwrapped by CleanResult.
            byte[] databytes = System.Text.Encoding.UTF8.GetBytes(JavaScriptSerializeObject(body));
            System.Net.WebRequest request = GetPIIWebRequest(sUrl, token, System.Net.CredentialCache.DefaultCredentials);
            request.Method = method;
            request.ContentType = "application/json";
            request.ContentLength = databytes.Length;
            using (System.IO.Stream stream = request.GetRequestStream())
            {
                stream.Write(databytes, 0, databytes.Length);
            }
            return CleanResult(request.GetResponse(), true);
        }

        private static void WriteProfileAudit(ProfileInfoReturn ret, string message)
        {
            // Failed operations leave no audit entry.
            if (!string.IsNullOrEmpty(ret.ErrorMessage))
            {
                return;
            }
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                WebDataManager dbMan = CommonC.OpenAdminConnection("Profile");
                try
                {
                    string optionXml = "<UserData><TopInfo><operation>Profile Maintenance</operation></TopInfo></UserData>";
                    // Each audit gets its own new task: the task header is written before the
                    // detail line that refers to its GUID.
                    string taskGuid = Guid.NewGuid().ToString();
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(taskGuid, optionXml, SPAccessC.GetUserName(), "Profile Maintenance");
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskGuid, dbMan, message, false);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: profile audit: " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection("Profile");
                }
            });
        }

        /// <summary>
        /// The matches of the expression in the sample text.
        /// </summary>
        public static List<string> TestRegex(string expression, string sampleText)
        {
            List<string> matches = new List<string>();
            try
            {
                // "\d+" on "a12b3" gives ["12", "3"]; no match gives an empty list.
                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(sampleText, expression))
                {
                    matches.Add(match.Value);
                }
            }
            catch (ArgumentException ex)
            {
                // An invalid pattern returns its parse error as the only list entry, so callers
                // cannot tell it apart from a match by type alone.
                matches.Add(ex.Message);
            }
            return matches;
        }

        /// <summary>
        /// Saves an edited search term and its regular expression to the service.
        /// </summary>
        public static TermRegExReturn UpdateSearchTermRegEx(CPCACommon.SubQuestionDto term, RegexDto regex)
        {
            // The ids are filled in before the calls, so they are returned even when an error is
            // reported.
            TermRegExReturn ret = new TermRegExReturn { RegexId = regex.RegexId, SubQuestionId = term.SubQuestionId };
            string token = GetAuthToken();
            string baseUrl = CoreCommon.getAppSettings("ComplianceResultsURL").TrimEnd('/');
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // The regex is saved before the term; if the regex call throws, the term is
                    // not sent, and if the term call throws, the regex change is already saved.
                    SendJson(baseUrl + string.Format(ApiMethodForSCM["UpdateRegex"], regex.RegexId), "PUT", regex, token);
                    SendJson(baseUrl + string.Format(ApiMethodForSCM["UpdateSearchTerm"], term.SubQuestionId), "PUT", term, token);
                });
            }
            catch (Exception ex)
            {
                ret.ErrorMessage = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "Exception while updating search term '" + term.Title + "'. " + ex.ToString(), SDASwitch);
            }
            if (string.IsNullOrEmpty(ret.ErrorMessage))
            {
                // A new ProfileInfoReturn has no error message, so WriteProfileAudit always writes
                // here.
                WriteProfileAudit(new ProfileInfoReturn(), "Search Term \"" + term.Title + "\" updated successfully");
            }
            return ret;
        }
        /// <summary>
        /// Reads the scan results of every pending submission from the compliance service, stores
        /// them and, once all its files are back, marks the submission received and runs its rule's
        /// actions.
        /// </summary>
        public static void ReviewPiiForResults(String CONNAME, WebDataManager dbman)
        {
            // Each pending submission is handled on its own; an exception is logged, and the loop
            // goes on with the next one.
            foreach (CPCACommon.PendingSubmissions submission in GetPendingSubmissions(CONNAME, dbman))
            {
                try
                {
                    SCMJobResultInfo jobResult = GetSubmissionResults(submission.SubmissionId, submission.UserId);
                    Guid hdrGuid = ParsePIIReturnFile(jobResult);
                    string lastStatus = ParsePiiReturnResult(jobResult, hdrGuid.ToString());
                    // The results are parsed before this check, so partial results are handled on
                    // every pass; the submission is finished only once at least as many files are
                    // processed as were submitted.
                    if (lastStatus == "NoResults" || jobResult.FilesProcessed < submission.TotalDocsSubmitted)
                    {
                        continue;
                    }
                    // The Received status is set before the rule's actions run, and only once the
                    // results are complete.
                    CommonC.UpdatePiiSubStatus("Received", submission.SubmissionId, dbman, CONNAME);
                    if (!string.IsNullOrEmpty(submission.RuleId))
                    {
                        TakeActionsProcess(submission.SubmissionId, "", submission.RuleId);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: ReviewPiiForResults: submission " + submission.SubmissionId + ": " + ex.ToString(), SDASwitch);
                }
            }
        }
        #endregion

    }
}
