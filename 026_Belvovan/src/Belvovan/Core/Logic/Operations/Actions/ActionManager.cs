/*
 * Runs administrative actions across a SharePoint farm and records each run in the task log. The
 * actions cover users, group permissions, audit, features, inheritance, site collections, lists,
 * metadata, workflows and storage. Most action methods first call InitializeAction, which through
 * InitAsyncProcessing builds a new Traverse in the shared trv field and loads the task id, the
 * action data and the run user into it. The method then hands an operation key, a starting level
 * and node column names to trv.TraverseFarmbyTypeGuid, often inside RunWithElevatedPrivileges.
 * Afterwards it writes a summary, either as a TopInfo row passed to ProtoActions.SetTaskInfo or as
 * a UserData XML string written by OperationBase.TaskWriter, and disposes trv. Because trv and
 * currentUser are instance fields, each call replaces the state left by the previous action on the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Belvovan.Core.Logic.Operations.Actions;

using Belvovan.Lib;
using Belvovan.Datalayer;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;

using galsaRio.Logic;
using galsaRio.Reports;


using quaveRex.Logic.CommonProcessing;
using System.Text.RegularExpressions;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.Operations.Actions
{

    public class ActionManager
    {
        /// <summary>
        /// Captured from HttpContext.Current when the manager is built. InitAsyncProcessing puts it
        /// back as the current context when not hosted, and the delete-user and collection paths
        /// set an item on it before traversing.
        /// </summary>
        public HttpContext context;

        public DateTime DiscoveryStart = DateTime.MinValue;
       
        /// <summary>
        /// The Traverse the current action runs on. InitializeAction replaces it on every call, and
        /// several methods dispose and replace it again, so the field only holds the latest
        /// action's Traverse and calls on one instance overwrite each other's value.
        /// </summary>
        public Traverse trv;

        public const string DISCOVERYCONN = "DISCOVERY";
        /// <summary>
        /// User name that InitAsyncProcessing hands to TraverseFactory.CreateTraverse. It keeps its
        /// value between calls, so a value set by ManagePermissionsInheritance also reaches later
        /// actions on the same instance.
        /// </summary>
        public String currentUser = String.Empty;

        /// <summary>
        /// The context is read only here. A manager built outside a request stores null, and
        /// InitAsyncProcessing would then install that null as HttpContext.Current in non-hosted
        /// mode.
        /// </summary>
        public ActionManager()
        {
            context = HttpContext.Current;

        }

        /// <summary>
        /// Returns the trv field as it stands, so it reflects whichever Traverse the last action
        /// installed, including one that action has already disposed in its finally block.
        /// </summary>
        public galsaRio.Logic.Traverse TraverseObj
        {
            get { return trv; }
        }

        /// <summary>
        /// Runs the FARMUSERCOUNT traversal from WEB level over the FARM, WAP and SITE node columns
        /// with elevated rights, then writes a task entry that carries only the operation name.
        /// </summary>
        public void CalculateFarmUserCount(string taskID, galsaRio.Logic.ActionDataHolder data, string guid, string type, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            try
            {
                System.Data.DataTable dt = null;
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // When isClientOM is false, the run user becomes the value DeClaimName returns
                    // for the config site's web application pool account, and that user's values
                    // are loaded into trv.oUser. The log entry below is then written under that
                    // account.
                    if (!SPAccessCore.SPAccessC.isClientOM)
                    {
                        string sUser = SPAccessCore.CoreSPCompatible.DeClaimName(SPAccessCore.CoreSPCompatible.GetCPConfigSite().Site.WebApplication.ApplicationPoolUserName);
                        trv.sCurrentUser = sUser;
                        trv.oUser = galsaRio.Logic.RelaxedS.GetCPUserValues(sUser);
                    }

                    dt = trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "FARMUSERCOUNT", sNodes, "", guid, type, false);
                });

                WebDataManager dbManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("TASKLOG");

                string op = "Calculate Farm User Count";
                String xml = "<UserData>" + "<TopInfo>" + "<operation>" + op + "</operation>" + "</TopInfo>" + "</UserData>";
                // Written under trv.sCurrentUser, which is the application pool account when the
                // elevated block set it, and otherwise whatever InitializeAction loaded.
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);
            }
            finally
            {
                // The finally block releases the Traverse even when the traversal or the log write
                // throws.
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Same shape as CalculateFarmUserCount, but it traverses from SERVER level and leaves the
        /// run user alone, so the log entry uses the user that InitializeAction set.
        /// </summary>
        public void GrantAccessRights(string taskID, galsaRio.Logic.ActionDataHolder data, string guid, string type, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            try
            {
                System.Data.DataTable dt = null;
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dt = trv.TraverseFarmbyTypeGuid(SPLevel.SERVER, " GRANTACCESSRIGHTS", sNodes, "", guid, type, false);
                });

                WebDataManager dbManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("TASKLOG");

                string op = "Configure Web Application";
                String xml = "<UserData>" + "<TopInfo>" + "<operation>" + op + "</operation>" + "</TopInfo>" + "</UserData>";
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);

            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }


        /// <summary>
        /// Handles delete, migrate, duplicate, add, add-to-group and delete-group user tasks.
        /// TaskName is mapped to a traversal key, an optional permissions backup runs first, and
        /// then the WEB-level traversal runs. A UserData summary is logged afterwards unless the
        /// task came in as a migrate or a clean group add.
        /// </summary>
        public void ManageUsers(string TaskName, string taskID, string users, string guid, string type, string admin, galsaRio.Logic.UsrMgrData data)
        {
            List<String> parms = new List<String>();

            //if HOSTED, no user limit
            if (!SPAccessCore.SPAccessC.isHosted)
            {
                // ExceededMaxUsers writes its own failure log entry, so returning here ends the
                // task before any Traverse is created for it.
                if (ExceededMaxUsers(TaskName, taskID, admin, data)) return;
            }

            string AddUsersFrom = string.Empty;
            // MigrateUser runs as DeleteUser. AddUsersFrom remembers the requested task so that
            // the summary log further down is skipped for it.
            if (TaskName == "MigrateUser")
            {
                TaskName = "DeleteUser";
                AddUsersFrom = "MigrateUser";
            }

            // AddUser2GroupClean runs as AddUser2Group. The remembered name adds a second "True"
            // parameter to the traversal and also skips the summary log.
            if (TaskName == "AddUser2GroupClean")
            {
                TaskName = "AddUser2Group";
                AddUsersFrom = "AddUser2GroupClean";
            }
            //Don't manage users if username is empty or no profile selected for profile based add users
            if (string.IsNullOrEmpty(users) && data.userProfilePropertyName == string.Empty)
            {
                if (TaskName == "DeleteUser" || TaskName == "DuplicateUser")
                    return;
            }


            // A replicate delete with no target users and no profile property does nothing. It
            // returns before InitializeAction, so trv is left as it was.
            if (data.usersto.Count() == 0 && data.userProfilePropertyName == string.Empty && data.blnReplicate && TaskName == "DeleteUser")
            {
                return;
            }

            // The scheduler flag is true whenever data is present, so a non-empty
            // data.sScheduledCurrentUser always becomes the run user here.
            InitializeAction(taskID, data, (data != null));

            try
            {
                DataTable WAPTable = null;

                string oper = "";
                if (TaskName == "DeleteUser")
                {
                    string[] sNodes = new String[6] { "FARM", "SERVER", "WAP", "USER", "WAPGUID", "WAPRIGHTS" };
                    // The server-level WAP traversal runs only when the target type is not SITE
                    // and isClientOM is false, and it sets the AdminPort context item first. The
                    // resulting table is named userWAP so that it appears under that element in
                    // the logged XML.
                    if (type != "SITE" && !SPAccessCore.SPAccessC.isClientOM)
                    {
                        SPLevel level = SPLevel.SERVER;

                        string[] wapParms = { users, "a" };
                        context.Items["Microsoft.SharePoint.AdminPort"] = true;
                        WAPTable = trv.TraverseFarmbyTypeGuid(level, "DELETEWAPUSERS", sNodes, wapParms, guid, type, false);
                        WAPTable.TableName = "userWAP";

                    }
                    else
                        WAPTable = ReportsCommon.createEmptyTable(sNodes, "userWAP");

                    oper = "DELETEUSER";
                }
                else if (TaskName == "DuplicateUser")
                    oper = "COPYUSER";
                else if (TaskName == "AddUser")
                    oper = "ADDUSER";
                else if (TaskName == "AddUser2Group")
                {
                    // ParseUsers takes users by ref and may rewrite it; the rewritten value is
                    // what the traversal parameters receive below. Each parsed login is appended
                    // to data.usersto as an entity with only Login set.
                    string[] usersArray = PermissionsCommon.ParseUsers(ref users, trv, SPFarm.Local).ToArray();

                    foreach (string u in usersArray)
                    {
                        CPUserEntity userEntity = new CPUserEntity();
                        userEntity.Login = u;
                        data.usersto.Add(userEntity);
                    }

                    oper = "ADDUSERS2GROUP";

                }
                else if (TaskName == "DeleteGroup")
                    oper = "DELETEGROUPS";

                // The backup runs before any change is made. bBackupFirst is cleared whatever the
                // outcome, so data no longer asks for a backup afterwards.
                if (data.bBackupFirst)
                {
                    SPAccessCore.SPAccessC.GetFarm();

                    string failedMessage = String.Empty;

                    {
                        WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                        failedMessage = PermissionBackupOperation.CreateBackupsForSelection(taskID, trv.sCurrentUser, HttpContext.Current, data.selection, dbManager);
                    }

                    data.bBackupFirst = false;

                    // A non-empty message means the backup failed. The task is logged as failed
                    // with text such as "DELETEUSER: Permissions backup failed: X", and the method
                    // returns without traversing.
                    if (!string.IsNullOrEmpty(failedMessage))
                    {
                        string xml = string.Empty;
                        {
                            WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                            string message = oper + ": " + "Permissions backup failed: " + failedMessage;
                            xml = "<UserData>" + "<TopInfo>" + "<operation>" + message + "</operation>" + "</TopInfo>" + "</UserData>";
                            OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, admin, dbManager, TaskName);
                            OperationBase.TaskWriter.WriteTaskDetail(taskID, dbManager, SPAccessCore.SPAccessC.GetCPConfigurationRootSite(), failedMessage, true);
                            dbManager.CloseConnection("TASKLOG");
                        }

                        //Exit here
                        return;
                    }
                }

                // Thirteen column names for the WEB-level result table, which ends up as a table
                // in the logged DataSet.
                string[] sWebNodes = new String[13] { "FARM", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "GROUPID", "USER", "SITEGUID", "WEBGUID", "WEBURL", "IsSecurityUnique", "RIGHTS" };

                // InitializeAction stored data in trv.ActionData, so gdata is the same object as
                // data here.
                UsrMgrData gdata = trv.ActionData as UsrMgrData;

                // The parameter list starts with users as ParseUsers may have rewritten it.
                // AddUser2GroupClean with bRemoveDirectPerms gives { users, "True", "True" },
                // plain AddUser2Group with the flag gives { users, "True" }, and without the flag
                // the list is only { users }.
                List<String> parameters = new List<String>() { users };

                if (oper == "ADDUSERS2GROUP" && gdata.bRemoveDirectPerms)
                {
                    parameters.Add(true.ToString());
                    if (AddUsersFrom == "AddUser2GroupClean")
                        parameters.Add(true.ToString());
                }

                // RAMP processing
                DataTable final = trv.TraverseFarmbyTypeGuid(SPLevel.WEB, oper, sWebNodes, parameters.ToArray(), guid, type, false);

                // The summary log is skipped for tasks that came in as MigrateUser or
                // AddUser2GroupClean.
                if (AddUsersFrom != "MigrateUser" && AddUsersFrom != "AddUser2GroupClean")
                {
                    DataTable taskInfo = new DataTable("TopInfo");

                    ReportsCommon.createColumns(new String[] { "Users", "type", "guid", "CopyTo", "Warnings" }, taskInfo);

                    DataRow dr = taskInfo.NewRow();

                    string profileInfo = !string.IsNullOrEmpty(gdata.userProfilePropertyName) ? gdata.userProfilePropertyName + " : " + gdata.userProfilePropertyValue : "";

                    // The four user tasks show the wildcard source text. DeleteGroup and any other
                    // name show the raw users string.
                    if (TaskName == "DeleteUser" || TaskName == "AddUser" || TaskName == "AddUser2Group" || TaskName == "DuplicateUser")
                        dr["Users"] = gdata.InWildcardSource;
                    else
                        dr["Users"] = users;

                    // Each ';'-separated entry is converted to its display login before being
                    // stored.
                    dr["Users"] = GetDisplayUsersList((string)dr["Users"]);

                    // Profile info goes to Users when the source picker used profile selection,
                    // and to CopyTo further down otherwise. For example, Users "a" with profile
                    // "Dept : HR" gives "a; Dept : HR", and an empty Users gives just "Dept : HR".
                    if (gdata.isSrcPickerUsedProfileSelection && !string.IsNullOrEmpty(profileInfo))
                    {
                        dr["Users"] = string.IsNullOrEmpty(dr["Users"].ToString())
                            ? profileInfo
                            : dr["Users"] + "; " + profileInfo;
                    }

                    dr["type"] = type;
                    // DeleteGroup tasks record the fixed type "DeleteGroup" instead of the type
                    // passed in.
                    if (oper == "DELETEGROUPS")
                        dr["type"] = "DeleteGroup";

                    dr["guid"] = guid;

                    // CopyTo holds the wildcard target only for DeleteUser and DuplicateUser. It
                    // is set by the first branch when target users exist, and by the second branch
                    // for DuplicateUser without targets. Every other case, including the first
                    // branch without a wildcard target, leaves an empty string.
                    if (gdata != null && gdata.usersto.Count > 0 &&
                         TaskName != "AddUser" &&
                         TaskName != "AddUser2Group" &&
                         TaskName != "DeleteGroup"
                        )
                    {
                        StringBuilder cpTo = new StringBuilder(200);

                        if (!string.IsNullOrEmpty(gdata.InWildcardTarget))
                        {
                            if (TaskName == "DeleteUser" || TaskName == "DuplicateUser")
                            {
                                cpTo.Append(gdata.InWildcardTarget);
                            }
                        }

                        dr["CopyTo"] = cpTo.ToString();
                    }
                    else if (!string.IsNullOrEmpty(gdata.InWildcardTarget) && TaskName == "DuplicateUser")
                    {
                        dr["CopyTo"] = gdata.InWildcardTarget;
                    }
                    else
                    {
                        dr["CopyTo"] = "";
                    }
                    // The CopyTo text gets the same display-login conversion as Users before any
                    // profile info is appended.
                    dr["CopyTo"] = GetDisplayUsersList((string)dr["CopyTo"]);

                    if (!gdata.isSrcPickerUsedProfileSelection && !string.IsNullOrEmpty(profileInfo))
                    {
                        dr["CopyTo"] = string.IsNullOrEmpty(dr["CopyTo"].ToString())
                            ? profileInfo
                            : dr["CopyTo"] + "; " + profileInfo;
                    }

                    dr["Warnings"] = gdata.sWarnings;
                    taskInfo.Rows.Add(dr);


                    DataSet doc = new DataSet("UserData");
                    doc.Tables.Add(taskInfo);

                    // Only DeleteUser adds the userWAP table; a MigrateUser task never reaches
                    // this point.
                    if (TaskName == "DeleteUser")
                    {
                        if (WAPTable != null)
                            doc.Tables.Add(WAPTable);
                    }

                    if (final != null)
                        doc.Tables.Add(final);

                    // GetXml produces a UserData root with one element per table row, TopInfo
                    // first. This matches the shape of the hand-built XML that other actions log.
                    string userdataLog = doc.GetXml();

                    // bDontWriteLog suppresses only this summary; the traversal has already run by
                    // now.
                    if (!data.bDontWriteLog)
                    {
                        OperationBase.TaskWriter.WriteTaskInfo(taskID, userdataLog, admin, TaskName, trv);
                    }
                }
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Splits on ';', converts each entry through SPAccessC.GetUserDisplayLogin and joins the
        /// results with ';'. For example, "a;b" becomes display(a);display(b). The number of
        /// entries never changes, empty entries such as the tail of "a;" also go through the
        /// converter, and null or empty input is returned unchanged.
        /// </summary>
        public static string GetDisplayUsersList(string Users)
        {
            if (string.IsNullOrEmpty(Users)) return Users;

            string[] usersArray = Users.Split(new char[] { ';' });

            for (int i = 0; i < usersArray.Length; i++)
            {
                usersArray[i] = SPAccessC.GetUserDisplayLogin(null, usersArray[i]);
            }

            return string.Join(";", usersArray);
        }

        /// <summary>
        /// Compares the counts of source and target users against GetMaxUsersForActions. When
        /// either list is longer, it logs a failed task entry with the reason and returns true;
        /// otherwise it writes nothing and returns false. A count equal to the limit passes.
        /// </summary>
        public bool ExceededMaxUsers(string TaskName, string taskID, string admin, galsaRio.Logic.UsrMgrData data)
        {
            int maxCount = galsaRio.Logic.Common.GetMaxUsersForActions();

            if (((data.usersfrom != null) && (data.usersfrom.Count > maxCount) || (data.usersto != null && data.usersto.Count > maxCount)))
            {
                string usersFromMessage = string.Empty;
                string usersToMessage = string.Empty;

                string message = string.Empty;
                string xml = string.Empty;
                galsaRio.Logic.Traverse trv2 = new galsaRio.Logic.Traverse(false, true, taskID);

                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");
                {
                    if (data.usersfrom != null && data.usersfrom.Count > maxCount)
                        usersFromMessage = "The number of source users (" + data.usersfrom.Count + ") " + "has exceeded the allowable threshold of " + maxCount.ToString();

                    if (data.usersto != null && data.usersto.Count > maxCount)
                        usersToMessage = "The number of target users (" + data.usersto.Count + ") " + "has exceeded the allowable threshold of " + maxCount.ToString();

                    // Each part ends with ';'. With a limit of 100, 150 source users and 50 target
                    // users, the message is "The number of source users (150) has exceeded the
                    // allowable threshold of 100;".
                    message = (usersFromMessage.Length > 0 ? usersFromMessage + ";" : "") + (usersToMessage.Length > 0 ? usersToMessage + ";" : "");

                    // The operation text is prefixed with "ADDUSER: " whatever TaskName the caller
                    // passed; TaskName itself is written to the log as the task name.
                    string oper = "ADDUSER: " + message;

                    xml = "<UserData>" + "<TopInfo>" + "<operation>" + oper + "</operation>" + "</TopInfo>" + "</UserData>";

                    OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, admin, dbManager, TaskName);
                    OperationBase.TaskWriter.WriteTaskDetail(taskID, dbManager, SPAccessCore.SPAccessC.GetCPConfigurationRootSite(), message, true);
                    dbManager.CloseConnection("TASKLOG");
                }

                trv2.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the MIGRATEUSER traversal from FARM level with only the FARM node column, then
        /// records the migrate options through SetTaskInfo.
        /// </summary>
        public void MigrateUsers(string taskID, string admin, galsaRio.Logic.xcMigrateUserData data, string guid, string type, bool isFromScheduler)
        {
            try
            {
                InitializeAction(taskID, data, isFromScheduler);

                // RAMP Processing
                string[] sNodes = new String[1] { "FARM" };
                trv.TraverseFarmbyTypeGuid(SPLevel.FARM, "MIGRATEUSER", sNodes, string.Empty, guid, type, false);
                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "VerifySID", "ProcessADGroups", "RemovePermissionsForTarget", "Exclude" }, taskInfo);

                DataRow dr = taskInfo.NewRow();

                // Boolean options are stored as "True" or "False" text.
                dr["VerifySID"] = data.blnVerifySid.ToString();
                dr["ProcessADGroups"] = data.blnProcessADGrps.ToString();
                dr["RemovePermissionsForTarget"] = data.blnRemovePermOfTargetAcc.ToString();
                dr["Exclude"] = data.excludeUsers;


                ProtoActions.SetTaskInfo(taskID, admin, taskInfo, dr, "MigrateUser", trv);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Maps SetGroupPerm and DeleteGroupPerm to traversal keys and runs from CONFIGURATION
        /// level without elevation. Any other TaskName passes an empty key and is logged with
        /// Permissions "All".
        /// </summary>
        public void ManageGroupPermissions(string TaskName, string taskID, string guid, string type, string admin, galsaRio.Logic.UsrMgrData data, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);
            try
            {
                string oper = string.Empty;
                if (TaskName == "SetGroupPerm")
                    oper = "SETGROUPPERMISSION";
                else if (TaskName == "DeleteGroupPerm")
                    oper = "DELGROUPPERMISSION";


                string[] sNodes = new String[4] { "FARM", "SERVER", "WAP", "USER" };
                trv.TraverseFarmbyTypeGuid(SPLevel.CONFIGURATION, oper, sNodes, "", guid, type, false);

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "Permissions" }, taskInfo);

                DataRow dr = taskInfo.NewRow();

                if (oper == "SETGROUPPERMISSION")
                {
                    dr["Permissions"] = data.sPermission;
                }
                else
                {
                    dr["Permissions"] = "All";
                }

                ProtoActions.SetTaskInfo(taskID, admin, taskInfo, dr, TaskName, trv);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Passes the selection on only when it has at least one node and the first node is not
        /// FARM. For example, [FARM, WAP] or an empty list sends null, while [SITE] is passed as it
        /// is.
        /// </summary>
        public void BackupPermission(string taskID, string userName, List<PTTreeNode> selection)
        {
            List<PTTreeNode> exactSelection = null;

            if (selection != null && selection.Count >= 1 && selection[0].type != "FARM")
            {
                exactSelection = selection;
            }

            PermissionBackupOperation.BackupPermission(taskID, userName, context, exactSelection);
        }

        /// <summary>
        /// Overload that supplies no selection, leaving the scope to PermissionBackupOperation.
        /// </summary>
        public void BackupPermission(string taskID, string userName)
        {
            PermissionBackupOperation.BackupPermission(taskID, userName, context);
        }

        /// <summary>
        /// Applies audit settings from WEB level with elevated rights and returns the taskID it was
        /// given.
        /// </summary>
        public String ManageAudit(string taskID, string admin, galsaRio.Logic.CollectionData data, string guid, string type, bool isFromScheduler)
        {

            InitializeAction(taskID, data, isFromScheduler);

            // These set the flags on the same object that InitializeAction stored as
            // trv.ActionData, overriding whatever the caller sent.
            data.blnPropagate2Lists = true;
            data.blnPropagate2Items = true;

            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };

            try
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "SETAUDIT", sNodes, "", guid, type, false);
                });

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "AuditSettings" }, taskInfo);

                DataRow dr = taskInfo.NewRow();

                // The flags description is followed by " - " and the AddSettings resource text
                // only when addAudit is set.
                dr["AuditSettings"] = AuditLogOperation.GetAuditSettingsDescription(data.AuditFlags) + (data.addAudit ? " - " + xcAdminResources.AddSettings : "");

                ProtoActions.SetTaskInfo(taskID, admin, taskInfo, dr, "SetAudit", trv);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }

            return taskID;
        }

        /// <summary>
        /// Defaults to the "WebFeatures" key at WEB level. A TaskName of "CollectionFeatures"
        /// switches to the "SiteFeatures" key at SITE level and marks the log as site collection.
        /// </summary>
        public String ManageFeatures(string taskID, string admin, galsaRio.Logic.xcFeatureData data, string guid, string type, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);

            string[] sNodes = new String[4] { "FARM", "WAP", "SITE", "WEB" };
            String sOperation = "WebFeatures";
            SPLevel level = SPLevel.WEB;
            bool bCollection = false;

            if (data.TaskName == "CollectionFeatures")
            {
                sOperation = "SiteFeatures";
                level = SPLevel.SITE;
                bCollection = true;
            }

            bool needRestore = false;
            bool blnDigestState = false;

            // The web application form digest is turned off only for interactive runs, and it is
            // restored to its earlier state on the same site's web application once the task
            // ends, also when the traversal throws.
            if (!isFromScheduler)
            {
                blnDigestState = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(SPContext.Current.Site);
                needRestore = true;
            }

            try
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // The run user is set to admin inside the elevated block, replacing any
                    // scheduled user that InitializeAction set.
                    trv.sCurrentUser = admin;
                    galsaRio.Logic.RelaxedS.GetCPUserValues(trv.sCurrentUser);
                    trv.TraverseFarmbyTypeGuid(level, sOperation, sNodes, "", guid, type, false);
                });

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "Operation", "Features" }, taskInfo);

                DataRow dr = taskInfo.NewRow();

                // For example "Activate WEB Features", or "Deactivate Site Collection Features"
                // for collection features.
                dr["Operation"] = (data.blnDeactivate ? "Deactivate " : "Activate ") + (bCollection ? "Site Collection" : level.ToString()) + " Features";
                // Feature names are joined with ", "; for example, A and B give "A, B".
                dr["Features"] = String.Join(", ", data.FeatureNames.ToArray());

                ProtoActions.SetTaskInfo(taskID, admin, taskInfo, dr, data.TaskName, trv);
            }
            finally
            {
                // needRestore is true only when the digest was turned off above, so scheduled runs
                // never touch it.
                if (needRestore)
                {
                    Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(SPContext.Current.Site, blnDigestState);
                }
                if (trv != null)
                    trv.Dispose();
            }

            return taskID;
        }

        /// <summary>
        /// currentUser is set before InitializeAction because InitAsyncProcessing hands that field
        /// to TraverseFactory.CreateTraverse. With the two lines reversed, the Traverse would be
        /// built with the previous value.
        /// </summary>
        public void ManagePermissionsInheritance(string taskID, string user, galsaRio.Logic.xcPermissionsInheritanceData data, string guid, string type, bool isFromScheduler)
        {
            currentUser = user;
            InitializeAction(taskID, data, isFromScheduler);

            string[] sNodes = new String[4] { "FARM", "WAP", "SITE", "WEB" };
            try
            {
                trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "PERMISSIONSINHERITANCE", sNodes, string.Empty, guid, type, false);

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "Operation" }, taskInfo);

                DataRow dr = taskInfo.NewRow();

                // For example, blnRestore false and blnCopy true give "Break Inheritance - Copy
                // Permissions from Parent". When both blnCopy and blnLeave are set, both suffixes
                // are appended in that order.
                string operation = data.blnRestore ? "Restore Inheritance" : "Break Inheritance";

                if (data.blnCopy) operation += " - Copy Permissions from Parent";
                if (data.blnLeave) operation += " - Leave Permissions Empty";

                dr["Operation"] = operation;

                ProtoActions.SetTaskInfo(taskID, user, taskInfo, dr, "PermissionsInheritance", trv);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Convenience overload with blnRunFromWebService set to false.
        /// </summary>
        public String ManageCollections(string taskID, string admin, galsaRio.Logic.CollectionData data, string guid, string type)
        {
            return ManageCollections(taskID, admin, data, guid, type, false);
        }

        /// <summary>
        /// The web-service flag is passed as InitializeAction's scheduler flag, so it also decides
        /// whether the scheduled user applies.
        /// </summary>
        public String ManageCollections(string taskID, string admin, galsaRio.Logic.CollectionData data, string guid, string type, bool blnRunFromWebService)
        {
            InitializeAction(taskID, data, blnRunFromWebService);
            string returnValue = "";
            context.Items["Microsoft.SharePoint.AdminPort"] = true;
            List<string> users = new List<string>();
            // Security groups are listed by Description and every other entity by Login; the names
            // are joined with "; " into Administrators.
            if (data.users.Count > 0)
            {
                foreach (CPUserEntity user in data.users)
                {
                    if (user.EntityType == "SecGroup")
                        users.Add(user.Description);
                    else
                        users.Add(user.Login);
                }
            }

            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };

            try
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    bool blnDigestState;
                    // The digest is turned off and restored around the traversal within the same
                    // elevated delegate. The restore also runs when the traversal throws.
                    SPWeb cpConfigSite = SPAccessCore.SPAccessC.GetCPConfigurationRootSite();
                    { blnDigestState = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(cpConfigSite.Site); }
                    try
                    {
                        trv.TraverseFarmbyTypeGuid(SPLevel.SITE, "SETCOLLECTION", sNodes, "", guid, type, false);
                    }
                    finally
                    { Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(cpConfigSite.Site, blnDigestState); }
                });

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "Administrators", "Collections", "QuotaTemplate", "StorageLimit", "WarningLimit", "ClearPortal", "PortalName", "PortalURL", "AuditSettings", "SearchSettings", "SPDesignerSettings", "SPAuditLogTrimmingSettings" },
                    taskInfo);

                DataRow dr = taskInfo.NewRow();
                dr["Administrators"] = string.Join("; ", users.ToArray());
                dr["QuotaTemplate"] = data.QuotaTemplate;

                // A negative limit leaves the column unset, while zero or more is recorded as its
                // number. Portal name and address are recorded only when they are not the empty
                // string.
                if (data.Limit1 >= 0)
                    dr["StorageLimit"] = data.Limit1.ToString();
                if (data.Limit2 >= 0)
                    dr["WarningLimit"] = data.Limit2.ToString();
                if (data.clearPortal)
                    dr["ClearPortal"] = "true";
                if (data.PortalName != "")
                    dr["PortalName"] = data.PortalName;
                if (data.PortalAddress != "")
                    dr["PortalURL"] = data.PortalAddress;

                if (data.setAudit)
                    dr["AuditSettings"] = AuditLogOperation.GetAuditSettingsDescription(data.AuditFlags) + (data.addAudit ? " - " + xcAdminResources.AddSettings : "");

                // The summary starts with the custom-scope text. On SP2010 it adds the dropdown
                // mode and the results page. A SearchScope that matches no case leaves the
                // dropdown text empty, which gives "... - Search Dropdown Mode =  - Search Results
                // Page = ...".
                if (data.cbSearchSettingsChecked)
                {
                    string ddlSearchText = "";
                    string search = data.rbSearchCustomChecked ? "Search Center - Custom Scope Enabled = " + data.CustomSearchUrl : "Search Center - Custom Scope Disabled";
                    if (data.IsSP2010)
                    {
                        switch (data.SearchScope)
                        {
                            case "HideScopeDD_DefaultContextual":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD1;
                                break;
                            case "HideScopeDD":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD2;
                                break;
                            case "ShowDD":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD3;
                                break;
                            case "ShowDD_DefaultURL":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD4;
                                break;
                            case "ShowDD_DefaultContextual":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD5;
                                break;
                            case "ShowDD_NoContextual":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD6;
                                break;
                            case "ShowDD_NoContextual_DefaultURL":
                                ddlSearchText = Belvovan.CommonCore.xcAdminResources.SearchDD7;
                                break;
                        }
                        search = search + " - Search Dropdown Mode = " + ddlSearchText;

                        search = search + " - Search Results Page = " + data.SearchResultPageUrl;
                    }

                    dr["SearchSettings"] = search;
                }

                //SPDesigner Settings
                if (data.IsModifySPDesignerSettings && data.IsSP2010)
                {
                    // Each setting renders as its resource label followed by the yes or no
                    // resource text in brackets, and the four pairs are separated by ", ".
                    String spDesignerSettings = String.Format(
                                                                "{0} [{1}], " + //Enable Sharepoint Designer
                                                                "{2} [{3}], " + //Enable Detaching Pages
                                                                "{4} [{5}], " + //Enable Customizing Master Pages and Layout Pages
                                                                "{6} [{7}]", //Enable Managing of the Site URL Structure
                                                                xcAdminResources.EnableSPDesigner, data.IsEnableSPDesigner ? xcAdminResources.yes : xcAdminResources.no,
                                                                xcAdminResources.EnableDetachingPages, data.IsEnableDetachingPages ? xcAdminResources.yes : xcAdminResources.no,
                                                                xcAdminResources.EnableCustomizingMasterPages, data.IsEnableCustomizingMasterPages ? xcAdminResources.yes : xcAdminResources.no,
                                                                xcAdminResources.EnableManagingSiteURLStructure, data.IsEnableManagingSiteURLStructure ? xcAdminResources.yes : xcAdminResources.no);

                    dr["SPDesignerSettings"] = spDesignerSettings;
                }

                //SharePoint Audit Log Trimming
                if (data.IsModifySPAuditLogTrimmingSettings && data.IsSP2010)
                {
                    String spAuditLogTrimmingSettings = String.Format(
                                                                       "{0} [{1}]", //Trim audit log
                                                                       xcAdminResources.TrimAuditLog, data.IsTrimAuditLog ? xcAdminResources.yes : xcAdminResources.no);

                    dr["SPAuditLogTrimmingSettings"] = spAuditLogTrimmingSettings;
                }

                // The string SetTaskInfo returns is what this method returns.
                returnValue = ProtoActions.SetTaskInfo(taskID, admin, taskInfo, dr, "SetCollection", trv);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Same flow as CalculateFarmUserCount without changing the run user: an elevated WEB-level
        /// traversal followed by a task entry that holds only the operation name.
        /// </summary>
        public void AutoAddUsersToCPAction(string taskID, galsaRio.Logic.AAUser2CPData data, string guid, string type, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);

            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };

            try
            {
                DataTable dtRights = null;
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dtRights = trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "AUTOADDUSERSTOCP", sNodes, "", guid, type, false);
                });

                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                string op = "Auto Add Users to ControlPoint Groups";
                String xml = "<UserData>" + "<TopInfo>" + "<operation>" + op + "</operation>" + "</TopInfo>" + "</UserData>";
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);

            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        public void DeleteListsAction(string taskID, galsaRio.Logic.DeleteListsData data, string guid, string type, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);

            string[] sNodes = new String[5] { "FARM", "WAP", "SITE", "WEB", "LIST" };
            DataTable dtRights = null;
            try
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dtRights = trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "DELETELISTS", sNodes, "", guid, type, false);
                });

                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                string op = Belvovan.CommonCore.xcAdminResources.DeleteList;

                DataTable taskInfo = new DataTable("TopInfo");

                ReportsCommon.createColumns(new String[] { "Export", "Compress", "Path", "Versions", "Recycle" },
                    taskInfo);

                DataRow dr = taskInfo.NewRow();

                // Export details appear only when exporting. Compress needs both flags, Path shows
                // "Not Specified" for an empty location and "N/A" when not exporting, and Versions
                // is IncludeVersion's text or "N/A".
                dr["Export"] = (data.IsExportLists) ? "Yes" : "No";
                dr["Compress"] = (data.IsCompressFile && data.IsExportLists) ? "Yes" : "No";
                dr["Path"] = (data.IsExportLists) ? (string.IsNullOrEmpty(data.ExportLocation) ? "Not Specified" : data.ExportLocation) : "N/A";
                dr["Versions"] = (data.IsExportLists) ? data.IncludeVersion.ToString() : "N/A";
                dr["Recycle"] = (data.IsRecycleBin) ? "Yes" : "No";

                taskInfo.Rows.Add(dr);

                DataSet ds = new DataSet("UserData");
                ds.Tables.Add(taskInfo);

                string xml = ds.GetXml();

                // Logs through the Traverse's own DBManager under SPAccessC.GetUserName(), not
                // through the TASKLOG connection opened above or under trv.sCurrentUser.
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, SPAccessC.GetUserName(), trv.DBManager, op);

            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }
        }

        /// <summary>
        /// Runs the SETCOLUMNMETADATA traversal from WEB level, without elevation, and logs the
        /// value type, target field and options.
        /// </summary>
        public void SetColumnMetadataAction(string taskID, galsaRio.Logic.SetMetadataDataHolder data, string guid, string type, bool isFromScheduler)
        {
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            InitializeAction(taskID, data, isFromScheduler);
            // The Traverse that InitializeAction created is disposed and replaced in the trv field
            // by the one that runs, which the finally disposes.
            trv.Dispose();
            trv = galsaRio.Logic.ProtoActions.InitializeTraverse(data, taskID, isFromScheduler);

            try
            {
                {
                    trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "SETCOLUMNMETADATA", sNodes, "", guid, type, false);
                }

                // IsNumeric takes precedence over IsString, and when neither is set the value is
                // treated as managed metadata. For example, IsNumeric with NumericVal 5 gives Type
                // "Numeric" and Value "5", while IsString with "abc" gives "Text" and "abc".
                string value = data.IsNumeric ? "Numeric" : data.IsString ? "Text" : "Managed Metadata";
                string data_snippet = data.IsNumeric ? data.NumericVal.ToString() : data.IsString ? data.StringVal : data.TermPickerText;


                string xml;
                String operLog;
                operLog = "Set Metadata Value";

                // Dry runs log the same fields with the simulation notice after the operation
                // name. Overwrite and Append appear as "True" or "False".
                if (data.DryRun)
                {
                    xml = string.Format("<UserData><TopInfo><operation>{0} - SIMULATION ONLY, ACTION HAS NOT BEEN CARRIED OUT!</operation><Type>{1}</Type><ContentTypeName>{2}</ContentTypeName><FieldName>{3}</FieldName><Value>{4}</Value><Overwrite>{5}</Overwrite><Append>{6}</Append></TopInfo></UserData>", operLog,
                                                                                                                                                                                                                                     value, data.ContentTypeName, data.FieldName, data_snippet,
                                                                                                                                                                                                                                     data.Overwrite, data.Append);
                }
                else
                {
                    xml = string.Format("<UserData><TopInfo><operation>{0}</operation><Type>{1}</Type><ContentTypeName>{2}</ContentTypeName><FieldName>{3}</FieldName><Value>{4}</Value><Overwrite>{5}</Overwrite><Append>{6}</Append></TopInfo></UserData>", operLog,
                                                                                                                                                                                                                                     value, data.ContentTypeName, data.FieldName, data_snippet,
                                                                                                                                                                                                                                     data.Overwrite, data.Append);
                }
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, trv.DBManager, operLog);
            }
            finally
            {
                if (trv != null)
                    trv.Dispose();
            }

        }


        /// <summary>
        /// Runs the SUBMITPII traversal from SITE level with elevated rights, marks the sub-task
        /// Pending and logs the scan name and the file format filter.
        /// </summary>
        public  void SubmitPIIAction(string taskID, PIIAnalysisData data, string guid, string type, bool isFromScheduler)
        {
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            InitializeAction(taskID, data, isFromScheduler);

            DataTable dtData = null;
            try
            {
                // Disposes the Traverse that InitializeAction created and replaces it in the trv
                // field, so the finally closes and disposes this Traverse.
                trv.Dispose();
                trv = galsaRio.Logic.ProtoActions.InitializeTraverse(data, taskID, isFromScheduler);
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dtData = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, "SUBMITPII", sNodes, "", guid, type, false);
                });

                // This separate TASKLOG connection sets the Pending sub-status after the traversal
                // and then writes the log, and it is closed with CloseAll. The Traverse's own
                // DBManager is closed in the finally block.
                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                // Update the sub-task status to Pending
                CommonC.UpdatePiiSubStatus("Pending", taskID, dbManager, "TASKLOG");

                String op = "Analyze Content";

                String fileFormats = string.Join(",", data.SelectedFileFormatsText.ToArray());
                // The first replace strips tags, including an unclosed "<..." up to the end of the
                // text; the second turns each run of line breaks into one space. For example, "PDF
                // <b>files</b>" followed by a line break and "Word" becomes "PDF files Word".
                fileFormats = Regex.Replace(fileFormats, "<[^>]*(>|$)", string.Empty);
                fileFormats = Regex.Replace(fileFormats, @"[\r\n]+", " ");

                String xml = string.Format("<UserData>" +
                                                "<TopInfo>" +
                                                    "<operation>{0}</operation>" +
                                                    "<Analysis>{1}</Analysis>" +
                                                    "<FileFormatFilter><Value>{2}</Value></FileFormatFilter>" +
                                                "</TopInfo>" +
                                                "</UserData>",
                                                op, data.ScanName, fileFormats);

                // Uses trv.taskID, the id that the replacement Traverse was built with from the
                // same taskID argument.
                OperationBase.TaskWriter.WriteTaskInfo(trv.taskID, xml, trv.sCurrentUser, dbManager, op);
                dbManager.CloseAll();
            }

            finally
            {
                if (trv != null)
                {
                    trv.DBManager.CloseAll();
                    trv.Dispose();
                }
            }
        }


        /// <summary>
        /// Runs the CREATEMETADATACOLUMN traversal from SITE level with elevated rights and logs
        /// the content type, the source column and the new column name.
        /// </summary>
        public void CreateManagedMetadataAction(string taskID, CreateManagedMetadataData data, string guid, string type, bool isFromScheduler)
        {
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            InitializeAction(taskID, data, isFromScheduler);

            DataTable dtMetaData = null;
            try
            {
                // As in SubmitPIIAction, the Traverse from InitializeAction is swapped inside the
                // try for one built by ProtoActions.InitializeTraverse, so the finally block
                // disposes the replacement.
                trv.Dispose();
                trv = galsaRio.Logic.ProtoActions.InitializeTraverse(data, taskID, isFromScheduler);

                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                    { dtMetaData = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, "CREATEMETADATACOLUMN", sNodes, "", guid, type, false); });
                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                String op = "Create Managed Metadata";
                String xml;
                // bDryRun adds the simulation notice to the operation. ContentTypeName, the source
                // column and the MMD column name each go into their own Value element.
                if(data.bDryRun)
                {
                    xml = "<UserData>" +
                              "<TopInfo>" +
                                "<operation>" + op + " - SIMULATION ONLY, ACTION HAS NOT BEEN CARRIED OUT!</operation>" +
                                "<ContentTypeName><Value>" + data.ContentTypeName + "</Value></ContentTypeName>" +
                                "<SourceFieldName><Value>" + data.SelectedSrcColumn + "</Value></SourceFieldName>" +
                                "<TargetFieldName><Value>" + data.MMDColumnName + "</Value></TargetFieldName>" +
                              "</TopInfo>" +
                            "</UserData>";
                }
                else
                {
                    xml = "<UserData>" +
                                    "<TopInfo>" +
                                    "<operation>" + op + "</operation>" +
                                    "<ContentTypeName><Value>" + data.ContentTypeName + "</Value></ContentTypeName>" +
                                    "<SourceFieldName><Value>" + data.SelectedSrcColumn + "</Value></SourceFieldName>" +
                                    "<TargetFieldName><Value>" + data.MMDColumnName + "</Value></TargetFieldName>" +
                                   "</TopInfo>" +
                                   "</UserData>";
                }
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);
            }

            finally
            {
                if (trv != null)
                {
                    trv.Dispose();
                }
            }
        }

        /// <summary>
        /// The Traverse that InitializeAction created is disposed and replaced in the trv field by
        /// the one that runs, which the using block disposes.
        /// </summary>
        public void DuplicatePermLevelsAction(string taskID, DuplicatePermLevelsData data, string guid, string type, bool isFromScheduler)
        {
            string[] sNodes = new String[3] { "FARM", "WAP", "SITE" };
            InitializeAction(taskID, data, isFromScheduler);
            DataTable dtDupPermLevels = null;

            trv.Dispose();
            // The using block disposes trv on leaving, including when an exception is thrown. The
            // log entry is written inside the block while trv is still usable.
            using (trv = galsaRio.Logic.ProtoActions.InitializeTraverse(data, taskID, isFromScheduler))
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dtDupPermLevels = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, "DUPLICATEPERMLEVELS", sNodes, "",
                        guid, type, false);
                });
                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                string op = Belvovan.CommonCore.xcAdminResources.DuplicatePermissionLevelsPageTitle;
                // For example, level P from source S with URL U gives the page title followed by "
                // : Permission Level 'P' from S (U)".
                string message = op + " : Permission Level '" + data.PermissionLevelName + "' from " + data.sourceName + " (" + data.sourceUrl + ")";

                String xml = "<UserData>" + "<TopInfo>" + "<operation>" + message + "</operation>" + "</TopInfo>" + "</UserData>";
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);
            }
        }

        /// <summary>
        /// Runs the ASSOCIATEWORKFLOWS traversal from SITE level with elevated rights inside a
        /// using block, then logs whether workflows were associated or removed, with their source
        /// and name.
        /// </summary>
        public void AssociateWorkflowAction(string taskID, AssociateWorkflowData data, string guid, string type, bool isFromScheduler)
        {
            string[] sNodes = new String[3] {"FARM", "WAP", "SITE"};
            InitializeAction(taskID, data, isFromScheduler);
            DataTable dtAssociations = null;
            
            trv.Dispose();
            using (trv = galsaRio.Logic.ProtoActions.InitializeTraverse(data, taskID, isFromScheduler))
            {
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dtAssociations = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, "ASSOCIATEWORKFLOWS", sNodes, "",
                        guid, type, false);
                });

                WebDataManager dbManager = CommonC.OpenAdminConnection("TASKLOG");

                // Figure out the task name, type and source to be used in task name
                string op = data.bRemoveOperation ? xcAdminResources.RemoveWorkflowPageTitle : xcAdminResources.AssociateWorkflowPageTitle;
                // A srcType of "WEB" is labelled a site workflow; any other value is labelled a
                // list workflow.
                string workflowTypeText = data.srcType == "WEB" ? " Type: Site Workflow; " : " Type: List Workflow; ";
                string message = op + " - " + workflowTypeText + "Workflow Source: " + data.srcName + "; Workflow Name: " + data.WorkflowAssociationName + ";";
                // Escapes &, < and > so that the names can sit inside the XML element. & is
                // replaced first so the &lt; and &gt; added afterwards are not escaped twice; for
                // example, "A&B <x>" becomes "A&amp;B &lt;x&gt;".
                message = message.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

                String xml = "<UserData>" + "<TopInfo>" + "<operation>" + message + "</operation>" + "</TopInfo>" + "</UserData>";
                OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, dbManager, op);
            }
        }

        /// <summary>
        /// Deletes historical rows through the DELETE_HISTORICAL_DATA statement on the DBCONN
        /// connection and logs either the count or the error. InitializeAction only supplies trv
        /// for the log user and is disposed at the end.
        /// </summary>
        public void StorageMaintenanceAction(string taskID, StorageMaintenanceData data, bool isFromScheduler)
        {
            InitializeAction(taskID, data, isFromScheduler);

            // delete records from the database directly
            WebDataManager dbManager = CommonC.OpenAdminConnection("DBCONN");
            String xml = string.Empty;
            bool failed;

            string message;
            string retentionOperation = "Purge Historical Activity and Storage Data";

            try
            {
                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("@Months", data.Months);
                parms.Add("@FarmGUID", data.FarmGuid);

                int rowsAffected = dbManager.ExecuteSQL("DBCONN", "SQL_Actions", "DELETE_HISTORICAL_DATA", parms);                
                message = string.Format("{0} - {1} records deleted for farm with GUID {2}", retentionOperation, rowsAffected, data.FarmGuid);
                // For example, 120 rows with Months 6 gives "... - 120 records deleted for farm
                // with GUID G prior to 6 months ago". A Months value of 0 or less leaves off the
                // suffix.
                if (data.Months > 0)
                {
                    message += string.Format(" prior to {0} months ago", data.Months);
                }
                xml = string.Format("<UserData><TopInfo><operation>{0}</operation></TopInfo></UserData>", message);
                failed = false;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. Its message goes into the log text, and failed
                // makes WriteTaskDetail record the task as failed.
                message = string.Format("{0}, Error: {1}", retentionOperation, ex.Message);
                xml = string.Format("<UserData><TopInfo><operation>{0}</operation></TopInfo></UserData>", message);
                failed = true;
            }

            // The data connection is closed after either outcome, before the TASKLOG connection is
            // opened for the log.
            dbManager.CloseAll();

            WebDataManager taskLogManager = CommonC.OpenAdminConnection("TASKLOG");

            OperationBase.TaskWriter.WriteTaskInfo(taskID, xml, trv.sCurrentUser, taskLogManager, retentionOperation);
            OperationBase.TaskWriter.WriteTaskDetail(taskID, taskLogManager, SPAccessC.GetCPConfigurationRootSite(), retentionOperation, failed);
            taskLogManager.CloseAll();
            trv.Dispose();
        }
        /// <summary>
        /// Initializes traverse object and assigns to this classes traverse object
        /// </summary>
        public void InitializeAction(string taskID, galsaRio.Logic.ActionDataHolder data, bool isFromScheduler)
        {
            // InitAsyncProcessing builds the new Traverse in trv with an empty task id, so its
            // return value is always false here and is ignored; the task id is set below instead.
            InitAsyncProcessing(false, "");
            // Without data, the new Traverse is asked for the task's cached state by id, and the
            // scheduled-user step is skipped.
            if (data == null)
            {
                trv.GetTaskCache(taskID);
            }
            else
            {
                trv.taskID = taskID;
                trv.ActionData = data;
                trv.selection = data.selection;


                //we need to know this user if it runs as a service
                if (isFromScheduler && data.sScheduledCurrentUser != "")
                {
                    // Only a non-empty scheduled user replaces the run user; otherwise whatever
                    // CreateTraverse set is kept.
                    trv.sCurrentUser = data.sScheduledCurrentUser;
                    trv.oUser = galsaRio.Logic.RelaxedS.GetCPUserValues(trv.sCurrentUser);
                }
            }

            // Set on both branches, so the Traverse always knows whether the run came from the
            // scheduler or web service.
            trv.blnRunFromWebService = isFromScheduler;
        }

        public bool InitAsyncProcessing(bool isDiscovery, string taskID)
        {
            // In hosted mode the current context is left as it is; otherwise the context captured
            // in the constructor is installed before the Traverse is created.
            if (!SPAccessCore.SPAccessC.isHosted)
                HttpContext.Current = context;

            // The previous trv is overwritten here, not disposed; each action method disposes the
            // Traverse it used.
            trv = TraverseFactory.CreateTraverse(isDiscovery, true, taskID, currentUser);
            // Returns true only when a non-empty taskID was passed.
            return (!string.IsNullOrEmpty(taskID));
        }
    }
}
