/*
 * Counts the distinct users who can reach a SharePoint farm and records the total. Web application
 * policies (server object model only) and the site users of each web feed the shared siteUsers
 * set, and domain groups are expanded into their members, with expanded groups tracked in
 * AdGroups. Once an everyone-style principal with access is found, everyoneHasPermission stops all
 * further collection, and the total becomes a count of all AD users instead. PostProcessAction
 * must run after traversal: PostProcess fixes farmUserCount, stores a serialized FarmUserCountInfo
 * stamp carrying the previous count and sends telemetry, then the task log gets a summary and the
 * user list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Runtime.Serialization.Formatters.Binary;

using System.IO;

using quaveRex.Logic.CommonProcessing;

using galsaRio.Logic;
using static galsaRio.Logic.Traverse;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Belvovan.Core.Logic.Scheduling;

using Belvovan.CPCommon;
using Belvovan.Core.Logic.Meter;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Belvovan.Datalayer;

namespace Belvovan.Core.Logic.Operations.Actions
{
    public class GetFarmUserCountOperation : OperationBase
    {
        /// <summary>
        /// Stays zero until PostProcess sets it, so PostProcessAction must call PostProcess before
        /// writing the total.
        /// </summary>
        int farmUserCount = 0;
        /// <summary>
        /// Holds declaimed, lowercased login names, so a user seen on many webs or through several
        /// groups is counted once; PostProcess replaces it with an empty set when everyone access
        /// was found.
        /// </summary>
        public HashSet<string> siteUsers = new HashSet<string>();
        /// <summary>
        /// Group names already expanded; AddUser checks this set so a group seen on several webs is
        /// enumerated only once.
        /// </summary>
        public HashSet<string> AdGroups = new HashSet<string>();
        /// <summary>
        /// Once true, both the policy scan and ProcessWeb skip all further work, and PostProcess
        /// counts every AD user instead of siteUsers.
        /// </summary>
        bool everyoneHasPermission = false;

        public GetFarmUserCountOperation()
        {
            PreProcessOnSiteCollection = true;
        }

        /// <summary>
        /// Builds an ActionDataHolder from the job and selection, hands it to
        /// ActionManager.CalculateFarmUserCount for the common node's guid and type, then copies
        /// the collected warnings into the job status.
        /// </summary>
        public override void ProcessJob(string TaskID, galsaRio.Logic.xcJobDataContract job, List<galsaRio.Logic.PTTreeNode> selection, galsaRio.Logic.PTTreeNode common)
        {
            ActionManager am = new ActionManager();
            galsaRio.Logic.ActionDataHolder adh = new galsaRio.Logic.ActionDataHolder();
            SchedulingCommon.UpdateActionData(job, selection, adh);
            am.CalculateFarmUserCount(job.TaskID, adh, common.guid.ToString(), common.type, true);
            job.sStatus = adh.sWarnings;
        }
        
        /// <summary>
        /// A policy counts only if one of its role bindings has a type other than None. Each named
        /// principal not yet counted and passing isValidUser is resolved: users are added, security
        /// groups are expanded, unresolved names are counted as users, and other principal types
        /// are ignored. Any exception is logged and the base result is still returned, so traversal
        /// goes on with whatever was gathered.
        /// </summary>
        public override bool ProcessWebApplicationOperation(SPWebApplication spWA, ref System.Data.DataRow workRow, galsaRio.Logic.SPLevel level)
        {
            if (!SPAccessC.isClientOM)
            {
                try
                {
                    if (!everyoneHasPermission)
                    {
                        foreach (SPPolicy p in spWA.Policies)
                        {
                            // Resolution uses the name after the claim prefix, while the set key
                            // uses the DeClaimName form of the same name.
                            string sidOrUserName = getSidOrUserName(p.UserName);
                            foreach (object PORB in p.PolicyRoleBindings)
                            {
                                if (((SPPolicyRole)PORB).Type != SPPolicyRoleType.None)
                                {
                                    if (isEveryone(p.UserName))
                                    {
                                        everyoneHasPermission = true;
                                        // Stops examining the remaining bindings of this policy;
                                        // the flag then blocks all later collection.
                                        break;
                                    }
                                    else
                                    {
                                        string UserGroupName = CoreSPCompatible.DeClaimName(p.UserName).ToLower();
                                        if ((!siteUsers.Contains(UserGroupName)) && isValidUser(UserGroupName))
                                        {
                                            Microsoft.SharePoint.Utilities.SPPrincipalInfo principalInfo = Microsoft.SharePoint.Utilities.SPUtility.ResolveWindowsPrincipal(spWA, sidOrUserName, Microsoft.SharePoint.Utilities.SPPrincipalType.All, false);
                                            if (principalInfo != null)
                                            {
                                                if (principalInfo.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.User)
                                                {
                                                    siteUsers.Add(UserGroupName);
                                                }
                                                else if (principalInfo.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup)
                                                {
                                                    HandleADGroup(UserGroupName);
                                                }
                                            }
                                            else
                                            {
                                                // A principal that cannot be resolved is still
                                                // counted, as an individual user.
                                                siteUsers.Add(UserGroupName);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, e.ToString(), LoggingUtil.GeneralTraceSwitch);
                }
            }
            return base.ProcessWebApplicationOperation(spWA, ref workRow, level);
        }

        /// <summary>
        /// When we get the sid from spuser.sitetolegacystring(),  we are using spuseradmistration.user.user for SecGroup ,but that will throw an exception
        /// So we just get the userlogin name to use in ResolveWindowsPrincipal in that case
        /// </summary>
        /// <param name="fullUserName"></param>
        /// <returns></returns>
        private string getSidOrUserName(string fullUserName)
        {
            // Keeps everything after the first '|' when that bar is not the first character; for
            // example "a|b" becomes "b", while "|b" and "b" come back unchanged.
            string sidOrUserName = fullUserName;
            if (fullUserName.IndexOf('|') > 0)
            {
                sidOrUserName = fullUserName.Substring(fullUserName.IndexOf('|') + 1);
            }

            return sidOrUserName;
        }

        /// <summary>
        /// No per-site-collection work: users are gathered at web application and web level
        /// instead.
        /// </summary>
        public override bool ProcessSiteCollectionAction(IxcCPSite iSiteColl, bool blnIncludeChanged)
        {
            return false;
        }

        /// <summary>
        /// Checks only the Open permission for the user's login; if the check throws, the error is
        /// logged and the user is treated as having no access.
        /// </summary>
        public bool DoesUserHavePermissionOnWeb(IxcCPWeb web, IxcCPUser user)
        {
            bool hasPermissions = false;
            try
            {
                hasPermissions = web.DoesUserHavePermissions(user.Login, SPBasePermissions.Open);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Cannot Determne Perms for {0} - {1}", user.Login, ex.ToString()), TraverseTimingSwitch);
            }
            return hasPermissions;
        }

        public override void ProcessWebAction(IxcCPWeb iWeb, ref bool blnContinue)
        {
            ProcessWeb(iWeb);
        }

        /// <summary>
        /// Takes the total from ActDirGroupUser; when bGetUsers is true the returned names are also
        /// merged into siteUsers so they appear in the task log. The returned count does not depend
        /// on the set's size.
        /// </summary>
        public int GetCountOfADUsers(bool bGetUsers)
        {
            List<string> users = new List<string>();
            int count = ActDirGroupUser.GetCountOfADUsers(bGetUsers, ref users);
            if(bGetUsers)
            {
                foreach (string u in users)
                {
                    siteUsers.Add(u);
                }
            }

            return count;
        }

        /// <summary>
        /// With the client object model every web's site users are taken, with the everyone check
        /// on Name and no permission check in AddUser. With the server object model only webs with
        /// unique role assignments are scanned, using Login and the permission-checking AddUser.
        /// </summary>
        public void ProcessWeb(IxcCPWeb iWeb)
        {            
            if (!everyoneHasPermission)
            {
                if (SPAccessC.isClientOM)
                {
                    foreach (IxcCPUser user in iWeb.SiteUsers)
                    {
                        //checking if the group is everyone with access to the web
                        if (isEveryone(user.Name) && DoesUserHavePermissionOnWeb(iWeb, user))
                        {
                            everyoneHasPermission = true;
                            break;
                        }
                        //enumerate through users access to web and add to the collection
                        AddUser(user);
                    }
                }
                else if (iWeb.HasUniqueRoleAssignments)
                {
                    foreach (IxcCPUser user in iWeb.SiteUsers)
                    {
                        //checking if the group is everyone with access to the web
                        if (isEveryone(user.Login) && DoesUserHavePermissionOnWeb(iWeb, user))
                        {
                            everyoneHasPermission = true;
                            break;
                        }
                        //enumerate through users access to web and add to the collection
                        AddUser(user, iWeb);
                    }
                }
            }
        }

        /// <summary>
        /// Records the group, then adds each returned member after declaiming and lowercasing it,
        /// skipping names already present or rejected by isValidUser.
        /// </summary>
        public void HandleADGroup(string groupName)
        {
            bool bLimitReached = false;
            // Added before enumeration so that AddUser will not expand the same group again on a
            // later web.
            AdGroups.Add(groupName);
            foreach (string adGroupUser in ActDirGroupUser.GetADGroupUsers(groupName.ToString(), true, ref bLimitReached))
            {
                string sloginName = CoreSPCompatible.DeClaimName(adGroupUser).ToLower();
                if ((!siteUsers.Contains(sloginName)) && isValidUser(sloginName))
                {
                    siteUsers.Add(sloginName);
                }
            }
        }

        /// <summary>
        /// Only site admins or principals with Open on the web are considered. A domain group
        /// already in AdGroups matches neither branch, so it adds nothing.
        /// </summary>
        public void AddUser(IxcCPUser user, IxcCPWeb web)
        {
            string sLoginName = CoreSPCompatible.DeClaimName(user.Login).ToLower();
            if (user.IsSiteAdmin ||
                 DoesUserHavePermissionOnWeb(web, user))
            {
                if (user.IsDomainGroup && (!AdGroups.Contains(user.Name)))
                {
                    HandleADGroup(user.Name);
                }
                else if ((!user.IsDomainGroup) && isValidUser(sLoginName))
                {
                    if (!siteUsers.Contains(sLoginName))
                    {
                        siteUsers.Add(sLoginName);
                    }
                }
            }
        }

        /// <summary>
        /// No permission check here. A site admin is added even when isValidUser rejects the name;
        /// adding a name that is already in the HashSet leaves the count unchanged.
        /// </summary>
        public void AddUser(IxcCPUser user)
        {
            string sLoginName = CoreSPCompatible.DeClaimName(user.Login).ToLower();
            if (user.IsDomainGroup && (!AdGroups.Contains(user.Name)))
            {
                HandleADGroup(user.Name);
            }else{
                if(((!user.IsDomainGroup) && isValidUser(sLoginName) && (! siteUsers.Contains(sLoginName))) || user.IsSiteAdmin)
                {
                    siteUsers.Add(sLoginName);

                }
            }
        }

        /// <summary>
        /// Runs after traversal: PostProcess must come first because it sets farmUserCount and may
        /// replace siteUsers. After that come the operation header, the total, an optional everyone
        /// notice and the user list.
        /// </summary>
        public override void PostProcessAction(string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached, ref System.Data.DataTable dt)
        {
            IxcCPFarm farm = SPAccess.GetCPFarm();
            PostProcess(farm);
            CommonC.OpenAdminConnection("TASKLOG");
            string topInfo = "<UserData><TopInfo><operation>Calculate Farm User Count</operation></TopInfo></UserData>";
            TaskWriter.WriteTaskInfo(trv.taskID, topInfo, trv.sCurrentUser, trv.DBManager, "FarmUserCount");
            string detail = string.Format("Total number of unique users in the farm - {0}", farmUserCount);
            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, farm, detail);
            if (everyoneHasPermission)
            {
                detail = "Everyone or Authenticated users has been detected on Farm. All AD users have been counted.";
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, farm, detail);
            }

            // The list is written in slices of up to 1000 comma-joined names; for 2500 users the
            // slices are 0–999, 1000–1999 and 2000–2499, where Math.Min(1000, 500) limits the last
            // one.
            if (siteUsers.Count > 0)
            {
                List<string> users = siteUsers.ToList<string>();
                for (int i = 0; i < users.Count; i += 1000)
                {
                    List<string> Chunk = new List<string>();
                    Chunk.AddRange(users.GetRange(i, Math.Min(1000, (users.Count - i))));
                    detail = string.Join(",", Chunk.ToArray());
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, farm, detail);
                }
            }
        }

        /// <summary>
        /// Chooses the count source, then saves a new stamp. Its LastUserCount is the previous
        /// stamp's UserCount, and its last licensing-server update info is carried over.
        /// UpdatedToLicensingServer is reset to false so the new count is marked as not yet sent.
        /// </summary>
        public void PostProcess(IxcCPFarm farm)
        {
            if(everyoneHasPermission)
            {
                bool bGetUsers = SNames.IsTrueOrDefault("SHOWCOUNTEDUSERS");
                // Cleared so that only the AD users returned by GetCountOfADUsers, if any, are
                // logged.
                siteUsers = new HashSet<string>();
                farmUserCount = GetCountOfADUsers(bGetUsers);
            }else{
                farmUserCount = siteUsers.Count;
            }

            // When no row exists or the read fails, this is a freshly constructed
            // FarmUserCountInfo for the farm.
            FarmUserCountInfo oldFarmUserCountInfo =GetFarmUserCountInfo(farm.Id);
            FarmUserCountInfo newFarmUserCountInfo =new FarmUserCountInfo(farm.Id, farmUserCount, DateTime.Now);
            newFarmUserCountInfo.LastUserCount = oldFarmUserCountInfo.UserCount;
            newFarmUserCountInfo.UpdatedToLicensingServer = false;
            newFarmUserCountInfo.LastUpdatedFarmUserCountInfoToLicensingServer = oldFarmUserCountInfo.LastUpdatedFarmUserCountInfoToLicensingServer;
            UpdateStampInXcFarm(farm.Id, ObjectToByteArray(newFarmUserCountInfo));
            LicencseUserCountCheck(null,farm.Id.ToString(),farmUserCount.ToString());
        }

        /// <summary>
        /// Does nothing unless telemetry opt-in is set; send failures are logged and never reach
        /// the caller.
        /// </summary>
        public void LicencseUserCountCheck(string licenseKey, string farmGuid, string userCount)
        {
            if (!Telemetry.OptIn)
            {
                return;
            }
            try
            {
                Dictionary<string, string> hitInfo = new Dictionary<string, string>() { { "Farm Guid", farmGuid }, { "User Count", userCount } };
                Common.PhoneHomeInfo("FarmUserCount", "License Key, Farm guid and Total user count", SPAccessC.GetUserName(), hitInfo);
            }
            catch (Exception ex)
            {
                 LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Cannoct write users totals telemetry: {0}", ex.ToString()), Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Rejects null, built-in accounts and names with the listed prefixes. The
        /// "sharepoint\\system" test compares the name as given, while the others lowercase it
        /// first; callers here pass lowercased names.
        /// </summary>
        public bool isValidUser(string Name)
        {
            if(Name != null &&
                (!CoreCommon.IsBuiltin(Name)) && 
                (! Name.StartsWith("sharepoint\\system")) && 
                (! Name.ToLower().StartsWith("<anonymous")) && 
                (! Name.ToLower().StartsWith("everyone")) &&
                (! Name.ToLower().StartsWith("true"))
            )
            {return true;}

            return false;
        }

        /// <summary>
        /// Matches the listed prefixes regardless of case. When COUNTONLYUSERS is set this always
        /// returns false, so such principals go through AddUser like ordinary entries, where
        /// isValidUser may still drop them.
        /// </summary>
        public bool isEveryone(string Name)
        {
            bool bEveryOneDetected = false;
            // if setting COUNTONLYUSERS is set then don't treat everyone or AD users differently
            if (!SNames.IsTrue("COUNTONLYUSERS")) {
                //These are cases of the everyone group
                if (Name.ToLower().StartsWith("everyone") ||
                    Name.ToLower().StartsWith("nt authority\\authenticated users") ||
                    Name.ToLower().StartsWith("c:0(.s|true") ||
                    Name.ToLower().StartsWith("c:0!.s|windows") ||
                    Name.ToLower().StartsWith("all users") ||
                    Name.ToLower().StartsWith("c:0!.s|forms")
                )
                { bEveryOneDetected = true; }
            }

            return bEveryOneDetected;
        }

        /// <summary>
        /// Runs the named UPDATE_STAMP_IN_XCFARM statement with the stamp and farm guid. Errors are
        /// logged, connections are closed in finally, and it always returns true, so the result
        /// does not show whether the write succeeded.
        /// </summary>
        public bool UpdateStampInXcFarm(Guid farmGuid, byte[] stamp)
        {
            xcDataManager DBManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> oParams = new Dictionary<string, object>();
            oParams.Add("@STAMP", stamp);
            oParams.Add("@FARMGUID", farmGuid);
            try
            {
                CommonC.OpenAdminConnection("DBCONN", DBManager);
                DBManager.ExecuteSQLWParams("DBCONN", "SQL", "UPDATE_STAMP_IN_XCFARM", oParams);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), LoggingUtil.GeneralTraceSwitch);
            }
            finally
            {
               DBManager.CloseAll();
            }

            return true;
        }

        /// <summary>
        /// Reads only the first row. A STAMP that deserializes to another type is replaced by a
        /// zero count at DateTime.MinValue, and that replacement is written back. Any exception is
        /// logged and the default object is returned.
        /// </summary>
        public FarmUserCountInfo GetFarmUserCountInfo(Guid farmGuid)
        {
            FarmUserCountInfo farmUserCountInfo = new FarmUserCountInfo(farmGuid);
            CPSqlDataReader dr = null;
            xcDataManager DBManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> oParams = new Dictionary<string, object>();
            oParams.Add("@FARMGUID", farmGuid);
            try
            {
                dr = DBManager.GetDatareaderWParms("xcAdmin", DBManager.getSQL("SQL", "GET_FARM_USER_COUNT_INFO"), oParams);

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        object oFarmUserCountInfo = null;
                        oFarmUserCountInfo= ByteArrayToObject((byte[])dr["STAMP"]);
                        if (oFarmUserCountInfo.GetType() == typeof(FarmUserCountInfo))
                        {
                            farmUserCountInfo = (FarmUserCountInfo)oFarmUserCountInfo;
                        }
                        else
                        {
                            farmUserCountInfo = new FarmUserCountInfo(farmGuid, 0, DateTime.MinValue);
                            UpdateStampInXcFarm(farmGuid, ObjectToByteArray(farmUserCountInfo));
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Problem getting license info. '{0}' - '{1}'", ex.Message, ex.StackTrace), LoggingUtil.GeneralTraceSwitch);
            }
            finally
            {
                // Closes the reader and connection even when reading or deserializing failed.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
                DBManager.CloseConnectionIfExists("xcAdmin");
            }

            return farmUserCountInfo;
        }

        /// <summary>
        /// Serializes the object into memory with BinaryFormatter; null gives null, and a type not
        /// marked serializable makes Serialize throw.
        /// </summary>
        public static byte[] ObjectToByteArray(Object obj)
        {
            if (obj == null)
            {
                return null;
            }
            BinaryFormatter bfBinaryFormatter = new BinaryFormatter();
            MemoryStream msMemoryStructure = new MemoryStream();
            bfBinaryFormatter.Serialize(msMemoryStructure, obj);
            return msMemoryStructure.ToArray();
        }

        public static Object ByteArrayToObject(byte[] arrBytes)
        {
            MemoryStream msMemoryStream = new MemoryStream();
            BinaryFormatter bfBinaryFormatter = new BinaryFormatter();
            msMemoryStream.Write(arrBytes, 0, arrBytes.Length);
            // Writing leaves the position at the end, so the stream is rewound for Deserialize to
            // read from the first byte.
            msMemoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            return bfBinaryFormatter.Deserialize(msMemoryStream);

        }

    }
}
