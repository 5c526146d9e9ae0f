/*
 * Builds a report of users who hold permissions on the selected farm, web application, site or web
 * nodes but show no recorded activity in a date range. ProcessAuxilliary turns the request
 * arguments into the date range, a web id and an optional lowercase user filter, and
 * ProcessFarmOperation hands the traversal selection to GetInactiveUsers. For each node,
 * GetUsersLists calls PropertyUserTotals. That call fills the shared dictAllowedUsers field from
 * the permissions query plus Active Directory group expansion, and the htActiveUsers field from
 * activity queries against the SSP or web analytics database. Permitted users with no matching
 * active name become inactive report rows, and a user seen active on any node stays active. Counts
 * of active, inactive and permitted users are copied into every emitted row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;

using galsaRio.Reports;
using System.Linq;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Instances keep state between calls. The two dictionaries below are filled as side effects of
    /// PropertyUserTotals and then read by GetUsersLists, so those calls must run in that order on
    /// the same instance.
    /// </summary>
    public class InactiveUsersOperation : OperationBase
    {
        /// <summary>
        /// Permitted principals keyed by login name, lowercased for individual users and for group
        /// members, with values carrying name, display name and group flag. The instance
        /// GetTotalPermittedUsers overloads clear and refill it.
        /// </summary>
        Dictionary<string, UserName> dictAllowedUsers = new Dictionary<string, UserName>();
        /// <summary>
        /// Active user names as the activity queries return them, keyed with their original case,
        /// so names differing only in case are stored twice. GetTotalActiveUsers clears it first,
        /// GetTotalActiveFarmUsers only adds to it, and the farm branch of PropertyUserTotals
        /// replaces it with a union across web applications.
        /// </summary>
        Dictionary<string, bool> htActiveUsers = new Dictionary<string, bool>();
        /// <summary>
        /// Text total from the last permitted-users computation, handed back by PropertyUserTotals
        /// when PermittedUsersCalculated is set.
        /// </summary>
        public string TotalUsersSaved= "";
        /// <summary>
        /// One-shot switch: when true, PropertyUserTotals skips the permissions query, returns
        /// TotalUsersSaved and resets this to false. dictAllowedUsers is not reloaded on that call,
        /// so it still holds the users of the previous computation.
        /// </summary>
        public bool PermittedUsersCalculated = false;
       

        /// <summary>
        /// Constructor for the InactiveUsersOperation
        /// </summary>
        public InactiveUsersOperation()
            : base()
        {
            this.ProcessDatesParm = true;
            this.ProcessDatesParmRange = true;
        }


        /// <summary>
        /// The result comes from the whole selection in trv rather than from the passed guid. A
        /// fresh row is created from traverseTable as a template; GetInactiveUsers adds copies of
        /// it to that table, and the template itself is never added.
        /// </summary>
        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            DataRow newRow;
            newRow = traverseTable.NewRow();
            
            if (type == "WEB")
            {
                guid = trv.sWebGuid;
            }

            GetInactiveUsers(type, this.trv.selection, ref newRow, this.trv.lstAux, this.trv.asOfDate, this.trv.asOfDateEnd);
            // Checked after GetInactiveUsers, which stops adding rows at the same limit, so
            // reaching it here marks the table as truncated.
            if (traverseTable.Rows.Count >= ReportsCommon.ReportLimit(trv.blnRunFromWebService))
                ReportsCommon.SetTooManyRows(traverseTable, "SERVER");

            return false;
        }
        /// <summary>
        /// Expected layout: [0] start date, [1] end date, [2] web guid, [3] optional
        /// semicolon-separated user list. Index 2 is read without a length check, so the array
        /// needs at least three entries. Example: {"", "", g, "Alice;b*"} sets the 30-day default
        /// range, stores g and returns ["alice", "b*"]. A null return means no user filter.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            DateTime now = DateTime.Today;
            // Default window: midnight today back 30 days, used only for empty date slots;
            // non-empty slots leave the trv dates as they are.
            DateTime dayBefore = now.AddDays(-30d);
            List<string> sUserListAux = null;

            // The defaults apply only when both date slots are present; with a single entry
            // neither default is applied.
            if (sAuxilliary.Length > 1)
            {
                if (string.IsNullOrEmpty(sAuxilliary[0]))
                {
                    trv.asOfDate = dayBefore;
                }
                if (string.IsNullOrEmpty(sAuxilliary[1]))
                {
                    trv.asOfDateEnd = now;
                }
            }
            trv.sWebGuid = sAuxilliary[2];
            if (sAuxilliary.Length > 3 && (!string.IsNullOrEmpty(sAuxilliary[3])))
            {
                sUserListAux = new List<string>();
                // Lowercased to match the lowercase keys of dictAllowedUsers. A trailing ';'
                // yields an empty entry.
                sUserListAux.AddRange(sAuxilliary[3].ToLower().Split(new char[] { ';' }));
            }
            return sUserListAux;

        }
        /// <summary>
        /// Aggregates over every selected node of this farm into shared dictPermitted, lstActive
        /// and dictInactive, so a user seen on several nodes is counted once. In the GetUsersLists
        /// call, dictActiveT receives the permitted-user dictionary and dictPermittedT the active
        /// login names; the local names are the reverse of what they hold. Without a user filter
        /// each node goes through CreateActiveLists; with one, only permitted users matching a
        /// pattern are classified. Rows are then written into workRow.Table.
        /// </summary>
        public void GetInactiveUsers(string type, List<PTTreeNode> selection, ref DataRow workRow, List<string> lstUsers, DateTime StartDate, DateTime EndDate)
        {
            // allowed users
            Dictionary<string, UserName> dictPermitted = new Dictionary<string, UserName>();

            // list of all the users who have an activity
            List<string> lstActive = new List<string>();

            //dictionary (loginname,UserName class) of users who have not have an activity
            Dictionary<string, UserName> dictInactive = new Dictionary<string, UserName>();

            // Always 0 here. It is passed through GetUsersLists to PropertyUserTotals, which uses
            // it only in its error log.
            int GroupId = 0;

            foreach ( galsaRio.Logic.PTTreeNode node in selection)
            {
                // if node from other farms do not show the results
                if (node.FARMGUID != Belvovan.SPAccessCore.SPAccessC.GetFarmId())
                    continue;

                List<string> dictPermittedT = new List<string>();
                Dictionary<string, UserName> dictActiveT = new Dictionary<string, UserName>();
                //dictionary (loginname,UserName class) of users who have not have an activity
                Dictionary<string, UserName> dictInactiveT = new Dictionary<string, UserName>();

                // For SITE nodes a null value makes GetTotalActiveUsers return without loading
                // active users; for WEB nodes this value is what opens the site collection.
                string siteguid;
                if (node.SITEGUID != Guid.Empty)
                    siteguid = node.SITEGUID.ToString();
                else
                    siteguid = null;

                // Refreshes the shared fields for this node and copies them out. Both collections
                // are cleared inside, so each node starts fresh.
                GetUsersLists(node.type, node.guid.ToString(), siteguid, GroupId, ref dictActiveT, ref dictPermittedT, StartDate, EndDate);
                string key = "";
                if (lstUsers == null)
                {
                    // Unfiltered path: every permitted user of the node is classified, with the
                    // activity exclusion list applied.
                    CreateActiveLists(dictPermitted, lstActive, dictInactive, dictPermittedT, dictActiveT);
                }
                else
                {
                    string prefix = string.Empty;
                    string suffix = string.Empty;

                    int idx;
                    List<string> foundUsers = new List<string>();

                    // Each filter entry is handled on its own. A user matched by several entries
                    // is classified repeatedly, and the Contains checks below make the repeats
                    // harmless.
                    foreach (string user in lstUsers)
                    {
                        foundUsers.Clear();
                        // Only the first '*' splits the pattern. Example: "b*son" gives prefix "b"
                        // and suffix "son" and matches "bjohnson"; a lone "*" gives two empty
                        // parts and matches every permitted key. Matching runs against
                        // permitted-user keys, so names without permissions find nothing.
                        if ((idx = user.IndexOf('*')) != -1)
                        {
                            //If wildcard exists at start, dont set prefix
                            prefix = idx == 0 ? string.Empty : user.Substring(0, idx).ToLower();
                            // idx is always below user.Length here, so the first branch is always
                            // taken; a pattern ending in '*' gives an empty suffix, which every
                            // key ends with.
                            suffix = user.Length > idx ? user.Substring(idx + 1, user.Length - (idx + 1)).ToLower() : string.Empty;

                            foundUsers = dictActiveT.Keys.Where(userKey => userKey.StartsWith(prefix)
                                                                    && userKey.EndsWith(suffix)).ToList();
                        }
                        else
                        {
                            // Exact entries are compared against the lowercase keys; a name absent
                            // from the permitted users is ignored.
                            key = user.ToLower();
                            if (dictActiveT.Keys.Contains(key))
                            {
                                foundUsers.Add(key);
                            }
                        }

                        foreach (string userFound in foundUsers)
                        {
                            // The classification key is the DeClaimName form lowercased, while the
                            // lookup just below uses the matched key as stored. The two may differ
                            // when DeClaimName changes the text, and the unfiltered path keys by
                            // the lowercased raw name instead.
                            string userAlt = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(userFound);
                            key = userAlt.ToLower();
                            // The entry is read back by the matched permitted-user key.
                            UserName thisUser = dictActiveT[userFound];

                            // Inactive only if no active name equals the de-claimed user under
                            // AreUsersEqual and the key was not already recorded as active or
                            // inactive on an earlier node or pattern. The activity exclusion list
                            // used by CreateActiveLists is not consulted on this path.
                            if (!dictPermittedT.Any(u => Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AreUsersEqual(u, userAlt))
                                && !dictInactive.Keys.Contains(key) && !lstActive.Contains(key))
                            {
                                dictInactive.Add(key, thisUser);
                            }

                            // Active wins: once any node shows activity, a user marked inactive on
                            // an earlier node moves to lstActive and is dropped from dictInactive.
                            if (dictPermittedT.Any(u => Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AreUsersEqual(u, userAlt)) && !lstActive.Contains(key))
                            {
                                lstActive.Add(key);
                                if (dictInactive.Keys.Contains(key))
                                {
                                    dictInactive.Remove(key);
                                }
                            }
                            // The permitted count includes both active and inactive matches; empty
                            // keys are not counted.
                            if (!string.IsNullOrEmpty(key) && !dictPermitted.Keys.Contains(key))
                            {
                                dictPermitted.Add(key, thisUser);
                            }
                        }
                    }
                }
            }
            // Summary fields are set on the template row first, so each copied row below carries
            // the same totals.
            string auxilliary = "0";
            // totalUsers is the inactive count and goes to TInactive.
            int totalUsers = dictInactive.Count;
            int nActive = lstActive.Count;
            int TotalPermitted = dictPermitted.Count;
            workRow["TActive"] = nActive.ToString();
            workRow["TInactive"] = totalUsers.ToString();
            workRow["TPermitted"] = TotalPermitted.ToString();
            // Set to "0" because rows from this method list only inactive users, or no user at
            // all.
            workRow["ACTIVE"] = auxilliary;
            workRow["USERNAME"] = "";
            workRow["DiSPLAYNAME"] = "";

            workRow["FARMGUID"] = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
            workRow["FARMNAME"] = galsaRio.Logic.Common.getFarmObject().sName;
            // Row cap, the same one ProcessFarmOperation checks afterwards.
            int totalReport = ReportsCommon.ReportLimit(trv.blnRunFromWebService);

            // With at least one inactive user, one row is written per user with a non-empty Name;
            // otherwise a single blank-name row keeps the totals visible.
            if (dictInactive != null && dictInactive.Count != 0 )
            {

                foreach (string element in dictInactive.Keys)
                {
                    UserName thisUser = dictInactive[element];
                    //add users not having an activity to the report
                    if (!string.IsNullOrEmpty(thisUser.Name))
                    {
                        // Leaves the whole method at the cap, so the remaining inactive users are
                        // dropped and ProcessFarmOperation then flags the table.
                        if (workRow.Table.Rows.Count >= totalReport)
                        {
                            return;
                        }
                        DataRow dr = workRow.Table.NewRow();
                        // Copying ItemArray duplicates every column value of the template,
                        // including totals and farm fields, before the user columns are
                        // overwritten.
                        dr.ItemArray = workRow.ItemArray;
                        dr["USERNAME"] = thisUser.Name;
                        dr["DISPLAYNAME"] = thisUser.DisplayName;
                        workRow.Table.Rows.Add(dr);
                    }
                }
            }
            else
            {
                // The same cap applies to the single blank-name row.
                if (workRow.Table.Rows.Count >= totalReport)
                {
                    return;
                }
                DataRow dr = workRow.Table.NewRow();
                dr.ItemArray = workRow.ItemArray;
                workRow.Table.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Merges one node's results into the accumulators; lstActiveT holds the node's active
        /// login names and dictPermittedT its permitted users. Example: permitted "dom\a" and
        /// "dom\b" with active ["dom\a"] adds "dom\a" to lstActive, "dom\b" to dictInactive and
        /// both to dictPermitted. A user on the activity exclusion list is left out of all three.
        /// </summary>
        public void CreateActiveLists(Dictionary<string, UserName> dictPermitted, List<string> lstActive,
            Dictionary<string, UserName> dictInactive, List<string> lstActiveT, Dictionary<string, UserName> dictPermittedT)
        {
            // Fetched on every call, so once per selected node.
            List<string> excludedUsers = galsaRio.Logic.Common.GetExcludedUsers(UsersToExclude.Activity);
            foreach (string element in dictPermittedT.Keys)
            {
                UserName thisUser = dictPermittedT[element];
                string name = thisUser.Name;
                // The key is the stored Name lowercased, not the dictionary key; the exclusion
                // check uses its DeClaimName form.
                string key = thisUser.Name.ToLower();
                string declaimedKey = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(key);
                if (!excludedUsers.Contains(declaimedKey))
                {
                    string userAlt = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(name);
                    // Active names are matched through AreUsersEqual on the de-claimed name rather
                    // than by key lookup, so whatever rule AreUsersEqual applies decides the
                    // match.
                    if (!lstActiveT.Any(u => Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AreUsersEqual(u, userAlt))
                        && !dictInactive.Keys.Contains(key) && !lstActive.Contains(key))
                    {
                        dictInactive.Add(key, thisUser);
                    }

                    // An earlier inactive entry for the same key is removed, so one node with
                    // activity is enough to count the user active.
                    if (lstActiveT.Any(u => Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AreUsersEqual(u, userAlt)) && !lstActive.Contains(key))
                    {
                        lstActive.Add(key);
                        if (dictInactive.Keys.Contains(key))
                        {
                            dictInactive.Remove(key);
                        }
                    }
                    if (!dictPermitted.Keys.Contains(key))
                    {
                        dictPermitted.Add(key, thisUser);
                    }
                }
            }
        }
        /// <summary>
        /// PropertyUserTotals refreshes the instance fields dictAllowedUsers and htActiveUsers, and
        /// the ref outputs are then filled from those fields. The total strings it produces are
        /// discarded here. Both outputs are cleared first, so callers get only this node's data.
        /// </summary>
        public void GetUsersLists(string type, string guid, string siteguid, int GroupId, ref Dictionary<string, UserName> dictPermitted, ref List<string> lstActive, DateTime startDate, DateTime endDate)
        {

            //dictPermitted hold list of users in the selection
            string auxilliary = Belvovan.CommonCore.xcAdminResources.Error;
            string TotalActiveUsers = Belvovan.CommonCore.xcAdminResources.Error;

            // Must run before the loops below, since it loads both instance fields for this node.
            PropertyUserTotals(type, guid, siteguid, GroupId, ref auxilliary, ref TotalActiveUsers, true, startDate, endDate);

            dictPermitted.Clear();
            lstActive.Clear();

            //populate the lstActive
            foreach (string eUser in htActiveUsers.Keys)
            {
                string strLoginName = eUser;
                // Active names that are not login keys are mapped through display names. Example:
                // active "Sample User" with exactly one permitted entry "dom\suser" showing that
                // display name yields "dom\suser". With zero or several such entries the name is
                // kept as it is, lowercased.
                if (!dictAllowedUsers.ContainsKey(eUser))
                {
                    var newlist = dictAllowedUsers.Where(element => element.Value.DisplayName.Equals(strLoginName, StringComparison.OrdinalIgnoreCase))
                        .Select(element => element.Key);
                    if (newlist != null && newlist.Count() > 0 && newlist.Count() == 1)
                    {
                        foreach (string keyname in newlist)
                        {
                            strLoginName = keyname.ToString();
                        }
                    }
                }
                lstActive.Add(strLoginName.ToLower());
            }


            foreach (string element in dictAllowedUsers.Keys)
            {
                // New UserName objects are built, so later changes to the returned entries leave
                // dictAllowedUsers untouched.
                UserName thisUser = new UserName(dictAllowedUsers[element].Name, dictAllowedUsers[element].DisplayName, dictAllowedUsers[element].bGroup);
                dictPermitted.Add(element, thisUser);
            }

        }
        /// <summary>
        /// Shorthand with no web application filter.
        /// </summary>
        public int GetTotalPermittedUsers(string sGuidCol, string guid, string siteguid, ref string TotalUsers)
        {
            return GetTotalPermittedUsers(sGuidCol, guid, siteguid, ref TotalUsers, "");
        }
        /// <summary>
        /// Clears the instance cache first, so after a failure it holds only what was read before
        /// the error.
        /// </summary>
        public int GetTotalPermittedUsers(string sGuidCol, string guid, string siteguid, ref string TotalUsers, string sWapguid)
        {
            dictAllowedUsers.Clear();
            return GetTotalPermittedUsers(sGuidCol, guid, siteguid, ref TotalUsers, sWapguid, dictAllowedUsers);
        }

        /// <summary>
        /// Fills dictAllowedUsers from the permissions query and returns its count, or -1 if
        /// anything outside the reader loop fails. TotalUsers gets the count as text, with the
        /// Incomplete resource in parentheses when the reader loop or an AD group expansion failed,
        /// e.g. "42 (Incomplete)". A non-empty sWapguid narrows the query to one web application.
        /// </summary>
        public static int GetTotalPermittedUsers(string sGuidCol, string guid, string siteguid, ref string TotalUsers, string sWapguid, Dictionary<string, UserName> dictAllowedUsers)
        {
            Dictionary<string, string> htGroups = new Dictionary<string, string>();
            Dictionary<string, Object> htParm = new Dictionary<string, Object>();
            int users = -1;

            TotalUsers = "";

            string sUsersPermitted = "";
            bool bException = false;
            string sQuoteGuid = guid;

            try
            {
                // The query runs inside an elevated block; bException and sUsersPermitted are
                // captured locals set from inside it.
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");

                    htParm.Add("@COL", sGuidCol);
                    htParm.Add("@GUID", sQuoteGuid);
                    htParm.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString());

                    string sSQL = string.Empty;

                    // The statement text comes from a named entry. @COL, @GUID and @FARMGUID go to
                    // getSQL as parameters, while @REPLACEWAPGUID is replaced as text below.
                    sSQL = dbman.getSQL("SQL_Reports", "PROPERTY_USERS_PERMITTED_TOTALS", htParm);

                   if ( string.IsNullOrEmpty (sWapguid))
                           sSQL = sSQL.Replace("@REPLACEWAPGUID", "");
                   else
                   {
                       // The filter is spliced into the SQL text, so single quotes are doubled.
                       // Example: sWapguid "ab'c" yields xcTopHierarchy.WAPGUID = 'ab''c' and .
                       string repl = "xcTopHierarchy.WAPGUID = '" + sWapguid.Replace("'", "''") + "' and ";
                       sSQL = sSQL.Replace("@REPLACEWAPGUID", repl);
                   }


                    Belvovan.Datalayer.CPSqlDataReader dr = dbman.GetDatareader("MAIN", sSQL);
                    try
                    {
                        FindUsers(ref dictAllowedUsers, ref htGroups, htParm , ref sUsersPermitted, ref bException, dr);
                        dbman.WriteEndTime();

                    }
                    catch (Exception e1)
                    {
                        // A failure while reading only marks the result partial; users read so far
                        // stay in the dictionary, and the connection is still closed below.
                        bException = true;
                    }

                    dbman.CloseConnection("MAIN");
                });

               
                if (bException)
                {
                    TotalUsers = dictAllowedUsers.Count.ToString() + " (" + Belvovan.CommonCore.xcAdminResources.Incomplete + ")";
                }
                else
                {
                    TotalUsers =dictAllowedUsers.Count.ToString();
                }
                users = dictAllowedUsers.Count;
            }
            catch (Exception exc)
            {
                // TotalUsers is still empty if the failure came before the count was set, which
                // leaves just the Incomplete suffix.
                TotalUsers = TotalUsers + " (" + Belvovan.CommonCore.xcAdminResources.Incomplete + ")";
                users=-1;
                string sMessage = "GetTotalPermittedUsers Exception for sGuidCol=" + sGuidCol + "; guid=" + guid.ToString() + "; Error=" + exc.Message;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, sMessage, PermittedUsersOperation.PermittedUsersSwitch, (int)Belvovan.CPCommon.ErrorCodes.TRAVERSER_TOTALS_FATAL);
            }
            return users;
        }



        /// <summary>
        /// Works in two passes. First every reader row is classified as a group (htGroups) or an
        /// individual user (dictAllowedUsers). Then the reader is closed and each group is expanded
        /// through Active Directory into member users. sUsersPermitted accumulates a log string of
        /// added names, and a failed group expansion sets bException while the other groups still
        /// run.
        /// </summary>
        public static void FindUsers(ref Dictionary<string, UserName> dictAllowedUsers, ref Dictionary<string, string> htGroups, Dictionary<string, Object> htParm, ref string sUsersPermitted, ref bool bException, Belvovan.Datalayer.CPSqlDataReader dr)
        {
            string name = "";
            string DisplayName = "";
            bool bGroup = false;

            while (dr.Read())
            {
                string type = dr["isGroup"].ToString();
                string sName = dr["Name"].ToString();

                // isGroup value "3" is settled by asking Active Directory; "0" means a user, and
                // any other value is treated as a group.
                if (type == "3")  // Is a group
                {
                    bGroup = ActDirGroupUser.IsPrincipleAGroup(sName);
                }
                else
                    bGroup =  type != "0" ;

                DisplayName = dr["DISPLAYNAME"].ToString();

                // Users are keyed in lowercase, while group names keep their case, which is the
                // form handed to the AD expansion.
                name =  bGroup ? sName.ToString() : sName.ToString().ToLower();;

                // Built-in accounts and names starting with sharepoint\system, <anonymous or
                // everyone are skipped, whether user or group.
                if ((name != null) && (!galsaRio.Logic.CoreCommon.IsBuiltin(name)) && (!name.StartsWith(@"sharepoint\system"))
                    && (!name.ToLower().StartsWith(@"<anonymous")) && (!name.ToLower().StartsWith("everyone")))
                {
                    // Groups are only collected here; their members are added in the second pass.
                    if (bGroup)
                    {
                        if (!htGroups.ContainsKey(name))
                            htGroups.Add(name, bGroup.ToString());
                    }
                    else if (!dictAllowedUsers.ContainsKey(name))
                    {
                        // First sighting of a user: GetUser may replace the display name using the
                        // row's WAPGUID.
                        UserName thisUser = GetUser(name, DisplayName, bGroup, dr);
                        dictAllowedUsers.Add(name, thisUser);
                        sUsersPermitted = name + "; " + sUsersPermitted;
                    }
                    else 
                    {
                        // Repeat sighting of a user: a non-empty display name on this row may
                        // improve the stored one through ValidateUserDisplayName.
                        UserName newUser = new UserName(name, DisplayName, bGroup);

                        if (! string.IsNullOrEmpty(newUser.DisplayName))
                        {
                            UserName sourceUser = dictAllowedUsers[name];
                            ValidateUserDisplayName(ref sourceUser, ref newUser);
                        }
                    }
                }
            }
            dr.Close();

            List<string> groupUsers = null;


            // Group expansion starts only after the reader is closed.
            foreach (string g in htGroups.Keys)
            {
                bool bGroupException = false;
                Dictionary<string, string> htGroupUsersDN = new Dictionary<string,string>();
                // The call fills htGroupUsersDN with display names keyed by member name as
                // returned.
                groupUsers = ActDirGroupUser.GetADGroupUsers(g.ToString(), true, ref bGroupException, htGroupUsersDN);
                
                if (bGroupException)
                {
                    bException = true;
                    string sTrace = "FindUser: " + Belvovan.CommonCore.xcAdminResources.Incomplete + " - " + g.ToString();
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, sTrace, PermittedUsersOperation.PermittedUsersSwitch);
                    continue;
                }
                else
                {
                    // the AD only adds users not in the group multiple times
                    foreach (string gUser in groupUsers)
                    {
                        string key = (gUser.ToString()).ToLower();
                        // The lookup uses the member name as returned, not the lowercased key; a
                        // missing entry gives an empty display name.
                        string sUserDN = htGroupUsersDN.ContainsKey(gUser) ? htGroupUsersDN[gUser] : string.Empty;
                        UserName thisUser = new UserName(gUser, sUserDN, false);
                        if (!dictAllowedUsers.ContainsKey(key))
                        {
                            // A member already present as a direct user or from another group is
                            // not added again; only its display name may be improved.
                            dictAllowedUsers.Add(gUser.ToLower(), thisUser);
                            sUsersPermitted = sUsersPermitted + "; " + gUser.ToLower();
                        }
                        else if (dictAllowedUsers.ContainsKey(key))
                        {
                            UserName sourceUser = dictAllowedUsers[key];
                            ValidateUserDisplayName(ref sourceUser, ref thisUser);
                        }
                    }
                }
            }

            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "FindUsers: (total " + dictAllowedUsers.Count.ToString() + ") " + sUsersPermitted, PermittedUsersOperation.PermittedUsersSwitch);
        }

        /// <summary>
        /// Returns a UserName with the given Name and flag. The display name is replaced by one
        /// looked up for the row's web application when it is empty or equals the login name,
        /// compared lowercased and trimmed. Example: Name "DOM\suser" with DisplayName "dom\suser "
        /// triggers the lookup. Any exception while reading WAPGUID or looking up the name is
        /// logged, and the original display name is kept.
        /// </summary>
        static UserName GetUser(string Name, string DisplayName, bool bGroup, Belvovan.Datalayer.CPSqlDataReader dr)
        {
            string groupName = string.Empty;

          
            try
            {
                int idxWAP = dr.GetOrdinal("WAPGUID");
                if (dr["WAPGUID"] != null && !string.IsNullOrEmpty(dr["WAPGUID"].ToString()) && !dr.IsDBNull(idxWAP))
                {
                    Guid wapguid = dr.GetGuid(idxWAP);
                    // An empty WAPGUID gives no web application to ask, so the display name stays
                    // as given.
                    if (wapguid != Guid.Empty)
                    {
                        string name = string.IsNullOrEmpty(Name) ? string.Empty : Name.ToLower().Trim();
                        string displayName = string.IsNullOrEmpty(DisplayName) ? string.Empty : DisplayName.ToLower().Trim();
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(displayName) && name.Equals(displayName))
                        { 
                            string actdirName = galsaRio.Logic.PermissionsCommon.GetDisplayName(wapguid, Name);
                            if (!string.IsNullOrEmpty(actdirName))
                                groupName = actdirName;
                         }
                        else if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty(displayName))
                        {
                            string actdirName = galsaRio.Logic.PermissionsCommon.GetDisplayName(wapguid, Name);
                            if (!string.IsNullOrEmpty(actdirName))
                                groupName = actdirName;
                        }
                        // A blank lookup result keeps the original display name.
                        if (! string.IsNullOrEmpty (groupName))
                            DisplayName = groupName;
                    }
                }
            }
            catch (Exception exc)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "InactiveUsersOperation.GetUser error: " + exc.Message, PermittedUsersOperation.PermittedUsersSwitch);
            }
            
            return new UserName(Name, DisplayName, bGroup);
        }

        /// <summary>
        /// Updates sourceUser.DisplayName from newUser only when both name the same login, compared
        /// lowercased and trimmed. An empty display name, or one that only repeats the login, is
        /// replaced by a non-empty one that differs from the login. Example: stored ("dom\a",
        /// "dom\a") plus new ("dom\a", "Sample User") becomes "Sample User"; a stored "Sample User"
        /// is never replaced, so the first real display name wins.
        /// </summary>
        static void ValidateUserDisplayName(ref UserName sourceUser, ref UserName newUser)
        {
            if (sourceUser == null || newUser == null)
                return;
            if (string.IsNullOrEmpty(sourceUser.Name) || string.IsNullOrEmpty(newUser.Name))
                return;

            string sourceName =  sourceUser.Name.ToLower().Trim();
            string newName = newUser.Name.ToLower().Trim();

            if (!sourceName.Equals(newName))
                return;

            string sourceDispName = sourceUser.DisplayName == null ? string.Empty : sourceUser.DisplayName.ToLower().Trim();
            string newDispName = newUser.DisplayName == null ? string.Empty : newUser.DisplayName.ToLower().Trim();

            if (sourceName.Equals(sourceDispName) && !string.IsNullOrEmpty(newDispName) && !sourceName.Equals(newDispName))
            {
                sourceUser.DisplayName = newUser.DisplayName;
            }
            else if (string.IsNullOrEmpty(sourceDispName) && !string.IsNullOrEmpty (newDispName))
            {
                sourceUser.DisplayName = newUser.DisplayName;
            }
        }

        /// <summary>
        /// A null or empty siteguid gives an empty wapguid. Otherwise the site collection is
        /// opened, which needs a valid GUID string, and its web application id is returned.
        /// </summary>
        public static void GetWapGuid(string siteguid, ref string wapguid)
        {
            if (siteguid == null || siteguid == "")
            {
                wapguid = "";
                return;
            }

            // The using block disposes the SPSite once the id is read.
            using (SPSite SiteCollection = new SPSite(new System.Guid(siteguid)))
            {
                wapguid = SiteCollection.WebApplication.Id.ToString();
            }
        }
        /// <summary>
        /// Sums the Total column of the farm-wide activity query over every non-empty SSP
        /// connection string. When bGetUsersList is set, it also adds usernames to htActiveUsers
        /// without clearing it first. TotalActiveUsers is refreshed after each connection string,
        /// so it ends with the running sum (databases returning 5 and 7 give "12"); any exception
        /// sets it to the Error resource text.
        /// </summary>
        public void GetTotalActiveFarmUsers(ref string TotalActiveUsers, bool bGetUsersList, DateTime startDate, DateTime endDate)
        {
            Dictionary<string, string> htTotal = new Dictionary<string, string>();
            Dictionary<string, Object> hshParm = new Dictionary<string, Object>();

            TotalActiveUsers = "";
            int totalActive = 0;
            string FarmId = galsaRio.Logic.SPAccess.getFarmGuid().ToString();

            hshParm.Add("@FARMGUID", FarmId);

            Dictionary<string, string> htSSPConnection = SPAccess.GetAllSSPConnectionStrings(true);
            Belvovan.Lib.WebDataManager dbman = new Belvovan.Lib.WebDataManager();

            try
            {
                foreach (string sConnString in htSSPConnection.Values)
                {
                    if (sConnString != "")
                    {
                        Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            dbman.OpenConnection("MAIN", sConnString);

                            //Get More details about he active users
                            Belvovan.Datalayer.CPSqlDataReader dr = dbman.GetDatareader("MAIN", ReportsCommon.GetFileByVersion("SQL_Reports"), "PROPERTY_ACTIVE_FARM_USERS_TOTAL", hshParm);
                            while (dr.Read())
                            {
                                totalActive = totalActive + Convert.ToInt32(dr["Total"].ToString());
                            }
                            dbman.WriteEndTime();

                            if (htTotal.ContainsKey("total"))
                                htTotal["total"] = totalActive.ToString();
                            else
                                htTotal.Add("total", totalActive.ToString());

                            dr.Close();

                            if (bGetUsersList)
                            {

                                hshParm.Clear();
                                hshParm.Add("@WHERE", "");
                                hshParm.Add("@COL", "");
                                hshParm.Add("@GUID", "");
                                hshParm.Add("@@SQUOTE", "");
                                hshParm.Add("@FARMGUID", FarmId);
                                
                                dr = dbman.GetDatareader("MAIN", ReportsCommon.GetFileByVersion("SQL_Reports"), "GET_ACTIVE_USERS", hshParm);
                                while (dr.Read())
                                {
                                    string key = dr["USERNAME"].ToString();
                                    // Keys keep their original case, and a name already present
                                    // from another database is skipped.
                                    if (!htActiveUsers.ContainsKey((dr["USERNAME"].ToString())))
                                    {
                                        htActiveUsers.Add(dr["USERNAME"].ToString(), true);
                                    }
                                }
                                dr.Close();
                            }

                            dbman.CloseConnection("MAIN");
                        });
                    }
                    TotalActiveUsers = htTotal.ContainsKey("total") ? htTotal["total"] : TotalActiveUsers;
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetTotalActiveFarmUsers Total Active Users: " + TotalActiveUsers, PermittedUsersOperation.PermittedUsersSwitch);
                }
            }
            catch (Exception exc)
            {
                TotalActiveUsers = Belvovan.CommonCore.xcAdminResources.Error;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "GetTotalActiveFarmUsers Exception: " + exc.Message, PermittedUsersOperation.PermittedUsersSwitch, (int)Belvovan.CPCommon.ErrorCodes.TRAVERSER_TOTALS_USERS_FATAL);
            }

        }
        /// <summary>
        /// Returns false for SPV12 without touching the connection; otherwise the check is
        /// delegated with trv.asOfDate as the reference date.
        /// </summary>
        public override bool CheckForLogging(string sLoggingConnString)
        {
            if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12) return false; 
            return quaveRex.Logic.CommonProcessing.CommonC.CheckForLogging(sLoggingConnString, trv.asOfDate);
        }
        
        /// <summary>
        /// Loads the activity total for one web, site or web application into TotalActiveUsers and,
        /// when bGetUsersList is set, its active usernames into htActiveUsers, which is cleared
        /// first. The site collection in siteguid selects the SSP connection; without it, or
        /// without a connection string, the method returns and leaves TotalActiveUsers empty. There
        /// are two query forms: a legacy one for SPV12 or a migrated database, filtered by sGuidCol
        /// and guid, and a web analytics form whose query names end in _WA.
        /// </summary>
        public void GetTotalActiveUsers(string sGuidCol, string guid, string siteguid, ref string TotalActiveUsers, bool bGetUsersList, DateTime startDate, DateTime endDate)
        {
            Dictionary<string, string> htTotal = new Dictionary<string, string>();
            Dictionary<string, Object> hshParm = new Dictionary<string, Object>();

            htActiveUsers.Clear();

            Belvovan.Lib.WebDataManager dbman = new Belvovan.Lib.WebDataManager();

            TotalActiveUsers = "";
            int totalActive = 0;

            string sQuoteGuid = guid;
            string FarmId = galsaRio.Logic.SPAccess.getFarmGuid().ToString();
            Guid SelGuid = Guid.Empty;
            System.Collections.Generic.Dictionary<string, string>
            dictSelectedGuids = new System.Collections.Generic.Dictionary<string, string>();

            try
            {

                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {

                    string sConnString = string.Empty;
                    if (siteguid == null)
                        return;
                    bool migrated = false;

                    bool useAdminCheck = Belvovan.SPAccessCore.SPVersion.Version >= Belvovan.SPAccessCore.SPVersion.SPV15;

                    using (SPSite mysite = new SPSite(new System.Guid(siteguid)))
                    {
                        // When OpName is null or the version is SPV15 or later, useAdminCheck
                        // decides the flag. Otherwise the connection string is fetched twice, the
                        // second time with the CheckForLogging result for the first.
                        if (OpName == null || Belvovan.SPAccessCore.SPVersion.Version >= Belvovan.SPAccessCore.SPVersion.SPV15)
                        {
                            sConnString = SPAccess.GetSSPConnectionString(mysite, useAdminCheck, out migrated);
                        }
                        else
                        {
                            string connCheck = SPAccess.GetSSPConnectionString(mysite, true, out migrated);
                            sConnString = SPAccess.GetSSPConnectionString(mysite, CheckForLogging(connCheck), out migrated);
                        }
                    }

                    if (!string.IsNullOrEmpty(sConnString))
                    {
                        // Replaces the manager created before the elevated block.
                        dbman = new Belvovan.Lib.WebDataManager();
                        dbman.OpenConnection("MAIN", sConnString);
                    }
                    else
                    {
                        string sMessage = "GetTotalActiveUsers Warning: Could not open the SSP for this site - sGuidCol=" + sGuidCol + "; guid=" + guid.ToString();
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, sMessage, PermittedUsersOperation.PermittedUsersSwitch);
                        return;
                    }


                    string TotalUsers = "PROPERTY_ACTIVE_USERS_TOTAL";
                    string ActiveUsers = "GET_ACTIVE_USERS";

                    // '|' evaluates both sides; the legacy form is used for SPV12 or when the
                    // connection reported migrated, and on SPV14 or later it also gets date
                    // strings.
                    if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12 | migrated)
                    {
                        hshParm.Add("@COL", sGuidCol);
                        hshParm.Add("@FARMGUID", FarmId);
                        hshParm.Add("@GUID", sQuoteGuid);
                        if (VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14)
                        {
                            hshParm.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(startDate));
                            hshParm.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(endDate));
                        }
                    }
                    else
                    {
                        // build an array of the guids selected - replace 'all' webs with their guids

                        if (sGuidCol == "WebId")
                            dictSelectedGuids.Add(guid, siteguid);
                        else if (sGuidCol == "SiteId")
                        {
                            // For a site, every web in the site collection is listed, with the
                            // site opened in the traversal's zone when trv is set.
                            SPUrlZone zone = SPUrlZone.Default;
                            if (trv != null) zone = trv.CPZone;
                            using (SPSite mysite = new SPSite(new Guid(siteguid), zone))
                            {
                                foreach (SPWeb web in mysite.AllWebs)
                                {
                                    dictSelectedGuids.Add(web.ID.ToString(), siteguid);
                                    // Each web from AllWebs is disposed as soon as its id is
                                    // recorded.
                                    web.Dispose();
                                }
                            }
                        }
                        else if (sGuidCol == "WebApplicationId")
                        {
                            // Only the first web application whose id matches guid
                            // case-insensitively is walked, because of the break below; every site
                            // and web in it is listed with its own site id.
                            IEnumerable<SPWebApplication> webApps = from SPWebApplication w in Belvovan.SPAccessCore.SPAccessC.GetWebApplications() where w.Id.ToString().ToLower() == guid.ToLower() select w;
                            foreach (SPWebApplication wap in webApps)
                            {
                               foreach (SPSite mysite in wap.Sites)
                                {
                                    foreach (SPWeb web in mysite.AllWebs)
                                    {
                                        dictSelectedGuids.Add(web.ID.ToString(), mysite.ID.ToString());
                                        web.Dispose();
                                    }
                                    mysite.Dispose();
                                }
                               break;
                            }
                        }
                        // The _WA suffix selects the web analytics total query; the active-users
                        // query gets the same suffix further down.
                        TotalUsers = TotalUsers + "_WA";
                        // This form takes date ids instead of date strings.
                        hshParm.Add("@STARTDATE", WADetails.GetDateId(startDate));
                        hshParm.Add("@ENDDATE", WADetails.GetDateId(endDate));

                        // need to build a list of web nodes carrying their site guid
                        List<PTTreeNode> llNodes = new System.Collections.Generic.List<galsaRio.Logic.PTTreeNode>();
                        foreach (string webguid in dictSelectedGuids.Keys)
                        {
                            // Each synthetic WEB node carries the web id and, through setGuid, the
                            // site id; this list is what GetAggregateIDsfromSelection works from.
                            PTTreeNode ptn = new PTTreeNode(-1, new System.Guid(webguid), "WEB", "whocares", "nobody", -1);
                            ptn.setGuid("SITEGUID", new System.Guid(dictSelectedGuids[webguid]));
                            llNodes.Add(ptn);
                        }
                        List<string> lstguids = new List<string>();

                        WADetails.GetAggregateIDsfromSelection(llNodes, ref lstguids);

                        // The aggregate ids are joined into an IN clause passed as @@AGGGUIDS.
                        hshParm.Add("@@AGGGUIDS", Belvovan.Datalayer.xcDataManager.CreateInClause(lstguids, ""));
                    }


                    string getTotalUsers = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion("SQL_Reports"), TotalUsers, hshParm);

                    Belvovan.Datalayer.CPSqlDataReader dr = dbman.GetDatareader("MAIN", getTotalUsers);
                    // Rows are summed, e.g. two rows with Total 3 and 4 make totalActive 7.
                    while (dr.Read())
                    {
                        totalActive = totalActive + Convert.ToInt32(dr["Total"].ToString());
                    }
                    dbman.WriteEndTime();

                    if (htTotal.ContainsKey("total"))
                        htTotal["total"] = totalActive.ToString();
                    else
                        htTotal.Add("total", totalActive.ToString());

                    dr.Close();

                    if (bGetUsersList)
                    {
                        // The legacy user query gets a fresh parameter set, while the _WA form
                        // reuses the dates and @@AGGGUIDS already in hshParm.
                        if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12 | migrated)
                        {

                            hshParm.Clear();
                            // @WHERE is AND on SPV14 or later and WHERE before that, and @COL
                            // carries the column with its '=' sign.
                            hshParm.Add("@WHERE", VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 ? "AND" : "WHERE");
                            hshParm.Add("@COL", sGuidCol + "=");
                            hshParm.Add("@FARMGUID", FarmId);

                            if (VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14)
                            {
                                hshParm.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(startDate));
                                hshParm.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(endDate));
                            }

                        }
                        else
                        {
                            ActiveUsers = ActiveUsers + "_WA";
                        }
                        getTotalUsers = dbman.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports"), ActiveUsers, hshParm);
                        if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12 | migrated)
                        {
                            // @GUID is substituted as text with a quoted literal whose single
                            // quotes are doubled, e.g. guid abc becomes 'abc'.
                            getTotalUsers = getTotalUsers.Replace("@GUID", "\'" + sQuoteGuid.Replace("'", "''") + "\'");
                        }

                        dr = dbman.GetDatareader("MAIN", getTotalUsers);
                        while (dr.Read())
                        {
                            string key = dr["USERNAME"].ToString();
                            // The same case-preserving, duplicate-skipping insert as in
                            // GetTotalActiveFarmUsers.
                            if (!htActiveUsers.ContainsKey((dr["USERNAME"].ToString())))
                            {
                                htActiveUsers.Add(dr["USERNAME"].ToString(), true);
                            }
                        }
                        dr.Close();
                    }

                    dbman.CloseConnection("MAIN");
                });
                // htTotal is empty when the block returned early, and TotalActiveUsers then stays
                // an empty string.
                if (htTotal.Count > 0)
                {
                    TotalActiveUsers = htTotal["total"].ToString();
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetTotalActiveUsers Total Active Users: " + TotalActiveUsers, PermittedUsersOperation.PermittedUsersSwitch);
                }
                else
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetTotalActiveUsers Total Active Users: None", PermittedUsersOperation.PermittedUsersSwitch);
            }
            catch (Exception exc)
            {
                // Reports the sum reached before the failure, e.g. "7 (Incomplete)".
                TotalActiveUsers = totalActive +  " (" + Belvovan.CommonCore.xcAdminResources.Incomplete + ")";
                string sMessage = "GetTotalActiveUsers Exception: sGuidCol=" + sGuidCol + "; guid=" + guid.ToString() + "; Error=" + exc.Message;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, sMessage, PermittedUsersOperation.PermittedUsersSwitch, (int)Belvovan.CPCommon.ErrorCodes.TRAVERSER_TOTALS_ACTIVE_USERS_FATAL);
            }

        }

        /// <summary>
        /// Maps the node type to the column for the permissions query (sGuidCol) and the
        /// version-dependent column for the activity query (sLookupCol), then refreshes
        /// dictAllowedUsers and htActiveUsers. For WAP, SITE and WEB, the web application id
        /// narrows the permissions query; for FARM it stays empty. Failures inside either refresh
        /// call are swallowed by empty catch blocks and leave the ref totals as they were; other
        /// errors reach the logged catch.
        /// </summary>
        public void PropertyUserTotals(string type, string guid, string siteguid, int GroupId, ref string TotalUsers, ref string TotalActiveUsers, bool bGetUsersList, DateTime startDate, DateTime endDate)
        {
            string sGuidCol = "";
            string sLookupCol = "";
            string wapguid = "";

            try
            {
                if (type == "FARM")
                {
                    sGuidCol = "xcTopHierarchy.FARMGUID";
                    sLookupCol = "";
                }
                else if (type == "WAP")
                {
                    sGuidCol = "xcTopHierarchy.WAPGUID";
                    wapguid = guid;
                    // Example: on SPV14 or later a WAP node uses WebApplicationId for activity and
                    // xcTopHierarchy.WAPGUID for permissions.
                    sLookupCol = VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 ? "WebApplicationId" : "ANLResource.WebAppGuid";
                }
                else if (type == "SITE")
                {
                    // SITE nodes are opened by their own guid and WEB nodes by siteguid, to reach
                    // the owning web application.
                    using (SPSite SiteCollection = new SPSite(new System.Guid(guid)))
                    {
                        wapguid = SiteCollection.WebApplication.Id.ToString();
                    }
                    sGuidCol = "xcTopHierarchy.SITEGUID";
                    sLookupCol = VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 ? "SiteId" : "ANLResource.SiteGuid";
                }
                else if (type == "WEB")
                {
                    using (SPSite SiteCollection = new SPSite(new System.Guid(siteguid)))
                    {
                        wapguid = SiteCollection.WebApplication.Id.ToString();
                    }
                    sGuidCol = "xcTopHierarchy.WEBGUID";
                    sLookupCol = VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 ? "WebId" : "ANLResource.WebGuid";
                }
                try
                {
                    // When set, the permissions query is skipped for this one call and the flag is
                    // cleared, so the next call queries again.
                    if (!this.PermittedUsersCalculated)
                    {
                        GetTotalPermittedUsers(sGuidCol, guid, siteguid, ref TotalUsers, wapguid);
                        TotalUsersSaved = TotalUsers;
                    }
                    else
                    {
                        TotalUsers = TotalUsersSaved;
                        this.PermittedUsersCalculated = false;
                    }
                }
                catch
                {
                }
                if (type == "WAP")
                {
                    // The activity lookup needs a site collection to find its connection, so a web
                    // application is represented by its first site collection. With no sites the
                    // active total is "0" and htActiveUsers is left as it was.
                    SPWebApplication wa = (SPWebApplication)Belvovan.SPAccessCore.SPAccessC.GetFarm().GetObject(new Guid(guid));
                    if (wa != null && wa.Sites.Count > 0)
                    {
                        using (SPSite site = wa.Sites[0])
                        {
                            siteguid = site.ID.ToString();
                        }
                    }
                    else
                    {
                        TotalActiveUsers = "0";
                        return;
                    }
                }
                try
                {
                    if (type == "SITE" || type == "WEB" || type == "WAP")
                    {
                        GetTotalActiveUsers(sLookupCol, guid, siteguid, ref TotalActiveUsers, bGetUsersList, startDate, endDate);
                    }
                    else
                    {
                        // FARM and any other type end up here: every non-administration web
                        // application that IsWebAppConfigured accepts is queried separately.
                        var webApps = from SPWebApplication spwa in SPWebService.ContentService.WebApplications where !spwa.IsAdministrationWebApplication && Belvovan.SPAccessCore.SPAccessC.IsWebAppConfigured(spwa) select spwa;
                        if (webApps != null && webApps.Count() > 0)
                        {
                            type = "WAP";
                            sGuidCol = "xcTopHierarchy.WAPGUID";
                            sLookupCol = VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 ? "WebApplicationId" : "ANLResource.WebAppGuid";
                            Dictionary<string, bool> users = new Dictionary<string, bool>();
                            foreach (SPWebApplication wa in webApps)
                            {
                                if (wa != null && wa.Sites.Count > 0)
                                {
                                    using (SPSite mysite = wa.Sites[0])
                                    {
                                        siteguid = mysite.ID.ToString();
                                    }
                                    // Each call clears htActiveUsers, so its names are merged into
                                    // users right after. TotalActiveUsers is overwritten on each
                                    // call and ends with the last web application's value.
                                    GetTotalActiveUsers(sLookupCol, wa.Id.ToString(), siteguid, ref TotalActiveUsers, bGetUsersList, startDate, endDate);

                                    foreach (var kvPair in htActiveUsers)
                                    {
                                        if (!users.ContainsKey(kvPair.Key))
                                        {
                                            users.Add(kvPair.Key, kvPair.Value);
                                        }
                                    }
                                }
                                else
                                {
                                    TotalActiveUsers = "0";
                                }
                            }

                            // The instance field is replaced by the union of all web applications'
                            // active names.
                            htActiveUsers = users;
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception exc)
            {
                 string sMessage = "PropertyUserTotals Exception for type=" + type + "; guid=" + guid.ToString() + "; siteguid=" + siteguid.ToString() + "; GroupId=" + GroupId.ToString() + "; Error=" + exc.Message;
                 Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, sMessage, PermittedUsersOperation.PermittedUsersSwitch, (int)Belvovan.CPCommon.ErrorCodes.TRAVERSER_PROPERTY_USER_TOTALS_FATAL);
            }
        }
    }

}
