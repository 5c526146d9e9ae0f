using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;

using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// BACKUPPERMISSIONS: reads the permissions of the webs and lists in scope (the user rights rows
    /// of PermissionsOperationBase) and stores them per web as a backup: the rows as DataTable XML in
    /// PermissionList, with the site, web and time, which RestorePermissionsOperation reads back
    /// (GET_SELECTED_BACKUP, PermissionsCommon.ReconstructPermissionsDtFromXml).
    /// </summary>
    public class PermissionBackupOperation : PermissionsOperationBase
    {
        /// <summary>The columns of a backup, as ReconstructPermissionsDtFromXml reads them.</summary>
        public static readonly string[] Attributes = { "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "GROUPID", "WEBURL", "USER", "SITEGUID", "WEBGUID", "IsSecurityUnique", "RIGHTS", "LIST" };

        /// <summary>The auxiliary values of the permissions traverse that a backup runs.</summary>
        public static readonly string[] Axulliary = { "", "a", "@@@@", "True", "False", "", "False" };

        public PermissionBackupOperation()
            : base()
        {
            ProcessCommonAux = true;
            InitUsersGroups = true;
            ProcessLists = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            return Common.xc2string(workRow["WEBGUID"]) != "" && (Common.xc2string(workRow["USER"]) != "" || Common.xc2string(workRow["GROUPID"]) != "");
        }

        /// <summary>A read-only permissions traverse run as userName, for a backup or a live look at the permissions.</summary>
        public static Traverse GetTraverse(string taskId, string userName, HttpContext context)
        {
            if (HttpContext.Current == null && context != null)
                HttpContext.Current = context;
            ActionDataHolder data = new ActionDataHolder();
            data.blnPropagate2Lists = true;
            data.blnPropagate2Items = true;
            Traverse trv = new Traverse(data, false, userName);
            if (!string.IsNullOrEmpty(userName))
                trv.sCurrentUser = userName;
            trv.taskID = taskId;
            trv.isAction = false;
            trv.AllowWriteProgress = false;
            return trv;
        }

        /// <summary>Backs up the whole farm.</summary>
        public static void BackupPermission(string taskID, string userName, HttpContext context)
        {
            BackupPermission(taskID, userName, context, null);
        }

        /// <summary>
        /// Backs up every web of the selection (the whole farm when it is null or empty), one backup
        /// per web, and writes the task summary.
        /// </summary>
        public static void BackupPermission(string taskID, string userName, HttpContext context, List<PTTreeNode> selection)
        {
            WebDataManager dbTask = CommonC.OpenAdminConnection("TASKLOG");
            try
            {
                string failed = CreateBackupsForSelection(taskID, userName, context, selection, dbTask);
                string detail = "<UserData><TopInfo><operation>Backup Permissions</operation>" + (failed == string.Empty ? "" : "<Error>" + System.Security.SecurityElement.Escape(failed) + "</Error>") + "</TopInfo></UserData>";
                TaskWriter.WriteTaskInfo(taskID, detail, userName, dbTask, "BackupPermissions");
            }
            finally
            {
                dbTask.CloseConnectionIfExists("TASKLOG");
            }
        }

        /// <summary>
        /// Stores a backup of each web in the selection. Returns an empty string when every backup was
        /// written, otherwise the error text (also written as a task detail).
        /// </summary>
        public static string CreateBackupsForSelection(string taskId, string userName, HttpContext context, List<PTTreeNode> selection, WebDataManager dbTask)
        {
            string failed = string.Empty;
            try
            {
                DataTable permissions = null;
                using (Traverse trv = GetTraverse(taskId, userName, context))
                {
                    if (selection != null && selection.Count > 0)
                        trv.selection = selection;
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        permissions = trv.TraverseFarmbyTypeGuid(SPLevel.LIST, "BACKUPPERMISSIONS", Attributes, Axulliary, null, "FARM", false);
                    });
                }
                if (permissions == null)
                    return failed;

                DateTime backupTime = DateTime.UtcNow;
                foreach (IGrouping<string, DataRow> web in permissions.AsEnumerable().GroupBy(r => Common.xc2string(r["WEBGUID"])))
                {
                    if (web.Key == string.Empty)
                        continue;
                    DataRow first = web.First();
                    SaveBackup(dbTask, Common.xc2string(first["SITEGUID"]), web.Key, ToXml(web), backupTime, taskId, userName);
                    TaskWriter.WriteTaskDetail(taskId, dbTask, "Permissions backed up for " + Common.xc2string(first["WEBURL"]), false);
                }
            }
            catch (Exception ex)
            {
                failed = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, "PermissionBackupOperation: " + ex, Traverse.TraverseTimingSwitch);
                TaskWriter.WriteTaskDetail(taskId, dbTask, "Permissions backup failed: " + ex.Message, true);
            }
            return failed;
        }

        /// <summary>The rows of one web as DataTable XML in every column of the backup (the column sets of Attributes, as
        /// ReconstructPermissionsDtFromXml reads them: LEVEL, GROUP and the rights beside USER).</summary>
        public static string ToXml(IEnumerable<DataRow> rows)
        {
            DataTable table = galsaRio.Reports.ReportsCommon.createEmptyTable(Attributes, "TraverseSet");
            foreach (DataRow row in rows)
            {
                DataRow copy = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    if (row.Table.Columns.Contains(column.ColumnName))
                        copy[column] = row[column.ColumnName];
                }
                table.Rows.Add(copy);
            }
            using (StringWriter writer = new StringWriter())
            {
                table.WriteXml(writer);
                return writer.ToString();
            }
        }

        private static void SaveBackup(WebDataManager dbTask, string siteGuid, string webGuid, string permissionList, DateTime backupTime, string taskId, string userName)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FarmGuid", SPAccessC.GetFarmId().ToString());
            parms.Add("@SiteGuid", siteGuid);
            parms.Add("@WebGuid", webGuid);
            parms.Add("@PermissionList", permissionList);
            parms.Add("@BackupDtTime", backupTime);
            parms.Add("@TaskId", taskId);
            parms.Add("@UserName", userName ?? string.Empty);
            dbTask.ExecuteSQL("TASKLOG", "SQL", "INSERT_PERMISSIONS_BACKUP", parms);
        }
    }
}
