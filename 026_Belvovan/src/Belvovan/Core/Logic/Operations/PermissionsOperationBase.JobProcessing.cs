/*
 * Runs user-management jobs and adds shared steps for permission reports. ProcessJob reads the
 * job's parameters into UsrMgrData, expands wildcard users, checks them against the farm and hands
 * the work to ActionManager. When a delete asks for replication, it runs a DuplicateUser pass
 * first. ApplyProfilePropertiesFilter, given a web application, resets the source or target lists
 * to the users saved on its first call and then adds profile matches. The site collection report
 * adds rows for groups with no security scopes, and private helpers build rows for anonymous
 * access on webs and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;

//Used By DataRow
using System.Data;

using Belvovan.Datalayer;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.TaskWriter;
using galsaRio.Logic;
using Microsoft.SharePoint.Utilities;
using galsaRioLogic = galsaRio.Logic;
using Belvovan.Core.Logic.Scheduling;
using System.Management;
using galsaRio;

namespace Belvovan.Core.Logic.Operations
{
    public partial class PermissionsOperationBase : OperationBase
    {

        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            UsrMgrData data = null;
            // Parameters saved in the UsrMgrDataMirror format are detected by that name appearing
            // in the XML and converted; any other XML is read directly as UsrMgrData.
            if (job.sParmXml.Contains("UsrMgrDataMirror"))
                data = CoreCommon.PreProcessPreviousDataFormat<UsrMgrDataMirror, UsrMgrData>(job);
            else
                data = CoreCommon.DeserializeXMLToObject<UsrMgrData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, data);
            data.InWildcardSource = AddToData.Invoke(data.usersfrom);
            // Sources are plain login strings but targets are entities, so target logins are
            // projected first and then passed to the same AddToData delegate.
            var userloginNames = data.usersto.Select(ent => ent.Login.ToString());
            data.InWildcardTarget = AddToData.Invoke(userloginNames);

            // Wildcards are expanded before the users string is built, so the farm check and every
            // action see the expanded source list.
            ExpandWildcardUsers(data, job.sJobCode, selection);

            // Joins the source users with semicolons, and the Trim check keeps a separator off the
            // front; for example, users a and b give "a;b".
            string users = string.Empty;
            foreach (string user in data.usersfrom)
            {
                if (users.Trim() != string.Empty) users += ";";
                users += user;
            }
            // If the farm check fails, the job returns before any action runs and job.sStatus is
            // left unchanged.
            if (!Common.AreUsersValidToWorkOnThisFarm(users, job, TaskWriter))
                return;

            Actions.ActionManager action = new Actions.ActionManager();

            // A delete with replication first copies the source users to the targets as a separate
            // DuplicateUser action whose log entry is suppressed.
            if (job.sJobCode == "DeleteUser" && data.blnReplicate)
            {
                data.TaskName = "DuplicateUser";
                data.bDontWriteLog = true; //don't write this sub action to the log task.
                action.ManageUsers("DuplicateUser", TaskID, users, common.guid.ToString(), common.type, job.sUser, data);
                // The same data object goes to the main call, so the targets are cleared and each
                // field changed for the sub action is set back. The following DeleteUser call then
                // only removes the source users.
                data.usersto.Clear();
                data.TaskName = "DeleteUser";
                data.blnReplicate = false;
                data.bDontWriteLog = false;
            }

            // The job code is passed as the action name for every job, including the delete that
            // follows duplication.
            action.ManageUsers(job.sJobCode, TaskID, users, common.guid.ToString(), common.type, job.sUser,  data);

            // Warnings gathered by the action manager become the job's status text.
            job.sStatus = data.sWarnings;
        }

        /// <summary>
        /// Reports SharePoint groups that grant no permissions. It always returns false, unlike the
        /// overload below, which returns true to move on to the next site.
        /// </summary>
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // A setting value of zero turns this report step off entirely.
            if (Common.GetShowNoPermsSPGroupsSetting() == 0)
                return false;

            // When SPAccessC.isOnline is true, nothing is added.
            if (!SPAccessC.isOnline)
            {
                if (this.spGrpsToConsider.Contains(xcAdminResources.GRPSUNUSED) || this.spGrpsToConsider.Contains("SPGROUPSALL")) //this is the local 'flat' query portion that doesn't run during DETECT.
                {
                    // With RestrictContent set to TRUE in any case, group data comes from a nested
                    // USERRIGHTS traverse over this site collection; otherwise the content
                    // database is queried directly.
                    if (CoreCommon.getAppSettings("RestrictContent").ToUpper() == "TRUE")//uses the restrict content section for setup
                    {
                        string[] strAttr = new string[] { "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "GROUPID", "WEBURL", "USER", "SITEGUID", "WEBGUID", "IsSecurityUnique", "RIGHTS", "LIST", "SELECTEDPERMISSIONS", "ISADGROUP", "ADMEMBER", "OTHERSUMMARY" };
                        // The entries in this array are positional, so their order must be kept.
                        // The first joins trv.lstAux with semicolons, for example groups A and B
                        // give "A;B", or is empty when there are none.
                        string[] strAux = { trv.lstAux != null && trv.lstAux.Count > 0 ? String.Join(";", trv.lstAux.ToArray()) : String.Empty, "", "@@@@", "true", "false", "", "false", "SCGROUPS" };
                        DataTable dt = null;
                        // A separate traverse runs the nested query and is disposed as soon as it
                        // returns; only its result table is kept.
                        using (Traverse tr = TraverseFactory.CreateTraverse(trv.blnRunFromWebService, this.trv.sCurrentUser))
                        {
                            dt = tr.TraverseFarmbyTypeGuid(SPLevel.SITE, "USERRIGHTS", strAttr, strAux, spSiteColl.ID.ToString(), "SITE", false);
                        }

                        AddUnusedSharePointGroups(spSiteColl, ref workRow, dt, this.spGroupNameIncludes, trv.lstAux);
                    }
                    else
                    {
                        try
                        {
                            // The named connection points at this site collection's content
                            // database, and the finally block closes it even if a query throws.
                            trv.DBManager.OpenConnection("SPGrpAnalysisConn", spSiteColl.ContentDatabase.DatabaseConnectionString);

                            using (SPWeb rootWeb = spSiteColl.RootWeb)
                            {
                                foreach (SPGroup group in rootWeb.SiteGroups)
                                {
                                    // An empty name filter includes every group. Otherwise the
                                    // group name must contain the filter, compared in lower case;
                                    // for example, the filter "own" matches "Site Owners".
                                    if (string.IsNullOrEmpty(this.spGroupNameIncludes) || group.Name.ToLower().Contains(this.spGroupNameIncludes.ToLower()))
                                    {
                                        var hshParm = new Dictionary<string, object>();
                                        hshParm.Add("@SiteId", spSiteColl.ID);
                                        hshParm.Add("@PrincipalId", group.ID);

                                        // The stored procedure gets the site and group IDs, and a
                                        // group for which it returns no rows is reported as having
                                        // no permissions.
                                        using (var dr = trv.DBManager.GetDatareaderWParms("SPGrpAnalysisConn", "proc_SecGetGroupSecurityScopes", hshParm, CommandType.StoredProcedure))
                                        {
                                            if (dr.HasRows == false)
                                            {
                                                IsLastRowBelongsToNoAccessGrp = true;
                                                // RenewRowSimple receives the current row and the
                                                // USER level, and the row it returns becomes the
                                                // group's row.
                                                workRow = trv.RenewRowSimple(workRow, (SPLevel.USER));

                                                workRow["GroupHasNoPermissions"] = "+";
                                                workRow["GROUP"] = workRow["GROUPADHIERARCHY"] = group.Name;
                                                workRow["GROUPID"] = group.ID;
                                                // The group is reported against the root web, so the
                                                // web columns copy the site columns and the web GUID
                                                // is the root web's ID.
                                                workRow["WEB"] = workRow["SITE"];
                                                workRow["WEBURL"] = workRow["SITEURL"];
                                                workRow["WEBGUID"] = rootWeb.ID;
                                                workRow["isAdmin"] = Details1.isUserSCAdmin(rootWeb, SPAccess.GetUserName());
                                                // A group whose only member is a system account
                                                // counts as empty and gets the no-members text.
                                                if (group.Users.Count == 0 || (group.Users.Count == 1 && isSystemAccount(group.Users[0])))
                                                    workRow["USER"] = "(This group has no members)";
                                                workRow["Unique"] = "true";
                                                workRow["SITEADMIN"] = "+";
                                                foreach (SPUser user in group.Users)
                                                {
                                                    if (!isSystemAccount(user))
                                                    {
                                                        // Each member that is not a system account gets its
                                                        // own VISITOR-level row built from the group row.
                                                        // The row is added to the table only while it is
                                                        // detached, so a row already in a table is not added
                                                        // twice.
                                                        DataRow workRowSub = trv.RenewRowSimple(workRow, (SPLevel.VISITOR));
                                                        workRowSub["USER"] = user.LoginName;
                                                        workRowSub["USERNAME"] = user.Name;

                                                        if (workRowSub.RowState == DataRowState.Detached)
                                                            workRow.Table.Rows.Add(workRowSub);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            trv.DBManager.CloseConnectionIfExists("SPGrpAnalysisConn");
                        }
                    }
                }
            }
            return false;
        }

        public override bool ProcessSiteCollectionReport(Belvovan.SPObjects.IxcCPSite iSite, ref DataRow workRow, SPLevel level)
        {
            // When the report is limited to SITEADMIN and aux entries exist, the site is skipped
            // with true unless at least one entry is a site collection admin of the root web. For
            // example, with aux [A, B] where only B is an admin, processing goes on into the base
            // report.
            if (trv.limitPermission != null && trv.limitPermission.Trim() == "SITEADMIN" && trv.lstAux !=null && trv.lstAux.Count > 0)
            {
                bool isSiteAdmin = true;

                foreach (string sGrp in trv.lstAux)
                {
                  if(Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(iSite.RootWeb, sGrp))
                  {
                  isSiteAdmin = false;
                  break;
                  }
                }
                if (isSiteAdmin) return true; //Continue to next site.
            }

            // The base overload unwraps a CPSite and calls the SPSite overload above; any other
            // site type gives false.
            return base.ProcessSiteCollectionReport(iSite, ref workRow, level);
        }

        /// <summary>
        /// Returns true when no user is left to process: the profile lookup returned true while the
        /// saved list was empty, or a replicated delete has no targets. WAP policies and user
        /// rights return the shared filter's result instead.
        /// </summary>
        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            bool hasNoUser = false;
            if (trv.ActionData != null && trv.ActionData is UsrMgrData)
            {
                #region
                UsrMgrData data = (UsrMgrData)trv.ActionData;
                if (!String.IsNullOrEmpty(data.userProfilePropertyName) && !String.IsNullOrEmpty(data.userProfilePropertyValue))
                {
                    if (data.isSrcPickerUsedProfileSelection)
                    {
                        if (trv.Operation is DuplicateUsersOperation || trv.Operation is DeleteUsersOperation)
                        {
                            // The source users from the job are saved only on the first call. Each
                            // call then resets usersfrom to that saved list before adding profile
                            // matches, so matches from an earlier call are dropped.
                            if (this.firstPassfrom && data.usersfrom.Count > 0)
                                this.usersHolderFrom.AddRange(data.usersfrom.AsEnumerable<string>());
                            this.firstPassfrom = false;
                            data.usersfrom.Clear();
                            if (this.usersHolderFrom.Count > 0)
                                data.usersfrom.AddRange(this.usersHolderFrom);
                            List<string> users = new List<string>();
                            // When GetUserProfiles returns true, nothing is added, and an empty
                            // saved list means there is no user. When it returns false, each found
                            // login not already present in lower case is appended.
                            if (UserProfilesCommon.GetUserProfiles(users, wap, data.userProfilePropertyName, data.userProfilePropertyValue, trv))
                            {
                                if (this.usersHolderFrom.Count == 0)
                                {
                                    hasNoUser = true;
                                }
                            }
                            else
                            {
                                foreach (string user in users)
                                {
                                    if (!data.usersfrom.Contains(user.ToLower()))
                                        data.usersfrom.Add(user);
                                }
                            }
                        }
                    }
                    // Targets are filtered for add operations, and also for duplicate or delete
                    // when the source picker did not use profile selection.
                    if ((trv.Operation is AddUsersOperation || trv.Operation is AddUsersToGroupOperation) ||
                            (!data.isSrcPickerUsedProfileSelection && (trv.Operation is DuplicateUsersOperation || trv.Operation is DeleteUsersOperation)))
                    {
                        // The same save-once-then-reset pattern applies to usersto. Matches are
                        // compared by lower-case login and added as new CPUserEntity objects.
                        if (this.firstPass && data.usersto.Count > 0)
                            this.usersHolder.AddRange(data.usersto.AsEnumerable<CPUserEntity>());
                        this.firstPass = false;
                        data.usersto.Clear();
                        if (this.usersHolder.Count > 0)
                            data.usersto.AddRange(this.usersHolder);
                        List<string> users = new List<string>();
                        if (UserProfilesCommon.GetUserProfiles(users, wap, data.userProfilePropertyName, data.userProfilePropertyValue, trv))
                        {
                            if (this.usersHolder.Count == 0)
                            {
                                hasNoUser = true;
                            }
                        }
                        else
                        {
                            foreach (string user in users)
                            {
                                if (!data.usersto.Select(cp => cp.Login.ToLower()).Contains(user.ToLower()))
                                {
                                    CPUserEntity cpuser = new CPUserEntity();
                                    cpuser.Login = user;
                                    data.usersto.Add(cpuser);
                                }
                            }
                        }
                    }
                }
                #endregion
                // For DELETEUSER, a replicated delete with no targets marks reassignment invalid
                // and reports no user. Otherwise My Sites are deleted for the remaining users when
                // that is requested and users remain.
                if (trv.sGOperationCode == "DELETEUSER" )
                {
                    List<string> lstdeleteMySiteusers = new List<string>();
                    foreach (string user in data.usersfrom)
                    {
                        lstdeleteMySiteusers.Add(user);
                    }
                    SetDontDeleteLists(data, ref lstdeleteMySiteusers);
                    if (data.blnReplicate && data.usersto.Count == 0)
                    {
                        trv.bReassignUsersInvalid = true;
                        hasNoUser = true;
                    }
                    else if (!hasNoUser && data.blnDelMySites && lstdeleteMySiteusers.Count() > 0)
                        UserProfilesCommon.DeleteMySites(lstdeleteMySiteusers, wap, trv);
                }
            }

            // WAP policies and user rights use the shared filter with this object's own profile
            // property fields, and its result replaces hasNoUser.
            if(this is Belvovan.Core.Logic.Operations.WAPPoliciesOperation || this is Belvovan.Core.Logic.Operations.UserRightsOperation)
                return PermissionsCommon.ApplyProfilePropertiesFilter(wap, this.OpName, this.userProfilePropertyName, this.userProfilePropertyValue, trv, InitUsersGroups);

            return hasNoUser;
        }

        /// <summary>
        /// Users found in both the source and target lists, ignoring case, are recorded once each
        /// in trv.lstDontDeleteUsers. For example, source [Ann, Bob] with target [ann] records
        /// "ann" and leaves [Bob] to delete.
        /// </summary>
        private void SetDontDeleteLists(UsrMgrData data,ref List<string> lstdeleteMySiteusers)
        {
            IEnumerable<string> destUsrs = data.usersto.Select(i => i.Login.ToLower());

            // check for non-delete condition...
            List<string> intersection = data.usersfrom.Select(i => i.ToLower()).Intersect(destUsrs, i => i).ToList<string>();
            if (intersection.Count() > 0)
            {
                foreach (string tu in intersection)
                {
                    if (!trv.lstDontDeleteUsers.Contains(tu)) trv.lstDontDeleteUsers.Add(tu);
                    // Users are removed without regard to case, so an entry whose case differs
                    // from the source is removed from the delete list too.
                    lstdeleteMySiteusers.RemoveAll(u => string.Equals(u, tu, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Adds at most one row, for a web or for a list, when anonymous access applies. Any
        /// exception is only traced at Info level and does not reach the caller.
        /// </summary>
        private void AddAnonymousAccessRows(DataRow workRow, Microsoft.SharePoint.ISecurableObject host)
        {
            try
            {
                SPWeb web = host as SPWeb;
                SPList list = host as SPList;
                if (web != null)
                {
                    // If Anonymous access is disabled in web app settings, ignore web setting
                    if (!web.Site.WebApplication.IisSettings[SPUrlZone.Default].AllowAnonymous)
                        return;

                    // On labels the row as the entire website, while Enabled labels it as lists
                    // and libraries.
                    if (web.AnonymousState == SPWeb.WebAnonymousState.On || web.AnonymousState == SPWeb.WebAnonymousState.Enabled)
                    {
                        string perm = string.Empty;
                        workRow = trv.RenewRowSimple(workRow, (SPLevel.FOLDER));
                        if (web.AnonymousState == SPWeb.WebAnonymousState.On)
                            perm = xcAdminResources.Entire_Website;
                        if (web.AnonymousState == SPWeb.WebAnonymousState.Enabled)
                            perm = xcAdminResources.List_and_Libraries;
                        workRow = AddAnonymousRow(workRow, perm);
                        workRow.Table.Rows.Add(workRow);
                    }
                }
                else if (list != null)
                {
                    // For a unique-only traverse, lists that inherit permissions are skipped.
                    if (!list.HasUniqueRoleAssignments && trv.isUniqueOnly)
                        return;

                    // A list is reported when its parent web allows anonymous access in either
                    // state. The label is built from the list's anonymous mask, and the list's
                    // item count and title are added.
                    if (list.ParentWeb.AnonymousState == SPWeb.WebAnonymousState.On || list.ParentWeb.AnonymousState == SPWeb.WebAnonymousState.Enabled)
                    {
                        workRow = trv.RenewRowSimple(workRow, (SPLevel.LISTITEMSITEMS));
                        string perm = GetPermissionType(list.AnonymousPermMask64);
                        workRow = AddAnonymousRow(workRow, perm);
                        Traverse.SetData(workRow, "AccessItems", list.ItemCount.ToString());
                        Traverse.SetData(workRow, "Title", list.Title);
                        Traverse.SetData(workRow, "LISTNAME", list.Title);
                        workRow.Table.Rows.Add(workRow);
                    }
                }
            }
            catch (Exception ex)
            {
                CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Error while evaluating the AddAnonymousAccessRows()\n" + ex.Message, Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// Sets the anonymous user with a blank user name, writes the label to both OTHER columns
        /// and returns the same row object.
        /// </summary>
        private DataRow AddAnonymousRow(DataRow workRow, string custom)
        {
            Traverse.SetData(workRow, "USER", xcAdminResources.Anonymous_User);
            Traverse.SetData(workRow, "USERNAME", " ");
            Traverse.SetData(workRow, "OTHER", custom);
            Traverse.SetData(workRow, "OTHERSUMMARY", custom);
            return workRow;
        }

        /// <summary>
        /// Builds the label from the mask's enum text: Open or EmptyMask set a base label, and
        /// View, Add, Edit and Delete are appended when their flag names appear. For example, a
        /// mask of ViewListItems and AddListItems gives the View label, then ", " and the Add
        /// label.
        /// </summary>
        private string GetPermissionType(SPBasePermissions perm)
        {
            string PermTypes = string.Empty;
            if (string.Compare(perm.ToString(), "Open") == 0)
                PermTypes = xcAdminResources.OpenAccess;
            if (string.Compare(perm.ToString(), "EmptyMask") == 0)
                PermTypes = xcAdminResources.Neither;

            if (perm.ToString().Contains("ViewListItems"))
                PermTypes += xcAdminResources.View;
            if (perm.ToString().Contains("AddListItems"))
                PermTypes += ", " + xcAdminResources.Add;
            if (perm.ToString().Contains("EditListItems"))
                PermTypes += ", " + xcAdminResources.Edit;
            if (perm.ToString().Contains("DeleteListItems"))
                PermTypes += ", " + xcAdminResources.Delete;

            return PermTypes;
        }

    }
}
