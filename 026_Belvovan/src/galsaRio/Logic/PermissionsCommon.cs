/*
 * Backs up, restores and duplicates SharePoint permissions, and compares user rights with group
 * rights for reports. GetBackupData lists stored backups for a tree selection.
 * DuplicatePermissionsFromSiteToTarget reads the source web into a permissions DataTable with one
 * traversal, then runs a second traversal over the target selection. CreatePermissionFromDT clears
 * the target web and replays such a table row by row. Web and list rows are applied at once, while
 * item rows are batched per list for AddPermissionsToListItemDT; both paths go through
 * ProcessNewGroupLogicForDtRow and SetGroupOrDirectPermsForDTRow, which end in
 * AddPermissionsForPrincipalByRoleType. The report half counts "+" role flags and comma-separated
 * custom levels per row to find the groups that cover a user's direct rights.
 */
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Selection;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using galsaRio.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;

namespace galsaRio.Logic
{
    /// <summary>
    /// Holds only static members and no fields, so the restore helpers share their working state
    /// through ref parameters and through dictionaries created in CreatePermissionFromDT and handed
    /// down on every call.
    /// </summary>
    public class PermissionsCommon
    {
        /// <summary>
        /// Builds the backup list for a date range and selection. Rows come from the named
        /// GET_BACKUPS_1 query plus the selection's where clause. Each row is copied into a second
        /// table that has an extra Selected column. Rows with Discovered "0" are opened in
        /// SharePoint and kept only when the live web falls in the selection; rows with "2" are
        /// kept with a delete marker; any other value is kept unchanged. The caller receives the
        /// default view of the filtered table.
        /// </summary>
        public static DataView GetBackupData (DateTime dtStart, DateTime dtEnd, bool bLatestOnly, List<PTTreeNode> selection)
        {
            // The same key opens the connection, names it in GetDataTable and closes it in the
            // finally block, so all three uses must match.
            const string connKey = "MYDBCONN";
            WebDataManager dbman = null;
            DataTable TraverseSet = null;
            DataTable dt = null;
            try
            {
                string sLatestOnly = "";
                if (bLatestOnly)
                {
                    // The fragment travels as the @LATESTONLY argument and stays empty when
                    // bLatestOnly is false, so no date restriction beyond the range is added. It
                    // keeps a row only when its BackupDtTime equals the newest one for the same
                    // WEBGUID; two backups of one web with the same newest time both remain.
                    sLatestOnly =  " and pb.BackupDtTime = (select max(pb1.BackupDtTime) from xcPermissionBackup pb1 where pb1.WEBGUID = pb.WEBGUID) ";
                }

                string sql = "";
                dbman = CommonC.OpenAdminConnection(connKey);
                var builder = new StringBuilder(300);

                // FARM with the local farm GUID is the starting scope that AddSelectionWhere
                // narrows with the nodes in selection.
                string currentSelType = "FARM";

                string existguid = SPAccess.getFarmGuid().ToString();

                Dictionary<string, object> QueryArgu = new Dictionary<string, object>();
                QueryArgu.Add("@STARTDATE", dtStart);
                QueryArgu.Add("@ENDDATE", dtEnd);
                QueryArgu.Add("@LATESTONLY", sLatestOnly);
                QueryArgu.Add("@FARMGUID", SPAccess.getFarmGuid());
               
               // The base SQL comes from the named query with QueryArgu; the selection clause is
               // appended after it, so the selection only ever narrows what the named query
               // returns.
               builder.Append(dbman.getSQL("SQL", "GET_BACKUPS_1", QueryArgu));

                galsaRio.Logic.Traverse.AddSelectionWhere(builder, existguid, currentSelType, selection);
              
                sql = builder.ToString();

                // QueryArgu is passed a second time so the parameters inside the final SQL text
                // get their values at execution.
                TraverseSet = dbman.GetDataTable("TraverseSet", connKey, sql, QueryArgu);
                // BackupId becomes the primary key; a result holding the same BackupId twice makes
                // this assignment throw.
                TraverseSet.PrimaryKey = new DataColumn[] { TraverseSet.Columns["BackupId"] };
                Guid g_site;
                g_site = new Guid();
                Guid g_web;
                g_web = new Guid();
                // The Selected column is added before Clone, so the filtered table dt gets the
                // same column.
                TraverseSet.Columns.Add(new DataColumn("Selected", typeof(System.Boolean)));
                // Clone copies only the schema; dt starts empty and receives just the rows chosen
                // in the loop below.
                dt = TraverseSet.Clone();
                

                for (int i = 0; i < TraverseSet.Rows.Count; i++)
                {
                    DataRow row = dt.NewRow();
                    DataRow drBackup = TraverseSet.Rows[i];
                    // Copying ItemArray carries every column over, including the empty Selected
                    // value, which is then set to false.
                    row.ItemArray = drBackup.ItemArray;
                    row["Selected"] = false;
                    // Discovered "0" rows are checked against the live farm: the site and web are
                    // opened by GUID and their current URL, titles and web application name
                    // replace the stored values.
                    if (drBackup["Discovered"].ToString() == "0")
                    {
                        g_site = (Guid) drBackup["SITEGUID"];
                        g_web = (Guid)drBackup["WEBGUID"];
                        try
                        {
                            // Both the site and the web are disposed by the using blocks even when
                            // inSelection returns false.
                            using (IxcCPSite site = SPAccessC.GetSite(g_site))
                            {

                                using (IxcCPWeb web = site.OpenWeb(g_web))
                                {
                                    
                                    // A backup appears only when its web is still covered by one
                                    // of the selection nodes; otherwise the row is dropped.
                                    if (inSelection(web, site, selection))
                                    {
                                        row["WebUrl"] = web.Url;
                                        row["WEB"] = web.Title;
                                        row["SITE"] = site.RootWeb.Title;
                                        row["WAP"] = site.WebApplication.DisplayName;
                                       
                                        dt.Rows.Add(row);
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(drBackup["WebUrl"].ToString()))
                            {
                                drBackup["WebUrl"] = xcAdminResources.NeedToRunDiscovery;
                            }

                            // The continue skips the later branches, so a Discovered "0" row is
                            // added only inside the selection check above.
                            continue;
                        }
                        catch
                        {
                            // When the site or web cannot be opened, for example because it no
                            // longer exists, the backup row is left out of the result without any
                            // message.
                            continue;
                        }
                        
                    }
                    else if (drBackup["Discovered"].ToString() == "2")
                    {
                        // Discovered "2" rows stay in the list, with WebUrl replaced by the
                        // delete-backup resource text, so the user can still pick them for
                        // deletion.
                        row["WebUrl"] = xcAdminResources.DeleteBackup;
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        dt.Rows.Add(row);
                    }
                    
                }
                // The view is taken before the finally block runs, so the caller gets a view of dt
                // with the rows added above.
                return dt.DefaultView;
            }
            finally
            {
                // Both tables and the named connection are released on every exit, including when
                // a query or SharePoint call throws.
                if (TraverseSet != null)
                    TraverseSet.Dispose();
                if (dt != null)
                    dt.Dispose();

                if (dbman != null)
                    dbman.CloseConnection(connKey);
            }
        }
        /// <summary>
        /// Returns true when any one selection node covers the web. A FARM node matches the site's
        /// farm, a WAP node matches the web application, a SITE node matches the site collection
        /// and a WEB node matches the web itself. An empty selection returns false. For example, a
        /// single SITE node whose SITEGUID equals site.ID matches every web in that site
        /// collection.
        /// </summary>
        public static bool inSelection(IxcCPWeb wb, IxcCPSite site, List<PTTreeNode> selection)
        {
            bool retval = false;

            // The loop stops at the first covering node, so node order does not change the result,
            // only how many nodes are examined.
            foreach (PTTreeNode pnode in selection)
            {
                if (pnode.type == "FARM" && pnode.FARMGUID == site.WebApplication.Farm.Id)
                {
                    retval = true;
                    break;
                }
                if (pnode.type == "WAP" && pnode.WAPGUID == site.WebApplication.Id)
                {
                    retval = true;
                    break;
                }
                if (pnode.type == "SITE" && pnode.SITEGUID == site.ID)
                {
                    retval = true;
                    break;

                }
                if (pnode.type == "WEB" && pnode.WEBGUID == wb.ID)
                {
                    retval = true;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Deletes one backup on a connection that the caller opened and will close. It returns an
        /// empty string on success or the exception message on failure, so callers test
        /// IsNullOrEmpty rather than catching exceptions.
        /// </summary>
        public static string DeleteBackup(string ID, WebDataManager dbman)
        {
            string retval = "";

            try
            {
                // We're going to operate on a bunch of rows, so use the same dbman handed in...
                Dictionary<string, object> QueryArgu = new Dictionary<string, object>();
                QueryArgu.Add("@BackupId", ID);
                // The connection key must be the one the caller opened; DeleteSelectedFromBackup
                // opens the task log connection under the same key.
                dbman.ExecuteSQL(xcDataManager.strConnectionTaskLog, "SQL", "DELETE_BACKUP", QueryArgu);
            }
            catch (Exception err)
            {
                retval = err.Message;
            }
            return retval;
        }
        /// <summary>
        /// Standalone form that opens, uses and closes its own connection under the key DELCONN2;
        /// the result convention is the same empty string on success and message on failure.
        /// </summary>
        public static string DeleteBackup(string ID)
        {
            string retval = "";
            // The connection is opened under "DELCONN2", the delete runs under it, and it is
            // closed under it.
            WebDataManager dbman = CommonC.OpenAdminConnection("DELCONN2");
            try
            {
                Dictionary<string, object> QueryArgu = new Dictionary<string, object>();
                QueryArgu.Add("@BackupId", ID);
                dbman.ExecuteSQL("DELCONN2", "SQL", "DELETE_BACKUP", QueryArgu);
            }
            catch (Exception err)
            {
                retval = err.Message;
            }
            finally
            {
                // Runs whether or not ExecuteSQL threw, so the DELCONN2 connection is closed on
                // every exit.
                dbman.CloseConnection("DELCONN2");
            }
            return retval;
        }
        /// <summary>
        /// Deletes every backup listed in parms.IDInfo on one shared task log connection, writing
        /// one task detail line per backup. The returned string is the message for the last backup
        /// only, and it is empty when IDInfo holds nothing. Detail lines go under the taskid
        /// argument while the summary goes under parms.taskId.
        /// </summary>
        public static string DeleteSelectedFromBackup(DupOrRestorePermParameters parms, string taskid)
        {
            string sRet = "";
            WebDataManager dbman = CommonC.OpenAdminConnection(xcDataManager.strConnectionTaskLog);
            int i = 0;
            foreach (BackupLocation dgr in parms.IDInfo)
            {
                // The shared dbman is passed down so all deletions and task log writes use one
                // connection rather than opening one per backup.
                sRet = DeleteBackup(dgr.id, dbman);

                // An empty result means the delete succeeded, so it is replaced by a readable
                // success line naming the backup's info text.
                if (string.IsNullOrEmpty(sRet))
                {
                    sRet = "Deleted backup for " + dgr.info;
                }
                // Writes either the success line or the exception message for this backup, so
                // every listed backup leaves one detail entry.
                OperationBase.TaskWriter.WriteTaskDetail(taskid, dbman, sRet,true); 
                
                i++;
            }
            // Fixed XML summary for the task; it holds no per-backup data, since that is already
            // in the detail lines.
            string detail = "<UserData><TopInfo><operation>Delete Permissions Backups</operation></TopInfo></UserData>";
            OperationBase.TaskWriter.WriteTaskInfo(parms.taskId, detail, parms.sUser, dbman, "DeletePermissionsBackups");
            // Closes the task log connection opened at the start; nothing above closes it.
            dbman.CloseConnectionIfExists(xcDataManager.strConnectionTaskLog);
            return sRet;
        }
        /// <summary>
        /// Writes one fixed detail message under taskId on the given connection; the id argument
        /// does not appear in the message.
        /// </summary>
        public static void WriteTaskDetailForDeletedBackup(string id, WebDataManager dbman, string taskId)
        {
            string msg = "Nothing much yet";
            OperationBase.TaskWriter.WriteTaskDetail(taskId, dbman, msg,true);
        }
        /// <summary>
        /// This takes an XML that came from the server and retrieves it and makes it into a datatable.  This should then
        /// be fully equivalent to reading the data off the dbase
        /// </summary>
        /// <param name="sPermissionsXml"></param>
        /// <returns></returns>
        public static DataTable ReconstructPermissionsDtFromXml(string sPermissionsXml)
        {
            // Column names of the permissions table; ReadXml fills only columns that exist, so an
            // element not listed here is not loaded.
            string[] str = {"FARMGUID","SERVER","WAP","SITE", "WEB","SITEURL","GROUPID","WEBURL", "USER","SITEGUID", "WEBGUID", "IsSecurityUnique", "RIGHTS", "LIST"};
            // The table name TraverseSet and these column names must match the element names in
            // the XML for rows to be read into it.
            DataTable permissionsTable = ReportsCommon.createEmptyTable(str, "TraverseSet");
            StringReader stringReader = new StringReader(sPermissionsXml);
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are refused, so XML carrying a DOCTYPE throws while reading, and with no
            // resolver no external resource is fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
            {
                // The reader and the StringReader it wraps are disposed after ReadXml, while the
                // filled table is returned to the caller.
                permissionsTable.ReadXml(xmlReader);
            }
            return permissionsTable;
        }

        /// <summary>
        /// Clears permissions on the target web before a restore. Lists created before the backup
        /// time get their item inheritance restored and, when unique, their bindings emptied and
        /// inheritance reset. Lists created after the backup are left alone. The web's own bindings
        /// are emptied when unique, with inheritance reset only for a non-root web that was not
        /// unique at backup time. It returns true on every path.
        /// </summary>
        public static bool BlowAwayExistingPermissionsOnRestore(IxcCPSite iSite, IxcCPWeb iWeb, DateTime dtBackup, bool wasUnique)
        {
            bool retval = true;
            
            foreach (IxcCPList ilist in iWeb.Lists)
            {
                // dtBackup is converted to UTC before the comparison. A value of Kind Local or
                // Unspecified is shifted by the server's offset; one of Kind Utc is compared
                // unchanged.
                if (ilist.Created < dtBackup.ToUniversalTime())
                {
                    VersionCompatible.RestoreInheritanceOfUniqueListItems(null, ilist);
                    if (ilist.HasUniqueRoleAssignments)
                    {
                        foreach (IxcRoleAssignment ira in ilist.RoleAssignments)
                        {
                            // RemoveAll then Update empties each assignment's bindings while
                            // keeping the assignment, so the member loses access before
                            // inheritance is reset.
                            ira.RoleDefinitionBindings.RemoveAll();
                            ira.Update();
                        }
                        ilist.ResetRoleInheritance();
                    }
                    
                }
            }

            if (iWeb.HasUniqueRoleAssignments)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "BlowAwayExistingPermissionsOnRestore: Removing existing permissions", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                foreach (IxcRoleAssignment ira in iWeb.RoleAssignments)
                {
                    ira.RoleDefinitionBindings.RemoveAll();
                    ira.Update();
                }
                // A root web has no parent to inherit from, and a web that was unique at backup
                // time stays unique so the restored assignments can be written onto it.
                if (!iWeb.IsRootWeb && !wasUnique)
                {
                    iWeb.ResetRoleInheritance();
                }
            }

            return retval;
        }
        /// <summary>
        /// Copies the permissions of one source web to every web in targetSelection. It first
        /// refuses a source web that inherits its permissions. It then optionally backs up the
        /// targets, traverses the source with BACKUPPERMISSIONS into a DataTable, and traverses the
        /// targets with DUPLICATESITEPERMISSIONS carrying that table. It always writes a task
        /// summary at the end. It returns the inherited-source message, the backup result or an
        /// empty string.
        /// </summary>
        public static string DuplicatePermissionsFromSiteToTarget(DupOrRestorePermParameters dpp, List<PTTreeNode> targetSelection, List<PTTreeNode> sourceSelection)
        {
            string sRetval = "";
            string sLogExtra = "";
            // Setup the log message...
            string op = Belvovan.CommonCore.xcAdminResources.DuplicateSiteSec + dpp.sWebName.Replace("&", "&amp;").Replace("<", "&lt;");
            // Despite their names, these two GUIDs hold the source site and source web taken from
            // dpp.sSrcSiteGuid and dpp.sSrcWebGuid.
            Guid targetSiteGuid = new Guid(dpp.sSrcSiteGuid);
            Guid targetWebGuid = new Guid(dpp.sSrcWebGuid);
            bool bSuccess = true;

            sLogExtra = "<UserData><TopInfo><operation>" + op + "</operation></TopInfo></UserData>";

            SPLevel level = SPLevel.WEB;
            // This first Traverse reads the source; it is disposed after the read and replaced by
            // a second instance for the write pass.
            Traverse trAction = new Traverse();

            try
            {
                trAction.isAction = true;
                string sMessage = "";

                // The task log connection is opened into trAction's own DBManager, and dbTask
                // refers to that same manager for the writes that follow.
                CommonC.OpenAdminConnection(xcDataManager.strConnectionTaskLog, trAction.DBManager);
                WebDataManager dbTask = trAction.DBManager;
                trAction.taskID = dpp.taskId;
                if (!string.IsNullOrEmpty(dpp.sUser))
                {
                    trAction.sCurrentUser = dpp.sUser;
                }
                trAction.selection = sourceSelection;
                using (SPSite sourceSite = new SPSite(targetSiteGuid))
                {
                    using (SPWeb sourceWeb = sourceSite.OpenWeb(targetWebGuid))
                    {

                        // An inheriting source web has no permissions of its own to copy, so the
                        // method records the message, returns it and skips both traversals.
                        if (!sourceWeb.HasUniqueRoleAssignments)
                        {
                            sMessage = Belvovan.CommonCore.xcAdminResources.SiteIsInherited;
                            bSuccess = false;
                            sRetval = sMessage;
                            OperationBase.TaskWriter.WriteTaskDetail(dpp.taskId, dbTask, sourceWeb, sMessage, true);
                        }
                    }
                }
                if (bSuccess)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "After opening tasklog connection in DuplicatePermissionsFromSiteToTarget", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                    // The backup result overwrites sRetval, so on success the method returns
                    // whatever CreateBackupsForSelection returned.
                    if (dpp.bBackupFirst)
                    {
                        // Record the target in the backup table - uses user name as specified in parms...
                        sRetval = PermissionBackupOperation.CreateBackupsForSelection(dpp.taskId, dpp.sUser, HttpContext.Current, targetSelection, dbTask);

                    }
                    // Now go construct the datatable of permissions...
                    string[] fields = new string[] 
                  { 
                        "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "WEBURL", "SITEURL", 
                        "GROUPID", "USER", "SITEGUID", "WEBGUID"
                        , "IsSecurityUnique", "RIGHTS", "LIST"
                        
                  };
                    string[] values = { "", "a", "@@@@", "True", "False", "", "False" };

                    // The web application digest setting is turned off for the read and restored
                    // in the finally block below, even when the traversal throws.
                    bool bWarnWebAppDigestSetting = false;
                    ActionDataHolder data = new ActionDataHolder();
                    // Both propagate flags are set on the read pass's action data before the
                    // traversal starts.
                    data.blnPropagate2Lists = true;
                    data.blnPropagate2Items = true;
                    trAction.ActionData = data;
                    trAction.isAction = false;
                    // SPContext.Current needs a SharePoint request context; the returned flag is
                    // handed back to RestoreWAPDigest so the earlier setting is put back.
                    bWarnWebAppDigestSetting = Details1.DisableWebAppDigest(SPContext.Current.Web.Site);
                    DataTable sourcePermissionsDT;
                    try
                    {
                        trAction.AllowWriteProgress = false;
                        // Reads the source starting at the source site GUID with scope SITE; the
                        // rows for the chosen source web are picked out later by WEBGUID.
                        sourcePermissionsDT = trAction.TraverseFarmbyTypeGuid(level, "BACKUPPERMISSIONS", fields, values, dpp.sSrcSiteGuid, "SITE", false);
                        // The first traversal object is disposed here and replaced with a fresh one
                        // for the write pass. The outer finally block disposes whichever instance
                        // trAction holds at the end.
                        trAction.Dispose();
                    }
                    finally
                    {
                        Details1.RestoreWAPDigest(SPContext.Current.Web.Site, bWarnWebAppDigestSetting);
                    }
                    // Duplication overrides the caller's choices: every row is used, site admin
                    // status is not touched, and groups and group memberships are always restored.
                    dpp.bLatestOnly = false;
                    dpp.bResetSiteAdmins = false;
                    dpp.bRestoreGroups = true;
                    dpp.bRestoreUsrToGrps = true;

                    // IDInfo lists backups for restore and delete paths; the duplicate pass does
                    // not read it.
                    dpp.IDInfo = null;  // Don't need this..

                    // A fresh Traverse carries the write pass; the outer finally disposes
                    // whichever instance trAction refers to at the end.
                    trAction = new Traverse();
                    if (!string.IsNullOrEmpty(dpp.sUser))
                    {
                        trAction.sCurrentUser = dpp.sUser;
                    }
                    // The duplicate data bundles the source table, the adjusted parameters and the
                    // list, group and level names gathered from the source web's rows.
                    DupSitePermissionData dupSiteData = new DupSitePermissionData();
                    dupSiteData.sourcePermissionsDT = sourcePermissionsDT;
                    dupSiteData.dpp = dpp;
                    // Only rows of the source web set bUniqueSite and fill the custom and standard
                    // levels; list and group names are gathered from every row.
                    dupSiteData.pdlg = GetListAndGroupNamesFromDT(sourcePermissionsDT, dpp.sSrcWebGuid);

                    if (!string.IsNullOrEmpty(dpp.sUser))
                    {
                        trAction.sCurrentUser = dpp.sUser;
                    }
                    // The write pass visits the target selection, while the read pass above used
                    // sourceSelection.
                    trAction.selection = targetSelection;
                    trAction.taskID = dpp.taskId;
                    trAction.ActionData = dupSiteData;

                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Before loop to write permissions into webs ", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                    level = SPLevel.WEB;

                    string[] dupFields = new string[] { "FARM", "WAP", "SITE" };
                    string[] dupValues = { "" };

                    // A null GUID with scope FARM starts the write traversal at farm level,
                    // narrowed by targetSelection.
                    trAction.TraverseFarmbyTypeGuid(level, "DUPLICATESITEPERMISSIONS", dupFields, dupValues, null, "FARM", false);
                }

                // A separate task log connection is opened for the summary, which is written
                // whether or not the source check passed.
                dbTask = CommonC.OpenAdminConnection(xcDataManager.strConnectionTaskLog);
                OperationBase.TaskWriter.WriteTaskInfo(dpp.taskId, sLogExtra, dpp.sUser, dbTask, "DuplicateSitePermissions");
            }
            finally
            {
                // Disposes the Traverse held at this point: the write pass instance on success, or
                // the read instance when the source web inherited.
                if (trAction != null)
                    trAction.Dispose();
            }
            return sRetval;
        }
        /// <summary>
        /// Clears permissions on the target web before duplication. Lists are cleared only when
        /// bDupList is set and srcListNames is non-empty, and then only unique lists whose title is
        /// in srcListNames; their inheritance is not reset. The web's own bindings are emptied when
        /// unique, and inheritance is never reset here. It returns true on every path.
        /// </summary>
        public static bool BlowAwayExistingPermissionsOnDuplicate(IxcCPSite iSite, IxcCPWeb iWeb, List<string> srcListNames, bool bDupList)
        {
            bool retval = true;
            // The single & evaluates both sides; list titles are matched exactly and
            // case-sensitively against srcListNames.
            if (srcListNames.Count > 0 & bDupList)
            {
                foreach (IxcCPList ilist in iWeb.Lists)
                {
                    if (srcListNames.Contains(ilist.Title) && ilist.HasUniqueRoleAssignments)
                    {
                        foreach (IxcRoleAssignment ira in ilist.RoleAssignments)
                        {
                            ira.RoleDefinitionBindings.RemoveAll();
                            ira.Update();
                        }
                    }
                }
            }

            // Unlike the restore path, inheritance is not reset here, so a unique target web stays
            // unique with empty bindings ready for the copied ones.
            if (iWeb.HasUniqueRoleAssignments)
            {
                foreach (IxcRoleAssignment ira in iWeb.RoleAssignments)
                {
                    ira.RoleDefinitionBindings.RemoveAll();
                    ira.Update();
                }
                iWeb.Update();
            }
            return retval;
        }
        /// <summary>
        /// Given the source group name, we need to return if (1)the group exists in the target site and if not, whether there 
        /// is going to be an associated group implied in the process and what the name of that target equivalent group should
        /// be based on the name of the source web group.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="srcWebName"></param>
        /// <param name="tgtWebName"></param>
        /// <param name="iTrgWeb"></param>
        /// <returns></returns>
        public static EquivalentGroupData EquivalentGroupExists(string name, string srcWebName, string tgtWebName, IxcCPWeb iTrgWeb)
        {
            // Maps a source group name to its target equivalent. A name that starts with
            // srcWebName has every occurrence of srcWebName replaced by tgtWebName and needs an
            // equivalent group. For example "Sales Members" from "Sales" to "HR" becomes "HR
            // Members". The target's site groups are then searched by exact name; a hit sets
            // groupExists and clears needToCreateEquiv.
            EquivalentGroupData egd = new EquivalentGroupData();
            egd.groupExists = false;
            egd.needToCreateEquiv = false;
            egd.newGroupName = "";

            // An empty srcWebName always passes StartsWith, and Replace with an empty old value
            // then throws ArgumentException.
            if (name.StartsWith(srcWebName))
            {
                // Replace changes every occurrence, not only the prefix: "Sales Sales Owners" with
                // "Sales" to "HR" becomes "HR HR Owners".
                egd.newGroupName = name.Replace(srcWebName, tgtWebName);
                egd.needToCreateEquiv = true;
            }
            else
            {
                egd.newGroupName = name;
            }

            // The name comparison is ordinal and case-sensitive, so "HR members" does not match
            // "HR Members".
            foreach (IxcCPGroup grp in iTrgWeb.SiteGroups)
            {
                if (grp.Name == egd.newGroupName)
                {
                    egd.groupExists = true;
                    egd.needToCreateEquiv = false;
                }
                if (egd.groupExists)
                    break;
            }
            return egd;
        }

        /// <summary>
        /// If the group owner of the source group that is missing is the group itself, and the group owner of the equivalent group in the 
        /// target site exists, do not duplicate owner to target equivalent group. 
        /// 
        /// The owner of the source group is another group
        /// The owner information (ownername) of the source group isnt empty
        /// The name of the owner follows the pattern 'name' + Owners
        /// A group with the name of the source group + Owners exists 
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="iSrcWeb"></param>
        /// <param name="iTrgWeb"></param>
        /// <returns></returns>
        public static IxcPrincipal ReviewGroupsForOwner(string groupName, IxcCPWeb iSrcWeb, IxcCPWeb iTrgWeb, ref string srcWebGroupDescription)
        {
            // Finds, in the target web, the principal that should own a copy of a source group.
            // The owner type is found by trying to treat the owner as a group. A group owner whose
            // name ends in "Owners" maps to "<target web title> Owners"; any other group owner
            // maps to a group of the same name. A user owner is looked up by login. Anything not
            // found gives null. The source group's description is returned through the ref
            // argument.
            IxcPrincipal oPrincipal = null;
            string ownersEquivalent = "Owners";
            // The source group is looked up by its exact name, and its description is copied out
            // before the owner is examined.
            IxcCPGroup tempGrp = iSrcWeb.SiteGroups[groupName];
            SPPrincipalType type = SPPrincipalType.SecurityGroup;

            srcWebGroupDescription = tempGrp.Description;

            // Determine if the group owner is a group or user
                try
                {
                    // This lookup only tests the owner: when the owner is not a group the cast or
                    // lookup fails and the catch below marks it as a user.
                    IxcCPGroup ogrp = iSrcWeb.SiteGroups[((SPGroup)((CPMember)tempGrp.Owner).spMember).Name];
                }
                catch
                {
                    // The CPUser is created and disposed at once and not kept; only whether its
                    // construction throws matters, and a throw here leaves the method.
                    using (CPUser owner = new CPUser(iSrcWeb.ParentSite.ID, ((SPUser)((CPMember)tempGrp.Owner).spMember).LoginName)) { }
                    type = SPPrincipalType.User;
                }
            

            if (type == SPPrincipalType.SecurityGroup)
            {
                // For example, a source owner "Sales Owners" with target web title "HR" leads to a
                // lookup of the group "HR Owners".
                if (((SPGroup)((CPMember)tempGrp.Owner).spMember).Name.EndsWith(ownersEquivalent))
                {
                    string eGrpName = iTrgWeb.Title + " " + ownersEquivalent;
                    try
                    {
                        oPrincipal = iTrgWeb.SiteGroups[eGrpName];
                    }
                    catch
                    {
                        oPrincipal = null;
                    }
                }
                else
                {
                    // A group owner without the Owners suffix keeps its exact name, so the target
                    // must hold a group with the same name.
                    string sNewOwnerName = ((SPGroup)((CPMember)tempGrp.Owner).spMember).Name;
                    try
                    {
                        oPrincipal = iTrgWeb.SiteGroups[sNewOwnerName];
                    }
                    catch
                    {
                        oPrincipal = null;
                    }
                }
            }
            if (type == SPPrincipalType.User)
            {
                string login = ((SPUser)((CPMember)tempGrp.Owner).spMember).LoginName;
                try
                {
                    // A failed or missing lookup yields null, and the caller then falls back to
                    // the running user as owner.
                    oPrincipal = VersionCompatible.FindSPUserInSPWeb(iTrgWeb, login);
                }
                catch
                {
                    oPrincipal = null;
                }
            }
            return oPrincipal;
        }

        /// <summary>
        /// ApplyProfilePropertiesFilter
        ///   ------------------- Profile Properties Filter-------------
        /// For some actiontypes, the WhereArgs will specific a profile
        /// filter (only included users with profiles matching the property)
        /// The field twhere arg will be @PROFILEPROPERTYNAME and the value
        /// of that argument will be the value of that property
        /// 
        /// The users will be included if they match the pattern provided in the
        /// where arg for the actiontype, for example:
        /// 
        /// @MEMBERID chars and they match the department property value.
        /// </summary>
        /// <param name="wap"></param>
        /// <param name="opName"></param>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        /// <returns></returns>
        public static bool ApplyProfilePropertiesFilter(SPWebApplication wap, string opName, string propName, string propValue
            , Traverse trv, bool initUsersgroups)
        {
            // Fills trv.lstAux with users whose profile property propName has value propValue, for
            // the listed operations only. It returns true only when GetUserProfiles returns true.
            // On false, operations other than ACTIVITYBYUSER load the AD groups of the collected
            // users when initUsersgroups is set and users were found. Any other operation name, or
            // an empty name or value, returns false without touching trv.
            switch (opName)
            {
                case "COMPREHENSIVEUSERGROUPS":  // new normal userrights
                case "COMPREHENSIVEDOCUMENT":
                case "ACTIVITYBYUSER":
                case "COMPREHENSIVEWORKFLOW":
                case "USERRIGHTS":
                case "WAPPOLICIES":
                case "GETSPALERTS":
                    {
                        if (!string.IsNullOrEmpty(propName) && !string.IsNullOrEmpty(propValue))
                        {
                            // lstAux is created only when missing and is not cleared here, so
                            // entries from an earlier call stay in the list.
                            if (trv.lstAux == null)
                            {
                                trv.lstAux = new List<string>();
                            }
                            bool retVal = UserProfilesCommon.GetUserProfiles(trv.lstAux, wap, propName, propValue, trv);
                            if (retVal == true)
                            {
                                return retVal;
                            }
                            else
                            {
                                if (opName != "ACTIVITYBYUSER")
                                {
                                    // AD groups are loaded only when users were collected; an
                                    // empty list leaves the loaded groups unchanged.
                                    if (initUsersgroups && trv.lstAux.Count > 0)
                                    {
                                        trv.LoadUserADGroups(trv.lstAux);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Opens the source and target sites and webs by GUID and delegates to
        /// PreCheckPermissionsWithCopy; all four objects are disposed by the using blocks. The
        /// result is whatever that method returns, which is true on every path shown.
        /// </summary>
        public static bool PreCheckPermissionsBeforeDuplicating(Guid sourceSiteID, Guid SourceWebId, Guid targetSiteId, 
            Guid targetWebId, Traverse trv, PermDTListsAndGroups pdlg, bool bReconcilePerms)
        {
            bool retval;

            using (SPSite sSite = new SPSite(sourceSiteID))
            {
                using (SPWeb sWeb = sSite.OpenWeb(SourceWebId))
                {
                    using (SPSite tSite = new SPSite(targetSiteId))
                    {
                        using (SPWeb tWeb = tSite.OpenWeb(targetWebId))
                        {
                            retval = PreCheckPermissionsWithCopy(trv, sWeb, tWeb, pdlg, bReconcilePerms);
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Checks the target site for each custom permission level found in the permissions about to be restored and if it 
        /// doesn't find one with the same name, tells the user that there will be undesriable consequences.
        /// </summary>
        /// <param name="dt"></param>
        public static bool PreCheckCustomPermissionsForRestore(Traverse trv, DataTable dt, IxcCPWeb tgtWeb, PermDTListsAndGroups pdlg)
        {
            // Checks each custom level of pdlg against the target web by case-insensitive name.
            // The loop continues after a miss, so every missing level gets its own warning from
            // CustomPermissionExists. It returns false when at least one level is missing.
            bool retval = true;

            string sPermission = "";
            for (int i = 0; i < pdlg.customPermissionLevels.Count; i++ )
            {
                sPermission = pdlg.customPermissionLevels[i].ToString();
                // The target web serves as both the web searched and the host the warning is
                // written against.
                if (!CustomPermissionExists(tgtWeb, sPermission, trv, tgtWeb))
                {
                    retval = false;
                }
            }
            return retval;
        }
        /// <summary>
        /// Makes sure the target web has the permission levels the source uses. The target may be a
        /// web, list or list item and is resolved to its web. Each custom level missing in the
        /// target, or every level when bReconcile is set, goes to CopyOrReconcileRoleDef. Standard
        /// level tokens are matched against the source web's role definitions first. Nothing
        /// happens unless source is an SPWeb, and it returns true on every path.
        /// </summary>
        public static bool PreCheckPermissionsWithCopy(Traverse trv, object source, object tgt, PermDTListsAndGroups pdlg, bool bReconcile)
        {
            bool retval = true;
            SPWeb iWeb = source as SPWeb;
            SPWeb tgtWeb = tgt as SPWeb;
            SPList iTgtList = tgt as SPList;
            SPListItem iTgtItem = tgt as SPListItem;
            // A list target resolves to its parent web and an item target to its list's parent
            // web, since permission levels live on webs.
            if (iTgtList != null)
            {
                tgtWeb = iTgtList.ParentWeb;
            }
            else
            {
                if (iTgtItem != null)
                {
                    tgtWeb = iTgtItem.ParentList.ParentWeb;
                }
            }
            if (iWeb != null)
            {
                SPRoleDefinition roleDef = null;
                foreach (string permission in pdlg.customPermissionLevels)
                {
                    retval = true;
                    roleDef = null;
                    // Custom levels are looked up with role type None and their name; a null
                    // result means the target has no such level.
                    roleDef = SPAccess.PermissionExists(tgtWeb, SPRoleType.None, permission, null, tgtWeb);
                    if (roleDef == null)
                    {
                        retval = false;
                    }
                    // Missing levels are copied, and with bReconcile existing ones are compared
                    // too, so base permission changes in the source reach the target.
                    if (!retval || bReconcile)
                    {
                        CopyOrReconcileRoleDef(retval, iWeb, tgtWeb, permission, roleDef, trv, bReconcile);
                    }
                }
                foreach (string permission in pdlg.standardPermissionLevels)
                {
                    foreach (SPRoleDefinition roleType in iWeb.RoleDefinitions)
                    {
                        // A token matches a definition by name or by upper-cased type. For example
                        // "CONTRIBUTOR" matches the definition of type Contributor whatever its
                        // display name, because its type name upper-cases to that token.
                        if (roleType.Name == permission || roleType.Type.ToString().ToUpper() == permission)
                        {
                            retval = true;
                            roleDef = null;
                            roleDef = SPAccess.PermissionExists(tgtWeb, roleType.Type, permission, null, tgtWeb);
                            if (roleDef == null)
                            {
                                retval = false;
                            }
                            if (!retval || bReconcile)
                            {
                                CopyOrReconcileRoleDef(retval, iWeb, tgtWeb, permission, roleDef, trv, bReconcile);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Copies or reconciles one permission level from srcWeb to tgtWeb. A missing level is
        /// checked again by case-insensitive name and, when still absent, added as a copy of the
        /// source definition after breaking role definition inheritance if needed. An existing
        /// level whose base permissions differ is overwritten, then re-read through a new SPSite; a
        /// task detail is written only when the stored value matches the source.
        /// </summary>
        private static void CopyOrReconcileRoleDef(bool bExists, SPWeb srcWeb, SPWeb tgtWeb, string sPermission, SPRoleDefinition roleDef, Traverse trv, bool bReconcile)
        {
            string msg = "";
            // The caller's AllowUnsafeUpdates value is captured once so that every finally block
            // below puts back that value, not a value changed in between.
            bool origUnsafeUpdates = tgtWeb.AllowUnsafeUpdates;
            // Every source definition matching by name or upper-cased type is handled, so one
            // token can act on more than one definition.
            foreach (SPRoleDefinition roleType in srcWeb.RoleDefinitions)
            {
                if (roleType.Name == sPermission || roleType.Type.ToString().ToUpper() == sPermission)
                {
                    // In both callers bExists is false exactly when roleDef is null, so the
                    // reconcile branch below always has a definition to compare.
                    if (!bExists)
                    {
                        // check to see if a permission level with the same name exists
                        bExists = PermissionByNameExists(tgtWeb, roleType.Name);
                        if (!bExists)
                        {
                            // A web that inherits role definitions cannot take new ones, so
                            // inheritance is broken, copying the parent levels and keeping the
                            // existing assignments, before the new level is added.
                            if (!tgtWeb.HasUniqueRoleDefinitions)
                            {
                                // BreakInheritance and Update run with unsafe updates allowed and
                                // the setting is restored even when they throw.
                                try
                                {
                                    tgtWeb.AllowUnsafeUpdates = true;
                                    tgtWeb.RoleDefinitions.BreakInheritance(true, true);
                                    tgtWeb.Update();
                                }
                                finally
                                {
                                    tgtWeb.AllowUnsafeUpdates = origUnsafeUpdates;
                                }
                            }
                            // The copy constructor copies the source definition, and
                            // BasePermissions is then set from the source before it is added to
                            // the target.
                            SPRoleDefinition spDef = new SPRoleDefinition(roleType);
                            spDef.BasePermissions = roleType.BasePermissions;
                            try
                            {
                                tgtWeb.AllowUnsafeUpdates = true;
                                tgtWeb.RoleDefinitions.Add(spDef);
                                tgtWeb.Update();
                            }
                            finally
                            {
                                tgtWeb.AllowUnsafeUpdates = origUnsafeUpdates;
                            }
                            // The detail is written only after a level was added; a level found by
                            // name on the second check writes nothing.
                            msg = Belvovan.CommonCore.xcAdminResources.RoleDefTarget + roleType.Name;
                            OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, tgtWeb, msg, false);
                        }
                    }
                    else
                    {
                        bool bChanged = false;
                        // Nothing is written when base permissions already match, so an unchanged
                        // level leaves no task detail.
                        if (roleDef.BasePermissions != roleType.BasePermissions)
                        {
                            try
                            {
                                tgtWeb.AllowUnsafeUpdates = true;
                                try
                                {
                                    // Root webs are skipped because they do not inherit role
                                    // definitions; on other webs the definitions are copied
                                    // without keeping assignments.
                                    if (!tgtWeb.IsRootWeb)
                                    {
                                        tgtWeb.RoleDefinitions.BreakInheritance(true, false);
                                    }
                                }
                                catch (Exception breakErr)
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Error while breaking inheritance. " + breakErr.Message + breakErr.StackTrace, Traverse.TraverseTimingSwitch);
                                }
                                // Each failure is only traced, so a failed inheritance break still
                                // lets the overwrite be tried, and a failed overwrite still lets
                                // the check below run.
                                try
                                {
                                    roleDef.BasePermissions = roleType.BasePermissions;
                                    tgtWeb.Update();
                                }
                                catch (Exception basePermsErr)
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Error while copying basePermissions. " + basePermsErr.Message + basePermsErr.StackTrace, Traverse.TraverseTimingSwitch);
                                }
                                // A new SPSite opened from the target URL reads the stored
                                // definitions rather than the in-memory objects that were just
                                // changed; OpenWeb with no arguments opens the web at that URL.
                                using (SPSite compSite = new SPSite(tgtWeb.Url))
                                {
                                    using (SPWeb compWeb = compSite.OpenWeb())
                                    {
                                        foreach (SPRoleDefinition compRole in compWeb.RoleDefinitions)
                                        {
                                            if (compRole.Name == sPermission || compRole.Type.ToString().ToUpper() == sPermission)
                                            {
                                                // A mismatch after saving leaves bChanged false, so
                                                // the change message is written only when the stored
                                                // value equals the source.
                                                if (roleType.BasePermissions != compRole.BasePermissions)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    bChanged = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Error while dealing with RoleDefinition basePermissions. " + err.Message + err.StackTrace, Traverse.TraverseTimingSwitch);
                            }
                            finally
                            {
                                tgtWeb.AllowUnsafeUpdates = origUnsafeUpdates;
                            }
                            // bChanged is set only by the check above, so a traced failure
                            // anywhere in the try block writes no change message.
                            if (bChanged)
                            {
                                msg = "The base permissions for following permission level have been changed in the target: " + roleType.Name;
                                OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, tgtWeb, msg, false);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This is only being used for DIRECT permissions within this web site, i.e. a site collection web site
        /// </summary>
        /// <param name="iWeb"></param>
        public static bool PreCheckPermissions(Traverse trv, object source, IxcCPWeb tgtWeb)
        {
            // Checks that every permission level used in the source exists in the target web. A
            // web source contributes all its role assignments; a group source contributes only its
            // own assignments in its parent web. Levels are collected once by name with their
            // type. Custom levels, of type None, are checked by name and standard ones through
            // PermissionExists.
            Dictionary<string, SPRoleType> AL = new Dictionary<string, SPRoleType>();
            bool retval = true;

            IxcCPWeb iWeb = source as IxcCPWeb;
            IxcCPGroup iGrp = source as IxcCPGroup;
            // bWebInCollection records whether the caller passed a web; a web reached through a
            // group is opened here and disposed at the end.
            bool bWebInCollection = iWeb != null;
            if (iGrp != null)
            {
                iWeb = iGrp.ParentWeb;
            }
           
            if (iWeb != null)
            {
                foreach (IxcRoleAssignment ra in iWeb.RoleAssignments)
                {
                    // For a web source every assignment counts; for a group source only the
                    // assignment whose member is a group with that group's ID.
                    if (bWebInCollection || (iGrp != null && ra.Member is IxcCPGroup && ((IxcCPGroup)ra.Member).ID == iGrp.ID))
                    {
                        foreach (IxcRoleDefinition roleDef in ra.RoleDefinitionBindings)
                        {
                            // Level names are unique keys, so a level bound in several assignments
                            // is checked once.
                            if (!AL.ContainsKey(roleDef.Name))
                            {
                                AL.Add(roleDef.Name, roleDef.Type);
                            }
                        }
                    }
                }
                foreach (KeyValuePair<string, SPRoleType> pair in AL)
                {
                    string custPermission = pair.Key;
                    SPRoleType roleType = pair.Value;
                    if (roleType == SPRoleType.None)
                    {
                        retval = CustomPermissionExists(tgtWeb, custPermission, trv, tgtWeb);
                    }
                    else if (null == SPAccess.PermissionExists(tgtWeb, roleType, custPermission, trv, tgtWeb))
                    {
                        retval = false;
                    }
                }
                // Only the parent web obtained from the group is disposed; a web passed in by the
                // caller stays open.
                if (!bWebInCollection)
                {
                    iWeb.Dispose();
                }
            }
            return retval;
        }
        /// <summary>
        /// Do not log to tasklog here, it will log as a warning 
        /// when allow update is not used for a particular role and there is a direct assignment
        /// </summary>
        /// <param name="iList"></param>
        /// <param name="sPermission"></param>
        /// <param name="trv"></param>
        public static bool CustomPermissionExists(IxcCPWeb iWeb, string sPermission, Traverse trv, IxcSecurableObject iHost)
        {
            // Looks for a permission level by case-insensitive name and returns true at the first
            // match; "approve" matches a level named "Approve". When nothing matches and trv is
            // given, it adds a warning to the action data and writes a task detail against iHost
            // flagged true. The result is false in that case.
            bool retval = false;
            // Only case is normalised; spaces are kept, so " Approve" with a leading space does
            // not match "Approve".
            string sRoleName = sPermission.ToLower();
            foreach (IxcRoleDefinition role in iWeb.RoleDefinitions)
            {
                if (!retval)
                {
                    retval = (role.Name.ToLower() == sRoleName) ? true : false;
                    if (retval)
                    {
                        return retval;
                    }
                }
            }
            if (!retval)
            {
                if (trv != null)
                {
                    // The warning is added only when the traversal carries action data, but the
                    // task detail is written whenever trv is present.
                    if (trv.ActionData != null)
                    {
                        trv.ActionData.addWarning("WARNING");
                    }
                    OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, iHost,
                        "Permission Level " + sPermission + " does not exist!", true);
                }
                return retval;
            }
            else
            {
                return retval;
            }
        }
        /// <summary>
        /// Applies a permissions table to one target web. The target web is cleared first, with the
        /// restore or duplicate rules. Each row of the expected web then picks its host from LEVEL,
        /// a user or group principal, and its role types. Web and list rows are applied at once;
        /// item rows are batched per list and flushed on a list change and after the loop. Any
        /// error is rethrown with sProcPhase as the message.
        /// </summary>
        public static void CreatePermissionFromDT(DupOrRestorePermParameters parms, string sWebGuid, string sSiteGuid, DataTable dt, bool isRestore, 
            WebDataManager dbTask, DateTime dtBackup, bool bSameSiteCollection, PermDTListsAndGroups pdlg, Traverse trv)
        {

            // This result object is passed by ref to every helper, so each add call replaces it
            // with its own outcome.
            PermissionError myReturn = new PermissionError();
            myReturn.bPermissionProcessed = true;
            myReturn.sErrorMessage = "";
            myReturn.sErrorStack = "";
            string sUserPermission = "";
            
            // Maps the five standard role types to display text for messages. Helpers index it
            // with the types AddRoleTypes produces, which are exactly these five, so the lookups
            // find a key.
            Dictionary<string, string> htPermLookup = new Dictionary<string, string>();
            htPermLookup.Add(SPRoleType.Administrator.ToString(),      Belvovan.CommonCore.xcAdminResources.FullControl);
            htPermLookup.Add(SPRoleType.Contributor.ToString(),        Belvovan.CommonCore.xcAdminResources.Contribute);
            htPermLookup.Add(SPRoleType.WebDesigner.ToString(),        Belvovan.CommonCore.xcAdminResources.Design);
            htPermLookup.Add(SPRoleType.Reader.ToString(),             Belvovan.CommonCore.xcAdminResources.Read);
            htPermLookup.Add(SPRoleType.Editor.ToString(),             Belvovan.CommonCore.xcAdminResources.Edit);


            // These flags are per-row state that the helpers receive by ref; the row loop resets
            // them before each row.
            bool bSourceUserFound = true;
            bool bDupList = parms.bDupList;
            string sUser = "";
            bool bListExists = false;
            bool bListItemExists = true;
            bool bReportTaskError = false;
            string sHashName = "";
            bool bSameGroup = true;
            bool bSameByCopy = false; // this is used for the dup function only at the moment - see routine below

            // htGroupsRestored records group names and group-host keys already handled in this
            // call, so a group's permissions are set only once per host; htGroupsAdded maps each
            // source group name to the target group created for it.
            Dictionary<string, int> htGroupsRestored = new Dictionary<string, int>();
            Dictionary<string, string> htGroupsAdded = new Dictionary<string, string>();

            // Source GUIDs come from parms while the target GUIDs come from the sWebGuid and
            // sSiteGuid arguments.
            Guid sourceSiteGuid = new Guid(parms.sSrcSiteGuid);
            Guid sourceWebGuid = new Guid(parms.sSrcWebGuid);

            string srcWebGroupDescription = "";

            // For a duplicate without list copying the list names are emptied, so
            // BlowAwayExistingPermissionsOnDuplicate clears no lists.
            if ((false == isRestore) && (!bDupList))
            {
                pdlg.lists.Clear();
            }

            // One list instance is refilled by AddRoleTypes for every row, so the role types
            // always belong to the row just read.
            List<SPRoleType> roleTypesFound = new List<SPRoleType>();
            IxcCPGroup iGroupToAdd = null;
            string iGroupName = "";
            IxcCPList iList = null;
            string currentList = "";


            // ItemIds holds the item holders of the current list; itmIds gathers the table row
            // indexes of the item being read.
            List<ListItemRowsAndIDs> ItemIds = new List<ListItemRowsAndIDs>();
            // The first holder is created here; new ones are created each time the item ID
            // changes.
            ListItemRowsAndIDs itmIds = new ListItemRowsAndIDs();

           

            // These GUIDs identify the web that is cleared and then written to.
            Guid trgSiteGuid = new Guid(sSiteGuid);
            Guid trgWebGuid = new Guid(sWebGuid);

            // The digest flag returned by DisableWebAppDigest is passed back to RestoreWAPDigest
            // so the earlier setting is restored.
            bool bWarnWebAppDigestSetting = true;
            bool bReportingError = false;
            string sProcPhase = "";
            

            //
            // clear web target first
            // 
            using (IxcCPSite iSite = SPAccessC.GetSite(trgSiteGuid, SPAccessC.GetWorkingCPZone(false)))
            {

                // The target web is opened for clearing only and disposed before the row loop
                // opens it again.
                using (IxcCPWeb iWeb = iSite.GetWeb(trgWebGuid))
                {
                    try
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "CreatePermissionFromDT: Clearing Permissions", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                        // The digest setting is turned off and unsafe updates allowed while
                        // clearing; both are reset in the finally block below.
                        bWarnWebAppDigestSetting = Details1.DisableWebAppDigest(iSite);
                        iWeb.AllowUnsafeUpdates = true;

                        // Restore keeps web inheritance when the backed-up web was unique;
                        // duplicate clears only the listed lists and the web's own bindings.
                        if (isRestore)
                        {
                            BlowAwayExistingPermissionsOnRestore(iSite, iWeb, dtBackup, pdlg.bUniqueSite);
                        }
                        else
                        {
                            BlowAwayExistingPermissionsOnDuplicate(iSite, iWeb, pdlg.lists, bDupList);
                        }

                        // The phase text is set only after clearing succeeds, so an exception
                        // during clearing is rethrown with an empty message.
                        sProcPhase = Belvovan.CommonCore.xcAdminResources.ClearExistingPerm + " " + iWeb.Title;
                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, sProcPhase, bReportingError);
                    }
                    catch (Exception ex)
                    {
                        // The original exception is kept as the inner exception while the outer
                        // message names the phase.
                        throw new Exception(sProcPhase, ex);
                    }
                    finally
                    {
                        // AllowUnsafeUpdates is set to false here, not to the value it held
                        // before.
                        Details1.RestoreWAPDigest(iSite, bWarnWebAppDigestSetting);
                        iWeb.AllowUnsafeUpdates = false;
                    }
                }
            }

            // The source web is opened only to read group definitions, members and claims
            // settings. All writes go to iTrgWeb, the target.
            using (IxcCPSite iSite = SPAccessC.GetSite(sourceSiteGuid, SPAccessC.GetWorkingCPZone(false)))
            {

                // The source web stays open for the whole row loop because group lookups, member
                // lists and claims conversion read from it.
                using (IxcCPWeb iWeb = iSite.GetWeb(sourceWebGuid))
                {
                    try
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: Begin Restore Operation", galsaRio.Logic.Traverse.TraverseTimingSwitch);

                        // These variables are reset for each row below, because the helpers change
                        // them through ref.
                        bool bSameWeb = true;
                        string sGroupId = "";
                        bool bUserinGroup = false;
                        bool bProcessGroup = false;
                        bool bDirect = false; //assume at first its grp
                        bool bGroupExists = true;
                        IxcSecurableObject iHost = null;
                        string passName = "";
                        string sCustomPermissionsFound = "";
                        int iPrevItemId = 0;
                        int thisItemId = 0;
                        bool bCustomPermsFound = false;
                        

                        // The row count is taken once; the loop reads rows only by index.
                        int maxRows = dt.Rows.Count;
                        {
                            // A second handle on the target is opened for the writes, separate
                            // from the one used for clearing.
                            using (IxcCPSite iTrgSite = SPAccessC.GetSite(trgSiteGuid, SPAccessC.GetWorkingCPZone(false)))
                            {
                                using (IxcCPWeb iTrgWeb = iTrgSite.GetWeb(trgWebGuid))
                                {
                                    // Claims settings are read once per call; when the source uses
                                    // claims and the target does not, user names are converted
                                    // before use.
                                    bool claimsSrc = CoreSPCompatible.IsClaimsEnabled(iWeb.Site);

                                    bool claimsTgt = CoreSPCompatible.IsClaimsEnabled(iTrgWeb.Site);

                                    for (int i = 0; i < maxRows; i++)
                                    {
                                        // Every per-row flag returns to its default so the helpers
                                        // start each row without state left from the previous row.
                                        bSameGroup = true;
                                        DataRow row = dt.Rows[i];
                                        
                                        bListItemExists = true;
                                        bSameWeb = true;
                                        bCustomPermsFound = false;
                                        sCustomPermissionsFound = "";
                                        bSourceUserFound = true;
                                        bProcessGroup = false;
                                        sGroupId = "";
                                        bSameByCopy = false;
                                        bUserinGroup = false;
                                        bGroupExists = true;
                                        bDirect = true;
                                        iHost = null;
                                        passName = "";
                                        sHashName = "";

                                        try
                                        {
                                            // The digest setting and unsafe updates are switched
                                            // per row and restored in the finally block at the end
                                            // of each row.
                                            bWarnWebAppDigestSetting = Details1.DisableWebAppDigest(iTrgSite);
                                            iTrgWeb.AllowUnsafeUpdates = true;

                                            //Validate that the item record is of an item from the same web it was 
                                            // backed up from
                                            if (dt.Rows[i]["WEBGUID"].ToString() != sWebGuid & isRestore)
                                            {
                                                // On restore, rows must come from the target web
                                                // itself; rows of other webs in the table are
                                                // skipped.
                                                bSameWeb = false;
                                            }
                                            // On duplicate, rows must come from the source web;
                                            // rows of its subwebs in the same table are skipped.
                                            if (dt.Rows[i]["WEBGUID"].ToString() != parms.sSrcWebGuid && !isRestore)
                                            {
                                                bSameWeb = false;
                                            }
                                            // A skipped row still runs the finally block, but it
                                            // adds nothing to the batch and sets no permissions.
                                            if (bSameWeb)
                                            {
                                                // OTHER holds the row's custom level names separated
                                                // by commas; an empty value means no custom levels.
                                                if (!string.IsNullOrEmpty(row["OTHER"].ToString()))
                                                {
                                                    sCustomPermissionsFound = row["OTHER"].ToString();
                                                    bCustomPermsFound = true;
                                                }
                                                // Retrieve user and the group Id of the user
                                                sUser = row["USER"].ToString();

                                                // The conversion runs only for a claims source and a
                                                // classic target; in every other pairing the stored
                                                // name is used as is.
                                                if (claimsSrc && !claimsTgt)
                                                {
                                                    sUser = CoreSPCompatible.DeClaimName(iWeb, sUser);
                                                }
                                                // LEVEL decides the host: WEB, LIST or ITEM. Any
                                                // other value leaves iHost null and passName empty.
                                                string perm = row["LEVEL"].ToString();
                                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "before switch: what level = " + perm, Traverse.TraverseTimingSwitch);
                                                switch (perm)
                                                {
                                                    // Web rows write onto the target web and use its
                                                    // title in messages.
                                                    case "WEB":

                                                        iHost = iTrgWeb;
                                                        passName = iTrgWeb.Title;

                                                        break;
                                                    // LIST shares the code below with ITEM; the perm
                                                    // checks inside decide which branch runs.
                                                    case "LIST":

                                                    case "ITEM":
                                                        // The list is looked up only on duplicate with lists
                                                        // or on restore; otherwise bListExists keeps its
                                                        // previous value, which is false at the start.
                                                        if (bDupList | isRestore)
                                                        {
                                                            bListExists = listExists(iTrgWeb.Lists, row["LISTNAME"].ToString());
                                                        }
                                                        // The single & evaluates both sides; a missing list
                                                        // leaves iHost null for a LIST row.
                                                        if ((perm == "LIST") & bListExists)
                                                        {
                                                            iList = iTrgWeb.Lists[row["LISTNAME"].ToString()];
                                                            iHost = iList;
                                                            passName = iList.Title;
                                                        }

                                                        // if there is a list provided  - do lists on this web site permission
                                                        if ((perm == "ITEM") & bListExists)
                                                        {
                                                            // The list object is refreshed for each item row,
                                                            // and the last value is reused by the flush after
                                                            // the loop.
                                                            iList = iTrgWeb.Lists[row["LISTNAME"].ToString()];
                                                            

                                                            // The first item row fixes the list being batched.
                                                            if (string.IsNullOrEmpty(currentList))
                                                            {
                                                                currentList = row["LISTNAME"].ToString();
                                                            }

                                                            // A change of list name flushes the previous list's
                                                            // batch before the new list starts.
                                                            if (currentList != row["LISTNAME"].ToString())
                                                            {
                                                                // Close out current item
                                                                if (itmIds.ItemId > 0)
                                                                {
                                                                    // The open holder joins the batch only when it has
                                                                    // an item ID.
                                                                    ItemIds.Add(itmIds);
                                                                }

                                                                // write the last group of items we saved up...
                                                                if (ItemIds.Count > 0)
                                                                {
                                                                    // The flush opens the previous list by name, since
                                                                    // iList already points at the new list.
                                                                    IxcCPList tmpList = iTrgWeb.Lists[currentList];
                                                                    // The batch is applied with the flags current at the
                                                                    // moment of the change; the helper re-reads user and
                                                                    // group from each batched row.
                                                                    AddPermissionsToListItemDT(ref dt, ItemIds, roleTypesFound, sUser, bSourceUserFound, ref sProcPhase, iWeb
                                                                        , iTrgWeb, ref sGroupId, ref bSameGroup, ref bSameByCopy, ref bUserinGroup, ref bProcessGroup, ref bGroupExists
                                                                        , ref bDirect, isRestore, bSameSiteCollection, htGroupsRestored, ref srcWebGroupDescription, ref iGroupToAdd, ref iGroupName
                                                                        , tmpList, ref sHashName, ref iHost, parms, dbTask, trv, ref myReturn, ref sUserPermission, htPermLookup
                                                                        , bListExists, bListItemExists, bCustomPermsFound, sCustomPermissionsFound, ref bReportTaskError, htGroupsAdded);
                                                                }
                                                                // Reset the containers
                                                                ItemIds.Clear();
                                                                // The row index list of the open holder is emptied
                                                                // after the flush so those indexes are not applied
                                                                // again.
                                                                if (itmIds.DtRowIds != null)
                                                                    itmIds.DtRowIds.Clear();

                                                                // Resetting the previous ID makes the next row start
                                                                // a new item in the new list.
                                                                iPrevItemId = 0;

                                                                // Reset the string that we use to know when a new list has been gathered off the sourcewebs in the dt.
                                                                currentList = row["LISTNAME"].ToString();
                                                            }

                                                            // The item ID groups consecutive rows: for rows of
                                                            // items 5, 5, 7 in one list, both rows of item 5
                                                            // collect in one holder, and the row for item 7
                                                            // starts a new holder.
                                                            thisItemId = (int)Common.xc2long(row["ItemId"]);
                                                            // Did we process a new item?  Then save these off
                                                            if ((thisItemId != iPrevItemId) && (iPrevItemId != 0))
                                                            {
                                                                // The finished holder joins the batch before the new
                                                                // holder is created.
                                                                ItemIds.Add(itmIds);

                                                                // and reset for next start
                                                                iPrevItemId = thisItemId;
                                                                // The new holder starts empty and gets the current
                                                                // row index below.
                                                                itmIds = new ListItemRowsAndIDs();
                                                            }
                                                            // On the first read, just set this and continue...
                                                            if (iPrevItemId == 0)
                                                                iPrevItemId = thisItemId;

                                                            // The holder takes the current item ID and this
                                                            // row's index in dt, which the batch later uses to
                                                            // read the row again.
                                                            itmIds.ItemId = thisItemId;
                                                            // The stored index refers to the position in dt, so
                                                            // dt must not be reordered before the batch is
                                                            // flushed.
                                                            itmIds.DtRowIds.Add(i);
                                                            // The holder is added to the batch for every row.
                                                            ItemIds.Add(itmIds);
                                                        }
                                                        break;
                                                }

                                                // Item rows wait for their batch; web and list rows
                                                // are applied immediately below.
                                                if (perm != "ITEM")
                                                {
                                                    // Role types are recomputed from this row's five
                                                    // standard flags.
                                                    roleTypesFound = AddRoleTypes(roleTypesFound, row);
                                                    
                                                    IxcPrincipal oPrincipal = null;

                                                    // An empty GROUP means a direct assignment to the
                                                    // user in USER.
                                                    if (string.IsNullOrEmpty(row["GROUP"].ToString()))
                                                    {
                                                        // Create the user to duplicate rights to
                                                        try
                                                        {
                                                            // The level passed to EnsureUserEx is WEB for a web
                                                            // host and LIST for everything else, including a
                                                            // null host.
                                                            SPLevel level = (iHost is IxcCPWeb) ? SPLevel.WEB : SPLevel.LIST;
                                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: user is: " + sUser, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                                            // A null principal marks the user as not found and
                                                            // sets the phase text that the failure message will
                                                            // carry.
                                                            oPrincipal = VersionCompatible.EnsureUserEx(iTrgWeb, sUser, level);

                                                            // A missing user does not stop the loop;
                                                            // SetGroupOrDirectPermsForDTRow writes the failure
                                                            // against the target web instead.
                                                            if (oPrincipal == null)
                                                            {
                                                                bSourceUserFound = false;
                                                                sProcPhase = "User " + sUser + " not found in " + iTrgWeb.Title;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            bSourceUserFound = false;
                                                            sProcPhase = ex.Message;
                                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: error caught on iPrincipal: " + sProcPhase, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ProcessNewGroupLogicForDtRow(isRestore, bSameSiteCollection, htGroupsRestored, ref srcWebGroupDescription
                                                            , ref iGroupToAdd, ref iGroupName, ref sProcPhase, iWeb, iTrgWeb, row, passName, ref sGroupId, ref bSameGroup, ref bSameByCopy, ref bUserinGroup
                                                            , ref bProcessGroup, ref bGroupExists, ref bDirect, ref oPrincipal, parms, dbTask, htGroupsAdded);
                                                        // Group rows always take the group path in
                                                        // SetGroupOrDirectPermsForDTRow, whatever
                                                        // ProcessNewGroupLogicForDtRow set.
                                                        bDirect = false;
                                                    }
                                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: not ITEM", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                                    // The source site collection's root web title is
                                                    // passed as SrcWebName for group name mapping.
                                                    SetGroupOrDirectPermsForDTRow(parms, isRestore, dbTask, trv, ref myReturn, ref sUserPermission, htPermLookup, bListExists
                                                        , bListItemExists, bCustomPermsFound, sCustomPermissionsFound, bSourceUserFound, htGroupsRestored, srcWebGroupDescription
                                                        , roleTypesFound, ref iGroupToAdd, iGroupName, ref bReportTaskError, ref sProcPhase, iTrgWeb, sUser, perm, row, ref sHashName, ref iHost
                                                        , passName, bProcessGroup, ref bGroupExists, bDirect, ref oPrincipal, iWeb.Site.RootWeb.Title);
                                                }
                                            }
                                        }
                                        catch (Exception rowErr)
                                        {
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: throwing exception (1) ihost: " + (iHost != null ? iHost.GetType().ToString() : "null"), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            // One failing row stops the whole call; the exception
                                            // carries the phase text and the original error.
                                            throw new Exception(sProcPhase, rowErr);
                                        }
                                        finally
                                        {
                                            // Runs for every row, including skipped ones, so the
                                            // target is returned to its settings between rows.
                                            Details1.RestoreWAPDigest(iTrgSite, bWarnWebAppDigestSetting);
                                            iTrgWeb.AllowUnsafeUpdates = false;
                                        }
                                    }
                                    // Here we need to check for list Items that were written into dt but list item perms weren't processed 
                                    // because the last item didn't break on list change
                                    if (ItemIds.Count > 0)
                                    {
                                        // The open holder is added before the final flush of the
                                        // last list.
                                        if (itmIds.ItemId > 0)
                                        {
                                            ItemIds.Add(itmIds);
                                        }
                                        try
                                        {
                                            // Re-read the list so the object is current
                                            iList = iTrgWeb.Lists[iList.Title];

                                            // The last list becomes the host and the web is
                                            // prepared the same way as for a row.
                                            iHost = iList;
                                            bWarnWebAppDigestSetting = Details1.DisableWebAppDigest(iTrgSite);
                                            iTrgWeb.AllowUnsafeUpdates = true;

                                            // Applies the final batch, which covers the item rows
                                            // of the last list.
                                            AddPermissionsToListItemDT(ref dt, ItemIds, roleTypesFound, sUser, bSourceUserFound, ref sProcPhase, iWeb
                                                , iTrgWeb, ref sGroupId, ref bSameGroup, ref bSameByCopy, ref bUserinGroup, ref bProcessGroup, ref bGroupExists
                                                , ref bDirect, isRestore, bSameSiteCollection, htGroupsRestored, ref srcWebGroupDescription, ref iGroupToAdd, ref iGroupName
                                                , iList, ref sHashName, ref iHost, parms, dbTask, trv, ref myReturn, ref sUserPermission, htPermLookup
                                                , bListExists, bListItemExists, bCustomPermsFound, sCustomPermissionsFound, ref bReportTaskError, htGroupsAdded);
                                        }
                                        catch (Exception listErr)
                                        {
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: throwing exception (2) ihost: " + (iHost != null ? iHost.GetType().ToString() : "null"), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            // A failure in the final flush is rethrown with the
                                            // phase text like a row failure.
                                            throw new Exception(sProcPhase, listErr);
                                        }
                                        finally
                                        {
                                            Details1.RestoreWAPDigest(iTrgSite, bWarnWebAppDigestSetting);
                                            iTrgWeb.AllowUnsafeUpdates = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure that reaches this catch is wrapped once more with the phase
                        // text.
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "CreatePermissionFromDT: throwing exception (3)  ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        throw new Exception(sProcPhase, ex);
                    }
                }
            }

            // Empties the batch after both webs are closed; nothing else reads it afterwards.
            ItemIds.Clear();


        }

        /// <summary>
        /// Applies batched item rows of one list. Items are fetched by ID in portions of 50, and
        /// each batched row of a fetched item is applied with the ITEM command. Each row is
        /// resolved to a user or a group first. Most ref parameters are per-row scratch state
        /// shared with CreatePermissionFromDT.
        /// </summary>
        private static void AddPermissionsToListItemDT(ref DataTable dt, List<ListItemRowsAndIDs> ItemIds, List<SPRoleType> roleTypesFound
            , string sUserFromDT, bool bSourceUserFound, ref string msg
            , IxcCPWeb iSrcWeb, IxcCPWeb iWeb, ref string sGroupId, ref bool bSameGroup, ref bool bSameByCopy, ref bool bUserinGroup
            , ref bool bProcessGroup, ref bool bGroupExists, ref bool bDirect, bool isRestore, bool bSameSiteCollection, Dictionary<string, int> htGroupsRestored
            , ref string srcWebGroupDescription, ref IxcCPGroup iGroupToAdd, ref string iGroupName, IxcCPList iList, ref string sHashName, ref IxcSecurableObject iHost
            , DupOrRestorePermParameters parms, WebDataManager dbTask, Traverse trv, ref PermissionError clsReturn
            , ref string sUserPermission, Dictionary<string, string> htPermLookup, bool bListExists, bool bListItemExists
            , bool bCustomPermsFound, string sCustomPermissionsFound, ref bool bReportTaskError
            , Dictionary<string, string> htGroupsAdded)
        {
            // ITEM is the command passed on, so SetGroupOrDirectPermsForDTRow sets item roles only
            // on restore.
            string command = "ITEM";
            string hostname = "";

            // The IDs are taken in batch order, one per holder.
            List<int> iItemIds = new List<int>();
            foreach (ListItemRowsAndIDs itm in ItemIds)
            {
                iItemIds.Add(itm.ItemId);
            }

            
            int iQueryPortion = 0;
            // The number of portions is Count / 50 + 1: 0 or 49 entries give 1 portion, 50 give 2
            // and 120 give 3. It counts holders, not distinct items.
            iQueryPortion = ((ItemIds.Count) / 50) + 1;
            if (iQueryPortion > 0)
            {
                // The first request uses the full ID list; each later request uses the remainder
                // returned through the out argument.
                List<Int32> RemainingItemIdPortion = null;
                for (int i = 0; i < iQueryPortion; i++)
                {
                    //--> Get the next portion of 50
                    //    minus the number we already retrieved
                    var items = ListItemsCommon.GetIListItemsColl(((RemainingItemIdPortion == null) ? iItemIds : RemainingItemIdPortion), iList, "", 50, null, out RemainingItemIdPortion);

                    // Each item returned by the request is matched with its holders by ID.
                    foreach (IxcCPListItem item in items)
                    {
                        foreach (ListItemRowsAndIDs itm in ItemIds.Cast<ListItemRowsAndIDs>().Where(x => x.ItemId == item.Id))
                        {
                            // Each table row index stored for the item is applied in the order it
                            // was collected.
                            foreach (int rowid in itm.DtRowIds)
                            {
                                // Per-row flags are reset because the helpers below change them by
                                // ref.
                                bCustomPermsFound = false;
                                sCustomPermissionsFound = "";
                                bSourceUserFound = true;
                                bProcessGroup = false;
                                sGroupId = "";
                                bSameGroup = true;
                                bSameByCopy = false;
                                bUserinGroup = false;
                                bProcessGroup = false;
                                bGroupExists = true;
                                bDirect = true;
                                iHost = null;
                                hostname = "";
                                sHashName = "";

                                // The row is read again from dt by its stored index.
                                DataRow row = dt.Rows[rowid];

                                if (!string.IsNullOrEmpty(row["OTHER"].ToString()))
                                {
                                    sCustomPermissionsFound = row["OTHER"].ToString();
                                    bCustomPermsFound = true;
                                }

                                // Role types come from this row's flags and refill the shared
                                // list.
                                roleTypesFound = AddRoleTypes(roleTypesFound, row);

                                // The host is the item itself and its name appears in messages.
                                iHost = item;
                                hostname = item.Name;

                                IxcPrincipal oPrincipal = null;

                                // The user name is read from the row as stored, without the claims
                                // conversion CreatePermissionFromDT applies.
                                sUserFromDT = row["USER"].ToString();
                                if (string.IsNullOrEmpty(row["GROUP"].ToString()))
                                {
                                    // Create the user to duplicate rights to
                                    try
                                    {
                                        // The host is always an item here, so the level passed to
                                        // EnsureUserEx is LIST.
                                        SPLevel level = (iHost is IxcCPWeb) ? SPLevel.WEB : SPLevel.LIST;
                                        oPrincipal = VersionCompatible.EnsureUserEx(iWeb, sUserFromDT, level);

                                        if (oPrincipal == null)
                                        {
                                            bSourceUserFound = false;
                                            msg = "user " + sUserFromDT + " not found. ";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        bSourceUserFound = false;
                                        msg = ex.Message;                                    
                                    }
                                }
                                else
                                {
                                    // Group rows resolve or create the target group before
                                    // permissions are set.
                                    ProcessNewGroupLogicForDtRow(isRestore, bSameSiteCollection, htGroupsRestored, ref srcWebGroupDescription
                                        , ref iGroupToAdd, ref iGroupName, ref msg, iSrcWeb, iWeb, row, hostname, ref sGroupId, ref bSameGroup, ref bSameByCopy, ref bUserinGroup
                                        , ref bProcessGroup, ref bGroupExists, ref bDirect, ref oPrincipal, parms, dbTask, htGroupsAdded);

                                    bDirect = false;
                                }

                                // With the ITEM command, the role steps run only on restore with
                                // the list and item present; on duplicate only membership and site
                                // admin steps can act.
                                SetGroupOrDirectPermsForDTRow(parms, isRestore, dbTask, trv, ref clsReturn, ref sUserPermission, htPermLookup, bListExists
                                    , bListItemExists, bCustomPermsFound, sCustomPermissionsFound, bSourceUserFound, htGroupsRestored, srcWebGroupDescription
                                    , roleTypesFound, ref iGroupToAdd, iGroupName, ref bReportTaskError, ref msg, iWeb, sUserFromDT, command, row, ref sHashName, ref iHost
                                    , hostname, bProcessGroup, ref bGroupExists, bDirect, ref oPrincipal, iSrcWeb.Site.RootWeb.Title);
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Applies one row to its host. A missing user writes a failure detail and nothing else.
        /// Otherwise an eligible host has inheritance broken and is emptied. The direct path then
        /// binds standard and custom levels to the user and optionally syncs site admin status. The
        /// group path adds the user to the group, resolves the target group and sets its levels
        /// once per host.
        /// </summary>
        private static void SetGroupOrDirectPermsForDTRow(DupOrRestorePermParameters parms, bool isRestore, WebDataManager dbTask
            , Traverse trv, ref PermissionError clsReturn, ref string sUserPermission, Dictionary<string, string> htPermLookup
            , bool bListExists, bool bListItemExists, bool bCustomPermsFound
            , string sCustomPermissionsFound, bool bSourceUserFound
            , Dictionary<string, int> htGroupsRestored, string srcWebGroupDescription
            , List<SPRoleType> roleTypesFound, ref IxcCPGroup iGroupToAdd, string iGroupName, ref bool bReportTaskError
            , ref string msg, IxcCPWeb iWeb, string sUserFromDT, string what, DataRow row, ref string sHashName
            , ref IxcSecurableObject iHost, string passName, bool bProcessGroup, ref bool bGroupExists, bool bDirect
            , ref IxcPrincipal oPrincipal, string SrcWebName)
        {
            // The USER value from the row replaces the caller's value for all steps below.
            sUserFromDT = row["USER"].ToString();

            if (bSourceUserFound)
            {
                // Eligible hosts: any WEB row, a LIST row whose list exists, or an ITEM row on
                // restore with list and item present.
                if (what == "WEB" ||
                    (what == "LIST" & bListExists) ||
                    (what == "ITEM" & bListExists && bListItemExists && isRestore))
                {
                    // An already unique host keeps its assignments; only an inheriting host is
                    // broken and emptied.
                    if (!iHost.HasUniqueRoleAssignments)
                    {
                        // Inheritance is broken without copying the parent's assignments.
                        iHost.BreakRoleInheritance(false);
                        // When exactly one assignment remains after the break it is removed, so
                        // the host starts with no assignments.
                        if (iHost.RoleAssignments.Count == 1)
                        {
                            if (what == "ITEM" && bListExists && bListItemExists && isRestore)
                            {
                                IxcCPListItem ItemToProcess = iHost as IxcCPListItem;
                                // For items, unsafe updates are switched on around the removal on
                                // the parent web and put back to their earlier value.
                                bool webUpdateState = ItemToProcess.ParentList.ParentWeb.AllowUnsafeUpdates;
                                ItemToProcess.ParentList.ParentWeb.AllowUnsafeUpdates = true;
                                ItemToProcess.RoleAssignments.Remove(0);
                                ItemToProcess.ParentList.ParentWeb.AllowUnsafeUpdates = webUpdateState;
                            }
                            else
                            {
                                iHost.RoleAssignments.Remove(0);
                            }
                        }
                    }
                }

                // Direct rows bind levels to the user; group rows go to the branch further below.
                if (bDirect)
                {
                    // The message starts as host type and name and is replaced by the result text
                    // once a role is handled.
                    msg = " " + what + "=" + passName + " ";

                        // Each standard role type of the row is handled on its own.
                        foreach (SPRoleType roleType in roleTypesFound)
                        {
                            // The display name is used only in messages.
                            sUserPermission = htPermLookup[roleType.ToString()];

                            if (what == "WEB" ||
                                (what == "LIST" & bListExists) ||
                                (what == "ITEM" & bListExists && bListItemExists && isRestore))
                            {

                                // A role already bound to this member by type is not added again;
                                // the check matches the member by name.
                                if (!CheckIfRoleIsSet(iHost, oPrincipal, roleType))
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SetGroupOrDirectPermsForDTRow: Direct, Before AddPermissionsFor...", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    // Only a resolved principal gets the role; a null principal
                                    // records a failure message.
                                    if (oPrincipal != null)
                                    {
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " Before AddPermissionsFor..." + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        clsReturn = AddPermissionsForPrincipalByRoleType(iHost, oPrincipal, roleType, null, false); //needs to be false for groups, not good for user
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " After AddPermissionsFor..., Direct " + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    }
                                    else
                                    {
                                        clsReturn.bPermissionProcessed = false;
                                        clsReturn.sErrorMessage = "The user " + sUserFromDT + " was not found to restore permissions to";
                                    }
                                    msg = Belvovan.CommonCore.xcAdminResources.SetDirectPerm + sUserPermission +
                                          Belvovan.CommonCore.xcAdminResources.For + what + " " + passName + Belvovan.CommonCore.xcAdminResources.To + oPrincipal.Name;

                                    // The task error flag follows the last add result, so one
                                    // failing role marks only its own detail line as an error.
                                    if (!clsReturn.bPermissionProcessed)
                                    {
                                        msg = Belvovan.CommonCore.xcAdminResources.FailedTo + msg + @".  " + clsReturn.sErrorMessage;
                                        bReportTaskError = true;
                                    }
                                    else
                                    {
                                        bReportTaskError = false;
                                    }
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iHost, msg, bReportTaskError);
                                }
                                else
                                {
                                    // An already present role builds a message that is not written
                                    // to the task log.
                                    msg = Belvovan.CommonCore.xcAdminResources.DirectPermFound + sUserPermission +
                                          Belvovan.CommonCore.xcAdminResources.For + what + " " + passName + Belvovan.CommonCore.xcAdminResources.To + oPrincipal.Name;
                                }
                            }
                        }
                        // Custom levels are applied after the standard ones, for the same host
                        // eligibility.
                        if (bCustomPermsFound)
                        {
                            if (what == "WEB" ||
                                (what == "LIST" & bListExists) ||
                                (what == "ITEM" & bListExists && bListItemExists && isRestore))
                            {
                                // Type None with the level name and isCustom true makes the add
                                // look up the definition by name.
                                SPRoleType roleType = SPRoleType.None;
                                // Take apart the permissions string...
                                string[] tcusperms = sCustomPermissionsFound.Split(',');
                                // Names are split on commas without trimming, so "A, B" yields "
                                // B" with a leading space, which does not match a level named "B".
                                for (int j = 0; tcusperms.Length > j; j++)
                                {
                                    // A level missing in the target is not added here;
                                    // CustomPermissionExists also writes its own warning.
                                    if (CustomPermissionExists(iWeb, tcusperms[j], trv, iWeb))
                                    {
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SetGroupOrDirect... Direct, Custom, ", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " Before AddPermissionsFor..." + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        clsReturn = AddPermissionsForPrincipalByRoleType(iHost, oPrincipal, roleType, tcusperms[j], true);
                                        
                                        msg = "Set direct permission for custom role " + tcusperms[j] + Belvovan.CommonCore.xcAdminResources.For 
                                            + what + " " + passName + Belvovan.CommonCore.xcAdminResources.To + oPrincipal.Name;
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " After AddPermissionsFor: Custom..." + msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        // Only successful custom adds write a task detail;
                                        // failures leave no line for that level.
                                        if (clsReturn.bPermissionProcessed)
                                        {
                                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iHost, msg, false);
                                        }
                                    }
                                    else
                                    {
                                        // Names the missing level through roleType, which is None
                                        // at this point, and writes the detail as an error.
                                        msg = Belvovan.CommonCore.xcAdminResources.CustomPermProcessed + roleType.ToString() +
                                                Belvovan.CommonCore.xcAdminResources.For + what + " " + passName + Belvovan.CommonCore.xcAdminResources.To + oPrincipal.Name;
                                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iHost, msg, true);
                                    }
                                }
                            }
                        }
                    // Site admin status is synced only when requested; duplication turns this off.
                    if (parms.bResetSiteAdmins)
                    {
                        // Admin status is read before the user is looked up or added.
                        bool isAdmin = isUserSCAdminSpecific(iWeb, sUserFromDT);
                        IxcCPUser user = null;
                        // A failed lookup is swallowed, and the user is then added through
                        // EnsureUserEx.
                        try
                        {
                            user = VersionCompatible.FindSPUserInSPWeb(iWeb, sUserFromDT);
                        }
                        catch { }
                        // When the user cannot be added a failure detail is written and the admin
                        // steps are skipped.
                        if (user == null)
                        {
                            try
                            {
                                SPLevel level = (iHost is IxcCPWeb) ? SPLevel.WEB : SPLevel.LIST;
                                user = VersionCompatible.EnsureUserEx(iWeb, sUserFromDT, level);
                            }
                            catch (Exception userErr)
                            {
                                msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + sUserFromDT + Belvovan.CommonCore.xcAdminResources.ToSite +
                                      iWeb.Title + @"     " + userErr.ToString();
                                OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, true);
                            }
                        }
                        if (user != null)
                        {
                            // A "+" in SITEADMIN grants admin status when the user does not have
                            // it.
                            if (row["SITEADMIN"].ToString() == "+" && !isAdmin)
                            {
                                user.IsSiteAdmin = true;
                                // Under the client object model the Update call is skipped.
                                if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
                                {
                                    user.Update();
                                }
                                msg = Belvovan.CommonCore.xcAdminResources.RestoredSiteAdminStatus + ((sUserFromDT));
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, false);
                            }
                            // Admin status is removed only when SITEADMIN is not "+", isAdmin is
                            // not "1" and the user is currently an admin.
                            if ((row["SITEADMIN"].ToString() != "+" && row["isAdmin"].ToString() != "1") && isAdmin)
                            {
                                // The last site admin is never demoted.
                                if (!(SPAccess.isLastAdmin(user)))
                                {
                                    user.IsSiteAdmin = false;
                                    if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
                                    {
                                        user.Update();
                                    }
                                    msg = Belvovan.CommonCore.xcAdminResources.RemovedSiteAdminStatus + ((sUserFromDT));
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only rows that ProcessNewGroupLogicForDtRow marked as a SharePoint group
                    // take this path.
                    if (bProcessGroup)
                    {
                        msg = " group=" + iGroupName + " ";
                        // Members are added only when requested and the group exists; the
                        // placeholder for an empty group carries no user to add.
                        if (parms.bRestoreUsrToGrps & bGroupExists && sUserFromDT != "(This group has no members)")
                        {
                            IxcCPUser user = null;
                            try
                            {
                                user = VersionCompatible.FindSPUserInSPWeb(iWeb, sUserFromDT);
                            }
                            catch { }
                            // A user not found is added to the web; this EnsureUserEx call is not
                            // wrapped, so its exception reaches the caller's row handler.
                            if (user == null)
                            {
                                SPLevel level = (iHost is IxcCPWeb) ? SPLevel.WEB : SPLevel.LIST;
                                user = VersionCompatible.EnsureUserEx(iWeb, sUserFromDT, level);
                                if (user != null)
                                {
                                    msg = Belvovan.CommonCore.xcAdminResources.AddedUser + sUserFromDT + Belvovan.CommonCore.xcAdminResources.ToSite + iWeb.Title;
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                }
                                else
                                {
                                    msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + sUserFromDT + Belvovan.CommonCore.xcAdminResources.ToSite +
                                          iWeb.Title + @".  ";
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, true);
                                }
                            }
                            // The user is added only when not already in a group of that name.
                            if (user != null)
                            {
                                if (!(isInGroup(user, iGroupName)))
                                {
                                    try
                                    {
                                        // iGroupToAdd is the group set earlier by
                                        // ProcessNewGroupLogicForDtRow for this row.
                                        iGroupToAdd.AddUser(user);
                                        msg = Belvovan.CommonCore.xcAdminResources.AddedUser + ((user)).Name + Belvovan.CommonCore.xcAdminResources.To + iGroupName;
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, false);
                                    }
                                    catch (Exception userAddErr)
                                    {
                                        msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + ((user)).Name
                                            + Belvovan.CommonCore.xcAdminResources.ToGroup + iGroupName +
                                              @".  Account may not have sufficient rights to perform this action.   " +
                                              userAddErr.ToString();
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch, 233);
                                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, true);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the user could neither be found nor added.
                                msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + sUserFromDT + 
                                    Belvovan.CommonCore.xcAdminResources.ToGroup + iGroupName;
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch, 232);
                                OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, true);
                            }
                        }
                        // The key names the group and the host. For example group "Team" on a web
                        // gives "Team-WEB", on list "Docs" gives "Team-LIST-Docs", and on an item
                        // named "a.docx" gives "Team-ITEM-a.docx".
                        if (what == "WEB")
                        {
                            sHashName = iGroupName + "-" + what;
                        }
                        else
                        {
                            sHashName = iGroupName + "-" + what + "-" + passName;
                        }
                        // On restore the group is resolved only when groups are restored; on
                        // duplicate it always is.
                        if (parms.bRestoreGroups || (!isRestore))
                        {
                            try
                            {
                                if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
                                {
                                    // On duplicate the group name maps to its target equivalent
                                    // when the target already has that equivalent.
                                    if (!isRestore)
                                    {
                                        EquivalentGroupData dgd = EquivalentGroupExists(iGroupName, SrcWebName, iWeb.Site.RootWeb.Title, iWeb);
                                        if (dgd.groupExists)
                                        {
                                            iGroupName = dgd.newGroupName;
                                        }
                                    }
                                    // The server object model looks the group up by indexer, while
                                    // the client object model uses GetGroupByName.
                                    iGroupToAdd = iWeb.SiteGroups[iGroupName];
                                }
                                else
                                {
                                    iGroupToAdd = iWeb.GetGroupByName(iGroupName);
                                }
                                // The resolved group becomes the principal that receives the role
                                // bindings below.
                                oPrincipal = iGroupToAdd;
                            }
                            catch (Exception grpErr)
                            {
                                // On duplicate, failures are not reported for names starting with
                                // the source web name, since those map to equivalent groups.
                                if (!isRestore && !iGroupName.StartsWith(SrcWebName))
                                {
                                    msg = Belvovan.CommonCore.xcAdminResources.FailedToAddGroup + iGroupName + @"     " + grpErr.ToString();
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, true);
                                }
                            }
                        }

                        // Roles are set once per group and host key; later rows for the same pair
                        // add members only.
                        if (!htGroupsRestored.ContainsKey(sHashName) && bGroupExists && oPrincipal != null)
                        {
                            foreach (SPRoleType roleType in roleTypesFound)
                            {
                                sUserPermission = htPermLookup[roleType.ToString()];
                                if (what == "WEB" ||
                                (what == "LIST" & bListExists) ||
                                (what == "ITEM" & bListExists && bListItemExists && isRestore))
                                {
                                    // The type None is skipped; AddRoleTypes adds only the five
                                    // standard types.
                                    if (roleType != SPRoleType.None)
                                    {
                                        if (!CheckIfRoleIsSet(iHost, oPrincipal, roleType))
                                        {
                                            msg = Belvovan.CommonCore.xcAdminResources.SetGroupPermRoleType + sUserPermission +
                                                Belvovan.CommonCore.xcAdminResources.For + what + " " + passName + Belvovan.CommonCore.xcAdminResources.ToGroup + iGroupName;
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SetGroupOrDirectPermsForDTRow: Group..." + msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " Before AddPermissionsFor..." + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            clsReturn = AddPermissionsForPrincipalByRoleType(iHost, oPrincipal, roleType, null, false);
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " After AddPermissionsFor..." + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            // Group failures append the full exception text, while
                                            // direct failures append only the message.
                                            if (!clsReturn.bPermissionProcessed)
                                            {
                                                msg = Belvovan.CommonCore.xcAdminResources.FailedTo + msg + @".  " + clsReturn.sErrorStack;
                                                bReportTaskError = true;
                                            }
                                            else
                                            {
                                                bReportTaskError = false;
                                            }
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iWeb, msg, bReportTaskError);
                                        }
                                        else
                                        {
                                            msg = Belvovan.CommonCore.xcAdminResources.GroupPermFound + sUserPermission +
                                                Belvovan.CommonCore.xcAdminResources.For + what + " " + passName + Belvovan.CommonCore.xcAdminResources.ToGroup + iGroupName;
                                        }
                                    }
                                }
                            }
                            // Custom levels are applied without checking them first; a missing
                            // level returns a not-processed result and writes no detail.
                            if (bCustomPermsFound)
                            {
                                if (what == "WEB" ||
                                (what == "LIST" & bListExists) ||
                                (what == "ITEM" & bListExists && bListItemExists && isRestore))
                                {
                                    SPRoleType roleType = SPRoleType.None;
                                    // Take apart the permissions string...
                                    string[] tcusperms = sCustomPermissionsFound.Split(',');
                                    for (int j = 0; tcusperms.Length > j; j++)
                                    {
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " Before AddPermissionsFor... Custom, " + oPrincipal.Name + " " + roleType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        clsReturn = AddPermissionsForPrincipalByRoleType(iHost, oPrincipal, roleType, tcusperms[j], true);
                                        msg = Belvovan.CommonCore.xcAdminResources.SetGroupPermCustomRole + tcusperms[j] + Belvovan.CommonCore.xcAdminResources.For
                                            + what + " " + passName + Belvovan.CommonCore.xcAdminResources.To + oPrincipal.Name;
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, " After AddPermissionsFor: Custom, Before AddPermissionsFor..." + msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        if (clsReturn.bPermissionProcessed)
                                        {
                                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iHost, msg, false);
                                        }
                                    }
                                }
                            }
                            // Recording the key marks the group's roles on this host as done.
                            htGroupsRestored.Add(sHashName, 1);
                        }
                    }
                }
            }
            else
            {
                // When the user was not found, the failure is written against the target web with
                // the host name appended.
                iHost = iWeb;
                if (!string.IsNullOrEmpty(passName))
                {
                    msg = msg + " (" + Belvovan.CommonCore.xcAdminResources.AssignPerm + passName + ")";
                }
                OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iHost, msg, true);
            }
        }
        /// <summary>
        /// Resolves or creates the target group for a group row. Rows whose GROUPID is empty or "G"
        /// only register their group name. On restore an existing group is used, or one is created
        /// owned by parms.sUser. On duplicate, each group name is handled once per call: it is
        /// mapped to an equivalent, created when missing with a reviewed owner, associated with the
        /// target web, and has its members merged, replaced or left as set in parms.
        /// </summary>
        private static void ProcessNewGroupLogicForDtRow(bool isRestore, bool bSameSiteCollection, Dictionary<string, int> htGroupsRestored, ref string srcWebGroupDescription
            , ref IxcCPGroup iGroupToAdd, ref string groupName, ref string msg, IxcCPWeb iSrcWeb, IxcCPWeb iTrgWeb, DataRow row, string passName
            , ref string sGroupId, ref bool bSameGroup, ref bool bSameByCopy, ref bool bUserinGroup, ref bool bProcessGroup, ref bool bGroupExists
            , ref bool bDirect, ref IxcPrincipal iPrincipal, DupOrRestorePermParameters parms, WebDataManager dbTask, Dictionary<string, string> htGroupsAdded)
        {
            // Both names start as the row's group; groupName may be changed to the equivalent
            // target name while srcGroupName keeps the source name.
            groupName = row["GROUP"].ToString();
            sGroupId = row["GROUPID"].ToString();
            string srcGroupName = groupName;
            // Only rows with a real group ID enter the group logic; the others skip to the
            // registration at the end.
            if (!string.IsNullOrEmpty(sGroupId) && sGroupId != "G")
            {
                // Existence is checked by name in the target's site groups.
                bGroupExists = GroupExists(iTrgWeb.SiteGroups, groupName);
                bDirect = false;
                bProcessGroup = true;
                // Restore works on the original group name and never maps it to an equivalent.
                if (isRestore)
                {
                    if (bGroupExists)
                    {
                        iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                        iPrincipal = iGroupToAdd;
                    }
                    if (parms.bRestoreGroups & !bGroupExists)
                    {
                        // The running user becomes the owner of a restored group.
                        string sOwnerName = parms.sUser;
                        CPUser ownedOwner = null;
                        try
                        {
                            IxcPrincipal newOwner = VersionCompatible.FindSPUserInSPWeb(iTrgWeb, sOwnerName);
                            if (newOwner == null)
                            {
                                // An owner not yet in the web is created as a CPUser, which the
                                // finally block disposes.
                                newOwner = ownedOwner = new CPUser(iTrgWeb.ParentSite.ID, sOwnerName);
                            }
                            CPUser curUser = null;
                            string sGroupDescription = String.Empty;
                            // The restored group gets an empty description and no default user.
                            iTrgWeb.SiteGroups.Add(groupName, newOwner, curUser, sGroupDescription);
                            iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                            iPrincipal = iGroupToAdd;
                            // Existence is read again so a failed Add leaves bGroupExists false.
                            bGroupExists = GroupExists(iTrgWeb.SiteGroups, groupName);
                        }
                        catch (Exception)
                        {
                            msg = "Failed to Add Group " + groupName + " with owner " + sOwnerName;
                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, true);
                        }
                        finally { if (ownedOwner != null) ownedOwner.Dispose(); }
                    }
                }
                else
                {
                    // The end of this method registers both names, so later rows for the same
                    // group skip this block.
                    if (!htGroupsRestored.ContainsKey(groupName))
                    {
                        if (!bGroupExists)
                        {
                            // A root web uses its site's root web title, and any other web uses
                            // its own title, as the replacement name.
                            string recordedWebTitle = iTrgWeb.IsRootWeb ? iTrgWeb.Site.RootWeb.Title : iTrgWeb.Title;
                            // For example "Sales Members" from source root "Sales" and target "HR"
                            // becomes "HR Members".
                            var equivalentGroup = EquivalentGroupExists(groupName, iSrcWeb.Site.RootWeb.Title, recordedWebTitle, iTrgWeb);
                            // The mapped name always replaces groupName unless it is empty, and
                            // existence then follows the mapped name.
                            if (!string.IsNullOrEmpty(equivalentGroup.newGroupName))
                            {
                                groupName = equivalentGroup.newGroupName;
                                bGroupExists = equivalentGroup.groupExists;
                            }
                        }
                        try
                        {
                            // The description comes from the source group under its original name;
                            // a failed lookup leaves it empty.
                            srcWebGroupDescription = iSrcWeb.SiteGroups[srcGroupName].Description;
                        }
                        catch
                        {
                            srcWebGroupDescription = "";
                        }

                        if (!bGroupExists)
                        {
                            // The owner comes from ReviewGroupsForOwner, with the running user as
                            // the fallback when no equivalent owner exists.
                            IxcPrincipal sGroupOwner = ReviewGroupsForOwner(srcGroupName, iSrcWeb, iTrgWeb, ref srcWebGroupDescription);
                            if (sGroupOwner == null)
                            {
                                sGroupOwner = VersionCompatible.FindSPUserInSPWeb(iTrgWeb, parms.sUser);
                            }
                            // The running user is passed as the default user on the first attempt
                            // only.
                            CPUser curUser = new CPUser(iTrgWeb.ParentSite.ID, parms.sUser);
                            string result = "";
                            try
                            {
                                // The first attempt uses the reviewed owner and the running user.
                                iTrgWeb.SiteGroups.Add(groupName, sGroupOwner, curUser, srcWebGroupDescription);
                                iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                                msg = "Added group " + groupName + " with owner " + sGroupOwner.Name;
                                OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, false);
                            }
                            catch (Exception ex)
                            {

                                // The first error is kept so that it can be reported if the retry
                                // fails as well.
                                result = "failed to add group " + groupName + " with equivalent group owner " + ex.Message;
                                sGroupOwner = VersionCompatible.FindSPUserInSPWeb(iTrgWeb, parms.sUser);
                                try
                                {
                                    // The retry uses the running user as owner and no default
                                    // user.
                                    iTrgWeb.SiteGroups.Add(groupName, sGroupOwner, null, srcWebGroupDescription);
                                    iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                                    msg = "Added group " + groupName + " with owner " + sGroupOwner.Name;
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, false);
                                }
                                catch (Exception)
                                {
                                    msg = result;
                                    OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, true);
                                }
                            }
                            // Disposed after both attempts whether they succeeded or not.
                            curUser.Dispose();

                            //---> catch owner login not found scenario
                            try
                            {
                                // The new group is associated with the target web; a failure is
                                // only traced as a warning.
                                iTrgWeb.AddAssociatedGroup(iGroupToAdd);
                                iTrgWeb.Update();
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "ProcessNewGroupLogic - could not add to AssociatedGroups: " + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);

                            }
                            // Existence is read again so the member steps below run only when a
                            // group was created.
                            bGroupExists = GroupExists(iTrgWeb.SiteGroups, groupName);

                            // Both names are registered at the end of the first pass, so a second
                            // row for the same source group does not reach this Add.
                            htGroupsAdded.Add(srcGroupName, groupName);

                        }
                        // The member options apply to both existing and newly created groups.
                        if (bGroupExists)
                        {
                            iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                            iPrincipal = iGroupToAdd;

                            bool claimsTgt = CoreSPCompatible.IsClaimsEnabled(iTrgWeb.Site);
                            bool claimsSrc = CoreSPCompatible.IsClaimsEnabled(iSrcWeb.Site);

                            // Merge adds each source member who is not yet in the target group and
                            // leaves other members in place.
                            if (parms.bMergeMembers)
                            {
                                foreach (IxcCPUser usr in iSrcWeb.SiteGroups[srcGroupName].Users)
                                {
                                    // The login is converted for a claims source and a classic
                                    // target, so the membership check compares the same form.
                                    string login = usr.Login;
                                    if (claimsSrc && !claimsTgt)
                                    {
                                        login = CoreSPCompatible.DeClaimName(iSrcWeb, usr.Login);

                                    }
                                    // The user counts as present when in a group of that name on
                                    // the target web, or when the converted login is already in
                                    // the target group.
                                    if (!isInGroup(usr, groupName, iTrgWeb, iGroupToAdd, login))
                                    {
                                        try
                                        {
                                            // Converted users are added by login, email and name,
                                            // while others are added as the user object.
                                            if (claimsSrc && !claimsTgt)
                                            {
                                                iGroupToAdd.AddUser(login, usr.Email, usr.Name, "");
                                            }
                                            else
                                            {
                                                iGroupToAdd.AddUser(usr);
                                            }
                                            msg = Belvovan.CommonCore.xcAdminResources.AddedUser + ((usr)).Name + Belvovan.CommonCore.xcAdminResources.To + groupName;
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, false);
                                        }
                                        catch (Exception userAddErr)
                                        {
                                            msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + ((usr)).Name 
                                                + Belvovan.CommonCore.xcAdminResources.ToGroup + groupName +
                                                  @".  Account may not have sufficient rights to perform this action.   " +
                                                  userAddErr.Message;
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch, 233);
                                            OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, true);
                                        }
                                    }
                                }
                            }
                            if (parms.bReplaceMembers)
                            {
                                // first remove all users in the target 
                                foreach (IxcCPUser usr in iGroupToAdd.Users)
                                {
                                    // Replace first removes every current member by login and then
                                    // adds all source members.
                                    iGroupToAdd.Users.Remove(usr.Login);
                                }

                                // now add users from source
                                foreach (IxcCPUser usr in iSrcWeb.SiteGroups[srcGroupName].Users)
                                {
                                    // Each add failure is written as an error detail and does not
                                    // stop the remaining members.
                                    try
                                    {
                                        if (claimsSrc && !claimsTgt)
                                        {
                                            var login = CoreSPCompatible.DeClaimName(iSrcWeb, usr.Login);
                                            iGroupToAdd.AddUser(login, usr.Email, usr.Name, "");
                                        }
                                        else
                                        {
                                            iGroupToAdd.AddUser(usr);
                                        }
                                        msg = Belvovan.CommonCore.xcAdminResources.AddedUser + ((usr)).Name + Belvovan.CommonCore.xcAdminResources.To + groupName;
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, false);
                                    }
                                    catch (Exception userAddErr)
                                    {
                                        msg = Belvovan.CommonCore.xcAdminResources.FailedToAddUser + ((usr)).Name +
                                            Belvovan.CommonCore.xcAdminResources.ToGroup + groupName +
                                                  @".  Account may not have sufficient rights to perform this action.   " +
                                                  userAddErr.Message;
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, msg, galsaRio.Logic.Traverse.TraverseTimingSwitch, 233);
                                        OperationBase.TaskWriter.WriteTaskDetail(parms.taskId, dbTask, iTrgWeb, msg, true);
                                    }
                                }
                            }
                            //keep existing members is the same thing as no options set and it is by default
                            if (parms.bLeaveMembers)
                            {
                                // Leaving members re-reads the group and makes it the principal
                                // without changing membership.
                                iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                                iPrincipal = iGroupToAdd;
                            }
                        }
                        // bSameGroup and bSameByCopy are not changed in this method, so with the
                        // caller's defaults this runs whenever the group exists.
                        if (bSameGroup & !bSameByCopy & bGroupExists)
                        {
                            msg = Belvovan.CommonCore.xcAdminResources.SettingGroupName + groupName;
                            iGroupToAdd = iTrgWeb.SiteGroups[groupName];
                            iPrincipal = iGroupToAdd;
                        }
                    }
                }
            }
            // Both the target and the source names are registered with 0, so each group is handled
            // once per call.
            if (!htGroupsRestored.ContainsKey(groupName))
            {
                htGroupsRestored.Add(groupName, 0);
            }
            if (!htGroupsRestored.ContainsKey(srcGroupName))
            {
                htGroupsRestored.Add(srcGroupName, 0);
            }
        }
        /// <summary>
        /// Refills the caller's list from the row's "+" flags in the fixed order Administrator,
        /// Contributor, Reader, WebDesigner, Editor, and returns the same list. A row with READER
        /// and EDITOR set gives [Reader, Editor]; a row with no flags gives an empty list.
        /// </summary>
        private static List<SPRoleType> AddRoleTypes(List<SPRoleType> roleTypesFound, DataRow row)
        {
            roleTypesFound.Clear();
            if (row["ADMINISTRATOR"].ToString() == "+")
            {
                roleTypesFound.Add(SPRoleType.Administrator);
            }
            if (row["CONTRIBUTOR"].ToString() == "+")
            {
                roleTypesFound.Add(SPRoleType.Contributor);
            }
            if (row["READER"].ToString() == "+")
            {
                roleTypesFound.Add(SPRoleType.Reader);
            }
            if (row["WEBDESIGNER"].ToString() == "+")
            {
                roleTypesFound.Add(SPRoleType.WebDesigner);
            }
            if (row["EDITOR"].ToString() == "+")
            {
                roleTypesFound.Add(SPRoleType.Editor);
            }
            return roleTypesFound;
        }
        /// <summary>
        /// Returns true when the host has an assignment for a member with the same name that binds
        /// a definition of the given role type. Types are compared by their names, so asking for
        /// None matches any custom binding of that member.
        /// </summary>
        public static bool CheckIfRoleIsSet(IxcSecurableObject host, IxcPrincipal groupOrUser, SPRoleType roleType)
        {
            bool retVal = false;

            var roleAssignments = host.RoleAssignments;
            foreach (IxcRoleAssignment roleAssignment in roleAssignments)
            {
                // Members are compared by Name, not by ID.
                if (roleAssignment.Member.Name == groupOrUser.Name)
                {
                    foreach (IxcRoleDefinition rd in roleAssignment.RoleDefinitionBindings)
                    {
                        if (rd.Type.ToString() == roleType.ToString())
                        {
                            return true;
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// This function takes the showresults datatable and parses out the LISTS and the GROUPS and puts them into the 
        /// returned object.  We need to do provide some intelligence at runtime needless of what lists or groups exist
        /// in the target site collection.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sWebGuid"></param>
        public static PermDTListsAndGroups GetListAndGroupNamesFromDT(DataTable dt, string sWebGuid)
        {
            // Collects what a permissions table needs before duplication. List names come from
            // LIST rows of any web and group names from any row. For the rows of sWebGuid only, it
            // sets bUniqueSite on a WEB row and gathers custom level names and standard level
            // tokens. Each name is kept once with a case-sensitive check.
            PermDTListsAndGroups pdlg = new PermDTListsAndGroups();
            pdlg.lists.Clear();
            pdlg.groups.Clear();
            pdlg.bUniqueSite = false;
            string sListName = "";
            string sGroupName = "";
            string sCustPerm = "";
            int rowCount = dt.Rows.Count;

            for (int i = 0; i < rowCount; i++)
            {
                DataRow row = dt.Rows[i];

                // Only list-scoped rows add list names; rows for items do not.
                if (row["LEVEL"].ToString() == "LIST")
                {
                    sListName = row["LISTNAME"].ToString();
                    if (!IsStringInList(sListName, pdlg.lists))
                    {
                        pdlg.lists.Add(sListName);
                    }
                }
                if (!String.IsNullOrEmpty(row["GROUP"].ToString()))
                {
                    sGroupName = row["GROUP"].ToString();
                    if (!IsStringInList(sGroupName, pdlg.groups))
                    {
                        pdlg.groups.Add(sGroupName);
                    }
                }
                
                // Levels and uniqueness are taken only from the given web, so subweb rows do not
                // add levels.
                if (row["WEBGUID"].ToString() == sWebGuid)
                {
                    if (row["LEVEL"].ToString() == "WEB")
                    {
                        pdlg.bUniqueSite = true;
                    }
                    // Custom level names are split on commas and kept without trimming.
                    if (!string.IsNullOrEmpty(row["OTHER"].ToString()))
                    {
                        string[] tcusperms = row["OTHER"].ToString().Split(',');
                        for (int j = 0; tcusperms.Length > j; j++)
                        {
                            sCustPerm = tcusperms[j];
                            if (!IsStringInList(sCustPerm, pdlg.customPermissionLevels))
                            {
                                pdlg.customPermissionLevels.Add(sCustPerm);
                            }
                        }
                    }

                    // The tokens are the upper-cased role type names that
                    // PreCheckPermissionsWithCopy compares with each type's upper-cased name.
                    if (row["CONTRIBUTOR"].ToString() == "+")
                    {
                        sCustPerm = "CONTRIBUTOR";
                        if (!IsStringInList(sCustPerm, pdlg.standardPermissionLevels))
                        {
                            pdlg.standardPermissionLevels.Add(sCustPerm);
                        }
                    }
                    if (row["ADMINISTRATOR"].ToString() == "+")
                    {
                        sCustPerm = "ADMINISTRATOR";
                        if (!IsStringInList(sCustPerm, pdlg.standardPermissionLevels))
                        {
                            pdlg.standardPermissionLevels.Add(sCustPerm);
                        }
                    }
                    if (row["READER"].ToString() == "+")
                    {
                        sCustPerm = "READER";
                        if (!IsStringInList(sCustPerm, pdlg.standardPermissionLevels))
                        {
                            pdlg.standardPermissionLevels.Add(sCustPerm);
                        }
                    }
                    if (row["WEBDESIGNER"].ToString() == "+")
                    {
                        sCustPerm = "WEBDESIGNER";
                        if (!IsStringInList(sCustPerm, pdlg.standardPermissionLevels))
                        {
                            pdlg.standardPermissionLevels.Add(sCustPerm);
                        }
                    }
                    if (row["EDITOR"].ToString() == "+")
                    {
                        sCustPerm = "EDITOR";
                        if (!IsStringInList(sCustPerm, pdlg.standardPermissionLevels))
                        {
                            pdlg.standardPermissionLevels.Add(sCustPerm);
                        }
                    }
                }
            }
            return pdlg;
        }
        /// <summary>
        /// Adding permission by applying a role definition to an Principal - all permissions granted / restored work from this routine.
        /// This is an attempt to do a fancier version of setwebpermissions that eliminates the attempt to add a permission twice.
        /// </summary>
        /// <param name="iHost"></param>
        /// <param name="iPrincipal"></param>
        /// <param name="roleType"></param>
        /// <param name="sPermission"></param>
        /// <param name="isCustom"></param>
        /// <returns></returns>
        public static PermissionError AddPermissionsForPrincipalByRoleType(IxcSecurableObject iHost, IxcPrincipal iPrincipal,
                                                                           SPRoleType roleType, string sPermission, bool isCustom)
        {
            // Binds one permission level to a principal on a web, list or item. It finds the
            // host's web and looks the level up by type or by name. The level is added to the web
            // when no definition of that name is there. An existing assignment for the principal
            // is reused, or a new one is created. Errors are returned in PermissionError rather
            // than thrown, and the last error overwrites earlier ones.
            PermissionError retVal = new PermissionError();
            retVal.bPermissionProcessed = true;
            retVal.sErrorMessage = "";
            retVal.sErrorStack = "";

            // Stays null until an assignment is found or created and is traced at the end.
            IxcRoleAssignment oPermissions = null;
            IxcCPWeb webForFunction = null;
            // A list resolves to its parent web, an item to its parent web through GetParentWeb,
            // and anything else is cast as a web.
            IxcCPList iList = iHost as IxcCPList;
            IxcCPListItem iItem = iHost as IxcCPListItem;
            // A null principal returns an error without touching the host.
            if (iPrincipal != null)
            {
                if (iList != null)
                {
                    webForFunction = iList.ParentWeb;
                }
                else if (iItem != null)
                {
                    webForFunction = iItem.GetParentWeb();
                }
                else
                {
                    webForFunction = (IxcCPWeb)iHost;
                }

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddPermissionsForPrincipalByRoleType: webForFunction " + webForFunction.Title, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                // let's enable updates for CAML models to succeed
                webForFunction.AllowUnsafeUpdates = true;

                // The found check compares by name against the web's definitions.
                bool found = false;
                IxcRoleDefinition roleDef = null; 
                // Standard levels are found by role type and custom levels by exact name.
                if (!isCustom)
                {
                    roleDef = CreateStdRoledefFromType(webForFunction, roleType);
                }
                else
                {
                    roleDef = CreateCustomRoledefFromType(webForFunction, sPermission);
                }

                if (roleDef != null)
                {
                    foreach (IxcRoleDefinition rd in webForFunction.RoleDefinitions)
                    {
                        // A definition of the same name already in the web counts as present,
                        // except when roleType is Guest.
                        if (roleDef.Name == rd.Name && roleType != SPRoleType.Guest)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        webForFunction.RoleDefinitions.Add(roleDef);
                        
                        webForFunction.Update();
                        
                    }
                    
                }
                // A missing level returns an error without creating any assignment; unsafe updates
                // stay allowed on the web.
                if (roleDef == null)
                {
                    retVal.bPermissionProcessed = false;
                    retVal.sErrorMessage = "Permission level " + (isCustom ? sPermission : roleType.ToString()) + " was not found";
                    return retVal;
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddPermissionsForPrincipalByRoleType: Role definition (def): " + roleDef.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddPermissionsForPrincipalByRoleType: Principal: " + iPrincipal.PrincipalType.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                // have to create a role assignment to assign a roledefinition to a user
                IxcCPUser testUser = null;
                // Users and groups are searched separately because they are matched by different
                // fields.
                IxcCPGroup testGroup = null;
                
                if (iPrincipal.PrincipalType == SPPrincipalType.User)
                {
                    testUser = iPrincipal as IxcCPUser;
                    foreach (IxcRoleAssignment ra in iHost.RoleAssignments)
                    {
                        // Users are matched by login ignoring case, and the first match is used.
                        if (oPermissions == null && ra.Member is IxcCPUser && ((IxcCPUser)ra.Member).Login.ToLower() == testUser.Login.ToLower())
                        {
                            oPermissions = iHost.RoleAssignments.GetAssignmentByPrincipal(ra.Member);
                            break;
                        }
                    }
                }
                else if (iPrincipal.PrincipalType == SPPrincipalType.SecurityGroup)
                {
                    testGroup = iPrincipal as IxcCPGroup;
                    foreach (IxcRoleAssignment ra in iHost.RoleAssignments)
                    {
                        // Groups are matched by name ignoring case.
                        if (oPermissions == null && ra.Member is IxcCPGroup && ((IxcCPGroup)ra.Member).Name.ToLower() == testGroup.Name.ToLower())
                        {
                            oPermissions = iHost.RoleAssignments.GetAssignmentByPrincipal(ra.Member);
                            break;
                        }
                    }

                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddPermissionsForPrincipalByRoleType: Principal: " + iPrincipal.Name, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                // no existing entries in website iweb.RoleAssignments.
                if (oPermissions == null)
                {
                    // No existing assignment means a new one is created for the principal on the
                    // host with the level.
                    oPermissions = iPrincipal.CreateRoleAssignment(iHost, roleDef); 
                }
                else
                {
                    try
                    {
                        // An existing assignment is updated before the level is added; a failure
                        // is recorded and the steps below still run.
                        oPermissions.Update();
                    }
                    catch (Exception roleUpdateErr)
                    {
                        retVal.bPermissionProcessed = false;
                        retVal.sErrorMessage = roleUpdateErr.Message;
                        retVal.sErrorStack = roleUpdateErr.ToString();
                    }
                }

                // Adding the binding and adding the assignment to the host are tried separately,
                // and each failure overwrites the returned error.
                try
                {
                    oPermissions.RoleDefinitionBindings.Add(roleDef);
                }
                catch (Exception roleErr)
                {
                    retVal.bPermissionProcessed = false;
                    retVal.sErrorMessage = roleErr.Message;
                    retVal.sErrorStack = roleErr.ToString();
                }
                try
                {
                    iHost.RoleAssignments.Add(oPermissions);
                }
                catch (Exception assignErr)
                {
                    retVal.bPermissionProcessed = false;
                    retVal.sErrorMessage = assignErr.Message;
                    retVal.sErrorStack = assignErr.ToString();
                }
            }
            else
            {
                retVal.bPermissionProcessed = false;
                retVal.sErrorMessage = @"No user found to restore permissions to";
                retVal.sErrorStack = @"";
            }
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddPermissionsForPrincipalByRoleType: end, newrole: " + (oPermissions != null ? oPermissions.ToString() : "null"), galsaRio.Logic.Traverse.TraverseTimingSwitch);

            return retVal;
        }

        /// <summary>
        /// Returns the web's definition of the given role type, or null when the lookup throws.
        /// </summary>
        public static IxcRoleDefinition CreateStdRoledefFromType(IxcCPWeb iHost, SPRoleType roleType)
        {
            try
            {
                return iHost.RoleDefinitions.Find(i => i.Type == roleType);
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the definition whose name matches exactly and with case; this lookup does not
        /// ignore case as CustomPermissionExists does.
        /// </summary>
        public static IxcRoleDefinition CreateCustomRoledefFromType(IxcCPWeb iHost, string customPermission)
        {
            try
            {
                return iHost.RoleDefinitions.Find(i => i.Name == customPermission);
            }
            catch { return null; }
        }

        /// <summary>
        /// This breaks inheritance on the site level as necessary and propagates or not depending upon options.
        /// Handles the bReplaceSubSite flag setting but doesn't handle the removal of permissions on such sites 
        /// because they havent' been retrieved yet at this point.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="bInheritAll"></param>
        /// <param name="bInheritNextLevel"></param>
        /// <returns></returns>
        public static bool ProcessChildInheritanceSettings(ISecurableObject host, bool bInheritAll, bool bInheritNextLevel)
        {
            bool retVal = true;

            return retVal;
        }

        /// <summary>
        /// Splits the semicolon separated users and expands wildcard entries into the matching users
        /// </summary>
        /// <param name="users"></param>
        public static List<string> ParseUsers(ref string users, Traverse trv, SPFarm farm)
        {
            // Splits a semicolon list of users and expands entries that contain a wildcard. The
            // ref argument is rewritten with the expansion in place, while the returned list holds
            // only the users matched by wildcards. For example "dom\a*;user2" with matches m1 and
            // m2 returns [m1, m2] and rewrites users to "m1;m2;user2".
            List<string> retList = new List<string>();
            string[] carray = users.Split(';');
            string retUsers = "";
            foreach (string cstr in carray)
            {
                // IndexOf greater than 0 means a "*" in the first position is not treated as a
                // wildcard and the entry is kept as typed.
                if (cstr.IndexOf('*') > 0)
                {
                    //--> Get SP Users with Wildcard
                    List<string> matchedUsers = GetMatchedUsers(cstr, string.Empty, trv, farm);
                    // The matches are appended both to the returned list and to the rewritten
                    // string.
                    retList.AddRange(matchedUsers);
                    foreach (string str in matchedUsers)
                    {
                        if (retUsers.Trim() != string.Empty)
                        {
                            retUsers += ";";
                        }
                        retUsers += str;
                    }
                }
                else
                {
                    // A separator is added only after non-blank text, so "a;;b" stays "a;;b" while
                    // a leading empty entry is dropped.
                    if (retUsers.Trim() != string.Empty)
                    {
                        retUsers += ";";
                    }
                    retUsers += cstr;
                }
                // Rewritten after each entry; the final value is the complete list.
                users = retUsers;
            }
            return retList;
        }
        public static List<string> GetMatchedUsers(string ipPattern, string excludeUsers, Traverse trv, SPFarm farm)
        {
            // Returns users whose names match the pattern in the database, followed by members of
            // matching AD groups; duplicates are not removed.
            CPSqlDataReader dr;
            var arrUsers = new List<string>();

            // isGroup 0 asks for users only; the reader is closed after the loop.
            dr = GetUserRightsReader(ipPattern, 0, excludeUsers, trv, farm);
            while (dr.Read())
            {
                arrUsers.Add(dr["USER"].ToString());
            }
            dr.Close();

            //	If group search option is set, retrieve AD Group
            var adGroupsReturn = GetMatchedADGroupUsers(ipPattern, excludeUsers, trv, farm);
            // The AD lookup returns null when no group matched, and then nothing is appended.
            if (adGroupsReturn != null)
                arrUsers.AddRange(adGroupsReturn);
            return arrUsers;
        }

        public static CPSqlDataReader GetUserRightsReader(string pattern, short isGroup, string excludeUsers, Traverse trv, SPFarm farm)
        {
            // Runs the matched-users query on the traversal's MAIN connection. The pattern is
            // lower-cased and each "*" becomes the SQL LIKE wildcard "%", so "DOM\Ab*" becomes
            // "dom\ab%". The reader is returned open and the caller must close it.
            var dicWhereArgu = new Dictionary<string, object>();

            // Opens MAIN on the traversal's data manager, which later calls for the same traversal
            // reuse.
            CommonC.OpenAdminConnection("MAIN", trv.DBManager);
            dicWhereArgu.Clear();
            dicWhereArgu.Add("@PATTERN", pattern.ToLower().Replace('*', '%'));
            dicWhereArgu.Add("@ISGROUP", isGroup);
            dicWhereArgu.Add("@EXCLUDEUSERS", excludeUsers);
            dicWhereArgu.Add("@FARMGUID", farm.Id);

            var dr = trv.DBManager.GetDatareader("MAIN", "SQL_Actions", "GET_MATCHED_USERS_AND_GROUPS", dicWhereArgu);

            return dr;
        }
        /// <summary>
        /// This function gets users that are part of AD Groups returned by SQL query
        /// </summary>
        /// <param name="ipPattern">
        /// Pattern
        /// </param>
        /// <param name="excludeUsers"> users to Exclude
        /// </param>
        /// <param name="trv"></param>
        /// <returns>  Matched users list
        /// </returns>
        public static List<string> GetMatchedADGroupUsers(string ipPattern, string excludeUsers, Traverse trv, SPFarm farm)
        {
            // Returns members of AD groups that match the domain part of the pattern, filtered by
            // the user part. The domain is the text before the first backslash with "*" added, so
            // "dom\a*" queries groups like "dom%". A pattern without a backslash queries every
            // group. The result is null when no group row was found.
            CPSqlDataReader dr;
            List<string> retList = null;
            string dom = string.Empty;
            if (ipPattern.IndexOf('\\') >= 0)
            {
                dom = ipPattern.Substring(0, ipPattern.IndexOf('\\'));
            }
            dom = (dom + "*");
            // isGroup 1 asks for groups only.
            dr = GetUserRightsReader(dom, 1, excludeUsers, trv, farm);
            if (dr.HasRows)
            {
                retList = new List<string>();
                // Built once and reused for the members of every group.
                string userPattern = WildcardUserPattern(ipPattern);
                while (dr.Read())
                {
                    bool hasError = false;
                    // Backslashes are removed from each member name before matching, because the
                    // pattern is built without them.
                    var matchedUsers = from user in ActDirGroupUser.GetADGroupUsers(dr["USER"].ToString(), false, ref hasError)
                                       where Regex.IsMatch(user.Replace("\\", ""), userPattern, RegexOptions.IgnoreCase)
                                       select user;
                    retList.AddRange(matchedUsers);
                }
            }
            // The reader is closed on both the found and the empty path.
            dr.Close();
            return retList;
        }

        /// <summary>
        /// The pattern a user name, with its backslashes dropped, is matched against for a mapping
        /// pattern: its backslashes are dropped too, it is anchored at both ends, the asterisk
        /// matches any run of characters and everything else is matched literally.
        /// </summary>
        public static string WildcardUserPattern(string ipPattern)
        {
            // For example "dom\a*" becomes "doma*", Regex.Escape turns it into "doma\*", and the
            // replacement gives "^doma.*$", which matches "dom\alice" after its backslash is
            // removed.
            return "^" + Regex.Escape(ipPattern.Replace("\\", "")).Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// This method will call SPUtility and get the displayname of the user/group
        /// </summary>
        /// <param name="wapguid">
        /// Guid of the current Web Application will be used for the impersonation for SPUtility
        /// </param>
        /// <param name="name">
        /// Name to resolve
        /// </param>
        /// <returns></returns>
        public static string GetDisplayName(Guid wapguid, string Name)
        {
            // Resolves an account name to a display name. With a web application GUID the name is
            // resolved through SharePoint: a display name equal to the input, ignoring case and
            // spaces, gives the account part after the backslash, and any other display name is
            // returned. Without a GUID the account part is returned. Errors and unresolved names
            // return null, as does an input without a backslash.
            string sUser = null;
            try
            {
                if (wapguid != Guid.Empty)
                {
                    SPWebApplication wap = OpenWAP(wapguid);
                    if (wap != null)
                    {
                        // The last argument is false, so resolution does not add the principal to
                        // the web application.
                        SPPrincipalInfo usrProp = SPUtility.ResolveWindowsPrincipal(wap, Name,
                                                                                    SPPrincipalType.User,
                                                                                    false);
                        if (usrProp != null && !string.IsNullOrEmpty(usrProp.DisplayName))
                        {
                            if (usrProp.DisplayName.ToLower().Trim().Equals(Name.ToLower().Trim()))
                            {
                                string name = GetAccountWithoutDomain(usrProp.DisplayName);
                                if (!string.IsNullOrEmpty(name))
                                {
                                    sUser = name;
                                }
                            }
                            else
                            {
                                sUser = usrProp.DisplayName;
                            }
                        }
                    }
                }
                else
                {
                    string name = GetAccountWithoutDomain(Name);
                    if (!string.IsNullOrEmpty(name))
                    {
                        sUser = name;
                    }
                }

            }
            catch (Exception)
            {
                sUser = null;
            }
            return sUser;
        }

        /// <summary>
        /// Looks the GUID up among the local farm's objects and returns it only when it is a web
        /// application; anything else gives null.
        /// </summary>
        private static SPWebApplication OpenWAP(Guid guid)
        {
            SPWebApplication wap = null;
            SPFarm farm = SPFarm.Local;
            if (farm == null)
            {
                return wap;
            }
            SPPersistedObject obj = farm.GetObject(guid);
            if (obj != null && obj is SPWebApplication)
            {
                wap = obj as SPWebApplication;
            }
            return wap;
        }

        /// <summary>
        /// Returns the second backslash-separated part: "a\b" gives "b", "a\b\c" gives "b", and
        /// text without a backslash gives an empty string.
        /// </summary>
        private static string GetAccountWithoutDomain(string accountName)
        {
            string name = string.Empty;
            if (string.IsNullOrEmpty(accountName))
            {
                return name;
            }

            string[] args = accountName.Split('\\');
            if (args != null && args.Count() >= 2)
            {
                name = args.ElementAt(1);
            }
            return name;
        }

        /// <summary>
        /// The client object model normalises the login string, while the server object model
        /// converts the user object.
        /// </summary>
        public static string GetNormalizedNameFromClaim(IxcCPUser spuser)
        {
            if (SPAccessC.isClientOM)
            {
                return CoreCommon.GetNormalizedNameFromClaim(spuser.Login);
            }
            else
            {
                return CoreSPCompatible.DeClaimName(null, spuser);
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive membership test, equal to List.Contains for strings; an empty
        /// list returns false.
        /// </summary>
        public static bool IsStringInList(string item, List<string> AL)
        {
            bool bFound = false;
            foreach (string s in AL)
            {
                if (s == item)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        /// <summary>
        /// Takes a selection list of nodes from the nodetree or from where else and uses them to create a list of web guid pairs that we can use to find out whether or not the
        /// selected nodes exist and should be worked on for different purposes
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        public static List<SiteWebGuids> BuildWebList(string sUser, List<PTTreeNode> selection)
        {
            // Builds the list of webs a selection covers. WEB nodes add themselves and, with
            // AllChildren, all their subwebs depth-first. LIST, LISTITEM, LIB and GROUP nodes add
            // their parent web. Every site collection returned for the selection adds all its
            // webs. Duplicates are not removed, so a web reached two ways appears twice.
            List<SiteWebGuids> wp = new List<SiteWebGuids>();
            string msg = "Excluding a bad web site, site guid: ";
            string webGuidMsg = ", web guid, web guid: ";
            // swg is reused so that the catch blocks can log the GUIDs last assigned.
            SiteWebGuids swg = new SiteWebGuids();
            // Ok, for each node in the selection, determine if it's a WEB node.  
            foreach (PTTreeNode pnode in selection)
            {
                // A WEB node takes its own GUID as the web, while list and group nodes use their
                // WEBGUID.
                if (pnode.type == "WEB")
                {
                    try
                    {
                        swg = new SiteWebGuids();
                        swg.guidWeb = pnode.guid;
                        swg.guidSite = pnode.SITEGUID;
                        swg.wapGuid = pnode.WAPGUID;
                        swg.farmGuid = pnode.FARMGUID;
                        swg.webName = pnode.WEBNAME;
                        swg.webUrl = pnode.url;
                        wp.Add(swg);

                        // If children are wanted, grab them too...
                        if (pnode.AllChildren)
                        {
                            // Subwebs are walked only when the web has children; a failure is
                            // logged with the node's GUIDs and the node itself stays in the list.
                            using (IxcCPSite site = SPAccessC.GetSite(pnode.SITEGUID))
                            {
                                using (IxcCPWeb web = site.GetWeb(pnode.guid))
                                {
                                    if (web.GetWebs().Count > 0)
                                        RecurseThruWebs(wp, swg, site, pnode.WAPGUID, pnode.FARMGUID);
                                }
                            }

                        }
                    }
                    catch
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg + swg.guidSite.ToString() + webGuidMsg + swg.guidWeb.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
                // Nodes below web level add their containing web so that web-level checks cover
                // them.
                if (pnode.type == "LIST" || pnode.type == "LISTITEM" || pnode.type == "LIB" || pnode.type == "GROUP")
                {
                    swg = new SiteWebGuids();
                    swg.guidSite = pnode.SITEGUID;
                    swg.guidWeb = pnode.WEBGUID;
                    swg.wapGuid = pnode.WAPGUID;
                    swg.farmGuid = pnode.FARMGUID;
                    swg.webName = pnode.WEBNAME;
                    swg.webUrl = pnode.url;
                    wp.Add(swg);
                }
            }

            // GetCollectionsFromSelection expands the selection into site collection nodes, each
            // of which contributes every web it holds.
            foreach (PTTreeNode tnode in Belvovan.Core.Logic.Selection.SelectionCommon.GetCollectionsFromSelection(selection
                , sUser, System.Web.HttpContext.Current, true))
            {
                if (tnode.type == "SITE")
                {
                    using (IxcCPSite site = SPAccessC.GetSite(tnode.guid))
                    {
                        foreach (IxcCPWeb cweb in site.GetAllWebs())
                        {
                            try
                            {
                                swg = new SiteWebGuids();

                                swg.guidSite = tnode.guid;
                                swg.guidWeb = cweb.ID;
                                // The server object model reads the web application and farm from
                                // the site; the client object model takes them from the node.
                                if (!SPAccessC.isClientOM)
                                {
                                    swg.wapGuid = site.WebApplication.Id;
                                    swg.farmGuid = site.WebApplication.Farm.Id;
                                }
                                else
                                {
                                    swg.wapGuid = tnode.WAPGUID;
                                    swg.farmGuid = tnode.FARMGUID;
                                }                                

                                swg.webName = cweb.Title;
                                swg.webUrl = cweb.Url;
                                wp.Add(swg);
                            }
                            catch
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg + swg.guidSite.ToString() + webGuidMsg + swg.guidWeb.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                            }
                            // Each web from GetAllWebs is disposed after use, even when adding it
                            // failed.
                            cweb.Dispose();
                        }
                    }
                }
            }
            return wp;
        }
        /// <summary>
        /// Adds every descendant of swgs.guidWeb, each web before its children, with the given web
        /// application and farm GUIDs. A failure on one child skips that child and its subtree and
        /// continues with the next.
        /// </summary>
        private static void RecurseThruWebs(List<SiteWebGuids> webs, SiteWebGuids swgs, IxcCPSite site, Guid wapGuid, Guid farmGuid)
        {
            // This function is recursive, do not wrap in a try block...
            using (IxcCPWeb web = site.OpenWeb(swgs.guidWeb))
            {
                // The parent is opened by GUID and disposed after its children are walked.
                foreach (IxcCPWeb cweb in web.GetWebs())
                {
                    try
                    {
                        swgs = new SiteWebGuids();
                        swgs.guidWeb = cweb.ID;
                        swgs.guidSite = site.ID;
                        swgs.wapGuid = wapGuid;
                        swgs.farmGuid = farmGuid;
                        swgs.webName = cweb.Title;
                        swgs.webUrl = cweb.Url;
                        webs.Add(swgs);
                        // The child's entry is passed down, so the next level reopens it by its
                        // GUID.
                        if (cweb.GetWebs().Count > 0)
                            RecurseThruWebs(webs, swgs, site, wapGuid, farmGuid);
                        cweb.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Simple test to see if a permission by name exists...
        /// </summary>
        /// <param name="spweb"></param>
        /// <param name="sSrcDefName"></param>
        /// <returns></returns>
        public static bool PermissionByNameExists(SPWeb spweb, string sSrcDefName)
        {
            // Case-insensitive name test over the web's definitions, returning at the first match.
            bool retval = false;
            String sDefName = sSrcDefName.ToLower();
            foreach (SPRoleDefinition pdef in spweb.RoleDefinitions)
            {
                if (!retval)
                {
                    retval = (pdef.Name.ToLower() == sDefName);
                    if (retval)
                    {
                        return true;
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns false for an empty name, a name over 255 characters, or a null or empty
        /// collection, and otherwise asks the collection for that name.
        /// </summary>
        public static bool GroupExists(IxcCPGroupCollection iGroups, string name)
        {
            if (String.IsNullOrEmpty(name) ||
                name.Length > 255 ||
                iGroups == null ||
                iGroups.Count<IxcCPGroup>() == 0)
                return false;

            return iGroups.GetCollection(new string[] { name }).Count<IxcCPGroup>() > 0;
            
        }
        public static bool IsUserInSPGroup(string siteguid, string spGroupName, string username)
        {
            bool inGroup = false;

            try
            {
                // The check runs with elevated privileges; a missing group or any other failure
                // returns false.
                xcSecurity.RunWithElevatedPrivileges(
                    delegate()
                    {

                        using (SPSite ssColl = new SPSite(new Guid(siteguid)))
                        {
                            if (ssColl.RootWeb != null)
                            {
                                // Only the root web's groups are searched, by exact name.
                                foreach (SPUser sUser in ssColl.RootWeb.Groups[ spGroupName ].Users )
                                {
                                     if (VersionCompatible.AreUsersEqual(username, sUser.LoginName))

                                        {
                                            inGroup = true;
                                            // The return ends the delegate only; inGroup is
                                            // already set.
                                            return;
                                        }
                                    }
                            }
                        }
                    }
                    );

            }
            catch
            {
                inGroup = false;
            }
            return inGroup;
        }


        /// <summary>
        /// True when the user belongs to a group of that exact name on any web.
        /// </summary>
        public static bool isInGroup(IxcCPUser user, string strname)
        {
            bool myReturn = false;
            foreach (IxcCPGroup grp in user.Groups)
            {
                if (grp.Name == strname)
                {
                    myReturn = true;
                }
            }
            return myReturn;
        }
        /// <summary>
        /// Checks the user's groups by name and web ID, then falls back to comparing the converted
        /// login with the target group's members ignoring case.
        /// </summary>
        public static bool isInGroup(IxcCPUser user, string sGroupName, IxcCPWeb web, IxcCPGroup trgGrp, string sDeclaimedUserName)
        {
            bool myReturn = false;
            foreach (IxcCPGroup grp in user.Groups)
            {
                // The web ID check limits a name match to groups of the target web.
                if (grp.Name == sGroupName && grp.ParentWeb.ID == web.ID)
                {
                    myReturn = true;
                }
            }
            // if still not found - user may not have been added to the list if the user doesn't initially have a profile
            if (!myReturn)
            {
                // Covers users whose Groups list does not yet show the target group.
                foreach (IxcCPUser targetUser in trgGrp.Users)
                {
                    if (sDeclaimedUserName.ToLower() == targetUser.Login.ToLower())
                    {
                        myReturn = true;
                    }
                }
            }
            return myReturn;
        }
        /// <summary>
        /// Compares the AD group name with each group of the user ignoring case; a null group list
        /// returns false.
        /// </summary>
        public static bool isUserInADGroup(string sADGroup, string sUser)
        {
            bool myReturn = false;
            var groups = Common.GetUserGroups(sUser, false);
            if(groups != null)
            {
                foreach(var s in groups)
                {
                    if(s.ToLower() == sADGroup.ToLower())
                    {
                        myReturn = true;
                        break;
                    }
                }
            }
            return myReturn;
        }
        /// <summary>
        /// Exact, case-sensitive title match over the collection; an empty collection returns
        /// false.
        /// </summary>
        public static bool listExists(IxcCPListCollection collection, string title)
        {
            foreach (IxcCPList lst in collection)
            {
                if (lst.Title == title)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Elevated check of whether the user is a site collection admin on the root web; any
        /// failure, or a user not found, returns false.
        /// </summary>
        public static bool isUserSCAdmin(string siteGuid, string sCurrentUser)
        {
            bool isAdmin = false;
            xcSecurity.RunWithElevatedPrivileges
              (delegate()
              {

                  using (IxcCPSite site = SPAccessC.GetSite(new Guid(siteGuid)))
                  {
                      try
                      {
                          IxcCPUser user = null;

                          try
                          {
                              user = VersionCompatible.FindSPUserInSPWeb(site.RootWeb, sCurrentUser);
                          }
                          catch { }
                          if (user != null)
                          {
                              // The last argument is false here, while isUserSCAdminSpecific
                              // passes true.
                              isAdmin = VersionCompatible.IsUserInSiteAdminGroup(user, site.RootWeb, null, false);
                          }
                      }
                      catch { }
                  }
              });
            return isAdmin;
        }
        /// <summary>
        /// Looks the user up on the given web, adds it through EnsureUserEx when missing, then
        /// checks admin status. Any failure returns false.
        /// </summary>
        private static bool isUserSCAdminSpecific(IxcCPWeb iWeb, string sCurrentUser)
        {
            bool isAdmin = false;
            try
            {
                IxcCPUser user = null;

                try
                {
                    user = VersionCompatible.FindSPUserInSPWeb(iWeb, sCurrentUser);
                }
                catch { }
                if (user == null)
                {
                    try
                    {
                        SPLevel level = SPLevel.WEB;
                        user = VersionCompatible.EnsureUserEx(iWeb, sCurrentUser, level);
                    }
                    catch { }
                }
                isAdmin = VersionCompatible.IsUserInSiteAdminGroup(user, iWeb, null, true);
            }
            catch { }
            return isAdmin;
        }
        /// <summary>
        /// Returns the distinct values of a column in sorted order; a DBNull in the column throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static List<string> GetDistinctValuesFromTable(DataTable dt, string fieldName)
        {
            List<string> users = new List<string>();
            // Distinct uses ordinal string equality, while OrderBy uses the default culture
            // comparer.
            var list = (from DataRow dr in dt.Rows.Cast<DataRow>()
                                        select (string)dr[fieldName]
                        ).Distinct().OrderBy(name => name);
            if (list != null && list.Count() > 0)
            {
                users = list.ToList();
            }
            return users;
        }

        /// <summary>
        /// Expands AD groups named in a rights table into one row per group and member in
        /// dtADTable. Built-in names are skipped and each group is kept once, ignoring case. A
        /// group without members gets one row with an empty USER. Rows stop at the report limit,
        /// counting only rows added here, and the table is marked when it holds at least that many
        /// rows.
        /// </summary>
        public static void GetAdTableMembers(DataTable dtADGroups, ref DataTable dtADTable)
        {
            List<string> sListGroups = new List<string>();

            foreach (DataRow dr in dtADGroups.Rows)
            {
                var groupname = string.Empty;
                // Rows whose GROUP is a built-in account name are skipped before any group name is
                // read.
                if (!dr["GROUP"].ToString().ToLower().StartsWith("nt authority")
                    && !dr["GROUP"].ToString().ToLower().StartsWith("all authenticated")
                    && !dr["GROUP"].ToString().ToLower().StartsWith("builtin"))
                {
                    // A group row with a USERNAME carries the AD group in USER.
                    if (dr["ISGROUP"] != null && dr["ISGROUP"].ToString() == "1" && !string.IsNullOrEmpty(dr["USERNAME"].ToString()))
                    {
                        groupname = dr["USER"].ToString();
                    }
                    else
                    {
                        // Otherwise the processed AD member group is used when present, or GROUP
                        // on an AD group row whose GROUPID is "G".
                        if (dr.Table.Columns.Contains("ADMEMBER") && dr["ADMEMBER"] != null && dr["ADMEMBER"].ToString() == "1" && !string.IsNullOrEmpty(dr["GROUPPROCESSED"].ToString()))
                        {
                            groupname = dr["GROUPPROCESSED"].ToString();
                        }
                        else if (dr["ISGROUP"].ToString() == "1" && dr["GROUPID"].ToString() == "G" && !string.IsNullOrEmpty(dr["GROUP"].ToString()))
                        {
                            groupname = dr["GROUP"].ToString();
                        }
                    }
                    // The chosen name is checked against the built-in prefixes again, since it may
                    // come from another column.
                    if (!string.IsNullOrEmpty(groupname) && !groupname.ToLower().StartsWith("nt authority")
                        && !groupname.ToLower().StartsWith("builtin") && !groupname.ToLower().StartsWith("all authenticated"))
                    {
                        // Names are kept once, ignoring case.
                        if (!sListGroups.Exists(nameGroup => nameGroup.ToLower().Equals(groupname.ToLower())))
                        {
                            sListGroups.Add(groupname);
                        }
                    }
                }
            }
            List<string> adUsers = new List<string>();

            var reportLimit = ReportsCommon.ReportLimit();
            var rowcnt = 0;
            foreach (string adGrp in sListGroups)
            {
                bool hasError = false;
                adUsers.Clear();
                adUsers = ActDirGroupUser.GetADGroupUsers(adGrp, false, ref hasError);
                if (adUsers.Count > 0)
                {
                    foreach (string usr in adUsers)
                    {
                        // For example, with a limit of 100 the additions stop after 100 rows even
                        // if groups remain.
                        if (rowcnt < reportLimit)
                        {
                            DataRow adUserRow = dtADTable.NewRow();
                            adUserRow["GROUP"] = adGrp;
                            adUserRow["USER"] = usr;
                            dtADTable.Rows.Add(adUserRow);
                            rowcnt += 1;
                        }
                    }
                }
                else
                {
                    if (rowcnt < reportLimit)
                    {
                        DataRow adUserRow = dtADTable.NewRow();
                        adUserRow["GROUP"] = adGrp;
                        adUserRow["USER"] = "";
                        dtADTable.Rows.Add(adUserRow);
                        rowcnt += 1;
                    }
                }
            }
            // The comparison uses the table's full row count, including rows it held before this
            // call.
            if (dtADTable.Rows.Count >= reportLimit)
            {
                ReportsCommon.SetTooManyRows(dtADTable, "SERVER");
            }
        }

        /// <summary>
        /// Get a compare suited list of users from user rights and the groups they are in and also the count of permissions from SPGroups alone
        /// </summary>
        /// <param name="dtUserRights"></param>
        /// <param name="dtGroupRights"></param>
        /// <returns></returns>
        public static List<UserGroupPermissions> GetUserGroupPerms(DataTable dtUserRights, DataTable dtGroupRights)
        {
            // For each user in dtUserRights, counts the user's permissions and finds the
            // SharePoint groups whose every scope the user also holds. A group counts when all its
            // rows match the user's rows at the same scope. Unmatched user rows of matching groups
            // are counted as non-matching permissions. A user with permissions but no matching
            // group gets a placeholder entry with group ID -1.
            List<UserGroupPermissions> permsList = new List<UserGroupPermissions>();
            // Distinct users and groups are read from the USER and GROUP columns.
            List<string> users = GetDistinctValuesFromTable(dtUserRights, "User");
            List<string> spgroups = GetDistinctValuesFromTable(dtGroupRights, "Group");
            // Group queries run on a copy so the caller's table is not touched.
            DataTable dtSPGroups = dtGroupRights.Copy();
            foreach (string user in users)
            {
                List<string> nonmatchgroups = new List<string>();
                List<GroupPermissions> matchinggroups = new List<GroupPermissions>();
                //Get the rows for this user and then ordering them for a mixed read/grant/contribute match
                List<DataRow> nonmatchedperms = new List<DataRow>();
                // The user's rows are ordered by scope so that the copy and later comparisons are
                // in a stable order.
                var userperms = (from ur in dtUserRights.AsEnumerable()
                                 where ur.Field<string>("USER") == user
                                 orderby
                                 ur.Field<string>("USER"),
                                 ur.Field<string>("FARMGUID"),
                                 ur.Field<string>("SITEGUID"),
                                 ur.Field<string>("WEBGUID"),
                                 ur.Field<string>("LEVEL") descending,
                                 ur.Field<string>("LISTNAME"),
                                 ur.Field<string>("TITLE")
                                 select ur
                    );
                // The user came from this table, so the sequence has at least one row and
                // CopyToDataTable does not throw.
                DataTable dtuser = userperms.CopyToDataTable();
                int usercount = 0;
                int nomatchusercount = 0;
                // A row with READER "+" and OTHER "A,B" adds 3.
                foreach (DataRow dr in userperms)
                {
                    usercount += GetNumberOfPermissions(dr);
                }
                // Users without any permission are compared with no group and get no entry.
                if (usercount > 0)
                {
                    foreach (string group in spgroups)
                    {
                        bool foundGroupMatch = false;
                        // A group whose name equals the user name is not compared.
                        if (user != group)
                        {
                            var groupperms = (from gr in dtSPGroups.AsEnumerable()
                                              where gr.Field<string>("GROUP") == @group
                                              orderby
                                              gr.Field<string>("GROUP"),
                                              gr.Field<string>("FARMGUID"),
                                              gr.Field<string>("SITEGUID"),
                                              gr.Field<string>("WEBGUID"),
                                              gr.Field<string>("LEVEL") descending,
                                              gr.Field<string>("LISTNAME"),
                                              gr.Field<string>("TITLE")
                                              select gr
                            );
                            if (groupperms != null && groupperms.Count() > 0)
                            {
                                DataTable dtgroup = groupperms.CopyToDataTable();
                                IEqualityComparer<DataRow> myGroupComparer = new MyPermissionDataRowComparer();
                                var distinctGroupPerms = (from gr in dtgroup.Rows.Cast<DataRow>()
                                                   orderby
                                                   gr.Field<string>("GROUP"),
                                                   gr.Field<string>("FARMGUID"),
                                                   gr.Field<string>("SITEGUID"),
                                                   gr.Field<string>("WEBGUID"),
                                                   gr.Field<string>("LEVEL") descending,
                                                   gr.Field<string>("LISTNAME"),
                                                   gr.Field<string>("TITLE")
                                                   select gr
                                     ).Distinct(myGroupComparer);
                                if (distinctGroupPerms != null && distinctGroupPerms.Count() > 0)
                                {
                                    dtgroup = distinctGroupPerms.CopyToDataTable();
                                }
                                // A group matches only when every one of its rows matches a user
                                // row at the same scope.
                                GroupPermissions groupMatch = CompareGroupUserPerms(dtuser, dtgroup);
                                // Non-matching user rows are collected only for groups that
                                // matched with some permissions left over.
                                if (groupMatch.matchingperms > 0)
                                {
                                    if (groupMatch.nonmatchingperms > 0)
                                    {
                                        //might have some here that are in the dt and dont match but that will get overridden later
                                        List<DataRow> nonmatches = PermsNotMatching(dtuser, dtgroup);
                                        if (nonmatches.Count > 0)
                                        {
                                            nonmatchedperms.AddRange(nonmatches);
                                        }
                                    }
                                    // Matched groups are kept with their counts for the totals
                                    // below.
                                    foundGroupMatch = true;
                                    matchinggroups.Add(groupMatch);
                                }
                            }
                        }
                        // Groups that did not match are gathered but not returned.
                        if (!foundGroupMatch)
                        {
                            if (!nonmatchgroups.Contains(group))
                            {
                                nonmatchgroups.Add(group);
                            }
                        }
                    }
                }
                // Every standard flag that is set on an unmatched row adds one, and every
                // custom level adds one. A row with only Read and no custom levels adds 1.
                if (nonmatchedperms.Count > 0)
                {
                    //compare each user perm with the matching groups to see if 
                    // a.) there might be some overlap, i.e. user has read, group has contrib and reader
                    // b.) there are custom perms that are not in the group
                    IEqualityComparer<DataRow> myUserComparer = new MyPermissionDataRowComparer();
                    // Duplicate rows collected from several groups are removed before counting.
                    var nonmatchperms = (from r in nonmatchedperms
                                         orderby
                                         r.Field<string>("USER"),
                                         r.Field<string>("FARMGUID"),
                                         r.Field<string>("SITEGUID"),
                                         r.Field<string>("WEBGUID"),
                                         r.Field<string>("LEVEL") descending,
                                         r.Field<string>("LISTNAME"),
                                         r.Field<string>("TITLE")
                                         select r
                        ).Distinct(myUserComparer);
                    if (nonmatchperms != null && nonmatchperms.Count() > 0)
                    {
                        foreach (DataRow dr in nonmatchperms)
                        {
                            if (HasPermission(dr["ADMINISTRATOR"]))
                            {
                                nomatchusercount += 1;
                            }
                            if (HasPermission(dr["CONTRIBUTOR"]))
                            {
                                nomatchusercount += 1;
                            }
                            if (HasPermission(dr["WEBDESIGNER"]))
                            {
                                nomatchusercount += 1;
                            }
                            if (HasPermission(dr["READER"]))
                            {
                                nomatchusercount += 1;
                            }
                            if (HasPermission(dr["EDITOR"]))
                            {
                                nomatchusercount += 1;
                            }
                            List<string> custompermsN = new List<string>();
                            // An empty string in OTHER still splits into one entry and adds 1,
                            // unlike GetNumberOfPermissions, which ignores blank text.
                            if (dr["OTHER"] != System.DBNull.Value)
                            {
                                custompermsN = dr["OTHER"].ToString().Split(',').ToList();
                            }
                            nomatchusercount += custompermsN.Count;
                        }
                    }
                }
                // With no matching group, a placeholder with ID -1 stands in so that the user
                // still appears.
                if (matchinggroups.Count == 0 && usercount > 0)
                {
                    GroupPermissions noGroups = new GroupPermissions(Belvovan.CommonCore.xcAdminResources.NoMatchingGroupsFound, -1, 0, 0);
                    matchinggroups.Add(noGroups);
                }
                if (matchinggroups.Count > 0)
                {
                    // Max and Sum cover the matchingperms of all matched groups, including the
                    // placeholder.
                    int maxmatching = (from x in matchinggroups select x.matchingperms).Max();
                    int sumofmatching = (from x in matchinggroups select x.matchingperms).Sum();
                    int sumofnonmatching = nomatchusercount;
                    // When nothing was counted as non-matching and the user holds more than the
                    // groups cover, the difference becomes the non-matching count. For example
                    // usercount 5 with matching sums 2 and 1 gives max 2, sum 3 and non-matching
                    // 2. When the sum is 0, usercount is reported as 0.
                    if (sumofnonmatching == 0 && usercount > maxmatching && usercount > sumofmatching)
                    {
                        sumofnonmatching = usercount - sumofmatching;
                        if (sumofmatching == 0)
                        {
                            usercount = 0;
                        }
                    }
                    // Each user with at least one group entry, real or placeholder, is added to
                    // the result.
                    UserGroupPermissions uPerms = new UserGroupPermissions(user, usercount, sumofnonmatching, matchinggroups);
                    permsList.Add(uPerms);
                }
            }
            return permsList;
        }
        /// <summary>
        /// True only for the text "+"; DBNull and any other value give false.
        /// </summary>
        private static bool HasPermission(object permission)
        {
            bool retVal = false;
            string sPermVar = "";
            if (permission == System.DBNull.Value)
            {
                sPermVar = "";
            }
            else
            {
                sPermVar = permission.ToString();
            }
            if (sPermVar == "+")
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// This function says that a user matches a group exactly, i.e. given the user, we have to count in their permissions and then see if the SPGroup has them, no less or more that would be worth mentioning
        /// </summary>
        /// <param name="dtUser"></param>
        /// <param name="dtGroup"></param>
        /// <returns>group permissions which describes the match results</returns>
        public static GroupPermissions CompareGroupUserPerms(DataTable dtUser, DataTable dtGroup)
        {
            // Decides whether a user holds everything a group holds. Group rows are joined to user
            // rows on farm, site, web, level, list and title, with null list and title read as
            // empty. Any group row without a user row, or any pair with no matching permission,
            // clears the result. Otherwise the counts of all pairs are summed. An empty group
            // table returns an empty result without clearing.
            GroupPermissions groupperms = new GroupPermissions();
            bool foundMatch = true;
            //compare each group perm with the users perms
            var cmp = from grouptbl in dtGroup.AsEnumerable()
                      join usertbl in dtUser.AsEnumerable()
                         on new
                         {
                             FARM = grouptbl.Field<string>("FARMGUID"),
                             SITE = grouptbl.Field<string>("SITEGUID"),
                             WEB = grouptbl.Field<string>("WEBGUID"),
                             SCOPE = grouptbl.Field<string>("LEVEL"),
                             LIST = grouptbl.Field<string>("LISTNAME") != null ? grouptbl.Field<string>("LISTNAME") : "",
                             TITLE = grouptbl.Field<string>("TITLE") != null ? grouptbl.Field<string>("TITLE") : ""
                         } equals
                         new
                         {
                             FARM = usertbl.Field<string>("FARMGUID"),
                             SITE = usertbl.Field<string>("SITEGUID"),
                             WEB = usertbl.Field<string>("WEBGUID"),
                             SCOPE = usertbl.Field<string>("LEVEL"),
                             LIST = usertbl.Field<string>("LISTNAME") != null ? usertbl.Field<string>("LISTNAME") : "",
                             TITLE = usertbl.Field<string>("TITLE") != null ? usertbl.Field<string>("TITLE") : ""
                         }
                         into perms
                         from permsJoin in perms.DefaultIfEmpty()
                         select new { GroupRow = grouptbl, UserRow = permsJoin };
            // Count runs the join; a group row matching several user rows yields one pair per user
            // row.
            if (cmp != null && cmp.Count() > 0)
            {
                // A null UserRow marks a group row at a scope where the user has nothing.
                var nomatch = from row in cmp where row.UserRow == null select row;
                if (nomatch != null && nomatch.Count() > 0)
                {
                    foundMatch = false;
                }
                else
                {
                    foreach (var t in cmp)
                    {
                        // Each pair must match on at least one permission, or the whole group
                        // fails.
                        GroupPermissions eval = HasMatchingPermissions(t.UserRow, t.GroupRow); 
                        if (eval.matchingperms == 0)
                        {
                            foundMatch = false;
                            break;
                        }
                        else
                        {
                            groupperms.group = eval.group;
                            groupperms.groupId = eval.groupId;
                            groupperms.groupperms += eval.groupperms;
                            groupperms.matchingperms += eval.matchingperms;
                            // Non-matching counts the group's permissions in the pair that the
                            // user does not hold.
                            groupperms.nonmatchingperms += (eval.groupperms - eval.matchingperms);
                        }
                    }
                }
            }
            // Clear resets the result, so callers see zero matching permissions for a failed
            // match.
            if (!foundMatch)
            {
                groupperms.Clear();
            }
            return groupperms;
        }
        /// <summary>
        /// Compares permissions - if group member and user have common permissions, the group gets some bytes as well as the user perm info though both wont be identical
        /// </summary>
        /// <param name="userRow"></param>
        /// <param name="groupRow"></param>
        /// <returns></returns>
        public static GroupPermissions HasMatchingPermissions(DataRow userRow, DataRow groupRow)
        {
            // Compares one user row with one group row. Every standard flag the group holds must
            // be held by the user, and all the group's custom levels must be among the user's. A
            // group without standard flags fails when the user has no custom levels. For example a
            // group with READER and custom A against a user with READER, CONTRIBUTOR and custom
            // A,B gives 2 group permissions, 2 matching and 0 non-matching.
            GroupPermissions groupWUserperms = new GroupPermissions();
            bool foundMatch = true;
            List<string> userperms = new List<string>();
            if ("+" == (userRow["ADMINISTRATOR"] == System.DBNull.Value ? "" : userRow["ADMINISTRATOR"].ToString()))
            {
                userperms.Add("ADMINISTRATOR");
            }
            if ("+" == (userRow["CONTRIBUTOR"] == System.DBNull.Value ? "" : userRow["CONTRIBUTOR"].ToString()))
            {
                userperms.Add("CONTRIBUTOR");
            }
            if ("+" == (userRow["WEBDESIGNER"] == System.DBNull.Value ? "" : userRow["WEBDESIGNER"].ToString()))
            {
                userperms.Add("WEBDESIGNER");
            }
            if ("+" == (userRow["READER"] == System.DBNull.Value ? "" : userRow["READER"].ToString()))
            {
                userperms.Add("READER");
            }
            if ("+" == (userRow["EDITOR"] == System.DBNull.Value ? "" : userRow["EDITOR"].ToString()))
            {
                userperms.Add("EDITOR");
            }
            List<string> usercustomperms = new List<string>();
            // Custom levels are split on commas without trimming, so names must match exactly.
            if (userRow["OTHER"] != System.DBNull.Value)
            {
                usercustomperms = userRow["OTHER"].ToString().Split(',').ToList();
            }
            List<string> groupperms = new List<string>();
            if ("+" == (groupRow["ADMINISTRATOR"] == System.DBNull.Value ? "" : groupRow["ADMINISTRATOR"].ToString()))
            {
                groupperms.Add("ADMINISTRATOR");
            }
            if ("+" == (groupRow["CONTRIBUTOR"] == System.DBNull.Value ? "" : groupRow["CONTRIBUTOR"].ToString()))
            {
                groupperms.Add("CONTRIBUTOR");
            }
            if ("+" == (groupRow["WEBDESIGNER"] == System.DBNull.Value ? "" : groupRow["WEBDESIGNER"].ToString()))
            {
                groupperms.Add("WEBDESIGNER");
            }
            if ("+" == (groupRow["READER"] == System.DBNull.Value ? "" : groupRow["READER"].ToString()))
            {
                groupperms.Add("READER");
            }
            if ("+" == (groupRow["EDITOR"] == System.DBNull.Value ? "" : groupRow["EDITOR"].ToString()))
            {
                groupperms.Add("EDITOR");
            }
            List<string> groupcustomperms = new List<string>();
            if (groupRow["OTHER"] != System.DBNull.Value)
            {
                groupcustomperms = groupRow["OTHER"].ToString().Split(',').ToList();
            }
            // stdgroupfound counts the group's standard flags that the user also holds.
            int stdgrouplimit = groupperms.Count;
            int stdgroupfound = 0;
            foreach (string perm in groupperms)
            {
                if (userperms.Contains(perm))
                {
                    stdgroupfound += 1;
                }
            }
            // One missing standard flag fails the match, as does a group without standard flags
            // facing a user without custom levels.
            if (stdgrouplimit != stdgroupfound || (stdgrouplimit == 0 && stdgroupfound == 0 && usercustomperms.Count == 0))
            {
                foundMatch = false;
            }
            else
            {
                groupWUserperms.group = groupRow["GROUP"].ToString();
                // GROUPID is parsed as an integer; a non-numeric value throws FormatException.
                groupWUserperms.groupId = int.Parse(groupRow["GROUPID"].ToString());
                // The group's permission count is its standard flags plus its custom levels.
                groupWUserperms.groupperms = groupperms.Count + groupcustomperms.Count;
                // One missing custom level makes the custom count 0 and fails the match.
                if (groupcustomperms.Count > 0)
                {
                    int countGroupcustomPerms = GroupCustomPermsInUserCustomPerms(usercustomperms, groupcustomperms);
                    if (countGroupcustomPerms == 0)
                    {
                        foundMatch = false;
                    }
                    else
                    {
                        stdgroupfound += countGroupcustomPerms;
                    }
                }
                // Matching equals the group count on success, so non-matching here is always 0.
                groupWUserperms.matchingperms = stdgroupfound;
                groupWUserperms.nonmatchingperms = groupWUserperms.groupperms - groupWUserperms.matchingperms;
            }
            if (!foundMatch)
            {
                groupWUserperms.Clear();
            }
            return groupWUserperms;
        }
        /// <summary>
        /// Returns the number of group custom levels when all of them are among the user's, and 0
        /// otherwise. For example user [A, B] and group [A] give 1, while user [A, B] and group [A,
        /// C] give 0. An empty group list gives 0.
        /// </summary>
        public static int GroupCustomPermsInUserCustomPerms(List<string> CustomUserPerms, List<string> CustomGroupPerms)
        {
            // The count starts at the group total and drops by one for each level the user lacks.
            int countFound = CustomGroupPerms.Count;
            if (CustomGroupPerms.Count > 0)
            {
                if (CustomUserPerms.Count > 0)
                {
                    foreach (string str in CustomGroupPerms)
                    {
                        if (!CustomUserPerms.Contains(str))
                        {
                            countFound -= 1;
                        }
                    }
                }
                else
                {
                    countFound = 0;
                }
            }
            // Anything short of the full total is reported as 0.
            if (countFound == CustomGroupPerms.Count)
            {
                return countFound;
            }
            return 0;
        }

        /// <summary>
        /// This one is like intersection of sets, take what users have that groups don't have.
        /// </summary>
        /// <param name="dtUser"></param>
        /// <param name="dtGroup"></param>
        /// <returns>the box of rows from the user table that there is no match for in the group table with respect to the 5 criteria columns</returns>
        public static List<DataRow> PermsNotMatching(DataTable dtUser, DataTable dtGroup)
        {
            // Returns the user rows that have no group row at the same farm, site, web, level,
            // list and title, that is, what the user holds beyond the group.
            List<DataRow> rows = new List<DataRow>();
            // The left join keeps user rows with no partner, and the where clause keeps only
            // those.
            var cmp = from usertbl in dtUser.AsEnumerable()
                      join grouptbl in dtGroup.AsEnumerable()
                              on new
                              {
                                  FARM = usertbl.Field<string>("FARMGUID"),
                                  SITE = usertbl.Field<string>("SITEGUID"),
                                  WEB = usertbl.Field<string>("WEBGUID"),
                                  SCOPE = usertbl.Field<string>("LEVEL"),
                                  LIST = usertbl.Field<string>("LISTNAME") != null ? usertbl.Field<string>("LISTNAME") : "",
                                  TITLE = usertbl.Field<string>("TITLE") != null ? usertbl.Field<string>("TITLE") : ""
                              } equals
                              new
                              {
                                  FARM = grouptbl.Field<string>("FARMGUID"),
                                  SITE = grouptbl.Field<string>("SITEGUID"),
                                  WEB = grouptbl.Field<string>("WEBGUID"),
                                  SCOPE = grouptbl.Field<string>("LEVEL"),
                                  LIST = grouptbl.Field<string>("LISTNAME") != null ? grouptbl.Field<string>("LISTNAME") : "",
                                  TITLE = grouptbl.Field<string>("TITLE") != null ? grouptbl.Field<string>("TITLE") : ""
                              }
                              into combinedResult
                              from permsJoin in combinedResult.DefaultIfEmpty()
                              where permsJoin == null  // get the unmatched ones from the user table for each group comparison
                              select new { NoMatch = (permsJoin == null), row = usertbl };
            // Each unmatched user row is added once.
            if (cmp != null && cmp.Count() > 0)
            {
                foreach (var cRow in cmp)
                {
                    rows.Add(cRow.row);
                }
            }

            return rows;
        }
        /// <summary>
        /// Since we'll know exactly which records to attach to in the top grid, we can just use the dt that is already from one of the group value at the top level...
        /// </summary>
        /// <param name="sourcedt"></param>
        /// <param name="UserGroupPerms"></param>
        /// <returns></returns>
        public static DataTable BuildUserToGroupPermsDT(DataTable sourcedt, List<UserGroupPermissions> UserGroupPerms)
        {
            // Copies every row of the source table, adds the direct permission count and the
            // comma-joined names of the user's matching groups, and returns only rows with at
            // least one permission. A user without an entry in UserGroupPerms gets an empty group
            // list.
            DataTable userrightsdt = sourcedt.Clone(); // copy's schema one other values, attaches new tables to it 
            userrightsdt.TableName = "xcUserRights";
            // An empty filter and sort select all rows in their current order.
            DataRow[] orderedrows = sourcedt.Select("", "");
            userrightsdt.Columns.Add(new DataColumn("DirectPerms", typeof(int)));
            userrightsdt.Columns.Add(new DataColumn("MatchingGroups", typeof(string)));
            foreach (DataRow row in orderedrows)
            {
                DataRow newrow = userrightsdt.NewRow();
                newrow.ItemArray = row.ItemArray;
                string sMatchingGroups = "";
                // FindIndex uses the first entry for the row's user.
                int ix = UserGroupPerms.FindIndex(u => u.user == row.Field<string>("USER"));
                if (ix > -1)
                {
                    List<string> matches = UserGroupPerms[ix].GetGroups();
                    
                    if (matches.Count > 0)
                    {
                        sMatchingGroups = string.Join(",", matches.ToArray());
                    }
                }
                // The count uses the same rule as GetNumberOfPermissions: each "+" flag plus each
                // custom level name.
                int countPerms = GetNumberOfPermissions(newrow);
                
                newrow.SetField<int>("DirectPerms", countPerms);
                newrow.SetField<string>("MatchingGroups", sMatchingGroups);
                userrightsdt.Rows.Add(newrow);
            }
            // Only rows with at least one permission reach the returned table, which keeps the
            // added columns.
            orderedrows = userrightsdt.Select("DirectPerms > 0", "");
            DataTable dt = userrightsdt.Clone();
            foreach (DataRow row in orderedrows)
            {
                dt.ImportRow(row);
            }
            return dt;
        }
        /// <summary>
        /// Builds group rights rows. SharePoint group rows are copied with an empty owner. For AD
        /// groups, every AD group found as a member of a SharePoint group is emitted with that
        /// SharePoint group as SPGroupOwner, GroupId 0 and an empty USER. AD group user rows are
        /// then added for AD groups not already emitted.
        /// </summary>
        public static DataTable BuildGroupRightsDt(DataTable sourcedt, DataRow[] SPGroupRows, DataRow[] ADGroupUserRows, bool IncludeSPGroups, bool IncludeADGroups)
        {
            DataTable grouprightsdt = sourcedt.Clone();
            grouprightsdt.Columns.Add(new DataColumn("SPGroupOwner", typeof(string)));
            // SharePoint group rows are included only when requested.
            if (IncludeSPGroups && SPGroupRows != null && SPGroupRows.Count() > 0)
            {
                foreach (DataRow row in SPGroupRows)
                {
                    DataRow newrow = grouprightsdt.NewRow();
                    newrow.ItemArray = row.ItemArray;
                    newrow.SetField<string>("SPGroupOwner", "");
                    grouprightsdt.Rows.Add(newrow);
                }
            }
            if (IncludeADGroups)
            {
                Dictionary<string, List<string>> ht = new Dictionary<string, List<string>>();
                List<string> processed = new List<string>();
                // AD groups are member rows flagged ISGROUP "1", excluding anonymous access.
                DataRow[] rows = SPGroupRows.Where(row => row.Field<string>("USER") != "<Anonymous Access>" && row["ISGROUP"].ToString() == "1").ToArray();
                if (rows != null && rows.Count() > 0)
                {
                    foreach (DataRow row in rows)
                    {
                        string sSPGroup = row.Field<string>("GROUP");
                        string sADGroup = row.Field<string>("USER").ToLower();
                        // Each SharePoint group maps to its distinct lower-cased AD group names.
                        if (!ht.ContainsKey(sSPGroup))
                        {
                            ht.Add(sSPGroup, new List<string>());
                        }
                        List<string> nms = ht[sSPGroup];
                        if (!nms.Contains(sADGroup))
                        {
                            nms.Add(sADGroup);
                        }
                        ht[sSPGroup] = nms;
                    }
                }
                if (ht.Count > 0 && SPGroupRows != null && SPGroupRows.Count() > 0)
                {
                    foreach (string spgroup in ht.Keys)
                    {
                        foreach (string adgroup in ht[spgroup])
                        {
                            // Emitted AD groups are recorded so the member rows below skip them.
                            if (!processed.Contains(adgroup))
                            {
                                processed.Add(adgroup);
                            }
                            // The USER comparison is done on lower-cased text because the names
                            // were stored lower-cased.
                            DataRow[] matched = SPGroupRows.Cast<DataRow>().Where(dr => dr.Field<string>("GROUP") == spgroup
                                                                           && dr.Field<string>("USER").ToLower() == adgroup).ToArray();
                            if (matched != null && matched.Count() > 0)
                            {
                                foreach (DataRow row in matched)
                                {
                                    DataRow newrow = grouprightsdt.NewRow();
                                    newrow.ItemArray = row.ItemArray;
                                    // The SharePoint group becomes the owner column, and the AD
                                    // group moves into Group with the user cleared.
                                    newrow.SetField<string>("SPGroupOwner", spgroup);
                                    newrow.SetField<string>("Group", adgroup);
                                    newrow.SetField<int>("GroupId", 0);
                                    newrow.SetField<string>("USER", "");
                                    grouprightsdt.Rows.Add(newrow);
                                }
                            }
                        }
                    }
                }
                if (ADGroupUserRows != null && ADGroupUserRows.Count() > 0)
                {
                    foreach (DataRow row in ADGroupUserRows)
                    {
                        string adgroup = row.Field<string>("USER").ToLower();
                        // Only AD groups not already emitted under a SharePoint group are added
                        // from the member rows.
                        if (!processed.Contains(adgroup))
                        {
                            DataRow newrow = grouprightsdt.NewRow();
                            newrow.ItemArray = row.ItemArray;
                            newrow.SetField<string>("Group", adgroup);
                            newrow.SetField<int>("GroupId", 0);
                            newrow.SetField<string>("USER", "");
                            newrow.SetField<string>("SPGroupOwner", "");
                            grouprightsdt.Rows.Add(newrow);
                        }
                    }
                }
            }
            grouprightsdt.TableName = "xcGroupRights";
            return grouprightsdt;
        }

        /// <summary>
        /// Builds one row per user, site and matching group for the user-to-group grid. Permissions
        /// are summed per site from the user's rows. Membership is checked directly in SharePoint
        /// or AD groups, or indirectly through an AD group that is a member of the SharePoint
        /// group. Each row carries the remaining user permissions and the matching count capped at
        /// that value.
        /// </summary>
        public static DataTable CreateUserToGroupPermsTable(DataTable sourcedt, List<UserGroupPermissions> UserGroupPerms)
        {
            List<string> columnNames = new List<string>() { "SITE", "USER", "GROUP", "USERPERMSLEFT", "USERPERMSNOMATCH", "GROUPPERMS", "MATCHINGPERMS", "PERMSTAKEN", "ISSELECTED", "ISGROUPMEMBER", "ISGMHIDDEN", "SITEGUID", "GROUPID" };
            // Types pair with the names above by position; ISGMHIDDEN holds an image path string.
            List<string> columnTypes = new List<string>() { "System.String", "System.String", "System.String", "System.Int32", "System.Int32", "System.Int32", "System.Int32", "System.Int32", "System.Boolean", "System.Boolean", "System.String", "System.String", "System.Int32" };
            DataTable dt = new DataTable("xcUserRights");
            for (int i = 0; i < columnNames.Count; i++)
            {
                dt.Columns.Add(new DataColumn(columnNames[i], Type.GetType(columnTypes[i])));
            }
            foreach (UserGroupPermissions userpair in UserGroupPerms)
            {
                // The user's rows are ordered by scope, as in GetUserGroupPerms.
                DataRow[] userrows = (from r in sourcedt.AsEnumerable()
                                      where r.Field<string>("USER") == userpair.user
                                      orderby
                                      r.Field<string>("USER"),
                                      r.Field<string>("FARMGUID"),
                                      r.Field<string>("SITEGUID"),
                                      r.Field<string>("WEBGUID"),
                                      r.Field<string>("LEVEL") descending,
                                      r.Field<string>("LISTNAME"),
                                      r.Field<string>("TITLE")
                                      select r
                    ).ToArray();
                // Keys are the site GUID and title joined by "|", so each site collection is
                // summed separately.
                Dictionary<string, int> sitePerms = new Dictionary<string, int>();
                foreach (DataRow row in userrows)
                {
                    // A site title containing "|" is cut at that character when the key is split
                    // again below.
                    string sKey = row.Field<string>("SITEGUID") + "|" + row.Field<string>("SITE");
                    if (!sitePerms.ContainsKey(sKey))
                    {
                        sitePerms.Add(sKey, 0);
                    }
                    sitePerms[sKey] = sitePerms[sKey] + GetNumberOfPermissions(row);
                }
                // Positive IDs are SharePoint groups and 0 marks AD groups; the -1 placeholder
                // falls in neither list.
                List<GroupPermissions> spGroups = userpair.matchinggroups.Cast<GroupPermissions>().Where(g => g.groupId > 0).ToList();
                List<GroupPermissions> adGroups = userpair.matchinggroups.Cast<GroupPermissions>().Where(g => g.groupId == 0).ToList();
                // AD membership is checked once per user and reused for every site.
                List<string> adMemberships = GetGroupMembership(userpair.user, adGroups, false, "");
                foreach (KeyValuePair<string, int> sitePair in sitePerms)
                {
                    string[] siteParts = sitePair.Key.Split('|');
                    string sSiteGuid = siteParts[0];
                    string sSiteName = siteParts[1];
                    int permsLeft = 0;
                    // permsLeft is the difference between the site sum and the user's non-matching
                    // count: a sum of 5 with 2 non-matching gives 3, and a sum of 1 with 4 gives
                    // 3. A site with no permissions gives 0.
                    if (sitePair.Value > 0)
                    {
                        if (sitePair.Value > userpair.nomatchuserperms)
                        {
                            permsLeft = sitePair.Value - userpair.nomatchuserperms;
                        }
                        else
                        {
                            permsLeft = userpair.nomatchuserperms - sitePair.Value;
                        }
                    }
                    // SharePoint membership is checked against this site's root web groups.
                    List<string> spMemberships = GetGroupMembership(userpair.user, spGroups, true, sSiteGuid);
                    foreach (GroupPermissions grp in userpair.matchinggroups)
                    {
                        bool bIndirect = false;
                        // AD groups are checked against the AD memberships and SharePoint groups
                        // against the site memberships.
                        bool bMember = (grp.groupId == 0) ? adMemberships.Contains(grp.group) : spMemberships.Contains(grp.group);
                        // A SharePoint group the user is not directly in is tested through each of
                        // the user's AD groups, and a hit marks the membership as indirect.
                        if (!bMember && grp.groupId > 0)
                        {
                            foreach (string adGroup in adMemberships)
                            {
                                bMember = IsUserInSPGroup(sSiteGuid, grp.group, adGroup);
                                if (bMember)
                                {
                                    bIndirect = true;
                                    break;
                                }
                            }
                        }
                        // Indirect membership, direct membership and no membership each show a
                        // different image.
                        string sImage = bIndirect ? "Images/IndirectMemberCheck.png" : (bMember ? "Images/Include-check.png" : "Images/include-check-empty.png");
                        DataRow newrow = dt.NewRow();
                        newrow.SetField<string>("SITE", sSiteName);
                        newrow.SetField<string>("USER", userpair.user.Replace("<", "").Replace(">", ""));
                        newrow.SetField<int>("USERPERMSLEFT", permsLeft);
                        newrow.SetField<int>("USERPERMSNOMATCH", userpair.nomatchuserperms);
                        newrow.SetField<string>("GROUP", grp.group);
                        newrow.SetField<int>("GROUPID", grp.groupId);
                        newrow.SetField<int>("GROUPPERMS", grp.groupperms);
                        // The matching count is capped at permsLeft: a group matching 3 with
                        // permsLeft 2 shows 2.
                        newrow.SetField<int>("MATCHINGPERMS", (permsLeft < grp.matchingperms) ? permsLeft : grp.matchingperms);
                        newrow.SetField<int>("PERMSTAKEN", 0);
                        newrow.SetField<bool>("ISSELECTED", false);
                        newrow.SetField<string>("ISGMHIDDEN", sImage);
                        newrow.SetField<bool>("ISGROUPMEMBER", bMember);
                        newrow.SetField<string>("SITEGUID", sSiteGuid);
                        dt.Rows.Add(newrow);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the groups in the list that the user belongs to, each once, checking SharePoint
        /// groups on the given site or AD groups by name.
        /// </summary>
        public static List<string> GetGroupMembership(string sUser, List<GroupPermissions> Groups, bool SharePointGroups, string siteguid)
        {
            List<string> memberOf = new List<string>();
            foreach (GroupPermissions grp in Groups)
            {
                bool bMember = false;
                if (SharePointGroups)
                {
                    bMember = IsUserInSPGroup(siteguid, grp.group, sUser);
                }
                else
                {
                    bMember = isUserInADGroup(grp.group, sUser);
                }
                if (bMember && !memberOf.Contains(grp.group))
                {
                    memberOf.Add(grp.group);
                }
            }
            return memberOf;
        }

        /// <summary>
        /// Counts a row's permissions: each standard flag set to "+" adds one and each
        /// comma-separated custom level adds one. For example ADMINISTRATOR "+" with OTHER "A,B"
        /// gives 3. A blank OTHER adds nothing.
        /// </summary>
        public static int GetNumberOfPermissions(DataRow userRow)
        {
            int perms  = 0;
            if (userRow["ADMINISTRATOR"] != System.DBNull.Value && userRow.Field<string>("ADMINISTRATOR") == "+")
            {
                perms += 1;
            }
            if (userRow["CONTRIBUTOR"] != System.DBNull.Value && userRow.Field<string>("CONTRIBUTOR") == "+")
            {
                perms += 1;
            }
            if (userRow["WEBDESIGNER"] != System.DBNull.Value && userRow.Field<string>("WEBDESIGNER") == "+")
            {
                perms += 1;
            }
            if (userRow["READER"] != System.DBNull.Value &&  userRow.Field<string>("READER") == "+")
            {
                perms += 1;
            }
            if (userRow["EDITOR"] != System.DBNull.Value && userRow.Field<string>("EDITOR") == "+")
            {
                perms += 1;
            }
            // OTHER text of only spaces counts as empty; otherwise every comma part counts,
            // including empty ones.
            if (userRow["OTHER"] != System.DBNull.Value && userRow.Field<string>("OTHER").Trim().Length > 0)
            {
                string[] sarr = userRow.Field<string>("OTHER").Split(',');
                perms += sarr.Length;
            }
            return perms;
        }
        /// <summary>
        /// Returns the first column of GET_FULLCONTROL_USERS for the web joined by ", ", or an
        /// empty string when no row comes back.
        /// </summary>
        public static string GetFullControlUsersForSite(string sWebGuid)
        {
            WebDataManager dbMain = CommonC.OpenAdminConnection("DBCONN");
            string sUsers = "";
            int i = 0;
            try
            {
                Dictionary<string, object> ProcedureArgu = new Dictionary<string, object>();
                ProcedureArgu.Add("@WEBGUID", sWebGuid);
                CPSqlDataReader dr = dbMain.GetDatareader("DBCONN", "SQL", "GET_FULLCONTROL_USERS", ProcedureArgu);

                // The first value starts the string, and later values are prefixed with a comma
                // and a space.
                while (dr.Read())
                {
                    if (i > 0)
                    {
                        sUsers = sUsers + ", " + dr[0];
                    }
                    else
                    {
                        sUsers = dr[0].ToString();
                    }
                    i += 1;
                }
                dr.Close();
            }
            finally
            {
                // CloseAll runs even when the query throws, closing the DBCONN connection.
                dbMain.CloseAll();
            }
            return sUsers;
        }
    }
}
