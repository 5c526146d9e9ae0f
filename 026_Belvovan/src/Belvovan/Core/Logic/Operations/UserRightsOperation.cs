/*
 * Filters and post-processes the rows of a user-rights permissions report that the
 * PermissionsOperationBase traversal produces. ProcessAuxilliary reads options from positional
 * arguments 7 to 14. Those options then steer isRowValuable, the gathering of permitted-user
 * totals and the shaping of the report. When totals are on, dictAllowedUsers is created fresh.
 * AddWAPUsersToTotals and AddCachedUsersToTotals fill it, and PostProcessReportData stores it in
 * the cache under the task id. ProcessCachedReportData adds the rights columns and OTHERSUMMARY,
 * which PostProcessReportData then fills per user run. InitializeGhostReport switches row
 * filtering into a mode that skips the rights check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Utilities;
using System.Diagnostics;
using Belvovan.CommonCore;
using galsaRio.Logic;
using galsaRio.Reports;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Taxonomy;

namespace Belvovan.Core.Logic.Operations
{
    public class UserRightsOperation :
        PermissionsOperationBase
    {

        #region Constructors
        /// <summary>
        /// Only sets base-class switches; these are fixed for every instance, and site collections
        /// are not forced to be processed live.
        /// </summary>
        public UserRightsOperation()
        {
            // Process Site Collection
            ProcessCommonAux = true;
            InitUsersGroups = true;
            ProcessLists = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            AlwaysProcessSiteCollectionLive = false; // Not required to process site collection live.   
            
        }
        #endregion

        /// <summary>
        /// Decides whether a report row is kept: first the user/group presence test, then user
        /// exclusion, then (outside ghost mode) the rights test.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            // Without a group filter, a row needs a USER value. With a group filter
            // (spGrpsToConsider set), a row needs a GROUP value and a GROUPID other than "G"; its
            // USER may then be empty.
            if (((Common.xc2string(workRow["USER"]) == "") && (string.IsNullOrEmpty(spGrpsToConsider)))
                || (!string.IsNullOrEmpty(spGrpsToConsider)
                    && (Common.xc2string(workRow["GROUP"]) == "" || Common.xc2string(workRow["GROUPID"]) == "G")))
            {
                return false;
            }

             List<string> lstExcludedUsers = Common.GetExcludedUsers(UsersToExclude.Activity);

            string user = Common.xc2string(workRow["USER"]);
            // Exclusion is matched on the de-claimed, lowercased, trimmed name, but the trv.lstAux
            // override below is checked with the raw USER value as is.
            string declaimedUser = CoreSPCompatible.DeClaimName(user).ToLower().Trim();
            if (lstExcludedUsers.Contains(declaimedUser))
            {
                if (trv.lstAux == null || !(trv.lstAux.Contains(user)))
                {
                    return false;
                }
            }

            // Ghost (orphaned users) mode keeps every row that passed the checks above, even one
            // with no rights columns filled.
            if (isGhostUsers)
                return true;

            return (RowHasRights(workRow));
        }

        /// <summary>
        /// A row counts as having rights when at least one of the nine rights columns holds a
        /// non-empty string. For example, a row with only READER = "x" returns true, and a null row
        /// returns false.
        /// </summary>
        public static bool RowHasRights(DataRow row)
        {
            if (row == null) return false;
            string[] rightColumns = {"SITEADMIN", "ADMINISTRATOR", "CONTRIBUTOR", "WEBDESIGNER", "READER", "EDITOR", "GUEST", "NONE", "OTHER"};

            bool permitted = false;
            foreach (var rightColumn in rightColumns)
            {
                // Once a filled column is found, the remaining columns are no longer read, so a
                // later missing column cannot throw after a hit.
                if (!permitted)
                {
                    permitted = Common.xc2string(row[rightColumn]) != "";
                }
            }
            return permitted;
        }

        public List<string> GetOrphanedUsers() { return lstGhostUsers; }

        /// <summary>
        /// Must run before the traversal for ghost rows to be kept; it resets the collected ghost
        /// user list.
        /// </summary>
        public void InitializeGhostReport()
        {
            lstGhostUsers = new List<string>();
            isGhostUsers = true;
            bool bap = false;
            if (!string.IsNullOrEmpty(CoreCommon.getAppSettings("BAPreventDelete")) && CoreCommon.getAppSettings("BAPreventDelete").ToLower() == "true")
                bap = true;
            // AllowDeleteLinks is "false" only when the current user is a business administrator
            // and the BAPreventDelete setting equals "true" in any case; otherwise it is "true".
            AllowDeleteLinks = (!(trv.oUser.isUserBusinessAdministrator && bap)).ToString().ToLower();
        }
        /// <summary>
        /// Adds every account named in the web application's policies to the totals, together with
        /// its application pool account. Nothing is added when the web application has no site
        /// collections.
        /// </summary>
        public void AddWAPUsersToTotals(SPWebApplication spWA)
        {
            if (trv.oUser.isUserFarmAdministrator)
            {
                SPAccess.getCentralAdminURL(trv.CPZone);
            }

            // WAP handling
            if (spWA.Sites.Count == 0) return;
            // Key for the web-application-wide policy collection; the five zone collections are
            // keyed by their SPUrlZone names.
            string sPolicyAllZones = "(AllZones)";

            var policyData = new Dictionary<string, SPPolicyCollection>();
            policyData.Add(sPolicyAllZones, spWA.Policies);
            policyData.Add(SPUrlZone.Default.ToString(), spWA.ZonePolicies(SPUrlZone.Default));
            policyData.Add(SPUrlZone.Intranet.ToString(), spWA.ZonePolicies(SPUrlZone.Intranet));
            policyData.Add(SPUrlZone.Internet.ToString(), spWA.ZonePolicies(SPUrlZone.Internet));
            policyData.Add(SPUrlZone.Extranet.ToString(), spWA.ZonePolicies(SPUrlZone.Extranet));
            policyData.Add(SPUrlZone.Custom.ToString(), spWA.ZonePolicies(SPUrlZone.Custom));

            foreach (string sZone in policyData.Keys)
            {
                // The application pool account is added once, on the all-zones pass. Unlike the
                // policy user names, it is not lowercased.
                if (sZone == sPolicyAllZones)
                {
                    string spPropUserName = CoreSPCompatible.DeClaimName(spWA.ApplicationPool.Username);
                    AddNameToTotals(spPropUserName);
                }

                foreach (SPPolicy wapPolicy in policyData[sZone])
                {
                    string claimName = CoreSPCompatible.DeClaimName(wapPolicy.UserName).ToLower();
                    AddNameToTotals(claimName);
                }
            }
        }

        #region ITaskOperation Members

        /// <summary>
        /// Prepares the cached table before post-processing. Exceptions are logged at Info level
        /// and swallowed, so the table may be left partly changed.
        /// </summary>
        public override void ProcessCachedReportData(ref DataTable dt)
        {
            try
            {
                if (CalculateTotals)
                {
                    AddCachedUsersToTotals(dictAllowedUsers);
                }
                if (!dt.Columns.Contains("OTHERSUMMARY"))
                {
                    dt.Columns.Add(new DataColumn("OTHERSUMMARY", typeof(string)));
                }
                List<string> lstSubRights = trv.lstlimitPermission;
                List<string> AllUserRights = new List<string>();
                AllUserRights.Add("SITEADMIN");
                AllUserRights.Add("ADMINISTRATOR");
                AllUserRights.Add("CONTRIBUTOR");
                AllUserRights.Add("WEBDESIGNER");
                AllUserRights.Add("READER");
                AllUserRights.Add("EDITOR");
                AllUserRights.Add("GUEST");
                AllUserRights.Add("NONE");
                AllUserRights.Add("OTHER");
                // Adds only the rights columns that are missing and not listed in
                // trv.lstlimitPermission, so limited rights stay absent from the table.
                foreach (string s in AllUserRights.Except(lstSubRights))
                {
                    if (!dt.Columns.Contains(s))
                    {
                        dt.Columns.Add(new DataColumn(s, typeof(string)));
                    }
                }

                ReportsCommon.PrependFarmName(ref dt, trv);
            }
            catch (Exception oException)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessCachedReportData UserRightsOperation exception: " + oException.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Walks rows in table order and carries the last non-empty USERNAME forward to rows
        /// without one. It collects the distinct OTHER rights of each run of consecutive rows for
        /// the same user and writes them to OTHERSUMMARY on that run's last row. For example, rows
        /// A "X,Y", A "Y,Z", B "W" give row 2 "X,Y,Z" and row 3 "W".
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            // Only the count of this array is used; the loop reads dt.Rows by index.
            DataRow[] rows = dt.Select("", "");
            string groupedOtherRights = "";
            string otherRights = "";
            string userName = "";
            string curGroupedUserName = "";
            bool firstRow = true;
            int lastProcessedRow = 0;
            List<string> lstOtherGroupPermissions = new List<string>();
            List<string> newOtherRights = new List<string>();
            List<string> lastWAPGUIDs = new List<string>();
            try
            {
                if (CalculateTotals)
                {
                    if (dictAllowedUsers != null && dictAllowedUsers.Count > 0)
                    {
                        Common.GetCacheDuration();
                        // Cache key is tied to the task, so each task's totals are stored
                        // separately.
                        string sw = "CalculatedTotals" + trv.taskID;
                        xcCache.StoreCacheObject(dictAllowedUsers, sw, 0);
                        string permittedUsers = "Permitted users (" + dictAllowedUsers.Count.ToString() + ") : " + string.Join(",", dictAllowedUsers.Keys.ToArray());
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, permittedUsers, PermittedUsersOperation.PermittedUsersSwitch);
                    }
                    else
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "No users with permissions found.", PermittedUsersOperation.PermittedUsersSwitch);
                    }
                    if (UnresolvedNames != null && UnresolvedNames.Count > 0)
                    {
                        string unresolvedSummary = "Permitted users names not resolved (" + UnresolvedNames.Count.ToString() + ") : " + string.Join(",", UnresolvedNames.ToArray());
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, unresolvedSummary, PermittedUsersOperation.PermittedUsersSwitch);
                    }
                }
                for (int idx = 0; idx < rows.Count(); idx++)
                {
                    lastProcessedRow = idx;
                    if ((!string.IsNullOrEmpty(dt.Rows[idx]["USERNAME"].ToString())))
                    {
                        userName = dt.Rows[idx]["USERNAME"].ToString();
                    }
                    // A USER value containing "%" is replaced by the row's GROUP, or by the
                    // carried-forward user name when GROUP is empty.
                    if ((!string.IsNullOrEmpty(dt.Rows[idx]["USER"].ToString())) && (dt.Rows[idx]["USER"].ToString().Contains("%")))
                    {
                        dt.Rows[idx]["USER"] = (!string.IsNullOrEmpty(dt.Rows[idx]["GROUP"].ToString()) ? dt.Rows[idx]["GROUP"].ToString() : userName);
                    }

                    otherRights = dt.Rows[idx]["OTHER"].ToString();

                    // Grouping starts at the first row that yields a user name; earlier rows
                    // without one only add to the first run.
                    if (firstRow && !string.IsNullOrEmpty(userName))
                    {
                        curGroupedUserName = userName;
                        firstRow = false;
                    }

                    //Grouping logic (starts)
                    if ((!string.IsNullOrEmpty(curGroupedUserName)) && !string.IsNullOrEmpty(userName)
                        && (curGroupedUserName != userName) && (idx > 0))
                    {
                        // A change of user closes the previous run, whose last row is idx - 1.
                        // That row gets the summary even when it is an empty string.
                        dt.Rows[idx - 1]["OTHERSUMMARY"] = groupedOtherRights;

                        groupedOtherRights = ""; //Reset the variable for next iteration
                        lstOtherGroupPermissions.Clear();
                        curGroupedUserName = userName;
                    }


                    // Rights are split on commas and deduplicated within the run by exact string
                    // match, so " Y" and "Y" count as different rights.
                    if (!string.IsNullOrEmpty(otherRights))
                    {
                        newOtherRights.Clear();
                        newOtherRights.AddRange(otherRights.ToString().Split(','));
                        foreach (string otherRight in newOtherRights)
                        {
                            if (!(lstOtherGroupPermissions.Contains(otherRight)))
                            {
                                if (!string.IsNullOrEmpty(groupedOtherRights))
                                {
                                    groupedOtherRights = groupedOtherRights + "," + otherRight;
                                }
                                else
                                {
                                    groupedOtherRights = otherRight;
                                }
                                lstOtherGroupPermissions.Add(otherRight);
                            }
                        }
                    }
                    //Grouping logic (ends)

                    // code here to save or update appended names for WA with anonymous access
                    if (!this.trv.isDiscovery && !this.trv.isAction && !SPAccessCore.SPAccessC.isOnline)
                    {
                        // Runs only for on-premises reports that are neither discovery nor action
                        // runs. The first time a web application GUID is seen, the web application
                        // is looked up in the local farm, and if its default zone allows anonymous
                        // access the anonymous label is appended to its name and cached.
                        // Non-anonymous web applications are not cached, so they are looked up
                        // again on every row.
                        string wapGuid = dt.Rows[idx]["WAPGUID"].ToString();
                        if (!lastWAPGUIDs.Contains(wapGuid))
                        {
                            if (!appendedWAPNamesForAnonymous.ContainsKey(wapGuid))
                            {
                                string WAPNameForAnonymous = dt.Rows[idx]["WAP"].ToString() + " " + xcAdminResources.Anonymous_WebApp;
                                SPWebApplication wap = (SPWebApplication)SPFarm.Local.GetObject(new Guid(wapGuid));
                                SPIisSettings iisSetting = wap.IisSettings[SPUrlZone.Default];
                                if (iisSetting != null && iisSetting.AllowAnonymous == true)
                                {
                                    dt.Rows[idx]["WAP"] = WAPNameForAnonymous;
                                    appendedWAPNamesForAnonymous.Add(wapGuid, WAPNameForAnonymous);
                                }
                            }
                            else
                            {
                                dt.Rows[idx]["WAP"] = appendedWAPNamesForAnonymous[wapGuid];
                            }
                        }
                    }
                }

                // The final run has no following user change, so its summary is written here to
                // the last processed row. This is skipped in anonymous-only mode.
                if ((curGroupedUserName == userName) && (!string.IsNullOrEmpty(groupedOtherRights)) && !AnonymousOnly)
                {
                    dt.Rows[lastProcessedRow]["OTHERSUMMARY"] = groupedOtherRights;

                }

                // Cleans the login names in the Author and Owner columns after all rows have been
                // grouped.
                UserNameCleaner.CleanLoginNames(ref dt, new List<string> { "Author", "Owner" }, false);
            }
            catch (Exception oException)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "PostProcessReportData:UserRightsOperation exception:" + oException.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Reads options by position, and any index past the array's end leaves that option
        /// unchanged. Each boolean option is true for any value other than "false" in any case,
        /// including an empty one. When totals are on, dictAllowedUsers is replaced by an empty
        /// dictionary on every call. Always returns null.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            if (sAuxilliary.Length > 7)
            {
                spGrpsToConsider = CoreCommon.xc2string(sAuxilliary[7]);
            }
            if (sAuxilliary.Length > 8)
            {
                spGroupNameIncludes = CoreCommon.xc2string(sAuxilliary[8]);
            }
            if (sAuxilliary.Length > 9)
            {
                userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[9]);
            }
            if (sAuxilliary.Length > 10)
            {
                userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[10]);
            }

            if (sAuxilliary.Length > 11)
            {
                ProcessItems = (CoreCommon.xc2string(sAuxilliary[11]).ToLower() == "false" ? false : true);
            }
            if (sAuxilliary.Length > 12)
            {
                AnonymousOnly = (CoreCommon.xc2string(sAuxilliary[12]).ToLower() == "false" ? false : true);
            }
            if (sAuxilliary.Length > 13)
            {
                CalculateTotals = (CoreCommon.xc2string(sAuxilliary[13]).ToLower() == "false" ? false : true);
            }

            if (sAuxilliary.Length > 14)
            {
                IsJustExternalUsers = (CoreCommon.xc2string(sAuxilliary[14]).ToLower() == "false" ? false : true);
            }
            if (CalculateTotals)
                dictAllowedUsers = new Dictionary<string, UserName>();
            return null;
        }

        #endregion ITaskOperation Members


        /// <summary>
        /// Used only to gather totals. It always returns true.
        /// </summary>
        public override bool ProcessWebApplicationOperation(SPWebApplication spWA, ref DataRow workRow, SPLevel level)
        {
            if (CalculateTotals)
            {
                AddWAPUsersToTotals(spWA);
            }

            return true;
        }

        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }
    }
}
