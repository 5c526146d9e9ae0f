/*
 * Stores governance policies, their rules and their scoped instances in a database, and stages
 * rule edits in a per-session cache first. CheckPolicyRule, GetPolicyRule and DeletePolicyRule
 * work on a rule dictionary and a pending-delete list that are cached under keys built from the
 * policy id and the session id. SaveGovernancePolicy later writes the header, flushes both in one
 * transaction, sets a status and clears the cache. The scope methods create or update instances
 * and recompute status, SchedulePolicyInstance turns stored rules into scheduled jobs, and the
 * conversion methods rewrite older contract XML. The other methods load records for the
 * administration screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Datalayer;
using Belvovan.Lib;
using quaveRex.Logic.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.SPAccessCore;

using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations.Support
{

    /// <summary>
    /// All members are static, so the class holds no instance state; whatever lasts between calls
    /// lives in the cache and the database.
    /// </summary>
    public class GovernancePolicy
    {
        /// <summary>
        /// Connection name passed to most database calls here. ConvertGovernancePolicy,
        /// UpdateGovernancePolicyType and UpdateDynamicDataContract use "xcAdmin" instead.
        /// </summary>
        private static string connName = "DBCONN";

        #region Cache related methods

        /// <summary>
        /// Remove temp items from cache
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="policyId"></param>
        public static void ClearCache(string sessionId, string policyId)
        {
            // A non-numeric policyId leaves numPolicyId at 0, so the keys are built for policy 0.
            // Both the staged rule dictionary and the pending-delete list for this session are
            // fetched with the flag set to true, whereas the reads elsewhere pass false.
            int numPolicyId = 0;
            int.TryParse(policyId, out numPolicyId);
            xcCache.getStoredCacheObject(GetCacheKey(numPolicyId, sessionId), true);
            xcCache.getStoredCacheObject(GetDeletesCacheKey(numPolicyId, sessionId), true);

            // Rules staged for a policy that has not been saved yet live under "-1", the id
            // SaveGovernancePolicy uses for new policies, so those entries are cleared too. The
            // nested call receives "-1" and stops there. For example, ClearCache("s", "12")
            // targets "Policy12s", "Policy12sdelete", "Policy-1s" and "Policy-1sdelete".
            if (policyId != "-1")
            {
                ClearCache(sessionId, "-1");
            }
        }

        /// <summary>
        /// Decides where an edited rule goes and reports the outcome as a list. An applied edit
        /// gives [job name, id, "updated"] or [job name, id, "inserted"], and ["toUpdate"] means
        /// the job name is already used by another rule, which includes any name match for id "-1".
        /// Rules already in the database are written straight to it. Rules known only to the cache
        /// are changed in the cached dictionary and reach the database on the next
        /// SaveGovernancePolicy. The result is null when the direct database write fails.
        /// </summary>
        public static List<string> CheckPolicyRule(int policyId, xcJobDataContract contract, string sessionId, string contractId)
        {
            List<string> policyData = null;
            string key;

            // Both lookups match by job name, not by id, so a rule renamed to a name another rule
            // already uses is found under that other rule's key. The cache may return null, while
            // the database read returns an empty dictionary when the policy has no rules and
            // rethrows on failure.
            Dictionary<string, xcJobDataContract> policyRules = GetCachedPolicyRules(policyId, sessionId, out key);
            KeyValuePair<string, xcJobDataContract> cachedContract = SearchRuleByJobName(policyRules, contract.sJobName);

            Dictionary<string, xcJobDataContract> databasePolicyRules = GetPolicyRulesFromDatabase(policyId.ToString());

            KeyValuePair<string, xcJobDataContract> dbContract = SearchRuleByJobName(databasePolicyRules, contract.sJobName);

            // If there is no policy rule, policyRules will be NULL, but it will be used anyway. Therefore we initiate an empty dictionary. 
            if (policyRules == null && !databasePolicyRules.ContainsKey(contractId) && dbContract.Key == null)
            {
                // The empty dictionary is created only when the database branch below will not be
                // taken. That branch never dereferences policyRules, so a null cache result is not
                // touched there. The new dictionary is cached for three times the value
                // CacheReportFor returns, the same lifetime DeletePolicyRule gives the
                // pending-delete list.
                int cacheTime = galsaRio.Logic.CoreCommon.CacheReportFor() * 3;
                policyRules = new Dictionary<string, xcJobDataContract>();
                xcCache.StoreCacheObject(policyRules, key, cacheTime);
            }

            // Example with database rules {"5": "A", "7": "B"}. Editing rule 5 under name "A"
            // matches key 5 and updates it in place. Renaming it to "C" finds no name match and,
            // when the cache has none either, updates row 5. Renaming it to "B" matches key 7 and
            // yields ["toUpdate"].
            if (databasePolicyRules.ContainsKey(contractId) || dbContract.Key != null)
            {
                if (contractId.Equals("-1"))
                {
                    policyData = new List<string>() { "toUpdate" };
                }
                else if (dbContract.Key != null && dbContract.Key.Equals(contractId))  //two job names in db, job name changed, one of them is contractId
                {
                    UpdatePolicyRuleInDatabase(policyId, contract, dbContract.Key, ref policyData);
                }
                else if (dbContract.Key == null && cachedContract.Key == null)  // job name changed, dbContract doesn't have this job name
                {
                    UpdatePolicyRuleInDatabase(policyId, contract, contractId, ref policyData);
                }
                else
                {
                    // Reached when the name belongs to another database rule, or when the id
                    // exists in the database but the new name is already taken by a cached rule.
                    policyData = new List<string>() { "toUpdate" };
                }
            }
            else if (policyRules.ContainsKey(contractId) || cachedContract.Key != null)
            {
                if (contractId.Equals("-1"))
                {
                    policyData = new List<string>() { "toUpdate" };
                }
                else if (cachedContract.Key != null && cachedContract.Key.Equals(contractId))  //two job names in cache, job name changed, one of them is contractId
                {
                    // The cached rule with this name is the rule being edited, so its entry is
                    // replaced by the new contract object.
                    policyRules[cachedContract.Key] = contract;
                    policyData = new List<string>() { contract.sJobName, cachedContract.Key, "updated" };
                }
                else if (cachedContract.Key == null)  // job name changed, cached rules don't have this job name
                {
                    // The id is cached but its new name is unused, meaning the rule was renamed;
                    // the entry is overwritten under the same id.
                    policyRules[contractId] = contract;
                    policyData = new List<string>() { contract.sJobName, contractId, "updated" };
                }
                else
                {
                    // The name is used by a different cached rule, so nothing in the cache is
                    // changed.
                    policyData = new List<string>() { "toUpdate" };
                }
            }
            else
            {
                // new policy rule
                string cId = contractId;
                // Ids that are empty or "-1" get a fresh GUID key. A GUID does not parse as an
                // int, so SavePolicyDetails will insert this rule rather than update it, and
                // GetPolicyRule and DeletePolicyRule treat it as cache-only. Add cannot meet an
                // existing key for a given contractId, because this branch requires the cache to
                // lack it.
                if (System.String.IsNullOrEmpty(contractId) || contractId == "-1")
                    cId = System.Guid.NewGuid().ToString();

                policyRules.Add(cId, contract);
                policyData = new List<string>() { contract.sJobName, cId, "inserted" };
            }
            return policyData;
        }

        /// <summary>
        /// Writes one rule's serialized contract straight to its database row on a connection of
        /// its own, outside any transaction, and fills policyData only after the statement
        /// succeeds. Any exception is logged and swallowed, including one from serialization or
        /// from opening the connection, and policyData stays as it came in, which is null from
        /// CheckPolicyRule.
        /// </summary>
        private static void UpdatePolicyRuleInDatabase(Int32 policyId, xcJobDataContract contract, string contractId, ref List<string> policyData)
        {
            try
            {
                string strXML = SerializeWithoutEncoding(contract, typeof(xcJobDataContract));

                Dictionary<string, object> ht = new Dictionary<string, object>();
                ht.Add("@xcDynamicDataContractId", contractId);
                ht.Add("@XmlDataContract", strXML);

                WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
                try
                {
                    dbMan.ExecuteSQLWParams(connName, "SQL_Wizard", "UPDATE_DATACONTRACT", ht);
                }
                finally
                {
                    // This inner finally closes the connection even when the update throws, before
                    // the outer catch logs the exception.
                    dbMan.CloseAll();
                }

                string sAction = "updated";
                policyData = new List<string>() { contract.sJobName, contractId, sAction };
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error happened openning database connection saving policy, ID: {0}. '{1}' '{2}'", policyId, e.Message, e.Source), PolicyActions.PolicyTraceSwitch);
            }
        }

        /// <summary>
        /// Returns the first rule whose job name equals jobName after trimming and lower-casing
        /// both, so " Report1 " matches "report1". When nothing matches, or the dictionary is null
        /// or empty, the result is the default pair whose Key is null, which is what callers test.
        /// </summary>
        private static KeyValuePair<string, xcJobDataContract> SearchRuleByJobName(Dictionary<string, xcJobDataContract> policyRules, string jobName)
        {
            KeyValuePair<string, xcJobDataContract> contract = new KeyValuePair<string, xcJobDataContract>();

            if (policyRules == null || policyRules.Count == 0)
                return contract;

            foreach (KeyValuePair<string, xcJobDataContract> pair in policyRules)
            {
                if (pair.Value.sJobName.Trim().ToLower().Equals(jobName.Trim().ToLower()))
                {
                    contract = pair;
                    break;
                }
            }
            return contract;
        }

        private static Dictionary<string, xcJobDataContract> GetCachedPolicyRules(int policyId, string sessionId, out string key)
        {
            key = GetCacheKey(policyId, sessionId);
            // The "as" cast turns both a cache miss and an entry of another type into null. The
            // key is handed back so the caller can store a new dictionary under the same key.
            return xcCache.getStoredCacheObject(key, false) as Dictionary<string, xcJobDataContract>;
        }

        /// <summary>
        /// Builds a map from contract id, as text, to the deserialized job contract for every row
        /// of the policy. Errors are logged and rethrown, so callers see the exception, and a
        /// repeated id in the result set would make Add throw.
        /// </summary>
        private static Dictionary<string, xcJobDataContract> GetPolicyRulesFromDatabase(string policyId)
        {
            Dictionary<string, xcJobDataContract> policyRules = new Dictionary<string, xcJobDataContract>();
            WebDataManager dbMan = null;
            CPSqlDataReader dr = null;
            try
            {
                dbMan = CommonC.OpenAdminConnection(connName);

                Dictionary<string, object> ht = new Dictionary<string, object>();
                ht.Add("@xcGovernancePolicyId", policyId);
                dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_POLICY_DATACONTRACTS"), ht);

                while (dr.Read())
                {
                    string contractId = galsaRio.Logic.CoreCommon.xc2string(dr["xcDynamicDataContractId"]);
                    string contractXml = galsaRio.Logic.CoreCommon.xc2string(dr["DataContractXML"]);
                    policyRules.Add(contractId, galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDataContract>(contractXml));
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error trying to get policy rules from database, ID: {0}. '{1}' '{2}'", policyId, e.Message, e.Source), PolicyActions.PolicyTraceSwitch);
                throw;
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
                dbMan.CloseAll();
            }

            return policyRules;
        }

        /// <summary>
        /// Key for the session's staged rule dictionary: policy 12 and session "abc" give
        /// "Policy12abc".
        /// </summary>
        private static string GetCacheKey(int policyId, string sessionId)
        { return "Policy" + policyId.ToString() + sessionId; }

        /// <summary>
        /// Key for the session's pending-delete list, which is the rule key plus "delete":
        /// "Policy12abcdelete" for the same example.
        /// </summary>
        private static string GetDeletesCacheKey(int policyId, string sessionId)
        { return "Policy" + policyId.ToString() + sessionId + "delete"; }
        #endregion

        /// <summary>
        /// Returns the saved policy id. It returns -2 when the connection cannot be opened or any
        /// save step throws, and -3 when the name lookup through GetPolicyId finds a policy. The
        /// header, staged rules, deletions and status change share one transaction, and the task
        /// record is written after the commit.
        /// </summary>
        public static int SaveGovernancePolicy(string policyId, string policyName, string sessionId)
        {
            int newPolicyId = -1;
            int iPolicyId = -1;
            WebDataManager dbMan = null;
            try
            {
                dbMan = CommonC.OpenAdminConnection(connName);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error happened openning database connection saving policy, ID: {0}. '{1}' '{2}'", policyId, e.Message, e.Source), PolicyActions.PolicyTraceSwitch);
                return -2;
            }
            try
            {
                //set transaction and save everything
                dbMan.BeginTransaction(connName);

                // at this point we don't know policy id we want to save
                // there can be the case when user saves current policy that is new and changes policy name. So, we will check if policy with this name exists and return an error if it does.
                if (!Int32.TryParse(policyId, out iPolicyId))
                {
                    // Any non-integer id, such as null, empty or a GUID, marks the policy as new.
                    // SavePolicyHeader then inserts a row and SavePolicyDetails reads the rules
                    // staged under "-1".
                    iPolicyId = -1;     // policyId is null, or a GUID.
                }

                // GetPolicyId gets the name and current id on the open transaction's manager, and
                // a positive result counts as a name clash. GetPolicyId logs and returns -1 on its
                // own errors, so a failed lookup does not block the save.
                if (GetPolicyId(policyName, iPolicyId, connName, dbMan) > 0)
                {
                    dbMan.RollbackTransaction(connName);
                    return -3;
                }

                // The header is saved first because every rule row needs the inserted policy's id
                // as @xcGovernancePolicyId; for an existing policy the id does not change.
                newPolicyId = SavePolicyHeader(iPolicyId, policyName, dbMan);
                // Rules are read from the cache under the id they were staged with (iPolicyId) but
                // written under newPolicyId. The returned flag is true only for an existing policy
                // whose session had staged rules.
                bool bCreateNewGovPolicyInstance = SavePolicyDetails(newPolicyId, sessionId, dbMan, iPolicyId, policyName);

                // update the policy tables
                bool noRules = NoRules(newPolicyId, dbMan);
                // The status is chosen after the rule rows are written, using the same manager. It
                // is "Incomplete" with no rules, "NoScope" when there are rules but no instance
                // rows, and otherwise "PolicyRulesChanged". It is written only when rules were
                // staged for an existing policy or no rules remain; a new policy with rules keeps
                // the "NoScope" that SavePolicyHeader's insert set.
                string status = "PolicyRulesChanged";
                if (noRules) // New gov without a policy rule
                {
                    status = "Incomplete";
                }
                else
                {
                    DataTable dt = ProvisionActions.GetGovPolicyInstance(newPolicyId, dbMan, connName);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        status = "NoScope";
                    }
                }

                if (bCreateNewGovPolicyInstance || noRules)
                    UpdatePolicyStatus(newPolicyId, status, dbMan, connName);

                dbMan.CommitTransaction(connName);

                // Message and task type depend on whether the policy was new: a new "HR" gives
                // "Governance Policy HR has been created" with type "CreateGovernancePolicy".
                SetTaskInfo("Governance Policy " + policyName + " has been " + (iPolicyId == -1 ? "created" : "updated"), (iPolicyId == -1 ? "CreateGovernancePolicy" : "UpdateGovernancePolicy"));
            }
            catch (Exception e)
            {
                // Any exception inside the transaction is logged, rolled back and reported as -2.
                // The finally closes the connection on every path after it opened, including the
                // -3 return.
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error happened saving policy, ID: {0}. '{1}' '{2}'", policyId, e.Message, e.Source), PolicyActions.PolicyTraceSwitch);
                dbMan.RollbackTransaction(connName);
                return -2;
            }
            finally
            {
                dbMan.CloseAll();
            }

            return newPolicyId;
        }

        /// <summary>
        /// GetPolicyRules adds one "-1" entry for the policy name plus one entry per rule, so fewer
        /// than two entries means the policy has no rules. A name row plus one rule gives 2, and
        /// therefore false.
        /// </summary>
        private static bool NoRules(int policyId, WebDataManager dbMan)
        {
            Dictionary<string, string> policyRules = GetPolicyRules("", policyId.ToString(), dbMan);
            return policyRules == null || policyRules.Count < 2;
        }

        /// <summary>
        /// Inserts a new header when policyId is -1 and otherwise updates the existing one. The
        /// name is stored as both name and description, and the current user as ChangedBy. New
        /// headers start with an empty governance type GUID, the current farm id, status "NoScope"
        /// and the same user as creator, and the insert's return value becomes the new id.
        /// </summary>
        private static int SavePolicyHeader(int policyId, string policyName, WebDataManager dbMan)
        {
            Dictionary<string, object> ht = new Dictionary<string, object>();
            int newPolicyId = -1;
            int ChangedBy = CommonC.GetUserId(SPAccessC.GetUserName());

            ht.Add("@Name", policyName);
            ht.Add("@Description", policyName);
            ht.Add("@xcGovernancePolicyId", policyId);
            ht.Add("@ChangedBy", ChangedBy);

            if (policyId == -1)
            {
                ht.Add("@xcGovernanceTypeID", System.Guid.Empty);
                ht.Add("@FarmGUID", SPAccessC.GetFarmId());
                ht.Add("@Status", "NoScope");
                ht.Add("@CreatedBy", ChangedBy);
                newPolicyId = dbMan.ExecuteSQLWParams(connName, dbMan.getSQL("SQL_Wizard", "INSERT_GOVERNANCE_POLICY_PAR"), ht, true);
            }
            else
            {
                dbMan.ExecuteSQLWParams(connName, "SQL_Wizard", "UPDATE_GOVERNANCE_POLICY1_PAR", ht);
                newPolicyId = policyId;
            }
            return newPolicyId;
        }

        /// <summary>
        /// Saves the cached policy rules of the policy and deletes the rules marked for deletion
        /// </summary>
        /// <param name="policyId"></param>
        /// <param name="sessionId"></param>
        /// <param name="dbMan"></param>
        /// <param name="initialPolicyId"></param>
        /// <param name="govPolicyName"></param>
        /// <returns></returns>
        private static bool SavePolicyDetails(int policyId, string sessionId, WebDataManager dbMan, int initialPolicyId, string govPolicyName)
        {
            bool createNewGovPolicyInstance = false;
            string key;

            Dictionary<string, xcJobDataContract> policyRules = GetCachedPolicyRules(initialPolicyId, sessionId, out key);

            if (policyRules != null)
            {
                // True only when the session had staged rules and the policy already existed; for
                // a new policy initialPolicyId is -1 while policyId is the inserted id.
                createNewGovPolicyInstance = initialPolicyId == policyId;

                foreach (string strContractId in policyRules.Keys)
                {
                    int contractId = -1;
                    // Keys that parse as integers are database ids and update their row. Other
                    // keys, such as the GUIDs CheckPolicyRule assigns, are inserted as new
                    // contracts.
                    bool bInsertNewMode = !int.TryParse(strContractId, out contractId);
                    xcJobDataContract contract = policyRules[strContractId];

                    Dictionary<string, object> ht = new Dictionary<string, object>();
                    ht.Add("@xcGovernancePolicyId", policyId);

                    // for a new contract, we update policy name in parameters
                    if (bInsertNewMode)
                    {
                        // a number of parm blocks could exist, find the first element
                        string sParmTag = "";
                        // For a new rule, the root of the parameter XML is the first element among
                        // its top-level nodes, found by skipping non-element nodes such as a
                        // declaration. Only a root named "PolicyData" is rewritten; empty
                        // parameters leave sParmTag empty and skip this step.
                        if (!String.IsNullOrEmpty(contract.sParmXml))
                        {
                            XmlDocument xd = new XmlDocument();
                            xd.LoadXml(contract.sParmXml);
                            foreach (XmlNode xn in xd.ChildNodes)
                            {
                                XmlElement xe = xn as XmlElement;
                                if (xe != null)
                                {
                                    sParmTag = xe.Name;
                                    break;
                                }
                            }
                        }

                        if (sParmTag == "PolicyData")
                        {
                            PolicyData policyData = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<PolicyData>(contract.sParmXml);
                            // Except for the two converted rule types, the governance policy name
                            // is appended to the rule's policy name, so "Archive" under policy
                            // "HR" becomes "Archive_HR". The change is made on the cached contract
                            // object before it is serialized.
                            if (policyData.RuleId != (int)galsaRio.Logic.GovernancePolicyAction.Converted_Lists &&
                                policyData.RuleId != (int)galsaRio.Logic.GovernancePolicyAction.Converted_Sites)
                            {
                                policyData.PolicyName = policyData.PolicyName + "_" + govPolicyName;
                                contract.sParmXml = SerializeWithoutEncoding(policyData, typeof(PolicyData));
                            }
                        }
                    }

                    // The contract is stored without its XML declaration, the same form
                    // UpdatePolicyRuleInDatabase and UpdatePolicyIdRelatedRecords write.
                    string strXML = SerializeWithoutEncoding(contract, typeof(xcJobDataContract));

                    ht.Add("@XmlDataContract", strXML);

                    // new contract
                    if (bInsertNewMode)
                    {
                        // New rows are stored with contract name "Parameters" and the rule's job
                        // code as contract code.
                        ht.Add("@DataContract", "Parameters");
                        ht.Add("@ContractCode", contract.sJobCode);
                        dbMan.ExecuteSQLWParams(connName, "SQL_Wizard", "INSERT_DATACONTRACT_PAR", ht);
                    }
                    else // update contract
                    {
                        // Updates pass the parsed integer id; @XmlDataContract and
                        // @xcGovernancePolicyId are already in the parameter set.
                        ht.Add("@xcDynamicDataContractId", contractId);
                        dbMan.ExecuteSQLWParams(connName, "SQL_Wizard", "UPDATE_DATACONTRACT", ht);
                    }
                }
            }

            // delete the policy rules marked for deletion
            List<int> cachedDeletes = xcCache.getStoredCacheObject(GetDeletesCacheKey(policyId, sessionId), false) as List<int>;
            // The pending-delete list is looked up under policyId, while the rules above came from
            // initialPolicyId, and for a new policy the two keys differ. Each listed id is deleted
            // through the caller's transaction manager.
            if (cachedDeletes != null)
            {
                foreach (int item in cachedDeletes)
                    DeleteRuleFromDatabase(item, policyId, dbMan);
            }

            // Clearing runs before the caller commits. Through ClearCache's own rule it removes
            // this policy's entries and also the session's "-1" entries.
            ClearCache(sessionId, policyId.ToString());

            return createNewGovPolicyInstance;
        }

        /// <summary>
        /// Serializes o as type t and reparses the text. If the first node is not an element,
        /// typically an XML declaration, it is dropped and the document's OuterXml is returned. If
        /// the root element already comes first, the serialized text is returned unchanged.
        /// </summary>
        private static string SerializeWithoutEncoding(object o, Type t)
        {
            string strXML = galsaRio.Logic.CoreCommon.SerializeObjectToXML(o, t);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);
            XmlNode xNode = xmlDoc.FirstChild;
            if (!(xNode is XmlElement))
            {
                xmlDoc.RemoveChild(xNode);
                strXML = xmlDoc.OuterXml;
            }
            return strXML;
        }

        /// <summary>
        /// Returns a map whose "-1" entry holds the policy name and whose other entries map each
        /// contract id to its job name. A caller-supplied manager is reused and left open, which
        /// lets NoRules run inside SaveGovernancePolicy's transaction; otherwise a connection is
        /// opened here and closed in finally. A non-integer policyId throws ControlPointException,
        /// and every error is logged and rethrown.
        /// </summary>
        public static Dictionary<string, string> GetPolicyRules(string user, string policyId, WebDataManager dbMan = null)
        {
            Dictionary<string, string> policyRules = new Dictionary<string, string>();
            bool pMan = dbMan != null;
            int numPolicyId = -1;
            CPSqlDataReader dr = null;
            Dictionary<string, object> ht = new Dictionary<string, object>();

            try
            {
                //open connection
                if (!pMan)
                {
                    dbMan = CommonC.OpenAdminConnection(connName);
                }

                if (!Int32.TryParse(policyId, out numPolicyId))
                {
                    throw (new ControlPointException("Get Policy Rules: Policy Id" + policyId + " is incorrect."));
                }

                //try to get governance policy name to calculate policy rules count
                ht.Add("@xcGovernancePolicyId", numPolicyId);
                dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_GOVERNANCEPOLICY_NAME"), ht);
                while (dr.Read())
                {
                    string PolicyName = galsaRio.Logic.CoreCommon.xc2string(dr["Name"]);
                    // Each name row is added under "-1", so more than one such row would make Add
                    // throw; NoRules counts this entry.
                    policyRules.Add("-1", PolicyName);
                }
                dr.Close();

                //get policy rules with contract ids
                dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_POLICY_DATACONTRACTS"), ht);
                // The second query reuses the same parameter dictionary after the first reader is
                // closed. Each row's XML is deserialized only to read its job name.
                while (dr.Read())
                {
                    string strXml = galsaRio.Logic.CoreCommon.xc2string(dr["DataContractXML"]);
                    string id = galsaRio.Logic.CoreCommon.xc2string(dr["xcDynamicDataContractId"]);
                    string jobName = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDataContract>(strXml).sJobName;
                    policyRules.Add(id, jobName);
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error happened saving policy, ID: " + policyId + ". " + e.ToString(), PolicyActions.PolicyTraceSwitch);
                throw;
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
                if (!pMan)
                    dbMan.CloseAll();
            }

            return policyRules;
        }

        /// <summary>
        /// Builds the edit page URL for one rule, getting the rule through GetPolicyRule, which
        /// throws when it cannot be found. A report other than search results starts from
        /// xcReport.aspx with its code, search results start from "xcrSearchResults", and anything
        /// else starts from an empty path. UpdateUrlByJobeTypeCode then adjusts the path using
        /// "../", the job type and the code. For policy 12, rule 5,
        /// "&amp;FormMode=setparams&amp;GovPolicyId=12&amp;ContractKey=5" is appended to whatever
        /// it returns.
        /// </summary>
        public static string GetEditUrl(string policyId, string ruleId, string sessionId)
        {
            string path = "";
            xcJobDataContract contract = GetPolicyRule(policyId, ruleId, sessionId);
            string sJobType = contract.sJobType;
            string sJobCode = contract.sJobCode;
            if (sJobType == "Report" && sJobCode != "xcrSearchResults")
            {
                path = "xcReport.aspx?REPORT=" + sJobCode + "&SessionId=" + sessionId;
            }
            else if (sJobCode == "xcrSearchResults")
            {
                path = "xcrSearchResults?SessionId=" + sessionId;
            }

            path = galsaRio.Logic.CoreCommon.UpdateUrlByJobeTypeCode("../", sessionId, path, sJobType, sJobCode);
            path += "&FormMode=setparams&GovPolicyId=" + policyId + "&ContractKey=" + ruleId;

            return path;
        }

        /// <summary>
        /// Looks in the session cache first, so an unsaved edit wins over the stored row. On a
        /// cache miss, an id that does not parse as an integer can only have been staged in the
        /// cache, so it throws at once with the expired-cache message. Integer ids fall back to a
        /// database scan and throw if still not found. int.Parse throws on a non-numeric policyId.
        /// </summary>
        public static xcJobDataContract GetPolicyRule(string policyId, string ruleId, string sessionId)
        {
            int ntInt = -1;

            bool numRuleId = int.TryParse(ruleId, out ntInt);

            xcJobDataContract policyRule = null;
            string cacheKey;


            // searching in cache
            Dictionary<string, xcJobDataContract> cachedPolicyRules = GetCachedPolicyRules(int.Parse(policyId), sessionId, out cacheKey);
            if (cachedPolicyRules != null && cachedPolicyRules.ContainsKey(ruleId))
            {
                policyRule = cachedPolicyRules[ruleId];
            }
            else
            {
                if (!numRuleId)
                {
                    throw (new ControlPointException("Cannot find policy Rule #" + ruleId + " for policy #" + policyId + ". Cache might have expired."));
                }
            }

            // searching in database
            if (policyRule == null)
            {
                Dictionary<string, xcJobDataContract> dict = GetPolicyRulesFromDatabase(policyId);

                foreach (KeyValuePair<string, xcJobDataContract> pair in dict)
                {
                    if (pair.Key.Equals(ruleId))
                    {
                        policyRule = pair.Value;
                        break;
                    }
                }
            }

            if (policyRule == null)
            {
                throw (new ControlPointException("Cannot find policy Rule #" + ruleId + " for policy #" + policyId + "."));
            }

            return policyRule;
        }

        /// <summary>
        /// Returns "" on success and "Error" after logging any exception. A rule present in the
        /// cache is removed from the cached dictionary. A non-integer id has no database row, so
        /// removing it from the cache is all it needs, and if it is missing from the cache it
        /// throws and ends as "Error". An integer id is also queued in the pending-delete list
        /// whether or not it was cached, and the row is deleted only when SaveGovernancePolicy
        /// runs.
        /// </summary>
        public static string DeletePolicyRule(string policyId, string ruleId, string sessionId)
        {
            try
            {
                int ntInt = -1;
                bool numRuleId = int.TryParse(ruleId, out ntInt);
                int numPolicyId = 0;
                int.TryParse(policyId, out numPolicyId);
                string cacheKey;

                //searching in cache
                Dictionary<string, xcJobDataContract> cachedPolicyRules = GetCachedPolicyRules(numPolicyId, sessionId, out cacheKey);
                if (cachedPolicyRules != null && cachedPolicyRules.ContainsKey(ruleId))
                {
                    cachedPolicyRules.Remove(ruleId);

                    if (!numRuleId)   // if removing user's contracts
                    {
                        return "";
                    }
                }
                else
                {
                    if (!numRuleId)
                    {
                        throw (new ControlPointException("Cannot find policy Rule #" + ruleId + " for policy #" + numPolicyId + ". Cache might have expired."));
                    }
                }

                //Cache contract
                string deleteCacheKey = GetDeletesCacheKey(numPolicyId, sessionId);
                // The list is created on the first queued delete, with three times the
                // CacheReportFor value as its lifetime. For example, deleting rules "8" and then
                // "9" leaves [8, 9] for SavePolicyDetails to delete.
                List<int> cachedDeletes = xcCache.getStoredCacheObject(deleteCacheKey, false) as List<int>;
                if (cachedDeletes == null)
                {
                    cachedDeletes = new List<int>();
                    int cacheTime = galsaRio.Logic.CoreCommon.CacheReportFor() * 3;
                    xcCache.StoreCacheObject(cachedDeletes, deleteCacheKey, cacheTime);
                }
                cachedDeletes.Add(ntInt);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error happened deleting policy rule, Policy ID: " + policyId + ", rule ID: " + ruleId + ". " + e.ToString(), PolicyActions.PolicyTraceSwitch);
                return "Error";
            }

            return "";
        }

        /// <summary>
        /// Deletes rule from database.
        /// </summary>
        /// <param name="contractId"></param>
        /// <param name="numPolicyId"></param>
        /// <param name="dbMan"></param>
        private static void DeleteRuleFromDatabase(int contractId, int numPolicyId, WebDataManager dbMan)
        {
            // Runs inside the caller's transaction. The fetched delete statement is narrowed to a
            // single contract by appending a condition on @xcDynamicDataContractId, then the
            // scheduled-job statement runs with the same two parameters.
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovernancePolicyID", numPolicyId);
            ht.Add("@xcDynamicDataContractId", contractId);

            string strWhere = " and xcDynamicDataContractId = @xcDynamicDataContractId ";
            dbMan.ExecuteSQLWParams(connName, dbMan.getSQL("SQL_Wizard", "DELETE_DATACONTRACT_FOR_POLICY") + strWhere, ht);
            dbMan.ExecuteSQLWParams(connName, dbMan.getSQL("SQL_Wizard", "UPDATE_SCHEDULEDJOB_FOR_RULE"), ht);
        }

        /// <summary>
        /// First collects the instance's scheduled job ids, then closes the reader and connection
        /// before deleting, so the per-job calls run apart from that connection. For each job the
        /// distribution is removed before the job row. Read errors are logged and swallowed, and
        /// ids read before an error are still deleted.
        /// </summary>
        public static void DeleteScheduledPolicyInstance(int PolicyInstanceId)
        {
            List<int> jobs = new List<int>();
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovPolicyInstanceId", PolicyInstanceId);

            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            CPSqlDataReader dr = null;
            try
            {
                dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_SCHEDULED_JOBS_FOR_INSTANCE"), ht);
                while (dr.Read())
                {
                    int id = galsaRio.Logic.CoreCommon.xc2Int(dr["scheduledjobid"]);
                    jobs.Add(id);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Delete instance policy " + e.ToString(), PolicyActions.PolicyTraceSwitch);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
                dbMan.CloseAll();
            }

            foreach (int job in jobs)
            {
                CommonC.deleteJobDistributionByJob(job, true);
                CommonC.deleteScheduledJobById(job);
            }
        }

        /// <summary>
        /// For each rule contract of the instance, works out which nodes of the instance scope the
        /// operation can run on, builds a scheduled job and a distribution, and inserts them. A
        /// contract with no usable nodes is skipped, with a message appended to msg and the result
        /// set to false, and the remaining contracts are still scheduled. Each inserted job also
        /// sets the policy status to "Activated".
        /// </summary>
        public static bool SchedulePolicyInstance(int PolicyId, int PolicyInstanceId, GovernancePolicyData gpd, ref string msg)
        {
            bool res = true;

            foreach (PolicyDataContract dc in gpd.xcDataContracts)
            {
                xcJobDataContract sched = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDataContract>(dc.DataContractXml);
                xcJobDistributionData dist = new xcJobDistributionData();
                // A contract without distribution XML gets a new default xcJobDistributionData.
                if (!String.IsNullOrEmpty(sched.Distribution))
                {
                    dist = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDistributionData>(sched.Distribution);
                }

                // first check for valid operations and get the processing node(s) to be used from the policy scope

                List<PTTreeNode> qualifiedNodes = SelectionCommon.FilterSelection4Operation(SelectionCommon.DeserializeSelection(gpd.xcPolicyInstance.PolicyScope), sched.sJobCode);

                if (qualifiedNodes.Count == 0)
                {
                    res = false;
                    msg = AddMessage(msg, String.Format(xcAdminResources.PolicyNotProcessed, gpd.PolicyName, sched.sJobName));
                    continue;
                }

                CPOperation co = ProtoActions.GetOperation(sched.sJobCode);
                // The deepest selection level is 4, or 3 when the operation is found and its level
                // is empty or "SITE". AddToSelection expands from level 2 down to that level, and
                // an unknown operation code keeps 4.
                int terminalLevel = 4;

                if (co != null)
                {
                    if (co.Level == "" || co.Level == "SITE")
                        terminalLevel = 3;
                }

                List<PTTreeNode> selectedNodes = new List<PTTreeNode>();
                SelectionCommon.AddToSelection(selectedNodes, qualifiedNodes, 2, terminalLevel, false);

                if (selectedNodes.Count == 0)     // no operable items may exist insite a selection, if either:
                {                               // - operation is not supported in the scope selected eg by site scoped op 
                    res = false;                // - operation has a valid level but no valid objects exist within that level eg site coll migration with no site colls in the farm	
                    msg = AddMessage(msg, String.Format(xcAdminResources.PolicyNotProcessed, gpd.PolicyName, sched.sJobName));
                    continue;
                }

                // The expanded nodes replace the job scope stored in the contract.
                sched.sJobScopeXml = SelectionCommon.SerializeSelection(selectedNodes);

                // FillScheduleContracts must run before the insert, because it sets the name,
                // status, schedule text, owner and next-run fields that InsertSchedule stores.
                FillScheduleContracts(sched, gpd, dc);

                // The contract's booleans become 0/1 integers for the insert. Active is 1, the
                // parent job is 0 and admin distribution is 0 for every job scheduled here.
                int nRecurring = 0;
                int nActive = 1;
                int nIncludeStamp = 0;
                int nUseListVersioning = 0;
                int nDistToAdmins = 0;      // not used by gov policy
                int nDistToSiteAdmins = 0;
                int nRunByHierarchy = 0;
                int parentJobId = 0;

                if (sched.bIncludeStamp)
                    nIncludeStamp = 1;

                if (sched.bUseListVersioning)
                    nUseListVersioning = 1;

                if (sched.Recurring)
                    nRecurring = 1;

                if (sched.distToSiteAdmins)
                    nDistToSiteAdmins = 1;
                if (sched.runByHierarchy)
                    nRunByHierarchy = 1;

                if (sched.bUseListVersioning)
                    nUseListVersioning = 1;

                // The rule's dynamic contract id is stored with the job, and
                // DeleteRuleFromDatabase passes the same id to its scheduled-job statement.
                InsertSchedule(sched, dist, PolicyInstanceId, nRecurring, nActive, nIncludeStamp, nDistToAdmins,
                                nDistToSiteAdmins, nRunByHierarchy, parentJobId, nUseListVersioning, dc.xcDynamicDataContractId);

                UpdatePolicyStatus(PolicyId, "Activated");
            }

            return res;
        }

        /// <summary>
        /// This form opens its own connection, so the write is outside any transaction a caller has
        /// open.
        /// </summary>
        public static bool UpdatePolicyStatus(int PolicyId, string Status)
        {
            return UpdatePolicyStatus(PolicyId, Status, null, connName);
        }

        /// <summary>
        /// Sets the status, with the current user as ChangedBy. With a caller's manager the
        /// statement runs on it, inside any open transaction, and the connection is left open; with
        /// null a connection is opened and closed here. Errors propagate, and true is returned
        /// whenever no exception is thrown.
        /// </summary>
        public static bool UpdatePolicyStatus(int PolicyId, string Status, WebDataManager dbMan, string connection)
        {
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovernancePolicyId", PolicyId);
            ht.Add("@Status", Status);
            ht.Add("@ChangedBy", CommonC.GetUserId(SPAccessC.GetUserName()));

            bool create = dbMan == null;
            if (create)
                dbMan = CommonC.OpenAdminConnection(connName);

            try
            {
                dbMan.ExecuteSQL(connName, "SQL_Wizard", "UPDATE_GOVERNANCE_POLICY2", ht);
            }
            finally
            {
                if (create)
                    dbMan.CloseAll();
            }
            return true;
        }

        /// <summary>
        /// Copies the job contract and flag values into insert parameters and stores the returned
        /// id in scheduleData.nScheduledJobId. It then inserts the distribution for that id,
        /// forcing it to type "Both" and sequence 1, so both argument objects are changed. The two
        /// inserts are separate calls with no transaction opened by this method.
        /// </summary>
        public static void InsertSchedule(xcJobDataContract scheduleData, xcJobDistributionData distributionData, int PolicyInstanceId,
            int nRecurring, int nActive, int nIncludeStamp, int nDistToAdmins, int nDistToSiteAdmins, int nRunByHierarchy, int parentJobId,
            int nUseListVersioning, int DynammicContractId )
        {
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@Parms", scheduleData.sParmXml);
            ht.Add("@JobScope", scheduleData.sJobScopeXml);
            ht.Add("@JobType", scheduleData.sJobType);
            ht.Add("@JobCode", scheduleData.sJobCode);
            ht.Add("@ReportFormat", scheduleData.sReportFormat);
            ht.Add("@JobName", scheduleData.sJobName);
            ht.Add("@Recurring", nRecurring);
            ht.Add("@Active", nActive);
            ht.Add("@TypeInterval", scheduleData.sIntervalType);
            ht.Add("@OutputFileName", scheduleData.sOutputFileName);

            ht.Add("@Interval", scheduleData.nInterval);
            ht.Add("@StartScheduleDt", scheduleData.dtSchedStart);
            ht.Add("@EndScheduleDt", scheduleData.dtSchedEnd);
            ht.Add("@NextRunDt", scheduleData.dtNextRun);
            ht.Add("@ScheduleJobText", scheduleData.sScheduleJobText);
            ht.Add("@ScheduleStatus", scheduleData.sScheduleStatus);
            ht.Add("@DistToAdmins", nDistToAdmins);
            ht.Add("@DistToSiteCollAdmins", nDistToSiteAdmins);
            ht.Add("@RunByHierarchy", nRunByHierarchy);
            ht.Add("@ParentJobId", parentJobId);
            ht.Add("@UserId", scheduleData.nUserId);
            ht.Add("@IncludeDateTimeStamp", nIncludeStamp);
            ht.Add("@UseListVersioning", nUseListVersioning);
            ht.Add("@xcGovPolicyInstanceId", PolicyInstanceId);
            ht.Add("@xcDynamicDataContractId", DynammicContractId);

            scheduleData.nScheduledJobId = CommonC.InsertScheduleRow(ht);

            distributionData.sDistType = "Both";
            distributionData.nSequence = 1;

            // insert the job distribution for the new job
            CommonC.insertJobDistribution(scheduleData.nScheduledJobId, distributionData);
        }

        /// <summary>
        /// Prepares a job contract for scheduling under a policy instance. The policy name suffix
        /// is added only once: "Cleanup" under "HR" becomes "Cleanup_HR", and a second call leaves
        /// it as is. The next run is set to the schedule start, the owner and text come from the
        /// instance, and the current farm id is recorded.
        /// </summary>
        public static void FillScheduleContracts(xcJobDataContract scheduleData, GovernancePolicyData gpd, PolicyDataContract dc)
        {
            // append the policy name to the job name if it is not there yet
            if (!scheduleData.sJobName.EndsWith("_" + gpd.PolicyName))
            {
                scheduleData.sJobName = scheduleData.sJobName + "_" + gpd.PolicyName;
            }

            scheduleData.sScheduleStatus = "Pending";
            scheduleData.Active = true;
            scheduleData.sScheduleJobText = gpd.xcPolicyInstance.InstanceName;
            scheduleData.sScheduleStatus = "Pending";
            scheduleData.nUserId = gpd.xcPolicyInstance.UserId;
            scheduleData.dtNextRun = scheduleData.dtSchedStart;
            scheduleData.sFarmGuid = SPAccessC.GetFarmId().ToString();

            // Only "ManagePolicy" jobs have their parameters read as PolicyData; they receive the
            // rule's dynamic contract id before being serialized back into sParmXml.
            if (scheduleData.sJobCode == "ManagePolicy")
            {
                PolicyData policyData = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<PolicyData>(scheduleData.sParmXml);
                policyData.DynamicContractId = dc.xcDynamicDataContractId;
                scheduleData.sParmXml = galsaRio.Logic.CoreCommon.SerializeObjectToXML(policyData, typeof(PolicyData));
            }
        }

        /// <summary>
        /// Records a task entry under a new GUID, with taskmsg placed inside an operation element,
        /// then reports the same type and message through PhoneHomeInfo. Only the second call is
        /// guarded: its failure is logged at verbose level and ignored, while a failure writing the
        /// task propagates.
        /// </summary>
        public static void SetTaskInfo(string taskmsg, string tasktype)
        {
            string user = SPAccessC.GetUserName();
            string xml = string.Format("<UserData><TopInfo><operation>{0}</operation></TopInfo></UserData>", taskmsg);
            string cmdID = Guid.NewGuid().ToString();
            OperationBase.TaskWriter.WriteTaskInfo(cmdID, xml, user, tasktype);
            try
            {
                galsaRio.Logic.Common.PhoneHomeInfo(tasktype, taskmsg, SPAccessC.GetUserName());
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "failed to write governance policy stats Info " + tasktype + ", " + e.Message, PolicyActions.PolicyTraceSwitch);
            }
        }

        /// <summary>
        /// Updates an instance's name, scope and user, then recomputes the policy status through
        /// FinishScopeUpdate. A missing user name leaves user id 0. On any error it logs, replaces
        /// msg with the generic error text and returns false; otherwise msg is left as passed in
        /// and true is returned.
        /// </summary>
        public static bool UpdatePolicyScope(int PolicyId, int InstanceId, string InstanceName, string PolicyScope, string sUser, string CurrentPolicyName, ref string msg)
        {
            bool OK = false;
            Dictionary<string, object> ht = new Dictionary<string, object>();
            int nUserId = 0;

            if (!String.IsNullOrEmpty(sUser))
            {
                nUserId = CommonC.GetUserId(sUser);
            }

            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {

                //UpdatePolicyScopeBasic is also called in POLICYAPI
                UpdatePolicyScopeBasic(InstanceId, InstanceName, PolicyScope, ht, nUserId, dbMan, connName);
                // OK is set before FinishScopeUpdate, so the catch resets it when the status or
                // task step fails after the instance row was already updated; that row update is
                // not undone here.
                OK = true;

                string Status = xcAdminResources.ScopeChanged; //"Scope Changed";

                FinishScopeUpdate(PolicyId, msg, dbMan, Status, "UpdateGovernancePolicyInstance");
            }
            catch (Exception ecp)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ecp.ToString(), WebDataManager.DataSwitch, 1111);
                msg = xcAdminResources.ErrorHappens;
                OK = false;
            }
            finally
            {
                dbMan.CloseAll();
            }
            return OK;
        }


        /// <summary>
        /// Adds four parameters to the caller's dictionary, so a dictionary that already holds any
        /// of these keys makes Add throw; callers in this class pass a new one. Runs on the
        /// caller's manager and connection name.
        /// </summary>
        public static void UpdatePolicyScopeBasic(int InstanceId, string InstanceName, string PolicyScope,
                                                    Dictionary<string, object> hshParms,
                                                    int nUserId,
                                                    WebDataManager dbMan,
                                                    string connectionName)
        {
            hshParms.Add("@xcGovPolicyInstanceId", InstanceId);
            hshParms.Add("@InstanceName", InstanceName);
            hshParms.Add("@PolicyScope", PolicyScope);
            hshParms.Add("@UserId", nUserId);

            dbMan.ExecuteSQL(connectionName, "SQL_Wizard", "UPDATE_POLICYINSTANCE", hshParms);
        }

        /// <summary>
        /// Creates an instance and recomputes the status, starting from "Inactive". Errors are
        /// handled as in UpdatePolicyScope: logged, msg replaced, false returned.
        /// </summary>
        public static bool CreatePolicyScope(int PolicyId, string InstanceName, string PolicyScope,
                                                string sUser, ref string msg)
        {

            bool bRes = false;
            Dictionary<string, object> ht = new Dictionary<string, object>();
            //receive user id
            int nUserId = 0;
            if (!String.IsNullOrEmpty(sUser))
            {
                nUserId = CommonC.GetUserId(sUser);
            }
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                CreatePolicyScopeBasic(PolicyId, InstanceName, PolicyScope, ht, nUserId, dbMan, connName);

                bRes = true;
                string Status = xcAdminResources.Inactive; //"Inactive";

                FinishScopeUpdate(PolicyId, msg, dbMan, Status, "CreateGovernancePolicyInstance");
            }
            catch (Exception serr)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, serr.ToString(), WebDataManager.DataSwitch, 1110);
                msg = xcAdminResources.ErrorHappens;// "Error happens";
                bRes = false;
            }
            finally
            {
                dbMan.CloseAll();
            }

            return bRes;
        }

        /// <summary>
        /// "Incomplete" overrides the given status when the policy has no rules. The rule count
        /// uses the caller's connection, but the status update opens a separate one. msg is passed
        /// by value and used as the task message text.
        /// </summary>
        private static void FinishScopeUpdate(int PolicyId, string msg, WebDataManager dbMan, string status, string taskType)
        {
            if (NoRules(PolicyId, dbMan))
                status = xcAdminResources.Incomplete;

            UpdatePolicyStatus(PolicyId, status);
            SetTaskInfo(msg, taskType);
        }
        /// <summary>
        /// Inserts an instance row and returns the value ExecuteSQL gives with its final flag set,
        /// which serves as the new instance id. The dictionary rule of UpdatePolicyScopeBasic
        /// applies here too.
        /// </summary>
        public static int CreatePolicyScopeBasic(int PolicyId, string InstanceName, string PolicyScope,
                                                    Dictionary<string, object> hshParms,
                                                    int nUserId,
                                                    WebDataManager dbMan,
                                                    string connectionName)
        {
            int nGovPolicyInstanceID = -1;
            hshParms.Add("@xcGovernancePolicyID", PolicyId);
            hshParms.Add("@InstanceName", InstanceName);
            hshParms.Add("@PolicyScope", PolicyScope);
            hshParms.Add("@UserId", nUserId);

            nGovPolicyInstanceID = dbMan.ExecuteSQL(connectionName,
                                                    "SQL_Wizard", "INSERT_POLICYINSTANCE",
                                                    hshParms, true);
            return nGovPolicyInstanceID;
        }

        public static string GetGovernanceTypeJobType(System.Guid GovernanceTypeID)
        {
            // Finds the metadata row whose type id text equals the GUID's default string form,
            // lowercase and hyphenated. It returns "" when no row matches, and SingleOrDefault
            // throws if more than one row matches.
            DataRow row = WizardXmlHelpers.GetWizardMetaData("xcGovernanceType").AsEnumerable().SingleOrDefault(r => r.Field<String>("xcGovernanceTypeID") == GovernanceTypeID.ToString());
            if (row == null)
                return "";

            return row.Field<string>("JobType");
        }

        /// <summary>
        /// The query returns one row per rule contract, each repeating the policy and instance
        /// columns. Those columns are taken from the first row, and every row adds one
        /// PolicyDataContract. With no rows an empty object comes back; on error the exception text
        /// is put in message and whatever was read so far is returned.
        /// </summary>
        public static GovernancePolicyData GetPolicyInstanceData(Int32 InstanceId, ref string message)
        {
            message = "";
            GovernancePolicyData gpd = new GovernancePolicyData();

            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovPolicyInstanceId", InstanceId);

            WebDataManager dbman = CommonC.OpenAdminConnection(connName);
            try
            {
                CPSqlDataReader dr = dbman.GetDatareaderWParms(connName, dbman.getSQL("SQL_Wizard", "GET_POLICY_INSTANCE_DATA"), ht);

                bool first = true;
                while (dr.Read())
                {
                    if (first)
                    {
                        //policy/instance data	
                        gpd.PolicyName = galsaRio.Logic.CoreCommon.xc2string(dr["Name"]);
                        gpd.xcGovernancePolicyId = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovernancePolicyID"]);
                        gpd.JobType = GetGovernanceTypeJobType((System.Guid)dr["xcGovernanceTypeID"]);

                        gpd.xcPolicyInstance.xcGovPolicyInstanceId = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovPolicyInstanceId"]);
                        gpd.xcPolicyInstance.xcGovernancePolicyID = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovernancePolicyID"]);
                        gpd.xcPolicyInstance.InstanceName = galsaRio.Logic.CoreCommon.xc2string(dr["InstanceName"]);
                        gpd.xcPolicyInstance.PolicyScope = galsaRio.Logic.CoreCommon.xc2string(dr["PolicyScope"]);
                        gpd.xcPolicyInstance.UserId = galsaRio.Logic.CoreCommon.xc2Int(dr["UserId"]);

                        first = false;
                    }
                    //policy data contract data
                    PolicyDataContract pdc = new PolicyDataContract();
                    pdc.xcDynamicDataContractId = galsaRio.Logic.CoreCommon.xc2Int(dr["xcDynamicDataContractId"]);
                    pdc.DataContract = galsaRio.Logic.CoreCommon.xc2string(dr["DataContract"]);
                    pdc.DataContractCode = galsaRio.Logic.CoreCommon.xc2string(dr["ContractCode"]);
                    pdc.DataContractXml = galsaRio.Logic.CoreCommon.xc2string(dr["DataContractXML"]);

                    gpd.xcDataContracts.Add(pdc);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetPolicyInstanceData:" + e.ToString(), PolicyActions.PolicyTraceSwitch);
                message = e.ToString();
            }
            finally
            {
                dbman.CloseAll();
            }
            return gpd;
        }

        /// <summary>
        /// Fills the instance from the query. If several rows come back the last one wins, and with
        /// none, or on an error, the returned object keeps its defaults.
        /// </summary>
        public static PolicyInstance GetPolicyInstance(Int32 InstanceId)
        {
            PolicyInstance pi = new PolicyInstance();

            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovPolicyInstanceId", InstanceId);

            WebDataManager dbman = CommonC.OpenAdminConnection(connName);
            try
            {
                CPSqlDataReader dr = dbman.GetDatareaderWParms(connName, dbman.getSQL("SQL_Wizard", "GET_POLICY_INSTANCE"), ht);

                while (dr.Read())
                {
                    pi.xcGovPolicyInstanceId = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovPolicyInstanceId"]);
                    pi.xcGovernancePolicyID = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovernancePolicyID"]);
                    pi.InstanceName = galsaRio.Logic.CoreCommon.xc2string(dr["InstanceName"]);
                    pi.PolicyScope = galsaRio.Logic.CoreCommon.xc2string(dr["PolicyScope"]);
                    pi.UserId = galsaRio.Logic.CoreCommon.xc2Int(dr["UserId"]);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetDynamicPolicyQA-Client " + e.ToString(), PolicyActions.PolicyTraceSwitch);
            }
            finally
            {
                dbman.CloseAll();
            }
            return pi;
        }

        /// <summary>
        /// Returns the policies the conversion query selects, as the table
        /// ConvertGovernancePolicyProcess walks.
        /// </summary>
        public static DataTable GetGovPoliciesForConverstion()
        {
            Dictionary<string, object> ht = new Dictionary<string, object>();
            WebDataManager dbMAn = CommonC.OpenAdminConnection(connName);
            DataTable dt_Policy = dbMAn.GetDataTable("xcGovernancePolicies", connName, dbMAn.getSQL("SQL_Wizard", "GET_GOVERNANCE_POLICIES_FOR_CONVERT"), ht);
            dbMAn.CloseAll();

            return dt_Policy;
        }

        /// <summary>
        /// Converts each selected policy independently, each in its own transaction, and gathers
        /// their error messages; one failed policy does not stop the rest.
        /// </summary>
        public static List<string> ConvertGovernancePolicyProcess()
        {
            DataTable dt_Policy = GetGovPoliciesForConverstion();
            if (dt_Policy.Rows.Count == 0) return new List<string>();

            List<string> rList = new List<string>();

            foreach (DataRow r in dt_Policy.Rows)
            {

                String PolicyId = galsaRio.Logic.CoreCommon.xc2string(r["GovPolicyId"]);
                string Name = galsaRio.Logic.CoreCommon.xc2string(r["Name"]);

                List<string> errors = ConvertGovernancePolicy(PolicyId, Name);
                if (errors.Count > 0)
                {
                    rList.AddRange(errors);
                }
            }
            return rList;
        }
        /// <summary>
        /// Convert old policy to new policy
        /// </summary>
        /// <param name="GovPolicyId">Gov policy Id (int) as string</param>
        /// <param name="GovPolicyName">Gov policy Name</param>
        /// <returns>List of errors. An empty list is a good result</returns>
        public static List<string> ConvertGovernancePolicy(string GovPolicyId, string GovPolicyName)
        {
            // Ids below 1 are rejected before a connection is opened. Rules are rewritten first
            // and then the policy's instances are consolidated, both on one "xcAdmin" transaction.
            // It commits only when both report success, otherwise it rolls back, and either way it
            // returns the messages collected in rList. An exception rolls back and returns a
            // single error message instead.
            List<string> rList = new List<string>();
            WebDataManager dbMan = null;
            int iGovPolicyId = galsaRio.Logic.CoreCommon.xc2Int(GovPolicyId);
            if (iGovPolicyId < 1)
            {
                return new List<string>() { "Error converting Governance Policy Id, ID: " + GovPolicyId };
            }

            try
            {
                dbMan = CommonC.OpenAdminConnection("xcAdmin");
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error happened openning database connection ConvertGovernancePolicy, ID: " + GovPolicyId + ". " + e.ToString(), PolicyActions.PolicyTraceSwitch);
                return new List<string>() { "Error happened openning database connection ConvertGovernancePolicy, ID: " + GovPolicyId };
            }
            try
            {
                //set transaction and save everything
                dbMan.BeginTransaction("xcAdmin");
                bool addScope = ConvertPolicyRulesToNewFormat(iGovPolicyId, GovPolicyName, dbMan, rList);

                if (addScope)
                    if (ProvisionActions.ConsolidatePolicyInstances(iGovPolicyId, GovPolicyName, "", dbMan, "", rList) < 0)
                        addScope = false;


                if (addScope) // we do save everything or nothing
                {
                    dbMan.CommitTransaction("xcAdmin");
                }
                else
                {
                    dbMan.RollbackTransaction("xcAdmin");
                }

            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error happened ConvertGovernancePolicy, ID: " + GovPolicyId + ". " + e.ToString(), PolicyActions.PolicyTraceSwitch);
                dbMan.RollbackTransaction("xcAdmin");
                return new List<string>() { "Error happened ConvertGovernancePolicy, ID: " + GovPolicyId };
            }
            finally
            {
                dbMan.CloseAll();
            }

            return rList;
        }

        /// <summary>
        /// Returns false when a contract update fails, which tells the caller to roll back. A
        /// contract whose XML lacks the text "xcJobDataContract" is treated as old format and
        /// wrapped in a new job contract, and contracts already in the new format are left alone.
        /// Policies without rules return true with no change, and the governance type is reset only
        /// when every rewrite succeeded.
        /// </summary>
        public static bool ConvertPolicyRulesToNewFormat(int iGovPolicyId, string GovPolicyName, WebDataManager dbMan, List<string> errors)
        {// false - have error - do reset transaction

            DataTable dt_Policy = ProvisionActions.GetGovPolicyRules(iGovPolicyId, dbMan);
            if (dt_Policy.Rows.Count == 0) return true;// nothing to do

            bool ret = true;
            foreach (DataRow r in dt_Policy.Rows)
            {
                int DynamicContractId = galsaRio.Logic.CoreCommon.xc2Int(r["xcDynamicDataContractId"]);
                string sDataContractXML = galsaRio.Logic.CoreCommon.xc2string(r["DataContractXML"]);
                string ContractCode = galsaRio.Logic.CoreCommon.xc2string(r["ContractCode"]);
                string sDataContract = galsaRio.Logic.CoreCommon.xc2string(r["DataContract"]);

                //Convert older format
                if (!sDataContractXML.Contains("xcJobDataContract"))
                {	//old format - need convert
                    xcJobDataContract jobContract = new xcJobDataContract();
                    // The report's parameters and schedule come from the values
                    // GetReportScheduleingInfo extracts. The indexers, casts and conversions throw
                    // if a value is missing or of another type, and ConvertGovernancePolicy's
                    // catch turns that into a rollback.
                    if (sDataContractXML.Contains("PermissionsAnalysisDataHolder"))
                    {	//convert old Permission Analysis
                        Dictionary<string, object> extracted = ProvisionActions.GetReportScheduleingInfo(
                            "PermissionsAnalysisDataHolder",
                            sDataContractXML, "", "", ContractCode);
                        jobContract.sParmXml = extracted["DataContractXml"].ToString();
                        //Scheduling Parameters
                        jobContract.dtSchedStart=(DateTime)extracted["StartDateTime"];
                        jobContract.dtSchedEnd=(DateTime)extracted["EndDateTime"];
                        jobContract.nInterval = Convert.ToInt32(extracted["Interval"].ToString());
                        jobContract.Recurring = Convert.ToBoolean(extracted["Recurring"].ToString());
                        jobContract.sEmailTo = extracted["EmailTo"].ToString();
                        jobContract.sEmailSubjectLine = extracted["EmailSubjectLine"].ToString();
                        jobContract.sEmailMessageText = extracted["EmailMessageText"].ToString();
                        jobContract.sIntervalType = extracted["IntervalType"].ToString();
                        jobContract.sOutputFileName = extracted["OutputFileName"].ToString();
                        jobContract.sReportFormat = extracted["ReportFormat"].ToString();
                        jobContract.bIncludeStamp = Convert.ToBoolean(extracted["IncludeDateTimeStamp"].ToString());
                        jobContract.sJobType = "Report";

                    }
                    if (sDataContractXML.Contains("ListPropertySettings") ||
                        sDataContractXML.Contains("CollectionData"))
                    {	//convert policy actions                            
                        // The XML is round-tripped through the type named in the DataContract
                        // column, and a value other than the two listed leaves it unchanged.
                        // Action contracts get a schedule that runs from now to one day later.
                        switch (sDataContract)
                        {
                            case "CollectionData":
                                sDataContractXML = galsaRio.Logic.CoreCommon.SerializeObjectToXML(
                                    galsaRio.Logic.CoreCommon.DeserializeXMLToObject<galsaRio.Logic.CollectionData>(sDataContractXML), typeof(CollectionData));
                                break;
                            case "ListPropertySettings":
                                sDataContractXML = galsaRio.Logic.CoreCommon.SerializeObjectToXML(
                                    galsaRio.Logic.CoreCommon.DeserializeXMLToObject<ListPropertySettings>(sDataContractXML), typeof(ListPropertySettings));
                                break;
                        }
                        jobContract.sParmXml = sDataContractXML;
                        jobContract.dtSchedStart = System.DateTime.Now;
                        jobContract.dtSchedEnd = System.DateTime.Now.AddDays(1);
                        jobContract.sJobType = "Action";

                    }
                    //Fill common parameters
                    jobContract.sJobCode = ContractCode;
                    // Name and schedule text both become "<code>_Converted", for example
                    // "X_Converted" for code "X". The current user becomes the owner and the next
                    // run equals the start. A contract matching neither old shape still gets these
                    // fields around default parameters.
                    jobContract.sJobName = ContractCode + "_Converted";
                    jobContract.sScheduleJobText = ContractCode + "_Converted";
                    jobContract.sScheduleStatus = "Pending";
                    jobContract.nUserId = CommonC.GetUserId(SPAccessC.GetUserName());
                    jobContract.dtNextRun = jobContract.dtSchedStart;
                    jobContract.sFarmGuid = SPAccessC.GetFarmId().ToString();
                    jobContract.Active = true;

                    // The new XML loses its first node when that node is not an element, and is
                    // then stored under contract name "Parameters".
                    string strNewContract = galsaRio.Logic.CoreCommon.SerializeObjectToXML(jobContract, typeof(xcJobDataContract));
                    //Cut first tag
                    strNewContract = StripOutFirstXMLTag(strNewContract);


                    ret = UpdateDynamicDataContract(iGovPolicyId, DynamicContractId, "Parameters", ContractCode, strNewContract, dbMan);

                    // The first failed update stops the loop with ret false, so the type is not
                    // reset and the caller rolls back.
                    if (!ret) break;   //something goes wrong - break cycle, reset policy
                }
            }

            if (ret) UpdateGovernancePolicyType(iGovPolicyId, dbMan);//everything is ok

            return ret;
        }

        /// <summary>
        /// Returns the text as given when it starts with its root element, and otherwise the
        /// re-rendered document without its first node.
        /// </summary>
        private static string StripOutFirstXMLTag(string xml)
        {
            string strXML = xml;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);
            XmlNode xNode = xmlDoc.FirstChild;
            if (!(xNode is XmlElement))
            {
                xmlDoc.RemoveChild(xNode);
                strXML = xmlDoc.OuterXml;
            }
            return strXML;
        }

        /// <summary>
        /// Resets the policy's governance type to an empty GUID, with the current user as
        /// ChangedBy. It uses the caller's manager when one is given and otherwise opens and closes
        /// its own "xcAdmin" connection. It reports failure by logging and returning false rather
        /// than throwing.
        /// </summary>
        public static bool UpdateGovernancePolicyType(int xcGovernancePolicyId, WebDataManager dbMan)
        {
            bool ret = true;
            bool create = false;
            if (dbMan == null)
            {
                create = true;
                dbMan = CommonC.OpenAdminConnection("xcAdmin");
            }


            try
            {
                Dictionary<string, object> ht = new Dictionary<string, object>();
                ht.Add("@xcGovernancePolicyId", xcGovernancePolicyId);
                ht.Add("@xcGovernanceTypeID", System.Guid.Empty);
                ht.Add("@ChangedBy", CommonC.GetUserId(SPAccessC.GetUserName()));
                dbMan.ExecuteSQLWParams("xcAdmin", "SQL_Wizard", "UPDATE_GOVERNANCE_POLICY3", ht);
            }
            catch (Exception serr)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "UpdateGovernancePolicyType " + serr.ToString(), PolicyActions.PolicyTraceSwitch);
                ret = false;
            }
            finally
            {
                if (create)
                {
                    dbMan.CloseAll();
                }
            }
            return ret;
        }

        /// <summary>
        /// Rewrites one contract row's name, code and XML for the given policy; connection handling
        /// and error handling match UpdateGovernancePolicyType.
        /// </summary>
        public static bool UpdateDynamicDataContract(int xcGovernancePolicyId, int xcDynamicDataContractId, string ContractName, string ContractCode, string ContractXML, WebDataManager dbMan)
        {
            bool ret = true;
            bool create = false;

            if (dbMan == null)
            {
                create = true;
                dbMan = CommonC.OpenAdminConnection("xcAdmin");
            }

            try
            {
                Dictionary<string, object> ht = new Dictionary<string, object>();
                ht.Add("@xcGovernancePolicyId", xcGovernancePolicyId);
                ht.Add("@xcDynamicDataContractId", xcDynamicDataContractId);
                ht.Add("@DataContract", ContractName);
                ht.Add("@ContractCode", ContractCode);
                ht.Add("@XmlDataContract", ContractXML);
                dbMan.ExecuteSQLWParams("xcAdmin", "SQL_Wizard", "UPDATE_DATACONTRACT_2", ht);
            }
            catch (Exception serr)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "UpdateDynamicDataContract " + serr.ToString(), PolicyActions.PolicyTraceSwitch);
                ret = false;
            }
            finally
            {
                if (create)
                {
                    dbMan.CloseAll();
                }
            }
            return ret;
        }
        // Data Structures for Wizard -------------------------
        //----------------------------------------------------------------------

        /// <summary>
        /// The list of existing policies for the administration tree
        /// </summary>
        public static DataTable LoadGovernancePolicies()
        {
            // Policies are read for the current farm id and inner-joined to the governance type
            // metadata by GUID, so a policy whose type has no metadata row is left out. The
            // metadata's type id, MinRank and MaxRank are text and are parsed into a Guid and
            // integers, and new Guid throws on malformed text. "Status" shows the resource string
            // named by the stored status, or the raw value when no such resource exists.
            DataTable dt = new DataTable("xcGovernancePolicy");
            dt.Columns.Add("xcGovernancePolicyID", typeof(Int32));
            dt.Columns.Add("xcGovernanceTypeID", typeof(Guid));
            dt.Columns.Add("PolicyName", typeof(string));
            dt.Columns.Add("Status", typeof(string));
            dt.Columns.Add("PolicyInstances", typeof(Int32));
            dt.Columns.Add("TypeName", typeof(string));
            dt.Columns.Add("MinRank", typeof(Int32));
            dt.Columns.Add("MaxRank", typeof(Int32));
            dt.Columns.Add("LastChangeDate", typeof(DateTime));
            dt.Columns.Add("LastChangedBy", typeof(string));

            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);

            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@FarmGUID", SPAccessC.GetFarmId().ToString());
            DataTable gps = dbMan.GetDataTable("xcGovernancePolicy", connName, 
                                                dbMan.getSQL("SQL_Wizard", "GET_GOVERNANCE_POLICIES"), ht);
            dbMan.CloseAll();

            DataTable gts = WizardXmlHelpers.GetWizardMetaData("xcGovernanceType");

            var join = (from gp in gps.AsEnumerable()
                        join gt in gts.AsEnumerable() on gp.Field<System.Guid>("xcGovernanceTypeID") equals
                            new System.Guid(gt.Field<string>("xcGovernanceTypeID"))
                        select new
                        {
                            xcGovernancePolicyID = gp.Field<Int32>("xcGovernancePolicyID"),
                            xcGovernanceTypeID = gt.Field<string>("xcGovernanceTypeID"),
                            PolicyName = gp.Field<string>("PolicyName"),
                            Status = gp.Field<string>("Status"),
                            PolicyInstances = gp.Field<Int32>("PolicyInstances"),
                            TypeName = gt.Field<string>("Name"),
                            MinRank = gt.Field<string>("MinRank"),
                            MaxRank = gt.Field<string>("MaxRank"),
                            LastChangeDate = gp.Field<DateTime>("LastChangeDate"),
                            LastChangedBy = gp.Field<string>("LastChangedBy")
                        });

            // Count() runs the join once and the loop runs it again; an empty join returns the
            // table with columns only.
            if (null != join && join.Count() > 0)
            {
                foreach (var item in join)
                {
                    DataRow row = dt.NewRow();
                    row["xcGovernancePolicyID"] = galsaRio.Logic.CoreCommon.xc2Int(item.xcGovernancePolicyID);
                    row["xcGovernanceTypeID"] = new System.Guid(item.xcGovernanceTypeID);
                    row["PolicyName"] = item.PolicyName;
                    row["PolicyInstances"] = galsaRio.Logic.CoreCommon.xc2Int(item.PolicyInstances);
                    string Status = xcAdminResources.ResourceManager.GetString(item.Status);
                    if (Status == null)
                        Status = item.Status;
                    row["Status"] = Status;
                    row["TypeName"] = item.TypeName;
                    row["MinRank"] = galsaRio.Logic.CoreCommon.xc2Int(item.MinRank);
                    row["MaxRank"] = galsaRio.Logic.CoreCommon.xc2Int(item.MaxRank);
                    row["LastChangeDate"] = item.LastChangeDate;
                    // A null last-changed value becomes ""; other values are normalized by
                    // GetNormalizedNameFromClaim.
                    row["LastChangedBy"] = item.LastChangedBy != null ? (Belvovan.SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim(item.LastChangedBy)) : "";

                    dt.Rows.Add(row);
                }
            }

            return dt;
        }

        /// <summary>
        /// The list of existing policy instances for the administration tree
        /// </summary>
        public static DataTable LoadPolicyInstances()
        {
            // Returns the instance table straight from the query, which takes no parameters.
            Dictionary<string, object> ht = new Dictionary<string, object>();
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            DataTable dt_inst = dbMan.GetDataTable("xcGovPolicyInstance", connName, dbMan.getSQL("SQL_Wizard", "GET_POLICYINSTANCES"), ht);
            dbMan.CloseAll();

            return dt_inst;
        }

        /// <summary>
        /// Returns the instance id for the policy and name. If several rows match, the last row's
        /// id wins, and the result is -1 when none matches or the read fails.
        /// </summary>
        public static Int32 GetInstanceId(int PolicyId, string InstanceName)
        {
            Int32 InstanceId = -1;
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovernancePolicyID", PolicyId);
            ht.Add("@InstanceName", InstanceName);
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                CPSqlDataReader dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_POLICYINSTANCEID"), ht);

                while (dr.Read())
                {
                    InstanceId = galsaRio.Logic.CoreCommon.xc2Int(dr["xcGovPolicyInstanceId"]);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetInstanceId: " + e.ToString(), PolicyActions.PolicyTraceSwitch);
            }
            finally
            {
                dbMan.CloseAll();
            }

            return InstanceId;
        }

        /// <summary>
        /// Returns the ContractCode of the last contract row the query returns, or "" when there is
        /// none or the read fails.
        /// </summary>
        public static string GetPolicyOperationCode(Int32 PolicyId)
        {
            string path = "";
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@xcGovernancePolicyId", PolicyId);

            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                CPSqlDataReader dr = dbMan.GetDatareaderWParms(connName, dbMan.getSQL("SQL_Wizard", "GET_POLICY_DATACONTRACTS"), ht);

                while (dr.Read())
                {
                    path = galsaRio.Logic.CoreCommon.xc2string(dr["ContractCode"]);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetPolicyOperationCode: " + e.ToString(), PolicyActions.PolicyTraceSwitch);
            }
            finally
            {
                dbMan.CloseAll();
            }

            return path;
        }
        
        /// <summary>
        /// Each string argument names a statement in the "SQL_Wizard" section, and an empty one
        /// skips that step. The steps run in one transaction in a fixed order: job schedules, data
        /// contracts, answers, instance, policy. All of them share hshParms, and errors roll back
        /// and rethrow.
        /// </summary>
        public static void DeletePolicyOrInstance(Int32 policyId, string deleteDataContract, string deleteAnswers, string deletePolicy, string deleteInstance,
                                                    string UpdateJobSchedule, Dictionary<string, object> hshParms)
        {
            WebDataManager dbMan = null;
            try
            {
                dbMan = CommonC.OpenAdminConnection(connName);
                dbMan.BeginTransaction(connName);

                if (UpdateJobSchedule != "")
                {
                    dbMan.ExecuteSQL(connName, "SQL_Wizard", UpdateJobSchedule, hshParms);
                }

                if (deleteDataContract != "")
                {
                    dbMan.ExecuteSQL(connName, "SQL_Wizard", deleteDataContract, hshParms);
                }

                if (deleteAnswers != "")
                {
                    dbMan.ExecuteSQL(connName, "SQL_Wizard", deleteAnswers, hshParms);
                }
                if (deleteInstance != "")
                {
                    // When only the instance is deleted, the policy is set to "NoScope" through
                    // the overload that opens its own connection. That status write is not part of
                    // this transaction, so a later rollback does not undo it.
                    dbMan.ExecuteSQL(connName, "SQL_Wizard", deleteInstance, hshParms);
                    //updating gov policy
                    if (deletePolicy == "")
                        UpdatePolicyStatus(policyId, "NoScope");
                }
                if (deletePolicy != "")
                {
                    dbMan.ExecuteSQL(connName, "SQL_Wizard", deletePolicy, hshParms);
                }
                dbMan.CommitTransaction(connName);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetPolicyOperationCode: " + e.ToString(), PolicyActions.PolicyTraceSwitch);
                if (dbMan != null)
                    dbMan.RollbackTransaction(connName);
                throw;
            }
            finally
            {
                // Only the connection for connName is closed here, through
                // CloseConnectionIfExists.
                if (dbMan != null)
                    dbMan.CloseConnectionIfExists(connName);
            }
        }

        /// <summary>
        /// Returns the value the "GET_GOVERNANCEPOLICY_ID" statement gives for the name, id and
        /// current farm; SaveGovernancePolicy reads a positive value as a clash. Errors are logged
        /// and give -1. A caller's manager is used as is and left open; with null, a connection is
        /// opened using ConnectionString as its name and closed here.
        /// </summary>
        public static int GetPolicyId(string PolicyName, int PolicyId, string ConnectionString, WebDataManager dbman)
        {
            int ret = -1;

            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@Name", PolicyName);
            ht.Add("@xcGovernancePolicyId", PolicyId);
            ht.Add("@FarmGUID", SPAccessC.GetFarmId().ToString());

            bool bnewDbConn = (dbman == null);

            try
            {
                if (bnewDbConn)
                    dbman = CommonC.OpenAdminConnection(ConnectionString);

                ret = dbman.ExecuteSQL(ConnectionString, "SQL_Wizard", "GET_GOVERNANCEPOLICY_ID", ht, true);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), PolicyActions.PolicyTraceSwitch, 1030);
            }
            finally
            {
                if (bnewDbConn && dbman != null)
                    dbman.CloseAll();
            }

            return ret;
        }

        /// <summary>
        /// Joins messages with a period and a space, adding the period only when msg lacks one. ""
        /// and "A" give "A", "A" and "B" give "A. B", and "A." and "B" also give "A. B".
        /// </summary>
        public static string AddMessage(string msg, string add)
        {
            string WithDot = "";
            if (msg != "" && !msg.EndsWith("."))
                WithDot = ".";

            return msg + (msg == "" ? "" : WithDot + " ") + add;
        }

        /// <summary>
        /// Updates policyId in dynamic data contract, parameters and all related records
        /// </summary>
        /// <param name="policyData"></param>
        /// <param name="contract"></param>
        public static void UpdatePolicyIdRelatedRecords(PolicyData policyData, xcJobDataContract contract)
        {
            // Returns without changes unless the PolicyData carries a positive contract id, which
            // FillScheduleContracts sets for "ManagePolicy" jobs.
            if (policyData.DynamicContractId <= 0)
            {
                return;
            }

            // contract.sParmXml is replaced before the transaction starts, so the caller's object
            // keeps the new parameters even if the database update fails.
            string strXml = SerializeWithoutEncoding(policyData, typeof(PolicyData));
            contract.sParmXml = strXml;
            string strXML = SerializeWithoutEncoding(contract, typeof(xcJobDataContract));

            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            Dictionary<string, object> ht = new Dictionary<string, object>();
            try
            {
                // Both updates share one transaction. The contract row gets the whole contract
                // XML. The scheduled jobs' parameter list, through a statement in the "SQL"
                // section, gets only the PolicyData XML, keyed by the same
                // @xcDynamicDataContractId that stays in ht. Any failure rolls back and rethrows.
                dbMan.BeginTransaction(connName);
                // update dynamic data contract table
                ht.Add("@xcDynamicDataContractId", policyData.DynamicContractId);
                ht.Add("@XmlDataContract", strXML);
                dbMan.ExecuteSQLWParams(connName, "SQL_Wizard", "UPDATE_DATACONTRACT", ht);

                // update parameters record of the scheduled jobs
                ht.Remove("@XmlDataContract");
                ht.Add("@ParameterList", strXml);
                dbMan.ExecuteSQLWParams(connName, "SQL", "UPDATE_SCHEDULEDATA_LIMITED_2", ht);

                dbMan.CommitTransaction(connName);
            }
            catch
            {
                dbMan.RollbackTransaction(connName);
                throw;
            }
            finally
            {
                dbMan.CloseAll();
            }
        }
    }
}
