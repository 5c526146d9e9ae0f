/*
 * Deletes a SharePoint web, or the whole site collection when the web is a root web, and can
 * export it first with the SharePoint deployment API. ProcessWebAction runs for each traversed
 * web. It skips the configuration root site and passes every other web to DeleteSite, which first
 * asks the policy check whether deletion is blocked. When a backup is requested, DeleteSite runs
 * BackupSite and deletes only if that returns true. Child webs are removed depth first through
 * DeleteSubWebs before their parent, and each non-root web goes to the recycle bin when possible.
 * Export errors are collected by export_Error into exportErrors, which BackupSite clears at the
 * start of each run, and every outcome is written as a task detail and appended to the caller's
 * message list.
 */
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using galsaRio.Logic;
using static galsaRio.Logic.SiteActions;
using xcStandardLib;
using cpCommon = galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class deletes a site, optionally exporting it first
    /// </summary>
    public class DeleteSiteOperation : OperationBase
    {
        /// <summary>
        /// Thrown when the policy check vetoes deleting a web. The catch blocks in DeleteSite and
        /// DeleteSubWebs turn it into a warning and an error task detail.
        /// </summary>
        public const string PolicyErrorMessage = "Existing ControlPoint policy prevents you from performing this action. If you want to perform this action please contact your SharePoint administrator.";

        #region member

        /// <summary>
        /// Instance state shared between export_Error, which fills it while SPExport.Run is
        /// executing, and BackupSite, which clears it before the export and reads it afterwards.
        /// </summary>
        List<String> exportErrors = new List<string>();

        #endregion

        #region Constructor

        public DeleteSiteOperation()
        {
            // Flags for the base class that this operation needs unsafe updates allowed.
            ReqAllowUnsafeUpdates = true;
        }

        #endregion

        #region Overrides

        internal override bool WriteCustomAuditRecord(SPAudit audit)
        {
            // A custom audit record is written only when the audit mask includes the Delete flag;
            // for example, a mask with only View set gives false.
            return (audit.AuditFlags & SPAuditMaskType.Delete) != 0;
        }

        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            List<TaskDetailMessages> msglst = new List<TaskDetailMessages>();
            try
            {
                // The configuration root site is never deleted. Any other web is passed to
                // DeleteSite, with the action data cast to SiteDelete.
                if (web.ID.CompareTo(SPAccessC.GetCPConfigurationRootSite().ID) != 0)
                {

                    DeleteSite((SiteDelete)trv.ActionData, web, trv, msglst);
                }
                var pTreeNodeList = trv.ActionData.selection;
                // Only the first selected node's type is checked. For SITE, WAP, FARM or WEB,
                // continueToNext is cleared so the traversal does not move on past this web.
                if (pTreeNodeList[0].type == "SITE" || pTreeNodeList[0].type == "WAP" || pTreeNodeList[0].type == "FARM" || pTreeNodeList[0].type == "WEB")
                {
                    continueToNext = false;
                }
            }
            catch (System.InvalidOperationException)
            {
                // If the work above throws InvalidOperationException, the web is still passed to
                // DeleteSite and the traversal is stopped.
                DeleteSite((SiteDelete)trv.ActionData, web, trv, msglst);
                continueToNext = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delete the specified sub site
        /// </summary>
        /// <param name="stDLT"></param>
        /// <param name="trv"></param>
        /// <param name="spWeb"></param>
        /// <param name="msgs"></param>
        public void DeleteSite(SiteDelete stDLT, SPWeb spWeb, Traverse trv, List<TaskDetailMessages> msgs)
        {
            // deleted gates the success audit below. movedtoRecycleBin chooses between the
            // wordings "moved to recycle bin" and "deleted".
            bool deleted = false, movedtoRecycleBin = false;
            try
            {
                // A true result from the policy check means the deletion is blocked. Throwing here
                // sends control to the catch, so the web is left untouched and the failure is
                // recorded.
                if (PolicyActions.CPPolicyEventReceiverWebDeleting(trv.sCurrentUser, spWeb.Site.ID, spWeb.ID))
                {
                    throw new Exception(PolicyErrorMessage);
                }
                // Title and URL are captured before any deletion, because the audit string is
                // built after the delete call.
                string title = spWeb.Title;
                string weburl = spWeb.Url;

                if (stDLT.DoBackup)
                {
                    // Deletion happens only when BackupSite returns true. A false result throws,
                    // so a web with a failed or unconfirmed export is never deleted.
                    if (BackupSite(stDLT, spWeb, trv, msgs))
                    {
                        // A root web is removed by deleting its whole site collection. Unsafe
                        // updates are turned on only around that call.
                        if (spWeb.IsRootWeb)
                        {
                            spWeb.Site.AllowUnsafeUpdates = true;
                            spWeb.Site.Delete(false);
                            spWeb.Site.AllowUnsafeUpdates = false;
                            deleted = true;
                        }
                        else
                        {
                            // Child webs are deleted first, deepest first, before the parent is
                            // recycled or deleted.
                            if (spWeb.Webs.Count > 0) DeleteSubWebs(spWeb.Webs, trv, stDLT);
                            DeleteOrRecycleSite(spWeb, ref movedtoRecycleBin);
                            deleted = true;
                        }
                    }
                    else
                    {
                        throw new Exception("Backup cab file has some errors! Please check you export log file. Site Title:" + spWeb.Title);
                    }
                }
                else
                {
                    // Same delete path as the backup branch, but without an export.
                    if (spWeb.IsRootWeb)
                    {
                        spWeb.Site.AllowUnsafeUpdates = true;
                        spWeb.Site.Delete(false);
                        spWeb.Site.AllowUnsafeUpdates = false;
                        deleted = true;
                    }
                    else
                    {
                        if (spWeb.Webs.Count > 0) DeleteSubWebs(spWeb.Webs, trv, stDLT);
                        DeleteOrRecycleSite(spWeb, ref movedtoRecycleBin);
                        deleted = true;
                    }
                }
                if (deleted)
                {
                    // Example output: "Title: Sales // URL: <url> moved to recycle bin. // Time:
                    // <short date> <short time>". For a root web the wording is always "deleted",
                    // because movedtoRecycleBin is only set on the non-root path.
                    string auditStr = string.Format("Title: {0} // URL: {1} {2}. // Time: {3} {4}", title, weburl, movedtoRecycleBin ? "moved to recycle bin" : "deleted", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, auditStr, false, trv, SPAuditEventType.Delete);
                    // The message is tagged SITE for a root web and WEB otherwise.
                    msgs.Add(new TaskDetailMessages(auditStr, spWeb.IsRootWeb ? "SITE" : "WEB", false));
                }
            }
            catch (Exception ex)
            {
                // Any failure ends up here, including a policy veto, a failed backup or a delete
                // error. It adds a warning to the action data, then writes a trace, an error task
                // detail and an error message. The exception is not rethrown, so the caller
                // carries on.
                stDLT.addWarning("WARNING");
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 330);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, ex.Message, true);
                msgs.Add(new TaskDetailMessages(ex.Message, spWeb.IsRootWeb ? "SITE" : "WEB", true));
                cpCommon.Common.LogError(ex, "", "DeleteSite");
            }
        }

        /// <summary>
        /// Recursively deletes every web in the collection, grandchildren before their parents.
        /// Each web gets its own policy check and try block, so a failure is recorded as a warning
        /// and the loop moves on to the next web. Each enumerated web is disposed in finally.
        /// </summary>
        private static void DeleteSubWebs(SPWebCollection webs, Traverse trv, SiteDelete stDLT)
        {
            foreach (SPWeb w in webs)
            {
                if (w.Webs.Count > 0)
                {
                    DeleteSubWebs(w.Webs, trv, stDLT);
                }
                try
                {
                    if (PolicyActions.CPPolicyEventReceiverWebDeleting(trv.sCurrentUser, w.Site.ID, w.ID))
                    {
                        throw new Exception(PolicyErrorMessage);
                    }
                    bool movedtoRecycleBin = false;
                    // Each subweb gets the same recycle-or-delete choice as the parent, and its
                    // own audit entry.
                    DeleteOrRecycleSite(w, ref movedtoRecycleBin);
                    string auditStr = string.Format("Title: {0} // URL: {1} {2}. // Time: {3} {4}", w.Title, w.Url, movedtoRecycleBin ? "moved to recycle bin" : "deleted", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, w, auditStr, false, trv, SPAuditEventType.Delete);
                }
                catch (Exception ex)
                {
                    stDLT.addWarning("WARNING");
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, w, ex.Message, true);
                    cpCommon.Common.LogError(ex, "", "DeleteSite");
                }
                finally
                {
                    w.Dispose();
                }
            }
        }

        /// <summary>
        /// Recycles the web when the web application has the recycle bin enabled and SPWeb exposes
        /// a public Recycle method. Otherwise it calls Delete. MovedToRecycleBin reports which path
        /// ran.
        /// </summary>
        private static void DeleteOrRecycleSite(SPWeb web, ref bool MovedToRecycleBin)
        {
            MovedToRecycleBin = false;
            web.AllowUnsafeUpdates = true;
            bool bThroughRecycle = false;
            bool IsEnabledRB = web.Site.WebApplication.RecycleBinEnabled;

            if (IsEnabledRB)
            {
                // The method is found by reflection. If no public Recycle method exists, the null
                // result falls through to a hard delete.
                MethodInfo method = web.GetType().GetMethod("Recycle");
                if (method != null)
                {
                    bThroughRecycle = true;
                    method.Invoke(web, null);
                    MovedToRecycleBin = true;
                }
            }
            // Reached when the recycle bin is disabled or no Recycle method was found.
            if (!IsEnabledRB || !bThroughRecycle)
            {
                web.AllowUnsafeUpdates = true;
                web.Delete();
            }
        }

        /// <summary>
        /// Exports the web, or the whole site collection for a root web, with all descendants and
        /// all versions, then checks that output exists. It returns true only if no Error-level
        /// export events were collected, no exception occurred and the output check passes. Every
        /// failure is written as a task detail and message before false is returned.
        /// </summary>
        public bool BackupSite(SiteDelete stDLT, SPWeb spWeb, Traverse trv, List<TaskDetailMessages> msgs)
        {
            bool bFailed = false;
            // Errors left over from an earlier call on this instance are cleared so they cannot
            // fail this export.
            exportErrors.Clear();

            // create an SPExportSettings object and call its methods 
            // to specify how you want to export the site.
            SPExportSettings settings = new SPExportSettings();
            try
            {
                //Note:: It specifies the full path to the export package. If you are exporting to a .cmp file, 
                //      because you must specify the file name as part of the export path. 
                //      This path must be accessible to the server and can be local, remote, a UNC path, or so on
                string spWebTitle = spWeb.Title;
                // Titles longer than 25 characters are cut to their first 24; for example, a
                // 30-character title keeps 24. Slashes become underscores before illegal file-name
                // characters are filtered.
                if (spWebTitle.Length > 25)
                    spWebTitle = spWebTitle.Remove(24);
                spWebTitle = FilterIllegalCharFromFileName(spWebTitle.Replace("/", "_"));

                // With compression, FileLocation is the target folder and the file name goes into
                // BaseFileName. Without compression, FileLocation is itself a new folder path
                // named after the web.
                if (stDLT.compress)
                {
                    settings.FileLocation = stDLT.path;
                }
                else
                {
                    // The name is the title with spaces as underscores, then the web ID, then the
                    // year and the unpadded month, day and time. For example, month 2, day 3 at
                    // 9:05:07 appends ".2.3(9.5.7)" after the year.
                    settings.FileLocation = stDLT.path + "\\" + spWebTitle.Replace(" ", "_") + "_" + spWeb.ID.ToString() + "_" + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ")";
                    // The log file sits beside the export folder, with ".export.log" appended to
                    // the folder path.
                    settings.LogFilePath = (settings.FileLocation) + ".export.log";
                }

                settings.AutoGenerateDataFileName = false;

                if (stDLT.compress)
                {
                    // The same naming scheme as the uncompressed folder, with ".CAB" appended.
                    // DateTime.Now is read separately for each part, so the parts may straddle a
                    // second boundary.
                    settings.BaseFileName = spWebTitle.Replace(" ", "_") + "_" + spWeb.ID.ToString() + "_" + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day
                    + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB";
                    // TrimEnd strips any trailing separators so exactly one backslash joins the
                    // folder and the log name.
                    settings.LogFilePath = settings.FileLocation.TrimEnd('\\', '/') + "\\" + settings.BaseFileName + ".export.log";
                }

                // A full export of the content, not an incremental one.
                settings.ExportMethod = SPExportMethodType.ExportAll;

                settings.SiteUrl = spWeb.Url;

                //Note:: To include the file version history, you must export the site to a local location 
                //      by setting the SPExportSettings.FileCompression property to false.
                settings.FileCompression = stDLT.compress;

                // Security Optins
                //0 - SPIncludeSecurityType.None
                //2 - SPIncludeSecurityType.Full
                if (stDLT.BackupSecurityLvl == SiteDelete.SecurityLevel.All)
                {
                    settings.IncludeSecurity = SPIncludeSecurity.All;
                }
                else if (stDLT.BackupSecurityLvl == SiteDelete.SecurityLevel.None)
                {
                    settings.IncludeSecurity = SPIncludeSecurity.None;
                }

                settings.IncludeVersions = SPIncludeVersions.All;

                // create an SPExportObject object and set its properties 
                // to specify the object to export.
                SPExportObject exportObject = new SPExportObject();
                // A root web is exported as its site collection object, and any other web as a web
                // object. Both include all descendants.
                if (spWeb.IsRootWeb)
                {
                    exportObject.Id = spWeb.Site.ID;
                    exportObject.IncludeDescendants = SPIncludeDescendants.All;
                    exportObject.Type = SPDeploymentObjectType.Site;
                }
                else
                {
                    exportObject.Id = spWeb.ID;
                    exportObject.IncludeDescendants = SPIncludeDescendants.All;
                    exportObject.Type = SPDeploymentObjectType.Web;
                }

                // add the export object to the Deployment Settings
                settings.ExportObjects.Add(exportObject);

                // create an SPExport object and call the constructor 
                // with the specified settings.
                SPExport export = new SPExport(settings);

                // handle the Error event
                export.Error += new EventHandler<SPDeploymentErrorEventArgs>(export_Error);

                // Run is wrapped so that Dispose is reached even when Run throws.
                try
                {
                    // call the Run method to perform the export
                    export.Run();
                }
                finally
                {
                    // must always call Dispose to make sure resources are freed
                    export.Dispose();
                }
                // Collected Error-level events are joined with ";" and thrown, so the catch below
                // records them and the method returns false.
                if (exportErrors.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string strval in exportErrors)
                    {
                        sb.Append(strval + ";");
                    }
                    throw new Exception(sb.ToString());
                }
            }
            catch (Exception exp)
            {
                // The export failure is recorded as a warning and an error task detail, and
                // bFailed skips the output check.
                stDLT.addWarning("WARNING");
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, exp.Message, true);
                msgs.Add(new TaskDetailMessages(exp.Message, "WEB", true));
                cpCommon.Common.LogError(exp, "", "DeleteSite");
                bFailed = true;
            }
            //Additional Check for successful operation

            if (!bFailed)
            {
                // The output check differs by mode. A compressed export looks for the named file
                // in the folder; an uncompressed export lists the files in the export folder.
                if (stDLT.compress)
                {
                    if (cpCommon.Common.ChekingFileExistance(settings.FileLocation, settings.BaseFileName))
                    {
                        string strPath;

                        // Adds a backslash only if the folder path does not already end in one, so
                        // the reported path has exactly one separator.
                        if (settings.FileLocation.EndsWith(@"\"))
                        {
                            strPath = settings.FileLocation;

                        }
                        else
                        {
                            strPath = settings.FileLocation + @"\";
                        }

                        // The success message says "deleted" before DeleteSite has actually
                        // deleted anything. It is audited under SPAuditEventType.Delete.
                        string msg = "Site Name: " + spWeb.Title + " // URL: " + spWeb.Url + " deleted. // Exported To File:" + strPath + settings.BaseFileName;
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, msg, false, trv, SPAuditEventType.Delete);
                        msgs.Add(new TaskDetailMessages(msg, "WEB", false));
                        return true;
                    }
                    else
                    {
                        // When the file is missing, the failure is written as a non-error detail
                        // and false is returned, which makes DeleteSite throw and skip the
                        // deletion.
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, "Site Name: " + spWeb.Title + " //  URL:" + spWeb.Url + " NOT deleted. // Export operation is failed.", false);
                        msgs.Add(new TaskDetailMessages("Site Name: " + spWeb.Title + "  //  URL:" + spWeb.Url + " NOT deleted. // Export operation is failed.", "WEB", false));
                        return false;
                    }
                }
                else
                {
                    // DirectoryInfo.GetFiles throws if the folder does not exist. That exception
                    // leaves BackupSite and is caught in DeleteSite, so the web is not deleted.
                    DirectoryInfo di = new DirectoryInfo(settings.FileLocation);
                    if ((di.GetFiles()) != null)
                    {
                        string msg = "Site Name: " + spWeb.Title + " //   URL: " + spWeb.Url + " deleted. // Exported To Location:" + settings.FileLocation;
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, msg, false, trv, SPAuditEventType.Delete);
                        msgs.Add(new TaskDetailMessages(msg, "WEB", false));
                        return true;
                    }
                    else
                    {
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, "Site Name: " + spWeb.Title + " //   URL:" + spWeb.Url + " NOT deleted. //  Export operation is failed.", false);
                        msgs.Add(new TaskDetailMessages("Site Name: " + spWeb.Title + "  //  URL:" + spWeb.Url + " NOT deleted. //  Export operation is failed.", "WEB", false));
                        return false;
                    }
                }
            }
            else
                return !bFailed;
        }

        #endregion

        #region Event Handlers

        //Code to track errors on export
        public void export_Error(object sender, SPDeploymentErrorEventArgs e)
        {
            // Only events of type Error are kept, in the form "message-recommendation". Other
            // error types are ignored and do not fail the backup.
            if (e.ErrorType == SPDeploymentErrorType.Error)
                exportErrors.Add(e.ErrorMessage + "-" + e.Recommendation);
        }

        #endregion
    }
}
