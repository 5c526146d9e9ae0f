/*
 * Reports group membership for each requested user in each web. It adds one row per Active
 * Directory group the user's account is a member of, and one row per SharePoint group the user
 * belongs to that the current user may view. Two instance fields carry state across every web
 * processed by the same object, so AD groups are looked up once per login. A SharePoint group is
 * reported once per site GUID and login. ProcessAuxilliary supplies the user list and filters
 * before any web is processed, and PostProcessReportData cleans the User column at the end.
 */
namespace Belvovan.Core.Logic.Operations.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Text;
    using Microsoft.SharePoint;
    using Belvovan.CommonCore;
    using galsaRio.Logic;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.CPCommon;
    using Belvovan.SPAccessCore;
    using Microsoft.SharePoint.Administration;

    public class ComprehensiveUserGroups : PermissionsOperationBase
    {
        /// <summary>
        /// Login names whose AD groups have already been reported, so each user gets them only once.
        /// </summary>
        HashSet<string> adGroupsProcessedUsers = new HashSet<string>();
        /// <summary>
        /// Maps each login to the keys of SharePoint group rows already added, each key being the
        /// site GUID text followed by the group ID, so repeated visits to a site do not duplicate
        /// them.
        /// </summary>
        Dictionary<string, List<string>> processedSPGroups = new Dictionary<string, List<string>>();

        public ComprehensiveUserGroups()
        {
            ProcessCommonAux = false;
            InitUsersGroups = true;
            ProcessLists = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            ReqAllowUnsafeUpdates = true;
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // Report with the following rules:
            // 1.  ADGroups should only be displayed once for each user (nonblank for one row only)
            // 2.  Individual users can have access in multiple SPGroups, thus these should all be shown for the user

            foreach (string strUser in this.trv.lstAux)
            {
                SPUser user = VersionCompatible.FindSPUserInSPWeb(spweb, strUser);

                if (user != null)
                {
                    // Each non-group user gets AD group rows only once.
                    if (!user.IsDomainGroup && adGroupsProcessedUsers.Add(user.LoginName))
                    {
                        GetActiveDirectoryGroupsForUser(user, ref workRow);
                    }

                    // SharePoint groups are checked on every web; duplicates are filtered inside
                    // GetSPGroupsForUser.
                    this.GetSPGroupsForUser(user, ref workRow);
                }
            }
        }

        /// <summary>
        /// adds a row for each sharepoint group the user belongs to
        /// </summary>
        private void GetSPGroupsForUser(SPUser spUser, ref DataRow workRowOrig)
        {
            foreach (SPGroup group in spUser.Groups)
            {
                try
                {
                    // Site collection admins see every group; for anyone else the row is added
                    // only when DoesUserHavePermsToViewMembers returns true for the current user
                    // and this group.
                    bool isUserPartOfADGroup = true;

                    if (!this.trv.isUserSCAdmin)
                    {
                        isUserPartOfADGroup = DoesUserHavePermsToViewMembers(group, trv.sCurrentUser, null);
                    }

                    if (isUserPartOfADGroup)
                    {
                        if (!this.processedSPGroups.ContainsKey(spUser.LoginName))
                        {
                            this.processedSPGroups.Add(spUser.LoginName, new List<string>());
                        }

                        List<string> uniqueTableRowsIgnoringADGroups;
                        this.processedSPGroups.TryGetValue(spUser.LoginName, out uniqueTableRowsIgnoringADGroups);

                        // Key example: site GUID text "abc" and group ID 7 give "abc7"; a second
                        // visit with the same pair adds nothing.
                        if (!uniqueTableRowsIgnoringADGroups.Contains(workRowOrig["SITEGUID"].ToString() + group.ID))
                        {
                            uniqueTableRowsIgnoringADGroups.Add(workRowOrig["SITEGUID"].ToString().Trim() + group.ID);

                            DataRow workRow = trv.RenewRow(workRowOrig, SPLevel.LIST);
                            workRow["USER"] = spUser.LoginName;
                            workRow["DISPLAYNAME"] = spUser.Name;
                            workRow["ADGROUP"] = string.Empty;
                            workRow["SPGROUP"] = group.Name;
                            workRow["SHOWSP"] = 1;
                            workRow.Table.Rows.Add(workRow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one group is traced and the loop continues with the next
                    // group.
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseTimingSwitch, 490);
                }
            }
        }

        /// <summary>
        /// adds a row for each AD group the user is a member of.
        /// </summary>
        private void GetActiveDirectoryGroupsForUser(SPUser spUser, ref DataRow workRowOrig)
        {
            try
            {
                // The login, after DeClaimName, must have the form domain\name; without a
                // backslash, reading index 1 throws, the outer catch traces it, and that user gets
                // no AD rows.
                string[] splittedname = CoreSPCompatible.DeClaimName(spUser.LoginName).Split('\\');
                string domain = splittedname[0];
                string loginname = splittedname[1];

                // Searches the domain's directory for the account whose sAMAccountName equals the
                // escaped login. FindOne returns null when nothing matches, and the resulting
                // exception is likewise caught by the outer handler.
                DirectoryEntry dntry = new DirectoryEntry("LDAP://" + domain);
                DirectorySearcher dsearch = new DirectorySearcher(dntry);
                dsearch.Filter = "(sAMAccountName=" + EscapeLdapFilterValue(loginname) + ")";

                DirectoryEntry dsReturningUser = (dsearch.FindOne()).GetDirectoryEntry();

                if (dsReturningUser.Properties["memberOf"].Count == 0)
                {
                    return;
                }
                else
                {
                    int memberOfCount = dsReturningUser.Properties["memberOf"].Count;

                    for (int index = 0; index < memberOfCount; ++index)
                    {
                        try
                        {
                            string grp = dsReturningUser.Properties["memberOf"][index].ToString();
                            string grpName = string.Empty;

                            // Extracts the group name from its distinguished name.
                            // "CN=Sales,OU=Groups,DC=corp" has no ",CN=", so it is cut at the
                            // first comma to "CN=Sales". "CN=Staff,CN=Users,DC=corp" is cut at the
                            // last ",CN=" to "CN=Staff". Removing "CN=" then leaves Sales or
                            // Staff.
                            if (grp.LastIndexOf(",CN=") <= 0)
                            {
                                grpName = grp.Remove(grp.IndexOf(","));
                            }
                            else
                            {
                                grpName = grp.Remove(grp.LastIndexOf(",CN="));
                            }

                            grpName = grpName.Replace("CN=", string.Empty);

                            DataRow dr = trv.RenewRow(workRowOrig, SPLevel.LIST);
                            dr["DISPLAYNAME"] = spUser.Name;
                            dr["USER"] = spUser.LoginName;
                            dr["ADGROUP"] = grpName.ToString();
                            dr["SPGROUP"] = string.Empty;
                            dr["SHOWAD"] = 1;
                            dr.Table.Rows.Add(dr);
                        }
                        catch (Exception ex)
                        {
                            // A malformed entry skips only that one group; the remaining memberOf
                            // values are still reported.
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseTimingSwitch, 491);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseTimingSwitch, 492);
            }
        }

        /// <summary>
        /// escapes the special characters of a value used in an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();

            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }

            return escaped.ToString();
        }

        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }

        /// <summary>
        /// Same argument layout as the document report: [0] semicolon-separated logins, lowercased;
        /// [1] web GUID; [2] and [3] profile property name and value. An empty first entry returns
        /// null.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Process
            if (sAuxilliary.Length > 1)
            {
                this.trv.sWebGuid = sAuxilliary[1].ToLower();
            }

            // ApplyProfilePropertiesFilter
            if (sAuxilliary.Length > 2)
            {
                this.userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[2]);
            }

            if (sAuxilliary.Length > 3)
            {
                this.userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[3]);
            }

            // return users
            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                List<string> users = new List<string>();

                users.AddRange(sAuxilliary[0].ToLower().Split(';'));

                // Load User ADGroups only for AD Users
                if (InitUsersGroups)
                {
                    this.trv.LoadUserADGroups(users);
                }

                return users;
            }

            return null;
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            UserNameCleaner.CleanLoginNames(ref dt, new List<string> { "User" }, false);
        }
    }
}
