// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowCollection: the workflows running on an item.
namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowCollection
    {
    }
}
