/*
 * Decides whether a user may reach SharePoint lists, sites and site collections, and grants a
 * service account the database rights and web application policies it needs. The access checks
 * build on each other: `isSiteAccessible` calls `isUserSCAdmin`. In turn, `isUserSCAdmin` tries
 * site collection administrator membership, then the application pool identity, then web
 * application policies, expanding policy groups through SharePoint or Active Directory when
 * needed. Provisioning runs in order: `UpdateRights` grants configuration and service database
 * rights, then hands off to `UpdateAppPermissions`, which writes per-web-application policies
 * through `UpdateWebApplicationPolicy` and content database rights through `addRightsFull`.
 * `DisableWebAppDigest` returns the previous form digest setting, and the caller is expected to
 * pass that value back to `RestoreWAPDigest`. Most checks log and swallow exceptions, so a failure
 * usually shows up as a false result rather than as a thrown error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Diagnostics;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using System.DirectoryServices.AccountManagement;

using galsaRio.Logic;
using Belvovan.Datalayer;
using Belvovan.CPCommon;
using xcStandardLib;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Brabefen.Licensing;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPAccessAdmin;
using System.Web.Configuration;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using System.Web;
using System.Security.AccessControl;
using System.DirectoryServices;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.Core.Logic.Details
{
    /// <summary>
    /// Holds only static members and no fields, so each call depends on its arguments and on the
    /// static state of the helper classes it uses, such as SPAccessC and CoreCommon.
    /// </summary>
    public class Details1
    {
        /// <summary>
        /// Forwards with isReport false, so only oUser.NeedsListsChecking decides whether the
        /// unique-permission check runs.
        /// </summary>
        public static bool CheckListSecurity(ref SPUser spThisUser, SPWeb spweb, CPSecurableObject host, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser)
        {
            return CheckListSecurity(ref spThisUser, spweb, host, isUserSCAdmin, oUser, sCurrentUser, false);
        }

        /// <summary>
        /// Interface-based twin of the overload above; it also forwards with isReport false.
        /// </summary>
        public static bool CheckListSecurity(ref IxcCPUser spThisUser, IxcCPWeb spweb, CPSecurableObject host, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser)
        {
            return CheckListSecurity(ref spThisUser, spweb, host, isUserSCAdmin, oUser, sCurrentUser, false);
        }


        /*
         * Checks if a list or library is accessible
         * if the particular list or library has unique permission set
         */
        public static bool CheckListSecurity(ref SPUser spThisUser, SPWeb spweb, CPSecurableObject host, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser, bool isReport)
        {
            // Starts as accessible: a list that inherits permissions, or a caller who is a site
            // collection administrator, is never checked further.
            bool blnIsAccessible = true;
            // All three parts must hold for a check: unique role assignments, not an SC admin, and
            // either a report with the report override flag set or a user whose values demand list
            // checking. For example, unique permissions with isReport false and NeedsListsChecking
            // false return true without touching permissions.
            if (host.HasUniqueRoleAssignments && !isUserSCAdmin && ((isReport && oUser.isRSOverrideWithPermChecked) || oUser.NeedsListsChecking()))
            {
                // Once a check is required the default flips to denied, so any exception inside
                // the try leaves the list inaccessible.
                blnIsAccessible = false;
                try
                {
                    // The required permission normally comes from Common.GetCPUserPermission; the
                    // action-security override flag lowers it to ViewPages.
                    SPBasePermissions spPerm = Common.GetCPUserPermission();
                    if (oUser.isASOverrideWithPermChecked)
                        spPerm = SPBasePermissions.ViewPages;

                    // The permission test works from the user name string, not from spThisUser, so
                    // the ref user is not needed for the answer.
                    blnIsAccessible = SPAccess.DoesUserHavePermissions(host, sCurrentUser, spPerm);

                    // Fills the caller's ref user only when it is still null and only after the
                    // permission test, letting later calls in the same traversal reuse the lookup.
                    if (spThisUser == null)
                        spThisUser = VersionCompatible.FindSPUserInSPWeb(spweb, sCurrentUser);
                }
                catch
                {
                }
            }
            // Empty catch above: an exception from the lookup still returns whatever the
            // permission test had already set.
            return blnIsAccessible;
        }

        /// <summary>
        /// Same logic as the SPWeb overload, but the user lookup goes through the IxcCPWeb wrapper.
        /// </summary>
        public static bool CheckListSecurity(ref IxcCPUser spThisUser, IxcCPWeb iWeb, CPSecurableObject host, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser, bool isReport)
        {
            // Defaults to accessible for the same reasons as in the SPWeb overload.
            bool blnIsAccessible = true;
            if (host.HasUniqueRoleAssignments && !isUserSCAdmin && ((isReport && oUser.isRSOverrideWithPermChecked) || oUser.NeedsListsChecking()))
            {
                // Denied by default once inside the check, so a failure cannot grant access.
                blnIsAccessible = false;
                try
                {
                    // The permission used matches the SPWeb overload, including the ViewPages
                    // override.
                    SPBasePermissions spPerm = Common.GetCPUserPermission();
                    if (oUser.isASOverrideWithPermChecked)
                        spPerm = SPBasePermissions.ViewPages;

                    blnIsAccessible = SPAccess.DoesUserHavePermissions(host, sCurrentUser, spPerm);

                    // The ref user is filled only if the caller passed null.
                    if (spThisUser == null)
                        spThisUser = VersionCompatible.FindSPUserInSPWeb(iWeb, sCurrentUser);
                }
                catch
                {
                }
            }
            // The catch above is empty, so errors leave the result as set so far.
            return blnIsAccessible;
        }

        /*
         * Checks if a list or library is accessible
         * if the particular list or library has unique permission set
         */
        public static bool CheckListSecurity(ref IxcCPUser user, IxcCPWeb spweb, IxcCPList list, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser, bool isReport)
        {
            // List-wrapper variant; unlike the other overloads it must resolve the user object
            // before testing, because list.DoesUserHavePermissions takes a user rather than a
            // name.
            bool blnIsAccessible = true;
            // Same three-part gate as the other overloads, read from the list wrapper's
            // HasUniqueRoleAssignments.
            if (list.HasUniqueRoleAssignments && !isUserSCAdmin && ((isReport && oUser.isRSOverrideWithPermChecked) || oUser.NeedsListsChecking()))
            {
                // Denied by default once inside the check.
                blnIsAccessible = false;
                try
                {
                    // Required permission, overridden by ViewPages when the action-security
                    // override flag is set.
                    SPBasePermissions spPerm = Common.GetCPUserPermission();
                    if (oUser.isASOverrideWithPermChecked)
                        spPerm = SPBasePermissions.ViewPages;

                    // Resolves a user only when the caller did not supply one; a supplied user is
                    // used as is.
                    if (user == null)
                    {
                        // On claims-enabled sites the name is first ensured at the root level, and
                        // the ensured login is used for the lookup; otherwise the raw name is
                        // looked up directly.
                        if (VersionCompatible.IsClaimsEnabled(spweb.Site))
                        {
                            // EnsureUser can return null, in which case user stays null here.
                            IxcCPUser ensuredUser = spweb.EnsureUser(sCurrentUser, SPLevel.SPRoot);
                            if (ensuredUser != null)
                                user = spweb.FindUser(ensuredUser.Login);
                        }
                        else
                            user = spweb.FindUser(sCurrentUser);

                    }
                    // Whatever user the lookups produced is passed on, and the result replaces the
                    // denied default.
                    blnIsAccessible = list.DoesUserHavePermissions(user, spPerm);
                }
                catch (Exception ex)
                {
                    // Exceptions are only traced at Info level, and the method returns the denied
                    // default.
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Exception in CheckListSecurity function:" + ex.ToString(), SPAccess.SPAccessSwitch);
                }
            }
            return blnIsAccessible;
        }

        /// <summary>
        /// Forwards with isReport false, as the other short overloads do.
        /// </summary>
        public static bool CheckListSecurity(ref IxcCPUser spThisUser, IxcCPWeb spweb, IxcCPList list, bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser)
        {
            return CheckListSecurity(ref spThisUser, spweb, list, isUserSCAdmin, oUser, sCurrentUser, false);
        }

        /// <summary>
        /// Builds the farm administrator list from the central administration site and stores it in
        /// the shared cache under the key FARMERS, where other code can read it without walking
        /// SharePoint again.
        /// </summary>
        public static void FindFarmAdministrators()
        {
            // Collects lowercase login names; the list is not cleared between web applications.
            List<string> lsFarmUsers = new List<string>();
            List<SPWebApplication> wAs = SPAccessC.GetWebApplications();
            foreach (SPWebApplication wap in wAs)
            {
                // Only the central administration web application is examined, and the cache store
                // below runs once for each such application.
                if (wap.IsAdministrationWebApplication)
                {
                    // Uses the first site collection of central administration and disposes of it
                    // when done.
                    using (SPSite s = wap.Sites[0])
                    {
                        SPWeb rootWeb = s.RootWeb;
                        SPGroup foundGroup = null;
                        // Walks every group of the root web and selects those bound to a role of
                        // type Administrator.
                        foreach (SPGroup g in rootWeb.Groups)
                        {
                            if (foundGroup == null)
                            {
                                foreach (SPRole role in g.Roles)
                                {
                                    if (role.Type == SPRoleType.Administrator)
                                    {
                                        foreach (SPUser spuser in g.Users)
                                        {
                                            // Domain groups are expanded into their members
                                            // through Active Directory; individual users are added
                                            // directly.
                                            if (spuser.IsDomainGroup)
                                            {
                                                try
                                                {
                                                    bool blnSNF = false;
                                                    // AD members are appended as returned, without the
                                                    // lowercase and duplicate check applied to
                                                    // individual users; a failed AD lookup is ignored,
                                                    // so that group adds nobody.
                                                    lsFarmUsers.AddRange(ActDirGroupUser.GetADGroupUsers(spuser.LoginName, true, ref blnSNF));
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else
                                            {
                                                // Individual logins are stored lowercase and only
                                                // once.
                                                if (!lsFarmUsers.Contains(spuser.LoginName.ToLower()))
                                                    lsFarmUsers.Add(spuser.LoginName.ToLower());
                                            }
                                        }
                                    }

                                }
                            }

                        }
                    }
                    // after populating the list of Administrators store it in the centralAdmin Cache
                    xcCache.StoreCacheObject(lsFarmUsers, "FARMERS");
                }
            }
        }

        /// <summary>
        /// Returns true when a policy whose UserName equals the given string exactly
        /// (case-sensitive) has at least one role binding flagged IsSiteAdmin; the role type is not
        /// consulted.
        /// </summary>
        public static bool isUserInWAPPolicyWithFC(SPWebApplication spWap, string user)
        {
            foreach (SPPolicy spPolicy in spWap.Policies)
            {
                if (spPolicy.UserName == user)
                {
                    foreach (SPPolicyRole spPolicyRole in spPolicy.PolicyRoleBindings)
                    {
                        if (spPolicyRole.IsSiteAdmin)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Client object model path: when the wrapper is not a CPWeb and the farm is in client
        /// mode, the check runs against SharePoint Online. Otherwise it falls through to the
        /// server-side SPWeb overload.
        /// </summary>
        public static bool isUserSCAdmin(IxcCPWeb iWeb, string user)
        {
            // Tweak into the CPWeb, which tells me if I'm CSOM or not.
            CPWeb cpWeb = iWeb as CPWeb;
            
            // If cpWeb is null, I'm CSOM.  Address the CPWeb class since all of the client request is already made there
            if (cpWeb == null && SPAccessC.isClientOM)
            {
                // Since we are in ClientOM, we are SharePoint Online and the user name is claims encoded
                user = CoreCommon.GetCloudUserName(user);

                // In client mode the wrapper is expected to be a CPWebClient, which exposes the
                // site users cache and site id.
                CPWebClient cpWebC = iWeb as CPWebClient;

                // If site users are already loaded, the answer comes from that local data.
                // Otherwise a web service call is made with the site id and URL.
                if (cpWebC.IsSiteUsersInitialized())
                {
                    // The lookup uses the cloud-formatted name produced just above.
                    IxcCPUser iUser = iWeb.FindUser(user);
                    if (iUser == null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User " + user + " was not found in the web: " + iWeb.Url, Traverse.TraverseDetailsSwitch);
                        // A user missing from the web is treated as not an administrator.
                        return false;
                    }
                    else
                    {
                        // The answer is the IsSiteAdmin flag of the found user.
                        return iUser.IsSiteAdmin;
                    }
                }
                else
                {
                    // Cloud user names will have to be prefaced with the tenant and be claims encoded
                    return CommonWS.IsUserSCAdmin(user, cpWebC.GetSiteId(), cpWebC.Url, false);
                }
            }
            else
                return isUserSCAdmin(cpWeb.GetWeb(), user);
        }




        /*
         * Checks if a user is site collection admin
         * return bool:
         */
        public static bool isUserSCAdmin(SPWeb web, string sCurrentUser)
        {
            // Forwards with no users-to-groups map, so the policy check later relies on AD groups
            // or principal resolution only.
            return isUserSCAdmin (web, sCurrentUser, null);
        }

        /// <summary>
        /// The hosted path and the classic path give different answers for the same user, because
        /// only the classic path looks at the pool identity and web application policies.
        /// </summary>
        public static bool isUserSCAdmin(SPWeb web, string sCurrentUser, Dictionary<string, List<string>> UsersGroups)
        {
            // In hosted mode only the site admin group of the root web counts.
            if (SPAccessC.isHosted)
            {
                // The user is looked up in the root web of the site collection, not in the web
                // passed in.
                SPUser spWebUser = VersionCompatible.FindSPUserInSPWeb(web.Site.RootWeb, sCurrentUser);

                // A user not found in the root web is never an administrator in hosted mode.
                return spWebUser != null && VersionCompatible.IsUserInSiteAdminGroup(spWebUser, web, null);
            }
            else
                return isUserSCAdminClassic(web, sCurrentUser, UsersGroups);
        }

        /// <summary>
        /// Runs three checks in sequence under elevated privileges, and each later check runs only
        /// if the earlier ones returned false: site collection admin membership, application pool
        /// identity, then web application policy.
        /// </summary>
        public static bool isUserSCAdminClassic(SPWeb web, string sCurrentUser, Dictionary<string, List<string>> UsersGroups)
        {
            // Assigned inside the delegate; the closure captures it, so the value is visible after
            // RunWithElevatedPrivileges returns.
            bool bReturn = false;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Keeps the name exactly as passed, possibly claims-encoded, for the SharePoint
                // user lookup, while the declaimed lowercase form is used for string comparisons.
                string passedInInternalUserName = sCurrentUser;
                string sCurrentLower = SPAccessCore.CoreSPCompatible.DeClaimName(web, sCurrentUser).ToLower();

                List<string> ADGroupsForUser = new List<string>();
                // When this setting is on, all AD groups of the user are fetched once up front.
                // The policy check then tests membership against this list instead of resolving
                // each policy principal.
                if (SNames.IsTrue("OVERRIDEADHIEARCHYFORPERMS"))
                {
                    List<string> tokens = sCurrentLower.Split('\\').ToList();
                    if (tokens.Count == 2)
                    {
                        ADGroupsForUser = ActDirGroupUserSupport.GetAllADGroupsForUser(tokens[0], tokens[1]);
                        // Lowercased so that it matches the lowercased declaimed policy names
                        // compared later.
                        ADGroupsForUser = ADGroupsForUser.ConvertAll(d => d.ToLower());

                    }
                }

                SPWebApplication wap = web.Site.WebApplication;
                // The claims flag is taken from the web application and passed to both the site
                // admin and the policy checks.
                bool isClaims = VersionCompatible.IsClaimsEnabled(wap);

                // Site admin membership is checked first, with the name as originally passed.
                bReturn = IsSiteAdminOnSC(web, sCurrentUser, passedInInternalUserName, isClaims);

                if (!bReturn)
                    bReturn = IsPoolUser(web, sCurrentLower);
                if (!bReturn)
                    bReturn = IsWapPolicyUser(wap, web, sCurrentUser, sCurrentLower, UsersGroups, isClaims, ADGroupsForUser);
            });

            return bReturn;
        }

        /// <summary>
        /// Finds the user in the root web and asks whether they belong to the site admin group.
        /// When no user object is found, the name string is passed instead so the helper can work
        /// from it.
        /// </summary>
        private static bool IsSiteAdminOnSC(SPWeb web, string sCurrentUser, string passedInUser, bool isClaims)
        {
            bool bReturn = false;
            try
            {
                // Uses the name as originally passed, which may be claims-encoded, because that
                // matches how users are stored in the web.
                SPUser spWebUser = VersionCompatible.FindSPUserInSPWeb(web.Site.RootWeb, passedInUser);

                string logMessage = string.Format("isUserSCAdmin: User {0} was {1}found.  Web Application {2} is {3} Claims enabled.", new object[] { sCurrentUser, spWebUser == null ? "NOT " : "", web.Title, isClaims ? "" : "NOT" });
                LoggingUtil.WriteTrace(TraceLevel.Verbose, logMessage, SPAccess.SPAccessSwitch);

                // With a found user the name argument is null; without one, the user argument is
                // null and sCurrentUser is supplied.
                bReturn = spWebUser == null ? VersionCompatible.IsUserInSiteAdminGroup(spWebUser, web, sCurrentUser) : VersionCompatible.IsUserInSiteAdminGroup(spWebUser, web, null);

            }
            catch
            { }

            // Any exception is swallowed above, so the logged and returned result is false in that
            // case.
            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("isUserSCAdmin: User {0} is {1}Site Collection Administrator.", sCurrentUser, bReturn ? "" : "NOT "), SPAccess.SPAccessSwitch);

            return bReturn;
        }

        /// <summary>
        /// True when the declaimed user equals the web application's pool account, compared
        /// case-insensitively, or is the literal sharepoint\\system. For example, a pool account
        /// DOM\\SvcPool matches dom\\svcpool.
        /// </summary>
        private static bool IsPoolUser(SPWeb web, string sCurrentLower)
        {
            bool bReturn = false;
            bReturn = web.Site.WebApplication.ApplicationPool.Username.ToLower() == sCurrentLower ||
                    sCurrentLower == "sharepoint\\system";
            return bReturn;
        }

        /// <summary>
        /// Scans web application policies for a binding that grants site admin or full control and
        /// then decides whether the user is covered by that policy. The scan stops at the first
        /// match, so later policies are never examined once one grants access.
        /// </summary>
        private static bool IsWapPolicyUser(SPWebApplication wap, SPWeb web, string currentUser, string sCurrentLower, Dictionary<string, List<string>> UsersGroups, bool isClaims, List<string> GroupsUserBelongsto)
        {
            bool bReturn = false;
            // Strips any claims prefix up to the first pipe, so this value is comparable to the
            // members listed in the users-to-groups map.
            string sidOrUserName = getSidOrUserName(currentUser);

            foreach (SPPolicy spPolicy in wap.Policies)
            {
                // Policy names are stripped the same way so they can be used as keys into the map.
                string policyUserName = getSidOrUserName(spPolicy.UserName);

                foreach (SPPolicyRole spPolicyRole in spPolicy.PolicyRoleBindings)
                {
                    // Stops scanning role bindings as soon as an earlier binding has already
                    // matched.
                    if (bReturn)
                        break;
                    // Only bindings with site admin rights or the FullControl policy type qualify;
                    // other bindings are skipped without changing the result.
                    if (spPolicyRole.IsSiteAdmin || spPolicyRole.Type == SPPolicyRoleType.FullControl)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Is Site Admin user on policy:  user = " + sidOrUserName + ", policy group or user = " + spPolicy.UserName, SPAccess.SPAccessSwitch);


                        // The policy principal is declaimed and lowercased so it can be compared
                        // with sCurrentLower and with the precomputed AD group names.
                        string deClaimedUserName = SPAccessCore.CoreSPCompatible.DeClaimName(web, spPolicy.UserName).ToLower();

                        // Three ways to match: the policy names the user directly; the map lists
                        // the user under the declaimed policy name; or, on claims web
                        // applications, the map lists the user under the prefix-stripped policy
                        // name.
                        if (deClaimedUserName == sCurrentLower ||
                                    (UsersGroups != null && (
                                    (UsersGroups.ContainsKey(deClaimedUserName) && UsersGroups[deClaimedUserName].Contains(sidOrUserName)) ||
                                                    (isClaims && UsersGroups.ContainsKey(policyUserName) && UsersGroups[policyUserName].Contains(sidOrUserName)))))
                        {
                            bReturn = true;
                            // The continue leads to the break check at the top of the loop, and
                            // the outer loop then breaks too.
                            continue;

                        }
                        else
                        {
                            // With precomputed AD groups, membership is a plain list test against
                            // the declaimed policy name. Without them, the policy principal is
                            // resolved and expanded.
                            if (GroupsUserBelongsto.Count > 0)
                            {
                                bReturn = GroupsUserBelongsto.Contains(deClaimedUserName);
                            }
                            else
                            {
                                // This resolution is the slowest route, since it may enumerate
                                // group members through SharePoint and AD.
                                bReturn = VerifyUserOnPolicy(wap, web, policyUserName, sCurrentLower, spPolicy);
                            }
                        }


                    }
                }
                // Leaves the policy loop on the first match, so a true result is never
                // overwritten.
                if (bReturn)
                    break;
            }

            return bReturn;
        }

        /// <summary>
        /// Resolves the policy principal through SharePoint. A user principal is compared by login.
        /// A security group is expanded first through SharePoint and then, if deep search is
        /// enabled and nothing matched, through Active Directory.
        /// </summary>
        private static bool VerifyUserOnPolicy(SPWebApplication wap, SPWeb web, string policyUserName, string sCurrentLower, SPPolicy spPolicy)
        {
            bool bReturn = false;
            if (!bReturn || ActDirGroupUserSupport.useOperationsAccount || CoreCommon.bypassWindowsIdentity)
            {
                try
                {
                    // Resolution failures that throw are caught below and leave the result false.
                    SPPrincipalInfo p = SPUtility.ResolveWindowsPrincipal(wap, policyUserName, SPPrincipalType.All, false);
                    if (p != null)
                    {
                        if (p.PrincipalType == SPPrincipalType.User)
                        {
                            // Logins are lowercased before comparison, matching the lowercased
                            // current user.
                            if (p.LoginName.ToLower().Equals(sCurrentLower))
                                bReturn = true;
                        }
                        else if (p.PrincipalType == SPPrincipalType.SecurityGroup)
                        {
                            // SharePoint-side expansion runs first because it needs no rights on
                            // the target domain.
                            bReturn = IsUserOnGroupPolicySP(web, sCurrentLower, spPolicy);

                            // AD expansion runs only when SharePoint found nothing and deep search
                            // is switched on.
                            if ((!bReturn) && CoreCommon.IsDeepSearchSiteAdminRights())
                            {
                                bReturn = IsUserOnGroupPolicyByWI(p, sCurrentLower);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged, and the result stays false.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Details1.VerifyUserOnPolicy : " + e.Message, SPAccess.SPAccessSwitch);
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Expands the policy group through SharePoint, recursing into nested security groups, and
        /// returns true once a member's stripped and lowercased login equals the current user.
        /// </summary>
        private static bool IsUserOnGroupPolicySP(SPWeb web, string sCurrentLower, SPPolicy spPolicy)
        {
            bool isFound = false;
            LoggingUtil.WriteMethodBeginTrace("Verify User on Policy WAP", "Details1.IsUserOnGroupPolicySP - starting ", SPAccess.SPAccessSwitch);

            List<SPPrincipalInfo> spPrincipals = new List<SPPrincipalInfo>();

            bool reachedMaxCount = false;
            // The limit applies to each single group lookup, not to the total, so nested groups
            // can together return more than 99 members.
            int maxCount = 99;
            // Members are gathered into spPrincipals, passed by ref so the recursive calls add to
            // the same list.
            getAllPrincipalsinWindowsGroup(web, spPolicy.UserName, maxCount, reachedMaxCount, ref spPrincipals);

            foreach (SPPrincipalInfo spPrincipalInfo in spPrincipals)
            {
                if (getSidOrUserName(spPrincipalInfo.LoginName.ToLower()).Equals(sCurrentLower))
                {
                    isFound = true;
                    break;
                }
            }
            LoggingUtil.WriteMethodEndTrace("Verify User on Policy WAP", "Details1.IsUserOnGroupPolicySP - ending ", SPAccess.SPAccessSwitch);

            return isFound;
        }

        private static bool IsUserOnGroupPolicyByWI(SPPrincipalInfo spPrincipalInfo, string sCurrentLower)
        {
            bool isFound = false;
            LoggingUtil.WriteMethodBeginTrace("Verify User on Policy WAP", "Details1.IsUserOnGroupPolicyByWI - Starting ", SPAccess.SPAccessSwitch);

            string tokenName = "";
            bool IsServerAdmin = false;
            PrincipalContext adPrincipalContext = null;
            // Finds the directory object for the login; the out-style ref values are not used
            // further here.
            var ap = ActDirGroupUser.GetActDirDomainData(spPrincipalInfo.LoginName, false, ref IsServerAdmin, ref adPrincipalContext, ref tokenName);
            // If the directory object is not a group, the cast gives null, and
            // GetAllUserPrincipals then adds nothing, so the result is false.
            GroupPrincipal group = ap as GroupPrincipal;

            List<UserPrincipal> userPrincipals = new List<UserPrincipal>();
            GetAllUserPrincipals(group, ref userPrincipals);

            foreach (UserPrincipal userPrincipal in userPrincipals)
            {
                if (GetDomainUser(userPrincipal.UserPrincipalName.ToLower()).Equals(sCurrentLower))
                {
                    isFound = true;
                    break;
                }
            }

            LoggingUtil.WriteMethodEndTrace("Verify User on Policy WAP", "Details1.IsUserOnGroupPolicyByWI - Ending ", SPAccess.SPAccessSwitch);
            return isFound;
        }

        private static string GetDomainUser(string userPrincipalName)
        {
            string user = "";
            if (userPrincipalName.IndexOf('@') > 0)
            {
                // Takes the part after the at-sign, then cuts it at its first dot to keep only the
                // leftmost domain label.
                user = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
                if (user.IndexOf('.') > 0)
                    user = user.Substring(0, user.IndexOf('.'));

                // Joins that label and the part before the at-sign with a backslash.
                user = user + @"\" + userPrincipalName.Substring(0, userPrincipalName.IndexOf('@'));
            }
            else if (userPrincipalName.IndexOf('\\') > 0)
            {
                string domain = userPrincipalName.Substring(0, userPrincipalName.IndexOf('\\'));
                if (domain.IndexOf('.') > 0)
                    user = domain.Substring(0, domain.IndexOf('.')) + userPrincipalName.Substring(userPrincipalName.IndexOf('\\'));
            }
            return user;
        }

        /// <summary>
        /// Recursively collects user principals from a group and its nested groups into the shared
        /// list, depth first.
        /// </summary>
        private static void GetAllUserPrincipals(GroupPrincipal group, ref List<UserPrincipal> userPrincipals)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, " Using Windows .Net validation in Policy Access", SPAccess.SPAccessSwitch);
            try
            {
                // A null group, or one with no members, contributes nothing.
                if (group != null && group.Members != null && group.Members.Count != 0)
                {
                    foreach (Principal p in group.Members)
                    {
                        Type t = p.GetType();
                        // Exact type comparison, so only objects whose runtime type is exactly
                        // UserPrincipal or GroupPrincipal are handled; other principal types are
                        // skipped.
                        if (t == typeof(UserPrincipal))
                            userPrincipals.Add(p as UserPrincipal);
                        else if (t == typeof(GroupPrincipal))
                            GetAllUserPrincipals(p as GroupPrincipal, ref userPrincipals);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk of this group, but members added before it stay in
                // the list.
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("User policy members access, exception:{0}", e.ToString()), Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Fills spPrincipals with the user members of a SharePoint-resolvable group, recursing
        /// into nested security groups. Each lookup is capped at maxCount members.
        /// </summary>
        private static void getAllPrincipalsinWindowsGroup(SPWeb web, string policyUserName, int maxCount, bool reachedMaxCount, ref List<SPPrincipalInfo> spPrincipals)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, " Using Object Model validation in Policy Access", SPAccess.SPAccessSwitch);

            //Using this method we do not require any permissions on the target Domain.
            SPPrincipalInfo[] policyMembers = SPUtility.GetPrincipalsInGroup(web, policyUserName, maxCount, out  reachedMaxCount);
            // When the cap is hit, only a warning is traced, and the members already returned are
            // still used.
            if (reachedMaxCount)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("policy:{0} Reach max count: {1}", policyUserName, maxCount), SPAccess.SPAccessSwitch);
                reachedMaxCount = false;
            }

            // A null member array adds nothing.
            if (policyMembers != null)
            {
                foreach (SPPrincipalInfo policyMember in policyMembers)
                {
                    // Users are collected; security groups are expanded by a recursive call with
                    // the same cap.
                    if (policyMember.PrincipalType == SPPrincipalType.User)
                        spPrincipals.Add(policyMember);
                    else if (policyMember.PrincipalType == SPPrincipalType.SecurityGroup)
                        getAllPrincipalsinWindowsGroup(web, policyMember.LoginName, maxCount, reachedMaxCount, ref spPrincipals);
                }
            }
        }

        private static string getSidOrUserName(string fullUserName)
        {
            string userName = fullUserName;
            if (fullUserName.IndexOf('|') > 0)
            {
                userName = fullUserName.Substring(fullUserName.IndexOf('|') + 1);
            }
            return userName;
        }


        /// <summary>
        /// Uses the caller's farm admin flag, the security-override permission, and no ViewPages
        /// mode.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isUserFarmAdmin, true, false);
        }

        /// <summary>
        /// Forwards with isNavigation false.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, context, isAction, false);
        }


        /// <summary>
        /// Forwards with reloadUser false.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction, bool isNavigation)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, context, isAction, isNavigation, false);
        }

        /// <summary>
        /// Skips the HttpContext overloads and goes straight to the user-values path with
        /// reloadUser false.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isAction, bool isNavigation)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isAction, isNavigation, false, false);
        }

        /// <summary>
        /// The context is not passed on. This overload routes into the user-values overload below.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction, bool isNavigation, bool reloadUser)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isAction, isNavigation, reloadUser, true);
        }

        /// <summary>
        /// Loads the user's values, returns true when an override grants default access, and
        /// otherwise runs the full check. In that full check, the farm admin flag comes from the
        /// user values, the security-override permission is used, and ViewPages mode is decided by
        /// ApplyResrictedSecurity.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isAction, bool isNavigation, bool reloadUser, bool dummy)
        {
            CPUserValues uv;

            // The uv out value is set even when this returns false, and it is then used for the
            // full check.
            if (IsAccessibleByDefault(sCurrentUser, isAction, isNavigation, reloadUser, out uv))
                return true;

            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, uv.isUserFarmAdministrator, true, uv.ApplyResrictedSecurity(isNavigation, isAction));
        }

        /// <summary>
        /// Answers from the user's override flags alone. For navigation, the action override grants
        /// access, and so does the report override when navigation is affected by it. For other
        /// calls, an action uses the action override and a non-action uses the report override.
        /// </summary>
        public static bool IsAccessibleByDefault(string sCurrentUser, bool isAction, bool isNavigation, bool reloadUser, out CPUserValues uv)
        {
            // reloadUser is handed to the loader so a fresh copy of the user values can be forced.
            uv = RelaxedS.GetCPUserValues(sCurrentUser, reloadUser);
            return ((isNavigation && (uv.isActionSecurityOverride || (uv.isReportSecurityOverride && CPUserValues.isNavAffectedByRSO)))
                || !isNavigation && ((isAction && uv.isActionSecurityOverride) || (!isAction && uv.isReportSecurityOverride)));
        }

        /// <summary>
        /// Core server-side check, run elevated. A subsite is accessible without checks unless
        /// blnCheckSubsiteRights is set. Otherwise the user needs to be a site collection admin, a
        /// farm admin on central administration, or hold the chosen permission.
        /// </summary>
        public static bool isSiteAccessible(SPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        {
            bool bReturn = false;
            // bReturn is captured by the delegate and read after the elevated block returns.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // For example, a subsite with blnCheckSubsiteRights false returns true here, while
                // a root web is always checked.
                if (blnCheckSubsiteRights || web.IsRootWeb)
                {
                    SPUser spWebUser = null;
                    // On claims sites, or when the web application is set up for claims, the name
                    // is replaced by the found user's login name so the later checks match stored
                    // logins.
                    if (VersionCompatible.IsClaimsEnabled(web.Site) || CoreCommon.IsBelvovanWAPClaimsEnabled())
                        spWebUser = VersionCompatible.FindSPUserInSPWeb(web, sCurrentUser);
                    sCurrentUser = spWebUser != null ? spWebUser.LoginName : sCurrentUser;



                    try
                    {
                        // Site collection admins pass, through the full chain in isUserSCAdmin.
                        bReturn = isUserSCAdmin(web, sCurrentUser);
                        if (!bReturn)
                        {// see if user is a Farm admin and the web application is Central Admin
                            // Farm admin rights count only when the site belongs to the central
                            // administration web application.
                            bReturn = SPAccessC.GetCPWap(web.Site).IsAdministrationWebApplication && isUserFarmAdmin;

                        }
                        // The explicit permission test runs only for subsite-rights checks or in
                        // ViewPages mode. A root web checked with both flags off depends on the
                        // admin paths alone.
                        if (!bReturn && (blnCheckSubsiteRights || useViewPages))
                        {
                            // Priority of the required permission: ViewPages wins, then the
                            // override permission, then ManageWeb as the default.
                            SPBasePermissions spPerm = SPBasePermissions.ManageWeb;
                            if (useSecurityOverride)
                                spPerm = Common.GetCPUserPermission();
                            if (useViewPages)
                                spPerm = SPBasePermissions.ViewPages;

                            bReturn = SPAccess.DoesUserHavePermissions(new CPSecurableObject(web), sCurrentUser, spPerm);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                                        String.Format("IsSiteAccessible , Traversing Site: {0} , GUID: {1}: exception:{2}", web.Url, web.ID.ToString(), ex.ToString()),
                                        Traverse.TraverseTimingSwitch);
                        // Any exception in the checks counts as not accessible.
                        bReturn = false;
                    }


                }
                else
                    bReturn = true;
            });
            // Logs the final decision for the web, whatever path produced it.
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("IsSiteAccessible , Traversing Site: {0} , GUID: {1}: is indeed accessible:={2}", web.Url, web.ID.ToString(), bReturn), SPAccess.SPAccessSwitch);
            return bReturn;
        }


        /// <summary>
        /// Interface counterpart of the four-argument SPWeb overload, with the same defaults.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isUserFarmAdmin, true, false);
        }

        /// <summary>
        /// Forwards with isNavigation false.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, context, isAction, false);
        }


        /// <summary>
        /// Forwards with reloadUser false.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction, bool isNavigation)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, context, isAction, isNavigation, false);
        }

        /// <summary>
        /// Goes straight to the user-values path with reloadUser false.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isAction, bool isNavigation)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isAction, isNavigation, false, false);
        }

        /// <summary>
        /// The context is not passed on, as in the SPWeb twin.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, HttpContext context, bool isAction, bool isNavigation, bool reloadUser)
        {
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isAction, isNavigation, reloadUser, true);
        }

        /// <summary>
        /// Same default-access and user-values logic as the SPWeb twin, ending in the
        /// interface-based full check.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isAction, bool isNavigation, bool reloadUser, bool dummy)
        {
            CPUserValues uv;

            if (IsAccessibleByDefault(sCurrentUser, isAction, isNavigation, reloadUser, out uv))
                return true;

            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, uv.isUserFarmAdministrator, true, uv.ApplyResrictedSecurity(isNavigation, isAction));
        }

        /// <summary>
        /// In client object model mode the site is treated as accessible; otherwise the wrapper is
        /// unwrapped to its SPWeb and the server-side check runs.
        /// </summary>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        { 
            // If we are CSOM, we'll always have the rights to see the site.  We will want to catch other situations at the time of calling.
            if (SPAccessC.isClientOM)
                return true;
            
            // The cast assumes a server-side CPWeb wrapper whenever the farm is not in client
            // mode.
            return isSiteAccessible(((CPWeb)web).GetWeb(), sCurrentUser,  blnCheckSubsiteRights, isUserFarmAdmin, useSecurityOverride, useViewPages);

        }




				/// <summary>
        /// Checks the current user's rights on the ControlPoint configuration root site
        /// </summary>
        /// <param name="isAdmin">true if any minimum ControlPoint administrator privilege is required
        ///                       false for any ControlPoint access
        /// </param>
        /// <returns>true if user has permission; false otherwise</returns>
        public static bool isSiteAccessible (bool isAdmin)
        {
            // In client mode this check is skipped and access is granted.
            if(SPAccessC.isClientOM)
            {
                return true; 
            }
            // Checks rights on the configuration root site, not on any content site.
            SPWeb cpwWeb = SPAccessC.GetCPConfigurationRootSite ();
            // With this set to false, a missing right surfaces as an exception or a false result
            // to the caller, rather than being handled by SharePoint's own access-denied handling.
            cpwWeb.Site.CatchAccessDeniedException = false; // to avoid getting
            //access denied exception in case the user has no rights
            SPBasePermissions required;
            // Admin access requires FullMask, meaning every permission; ordinary access only needs
            // ViewPages.
            if (isAdmin)
                required = SPBasePermissions.FullMask;
            else
                required = SPBasePermissions.ViewPages;
            // The check is made for the user of the current context, since no user name is passed.
            return cpwWeb.DoesUserHavePermissions(required);
        }

        
        /// <summary>
        /// Refuses when the site collection lock is ReadOnly or NoAccess, and also AddOnly for
        /// actions. If the lock allows access, the root web is checked through the user-values path
        /// with a forced reload of the user values.
        /// </summary>
        public static bool isSiteCollectionAccessible(SPSite site, string user, out string sTitle, HttpContext context, bool isAction, bool isNavigation)
        {
            SPWeb oRoot = site.RootWeb;
            CPLock cpLock;
            string sDeniedMSg;
            // The title is set even when access is refused, so callers can show it.
            sTitle = Common.GetSiteCollectionNameAndLock(site, out cpLock, out sDeniedMSg);

            // For example, an AddOnly lock blocks an action but still allows a non-action view.
            if (cpLock == CPLock.ReadOnly || cpLock == CPLock.NoAccess || ((isAction) && (cpLock == CPLock.AddOnly)))
                return false;

            // On the root web, with blnCheckSubsiteRights false, only the admin paths or ViewPages
            // mode can grant access after the override check.
            return isSiteAccessible(oRoot, user, false, context, isAction, isNavigation, true);
        }

        /// <summary>
        /// Client-side variant: no lock is consulted, and the title is the display name of the root
        /// web.
        /// </summary>
        public static bool isSiteCollectionAccessible(IxcCPSite iSite, string user, out string sTitle, HttpContext context, bool isAction, bool isNavigation)
        {
            IxcCPWeb oRoot = iSite.RootWeb;
            sTitle = SPAccessC.GetDisplayName(oRoot, false, false);

            // Uses the interface overload, so in client mode the final check returns true unless
            // an override already returned earlier.
            return isSiteAccessible(oRoot, user, false, context, isAction, isNavigation, true);
        }

        /// <summary>
        /// Returns true when the user is directly in the named SharePoint group or reaches it
        /// through a domain group. It first tries the user's own group collection and falls back to
        /// comparing AD groups when that lookup throws.
        /// </summary>
        public static bool isUserAGroupMember(string sCurrentUser, string sGroupName, SPWeb web)
        {
            bool isUserAMember = false, isUserAGroupMember = false;
            string sUrl = web.Url;
            string groupAlt = "";
            // An empty group name or user name returns false without any lookup.
            if (!(string.IsNullOrEmpty(sGroupName) || string.IsNullOrEmpty(sCurrentUser)))
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Opens its own site and web from the URL under elevated rights, and disposes
                    // of both when done.
                    using(SPSite mySPSite = new SPSite(sUrl)) //Creates new site collection from 'context'. Prevents locks.
                    {
                        using (SPWeb mySPWeb = mySPSite.OpenWeb())                        
                        {
                            SPUser spUser = null;
                            {
                                try
                                {
                                    // The lookup may return null; the next member access then
                                    // throws and sends control to the AD fallback.
                                    spUser = VersionCompatible.FindSPUserInSPWeb(mySPWeb, sCurrentUser);
                                    string sLogMessage = string.Format("isUserAGroupMember: User {0} was {1}found.  Web Application {2} is {3} Claims enabled.", new object[] { sCurrentUser, spUser == null ? "NOT " : "", mySPWeb.Title, VersionCompatible.IsClaimsEnabled(mySPSite.WebApplication) ? "" : "NOT" });
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, sLogMessage, SPAccess.SPAccessSwitch);

                                    // check if the specified group name is a member of the user's group collection.
                                    // this means that the user has been added or the user's AD group has been added directly for the particular group
                                    // should always go to catch if throws an exception calling this, so need to explore deeper AD groups
                                    if (spUser.Groups[sGroupName] != null)
                                    {
                                        // Direct or directly added AD group membership is enough.
                                        isUserAMember = true;
                                    }

                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "in isUserAGroupMember, After creating SPGRoup " + sGroupName, SPAccess.SPAccessSwitch);
                                }
                                catch
                                {
                                    // This fallback runs whenever the direct test throws,
                                    // including when the user was not found in the web.
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "isUserAGroupMember, not in group " + sGroupName, SPAccess.SPAccessSwitch);
                                    try
                                    {
                                        // The declaimed name is what AD and the Windows identity
                                        // helpers work with.
                                        string sDeclaimedUser = SPAccessCore.CoreSPCompatible.DeClaimName(mySPWeb, sCurrentUser);
                                        // A group that cannot be found here ends in the inner
                                        // catch, which only logs.
                                        SPGroup foundGroup = mySPWeb.Groups[sGroupName];
                                        if (foundGroup != null)
                                        {
                                            // AD groups for the user are fetched here and used
                                            // only in the else branch below.
                                            List<string> userADgroups = Common.GetUserGroups(sDeclaimedUser);
                                            WindowsIdentity windowsIdentity = CoreCommon.getWindowsIdentity(sDeclaimedUser);
                                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Details1: Is windows identity null?" + (windowsIdentity == null ? "true" : "false"), ActDirGroupUser.SPActDirGroupUserSwitch);
                                            if (windowsIdentity == null && sDeclaimedUser.IndexOf('\\') > 0)
                                            {
                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Processing groups users - ", ActDirGroupUser.SPActDirGroupUserSwitch);
                                                foreach (SPUser groupMember in foundGroup.Users)
                                                {
                                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Processing groups users - " + groupMember.LoginName + " Is spug a domainGroup?" + groupMember.IsDomainGroup.ToString(), ActDirGroupUser.SPActDirGroupUserSwitch);
                                                    if (groupMember.IsDomainGroup)
                                                    {
                                                        groupAlt = SPAccessCore.CoreSPCompatible.DeClaimName(mySPWeb, groupMember.LoginName);

                                                        // One AD query is made for each domain group member
                                                        // until one matches.
                                                        isUserAGroupMember = ActDirGroupUser.IsUserInADGroup(groupAlt, sDeclaimedUser);
                                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Asking AD API if user is in group with name: " + groupMember.LoginName + " and  " + sDeclaimedUser + " Returned:" + isUserAGroupMember.ToString(), ActDirGroupUser.SPActDirGroupUserSwitch);

                                                        // The first AD group that contains the user ends the
                                                        // loop with success.
                                                        if (groupMember.IsDomainGroup && isUserAGroupMember)
                                                        {
                                                            isUserAMember = true;
                                                            break;
                                                        }
                                                    } // domain group
                                                } // foreach
                                            }
                                            else
                                            {
                                                // Lowercased so that the comparison with declaimed
                                                // member names ignores case.
                                                List<string> fixedCase = new List<string>();
                                                foreach (string s in userADgroups)
                                                {
                                                    fixedCase.Add(s.ToLower());
                                                }

                                                foreach (SPUser groupMember in foundGroup.Users)
                                                {
                                                    if (!isUserAMember && groupMember.IsDomainGroup)
                                                    {
                                                        groupAlt = SPAccessCore.CoreSPCompatible.DeClaimName(mySPWeb, groupMember.LoginName);
                                                        // For example, a member DOM\\Sales matches an entry
                                                        // dom\\sales in the user's AD groups.
                                                        if (fixedCase.Contains(groupAlt.ToLower()))
                                                        {
                                                            isUserAMember = true;
                                                            break;
                                                        }
                                                    } // domain group
                                                } // foreach
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Failures in the AD fallback are only logged, and the
                                        // result stays false.
                                        LoggingUtil.WriteTrace(TraceLevel.Info, "The user is not a member of any AD group either. You may want to check the xcForestAccess.aspx for credentials in case of a one-way trust", SPAccess.SPAccessSwitch);
                                    }
                                }
                            }
                        }
                    } // end using
                });
            }
            // Only isUserAMember is returned; isUserAGroupMember just holds the last AD answer.
            return isUserAMember;
        }

        /// <summary>
        /// Grants the service account rights on the configuration database and on every service
        /// database, then delegates to UpdateAppPermissions for the web applications. The result is
        /// true only if every step succeeded.
        /// </summary>
        public static bool UpdateRights(string BelvovanServiceAcct, string CPURL, bool noConfigDBRights = false, bool noContentDBRights = false, bool noWebAppPolicyRights = false, string TaskId = null)
        {
            if (!string.IsNullOrEmpty(CPURL))
            {
                try
                {
                    using (SPSite cpSPSite = new SPSite(CPURL))
                    {
                        Guid cpGuid = cpSPSite.WebApplication.Id;
                    }
                }
                catch
                {
                }
            }

            xcDataManager dbman = new xcDataManager();
            // The configuration database gets a read and execute set of rights.
            string sRights = "AUTHENTICATE,CONNECT,SELECT,EXECUTE";

            bool isSuccessfull = true;
            // Used only to find the configuration database connection string.
            SPGlobalAdmin gAdmin = new SPGlobalAdmin();

            // The NoConfigDBRights exclusion skips the configuration database.
            if (noConfigDBRights)
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Have not added rights to config. db as there was a NoConfigDBRights exclusion", SPAccess.SPAccessSwitch);
            else
                try
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Adding rights to config. db", SPAccess.SPAccessSwitch);
                    // The final false is the audit table flag of addRightsFull.
                    addRightsFull(dbman, SPAccess.getConfigConnection(gAdmin), sRights, BelvovanServiceAcct,false);

                }

                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString("o") + ":Adding rights to config. db" + e.ToString(), LoggingUtil.GeneralTraceSwitch);
                    // A failure here marks the overall result false but does not stop the service
                    // databases.
                    isSuccessfull = false;
                }

            // Service databases get the wider set, which adds update, insert and delete.
            sRights = "AUTHENTICATE,CONNECT,SELECT,EXECUTE,UPDATE,INSERT,DELETE";
            // The same exclusion flag also skips every service database.
            if (noConfigDBRights)
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Have not added rights to logging and analitics dbs as there was a NoConfigDBRights exclusion", SPAccess.SPAccessSwitch);
            else
            {
                // Each database is tried separately, so one failure does not stop the others.
                foreach (string s in SPAccess.GetAllSSPConnectionStrings().Values)
                {
                    try
                    {
                        addRightsFull(dbman, s, sRights, BelvovanServiceAcct,false);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Adding rights to " + s, SPAccess.SPAccessSwitch);

                    }
                    catch (Exception e)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString("o") + ":Adding rights to " + s + e.ToString(), LoggingUtil.GeneralTraceSwitch);
                        isSuccessfull = false;
                    }
                }
            }

            // Short-circuit: if any earlier step failed, UpdateAppPermissions is not called at
            // all. It gets null database rights, which addRightsFull treats as a request for the
            // database owner role.
            isSuccessfull = isSuccessfull && UpdateAppPermissions(BelvovanServiceAcct, dbman, null, noContentDBRights, noWebAppPolicyRights, TaskId);
            return isSuccessfull;
        }

        /// <summary>
        /// For each web application, adds a full-control policy for the account unless excluded or
        /// already configured, then grants rights on every content database. Each outcome is traced
        /// and, when a TaskId is given, written as a task detail.
        /// </summary>
        public static bool UpdateAppPermissions(string BelvovanServiceAcct, xcDataManager dbman, string sDBRights, bool noContentDBRights = false, bool noWebAppPolicyRights = false, string TaskId = null)
        {
            // Records both the target account and the Windows identity the process is running as.
            LoggingUtil.WriteTrace(TraceLevel.Info, "Adding rights to user " + BelvovanServiceAcct + ". Running as " + WindowsIdentity.GetCurrent().Name + ".  ", LoggingUtil.GeneralTraceSwitch);
            WebDataManager wdbman = new WebDataManager();

            // A new data manager is created when the caller passes none.
            if (dbman == null)
            {
                dbman = new xcDataManager();
            }

            bool isSuccessfull = true;
            
            try
            {
                List<SPWebApplication> wAs = SPAccessC.GetWebApplications();
                string sTaskDetail = "";
                // Errors are caught per web application, so one failing application does not stop
                // the rest.
                foreach (SPWebApplication wap in wAs)
                {
                    try
                    {
                        // The NoWebAppPolicyRights exclusion skips policies but still lets content
                        // database rights run below.
                        if (noWebAppPolicyRights)
                        {
                            sTaskDetail = string.Format("Have not added rights to web application {0} as there was a NoWebAppPolicyRights exclusion", wap.Name);
                            LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, LoggingUtil.GeneralTraceSwitch);
                            if (!string.IsNullOrEmpty(TaskId))
                                OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                        }
                        else
                        {
                            // Central administration is always revisited; other applications are
                            // handled only when not yet configured for the account.
                            if (!SPAccessC.IsWebAppConfigured(wap, BelvovanServiceAcct) || wap.IsAdministrationWebApplication)
                            {
                                bool isFarmAdmin = false;
                                // For central administration only the farm admin determination
                                // runs; no policy is written there.
                                if (wap.IsAdministrationWebApplication)
                                {
                                    try
                                    {
                                        isFarmAdmin = SPAccessC.DetermineFarmAdmin(BelvovanServiceAcct, wap, isFarmAdmin);
                                    }
                                    catch (Exception exAdmin)
                                    {
                                        sTaskDetail = string.Format("Adding rights to web application {0} - cannot determine if user is  a farm administrator. {1}", wap.DisplayName, exAdmin.ToString());
                                        LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, LoggingUtil.GeneralTraceSwitch);
                                        if (!string.IsNullOrEmpty(TaskId))
                                            OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                                    }
                                }
                                else
                                {
                                    // First writes an AD-style policy and then, on claims web
                                    // applications, a second policy under the claims-resolved
                                    // name.
                                    UpdateWebApplicationPolicy(wap, BelvovanServiceAcct, true);
                                    if (VersionCompatible.IsClaimsEnabled(wap))
                                        UpdateWebApplicationPolicy(wap, BelvovanServiceAcct, false);

                                    sTaskDetail = string.Format("Added Policy rights to web application {0}", wap.DisplayName);
                                    if (!string.IsNullOrEmpty(TaskId))
                                        OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                                }

                            }
                            else
                            {
                                // Already configured applications are only reported.
                                sTaskDetail = string.Format("Web Application {0} is already configured for ControlPoint", wap.Name);
                                LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, SPAccess.SPAccessSwitch);
                                if (!string.IsNullOrEmpty(TaskId))
                                    OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);

                            }
                        }
                        // The NoContentDBRights exclusion skips every content database of this
                        // application.
                        if (noContentDBRights)
                        {
                            sTaskDetail = string.Format("Have not added rights to content DBs of WAP {0} as there was a NoContentDBRights exclusion", wap.Name);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, sTaskDetail, SPAccess.SPAccessSwitch);
                            if (!string.IsNullOrEmpty(TaskId))
                                OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                        }
                        else
                        {
                            string alt = SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, BelvovanServiceAcct);
                            // Normalizes a claims-encoded account to its plain name; when
                            // normalization yields nothing, the name is kept as given.
                            BelvovanServiceAcct = string.IsNullOrEmpty(SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, BelvovanServiceAcct)) ? BelvovanServiceAcct : alt;

                            SPContentDatabase runningDB = null;
                            if (BelvovanServiceAcct.Contains("\\"))
                            {
                                foreach (SPContentDatabase db in wap.ContentDatabases)
                                {
                                    try
                                    {
                                        runningDB = db;
                                        sTaskDetail = string.Format("Added Content DB rights to {0}", db.Name);

                                        // The rights string comes from the caller; UpdateRights
                                        // passes null, which selects the database owner role
                                        // script.
                                        addRightsFull(dbman, db.DatabaseConnectionString, sDBRights, BelvovanServiceAcct,true);
                                                     
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, sTaskDetail, SPAccess.SPAccessSwitch);
                                        if (!string.IsNullOrEmpty(TaskId))
                                            OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                                    }
                                    catch (Exception e)
                                    {
                                        sTaskDetail = string.Format("{0}: Adding rights to {1} {2}", DateTime.Now.ToString("o"), db.DatabaseConnectionString, e.ToString());
                                        LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, LoggingUtil.GeneralTraceSwitch);
                                        if (!string.IsNullOrEmpty(TaskId))
                                            OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);

                                        // A failed database marks the result false, but the loop
                                        // continues with the next database.
                                        isSuccessfull = false;
                                    }

                                }
                            }
                            else
                            {
                                sTaskDetail = string.Format("{0} : Adding rights to {1} Failed.", DateTime.Now.ToString("o"), runningDB == null ? "Unknown DB Connection" : runningDB.DatabaseConnectionString);
                                // A non-domain account counts as a failure for every web
                                // application it reaches.
                                isSuccessfull = false;
                                LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, LoggingUtil.GeneralTraceSwitch);
                                if (!string.IsNullOrEmpty(TaskId))
                                    OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        sTaskDetail = string.Format("Adding rights to web application {0} Failed. {1}", wap.DisplayName, e.ToString());
                        LoggingUtil.WriteTrace(TraceLevel.Info, sTaskDetail, LoggingUtil.GeneralTraceSwitch);
                        if (!string.IsNullOrEmpty(TaskId))
                            OperationBase.TaskWriter.WriteTaskDetail(TaskId, wdbman, wap, sTaskDetail, false);
                        // Any other error in this web application marks failure and moves on to
                        // the next application.
                        isSuccessfull = false;
                    }
                }// end for each web app loop
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Adding rights to Sharepoint Failed. {0}", ex.ToString()), LoggingUtil.GeneralTraceSwitch);
                // Reached only if listing the web applications itself fails.
                isSuccessfull = false;
            }


            return isSuccessfull;
        }


		/// <summary>
		/// Finds or creates the web application policy for userName and binds it to the first
		/// FullControl policy role, then saves the web application. When useADOnly is false, the
		/// name is first resolved to its claims form.
		/// </summary>
		public static bool UpdateWebApplicationPolicy(SPWebApplication spWA, string userName, bool useADOnly)
		{
			bool isSuccessfull = true;

			SPPolicy spPolicy = null;

			// Looks for an existing policy whose user name matches, ignoring case.
			foreach (SPPolicy policy in spWA.Policies)
			{
				// The claims resolution runs inside the loop, so on later iterations it is applied
				// to the already resolved name.
				if (!useADOnly)
				{
					SPPrincipalInfo p = SPAccessCore.CoreSPCompatible.ResolveClaimsPrincipal(spWA, userName);
					userName = p != null && !string.IsNullOrEmpty(p.LoginName) ? p.LoginName : userName;
				}

				if (policy != null && policy.UserName.ToLower() == userName.ToLower())
				{
					spPolicy = policy;
					break;
				}
			}



			// With no matching policy, a new one is added under a declaimed name in AD mode or a
			// claims-resolved name otherwise, with a fixed display name.
			if (spPolicy == null)
			{
				//policyUser contains "i:0#.w" even for Classic. Need to remove that.
				if (useADOnly)
					userName = SPAccessCore.CoreSPCompatible.DeClaimName((SPWeb)null, userName);
				else
				{
					SPPrincipalInfo p = SPAccessCore.CoreSPCompatible.ResolveClaimsPrincipal(spWA, userName);
					userName = p != null && !string.IsNullOrEmpty(p.LoginName) ? p.LoginName : userName;
				}

				// Adds the new policy entry under the name chosen above.
				spPolicy = spWA.Policies.Add(userName, "ControlPoint");
				LoggingUtil.WriteTrace(TraceLevel.Info, "Application" + spWA.Name + " creating new policy for ControlPoint", SPAccess.SPAccessSwitch);
			}
			else
			{
				LoggingUtil.WriteTrace(TraceLevel.Info, "Application" + spWA.Name + " amending policy for ControlPoint", SPAccess.SPAccessSwitch);
			}

			SPPolicyRole spPolicyRole = null;

			// Takes the first policy role of type FullControl defined on the web application.
			foreach (SPPolicyRole policyRole in spWA.PolicyRoles)
			{
				if (spPolicyRole == null && policyRole.Type == SPPolicyRoleType.FullControl)
				{
					spPolicyRole = policyRole;
					break;
				}
			}

			// Without a FullControl role, only an error is traced, and the method still returns
			// true.
			if (spPolicyRole == null)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "Application" + spWA.Name + " doesn't have FullControl Policy role", SPAccess.SPAccessSwitch, 280);
			}
			else
			{
				try
				{
					// The binding is saved by the Update call that follows; an exception from
					// either returns false.
					spPolicy.PolicyRoleBindings.Add(spPolicyRole);
					spWA.Update();
				}
				catch (Exception e)
				{
					LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString("o") + ":Adding Policy to WAP, " + spWA.Name.ToString() + ": " + e.ToString(), SPAccess.SPAccessSwitch, 281);
					return false;
				}
			}
			return isSuccessfull;
		}
        /// <summary>
        /// Grants rights to a user on the database named by the connection string, through a
        /// connection opened under a fixed key that is always closed in the finally block. The
        /// addRightsToAuditTable argument is not read here.
        /// </summary>
        public static void addRightsFull(xcDataManager dbman, string connectionString, string rights, string user, bool addRightsToAuditTable)
        {
            // The same connection key is used for opening, executing and closing, so these calls
            // must stay paired.
            dbman.OpenConnection("ABCDEFG", connectionString);
            dbman.DefaultPath = Common.GetAppDataPath();
            try
            {
                // On version SPV12, or when rights is null or empty, the user is added to the
                // database owner role through a named script. Otherwise the comma-separated rights
                // list is granted.
                if (SPAccessCore.CoreSPCompatible.VersionNumber == SPVersion.SPV12 || rights==null || rights=="")
                {
                    Dictionary<string, object> pTemp = new Dictionary<string, object>();
                    pTemp.Add("@User", user);
                    dbman.ExecuteSQL("ABCDEFG", "SQL", "GIVE_USER_TO_DB_OWNER_ROLE", pTemp);
                }
                else
                    dbman.addRights("ABCDEFG", rights, user);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // A SqlException numbered 15410 is swallowed, any other SqlException is rethrown,
                // and non-SQL exceptions pass up unchanged.
                if (e.Number != 15410)
                {
                    throw;
                }
            }
            finally
            {
                dbman.CloseConnection("ABCDEFG");
            }
        }


        /// <summary>
        /// True for any nonzero result from the owner-role check, so an error, which gives 0, reads
        /// as not an owner.
        /// </summary>
        public static bool CheckIfUserIsDbOwner(string dbConnectionString, string userName)
        {
            return CheckRights(dbConnectionString, userName, "CHECK_USER_TO_DB_OWNER_ROLE") != 0;
        }


        /// <summary>
        /// This method will check if the user has at least read/write/execute rights on the database
        /// </summary>
        /// <param name="dbConnectionString">target database connection</param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool CheckIfUserHasDbRights(string dbConnectionString, string userName)
        {
            // True only when the check's numeric result is greater than 3; an error gives 0 and
            // therefore false.
            return CheckRights(dbConnectionString, userName, "CHECK_USER_HAS_DB_RIHGTS") > 3;
        }

 

        /// <summary>
        /// Runs a named check script against the database and returns its integer result, or 0 when
        /// anything fails.
        /// </summary>
        private static int CheckRights(string dbConnectionString, string userName, string sqlID)
        {
            // A WebDataManager is used through the xcDataManager type.
            xcDataManager dbman = new WebDataManager();
            int result = 0;
            try
            {
                dbman.OpenConnection("USER_DB_RIGHTS_CONNECTION", dbConnectionString);
                Dictionary<string, object> pTemp = new Dictionary<string, object>();
                // The check runs for the userName argument.
                pTemp.Add("@User", userName);
                // The extra true argument selects the ExecuteSQL overload that returns the integer
                // result used by the callers.
                result = dbman.ExecuteSQL("USER_DB_RIGHTS_CONNECTION", "SQL", sqlID, pTemp, true);
            }
            catch (Exception ex)
            {
                // The error is logged and the result stays 0.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error checking DB rights: \n" + ex.ToString(), Traverse.TraverseTimingSwitch, 282);
            }
            finally
            {
                // The connection is closed in the finally block even after an error.
                dbman.CloseConnection("USER_DB_RIGHTS_CONNECTION");
            }
            return result;
        }

        /// <summary>
        /// Inserts license data for an online farm through a named script. Exceptions propagate to
        /// the caller, and the connection is closed in the finally block once the try has been
        /// entered.
        /// </summary>
        public static void addLicenseForOnlineFarm(xcDataManager dbman, string connectionString, string farmGuid, string farmName, string farmUrl)
        {
            // Opening happens before the try, so a failure to open is not followed by a close.
            dbman.OpenConnection("ABCDEFG", connectionString);
            dbman.DefaultPath = Common.GetAppDataPath();
            try
            {
                Dictionary<string, object> pTemp = new Dictionary<string, object>();
                pTemp.Add("@FarmGuid", farmGuid);
                pTemp.Add("@FarmName", farmName);
                pTemp.Add("@FarmUrl", farmUrl);
                dbman.ExecuteSQL("ABCDEFG", "SQL", "ADD_LICENSE_FOR_ONLINE_FARM", pTemp);
            }
            finally
            {
                dbman.CloseConnection("ABCDEFG");
            }
        }

        /// <summary>
        /// This will disable the WAP Wide Digest
        /// </summary>
        /// <param name="iSite">current site collection</param>
        /// <returns>
        /// the digest setting before it was disabled;
        /// true if running restricted, in ClientOM or on exception
        /// </returns>
        public static bool DisableWebAppDigest(IxcCPSite iSite)
        {
            // Restricted mode and client mode report true without changing anything.
            if (CoreCommon.isRunningRestricted () ||
                SPAccessC.isClientOM)
                return true;

            // The SPSite is the one the wrapper holds. An exception in the SPSite overload is
            // caught there, which then returns true.
            return DisableWebAppDigest(((CPSite)iSite).GetSPSite());
        }

        /// <summary>
        /// This will disable the WAP Wide Digest
        /// </summary>
        /// <param name="site">current site collection</param>
        /// <returns>
        /// the digest setting before it was disabled;
        /// true if running restricted or on exception
        /// </returns>
        public static bool DisableWebAppDigest(SPSite site)
        {
            // In restricted mode nothing is changed, and true is reported as the previous setting.
            if (CoreCommon.isRunningRestricted())
                return true;
            // Stays true if the inner call throws, matching the documented exception result.
            bool originalSetting = true;            
            try
            {
                // Calls the SPWebApplication overload with ensure set to true.
                originalSetting = DisableWebAppDigest(site.WebApplication, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Changing Site FormDigestSettings: \n" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
            return originalSetting;
        }

        /// <summary>
        /// Takes the value returned by DisableWebAppDigest and puts it back, doing nothing in
        /// restricted or client mode.
        /// </summary>
        public static void RestoreWAPDigest(IxcCPSite iSite, bool holder)
        {
            if (CoreCommon.isRunningRestricted () ||
                SPAccessC.isClientOM)
                return;

            // Unwraps to the SPSite; the cast assumes a server-side CPSite wrapper.
            RestoreWAPDigest(((CPSite)iSite).GetSPSite(), holder);
        }

        /// <summary>
        /// Restores through the site's web application with ensure set to true; errors are only
        /// logged.
        /// </summary>
        public static void RestoreWAPDigest(SPSite site, bool holder)
        {
            if (CoreCommon.isRunningRestricted())
                return;
            try
            {
                RestoreWAPDigest(site.WebApplication, holder, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Restoring Site FormDigestSettings: \n" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Interface form; outside restricted and client mode it unwraps to the classic web
        /// application object.
        /// </summary>
        public static bool DisableWebAppDigest(IxcCPWap iWebApp, bool ensure)
        {
            if (CoreCommon.isRunningRestricted () ||
                SPAccessC.isClientOM)
                return true;

            return DisableWebAppDigest(((CPWapClassic)iWebApp).GetSharePointObject(), ensure);
        }

        /// <summary>
        /// Turns off form digest validation on the web application and returns its previous state
        /// for a later restore. The change is saved only on SPV12 or when the UpdateWapDigest
        /// setting is on; otherwise it stays on this object in memory.
        /// </summary>
        public static bool DisableWebAppDigest(SPWebApplication wap, bool ensure)
        {
            if (CoreCommon.isRunningRestricted())
                return true;
            bool holder = true;
            try
            {                
                // The previous state is read before any change. If the read throws, holder stays
                // true, so a later restore enables digests.
                holder = wap.FormDigestSettings.Enabled;
                wap.FormDigestSettings.Enabled = false;
                if (Belvovan.SPAccessCore.SPVersion.Version == Belvovan.SPAccessCore.SPVersion.SPV12 || SNames.IsTrue("UpdateWapDigest"))
                {
                    // The ensure flag is passed through to Update unchanged.
                    wap.Update(ensure);
                }                
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Changing WebApp FormDigestSettings: \n" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
            // Returned even when disabling or saving failed, so the caller can always restore.
            return holder;
        }

        /// <summary>
        /// Sets the digest flag back to holder and saves it under the same version or setting
        /// condition used when disabling.
        /// </summary>
        public static void RestoreWAPDigest(SPWebApplication wap, bool holder, bool ensure)
        {
            if (CoreCommon.isRunningRestricted())
                return;
            try
            {                
                // For example, holder false from a web application that already had digests off
                // keeps them off after the restore.
                wap.FormDigestSettings.Enabled = holder;
                if(Belvovan.SPAccessCore.SPVersion.Version==Belvovan.SPAccessCore.SPVersion.SPV12 || SNames.IsTrue("UpdateWapDigest"))
                {
                    wap.Update(ensure);
                }    
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Restoring WebApp FormDigestSettings: \n" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Activates the license online
        /// </summary>
        /// <param name="strLicenseKey">The License to activate</param>
        /// <returns>Result of the activation in the form of string</returns>
        public static string ActivateLicenseDedicated(string strLicenseKey)
        {
            // Always replaced by one of the status messages below.
            string strRes = string.Empty;
            try
            {
                // A null return means activation failed without an exception.
                CPLicense actLicense = CPLicenseActivator.ActivateOnline(strLicenseKey);

                if (actLicense == null)
                {
                    strRes = "License activation failed.";
                }
                else
                {
                    strRes = "License activation succeeded.";
                }
            }
            catch (Exception ex)
            { 
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error on license activation: " + ex.ToString(), LoggingUtil.GeneralTraceSwitch);
                // The exception message is appended to the failure text for the caller.
                strRes = "License activation failed:" + ex.Message;
            }
            return strRes;
        }

        /// <summary>
        /// Answers group membership either through an AD query or through the caller's
        /// WindowsPrincipal. The principal is used only when neither the operations account nor the
        /// identity bypass is active.
        /// </summary>
        private static Boolean UserHasRightsThuADGroup(string group, string user, WindowsPrincipal pri)
        {
            Boolean isInGroup = false;
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "UserHasRightsThuADGroup, user = " + user + ", group = " + group + ", bypass = " + CoreCommon.bypassWindowsIdentity, SPAccess.SPAccessSwitch);

            if (ActDirGroupUserSupport.useOperationsAccount || CoreCommon.bypassWindowsIdentity)
            {
                // The AD route takes names only, so pri may be null on this branch.
                isInGroup = ActDirGroupUser.IsUserInADGroup(group, user);
            }
            else
            {
                // On this branch pri must be non-null.
                isInGroup = pri.IsInRole(group);

            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "UserHasRightsThuADGroup, result = " + isInGroup, SPAccess.SPAccessSwitch);
            return isInGroup;

        }


        /// <summary>
        /// Validation is delegated entirely to xcActionStd.vAction2, and its result is returned
        /// unchanged.
        /// </summary>
        public static bool ValidateAction(string headerValue)
        {
            return xcActionStd.vAction2(headerValue);

        }


    }

}
