/*
 * Registers or removes policy event receivers on webs, lists and items, and records each touched
 * scope as a policy node in the database. SetPolicyOperation creates the Traverse held in trv,
 * picks web or list depth from the rule, and hands this instance to TraverseFarmbyTypeGuid.
 * ProcessWebAction and ProcessListAction first check that the policy owner holds ManageWeb and
 * then call the Activate*EventReceiver helpers; ProcessListItemAction records and registers items
 * directly. Activate decides the direction: true adds receivers through the RegisterEvents
 * overloads and InsertNodeIntoDB, false calls DeleteRegisteredEvents, which keeps event types
 * still needed by other policies on the same scope. Policy, PolicyEvents and trv are shared state
 * that must be set before any handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Diagnostics;
using galsaRio;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.Lib;
using System.Diagnostics.CodeAnalysis;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Configured through public fields and properties rather than constructor arguments; the rule
    /// id given to the constructor only sets traversal flags.
    /// </summary>
    public class PolicyOperation : OperationBase
    {
        /// <summary>
        /// Strong name of the assembly holding the receiver classes below; each EventReceivers.Add
        /// call here pairs it with one of the class-name constants.
        /// </summary>
        public const string ASSEMBLY_NAME = "xcCPPolicy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f6ebd95f5aa3a9ee";
        public const string CLASS_NAME_WEB_RECEIVER = "xcCPPolicy.ControlPointPolicyEventReceiver"; // web provisioned + web level
        public const string CLASS_NAME_LIST_RECEIVER = "xcCPPolicy.ControlPointPolicyListEventReceiver"; // list item level events
        public const string CLASS_NAME_ITEM_RECEIVER = "xcCPPolicy.ControlPointPolicyItemEventReceiver"; // item level
        /// <summary>
        /// Within this class the item-deletion, content-insertion and list-added class names are
        /// only matched by name in DeleteRegisteredEvents; no Add call here uses them.
        /// </summary>
        public const string CLASS_NAME_LIST_RECEIVER_ITEM_DELETION = "xcCPPolicy.ControlPointPolicyListEventReceiverItemDeletion";
        public const string CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION = "xcCPPolicy.ControlPointPolicyListEventReceiverContentInsertion";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_CREATION = "xcCPPolicy.ControlPointPolicyListCreationEventReceiver";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_DELETION = "xcCPPolicy.ControlPointPolicyListDeletionEventReceiver";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_ADDED = "xcCPPolicy.ControlPointPolicyListAddedEventReceiver";
        public const string CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT = "xcCPPolicy.ControlPointPolicyListItemSizeLimit";
        public const string CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT = "xcCPPolicy.ControlPointPolicyListItemExtensionLimit";
        /// <summary>
        /// Added on webs for role, group and inheritance rules, and on a list's parent web when a
        /// list-scoped rule includes security event types.
        /// </summary>
        public const string CLASS_NAME_SECURITY_RECEIVER = "xcCPPolicy.ControlPointPolicySecurityEventReceiver";
        /// <summary>
        /// Event types this policy covers; the register methods iterate it to add receivers and
        /// DeleteRegisteredEvents iterates it to pick what to remove. It has no initializer, so
        /// callers must assign it before any pass, or the foreach loops throw.
        /// </summary>
        public List<SPEventReceiverType> PolicyEvents;

        public galsaRio.Logic.PolicyRules PRule;
        /// <summary>
        /// The policy being applied: RuleId drives every branch below, Owner feeds the permission
        /// check, PolicyId identifies it in the database and SelectionNodes decides whether a web
        /// counts as covering its children. It is dereferenced without null checks.
        /// </summary>
        public galsaRio.Logic.PolicyData Policy;

        /// <summary>
        /// Requests unsafe updates and turns off parallel processing. ProcessLists is set only for
        /// the content and scan rules listed here; for any other rule id it keeps its base class
        /// value.
        /// </summary>
        public PolicyOperation(int policyRuleId)
        {
            ReqAllowUnsafeUpdates = true;


            // if policy rule id is content 
            if (policyRuleId == (int)PolicyRules.InhibitSiteQuota || policyRuleId == (int)PolicyRules.InhibitDeletingItem || policyRuleId == (int)PolicyRules.InhibitCustomContentInsertion || policyRuleId == (int)PolicyRules.InhibitListDeletion || policyRuleId == (int)PolicyRules.InhibitItemUploadLimit || policyRuleId == (int)PolicyRules.ScanItemSensitiveContentAdded || policyRuleId == (int)PolicyRules.ScanItemSensitiveContentUpdated || policyRuleId == (int)PolicyRules.InhibitItemUploadByFileType)
            {
                ProcessLists = true;
            }
            AllowParallelProcessing = false;
        }

        /// <summary>
        /// Leaves every setting at its base class default; the caller must fill Policy,
        /// PolicyEvents and the flags itself.
        /// </summary>
        public PolicyOperation()
        {

        }
        /// <summary>
        /// True adds receivers and records scopes; false removes receivers on the web and list
        /// paths and makes ProcessListItemAction do nothing.
        /// </summary>
        public bool Activate { get; set; }
        /// <summary>
        /// Gates InsertNodeIntoDB; when false, activation adds receivers without writing any scope
        /// row.
        /// </summary>
        public bool InsertNodeToXcNodesTbl { get; set; }


        /// <summary>
        /// Handles one web: after the owner permission check, applies or removes web-level
        /// receivers. continueToNext is not changed here.
        /// </summary>
        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
   
            AllowParallelProcessing = false;
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Process web action is invoked. web Url=" + web.Url, PolicyActions.PolicyTraceSwitch);

            // A failed owner check returns before the elevated block, so nothing on the web is
            // modified.
            if (!CheckPolicyOwnerPermission(web))
                return;

            // The receiver change and web.Update run elevated, with unsafe updates turned on only
            // around them. ActivateWebEventReceiver catches its own exceptions, so Update still
            // runs and the flag is still reset after a failed registration.
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                web.AllowUnsafeUpdates = true;
                ActivateWebEventReceiver(web, Activate);
                web.Update();
                web.AllowUnsafeUpdates = false;
            });
        }

        /// <summary>
        /// check policy owner permission against 3 cases: 1. encode name 2. dec name 3. get name
        /// </summary>
        private bool CheckPolicyOwnerPermission(SPWeb web)
        {
            // Picks the login to test. On SharePoint 2010 and later the owner name is first
            // decoded from claims form; when claims are enabled for the web and the decoded name
            // is not itself a claim, the encoded claim form is tested. Earlier versions test the
            // stored owner name unchanged.
            string nameToUse = null;

            if (Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14) // sp2010
            {
                string deCodeName = SPAccessCore.CoreSPCompatible.DeClaimName(web, Policy.Owner);
                nameToUse = deCodeName;

                // In this branch, if the encoded check returns false, control skips the decoded
                // retry and goes straight to the refusal; the decoded name is retried only when
                // the encoded check throws.
                if (Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(web.Url) && !Logic.CommonProcessing.VersionCompatible.IsUserAClaim(deCodeName))
                {
                    nameToUse = Logic.CommonProcessing.VersionCompatible.GetEncodedClaimUser(deCodeName); 
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Encoded User name: " + nameToUse, PolicyActions.PolicyTraceSwitch);

                    bool hasPermission = false;
                    // user is not allowed to register a policy if he/she does not have Manage Web permission
                    try
                    {
                        // A true result here or from the retry returns at once, so the shared
                        // check further down never runs for this branch.
                        if (web.DoesUserHavePermissions(nameToUse, SPBasePermissions.ManageWeb))
                        {
                            hasPermission = true;
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User " + nameToUse + " does not have manage web permission on " + web.Url + ". Please run SharePoint hotfix http://support.microsoft.com/kb/2028568" + e.ToString(), PolicyActions.PolicyTraceSwitch);

                        // Try to use the name returned from sharepoint
                        try
                        {
                            // Second attempt with the decoded name; an exception here is swallowed
                            // and treated as no permission.
                            if (web.DoesUserHavePermissions(deCodeName, SPBasePermissions.ManageWeb))
                            {
                                hasPermission = true;
                                return true;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Reached when neither attempt returned true; logs and writes a non-error task
                    // detail before refusing.
                    if (!hasPermission)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User " + Policy.Owner +
                            " does not have manage web permission on " + web.Url, PolicyActions.PolicyTraceSwitch);

                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, "Policy owner " + Policy.Owner +
                            " does NOT have permission to register a policy.", false);

                        return false;
                    }
                }
            }
            else
            {
                nameToUse = Policy.Owner;
            }
            // Shared check for pre-2010 farms, for claims-disabled web applications and for names
            // already in claim form. A false result and an exception both refuse registration and
            // leave a task detail, the exception case with a longer message.
            try
            {        
                if (!web.DoesUserHavePermissions(nameToUse, SPBasePermissions.ManageWeb))
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User " + nameToUse +
                        " does not have manage web permission on " + web.Url, PolicyActions.PolicyTraceSwitch);
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, "Policy owner " + nameToUse +
                        " does NOT have permission to register a policy.", false);
                    return false;
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User " + nameToUse +
                        " does not have manage web permission on " + web.Url + ". Please run SharePoint hotfix http://support.microsoft.com/kb/2028568" + e.ToString(), PolicyActions.PolicyTraceSwitch);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, "User " + nameToUse +
                    " does not have manage web permission on " + web.Url + ". Please run hotfix http://support.microsoft.com/kb/2028568 or later service pack.", false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Applies list receivers for content, scan and list-scoped security rules; any other rule
        /// returns with no work. The owner check runs against the list's parent web, once per list.
        /// </summary>
        public override void ProcessListAction(SPList list)
        {
            // This is to push the policies down onto new lists created after the original pass through
            if (Policy.RuleId == (int)PolicyRules.InhibitSiteQuota || Policy.RuleId == (int)PolicyRules.InhibitDeletingItem || Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion || Policy.RuleId == (int)PolicyRules.InhibitListDeletion || Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit || Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType
                || Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding || Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting || Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking || Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentAdded || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentUpdated)
            {
                SPWeb web = list.ParentWeb;

                if (!CheckPolicyOwnerPermission(web))
                    return;

                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Registering list event, rule id= " + Policy.RuleId, PolicyActions.PolicyTraceSwitch);
                    // Unsafe updates stay on across ActivateListEventReceiver and the parent web
                    // Update because RegisterEvents(SPList) sets the flag before each add but
                    // never clears it; it is cleared here afterwards.
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    ActivateListEventReceiver(list, Activate);
                    list.ParentWeb.Update(); // Need to reload this web object in the catch all event receiver on list added
                    list.ParentWeb.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Records the item as a policy scope and adds the item receiver class to its parent list
        /// for each item-level event type in PolicyEvents. Unlike the web and list handlers it runs
        /// no owner check, and it does nothing when Activate is false. The trv parameter, not the
        /// field, supplies the task id for the log line.
        /// </summary>
        public override void ProcessListItemAction(SPListItem item, SPUser spuser, Traverse trv, List<object> Additions)
        {
            SPWeb web = item.Web;
            SPSite site = web.Site;

            if (Activate)
            {
                // insert into xc_nodes table here
                if (trv.currentSelection.AllChildren)
                {
                    InsertNodeIntoDB(web, item.ParentList, item, true);
                }
                else
                {
                    InsertNodeIntoDB(web, item.ParentList, item, false);
                }

                // Example: PolicyEvents {ItemDeleting, ListDeleting} adds only an ItemDeleting
                // receiver on the parent list; non-item types are skipped here.
                foreach (SPEventReceiverType type in PolicyEvents)
                {
                    if ((int)SPEventReceiverType.ItemAdding == (int)type ||
                        (int)SPEventReceiverType.ItemAdded == (int)type ||
                        (int)SPEventReceiverType.ItemAttachmentAdded == (int)type ||
                        (int)SPEventReceiverType.ItemAttachmentAdding == (int)type ||
                        (int)SPEventReceiverType.ItemDeleted == (int)type ||
                        (int)SPEventReceiverType.ItemDeleting == (int)type ||
                        (int)SPEventReceiverType.ItemUpdated == (int)type ||
                        (int)SPEventReceiverType.ItemUpdating == (int)type ||
                        (int)SPEventReceiverType.ItemAttachmentDeleted == (int)type ||
                        (int)SPEventReceiverType.ItemAttachmentDeleting == (int)type)
                    {
                        // register the event handler at the right level
                        item.ParentList.EventReceivers.Add(type,
                            ASSEMBLY_NAME,
                            CLASS_NAME_ITEM_RECEIVER);
                    }
                }

                string log = "Policy \"" + Policy.PolicyName + "\" is registered. (" + item.Name + ")";
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, item.ParentList, log, false);
            }
        }


        /// <summary>
        /// Activation first works out whether this web is covered by a selection node that includes
        /// children, then records the web and registers receivers; deactivation removes receivers
        /// only for a subset of rules. Any exception becomes an error task detail rather than being
        /// thrown.
        /// </summary>
        private void ActivateWebEventReceiver(SPWeb web, bool activate)
        {
            // activate an event receiver for all web operations at all levels
            try
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "True if registering events= " +
                    activate.ToString() + ", for " + web.Url, PolicyActions.PolicyTraceSwitch);

                string log;
                if (activate)
                {
                    bool isParent = false;
                    // check if the web is a parent website.  checking TYPE = SITE is sufficent for 2007, but needs
                    // and additional check fo 2010, since the url '/' is NOT listed as a web guid

                    SPSite thisSite = web.Site;
                    {
                        // Looks for a node that covers this web with AllChildren set: a WEB node
                        // for this web or one accepted by IsParentWebHasThisID, its site
                        // collection, its web application, or any FARM node. Example: a SITE node
                        // with AllChildren true and SiteGuid equal to web.Site.ID sets isParent;
                        // the same node with AllChildren false does not. The first match ends the
                        // scan.
                        foreach (PTTreeDBNode node in Policy.SelectionNodes)
                        {
                            if (node.Type == "WEB")
                            {
                                // WEB nodes without AllChildren never make the web a parent, even
                                // when the guid matches.
                                if (!node.AllChildren)
                                {
                                    continue;
                                }

                                if (node.WebGuid == web.ID)
                                {
                                    isParent = true;
                                    break;
                                }
                                else
                                {
                                    bool isParentWeb = false;

                                    // When the node's guid differs from web.ID, the out flag from
                                    // PolicyActions.IsParentWebHasThisID decides whether the node
                                    // still covers this web.
                                    PolicyActions.IsParentWebHasThisID(web, node.WebGuid, out isParentWeb);

                                    if (isParentWeb)
                                    {
                                        isParent = true;
                                        break;
                                    }
                                }
                            }
                            else if (node.Type == "SITE")
                            {
                                if (node.SiteGuid == thisSite.ID &&
                                    node.AllChildren)
                                {
                                    isParent = true;
                                    break;
                                }
                            }
                            else if (node.Type == "WAP")
                            {
                                if (node.WapGuid == thisSite.WebApplication.Id &&
                                    node.AllChildren)
                                {
                                    isParent = true;
                                    break;
                                }
                            }
                            else if (node.Type == "FARM")
                            {
                                if (node.AllChildren)
                                {
                                    isParent = true;
                                    break;
                                }
                            }
                        }
                    }
               

                    // insert new node into xc_nodes table here

                    if (Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding || 
                        Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting || 
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionAdding || 
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionDeleting || 
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionUpdating || 
                        Policy.RuleId == (int)PolicyRules.InhibitGroupAdding || 
                        Policy.RuleId == (int)PolicyRules.InhibitGroupDeleting || 
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUpdating || 
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUserAdding || 
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUserDeleting || 
                        Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking || 
                        Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsite ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsiteForDepth ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsiteForTemplate ||
                        Policy.RuleId == (int)PolicyRules.InhibitDeletingSubsites ||
                        Policy.RuleId == (int)PolicyRules.InhibitSiteQuota ||
                        Policy.RuleId == (int)PolicyRules.InhibitDeletingItem ||
                        Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion ||
                        Policy.RuleId == (int)PolicyRules.InhibitListCreation ||
                        Policy.RuleId == (int)PolicyRules.InhibitListDeletion ||
                        Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit ||
                        Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType
                        )
                    {                        
                        // The web is stored as a scope only when the current selection is not a
                        // list, library or item; those selections are recorded by
                        // ActivateListEventReceiver or ProcessListItemAction. isParent becomes the
                        // stored AllChildren flag.
                        if (this.trv.currentSelection.type != "LIB" && this.trv.currentSelection.type != "LIST" && this.trv.currentSelection.type != "LISTITEM")
                        {
                            InsertNodeIntoDB(web, null, null, isParent);
                        }
                    }
                    
                    // register policy events
                    if (Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding ||
                        Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting ||
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionAdding ||
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionDeleting ||
                        Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionUpdating ||
                        Policy.RuleId == (int)PolicyRules.InhibitGroupAdding ||
                        Policy.RuleId == (int)PolicyRules.InhibitGroupDeleting ||
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUpdating ||
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUserAdding ||
                        Policy.RuleId == (int)PolicyRules.InhibitGroupUserDeleting ||
                        Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking ||
                        Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsite ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsiteForDepth ||
                        Policy.RuleId == (int)PolicyRules.InhibitCreatingSubsiteForTemplate ||
                        Policy.RuleId == (int)PolicyRules.InhibitDeletingSubsites ||
                        Policy.RuleId == (int)PolicyRules.InhibitSiteQuota ||
                        Policy.RuleId == (int)PolicyRules.InhibitDeletingItem ||
                        Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion ||
                        Policy.RuleId == (int)PolicyRules.InhibitListCreation ||
                        Policy.RuleId == (int)PolicyRules.InhibitListDeletion ||
                        Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit ||
                        Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType
                       )
                    {
                        // isParent is passed as includeChildren, which makes RegisterEvents also
                        // add the web receiver through RegisterPolicyEvenWebProvisioned.
                        RegisterEvents(web, isParent);
                    }
                }
                else
                {
                    // "delete gone custom event" has to be done by the caller, by using Policy.SelectionNodes.Contains()
                    if ((Policy.RuleId >= (int)PolicyRules.InhibitCreatingSubsite && Policy.RuleId <= (int)PolicyRules.InhibitInheritanceResetting) || Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType)
                    {
                        DeleteRegisteredEvents(web.EventReceivers, web.ID, Guid.Empty);
                    }
                }

                // The success line is written only on activation; deactivation logs nothing unless
                // an exception occurs.
                log = "Policy \"" + Policy.PolicyName + "\" is registered.";
                if (activate)
                {
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, log, false);
                }
            }
            catch (Exception e)
            {
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, e.ToString(), true);
            }
        }
        /// <summary>
        /// Removes this policy's receivers from one collection while keeping any event type another
        /// policy on the same web or list still needs. Policies from the web and the list are
        /// merged by key, list entries replacing web entries with the same key, and this policy's
        /// id is removed before the remaining rule ids are expanded into event types through
        /// RegisterPolicyEvents.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void DeleteRegisteredEvents(SPEventReceiverDefinitionCollection eventReceivers, Guid webId, Guid listId)
        {
            // Older-namespace class names; receivers with these classes are deleted under the same
            // rules as the current ones.
            string controlPointPolicyEventReceiver = "Belvovan.evdeRel.ControlPointPolicyEventReceiver";
            string controlPointPolicyListEventReceiver = "Belvovan.evdeRel.ControlPointPolicyListEventReceiver";
            string controlPointPolicyItemEventReceiver = "Belvovan.evdeRel.ControlPointPolicyItemEventReceiver";
            string controlPointPolicyItemEventReceiverItemDeletion = "Belvovan.evdeRel.ControlPointPolicyListEventReceiverItemDeletion";
            string controlPointPolicyListEventReceiverContentInsertion = "Belvovan.evdeRel.ControlPointPolicyListEventReceiverContentInsertion";

            List<SPEventReceiverType> PolicyEventsNotToDelete = new List<SPEventReceiverType>();

            Dictionary<int, int> policies = PolicyActions.GetPolicies(webId);
            foreach (KeyValuePair<int, int> listPolicy in PolicyActions.GetPolicies(listId))
            {
                policies[listPolicy.Key] = listPolicy.Value;
            }

            policies.Remove(this.Policy.PolicyId);

            List<SPEventReceiverType> tmpEventReceiverTypes;

            // Example: if another policy on the web still has a rule whose events include
            // ItemDeleting, ItemDeleting stays in PolicyEventsNotToDelete and no ItemDeleting
            // receiver of any listed class is removed, even one this policy added.
            foreach (int ruleId in policies.Values)
            {
                tmpEventReceiverTypes = new List<SPEventReceiverType>();

                Logic.CommonProcessing.VersionCompatible.RegisterPolicyEvents(ref tmpEventReceiverTypes, (galsaRio.Logic.PolicyRules)ruleId);

                foreach (SPEventReceiverType spEventReceiverType in tmpEventReceiverTypes)
                {
                    if (!PolicyEventsNotToDelete.Contains(spEventReceiverType))
                    {
                        PolicyEventsNotToDelete.Add(spEventReceiverType);
                    }
                }
            }

            // Walks backwards because Delete removes the entry from the collection, which leaves
            // the lower indexes still to be visited in place. A receiver is deleted only when its
            // class is one of the listed names, its type is in PolicyEvents and no other policy
            // needs that type. Exceptions are swallowed per receiver and event type so the pass
            // continues.
            for (int i = eventReceivers.Count - 1; i >= 0; i--)
            {
                foreach (SPEventReceiverType eventType in PolicyEvents)
                {
                    try
                    {
                        if (!PolicyEventsNotToDelete.Contains(eventType))
                        {
                            if (eventReceivers[i].Class == CLASS_NAME_WEB_RECEIVER ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER ||
                                eventReceivers[i].Class == CLASS_NAME_ITEM_RECEIVER ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER_ITEM_DELETION ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER_LIST_ADDED ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER_LIST_CREATION ||
                                eventReceivers[i].Class == CLASS_NAME_LIST_RECEIVER_LIST_DELETION ||
                                eventReceivers[i].Class == CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT ||
                                eventReceivers[i].Class == CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT ||
                                eventReceivers[i].Class == CLASS_NAME_SECURITY_RECEIVER ||

                                // old ACP receivers 
                                eventReceivers[i].Class == controlPointPolicyEventReceiver ||
                                eventReceivers[i].Class == controlPointPolicyListEventReceiver ||
                                eventReceivers[i].Class == controlPointPolicyItemEventReceiver ||
                                eventReceivers[i].Class == controlPointPolicyListEventReceiverContentInsertion ||
                                eventReceivers[i].Class == controlPointPolicyItemEventReceiverItemDeletion)
                            {
                                if (eventType == eventReceivers[i].Type)
                                {
                                    eventReceivers[i].Delete();
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Activation registers list receivers and, for the first rule group when the current
        /// selection is itself a list or library, stores the list as a scope without children.
        /// Deactivation removes list receivers for a different rule group. Errors become an error
        /// task detail on the parent web.
        /// </summary>
        private void ActivateListEventReceiver(SPList list, bool activate)
        {
            try
            {
                string log;

                if (activate)
                {
                    // Both branches call RegisterEvents(list); this rule check only decides
                    // whether InsertNodeIntoDB may run.
                    if (Policy.RuleId == (int)PolicyRules.InhibitDeletingItem || Policy.RuleId == (int)PolicyRules.InhibitListDeletion || Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit || Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType ||
                        Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding || Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting || Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking || Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentAdded || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentUpdated)
                    {
                        RegisterEvents(list);

                        SPWeb parentWeb = list.ParentWeb;

                        if (trv.currentSelection.type == "LIST" || trv.currentSelection.type == "LIB")
                        {
                            InsertNodeIntoDB(parentWeb, list, null, false);
                        }
                    }
                    else
                    {
                        RegisterEvents(list);
                    }
                }
                else
                {
                    // Passes both the parent web id and the list id so policies registered on
                    // either scope keep their event types.
                    if (Policy.RuleId == (int)PolicyRules.InhibitDeletingItem || Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion || Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit || Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType
                        || Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding || Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting || Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking || Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting)
                    {
                        // remove list events for inserting items
                        DeleteRegisteredEvents(list.EventReceivers, list.ParentWeb.ID, list.ID);
                    }
                }

                log = "Policy \"" + Policy.PolicyName + "\" is registered.";
                if (activate)
                {
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, log, false);
                }
            }
            catch (Exception e)
            {
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list.ParentWeb, e.ToString(), true);
            }
        }
        // Registering List level events
        private void RegisterEvents(SPList list)
        {
            // Each event type gets a receiver class by rule and type: the upload-limit and
            // file-type rules put their own class on every type; otherwise item events get the
            // item receiver, ListDeleting the list-deletion receiver, and security events go to
            // the parent web. Any other type is skipped. Unsafe updates are turned on before each
            // add and left on for the caller to reset.
            foreach (SPEventReceiverType eventType in this.PolicyEvents)
            {
                // Example: with the upload-limit rule even ListDeleting in PolicyEvents gets the
                // size-limit class, because this branch is tested before the type checks.
                if (Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit)
                {
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    // use a "catch all" receiver to deny file upload for all list item events
                    list.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT);
                }
                else if (Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType)
                {
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    list.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT);
                }
                else if ((int)SPEventReceiverType.ItemAdding == (int)eventType ||
                    (int)SPEventReceiverType.ItemAdded == (int)eventType ||
                    (int)SPEventReceiverType.ItemAttachmentAdded == (int)eventType ||
                    (int)SPEventReceiverType.ItemAttachmentAdding == (int)eventType ||
                    (int)SPEventReceiverType.ItemDeleted == (int)eventType ||
                    (int)SPEventReceiverType.ItemDeleting == (int)eventType ||
                    (int)SPEventReceiverType.ItemUpdated == (int)eventType ||
                    (int)SPEventReceiverType.ItemUpdating == (int)eventType ||
                    (int)SPEventReceiverType.ItemAttachmentDeleted == (int)eventType ||
                    (int)SPEventReceiverType.ItemAttachmentDeleting == (int)eventType)
                {
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    // register list events for item changes
                    list.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_ITEM_RECEIVER);
                }
                else if (eventType == SPEventReceiverType.ListDeleting)
                {
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    // register list events for list deletion
                    list.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_LIST_RECEIVER_LIST_DELETION);
                }
                else if ((int)SPEventReceiverType.RoleAssignmentAdding == (int)eventType ||
                         (int)SPEventReceiverType.RoleAssignmentDeleting == (int)eventType ||
                         (int)SPEventReceiverType.InheritanceBreaking == (int)eventType ||
                         (int)SPEventReceiverType.InheritanceResetting == (int)eventType)
                {
                    // Security types are added to the parent web's collection, so a list-scoped
                    // security rule leaves the list's own receivers untouched.
                    list.ParentWeb.AllowUnsafeUpdates = true;
                    // register security events on the parent web
                    list.ParentWeb.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_SECURITY_RECEIVER);
                }
            }
        }

        // Registering Web level events
        private void RegisterEvents(SPWeb web, bool includeChildren)
        {
            // Picks by rule: content rules, list creation and list deletion each go through
            // RegisterPolicyEventListAdded with their own class; security rules add the security
            // receiver for every type in PolicyEvents; any other rule adds the web receiver only
            // for types IsWebLevelEvent accepts.
            if (Policy.RuleId == (int)PolicyRules.InhibitSiteQuota ||
                Policy.RuleId == (int)PolicyRules.InhibitDeletingItem ||
                Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion ||
                Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit ||
                Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType)
            {
                // register a list added event
                Logic.CommonProcessing.VersionCompatible.RegisterPolicyEventListAdded(web, ASSEMBLY_NAME, CLASS_NAME_LIST_RECEIVER);
            }
            else if (Policy.RuleId == (int)PolicyRules.InhibitListCreation)
            {
                Logic.CommonProcessing.VersionCompatible.RegisterPolicyEventListAdded(web, ASSEMBLY_NAME, CLASS_NAME_LIST_RECEIVER_LIST_CREATION);
            }
            else if (Policy.RuleId == (int)PolicyRules.InhibitListDeletion)
            {
                Logic.CommonProcessing.VersionCompatible.RegisterPolicyEventListAdded(web, ASSEMBLY_NAME, CLASS_NAME_LIST_RECEIVER_LIST_DELETION);
            }
            else if (Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentAdding ||
                Policy.RuleId == (int)PolicyRules.InhibitRoleAssignmentDeleting ||
                Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionAdding ||
                Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionDeleting ||
                Policy.RuleId == (int)PolicyRules.InhibitRoleDefinitionUpdating ||
                Policy.RuleId == (int)PolicyRules.InhibitGroupAdding ||
                Policy.RuleId == (int)PolicyRules.InhibitGroupDeleting ||
                Policy.RuleId == (int)PolicyRules.InhibitGroupUpdating ||
                Policy.RuleId == (int)PolicyRules.InhibitGroupUserAdding ||
                Policy.RuleId == (int)PolicyRules.InhibitGroupUserDeleting ||
                Policy.RuleId == (int)PolicyRules.InhibitInheritanceBreaking ||
                Policy.RuleId == (int)PolicyRules.InhibitInheritanceResetting)
            {
                foreach (SPEventReceiverType eventType in PolicyEvents)
                {
                    web.AllowUnsafeUpdates = true;
                    web.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_SECURITY_RECEIVER);
                }
            }
            else
            {
                // Example: for a subsite rule, PolicyEvents types that IsWebLevelEvent rejects are
                // ignored, so no list or item receivers are added on the web.
                foreach (SPEventReceiverType eventType in PolicyEvents)
                {
                    // for web provisioned event
                    if (Logic.CommonProcessing.VersionCompatible.IsWebLevelEvent(eventType))
                    {
                        web.AllowUnsafeUpdates = true;
                        web.EventReceivers.Add(eventType, ASSEMBLY_NAME, CLASS_NAME_WEB_RECEIVER);
                    }
                }
            }

            // if sub-scopes are included for applying policy
            if (includeChildren)
            {
                Logic.CommonProcessing.VersionCompatible.RegisterPolicyEvenWebProvisioned(web, ASSEMBLY_NAME, CLASS_NAME_WEB_RECEIVER);
            }

        }
        /// <summary>
        /// Writes one scope row when InsertNodeToXcNodesTbl is set. Which of list and item is null
        /// selects the node kind: both null means the web, a list alone means a list or library,
        /// both set means an item; callers in this class pass an item only with its parent list.
        /// The POLICY_CONNECTION connection is closed in finally even if the insert throws.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void InsertNodeIntoDB(SPWeb web, SPList list, SPListItem item, bool includeChildren)
        {
            if (InsertNodeToXcNodesTbl)
            {
                WebDataManager DBManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("POLICY_CONNECTION");
                try
                {
                    // A separate PolicyData built from the policy id carries the single new node,
                    // so Policy.SelectionNodes is not replaced.
                    PolicyData policy = new PolicyData(Policy.PolicyId);
                    // insert no matter if its a web, site collection, site, list etc  
                    PTTreeDBNode node = new PTTreeDBNode();

                    if (list == null && item == null)
                    {
                        node._Guid = web.ID;
                        node.Type = "WEB";
                        node.Name = web.Title;
                        node.Url = web.Url;
                    }
                    else if (list != null && item == null)
                    {
                        node._Guid = list.ID;
                        // Document libraries are stored as LIB and every other list as LIST, the
                        // same strings compared against trv.currentSelection.type elsewhere in
                        // this class.
                        if (list is SPDocumentLibrary)
                        {
                            node.Type = "LIB";
                        }
                        else
                        {
                            node.Type = "LIST";
                        }
                        node.Name = list.Title;
                        node.Url = list.DefaultViewUrl;
                    }
                    else if (list != null && item != null)
                    {
                        node._Guid = item.UniqueId;
                        node.Type = "LISTITEM";
                        // The item's title and file name are joined with a comma.
                        node.Name = item.Title + "," + item.Name;
                        node.Url = item.Url;
                    }

                    // Id and ParentId are set to -1 and the farm, web application, site and web
                    // guids are always filled; ListGuid and ItemGuid only when a list or item is
                    // given.
                    node.Action = "";
                    node.AllChildren = includeChildren;
                    node.AllEditable = true;
                    node.Aux = "";
                    node.ChooseItems = false;
                    node.FarmGuid = web.Site.WebApplication.Farm.Id;
                    node.Id = -1;
                    node.Image = "images/Site.png";
                    node.IsAccessible = true;
                    node.ParentId = -1;
                    node.ShowCheckBox = true;
                    node.SiteGuid = web.Site.ID;
                    node.WapGuid = web.Site.WebApplication.Id;
                    node.WebGuid = web.ID;

                    if (list != null)
                    {
                        node.ListGuid = list.ID;
                    }
                    if (item != null)
                    {
                        node.ItemGuid = item.UniqueId;
                    }

                    policy.SelectionNodes = new List<PTTreeDBNode>() { node };
                    PolicyActions.InsertPolicyScope(policy, DBManager);
                }
                finally
                {
                    if (DBManager != null)
                        DBManager.CloseConnection("POLICY_CONNECTION");
                }
            }
        }

        /// <summary>
        /// Sets trv to a new Traverse for the task; every task-detail write in this class reads
        /// trv, and it is disposed when the traversal returns. Policy must be set before this call.
        /// </summary>
        public void SetPolicyOperation(string taskId, List<PTTreeNode> selectionNodes, string guid, string type)
        {
            using (this.trv = new Traverse(false, true, taskId))
            {
                this.trv.selection = selectionNodes;
                string[] siteLvlSelections = null;
                SPLevel pLevel = SPLevel.WEB;

                // Content and scan rules, or a selection whose first node is a list, traverse to
                // list level with LIST added to the allowed selection types. Example:
                // InhibitListCreation with a web-only selection gets WEB level and the four
                // site-level types; an empty selection is decided by the rule alone.
                if (Policy.RuleId == (int)PolicyRules.InhibitSiteQuota
                    || Policy.RuleId == (int)PolicyRules.InhibitDeletingItem
                    || Policy.RuleId == (int)PolicyRules.InhibitCustomContentInsertion
                    || Policy.RuleId == (int)PolicyRules.InhibitListDeletion
                    || Policy.RuleId == (int)PolicyRules.InhibitItemUploadLimit
                    || Policy.RuleId == (int)PolicyRules.InhibitItemUploadByFileType
                    || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentAdded
                    || Policy.RuleId == (int)PolicyRules.ScanItemSensitiveContentUpdated
                    || ((selectionNodes.Count > 0) && selectionNodes.First().isList()))
                {
                    siteLvlSelections = new string[] { "FARM", "WAP", "SITE", "WEB", "LIST" };
                    pLevel = SPLevel.LIST;
                }
                else
                {
                    siteLvlSelections = new string[] { "FARM", "WAP", "SITE", "WEB" };
                    pLevel = SPLevel.WEB;
                }

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Set Policy Operation is invoked", PolicyActions.PolicyTraceSwitch);

                // Hands this instance, the chosen level and the allowed types to the farm
                // traversal, with guid and type passed through unchanged.
                this.trv.TraverseFarmbyTypeGuid(pLevel, this, "POLICYEVENTRECEIVER", siteLvlSelections, string.Empty, guid, type);
            }
        }
    }
}
