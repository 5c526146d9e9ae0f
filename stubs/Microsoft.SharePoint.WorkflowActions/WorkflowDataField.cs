// Stand-in for Microsoft.SharePoint.WorkflowActions.WorkflowDataField: a named, typed field a workflow
// declares for its data.
namespace Microsoft.SharePoint.WorkflowActions
{
    public class WorkflowDataField
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
