/*
 * Builds permission report rows and carries out user-management actions for a SharePoint traversal
 * whose shared state sits in trv, such as the operation code, current level, filters and item
 * counters. ProcessUserPerm and ProcessWAPPerm collect permissions per login into a SortedList.
 * AddPermissions turns one entry of that list into columns of a report DataRow and can count
 * accessible and uniquely secured list items. AddUsers2WAP drives this zone by zone for web
 * application policies, using ProcessWAPPermissions to turn each policy into column-name strings.
 * ManageUsers walks the users in the action data and adds, copies or removes their group
 * memberships and direct permissions on one securable object, then updates the web once if
 * anything changed.
 */
namespace Belvovan.Core.Logic.Operations
{
    using Belvovan.CommonCore;
    using Belvovan.CPCommon;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.Datalayer;
    using Belvovan.SPAccessCore;
    using Belvovan.SPObjects;
    using global::galsaRio.Logic;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Principal;

    /// <summary>
    /// Class containing the base logic for permissions/security operations.
    /// </summary>
    public partial class PermissionsOperationBase : OperationBase
    {
        /// <summary>
        /// Processes the user permissions.
        /// </summary>
        /// <param name="usr">The usr.</param>
        /// <param name="spweb">The spweb.</param>
        /// <param name="Users">The users.</param>
        /// <param name="DisplayNames">The display names.</param>
        /// <param name="blnDirect">if set to <c>true</c> [bln direct].</param>
        public void ProcessUserPerm(IxcCPUser usr, IxcCPWeb spweb, Dictionary<string, SPRoleType> al, SortedList Users,
          Dictionary<string, string> DisplayNames, bool blnDirect)
        {
            // A null user is ignored, and nothing is added to Users or DisplayNames.
            if (usr == null)
            {
                return;
            }
            // The login is de-claimed against the web and lower-cased, so the same account reached
            // by different routes or casing lands on one key in Users and DisplayNames.
            string userName = CoreSPCompatible.DeClaimName(spweb, usr).ToLower();

            // Only the first non-empty display name seen for a login is kept; later names for the
            // same key are ignored.
            if (!DisplayNames.ContainsKey(userName) && !string.IsNullOrEmpty(usr.Name))
            {
                DisplayNames.Add(userName, usr.Name);
            }
            // pmData is null unless the action data is a UsrMgrData; it is only read in the
            // DELETEUSER check below, which tests it for null first.
            var pmData = trv.ActionData as UsrMgrData;
            // An existing entry means the login was already reached, directly or through a group;
            // only a direct grant changes its stored roles, while a group pass leaves them as they
            // are.
            if (Users.Contains(userName))
            { // check for group inheritance
                if (blnDirect)
                { // this is a direct user
                    var perms = Users[userName] as Dictionary<string, SPRoleType>;
                    // Each name in al overwrites or adds its role, so an existing {Read: Reader}
                    // merged with {Contribute: Contributor} ends with both names.
                    foreach (KeyValuePair<string, SPRoleType> kpv in al)
                    {
                        perms[kpv.Key] = kpv.Value;
                    }
                }
            }
            else
            {
                // A new direct login stores the al dictionary object itself, not a copy, so later
                // merges for this login also change that dictionary; a group-only login starts
                // with an empty role set.
                if (blnDirect)
                {
                    Users.Add(userName.ToLower(), al);
                }
                else
                {
                    Users.Add(userName.ToLower(), new Dictionary<string, SPRoleType>());
                }
                // A second key made by GetUserMark holds the user object, which AddPermissions
                // reads back with the same call for its item-level checks. SortedList.Add throws
                // on an existing key, so this relies on the login not having been added before.
                Users.Add(GetUserMark(userName.ToLower()), usr);
                // 2nd add in case we're removing Admin for last site collection
                if (trv.sGOperationCode == "DELETEUSER" && pmData != null && pmData.blnReplicate && pmData.usersto.Count > 0 && SPAccess.isLastAdmin(usr))
                {
                    // This entry is only made when a delete that replicates to at least one target
                    // user removes a user that SPAccess.isLastAdmin reports as last admin.
                    Users.Add(GetUserMark("LASTADMIN_" + userName), usr);
                }
            }
        }

