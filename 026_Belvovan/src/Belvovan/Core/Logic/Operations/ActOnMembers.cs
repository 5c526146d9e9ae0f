/*
 * Adds users from a member collection into numbered configuration-site security groups and records
 * each addition as a task detail. ActOnMembers wraps an ActOnMembersReceiver and runs it through
 * ActOnMembersCommand. AddMembers first fills the existing groups returned for the parent group
 * name. While unmarked members remain, it creates the next numbered group and fills that one too.
 * A member stops being pending once IsGroupMember is set, either because the group already holds
 * it or because an add was attempted with room left. When configured-site users are excluded, they
 * are filtered out or removed from the collection so they never reach a group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;

using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;

using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.Operations
{
    //class for adding the members to the groups and writing the TaskDetails table
    internal class ActOnMembersReceiver
    {
        private OperationBase _operation;
        private bool skipCPUsers;
        /// <summary>
        /// Resolved once, when the receiver is built; every group lookup and new group is made
        /// against this site collection.
        /// </summary>
        private string cpUrl = SPAccessC.GetCPConfigurationRootSite().Site.Url;
        private List<string> CPUsers = new List<string>();

        public ActOnMembersReceiver(OperationBase operation)
        {
            _operation = operation;
            // A missing or unparsable setting leaves the flag false, so exclusion is off and the
            // configuration-site user list is never loaded.
            bool.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("SkipConfigUsersInAutoAdd"), out skipCPUsers);
            if (skipCPUsers)
            {
                CPUsers = Common.GetCPUsersFromConfigSite();
            }
        }

        /*AddMembers for Adding Group Members of Site Collections to CP Group*/
        public void AddMembers(SPGroupMemberCollection collection, AAUser2CPData d)
        {
            // The parent group and its existing numbered groups, by name; with none found, nothing
            // is added and no new group is created.
            List<string> groups = Common.GetIncrementalSPGroupsByName(cpUrl, d.CPSecurityGroup);
            if (groups == null || groups.Count <= 0)
            {
                return;
            }

            // Everything below runs under elevated privileges. Any exception inside is caught at
            // the outer try, so a failure ends the whole pass for this collection.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite config = new SPSite(cpUrl))
                {
                    SPWeb root = config.RootWeb;
                    // Saved so the finally block can restore the web's original setting after
                    // group and user updates.
                    bool allowUnsafeUpdates = root.AllowUnsafeUpdates;
                    try
                    {
                        if (!allowUnsafeUpdates)
                        {
                            root.AllowUnsafeUpdates = true;
                        }

                        SPGroup group = null;
                        foreach (string grpName in groups)
                        {
                            // Stops scanning the existing groups once every member has been
                            // marked, so later groups are not opened needlessly.
                            if (GetPotentialMembers(collection) == null)
                            {
                                break;
                            }

                            group = root.SiteGroups[grpName];
                            if (group != null)
                            {
                                ProcessGroup(group, collection);
                            }
                        }

                        // Each pass creates one overflow group for the members still pending. The
                        // loop ends when none remain or a group cannot be created.
                        while (true)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Info, "Checking if more groups needed  ", Traverse.TraverseDetailsSwitch);
                            List<SPGroupMember> members = GetPotentialMembers(collection);
                            if (members == null || members.Count() <= 0)
                            {
                                break;
                            }

                            string loginname = "";
                            //exclusion
                            if (skipCPUsers)
                            {
                                // Iterates the copied list from GetPotentialMembers, not the
                                // collection, so removing from the collection does not disturb
                                // this loop.
                                foreach (SPGroupMember member in members)
                                {
                                    // De-claimed and lowercased before the lookup, matching how
                                    // ProcessGroup compares against the same list.
                                    loginname = CoreSPCompatible.DeClaimName(member.LoginName).ToLower();
                                    if (CPUsers.Contains(loginname))
                                    {
                                        collection.Remove(member);
                                    }
                                }
                            }

                            // If every remaining member was a configured user, all were removed,
                            // so no group is created; only removal or marking lets the loop end.
                            if (GetPotentialMembers(collection) != null)
                            {
                                string trace = string.Format("AutoAddUsersToCPOperation: Creating new group.  Member count is {0}", members != null ? members.Count().ToString() : "-1");
                                LoggingUtil.WriteTrace(TraceLevel.Info, trace, Traverse.TraverseTimingSwitch);

                                SPGroup newGroup = null;
                                // Reset to zero on every pass; TryCreateGroup then probes _1, _2
                                // and so on until it finds an unused name.
                                int index = 0;
                                if (TryCreateGroup(d.CPSecurityGroup, ref index, root, out newGroup))
                                {
                                    ProcessGroup(newGroup, collection);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("AutoAddUsersToCPOperation: Error processing groups. \r\n {0}", e.Message);
                        LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 299);
                    }
                    finally
                    {
                        root.AllowUnsafeUpdates = allowUnsafeUpdates;
                    }
                }
            });
        }

        //Get only the members not yet synchronized
        private List<SPGroupMember> GetPotentialMembers(SPGroupMemberCollection collection)
        {
            // Pending means IsGroupMember is still false. The method returns null rather than an
            // empty list, and callers test for null.
            IEnumerable<SPGroupMember> results = collection.Where(member => !member.IsGroupMember);
            if (results == null || results.Count() <= 0)
            {
                return null;
            }
            return results.ToList();
        }

        //in Case of Office 365.. set the limit explicitly from AppSettings
        private int GetGroupMemberLimit()
        {
            // The configured value overrides the default of 1000. It is read again on every call,
            // so ProcessGroup re-reads it for each member.
            string limit = galsaRio.Logic.CoreCommon.getAppSettings("CPGroupMemberLimit");
            if (!string.IsNullOrEmpty(limit))
            {
                return int.Parse(limit);
            }
            return 1000;
        }

        private void ProcessGroup(SPGroup group, SPGroupMemberCollection collection)
        {
            bool isFull = false;
            
            // Only pending members are considered; those already marked by an earlier group are
            // skipped.
            List<SPGroupMember> members = GetPotentialMembers(collection);
            if (members != null && members.Count() > 0)
            {
                //Need to Check Against claims too as earlier when they used AddUser we are checking against Claim Login Name
                IEnumerable<string> currentMembers = group.Users.Cast<SPUser>().Select(i => CoreSPCompatible.DeClaimName(group.ParentWeb, i.LoginName));

                LoggingUtil.WriteTrace(TraceLevel.Info, "Excluding Users from Config site, skip flag: " + skipCPUsers.ToString(), Traverse.TraverseDetailsSwitch);

                //exclusion
                if (skipCPUsers)
                {
                    foreach (string cpuser in CPUsers)
                    {
                        if (!currentMembers.Contains(cpuser))
                        {
                            currentMembers.ToList().Add(cpuser);
                        }
                    }
                }

                string loginname = "";

                List<SPGroupMember> mbrs = new List<SPGroupMember>();

                if (!skipCPUsers)
                {
                    // Without exclusion, a member is a candidate only if its lowercased de-claimed
                    // login is not already in the group. For example, with members a, b and c,
                    // where b is in the group, candidates are a and c.
                    mbrs.AddRange(from v in members.Select(member => new
                    {
                        member,
                        norm = CoreSPCompatible.DeClaimName(member.LoginName)
                    }).Where(v => !currentMembers.Contains(v.norm.ToLower()))
                               select v.member);
                    // Members already in the group are marked as done without any add. In the a,
                    // b, c example, b is marked here.
                    members.Except(mbrs).ToList().ForEach(m => m.IsGroupMember = true);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessGroup - in logic if skip is off: " + skipCPUsers.ToString(), Traverse.TraverseDetailsSwitch);
                }
                else
                {
                    // With exclusion on, candidates are filtered only against the
                    // configuration-site list. Excluded members stay unmarked here and are removed
                    // from the collection by AddMembers before a new group is made.
                    foreach (SPGroupMember member in members)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessGroup - in logic if skip is on, before claim logic: " + member.LoginName, Traverse.TraverseDetailsSwitch);
                        loginname = CoreSPCompatible.DeClaimName(member.LoginName);
                        loginname = loginname.ToLower();
                        LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessGroup - in logic if skip is on, after claim logic: " + loginname, Traverse.TraverseDetailsSwitch);
                        if (!CPUsers.Contains(loginname))
                        {
                            mbrs.Add(member);
                        }
                    }
                }

                if (mbrs != null && mbrs.Count() > 0)
                {
                    string msg = string.Empty;

                    foreach (SPGroupMember member in mbrs)
                    {
                        try
                        {
                            //Check the Group Capacity against the configured limit
                            if (group.Users.Count >= GetGroupMemberLimit())
                            {
                                isFull = true;
                                break;
                            }

                            SPUser user = null;
                            // Resolves the member to a site user, creating one if needed. The
                            // group add uses the resolved user's login, not the member's raw
                            // login.
                            if (TryFindSPUser(group.ParentWeb, member.LoginName, out user))
                            {
                                group.AddUser(user.LoginName, user.Email, user.Name, "");
                                group.Update();

                                msg = string.Format("{0} : Added user {1} to the group {2} via {3}", group.ParentWeb.Title, user.LoginName, group.Name, member.MemberAction);
                                // Every attempt, successful or failed, is written as a task detail
                                // under the current task and tagged as a group member add.
                                OperationBase.TaskWriter.WriteTaskDetail(_operation.trv.taskID, _operation.trv.DBManager, group, msg, false, _operation.trv, SPAuditEventType.SecGroupMemberAdd);
                                LoggingUtil.WriteTrace(TraceLevel.Info, msg, Traverse.TraverseTimingSwitch);
                            }
                            else
                            {
                                msg = string.Format("{0} : Failed to add user {1} to the group {2} Reason: {3}", group.ParentWeb.Title, member.LoginName, group.Name, "Reason: Call to EnsureUser not successful.");
                                OperationBase.TaskWriter.WriteTaskDetail(_operation.trv.taskID, _operation.trv.DBManager, group, msg, false, _operation.trv, SPAuditEventType.SecGroupMemberAdd);
                                LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 293);
                            }
                        }
                        catch (Exception e)
                        {
                            msg = string.Format("{0} : Failed to add user {1} to the group {2} Reason: {3}", group.ParentWeb.Title, member.LoginName, group.Name, e.ToString());
                            OperationBase.TaskWriter.WriteTaskDetail(_operation.trv.taskID, _operation.trv.DBManager, group, msg, false, _operation.trv, SPAuditEventType.SecGroupMemberAdd);
                            LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 294);
                        }
                        finally
                        {
                            // A member is marked even when its add failed, so it is not retried in
                            // another group. Only the member that hit the full group stays
                            // pending.
                            if (!isFull)
                            {
                                member.IsGroupMember = true;
                            }

                        }
                    }
                }

            }
        }

        //Will create the next numbered group after the parent group
        private bool TryCreateGroup(string parentGroupName, ref int index, SPWeb web, out SPGroup newGroup)
        {
            newGroup = null;
            // The new group copies its owner, description and permissions from the parent, so the
            // parent must exist on the root web.
            SPGroup parentGrp = web.SiteGroups[parentGroupName];
            if (parentGrp == null)
            {
                string msg = string.Format("AutoAddUsersToCPOperation: Error creating new group. \r\n {0}", "Could not find Parent Group");
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 295);
                return false;
            }

            try
            {
                SPMember owner = parentGrp.Owner;
                string description = parentGrp.Description;

                string gname = string.Empty;
                // Incremented through ref, so the recursive call continues from the last name
                // tried. For example, with Readers_1 and Readers_2 taken, the calls try 1, 2, then
                // create Readers_3.
                index += 1;
                gname = string.Format("{0}_{1}", parentGroupName, index);
                //check if the group name already exists, get the next index
                if (AxExtensions.Exists<SPGroupCollection, SPGroup>(web.SiteGroups, i => i.Name == gname))
                {
                    return TryCreateGroup(parentGroupName, ref index, web, out newGroup);
                }

                // Created with no default user and the parent's owner and description; the group
                // is then looked up by name to return it.
                web.SiteGroups.Add(gname, owner, null, description);
                SetPermissionsOnGroup(web, parentGrp, gname);

                newGroup = web.SiteGroups[gname];
                return true;
            }
            catch (Exception e)
            {
                string msg = string.Format("AutoAddUsersToCPOperation: Error creating new group. \r\n {0}", e.Message);
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 296);
                return false;
            }
        }

        //Set Permissions to the group
        private void SetPermissionsOnGroup(SPWeb spWeb, SPGroup currentGroup, string groupName)
        {

            // Set Permissions to Group
            SPGroup group = spWeb.SiteGroups[groupName];
            // Finds the parent group's role assignment on the web; without one, the new group gets
            // no permissions and the web is not updated.
            SPRoleAssignment roleToClone = spWeb.RoleAssignments.Cast<SPRoleAssignment>().SingleOrDefault(ra => ra.Member is SPGroup && ((SPGroup)ra.Member).ID == currentGroup.ID);
            if (roleToClone != null)
            {
                //exclude 'limited access' role
                IEnumerable<SPRoleDefinition> spRoles = roleToClone.RoleDefinitionBindings.Cast<SPRoleDefinition>().Where(i => i.Name != "Limited Access");

                if (spRoles != null)
                {
                    bool isNew = false;
                    bool containsRoles = false;
                    SPRoleAssignment roleToAdd = null;
                    try
                    {
                        // This lookup throws ArgumentException when the group has no assignment
                        // yet, which is the usual case for a new group. The catch then builds a
                        // fresh assignment.
                        roleToAdd = spWeb.RoleAssignments.GetAssignmentByPrincipal(group);
                        // Don't need to check for equality of the principals since user may lose his permission for other roles 
                        
                        foreach (SPRoleDefinition role in roleToAdd.RoleDefinitionBindings)
                        {
                            // If even one of the parent's roles is already bound, containsRoles is
                            // set and no roles are copied.
                            if (spRoles.Contains(role))
                            {
                                containsRoles = true;
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Creating new rights for group" + groupName, SPAccess.SPAccessSwitch);
                        roleToAdd = new SPRoleAssignment(group);
                        isNew = true;
                    }

                    if (!containsRoles)
                    {
                        foreach (SPRoleDefinition spRole in spRoles)
                        {
                            roleToAdd.RoleDefinitionBindings.Add(spRole);
                            if (isNew)
                            {
                                spWeb.RoleAssignments.Add(roleToAdd);
                            }
                        }

                        SPGroup temp = spWeb.SiteGroups[groupName];
                        // The new group is listed among the web's associated groups only when
                        // roles were copied.
                        spWeb.AssociatedGroups.Add(temp);
                    }
                }
                //Adding to Associated Members, Visitors, Owners group created new on Update is failing, hence moved after role assignment
                spWeb.Update();
            }
        }

        //Will find the user in the web or ensure it there
        private bool TryFindSPUser(SPWeb web, string suser, out SPUser user)
        {
            user = null;
            try
            {
                // A failed lookup is treated like not found and falls through to EnsureUserEx.
                user = VersionCompatible.FindSPUserInSPWeb(web, suser);
            }
            catch (Exception)
            {
            }

            if (user == null)
            {
                try
                {
                    user = VersionCompatible.EnsureUserEx(web, suser);
                    // Success here means EnsureUserEx did not throw. The method returns false only
                    // when that call throws, and the error is traced.
                    return true;
                }
                catch (Exception found)
                {
                    string msg = xcAdminResources.FailedToAddUser + suser + xcAdminResources.ToSite + web.Title + " " + found.ToString();
                    LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 297);
                    return false;
                }
            }

            return true;
        }
    }

    //Handler to consume the command operators and define its handling operation
    internal class ActOnMembers
    {
        /// <summary>
        /// One receiver is built per handler and reused by every Invoke, so settings and the
        /// configuration-site user list are read once.
        /// </summary>
        private readonly ActOnMembersReceiver _actOnMembersReceiver;

        public ActOnMembers(OperationBase operation)
        {
            _actOnMembersReceiver = new ActOnMembersReceiver(operation);
        }

        //Execute the Command Operator
        public void Invoke(SPGroupMemberCollection collection, AAUser2CPData d)
        {
            // Each call wraps the collection and data in a new command and runs it straight away.
            new ActOnMembersCommand(_actOnMembersReceiver, collection, d).Execute();
        }
    }

    /// <summary>
    /// Holds the receiver and arguments until Execute, which calls AddMembers with them.
    /// </summary>
    internal class ActOnMembersCommand : Command
    {
        private ActOnMembersReceiver _actOnMembersRcvr;
        private SPGroupMemberCollection _collection;
        private AAUser2CPData _data;

        public ActOnMembersCommand(ActOnMembersReceiver actOnMembersRcvr, SPGroupMemberCollection collection, AAUser2CPData data)
        {
            _actOnMembersRcvr = actOnMembersRcvr;
            _collection = collection;
            _data = data;
        }

        public override void Execute()
        {
            _actOnMembersRcvr.AddMembers(_collection, _data);
        }
    }

    /// <summary>
    /// Base for commands; a subclass supplies the work in Execute.
    /// </summary>
    internal abstract class Command
    {
        public abstract void Execute();
    }
}
