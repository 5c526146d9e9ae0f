/*
 * Stores policies in the database, registers them on SharePoint scopes and answers the event
 * receiver checks. Saving writes the policy row and its users in one transaction, then runs a
 * PolicyOperation that registers receivers and stores scope rows. Deleting and re-registering read
 * the stored policy back with GetPolicy and turn its nodes into a selection with ToSelection. Each
 * receiver check goes through Check, which opens the web, collects the applying policies of the
 * requested rules on the web and the list, tests each one with a rule-specific predicate and lets
 * Violation log it and decide. Every database method opens its own admin connection on ConnName
 * and closes it in a finally, except InsertPolicyScope, which uses the connection of its caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.Logic.CommonProcessing;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// ControlPoint policies: the policy store (xcPolicy, its users in xcPolicyUsers and its scope in
    /// xcNodes / xcPolicyNodes), the registration of policies on their scope, and the checks the
    /// policy event receivers call through xcActionSvc. A receiver check answers true when the action
    /// must be cancelled.
    /// </summary>
    public partial class PolicyActions
    {
        /// <summary>
        /// The name passed to every open, query and close call in this file.
        /// </summary>
        private const string ConnName = "POLICY_CONNECTION";

        #region Policy store

        /// <summary>
        /// The active policies registered on the object (web, list or item) with this id:
        /// policy id to rule id.
        /// </summary>
        public static Dictionary<int, int> GetPolicies(Guid objectId)
        {
            Dictionary<int, int> policies = new Dictionary<int, int>();
            // Empty ids return before any connection is opened. The web-level checks pass
            // Guid.Empty as the list id, and this skips a query for them.
            if (objectId == Guid.Empty)
                return policies;

            WebDataManager dbMan = CommonC.OpenAdminConnection(ConnName);
            CPSqlDataReader dr = null;
            try
            {
                dr = dbMan.GetDatareaderWParms(ConnName, dbMan.getSQL("SQL", "GET_POLICIES_FOR_OBJECT"),
                    new Dictionary<string, object>() { { "@GUID", objectId } });
                while (dr.Read())
                {
                    // The indexer is used, so a policy that appears in several rows keeps the rule
                    // from the last row read.
                    policies[CoreCommon.xc2Int(dr["PolicyId"])] = CoreCommon.xc2Int(dr["RuleId"]);
                }
            }
            finally
            {
                // The reader is closed before the connection, even when the query throws.
                if (dr != null)
                    dr.Close();
                dbMan.CloseConnection(ConnName);
            }
            return policies;
        }

        /// <summary>
        /// The policy rules for a drop-down: rule id to its display name, headed by an entry with an
        /// empty key and the given text (e.g. "All").
        /// </summary>
        public static Dictionary<string, string> GetPolicyRules(string firstParameter)
        {
            Dictionary<string, string> rules = new Dictionary<string, string>();
            // The empty key lets a drop-down treat the heading entry as "no rule".
            if (!string.IsNullOrEmpty(firstParameter))
                rules.Add(string.Empty, firstParameter);

            foreach (PolicyRules rule in Enum.GetValues(typeof(PolicyRules)))
            {
                // Keys are the rule's numeric value as text; for example, a rule with value 3 is
                // stored under "3". Enum aliases share a key, and the last name read wins.
                rules[((int)rule).ToString()] = GetRuleName(rule);
            }
            return rules;
        }

        /// <summary>
        /// Stores each selection node of the policy as a scope row of the policy.
        /// </summary>
        public static void InsertPolicyScope(PolicyData policy, WebDataManager dbMan)
        {
            // The caller owns the connection and any transaction; nothing is opened, committed or
            // closed here.
            foreach (PTTreeDBNode node in policy.SelectionNodes)
            {
                Dictionary<string, object> ht = new Dictionary<string, object>()
                {
                    { "@FARMGUID", node.FarmGuid },
                    { "@WAPGUID", node.WapGuid },
                    { "@SITEGUID", node.SiteGuid },
                    { "@WEBGUID", node.WebGuid },
                    { "@LISTGUID", node.ListGuid },
                    { "@ITEMGUID", node.ItemGuid },
                    { "@GUID", node._Guid },
                    { "@TYPE", node.Type ?? string.Empty },
                    { "@NAME", node.Name ?? string.Empty },
                    { "@URL", node.Url ?? string.Empty },
                    { "@ALLCHILDREN", node.AllChildren }
                };
                // The value returned by the insert is taken as the new node's id and written into
                // the link row that ties the node to the policy.
                int nodeId = dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "INSERT_POLICY_NODE"), ht, true);
                dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "INSERT_POLICY_NODE_LINK"),
                    new Dictionary<string, object>() { { "@PolicyId", policy.PolicyId }, { "@NodeId", nodeId } });
            }
        }

        /// <summary>
        /// Reads a policy with its users and scope nodes; null when there is no such policy.
        /// </summary>
        public static PolicyData GetPolicy(int policyId)
        {
            PolicyData policy = null;
            WebDataManager dbMan = CommonC.OpenAdminConnection(ConnName);
            CPSqlDataReader dr = null;
            Dictionary<string, object> ht = new Dictionary<string, object>() { { "@PolicyId", policyId } };
            try
            {
                dr = dbMan.GetDatareaderWParms(ConnName, dbMan.getSQL("SQL", "GET_POLICY"), ht);
                // Only the first row is read, and the user and node lists start empty so the loops
                // below can add to them.
                if (dr.Read())
                {
                    policy = new PolicyData(policyId, CoreCommon.xc2Int(dr["RuleId"]))
                    {
                        RuleValue = CoreCommon.xc2string(dr["RuleValue"]),
                        PolicyName = CoreCommon.xc2string(dr["PolicyName"]),
                        Owner = CoreCommon.xc2string(dr["LoginName"]),
                        Active = CoreCommon.xc2Bool(dr["Active"]),
                        Prevent = CoreCommon.xc2Bool(dr["Prevent"]),
                        EmailNotification = CoreCommon.xc2Bool(dr["EmailNotification"]),
                        PolicyNote = CoreCommon.xc2string(dr["PolicyNote"]),
                        SendToViolator = CoreCommon.xc2Bool(dr["SendToViolator"]),
                        DynamicContractId = CoreCommon.xc2Int(dr["DynamicContractId"]),
                        Users = new List<PolicyUser>(),
                        SelectionNodes = new List<PTTreeDBNode>()
                    };
                }
                // Each reader is closed before the variable is reused; the finally closes only the
                // last one.
                dr.Close();
                // When there is no policy row, the return still passes through the finally, which
                // closes the connection.
                if (policy == null)
                    return null;

                dr = dbMan.GetDatareaderWParms(ConnName, dbMan.getSQL("SQL", "GET_POLICY_USERS"), ht);
                while (dr.Read())
                {
                    int typeId = CoreCommon.xc2Int(dr["PolicyUserTypeId"]);
                    // The type name comes from the enum, so a type id the enum lacks shows up as
                    // its number.
                    policy.Users.Add(new PolicyUser(((PolicyUserTypes)typeId).ToString(), typeId,
                        CoreCommon.xc2string(dr["PolicyUserName"]), CoreCommon.xc2Bool(dr["Exclude"]), null));
                }
                dr.Close();

                dr = dbMan.GetDatareaderWParms(ConnName, dbMan.getSQL("SQL", "GET_POLICY_NODES"), ht);
                while (dr.Read())
                {
                    // NodeId and Id take the same value, and ParentId is -1, so every stored node
                    // comes back as a root. The guid columns are cast directly and must not be
                    // null.
                    policy.SelectionNodes.Add(new PTTreeDBNode()
                    {
                        NodeId = CoreCommon.xc2Int(dr["NodeId"]),
                        Id = CoreCommon.xc2Int(dr["NodeId"]),
                        ParentId = -1,
                        FarmGuid = (Guid)dr["FARMGUID"],
                        WapGuid = (Guid)dr["WAPGUID"],
                        SiteGuid = (Guid)dr["SITEGUID"],
                        WebGuid = (Guid)dr["WEBGUID"],
                        ListGuid = (Guid)dr["LISTGUID"],
                        ItemGuid = (Guid)dr["ITEMGUID"],
                        _Guid = (Guid)dr["GUID"],
                        Type = CoreCommon.xc2string(dr["TYPE"]),
                        Name = CoreCommon.xc2string(dr["NAME"]),
                        Url = CoreCommon.xc2string(dr["URL"]),
                        AllChildren = CoreCommon.xc2Bool(dr["ALLCHILDREN"])
                    });
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
                dbMan.CloseConnection(ConnName);
            }
            return policy;
        }

        /// <summary>
        /// Saves the policy of a ManagePolicy job and registers it on the selection. An existing
        /// policy (PolicyId set) is unregistered and replaced, so the policy gets a new id.
        /// </summary>
        public static void SaveAndRegisterPolicies(PolicyData policy, string taskId, List<PTTreeNode> selection, PTTreeNode common)
        {
            // A saved policy is first unregistered from its stored scope (activate false) and
            // deleted, so the insert below gives it a new id.
            if (policy.PolicyId > 0)
            {
                PolicyData oldPolicy = GetPolicy(policy.PolicyId);
                if (oldPolicy != null)
                {
                    RunPolicyOperation(oldPolicy, taskId, ToSelection(oldPolicy.SelectionNodes), false, false);
                    DeletePolicy(oldPolicy.PolicyId);
                }
            }

            // An empty node list is filled from the selection, so the stored scope matches what
            // gets registered.
            if (policy.SelectionNodes == null || policy.SelectionNodes.Count == 0)
                policy.SelectionNodes = selection.Select(ToDBNode).ToList();
            if (policy.Users == null)
                policy.Users = new List<PolicyUser>();
            // Without an owner, the creator becomes the owner.
            if (string.IsNullOrEmpty(policy.Owner))
                policy.Owner = policy.CreatedBy;

            WebDataManager dbMan = CommonC.OpenAdminConnection(ConnName);
            try
            {
                // The transaction covers only the policy row and its user rows; the old policy's
                // unregistering and deletion above are not part of it.
                dbMan.BeginTransaction(ConnName);
                // The insert's return value becomes the policy's id and is used for the user rows
                // and the operation.
                policy.PolicyId = dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "INSERT_POLICY"), new Dictionary<string, object>()
                {
                    { "@RuleId", policy.RuleId },
                    { "@RuleValue", policy.RuleValue ?? string.Empty },
                    { "@PolicyName", policy.PolicyName ?? string.Empty },
                    { "@LoginName", policy.Owner ?? string.Empty },
                    { "@Active", policy.Active },
                    { "@Prevent", policy.Prevent },
                    { "@EmailNotification", policy.EmailNotification },
                    { "@PolicyNote", policy.PolicyNote ?? string.Empty },
                    { "@SendToViolator", policy.SendToViolator },
                    { "@DynamicContractId", policy.DynamicContractId },
                    { "@User", policy.UpdatedBy ?? policy.Owner ?? string.Empty }
                }, true);
                foreach (PolicyUser user in policy.Users)
                {
                    dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "INSERT_POLICY_USER"), new Dictionary<string, object>()
                    {
                        { "@PolicyId", policy.PolicyId },
                        { "@PolicyUserTypeId", user.PolicyUserTypeId },
                        { "@PolicyUserName", user.PolicyUserName ?? string.Empty },
                        { "@Exclude", user.Exclude }
                    });
                }
                // The commit happens before registering, so the operation finds the policy with
                // its users already stored.
                dbMan.CommitTransaction(ConnName);
            }
            catch
            {
                // Every insert of this save is rolled back, and the exception goes to the caller.
                dbMan.RollbackTransaction(ConnName);
                throw;
            }
            finally
            {
                dbMan.CloseConnection(ConnName);
            }

            // The operation stores one scope row for each web and list it registers the policy on.
            if (policy.Active)
                RunPolicyOperation(policy, taskId, selection, true, true, common);
        }

        /// <summary>
        /// Registers the event receivers of the given policies again on their stored scope.
        /// </summary>
        public static void ReRegisterPolicies(List<string> policyIds, string taskId)
        {
            // Ids are parsed with xc2Int. Missing or inactive policies are skipped, and scope rows
            // are not inserted again because they already exist.
            foreach (string id in policyIds)
            {
                PolicyData policy = GetPolicy(CoreCommon.xc2Int(id));
                if (policy == null || !policy.Active)
                    continue;
                RunPolicyOperation(policy, taskId, ToSelection(policy.SelectionNodes), true, false);
            }
        }

        /// <summary>
        /// Unregisters and deletes the given policies. Ids that are deleted are taken out of the list;
        /// those left could not be deleted.
        /// </summary>
        public static void DeletePoliciesInList(ref List<string> policyIds, string taskId)
        {
            // The loop walks a copy, because ids are removed from policyIds inside the loop and
            // changing a list during its own enumeration throws.
            foreach (string id in policyIds.ToList())
            {
                try
                {
                    PolicyData policy = GetPolicy(CoreCommon.xc2Int(id));
                    if (policy != null)
                    {
                        RunPolicyOperation(policy, taskId, ToSelection(policy.SelectionNodes), false, false);
                        DeletePolicy(policy.PolicyId);
                    }
                    // An id with no stored policy is removed too, since there is nothing left to
                    // delete.
                    policyIds.Remove(id);
                }
                catch (Exception ex)
                {
                    // A failed id is logged and kept in the list, and the loop goes on with the
                    // next one.
                    LoggingUtil.WriteTrace(TraceLevel.Error, xcAdminResources.ErrorDeletingPolicy + " " + id + ": " + ex.ToString(), PolicyTraceSwitch);
                }
            }
        }

        private static void DeletePolicy(int policyId)
        {
            WebDataManager dbMan = CommonC.OpenAdminConnection(ConnName);
            try
            {
                // A single statement on its own connection, outside any transaction.
                dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "DELETE_POLICY"),
                    new Dictionary<string, object>() { { "@PolicyId", policyId } });
            }
            finally
            {
                dbMan.CloseConnection(ConnName);
            }
        }

        private static void RunPolicyOperation(PolicyData policy, string taskId, List<PTTreeNode> selection, bool activate, bool insertScope, PTTreeNode common = null)
        {
            // A policy with no stored nodes gives an empty selection, and nothing is registered or
            // unregistered.
            if (selection.Count == 0)
                return;
            // The callers pass the flags as true/true when saving, true/false when re-registering
            // and false/false before deleting.
            PolicyOperation operation = new PolicyOperation(policy.RuleId)
            {
                Policy = policy,
                PRule = (PolicyRules)policy.RuleId,
                PolicyEvents = GetPolicyEvents(policy.RuleId),
                Activate = activate,
                InsertNodeToXcNodesTbl = insertScope
            };
            // Without a given common node, the common scope is computed from the selection itself.
            if (common == null)
                common = Belvovan.Core.Logic.Selection.SelectionCommon.getCommonScope(selection);
            operation.SetPolicyOperation(taskId, selection, common.guid.ToString(), common.type);
        }

        private static List<SPEventReceiverType> GetPolicyEvents(int ruleId)
        {
            List<SPEventReceiverType> events = new List<SPEventReceiverType>();
            // The event list is filled through the ref argument.
            VersionCompatible.RegisterPolicyEvents(ref events, (PolicyRules)ruleId);
            return events;
        }

        private static PTTreeDBNode ToDBNode(PTTreeNode node)
        {
            // For a node of its own level, an empty level guid is filled with the node's own guid;
            // for example, a WEB node with an empty WEBGUID gets its guid as WebGuid. ItemGuid is
            // not set and stays Guid.Empty.
            return new PTTreeDBNode()
            {
                Id = node.iNodeId,
                ParentId = node.iParentId,
                _Guid = node.guid,
                Type = node.type,
                Name = node.name,
                Url = node.url,
                AllChildren = node.AllChildren,
                FarmGuid = node.FARMGUID,
                WapGuid = node.type == PTTreeNode.ST_WAP && node.WAPGUID == Guid.Empty ? node.guid : node.WAPGUID,
                SiteGuid = node.type == PTTreeNode.ST_SITE && node.SITEGUID == Guid.Empty ? node.guid : node.SITEGUID,
                WebGuid = node.type == PTTreeNode.ST_WEB && node.WEBGUID == Guid.Empty ? node.guid : node.WEBGUID,
                ListGuid = node.getGuid("LISTGUID")
            };
        }

        private static List<PTTreeNode> ToSelection(List<PTTreeDBNode> nodes)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            foreach (PTTreeDBNode db in nodes)
            {
                // Rebuilds the tree node from the stored columns, so a selection read back from
                // the database can be registered or unregistered again.
                PTTreeNode node = new PTTreeNode(db.Id, db._Guid, db.Type, db.Name, db.Url, db.ParentId);
                node.AllChildren = db.AllChildren;
                node.FARMGUID = db.FarmGuid;
                node.WAPGUID = db.WapGuid;
                node.SITEGUID = db.SiteGuid;
                node.WEBGUID = db.WebGuid;
                // The list guid is set only when one was stored, so web-level nodes carry none.
                if (db.ListGuid != Guid.Empty)
                    node.setGuid("LISTGUID", db.ListGuid);
                selection.Add(node);
            }
            return selection;
        }

        private static string GetRuleName(PolicyRules rule)
        {
            string key = GetRuleResourceKey(rule);
            // Rules without a resource key skip the lookup.
            string name = key == null ? null : xcAdminResources.ResourceManager.GetString(key, xcAdminResources.Culture);
            // A missing or empty resource falls back to the enum name with underscores turned into
            // spaces.
            return string.IsNullOrEmpty(name) ? rule.ToString().Replace('_', ' ') : name;
        }

        /// <summary>
        /// The resource key of the task type of a rule ("TaskTypeControl..."); null for the rules
        /// that have none.
        /// </summary>
        private static string GetRuleResourceKey(PolicyRules rule)
        {
            switch (rule)
            {
                case PolicyRules.InhibitCreatingSubsite: return "TaskTypeControlSubsiteCreation";
                case PolicyRules.InhibitCreatingSubsiteForTemplate: return "TaskTypeControlSubsiteCreationInSelectedTemplate";
                case PolicyRules.InhibitCreatingSubsiteForDepth: return "TaskTypeControlSubsiteCreationInCertainDepth";
                case PolicyRules.InhibitDeletingSubsites: return "TaskTypeControlSubsiteDeletion";
                case PolicyRules.InhibitSiteQuota: return "TaskTypeControlSiteQuota";
                case PolicyRules.InhibitDeletingItem: return "TaskTypeControlItemDeletion";
                case PolicyRules.InhibitCustomContentInsertion: return "TaskTypeControlContentInsertion";
                case PolicyRules.InhibitListCreation: return "TaskTypeControlListCreation";
                case PolicyRules.InhibitListDeletion: return "TaskTypeControlListDeletion";
                case PolicyRules.InhibitItemUploadLimit: return "TaskTypeControlDocUploadLimit";
                case PolicyRules.InhibitItemUploadByFileType: return "TaskTypeControlDocumentUploadByFileExtension";
                case PolicyRules.InhibitRoleAssignmentAdding:
                case PolicyRules.InhibitRoleAssignmentDeleting:
                case PolicyRules.InhibitRoleDefinitionAdding:
                case PolicyRules.InhibitRoleDefinitionDeleting:
                case PolicyRules.InhibitRoleDefinitionUpdating:
                case PolicyRules.InhibitGroupAdding:
                case PolicyRules.InhibitGroupDeleting:
                case PolicyRules.InhibitGroupUpdating:
                case PolicyRules.InhibitGroupUserAdding:
                case PolicyRules.InhibitGroupUserDeleting:
                case PolicyRules.InhibitInheritanceBreaking:
                case PolicyRules.InhibitInheritanceResetting:
                    // The key is built from the enum name without its Inhibit prefix; for example,
                    // InhibitGroupAdding gives TaskTypeControlGroupAdding.
                    return "TaskTypeControl" + rule.ToString().Substring("Inhibit".Length);
                // Rules such as the sensitive-content scans have no key, so GetRuleName falls back
                // to the enum name and Violation uses that name as the task type.
                default: return null;
            }
        }

        #endregion

        #region Event receiver checks

        /// <summary>
        /// The policies of the given rules that apply to the user on the web (and on the list, when
        /// given).
        /// </summary>
        private static List<PolicyData> GetApplyingPolicies(SPWeb web, Guid listId, string user, params PolicyRules[] rules)
        {
            // Policies on the web and on the list are merged by policy id, so a policy registered
            // on both is checked once.
            Dictionary<int, int> policies = GetPolicies(web.ID);
            foreach (KeyValuePair<int, int> listPolicy in GetPolicies(listId))
                policies[listPolicy.Key] = listPolicy.Value;

            List<PolicyData> result = new List<PolicyData>();
            foreach (KeyValuePair<int, int> p in policies)
            {
                // The rule is filtered before GetPolicy, so policies of other rules cost no extra
                // queries.
                if (!rules.Contains((PolicyRules)p.Value))
                    continue;
                PolicyData policy = GetPolicy(p.Key);
                // Inactive policies are kept in storage but never count.
                if (policy != null && policy.Active && PolicyAppliesToUser(policy, web, user))
                    result.Add(policy);
            }
            return result;
        }

        /// <summary>
        /// A policy without users, or with "restrict all", applies to everyone; otherwise to the users
        /// it names (login, claim, SharePoint group, AD group, permission level). An excluding entry
        /// that matches wins.
        /// </summary>
        private static bool PolicyAppliesToUser(PolicyData policy, SPWeb web, string user)
        {
            // With no including entries the policy starts as applying; for example, a policy with
            // a single excluding user applies to everyone else.
            bool applies = policy.Users.Count(u => !u.Exclude) == 0;
            foreach (PolicyUser pu in policy.Users)
            {
                // RestrictAll matches any user, so an excluding RestrictAll entry excludes
                // everyone.
                bool match = pu.PolicyUserTypeId == (int)PolicyUserTypes.RestrictAll || UserMatches(pu, web, user);
                // A matching exclusion ends the check whatever its position; for example, a policy
                // that includes group G and excludes user U does not apply to U, even when U is in
                // G.
                if (match && pu.Exclude)
                    return false;
                if (match)
                    applies = true;
            }
            return applies;
        }

        private static bool UserMatches(PolicyUser pu, SPWeb web, string user)
        {
            // Both sides are lower-cased, so every comparison below ignores case.
            string name = (pu.PolicyUserName ?? string.Empty).ToLower();
            string login = (user ?? string.Empty).ToLower();
            try
            {
                switch ((PolicyUserTypes)pu.PolicyUserTypeId)
                {
                    case PolicyUserTypes.User:
                    case PolicyUserTypes.Claim:
                        // The endsWith tests let a claim login ending in "|" plus a bare name
                        // match that bare name, and the reverse.
                        return login == name || login.EndsWith("|" + name) || name.EndsWith("|" + login);
                    case PolicyUserTypes.SPGroup:
                    case PolicyUserTypes.GroupPicker:
                        // The first site group with a matching name decides, and only its direct
                        // users are compared.
                        foreach (SPGroup group in web.SiteGroups)
                        {
                            if (group.Name.ToLower() == name)
                                return group.Users.Cast<SPUser>().Any(u => u.LoginName.ToLower() == login);
                        }
                        return false;
                    case PolicyUserTypes.ADGroup:
                        // An AD group matches by its full name or by the part after the backslash.
                        return CoreCommon.GetUserGroups(user).Any(g => g.ToLower() == name || g.ToLower().EndsWith("\\" + name));
                    case PolicyUserTypes.PermissionLevels:
                        // Only assignments that bind the named permission level count. A member
                        // that is a user or a SharePoint group is compared; any other member never
                        // matches.
                        foreach (SPRoleAssignment ra in web.RoleAssignments)
                        {
                            if (!ra.RoleDefinitionBindings.Cast<SPRoleDefinition>().Any(rd => rd.Name.ToLower() == name))
                                continue;
                            SPUser spUser = ra.Member as SPUser;
                            SPGroup spGroup = ra.Member as SPGroup;
                            if ((spUser != null && spUser.LoginName.ToLower() == login) ||
                                (spGroup != null && spGroup.Users.Cast<SPUser>().Any(u => u.LoginName.ToLower() == login)))
                                return true;
                        }
                        return false;
                }
            }
            catch (Exception ex)
            {
                // An entry that fails to check is logged and treated as not matching.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Policy user " + pu.PolicyUserName + " not checked: " + ex.Message, PolicyTraceSwitch);
            }
            // User types not handled above never match.
            return false;
        }

        /// <summary>
        /// Records the violation in the task log and tells whether the action is to be cancelled (the
        /// policy prevents, not only reports).
        /// </summary>
        private static bool Violation(PolicyData policy, string user, string url)
        {
            string key = GetRuleResourceKey((PolicyRules)policy.RuleId);
            // Rules with a resource key log under that key plus "Violation"; the others log under
            // the enum name.
            string taskType = key == null ? ((PolicyRules)policy.RuleId).ToString() : key + "Violation";
            string message = "Policy \"" + policy.PolicyName + "\" (" + GetRuleName((PolicyRules)policy.RuleId) + ") violated by " + user + " on " + url;
            LoggingUtil.WriteTrace(TraceLevel.Info, message, PolicyTraceSwitch);
            try
            {
                // The message is escaped because policy names and URLs can hold characters that
                // would break the XML.
                string xml = string.Format("<UserData><TopInfo><operation>{0}</operation></TopInfo></UserData>", System.Security.SecurityElement.Escape(message));
                // Each violation is written as its own task entry under a new id.
                OperationBase.TaskWriter.WriteTaskInfo(Guid.NewGuid().ToString(), xml, user, taskType);
            }
            catch (Exception ex)
            {
                // A failure to write the task leaves the answer below unchanged.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Policy violation not logged: " + ex.Message, PolicyTraceSwitch);
            }
            // A report-only policy is logged but does not cancel the action.
            return policy.Prevent;
        }

        /// <summary>
        /// Runs the check on the web (and list) and answers whether to cancel.
        /// </summary>
        private static bool Check(Guid siteId, Guid webId, Guid listId, string user, Func<SPWeb, PolicyData, bool> isViolation, params PolicyRules[] rules)
        {
            // Stays false when anything throws, so a failed check lets the action go ahead.
            bool cancel = false;
            try
            {
                // With no web id, OpenWeb() is called without an id.
                using (SPSite site = new SPSite(siteId))
                using (SPWeb web = webId == Guid.Empty ? site.OpenWeb() : site.OpenWeb(webId))
                {
                    foreach (PolicyData policy in GetApplyingPolicies(web, listId, user, rules))
                    {
                        // && runs Violation only after the predicate reports a breach. The loop
                        // does not stop at the first cancel, so every applying violation is
                        // recorded.
                        if (isViolation(web, policy) && Violation(policy, user, web.Url))
                            cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Policy check failed: " + ex.ToString(), PolicyTraceSwitch);
            }
            return cancel;
        }

        private static bool ValueListContains(string ruleValue, string value)
        {
            // An empty rule value matches any value.
            if (string.IsNullOrEmpty(ruleValue))
                return true;
            // Entries are split on commas and semicolons, trimmed and stripped of leading dots,
            // then compared ignoring case; for example, ".PDF; docx" contains "pdf" and ".docx".
            return ruleValue.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(v => string.Equals(v.Trim().TrimStart('.'), (value ?? string.Empty).Trim().TrimStart('.'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts the ancestors: a root web is 0 and its child is 1.
        /// </summary>
        private static int WebDepth(SPWeb web)
        {
            int depth = 0;
            for (SPWeb parent = web.ParentWeb; parent != null; parent = parent.ParentWeb)
                depth++;
            return depth;
        }

        public static bool CPPolicyEventReceiverWebAdding(string user, Guid siteId, Guid parentWebId)
        {
            // A plain subsite rule always counts as a breach. For the depth rule, with a RuleValue
            // of 2, a parent at depth 2 gives a new web at depth 3, which is a breach, while a
            // parent at depth 1 gives 2, which is allowed.
            return Check(siteId, parentWebId, Guid.Empty, user, (web, policy) =>
                policy.RuleId != (int)PolicyRules.InhibitCreatingSubsiteForDepth ||
                WebDepth(web) + 1 > CoreCommon.xc2Int(policy.RuleValue),
                PolicyRules.InhibitCreatingSubsite, PolicyRules.InhibitCreatingSubsiteForDepth);
        }

        public static bool CPPolicyEventReceiverWebDeleting(string user, Guid siteId, Guid webId)
        {
            // Every applying deletion policy counts as a breach.
            return Check(siteId, webId, Guid.Empty, user, (web, policy) => true, PolicyRules.InhibitDeletingSubsites);
        }

        /// <summary>
        /// A new web under a web whose policies cover its children: a web of a template the parent's
        /// policy forbids is deleted; otherwise the parent's policies are stored for the new web and
        /// its receivers registered, so they apply there too. Returns the message of a deletion.
        /// </summary>
        public static string CPPolicyEventReceiverWebProvisioned(string user, Guid siteId, Guid parentWebId, Guid currentWebId)
        {
            // Stays empty unless a web is deleted.
            string message = string.Empty;
            try
            {
                using (SPSite site = new SPSite(siteId))
                using (SPWeb parent = site.OpenWeb(parentWebId))
                using (SPWeb web = site.OpenWeb(currentWebId))
                {
                    // The template is checked in its full form (template#configuration) and,
                    // below, by its name alone.
                    string template = web.WebTemplate + "#" + web.Configuration;
                    // Only the parent web's policies are read; the new web has none of its own
                    // yet.
                    foreach (KeyValuePair<int, int> p in GetPolicies(parentWebId))
                    {
                        PolicyData policy = GetPolicy(p.Key);
                        if (policy == null || !policy.Active)
                            continue;
                        if (policy.RuleId == (int)PolicyRules.InhibitCreatingSubsiteForTemplate)
                        {
                            // The web is deleted only when Violation says to cancel, so a
                            // report-only template policy just logs it.
                            if (PolicyAppliesToUser(policy, parent, user) &&
                                (ValueListContains(policy.RuleValue, template) || ValueListContains(policy.RuleValue, web.WebTemplate)) &&
                                Violation(policy, user, web.Url))
                            {
                                message = "Policy \"" + policy.PolicyName + "\" does not allow sites of template " + template + ". " + web.Url + " is deleted.";
                                // Returning here skips the remaining policies, because the web no
                                // longer exists.
                                web.Delete();
                                return message;
                            }
                        }
                        // Only policies with a node covering all children are extended to the new
                        // web.
                        if (!policy.SelectionNodes.Any(n => n.AllChildren))
                            continue;

                        // The new node also has AllChildren set, so webs created under it will
                        // inherit the policy in turn.
                        PTTreeDBNode node = new PTTreeDBNode()
                        {
                            _Guid = web.ID, Type = "WEB", Name = web.Title, Url = web.Url, AllChildren = true,
                            FarmGuid = site.WebApplication.Farm.Id, WapGuid = site.WebApplication.Id, SiteGuid = site.ID, WebGuid = web.ID
                        };
                        WebDataManager dbMan = CommonC.OpenAdminConnection(ConnName);
                        try
                        {
                            // InsertPolicyScope reads only PolicyId and SelectionNodes, so a
                            // minimal PolicyData is enough. This insert runs outside a
                            // transaction.
                            InsertPolicyScope(new PolicyData(policy.PolicyId) { SelectionNodes = new List<PTTreeDBNode>() { node } }, dbMan);
                        }
                        finally
                        {
                            dbMan.CloseConnection(ConnName);
                        }
                        RegisterWebReceivers(web, policy.RuleId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the empty message tells the caller that nothing was
                // deleted.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Policy web provisioned failed: " + ex.ToString(), PolicyTraceSwitch);
            }
            return message;
        }

        /// <summary>
        /// The receivers of a rule on a web, as the policy operation registers them on the webs of a
        /// scope with children.
        /// </summary>
        private static void RegisterWebReceivers(SPWeb web, int ruleId)
        {
            // Unsafe updates are enabled only for the changes below and switched off after Update.
            web.AllowUnsafeUpdates = true;
            // Content rules register the list-added receiver, so lists created later get their
            // receivers through CPPolicyEventReceiverListAdded.
            if (ruleId == (int)PolicyRules.InhibitSiteQuota || ruleId == (int)PolicyRules.InhibitDeletingItem || ruleId == (int)PolicyRules.InhibitCustomContentInsertion || ruleId == (int)PolicyRules.InhibitItemUploadLimit || ruleId == (int)PolicyRules.InhibitItemUploadByFileType)
                VersionCompatible.RegisterPolicyEventListAdded(web, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_LIST_RECEIVER);
            else if (ruleId == (int)PolicyRules.InhibitListCreation)
                VersionCompatible.RegisterPolicyEventListAdded(web, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_LIST_RECEIVER_LIST_CREATION);
            else if (ruleId == (int)PolicyRules.InhibitListDeletion)
                VersionCompatible.RegisterPolicyEventListAdded(web, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_LIST_RECEIVER_LIST_DELETION);
            else if (ruleId >= (int)PolicyRules.InhibitRoleAssignmentAdding && ruleId <= (int)PolicyRules.InhibitInheritanceResetting)
            {
                foreach (SPEventReceiverType type in GetPolicyEvents(ruleId))
                    web.EventReceivers.Add(type, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_SECURITY_RECEIVER);
            }
            else
            {
                // For the other rules, only the web-level events of the rule are registered on the
                // web.
                foreach (SPEventReceiverType type in GetPolicyEvents(ruleId))
                {
                    if (VersionCompatible.IsWebLevelEvent(type))
                        web.EventReceivers.Add(type, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_WEB_RECEIVER);
                }
            }
            // Always registered, so webs created under this one are handled by
            // CPPolicyEventReceiverWebProvisioned too.
            VersionCompatible.RegisterPolicyEvenWebProvisioned(web, PolicyOperation.ASSEMBLY_NAME, PolicyOperation.CLASS_NAME_WEB_RECEIVER);
            web.Update();
            web.AllowUnsafeUpdates = false;
        }

        public static bool CPPolicyEventReceiverListAdding(string user, Guid siteId, Guid webId, int listTemplateId)
        {
            // The list template id is compared as text against the rule value, so an empty rule
            // value blocks every template.
            return Check(siteId, webId, Guid.Empty, user, (web, policy) => ValueListContains(policy.RuleValue, listTemplateId.ToString()),
                PolicyRules.InhibitListCreation);
        }

        /// <summary>
        /// A new list on a web with content or list policies gets the list receivers of those policies.
        /// </summary>
        public static void CPPolicyEventReceiverListAdded(string user, Guid siteId, Guid webId, Guid listId)
        {
            try
            {
                using (SPSite site = new SPSite(siteId))
                using (SPWeb web = site.OpenWeb(webId))
                {
                    // An unknown list id throws, and the outer catch logs it.
                    SPList list = web.Lists[listId];
                    web.AllowUnsafeUpdates = true;
                    // Only policies registered on the web are read; Distinct keeps the same rule
                    // from being registered twice.
                    foreach (int ruleId in GetPolicies(webId).Values.Distinct())
                    {
                        foreach (SPEventReceiverType type in GetPolicyEvents(ruleId))
                        {
                            // The receiver classes the policy operation registers on the lists of its scope.
                            string className = ruleId == (int)PolicyRules.InhibitItemUploadLimit ? PolicyOperation.CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT :
                                ruleId == (int)PolicyRules.InhibitItemUploadByFileType ? PolicyOperation.CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT :
                                type.ToString().StartsWith("Item") ? PolicyOperation.CLASS_NAME_ITEM_RECEIVER :
                                type == SPEventReceiverType.ListDeleting ? PolicyOperation.CLASS_NAME_LIST_RECEIVER_LIST_DELETION : null;
                            // Events that map to no receiver class are skipped.
                            if (className != null)
                                list.EventReceivers.Add(type, PolicyOperation.ASSEMBLY_NAME, className);
                        }
                    }
                    web.AllowUnsafeUpdates = false;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Policy list added failed: " + ex.ToString(), PolicyTraceSwitch);
            }
        }

        public static bool CPPolicyEventReceiverListDeleting(string user, Guid siteId, Guid webId, Guid listId, int listTemplateId)
        {
            // The list id is passed so that policies registered on the list itself are checked
            // too.
            return Check(siteId, webId, listId, user, (web, policy) => ValueListContains(policy.RuleValue, listTemplateId.ToString()),
                PolicyRules.InhibitListDeletion);
        }

        /// <summary>
        /// fileAttribute is the size in bytes (upload limit and site quota rules, limits in MB) or the
        /// file extension (file type rule), as the receiver sends it.
        /// </summary>
        public static bool CPPolicyEventReceiverItemAdding(string user, Guid siteId, Guid webId, Guid listId, string fileAttribute)
        {
            return Check(siteId, webId, listId, user, (web, policy) =>
            {
                switch ((PolicyRules)policy.RuleId)
                {
                    // The rule value is in MB: for example, a value of 10 allows 10485760 bytes,
                    // so an 11000000-byte file is a breach. A size that does not parse is not a
                    // breach.
                    case PolicyRules.InhibitItemUploadLimit:
                        decimal size;
                        return decimal.TryParse(fileAttribute, out size) && size > CoreCommon.xc2Int(policy.RuleValue) * 1024m * 1024m;
                    case PolicyRules.InhibitSiteQuota:
                        decimal added;
                        // The site's current storage plus the new file is compared with the quota
                        // in MB.
                        return decimal.TryParse(fileAttribute, out added) && web.Site.Usage.Storage + added > CoreCommon.xc2Int(policy.RuleValue) * 1024m * 1024m;
                    case PolicyRules.InhibitItemUploadByFileType:
                        decimal notExtension;
                        // An attribute that parses as a number is a size, not an extension, so it
                        // never matches. An empty rule value means no breach here, although
                        // ValueListContains alone would match anything.
                        return !decimal.TryParse(fileAttribute, out notExtension) && !string.IsNullOrEmpty(policy.RuleValue) && ValueListContains(policy.RuleValue, fileAttribute);
                    default:
                        // InhibitCustomContentInsertion counts any added item as a breach.
                        return true;
                }
            }, PolicyRules.InhibitSiteQuota, PolicyRules.InhibitCustomContentInsertion, PolicyRules.InhibitItemUploadLimit, PolicyRules.InhibitItemUploadByFileType);
        }

        /// <summary>
        /// Nothing to cancel once an item is added; the content policies only record it.
        /// </summary>
        public static bool CPPolicyEventReceiverItemAdded(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            // The check runs only so that Violation records each applying scan policy; its result
            // is ignored.
            Check(siteId, webId, listId, user, (web, policy) => true, PolicyRules.ScanItemSensitiveContentAdded);
            return false;
        }

        public static bool CPPolicyEventReceiverItemUpdating(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            // Updates are never checked or cancelled.
            return false;
        }

        public static bool CPPolicyEventReceiverItemUpdated(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, int objType)
        {
            Check(siteId, webId, listId, user, (web, policy) => true, PolicyRules.ScanItemSensitiveContentUpdated);
            return false;
        }

        public static bool CPPolicyEventReceiverItemDeleting(string user, Guid siteId, Guid webId, Guid listId, Guid itemId, int objType)
        {
            // Any applying deletion policy cancels the deletion.
            return Check(siteId, webId, listId, user, (web, policy) => true, PolicyRules.InhibitDeletingItem);
        }

        public static bool CPPolicyEventReceiverItemAttachmentAdding(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId)
        {
            return Check(siteId, webId, listId, user, (web, policy) => true, PolicyRules.InhibitCustomContentInsertion);
        }

        public static bool CPPolicyEventReceiverItemAttachmentAdded(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, string attchUrl)
        {
            // Added attachments are never checked.
            return false;
        }

        public static bool CPPolicyEventReceiverItemAttachmentDeleting(string user, Guid siteId, Guid webId, Guid listId, Guid listItemId, string attchUrl)
        {
            // Deleting an attachment is checked against the same rule as deleting an item.
            return Check(siteId, webId, listId, user, (web, policy) => true, PolicyRules.InhibitDeletingItem);
        }

        /// <summary>
        /// Security events (role assignments and definitions, groups and their users, inheritance) of
        /// the web, or of the list at listUrl.
        /// </summary>
        public static bool CPPolicySecurityEventReceiver(string user, Guid siteId, Guid webId, string listUrl, PolicyRules rule)
        {
            // Stays empty when there is no list URL or the lookup fails, so only the web's
            // policies are checked.
            Guid listId = Guid.Empty;
            if (!string.IsNullOrEmpty(listUrl))
            {
                try
                {
                    using (SPSite site = new SPSite(siteId))
                    using (SPWeb web = site.OpenWeb(webId))
                    {
                        listId = web.GetList(listUrl).ID;
                    }
                }
                catch (Exception ex)
                {
                    // A list that cannot be found is logged at the verbose level only, and the
                    // check still runs at web level.
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Policy list " + listUrl + " not found: " + ex.Message, PolicyTraceSwitch);
                }
            }
            // The caller passes the single rule of the event, and every applying policy of that
            // rule counts as a breach.
            return Check(siteId, webId, listId, user, (web, policy) => true, rule);
        }

        #endregion
    }
}
