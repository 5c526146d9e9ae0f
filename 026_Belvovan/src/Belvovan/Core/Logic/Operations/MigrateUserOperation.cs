/*
 * Migrates user and AD group accounts on the local SharePoint farm, following a source-to-target
 * login mapping. ProcessFarmOperation walks each mapping entry. Exact names are checked against
 * the rights database through GetUserRightsReader. AD groups go to ActionManager.ManageUsers, and
 * plain users go to MigrateUserAccount, which tries raw and claim-encoded names with
 * SPFarm.MigrateUserAccount. Wildcard entries expand to matching users from the database and from
 * AD group membership, and the text under each '*' is carried into the target. The data and
 * homeFarm fields must be set by ProcessFarmOperation before any helper runs. ProcessJob is a
 * separate path that hands deserialized job parameters to ActionManager.MigrateUsers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using System.Data;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using Microsoft.SharePoint.Administration;
using Belvovan.SPAccessAdmin;
using quaveRex.Logic;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Belvovan.Datalayer;
using System.Text.RegularExpressions;
using System.Linq;
using Belvovan.Core.Logic.Operations.Actions;
using System.DirectoryServices.AccountManagement;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.Operations
{
    public class MigrateUserOperation : OperationBase
    {
        /// <summary>
        /// Mapping and options for the current run, assigned in ProcessFarmOperation.
        /// GetUserRightsReader reads its excludeUsers list, so no query may run before it is set.
        /// The locals named data in DeleteTargetADGroupPermissions and ProcessADGroup shadow this
        /// field.
        /// </summary>
        xcMigrateUserData data;
        SPFarm homeFarm;
        /// <summary>
        /// Created on first use by either AD group helper and then reused for every later group
        /// call in the same run.
        /// </summary>
        ActionManager action;
        /// <summary>
        /// Position of the first '*' in the current wildcard input. It is overwritten for each
        /// entry, and it is -1 when only the output holds a '*'.
        /// </summary>
        int ipstarIndex;
        /// <summary>
        /// Shared parameter table that GetUserRightsReader clears and refills before each query.
        /// </summary>
        Dictionary<string, object> htParams = new Dictionary<string, object>();
        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            data = trv.ActionData as xcMigrateUserData;
            homeFarm = SPFarm.Local;
                // Keys are source logins or patterns, and the values are the matching target
                // logins or patterns.
                foreach (string input in data.migrateUsers.Keys)
                {
                    string output = data.migrateUsers[input];
                    //Either input & output matches the mapping file format or not
                    if (input.IndexOf('*') < 0 && output.IndexOf('*') < 0)
                    {
                        bool bExcludeUserISAD = false;
                        // Queries with the AD group type. Any returned row means the input names
                        // an AD group known to the rights data, so it is routed to group
                        // processing rather than account migration.
                        CPSqlDataReader readerGroups = GetUserRightsReader(input, (short)GlobalDefinitions.eGroupType.AD);
                        if (readerGroups.HasRows)
                        {
                            bExcludeUserISAD = true;                            
                        }
                        readerGroups.Close();

                        if (bExcludeUserISAD) //Exclude ad group
                        {
                            if (data.blnProcessADGrps)
                            {
                                // When removal is requested, the target group's current
                                // permissions are processed first, before the source group's are
                                // copied onto it.
                                if (data.blnRemovePermOfTargetAcc)
                                {
                                    DeleteTargetADGroupPermissions(output);
                                }
                                ProcessADGroup(input, output);
                            }
                            else
                            {
                                // Group entries are only reported, not migrated, while AD group
                                // processing is switched off.
                                WriteTaskDetail(input + xcAdminResources.ProcessADGroup);
                            }
                        }
                        else if (!data.blnRemovePermOfTargetAcc && DoesUserHasAnyPermissions(output))
                        {
                            // The target already holds permissions and removal was not requested,
                            // so this pair is reported and left unmigrated.
                            WriteTaskDetail(xcAdminResources.ExistTargetUser + output + ". " + input + xcAdminResources.NotMigrated);
                        }
                        else
                        {
                            MigrateUserAccount(input, output, data.blnVerifySid);
                        }
                    }
                    else   //Either input & output matches the mapping file Pattern
                    {
                        ipstarIndex = input.IndexOf('*');
                        // The matched list combines direct user matches from the database with
                        // members of known AD groups whose names fit the pattern.
                        List<string> matcheduserList = GetMatchedUsers(input);
                        int maxusers = Common.GetMaxUsersForActions();
                        // Exceeding the limit skips the whole entry. Because of the check before
                        // ProcessADGroups, its AD groups are skipped too.
                        if (matcheduserList.Count > maxusers)
                        {
                            WriteTaskDetail(string.Format("The number of users ({0}) has exceeded the allowable threshold of {1}", matcheduserList.Count, maxusers));
                        }
                        else
                        {
                            if (matcheduserList.Count > 0)
                            {
                                // Executing Migrate user on each input user.
                                foreach (string ipUser in matcheduserList)
                                {
                                    // Every '*' in the output pattern is replaced with text that
                                    // Common.GetReplaceString derives from this user, the input
                                    // pattern and the star position.
                                    string opUser = output.Replace("*", Common.GetReplaceString(input, ipstarIndex, ipUser));

                                    if (!data.blnRemovePermOfTargetAcc && DoesUserHasAnyPermissions(opUser))
                                    {
                                        WriteTaskDetail(xcAdminResources.ExistTargetUser + opUser + ", " + ipUser + xcAdminResources.NotMigrated);
                                    }
                                    else
                                    {
                                        MigrateUserAccount(ipUser, opUser, data.blnVerifySid);
                                    }
                                }
                            }
                            else
                            {
                                WriteTaskDetail(xcAdminResources.NoMatchingUserFound + input);
                            }
                        }

                        //Process ADGroups
                        if (data.blnProcessADGrps && matcheduserList.Count <= maxusers)
                        {
                            // AD groups matching the pattern are handled here on their own, even
                            // when no user matched.
                            ProcessADGroups(input, output, ipstarIndex);
                        }
                    }
                }
            // Closes the MAIN connection that GetUserRightsReader opens on each query.
            trv.DBManager.CloseConnectionIfExists("MAIN");
            // Returns true whenever the loop completes. Per-account migration failures are written
            // as task details instead of being thrown.
            return true;
        }

        /// <summary>
        /// True when the user query returns at least one row for this name. Both exit paths close
        /// the reader.
        /// </summary>
        bool DoesUserHasAnyPermissions(string user)
        {
            CPSqlDataReader readerUsers = GetUserRightsReader(user, (short)GlobalDefinitions.eGroupType.None);
            if (readerUsers.HasRows)
            {
                readerUsers.Close();
                return true;
            }
            readerUsers.Close();
            return false;
        }

        /// <summary>
        /// Sends the target group as the only source, with no usersto, through
        /// ActionManager.ManageUsers. The call is made at farm scope with the replicate and
        /// full-scope flags set.
        /// </summary>
        void DeleteTargetADGroupPermissions(string targetGroup)
        {
            if (action == null)
            {
                action = new ActionManager();
            }
            UsrMgrData data = new UsrMgrData();
            data.usersfrom = new List<string> { targetGroup };
            data.blnReplicate = true;
            data.blnFullScope = true;
            action.ManageUsers("MigrateUser", trv.taskID, targetGroup, homeFarm.Id.ToString(), "FARM", SPAccessC.GetUserName(), data);
        }

        /// <summary>
        /// Every AD group row that matches the input pattern gets its own target. That target is
        /// built by substituting the group name into the output pattern, and the pair then goes
        /// through the same remove-then-copy steps as an exact group entry.
        /// </summary>
        void ProcessADGroups(string ipString, string opString, int ipStarIndex)
        {
            CPSqlDataReader readerGroups = GetUserRightsReader(ipString, (short)GlobalDefinitions.eGroupType.AD);
            //Assuming: there will be a single AD group mapped to a Target account.  
            //If there are muliple, the second one will be exceuted for same target effectvely the same as a single.
            if (readerGroups.HasRows)
            {
                while (readerGroups.Read())
                {
                    string key = readerGroups["USER"].ToString();
                    string op = opString.Replace("*", Common.GetReplaceString(ipString, ipStarIndex, key));
                    if (data.blnRemovePermOfTargetAcc)
                    {
                        DeleteTargetADGroupPermissions(op);
                    }
                    ProcessADGroup(key, op);
                }
            }
            readerGroups.Close();
        }

        /// <summary>
        /// Copies the source group's permissions onto a single target login through ActionManager
        /// at farm scope. The operation name "MigrateUser" and the current user's name are passed
        /// through.
        /// </summary>
        private void ProcessADGroup(string srcGroup, string tgtGroup)
        {
            List<string> groupsKeys = new List<string> { srcGroup };
            List<CPUserEntity> users = new List<CPUserEntity> { new CPUserEntity() { Login = tgtGroup } };
            if (action == null)
            {
                action = new ActionManager();
            }
            UsrMgrData data = new UsrMgrData();
            data.usersfrom = groupsKeys;
            data.usersto = users;
            data.blnReplicate = true;
            data.blnFullScope = true;
            action.ManageUsers("MigrateUser", trv.taskID, srcGroup, homeFarm.Id.ToString(), "FARM", SPAccessC.GetUserName(), data);
        }

        /// <summary>
        /// Direct database matches come first. AD-derived names follow, minus any name already
        /// matched directly.
        /// </summary>
        List<string> GetMatchedUsers(string ipPattern)
        {
            List<string> users = new List<string>();
            //Get Matched Users
            CPSqlDataReader readerUsers = GetUserRightsReader(ipPattern, (short)GlobalDefinitions.eGroupType.None);
            while (readerUsers.Read())
            {
                users.Add(readerUsers["USER"].ToString());
            }
            readerUsers.Close();

            //Get Matched Users from ADGroup
            List<string> grpusers = GetMatchedADGroupUsers(ipPattern);
            if (grpusers != null)
            {
                // This removes only AD names that are already in the direct list. A member found
                // in two AD groups still appears twice.
                grpusers.RemoveAll(delegate(string guser)
                {
                    return users.Contains(guser);
                });
                users.AddRange(grpusers);
            }
            return users;
        }


        /// <summary>
        /// Returns null when the database holds no AD groups, which GetMatchedUsers checks for.
        /// Otherwise it returns the members of every known AD group whose names match the pattern.
        /// </summary>
        List<string> GetMatchedADGroupUsers(string ipPattern)
        {
            List<string> groupUsers = null;
            //Group Level traversing

            //Gets Groups with AD extension
            CPSqlDataReader readerGroups = GetUserRightsReader("*", (short)GlobalDefinitions.eGroupType.AD);
            if (readerGroups.HasRows)
            {
                groupUsers = new List<string>();
                string userPattern = PermissionsCommon.WildcardUserPattern(ipPattern);
                while (readerGroups.Read())
                {
                    bool notused = false;
                    // IN AD Level recursion is not supported
                    //External group recursion not supported in AD
                    IEnumerable<string> checkUser = ActDirGroupUser.GetADGroupUsers(readerGroups["USER"].ToString(), false, ref notused)
                        .Where(user => Regex.IsMatch(user.Replace("\\", ""), userPattern, RegexOptions.IgnoreCase));
                    groupUsers.AddRange(checkUser);
                }
            }
            readerGroups.Close();
            return groupUsers;
        }
        
        /// <summary>
        /// Opens the MAIN connection on each call and runs GET_MATCHED_USERS. The pattern is
        /// lowercased and each '*' becomes '%', so "Domain\J*" is sent as "domain\j%". The isGroup
        /// value selects users (None) or AD groups (AD), and the caller must close the returned
        /// reader.
        /// </summary>
        CPSqlDataReader GetUserRightsReader(string pattern, short isGroup)
        {
            CommonC.OpenAdminConnection("MAIN", trv.DBManager);
            htParams.Clear();
            htParams.Add("@PATTERN", pattern.ToLower().Replace('*', '%'));
            htParams.Add("@ISGROUP", isGroup);
            htParams.Add("@EXCLUDEUSERS", data.excludeUsers);
            htParams.Add("@FARMGUID",homeFarm.Id);
            return trv.DBManager.GetDatareader("MAIN", "SQL", "GET_MATCHED_USERS", htParams);
        }

        /// <summary>
        /// Attempts every name pair from GetClaimsUserNames in order, first the raw pair and then
        /// the claim-encoded pair. A failure on one pair is logged and does not stop the next
        /// attempt.
        /// </summary>
        void MigrateUserAccount(string oldLogin, string newLogin, bool enforceSidHistory)
        {
            List<string[]> userdata = GetClaimsUserNames(oldLogin, newLogin);
            foreach (string[] sparray in userdata)
            {
                string srcUser = sparray[0];
                string tgtUser = sparray[1];
                try
                {
                    // Runs the farm migration under elevated privileges. Access-denied errors are
                    // reported as a partial success, and any other exception as a failure.
                    xcSecurity.RunWithElevatedPrivileges(() => homeFarm.MigrateUserAccount(srcUser, tgtUser, enforceSidHistory));
                    WriteTaskDetail(srcUser + xcAdminResources.MigratedTo + tgtUser);
                }
                catch (UnauthorizedAccessException ex)
                {
                    WriteTaskDetail(string.Format(xcAdminResources.MigrationParitialSuccessful, srcUser, tgtUser, Common.GetExceptionString(ex)));
                }
                catch (Exception ex)
                {
                    WriteTaskDetail(xcAdminResources.MigrationNotSuccessful + srcUser + xcAdminResources.To + tgtUser + "  :" + Common.GetExceptionString(ex));
                }
            }
        }

        /// <summary>
        /// Returns two pairs: the logins as given, and their claim forms. If normalization yields
        /// nothing, a name that resolves to an AD group SID becomes a Windows group claim. Other
        /// names are encoded by ConvertToWindowsOrFormsClaim, which can return an empty string.
        /// </summary>
        List<string[]> GetClaimsUserNames(string source, string target)
        {
            List<string[]> userlist = new List<string[]> { new string[]{source,target}, new string[]{string.Empty,string.Empty} };

            string migrateSource = userlist[1][0] = CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, source);
            string migrateTarget = userlist[1][1] = CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, target);

            if(string.IsNullOrEmpty(migrateSource)) {
                string groupsid = GetSidFromGroup(source);
                migrateSource = ConvertToWindowsOrFormsClaim(string.IsNullOrEmpty(groupsid) ? source : groupsid, !string.IsNullOrEmpty(groupsid));
                userlist[1][0] = migrateSource;
            }

            if(string.IsNullOrEmpty(migrateTarget)) {
                string groupsid = GetSidFromGroup(target);
                migrateTarget = ConvertToWindowsOrFormsClaim(string.IsNullOrEmpty(groupsid) ? target : groupsid, !string.IsNullOrEmpty(groupsid));
                userlist[1][1] = migrateTarget;
            }
            return userlist;
        }

        /// <summary>
        /// For a group the input is a SID. For anything else, a name with ':' is read as a forms
        /// login, so "members:alice" becomes "i:0#.f|members|alice". Only the first two parts are
        /// used, and a name that is neither a forms nor a Windows account yields an empty string.
        /// </summary>
        private string ConvertToWindowsOrFormsClaim(string input, bool isGroup)
        {
            if (isGroup)
            {
                return string.Format("c:0+.w|{0}", input);
            }
            else
            {
                if (input.Contains(":")) //Forms Authentication
                {
                    string[] parts = input.Split(':');
                    return string.Format("i:0#.f|{0}|{1}", parts[0], parts[1]);
                }
                else if (CoreSPCompatible.IsWindowsAccount(input))
                {
                    return CoreSPCompatible.GetEncodedClaimUser(input);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless the name is a known AD group in the rights data, has the
        /// "domain\group" form, and resolves to a principal with a SID. Exceptions are traced and
        /// also give an empty string.
        /// </summary>
        string GetSidFromGroup(string input)
        {
            string sid=string.Empty;
            try
            {
                bool bExcludeUserISAD = false;
                CPSqlDataReader readerGroups = GetUserRightsReader(input, (short)GlobalDefinitions.eGroupType.AD);
                if (readerGroups.HasRows)
                {
                    bExcludeUserISAD = true;
                }
                readerGroups.Close();
                if (bExcludeUserISAD)
                {                  
                    System.Security.Principal.SecurityIdentifier sId = null;
                    string domain = null;
                    string adGroup = null;
                    // Only the first two backslash-separated parts are used as the domain and the
                    // group name.
                    string[] groups = input.Split('\\');
                    if (groups.Length > 1)
                    {
                        domain = groups[0];
                        adGroup = groups[1];
                        PrincipalContext context = null;
                        StringBuilder errBuilder = new StringBuilder();
                        Principal group = ActDirGroupUser.GetUser(domain, adGroup, false, ref context, ref errBuilder, false);
                        sId = group != null ? group.Sid : null;

                        if (sId != null)
                        {
                            sid = sId.ToString();
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                // an issue occurred obtaining the SID for the AD Group
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Could not obtain Sid for AD Group.  Reason: " + ex.Message, Traverse.TraverseDetailsSwitch, 370);
            } 

            return sid;
        }

        /// <summary>
        /// Records a message against the current task for the home farm, tagged with the
        /// ProfileChange audit event type.
        /// </summary>
        void WriteTaskDetail(string msg)
        {
            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, homeFarm, msg, false, trv, SPAuditEventType.ProfileChange);
        }
        /// <summary>
        /// Job path. It rebuilds the migrate settings from the job's parameter XML and applies the
        /// tree selection to them. It then runs the migration through a new ActionManager for the
        /// common node and copies any warnings into the job status.
        /// </summary>
        public override void ProcessJob(string TaskID, xcJobDataContract job, System.Collections.Generic.List<PTTreeNode> selection, PTTreeNode common)
        {
            
            ActionManager am = new ActionManager();
            xcMigrateUserData action = CoreCommon.DeserializeXMLToObject<xcMigrateUserData>(job.sParmXml);
            Scheduling.SchedulingCommon.UpdateActionData(job, selection, action);
            am.MigrateUsers(TaskID, job.sUser, action, common.guid.ToString(), common.type, true);
            job.sStatus = action.sWarnings;
        }        
    }

}
