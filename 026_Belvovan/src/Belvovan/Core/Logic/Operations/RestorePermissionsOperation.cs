/*
 * Restores web permissions from stored backups. ProcessJob deserializes the job's parameter XML
 * and passes it to RestorePermissionsFromBackup, which works through parms.IDInfo one backup at a
 * time. For each backup it reads the web and site guids, the permission XML and the backup time
 * from the database. Then, under elevated privileges, it opens that site and web, checks that
 * parms.sUser passes isUserSCAdmin, and rebuilds the permissions through
 * PermissionsCommon.CreatePermissionFromDT. One TASKLOG connection serves the whole run for task
 * details and the final task info, while each backup lookup opens and closes its own DBCONN
 * connection.
 */
using System;
using Microsoft.SharePoint;
using System.Collections.Generic;

using System.Data;
using System.Diagnostics;
using Belvovan.SPAccessAdmin;

using galsaRio = Belvovan.CommonCore;


using Belvovan.CPCommon;

using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;

using Belvovan.Datalayer;
using Belvovan.Lib;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public class RestorePermissionsOperation : OperationBase
    {


        /// <summary>
        /// Only the task id is added to the deserialized parameters, so IDInfo, sUser and the
        /// restore flags must already be in the job XML; the string returned by the restore is
        /// dropped.
        /// </summary>
        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {

            DupOrRestorePermParameters dpp = global::galsaRio.Logic.CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(job.sParmXml);
            dpp.taskId = TaskID;

            RestorePermissionsFromBackup(dpp);
        }




        /// <summary>
        /// Returns operationResults, which keeps the empty string it starts with; outcomes for each
        /// web go to the trace and to task details instead.
        /// </summary>
        public static String RestorePermissionsFromBackup(DupOrRestorePermParameters parms)
        {


            String retMsg = "";



            String sWebGuid = "";
            String sSiteGuid = "";
            String xmlBackupForWeb = "";
            DateTime dtBackup = DateTime.MinValue;

            String operationResults = "";
            String detailOutput = "";


            // Summary XML written once as task info after every backup has been tried.
            String taskinfo = "<UserData><TopInfo><operation>Restore Permissions</operation></TopInfo></UserData>";
            // This connection is shared by every backup and web for task output, and the outer
            // finally closes it even when the loop throws.
            WebDataManager dbTask = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("TASKLOG");
            try
            {


            // A null IDInfo throws here, and the outer finally still closes the TASKLOG
            // connection.
            foreach (BackupLocation bl in parms.IDInfo)
            {

                // A fresh connection is opened for each backup and closed in the finally right
                // after the single row is read.
                WebDataManager dbConn = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");

                try
                {
                    Dictionary<String, Object> parameters = new Dictionary<String, Object>();
                    parameters.Add("@BackupId", bl.id);

                    CPSqlDataReader dr = dbConn.GetDatareader("DBCONN", "SQL", "GET_SELECTED_BACKUP", parameters);

                    // If the backup id is not found, the guids and XML keep their values from the
                    // previous backup, or stay empty on the first, in which case the Guid parse
                    // below fails and the backup is skipped.
                    if (dr.Read())
                    {
                        sWebGuid = dr["WEBGUID"].ToString();
                        sSiteGuid = dr["SITEGUID"].ToString();
                        // A NULL PermissionList or BackupDtTime makes these casts throw
                        // InvalidCastException, and with no catch around this block that ends the
                        // whole restore loop.
                        xmlBackupForWeb = (string)dr["PermissionList"];
                        dtBackup = (DateTime)dr["BackupDtTime"];
                    }
                    dr.Close();
                }
                finally
                {
                    dbConn.CloseConnection("DBCONN");
                }

                LoggingUtil.WriteTrace(TraceLevel.Info, "RestorePermissionsOperation: After load of BackUp Data", Traverse.TraverseTimingSwitch);

                // A guid that cannot be parsed skips this backup and moves on to the next one.
                Guid guidSite;
                Guid guidWeb;
                if (!Guid.TryParse(sSiteGuid, out guidSite) || !Guid.TryParse(sWebGuid, out guidWeb))
                {
                    continue;
                }
                Boolean bUserIsAdmin = false;

                // Everything below runs elevated, and each catch inside swallows its exception, so
                // one failing backup does not stop the loop.
                xcSecurity.RunWithElevatedPrivileges(() =>
                {


                    try
                    {

                        // The site is opened in the working zone and disposed, together with its
                        // web, when the using blocks end.
                        using (IxcCPSite theSite = SPAccessC.GetSite(guidSite, SPAccessC.GetWorkingCPZone(false)))
                        {

                            try
                            {
                                ProgressMonitor pm = new ProgressMonitor();
                                // The progress status names the URL of the site being processed.
                                pm.SetStatus(parms.taskId, Belvovan.CommonCore.xcAdminResources.Processing1 + " " + theSite.Url);

                                using (IxcCPWeb theWeb = theSite.GetWeb(guidWeb))
                                {

                                    try
                                    {


                                        // Only a user that isUserSCAdmin reports as admin for this
                                        // web gets the restore; otherwise a detail line records
                                        // the refusal.
                                        bUserIsAdmin = Details.Details1.isUserSCAdmin(theWeb, parms.sUser);
                                        if (bUserIsAdmin)
                                        {

                                            // The detail line records the backup date and the
                                            // three restore flags before any permission is
                                            // written.
                                            detailOutput = "RestorePermissions for " + theWeb.Title + " backed up: " + dtBackup.ToLongDateString() + ", Restore groups: " + parms.bRestoreGroups.ToString() + ", Restore users to groups: " + parms.bRestoreUsrToGrps.ToString() + ", Restore site admin status: " + parms.bResetSiteAdmins.ToString();

                                            TaskWriter.WriteTaskDetail(parms.taskId, dbTask, theWeb, detailOutput);


                                            // The backup XML is rebuilt into a DataTable, and the
                                            // web's list and group names are taken from it for
                                            // sWebGuid.
                                            DataTable dt = PermissionsCommon.ReconstructPermissionsDtFromXml(xmlBackupForWeb);

                                            PermDTListsAndGroups pdlg = new PermDTListsAndGroups();

                                            pdlg = PermissionsCommon.GetListAndGroupNamesFromDT(dt, sWebGuid);


                                            // A Traverse is built for each restored web and
                                            // disposed once its permissions are written.
                                            using (Traverse trv = new Traverse(false, true, parms.taskId))
                                            {
                                                // parms is shared across all backups, so the source
                                                // guids are overwritten here for each web before
                                                // CreatePermissionFromDT reads them.
                                                parms.sSrcSiteGuid = sSiteGuid;
                                                parms.sSrcWebGuid = sWebGuid;

                                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "RestorePermissionsFromBackUp: Calling Restore Operation", Traverse.TraverseTimingSwitch);


                                                xcSecurity.RunWithElevatedPrivileges(() =>
                                                {
                                                    // The backup's own site and web are both source and
                                                    // target, so bSameSC is passed as true. The fifth
                                                    // argument is true where duplication passes false,
                                                    // and the backup time is passed where duplication
                                                    // passes the current time.
                                                    PermissionsCommon.CreatePermissionFromDT(parms, sWebGuid, sSiteGuid, dt, true, dbTask, dtBackup, true, pdlg, trv);
                                                });
                                            }
                                        }
                                        else
                                        {

                                            retMsg = " Restore not performed because user does not have administrator rights for site " + theWeb.Title;
                                            LoggingUtil.WriteTrace(TraceLevel.Verbose, retMsg, Traverse.TraverseTimingSwitch);
                                            TaskWriter.WriteTaskDetail(parms.taskId, dbTask, theWeb, retMsg);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures at web level are logged with the full exception
                                        // text and written as a detail against the web.
                                        retMsg = " Exception creating permissions during restore: \n" + ex.ToString();
                                        LoggingUtil.WriteTrace(TraceLevel.Error, retMsg, Traverse.TraverseTimingSwitch, 430);
                                        TaskWriter.WriteTaskDetail(parms.taskId, dbTask, theWeb, retMsg);

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures opening the web or setting progress keep only
                                // ex.Message and are recorded against the site.
                                retMsg = "Restore for site aborted \n" + ex.Message;
                                LoggingUtil.WriteTrace(TraceLevel.Error, retMsg, Traverse.TraverseTimingSwitch, 431);

                                TaskWriter.WriteTaskDetail(parms.taskId, dbTask, theSite, retMsg);
                            }


                        }


                    }
                    catch (Exception ex)
                    {
                        // When the site itself cannot be opened there is no object to write a task
                        // detail against, so the error is only traced.
                        retMsg = "Restore aborted due to problem with Site Collection. \n " + ex.Message;
                        LoggingUtil.WriteTrace(TraceLevel.Error, retMsg, Traverse.TraverseTimingSwitch, 432);
                    }

                });

            }


            // Task info is written once for the whole run, with the user name and the summary XML.
            TaskWriter.WriteTaskInfo(parms.taskId, taskinfo, parms.sUser, dbTask, "RestorePermissions");

            return operationResults;
            }
            finally
            {
                // Runs even when a backup row fails to load, releasing the shared TASKLOG
                // connection.
                dbTask.CloseConnectionIfExists("TASKLOG");
            }
        }
    }
}
