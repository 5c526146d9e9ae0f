/*
 * Collects SharePoint permissions for each site collection the data layer returns as pending work,
 * stages them as user-rights rows in a mirror table, and then swaps them into the live table one
 * site at a time. ProcessTask sets the order. PreProcessTask clears the farm's mirror rows and
 * builds the data access object and counters. ProcessSiteCollections then walks every web under
 * elevated privileges, and PostProcessTask replaces each site's USERRIGHTS rows with its mirror
 * rows. Webs with unique role assignments get rows that AddUserPermissions builds from role
 * bindings, SharePoint groups, direct users and site administrators; inheriting webs copy the rows
 * already built for their parent web. Unless an app setting turns it off, domain groups seen on a
 * web are expanded through directory membership into extra per-user rows, and member lists are
 * cached per site collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;

namespace DiscoveryService.Logic
{
    /// <summary>
    /// Callers set DatabaseConnectionString, TaskId and QueueId before calling ProcessTask, and
    /// call Dispose afterwards; Dispose expects _DAO to exist, which ProcessTask creates in its
    /// first step.
    /// </summary>
    class UserRights : IDiscoveryTask, IDisposable
    {
        public string DatabaseConnectionString { get; set; }

        /// <summary>
        /// PreProcessTask replaces this object on every ProcessTask call, so a value set from
        /// outside is not the one used during the run.
        /// </summary>
        public DataAccessObject _DAO { get; set; }

        public Guid TaskId { get; set; }

        public int QueueId { get; set; }

        public PermissionsSettings PermissionConfigSettings { get; set; }

        /// <summary>
        /// Created empty by PreProcessTask; GetTaskResults returns null if ProcessTask has not run
        /// yet.
        /// </summary>
        private List<string> JobResults { get; set; }

        /// <summary>
        /// Read from the SkipDiscoveryOfPermissionsViaAD app setting; when true, AddUserPermissions
        /// collects neither users nor domain groups for directory expansion, so only rows taken
        /// straight from SharePoint are produced.
        /// </summary>
        private bool skipDiscoveryOfPermisionsViaAD { get; set; }

        /// <summary>
        /// Running totals of site collections, webs and rows for one ProcessTask call; a TotalPerms
        /// above zero is what lets PostProcessTask run.
        /// </summary>
        private HierarchySummary summary { get; set; }

        /// <summary>
        /// Only feeds the "sites X of Y" progress text written to the queue entry.
        /// </summary>
        private int TotalSiteCollectionsToProcess { get; set; }

        /// <summary>
        /// Maps a domain group name to its member names. It is reset for each site collection, so
        /// within one site collection a group is looked up in the directory once and reused by
        /// every web that grants it rights.
        /// </summary>
        private Dictionary<string, List<string>> AdGroupUsersRunning { get; set; }

        private string cpAppPoolAccount { get; set; }

        public List<string> GetTaskResults()
        {
            return JobResults;
        }

        /// <summary>
        /// Relies on _DAO having been created, either by PreProcessTask or through the public
        /// setter.
        /// </summary>
        public void Dispose()
        {
            _DAO.Dispose();
        }

        /// <summary>
        /// Resets all per-run state before any traversal; ProcessTask calls it first because every
        /// later step uses the _DAO, summary and lookup cache made here.
        /// </summary>
        private void PreProcessTask()
        {
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Pre Process User Rights", TraceSwitches.TraverseUserRights, true);

            summary = new HierarchySummary();
            JobResults = new List<string>();
            _DAO = new DataAccessObject(DatabaseConnectionString);
            skipDiscoveryOfPermisionsViaAD = Conversions.xc2Bool( SharePointHelper.getAppSettings("SkipDiscoveryOfPermissionsViaAD"));
            AdGroupUsersRunning = new Dictionary<string, List<string>>();

            // Clearing the farm's mirror rows first means the per-site swap later moves only rows
            // staged by this run. A failure here is logged and the run continues, leaving
            // cpAppPoolAccount null.
            try
            {
                int deletedRows = _DAO.ClearMirrorTable("USERRIGHTS", SharePointHelper.FarmId);
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from USERRIGHTS_MIRROR", deletedRows), TraceSwitches.TraverseUserRights, true);
                cpAppPoolAccount = AccessableObjects.DeClaimName(SharePointHelper.getControlPointAppPoolAccount()).ToLower();
            }
            catch (Exception e)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error occurred during Pre Process User Rights: {0}", e.Message), TraceSwitches.TraverseUserRights, true);
            }
        }

        /// <summary>
        /// Sets up, traverses, then swaps rows in. The swap happens only when traversal counted at
        /// least one row and no exception reached this method; otherwise the live table keeps its
        /// earlier rows and the mirror keeps its staged rows until the next run clears them.
        /// </summary>
        public void ProcessTask()
        {
            List<SiteCollectionDetails> sites = new List<SiteCollectionDetails>();

            PreProcessTask();

            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Start of Process User Rights", TraceSwitches.TraverseUserRights, true);

            try
            {

                // The three flags are passed as given to the data layer's site work query.
                // ProcessSiteCollections later shrinks the returned list in place, and that shrunk
                // list is what PostProcessTask walks.
                sites = _DAO.GetSiteWorkDetails(SharePointHelper.FarmId, true, false, false);

                // With no pending sites nothing is traversed, TotalPerms stays 0 and the swap is
                // skipped.
                if (sites.Count > 0)
                {
                    ProcessSiteCollections(sites);
                }

                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Total Sites: {0}, Total Webs: {1}, Total to Mirror table: {2}", summary.TotalSites, summary.TotalWebs, summary.TotalPerms), TraceSwitches.TraverseUserRights, true);
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "End of Process User Rights", TraceSwitches.TraverseUserRights, true);
            }
            catch (Exception e)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error occurred during Process User Rights: {0}", e.Message), TraceSwitches.TraverseUserRights, true);
                // Returning here skips PostProcessTask, so a failure after some sites were
                // mirrored leaves the live table untouched.
                return;
            }
            
            // A TotalPerms of zero means nothing was staged, so the live rows are kept rather than
            // deleted for every site with nothing to replace them.
            if (summary.TotalPerms > 0)
            {
                PostProcessTask(sites);
            }
        }
        
        /// <summary>
        /// Swaps staged rows into the live table one site at a time. For each site the order is:
        /// delete its USERRIGHTS rows, copy its mirror rows in, then clear its mirror rows.
        /// Clearing before copying would leave nothing to copy, and skipping the delete would put
        /// new rows beside old ones. Sites that failed traversal were already removed from the
        /// list, so their live rows stay as they were.
        /// </summary>
        private void PostProcessTask(List<SiteCollectionDetails> sites)
        {
            int rc = 0;
            int insertCount = 0;
            int deleteCount = 0;
            int deleteMirrorCount = 0;
            int siteCount = 0;

            foreach (SiteCollectionDetails site in sites)
            {
                siteCount++;

                DeltaTableParameters parameters = new DeltaTableParameters()
                {
                    FarmId = SharePointHelper.FarmId,
                    SiteId = site.SiteGuid,
                    TaskId = TaskId
                };

                // Each step writes a progress message such as "3 of 10 sites, ..." to the queue
                // entry, so the current phase is visible while the segmented operations run.
                _DAO.UpdateQueueMessage(QueueId, string.Format("{0} of {1} sites, Deleting UserRights records for site {2}", siteCount, sites.Count, site.SiteGuid));

                // The parameters carry farm, site and task ids, which scopes each delete, insert
                // and clear to one site of this task.
                rc = _DAO.SegmentedDelete(parameters, "USERRIGHTS");
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Deleted {0} records from UserRights for {1}", rc, site.SiteGuid), TraceSwitches.TraverseUserRights, true);
                deleteCount += rc;

                _DAO.UpdateQueueMessage(QueueId, string.Format("{0} of {1} sites, Inserting UserRights_Mirror records into UrserRights for site {2}", siteCount, sites.Count, site.SiteGuid));
                rc = _DAO.SegmentedInsert(parameters, "USERRIGHTS");
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Inserted {0} records into UserRights for {1}", rc, site.SiteGuid), TraceSwitches.TraverseUserRights, true);
                insertCount += rc;

                _DAO.UpdateQueueMessage(QueueId, string.Format("{0} of {1} sites, Deleting UserRights_Mirror records for site {2}", siteCount, sites.Count, site.SiteGuid));
                rc = _DAO.ClearMirrorTable("USERRIGHTS", parameters);
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Deleted {0} records from USERRIGHTS_MIRROR for {1}", rc, site.SiteGuid), TraceSwitches.TraverseUserRights, true);
                deleteMirrorCount += rc;
            }

            // Runs once, after every listed site has been swapped, and clears the farm's discovery
            // site work entries.
            rc = _DAO.DeleteDiscoverySiteWork(SharePointHelper.FarmId, false);
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from DiscoverySiteWork", rc), TraceSwitches.TraverseUserRights, true);
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from UserRights", deleteCount), TraceSwitches.TraverseUserRights, true);
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Inserted {0} records into UserRights", insertCount), TraceSwitches.TraverseUserRights, true);
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("Deleted {0} records from USERRIGHTS_MIRROR", deleteMirrorCount), TraceSwitches.TraverseUserRights, true);
        }

        /// <summary>
        /// Opens each listed site collection by its GUID under elevated privileges, builds rows
        /// from all of its webs and writes them to the mirror table in one batch per site
        /// collection. A site that throws is logged and marked as failed, and its discovery work
        /// entry is still updated. After the loop, failed sites are removed from the caller's list,
        /// which keeps PostProcessTask from deleting their live rows.
        /// </summary>
        private void ProcessSiteCollections(List<SiteCollectionDetails> sites)
        {
            TotalSiteCollectionsToProcess = sites.Count;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<SiteCollectionDetails> failedSites = new List<SiteCollectionDetails>();

                foreach (SiteCollectionDetails scd in sites)
                {
                    try
                    {
                        using (SPSite site = new SPSite(scd.SiteGuid))
                        {
                            // A fresh cache for each site collection, so directory membership is
                            // looked up again for each one and not reused across the farm.
                            AdGroupUsersRunning = new Dictionary<string,List<string>>();
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Traversing User Rights for Site: {0}", site.RootWeb.Title), TraceSwitches.TraverseUserRights, true);
                            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Site Collection {0}: security is Not up to date.", site.Url), TraceSwitches.TraverseUserRights, true);
                            summary.TotalSites += 1;
                            // AllWebs holds the root web and every subweb; ProcessWebSites
                            // disposes each web it visits.
                            List<UserRightsMirrorData> WebPermissions = ProcessWebSites(site.AllWebs);
                            summary.TotalPerms += WebPermissions.Count;
                            // An empty result skips the database call, but the site still counts
                            // toward TotalSites.
                            if (WebPermissions.Count > 0)
                            {
                                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Updating {0} unique permissions to UserRights_Mirror table for Site: {1} ", WebPermissions.Count, site.Url), TraceSwitches.TraverseUserRights, true);
                                _DAO.InsertPermissionsInUserRightsMirrorByBatch(WebPermissions);
                            }

                            site.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Error getting Site: {0} ", e.Message), TraceSwitches.TraverseUserRights, true);
                        failedSites.Add(scd);
                    }
                    
                        // This call sits outside the try, so the work entry is updated for failed
                        // sites too. If the call itself throws, the exception leaves the loop and
                        // ends traversal of the remaining sites.
                        _DAO.UpdateDiscoverySiteWork(SharePointHelper.FarmId, scd.SiteGuid, true);
                }

                // RemoveAll with List.Contains uses the details type's equality, and it changes
                // the list object the caller passed in.
                sites.RemoveAll(failedSites.Contains);
            }
            );
        }

        private void ProcessUpToDateSites(List<Guid> sites)
        {
            Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Processing Site Collections with security is up to date.", sites.Count), TraceSwitches.TraverseUserRights, true);

            _DAO.UpdateQueueMessage(QueueId, string.Format("Processing Up ToDate sites"));

            foreach (Guid siteId in sites)
            {
                summary.TotalSites += 1;

                DeltaTableParameters parameters = new DeltaTableParameters()
                {
                    FarmId = SharePointHelper.FarmId,
                    SiteId = siteId,
                    TaskId = TaskId
                };

                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Processing Site Collection {0} security is up to date.", siteId), TraceSwitches.TraverseUserRights, true);
                summary.TotalPerms += _DAO.MirrorDeltaInsert(parameters, "USERRIGHTS_MIRROR");
            }

        }

        /// <summary>
        /// Builds rows for every web in the collection, in enumeration order, and returns them
        /// together. Webs with unique role assignments get rows from AddUserPermissions; inheriting
        /// webs copy the rows already in this list for their parent web. Example: unique root R
        /// yields 3 rows; child C inherits and gets 3 copies with WEBGUID set to C; grandchild G
        /// inherits from C and copies those 3 again. An inheriting web visited before its parent
        /// finds no parent rows and gets none.
        /// </summary>
        private List<UserRightsMirrorData> ProcessWebSites(SPWebCollection websites)
        {
            int webCount = 0;
            List<UserRightsMirrorData> WebPermissions = new List<UserRightsMirrorData>();
            
            foreach (SPWeb web in websites)
            {
                summary.TotalWebs++;
                webCount++;
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Traversing Web: {0}", web.Title), TraceSwitches.TraverseUserRights, true);
                //Update ToDo Queue Entry
                _DAO.UpdateQueueMessage(QueueId, string.Format("Processing sites {0} of {1}, webs {2} of {3} - {4}", summary.TotalSites, TotalSiteCollectionsToProcess, webCount, websites.Count, web.Url));

                if (web.HasUniqueRoleAssignments)
                {
                    List<UserRightsMirrorData> UniquePerms = AddUserPermissions(web.RoleAssignments, web);
                    if (UniquePerms.Count > 0)
                    {
                        WebPermissions.AddRange(UniquePerms);
                    }
                }
                else
                {
                    try
                    {
                        // A root web has no parent, so an inheriting root web produces no rows
                        // here.
                        if (web.ParentWeb != null)
                        {
                            Guid SiteId = web.Site.ID;
                            Guid ParentWebId = web.ParentWeb.ID;
                            Guid WebId = web.ID;

                            var parentPermissions = (from x in WebPermissions
                                                     where x.SITEGUID == SiteId && x.WEBGUID == ParentWebId
                                                     select x).ToList();
                                                                   
                            if (parentPermissions.Count > 0)
                            {
                                foreach (UserRightsMirrorData urmd in parentPermissions)
                                {
                                    UserRightsMirrorData newPerms = new UserRightsMirrorData(urmd);
                                    newPerms.WEBGUID = WebId;
                                    WebPermissions.Add(newPerms);
                                }
                                summary.TotalPerms += parentPermissions.Count;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is logged and only this web loses its inherited rows; the
                        // loop goes on to the next web.
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error processing User Rights for non-unique site: {0} - {1}", web.Url, e.Message), TraceSwitches.TraverseUserRights, true);
                    }
                }
                // Each web from AllWebs is disposed once it is done, whichever branch ran.
                web.Dispose();
            }
            return WebPermissions;
        }

        private int AddUserPermissionsParent(Guid SiteId, Guid ParentWebId, Guid WebId)
        {
            Dictionary<string, object> parameterCollection = new Dictionary<string, object>();
            parameterCollection.Add("@SITEGUID", SiteId);
            parameterCollection.Add("@FARMGUID", SharePointHelper.FarmId);
            parameterCollection.Add("@WEBGUID", ParentWebId);
            parameterCollection.Add("@WEBGUIDNEW", WebId);
            parameterCollection.Add("@TASKID", TaskId);

            int rowsInserted = _DAO.UpdateUniquePermissionsInUserRightsMirror("INSERT INTO  USERRIGHTS_MIRROR (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,TASKID)\r\n                SELECT FARMGUID, @WEBGUIDNEW , [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, @TASKID\r\n                  FROM USERRIGHTS_MIRROR where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID and WEBGUID= @WEBGUID and TASKID= @TASKID ", parameterCollection, true);

            _DAO.UpdateUniquePermissionsInUserRightsMirror("UPDATE xcAdminAccess Set IsAdmin=(select IsAdmin from xcAdminAccess model \r\n           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId) ,\r\n           IsSiteAdmin=(select IsSiteAdmin from xcAdminAccess model \r\n           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId) ,\r\n           IsReader=(select IsReader from xcAdminAccess model \r\n           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUIDNEW and xcAdminAccess.UserId=model.UserId)  \r\n           where xcAdminAccess.FARMGUID= @FARMGUID and  xcAdminAccess.SITEGUID= @SITEGUID and  xcAdminAccess.WEBGUID= @WEBGUIDNEW and\r\n           exists (select IsSiteAdmin from xcAdminAccess model \r\n           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId)", parameterCollection, false);

            _DAO.UpdateUniquePermissionsInUserRightsMirror("INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)\r\n           SELECT  UserId,FARMGUID,SITEGUID,@WEBGUIDNEW,IsAdmin,IsSiteAdmin,IsReader from xcAdminAccess\r\n           where xcAdminAccess.FARMGUID= @FARMGUID and  xcAdminAccess.SITEGUID= @SITEGUID and  xcAdminAccess.WEBGUID= @WEBGUID and\r\n           not exists (select IsSiteAdmin from xcAdminAccess model \r\n           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUIDNEW and xcAdminAccess.UserId=model.UserId)", parameterCollection, true);

            return rowsInserted;
        }

        /// <summary>
        /// Turns one web's role assignments into rows. A SharePoint group assignment yields a row
        /// for each group member, and a direct assignment yields one row. Site administrators not
        /// matched to a direct assignment get their own rows at the end. Along the way it fills
        /// WebUsers with individual users (key: claim-stripped login, value: display name) and
        /// WebGroups with domain groups (key: display name, value: a row template holding the role
        /// flags of the first assignment that named the group). These two lists then drive
        /// AttachADGroupsToUsers, whose rows are appended to the result.
        /// </summary>
        private List<UserRightsMirrorData> AddUserPermissions(SPRoleAssignmentCollection iRAColl, SPWeb iWeb)
        {
            SortedList WebUsers = new SortedList(); // list of individual users
            SortedList WebGroups = new SortedList(); // list of AD groups to process
            Dictionary<string, List<string>> AdGroupUsers = new Dictionary<string, List<string>>();
            List<UserRightsMirrorData> UserPermissions = new List<UserRightsMirrorData>();

            string userName = "";

            DateTime lookupStart = DateTime.MinValue;
            DateTime lookupEnd = DateTime.MinValue;

            // Keyed by the claim-stripped name for domain groups and the claim-stripped login for
            // users. SortedList.Add throws when two administrators give the same key, and
            // ProcessSiteCollections then marks the whole site collection as failed.
            SortedList oSitesAdmins = new SortedList();
            foreach (SPUser siteAdmin in iWeb.SiteAdministrators)
            {
                string id = (siteAdmin.IsDomainGroup == true ? AccessableObjects.DeClaimName(siteAdmin.Name) : AccessableObjects.DeClaimName(siteAdmin.LoginName));
                oSitesAdmins.Add(id, siteAdmin);
            }


            foreach (SPRoleAssignment ra in iRAColl)
            {                
                // Role flags depend only on the assignment's bindings, so every row from this
                // assignment shares them.
                UserRightsDataConstant urc = GetUserRightsDataConstant(ra.RoleDefinitionBindings, SharePointHelper.FarmId, iWeb.Site.ID, iWeb.ID, TaskId);
                UserRightsDataVariable urv = new UserRightsDataVariable();

                // Rows from SharePoint group assignments keep this empty value; only a direct
                // assignment that matches a site administrator sets it to "+".
                urc.SITEADMIN = "";

                if (ra.Member is SPGroup)
                {
                    urv = new UserRightsDataVariable();

                    SPGroup grp = (ra.Member as SPGroup);

                    // urv is reused for every member of the group. GROUP, GROUPID and
                    // GROUPADHIERARCHY stay set for all of them while the identity fields are
                    // overwritten per member, and SetUserRightsMirror copies the values into a new
                    // row each time.
                    urv.GROUP = grp.Name;
                    urv.GROUPID = grp.ID.ToString();
                    urv.ISGROUP = 0;
                    urv.GROUPADHIERARCHY = grp.Name;

                    foreach (SPUser grp_user in grp.Users)
                    {
                        userName = (grp_user != null ? AccessableObjects.DeClaimName(grp_user.LoginName) : null);
                        urv.USER = userName.ToLower();
                        urv.USERNAME = grp_user.Name;
                        urv.ISGROUP = 0;

                        // A domain group inside a SharePoint group is stored under its display
                        // name, marked ISGROUP 1, and queued once per web for directory expansion.
                        if (grp_user.IsDomainGroup)
                        {
                            userName = (grp_user != null ? AccessableObjects.DeClaimName(grp_user.Name) : null);
                            urv.USER = userName.ToLower();

                            // Built-in and everyone-type principals keep an empty USERNAME; for
                            // example, a name beginning "NT AUTHORITY" lowercases to start with
                            // "nt authority" and gets "".
                            if (userName.ToLower().StartsWith("nt authority") || userName.ToLower().StartsWith("everyone"))
                            {
                                urv.USERNAME = "";
                            }
                            else
                            {
                                urv.USERNAME = userName;
                            }
                            urv.ISGROUP = 1;
                            

                            // Add the group to the list of groups to lookup, skip the group if we have seen while processing other users
                            if (!skipDiscoveryOfPermisionsViaAD && !WebGroups.Contains(grp_user.Name))
                            {
                                // The template takes its role flags from this assignment but none
                                // of the group fields, so expanded member rows get their GROUP
                                // values from AttachADGroupsToUsers.
                                UserRightsDataVariable groupLookupRights = new UserRightsDataVariable();
                                groupLookupRights.ISGROUP = 1;
                                groupLookupRights.USER = userName.ToLower();
                                groupLookupRights.USERNAME = userName;

                                UserRightsMirrorData urm = SetUserRightsMirror(urc, groupLookupRights);
                                WebGroups.Add(grp_user.Name, urm);
                            }

                        }
                        else // do not process users from groups who are already in the user list
                        {
                            userName = (grp_user != null ? AccessableObjects.DeClaimName(grp_user.LoginName) : null);
                            urv.USER = userName.ToLower();
                            urv.USERNAME = grp_user.Name;
                            // WebUsers keys are the claim-stripped login as returned, not
                            // lowercased. SortedList key lookups here are case-sensitive, so two
                            // casings of one login become two entries.
                            if (!WebUsers.Contains(userName) && !skipDiscoveryOfPermisionsViaAD)
                            {
                                WebUsers.Add(userName, grp_user.Name);
                            }
                        }

                        UserRightsMirrorData userRightsRow = SetUserRightsMirror(urc, urv);                        
                        // List.Contains compares with UserRightsMirrorData's Equals, so whether a
                        // repeated member is dropped depends on that type's equality.
                        if (!UserPermissions.Contains(userRightsRow))
                        {
                            UserPermissions.Add(userRightsRow);
                        }
                    }
                }
                else
                {
                    urv = new UserRightsDataVariable();

                    SPUser user = (ra.Member as SPUser);
                    
                    userName = (user != null ? AccessableObjects.DeClaimName(user.LoginName) : null);
                    urv.USER = userName.ToLower();
                    urv.USERNAME = user.Name;

                    // The matched administrator is removed here so the loop after the assignments
                    // does not add a second admin-only row for the same person.
                    if (oSitesAdmins.Contains(userName))
                    {
                        urc.SITEADMIN = "+";
                        oSitesAdmins.Remove(userName);                        
                    }

                    if (user.IsDomainGroup)
                    {
                        urv.USER = user.Name.ToLower();
                        if (userName.ToLower().StartsWith("nt authority") || userName.ToLower().StartsWith("everyone"))
                        {
                            urv.USERNAME = "";
                        }
                        else
                        {
                            urv.USERNAME = user.Name;
                        }

                        urv.ISGROUP = 1;

                        // Add the group to the list of groups to lookup, skip the group if we have seen while processing other users
                        if (!skipDiscoveryOfPermisionsViaAD && !WebGroups.Contains(user.Name))
                        {
                            // Unlike the nested case above, USER in this template keeps the
                            // display name's original case.
                            UserRightsDataVariable groupLookupRights = new UserRightsDataVariable();
                            groupLookupRights.ISGROUP = 1;
                            groupLookupRights.USER = user.Name;
                            groupLookupRights.USERNAME = user.Name;

                            UserRightsMirrorData urmGroup = SetUserRightsMirror(urc, groupLookupRights);
                            WebGroups.Add(user.Name, urmGroup);
                        }
                    }
                    else  // do not process users from groups who are already in the user list
                    {
                        if (!WebUsers.Contains(userName) && !skipDiscoveryOfPermisionsViaAD)
                        {
                            WebUsers.Add(userName, user.Name);
                        }
                    }

                    UserRightsMirrorData urm = SetUserRightsMirror(urc, urv);
                    if (!UserPermissions.Contains(urm))
                    {
                        UserPermissions.Add(urm);
                    }
                }
            }

            // Administrators still in oSitesAdmins were not granted rights directly on this web.
            // Each gets a row with only SITEADMIN set: USER is the key in lower case, SITEADMIN is
            // "+", and no role flags are set.
            foreach (string p in oSitesAdmins.Keys)
            {
                SPUser user = (oSitesAdmins[p]) as SPUser;
                UserRightsMirrorData urm = new UserRightsMirrorData();
                urm.FARMGUID = SharePointHelper.FarmId;
                urm.SITEGUID = iWeb.Site.ID;
                urm.WEBGUID = iWeb.ID;
                urm.TASKID= TaskId;
                urm.USER = p.ToLower();
                urm.USERNAME = user.Name;
                urm.SITEADMIN = "+";
                urm.ISGROUP = (user.IsDomainGroup ? 1 : 0);

                // Adding administrators to WebUsers lets directory expansion also attach group
                // rows for them.
                if (!WebUsers.Contains(p) && !skipDiscoveryOfPermisionsViaAD)
                {
                    WebUsers.Add(p, user.Name);
                }

                if (!UserPermissions.Contains(urm))
                {
                    UserPermissions.Add(urm);
                }
            }

            // Expansion runs only when directory discovery is on and at least one domain group was
            // seen; the elapsed time is logged per web as performance data.
            if (!skipDiscoveryOfPermisionsViaAD)
            {
                lookupStart = DateTime.Now;
                if (WebGroups.Count > 0)
                {
                    List<UserRightsMirrorData> adUsersPermissions = AttachADGroupsToUsers(UserPermissions, WebUsers, WebGroups);
                    if (adUsersPermissions.Count > 0)
                        UserPermissions.AddRange(adUsersPermissions);
                    lookupEnd = DateTime.Now;
                    double lookupSeconds = lookupEnd.Subtract(lookupStart).TotalSeconds;
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Info, string.Format("PERF_DATA: {0}, took {1} seconds to process ad group members (new)", iWeb.Title, lookupSeconds.ToString()), TraceSwitches.TraverseUserRights, true);
                }
            }

            return UserPermissions;
        }

        /// <summary>
        /// Sets a "+" flag for each built-in role type found in the bindings. Roles of type None
        /// are custom roles, and their names are joined into OTHER with commas. Example: a
        /// Reader-type role plus custom roles "Approve" and "Audit" give READER "+", NONE "+" and
        /// OTHER "Approve,Audit"; flags for absent types keep their default.
        /// </summary>
        private UserRightsDataConstant GetUserRightsDataConstant(SPRoleDefinitionBindingCollection sprdbc, Guid FarmGuid, Guid SiteGuid, Guid WebGuid, Guid TaskId)
        {
            UserRightsDataConstant urc = new UserRightsDataConstant();

            urc.FARMGUID = SharePointHelper.FarmId;
            urc.SITEGUID = SiteGuid;
            urc.WEBGUID = WebGuid;
            urc.TASKID = TaskId;

            foreach (SPRoleDefinition rd in sprdbc)
            {
                if (rd.Type == SPRoleType.Administrator)
                {
                    urc.ADMINISTRATOR = "+";
                }

                if (rd.Type == SPRoleType.Contributor)
                {
                    urc.CONTRIBUTOR = "+";
                }

                if (rd.Type == SPRoleType.Editor)
                {
                    urc.EDITOR = "+";
                }

                if (rd.Type == SPRoleType.Guest)
                {
                    urc.GUEST = "+";
                }

                if (rd.Type == SPRoleType.None)
                {
                    urc.NONE = "+";

                    if (string.IsNullOrEmpty(urc.OTHER))
                    {
                        urc.OTHER = rd.Name;
                    }
                    else
                    {
                        urc.OTHER += "," + rd.Name;
                    }
                }

                if (rd.Type == SPRoleType.Reader)
                {
                    urc.READER = "+";
                }

                if (rd.Type == SPRoleType.WebDesigner)
                {
                    urc.WEBDESIGNER = "+";
                }
            }

            return urc;
        }

        /// <summary>
        /// Joins the ids and role flags shared by one assignment with the identity fields of one
        /// principal into a new row. Neither input is changed, so callers can reuse them across
        /// rows.
        /// </summary>
        private UserRightsMirrorData SetUserRightsMirror(UserRightsDataConstant urc, UserRightsDataVariable urv)
        {

            UserRightsMirrorData urm = new UserRightsMirrorData()
            {
                TASKID = urc.TASKID,
                FARMGUID = urc.FARMGUID,
                SITEGUID = urc.SITEGUID,
                WEBGUID = urc.WEBGUID,
                ADMINISTRATOR = urc.ADMINISTRATOR,
                CONTRIBUTOR = urc.CONTRIBUTOR,
                EDITOR = urc.EDITOR,
                GUEST = urc.GUEST,
                NONE = urc.NONE,
                OTHER = urc.OTHER,
                READER = urc.READER,
                SITEADMIN = urc.SITEADMIN,
                WEBDESIGNER = urc.WEBDESIGNER,
                GROUP = urv.GROUP,
                GROUPADHIERARCHY = urv.GROUPADHIERARCHY,
                GROUPID = urv.GROUPID,
                ISGROUP = urv.ISGROUP,
                USER = urv.USER,
                USERNAME = urv.USERNAME
            };

            return urm;
        }

        /// <summary>
        /// Compares the lowercased name with four exact entries, and only an exact match returns
        /// false. Example: "BUILTIN" gives false, but "builtin\administrators" gives true because
        /// no prefix test is made.
        /// </summary>
        public bool UserAllowedAdGroupLookup(string username)
        {
            List<string> users = new List<string>();
            users.Add("nt authority");
            users.Add("all authenticated");
            users.Add("builtin");
            users.Add("sharepoint\\system");

            if (users.Contains(username.ToLower()))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Expands each domain group in WebGroups into rows for the users of this web who belong to
        /// it. Member lists come from AdGroupUsersRunning when cached; otherwise they are fetched
        /// under elevated privileges and stored. Only users already in WebUsers can match, so
        /// directory members with no presence on this web add nothing. Each match copies the group
        /// template's ids and flags, sets GROUP and GROUPADHIERARCHY to the group name, GROUPID to
        /// "G" and ISGROUP to 0, and is returned only if WebPerms holds no equal row.
        /// </summary>
        public List<UserRightsMirrorData> AttachADGroupsToUsers(List<UserRightsMirrorData> WebPerms, SortedList WebUsers, SortedList WebGroups)
        {
            List<UserRightsMirrorData> newWebPerms = new List<UserRightsMirrorData>();

            foreach (string grpName in WebGroups.Keys)
            {
                if (!AdGroupUsersRunning.ContainsKey(grpName) || grpName.ToLower().StartsWith("nt authority") || grpName.ToLower().StartsWith("everyone"))
                {
                    List<string> users = new List<string>();
                    // Built-in principals and everyone-type groups are not looked up in the
                    // directory. All users seen on the current web are treated as their members
                    // instead. That list is built again for each web.
                    if (grpName.ToLower().StartsWith("nt authority") || grpName.ToLower().StartsWith("everyone"))
                    {
                        foreach (string p in WebUsers.Keys)
                        {
                            if (!users.Contains(p))
                            {
                                users.Add(p);
                            }
                        }
                    }
                    else
                    {

                        SPSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            // The fetched list replaces the empty one, and its entries are
                            // compared below as exact strings with the WebUsers keys.
                            users = ActiveDirectoryHelper.GetMembersOfAdGroup(grpName, null);
                        });
                    }
                    
                    AdGroupUsersRunning[grpName] = users;
                }

                List<string> grpUsers = AdGroupUsersRunning[grpName];
                List<string> matchedList = new List<string>();

                foreach (string i in WebUsers.Keys)
                {
                    if (grpUsers.Contains(i))
                        matchedList.Add(i);
                }

                foreach (String matchedUser in matchedList)
                {
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("{0} in AD Groups {1}", matchedUser, grpName), TraceSwitches.TraverseUserRights, true);
                    UserRightsMirrorData urm = new UserRightsMirrorData();
                    UserRightsMirrorData urmdSPGrp = (UserRightsMirrorData)WebGroups[grpName];
                    urm.TASKID = urmdSPGrp.TASKID;
                    urm.FARMGUID = urmdSPGrp.FARMGUID;
                    urm.SITEGUID = urmdSPGrp.SITEGUID;
                    urm.WEBGUID = urmdSPGrp.WEBGUID;
                    urm.ADMINISTRATOR = urmdSPGrp.ADMINISTRATOR;
                    urm.CONTRIBUTOR = urmdSPGrp.CONTRIBUTOR;
                    urm.EDITOR = urmdSPGrp.EDITOR;
                    urm.GUEST = urmdSPGrp.GUEST;
                    urm.NONE = urmdSPGrp.NONE;
                    urm.OTHER = urmdSPGrp.OTHER;
                    urm.READER = urmdSPGrp.READER;
                    urm.SITEADMIN = urmdSPGrp.SITEADMIN;
                    urm.WEBDESIGNER = urmdSPGrp.WEBDESIGNER;
                    urm.GROUP = grpName;
                    urm.GROUPADHIERARCHY = grpName;
                    urm.GROUPID = "G";
                    urm.ISGROUP = 0;
                    urm.USER = matchedUser.ToLower();
                    // USERNAME is the display name that WebUsers stored for the matched login.
                    urm.USERNAME = WebUsers[matchedUser].ToString();

                    if (!WebPerms.Contains(urm))
                    {
                        newWebPerms.Add(urm);
                    }
                }

            }

            return newWebPerms;
        }

    }
}
