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
    }
}
