// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowManager: starts workflows on items. The
// association's workflow class is loaded (CodeBesideClass, CodeBesideAssembly), run by the workflow
// runtime in the calling thread, and given the "OnWorkflowActivated" event with the activation
// properties; history entries go to the association's history list. A failing workflow ends Faulting,
// with a WorkflowError entry in its history.
using System;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowManager
    {
        internal SPWorkflowManager(SPSite site)
        {
            Site = site;
        }

        internal SPSite Site { get; private set; }

        public SPWorkflow StartWorkflow(object context, SPWorkflowAssociation association, string eventData)
        {
            return StartWorkflow((SPListItem)context, association, eventData);
        }

        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData)
        {
            Type type = ReceiverLoader.LoadType(association.BaseTemplate.CodeBesideAssembly, association.BaseTemplate.CodeBesideClass);
            using (WorkflowRuntime runtime = new WorkflowRuntime())
            {
                WorkflowInstance instance = runtime.CreateWorkflow(type);
                SPWorkflowActivationProperties properties = new SPWorkflowActivationProperties(item, association, instance.InstanceId, item.Web.CurrentUser, eventData);
                WorkflowHistory history = new WorkflowHistory(properties);
                runtime.AddService(history);
                SPWorkflow workflow = new SPWorkflow(instance.InstanceId, association, item);
                instance.EnqueueItem("OnWorkflowActivated", new SPActivationEventArgs(instance.InstanceId, properties));
                try
                {
                    instance.Start();
                    workflow.InternalState = instance.GetWorkflowDefinition().ExecutionStatus == ActivityExecutionStatus.Closed ? SPWorkflowState.Completed : SPWorkflowState.Running;
                }
                catch (Exception e)
                {
                    workflow.InternalState = SPWorkflowState.Faulting;
                    history.LogToHistoryList(instance.InstanceId, SPWorkflowHistoryEventType.WorkflowError, -1, TimeSpan.Zero, "", e.Message, e.ToString());
                }
                return workflow;
            }
        }

        /// <summary>The workflows started on the item.</summary>
        public SPWorkflowCollection GetItemWorkflows(SPListItem item)
        {
            lock (SPWorkflow.Registry)
                return new SPWorkflowCollection(SPWorkflow.Registry.FindAll(w => w.ListId == item.ParentList.ID && w.ItemId == item.ID));
        }

        /// <summary>The tasks in the association's task list that the workflow instance made.</summary>
        public SPListItemCollection GetWorkflowTasks(SPListItem item, Guid workflowInstanceId)
        {
            SPWorkflow workflow;
            lock (SPWorkflow.Registry)
                workflow = SPWorkflow.Registry.Find(w => w.InstanceId == workflowInstanceId);
            SPList taskList = workflow == null ? null : workflow.TaskList;
            System.Collections.Generic.List<SPListItem> tasks = new System.Collections.Generic.List<SPListItem>();
            if (taskList != null)
                foreach (SPListItem task in taskList.Items)
                    if (string.Equals(System.Convert.ToString(task["WorkflowInstanceID"]), workflowInstanceId.ToString(), StringComparison.OrdinalIgnoreCase))
                        tasks.Add(task);
            return new SPListItemCollection(taskList, tasks);
        }

        /// <summary>Running instances of the template in the site collection.</summary>
        public int CountWorkflows(SPWorkflowTemplate template, SPSite site)
        {
            lock (SPWorkflow.Registry)
                return SPWorkflow.Registry.FindAll(w => !w.IsCompleted && w.ParentAssociation.BaseId == template.Id && w.ParentList.ParentWeb.Site.ID == site.ID).Count;
        }

        /// <summary>Associations made from the template on the lists of the site collection.</summary>
        public int CountWorkflowAssociations(SPWorkflowTemplate template, SPSite site)
        {
            int count = 0;
            foreach (SPWeb web in site.AllWebs)
                foreach (SPList list in web.Lists)
                    foreach (SPWorkflowAssociation association in list.WorkflowAssociations)
                        if (association.BaseId == template.Id)
                            count++;
            return count;
        }
    }
}
