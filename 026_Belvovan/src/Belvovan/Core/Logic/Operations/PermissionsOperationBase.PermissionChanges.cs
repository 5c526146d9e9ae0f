/*
 * Changes users' permissions and group memberships on SharePoint securable objects (sites, lists
 * and items), driven by the UsrMgrData held in trv.ActionData and by trv.sGOperationCode.
 * AddPermissions gives each target user either a copy of a source user's role bindings or a single
 * role definition for ADDUSER. ProcessGroupUserAddsAndRemoves adds target users to selected
 * groups, or removes a matched source user from them, and records each group it added to in
 * groupsUserWasAddedTo. RemoveDirectPerms4GroupAdd then reads that list and, through
 * DirectUserPermsWhichMatchGroupPerms, strips direct roles that a group already grants.
 * DeleteTargetUsers rewrites the shared UsrMgrData and operation code for a DELETEUSER pass
 * through ManageUsers, then sets them back. List-level work reaches items through
 * RemovePermissionsOnContent and the item delegate.
 */
namespace Belvovan.Core.Logic.Operations
{
    using Belvovan;
    using Belvovan.CommonCore;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.CPCommon;
    using Belvovan.SPAccessCore;
    using Belvovan.SPObjects;
    using Microsoft.SharePoint;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using galsaRio.Logic;

    public partial class PermissionsOperationBase : OperationBase
    {
        #region permissions processing
        #region Adduser

