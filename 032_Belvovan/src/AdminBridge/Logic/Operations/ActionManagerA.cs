/*
 * Runs admin actions against a SharePoint farm: discovery, usage and discovery schedule updates,
 * and site setting and deletion, plus pass-through calls for features, permissions inheritance,
 * collections, permission backup and user migration. Callers set the HTTP context with Initialize,
 * then each action builds a fresh traverse object on the shared act field, traverses the farm
 * under elevated privileges and records the outcome as task info. The traverse in act.trv is
 * shared state; ManageSite and DeleteSite dispose it when they finish, so a later action needs a
 * new one from InitializeAction.
 */
#region Using Directives

using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Bridge;
using System.Linq;
using Microsoft.SharePoint.Administration;
using System.Security;
using System.Web.Services.Protocols;
using System.Data;
using System.Web.UI;
using System.Web.Management;

#endregion Using Directives

namespace Belvovan.AdminBridge.Logic.Operations
{
    public class ActionManagerA
    {

        /// <summary>
        /// Shared manager whose trv field is replaced by every InitAsyncProcessing call and whose
        /// context is set by Initialize.
        /// </summary>
        protected ActionManager act = new ActionManager();
        /// <summary>
        /// Passed to TraverseFactory.CreateTraverse; ManageSite and DeleteSite set it to the admin
        /// before initializing, so the new traverse is created for that user.
        /// </summary>
        public string currentUser = string.Empty;
        
        #region InitMethods
        
        public ActionManagerA() { }

        /// <summary>
        /// Call this before any action, because InitAsyncProcessing and FullDiscovery read
        /// act.context.
        /// </summary>
        public void Initialize(HttpContext context)
        {
            act.context = context;
        }

        #endregion InitMethods

        #region ActionMethods

        public galsaRio.Logic.ActionDataHolder getDataHolder()
        {
            return act.TraverseObj.ActionData;
        }

        /// <summary>
        /// FullDiscovery
        /// </summary>
        /// <param name="taskID">Task ID</param>
        /// <param name="selection">Selected Nodes</param>
        /// <remarks></remarks>
        public void FullDiscovery(string taskID, List<galsaRio.Logic.PTTreeNode> selection)
        {
            List<galsaRio.Logic.PTTreeNode> node = null;
            // A null or empty selection, or one whose first node is a FARM node, is passed on as
            // null. For example [FARM, WAP] gives null, while [WAP] is passed unchanged.
            if (selection != null && selection.Count >= 1 && selection[0].type != "FARM")
            {
                node = selection;
            }

            SPACompatible.SetDiscoveryMethod();
            DiscoveryOperation.FullDiscovery(taskID, act.trv, act.DiscoveryStart, act.context, node);
        }

        /// <summary>
        /// ExecuteAction uses this overload with a null task ID.
        /// </summary>
        public void FullDiscovery(string taskID)
        {
            SPACompatible.SetDiscoveryMethod();
            DiscoveryOperation.FullDiscovery(taskID, act.trv, act.DiscoveryStart, act.context);
        }
        

        /// <summary>
        /// HttpContext.Current is restored from the stored context before the traverse is created.
        /// The result is true only for a non-empty task ID; UpdateDiscoveryShedule uses it to
        /// choose between reporting errors through progress status and rethrowing them.
        /// </summary>
        public bool InitAsyncProcessing(bool isDiscovery, string taskID)
        {
            HttpContext.Current = act.context;
            act.trv = galsaRio.Logic.TraverseFactory.CreateTraverse(isDiscovery, true, taskID, currentUser);

            return !String.IsNullOrEmpty(taskID);

        }

