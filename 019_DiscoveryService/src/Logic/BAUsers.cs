/*
 * Discovers business administrators and records their admin access for the local farm. ProcessTask
 * runs three steps in a fixed order. PopulateBusinessAdminLists builds the admin login and AD
 * group lists. PreProcessTask opens the data access object and makes sure each listed login has a
 * discovered-user record. PostProcessTask then runs a series of farm-wide access updates that use
 * those lists. The lists and the UserIds map are instance state filled by the earlier steps and
 * read by the later ones, and any exception skips the remaining steps and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace DiscoveryService.Logic
{
    class BAUsers : IDiscoveryTask
    {
        #region properties based on data from framework called from program.cs

        /// <summary>
        ///  configuration database needed for framework
        /// </summary>
        public string DatabaseConnectionString { get; set; }
        /// <summary>
        /// framework data access object
        /// </summary>
        public DataAccessObject _DAO { get; set; }

        public Guid TaskId { get; set; }
        public int QueueId { get; set; }

        #endregion
        #region properties

        /// <summary>
        /// a place to throw status messages
        /// </summary>
        private List<string> JobResults { get; set; }
        /// <summary>
        /// Flags determine what functions should be processed
        /// </summary>

        private bool processADGroupBAdmins { get; set; }


        /// <summary>
        /// Maps lowercase login names to discovered-user ids; it is reloaded in PreProcessTask
        /// after new users are created, so members added in this run can be found.
        /// </summary>
        private Dictionary<string, int> UserIds { get; set; }
        /// <summary>
        /// Deduplicated logins and AD group names that receive business admin rights; filled by
        /// PopulateBusinessAdminLists.
        /// </summary>
        private List<string> BAUserList { get; set; }
        /// <summary>
        /// Maps each lowercase AD group name to the member logins it contributes.
        /// </summary>
        private Dictionary<string, List<string>> BAGroupUserList { get; set; }

        #endregion
        #region Processes

        #region result related
        /// <summary>
        /// return any result if wanted
        /// </summary>
        /// <returns></returns>
        public List<string> GetTaskResults()
        {
            return JobResults;
        }


        #endregion
        #region Framework - PreProcess,ProcessTask,PostProcess

        public void Dispose()
        {
            _DAO.Dispose();
        }

        /// <summary>
        /// Prepare of any startup requirements before processing
        /// </summary>
        public void PreProcessTask()
        {
            JobResults = new List<string>();
            
            // _DAO is created here, so Dispose and PostProcessTask depend on this step having run.
            _DAO = new DataAccessObject(DatabaseConnectionString);

            UserIds = _DAO.GetDiscoveredUsers();
            // The count before additions is kept so the log can report how many users were
            // created: for example, 120 before and 125 after logs 5.
            var count = UserIds.Count;

            _DAO.GetNewCPUsers();

            // BAUserList must already be filled by PopulateBusinessAdminLists, which ProcessTask
            // calls first.
            foreach(var loginName in BAUserList)
            {
                AddUserId(loginName.ToLower());
            }


            // Reloaded so that the ids of users created above are available to
            // AddvelsaRaAccessUsersForADGroup.
            UserIds = _DAO.GetDiscoveredUsers();
            var postAdd = UserIds.Count;
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total users added: {0}", postAdd - count), TraceSwitches.BAUsers);

            processADGroupBAdmins = Conversions.xc2Bool(SharePointHelper.getAppSettings("ProcessADGroupBAdmins"));
        }


        public void ProcessTask()
        {
            Log.Instance.WriteTrace(TraceLevel.Verbose, "Start of Process Business Admins", TraceSwitches.BAUsers);
            // If any step throws, the later steps are skipped and the error is only logged, so the
            // task still ends normally.
            try
            {
                // The order matters: PreProcessTask iterates BAUserList, and PostProcessTask uses
                // _DAO and UserIds, which PreProcessTask sets.
                PopulateBusinessAdminLists();
                PreProcessTask();
                PostProcessTask();
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Process ControlPoint Users: {0}", ex.Message), TraceSwitches.BAUsers);
            }
            Log.Instance.WriteTrace(TraceLevel.Verbose, "End of Process Business Admin Users", TraceSwitches.BAUsers);
        }

        private void PostProcessTask()
        {
            var count = 0;
            //Set Admin Access where Site Collection Admin = 1
            count = _DAO.UpdateAdminNoSiteAdminAccessForFarm(SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access with no SC site admin rights updated for Farm: {0}", count), TraceSwitches.BAUsers);
            count = _DAO.UpdateAdminNoAccessForFarm(SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access with no SC admin rights updated for Farm: {0}", count), TraceSwitches.BAUsers);

            // Skipped when the list is empty; otherwise the join would send a single empty
            // literal, N''.
            if (BAUserList.Count > 0)
            {
                _DAO.UpdateQueueMessage(QueueId, string.Format("Processing BA User List for {0} users", BAUserList.Count));
                // Builds a SQL list of Unicode literals with each single quote doubled, so
                // ["dom\a", "o'b"] becomes N'dom\a',N'o''b'.
                var userList = "N'" + string.Join("',N'", BAUserList.Select(u => u.Replace("'", "''")).ToArray()) + "'";
                // Any doubled backslash collapses to a single one, so dom\\a becomes dom\a.
                userList = userList.Replace("\\\\", "\\");
                count = _DAO.UpdateUserRightsForBA(SharePointHelper.FarmId, userList);
                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("{0} user rights updated for Site Admin Rights: {1}", count, userList), TraceSwitches.BAUsers);
            }
            if (BAGroupUserList.Count > 0)
            {
                foreach (var kvp in BAGroupUserList)
                {
                    var userList = "N'" + string.Join("',N'", kvp.Value.Select(u => u.Replace("'", "''")).ToArray()) + "'";
                    userList = userList.Replace("\\\\", "\\");
                    var adGroup = kvp.Key.Replace("\\\\", "\\");
                    _DAO.UpdateQueueMessage(QueueId, string.Format("Processing BA Ad Group Users for {0}", adGroup));
                    // Access rows for the members are inserted first, and then the group-wide
                    // update runs with the same member list.
                    AddvelsaRaAccessUsersForADGroup(adGroup, kvp.Value);
                    count = _DAO.UpdateAdminAccessForBAMembers(SharePointHelper.FarmId, adGroup, userList);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("{0} Admin access rights updated for BA Group {1} and members: {2}", count, adGroup, userList), TraceSwitches.BAUsers);
                }
            }
            // These farm-wide updates run only after the per-user and per-group updates above.
            count = _DAO.UpdateSiteAdminAccessForFarm(SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access with SC site admin rights updated for Farm: {0}", count), TraceSwitches.BAUsers);
            count = _DAO.UpdateAdminAccessForFarm(SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access with SC admin rights updated for Farm: {0}", count), TraceSwitches.BAUsers);
            count = _DAO.AddToAdminAccessForFarm(SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access with SC rights Added for Farm: {0}", count), TraceSwitches.BAUsers);
        }

       

        #endregion
        #endregion

        /// <summary>
        /// Inserts an admin access row for each group member that already has a discovered-user id,
        /// matched by lowercase login; members without an id are skipped. The counts returned by
        /// the inserts are summed for the log.
        /// </summary>
        private void AddvelsaRaAccessUsersForADGroup(string adgroup, List<string> GroupMembers)
        {
            var count = 0;
            foreach (var lower in GroupMembers)
            {
                if (UserIds.ContainsKey(lower.ToLower()))
                {
                    var id = UserIds[lower.ToLower()];
                    count += _DAO.InsertAdminAccessForBAMembers(SharePointHelper.FarmId, adgroup.ToLower(), id);
                }
            }
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access records Added for AD group {0}: {1}", adgroup, count), TraceSwitches.BAUsers);
        }

        /// <summary>
        /// Add a ID to the CPUsers table and get its unique ID
        /// </summary>
        /// <param name="loginName">loginname to add</param>
        /// <returns></returns>
        private bool AddUserId(string loginName)
        {
            //add the item if it doesnot already exist            
            var sLower = loginName.ToLower();

            // Built-in accounts are never created as users.
            if (IncludeCPAdmin(sLower))
            {
                _DAO.UpdateQueueMessage(QueueId, string.Format("Processing user {0}", sLower));
                try
                {
                    // A user record is created only when the lookup returns a negative id; an
                    // exception for one login is swallowed, so the rest of the list continues.
                    if (_DAO.GetDiscoverdUserId(sLower) < 0)
                    {
                        _DAO.CreateDiscoveryUser(sLower);
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Expects an already lowercased login and rejects anything starting with "sharepoint\",
        /// "nt authority\" or "all authenticated": "nt authority\system" is excluded, while
        /// "corp\ann" is kept.
        /// </summary>
        private bool IncludeCPAdmin(string lower)
        {
            return (!lower.StartsWith(@"sharepoint\")
                    && !lower.StartsWith(@"nt authority\")
                    && !lower.StartsWith(@"all authenticated")
                );
        }

        /// <summary>
        /// Rebuilds both lists from the business admin users. A domain group adds its own name and
        /// all its members to BAUserList and becomes a key in BAGroupUserList. An individual user
        /// adds their own login and every AD group they belong to, and is listed as a member under
        /// each of those groups.
        /// </summary>
        private void PopulateBusinessAdminLists()
        {
            BAUserList = new List<string>();
            BAGroupUserList = new Dictionary<string, List<string>>();
            // Get ContrlPoint Administrators and their roles
            List<CPUserDetails> BusinessAdmins = SharePointHelper.GetBusinessAdminUsers();
            foreach (var b in BusinessAdmins)
            {
                var userLogin = "";
                if (b.IsDomainGroup)
                {
                    userLogin = AccessableObjects.DeClaimName(b.LoginName).ToLower();
                    var userList = ActiveDirectoryHelper.GetMembersOfAdGroup(userLogin, null);
                    // When the same group appears twice, its member lists are merged by union
                    // rather than replaced.
                    BAGroupUserList[userLogin] = BAGroupUserList.ContainsKey(userLogin) ? BAGroupUserList[userLogin].Union(userList).ToList() : userList;
                    foreach (var l in userList)
                    {
                        if (!BAUserList.Contains(l))
                        {
                            BAUserList.Add(l);
                        }
                    }
                }
                else
                {
                    userLogin = AccessableObjects.DeClaimName(b.LoginName).ToLower();
                    var ADGroups = ActiveDirectoryHelper.GetAdGroupsForUser2(userLogin);
                    if (ADGroups.Count > 0)
                    {
                        // Group names are lowercased so that they match the keys created for
                        // domain groups above.
                        ADGroups = ADGroups.ConvertAll<string>(d => d.ToLower());
                        foreach (var g in ADGroups)
                        {
                            if (!BAUserList.Contains(g))
                            {
                                BAUserList.Add(g);
                            }
                            if (!BAGroupUserList.ContainsKey(g))
                            {
                                BAGroupUserList.Add(g, new List<string>());
                            }
                            var adInfo = BAGroupUserList[g];
                            if (!adInfo.Contains(userLogin))
                            {
                                adInfo.Add(userLogin);
                            }
                            BAGroupUserList[g] = adInfo;
                        }
                    }
                }
                // The admin's own login, whether a group or a user, is always added.
                if (!BAUserList.Contains(userLogin))
                {
                    BAUserList.Add(userLogin);
                }
            }
        }
    }
}
