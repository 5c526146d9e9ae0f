/*
 * Collects web application policy rights for every configured, non-excluded web application in the
 * local farm and stores them as flattened rows. ProcessTask walks each web service's applications
 * and, for each one, reads the all-zones policies and each named URL zone's policies. It merges
 * the roles of every login within a zone into one row of "+" flags. The collected rows go to the
 * mirror table and are then swapped into WAPRIGHTS by a segmented delete and insert. The rows list
 * and the summary are reset in PreProcessTask, so each run starts empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace DiscoveryService.Logic
{
    class WapRights : IDiscoveryTask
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

        private bool skipDiscoveryOfPermisionsViaAD { get; set; }

        private bool SkipAddUsers2Wap { get; set; }




        /// <summary>
        /// these are the raw rights as we process - they need to be flattened
        /// to remove duplicates before storing

        /// </summary>
        private List<WapRightsMirrorData> rightsList { get; set; }
        /// <summary>
        /// Counts the web applications that yielded at least one row.
        /// </summary>
        private HierarchySummary summary { get; set; }

        /// <summary>
        /// Ids of web applications skipped during enumeration.
        /// </summary>
        private List<Guid> WAPExclude { get; set; }
        #endregion

        #region Process Methods
        /// <summary>
        /// return any result if wanted
        /// </summary>
        /// <returns></returns>
        public List<string> GetTaskResults()
        {
            return JobResults;
        }

        public void Dispose()
        {
            _DAO.Dispose();
        }
        #endregion
        #region Framework - PreProcess,ProcessTask,PostProcess

        /// <summary>
        /// Prepare of any startup requirements before processing
        /// </summary>
        private void PreProcessTask()
        {
            JobResults = new List<string>();
            
            _DAO = new DataAccessObject(DatabaseConnectionString);

            rightsList = new List<WapRightsMirrorData>();
            summary = new HierarchySummary();

            WAPExclude = AccessableObjects.GetExcludedWapGuidsList();


            // Mirror rows for the farm are cleared before collecting, and cleared again after the
            // swap in PostProcessTask.
            var totalWAPFlatListCount = _DAO.ClearMirrorTable("WAPRIGHTS", SharePointHelper.FarmId);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from WAPRIGHTS_MIRROR", totalWAPFlatListCount), TraceSwitches.TraverseWapRights);
        }


        public void ProcessTask()
        {
            // PreProcessTask runs outside the try, so a failure there propagates to the caller.
            PreProcessTask();
            Log.Instance.WriteTrace(TraceLevel.Verbose, "Start Of Process WAP Rights", TraceSwitches.TraverseWapRights);
            try
            {
                //Get all the WAPs:
             
                    foreach (var s in SPFarm.Local.Services)
                    {
                        // Only SPWebService entries are searched for web applications.
                        if (s is SPWebService)
                        {
                            foreach (SPWebApplication spWAP in ((SPWebService)s).WebApplications)
                            {
                                // Central administration, unconfigured and excluded web
                                // applications are skipped.
                                if (!spWAP.IsAdministrationWebApplication && SharePointHelper.IsWebAppConfigured(spWAP) &&
                                    !WAPExclude.Contains(spWAP.Id))
                                {
                                    var webAppRights = ProcessWebApplication(spWAP);
                                    // A web application with no rows does not count toward the
                                    // total.
                                    if (webAppRights.Count > 0)
                                    {
                                        summary.TotalWaps++;
                                        rightsList.AddRange(webAppRights);
                                    }
                                }
                            }
                        }
                    }

                
            }
            catch (Exception ex)
            {
                // A failure ends the enumeration of the remaining web applications.
                // The partial rows are dropped, so PostProcessTask leaves the stored rows as they are.
                Log.Instance.WriteTrace(TraceLevel.Error,
                    string.Format("Error occurred during Process WAP Rights: {0}", ex.Message), TraceSwitches.TraverseWapRights);
                rightsList.Clear();
            }
            PostProcessTask();
            Log.Instance.WriteTrace(TraceLevel.Verbose, "End Of Process WAP Rights", TraceSwitches.TraverseWapRights);
        }

        /// <summary>
        /// Perform post process tidying
        /// </summary>
        private void PostProcessTask()
        {
            
            // With no rows, nothing is written and the mirror table is not cleared again.
            if (rightsList.Count > 0)
            {
                var parms = new DeltaTableParameters();
                parms.FarmId = SharePointHelper.FarmId;
                parms.SiteId = Guid.Empty;
                parms.TaskId = TaskId;

                // Rows are written to the mirror first; the segmented delete and insert then
                // replace the WAPRIGHTS rows using these parameters, so the three calls must stay
                // in this order.
                var rights = _DAO.InsertWapRightsMirrorBatch(rightsList);
                Log.Instance.WriteTrace(TraceLevel.Info, string.Format("Insert {0} records into WAPRights_Mirror", rights), TraceSwitches.TraverseWapRights);
                rights = _DAO.SegmentedDelete(parms, "WAPRIGHTS");
                Log.Instance.WriteTrace(TraceLevel.Info, string.Format("Deleted {0} records from WAPRights", rights), TraceSwitches.TraverseWapRights);
                rights = _DAO.SegmentedInsert(parms, "WAPRIGHTS");
                Log.Instance.WriteTrace(TraceLevel.Info, string.Format("Inserted {0} records into WAPRights", rights), TraceSwitches.TraverseWapRights);

                var totalWAPFlatListCount = _DAO.ClearMirrorTable("WAPRIGHTS", SharePointHelper.FarmId);
                Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from WAPRIGHTS_MIRROR", totalWAPFlatListCount), TraceSwitches.TraverseWapRights);
            }
        }

        #endregion
        #region Helper methods


        /// <summary>
        /// Posts a queue message naming the web application before its policies are read.
        /// </summary>
        private List<WapRightsMirrorData> ProcessWebApplication(SPWebApplication wap)
        {
            //Get Web Application Policies
            var rights = new List<WapRightsMirrorData>();
            // Applies the same checks as the caller; any other web application returns an empty
            // list.
            if (!wap.IsAdministrationWebApplication && SharePointHelper.IsWebAppConfigured(wap))
            {
                _DAO.UpdateQueueMessage(QueueId, string.Format("Processing {0}", wap.Name));
                rights = AddUsersToWapRights(wap);
            }
            return rights;
        }
        /// <summary>
        /// Adds the list of SPUsers in the passed WebApp to the user rights
        /// </summary>
        private List<WapRightsMirrorData> AddUsersToWapRights(SPWebApplication spWAP)
        {
            var permList = new List<WapRightsMirrorData>();

            // Web applications without site collections, or on the skip list, yield no rows.
            if (spWAP.Sites.Count == 0 || AccessableObjects.SkipWapRightsForWap(spWAP.Id))
            {
                return permList;
            }

            // Maps each policy login that resolves to a security group to the group's resolved
            // login; kept across all zones of this web application.
            var wapUsers = new Dictionary<string, string>();

            //Proccess via Web App perms
            SortedList Users = new SortedList();
            const string _ALLZONES = "(AllZones)";
            const string _SYSTEMACCOUNT = "(SystemAccount)";
            // Six policy collections: all zones plus five named zones.
            var spPolicies = GetPoliciesByZone(spWAP);

            // Each zone is handled separately, so one login can produce one row per zone in which
            // it holds a policy.
            foreach (string zone in spPolicies.Keys)
            {
                var wu = new WapRightsMirrorData();
                SPPolicyCollection spPCol = spPolicies[zone];
                // Users and userNames are reset for each zone, while wapUsers is not.
                Users = new SortedList();
                Dictionary<string, string> userNames = new Dictionary<string, string>();

                // Only the all-zones pass adds the application pool account, with
                // "(SystemAccount)" as its first permission; that marker later sets the row's
                // zone.
                if (zone == _ALLZONES)
                {
                    var perms = new List<string>();
                    perms.Add(_SYSTEMACCOUNT);

                    var appPoolUser = AccessableObjects.DeClaimName(spWAP.ApplicationPool.Username);
                    ProcessWAPPerm(appPoolUser, perms, Users);
                }
                // An anonymous deny policy becomes a row of its own, separate from any user rows.
                if (spPCol.AnonymousPolicy == SPAnonymousPolicy.DenyWrite ||
                    spPCol.AnonymousPolicy == SPAnonymousPolicy.DenyAll)
                {
                    //Anonymous Users are foobar and need to be treated seperately
                    wu.TaskId = TaskId;
                    wu.FarmGuid = SharePointHelper.FarmId;
                    wu.WapGuid = spWAP.Id;
                    wu.sUser = "Anonymous User";
                    // Exactly one of the two deny flags is "+", matching the policy.
                    wu.sDenyAll = (spPCol.AnonymousPolicy == SPAnonymousPolicy.DenyAll ? "+" : "");
                    wu.sDenyWrite = (spPCol.AnonymousPolicy == SPAnonymousPolicy.DenyWrite ? "+" : "");
                    wu.sGroup = "";
                    wu.sZone = zone;
                    wu.sAdministrator = "";
                    wu.sAuditor = "";
                    wu.sSystem = "";
                    wu.sFullControl = "";
                    wu.sFullRead = "";
                    wu.sGroup = "";
                    wu.sGroup = "";
                    permList.Add(wu);
                }
                foreach (SPPolicy spp in spPCol)
                {
                    var userLoginName = AccessableObjects.DeClaimName(spp.UserName).ToLower();

                    // Resolution may return null; the login is then treated as a user.
                    var ConvertedToUserName = SPUtility.ResolveWindowsPrincipal(spWAP, userLoginName, SPPrincipalType.All, false);

                    if (ConvertedToUserName != null)
                    {
                        if (ConvertedToUserName.PrincipalType == SPPrincipalType.SecurityGroup)
                        {
                            if (!wapUsers.ContainsKey(userLoginName))
                            {
                                wapUsers.Add(userLoginName, ConvertedToUserName.LoginName.ToLower());
                            }
                        }

                    }

                    // Roles for a login that has several policies in the zone are merged into one
                    // list.
                    ProcessWAPPerm(userLoginName, ProcessWAPPermissions(spp), Users);
                    // The first display name seen for a login in this zone is kept.
                    if (!userNames.ContainsKey(userLoginName))
                        userNames.Add(userLoginName, spp.DisplayName);
                }
                // SortedList enumerates its keys in sorted order, so rows come out ordered by
                // login within each zone.
                foreach (string us in Users.Keys)
                {
                    wu = new WapRightsMirrorData();
                    wu.TaskId = TaskId;

                    wu.FarmGuid = SharePointHelper.FarmId;
                    wu.WapGuid = spWAP.Id;

                    string SAMAccountName = null;

                    string displayName = null;

                    bool isADGroup = wapUsers.ContainsKey(us);

                    if (isADGroup)
                    {
                        SAMAccountName = wapUsers[us];
                    }

                    // Falls back to the policy login when it is not a resolved group.
                    SAMAccountName = string.IsNullOrEmpty(SAMAccountName) ? us : SAMAccountName;

                    if (isADGroup)
                    {
                        // For example, a group policy corp\admins resolved as corp\admins-sec
                        // shows as "corp\admins (corp\admins-sec)".
                        displayName = string.Format("{0} ({1})", us, SAMAccountName);
                    }
                    else
                    {
                        displayName = SAMAccountName;
                    }

                    wu.sUser = displayName;
                    // Logins with no policy in this zone, such as the application pool account
                    // added above, get an empty name.
                    wu.sUserName = (userNames.ContainsKey(us) ? userNames[us] : "");

                    var perms = Users[us] as List<string>;

                    if (perms != null)
                    {
                        // The marker is replaced by "Administrator" in the stored list, so the
                        // switch below sets the administrator flag and the zone column reads
                        // "(SystemAccount)".
                        if (perms.Count >= 1 && perms[0] == _SYSTEMACCOUNT)
                        {
                            wu.sZone = _SYSTEMACCOUNT;
                            perms[0] = SPRoleType.Administrator.ToString();
                        }
                        else
                        {
                            wu.sZone = zone;
                        }
                        foreach (var p in perms)
                        {
                            // Matching is done in upper case, so a role type name such as
                            // "FullControl" becomes "FULLCONTROL".
                            var permissionName = p.ToString().ToUpper();
                            int index = p.ToString().IndexOf("_");
                            switch (permissionName)
                            {
                                case "AUDITOR": { wu.sAuditor = "+"; } break;
                                case "ADMINISTRATOR": { wu.sAdministrator = "+"; } break;
                                // SYSTEM comes from IsSystemUser in ProcessWAPPermissions.
                                case "SYSTEM": { wu.sSystem = "+"; } break;
                                case "FULLCONTROL": { wu.sFullControl = "+"; } break;
                                case "FULLREAD": { wu.sFullRead = "+"; } break;
                                case "DENYALL": { wu.sDenyAll = "+"; } break;
                                case "DENYWRITE": { wu.sDenyWrite = "+"; } break;
                                default:
                                    {
                                        // A custom entry "CUSTOM_Reviewers,Editors" yields sCustom
                                        // "Reviewers,Editors"; any other unmatched name without an
                                        // underscore is ignored.
                                        if (index > 0)
                                        {
                                            //custom role
                                            wu.sCustom = p.ToString().Substring(index + 1);
                                        }
                                    }
                                    break;
                            }

                        }
                    }

                    permList.Add(wu);
                }
            }
            return permList;
        }

        /// <summary>
        /// Keys are "(AllZones)" for the application-wide policies and each SPUrlZone name for that
        /// zone's policies.
        /// </summary>
        private Dictionary<string, SPPolicyCollection> GetPoliciesByZone(SPWebApplication spWAP)
        {
            const string _ALLZONES = "(AllZones)";
            return new Dictionary<string, SPPolicyCollection>
                {
                    {_ALLZONES, spWAP.Policies},
                    {SPUrlZone.Default.ToString(), spWAP.ZonePolicies(SPUrlZone.Default)},
                    {SPUrlZone.Intranet.ToString(), spWAP.ZonePolicies(SPUrlZone.Intranet)},
                    {SPUrlZone.Internet.ToString(), spWAP.ZonePolicies(SPUrlZone.Internet)},
                    {SPUrlZone.Extranet.ToString(), spWAP.ZonePolicies(SPUrlZone.Extranet)},
                    {SPUrlZone.Custom.ToString(), spWAP.ZonePolicies(SPUrlZone.Custom)},
                };
        }

        /// <summary>
        /// When the login is new, al itself is stored as its list, so later merges change that same
        /// list; otherwise each role from al that is not already present is appended.
        /// </summary>
        private void ProcessWAPPerm(string usr, List<string> al, SortedList Users)
        {
            if (Users.Contains(usr))
            {
                List<string> roles = Users[usr] as List<string>;
                    foreach (var role in al)
                    {
                        if (!roles.Contains(role))
                        {
                            roles.Add(role);
                        }
                    }
            }
            else
            {
                Users.Add(usr, al);
            }
        }

        /// <summary>
        /// Typed roles are listed by their type name, and custom roles (type None) are gathered
        /// into one "CUSTOM_" entry. The auditor, admin and system flags are appended once, after
        /// the loop. For example, a FullControl binding that is a site admin, plus a custom role
        /// "Reviewers", gives ["FullControl", "ADMINISTRATOR", "CUSTOM_Reviewers"].
        /// </summary>
        private List<string> ProcessWAPPermissions(SPPolicy sppol)
        {
            List<string> perms = new List<string>();
            //Bool checks to see if we've found out if a user is a site admin, or auditor
            bool isSiteAdmin = false, isSiteAuditor = false, hasCustomPerms = false;
            List<string> customPermList = new List<string>();
            foreach (SPPolicyRole role in sppol.PolicyRoleBindings)
            {
                if (role.Type != SPPolicyRoleType.None)
                {
                    perms.Add(role.Type.ToString());
                }
                else
                {
                    hasCustomPerms = true;
                    customPermList.Add(role.Name);
                }
                // The flags are OR-ed over all bindings, so a single admin binding is enough.
                isSiteAdmin = isSiteAdmin || role.IsSiteAdmin;
                isSiteAuditor = isSiteAuditor || role.IsSiteAuditor;
            }
            if (isSiteAuditor)
            {
                perms.Add("AUDITOR");
            }
            if (isSiteAdmin)
            {
                perms.Add("ADMINISTRATOR");
            }
            if (hasCustomPerms)
            {
                perms.Add("CUSTOM_" + string.Join(",", customPermList.ToArray()));
            }
            if (sppol.IsSystemUser)
            {
                perms.Add("SYSTEM");
            }
            return perms;

        }


        #endregion
    }
}
