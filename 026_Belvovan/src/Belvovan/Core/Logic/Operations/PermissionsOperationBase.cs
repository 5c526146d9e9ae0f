/*
 * Turns wildcard user patterns in a user-management request into concrete account lists, and
 * supports permission operations with user-matching helpers and claim-based role lookups.
 * ExpandWildcardUsers picks a path: with a single wildcard, one source and one target pattern
 * expand into paired lists. Otherwise ExpandUsers expands each source and target pattern
 * separately, against Active Directory or the farm rights database depending on the job code. Both
 * paths replace data.usersfrom and data.usersto in place and append to WildcardSource and
 * WildcardTarget. AddUserFromClaim gathers, per given user, the groups and domain-group claims
 * holding role assignments on a web, and records claim principal IDs in the shared XCClaims list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public partial class PermissionsOperationBase : OperationBase
    {
        #region Class Members

        internal List<string> lstGhostUsers;
        internal bool isGhostUsers;
        /// <summary>
        /// When set to true, only anonymous access is considered by code that reads this flag.
        /// </summary>
        internal bool AnonymousOnly;
        internal List<string> DisabledAccounts = new List<string>();
        internal Dictionary<string, string> RenamedAccounts = new Dictionary<string, string>();
        Dictionary<string, string> DisplayNames = new Dictionary<string, string>();
        internal bool CalculateTotals;
        Dictionary<string, object> htParams = new Dictionary<string, object>();
        internal Dictionary<string, string> appendedWAPNamesForAnonymous = new Dictionary<string, string>();
        internal string spGroupNameIncludes = String.Empty;
        /// <summary>
        /// When non-empty, isRowValuable also drops rows with no GROUP value and rows whose GROUPID
        /// is "G".
        /// </summary>
        internal string spGrpsToConsider = String.Empty;
        internal List<string> UnresolvedNames = new List<string>();
        internal List<string> UsedADGroupNames = new List<string>();
        internal Dictionary<string, UserName> dictAllowedUsers;
        private List<galsaRio.Logic.CPUserEntity> usersHolder = new List<galsaRio.Logic.CPUserEntity>();
        private List<string> usersHolderFrom = new List<string>();
        /// <summary>
        /// Kept as the string "true" rather than a bool, so readers compare text.
        /// </summary>
        internal string AllowDeleteLinks = "true";
        internal bool noHotFixForClaimsMessage;
        internal bool firstPass = true;
        internal bool firstPassfrom = true;
        private bool IsLastRowBelongsToNoAccessGrp = false;
        internal bool isFromXCAdmin = true;
        internal bool isCleanupPermissions;
        internal bool IsJustExternalUsers;

        #endregion Class Members

        /// <summary>
        /// Sets three inherited flags to true for every instance; subclasses or callers can change
        /// them after construction.
        /// </summary>
        public PermissionsOperationBase()
        {
            ProcessItemsPermissions = true;
            ReqAllowUnsafeUpdates = true;
            ProcessSelectedContent = true;
        }

        #region External Users

        /// <summary>
        /// A row is dropped when USER is empty. It is also dropped when a group filter is set and
        /// the row has no GROUP or a GROUPID of "G". For example, with spGrpsToConsider non-empty
        /// and GROUPID "G", the result is false.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            if (galsaRio.Logic.Common.xc2string(workRow["USER"]) == "" ||
                        (!String.IsNullOrEmpty(spGrpsToConsider) && (galsaRio.Logic.Common.xc2string(workRow["GROUP"]) == "" || galsaRio.Logic.Common.xc2string(workRow["GROUPID"]) == "G")))
            {
                return false;
            }
            return true;
        }
        #endregion External Users


        /// <summary>
        /// Expands wildcard patterns in data in place before the job runs. When SPAccessC.isOnline
        /// is true it returns at once and leaves the patterns unexpanded. sJobCode reaches only the
        /// general path, where it chooses between directory and farm lookups.
        /// </summary>
        public virtual void ExpandWildcardUsers(galsaRio.Logic.UsrMgrData data, string sJobCode, List<galsaRio.Logic.PTTreeNode> selection)
        {
            if (SPAccessC.isOnline)
            {
                return;
            }
            // The single-wildcard path pairs each expanded source with its own rewritten target,
            // so it needs exactly one pattern on each side.
            if (data.bSingleWildcard)
            {
                ExpandUsersSingleWildcard(ref data, selection);
            }
            else
            {
                ExpandUsers(ref data, sJobCode, selection);
            }
            // Logs the accumulated expansion strings, which also hold any entries appended before
            // this call.
            LoggingUtil.WriteTrace(
                TraceLevel.Info,
                "Expanded Source Users: " + data.WildcardSource + (!String.IsNullOrEmpty(data.WildcardTarget) ? "\n,Expanded Target Users: " + data.WildcardTarget : ""),
                galsaRio.Logic.Traverse.TraverseTimingSwitch);
        }

        /// <summary>
        /// Runs only when data has exactly one source and one target. In any other case data is
        /// left as it was. Each source match gets a target built by substituting into the target's
        /// '*', and the lists are rebuilt so that usersfrom[i] pairs with usersto[i].
        /// </summary>
        public static void ExpandUsersSingleWildcard(ref galsaRio.Logic.UsrMgrData data, List<galsaRio.Logic.PTTreeNode> selection)
        {
            SPFarm HomeFarm = SPAccessC.GetFarm();
            List<galsaRio.Logic.CPUserEntity> lstMatchUsers = new List<galsaRio.Logic.CPUserEntity>();
            int iStartIndex;
            string SearchString = String.Empty;

            using (galsaRio.Logic.Traverse matchTraverse = new galsaRio.Logic.Traverse(false, true, ""))
            {
                // With more than one pattern on either side there is no single substitution to
                // apply, so nothing is expanded.
                if (data.usersfrom != null && data.usersto != null && data.usersfrom.Count == 1 && data.usersto.Count == 1)
                {
                    string source = data.usersfrom[0].ToString();
                    iStartIndex = source.IndexOf("*");
                    List<string> matchUsers = GetMatchedUsers(source, SearchString, HomeFarm, matchTraverse, iStartIndex, selection);

                    // Same position as iStartIndex; it is passed to GetReplaceString to locate the
                    // wildcard inside the source.
                    int idx = source.IndexOf('*');
                    string target = data.usersto[0].Login;
                    string traceMessage = string.Empty;
                    if (matchUsers.Count > 0)
                    {
                        // Iterates over a copy because matches are removed from matchUsers inside
                        // the loop.
                        foreach (string match in matchUsers.ToList())
                        {
                            string itemTo = target.Replace("*", galsaRio.Logic.Common.GetReplaceString(source, idx, match));
                            // A match whose target would be itself is dropped from both lists.
                            // Because a match is kept only when its target is added, the two lists
                            // stay the same length and keep their pairing order.
                            if (match == itemTo)
                            {
                                matchUsers.Remove(match);
                                continue;
                            }
                            lstMatchUsers.Add(new galsaRio.Logic.CPUserEntity { Login = itemTo });
                        }

                        // Clearing happens only when at least one match was found, so a pattern
                        // with no matches stays in data unchanged.
                        data.usersfrom.Clear();
                        data.usersto.Clear();

                        foreach (string match in matchUsers)
                        {
                            data.usersfrom.Add(match);
                            data.WildcardSource += match + "; ";
                        }

                        //copy to data.usersto format
                        foreach (galsaRio.Logic.CPUserEntity itemTo in lstMatchUsers)
                        {
                            data.usersto.Add(new galsaRio.Logic.CPUserEntity { Login = itemTo.Login });
                            data.WildcardTarget += itemTo.Login + "; ";
                        }
                    }
                    else
                    {
                        traceMessage = "ExpandUserSingleWildcard - No matching users found in xcAdmin for " + source;
                        LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether target and source wildcards are resolved in Active Directory (true) or
        /// in the farm rights data (false). Both flags are first reset to false. AddUser and
        /// AddUser2Group set both to true, DeleteUser and DuplicateUser set only toAD, and every
        /// other code leaves both false.
        /// </summary>
        public static void SetPeoplePickerType(string sJobCode, ref bool toAD, ref bool fromAD)
        {
            toAD = fromAD = false;

            if (sJobCode == "AddUser" || sJobCode == "AddUser2Group")
            {
                toAD = fromAD = true;
            }

            if (sJobCode == "DeleteUser" || sJobCode == "DuplicateUser")
            {
                toAD = true;
            }
        }


        /// <summary>
        /// Expects "DOMAIN\pattern". A pattern without a backslash returns an empty list. Users and
        /// groups matching the part after the backslash are both fetched from the domain and
        /// concatenated, users first. Each result is then prefixed with the domain exactly as
        /// typed. For example, "CORP\jo*" searches "jo*" in CORP, and a hit "john" becomes
        /// "CORP\john".
        /// </summary>
        public static List<string> GetMatchedUsersFromAD(string ipPattern)
        {
            int idx = ipPattern.IndexOf('\\');
            string traceMessage = string.Empty;
            List<string> lstUsers = new List<string>();
            List<string> lstGroups = new List<string>();

            if (idx == -1)
            {
                traceMessage = "GetMatchedUsersFromAD: Invalid pattern ', " + ipPattern + "'. Domain Name has not been specified.";
                LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);

                return lstUsers;
            }

            // Everything before the first backslash is the domain and everything after it is the
            // search text; "A\b\c" gives domain "A" and text "b\c".
            string domain = ipPattern.Substring(0, idx);
            string user = ipPattern.Substring(idx + 1, ipPattern.Length - (idx + 1));
            string netBIOSName = "";
            bool isDomainFound = false;
            int iPageResults = 0;
            string strErrMsg = string.Empty;
            System.DirectoryServices.ActiveDirectory.DirectoryContext domainDirectoryContext = null;

            // Fills isDomainFound and domainDirectoryContext; an unknown domain leaves both lists
            // empty, so the method returns an empty list.
            galsaRio.Logic.ActDirGroupUser.GetDomainInfo(domain, ref isDomainFound, ref domainDirectoryContext, ref netBIOSName);

            int maxUsersForActions = galsaRio.Logic.Common.GetMaxUsersForActions();

            if (isDomainFound)
            {
                // The boolean argument selects users (true) or groups (false); iPageResults and
                // strErrMsg are overwritten by each search.
                lstUsers = galsaRio.Logic.ActDirGroupUser.GetWildCardSearchResults(domainDirectoryContext, user, true, 0, ref iPageResults, ref strErrMsg);

                traceMessage = "GetMatchedUsersFromAD: pattern='" + user +
                    "'; count of matched users=" + iPageResults.ToString() +
                    "; maxUsersForActions=" + maxUsersForActions.ToString() +
                    "; Msg:" + strErrMsg;

                lstGroups = galsaRio.Logic.ActDirGroupUser.GetWildCardSearchResults(domainDirectoryContext, user, false, 0, ref iPageResults, ref strErrMsg);

                traceMessage = "GetMatchedUsersFromAD: pattern='" + user +
                    "'; count of matched groups=" + iPageResults.ToString() +
                    "; maxUsersForActions=" + maxUsersForActions.ToString() +
                    "; Msg:" + strErrMsg;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }
            else
            {
                traceMessage = "GetMatchedUsersFromAD: Domain Name, " + domain + ", was not found.";
                LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }

            lstUsers.AddRange(lstGroups);

            // Exceeding the configured maximum only writes a trace; the full list is still
            // prefixed and returned.
            if (lstUsers.Count > maxUsersForActions)
            {
                traceMessage = "GetMatchedUsersFromAD: Too many users, " + lstUsers.Count.ToString() + ", were expanded in the people picker. MaxUsersForAction is " + maxUsersForActions.ToString() + ".";
                LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }


            for (int i = 0; i < lstUsers.Count; i++)
            {
                lstUsers[i] = domain + "\\" + lstUsers[i];
            }
            return lstUsers;
        }

        /// <summary>
        /// General expansion. Each source entry containing '*' is replaced by its matches, and
        /// entries without '*' are kept as they are. All source names are lower-cased and
        /// deduplicated, and the same is done for targets, which are rebuilt as CPUserEntity
        /// objects. The job code decides per side whether matching goes to Active Directory or to
        /// the farm rights database.
        /// </summary>
        public static void ExpandUsers(ref galsaRio.Logic.UsrMgrData data, string sJobCode, List<galsaRio.Logic.PTTreeNode> selection)
        {
            SPFarm HomeFarm = SPAccessC.GetFarm();
            List<string> data_user_ToKeep = new List<string>();
            List<string> data_user_To = new List<string>();
            var peopleToAD = false;
            var peopleFromAD = false;
            // Callers reaching this method through ExpandWildcardUsers always have bSingleWildcard
            // false, so the picker type is always derived from the job code there.
            if (!data.bSingleWildcard)
            {
                SetPeoplePickerType(sJobCode, ref peopleToAD, ref peopleFromAD);
            }

            int iStartIndex;

            // Passed as the exclude-users parameter of the farm query; it stays empty here.
            string SearchString = String.Empty;

            using (galsaRio.Logic.Traverse matchTraverse = new galsaRio.Logic.Traverse(false, true, ""))
            {
                List<string> lstOrgSourceUsers = new List<string>();
                string traceMessage = String.Empty;
                if (data.usersfrom != null)
                {
                    lstOrgSourceUsers.Clear();
                    foreach (string source in data.usersfrom)
                    {
                        // Only the first '*' position is recorded; it matters only for the farm
                        // lookup.
                        iStartIndex = source.IndexOf("*");

                        if (iStartIndex >= 0)
                        {
                            // Remembers the original wildcard patterns so they can be checked
                            // against the rebuilt list below.
                            lstOrgSourceUsers.Add(source);

                            List<string> matchUsers;
                            if (peopleFromAD)
                            {
                                matchUsers = GetMatchedUsersFromAD(source);
                            }
                            else
                            {
                                matchUsers = GetMatchedUsers(source, SearchString, HomeFarm, matchTraverse, iStartIndex, selection);
                            }

                            traceMessage = "ExpandUsers: For source pattern '" + source + "', number of users returned = " + matchUsers.Count + ".";
                            LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);

                            foreach (string matchUser in matchUsers)
                            {
                                // Deduplication is on lower-cased names, so "Dom\Ann" and
                                // "dom\ann" from different patterns count once.
                                if (!data_user_ToKeep.Contains(matchUser.ToLower()))
                                {
                                    data_user_ToKeep.Add(matchUser.ToLower());
                                }
                            }
                        }
                        else
                        {
                            if (!data_user_ToKeep.Contains(source.ToLower()))
                            {
                                data_user_ToKeep.Add(source.ToLower());
                            }
                        }
                    }

                    // The source list is replaced wholesale. If every pattern matched nothing and
                    // there were no plain names, usersfrom ends up empty.
                    data.usersfrom.Clear();
                    if (data_user_ToKeep.Count > 0)
                    {
                        foreach (string matchUser in data_user_ToKeep)
                        {
                            data.usersfrom.Add(matchUser);
                            data.WildcardSource += matchUser + "; ";
                        }
                        traceMessage = "ExpandUsers: source users - " + data.WildcardSource;
                        LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }

                    if (lstOrgSourceUsers.Count > 0)
                    {
                        foreach (string sOrgUser in lstOrgSourceUsers)
                        {
                            if (data.usersfrom.Contains(sOrgUser))
                            {
                                data_user_ToKeep.Remove(sOrgUser);
                            }
                        }
                    }
                }

                //process target users

                if (data.usersto != null)
                {
                    List<galsaRio.Logic.CPUserEntity> data_user_To_ToKeep = new List<galsaRio.Logic.CPUserEntity>();

                    foreach (galsaRio.Logic.CPUserEntity item in data.usersto)
                    {
                        // Targets with an empty login are skipped and do not appear in the rebuilt
                        // list.
                        if (!string.IsNullOrEmpty(item.Login.ToString()))
                        {
                            iStartIndex = item.Login.IndexOf("*");

                            if (iStartIndex >= 0)
                            {
                                List<string> matchUsers;
                                if (peopleToAD)
                                {
                                    matchUsers = GetMatchedUsersFromAD(item.Login);
                                }
                                else
                                {
                                    matchUsers = GetMatchedUsers(item.Login, SearchString, HomeFarm, matchTraverse, iStartIndex, selection);
                                }

                                traceMessage = "ExpandUsers: For target pattern '" + item.Login.ToString() + "', number of users returned = " + matchUsers.Count + ".";
                                LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);

                                foreach (string matchUser in matchUsers)
                                {
                                    // Wildcard matches are lower-cased and stored with the login
                                    // as display name and entity type "User", because no other
                                    // details come back from either lookup.
                                    string mUser = matchUser.ToLower();

                                    if (!data_user_To.Contains(mUser))
                                    {
                                        data_user_To.Add(mUser);
                                        data_user_To_ToKeep.Add(new galsaRio.Logic.CPUserEntity { Login = mUser, DisplayName = mUser, EntityType = "User" });
                                    }
                                }
                            }
                            else
                            {
                                // A plain target keeps its original casing and display name. A
                                // SecurityGroup principal type is mapped to entity type
                                // "SecGroup", and any other case keeps the entity type it came
                                // with.
                                if (!data_user_To.Contains(item.Login))
                                {
                                    string sEntityType = item.EntityType;
                                    if (item.PrincipalType != null && item.PrincipalType == "SecurityGroup")
                                    {
                                        sEntityType = "SecGroup";
                                    }
                                    data_user_To.Add(item.Login);
                                    data_user_To_ToKeep.Add(new galsaRio.Logic.CPUserEntity { Login = item.Login, DisplayName = item.DisplayName, EntityType = sEntityType });
                                }
                            }
                        }
                    }


                    // New CPUserEntity objects are built from the collected entries, so only
                    // Login, DisplayName and EntityType carry over to usersto.
                    data.usersto.Clear();
                    if (data_user_To_ToKeep.Count > 0)
                    {
                        foreach (galsaRio.Logic.CPUserEntity matchUser in data_user_To_ToKeep)
                        {
                            data.usersto.Add(new galsaRio.Logic.CPUserEntity { Login = matchUser.Login, DisplayName = matchUser.DisplayName, EntityType = matchUser.EntityType });
                            data.WildcardTarget += matchUser.Login + "; ";
                        }
                        traceMessage = "ExpandUsers: target users - " + data.WildcardTarget;
                        LoggingUtil.WriteTrace(TraceLevel.Info, traceMessage, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the USER column of every row in the farm query result, in row order.
        /// ipstartIndex, trv and selection are not used to build the result.
        /// </summary>
        public static List<string> GetMatchedUsers(string ipPattern, string excludeUsers, SPFarm homeFarm, galsaRio.Logic.Traverse trv, int ipstartIndex, List<galsaRio.Logic.PTTreeNode> selection)
        {
            List<string> result = new List<string>();

            DataTable dt = GetUserRightsFromFarm(ipPattern, excludeUsers, homeFarm, trv, selection);

            foreach (DataRow row in dt.Rows)
            {
                result.Add(row["USER"].ToString());
            }
            return result;
        }

        /// <summary>
        /// Runs the stored query GET_MATCHED_USERS_AND_GROUPS on the rights database connection.
        /// The pattern is lower-cased and '*' becomes the SQL '%' wildcard, so "Dom\Jo*" is sent as
        /// "dom\jo%". The farm ID limits the rows, and the selection parameter is always sent as an
        /// empty string.
        /// </summary>
        public static DataTable GetUserRightsFromFarm(string pattern, string excludeUsers, SPFarm homeFarm, galsaRio.Logic.Traverse trv, List<galsaRio.Logic.PTTreeNode> selection)
        {
            string RightsTableName = "RIGHTSDBCONN";
            string sSQL = "";
            WebDataManager AdminC = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(RightsTableName);
            StringBuilder sb = new StringBuilder(200);
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@PATTERN", pattern.ToLower().Replace('*', '%'));
            parameters.Add("@EXCLUDEUSERS", excludeUsers);
            parameters.Add("@FARMGUID", homeFarm.Id);
            parameters.Add("@SELECTION", string.Empty);

            sb.Append(AdminC.getSQL("SQL", "GET_MATCHED_USERS_AND_GROUPS", parameters));
            sSQL = sb.ToString();
            return AdminC.GetDataTable("TraverseSet", RightsTableName, sSQL, parameters, true);
        }

        /// <summary>
        /// The result depends only on whether the group name, in upper or lower case, is a key of
        /// hshGroups; sUser does not take part. A key in mixed case such as "Dom\Sales" is found
        /// only if the same spelling is upper- or lower-case.
        /// </summary>
        public static bool isUserInGroup(string sUser, string sGroup, Dictionary<string, bool> hshGroups)
        {
            if (hshGroups.ContainsKey(sGroup.ToUpper()) || hshGroups.ContainsKey(sGroup.ToLower()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns "U" when sUser is the SharePoint user's login (case-insensitive). It returns "G"
        /// when the SharePoint principal is a domain group whose login is listed in hshGroups, and
        /// "N" otherwise.
        /// </summary>
        public static string isItMe(SPUser spuser, string sUser, Dictionary<string, bool> hshGroups)
        {
            if (sUser.ToLower().Equals(spuser.LoginName.ToLower()))
                return "U";
            if (spuser.IsDomainGroup && isUserInGroup(sUser, spuser.LoginName, hshGroups))
                return "G";
            return "N";
        }

        /// <summary>
        /// Here sTestUser may be a pattern. An exact or wildcard match gives "U". Group membership
        /// is checked only when sTestUser has no '*', and then gives "G". Anything else gives "N".
        /// </summary>
        public static string isItMe(string user, string sTestUser, Dictionary<string, bool> hshGroups)
        {
            if (user.ToLower().Equals(sTestUser.ToLower()))
                return "U";
            if (isWildcardMatch(sTestUser, user))
                return "U";
            if (sTestUser.IndexOf('*') == -1 && isUserInGroup(sTestUser, user, hshGroups))
                return "G";
            return "N";
        }

        /// <summary>
        /// Splits the pattern at its first '*' into a prefix and a suffix and tests both, ignoring
        /// case. "dom\a*z" matches "DOM\abcz". A pattern of just "*" has both parts empty and
        /// matches nothing, and any further '*' in the suffix is compared literally.
        /// </summary>
        public static bool isWildcardMatch(string wildcardString, string sUser)
        {
            string prefix = "";
            string suffix = "";
            if (wildcardString.IndexOf('*') >= 0)
            {

                int pos = wildcardString.IndexOf('*');
                prefix = pos >= 0 ? wildcardString.Substring(0, pos).ToLower() : "";
                suffix = wildcardString.Length > pos ? wildcardString.Substring(pos + 1, wildcardString.Length - (pos + 1)).ToLower() : "";
                if ((!String.IsNullOrEmpty(prefix)) || (!String.IsNullOrEmpty(suffix)))
                    if (sUser.ToLower().StartsWith(prefix) && sUser.ToLower().EndsWith(suffix))
                        return true;

            }
            return false;
        }

        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> alreadyFetchedCredentials = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

        /// <summary>
        /// Joins a sequence with ';' and no trailing separator, so {"a","b"} gives "a;b".
        /// </summary>
        private Func<IEnumerable<string>, string> AddToData = collection => string.Join(";", collection.ToArray());

        #region Claims Revamp

        /// <summary>
        /// Returns null when claims are not enabled for the web's application. Otherwise it walks
        /// the web's users whose normalized name is in sGivenUsers. For each one it maps the
        /// normalized name to a SortedList of group or claim name to role definitions. Users and
        /// Groups are caller-owned lists: Users gains entries for each newly seen name, and Groups
        /// is only read.
        /// </summary>
        public Dictionary<string, System.Collections.SortedList> AddUserFromClaim(SPRoleAssignmentCollection coll, SPWeb web, System.Collections.SortedList Users, System.Collections.SortedList Groups,List<string> sGivenUsers)
        {
            if (!VersionCompatible.IsClaimsEnabled(web.Site.WebApplication)) return null;

            List<SPUser> users2ba = new List<SPUser>();
            VersionCompatible.GetClaimProviders();


            Dictionary<string, System.Collections.SortedList> users2Claims = new Dictionary<string, System.Collections.SortedList>();

            // With no given users, users2ba stays empty and an empty dictionary is returned.
            if (sGivenUsers != null && sGivenUsers.Count > 0)
            {
                foreach (SPUser spUser in web.AllUsers.Cast<SPUser>())
                {
                    var userNameWithoutClaim = CoreSPCompatible.GetNormalizedNameFromClaim(web, spUser);
                    if (!string.IsNullOrEmpty(userNameWithoutClaim) && sGivenUsers.Contains(userNameWithoutClaim))
                    {
                        users2ba.Add(spUser);
                    }
                }
            }
            foreach (SPUser user in users2ba)
            {
                string keyname;
                string strName = CoreSPCompatible.GetNormalizedNameFromClaim(web, user);
                var UG = new SortedList();
                ICollection<SPRoleAssignment> roleAssignmentss = null;
                // A failure while reading assignments leaves roleAssignmentss null, so that user
                // is skipped like one with no assignments.
                try
                {
                    roleAssignmentss = VersionCompatible.GetSPRoleAssignments(coll, user);
                }
                catch (Exception)
                {
                }
                if (roleAssignmentss != null && roleAssignmentss.Count > 0)
                {
                    keyname = strName;
                    var isAlreadyncluded = Users.Keys.Cast<string>().Any(i => i.ToLower() == keyname.ToLower());
                    // Users gets two entries per name: the lower-cased name mapped to an empty
                    // role dictionary, and the GetUserMark key mapped to a CPUser. The check
                    // ignores case, so a second account normalizing to the same name adds nothing
                    // here.
                    if (!isAlreadyncluded)
                    {
                        Users.Add(keyname.ToLower(), new Dictionary<string, SPRoleType>());
                        Users.Add(GetUserMark(keyname), new CPUser(user));
                    }
                    SortedList earlierUG;
                    users2Claims.TryGetValue(keyname, out earlierUG);
                    foreach (SPRoleAssignment ra in roleAssignmentss)
                    {
                        SPPrincipal rap = ra.Member;
                        // Maps role definition name to role type for this assignment; the same map
                        // is stored under whichever group or claim name is added below.
                        Dictionary<string, SPRoleType> RPs = (ra.RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(rd => new { k = rd.Name, v = rd.Type })).ToDictionary(k => k.k, v => v.v);
                        if (rap is SPGroup)
                        {
                            bool isAdd = false;
                            // A group already in the caller's Groups list is added only in two
                            // cases. One is when the user belongs to no groups. The other is when
                            // the user is not a member of it, or when the isItMe check for a given
                            // user reports "G".
                            if (!(Groups.ContainsKey(rap.Name)))
                            {
                                UG.Add(rap.Name, RPs);
                                isAdd = true;
                            }

                            if (!isAdd)
                            {
                                if (user.Groups.Count <= 0)
                                {
                                    UG.Add(rap.Name, RPs);
                                    isAdd = true;
                                }
                                if (!isAdd)
                                {
                                    var UserInGroup = false;
                                    if (user.Groups.Cast<SPGroup>().Any(i => i.Name == rap.Name)) UserInGroup = true;
                                    // Runs for every given user that has an entry in
                                    // trv.hshUserGroups; one "G" result is enough to clear
                                    // UserInGroup.
                                    sGivenUsers.ForEach(gvu =>
                                    {
                                        if (trv.hshUserGroups.ContainsKey(gvu.ToLower()))
                                        {
                                            if (isItMe(user, gvu, trv.hshUserGroups[gvu.ToLower()]) == "G")
                                                UserInGroup = false;
                                        }
                                    });
                                    if (!UserInGroup)
                                    {
                                        UG.Add(rap.Name, RPs);
                                    }
                                }
                            }
                        }
                        else if (((SPUser)rap).IsDomainGroup && ((SPUser)rap).LoginName != user.LoginName
                                && VersionCompatible.IsUserAClaim(((SPUser)rap).LoginName)
                                && !UG.ContainsKey(((SPUser)rap).LoginName))
                        {
                            String rapname = CoreSPCompatible.DeClaimName(web, (SPUser)rap);
                            UG.Add(rapname, RPs);
                            if (!XCClaims.ContainsKey(rapname))
                            {
                                XCClaims.Add(rapname, rap.ID);
                            }

                        }
                    }
                    if (earlierUG != null)
                    {
                        // A second account with the same normalized name adds its groups.
                        foreach (DictionaryEntry e in UG)
                            if (!earlierUG.ContainsKey(e.Key)) earlierUG.Add(e.Key, e.Value);
                        UG = earlierUG;
                    }
                    // Stores the collected groups; users with no role assignments get no key at
                    // all.
                    users2Claims[keyname] = UG;
                }
            }

            return users2Claims;
        }

        /// <summary>
        /// Created on first read and shared by every AddUserFromClaim call on this instance, so
        /// claim names and IDs accumulate across webs and users.
        /// </summary>
        public SortedList<string, int> XCClaims
        {
            get
            {
                if (_xcclaims == null)
                {
                    _xcclaims = new SortedList<string, int>() { };
                }
                return _xcclaims;
            }
        }

        SortedList<string, int> _xcclaims;

        #endregion

    }
}
