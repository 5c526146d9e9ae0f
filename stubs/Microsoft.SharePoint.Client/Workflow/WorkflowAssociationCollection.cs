// Stands in for Microsoft.SharePoint.Client.Workflow.WorkflowAssociationCollection of the SharePoint client
// object model: the workflow associations of a list.
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.Client.Workflow
{
    public class WorkflowAssociationCollection : ClientObjectCollection<WorkflowAssociation>
    {
        public WorkflowAssociation Add(WorkflowAssociationCreationInformation parameters)
        {
            WorkflowAssociation association = Create<WorkflowAssociation>(Context, null);
            Queue(delegate
            {
                SPWorkflowAssociationCollection associations = (SPWorkflowAssociationCollection)Server;
                SPWorkflowAssociation created = SPWorkflowAssociation.CreateListAssociation((SPWorkflowTemplate)parameters.Template.Server, parameters.Name,
                    parameters.TaskList == null ? null : (Microsoft.SharePoint.SPList)parameters.TaskList.Server,
                    parameters.HistoryList == null ? null : (Microsoft.SharePoint.SPList)parameters.HistoryList.Server);
                association.Bind(associations.Add(created));
            });
            Added(association);
            return association;
        }
    }
}