        /// <summary>
        /// Update Discovery Shedule
        /// </summary>
        /// <param name="taskID">Task ID Identifier</param>
        /// <remarks></remarks>
        public void UpdateDiscoveryShedule(string taskID)
        {
            SPActions.UpdateUsageSettings(taskID);
            // The result also decides whether progress status is written further down.
            bool useProtoToEnable = InitAsyncProcessing(false, taskID);
            SPFarm farm = SPAccessC.GetFarm();
            bool changed = false;
            bool originalDigestSetting = false;

            // The original digest setting is kept so the finally block inside the delegate can
            // restore it. This needs a current SPContext.
            originalDigestSetting = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(SPContext.Current.Web.Site);
            changed = true;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                var usageSetting = SPWebService.AdministrationService.UsageSettings;
                // When usage processing is enabled, the existing window is applied again and saved
                // with Update. For example, a start of 22:30 and an end of 02:15 give
                // SetProcessingInterval(22, 30, 2, 15).
                if (usageSetting != null && usageSetting.UsageProcessingEnabled)
                {
                    DateTime startTime = usageSetting.ProcessingStartTime;
                    DateTime endTime = usageSetting.ProcessingEndTime;
                    usageSetting.SetProcessingInterval(startTime.Hour, startTime.Minute, endTime.Hour, endTime.Minute);
                    usageSetting.Update();
                }
                }
                finally
                {
                if (changed)
                {
                    Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(SPContext.Current.Web.Site, originalDigestSetting);
                }
                }
            }
            );
            // With no farm, the schedule update is skipped without any error.
            if (farm != null)
            {
                if (useProtoToEnable)
                {
                    act.trv.ProgMonitor.SetStatus(taskID, xcAdminResources.Processing1);
                }
                try
                {
                    SPActions.UpdateDiscoveryShedule(taskID);
                }
                catch (Exception e)
                {
                    // With a task ID, the exception is logged and written as the task's final
                    // status. Without one it is logged and then rethrown.
                    galsaRio.Logic.Common.LogError(e, null, "UpdateDiscoverySchedule");
                    if (useProtoToEnable)
                    {
                        act.trv.ProgMonitor.SetFinalStatus(taskID, e.ToString());
                    }
                    else
                    {
                        throw;
                    }
                }

            }
        }

        /// <summary>
        /// Manage Site
        /// </summary>
        /// <param name="taskID">Task ID</param>
        /// <param name="admin">Admin Name</param>
        /// <param name="data">Site data</param>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="ds"></param>
        /// <param name="isFromScheduler">True if task was created as schedule</param>
        /// <returns>Task ID</returns>
        /// <remarks></remarks>
        public string ManageSite(string taskID, string admin, galsaRio.Logic.SiteData data, string guid, string type, DataSet ds, bool isFromScheduler)
        {
            // Set before InitializeAction so the traverse is created for this admin.
            currentUser = admin;
            InitializeAction(taskID, data, isFromScheduler);
            // Level names passed to TraverseFarmbyTypeGuid.
            string[] strArray = new string[] { "FARM", "WAP", "SITE" };


            try
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    act.trv.TraverseFarmbyTypeGuid(galsaRio.Logic.SPLevel.PropertySite, "SETSITE", strArray, "", guid, type, false);
                });
                // For a duplicate, the table named xyz123 is replaced by the one that
                // InitializeChanges builds from data. DataTableCollection.Remove throws if no
                // table has that name.
                if (data.IsDuplicate)
                {
                    ds.Tables.Remove("xyz123");
                    DataTable dt = xcScheduleA.InitializeChanges(data);
                    ds.Tables.Add(dt);
                }
                // Collects the indices of rows in the first table whose second column is empty. A
                // DBNull value turns into an empty string, so it counts as empty too.
                List<int> emptyRows = new List<int>();
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (String.IsNullOrEmpty(ds.Tables[0].Rows[i].ItemArray[1].ToString()))
                    {
                        emptyRows.Add(i);
                    }
                }

                // The counter moves each stored index down by the number of deletions already
                // made, which matches rows that leave the collection when deleted. For example,
                // empty rows 1 and 3 are deleted at index 1 and then at index 2.
                int counter = 0;
                foreach (int i in emptyRows)
                {
                    ds.Tables[0].Rows[i - counter].Delete();
                    counter++;
                }
                string result = ds.GetXml();
                // An empty UserData element in the XML is replaced with a fixed message saying
                // that no valid task was found.
                if (result.IndexOf("<UserData />") >= 0)
                {
                    result = result.Replace("<UserData />", "<UserData><TopInfo><Section>Task</Section><Value>No valid task found for this environment</Value></TopInfo></UserData>");
                }
                else
                {
                    // Otherwise the content is wrapped in TopInfo, and duplicates first get an
                    // Operation entry naming the source. The xyz123 tags are removed so their
                    // children sit directly under TopInfo, and a &#10; line break is added before
                    // each closing Value tag.
                    if (data.IsDuplicate)
                    {
                        result = result.Replace("<UserData>", String.
                                              Format("<UserData><{0}><Operation>{1} {2}&#10;</Operation>",
                                              "TopInfo", xcAdminResources.DuplicateSitePropertiesFrom,
                                              data.SourceName));

                    }
                    else
                    {
                        result = result.Replace("<UserData>", "<UserData><TopInfo>");
                    }
                    result = result.Replace("</UserData>", "</TopInfo></UserData>");
                    result = result.Replace("<xyz123>", "");
                    result = result.Replace("</xyz123>", "");
                    result = result.Replace("</Value>", "&#10;</Value>");
                }
                // The task is recorded as DuplicateSite or SetSite, depending on data.IsDuplicate.
                OperationBase.TaskWriter.WriteTaskInfo(taskID, result, admin, act.trv.DBManager, data.IsDuplicate ? "DuplicateSite" : "SetSite");
            }
            finally
            {
                // The traverse is disposed whether or not the work succeeded.
                if (act != null)
                {
                    if (act.trv != null)
                    {
                        act.trv.Dispose();

                    }
                }
            }
            return taskID;
        }

        public string DeleteSite(string taskID, string admin, galsaRio.Logic.SiteDelete data, string guid, string type)
        {
            // The delete data is cached under the task ID before the traverse exists.
            galsaRio.Logic.Traverse.SetTaskCache(taskID, data);
            currentUser = admin;
            // A non-null data argument is passed as the scheduler flag, so any call with data sets
            // blnRunFromWebService to true.
            InitializeAction(taskID, data, data != null);
            string[] strArray = new string[] { "FARM", "WAP", "SITE" };
            string result = "";
            try
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    act.trv.TraverseFarmbyTypeGuid(galsaRio.Logic.SPLevel.PropertySite, "DELETESITE", strArray, "", guid, type, false);
                });
                // Builds a one-row TopInfo table with string flags "True" and "False". data is
                // dereferenced here, so it must not be null.
                DataTable dtTopInfo = new DataTable("TopInfo");
                galsaRio.Reports.ReportsCommon.createColumns(new string[] { "Export", "Compress", "Security", "Path" }, dtTopInfo);
                DataRow dr = dtTopInfo.NewRow();
                dr["Path"] = data.path;
                if (data.DoBackup)
                {
                    dr["Export"] = "True";
                }

                else
                {
                    dr["Export"] = "False";
                }
                if (data.compress)
                {
                    dr["Compress"] = "True";
                }

                else
                {
                    dr["Compress"] = "False";
                }
                // Security is filled only when a backup is requested and the level is All or None;
                // any other level leaves the column unset.
                if (data.DoBackup)
                {
                    if (data.BackupSecurityLvl == galsaRio.Logic.SiteDelete.SecurityLevel.All)
                    {
                        dr["Security"] = "All";
                    }
                    else if (data.BackupSecurityLvl == galsaRio.Logic.SiteDelete.SecurityLevel.None)
                    {
                        dr["Security"] = "None";
                    }
                }
                result = SetTaskInfo(taskID, admin, dtTopInfo, dr, "DeleteSite");
            }
            finally
            {
                if (act != null)
                {
                    if (act.trv != null)
                    {
                        // The traverse is disposed after SetTaskInfo has used it, because it is
                        // built in the try block above.
                        act.trv.Dispose();

                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Uses the current act.trv, so it must be called before that traverse is disposed.
        /// </summary>
        public string SetTaskInfo(string taskID, string admin, DataTable dtTopInfo, DataRow drow, string TaskName)
        {
            return galsaRio.Logic.ProtoActions.SetTaskInfo(taskID, admin, dtTopInfo, drow, TaskName, act.trv);
        }

        /// <summary>
        /// Only the exact string FULLDISCOVERY is recognized; it runs discovery with no task ID.
        /// Any other string returns false.
        /// </summary>
        public bool ExecuteAction(string sAction)
        {
            if (sAction == "FULLDISCOVERY")
            {
                FullDiscovery(null);
                return true;
            }
            return false;

        }

        /// <summary>
        /// The traverse is always created for non-discovery work with an empty task ID, so
        /// InitAsyncProcessing returns false here. Null data resumes the task from the task cache
        /// by its ID. Otherwise the task ID, data and selection are copied in, and the scheduled
        /// user replaces the current user only for scheduler runs that name one.
        /// blnRunFromWebService is set in both cases.
        /// </summary>
        public void InitializeAction(string taskID, galsaRio.Logic.ActionDataHolder data, bool isFromScheduler)
        {
            InitAsyncProcessing(false, "");
            if (data == null)
            {
                //Resume Task
                act.trv.GetTaskCache(taskID);
            }
            else
            {
                act.trv.taskID = taskID;
                act.trv.ActionData = data;
                act.trv.selection = data.selection;
                if (isFromScheduler && data.sScheduledCurrentUser != "")
                    act.trv.sCurrentUser = data.sScheduledCurrentUser;
            }
            act.trv.blnRunFromWebService = isFromScheduler;
        }


        /// <summary>
        /// This method and the ones below pass straight through to act without touching
        /// currentUser.
        /// </summary>
        public string ManageFeatures(string taskID, string admin, galsaRio.Logic.xcFeatureData data, string guid, string type, bool isFromScheduler)
        {
            return act.ManageFeatures(taskID, admin, data, guid, type, isFromScheduler);
        }

        public void ManagePermissionsInheritance
            (string taskID, string admin, galsaRio.Logic.xcPermissionsInheritanceData data, string guid, string type, bool isFromScheduler)
        { act.ManagePermissionsInheritance(taskID, admin, data, guid, type, isFromScheduler); }


        public string ManageCollections(string taskID, string admin, galsaRio.Logic.CollectionData data, string guid, string type)
        {
            // Collections are always handled as a call that did not come from the scheduler.
            return act.ManageCollections(taskID, admin, data, guid, type, false);
        }


        public void BackupPermission(string taskID, string userName, List<galsaRio.Logic.PTTreeNode> selection)
        {
            act.BackupPermission(taskID, userName, selection);
        }

        public void MigrateUsers(string taskID, string admin, galsaRio.Logic.xcMigrateUserData data, string guid, string type, bool isFromScheduler)
        {
            act.MigrateUsers(taskID, admin, data, guid, type, isFromScheduler);
        }

        #endregion ActionMethods
    }
}
