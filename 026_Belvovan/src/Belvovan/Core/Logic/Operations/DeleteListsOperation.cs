/*
 * Deletes SharePoint lists, optionally exporting each one to disk with the SharePoint deployment
 * API first. ProcessJob deserializes the job parameters and hands them to
 * ActionManager.DeleteListsAction. ProcessListAction receives lists one at a time and picks a
 * per-web export folder, which it caches in currentWebId and currentFolder. It runs ExportList
 * under elevated privileges and queues the list in listsToRemove only when the export succeeds or
 * is switched off. PostProcessAction then removes every queued list through RemoveList, which
 * recycles or deletes it. If a hard delete fails, RemoveList falls back to RemoveListItems.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;
using System.IO;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Client;
using galsaRio.Logic;
using Belvovan.SPObjects;
using System.Data;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class implements Delete Lists Operation
    /// </summary>
    public class DeleteListsOperation : Belvovan.Core.Logic.Operations.OperationBase
    {
        #region ===== Constants and local variables =====

        /// <summary>
        /// Timestamp appended to export names: year_month_day_hour_minute_second, with the hour in
        /// 24-hour form and not zero-padded ("H").
        /// </summary>
        private const string TSFormat = "yyyy_MM_dd_H_mm_ss";
        /// <summary>
        /// Substitute title used in file names and messages when a list has an empty title.
        /// </summary>
        private const string UnknownList = "Unknown List";

        private const string ExportOkFormat = "Site: {0} | List: {1} was exported and compressed to Folder/File: {2}";
        /// <summary>
        /// Removed from ExportOkFormat for uncompressed exports, so the success message then says
        /// only "was exported to Folder/File".
        /// </summary>
        private const string AndCompressed = "and compressed ";

        private const string ExportFailFormat = "Site: {0} | List: {1} was NOT exported.  Reason: {2}";

        private const string DeleteOkFormat = "Site: {0} | List: {1} was {2}.";
        private const string DeleteFailFormat = "Site: {0} | List: {1} was NOT {2}.  Reason: {3}";

        private const string DeleteItemsFailFormat = "Site: {0} | List: {1} could NOT remove list items.  Reason: {2}";

        /// <summary>
        /// Filled by DeploymentError while one SPExport runs; ExportList clears it at the start of
        /// each export, so it only ever holds the current list's errors.
        /// </summary>
        private List<string> exportErrors = new List<string>();
        /// <summary>
        /// Lists are not deleted while the traversal is still walking them; they are collected here
        /// and deleted together in PostProcessAction.
        /// </summary>
        private List<SPList> listsToRemove = new List<SPList>();
        /// <summary>
        /// Id of the web whose export folder is cached in currentFolder; a change of web triggers
        /// recomputing the folder.
        /// </summary>
        private string currentWebId = string.Empty;
        private string currentFolder = string.Empty;
        #endregion

        public DeleteListsOperation()
        {
            ReqAllowUnsafeUpdates = true;
            ProcessLists = true;
        }

        #region ===== OperationBase Class Methods =====

        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager op = new ActionManager();
            // The job carries its parameters as XML; they are turned into DeleteListsData and
            // updated from the job and selection before the action runs.
            DeleteListsData parms = CoreCommon.DeserializeXMLToObject<DeleteListsData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, parms);
            op.DeleteListsAction(taskID, parms, common.guid.ToString(), common.type, true);
            // The warnings gathered on the parameters become the job's status text.
            job.sStatus = parms.sWarnings;
        }

        /// <summary>
        /// Processes Actions against List
        /// </summary>
        /// <param name="list">list to process</param>
        public override void ProcessListAction(SPList list)
        {
            DeleteListsData data = trv.ActionData as DeleteListsData;
            // Consecutive lists from the same web reuse one folder; the folder is rebuilt only for
            // the first list or when the parent web id changes.
            if (string.IsNullOrEmpty(currentWebId) || currentWebId != list.ParentWeb.ID.ToString())
            {
                currentWebId = list.ParentWeb.ID.ToString();
                // Folder is export location + "\\" + web title + "_" + web id, with spaces and
                // slashes in the title turned into underscores before filtering. Example:
                // ExportLocation "C:\\Exp\\" and title "Team Site" give
                // "C:\\Exp\\Team_Site_<webId>".
                currentFolder = string.Format("{0}\\{1}_{2}",
                                              TrimEndFolderPath(data.ExportLocation),
                                              galsaRio.Logic.SiteActions.FilterIllegalCharFromFileName(list.ParentWeb.Title.Replace(" ", "_").Replace("/", "_")),
                                              currentWebId);
            }
            bool proceed = true;
            if (data.IsExportLists)
            {
                // The export runs with elevated privileges; a failed export clears proceed, which
                // keeps the list out of the removal queue so it is never deleted without a copy.
                xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (!ExportList(list, data))
                        {
                            proceed = false;
                        }
                    });
            }
            // When export is switched off, proceed stays true and the list is always queued.
            if (proceed)
            {
                listsToRemove.Add(list);
            }
        }

        /// <summary>
        /// Processes Post Job Action
        /// </summary>
        /// <param name="sOperationCode">operation Code</param>
        /// <param name="sAttributes">attributes</param>
        /// <param name="sAxulliary">axilliary</param>
        /// <param name="guid">current traverse node guid</param>
        /// <param name="type">current traverse node type</param>
        /// <param name="isCached">flag to indecate if job is cached</param>
        /// <param name="dt">data table</param>
        public override void PostProcessAction(string sOperationCode,
                                               string[] sAttributes,
                                               string[] sAxulliary,
                                               string guid,
                                               string type,
                                               bool isCached,
                                               ref DataTable dt)
        {
            DeleteListsData data = trv.ActionData as DeleteListsData;
            // Runs after the traversal; an empty queue does nothing.
            if (listsToRemove != null && listsToRemove.Count > 0)
            {
                foreach (SPList list in listsToRemove)
                {
                    // The success result of RemoveList is not used here; outcomes are reported
                    // through task details and traces inside RemoveList.
                    RemoveList(list.ParentWeb, list.ID, data);
                }
            }
        }

        /// <summary>
        /// Exports a list
        /// </summary>
        /// <param name="list">list to be exported</param>
        /// <param name="data">export list data</param>
        /// <returns>true if export succeeded</returns>
        private bool ExportList(SPList list, DeleteListsData data)
        {
            bool isExportError = false;

            // Errors from a previous list's export must not make this export look failed.
            exportErrors.Clear();

            SPWeb web = list.ParentWeb;
            string sWebTitle = web.Title.Replace(" ", "_");
            string sWebId = web.ID.ToString();
            // Spaces and slashes become underscores and the result is filtered for file-name use,
            // e.g. "Q1/Q2 Docs" becomes "Q1_Q2_Docs" before filtering.
            string sListTitle = string.IsNullOrEmpty(list.Title) ? UnknownList : list.Title.Replace(" ", "_");
            sListTitle = galsaRio.Logic.SiteActions.FilterIllegalCharFromFileName(sListTitle.Replace("/", "_"));
            string sListId = list.ID.ToString();
            string sTimeStamp = DateTime.Now.ToString(TSFormat);

            if (sWebTitle.Length > 25)
            {
                sWebTitle = sWebTitle.Remove(24);
            }
            SPExportSettings settings = new SPExportSettings();

            try
            {
                // Compressed exports go straight into the web folder; the file name is set further
                // down through BaseFileName.
                if (data.IsCompressFile)
                {
                    settings.FileLocation = TrimEndFolderPath(currentFolder);
                }
                else
                {
                    // Uncompressed export gets its own subfolder, e.g.
                    // "<webFolder>\\Tasks_<listId>_<stamp>", with its log beside it as
                    // "<webFolder>\\Tasks_<listId>_<stamp>.log".
                    string sExportFolderName
                        = $"{TrimEndFolderPath(currentFolder)}\\" +
                            $"{sListTitle}_{sListId}_{sTimeStamp}";
                    settings.FileLocation = sExportFolderName;
                    settings.LogFilePath = sExportFolderName + ".log";
                }

                if (data.IsCompressFile)
                {
                    // Compressed export file is "Tasks_<listId>_<stamp>.cmp" in the web folder,
                    // and its log is that full path plus ".log".
                    string sBaseFileName
                        = $"{sListTitle}_{sListId}_{sTimeStamp}.cmp";
                    settings.BaseFileName = sBaseFileName;
                    settings.LogFilePath
                        = TrimEndFolderPath(settings.FileLocation) + "\\" + sBaseFileName + ".log";
                }

                // A full export of just this one list object from its web, with the version
                // setting cast straight from the parameter value.
                settings.ExportMethod = SPExportMethodType.ExportAll;
                settings.SiteUrl = web.Url;
                settings.FileCompression = data.IsCompressFile;
                settings.IncludeVersions = (SPIncludeVersions)data.IncludeVersion;

                SPExportObject expObj = new SPExportObject();
                expObj.Id = list.ID;
                expObj.Type = SPDeploymentObjectType.List;
                settings.ExportObjects.Add(expObj);

                using (SPExport exporter = new SPExport(settings))
                {
                    // The handler is attached before Run so that deployment errors raised during
                    // the export land in exportErrors.
                    exporter.Error += new EventHandler<SPDeploymentErrorEventArgs>(DeploymentError);
                    exporter.Run();
                }
                //if there is any error while exporting
                if (exportErrors.Count > 0)
                {
                    StringBuilder errorMassaga = new StringBuilder();
                    foreach (string err in exportErrors)
                    {
                        errorMassaga.Append(err + ";");
                    }
                    throw new Exception(errorMassaga.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failure adds a "WARNING" to the parameters, writes a task detail flagged true
                // with the reason, and logs the exception; the method then returns false.
                isExportError = true;
                data.addWarning("WARNING");
                string message = string.Format(ExportFailFormat,
                                               web.Title,
                                               sListTitle,
                                               ex.Message);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web,
                                           message,
                                           true, trv, SPAuditEventType.Delete);

                Common.LogError(ex, "", "DeleteList");
            }
            // Success is reported only after checking the output location, so the success message
            // can name the actual file or folder.
            if (!isExportError)
            {
                if (data.IsCompressFile)
                {
                    if (Common.ChekingFileExistance(settings.FileLocation, settings.BaseFileName))
                    {
                        // Joins folder and file name, adding a backslash only when the folder does
                        // not already end with one.
                        string exportFullFileName
                            = (settings.FileLocation.EndsWith("\\"))
                            ? settings.FileLocation + settings.BaseFileName
                            : settings.FileLocation + "\\" + settings.BaseFileName;
                        string successMessage = string.Format(ExportOkFormat,
                                                               web.Title,
                                                               sListTitle,
                                                               exportFullFileName);
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web,
                                                    successMessage,
                                                    false, trv, SPAuditEventType.Delete);
                        return true;
                    }
                    else
                    {
                        string failMessage = string.Format(ExportFailFormat,
                                                           web.Title,
                                                           sListTitle,
                                                           "Unknown Reason");
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web,
                                                    failMessage,
                                                    false, trv, SPAuditEventType.Delete);
                        return false;
                    }

                }
                else
                {
                    // For uncompressed exports the success message names the export folder rather
                    // than a file.
                    DirectoryInfo folder = new DirectoryInfo(settings.FileLocation);
                    if (folder.GetFiles() != null)
                    {
                        string successMessage = string.Format(ExportOkFormat.Replace(AndCompressed, string.Empty),
                                                               web.Title,
                                                               sListTitle,
                                                               settings.FileLocation);
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web,
                                                    successMessage,
                                                    false, trv, SPAuditEventType.Delete);
                        return true;
                    }
                    else
                    {
                        string failMessage = string.Format(ExportFailFormat,
                                                          web.Title,
                                                          sListTitle,
                                                          "Unknown Reason");
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web,
                                                    failMessage,
                                                    false, trv, SPAuditEventType.Delete);
                        return false;
                    }
                }
            }
            // Reached only after the catch block has run, so this returns false.
            return !isExportError;
        }

        /// <summary>
        /// Removes a list
        /// </summary>
        /// <param name="web">Web</param>
        /// <param name="listId">List Id</param>
        /// <param name="data">Delete list data</param>
        /// <returns>true if remove succeeded</returns>
        private bool RemoveList(SPWeb web, Guid listId, DeleteListsData data)
        {
            bool isSuccess = false;
            // Verb used in both the success and failure messages: "Recycled" for the recycle bin,
            // otherwise "Deleted".
            string actionType = data.IsRecycleBin ? "Recycled" : "Deleted";

            xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        try
                        {
                            // Under elevated privileges the site and web are reopened from the
                            // URL, so the changes are made through these elevated objects and not
                            // through the traversal's own web. Both are disposed on exit.
                            using (SPSite site = new SPSite(web.Url))
                            {
                                using (SPWeb rwebLocal = site.OpenWeb())
                                {
                                    string sListTitle = string.Empty;
                                    // A list that can no longer be found is skipped silently, and
                                    // the method returns false.
                                    SPList list = TryGetList(rwebLocal, listId);
                                    if (list != null)
                                    {
                                        try
                                        {
                                            sListTitle = string.IsNullOrEmpty(list.Title) ? UnknownList : list.Title;
                                            // Unsafe updates are needed for these writes. A hard
                                            // delete first sets AllowDeletion and saves it,
                                            // because a list that forbids deletion cannot
                                            // otherwise be deleted.
                                            rwebLocal.AllowUnsafeUpdates = true;
                                            if (data.IsRecycleBin)
                                            {
                                                list.Recycle();
                                            }
                                            else
                                            {
                                                list.AllowDeletion = true;
                                                list.Update();
                                                list.Delete();
                                            }
                                            rwebLocal.AllowUnsafeUpdates = false;
                                            rwebLocal.Update();
                                            isSuccess = true;
                                            string succeeseMessage = string.Format(DeleteOkFormat,
                                                                                   rwebLocal.Title,
                                                                                   sListTitle,
                                                                                   actionType);
                                            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, rwebLocal,
                                                                                    succeeseMessage,
                                                                                    false, trv, SPAuditEventType.Delete);

                                        }
                                        catch (Exception deleteError)
                                        {
                                            isSuccess = false;
                                            string message = string.Format(DeleteFailFormat,
                                                                           rwebLocal.Title,
                                                                           sListTitle,
                                                                           actionType,
                                                                           deleteError.Message);
                                            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, rwebLocal,
                                                                                    message,
                                                                                    false, trv, SPAuditEventType.Delete);

                                            // When a hard delete fails, the items are emptied
                                            // instead, and that result becomes the method's
                                            // result. Recycle failures get no fallback.
                                            if (!data.IsRecycleBin)
                                            {
                                                isSuccess = RemoveListItems(rwebLocal,
                                                                            listId,
                                                                            sListTitle,
                                                                            actionType);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception error)
                        {
                            isSuccess = false;
                            string message = error.Message;
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, message, Traverse.TraverseTimingSwitch);
                        }

                    });

            // Set inside the elevated delegate; true only when the list was removed or, after a
            // failed hard delete, its items were removed.
            return isSuccess;
        }

        /// <summary>
        /// try to delete the list items
        /// </summary>
        /// <param name="web">Web</param>
        /// <param name="listId">List Id</param>
        /// <param name="title">List Title</param>
        /// <param name="actionType">Action type</param>
        /// <returns>true for success</returns>
        private bool RemoveListItems(SPWeb web, Guid listId, string title, string actionType)
        {
            bool result = false;
            try
            {
                // Null when the list is gone; that case is reported as an Info trace and returns
                // false.
                SPList list = TryGetList(web, listId);
                try
                {
                    if (list == null)
                    {
                        string message = string.Format(DeleteItemsFailFormat,
                                                       web.Title,
                                                       title,
                                                       "List is not present on Web.");
                        LoggingUtil.WriteTrace(TraceLevel.Info, message, Traverse.TraverseTimingSwitch);
                        return result;
                    }
                    web.AllowUnsafeUpdates = true;
                    SPListItemCollection items = SPAccess.GetListItemsWithSPQuery(list);
                    // Deleting from the last index down means each removal leaves the indices of
                    // the items still to be deleted unchanged. A failing item is traced as a
                    // warning and skipped, and the overall result can still be true.
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            items[i].Delete();
                        }
                        catch (Exception e)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, e.Message, Traverse.TraverseTimingSwitch);
                        }
                    }
                    list.Update();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    string message = string.Format(DeleteItemsFailFormat,
                                                   list.ParentWeb.Title,
                                                   title,
                                                   ex.Message);
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list.ParentWeb,
                                                message,
                                                false, trv, SPAuditEventType.Delete);
                }
                finally
                {
                    // Unsafe updates are switched off again on every path through the inner block,
                    // including failures.
                    web.AllowUnsafeUpdates = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, Traverse.TraverseTimingSwitch);
            }
            return result;
        }

        private void DeploymentError(object sender, SPDeploymentErrorEventArgs e)
        {
            // Only entries of type Error are collected; warnings from the export do not fail it.
            if (e.ErrorType == SPDeploymentErrorType.Error)
                exportErrors.Add(e.ErrorMessage + "-" + e.Recommendation);

        }

        #endregion

        #region ===== local static methods ====
        public string TrimEndFolderPath(string folder)
        {
            // Null or empty becomes empty; otherwise trailing backslashes and slashes are
            // stripped, e.g. "C:\\Exp\\/" becomes "C:\\Exp".
            if (string.IsNullOrEmpty(folder)) return string.Empty;
            return folder.TrimEnd('\\','/');
        }
        public static SPList TryGetList(SPWeb web, Guid listId)
        {
            try
            {
                // The Lists indexer throws for an unknown id; the catch turns that, and any other
                // failure, into null.
                return web.Lists[listId];
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
