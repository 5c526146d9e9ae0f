/*
 * Builds a farm-wide, deduplicated set of permitted users and writes its size into the report.
 * ProcessFarmOperation creates the shared dictionary, so it has to run before the site,
 * web-application, list and web steps that read or add to it. PostProcessReportData reads the
 * dictionary at the end. Users come from several sources: site collection admins, a database query
 * passed to InactiveUsersOperation.FindUsers, and list role assignments, where domain groups are
 * expanded through Active Directory. Keys are lowercased login names, and the first entry added
 * for a key is kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public class PermittedUsersOperation : OperationBase
    {
        /// <summary>
        /// This static switch controls which WriteTrace calls in this class are emitted, from
        /// verbose user lists down to error messages.
        /// </summary>
        public static TraceSwitch PermittedUsersSwitch = new TraceSwitch("PermittedUsersSwitch", "PermittedUsers Operation");

        /// <summary>
        /// Keyed by lowercased login name. It is null until ProcessFarmOperation runs, and is
        /// shared by every processing step of this instance.
        /// </summary>
        private Dictionary<string, UserName> dictAllowedUsers;

        public PermittedUsersOperation()
        {
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Reads the web guid from the first argument and the list guid from the second, when
            // given.
            if (sAuxilliary.Length > 0)
            {
                trv.sWebGuid = sAuxilliary[0];

                // The second argument is optional. A non-empty list guid turns on list processing,
                // which also makes ProcessWebReports skip its per-web totals.
                if (sAuxilliary.Length >= 2)
                {
                    trv.sListGuid = sAuxilliary[1];

                    if (!string.IsNullOrEmpty(trv.sListGuid))
                    {
                        ProcessLists = true;
                    }
                }
            }
            return null;
        }

        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            // Replacing the dictionary here resets the count, so each farm pass starts from zero
            // users.
            dictAllowedUsers = new Dictionary<string, UserName>();
            return true;
        }

        /// <summary>
        /// ProcessSiteCollectionReport
        /// site only reports.
        /// </summary>
        public override bool ProcessSiteCollectionReport(SPSite site, ref DataRow workRow, SPLevel level)
        {
            SPWeb web = null;
            // The using block disposes the opened web when it ends. SiteUsers covers the whole
            // site collection, not just this web.
            using (web = site.OpenWeb())
            {
                try
                {
                    foreach (SPUser u in web.SiteUsers)
                    {
                        // The per-user try logs a failing user and moves on to the next one. The
                        // outer catch handles failures while enumerating SiteUsers itself.
                        try
                        {
                            if (u.IsSiteAdmin)
                            {
                                string strLoginName = u.LoginName.ToLower();
                                if (!CoreCommon.IsBuiltin(strLoginName) && !strLoginName.StartsWith(@"sharepoint\system"))
                                {
                                    var userName = new UserName(u.LoginName, u.Name, false);
                                    if (!dictAllowedUsers.ContainsKey(u.LoginName.ToLower()))
                                    {
                                        dictAllowedUsers.Add(u.LoginName.ToLower(), userName);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            var msg = "PermittedUsersOperation " + site.Url.ToString() + "; Exception: " + ex.ToString();
                            LoggingUtil.WriteTrace(TraceLevel.Error, msg, PermittedUsersSwitch, 540);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var msg = "PermittedUsersOperation " + site.Url.ToString() + "; Exception: " + ex.ToString();
                    LoggingUtil.WriteTrace(TraceLevel.Error, msg, PermittedUsersSwitch, 541);
                }
            }
            // Returns false in every case, after the admins have been gathered.
            return false;
        }

        public override bool ProcessWebApplicationOperation(SPWebApplication spWA, ref DataRow workRow, SPLevel level)
        {
            // htGroups, sUsersPermitted and bException only exist to satisfy FindUsers' ref
            // parameters. None of them is examined after the call.
            var htGroups = new Dictionary<string, string>();
            var htParm = new Dictionary<string, object>();
            string sUsersPermitted = string.Empty;
            bool bException = false;

            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Belvovan.Datalayer.xcDataManager pdm = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");

                // The web application id and farm id fill the parameters of the named query
                // PROPERTY_WAPUSERS_PERMITTED_TOTAL.
                htParm.Add("@GUID", spWA.Id.ToString());
                htParm.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());

                string strSQL = string.Empty;
                strSQL = pdm.getSQL("SQL_Reports", "PROPERTY_WAPUSERS_PERMITTED_TOTAL", htParm);

                var dr = pdm.GetDatareader("MAIN", strSQL);

                // The reader and the shared dictionary are handed to FindUsers by reference. The
                // method returns true whatever bException ends up as.
                InactiveUsersOperation.FindUsers(ref dictAllowedUsers, ref htGroups, htParm, ref sUsersPermitted, ref bException, dr);
            });

            return true;
        }

        public override void ProcessListReport(SPList list, ref DataRow workRow)
        {
            // Each list adds its role-assignment members to the same farm-wide set, so a user
            // permitted on several lists is counted once.
            GetListPermissions(list, dictAllowedUsers);
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // Runs only when no list guid was supplied. The web's id, its site and web application
            // ids, and the WEBGUID column name select what GetTotalPermittedUsers totals.
            if (!ProcessLists)
            {
                string strWebGuidName = "xcTopHierarchy.WEBGUID";
                string permUsers = string.Empty;
                InactiveUsersOperation.GetTotalPermittedUsers(strWebGuidName, spweb.ID.ToString(), spweb.Site.ID.ToString(),
                    ref permUsers, spweb.Site.WebApplication.Id.ToString(), dictAllowedUsers);

                // permUsers is filled by the call above and is used only in this trace message.
                string trace = "PermittedUsers: processing website '" + Common.GetDisplayName(spweb, false) + "'; users list: " + permUsers;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, trace, PermittedUsersSwitch);
            }
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            // Writes to the first row. The table must therefore have at least one row and the
            // columns TPermitted, FARMGUID and FARMNAME.
            dt.Rows[0]["TPermitted"] = dictAllowedUsers.Count.ToString();
            dt.Rows[0]["FARMGUID"] = SPAccessC.GetFarmId().ToString();
            dt.Rows[0]["FARMNAME"] = Common.getFarmObject().sName;

            if (dictAllowedUsers.Count > 0)
            {
                // Joins display names with commas, e.g. two entries named "A" and "B" give "A,B".
                // Members added from domain groups without a known display name contribute empty
                // names.
                List<string> stringList = dictAllowedUsers.Keys.Select(key => dictAllowedUsers[key].Name.ToString()).ToList();
                var userNamesString = string.Join(",", stringList.ToArray());
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Permitted Users (total " + dictAllowedUsers.Count.ToString() + ") : " + userNamesString, PermittedUsersSwitch);
            }
        }

        // Get users within domain group
        public void AddDomainGroupUsers(SPUser u, Dictionary<string, UserName> dictAllowedUsers)
        {
            List<string> dgroupusers = null;
            bool bException = false;
            Dictionary<string, string> dictDLUsers = new Dictionary<string, string>();

            // Expands the group by its Name. dictDLUsers is filled with display names keyed by the
            // logins as returned, not lowercased.
            dgroupusers = ActDirGroupUser.GetADGroupUsers(u.Name.ToString(), true, ref bException, dictDLUsers);
            // When the lookup reports an exception, the error is logged with the returned count
            // and none of the group's members are added.
            if (bException == true)
            {
                var msg = "AddDomainGroupUsers: User -" + u.Name.ToString() + (dgroupusers == null ? "0 groupusers" : dgroupusers.Count.ToString() + " groupusers");
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, PermittedUsersSwitch, 543);
                return;
            }

            foreach (string dgroupUser in dgroupusers)
            {
                // Deduplicates on the lowercased login, but looks up the display name with the
                // original casing, because dictDLUsers keys are not lowercased.
                if (!dictAllowedUsers.ContainsKey(dgroupUser.ToLower()))
                {
                    string displayName = "";
                    if (dictDLUsers.ContainsKey(dgroupUser))
                    {
                        displayName = dictDLUsers[dgroupUser];
                    }
                    var userName = new UserName(dgroupUser, displayName, false);
                    dictAllowedUsers.Add(dgroupUser.ToLower(), userName);
                }
            }

        }

        public void GetListPermissions(SPList splist, Dictionary<string, UserName> dictAllowedUsers)
        {
            // A single try wraps the whole loop, so one exception stops the remaining assignments
            // of this list. Users added before it stay in the dictionary.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    foreach (SPRoleAssignment spRoleAssignment in splist.RoleAssignments)
                    {
                        if (spRoleAssignment.Member is SPGroup)
                        {
                            foreach (SPUser u in ((SPGroup)spRoleAssignment.Member).Users)
                            {
                                // Domain groups nested inside a SharePoint group are expanded to
                                // their Active Directory members instead of being counted as one
                                // user.
                                if (u.IsDomainGroup)
                                {
                                    AddDomainGroupUsers(u, dictAllowedUsers);
                                }
                                else if (u != null)
                                {
                                    string strLoginName = u.LoginName.ToLower();
                                    if (!CoreCommon.IsBuiltin(strLoginName) && !strLoginName.StartsWith(@"sharepoint\system"))
                                    {
                                        var userName = new UserName(u.LoginName, u.Name, false);
                                        if (!dictAllowedUsers.ContainsKey(u.LoginName.ToLower()))
                                        {
                                            dictAllowedUsers.Add(u.LoginName.ToLower(), userName);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Users
                            if (((SPUser)(spRoleAssignment.Member)).IsDomainGroup)
                            {
                                // A direct member that is not a SharePoint group is treated as a
                                // user, and a domain-group account is expanded the same way as in
                                // the group branch.
                                AddDomainGroupUsers(((SPUser)(spRoleAssignment.Member)), dictAllowedUsers);
                            }
                            else if (spRoleAssignment.Member is SPUser)
                            {
                                string strLoginName = ((SPUser)spRoleAssignment.Member).LoginName.ToLower();
                                if (!CoreCommon.IsBuiltin(strLoginName) && !strLoginName.StartsWith(@"sharepoint\system"))
                                {
                                    // Unlike the other branches, UserName receives the already
                                    // lowercased login here, so these entries store the login in
                                    // lowercase.
                                    var userName = new UserName(strLoginName, ((SPUser)spRoleAssignment.Member).Name, false);
                                    if (!dictAllowedUsers.ContainsKey(strLoginName.ToLower()))
                                    {
                                        dictAllowedUsers.Add(((SPUser)spRoleAssignment.Member).LoginName.ToLower(), userName);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception text is logged, without the list's name or URL.
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), PermittedUsersSwitch, 544);
                }
            });
        }

    }
}
