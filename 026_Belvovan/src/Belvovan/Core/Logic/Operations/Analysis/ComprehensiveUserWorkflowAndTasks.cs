/*
 * Builds report rows of workflows and tasks on one site for a list of user logins. For each login
 * found on the site, it walks every list and adds a row for each running workflow that user
 * started on an item. For task lists it also adds a row for each task assigned to the user that is
 * not completed. ProcessAuxilliary turns the auxiliary arguments into the login list, a web guid
 * and a profile filter. GetWorkflowsForUser reads the logins from trv.lstAux, so that list must be
 * filled before site processing runs. Each row is derived from the incoming work row through
 * trv.RenewRow and appended to that row's table. A failure on one workflow, task or task list is
 * logged and processing moves to the next one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.CommonProcessing;
using System.Web;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Workflow;


namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Reports on tasks and workflows (active and completed) on a site for a user.
    /// </summary>
    public class ComprehensiveUserWorkflowAndTasks : PermissionsOperationBase
    {
        /// <summary>
        /// Trace switch for the warnings written when a task item lacks one of the optional
        /// columns.
        /// </summary>
        public static TraceSwitch ComprehensiveUserWorkflowAndTasksSwitch = new TraceSwitch("Comprehensive User Report", "Workflow and Task Switch");

        /// <summary>
        /// Constructor
        /// </summary>
        public ComprehensiveUserWorkflowAndTasks()
        {
            // These settings configure the base operation. InitUsersGroups is also read here, by
            // ProcessAuxilliary and ApplyProfilePropertiesFilter.
            base.ProcessCommonAux = false;
            InitUsersGroups = true;
            ProcessLists = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            ReqAllowUnsafeUpdates = true;
        }


        /// <summary>
        /// Processes all workflows and tasks of the users on the sub site.
        /// </summary>
        /// <param name="workRow"></param>
        /// <param name="spWeb"></param>
        /// <param name="include"></param>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // All work for the site happens in GetWorkflowsForUser, which appends new rows to the
            // table that workRow belongs to.
            GetWorkflowsForUser(spweb, ref workRow);
        }


        /// <summary>
        /// Arguments are positional: [0] holds semicolon-separated user logins, [1] the web guid,
        /// and [2] and [3] a profile property name and value. The array must hold at least one
        /// element, because [0] is always read.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Each optional element is read only when the array is long enough. A missing element
            // leaves the existing value in place.
            if (sAuxilliary.Length > 1)
                trv.sWebGuid = sAuxilliary[1].ToLower();
            if (sAuxilliary.Length > 2)
                userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[2]);
            if (sAuxilliary.Length > 3)
                userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[3]);

            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                List<string> lstAux = new List<string>();
                // Logins are lowercased and split on ';'. For example, "DOM\A;dom\b" gives "dom\a"
                // and "dom\b". A doubled or trailing separator leaves an empty entry in the list.
                lstAux.AddRange(sAuxilliary[0].ToLower().Split(';'));

                if (InitUsersGroups)
                {
                    trv.LoadUserADGroups(lstAux);
                }
                return lstAux;
            }

            // An empty first element yields null instead of a login list.
            return null;
        }

        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            // The property filter and the user list built in ProcessAuxilliary are handed to the
            // shared permissions helper.
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }
        /// <summary>
        /// Processes workflows on list items. 
        /// </summary>
        /// <param name="item"></param>
        /// <param name="spUser"></param>
        /// <param name="trv"></param>
        /// <param name="Additions">DataRow workrowOrig, SPList lst, SPWeb Web</param>
        public void ProcessWorkflowItems(IxcCPListItem item, IxcCPUser spUser, Traverse trv, List<object> Additions)
        {
            // Additions must hold the work row, the list and the web in that order, as
            // GetWorkflowsForUser builds it. Any other order makes these casts throw.
            DataRow workRowOrig = (DataRow)Additions[0];
            SPList lst = (SPList)Additions[1];
            SPWeb spWeb = (SPWeb)Additions[2];

            String LoginName = spUser.Login;
            SPWorkflowCollection listItemWorkflows = item.Workflows;
            foreach (SPWorkflow ItemWf in (SPBaseCollection)listItemWorkflows)
            {
                SPWorkflowAssociation assoc = ItemWf.ParentAssociation;
                // A workflow qualifies only if its association has running instances, the instance
                // itself is not completed, and an author is known.
                if (assoc.RunningInstances > 0 && !ItemWf.IsCompleted && ItemWf.AuthorUser != null)
                {
                    // The login comparison ignores case, so only workflows started by the reported
                    // user produce rows.
                    if (ItemWf.AuthorUser.LoginName.ToString().ToLower() == LoginName.ToLower())
                    {
                        try
                        {
                            // RenewRow derives a fresh list-level row from the original, so each
                            // workflow gets its own row.
                            DataRow ddWorkRow = trv.RenewRow(workRowOrig, SPLevel.LIST);

                            ddWorkRow["USER"] = spUser.Login;
                            // DISPLAYWORKFLOW 1 with DISPLAYTASK 0 marks this as a workflow row.
                            // Task rows use the reverse pair.
                            ddWorkRow["DISPLAYWORKFLOW"] = 1;
                            ddWorkRow["DISPLAYTASK"] = 0;
                            ddWorkRow["CREATEDWORKFLOW"] = assoc.Name;
                            ddWorkRow["RUNNINGINSTANCE"] = assoc.RunningInstances;
                            ddWorkRow["WFDESCRIPTION"] = assoc.Description;
                            ddWorkRow["LISTID"] = lst.ID;
                            ddWorkRow["ITEMID"] = item.Id;
                            ddWorkRow["TASKPARTICIPANT"] = String.Empty;

                            ddWorkRow["LISTITEMWITHWORFLOW"] = item.Name;
                            ddWorkRow["LISTNAME"] = lst.ToString();

                            // The three links are built by appending, in turn, the list's workflow
                            // settings page, the item's workflow page and the association's status
                            // page to the web URL, each with the list ID in the query string.
                            ddWorkRow["WFLISTSETTINGS"] = string.Format("{0}/_layouts/WrkSetng.aspx?List={1}", spWeb.Url, lst.ID);
                            ddWorkRow["DOCSWORKFLOWS"] = string.Format("{0}/_layouts/Workflow.aspx?ID={1}&List={2}", spWeb.Url, ItemWf.ItemId, lst.ID);
                            ddWorkRow["STATUSURL"] = string.Format("{0}/{1}?List={2}&WorkflowInstanceID={3}", spWeb.Url, assoc.StatusUrl, lst.ID, ItemWf.InstanceId);

                            // The new row is added to the same table as the original work row.
                            ddWorkRow.Table.Rows.Add(ddWorkRow);
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and the loop moves on to the item's next
                            // workflow.
                            Common.LogError(ex, String.Empty, "ComprehensiveUserWorkflowAndTasks");
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all workflows for a user on the site
        /// </summary>
        /// <param name="spWeb"></param>
        /// <param name="workRowOrig"></param>
        private void GetWorkflowsForUser(SPWeb spWeb, ref DataRow workRowOrig)
        {
            // GetWorkflowsForUser runs once per site. For every login it scans all lists: workflow
            // rows come through the item callback, and task rows come from task lists only.
            SPListCollection spLstColl = spWeb.Lists;

            //for each user
            foreach (string UserLogin in trv.lstAux)
            {
                // A login that cannot be resolved on this web is skipped without a row or a log
                // entry.
                SPUser User = CommonProcessing.VersionCompatible.FindSPUserInSPWeb(spWeb, UserLogin);
                if (User != null)
                {
                    // The LookupValue of this value is the user's name. It is what the task query
                    // matches against the AssignedTo field, while rows record the login name.
                    SPFieldUserValue userValue = new SPFieldUserValue(spWeb, User.ID, User.Name);
                    foreach (SPList lst in spLstColl)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, "GetWorkflowsForUser - Processing List: " + lst.Title, Traverse.ListsProcessingSwitch);

                        // The order here is the order ProcessWorkflowItems expects when it casts.
                        List<object> Additions = new List<object> { workRowOrig, lst, spWeb };
                        // For each item collection that GetFolderItems passes in, this runs
                        // ProcessWorkflowItems on the items for the current user.
                        SPAccess.GetFolderItems(lst, lst.RootFolder, (SPListItemCollection coll) =>
                        {
                            ListItemsCommon.ProcessListFolderItems(new CPListItemCollection(coll), new CPUser(User), trv, Additions, true, false, ProcessWorkflowItems);
                        });

                        //look up tasks
                        if (lst.BaseTemplate == SPListTemplateType.Tasks)
                        {
                            // A failure anywhere in one task list is logged, and the loop moves on
                            // to the next list.
                            try
                            {
                                GetWorkflowListItems(lst, ref workRowOrig, userValue.LookupValue, User.LoginName);

                            }
                            catch (Exception ex)
                            {
                                Common.LogError(ex, String.Empty, "ComprehensiveUserWorkflowAndTasks");
                                continue;
                            }
                        }

                    }//end foreach List
                }
            }
        }

        /// <summary>
        /// GetWorkflowListItems queries one task list for items assigned to the given name, then
        /// adds a task row for each item whose status is not Completed.
        /// </summary>
        private void GetWorkflowListItems(SPList list, ref DataRow workRowOrig, String UserValue, String LoginName)
        {
            //assigned to User
            SPQuery query = new SPQuery();
            // Only as many items as GetQueryLimit allows are returned, because this single query
            // is not paged.
            query.RowLimit = CoreSPCompatible.GetQueryLimit();
            // Recursive scope makes the query include items stored inside folders.
            query.ViewAttributes = "Scope=\"Recursive\"";
            // The name is escaped so that characters such as & or < cannot break the CAML XML. The
            // match is exact text equality on the AssignedTo field.
            query.Query = "<Where>" +
                                    "<Eq>" +
                                        "<FieldRef Name='" + list.Fields[SPBuiltInFieldId.AssignedTo].InternalName + "'/>" +
                                        "<Value Type='Text'>" + System.Security.SecurityElement.Escape(UserValue) + "</Value>" +
                                    "</Eq>" +
                                  "</Where>";
            SPListItemCollection items = list.GetItems(query);

            foreach (SPListItem item in items)
            {
                try
                {
                    // A missing status makes ToString throw. The outer catch then logs the error
                    // and skips the item. Any status text other than the enum name "Completed"
                    // counts as open.
                    String taskStatus = item[SPBuiltInFieldId.TaskStatus].ToString();
                    if (taskStatus != SPWorkflowStatus.Completed.ToString())
                    {
                        DataRow ddWorkRow = trv.RenewRow(workRowOrig, SPLevel.LIST);

                        ddWorkRow["USER"] = LoginName;
                        ddWorkRow["DISPLAYTASK"] = 1;
                        ddWorkRow["DISPLAYWORKFLOW"] = 0;
                        ddWorkRow["TASKSTATUS"] = taskStatus;
                        ddWorkRow["CREATEDWORKFLOW"] = String.Empty;

                        // Each optional column is read in its own try block. A missing or null
                        // field leaves only that column empty and writes a warning, and the row is
                        // still added.
                        try
                        {
                            ddWorkRow["TASKPARTICIPANT"] = item[SPBuiltInFieldId.Title].ToString();
                        }
                        catch (Exception)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("{0} does not contain a title column for tasks.", list.Title), ComprehensiveUserWorkflowAndTasksSwitch);
                        }

                        try
                        {
                            ddWorkRow["TASKCREATEDDATE"] = item[SPBuiltInFieldId.Created].ToString();
                        }
                        catch (Exception)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("{0} does not contain a created date column for tasks.", list.Title), ComprehensiveUserWorkflowAndTasksSwitch);
                        }

                        try
                        {
                            ddWorkRow["TASKTYPE"] = item[SPBuiltInFieldId.ContentType].ToString();
                        }
                        catch (Exception)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("{0} does not contain a content type column for tasks.", list.Title), ComprehensiveUserWorkflowAndTasksSwitch);
                        }
                        
                        try
                        {
                            ddWorkRow["WORKFLOWNAME"] = item[SPBuiltInFieldId.WorkflowName].ToString();
                        }
                        catch (Exception)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("{0} does not contain a workflow name column for tasks.", list.Title), ComprehensiveUserWorkflowAndTasksSwitch);
                        }
                        
                        try
                        {
                            // Only literal div tags are stripped from the description. Any other
                            // markup stays in the text.
                            ddWorkRow["TASKDESCRIPTION"] = item["Description"].ToString().Replace("<div>", "").Replace("</div>", "");
                        }
                        catch (Exception)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("{0} does not contain a description column for tasks.", list.Title), ComprehensiveUserWorkflowAndTasksSwitch);
                        }

                        ddWorkRow.Table.Rows.Add(ddWorkRow);
                    }
                }
                catch (Exception ex)
                {
                    // Errors on one task item are logged, and the loop goes on with the next item.
                    Common.LogError(ex, String.Empty, "ComprehensiveUserWorkflowAndTasks");
                    continue;
                }
            }
        }
    }
}
