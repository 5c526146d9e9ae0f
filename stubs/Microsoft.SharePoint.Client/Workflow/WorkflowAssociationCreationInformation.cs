// Stands in for Microsoft.SharePoint.Client.Workflow.WorkflowAssociationCreationInformation of the SharePoint
// client object model: what a new workflow association is made of.
namespace Microsoft.SharePoint.Client.Workflow
{
    public class WorkflowAssociationCreationInformation
    {
        public WorkflowTemplate Template { get; set; }
        public string Name { get; set; }
        public List TaskList { get; set; }
        public List HistoryList { get; set; }
    }
}
