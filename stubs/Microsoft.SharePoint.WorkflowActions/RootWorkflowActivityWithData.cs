// Stand-in for Microsoft.SharePoint.WorkflowActions.RootWorkflowActivityWithData: the root of a
// SharePoint sequential workflow, with its declared data fields.
using System.Collections.ObjectModel;
using System.Workflow.Activities;

namespace Microsoft.SharePoint.WorkflowActions
{
    public class RootWorkflowActivityWithData : SequentialWorkflowActivity
    {
        private readonly Collection<WorkflowDataField> workflowFields = new Collection<WorkflowDataField>();

        public Collection<WorkflowDataField> WorkflowFields { get { return workflowFields; } }
    }
}
