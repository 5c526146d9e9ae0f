// Stand-in for System.Workflow.ComponentModel.ActivityExecutionStatus: where an activity is in its run.
namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus
    {
        Initialized,
        Executing,
        Canceling,
        Closed,
        Compensating,
        Faulting
    }
}
