/*
 * Builds the per-principal permission rows of a report for one scope (site collection, web or
 * list) by writing into a shared DataRow that is renewed through trv.RenewRowSimple whenever
 * another row is needed. AddUsers first fills two SortedLists, Users and Groups, from the role
 * assignments, then adds claim users, empty groups, ghost users, site administrators and
 * anonymous-access rows as settings allow. It then loops over each user key and writes direct
 * permissions, SharePoint group permissions, claim permissions and, on the server object model,
 * permissions inherited through AD domain groups. The private helpers fill the two lists, choose
 * which given users a login stands for, and emit the claim and domain-group rows. They take the
 * caller's row and first-row flags by ref, so the row position carries across calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.SharePoint;

using galsaRio.Logic;
using ControlPoint.ThirdPartyWrapper;

using Belvovan.SPObjects;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;

using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.Core.Logic.Operations
{
    public partial class PermissionsOperationBase : OperationBase
    {
        /// <summary>
        /// This routine adds permissions for users to the Dataset.
        /// Permissions read from site collection are in two StringSortedLists - 
        /// -permissions for the scope (RoleAssignments)
        /// -permissions implicit in groups (for groups with permissions)
        /// The iRoleAsgmtColl that gets passed as the first parameter, contains all permissions for the scope.  
        /// Will be processed first.  If processing at the site collection level, the role assignment collection 
        /// will contain everyone with permissions granted at the scope of the site collection. 
        /// If processing site, it will contain all users with site level permissions. 
        /// In either case, all users with given permissions will be processed first.
        /// 
        /// Second phase of the routine adds permissions that are implicit in the groups identified in the first step.  
        /// The Groups sorted list will contain a list of all defined groups and the permissions at their disposal.  
        /// Each row will be annotated with the source group and the implicit permission.  
        /// </summary>
        public void AddUsers(IxcRoleAssignmentCollection iRoleAsgmtColl, ref DataRow workRow, List<string> givenUsers, IxcCPWeb iWeb)
        {
            // Users and Groups are filled by ExtractUsersAndGroupsFromRoleAssignments and the
            // later helpers, and are read by every step that follows; user entries are looked up
            // through GetUserMark and group entries through IsTherePermissions.
            var Users = new SortedList();
            var Groups = new SortedList();
            // Stays null unless the client object model lookup below succeeds, so hasExternalUsers
            // is false for server runs and for failed lookups.
            List<string> externalSiteUsers = null;
            bool hasExternalUsers = false;
            // Keyed by the lowercased login passed to ProcessPermissionsOfDomainGroups as
            // givenUser; each list holds the domain groups already emitted for that login, so a
            // group yields at most one row per login in this call.
            Dictionary<string, List<string>> domainGroupsProcessed = new Dictionary<string, List<string>>();

            // Only bracket each ProcessPermissionsOfDomainGroups call; the elapsed seconds are
            // added to trv.totalSecondsForADGroupMembers.
            DateTime startProcessTime = DateTime.MinValue;
            DateTime stopProcessTime = DateTime.MinValue;

            // Stays empty unless the AD override setting is on and the caller is not a site
            // collection admin; it is only passed to DoesUserHavePermsToViewMembers.
            List<string> lstloggedInUserADGroup = new List<string>();

            // True only when the setting is on, the run is not an action and the current user has
            // FullMask; when true the per-group member visibility check at the group loop is
            // skipped.
            bool isSCAdmin = false;
            if (SNames.IsTrue("ALLOWFULLCONTROLWEBUSERSFORPERMS"))
                //Check whether current user is site collection admin 
                isSCAdmin = trv.isAction == false && iWeb.DoesUserHavePermissions(trv.sCurrentUser, SPBasePermissions.FullMask);

            //Check whether the logged in user is a member of the domain group because graph api's do not send this information
            if (SNames.IsTrue("OVERRIDEADHIEARCHYFORPERMS") && !isSCAdmin)
            {
                // The de-claimed, lowercased name is split on the backslash; only a two-part form
                // such as "domain\name" gives ["domain","name"] and an AD lookup, while any other
                // count leaves the group list empty.
                var userNames = (CoreSPCompatible.DeClaimName(iWeb, trv.sCurrentUser).ToLower()).Split('\\').ToList();
                if (userNames.Count == 2)
                {
                    lstloggedInUserADGroup = ActDirGroupUserSupport.GetAllADGroupsForUser(userNames[0], userNames[1]);
                    // Lowercased so later membership comparisons do not depend on the case AD
                    // returns.
                    lstloggedInUserADGroup = lstloggedInUserADGroup.ConvertAll(d => d.ToLower());
                }
            }
            // True when the current level's ordinal is WEB or deeper; it picks the row levels used
            // in the loop and suppresses anonymous-access rows.
            bool isSubWeb = (int)trv.currLevel >= (int)SPLevel.WEB;

            LoggingUtil.WriteTrace(TraceLevel.Info, " starting AddUsers ", Traverse.TraverseDetailsSwitch);

            var clientWeb = iWeb as CPWeb;

            // All of the work happens only for discovery, rows carrying an ADMINISTRATOR column,
            // or the DELETEUSER and ADDUSER operations; any other call only writes the trace
            // lines.
            if (trv.isDiscovery || workRow.Table.Columns["ADMINISTRATOR"] != null || trv.sGOperationCode == "DELETEUSER" || trv.sGOperationCode == "ADDUSER")
            {
                // Runs once before users are gathered; InitializeCPAdmin is then called for each
                // user inside the loop.
                InitializeCPAdminRightsCalculation();

                // Every later step reads the users and groups collected here, so this call has to
                // come first.
                ExtractUsersAndGroupsFromRoleAssignments(iRoleAsgmtColl, givenUsers, iWeb, Users, Groups);

                if (SPAccessC.isClientOM)
                {
                    // The client web supplies the context used only for the external-user lookup
                    // below.
                    CPWebClient cpWeb = iWeb as CPWebClient;
                    Microsoft.SharePoint.Client.ClientContext ctx = cpWeb.GetContext();

                    //CSOM throttling connection is problem if too many users are using it.
                    //There is no point in doing this since our credentials are used to read the external users
                    if (SNames.IsTrueOrDefault(SNames.TurnOffCSOMThrottling))
                    {
                        // The handler sets the throttling user agent on every request made through
                        // this context afterwards, including the lookup that follows.
                        ctx.ExecutingWebRequest += delegate (object sender, Microsoft.SharePoint.Client.WebRequestEventArgs e)
                        {
                            e.WebRequestExecutor.WebRequest.UserAgent = SPAccessClientC.USERAGENT_FOR_THROTTLING;
                        };
                    }

                    try
                    {
                        // Any exception falls into the catch, which only loads and traces the
                        // current login; externalSiteUsers then stays null and no user is marked
                        // external.
                        externalSiteUsers = HelperOnline.GetExternalUsersFromSite(ref ctx, cpWeb.Url);
                    }
                    catch (Exception)
                    {
                        //this may not be a the root web of a site collection so we just have to load Current User and get can back on with life
                        ctx.Load(ctx.Web.CurrentUser, l => l.LoginName);
                        ctx.ExecuteQuery();
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Non Global Administrator user :" + ctx.Web.CurrentUser.LoginName + " ran the action. External users are excluded", SPAccessC.SPAccessSwitch);
                    }
                    // An empty list counts as no external users, so IsJustExternalUsers filtering
                    // is not applied in that case.
                    hasExternalUsers = (externalSiteUsers != null && externalSiteUsers.Count > 0);
                }
                LoggingUtil.WriteTrace(TraceLevel.Verbose, " in AddUsers, before AddUserFromClaim ", Traverse.TraverseTimingSwitch);
                // Reset before AddUserFromClaim runs.
                noHotFixForClaimsMessage = false;
                //Removing the DoesUserHavePermissions(iWeb.CurrentUser, SPBasePermissions.FullMask) check to pick up the permissions of Admin and the users without Full Control.
                //This will be useful when we process site collections in site quota reports.
                Dictionary<string, SortedList> UserClaims = null;
                // Claims are read only on a claims-enabled, non-discovery, on-premises run; the
                // result maps a user name to a SortedList of claim names and their permissions,
                // used later by ProcessClaimPermissions.
                bool isClaimsEnabled = VersionCompatible.IsClaimsEnabled(iWeb.ParentSite);
                if (isClaimsEnabled && trv.isDiscovery == false && SPAccessC.isOnline == false)
                {
                    try
                    {
                        // Any exception is swallowed and UserClaims stays null, so no claim rows
                        // are written for this scope.
                        UserClaims = AddUserFromClaim(((CPRoleAssignmentCollection)iRoleAsgmtColl).SPRoleAssignmentCollection, clientWeb.GetWeb(), Users, Groups, givenUsers);
                    }
                    catch
                    {
                        // not important, since if filtered by these users we're not going to find claim users in most races
                        //  and, we don't care about ptions about them in most races
                    }
                }

                // Empty groups are added only when a group filter is set, the scope has unique
                // assignments or uniqueness is not required, the filter asks for all, empty or
                // site collection groups, and no given users were passed.
                if(!string.IsNullOrEmpty(spGrpsToConsider))
                {
                    if ((trv.isUniqueOnly == true && iRoleAsgmtColl.Parent.HasUniqueRoleAssignments == true) || trv.isUniqueOnly == false)
                    {
                        if (spGrpsToConsider.Contains("SPGROUPSALL") || spGrpsToConsider.Contains(xcAdminResources.GRPSEMPTY) || spGrpsToConsider == "SCGROUPS") //Always by default search for the empty groups only for broken groups or when the property settings are set to return empty groups.
                        {
                            if (givenUsers == null || (givenUsers != null && givenUsers.Count == 0)) //In any case, if givenusers are passed we need not search for the empty groups.
                            {
                                AddEmptyGroups(Groups, iWeb, workRow, trv.currLevel, iRoleAsgmtColl);
                            }
                        }
                    }
                }

                // When a group filter is set that names none of functioning, all or site
                // collection groups, the method ends here after any empty-group rows, skipping all
                // user rows, the discovery row restore and the final trace line.
                if (!string.IsNullOrEmpty(spGrpsToConsider) && spGrpsToConsider.Contains(xcAdminResources.GRPSFUNCTIONING)==false && spGrpsToConsider.Contains("SPGROUPSALL") == false && spGrpsToConsider.Contains("SCGROUPS") == false) 
                    return;
             
                // Ghost users are only added at the root web, and only for users not already in
                // Users.
                if (isGhostUsers && iWeb.IsRootWeb) // Add users from DLL that aren't in any role assgt but still have permissions (test cases DIS08, DIS09)
                {
                    AddGhostUsersToUsersList(iWeb, Users);
                }

                // Decides whether the first user writes into the incoming row or a renewed one: a
                // renewed row when the last row belonged to a no-access group, or in a
                // comprehensive report at a non-LIST level. After the first user it becomes true,
                // so every later user gets a fresh row.
                bool workRowIsByItself = IsLastRowBelongsToNoAccessGrp || ((trv.isComprehensiveRightsReport == true) && galsaRio.Logic.Common.xc2string(workRow["LEVEL"]) != SPLevel.LIST.ToString());
                // Cleared so the flag only affects the first user of this call.
                IsLastRowBelongsToNoAccessGrp = false;


                // Site administrators are added with empty permission sets, so they are reported
                // even without any role assignment.
                AddSiteAdministratorsToUsersList(iWeb, Users);

                DataRow userRightsRow = null;

                List<string> potentialADGroups = null;

                // In discovery the caller's row is kept aside and a USERRIGHTS row is used; the
                // caller's row is restored after the loop.
                if (trv.isDiscovery)
                {
                    userRightsRow = workRow;
                    workRow = trv.GetWorkRow("USERRIGHTS", workRow);
                }
                
                // Anonymous-access rows are written only at site collection level and only when
                // the web is a CPWeb.
                if (!isSubWeb && clientWeb != null)
                {
                    AddAnonymousAccessRows(workRow, clientWeb.GetWeb());
                }

                // AnonymousOnly ends a non-discovery run after the anonymous rows.
                if (!trv.isDiscovery && AnonymousOnly == true)
                {
                    return;
                }

                // Filled either by implicit AD expansion or with the domain groups in Users; it is
                // only read on the server object model path in the loop.
                potentialADGroups = new List<string>();
                if (clientWeb != null)
                {
                    GetPotentialADGroups(clientWeb.GetWeb(), Users, ref potentialADGroups);
                }
                LoggingUtil.WriteTrace(TraceLevel.Info, "PERFDATA, in AddUsers, web = " + iWeb.Title + ", number of users = " + Users.Keys.Count, Traverse.TraverseTimingSwitch);

                // SortedList keys come in sorted order, so rows are emitted in key order.
                foreach (string userLogin_ in Users.Keys)
                {
                    //ids in the form of 'wwwww_UNIQUEID' are not true users and must be consumed for processing but not reported
                    if (userLogin_.StartsWith("wwwww_"))
                        continue;

                    bool isInUsers = true;
                    IxcCPUser iUser = null;
                    List<string> usersToProcess = new List<string>();
                    Dictionary<string, string> whoIsIt = new Dictionary<string, string>();
                    bool isExtUser = false;
                    if (hasExternalUsers)
                    {
                        // IsJustExternalUsers skips internal users only when an external list was
                        // read; if the lookup failed every user is processed.
                        isExtUser = HelperOnline.IsExternal(userLogin_, externalSiteUsers);
                        if (IsJustExternalUsers && !isExtUser)
                            continue;
                    }

                    // iUser stays null when the mark is not a key in Users; isNotSiteAdministrator
                    // records only that, while site-admin status is read from iUser.IsSiteAdmin
                    // later.
                    string userLoginMark = GetUserMark(userLogin_);
                    if (Users.ContainsKey(userLoginMark))
                    {
                        iUser = (IxcCPUser)Users[userLoginMark];
                    }

                    bool isNotSiteAdministrator = iUser == null;
                    InitializeCPAdmin(userLogin_);
                    #region givenUsers != null //If the user didn't specify users to report on search... we continue on.
                    // With given users, the helper decides whether this login is reported and for
                    // which entries; a domain group is compared by its lowercased name instead of
                    // its login.
                    if (givenUsers != null)
                    {
                        string testUserLogin = iUser != null && iUser.IsDomainGroup ? iUser.Name.ToLower() : userLogin_;
                        FindUsersToProcessFromGivenUsers(givenUsers, iWeb, Users, testUserLogin, ref isInUsers, usersToProcess, whoIsIt);
                    }
                    #endregion
                    else
                    {
                        // One empty entry means one pass that reports the scope's own login.
                        usersToProcess.Add("");
                    }

                    if (isInUsers)
                    {
                        // First-row flag: the first pass writes into the current row and each
                        // later pass renews it; FirstPermissionRoleAssignmentRow and the helpers'
                        // renewRow follow the same pattern.
                        bool FirstPermGroupAssignmentRow = false;

                        // Site collection scope uses Permission and USER; a sub web uses WEB for
                        // both; anything deeper than WEB uses LIST for both, e.g. a LIST level run
                        // gives LIST rows.
                        SPLevel userLevel = SPLevel.Permission;
                        SPLevel permissionLevel = SPLevel.USER;

                        if (isSubWeb)
                        {
                            userLevel = permissionLevel = SPLevel.WEB;
                        }

                        if ((int)trv.currLevel > (int)SPLevel.WEB)
                        {
                            userLevel = permissionLevel = SPLevel.LIST;
                        }

                        if (workRowIsByItself)
                            workRow = trv.RenewRowSimple(workRow, userLevel);
                        else
                            workRowIsByItself = true;

                        if (isGhostUsers)
                        {
                            // Only ghost-user runs record whether orphan links may be deleted.
                            workRow["AllowOrphanDelete"] = AllowDeleteLinks;
                        }

                        foreach (string userToProcess in usersToProcess)
                        {
                            if (FirstPermGroupAssignmentRow)
                                workRow = trv.RenewRowSimple(workRow, userLevel);
                            else
                                FirstPermGroupAssignmentRow = true;

                            Traverse.SetData(workRow, "ADMEMBER", "0");

                            // The SITEADMIN mark is skipped for COPYUSER and for DELETEUSER unless
                            // the profile is deleted; it also needs no permission limit, or a
                            // limit that includes SITEADMIN.
                            if (trv.sGOperationCode != "COPYUSER" &&(trv.sGOperationCode != "DELETEUSER" || ((UsrMgrData)trv.ActionData).blnDeleteProfile))
                            {
                                if (isNotSiteAdministrator == false && iUser.IsSiteAdmin)
                                {
                                    if (!string.IsNullOrEmpty(trv.limitPermission) && trv.limitPermission.Contains("SITEADMIN") || string.IsNullOrEmpty(trv.limitPermission))
                                    {
                                        Traverse.SetData(workRow, "SITEADMIN", "+");
                                    }
                                }
                            }

                            string sUserKey = null;
                            string sUserName = null;
                            string displayNameKey = null;
                            // Despite its name, this flag is true when no users were given (userToProcess
                            // is empty) or when the given entry resolved to something other than a
                            // group ("G"). In that case the row reports the scope's own login.
                            // Otherwise the row reports the given name itself.
                            bool isAGroup = (userToProcess == "" || whoIsIt[userToProcess] != "G");

                            if (isAGroup)
                            {
                                sUserName = userLogin_;
                                displayNameKey = userLogin_;
                                // Domain groups are shown by display name when one is known; the
                                // display-name lookup for USERNAME still uses the raw login.
                                if (iUser != null && iUser.IsDomainGroup && DisplayNames.ContainsKey(sUserName))
                                    sUserName = DisplayNames[sUserName];
                                if (CalculateTotals)
                                    AddUsertoTotals(iUser, userLogin_);

                                if (isGhostUsers)
                                {
                                    string lowerLogin = userLogin_.ToLower();
                                    string extraInfo = "";
                                    // With both conditions the name reads like "name (<DISABLED>,
                                    // <RENAMED>: other)", using the resource strings and the
                                    // renamed-to value.
                                    if (DisabledAccounts.Contains(lowerLogin))
                                        extraInfo = xcAdminResources.DISABLED;
                                    if (RenamedAccounts.ContainsKey(lowerLogin))
                                        extraInfo = ((extraInfo != "" ? extraInfo + ", " : "") + xcAdminResources.RENAMED + ": " + RenamedAccounts[lowerLogin]);
                                    if (extraInfo != "")
                                        sUserName = sUserName + " (" + extraInfo + ")";
                                }

                                // A marker entry "wwwww_LASTADMIN" plus the lowercased login in
                                // Users flags the last admin; this replaces any display name or
                                // ghost suffix set above with the raw login.
                                if (Users["wwwww_LASTADMIN" + userLogin_.ToLower()] != null)
                                    sUserName = userLogin_ + " " + xcAdminResources.LASTADMIN;
                                
                            }
                            else
                            {
                                sUserName = userToProcess;
                                displayNameKey = userToProcess;
                            }

                            Traverse.SetData(workRow, SPLevel.USER.ToString(), sUserName);
                            // USERNAME is empty when no display name is stored under the key.
                            Traverse.SetData(workRow, "USERNAME", DisplayNames.ContainsKey(displayNameKey) ? DisplayNames[displayNameKey] : "");

                            // ISGROUP is 1 only for a found domain group when AUTHHOSTED is not
                            // forms; a claim-based domain group is then set to 2 below.
                            bool isGroup = !isNotSiteAdministrator && !(galsaRio.Logic.CoreCommon.getAppSettings("AUTHHOSTED").ToLower()== "forms") && iUser.IsDomainGroup;                                                        
                            Traverse.SetData(workRow, "ISGROUP", galsaRio.Logic.Common.xcBool2Int(isGroup).ToString());
                           
                            ////For ClaimAsAreport
                            if (isClaimsEnabled && iUser != null && iUser.IsDomainGroup && iUser != null && VersionCompatible.IsUserAClaim(iUser.Login))
                                workRow["ISGROUP"] = "2"; //Set as Claims

                            // The de-claimed name is used to look up member counts in
                            // lstProcessedGroups; it is also passed by ref to the domain-group
                            // helper, which overwrites it.
                            string userAlt = (iUser != null) ? CoreSPCompatible.DeClaimName(iWeb, iUser) : null;
                            // ISEMPTYGROUP is set only when the column exists, the row is a plain
                            // group and the group was already counted; zero members marks it empty
                            // and forces ADMEMBER to 0.
                            if (workRow.Table.Columns["ISEMPTYGROUP"] != null && workRow["ISGROUP"].ToString() == "1" && iUser != null
                                && trv.lstProcessedGroups != null && trv.lstProcessedGroups.ContainsKey(userAlt.ToLower()))
                            {//For the Discovery reports, we show emptygroups when the total members in group = 0
                                if (trv.lstProcessedGroups[userAlt.ToLower()].Count == 0)
                                {
                                    Traverse.SetData(workRow, "ISEMPTYGROUP", "1");
                                    Traverse.SetData(workRow, "ADMEMBER", "0");
                                }
                                else
                                    Traverse.SetData(workRow, "ISEMPTYGROUP", "0");
                            }

                            // Group columns are blanked before the group rows below fill them, so
                            // a row without a group reports empty values.
                            workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = string.Empty;

                            workRow["GROUPID"] = string.Empty;

                            if (iUser != null && iUser.Login != null)
                            {
                                // The login is escaped with RFC 3986 rules, e.g. "dom\a b" becomes
                                // "dom%5Ca%20b".
                                sUserKey = Uri.EscapeDataString(iUser.Login);
                                Traverse.SetData(workRow, "SYSUSERKEY", sUserKey);
                                LoggingUtil.WriteTrace(TraceLevel.Info, "iUser.Login: " + iUser.Login, Traverse.TraverseTimingSwitch);
                                
                            }
                            
                            bool FirstPermissionRoleAssignmentRow = false;
                            if (isAGroup && isNotSiteAdministrator == false)
                            {
                                // True when direct permissions were written, or when a site admin
                                // is reported with no permission limit.
                                FirstPermissionRoleAssignmentRow = AddPermissions<SPRoleType>(workRow, userLogin_, Users) || (isNotSiteAdministrator == false && iUser.IsSiteAdmin && string.IsNullOrEmpty(trv.limitPermission));
                                
                                // A site admin with no direct permissions still keeps its row when
                                // the permission limit includes SITEADMIN.
                                if (!FirstPermissionRoleAssignmentRow && iUser.IsSiteAdmin && trv.limitPermission.Contains("SITEADMIN"))
                                {
                                    FirstPermissionRoleAssignmentRow = true;
                                    Traverse.SetData(workRow, SPLevel.USER.ToString(), sUserName);
                                }

                                // When only direct users are wanted and none were written, the row
                                // keeps no user name.
                                if(FirstPermissionRoleAssignmentRow == false && trv.DirectUsersOnly)
                                {//Affectd reports : Comprehensive User, SiteColQuota With All Users
                                    workRow["USER"] = "";
                                }
                                else
                                {
                                    IxcCPGroupCollection iGroups = iUser.Groups;
                                    if (iGroups != null)
                                    {
                                        foreach (IxcCPGroup iGroup in iGroups)
                                        {
                                            // A group gets a row only when it holds permissions in
                                            // Groups and its name contains the name filter
                                            // case-insensitively, e.g. filter "own" matches "Site
                                            // Owners".
                                            if (IsTherePermissions(iGroup.Name, Groups))
                                            {
                                                if (string.IsNullOrEmpty(spGroupNameIncludes) || iGroup.Name.ToLower().Contains(spGroupNameIncludes.ToLower()))
                                                {
                                                    bool canViewMembersInGroup = true;
                                                    if (trv.isUserSCAdmin == false && isSCAdmin == false)
                                                    {//check for current user input level is not SiteCollection.
                                                        // Callers without site collection admin rights see
                                                        // the group row but, when they cannot view its
                                                        // members, with USER and USERNAME blanked.
                                                        canViewMembersInGroup = DoesUserHavePermsToViewMembers(iGroup, trv.sCurrentUser, lstloggedInUserADGroup);
                                                    }
                                                    if (FirstPermissionRoleAssignmentRow)
                                                        workRow = trv.RenewRowSimple(workRow, permissionLevel);
                                                    else
                                                        FirstPermissionRoleAssignmentRow = true;

                                                    if (canViewMembersInGroup == false)
                                                    {
                                                        workRow["USER"] = "";
                                                        workRow["USERNAME"] = "";
                                                    }
                                                    else
                                                    {
                                                        Traverse.SetData(workRow, SPLevel.USER.ToString(), sUserName);
                                                        Traverse.SetData(workRow, "SYSUSERKEY", sUserKey);
                                                    }
                                                    workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = iGroup.Name;
                                                    Traverse.SetData(workRow, "GROUPID", iGroup.ID.ToString());
                                                    // The flag takes this group's result, so when no
                                                    // permission was added the next group overwrites
                                                    // this same row instead of renewing it.
                                                    FirstPermissionRoleAssignmentRow = AddPermissions<SPRoleType>(workRow, iGroup.Name, Groups);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (SPAccessC.isClientOM)
                            {
                                // ISEXTERNAL is only written on the client object model path.
                                Traverse.SetData(workRow, "ISEXTERNAL", isExtUser? "+" : string.Empty);
                            }

                            // Claims are matched by the name written to the row, so a display name
                            // or suffix set above can prevent a match.
                            if (UserClaims != null && UserClaims.ContainsKey(sUserName))
                            {
                                ProcessClaimPermissions(ref workRow, iWeb, UserClaims, permissionLevel, sUserName, ref FirstPermissionRoleAssignmentRow);
                            }

                            //SP AD integration - if owssvr lookup possible, don't reprocess this list
                            //no AD lookup in Lookup mode
                            if (!SPAccessC.isClientOM)
                            {
                                // AD group permissions are read only on the server object model,
                                // for non-action runs or for discovery when potential groups exist
                                // and AD discovery is not skipped.
                                if (trv.isAction == false || (trv.isDiscovery == true && (potentialADGroups.Count > 0 && trv.skipDiscoveryOfPermisionsViaAD == false)))
                                {
                                    // The scope login is used when no given user applies or the
                                    // given entry is not "G"; otherwise the given entry itself is
                                    // the login.
                                    string myUserLogin = ((userToProcess != "" && whoIsIt[userToProcess] != "G") || (userToProcess == "")) ? userLogin_ : userToProcess;

                                    // Same condition as above, also requiring that a user object
                                    // was found.
                                    bool testPerms = ((userToProcess != "" && whoIsIt[userToProcess] != "G") || (userToProcess == "")) && !isNotSiteAdministrator;
                                    foreach (string potentialDomainGroup in potentialADGroups)
                                    {
                                        if (!potentialDomainGroup.StartsWith("wwwww_"))
                                        {
                                            //this var is the lookup key of AD ldap groups, so this does the check against the
                                            //legal list of all groups incl DLLs (when a DLL filter applied), and which AD groups were found (if AD filter applied)
                                            IxcCPUser iDGUser = (IxcCPUser)Users[GetUserMark(potentialDomainGroup)];
                                            // Only entries that resolve to a domain group in Users
                                            // are processed; other keys in the list are ignored.
                                            if (iDGUser != null && iDGUser.IsDomainGroup)
                                            {

                                                LoggingUtil.WriteTrace(TraceLevel.Info, " in AddUsers, before ProcessPermissionsOfDomainGroups "
                                                                                          + userLogin_ + " " + potentialDomainGroup
                                                                                          , Traverse.TraverseTimingSwitch);
                                                startProcessTime = DateTime.Now;
                                                ProcessPermissionsOfDomainGroups(ref workRow, iWeb, Users, Groups, domainGroupsProcessed,
                                                                                 userLogin_, permissionLevel, sUserName, ref userAlt, myUserLogin, ref testPerms, 
                                                                                 potentialDomainGroup, iDGUser);
                                                stopProcessTime = DateTime.Now;
                                                var totalSecs = stopProcessTime.Subtract(startProcessTime).TotalSeconds;
                                                trv.totalSecondsForADGroupMembers += Convert.ToDecimal(totalSecs);
                                                LoggingUtil.WriteTrace(TraceLevel.Info, "PERF_DATA," + iWeb.Title + ", took this many seconds to process ad group members (old) " + totalSecs.ToString(), Traverse.TraverseTimingSwitch);
                                                LoggingUtil.WriteTrace(TraceLevel.Info, " in AddUsers, after ProcessPermissionsOfDomainGroups ", Traverse.TraverseTimingSwitch);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // In discovery the last working row is added to its table only if still detached
                // and worth keeping, then the caller's row is restored.
                if (trv.isDiscovery)
                {
                    if (workRow.RowState == DataRowState.Detached && trv.isRowValuable(workRow))
                    {
                        workRow.Table.Rows.Add(workRow);
                    }
                    workRow = userRightsRow;
                }

                //if a site also has RUDs and no perms, must report on rows that have been deleted
                if (iRoleAsgmtColl.Parent.HasUniqueRoleAssignments
                    && trv.sGOperationCode == "BACKUPPERMISSIONS")
                    AddEmptyGroups(Groups, iWeb, workRow, trv.currLevel, iRoleAsgmtColl);
            }
            LoggingUtil.WriteTrace(TraceLevel.Verbose, " ending AddUsers ", Traverse.TraverseTimingSwitch);
        }
        /// <summary>
        /// Replaces the caller's list: with implicit users the AD groups are expanded into users
        /// and cached groups, otherwise only the domain groups found in Users are returned.
        /// </summary>
        private void GetPotentialADGroups(SPWeb spWeb, SortedList Users, ref List<string> potentialADGroups)
        {
            if (trv.ImplicitUsers == true)
            {
                potentialADGroups = AddADGroupUsers2List(Users, trv.lstProcessedGroups, trv.hshUserGroups, DisplayNames, spWeb);
            }
            else
                potentialADGroups = GetDomainGroups(Users, spWeb);
        }

        /// <summary>
        /// Writes one row per claim of the user that holds permissions and passes the name filter,
        /// sharing the caller's first-row flag through isPermRenewRow.
        /// </summary>
        private void ProcessClaimPermissions(ref DataRow workRow, IxcCPWeb iWeb, Dictionary<string, SortedList> UserClaims,
            SPLevel level, string sUserName, ref bool isPermRenewRow)
        {
            SortedList permsForUser = UserClaims[sUserName];
            foreach (string claim in permsForUser.Keys)
            {
                if (IsTherePermissions(claim, permsForUser))
                {
                    if (string.IsNullOrEmpty(spGroupNameIncludes) || claim.ToLower().Contains(spGroupNameIncludes.ToLower()))
                    {
                        if (isPermRenewRow)
                            workRow = trv.RenewRowSimple(workRow, level);
                        else
                            isPermRenewRow = true;
                        Traverse.SetData(workRow, SPLevel.USER.ToString(), sUserName);
                        workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = claim;


                        // The group ID comes from XCClaims when the claim is known there, else
                        // from a web group with exactly the same name, else stays empty.
                        string groupID = string.Empty;
                        if (XCClaims.Count > 0 && XCClaims.ContainsKey(claim))
                        {
                            groupID = XCClaims[claim].ToString();
                        }
                        else
                        {
                            var grp = iWeb.GetGroups().SingleOrDefault(i => i.Name == claim);
                            if (grp != null)
                                groupID = grp.ID.ToString();
                        }
                        Traverse.SetData(workRow, "GROUPID", groupID);
                        // The flag takes this claim's result, so a claim that adds nothing leaves
                        // its row to be overwritten by the next claim.
                        isPermRenewRow = AddPermissions<SPRoleType>(workRow, claim, permsForUser);
                    }
                }
            }
        }

        /// <summary>
        /// Writes at most one row for a domain group per given login: the login's AD groups are
        /// read, and when the domain group matches the group's permissions and those of its
        /// SharePoint groups are added to the row.
        /// </summary>
        private void ProcessPermissionsOfDomainGroups(ref DataRow workRow, IxcCPWeb iWeb, SortedList Users,
                                                      SortedList Groups, Dictionary<string, List<string>> domainGroupsProcessed,
                                                      string userLogin, SPLevel level, string sUserName, ref string userAlt, 
                                                      string givenUser, ref bool renewRow, string potentialDomainGroup, IxcCPUser iDGUser)
        {
            // The lowercased login keys both the dedupe dictionary and the group cache in
            // trv.hshUserGroups.
            string userKey = givenUser.ToLower();
            List<string> domainGroupsProcessedForUser = null;
            
            // Gets or creates the list of domain groups already handled for this login.
            if (domainGroupsProcessed.ContainsKey(userKey))
                domainGroupsProcessedForUser = domainGroupsProcessed[userKey];
            if (domainGroupsProcessedForUser == null)
            {
                domainGroupsProcessedForUser = new List<string>();
                if (!domainGroupsProcessed.ContainsKey(userKey))
                    domainGroupsProcessed.Add(userKey, domainGroupsProcessedForUser);
            }

            // A group already handled for this login returns without touching the row.
            if (!domainGroupsProcessedForUser.Contains(potentialDomainGroup))
            {
                domainGroupsProcessedForUser.Add(potentialDomainGroup);

                Dictionary<string, bool> AllUsersGroups = new Dictionary<string, bool>();
                if (trv.hshUserGroups.ContainsKey(userKey))
                    AllUsersGroups = trv.hshUserGroups[userKey];
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, " in  ProcessPermissionsOfDomainGroups, before getUsersGroups " + galsaRio.Logic.CoreCommon.xc2string(userKey) + ". If we see it multiple times for one user within one operation run, IIS cache items are getting evicted.", ActDirGroupUser.SPActDirGroupUserSwitch);
                    AllUsersGroups = galsaRio.Logic.Common.getUsersGroups(userKey);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, " in  ProcessPermissionsOfDomainGroups, after getUsersGroups " + galsaRio.Logic.CoreCommon.xc2string(userKey), ActDirGroupUser.SPActDirGroupUserSwitch);
                    // If the lock is not obtained within 300 ms the groups are still used but not
                    // cached, so a later call may query AD again.
                    if (Monitor.TryEnter(trv.hshUserGroups, 300))
                    {
                        try
                        {
                            // Rechecked under the lock because another caller may have cached the
                            // login meanwhile.
                            if (!trv.hshUserGroups.ContainsKey(userKey))
                            {
                                trv.hshUserGroups[userKey] = AllUsersGroups;
                            }
                        }
                        finally
                        {
                            Monitor.Exit(trv.hshUserGroups);
                        }
                    }
                }
                string testPermissiveGroupName = potentialDomainGroup;


                userAlt = CoreSPCompatible.DeClaimName(iWeb, iDGUser); //used later for AD Hierarchy claims

                // The de-claimed group name is tried first; only if that is not "G" is the display
                // name tried, which then becomes the lowercased group name on the row.
                string whoIsIt = isItMe(userAlt, givenUser, AllUsersGroups);

                if (whoIsIt != "G")
                {
                    whoIsIt = isItMe(iDGUser.Name, givenUser, AllUsersGroups);
                    if (whoIsIt == "G")
                    {
                        testPermissiveGroupName = iDGUser.Name.ToLower();
                    }
                }
                if (whoIsIt == "G")
                {
                    // Shares the caller's first-row flag: renews when a row was already written,
                    // else writes into the current row.
                    if (renewRow)
                        workRow = trv.RenewRowSimple(workRow, level);
                    else
                        renewRow = true;

                    ActDirUserInfo uinfo = null;

                    if (galsaRio.Logic.CoreCommon.getAppSettings("PROCESSADHIERARCHY").ToLower() == "true")
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, " in  ProcessPermissionsOfDomainGroups, before FillGroupDataDict ", Traverse.TraverseTimingSwitch);
                        uinfo = ActDirGroupUser.FillGroupDataDict(userLogin, iDGUser.Name);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, " in  ProcessPermissionsOfDomainGroups, after FillGroupDataDict ", Traverse.TraverseTimingSwitch);
                    }

                    workRow["GROUP"] = testPermissiveGroupName;
                    if (uinfo == null || uinfo.GroupHierarchy == null)
                        workRow["GROUPADHIERARCHY"] = testPermissiveGroupName;
                    else
                    {
                        string fixedGroup = uinfo.GroupHierarchy.ToString();
                        // In discovery a hierarchy longer than 255 characters is cut to its first
                        // 255.
                        workRow["GROUPADHIERARCHY"] = trv.isDiscovery && fixedGroup.Length > 255 ? fixedGroup.Substring(0, 255) : fixedGroup;
                    }
                    Traverse.SetData(workRow, "GROUPID", "G");

                    string groupAdHierarchy = workRow["GROUPADHIERARCHY"].ToString();
                    // Built-in principals such as "everyone" or "nt authority..." are marked as
                    // non-AD members; any other hierarchy counts as an AD member.
                    if (!groupAdHierarchy.ToLower().StartsWith("nt authority")
                        && !groupAdHierarchy.ToLower().StartsWith("all authenticated")
                        && !groupAdHierarchy.ToLower().StartsWith("builtin")
                        && !groupAdHierarchy.ToLower().StartsWith("everyone"))
                    {
                        Traverse.SetData(workRow, "ADMEMBER", "1");
                    }
                    else
                    {
                        Traverse.SetData(workRow, "ADMEMBER", "0");
                    }

                    // Only fills ISEMPTYGROUP when empty, keeping a value set earlier in AddUsers.
                    if (workRow.Table.Columns["ISEMPTYGROUP"] != null && string.IsNullOrEmpty(workRow["ISEMPTYGROUP"].ToString()))
                    {
                        Traverse.SetData(workRow, "ISEMPTYGROUP", "0");
                    }

                    // Combines the domain group's own permissions with those of each of its
                    // SharePoint groups; USER is written only when at least one permission was
                    // added.
                    bool permissionAdded = AddPermissions<SPRoleType>(workRow, potentialDomainGroup, Users);

                    foreach (IxcCPGroup iGroup in iDGUser.Groups)
                    {
                        permissionAdded |= AddPermissions<SPRoleType>(workRow, iGroup.Name, Groups);
                    }
                    if (permissionAdded)
                    {
                        Traverse.SetData(workRow, SPLevel.USER.ToString(), sUserName);
                    }
                }
            }
        }
        /// <summary>
        /// Adds each user of the web that is not yet in Users by lowercased login and that
        /// isUserAGhost accepts, with an empty permission set.
        /// </summary>
        private void AddGhostUsersToUsersList(IxcCPWeb iWeb, SortedList Users)
        {
            var ghostUsers = VersionCompatible.GetAllUsersInSPWeb(iWeb);
            foreach (IxcCPUser iUser in ghostUsers)
            {
                if (!Users.ContainsKey(iUser.Login.ToLower()) && isUserAGhost(iUser))
                {
                    Dictionary<string, SPRoleType> perm = new Dictionary<string, SPRoleType>();
                    ProcessUserPerm(iUser, iWeb, perm, Users, DisplayNames, true);
                }
            }
        }
        /// <summary>
        /// Adds site administrators missing from Users; in ghost mode only ghost administrators are
        /// added.
        /// </summary>
        private void AddSiteAdministratorsToUsersList(IxcCPWeb iWeb, SortedList Users)
        {
            foreach (IxcCPUser iUser in iWeb.SiteAdministrators)
            {
                if (!Users.ContainsKey(iUser.Login.ToLower()))
                {
                    if (isGhostUsers == false || isUserAGhost(iUser))
                    {
                        Dictionary<string, SPRoleType> emptyRoleDefnDict = new Dictionary<string, SPRoleType>();
                        ProcessUserPerm(iUser, iWeb, emptyRoleDefnDict, Users, DisplayNames, true);
                    }
                }
            }
        }
        /// <summary>
        /// Sets isInUsers, fills usersToProcess and listWhoIsIt for each given entry this login
        /// matches, and returns isInUsers as well.
        /// </summary>
        private bool FindUsersToProcessFromGivenUsers(List<string> givenUsers, IxcCPWeb iWeb, SortedList Users, 
            string userLogin, ref bool isInUsers, List<string> usersToProcess, Dictionary<string, string> listWhoIsIt)
        {
            isInUsers = false;
            foreach (string givenUser in givenUsers)
            {
                // With an empty group cache no entry can match, so isInUsers stays false and
                // AddUsers skips the login.
                if (trv.hshUserGroups.Count > 0)
                {
                    string claimsDecodedUserLogin = CoreSPCompatible.DeClaimName(iWeb, userLogin);
                    string claimsDecodedGivenUser = CoreSPCompatible.DeClaimName(iWeb, givenUser);
                    string whoIsIt = isItMe(claimsDecodedUserLogin, claimsDecodedGivenUser, trv.hshUserGroups[givenUser.ToLower()]);
                    //In the Permissions report, for a given user group we will report all users in that AD group and also any other groups within that group
                    bool isUserOrGroup = whoIsIt == "U" || (whoIsIt == "G" && trv.isAction == false && IsGivenUserExistsInUsersList(givenUser, Users) == false); //Don't repeat the same users when running AD groups

                    // With implicit users, a login that is a nested group containing the given
                    // entry also counts as a match.
                    if (!isUserOrGroup && trv.ImplicitUsers && whoIsIt == "N" && trv.hshUserGroups.ContainsKey(userLogin.ToLower()))
                    {//This will catch the nested groups and show as a group
                        isUserOrGroup = trv.hshUserGroups[userLogin.ToLower()].ContainsKey(givenUser.ToLower());
                    }

                    if (isUserOrGroup)
                    {
                        // A wildcard entry records the matched login; otherwise the given entry is
                        // recorded, each once, with its match code.
                        string matchedLogin = isWildcardMatch(givenUser, userLogin) ? userLogin : givenUser;
                        if (!usersToProcess.Contains(matchedLogin))
                            usersToProcess.Add(matchedLogin);
                        if (!listWhoIsIt.ContainsKey(matchedLogin))
                            listWhoIsIt.Add(matchedLogin, whoIsIt);
                    }
                    isInUsers = isInUsers || isUserOrGroup;
                }
            }
            return isInUsers;
        }
    }
}