        /// <summary>
        /// Add user with specific role and content operations to an object - site/list/item
        /// </summary>
        public bool AddPermissions(IxcSecurableObject host, IxcCPUser iUser)
        {
            // The "as" cast yields null when ActionData is not a UsrMgrData; the method then does
            // nothing and returns false.
            UsrMgrData uMData = trv.ActionData as UsrMgrData;
            // Set to true once any target user gets an assignment with at least one binding added
            // to host; a failure for one user does not reset it.
            bool retVal = false;

            CPUserEntity userAlt = null;
            if (uMData != null)
            {
                // Nothing happens unless replication is requested and there is at least one target
                // user.
                if (uMData.blnReplicate && uMData.usersto.Count > 0)
                {
                    foreach (CPUserEntity thisuser in uMData.usersto)
                    {
                        // Each target user has its own try block, so a failure is reported through
                        // ProcessActionException and the loop moves on to the next user.
                        try
                        {
                            // Both are reset for each target user, so no assignment or role
                            // carries over from the previous user.
                            IxcRoleAssignment xcCPRA = null;
                            IxcRoleDefinition xcCPRD = null;

                            IxcCPWeb iWeb = SPAccess.GetObjectsWeb(host);

                            userAlt = thisuser;
                            // On version 14 or later, when not online, the target is resolved to
                            // its claims-based entity on the web. If that fails, the user is
                            // skipped after a verbose trace. userAlt still holds the unresolved
                            // entity, which the message uses.
                            if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessC.isOnline)
                            {
                                try
                                {
                                    userAlt = VersionCompatible.GetClaimsBasedCPUserEntityFromSPWeb(iWeb, thisuser);
                                }
                                catch (Exception ex)
                                {
                                    string sMessage = "AddPermissions: " + (!string.IsNullOrEmpty(userAlt.Login.ToString()) ? (userAlt.Login.ToString() + ": ") : "");
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, sMessage + Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch);
                                    continue;
                                }
                            }

                            // Role lookups happen only when host has unique role assignments; on
                            // an inheriting host xcCPRD and xcCPRA stay null.
                            if (host.HasUniqueRoleAssignments)
                            {
                                // For ADDUSER the required role definition must exist. If it is
                                // missing, the whole method returns false at once, leaving later
                                // target users unprocessed and dropping any earlier true result.
                                if (trv.sGOperationCode == "ADDUSER")
                                {
                                    // Get the Role Definition for the role type required
                                    xcCPRD = SPAccess.PermissionExists(iWeb, CoreCommon.ConvertSPCP<SPRoleType, CPRoleType>(uMData.role), uMData.sPermission, trv, host);

                                    if (xcCPRD == null)
                                    {
                                        return false;
                                    }
                                }

                                // is there already some roleassignment entity?
                                if (xcCPRA == null)
                                {
                                    // Finds the target's existing assignment by login, ignoring
                                    // case and considering only members that are users. It is null
                                    // when the target has no direct assignment here.
                                    xcCPRA = host.RoleAssignments.FirstOrDefault<IxcRoleAssignment>(r => r.Member is IxcCPUser && ((IxcCPUser)r.Member).Login.ToLower() == userAlt.Login.ToLower());
                                }
                            }

                            // With a source user given, the source's bindings on host are copied.
                            // Without one, the single role definition xcCPRD is granted.
                            if (iUser != null)
                            {
                                // A null result means the source has no assignment on host, so
                                // nothing is copied for this target.
                                IxcRoleAssignment xcCPRATemp = GetRoles(host, iUser);
                                if (xcCPRATemp != null)
                                {
                                    foreach (IxcRoleDefinition cProleTemp in xcCPRATemp.RoleDefinitionBindings)
                                    {
                                        if (host.HasUniqueRoleAssignments)
                                        {
                                            // A binding the target already holds is skipped, so no
                                            // binding is duplicated.
                                            if (xcCPRA == null || !xcCPRA.RoleDefinitionBindings.Contains(cProleTemp))
                                            {
                                                // Limited Access (Guest) cannot be bound directly,
                                                // so it is never copied here.
                                                if (cProleTemp.Type != SPRoleType.Guest) // limited access cannot be assigned separately
                                                {
                                                    AddNewPermission(ref xcCPRA, cProleTemp, host, userAlt, iWeb);
                                                }
                                            }
                                        }

                                        // Each Limited Access binding on the source triggers
                                        // AddPermissionsToContent for the source user, whether or
                                        // not host has unique assignments.
                                        if (cProleTemp.Type == SPRoleType.Guest) // limited access is assigned to everybody lists and web
                                        {
                                            AddPermissionsToContent(host, iUser, true);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (host.HasUniqueRoleAssignments)
                                {
                                    // newPermNeeded ends up true when the target's existing
                                    // assignment already holds a binding with the same Id as
                                    // xcCPRD, and then nothing is added. Example: existing {Read,
                                    // Contribute} with xcCPRD Contribute gives true.
                                    bool newPermNeeded = false;
                                    if (xcCPRA != null && xcCPRA.RoleDefinitionBindings.Count() > 0)
                                    {
                                        foreach (IxcRoleDefinition role in xcCPRA.RoleDefinitionBindings)
                                        {
                                            if (!newPermNeeded)
                                            {
                                                newPermNeeded = (role.Id == xcCPRD.Id);
                                            }
                                        }
                                    }

                                    if (!newPermNeeded)
                                    {
                                        bool allowPermAddition = true;
                                        // item case - ensure the current user has EditListItems right, otherwise a new role assignment
                                        // should NOT be created for the user being processed
                                        if (host is IxcCPListItem
                                            && !galsaRio.Logic.SPAccess.DoesUserHavePermissions(host, trv.sCurrentUser, SPBasePermissions.EditListItems)
                                            && !trv.isUserSCAdmin)
                                        {
                                            allowPermAddition = false;
                                            xcCPRA = null;
                                        }

                                        if (allowPermAddition)
                                        {
                                            AddNewPermission(ref xcCPRA, xcCPRD, host, userAlt, iWeb);
                                        }
                                    }
                                }
                            }

                            // Only an assignment with at least one binding is added to host. An
                            // existing assignment that gained bindings is added again to apply
                            // them.
                            if (xcCPRA != null && xcCPRA.RoleDefinitionBindings.Count() > 0)
                            {
                                host.RoleAssignments.Add(xcCPRA);
                                retVal = true;
                            }

                            // For ADDUSER on a list, the grant is also taken to the list's
                            // content, with propagation to items following blnPropagate2Items.
                            if (host is IxcCPList && trv.sGOperationCode == "ADDUSER")
                            {
                                AddPermissionsToContent(host, null, uMData.blnPropagate2Items);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message uses the original target's login, not the
                            // claims-resolved one.
                            string sException = "AddPermissions: " + (!string.IsNullOrEmpty(thisuser.Login.ToString()) ? (thisuser.Login.ToString() + ": ") : "");
                            ProtoActions.ProcessActionException(trv, sException + ex.Message, sException + Common.GetExceptionString(ex), host);
                        }
                    }
                }
            }

            return retVal;
        }

        #endregion

        #region GroupPermProcessing

        /// <summary>
        /// Decides whether trv.sCurrentUser may change this group's membership. Checks run in
        /// order, and the first to pass wins: site collection admin; membership of the owner group,
        /// directly or through an AD group; group membership when members may edit membership;
        /// being the owner user; and finally the "ACTSECOVRW" security setting.
        /// </summary>
        private bool isCurrentUserAllowedToMaintainGroup(IxcCPGroup group, IxcCPWeb iWeb)
        {
            bool retVal = false;
            bool groupFound = false;
            // The de-claimed name is used only for AD group lookups; direct comparisons pass the
            // raw current user to AreUsersEqual.
            string sCurrentUser = CoreSPCompatible.DeClaimName(iWeb, trv.sCurrentUser);
            retVal = trv.isUserSCAdmin;

            if (!retVal)
            {
                // When the owner ID resolves to a group, groupFound is set, and the owner-user
                // search further down is skipped.
                IxcCPGroup oGroup = iWeb.GetGroupById(group.Owner.ID);
                if (oGroup != null)
                {
                    groupFound = true;
                    foreach (IxcCPUser oUser in oGroup.GetUsers())
                    {
                        if (VersionCompatible.AreUsersEqual(trv.sCurrentUser, oUser.Login))
                        {
                            retVal = true;
                            break;
                        }
                        // A domain group entry matches when the current user belongs to that AD
                        // group, looked up by the entry's display name.
                        if (oUser.IsDomainGroup)
                        {
                            if (ActDirGroupUser.IsUserInADGroup(oUser.Name, sCurrentUser))
                            {
                                retVal = true;
                                break;
                            }
                        }
                    }
                }

                if (!retVal)
                {
                    // Plain group members count only when the group lets members edit its
                    // membership.
                    if (group.AllowMembersEditMembership)
                    {
                        foreach (IxcCPUser iUser in group.GetUsers())
                        {
                            if (VersionCompatible.AreUsersEqual(trv.sCurrentUser, iUser.Login))
                            {
                                retVal = true;
                                break;
                            }
                            if (iUser.IsDomainGroup)
                            {
                                if (ActDirGroupUser.IsUserInADGroup(iUser.Name, sCurrentUser))
                                {
                                    retVal = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // When the owner did not resolve to a group, the site users are searched for the
                // owner ID. The first ID match ends the search and grants access only if it is the
                // current user.
                if (!retVal && !groupFound)
                {
                    foreach (IxcCPUser iUser in iWeb.SiteUsers)
                    {
                        if (iUser.ID == group.Owner.ID)
                        {
                            if (!VersionCompatible.AreUsersEqual(trv.sCurrentUser, iUser.Login))
                            {
                                break;
                            }
                            else
                            {
                                retVal = true;
                                break;
                            }
                        }
                    }
                }

                if (!retVal)
                {
                    // This last fallback needs the raw SPWeb, so iWeb is cast to CPWeb.
                    retVal = RelaxedS.isSecSettingApplicable("ACTSECOVRW", trv.sCurrentUser, ((CPWeb)iWeb).GetWeb());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Process adds and removes of users from groups
        /// </summary>
        /// <param name="UMData"></param>
        /// <param name="iWeb"></param>
        /// <param name="replicate"></param>
        /// <param name="addUsers"></param>
        /// <param name="iUser"></param>
        /// <param name="givenuser"></param>
        /// <param name="groupupdated"></param>
        /// <param name="groups"></param>
        /// <param name="webgroups"></param>
        private void ProcessGroupUserAddsAndRemoves(UsrMgrData UMData, IxcCPWeb iWeb, bool replicate,
                                                        bool addUsers, ref IxcCPUser iUser, string givenuser,
                                                        ref bool groupupdated, List<int> groups, List<IxcCPGroup> webgroups)
        {
            // A group is processed for COPYUSER, when no groups were requested and full scope is
            // on, or when its ID is in the requested list.
            foreach (IxcCPGroup thisGroup in webgroups)
            {
                if (trv.sGOperationCode == "COPYUSER"
                    || (!(groups != null && groups.Count > 0) && UMData.blnFullScope)
                    || (groups != null && groups.Contains(thisGroup.ID)))
                {
                    // The body runs once for each entry in usersfrom, with exists and
                    // isUserGroupMember reset each time; the membership tests compare against
                    // givenuser.
                    foreach (string givenuser1 in UMData.usersfrom)
                    {
                        bool exists = false;
                        bool isUserGroupMember = false;

                        // Scans the group's members; the first match sets iUser and stops the
                        // scan.
                        foreach (IxcCPUser iSiteUser in thisGroup.GetUsers())
                        {
                            // In cleanup mode, a domain group entry matches when givenuser's AD
                            // groups include that entry's login, ignoring case. Any other entry
                            // matches on login equality.
                            if (isCleanupPermissions)
                            {
                                if (iSiteUser.IsDomainGroup)
                                {
                                    // The AD groups of givenuser are fetched again for every
                                    // domain group member in the group.
                                    List<string> groupsfromad = Common.GetUserGroups(givenuser, false);
                                    if (groupsfromad != null)
                                    {
                                        foreach (string groupNameFromAD in groupsfromad)
                                        {
                                            if (groupNameFromAD.ToLower() == iSiteUser.Login.ToLower())
                                            {
                                                isUserGroupMember = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (VersionCompatible.AreUsersEqual(givenuser, iSiteUser.Login))
                                {
                                    isUserGroupMember = true;
                                }
                            }
                            else
                            {
                                // Otherwise the login is normalized from its claim, falling back
                                // to the raw login when that is empty. Domain groups are compared
                                // by display name.
                                string realUserLogin = CoreSPCompatible.GetNormalizedNameFromClaim(iWeb, iSiteUser);

                                if (string.IsNullOrEmpty(realUserLogin))
                                {
                                    realUserLogin = iSiteUser.Login; // claims auth is disabled for any reason
                                }

                                if (iSiteUser.IsDomainGroup)
                                {
                                    realUserLogin = iSiteUser.Name;
                                }

                                if (VersionCompatible.AreUsersEqual(givenuser, realUserLogin))
                                {
                                    isUserGroupMember = true;
                                }
                            }

                            if (isUserGroupMember)
                            {
                                // iUser is a ref parameter, so the caller gets the member matched
                                // last, and groupupdated tells it a match happened.
                                iUser = iSiteUser;
                                exists = true;
                                groupupdated = true;

                                // In cleanup mode a user who is already a member is not added
                                // again, and the skipped add is written as a task detail.
                                if (isCleanupPermissions)
                                {
                                    string sMessage = iWeb.Title + ": Adding user " + givenuser + " to the group " + thisGroup.Name + " was not done because user name is already in group or active directory group.";
                                    TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, false, "SecGroupMemberAdd");
                                    LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                                }
                                break;
                            }
                        }

                        // A user already in a requested group gets its roles through it, so the
                        // group still counts when matching direct roles are removed.
                        if (exists && addUsers && groups != null && groups.Contains(thisGroup.ID))
                        {
                            UMData.groupsUserWasAddedTo.Add(thisGroup.ID);
                        }

                        // Acts in two cases: the user was found and this is a removal pass
                        // (addUsers false), or the user is absent, users are being added and the
                        // group was requested. Example: addUsers true, no match, group 7 in groups
                        // leads to the targets being added to group 7.
                        if ((exists && !addUsers) || (!exists && addUsers && groups.Contains(thisGroup.ID)))
                        {
                            string sMessage = string.Empty;
                            // add user to given group and with given role
                            if (replicate || addUsers)
                            {
                                // Every target user is added. When replicating rather than adding,
                                // targets already in the group by login are skipped.
                                foreach (CPUserEntity addUser in UMData.usersto)
                                {
                                    bool alreadyExists = false;
                                    if (!addUsers)
                                    {
                                        foreach (IxcCPUser iSiteUser in thisGroup.GetUsers())
                                        {
                                            if (!alreadyExists && VersionCompatible.AreUsersEqual(addUser.Login, iSiteUser.Login))
                                            {
                                                alreadyExists = true;
                                            }
                                        }
                                    }

                                    if (!alreadyExists)
                                    {
                                        CPUserEntity thisuser = new CPUserEntity();
                                        try
                                        {
                                            // Resolution failures are logged at verbose level and
                                            // that target is skipped; a null result falls back to
                                            // the given entity below.
                                            thisuser = VersionCompatible.GetClaimsBasedCPUserEntityFromSPWeb(iWeb, addUser);
                                        }
                                        catch (Exception ex) // ghosted user    
                                        {
                                            sMessage = "ProcessGroupUserAddsAndRemoves: " + addUser.Login + ": ";
                                            LoggingUtil.WriteTrace(TraceLevel.Verbose, sMessage + ex.ToString(), Traverse.TraverseTimingSwitch);
                                            continue;
                                        }
                                        // The display login is only for messages; SecGroup
                                        // entities use their display name.
                                        string target_login = SPAccessC.GetUserDisplayLogin(iWeb, addUser.Login);
                                        if (addUser.EntityType == "SecGroup")
                                        {
                                            target_login = addUser.DisplayName;
                                        }
                                        if (null == thisuser)
                                        {
                                            thisuser = addUser;
                                        }
                                        try
                                        {
                                            // Permission is checked for each target and group. A
                                            // refusal is written as a failed task detail, not
                                            // raised as an exception.
                                            if (isCurrentUserAllowedToMaintainGroup(thisGroup, iWeb))
                                            {
                                                thisGroup.AddUser(thisuser.Login, thisuser.Email, thisuser.DisplayName, "");
                                                // The group is recorded once the user has been added.
                                                // RemoveDirectPerms4GroupAdd later reads this list, and the same ID can be
                                                // added more than once.
                                                UMData.groupsUserWasAddedTo.Add(thisGroup.ID);

                                                sMessage = iWeb.Title + ": Added user " + target_login + " to the group " + thisGroup.Name;
                                                TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, false, "SecGroupMemberAdd");
                                                LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                                            }
                                            else
                                            {
                                                sMessage = iWeb.Title + ": AddUser failed to add " + target_login + " to the group " + thisGroup.Name + ". Reason: the current user is not allowed to edit the membership of this group.";
                                                TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, true, null);
                                                LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception from the check or from AddUser becomes
                                            // a failed task detail plus an error trace, and the
                                            // next target follows.
                                            sMessage = iWeb.Title + ": AddUser failed for " + target_login + " to the group " + thisGroup.Name + "Reason: " + ex.Message;
                                            TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, true, null);

                                            string sMessageExcep = iWeb.Title + ": AddUser failed for " + target_login + " to the group " + thisGroup.Name + "Reason: " + ex.ToString();
                                            LoggingUtil.WriteTrace(TraceLevel.Error, sMessageExcep, Traverse.TraverseTimingSwitch);
                                        }
                                    }
                                }
                            }

                            // For DELETEUSER the matched member iUser is removed, after any
                            // additions above for this group.
                            if (trv.sGOperationCode == "DELETEUSER")
                            {
                                string target_login = SPAccessC.GetUserDisplayLogin(iWeb, iUser.Login);
                                if (iUser.IsDomainGroup)
                                {
                                    target_login = iUser.Name;
                                }

                                // With bLeaveGroupPerms set, membership is kept and only a note is
                                // written.
                                if (UMData.bLeaveGroupPerms)
                                {
                                    sMessage = iWeb.Title + ": User " + target_login + " has not been removed from the group " + thisGroup.Name;
                                    LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                                    TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, false, "SecGroupMemberDel");
                                }
                                else
                                {
                                    if (isCurrentUserAllowedToMaintainGroup(thisGroup, iWeb))
                                    {
                                        // Users listed in lstDontDeleteUsers, compared by
                                        // lowercased login, stay in the group and the reason is
                                        // logged.
                                        if (!trv.lstDontDeleteUsers.Contains(iUser.Login.ToLower()))
                                        {
                                            sMessage = iWeb.Title + ": Removed user " + target_login + " from the group " + thisGroup.Name;
                                            thisGroup.RemoveUser(iUser);
                                        }
                                        else
                                        {
                                            sMessage = iWeb.Title + ": Did not remove user " + target_login + " from the group " + thisGroup.Name +
                                                " because user name appears in source and reassign.";
                                        }
                                    }
                                    else
                                    {
                                        sMessage = iWeb.Title + ": Did not remove user " + target_login + " from the group " + thisGroup.Name +
                                                " because the current user is not allowed to edit the membership of this group.";
                                    }
                                    LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                                    TaskWriter.WriteTaskDetail(trv.taskID, trv, thisGroup, sMessage, false, "SecGroupMemberDel");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove the direct permissions of a user from a securable object.
        /// </summary>
        private void RemoveUserDirectPerms(IxcSecurableObject host, IxcCPWeb iWeb, IxcCPUser thisUser)
        {
            // Only a web host checks for the last site collection admin; on lists and items
            // canRemove stays true.
            bool canRemove = true;
            string parentWebUrl = thisUser.ParentWeb.Url;
            IxcCPWeb hostWeb = host as IxcCPWeb;
            IxcCPListItem hostItem = host as IxcCPListItem;

            if (hostWeb != null)
            {
                canRemove = !galsaRio.Logic.SPAccess.isLastAdmin(thisUser);
            }

            string target_login = SPAccessC.GetUserDisplayLogin(iWeb, thisUser.Login);
            if (thisUser.IsDomainGroup)
            {
                target_login = thisUser.Name;
            }

            if (canRemove)
            {
                try
                {
                    string sMessage = string.Empty;
                    // Items are described by display name and host type; other hosts by host type
                    // and ToString.
                    string hostDescription = hostItem != null
                        ? Common.GetDisplayName(host, false) + "-" + trv.GetHostType(host)
                        : trv.GetHostType(host) + " " + host.ToString();

                    // Users in lstDontDeleteUsers, appearing in both source and reassign, keep
                    // their permissions.
                    if (!trv.lstDontDeleteUsers.Contains(thisUser.Login.ToLower()))
                    {
                        // On an inheriting host nothing is removed and the message points to the
                        // first non-inheriting parent; it is still written as a non-error detail.
                        if (!host.HasUniqueRoleAssignments)
                        {
                            sMessage = "User " + target_login + " permissions cannot be removed from the " + hostDescription +
                                ". Go to the first non-inheriting parent site to remove this permision.";
                        }
                        else
                        {
                            host.RoleAssignments.Remove(thisUser);
                            sMessage = "User " + target_login + " permissions have been removed from the " + hostDescription;
                        }
                    }
                    else
                    {
                        sMessage = "User " + target_login + " permissions have NOT been removed from the " + hostDescription +
                            " because the user appears in both source and reassign.";
                    }

                    // Each outcome in the try block is written as a non-error task detail tagged
                    // SecRoleBindUpdate and traced.
                    TaskWriter.WriteTaskDetail(trv.taskID, trv, host, sMessage, false, "SecRoleBindUpdate");
                    LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
                }
                catch (Exception ex)
                {
                    string sException = parentWebUrl + ": " + target_login + " - " + ex.Message;
                    ProtoActions.ProcessActionException(trv, sException, "User " + target_login + " " + ex.ToString(), host);
                }
            }
            else
            {
                // Reached only for a web host, since only that case can clear canRemove, so the
                // label always reads WEB.
                string sException = parentWebUrl + ": " + target_login + " - " + xcAdminResources.LASTADMIN;
                ProtoActions.ProcessActionException(trv, sException,
                    "User " + target_login + "is the last Site Collection Administrator and cannot be removed from the " +
                    (hostWeb != null ? "WEB" : hostItem != null ? "ITEM" : "LIST") + " " + SPAccessC.GetDisplayName(host, false, false),
                    host);
            }
        }

        /// <summary>
        /// Remove the users' direct permissions to be added to group. This prevents the user from having duplicate roles, direct an from the group.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="UMData"></param>
        /// <param name="givenuser"></param>
        private void RemoveDirectPerms4GroupAdd(IxcSecurableObject host, UsrMgrData UMData, string givenuser)
        {
            // Non-exact matching: any role the user holds directly that one of the recorded groups
            // also holds on this host. A null result means nothing is removed.
            Dictionary<IxcRoleAssignment, List<IxcRoleDefinition>> ra2Remove = DirectUserPermsWhichMatchGroupPerms(host, UMData.groupsUserWasAddedTo, givenuser, false);

            if (ra2Remove != null)
            {
                foreach (KeyValuePair<IxcRoleAssignment, List<IxcRoleDefinition>> thisRA in ra2Remove)
                {
                    IxcRoleAssignment raRemove = thisRA.Key;
                    List<IxcRoleDefinition> lstRemoveRoles = thisRA.Value;
                    try
                    {
                        if (lstRemoveRoles != null && lstRemoveRoles.Count > 0)
                        {
                            string sMessage = "Role Definition {0} for user {1} has been removed.";
                            // Roles are removed one at a time with Update after each. An exception
                            // stops the remaining roles of that assignment and is reported once.
                            foreach (IxcRoleDefinition roleDef in lstRemoveRoles)
                            {
                                raRemove.RoleDefinitionBindings.Remove(roleDef);
                                raRemove.Update();
                                TaskWriter.WriteTaskDetail(trv.taskID, trv, host, string.Format(sMessage, roleDef.Name, givenuser), false, "SecRoleDefModify");
                                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format(sMessage, roleDef.Name, givenuser), Traverse.TraverseTimingSwitch);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string sMessage = string.Format("Role Definitions for user {0} could not be removed.", givenuser);
                        ProtoActions.ProcessActionException(trv, sMessage, sMessage + " " + ex.ToString(), host);
                    }
                }
            }

            // For ADDUSERS2GROUP on a list, the same clean-up is run on the list's items.
            if (host is IxcCPList && trv.sGOperationCode == "ADDUSERS2GROUP")
            {
                RemovePermissionsOnContent(host, UMData.blnPropagate2Items);
            }
        }

        /// <summary>
        /// Delete Users
        /// </summary>
        /// <param name="UMData"></param>
        private void DeleteTargetUsers(IxcSecurableObject host, UsrMgrData UMData)
        {
            // Snapshot copies are needed because the same UsrMgrData lists are emptied and
            // refilled below.
            List<string> FromUsers = new List<string>();
            List<CPUserEntity> ToUsers = new List<CPUserEntity>();
            foreach (string usr in UMData.usersfrom)
            {
                FromUsers.Add(usr);
            }
            foreach (CPUserEntity user in UMData.usersto)
            {
                ToUsers.Add(user);
            }
            // Full scope is forced on for the delete pass and the caller's value restored
            // afterwards.
            bool bFullScope = UMData.blnFullScope;
            UMData.blnFullScope = true;

            // Targets become the sources and the targets are emptied, so the pass deletes the
            // target users and adds no one. Example: from [A], to [B] becomes from [B], to []
            // during ManageUsers.
            UMData.usersfrom.Clear();
            foreach (CPUserEntity ToUser in UMData.usersto)
            {
                UMData.usersfrom.Add(ToUser.Login);
            }
            UMData.usersto.Clear();

            // There is no try/finally, so an exception from ManageUsers leaves the swapped lists,
            // forced full scope and DELETEUSER code in place.
            trv.sGOperationCode = "DELETEUSER";
            ManageUsers(host);

            UMData.blnFullScope = bFullScope;

            // The operation code is set to COPYUSER afterwards, not back to whatever value it held
            // before the call.
            trv.sGOperationCode = "COPYUSER";

            // Both lists are refilled from the snapshots in their original order.
            UMData.usersfrom.Clear();
            foreach (string usr in FromUsers)
            {
                UMData.usersfrom.Add(usr);
            }
            UMData.usersto.Clear();
            foreach (CPUserEntity user in ToUsers)
            {
                UMData.usersto.Add(user);
            }
            trv.ActionData = UMData;
        }

        /// <summary>
        /// Gets the directly assigned roles on a securable object which match the specified group's roles.
        /// </summary>
        /// <param name="so"></param>
        /// <param name="groups"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static Dictionary<IxcRoleAssignment, List<IxcRoleDefinition>> DirectUserPermsWhichMatchGroupPerms(IxcSecurableObject so, List<int> groups, string user, bool exactMatch)
        {
            // Returns a single-entry dictionary, keyed by the user's own assignment, with the
            // matching roles; it returns null when there is nothing to match.
            List<IxcRoleDefinition> roles = new List<IxcRoleDefinition>();
            var ras = so.RoleAssignments.Cast<IxcRoleAssignment>();

            // Keeps only assignments whose member is a group with an ID in groups; the count below
            // enumerates this lazy query.
            var filteredRas = ras.Where(ra => ra.Member is IxcCPGroup && groups.Any(i => i == ((IxcCPGroup)ra.Member).ID));
            if (filteredRas != null && filteredRas.Count() > 0)
            {
                IxcRoleAssignment rauser = null;
                // Takes the first user assignment whose login, or display name for a domain group,
                // equals user.
                foreach (IxcRoleAssignment ra in ras)
                {
                    if (ra.Member is IxcCPUser)
                    {
                        string username = ((IxcCPUser)ra.Member).Login;
                        if (((IxcCPUser)ra.Member).IsDomainGroup)
                        {
                            username = ((IxcCPUser)ra.Member).Name;
                        }

                        if (VersionCompatible.AreUsersEqual(username, user))
                        {
                            rauser = ra;
                            break;
                        }
                    }
                }

                if (rauser != null)
                {
                    foreach (IxcRoleAssignment ra in filteredRas)
                    {
                        // Limited Access is excluded by name on both sides, so it never counts as
                        // a match.
                        var groupperms = ra.RoleDefinitionBindings.Cast<IxcRoleDefinition>().Where(i => i.Name != "Limited Access");
                        var userperms = rauser.RoleDefinitionBindings.Cast<IxcRoleDefinition>().Where(i => i.Name != "Limited Access");

                        // Exact mode takes a group's roles only when the user holds all of them.
                        // Example: group {Read, Contribute} with user {Read, Contribute, Design}
                        // leaves an empty Except, so both are taken; user {Read} takes none.
                        // Non-exact mode takes the intersection, here {Read}.
                        if (exactMatch)
                        {
                            //remove permissions that match exactly
                            var userperms2Remove = groupperms.Except(userperms);
                            if (userperms2Remove == null || (userperms2Remove != null && userperms2Remove.Count() <= 0))
                            {
                                roles.AddRange(groupperms);
                            }
                        }
                        else
                        {
                            roles.AddRange(groupperms.Intersect(userperms));
                        }
                    }

                    if (roles != null && roles.Count > 0)
                    {
                        // Distinct, using the role definitions' default equality, collapses roles
                        // matched through several groups.
                        var distinctRoles = roles.Distinct();
                        if (distinctRoles != null && distinctRoles.Count() > 0)
                        {
                            return new Dictionary<IxcRoleAssignment, List<IxcRoleDefinition>> { { rauser, distinctRoles.ToList() } };
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region itemPermsDelegate

        internal void RemovePermissionsOnContent(IxcSecurableObject host, bool blnPropagateItems)
        {
            // Only lists are processed; other hosts are ignored.
            if (host is IxcCPList)
            {
                IxcCPList hlist = (IxcCPList)host;
                // Defaults to the caller's flag but is overridden by AllChildren of the list's
                // traversal node, looked up by parent web ID and list ID.
                bool blnFolderRecursed = blnPropagateItems;
                Dictionary<Guid, PTTreeNode> listNodes = Common.GetMember<Guid, Dictionary<Guid, PTTreeNode>>(trv.Lists, hlist.ParentWeb.ID);
                if (listNodes != null && listNodes.ContainsKey(hlist.ID))
                {
                    blnFolderRecursed = listNodes[hlist.ID].AllChildren;
                }

                if (blnFolderRecursed)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "RemovePermissionsOnContent - Processing List Items: " + hlist.Title,
                                            Traverse.ListsProcessingSwitch);

                    // GetFolderItems passes collections of items from the root folder to the
                    // callback, each handled by RemoveListItemPermissions.
                    hlist.GetFolderItems(hlist.RootFolder, itemsCol =>
                    {
                        RemoveListItemPermissions(itemsCol);
                    });
                }
            }
        }

        /// <summary>
        /// The delegate that gets called to process each list item data.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="spuser"></param>
        /// <param name="trv"></param>
        /// <param name="Additions"></param>
        public void RemoveItemPermissionsDelegate(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> Additions)
        {
            // Only items with unique role assignments are sent through ManageUsers; inheriting
            // items follow their parent.
            if (item.HasUniqueRoleAssignments)
            {
                ManageUsers(item);
            }
        }

        private void RemoveListItemPermissions(IxcCPListItemCollection itemsCol)
        {
            // Each item in the collection is passed to RemoveItemPermissionsDelegate.
            ListItemsCommon.ProcessListFolderItems(itemsCol,
                null, trv, null,
                true, true,
                RemoveItemPermissionsDelegate);
        }
        #endregion
        #endregion
    }
}
