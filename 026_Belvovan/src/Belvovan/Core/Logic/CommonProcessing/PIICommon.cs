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


namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        #region Constants
        public const int DefaultMildWeight = 11;
        public const int DefaultModerateWeight = 51;
        public const int DefaultSevereWeight = 100;
        public const int ValidThresholdMin = 1;
        public const int ValidThresholdMax = 2147483647;
        #endregion

        public static System.Diagnostics.TraceSwitch SDASwitch = new System.Diagnostics.TraceSwitch("SDASwitch", "Sensitive Data Analysis switch");

        /// <summary>
        /// The configured limit is capped at 20000. Values below that, including zero or negative
        /// ones, are returned as they are.
        /// </summary>
        public static int GetComplianceUploadLimit()
        {
            int complianceUploadLimit = 20000;
            string limit = CoreCommon.getAppSettings("ComplianceLimit");
            if (string.IsNullOrEmpty(limit) == false)
            {
                complianceUploadLimit = CoreCommon.xc2Int(limit);
                if (complianceUploadLimit > 20000)//limit of 20 thousand is the upper limit
                {
                    complianceUploadLimit = 20000;
                }
            }
            return complianceUploadLimit;
        }

        /// <summary>
        /// Returns the limit stored for this farm, which is kept encrypted. If several rows come
        /// back, the last one wins. No row, an empty value or a read error all give 0.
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
            if (string.IsNullOrEmpty(limit) == false)
            {
                string decryptedResult = "";
                // Decryption runs only after the connection is closed, and only when a value was
                // read.
                ActDirGroupUserSupport.Decrypt(limit, ref decryptedResult);
                result = CoreCommon.xc2Int(decryptedResult);
            }
            return result;
            
        }

        /// <summary>
        /// The count is encrypted before the elevated block runs, so only the encrypted text is
        /// stored. Returns true only if the update statement returned without throwing.
        /// </summary>
        public static bool UpdateComplianceUploadLimit(int uploadcount)
        {
            bool ok = false;
            string encryptedlimit = null;
            ActDirGroupUserSupport.Encrypt(uploadcount.ToString(),ref encryptedlimit);
            WebDataManager dbMan = new WebDataManager();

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
        /// The flag picks which of the two fixed group names is checked. Any exception is logged
        /// and makes the result false.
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
                          string complianceAdminsGroupName = checkForQuarantine == false ? "ControlPoint Compliance Administrators" : "ControlPoint Quarantine Administrators";

                          usersInGroup = centralAdminWeb.GetGroupByName(complianceAdminsGroupName).Users;

                          //Check if within complinace group
                          if (usersInGroup != null)
                          {
                              // Both names have their claims prefix removed before comparing, so
                              // claims-encoded and plain logins match.
                              string deClaimedUserName = CoreSPCompatible.DeClaimName(userAccount);
                              try
                              {
                                  foreach (IxcCPUser user in usersInGroup)
                                  {
                                      string declaimedUserAccount = CoreSPCompatible.DeClaimName(centralAdminWeb, user);
                                      // For a domain group member, the user is looked up in that
                                      // directory group. Other members are compared by name,
                                      // ignoring case and surrounding spaces.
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
                                          if (deClaimedUserName.ToLower().Trim() == declaimedUserAccount.ToLower().Trim())
                                          {
                                              bfound = true;
                                          }
                                      }
                                      // Stops at the first match; later members are never checked.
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
       /// Returns the next scan date as text, or the none-scheduled label when the value is empty.
       /// If the query returns no rows, reading row 0 throws, and an empty string is returned.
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


        /// <summary>
        /// Fills in simulated review results for every item waiting for review, so policy actions
        /// can be tried without a real scanner. Each item gets a result row, and each submission is
        /// then marked as received.
        /// </summary>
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
            // The override applies only if it exactly matches one of the five known labels; any
            // other value is ignored. It replaces the label but never the numeric result.
            string testOverride = CoreCommon.getAppSettings("PIIResultsTestOverride");
            if (!Possiblevalues.Contains(testOverride)) { testOverride = string.Empty; }

            // This default is overwritten for every row, so it only matters when there are no
            // rows.
            string lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Passed";

            string cpPiiSubmissionIdtemp = "";

            WebDataManager dbmanAdmin = new WebDataManager();
            // Results are written through a separate admin connection, while the caller's
            // connection is used only to read the items.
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
                    // Any row that hits none of the positions below gets value 0 and the Severe
                    // label.
                    result_value = 0; //only reset for each submission item
                    lastStat = !string.IsNullOrEmpty(testOverride) ? testOverride : "Severe";
                    cpDocPiiId = dr["cpDocPiiId"].ToString();
                    cpDocPiiSubmissionId = dr["cpDocPiiSubmissionId"].ToString();
                    cpPiiSubmissionIdtemp = dr["cpPiiSubmissionId"].ToString();

                    if (!uniquePiiSubmissionids.Contains(cpPiiSubmissionIdtemp)) { uniquePiiSubmissionids.Add(cpPiiSubmissionIdtemp); }

                    filename = dr["FileName"].ToString();

                    cpPiiRuleId = dr["cpPiiRuleId"].ToString();
                    lSubmissionType = dr["SubmissionType"].ToString();

                    i = i + 1;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "in loop Reviewing Submissions " + i.ToString(), SDASwitch);
                    // The position counter runs in a cycle of 11, using the mild weight constant
                    // as the cycle length. For rows 1 to 11 the values are 10, 0, 0, 0, 20, 20, 0,
                    // 0, 0, 2 and 50. The counter then restarts at 0.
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
                    // Every simulated result is written with an empty GUID.
                    CommonC.InsertCpDocPiiReturn(cpDocPiiId, cpDocPiiSubmissionId, filename, reason, result_value, lastStat, gid.ToString(), dbmanAdmin, "MARS");


                    // Actions run per item only when the item has a rule and a Severe, Moderate or
                    // Mild label, so Passed and Undetectable never trigger them.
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
                    // This runs after the loop with @newStatus as its only parameter, so it is not
                    // tied to any single item.
                    hshParm.Add("@newStatus", "Results returned");
                    dbmanAdmin.ExecuteSQL("MARS", "SQL", "Update_PIISubDoc_PlaceHolder", hshParm);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": update to cpDocPiiSubmission failed -" + ex.ToString(), SDASwitch);

                }
                // The status, rule id and submission type used below all come from the last row
                // read, not from each submission.
                string lStat = lastStat;

                foreach (string sCpPiiSubmissionId in uniquePiiSubmissionids)
                {
                    // Each distinct submission is marked once, after all of its items have a
                    // result.
                    CommonC.UpdatePiiSubStatus(status, sCpPiiSubmissionId, dbmanAdmin, "MARS"); //only update entire submission when we have the full result set
                    // For single-type submissions, actions may run a second time at the submission
                    // level, in addition to the per-item calls above.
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
                // The admin connection is closed before the reader that came from the caller's
                // connection.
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
            // Loads all visible jobs, then filters them in memory.
            DataTable dt = GetScanProgress("", nds);
            DateTime startDate = Convert.ToDateTime((filters["StartDate"]));
            DateTime endDate = Convert.ToDateTime(filters["EndDate"]);
            // Status values are separated by ';'. Including the ALL label lets every status
            // through.
            List<string> status = filters["Status"].ToString().Split(';').ToList();
            // Both date bounds are inclusive and are compared against the job's inserted time.
            IEnumerable<DataRow> expr = from row in dt.Rows.OfType<DataRow>()
                                        where (DateTime)row["inserted"] >= startDate
                                        where (DateTime)row["inserted"] <= endDate
                                        where (status.Contains(row["JobComplete"].ToString()) || status.Contains(Belvovan.CommonCore.xcAdminResources.ALL))
                                        select row;
            DataTable filteredTable = dt.Clone();
            expr.ToList().ForEach(r => filteredTable.ImportRow(r));
            return filteredTable;
        }

        /// <summary>
        /// Checks each list node against this submission. The count from the last row of the last
        /// node that returned rows is what decides the result, so earlier nodes do not add to it.
        /// Any nonzero count means scanned.
        /// </summary>
        public static bool IsListItemScanned(List<PTTreeNode> nds, string cpPiiSubmissionId, WebDataManager dbManPII, string CONNAME)
        {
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
                        hshParm.Add("@cpPiiSubmissionId", new Guid(cpPiiSubmissionId));
                        hshParm.Add("@FarmGuid", arrNode.FARMGUID);
                        hshParm.Add("@WapGuid", arrNode.WAPGUID);
                        hshParm.Add("@SiteGuid", arrNode.SITEGUID);
                        hshParm.Add("@WebGuid", arrNode.WEBGUID);
                        hshParm.Add("@ListGuid", arrNode.guid);
                        // Item numbers from all folders are sent as one comma-separated string. A
                        // node without folders sends "0".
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
                        // A connection is opened and closed for each node, and the caller's
                        // connection is left closed afterwards.
                        CommonC.OpenAdminConnection(CONNAME, dbManPII);
                        resultQuery = dbManPII.GetDatareader(CONNAME, "SQL", "GET_PII_FilterJobsWithListItem", hshParm);
                        while (resultQuery.Read())
                        {
                            numberOfScannedDocs = Convert.ToInt32(resultQuery["Records"]);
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


                    dtFiltered = dt.Clone();

                    foreach (DataRow row in dt.Rows)
                    {
                        if (IsJobScopeInFormScopeNoms(row["JobScope"].ToString(), nds))
                        {
                            // Only the first node's type is checked. When it is a list item, jobs
                            // that did not scan those items are skipped.
                            if (nds[0].type == "LISTITEM")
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

                            string progressMessage = GetProgressMessage(reviewed, submitted, intercepted, uploaded, interceptedExt, taskStatus, actionsTakenCount);

                            row["JobComplete"] = progressMessage;
                            string progressStatus = reviewed + " out of " + submitted;
                            row["Progress"] = progressStatus;
                            row["DetailedReportUrl"] = Belvovan.CommonCore.xcAdminResources.NOTAVAIL;
                            row["NavigationURL"] = Belvovan.CommonCore.xcAdminResources.NOTAVAIL;

                            // The detailed report link appears only when something has been
                            // reviewed. The summary link appears only when something was uploaded.
                            // Otherwise both show the not-available text.
                            if (Convert.ToInt32(reviewed) > 0)
                            {
                                row["DetailedReportUrl"] = string.Format("cpDetailedClassificationAnalysis.aspx?SUBMISSIONID={0}", row["cpPiiSubmissionId"].ToString());
                            }
                            if (Convert.ToInt32(uploaded) > 0)
                            {
                                row["NavigationURL"] = string.Format(
                                 "cpComplianceSummary.aspx?REPORT=ComplianceSummary&SessionId={0}&LISTING=true&SubmissionName={1}&cpPiiSubmissionId={2}&inserted={3}",
                                 sessionID, row["submissionName"].ToString(), row["cpPiiSubmissionId"].ToString(), row["inserted"].ToString());
                            }

                            // Values are copied into the clone, which has the same columns as the
                            // source, so the copy lines up by position.
                            newrow.ItemArray = row.ItemArray;
                            dtFiltered.Rows.Add(newrow);
                            if (dtFiltered.Rows.Count >= maxRowsToReturn) { break; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On error the caller still gets whatever rows were added before the failure.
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
        /// Returns the per-file analysis for one submission, or null on error.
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
                            // Attachment value 2 swaps the file name for the title, and only when
                            // a title is present.
                            if (attachment == 2) //Attachment Constant - 1 is not attachment or is library.
                            {
                                row["Filename"] = row["Title"];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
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
        /// Returns the first matching id, or an empty string when there is no match or an error.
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
        /// Uses the caller's open connection and leaves it open. Any count above zero means the
        /// name is already used.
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
        /// Any count above zero means the id exists. An error returns false.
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
        /// Turns the raw counters into one status label. Any counter that does not parse becomes
        /// -1. A -1 in status, actions, reviewed, submitted or intercepted returns the incomplete
        /// label at once; uploaded and interceptedExt are not part of that early check.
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

            if (task_status == -1 || i_actionsTaken == -1 || i_reviewed == -1 || i_submitted == -1 || i_intercepted == -1)
            {
                return result;
            }

            // External intercepts are taken off the submitted total before any comparison. For
            // example, 10 submitted with 2 intercepted externally counts as 8.
            i_submitted = i_submitted - i_interceptedExt;
            // A status of 0 means the job is still crawling, whatever the counters say. Negative
            // statuses other than -1 keep the incomplete label.
            if (task_status == 0)
            {
                result = Belvovan.CommonCore.xcAdminResources.StatusCrawling;
            }
            else if (task_status > 0)
            {
                // Once any action is recorded, the actions-taken label wins over every counter
                // comparison.
                if (i_actionsTaken == 0)
                {
                    if (i_submitted == 0)
                    {
                        result = Belvovan.CommonCore.xcAdminResources.StatusNoFilesSubmitted;
                    }
                    else if (i_submitted == i_intercepted)
                    {
                        result = "* " + Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete; // FixedS-30965. Appended '*' to differentiate cases with no files slected for analysis.
                    }
                    else if (uploaded_files > 0)
                    {
                        // More uploaded than reviewed means results are still coming back. For
                        // example, 5 uploaded and 3 reviewed reads as scanning.
                        if (uploaded_files > i_reviewed)
                        {
                            result = Belvovan.CommonCore.xcAdminResources.StatusScanning;
                        }
                        else if (i_submitted >= uploaded_files) //Some files have all had metadata 'rolled back' if a duplicate title/filename presently exists and then there has been an analysis rule applied resulting in i_submitted < i_intercepted
                        {
                            result = Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete;
                            // The 'Ɨ' label needs some interceptions and enough non-intercepted
                            // files to cover all uploads. For example, 10 submitted, 2 intercepted
                            // and 8 uploaded qualifies; 9 uploaded does not.
                            if (i_intercepted > 0 && (i_submitted - i_intercepted) >= uploaded_files)
                            {
                                result = "Ɨ " + Belvovan.CommonCore.xcAdminResources.StatusAnalysisComplete; // FixedS-30965. Appended 'Ɨ' to differentiate cases with that analysis completed with files intercepted. 
                            }
                        }
                    }
                    else
                    {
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
        /// Returns false when a matching row already exists. An error returns true.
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

        public static void GetHttpResults(string httpResult, string status, string reason)
        {
            //HTTP/1.1 200 OK
            if (!httpResult.Contains(Belvovan.CommonCore.xcAdminResources.PII_200OK) && httpResult.ToLower().Contains(Belvovan.CommonCore.xcAdminResources.OK.ToLower()))
            {
                status = "Content Submission failed";
                reason = httpResult;
            }
        }

        /// <summary>
        /// Updates the existing record only when one already exists; otherwise nothing is written.
        /// A newly generated id is returned either way.
        /// </summary>
        public static string UpdatePiiDoc(Dictionary<String, Object> hshParm, WebDataManager dbManPII)
        {

            //generate record for this submitted doc
            Guid gid = new Guid();
            gid = System.Guid.NewGuid();
            string sgid = gid.ToString();
            try
            {
                // The check always uses the "PII" connection name, so the caller must have opened
                // it under that name.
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

    }
}