        /// <summary>
        /// Adds permissions to the report/action lists and file.
        /// </summary>
        /// <typeparam name="T">Type of permission collection</typeparam>
        /// <param name="workRow">Data Row (from report Data Set)</param>
        /// <param name="key">Session Object key</param>
        /// <param name="list">HashTable with Permissions. MUST contain key '/'.Substring(Session object key)</param>
        public bool AddPermissions<T>(DataRow workRow, string key, SortedList list)
        {
            // retVal reports whether any permission column was set for this entry.
            bool retVal = false;
            // The branch is picked by T: for SPRoleType, default(T) is the boxed enum zero and
            // passes the test, while for string default(T) is null and fails, which sends it to
            // the List<T> branch.
            if (default(T) is SPRoleType)
            {
                var custP = new List<string>();

                // Entries built by ProcessUserPerm map a permission-level name to its role type; a
                // missing key or another value type gives null and skips the loop.
                var col = list[key] as Dictionary<string, SPRoleType>;
                if (col != null)
                {
                    foreach (var item in col.Keys)
                    {
                        var PermName = col[item].ToString().ToUpper();
                        // With a limitPermission filter, only role names contained in it set a "+"
                        // column; e.g. a limit of "READER,CONTRIBUTOR" marks READER but not
                        // ADMINISTRATOR.
                        if (string.IsNullOrEmpty(trv.limitPermission) || trv.limitPermission.ToUpper().Contains(PermName))
                        {
                            retVal = true;
                            Traverse.SetData(workRow, PermName, "+");
                        }

                        // Levels with role type None are custom levels: their names are gathered
                        // for the OTHER column, and with a filter set they count as a match only
                        // if lstlimitPermission holds the upper-cased name.
                        if (col[item] == SPRoleType.None)
                        {
                            custP.Add(item);
                            if (string.IsNullOrEmpty(trv.limitPermission) || (trv.lstlimitPermission != null && trv.lstlimitPermission.Contains(item.ToUpper())))
                                retVal = true;
                        }
                        // CalculateCPRights runs for every permission name, whether or not it
                        // passed the filter.
                        CalculateCPRights(item);
                    }
                }

                // Custom names are written only if something matched, e.g. custom levels "Approve"
                // and "Review" give OTHER = "Approve,Review".
                if (custP.Count() > 0 & retVal)
                {
                    var sPermissionNames = string.Join(",", custP.ToArray());
                    Traverse.SetData(workRow, "OTHER", sPermissionNames);
                }

                // With a filter set and no match, the WEBPART column is blanked.
                if (!string.IsNullOrEmpty(trv.limitPermission) && !retVal)
                {
                    Traverse.SetData(workRow, SPLevel.WEBPART.ToString(), "");
                }
            }
            else
            {
                // This branch expects a List<T> such as ProcessWAPPermissions returns; every item
                // sets a column and makes the result true.
                var prmV = list[key] as List<T>;
                if (prmV != null)
                {
                    foreach (var item in prmV)
                    {
                        // Text before the first underscore names the column and the rest becomes
                        // its value: "CUSTOM_Deny Write" sets CUSTOM to "Deny Write", while
                        // "FullRead" sets FULLREAD to "+".
                        int ix = item.ToString().IndexOf("_");
                        if (ix < 0)
                        {
                            Traverse.SetData(workRow, item.ToString().ToUpper(), "+");
                        }
                        else
                        {
                            Traverse.SetData(workRow, item.ToString().ToUpper().Substring(0, ix), item.ToString().Substring(ix + 1));
                        }
                        retVal = true;
                    }
                }
            }
            // Item counts are only gathered at ITEM level, for a row with a non-empty img column,
            // when an object is held and the report is not the comprehensive rights report.
            if ((trv.currLevel == SPLevel.ITEM) && (workRow["img"].ToString() != "") && (trv.currenObjectHolder != null) && !trv.isComprehensiveRightsReport)
            {
                var currentList = trv.currenObjectHolder as IxcCPList;
                // This is the user object stored by ProcessUserPerm under the GetUserMark key; for
                // entries without that key it is null and no counting is done.
                var user = list[GetUserMark(key)] as IxcCPUser;
                // Rows whose LEVEL is already ITEM skip the list scan and only get UniqueItems
                // written.
                if (workRow["LEVEL"].ToString() != "ITEM")
                {
                    bool listAccessible = false;
                    if (user != null)
                    {
                        // The counters are reset before the scan so AccessItems and UniqueItems
                        // reflect this list and user only.
                        trv.AccessibleItems = 0;
                        trv.UniqueItems = 0;
                        try
                        {
                            // ViewListItems on the list decides listAccessible, which is handed on
                            // to item processing; if the check throws, it stays false.
                            listAccessible = currentList.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems);
                        }
                        catch (Exception exc)
                        {
                            // The flag lets only the first failure write a trace; it stays set
                            // until cleared, as AddUsers2WAP does before each of its
                            // AddPermissions calls.
                            if (!this.noHotFixForClaimsMessage)
                            {
                                this.noHotFixForClaimsMessage = true;
                                string tracingMessage = string.Format("Could not determine permissions for user '{0}'.  {1} : {2}",
                                    user.Login,
                                    (VersionCompatible.IsClaimsEnabled((currentList.GetParentWeb()).ParentSite) ? "This is likely due to the Web Application being Claims enabled.  There is a hotfix from Microsoft that can be installed.  Please refer to KBase article for KB2028568." : String.Empty),
                                    exc.ToString());
                                LoggingUtil.WriteTrace(TraceLevel.Info, tracingMessage, Traverse.TraverseTimingSwitch);
                            }
                        }

                        // Above SPV12, unique-only reports not running against SharePoint Online
                        // fetch only items with unique permissions in batches; otherwise
                        // GetFolderItems walks from the root folder with ProcessListItems as its
                        // callback.
                        if ((VersionCompatible.VersionNumber > SPVersion.SPV12) && trv.isUniqueOnly && !SPAccessC.isOnline) // This will not work in SharePoint Online
                        {
                            // additions carries the user and the list-level access result as the
                            // extra values ProcessListItem receives.
                            List<object> additions = new List<object> { user, listAccessible };
                            this.GetItemsScalable(currentList, user, additions);
                        }
                        else
                        {
                            currentList.GetFolderItems(currentList.RootFolder, (t) => { this.ProcessListItems(t, user, listAccessible); });
                        }
                    }
                    // AccessItems is written from the counter even when no user was found, in
                    // which case the counter was not reset here.
                    workRow["AccessItems"] = trv.AccessibleItems.ToString();
                }

                workRow["UniqueItems"] = trv.UniqueItems.ToString();
                // In a USERRIGHTS report limited to unique permissions, a list that inherits
                // permissions and has no uniquely secured items is dropped: WEBPART is blanked and
                // false is returned.
                if ((trv.sGOperationCode == "USERRIGHTS") && trv.isUniqueOnly && (!currentList.HasUniqueRoleAssignments && trv.UniqueItems == 0) && !trv.isComprehensiveRightsReport)
                {
                    if (trv.currLevel != SPLevel.USER || trv.sListGuid != "@@@@")
                    {
                        Traverse.SetData(workRow, SPLevel.WEBPART.ToString(), "");
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets the items scalable.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="spuser">The spuser.</param>
        /// <param name="additions">The additions.</param>
        public void GetItemsScalable(IxcCPList list, IxcCPUser spuser, List<object> additions)
        {
            // IDs of items with unique permissions are fetched once and then consumed in pages of
            // 100.
            List<int> qIDs = list.GetUniqueItemIds();
            int IterCnt = 0;
            // The pass count is count/100 plus one, e.g. 250 IDs give 3 passes and 200 IDs also
            // give 3, the last taking whatever remains.
            IterCnt = (qIDs.Count / 100) + 1;

            List<int> nextQ = null;
            if (IterCnt > 0)
            {
                for (int icnt = 0; icnt < IterCnt; icnt++)
                {
                    // The first pass reads from the full ID list; each call returns the IDs not
                    // yet read through nextQ, which feeds the next pass.
                    foreach (IxcCPListItem oItem in ListItemsCommon.GetIListItemsColl(nextQ == null ? qIDs : nextQ, list, string.Empty, 100, null, out nextQ))
                        this.ProcessListItem(oItem, spuser, trv, additions);
                }
            }
        }

        /// <summary>
        /// Adds the cached users to totals.
        /// </summary>
        /// <param name="dictAllowedUsers">The dict allowed users.</param>
        public void AddCachedUsersToTotals(Dictionary<string, UserName> dictAllowedUsers)
        {
            // These live outside the loop, so foundusers accumulates over all selected objects
            // through the ref argument, and cntrField keeps its previous value for a type not
            // matched below.
            string siteId = "", webId = "", cntrField = "", wapId = "", foundusers = "";
            // Any exception ends the loop and is discarded, so users already gathered for earlier
            // selections stay in dictAllowedUsers.
            try
            {
                foreach (var item in trv.selection)
                {
                    // Only selections from the farm this code runs in are counted.
                    if (item.FARMGUID != SPAccessC.GetFarmId())
                    {
                        continue;
                    }

                    // An empty site or web application GUID is passed as null rather than as a
                    // zero GUID string.
                    siteId = item.SITEGUID == Guid.Empty ? null : item.SITEGUID.ToString();
                    webId = item.guid.ToString();
                    wapId = item.WAPGUID == Guid.Empty ? null : item.WAPGUID.ToString();
                    // The selection type picks the hierarchy column GetTotalPermittedUsers filters
                    // on; for a WAP the item's own GUID also serves as the web application id.
                    if (item.type == "FARM")
                    {
                        cntrField = "xcTopHierarchy.FARMGUID";
                    }
                    else
                    {
                        if (item.type == "WAP")
                        {
                            cntrField = "xcTopHierarchy.WAPGUID";
                            wapId = webId;
                        }
                        else
                            if (item.type == "SITE")
                            {
                                cntrField = "xcTopHierarchy.SITEGUID";
                            }
                            else
                                if (item.type == "WEB")
                                {
                                    cntrField = "xcTopHierarchy.WEBGUID";
                                }
                    }
                    InactiveUsersOperation.GetTotalPermittedUsers(cntrField, webId, siteId, ref foundusers, wapId, dictAllowedUsers);
                }
            }
            catch { }
        }

        /// <summary>
        /// Add User permissions details for a Web_Application or a Zone
        /// </summary>
        /// <param name="spWAP">Web_Application object</param>
        /// <param name="workRow">Report Row</param>
        /// <param name="sGivenUsers">Report Rows for Each User with same Permission. More than One Work Row is Allocated to one Web_Application</param>
        public void AddUsers2WAP(SPWebApplication spWAP, ref DataRow workRow, List<string> sGivenUsers)
        {
            // The Central Administration URL is only looked up for farm administrators; others get
            // an empty CENTRALURL column.
            string centralAdminURL = trv.oUser.isUserFarmAdministrator
                 ? SPAccess.getCentralAdminURL(trv.CPZone) : string.Empty;

            // Nothing is reported through the client object model, nor in discovery for a web
            // application with no site collections or one that SkipAddUsers2Wap excludes; the cast
            // requires a DiscoveryOperation in discovery mode.
            if (SPAccessC.isClientOM || (trv.isDiscovery && (spWAP.Sites.Count == 0 || ((DiscoveryOperation)this).SkipAddUsers2Wap(spWAP)))) // If it's discovery, it doesn't really do users
                return;
            // allGroupProcessed maps a policy user to its AD group name and is shared by all
            // zones, unlike list and groupNames, which are rebuilt for each zone.
            var allGroupProcessed = new Dictionary<string, string>();
            var list = new SortedList();
            var allZone = "(AllZones)";
            var sys = "(SystemAccount)";
            int usersCnt = 0;
            // Outside discovery, the FULLREAD column serves as the sign that web application
            // rights were chosen as report columns.
            if (!trv.isDiscovery)
            {
                if (!workRow.Table.Columns.Contains(SPPolicyRoleType.FullRead.ToString().ToUpper()))
                {
                    return; // Dont report for WAPRIGHTS when Rights are not Selected as Column fields
                }
            }

            DataRow tempRow = null;
            // In discovery the caller's row is set aside and a WAPRIGHTS row is used instead; the
            // caller's row goes back into the ref parameter at the end.
            if (trv.isDiscovery)
            {
                tempRow = workRow;
                workRow = trv.GetWorkRow("WAPRIGHTS", workRow);
            }

            var policyCollectionByZone = this.GetPoliciesByZone(spWAP);

            #region foreach loop for policyCollectionByZone.Keys (the zones)
            foreach (var policyCollectionByZoneKey in policyCollectionByZone.Keys)
            {
                var sppc = policyCollectionByZone[policyCollectionByZoneKey];
                list = new SortedList();
                var groupNames = new Dictionary<string, string>();

                // The application pool account is reported once, under the all-zones policies,
                // with the "(SystemAccount)" marker as its only permission; deletes of web
                // application users leave it out.
                if (trv.sGOperationCode != "DELETEWAPUSERS" && (policyCollectionByZoneKey == allZone)) // Anonymous account policy should be at zone level?
                {
                    // build the application pool user policy
                    var wapUsr = new List<string>();
                    wapUsr.Add(sys);
                    var apUser = CoreSPCompatible.DeClaimName(spWAP.ApplicationPool.Username);
                    this.ProcessWAPPerm(apUser, wapUsr, list);
                }

                // A deny policy for anonymous users gets its own row, added straight to the table
                // before the zone's policy users.
                if ((sppc.AnonymousPolicy == SPAnonymousPolicy.DenyAll) || (sppc.AnonymousPolicy == SPAnonymousPolicy.DenyWrite))
                {
                    workRow = trv.RenewRowSimple(workRow, SPLevel.SITE);
                    Traverse.SetData(workRow, SPLevel.WEBPART.ToString(), xcAdminResources.Anonymous_User);
                    if (sppc.AnonymousPolicy == SPAnonymousPolicy.DenyAll)
                    {
                        Traverse.SetData(workRow, "DENYALL", "+");
                    }

                    if (sppc.AnonymousPolicy == SPAnonymousPolicy.DenyWrite)
                    {
                        Traverse.SetData(workRow, "DENYWRITE", "+");
                    }

                    Traverse.SetData(workRow, "GROUP", "");
                    Traverse.SetData(workRow, "ZONE", policyCollectionByZoneKey);
                    // The role columns are cleared so the anonymous row shows only its deny flag.
                    Traverse.SetData(workRow, "ADMINISTRATOR", null);
                    Traverse.SetData(workRow, "AUDITOR", null);
                    Traverse.SetData(workRow, "SYSTEM", null);
                    Traverse.SetData(workRow, "FULLCONTROL", null);
                    Traverse.SetData(workRow, "FULLREAD", null);
                    Traverse.SetData(workRow, "CENTRALURL", centralAdminURL);
                    workRow.Table.Rows.Add(workRow);
                    // A fresh row is taken after the anonymous row is stored, so later writes do
                    // not alter it.
                    workRow = trv.RenewRowSimple(workRow, SPLevel.SITE);
                }

                foreach (SPPolicy oSPPolicy in sppc)
                {
                    // Policy names are de-claimed and lower-cased so list, groupNames and
                    // allGroupProcessed share one key per account.
                    var currPolUser = CoreSPCompatible.DeClaimName(oSPPolicy.UserName).ToLower();
                    string adGroup = string.Empty;
                    if (VersionCompatible.IsUserNameADGroup(spWAP, oSPPolicy.UserName, out adGroup))
                    {
                        // use the AD distinguished name since System.Directory validation might not have included us in the hash at start up
                        // and the WAP policy can only hold group names, no individual user names, of know DN immediately
                        if (!allGroupProcessed.ContainsKey(currPolUser))
                        {
                            allGroupProcessed.Add(currPolUser, adGroup);
                        }
                    }

                    // A user named in several policies of one zone ends with the union of their
                    // permission names, since ProcessWAPPerm merges them.
                    this.ProcessWAPPerm(currPolUser, ProcessWAPPermissions(oSPPolicy), list);
                    // The display name from the first policy for a user is kept for the USERNAME
                    // column.
                    if (!groupNames.ContainsKey(currPolUser))
                    {
                        groupNames.Add(currPolUser, oSPPolicy.DisplayName);
                    }
                }

                // Each collected policy user becomes one or more rows; with sGivenUsers null, all
                // are reported with one empty detail each.
                foreach (string UserVal in list.Keys)
                {
                    string key = CoreSPCompatible.DeClaimName(UserVal);
                    var isPermittedAccess = true;
                    var IsGroup = "N";
                    var UserDetails = new List<string>();
                    if (sGivenUsers != null)
                    {
                        isPermittedAccess = false;
                        foreach (var givenuser in sGivenUsers)
                        {
                            // A given user is tested while no match exists yet or the last match
                            // came through a group, so a later direct "U" match can replace a
                            // group match.
                            if (!isPermittedAccess || IsGroup == "G")
                            {
                                IsGroup = isItMe(key, givenuser, trv.hshUserGroups[givenuser.ToLower()]);
                                // A direct "U" match always counts; a group match counts only if
                                // the given user has no policy entry of its own in this zone and
                                // the operation is not DELETEWAPUSERS.
                                isPermittedAccess = IsGroup == "U" || (IsGroup == "G" && !IsGivenUserExistsInUsersList(givenuser, list) && trv.sGOperationCode != "DELETEWAPUSERS");
                                // Each match adds one detail; a given user containing '*' is
                                // written as the policy user name instead.
                                if (isPermittedAccess)
                                {
                                    // indicate username is *, therefore, defer to UserName
                                    UserDetails.Add(givenuser.Contains('*') ? UserVal : givenuser);
                                }
                            }
                        }
                    }
                    else
                    {
                        UserDetails.Add("");
                    }

                    if (isPermittedAccess)
                    {
                        // usersCnt counts permitted entries over all zones; the first writes into
                        // the incoming row, while each later entry and each further detail takes a
                        // renewed row.
                        usersCnt++;
                        var level = SPLevel.SITE;
                        var nextLevel = SPLevel.WEBPART;
                        if (usersCnt > 1)
                        {
                            workRow = trv.RenewRowSimple(workRow, level);
                        }

                        bool userCount = false;
                        foreach (string detail in UserDetails)
                        {
                            if (userCount)
                            {
                                workRow = trv.RenewRowSimple(workRow, level); // Fill Users
                            }
                            else
                            {
                                userCount = true;
                            }

                            string result = null;
                            string groupName = null;
                            // A policy user recorded as an AD group is shown by its group name,
                            // otherwise by the policy user name.
                            if (allGroupProcessed.ContainsKey(UserVal))
                            {
                                groupName = allGroupProcessed[UserVal];
                            }
                            groupName = string.IsNullOrEmpty(groupName) ? UserVal : groupName;

                            // A group match is written as "detail (group)", e.g. given user
                            // "user1" matched through "group1" shows "user1 (group1)"; direct and
                            // unfiltered entries show just the name.
                            if (detail == string.Empty || IsGroup != "G")
                            {
                                result = groupName; // if the user entry is not a group, just write the username as group
                            }
                            else
                            {
                                result = (detail + " (" + groupName + ")");
                            }
                            Traverse.SetData(workRow, SPLevel.WEBPART.ToString(), result);

                            Traverse.SetData(workRow, "USERNAME", groupNames.ContainsKey(UserVal) ? groupNames[UserVal] : "");
                            var permCol = list[UserVal] as List<string>;
                            // The "(SystemAccount)" marker moves into ZONE and is replaced in
                            // place by "Administrator", so AddPermissions marks ADMINISTRATOR;
                            // later details of the same entry no longer see the marker and get the
                            // zone name.
                            if (permCol != null && permCol.Count >= 1 && permCol[0] == sys)
                            { // the list
                                workRow["ZONE"] = sys;
                                permCol[0] = SPRoleType.Administrator.ToString();
                            }
                            else
                            {
                                workRow["ZONE"] = policyCollectionByZoneKey;
                            }
                            Traverse.SetData(workRow, "CENTRALURL", centralAdminURL);

                            // Clearing the flag lets AddPermissions trace a failed permission
                            // check again for this row.
                            this.noHotFixForClaimsMessage = false;
                            this.AddPermissions<string>(workRow, UserVal, list);
                            // For a directly matched given user, every policy entry that isItMe
                            // reports as one of that user's groups gets an extra WEBPART-level row
                            // with the group's own permissions; actions skip this.
                            if (sGivenUsers != null && IsGroup != "G" && !trv.isAction)
                            { // actions are just actual WAPS not the permcol...// Group Details for user
                                foreach (string groupKey in list.Keys)
                                {
                                    if (trv.hshUserGroups.ContainsKey(UserVal.ToLower()) && isItMe(CoreSPCompatible.DeClaimName(groupKey), UserVal, trv.hshUserGroups[UserVal.ToLower()]) == "G")
                                    {
                                        workRow = trv.RenewRowSimple(workRow, nextLevel);
                                        workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = groupKey;
                                        workRow["ZONE"] = policyCollectionByZoneKey;
                                        Traverse.SetData(workRow, "CENTRALURL", centralAdminURL);
                                        this.AddPermissions<string>(workRow, groupKey, list);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When no policy user was reported, the current row gets the no-policy text; renewRow
            // false keeps it from being renewed first.
            if (!trv.isDiscovery && usersCnt == 0)
            {
                var renewRow = false;
                this.CreatePseudoWapPolicyRow(ref workRow, ref renewRow);
            }

            if (trv.isDiscovery)
            {
                // The discovery row is stored only if still detached and accepted by
                // isRowValuable, then the caller's row is restored.
                if (workRow.RowState == DataRowState.Detached && trv.isRowValuable(workRow))
                {
                    workRow.Table.Rows.Add(workRow);
                }
                workRow = tempRow;
            }
            #endregion
        }

        /// <summary>
        /// Gets the policies by zone.
        /// </summary>
        /// <param name="spWAP">The sp wap.</param>
        /// <returns>Dictionary.</returns>
        Dictionary<string, SPPolicyCollection> GetPoliciesByZone(SPWebApplication spWAP)
        {
            // Six collections: the policies for all zones under "(AllZones)", then one per URL
            // zone keyed by the zone name, which AddUsers2WAP writes into the ZONE column.
            var allZone = "(AllZones)";
            // policyCollections represents all the possible ways that the web application can be accessed
            return new Dictionary<string, SPPolicyCollection>()
                {{allZone, spWAP.Policies},
                 {SPUrlZone.Default.ToString(), spWAP.ZonePolicies(SPUrlZone.Default)},
                 {SPUrlZone.Intranet.ToString(), spWAP.ZonePolicies(SPUrlZone.Intranet)},
                 {SPUrlZone.Internet.ToString(), spWAP.ZonePolicies(SPUrlZone.Internet)},
                 {SPUrlZone.Extranet.ToString(), spWAP.ZonePolicies(SPUrlZone.Extranet)},
                 {SPUrlZone.Custom.ToString(), spWAP.ZonePolicies(SPUrlZone.Custom)}};
        }

        /// <summary>
        /// Creates the pseudo wap policy row.
        /// </summary>
        /// <param name="workRow">The work row.</param>
        /// <param name="renewRow">if set to <c>true</c> [renew row].</param>
        void CreatePseudoWapPolicyRow(ref DataRow workRow, ref bool renewRow)
        {
            var level = SPLevel.SITE;

            // The first call writes into the given row and sets renewRow, so a later call with the
            // same flag takes a new row instead of overwriting.
            if (renewRow == true)
            {
                workRow = trv.RenewRowSimple(workRow, level);
            }
            else
            {
                renewRow = true;
            }
            Traverse.SetData(workRow, SPLevel.WEBPART.ToString(), xcAdminResources.NoPolicyFound);
        }

        /// <summary>
        /// Processes the WAP perm.
        /// </summary>
        /// <param name="usr">The usr.</param>
        /// <param name="al">Al.</param>
        /// <param name="Users">The users.</param>
        public void ProcessWAPPerm(string usr, List<string> al, SortedList Users)
        {
            // Keys are used as given: AddUsers2WAP passes lower-cased policy names, but the
            // application pool name only de-claimed.
            if (Users.Contains(usr))
            {
                // already there, probably through direct users. but groups can be different
                var perms = Users[usr] as List<string>;
                // The stored entry must be a List<string>; names are appended without duplicates,
                // so {FullRead} merged with {FullRead, FullControl} gives {FullRead, FullControl}.
                foreach (string spr in al)
                {
                    if (!perms.Contains(spr))
                    {
                        perms.Add(spr);
                    }
                }
            }
            else
            {
                // A new user stores the al list itself, so later merges add to that same list
                // object.
                Users.Add(usr, al);
            }
        }

        /// <summary>
        /// Processes the WAP permissions.
        /// </summary>
        /// <param name="sppol">The sppol.</param>
        /// <returns>List of strings.</returns>
        public List<string> ProcessWAPPermissions(SPPolicy sppol)
        {
            // Built-in policy role types are listed by enum name; bindings of type None are custom
            // roles and are collected by name.
            var sprStr = new List<String>();
            var isAdmin = false;
            var isAuditor = false;
            var foundCustom = false;
            var customStr = new List<string>();
            foreach (SPPolicyRole spr in sppol.PolicyRoleBindings)
            {
                if (spr.Type != SPPolicyRoleType.None)
                {
                    sprStr.Add(spr.Type.ToString());
                }
                else
                {
                    foundCustom = true;
                    customStr.Add(spr.Name);
                }
                // The site admin and site auditor flags are gathered over all bindings and each
                // reported once.
                isAdmin = isAdmin || spr.IsSiteAdmin;
                isAuditor = isAuditor || spr.IsSiteAuditor;
            }
            // Result order is typed names in binding order, then AUDITOR, ADMINISTRATOR, one
            // CUSTOM_ entry and SYSTEM; e.g. FullRead plus custom roles "A" and "B" give
            // ["FullRead", "CUSTOM_A,B"], which AddPermissions writes as FULLREAD "+" and CUSTOM
            // "A,B".
            if (isAuditor)
            {
                sprStr.Add("AUDITOR");
            }
            if (isAdmin)
            {
                sprStr.Add("ADMINISTRATOR");
            }
            if (foundCustom)
            {
                sprStr.Add("CUSTOM_" + string.Join(",", customStr.ToArray()));
            }
            if (sppol.IsSystemUser)
            {
                sprStr.Add("SYSTEM");
            }
            return sprStr;
        }

        /// <summary>
        /// Manages the users.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>List of strings.</returns>
        public List<string> ManageUsers(IxcSecurableObject host)
        {
            // host may be a web or another securable object; web-only steps check isWeb.
            var hostWeb = host as IxcCPWeb;
            var pmData = trv.ActionData as UsrMgrData;
            var isWeb = hostWeb != null;
            foreach (var item in pmData.usersfrom)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Operation:{0} , Manage Users. List includes user={1}", trv.sGOperationCode, item), Traverse.TraverseDetailsSwitch);
            }

            // For a copy with delete-before-duplicate, the target users are removed from the web
            // before any user is processed.
            if (isWeb && trv.sGOperationCode == "COPYUSER" && pmData.bDeleteBeforeDup)
            {
                this.DeleteTargetUsers(host, pmData);
            }

            var uChanged = false;
            var process = string.Empty;
            // sRep means replication to at least one target user; doReplicate also requires an add
            // operation, whose codes start with ADDUSER.
            var sRep = (pmData != null && pmData.blnReplicate && pmData.usersto.Count > 0);
            var adding = trv.sGOperationCode.StartsWith("ADDUSER");
            var doReplicate = (pmData != null && pmData.blnReplicate) && adding;

            var usersForProfileDeletion = new List<string>();
            // Profile deletion only applies on a site collection's root web; the returned list is
            // the usersfrom list itself, and it stays empty with a task detail when the current
            // user is not a site collection administrator.
            if (isWeb && trv.sGOperationCode == "DELETEUSER" && pmData != null && pmData.blnDeleteProfile && hostWeb.IsRootWeb)
            {
                if (trv.isUserSCAdmin)
                    usersForProfileDeletion = pmData.usersfrom;
                else
                {
                    var statmsg = hostWeb.Url + ": Can not delete user Entries from Site Collection.  Reason: Not a Site Collection Administrator";
                    TaskWriter.WriteTaskDetail(trv.taskID, trv, hostWeb, statmsg, true);

                    LoggingUtil.WriteTrace(TraceLevel.Info, statmsg + " User: " + trv.sCurrentUser, Traverse.TraverseTimingSwitch);
                }
            }

            // Add/Remove all Groups in a single task
            if (isWeb && trv.sGOperationCode == "DELETEGROUPS")
            {
                // Group deletion on a web is done in one call and returns an empty list, skipping
                // all per-user processing.
                DeleteGroupsOperation.DeleteSPGroups(hostWeb, trv);
                return new List<string>();
            }
            try
            {
                IxcCPUser user = null;
                // iterScope lets the "Security is inherited" detail be written at most once, for
                // an object inheriting permissions, unless the SKIPNOTDONEMSG setting is "TRUE".
                var iterScope = !host.HasUniqueRoleAssignments && !(CoreCommon.getAppSettings("SKIPNOTDONEMSG").ToUpper() == "TRUE");

                foreach (String userFrom in pmData.usersfrom)
                {
                    var displayLogin = SPAccessC.GetUserDisplayLogin(hostWeb, userFrom);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Operation:{0} , Manage Users. Processing user={1}", trv.sGOperationCode, userFrom), Traverse.TraverseDetailsSwitch);

                    var foundUser = false;
                    var sucess = false;
                    var checkScope = false;
                    var nalerts = 0;

                    // When profiles are also being deleted, alerts are only reported as going with
                    // the profile; otherwise any deleted alert marks the web as changed.
                    if (isWeb && pmData.blnDeleteAlerts)
                    {
                        process = "DeleteAlerts";
                        if (!pmData.blnDeleteProfile)
                        {
                            nalerts = DeleteUsersOperation.DeleteAlerts(userFrom, hostWeb, trv);
                            if (nalerts > 0)
                            {
                                uChanged = true;
                            }
                        }
                        else
                        {
                            var alertMessage = hostWeb.Title + ": Any alerts will be deleted for user " + displayLogin + " at the time that the User entry is removed from the Site Collection.";
                            TaskWriter.WriteTaskDetail(trv.taskID, trv, hostWeb, alertMessage);

                            LoggingUtil.WriteTrace(TraceLevel.Info, alertMessage, Traverse.TraverseTimingSwitch);
                        }
                    }
                    // direct perms on the security object itself
                    if (host.HasUniqueRoleAssignments && isWeb)
                    {
                        // Group handling needs a web with its own role assignments; adds need
                        // groups from the action data, while other operations also proceed for
                        // COPYUSER or a full-scope run.
                        checkScope = false;

                        var groups = pmData.GetGroups(hostWeb.ID, hostWeb.Site.ID, hostWeb.IsRootWeb);
                        if (adding)
                        {
                            checkScope = groups != null && groups.Count > 0;
                        }
                        else
                        {
                            checkScope = (trv.sGOperationCode == "COPYUSER" || pmData.blnFullScope || (groups != null && groups.Count > 0));
                        }

                        if (checkScope)
                        {
                            var siteGroups = hostWeb.GetGroups();
                            // With children included on a root web, the site collection groups are
                            // used instead of the web's groups.
                            if (hostWeb.IsRootWeb && trv.blnIncludeChildren)
                            {
                                siteGroups = hostWeb.SiteGroups;
                            }
                            var allgroups = siteGroups.ToList();

                            process = "ProcessGroupUserAddsAndRemoves";
                            // ProcessGroupUserAddsAndRemoves can set user and sucess through their
                            // ref arguments, which drive the direct-permission steps below.
                            this.ProcessGroupUserAddsAndRemoves(
                                pmData,
                                hostWeb,
                                sRep,
                                adding,
                                ref user,
                                userFrom,
                                ref sucess,
                                groups,
                                    allgroups);
                        }
                    }

                    // The message is skipped when alerts were deleted for this user, and iterScope
                    // is cleared after the first user either way.
                    if (iterScope == true && nalerts == 0)
                    {
                        TaskWriter.WriteTaskDetail(trv.taskID, trv, host, "Security is inherited - no processing is done");
                    }
                    iterScope = false;

                    // Only need to enumerate role assignments if this is a delete operation, or a copy operation.  Don't need to do this for add of the user.
                    if (adding == false)
                    {
                        // For copy or delete, role assignments are scanned for the user: domain
                        // group members are compared by Name, others by de-claimed login, and the
                        // last match is kept in user.
                        process = "Enumerate RoleAssignments";
                        foreach (IxcRoleAssignment userRoleDef in host.RoleAssignments)
                        {
                            var userLogin = string.Empty;
                            if (userRoleDef.Member is IxcCPUser)
                            {
                                userLogin = CoreSPCompatible.DeClaimName(hostWeb, (IxcCPUser)userRoleDef.Member);
                                if (((IxcCPUser)userRoleDef.Member).IsDomainGroup)
                                    userLogin = ((IxcCPUser)userRoleDef.Member).Name;
                            }

                            if (userRoleDef.Member is IxcCPUser && VersionCompatible.AreUsersEqual(userLogin, userFrom))
                            {
                                foundUser = true;
                                user = (IxcCPUser)userRoleDef.Member;
                            }
                        }
                    }

                    // An add with bRemoveDirectPerms removes direct permissions of userFrom on the
                    // host.
                    if (adding == true && pmData.bRemoveDirectPerms)
                    {
                        process = "RemoveDirectPerms4GroupAdd";
                        this.RemoveDirectPerms4GroupAdd(host, pmData, userFrom);
                    }

                    // May need to assign the perms
                    if ((user != null && adding == false) ||
                        (adding == true && checkScope == false && doReplicate == true && !string.IsNullOrEmpty(pmData.sPermission)))
                    {
                        // For an add without group scope that replicates a named permission,
                        // AddPermissions runs with a null user and the loop stops after the first
                        // user, so it runs once per host.
                        if (adding == true)
                        {
                            foundUser = true; // force replication on Add user since no added perm user to ignore
                            user = null;
                        }
                        process = "AddPermissions";
                        this.AddPermissions(host, user);
                        if (adding == true)
                        {
                            break;
                        }
                    }

                    // if a group is replicated on a SI object and added to the SMC and it's not already a direct on a SC object, user will be added direct)
                    if (foundUser || sucess)
                    {
                        // Direct permissions are removed only on uniquely secured objects or on a
                        // web for DELETEUSER, never for COPYUSER or when GetRoles finds no roles;
                        // uChanged is set whenever this branch is entered.
                        if (host.HasUniqueRoleAssignments || (isWeb && (trv.sGOperationCode == "DELETEUSER")))
                        { // need to process for site items under site collection
                            if (!adding)
                            {
                                if (foundUser || (trv.sGOperationCode == "DELETEUSER" && user != null))
                                {
                                    if (trv.sGOperationCode != "COPYUSER" && GetRoles(host, user) != null)
                                    {
                                        process = "RemoveUserDirectPerms";
                                        this.RemoveUserDirectPerms(host, hostWeb, user);
                                    }
                                }
                            }
                            uChanged = true;
                        }
                    }
                }
                // The web is updated once, after all users, and only if something changed.
                if (isWeb && uChanged)
                {
                    process = "Update Web";
                    hostWeb.Update();
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining users; it is passed to ProcessActionException
                // with the web URL, and process names the step that was running.
                var objectName = "";
                if (hostWeb != null)
                {
                    objectName = hostWeb.Url;
                }
                var error = objectName + ": " + Common.GetExceptionString(e);
                ProtoActions.ProcessActionException(trv, error, objectName + " " + e, host);
                var msg = string.Format("In ManageUsers the Current Process is: {0}", process);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
            }
            return usersForProfileDeletion;
        }

    }
}
