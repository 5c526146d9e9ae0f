// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowHistoryEventType: the kinds of workflow history
// entries.
namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType
    {
        None = 0,
        WorkflowStarted = 1,
        WorkflowCompleted = 2,
        WorkflowCancelled = 3,
        WorkflowDeleted = 4,
        TaskCreated = 5,
        TaskCompleted = 6,
        TaskModified = 7,
        TaskRolledBack = 8,
        TaskDeleted = 9,
        WorkflowError = 10,
        WorkflowComment = 11
    }
}
