/*
 * Decides whether a SharePoint user is an orphan ("ghost") whose account no longer resolves, and
 * lists site groups that hold no permissions. There are two variants: one for server-side SPUser
 * objects and one for online CPUserWS users, and isUserAGhost picks between them using
 * SPAccessC.isOnline. Each variant de-claims and lowercases the login and answers from the shared
 * trv.lstProcessedUsers and lstGhostUsers lists when the login was seen before; otherwise it runs
 * its checks once and records the outcome. The server variant moves from principal resolution to a
 * SID lookup, rename detection, directory lookups (including remote forests, using a cached forest
 * list and stored credentials) and the disabled flag, and fills RenamedAccounts and
 * DisabledAccounts. Both variants apply trv.LimitOrphansByType before marking a ghost, and
 * AddUnusedSharePointGroups writes report rows for root-web site groups missing from a permissions
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPObjects;
using ControlPoint.ThirdPartyWrapper;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.WebControls;
using galsaRio.Logic;
using SPUtility = Microsoft.SharePoint.Utilities.SPUtility;
using SPPrincipalType = Microsoft.SharePoint.Utilities.SPPrincipalType;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    ///   A class containing methods commont to all operations.
    /// </summary>
    public partial class PermissionsOperationBase : OperationBase
    {
        #region Methods

        /// <summary>
        ///   Determines if the specified user is an orphaned user.
        /// </summary>
        /// <param name = "cpuser"></param>
        /// <returns></returns>
        public bool isUserOrphan(CPUserWS cpuser)
        {
            // The result starts as false, but the outer catch turns any unexpected failure into
            // true, so a user whose properties cannot even be read is reported as a ghost.
            bool isAGhost = false;
            // renamed and disabled are never set in this online variant, so the type filter below
            // always sees them as false.
            bool renamed = false;
            bool disabled = false;
            // The login is given a value before cpuser.Login is read inside the try, so it is
            // never unset.
            var login = "unknown";

            try
            {
                login = cpuser.Login;
                var web = cpuser.ParentWeb.Url;

                // cpWebWs is passed to ResolvePrincipal and site to IsExternalUser; the 'as' casts
                // yield null if the parent objects are not these client-side types.
                var cpWebWs = cpuser.ParentWeb as CPWebWS;
                var site = cpuser.ParentWeb.Site as CPSiteWS;

                string userLoginLowerCase = CoreSPCompatible.DeClaimName(null, cpuser).ToLower();

                // A login that was already processed is answered from lstGhostUsers without
                // repeating remote calls. A ghost rejected by the type filter is in the processed
                // list but not in the ghost list, so it keeps returning false.
                if (trv.lstProcessedUsers.Contains(userLoginLowerCase))
                {
                    // user has already been processed; simply select the user property we are after
                    isAGhost = lstGhostUsers.Contains(userLoginLowerCase);
                }
                else
                {
                    // user has not been processed
                    // assume it is not a ghost until proven otherwise
                    isAGhost = false;

                    // isWindowsUser stays false in this method, and tmpResult is passed to
                    // ResolvePrincipal by value, so it keeps its value here.
                    bool isWindowsUser = false, principalResolved = false, tmpResult = false;

                    try
                    {
                        // External (sharing) users are never ghosts. They are recorded as
                        // processed and the method returns early, skipping the type filter.
                        if (IsExternalUser(cpuser, site, userLoginLowerCase))
                        {
                            isAGhost = false;                            
                            trv.lstProcessedUsers.Add(userLoginLowerCase);
                            return isAGhost;
                        }

                        // Do all users with logins here.
                        principalResolved =
                            SPAccessCore.ClientOM.SPAccessClientC.ResolvePrincipal(cpWebWs, userLoginLowerCase, tmpResult) != null;

                        // A non-null principal from the client-side resolver counts as resolved;
                        // the outcome is only traced here and acted on below.
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + login + ", sid=" + galsaRio.Logic.Common.xc2string(cpuser.ID) + " - PrincipalResolved=" + (principalResolved ? "true" : "false"), Traverse.TraverseTimingSwitch);
                    }
                    catch (Exception ex)
                    {
                        // A failure in the external-user check or in resolution is only logged.
                        // principalResolved stays false, so the user falls into the ghost branch
                        // below.
                        LoggingUtil.WriteTrace(TraceLevel.Warning, " Search Gost User could not be identified because of exception. " + ex.StackTrace, Traverse.TraverseTimingSwitch);
                    }

                    // Because isWindowsUser is never true in this method, every login that did not
                    // resolve becomes a ghost candidate.
                    if (!principalResolved)
                    {
                        // now things get complicated
                        isAGhost = false;

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + login + ", sid=" + galsaRio.Logic.Common.xc2string(cpuser.ID) + " - Principal has not been resolved.", Traverse.TraverseTimingSwitch);

                        if (!isWindowsUser)
                        {
                            isAGhost = true;
                        }

                    }

                    // There is no rename in online case.
                    if (isAGhost)
                    {
                        // need to determine if we are expected to mark or not the current ghost user
                        // that's the case if we had no limits on the orphan users, or we only want all types of orphans
                        if (
                            trv.LimitOrphansByType == "" || 
                            trv.LimitOrphansByType == OrphanedType.Both.ToString() && (disabled || renamed) || 
                            trv.LimitOrphansByType == OrphanedType.Missing.ToString() && !disabled && !renamed)
                        {
                            // With renamed and disabled both false here, this line is reached when
                            // LimitOrphansByType is empty or equals Missing. When it equals Both,
                            // the middle clause fails and the user is left unmarked.
                            lstGhostUsers.Add(userLoginLowerCase);
                        }
                        else
                        {
                            // otherwise we do not mark it
                            isAGhost = false;
                        }
                    }
                    // Every path that gets this far records the login as processed, ghost or not,
                    // so later calls take the cached branch above.
                    trv.lstProcessedUsers.Add(userLoginLowerCase);
                }
            }
            catch (Exception ex)
            {
                // This path adds nothing to lstGhostUsers or the processed list. A later call for
                // the same user therefore runs all checks again and may reach a different answer.
                isAGhost = true;
                LoggingUtil.WriteTrace(TraceLevel.Warning, "User could not be identified because of exception." + ex.StackTrace, Traverse.TraverseTimingSwitch);


                string logMessage = "User " + cpuser.Login + "-potential ghost";
                logMessage += ", id=" + galsaRio.Logic.Common.xc2string(cpuser.ID) + " is not recognized";
                logMessage += ".";
                LoggingUtil.WriteTrace(TraceLevel.Warning, logMessage, Traverse.TraverseTimingSwitch);
            }

            return isAGhost;
        }

        /// <summary>
        /// Uses two cache levels. A per-user key remembers a login already found to be external,
        /// and a per-site key holds the site's external-user list, fetched once from HelperOnline
        /// on a miss. Only positive results are cached per user, so a user who is not external is
        /// checked against the site list again on each call.
        /// </summary>
        private static bool IsExternalUser(CPUserWS cpuser, CPSiteWS site, string LoginNameLowerCase)
        {
            bool isexternal = false;
            string key = string.Format("ext_{0}_{1}", cpuser.ID, cpuser.Email != null ? cpuser.Email : cpuser.DisplayName);
            var extUser = SPAccessClientC.GetDataFromCache(key) as string;
            if(extUser != null && extUser.Equals(cpuser.Login))
            {
                isexternal = true;
            }
            else
            {
                string cacheKey = string.Format("extSiteUsers_{0}", site.ID);
                var externalUsers = SPAccessClientC.GetDataFromCache(cacheKey) as List<string>;
                // On a miss the list is fetched and stored even when it is empty or null. A cached
                // null reads the same as a miss, so that site is fetched again next time.
                if(externalUsers == null)
                {
                    var ctx = site.GetContext();
                    externalUsers = HelperOnline.GetExternalUsersFromSite(ref ctx, site.Url);
                    SPAccessClientC.SaveDataInCache(cacheKey, externalUsers);
                }

                // A null or empty list means no user on the site is treated as external.
                if (externalUsers != null && externalUsers.Count > 0)
                {
                    // Matching uses the lowercased login, but the per-user cache stores the
                    // original Login, because that is what the check above compares against.
                    isexternal = HelperOnline.IsExternal(LoginNameLowerCase, externalUsers);
                    if (isexternal)
                    {
                        SPAccessClientC.SaveDataInCache(key, cpuser.Login);
                    }
                }
            }
            return isexternal;
        }

        /// <summary>
        ///   Determines if the specified user is an orphaned user.
        /// </summary>
        /// <param name = "spuser"></param>
        /// <returns></returns>
        public bool isUserOrphan(SPUser spuser)
        {
            // login and web stay 'unknown' if the user's properties cannot be read, so the error
            // trace at the end still has text to print.
            string login = "unknown";
            string web = "unknown";
            try
            {
                login = spuser.LoginName;
                web = spuser.ParentWeb.Url;

                // New function to check if the user is system account or NT Authority account
                // Takes only one parameter.
                if (isSystemOrNTAuthorityAccount(spuser))
                {
                    // System and NT AUTHORITY accounts are never orphans, and they are returned
                    // before being recorded in the processed list.
                    return false;
                }
                
                bool isAGhost = false;
                bool renamed = false;
                bool disabled = false;

                SPWebApplication webApp = spuser.ParentWeb.Site.WebApplication;

                string userLoginLowerCase = CoreSPCompatible.DeClaimName(null, spuser).ToLower();

                // Built-in principals are also excluded by their de-claimed name; any login
                // containing 'nt authority' returns false without being recorded.
                if (userLoginLowerCase == "all authenticated users" || userLoginLowerCase.Contains("nt authority"))
                    return false;

                // Same memoisation as the online variant: a repeated login is answered from
                // lstGhostUsers with no directory calls.
                if (trv.lstProcessedUsers.Contains(userLoginLowerCase))
                {
                    // user has already been processed; simply select the user property we are after
                    isAGhost = lstGhostUsers.Contains(userLoginLowerCase);
                }
                else
                {
                    // user has not been processed
                    // assume it is not a ghost until proven otherwise
                    isAGhost = false;

                    // isWindowsUser starts true, so if the check below throws, the SID-based
                    // checks still run. foundSID only decides whether the SID is printed in the
                    // later error message.
                    bool isWindowsUser = true;
                    bool foundSID = false;

                    try
                    {
                        // A user counts as a Windows user when SharePoint marks it as one, or when
                        // the web application uses claims and the login is in Windows
                        // authentication form.
                        isWindowsUser = (spuser.IsWindowsUser() || (VersionCompatible.IsClaimsEnabled(webApp) && Common.IsWindowsAuthenticationModeLoginName(userLoginLowerCase)));                        
                        foundSID = true;

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + "-potential ghost, sid=" + Common.xc2string(spuser.Sid), Traverse.TraverseTimingSwitch);
                    }
                    catch (Exception)
                    {
                        // If resolution below fails, this value is reset to false. If resolution
                        // succeeds, this true survives to the type filter and the user is treated
                        // as a ghost.
                        isAGhost = true;

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + "-potential ghost. A SharePoint problem occurred while accessing SID for this user.", Traverse.TraverseTimingSwitch);
                    }

                    // try a standard principal resolution but ensure we do not suppress failures
                    bool principalResolved = false;

                    try
                    {
                        bool adfs = false;
                        // ADFS logins are resolved with the de-claimed lowercase name and the adfs
                        // flag. This also replaces login in the final error message.
                        if (VersionCompatible.IsAdfsAccount(login))
                        {
                            adfs = true;
                            login = userLoginLowerCase;
                        }
                        principalResolved = SPAccessC.ResolvePrincipal(webApp, login, adfs) != null;
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + ", sid=" + Common.xc2string(spuser.Sid) + " - PrincipalResolved=" + (principalResolved ? "true" : "false"), Traverse.TraverseTimingSwitch);
                    }
                    catch (Exception)
                    {
                        // A resolution error counts as unresolved instead of aborting the whole
                        // check.
                        principalResolved = false;
                    }

                    // Resolved principals skip every further check, so only unresolved users reach
                    // the SID, rename, directory and disabled tests. An unresolved user that is
                    // not a Windows user ends with isAGhost false.
                    if (!principalResolved)
                    {
                        // now things get complicated
                        isAGhost = false;

                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + ", sid=" + Common.xc2string(spuser.Sid) + " - Principal has not been resolved.", Traverse.TraverseTimingSwitch);

                        if (isWindowsUser)
                        {
                            SecurityIdentifier sid = null;
                            
                            try
                            {
                                // On claims web applications the login 'domain\name' is split, and
                                // the second part (held in passwd) is looked up through
                                // ActDirGroupUser to get a current SID. A login without a
                                // backslash leaves sid null.
                                if (VersionCompatible.IsClaimsEnabled(webApp))
                                {
                                    string DomainName = null;
                                    string passwd = null;

                                    string[] userDetails = userLoginLowerCase.Split( new []{"\\"}, StringSplitOptions.None);

                                    if (userDetails.Length > 1)
                                    {
                                        DomainName = userDetails[0];
                                        passwd = userDetails[1];

                                        PrincipalContext dc = null;
                                        StringBuilder errorsInOp = new StringBuilder();

                                        System.DirectoryServices.AccountManagement.Principal p = ActDirGroupUser.GetUser(DomainName, passwd, false, ref dc, ref errorsInOp, spuser.IsDomainGroup);
                                        sid = p != null ? p.Sid : null;
                                    }
                                }
                                
                                // if the user is not renamed, it is ghosted
                                try
                                {
                                    // Falls back to the SID stored in SharePoint when no directory
                                    // principal was found. The SID is turned into bytes because
                                    // GetAccountFromSid takes its binary form.
                                    var securityidentifier = sid ?? new SecurityIdentifier(spuser.Sid);
                                    sid = securityidentifier;
                                    var binaryForm = new byte[securityidentifier.BinaryLength];
                                    securityidentifier.GetBinaryForm(binaryForm, 0);
                                    string name = string.Empty;
                                    name = PeopleEditor.GetAccountFromSid(binaryForm);

                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Account " + name + " is received from SID  " + spuser.Sid, Traverse.TraverseTimingSwitch);

                                    // A SID that maps to a different lowercase name counts as a
                                    // rename, recorded once per login in RenamedAccounts; if the
                                    // new name also fails to resolve, the user is a ghost. A login
                                    // already in RenamedAccounts leaves renamed and isAGhost
                                    // false. If the SID maps back to the same name although
                                    // resolution failed, the user is a ghost.
                                    if (name.ToLower() != userLoginLowerCase)
                                    {
                                        // user has been renamed!
                                        if (!RenamedAccounts.ContainsKey(userLoginLowerCase))
                                        {
                                            RenamedAccounts.Add(userLoginLowerCase, name);
                                            renamed = true;

                                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " was renamed to " + name, Traverse.TraverseTimingSwitch);

                                            if (SPUtility.ResolveWindowsPrincipal(webApp, name, SPPrincipalType.All, false) == null)
                                            {                                                
                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Resolving windows principal declares this user is a ghost.", Traverse.TraverseTimingSwitch);
                                                isAGhost = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Resolving a windows SID should never failing (the sid exists in ADDS) unless this windows account has been renamed or deleted
                                        isAGhost = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                      // Failing to map the SID to an account, for example with a
                                      // stored SID that cannot be parsed, marks the user a ghost.
                                      isAGhost = true;
                                      LoggingUtil.WriteTrace(TraceLevel.Verbose, "Failure to do a rename check for this user. Failed to receive account - StackTrace:" + e.StackTrace, Traverse.TraverseTimingSwitch);
                                }

                                // A ghost candidate is then looked up in the directory. Finding it
                                // in the default directory clears ghost status; otherwise the
                                // remote-forest lookup decides, and a disabled account makes it a
                                // ghost again.
                                if (isAGhost)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " is a ghost. Checking if the user was disabled.", Traverse.TraverseTimingSwitch);
                                    DirectoryEntry de = null;
                                    
                                    try
                                    {
                                        // If sid is still null here, ToString throws and the empty
                                        // catch leaves de null, which sends the user to the
                                        // remote-forest lookup.
                                        de = Common.GetDirectoryEntry(sid.ToString());
                                    }
                                    catch { }

                                    // The elevated callback may set de and isAGhost through its
                                    // ref parameters. If the login is not 'domain\name', or its
                                    // domain matches the current forest, both keep their values.
                                    if (de == null)
                                    {
                                        // try to get the DirectoryEntry now with elevated privileges
                                        xcSecurity.RunWithElevatedPrivileges(() => GetDirectoryEntryForRemoteForests(spuser, ref isAGhost, ref de));
                                    }
                                    else
                                    {
                                        // The sid is properly resolved in the default directory entry.
                                        isAGhost = false;
                                    }
                                    
                                    // de now tells whether any directory object was bound; the
                                    // disabled check below depends on it.
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " - DirectoryEntry obj. is " + (de != null ? "not null" : "null"), Traverse.TraverseTimingSwitch);

                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " may be a ghost (maybe). Checking if the user was disabled.", Traverse.TraverseTimingSwitch);

                                    try
                                    {
                                        // userAccountControl == 546 or 514 is used for Disabled account.
                                        if (de != null)
                                        {
                                            // Value 2 in userAccountControl is the
                                            // account-disabled flag. For example, 514 & 2 == 2
                                            // means disabled, while 512 & 2 == 0 does not.
                                            bool isDisabled = ((int)de.Properties["userAccountControl"][0] & 2) == 2;
                                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " is identified as " + (isDisabled ? "" : "not ") + "disabled.", Traverse.TraverseTimingSwitch);

                                            // Only the first time a disabled login is seen does it
                                            // set disabled and get recorded in DisabledAccounts;
                                            // an already recorded login leaves isAGhost unchanged.
                                            if (isDisabled && !DisabledAccounts.Contains(userLoginLowerCase))
                                            {
                                                DisabledAccounts.Add(userLoginLowerCase);
                                                disabled = true;
                                                isAGhost = true;

                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "User " + spuser.LoginName + " was disabled.", Traverse.TraverseTimingSwitch);
                                            }
                                        }
                                        else
                                        {
                                            // the user must be a ghost - its DirectoryEntry account is empty
                                            isAGhost = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A missing or unreadable userAccountControl value leaves
                                        // isAGhost as it was before this check.
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "The testing of user disabled failed because " + e.StackTrace, Traverse.TraverseTimingSwitch);                                        
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch covers the whole Windows branch, for example a failed
                                // claims lookup, and marks the user a ghost.
                                isAGhost = true;
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "User could not be identified because of exception." + ex.StackTrace, Traverse.TraverseTimingSwitch);

                                string logMessage = "User " + spuser.LoginName + "-potential ghost";
                                if (foundSID)
                                {
                                    logMessage += ", sid=" + Common.xc2string(spuser.Sid) + " is not recognized";
                                }
                                logMessage += ".";
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, logMessage, Traverse.TraverseTimingSwitch);
                            }

                        }
                    }

                    // When disabled or renamed is set, only an empty filter or Both keeps the
                    // mark; a plain missing account passes an empty filter or Missing. Example:
                    // with filter Missing and disabled true, the Both clause fails, the Missing
                    // clause fails, and isAGhost becomes false.
                    if (isAGhost)
                    {
                        // need to determine if we are expected to mark or not the current ghost user
                        // that's the case if we had no limits on the orphan users, or we only want all types of orphans
                        if (
                            trv.LimitOrphansByType == "" || 
                            trv.LimitOrphansByType == OrphanedType.Both.ToString() && (disabled || renamed) || 
                            trv.LimitOrphansByType == OrphanedType.Missing.ToString() && !disabled && !renamed)
                        {
                            lstGhostUsers.Add(userLoginLowerCase);
                        }
                        else
                        {
                            // otherwise we do not mark it
                            isAGhost = false;
                        }
                    }
                    // Recorded as processed whether or not the user was marked, so a user rejected
                    // by the filter also returns false on later calls.
                    trv.lstProcessedUsers.Add(userLoginLowerCase);
                }

                return isAGhost;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged, flag the traversal as having errors, and return
                // false; the login is not added to the processed list.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error determining if user " + login + " is orphaned, on " + web + ". " + ex, Traverse.TraverseTimingSwitch, 632);
                trv.bTraversedWithErrors = true;
            }

            return false;
        }

        /// <summary>
        /// Dispatches on SPAccessC.isOnline: online users are cast to CPUserWS and server users to
        /// CPUser. Any exception, including a failed cast, is swallowed and reported as false.
        /// </summary>
        public bool isUserAGhost(IxcCPUser iUser)
        {
            bool IsGhost = false;
            try
            {
                if (SPAccessC.isOnline)
                {
                    var cpUser = iUser as CPUserWS;
                    IsGhost = isUserOrphan(cpUser);
                }
                else
                {
                    IsGhost = isUserOrphan(((CPUser)iUser).GetUser());
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
            return IsGhost;
        }

        /// <summary>
        /// Binds to the user's SID in the user's own domain when that domain differs from the
        /// current domain's forest entry, using stored forest credentials when they exist. A
        /// successful bind clears isAGhost, and a failure sets it.
        /// </summary>
        private void GetDirectoryEntryForRemoteForests(SPUser spuser, ref bool isAGhost, ref DirectoryEntry de)
        {
            string[] udetails = CoreSPCompatible.DeClaimName(null, spuser).Split(new[] { @"\" }, StringSplitOptions.None);
            string domainName = string.Empty, userName = string.Empty;

            if (udetails.Count() == 2)
            {
                domainName = udetails[0].ToLower();
                userName = udetails[1].ToLower();

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "domainName= '" + domainName + "' userName= '" + userName + "'", Traverse.TraverseTimingSwitch);
            }

            if (!string.IsNullOrEmpty(domainName) || !string.IsNullOrEmpty(userName)) //In the two most normal scenaros the user login should be "domian\username"
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "DirectoryEntry testing in effect --- ", Traverse.TraverseTimingSwitch);
                string path = string.Empty;
                Domain CurrentDomain = ActDirGroupUserSupport.GetDomain();

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting the current domain of the user running this report. Domain is '" + CurrentDomain.Name + "'", Traverse.TraverseTimingSwitch);

                // The forest dictionary is read from the cache under 'AllForestInfo'; on a miss it
                // is built and stored there.
                ForestList FrstInfo = (ForestList)xcCache.getStoredCacheObject("AllForestInfo", false);
                Dictionary<string, string> forstDict = new Dictionary<string, string>();

                if (FrstInfo != null)
                {
                    forstDict = FrstInfo.allForests;
                }
                else
                {
                    forstDict = ActDirGroupUser.GetAllForestsDict();
                    StoreForestList(forstDict);
                }

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Got all forstDict and the count is " + forstDict.Count + ". They are enumerated with SPActDirGroupSwitch.", Traverse.TraverseTimingSwitch);

                // The current domain's name is the key into forstDict, and its value is compared
                // with the user's domain without regard to case. When they are equal, nothing
                // further happens.
                if (string.Compare(forstDict[CurrentDomain.Name].ToLower(), domainName.ToLower()) != 0)
                {
                    string userNameToImpersonate = string.Empty;
                    string pwd = string.Empty;

                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    try
                    {
                        // Credentials are fetched once per domain and kept in
                        // alreadyFetchedCredentials as a one-entry user-to-password dictionary;
                        // later calls reuse its first key.
                        if (!alreadyFetchedCredentials.ContainsKey(domainName))
                        {
                            GetRemoteForestUnamePass(domainName, forstDict, out userNameToImpersonate, out pwd);
                           
                                                        
                            dict.Add(userNameToImpersonate, pwd);
                                                    
                            alreadyFetchedCredentials.Add(domainName, dict);

                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetRemoteForestUnamePass: UserName found is - " + userNameToImpersonate +
                                                                      "Password is " + ( (string.IsNullOrEmpty(pwd))? "" : "not " ) + "empty", Traverse.TraverseTimingSwitch);
                        }
                        else
                        {
                            try
                            {
                                dict = alreadyFetchedCredentials[domainName];
                                userNameToImpersonate = dict.Keys.First() ;
                                pwd = dict[userNameToImpersonate];

                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "from the already fetched data: UserName found is - " + userNameToImpersonate +
                                                                          "Password is " + ( (string.IsNullOrEmpty(pwd))? "" : "not " ) + "empty", Traverse.TraverseTimingSwitch);
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Exception in username key. - " + ex.Message +ex.StackTrace, Traverse.TraverseTimingSwitch);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, ex.Message ?? "", Traverse.TraverseTimingSwitch);                        
                    }

                    path = string.Format("LDAP://" + domainName + "/<SID={0}>", spuser.Sid); //put domain info in as well to speed it up!

                    try
                    {
                        // If either credential part is empty, the entry binds as the current
                        // (elevated) identity.
                        if ( (string.IsNullOrEmpty(userNameToImpersonate)) || (string.IsNullOrEmpty(pwd)) )
                        {
                            de = new DirectoryEntry(path);
                        }

                        else
                        {
                            de = new DirectoryEntry(path, userNameToImpersonate, pwd);
                        }
                        // Creating a DirectoryEntry does not contact the directory, so reading
                        // Guid forces the bind. A missing object throws here.
                        var guid = de.Guid;
                        isAGhost = false;
                    }
                    catch (DirectoryServicesCOMException ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "COMException thrown - directory not found " + ex.Message, Traverse.TraverseTimingSwitch);
                        isAGhost = true;
                        // Only the COM failure clears de; on other exceptions de keeps the unbound
                        // entry, but isAGhost is still set to true.
                        de = null;
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Some other exception thrown in other domain - LDAP Path: " + path + "-" + ex.Message, Traverse.TraverseTimingSwitch);
                        isAGhost = true;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the dictionary in a ForestList and caches it under the same 'AllForestInfo' key
        /// that GetDirectoryEntryForRemoteForests reads.
        /// </summary>
        private static void StoreForestList(Dictionary<string, string> forstDict)
        {
            ForestList FrstInfo = new ForestList();

            FrstInfo.allForests = forstDict;

            xcCache.StoreCacheObject(FrstInfo, "AllForestInfo", 480);
        }

        /// <summary>
        /// This function intructs the service account to get UserName and Password from the remote forest credential listed in the xcForestAccess list.
        /// </summary>
        public static void GetRemoteForestUnamePass( string domainName, Dictionary<string,string> forstDict, out string uname, out string pass)
        {
            uname = string.Empty;
            pass = string.Empty;

            string fqdn = string.Empty;
            string printString = string.Empty;

            // The match ignores case and surrounding whitespace and is made against the values of
            // forstDict. The matching key becomes fqdn, and if several values match, the last one
            // in key order wins.
            string givenDomain = domainName.ToLower().Trim();

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Search for forest Domain: '" + givenDomain + "'", Traverse.TraverseTimingSwitch);

            if (forstDict != null && forstDict.Count > 0)
            {
                foreach (string key in forstDict.Keys)
                {
                    string forestFound = forstDict[key].ToLower().Trim();

                    printString += " " + string.Format("[{0}-{1}]", key, forestFound);

                    if (string.Compare(forestFound, givenDomain) == 0)
                    {
                        fqdn = key;
                    }
                }
            }
            
            // With no match, fqdn stays empty and the credential lookup still runs, using that
            // empty name.
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Enumerating all forests we found: '" + printString + "' The value of FQDN is '" + fqdn + "' .", Traverse.TraverseTimingSwitch);

            try
            {
                // The out values stay empty if the lookup finds nothing or throws, and the caller
                // then binds without credentials.
                ActDirGroupUserSupport.GetCredentialsFromDB(fqdn, ref uname, ref pass);

                if (string.IsNullOrEmpty(uname) || string.IsNullOrEmpty(pass))
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, String.Format("Credentials of '{0}', was not fount in xcForestAccess, please update it", fqdn), Traverse.TraverseTimingSwitch);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Failed to retrieve password for " + fqdn + ex.StackTrace, Traverse.TraverseTimingSwitch);
                //in a trusted forest with users from an untrsuted forrest a probem may occur
                //as this step will be performed regardless of if we are impersonating at this stage.
            }
        }

        /// <summary>
        ///   Obtains the user's roles for an object.
        /// </summary>
        /// <param name = "host"></param>
        /// <param name = "spuser"></param>
        /// <returns></returns>
        [Obsolete]
        public static SPRoleAssignment GetRoles(ISecurableObject host, SPUser spuser)
        {
            // Any exception from the lookup is swallowed and null is returned instead.
            SPRoleAssignment assign = null;
            try
            {
                assign = host.RoleAssignments.GetAssignmentByPrincipal(spuser);
            }
            catch
            {
            }

            return assign;
        }

        public static IxcRoleAssignment GetRoles(IxcSecurableObject host, IxcCPUser spuser)
        {
            IxcRoleAssignment assign = null;
            try
            {
                // Matches by member ID and returns the first match, or null when none matches or
                // the collection cannot be read.
                assign = host.RoleAssignments.ToList().Find(r => r.Member.ID == spuser.ID);
            }
            catch
            {
            }
            return assign;
        }

        /// <summary>
        /// Compares against each key of the SortedList, either case-insensitively or through
        /// isWildcardMatch with the original casing; values are ignored. An empty list gives false.
        /// </summary>
        internal static bool IsGivenUserExistsInUsersList(string sUser, SortedList Users)
        {
            foreach (string sKeyUser in Users.Keys)
            {
                if (sUser.ToLower().Equals(sKeyUser.ToLower()) || isWildcardMatch(sUser, sKeyUser))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddUnusedSharePointGroups(SPSite siteColl, ref DataRow workRow, DataTable dsGroupRights, string spGrpNameIncludes, List<string> givenUsers)
        {
            int x;
            // Collects the names of groups that appear in the permissions table with a numeric
            // GROUPID; those groups have permissions and are skipped below.
            var groupsProcessed = new List<string>();
            foreach (DataRow ainfo in dsGroupRights.Rows)
            {
                if (!String.IsNullOrEmpty(ainfo["GROUP"].ToString()) && int.TryParse(ainfo["GROUPID"].ToString(), out x) && !groupsProcessed.Contains(ainfo["GROUP"].ToString()))
                {
                    groupsProcessed.Add(ainfo["GROUP"].ToString());
                }
            }

            SPWeb root = siteColl.RootWeb;

            // Only the root web's site groups are examined, filtered by a case-insensitive name
            // substring when spGrpNameIncludes is set.
            foreach (SPGroup group in root.SiteGroups)
            {
                if (String.IsNullOrEmpty(spGrpNameIncludes) || group.Name.ToLower().Contains(spGrpNameIncludes.ToLower()))
                {
                    if (!groupsProcessed.Contains(group.Name))
                    {
                        // When givenUsers is supplied, a group qualifies only if some member's
                        // lowercased login equals an entry. Entries are compared as given, so only
                        // lowercase entries can match, and empty groups are skipped.
                        if (givenUsers != null && givenUsers.Count > 0)
                        {
                            if (group.Users.Count == 0)
                            {
                                continue;
                            }
                            bool contains = false;
                            foreach (string givenUser in givenUsers)
                            {
                                foreach (SPUser user in group.Users)
                                {
                                    if (givenUser == user.LoginName.ToLower())
                                    {
                                        contains = true;
                                        break;
                                    }
                                }
                                if (contains)
                                {
                                    break;
                                }
                            }
                            if (!contains)
                            {
                                continue;
                            }
                        }

                        // workRow is replaced through the ref parameter, so the caller ends up
                        // with the last group row written.
                        workRow = trv.RenewRowSimple(workRow, SPLevel.sgpGroupLevel);

                        workRow["GroupHasNoPermissions"] = "+";
                        workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = group.Name;
                        workRow["GROUPID"] = group.ID;
                        // Group rows are reported at site level: the web columns copy the site
                        // columns, and WEBGUID is the root web's ID.
                        workRow["WEB"] = workRow["SITE"];
                        workRow["WEBURL"] = workRow["SITEURL"];
                        workRow["WEBGUID"] = root.ID;
                        workRow["isAdmin"] = Details1.isUserSCAdmin(root, SPAccessC.isHosted ? trv.sCurrentUser : galsaRio.Logic.SPAccess.GetUserName());
                        // A group whose only member is a system account is reported as having no
                        // members.
                        if (group.Users.Count == 0 || ( group.Users.Count == 1 && isSystemAccount(group.Users[0])))
                        {
                            workRow["USER"] = "(This group has no members)";
                        }
                        workRow["Unique"] = "true";
                        workRow["SITEADMIN"] = "+";

                        foreach (SPUser user in group.Users)
                        {
                            // Each member except the one named 'System Account' gets a user-level
                            // row built from the group row. A row not yet in a table is added to
                            // workRow's table.
                            if (user.Name != "System Account")
                            {
                                DataRow newRow = trv.RenewRowSimple(workRow, SPLevel.sgpUserLevel);

                                newRow["USER"] = user.LoginName;
                                newRow["USERNAME"] = user.Name;

                                if (newRow.RowState == DataRowState.Detached)
                                {
                                    workRow.Table.Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
