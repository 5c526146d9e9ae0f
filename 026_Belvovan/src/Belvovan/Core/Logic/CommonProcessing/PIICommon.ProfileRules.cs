/*
 * Applies a chosen PII compliance rule to the documents returned for one submission, and manages
 * the stored rules. TakeActionsProcess reads the submission's returned items and applies the rule
 * to each one through ApplyPiiRule. It records each action taken and updates the document rows. It
 * then mails the gathered errors for each severity using that level's action details from the
 * rule. The other methods read, add, update, delete and list rule rows for the current farm, store
 * a PII job's JSON result, and replace a list item's file bytes with CryptBytes output. Each
 * method does its work inside RunWithElevatedPrivileges, and most catch and log their errors
 * instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.CommonCore;
using System.Web;
using System.Data.OleDb;
using System.Diagnostics;
using Belvovan.CPCommon;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using Microsoft.SharePoint.Administration;
using static CPCACommon.DataConversion;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        /// <summary>
        /// The return value grows once for each row read and once more for each action-taken row
        /// inserted. For example, three rows with one already acted on and two successful inserts
        /// return 3 + 2 = 5. Errors on single rows are logged and gathered by severity; only a
        /// failure to fetch the items is rethrown.
        /// </summary>
        public static int TakeActionsProcess(string piiGuid, string ruleName, string ruleGuid)
        {
            // Both WebDataManager instances below open the same admin connection string under
            // these two names, and every later call must pass the name matching its instance.
            string connName = "TASKLOG";
            string READER = "Reader";


            int actionCount = 0;
            SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Lib.WebDataManager dbManSP = new Lib.WebDataManager(); // for accessing sharepoint obj using sp context.
                dbManSP.OpenConnection(READER, CommonC.GetConnectionString("xcAdminConnectionString"));

                // dbMan carries all the writes: inserts, status updates, emails and the task
                // record. The reader connection stays occupied by rdr for the whole loop.
                Lib.WebDataManager dbMan = new Lib.WebDataManager();
                dbMan.OpenConnection(connName, CommonC.GetConnectionString("xcAdminConnectionString"));

                
                CPSqlDataReader rdr = null;
                Dictionary<string, object> hshParm = new Dictionary<string, object>();

                string piiID = "";
                string fileid = "";
                string piiretID = "";
                string severityLevel = "";
                bool updates = true;
                // One id per call, shared by ApplyPiiRule, every severity email and the task
                // record written in the finally block.
                Guid _parentGuid = Guid.NewGuid();

                string piiSubStatus;
                string taskMsg = "Action job results";
                string errorMsg = string.Empty;
                string errorID = string.Empty;
                string itemName = "";

                // Caches keyed by the guid strings from the hierarchy, so items in the same site,
                // web or list reuse one opened object. Sites and webs are disposed at the end;
                // lists are not.
                Dictionary<String, IxcCPSite> sites = new Dictionary<String, IxcCPSite>();
                Dictionary<String, IxcCPWeb> webs = new Dictionary<String, IxcCPWeb>();
                Dictionary<String, IxcCPList> lists = new Dictionary<String, IxcCPList>();

                // One error report per severity. Only the values Mild, Moderate and Severe are
                // collected, so an item with any other level logs its error but appears in no
                // email.
                StringBuilder _bldrMildReportErrDtls = new StringBuilder();
                StringBuilder _bldrModerateReportErrDtls = new StringBuilder();
                StringBuilder _bldrSevereReportErrDtls = new StringBuilder();

                // Declared outside the loop, so it keeps its value between rows. It is reassigned
                // only after a successful insert, or when ApplyPiiRule returns no status.
                string piiSubAct = String.Empty;

                //key :- docsubmissionid , value error msg combining all the actions failed.
                Dictionary<string, string>  errorMessages = new Dictionary<string, string>();

                actionCount = 0;
                // @SubGuid selects the returned items that belong to submission piiGuid.
                hshParm.Add("@SubGuid", piiGuid);
                try
                {
                   rdr = dbManSP.GetDatareader(READER, "SQL", "GET_RETURN_ITEMS_FOR_ACTION_REVIEW", hshParm);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Problem reading processed results " + ex.ToString(), SDASwitch);
                    // No site, web or list is cached yet, so only the two connections need
                    // releasing before the error goes to the caller.
                    dbMan.CloseAll();
                    dbManSP.CloseAll();
                    throw;
                }
                // Looked up once for the whole run. If the lookup fails, it returns null after
                // logging, and that null is still passed to ApplyPiiRule for each row. Reading the
                // level details after the loop would then throw into the catch there.
                PIIProfileRules rul = GetSelectedProfileRuleByGuid(ruleGuid) ;

                while (rdr.Read())
                {
                    try
                    {
                        
                        // hshParm is reused for every row, so it is cleared first; otherwise Add
                        // would throw on the keys left by the previous row's insert.
                        hshParm.Clear();
                        // Reset so the previous row's error is not reported again. errorMsg may
                        // then be set by ApplyPiiRule's out parameter or by the per-row catch.
                        severityLevel = errorMsg = string.Empty;
                        updates = true;
                        piiretID = rdr["cpDocPiiReturnId"].ToString();
                        piiID = rdr["cpDocPiiId"].ToString();
                        fileid = rdr["cpDocPiiSubmissionId"].ToString();
                        // A fileid that is not a Guid throws here and lands in the per-row catch.
                        // severityLevel is still empty at this point, so that error goes into no
                        // email.
                        Guid subid = new Guid(fileid);
                        severityLevel = rdr["SeverityLevel"].ToString();

                        string StrActionGuid;
                        // Counted for every row read, including rows skipped below as already
                        // acted on.
                        actionCount++;
                        
                        // A true result means an action was already recorded for this submission
                        // document, so the row only logs a warning.
                        if (!CommonC.checkActionTakenId(fileid))
                        {
                            //Reporting items
                            List<string> itemDetails = GetPIIHierarchyBySubmissionId(subid);
                            // The hierarchy list is read by position. Entries 0 and 1 go straight
                            // to ApplyPiiRule, 2, 3 and 4 are the site, web and list guids, 5 is
                            // parsed as an int, and 7 and 8 give the library id and title.
                            int libUid;
                            // TryParse leaves libUid at 0 when entry 7 is not a number. By
                            // contrast, Int32.Parse on entry 5 throws and sends the row to the
                            // catch.
                            Int32.TryParse(itemDetails[7], out libUid);
                            string libTitle = itemDetails[8];

                            //get optimized objects for taking actions

                            IxcCPSite site;
                            // Reuse depends on the exact string, so the same guid written in a
                            // different case or format opens a second object.
                            if (sites.ContainsKey(itemDetails[2]))
                            {
                                site = sites[itemDetails[2]];
                            }
                            else
                            {
                                site = SPAccessC.GetSite(new Guid(itemDetails[2]));
                                sites.Add(itemDetails[2], site);
                            }
                            
                            IxcCPWeb web;
                            if (webs.ContainsKey(itemDetails[3]))
                            {
                                web = webs[itemDetails[3]];
                            }
                            else
                            {
                                web = site.OpenWeb(new Guid(itemDetails[3]));
                                webs.Add(itemDetails[3], web);
                            }
                            
                            IxcCPList list;
                            if (lists.ContainsKey(itemDetails[4]))
                            {
                                list = lists[itemDetails[4]];
                            }
                            else
                            {
                                list = web.GetListByID(new Guid(itemDetails[4]));
                                lists.Add(itemDetails[4], list);
                            }

                            // The open dbMan and connName are passed in so the rule's work shares
                            // this run's write connection. itemName comes back as an out value and
                            // later fills @ActionStatus.
                            piiSubStatus = ApplyPiiRule(subid, rul, severityLevel, _parentGuid.ToString(), dbMan, connName, site, web, list, Int32.Parse(itemDetails[5]), libUid, libTitle, itemDetails[1], itemDetails[0],ref errorMessages, out itemName, out errorMsg);
                            
                            // A null or empty status skips the insert, and the severity level is
                            // stored as the document status instead.
                            if (!string.IsNullOrEmpty(piiSubStatus))
                            {
                                // Each action-taken row gets a new id.
                                StrActionGuid = Guid.NewGuid().ToString();
                                #region create pii actions taken
                                try
                                {
                                    hshParm.Add("@cpPiiActionsTakenId", StrActionGuid);
                                    hshParm.Add("@cpPiiSubmissionId", piiGuid);
                                    hshParm.Add("@cpDocPiiSubmissionId", fileid);
                                    hshParm.Add("@SeverityLevel", severityLevel);
                                    hshParm.Add("@ActionTaken", piiSubStatus);
                                    hshParm.Add("@cpPiiRuleId", ruleGuid);
                                    hshParm.Add("@cpDocPiiId", piiID);
                                    hshParm.Add("@ActionStatus", itemName);
                                    
                                    // actionCount is raised and piiSubAct is set only when this
                                    // insert succeeds. On failure, updates turns false and
                                    // piiSubAct keeps the previous row's value, or its initial
                                    // empty string.
                                    dbMan.ExecuteSQL(connName, "SQL", "INSERT_PII_ACTIONS_TAKEN", hshParm);
                                    actionCount++;
                                    piiSubAct = piiSubStatus;
                                }
                                catch (Exception ex)
                                {
                                    errorID = ex.Message;
                                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpPiiActionsTaken failed -" + ex.ToString(), SDASwitch);
                                    updates = false;
                                }
                                #endregion

                            }
                            else
                            {
                                // With no action taken, the severity level itself becomes the
                                // status written to the three document tables below.
                                piiSubAct = severityLevel;
                            }

                            // These three updates run whether or not the insert succeeded, all
                            // with piiSubAct. An exception from any of them goes to the per-row
                            // catch.
                            CommonC.UpdatePIISubDoc(piiSubAct, fileid, dbMan, connName);
                            CommonC.UpdatePIIDocReturn(piiSubAct, taskMsg, ruleGuid, piiretID, dbMan, connName);

                            CommonC.UpdatePIIDoc(piiSubAct, piiID, dbMan, connName);
                            if (updates)
                            {
                                try
                                {
                                    hshParm.Add("@newStatus", "Results returned");
                                }
                                catch (Exception ex)
                                {
                                    errorID = ex.Message;
                                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": update to cpDocPiiSubmission failed -" + ex.ToString(), SDASwitch);
                                }
                            }
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, DateTime.Now.ToString() + ": Attempt to take action on item already acted upon was prevented. ", SDASwitch);
                        }
                    }
                    catch (Exception ex)
                    {
                        // piiID, piiretID and fileid are not reset per row, so a failure before
                        // they are read reports the previous row's ids.
                        errorMsg = "An error occurred when applying action to the item with id : " + piiID + " . Error - " + ex.Message;
                        LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Error occurred when applying action to the item  - cpPiiReturnId " + piiretID + " docId " + piiID + " docSubId " + fileid + " Error : "+ ex.ToString(), SDASwitch);
                    }

                    // Errors arrive here both from the catch above and from ApplyPiiRule's out
                    // errorMsg. Each entry is followed by a blank line to separate it in the email
                    // body.
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        if (severityLevel == "Mild")
                        {
                            _bldrMildReportErrDtls.AppendLine(errorMsg);
                            _bldrMildReportErrDtls.AppendLine();
                        }
                        else if (severityLevel == "Moderate")
                        {
                            _bldrModerateReportErrDtls.AppendLine(errorMsg);
                            _bldrModerateReportErrDtls.AppendLine();
                        }
                        else if (severityLevel == "Severe")
                        {
                            _bldrSevereReportErrDtls.AppendLine(errorMsg);
                            _bldrSevereReportErrDtls.AppendLine();
                        }
                    }
                }

                try
                {
                    string emailSubject = xcAdminResources.ComplianceAlertEmailSubject;
                    // An email is sent only for a severity with at least one error. It passes that
                    // level's action details from the rule and adds the level name to the resource
                    // subject.
                    if (_bldrMildReportErrDtls != null && _bldrMildReportErrDtls.Length > 0)
                    {
                        SendEmailBySeverityLevel(rul.MildLevelActionDetails, _bldrMildReportErrDtls.ToString(), emailSubject + " - Mild", _parentGuid.ToString(), dbMan, connName);
                    }
                    if (_bldrModerateReportErrDtls != null && _bldrModerateReportErrDtls.Length > 0)
                    {
                        SendEmailBySeverityLevel(rul.ModerateLevelActionDetails, _bldrModerateReportErrDtls.ToString(), emailSubject + " - Moderate", _parentGuid.ToString(), dbMan, connName);
                    }
                    if (_bldrSevereReportErrDtls != null && _bldrSevereReportErrDtls.Length > 0)
                    {
                        SendEmailBySeverityLevel(rul.SevereLevelActionDetails, _bldrSevereReportErrDtls.ToString(), emailSubject + " - Severe", _parentGuid.ToString(), dbMan, connName);
                    }

                    // Reached only if every email call above returned without throwing; otherwise
                    // the catch logs the error and the submission is not marked as having its
                    // rules applied.
                    CommonC.UpdatePiiSubRuleAndStatus("Rules Applied", piiGuid, ruleGuid, dbMan, connName);
                }
                catch (Exception ex)
                {
                    errorID = ex.Message;
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": loop ended early - " + ex.ToString(), SDASwitch);

                }
                finally
                {
                    // write a log for each total task for each local server
                    string taskXmlData = "<UserData><TopInfo><operation>Take Compliance Action</operation></TopInfo></UserData>";
                    // Written even when the emails or the status update failed, under the same
                    // _parentGuid used for the actions.
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(_parentGuid.ToString(), taskXmlData, SPAccessC.GetUserName(), dbMan, "PIITakeAction");

                    // dbMan is closed first, then rdr, then the reader's own connection in
                    // dbManSP. The cached sites and webs are disposed after that.
                    dbMan.CloseAll();
                    rdr.Close();
                    dbManSP.CloseAll();

                    foreach (var site in sites)
                    {
                        site.Value.Dispose();
                    }
                    foreach (var web in webs)
                    {
                        web.Value.Dispose();
                    }
                }
            });
            return actionCount;
        }
        /// <summary>
        /// Looks up a rule by name within the current farm. Any error, including a failed
        /// connection open, is logged and gives null, and the finally block closes the connection.
        /// </summary>
        public static PIIProfileRules GetSelectedProfileRules(string ruleName)
        {
            string dbConn = "PII";
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            PIIProfileRules result = null;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@RuleName", ruleName);
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    result = CommonC.GetSelectedProfileRules(hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting rule '" + ruleName + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return result;
        }
        /// <summary>
        /// The same lookup keyed by rule guid. The guid string is passed as it is, unlike in
        /// GetProfileRuleById, which parses it first.
        /// </summary>
        public static PIIProfileRules GetSelectedProfileRuleByGuid(string ruleGuid)
        {
            string dbConn = "PII";
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            PIIProfileRules result = null;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@RuleGuid", ruleGuid);
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    result = CommonC.GetSelectedProfileRulesByGuid(hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting rule '" + ruleGuid + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns a string result for the rule id, not a rule object. A cpPiiRuleId that is not a
        /// valid Guid throws in the Guid constructor, is logged, and gives null.
        /// </summary>
        public static string GetProfileRuleById(string cpPiiRuleId)
        {
            string dbConn = "PII";
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            string result = null;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@cpPiiRuleId", new Guid(cpPiiRuleId));
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    result = CommonC.GetProfileRuleById(hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting rule '" + cpPiiRuleId + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return result;
        }

        public static PIIProfileRules GetProfileRuleDetailsById(string cpPiiRuleId)
        {
            string dbConn = "PII";
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            PIIProfileRules result = null;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@RuleId", new Guid(cpPiiRuleId));
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    result = CommonC.GetProfileRuleDetailsById( hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting rule '" + cpPiiRuleId + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return result;
        }

        /// <summary>
        /// Deletes by rule name within the farm. Errors are logged, not thrown, to the caller.
        /// </summary>
        public static void DeletePiiRuleProfile(string ruleName, string taskId)
        {
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string dbConn = "PII";
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@RuleName", ruleName);
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    CommonC.DeletePiiRuleProfile(hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while deleting rule '" + ruleName + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    // This is in the finally block, so the 'was deleted' detail is written whether
                    // or not the delete succeeded.
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII rule " + ruleName + " was deleted.", false);
                    dbMan.CloseConnection(dbConn);
                }
            });
        }

        /// <summary>
        /// Reads the current rule first to keep its CreatedBy, then runs UpdatePiiRuleProfile on
        /// the rule name. It then inserts a new rule row with the new level details through
        /// AddNewComplianceProfileRule. The result is that new rule's id, or a string starting with
        /// 'Error : '.
        /// </summary>
        public static string UpdateComplianceProfilRule(string ruleName, string mildLevelActionDetails, string moderateLevelActionDetails, string severeLevelActionDetails, string taskId)
        {
            // Runs in its own elevated block and connection before this method opens one. A null
            // result makes rule.CreatedBy throw inside the try below, after UpdatePiiRuleProfile
            // has already run, and the method returns the error text.
            PIIProfileRules rule = GetSelectedProfileRules(ruleName);
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            string result = String.Empty;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string dbConn = "PII"; 
                try
                {
                    dbConn = "PII";
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();

                    hshParm.Add("@RuleName", ruleName);
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    CommonC.UpdatePiiRuleProfile(hshParm, dbMan, dbConn);

                    // AddNewComplianceProfileRule opens its own connection, catches its own errors
                    // and writes its own 'was added' detail. A failed insert therefore comes back
                    // here as its 'Error : ' string without reaching this catch.
                    result = AddNewComplianceProfileRule(ruleName, mildLevelActionDetails, moderateLevelActionDetails, severeLevelActionDetails, taskId, rule.CreatedBy);
                }
                catch (Exception ex)
                {
                    result = "Error : " + ex.Message;
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while updating rule '" + ruleName + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    // This is in the finally block, so the 'was updated' detail is logged even
                    // when the update or the insert failed.
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII rule " + ruleName + " was updated.", false);
                    dbMan.CloseConnection(dbConn);
                }
            });
            return result;
        }

        public static string AddNewComplianceProfileRule(string ruleName, string mildLevelActionDetails, string moderateLevelActionDetails, string severeLevelActionDetails, string taskId, int? creator = null)
        {
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            Dictionary<string, object> hshParm = new Dictionary<string, object>();

            // The caller's name is read before the elevated block. A null or empty name gives user
            // id 0, and only a non-empty name goes to GetUserId.
            string userName = SPAccessC.GetUserName();
            string ruleId = string.Empty;
            int userid = string.IsNullOrEmpty(userName) ? 0 : CommonC.GetUserId(userName);
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string dbConn = "PII";
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

                    // Generated before the insert, so on failure the error text overwrites the id
                    // and the id is not returned.
                    ruleId = Guid.NewGuid().ToString();
                    hshParm.Add("@cpPiiRuleId", ruleId);
                    hshParm.Add("@RuleName", ruleName);
                    // New rules are always stored as Active with an empty severity level; the
                    // behaviour for each level is carried by the three action-detail strings.
                    hshParm.Add("@SeverityLevel", string.Empty);
                    hshParm.Add("@Status", "Active");
                    hshParm.Add("@UserCreatedBy", creator.HasValue ? creator.Value : userid);
                    hshParm.Add("@UpdateDtTime", DateTime.Now);
                    hshParm.Add("@CurrentUser", userid);
                    hshParm.Add("@MildLevelActionDetails", mildLevelActionDetails);
                    hshParm.Add("@ModerateLevelActionDetails", moderateLevelActionDetails);
                    hshParm.Add("@SevereLevelActionDetails", severeLevelActionDetails);
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());

                    CommonC.AddNewComplianceProfileRule(hshParm, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    ruleId = "Error : " + ex.Message;
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while adding rule '" + ruleName + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII rule " + ruleName + " was added.", false);
                    dbMan.CloseConnection(dbConn);
                }
            });
            return ruleId;
        }

        /// <summary>
        /// Maps each rule guid to its rule name for the current farm. A duplicate id makes Add
        /// throw, and the catch keeps the rules read so far; an earlier error leaves the dictionary
        /// empty.
        /// </summary>
        public static Dictionary<string, string> GetAllPiiRuleProfiles()
        {
            Dictionary<string, string> rules = new Dictionary<string, string>();
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string dbConn = "PII";
                try
                {
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    hshParm.Add("@FarmId", SPAccessC.GetFarmId());
                    CPSqlDataReader result = CommonC.GetAllPiiRuleProfiles(hshParm, dbMan, dbConn);

                    while (result.Read())
                    {
                        rules.Add(result["cpPiiRuleId"].ToString(),result["RuleName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting all rules. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return rules;
        }

        /// <summary>
        /// Stores a finished job's JSON results, processed file count and execution time, and
        /// returns the id of the new return row. It returns Guid.Empty if the insert throws.
        /// </summary>
        public static Guid ParsePIIReturnFile(SCMJobResultInfo jri)
        {
            Lib.WebDataManager dbMan = new Lib.WebDataManager();
            Guid returnId = Guid.Empty;

            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string dbConn = "PII";
                // Opened outside the try, so a failure to open the connection is not caught or
                // logged by this method.
                dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

                try
                {

                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: Reading json result Jobid " + jri.JobID + " FilesUploaded " + jri.FilesUploaded, SDASwitch);

                    returnId = CommonC.InsertPiiFileReturn(jri.JobID, jri.JsonResults, jri.FilesProcessed, jri.ExecutionTime, dbMan, dbConn);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception whilereading json. jhjhjhjh " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return returnId;
        }

        /// <summary>
        /// Replaces the stored bytes of one list item's file with CryptBytes output, using the
        /// ENCRYPTIONPASSPHRASE app setting. ItemNo is converted before elevation: a non-numeric
        /// string throws there, and a null string becomes item 0.
        /// </summary>
        public static void SwapEncryptedForDecrypted(string siteguid, string webguid, string listguid,  string ItemNo)
        {
            int itemno = Convert.ToInt32(ItemNo);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "PIIOperation: in SwapEncryptedForDecrypted... start " + ItemNo, SDASwitch);

            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Failures while opening the site, web or list, or while fetching the item, happen
                // outside the try and are not caught here. Only read, decrypt and save errors are
                // logged.
                using (IxcCPSite site = SPAccessCore.CoreSPCompatible.GetSite(new Guid(siteguid)))
                {
                    using (IxcCPWeb web = site.OpenWeb(new Guid(webguid)))
                    {
                        IxcCPList list = web.GetListByID(new Guid(listguid));
                        IxcCPListItem itm = list.GetItemById(itemno);
                        try
                        {
                            // Enabled before the file is read and saved, and not reset afterwards.
                            web.AllowUnsafeUpdates = true;
                            IxcCPFile file = itm.File;
                            Byte[] fileBytes = file.OpenBinary();
                            // An empty file is left untouched, so CryptBytes never receives zero
                            // bytes.
                            if (fileBytes.Length != 0)
                            {
                                byte[] decryptedData = CryptBytes(CoreCommon.getAppSettings("ENCRYPTIONPASSPHRASE"), fileBytes, false);
                                // Only the save runs inside DisabledItemEventsScope; the read and
                                // the CryptBytes call happen before it is entered.
                                using (new DisabledItemEventsScope())
                                {
                                    file.SaveBinary(decryptedData);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: problem Decrypting ListItem " + list.Title + ", " + ItemNo + " " + ex.Message, SDASwitch);
                        }
                        web.Dispose();
                    }
                    site.Dispose();
                }
            });
        }

    }
}
