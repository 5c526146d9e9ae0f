/*
 * Copies or removes one SharePoint workflow association across the webs and lists visited by a
 * traversal. The static getSourceWFA reads the source association under elevated privileges into
 * the shared AssociateWorkflowData, sorting it into either the OOTB or the SPD list.
 * ProcessFarmOperation loads the list filters that ValidateFilters later reads. Web sources are
 * handled by ProcessWebAction and list or library sources by ProcessListAction; both funnel into
 * ProcessAssociateWFA, which either removes matching associations or calls
 * WorkflowAssociationMigration to associate them. Per-web fields decide whether designer workflow
 * files are copied again, and they are reset whenever the parent web URL changes. PostProcessWeb
 * deletes designer workflow folders after a removal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations
{
    public class AssociationWorkflowsOperation : OperationBase
    {
        /// <summary>
        /// Rebuilt from the SPD associations each time ProcessListAction reaches a new parent web.
        /// It is passed to AssociateDesignerWorkflows, and a non-empty value marks the run as
        /// reusable.
        /// </summary>
        private List<string> reusableWorkflowNames;
        /// <summary>
        /// URL of the web whose lists are currently being processed. A different URL triggers the
        /// reset of the per-web fields below.
        /// </summary>
        private string processingWebUrl;
        /// <summary>
        /// While true, every further list in the same web is skipped with a same-name message. It
        /// is set from the migration result in ProcessAssociateWFA.
        /// </summary>
        private bool bReusableWorkflowAlreadyExistsAtSite = false;
        /// <summary>
        /// Tells AssociateDesignerWorkflows whether to copy the designer workflow files. It starts
        /// true for each web, and ProcessAssociateWFA may turn it off after the first association.
        /// </summary>
        private bool migrateWorkflowFilesToDestination = true;
        /// <summary>
        /// Becomes true only when reusableWorkflowNames is non-empty, and is reset per web in
        /// ProcessListAction.
        /// </summary>
        private bool isReusableWorkflow = false;

        /// <summary>
        /// The three filters hold lowercased values set by ProcessFarmOperation. filterListTypes
        /// stays null until that method runs, which is why ValidateFilters checks it for null.
        /// </summary>
        string filterContentType = string.Empty;
        List<string> filterListTypes;
        string filterListName = string.Empty;

        public AssociationWorkflowsOperation()
        {
        }

        /// <summary>
        /// Deserializes the job's parameter XML, merges the selected tree nodes into it, and runs
        /// the association through ActionManager against the common node. Whatever warnings the
        /// data object holds afterwards become the job status.
        /// </summary>
        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager objactionHelper = new ActionManager();
            AssociateWorkflowData data = CoreCommon.DeserializeXMLToObject<AssociateWorkflowData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, data);
            objactionHelper.AssociateWorkflowAction(taskID, data, common.guid.ToString(), common.type, true);
            job.sStatus = data.sWarnings;
        }

        /// <summary>
        /// Prepares the list filters and always returns true.
        /// </summary>
        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            AssociateWorkflowData data = (AssociateWorkflowData)this.trv.ActionData;
            filterListTypes = new List<string>();
            // ListType is a semicolon-separated list, compared in lowercase. For example,
            // "DocumentLibrary;GenericList" becomes ["documentlibrary","genericlist"].
            filterListTypes.AddRange(data.ListType.ToLower().Split(';'));

            // "all" anywhere in the list clears it, and an empty list means that no list-type
            // filter applies.
            if (filterListTypes.Contains("all"))
            {
                filterListTypes.Clear();
            }
            filterListName = data.ListNameContains.ToLower();
            filterContentType = data.ContentType.ToLower();
            this.ProcessLists = true;
            return true;
        }

        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            AssociateWorkflowData data = (AssociateWorkflowData)this.trv.ActionData;
            // Only web-scoped sources are handled here; list and library sources go through
            // ProcessListAction instead.
            if (data.srcType != "LIST" && data.srcType != "LIB")
            {
                //Cannot duplicate a claims enabled source to a non-claims enabled target
                if (AssociationWorkflowsOperation.ValidateSrcToTargetCopy(web, data))
                {
                    //each target web must get the designer workflow files at least one time
                    migrateWorkflowFilesToDestination = true;
                    // Each target web starts with file copying turned on, so the designer workflow
                    // files reach it at least once.
                    this.ProcessAssociateWFA(web, data);
                }
                else if (!data.bRemoveOperation)
                {
                    string msg = "Skipping. Cannot duplicate a workflow to '" + Common.GetDisplayName(web) + "(" + web.Url + ")" + "' because the source is claims enabled but the target is not claims enabled.";

                    TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, msg, true);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
                }
            }
        }

        /// <summary>
        /// Runs after a web's traversal and only acts on CPWeb instances. Other implementations
        /// return immediately.
        /// </summary>
        public override void PostProcessWeb(IxcCPWeb iWeb)
        {
            CPWeb cpWeb = iWeb as CPWeb;
            if (cpWeb == null)
            {
                return;
            }
            SPWeb iWebObj = cpWeb.GetWeb();
            AssociateWorkflowData data = (AssociateWorkflowData)this.trv.ActionData;
            // Only a removal of a designer workflow deletes folders. Reusable workflows are
            // deleted only when the job asks for the template to be removed as well, while
            // non-reusable ones are always deleted.
            if (data.bRemoveOperation && data.isSPDWorkflow)
            {
                foreach (WorkflowAssociationMigrationData associationData in data.SPD_WorkflowAssociations)
                {
                    if ((associationData.IsReusableDesignerWorkflow && data.bRemoveWorkflowAndTemplate) ||
                        (!associationData.IsReusableDesignerWorkflow))
                    {
                        DeleteTemplatesAndFiles(iWebObj, data, associationData);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to validate whether workflow assocaition can be duplicated to target site or not
        /// </summary>
        /// <param name="targetWeb"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool ValidateSrcToTargetCopy(SPWeb targetWeb, AssociateWorkflowData data)
        {
            // Removals always pass, without querying the target's claims mode.
            if (data.bRemoveOperation) return true;

            Boolean isClaimsEnabled = VersionCompatible.IsClaimsEnabled(targetWeb.Url);

            // The only rejected case is a claims-enabled source going to a target that is not
            // claims enabled. Every other combination is allowed.
            if (data.bIsSrcClaimsEnabled && !isClaimsEnabled)
                return false;

            return true;
        }

        public override void ProcessListAction(SPList list)
        {
            // This is a list action so just return if web.
            AssociateWorkflowData data = (AssociateWorkflowData)this.trv.ActionData;
            // Web-scoped sources are handled by ProcessWebAction, so lists are ignored here.
            if (data.srcType == "WEB")
            {
                return;
            }

            if (!list.Hidden && ValidateFilters(list, data))
            {
                // The per-web state resets whenever the parent URL differs from the last list
                // seen. If lists arrive as web A, then B, then A again, A is treated as new a
                // second time and its files may be copied again.
                if (processingWebUrl == null || processingWebUrl != list.ParentWeb.Url)
                {
                    reusableWorkflowNames = WorkflowAssociationMigration.GetReusableWorkflowNames(data.SPD_WorkflowAssociations);
                    //reset migrateWorkflowFilesToDestination to true for every new site url so that designer workflow is migrated atleast one time
                    migrateWorkflowFilesToDestination = true;
                    processingWebUrl = list.ParentWeb.Url;
                    bReusableWorkflowAlreadyExistsAtSite = false;
                    isReusableWorkflow = false;
                }
                // Once the same-name condition is raised for a web, all remaining lists in that
                // web are reported and skipped.
                if (bReusableWorkflowAlreadyExistsAtSite)
                {
                    string msg = "Skipping list " + Common.GetDisplayName(list) + ". Workflow definition with same name already exists.";
                    TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, list.ParentWeb, msg, true);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
                }
                else
                {
                    ProcessAssociateWFA(list, data);
                }
            }
        }

        /// <summary>
        /// Fills data from the source association. It makes sure both association lists exist, so
        /// that later Count checks never see null. Any exception is traced with id 1240 and
        /// swallowed. The caller then finds empty lists, which ProcessAssociateWFA reports as empty
        /// source data.
        /// </summary>
        public static void getSourceWFA(AssociateWorkflowData data)
        {
            try
            {
                string msg = string.Empty;
                if (data.OOTB_WorkflowAssociations == null)
                {
                    data.OOTB_WorkflowAssociations = new List<WorkflowAssociationMigrationData>();
                }
                if (data.SPD_WorkflowAssociations == null)
                {
                    data.SPD_WorkflowAssociations = new List<WorkflowAssociationMigrationData>();
                }
                // the user may not have permission to open the site using the current credentials, so use SharePoint Object Model's "RunWithElevatedPrivileges()"
                // to open the site using elevated credentials & retrieve the data that we need.
                Action SourceWFAElevatedOperation = delegate()
                {
                    using (SPSite spSite = new SPSite(data.srcSiteGuid))
                    {
                        using (SPWeb spWeb = spSite.OpenWeb(data.srcWebGuid))
                        {
                            // The source's claims mode is stored here for ValidateSrcToTargetCopy
                            // to use on each target.
                            data.bIsSrcClaimsEnabled = VersionCompatible.IsClaimsEnabled(spWeb.Url);
                            if (data.srcType == "WEB")
                            {
                                if (!AssociationWorkflowsOperation.GetSiteWorkflowAssociation(spWeb, data.WorkflowAssociationId.ToString(), data))
                                {
                                    msg = "Unable to retrieve source workflow from " + Common.GetDisplayName(spWeb) + "(" + spWeb.Url.ToString() + ") on list " + data.srcName;
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
                                    // Returning from the delegate leaves both association lists
                                    // empty for this source.
                                    return;
                                }
                                WorkflowAssociationMigrationData wfaMigrationData = new WorkflowAssociationMigrationData();
                                // Site workflows pass no content type and no list id. The list
                                // branch below passes data.ContentType and the source list's ID.
                                wfaMigrationData = WorkflowAssociationBeforeMigration.GetWorkflowAssociationMigrationData(data.workflowAssociationMD, null, spWeb, null, data.isSPDWorkflow);
                                // The OOTB flag is tested first, so an association is added to at
                                // most one of the two lists. Both flags are set by
                                // GetSiteWorkflowAssociation or SetWorkflowAssociationData.
                                if (data.isOOTBWorkflow)
                                {
                                    data.OOTB_WorkflowAssociations.Add(wfaMigrationData);
                                }
                                else if (data.isSPDWorkflow)
                                {
                                    data.SPD_WorkflowAssociations.Add(wfaMigrationData);
                                }
                            }
                            else if (data.srcType == "LIB" || data.srcType == "LIST")
                            {
                                SPList spSrcList = spWeb.Lists[data.srcListGuid];
                                if (!AssociationWorkflowsOperation.GetListWorkflowAssociation(spWeb, spSrcList, data.WorkflowAssociationId.ToString(), data))
                                {
                                    msg = "Unable to retrieve source workflow from " + Common.GetDisplayName(spWeb) + "(" + spWeb.Url + ") on list " + data.srcName;
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
                                    return;
                                }
                                WorkflowAssociationMigrationData wfaMigrationData = new WorkflowAssociationMigrationData();
                                wfaMigrationData = WorkflowAssociationBeforeMigration.GetWorkflowAssociationMigrationData(data.workflowAssociationMD, data.ContentType, spWeb, spSrcList.ID.ToString(), data.isSPDWorkflow);
                                if (data.isOOTBWorkflow)
                                {
                                    data.OOTB_WorkflowAssociations.Add(wfaMigrationData);
                                }
                                else if (data.isSPDWorkflow)
                                {
                                    data.SPD_WorkflowAssociations.Add(wfaMigrationData);
                                }
                            }
                        }
                    }
                };

                //execute source workflow data retrieval as elevated user (either appPool identity or the "additional application permission" that the user has configured)
                xcSecurity.RunWithElevatedPrivileges(SourceWFAElevatedOperation);
            }
            catch (Exception exp)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, exp.ToString(), Traverse.TraverseTimingSwitch, 1240);
            }
        }

        /// <summary>
        /// Scans the web's site-level associations for an Id equal to wfaID, ignoring case. The
        /// first match fills data and returns true; if nothing matches, it returns false and leaves
        /// data untouched.
        /// </summary>
        public static bool GetSiteWorkflowAssociation(SPWeb spWeb, string wfaID, AssociateWorkflowData data)
        {
            WorkflowAssociationMigrationData wfaMigrationData = new WorkflowAssociationMigrationData();
            foreach (SPWorkflowAssociation spWFA in VersionCompatible.GetSiteWorkflowAssociations(spWeb))
            {
                if (spWFA.Id.ToString().ToLower() == wfaID.ToLower())
                {
                    data.isSiteWorkflow = true;
                    data.HistoryListName = spWFA.HistoryListTitle;
                    data.TaskListName = spWFA.TaskListTitle;
                    data.wfaName = spWFA.Name;

                    // A BaseId found in OOTB_Workflow_Guids, compared in upper case, marks a
                    // built-in workflow. Any other BaseId is treated as a designer workflow.
                    if (WorkflowAssociationMigrationData.OOTB_Workflow_Guids.Contains(spWFA.BaseId.ToString().ToUpper()))
                    {
                        data.isOOTBWorkflow = true;
                    }
                    else
                    {
                        data.isSPDWorkflow = true;
                    }
                    data.websiteURL = spWeb.Url;
                    data.workflowAssociationMD = WorkflowAssociationBeforeMigration.CreateWfmDataFromSPWfa(spWFA, data.ContentType);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the list's own associations first and then those of each of its content types,
        /// returning on the first Id match. SetWorkflowAssociationData always returns true, so the
        /// first match always ends the search.
        /// </summary>
        public static bool GetListWorkflowAssociation(SPWeb web, SPList list, string wfaID, AssociateWorkflowData data)
        {
            try
            {
                //Get List Workflows first
                foreach (SPWorkflowAssociation spWFA in list.WorkflowAssociations)
                {
                    if (spWFA.Id.ToString().ToLower() == wfaID.ToLower())
                    {
                        if (AssociationWorkflowsOperation.SetWorkflowAssociationData(spWFA, data, web))
                        {
                            return true;
                        }
                    }
                }
                //Next get the content type workflows
                foreach (SPContentType ct in list.ContentTypes)
                {
                    foreach (SPWorkflowAssociation spWFA in ct.WorkflowAssociations)
                    {
                        if (spWFA.Id.ToString().ToLower() == wfaID.ToLower())
                        {
                            if (AssociationWorkflowsOperation.SetWorkflowAssociationData(spWFA, data, web))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are traced with id 1241 and turn into a false result, the same as when
                // nothing is found.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "GetListWorkflowAssociation exception: " + Common.GetExceptionString(e), Traverse.TraverseTimingSwitch, 1241);
            }

            return false;
        }

        /// <summary>
        /// Same population as the site lookup but with isSiteWorkflow false. The
        /// OOTB-versus-designer test uses the same BaseId check, and the method always returns
        /// true.
        /// </summary>
        public static bool SetWorkflowAssociationData(SPWorkflowAssociation wfa, AssociateWorkflowData data, SPWeb web)
        {
            data.isSiteWorkflow = false;
            data.HistoryListName = wfa.HistoryListTitle;
            data.TaskListName = wfa.TaskListTitle;
            data.wfaName = wfa.Name;
            if (WorkflowAssociationMigrationData.OOTB_Workflow_Guids.Contains(wfa.BaseId.ToString().ToUpper()))
            {
                data.isOOTBWorkflow = true;
            }
            else
            {
                data.isSPDWorkflow = true;
            }
            data.websiteURL = web.Url;
            data.workflowAssociationMD = WorkflowAssociationBeforeMigration.CreateWfmDataFromSPWfa(wfa, data.ContentType);
            return true;
        }

        /// <summary>
        /// Despite its name, failed is set to true when a filter matches, and it is the returned
        /// value, so true means the list qualifies. The filters are OR'ed: the first one that
        /// matches skips the rest. Example with types ["documentlibrary"] and name "hr": a
        /// DocumentLibrary titled "Finance" passes on type, and a GenericList titled "HR Tasks"
        /// passes on title.
        /// </summary>
        public bool ValidateFilters(SPList list, AssociateWorkflowData data)
        {
            bool failed = false;
            string failedReason = string.Empty;
            try
            {
                if (!data.bRemoveOperation)
                {
                    string prohibitedWorkflowLists = CoreCommon.getAppSettings("WorkflowsExcludeList");
                    // WorkflowsExcludeList is split on commas and trimmed, then compared with the
                    // list's display name exactly and case-sensitively. This check applies only
                    // when adding.
                    if (!String.IsNullOrEmpty(prohibitedWorkflowLists) && prohibitedWorkflowLists.Split(',').ToList().Select(s => s.Trim()).ToList().Contains(Common.GetDisplayName(list)))
                    {
                        failedReason = "ControlPoint setting 'WorkflowsExcludeList' prevents the duplication of workflow definition to the list " + Common.GetDisplayName(list);
                        LogErrorMessages(list, failedReason);
                        return false;
                    }
                }
                if (!data.bRemoveOperation)
                {
                    // When adding with no filters set, every list that is not excluded qualifies.
                    if (string.IsNullOrEmpty(filterContentType) && string.IsNullOrEmpty(filterListName) && filterListTypes != null && (filterListTypes.Count == 0 || filterListTypes.Contains("all")))
                    {
                        return true;
                    }
                }
                if (!failed && filterListTypes != null && filterListTypes.Count > 0)
                {
                    // The reason is set before the loop and cleared on a match, so a non-empty
                    // failedReason afterwards means that a filter was tried and missed.
                    failedReason = Common.GetDisplayName(list) + " is from template type '" + list.BaseTemplate.ToString() + "', does not match any specified list type(s).";
                    foreach (string lt in filterListTypes)
                    {
                        if (list.BaseTemplate.ToString().ToLower() == lt.ToLower())
                        {
                            failed = true;
                            failedReason = string.Empty;
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ValidateFilters: Found list type match for " + list.BaseTemplate.ToString(), Traverse.TraverseTimingSwitch);
                            break;
                        }
                    }
                }
                if (!failed && !String.IsNullOrEmpty(filterListName))
                {
                    failedReason = Common.GetDisplayName(list) + " does not contain specified text '" + filterListName + "'.";
                    if (!String.IsNullOrEmpty(list.Title) && list.Title.ToLower().Contains(filterListName))
                    {
                        failed = true;
                        failedReason = string.Empty;
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ValidateFilters: Found Title match for " + Common.GetDisplayName(list), Traverse.TraverseTimingSwitch);
                    }
                }
                // The content-type filter applies only when adding. It compares each visible
                // content type's lowercased name for equality, not for containment.
                if (!data.bRemoveOperation && !failed && !String.IsNullOrEmpty(filterContentType))
                {
                    failedReason = Common.GetDisplayName(list) + " does not contain content type(s) specified, '" + filterContentType + "'.";
                    foreach (SPContentType sct in list.ContentTypes)
                    {
                        if (!sct.Hidden && sct.Name.ToLower() == filterContentType)
                        {
                            failed = true;
                            failedReason = string.Empty;
                            if (data.isOOTBWorkflow && data.OOTB_WorkflowAssociations.Count == 1)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ValidateFilters: Found ct " + sct.Name, Traverse.TraverseTimingSwitch);
                            }
                            break;
                        }
                    }
                }
                // For removals, failedReason is empty either when no filter was configured or when
                // one matched. In both cases the result is replaced by whether the list has an
                // association matching the removal criteria.
                if (data.bRemoveOperation && string.IsNullOrEmpty(failedReason))
                {
                    failed = ValidateWFAsToRemove(list, data);
                    if (!failed)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Skipping remove operation for " + Common.GetDisplayName(list), Traverse.TraverseTimingSwitch);
                    }
                }
            }
            catch (Exception e)
            {
                // If an exception occurs, failed keeps whatever value it had reached, and that
                // value is returned.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ValidateFilters: exception " + e.ToString(), Traverse.TraverseTimingSwitch);
            }

            // Skip reasons are written only for add operations.
            if (!failed && !data.bRemoveOperation)
            {
                LogErrorMessages(list, failedReason);
            }
            return failed;
        }

        /// <summary>
        /// Writes the skip message both to the task details of the list's parent web and to the
        /// verbose trace.
        /// </summary>
        private void LogErrorMessages(SPList list, string failedReason)
        {
            string msg = "Skipping list " + Common.GetDisplayName(list) + ". Reason: " + failedReason;
            TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, list.ParentWeb, msg, true);
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
        }

        /// <summary>
        /// securableObject is either a target SPWeb, used for WEB sources, or a target SPList, used
        /// for LIST or LIB sources. For a list, web becomes its parent web and bListWf is set, so
        /// associations go onto the list.
        /// </summary>
        void ProcessAssociateWFA(Object securableObject, AssociateWorkflowData data)
        {
            string sourceFarmURL = string.Empty, sourceSiteURL = string.Empty, sourceWebURL = string.Empty, sourceListUrl = string.Empty;
            string fsLayoutURL = string.Empty;
            string sourceListTitle = string.Empty;
            SPWeb web = securableObject as SPWeb;
            SPList list = securableObject as SPList;
            bool bListWf = false;
            if (web != null && data.srcType == "WEB")
            {
                sourceSiteURL = web.Site.Url;
                sourceWebURL = web.Url;
                sourceListTitle = null;
            }
            else if (list != null)
            {
                if (data.srcType == "LIB" || data.srcType == "LIST")
                {
                    web = list.ParentWeb;
                    sourceSiteURL = web.Site.Url;
                    sourceWebURL = web.Url;
                    sourceListTitle = list.Title;
                    bListWf = true;
                }
            }
            string msg = string.Empty;
            // At least one association must have been gathered by getSourceWFA. Otherwise the
            // failure is reported without any changes being made.
            if ((data.OOTB_WorkflowAssociations != null && data.OOTB_WorkflowAssociations.Count > 0)
                || (data.SPD_WorkflowAssociations != null && data.SPD_WorkflowAssociations.Count > 0))
            {
                if (data.bRemoveOperation)
                {
                    try
                    {
                        // Removal errors are written to the task details instead of stopping the
                        // traversal.
                        RemoveWFA(web, list, bListWf, data);
                    }
                    catch (Exception ex)
                    {
                        TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, Common.GetExceptionString(ex), true);
                    }
                }
                else
                {
                    string msgseg = string.Empty;
                    if (data.isOOTBWorkflow)
                    {
                        msg = WorkflowAssociationMigration.AssociateOOTBWorkflows(web, sourceListTitle, data.OOTB_WorkflowAssociations, bListWf, "WorkflowDefinition");
                    }
                    else if (data.isSPDWorkflow)
                    {
                        try
                        {
                            // The source farm URL gets the layouts path appended before it is
                            // passed to the designer workflow migration.
                            sourceFarmURL = data.srcFarmUrl + CoreCommon.FSLayoutsBelvovan();
                            if (reusableWorkflowNames != null && reusableWorkflowNames.Count > 0)
                            {
                                isReusableWorkflow = true;
                            }
                            // File copying is controlled by migrateWorkflowFilesToDestination. The
                            // resulting message drives the per-web state updates below.
                            msg = WorkflowAssociationMigration.AssociateDesignerWorkflows(data.websiteURL, web, sourceListTitle, data.SPD_WorkflowAssociations, migrateWorkflowFilesToDestination, reusableWorkflowNames, false, false, sourceFarmURL);
                            // This specific text in the message means a same-name definition
                            // already exists, so the rest of this web's lists will be skipped.
                            if (msg.Contains("was not migrated because a workflow definition with the same name already exists at the destination"))
                            {
                                bReusableWorkflowAlreadyExistsAtSite = true;
                            }
                            // For a non-reusable workflow, a non-empty message keeps file copying
                            // on so the next list tries again. An empty message turns copying off
                            // and also raises the skip flag, so the remaining lists in this web
                            // are skipped. For a reusable workflow, copying is turned off after
                            // the first call whatever the outcome.
                            if (!isReusableWorkflow && !string.IsNullOrEmpty(msg))
                            {
                                migrateWorkflowFilesToDestination = true;
                            }
                            else if (!isReusableWorkflow && string.IsNullOrEmpty(msg))
                            {
                                migrateWorkflowFilesToDestination = false;
                                bReusableWorkflowAlreadyExistsAtSite = true;
                            }
                            else
                            {
                                migrateWorkflowFilesToDestination = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            msg = Common.GetExceptionString(ex);
                        }
                    }
                    string s = string.Empty;

                    if (bListWf)
                    {
                        s = " to list " + Common.GetDisplayName(list) + ". ";
                        if (!String.IsNullOrEmpty(data.ContentType))
                        {
                            s += "Run workflow only on items with content type name '" + data.ContentType + "'.";
                        }
                    }
                    else
                    {
                        s = " to web " + Common.GetDisplayName(web) + " (" + web.Url + "). ";
                    }
                    // An empty message, or one containing "Warning:", counts as success. For
                    // example, "Warning: x" yields "Duplicate workflow 'W'  to web ... Warning:
                    // x".
                    if (string.IsNullOrEmpty(msg) || msg.Contains("Warning:"))
                    {
                        msg = "Duplicate workflow '" + data.WorkflowAssociationName + "' " + s + msg;
                        TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, msg, true);
                    }
                    else
                    {
                        msg = "Failed to duplicate workflow  '" + data.WorkflowAssociationName + "' " + s + " Reason: " + msg;
                        TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, msg, true);
                    }
                }
            }
            else
            {
                msg = "Failed to duplicate workflow because source workflow association data is empty for  '" + data.WorkflowAssociationName + "'.";
                TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, msg, true);
            }
        }

        /// <summary>
        /// Runs ValidateFilters and then ProcessAssociateWFA for each list in the web that is not
        /// hidden.
        /// </summary>
        void ProcessListWFAs(SPWeb web, AssociateWorkflowData data)
        {
            foreach (SPList list in web.Lists)
            {
                if (!list.Hidden && ValidateFilters(list, data))
                {
                    ProcessAssociateWFA(list, data);
                }
            }
        }

        /// <summary>
        /// Looks only at the list's own associations, not at content-type ones. The
        /// name-and-template mode takes precedence over name-only, which takes precedence over
        /// template-only. If none of these modes is set, the result is false.
        /// </summary>
        bool ValidateWFAsToRemove(SPList list, AssociateWorkflowData data)
        {
            foreach (SPWorkflowAssociation spWFA in list.WorkflowAssociations)
            {
                if (data.bMatchNameTemplate)
                {
                    if (spWFA.Name == data.wfaName && spWFA.BaseId == data.srcBaseTemplateId)
                    {
                        return true;
                    }
                }
                else if (data.bMatchNameOnly)
                {
                    if (spWFA.Name == data.wfaName)
                    {
                        return true;
                    }
                }
                else if (data.bMatchTemplateOnly)
                {
                    if (spWFA.BaseId == data.srcBaseTemplateId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void RemoveWFA(SPWeb oweb, SPList olist, bool isListwf, AssociateWorkflowData data)
        {
            if (isListwf)
            {
                // List targets remove associations from the list, and web targets remove them from
                // the web's site-level associations.
                this.RemoveListWorkflowAssociations(oweb, olist, data);
            }
            else
            {
                this.RemoveWebWorkflowAssociations(oweb, olist, data);
            }
        }

        void RemoveListWorkflowAssociations(SPWeb oweb, SPList olist, AssociateWorkflowData data)
        {
            string msg = string.Empty;
            // Qualifying associations are gathered into a separate list before any removal, so the
            // removals don't alter the collection being enumerated.
            List<SPWorkflowAssociation> lstQualifiedWFAs = new List<SPWorkflowAssociation>();
            foreach (SPWorkflowAssociation spWFA in olist.WorkflowAssociations)
            {
                AddQualifiedWorkflow(spWFA, data, lstQualifiedWFAs);
            }
            try
            {
                oweb.AllowUnsafeUpdates = true;
                foreach (SPWorkflowAssociation spWfa in lstQualifiedWFAs)
                {
                    // Each removal's message is written to the parent web's task details and to
                    // the trace.
                    msg = VersionCompatible.RemoveWorkflowAssociation(olist, spWfa);
                    TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, olist.ParentWeb, msg, true);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
                }
                oweb.AllowUnsafeUpdates = false;
            }
            catch (Exception ex)
            {
                // An exception stops the remaining removals for this list and is only traced.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "RemoveListWorkflowAssociations exception: " + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
        }

        /// <summary>
        /// olist is not read here. Removals come from the web's site-level associations, and the
        /// web is updated once after all of them.
        /// </summary>
        void RemoveWebWorkflowAssociations(SPWeb oweb, SPList olist, AssociateWorkflowData data)
        {
            oweb.AllowUnsafeUpdates = true;
            string msg = string.Empty;
            List<SPWorkflowAssociation> lstQualifiedWFAs = new List<SPWorkflowAssociation>();
            foreach (SPWorkflowAssociation spWFA in VersionCompatible.GetSiteWorkflowAssociations(oweb))
            {
                AddQualifiedWorkflow(spWFA, data, lstQualifiedWFAs);
            }
            foreach (SPWorkflowAssociation spWfa in lstQualifiedWFAs)
            {
                msg = VersionCompatible.RemoveWorkflowAssociation(oweb, spWfa);
                TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, oweb, msg, true);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);
            }
            oweb.Update();
            oweb.AllowUnsafeUpdates = false;
        }

        /// <summary>
        /// Adds wfa at most once. A name match qualifies under name-only, or under
        /// name-and-template when the BaseId also matches; otherwise a BaseId match qualifies under
        /// template-only. Example: with name-and-template set, an association with the right name
        /// but a different BaseId is not added.
        /// </summary>
        public void AddQualifiedWorkflow(SPWorkflowAssociation wfa, AssociateWorkflowData data, List<SPWorkflowAssociation> wfasToRemove)
        {
            if (wfa.Name == data.wfaName)
            {
                if (data.bMatchNameOnly || (data.bMatchNameTemplate && wfa.BaseId == data.srcBaseTemplateId))
                {
                    wfasToRemove.Add(wfa);
                    return;
                }
            }
            if (data.bMatchTemplateOnly && wfa.BaseId == data.srcBaseTemplateId)
            {
                wfasToRemove.Add(wfa);
            }
        }

        //To delete Templates and Files for designer workflows
        //Merely removing wf association from the list of site wfas will not remove the folder inside Workflows folder.
        public void DeleteTemplatesAndFiles(SPWeb web, AssociateWorkflowData data, WorkflowAssociationMigrationData associationData)
        {
            web.AllowUnsafeUpdates = true;
            try
            {
                // Designer workflow files live in a subfolder of the web's Workflows folder named
                // by WorkflowFolderName. Only an existing folder is deleted.
                SPFolder workflowFolder = web.GetFolder("Workflows/" + associationData.WorkflowFolderName);
                string successMsg = string.Empty;
                if (workflowFolder.Exists)
                {
                    web.Folders["Workflows"].SubFolders["Workflows/" + associationData.WorkflowFolderName].Delete();
                    // Only reusable templates get a success line in the task details, while every
                    // deletion is traced. For non-reusable ones, the trace text is empty.
                    if (associationData.IsReusableDesignerWorkflow)
                    {
                        successMsg = "Deleted workflow template for '" + data.WorkflowAssociationName + "' from site '" + Common.GetDisplayName(web) + "'.";
                        TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, successMsg, true);
                    }
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, successMsg, Traverse.TraverseTimingSwitch);
                }
                else
                {
                    // A missing folder is reported as a failure but is not treated as an
                    // exception.
                    successMsg = "Failed to delete workflow template for " + data.WorkflowAssociationName + " from site '" + Common.GetDisplayName(web) + "' because the workflow folder named '" + workflowFolder + "'  does not exist.";
                    TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, successMsg, true);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, successMsg, Traverse.TraverseTimingSwitch);
                }
            }
            catch (Exception ex)
            {
                // On an exception, unsafe updates are turned off before the error is reported, and
                // the method returns early.
                web.AllowUnsafeUpdates = false;
                string errorMsg = "Failed to remove workflow template for " + data.WorkflowAssociationName + " from site '" + web.Url + "'.";
                TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv.DBManager, web, errorMsg + Common.GetExceptionString(ex), true);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, errorMsg + "Exception: " + ex.ToString(), Traverse.TraverseTimingSwitch);
                web.AllowUnsafeUpdates = false;
                return;
            }
            web.AllowUnsafeUpdates = false;
        }
    }
}
